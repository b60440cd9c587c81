using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using System.ServiceProcess;
using Microsoft.Win32;

namespace WinMyDNSAdmin
{
	public partial class DnsAdminForm : System.Windows.Forms.Form
	{   
		private string NormalizeName(string s)
		{
			string tv = s;
			tv = tv.Replace("\\", "\\\\");   
			tv = tv.Replace("\"", "\\\"");   
			tv = tv.Replace("'","\\'");   
			tv = tv.Replace("\r","\\r");   
			tv = tv.Replace("\n","\\n");   
			tv = tv.Replace("\f","\\f");   
			tv = tv.Replace("\t","\\t");   
			tv = tv.Replace("\b","\\b");   
			tv = tv.Replace("\v","\\v");   
			return tv;
		}

		private void ExportZonesClick(object sender, System.EventArgs e)
		{   
			string fn = (hostTextBox.Text).Trim();
			try  {
				using (System.IO.StreamWriter zfile = new System.IO.StreamWriter(fn + ".zones", false)) {
					DataTable DT_ = settings.getdata("count_id Mod 3600,currenttime");
					zfile.WriteLine("// Last NAmeZone update:");
					zfile.WriteLine("// WHATEVER YOU CREATE WILL BE"); 
					zfile.WriteLine("// OVERWRITTEN - WWW.ZONETOOL.EXAMPLE;");
					zfile.WriteLine("//");

					ArrayList zok = new ArrayList();
					foreach (DataRow dr in DT_.Rows)
					{
						DataRow Datarow = dr;
						string sn = Datarow["ns"].ToString().TrimEnd(new char[0]).ToLower();
						char[] cw = new char[1];
						cw[0] = '.';
						string spns = sn.TrimEnd(cw);
						string fName = fn + "/named/zones/" + spns + ".db";
						// the first row of a zone starts its file again, the others add to it
						using (System.IO.StreamWriter f = new System.IO.StreamWriter(fName, zok.IndexOf(spns) > -1)) {
							if (zok.IndexOf(spns) < 0) 
							{
								zok.Add(spns);
								zfile.WriteLine("zone \"" + spns + "\" { type master; file \"" + spns + ".db\"; };");
								f.WriteLine("$TTL 86400");
								f.WriteLine("@ IN SOA " + spns + ". " + spns + ". (");
								f.WriteLine(";WINMYDNSADMIN GENERATED FILE - Do NOT modify;");
								f.WriteLine(";DO NOT MODIFY THIS FILE;");
								f.WriteLine("");
								f.WriteLine("\t" + Datarow["serial"].ToString() + "\t;serial (" + Datarow["currenttime"].ToString() + ")");
								f.WriteLine("\t" + Datarow["refresh"].ToString() + "\t;refresh");
								f.WriteLine("\t" + Datarow["retry"].ToString() + "\t;update retry");
								f.WriteLine("\t" + Datarow["expire"].ToString() + "\t;expiry");
								f.WriteLine("\t" + Datarow["minimum"].ToString() + "\t;minimum");
								f.WriteLine("\t;" + Datarow["ttl"].ToString() + "\tttl");
								f.WriteLine("");
								f.WriteLine(")");
								f.WriteLine(";THIS FILE IS FOR WINMYDNS AND WINMYDNSADMIN;");
								f.WriteLine(";www.zonetool.example");
								f.WriteLine("");
								f.WriteLine("@ IN NS " + Datarow["soadomain"].ToString());
								f.WriteLine("");
								f.WriteLine(";perform a re-bind to add your new localdomain records!");
								f.WriteLine(";Whatever you add into this pile will be lost on rebinding.");
								f.WriteLine(";use winmydnsadmin 'SQL' tab to move loopback into your mypdns server.");
								f.WriteLine("");
							}

							char[] mStrDel = new char[1]; mStrDel[0] = '.';
							string sName = Datarow["domain"].ToString().TrimEnd(mStrDel);
							string sData = Datarow["data"].ToString().TrimEnd(new char[] { '.'});
							string sType = Datarow["type"].ToString().TrimEnd(new char[] { '.'});
							string sAux = Datarow["aux"].ToString().TrimEnd(new char[] { '.'});
							if (sName == "") sName = "@";
							if (sType != "A" && sType != "AAAA" && sType != "TXT") sData += ".";
							string sOut = "";
							if (sType == "MX") {
								string[] cn = new string[5] {sName, "\tIN\tMX\t", sAux, "\t", sData};
								sOut = string.Join("", cn);
							} else {
								string[] cn = new string[5] {sName, "\tIN\t", sType, "\t", sData};
								sOut = string.Join("", cn);
							}
							f.WriteLine(sOut);
							f.Close();
						}
					}
					zfile.Close();
				}
				MessageBox.Show("To save your Bind named.conf settings, \nmove it into your named/chroot/etc/");
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		private void ShowIndexOf(object sender, System.EventArgs e) {
			String c = "MyDNS";
			String d = ".msc";
			MessageBox.Show(c.IndexOf(d).ToString());
		}
		private void ShowLongValue(object sender, System.EventArgs e) {
			long a = 79235168;
			MessageBox.Show("SERVER VERSION:\n" + a.ToString() + ".\n\n");
		}

		private void HandleNoOp(object sender, System.EventArgs e)
		{
		}

		private void ToggleWorker(object sender, System.EventArgs e)
		{
			if (isBusy) {
				try {
					refreshThread.Abort();
				} catch {}
				actionButton.Text = "Start MyDNS";
				isBusy=false;
			} else {
				refreshThread = new Thread(new ThreadStart(MyActions));
				refreshThread.Start();
				actionButton.Text = "Stop MyDNS";
				isBusy=true;
			}
		}

		void OnCancelClick(object sender, System.EventArgs e)
		{
			this.syswatch();
		}
	}
}
