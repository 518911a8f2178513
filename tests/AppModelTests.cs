using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        private const string ReflectorRegistryKey = @"Software\Squirrels\Reflector 4";

        /// <summary>
        /// A fresh name per test, so the app's data folders are this test's alone and Dispose can
        /// delete them whole.
        /// </summary>
        private readonly string appName = "ReflectorTests-" + Guid.NewGuid().ToString("N");

        // the user's Reflector 4 registry values, and the outermost key that was not there before the test
        private readonly Dictionary<string, object> registryValues = SquirrelsWindowsRegistry.GetAllValues(RegistryRootKeys.CURRENT_USER, ReflectorRegistryKey);

        /// <summary>
        /// Software\Squirrels is checked first, so if it was missing the whole tree the test
        /// creates goes with it; null when both keys existed beforehand.
        /// </summary>
        private readonly string registryKeyToDelete = new[] { @"Software\Squirrels", ReflectorRegistryKey }.FirstOrDefault(path => SquirrelsWindowsRegistry.GetAllValues(RegistryRootKeys.CURRENT_USER, path) == null);

        public AppModelTests()
        {
            // xUnit builds a new instance for each test, so every test body runs against its own
            // AppName before anything reads or writes program data.
            SquirrelsWindowsEnvironment.AppName = this.appName;
        }

        public void Dispose()
        {
            // Both data roots are cleared, since program data may land under either.
            foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.LocalApplicationData })
            {
                string path = Path.Combine(Environment.GetFolderPath(folder), this.appName);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }

            // The key did not exist before the test, so removing the tree puts the registry back;
            // the restore below is for keys that existed.
            if (this.registryKeyToDelete != null)
            {
                // false: no exception if the test never created the key.
                Registry.CurrentUser.DeleteSubKeyTree(this.registryKeyToDelete, false);
                return;
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ReflectorRegistryKey, true))
            {
                // Values the test added go first; the rewrite below then reverts any the test
                // changed, so the user's licence and installedHash come back as they were.
                foreach (string name in key.GetValueNames().Except(this.registryValues.Keys))
                {
                    key.DeleteValue(name);
                }

                foreach (KeyValuePair<string, object> value in this.registryValues)
                {
                    key.SetValue(value.Key, value.Value);
                }
            }
        }

        [Fact]
        public void TrialStartsOnFirstRunAndExpiresAfterSevenDays()
        {
            // A null trial start begins the trial now, which the stored value within one minute of
            // DateTime.Now confirms.
            SquirrelsProgramData.StoreTrialStart(null);
            Assert.False(ReflectorLicense.IsTrialExpired);
            DateTime? stored;
            Assert.True(SquirrelsWPFExtendedFunctionality.TryParseDateTime(SquirrelsProgramData.GetTrialStart(), out stored));
            Assert.True(Math.Abs((stored.Value - DateTime.Now).TotalMinutes) < 1);

            // Six days back is still in the trial and eight days back is past it; day seven itself
            // is not pinned down here.
            SquirrelsProgramData.StoreTrialStart(SquirrelsConversion.ConvertDateTimeToString(DateTime.Now.AddDays(-6)));
            Assert.False(ReflectorLicense.IsTrialExpired);

            SquirrelsProgramData.StoreTrialStart(SquirrelsConversion.ConvertDateTimeToString(DateTime.Now.AddDays(-8)));
            Assert.True(ReflectorLicense.IsTrialExpired);
        }

        [Fact]
        public void AnInvalidTrialStartExpiresTheTrialAndTheLicence()
        {
            // A licence key is set first so the test can see that a bad trial start also clears
            // it.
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
            // The licence check goes through the native instance, which only has to exist here,
            // not run.
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                ReflectorLicense.ReflectorNativeInstance = running.Wrapper;
                // A well-formed but unknown key fails, and so does null.
                Assert.False(ReflectorLicense.CheckLicenseIsValid(ReflectorLicense.FormatLicense("ABCD-EFGH-IJKL")));
                Assert.False(ReflectorLicense.CheckLicenseIsValid(null));
            }
        }
    }
}
