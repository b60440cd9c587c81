/*
 * Decodes incoming DNS requests, checks them and starts the reply. ParseMessage reads the 12-byte
 * header and the single question through the ReadUInt16 and ReadName cursor at query.ReadPosition,
 * recording the outcome in query.State. ProcessQuestions then gathers records with FindAnswers and
 * sends what BuildReply produces. WriteHeaderAndQuestion begins every reply by zeroing the buffer.
 * Requests longer than 512 bytes are refused before any field is read.
 */
using System; 
using System.Configuration.Install; 
using System.IO; 
using System.Management; 
using System.Text; 
using System.Timers; 
using System.ServiceProcess;

namespace WinMyDNS
{
	public partial class DnsSyncService : ServiceBase
	{
		/// <summary>
		/// Decodes a wire-format name at offset into dotted text and returns the offset just past
		/// it, or -1 on bad input. For example, the bytes 3 'w' 'w' 'w' 0 give "www" and offset +
		/// 5. A length byte with both top bits set is a compression pointer, and its target must
		/// lie before where this name started, which prevents loops.
		/// </summary>
		private int ReadDomainName(byte[] data, int offset, int len, out string name)
		{
			System.Text.Encoding encoding = System.Text.Encoding.ASCII;
			name = "";
			string nx = "";
			int start = offset;
			if (offset < 0 || offset >= len || offset >= data.Length)
				return -1;
			int n = data[offset++] & 0xff;
			if (n == 0)
				return offset;
			while (true)
			{
				// Past byte 512 the loop stops and returns the current offset as success, with the
				// name read so far.
				if (offset > 512)
					return offset;
				if ((n & 0xc0) != 0xc0)
				{
					if (offset + n > len)
						return -1;
					nx = encoding.GetString(data, offset, n);
				}
				else
				{
					int newpos;
					int end;
					if (offset >= len)
						return -1;
					// The pointer's 14 bits span two bytes. For example, C0 0C gives newpos =
					// (0x00 << 8) | 0x0C = 12.
					newpos = ((n & 0x3f) << 8) | (data[offset++] & 0xff);
					if (newpos >= start)
						return -1;
					end = ReadDomainName(data, newpos, len, out nx);
					if (end < 0)
						return -1;
					// A pointer always ends the name. The returned offset is just past the two
					// pointer bytes, not past the target.
					name = name + nx;
					return offset;
				}
				name = name + nx;
				offset += n;
				if (offset >= len)
					return -1;
				n = data[offset++] & 0xff;
				if (n == 0)
					return offset;
				name = name + ".";
			}
		}

		/// <summary>
		/// Skips queries whose state is not Ok. Returns false without replying when FindAnswers
		/// fails. When nothing was found, it retries with type 2 (NS) and, if that also finds
		/// nothing, sends the reply unless the query was forwarded.
		/// </summary>
		public Boolean ProcessQuestions(ClientQuery query)
		{
			if (query.State != QueryState.Ok)
				return true;

			Boolean found = FindAnswers(query, query.Question.Type, query.Question.Name);
			if (!found)
				return false;

			if (query.Authority.Count < 1 && query.Answers.Count < 1)
			{
				FindAnswers(query, 2, query.Question.Name);
				if (query.Authority.Count < 1 && query.Answers.Count < 1)
				{
					if (query.State != QueryState.Forwarded)
					{
						BuildReply(query);
						SendPacket(query);
					}
					return found;
				}
			}

			// For NameError, it follows at most the first two answers: it looks up the question's
			// type or type 1 (A) for their data, depending on decoded type strings. Whatever it
			// finds, the reply goes out with NameError.
			if (query.State == QueryState.NameError)
			{
				if (query.Answers.Count > 0 && query.Answers.Count < 3)
				{
					CacheSettings first = (CacheSettings)query.Answers[0];
					if (first.Type == ResourceStrings.DecodeText("", 1852641942) && query.Question.Type != 5 && query.Question.Type != 6)
						FindAnswers(query, query.Question.Type, first.Data);

					if (query.Question.Type == 2 && first.Type != ResourceStrings.DecodeText("", 2001342341))
						FindAnswers(query, 1, first.Data);

					if (query.Answers.Count > 1)
					{
						CacheSettings second = (CacheSettings)query.Answers[1];
						if (query.Question.Type == 2 && second.Type != ResourceStrings.DecodeText("", 1696242505))
							FindAnswers(query, 1, second.Data);
					}
				}
				query.State = QueryState.NameError;
				BuildReply(query);
				SendPacket(query);
				return true;
			}

			// The reply is held back only for a forwarded query while ServiceMode equals a decoded
			// value.
			if (!(query.State == QueryState.Forwarded && ServiceMode == ResourceStrings.DecodeText("", 866807906)))
			{
				BuildReply(query);
				SendPacket(query);
			}
			return false;
		}

		/// <summary>
		/// Reads only the question name at offset 12, just past the header, then rewinds
		/// ReadPosition to 0 so that a later ParseMessage starts from the header.
		/// </summary>
		public Boolean ValidateName(ClientQuery query)
		{
			if (query.RequestLength > 512)
			{
				logger.WriteToLogFile(string.Concat(ResourceStrings.DecodeText("", 613291101), query.Request.Length, ResourceStrings.DecodeText("", 1226717608)));
				query.State = QueryState.Refused;
				return true;
			}

			query.ReadPosition = 12;
			query.QueryName = ReadName(query).ToLower();
			query.ReadPosition = 0;
			query.State = QueryState.Ok;
			return true;
		}

		/// <summary>
		/// Always returns true; the result is in query.State. Checks run in this order: a name
		/// shorter than three characters, the QR bit, an unsupported type (Refused), a question
		/// count other than 1, and any answers in the request (all others FormatError).
		/// </summary>
		public Boolean ParseMessage(ClientQuery query)
		{
			if (query.RequestLength > 512)
			{
				logger.WriteToLogFile(string.Concat(ResourceStrings.DecodeText("", 1376353324), query.Request.Length, ResourceStrings.DecodeText("", 142576266)));
				query.State = QueryState.Refused;
				return true;
			}

			// The debug dump prints each byte in decimal along with its character when it is a
			// letter, digit, '.' or '-', and marks where byte 12, the start of the question,
			// begins.
			if (logger.Debug == ResourceStrings.DecodeText("", 794426222))
			{
				string dump = "";
				dump = dump + ResourceStrings.DecodeText("", 262975855);
				for (int i = 0; i < query.RequestLength; ++i)
				{
					if (i == 12)
						dump = dump + ResourceStrings.DecodeText("", 1295076180);
					string printable = "";
					int value = query.Request[i];
					if ((value >= '0' && value <= '9') || (value >= 'a' && value <= 'z') || (value >= 'A' && value <= 'Z') || value == '.' || value == '-')
						printable = Convert.ToChar(value).ToString();
					dump = string.Concat(new string[] { dump, value.ToString(), ResourceStrings.DecodeText("", 1604124177), printable, ResourceStrings.DecodeText("", 458948405) });
				}
				logger.WriteToLogFile(dump);
			}

			// These reads must stay in wire order, because each one advances the shared
			// ReadPosition.
			query.Id = ReadUInt16(query);
			query.Flags = ReadUInt16(query);
			query.QuestionCount = ReadUInt16(query);
			query.AnswerCount = ReadUInt16(query);
			query.AuthorityCount = ReadUInt16(query);
			query.AdditionalCount = ReadUInt16(query);
			query.Question.Name = ReadName(query).ToLower();
			query.Question.Type = ReadUInt16(query);
			query.Question.Class = ReadUInt16(query);
			query.QueryName = query.Question.Name;
			query.QueryType = query.Question.Type;
			query.QueryClass = query.Question.Class;
			query.State = QueryState.Ok;

			if (query.Question.Name.Length < 3)
			{
				query.State = QueryState.FormatError;
				return true;
			}

			// Bit 15 is QR, which is set only on responses, so a message that is itself a response
			// gets FormatError.
			if ((query.Flags >> 15) != 0)
			{
				query.State = QueryState.FormatError;
				return true;
			}

			// The accepted types are A, NS, CNAME, SOA, PTR, MX, TXT, AAAA, SRV and ANY.
			switch (query.Question.Type)
			{
				case 1:
				case 2:
				case 5:
				case 6:
				case 12:
				case 15:
				case 16:
				case 28:
				case 33:
				case 255:
					break;
				default:
					query.State = QueryState.Refused;
					return true;
			}

			if (query.QuestionCount != 1)
			{
				query.State = QueryState.FormatError;
				return true;
			}

			if (query.AnswerCount > 0)
			{
				query.State = QueryState.FormatError;
				return true;
			}

			query.State = QueryState.Ok;
			return true;
		}

		/// <summary>
		/// Zeroes the whole reply buffer and writes the header with a question count of 1 and every
		/// other count at 0; BuildReply later patches the answer and authority counts. The class is
		/// always taken from QueryClass.
		/// </summary>
		public Boolean WriteHeaderAndQuestion(ClientQuery query, string questionName, int type)
		{
			query.ReplyLength = 0;
			for (int i = 0; i < query.Reply.Length; ++i)
				query.Reply[i] = 0;

			WriteUInt16(query, query.Id);
			WriteUInt16(query, query.Flags);
			WriteUInt16(query, 1);
			WriteUInt16(query, 0);
			WriteUInt16(query, 0);
			WriteUInt16(query, 0);
			WriteName(query, questionName);
			WriteUInt16(query, type);
			WriteUInt16(query, query.QueryClass);
			return true;
		}
	}
}
