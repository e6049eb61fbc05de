using System.Threading;
using System.Collections;
using System;

namespace Evrafen.Connection
{
    public delegate void RecordEventHandler(
        Object sender,
        RecordEventArgs e);

    /// <summary>
    /// Data refers to the caller's array; the array allocated just before is replaced at once.
    /// </summary>
    public class RecordEventArgs : EventArgs
    {
        private byte id;
        private byte[] data;
        private uint length;
        public RecordEventArgs( byte id, byte[] data, uint length)
        {
            this.id = id;
            this.length = length;
            this.data = new byte[length];
            this.data = data;
        }

        public int ID
        {
            get
            {
                return id;
            }
        }
        public uint Length
        {
            get
            {
                return length;
            }
        }
        public byte[] Data
        {
            get
            {
                return data;
            }
        }
    }

    /// <summary>
    /// Connect starts one receive and one send thread. Both loop until ShuttingDown is set.
    /// Outgoing data is framed by the parser and queued.
    /// </summary>
    public class Portal
    {
        /// <summary>
        /// Send and Receive threads.
        /// </summary>
        Thread ReceiveThread;
        Thread SendThread;
        public bool ShuttingDown;

        public String SerialNumber = "";
        
        // I/O Queues
        Queue WriteQ;
        Queue ReadQ;

        /// <summary>
        /// Status variables.
        /// </summary>
        public string StatusString;
        public int bytesTransmitted;
        public int bytesReceived;
        public int PacketsSent;
        public int PacketsReceived;
        public int EndReceived;

        public const int MAX_BUFFER = 8192;
        byte[] blength = new byte[2];
        byte[] data    = new byte[MAX_BUFFER];
        byte[] ddata   = new byte[MAX_BUFFER];
        int length;

        
        public bool Connected;
        IParser Parser;
        IConnection Connection;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Portal(IParser parser, IConnection connection)
        {
            ShuttingDown = false;

            // Init Q's. The write queue is filled by callers and emptied by the send thread.
            WriteQ = Queue.Synchronized(new Queue());
            WriteQ.Clear();

            ReadQ = new Queue();
            ReadQ.Clear();

            Parser = parser;
            
            Connection = connection;
        }

        /// <summary>
        /// Destructor disposes of the port.
        /// </summary>
        ~Portal()
        {
            Close();
        }

        /// <summary>
        /// Shutdown access to port.
        /// </summary>
        public void Close()
        {
            // Set first so both loops end even if the port never connected.
            ShuttingDown = true;
            if (Connected)
            {
                Connected = false;
                Connection.Close();
            }
        }

        /// <summary>
        /// Access the port.
        /// </summary>
        public bool Connect(uint devnum)
        {
            // A second Connect returns true without starting more threads. An exception from Open
            // is reported as false.
            if (!Connected)
            {
                try
                {
                    if (Connection.Open(devnum))
                    {
                        // Threads left from an earlier connection are ended first, so only one
                        // pair runs after a Close or a failed write.
                        if (ReceiveThread != null)
                        {
                            ShuttingDown = true;
                            ReceiveThread.Join();
                            SendThread.Join();
                        }
                        ShuttingDown = false;
                        // Connected is set before the threads start, so their loops work at once.
                        Connected = true;
                        StatusString = "Connected";

                        ReceiveThread = new Thread(new ThreadStart(Receive));
                        ReceiveThread.Start();

                        SendThread = new Thread(new ThreadStart(Send));
                        SendThread.Start();

                        // Reset byte counters.
                        bytesTransmitted = 0;
                        // Only the byte counters reset; the packet counts keep accumulating.
                        bytesReceived = 0;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Receive thread, always on in case port is dumb.
        /// </summary>
        public void
        Receive()
        {
            int r = 0;
            byte[] b = new byte[MAX_BUFFER];
            RecordEventArgs r_args = null;
            bool recordComplete = false;

            Parser.Reset();

            while (!ShuttingDown)
            {
                // Loop until connected.
                if (Connected)
                {
                    // An exception from Read or from a NewRecord handler is swallowed, and the
                    // rest of that buffer is skipped.
                    try
                    {
                        // Read bytes from the connection.
                        r = Connection.Read(ref b, MAX_BUFFER);

                        // If data received, process it.
                        if (r != -1) 
                        {
                            for (int i = 0; i < r; i++)
                            {
                                // Bytes are fed one at a time, so a record may span several reads.
                                // The parser is reset after each complete record, before the next
                                // byte.
                                Parser.Process(b[i]);
                                recordComplete = Parser.RecordComplete();
                                
                                if (recordComplete)
                                {
                                    r_args = new RecordEventArgs(
                                        Parser.RecordID,
                                        Parser.RecordData,
                                        Parser.RecordLength);

                                    // Records completed during shutdown are dropped but still
                                    // reset the parser.
                                    if (!ShuttingDown)
                                    {
                                        this.OnNewRecord(r_args);
                                    }

                                    Parser.Reset();
                                }
                            }
                        }
                        else // r == -1
                        {
                            // No data, so sleep until more data comes in.
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        public void Write(byte[] b, UInt32 length)
        {
            // Format leaves the framed record in RecordOut.
            Parser.Format(b, length);
            WriteQueue(Parser.RecordOut, Parser.RecordOutLength);
        }
        private void WriteQueue(byte[] b, UInt32 len)
        {
            // The copy lets the next Format reuse RecordOut while this packet waits in the queue.
            byte[] c = new byte[len];
            Buffer.BlockCopy(b, 0, c, 0, (int)len);
            WriteQ.Enqueue(c);
        }

        /// <summary>
        /// Send thread, always on in case port is dumb.
        /// </summary>
        public void
        Send()
        {
            // Loop while port not shutting down.
            while (!ShuttingDown)
            {
                // Loop until connected and Q is not empty.
                if (Connected && WriteQ.Count != 0)
                {
                    // Dequeue a packet of bytes to send
                    byte[] b = (byte[]) WriteQ.Dequeue();
                    if (b != null)
                    {
                        length = b.Length;
                        try
                        {
                            // Write data.
                            Connection.Write(b, (UInt32) length);
                        
                            // Keep track of byte counts.
                            bytesTransmitted += length;
                            PacketsSent++;
                        }
                        catch (System.Exception)
                        {
                            // After a failed write the port is marked disconnected. Both loops
                            // then idle, and queued packets wait until Connected is set again.
                            Status.Add("PORTAL", "Disconnected.");
                            Connected = false;
                            Connection.Close();
                        }
                    }
                }
                else
                {
                    // No data to send, so idle.
                    Thread.Sleep(10);
                }
            }
        }
  
        public event RecordEventHandler NewRecord;
        /// <summary>
        /// Raised on the receive thread, so handlers touching controls must marshal to the UI
        /// thread. With no subscriber the record is dropped.
        /// </summary>
        protected virtual void OnNewRecord(RecordEventArgs e)
        {
            // Invokes the delegates. 
            if (NewRecord != null)
                NewRecord(this, e);
        }
    }
}
