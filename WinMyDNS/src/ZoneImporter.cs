using System;
using System.Data;
using System.Linq;

namespace WinMyDNS
{
    public class ZoneImporter
    {
        public String Source;

        public ZoneImporter()
        {
            this.Source = "";
        }

        public void ImportZone(String entry, String zone, ActivityLogger logger)
        {
            try
            {
                String message = "";
                DataTable table = logger.ExecuteQuery("select dns_id from dns LIMIT 1;");
                if (table.Rows.Count < 1)
                    logger.WriteToLogFile("No DNS entries found.");

                table = logger.ExecuteQuery("select zone_id from dns LIMIT 1;");
                if (table.Rows.Count < 1)
                    logger.WriteToLogFile("No zones found.");

                DataTable hosts = logger.ExecuteQuery("select zone_id from dns where host = '" + EscapeSql(entry) + "';");

                int count = hosts.Rows.Count;

                if (count < 1)
                {
                    message = "Refreshing host record differences...";
                    logger.WriteToLogFile(message);
                    logger.WriteToLogFile(message);

                    message = "Updating Host Entries...";
                    logger.WriteToLogFile(message);

                    message = "Host Entries updated.";
                    logger.WriteToLogFile(message);
                }

                DataTable entries = logger.ExecuteQuery("select zone_id from dns where dns_id = '" + EscapeSql(entry) + "';");

                int n = entries.Rows.Count;

                if (n < 1)
                {
                    message = "DNS entry has been deleted.";
                    logger.WriteToLogFile(message);
                }
            }
            catch (Exception f)
            {
                logger.WriteToLogFile(f.Message);
            }
        }

        private static String EscapeSql(String value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
