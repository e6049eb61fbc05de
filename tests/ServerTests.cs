/*
 * Runs the whole server as Program.Start wires it, over a database with two registered MACs and
 * two StandIn devices. It talks to the server through a TcpClient on Program.CLIENT_PORT, using
 * EVRAFENParser framing. WithServer runs on Helpers' Forms thread and, on exit, shuts down the
 * SensorCommand held in Program's private static field before calling Program.Stop.
 * State.UsersConnected serves as the signal that the server has accepted or dropped a client.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using EtherHoundServer;
using Evrafen.Connection;
using SensorStandIn;
using Xunit;
using static Helpers;

public class ServerTests
{
    /// <summary>
    /// A client of the server, speaking the framing through the project's parser.
    /// </summary>
    class TestClient : IDisposable
    {
        TcpClient Tcp;
        EVRAFENParser Parser = new EVRAFENParser();

        public TestClient()
        {
            // The count is read before connecting so the wait below matches this client's own
            // connection; messages are pumped so the server's code on this thread can run.
            int users = State.UsersConnected;
            Tcp = new TcpClient("127.0.0.1", Program.CLIENT_PORT);
            Assert.True(Helpers.Pump(() => State.UsersConnected == users + 1));
        }

        public void Send(params byte[] record)
        {
            // The first byte of the record becomes its ID; Send and Next share one parser.
            Parser.Format(record, (uint)record.Length);
            Tcp.GetStream().Write(Parser.RecordOut, 0, (int)Parser.RecordOutLength);
        }

        /// <summary>
        /// The next record that the server sends, or null when none comes in time.
        /// </summary>
        public RecordEventArgs Next(int ms = 3000)
        {
            RecordEventArgs record = null;
            Helpers.Pump(() =>
            {
                // Only bytes already available are read, so ReadByte does not block the pump;
                // reading stops at the first complete record and leaves later bytes for the next
                // call.
                while (record == null && Tcp.Available > 0)
                {
                    if (Parser.Process((byte)Tcp.GetStream().ReadByte()) == 1)
                        record = new RecordEventArgs(Parser.RecordID, Parser.RecordData, Parser.RecordLength);
                }
                return record != null;
            }, ms);
            return record;
        }

        public void Dispose()
        {
            Tcp.Close();
        }
    }

    /// <summary>
    /// The server as Program joins it, with two registered stand-in sensors.
    /// </summary>
    static void WithServer(Action<StandIn> body)
    {
        Helpers.OnFormsThread(() =>
        {
            using (StandIn standIn = new StandIn(MAC0 + "@127.0.0.2", MAC1 + "@127.0.0.3"))
            {
                Program.Start(Helpers.NewDatabase(MAC0, MAC1));
                try { body(standIn); }
                finally
                {
                    // The SensorCommand is private to Program, so it is fetched by reflection to
                    // dispose its watchdog timers before Program.Stop.
                    Helpers.Shutdown((SensorCommand)typeof(Program).GetField("sensors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
                    Program.Stop();
                }
            }
        });
    }

    [Fact]
    public void SensorListIsAnsweredAndAnUnknownRequestIgnored()
    {
        WithServer(standIn =>
        {
            using (TestClient client = new TestClient())
            {
                // 0x7F is not a known request, so the SENSORLIST reply is the only record
                // expected, and Next(500) at the end shows that nothing else arrived.
                client.Send(0x7F);
                client.Send((byte)Client.Request.SENSORLIST);
                RecordEventArgs list = client.Next();
                Assert.Equal((int)Client.Request.SENSORLIST, list.ID);
                // The first entry has a 2-byte sensor count, a 2-byte id, 4 address bytes and 6
                // MAC bytes, then name and description, each as a 2-byte length and its text:
                // 2+2+4+6+2+7+2+5 gives 30 bytes.
                byte[] first = new byte[2 + 2 + 4 + 6 + 2 + 7 + 2 + 5];
                Array.Copy(list.Data, first, first.Length);
                Assert.Equal(new byte[] { 2, 0, 0, 0, 127, 0, 0, 2, 0x00, 0x20, 0x4A, 0, 0, 1,
                                          7, 0, (byte)'S', (byte)'e', (byte)'n', (byte)'s', (byte)'o', (byte)'r', (byte)'0',
                                          5, 0, (byte)'D', (byte)'e', (byte)'s', (byte)'c', (byte)'0' }, first);
                // The second entry has no count, so it takes 2+4+6+2+7+2+5 = 28 more bytes; its
                // first six are id 1 and 127.0.0.3.
                Assert.Equal((uint)(first.Length + 28), list.Length);
                Assert.Equal(new byte[] { 1, 0, 127, 0, 0, 3 }, new ArraySegment<byte>(list.Data, first.Length, 6));
                Assert.Null(client.Next(500));
            }
        });
    }

    [Fact]
    public void ReadingsArriveAsAlertsStampedWithTheSensorId()
    {
        WithServer(standIn =>
        {
            using (TestClient client = new TestClient())
            {
                // The alert holds id 1, then 915, 700 and 500 as little-endian shorts (0x0393,
                // 0x02BC, 0x01F4), then the bytes 0, 0, 1.
                standIn.Sensors[1].Focus(915, 700);
                RecordEventArgs focus = client.Next();
                Assert.Equal(Client.FOCUS_ALERT, focus.ID);
                Assert.Equal(new byte[] { 1, 0x93, 0x03, 0xBC, 0x02, 0xF4, 0x01, 0, 0, 1 }, focus.Data);

                standIn.Sensors[1].Scan(433, 20);
                RecordEventArgs scan = client.Next();
                Assert.Equal(Client.SCAN_ALERT, scan.ID);
                // The scan alert holds id 1, then 433 as 0xB1,0x01, then 20 in two bytes.
                Assert.Equal(new byte[] { 1, 0xB1, 0x01, 20, 0 }, scan.Data);
            }
        });
    }

    [Fact]
    public void SetBandReachesTheSensors()
    {
        WithServer(standIn =>
        {
            using (TestClient client = new TestClient())
            {
                // The byte after the request ID is the band, which must reach both devices.
                client.Send((byte)Client.Request.SETBAND, 3);
                Assert.True(Helpers.Pump(() => standIn.Sensors[0].Band == 3 && standIn.Sensors[1].Band == 3));
            }
        });
    }

    [Fact]
    public void LogoffRemovesTheClientAndTheOtherIsStillAnswered()
    {
        WithServer(standIn =>
        {
            using (TestClient first = new TestClient())
            using (TestClient second = new TestClient())
            {
                // The count is taken after both clients are connected, so the wait below sees
                // exactly one drop.
                int users = State.UsersConnected;
                first.Send((byte)Client.Request.LOGOFF);
                Assert.True(Helpers.Pump(() => State.UsersConnected == users - 1));

                second.Send((byte)Client.Request.SENSORLIST);
                Assert.Equal((int)Client.Request.SENSORLIST, second.Next().ID);
            }
        });
    }
}
