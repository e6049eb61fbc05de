/*
 * Links the sensors to the clients. Focus and scan readings from SensorCommand go to every client
 * through clients.Alert, and client requests are handled in clients_OnClientRequest. New
 * connections are not accepted by a blocking call. Instead a 100 ms Forms timer takes whatever the
 * listener has pending, on the message-loop thread. Ctrl+C only sets Stopping. The next tick ends
 * the loop, so Application.Run returns and Stop tears everything down.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace EtherHoundServer
{
    /// <summary>
    /// The server's start: joins the database, the sensors and the clients, and runs the Windows
    /// Forms message loop that the timers of Sensor and SensorCommand need, with no window.
    /// </summary>
    public static class Program
    {
        public const int CLIENT_PORT = 10002;

        private static Evrafen.Data.Database db;
        private static SensorCommand sensors;
        private static ClientCommand clients;
        private static TcpListener listener;
        private static Timer AcceptTimer;
        /// <summary>
        /// Written on the Ctrl+C thread and read on the message-loop thread, so it is volatile.
        /// </summary>
        private static volatile bool Stopping;

        [STAThread]
        static void Main()
        {
            Evrafen.Status.Add("SERVER", State.Identification);
            Start(new Evrafen.Data.Database());
            // Ctrl+C comes on another thread; the loop is ended from its own, on the next tick.
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                // Cancelling keeps the process alive, so that Stop still runs after the loop ends.
                e.Cancel = true;
                Stopping = true;
            };
            // With no form, the loop runs until AcceptTimer_Tick calls ExitThread.
            Application.Run();
            Stop();
        }

        /// <summary>
        /// Must run on the message-loop thread, as the Forms timers tick there.
        /// </summary>
        public static void Start(Evrafen.Data.Database database)
        {
            db = database;
            sensors = new SensorCommand(db);
            clients = new ClientCommand();
            sensors.OnFocusData += delegate(object sender, FocusData fd) { clients.Alert(fd); };
            sensors.OnScanData += delegate(object sender, ScanData sd) { clients.Alert(sd); };
            clients.OnClientRequest += new ClientRequestHandler(clients_OnClientRequest);

            listener = new TcpListener(IPAddress.Any, CLIENT_PORT);
            listener.Start();
            Evrafen.Status.Add("SERVER", "Listening for clients on port " + CLIENT_PORT);
            AcceptTimer = new Timer();
            AcceptTimer.Interval = 100;
            AcceptTimer.Tick += new EventHandler(AcceptTimer_Tick);
            AcceptTimer.Start();
        }

        public static void Stop()
        {
            // The timer stops first, so no client is added while the rest shuts down.
            AcceptTimer.Stop();
            clients.Shutdown();
            sensors.Shutdown();
            db.Close();
            listener.Stop();
            Evrafen.Status.Add("SERVER", "Stopped.");
        }

        static void AcceptTimer_Tick(object sender, EventArgs e)
        {
            if (Stopping)
            {
                Application.ExitThread();
                return;
            }
            // Pending is true only while a connection is waiting, so AcceptTcpClient does not
            // block. All connections that are waiting are taken in one tick.
            while (listener.Pending())
            {
                clients.AddClient(listener.AcceptTcpClient());
                State.UsersConnected++;
                Evrafen.Status.Add("CLIENT", "Client Added.");
            }
        }

        /// <summary>
        /// Runs on the requesting client's receive thread. The SENSORLIST reply goes back under the
        /// request's own id. Requests not listed, LOGOFF among them, have no effect. A SET request
        /// whose data is too short throws here.
        /// </summary>
        static void clients_OnClientRequest(object sender, int client, byte request, byte[] data, uint len)
        {
            switch (request)
            {
                case (byte)Client.Request.SENSORLIST:
                    byte[] packet;
                    sensors.MakeSensorListPacket(out packet);
                    clients.SendResponse(client, request, packet);
                    break;
                case (byte)Client.Request.SETBAND:
                    sensors.SetGlobalBand(data[0]);
                    break;
                case (byte)Client.Request.SETAUTOTHRESHOLD:
                    sensors.SetGlobalAutoThreshold(data[0]);
                    break;
                case (byte)Client.Request.SETMANUALTHRESHOLD:
                    sensors.SetGlobalManualThreshold(Hound.Word(data, 0));
                    break;
                case (byte)Client.Request.SETOUTPUT:
                    sensors.SetGlobalOutput(data[0]);
                    break;
            }
        }
    }
}
