using System;
using System.IO;

namespace WinMyDNS
{
    public class RecordHeader
    {
        private byte versionAndHeaderLength;
        private byte typeOfService;
        private Int16 totalLength;
        private Int16 identification;
        private Int16 fragmentOffset;
        private byte timeToLive;
        private byte protocol;
        private UInt16 checksum;
        private UInt64 sourceAddress;
        private UInt64 destinationAddress;

        // Version and header length
        public byte VersionAndHeaderLength { get { return versionAndHeaderLength; } set { versionAndHeaderLength = value; } }

        // Type of service and total length
        public byte TypeOfService { get { return typeOfService; } set { typeOfService = value; } }
        public Int16 TotalLength { get { return totalLength; } set { totalLength = value; } }

        // Identification
        public Int16 Identification { get { return identification; } set { identification = value; } }

        // Flags and fragment offset
        public Int16 FragmentOffset { get { return fragmentOffset; } set { fragmentOffset = value; } }

        // Time to live
        public byte TimeToLive { get { return timeToLive; } set { timeToLive = value; } }

        // Protocol
        public byte Protocol { get { return protocol; } set { protocol = value; } }

        // Header checksum
        public UInt16 Checksum { get { return checksum; } set { checksum = value; } }

        // Source address
        public UInt64 SourceAddress { get { return sourceAddress; } set { sourceAddress = value; } }

        // Destination address
        public UInt64 DestinationAddress { get { return destinationAddress; } set { destinationAddress = value; } }

        public static string FormatAddress(ulong ip)
        {
            byte first_byte = (byte)ip;
            byte second_byte = (byte)(ip >> 8);
            byte third_byte = (byte)(ip >> 16);
            byte fourth_byte = (byte)(ip >> 24);
            return String.Format("{0}.{1}.{2}.{3} ", first_byte, second_byte, third_byte, fourth_byte);
        }

        public void WriteTo(BinaryWriter bw) {

            bw.Write(VersionAndHeaderLength);
    
            // type of service and total length are separate fields
            bw.Write(TypeOfService);
            bw.Write(TotalLength);

            bw.Write(Identification);
            bw.Write(FragmentOffset);
            bw.Write(TimeToLive);
            bw.Write(Protocol);

            bw.Write(Checksum);

            bw.Write((uint)SourceAddress);

            bw.Write((uint)DestinationAddress);
          }

        public void ReadFrom(BinaryReader br) {
            VersionAndHeaderLength = br.ReadByte();

            // type of service and total length are separate fields
            TypeOfService = br.ReadByte();
            TotalLength   = br.ReadInt16();

            Identification  = br.ReadInt16();
            FragmentOffset = br.ReadInt16();
            TimeToLive           = br.ReadByte();
            Protocol           = br.ReadByte();

            Checksum = br.ReadUInt16();

            // 32 bit integers are LE order on AMD64 (as opposed to BE on the TCP/IP)
            SourceAddress = br.ReadUInt32();

            DestinationAddress = br.ReadUInt32();
        }
    }
}
