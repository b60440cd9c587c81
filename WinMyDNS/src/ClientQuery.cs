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
		public byte[] Request = new byte[1024];
		public int RequestLength = 0;
		public int ReadPosition = 0;
		public byte[] Reply = new byte[1024];
		public int ReplyLength = 0;
		public ArrayList WrittenNames = new ArrayList();	// names written so far, for compression
		public ArrayList WrittenOffsets = new ArrayList();	// their offsets
		public ResourceLabel Question = new ResourceLabel();
		public int Id = 0;
		public int Flags = 0;
		public int QuestionCount = 0;
		public int AnswerCount = 0;
		public int AuthorityCount = 0;
		public int AdditionalCount = 0;
		public string QueryName = "";
		public int QueryType = 0;
		public int QueryClass = 0;
		public QueryState State = QueryState.Ok;
		public ArrayList Answers = new ArrayList();	// CacheSettings
		public ArrayList Authority = new ArrayList();	// the zone's DnsRecord, for its SOA
		public bool IsTcp = false;
		public IPEndPoint RemoteEndPoint = null;
		public Socket TcpSocket = null;
		public int SocketIndex = 0;
		public int ViewId = -1;
		public ArrayList DecodedRecords = new ArrayList();

		/// <summary>
		/// Clears what the last request left, for the next one on the same listener.
		/// </summary>
		public void Reset()
		{
			Array.Clear(Request, 0, Request.Length);
			RequestLength = ReadPosition = ReplyLength = 0;
			Id = Flags = QuestionCount = AnswerCount = AuthorityCount = AdditionalCount = QueryType = QueryClass = 0;
			QueryName = "";
			Question = new ResourceLabel();
			State = QueryState.Ok;
			ViewId = -1;
			WrittenNames.Clear();
			WrittenOffsets.Clear();
			Answers.Clear();
			Authority.Clear();
			DecodedRecords.Clear();
		}
	}
}
