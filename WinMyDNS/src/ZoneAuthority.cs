using Microsoft.VisualBasic;

namespace WinMyDNS{public class ZoneAuthority{public long Serial;public int Refresh;public int Retry;public string Origin;}}
