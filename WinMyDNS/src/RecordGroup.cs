/*
 * Pairs one fresh DnsRecord with an untyped ArrayList of entries.
 */
using System;
using System.Collections;
namespace WinMyDNS
{
	 public class RecordGroup
	 {
		public DnsRecord Record = new DnsRecord();
		public ArrayList Entries = new ArrayList();
		/// <summary>
		/// Never initialized, so it holds DateTime.MinValue until set.
		/// </summary>
		public DateTime LastSeen;
	 }
}
