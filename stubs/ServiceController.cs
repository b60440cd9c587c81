// Stand-in for System.ServiceProcess.ServiceController, compiled into the admin window off Windows, where no
// service control manager runs: it starts the service with mono-service, stops it with SIGTERM, and reads its
// status from mono-service's lock file (/tmp/<service>.lock, which holds the process id while it runs) and that
// process's signal mask.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace WinMyDNSAdmin
{
	public class ServiceController : IDisposable
	{
		private readonly string serviceName;

		public ServiceController(string name)
		{
			serviceName = name;
			Refresh();
		}

		public ServiceControllerStatus Status { get; private set; }

		private string LockFile => Path.Combine(Path.GetTempPath(), serviceName + ".lock");

		public void Refresh()
		{
			string pid = File.Exists(LockFile) ? File.ReadAllText(LockFile).Trim() : "";
			string process = "/proc/" + pid + "/";
			// The lock may be left by a host that died, its process id since taken by another program.
			if (pid == "" || !File.Exists(process + "cmdline") || !File.ReadAllText(process + "cmdline").Contains(serviceName + ".exe"))
			{
				Status = ServiceControllerStatus.Stopped;
				return;
			}
			// mono-service catches SIGTERM (bit 14 of SigCgt) once OnStart has returned; a TERM before that kills it.
			string caught = File.ReadAllLines(process + "status").First(line => line.StartsWith("SigCgt:")).Substring(7).Trim();
			Status = (Convert.ToUInt64(caught, 16) & (1UL << 14)) != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
		}

		public void Start()
		{
			// mono-service will not start while a lock file stands, even one left by a service that died.
			Refresh();
			if (Status == ServiceControllerStatus.Stopped)
				File.Delete(LockFile);
			string directory = AppDomain.CurrentDomain.BaseDirectory;
			string arguments = "-l:" + LockFile + " -d:" + directory + " " + Path.Combine(directory, serviceName + ".exe");
			Process.Start("mono-service", arguments).WaitForExit();
		}

		public void Stop() => Process.Start("kill", "-TERM " + File.ReadAllText(LockFile).Trim()).WaitForExit();

		public void WaitForStatus(ServiceControllerStatus desired, TimeSpan timeout)
		{
			DateTime end = DateTime.Now + timeout;
			for (Refresh(); Status != desired; Refresh())
			{
				if (DateTime.Now > end)
					throw new System.ServiceProcess.TimeoutException(serviceName + " did not reach " + desired);
				Thread.Sleep(250);
			}
		}

		public void Dispose()
		{
		}
	}
}
