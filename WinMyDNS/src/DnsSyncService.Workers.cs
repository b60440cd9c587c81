/*
 * Runs the service's startup sequence, its periodic refresh and the query listeners. StartWorker
 * can restore saved state, then retries the database load and the first zone refresh every 10
 * seconds until each succeeds. In ContinuousMode it then loops forever, refreshing zones every
 * IntervalSeconds and calling RotateArchives. RotateArchives does its work at most once per day,
 * during hour 4. Each listener builds its endpoint, retrying every 2 seconds, then calls
 * ProcessQuery forever with one reused ClientQuery, logging every exception and carrying on.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualBasic;

namespace WinMyDNS
{
    public partial class DnsSyncService : ServiceBase 
    {
		/// <summary>
		/// This method never returns in ContinuousMode, so it must run on its own thread.
		/// </summary>
		public void StartWorker()
			{
			if (HostName == "Windows")
			{
				try
				{
					LoadSerial();
					LoadNodeFile();
					LoadAddressFile();
					CountZoneFiles();
				}
				catch (Exception ex)
				{
					logger.WriteToLogFile("Error loading the saved state = " + ex.Message);
				}
			}
			try
			{
				// Both retry loops end only on success or on an exception, which is logged below
				// before the refresh loop starts.
				while (!LoadRecordsFromDatabase())
				{
					Thread.Sleep(TimeSpan.FromSeconds(10));
				}
				while (!RefreshZones(true))
				{
					Thread.Sleep(TimeSpan.FromSeconds(10));
				}
			}
			catch(Exception ex)
			{
				logger.WriteToLogFile("Error in engine startup = " + ex.Message);
			}
			// Verbose mode is turned on only after the initial load, so the startup passes run
			// without it.
			IsVerbose = true;
			if (ContinuousMode)
			{
				while (true)
				{
					try
					{
						// IntervalSeconds is converted again on each pass, so a changed value
						// takes effect at the next sleep.
						int interval = Convert.ToInt32(IntervalSeconds);
						Thread.Sleep(TimeSpan.FromSeconds(interval));
						RefreshZones(false);
						RotateArchives();
					}
					catch (Exception ex)
					{
						logger.WriteToLogFile("Error in service refresh loop = " + ex.Message);
					}
				}
			}
		}

		private void RotateArchives()
		{
			try
			{
				DateTime current = DateTime.Now;
				// Runs only during hour 4. LastRunDay, keyed on the day of the year, limits it to
				// one completed run per day.
				if (current.Hour == 4)
				{
					String dayofyear = current.DayOfYear.ToString();
					if (dayofyear == LastRunDay) return;
					// failureCount rises on each attempt and is reset only when an attempt gets
					// past the archive step. After three attempts that failed that day, the fourth
					// marks the day as done and skips the work.
					if (failureCount > 2)
					{
						LastRunDay = dayofyear;
						this.failureCount = 0;
						return;
					}
					else
					{
						failureCount++;
					}
					String log_directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
					if (!Directory.Exists(log_directory))
						Directory.CreateDirectory(log_directory);
					if (ServerMode != "SLAVE")
					{
						// Spaces and colons in the timestamp are replaced with underscores so the
						// text can be used in a file name.
						String log_file_name = log_directory + "\\" + ReportPrefix + "_log_" + DateTime.Now.ToString().Replace(" ", "_").Replace(":", "_") + ".txt";
						String archive_message = "Archiving " + ReportPrefix + " log to " + log_file_name;
						logger.WriteToLogFile(archive_message);
						logger.WriteToLogFile(archive_message);
					}
					LastRunDay = dayofyear;
					this.failureCount = 0;
					try
					{
						int file_count = Directory.GetFiles(log_directory).Length;
						// Pruning happens only when the folder holds more than 7 files. It then
						// deletes files older than 7 days whose name contains "_log" after index
						// 5.
						if (file_count > 7)
						{
							string[] files = Directory.GetFiles(log_directory);
							for (int i = 0; i < files.Length; i++)
							{
								String filename = files[i];
								DateTime lastWriteTime = File.GetLastWriteTime(filename);
								DateTime now = DateTime.Now;
								if (lastWriteTime < now.AddDays(-7) && filename.IndexOf("_log") > 5)
									File.Delete(filename);
							}
						}
					}
					catch (Exception ex)
					{
						logger.WriteToLogFile("Failed deleting log files: " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				logger.WriteToLogFile("Error in log rotation = " + ex.Message);
			}
		}

		public void ServeUdpQueries()
		{
			// listenerIndex is read once here, so the listener keeps that value for its whole
			// life.
			int index = listenerIndex;
			// One ClientQuery is reused for every ProcessQuery call on this thread.
			ClientQuery query = new ClientQuery();
			IPEndPoint endpoint = null;
			while (true)
			{
				try
				{
					// Listens on all IPv4 interfaces on port 53.
					endpoint = new IPEndPoint(IPAddress.Parse("0.0.0.0"), 53);
					break;
				}
				catch (Exception ex)
				{
					logger.WriteToLogFile("Error in MainWorkerCore() create service endpoint = " + ex.Message);
					Thread.Sleep(TimeSpan.FromSeconds(2));
				}
			}
			while (true)
			{
				try
				{
					ProcessQuery(index, query, endpoint);
				}
				catch (Exception ex)
				{
					logger.WriteToLogFile("Error in MainWorkerCore() run listen thread = " + ex.Message);
				}
			}
		}

		public void ServeTcpQueries()
		{
			int index = listenerIndex;
			ClientQuery query = new ClientQuery();
			IPEndPoint endpoint = null;
			while (true)
			{
				try
				{
					// This listener binds to the loopback address only.
					endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 53);
					break;
				}
				catch (Exception ex)
				{
					logger.WriteToLogFile("Error in LocalhostWorker() create service endpoint = " + ex.Message);
					Thread.Sleep(TimeSpan.FromSeconds(2));
				}
			}
			while (true)
			{
				try
				{
					// IsTcp is set again before each call because the same query object is reused.
					query.IsTcp = true;
					ProcessQuery(index, query, endpoint);
				}
				catch (Exception ex)
				{
					logger.WriteToLogFile("Error in LocalhostWorker() run listen thread = " + ex.Message);
				}
			}
		}


    }
}
