// Stand-in for the native Reflector server library: the Ditto cloud receiver API (DTReceiverAPI*). The Ditto
// cloud is not rebuilt. Its place is taken by an in-process portal (StandInDittoPortal) that holds
// organisations, rooms, pairing and deployment codes, branding, settings, signage and alerts; a receiver
// keeps its own record (pairing, room, names) in the secure KV store and raises the Ditto callbacks on the
// Ditto core's own thread when the portal links it or changes its room.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using RFServerWrapper;

/// <summary>
/// A room of an organisation on the stand-in Ditto portal.
/// </summary>
internal sealed class DittoRoom
{
    internal string OrganizationName;

    internal string RoomName;

    internal string RoomCode;

    internal bool MirroringEnabled = true;

    internal int LowProfileMode;

    internal int OnscreenCodePosition = (int)WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionCenter;

    internal bool ShowConnectionInfo;

    internal int ConnectionInfoPosition = (int)WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionBottomLeft;

    internal bool AlertsEnabled = true;

    internal readonly Dictionary<string, string> Branding = new Dictionary<string, string>();

    internal readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

    internal readonly Dictionary<string, string> HelpDesk = new Dictionary<string, string>();

    internal string[] Signage;

    internal string[] Alert;

    internal readonly List<string> AlertReports = new List<string>();
}

/// <summary>
/// The stand-in Ditto cloud, shared by every receiver of the process.
/// </summary>
internal static class DittoPortal
{
    internal static readonly List<DittoRoom> Rooms = new List<DittoRoom>();

    internal static readonly Dictionary<string, DittoRoom> PairingCodes = new Dictionary<string, DittoRoom>();

    internal static readonly Dictionary<string, string> PairingTokens = new Dictionary<string, string>();

    internal static readonly Dictionary<string, string> DeploymentCodes = new Dictionary<string, string>();

    internal static readonly List<NativeDittoReceiver> Receivers = new List<NativeDittoReceiver>();

    private static readonly Random CodeRandom = new Random();

    internal static string NewCode(int length)
    {
        const string alphabet = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
        lock (CodeRandom)
        {
            return new string(Enumerable.Range(0, length).Select(i => alphabet[CodeRandom.Next(alphabet.Length)]).ToArray());
        }
    }

    internal static DittoRoom Room(string organizationName, string roomName)
    {
        lock (Rooms)
        {
            DittoRoom room = Rooms.FirstOrDefault(r => r.OrganizationName == organizationName && r.RoomName == roomName);
            if (room == null)
            {
                room = new DittoRoom { OrganizationName = organizationName, RoomName = roomName, RoomCode = NewCode(6) };
                Rooms.Add(room);
            }

            return room;
        }
    }

    internal static DittoRoom RoomWithCode(string roomCode)
    {
        lock (Rooms)
        {
            return Rooms.FirstOrDefault(r => r.RoomCode == roomCode);
        }
    }

    /// <summary>
    /// Tells the receivers linked to a room that it changed.
    /// </summary>
    internal static void RoomChanged(DittoRoom room)
    {
        List<NativeDittoReceiver> receivers;
        lock (Receivers)
        {
            receivers = Receivers.ToList();
        }

        foreach (NativeDittoReceiver receiver in receivers)
        {
            if (receiver.RoomCode == room.RoomCode)
            {
                receiver.Post(() => receiver.ApplyRoom(room, false));
            }
        }
    }
}

/// <summary>
/// The Ditto core of one receiver, behind a _DTReceiverAPI pointer.
/// </summary>
internal sealed unsafe class NativeDittoReceiver
{
    private readonly BlockingCollection<Action> events = new BlockingCollection<Action>();

    private readonly Thread thread;

    private readonly Dictionary<string, string> applied = new Dictionary<string, string>();

    internal readonly NativeServer Server;

    internal readonly void* Context;

    internal readonly _DTReceiverAPI* Self;

    internal WinDTReceiverStatus Status;

    internal string PairingCode;

    internal string RoomCode;

    internal string RoomName;

    internal string OrganizationName;

    internal string ReceiverName;

    internal string LastErrorMessage;

    internal bool FullAPILogging;

    internal readonly List<string> CachedSignage = new List<string>();

    internal NativeDittoReceiver(NativeServer server, void* context)
    {
        this.Server = server;
        this.Context = context;
        this.Self = (_DTReceiverAPI*)NativeMethods.NativeCreate(this);
        int status;
        int.TryParse(this.Load("Status"), out status);
        this.Status = (WinDTReceiverStatus)status;
        this.PairingCode = this.Load("PairingCode");
        this.RoomCode = this.Load("RoomCode");
        this.RoomName = this.Load("RoomName");
        this.OrganizationName = this.Load("OrganizationName");
        this.ReceiverName = this.Load("ReceiverName");
        this.thread = new Thread(() =>
        {
            foreach (Action action in this.events.GetConsumingEnumerable())
            {
                action();
            }
        }) { IsBackground = true, Name = "DittoCore" };
        this.thread.Start();
        lock (DittoPortal.Receivers)
        {
            DittoPortal.Receivers.Add(this);
        }

        // like the Ditto core, report where the receiver stands as soon as it starts
        this.Post(this.CheckStatus);
    }

    internal DittoRoom Room => this.RoomCode == null ? null : DittoPortal.RoomWithCode(this.RoomCode);

    internal void Post(Action action)
    {
        if (this.events.IsAddingCompleted == false)
        {
            this.events.Add(action);
        }
    }

    internal void Shutdown()
    {
        lock (DittoPortal.Receivers)
        {
            DittoPortal.Receivers.Remove(this);
        }

        this.events.CompleteAdding();
        if (Thread.CurrentThread != this.thread)
        {
            this.thread.Join(2000);
        }
    }

    internal _SQString* String(string slot, string value)
    {
        return NativeMethods.CachedString(this, slot, value);
    }

    #region Record

    private string Load(string name)
    {
        string value = this.Server.KVStore.Get("DittoReceiver" + name, true);
        return string.IsNullOrEmpty(value) ? null : value;
    }

    private void Save()
    {
        this.Server.KVStore.Store("DittoReceiverStatus", ((int)this.Status).ToString(), true, true);
        this.Server.KVStore.Store("DittoReceiverPairingCode", this.PairingCode, true, true);
        this.Server.KVStore.Store("DittoReceiverRoomCode", this.RoomCode, true, true);
        this.Server.KVStore.Store("DittoReceiverRoomName", this.RoomName, true, true);
        this.Server.KVStore.Store("DittoReceiverOrganizationName", this.OrganizationName, true, true);
        this.Server.KVStore.Store("DittoReceiverReceiverName", this.ReceiverName, true, false);
    }

    internal void SetStatus(WinDTReceiverStatus status)
    {
        this.Status = status;
        this.Save();
        NativeMethods.OnStatusChanged(this.Self, (DTReceiverStatus)status, this.Context);
    }

    internal void Fail(WinDTReceiverStatus status, string message)
    {
        this.LastErrorMessage = message;
        this.SetStatus(status);
    }

    #endregion Record

    #region Pairing

    internal void GeneratePairingCode()
    {
        this.SetStatus(WinDTReceiverStatus.WinDTReceiverStatusGeneratingPairingCode);
        this.PairingCode = DittoPortal.NewCode(6);
        lock (DittoPortal.PairingCodes)
        {
            DittoPortal.PairingCodes[this.PairingCode] = null;
        }

        this.Save();
        NativeMethods.OnPairingCodeChanged(this.Self, this.String("PairingCode", this.PairingCode), this.Context);
        this.SetStatus(WinDTReceiverStatus.WinDTReceiverStatusHasCodeNeedsPaired);
    }

    internal void PairWithCode(string code, string token)
    {
        this.SetStatus(WinDTReceiverStatus.WinDTReceiverStatusPairing);
        DittoRoom room = null;
        lock (DittoPortal.PairingCodes)
        {
            string expectedToken;
            if (code != null && DittoPortal.PairingTokens.TryGetValue(code, out expectedToken) && expectedToken == token)
            {
                DittoPortal.PairingCodes.TryGetValue(code, out room);
            }
        }

        if (room == null)
        {
            this.Fail(WinDTReceiverStatus.WinDTReceiverStatusUnableToAutoPair, "The pairing code and token were not accepted.");
            return;
        }

        this.PairingCode = code;
        this.Link(room);
    }

    internal void PairWithDeployment(string organizationId, string deploymentCode, string roomName, string deviceName)
    {
        this.SetStatus(WinDTReceiverStatus.WinDTReceiverStatusPairing);
        string organizationName;
        lock (DittoPortal.DeploymentCodes)
        {
            DittoPortal.DeploymentCodes.TryGetValue(organizationId + "/" + deploymentCode, out organizationName);
        }

        if (organizationName == null || string.IsNullOrEmpty(roomName))
        {
            this.Fail(WinDTReceiverStatus.WinDTReceiverStatusUnableToAutoPair, "The organization and deployment code were not accepted.");
            return;
        }

        if (string.IsNullOrEmpty(deviceName) == false)
        {
            this.ReceiverName = deviceName;
        }

        this.Link(DittoPortal.Room(organizationName, roomName));
    }

    /// <summary>
    /// The portal linked this receiver to a room: pairing is done, the room's state follows.
    /// </summary>
    internal void Link(DittoRoom room)
    {
        this.RoomCode = room.RoomCode;
        this.ReceiverName = this.ReceiverName ?? this.Server.BroadcastName();
        this.applied.Clear();

        // the portal issues the receiver its API credentials; the app keeps them in its secure settings
        NativeMethods.OnApiDeviceIdChanged(this.Self, this.String("ApiDeviceId", Guid.NewGuid().ToString("N")), this.Context);
        NativeMethods.OnApiTokenPrivateChanged(this.Self, this.String("ApiTokenPrivate", Guid.NewGuid().ToString("N")), this.Context);
        NativeMethods.OnApiTokenPublicChanged(this.Self, this.String("ApiTokenPublic", Guid.NewGuid().ToString("N")), this.Context);
        this.ApplyRoom(room, true);
        this.SetStatus(WinDTReceiverStatus.WinDTReceiverStatusPairedAndLinkedToRoom);
    }

    internal void CheckStatus()
    {
        if (this.Status == WinDTReceiverStatus.WinDTReceiverStatusHasCodeNeedsPaired && this.PairingCode != null)
        {
            DittoRoom room;
            bool isKnown;
            lock (DittoPortal.PairingCodes)
            {
                isKnown = DittoPortal.PairingCodes.TryGetValue(this.PairingCode, out room);
            }

            if (room != null)
            {
                this.Link(room);
                return;
            }

            if (isKnown == false)
            {
                // a code the portal no longer knows (it was issued before a restart) can't be linked
                this.SetStatus(WinDTReceiverStatus.WinDTReceiverStatusHasExpiredPairingCode);
                return;
            }
        }

        DittoRoom linkedRoom = this.Room;
        if (linkedRoom != null)
        {
            this.ApplyRoom(linkedRoom, false);
        }

        NativeMethods.OnStatusChanged(this.Self, (DTReceiverStatus)this.Status, this.Context);
    }

    internal void ClearPairing()
    {
        this.PairingCode = null;
        this.RoomCode = null;
        this.RoomName = null;
        this.OrganizationName = null;
        this.applied.Clear();
        this.SetStatus(WinDTReceiverStatus.WinDTReceiverStatusNone);
    }

    #endregion Pairing

    #region Room state

    private bool Changed(string key, string value)
    {
        string previous;
        if (this.applied.TryGetValue(key, out previous) && previous == value)
        {
            return false;
        }

        this.applied[key] = value;
        return true;
    }

    /// <summary>
    /// Raises a callback for every part of the room's state that changed since it was last applied.
    /// </summary>
    internal void ApplyRoom(DittoRoom room, bool isLinking)
    {
        if (this.RoomCode != room.RoomCode)
        {
            return;
        }

        this.RoomName = room.RoomName;
        this.OrganizationName = room.OrganizationName;
        this.Save();
        if (this.Changed("RoomCode", room.RoomCode))
        {
            NativeMethods.OnRoomCodeChanged(this.Self, this.String("RoomCode", room.RoomCode), this.Context);
        }

        if (this.Changed("RoomName", room.RoomName))
        {
            NativeMethods.OnRoomNameChanged(this.Self, this.String("RoomName", room.RoomName), this.Context);
        }

        if (this.Changed("OrganizationName", room.OrganizationName))
        {
            NativeMethods.OnOrganizationNameChanged(this.Self, this.String("OrganizationName", room.OrganizationName), this.Context);
        }

        if (this.Changed("ReceiverName", this.ReceiverName))
        {
            NativeMethods.OnReceiverNameChanged(this.Self, this.String("ReceiverName", this.ReceiverName), this.Context);
        }

        if (this.Changed("MirroringEnabled", room.MirroringEnabled.ToString()))
        {
            NativeMethods.OnMirroringEnabledChanged(this.Self, room.MirroringEnabled, this.Context);
        }

        if (this.Changed("AlertsEnabled", room.AlertsEnabled.ToString()))
        {
            NativeMethods.OnAlertsEnabledChanged(this.Self, room.AlertsEnabled, this.Context);
        }

        if (this.Changed("LowProfileMode", room.LowProfileMode.ToString()))
        {
            NativeMethods.OnLowProfileModeChanged(this.Self, (DTReceiverLowProfileMode)room.LowProfileMode, this.Context);
        }

        if (this.Changed("OnscreenCodePosition", room.OnscreenCodePosition.ToString()))
        {
            NativeMethods.OnOnscreenCodePositionChanged(this.Self, (DTReceiverOnscreenCodePosition)room.OnscreenCodePosition, this.Context);
        }

        if (this.Changed("ConnectionInfo", room.ShowConnectionInfo + "/" + room.ConnectionInfoPosition))
        {
            NativeMethods.OnShowConnectionInfoChanged(this.Self, room.ShowConnectionInfo, (DTReceiverSignageConnectionInfoPosition)room.ConnectionInfoPosition, this.Context);
        }

        this.ApplyDictionary("Branding", room.Branding);
        this.ApplyDictionary("Settings", room.Settings);
        if (room.Signage != null && this.Changed("Signage", string.Join("\n", room.Signage)))
        {
            this.DownloadSignage(room.Signage);
        }

        string alert = room.Alert == null ? null : string.Join("\n", room.Alert);
        if (this.Changed("Alert", alert) && (alert != null || isLinking == false))
        {
            if (room.Alert != null && room.AlertsEnabled)
            {
                this.StartAlert(room.Alert);
            }
            else if (room.Alert == null)
            {
                NativeMethods.OnAlertStopped(this.Self, this.Context);
            }
        }
    }

    private void ApplyDictionary(string name, Dictionary<string, string> values)
    {
        SQDictionaryObject changes = new SQDictionaryObject();
        lock (values)
        {
            foreach (KeyValuePair<string, string> entry in values)
            {
                if (this.Changed(name + "." + entry.Key, entry.Value))
                {
                    changes.Values[entry.Key] = entry.Value;
                }
            }
        }

        foreach (string key in changes.Values.Keys.Where(k => k.EndsWith("ImageUrl")).ToList())
        {
            changes.Values[key.Substring(0, key.Length - 3)] = Fetch(changes.Values[key] as string);
        }

        if (changes.Values.Count > 0)
        {
            if (name == "Branding")
            {
                NativeMethods.OnBrandingChanged(this.Self, (_SQDictionary*)NativeMethods.NativeOf(changes), this.Context);
            }
            else
            {
                NativeMethods.OnSettingsChanged(this.Self, (_SQDictionary*)NativeMethods.NativeOf(changes), this.Context);
            }
        }

        NativeMethods.SQObjectRelease(changes);
    }

    /// <summary>
    /// The bytes at a file path or web address; null when they cannot be had.
    /// </summary>
    private static byte[] Fetch(string url)
    {
        try
        {
            using (WebClient client = new WebClient())
            {
                return string.IsNullOrEmpty(url) ? null : client.DownloadData(url);
            }
        }
        catch (Exception e)
        {
            Squirrels.Logger.W("NATIVE", "Could not fetch " + url + ": " + e.Message);
            return null;
        }
    }

    private void StartAlert(string[] alert)
    {
        _SQString*[] fields = new _SQString*[13];
        int[] textIndexes = { 0, 1, 2, 5, 6, 7, 8, 9, 10, 14, 15, 16, 17 };
        for (int i = 0; i < fields.Length; i++)
        {
            fields[i] = this.String("Alert" + i, alert[textIndexes[i]]);
        }

        NativeMethods.OnAlertStarted(this.Self, fields[0], fields[1], fields[2], (DTAlertStatus)int.Parse(alert[3]), (DTAlertMessageType)int.Parse(alert[4]), fields[3], fields[4], fields[5], fields[6], fields[7], fields[8], (DTAlertCategory)int.Parse(alert[11]), (DTAlertUrgency)int.Parse(alert[12]), (DTAlertSeverity)int.Parse(alert[13]), fields[9], fields[10], fields[11], fields[12], this.Context);
    }

    /// <summary>
    /// Fetches the signage content into the data folder's cache, reporting progress, then hands it over.
    /// Signage fields: enabled, connection-info position, id, url, type, play sound, loop count, play until end.
    /// </summary>
    private void DownloadSignage(string[] signage)
    {
        string id = signage[2];
        string url = signage[3];
        string cacheFolder = Path.Combine(this.Server.KVStore.Folder ?? Path.GetTempPath(), "Signage");
        string path = Path.Combine(cacheFolder, id + Path.GetExtension(url.Split('?')[0]));
        if (File.Exists(path) == false)
        {
            NativeMethods.OnSignageDownloadProgress(this.Self, 0f, this.Context);
            byte[] content = Fetch(url);
            if (content == null)
            {
                NativeMethods.OnSignageCacheMiss(this.Self, this.String("SignageId", id), this.Context);
                return;
            }

            Directory.CreateDirectory(cacheFolder);
            File.WriteAllBytes(path, content);
            NativeMethods.OnSignageDownloadProgress(this.Self, 1f, this.Context);
            lock (this.CachedSignage)
            {
                this.CachedSignage.Add(id);
            }

            NativeMethods.OnSignagePrecacheFile(this.Self, this.String("SignageId", id), this.String("SignagePath", path), (DTSignageContentType)int.Parse(signage[4]), this.Context);
        }

        NativeMethods.OnSignageChangedWithFile(this.Self, bool.Parse(signage[0]), (DTReceiverSignageConnectionInfoPosition)int.Parse(signage[1]), this.String("SignageId", id), this.String("SignagePath", path), (DTSignageContentType)int.Parse(signage[4]), bool.Parse(signage[5]), int.Parse(signage[6]), bool.Parse(signage[7]), this.Context);
    }

    #endregion Room state
}

internal unsafe partial class NativeMethods
{
    internal static NativeDittoReceiver Ditto(_DTReceiverAPI* dittoAPI)
    {
        return NativeTarget<NativeDittoReceiver>(dittoAPI);
    }

    internal static _DTReceiverAPI* DTReceiverAPICreate(_RFServer* server, void* context)
    {
        return new NativeDittoReceiver(Server(server), context).Self;
    }

    internal static bool DTReceiverAPIClearPairing(_DTReceiverAPI* dittoAPI)
    {
        NativeDittoReceiver receiver = Ditto(dittoAPI);
        receiver.Post(receiver.ClearPairing);
        return true;
    }

    /// <summary>
    /// A value of the linked room (branding, help desk or settings); null when unlinked or not set.
    /// </summary>
    private static string DittoRoomValue(_DTReceiverAPI* dittoAPI, Func<DittoRoom, Dictionary<string, string>> values, string key)
    {
        DittoRoom room = Ditto(dittoAPI).Room;
        string value = null;
        if (room != null)
        {
            Dictionary<string, string> dictionary = values(room);
            lock (dictionary)
            {
                dictionary.TryGetValue(key, out value);
            }
        }

        return value;
    }

    private static _SQString* DittoBranding(_DTReceiverAPI* dittoAPI, string key) => Ditto(dittoAPI).String("Get" + key, DittoRoomValue(dittoAPI, r => r.Branding, key));

    private static _SQString* DittoHelpDesk(_DTReceiverAPI* dittoAPI, string key) => Ditto(dittoAPI).String("Get" + key, DittoRoomValue(dittoAPI, r => r.HelpDesk, key));

    private static _SQString* DittoRecord(_DTReceiverAPI* dittoAPI, string slot, Func<NativeDittoReceiver, string> field)
    {
        NativeDittoReceiver receiver = Ditto(dittoAPI);
        return receiver.String("Get" + slot, field(receiver));
    }

    internal static _SQString* DTReceiverAPIGetBrandingBackgroundColor(_DTReceiverAPI* dittoAPI) => DittoBranding(dittoAPI, "BackgroundColor");

    internal static _SQString* DTReceiverAPIGetBrandingBackgroundImageType(_DTReceiverAPI* dittoAPI) => DittoBranding(dittoAPI, "BackgroundImageType");

    internal static _SQString* DTReceiverAPIGetBrandingBackgroundImageUrl(_DTReceiverAPI* dittoAPI) => DittoBranding(dittoAPI, "BackgroundImageUrl");

    internal static _SQString* DTReceiverAPIGetBrandingCustomDomainUrl(_DTReceiverAPI* dittoAPI) => DittoBranding(dittoAPI, "CustomURL");

    internal static _SQString* DTReceiverAPIGetBrandingLogoImageType(_DTReceiverAPI* dittoAPI) => DittoBranding(dittoAPI, "LogoImageType");

    internal static _SQString* DTReceiverAPIGetBrandingLogoImageUrl(_DTReceiverAPI* dittoAPI) => DittoBranding(dittoAPI, "LogoImageUrl");

    internal static _SQString* DTReceiverAPIGetBrandingTextColor(_DTReceiverAPI* dittoAPI) => DittoBranding(dittoAPI, "TextColor");

    internal static _SQString* DTReceiverAPIGetHelpDeskEmail(_DTReceiverAPI* dittoAPI) => DittoHelpDesk(dittoAPI, "Email");

    internal static _SQString* DTReceiverAPIGetHelpDeskPhone(_DTReceiverAPI* dittoAPI) => DittoHelpDesk(dittoAPI, "Phone");

    internal static _SQString* DTReceiverAPIGetHelpDeskURL(_DTReceiverAPI* dittoAPI) => DittoHelpDesk(dittoAPI, "URL");

    internal static _SQString* DTReceiverAPIGetHelpText(_DTReceiverAPI* dittoAPI) => DittoHelpDesk(dittoAPI, "Text");

    internal static _SQString* DTReceiverAPIGetLastErrorMessage(_DTReceiverAPI* dittoAPI) => DittoRecord(dittoAPI, "LastErrorMessage", r => r.LastErrorMessage);

    internal static _SQString* DTReceiverAPIGetOrganizationName(_DTReceiverAPI* dittoAPI) => DittoRecord(dittoAPI, "OrganizationName", r => r.OrganizationName);

    internal static _SQString* DTReceiverAPIGetPairingCode(_DTReceiverAPI* dittoAPI) => DittoRecord(dittoAPI, "PairingCode", r => r.PairingCode);

    internal static _SQString* DTReceiverAPIGetRoomCode(_DTReceiverAPI* dittoAPI) => DittoRecord(dittoAPI, "RoomCode", r => r.RoomCode);

    internal static _SQString* DTReceiverAPIGetRoomName(_DTReceiverAPI* dittoAPI) => DittoRecord(dittoAPI, "RoomName", r => r.RoomName);

    internal static _SQString* DTReceiverAPIGetReceiverDisplayName(_DTReceiverAPI* dittoAPI) => DittoRecord(dittoAPI, "ReceiverDisplayName", r => r.ReceiverName);

    internal static bool DTReceiverAPIGetMirroringEnabled(_DTReceiverAPI* dittoAPI)
    {
        DittoRoom room = Ditto(dittoAPI).Room;
        return room == null || room.MirroringEnabled;
    }

    internal static DTReceiverLowProfileMode DTReceiverAPIGetLowProfileMode(_DTReceiverAPI* dittoAPI)
    {
        DittoRoom room = Ditto(dittoAPI).Room;
        return (DTReceiverLowProfileMode)(room == null ? 0 : room.LowProfileMode);
    }

    internal static DTReceiverOnscreenCodePosition DTReceiverAPIGetOnscreenCodePosition(_DTReceiverAPI* dittoAPI)
    {
        DittoRoom room = Ditto(dittoAPI).Room;
        return (DTReceiverOnscreenCodePosition)(room == null ? (int)WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionCenter : room.OnscreenCodePosition);
    }

    /// <summary>
    /// The room's screen dim percent; -1 when the room sets none.
    /// </summary>
    internal static int DTReceiverAPIGetSettingsGeneralScreenDimPercent(_DTReceiverAPI* dittoAPI)
    {
        int percent;
        return int.TryParse(DittoRoomValue(dittoAPI, r => r.Settings, "GeneralScreenDimPercent"), out percent) ? percent : -1;
    }

    internal static void DTReceiverAPIEnableFullAPILogging(_DTReceiverAPI* dittoAPI)
    {
        Ditto(dittoAPI).FullAPILogging = true;
    }

    internal static bool DTReceiverAPIPairWithPreGeneratedCode(_DTReceiverAPI* dittoAPI, _SQString* code, _SQString* token)
    {
        NativeDittoReceiver receiver = Ditto(dittoAPI);
        string codeValue = SQStringValue(code), tokenValue = SQStringValue(token);
        if (string.IsNullOrEmpty(codeValue))
        {
            return false;
        }

        receiver.Post(() => receiver.PairWithCode(codeValue, tokenValue));
        return true;
    }

    internal static bool DTReceiverAPIPairWithPreConfiguredSettings(_DTReceiverAPI* dittoAPI, _SQString* organizationId, _SQString* deploymentCode, long reserved, _SQString* room, _SQString* deviceName)
    {
        NativeDittoReceiver receiver = Ditto(dittoAPI);
        string organizationValue = SQStringValue(organizationId), codeValue = SQStringValue(deploymentCode), roomValue = SQStringValue(room), nameValue = SQStringValue(deviceName);
        if (string.IsNullOrEmpty(organizationValue) || string.IsNullOrEmpty(codeValue))
        {
            return false;
        }

        receiver.Post(() => receiver.PairWithDeployment(organizationValue, codeValue, roomValue, nameValue));
        return true;
    }

    internal static bool DTReceiverAPIGeneratePairingCode(_DTReceiverAPI* dittoAPI)
    {
        NativeDittoReceiver receiver = Ditto(dittoAPI);
        receiver.Post(receiver.GeneratePairingCode);
        return true;
    }

    internal static bool DTReceiverAPICheckStatus(_DTReceiverAPI* dittoAPI)
    {
        NativeDittoReceiver receiver = Ditto(dittoAPI);
        receiver.Post(receiver.CheckStatus);
        return true;
    }

    internal static bool DTReceiverAPIReportAlertDisplayStatus(_DTReceiverAPI* dittoAPI, _SQString* alertId, bool didAlertGetDisplayed, _SQString* intendedShowTime, DTAlertDisplayScreenState screenState, _SQString* notes)
    {
        DittoRoom room = Ditto(dittoAPI).Room;
        if (room == null)
        {
            return false;
        }

        lock (room.AlertReports)
        {
            room.AlertReports.Add(string.Join("|", SQStringValue(alertId), didAlertGetDisplayed, SQStringValue(intendedShowTime), (int)screenState, SQStringValue(notes)));
        }

        return true;
    }

    internal static void DTReceiverAPIShutdown(_DTReceiverAPI* dittoAPI)
    {
        Ditto(dittoAPI)?.Shutdown();
    }

    /// <summary>
    /// Ids of the signage items in the receiver's cache.
    /// </summary>
    internal static List<string> DTReceiverAPIGetPreCacheStatus(_DTReceiverAPI* dittoAPI)
    {
        NativeDittoReceiver receiver = Ditto(dittoAPI);
        lock (receiver.CachedSignage)
        {
            return receiver.CachedSignage.ToList();
        }
    }

    internal static void DTReceiverAPIDestroy(_DTReceiverAPI* dittoAPI)
    {
        NativeDittoReceiver receiver = Ditto(dittoAPI);
        if (receiver != null)
        {
            receiver.Shutdown();
            ReleaseCachedStrings(receiver);
            NativeDestroy(dittoAPI);
        }
    }
}

namespace RFServerWrapper.StandIn
{
    /// <summary>
    /// The stand-in Ditto portal (see stubs/NativeServer): what an organisation's administrator does on the
    /// Ditto website. Each change reaches the receivers linked to the room as the cloud would push it.
    /// </summary>
    public static class StandInDittoPortal
    {
        /// <summary>
        /// A pairing code and token made on the portal for a room (mass deployment); returns { code, token }.
        /// </summary>
        public static string[] PreGeneratePairingCode(string organizationName, string roomName)
        {
            DittoRoom room = DittoPortal.Room(organizationName, roomName);
            string code = DittoPortal.NewCode(6), token = DittoPortal.NewCode(16);
            lock (DittoPortal.PairingCodes)
            {
                DittoPortal.PairingCodes[code] = room;
                DittoPortal.PairingTokens[code] = token;
            }

            return new[] { code, token };
        }

        public static void AddDeploymentCode(string organizationId, string deploymentCode, string organizationName)
        {
            lock (DittoPortal.DeploymentCodes)
            {
                DittoPortal.DeploymentCodes[organizationId + "/" + deploymentCode] = organizationName;
            }
        }

        /// <summary>
        /// The administrator types the code a receiver shows and picks its room; false for an unknown code.
        /// </summary>
        public static bool LinkPairingCode(string pairingCode, string organizationName, string roomName)
        {
            DittoRoom room = DittoPortal.Room(organizationName, roomName);
            lock (DittoPortal.PairingCodes)
            {
                if (pairingCode == null || DittoPortal.PairingCodes.ContainsKey(pairingCode) == false || DittoPortal.PairingCodes[pairingCode] != null)
                {
                    return false;
                }

                DittoPortal.PairingCodes[pairingCode] = room;
            }

            lock (DittoPortal.Receivers)
            {
                foreach (NativeDittoReceiver receiver in DittoPortal.Receivers.Where(r => r.PairingCode == pairingCode))
                {
                    receiver.Post(() => receiver.Link(room));
                }
            }

            return true;
        }

        public static string RoomCode(string organizationName, string roomName)
        {
            return DittoPortal.Room(organizationName, roomName).RoomCode;
        }

        public static void SetBranding(string organizationName, string roomName, string key, string value)
        {
            Change(organizationName, roomName, room => Set(room.Branding, key, value));
        }

        public static void SetSetting(string organizationName, string roomName, string key, string value)
        {
            Change(organizationName, roomName, room => Set(room.Settings, key, value));
        }

        public static void SetHelpDesk(string organizationName, string roomName, string key, string value)
        {
            Change(organizationName, roomName, room => Set(room.HelpDesk, key, value));
        }

        public static void SetRoomOptions(string organizationName, string roomName, bool mirroringEnabled, WinDTReceiverLowProfileMode lowProfileMode, WinDTReceiverOnscreenCodePosition onscreenCodePosition, bool showConnectionInfo, WinDTReceiverConnectionInfoPosition connectionInfoPosition, bool alertsEnabled)
        {
            Change(organizationName, roomName, room =>
            {
                room.MirroringEnabled = mirroringEnabled;
                room.LowProfileMode = (int)lowProfileMode;
                room.OnscreenCodePosition = (int)onscreenCodePosition;
                room.ShowConnectionInfo = showConnectionInfo;
                room.ConnectionInfoPosition = (int)connectionInfoPosition;
                room.AlertsEnabled = alertsEnabled;
            });
        }

        /// <summary>
        /// Signage of the room: the content at url (a file path or web address) with its id and type.
        /// </summary>
        public static void SetSignage(string organizationName, string roomName, bool enabled, WinDTReceiverConnectionInfoPosition position, string id, string url, WinDTSignageContentType type, bool playSound, int loopCount, bool playUntilEnd)
        {
            Change(organizationName, roomName, room => room.Signage = new[] { enabled.ToString(), ((int)position).ToString(), id, url, ((int)type).ToString(), playSound.ToString(), loopCount.ToString(), playUntilEnd.ToString() });
        }

        public static void StartAlert(string organizationName, string roomName, string id, string title, string description, string instruction, WinDTAlertSeverity severity, string expirationTime)
        {
            Change(organizationName, roomName, room => room.Alert = new[] { id, "en-US", id, ((int)WinDTAlertStatus.WinDTAlertStatusActual).ToString(), ((int)WinDTAlertMessageType.WinDTAlertMessageTypeAlert).ToString(), "Public", "", title, title, "Monitor", "", ((int)WinDTAlertCategory.WinDTAlertCategoryOther).ToString(), ((int)WinDTAlertUrgency.WinDTAlertUrgencyImmediate).ToString(), ((int)severity).ToString(), description, instruction, DateTime.UtcNow.ToString("o"), expirationTime });
        }

        public static void StopAlert(string organizationName, string roomName)
        {
            Change(organizationName, roomName, room => room.Alert = null);
        }

        /// <summary>
        /// What the room's receivers reported of the alerts they showed.
        /// </summary>
        public static List<string> AlertReports(string organizationName, string roomName)
        {
            DittoRoom room = DittoPortal.Room(organizationName, roomName);
            lock (room.AlertReports)
            {
                return room.AlertReports.ToList();
            }
        }

        private static void Set(Dictionary<string, string> values, string key, string value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        private static void Change(string organizationName, string roomName, Action<DittoRoom> change)
        {
            DittoRoom room = DittoPortal.Room(organizationName, roomName);
            change(room);
            DittoPortal.RoomChanged(room);
        }
    }
}
