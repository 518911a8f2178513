// Stand-in for the native Reflector server library: what a sender does to the receiver. The real library
// takes AirPlay, Google Cast, Miracast and Squirrels Streaming Protocol sessions from the network; here a
// sender is played through StandInSender (used by tests, and by the stand-in webcam), whose calls run on
// the receiver's own thread and raise the same callbacks a real session would.
using System;
using System.Collections.Generic;
using System.Text;
using RFServerWrapper;

/// <summary>
/// A sender waiting for its user to type the on-screen code.
/// </summary>
internal sealed class NativePendingSender
{
    /// <summary>
    /// Connect refuses a sender whose protocols are all disabled, or whose AirPlay password does
    /// not match under the password mode. Under an on-screen mode (the one-time modes only for ids
    /// not yet remembered) it parks the sender as the server's single PendingSender with a random
    /// four-digit code until EnterCode gets that code. Otherwise it accepts the sender at once.
    /// Accept adds the client, remembers its id and raises the connect callback, plus a visibility
    /// request under the prompt startup mode. StandInSender runs each call through a waiting
    /// Dispatch, looking the client up by index.
    /// </summary>
    internal string Name;

    internal string Id;

    internal ulong DeviceType;

    internal ulong ConnectionTypes;

    internal string Code;
}

/// <summary>
/// Sender sessions, run on the server's thread.
/// </summary>
internal static unsafe class NativeSender
{
    internal const ulong AirPlayConnections = (ulong)(RFWinClientConnectionType.AirPlayAudio | RFWinClientConnectionType.AirPlayMirroring | RFWinClientConnectionType.AirPlayVideo);

    internal const ulong CastConnections = (ulong)(RFWinClientConnectionType.CastMirroring | RFWinClientConnectionType.CastMedia);

    private static readonly Random CodeRandom = new Random();

    /// <summary>
    /// A sender asks to connect. Returns the new client; null when refused or when it must first type the
    /// on-screen code (then the code is shown and the sender waits in the server's pending list).
    /// </summary>
    internal static NativeClient Connect(NativeServer server, string name, string id, ulong deviceType, ulong connectionTypes, string password)
    {
        if (server.IsProtocolDisabled(connectionTypes))
        {
            Squirrels.Logger.I("NATIVE", "Refused " + name + ": its protocol is disabled");
            return null;
        }

        bool isSSP = (connectionTypes & (ulong)RFWinClientConnectionType.SquirrelsStreamingProtocol) != 0;
        bool isAirPlay = (connectionTypes & AirPlayConnections) != 0;
        if (isAirPlay && server.AirPlaySecurityMode == (int)RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeString && password != server.AirPlayPassword)
        {
            Squirrels.Logger.I("NATIVE", "Refused " + name + ": wrong password");
            return null;
        }

        bool needsCode = (isAirPlay && server.AirPlaySecurityMode == (int)RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeOnscreen)
            || (isAirPlay && server.AirPlaySecurityMode == (int)RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeOnscreenOneTime && server.IsKnownSender(id) == false)
            || (isSSP && server.SSPSecurityMode == (int)RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeOnscreen)
            || (isSSP && server.SSPSecurityMode == (int)RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeOnscreenOneTime && server.IsKnownSender(id) == false);
        if (needsCode)
        {
            NativePendingSender pending = new NativePendingSender { Name = name, Id = id, DeviceType = deviceType, ConnectionTypes = connectionTypes };
            lock (CodeRandom)
            {
                pending.Code = CodeRandom.Next(0, 10000).ToString("0000");
            }

            server.PendingSender = pending;
            ShowOnscreenCode(server, pending.Code);
            return null;
        }

        return Accept(server, name, id, deviceType, connectionTypes);
    }

    /// <summary>
    /// The waiting sender types a code; the right one hides the code and connects it.
    /// </summary>
    internal static NativeClient EnterCode(NativeServer server, string code)
    {
        NativePendingSender pending = server.PendingSender;
        if (pending == null || pending.Code != code)
        {
            return null;
        }

        server.PendingSender = null;
        NativeMethods.OnHideOnscreenCode(server.Self, server.Context);
        return Accept(server, pending.Name, pending.Id, pending.DeviceType, pending.ConnectionTypes);
    }

    private static NativeClient Accept(NativeServer server, string name, string id, ulong deviceType, ulong connectionTypes)
    {
        NativeClient client = server.AddClient(name, id, deviceType, connectionTypes);
        if (client == null)
        {
            return null;
        }

        server.RememberSender(id);
        NativeMethods.OnClientDidConnect(server.Self, client.Index, server.Context);
        if (client.StartupVisibility == _RFDeviceStartupVisibility.RFDeviceStartupVisibilityPrompt)
        {
            NativeMethods.OnClientWantsVisibilityPermission(server.Self, client.Index, server.Context);
        }

        return client;
    }

    private static void ShowOnscreenCode(NativeServer server, string code)
    {
        byte[] codeBytes = Encoding.ASCII.GetBytes(code + "\0");
        byte[] ipBytes = Encoding.ASCII.GetBytes(server.BroadcastIP() + "\0");
        fixed (byte* codePointer = codeBytes)
        fixed (byte* ipPointer = ipBytes)
        {
            sbyte* ip = (sbyte*)ipPointer;
            NativeMethods.OnShowOnscreenCode(server.Self, &ip, 1, (sbyte*)codePointer, server.Context);
        }
    }

    internal static bool StartAudio(NativeServer server, NativeClient client)
    {
        if (client == null)
        {
            return false;
        }

        client.HasAudio = true;
        NativeMethods.OnAudioSetupClient(server.Self, _AirplayAudioMode.AirplayAudioModeALAC, 44100, 2, 352, 11025, client.Index, server.Context);
        return true;
    }

    internal static bool SendSongInfo(NativeServer server, NativeClient client, string artist, string album, string trackName, byte[] artwork)
    {
        if (client == null || client.HasAudio == false)
        {
            return false;
        }

        SQStringObject artistString = NativeMethods.SQStringCreate(artist);
        SQStringObject albumString = NativeMethods.SQStringCreate(album);
        SQStringObject trackString = NativeMethods.SQStringCreate(trackName);
        NativeMethods.OnAudioHasSongInfo(server.Self, client.Index, (_SQString*)NativeMethods.NativeOf(artistString), (_SQString*)NativeMethods.NativeOf(albumString), (_SQString*)NativeMethods.NativeOf(trackString), server.Context);
        NativeMethods.SQObjectRelease(artistString);
        NativeMethods.SQObjectRelease(albumString);
        NativeMethods.SQObjectRelease(trackString);
        if (artwork != null)
        {
            fixed (byte* bytes = artwork)
            {
                NativeMethods.OnAudioHasAlbumArtwork(server.Self, client.Index, bytes, (ulong)artwork.Length, server.Context);
            }
        }

        return true;
    }

    internal static bool StartMirroring(NativeServer server, NativeClient client, int width, int height, int rotation)
    {
        if (client == null)
        {
            return false;
        }

        client.HasMirroring = true;
        client.DefaultOrientation = DefaultOrientation(rotation);
        SQStringObject name = NativeMethods.SQStringCreate(client.Name);
        NativeMethods.OnMirroringSetClientFrame(server.Self, width, height, rotation, (_SQString*)NativeMethods.NativeOf(name), client.Index, server.Context);
        NativeMethods.SQObjectRelease(name);
        return true;
    }

    internal static bool StartVideo(NativeServer server, NativeClient client, int width, int height, int rotation, double duration)
    {
        if (client == null)
        {
            return false;
        }

        client.HasVideo = true;
        client.DefaultOrientation = DefaultOrientation(rotation);
        client.VideoDuration = duration;
        client.VideoPosition = 0;
        SQStringObject name = NativeMethods.SQStringCreate(client.Name);
        NativeMethods.OnVideoSetClientFrame(server.Self, width, height, rotation, (_SQString*)NativeMethods.NativeOf(name), client.Index, server.Context);
        NativeMethods.SQObjectRelease(name);
        server.SetVideoState(client, (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying);
        return true;
    }

    /// <summary>
    /// One decoded frame (BGRA) of the client's mirroring or video stream.
    /// </summary>
    internal static bool SendFrame(NativeServer server, NativeClient client, byte[] pixels, int width, int height, bool isVideo)
    {
        if (client == null || (isVideo ? client.HasVideo : client.HasMirroring) == false)
        {
            return false;
        }

        SQPixelBufferObject buffer = NativeMethods.SQPixelBufferCreateBGRA(pixels, width, height);
        _SQPixelBuffer* pixelBuffer = (_SQPixelBuffer*)NativeMethods.NativeOf(buffer);
        server.Recorder.AddFrame(client.Index, buffer);
        if (isVideo)
        {
            NativeMethods.OnVideoHasPixelBuffer(server.Self, pixelBuffer, client.Index, server.Context);
        }
        else
        {
            NativeMethods.OnMirroringHasPixelBuffer(server.Self, pixelBuffer, client.Index, server.Context);
        }

        NativeMethods.SQObjectRelease(buffer);
        return true;
    }

    internal static bool StopMirroring(NativeServer server, NativeClient client)
    {
        if (client == null || client.HasMirroring == false)
        {
            return false;
        }

        client.HasMirroring = false;
        NativeMethods.OnMirroringDidDisableClient(server.Self, client.Index, server.Context);
        return true;
    }

    internal static bool StopVideo(NativeServer server, NativeClient client)
    {
        if (client == null || client.HasVideo == false)
        {
            return false;
        }

        client.HasVideo = false;
        client.VideoState = (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStateDone;
        NativeMethods.OnVideoDidDisableClient(server.Self, client.Index, server.Context);
        return true;
    }

    internal static bool Rename(NativeServer server, NativeClient client, string name)
    {
        if (client == null)
        {
            return false;
        }

        client.Name = name;
        NativeMethods.OnClientNameChanged(server.Self, client.Index, server.Context);
        return true;
    }

    internal static bool SendThumbnail(NativeServer server, NativeClient client, byte[] imageData)
    {
        if (client == null || imageData == null)
        {
            return false;
        }

        fixed (byte* bytes = imageData)
        {
            NativeMethods.OnHasThumbnailPreview(server.Self, client.Index, bytes, (ulong)imageData.Length, server.Context);
        }

        return true;
    }

    private static int DefaultOrientation(int rotation)
    {
        bool isPortrait = rotation == -90 || rotation == 90 || rotation == 270;
        return (int)(isPortrait ? RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom : RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft);
    }

    /// <summary>
    /// A stable id for a sender that did not give one: its name and type, shaped like a MAC address.
    /// </summary>
    internal static string IdFor(string name, ulong deviceType)
    {
        uint hash = 2166136261;
        foreach (char c in (name ?? "") + deviceType)
        {
            hash = (hash ^ c) * 16777619;
        }

        return string.Format("02:00:{0:X2}:{1:X2}:{2:X2}:{3:X2}", hash >> 24, (hash >> 16) & 0xFF, (hash >> 8) & 0xFF, hash & 0xFF);
    }
}

namespace RFServerWrapper.StandIn
{
    /// <summary>
    /// Plays a sender against the stand-in receiver of a running RFServerWrapper (see stubs/NativeServer).
    /// Each call runs on the receiver's thread and returns once its callbacks were raised.
    /// </summary>
    public static unsafe class StandInSender
    {
        /// <summary>
        /// Connects a sender. Returns its client index; 0 when it waits for the on-screen code; -1 when refused.
        /// </summary>
        public static int Connect(RFServerWrapper wrapper, string name, RFWinClientDeviceType deviceType, RFWinClientConnectionType connectionTypes, string id = null, string password = null)
        {
            NativeServer server = NativeMethods.Server(wrapper.server);
            int result = -1;
            server.Dispatch(() =>
            {
                NativeClient client = NativeSender.Connect(server, name, id ?? NativeSender.IdFor(name, (ulong)deviceType), (ulong)deviceType, (ulong)connectionTypes, password);
                result = client != null ? client.Index : server.PendingSender != null ? 0 : -1;
            }, true);
            return result;
        }

        /// <summary>
        /// The waiting sender types the on-screen code. Returns its client index, or -1 for a wrong code.
        /// </summary>
        public static int EnterOnScreenCode(RFServerWrapper wrapper, string code)
        {
            NativeServer server = NativeMethods.Server(wrapper.server);
            int result = -1;
            server.Dispatch(() =>
            {
                NativeClient client = NativeSender.EnterCode(server, code);
                result = client != null ? client.Index : -1;
            }, true);
            return result;
        }

        public static bool StartAudio(RFServerWrapper wrapper, int clientIndex)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.StartAudio(server, client));
        }

        public static bool SendSongInfo(RFServerWrapper wrapper, int clientIndex, string artist, string album, string trackName, byte[] artwork)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.SendSongInfo(server, client, artist, album, trackName, artwork));
        }

        public static bool StartMirroring(RFServerWrapper wrapper, int clientIndex, int width, int height, int rotation)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.StartMirroring(server, client, width, height, rotation));
        }

        public static bool StartVideo(RFServerWrapper wrapper, int clientIndex, int width, int height, int rotation, double duration)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.StartVideo(server, client, width, height, rotation, duration));
        }

        /// <summary>
        /// Sends one frame of BGRA pixels (4 bytes a pixel) on the mirroring or the video stream.
        /// </summary>
        public static bool SendFrame(RFServerWrapper wrapper, int clientIndex, byte[] pixels, int width, int height, bool isVideo)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.SendFrame(server, client, pixels, width, height, isVideo));
        }

        public static bool StopMirroring(RFServerWrapper wrapper, int clientIndex)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.StopMirroring(server, client));
        }

        public static bool StopVideo(RFServerWrapper wrapper, int clientIndex)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.StopVideo(server, client));
        }

        public static bool Rename(RFServerWrapper wrapper, int clientIndex, string name)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.Rename(server, client, name));
        }

        public static bool SendThumbnail(RFServerWrapper wrapper, int clientIndex, byte[] imageData)
        {
            return Run(wrapper, clientIndex, (server, client) => NativeSender.SendThumbnail(server, client, imageData));
        }

        public static bool Disconnect(RFServerWrapper wrapper, int clientIndex)
        {
            return Run(wrapper, clientIndex, (server, client) =>
            {
                server.RemoveClient(client.Index);
                return true;
            });
        }

        private static bool Run(RFServerWrapper wrapper, int clientIndex, Func<NativeServer, NativeClient, bool> action)
        {
            NativeServer server = NativeMethods.Server(wrapper.server);
            bool result = false;
            server.Dispatch(() =>
            {
                NativeClient client = server.Client(clientIndex);
                result = client != null && action(server, client);
            }, true);
            return result;
        }
    }
}
