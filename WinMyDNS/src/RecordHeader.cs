using System;
using System.IO;

namespace WinMyDNS
{
    public class RecordHeader
    {
        private byte id;
        private byte flags;
        private Int16 extendedFlags;
        private Int16 questionCount;
        private Int16 answerCount;
        private byte authorityCount;
        private byte additionalCount;
        private UInt16 queryType;
        private UInt64 ttl;
        private UInt64 dataLength;

        // ID
        public byte Id { get { return id; } set { id = value; } }

        // Flags
        public byte Flags { get { return flags; } set { flags = value; } }
        public Int16 ExtendedFlags { get { return extendedFlags; } set { extendedFlags = value; } }

        // Question count.
        public Int16 QuestionCount { get { return questionCount; } set { questionCount = value; } }

        // Answer count
        public Int16 AnswerCount { get { return answerCount; } set { answerCount = value; } }

        // Authoritative record count
        public byte AuthorityCount { get { return authorityCount; } set { authorityCount = value; } }

        // Additional record count
        public byte AdditionalCount { get { return additionalCount; } set { additionalCount = value; } }

        // Query Type
        public UInt16 QueryType { get { return queryType; } set { queryType = value; } }

        // TTL
        public UInt64 Ttl { get { return ttl; } set { ttl = value; } }

        // Data length
        public UInt64 DataLength { get { return dataLength; } set { dataLength = value; } }

        // The same fields under their IP header names
        public UInt64 SourceAddress { get { return Ttl; } set { Ttl = value; } }
        public UInt64 DestinationAddress { get { return DataLength; } set { DataLength = value; } }

        public static string FormatAddress(ulong ip)
        {
            byte first_byte = (byte)ip;
            byte second_byte = (byte)(ip >> 8);
            byte third_byte = (byte)(ip >> 16);
            byte fourth_byte = (byte)(ip >> 24);
            return String.Format("{0}.{1}.{2}.{3} ", first_byte, second_byte, third_byte, fourth_byte);
        }

        public void WriteTo(BinaryWriter bw) {

            bw.Write(Id);
    
            // flags are 2 separate fields, so just work it this way
            bw.Write(Flags);
            bw.Write(ExtendedFlags);

            bw.Write(QuestionCount);
            bw.Write(AnswerCount);
            bw.Write(AuthorityCount);
            bw.Write(AdditionalCount);

            bw.Write((ushort)QueryType);

            bw.Write((uint)Ttl);

            bw.Write((uint)DataLength);
          }

        public void ReadFrom(BinaryReader br) {
            Id = br.ReadByte();

            byte b1 = br.ReadByte()   ;

            // flags are 2 separate fields, so just work it this way
            Flags = b1;
            ExtendedFlags   = br.ReadInt16();

            QuestionCount  = br.ReadInt16();
            AnswerCount = br.ReadInt16();
            AuthorityCount           = br.ReadByte();
            AdditionalCount           = br.ReadByte();

            QueryType = br.ReadUInt16();

            // 32 bit integers are LE order on AMD64 (as opposed to BE on the TCP/IP)
            Ttl = br.ReadUInt32();

            DataLength = br.ReadUInt32();
        }
    }
}
