using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using MySqlConnector;

namespace WinMyDNS
{
	/// <summary>
	/// The settings (registry), the database and the log of the service. The admin window keeps its
	/// settings through it too.
	/// </summary>
	public class ActivityLogger
	{
		public const string SettingsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\WinMyDNS";
		public const string DefaultConnectionString = "Server=localhost;Database=winmydns;User ID=winmydns;Password=winmydns";
		private static readonly object logLock = new object();
		private static readonly string[] typeNames = { "A", "NS", "CNAME", "SOA", "PTR", "MX", "TXT", "AAAA", "SRV", "ANY" };
		private static readonly int[] typeIds = { 1, 2, 5, 6, 12, 15, 16, 28, 33, 255 };

		public ArrayList PendingKeys = new ArrayList();		// setting keys waiting for SaveSettings()
		public ArrayList PendingValues = new ArrayList();	// their values
		public ArrayList Addresses = new ArrayList();
		public ArrayList Records = new ArrayList();
		public string LastReply = "";

		public string LogFile { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinMyDNS.log"); } }
		public string ZoneDirectory { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zones"); } }
		public string dfe421c50ce68afe { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinMyDNS.lic"); } }
		public string Debug { get { return ReadSetting("Debug"); } }

		// Settings

		public string ReadSetting(string key)
		{
			object value = Registry.GetValue(SettingsKey, key, "");
			return value == null ? "" : value.ToString();
		}

		public long ReadNumber(string key, long defaultValue)
		{
			long value;
			return long.TryParse(ReadSetting(key), out value) ? value : defaultValue;
		}

		public void AddSetting(string key, string value)
		{
			PendingKeys.Add(key);
			PendingValues.Add(value);
		}

		public void SaveSettings()
		{
			for (int i = 0; i < PendingKeys.Count; i++)
				Registry.SetValue(SettingsKey, (string)PendingKeys[i], (string)PendingValues[i]);
		}

		public string UpdateUser() => ReadSetting("UpdateUser");
		public string UpdatePassword() => ReadSetting("UpdatePassword");

		public void KeepReply(string reply)
		{
			LastReply = reply;
			WriteToLogFile("Update server replied: " + reply);
		}

		// Database

		public DataTable ExecuteQuery(string sql)
		{
			string connectionString = ReadSetting("ConnectionString");
			DataTable table = new DataTable();
			using (MySqlConnection connection = new MySqlConnection(connectionString != "" ? connectionString : DefaultConnectionString))
			using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, connection))
				adapter.Fill(table);
			return table;
		}

		/// <summary>
		/// The zone rows to export, with the extra fields asked for.
		/// </summary>
		public DataTable ZoneRows(string fields) => ExecuteQuery("select *, " + fields + " from mydns order by ns, id");

		// Log

		public void WriteToLogFile(string text)
		{
			byte[] line = Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
			// Shared for writing too: a thread aborted while it writes must not lock the others out.
			lock (logLock)
				using (FileStream stream = new FileStream(LogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
					stream.Write(line, 0, line.Length);
		}

		public void WriteEntry(string text) => WriteToLogFile(text);
		public void WriteEntry(string source, string text) => WriteToLogFile((source + " " + text).Trim());
		public void WriteStatus(string text) => WriteToLogFile(text);
		public void RecordEvent(string text, long line) => WriteToLogFile(text + " (" + line + ")");
		// the names the licence check calls the log by
		public void cs(string text) => WriteToLogFile(text);
		public void cn(string text) => WriteToLogFile(text);
		public void ed6069a3308d4fcb(string text) => WriteToLogFile(text);

		public void LogStart() => WriteToLogFile("WinMyDNS " + dq() + " starting on " + Dns.GetHostName());
		public string StatusMessage(string text) => "WinMyDNS : " + text;

		// This machine

		/// <summary>
		/// This machine's key, as the licence file names it.
		/// </summary>
		public string dp()
		{
			string machine = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion;
			using (MD5 md5 = MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(machine))).Replace("-", "");
		}

		public string dq() => Assembly.GetExecutingAssembly().GetName().Version.ToString();

		public string ReadAddress() => ResolveAddress(Dns.GetHostName());

		/// <summary>
		/// A host name's IPv4 address; an address or "" comes back as it is.
		/// </summary>
		public string ResolveAddress(string host)
		{
			IPAddress address;
			if (host == "" || IPAddress.TryParse(host, out address))
				return host;
			foreach (IPAddress entry in Dns.GetHostAddresses(host))
				if (entry.AddressFamily == AddressFamily.InterNetwork)
					return entry.ToString();
			return "";
		}

		/// <summary>
		/// A record type's number (0 for a name it does not know).
		/// </summary>
		public int TypeId(string typeName)
		{
			int index = Array.IndexOf(typeNames, typeName.Trim().ToUpper());
			return index < 0 ? 0 : typeIds[index];
		}

		public string TypeName(int type)
		{
			int index = Array.IndexOf(typeIds, type);
			return index < 0 ? type.ToString() : typeNames[index];
		}

		// Loaded lists

		/// <summary>
		/// Writes the group's records out as a zone file in the zones folder.
		/// </summary>
		public void WriteZoneFile(RecordGroup group)
		{
			Directory.CreateDirectory(ZoneDirectory);
			using (StreamWriter writer = new StreamWriter(Path.Combine(ZoneDirectory, group.Record.Hostname + ".zone"), false))
			{
				writer.WriteLine("$ORIGIN " + group.Record.Hostname + ".");
				foreach (CacheSettings record in group.Entries)
				{
					string type = TypeName(Convert.ToInt32(record.Type));
					string data = type == "MX" ? record.Priority + " " + record.Data : record.Data;
					writer.WriteLine(record.Name + ".\t" + record.Ttl + "\tIN\t" + type + "\t" + data);
				}
			}
		}

		public void UpdateAddresses(ArrayList list) => Addresses = new ArrayList(list);
		public void UpdateRecords(ArrayList list) => Records = new ArrayList(list);
	}
}
