/*
 * Turns a raw DNS message into one readable log line, and builds and sends an update request from
 * the service's settings. HandleDatagram walks the buffer with a single running offset.
 * ReadDomainName moves that offset past each name, and HasBytes guards each fixed-size field. Any
 * truncated field makes the method return without logging anything. RefreshRecords picks a base
 * request from bindAddress, forwarderList or defaultServer and appends ownerName, lastAddress and
 * expiryDate. It then passes the request to DnsUpdater.SendRequest and gives the response to
 * ApplyUpdate, turning any exception into a false result.
 */
using System;
using System.Net;
using System.ServiceProcess;
using System.Text;

namespace WinMyDNS
{
	public partial class DnsSyncService : ServiceBase
	{
		public void HandleDatagram(byte[] data, IPEndPoint remote)
		{
			// The DNS header is a fixed 12 bytes, so anything shorter is dropped silently.
			if (data == null || data.Length < 12)
			{
				return;
			}
			// Header fields are big-endian 16-bit values; for example, bytes 0x12 and 0x34 give
			// 0x1234, which is 4660.
			int id = (data[0] & 255) << 8 | data[1] & 255;
			int flags = (data[2] & 255) << 8 | data[3] & 255;
			int questionCount = (data[4] & 255) << 8 | data[5] & 255;
			int answerCount = (data[6] & 255) << 8 | data[7] & 255;
			int authorityCount = (data[8] & 255) << 8 | data[9] & 255;
			int additionalCount = (data[10] & 255) << 8 | data[11] & 255;
			// Capping the four section counts at 30 in total bounds the parsing loops below; for
			// example, 1 question with 2 answers passes.
			if (questionCount + answerCount + authorityCount + additionalCount > 30)
			{
				return;
			}
			string message = "";
			// Sender details are added only when an endpoint is supplied, so the header summary is
			// always logged even without one.
			if (remote != null)
			{
				message = message
					+ ResourceStrings.DecodeText("", 2104500336) + remote.Address
					+ ResourceStrings.DecodeText("", 994714132) + remote.Port.ToString()
					+ ResourceStrings.DecodeText("", 1610215316) + DateTime.Now
					+ ResourceStrings.DecodeText("", 997525737) + DateTime.Now.Millisecond.ToString()
					+ ResourceStrings.DecodeText("", 1150055279);
			}
			message = message
				+ ResourceStrings.DecodeText("", 514082282) + id.ToString()
				+ ResourceStrings.DecodeText("", 1821021116) + flags.ToString()
				+ ResourceStrings.DecodeText("", 1159556550) + questionCount.ToString()
				+ ResourceStrings.DecodeText("", 674649890) + answerCount.ToString()
				+ ResourceStrings.DecodeText("", 1310756678) + authorityCount.ToString()
				+ ResourceStrings.DecodeText("", 1495183574) + additionalCount.ToString()
				+ ResourceStrings.DecodeText("", 253101777);
			// Question parsing starts just after the 12-byte header.
			int offset = 12;
			for (int i = 0; i < questionCount; i++)
			{
				string question = "";
				// ReadDomainName returns the offset just past the name it decoded, and that offset
				// is where the type and class fields begin.
				offset = ReadDomainName(data, offset, data.Length, out question);
				// Each question needs 4 more bytes after its name: 2 for the type and 2 for the
				// class.
				if (!HasBytes(data, offset, 4))
				{
					return;
				}
				int questionType = (data[offset++] & 255) << 8 | data[offset++] & 255;
				int questionClass = (data[offset++] & 255) << 8 | data[offset++] & 255;
				message = message
					+ ResourceStrings.DecodeText("", 1238924206) + question
					+ ResourceStrings.DecodeText("", 172152507) + questionType.ToString()
					+ ResourceStrings.DecodeText("", 1081300193) + questionClass.ToString()
					+ ResourceStrings.DecodeText("", 1145421663);
			}
			// Answer, authority and additional records share one layout, so a single loop reads
			// all three sections in order.
			for (int i = 0; i < answerCount + authorityCount + additionalCount; i++)
			{
				string name = "";
				offset = ReadDomainName(data, offset, data.Length, out name);
				// Every record has 10 fixed bytes after its name: type (2), class (2), TTL (4) and
				// data length (2).
				if (!HasBytes(data, offset, 10))
				{
					return;
				}
				int recordType = (data[offset++] & 255) << 8 | data[offset++] & 255;
				int recordClass = (data[offset++] & 255) << 8 | data[offset++] & 255;
				// Casting to uint before widening to long keeps TTLs at or above 2^31 positive;
				// for example, FF FF FF FF becomes 4294967295, not -1.
				long ttl = (uint)((data[offset++] & 255) << 24 | (data[offset++] & 255) << 16 | (data[offset++] & 255) << 8 | data[offset++] & 255);
				int length = (data[offset++] & 255) << 8 | data[offset++] & 255;
				// A preference of -1 in the log means the record type carries no preference field.
				int preference = -1;
				string value = "";
				// For type 15 (MX), the data is a 16-bit preference followed by a name, and the
				// offset moves by what is parsed rather than by the length field.
				if (recordType == 15)
				{
					if (!HasBytes(data, offset, 2))
					{
						return;
					}
					preference = (data[offset++] & 255) << 8 | data[offset++] & 255;
					offset = ReadDomainName(data, offset, data.Length, out value);
				}
				else if (recordType == 1)
				{
					// For type 1 (A), the data is four address bytes, printed in dotted form, such
					// as 192.0.2.1.
					if (!HasBytes(data, offset, 4))
					{
						return;
					}
					int part1 = data[offset++] & 255;
					int part2 = data[offset++] & 255;
					int part3 = data[offset++] & 255;
					int part4 = data[offset++] & 255;
					value = part1.ToString()
						+ ResourceStrings.DecodeText("", 1336121165) + part2.ToString()
						+ ResourceStrings.DecodeText("", 1858468812) + part3.ToString()
						+ ResourceStrings.DecodeText("", 1303947528) + part4.ToString();
				}
				else if (recordType == 2 || recordType == 5 || recordType == 12)
				{
					// For types 2, 5 and 12, the data is a single domain name.
					offset = ReadDomainName(data, offset, data.Length, out value);
				}
				else if (recordType == 6)
				{
					// For type 6 (SOA), the data is two names followed by five 32-bit counters.
					offset = ReadDomainName(data, offset, data.Length, out value);
					string mailbox = "";
					offset = ReadDomainName(data, offset, data.Length, out mailbox);
					value = value + ResourceStrings.DecodeText("", 1155052744) + mailbox;
					// The 20 bytes are the five 4-byte counters that follow the two names.
					if (!HasBytes(data, offset, 20))
					{
						return;
					}
					long serial = (uint)((data[offset++] & 255) << 24 | (data[offset++] & 255) << 16 | (data[offset++] & 255) << 8 | data[offset++] & 255);
					long refresh = (uint)((data[offset++] & 255) << 24 | (data[offset++] & 255) << 16 | (data[offset++] & 255) << 8 | data[offset++] & 255);
					long retry = (uint)((data[offset++] & 255) << 24 | (data[offset++] & 255) << 16 | (data[offset++] & 255) << 8 | data[offset++] & 255);
					long expire = (uint)((data[offset++] & 255) << 24 | (data[offset++] & 255) << 16 | (data[offset++] & 255) << 8 | data[offset++] & 255);
					long minimum = (uint)((data[offset++] & 255) << 24 | (data[offset++] & 255) << 16 | (data[offset++] & 255) << 8 | data[offset++] & 255);
					value = value
						+ ResourceStrings.DecodeText("", 729019547) + serial.ToString()
						+ ResourceStrings.DecodeText("", 559822175) + refresh.ToString()
						+ ResourceStrings.DecodeText("", 880910838) + retry.ToString()
						+ ResourceStrings.DecodeText("", 1203515080) + expire.ToString()
						+ ResourceStrings.DecodeText("", 593184109) + minimum.ToString();
				}
				else
				{
					// For any other type, exactly the declared length is copied as ASCII, which
					// keeps the offset aligned with the next record.
					if (!HasBytes(data, offset, length))
					{
						return;
					}
					value = Encoding.ASCII.GetString(data, offset, length);
					offset += length;
				}
				message = message
					+ ResourceStrings.DecodeText("", 1785754167) + name
					+ ResourceStrings.DecodeText("", 723359507) + recordType.ToString()
					+ ResourceStrings.DecodeText("", 1543718788) + value
					+ ResourceStrings.DecodeText("", 1324843753) + recordClass.ToString()
					+ ResourceStrings.DecodeText("", 1974923814) + ttl.ToString()
					+ ResourceStrings.DecodeText("", 252708012) + length.ToString()
					+ ResourceStrings.DecodeText("", 1492887640) + preference.ToString()
					+ ResourceStrings.DecodeText("", 73030107);
			}
			// The finished message goes to both the logger's entry writer and its log file.
			logger.WriteEntry("", message);
			logger.WriteToLogFile(message + ResourceStrings.DecodeText("", 1101361758));
		}

		/// <summary>
		/// Returns true only if the request was sent and ApplyUpdate succeeded. Early configuration
		/// checks and caught exceptions both give false.
		/// </summary>
		private bool RefreshRecords()
		{
			string request;
			DnsUpdater updater;
			string response, command, host;
			bool result;
			try
			{
				// An empty expiryDate turns the check off. A value Convert.ToDateTime cannot parse
				// throws, and the catch below turns that into false.
				if (expiryDate != "")
				{
					DateTime today = DateTime.Today;
					// Only the date is compared, so the service keeps working on the expiry day
					// itself and stops from the next day.
					if (today > Convert.ToDateTime(expiryDate))
					{
						logger.WriteEntry(ResourceStrings.DecodeText("", 1968601183));
						// This exception is caught below, logged a second time with its message,
						// and makes the method return false.
						throw new Exception(ResourceStrings.DecodeText("", 1579622221));
					}
				}
				request = "";
				// When bindAddress equals this text, the base request comes from the logger's
				// ReadAddress instead of from the configured servers.
				if (bindAddress == ResourceStrings.DecodeText("", 392786185))
				{
					request = logger.ReadAddress();
					logger.WriteStatus(ResourceStrings.DecodeText("", 724758961) + request + ResourceStrings.DecodeText("", 1464470391));
				}
				else if (forwarderList != "")
				{
					request = forwarderList;
					// A non-empty forwarderList is accepted only if it contains defaultServer
					// somewhere; otherwise nothing is sent.
					if (forwarderList.IndexOf(defaultServer) < 0)
					{
						logger.WriteEntry("", ResourceStrings.DecodeText("", 312750370));
						return false;
					}
				}
				else
				{
					request = defaultServer;
				}
				// An empty base, for example from ReadAddress or an empty defaultServer, stops the
				// method here before any request is built.
				if (request == "")
				{
					logger.WriteEntry("", ResourceStrings.DecodeText("", 2129523031));
					return false;
				}
				// ownerName is appended directly, with no separator, so any separator it needs
				// must already be part of the stored value.
				request += ownerName;
				if (lastAddress != "")
				{
					request = request + ResourceStrings.DecodeText("", 1440614995) + lastAddress;
				}
				if (expiryDate != "")
				{
					request = request + ResourceStrings.DecodeText("", 988821190) + expiryDate;
				}
				updater = new DnsUpdater();
				response = "";
				host = hostName;
				command = ResourceStrings.DecodeText("", 2034709895);
				// SendRequest fills response through the ref parameter; if it reports failure,
				// ApplyUpdate is never called.
				if (!updater.SendRequest(request, ref response))
				{
					return false;
				}
				result = updater.ApplyUpdate(command, response, host);
			}
			catch (Exception ex)
			{
				logger.WriteEntry("", ResourceStrings.DecodeText("", 1267846497) + ex.Message);
				result = false;
			}
			return result;
		}
	}
}
