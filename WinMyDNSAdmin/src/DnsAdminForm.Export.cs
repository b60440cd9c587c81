/*
 * Writes zone data held by settings into text files under a chosen folder, and holds a few of the
 * form's button handlers. ExportZonesClick writes one list of zone entries. It also writes a file
 * for each zone: the file starts with an SOA block and an NS line, then gets one line per row.
 * zonesWritten decides whether a row starts its zone's file or adds to it. ToggleWorker starts or
 * stops the update thread, keeping updateRunning and the button caption in step.
 */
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
		/// <summary>
		/// Backslashes are escaped first; escaping them later would double the backslashes added
		/// for quotes, so a"b becomes a\"b and not a\\"b. Control characters such as tab become
		/// two-character escapes like \t.
		/// </summary>
		private string NormalizeName(string s)
		{
			string escaped = s;
			escaped = escaped.Replace("\\", "\\\\");   
			escaped = escaped.Replace("\"", "\\\"");   
			escaped = escaped.Replace("'","\\'");   
			escaped = escaped.Replace("\r","\\r");   
			escaped = escaped.Replace("\n","\\n");   
			escaped = escaped.Replace("\f","\\f");   
			escaped = escaped.Replace("\t","\\t");   
			escaped = escaped.Replace("\b","\\b");   
			escaped = escaped.Replace("\v","\\v");   
			return escaped;
		}

		private void ExportZonesClick(object sender, System.EventArgs e)
		{   
			string folder = ExportFolderBox.Text.Trim();
			try  {
				// The list file name is the folder text with ".zones" appended, so a folder of
				// C:\out gives C:\out.zones beside the folder, not inside it.
				using (System.IO.StreamWriter namedConf = new System.IO.StreamWriter(folder + ".zones", false)) {
					DataTable rows = settings.ZoneRows("count_id Mod 3600,currenttime");
					namedConf.WriteLine("// Last NAmeZone update:");
					namedConf.WriteLine("// WHATEVER YOU CREATE WILL BE"); 
					namedConf.WriteLine("// OVERWRITTEN - WWW.ZONETOOL.EXAMPLE;");
					namedConf.WriteLine("//");

					ArrayList zonesWritten = new ArrayList();
					foreach (DataRow row in rows.Rows)
					{
						// TrimEnd with an empty array trims whitespace. The lowercased name
						// without its trailing dot names both the zone and its file, e.g.
						// "Example.COM. " gives example.com and example.com.db.
						string ns = row["ns"].ToString().TrimEnd(new char[0]).ToLower();
						string zone = ns.TrimEnd('.');
						string zoneFile = folder + "/named/zones/" + zone + ".db";
						// the first row of a zone starts its file again, the others add to it
						using (System.IO.StreamWriter writer = new System.IO.StreamWriter(zoneFile, zonesWritten.IndexOf(zone) > -1)) {
							if (zonesWritten.IndexOf(zone) < 0) 
							{
								zonesWritten.Add(zone);
								namedConf.WriteLine("zone \"" + zone + "\" { type master; file \"" + zone + ".db\"; };");
								writer.WriteLine("$TTL 86400");
								writer.WriteLine("@ IN SOA " + zone + ". " + zone + ". (");
								writer.WriteLine(";WINMYDNSADMIN GENERATED FILE - Do NOT modify;");
								writer.WriteLine(";DO NOT MODIFY THIS FILE;");
								writer.WriteLine("");
								writer.WriteLine("\t" + row["serial"].ToString() + "\t;serial (" + row["currenttime"].ToString() + ")");
								writer.WriteLine("\t" + row["refresh"].ToString() + "\t;refresh");
								writer.WriteLine("\t" + row["retry"].ToString() + "\t;update retry");
								writer.WriteLine("\t" + row["expire"].ToString() + "\t;expiry");
								writer.WriteLine("\t" + row["minimum"].ToString() + "\t;minimum");
								writer.WriteLine("\t;" + row["ttl"].ToString() + "\tttl");
								writer.WriteLine("");
								writer.WriteLine(")");
								writer.WriteLine(";THIS FILE IS FOR WINMYDNS AND WINMYDNSADMIN;");
								writer.WriteLine(";www.zonetool.example");
								writer.WriteLine("");
								writer.WriteLine("@ IN NS " + row["soadomain"].ToString());
								writer.WriteLine("");
								writer.WriteLine(";perform a re-bind to add your new localdomain records!");
								writer.WriteLine(";Whatever you add into this pile will be lost on rebinding.");
								writer.WriteLine(";use winmydnsadmin 'SQL' tab to move loopback into your mypdns server.");
								writer.WriteLine("");
							}

							string sName = row["domain"].ToString().TrimEnd('.');
							string sData = row["data"].ToString().TrimEnd(new char[] { '.'});
							string sType = row["type"].ToString().TrimEnd(new char[] { '.'});
							string sAux = row["aux"].ToString().TrimEnd(new char[] { '.'});
							// An empty owner becomes @, the zone origin.
							if (sName == "") sName = "@";
							// All types except A, AAAA and TXT get the trailing dot back, making
							// names in their data absolute: data "mail.example.com." is trimmed,
							// then re-dotted.
							if (sType != "A" && sType != "AAAA" && sType != "TXT") sData += ".";
							string line = "";
							if (sType == "MX") {
								// MX lines place aux as the preference between the type and the
								// target, e.g. "@\tIN\tMX\t10\tmail.example.com.".
								string[] fields = new string[5] {sName, "\tIN\tMX\t", sAux, "\t", sData};
								line = string.Join("", fields);
							} else {
								string[] fields = new string[5] {sName, "\tIN\t", sType, "\t", sData};
								line = string.Join("", fields);
							}
							writer.WriteLine(line);
							writer.Close();
						}
					}
					namedConf.Close();
				}
				MessageBox.Show("To save your Bind named.conf settings, \nmove it into your named/chroot/etc/");
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		private void ShowIndexOf(object sender, System.EventArgs e) {
			String c = "MyDNS";
			String d = ".msc";
			// Shows -1, because the searched text does not occur in the string.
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
			// Stopping aborts the running thread and ignores any exception; starting always
			// creates a new thread for RunUpdateLoop.
			if (updateRunning) {
				try {
					updateThread.Abort();
				} catch {}
				actionButton.Text = "Start MyDNS";
				updateRunning=false;
			} else {
				updateThread = new Thread(new ThreadStart(RunUpdateLoop));
				updateThread.Start();
				actionButton.Text = "Stop MyDNS";
				updateRunning=true;
			}
		}

		void OnCancelClick(object sender, System.EventArgs e)
		{
			// Delegates to StopThreadsAndClose.
			this.StopThreadsAndClose();
		}
	}
}
