using System;
using System.Diagnostics;
using System.IO;

namespace Squirrels
{
    /// <summary>
    /// The log of the CLR wrapper: each line at or above the logging level goes to "Reflector 4.log" in the
    /// data folder, and to the console or the debug output when they are enabled.
    /// </summary>
    public static class CLRLogger
    {
        /// <summary>
        /// Guards LogFile and the output calls, so lines from different threads are not
        /// interleaved.
        /// </summary>
        private static readonly object Sync = new object();

        private static LogLevel Level = LogLevel.I;

        private static bool UseConsole;

        private static bool UseSystemOutput;

        private static string LogFile;

        public static void D(string tag, string message)
        {
            Write(LogLevel.D, tag, message);
        }

        public static void E(string tag, string message)
        {
            Write(LogLevel.E, tag, message);
        }

        public static void I(string tag, string message)
        {
            Write(LogLevel.I, tag, message);
        }

        public static void V(string tag, string message)
        {
            Write(LogLevel.V, tag, message);
        }

        public static void W(string tag, string message)
        {
            Write(LogLevel.W, tag, message);
        }

        public static void EnableConsoleOutput()
        {
            UseConsole = true;
        }

        public static void EnableSystemOutput()
        {
            UseSystemOutput = true;
        }

        public static void SetLoggingLevel(LogLevel level)
        {
            Level = level;
        }

        public static void Start(LogLevel level)
        {
            Level = level;
            // Level is set first, so this line is itself filtered by the new level.
            Write(LogLevel.I, "LOGGER", "Logging started");
        }

        /// <summary>
        /// Chooses the folder of the log file (the data folder the wrapper was set up with).
        /// </summary>
        public static void SetLogFolder(string folder)
        {
            lock (Sync)
            {
                // No check on folder; a null folder makes Path.Combine throw
                // ArgumentNullException.
                LogFile = Path.Combine(folder, "Reflector 4.log");
            }
        }

        private static void Write(LogLevel level, string tag, string message)
        {
            // Levels compare by enum value. A message is written only when its value is at most
            // the set level's value.
            if (level > Level)
            {
                return;
            }

            // The timestamp is taken before waiting for the lock, so file order can differ
            // slightly from timestamp order.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + tag + ": " + message;
            lock (Sync)
            {
                if (UseConsole)
                {
                    Console.WriteLine(line);
                }

                if (UseSystemOutput)
                {
                    Debug.WriteLine(line);
                }

                // Until SetLogFolder is called, lines reach only the console and debug output.
                if (LogFile == null)
                {
                    return;
                }

                // Only IOException is swallowed. Others, such as UnauthorizedAccessException,
                // still reach the caller.
                try
                {
                    // Runs on every write, so a deleted log folder is created again.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
