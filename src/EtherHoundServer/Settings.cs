/*
 * Holds server settings in static members. Band, NewBand, AlertThreshold and DropThreshold are
 * persisted through Evrafen.Registry: each getter reads the stored value again on every access,
 * passing the cached field as the default, and each setter updates the field and writes it back.
 * Sound and BandList are plain in-memory fields and are not saved.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace EtherHoundServer
{
    public static class Settings
    {
        static byte _Band = 0;
        public static byte Band
        {
            get
            {
                // The cached field is the fallback, so with nothing stored this returns the last
                // known value, which starts at 0.
                _Band = (byte) Evrafen.Registry.Restore.Read("Band", (short)_Band);
                return _Band;
            }
            set
            {
                _Band = value;
                Evrafen.Registry.Save.Write("Band", (int)_Band);
            }
        }

        static byte _NewBand = 0;
        public static byte NewBand
        {
            get
            {
                _NewBand = (byte)Evrafen.Registry.Restore.Read("NewBand", (short)_NewBand);
                return _NewBand;
            }
            set
            {
                _NewBand = value;
                Evrafen.Registry.Save.Write("NewBand", (int)_NewBand);
            }
        }

        /// <summary>
        /// 500 is returned until a stored value exists; DropThreshold below falls back to 300 the
        /// same way.
        /// </summary>
        static int _AlertThreshold = 500;
        public static int AlertThreshold
        {
            get
            {
                _AlertThreshold = Evrafen.Registry.Restore.Read("AlertThreshold", _AlertThreshold);
                return _AlertThreshold;
            }
            set
            {
                _AlertThreshold = value;
                Evrafen.Registry.Save.Write("AlertThreshold", _AlertThreshold);
            }
        }

        static int _DropThreshold = 300;
        public static int DropThreshold
        {
            get
            {
                _DropThreshold = Evrafen.Registry.Restore.Read("DropThreshold", _DropThreshold);
                return _DropThreshold;
            }
            set
            {
                _DropThreshold = value;
                Evrafen.Registry.Save.Write("DropThreshold", _DropThreshold);
            }
        }

        /// <summary>
        /// Not persisted; it resets to true on each start.
        /// </summary>
        public static bool Sound = true;

        public static List<BandItem> BandList = new List<BandItem>();
    }
}
