/*
 * Builds a packet of a header and one repeated character, then writes both after storing in the
 * header a one's-complement checksum over the header sum and the data words.
 */
using System;
using System.IO;

namespace WinMyDNS 
{
	public class EchoPacket  
	{
		public PacketHeader Header;
		char[] data;

		public void WriteTo(BinaryWriter writer)
		{
			// Runs first so the header is written with the checksum.
			UpdateChecksum();
			Header.WriteTo(writer);
			writer.Write(data); 
		}

		public EchoPacket(int size, char nChar) 
		{
			data = new char[size];
			Header = new PacketHeader();
			for(int x = 0; x < size; x++)
				data[x] = nChar;
		}

		private void UpdateChecksum()
		{
			// Calculate checksum
			
			uint sum = Header.ComputeChecksum();
			
			int i = 0;
				
			while(i < data.Length)
			{
				uint oldsum = sum;
				
				sum = oldsum + (ushort)((data[i]) + (data[i+1] << 8));					
				i = i + 2;
			}	
					
			// Folds the carries above 16 bits back into the low word.
			sum = (sum >> 16) + (sum & 0xFFFF);
			
			sum += sum >> 16;
			short checksum = (short)~sum;
			Header.Checksum = (UInt16)checksum;
		}
	}
}
