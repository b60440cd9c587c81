/*
 * Turns a raw DNS response into readable text and reports whether any record answers the question
 * that was asked. DecodeResponse walks the message with a single byte position: first the 12-byte
 * header, then each question, then answer, authority and additional records in one loop, decoding
 * each record's data by its type. ReadDomainName reads a possibly compressed name at a given
 * offset and returns the offset just past it, which keeps DecodeResponse's position in step. All
 * visible text comes from ResourceStrings.DecodeText, and settings.TypeName turns type numbers
 * into names.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Management;
using System.Security.Principal;
using WinMyDNSAdmin;

namespace WinMyDNSAdmin { public partial class DnsAdminForm : Form {

public string DecodeResponse(byte[] data) {
	bool matched = false;
	string questionName = "";
	string questionType = "";
	// Header fields are big-endian 16-bit values: 0x00 and 0x01 at offsets 4 and 5 give a question
	// count of 1. The header is read without a length check, so input under 12 bytes throws
	// IndexOutOfRangeException.
	int id = ((data[0] & 0xff) << 8) | (data[1] & 0xff);
	int flags = ((data[2] & 0xff) << 8) | (data[3] & 0xff);
	int questionCount = ((data[4] & 0xff) << 8) | (data[5] & 0xff);
	int answerCount = ((data[6] & 0xff) << 8) | (data[7] & 0xff);
	int authorityCount = ((data[8] & 0xff) << 8) | (data[9] & 0xff);
	int additionalCount = ((data[10] & 0xff) << 8) | (data[11] & 0xff);
	string result = "";
	int pos = 12;

	/* parse the question section */
	for (int question = 0; question < questionCount; question++) {
		string name = "";
		// A -1 from ReadDomainName is not checked; the next indexed read with it throws
		// IndexOutOfRangeException out of this method.
		pos = ReadDomainName(data, pos, data.Length, out name);
		int type = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
		int questionClass = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);

		result = result + ResourceStrings.DecodeText("", 30137891) + name + ResourceStrings.DecodeText("", 1090576642);
		result = result + ResourceStrings.DecodeText("", 965968061) + settings.TypeName(type) + ResourceStrings.DecodeText("", 676104254);
		result = result + ResourceStrings.DecodeText("", 1225282914) + (answerCount + authorityCount + additionalCount) + ResourceStrings.DecodeText("", 1254662920);
		result = result + ResourceStrings.DecodeText("", 2032432559);
		// With several questions, only the last one is kept for the match test at the end.
		questionName = name;
		questionType = settings.TypeName(type);
	}

	/* parse the answer, authority and additional records */
	for (int record = 0; record < answerCount + authorityCount + additionalCount; record++) {
		string owner = "";
		pos = ReadDomainName(data, pos, data.Length, out owner);
		int type = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
		int recordClass = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
		/// <summary>
		/// Cast through uint so that a TTL with the top bit set stays positive: bytes FF FF FF FF
		/// give 4294967295, not -1.
		/// </summary>
		long ttl = (uint)(((data[pos++] & 0xff) << 24) | ((data[pos++] & 0xff) << 16) | ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff));
		int length = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
		int priority = -1;
		string value = "";

		/// <summary>
		/// Each case advances pos by what it parses rather than by length, so pos stays aligned
		/// only while that equals the record's data length; only the default case skips by length.
		/// </summary>
		switch (type)
		{
			// MX: a 16-bit preference, then the exchange name.
			case 15:
			{
				priority = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				pos = ReadDomainName(data, pos, data.Length, out value);
				break;
			}
			// A: four address bytes joined with separator text from ResourceStrings.
			case 1:
			{
				int b1 = data[pos++] & 0xff;
				int b2 = data[pos++] & 0xff;
				int b3 = data[pos++] & 0xff;
				int b4 = data[pos++] & 0xff;
				value = b1.ToString() + ResourceStrings.DecodeText("", 1614271289) +
						b2.ToString() + ResourceStrings.DecodeText("", 1785530739) +
						b3.ToString() + ResourceStrings.DecodeText("", 1181162704) +
						b4.ToString();
				break;
			}
			// The data of CNAME, NS and PTR records is a single domain name.
			case 5:
			case 2:
			case 12:
				pos = ReadDomainName(data, pos, data.Length, out value);
				break;
			// SOA: the primary server name and the mailbox name, then serial, refresh, retry,
			// expire and minimum as unsigned 32-bit values.
			case 6:
			{
				pos = ReadDomainName(data, pos, data.Length, out value);
				string mailbox = "";
				pos = ReadDomainName(data, pos, data.Length, out mailbox);
				value = value + ResourceStrings.DecodeText("", 1905381215) + mailbox;
				long serial = (uint)(((data[pos++] & 0xff) << 24) | ((data[pos++] & 0xff) << 16) | ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff));
				long refresh = (uint)(((data[pos++] & 0xff) << 24) | ((data[pos++] & 0xff) << 16) | ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff));
				long retry = (uint)(((data[pos++] & 0xff) << 24) | ((data[pos++] & 0xff) << 16) | ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff));
				long expire = (uint)(((data[pos++] & 0xff) << 24) | ((data[pos++] & 0xff) << 16) | ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff));
				long minimum = (uint)(((data[pos++] & 0xff) << 24) | ((data[pos++] & 0xff) << 16) | ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff));
				value = value + ResourceStrings.DecodeText("", 1463329538) + serial.ToString() +
						ResourceStrings.DecodeText("", 1671525355) + refresh.ToString() +
						ResourceStrings.DecodeText("", 544718287) + retry.ToString() +
						ResourceStrings.DecodeText("", 706257913) + expire.ToString() +
						ResourceStrings.DecodeText("", 894636178) + minimum.ToString();
				break;
			}
			// AAAA: eight big-endian 16-bit groups, each formatted with a format string from
			// ResourceStrings.
			case 28:
			{
				int w1 = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int w2 = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int w3 = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int w4 = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int w5 = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int w6 = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int w7 = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int w8 = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				value = w1.ToString(ResourceStrings.DecodeText("", 2064681125)) + ResourceStrings.DecodeText("", 1308710110) +
						w2.ToString(ResourceStrings.DecodeText("", 1977498882)) + ResourceStrings.DecodeText("", 334145321) +
						w3.ToString(ResourceStrings.DecodeText("", 1642993674)) + ResourceStrings.DecodeText("", 1289120387) +
						w4.ToString(ResourceStrings.DecodeText("", 2137950559)) + ResourceStrings.DecodeText("", 4516084) +
						w5.ToString(ResourceStrings.DecodeText("", 1178335850)) + ResourceStrings.DecodeText("", 1180807373) +
						w6.ToString(ResourceStrings.DecodeText("", 1689738852)) + ResourceStrings.DecodeText("", 1368221812) +
						w7.ToString(ResourceStrings.DecodeText("", 2089421925)) + ResourceStrings.DecodeText("", 1973429253) +
						w8.ToString(ResourceStrings.DecodeText("", 416550115));
				break;
			}
			// SRV: priority, weight and port come before the target name; weight is read only to
			// step past it.
			case 33:
			{
				priority = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int weight = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				int port = ((data[pos++] & 0xff) << 8) | (data[pos++] & 0xff);
				pos = ReadDomainName(data, pos, data.Length, out value);
				value = value + ResourceStrings.DecodeText("", 562173788) + port.ToString();
				break;
			}
			default:
				// Other types show their data bytes as ASCII, and pos jumps by the declared
				// length.
				value = System.Text.Encoding.ASCII.GetString(data, pos, length);
				pos = pos + length;
				break;
		}

		result = result + ResourceStrings.DecodeText("", 317783583) + (record + 1) +
				ResourceStrings.DecodeText("", 590431390) + owner +
				ResourceStrings.DecodeText("", 1328942091) + settings.TypeName(type) +
				ResourceStrings.DecodeText("", 1815752752) + value +
				ResourceStrings.DecodeText("", 1335030624);

		/// <summary>
		/// Both the owner name and the type name must equal those of the last question, compared as
		/// exact strings.
		/// </summary>
		if (owner == questionName && questionType == settings.TypeName(type))
		{
			matched = true;
		}
	}

	if (matched)
	{
		result = result + ResourceStrings.DecodeText("", 1535933143);
	}
	else
	{
		result = result + ResourceStrings.DecodeText("", 996096928);
	}
	return (result);
}

private int ReadDomainName(byte[] data, int offset, int end, out string name)
{
	System.Text.Encoding encoding = System.Text.Encoding.ASCII;
	name = "";
	String pointedName = "";
	int start = offset;

	// Returns -1 for an offset outside 0..end-1; callers use the returned value as their next
	// position.
	if (offset < 0 || offset >= end)
		return (-1);
	int length = data[offset++] & 0xff;
	// A zero first byte is the root name: name stays empty and the offset moves past that one
	// byte.
	if (length == 0)
		return (offset);

	while ( true )
	{
		// Stops once the offset passes 1024 and returns what has been read so far.
		if (offset > 1024)
			return (offset);

		/* compressed name: follow the pointer */
		if ((length & 0xc0) == 0xc0) {
			if (offset >= end)
				return (-1);
			int pointer = (length & 0x3f) << 8 | data[offset++] & 0xff;
			/* a pointer refers to an earlier occurrence of a name */
			if (pointer >= start)
				return (-1);
			// The offset returned by the recursive read is not used: a pointer ends the name, and
			// the caller resumes just after the pointer's two bytes.
			ReadDomainName(data, pointer, end, out pointedName);
			name = name + pointedName;
			return (offset);
		}

		// A label running past end fails the whole read with -1, as does a name with no
		// terminating zero before end.
		if (offset + length > end)
			return (-1);
		name = name + encoding.GetString(data, offset, length);
		offset = offset + length;

		if (offset >= end)
			return (-1);
		length = data[offset++] & 0xff;
		if (length == 0)
			return (offset);
		// Labels are joined with a separator from ResourceStrings. The separator is also added
		// before a following pointer, so the pointed-to name is appended as further labels.
		name = name + ResourceStrings.DecodeText("", 728007434);
	}
}

private void OnFormLoad(object sender, EventArgs e)
{
}

private void OnFormShown(object sender, EventArgs e)
{
}

private void OnRefreshClick(object sender, EventArgs e) => ApplyModeLayout();

}
}
