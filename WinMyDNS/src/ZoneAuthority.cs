using Microsoft.VisualBasic;

namespace WinMyDNS{public class ZoneAuthority{public long Network;public int PrefixLength;public int ViewId;public string Address;}}
