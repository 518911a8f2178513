// Stand-in for the native Reflector server library: the remotes. Reflector Director and Reflector Student
// pair with the receiver (RFServer) through a 4-digit code and then control its device windows; the Ditto
// moderator app talks to the Ditto remote manager (DTRemoteManager*), which approves connections and shows
// moderator codes. The remote apps are not rebuilt: StandInRemote and StandInModerator play them.
using System;
using System.Collections.Generic;
using System.Linq;
using RFServerWrapper;

/// <summary>
/// A Reflector Director or Student app known to the receiver.
/// </summary>
internal sealed class NativeRemote
{
    internal int Id;

    internal string Name;

    internal string Code;

    internal bool IsDirector;

    internal bool IsPaired;
}

/// <summary>
/// What a Director changed on a client, as the receiver reports it.
/// </summary>
internal enum _RFRemoteUpdate
{
    RFRemoteUpdateVisibility = 0,
    RFRemoteUpdateEmphasize = 1,
    RFRemoteUpdateFrame = 2,
    RFRemoteUpdateOrientation = 3,
    RFRemoteUpdateScale = 4,
    RFRemoteUpdateRecording = 5,
    RFRemoteUpdateStartupVisibility = 6,
    RFRemoteUpdateClientName = 7,
}

/// <summary>
/// The Ditto remote manager behind a _DTRemoteManager pointer.
/// </summary>
internal sealed unsafe class NativeRemoteManager
{
    internal static readonly List<string> KnownRemotes = new List<string>();

    internal void* Context;

    internal _DTRemoteManager* Self;

    internal bool EnableApproveDenyConnections;

    internal List<Dictionary<string, object>> DeviceList = new List<Dictionary<string, object>>();
}

internal unsafe partial class NativeMethods
{
    #region Reflector remotes

    /// <summary>
    /// Checks the code the user typed for a remote that asked to pair: the remote's own code pairs it, any
    /// other refuses it. Either way the pairing prompt closes.
    /// </summary>
    internal static void RFServerSendRemotePairCode(_RFServer* server, int remoteId, _SQString* code)
    {
        NativeServer target = Server(server);
        string codeValue = SQStringValue(code);
        target.Dispatch(() =>
        {
            NativeRemote remote = target.Remote(remoteId);
            if (remote == null || remote.IsPaired)
            {
                return;
            }

            NativeMethods.OnRemoteAuthorization(server, CachedString(target, "RemoteName", remote.Name), -1, target.Context);
            if (remote.Code == codeValue)
            {
                remote.IsPaired = true;
                NativeMethods.OnRemoteDidConnect(server, CachedString(target, "RemoteName", remote.Name), remote.Id, target.Context);
            }
            else
            {
                target.RemoveRemote(remoteId);
            }
        }, false);
    }

    internal static void RFServerDenyRemotePairing(_RFServer* server, int remoteId)
    {
        NativeServer target = Server(server);
        target.Dispatch(() =>
        {
            NativeRemote remote = target.Remote(remoteId);
            if (remote != null && remote.IsPaired == false)
            {
                target.RemoveRemote(remoteId);
                NativeMethods.OnRemoteAuthorization(server, CachedString(target, "RemoteName", remote.Name), -1, target.Context);
            }
        }, false);
    }

    internal static bool RFServerIsDirectorConnected(_RFServer* server)
    {
        return Server(server).Remotes().Any(r => r.IsPaired && r.IsDirector);
    }

    internal static _SQString* RFServerGetConnectedDirectorName(_RFServer* server)
    {
        NativeServer target = Server(server);
        NativeRemote director = target.Remotes().FirstOrDefault(r => r.IsPaired && r.IsDirector);
        return CachedString(target, "DirectorName", director?.Name);
    }

    internal static int RFServerNumberOfStudentsConnected(_RFServer* server)
    {
        return Server(server).Remotes().Count(r => r.IsPaired && r.IsDirector == false);
    }

    internal static void RFServerSetEnableRemoteBroadcast(_RFServer* server, bool isDirector, bool enable)
    {
        NativeServer target = Server(server);
        if (isDirector)
        {
            target.EnableDirectorBroadcast = enable;
        }
        else
        {
            target.EnableStudentBroadcast = enable;
        }

        target.Announce();
    }

    internal static void RFServerSetShowQuickConnectWindow(_RFServer* server, bool isShown)
    {
        Server(server).IsQuickConnectWindowShown = isShown;
    }

    internal static void RFServerSetRemoteDisplayQuickConnectCode(_RFServer* server, _SQString* code)
    {
        Server(server).RemoteDisplayQuickConnectCode = SQStringValue(code);
    }

    #endregion Reflector remotes

    #region Ditto remote manager

    internal static _DTRemoteManager* DTRemoteManagerCreate(_RFServer* server, void* context)
    {
        NativeRemoteManager manager = new NativeRemoteManager { Context = context };
        manager.Self = (_DTRemoteManager*)NativeCreate(manager);
        Server(server).RemoteManager = manager;
        return manager.Self;
    }

    internal static void DTRemoteManagerDestroy(_DTRemoteManager* manager)
    {
        NativeDestroy(manager);
    }

    internal static void DTRemoteManagerClearKnownRemotes()
    {
        lock (NativeRemoteManager.KnownRemotes)
        {
            NativeRemoteManager.KnownRemotes.Clear();
        }
    }

    /// <summary>
    /// Keeps a copy of the client list the moderators see.
    /// </summary>
    internal static void DTRemoteManagerUpdateDeviceList(_DTRemoteManager* manager, _SQArray* list)
    {
        NativeRemoteManager target = NativeTarget<NativeRemoteManager>(manager);
        SQArrayObject array = NativeTarget<SQObject>(list) as SQArrayObject;
        if (target == null || array == null)
        {
            return;
        }

        target.DeviceList = array.Items.OfType<SQDictionaryObject>().Select(d => new Dictionary<string, object>(d.Values)).ToList();
    }

    internal static bool DTRemoteManagerGetEnableApproveDenyConnections(_DTRemoteManager* manager)
    {
        return NativeTarget<NativeRemoteManager>(manager).EnableApproveDenyConnections;
    }

    #endregion Ditto remote manager
}

namespace RFServerWrapper.StandIn
{
    /// <summary>
    /// Plays a Reflector Director or Reflector Student app against the stand-in receiver (see stubs/NativeServer).
    /// </summary>
    public static unsafe class StandInRemote
    {
        /// <summary>
        /// A remote asks to pair, showing the given 4-digit code to its user. Returns the remote's id, or -1 when
        /// the receiver doesn't let that kind of remote find it.
        /// </summary>
        public static int RequestPairing(RFServerWrapper wrapper, string name, string code, bool isDirector)
        {
            NativeServer server = NativeMethods.Server(wrapper.server);
            int id = -1;
            if ((isDirector ? server.EnableDirectorBroadcast : server.EnableStudentBroadcast) == false)
            {
                return id;
            }

            server.Dispatch(() =>
            {
                NativeRemote remote = server.AddRemote(name, code, isDirector);
                id = remote.Id;
                NativeMethods.OnRemoteAuthorization(server.Self, NativeMethods.CachedString(server, "RemoteName", name), remote.Id, server.Context);
            }, true);
            return id;
        }

        public static bool IsPaired(RFServerWrapper wrapper, int remoteId)
        {
            NativeRemote remote = NativeMethods.Server(wrapper.server).Remote(remoteId);
            return remote != null && remote.IsPaired;
        }

        public static void Disconnect(RFServerWrapper wrapper, int remoteId)
        {
            NativeServer server = NativeMethods.Server(wrapper.server);
            server.Dispatch(() =>
            {
                if (server.RemoveRemote(remoteId) != null)
                {
                    NativeMethods.OnRemoteDidDisconnect(server.Self, remoteId, server.Context);
                }
            }, true);
        }

        public static bool SetVisibility(RFServerWrapper wrapper, int remoteId, int clientIndex, bool isVisible)
        {
            return Update(wrapper, remoteId, clientIndex, _RFRemoteUpdate.RFRemoteUpdateVisibility, c => c.IsVisible = isVisible);
        }

        public static bool SetEmphasized(RFServerWrapper wrapper, int remoteId, int clientIndex, bool isEmphasized)
        {
            return Update(wrapper, remoteId, clientIndex, _RFRemoteUpdate.RFRemoteUpdateEmphasize, c => NativeMethods.RFServerSetClientEmphasized(NativeMethods.Server(wrapper.server).Self, c.Index, isEmphasized ? 1 : 0));
        }

        public static bool SetFrame(RFServerWrapper wrapper, int remoteId, int clientIndex, string deviceFrame)
        {
            return Update(wrapper, remoteId, clientIndex, _RFRemoteUpdate.RFRemoteUpdateFrame, c => c.DeviceFrame = deviceFrame);
        }

        public static bool SetOrientation(RFServerWrapper wrapper, int remoteId, int clientIndex, RFServerWrapperDeviceOrientation forcedOrientation)
        {
            return Update(wrapper, remoteId, clientIndex, _RFRemoteUpdate.RFRemoteUpdateOrientation, c => c.ForcedOrientation = (int)forcedOrientation);
        }

        public static bool SetScale(RFServerWrapper wrapper, int remoteId, int clientIndex, RFWinLayoutScaleMode scaleMode)
        {
            return Update(wrapper, remoteId, clientIndex, _RFRemoteUpdate.RFRemoteUpdateScale, c => c.ScaleMode = (int)scaleMode);
        }

        public static bool SetWantsToBeRecording(RFServerWrapper wrapper, int remoteId, int clientIndex, bool wantsToBeRecording)
        {
            return Update(wrapper, remoteId, clientIndex, _RFRemoteUpdate.RFRemoteUpdateRecording, c => c.WantsToBeRecording = wantsToBeRecording);
        }

        public static bool SetStartupVisibility(RFServerWrapper wrapper, int remoteId, int clientIndex, RFServerWrapperDeviceStartupVisibility visibility)
        {
            return Update(wrapper, remoteId, clientIndex, _RFRemoteUpdate.RFRemoteUpdateStartupVisibility, c => c.StartupVisibility = (_RFDeviceStartupVisibility)visibility);
        }

        public static bool SetClientName(RFServerWrapper wrapper, int remoteId, int clientIndex, string name)
        {
            return Update(wrapper, remoteId, clientIndex, _RFRemoteUpdate.RFRemoteUpdateClientName, c => c.Name = name);
        }

        /// <summary>
        /// The Director asks the receiver to show or hide its Quick Connect window, or to go full screen.
        /// </summary>
        public static bool Request(RFServerWrapper wrapper, int remoteId, bool showQuickConnect, bool? fullscreen)
        {
            NativeServer server = NativeMethods.Server(wrapper.server);
            bool result = false;
            server.Dispatch(() =>
            {
                NativeRemote remote = server.Remote(remoteId);
                if (remote == null || remote.IsPaired == false || remote.IsDirector == false)
                {
                    return;
                }

                if (showQuickConnect != server.IsQuickConnectWindowShown)
                {
                    NativeMethods.OnShowQuickConnect(server.Self, showQuickConnect, server.Context);
                }

                if (fullscreen.HasValue)
                {
                    NativeMethods.OnFullscreen(server.Self, fullscreen.Value, server.Context);
                }

                result = true;
            }, true);
            return result;
        }

        private static bool Update(RFServerWrapper wrapper, int remoteId, int clientIndex, _RFRemoteUpdate update, Action<NativeClient> change)
        {
            NativeServer server = NativeMethods.Server(wrapper.server);
            bool result = false;
            server.Dispatch(() =>
            {
                NativeRemote remote = server.Remote(remoteId);
                NativeClient client = server.Client(clientIndex);
                if (remote == null || remote.IsPaired == false || remote.IsDirector == false || client == null)
                {
                    return;
                }

                change(client);
                NativeMethods.OnRemoteUpdatedClient(server.Self, clientIndex, update, server.Context);
                result = true;
            }, true);
            return result;
        }
    }

    /// <summary>
    /// Plays the Ditto moderator app against the stand-in Ditto remote manager (see stubs/NativeServer).
    /// </summary>
    public static unsafe class StandInModerator
    {
        /// <summary>
        /// A moderator app connects: one the manager does not know yet pairs through the on-screen code and is
        /// known from then on; a known one connects without a code. Returns whether the code was shown.
        /// </summary>
        public static bool ShowCode(RFServerWrapper wrapper, string moderatorName, string code)
        {
            lock (NativeRemoteManager.KnownRemotes)
            {
                if (NativeRemoteManager.KnownRemotes.Contains(moderatorName))
                {
                    return false;
                }

                NativeRemoteManager.KnownRemotes.Add(moderatorName);
            }

            Run(wrapper, manager =>
            {
                _SQString* pin = NativeMethods.SQStringFromString(code);
                NativeMethods.OnShowOnScreenCode(manager.Self, pin, manager.Context);
                NativeMethods.SQObjectRelease(pin);
            });
            return true;
        }

        public static void HideCode(RFServerWrapper wrapper, bool resetVisibility)
        {
            Run(wrapper, manager =>
            {
                if (resetVisibility)
                {
                    NativeMethods.OnHideCodeAndResetVisibility(manager.Self, manager.Context);
                }
                else
                {
                    NativeMethods.OnHideOnScreenCodeFromManager(manager.Self, manager.Context);
                }
            });
        }

        public static void SetApproveDenyConnections(RFServerWrapper wrapper, bool enable)
        {
            Run(wrapper, manager =>
            {
                manager.EnableApproveDenyConnections = enable;
                NativeMethods.OnApproveDenyModeChanged(manager.Self, manager.Context);
            });
        }

        public static void Approve(RFServerWrapper wrapper, int clientIndex, bool approve)
        {
            Run(wrapper, manager => NativeMethods.OnApproveConnection(manager.Self, clientIndex, approve, manager.Context));
        }

        public static void Disconnect(RFServerWrapper wrapper, int clientIndex)
        {
            Run(wrapper, manager => NativeMethods.OnRemoveAllConnectionsForClient(manager.Self, clientIndex, manager.Context));
        }

        /// <summary>
        /// Names of the clients in the list the moderator app was last sent.
        /// </summary>
        public static List<string> DeviceNames(RFServerWrapper wrapper)
        {
            return NativeMethods.Server(wrapper.server).RemoteManager.DeviceList.Select(d => d["name"] as string).ToList();
        }

        private static void Run(RFServerWrapper wrapper, Action<NativeRemoteManager> action)
        {
            NativeServer server = NativeMethods.Server(wrapper.server);
            server.Dispatch(() => action(server.RemoteManager), true);
        }
    }
}
