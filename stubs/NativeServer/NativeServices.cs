// Stand-in for the native Reflector server library: the services around the receiver. The in-app ad
// service and the licence server are not rebuilt: the ad service has no ads to offer unless
// StandInAdService is given one, and the licence server refuses every request, as does the licence-key
// check (the key algorithm is not available), so the trial stays in force. Also here: network interfaces,
// MAC address, HEVC support and media probing, and the import of an older Reflector's settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using RFServerWrapper;

/// <summary>
/// The in-app ad controller behind an _SQInAppAdController pointer.
/// </summary>
internal sealed unsafe class NativeAdController
{
    internal static readonly List<string[]> OfferedAds = new List<string[]>();

    internal NativeServer Server;

    internal void* Context;

    internal _SQInAppAdController* Self;

    internal List<string> IgnoredAds()
    {
        return this.Server.KVStore.GetLines("IgnoredAds");
    }
}

internal unsafe partial class NativeMethods
{
    #region Ads

    internal static _SQInAppAdController* SQInAppAdControllerCreate(_RFServer* server, void* context)
    {
        NativeAdController controller = new NativeAdController { Server = Server(server), Context = context };
        controller.Self = (_SQInAppAdController*)NativeCreate(controller);
        return controller.Self;
    }

    internal static void SQInAppAdControllerDestroy(_SQInAppAdController* controller)
    {
        NativeDestroy(controller);
    }

    /// <summary>
    /// Asks the ad service for an ad, on a thread of its own; shows the first one offered that is not ignored.
    /// Offered ads: image URL, height, width, action URL, title.
    /// </summary>
    internal static void SQInAppAdControllerCheckAds(_SQInAppAdController* controller)
    {
        NativeAdController target = NativeTarget<NativeAdController>(controller);
        new Thread(() =>
        {
            string[] ad;
            lock (NativeAdController.OfferedAds)
            {
                List<string> ignored = target.IgnoredAds();
                ad = NativeAdController.OfferedAds.FirstOrDefault(a => ignored.Contains(a[0]) == false);
            }

            if (ad == null)
            {
                return;
            }

            _SQString* imageURL = SQStringFromString(ad[0]), actionURL = SQStringFromString(ad[3]), title = SQStringFromString(ad[4]);
            OnDisplayAd(target.Self, imageURL, int.Parse(ad[1]), int.Parse(ad[2]), actionURL, title, target.Context);
            SQObjectRelease(imageURL);
            SQObjectRelease(actionURL);
            SQObjectRelease(title);
        }) { IsBackground = true, Name = "InAppAds" }.Start();
    }

    internal static void SQInAppAdControllerIgnoreAd(_SQInAppAdController* controller, _SQString* imageURL)
    {
        NativeAdController target = NativeTarget<NativeAdController>(controller);
        List<string> ignored = target.IgnoredAds();
        ignored.Add(SQStringValue(imageURL));
        target.Server.KVStore.Store("IgnoredAds", string.Join("\n", ignored.Distinct()), false, false);
    }

    internal static void SQInAppAdControllerClearIgnoredAds(_SQInAppAdController* controller)
    {
        NativeTarget<NativeAdController>(controller).Server.KVStore.Clear("IgnoredAds", false);
    }

    #endregion Ads

    #region Licence

    /// <summary>
    /// The licence-key check. Its algorithm is not available to the stand-in, which accepts no key.
    /// </summary>
    internal static bool APRFValidateLicenseKey(_SQString* key)
    {
        Squirrels.Logger.I("NATIVE", "Licence key check: no key is accepted by this build");
        return false;
    }

    /// <summary>
    /// Asks the licence server to register a key. The stand-in server refuses every request.
    /// </summary>
    internal static void SQLicenseServerPhoneHome(_SQString* key, _SQString* version, bool useQAEndpoints, void* callbackContext)
    {
        new Thread(() => LicensePhoneHomeDidFail(403, callbackContext)) { IsBackground = true, Name = "LicenseServer" }.Start();
    }

    /// <summary>
    /// Asks the licence server whether a key is blacklisted. The stand-in server refuses every request.
    /// </summary>
    internal static void SQLicenseServerValidate(_SQString* key, _SQString* version, bool useQAEndpoints, void* callbackContext)
    {
        new Thread(() => LicenseValidateDidFail(callbackContext)) { IsBackground = true, Name = "LicenseServer" }.Start();
    }

    #endregion Licence

    #region Machine

    /// <summary>
    /// MAC address of the first operational, non-loopback interface; format 1 separates the bytes with colons.
    /// </summary>
    internal static _SQString* GetMacAddress(SQMacAddressFormat format)
    {
        NetworkInterface primary = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0);
        if (primary == null)
        {
            return null;
        }

        string separator = format == SQMacAddressFormat.SQMacAddressFormatColons ? ":" : "";
        return CachedString(MacAddressOwner, "MacAddress", string.Join(separator, primary.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))));
    }

    private static readonly object MacAddressOwner = new object();

    /// <summary>
    /// Id, name, included and prioritised of each network interface of the machine (not loopback).
    /// </summary>
    internal static List<object[]> RFServerGetNetworkInterfaces(_RFServer* server)
    {
        NativeServer target = Server(server);
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => new object[] { n.Id, n.Name, target.IncludedInterfaces == null || target.IncludedInterfaces.Count == 0 || target.IncludedInterfaces.Contains(n.Id), target.PrioritizedInterfaces != null && target.PrioritizedInterfaces.Contains(n.Id) })
            .ToList();
    }

    /// <summary>
    /// Limits the broadcast to the included interfaces (all when none are) and prefers the prioritised ones.
    /// </summary>
    internal static void RFServerSetNetworkInterfaces(_RFServer* server, List<string> included, List<string> prioritized)
    {
        NativeServer target = Server(server);
        target.IncludedInterfaces = included;
        target.PrioritizedInterfaces = prioritized;
        target.KVStore.Store("IncludedNetworkInterfaces", string.Join("\n", included ?? new List<string>()), false, true);
        target.KVStore.Store("PrioritizedNetworkInterfaces", string.Join("\n", prioritized ?? new List<string>()), false, false);
        target.Announce();
    }

    /// <summary>
    /// Whether the HEVC Video Extension from the Microsoft Store is installed for this user.
    /// </summary>
    internal static bool SQWMCodecInfoHasHEVCExtension()
    {
        try
        {
            using (Microsoft.Win32.RegistryKey packages = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Packages"))
            {
                return packages != null && packages.GetSubKeyNames().Any(k => k.StartsWith("Microsoft.HEVCVideoExtension", StringComparison.OrdinalIgnoreCase));
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Whether a media file's video is HEVC: an 'hvc1' or 'hev1' sample entry in an MP4/MOV 'stsd' box, or
    /// the HEVC codec id of a Matroska track.
    /// </summary>
    internal static bool SQFFmpegMediaFileIsHEVC(_SQString* path)
    {
        string file = SQStringValue(path);
        if (file == null || File.Exists(file) == false)
        {
            return false;
        }

        byte[] data = File.ReadAllBytes(file);
        if (data.Length >= 4 && data[0] == 0x1A && data[1] == 0x45 && data[2] == 0xDF && data[3] == 0xA3)
        {
            return Encoding.ASCII.GetString(data).Contains("V_MPEGH/ISO/HEVC");
        }

        return IsHEVCBox(data, 0, data.Length);
    }

    private static bool IsHEVCBox(byte[] data, int start, int end)
    {
        int position = start;
        while (position + 8 <= end)
        {
            long size = (uint)(data[position] << 24 | data[position + 1] << 16 | data[position + 2] << 8 | data[position + 3]);
            string type = Encoding.ASCII.GetString(data, position + 4, 4);
            if (size == 0)
            {
                size = end - position;
            }

            if (size < 8 || position + size > end)
            {
                return false;
            }

            int body = position + 8;
            if (type == "stsd" && body + 8 <= end)
            {
                // version and flags, entry count, then the sample entries (boxes)
                int entry = body + 8;
                while (entry + 8 <= position + size)
                {
                    string format = Encoding.ASCII.GetString(data, entry + 4, 4);
                    if (format == "hvc1" || format == "hev1")
                    {
                        return true;
                    }

                    int entrySize = data[entry] << 24 | data[entry + 1] << 16 | data[entry + 2] << 8 | data[entry + 3];
                    if (entrySize < 8)
                    {
                        break;
                    }

                    entry += entrySize;
                }
            }
            else if ((type == "moov" || type == "trak" || type == "mdia" || type == "minf" || type == "stbl") && IsHEVCBox(data, body, (int)(position + size)))
            {
                return true;
            }

            position += (int)size;
        }

        return false;
    }

    #endregion Machine

    #region Settings import

    private const string DidMigrateKey = "DidMigrateFromRF3";

    /// <summary>
    /// Whether an older Reflector left settings in its data folder that were not imported yet.
    /// </summary>
    internal static bool RFServerCanMigrateFromFolder(_RFServer* server, _SQString* folder)
    {
        string path = SQStringValue(folder);
        return path != null && string.IsNullOrEmpty(Server(server).KVStore.Get(DidMigrateKey, false)) && (File.Exists(Path.Combine(path, "Settings.kv")) || File.Exists(Path.Combine(path, "SecureSettings.kv")));
    }

    /// <summary>
    /// Copies an older Reflector's settings into the KV store; values already set here are kept.
    /// </summary>
    internal static bool RFServerMigrateFromFolder(_RFServer* server, _SQString* folder)
    {
        NativeServer target = Server(server);
        if (RFServerCanMigrateFromFolder(server, folder) == false)
        {
            return false;
        }

        NativeKVStore previous = new NativeKVStore(SQStringValue(folder));
        foreach (bool useSecure in new[] { false, true })
        {
            foreach (KeyValuePair<string, string> entry in previous.Entries(useSecure))
            {
                if (string.IsNullOrEmpty(target.KVStore.Get(entry.Key, useSecure)))
                {
                    target.KVStore.Store(entry.Key, entry.Value, useSecure, true);
                }
            }
        }

        target.KVStore.Store(DidMigrateKey, "true", false, true);
        target.KVStore.Persist();
        return true;
    }

    #endregion Settings import
}

namespace RFServerWrapper.StandIn
{
    /// <summary>
    /// The in-app ad service of the stand-in receiver (see stubs/NativeServer): it offers the ads given here.
    /// </summary>
    public static class StandInAdService
    {
        public static void OfferAd(string imageURL, int imageHeight, int imageWidth, string actionURL, string title)
        {
            lock (NativeAdController.OfferedAds)
            {
                NativeAdController.OfferedAds.Add(new[] { imageURL, imageHeight.ToString(), imageWidth.ToString(), actionURL, title });
            }
        }

        public static void WithdrawAds()
        {
            lock (NativeAdController.OfferedAds)
            {
                NativeAdController.OfferedAds.Clear();
            }
        }
    }
}
