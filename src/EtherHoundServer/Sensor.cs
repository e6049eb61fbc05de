/*
 * Wraps one networked sensor. Connect or Reconnect opens a TCP link on port 10001 through a Portal
 * built on the shared parser, wraps it in a Hound and subscribes to the Hound's events. The focus
 * and scan callbacks copy each reading into public fields, stamp it with this sensor's id and
 * raise it again through the Sensor's own events. The information callback copies the device
 * settings into fields. A timer started in the constructor checks the Hound's ping every 10
 * seconds and requests fresh information. The Set methods forward to the Hound and do nothing
 * until a connection has created one.
 */
using System;
using System.Data.SQLite;
using System.Windows.Forms;

namespace EtherHoundServer
{
    public class Sensor
    {
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the thread that pumps messages for the UI.
        /// </summary>
        private Timer WatchDog;
        
        public short id = -1;
        public string ip = "";
        public string mac = "";
        public string name = "";
        public string desc = "";
        public string sn = "";
        public string fw = "";
        /// <summary>
        /// One parser instance is reused by every Portal this sensor creates, across reconnects.
        /// </summary>
        private Evrafen.Connection.EVRAFENParser bparser = new Evrafen.Connection.EVRAFENParser();
        public bool connected;

        private Evrafen.Connection.TCPIP tcpip;
        private Evrafen.Connection.Portal Port;
        private Hound EHound;

        public ushort frequency;
        public ushort value;
        public byte Band;
        public byte Attenuation;
        private byte _AutoThreshold;
        public string auto_threshold_str = "N/A";
        /// <summary>
        /// Any nonzero value is stored as 1 and labelled "Auto", and zero is labelled "Manual";
        /// setting 5, for example, stores 1. The label reads "N/A" until the setter first runs.
        /// </summary>
        public byte AutoThreshold
        {
            get { return _AutoThreshold; }
            set
            {
                _AutoThreshold = value;
                if (_AutoThreshold > 0)
                {
                    _AutoThreshold = 1; // only allow 0 or 1;
                    auto_threshold_str = "Auto";
                }
                else
                {
                    _AutoThreshold = 0;
                    auto_threshold_str = "Manual";
                }
            }
        }
        public ushort AutoDelta;
        private byte _OutputMode = 1;
        /// <summary>
        /// Mode 0 is labelled "&gt; Threshold" and any other value "All Data". The field starts at
        /// 1, but the label stays "N/A" until the setter runs.
        /// </summary>
        public byte Output
        { 
            get { return _OutputMode; }
            set
            {
                _OutputMode = value;
                if (_OutputMode == 0)
                    output_mode_str = "> Threshold";
                else
                    output_mode_str = "All Data";
            }
        }
        public string output_mode_str = "N/A";
        public ushort Threshold;
        private bool Detecting;
        private bool Detected;
        private DateTime DetectStart;
        private ushort LastDetectedFrequency;
        
        private int CallCount;
        private int TextCount;
        private int RegCount;

        /// <summary>
        /// Maintained by WatchDog_Tick. NoResponse turns true only after two ticks in a row find
        /// the ping incomplete.
        /// </summary>
        public bool NoResponse;
        public bool Retry;
        public byte SensorStatus;

        public string last_reading_str = "";

        public event FocusDataHandler OnFocusData;
        public event ScanDataHandler OnScanData;
        public event ScanAllDataHandler OnScanAllData;
        
        /// <summary>
        /// The watchdog starts here, before any connection. Ticks do nothing while EHound is still
        /// null.
        /// </summary>
        public Sensor(short id, string ip, string mac, string name, string desc)
        {
            this.id = id;
            this.ip = ip;
            this.mac = mac;
            this.name = name;
            this.desc = desc;
            WatchDog = new Timer();
            WatchDog.Interval = 10000;
            WatchDog.Tick += WatchDog_Tick;
            WatchDog.Enabled = true;
            WatchDog.Start();
        }

        /// <summary>
        /// Returns whether the Hound engaged. If the port fails to open, connected becomes false.
        /// If an exception is thrown, it is logged to the status list and connected keeps whatever
        /// value it had before.
        /// </summary>
        public bool Connect()
        {
            try
            {
                tcpip = new Evrafen.Connection.TCPIP(ip, 10001);
                Port = new Evrafen.Connection.Portal(bparser, tcpip);
                // Set a timeout just in case the sensor is not connected or available
                if (Port.Connect(0))
                {
                    EHound = new Hound(Port);
                    EHound.OnFocusData += EHound_OnFocusData;
                    EHound.OnScanData += EHound_OnScanData;
                    EHound.OnScanAllData += EHound_OnScanAllData;
                    EHound.OnInformation += EHound_OnInformation;
                    connected = EHound.Engage();
                }
                else
                    connected = false;
            }
            catch (Exception e)
            {
               Evrafen.Status.Add("SENSOR",e.ToString());

            }

            return connected;
        }
        
        /// <summary>
        /// Unlike Connect, this sets connected to true as soon as the port opens, even when Engage
        /// fails, while the return value is the Engage result. It also re-enables the watchdog. It
        /// returns false when the port fails to open or an exception is thrown.
        /// </summary>
        public bool Reconnect()
        {
            bool ret = false;
            try
            {
                // A connection still open is closed first, so its Hound stops raising events.
                Disconnect();
                tcpip = new Evrafen.Connection.TCPIP(this.ip, 10001);
                Port = new Evrafen.Connection.Portal(bparser, tcpip);
                // Set a timeout just in case the sensor is not connected or available
                if (Port.Connect(0))
                {
                    EHound = new Hound(Port);
                    EHound.OnFocusData += EHound_OnFocusData;
                    EHound.OnScanData += EHound_OnScanData;
                    EHound.OnScanAllData += EHound_OnScanAllData;
                    EHound.OnInformation += EHound_OnInformation;
                    ret = EHound.Engage();
                    connected = true;
                    WatchDog.Enabled = true;
                    WatchDog.Start();
                }
                else
                    connected = false;
            }
            catch (Exception e)
            {
                Evrafen.Status.Add("SENSOR", e.ToString());
            }

            return ret;
        }

        void EHound_OnScanAllData(object sender, ScanAllData sad)
        {
        }

        /// <summary>
        /// The id is cast to byte, so the default -1 becomes 255 and ids above 255 wrap. The latest
        /// frequency and value are kept before the data is forwarded to subscribers.
        /// </summary>
        void EHound_OnScanData(object sender, ScanData sd)
        {
            sd.id = (byte)id;
            frequency = sd.frequency;
            value = sd.value;
            NewScanData(sd);
        }

        /// <summary>
        /// Also records the trigger level and the auto flag, which the AutoThreshold setter
        /// normalizes to 0 or 1. The reading is timestamped with local time.
        /// </summary>
        void EHound_OnFocusData(object sender, FocusData fd)
        {
            fd.id = (byte)id;
            frequency = fd.frequency;
            value = fd.value;
            Threshold = fd.trigger_level;
            AutoThreshold = fd.auto_level;
            DateTime dt = DateTime.Now;
            last_reading_str = dt.ToShortDateString() + " " + dt.ToLongTimeString();


            // Band and output are not taken from the reading. They come from the settings last
            // copied by EHound_OnInformation.
            fd.band = Band;
            fd.output = Output;

            NewFocusData(fd);
        }

        /// <summary>
        /// Copies the Hound's current settings. Assigning through the AutoThreshold and Output
        /// properties also refreshes their label strings.
        /// </summary>
        void EHound_OnInformation(object sender)
        {
            // Transfer knowledge
            Band = EHound.Band;
            Attenuation = EHound.Attenuation;
            AutoThreshold = EHound.AutoThreshold;
            AutoDelta = EHound.AutoDelta;
            Output = EHound.Output;
        }
        /// <summary>
        /// Does nothing when no Port exists yet. Handlers are removed before the port closes, so
        /// the old Hound can no longer reach this sensor after a reconnect.
        /// </summary>
        public void Disconnect()
        {
            if (Port != null)
            {
                if (EHound != null)
                {
                    EHound.OnFocusData -= EHound_OnFocusData;
                    EHound.OnScanData -= EHound_OnScanData;
                    EHound.OnScanAllData -= EHound_OnScanAllData;
                    EHound.OnInformation -= EHound_OnInformation;
                }
                Port.Close();
                connected = false;
            }
        }
        /// <summary>
        /// Marks when a detection begins: the first call that sees Detected true while not yet
        /// Detecting stores the start time. A later call that sees Detected false ends the period
        /// by clearing Detecting.
        /// </summary>
        private void DetectionCheck(double threshold)
        {
            if (Detected)
            {
                if (!Detecting) // start
                {
                    DetectStart = DateTime.Now;
                    Detecting = true;
                }
            }
            else if (Detecting)
            {
                DateTime now = DateTime.Now;
                TimeSpan span = now - DetectStart;

                Detecting = false;
            }
        }

        /// <summary>
        /// The first tick with an unfinished ping only sets Retry; a second consecutive one sets
        /// NoResponse. Any completed ping clears both flags. Information is requested on every tick
        /// regardless of the ping state.
        /// </summary>
        void WatchDog_Tick(object sender, EventArgs e)
        {
            if (EHound != null)
            {
                if (!EHound.PingComplete)
                {
                    if (Retry)
                    {
                        NoResponse = true;
                    }
                    else
                    {
                        Retry = true;
                    }
                }
                else
                {
                    NoResponse = false;
                    Retry = false;
                }
                EHound.GetInformation();
            }
        }

        /// <summary>
        /// Needs EHound from a successful Connect or Reconnect; before that, the setting is
        /// skipped.
        /// </summary>
        public void SetBand(byte band)
        {
            if (EHound != null)
                EHound.SetBand(band);
        }

        /// <summary>
        /// Returns an empty string until a connection has created the Hound.
        /// </summary>
        public string GetBandStr()
        {
            if (EHound != null)
                return EHound.band_str;
            else
                return "";

        }

        public void SetAutoThreshold(byte auto)
        {
            if (EHound != null)
                EHound.SetAutoThreshold(auto);
        }
        public void SetManualThreshold(ushort threshold)
        {
            if (EHound != null)
                EHound.SetManualThreshold(threshold);
        }
        public void SetOutput(byte mode)
        {
            if (EHound != null)
                EHound.SetOutput(mode);
        }

        /// <summary>
        /// Subscribers are called only if at least one is attached. Being virtual, a subclass can
        /// intercept the data before the event is raised.
        /// </summary>
        protected virtual void NewFocusData(FocusData d)
        {
            if (OnFocusData != null)
                OnFocusData(this, d);
        }

        protected virtual void NewScanData(ScanData d)
        {
            if (OnScanData != null)
                OnScanData(this, d);
        }

        protected virtual void NewScanAllData(ScanAllData d)
        {
            if (OnScanAllData != null)
                OnScanAllData(this, d);
        }
    }
}
