using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EtherHoundServer;
using Evrafen.Data;

static class Helpers
{
    public const string MAC0 = "00-20-4A-00-00-01";
    public const string MAC1 = "00-20-4A-00-00-02";

    static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

    /// <summary>
    /// Under Mono, Forms timers tick only on the first thread that uses Windows Forms, so every
    /// test that uses Forms runs on this one thread, as the server's code runs on its message loop.
    /// </summary>
    static Helpers()
    {
        Thread t = new Thread(() =>
        {
            foreach (Action a in Work.GetConsumingEnumerable())
                a();
        });
        t.IsBackground = true;
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
    }

    public static void OnFormsThread(Action body)
    {
        Exception error = null;
        ManualResetEvent done = new ManualResetEvent(false);
        Work.Add(() =>
        {
            try { body(); }
            catch (Exception e) { error = e; }
            done.Set();
        });
        done.WaitOne();
        if (error != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>
    /// Shuts the sensors down and ends the watchdog timers of a test's SensorCommand and of its
    /// sensors, so that they do not tick in the tests that follow on the same thread.
    /// </summary>
    public static void Shutdown(SensorCommand sc)
    {
        sc.Shutdown();
        DisposeWatchDog(sc);
        foreach (Sensor s in sc.SensorList)
            DisposeWatchDog(s);
    }

    public static void DisposeWatchDog(object o)
    {
        FieldInfo f = o.GetType().GetField("WatchDog", BindingFlags.NonPublic | BindingFlags.Instance);
        ((System.Windows.Forms.Timer)f.GetValue(o)).Dispose();
    }

    /// <summary>
    /// Pumps messages until done is true or the time is up; returns done.
    /// </summary>
    public static bool Pump(Func<bool> done, int ms = 5000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return done();
    }

    public static Database NewDatabase()
    {
        return new Database(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".hdb"));
    }

    /// <summary>
    /// A new database with one SENSOR row for each MAC, stored at 127.0.0.9, and discovery asked
    /// of this machine.
    /// </summary>
    public static Database NewDatabase(params string[] macs)
    {
        Evrafen.Registry.Save.Write("DiscoveryAddress", "127.0.0.1");
        Database db = NewDatabase();
        for (int i = 0; i < macs.Length; i++)
            db.InsertSensor("", "Sensor" + i, "Desc" + i, "127.0.0.9", macs[i], "", "", 0, 0, 0, 0);
        return db;
    }
}
