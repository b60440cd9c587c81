using System.Globalization;

namespace WinMyDNS
{
	public class TextHelper
	{
		/// <summary>
		/// A host name in its ASCII (IDN) form.
		/// </summary>
		public static string encode(string name)
		{
			if (name == "")
				return name;
			return new IdnMapping().GetAscii(name);
		}
	}
}
