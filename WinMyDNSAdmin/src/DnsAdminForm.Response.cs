/*
 * Decodes a raw DNS response packet. It reads the four section counts from the 12-byte header and
 * walks the question section into the questions list. It then walks the answer, authority and
 * additional records into the answers list, turning each record's data into a display string
 * chosen by its type code. A single cursor, pos, runs through every read, and ReadDomainName
 * returns the position just after each name. Each read therefore relies on the ones before it
 * having consumed exactly the right number of bytes.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace WinMyDNSAdmin
{
	public partial class DnsAdminForm : System.Windows.Forms.Form
	{
		public void ParseResponse(byte[] data)
		{
			// Each count is a 16-bit big-endian value at header offsets 4 to 11. For example,
			// bytes 0x00 and 0x02 at offsets 6 and 7 give answerCount 2. The & 0xFF keeps each
			// byte in 0 to 255 before it is shifted.
			int questionCount = (((data[4] & 0xFF) << 8) | (data[5] & 0xFF));
			int answerCount = (((data[6] & 0xFF) << 8) | (data[7] & 0xFF));
			int authorityCount = (((data[8] & 0xFF) << 8) | (data[9] & 0xFF));
			int additionalCount = (((data[10] & 0xFF) << 8) | (data[11] & 0xFF));
			// The header is a fixed 12 bytes, so the first question starts at offset 12.
			int pos = 12;

			for (int q = 0; (q < questionCount); q++)
			{
				String questionName = "";
				pos = ReadDomainName(data, pos, data.Length, out questionName);
				// C# evaluates the two pos++ reads left to right, so the high byte is read first
				// and pos ends two bytes further on.
				int questionType = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				int questionClass = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				DnsRecord question = new DnsRecord();
				question.Name = questionName;
				question.RecordType = settings.TypeName(questionType);
				questions.Add(question);
			}

			// The three record sections share one wire layout, so they are parsed in one loop into
			// the same answers list and the section a record came from is not kept.
			for (int r = 0; (r < answerCount + authorityCount + additionalCount); r++)
			{
				String recordName = "";
				pos = ReadDomainName(data, pos, data.Length, out recordName);
				int recordType = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				int recordClass = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				// Casting to uint before widening to long keeps a TTL with its top bit set
				// positive: 0xFFFFFFFF becomes 4294967295, not -1. The SOA counters below use the
				// same cast.
				long ttl = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				// Only the TXT and default cases use dataLength to move pos; every other case
				// advances pos by exactly the fields it reads.
				int dataLength = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				String value = "";

				switch (recordType)
				{
					// MX: a 2-byte preference comes before the exchange name, and only the name
					// ends up in value.
					case 15: 
					{
						int preference = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						pos = ReadDomainName(data, pos, data.Length, out value);
						break;
					}
					
					case 1: 
					{
						int part1 = (data[pos++] & 0xFF);
						int part2 = (data[pos++] & 0xFF);
						int part3 = (data[pos++] & 0xFF);
						int part4 = (data[pos++] & 0xFF);
						String[] parts = new String[7];
						parts[0] = part1.ToString();
						parts[1] = ".";
						parts[2] = part2.ToString();
						parts[3] = ".";
						parts[4] = part3.ToString();
						parts[5] = ".";
						parts[6] = part4.ToString();
						value = String.Concat(parts);
						break;
					}
					
					// NS, CNAME and PTR data is a single domain name, so all three share one
					// branch.
					case 2: 
					case 5: 
					case 12: 
					{
						pos = ReadDomainName(data, pos, data.Length, out value);
						break;
					}
					
					// SOA: two names followed by five 32-bit counters, all joined into one
					// comma-separated string.
					case 6: 
					{
						String primaryServer;
						pos = ReadDomainName(data, pos, data.Length, out primaryServer);
						String responsible = "";
						pos = ReadDomainName(data, pos, data.Length, out responsible);
						value = String.Concat(primaryServer, ", ", responsible);
						long serial = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						long refresh = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						long retry = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						long expire = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						long minimum = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						String[] soaParts = new String[11];
						soaParts[0] = value;
						soaParts[1] = (", " + "Serial: ");
						soaParts[2] = serial.ToString();
						soaParts[3] = (", " + "Refresh: ");
						soaParts[4] = refresh.ToString();
						soaParts[5] = (", " + "Retry: ");
						soaParts[6] = retry.ToString();
						soaParts[7] = (", " + "ExpireLimit: ");
						soaParts[8] = expire.ToString();
						soaParts[9] = (", " + "Minimum: ");
						soaParts[10] = minimum.ToString();
						value = String.Concat(soaParts);
						break;
					}
					
					// AAAA: eight 16-bit groups in lowercase hex with no zero compression, for
					// example "2001:db8:0:0:0:0:0:1".
					case 28: 
					{
						int group1 = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int group2 = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int group3 = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int group4 = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int group5 = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int group6 = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int group7 = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int group8 = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						String[] groups = new String[15];
						groups[0] = group1.ToString("x");
						groups[1] = ":";
						groups[2] = group2.ToString("x");
						groups[3] = ":";
						groups[4] = group3.ToString("x");
						groups[5] = ":";
						groups[6] = group4.ToString("x");
						groups[7] = ":";
						groups[8] = group5.ToString("x");
						groups[9] = ":";
						groups[10] = group6.ToString("x");
						groups[11] = ":";
						groups[12] = group7.ToString("x");
						groups[13] = ":";
						groups[14] = group8.ToString("x");
						value = String.Concat(groups);
						break;
					}
					
					// TXT: the first data byte is treated as a length prefix and skipped. The
					// remaining dataLength - 1 bytes, including any later length bytes, are
					// decoded as one ASCII string.
					case 16: 
					{
						dataLength = dataLength - 1;
						pos++;
						value = Encoding.ASCII.GetString(data, pos, dataLength);
						pos += dataLength;
						break;
					}
					
					// SRV: priority, weight and port are followed by the target name. The
					// displayed order is target, port, weight, then priority.
					case 33: 
					{
						int priority = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int weight = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int port = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						pos = ReadDomainName(data, pos, data.Length, out value);
						String[] srvParts = new String[7];
						srvParts[0] = value;
						srvParts[1] = (" " + "Port: ");
						srvParts[2] = port.ToString();
						srvParts[3] = (" " + "Wgt: ");
						srvParts[4] = weight.ToString();
						srvParts[5] = (" " + "Pri: ");
						srvParts[6] = priority.ToString();
						value = String.Concat(srvParts);
						break;
					}
					
					// Any other type is decoded as ASCII over its whole data block and skipped by
					// dataLength, which keeps pos aligned for the next record.
					default: 
					{
						value = Encoding.ASCII.GetString(data, pos, dataLength);
						pos += dataLength;
						break;
					}
				}

				// The type code becomes a name through settings.TypeName. Record class and TTL are
				// read only to advance pos and are not stored.
				DnsRecord record = new DnsRecord();
				record.Name = recordName;
				record.RecordType = settings.TypeName(recordType);
				record.Data = value;
				answers.Add(record);
			}
		}
	}
}
