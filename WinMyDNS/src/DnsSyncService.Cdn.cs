/*
 * Loads the data that the DNS side consults. LoadNodeFile fills nodeList with subnet-to-view rows
 * from a file beside the executable, and FindView then scans that list. LoadCdnDomains reads CDN
 * domains from the database through logger.ExecuteQuery and publishes each one as a RecordGroup in
 * ZoneCache and through logger.WriteZoneFile. UpdateCdnTraffic runs three statements in a fixed
 * order between timestamped log lines. Failures are reported only through the log and, where a
 * method returns one, through a bool.
 */
using System;
using System.Collections.Generic;
using WinMyDNS;
using System.ServiceProcess;
using System.Configuration.Install;
using Microsoft.VisualBasic;
using System.IO;
using System.Data;
using System.Security.Cryptography;

namespace WinMyDNS
{
     public partial class DnsSyncService : ServiceBase
    {

         /// <summary>
         /// Returns true without reading when nodeList already has entries, so the file only seeds
         /// an empty list. The do/while(true) runs once: every path leaves through a return or the
         /// break at the end.
         /// </summary>
         public  bool LoadNodeFile()
         {
             try
             {

                 do
                 {

                     if (nodeList.Count > 0)
                     {
                         return true;
                     }
                    
                     logger.WriteToLogFile(ResourceStrings.DecodeText("开始加载以前的记录文件", 1259212117));

                     int count = 0;
                     // The path is the application base directory joined with a decoded file name.
                     string nodeFile = AppDomain.CurrentDomain.BaseDirectory + ResourceStrings.DecodeText("tmp_record.sys", 870417086);

                     if (File.Exists(nodeFile))
                     {
                         try
                         {

                             using (StreamReader reader = new StreamReader(nodeFile))
                             {
                                 string line = null;
                                 char cDelimiter = '|';

                                 // The list is cleared before reading, so a parse failure part way
                                 // through leaves the rows read so far in nodeList while the
                                 // method returns false.
                                 nodeList.Clear();

                                 while (true)
                                 {
                                     line = reader.ReadLine();

                                     if (line == null) break;

                                     string[] list = line.Split(cDelimiter);

                                     // A line with fewer than four fields ends the whole read, not
                                     // just that line, so later rows are ignored. Fields past the
                                     // fourth are ignored.
                                     if (list.Length < 4) break;

                                     ZoneAuthority view = new ZoneAuthority();

                                     // Row layout is packed network number, prefix length, view
                                     // id, then a display address. For example, 3232235776|24|2|x
                                     // gives Network 3232235776, PrefixLength 24 and ViewId 2. A
                                     // non-numeric field throws and fails the load.
                                     view.Network = Convert.ToInt64(list[0]);
                                     view.PrefixLength = Convert.ToInt32(list[1]);
                                     view.ViewId = Convert.ToInt32(list[2]);
                                     view.Address = list[3];

                                     nodeList.Add(view);
                                     count = count + 1;

                                 }
                                 reader.Close();
                             }

                         }
                         catch
                         {
                             // a line that can't be read fails the load: logged below, and false returned
                             throw;
                         }

                     }
                     else
                     {
                         logger.WriteToLogFile(ResourceStrings.DecodeText("文件不存在!", 843731900));
                         // A missing file is not an error: nodeList stays empty, and FindView then
                         // matches no subnet.
                         return true;
                     }

                     this.logger.WriteToLogFile(ResourceStrings.DecodeText("加载以前的记录文件完成,共有[", 1203616582) + count.ToString() + ResourceStrings.DecodeText("]条记录", 604500611));

                     break;
                 }
                 while (true);

             }
             catch (Exception ex)
             {
                 // Any exception, including the rethrown read error, is logged with its message
                 // and reported as false.
                 logger.WriteToLogFile(ResourceStrings.DecodeText("载入内存失败:", 1411673374) + ex.Message);
                 return false;
             }

             return true;

         }

        /// <summary>
        /// Runs three statements, each text passed through DecodeText before it is executed, one
        /// after another in the order shown, with log lines stamped with the current time and
        /// milliseconds. Result tables are not examined, and nothing here catches exceptions, so a
        /// failing statement stops the rest and propagates.
        /// </summary>
        public  void UpdateCdnTraffic()
         {

             this.logger.WriteToLogFile(ResourceStrings.DecodeText("", 1508058014) + DateTime.Now.ToString() + ResourceStrings.DecodeText("", 1669582759) + DateTime.Now.Millisecond + ResourceStrings.DecodeText("", 1912503727));

             string sql = ResourceStrings.DecodeText("  update mydns set cdngetdata=1 where id in(select id from (select distinct  mydns.id  from cdn_cdn_domains left join cdn_cdn_nodes on cdn_cdn_domains.cdnid=cdn_cdn_nodes.cdnid left join cdn_nodes on cdn_cdn_nodes.nodeid=cdn_nodes.id left join mydns on  mydns.nodeid=cdn_nodes.id where mydns.cdngetdata=0  and mydns.State='ON') as  t)", 1101496008);

            this.logger.ExecuteQuery(sql);

             this.logger.WriteToLogFile(ResourceStrings.DecodeText("", 784220577) + DateTime.Now.ToString() + ResourceStrings.DecodeText("", 2083465849) + DateTime.Now.Millisecond + ResourceStrings.DecodeText("", 1590459138));
 
             string sql1 = ResourceStrings.DecodeText("update mydns A ,cdn_cdn_nodetraffic B set A.bytes=(A.bytes+B.bytes),A.hits=(A.hits+B.hits) where A.cdngetdata=1", 1162569379);
  
             this.logger.ExecuteQuery(sql1);

             string sql2 = ResourceStrings.DecodeText("", 44934594);

             this.logger.WriteToLogFile(ResourceStrings.DecodeText("", 1149709308) + DateTime.Now.ToString() + ResourceStrings.DecodeText("", 481385769) + DateTime.Now.Millisecond + ResourceStrings.DecodeText("", 142518011));

             this.logger.ExecuteQuery(sql2);

             this.logger.WriteToLogFile(ResourceStrings.DecodeText("", 1078612115) + DateTime.Now.ToString() + ResourceStrings.DecodeText("", 1875787082) + DateTime.Now.Millisecond + ResourceStrings.DecodeText("", 2043051921));
 
         }

        /// <summary>
        /// Does nothing and returns true when CDN is disabled or ServerMode equals a decoded
        /// constant. Otherwise every row of the join becomes one RecordGroup in ZoneCache. Always
        /// returns true, even when the query itself fails.
        /// </summary>
        public  bool LoadCdnDomains()
        {
            if (!this.cdnEnabled)
            {
                return true;
            }

            try
            {
               
                if (this.ServerMode == ResourceStrings.DecodeText("0", 464583943))
                {
                    return true;
                }

                // Left joins from each CDN domain to its CDN, its nodes and each node's next node,
                // so a domain linked to several nodes yields several rows.
                string sql = " select a.domainname,c.realip,d.ip,d.netid,d.next_nodeid,e.ip as ip_next from CDN_CDN_Domains a left join CDN_CDN_Nodes  b on a.cdnid=b.cdnid left join CDN_CDN c on b.cdnid=c.id left join CDN_Nodes d on b.nodeid=d.id  left join CDN_Nodes e on d.next_nodeid=e.id ";

                DataTable table = this.logger.ExecuteQuery(sql);
                        
                for (int x = 0; x < table.Rows.Count; x++)
                {

                    try
                    {

                        RecordGroup group = new RecordGroup();

                        DnsRecord zone = group.Record;

                        // Trailing spaces, then trailing dots, are removed: "cdn.example.com. "
                        // becomes "cdn.example.com".
                        zone.Hostname = table.Rows[x]["domainname"].ToString().TrimEnd(' ').TrimEnd(new char[]{'.' });

                        // Notes combines the hostname, "=cdn=" and a node column, and it is the
                        // ZoneCache key. Rows that share hostname and node value therefore
                        // collapse into one entry.
                        zone.Notes = zone.Hostname + "=cdn=" + table.Rows[x][ResourceStrings.DecodeText("ip", 1285655781)].ToString();

                        string realIp = table.Rows[x]["realip"].ToString().TrimEnd(new char[] { '.' });

                        // A node with a positive next_nodeid and a non-empty next-node IP hands
                        // out that IP instead of the CDN's realip. A null next_nodeid keeps
                        // realip, and a non-numeric one fails the row.
                        if (table.Rows[x]["next_nodeid"] != DBNull.Value && Convert.ToInt32(table.Rows[x]["next_nodeid"].ToString()) > 0)
                        {
                            if (table.Rows[x]["ip_next"] != null && table.Rows[x]["ip_next"].ToString() != "")
                            {
                                realIp = table.Rows[x]["ip_next"].ToString();
                            }
                        }

                        // One record per group: the name is the hostname, the type comes from
                        // logger.TypeId on a decoded name, priority is 10 and weight is 0.
                        CacheSettings record = new CacheSettings();

                        record.Name = group.Record.Hostname;

                        record.Type = logger.TypeId(ResourceStrings.DecodeText("10.10", 1790655255)).ToString();

                        record.Data = realIp;

                        record.Priority = 10;

                        record.Ttl = ResourceStrings.DecodeText("", 734230943);
                         
                        record.Weight = 0;

                        group.Entries.Add(record);

                        // Removes before adding, so reloading replaces an existing entry under the
                        // same key instead of colliding with it.
                        ZoneCache.Remove(group.Record.Notes);
                        ZoneCache.Add(group.Record.Notes, group);

                        logger.WriteZoneFile(group);

                        // Only the first five rows are logged, however many are loaded.
                        if (x < 5)
                        {
                            logger.WriteToLogFile("load CDN domain[" + group.Record.Hostname + ResourceStrings.DecodeText("].skip[10.10].", 871543731) + record.Data + ResourceStrings.DecodeText("", 1168022303) + group.Record.Owner + ResourceStrings.DecodeText(".ok.", 317036884));
                        }

                    }
                    catch (Exception ex)
                    {

                        // A bad row is logged with its domain name and skipped, and the remaining
                        // rows still load.
                        logger.WriteToLogFile("Load CDN Error domainname=[" + table.Rows[x]["domainname"].ToString() + ResourceStrings.DecodeText("].error", 979890629) + ex.Message);
                        continue;
                    }


                }
                
             }
            catch (Exception ex)
            {
                // Errors outside the row loop, such as the query failing, are only logged.
                logger.WriteToLogFile("Load CDN Set Error " + ex.Message);
     
            }
            return true;
        }

    }
}
