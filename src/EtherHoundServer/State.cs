/*
 * Holds server-wide status in static fields that any code can read or change, with integer code
 * constants for the mode and validation status, and declares delegate types for handlers of
 * packets and of scan, focus and information events.
 */
using System;

namespace EtherHoundServer
{
	public static class State
	{
		/// <summary>
		/// Mode codes kept in Current and Last; they reuse the values 0 to 3 of the VS_ codes, so
		/// the two sets must not be mixed.
		/// </summary>
		public const int STATE_NONE = 0;
		public const int STATE_REALTIME = 1;
		public const int STATE_STATISTICS = 2;
		public const int STATE_MESSAGE = 3;

		public const int VS_UNLOADED = 0;
		public const int VS_LOADED = 1;
		public const int VS_INVALID = 2;
		public const int VS_VALID = 3;

		public static int Current = STATE_NONE;
		public static int Last = STATE_NONE;

		public static int RegCount = 0;
		public static int TextCount = 0;
		public static int CallCount = 0;

		public static int CurrentBand = 0;
		public static int CurrentFrequency = 0;
		public static int LastDetectedFrequency = 0;

		/// <summary>
		/// Unsigned 64-bit counters, which wrap to zero on overflow in the default unchecked
		/// context.
		/// </summary>
		public static UInt64 DataCount = 0;
		public static UInt64 DatabaseCount = 0;

		public static int Validation = VS_UNLOADED;

		public static String Identification = "EtherHound Server v1.00";

		public static String LogUserID = "";

		public static bool LoggedIn = false;
		public static bool Admin = false;

		/// <summary>
		/// Int16 counts, so each holds at most 32767.
		/// </summary>
		public static Int16 UsersConnected = 0;
		public static Int16 DevicesRegistered = 0;
		public static Int16 DevicesConnected = 0;
	}

	public delegate void PacketHandler(object sender, Packet p);
	public delegate void InformationHandler(object sender);
	public delegate void ScanDataHandler(object sender, ScanData sd);
	public delegate void ScanAllDataHandler(object sender, ScanAllData sad);
	public delegate void FocusDataHandler(object sender, FocusData md);
}
