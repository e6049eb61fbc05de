// A stand-in for the sensor device, which can't be had here: it plays one or more sensors on this
// machine. Each listens on its own IP at TCP port 10001 and answers discovery queries from that
// IP; it keeps the settings it is sent and answers with information records.
//   SensorStandIn.exe MAC@IP ...    then lines "focus N FREQ VALUE" or "scan N FREQ VALUE"
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evrafen.Connection;
using EtherHoundServer;

namespace SensorStandIn
{
    public class StandInSensor
    {
        public const int PORT = 10001;

        public readonly int Number;
        public readonly string Mac;
        public readonly string Ip;
        public byte Band;
        public byte Attenuation;
        public byte AutoThreshold;
        public ushort AutoDelta;
        public ushort Threshold = 500;
        public byte Output = 1;
        public volatile bool Running;

        TcpListener Listener;
        List<Portal> Links = new List<Portal>();

        public StandInSensor(int number, string mac, string ip)
        {
            Number = number;
            Mac = mac;
            Ip = ip;
        }

        public void Start()
        {
            Listener = new TcpListener(IPAddress.Parse(Ip), PORT);
            Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Listener.Start();
            Running = true;
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
        }

        /// <summary>
        /// Powered off: no more answers to discovery or to connections, and every link closed.
        /// </summary>
        public void Stop()
        {
            Running = false;
            Listener.Stop();
            lock (Links)
            {
                foreach (Portal p in Links)
                    p.Close();
                Links.Clear();
            }
        }

        void Accept()
        {
            try
            {
                while (Running)
                {
                    Portal p = new Portal(new EVRAFENParser(), new TCPIP(Listener.AcceptTcpClient()));
                    p.NewRecord += Port_NewRecord;
                    p.Connect(0);
                    lock (Links)
                        Links.Add(p);
                    Console.WriteLine("sensor " + Number + ": connected");
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        void Port_NewRecord(object sender, RecordEventArgs e)
        {
            byte[] d = e.Data;
            switch (e.ID)
            {
                case Hound.INFORMATION_REQUEST:
                    Console.WriteLine("sensor " + Number + ": information request");
                    break;
                case Hound.SET_BAND:
                    Band = d[0];
                    Console.WriteLine("sensor " + Number + ": set band " + Band);
                    break;
                case Hound.SET_AUTO_THRESHOLD:
                    AutoThreshold = d[0];
                    Console.WriteLine("sensor " + Number + ": set auto threshold " + AutoThreshold);
                    break;
                case Hound.SET_MANUAL_THRESHOLD:
                    Threshold = Hound.Word(d, 0);
                    Console.WriteLine("sensor " + Number + ": set manual threshold " + Threshold);
                    break;
                case Hound.SET_OUTPUT:
                    Output = d[0];
                    Console.WriteLine("sensor " + Number + ": set output " + Output);
                    break;
                default:
                    return;
            }
            byte[] name = System.Text.Encoding.ASCII.GetBytes("Band " + Band);
            byte[] info = new byte[7 + name.Length];
            info[0] = Hound.INFORMATION;
            info[1] = Band;
            info[2] = Attenuation;
            info[3] = AutoThreshold;
            Evrafen.Toolbox.ToBytes(AutoDelta, ref info, 4);
            info[6] = Output;
            Buffer.BlockCopy(name, 0, info, 7, name.Length);
            ((Portal)sender).Write(info, (uint)info.Length);
        }

        public void Focus(ushort frequency, ushort value)
        {
            byte[] b = new byte[8];
            b[0] = Hound.FOCUS;
            Evrafen.Toolbox.ToBytes(Threshold, ref b, 5);
            b[7] = AutoThreshold;
            Reading(b, frequency, value);
        }

        public void Scan(ushort frequency, ushort value)
        {
            Reading(new byte[5] { Hound.SCAN, 0, 0, 0, 0 }, frequency, value);
        }

        /// <summary>
        /// In output mode 0 a reading not above the threshold is not sent.
        /// </summary>
        void Reading(byte[] b, ushort frequency, ushort value)
        {
            if (Output == 0 && value <= Threshold)
                return;
            Evrafen.Toolbox.ToBytes(frequency, ref b, 1);
            Evrafen.Toolbox.ToBytes(value, ref b, 3);
            lock (Links)
            {
                foreach (Portal p in Links)
                    p.Write(b, (uint)b.Length);
            }
        }
    }

    /// <summary>
    /// The sensors of one run, and the discovery answers of those running.
    /// </summary>
    public class StandIn : IDisposable
    {
        public List<StandInSensor> Sensors = new List<StandInSensor>();
        UdpClient Discovery;

        /// <summary>
        /// Each spec is MAC@IP, such as 00-20-4A-00-00-01@127.0.0.2.
        /// </summary>
        public StandIn(params string[] specs)
        {
            foreach (string spec in specs)
            {
                string[] part = spec.Split('@');
                StandInSensor s = new StandInSensor(Sensors.Count, part[0], part[1]);
                s.Start();
                Sensors.Add(s);
            }
            Discovery = new UdpClient(UDP.DISCOVERY_PORT);
            Thread answer = new Thread(Answer);
            answer.IsBackground = true;
            answer.Start();
        }

        void Answer()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    Discovery.Receive(ref from);
                    foreach (StandInSensor s in Sensors)
                    {
                        if (!s.Running)
                            continue;
                        using (UdpClient reply = new UdpClient(new IPEndPoint(IPAddress.Parse(s.Ip), 0)))
                        {
                            byte[] mac = System.Text.Encoding.ASCII.GetBytes(s.Mac);
                            reply.Send(mac, mac.Length, from);
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Disposed.
            }
            catch (SocketException)
            {
                // Disposed.
            }
        }

        public void Dispose()
        {
            Discovery.Close();
            foreach (StandInSensor s in Sensors)
            {
                if (s.Running)
                    s.Stop();
            }
        }

        static void Main(string[] args)
        {
            using (StandIn standIn = new StandIn(args))
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] w = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        StandInSensor s = standIn.Sensors[int.Parse(w[1])];
                        if (w[0] == "focus")
                            s.Focus(ushort.Parse(w[2]), ushort.Parse(w[3]));
                        else if (w[0] == "scan")
                            s.Scan(ushort.Parse(w[2]), ushort.Parse(w[3]));
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("focus N FREQ VALUE or scan N FREQ VALUE");
                    }
                }
            }
        }
    }
}
