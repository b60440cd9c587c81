using System;
using System.IO;
using System.Net;
using System.Text;

namespace WinMyDNS
{
	/// <summary>
	/// Registration call: posts the service's data to the registration server over HTTP.
	/// </summary>
	public class DnsUpdater
	{
		/// <summary>
		/// Turns the data into the request body; false when there is nothing to send.
		/// </summary>
		public bool SendRequest(string data, ref string body)
		{
			if (data == null || data.Trim() == "")
				return false;
			body = "data=" + Uri.EscapeDataString(data);
			return true;
		}

		/// <summary>
		/// Posts the body to the path command on host; true only when the server accepts it.
		/// </summary>
		public bool ApplyUpdate(string command, string body, string host)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + host + "/" + command);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.Timeout = 10000;
				byte[] bytes = Encoding.ASCII.GetBytes(body);
				using (Stream stream = request.GetRequestStream())
					stream.Write(bytes, 0, bytes.Length);
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					return response.StatusCode == HttpStatusCode.OK;
			}
			catch
			{
				return false;
			}
		}

		public bool ew(string data, ref string body) => SendRequest(data, ref body);
		public bool hr(string data, ref string body) => SendRequest(data, ref body);
		public bool a102739af238d433(string command, string body, string host) => ApplyUpdate(command, body, host);
	}
}
