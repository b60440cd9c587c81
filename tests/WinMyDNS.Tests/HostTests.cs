using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace WinMyDNS.Tests
{
	/// <summary>
	/// What the service does with its host: the installer and the ICMP echo.
	/// </summary>
	public class HostTests
	{
		[Fact]
		public void InstallutilRunsTheServiceInstaller()
		{
			string exe = typeof(DnsSyncService).Assembly.Location;
			foreach (string arguments in new[] { "", "/u " })
			{
				// installutil takes an argument that starts with '/' for a switch: the assembly goes by its file name.
				ProcessStartInfo start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + arguments + Path.GetFileName(exe))
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					WorkingDirectory = Path.GetDirectoryName(exe)
				};
				using (Process installutil = Process.Start(start))
				{
					string output = installutil.StandardOutput.ReadToEnd();
					installutil.WaitForExit();
					Assert.Equal(0, installutil.ExitCode);
					Assert.Contains(arguments == "" ? "OnAfterInstall" : "OnAfterUninstall", output);
				}
			}
		}

		[Fact]
		public void PingToLoopbackGetsItsEchoReply()
		{
			IcmpClient client = new IcmpClient();
			try
			{
				Assert.True(client.SendPing("127.0.0.1", 0x2345, 77));
				Task<bool> receiving = Task.Run(() => client.StartReceiving());
				Assert.True(receiving.Wait(TimeSpan.FromSeconds(5)));
				Assert.True(receiving.Result);
			}
			finally
			{
				client.Close();
			}
		}

		[Fact]
		public void ReceivingGivesUpWhenNoReplyComes()
		{
			IcmpClient client = new IcmpClient();
			try
			{
				// Nothing was sent, so no echo reply of this session comes.
				Task<bool> receiving = Task.Run(() => client.StartReceiving());
				Assert.True(receiving.Wait(TimeSpan.FromSeconds(10)));
				Assert.False(receiving.Result);
			}
			finally
			{
				client.Close();
			}
		}

		[Fact]
		public void OnlyAnEchoReplyOfThisSessionIsRecognised()
		{
			IcmpClient client = new IcmpClient();
			try
			{
				client.SendPing("127.0.0.1", 0x2345, 77);
				byte[] reply = new byte[44];
				reply[24] = 0x45;
				reply[25] = 0x23;	// identifier
				reply[32] = 77;		// session
				Assert.True(client.ParseMessage(reply, reply.Length));
				Assert.False(client.ParseMessage(reply, 35));
				reply[20] = 8;		// an echo request
				Assert.False(client.ParseMessage(reply, reply.Length));
				reply[20] = 0;
				reply[32] = 78;
				Assert.False(client.ParseMessage(reply, reply.Length));
			}
			finally
			{
				client.Close();
			}
		}
	}
}
