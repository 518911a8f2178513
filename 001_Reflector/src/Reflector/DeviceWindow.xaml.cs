/*
 * Shows one sender's picture in its own window, optionally inside a device frame image, and keeps
 * static registries of these windows by client index. With App.UseClassicRenderer the picture is
 * copied whenever a Refresh*BackBuffer method is called; otherwise RenderTimer polls MainWindow's
 * renderer about 30 times a second, resizing it to the picture's device-pixel size when that
 * changes. RefreshContentLayout derives the content's natural size, frame rotation and AspectRatio
 * from content size, frame and orientation, and a change of ratio asks
 * MainWindow.UpdateDeviceWindowLayout to place the windows again. Tear-down goes through
 * CloseConnection, which stops timers, ends any recording and destroys the renderer before a
 * deferred Close, after which OnClosed unregisters the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RFServerWrapper;
using Squirrels;

namespace Reflector
{
    //! One window per connected sender: shows its mirrored screen or video inside the selected device frame
    public partial class DeviceWindow : Window
    {
        #region Definitions

        const string TAG = "DeviceWindow";

        /// <summary>
        /// Windows sends these around the modal loop of a user drag-move or drag-resize; assigning
        /// Left, Top or Width from code does not produce them.
        /// </summary>
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;

        /// <summary>
        /// Height reserved for the client name popup; the bar's border itself is drawn 5 units
        /// shorter.
        /// </summary>
        private const double CLIENTNAMEBARHEIGHT = 35;
        /// <summary>
        /// Content size used when neither the device nor its client connection reports a positive
        /// size.
        /// </summary>
        private const double DEFAULTCONTENTWIDTH = 1280;
        private const double DEFAULTCONTENTHEIGHT = 720;
        /// <summary>
        /// A new window takes at most 60% of the work area on each side and is never scaled above
        /// the content's natural size.
        /// </summary>
        private const double INITIALSCREENFRACTION = 0.6;
        /// <summary>
        /// Smallest side, in WPF units, for the window and for the name bar width.
        /// </summary>
        private const double MINIMUMSIDE = 60;
        /// <summary>
        /// Cap on each renderer side in device pixels; a picture area 10000 pixels wide is rendered
        /// 8192 wide.
        /// </summary>
        private const int MAXIMUMRENDERSIDE = 8192;

        public enum ShowClientNameOptions
        {
            Off,
            Always,
            OnHover
        }

        #endregion Definitions


        #region Static Registries

        //! Device windows by client index
        internal static Dictionary<int, DeviceWindow> OpenDeviceWindows { get; set; } = new Dictionary<int, DeviceWindow>();

        //! Device windows of local webcams by client index
        internal static Dictionary<int, DeviceWindow> WebcamWindows { get; set; } = new Dictionary<int, DeviceWindow>();

        #endregion Static Registries


        #region Properties

        internal Device Device { get; private set; }

        //! Width / height of the whole window content (picture, and frame when shown)
        internal double AspectRatio { get; private set; }

        //! Size of the greater side the user gave the window by resizing it (0: none)
        internal double BoundingSize { get; set; }

        /// <summary>
        /// Until this is true, a change of aspect ratio only updates the window's own content and
        /// does not ask for a layout pass.
        /// </summary>
        internal bool HasBeenLaidOutInitially { get; set; }

        /// <summary>
        /// Set true only while this class assigns Width, Height, Left or Top itself, and back to
        /// false right after.
        /// </summary>
        internal bool InProcessOfManuallySettingValue { get; set; }

        internal bool IsFrameShown { get; private set; }

        /// <summary>
        /// True while the window is held at opacity 0 around a layout pass; UiUpdateFallbackTimer
        /// clears it and fades in after 1.5 s if it is still set.
        /// </summary>
        internal bool IsHiddenForUiUpdate { get; set; }

        internal bool IsOrientationLandscape { get; private set; }

        /// <summary>
        /// Set only when a forced orientation is requested under the classic renderer.
        /// </summary>
        internal bool IsWaitingOnNativeForcedOrientation { get; set; }

        internal DeviceFrame SelectedDeviceFrame { get; private set; }

        internal DeviceScaling SelectedDeviceScaling { get; private set; }

        internal RFServerWrapperDeviceOrientation SelectedOrientation { get; private set; }

        internal RFServerWrapperCurrentlyStreaming StreamingState { get; private set; }

        internal bool? WasFrameShownBefore { get; set; }

        private ShowClientNameOptions ShowClientNameOption;

        /// <summary>
        /// Set once by CloseConnection and never cleared; from then on rendering, adapter points,
        /// header placement, fades and the name bar all stop, and Window_Closing lets the close
        /// through.
        /// </summary>
        private bool IsClosingConnection;
        /// <summary>
        /// Makes Window_Loaded send the selected frame to the server only the first time the window
        /// loads.
        /// </summary>
        private bool HasInformedServerOfFrame;

        /// <summary>
        /// Polls the non-classic renderer while the window is visible; background priority runs its
        /// ticks after input and layout work.
        /// </summary>
        private DispatcherTimer RenderTimer;
        /// <summary>
        /// Stops itself on its tick, so each HideForUiUpdate gives it one 1.5 s run.
        /// </summary>
        private DispatcherTimer UiUpdateFallbackTimer;

        /// <summary>
        /// Target of CopyBackBuffer; replaced only when the copied size changes.
        /// </summary>
        private WriteableBitmap PictureBitmap;
        /// <summary>
        /// Size and stream kind last accepted by the renderer; zeroing the size makes the next
        /// RenderTimer tick set the size again.
        /// </summary>
        private int RendererWidth;
        private int RendererHeight;
        private bool RendererIsVideo;

        /// <summary>
        /// Starts as playing, so until SetVideoState is called the play/pause button asks for
        /// pause.
        /// </summary>
        private RFServerWrapperAirPlayHTTPVideoClientState VideoState = RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying;
        /// <summary>
        /// Last positive duration in seconds; NaN until one arrives, which keeps the position
        /// slider disabled.
        /// </summary>
        private double VideoDuration = double.NaN;

        /// <summary>
        /// Window bounds at the start of a user drag, compared at its end to tell a resize from a
        /// move.
        /// </summary>
        private double SizeMoveStartLeft;
        private double SizeMoveStartTop;
        private double SizeMoveStartWidth;
        private double SizeMoveStartHeight;

        #endregion Properties


        #region Constructor

        internal DeviceWindow(Device device)
        {
            InitializeComponent();
            Icon = App.GetIcon();

            Device = device;
            ShowClientNameOption = ReflectorSettings.ShowClientName;
            // Only StreamingVideo maps to the video stream; every other device state starts as
            // mirroring.
            StreamingState = device.DeviceState == Device.DeviceStates.StreamingVideo ? RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo : RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingMirroring;
            // An unknown scale mode falls back to the first scaling in the list.
            SelectedDeviceScaling = GetDeviceScaling(device.Scaling);
            SelectedOrientation = device.ClientOrientation;
            SelectedDeviceFrame = device.Frame;
            IsFrameShown = device.IsFrameShown;
            Topmost = MainWindow.GetAlwaysOnTop();

            if (OpenDeviceWindows.ContainsKey(device.ClientIndex))
            {
                OpenDeviceWindows[device.ClientIndex] = this;
            }
            else
            {
                OpenDeviceWindows.Add(device.ClientIndex, this);
            }

            if (device.DeviceCategory == Device.DeviceCategories.Webcam)
            {
                if (WebcamWindows.ContainsKey(device.ClientIndex))
                {
                    WebcamWindows[device.ClientIndex] = this;
                }
                else
                {
                    WebcamWindows.Add(device.ClientIndex, this);
                }
            }

            // 33 ms gives about 30 ticks a second; the timer is started only when the window
            // becomes visible, and only for the non-classic renderer.
            RenderTimer = new DispatcherTimer(DispatcherPriority.Background);
            RenderTimer.Interval = TimeSpan.FromMilliseconds(33);
            RenderTimer.Tick += RenderTimer_Tick;

            UiUpdateFallbackTimer = new DispatcherTimer();
            UiUpdateFallbackTimer.Interval = TimeSpan.FromMilliseconds(1500);
            UiUpdateFallbackTimer.Tick += UiUpdateFallbackTimer_Tick;

            // Order matters: RefreshContentLayout sets ContentGrid's natural size, which
            // SetInitialBounds reads to size the window.
            UpdateDeviceName(null);
            RefreshContentLayout();
            SetInitialBounds();
            RefreshStreamingStateUi();
            RefreshRecordingUi();
            UpdateSettingsAlwaysOnTopButtonState();
            UpdateSettingsDisplayFullscreenButtonState();

            Logger.I(TAG, "[UX] Created device window for " + (string.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " (client " + device.ClientIndex + ")");
        }

        #endregion Constructor


        #region Static Methods

        //! The screens device windows (and full screen backgrounds) lay out on; refreshed on each call
        internal static System.Windows.Forms.Screen[] GetScreens()
        {
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            Logger.V(TAG, "[UX] [Screen] Number of screens: " + screens.Length);
            return screens;
        }

        internal static void SetStreamingState(int clientIndex, RFServerWrapperCurrentlyStreaming streamingState)
        {
            DeviceWindow deviceWindow;
            // Unknown or already removed client indexes are ignored.
            if (OpenDeviceWindows == null || !OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow) || deviceWindow == null)
            {
                return;
            }

            deviceWindow.ApplyStreamingState(streamingState);
        }

        internal static void SetWindowIsVisible(int clientIndex, bool isVisible)
        {
            DeviceWindow deviceWindow;
            if (OpenDeviceWindows == null || !OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow) || deviceWindow == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] " + (isVisible ? "Showing" : "Hiding") + " device window of client " + clientIndex);

            // The device's visibility flag is updated before the window is shown or hidden.
            deviceWindow.Device.ClientIsVisible = isVisible;
            if (isVisible)
            {
                deviceWindow.Show();
                // Hiding set Opacity to 0 in Window_IsVisibleChanged, so FadeIn animates from
                // there up to 1.
                deviceWindow.FadeIn();
            }
            else
            {
                // isInProcessOfLayout true forces the name bar popup shut before the window hides.
                deviceWindow.RefreshClientNameBarVisibility(false, true);
                deviceWindow.Hide();
            }

            MainWindow.UpdateDeviceWindowLayout(true);
        }

        /// <summary>
        /// Looks up the scaling entry for a scale mode; First throws if AllDeviceScalings is empty.
        /// </summary>
        private static DeviceScaling GetDeviceScaling(RFWinLayoutScaleMode scaleMode)
        {
            DeviceScaling deviceScaling = DeviceScaling.AllDeviceScalings.FirstOrDefault(s => s.Scaling == scaleMode);
            if (deviceScaling == null)
            {
                deviceScaling = DeviceScaling.AllDeviceScalings.First();
            }

            return deviceScaling;
        }

        #endregion Static Methods


        #region Connection

        //! Tear the window down once its connection is gone (MainWindow.CloseConnection has removed it from the registries)
        internal void CloseConnection()
        {
            // Runs only once; later calls, such as from Window_Closing after
            // MainWindow.CloseConnection, return here.
            if (IsClosingConnection)
            {
                return;
            }
            IsClosingConnection = true;

            Logger.I(TAG, "[UX] Closing device window of client " + Device.ClientIndex);

            // Timers stop first so no tick renders with a renderer that is about to be destroyed.
            RenderTimer.Stop();
            UiUpdateFallbackTimer.Stop();
            ClientNameBarPopup.IsOpen = false;

            // The recorder ends a leaving client's recording: clear it here so MainWindow's state follows
            if (Device.IsRecording)
            {
                SetRecording(false);
            }

            // After this, RenderTimer_Tick and the Refresh*BackBuffer methods no longer reach the
            // renderer, because IsClosingConnection is already set.
            MainWindow.RendererDestroy(Device.ClientIndex);

            // Closed later: callers may be iterating OpenDeviceWindows, or be inside this window's Closing
            Dispatcher.BeginInvoke(new Action(Close));
        }

        private void ApplyStreamingState(RFServerWrapperCurrentlyStreaming streamingState)
        {
            if (StreamingState == streamingState)
            {
                return;
            }

            Logger.I(TAG, "[UX] Client " + Device.ClientIndex + " streaming state: " + streamingState.ToString().Replace("RFServerWrapperCurrentlyStreaming", ""));
            StreamingState = streamingState;

            // The other stream has its own renderer: size it and its adapter again
            RendererWidth = 0;
            RendererHeight = 0;
            // The classic renderer copies a frame right away; the non-classic path waits for the
            // next tick, which sees RendererWidth 0 and sets the size first.
            if (streamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo)
            {
                SetVideoBackBufferPoints();
                if (App.UseClassicRenderer)
                {
                    RefreshVideoBackBuffer();
                }
            }
            else
            {
                SetMirroringBackBufferPoints();
                if (App.UseClassicRenderer)
                {
                    RefreshMirroringBackBuffer();
                }
            }

            // The video controls and the record button depend on the stream kind, so both are
            // refreshed.
            RefreshStreamingStateUi();
            RefreshRecordingUi();
        }

        #endregion Connection


        #region Picture

        private void RenderTimer_Tick(object sender, EventArgs e)
        {
            // The classic renderer is driven by Refresh*BackBuffer calls, not by this timer; a
            // hidden or minimized window skips rendering.
            if (App.UseClassicRenderer || IsClosingConnection || !IsVisible || WindowState == WindowState.Minimized)
            {
                return;
            }

            int width;
            int height;
            // No usable picture area yet: not laid out, no presentation source, or a side rounds
            // to 0.
            if (!GetPicturePixelSize(out width, out height))
            {
                return;
            }

            int clientIndex = Device.ClientIndex;
            bool isVideo = StreamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo;

            // The renderer size is set only when the picture's pixel size or the stream kind
            // changes; resizing the window from 800x450 to 1200x675 device pixels makes the next
            // tick call SetSize once, and later ticks only render.
            if (width != RendererWidth || height != RendererHeight || isVideo != RendererIsVideo)
            {
                bool didSetSize = isVideo ? MainWindow.RendererVideoSetSize(clientIndex, width, height) : MainWindow.RendererMirroringSetSize(clientIndex, width, height);
                if (!didSetSize)
                {
                    // The stored size stays at the old value, so the next tick tries SetSize
                    // again.
                    return;
                }

                RendererWidth = width;
                RendererHeight = height;
                RendererIsVideo = isVideo;
            }

            // A failed render leaves the previous frame on screen.
            bool didRender = isVideo ? MainWindow.RendererVideoRender(clientIndex) : MainWindow.RendererMirroringRender(clientIndex);
            if (!didRender)
            {
                return;
            }

            IntPtr backBuffer = isVideo ? MainWindow.RendererVideoGetBackBuffer(clientIndex) : MainWindow.RendererMirroringGetBackBuffer(clientIndex);
            if (backBuffer == IntPtr.Zero)
            {
                return;
            }

            // RendererWidth and RendererHeight are the size SetSize accepted, so the copy length
            // matches the buffer the renderer was sized to.
            CopyBackBuffer(backBuffer, RendererWidth, RendererHeight);
        }

        //! Classic renderer: a new mirroring frame is there
        internal void RefreshMirroringBackBuffer()
        {
            if (!App.UseClassicRenderer || IsClosingConnection || StreamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo)
            {
                return;
            }

            RefreshClassicBackBuffer(false);
        }

        //! Classic renderer: a new video frame is there
        internal void RefreshVideoBackBuffer()
        {
            if (!App.UseClassicRenderer || IsClosingConnection || StreamingState != RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo)
            {
                return;
            }

            RefreshClassicBackBuffer(true);
        }

        /// <summary>
        /// Asks for a render when the back buffer is dirty, then copies whatever buffer is current
        /// while the renderer lock is held.
        /// </summary>
        private void RefreshClassicBackBuffer(bool isVideo)
        {
            RFWinClientConnection client = Device.Client;
            if (client == null)
            {
                return;
            }

            // The classic renderer draws at the content size
            int width = client.Width;
            int height = client.Height;
            // A zero or negative size means there is no frame to copy yet.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            bool isDirty = isVideo ? MainWindow.RendererVideoGetBackBufferDirty(client) : MainWindow.RendererMirroringGetBackBufferDirty(client);
            if (isDirty)
            {
                if (isVideo)
                {
                    MainWindow.RendererVideoRequestRender(client);
                }
                else
                {
                    MainWindow.RendererMirroringRequestRender(client);
                }
            }

            // Lock and unlock are paired in try/finally, so a failing copy does not leave the
            // renderer locked.
            MainWindow.RendererLock(client);
            try
            {
                IntPtr backBuffer = isVideo ? MainWindow.RendererVideoGetBackBuffer(Device.ClientIndex) : MainWindow.RendererMirroringGetBackBuffer(Device.ClientIndex);
                if (backBuffer != IntPtr.Zero)
                {
                    CopyBackBuffer(backBuffer, width, height);
                }
            }
            finally
            {
                MainWindow.RendererUnlock(client);
            }
        }

        //! Copy a BGRA back buffer (stride 4 x width) into the picture
        private void CopyBackBuffer(IntPtr backBuffer, int width, int height)
        {
            // The bitmap is created and bound to the image only when there is none or the size
            // differs; same-size frames reuse it.
            if (PictureBitmap == null || PictureBitmap.PixelWidth != width || PictureBitmap.PixelHeight != height)
            {
                // 96 DPI makes one bitmap pixel one WPF unit; Bgr32 treats the fourth byte of each
                // pixel as unused.
                PictureBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
                PictureImage.Source = PictureBitmap;
            }

            // Buffer length and stride in bytes at 4 bytes a pixel; 1280x720 gives a stride of
            // 5120 and 3,686,400 bytes.
            PictureBitmap.WritePixels(new Int32Rect(0, 0, width, height), backBuffer, width * height * 4, width * 4);
        }

        //! Size of the picture area in device pixels
        private bool GetPicturePixelSize(out int width, out int height)
        {
            width = 0;
            height = 0;

            if (PictureBorder.ActualWidth <= 0 || PictureBorder.ActualHeight <= 0)
            {
                return false;
            }

            PresentationSource source = PresentationSource.FromVisual(this);
            if (source == null || source.CompositionTarget == null)
            {
                return false;
            }

            // Bounds in window coordinates include the scaling applied by every element between
            // the picture and the window.
            Rect bounds = PictureBorder.TransformToAncestor(this).TransformBounds(new Rect(0, 0, PictureBorder.ActualWidth, PictureBorder.ActualHeight));
            // TransformToDevice turns WPF units into device pixels: at 150% display scaling M11 is
            // 1.5, so a picture 400 units wide renders 600 pixels wide.
            Matrix toDevice = source.CompositionTarget.TransformToDevice;

            width = Math.Min(MAXIMUMRENDERSIDE, (int)Math.Round(bounds.Width * toDevice.M11));
            height = Math.Min(MAXIMUMRENDERSIDE, (int)Math.Round(bounds.Height * toDevice.M22));

            // False when rounding leaves a side at 0.
            return width > 0 && height > 0;
        }

        internal void SetMirroringBackBufferPoints()
        {
            SetMirroringBackBufferPoints(false);
        }

        //! Move the mirroring renderer to the display adapter under the window (and rebuild it after display changes)
        internal void SetMirroringBackBufferPoints(bool forceRebuild)
        {
            System.Drawing.Point adapterPoint;
            // Nothing is sent until the window is loaded, has a presentation source and is not
            // closing.
            if (!GetAdapterPoint(out adapterPoint))
            {
                return;
            }

            MainWindow.RendererMirroringSetAdapterPoint(Device.ClientIndex, adapterPoint.X, adapterPoint.Y);
            if (forceRebuild)
            {
                MainWindow.RendererMirroringForceRebuild(Device.ClientIndex);
            }
        }

        internal void SetVideoBackBufferPoints()
        {
            SetVideoBackBufferPoints(false);
        }

        //! Move the video renderer to the display adapter under the window (and rebuild it after display changes)
        internal void SetVideoBackBufferPoints(bool forceRebuild)
        {
            System.Drawing.Point adapterPoint;
            if (!GetAdapterPoint(out adapterPoint))
            {
                return;
            }

            MainWindow.RendererVideoSetAdapterPoint(Device.ClientIndex, adapterPoint.X, adapterPoint.Y);
            if (forceRebuild)
            {
                MainWindow.RendererVideoForceRebuild(Device.ClientIndex);
            }
        }

        private void SetBackBufferPoints()
        {
            if (StreamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo)
            {
                SetVideoBackBufferPoints();
            }
            else
            {
                SetMirroringBackBufferPoints();
            }
        }

        //! Center of the window in screen pixels
        private bool GetAdapterPoint(out System.Drawing.Point adapterPoint)
        {
            adapterPoint = System.Drawing.Point.Empty;

            if (IsClosingConnection || !IsLoaded || PresentationSource.FromVisual(this) == null)
            {
                return false;
            }

            // PointToScreen gives screen pixels; the center point is truncated to whole pixels for
            // the renderer.
            Point center = PointToScreen(new Point(ActualWidth / 2, ActualHeight / 2));
            adapterPoint = new System.Drawing.Point((int)center.X, (int)center.Y);
            return true;
        }

        #endregion Picture


        #region Frame, Orientation, Size

        internal void ExecuteShowFrameCommand(bool showFrame, bool sendUpdateToServer)
        {
            Logger.I(TAG, "[UX] " + (showFrame ? "Showing" : "Hiding") + " frame of client " + Device.ClientIndex);

            // Showing with no frame selected picks the device's own frame, or else the default
            // frame for its device type, and stores it on the device.
            if (showFrame && SelectedDeviceFrame == null)
            {
                SelectedDeviceFrame = Device.Frame != null ? Device.Frame : DeviceFrame.GetDefaultDeviceFrame(Device.ClientConnectionDeviceType);
                Device.Frame = SelectedDeviceFrame;
            }

            // With updateLayout true, the windows are placed again only if the aspect ratio
            // actually changed.
            ShowFrame(showFrame, true);

            if (sendUpdateToServer)
            {
                MainWindow.UpdateServerWithSelectedFrame(Device, Device.ClientIndex);
            }
        }

        internal void ShowFrame(bool showFrame, bool updateLayout)
        {
            IsFrameShown = showFrame;
            // Stored on both the window and the device, then the content is laid out again.
            Device.IsFrameShown = showFrame;

            bool aspectRatioChanged = RefreshContentLayout();
            // Before the first layout pass only the window's own content changes; Window_Loaded
            // asks for the first layout.
            if (updateLayout && aspectRatioChanged && HasBeenLaidOutInitially)
            {
                MainWindow.UpdateDeviceWindowLayout(false);
            }
        }

        //! A frame shows it; no frame (e.g. "No Frame" from a remote) hides the frame
        internal void SetSelectedDeviceFrame(DeviceFrame frame, bool shouldInformServer)
        {
            if (frame == null)
            {
                ExecuteShowFrameCommand(false, shouldInformServer);
                return;
            }

            Logger.I(TAG, "[UX] Selected frame for client " + Device.ClientIndex + ": " + frame.Name);

            // Choosing a frame always shows it, even when the frame was hidden before.
            SelectedDeviceFrame = frame;
            Device.Frame = frame;
            ShowFrame(true, true);

            if (shouldInformServer)
            {
                MainWindow.UpdateServerWithSelectedFrame(Device, Device.ClientIndex);
            }
        }

        //! orientation: as sent or as forced; isForcingOrientation: null when only the sender turned, else whether a forced orientation applies
        internal void SetOrientation(RFServerWrapperDeviceOrientation orientation, bool? isForcingOrientation)
        {
            Logger.I(TAG, "[UX] Client " + Device.ClientIndex + " orientation: " + orientation.ToString().Replace("RFServerWrapperDeviceOrientation", "") + (isForcingOrientation == true ? " (forced)" : ""));

            // Null means the sender only turned: no forced orientation is sent and the renderer
            // keeps its size.
            if (isForcingOrientation.HasValue)
            {
                // The classic renderer tells when it has rendered in the new orientation
                IsWaitingOnNativeForcedOrientation = App.UseClassicRenderer && isForcingOrientation.Value;
                // Unknown clears a forced orientation; zeroing RendererWidth and RendererHeight
                // makes the next tick size the renderer again.
                MainWindow.SetForcedOrientation(Device, isForcingOrientation.Value ? orientation : RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationUnknown, StreamingState);
                RendererWidth = 0;
                RendererHeight = 0;
            }

            SelectedOrientation = orientation;

            bool aspectRatioChanged = RefreshContentLayout();
            // On an aspect change the window goes transparent before the layout moves it;
            // HideForUiUpdate's timer fades it back in if nothing else does.
            if (aspectRatioChanged && IsVisible && HasBeenLaidOutInitially)
            {
                HideForUiUpdate();
                MainWindow.UpdateDeviceWindowLayout(false);
            }
        }

        //! The sender's content or frame may have changed: fit the window to it
        internal void SetBounds()
        {
            bool aspectRatioChanged = RefreshContentLayout();
            // Nothing to place when the ratio moved by no more than 1% or the window has not been
            // laid out yet.
            if (!aspectRatioChanged || !HasBeenLaidOutInitially)
            {
                return;
            }

            Logger.V(TAG, "[UX] [DVCLAYOUT] Bounds of client " + Device.ClientIndex + " changed, aspect ratio " + AspectRatio.ToString());
            MainWindow.UpdateDeviceWindowLayout(false);
        }

        //! updateLayout: lay the windows out again now (callers that lay out themselves pass false)
        internal void SetSelectedDeviceScaling(RFWinLayoutScaleMode scaleMode, bool updateLayout)
        {
            Logger.I(TAG, "[UX] Client " + Device.ClientIndex + " scaling: " + scaleMode.ToString());

            SelectedDeviceScaling = GetDeviceScaling(scaleMode);
            Device.Scaling = scaleMode;
            // Clears the size the user gave by resizing, so the new scaling decides the window
            // size.
            BoundingSize = 0;

            if (updateLayout)
            {
                MainWindow.UpdateDeviceWindowLayout(true);
            }
        }

        //! Minimum size at the aspect ratio; limitToScreen: no larger than the working area of the window's screen
        internal void UpdateMinMaxSizes(bool limitToScreen)
        {
            // A ratio of 0 (not set yet) is treated as square.
            double aspectRatio = AspectRatio > 0 ? AspectRatio : 1;
            // The shorter side is held at MINIMUMSIDE: ratio 16/9 gives a minimum of about 106.7 x
            // 60, ratio 0.5 gives 60 x 120.
            MinWidth = aspectRatio >= 1 ? MINIMUMSIDE * aspectRatio : MINIMUMSIDE;
            MinHeight = aspectRatio >= 1 ? MINIMUMSIDE : MINIMUMSIDE / aspectRatio;

            MaxWidth = double.PositiveInfinity;
            MaxHeight = double.PositiveInfinity;
            // Without a presentation source there is no window handle to find a screen from, so
            // only the minimum applies.
            if (!limitToScreen || PresentationSource.FromVisual(this) == null)
            {
                return;
            }

            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            System.Drawing.Rectangle? workingArea = screen == null ? null : SquirrelsWPFObjects.SquirrelsConversion.ConvertWinFormsScreenRectangleToWpfUnitsRectangle(screen.WorkingArea, this);
            if (workingArea.HasValue)
            {
                // Math.Max keeps each maximum at least as large as its minimum on a small working
                // area.
                MaxWidth = Math.Max(MinWidth, workingArea.Value.Width);
                MaxHeight = Math.Max(MinHeight, workingArea.Value.Height);
            }
        }

        //! Lay out picture and frame at their natural size (the Viewbox scales them to the window); true if the aspect ratio changed
        private bool RefreshContentLayout()
        {
            // Prefers the device's current content size, then the client connection's size, then
            // 1280x720.
            double contentWidth = Device.ClientCurrentWidth;
            double contentHeight = Device.ClientCurrentHeight;
            if (double.IsNaN(contentWidth) || double.IsNaN(contentHeight) || contentWidth <= 0 || contentHeight <= 0)
            {
                contentWidth = (Device.Client != null && Device.Client.Width > 0) ? Device.Client.Width : DEFAULTCONTENTWIDTH;
                contentHeight = (Device.Client != null && Device.Client.Height > 0) ? Device.Client.Height : DEFAULTCONTENTHEIGHT;
            }

            // The content's own sides tell its orientation (the orientation a sender reports may not match them)
            IsOrientationLandscape = contentWidth > contentHeight;

            double naturalWidth = contentWidth;
            double naturalHeight = contentHeight;
            Thickness pictureMargin = new Thickness(0);

            ImageSource frameImageSource = null;
            double frameImageWidth = 0;
            double frameImageHeight = 0;
            // The frame is drawn only when it is shown, selected, and its image loads.
            if (IsFrameShown && SelectedDeviceFrame != null)
            {
                frameImageSource = GetFrameImageSource(SelectedDeviceFrame);
                if (frameImageSource != null)
                {
                    BitmapSource frameBitmap = frameImageSource as BitmapSource;
                    // Bitmaps are measured in pixels rather than DPI-scaled units, so copies of
                    // one image saved at different DPI give the same size; other sources use their
                    // WPF size.
                    frameImageWidth = frameBitmap != null ? frameBitmap.PixelWidth : frameImageSource.Width;
                    frameImageHeight = frameBitmap != null ? frameBitmap.PixelHeight : frameImageSource.Height;

                    // A frame whose screen has no room (e.g. a placeholder image) is not drawn
                    if (frameImageWidth - SelectedDeviceFrame.InsetMarginsTotalWidth <= 0 || frameImageHeight - SelectedDeviceFrame.InsetMarginsTotalHeight <= 0)
                    {
                        frameImageSource = null;
                    }
                }
            }

            if (frameImageSource != null)
            {
                Thickness inset = SelectedDeviceFrame.InsetMargins;
                // The frame's orientation is judged by its screen area (image minus insets), not
                // by the whole image.
                bool isFrameLandscape = (frameImageWidth - SelectedDeviceFrame.InsetMarginsTotalWidth) > (frameImageHeight - SelectedDeviceFrame.InsetMarginsTotalHeight);
                double angle = 0;
                // Content and frame screen differ in orientation: the frame turns 90 degrees,
                // counter-clockwise for LandscapeLeft and clockwise for every other orientation.
                if (IsOrientationLandscape != isFrameLandscape)
                {
                    angle = SelectedOrientation == RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft ? -90 : 90;
                }
                else if (SelectedOrientation == RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitTop && !isFrameLandscape)
                {
                    // Same orientation but portrait upside down: the portrait frame turns half a
                    // turn.
                    angle = 180;
                }

                FrameImage.Source = frameImageSource;
                FrameImage.Width = frameImageWidth;
                FrameImage.Height = frameImageHeight;
                FrameRotateTransform.Angle = angle;
                FrameImage.Visibility = Visibility.Visible;

                // A 1000x2000 frame with insets left 50, top 200, right 50, bottom 200, turned 90
                // degrees, gives a 2000x1000 natural size and a picture margin of left 200, top
                // 50, right 200, bottom 50.
                if (angle == 90)
                {
                    // Turned clockwise: the left inset comes to the top
                    naturalWidth = frameImageHeight;
                    naturalHeight = frameImageWidth;
                    pictureMargin = new Thickness(inset.Bottom, inset.Left, inset.Top, inset.Right);
                }
                else if (angle == -90)
                {
                    // Turned counter-clockwise: the top inset comes to the left
                    naturalWidth = frameImageHeight;
                    naturalHeight = frameImageWidth;
                    pictureMargin = new Thickness(inset.Top, inset.Right, inset.Bottom, inset.Left);
                }
                else if (angle == 180)
                {
                    // Half a turn moves each inset to the opposite side.
                    naturalWidth = frameImageWidth;
                    naturalHeight = frameImageHeight;
                    pictureMargin = new Thickness(inset.Right, inset.Bottom, inset.Left, inset.Top);
                }
                else
                {
                    // No turn: the insets apply as they are.
                    naturalWidth = frameImageWidth;
                    naturalHeight = frameImageHeight;
                    pictureMargin = inset;
                }
            }
            else
            {
                // No frame: the picture fills the content at the content's own size.
                FrameImage.Source = null;
                FrameImage.Visibility = Visibility.Collapsed;
            }

            // ContentGrid gets a fixed natural size, and PictureBorder's margin places the picture
            // inside the frame's screen area.
            ContentGrid.Width = naturalWidth;
            ContentGrid.Height = naturalHeight;
            PictureBorder.Margin = pictureMargin;

            double previousAspectRatio = AspectRatio;
            // 1920x1080 content with no frame gives a ratio of about 1.778.
            AspectRatio = naturalWidth / naturalHeight;

            // Deferred, so the header is placed after layout has applied the new size.
            UpdateHeaderPositionAsync();

            // A change counts when the previous ratio was unset or differs by more than 1% of the
            // new one: 1.778 to 1.77 is no change, 1.778 to 0.5625 is.
            return previousAspectRatio <= 0 || Math.Abs(previousAspectRatio - AspectRatio) > 0.01 * AspectRatio;
        }

        private ImageSource GetFrameImageSource(DeviceFrame frame)
        {
            // Any exception while loading is logged and treated as no frame, so the content is
            // laid out without it.
            try
            {
                return frame.FrameImageSource;
            }
            catch (Exception ex)
            {
                Logger.E(TAG, "[UX] Unable to load the image of frame " + frame.ImageFileName + ": " + ex.Message);
                return null;
            }
        }

        //! Size and place the window before the first layout: fit into the working area, at the remembered position if there is one
        private void SetInitialBounds()
        {
            Rect workArea = SystemParameters.WorkArea;
            double naturalWidth = ContentGrid.Width;
            double naturalHeight = ContentGrid.Height;
            // Fits the natural size into 60% of the work area and never enlarges: 1920x1080
            // content in a 1920x1040 work area gives min(1, 0.6, 0.578) = 0.578, a window of about
            // 1109x624.
            double scale = Math.Min(1, Math.Min(workArea.Width * INITIALSCREENFRACTION / naturalWidth, workArea.Height * INITIALSCREENFRACTION / naturalHeight));

            InProcessOfManuallySettingValue = true;
            Width = Math.Max(MINIMUMSIDE, naturalWidth * scale);
            Height = Math.Max(MINIMUMSIDE, naturalHeight * scale);

            double left = Device.RememberedDeviceWindowLeft;
            double top = Device.RememberedDeviceWindowTop;
            // The remembered position is used only if the whole window, at its new size, lies
            // inside the virtual screen; otherwise the window is centered in the work area.
            if (!double.IsNaN(left) && !double.IsNaN(top) &&
                left >= SystemParameters.VirtualScreenLeft && top >= SystemParameters.VirtualScreenTop &&
                left + Width <= SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth &&
                top + Height <= SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
            {
                Left = left;
                Top = top;
            }
            else
            {
                Left = workArea.Left + (workArea.Width - Width) / 2;
                Top = workArea.Top + (workArea.Height - Height) / 2;
            }
            InProcessOfManuallySettingValue = false;
        }

        #endregion Frame, Orientation, Size


        #region Showing

        internal void FadeIn()
        {
            if (IsClosingConnection)
            {
                return;
            }

            // Animates from the current opacity, so a window that is partly faded continues from
            // there instead of starting at 0.
            DoubleAnimation fadeInAnimation = new DoubleAnimation(Opacity, 1, new Duration(TimeSpan.FromMilliseconds(250)));
            BeginAnimation(OpacityProperty, fadeInAnimation);
        }

        //! Keep the window invisible until the layout has placed it (the layout fades it in)
        private void HideForUiUpdate()
        {
            // The animation is removed first because, while it holds OpacityProperty, setting
            // Opacity locally has no visible effect.
            BeginAnimation(OpacityProperty, null);
            Opacity = 0;
            IsHiddenForUiUpdate = true;

            // Stop then Start restarts the full 1.5 s wait.
            UiUpdateFallbackTimer.Stop();
            UiUpdateFallbackTimer.Start();
        }

        private void UiUpdateFallbackTimer_Tick(object sender, EventArgs e)
        {
            UiUpdateFallbackTimer.Stop();

            // Fades in only if the flag is still set; if it was already cleared, nothing happens
            // here.
            if (IsHiddenForUiUpdate)
            {
                IsHiddenForUiUpdate = false;
                FadeIn();
            }
        }

        internal void ShowMouseCursor(bool show)
        {
            // null falls back to the default cursor.
            Cursor = show ? null : Cursors.None;
        }

        //! Log the window's sizes (debug menu of the device list)
        internal void OutputUiSizes()
        {
            int pictureWidth;
            int pictureHeight;
            // Return value ignored; zeros are logged when there is no picture area.
            GetPicturePixelSize(out pictureWidth, out pictureHeight);

            Logger.I(TAG, "[UX] [DVCLAYOUT] Device window of " + (string.IsNullOrEmpty(Device.Name) ? "[null]" : Device.Name) + " (client " + Device.ClientIndex + ")");
            Logger.I(TAG, "[UX] [DVCLAYOUT]      window.Left                         = " + Left.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      window.Top                          = " + Top.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      window.Width                        = " + Width.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      window.Height                       = " + Height.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      window.ActualWidth                  = " + ActualWidth.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      window.ActualHeight                 = " + ActualHeight.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      window.MinWidth / MinHeight         = " + MinWidth.ToString() + " / " + MinHeight.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      window.MaxWidth / MaxHeight         = " + MaxWidth.ToString() + " / " + MaxHeight.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      content natural size                = " + ContentGrid.Width.ToString() + " x " + ContentGrid.Height.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      picture margin                      = " + PictureBorder.Margin.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      picture pixels                      = " + pictureWidth.ToString() + " x " + pictureHeight.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      client size                         = " + Device.ClientCurrentWidth.ToString() + " x " + Device.ClientCurrentHeight.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      AspectRatio                         = " + AspectRatio.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      BoundingSize                        = " + BoundingSize.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      IsFrameShown                        = " + IsFrameShown.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      SelectedDeviceFrame                 = " + (SelectedDeviceFrame == null ? "[null]" : SelectedDeviceFrame.ToString()));
            Logger.I(TAG, "[UX] [DVCLAYOUT]      SelectedOrientation                 = " + SelectedOrientation.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      SelectedDeviceScaling               = " + SelectedDeviceScaling.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      StreamingState                      = " + StreamingState.ToString());
            Logger.I(TAG, "[UX] [DVCLAYOUT]      Renderer                            = " + (App.UseClassicRenderer ? "classic" : "DirectX 11") + ", " + RendererWidth.ToString() + " x " + RendererHeight.ToString());
        }

        #endregion Showing


        #region Header And Client Name Bar

        internal void UpdateDeviceName(string name)
        {
            // An empty name falls back to the device's name, then to a fixed title.
            string displayName = string.IsNullOrEmpty(name) ? Device.Name : name;
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = "Reflector 4";
            }

            Title = displayName;
            ClientNameTextBlock.Text = displayName;
        }

        internal void UpdateShowClientNameOption(ShowClientNameOptions showClientName)
        {
            ShowClientNameOption = showClientName;
            RefreshClientNameBarVisibility(true);
        }

        internal void RefreshClientNameBarVisibility(bool isVisible)
        {
            RefreshClientNameBarVisibility(isVisible, false);
        }

        //! isInProcessOfLayout: the window is about to be moved, keep the bar closed until it is placed
        internal void RefreshClientNameBarVisibility(bool isVisible, bool isInProcessOfLayout)
        {
            // May be called off the UI thread; it re-posts itself to the window's dispatcher
            // because the popup and its border belong to that thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => RefreshClientNameBarVisibility(isVisible, isInProcessOfLayout)));
                return;
            }

            // Off always closes the bar, OnHover also needs the mouse over the window, and Always
            // needs only these base conditions.
            bool shouldOpen = isVisible && !isInProcessOfLayout && !IsClosingConnection && IsVisible && WindowState != WindowState.Minimized;
            switch (ShowClientNameOption)
            {
                case ShowClientNameOptions.Off:
                    shouldOpen = false;
                    break;
                case ShowClientNameOptions.OnHover:
                    shouldOpen = shouldOpen && IsMouseOver;
                    break;
            }

            if (!shouldOpen)
            {
                ClientNameBarPopup.IsOpen = false;
                return;
            }

            ClientNameBarBorder.Width = Math.Max(MINIMUMSIDE, ActualWidth);
            ClientNameBarBorder.Height = CLIENTNAMEBARHEIGHT - 5;
            if (ClientNameBarPopup.IsOpen)
            {
                // Make the popup follow the window
                double horizontalOffset = ClientNameBarPopup.HorizontalOffset;
                // Changing the offset and setting it back makes an open popup compute its position
                // again.
                ClientNameBarPopup.HorizontalOffset = horizontalOffset + 1;
                ClientNameBarPopup.HorizontalOffset = horizontalOffset;
            }
            else
            {
                ClientNameBarPopup.IsOpen = true;
            }
        }

        //! Place header, video controls and recording indicator over the picture once the window has its new size
        internal void UpdateHeaderPositionAsync()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(UpdateHeaderPosition));
        }

        private void UpdateHeaderPosition()
        {
            if (IsClosingConnection || PictureBorder.ActualWidth <= 0 || PictureBorder.ActualHeight <= 0)
            {
                return;
            }

            // Picture bounds in RootGrid coordinates, after the content's scaling and the frame
            // margins.
            Rect pictureBounds = PictureBorder.TransformToAncestor(RootGrid).TransformBounds(new Rect(0, 0, PictureBorder.ActualWidth, PictureBorder.ActualHeight));

            HeaderGrid.Margin = new Thickness(pictureBounds.Left, pictureBounds.Top, 0, 0);
            HeaderGrid.Width = pictureBounds.Width;

            // The bottom margin pins the controls to the picture's bottom edge, clamped at 0.
            VideoControlsGrid.Margin = new Thickness(pictureBounds.Left, 0, 0, Math.Max(0, RootGrid.ActualHeight - pictureBounds.Bottom));
            VideoControlsGrid.Width = pictureBounds.Width;

            // Placed 6 units in from the picture's top-right corner.
            RecordingIndicator.Margin = new Thickness(pictureBounds.Right - RecordingIndicator.Width - 6, pictureBounds.Top + 6, 0, 0);

            if (ClientNameBarPopup.IsOpen)
            {
                RefreshClientNameBarVisibility(true);
            }
        }

        private void SetHeaderVisibility(bool isVisible)
        {
            HeaderGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            bool isVideo = StreamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo;
            // Video controls show only together with the header and only while streaming video.
            VideoControlsGrid.Visibility = (isVisible && isVideo) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RefreshStreamingStateUi()
        {
            // Keeps the header's current visibility and derives the video controls again from the
            // new stream kind.
            SetHeaderVisibility(HeaderGrid.Visibility == Visibility.Visible);
        }

        internal void UpdateSettingsAlwaysOnTopButtonState()
        {
            AlwaysOnTopButton.IsChecked = MainWindow.GetAlwaysOnTop();
            AlwaysOnTopButton.IsEnabled = !ReflectorConfigSettings.DisableAlwaysOnTop;
            AlwaysOnTopButton.ToolTip = MainWindow.GetAlwaysOnTop() ? "Don't keep device windows on top" : "Keep device windows on top";
        }

        internal void UpdateSettingsDisplayFullscreenButtonState()
        {
            bool isFullScreen = MainWindow.MainWindowInstance != null && MainWindow.MainWindowInstance.IsFullScreen;
            FullScreenButton.IsChecked = isFullScreen;
            FullScreenButton.ToolTip = isFullScreen ? "Exit full screen" : "Full screen";
        }

        #endregion Header And Client Name Bar


        #region Video

        internal void SetVideoState(RFServerWrapperAirPlayHTTPVideoClientState videoState)
        {
            VideoState = videoState;

            bool isPlaying = videoState == RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying;
            bool isPaused = videoState == RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePaused;
            PlayPauseButton.Content = isPlaying ? "Pause" : "Play";
            // Any state other than playing or paused disables the button.
            PlayPauseButton.IsEnabled = isPlaying || isPaused;
        }

        //! Position (and, when known, duration) of the video in seconds
        internal void SetVideoPosition(double videoPosition, double duration = double.NaN)
        {
            // The duration is kept across calls, so a later call with a position only reuses the
            // last positive duration.
            if (!double.IsNaN(duration) && duration > 0)
            {
                VideoDuration = duration;
            }

            bool hasDuration = !double.IsNaN(VideoDuration) && VideoDuration > 0;
            VideoPositionSlider.IsEnabled = hasDuration;
            if (hasDuration)
            {
                VideoPositionSlider.Maximum = VideoDuration;
            }

            // The slider's range is updated even when the position itself is unusable.
            if (double.IsNaN(videoPosition) || videoPosition < 0)
            {
                return;
            }

            // Don't move the slider under the user's mouse
            if (!VideoPositionSlider.IsMouseCaptureWithin)
            {
                // The position is clamped to the duration; with no duration the slider stays at 0.
                VideoPositionSlider.Value = hasDuration ? Math.Min(videoPosition, VideoDuration) : 0;
            }

            // Position 75 with duration 3700 gives "1:15 / 1:01:40".
            VideoPositionTextBlock.Text = FormatVideoTime(videoPosition) + (hasDuration ? " / " + FormatVideoTime(VideoDuration) : "");
        }

        private static string FormatVideoTime(double seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, seconds));
            // Negative seconds show as 0:00, and hours appear only from one hour on.
            return time.TotalHours >= 1 ? time.ToString(@"h\:mm\:ss") : time.ToString(@"m\:ss");
        }

        #endregion Video


        #region Recording

        internal void SetRecording(bool record)
        {
            Logger.I(TAG, "[UX] " + (record ? "Start" : "Stop") + " recording client " + Device.ClientIndex);

            // MainWindow reads IsRecording of every window to update its own state
            Device.IsRecording = record;
            if (record)
            {
                MainWindow.StartRecordingClient(Device.ClientIndex);
            }
            else
            {
                MainWindow.StopRecordingClient(Device.ClientIndex, this);
            }

            RefreshRecordingUi();
        }

        internal void SetWantsToBeRecording(bool wantsToBeRecording)
        {
            // No-op when already in the wanted state, so repeated requests do not start or stop a
            // recording twice.
            if (Device.IsRecording == wantsToBeRecording)
            {
                return;
            }

            SetRecording(wantsToBeRecording);
        }

        internal void RefreshVoiceRecordingState()
        {
            // The voice level bar shows only while this device records with voiceover on; when
            // hidden its level resets to 0.
            bool isRecordingVoice = MainWindow.IsVoiceOverOn && Device.IsRecording;
            VoiceLevelBar.Visibility = isRecordingVoice ? Visibility.Visible : Visibility.Collapsed;
            if (!isRecordingVoice)
            {
                VoiceLevelBar.Value = 0;
            }
            RecordButton.ToolTip = Device.IsRecording ? (isRecordingVoice ? "Stop recording (with voiceover)" : "Stop recording") : "Record this device";
        }

        internal void SetVolumeLevel(int voiceRating, double maximum)
        {
            // A non-positive maximum keeps the previous one, and the value is clamped to the range
            // 0 to Maximum.
            if (maximum > 0)
            {
                VoiceLevelBar.Maximum = maximum;
            }
            VoiceLevelBar.Value = Math.Max(0, Math.Min(VoiceLevelBar.Maximum, voiceRating));
        }

        private void RefreshRecordingUi()
        {
            RecordButton.Content = Device.IsRecording ? "Stop" : "Record";
            // A running recording can always be stopped; a new one can start only while mirroring.
            RecordButton.IsEnabled = Device.IsRecording || StreamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingMirroring;
            RecordingIndicator.Visibility = Device.IsRecording ? Visibility.Visible : Visibility.Collapsed;
            RefreshVoiceRecordingState();
        }

        #endregion Recording


        #region Event Handlers

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The hook needs the window handle, which exists from SourceInitialized on.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (source != null)
            {
                source.AddHook(WindowProc);
            }
        }

        //! Tell the user's moves and resizes from the layout's
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_ENTERSIZEMOVE)
            {
                SizeMoveStartLeft = Left;
                SizeMoveStartTop = Top;
                SizeMoveStartWidth = ActualWidth;
                SizeMoveStartHeight = ActualHeight;
                // The name bar closes for the user's drag and reopens in UserDidMoveOrResize.
                RefreshClientNameBarVisibility(false, true);
            }
            else if (msg == WM_EXITSIZEMOVE)
            {
                UserDidMoveOrResize();
            }

            // handled is left false, so WPF still processes every message.
            return IntPtr.Zero;
        }

        private void UserDidMoveOrResize()
        {
            // Size is compared with the start of the drag; a move alone leaves BoundingSize
            // unchanged.
            if (ActualWidth != SizeMoveStartWidth || ActualHeight != SizeMoveStartHeight)
            {
                Logger.I(TAG, "[UX] User resized device window of client " + Device.ClientIndex);

                // Keep the content's aspect ratio and the size the user chose for later layouts
                InProcessOfManuallySettingValue = true;
                if (AspectRatio > 0)
                {
                    // Height follows the new width: width 800 at ratio 1.6 gives height 500, even
                    // if the user dragged only the bottom edge.
                    Height = ActualWidth / AspectRatio;
                }
                InProcessOfManuallySettingValue = false;
                // The greater side, 800 in that case.
                BoundingSize = Math.Max(Width, Height);
            }

            if (Left != SizeMoveStartLeft || Top != SizeMoveStartTop)
            {
                Logger.I(TAG, "[UX] User moved device window of client " + Device.ClientIndex);
                // Remembered on the device, where SetInitialBounds reads it for a later window.
                Device.RememberedDeviceWindowLeft = Left;
                Device.RememberedDeviceWindowTop = Top;
            }

            // After a move the window may sit on another display adapter, so the renderer is told
            // the new center.
            SetBackBufferPoints();
            UpdateHeaderPositionAsync();
            RefreshClientNameBarVisibility(true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The maximum size is limited to the screen only outside full screen.
            UpdateMinMaxSizes(MainWindow.MainWindowInstance == null || !MainWindow.MainWindowInstance.IsFullScreen);
            // Adapter points need the loaded window's screen position, so they are set here rather
            // than in the constructor.
            SetBackBufferPoints();

            if (App.UseClassicRenderer)
            {
                if (StreamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo)
                {
                    RefreshVideoBackBuffer();
                }
                else
                {
                    RefreshMirroringBackBuffer();
                }
            }

            // Sent once per window, even if Loaded fires again.
            if (!HasInformedServerOfFrame)
            {
                HasInformedServerOfFrame = true;
                MainWindow.UpdateServerWithSelectedFrame(Device, Device.ClientIndex);
            }

            UpdateHeaderPositionAsync();
            RefreshClientNameBarVisibility(true);

            // Place the new window among the others
            MainWindow.UpdateDeviceWindowLayout(true);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // The non-classic renderer polls only while the window is visible.
                if (!App.UseClassicRenderer)
                {
                    RenderTimer.Start();
                }
                // A window hidden for a layout pass stays transparent until it is faded in
                // elsewhere or by the fallback timer.
                if (!IsHiddenForUiUpdate)
                {
                    FadeIn();
                }
                RefreshClientNameBarVisibility(true);
            }
            else
            {
                RenderTimer.Stop();
                ClientNameBarPopup.IsOpen = false;

                // Fade in again when shown again
                BeginAnimation(OpacityProperty, null);
                Opacity = 0;
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The device the Show/Hide command works on
            if (MainWindow.MainWindowInstance != null)
            {
                MainWindow.MainWindowInstance.PreviouslySelectedDevice = Device;
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // An open name bar is moved along with the window.
            if (ClientNameBarPopup.IsOpen)
            {
                RefreshClientNameBarVisibility(true);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHeaderPositionAsync();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && MainWindow.MainWindowInstance != null && MainWindow.MainWindowInstance.IsFullScreen)
            {
                Logger.I(TAG, "[UX] User pressed Escape to leave full screen");
                MainWindow.MainWindowInstance.SetFullScreen(false);
                e.Handled = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closes started by CloseConnection or by application shutdown go through; a user
            // close is cancelled and turned into a disconnect.
            if (IsClosingConnection || MainWindow.IsReflectorClosing)
            {
                return;
            }

            // Closing a device window disconnects its device
            Logger.I(TAG, "[UX] User closed device window of client " + Device.ClientIndex);
            // The real Close comes later, posted by CloseConnection.
            e.Cancel = true;
            MainWindow.CloseConnection(Device.ClientIndex, false);
            // Calls CloseConnection here only if MainWindow.CloseConnection has not already done
            // so.
            if (!IsClosingConnection)
            {
                CloseConnection();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Stopped again here because a close during application shutdown skips
            // CloseConnection.
            RenderTimer.Stop();
            UiUpdateFallbackTimer.Stop();
            ClientNameBarPopup.IsOpen = false;

            DeviceWindow registeredWindow;
            if (OpenDeviceWindows != null && OpenDeviceWindows.TryGetValue(Device.ClientIndex, out registeredWindow) && registeredWindow == this)
            {
                OpenDeviceWindows.Remove(Device.ClientIndex);
            }
            if (WebcamWindows != null && WebcamWindows.TryGetValue(Device.ClientIndex, out registeredWindow) && registeredWindow == this)
            {
                WebcamWindows.Remove(Device.ClientIndex);
            }
        }

        private void RootGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Recording UI is refreshed before the header appears, so the record button shows the
            // current state.
            RefreshRecordingUi();
            SetHeaderVisibility(true);
            UpdateHeaderPosition();
            RefreshClientNameBarVisibility(true);
        }

        private void RootGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            SetHeaderVisibility(false);
            RefreshClientNameBarVisibility(true);
        }

        private void RootGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is held, since it throws otherwise.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked record button of client " + Device.ClientIndex);
            SetRecording(!Device.IsRecording);
        }

        private void ScreenshotButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked screenshot button of client " + Device.ClientIndex);
            MainWindow.TakeDeviceScreenshot(Device.ClientIndex, this);
        }

        private void FrameButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked frame button of client " + Device.ClientIndex);

            // MainWindow builds the items with this window's click handlers; an empty or null list
            // opens no menu.
            List<MenuItem> menuItems = MainWindow.GenerateFrameSelectionContextMenu(Device, Device.Frame, DeviceFrameMenuItem_Click, NoFrameMenuItem_Click, true);
            if (menuItems == null || menuItems.Count < 1)
            {
                return;
            }

            ContextMenu contextMenu = new ContextMenu();
            foreach (MenuItem menuItem in menuItems)
            {
                menuItem.HorizontalContentAlignment = HorizontalAlignment.Left;
                menuItem.VerticalContentAlignment = VerticalAlignment.Center;
                contextMenu.Items.Add(menuItem);
            }

            // A fresh context menu is built on each click and opened below the button.
            FrameButton.ContextMenu = contextMenu;
            FrameButton.ContextMenu.PlacementTarget = FrameButton;
            FrameButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            FrameButton.ContextMenu.IsOpen = true;
        }

        private void DeviceFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // Each frame item carries its device and frame in Tag; items with any other tag are
            // ignored.
            if (menuItem == null || !(menuItem.Tag is KeyValuePair<Device, DeviceFrame>))
            {
                return;
            }

            KeyValuePair<Device, DeviceFrame> keyValuePair = (KeyValuePair<Device, DeviceFrame>)menuItem.Tag;
            if (keyValuePair.Value == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] User chose frame " + keyValuePair.Value.Name + " for client " + Device.ClientIndex);
            SetSelectedDeviceFrame(keyValuePair.Value, true);
        }

        private void NoFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User chose No Frame for client " + Device.ClientIndex);
            ExecuteShowFrameCommand(false, true);
        }

        private void AlwaysOnTopButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked always on top button");

            // Flips and saves the setting, lets MainWindow apply it, then refreshes the button in
            // every open device window.
            ReflectorSettings.AlwaysOnTop = !ReflectorSettings.AlwaysOnTop;
            ReflectorSettings.AlwaysOnTopValueChanged = true;
            ReflectorSettings.SaveSettings();
            MainWindow.MainWindowInstance.SettingsDidChange();

            foreach (DeviceWindow deviceWindow in OpenDeviceWindows.Values)
            {
                deviceWindow.UpdateSettingsAlwaysOnTopButtonState();
            }
        }

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked full screen button");

            MainWindow.MainWindowInstance.SetFullScreen(!MainWindow.MainWindowInstance.IsFullScreen);
            UpdateSettingsDisplayFullscreenButtonState();
        }

        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked hide button of client " + Device.ClientIndex);
            MainWindow.MainWindowInstance.SetDeviceVisibility(Device, false);
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked disconnect button of client " + Device.ClientIndex);
            MainWindow.CloseConnection(Device.ClientIndex, false);
        }

        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            // Decided by the last state from SetVideoState: playing sends pause, any other state
            // sends play.
            if (VideoState == RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying)
            {
                Logger.I(TAG, "[UX] User clicked pause video button of client " + Device.ClientIndex);
                MainWindow.PauseVideo(Device);
            }
            else
            {
                Logger.I(TAG, "[UX] User clicked play video button of client " + Device.ClientIndex);
                MainWindow.PlayVideo(Device);
            }
        }

        private void VideoPositionSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Seeks when the mouse button is released, so a drag sends a single seek; a disabled
            // slider (no duration) sends none.
            if (!VideoPositionSlider.IsEnabled)
            {
                return;
            }

            double position = VideoPositionSlider.Value;
            Logger.I(TAG, "[UX] User seeked video of client " + Device.ClientIndex + " to " + position.ToString());
            MainWindow.SeekVideo(Device, position);
        }

        #endregion Event Handlers
    }
}
