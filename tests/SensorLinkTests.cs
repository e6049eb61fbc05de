/*
 * Tests the link from the server to its sensors: EVRAFENParser framing, a Portal reading records
 * back over a connection, and SensorCommand finding registered MACs among StandIn devices. It also
 * covers mirroring the devices' settings into Sensor objects and SENSOR rows, and reconnecting
 * after silence. The sensor tests go through WithSensors on Helpers' single Forms thread, where
 * timers tick and Pump runs the message loop. Each builds a new database with the registered MACs
 * and runs the body. It then shuts the SensorCommand down and disposes its watchdog timers before
 * the StandIn and the database are released.
 */
using System.Collections.Generic;
using System.Data;
using EtherHoundServer;
using Evrafen.Connection;
using SensorStandIn;
using Xunit;
using static Helpers;

public class SensorLinkTests
{
    /// <summary>
    /// A SensorCommand over a new database with the registered MACs, beside the stand-ins given.
    /// </summary>
    static void WithSensors(string[] registered, string[] standIns, System.Action<Evrafen.Data.Database, StandIn, SensorCommand> body)
    {
        // SensorCommand's timers tick only on this thread, so the Pump calls inside each body
        // depend on running here.
        Helpers.OnFormsThread(() =>
        {
            Evrafen.Data.Database db = Helpers.NewDatabase(registered);
            // The StandIn devices exist before SensorCommand is built, because discovery happens
            // in construction: tests check connected right after it.
            using (StandIn standIn = new StandIn(standIns))
            {
                SensorCommand sc = new SensorCommand(db);
                // The finally block disposes the watchdog timers even when an assertion throws, so
                // they do not tick in later tests on the same thread.
                try { body(db, standIn, sc); }
                finally { Helpers.Shutdown(sc); }
            }
            db.Close();
        });
    }

    [Fact]
    public void ParserFramesRecordsAndDropsAFrameWithABadEndByte()
    {
        EVRAFENParser parser = new EVRAFENParser();
        // For payload 0x82,1,2,3 with length 4, the frame is start byte 0x02, ID 0x82, length 3 as
        // two bytes low first, data 1,2,3, then end byte 0x03. The first byte becomes the ID, and
        // the length counts only the rest.
        parser.Format(new byte[] { 0x82, 1, 2, 3 }, 4);
        byte[] frame = new byte[parser.RecordOutLength];
        System.Array.Copy(parser.RecordOut, frame, frame.Length);
        Assert.Equal(new byte[] { 0x02, 0x82, 3, 0, 1, 2, 3, 0x03 }, frame);

        List<int> results = new List<int>();
        // The 0xFF before the start byte is skipped, and this frame ends in 0x04 instead of 0x03.
        // Process returns -1 while a record is incomplete and 0 on the bad end byte, and no record
        // is left complete.
        foreach (byte b in new byte[] { 0xFF, 0x02, 0x82, 3, 0, 1, 2, 3, 0x04 })
            results.Add(parser.Process(b));
        Assert.Equal(new[] { -1, -1, -1, -1, -1, -1, -1, -1, 0 }, results);
        Assert.False(parser.RecordComplete());

        results.Clear();
        // The good frame parses right after the rejected one, so the parser is back at a frame
        // start; only its last byte returns 1.
        foreach (byte b in frame)
            results.Add(parser.Process(b));
        Assert.Equal(1, results[frame.Length - 1]);
        Assert.True(parser.RecordComplete());
        Assert.Equal(new object[] { (byte)0x82, 3u, new byte[] { 1, 2, 3 } },
                     new object[] { parser.RecordID, parser.RecordLength, parser.RecordData });
    }

    /// <summary>
    /// A connection that hands each write back as the next read.
    /// </summary>
    class LoopConnection : IConnection
    {
        /// <summary>
        /// Each Write queues its buffer whole and each Read takes back one buffer, so a record
        /// written in one call is read in one call; an empty queue reads as -1.
        /// </summary>
        System.Collections.Concurrent.ConcurrentQueue<byte[]> Pending = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
        public bool Open(uint devnum) { return true; }
        public void Close() { }
        public int Read(ref byte[] buffer, uint maxlen)
        {
            byte[] b;
            if (!Pending.TryDequeue(out b))
                return -1;
            b.CopyTo(buffer, 0);
            return b.Length;
        }
        public int Write(byte[] buffer, uint length) { Pending.Enqueue(buffer); return (int)length; }
    }

    [Fact]
    public void PortalClosedAndConnectedAgainCarriesRecords()
    {
        Portal portal = new Portal(new EVRAFENParser(), new LoopConnection());
        RecordEventArgs record = null;
        portal.NewRecord += (sender, e) => record = e;
        // Connecting, closing and connecting again checks that Close leaves the Portal able to
        // reconnect, with the handler attached earlier still firing.
        portal.Connect(0);
        portal.Close();
        Assert.True(portal.Connect(0));
        // The LoopConnection hands the written frame back, so the Portal parses its own record: ID
        // 0x82 with data {7}.
        portal.Write(new byte[] { 0x82, 7 }, 2);
        // The record arrives asynchronously, so the test waits up to three seconds for the handler
        // to store it.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => record != null, 3000));
        Assert.Equal(new byte[] { 7 }, record.Data);
        portal.Close();
    }

    [Fact]
    public void RegisteredSensorIsFoundConnectedAndMirrored()
    {
        WithSensors(new[] { MAC0 }, new[] { MAC0 + "@127.0.0.2" }, (db, standIn, sc) =>
        {
            Sensor s = sc.SensorList[0];
            Assert.True(s.connected);
            // The band text fills in only after the sensor's settings come back, so messages are
            // pumped until it reads "Band 0".
            Assert.True(Helpers.Pump(() => s.GetBandStr() == "Band 0"));
            Assert.Equal(new[] { "127.0.0.2", "All Data", "Manual" }, new[] { s.ip, s.output_mode_str, s.auto_threshold_str });
            DataRow row = db.GetSensors().Rows[0];
            Assert.Equal("127.0.0.2", row["IP"]);
            Assert.Equal(1L, System.Convert.ToInt64(row["State"]));
        });
    }

    [Fact]
    public void ReadingsAreStampedAndSettingsComeBackInTheMirror()
    {
        WithSensors(new[] { MAC0, MAC1 }, new[] { MAC0 + "@127.0.0.2", MAC1 + "@127.0.0.3" }, (db, standIn, sc) =>
        {
            // SensorList[1] is the second registered MAC, and the focus reading from its device is
            // stamped with id 1.
            Sensor s = sc.SensorList[1];
            FocusData focus = null;
            sc.OnFocusData += (sender, fd) => focus = fd;

            // The global setters go to the connected sensors, and the mirror changes only when the
            // sensor replies; output 0 reads back as "> Threshold", and the device itself holds
            // band 4 and output 0.
            sc.SetGlobalBand(4);
            sc.SetGlobalOutput(0);
            Assert.True(Helpers.Pump(() => s.GetBandStr() == "Band 4" && s.output_mode_str == "> Threshold"));
            Assert.Equal(new byte[] { 4, 0 }, new[] { standIn.Sensors[1].Band, standIn.Sensors[1].Output });

            // The reading comes through OnFocusData with frequency and value as sent, trigger
            // level 500, and the band and output the sensor now mirrors.
            standIn.Sensors[1].Focus(915, 700);
            Assert.True(Helpers.Pump(() => focus != null));
            Assert.Equal(new object[] { (byte)1, (ushort)915, (ushort)700, (ushort)500, (byte)4, (byte)0 },
                         new object[] { focus.id, focus.frequency, focus.value, focus.trigger_level, focus.band, focus.output });
        });
    }

    [Fact]
    public void SensorNotFoundKeepsItsStoredIpAndGlobalSettingsSkipIt()
    {
        WithSensors(new[] { MAC1, MAC0 }, new[] { MAC0 + "@127.0.0.2" }, (db, standIn, sc) =>
        {
            Sensor offline = sc.SensorList[0];
            Assert.False(offline.connected);
            Assert.Equal("127.0.0.9", offline.ip);
            DataRow row = db.GetSensors().Rows[0];
            Assert.Equal("127.0.0.9", row["IP"]);
            Assert.Equal(0L, System.Convert.ToInt64(row["State"]));

            // Only SensorList[1] is connected, and the threshold reaches its device, the one
            // StandIn, while the unconnected sensor is skipped.
            sc.SetGlobalManualThreshold(640);
            Assert.True(Helpers.Pump(() => standIn.Sensors[0].Threshold == 640));

            // A reload drops the old sensors, and one stored with no address is listed as 0.0.0.0.
            List<Sensor> old = new List<Sensor>(sc.SensorList);
            // Clearing MAC1's stored IP before LoadList makes the reloaded list hold a sensor with
            // no address.
            db.UpdateSensor(MAC1, "Sensor0", "Desc0", "", "", 1, 0, 0, 0);
            // LoadList builds new Sensor objects, so the watchdog timers of the old ones are
            // disposed here; Shutdown at the end covers only the current list.
            sc.LoadList();
            old.ForEach(Helpers.DisposeWatchDog);
            // old[1] was the connected MAC0 sensor, and the reload leaves it disconnected.
            Assert.False(old[1].connected);
            byte[] packet;
            sc.MakeSensorListPacket(out packet);
            // After a 2-byte count and a 2-byte id, bytes 4 to 7 hold the first sensor's IPv4
            // address, so the sensor with no address is listed as 0.0.0.0.
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, new[] { packet[4], packet[5], packet[6], packet[7] });
        });
    }

    [Fact]
    public void SilentSensorIsFlaggedAndReconnectedByTheWatchdog()
    {
        WithSensors(new[] { MAC0, MAC1 }, new[] { MAC0 + "@127.0.0.2", MAC1 + "@127.0.0.3" }, (db, standIn, sc) =>
        {
            // With both devices stopped, the watchdog must flag each sensor NoResponse, which is
            // allowed up to 35 seconds.
            standIn.Sensors[0].Stop();
            standIn.Sensors[1].Stop();
            Assert.True(Helpers.Pump(() => sc.SensorList[0].NoResponse && sc.SensorList[1].NoResponse, 35000));
            standIn.Sensors[0].Start();
            standIn.Sensors[1].Start();
            // The band is changed on the device after the restart, so the mirror showing "Band 6"
            // proves its settings were read again rather than kept from before.
            standIn.Sensors[1].Band = 6;
            Assert.True(Helpers.Pump(() => sc.SensorList[1].GetBandStr() == "Band 6" && !sc.SensorList[1].NoResponse, 25000));
            // The second row's State is back to 1 once the sensor is reconnected.
            Assert.Equal(1L, System.Convert.ToInt64(db.GetSensors().Rows[1]["State"]));
        });
    }
}
