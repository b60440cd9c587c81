/*
 * Holds the form's lifetime, entry point and several event handlers. It fills the address combos
 * from this host's addresses and gathers every settings control into key/value pairs before saving
 * them. It also starts or stops a Windows service and relabels the toggle button to match the
 * resulting status. It completes an asynchronous socket receive by passing the reply to
 * ParseResponse and appending a byte dump to responseDump. Shared state is the settings object,
 * responseDump and the responseReceived flag.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.ServiceProcess;

using System.IO;

namespace WinMyDNSAdmin
{
	/// <summary>
	/// WinMyDNS Admin app main form
	/// </summary>
	public partial class DnsAdminForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is null when no designer components were created, so it is only disposed
			// when present and only during an explicit dispose.
			if( disposing && this.components != null )
				this.components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Program entrypoint that sets off the WinMyDNS admin app
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Application.Run blocks on the message loop until the form closes; Windows Forms
			// needs the STAThread apartment set on Main.
			Application.Run(new DnsAdminForm());
		}

		//Fill the address controls with the addresses of the local host
		void PopulateAddressLists()
		{
			try
			{
				// Both combos are cleared first so that calling this again does not duplicate
				// entries.
				LocalAddressCombo.Items.Clear();
				ServerAddressCombo.Items.Clear();
				// The local host name is resolved to all of its addresses, and each one is offered
				// in both combos.
				IPAddress[] addressList=Dns.GetHostByName(Dns.GetHostName()).AddressList;
				// The local combo gets one extra leading entry before the host addresses, so its
				// index 0 is that entry. The server combo starts directly with the first address.
				LocalAddressCombo.Items.Add(ResourceStrings.DecodeText("", 730219439));
				
				foreach(IPAddress curHost in addressList)
				{
					LocalAddressCombo.Items.Add(curHost.ToString());
					ServerAddressCombo.Items.Add(curHost.ToString());
				}
				// Index 0 is only selected when items exist, which avoids an out-of-range error on
				// an empty list. The local combo always has at least its leading entry.
				if(LocalAddressCombo.Items.Count > 0)
				{
					LocalAddressCombo.SelectedIndex=0;
				}
				if(ServerAddressCombo.Items.Count > 0)
				{
					ServerAddressCombo.SelectedIndex=0;
				}
			} 
			catch(Exception ex) 
			{
				// Errors are shown rather than rethrown, so the form stays usable with empty or
				// partly filled lists.
				MessageBox.Show(ex.Message);
				if(ex.InnerException!=null)
				{
					MessageBox.Show(ex.InnerException.Message);
				}
			}
		}
		
		//Handle send settings
		private void OnSaveClick(object sender, System.EventArgs e)
		{
			try	
			{
				// Both pending collections are emptied before the AddSetting calls, so only this
				// click's pairs are present when SaveSettings runs.
				settings.PendingKeys.Clear();
				settings.PendingValues.Clear();
				// These text values are trimmed. The password, expire, host, domain, zone-file,
				// zone-name and similar values further down are stored exactly as typed.
				settings.AddSetting(ResourceStrings.DecodeText("", 1651549376),ForwarderBox.Text.Trim());
				settings.AddSetting(ResourceStrings.DecodeText("", 830513902),ReverseZoneBox.Text.Trim());
				settings.AddSetting(ResourceStrings.DecodeText("", 2022451676),ContactBox.Text.Trim());
				settings.AddSetting(ResourceStrings.DecodeText("", 835002947),RecordTtlBox.Text.Trim());
				settings.AddSetting(ResourceStrings.DecodeText("", 2131903234),SecondaryDnsBox.Text.Trim());
				settings.AddSetting(ResourceStrings.DecodeText("", 107574509),SerialBox.Text.Trim());
				settings.AddSetting(ResourceStrings.DecodeText("", 626455859),AdminMailBox.Text.Trim());
				settings.AddSetting(ResourceStrings.DecodeText("", 44035367),PortBox.Text.Trim());
				settings.AddSetting(ResourceStrings.DecodeText("", 712772290),PasswordBox.Text);
				settings.AddSetting(ResourceStrings.DecodeText("", 746633046),PasswordTextBox.Text);
				settings.AddSetting(ResourceStrings.DecodeText("", 955646024),ExpireBox.Text);
				settings.AddSetting(ResourceStrings.DecodeText("", 180370416),HostTextBox.Text);
				settings.AddSetting(ResourceStrings.DecodeText("", 2146145041),DomainTextBox.Text);
				// Combo boxes are saved by selected index, not text, so -1 is stored when nothing
				// is selected.
				settings.AddSetting(ResourceStrings.DecodeText("", 866207865),ModeComboBox.SelectedIndex.ToString());
				settings.AddSetting(ResourceStrings.DecodeText("", 1184691265),RecordTypeCombo.SelectedIndex.ToString());
				settings.AddSetting(ResourceStrings.DecodeText("", 355174231),ZoneFileBox.Text);
				// Each checkbox adds one key/value pair, and the checked and unchecked branches
				// use different decoded key and value codes.
				if(ServiceCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1094268476),ResourceStrings.DecodeText("", 2000579132));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1664765961),ResourceStrings.DecodeText("", 1097083056));
				}
				if(DebugCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1333060555),ResourceStrings.DecodeText("", 2004436530));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 2003702677),ResourceStrings.DecodeText("", 777484351));
				}
				if(AllowUpdatesCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1963739263),ResourceStrings.DecodeText("", 1916818760));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1012954029),ResourceStrings.DecodeText("", 893120894));
				}
				
				settings.AddSetting(ResourceStrings.DecodeText("", 1198627964),LocalAddressCombo.Text);
				settings.AddSetting(ResourceStrings.DecodeText("", 822277460),ZoneNameBox.Text);
				settings.AddSetting(ResourceStrings.DecodeText("", 1214896467),HostNameBox.Text);
				settings.AddSetting(ResourceStrings.DecodeText("", 1018734622),MinimumTtlBox.Text);
				// The address check comes midway through. If the zone name or host name equals one
				// of this machine's addresses, a message is shown and the method returns before
				// SaveSettings. The pairs added so far stay pending and nothing is written.
				foreach (IPAddress curHost in Dns.GetHostByName(Dns.GetHostName()).AddressList)
				{
					if(ZoneNameBox.Text.Trim()==curHost.ToString())
					{
						MessageBox.Show(ResourceStrings.DecodeText("", 952401104)+ZoneNameBox.Text.Trim()+ResourceStrings.DecodeText("", 695084120));
						return ;
					}
					if(HostNameBox.Text.Trim()==curHost.ToString())
					{
						MessageBox.Show(ResourceStrings.DecodeText("", 792180315)+HostNameBox.Text.Trim()+ResourceStrings.DecodeText("", 1816728186));
						return ;
					}
				}
				if(DynamicCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 188429887),ResourceStrings.DecodeText("", 1242727702));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 923953233),ResourceStrings.DecodeText("", 1279781121));
				}
				settings.AddSetting(ResourceStrings.DecodeText("", 1057583310),TargetBox.Text.Trim());
				if(ForwardOnlyCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 479181844),ResourceStrings.DecodeText("", 1422294681));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 170659911),ResourceStrings.DecodeText("", 1746433714));
				}
				if(SecureCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 582149198),ResourceStrings.DecodeText("", 391906872));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1865355257),ResourceStrings.DecodeText("", 1883287147));
				}
				if(RecursionCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 335695790),ResourceStrings.DecodeText("", 1693094060));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1410641494),ResourceStrings.DecodeText("", 1251289347));
				}
				if(WildcardCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1284551473),ResourceStrings.DecodeText("", 826886195));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 561649039),ResourceStrings.DecodeText("", 1782915006));
				}
				if(NotifyCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 667148344),ResourceStrings.DecodeText("", 415877585));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1650730144),ResourceStrings.DecodeText("", 1797045665));
				}
				if(CachingCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 204265130),ResourceStrings.DecodeText("", 1206659179));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 97088494),ResourceStrings.DecodeText("", 1005662858));
				}
				settings.AddSetting(ResourceStrings.DecodeText("", 225405926),DomainBox.Text);
				if(AutoSerialCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 232465254),ResourceStrings.DecodeText("", 1227147289));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1388956395),ResourceStrings.DecodeText("", 1387029595));
				}
				if(LogCheck.Checked==true)
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1398064658),ResourceStrings.DecodeText("", 834356075));
				}
				else
				{
					settings.AddSetting(ResourceStrings.DecodeText("", 1031527742),ResourceStrings.DecodeText("", 1992553411));
				}
				settings.AddSetting(ResourceStrings.DecodeText("", 1399403264),HostNameTextBox.Text.Trim());
				// SaveSettings runs only after every pair has been added and the address check has
				// passed.
				settings.SaveSettings();
				// The confirmation text shown to the user is itself read from settings.
				MessageBox.Show(settings.ReadSetting(ResourceStrings.DecodeText("", 1533417737)));
			} 
			catch(Exception ex) 
			{
				// Any failure, including one inside SaveSettings, is only reported in a message
				// box, and the form stays open.
				MessageBox.Show(ex.Message);
			}
		}

		//Handle service stop/start button
		private void OnServiceToggleClick(object sender, System.EventArgs e)
		{
			try 
			{
				// The using block disposes the ServiceController even when Stop, Start or
				// WaitForStatus throws.
				using (ServiceController serviceController=new ServiceController(serviceName))
				{
					// If the service does not reach the target status within 30 seconds,
					// WaitForStatus throws, and the catch below re-enables the button.
					TimeSpan timeout=new TimeSpan(0, 0, 30);
					// The button stays disabled while waiting so that a second click cannot issue
					// a conflicting command.
					ServiceToggleButton.Enabled=false;
					// Any status other than Running, including paused or pending states, takes the
					// Start branch.
					if(serviceController.Status==ServiceControllerStatus.Running)
					{
						serviceController.Stop();
						serviceController.WaitForStatus(ServiceControllerStatus.Stopped,timeout);
					}
					else
					{
						serviceController.Start();
						serviceController.WaitForStatus(ServiceControllerStatus.Running,timeout);
					}
					// Refresh makes the next Status read query the service again instead of
					// reusing the cached value, so the label reflects the real outcome.
					serviceController.Refresh();
					if(serviceController.Status==ServiceControllerStatus.Running)
					{
						ServiceToggleButton.Text=settings.ReadSetting(ResourceStrings.DecodeText("", 1548747973));
					}
					else
					{
						ServiceToggleButton.Text=settings.ReadSetting(ResourceStrings.DecodeText("", 1880101366));
					}
					ServiceToggleButton.Enabled=true;
				}
			}
			catch(Exception ex) 
			{
				// The button must be re-enabled here too, because an exception skips the re-enable
				// line inside the using block.
				ServiceToggleButton.Enabled=true;
				MessageBox.Show(ResourceStrings.DecodeText("", 351169645)+ex.Message);
			}
		}
		
		/// <summary>
		/// Completes an asynchronous receive. AsyncState must be the DnsZoneHelper that holds the
		/// socket and the buffer the data was read into.
		/// </summary>
		void OnReceiveCallback(IAsyncResult result)
		{
			try 
			{
				DnsZoneHelper query=(DnsZoneHelper)result.AsyncState;
				
				// EndReceive returns the number of bytes actually received.
				int received=query.Socket.EndReceive(result);
				// Only replies longer than 8 bytes are parsed. ParseResponse receives the whole
				// buffer rather than just the received bytes, and reads header bytes up to offset
				// 11.
				if(received>8)
				{
					ParseResponse(query.Buffer);
				}
				// The dump is built whether or not parsing ran, and it records both the received
				// count and the buffer size.
				responseDump=string.Concat(new object[] { responseDump, ResourceStrings.DecodeText("", 1238830478), received, ResourceStrings.DecodeText("", 409340652), query.Buffer.Length, ResourceStrings.DecodeText("", 709846731) });
				responseDump+=ResourceStrings.DecodeText("", 1425022664);
				for(int j=0;j<received;j++) 
				{
					// A separator is inserted at offset 12, where the fixed header ends and the
					// question section begins.
					if(j==12)
					{
						responseDump+=ResourceStrings.DecodeText("", 2057150794);
					}
					string printable="";
					int value=query.Buffer[j];
					// Only ASCII digits, letters, '.' and '-' get a printable character; every
					// other byte shows only its decimal value. For example, byte 97 yields "97"
					// with "a", while byte 3 yields "3" with an empty printable.
					if((value>=48 && value<=57) || (value>=97 && value<=122) || (value>=65 && value<=90) || value==46 || value==45)
					{
						printable=Convert.ToChar(value).ToString();
					}
					responseDump=string.Concat(new string[] { responseDump, value.ToString(), ResourceStrings.DecodeText("", 1583147648), printable, ResourceStrings.DecodeText("", 429174828) });
				}
				responseDump=responseDump+ResourceStrings.DecodeText("", 81667753);
				// The flag is set last, after responseDump is complete, so code that checks it
				// sees the finished dump.
				responseReceived=true;
			} 
			catch(Exception ex) 
			{
				// Failures are logged rather than shown, and responseReceived is left unchanged.
				settings.WriteToLogFile("No response read: " + ex.Message);
			}
		}

		//File-open dialog box handler
		private void OnBrowseClick(object sender, System.EventArgs e)
		{
			// The dialog opens at the current path. The ShowDialog result is not checked, so
			// FileName is copied back whichever button closes the dialog.
			ZoneFileDialog.FileName=ZoneFileBox.Text;
			ZoneFileDialog.ShowDialog();
			ZoneFileBox.Text=ZoneFileDialog.FileName;
		}
		
		private void OnReloadClick(object sender, System.EventArgs e)
		{
			// Reload only reapplies control visibility for the currently selected mode.
			ApplyModeLayout();
		}
	}
}
