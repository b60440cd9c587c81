using System;
using System.Data;
using System.ServiceProcess;

namespace WinMyDNS
{
    public partial class DnsSyncService : System.ServiceProcess.ServiceBase
    {
        public bool RefreshZones(bool isFirst)
        {
            string sql;
            string file;
            int i;
            string zone;
            DataTable table;
            RecordGroup group;
            int index;
            string hostname;
            CacheSettings settings;
            string path;
            bool ret;

            try
            {
                sql = "";
                file = "";
                i = 0;

                logger.writeEventLog(ResourceStrings.getString("", 50872889));
                zone = EscapeSqlValue(ZoneName);
                if (isFirst)
                {
                    try
                    {
                        sql = ResourceStrings.getString("", 2064207911) + zone;
                        logger.executeQuery(sql);
                    }
                    catch
                    {
                    }

                    sql = ResourceStrings.getString("", 1758076300) + zone + ResourceStrings.getString("", 1066844909);
                    logger.executeQuery(sql);
                    sql = string.Concat(new string[]
                    {
                        ResourceStrings.getString("", 1594106830),
                        zone,
                        ResourceStrings.getString("", 1504808687),
                        zone,
                        ResourceStrings.getString("", 959315876)
                    });
                    logger.executeQuery(sql);
                    sql = ResourceStrings.getString("", 1690900846) + zone + ResourceStrings.getString("", 1763607268);
                    logger.executeQuery(sql);
                    sql = ResourceStrings.getString("", 332178542);
                }
                else
                {
                    sql = string.Concat(new string[]
                    {
                        ResourceStrings.getString("", 1533805407),
                        zone,
                        ResourceStrings.getString("", 1139256834),
                        zone,
                        ResourceStrings.getString("", 591116077)
                    });
                    logger.executeQuery(sql);
                    sql = ResourceStrings.getString("", 32561256) + zone + ResourceStrings.getString("", 836394885);
                }

                table = logger.getDataTable(sql);
                group = null;
                for (index = 0; index < table.Rows.Count; index++)
                {
                    try
                    {
                        DataRow dataRow = table.Rows[index];

                        hostname = dataRow[ResourceStrings.getString("", 1409860584)].ToString().ToLower().TrimEnd('.');
                        if (EscapeMode == ResourceStrings.getString("", 1638654027)) hostname = TextHelper.encode(hostname);

                        if (table.Columns.IndexOf(ResourceStrings.getString("", 1212190103)) > -1
                            && !isRecordEnabled(dataRow[ResourceStrings.getString("", 952941731)], dataRow[ResourceStrings.getString("", 1000259452)], dataRow[ResourceStrings.getString("", 1347296732)]))
                        {
                            PendingSessions.Remove(hostname);
                            continue;
                        }

                        if (group == null)
                        {
                            group = new RecordGroup();
                        }
                        else if (group.Record.Hostname != hostname)
                        {
                            PendingSessions.Remove(group.Record.Hostname);
                            PendingSessions.Add(group.Record.Hostname, group);
                            getRecords(group);
                            logger.configFile(group);
                            if (i < 20)
                            {
                                logger.writeEventLog(ResourceStrings.getString("", 568723503) + group.Record.Hostname + ResourceStrings.getString("", 1057158525));
                            }

                            if (!isFirst)
                            {
                                file = string.Concat(new string[]
                                {
                                    file,
                                    ResourceStrings.getString("", 234968076),
                                    zone,
                                    ResourceStrings.getString("", 1538864933),
                                    EscapeSqlValue(group.Record.RecordType),
                                    ResourceStrings.getString("", 1478010666),
                                    EscapeSqlValue(group.Record.Name),
                                    ResourceStrings.getString("", 1780247981)
                                });
                            }

                            i += group.Entries.Count;
                            if (i > recordLimit)
                            {
                                logger.writeEventLog(ResourceStrings.getString("", 451558193) + recordLimit + ResourceStrings.getString("", 1885850995));
                                return true;
                            }

                            group = new RecordGroup();
                        }

                        group.Record.Name = dataRow[ResourceStrings.getString("", 132585376)].ToString();
                        group.Record.Hostname = hostname;
                        group.Record.Domain = dataRow[ResourceStrings.getString("", 559605015)].ToString().ToLower().TrimEnd('.');
                        group.Record.Owner = dataRow[ResourceStrings.getString("", 202156621)].ToString().TrimEnd('.');
                        group.Record.Notes = dataRow[ResourceStrings.getString("", 194250768)].ToString().TrimEnd('.');
                        group.Record.RecordType = dataRow[ResourceStrings.getString("", 813589260)].ToString();
                        group.Record.Data = dataRow[ResourceStrings.getString("", 798863867)].ToString();
                        group.Record.Prefix = dataRow[ResourceStrings.getString("", 678634897)].ToString();
                        group.Record.Suffix = dataRow[ResourceStrings.getString("", 277854661)].ToString();
                        group.Record.Alias = dataRow[ResourceStrings.getString("", 543052678)].ToString();

                        if (dataRow[ResourceStrings.getString("", 345714594)] == null || dataRow[ResourceStrings.getString("", 367965406)].ToString() == "")
                        {
                            continue;
                        }

                        settings = new CacheSettings();
                        path = dataRow[ResourceStrings.getString("", 1812047207)].ToString() + ResourceStrings.getString("", 1387229915) + hostname;
                        path = path.TrimStart('@');
                        path = path.ToLower().TrimEnd('.').TrimStart('.').Replace(ResourceStrings.getString("", 505255804), ResourceStrings.getString("", 1544756200));
                        if (EscapeMode == ResourceStrings.getString("", 335131630)) path = TextHelper.encode(path);
                        settings.Name = path;
                        settings.Type = logger.lookupId(dataRow[ResourceStrings.getString("", 351350725)].ToString()).ToString();
                        settings.Data = dataRow[ResourceStrings.getString("", 763060332)].ToString().TrimEnd('.');
                        settings.Priority = Convert.ToInt32(dataRow[ResourceStrings.getString("", 1780645438)].ToString());
                        settings.Ttl = dataRow[ResourceStrings.getString("", 2058990230)].ToString();

                        if (dataRow[ResourceStrings.getString("", 734941540)] != null && dataRow[ResourceStrings.getString("", 1801027292)].ToString() != "")
                        {
                            settings.Weight = Convert.ToInt32(dataRow[ResourceStrings.getString("", 1611321400)].ToString());
                        }

                        if (dataRow[ResourceStrings.getString("", 1681441199)] != null && dataRow[ResourceStrings.getString("", 22805625)].ToString() != "")
                        {
                            settings.Port = Convert.ToInt32(dataRow[ResourceStrings.getString("", 1105457182)].ToString());
                        }

                        group.Entries.Add(settings);
                        if (i < 20)
                        {
                            logger.writeDebugLog(string.Concat(new object[]
                            {
                                ResourceStrings.getString("", 822580870),
                                settings.Name,
                                ResourceStrings.getString("", 927840514),
                                group.Record.Hostname,
                                ResourceStrings.getString("", 466463876),
                                settings.Type,
                                ResourceStrings.getString("", 661105026),
                                settings.Priority,
                                ResourceStrings.getString("", 1736709553),
                                settings.Ttl,
                                ResourceStrings.getString("", 124953241),
                                settings.Data,
                                ResourceStrings.getString("", 1227750251)
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.writeEventLog(ResourceStrings.getString("", 1252820496) + index.ToString() + ResourceStrings.getString("", 1669572356) + ex.Message);
                    }
                }

                if (group != null)
                {
                    PendingSessions.Remove(group.Record.Hostname);
                    PendingSessions.Add(group.Record.Hostname, group);
                    getRecords(group);
                    logger.configFile(group);
                    if (!isFirst)
                    {
                        file = string.Concat(new string[]
                        {
                            file,
                            ResourceStrings.getString("", 294266817),
                            zone,
                            ResourceStrings.getString("", 1475076901),
                            EscapeSqlValue(group.Record.RecordType),
                            ResourceStrings.getString("", 1016831638),
                            EscapeSqlValue(group.Record.Name),
                            ResourceStrings.getString("", 1263062992)
                        });
                    }
                }

                logger.writeEventLog(ResourceStrings.getString("", 1912257607) + table.Rows.Count + ResourceStrings.getString("", 262636389));

                if (!isFirst && file != "")
                {
                    logger.writeEventLog(ResourceStrings.getString("", 1625151393) + file + ResourceStrings.getString("", 918022069));
                    foreach (var tempfile in file.Split(';'))
                    {
                        if (tempfile.Trim() != "")
                        {
                            logger.executeQuery(tempfile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.writeEventLog("Unable to create bind files" + ex.Message);
                ret = false;
                return ret;
            }
            ret = true;
            return ret;
        }

        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
