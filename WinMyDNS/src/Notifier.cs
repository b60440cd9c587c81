namespace WinMyDNS
{
	/// <summary>
	/// Change notification settings: the port notices go to and how many are sent.
	/// </summary>
	public class Notifier
	{
		public int Port;
		public int Count;

		public Notifier(int port, int count)
		{
			Port = port;
			Count = count;
		}
	}
}
