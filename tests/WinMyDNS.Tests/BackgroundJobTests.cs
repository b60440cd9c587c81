using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace WinMyDNS.Tests
{
	/// <summary>
	/// The jobs behind the licence gate, with the gate opened by the test itself.
	/// </summary>
	public class BackgroundJobTests : IDisposable
	{
		private readonly SettingsScope settings = new SettingsScope();
		private readonly TestService service = new TestService { ContinuousMode = true };

		public void Dispose() => settings.Dispose();

		[Fact]
		public void RefreshZonesFailsWithoutItsQueryAndSaysSo()
		{
			long mark = ServiceLog.Mark();
			Assert.False(service.RefreshZones(false));
			Assert.Contains("Unable to create bind files", ServiceLog.Since(mark));
		}

		[Fact]
		public void RotateArchivesActsAtFourOClockOnly()
		{
			string logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
			if (Directory.Exists(logDirectory))
				Directory.Delete(logDirectory, true);
			service.ReportPrefix = "zone";
			long mark = ServiceLog.Mark();
			bool fourOClock = DateTime.Now.Hour == 4;
			Private.Call(service, "RotateArchives");
			Assert.Equal(fourOClock, ServiceLog.Since(mark).Contains("Archiving zone log to "));
			Assert.Equal(fourOClock, Directory.Exists(logDirectory));
		}

		[Fact]
		public void RetryLoopLogsHostsAliveAndOffline()
		{
			TcpListener alive = new TcpListener(IPAddress.Loopback, 0);
			alive.Start();
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();

			Private.Set(service, "recordLimit", 30000);
			service.bindAddress2 = "on";
			ArrayList endPoints = Private.Get<ArrayList>(service, "endPoints");
			ArrayList hostNames = Private.Get<ArrayList>(service, "hostNames");
			Private.Get<ArrayList>(service, "addresses").Add("alive.test");
			endPoints.Add(null);
			long mark = ServiceLog.Mark();
			Thread loop = new Thread(service.RunRetryLoop);
			loop.Start();
			try
			{
				// The loop reloads its hosts from the database first; the hidden query leaves them empty.
				while (endPoints.Count > 0)
					Thread.Sleep(10);
				hostNames.Add("alive.test");
				endPoints.Add(alive.LocalEndpoint);
				hostNames.Add("down.test");
				endPoints.Add(new IPEndPoint(IPAddress.Loopback, closedPort));

				string log = ServiceLog.WaitFor(mark, "internet_offline", 1, 15);
				Assert.Contains("TCP-connection OK [alive.test127.0.0.1:53]", log);
				Assert.Contains("internet_alivealive.test", log);
				Assert.Contains("TCP-connection Failed [down.test127.0.0.1:53]", log);
				Assert.Contains("internet_offlinedown.test", log);
			}
			finally
			{
				loop.Abort();
				alive.Stop();
			}
		}
	}
}
