using System;
using System.IO;
using Reflector;
using RFServerWrapper;
using SquirrelsWPFObjects;
using Xunit;

namespace Reflector.Tests
{
    /// <summary>
    /// The app's licence and device model, through the app's own classes (the ones that load
    /// without WPF; ReflectorSettings and DeviceFrame hold WPF types and need Windows).
    /// </summary>
    public class AppModelTests : IDisposable
    {
        private readonly string appName = "ReflectorTests-" + Guid.NewGuid().ToString("N");

        public AppModelTests()
        {
            SquirrelsWindowsEnvironment.AppName = this.appName;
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
            Assert.True(ReflectorLicense.IsTrialExpired);
        }

        [Fact]
        public void AnInvalidTrialStartExpiresTheTrialAndTheLicence()
        {
            ReflectorRegistrySettings.LicenseKey = "ABCD-EFGH";
            SquirrelsProgramData.StoreTrialStart("not a date");

            Assert.True(ReflectorLicense.IsTrialExpired);
            Assert.True(string.IsNullOrEmpty(ReflectorRegistrySettings.LicenseKey));
        }

        [Fact]
        public void NoLicenceKeyPasses()
        {
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                ReflectorLicense.ReflectorNativeInstance = running.Wrapper;
                Assert.Equal("ABCD-EFGH-IJKL\0", ReflectorLicense.FormatLicense(" ABCD-EFGH -IJKL "));
                Assert.Null(ReflectorLicense.FormatLicense(""));
                Assert.False(ReflectorLicense.CheckLicenseIsValid(ReflectorLicense.FormatLicense("ABCD-EFGH-IJKL")));
                Assert.False(ReflectorLicense.CheckLicenseIsValid(null));
            }
        }

        [Fact]
        public void DeviceTypesFollowTheClientDeviceType()
        {
            Assert.Equal(Device.DeviceTypes.iPhone12, Device.GetDeviceTypeWithClientDeviceType(RFWinClientDeviceType.RFWinClientDeviceiPhone12));
            Assert.Equal(Device.DeviceCategories.iPad, Device.GetDeviceCategoryByType(Device.GetDeviceTypeWithClientDeviceType(RFWinClientDeviceType.RFWinClientDeviceiPadAir_2020)));
            Assert.Equal(Device.DeviceTypes.GalaxyPhone, Device.GetDeviceTypeWithClientDeviceType(RFWinClientDeviceType.RFWinClientDeviceCast16_10));
            Assert.True(Device.IsCastDeviceType(Device.DeviceTypes.GalaxyPhone));
            Assert.Equal("16:10", Device.GetCastRatioString(Device.GetCastDeviceRatioByClientDeviceType(RFWinClientDeviceType.RFWinClientDeviceCast16_10)));
            Assert.Equal(Device.DeviceCategories.Webcam, Device.GetDeviceCategoryByType(Device.GetDeviceTypeWithClientDeviceType(RFWinClientDeviceType.RFWinClientDeviceLocalCamera)));
        }

        [Fact]
        public void DeviceIsKnownByItsClientIds()
        {
            Device device = new Device { Client = new RFWinClientConnection { Id = "02:00:AB:CD:EF:01", Name = "Ann's iPhone", DeviceType = RFWinClientDeviceType.RFWinClientDeviceiPhone12_Pro } };
            string cell, ip, mac;
            device.GetPossibleIds(out cell, out ip, out mac);
            Assert.Null(cell);
            Assert.Equal("IPHONE12_PRO:Ann's iPhone", ip);
            Assert.Equal("02:00:AB:CD:EF:01", mac);

            device.Client.Id = "UNKNOWNDEVICE";
            string clientId, typeAndName;
            device.GetPossibleIds(out clientId, out typeAndName);
            Assert.Null(clientId);
            Assert.Equal("IPHONE12_PRO:Ann's iPhone", device.Id);
        }
    }
}
