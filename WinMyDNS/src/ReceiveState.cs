using System.Net.Sockets;

namespace WinMyDNS
{
    public class ReceiveState
    {
        public const int BufferSize = 256;
        public Socket Connection = null;
        public byte[] ReceiveBuffer = new byte[BufferSize];
    }
}
