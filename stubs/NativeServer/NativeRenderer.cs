// Stand-in for the native Reflector server library: the renderers (classic Direct3D 9 manager RFD3D*,
// DirectX 11 manager behind the fj*/fk* names). No GPU is used: each client's last frame is
// scaled and rotated on the CPU into a BGRA back buffer of the window size, whose pointer the app reads.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// The render target of one client stream (mirroring or video).
/// </summary>
internal sealed unsafe class NativeSurface
{
    internal int Width;

    internal int Height;

    internal int XInset;

    internal int YInset;

    internal int Rotation;

    internal int WindowWidth;

    internal int WindowHeight;

    internal SQPixelBufferObject Frame;

    internal bool ShowBlankScreen;

    internal bool IsDirty;

    internal IntPtr BackBuffer;

    internal int BackBufferWidth;

    internal int BackBufferHeight;

    internal void* Native;
}

/// <summary>
/// A render manager behind an _RFD3DRenderManager or RFDX11RenderManager pointer.
/// </summary>
internal sealed unsafe class NativeRenderer
{
    private readonly Dictionary<long, NativeSurface> surfaces = new Dictionary<long, NativeSurface>();

    internal readonly bool IsClassic;

    internal readonly void* Self;

    internal readonly void* Context;

    internal bool ShowWatermark = true;

    internal NativeRenderer(bool isClassic, void* context)
    {
        this.IsClassic = isClassic;
        this.Context = context;
        this.Self = NativeMethods.NativeCreate(this);
    }

    internal NativeSurface Surface(int clientIndex, bool isVideo, bool create)
    {
        lock (this.surfaces)
        {
            long key = (long)clientIndex << 1 | (isVideo ? 1L : 0L);
            NativeSurface surface;
            if (this.surfaces.TryGetValue(key, out surface) == false && create)
            {
                surface = new NativeSurface();
                this.surfaces.Add(key, surface);
            }

            return surface;
        }
    }

    internal void Destroy(int clientIndex, bool isVideo)
    {
        NativeSurface surface = this.Surface(clientIndex, isVideo, false);
        if (surface == null)
        {
            return;
        }

        lock (surface)
        {
            NativeMethods.SQObjectRelease(surface.Frame);
            surface.Frame = null;
            Marshal.FreeHGlobal(surface.BackBuffer);
            surface.BackBuffer = IntPtr.Zero;
            NativeMethods.NativeDestroy(surface.Native);
            surface.Native = null;
        }

        lock (this.surfaces)
        {
            this.surfaces.Remove((long)clientIndex << 1 | (isVideo ? 1L : 0L));
        }
    }

    /// <summary>
    /// Keeps a new frame for a client stream and tells the app that its back buffer needs a refresh.
    /// </summary>
    internal void SetPixelBuffer(int clientIndex, bool isVideo, _SQPixelBuffer* pixelBuffer)
    {
        NativeSurface surface = this.Surface(clientIndex, isVideo, true);
        SQPixelBufferObject frame = NativeMethods.Retain(NativeMethods.NativeTarget<SQPixelBufferObject>(pixelBuffer));
        lock (surface)
        {
            NativeMethods.SQObjectRelease(surface.Frame);
            surface.Frame = frame;
            surface.ShowBlankScreen = false;
            surface.IsDirty = true;
            if (surface.Width == 0 && frame != null)
            {
                surface.Width = (int)frame.Width;
                surface.Height = (int)frame.Height;
            }
        }

        if (this.IsClassic)
        {
            NativeMethods.OnBackBufferRefresh((_RFD3DRenderManager*)this.Self, clientIndex, isVideo, this.Context);
        }
    }

    /// <summary>
    /// Draws the client's last frame (rotated, inset, scaled to the window) into its back buffer; black when
    /// blank or without a frame; a dimmed band along the bottom while the watermark shows.
    /// </summary>
    internal int Render(int clientIndex, bool isVideo)
    {
        NativeSurface surface = this.Surface(clientIndex, isVideo, false);
        if (surface == null)
        {
            return -1;
        }

        lock (surface)
        {
            bool isTurned = surface.Rotation == 90 || surface.Rotation == 270 || surface.Rotation == -90;
            int width = surface.WindowWidth > 0 ? surface.WindowWidth : Math.Max(isTurned ? surface.Height : surface.Width, 1);
            int height = surface.WindowHeight > 0 ? surface.WindowHeight : Math.Max(isTurned ? surface.Width : surface.Height, 1);
            if (surface.BackBuffer == IntPtr.Zero || surface.BackBufferWidth != width || surface.BackBufferHeight != height)
            {
                Marshal.FreeHGlobal(surface.BackBuffer);
                surface.BackBuffer = Marshal.AllocHGlobal(width * height * 4);
                surface.BackBufferWidth = width;
                surface.BackBufferHeight = height;
            }

            uint* target = (uint*)surface.BackBuffer;
            SQPixelBufferObject frame = surface.ShowBlankScreen ? null : surface.Frame;
            uint* source = frame == null ? null : (uint*)frame.Planes[0];
            int frameWidth = frame == null ? 0 : (int)frame.Width - 2 * surface.XInset;
            int frameHeight = frame == null ? 0 : (int)frame.Height - 2 * surface.YInset;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    uint pixel = 0xFF000000;
                    if (source != null && frameWidth > 0 && frameHeight > 0)
                    {
                        // position in the upright picture, then back into the frame as it was sent
                        int u = (int)((long)x * (isTurned ? frameHeight : frameWidth) / width);
                        int v = (int)((long)y * (isTurned ? frameWidth : frameHeight) / height);
                        int sx, sy;
                        SentPosition(surface.Rotation, u, v, frameWidth, frameHeight, out sx, out sy);
                        pixel = source[(sy + surface.YInset) * (int)frame.Width + sx + surface.XInset];
                    }

                    if (this.ShowWatermark && y >= height - height / 10)
                    {
                        pixel = (pixel & 0xFF000000) | ((pixel >> 1) & 0x007F7F7F);
                    }

                    target[y * width + x] = pixel;
                }
            }

            surface.IsDirty = false;
        }

        if (this.IsClassic)
        {
            NativeMethods.OnRendererHasRendered((_RFD3DRenderManager*)this.Self, clientIndex, this.Context);
        }

        return 0;
    }

    /// <summary>
    /// Where a position (u, v) of the upright picture lies in the frame as it was sent, turned by rotation.
    /// </summary>
    internal static void SentPosition(int rotation, int u, int v, int frameWidth, int frameHeight, out int sx, out int sy)
    {
        sx = u;
        sy = v;
        switch (rotation)
        {
            case 90:
                sx = v; sy = frameHeight - 1 - u;
                break;
            case 180:
                sx = frameWidth - 1 - u; sy = frameHeight - 1 - v;
                break;
            case 270:
            case -90:
                sx = frameWidth - 1 - v; sy = u;
                break;
        }
    }

    internal void Refresh(int clientIndex)
    {
        if (this.IsClassic == false)
        {
            return;
        }

        if (this.Surface(clientIndex, false, false) != null)
        {
            NativeMethods.OnBackBufferRefresh((_RFD3DRenderManager*)this.Self, clientIndex, false, this.Context);
        }

        if (this.Surface(clientIndex, true, false) != null)
        {
            NativeMethods.OnBackBufferRefresh((_RFD3DRenderManager*)this.Self, clientIndex, true, this.Context);
        }
    }

    internal List<int> ClientIndexes()
    {
        lock (this.surfaces)
        {
            List<int> indexes = new List<int>();
            foreach (long key in this.surfaces.Keys)
            {
                indexes.Add((int)(key >> 1));
            }

            return indexes;
        }
    }
}

internal unsafe partial class NativeMethods
{
    internal static NativeRenderer Renderer(void* renderManager)
    {
        return NativeTarget<NativeRenderer>(renderManager);
    }

    #region Classic renderer

    internal static _RFD3DRenderManager* RFD3DRenderManagerCreate(void* context)
    {
        return (_RFD3DRenderManager*)new NativeRenderer(true, context).Self;
    }

    internal static _RFD3D9Renderer* RFD3DRenderManagerCreateVideoRenderer(_RFD3DRenderManager* renderManager, int width, int height, int rotation, int clientIndex)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, true, true);
        lock (surface)
        {
            surface.Width = width;
            surface.Height = height;
            surface.Rotation = rotation;
            if (surface.Native == null)
            {
                surface.Native = NativeCreate(surface);
            }

            return (_RFD3D9Renderer*)surface.Native;
        }
    }

    /// <summary>
    /// The stand-in renderer draws into memory, not into a window of its own.
    /// </summary>
    internal static HWND__* RFD3D9RendererGetHwnd(_RFD3D9Renderer* renderer)
    {
        return null;
    }

    internal static void RFD3DRenderManagerDestroyMirroringRenderer(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        Renderer(renderManager).Destroy(clientIndex, false);
    }

    internal static void RFD3DRenderManagerDestroyVideoRenderer(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        Renderer(renderManager).Destroy(clientIndex, true);
    }

    internal static int RFD3DRenderManagerGetMirroringBackBufferDirty(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, false, false);
        return surface != null && surface.IsDirty ? 1 : 0;
    }

    internal static int RFD3DRenderManagerGetVideoBackBufferDirty(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, true, false);
        return surface != null && surface.IsDirty ? 1 : 0;
    }

    internal static void RFD3DRenderManagerLockRenderer(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        System.Threading.Monitor.Enter(Renderer(renderManager).Surface(clientIndex, false, true));
    }

    internal static void RFD3DRenderManagerUnlockRenderer(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, false, true);
        if (System.Threading.Monitor.IsEntered(surface))
        {
            System.Threading.Monitor.Exit(surface);
        }
    }

    internal static void RFD3DRenderManagerRequestMirroringRender(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        Renderer(renderManager).Render(clientIndex, false);
    }

    internal static void RFD3DRenderManagerRequestVideoRender(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        Renderer(renderManager).Render(clientIndex, true);
    }

    internal static void RFD3DRenderManagerSetShowWatermark(_RFD3DRenderManager* renderManager, bool showWatermark)
    {
        Renderer(renderManager).ShowWatermark = showWatermark;
    }

    internal static void RFD3DRenderManagerUpdateRenderer(_RFD3DRenderManager* renderManager, int clientIndex)
    {
        Renderer(renderManager).Refresh(clientIndex);
    }

    internal static void RFD3DRenderManagerSetMirroringShowBlankScreen(_RFD3DRenderManager* renderManager, int clientIndex, bool showBlankScreen)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, false, true);
        lock (surface)
        {
            surface.ShowBlankScreen = showBlankScreen;
            surface.IsDirty = true;
        }
    }

    internal static void RFD3DRenderManagerSetMirroringPixelBuffer(_RFD3DRenderManager* renderManager, _SQPixelBuffer* pixelBuffer, int clientIndex)
    {
        Renderer(renderManager).SetPixelBuffer(clientIndex, false, pixelBuffer);
    }

    internal static void RFD3DRenderManagerSetVideoPixelBuffer(_RFD3DRenderManager* renderManager, _SQPixelBuffer* pixelBuffer, int clientIndex)
    {
        Renderer(renderManager).SetPixelBuffer(clientIndex, true, pixelBuffer);
    }

    #endregion Classic renderer

    #region DirectX 11 renderer

    internal static RFDX11RenderManager* RFDX11RenderManagerCreate(void* context)
    {
        return (RFDX11RenderManager*)new NativeRenderer(false, context).Self;
    }

    /// <summary>
    /// Destroy both streams of a client.
    /// </summary>
    internal static void RFDX11RenderManagerDestroy(RFDX11RenderManager* renderManager, int clientIndex)
    {
        Renderer(renderManager).Destroy(clientIndex, false);
        Renderer(renderManager).Destroy(clientIndex, true);
    }

    /// <summary>
    /// Dump the renderer's state to the log.
    /// </summary>
    internal static void RFDX11RenderManagerDumpDirectX(RFDX11RenderManager* renderManager)
    {
        NativeRenderer renderer = Renderer(renderManager);
        Squirrels.Logger.I("NATIVE", "Software renderer, watermark: " + renderer.ShowWatermark + ", clients: " + string.Join(", ", renderer.ClientIndexes()));
    }

    /// <summary>
    /// Show or hide the watermark.
    /// </summary>
    internal static void RFDX11RenderManagerSetShowWatermark(RFDX11RenderManager* renderManager, bool showWatermark)
    {
        Renderer(renderManager).ShowWatermark = showWatermark;
    }

    /// <summary>
    /// Mirroring: show a blank screen until the next frame.
    /// </summary>
    internal static void RFDX11RenderManagerSetMirroringShowBlankScreen(RFDX11RenderManager* renderManager, int clientIndex)
    {
        RFD3DRenderManagerSetMirroringShowBlankScreen((_RFD3DRenderManager*)renderManager, clientIndex, true);
    }

    /// <summary>
    /// Mirroring: force a rebuild of the back buffer.
    /// </summary>
    internal static void RFDX11RenderManagerMirroringForceRebuild(RFDX11RenderManager* renderManager, int clientIndex)
    {
        ForceRebuild(Renderer(renderManager).Surface(clientIndex, false, false));
    }

    /// <summary>
    /// Mirroring: set the window size.
    /// </summary>
    internal static int RFDX11RenderManagerMirroringSetWindowSize(RFDX11RenderManager* renderManager, int clientIndex, uint width, uint height)
    {
        return SetWindowSize(Renderer(renderManager).Surface(clientIndex, false, true), width, height);
    }

    /// <summary>
    /// Mirroring: render.
    /// </summary>
    internal static int RFDX11RenderManagerMirroringRender(RFDX11RenderManager* renderManager, int clientIndex)
    {
        return Renderer(renderManager).Render(clientIndex, false);
    }

    /// <summary>
    /// Mirroring: set the pixel buffer.
    /// </summary>
    internal static void RFDX11RenderManagerSetMirroringPixelBuffer(RFDX11RenderManager* renderManager, int clientIndex, _SQPixelBuffer* pixelBuffer)
    {
        Renderer(renderManager).SetPixelBuffer(clientIndex, false, pixelBuffer);
    }

    /// <summary>
    /// Video: force a rebuild of the back buffer.
    /// </summary>
    internal static void RFDX11RenderManagerVideoForceRebuild(RFDX11RenderManager* renderManager, int clientIndex)
    {
        ForceRebuild(Renderer(renderManager).Surface(clientIndex, true, false));
    }

    /// <summary>
    /// Video: set the dimensions, insets and rotation of the content.
    /// </summary>
    internal static int RFDX11RenderManagerVideoSetDimensions(RFDX11RenderManager* renderManager, int clientIndex, uint width, uint height, uint xInset, uint yInset, uint rotation)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, true, true);
        lock (surface)
        {
            surface.Width = (int)width;
            surface.Height = (int)height;
            surface.XInset = (int)xInset;
            surface.YInset = (int)yInset;
            surface.Rotation = (int)rotation;
            surface.IsDirty = true;
        }

        return 0;
    }

    /// <summary>
    /// Video: set the window size.
    /// </summary>
    internal static int RFDX11RenderManagerVideoSetWindowSize(RFDX11RenderManager* renderManager, int clientIndex, uint width, uint height)
    {
        return SetWindowSize(Renderer(renderManager).Surface(clientIndex, true, true), width, height);
    }

    /// <summary>
    /// Video: render.
    /// </summary>
    internal static int RFDX11RenderManagerVideoRender(RFDX11RenderManager* renderManager, int clientIndex)
    {
        return Renderer(renderManager).Render(clientIndex, true);
    }

    /// <summary>
    /// Video: set the pixel buffer.
    /// </summary>
    internal static void RFDX11RenderManagerSetVideoPixelBuffer(RFDX11RenderManager* renderManager, int clientIndex, _SQPixelBuffer* pixelBuffer)
    {
        Renderer(renderManager).SetPixelBuffer(clientIndex, true, pixelBuffer);
    }

    private static void ForceRebuild(NativeSurface surface)
    {
        if (surface == null)
        {
            return;
        }

        lock (surface)
        {
            Marshal.FreeHGlobal(surface.BackBuffer);
            surface.BackBuffer = IntPtr.Zero;
            surface.IsDirty = true;
        }
    }

    private static int SetWindowSize(NativeSurface surface, uint width, uint height)
    {
        if (width == 0 || height == 0)
        {
            return -1;
        }

        lock (surface)
        {
            surface.WindowWidth = (int)width;
            surface.WindowHeight = (int)height;
            surface.IsDirty = true;
        }

        return 0;
    }

    #endregion DirectX 11 renderer

    #region Back buffers

    /// <summary>
    /// Pointer to a stream's BGRA back buffer (window width x height, rows of 4 x width bytes) and its size;
    /// zero before the first render.
    /// </summary>
    internal static IntPtr RFRenderManagerGetBackBuffer(void* renderManager, int clientIndex, bool isVideo, int* width, int* height)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, isVideo, false);
        if (surface == null)
        {
            return IntPtr.Zero;
        }

        lock (surface)
        {
            if (width != null)
            {
                *width = surface.BackBufferWidth;
                *height = surface.BackBufferHeight;
            }

            return surface.BackBuffer;
        }
    }

    /// <summary>
    /// Moves a stream to the display adapter that shows the given screen point. The stand-in renders in memory,
    /// the same for every adapter: it only checks that the stream exists.
    /// </summary>
    internal static int RFRenderManagerSetAdapterPoint(void* renderManager, int clientIndex, bool isVideo, int x, int y)
    {
        return Renderer(renderManager).Surface(clientIndex, isVideo, false) == null ? -1 : 0;
    }

    /// <summary>
    /// The last frame of a client's mirroring or video stream, turned as it is shown: +1, or null.
    /// </summary>
    internal static _SQPixelBuffer* RFRenderManagerCopyLastFrame(void* renderManager, int clientIndex, bool isVideo)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, isVideo, false);
        if (surface == null)
        {
            return null;
        }

        lock (surface)
        {
            SQPixelBufferObject frame = surface.Frame;
            if (frame == null)
            {
                return null;
            }

            bool isTurned = surface.Rotation == 90 || surface.Rotation == 270 || surface.Rotation == -90;
            int width = (int)(isTurned ? frame.Height : frame.Width), height = (int)(isTurned ? frame.Width : frame.Height);
            uint* source = (uint*)frame.Planes[0];
            byte[] pixels = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int sx, sy;
                    NativeRenderer.SentPosition(surface.Rotation, x, y, (int)frame.Width, (int)frame.Height, out sx, out sy);
                    BitConverter.GetBytes(source[sy * frame.Width + sx]).CopyTo(pixels, (y * width + x) * 4);
                }
            }

            return (_SQPixelBuffer*)NativeOf(SQPixelBufferCreateBGRA(pixels, width, height));
        }
    }

    /// <summary>
    /// Sets the size (as sent) and rotation (degrees) of a stream's content.
    /// </summary>
    internal static void RFRenderManagerSetDimensions(void* renderManager, int clientIndex, bool isVideo, int width, int height, int rotation)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, isVideo, true);
        lock (surface)
        {
            surface.Width = width;
            surface.Height = height;
        }

        RFRenderManagerSetRotation(renderManager, clientIndex, isVideo, rotation);
    }

    /// <summary>
    /// Turns a stream's picture by the given rotation (degrees) from the next render on.
    /// </summary>
    internal static void RFRenderManagerSetRotation(void* renderManager, int clientIndex, bool isVideo, int rotation)
    {
        NativeSurface surface = Renderer(renderManager).Surface(clientIndex, isVideo, true);
        lock (surface)
        {
            surface.Rotation = ((rotation % 360) + 360) % 360;
            surface.IsDirty = true;
        }
    }

    internal static void RFRenderManagerDestroy(void* renderManager)
    {
        NativeRenderer renderer = Renderer(renderManager);
        if (renderer == null)
        {
            return;
        }

        foreach (int clientIndex in renderer.ClientIndexes())
        {
            renderer.Destroy(clientIndex, false);
            renderer.Destroy(clientIndex, true);
        }

        NativeDestroy(renderer.Self);
    }

    #endregion Back buffers
}
