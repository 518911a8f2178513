// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsProgramData, the base of
// ReflectorLicense. It keeps the licence key, the trial start and other values in a file in the machine's program-data
// folder (CommonApplicationData\<app name>\ProgramData.txt, one "name=base64(value)" per line), so every user of the
// machine sees them; values stored "not machine-wide" go to the same file under LocalApplicationData instead. The
// key a silent install leaves is read from SilentInstallKey.txt in the program-data folder. It only stores and returns
// what it is given: it never makes a key or a trial date. A stored value that is not base64 comes back as it was stored,
// and a store that exists but can't be read, or a value that can't be written, raises its I/O error: neither reads as
// "no value".
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace SquirrelsWPFObjects
{
    public class SquirrelsProgramData
    {
        private const string StoreFileName = "ProgramData.txt";
        private const string SilentInstallKeyFileName = "SilentInstallKey.txt";
        private const string KeyName = "Key";
        private const string TrialStartName = "TrialStart";
        private const string ValuePrefix = "Value.";

        private static readonly object StoreLock = new object();

        /// <summary>The licence key stored on this machine, or null.</summary>
        public static string GetStoredKey()
        {
            return ReadValue(KeyName, true);
        }

        /// <summary>Stores the licence key for every user of this machine (null removes it).</summary>
        public static void StoreKey(string keyToStore)
        {
            WriteValue(KeyName, keyToStore, true);
        }

        /// <summary>The key a silent install left in the program-data folder, or null.</summary>
        public static string GetSilentInstallKey()
        {
            try
            {
                string path = Path.Combine(GetFolder(true, false), SilentInstallKeyFileName);
                if (!File.Exists(path))
                {
                    return null;
                }
                string key = File.ReadAllText(path).Trim();
                return key.Length == 0 ? null : key;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                SquirrelsCommonLogger.WriteLine("[PRGDATA] Unable to read the silent install key: " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                return null;
            }
        }

        /// <summary>The trial start exactly as it was stored, or null when none is stored.</summary>
        public static string GetTrialStart()
        {
            return ReadValue(TrialStartName, true);
        }

        /// <summary>Stores the trial start as given (null removes it).</summary>
        public static void StoreTrialStart(string trialStart)
        {
            WriteValue(TrialStartName, trialStart, true);
        }

        /// <summary>A value stored with StoreValueForKey, or null.</summary>
        public static string GetStoredValueForKey(string key, bool machineWide)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            return ReadValue(ValuePrefix + key, machineWide);
        }

        /// <summary>Stores a named value for every user of the machine (machineWide) or for this user only; null removes it.</summary>
        public static void StoreValueForKey(string key, string value, bool machineWide)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            WriteValue(ValuePrefix + key, value, machineWide);
        }

        private static string ReadValue(string name, bool machineWide)
        {
            lock (StoreLock)
            {
                string value;
                return LoadStore(machineWide).TryGetValue(name, out value) ? value : null;
            }
        }

        private static void WriteValue(string name, string value, bool machineWide)
        {
            lock (StoreLock)
            {
                Dictionary<string, string> store = LoadStore(machineWide);
                if (value == null)
                {
                    store.Remove(name);
                }
                else
                {
                    store[name] = value;
                }

                try
                {
                    StringBuilder text = new StringBuilder();
                    foreach (KeyValuePair<string, string> entry in store)
                    {
                        text.Append(entry.Key).Append('=').Append(SquirrelsEncryption.EncodeToBase64(entry.Value)).Append("\r\n");
                    }

                    string path = Path.Combine(GetFolder(machineWide, true), StoreFileName);
                    string temporaryPath = path + ".tmp";
                    File.WriteAllText(temporaryPath, text.ToString());
                    if (File.Exists(path))
                    {
                        File.Replace(temporaryPath, path, null);
                    }
                    else
                    {
                        File.Move(temporaryPath, path);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    SquirrelsCommonLogger.WriteLine("[PRGDATA] Unable to store " + name + ": " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Error);
                    throw;
                }
            }
        }

        private static Dictionary<string, string> LoadStore(bool machineWide)
        {
            Dictionary<string, string> store = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                string path = Path.Combine(GetFolder(machineWide, false), StoreFileName);
                if (!File.Exists(path))
                {
                    return store;
                }

                foreach (string line in File.ReadAllLines(path))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        string stored = line.Substring(separator + 1);
                        string value = SquirrelsEncryption.DecodeFromBase64(stored);
                        store[line.Substring(0, separator)] = value.Length == 0 ? stored : value;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                SquirrelsCommonLogger.WriteLine("[PRGDATA] Unable to read stored values: " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Error);
                throw;
            }
            return store;
        }

        private static string GetFolder(bool machineWide, bool create)
        {
            string root = Environment.GetFolderPath(machineWide ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData);
            string folder = Path.Combine(root, SquirrelsWindowsEnvironment.AppFolderName);
            if (create && !Directory.Exists(folder))
            {
                DirectoryInfo directory = Directory.CreateDirectory(folder);
                if (machineWide && Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Let every user of the machine update the shared values, not only the one who created the folder.
                    DirectorySecurity security = directory.GetAccessControl();
                    security.AddAccessRule(new FileSystemAccessRule(
                        new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                        FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow));
                    directory.SetAccessControl(security);
                }
            }
            return folder;
        }
    }
}
