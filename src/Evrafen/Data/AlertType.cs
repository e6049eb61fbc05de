/*
 * Maps alert types to display names, where only Email (1) has text and both None and unknown
 * values give an empty string.
 */
namespace Evrafen.Data
{
    public static class AlertType
    {
        public const int None = 0;
        public const int Email = 1;
        public static string GetString(int type)
        {
            string s = "";
            switch (type)
            {
                case None: s = ""; break;
                case Email: s = "Email"; break;
                default: s = ""; break;
            }
            return s;
        }
    }
}
