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
		public Socket ecf19f241142de95 = null;
		public byte[] jq = new byte[512];
		public int Length = 0;

		public Socket Socket { get { return ecf19f241142de95; } set { ecf19f241142de95 = value; } }
		public byte[] Buffer { get { return jq; } }
	}
}
