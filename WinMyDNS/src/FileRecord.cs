using System.IO;

namespace WinMyDNS
{
    public class FileRecord
    {
        public char[] Payload;
        public RecordHeader Header = null;
        public PacketHeader Details = null;

        public void ReadFrom(BinaryReader br) {
            Header                 = new RecordHeader();
            Header.ReadFrom(br);
            Details                 = new PacketHeader();
            Details.ReadFrom(br);

	        int size = (int) br.BaseStream.Length;
            Payload = br.ReadChars(size-36);
        }
    }
}
