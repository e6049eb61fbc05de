/*
 * Wraps one accepted TcpClient in a Portal framed by EVRAFENParser and passes each received record
 * to OnClientRequest with this client's Id, the record id, its data and its length. Replies go out
 * through SendResponse, which puts the id byte in front of the data. Both SendAlert overloads pack
 * a reading low byte first and send it that way. Subscribe to OnClientRequest before Engage,
 * because a record that arrives with no handler is dropped.
 */
using System.Net.Sockets;
using Evrafen.Connection;

namespace EtherHoundServer
{
    /// <summary>
    /// One connected client, framed as the sensor link is. Records arrive on the Portal's receive
    /// thread, and OnClientRequest is raised there.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Client to server; a response goes back under the id of the request it answers.
        /// </summary>
        public enum Request : byte
        {
            LOGOFF = 0x10,
            SENSORLIST = 0x11,
            SETBAND = 0x12,
            SETAUTOTHRESHOLD = 0x13,
            SETMANUALTHRESHOLD = 0x14,
            SETOUTPUT = 0x15
        }

        // Server to client
        public const byte FOCUS_ALERT = 0x20;
        public const byte SCAN_ALERT = 0x21;

        public int Id;
        private Portal Port;

        public event ClientRequestHandler OnClientRequest;

        public Client(TcpClient tc)
        {
            Port = new Portal(new EVRAFENParser(), new TCPIP(tc));
            Port.NewRecord += Port_NewRecord;
        }

        public void Engage()
        {
            Port.Connect(0);
        }

        void Port_NewRecord(object sender, RecordEventArgs e)
        {
            if (OnClientRequest != null)
                OnClientRequest(this, Id, (byte)e.ID, e.Data, e.Length);
        }

        public void SendResponse(byte id, byte[] b)
        {
            // For a 5-byte scan alert the record is 6 bytes, with the id at 0 and the data from 1,
            // which is the shape EVRAFENParser.Format reads.
            byte[] record = new byte[b.Length + 1];
            record[0] = id;
            System.Buffer.BlockCopy(b, 0, record, 1, b.Length);
            Port.Write(record, (uint)record.Length);
        }

        public void SendAlert(FocusData fd)
        {
            // Ten bytes: id, frequency at 1..2, value at 3..4, trigger level at 5..6, then auto
            // level, band and output. A frequency of 0x1234 puts 0x34 at 1 and 0x12 at 2.
            byte[] b = new byte[10];
            b[0] = fd.id;
            Evrafen.Toolbox.ToBytes(fd.frequency, ref b, 1);
            Evrafen.Toolbox.ToBytes(fd.value, ref b, 3);
            Evrafen.Toolbox.ToBytes(fd.trigger_level, ref b, 5);
            b[7] = fd.auto_level;
            b[8] = fd.band;
            b[9] = fd.output;
            SendResponse(FOCUS_ALERT, b);
        }

        public void SendAlert(ScanData sd)
        {
            byte[] b = new byte[5];
            b[0] = sd.id;
            Evrafen.Toolbox.ToBytes(sd.frequency, ref b, 1);
            Evrafen.Toolbox.ToBytes(sd.value, ref b, 3);
            SendResponse(SCAN_ALERT, b);
        }

        public void Disconnect()
        {
            Port.Close();
        }
    }
}
