/*
 * Handles one DNS request per call over UDP or TCP. ProcessQuery fills a reset ClientQuery and
 * parses it, then either lets ProcessQuestions answer or, for a rejected request, sends
 * BuildReply's error reply straight away. BuildReply writes the header and question, the records
 * in query.Answers and an SOA for each entry of query.Authority, then patches the counts in the
 * header. Small helpers check whether a record is enabled, load the starting serial and count zone
 * files.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;

namespace WinMyDNS {

    public partial class DnsSyncService : System.ServiceProcess.ServiceBase {

        /// <summary>
        /// Takes one request from UdpSockets[index] (or, for TCP, one connection from TcpListeners[index] and its
        /// two-byte length), then answers it.
        /// </summary>
        public void ProcessQuery(int index, ClientQuery query, IPEndPoint endpoint)
        {
            // Resetting first makes the query's state depend only on this request.
            query.Reset();
            query.SocketIndex = index;

            if (query.IsTcp)
            {
                query.TcpSocket = TcpListeners[index].Accept();
                query.RemoteEndPoint = (IPEndPoint)query.TcpSocket.RemoteEndPoint;
                BinaryReader reader = new BinaryReader(new NetworkStream(query.TcpSocket));
                byte[] prefix = reader.ReadBytes(2);
                // A TCP message starts with a big-endian two-byte length; for example, 0x00 0x1D
                // gives 29. The read is capped at the size of the Request buffer, but
                // RequestLength keeps the announced value, so ParseMessage still refuses anything
                // over 512.
                query.RequestLength = (prefix[0] << 8) | prefix[1];
                byte[] message = reader.ReadBytes(Math.Min(query.RequestLength, query.Request.Length));
                Array.Copy(message, query.Request, message.Length);
            }
            else
            {
                EndPoint remote = endpoint;
                // ReceiveFrom fills Request and reports the sender, which is kept in
                // RemoteEndPoint.
                query.RequestLength = UdpSockets[index].ReceiveFrom(query.Request, ref remote);
                query.RemoteEndPoint = (IPEndPoint)remote;
            }
            ReceivedQueryCount++;

            ParseMessage(query);
            if (query.State == QueryState.Ok)
            {
                ProcessQuestions(query);
            }
            else
            {
                // A FormatError or Refused state is answered directly with its RCODE and no
                // lookup.
                BuildReply(query);
                SendPacket(query);
            }
        }

        /// <summary>
        /// Builds the reply: QR and AA set, the request's RD kept, RCODE from the state, then the question,
        /// the answers and the zone's SOA as authority.
        /// </summary>
        public void BuildReply(ClientQuery query)
        {
            // NameError and NotFound both map to RCODE 3, FormatError to 1 and Refused to 5; every
            // other state gives 0.
            int rcode = 0;
            if (query.State == QueryState.FormatError) rcode = 1;
            if (query.State == QueryState.NameError || query.State == QueryState.NotFound) rcode = 3;
            if (query.State == QueryState.Refused) rcode = 5;
            // 0x8400 sets QR and AA, and only RD (0x0100) is copied from the request. For example,
            // request flags 0x0100 with Refused give 0x8505.
            query.Flags = 0x8400 | (query.Flags & 0x0100) | rcode;
            // Clears the written-name tables so that nothing left from an earlier reply is carried
            // into this one.
            query.WrittenNames.Clear();
            query.WrittenOffsets.Clear();
            WriteHeaderAndQuestion(query, query.Question.Name, query.Question.Type);
            if (query.Question.Name == "")
            {
                // Nothing was asked: the header goes back alone.
                query.ReplyLength = 12;
                // Byte 5 is the low byte of the question count, which drops the count to 0.
                query.Reply[5] = 0;
            }

            foreach (CacheSettings record in query.Answers)
            {
                int type = Convert.ToInt32(record.Type);
                long ttl;
                // A TTL that does not parse leaves ttl at 0.
                long.TryParse(record.Ttl, out ttl);
                WriteResourceRecord(query, record.Name, type, query.QueryClass, ttl);
                switch (type)
                {
                    case 1:
                    case 28:
                        // RDLENGTH is the address size: 4 bytes for IPv4 or 16 for IPv6.
                        byte[] address = IPAddress.Parse(record.Data).GetAddressBytes();
                        WriteUInt16(query, address.Length);
                        foreach (byte part in address)
                            WriteByte(query, part);
                        break;
                    case 2:
                    case 5:
                    case 12:
                        // RDLENGTH comes from GetEncodedNameLength before WriteName runs, so the
                        // two must agree on how many bytes the name takes.
                        WriteUInt16(query, GetEncodedNameLength(query, record.Data));
                        WriteName(query, record.Data);
                        break;
                    case 15:
                        // MX data is a two-byte preference followed by the name; SRV adds
                        // priority, weight and port, for 6 bytes.
                        WriteUInt16(query, 2 + GetEncodedNameLength(query, record.Data));
                        WriteUInt16(query, record.Priority);
                        WriteName(query, record.Data);
                        break;
                    case 33:
                        WriteUInt16(query, 6 + GetEncodedNameLength(query, record.Data));
                        WriteUInt16(query, record.Priority);
                        WriteUInt16(query, record.Weight);
                        WriteUInt16(query, record.Port);
                        WriteName(query, record.Data);
                        break;
                    default:
                        // Any other type is sent as one character-string: a length byte plus the
                        // ASCII text.
                        WriteUInt16(query, 1 + System.Text.Encoding.ASCII.GetByteCount(record.Data));
                        WriteCharacterString(query, record.Data);
                        break;
                }
            }

            // Each authority entry is written as an SOA record. Its RDLENGTH is the two names plus
            // five 32-bit fields (20 bytes), using SerialNumber and the timers of a new
            // TimingConfig.
            foreach (DnsRecord zone in query.Authority)
            {
                TimingConfig timing = new TimingConfig();
                WriteResourceRecord(query, zone.Hostname, 6, query.QueryClass, zone.Ttl);
                WriteUInt16(query, GetEncodedNameLength(query, zone.Domain) + GetEncodedNameLength(query, zone.Owner) + 20);
                WriteName(query, zone.Domain);
                WriteName(query, zone.Owner);
                WriteUInt32(query, SerialNumber);
                WriteUInt32(query, timing.Refresh);
                WriteUInt32(query, timing.Retry);
                WriteUInt32(query, timing.Expire);
                WriteUInt32(query, timing.Minimum);
            }

            // Offsets 6 and 8 hold the answer and authority counts, so the cursor jumps back to
            // write them and then returns to the end; the additional count stays 0.
            int end = query.ReplyLength;
            query.ReplyLength = 6;
            WriteUInt16(query, query.Answers.Count);
            WriteUInt16(query, query.Authority.Count);
            query.ReplyLength = end;
        }

        /// <summary>
        /// Marks when the group's records were loaded.
        /// </summary>
        private void MarkLoaded(RecordGroup group) => group.LastSeen = DateTime.Now;

        /// <summary>
        /// A record is served unless its flag turns it off or the time is outside its from/until dates.
        /// </summary>
        private bool isRecordEnabled(object active, object from, object until)
        {
            // The flag is compared after trimming and upper-casing, so "off" or " n " also disable
            // the record.
            string flag = Convert.ToString(active).Trim().ToUpper();
            if (flag == "N" || flag == "0" || flag == "OFF")
                return false;
            // Convert.ToString gives an empty string for null or DBNull, so a missing date means
            // no bound. A non-empty date that does not parse throws.
            if (Convert.ToString(from) != "" && Convert.ToDateTime(from) > DateTime.Now)
                return false;
            if (Convert.ToString(until) != "" && Convert.ToDateTime(until) < DateTime.Now)
                return false;
            return true;
        }

        /// <summary>
        /// The serial the zones start from: the saved one, else the configured one.
        /// </summary>
        public void LoadSerial() => SerialNumber2 = logger.ReadNumber("Serial", SerialNumber);

        /// <summary>
        /// Counts the zone files that the logger's WriteZoneFile wrote.
        /// </summary>
        public int CountZoneFiles()
        {
            // A missing directory counts as 0 instead of throwing. Only "*.zone" files directly in
            // that directory are counted.
            int count = Directory.Exists(logger.ZoneDirectory) ? Directory.GetFiles(logger.ZoneDirectory, "*.zone").Length : 0;
            logger.WriteToLogFile("Zone files: " + count);
            return count;
        }
    }


}
