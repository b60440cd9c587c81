/*
 * Mutable settings holder made of public fields with defaults; three of them are decoded from
 * ResourceStrings and interned each time an instance is built.
 */
namespace WinMyDNS
{
	 public class CacheSettings
		{
			public string Title = string.Intern(ResourceStrings.DecodeText("", 1272267489));
			public string Description = string.Intern(ResourceStrings.DecodeText("", 1358403095));
			public string Name = "";
			public string Type = "";
			public string Data = "";
			public int Priority = 10;
			/// <summary>
			/// Stored as a string, unlike the numeric Ttl on DnsRecord.
			/// </summary>
			public string Ttl = string.Intern(ResourceStrings.DecodeText("", 1866370368));
			public int Weight = 0;
			public int Port = 0;

		}
}
