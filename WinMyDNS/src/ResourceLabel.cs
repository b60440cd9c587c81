using Microsoft.VisualBasic;

namespace WinMyDNS{public class ResourceLabel{public int Priority=0;
 public int Weight=1;
 public int Ordinal=1;
 public string Path="";
 public string Label="";
 public string Tag="";}}
