using System;
namespace WinMyDNS {
    public class DnsRecord {
        public string Name = string.Intern(ResourceStrings.cc381ffa3ede662f("", 175730688));
        public string Hostname = "";
        public string Domain = "";
        public string Owner = "";
        public string Notes = "";
        public string RecordType = string.Intern(ResourceStrings.cc381ffa3ede662f("", 227360439));
        public string RecordClass = string.Intern(ResourceStrings.cc381ffa3ede662f("", 782420209));
        public string Data = string.Intern(ResourceStrings.cc381ffa3ede662f("", 381846846));
        public string Prefix = string.Intern(ResourceStrings.cc381ffa3ede662f("", 1484918054));
        public string Suffix = string.Intern(ResourceStrings.cc381ffa3ede662f("", 1429360032));
        public string Alias = string.Intern(ResourceStrings.cc381ffa3ede662f("", 1322797195));
        public long Ttl = 0;
        public System.DateTime Created = DateTime.Now;
        public bool IsValid = false;
    }
}
