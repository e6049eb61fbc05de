/*
 * Maps account access levels to display names; None and any unknown level give an empty string.
 */
namespace Evrafen.Data
{
    public static class AccessType
    {
        public const int None = 0;
        public const int Basic = 1;
        /// <summary>
        /// 255 is the 0xff that CreateTables gives the admin account.
        /// </summary>
        public const int Administrator = 255;
        public static string GetString(int type)
        {
            string s = "";
            switch (type)
            {
                case None: s = ""; break;
                case Basic: s = "Basic"; break;
                case Administrator: s = "Administrator"; break;
                default: s = ""; break;
            }
            return s;
        }
    }
}
