/*
 * A static facade that hands every call straight to CLRLogger without changes. D, E, I, V and W
 * log a message under a tag, and the remaining methods start the logger, set its level or enable
 * output.
 */
namespace Squirrels
{
    public static class Logger
    {
        public static void D(string tag, string message)
        {
            CLRLogger.D(tag, message);
        }

        public static void E(string tag, string message)
        {
            CLRLogger.E(tag, message);
        }

        public static void I(string tag, string message)
        {
            CLRLogger.I(tag, message);
        }

        public static void V(string tag, string message)
        {
            CLRLogger.V(tag, message);
        }

        public static void W(string tag, string message)
        {
            CLRLogger.W(tag, message);
        }

        public static void EnableConsoleOutput()
        {
            CLRLogger.EnableConsoleOutput();
        }

        public static void EnableSystemOutput()
        {
            CLRLogger.EnableSystemOutput();
        }

        public static void SetLoggingLevel(LogLevel level)
        {
            CLRLogger.SetLoggingLevel(level);
        }

        /// <summary>
        /// Sets the starting level; SetLoggingLevel goes to the same CLRLogger to change it.
        /// </summary>
        public static void Start(LogLevel level)
        {
            CLRLogger.Start(level);
        }
    }
}
