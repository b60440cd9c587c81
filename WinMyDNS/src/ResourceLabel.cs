/*
 * Plain mutable holder of label fields with fixed defaults.
 */
using Microsoft.VisualBasic;

namespace WinMyDNS{public class ResourceLabel{public int Priority=0;
 public int Type=1;
 public int Class=1;
 public string Name="";
 public string Label="";
 public string Tag="";}}
