// Stand-in for the native Reflector server library: the recorder. The real one encodes the recorded
// devices to MP4; this one writes the frames it receives from the recording clients, scaled to the
// recording size, into an uncompressed AVI file, and reports its state, progress and file as the real one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RFServerWrapper;

/// <summary>
/// One recording session of the stand-in receiver.
/// </summary>
internal sealed unsafe class NativeRecorder
{
    private readonly NativeServer server;

    private readonly HashSet<int> recordingClients = new HashSet<int>();

    private readonly List<long> frameOffsets = new List<long>();

    private FileStream file;

    private string filePath;

    internal RFServerWrapperRecorderState State = RFServerWrapperRecorderState.RFServerWrapperRecorderStateInitial;

    internal int Width;

    internal int Height;

    internal float FramesPerSecond = 30;

    internal byte[] BackgroundColor = { 0, 0, 0 };

    internal NativeRecorder(NativeServer server)
    {
        this.server = server;
    }

    internal bool IsRecording(int clientIndex)
    {
        lock (this.recordingClients)
        {
            return this.recordingClients.Contains(clientIndex);
        }
    }

    /// <summary>
    /// Starts recording a client; the first one opens the session. Runs on the server thread.
    /// </summary>
    internal void Start(int clientIndex)
    {
        if (this.server.Client(clientIndex) == null)
        {
            return;
        }

        lock (this.recordingClients)
        {
            if (this.recordingClients.Add(clientIndex) == false || this.recordingClients.Count > 1)
            {
                return;
            }
        }

        this.filePath = Path.Combine(Path.GetTempPath(), "Reflector Recording " + DateTime.Now.ToString("yyyyMMddHHmmss") + ".avi");
        this.file = new FileStream(this.filePath, FileMode.Create, FileAccess.ReadWrite);
        this.frameOffsets.Clear();
        this.SetState(RFServerWrapperRecorderState.RFServerWrapperRecorderStateRecording);
    }

    /// <summary>
    /// Stops recording a client; the last one closes the session and hands over its file.
    /// </summary>
    internal void Stop(int clientIndex)
    {
        lock (this.recordingClients)
        {
            if (this.recordingClients.Remove(clientIndex) == false || this.recordingClients.Count > 0)
            {
                return;
            }
        }

        this.SetState(RFServerWrapperRecorderState.RFServerWrapperRecorderStateFinalizing);
        this.WriteIndexAndHeaders();
        this.file.Dispose();
        this.file = null;
        NativeMethods.OnRecorderProgress(this.server.Self, (ulong)this.frameOffsets.Count, (ulong)this.frameOffsets.Count, this.server.Context);
        this.SetState(RFServerWrapperRecorderState.RFServerWrapperRecorderStateDone);
        NativeMethods.OnRecorderHasFile(this.server.Self, NativeMethods.CachedString(this, "Path", this.filePath), NativeMethods.CachedString(this, "Extension", "avi"), this.server.Context);
        this.SetState(RFServerWrapperRecorderState.RFServerWrapperRecorderStateFinished);
        this.SetState(RFServerWrapperRecorderState.RFServerWrapperRecorderStateInitial);
    }

    /// <summary>
    /// A frame arrived from a client; recorded when the client is being recorded.
    /// </summary>
    internal void AddFrame(int clientIndex, SQPixelBufferObject frame)
    {
        if (this.file == null || this.IsRecording(clientIndex) == false)
        {
            return;
        }

        if (this.frameOffsets.Count == 0)
        {
            if (this.Width <= 0 || this.Height <= 0)
            {
                this.Width = (int)frame.Width;
                this.Height = (int)frame.Height;
            }

            this.WriteIndexAndHeaders();
        }

        this.frameOffsets.Add(this.file.Position);
        this.WriteFrame(frame);
        NativeMethods.OnRecorderProgress(this.server.Self, (ulong)this.frameOffsets.Count, (ulong)this.frameOffsets.Count, this.server.Context);
    }

    private void SetState(RFServerWrapperRecorderState state)
    {
        RFServerWrapperRecorderState previous = this.State;
        this.State = state;
        NativeMethods.OnRecorderChangedState(this.server.Self, (int)previous, (int)state, this.server.Context);
    }

    // A '00db' chunk: the frame scaled to the recording size over the background colour, rows bottom-up.
    private void WriteFrame(SQPixelBufferObject frame)
    {
        byte[] source = frame.GetPixels();
        byte[] pixels = new byte[this.Width * this.Height * 4];
        double scale = Math.Min((double)this.Width / frame.Width, (double)this.Height / frame.Height);
        int scaledWidth = (int)(frame.Width * scale), scaledHeight = (int)(frame.Height * scale);
        int left = (this.Width - scaledWidth) / 2, top = (this.Height - scaledHeight) / 2;
        for (int y = 0; y < this.Height; y++)
        {
            for (int x = 0; x < this.Width; x++)
            {
                int target = ((this.Height - 1 - y) * this.Width + x) * 4;
                int u = x - left, v = y - top;
                if (u >= 0 && v >= 0 && u < scaledWidth && v < scaledHeight)
                {
                    int sourceOffset = (int)((long)v * frame.Height / scaledHeight * frame.Width + (long)u * frame.Width / scaledWidth) * 4;
                    Buffer.BlockCopy(source, sourceOffset, pixels, target, 4);
                }
                else
                {
                    pixels[target] = this.BackgroundColor[2];
                    pixels[target + 1] = this.BackgroundColor[1];
                    pixels[target + 2] = this.BackgroundColor[0];
                    pixels[target + 3] = 0xFF;
                }
            }
        }

        BinaryWriter writer = new BinaryWriter(this.file, Encoding.ASCII, true);
        writer.Write(Encoding.ASCII.GetBytes("00db"));
        writer.Write(pixels.Length);
        writer.Write(pixels);
        writer.Flush();
    }

    // RIFF 'AVI ' with one uncompressed 32-bit video stream; written before the first frame and rewritten
    // with the final counts, followed by the 'idx1' index, when the session ends.
    private void WriteIndexAndHeaders()
    {
        const int headerSize = 224;
        int frameSize = this.Width * this.Height * 4;
        int frames = this.frameOffsets.Count;
        long moviEnd = headerSize + (long)frames * (frameSize + 8);
        BinaryWriter writer = new BinaryWriter(this.file, Encoding.ASCII, true);
        if (frames > 0 || this.file.Length > headerSize)
        {
            this.file.Position = moviEnd;
            writer.Write(Encoding.ASCII.GetBytes("idx1"));
            writer.Write(frames * 16);
            foreach (long offset in this.frameOffsets)
            {
                writer.Write(Encoding.ASCII.GetBytes("00db"));
                writer.Write(0x10);
                writer.Write((int)(offset - (headerSize - 4)));
                writer.Write(frameSize);
            }
        }

        long end = Math.Max(this.file.Position, headerSize);
        int microseconds = (int)(1000000 / Math.Max(this.FramesPerSecond, 1));
        this.file.Position = 0;
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        writer.Write((int)(end - 8));
        writer.Write(Encoding.ASCII.GetBytes("AVI LIST"));
        writer.Write(192);
        writer.Write(Encoding.ASCII.GetBytes("hdrlavih"));
        writer.Write(56);
        writer.Write(microseconds);
        writer.Write(frameSize * (int)Math.Max(this.FramesPerSecond, 1));
        writer.Write(0);
        writer.Write(0x10);
        writer.Write(frames);
        writer.Write(0);
        writer.Write(1);
        writer.Write(frameSize);
        writer.Write(this.Width);
        writer.Write(this.Height);
        writer.Write(new byte[16]);
        writer.Write(Encoding.ASCII.GetBytes("LIST"));
        writer.Write(116);
        writer.Write(Encoding.ASCII.GetBytes("strlstrh"));
        writer.Write(56);
        writer.Write(Encoding.ASCII.GetBytes("vids"));
        writer.Write(0);
        writer.Write(0);
        writer.Write(0);
        writer.Write(0);
        writer.Write(microseconds);
        writer.Write(1000000);
        writer.Write(0);
        writer.Write(frames);
        writer.Write(frameSize);
        writer.Write(-1);
        writer.Write(0);
        writer.Write((short)0);
        writer.Write((short)0);
        writer.Write((short)this.Width);
        writer.Write((short)this.Height);
        writer.Write(Encoding.ASCII.GetBytes("strf"));
        writer.Write(40);
        writer.Write(40);
        writer.Write(this.Width);
        writer.Write(this.Height);
        writer.Write((short)1);
        writer.Write((short)32);
        writer.Write(0);
        writer.Write(frameSize);
        writer.Write(new byte[16]);
        writer.Write(Encoding.ASCII.GetBytes("LIST"));
        writer.Write((int)(moviEnd - (headerSize - 4)));
        writer.Write(Encoding.ASCII.GetBytes("movi"));
        writer.Flush();
        this.file.Position = moviEnd;
    }
}

internal unsafe partial class NativeMethods
{
    /// <summary>
    /// The uncompressed stand-in recording has no mode, quality or resolution to apply: size and rate only.
    /// </summary>
    internal static void RFServerSetRecordingProperties(_RFServer* server, int mode, int quality, int width, int height, float framesPerSecond, int resolution)
    {
        NativeRecorder recorder = Server(server).Recorder;
        recorder.Width = width;
        recorder.Height = height;
        recorder.FramesPerSecond = framesPerSecond;
    }

    internal static void RFServerSetRecordingBackgroundColor(_RFServer* server, byte red, byte green, byte blue)
    {
        Server(server).Recorder.BackgroundColor = new[] { red, green, blue };
    }

    internal static void RFServerStartRecordingClient(_RFServer* server, int clientIndex, bool notBestForAppStore)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.Recorder.Start(clientIndex), false);
    }

    internal static void RFServerStopRecordingClient(_RFServer* server, int clientIndex)
    {
        NativeServer target = Server(server);
        target.Dispatch(() => target.Recorder.Stop(clientIndex), false);
    }
}
