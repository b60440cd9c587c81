using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

namespace WinMyDNS
{
	/// <summary>
	/// One DNS request and the reply built for it. A listener thread keeps one and reuses it.
	/// </summary>
	public class ClientQuery
	{
		public byte[] hg = new byte[1024];	// request bytes
		public int hl = 0;					// received length
		public int hj = 0;					// read position
		public byte[] hh = new byte[1024];	// reply bytes
		public int hk = 0;					// write position
		public ArrayList hd = new ArrayList();	// names written so far
		public ArrayList he = new ArrayList();	// their offsets
		public ResourceLabel hn = new ResourceLabel();	// question: Path name, Weight type, Ordinal class
		public int eaf1b27180c0557b = 0;	// id
		public int gu = 0;					// flags
		public int gv = 0;					// question count
		public int e979d415fc6ba5a6 = 0;	// answer count
		public int d1f671ef493e9888 = 0;	// authority count
		public int gw = 0;					// additional count
		public string c15bd84e01929885 = "";	// name
		public int gy = 0;					// type
		public int hc = 0;					// class
		public QueryState hq = QueryState.Ok;
		public ArrayList hf = new ArrayList();	// answers (CacheSettings)
		public ArrayList a74bd8399f0311ed = new ArrayList();	// authority (the zone's DnsRecord)
		public bool ht = false;				// TCP
		public IPEndPoint RemoteEndPoint = null;
		public Socket TcpSocket = null;
		public int SocketIndex = 0;
		public int ViewId = -1;
		public ArrayList buffResource = new ArrayList();

		/// <summary>
		/// Clears what the last request left, for the next one on the same listener.
		/// </summary>
		public void Reset()
		{
			Array.Clear(hg, 0, hg.Length);
			hl = hj = hk = 0;
			eaf1b27180c0557b = gu = gv = e979d415fc6ba5a6 = d1f671ef493e9888 = gw = gy = hc = 0;
			c15bd84e01929885 = "";
			hn = new ResourceLabel();
			hq = QueryState.Ok;
			ViewId = -1;
			hd.Clear();
			he.Clear();
			hf.Clear();
			a74bd8399f0311ed.Clear();
			buffResource.Clear();
		}

		public byte[] Data { get { return hh; } }
		public int Length { get { return hk; } set { hk = value; } }
		public QueryState State { get { return hq; } set { hq = value; } }
		public ArrayList Answers { get { return hf; } }
		public ArrayList Authority { get { return a74bd8399f0311ed; } }
		public bool IsTcp { get { return ht; } }
		public byte[] buffer { get { return hg; } }
		public string QueryName { get { return c15bd84e01929885; } set { c15bd84e01929885 = value; } }
		public int QueryType { get { return gy; } set { gy = value; } }
		public int QueryClass { get { return hc; } set { hc = value; } }
	}
}
