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
			if (Msg.hq != QueryState.Ok)
				return true;

			Boolean found = e24c8483d07806ec(Msg, Msg.hn.Weight, Msg.hn.Path);
			if (!found)
				return false;

			if (Msg.a74bd8399f0311ed.Count < 1 && Msg.hf.Count < 1)
			{
				e24c8483d07806ec(Msg, 2, Msg.hn.Path);
				if (Msg.a74bd8399f0311ed.Count < 1 && Msg.hf.Count < 1)
				{
					if (Msg.hq != QueryState.Forwarded)
					{
						lo(Msg);
						SendPacket(Msg);
					}
					return found;
				}
			}

			if (Msg.hq == QueryState.NameError)
			{
				if (Msg.hf.Count > 0 && Msg.hf.Count < 3)
				{
					CacheSettings first = (CacheSettings)Msg.hf[0];
					if (first.Server == ResourceStrings.DecodeText("", 1852641942) && Msg.hn.Weight != 5 && Msg.hn.Weight != 6)
						e24c8483d07806ec(Msg, Msg.hn.Weight, first.Profile);

					if (Msg.hn.Weight == 2 && first.Server != ResourceStrings.DecodeText("", 2001342341))
						e24c8483d07806ec(Msg, 1, first.Profile);

					if (Msg.hf.Count > 1)
					{
						CacheSettings second = (CacheSettings)Msg.hf[1];
						if (Msg.hn.Weight == 2 && second.Server != ResourceStrings.DecodeText("", 1696242505))
							e24c8483d07806ec(Msg, 1, second.Profile);
					}
				}
				Msg.hq = QueryState.NameError;
				lo(Msg);
				SendPacket(Msg);
				return true;
			}

			if (!(Msg.hq == QueryState.Forwarded && ServiceMode == ResourceStrings.DecodeText("", 866807906)))
			{
				lo(Msg);
				SendPacket(Msg);
			}
			return false;
		}

		public Boolean ValidateName(ClientQuery Msg)
		{
			if (Msg.hl > 512)
			{
				logger.ed6069a3308d4fcb(string.Concat(ResourceStrings.DecodeText("", 613291101), Msg.hg.Length, ResourceStrings.DecodeText("", 1226717608)));
				Msg.hq = QueryState.Refused;
				return true;
			}

			Msg.hj = 12;
			Msg.c15bd84e01929885 = ReadCharacterString(Msg).ToLower();
			Msg.hj = 0;
			Msg.hq = QueryState.Ok;
			return true;
		}

		public Boolean ParseMessage(ClientQuery Msg)
		{
			if (Msg.hl > 512)
			{
				logger.ed6069a3308d4fcb(string.Concat(ResourceStrings.DecodeText("", 1376353324), Msg.hg.Length, ResourceStrings.DecodeText("", 142576266)));
				Msg.hq = QueryState.Refused;
				return true;
			}

			if (logger.bz == ResourceStrings.DecodeText("", 794426222))
			{
				string dump = "";
				dump = dump + ResourceStrings.DecodeText("", 262975855);
				for (int i = 0; i < Msg.hl; ++i)
				{
					if (i == 12)
						dump = dump + ResourceStrings.DecodeText("", 1295076180);
					string printable = "";
					int value = Msg.hg[i];
					if ((value >= '0' && value <= '9') || (value >= 'a' && value <= 'z') || (value >= 'A' && value <= 'Z') || value == '.' || value == '-')
						printable = Convert.ToChar(value).ToString();
					dump = string.Concat(new string[] { dump, value.ToString(), ResourceStrings.DecodeText("", 1604124177), printable, ResourceStrings.DecodeText("", 458948405) });
				}
				logger.ed6069a3308d4fcb(dump);
			}

			Msg.eaf1b27180c0557b = ReadUInt16(Msg);
			Msg.gu = ReadUInt16(Msg);
			Msg.gv = ReadUInt16(Msg);
			Msg.e979d415fc6ba5a6 = ReadUInt16(Msg);
			Msg.d1f671ef493e9888 = ReadUInt16(Msg);
			Msg.gw = ReadUInt16(Msg);
			Msg.hn.Path = ReadCharacterString(Msg).ToLower();
			Msg.hn.Weight = ReadUInt16(Msg);
			Msg.hn.Ordinal = ReadUInt16(Msg);
			Msg.c15bd84e01929885 = Msg.hn.Path;
			Msg.gy = Msg.hn.Weight;
			Msg.hc = Msg.hn.Ordinal;
			Msg.hq = QueryState.Ok;

			if (Msg.hn.Path.Length < 3)
			{
				Msg.hq = QueryState.FormatError;
				return true;
			}

			if ((Msg.gu >> 15) != 0)
			{
				Msg.hq = QueryState.FormatError;
				return true;
			}

			switch (Msg.hn.Weight)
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
					Msg.hq = QueryState.Refused;
					return true;
			}

			if (Msg.gv != 1)
			{
				Msg.hq = QueryState.FormatError;
				return true;
			}

			if (Msg.e979d415fc6ba5a6 > 0)
			{
				Msg.hq = QueryState.FormatError;
				return true;
			}

			Msg.hq = QueryState.Ok;
			return true;
		}

		public Boolean WriteRecord(ClientQuery Msg, string questionName, int type)
		{
			Msg.hk = 0;
			for (int i = 0; i < Msg.hh.Length; ++i)
				Msg.hh[i] = 0;

			WriteUInt16(Msg, Msg.eaf1b27180c0557b);
			WriteUInt16(Msg, Msg.gu);
			WriteUInt16(Msg, 1);
			WriteUInt16(Msg, 0);
			WriteUInt16(Msg, 0);
			WriteUInt16(Msg, 0);
			WriteName(Msg, questionName);
			WriteUInt16(Msg, type);
			WriteUInt16(Msg, Msg.hc);
			return true;
		}
	}
}
