using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace EtherHoundServer
{
    /// <summary>
    /// Sensor discovery. One query datagram goes to the registry value DiscoveryAddress (the
    /// broadcast address by default) on DISCOVERY_PORT; each sensor answers with its MAC as text,
    /// and the answer's source address is its IP.
    /// </summary>
    public class UDP
    {
        public const int DISCOVERY_PORT = 10000;
        public const string QUERY = "DISCOVER";
        public const int LISTEN_MS = 1000;

        private Dictionary<string, string> MacList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void LoadMacList()
        {
            MacList.Clear();
            string address = Evrafen.Registry.Restore.Read("DiscoveryAddress", "255.255.255.255");
            using (UdpClient udp = new UdpClient(0))
            {
                udp.EnableBroadcast = true;
                byte[] query = System.Text.Encoding.ASCII.GetBytes(QUERY);
                udp.Send(query, query.Length, new IPEndPoint(IPAddress.Parse(address), DISCOVERY_PORT));

                DateTime end = DateTime.Now.AddMilliseconds(LISTEN_MS);
                while (DateTime.Now < end)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        byte[] answer = udp.Receive(ref from);
                        MacList[System.Text.Encoding.ASCII.GetString(answer).Trim()] = from.Address.ToString();
                    }
                    catch (SocketException)
                    {
                        // The time is up, or nothing listens at that address.
                    }
                }
            }
        }

        /// <summary>
        /// True and ip set where that MAC answered (case ignored); else false with ip untouched.
        /// </summary>
        public bool RetrieveIP(string mac, ref string ip)
        {
            string found;
            if (!MacList.TryGetValue(mac, out found))
                return false;
            ip = found;
            return true;
        }
    }
}
