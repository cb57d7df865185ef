using System.Diagnostics;

namespace Alpha.Util.Log
{
    /// <summary>
    /// The application's logger: one shared instance; messages go to the trace listeners with their level.
    /// </summary>
    public class MyLog
    {
        private static readonly MyLog log = new MyLog();

        public static MyLog getLog()
        {
            return log;
        }

        public void Debug(string message)
        {
            Trace.WriteLine(message, "DEBUG");
        }
    }
}
