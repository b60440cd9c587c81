/*
 * Checks one record against every known name server, and finds those servers by following PTR and
 * A answers from server to server. SendDnsQuery and ResolveName each send one UDP query and poll
 * responseReceived. Both rely on the shared answers list being refilled while the reply is
 * handled, so only one query can be in flight at a time. ResolveName fills nameServers,
 * nameServerNames and nameServerAddresses, and CheckRecord later queries every address in
 * nameServers. SearchRecords and ResolveName recurse into each other under a depth limit, and
 * FindFirstMatch tries servers in turn until LookupAddress returns a result.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace WinMyDNSAdmin {
public partial class DnsAdminForm : Form{
private bool CheckRecord(string name , string recordType , out string address) {bool consistent=true;address="";
if(name==""){outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",1432112196)+name+ResourceStrings.DecodeText("",1238295310)+recordType+ResourceStrings.DecodeText("",1570171649);outputBox.Text+="Please enter a valid Name:";return false;}
outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",18816577)+name+ResourceStrings.DecodeText("",701546468)+recordType+ResourceStrings.DecodeText("",959118074);
for(int serverIndex=0;serverIndex<nameServers.Count;serverIndex++){bool matched=false;DnsRecord server=(DnsRecord)nameServers[serverIndex];
// A server with an empty address, because its name could not be resolved, fails here and makes the
// result inconsistent.
if(!SendDnsQuery(name,recordType,server.Data)){consistent=false;outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",938425871)+server.Data+ResourceStrings.DecodeText("",1139885649)+name+ResourceStrings.DecodeText("",848946760);continue;}
if(answers.Count<1){consistent=false;outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",388912498)+server.Data+ResourceStrings.DecodeText("",1442845742)+name+ResourceStrings.DecodeText("",935949553);continue;}
outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",1807527331)+server.Data+ResourceStrings.DecodeText("",852194404)+name+ResourceStrings.DecodeText("",723908070);
for(int answerIndex=0;answerIndex<answers.Count;answerIndex++){DnsRecord answer=(DnsRecord)answers[answerIndex];
if(answer.RecordType==recordType&&answer.Name==name){outputBox.Text=outputBox.Text+"ERROR!\r\n"+answer.Data+" already exists!\r\n";if(address=="")address=answer.Data;else if(address!=answer.Data)consistent=false;matched=true;}
// An AAAA record with the same name also counts as a match when checking an A record.
if(answer.RecordType==("AAAA")&&recordType==("A")&&answer.Name==name){outputBox.Text=outputBox.Text+"Error!\r\n"+answer.Data+" already exists!\r\n";if(address=="")address=answer.Data;else if(address!=answer.Data)consistent=false;matched=true;}}
outputBox.Text+="done!\r\n";
if(!matched){consistent=false;outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",314448240)+answers.Count+ResourceStrings.DecodeText("",1006224215)+name+ResourceStrings.DecodeText("",461545057);}}
// If no server returned a matching record, the result is false even when the servers agreed with
// each other.
if(address==""){outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",1504176058)+name+ResourceStrings.DecodeText("",1709068719)+recordType+ResourceStrings.DecodeText("",2003816245);return false;}
if(consistent){outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",1147694395)+name+ResourceStrings.DecodeText("",1455182908)+recordType+ResourceStrings.DecodeText("",851973130);return true;}
outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",885033828)+name+ResourceStrings.DecodeText("",1321690605)+recordType+ResourceStrings.DecodeText("",628846784);
return false;}
private bool SendDnsQuery(string name , string recordType , string server) {
DnsZoneHelper query=new DnsZoneHelper();query.Name=name;query.QueryType=settings.TypeId(recordType);
// Shared results are cleared before sending, so data from the previous query cannot be taken for
// this reply.
answers.Clear();questions.Clear();responseDump="";responseReceived=false;if(server=="")return false;
BuildQuery(query,query.Name,query.QueryType);query.Socket=new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);query.Socket.Blocking=false;query.Socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,4000);
query.Socket.SendTo(query.Buffer,query.Length,SocketFlags.None,new IPEndPoint(IPAddress.Parse(server),53));
// The buffer is zeroed after sending because the reply is read into the same buffer.
for(int j = 0; j < query.Buffer.Length; j++)query.Buffer[j] = 0;
// 512 bytes is the classic size limit of a DNS message over UDP.
query.Socket.BeginReceive(query.Buffer,0,512,SocketFlags.None,new AsyncCallback(OnReceiveCallback),query);
// Waits 40 ms, then checks responseReceived up to 40 times at 100 ms intervals, about 4 seconds in
// all, before giving up.
Thread.Sleep(TimeSpan.FromMilliseconds(40));
for(int j = 0; j < 40; j++){if(responseReceived){query.Socket.Close();return true;}
Thread.Sleep(TimeSpan.FromMilliseconds(100));
}
// Closing the socket also ends the pending receive when no reply arrived.
query.Socket.Close();
return false;
}private bool SearchRecords(string name , ArrayList servers , int depth) {if(depth>10)return false;
depth++;bool found=false;for(int i=0;i<servers.Count;i++){found=ResolveName(name,servers[i].ToString(),depth);if(found)break;}return found;}
private bool ResolveName(string name , string server , int depth) {if(depth>10)return false;
// askedServers is not cleared here, so each server is queried at most once in the whole search,
// which also stops cycles between servers.
if(askedServers.IndexOf(server)>-1)return false;askedServers.Add(server);depth++;
DnsZoneHelper query=new DnsZoneHelper();query.Name=name;query.QueryType=settings.TypeId(ResourceStrings.DecodeText("",1196116887));
answers.Clear();questions.Clear();responseDump="";responseReceived=false;
BuildQuery(query,query.Name,query.QueryType);query.Socket=new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);query.Socket.Blocking=false;query.Socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,4000);
query.Socket.SendTo(query.Buffer,query.Length,SocketFlags.None,new IPEndPoint(IPAddress.Parse(server),53));
for(int i=0;i<query.Buffer.Length;i++)query.Buffer[i]=0;
outputBox.Text=outputBox.Text+ResourceStrings.DecodeText("",281372001)+name+ResourceStrings.DecodeText("",166685649)+server+ResourceStrings.DecodeText("",13064109);
query.Socket.BeginReceive(query.Buffer,0,512,SocketFlags.None,new AsyncCallback(OnReceiveCallback),query);
bool found=false;ArrayList hostNames=new ArrayList();ArrayList nextServers=new ArrayList();Thread.Sleep(TimeSpan.FromMilliseconds(40));
for(int attempt=0;attempt<40;attempt++){if(responseReceived){
// PTR answers supply host names; the search counts as found when a PTR record is owned by the
// queried name itself.
for(int i=0;i<answers.Count;i++){DnsRecord record=(DnsRecord)answers[i];if(record.RecordType==("PTR")){hostNames.Add(record.Data);if(record.Name==name)found=true;}}
// A records for those host names supply the servers to ask next if the search was not found.
for(int i=0;i<answers.Count;i++){DnsRecord record=(DnsRecord)answers[i];if(record.RecordType==("A")){if(hostNames.IndexOf(record.Name)>-1)nextServers.Add(record.Data);}}
if(found){
// nameServerNames keeps growing across calls, so the A records matched below may belong to names
// from earlier replies.
for(int i=0;i<answers.Count;i++){DnsRecord record=(DnsRecord)answers[i];if(record.RecordType==("NS"))nameServerNames.Add(record.Data);}
ArrayList resolvedNames=new ArrayList();
for(int i=0;i<answers.Count;i++){DnsRecord record=(DnsRecord)answers[i];if(record.RecordType==("A")){if(nameServerNames.IndexOf(record.Name)>-1){nameServerAddresses.Add(record.Data);nameServers.Add(record);resolvedNames.Add(record.Name);}}}
// NS names without an A record in this reply are resolved through lookupServers; if that fails,
// they are still added to nameServers with empty Data.
for(int i=0;i<nameServerNames.Count;i++){string alias=nameServerNames[i].ToString();if(resolvedNames.IndexOf(alias)>-1)continue;string match="";DnsRecord record=new DnsRecord();record.Name=alias;match=FindFirstMatch(alias,lookupServers,0);if(match!=""){nameServerAddresses.Add(match);record.Data=match;}else record.Data="";nameServers.Add(record);}}
break;}
Thread.Sleep(TimeSpan.FromMilliseconds(100));}
query.Socket.Close();
// If not found here, the search continues at the servers taken from this reply's A records, one
// level deeper.
if(found)return found;
return SearchRecords(name,nextServers,depth);}
/// <summary>
/// Gives up with an empty string once depth exceeds 20; otherwise returns the first non-empty
/// answer, or an empty string if no server gives one.
/// </summary>
public string FindFirstMatch(string name , ArrayList servers , int depth) {if(depth > 20)return "";
depth=depth+1;string match="";
for(int i=0;i<servers.Count;i++){match=LookupAddress(name,servers[i].ToString(),depth);if(match!="")break;}
return match;}
}
}
