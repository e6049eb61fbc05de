namespace Evrafen
{
    /// <summary>
    /// Status lines of the program: one line per call on standard output, with the time, the
    /// source and the message.
    /// </summary>
    public static class Status
    {
        public static void Add(string source, string message)
        {
            System.Console.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + source + ": " + message);
        }
    }
}
