// Stand-in for the native Reflector server library: the receiver (RFServer*). It keeps the client table,
// the settings the app pushes and the key-value store, runs its own event loop on the thread that calls
// RFServerRun, and raises the native callbacks (NativeMethods.On*) there with the context the wrapper gave it.
// No network protocol is spoken: senders are played through StandInSender, which posts their events here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RFServerWrapper;

/// <summary>
/// One connected sender as the receiver knows it.
/// </summary>
internal sealed class NativeClient : SQObject
{
    /// <summary>
    /// The receiver keeps its clients in a dictionary keyed by an index that starts at 1 and only
    /// grows. Run consumes a queue of actions on the calling thread. Dispatch runs an action inline
    /// on that thread or queues it (with wait, for up to 10 seconds), and Stop removes every client
    /// before closing the queue. A one-second timer moves playing videos on. Announce is held back
    /// while a transaction is open and runs once the depth returns to zero. Strings the
    /// NativeMethods entry points return are cached per owner and slot, and released when their
    /// client is removed or the server destroyed.
    /// </summary>
    internal int Index;

    internal string Name;

    internal string Id;

    internal ulong DeviceType;

    internal ulong ConnectionTypes;

    internal ulong ValidDeviceTypes;

    internal bool IsVisible = true;

    internal int IsEmphasized;

    internal _RFDeviceStartupVisibility StartupVisibility;

    internal string DeviceFrame;

    internal int DefaultOrientation;

    internal bool HasAudio;

    internal bool HasMirroring;

    internal bool HasVideo;

    internal int VideoState;

    internal double VideoPosition;

    internal double VideoDuration;

    internal int ForcedOrientation;

    internal int ScaleMode;

    internal bool WantsToBeRecording;

    internal override _SQObjectType Type => _SQObjectType.OT_OBJECT;
}

/// <summary>
/// The receiver behind an _RFServer pointer.
/// </summary>
internal sealed unsafe class NativeServer
{
    private const int DefaultMaxClients = 8;

    private readonly object sync = new object();

    private readonly Dictionary<int, NativeClient> clients = new Dictionary<int, NativeClient>();

    private BlockingCollection<Action> events = new BlockingCollection<Action>();

    private Thread loopThread;

    private int nextClientIndex = 1;

    private int transactionDepth;

    private bool announcePending;

    private SQStringObject broadcastIP;

    internal _RFServer* Self;

    internal void* Context;

    internal NativeKVStore KVStore;

    internal bool IsRunning;

    internal string Name;

    internal bool UsingSystemName;

    internal string AirPlayPassword;

    internal int BaseAudioPort;

    internal int MaxClients = DefaultMaxClients;

    internal bool RoundRobin;

    internal bool UseExternalVideoPlayer;

    internal int OptimizeMode;

    internal _RFDeviceStartupVisibility StartupVisibilityMode;

    internal _RFServerVideoPlaybackMode VideoPlaybackMode;

    internal string WebSocketCertificate;

    internal string WebSocketCertificateKey;

    internal readonly Dictionary<byte, ulong> PRD = new Dictionary<byte, ulong>();

    internal readonly Dictionary<_RFDisplayPreference, int> DisplayPreferences = new Dictionary<_RFDisplayPreference, int>();

    internal int AirPlaySecurityMode;

    internal int SSPSecurityMode;

    internal bool DisableAirPlay;

    internal bool DisableChromecast;

    internal bool DisableMiracast;

    internal bool DisableSSP;

    internal NativePendingSender PendingSender;

    internal readonly NativeRecorder Recorder;

    internal bool EnableDirectorBroadcast;

    internal bool EnableStudentBroadcast;

    internal bool IsQuickConnectWindowShown;

    internal string RemoteDisplayQuickConnectCode;

    internal NativeRemoteManager RemoteManager;

    internal List<string> IncludedInterfaces;

    internal List<string> PrioritizedInterfaces;

    private readonly HashSet<string> knownSenders = new HashSet<string>();

    private readonly Dictionary<int, NativeRemote> remotes = new Dictionary<int, NativeRemote>();

    private int nextRemoteId = 1;

    internal NativeServer(string dataFolder, void* context)
    {
        this.Context = context;
        this.KVStore = new NativeKVStore(dataFolder);
        this.IncludedInterfaces = this.KVStore.GetLines("IncludedNetworkInterfaces");
        this.PrioritizedInterfaces = this.KVStore.GetLines("PrioritizedNetworkInterfaces");
        this.Self = (_RFServer*)NativeMethods.NativeCreate(this);
        this.Recorder = new NativeRecorder(this);
    }

    #region Event loop

    /// <summary>
    /// Runs the receiver on the calling thread until Stop.
    /// </summary>
    internal void Run()
    {
        lock (this.sync)
        {
            if (this.IsRunning)
            {
                return;
            }

            this.IsRunning = true;
            this.loopThread = Thread.CurrentThread;
            this.events = new BlockingCollection<Action>();
        }

        NativeMethods.OnServerWillStart(this.Self, this.Context);
        this.Announce();
        NativeMethods.OnServerDidStart(this.Self, this.Context);

        using (new Timer(_ => this.Dispatch(this.ReportVideoProgress, false), null, 1000, 1000))
        {
            foreach (Action action in this.events.GetConsumingEnumerable())
            {
                action();
            }
        }

        NativeMethods.OnServerWillStop(this.Self, this.Context);
        NativeMethods.OnServerDidStop(this.Self, this.Context);
        lock (this.sync)
        {
            this.loopThread = null;
        }
    }

    internal void Stop()
    {
        this.Dispatch(() =>
        {
            foreach (int clientIndex in this.ClientIndexes())
            {
                this.RemoveClient(clientIndex);
            }

            lock (this.sync)
            {
                this.IsRunning = false;
                this.events.CompleteAdding();
            }
        }, false);
    }

    /// <summary>
    /// Runs an event on the server's own thread: inline when already there, else queued. With wait, returns
    /// once it ran; false when the server is not running.
    /// </summary>
    internal bool Dispatch(Action action, bool wait)
    {
        ManualResetEventSlim done = wait ? new ManualResetEventSlim(false) : null;
        Action queued = action;
        lock (this.sync)
        {
            if (this.IsRunning == false)
            {
                return false;
            }

            if (Thread.CurrentThread == this.loopThread)
            {
                done = null;
            }
            else
            {
                this.events.Add(() =>
                {
                    try
                    {
                        queued();
                    }
                    finally
                    {
                        done?.Set();
                    }
                });
                action = null;
            }
        }

        action?.Invoke();
        return done == null || done.Wait(TimeSpan.FromSeconds(10));
    }

    #endregion Event loop

    #region Broadcast

    internal void BeginTransaction()
    {
        lock (this.sync)
        {
            this.transactionDepth++;
        }
    }

    internal void EndTransaction()
    {
        bool announce;
        lock (this.sync)
        {
            this.transactionDepth = Math.Max(0, this.transactionDepth - 1);
            announce = this.transactionDepth == 0 && this.announcePending;
        }

        if (announce)
        {
            this.Announce();
        }
    }

    /// <summary>
    /// Re-announces the receiver (name, password, mode) on the network, or once the open transaction ends.
    /// </summary>
    internal void Announce()
    {
        lock (this.sync)
        {
            if (this.transactionDepth > 0)
            {
                this.announcePending = true;
                return;
            }

            this.announcePending = false;
        }

        Squirrels.Logger.I("NATIVE", "Broadcasting as " + this.BroadcastName() + " on " + this.BroadcastIP());
    }

    internal string BroadcastName()
    {
        return this.UsingSystemName || string.IsNullOrEmpty(this.Name) ? Environment.MachineName : this.Name;
    }

    /// <summary>
    /// IPv4 address the receiver broadcasts on: of the operational, non-loopback interfaces (only the included
    /// ones when some are chosen), a prioritised one first.
    /// </summary>
    internal string BroadcastIP()
    {
        List<NetworkInterface> candidates = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Where(n => this.IncludedInterfaces == null || this.IncludedInterfaces.Count == 0 || this.IncludedInterfaces.Contains(n.Id))
            .OrderBy(n => this.PrioritizedInterfaces != null && this.PrioritizedInterfaces.Contains(n.Id) ? 0 : 1)
            .ToList();
        foreach (NetworkInterface networkInterface in candidates)
        {
            foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
            {
                if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.Address.ToString();
                }
            }
        }

        return "0.0.0.0";
    }

    internal _SQString* BroadcastIPString()
    {
        lock (this.sync)
        {
            NativeMethods.SQObjectRelease(this.broadcastIP);
            this.broadcastIP = NativeMethods.SQStringCreate(this.BroadcastIP());
            return (_SQString*)NativeMethods.NativeOf(this.broadcastIP);
        }
    }

    #endregion Broadcast

    #region Clients

    internal NativeClient Client(int clientIndex)
    {
        lock (this.sync)
        {
            NativeClient client;
            return this.clients.TryGetValue(clientIndex, out client) ? client : null;
        }
    }

    internal List<int> ClientIndexes()
    {
        lock (this.sync)
        {
            return this.clients.Keys.ToList();
        }
    }

    internal int ClientCount()
    {
        lock (this.sync)
        {
            return this.clients.Count;
        }
    }

    /// <summary>
    /// Adds a sender to the table; null when the receiver is full.
    /// </summary>
    internal NativeClient AddClient(string name, string id, ulong deviceType, ulong connectionTypes)
    {
        lock (this.sync)
        {
            if (this.MaxClients > 0 && this.clients.Count >= this.MaxClients)
            {
                return null;
            }

            NativeClient client = new NativeClient
            {
                Index = this.nextClientIndex++,
                Name = name,
                Id = id,
                DeviceType = deviceType,
                ConnectionTypes = connectionTypes,
                ValidDeviceTypes = deviceType,
                StartupVisibility = this.StartupVisibilityMode,
                IsVisible = this.StartupVisibilityMode == _RFDeviceStartupVisibility.RFDeviceStartupVisibilityConnectAndShow,
            };
            this.clients.Add(client.Index, client);
            return client;
        }
    }

    /// <summary>
    /// Closes every session of a client and drops it, raising the callbacks in the order the receiver does.
    /// Runs on the server thread.
    /// </summary>
    internal void RemoveClient(int clientIndex)
    {
        NativeClient client = this.Client(clientIndex);
        if (client == null)
        {
            return;
        }

        bool disconnectedByWrapper = false;
        if (client.HasMirroring)
        {
            client.HasMirroring = false;
            NativeMethods.OnMirroringDidDisableClient(this.Self, clientIndex, this.Context);
            disconnectedByWrapper = client.ConnectionTypes == (ulong)RFWinClientConnectionType.SquirrelsStreamingProtocol;
        }

        if (client.HasVideo)
        {
            client.HasVideo = false;
            NativeMethods.OnVideoDidDisableClient(this.Self, clientIndex, this.Context);
        }

        if (client.HasAudio)
        {
            client.HasAudio = false;
            NativeMethods.OnAudioTeardownClient(this.Self, clientIndex, this.Context);
        }

        this.Recorder.Stop(clientIndex);
        lock (this.sync)
        {
            this.clients.Remove(clientIndex);
        }

        if (disconnectedByWrapper == false)
        {
            NativeMethods.OnClientDidDisconnect(this.Self, clientIndex, this.Context);
        }

        NativeMethods.ReleaseCachedStrings(client);
        NativeMethods.SQObjectRelease(client);
    }

    internal void SetVideoState(NativeClient client, int state)
    {
        if (client == null || client.HasVideo == false)
        {
            return;
        }

        client.VideoState = state;
        NativeMethods.OnVideoDidChangeState(this.Self, state, client.Index, this.Context);
    }

    internal void SeekVideo(NativeClient client, double position)
    {
        if (client == null || client.HasVideo == false)
        {
            return;
        }

        client.VideoPosition = Math.Max(0, client.VideoDuration > 0 ? Math.Min(position, client.VideoDuration) : position);
        NativeMethods.OnVideoDidSeek(this.Self, client.VideoPosition, client.Index, this.Context);
        NativeMethods.OnVideoProgress(this.Self, client.VideoDuration, client.VideoPosition, client.VideoDuration, client.VideoDuration, client.Index, this.Context);
    }

    /// <summary>
    /// Once a second, as a sender does while its video plays: moves each playing video on and reports its progress.
    /// </summary>
    private void ReportVideoProgress()
    {
        foreach (NativeClient client in this.VideoClients().Where(c => c.VideoState == (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying))
        {
            client.VideoPosition = client.VideoDuration > 0 ? Math.Min(client.VideoPosition + 1, client.VideoDuration) : client.VideoPosition + 1;
            NativeMethods.OnVideoProgress(this.Self, client.VideoDuration, client.VideoPosition, client.VideoDuration, client.VideoDuration, client.Index, this.Context);
        }
    }

    internal List<NativeClient> VideoClients()
    {
        lock (this.sync)
        {
            return this.clients.Values.Where(c => c.HasVideo).ToList();
        }
    }

    /// <summary>
    /// True when every protocol the sender would use is switched off.
    /// </summary>
    internal bool IsProtocolDisabled(ulong connectionTypes)
    {
        ulong allowed = connectionTypes;
        if (this.DisableAirPlay)
        {
            allowed &= ~NativeSender.AirPlayConnections;
        }

        if (this.DisableChromecast)
        {
            allowed &= ~NativeSender.CastConnections;
        }

        if (this.DisableMiracast)
        {
            allowed &= ~(ulong)RFWinClientConnectionType.MircastSink;
        }

        if (this.DisableSSP)
        {
            allowed &= ~(ulong)RFWinClientConnectionType.SquirrelsStreamingProtocol;
        }

        return allowed == 0;
    }

    #region Remotes

    internal NativeRemote AddRemote(string name, string code, bool isDirector)
    {
        lock (this.remotes)
        {
            NativeRemote remote = new NativeRemote { Id = this.nextRemoteId++, Name = name, Code = code, IsDirector = isDirector };
            this.remotes.Add(remote.Id, remote);
            return remote;
        }
    }

    internal NativeRemote RemoveRemote(int remoteId)
    {
        lock (this.remotes)
        {
            NativeRemote remote;
            if (this.remotes.TryGetValue(remoteId, out remote))
            {
                this.remotes.Remove(remoteId);
            }

            return remote;
        }
    }

    internal NativeRemote Remote(int remoteId)
    {
        lock (this.remotes)
        {
            NativeRemote remote;
            return this.remotes.TryGetValue(remoteId, out remote) ? remote : null;
        }
    }

    internal List<NativeRemote> Remotes()
    {
        lock (this.remotes)
        {
            return this.remotes.Values.ToList();
        }
    }

    #endregion Remotes

    internal bool IsKnownSender(string id)
    {
        lock (this.knownSenders)
        {
            return id != null && this.knownSenders.Contains(id);
        }
    }

    internal void RememberSender(string id)
    {
        lock (this.knownSenders)
        {
            if (id != null)
            {
                this.knownSenders.Add(id);
            }
        }
    }

    #endregion Clients

    internal void Destroy()
    {
        this.KVStore.Persist();
        NativeMethods.SQObjectRelease(this.broadcastIP);
        this.broadcastIP = null;
        NativeMethods.ReleaseCachedStrings(this);
        NativeMethods.NativeDestroy(this.Self);
        this.Self = null;
    }
}

internal unsafe partial class NativeMethods
{
    #region RFServer

    internal static NativeServer Server(_RFServer* server)
    {
        return NativeTarget<NativeServer>(server);
    }

    /// <summary>
    /// Creates the receiver with its data folder and the context it hands back in every callback.
    /// </summary>
    internal static _RFServer* RFServerCreate(_SQString* dataFolder, void* context)
    {
        return new NativeServer(SQStringValue(dataFolder), context).Self;
    }

    internal static void RFServerDestroy(_RFServer* server)
    {
        Server(server)?.Destroy();
    }

    /// <summary>
    /// Starts broadcasting and runs the receiver on the calling thread until RFServerStop.
    /// </summary>
    internal static void RFServerRun(_RFServer* server, _SQString* name, _SQString* airPlayPassword, int optimizeMode)
    {
        NativeServer target = Server(server);
        target.Name = SQStringValue(name);
        target.AirPlayPassword = SQStringValue(airPlayPassword);
        target.OptimizeMode = optimizeMode;
        target.Run();
    }

    internal static void RFServerStop(_RFServer* server)
    {
        Server(server).Stop();
    }

    internal static void RFServerStartAgain(_RFServer* server)
    {
        NativeServer target = Server(server);
        if (target.IsRunning == false)
        {
            new Thread(target.Run) { IsBackground = true, Name = "RFServer" }.Start();
        }
    }

    internal static bool RFServerIsRunning(_RFServer* server)
    {
        return Server(server).IsRunning;
    }

    internal static bool RFServerIsActive(_RFServer* server)
    {
        NativeServer target = Server(server);
        return target.IsRunning && target.ClientCount() > 0;
    }

    internal static void RFServerTrip(_RFServer* server)
    {
        Squirrels.Logger.I("NATIVE", "Trip: " + Server(server).ClientCount() + " clients");
    }

    internal static void RFServerSetPRD(_RFServer* server, byte prd, ulong value)
    {
        NativeServer target = Server(server);
        lock (target.PRD)
        {
            target.PRD[prd] = value;
        }
    }

    internal static void RFServerBeginTransaction(_RFServer* server)
    {
        Server(server).BeginTransaction();
    }

    internal static void RFServerEndTransaction(_RFServer* server)
    {
        Server(server).EndTransaction();
    }

    internal static void RFServerSetName(_RFServer* server, _SQString* name)
    {
        NativeServer target = Server(server);
        target.Name = SQStringValue(name);
        target.Announce();
    }

    internal static void RFServerSetUsingSystemName(_RFServer* server, bool usingSystemName)
    {
        Server(server).UsingSystemName = usingSystemName;
    }

    internal static void RFServerSetAirPlayPassword(_RFServer* server, _SQString* password)
    {
        NativeServer target = Server(server);
        target.AirPlayPassword = SQStringValue(password);
        target.Announce();
    }

    internal static void RFServerSetBaseAudioPort(_RFServer* server, int port)
    {
        Server(server).BaseAudioPort = port;
    }

    internal static void RFServerSetMaxClients(_RFServer* server, int maxClients)
    {
        Server(server).MaxClients = maxClients;
    }

    internal static int RFServerGetMaxConnections(_RFServer* server)
    {
        return Server(server).MaxClients;
    }

    internal static int RFServerGetActiveConnections(_RFServer* server)
    {
        return Server(server).ClientCount();
    }

    internal static void RFServerSetRoundRobin(_RFServer* server, bool enable)
    {
        Server(server).RoundRobin = enable;
    }

    internal static void RFServerSetUseExternalVideoPlayer(_RFServer* server, bool enable)
    {
        Server(server).UseExternalVideoPlayer = enable;
    }

    internal static int RFServerGetOptimizeMode(_RFServer* server)
    {
        return Server(server).OptimizeMode;
    }

    internal static bool RFServerIsMiracastSupported(_RFServer* server)
    {
        return false;
    }

    internal static void RFServerBringToFront(_RFServer* server)
    {
        Squirrels.Logger.D("NATIVE", "Bring to front");
    }

    internal static void RFServerSendToBack(_RFServer* server)
    {
        Squirrels.Logger.D("NATIVE", "Send to back");
    }

    internal static void RFServerSetAirPlaySecurityMode(_RFServer* server, int mode)
    {
        NativeServer target = Server(server);
        target.AirPlaySecurityMode = mode;
        target.Announce();
    }

    internal static void RFServerSetSSPSecurityMode(_RFServer* server, int mode)
    {
        NativeServer target = Server(server);
        target.SSPSecurityMode = mode;
        target.Announce();
    }

    internal static void RFServerSetOptimizeMode(_RFServer* server, int mode)
    {
        NativeServer target = Server(server);
        target.OptimizeMode = mode;
        target.Announce();
    }

    /// <summary>
    /// Switches a protocol off or on; a switched-off protocol is not announced and refuses new senders.
    /// </summary>
    internal static void RFServerSetProtocolDisabled(_RFServer* server, RFWinClientConnectionType protocol, bool disable)
    {
        NativeServer target = Server(server);
        switch (protocol)
        {
            case RFWinClientConnectionType.AirPlayMirroring:
                target.DisableAirPlay = disable;
                break;
            case RFWinClientConnectionType.CastMirroring:
                target.DisableChromecast = disable;
                break;
            case RFWinClientConnectionType.MircastSink:
                target.DisableMiracast = disable;
                break;
            case RFWinClientConnectionType.SquirrelsStreamingProtocol:
                target.DisableSSP = disable;
                break;
        }

        target.Announce();
    }

    /// <summary>
    /// Keeps a display preference of the app, which remotes read with the client list.
    /// </summary>
    internal static void RFServerSetDisplayPreference(_RFServer* server, _RFDisplayPreference preference, int value)
    {
        NativeServer target = Server(server);
        lock (target.DisplayPreferences)
        {
            target.DisplayPreferences[preference] = value;
        }
    }

    internal static void RFServerSetDeviceStartupVisibilityMode(_RFServer* server, _RFDeviceStartupVisibility visibility)
    {
        Server(server).StartupVisibilityMode = visibility;
    }

    internal static void RFServerSetWebSocketCertificates(_RFServer* server, _SQString* certificate, _SQString* key)
    {
        NativeServer target = Server(server);
        target.WebSocketCertificate = SQStringValue(certificate);
        target.WebSocketCertificateKey = SQStringValue(key);
    }

    internal static List<int> RFServerGetDevices(_RFServer* server)
    {
        return Server(server).ClientIndexes();
    }

    internal static _SQString* RFServerGetBroadcastIP(_RFServer* server)
    {
        return Server(server).BroadcastIPString();
    }

    /// <summary>
    /// Quick Connect code of a dotted IPv4 address: the address as a number in base 30 (malloc'd).
    /// </summary>
    internal static sbyte* APRFBase30EncodeIP(sbyte* dottedIP)
    {
        const string alphabet = "0123456789ABCDEFGHJKMNPQRSTVWX";
        System.Net.IPAddress address;
        uint value = 0;
        if (System.Net.IPAddress.TryParse(new string(dottedIP), out address) && address.AddressFamily == AddressFamily.InterNetwork)
        {
            byte[] bytes = address.GetAddressBytes();
            value = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        StringBuilder code = new StringBuilder();
        do
        {
            code.Insert(0, alphabet[(int)(value % 30)]);
            value /= 30;
        }
        while (value > 0);

        return CStringFromString(code.ToString());
    }

    #endregion RFServer

    #region Clients

    internal static _RFClient* RFServerGetClientByIndex(_RFServer* server, int clientIndex)
    {
        return (_RFClient*)NativeOf(Retain(Server(server).Client(clientIndex)));
    }

    internal static void RFClientRelease(_RFClient* client)
    {
        SQObjectRelease(client);
    }

    /// <summary>
    /// A new (+1) dictionary of what a remote shows of a client.
    /// </summary>
    internal static _SQDictionary* RFClientCreateDictionary(_RFClient* client)
    {
        NativeClient target = NativeTarget<NativeClient>(client);
        SQDictionaryObject dictionary = new SQDictionaryObject();
        dictionary.Values["index"] = target.Index;
        dictionary.Values["name"] = target.Name;
        dictionary.Values["id"] = target.Id;
        dictionary.Values["type"] = target.DeviceType;
        dictionary.Values["visible"] = target.IsVisible;
        dictionary.Values["emphasized"] = target.IsEmphasized == 1;
        dictionary.Values["frame"] = target.DeviceFrame;
        dictionary.Values["startupVisibility"] = (int)target.StartupVisibility;
        return (_SQDictionary*)NativeOf(dictionary);
    }

    internal static bool RFServerDoesClientHaveMirroringConnection(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client != null && client.HasMirroring;
    }

    internal static int RFServerIsClientEmphasized(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? 0 : client.IsEmphasized;
    }

    /// <summary>
    /// Emphasizes one client; at most one is emphasized at a time.
    /// </summary>
    internal static void RFServerSetClientEmphasized(_RFServer* server, int clientIndex, int emphasize)
    {
        NativeServer target = Server(server);
        NativeClient client = target.Client(clientIndex);
        if (client == null)
        {
            return;
        }

        if (emphasize == 1)
        {
            foreach (int otherIndex in target.ClientIndexes())
            {
                target.Client(otherIndex).IsEmphasized = 0;
            }
        }

        client.IsEmphasized = emphasize == 1 ? 1 : 0;
    }

    internal static void RFServerSetClientVisibility(_RFServer* server, int clientIndex, bool isVisible)
    {
        NativeClient client = Server(server).Client(clientIndex);
        if (client != null)
        {
            client.IsVisible = isVisible;
        }
    }

    internal static int RFServerIsClientVisible(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client != null && client.IsVisible ? 1 : 0;
    }

    internal static int RFServerGetClientDefaultOrientation(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? 0 : client.DefaultOrientation;
    }

    internal static void RFServerSetClientStartupVisibility(_RFServer* server, int clientIndex, _RFDeviceStartupVisibility visibility)
    {
        NativeClient client = Server(server).Client(clientIndex);
        if (client == null)
        {
            return;
        }

        if (client.StartupVisibility == _RFDeviceStartupVisibility.RFDeviceStartupVisibilityPrompt && visibility == _RFDeviceStartupVisibility.RFDeviceStartupVisibilityConnectAndShow)
        {
            client.IsVisible = true;
        }

        client.StartupVisibility = visibility;
    }

    internal static _RFDeviceStartupVisibility RFServerGetClientStartupVisibility(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? Server(server).StartupVisibilityMode : client.StartupVisibility;
    }

    internal static void RFServerSetClientDeviceFrame(_RFServer* server, int clientIndex, _SQString* frame)
    {
        NativeClient client = Server(server).Client(clientIndex);
        if (client != null)
        {
            client.DeviceFrame = SQStringValue(frame);
        }
    }

    internal static ulong RFServerGetValidDeviceTypes(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? 0 : client.ValidDeviceTypes;
    }

    internal static ulong RFServerGetDeviceType(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? (ulong)RFWinClientDeviceType.RFWinClientDeviceUnknown : client.DeviceType;
    }

    internal static _SQString* RFServerGetDeviceName(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? null : CachedString(client, "name", client.Name);
    }

    internal static _SQString* RFServerGetDeviceId(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? null : CachedString(client, "id", client.Id);
    }

    internal static _SQString* RFServerGetClientDeviceFrame(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? null : CachedString(client, "frame", client.DeviceFrame);
    }

    internal static int RFServerGetClientForcedOrientation(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? 0 : client.ForcedOrientation;
    }

    /// <summary>
    /// Forces a client's picture into an orientation (0 = not forced) by the given rotation.
    /// </summary>
    internal static void RFServerSetClientForcedOrientation(_RFServer* server, int clientIndex, int forcedOrientation)
    {
        NativeClient client = Server(server).Client(clientIndex);
        if (client != null)
        {
            client.ForcedOrientation = forcedOrientation;
        }
    }

    internal static int RFServerGetClientScaleMode(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? 0 : client.ScaleMode;
    }

    internal static bool RFServerGetClientWantsToBeRecording(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client != null && client.WantsToBeRecording;
    }

    internal static ulong RFServerGetDeviceConnectionTypes(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client == null ? 0 : client.ConnectionTypes;
    }

    internal static void RFServerRemoveAllConnections(_RFServer* server)
    {
        NativeServer target = Server(server);
        target.Dispatch(() =>
        {
            foreach (int clientIndex in target.ClientIndexes())
            {
                target.RemoveClient(clientIndex);
            }
        }, false);
    }

    internal static void RFServerRemoveAllConnectionsForClient(_RFServer* server, int clientIndex)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.RemoveClient(clientIndex), false);
    }

    /// <summary>
    /// A string the native side owns (borrowed by the caller, who copies it at once): kept in the
    /// owner's dictionary under the slot's name and replaced on the next call.
    /// </summary>
    internal static _SQString* CachedString(object owner, string slot, string value)
    {
        if (value == null)
        {
            return null;
        }

        lock (CachedStrings)
        {
            Dictionary<string, SQStringObject> slots;
            if (CachedStrings.TryGetValue(owner, out slots) == false)
            {
                slots = new Dictionary<string, SQStringObject>();
                CachedStrings.Add(owner, slots);
            }

            SQStringObject previous;
            if (slots.TryGetValue(slot, out previous))
            {
                if (previous.Value == value)
                {
                    return (_SQString*)NativeOf(previous);
                }

                SQObjectRelease(previous);
            }

            SQStringObject str = SQStringCreate(value);
            slots[slot] = str;
            return (_SQString*)NativeOf(str);
        }
    }

    /// <summary>
    /// Releases the strings an owner handed out, when the owner goes away.
    /// </summary>
    internal static void ReleaseCachedStrings(object owner)
    {
        lock (CachedStrings)
        {
            Dictionary<string, SQStringObject> slots;
            if (CachedStrings.TryGetValue(owner, out slots))
            {
                foreach (SQStringObject str in slots.Values)
                {
                    SQObjectRelease(str);
                }

                CachedStrings.Remove(owner);
            }
        }
    }

    private static readonly Dictionary<object, Dictionary<string, SQStringObject>> CachedStrings = new Dictionary<object, Dictionary<string, SQStringObject>>();

    #endregion Clients

    #region Video playback

    internal static void RFServerPlayVideo(_RFServer* server)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.VideoClients().ForEach(c => target.SetVideoState(c, (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying)), false);
    }

    internal static void RFServerPauseVideo(_RFServer* server)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.VideoClients().ForEach(c => target.SetVideoState(c, (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePaused)), false);
    }

    internal static void RFServerPlayVideoForClient(_RFServer* server, int clientIndex)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.SetVideoState(target.Client(clientIndex), (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying), false);
    }

    internal static void RFServerPauseVideoForClient(_RFServer* server, int clientIndex)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.SetVideoState(target.Client(clientIndex), (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePaused), false);
    }

    internal static void RFServerSeekVideo(_RFServer* server, double time)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.VideoClients().ForEach(c => target.SeekVideo(c, time)), false);
    }

    internal static void RFServerSeekVideoForClient(_RFServer* server, double time, int clientIndex)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.SeekVideo(target.Client(clientIndex), time), false);
    }

    internal static bool RFServerIsPlayingVideo(_RFServer* server)
    {
        return Server(server).VideoClients().Any(c => c.VideoState == (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying);
    }

    internal static bool RFServerIsPlayingVideoForClient(_RFServer* server, int clientIndex)
    {
        NativeClient client = Server(server).Client(clientIndex);
        return client != null && client.HasVideo && client.VideoState == (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying;
    }

    internal static void RFServerSetVideoPlaybackMode(_RFServer* server, _RFServerVideoPlaybackMode mode)
    {
        Server(server).VideoPlaybackMode = mode;
    }

    #endregion Video playback

    #region KV store

    internal static void RFServerStoreValueInKVStore(_RFServer* server, _SQString* key, _SQString* value, bool useSecure, bool deferPersist)
    {
        string keyValue = SQStringValue(key);
        if (string.IsNullOrEmpty(keyValue) == false)
        {
            Server(server).KVStore.Store(keyValue, SQStringValue(value), useSecure, deferPersist);
        }
    }

    internal static _SQString* RFServerGetValueFromKVStoreAsString(_RFServer* server, _SQString* key, bool useSecure)
    {
        NativeServer target = Server(server);
        string keyValue = SQStringValue(key);
        if (keyValue == null)
        {
            return null;
        }

        return CachedString(target, (useSecure ? "S:" : "P:") + keyValue, target.KVStore.Get(keyValue, useSecure));
    }

    internal static void RFServerClearValueInKVStore(_RFServer* server, _SQString* key, bool useSecure)
    {
        string keyValue = SQStringValue(key);
        if (keyValue != null)
        {
            Server(server).KVStore.Clear(keyValue, useSecure);
        }
    }

    #endregion KV store
}
