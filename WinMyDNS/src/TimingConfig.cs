/*
 * Plain mutable holder of timing and retry fields; every instance starts from the same fixed
 * defaults, and nothing is validated or derived.
 */
using System;
using Microsoft.VisualBasic;

namespace WinMyDNS{
public class TimingConfig{public int Priority=0;
 public int Attempts=1;
 public int Backoff=1;
 public string Path="";
 public long Lifetime=3600;
 public string Tag="";
 public int Flags=0;
 public long Version=1;
 public long Refresh=36000;
 public long Retry=7200;
 public long Expire=5184000;
 public long Minimum=36000;}}
