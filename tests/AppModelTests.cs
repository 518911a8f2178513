using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Reflector;
using SquirrelsWPFObjects;
using Xunit;

namespace Reflector.Tests
{
    /// <summary>
    /// The app's licence and trial, through the app's own classes (the ones that load without WPF;
    /// ReflectorSettings and DeviceFrame hold WPF types and need Windows). The user's Reflector 4
    /// registry values (the licence in KH, installedHash) are put back after each test.
    /// </summary>
    [Collection("Reflector")]
    public class AppModelTests : IDisposable
    {
        private static readonly string[] RegistryKeys = { @"Software\Squirrels", @"Software\Squirrels\Reflector 4" };

        private readonly string appName = "ReflectorTests-" + Guid.NewGuid().ToString("N");

        private readonly Dictionary<string, Tuple<object, RegistryValueKind>> registryValues = new Dictionary<string, Tuple<object, RegistryValueKind>>();

        private readonly string registryKeyToDelete;

        public AppModelTests()
        {
            SquirrelsWindowsEnvironment.AppName = this.appName;
            foreach (string path in RegistryKeys)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (key == null)
                    {
                        this.registryKeyToDelete = path;
                        break;
                    }

                    foreach (string name in path == RegistryKeys[1] ? key.GetValueNames() : new string[0])
                    {
                        this.registryValues[name] = Tuple.Create(key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(name));
                    }
                }
            }
        }

        public void Dispose()
        {
            foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.LocalApplicationData })
            {
                string path = Path.Combine(Environment.GetFolderPath(folder), this.appName);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }

            if (this.registryKeyToDelete != null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(this.registryKeyToDelete, false);
                return;
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeys[1], true))
            {
                foreach (string name in key.GetValueNames())
                {
                    if (!this.registryValues.ContainsKey(name))
                    {
                        key.DeleteValue(name);
                    }
                }

                foreach (KeyValuePair<string, Tuple<object, RegistryValueKind>> value in this.registryValues)
                {
                    key.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
                }
            }
        }

        [Fact]
        public void TrialStartsOnFirstRunAndExpiresAfterSevenDays()
        {
            SquirrelsProgramData.StoreTrialStart(null);
            Assert.False(ReflectorLicense.IsTrialExpired);
            DateTime? stored;
            Assert.True(SquirrelsWPFExtendedFunctionality.TryParseDateTime(SquirrelsProgramData.GetTrialStart(), out stored));
            Assert.True(Math.Abs((stored.Value - DateTime.Now).TotalMinutes) < 1);

            SquirrelsProgramData.StoreTrialStart(SquirrelsConversion.ConvertDateTimeToString(DateTime.Now.AddDays(-6)));
            Assert.False(ReflectorLicense.IsTrialExpired);

            SquirrelsProgramData.StoreTrialStart(SquirrelsConversion.ConvertDateTimeToString(DateTime.Now.AddDays(-8)));
            Assert.True(ReflectorLicense.IsTrialExpired);
        }

        [Fact]
        public void AnInvalidTrialStartExpiresTheTrialAndTheLicence()
        {
            ReflectorRegistrySettings.LicenseKey = "ABCD-EFGH";
            SquirrelsProgramData.StoreTrialStart("not a date");

            Assert.True(ReflectorLicense.IsTrialExpired);
            Assert.True(string.IsNullOrEmpty(ReflectorRegistrySettings.LicenseKey));

            // a trial start that can't be decoded is no date either: it must not begin a new trial
            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.appName, "ProgramData.txt"), "TrialStart=x\r\n");
            Assert.True(ReflectorLicense.IsTrialExpired);
        }

        [Fact]
        public void NoLicenceKeyPasses()
        {
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                ReflectorLicense.ReflectorNativeInstance = running.Wrapper;
                Assert.False(ReflectorLicense.CheckLicenseIsValid(ReflectorLicense.FormatLicense("ABCD-EFGH-IJKL")));
                Assert.False(ReflectorLicense.CheckLicenseIsValid(null));
            }
        }
    }
}
