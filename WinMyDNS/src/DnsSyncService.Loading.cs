/*
 * Keeps the service's in-memory lists current from database queries run through
 * logger.ExecuteQuery or from text files in the application's base directory. ReloadAddresses and
 * LoadAddressFile fill addresses. RefreshHostData rebuilds endPoints, hostNames and hostMap, then
 * trims addresses to the rows the query still returns before handing the list to
 * logger.UpdateAddresses. LoadRecordsFromDatabase calls LoadRecordFile first and queries the
 * database only when that returns false, then passes nodeList to logger.UpdateRecords. TryLogEvent
 * and TryLogChange write formatted log lines and report any failure as false instead of throwing.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.ServiceProcess;
namespace WinMyDNS
{
	public partial class DnsSyncService : ServiceBase
	{
		/// <summary>
		/// Records the event through logger.RecordEvent, then writes one log line whose layout
		/// depends on whether ServerMode equals a decoded mode string; only that branch appends the
		/// local time. An exception from either call makes the method return false.
		/// </summary>
		public bool TryLogEvent(string text, string source, long line)
		{
			bool result;
			try
			{
				string time = DateTime.Now.ToString();
				logger.RecordEvent(text, line);
				string mode = string.Intern(ResourceStrings.DecodeText("", 1593526866));
				if (ServerMode == mode)
				{
					logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 242918343)) + text + string.Intern(ResourceStrings.DecodeText("", 1506361542)) + source + string.Intern(ResourceStrings.DecodeText("", 901526370)) + line + string.Intern(ResourceStrings.DecodeText("", 515195933)) + time + string.Intern(ResourceStrings.DecodeText("", 744706798)));
				}
				else
				{
					logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1346477888)) + text + string.Intern(ResourceStrings.DecodeText("", 550370795)) + source + string.Intern(ResourceStrings.DecodeText("", 1087478442)) + line + string.Intern(ResourceStrings.DecodeText("", 1818424094)));
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Works like TryLogEvent but skips logger.RecordEvent, so it only writes the log file
		/// line; any exception gives false.
		/// </summary>
		public bool TryLogChange(string text, string source, long line)
		{
			bool result;
			try
			{
				string time = DateTime.Now.ToString();
				string mode = string.Intern(ResourceStrings.DecodeText("", 1547206682));
				if (ServerMode == mode)
				{
					logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1875207606)) + text + string.Intern(ResourceStrings.DecodeText("", 536853231)) + source + string.Intern(ResourceStrings.DecodeText("", 591139196)) + line + string.Intern(ResourceStrings.DecodeText("", 1394009131)) + time + string.Intern(ResourceStrings.DecodeText("", 1437129146)));
				}
				else
				{
					logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1255608740)) + text + string.Intern(ResourceStrings.DecodeText("", 1778081688)) + source + string.Intern(ResourceStrings.DecodeText("", 704511967)) + line + string.Intern(ResourceStrings.DecodeText("", 571188097)));
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the endpoint and host-name lists from one query, updates hostMap, and drops
		/// from addresses every entry the query no longer lists. Any exception outside the per-row
		/// try ends the whole refresh with a log line, which can leave the lists partly filled.
		/// </summary>
		public void RefreshHostData()
		{
			// Collects the address column of each row that produced a valid endpoint; the pruning
			// loop at the end compares addresses against it.
			ArrayList listedAddresses = new ArrayList();
			try
			{
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1214325321)));
				string offlineList = "";
				for (int i = 0; i < addresses.Count; i++)
				{
					// The first address gets one decoded prefix and suffix, and each later one
					// gets another, so the joined text is built in a single pass.
					if (offlineList == "")
					{
						offlineList = string.Intern(ResourceStrings.DecodeText("", 586018602)) + addresses[i].ToString() + string.Intern(ResourceStrings.DecodeText("", 713182607));
					}
					else
					{
						offlineList = offlineList + string.Intern(ResourceStrings.DecodeText("", 1962174190)) + addresses[i].ToString() + string.Intern(ResourceStrings.DecodeText("", 786355850));
					}
				}
				string message = string.Intern(ResourceStrings.DecodeText("", 770238808));
				try
				{
					// Failures while writing these status lines are swallowed so that the refresh
					// still goes on.
					if (ServerMode == string.Intern(ResourceStrings.DecodeText("", 450601548))) logger.WriteToLogFile(message); else logger.WriteToLogFile(message);
				}
				catch
				{
				}
				if (offlineList != "")
				{
					message = string.Intern(ResourceStrings.DecodeText("", 1441175613)) + offlineList + string.Intern(ResourceStrings.DecodeText("", 1672312214));
					try
					{
						if (ServerMode == string.Intern(ResourceStrings.DecodeText("", 123608033))) logger.WriteToLogFile(message); else logger.WriteToLogFile(message);
					}
					catch
					{
					}
				}
				// endPoints and hostNames are emptied together and filled in the same try block,
				// so index i in one always belongs to the same row as index i in the other.
				endPoints.Clear();
				hostNames.Clear();
				DataTable dataTable = logger.ExecuteQuery(string.Intern(ResourceStrings.DecodeText("", 1761690616)));
				for (int j = 0; j < dataTable.Rows.Count; j++)
				{
					// hostMap is touched only when the result has this column. Each such row
					// removes one key and then adds a key/value pair read from two columns. Add
					// throws on a key already present, and because this is outside the per-row
					// try, that exception ends the refresh.
					if (dataTable.Columns.IndexOf(string.Intern(ResourceStrings.DecodeText("", 370593421))) > -1)
					{
						hostMap.Remove(dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 2043878594))].ToString());
						string key = dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 2057933839))].ToString();
						string value = dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 883989824))].ToString();
						hostMap.Add(key, value);
					}
					try
					{
						// The address goes through logger.ResolveAddress and then IPAddress.Parse,
						// and the port through Convert.ToInt32. If either fails, the row is logged
						// and skipped, so endPoints, hostNames and listedAddresses all gain that
						// row or none of them do.
						IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(logger.ResolveAddress(dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 162981183))].ToString())), Convert.ToInt32(dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 997425572))].ToString()));
						endPoints.Add(ipEndPoint);
						hostNames.Add(dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 1427355619))].ToString());
						listedAddresses.Add(dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 302405133))].ToString());
					}
					catch (Exception ex)
					{
						logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1687517388)) + dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 315740352))].ToString() + string.Intern(ResourceStrings.DecodeText("", 1669645498)) + ex.Message);
					}
				}
				// Walks backwards so that RemoveAt does not shift entries the loop has yet to
				// visit. For example, addresses [a, b, c] with listed [a, c] loses only b.
				for (int k = addresses.Count - 1; k > -1; k--)
				{
					if (listedAddresses.IndexOf(addresses[k]) < 0)
					{
						addresses.RemoveAt(k);
					}
				}
				logger.UpdateAddresses(addresses);
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 798721722)) + endPoints.Count + string.Intern(ResourceStrings.DecodeText("", 13572737)));
			}
			catch (Exception ex2)
			{
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 840262012)) + ex2.Message);
			}
		}

		/// <summary>
		/// Replaces addresses with one column from every row of the query, then hands the list to
		/// logger.UpdateAddresses. If the query throws, Clear has not run yet and the old list
		/// stays; the exception is logged rather than rethrown.
		/// </summary>
		public void ReloadAddresses()
		{
			try
			{
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1733235845)));
				DataTable dataTable = logger.ExecuteQuery(string.Intern(ResourceStrings.DecodeText("", 802406816)));
				addresses.Clear();
				for (int j = 0; j < dataTable.Rows.Count; j++)
				{
					string s = dataTable.Rows[j][string.Intern(ResourceStrings.DecodeText("", 159887122))].ToString();
					addresses.Add(s);
				}
				logger.UpdateAddresses(addresses);
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 822855008)) + dataTable.Rows.Count + string.Intern(ResourceStrings.DecodeText("", 608905273)));
			}
			catch (Exception ex)
			{
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 587436917)) + ex.Message);
			}
		}

		/// <summary>
		/// Seeds addresses from a file only when the list is still empty. A non-empty list or a
		/// missing file both count as success, and false comes only from an exception outside the
		/// inner read.
		/// </summary>
		public bool LoadAddressFile()
		{
			try
			{
				if (addresses.Count > 0)
				{
					return true;
				}
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 522602906)));
				int count = 0;
				string text = AppDomain.CurrentDomain.BaseDirectory + string.Intern(ResourceStrings.DecodeText("", 1169595672));
				if (!File.Exists(text))
				{
					logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1624710904)));
					return true;
				}
				try
				{
					// Read errors are swallowed here. Lines added before the error stay in
					// addresses, and the count logged afterwards includes them.
					StreamReader streamReader = new StreamReader(text);
					string line = null;
					nodeList.Clear();
					while ((line = streamReader.ReadLine()) != null)
					{
						// Only the text before the first '|' is kept. A line without '|' is taken
						// whole, and a blank line adds an empty string.
						string[] array = line.Split('|');
						addresses.Add(array[0]);
						count++;
					}
					streamReader.Close();
				}
				catch
				{
				}
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 959789844)) + count.ToString() + string.Intern(ResourceStrings.DecodeText("", 834256606)));
			}
			catch (Exception ex)
			{
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1813864618)) + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The record file takes precedence: when LoadRecordFile succeeds, the database is not
		/// queried. Otherwise nodeList is rebuilt from the query rows, where a bad row is logged
		/// and skipped, and is then passed to logger.UpdateRecords. False comes only when the query
		/// or the update throws.
		/// </summary>
		public bool LoadRecordsFromDatabase()
		{
			try
			{
				if (LoadRecordFile())
				{
					return true;
				}
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 2074661638)));
				nodeList.Clear();
				string query = string.Intern(ResourceStrings.DecodeText("", 993034082));
				DataTable dataTable = logger.ExecuteQuery(query);
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					try
					{
						ZoneAuthority zoneAuthority = new ZoneAuthority();
						string[] array = dataTable.Rows[i][string.Intern(ResourceStrings.DecodeText("", 1343380359))].ToString().Split('.');
						zoneAuthority.Network = (Convert.ToInt64(array[0]) << 24) | (Convert.ToInt64(array[1]) << 16) | (Convert.ToInt64(array[2]) << 8) | Convert.ToInt64(array[3]);
						zoneAuthority.PrefixLength = Convert.ToInt32(dataTable.Rows[i][string.Intern(ResourceStrings.DecodeText("", 2066605916))].ToString());
						zoneAuthority.ViewId = Convert.ToInt32(dataTable.Rows[i][string.Intern(ResourceStrings.DecodeText("", 1191083495))].ToString());
						zoneAuthority.Address = dataTable.Rows[i][string.Intern(ResourceStrings.DecodeText("", 820998522))].ToString();
						nodeList.Add(zoneAuthority);
					}
					catch (Exception ex)
					{
						logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 599121237)) + ex.Message + string.Intern(ResourceStrings.DecodeText("", 2053493125)));
					}
				}
				logger.UpdateRecords(nodeList);
			}
			catch (Exception ex2)
			{
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 106031069)) + ex2.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false when the file is missing or reading throws, which makes
		/// LoadRecordsFromDatabase fall back to the query. Each line gets two decoded text
		/// replacements and is then split on '|'. Field 1 holds the address, field 2 the prefix
		/// length and field 3 the view id; field 0 is not used.
		/// </summary>
		public bool LoadRecordFile()
		{
			bool result;
			try
			{
				string text = AppDomain.CurrentDomain.BaseDirectory + string.Intern(ResourceStrings.DecodeText("", 1179683400));
				if (!File.Exists(text))
				{
					return false;
				}
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1327480140)));
				long count = 0;
				using (StreamReader streamReader = new StreamReader(text))
				{
					string line = null;
					nodeList.Clear();
					while ((line = streamReader.ReadLine()) != null)
					{
						string cleaned = line.Replace(string.Intern(ResourceStrings.DecodeText("", 2025440236)), string.Intern(ResourceStrings.DecodeText("", 1579318588)));
						cleaned = cleaned.Replace(string.Intern(ResourceStrings.DecodeText("", 447580064)), string.Intern(ResourceStrings.DecodeText("", 485369932)));
						string[] array = cleaned.Split('|');
						// A line with fewer than four fields stops reading the whole file, not
						// just that line. Entries read before it are kept and the method still
						// returns true.
						if (array.Length < 4)
						{
							break;
						}
						ZoneAuthority zoneAuthority = new ZoneAuthority();
						string[] array2 = array[1].Split('.');
						// A non-numeric octet or field throws to the outer catch, which returns
						// false. The caller then clears nodeList and loads the records from the
						// database instead.
						zoneAuthority.Network = (Convert.ToInt64(array2[0]) << 24) | (Convert.ToInt64(array2[1]) << 16) | (Convert.ToInt64(array2[2]) << 8) | Convert.ToInt64(array2[3]);
						zoneAuthority.PrefixLength = Convert.ToInt32(array[2]);
						zoneAuthority.ViewId = Convert.ToInt32(array[3]);
						zoneAuthority.Address = array[1];
						nodeList.Add(zoneAuthority);
						count++;
					}
					streamReader.Close();
				}
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1289189004)) + count.ToString() + string.Intern(ResourceStrings.DecodeText("", 1897981028)));
				result = true;
			}
			catch (Exception ex)
			{
				logger.WriteToLogFile(string.Intern(ResourceStrings.DecodeText("", 1822922177)) + ex.Message);
				result = false;
			}
			return result;
		}
	}
}
