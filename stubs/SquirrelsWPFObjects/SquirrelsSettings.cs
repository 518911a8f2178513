// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsSettings, the base of
// ReflectorSettings (load state, app name) and the reader of the command line a second instance hands over.
using System;
using System.IO;

namespace SquirrelsWPFObjects
{
    public class SquirrelsSettings
    {
        /// <summary>Name of the application whose settings these are.</summary>
        public static string AppName { get; set; }

        /// <summary>Set by the derived settings class once its settings are loaded.</summary>
        public static bool SettingsLoaded { get; set; }

        /// <summary>True when a settings file had to be deleted (so the caller saves a fresh one). This library
        /// keeps no settings file of its own, so only a derived class sets it.</summary>
        public static bool DidDeleteSettingsFile { get; set; }

        /// <summary>Returns (and consumes) the command line that another instance handed to this one through
        /// SquirrelsWindowsEnvironment.CheckForOtherOpenInstances; null when there is none.</summary>
        public static string[] RetrievePassedCommandLineArgs()
        {
            string path = SquirrelsWindowsEnvironment.PassedCommandLineArgsFilePath;
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                string[] args = File.ReadAllLines(path);
                File.Delete(path);
                return args;
            }
            catch (IOException)
            {
                // The other instance may still be writing; try again on the next call.
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
