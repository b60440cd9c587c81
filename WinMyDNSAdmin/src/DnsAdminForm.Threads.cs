using System;
using System.Text;
using System.Threading;

namespace WinMyDNSAdmin
{
	public partial class DnsAdminForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Writes the request for name and type into the query's buffer: recursion desired, one question, class IN.
		/// </summary>
		private void BuildQuery(DnsZoneHelper query, string name, int type)
		{
			int id = new Random().Next(65536);
			byte[] header = { (byte)(id >> 8), (byte)id, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
			Array.Copy(header, query.Buffer, header.Length);
			int pos = header.Length;
			foreach (string label in name.Split('.'))
			{
				if (label == "")
					continue;
				byte[] bytes = Encoding.ASCII.GetBytes(label);
				query.Buffer[pos++] = (byte)bytes.Length;
				Array.Copy(bytes, 0, query.Buffer, pos, bytes.Length);
				pos += bytes.Length;
			}
			query.Buffer[pos++] = 0;
			query.Buffer[pos++] = (byte)(type >> 8);
			query.Buffer[pos++] = (byte)type;
			query.Buffer[pos++] = 0;
			query.Buffer[pos++] = 1;
			query.Length = pos;
		}

		/// <summary>
		/// The first A answer for name at server, or "".
		/// </summary>
		public string LookupAddress(string name, string server, int depth)
		{
			if (!SendDnsQuery(name, "A", server))
				return "";
			foreach (DnsRecord answer in answers)
				if (answer.RecordType == "A")
					return answer.Data;
			return "";
		}

		/// <summary>
		/// The update thread that actionButton starts: updates now, then every five minutes until stopped.
		/// </summary>
		private void RunUpdateLoop()
		{
			while (true)
			{
				RunUpdate();
				Thread.Sleep(TimeSpan.FromMinutes(5));
			}
		}

		/// <summary>
		/// The record check thread: finds the servers for the name, then asks each for the record.
		/// </summary>
		private void RunRecordCheck()
		{
			string name = DomainTextBox.Text.Trim();
			string address;
			askedServers.Clear();
			nameServers.Clear();
			nameServerNames.Clear();
			nameServerAddresses.Clear();
			ResolveName(name, ServerAddressCombo.Text.Trim(), 0);
			CheckRecord(name, RecordTypeCombo.Text, out address);
			IpAddressValueLabel.Text = address;
		}

		/// <summary>
		/// Cancel: stops the update and record check threads and closes the window.
		/// </summary>
		private void StopThreadsAndClose()
		{
			try { updateThread.Abort(); } catch {}
			try { checkThread.Abort(); } catch {}
			Close();
		}
	}
}
