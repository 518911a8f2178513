// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsWindowsRegistry, the
// base of ReflectorRegistrySettings; reads and writes registry values through Microsoft.Win32.Registry.
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.Win32;

namespace SquirrelsWPFObjects
{
    /// <summary>Registry hives. The HKEY_ names are the same values as the short ones; ALL means "local machine,
    /// then current user".</summary>
    [Flags]
    public enum RegistryRootKeys
    {
        NONE = 0,
        CURRENT_USER = 1,
        LOCAL_MACHINE = 2,
        ALL = CURRENT_USER | LOCAL_MACHINE,
        HKEY_CURRENT_USER = CURRENT_USER,
        HKEY_LOCAL_MACHINE = LOCAL_MACHINE,
        HKEY_CLASSES_ROOT = 4
    }

    public class SquirrelsWindowsRegistry
    {
        /// <summary>The value as a string, or null when the key or value does not exist or cannot be read.</summary>
        public static string Read(RegistryRootKeys rootKey, string keyPath, string valueName)
        {
            RegistryRootKeys foundInRootKey;
            return Read(rootKey, keyPath, valueName, out foundInRootKey);
        }

        /// <summary>As Read; foundInRootKey tells the hive the value came from (NONE when not found). With ALL the
        /// local machine hive is looked at first, so a machine-wide setting wins over a user one.</summary>
        public static string Read(RegistryRootKeys rootKeys, string keyPath, string valueName, out RegistryRootKeys foundInRootKey)
        {
            foundInRootKey = RegistryRootKeys.NONE;
            foreach (RegistryRootKeys root in new[] { RegistryRootKeys.LOCAL_MACHINE, RegistryRootKeys.CURRENT_USER, RegistryRootKeys.HKEY_CLASSES_ROOT })
            {
                if ((rootKeys & root) == 0)
                {
                    continue;
                }

                try
                {
                    using (RegistryKey key = GetBaseKey(root).OpenSubKey(keyPath ?? string.Empty, false))
                    {
                        object value = key?.GetValue(valueName);
                        if (value != null)
                        {
                            foundInRootKey = root;
                            return value.ToString();
                        }
                    }
                }
                catch (Exception ex) when (ex is SecurityException || ex is UnauthorizedAccessException || ex is System.IO.IOException)
                {
                    SquirrelsCommonLogger.WriteLine("[REG] Unable to read " + root + "\\" + keyPath + "\\" + valueName + ": " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                }
            }
            return null;
        }

        /// <summary>All values of a key, by name; null when the key does not exist or cannot be read.</summary>
        public static Dictionary<string, object> GetAllValues(RegistryRootKeys rootKey, string keyPath)
        {
            RegistryKey baseKey = GetSingleBaseKey(rootKey);
            if (baseKey == null)
            {
                return null;
            }

            try
            {
                using (RegistryKey key = baseKey.OpenSubKey(keyPath ?? string.Empty, false))
                {
                    if (key == null)
                    {
                        return null;
                    }

                    Dictionary<string, object> values = new Dictionary<string, object>();
                    foreach (string name in key.GetValueNames())
                    {
                        object value = key.GetValue(name);
                        if (value != null)
                        {
                            values[name] = value;
                        }
                    }
                    return values;
                }
            }
            catch (Exception ex) when (ex is SecurityException || ex is UnauthorizedAccessException || ex is System.IO.IOException)
            {
                SquirrelsCommonLogger.WriteLine("[REG] Unable to read " + rootKey + "\\" + keyPath + ": " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                return null;
            }
        }

        /// <summary>Writes a string value, creating the key when needed. False when it cannot be written.</summary>
        public static bool Write(RegistryRootKeys rootKey, string keyPath, string valueName, string value)
        {
            return Write(rootKey, keyPath, valueName, value ?? string.Empty, RegistryValueKind.String);
        }

        /// <summary>Writes a value of the given kind, creating the key when needed. False when it cannot be written
        /// (no access, or a root that names more than one hive).</summary>
        public static bool Write(RegistryRootKeys rootKey, string keyPath, string valueName, object value, RegistryValueKind valueKind)
        {
            RegistryKey baseKey = GetSingleBaseKey(rootKey);
            if (baseKey == null || value == null)
            {
                return false;
            }

            try
            {
                using (RegistryKey key = baseKey.CreateSubKey(keyPath ?? string.Empty))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    key.SetValue(valueName, value, valueKind);
                    return true;
                }
            }
            catch (Exception ex) when (ex is SecurityException || ex is UnauthorizedAccessException || ex is System.IO.IOException || ex is ArgumentException)
            {
                SquirrelsCommonLogger.WriteLine("[REG] Unable to write " + rootKey + "\\" + keyPath + "\\" + valueName + ": " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                return false;
            }
        }

        private static RegistryKey GetSingleBaseKey(RegistryRootKeys rootKey)
        {
            switch (rootKey)
            {
                case RegistryRootKeys.CURRENT_USER:
                case RegistryRootKeys.LOCAL_MACHINE:
                case RegistryRootKeys.HKEY_CLASSES_ROOT:
                    return GetBaseKey(rootKey);
                default:
                    return null;
            }
        }

        private static RegistryKey GetBaseKey(RegistryRootKeys root)
        {
            switch (root)
            {
                case RegistryRootKeys.LOCAL_MACHINE:
                    return Registry.LocalMachine;
                case RegistryRootKeys.HKEY_CLASSES_ROOT:
                    return Registry.ClassesRoot;
                default:
                    return Registry.CurrentUser;
            }
        }
    }
}
