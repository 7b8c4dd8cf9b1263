using System;
using System.Diagnostics;

namespace Dravevio.NextGenAP.Core.Models
{
    /// <summary>
    /// Writes log lines with a timestamp to the trace listeners.
    /// </summary>
    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public void Log(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }

        /// <summary>
        /// Logs an error: its message and its details (e.g. the exception text).
        /// </summary>
        public void Error(string details, string message)
        {
            Log("ERROR " + message + Environment.NewLine + details);
        }
    }
}
