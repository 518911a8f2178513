// Stand-in for the native Reflector server library: the local capture devices (webcam, microphone and the
// audio-input controller). There is no camera or microphone here: the stand-in webcam paints a moving test
// pattern and streams it into the receiver as a LocalCamera client, the stand-in microphone reports the
// level of a quiet test tone. Each is listed as this machine's one device of its kind.
using System;
using System.Collections.Generic;
using System.Threading;
using RFServerWrapper;

/// <summary>
/// A local connection (camera or audio) whose start and stop call back into the wrapper's thunks with the
/// capture object as context.
/// </summary>
internal sealed unsafe class NativeLocalConnection
{
    internal bool IsCamera;

    internal void* Capture;

    internal bool IsStarted;

    internal void* Self;
}

/// <summary>
/// The stand-in webcam behind an _RFWindowsCameraCapture pointer.
/// </summary>
internal sealed unsafe class NativeCameraCapture
{
    internal const string DeviceId = "standin-camera-0";

    internal const string DeviceName = "Stand-in Camera";

    private Thread frameThread;

    private volatile bool isCapturing;

    internal NativeServer Server;

    internal string SelectedId;

    internal string SelectedName;

    internal int ClientIndex = -1;

    internal void* Self;

    internal void Start()
    {
        if (this.isCapturing)
        {
            return;
        }

        this.isCapturing = true;
        this.frameThread = new Thread(this.CaptureFrames) { IsBackground = true, Name = "StandInCamera" };
        this.frameThread.Start();
    }

    internal void Stop()
    {
        if (this.isCapturing == false)
        {
            return;
        }

        this.isCapturing = false;
        this.frameThread?.Join(2000);
    }

    // The camera connects as a LocalCamera client (the chosen device, or the default one when none is chosen),
    // then streams until stopped and disconnects.
    private void CaptureFrames()
    {
        this.Server.Dispatch(() =>
        {
            NativeClient client = this.Server.AddClient(this.SelectedName ?? DeviceName, this.SelectedId ?? DeviceId, (ulong)RFWinClientDeviceType.RFWinClientDeviceLocalCamera, (ulong)RFWinClientConnectionType.LocalCamera);
            if (client != null)
            {
                this.ClientIndex = client.Index;
                NativeMethods.OnClientDidConnect(this.Server.Self, client.Index, this.Server.Context);
                NativeSender.StartMirroring(this.Server, client, 640, 480, 0);
            }
        }, true);
        if (this.ClientIndex >= 0)
        {
            this.StreamTestPattern();
        }

        int clientIndex = this.ClientIndex;
        this.ClientIndex = -1;
        this.isCapturing = false;
        this.Server.Dispatch(() => this.Server.RemoveClient(clientIndex), false);
    }

    // A test pattern of colour bars that scroll, ten frames a second.
    private void StreamTestPattern()
    {
        uint[] bars = { 0xFFFFFFFF, 0xFFFFFF00, 0xFF00FFFF, 0xFF00FF00, 0xFFFF00FF, 0xFFFF0000, 0xFF0000FF, 0xFF000000 };
        byte[] pixels = new byte[640 * 480 * 4];
        int frame = 0;
        while (this.isCapturing)
        {
            for (int y = 0; y < 480; y++)
            {
                for (int x = 0; x < 640; x++)
                {
                    uint pixel = bars[((x + frame * 4) % 640) * bars.Length / 640];
                    int offset = (y * 640 + x) * 4;
                    pixels[offset] = (byte)pixel;
                    pixels[offset + 1] = (byte)(pixel >> 8);
                    pixels[offset + 2] = (byte)(pixel >> 16);
                    pixels[offset + 3] = 0xFF;
                }
            }

            int clientIndex = this.ClientIndex;
            this.Server.Dispatch(() => NativeSender.SendFrame(this.Server, this.Server.Client(clientIndex), pixels, 640, 480, false), false);
            frame++;
            Thread.Sleep(100);
        }
    }
}

/// <summary>
/// The stand-in microphone behind an _RFWindowsMicrophoneCapture pointer.
/// </summary>
internal sealed unsafe class NativeMicrophoneCapture
{
    internal const string DeviceId = "standin-microphone-0";

    internal const string DeviceName = "Stand-in Microphone";

    private Thread levelThread;

    private volatile bool isCapturing;

    internal NativeServer Server;

    internal string SelectedId;

    internal double Volume = 1;

    internal void* Self;

    internal void Start()
    {
        if (this.isCapturing)
        {
            return;
        }

        this.isCapturing = true;
        this.levelThread = new Thread(this.MeasureLevels) { IsBackground = true, Name = "StandInMicrophone" };
        this.levelThread.Start();
    }

    internal void Stop()
    {
        this.isCapturing = false;
        this.levelThread?.Join(2000);
    }

    // The level of each 50 ms of a 440 Hz tone at 10% amplitude, as a rating of 0..15.
    private void MeasureLevels()
    {
        const int sampleRate = 48000;
        const int samples = sampleRate / 20;
        long position = 0;
        while (this.isCapturing)
        {
            float energy = 0;
            for (int i = 0; i < samples; i++, position++)
            {
                float sample = (float)(0.1 * this.Volume * Math.Sin(2 * Math.PI * 440 * position / sampleRate));
                energy += NativeMethods.MagnitudeSquared(sample, 0);
            }

            float decibels = 10f * NativeMethods.Log2f(Math.Max(energy / samples, 1e-10f)) / NativeMethods.Log2f(10f);
            int rating = Math.Max(0, Math.Min(15, (int)((decibels + 60f) / 4f)));
            this.Server.Dispatch(() => NativeMethods.OnHasVoiceRating(this.Server.Self, rating, this.Server.Context), false);
            Thread.Sleep(50);
        }
    }
}

internal unsafe partial class NativeMethods
{
    internal static _RFWinAudioInputController* _globalAudioDeviceController;

    /// <summary>
    /// Creates the audio-input controller that lists the machine's microphones.
    /// </summary>
    internal static void RFWinAudioInputControllerCreate()
    {
        _globalAudioDeviceController = (_RFWinAudioInputController*)NativeCreate(new List<string> { NativeMicrophoneCapture.DeviceId });
    }

    #region Local connections

    /// <summary>
    /// Starts or stops a local connection; the connection calls the start or stop thunk with its capture.
    /// </summary>
    internal static void RFLocalConnectionSetEnabled(void* connection, bool enable)
    {
        NativeLocalConnection target = NativeTarget<NativeLocalConnection>(connection);
        if (target.IsStarted == enable)
        {
            return;
        }

        target.IsStarted = enable;
        if (target.IsCamera)
        {
            if (enable)
            {
                StartLocalCameraConnection((_RFLocalCameraConnection*)target.Self, target.Capture);
            }
            else
            {
                StopLocalCameraConnection((_RFLocalCameraConnection*)target.Self, target.Capture);
            }
        }
        else if (enable)
        {
            RFWindowsLocalAudioConnectionStart((_RFLocalAudioConnection*)target.Self, target.Capture);
        }
        else
        {
            RFWindowsLocalAudioConnectionStop((_RFLocalAudioConnection*)target.Self, target.Capture);
        }
    }

    private static void CreateLocalConnection(bool isCamera, void* capture)
    {
        NativeLocalConnection connection = new NativeLocalConnection { IsCamera = isCamera, Capture = capture };
        connection.Self = NativeCreate(connection);
        ((NativeObjectHeader*)capture)->first = connection.Self;
    }

    #endregion Local connections

    #region Camera

    /// <summary>
    /// Creates the webcam capture for a server, with its local camera connection in its first field.
    /// </summary>
    internal static _RFWindowsCameraCapture* RFWindowsCameraCaptureCreate(_RFServer* server)
    {
        NativeCameraCapture capture = new NativeCameraCapture { Server = Server(server) };
        capture.Self = NativeCreate(capture);
        CreateLocalConnection(true, capture.Self);
        return (_RFWindowsCameraCapture*)capture.Self;
    }

    internal static void RFWindowsCameraCaptureDestroy(_RFWindowsCameraCapture* capture)
    {
        NativeCameraCapture target = NativeTarget<NativeCameraCapture>(capture);
        if (target == null)
        {
            return;
        }

        target.Stop();
        NativeDestroy(RFWindowsCameraCaptureGetLocalConnection(capture));
        NativeDestroy(capture);
    }

    /// <summary>
    /// Chooses the capture device by id; null (or an unknown id) leaves the default device to be used.
    /// </summary>
    internal static void RFWindowsCameraCaptureSetDevice(_RFWindowsCameraCapture* capture, sbyte* id, sbyte* name)
    {
        NativeCameraCapture target = NativeTarget<NativeCameraCapture>(capture);
        string deviceId = id == null ? null : new string(id);
        target.SelectedId = deviceId == NativeCameraCapture.DeviceId ? deviceId : null;
        target.SelectedName = target.SelectedId == null ? null : new string(name);
    }

    internal static void RFWindowsCameraCaptureStart(_RFWindowsCameraCapture* capture)
    {
        NativeTarget<NativeCameraCapture>(capture).Start();
    }

    internal static void RFWindowsCameraCaptureStop(_RFWindowsCameraCapture* capture)
    {
        NativeTarget<NativeCameraCapture>(capture).Stop();
    }

    /// <summary>
    /// Ids and names of the machine's webcams.
    /// </summary>
    internal static List<KeyValuePair<string, string>> RFWindowsCameraCaptureGetDevices(_RFWindowsCameraCapture* capture)
    {
        return new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(NativeCameraCapture.DeviceId, NativeCameraCapture.DeviceName) };
    }

    #endregion Camera

    #region Microphone

    /// <summary>
    /// Creates the microphone capture for a server, with its local audio connection in its first field.
    /// </summary>
    internal static _RFWindowsMicrophoneCapture* RFWindowsMicrophoneCaptureCreate(_RFServer* server)
    {
        NativeMicrophoneCapture capture = new NativeMicrophoneCapture { Server = Server(server) };
        capture.Self = NativeCreate(capture);
        CreateLocalConnection(false, capture.Self);
        return (_RFWindowsMicrophoneCapture*)capture.Self;
    }

    internal static void RFWindowsMicrophoneCaptureSetDevice(_RFWindowsMicrophoneCapture* capture, _SQString* id)
    {
        string deviceId = SQStringValue(id);
        NativeTarget<NativeMicrophoneCapture>(capture).SelectedId = deviceId == NativeMicrophoneCapture.DeviceId ? deviceId : null;
    }

    internal static void RFWindowsMicrophoneCaptureSetVolume(_RFWindowsMicrophoneCapture* capture, double volume)
    {
        NativeTarget<NativeMicrophoneCapture>(capture).Volume = Math.Max(0, Math.Min(1, volume));
    }

    internal static void RFWindowsMicrophoneCaptureStart(_RFWindowsMicrophoneCapture* capture)
    {
        NativeMicrophoneCapture target = NativeTarget<NativeMicrophoneCapture>(capture);
        if (target.SelectedId != null)
        {
            target.Start();
        }
    }

    internal static void RFWindowsMicrophoneCaptureStop(_RFWindowsMicrophoneCapture* capture)
    {
        NativeTarget<NativeMicrophoneCapture>(capture).Stop();
    }

    /// <summary>
    /// Ids and names of the machine's microphones, as the audio-input controller lists them.
    /// </summary>
    internal static List<KeyValuePair<string, string>> RFWinAudioInputControllerGetDevices()
    {
        RFWinAudioInputPopulateTheDevices();
        List<KeyValuePair<string, string>> devices = new List<KeyValuePair<string, string>>();
        foreach (string id in NativeTarget<List<string>>(_globalAudioDeviceController))
        {
            devices.Add(new KeyValuePair<string, string>(id, NativeMicrophoneCapture.DeviceName));
        }

        return devices;
    }

    #endregion Microphone
}
