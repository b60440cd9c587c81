/*
 * Checks a key/value file named by logger.dfe421c50ce68afe against this installation and, when it
 * passes, hands the collected fields to DnsUpdater through SendUpdate. UpdateWithRetry gives one
 * second chance after ReportPublicAddress has sent this host's details over TCP.
 * ResourceStrings.DecodeText turns the encoded literals used across the service into text. The
 * enums name modes, outcomes and query states; QueryState.Answered and NotFound drive the cache
 * lookups.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using WinMyDNS;

namespace WinMyDNS
{
    public partial class DnsSyncService : System.ServiceProcess.ServiceBase
    {
        //Funcoes de validacao
        public Boolean UpdateFromConfig()
        {            
            try
            {
                // Without the file, the check fails outright with false.
                if (System.IO.File.Exists(logger.dfe421c50ce68afe))
                {
                    StreamReader reader = new StreamReader(logger.dfe421c50ce68afe);
                    String content = reader.ReadToEnd();
                    reader.Close();

                    String machineKey = "";
                    String expiryDate = "";
                    String target = "";
                    String fields = "";
                    String issueDate = "";
                    String owner = "";
                    String activeFlag = "";
                    String newAddress = "";

                    //Dividir o arquivo em arrays
                    String text = content.Replace("\r", "");
                    // CR characters are stripped first, so both CRLF and LF files split into clean
                    // lines.
                    String[] lines = text.Split('\n');

                    for (int i = 0; i <= lines.Length - 1; i++)
                    {
                        String line = lines[i];

                        // Lines without a tab are skipped. Only the text before the first tab is
                        // the key, and only the text between the first and second tab is the
                        // value.
                        if (line.IndexOf('\t') >= 0)
                        {

                            //Verificar status atual
                            String key = line.Split('\t')[0].ToString();
                            String value = line.Split('\t')[1].ToString();

                            // Each key is compared with interned constants, and a match fills the
                            // matching variable. A repeated key keeps its last value.
                            if (key == string.Intern("")) activeFlag = value;
                            if (key == string.Intern("")) owner = value;
                            if (key == string.Intern("")) machineKey = value;
                            if (key == string.Intern("")) newAddress = value;
                            if (key == string.Intern("")) expiryDate = value;
                            if (key == string.Intern("")) issueDate = value;
                            if (key == string.Intern("")) target = value;
                            // Keys that differ from this constant are appended to fields as key
                            // and value wrapped in constant separators, which builds the payload
                            // passed to SendUpdate.
                            if (key != string.Intern(""))
                            {
                                string[] parts = new string[5];
                                parts[0] = fields;
                                parts[1] = key;
                                parts[2] = string.Intern("");
                                parts[3] = value;
                                parts[4] = string.Intern("");
                                fields = string.Concat(parts);
                            }
                        }
                    }
                    fields += string.Intern("");

                    // Checks run in this order, each failing with false: owner must equal
                    // recordName, the machine key must equal logger.dp(), and a non-empty expiry
                    // date must not be past.
                    if (owner != recordName)
                        return false;
                    if (machineKey != logger.dp())
                        return false;
                    if (expiryDate != "")
                    {
                        // Convert.ToDateTime parses with the current culture; an unparsable date
                        // throws and ends in the catch as false.
                        if (Convert.ToDateTime(expiryDate) < DateTime.Now)
                        {
                            return false;
                        }
                    }
                    // lastAddress is taken from the file before the active-flag check, so it is
                    // updated even when a later check fails.
                    if (newAddress != "")
                        lastAddress = newAddress;
                    // The active flag must be exactly "Y".
                    if (activeFlag != string.Intern("Y")) return false;
                    // An issue date more than one month old is tolerated up to two months, and
                    // each such check calls ReportPublicAddress. Past two months the check fails.
                    // For example, 45 days after issue it reports and continues, while 70 days
                    // after issue it fails.
                    if (issueDate != "" && Convert.ToDateTime(issueDate).AddMonths(1) < DateTime.Now)
                    {
                        if (Convert.ToDateTime(issueDate).AddMonths(2) < DateTime.Now)
                        {
                            return false;
                        }
                        else
                        {
                            ReportPublicAddress();
                        }
                    }

                    return SendUpdate(target, fields);
                }
                else
                    return false;

                
            }
            catch (Exception ex)
            {
                // Any exception is passed to logger.cs with a constant prefix, and the check
                // fails.
                logger.cs(string.Intern("") + ex.Message );
                return false;
            }
        }
        /// <summary>
        /// Tries UpdateFromConfig. On failure it logs, runs ReportPublicAddress and tries once
        /// more, returning that second result.
        /// </summary>
        public Boolean UpdateWithRetry()
        {
            try
            {
                if (UpdateFromConfig())
                {
                    return true;
                }
                else
                {
                    logger.cs(string.Intern(""));
                    ReportPublicAddress();
                    return UpdateFromConfig();
                }
                
            }
            catch (Exception)
            {
                logger.ed6069a3308d4fcb(string.Intern("") );
            }
            return false;
        }
        /// <summary>
        /// Swallows every exception, so callers get no sign of success or failure.
        /// </summary>
        private void ReportPublicAddress()
        {
            try
            {
                    String host = string.Intern("");
                    String port = string.Intern("");
                    String message = "";
                    String reply = "";

                    // The server address is the first address from resolving a constant host name;
                    // the port is also a constant.
                    IPAddress[] addresses = Dns.GetHostByName(string.Intern("")).AddressList;
                    if (addresses.Length > 0) host = addresses[0].ToString();
                    // The message carries recordName, logger.dp() and logger.dq() between constant
                    // markers and is sent as ASCII.
                    message = message + string.Intern("") + recordName + string.Intern("");
                    message += string.Intern("");
                    message = message + string.Intern("") + logger.dp() + string.Intern("");
                    message = message + string.Intern("") + logger.dq() + string.Intern("");
                    IPEndPoint ep = new IPEndPoint(IPAddress.Parse(host), Convert.ToInt32(port));

                    // Open direct tcp connection
                    Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    s.Connect(ep);

                    // Send request and get reply
                    byte[] request = System.Text.Encoding.ASCII.GetBytes(message);
                    s.Send(request, request.Length, SocketFlags.None);
                    // Timeouts are set after the send: 10 s for later sends and 1,000,000 ms for
                    // the single Receive that follows.
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 10000);
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000000);
                    byte[] buffer = new byte[1560];
                    // Only one Receive of up to 1560 bytes is read, so a longer reply is cut off.
                    int received = s.Receive(buffer, buffer.Length, SocketFlags.None);

                    Char[] chars = new Char[received];
                    chars = System.Text.Encoding.ASCII.GetChars(buffer, 0, received);

                    reply = new String(chars);


                    // The reply goes to logger.cn only when it contains a constant marker.
                    if (reply.IndexOf(string.Intern("")) > -1)
                    {
                        logger.cn(reply);
                    }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Runs updater.ew on the payload, which fills response, then updater.a102739af238d433 with
        /// command, response and target. False from either call, or any exception, gives false.
        /// </summary>
        private  Boolean SendUpdate(String target, String data)
        {
            try
            {
                DnsUpdater updater = new DnsUpdater();
                String command = string.Intern("");

                String response="";
                if ((updater.ew(data, ref response) == false))
                {
                    {
                        logger.ed6069a3308d4fcb(string.Intern(""));
                        return false;
                    }
                }
                if ((updater.a102739af238d433(command, response, target) == false))
                {
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        
    }

    internal class ResourceStrings
    {
        /// <summary>
        /// Each character is shifted down by the key, and the key grows by 1789 per character; char
        /// arithmetic wraps at 16 bits. With key 0, "AA" gives 'A' (65) and then 65 - 1789 = -1724,
        /// which wraps to 63812.
        /// </summary>
        public static string DecodeText(string value, int key)
        {
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] =((char)(((int)chars[i] - key)));
                key += 1789;
            }
            return new string(chars);
        }

    }
    public enum UpdateMode
    {
        Manual,
        Automatic
    }
    public enum OutcomeKind
    {
        Failed,
        Succeeded
    }
    /// <summary>
    /// States a query passes through; the cache lookups shown set only NotFound and Answered.
    /// </summary>
    public enum QueryState
    {
        A,
        Ns,
        Cname,
        Soa,
        Ptr,
        Mx,
        Txt,
        Ok,
        FormatError,
        Refused,
        NameError,
        NotFound,
        Answered,
        Forwarded
    }
}
