namespace WinMyDNS {
	public partial class DnsEntry {
		/// <summary>
		/// Defaults to an empty string rather than null until assigned.
		/// </summary>
		public string Text = "";
	}
}
