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
					newpos = ((n & 0x3f) << 8) | (data[offset++] & 0xff);
					if (newpos >= start)
						return -1;
					end = ReadDomainName(data, newpos, len, out nx);
					if (end < 0)
						return -1;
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

		public Boolean ProcessQuestions(ClientQuery Msg)
		{
			if (Msg.State != QueryState.Ok)
				return true;

			Boolean found = e24c8483d07806ec(Msg, Msg.Question.Type, Msg.Question.Name);
			if (!found)
				return false;

			if (Msg.Authority.Count < 1 && Msg.Answers.Count < 1)
			{
				e24c8483d07806ec(Msg, 2, Msg.Question.Name);
				if (Msg.Authority.Count < 1 && Msg.Answers.Count < 1)
				{
					if (Msg.State != QueryState.Forwarded)
					{
						lo(Msg);
						SendPacket(Msg);
					}
					return found;
				}
			}

			if (Msg.State == QueryState.NameError)
			{
				if (Msg.Answers.Count > 0 && Msg.Answers.Count < 3)
				{
					CacheSettings first = (CacheSettings)Msg.Answers[0];
					if (first.Type == ResourceStrings.DecodeText("", 1852641942) && Msg.Question.Type != 5 && Msg.Question.Type != 6)
						e24c8483d07806ec(Msg, Msg.Question.Type, first.Data);

					if (Msg.Question.Type == 2 && first.Type != ResourceStrings.DecodeText("", 2001342341))
						e24c8483d07806ec(Msg, 1, first.Data);

					if (Msg.Answers.Count > 1)
					{
						CacheSettings second = (CacheSettings)Msg.Answers[1];
						if (Msg.Question.Type == 2 && second.Type != ResourceStrings.DecodeText("", 1696242505))
							e24c8483d07806ec(Msg, 1, second.Data);
					}
				}
				Msg.State = QueryState.NameError;
				lo(Msg);
				SendPacket(Msg);
				return true;
			}

			if (!(Msg.State == QueryState.Forwarded && ServiceMode == ResourceStrings.DecodeText("", 866807906)))
			{
				lo(Msg);
				SendPacket(Msg);
			}
			return false;
		}

		public Boolean ValidateName(ClientQuery Msg)
		{
			if (Msg.RequestLength > 512)
			{
				logger.WriteToLogFile(string.Concat(ResourceStrings.DecodeText("", 613291101), Msg.Request.Length, ResourceStrings.DecodeText("", 1226717608)));
				Msg.State = QueryState.Refused;
				return true;
			}

			Msg.ReadPosition = 12;
			Msg.QueryName = ReadCharacterString(Msg).ToLower();
			Msg.ReadPosition = 0;
			Msg.State = QueryState.Ok;
			return true;
		}

		public Boolean ParseMessage(ClientQuery Msg)
		{
			if (Msg.RequestLength > 512)
			{
				logger.WriteToLogFile(string.Concat(ResourceStrings.DecodeText("", 1376353324), Msg.Request.Length, ResourceStrings.DecodeText("", 142576266)));
				Msg.State = QueryState.Refused;
				return true;
			}

			if (logger.bz == ResourceStrings.DecodeText("", 794426222))
			{
				string dump = "";
				dump = dump + ResourceStrings.DecodeText("", 262975855);
				for (int i = 0; i < Msg.RequestLength; ++i)
				{
					if (i == 12)
						dump = dump + ResourceStrings.DecodeText("", 1295076180);
					string printable = "";
					int value = Msg.Request[i];
					if ((value >= '0' && value <= '9') || (value >= 'a' && value <= 'z') || (value >= 'A' && value <= 'Z') || value == '.' || value == '-')
						printable = Convert.ToChar(value).ToString();
					dump = string.Concat(new string[] { dump, value.ToString(), ResourceStrings.DecodeText("", 1604124177), printable, ResourceStrings.DecodeText("", 458948405) });
				}
				logger.WriteToLogFile(dump);
			}

			Msg.Id = ReadUInt16(Msg);
			Msg.Flags = ReadUInt16(Msg);
			Msg.QuestionCount = ReadUInt16(Msg);
			Msg.AnswerCount = ReadUInt16(Msg);
			Msg.AuthorityCount = ReadUInt16(Msg);
			Msg.AdditionalCount = ReadUInt16(Msg);
			Msg.Question.Name = ReadCharacterString(Msg).ToLower();
			Msg.Question.Type = ReadUInt16(Msg);
			Msg.Question.Class = ReadUInt16(Msg);
			Msg.QueryName = Msg.Question.Name;
			Msg.QueryType = Msg.Question.Type;
			Msg.QueryClass = Msg.Question.Class;
			Msg.State = QueryState.Ok;

			if (Msg.Question.Name.Length < 3)
			{
				Msg.State = QueryState.FormatError;
				return true;
			}

			if ((Msg.Flags >> 15) != 0)
			{
				Msg.State = QueryState.FormatError;
				return true;
			}

			switch (Msg.Question.Type)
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
					Msg.State = QueryState.Refused;
					return true;
			}

			if (Msg.QuestionCount != 1)
			{
				Msg.State = QueryState.FormatError;
				return true;
			}

			if (Msg.AnswerCount > 0)
			{
				Msg.State = QueryState.FormatError;
				return true;
			}

			Msg.State = QueryState.Ok;
			return true;
		}

		public Boolean WriteRecord(ClientQuery Msg, string questionName, int type)
		{
			Msg.ReplyLength = 0;
			for (int i = 0; i < Msg.Reply.Length; ++i)
				Msg.Reply[i] = 0;

			WriteUInt16(Msg, Msg.Id);
			WriteUInt16(Msg, Msg.Flags);
			WriteUInt16(Msg, 1);
			WriteUInt16(Msg, 0);
			WriteUInt16(Msg, 0);
			WriteUInt16(Msg, 0);
			WriteName(Msg, questionName);
			WriteUInt16(Msg, type);
			WriteUInt16(Msg, Msg.QueryClass);
			return true;
		}
	}
}
