using System;
using System.Net;
using System.Net.Sockets;

namespace WinMyDNS
{
	public class TcpConnector
	{
		/// <summary>
		/// A client connected to endPoint, or an exception once timeout milliseconds have passed.
		/// </summary>
		public static TcpClient ConnectTcpClient(IPEndPoint endPoint, int timeout)
		{
			TcpClient client = new TcpClient();
			IAsyncResult result = client.BeginConnect(endPoint.Address, endPoint.Port, null, null);
			if (!result.AsyncWaitHandle.WaitOne(timeout))
			{
				client.Close();
				throw new TimeoutException("Connecting to " + endPoint + " timed out");
			}
			try
			{
				client.EndConnect(result);
			}
			catch
			{
				client.Close();
				throw;
			}
			return client;
		}
	}
}
