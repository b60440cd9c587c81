/*
 * Sends ICMP echo requests over an IPv4 raw socket and recognises the matching echo reply, either
 * by polling the socket or through an asynchronous receive that the caller waits on. SendPing
 * stores the identifier and session value. BuildPacket writes them into the request, and
 * ParseMessage later compares replies against them, so SendPing must run before Receive or
 * StartReceiving. StartReceiving and OnReceiveCompleted share receivedEvent. The callback sets it
 * only for a matching reply and otherwise re-arms the receive, while the caller blocks on it.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;

namespace WinMyDNS 
{
	public class IcmpClient 
	{
		/// <summary>
		/// Identifier and session of the last SendPing; a reply is accepted only when both equal
		/// these values.
		/// </summary>
		int identifier;
		private uint sessionId;
		private UInt32 sequence;
		/// <summary>
		/// Local time when the last request was built; parsing subtracts it from the arrival time
		/// to get the round trip.
		/// </summary>
		private DateTime sentTime;
		private Socket socket = null;
		private ManualResetEvent receivedEvent = null;

		public IcmpClient()
		{
			sequence = 0;
			receivedEvent = new ManualResetEvent( false );
			socket = new
				Socket (AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
		}

		public bool SendPing (string address, int identifier, uint sessionId)
		{
			try 
			{
				// Stored before the packet is built, because BuildPacket reads both fields instead
				// of taking parameters.
				this.identifier = identifier;
				this.sessionId = sessionId;
				byte[] packet = BuildPacket();
				IPEndPoint endPoint = 
					new IPEndPoint (IPAddress.Parse (address), 0);
				socket.SendTo (packet, endPoint);
			}
			catch (Exception) 
			{
				return false;
			}
			
			return true;
		}

		private byte[] BuildPacket()
		{
			EchoPacket packet;
			// Incremented before the wrap check, so the sequence stays in 1..1000: after 1000 the
			// next call gives 1001, which resets to 1.
			this.sequence = this.sequence + 1;
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = 
				new BinaryWriter (stream);
				
			while(true) 
			{
				if (this.sequence > 1000) this.sequence = 1;
				packet = new EchoPacket(8, 'E');
				// Type 8 with code 0 is an echo request; the reply checks look for type 0.
				packet.Header.Type = 8;
				packet.Header.Code = 0;
				packet.Header.SequenceNumber = (UInt16)this.sequence;
				// Tick count of local time; ParseMessage turns it back into a DateTime with new
				// DateTime(long).
				packet.Header.Timestamp = (ulong)System.DateTime.Now.Ticks;
				packet.Header.Identifier = (UInt16)this.identifier;
				packet.Header.SessionId = (int)(this.sessionId);
				this.sentTime = System.DateTime.Now;
				packet.WriteTo (writer);
				byte[] bytes = stream.ToArray();
				stream.Close();
				return bytes;
			}
		}

		private static uint BytesAvailable (Socket socket)
		{
			// Both buffers are four bytes, the size of the count that the DataToRead control call
			// writes into output.
			byte[] input = BitConverter.GetBytes (0);
			byte[] output = BitConverter.GetBytes (0);
			socket.IOControl (IOControlCode.DataToRead, input, output);
			uint count = BitConverter.ToUInt32 (output, 0);
			return count;
		}

		public bool Receive()
		{
			// Polls instead of blocking: if nothing is queued it returns false at once, otherwise
			// it reads exactly the queued byte count and parses it.
			uint nBytes = BytesAvailable (this.socket);
			if (nBytes <= 0) 
			{
			 return false;
			}
			try 
			{
				byte[] buffer = new byte[nBytes];
				socket.Receive(buffer);
				return ParseMessage(buffer, (int) nBytes);
			}
			catch (Exception) 
			{
				return false;
			}
		}

		public bool VerifyPacket (byte[] packet, int length) 
		{
		 // 36 bytes covers a 20-byte IPv4 header plus the ICMP fields up to the end of the session
		 // value at offsets 32 to 35.
		 if (length < 36)
		 {
		  return false;
		 }

		 // Offsets assume a 20-byte IPv4 header: 8 is the TTL, 12 to 15 the source and 16 to 19
		 // the destination, and ICMP starts at 20.
		 int ttl = (int) (packet[8]);
		 string source = "" + packet[12] + "." + packet[13] + "." + packet[14] + "." + packet[15];
		 string destination = "" + packet[16] + "." + packet[17] + "." + packet[18] + "." + packet[19];
		 // ICMP type 0 is an echo reply; anything else is rejected, including the echo requests
		 // that a raw socket also sees.
		 if (packet[20] != 0)
		 {
		  return false;
		 }
		 // Read low byte first: 0x34 at offset 24 and 0x12 at offset 25 give 0x1234.
		 int replyIdentifier = packet[24] + (packet[25] << 8);
		 if (replyIdentifier != identifier)
		 {
		  return false;
		 }
		 int sequenceNumber = packet[26] + (packet[27] << 8);
		 int replySession = packet[32] + (packet[33] << 8) + (packet[34] << 16) + (packet[35] << 24);
		 if ( (UInt32)replySession != sessionId ) 
		 {
		  return false;
		 }
		 int dataLength = length - 36;
		 DateTime now = System.DateTime.Now;
		 TimeSpan roundTrip = now - this.sentTime;
		 return true;
		}

		public bool ParseMessage (byte[] buffer, int length) 
		{
		 if (length >= 36)
		 {
		  MemoryStream stream = new System.IO.MemoryStream(buffer, 0, length, false);
		  BinaryReader reader = new System.IO.BinaryReader(stream);
		  FileRecord record = 
			new FileRecord();
		  record.ReadFrom(reader);
		  stream.Close();
		  string source = RecordHeader.FormatAddress(record.Header.SourceAddress);
		  string destination = RecordHeader.FormatAddress(record.Header.DestinationAddress);
		  byte type = record.Details.Type;
		  int replyIdentifier;

		  replyIdentifier = record.Details.Identifier;
		  while(true) 
		  {
		   int sequenceNumber = record.Details.SequenceNumber;
		   int dataLength = length - 36;
		   DateTime sent = new DateTime((long) (record.Details.Timestamp));
		   uint replySession = (uint) (record.Details.SessionId);
		   DateTime now = System.DateTime.Now;

		   TimeSpan roundTrip = now - sentTime; 
		   // Accepted only as an echo reply (type 0) whose identifier and session both equal the
		   // values stored by the last SendPing.
		   if ((type == 0) && (replyIdentifier == identifier))
		   {
		    if (sessionId == replySession)
		    {
		     return true;
		    }
		   }
		   break;
		  }
		 }
		 return false;
		}

		public bool StartReceiving()
		{
			try 
			{
				// Reset first, so a Set left over from an earlier reply cannot satisfy this wait.
				this.receivedEvent.Reset();
				ReceiveState state = new ReceiveState();
				state.Connection = this.socket;
				IPEndPoint anyEndPoint = 
					new IPEndPoint (IPAddress.Any, 0);
				EndPoint remote = anyEndPoint;
				// The receive accepts ICMP from any source; OnReceiveCompleted does the filtering
				// through ParseMessage.
				this.socket.BeginReceiveFrom (state.ReceiveBuffer, 0, ReceiveState.BufferSize, SocketFlags.None, ref remote, new AsyncCallback (this.OnReceiveCompleted), state);
				// a host that never answers: give up after three seconds, as the service's TCP check does
				bool signaled = this.receivedEvent.WaitOne(TimeSpan.FromSeconds(3));
				if (!signaled)
					return false;
			} 
			catch (Exception) 
			{
				return false;
			}
			return true;
		}

		public void OnReceiveCompleted (IAsyncResult result)
		{
			try 
			{
				ReceiveState state = (ReceiveState) result.AsyncState;
				Socket connection = state.Connection;
				IPEndPoint anyEndPoint = 
					new IPEndPoint (IPAddress.Any, 0);
				EndPoint remote = 
					anyEndPoint;
				// Any failure here, such as the socket having been closed by Close, is swallowed
				// by the catch. The receive chain then stops, and StartReceiving ends by its
				// timeout.
				int received = connection.EndReceiveFrom (result, ref remote);
				// Non-matching ICMP traffic re-arms the receive with the same state, so only a
				// matching reply wakes the waiting caller.
				if(ParseMessage(state.ReceiveBuffer, received))
				{
					this.receivedEvent.Set();
				}
				else
				{
					connection.BeginReceiveFrom (state.ReceiveBuffer, 0, ReceiveState.BufferSize, SocketFlags.None, ref remote, new AsyncCallback (this.OnReceiveCompleted), state);
				}
			} 
			catch 
			{
			}
		}

		public void Close()
		{
			this.socket.Close();
		}
	}
}
