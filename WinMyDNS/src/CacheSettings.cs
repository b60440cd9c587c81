namespace WinMyDNS
{
	 public class CacheSettings
		{
			public string Title = string.Intern(ResourceStrings.cc381ffa3ede662f("", 1272267489));
			public string Description = string.Intern(ResourceStrings.cc381ffa3ede662f("", 1358403095));
			public string Path = "";
			public string Server = "";
			public string Profile = "";
			public int RetryLimit = 10;
			public string Key = string.Intern(ResourceStrings.cc381ffa3ede662f("", 1866370368));
			public int Retries = 0;
			public int Failures = 0;

		}
}
