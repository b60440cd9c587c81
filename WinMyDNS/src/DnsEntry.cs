using System;
using System.Data;

namespace WinMyDNS {
	public partial class DnsEntry {
		/// <summary>
		/// Defaults to an empty string rather than null until assigned.
		/// </summary>
		public string Text = "";

		/// <summary>
		/// Start step in "mysql" mode: checks the database and keeps its version in Text.
		/// </summary>
		public void CheckDatabase(ActivityLogger logger)
		{
			try
			{
				DataTable table = logger.ExecuteQuery("select version();");
				Text = table.Rows[0][0].ToString();
				logger.WriteToLogFile("Database server " + Text);
			}
			catch (Exception ex)
			{
				logger.WriteToLogFile("Database check failed: " + ex.Message);
			}
		}
	}
}
