/*
 * Checks the Database class against a new file in the temp folder for each test. It covers the
 * tables and admin row a new file gets, account listing, lookup, removal and login flags, sensor
 * rows keyed by MAC, and the counts that the report queries return for inserted readings. Each
 * test makes its own database through Helpers.NewDatabase and closes it, so the tests share no
 * rows. The admin-password test also writes a registry value, which it deletes in a finally block.
 */
using System;
using System.Data;
using Evrafen.Data;
using Xunit;

public class DatabaseTests
{
    [Fact]
    public void NewFileGetsItsTablesAndTheAdminAccount()
    {
        Database db = Helpers.NewDatabase();
        // sqlite_master lists the file's tables, and ordering by name fixes which table sits in
        // each position compared below.
        DataTable tables = db.ExecuteQuery("select name from sqlite_master where type='table' order by name");
        Assert.Equal(new[] { "ACCOUNT", "DATA", "SENSOR" }, new[] { tables.Rows[0][0], tables.Rows[1][0], tables.Rows[2][0] });

        // The admin row exists as soon as the file is created and has Id 1, so the accounts
        // inserted in the next test get Ids from 2 up.
        DataRow admin = db.GetUserAccount("admin").Rows[0];
        Assert.Equal(1L, Convert.ToInt64(admin["Id"]));
        Assert.Equal("Administrator", AccessType.GetString(Convert.ToInt32(admin["AccessType"])));
        // An access or alert code with no mapping, here 7 and 9, gives back an empty string
        // instead of throwing.
        Assert.Equal("", AccessType.GetString(7));
        Assert.Equal("", AlertType.GetString(9));
        db.Close();

        // The admin password is a setting.
        Evrafen.Registry.Save.Write("AdminPassword", "Kf8-q2");
        try
        {
            db = Helpers.NewDatabase();
            Assert.Equal("Kf8-q2", db.GetUserAccount("admin").Rows[0]["Password"]);
            db.Close();
        }
        finally
        {
            // Deleting the value in finally keeps it from reaching later tests even when the
            // assertion above fails; OpenSubKey needs true to open the key writable for
            // DeleteValue.
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Evrafen.Registry.Restore.KEY, true).DeleteValue("AdminPassword");
        }
    }

    [Fact]
    public void AccountsAreListedFetchedRemovedAndLoggedInAndOut()
    {
        Database db = Helpers.NewDatabase();
        // After the admin row, the first inserted account gets Id 2 and the second gets Id 3; the
        // Id lookups below and RemoveUserAccount(3) depend on this.
        db.InsertUserAccount("ann", "pw", "ann@example.com", AlertType.Email, AccessType.Basic);
        db.InsertUserAccount("bob", "pw", "bob@example.com", AlertType.None, AccessType.Basic);
        Assert.Equal(3, db.GetUserAccounts().Rows.Count);
        Assert.Equal("ann", db.GetUserAccount(2).Rows[0]["UserId"]);
        Assert.Equal(3L, Convert.ToInt64(db.GetUserAccount("bob").Rows[0]["Id"]));
        Assert.Equal(0, db.GetUserAccount("nobody").Rows.Count);

        // Only the account inserted with AlertType.Email is returned; the one with AlertType.None
        // and the admin are left out.
        DataTable alerts = db.GetAlertAddresses();
        Assert.Equal(1, alerts.Rows.Count);
        Assert.Equal("ann@example.com", alerts.Rows[0]["Email"]);

        // Login sets one account's Login column to 1 and Logout resets only that account, while
        // LogoutAll clears it for every row.
        db.Login("ann");
        db.Login("bob");
        Assert.Equal(1L, Convert.ToInt64(db.GetUserAccount("ann").Rows[0]["Login"]));
        db.Logout("ann");
        Assert.Equal(0L, Convert.ToInt64(db.GetUserAccount("ann").Rows[0]["Login"]));
        Assert.Equal(1L, Convert.ToInt64(db.GetUserAccount("bob").Rows[0]["Login"]));
        db.LogoutAll();
        Assert.Equal(0L, Convert.ToInt64(db.GetUserAccount("bob").Rows[0]["Login"]));

        // RemoveUserAccount takes the numeric Id rather than the user name, so 3 removes the
        // second inserted account.
        db.RemoveUserAccount(3);
        Assert.Equal(2, db.GetUserAccounts().Rows.Count);
        Assert.Equal(0, db.GetUserAccount(3).Rows.Count);
        db.Close();
    }

    [Fact]
    public void SensorsAreInsertedUpdatedByMacAndDeleted()
    {
        Database db = Helpers.NewDatabase();
        Assert.Equal(0, db.GetSensors().Rows.Count);
        // The MAC is the key that SensorExists, UpdateSensor and DeleteSensor use to find the row.
        db.InsertSensor("SN1", "Roof", "North", "127.0.0.9", "00-20-4A-00-00-01", "", "", 0, 0, 0, 0);
        Assert.True(db.SensorExists("00-20-4A-00-00-01"));
        Assert.False(db.SensorExists("00-20-4A-00-00-02"));

        // The update is addressed by MAC, and afterwards Name, Description, IP and State hold the
        // new values, with State compared as a long.
        db.UpdateSensor("00-20-4A-00-00-01", "Gate", "South", "127.0.0.2", "", 1, 0, 0, 1);
        DataRow row = db.GetSensors().Rows[0];
        Assert.Equal(new object[] { "Gate", "South", "127.0.0.2", 1L },
                     new object[] { row["Name"], row["Description"], row["IP"], Convert.ToInt64(row["State"]) });

        db.DeleteSensor("00-20-4A-00-00-01");
        Assert.False(db.SensorExists("00-20-4A-00-00-01"));
        Assert.Equal(0, db.GetSensors().Rows.Count);
        db.Close();
    }

    [Fact]
    public void ReportsCountTheReadingsInserted()
    {
        Database db = Helpers.NewDatabase();
        // The window reaches one minute before and after the inserts, so all four rows, stamped
        // with the current time, fall inside it.
        DateTime from = DateTime.Now.AddMinutes(-1);
        db.InsertData(1, Database.DT_CALL, 915, 600, 500, 0);
        db.InsertData(1, Database.DT_TEXT, 915, 700, 500, 0);
        db.InsertData(1, Database.DT_TEXT, 433, 650, 500, 0);
        db.InsertData(1, Database.DT_REG, 0, 650, 500, 0);
        DateTime to = DateTime.Now.AddMinutes(1);

        // FrequencyReport takes raw ticks and returns frequency and count in ascending order; the
        // DT_REG row with frequency 0 does not appear, which leaves 433 with 1 and 915 with 2.
        DataTable freq = db.FrequencyReport(from.Ticks, to.Ticks);
        Assert.Equal(2, freq.Rows.Count);
        Assert.Equal(new long[] { 433, 1, 915, 2 }, new[] { Convert.ToInt64(freq.Rows[0][0]), Convert.ToInt64(freq.Rows[0][1]),
                                                          Convert.ToInt64(freq.Rows[1][0]), Convert.ToInt64(freq.Rows[1][1]) });

        // The report groups sensor 1's rows into buckets DAY_TICKS wide, keyed by Ticks /
        // DAY_TICKS, so the four rows inserted today form one bucket with count 4.
        DataTable detect = db.DetectionReport(from, to, 1, Database.DAY_TICKS);
        Assert.Equal(1, detect.Rows.Count);
        Assert.Equal(DateTime.Now.Ticks / Database.DAY_TICKS, Convert.ToInt64(detect.Rows[0][0]));
        Assert.Equal(4L, Convert.ToInt64(detect.Rows[0][1]));

        // DetectionTypeReport counts only rows of the given type, so the two DT_TEXT rows give 2.
        DataTable text = db.DetectionTypeReport(from, to, 1, Database.DAY_TICKS, Database.DT_TEXT);
        Assert.Equal(2L, Convert.ToInt64(text.Rows[0][1]));
        db.Close();
    }
}
