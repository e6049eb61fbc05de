/*
 * Keeps the list of registered sensors read from the database and connects each one whose MAC
 * gives an address through UDP.RetrieveIP. It records each outcome back with
 * Database.UpdateSensor. Sensor events are relayed through this object's own events, so listeners
 * subscribe once here instead of once per sensor. A 10-second watchdog timer disconnects and
 * reconnects sensors that report NoResponse, and LoadList can be called again to rebuild the list.
 * MakeSensorListPacket serializes the current list, and the SetGlobal methods push one setting to
 * every listed sensor.
 */
namespace EtherHoundServer
{
    public class SensorCommand
    {
        /// <summary>
        /// Positions in this list are the ids sent in the sensor list packet, because LoadList
        /// numbers sensors 0, 1, 2 in row order.
        /// </summary>
        public System.Collections.Generic.List<Sensor> SensorList = new System.Collections.Generic.List<Sensor>();

        private System.Windows.Forms.Timer WatchDog;
        private Evrafen.Data.Database db;
        private int Count;

        public SensorCommand(Evrafen.Data.Database d)
        {
            db = d;
            LoadList();
            // Tick is raised through the Windows Forms message loop every 10000 ms (10 seconds),
            // so WatchDog_Tick runs on the thread that pumps messages.
            WatchDog = new System.Windows.Forms.Timer();
            WatchDog.Enabled = true;
            WatchDog.Interval = 10000;
            WatchDog.Tick += new System.EventHandler(this.WatchDog_Tick);
            WatchDog.Start();
        }

        public void LoadList()
        {
            string ip = "";
            string lastip = "";
            string mac="";
            string name="";
            string desc="";
            Sensor s;
            UDP udp = new UDP();
            udp.LoadMacList();
            // A reload first disconnects the sensors it replaces.
            Shutdown();
            SensorList.Clear();
            System.Data.DataTable dt = db.GetSensors();
            // The id is the position in SensorList, not the database Id column; for example, the
            // third row read gets id 2.
            short id=0;
            bool is_bound;
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // Columns are read by position in SENSOR table order: 2 Name, 3 Description, 4 IP
                // (the last stored address), 5 MAC.
                mac = System.Convert.ToString(dr[5]);
                name = System.Convert.ToString(dr[2]);
                desc = System.Convert.ToString(dr[3]);
                lastip = System.Convert.ToString(dr[4]);
                // The return value tells whether an address was found for this MAC. When none was
                // found, the stored IP is kept, so the sensor is still listed with its last known
                // address but no connection is attempted.
                is_bound = udp.RetrieveIP(mac, ref ip);
                if (!is_bound)
                {
                    ip = lastip;
                }
                s = new Sensor(id++,ip,mac,name,desc);
                s.OnFocusData += new FocusDataHandler(s_OnFocusData);
                s.OnScanData += new ScanDataHandler(s_OnScanData);
                s.OnScanAllData += new ScanAllDataHandler(s_OnScanAllData);
                SensorList.Add(s);
                // Only sensors with a found address are connected. The last UpdateSensor argument
                // is the state: 1 (SS_ACTIVE) only when Connect returned true, otherwise 0. Every
                // call also writes auto-threshold 1, threshold 0, output mode 0 and an empty
                // firmware string.
                if (is_bound)
                {
                    if (s.Connect())
                    {
                        Evrafen.Status.Add("SENSCMDR", "CONNECTED: " + name + " at " + ip);
                        db.UpdateSensor(mac, name, desc, ip, "", 1, 0, 0,1);
                    }
                    else
                    {
                        db.UpdateSensor(mac, name, desc, ip, "", 1, 0, 0, 0);
                    }
                }
                else
                {
                    db.UpdateSensor(mac, name, desc, ip, "", 1, 0, 0, 0);
                }
            }
            if (dt.Rows.Count == 0)
            {
                Evrafen.Status.Add("SENSCMDR","No sensors registered");
            }
            else if (SensorList.Count == 0)
            {
                Evrafen.Status.Add("SENSCMDR", "No registered sensors located");
            }
            // This is the number of listed sensors, including those that did not connect.
            State.DevicesConnected = (short)SensorList.Count;
        }

        /// <summary>
        /// The three handlers forward each sensor's data to this object's matching event, with this
        /// SensorCommand as the sender in place of the Sensor.
        /// </summary>
        private void s_OnFocusData(object sender, FocusData fd)
        {
            NewFocusData(fd);
        }
        private void s_OnScanData(object sender, ScanData sd)
        {
            NewScanData(sd);
        }
        private void s_OnScanAllData(object sender, ScanAllData sad)
        {
            NewScanAllData(sad);
        }

        #region Events
        public event FocusDataHandler OnFocusData;
        protected virtual void NewFocusData(FocusData d)
        {
            // Raising is skipped when no handler is attached.
            if (OnFocusData != null)
                OnFocusData(this,d);
        }
        public event ScanDataHandler OnScanData;
        protected virtual void NewScanData(ScanData d)
        {
            if (OnScanData != null)
                OnScanData(this,d);
        }
        public event ScanAllDataHandler OnScanAllData;

        protected virtual void NewScanAllData(ScanAllData d)
        {
            if (OnScanAllData != null)
                OnScanAllData(this,d);
        }

        #endregion

        #region SensorCommand methods
        public int GetCount()
        {
            return SensorList.Count;
        }
        /// <summary>
        /// The accessors index SensorList directly, so an index outside 0 to GetCount()-1 throws
        /// ArgumentOutOfRangeException. GetAddress returns the MAC string.
        /// </summary>
        public string GetName(int index)
        {
            return SensorList[index].name;
        }
        public string GetDesc(int index)
        {
            return SensorList[index].desc;
        }
        public string GetAddress(int index)
        {
            return SensorList[index].mac;
        }
        /// <summary>
        /// LoadList calls this before clearing the list, so each old Sensor is disconnected once
        /// before it is dropped.
        /// </summary>
        public void Shutdown()
        {
            foreach (Sensor s in SensorList)
            {
                s.Disconnect();
            }
        }

        /// <summary>
        /// Layout: a 2-byte sensor count, then for each sensor a 2-byte id, a 4-byte IPv4 address,
        /// 6 MAC bytes, a 2-byte name length, the name bytes, a 2-byte description length and the
        /// description bytes. Byte order is whatever Evrafen.Toolbox.ToBytes writes. Example: one
        /// sensor named "Door" with an empty description gives 2 + 2+4+6 + 2+4 + 2+0 = 22 bytes,
        /// and the returned size equals packet.Length.
        /// </summary>
        public int MakeSensorListPacket(out byte[] packet)
        {
            int size = 0;
            int len = 0;
            // This first pass sizes the buffer exactly, counting name and description by
            // characters. The count matches the bytes written below because ASCII encoding emits
            // one byte per character.
            foreach (Sensor s in SensorList)
            {
                len += 2 + 4 + 6; // id, ip, mac
                len += 2;    // namelen
                len += s.name.Length;
                len += 2;    // desclen
                len += s.desc.Length;
            }
            size = 2 + len;
            packet = new byte[size];

            short offset = 0;
            {
                Evrafen.Toolbox.ToBytes((ushort)SensorList.Count, ref packet, offset);
                offset += 2;
                string bytestr;
                short n;
                short tmp;
                foreach (Sensor s in SensorList)
                {
                    Evrafen.Toolbox.ToBytes(s.id, ref packet, offset); offset += 2;
                    // A sensor with no usable stored or found address is listed as 0.0.0.0.
                    System.Net.IPAddress ipa;
                    if (!System.Net.IPAddress.TryParse(s.ip, out ipa))
                        ipa = System.Net.IPAddress.Any;
                    Evrafen.Toolbox.ToBytes((int)ipa.Address, ref packet, offset);
                    offset += 4;
                    for (n = 0; n < 6; n++)
                    {
                        // The MAC must be text with two hex digits every three characters, such as
                        // "00:1A:2B:3C:4D:5E"; n*3 skips the separators. A shorter string throws
                        // ArgumentOutOfRangeException, and a non-hex pair throws FormatException.
                        bytestr = s.mac.Substring(n * 3, 2);
                        packet[offset] = System.Byte.Parse(bytestr, System.Globalization.NumberStyles.HexNumber);
                        offset += 1;
                    }
                    tmp = (short)s.name.Length;

                    System.Text.ASCIIEncoding myCoder = new System.Text.ASCIIEncoding();

                    Evrafen.Toolbox.ToBytes(tmp, ref packet, offset); offset += 2;
                    System.Buffer.BlockCopy(myCoder.GetBytes(s.name), 0, packet, offset, tmp);
                    offset += tmp;
                    tmp = (short)s.desc.Length;
                    Evrafen.Toolbox.ToBytes(tmp, ref packet, offset); offset += 2;
                    System.Buffer.BlockCopy(myCoder.GetBytes(s.desc), 0, packet, offset, tmp);
                    offset += tmp;
                }
                return size;
            }
        }

        /// <summary>
        /// The SetGlobal methods pass the value to each sensor currently in SensorList, in list
        /// order.
        /// </summary>
        public void SetGlobalBand(byte band)
        {
            foreach (Sensor s in SensorList)
            {
                s.SetBand(band);
            }
        }
        public void SetGlobalAutoThreshold(byte auto)
        {
            foreach (Sensor s in SensorList)
            {
                s.SetAutoThreshold(auto);
            }
        }
        public void SetGlobalManualThreshold(ushort threshold)
        {
            foreach (Sensor s in SensorList)
            {
                s.SetManualThreshold(threshold);
            }
        }
        public void SetGlobalOutput(byte mode)
        {
            foreach (Sensor s in SensorList)
            {
                s.SetOutput(mode);
            }
        }

        private void WatchDog_Tick(object sender, System.EventArgs e)
        {
            UDP udp = null;
            string new_ip;
            new_ip = "";
            bool first = true;

            foreach (Sensor s in SensorList)
            {
                if (s.NoResponse)
                {
                    // Each silent sensor is disconnected before it is reconnected; the sensor
                    // list is only looked up once per tick, for the first silent sensor.
                    s.Disconnect();
                    if (first)
                    {
                        udp = new UDP();
                        udp.LoadMacList();
                        first = false;
                    }
                    // When no address is found, the sensor stays disconnected and the database is
                    // not written. It is tried again on a later tick if it still reports
                    // NoResponse.
                    if (udp.RetrieveIP(s.mac, ref new_ip))
                    {
                        // The found address replaces s.ip before Connect, so both the sensor list
                        // packet and the database carry the new address.
                        s.ip = new_ip;
                        if (s.Connect())
                        {
                            db.UpdateSensor(s.mac, s.name, s.desc, new_ip, "", 1, 0, 0, 1);
                        }
                        else
                        {
                            db.UpdateSensor(s.mac, s.name, s.desc, new_ip, "", 1, 0, 0, 0);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
