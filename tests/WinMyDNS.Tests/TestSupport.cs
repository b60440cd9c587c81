using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using MySqlConnector;
using WinMyDNS;
using Xunit;

// The tests share the registry, the log, the database and port 53.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace WinMyDNS.Tests
{
	internal static class TestDomain
	{
		/// <summary>
		/// The tests run in the test host's own domain (xunit.runner.json): Mono fails now and then when threads are
		/// aborted in a domain of xunit's. That domain's base folder is the test host's, so it is pointed at the
		/// tests' folder, where the programs and their files are, as it would be for the service and the window.
		/// </summary>
		[ModuleInitializer]
		internal static void UseTheTestsFolder()
		{
			object setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppDomain.CurrentDomain);
			((AppDomainSetup)setup).ApplicationBase = Path.GetDirectoryName(typeof(TestDomain).Assembly.Location) + Path.DirectorySeparatorChar;
		}
	}

	/// <summary>
	/// Keeps the settings key as it was: the values a test writes are put back on Dispose.
	/// </summary>
	public class SettingsScope : IDisposable
	{
		private const string SubKey = @"SOFTWARE\WinMyDNS";
		private readonly Dictionary<string, object> saved = new Dictionary<string, object>();

		public SettingsScope()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
				foreach (string name in key.GetValueNames())
					saved[name] = key.GetValue(name);
		}

		/// <summary>
		/// Sets the value and writes the key to disk at once: Mono writes a change some seconds later, and a process
		/// that a test starts reads the key from disk.
		/// </summary>
		public void Set(string name, string value)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
			{
				key.SetValue(name, value);
				key.Flush();
			}
		}

		public void Dispose()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
			{
				foreach (string name in key.GetValueNames())
					if (!saved.ContainsKey(name))
						key.DeleteValue(name);
				foreach (KeyValuePair<string, object> value in saved)
					key.SetValue(value.Key, value.Value);
			}
		}
	}

	/// <summary>
	/// The service's log, read from a mark on.
	/// </summary>
	public static class ServiceLog
	{
		public static readonly string FilePath = new ActivityLogger().LogFile;

		public static long Mark() => File.Exists(FilePath) ? new FileInfo(FilePath).Length : 0;

		public static string Since(long mark)
		{
			if (!File.Exists(FilePath))
				return "";
			using (FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Seek(mark, SeekOrigin.Begin);
				return new StreamReader(stream).ReadToEnd();
			}
		}

		/// <summary>
		/// The log since mark once it holds text count times, or what it holds after the wait.
		/// </summary>
		public static string WaitFor(long mark, string text, int count = 1, int seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			string log = Since(mark);
			while (Occurrences(log, text) < count && DateTime.Now < end)
			{
				Thread.Sleep(100);
				log = Since(mark);
			}
			return log;
		}

		public static int Occurrences(string log, string text)
		{
			int count = 0;
			for (int at = log.IndexOf(text); at >= 0; at = log.IndexOf(text, at + text.Length))
				count++;
			return count;
		}
	}

	public static class Db
	{
		public static void Run(string sql, params object[] values)
		{
			using (MySqlConnection connection = new MySqlConnection(ActivityLogger.DefaultConnectionString))
			using (MySqlCommand command = new MySqlCommand(sql, connection))
			{
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				connection.Open();
				command.ExecuteNonQuery();
			}
		}
	}

	public static class Private
	{
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		private static T Member<T>(object target, Func<Type, T> find) where T : class
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
				if (find(type) != null)
					return find(type);
			throw new MissingMemberException(target.GetType().Name);
		}

		public static T Get<T>(object target, string field) => (T)Member(target, t => t.GetField(field, Any)).GetValue(target);
		public static void Set(object target, string field, object value) => Member(target, t => t.GetField(field, Any)).SetValue(target, value);
		public static object Call(object target, string method, params object[] arguments) => Member(target, t => t.GetMethod(method, Any)).Invoke(target, arguments);
	}

	/// <summary>
	/// The service, started and stopped as its host does.
	/// </summary>
	public class TestService : DnsSyncService
	{
		public void Start() => OnStart(new string[0]);
		/// <summary>
		/// OnStop, then waits until the threads it aborted have ended, so that none of them outlives its test.
		/// </summary>
		public void Stop()
		{
			OnStop();
			foreach (string field in new[] { "listenerThreads", "tcpThreads" })
				foreach (Thread thread in Private.Get<Thread[]>(this, field) ?? new Thread[0])
					thread?.Join();
			Private.Get<Thread>(this, "workerThread")?.Join();
		}
		public Hashtable Cache => Private.Get<Hashtable>(this, "ZoneCache");
	}

	/// <summary>
	/// DNS messages as a client writes and reads them.
	/// </summary>
	public static class DnsMessage
	{
		public static byte[] Query(int id, string name, int type, int flags = 0x0100)
		{
			List<byte> message = new List<byte> { (byte)(id >> 8), (byte)id, (byte)(flags >> 8), (byte)flags, 0, 1, 0, 0, 0, 0, 0, 0 };
			foreach (string label in name.Split('.'))
			{
				message.Add((byte)label.Length);
				message.AddRange(Encoding.ASCII.GetBytes(label));
			}
			message.AddRange(new byte[] { 0, (byte)(type >> 8), (byte)type, 0, 1 });
			return message.ToArray();
		}

		public static byte[] AskUdp(byte[] query, IPAddress server = null)
		{
			using (UdpClient client = new UdpClient())
			{
				client.Client.ReceiveTimeout = 5000;
				client.Send(query, query.Length, new IPEndPoint(server ?? IPAddress.Loopback, 53));
				IPEndPoint from = null;
				return client.Receive(ref from);
			}
		}

		public static byte[] AskTcp(byte[] query)
		{
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, 53);
				client.ReceiveTimeout = 5000;
				NetworkStream stream = client.GetStream();
				stream.Write(new byte[] { (byte)(query.Length >> 8), (byte)query.Length }, 0, 2);
				stream.Write(query, 0, query.Length);
				BinaryReader reader = new BinaryReader(stream);
				byte[] prefix = reader.ReadBytes(2);
				return reader.ReadBytes((prefix[0] << 8) | prefix[1]);
			}
		}

		public static int Word(byte[] message, int offset) => (message[offset] << 8) | message[offset + 1];
		public static int Rcode(byte[] reply) => reply[3] & 0x0F;
	}
}
