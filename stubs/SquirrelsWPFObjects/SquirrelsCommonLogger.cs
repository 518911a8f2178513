// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsCommonLogger, the log
// sink the libraries write to; the app plugs its own logger in through LoggingInstance (ReflectorCommonLogger).
using System.Diagnostics;

namespace SquirrelsWPFObjects
{
    public class SquirrelsCommonLogger
    {
        public enum SquirrelsCommonLoggingLevel
        {
            Error,
            Warning,
            Info,
            Debug,
            Verbose
        }

        /// <summary>The logger that receives every line; when none is set, lines go to Trace.</summary>
        public static SquirrelsCommonLogger LoggingInstance { get; set; }

        public static void WriteLine(string logline)
        {
            WriteLine(logline, SquirrelsCommonLoggingLevel.Info);
        }

        public static void WriteLine(string logline, SquirrelsCommonLoggingLevel level)
        {
            (LoggingInstance ?? new SquirrelsCommonLogger()).Log(logline, level);
            SquirrelsWindowsEnvironment.WriteStartupLog(logline);
        }

        /// <summary>Writes one line; derived loggers route it elsewhere.</summary>
        public virtual void Log(string logline, SquirrelsCommonLoggingLevel level)
        {
            Trace.WriteLine("[" + level.ToString() + "] " + logline);
        }
    }
}
