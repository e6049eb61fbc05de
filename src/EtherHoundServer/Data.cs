namespace EtherHoundServer
{
    /// <summary>
    /// One focus reading of a sensor; id is the sensor's list position, band and output its last
    /// reported settings.
    /// </summary>
    public class FocusData
    {
        public byte id;
        public ushort frequency;
        public ushort value;
        public ushort trigger_level;
        public byte auto_level;
        public byte band;
        public byte output;
    }

    public class ScanData
    {
        public byte id;
        public ushort frequency;
        public ushort value;
    }

    public class ScanAllData
    {
    }

    public class Packet
    {
    }

    public class BandItem
    {
    }
}
