/*
 * Mutable version holder; Timestamp stays DateTime.MinValue until assigned, while Major and Minor
 * start at 1.
 */
using System;
using Microsoft.VisualBasic;

namespace WinMyDNS{public class ZoneVersion{public string Value="";
public int Major=1;
public int Minor=1;
 public DateTime Timestamp;}}
