using Microsoft.VisualBasic;

namespace WinMyDNS{public class ZoneAuthority{public long Network;public int PrefixLength;public int View;public string Address;}}
