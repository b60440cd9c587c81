using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace WinMyDNS.Tests
{
	/// <summary>
	/// The licence gate: an expiry date, the registration call and the licence file.
	/// </summary>
	public class LicenceTests : IDisposable
	{
		private readonly SettingsScope settings = new SettingsScope();
		private readonly TestService service = new TestService();
		private readonly HttpListener registrationServer = new HttpListener();
		private int requests = 0;

		public LicenceTests()
		{
			// A registration server here that refuses every request.
			int port = new Random().Next(20000, 30000);
			registrationServer.Prefixes.Add("http://127.0.0.1:" + port + "/");
			registrationServer.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext context = registrationServer.GetContext();
						Interlocked.Increment(ref requests);
						context.Response.StatusCode = 403;
						context.Response.Close();
					}
				}
				catch (HttpListenerException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
			}) { IsBackground = true }.Start();
			service.hostName = "127.0.0.1:" + port;
			service.bindAddress = "ALL";
			service.forwarderList = "127.0.0.1";
		}

		public void Dispose()
		{
			registrationServer.Close();
			File.Delete(new ActivityLogger().dfe421c50ce68afe);
			settings.Dispose();
		}

		[Fact]
		public void PastExpiryDateIsRefusedBeforeTheRegistrationCall()
		{
			service.expiryDate = "2000-01-01";
			Assert.False((bool)Private.Call(service, "RefreshRecords"));
			Assert.Equal(0, requests);
		}

		[Fact]
		public void RefusedRegistrationKeepsTheGateShut()
		{
			service.expiryDate = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd");
			Assert.False((bool)Private.Call(service, "RefreshRecords"));
			Assert.Equal(1, requests);
		}

		[Fact]
		public void LicenceFileOfAnotherMachineIsRefused()
		{
			File.WriteAllText(new ActivityLogger().dfe421c50ce68afe, "\tANOTHERMACHINE\n");
			service.recordName = "ANOTHERMACHINE";
			Assert.NotEqual("ANOTHERMACHINE", new ActivityLogger().dp());
			Assert.False(service.UpdateWithRetry());
		}
	}
}
