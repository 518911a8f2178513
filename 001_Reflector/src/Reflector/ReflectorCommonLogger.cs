/*
 * Routes SquirrelsCommonLogger output to Squirrels.Logger under the tag "MANAGED", prefixing each
 * non-empty line with "[UX]". AttachCommonLoggingInstance must be called first; it installs a new
 * instance as the shared LoggingInstance.
 */
namespace Reflector;

using System;
using System.Diagnostics;
using SquirrelsWPFObjects;

public class ReflectorCommonLogger : SquirrelsCommonLogger
{
    #region Class Definitions
    const string LOGTAG = "MANAGED";
    #endregion

    #region Methods
    public static void AttachCommonLoggingInstance()
    {
        SquirrelsCommonLogger.LoggingInstance = new ReflectorCommonLogger();
    }

    public override void Log(string logline, SquirrelsCommonLoggingLevel level)
    {
        // Null or empty lines are dropped without logging.
        if (string.IsNullOrEmpty(logline)) { return; }

        // The check is case-insensitive, so "[ux] text" is kept as is rather than becoming "[UX]
        // [ux] text".
        if (!logline.ToUpper().StartsWith("[UX]"))
        {
            logline = "[UX] " + logline;
        }

        switch (level)
        {
            case SquirrelsCommonLoggingLevel.Debug:
                Squirrels.Logger.D(LOGTAG, logline);
                break;
            case SquirrelsCommonLoggingLevel.Verbose:
                Squirrels.Logger.V(LOGTAG, logline);
                break;
            default:
                Squirrels.Logger.I(LOGTAG, logline);
                break;
        }
    }
    #endregion
}
