/*
 * Sends commands to one sensor as records whose first byte is the command id, and decodes the
 * sensor's INFORMATION, FOCUS and SCAN records as they come from the Portal. INFORMATION updates
 * the public settings fields and sets PingComplete, so a caller can clear PingComplete with
 * GetInformation and poll for the reply. FOCUS and SCAN records become new FocusData and ScanData
 * objects handed to the matching event. A record id not listed is ignored.
 */
using Evrafen.Connection;

namespace EtherHoundServer
{
    /// <summary>
    /// One sensor's protocol over a Portal. Multi-byte values go low byte first. Records arrive on
    /// the Portal's receive thread, and the events are raised there.
    /// </summary>
    public class Hound
    {
        // Server to sensor
        public const byte INFORMATION_REQUEST = 0x01;
        public const byte SET_BAND = 0x02;
        public const byte SET_AUTO_THRESHOLD = 0x03;
        public const byte SET_MANUAL_THRESHOLD = 0x04;
        public const byte SET_OUTPUT = 0x05;
        // Sensor to server
        public const byte INFORMATION = 0x81;
        public const byte FOCUS = 0x82;
        public const byte SCAN = 0x83;

        private Portal Port;

        /// <summary>
        /// False from GetInformation until the next INFORMATION record arrives.
        /// </summary>
        public bool PingComplete;
        public byte Band;
        public byte Attenuation;
        public byte AutoThreshold;
        public ushort AutoDelta;
        public byte Output;
        public string band_str = "";

        public event FocusDataHandler OnFocusData;
        public event ScanDataHandler OnScanData;
        public event ScanAllDataHandler OnScanAllData;
        public event InformationHandler OnInformation;

        public Hound(Portal port)
        {
            Port = port;
            Port.NewRecord += Port_NewRecord;
        }

        public bool Engage()
        {
            // Sends the request before it checks the link, then returns whatever the portal
            // reports as connected.
            Send(INFORMATION_REQUEST);
            return Port.Connected;
        }

        public void GetInformation()
        {
            PingComplete = false;
            Send(INFORMATION_REQUEST);
        }

        public void SetBand(byte band)
        {
            Send(SET_BAND, band);
        }

        /// <summary>
        /// 0 is manual, 1 auto.
        /// </summary>
        public void SetAutoThreshold(byte auto)
        {
            Send(SET_AUTO_THRESHOLD, auto);
        }

        public void SetManualThreshold(ushort threshold)
        {
            // The id comes first, then the threshold low byte first: 600 (0x0258) gives { 0x04,
            // 0x58, 0x02 }.
            byte[] record = { SET_MANUAL_THRESHOLD, 0, 0 };
            Evrafen.Toolbox.ToBytes(threshold, ref record, 1);
            Send(record);
        }

        /// <summary>
        /// 0 sends only readings above the threshold, 1 all readings.
        /// </summary>
        public void SetOutput(byte mode)
        {
            Send(SET_OUTPUT, mode);
        }

        /// <summary>
        /// With params, Send(SET_BAND, band) builds the 2-byte record { 0x02, band }.
        /// </summary>
        private void Send(params byte[] record)
        {
            Port.Write(record, (uint)record.Length);
        }

        /// <summary>
        /// A 2-byte value of a record, low byte first.
        /// </summary>
        public static ushort Word(byte[] data, int offset)
        {
            // Bytes { 0x58, 0x02 } give 0x58 | 0x0200 = 600. Both offset and offset + 1 must lie
            // inside data, or an IndexOutOfRangeException is thrown.
            return (ushort)(data[offset] | data[offset + 1] << 8);
        }

        void Port_NewRecord(object sender, RecordEventArgs e)
        {
            byte[] d = e.Data;
            switch (e.ID)
            {
                case INFORMATION:
                    // Layout: band, attenuation, auto threshold, auto delta at 3..4, output, then
                    // the band name in ASCII from byte 6. Six bytes give an empty name. A shorter
                    // record throws partway through, after some fields are already updated.
                    Band = d[0];
                    Attenuation = d[1];
                    AutoThreshold = d[2];
                    AutoDelta = Word(d, 3);
                    Output = d[5];
                    band_str = System.Text.Encoding.ASCII.GetString(d, 6, (int)e.Length - 6);
                    // Set before the event is raised, so a handler already sees the reply as
                    // complete.
                    PingComplete = true;
                    if (OnInformation != null)
                        OnInformation(this);
                    break;
                case FOCUS:
                    // Frequency, value and trigger level are at 0..1, 2..3 and 4..5, and the auto
                    // level is at 6. The id, band and output stay 0 here.
                    FocusData fd = new FocusData();
                    fd.frequency = Word(d, 0);
                    fd.value = Word(d, 2);
                    fd.trigger_level = Word(d, 4);
                    fd.auto_level = d[6];
                    if (OnFocusData != null)
                        OnFocusData(this, fd);
                    break;
                case SCAN:
                    // Frequency at 0..1 and value at 2..3. The id stays 0.
                    ScanData sd = new ScanData();
                    sd.frequency = Word(d, 0);
                    sd.value = Word(d, 2);
                    if (OnScanData != null)
                        OnScanData(this, sd);
                    break;
            }
        }
    }
}
