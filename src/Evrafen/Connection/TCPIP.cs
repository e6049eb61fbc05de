using System.Net.Sockets;

namespace Evrafen.Connection
{
    /// <summary>
    /// A TCP connection, either made by Open to an address and port or handed over already
    /// accepted by a listener.
    /// </summary>
    public class TCPIP : IConnection
    {
        string IP;
        int Port;
        TcpClient Client;

        public TCPIP(string ip, int port)
        {
            IP = ip;
            Port = port;
        }

        public TCPIP(TcpClient tc)
        {
            Client = tc;
        }

        /// <summary>
        /// devnum is unused; an accepted connection has nothing left to open.
        /// </summary>
        public bool Open(uint devnum)
        {
            if (Client == null)
            {
                Client = new TcpClient();
                Client.Connect(IP, Port);
            }
            return Client.Connected;
        }

        public void Close()
        {
            Client.Close();
        }

        /// <summary>
        /// Returns -1 when no byte is waiting, else the count of waiting bytes copied, at most maxlen.
        /// </summary>
        public int Read(ref byte[] buffer, uint maxlen)
        {
            int available = Client.Available;
            if (available == 0)
                return -1;
            return Client.GetStream().Read(buffer, 0, (int)System.Math.Min((uint)available, maxlen));
        }

        public int Write(byte[] buffer, uint length)
        {
            Client.GetStream().Write(buffer, 0, (int)length);
            return (int)length;
        }
    }
}
