using System.Net.Sockets;

namespace WinMyDNSAdmin
{
	/// <summary>
	/// One query the window sends: the name and type asked, its socket and its buffer.
	/// </summary>
	public class DnsZoneHelper
	{
		public string Name = "";
		public int QueryType = 0;
		public Socket Socket = null;
		public byte[] Buffer = new byte[512];
		public int Length = 0;
	}
}
