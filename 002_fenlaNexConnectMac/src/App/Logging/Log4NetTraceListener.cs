/*
 * Forwards Trace output to the log4net logger named Trace. Both Write and WriteLine log at Debug,
 * so even Trace warnings arrive as Debug entries.
 */
using System.Diagnostics;
using log4net;

namespace fenlaNex.Connect.App.Logging
{
    /// <summary>
    /// Leitet Meldungen von System.Diagnostics.Trace an log4net weiter.
    /// </summary>
    public class Log4NetTraceListener : TraceListener
    {
        private static readonly ILog Log = LogManager.GetLogger("Trace");

        public override void Write(string message)
        {
            Log.Debug(message);
        }

        public override void WriteLine(string message)
        {
            Log.Debug(message);
        }
    }
}
