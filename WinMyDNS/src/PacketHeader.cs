using System;
using System.IO;

namespace WinMyDNS
{
    public class PacketHeader
    {
        private byte type;
        private byte code;
        private UInt16 checksum;
        private UInt16 identifier;
        private UInt16 sequenceNumber;
        private UInt64 timestamp;
        private Int32 sessionId;

        // Type (8: echo request, 0: echo reply)
        public byte Type { get { return type; } set { type = value; } }

        // Code
        public byte Code { get { return code; } set { code = value; } }

        // Checksum
        public UInt16 Checksum { get { return checksum; } set { checksum = value; } }

        // Identifier
        public UInt16 Identifier { get { return identifier; } set { identifier = value; } }

        // Sequence number
        public UInt16 SequenceNumber { get { return sequenceNumber; } set { sequenceNumber = value; } }

        // Timestamp (the low 32 bits go out)
        public UInt64 Timestamp { get { return timestamp; } set { timestamp = value; } }

        // Session id
        public Int32 SessionId { get { return sessionId; } set { sessionId = value; } }

        public void WriteTo(BinaryWriter bw) {

            bw.Write(Type);
            bw.Write(Code);

            bw.Write(Checksum);
            bw.Write(Identifier);
            bw.Write(SequenceNumber);
            bw.Write((uint)Timestamp);
            bw.Write(SessionId);
        }

        public void ReadFrom(BinaryReader br) {
            Type = br.ReadByte();
            Code = br.ReadByte();

            Checksum = br.ReadUInt16();
            Identifier = br.ReadUInt16();

            // 32 bit integers are LE order on AMD64 (as opposed to BE on the TCP/IP)
            SequenceNumber = br.ReadUInt16();
            Timestamp = br.ReadUInt32();

            SessionId = br.ReadInt32();
        }

        public uint ComputeChecksum() {
            uint sum = 0;

            // Type, code and identifier
            UInt32 tmp = 0;

            tmp = (ushort)(Type + (ushort)(Code << 8));
            tmp += Identifier;
            tmp += SequenceNumber;
            tmp += (ushort)(Timestamp);
            tmp += (ushort)(Timestamp >> 16);
            tmp += (ushort)SessionId;
            tmp += (ushort)(SessionId >> 16);

            sum = tmp;

            return sum;
        }
    }
}
