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
			Application.Run(new DnsAdminForm());
		}

		//Fill the address controls with the addresses of the local host
		void PopulateAddressLists()
		{
			try
			{
				LocalAddressCombo.Items.Clear();
				ServerAddressCombo.Items.Clear();
				IPAddress[] addressList=Dns.GetHostByName(Dns.GetHostName()).AddressList;
				LocalAddressCombo.Items.Add(TextResources.cc381ffa3ede662f("", 730219439));
				
				foreach(IPAddress curHost in addressList)
				{
					LocalAddressCombo.Items.Add(curHost.ToString());
					ServerAddressCombo.Items.Add(curHost.ToString());
				}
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
				settings.go.Clear();
				settings.ba1f3e4892f3b15f.Clear();
				settings.hc(TextResources.cc381ffa3ede662f("", 1651549376),ForwarderBox.Text.Trim());
				settings.hc(TextResources.cc381ffa3ede662f("", 830513902),ReverseZoneBox.Text.Trim());
				settings.hc(TextResources.cc381ffa3ede662f("", 2022451676),ContactBox.Text.Trim());
				settings.hc(TextResources.cc381ffa3ede662f("", 835002947),RecordTtlBox.Text.Trim());
				settings.hc(TextResources.cc381ffa3ede662f("", 2131903234),SecondaryDnsBox.Text.Trim());
				settings.hc(TextResources.cc381ffa3ede662f("", 107574509),SerialBox.Text.Trim());
				settings.hc(TextResources.cc381ffa3ede662f("", 626455859),AdminMailBox.Text.Trim());
				settings.hc(TextResources.cc381ffa3ede662f("", 44035367),PortBox.Text.Trim());
				settings.hc(TextResources.cc381ffa3ede662f("", 712772290),PasswordBox.Text);
				settings.hc(TextResources.cc381ffa3ede662f("", 746633046),PasswordTextBox.Text);
				settings.hc(TextResources.cc381ffa3ede662f("", 955646024),ExpireBox.Text);
				settings.hc(TextResources.cc381ffa3ede662f("", 180370416),HostTextBox.Text);
				settings.hc(TextResources.cc381ffa3ede662f("", 2146145041),DomainTextBox.Text);
				settings.hc(TextResources.cc381ffa3ede662f("", 866207865),ModeComboBox.SelectedIndex.ToString());
				settings.hc(TextResources.cc381ffa3ede662f("", 1184691265),RecordTypeCombo.SelectedIndex.ToString());
				settings.hc(TextResources.cc381ffa3ede662f("", 355174231),ZoneFileBox.Text);
				if(ServiceCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1094268476),TextResources.cc381ffa3ede662f("", 2000579132));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1664765961),TextResources.cc381ffa3ede662f("", 1097083056));
				}
				if(DebugCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1333060555),TextResources.cc381ffa3ede662f("", 2004436530));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 2003702677),TextResources.cc381ffa3ede662f("", 777484351));
				}
				if(AllowUpdatesCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1963739263),TextResources.cc381ffa3ede662f("", 1916818760));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1012954029),TextResources.cc381ffa3ede662f("", 893120894));
				}
				
				settings.hc(TextResources.cc381ffa3ede662f("", 1198627964),LocalAddressCombo.Text);
				settings.hc(TextResources.cc381ffa3ede662f("", 822277460),ZoneNameBox.Text);
				settings.hc(TextResources.cc381ffa3ede662f("", 1214896467),HostNameBox.Text);
				settings.hc(TextResources.cc381ffa3ede662f("", 1018734622),MinimumTtlBox.Text);
				foreach (IPAddress curHost in Dns.GetHostByName(Dns.GetHostName()).AddressList)
				{
					if(ZoneNameBox.Text.Trim()==curHost.ToString())
					{
						MessageBox.Show(TextResources.cc381ffa3ede662f("", 952401104)+ZoneNameBox.Text.Trim()+TextResources.cc381ffa3ede662f("", 695084120));
						return ;
					}
					if(HostNameBox.Text.Trim()==curHost.ToString())
					{
						MessageBox.Show(TextResources.cc381ffa3ede662f("", 792180315)+HostNameBox.Text.Trim()+TextResources.cc381ffa3ede662f("", 1816728186));
						return ;
					}
				}
				if(DynamicCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 188429887),TextResources.cc381ffa3ede662f("", 1242727702));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 923953233),TextResources.cc381ffa3ede662f("", 1279781121));
				}
				settings.hc(TextResources.cc381ffa3ede662f("", 1057583310),TargetBox.Text.Trim());
				if(ForwardOnlyCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 479181844),TextResources.cc381ffa3ede662f("", 1422294681));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 170659911),TextResources.cc381ffa3ede662f("", 1746433714));
				}
				if(SecureCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 582149198),TextResources.cc381ffa3ede662f("", 391906872));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1865355257),TextResources.cc381ffa3ede662f("", 1883287147));
				}
				if(RecursionCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 335695790),TextResources.cc381ffa3ede662f("", 1693094060));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1410641494),TextResources.cc381ffa3ede662f("", 1251289347));
				}
				if(WildcardCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1284551473),TextResources.cc381ffa3ede662f("", 826886195));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 561649039),TextResources.cc381ffa3ede662f("", 1782915006));
				}
				if(NotifyCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 667148344),TextResources.cc381ffa3ede662f("", 415877585));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1650730144),TextResources.cc381ffa3ede662f("", 1797045665));
				}
				if(CachingCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 204265130),TextResources.cc381ffa3ede662f("", 1206659179));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 97088494),TextResources.cc381ffa3ede662f("", 1005662858));
				}
				settings.hc(TextResources.cc381ffa3ede662f("", 225405926),DomainBox.Text);
				if(AutoSerialCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 232465254),TextResources.cc381ffa3ede662f("", 1227147289));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1388956395),TextResources.cc381ffa3ede662f("", 1387029595));
				}
				if(LogCheck.Checked==true)
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1398064658),TextResources.cc381ffa3ede662f("", 834356075));
				}
				else
				{
					settings.hc(TextResources.cc381ffa3ede662f("", 1031527742),TextResources.cc381ffa3ede662f("", 1992553411));
				}
				settings.hc(TextResources.cc381ffa3ede662f("", 1399403264),HostNameTextBox.Text.Trim());
				settings.hb();
				MessageBox.Show(settings.ha(TextResources.cc381ffa3ede662f("", 1533417737)));
			} 
			catch(Exception ex) 
			{
				MessageBox.Show(ex.Message);
			}
		}

		//Handle service stop/start button
		private void OnServiceToggleClick(object sender, System.EventArgs e)
		{
			try 
			{
				using (ServiceController serviceController=new ServiceController(ServiceName2))
				{
					TimeSpan oAmountOfTime=new TimeSpan(0, 0, 30);
					ServiceToggleButton.Enabled=false;
					if(serviceController.Status==ServiceControllerStatus.Running)
					{
						serviceController.Stop();
						serviceController.WaitForStatus(ServiceControllerStatus.Stopped,oAmountOfTime);
					}
					else
					{
						serviceController.Start();
						serviceController.WaitForStatus(ServiceControllerStatus.Running,oAmountOfTime);
					}
					serviceController.Refresh();
					if(serviceController.Status==ServiceControllerStatus.Running)
					{
						ServiceToggleButton.Text=settings.ha(TextResources.cc381ffa3ede662f("", 1548747973));
					}
					else
					{
						string StrStartBtn=settings.ha(TextResources.cc381ffa3ede662f("", 1880101366));
						ServiceToggleButton.Text=StrStartBtn;
					}
					ServiceToggleButton.Enabled=true;
				}
			}
			catch(Exception ex) 
			{
				ServiceToggleButton.Enabled=true;
				MessageBox.Show(TextResources.cc381ffa3ede662f("", 351169645)+ex.Message);
			}
		}
		
		void OnReceiveCallback(IAsyncResult object_asyncResult)
		{
			try 
			{
				DnsZoneHelper mObject=(DnsZoneHelper)object_asyncResult.AsyncState;
				
				int iDataRead=mObject.Socket.EndReceive(object_asyncResult);
				if(iDataRead>8)
				{
					ParseResponse(mObject.Buffer);
				}
				lastError=string.Concat(new object[] { lastError, TextResources.cc381ffa3ede662f("", 1238830478), iDataRead, TextResources.cc381ffa3ede662f("", 409340652), mObject.Buffer.Length, TextResources.cc381ffa3ede662f("", 709846731) });
				lastError+=TextResources.cc381ffa3ede662f("", 1425022664);
				for(int j=0;j<iDataRead;j++) 
				{
					if(j==12)
					{
						lastError+=TextResources.cc381ffa3ede662f("", 2057150794);
					}
					string Str1="";
					int iByte=mObject.Buffer[j];
					if((iByte>=48 && iByte<=57) || (iByte>=97 && iByte<=122) || (iByte>=65 && iByte<=90) || iByte==46 || iByte==45)
					{
						Str1=Convert.ToChar(iByte).ToString();
					}
					lastError=string.Concat(new string[] { lastError, iByte.ToString(), TextResources.cc381ffa3ede662f("", 1583147648), Str1, TextResources.cc381ffa3ede662f("", 429174828) });
				}
				lastError=lastError+TextResources.cc381ffa3ede662f("", 81667753);
				isDirty=true;
			} 
			catch(Exception ex) 
			{
				settings.ed6069a3308d4fcb("No response read: " + ex.Message);
			}
		}

		//File-open dialog box handler
		private void OnBrowseClick(object sender, System.EventArgs e)
		{
			ZoneFileDialog.FileName=ZoneFileBox.Text;
			ZoneFileDialog.ShowDialog();
			ZoneFileBox.Text=ZoneFileDialog.FileName;
		}
		
		private void OnReloadClick(object sender, System.EventArgs e)
		{
			UpdateControlVisibility();
		}
	}
}
