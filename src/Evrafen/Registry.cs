/*
 * Reads and writes named settings under one current-user key. Restore returns the default it is
 * given when the key or the value is absent. Save creates the key when needed.
 */
namespace Evrafen.Registry
{
    /// <summary>
    /// Settings live under one key, HKEY_CURRENT_USER\Software\Evrafen. A missing value reads as
    /// the default.
    /// </summary>
    public static class Restore
    {
        public const string KEY = "Software\\Evrafen";

        public static int Read(string name, int value)
        {
            // Convert accepts a value stored as text, so "12" reads as 12. Text that is not a
            // number throws a FormatException.
            return System.Convert.ToInt32(Read(name, (object)value));
        }

        public static string Read(string name, string value)
        {
            return System.Convert.ToString(Read(name, (object)value));
        }

        private static object Read(string name, object value)
        {
            // Opened read-only. The result is null when the key does not exist.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KEY))
            {
                if (key == null)
                    return value;
                return key.GetValue(name, value);
            }
        }
    }

    public static class Save
    {
        public static void Write(string name, int value)
        {
            Write(name, (object)value);
        }

        public static void Write(string name, string value)
        {
            Write(name, (object)value);
        }

        private static void Write(string name, object value)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Restore.KEY))
            {
                key.SetValue(name, value);
            }
        }
    }
}
