/*
 * Mutable DNS record holder: each construction runs seven ResourceStrings.DecodeText calls and
 * interns the results, so records with equal decoded defaults share one string instance.
 */
using System;
namespace WinMyDNS {
    public class DnsRecord {
        public string Name = string.Intern(ResourceStrings.DecodeText("", 175730688));
        public string Hostname = "";
        public string Domain = "";
        public string Owner = "";
        public string Notes = "";
        public string RecordType = string.Intern(ResourceStrings.DecodeText("", 227360439));
        public string RecordClass = string.Intern(ResourceStrings.DecodeText("", 782420209));
        public string Data = string.Intern(ResourceStrings.DecodeText("", 381846846));
        public string Prefix = string.Intern(ResourceStrings.DecodeText("", 1484918054));
        public string Suffix = string.Intern(ResourceStrings.DecodeText("", 1429360032));
        public string Alias = string.Intern(ResourceStrings.DecodeText("", 1322797195));
        public long Ttl = 0;
        /// <summary>
        /// Stamped with local time when the object is built, not when its fields are later filled
        /// in.
        /// </summary>
        public System.DateTime Created = DateTime.Now;
        /// <summary>
        /// Starts false until a caller sets it.
        /// </summary>
        public bool IsValid = false;
    }
}
