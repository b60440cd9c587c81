/*
 * Runs the network side of the service. StartListening starts a worker thread and, when
 * configured, RunRetryLoop, then binds a UDP socket and a TCP listener on port 53 per configured
 * address, each served by its own thread. DecodeRecords parses a raw DNS message from
 * query.Request into the question fields and a list of CacheSettings records, guarding each read
 * with HasBytes. RunRetryLoop and RunMonitorLoop poll endpoints every five seconds and maintain
 * the shared addresses list of unreachable hosts, with WriteLog recording each change.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace WinMyDNS
{
    public partial class DnsSyncService : ServiceBase
    {
        /// <summary>
        /// Stops quietly on a short or truncated message and keeps whatever was decoded so far.
        /// Header counts are the big-endian 16-bit fields at offsets 4, 6 and 8 (question, answer
        /// and authority in the standard layout). The additional count is not read, so additional
        /// records are never decoded.
        /// </summary>
        private void DecodeRecords(ClientQuery query)
        {
            byte[] array = query.Request;
            if (array == null || array.Length < 12)
            {
                return;
            }
            int questionCount = ((array[4] & 0xFF) << 8) | (array[5] & 0xFF);
            int answerCount = ((array[6] & 0xFF) << 8) | (array[7] & 0xFF);
            int authorityCount = ((array[8] & 0xFF) << 8) | (array[9] & 0xFF);
            // The question section starts right after the 12-byte header.
            int i = 12;
            for (int j = 0; j < questionCount; j++)
            {
                string questionName = "";
                // ReadDomainName returns the offset just past the name, and every later offset
                // depends on it.
                i = ReadDomainName(array, i, array.Length, out questionName);
                if (!HasBytes(array, i, 4))
                {
                    return;
                }
                int queryType = ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF);
                int queryClass = ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF);
                // With several questions, each one overwrites these fields, so the last question
                // wins.
                query.QueryName = questionName;
                query.QueryType = queryType;
                query.QueryClass = queryClass;
            }
            // Answer and authority records are read as one run, since they share the same layout.
            for (int j = 0; j < answerCount + authorityCount; j++)
            {
                string name = "";
                i = ReadDomainName(array, i, array.Length, out name);
                if (!HasBytes(array, i, 10))
                {
                    return;
                }
                int recordType = ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF);
                // Skips the two-byte class field.
                i += 2;
                // The TTL is read as an unsigned 32-bit value: bytes 00 00 0E 10 give 3600, and FF
                // FF FF FF gives 4294967295 rather than -1.
                long ttl = (uint)(((array[i++] & 0xFF) << 24) | ((array[i++] & 0xFF) << 16) | ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF));
                // dataLength is used only to skip over unknown types; for the parsed types, the
                // offset moves by what was actually read.
                int dataLength = ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF);
                int preference = -1;
                string value = "";
                switch (recordType)
                {
                    // Type 15: a 16-bit preference followed by a name, with the preference saved
                    // as Priority.
                    case 15:
                        {
                            if (!HasBytes(array, i, 2))
                            {
                                return;
                            }
                            preference = ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF);
                            i = ReadDomainName(array, i, array.Length, out value);
                            break;
                        }
                    // Type 1: four bytes joined by decoded separators.
                    case 1:
                        {
                            if (!HasBytes(array, i, 4))
                            {
                                return;
                            }
                            int part1 = array[i++] & 0xFF;
                            int part2 = array[i++] & 0xFF;
                            int part3 = array[i++] & 0xFF;
                            int part4 = array[i++] & 0xFF;
                            value = string.Concat(new string[7]
                            {
                                part1.ToString(),
                                ResourceStrings.DecodeText("", 149702753),
                                part2.ToString(),
                                ResourceStrings.DecodeText("", 874596714),
                                part3.ToString(),
                                ResourceStrings.DecodeText("", 740078210),
                                part4.ToString()
                            });
                            break;
                        }
                    // Types 2, 5 and 12 each carry a single name.
                    case 2:
                    case 5:
                    case 12:
                        {
                            i = ReadDomainName(array, i, array.Length, out value);
                            break;
                        }
                    // Type 6: two names followed by five 32-bit counters (hence 20 bytes), all
                    // folded into one Data string with decoded separators.
                    case 6:
                        {
                            i = ReadDomainName(array, i, array.Length, out value);
                            string mailbox = "";
                            i = ReadDomainName(array, i, array.Length, out mailbox);
                            value = string.Concat(value, ResourceStrings.DecodeText("", 92890296), mailbox);
                            if (!HasBytes(array, i, 20))
                            {
                                return;
                            }
                            long serial = (uint)(((array[i++] & 0xFF) << 24) | ((array[i++] & 0xFF) << 16) | ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF));
                            long refresh = (uint)(((array[i++] & 0xFF) << 24) | ((array[i++] & 0xFF) << 16) | ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF));
                            long retry = (uint)(((array[i++] & 0xFF) << 24) | ((array[i++] & 0xFF) << 16) | ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF));
                            long expire = (uint)(((array[i++] & 0xFF) << 24) | ((array[i++] & 0xFF) << 16) | ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF));
                            long minimum = (uint)(((array[i++] & 0xFF) << 24) | ((array[i++] & 0xFF) << 16) | ((array[i++] & 0xFF) << 8) | (array[i++] & 0xFF));
                            value = string.Concat(new string[11]
                            {
                                value,
                                ResourceStrings.DecodeText("", 1154365867),
                                serial.ToString(),
                                ResourceStrings.DecodeText("", 136379994),
                                refresh.ToString(),
                                ResourceStrings.DecodeText("", 807238947),
                                retry.ToString(),
                                ResourceStrings.DecodeText("", 73513092),
                                expire.ToString(),
                                ResourceStrings.DecodeText("", 1412758495),
                                minimum.ToString()
                            });
                            break;
                        }
                    // Any other type keeps its raw data as ASCII text, and bytes above 127 become
                    // '?'.
                    default:
                        {
                            if (!HasBytes(array, i, dataLength))
                            {
                                return;
                            }
                            value = Encoding.ASCII.GetString(array, i, dataLength);
                            i += dataLength;
                            break;
                        }
                }
                // Priority stays -1 for every type except 15.
                CacheSettings resource = new CacheSettings();
                resource.Name = name;
                resource.Data = value;
                resource.Priority = preference;
                resource.Ttl = ttl.ToString();
                resource.Type = recordType.ToString();
                query.DecodedRecords.Add(resource);
            }
        }

        /// <summary>
        /// Written as offset &lt;= Length - count so that a large count cannot overflow. For a
        /// 20-byte buffer, offset 16 with count 4 passes, and offset 17 fails.
        /// </summary>
        private static bool HasBytes(byte[] data, int offset, int count)
        {
            return offset >= 0 && count >= 0 && offset <= data.Length - count;
        }

        /// <summary>
        /// Any failure while binding stops the remaining listeners from being set up and is only
        /// logged; listeners already started keep running.
        /// </summary>
        public void StartListening()
        {
            try
            {
                workerThread = new Thread(new ThreadStart(StartWorker));
                workerThread.Start();
                if (ContinuousMode)
                {
                    retryThread = new Thread(new ThreadStart(RunRetryLoop));
                    retryThread.Start();
                }
                IPHostEntry hostByName = Dns.GetHostByName(Dns.GetHostName());
                IPAddress[] addressList = hostByName.AddressList;
                // ALL binds each forwarder entry, which may be more than this host's addresses
                int listenerCount = Math.Max(addressList.Length, forwarderList.Split(',').Length);
                // The arrays are sized to the larger of the host address count and the forwarder
                // entry count, so either loop below fits.
                ListenAddresses = new string[listenerCount];
                UdpSockets = new Socket[listenerCount];
                listenerThreads = new Thread[listenerCount];
                TcpListeners = new Socket[listenerCount];
                tcpThreads = new Thread[listenerCount];
                // With ALL, each non-empty comma-separated forwarderList entry gets a UDP socket
                // and a TCP listener on port 53; defaultServer stands in when the list is empty.
                // Sockets fill consecutive slots through listenerIndex.
                if (bindAddress == "ALL")
                {
                    if (forwarderList == "")
                    {
                        forwarderList = defaultServer;
                    }
                    listenerIndex = 0;
                    string[] array = forwarderList.Split(',');
                    foreach (string text in array)
                    {
                        if (text.Length > 0)
                        {
                            ListenAddresses[listenerIndex] = text;
                            IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(text), 53);
                            UdpSockets[listenerIndex] = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                            UdpSockets[listenerIndex].Bind(localEP);
                            listenerThreads[listenerIndex] = new Thread(new ThreadStart(ServeUdpQueries));
                            listenerThreads[listenerIndex].Start();
                            IPEndPoint tcpEP = new IPEndPoint(IPAddress.Parse(text), 53);
                            TcpListeners[listenerIndex] = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            TcpListeners[listenerIndex].Bind(tcpEP);
                            // Allows a backlog of 20 pending TCP connections.
                            TcpListeners[listenerIndex].Listen(20);
                            tcpThreads[listenerIndex] = new Thread(new ThreadStart(ServeTcpQueries));
                            tcpThreads[listenerIndex].Start();
                            // Pauses 100 ms after starting each listener's threads, before
                            // listenerIndex moves on.
                            Thread.Sleep(TimeSpan.FromMilliseconds(100.0));
                            listenerIndex++;
                        }
                    }
                }
                else
                {
                    listenerIndex = 0;
                    // Otherwise binds this host's own addresses, or only the one equal to
                    // defaultServer when that is set. Slots keep the host address position, so
                    // skipped positions stay null and listenerIndex ends at the last bound slot.
                    for (int i = 0; i < addressList.Length; i++)
                    {
                        if (defaultServer != "" && addressList[i].ToString() != defaultServer)
                        {
                            continue;
                        }
                        listenerIndex = i;
                        ListenAddresses[i] = addressList[i].ToString();
                        IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(addressList[i].ToString()), 53);
                        UdpSockets[i] = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        UdpSockets[i].Bind(localEP);
                        listenerThreads[i] = new Thread(new ThreadStart(ServeUdpQueries));
                        listenerThreads[i].Start();
                        IPEndPoint tcpEP = new IPEndPoint(IPAddress.Parse(addressList[i].ToString()), 53);
                        TcpListeners[i] = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        TcpListeners[i].Bind(tcpEP);
                        TcpListeners[i].Listen(20);
                        tcpThreads[i] = new Thread(new ThreadStart(ServeTcpQueries));
                        tcpThreads[i].Start();
                        Thread.Sleep(TimeSpan.FromMilliseconds(100.0));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteToLogFile("WinMyDNS :  [WMDNSStart]: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns at once unless ContinuousMode is on and recordLimit is at least 29000; otherwise
        /// it never returns.
        /// </summary>
        public void RunRetryLoop()
        {
            if (!ContinuousMode)
            {
                logger.WriteToLogFile("TCP-listener started...");
                return;
            }
            if (recordLimit < 29000)
            {
                logger.WriteToLogFile(ResourceStrings.DecodeText("", 1041640065));
                return;
            }
            int timeout = 3000;
            try
            {
                // serverName is read as seconds and turned into milliseconds, so 5 gives 5000. A
                // non-numeric value falls back to 3000 ms.
                timeout = Convert.ToInt32(serverName) * 1000;
            }
            catch
            {
                timeout = 3000;
            }
            // In this mode the thread only sleeps IntervalSeconds and calls ReloadAddresses,
            // forever, and never reaches the probing below.
            if (bindAddress2 == ResourceStrings.DecodeText("", 528768671))
            {
                while (true)
                {
                    int seconds = Convert.ToInt32(IntervalSeconds);
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    ReloadAddresses();
                }
            }
            RefreshHostData();
            int rounds = 0;
            while (true)
            {
                try
                {
                    // endPoints and hostNames are parallel lists read by the same index, so they
                    // must stay the same length and order.
                    for (int i = 0; i < endPoints.Count; i++)
                    {
                        IPEndPoint ipEndPoint = (IPEndPoint)endPoints[i];
                        string text = (string)hostNames[i];
                        try
                        {
                            // TcpConnector.ConnectTcpClient gets the timeout in milliseconds. A
                            // failure or timeout lands in the catch and marks the host offline.
                            TcpClient tcpClient = TcpConnector.ConnectTcpClient(ipEndPoint, timeout);
                            logger.WriteToLogFile(string.Concat(new string[5]
                            {
                                "TCP-connection OK [",
                                text,
                                ResourceStrings.DecodeText("", 1000972343),
                                ipEndPoint.Address.ToString(),
                                ":53]"
                            }));
                            // addresses holds the host names currently considered offline. Each
                            // probe is logged, but WriteLog records only the transitions between
                            // up and down.
                            if (addresses.IndexOf(text) > -1)
                            {
                                addresses.Remove(text);
                                WriteLog(text, "internet_alive");
                            }
                            try
                            {
                                // The stream and the client are closed separately, each ignoring
                                // its own errors, so a close failure is never counted as an
                                // unreachable host.
                                tcpClient.GetStream().Close();
                            }
                            catch
                            {
                            }
                            try
                            {
                                tcpClient.Close();
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception)
                        {
                            logger.WriteToLogFile(string.Concat(new string[5]
                            {
                                "TCP-connection Failed [",
                                text,
                                ResourceStrings.DecodeText("", 145233745),
                                ipEndPoint.Address.ToString(),
                                ":53]"
                            }));
                            if (addresses.IndexOf(text) < 0)
                            {
                                addresses.Add(text);
                                WriteLog(text, "internet_offline");
                            }
                        }
                    }
                }
                catch
                {
                }
                // Probing rounds are five seconds apart, and host data is refreshed every second
                // round, so changes to the endpoint lists take effect after about 10 seconds plus
                // probe time.
                Thread.Sleep(TimeSpan.FromSeconds(5.0));
                rounds++;
                if (rounds == 2)
                {
                    RefreshHostData();
                    rounds = 0;
                }
            }
        }

        /// <summary>
        /// Uses the same probe cycle as RunRetryLoop, with three differences: it connects with a
        /// plain socket and no timeout of its own, it keys the addresses list by IP text instead of
        /// host name, and it refreshes host data every 20 rounds. Never returns.
        /// </summary>
        public void RunMonitorLoop()
        {
            RefreshHostData();
            int rounds = 0;
            while (true)
            {
                try
                {
                    for (int j = 0; j < endPoints.Count; j++)
                    {
                        IPEndPoint localEP = (IPEndPoint)endPoints[j];
                        try
                        {
                            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                            {
                                IPEndPoint remoteEP = localEP;
                                // Connect blocks until it succeeds or the connection attempt
                                // fails. The socket is closed at once, since only reachability is
                                // tested.
                                socket.Connect(remoteEP);
                                socket.Close();
                            }
                            logger.WriteToLogFile("TCP-connection OK [" + localEP.Address.ToString() + ":53]");
                            if (addresses.IndexOf(localEP.Address.ToString()) > -1)
                            {
                                addresses.Remove(localEP.Address.ToString());
                                WriteLog(localEP.Address.ToString(), "internet_alive");
                            }
                        }
                        catch
                        {
                            logger.WriteToLogFile("TCP-connection Failed [" + localEP.Address.ToString() + ":53]");
                            if (addresses.IndexOf(localEP.Address.ToString()) < 0)
                            {
                                addresses.Add(localEP.Address.ToString());
                                WriteLog(localEP.Address.ToString(), "internet_offline");
                            }
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(TimeSpan.FromSeconds(5.0));
                rounds++;
                if (rounds == 20)
                {
                    RefreshHostData();
                    rounds = 0;
                }
            }
        }

        /// <summary>
        /// Builds one line from constant text, the message and the content and writes it to the log
        /// file; whichever ServerMode branch runs, the same line is written. Returns false only if
        /// an exception occurs.
        /// </summary>
        public bool WriteLog(string strContent, string strMessage)
        {
            try
            {
                string[] array = new string[5]
                {
                    ResourceStrings.DecodeText("", 1496643075),
                    strMessage,
                    ResourceStrings.DecodeText("", 1959732052),
                    strContent,
                    ResourceStrings.DecodeText("", 236437346)
                };
                string strLogtext = string.Concat(array);
                if (ServerMode == ResourceStrings.DecodeText("", 1981446048))
                {
                    logger.WriteToLogFile(strLogtext);
                }
                else if (ServerMode == ResourceStrings.DecodeText("", 1352434863))
                {
                    logger.WriteToLogFile(strLogtext);
                }
                else
                {
                    logger.WriteToLogFile(strLogtext);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
