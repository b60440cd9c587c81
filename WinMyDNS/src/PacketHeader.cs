using System;
using System.IO;

namespace WinMyDNS
{
    public class PacketHeader
    {
        private byte labelType;
        private byte flags;
        private UInt16 queryType;
        private UInt16 questionCount;
        private UInt16 answerLength;
        private UInt64 answerName;
        private Int32 answerAddress;

        // Label type
        public byte LabelType { get { return labelType; } set { labelType = value; } }

        // Flags
        public byte Flags { get { return flags; } set { flags = value; } }

        // Query Type
        public UInt16 QueryType { get { return queryType; } set { queryType = value; } }

        // Question count
        public UInt16 QuestionCount { get { return questionCount; } set { questionCount = value; } }

        // Answer length
        public UInt16 AnswerLength { get { return answerLength; } set { answerLength = value; } }

        // Answer name
        public UInt64 AnswerName { get { return answerName; } set { answerName = value; } }

        // Answer IP (LSB)
        public Int32 AnswerAddress { get { return answerAddress; } set { answerAddress = value; } }

        // The same fields under their ICMP echo names
        public byte Type { get { return LabelType; } set { LabelType = value; } }
        public byte Code { get { return Flags; } set { Flags = value; } }
        public UInt16 Checksum { get { return QueryType; } set { QueryType = value; } }
        public UInt16 Identifier { get { return QuestionCount; } set { QuestionCount = value; } }
        public UInt16 SequenceNumber { get { return AnswerLength; } set { AnswerLength = value; } }
        public UInt64 Timestamp { get { return AnswerName; } set { AnswerName = value; } }
        public Int32 SessionId { get { return AnswerAddress; } set { AnswerAddress = value; } }

        public void WriteTo(BinaryWriter bw) {

            bw.Write(LabelType);
            bw.Write(Flags);

            bw.Write(QueryType);
            bw.Write(QuestionCount);
            bw.Write(AnswerLength);
            bw.Write((uint)AnswerName);
            bw.Write(AnswerAddress);
        }

        public void ReadFrom(BinaryReader br) {
            LabelType = br.ReadByte();
            Flags = br.ReadByte();

            QueryType = br.ReadUInt16();
            QuestionCount = br.ReadUInt16();

            // 32 bit integers are LE order on AMD64 (as opposed to BE on the TCP/IP)
            AnswerLength = br.ReadUInt16();
            AnswerName = br.ReadUInt32();

            AnswerAddress = br.ReadInt32();
        }

        public uint ComputeChecksum() {
            uint sum = 0;

            // Label types and Question count
            UInt32 tmp = 0;

            tmp = (ushort)(LabelType + (ushort)(Flags << 8));
            tmp += QuestionCount;
            tmp += AnswerLength;
            tmp += (ushort)(AnswerName);
            tmp += (ushort)(AnswerName >> 16);
            tmp += (ushort)AnswerAddress;
            tmp += (ushort)(AnswerAddress >> 16);

            sum = tmp;

            return sum;
        }
    }
}
