/*
 * Reads and writes DNS wire-format fields through a ClientQuery. Reads consume Request starting at
 * ReadPosition, and writes append to Reply at ReplyLength, with both counters advanced in place.
 * Names are written with compression: WriteName records each new name and its offset in
 * WrittenNames and WrittenOffsets, and later writes of the same name emit a 2-byte pointer.
 * GetEncodedNameLength uses the same lists to predict the size, so it must be called before
 * WriteName for that name. Writes assume Reply is big enough, and an overrun throws from the array
 * access.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;
namespace WinMyDNS
{
	public partial class DnsSyncService : ServiceBase
	{
		public int ReadUInt16(ClientQuery query)
		{
			// The high byte comes first (big-endian), and ReadPosition advances by 2 in total.
			int high = (((int) query.Request[query.ReadPosition++]) & 255) << 8;
			return high | (((int) query.Request[query.ReadPosition++]) & 255);
		}

		public string ReadName(ClientQuery query)
		{
			string text = "";
			query.ReadPosition = this.ReadDomainName(query.Request, query.ReadPosition, query.Request.Length, out text);
			return text;
		}

		public void WriteByte(ClientQuery query, int value)
		{
			// Only the low 8 bits of value are stored.
			query.Reply[query.ReplyLength++] = (byte) value;
		}

		public void WriteUInt16(ClientQuery query, int value)
		{
			// Writes the high byte first; for example, 0x01BB is written as 01 BB.
			query.Reply[query.ReplyLength++] = (byte) (value >> 8);
			query.Reply[query.ReplyLength++] = (byte) value;
		}

		public void WriteUInt32(ClientQuery query, long value)
		{
			query.Reply[query.ReplyLength++] = (byte) (value >> 24);
			query.Reply[query.ReplyLength++] = (byte) (value >> 16);
			query.Reply[query.ReplyLength++] = (byte) (value >> 8);
			query.Reply[query.ReplyLength++] = (byte) value;
		}

		/// <summary>
		/// Writes the name, type, class and TTL of a record. The data length and data must be
		/// written next by the caller.
		/// </summary>
		public void WriteResourceRecord(ClientQuery query, string name, int recordType, int recordClass, long ttl)
		{
			this.WriteName(query, name);
			this.WriteUInt16(query, recordType);
			this.WriteUInt16(query, recordClass);
			this.WriteUInt32(query, ttl);
		}

		/// <summary>
		/// Each label costs 1 length byte plus its ASCII bytes, and a zero terminator is added; for
		/// example, "a.bc" gives 2 + 3 + 1 = 6. A name already written costs 2 bytes for the
		/// pointer.
		/// </summary>
		public int GetEncodedNameLength(ClientQuery query, string name)
		{
			int length = 0;
			if (query.WrittenNames.IndexOf(name) <= -1)
			{
				System.Text.Encoding encoding = System.Text.Encoding.ASCII;
				string[] labels = name.Split(new char[]{'.'});
				int index = 0;
				while (index < labels.Length)
				{
					byte[] labelBytes = encoding.GetBytes(labels[index]);
					length += 1 + labelBytes.Length;
					index++;
				}
				length++;
			}
			else
			{
				length = 2;
			}
			return length;
		}

		public void WriteName(ClientQuery query, string name)
		{
			// Matching is by exact string, so "A.com" and "a.com" are stored separately and are
			// not compressed together.
			if (query.WrittenNames.IndexOf(name) > -1)
			{
				int offset = (int) query.WrittenOffsets[query.WrittenNames.IndexOf(name)];
				// A pointer sets the top two bits (192) above a 14-bit offset; for example, offset
				// 12 is written as 0xC00C, and offset 300 as C1 2C.
				int high = (offset >> 8) | 192;
				this.WriteUInt16(query, (high << 8) | ((offset << 8) >> 8));
			}
			else
			{
				query.WrittenNames.Add(name);
				// The offset is recorded before any bytes are written, so later pointers refer to
				// the start of this name.
				query.WrittenOffsets.Add(query.ReplyLength);
				System.Text.Encoding encoding = System.Text.Encoding.ASCII;
				string[] labels = name.Split(new char[] {'.'});
				int index = 0;
				while (index < labels.Length)
				{
					string label = labels[index];
					query.Reply[query.ReplyLength++] = (byte) (label.Length & 255);
					byte[] labelBytes = encoding.GetBytes(label);
					int position = 0;
					while (position < labelBytes.Length)
					{
						query.Reply[query.ReplyLength++] = labelBytes[position];
						position++;
					}
					index++;
				}
				// A zero byte ends the label sequence.
				query.Reply[query.ReplyLength++] = 0;
			}
		}

		/// <summary>
		/// Writes a single length byte followed by the ASCII bytes of text.
		/// </summary>
		public void WriteCharacterString(ClientQuery query, string text)
		{
			System.Text.Encoding encoding = System.Text.Encoding.ASCII;
			string[] parts = new string[]{text};
			int index = 0;
			while (index < parts.Length)
			{
				string part = parts[index];
				query.Reply[query.ReplyLength++] = (byte) (part.Length & 255);
				byte[] partBytes = encoding.GetBytes(part);
				int position = 0;
				while (position < partBytes.Length)
				{
					query.Reply[query.ReplyLength++] = partBytes[position];
					position++;
				}
				index++;
			}
		}

		/// <summary>
		/// Copies the ASCII bytes with no length prefix, so the caller must account for the length
		/// elsewhere.
		/// </summary>
		public void WriteRawBytes(ClientQuery query, string text)
		{
			System.Text.Encoding encoding = System.Text.Encoding.ASCII;
			byte[] bytes = encoding.GetBytes(text);
			int index;
			for (index = 0; index < bytes.Length; index++)
			{
				query.Reply[query.ReplyLength++] = bytes[index];
			}
		}
	}
}
