using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace WinMyDNS
{
	/// <summary>
	/// RunInstaller(true) lets InstallUtil find and run this installer; without it the service is
	/// never registered.
	/// </summary>
	[RunInstaller(true)]
	public class DnsServiceInstaller : Installer
	{
		public DnsServiceInstaller()
		{
			//This call is required by the Designer.
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			// components stays null unless the designer adds items, so it is checked before
			// disposing.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//NOTE: The following procedure is required by the Component Designer
		//It can be modified using the Component Designer.
		//Do not modify it using the code editor.
		private ServiceProcessInstaller processInstaller;
		private ServiceInstaller serviceInstaller;
		private Container components = null;

		private void InitializeComponent()
		{
			// Instantiate installers for process and services.
			processInstaller = new ServiceProcessInstaller();
			serviceInstaller = new ServiceInstaller();

			// The service runs under the system account.
			processInstaller.Account = ServiceAccount.LocalSystem;

			processInstaller.Username = null;
			processInstaller.Password = null;
			serviceInstaller.ServiceName = "WinMyDNS";
			serviceInstaller.StartType = ServiceStartMode.Automatic;

			// Add installers to collection. Order is not important.
			Installers.AddRange(new Installer[] { processInstaller, serviceInstaller });
		}
	}

}
