/*
 * Wraps a single SQLite connection to a file whose path comes from the DatabaseName registry
 * setting. The first Open on a missing file creates every table and view. Each table starts with a
 * seed row of Id 0, and new rows take MAX(Id)+1 as their Id. Times are stored as DateTime ticks,
 * and the report queries group them into fixed-size buckets. Most methods log SQLite errors to
 * Evrafen.Status and return -1 or null instead of throwing, and text values are bound as @p0, @p1
 * parameters in argument order.
 */
namespace Evrafen.Data
{
    public class Database
    {
        public const int DT_CALL = 1;
        public const int DT_TEXT = 2;
        public const int DT_REG = 3;

        public const int SS_UNAVAILABLE = 0;
        public const int SS_ACTIVE = 1;

        private System.Data.SQLite.SQLiteDataAdapter DB;

        private bool InTransaction;

        #region Time
        /// <summary>
        /// DateTime ticks are 100 ns, so each constant is a multiple of that unit. For example,
        /// MINUTE_TICKS = 60 × SECOND_TICKS = 600,000,000. These are meant as the units argument of
        /// the report methods.
        /// </summary>
        public const long TICK = 1; // 1 tick
        public const long USEC_TICKS = 10 * TICK;
        public const long MSEC_TICKS = 10000 * TICK;
        public const long SECOND_TICKS = 10000000 * TICK;
        public const long MINUTE_TICKS = 600000000 * TICK;
        public const long HOUR_TICKS = 36000000000 * TICK;
        public const long DAY_TICKS = 864000000000 * TICK;
        #endregion

        #region Database Properties
        /// <summary>
        /// The path is read from the registry on every access and defaults to ehdata100.hdb in the
        /// current working directory. Assigning it writes the registry, so the Database(string)
        /// path persists for later default constructions.
        /// </summary>
        private string DatabaseName
        {
            get
            {
                string default_pathname;
                default_pathname = System.Environment.CurrentDirectory + "\\ehdata100.hdb";
                return Evrafen.Registry.Restore.Read("DatabaseName", default_pathname);
            }
            set { Registry.Save.Write("DatabaseName", value); }
        }

        private string CT_ACCOUNT = "CREATE TABLE ACCOUNT(Id INTEGER," +
                                 "UserId CHAR(20)," +
                                 "Password CHAR(20)," +
                                 "AccessType INTEGER," +
                                 "Email CHAR(128)," +
                                 "AlertType INTEGER," +
                                 "Login INTEGER," +
                                 "Deleted INTEGER," +
                                 "Created BIGINT," +
                                 "Updated BIGINT)";

        private string CT_SENSOR = "CREATE TABLE SENSOR(Id INTEGER," +
                                 "SerialNumber CHAR(16)," +
                                 "Name CHAR(20)," +
                                 "Description CHAR(256)," +
                                 "IP CHAR(20)," +
                                 "MAC CHAR(20)," +
                                 "Firmware CHAR(20)," +
                                 "RegCode CHAR(20)," +
                                 "Auto_Threshold INTEGER," +
                                 "Threshold INTEGER," +
                                 "Output_Mode INTEGER," +
                                 "State INTEGER," +
                                 "Deleted INTEGER," +
                                 "Created BIGINT," +
                                 "Updated BIGINT)";

        private string CT_DATA = "CREATE TABLE DATA(Id INTEGER," +
                                 "Sensor INTEGER," +
                                 "DataType INTEGER," +
                                 "Frequency INTEGER," +
                                 "Power INTEGER," +
                                 "Threshold INTEGER," +
                                 "Auto_Threshold INTEGER," +
                                 "Created BIGINT)";

        /// <summary>
        /// The detection reports read these views over DATA, without the seed row.
        /// </summary>
        private string CV_MAIN = "CREATE VIEW main AS SELECT Created AS tick FROM DATA WHERE Id>0";
        private string CV_DETECT = "CREATE VIEW detect AS SELECT Created AS tick,DataType AS type FROM DATA WHERE Id>0";
        #endregion

        System.Data.SQLite.SQLiteConnection SqlConnect = new System.Data.SQLite.SQLiteConnection();
        System.Data.DataSet DS = new System.Data.DataSet();
        System.Data.DataTable DT = new System.Data.DataTable();

        #region Database Object
        public Database()
        {
            Open();
        }

        public Database(string s)
        {
            DatabaseName = s;
            Open();
        }

        public void Open()
        {
            bool databaseExists;
            // When the connection is already open this does nothing. Otherwise the existence check
            // has to come before SqlConnect.Open, because opening a missing SQLite file creates it
            // empty and the tables would never be built.
            if (SqlConnect.State != System.Data.ConnectionState.Open)
            {
                databaseExists = System.IO.File.Exists(DatabaseName);
                SqlConnect.ConnectionString = "Data Source=" + DatabaseName;
                SqlConnect.Open();
                if (!databaseExists)
                {
                    CreateTables();
                    Evrafen.Status.Add("DATABASE",
                        "Database did not exist. Empty database created.");
                }
            }
        }

        public void Close()
        {
            SqlConnect.Close();
        }
        #endregion

        #region Database utilities
        /// <summary>
        /// Unlike ExecuteNonQuery, errors are not caught here, so callers catching
        /// SQLiteException see them.
        /// </summary>
        public System.Data.DataTable ExecuteQuery(string sql)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(SqlConnect);
            cmd.CommandText = sql;
            System.Data.SQLite.SQLiteDataReader reader = cmd.ExecuteReader();
            dt.Load(reader);
            reader.Close();
            return dt;
        }

        private System.Data.DataTable ExecuteQuery(string sql, params string[] values)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(SqlConnect);
            cmd.CommandText = sql;
            AddParameters(cmd, values);
            System.Data.SQLite.SQLiteDataReader reader = cmd.ExecuteReader();
            dt.Load(reader);
            reader.Close();
            return dt;
        }

        /// <summary>
        /// Returns the affected row count, or -1 when the connection is not open or a
        /// SQLiteException was logged.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            try
            {
                if (SqlConnect.State == System.Data.ConnectionState.Open)
                {
                    System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(SqlConnect);
                    cmd.CommandText = sql;
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Evrafen.Status.Add("DATABASE", e.ToString());
            }
            return -1;
        }

        private int ExecuteNonQuery(string sql, params string[] values)
        {
            try
            {
                if (SqlConnect.State == System.Data.ConnectionState.Open)
                {
                    System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(SqlConnect);
                    cmd.CommandText = sql;
                    AddParameters(cmd, values);
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Evrafen.Status.Add("DATABASE", e.ToString());
            }
            return -1;
        }

        private void AddParameters(System.Data.SQLite.SQLiteCommand cmd, string[] values)
        {
            if (values == null)
                return;
            for (int n = 0; n < values.Length; n++)
            {
                // A null value is bound as an empty string, not as SQL NULL.
                cmd.Parameters.AddWithValue("@p" + n, values[n] ?? "");
            }
        }

        /// <summary>
        /// The InTransaction flag rejects a nested BEGIN or an unmatched COMMIT with -1, without
        /// sending any SQL.
        /// </summary>
        public int BeginTransaction()
        {
            if (InTransaction)
                return -1;
            InTransaction = true;
            return ExecuteNonQuery("BEGIN");
        }

        public int Commit()
        {
            if (!InTransaction)
                return -1;
            InTransaction = false;
            return ExecuteNonQuery("COMMIT");
        }

        /// <summary>
        /// Each table gets a row with Id 0 so MAX(Id) is never null; the list queries skip it with
        /// ID&gt;0. The admin account is then inserted with Id 1 and access 0xff (Administrator), its
        /// password read from the setting AdminPassword.
        /// </summary>
        public void CreateTables()
        {
            AddTable(CT_ACCOUNT);
            // Seed account: Id 0, empty user id, password and email, with alert type 0 and access
            // type 0.
            InsertUserAccount(0, "", "", "", 0, 0);
            InsertUserAccount("admin", Evrafen.Registry.Restore.Read("AdminPassword", "password"), "", 0, 0xff);
            AddTable(CT_SENSOR);
            InsertSensor(0, "", "", "", "", "", "", "", 0, 0, 0, 0);
            AddTable(CT_DATA);
            InsertData(0, 0, 0, 0, 0, 0, 0);
            // The views are created after DATA because they select from it.
            AddTable(CV_MAIN);
            AddTable(CV_DETECT);
        }

        public void AddTable(string sql)
        {
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Text values are parameters, while the numbers are written into the SQL text. Created and
        /// Updated get the same tick value. Returns 1 on success or -1 on failure.
        /// </summary>
        public int InsertUserAccount(int index, string userid, string password, string email,
                              int alert_type, int access_type)
        {
            System.DateTime ct = System.DateTime.Now;
            string sql = "INSERT INTO ACCOUNT (Id,UserId,Password,AccessType,Email,AlertType,Login,Deleted,Created,Updated) VALUES(" +
                index + ",@p0,@p1," + access_type + ",@p2," + alert_type + ",0,0," + ct.Ticks + "," + ct.Ticks + ")";
            return ExecuteNonQuery(sql, userid, password, email);
        }
        public int InsertUserAccount(string userid, string password, string email,
                              int alert_type, int access_type)
        {
            // The seed row keeps MAX(Id) at 0 or higher, so the first real account gets Id 1.
            int newid = GetMaxID("ACCOUNT") + 1;
            return InsertUserAccount(newid, userid, password, email, alert_type, access_type);
        }

        public int InsertSensor(int index, string sn, string name, string desc, string ip,
                                string mac, string fw, string regcode,
                                int auto_threshold, int threshold, int output_mode, int state)
        {
            System.DateTime ct = System.DateTime.Now;
            string sql = "INSERT INTO SENSOR (Id,SerialNumber,Name,Description,IP,MAC,Firmware,RegCode,Auto_Threshold,Threshold,Output_Mode,State,Deleted,Created,Updated) VALUES(" +
                index + ",@p0,@p1,@p2,@p3,@p4,@p5,@p6," +
                auto_threshold + "," + threshold + "," + output_mode + "," + state + ",0," + ct.Ticks + "," + ct.Ticks + ")";
            return ExecuteNonQuery(sql, sn, name, desc, ip, mac, fw, regcode);
        }
        public int InsertSensor(string sn, string name, string desc, string ip,
                                        string mac, string fw, string regcode,
                                        int auto_threshold, int threshold, int output_mode, int state)
        {
            int newid = GetMaxID("SENSOR") + 1;
            return InsertSensor(newid, sn, name, desc, ip, mac, fw, regcode,
                                auto_threshold, threshold, output_mode, state);
        }

        public int UpdateSensor(string mac, string name, string desc, string ip, string fw,
                                int auto_threshold, int threshold, int output_mode, int state)
        {
            System.DateTime ct = System.DateTime.Now;
            string sql = "update sensor set name=@p0,description=@p1,ip=@p2,firmware=@p3,Auto_Threshold=" +
                auto_threshold + ",Threshold=" + threshold + ",Output_Mode=" + output_mode + ",state=" + state + ",updated=" + ct.Ticks +
                " where mac=@p4";
            return ExecuteNonQuery(sql, name, desc, ip, fw, mac);
        }

        public bool SensorExists(string mac)
        {
            // count(*) always returns exactly one row, so reading Rows[0] is valid even when no
            // sensor matches.
            string sql = "select count(*) from sensor where mac=@p0";
            System.Data.DataTable dt = ExecuteQuery(sql, mac);
            System.Data.DataRow dr = dt.Rows[0];
            if (System.Convert.ToInt16(dr[0]) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This removes the row outright, whereas RemoveUserAccount only sets deleted=1.
        /// </summary>
        public int DeleteSensor(string mac)
        {
            string sql = "delete from sensor where mac=@p0";
            return ExecuteNonQuery(sql, mac);
        }

        public int InsertData(int index, int sensor, int type, int frequency, int power,
                              int threshold, int auto_threshold)
        {
            System.DateTime ct = System.DateTime.Now;
            // Every value is an integer written into the SQL text, so no parameters are bound.
            string sql = "INSERT INTO DATA (Id,Sensor,DataType,Frequency,Power,Threshold,Auto_Threshold,Created) VALUES(" +
                index + "," + sensor + "," + type + ","+ frequency + "," + power + ","
                + threshold + "," + auto_threshold + "," + ct.Ticks + ")";
            return ExecuteNonQuery(sql);
        }
        public int InsertData(int sensor, int type, int frequency, int power,int threshold, int auto_threshold)
        {
            int newid = GetMaxID("DATA") + 1;
            return InsertData(newid, sensor, type, frequency, power, threshold, auto_threshold);
        }
        #endregion


        #region Quick call
        public int GetMaxID(string table)
        {
            int maxid;
            try
            {
                maxid = 0;
                // MAX returns a single row, so the loop runs once. The table name is put directly
                // into the SQL text, so callers pass one of the fixed table names.
                System.Data.DataTable dt = ExecuteQuery("SELECT MAX(Id) FROM " + table);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    maxid = System.Convert.ToInt32(dr[0]);
                }
                dt.Dispose();
                return maxid;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Evrafen.Status.Add("DATABASE", e.ToString());
            }
            return -1;
        }

        public System.Data.DataTable DetectionReport(System.DateTime from,
                                                     System.DateTime to,
                                                     long interval, long units)
        {
            System.Data.DataTable dt;
            long ifactor;
            string sql;
            try
            {
                // Rows are grouped into buckets of interval × units ticks by integer division.
                // Example: interval 15 with units MINUTE_TICKS gives ifactor 9,000,000,000, and a
                // row at tick T falls in bucket T / ifactor. Column a is that bucket number, so a
                // × ifactor is the bucket's start tick. BETWEEN includes both ends of the range.
                ifactor = interval * units;
                sql = "select tick/" + ifactor + " as a,count(*) from main where tick between " +
                    from.Ticks + " and " + to.Ticks + " group by a order by a asc";
                dt = ExecuteQuery(sql);
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Evrafen.Status.Add("DATABASE", e.ToString());
            }
            return null;
        }

        public System.Data.DataTable DetectionTypeReport(System.DateTime from,
                                                     System.DateTime to,
                                                     long interval, long units, int type)
        {
            System.Data.DataTable dt;
            long ifactor;
            string sql;
            try
            {
                // This is the same bucketing as DetectionReport, restricted to rows whose DataType
                // equals type.
                ifactor = interval * units;
                sql = "select tick/" + ifactor + " as a,count(*) from detect where tick between " +
                    from.Ticks + " and " + to.Ticks + " and type=" + type + " group by a order by a asc";
                dt = ExecuteQuery(sql);
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Evrafen.Status.Add("DATABASE", e.ToString());
            }
            return null;
        }

        public System.Data.DataTable GetUserAccounts()
        {
            try
            {
                // ID>0 skips the seed row, and deleted=0 hides soft-deleted accounts.
                System.Data.DataTable dt = ExecuteQuery("select * from account where ID>0 and deleted=0");
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return null;
        }
        public System.Data.DataTable GetSensors()
        {
            try
            {
                System.Data.DataTable dt = ExecuteQuery("select * from sensor where ID>0 and deleted=0");
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return null;
        }
        public System.Data.DataTable GetAlertAddresses()
        {
            try
            {
                // Only accounts with a nonzero AlertType are returned, for example Email (1).
                System.Data.DataTable dt = ExecuteQuery("select Email from account where ID>0 and AlertType>0 and deleted=0");
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return null;
        }

        public System.Data.DataTable GetUserAccount(int id)
        {
            try
            {
                System.Data.DataTable dt = ExecuteQuery("select * from account where ID=" + id + " and deleted=0");
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return null;
        }
        public System.Data.DataTable GetUserAccount(string userid)
        {
            try
            {
                System.Data.DataTable dt = ExecuteQuery("select * from account where UserId=@p0 and deleted=0", userid);
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return null;
        }
        /// <summary>
        /// This is a soft delete that sets deleted=1, so the account disappears from the deleted=0
        /// queries while its row remains. The returned table is empty.
        /// </summary>
        public System.Data.DataTable RemoveUserAccount(int id)
        {
            try
            {
                System.Data.DataTable dt = ExecuteQuery("update account set deleted=1 where ID=" + id);
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return null;
        }

        public int Login(string userid)
        {
            int rv = -1;
            try
            {
                // Rows are matched on UserId alone, so deleted accounts with the same user id are
                // marked too. Returns the row count, or -1.
                rv = ExecuteNonQuery("update account set login=1 where UserId=@p0", userid);
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return rv;
        }

        public int Logout(string userid)
        {
            int rv = -1;
            try
            {
                rv = ExecuteNonQuery("update account set login=0 where UserId=@p0", userid);
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return rv;
        }

        public System.Data.DataTable LogoutAll()
        {
            try
            {
                // This clears the login flag on every row, including the seed row and deleted
                // accounts.
                System.Data.DataTable dt = ExecuteQuery("update account set login=0");
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Status.Add("DATABASE", e.ToString());
            }
            return null;
        }
        
        #endregion

        /// <summary>
        /// The range is given in raw ticks. The query reads the DATA table directly, not a view, so
        /// the seed row (frequency 0) is dropped by frequency&lt;&gt;0 rather than by Id&gt;0.
        /// Errors appear in a message box rather than in Evrafen.Status.
        /// </summary>
        public System.Data.DataTable FrequencyReport(long from_ticks,long to_ticks)
        {
            string sql;
            System.Data.DataTable dt;
            try
            {
                sql = "select frequency as a,count(*) from data where created between " +
                   from_ticks + " and " + to_ticks + " and frequency<>0 group by a order by a asc";
                dt = ExecuteQuery(sql);
                return dt;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
            return null;
        }
    }
}
