using System;
using System.Data;

namespace WinMyDNS
{
	/// <summary>
	/// Start step in "mysql" mode: counts the records the database holds for each type.
	/// </summary>
	public class DnsRecordLoader
	{
		public void LogRecordCounts(ActivityLogger logger)
		{
			try
			{
				DataTable table = logger.ExecuteQuery("select type, count(*) as records from mydns where State = 'ON' group by type order by type;");
				foreach (DataRow row in table.Rows)
					logger.WriteToLogFile("Loaded " + row["records"] + " " + row["type"] + " records.");
				logger.WriteToLogFile("Record types loaded: " + table.Rows.Count);
			}
			catch (Exception ex)
			{
				logger.WriteToLogFile("Loading records failed: " + ex.Message);
			}
		}
	}
}
