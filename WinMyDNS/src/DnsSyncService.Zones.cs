/*
 * Reloads DNS records from the database into ZoneCache and zone files. Rows are grouped into one
 * RecordGroup per consecutive run of the same hostname. When the hostname changes, the finished
 * group replaces its cache entry, is marked loaded and written out, and on later runs an SQL
 * statement for it is queued. Rows for one hostname must therefore be adjacent, or a later group
 * replaces an earlier one. The first run executes several setup statements before the select,
 * while later runs execute one statement first and run the queued statements at the end. It
 * returns false only when an error escapes the per-row handler.
 */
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
            string statements;
            int recordCount;
            string zone;
            DataTable table;
            RecordGroup group;
            int index;
            string hostname;
            CacheSettings record;
            string path;

            try
            {
                sql = "";
                statements = "";
                recordCount = 0;

                logger.WriteToLogFile(ResourceStrings.DecodeText("", 50872889));
                // The zone name is escaped once here and then joined directly into every SQL
                // string below.
                zone = EscapeSqlValue(ZoneName);
                if (isFirst)
                {
                    // A failure of this first setup statement is swallowed so the rest of the
                    // setup still runs.
                    try
                    {
                        sql = ResourceStrings.DecodeText("", 2064207911) + zone;
                        logger.ExecuteQuery(sql);
                    }
                    catch
                    {
                    }

                    sql = ResourceStrings.DecodeText("", 1758076300) + zone + ResourceStrings.DecodeText("", 1066844909);
                    logger.ExecuteQuery(sql);
                    sql = string.Concat(new string[]
                    {
                        ResourceStrings.DecodeText("", 1594106830),
                        zone,
                        ResourceStrings.DecodeText("", 1504808687),
                        zone,
                        ResourceStrings.DecodeText("", 959315876)
                    });
                    logger.ExecuteQuery(sql);
                    sql = ResourceStrings.DecodeText("", 1690900846) + zone + ResourceStrings.DecodeText("", 1763607268);
                    logger.ExecuteQuery(sql);
                    sql = ResourceStrings.DecodeText("", 332178542);
                }
                else
                {
                    sql = string.Concat(new string[]
                    {
                        ResourceStrings.DecodeText("", 1533805407),
                        zone,
                        ResourceStrings.DecodeText("", 1139256834),
                        zone,
                        ResourceStrings.DecodeText("", 591116077)
                    });
                    logger.ExecuteQuery(sql);
                    sql = ResourceStrings.DecodeText("", 32561256) + zone + ResourceStrings.DecodeText("", 836394885);
                }

                // Both branches leave the select text in sql, and this call runs it.
                table = logger.ExecuteQuery(sql);
                group = null;
                for (index = 0; index < table.Rows.Count; index++)
                {
                    try
                    {
                        DataRow dataRow = table.Rows[index];

                        // Hostnames are lower-cased with trailing dots removed; for example,
                        // "Host.Example." becomes "host.example".
                        hostname = dataRow[ResourceStrings.DecodeText("", 1409860584)].ToString().ToLower().TrimEnd('.');
                        if (EscapeMode == ResourceStrings.DecodeText("", 1638654027)) hostname = TextHelper.encode(hostname);

                        // The enable check runs only when the result has that column. A disabled
                        // row removes the hostname from the cache and adds nothing to the current
                        // group.
                        if (table.Columns.IndexOf(ResourceStrings.DecodeText("", 1212190103)) > -1
                            && !isRecordEnabled(dataRow[ResourceStrings.DecodeText("", 952941731)], dataRow[ResourceStrings.DecodeText("", 1000259452)], dataRow[ResourceStrings.DecodeText("", 1347296732)]))
                        {
                            ZoneCache.Remove(hostname);
                            continue;
                        }

                        if (group == null)
                        {
                            group = new RecordGroup();
                        }
                        else if (group.Record.Hostname != hostname)
                        {
                            // Removing before adding makes this replace any existing entry for the
                            // hostname.
                            ZoneCache.Remove(group.Record.Hostname);
                            ZoneCache.Add(group.Record.Hostname, group);
                            MarkLoaded(group);
                            logger.WriteZoneFile(group);
                            // Detail logging stops once 20 records have been counted, which keeps
                            // later passes quiet.
                            if (recordCount < 20)
                            {
                                logger.WriteToLogFile(ResourceStrings.DecodeText("", 568723503) + group.Record.Hostname + ResourceStrings.DecodeText("", 1057158525));
                            }

                            if (!isFirst)
                            {
                                statements = string.Concat(new string[]
                                {
                                    statements,
                                    ResourceStrings.DecodeText("", 234968076),
                                    zone,
                                    ResourceStrings.DecodeText("", 1538864933),
                                    EscapeSqlValue(group.Record.RecordType),
                                    ResourceStrings.DecodeText("", 1478010666),
                                    EscapeSqlValue(group.Record.Name),
                                    ResourceStrings.DecodeText("", 1780247981)
                                });
                            }

                            // The limit is checked only at group boundaries, so one group can push
                            // the total over. For example, with a limit of 100, a count of 95 plus
                            // 10 gives 105. That group is already cached, and returning here skips
                            // the remaining rows, the final flush and the queued statements.
                            recordCount += group.Entries.Count;
                            if (recordCount > recordLimit)
                            {
                                logger.WriteToLogFile(ResourceStrings.DecodeText("", 451558193) + recordLimit + ResourceStrings.DecodeText("", 1885850995));
                                return true;
                            }

                            group = new RecordGroup();
                        }

                        // These group fields are overwritten by every row, so the group keeps the
                        // values of its last row.
                        group.Record.Name = dataRow[ResourceStrings.DecodeText("", 132585376)].ToString();
                        group.Record.Hostname = hostname;
                        group.Record.Domain = dataRow[ResourceStrings.DecodeText("", 559605015)].ToString().ToLower().TrimEnd('.');
                        group.Record.Owner = dataRow[ResourceStrings.DecodeText("", 202156621)].ToString().TrimEnd('.');
                        group.Record.Notes = dataRow[ResourceStrings.DecodeText("", 194250768)].ToString().TrimEnd('.');
                        group.Record.RecordType = dataRow[ResourceStrings.DecodeText("", 813589260)].ToString();
                        group.Record.Data = dataRow[ResourceStrings.DecodeText("", 798863867)].ToString();
                        group.Record.Prefix = dataRow[ResourceStrings.DecodeText("", 678634897)].ToString();
                        group.Record.Suffix = dataRow[ResourceStrings.DecodeText("", 277854661)].ToString();
                        group.Record.Alias = dataRow[ResourceStrings.DecodeText("", 543052678)].ToString();

                        // A row with an empty value here updates the group fields but adds no
                        // entry to the group.
                        if (dataRow[ResourceStrings.DecodeText("", 345714594)] == null || dataRow[ResourceStrings.DecodeText("", 367965406)].ToString() == "")
                        {
                            continue;
                        }

                        record = new CacheSettings();
                        // The lookup name is built from the row's column, a separator and the
                        // hostname. A leading '@' is then stripped, the text is lower-cased, and
                        // outer dots are trimmed.
                        path = dataRow[ResourceStrings.DecodeText("", 1812047207)].ToString() + ResourceStrings.DecodeText("", 1387229915) + hostname;
                        path = path.TrimStart('@');
                        path = path.ToLower().TrimEnd('.').TrimStart('.').Replace(ResourceStrings.DecodeText("", 505255804), ResourceStrings.DecodeText("", 1544756200));
                        if (EscapeMode == ResourceStrings.DecodeText("", 335131630)) path = TextHelper.encode(path);
                        record.Name = path;
                        record.Type = logger.TypeId(dataRow[ResourceStrings.DecodeText("", 351350725)].ToString()).ToString();
                        record.Data = dataRow[ResourceStrings.DecodeText("", 763060332)].ToString().TrimEnd('.');
                        // A non-numeric priority throws here. The per-row catch logs it, and the
                        // row adds no entry even though it already set the group fields.
                        record.Priority = Convert.ToInt32(dataRow[ResourceStrings.DecodeText("", 1780645438)].ToString());
                        record.Ttl = dataRow[ResourceStrings.DecodeText("", 2058990230)].ToString();

                        // Weight and port are optional and are set only when the row has a
                        // non-empty value.
                        if (dataRow[ResourceStrings.DecodeText("", 734941540)] != null && dataRow[ResourceStrings.DecodeText("", 1801027292)].ToString() != "")
                        {
                            record.Weight = Convert.ToInt32(dataRow[ResourceStrings.DecodeText("", 1611321400)].ToString());
                        }

                        if (dataRow[ResourceStrings.DecodeText("", 1681441199)] != null && dataRow[ResourceStrings.DecodeText("", 22805625)].ToString() != "")
                        {
                            record.Port = Convert.ToInt32(dataRow[ResourceStrings.DecodeText("", 1105457182)].ToString());
                        }

                        group.Entries.Add(record);
                        if (recordCount < 20)
                        {
                            logger.WriteToLogFile(string.Concat(new object[]
                            {
                                ResourceStrings.DecodeText("", 822580870),
                                record.Name,
                                ResourceStrings.DecodeText("", 927840514),
                                group.Record.Hostname,
                                ResourceStrings.DecodeText("", 466463876),
                                record.Type,
                                ResourceStrings.DecodeText("", 661105026),
                                record.Priority,
                                ResourceStrings.DecodeText("", 1736709553),
                                record.Ttl,
                                ResourceStrings.DecodeText("", 124953241),
                                record.Data,
                                ResourceStrings.DecodeText("", 1227750251)
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing row is logged with its index, and processing moves on to the
                        // next row.
                        logger.WriteToLogFile(ResourceStrings.DecodeText("", 1252820496) + index.ToString() + ResourceStrings.DecodeText("", 1669572356) + ex.Message);
                    }
                }

                // The last group has no following hostname change to flush it, so it is flushed
                // here.
                if (group != null)
                {
                    ZoneCache.Remove(group.Record.Hostname);
                    ZoneCache.Add(group.Record.Hostname, group);
                    MarkLoaded(group);
                    logger.WriteZoneFile(group);
                    if (!isFirst)
                    {
                        statements = string.Concat(new string[]
                        {
                            statements,
                            ResourceStrings.DecodeText("", 294266817),
                            zone,
                            ResourceStrings.DecodeText("", 1475076901),
                            EscapeSqlValue(group.Record.RecordType),
                            ResourceStrings.DecodeText("", 1016831638),
                            EscapeSqlValue(group.Record.Name),
                            ResourceStrings.DecodeText("", 1263062992)
                        });
                    }
                }

                logger.WriteToLogFile(ResourceStrings.DecodeText("", 1912257607) + table.Rows.Count + ResourceStrings.DecodeText("", 262636389));

                // Queued statements are split on ';' and run one by one, skipping blank pieces.
                if (!isFirst && statements != "")
                {
                    logger.WriteToLogFile(ResourceStrings.DecodeText("", 1625151393) + statements + ResourceStrings.DecodeText("", 918022069));
                    foreach (var tempfile in statements.Split(';'))
                    {
                        if (tempfile.Trim() != "")
                        {
                            logger.ExecuteQuery(tempfile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Returning false here makes the startup loop in StartWorker retry after 10
                // seconds.
                logger.WriteToLogFile("Unable to create bind files" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Backslashes are doubled and single quotes are doubled; for example, O'Brien\ becomes
        /// O''Brien\\. A null value is returned as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
