using System;
using System.Text;
using System.Windows.Forms;

namespace WinMyDNSAdmin
{
	public partial class DnsAdminForm : System.Windows.Forms.Form
	{
		public void ParseResponse(byte[] data)
		{
			int questionCount = (((data[4] & 0xFF) << 8) | (data[5] & 0xFF));
			int answerCount = (((data[6] & 0xFF) << 8) | (data[7] & 0xFF));
			int authorityCount = (((data[8] & 0xFF) << 8) | (data[9] & 0xFF));
			int additionalCount = (((data[10] & 0xFF) << 8) | (data[11] & 0xFF));
			int pos = 12;

			for (int q = 0; (q < questionCount); q++)
			{
				String questionName = "";
				pos = ReadDomainName(data, pos, data.Length, out questionName);
				int questionType = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				int questionClass = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				DnsRecord question = new DnsRecord();
				question.Name = ((String) questionName.ToString());
				question.RecordType = ((String) settings.TypeName(questionType));
				(this.additionalRecords).Add(question);
			}

			for (int r = 0; (r < answerCount + authorityCount + additionalCount); r++)
			{
				String recordName = "";
				pos = ReadDomainName(data, pos, data.Length, out recordName);
				int recordType = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				int recordClass = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				long ttl = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				int dataLength = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
				String value = "";

				switch (recordType)
				{
					case 15: 
					{
						int preference = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						pos = ReadDomainName(data, pos, data.Length, out value);
						break;
					}
					
					case 1: 
					{
						int kx = (data[pos++] & 0xFF);
						int ky = (data[pos++] & 0xFF);
						int kz = (data[pos++] & 0xFF);
						int la = (data[pos++] & 0xFF);
						String[] ls = new String[7];
						ls[0] = ((String) kx.ToString());
						ls[1] = ".";
						ls[2] = ky.ToString();
						ls[3] = ".";
						ls[4] = kz.ToString();
						ls[5] = ".";
						ls[6] = la.ToString();
						value = String.Concat(ls);
						break;
					}
					
					case 2: 
					case 5: 
					case 12: 
					{
						pos = ReadDomainName(data, pos, data.Length, out value);
						break;
					}
					
					case 6: 
					{
						String primaryServer;
						pos = ReadDomainName(data, pos, data.Length, out primaryServer);
						String responsible = "";
						pos = ReadDomainName(data, pos, data.Length, out responsible);
						value = (String.Concat((String) primaryServer, ", ", responsible));
						long lc = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						long ld = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						long le = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						long lf = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						long lg = (uint)(((data[pos++] & 0xFF) << 24) | ((data[pos++] & 0xFF) << 16) | ((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						String[] lt = new String[11];
						lt[0] = value;
						lt[1] = (", " + "Serial: ");
						lt[2] = lc.ToString();
						lt[3] = (", " + "Refresh: ");
						lt[4] = ld.ToString();
						lt[5] = (", " + "Retry: ");
						lt[6] = le.ToString();
						lt[7] = (", " + "ExpireLimit: ");
						lt[8] = lf.ToString();
						lt[9] = (", " + "Minimum: ");
						lt[10] = lg.ToString();
						value = String.Concat(lt);
						break;
					}
					
					case 28: 
					{
						int lh = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int li = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int lj = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int lk = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int ll = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int lm = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int ln = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int lo = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						String[] lu = new String[15];
						lu[0] = lh.ToString("x");
						lu[1] = ":";
						lu[2] = li.ToString("x");
						lu[3] = ":";
						lu[4] = lj.ToString("x");
						lu[5] = ":";
						lu[6] = lk.ToString("x");
						lu[7] = ":";
						lu[8] = ll.ToString("x");
						lu[9] = ":";
						lu[10] = lm.ToString("x");
						lu[11] = ":";
						lu[12] = ln.ToString("x");
						lu[13] = ":";
						lu[14] = lo.ToString("x");
						value = String.Concat(lu);
						break;
					}
					
					case 16: 
					{
						dataLength = dataLength - 1;
						pos++;
						value = Encoding.ASCII.GetString(data, pos, dataLength);
						pos += dataLength;
						break;
					}
					
					case 33: 
					{
						int priority = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int weight = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						int port = (((data[pos++] & 0xFF) << 8) | (data[pos++] & 0xFF));
						pos = ReadDomainName(data, pos, data.Length, out value);
						String[] lv = new String[7];
						lv[0] = value;
						lv[1] = (" " + "Port: ");
						lv[2] = port.ToString();
						lv[3] = (" " + "Wgt: ");
						lv[4] = weight.ToString();
						lv[5] = (" " + "Pri: ");
						lv[6] = priority.ToString();
						value = String.Concat(lv);
						break;
					}
					
					default: 
					{
						value = Encoding.ASCII.GetString(data, pos, dataLength);
						pos += dataLength;
						break;
					}
				}

				DnsRecord record = new DnsRecord();
				record.Name = recordName;
				record.RecordType = settings.TypeName(recordType);
				record.Data = value;
				(this.answers).Add(record);
			}
		}
	}
}
