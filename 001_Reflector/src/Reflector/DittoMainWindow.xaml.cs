/*
 * Drives a WPF window that shows a receiver's connection details (room code, header, enabled
 * protocol indicators) and, when fullscreen with no device connected, plays signage as an image or
 * as video. Video runs on one of two alternating player pairs: FFME elements for HEVC files when
 * the HEVC extension is missing, and WPF MediaElements otherwise. RefreshSignageAsync reads the
 * current signage item from MainWindow.MainWindowInstance and routes it to SetSignageVideo,
 * SetSignageVideo2 or the image grid, while PrecacheSignage loads upcoming media onto the player
 * that GetNextSignageVideoPlayer or GetNextSignageVideoPlayer2 will hand out next. Media end
 * events count loops and either replay the item or ask MainWindow to skip to the next one.
 * DispatcherTimers drive the clock, dimming, cursor hiding and help-button fading, and guard flags
 * such as InProcessOfStoppingMedia and IsSwappingSignageContent suppress event reactions while the
 * code itself is changing state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FFmpeg.AutoGen;
using Unosquare.FFME.Common;
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using Screen = System.Windows.Forms.Screen;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoMainWindow.xaml
    /// </summary>
    public partial class DittoMainWindow : Window
    {
        /// <summary>
        /// Routed command whose handler, ExitFullScreenCommand_Executed, leaves fullscreen; the
        /// handler does nothing when the window is already windowed.
        /// </summary>
        public static RoutedCommand ExitFullScreenCommand = new RoutedCommand();

        // Private
        #region Private variables

        private const string TAG = "DittoMainWindow";

        private const int MAXLOADURLINBACKGROUNDATTEMPTS = 5;

        /// <summary>
        /// Seconds of signage mouse inactivity before SignageMouseCursorVisibilityTimer hides the
        /// cursor again.
        /// </summary>
        private const int SIGNAGEHIDDENUXTIMESPAN = 5;

        /// <summary>
        /// Unscaled layout value copied from the window resources by GrabDefaults; this field and
        /// the other double and Thickness fields down to TitleTextFontSize are the bases that
        /// UpdateUIScaling multiplies, so they must never receive scaled values or each rescale
        /// would compound on the last.
        /// </summary>
        private double BodyTextFontSize;

        private Thickness BottomLeftDittoLogoMargin;

        private double BottomLeftDittoLogoViewboxHeight;

        private Thickness ConnectMessageTextMargin;

        private Thickness DateTimeTextMargin;

        private Thickness FeatureStateStackPanelMargin;

        private Thickness FeatureStateTextMargin;

        private double FeatureStateViewboxHeight;

        private double IconButtonViewboxHeight;

        private Thickness LogoTopViewboxMargin;

        private double LogoViewboxHeight;

        private Thickness MirroringGridMargin;

        private Thickness NeedHelpButtonMargin;

        private Thickness NeedHelpTextMargin;

        private double RoomCodeHeaderTextFontSize;

        private double RoomCodeFullScreenMaxHeight;

        private Thickness RoomCodeStackPanelMargin;

        private double RoomCodeTextFontSize;

        private Thickness RoomCodeViewBoxMargin;

        private Thickness RoomCodeTextMargin;

        private Thickness SettingsButtonMargin;

        private Thickness ShareYourScreenStackPanelMargin;

        private double TitleTextFontSize;

        /// <summary>
        /// Designed window size captured by GrabDefaults; UpdateUIScaling multiplies it by the
        /// screen factor, and only when windowed.
        /// </summary>
        private double WindowHeight;

        private double WindowWidth;

        /// <summary>
        /// Protocol, branding and naming state set through the internal setter methods below, each
        /// of which also updates its controls at the same time.
        /// </summary>
        private bool AirPlayIsEnabled;

        private Color BackgroundColor;

        private string CustomUrl;

        private string CustomMessage;

        private bool DittoBottomLeftLogoVisibility;

        private ImageSource FullscreenBackgroundImageSource;

        private bool GoogleCastIsEnabled;

        /// <summary>
        /// Starts true so the windowed background viewbox shows until SetFullscreenBackgroundImage
        /// receives a non-default image; a null image sets it back to true.
        /// </summary>
        private bool IsFullscreenBackgroundImageDefault = true;

        private bool IsMirroringEnabled;

        private ImageSource LogoImageSource;

        private string OrganizationName;

        private string ReceiverName;

        private string RoomName;

        private Color TextColor;

        /// <summary>
        /// Consecutive failures to assign FullscreenBackgroundImage.Source; reset to zero on
        /// success, and retries stop once it reaches three.
        /// </summary>
        private int BackgroundImageFailureCount;

        /// <summary>
        /// Id of the signage item last applied by RefreshSignageAsync.
        /// </summary>
        private string CurrentSignageId;

        /// <summary>
        /// Loop target and completed-play count for the current video; both MediaEnded handlers
        /// increment the play count and compare it with the target when
        /// CurrentSignageVideoPlayUntilEnd is set.
        /// </summary>
        private int CurrentSignageVideoLoopCount;

        private int CurrentSignageVideoPlayCount;

        /// <summary>
        /// URI of the video currently applied; SignageCheckTimer_Tick reopens it if the current
        /// FFME player has closed.
        /// </summary>
        private Uri CurrentSignageVideoUri;

        private bool CurrentSignageVideoPlayUntilEnd;

        private DispatcherTimer DateTimeTimer;

        /// <summary>
        /// One-shot idle countdown that shows the dimmer when it fires; only UpdateDimmerTimer
        /// starts it.
        /// </summary>
        private DispatcherTimer DimmerTimer;

        /// <summary>
        /// One-second watchdog created lazily by SetSignageVideo for the FFME player; stopped
        /// whenever the video players are hidden or a new signage item is applied.
        /// </summary>
        private DispatcherTimer SignageCheckTimer;

        /// <summary>
        /// Lets DimmerGrid_MouseMove drop the first mouse move after the dimmer appears; cleared
        /// whenever the dimmer is hidden.
        /// </summary>
        private bool HasIgnoredInitialDimmingMouseMovement;

        /// <summary>
        /// Set while ShowSignageVideoPlayer or ShowSignageVideoPlayer2 swap player visibility, so
        /// RefreshSignageHiddenUXItemState ignores mouse moves raised during that swap.
        /// </summary>
        private bool InProcessOfChangingSignageVideoPlayerVisibility;

        /// <summary>
        /// Set while this code changes WindowState itself, so DittoMainWindow_StateChanged does not
        /// treat the change as an unrequested maximize.
        /// </summary>
        private bool InProcessOfChangingWindowState;

        /// <summary>
        /// Set while players are stopped and closed, so the MediaEnded handlers neither count a
        /// loop nor replay media that is being torn down.
        /// </summary>
        private bool InProcessOfStoppingMedia;

        /// <summary>
        /// Whether DimmerGrid is shown; the dimmer mouse handlers act only while this and
        /// IsFullscreen are both true.
        /// </summary>
        private bool IsDimmed;

        /// <summary>
        /// True for the whole run of RefreshSignageAsync, including any awaited video open, during
        /// which RefreshSignageHiddenUXItemState returns at once.
        /// </summary>
        private bool IsSwappingSignageContent;

        /// <summary>
        /// Set only around the grid visibility swap in TellMediaElementToPlay and
        /// TellMediaElementToPlay2.
        /// </summary>
        private bool IsSwappingSignageContentBecauseVideoReady;

        /// <summary>
        /// Records a fullscreen request made before the window loaded; ConnectionWindow_Loaded
        /// applies it if ReflectorSettings.DisplayFullscreen is still set.
        /// </summary>
        private bool IsWaitingTilLoadedToSetFullscreen;

        private int LoadUrlInBackgroundAttempt;

        private int LogoImageFailureCount;

        /// <summary>
        /// Whether the signage connection overlay is shown; compared with MainWindow's setting to
        /// decide whether the help-button state needs refreshing.
        /// </summary>
        private bool ShowingConnectionInfoOverlay;

        // A hack that allows me to ignore mouse
        // move events that are thrown by
        // containing controls that didn't actually
        // move, just to get the effect I need.
        private List<object> SignageContentControlMouseMoveIgnoreList;

        /// <summary>
        /// One-shot, one-second delay before measuring the custom URL text; SetCustomURL restarts
        /// it, so several quick URL changes lead to a single measurement.
        /// </summary>
        private DispatcherTimer SignageConnectionInfoCustomUrlTextWrappingTimer;

        /// <summary>
        /// Download and offline states share SignageMinimalStatusIndicatorsGrid, which is collapsed
        /// only when both are false.
        /// </summary>
        private bool SignageIsDownloading;

        private bool SignageIsOffline;

        /// <summary>
        /// One-shot timer that hides the cursor SIGNAGEHIDDENUXTIMESPAN seconds after the last
        /// counted mouse move over signage.
        /// </summary>
        private DispatcherTimer SignageMouseCursorVisibilityTimer;

        /// <summary>
        /// Time and screen position of the last cursor movement seen by
        /// MirroringMouseCursorVisibilityTimer_Tick, which hides the cursor ten seconds after this
        /// time when devices are connected.
        /// </summary>
        private DateTime lastMouseMove = DateTime.Now;
        private Point lastCursorPoint;

        /// <summary>
        /// Polls the cursor every second for the life of the window; started in the constructor and
        /// not stopped in this class.
        /// </summary>
        private DispatcherTimer MirroringMouseCursorVisibilityTimer;

        /// <summary>
        /// One-shot five-second timer that fades NoConnectionInfoHelpButton to near-transparent
        /// after it was last shown.
        /// </summary>
        private DispatcherTimer NoConnectionInfoHelpButtonVisibilityTimer;

        public bool ShouldUseNativeVideoPlayer;

        /// <summary>
        /// When false, HEVC signage files are played on the FFME players instead of the native
        /// MediaElement players.
        /// </summary>
        public bool HasHEVCVideoExtension;
        #endregion // Private Variables

        #region Ditto Signage Video Player Variables
        /// <summary>
        /// FFME player pair used for HEVC media: the current one plays while the other can be
        /// precached; Current and Previous refer to elements of this pair.
        /// </summary>
        private Unosquare.FFME.MediaElement CurrentSignageVideoPlayer;

        private Unosquare.FFME.MediaElement PreviousSignageVideoPlayer;

        private Unosquare.FFME.MediaElement SignageVideoPlayer1;

        private Unosquare.FFME.MediaElement SignageVideoPlayer2;
        #endregion

        #region Native(ish) Ditto Signage Video Player Variables
        /// <summary>
        /// WPF MediaElement pair used for every other video and GIF, alternated the same way as the
        /// FFME pair.
        /// </summary>
        private MediaElement SignageMediaPlayer1;

        private MediaElement SignageMediaPlayer2;

        private MediaElement CurrentSignageMediaPlayer;

        private MediaElement PreviousSignageMediaPlayer;
        #endregion

        #region Internal Variables
        /// <summary>
        /// When set, DittoMainWindow_Closing skips the alert check and the quit confirmation;
        /// WasAutoClosed has the same effect.
        /// </summary>
        internal bool AllowToClose;

        /// <summary>
        /// Read-only views of backing fields written only in this class: the screen chosen by
        /// UpdateCurrentScreen, the state set by SetWindowFullscreenMode, the code from SetRoomCode
        /// and the signage state from ShowSignage.
        /// </summary>
        internal Screen CurrentScreen => _CurrentScreen;

        internal bool IsFullscreen => _IsFullscreen;

        internal string RoomCode => _RoomCode;

        internal bool ShowingSignage => _ShowingSignage;

        internal bool WasAutoClosed;
        #endregion

        #region Private Backing Variables
        private Screen _CurrentScreen;

        private bool _IsFullscreen;

        private string _RoomCode;

        private bool _ShowingSignage;

        #endregion
        #region Constructor
        /// <summary>
        /// Construction order matters: GrabDefaults must capture the resource values before
        /// anything scales them, and the timers exist before any handler can use them. A fullscreen
        /// setting is deferred here, because the window is not yet loaded, and applied in
        /// ConnectionWindow_Loaded; a windowed setting matches the initial state and changes
        /// nothing.
        /// </summary>
        public DittoMainWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.E(TAG, "[UX] [DT] [DTMNWND] [WEB] ERROR: Unable to initialize connection info window.  Exception: " + ex.Message);
                // On failure the window closes itself and returns before defaults, timers or
                // position tracking are set up.
                this.Close();
                return;
            }

            GrabDefaults();

            UpdateDateTime();

            SignageContentControlMouseMoveIgnoreList = new List<object>();

            DateTimeTimer = new DispatcherTimer();
            // Refreshing twice a second keeps the displayed minute at most half a second late.
            DateTimeTimer.Interval = TimeSpan.FromMilliseconds(500);
            DateTimeTimer.Tick += DateTimeTimer_Tick;
            DateTimeTimer.Start();

            DimmerTimer = new DispatcherTimer();
            // A NaN interval falls back to ten minutes; any other value is read as seconds, so 300
            // dims after five idle minutes. The timer is not started here; UpdateDimmerTimer
            // starts it only when the dim conditions hold.
            if (Double.IsNaN(ReflectorConfigSettings.DittoScreenDimInterval))
            {
                DimmerTimer.Interval = TimeSpan.FromMinutes(10);
            }
            else
            {
                DimmerTimer.Interval = TimeSpan.FromSeconds(ReflectorConfigSettings.DittoScreenDimInterval);
            }
            DimmerTimer.Tick += DimmerTimer_Tick;

            SignageMouseCursorVisibilityTimer = new DispatcherTimer();
            SignageMouseCursorVisibilityTimer.Interval = TimeSpan.FromSeconds(SIGNAGEHIDDENUXTIMESPAN);
            SignageMouseCursorVisibilityTimer.Tick += SignageMouseCursorVisibilityTimer_Tick;

            MirroringMouseCursorVisibilityTimer = new DispatcherTimer();
            MirroringMouseCursorVisibilityTimer.Interval = TimeSpan.FromSeconds(1);
            MirroringMouseCursorVisibilityTimer.Tick += MirroringMouseCursorVisibilityTimer_Tick;
            MirroringMouseCursorVisibilityTimer.Start();

            NoConnectionInfoHelpButtonVisibilityTimer = new DispatcherTimer();
            NoConnectionInfoHelpButtonVisibilityTimer.Interval = TimeSpan.FromSeconds(5);
            NoConnectionInfoHelpButtonVisibilityTimer.Tick += NoConnectionInfoHelpButtonVisibilityTimer_Tick;

            SignageConnectionInfoCustomUrlTextWrappingTimer = new DispatcherTimer();
            SignageConnectionInfoCustomUrlTextWrappingTimer.Interval = TimeSpan.FromSeconds(1);
            SignageConnectionInfoCustomUrlTextWrappingTimer.Tick += SignageConnectionInfoCustomUrlTextWrappingTimer_Tick;

            // Position changes are reported to SaveWindowPosition; TrackSize = false keeps size
            // changes out of the tracking.
            SquirrelsWPFWindowPositionTracker.BeginTrackingWindowPosition(this, new SquirrelsWPFWindowPositionTracker.WindowPositionChangedDelegate(SaveWindowPosition)).TrackSize = false;

            SetWindowFullscreenMode(ReflectorSettings.DisplayFullscreen);
        }

        #endregion

        #region Timer Handlers
        private void DateTimeTimer_Tick(object sender, EventArgs e)
        {
            UpdateDateTime();
        }

        /// <summary>
        /// One-shot: stopped before dimming and restarted only by UpdateDimmerTimer after activity
        /// or a state change.
        /// </summary>
        private void DimmerTimer_Tick(object sender, EventArgs e)
        {
            DimmerTimer.Stop();
            ShowDimmer(true);
        }

        private void SignageCheckTimer_Tick(object sender, EventArgs e)
        {
            // Each second, if the current FFME player has reached the Close state without playing,
            // it is reopened on CurrentSignageVideoUri; the reopen leads to MediaReady, which
            // plays it again through TellMediaElementToPlay.
            this.Dispatcher.Invoke(() =>
          {
              if (CurrentSignageVideoPlayer != null)
            {
                    Logger.V(TAG, "[SIGNAGE] SignageCheckTimer_Tick: " + CurrentSignageVideoPlayer.Name + " State: " + CurrentSignageVideoPlayer.MediaState.ToString() + " isPlaying: " + CurrentSignageVideoPlayer.IsPlaying.ToString() + " isPaused: " + CurrentSignageVideoPlayer.IsPaused.ToString() + " isLoaded: " + CurrentSignageVideoPlayer.IsLoaded.ToString() + " position: " + CurrentSignageVideoPlayer.Position.ToString() + " duration: " + CurrentSignageVideoPlayer.NaturalDuration.ToString());
                    if (CurrentSignageVideoPlayer.MediaState == Unosquare.FFME.Common.MediaPlaybackState.Close && CurrentSignageVideoPlayer.IsPlaying == false)
                {
                        if (CurrentSignageVideoUri != null)
                    {
                            Logger.V(TAG, "[SIGNAGE] SignageCheckTimer_Tick: Telling it to play again...");
                            CurrentSignageVideoPlayer.Open(CurrentSignageVideoUri);
                        }
                    else
                    {
                            Logger.V(TAG, "[SIGNAGE] SignageCheckTimer_Tick: Tried to play again but the URI is null...");
                        }
                    }
                }
          });
        }

        private void MirroringMouseCursorVisibilityTimer_Tick(object sender, EventArgs e)
        {
            // Polls the cursor in screen coordinates rather than waiting for mouse events, so
            // movement anywhere on the desktop is noticed.
            var currentMouseCursorPoint = new Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y);
            var ts = DateTime.Now - lastMouseMove;

            // Hides the cursor in both windows after ten seconds without movement, but only while
            // a device is connected.
            if (ts.TotalSeconds >= 10 && MainWindow.HasConnectedDevices == true)
            {
                ShowMouseCursor(false);
                MainWindow.MainWindowInstance.ShowMouseCursor(false);
            }

            // Any movement resets the idle clock and shows the cursor in MainWindow; this window
            // shows it only outside signage, where SignageMouseCursorVisibilityTimer manages it
            // instead.
            if((currentMouseCursorPoint.X != lastCursorPoint.X) || (currentMouseCursorPoint.Y != lastCursorPoint.Y))
            {
                lastMouseMove = DateTime.Now;
                lastCursorPoint = currentMouseCursorPoint;
                MainWindow.MainWindowInstance.ShowMouseCursor(true);
                if (ShowingSignage == false)
                {
                    ShowMouseCursor(true);
                }
            }
        }

        private void NoConnectionInfoHelpButtonVisibilityTimer_Tick(object sender, EventArgs e)
        {
            NoConnectionInfoHelpButtonVisibilityTimer.Stop();
            // Faded rather than collapsed: the button stays in layout and, since opacity does not
            // affect WPF hit testing, can still be clicked.
            NoConnectionInfoHelpButton.Opacity = 0.01;
        }

        private void SignageConnectionInfoCustomUrlTextWrappingTimer_Tick(object sender, EventArgs e)
        {
            // One-shot, so each burst of SetCustomURL calls produces one measurement.
            SignageConnectionInfoCustomUrlTextWrappingTimer.Stop();

            RefreshSignageConnectionInfoCustomUrlTextWrapping();
        }

        private void SignageMouseCursorVisibilityTimer_Tick(object sender, EventArgs e)
        {
            SignageMouseCursorVisibilityTimer.Stop();

            // Signage may have been hidden during the delay, in which case ShowSignage(false) has
            // already restored the cursor.
            if (!ShowingSignage)
            {
                return;
            }

            ShowMouseCursor(false);
        }
        #endregion

        #region Control/User Event Handlers
        /// <summary>
        /// Any mouse movement over the window restarts the dim countdown from zero.
        /// </summary>
        private void AllGrid_MouseMove(object sender, MouseEventArgs e)
        {
            UpdateDimmerTimer();
        }

        /// <summary>
        /// Players are created here and added to SignageVideoViewboxGrid in creation order. They
        /// must exist before the deferred fullscreen switch below, because RefreshSignageAsync and
        /// ShowSignage dereference all four of them.
        /// </summary>
        private void ConnectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.V(TAG, "[UX] [DT] [DTMNWND] Connection info window loaded");

            SignageVideoPlayer1 = CreateMediaElement();
            SignageVideoPlayer1.Name = "SignageVideoPlayer1";
            SignageVideoViewboxGrid.Children.Add(SignageVideoPlayer1);

            SignageVideoPlayer2 = CreateMediaElement();
            SignageVideoPlayer2.Name = "SignageVideoPlayer2";
            SignageVideoViewboxGrid.Children.Add(SignageVideoPlayer2);

            SignageMediaPlayer1 = CreateNativeMediaElement();
            SignageMediaPlayer1.Name = "SignageMediaPlayer1";
            SignageVideoViewboxGrid.Children.Add(SignageMediaPlayer1);

            SignageMediaPlayer2 = CreateNativeMediaElement();
            SignageMediaPlayer2.Name = "SignageMediaPlayer2";
            SignageVideoViewboxGrid.Children.Add(SignageMediaPlayer2);

            LoadSavedWindowPosition();

            // Seeds the last cursor point used by the mirroring cursor poll.
            lastCursorPoint = Mouse.GetPosition(this);

            // Applies a fullscreen request deferred by SetWindowFullscreenMode, unless the setting
            // has since been turned off.
            if (IsWaitingTilLoadedToSetFullscreen && ReflectorSettings.DisplayFullscreen)
            {
                SetWindowFullscreenMode(true);
            }

            // Subscribed last, after any fullscreen switch above; from then on
            // DittoMainWindow_StateChanged undoes maximizes this code did not request.
            StateChanged += DittoMainWindow_StateChanged;
        }

        private void DebugButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] User clicked Debug button");
        }

        private void DimmerGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a dimmed fullscreen window reacts to movement over the dimmer.
            if (!IsFullscreen || !IsDimmed)
            {
                return;
            }

            // The first move event after dimming is dropped; only a later move dismisses the
            // dimmer, and ShowDimmer(false) resets the flag.
            if (!HasIgnoredInitialDimmingMouseMovement)
            {
                HasIgnoredInitialDimmingMouseMovement = true;
                return;
            }

            Logger.I(TAG, "[UX] [DTMNWND] [DIM] User dismissed dimmer with mouse movement");
            ShowDimmer(false);
        }

        private void DimmerGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click dismisses at once, with no dropped first event.
            if (!IsFullscreen || !IsDimmed)
            {
                return;
            }

            Logger.I(TAG, "[UX] [DTMNWND] [DIM] User dismissed dimmer with mouse click");
            ShowDimmer(false);
        }

        private void DittoMainWindow_Closing(object sender, CancelEventArgs e)
        {
            // During shutdown every check and the signage teardown below are skipped.
            if (MainWindow.IsReflectorClosing)
            {
                return;
            }

            // Unless the close was automatic or explicitly allowed, it is cancelled while alerts
            // are enabled and showing, and with devices connected the user must confirm;
            // confirming closes all connections before the window closes.
            if (!WasAutoClosed && !AllowToClose)
            {
                if (MainWindow.MainWindowInstance.AreAlertsEnabled && MainWindow.IsAlertShowing)
                {
                    Logger.W(TAG, "[ALERTS] User attempting to close connection info window while alerts are enabled and showing.  Not allowed.");
                    e.Cancel = true;
                    return;
                }

                if (MainWindow.HasConnectedDevices)
                {
                    var mw = new MessageWindow("There are devices currently connected.  Are you sure you would like to quit Ditto Receiver?", "Quit Ditto Receiver", "Yes", "Cancel");
                    if (this.IsVisible)
                    {
                        mw.Owner = this;
                    }
                    // Closing the dialog without choosing Yes (a null or false result) cancels the
                    // close.
                    var res = mw.ShowDialog();
                    if (!res.HasValue || res != true)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        //close connections
                        MainWindow.CloseAllConnections();
                    }
                }
            }

            // Any close that proceeds stops signage and then stops and hides every video player.
            ShowSignage(false);

            ShowSignageVideoPlayer(null);
        }

        private void DittoMainWindow_StateChanged(object sender, EventArgs e)
        {
            if (InProcessOfChangingWindowState)
            {
                return;
            }

            Logger.I(TAG, "[UX] [DTMNWND] Window state changed: " + this.WindowState.ToString());

            // Only Maximized is acted on: a maximize this code did not request is reverted to
            // Normal, with the guard set so the revert itself is ignored.
            switch (WindowState)
            {
                case WindowState.Maximized:

                    Logger.W(TAG, "[UX] [DTMNWND] Unregisterered maximize detected.  Restoring window.");
                    InProcessOfChangingWindowState = true;
                    WindowState = WindowState.Normal;
                    InProcessOfChangingWindowState = false;
                    break;

                case WindowState.Minimized:

                    break;

                case WindowState.Normal:

                    break;
            }
        }

        private void ExitFullscreenButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [DTMNWND] User clicked Exit Fullscreen button");
            SetWindowFullscreenMode(false);
        }

        private void ExitFullScreenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Ignored when already windowed.
            if (IsFullscreen)
            {
                Logger.I(TAG, "[UX] [DTMNWND] Exit fullscreen command executed");
                SetWindowFullscreenMode(false);
            }
        }

        private void FullscreenButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] User clicked Fullscreen button");
            SetWindowFullscreenMode(true);
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] User clicked Help button");
            MainWindow.ShowDittoHelp(this);
        }

        private void LobbyBackgroundGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse movement over the lobby shows the help button again when it applies and
            // restarts its fade countdown.
            RefreshGeneralHiddenUXItemState(sender);
        }

        private void SignageGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Routed to the signage handler, which also reveals the cursor and restarts its hide
            // timer.
            RefreshSignageHiddenUXItemState(sender);
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Builds an FFME player wired to this window's signage handlers. Manual loaded and
        /// unloaded behavior means playback starts and stops only through explicit Open, Play, Stop
        /// and Close calls, and the element starts collapsed until ShowSignageVideoPlayer reveals
        /// it. Callers add it to the tree and name it; the handlers use the name for logging and
        /// compare players by reference.
        /// </summary>
        public Unosquare.FFME.MediaElement CreateMediaElement()
        {
            var element = new Unosquare.FFME.MediaElement();
            element.LoadedBehavior = MediaPlaybackState.Manual;
            element.UnloadedBehavior = MediaPlaybackState.Manual;

            element.MediaOpening += SignageVideoPlayer_MediaOpening;
            element.MediaOpened += SignageVideoPlayer_MediaOpened;
            element.MediaReady += SignageVideoPlayer_MediaReady;
            element.MediaClosed += SignageVideoPlayer_MediaClosed;
            element.MediaFailed += SignageVideoPlayer_MediaFailed;
            element.MediaEnded += SignageVideoPlayer_MediaEnded;
            element.PositionChanged += SignageVideoPlayer_PositionChanged;
            element.MessageLogged += SignageVideoPlayer_MessageLogged;
            element.MediaStateChanged += SignageVideoPlayer_MediaStateChanged;

            element.IsVisibleChanged += SignageVideoPlayer_IsVisibleChanged;
            element.Visibility = Visibility.Collapsed;
            return element;
        }

        /// <summary>
        /// Builds a WPF MediaElement with manual playback control and the native signage handlers;
        /// it starts collapsed, and its Loaded handler calls Play once it enters the visual tree.
        /// </summary>
        public MediaElement CreateNativeMediaElement()
        {
            var element = new MediaElement();
            element.LoadedBehavior = MediaState.Manual;
            element.UnloadedBehavior = MediaState.Manual;

            element.Loaded += SignageMediaPlayer_Loaded;
            element.MediaOpened += SignageMediaPlayer_MediaOpened;
            element.MediaEnded += SignageMediaPlayer_MediaEnded;
            element.MediaFailed += SignageMediaPlayer_MediaFailed;
            element.BufferingStarted += SignageMediaPlayer_BufferingStarted;
            element.BufferingEnded += SignageMediaPlayer_BufferingEnded;

            element.IsVisibleChanged += SignageMediaPlayer_IsVisibleChanged;
            element.Visibility = Visibility.Collapsed;
            return element;
        }

        #region Native(ish)
        /// <summary>
        /// Once native media opens, playback goes through TellMediaElementToPlay2, which plays and
        /// reveals the element only if it is the current native player.
        /// </summary>
        private void SignageMediaPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            var me = (MediaElement)sender;
            Logger.I(TAG, "[SIGNAGE] [MEDIA] Media Opened!");
            Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Media ready on " + me.Name);

                TellMediaElementToPlay2(me);
            });
        }

        private void SignageMediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            var me = (MediaElement)sender;
            // Calls Play when the element raises Loaded, whatever its Source is at that moment.
            this.Dispatcher.Invoke(() =>
            {
                me.Play();
            });
        }

        private void SignageMediaPlayer_BufferingStarted(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[SIGNAGE] [MEDIA] Media Buffering Started!");
        }

        private void SignageMediaPlayer_BufferingEnded(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[SIGNAGE] [MEDIA] Media Buffering Ended!");
        }

        /// <summary>
        /// Counts one finished play and chooses between replay and advance. With a loop count of 3
        /// and play-until-end set, the third end gives 3 - 3 = 0 and advances; without
        /// play-until-end, as for GIFs, the item replays until MainWindow changes content. Ends
        /// raised while stopping are ignored and not counted.
        /// </summary>
        private void SignageMediaPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            var me = (MediaElement)sender;
            if (sender == null)
            {
                return;
            }

            Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] Media ended on " + me.Name);
            });

            if (InProcessOfStoppingMedia)
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] Ignoring media ended because in process of stopping");
                return;
            }

            CurrentSignageVideoPlayCount++;
            // For GIFs this only adds a log line; the decision below is the same as for video.
            if(MainWindow.MainWindowInstance.DittoSignageType == WinDTSignageContentType.WinDTSignageContentTypeGIF)
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] Media Ended and is gif: " + me.Name);
            }
            if (CurrentSignageVideoPlayUntilEnd && (CurrentSignageVideoLoopCount - CurrentSignageVideoPlayCount) <= 0)
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] Finished media loops on: " + me.Name);
                // This file passes true here after completed loops and false after load or
                // playback failures.
                MainWindow.SkipCurrentSignageContent(true);
            }
            else
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] Replaying media on: " + me.Name);
                ReplayCurrentSignageContent2(me);
            }
        }

        private void SignageMediaPlayer_MediaFailed(object sender, RoutedEventArgs e)
        {
            Logger.E(TAG, "[SIGNAGE] [MEDIA] Media failed!");
        }

        private void SignageMediaPlayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Skips logging during shutdown.
            if (MainWindow.IsReflectorClosing)
            {
                return;
            }

            var me = (MediaElement)sender;
            Logger.I(TAG, "[SIGNAGE] [MEDIA] Media player visibility changed: " + me.IsVisible.ToString());
        }

        private void SignageMediaPlayer_MouseMove(object sender, MouseEventArgs e)
        {
            RefreshSignageHiddenUXItemState(sender);
        }
        #endregion
        #region FFME
        private void SignageVideoPlayer_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Log lines containing "BLK:" are not written out. A BufferingEnded message from the
        /// current FFME player restarts it if it is not playing; the same message from the other
        /// player is only logged.
        /// </summary>
        private void SignageVideoPlayer_MessageLogged(object sender, MediaLogMessageEventArgs e)
        {
            var me = (Unosquare.FFME.MediaElement)sender;
            this.Dispatcher.Invoke(() =>
            {
                if (!e.Message.Contains("BLK:"))
                {
                    Logger.D(TAG, "[SIGNAGE] [MEDIA] " + me.Name + " Media Logged: " + e.Message + " isPlaying: " + me.IsPlaying.ToString());
                }
                if (e.Message.Contains("EVENT DONE : BufferingEnded"))
                {
                    Logger.D(TAG, "[SIGNAGE] [MEDIA] Bufferingended, current position: " + me.Position.ToString() + " Duration: " + me.NaturalDuration.ToString() + " isPlaying: " + me.IsPlaying.ToString());
                    if (me == CurrentSignageVideoPlayer)
                {
                        Logger.D(TAG, "[SIGNAGE] [MEDIA] Bufferingended element is CurrentSignageVideoPlayer... isPlaying: " + me.IsPlaying.ToString());
                        if (!me.IsPlaying)
                    {
                            me.Play();
                        }
                    }
                    else
                    {
                        Logger.D(TAG, "[SIGNAGE] [MEDIA] Bufferingended element is NOT CurrentSignageVideoPlayer.");
                    }
                }
            });
            return;
        }

        private void SignageVideoPlayer_MediaStateChanged(object sender, MediaStateChangedEventArgs e)
        {
            var me = (Unosquare.FFME.MediaElement)sender;
            this.Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] " + me.Name + " Media State Changed: " + e.MediaState.ToString());
            });
            return;
        }

        private void SignageVideoPlayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void SignageVideoPlayer_MediaInitializing(object sender, MediaInitializingEventArgs e)
        {
            if(sender == null && sender.GetType() != typeof(Unosquare.FFME.MediaElement))
            {
                return;
            }

            Unosquare.FFME.MediaElement me = (Unosquare.FFME.MediaElement)sender;
            this.Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Media initializing on " + me.Name);
            });
        }

        /// <summary>
        /// Chooses hardware decoding before the stream opens: the device types are tried in the
        /// order CUDA, D3D11VA, DXVA2, and the first one listed by the video stream is assigned to
        /// e.Options.VideoHardwareDevice. If none is listed, no device is assigned and the stream's
        /// own device list is logged; media without a video stream skips the search.
        /// </summary>
        private void SignageVideoPlayer_MediaOpening(object sender, MediaOpeningEventArgs e)
        {
            if (sender == null && sender.GetType() != typeof(Unosquare.FFME.MediaElement))
            {
                return;
            }

            Unosquare.FFME.MediaElement me = (Unosquare.FFME.MediaElement)sender;
            this.Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Media opening on " + me.Name);
            });

            AVHWDeviceType[] searchDevices = new AVHWDeviceType[] { AVHWDeviceType.AV_HWDEVICE_TYPE_CUDA, AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA, AVHWDeviceType.AV_HWDEVICE_TYPE_DXVA2 };
            
            StreamInfo videoStreamInfo = e.Options.VideoStream;

            if(videoStreamInfo != null)
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] [HWACCEL] Attempting to select an accelerator.");

                bool atLeastOnce = false;
                foreach (AVHWDeviceType deviceType in searchDevices)
                {
                    var deviceInfo = videoStreamInfo.HardwareDevices.FirstOrDefault(d => d.DeviceType == deviceType);
                    if (deviceInfo != null)
                    {
                        atLeastOnce = true;
                        e.Options.VideoHardwareDevice = deviceInfo;
                        Logger.D(TAG, "[SIGNAGE] [MEDIA] [HWACCEL] Selected accelerator device type: " + deviceType.ToString());
                        break;
                    }
                }

                if (!atLeastOnce)
                {
                    // Builds a comma-separated list, so two devices give "A, B"; it stays null,
                    // logged as [null], when the stream reports no devices.
                    string availableVideoDevices = null;
                    foreach (var hwi in videoStreamInfo.HardwareDevices)
                    {
                        if (availableVideoDevices == null)
                        {
                            availableVideoDevices = hwi.DeviceType.ToString();
                        }
                        else
                        {
                            availableVideoDevices += ", " + hwi.DeviceType.ToString();
                        }
                    }
                    Logger.W(TAG, "[SIGNAGE] [MEDIA] [HWACCEL] Couldn't select accelerator.  Was looking for one with the following device types: " + (availableVideoDevices != null ? availableVideoDevices : "[null]"));
                }
            }
            else
            {
                Logger.W(TAG, "[SIGNAGE] [MEDIA] [HWACCEL] Not attempting to select an accelerator. Media is not video stream.");
            }
        }

        private void SignageVideoPlayer_MediaOpened(object sender, MediaOpenedEventArgs e)
        {
            if (sender == null && sender.GetType() != typeof(Unosquare.FFME.MediaElement))
            {
                return;
            }

            Unosquare.FFME.MediaElement me = (Unosquare.FFME.MediaElement)sender;
            this.Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Media opened on " + me.Name);
            });
        }

        /// <summary>
        /// Ready FFME media, whether opened for display or for precaching, goes through
        /// TellMediaElementToPlay, which plays only the current player; a precached player is not
        /// played by this call.
        /// </summary>
        private void SignageVideoPlayer_MediaReady(object sender, EventArgs e)
        {
            if (sender == null && sender.GetType() != typeof(Unosquare.FFME.MediaElement))
            {
                return;
            }

            Unosquare.FFME.MediaElement me = (Unosquare.FFME.MediaElement)sender;
            this.Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Media ready on " + me.Name);
                TellMediaElementToPlay(me);
            });
        }

        private void SignageVideoPlayer_MediaClosed(object sender, EventArgs e)
        {
            Unosquare.FFME.MediaElement me = (Unosquare.FFME.MediaElement)sender;
            this.Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] " + me.Name + "  Media closed");
            });
        }

        /// <summary>
        /// Same loop logic as the native handler, except that the replay seeks back to zero and
        /// plays asynchronously through ReplayCurrentSignageContent.
        /// </summary>
        private async void SignageVideoPlayer_MediaEnded(object sender, EventArgs e)
        {
            if (sender == null && sender.GetType() != typeof(Unosquare.FFME.MediaElement))
                return;

            Unosquare.FFME.MediaElement me = (Unosquare.FFME.MediaElement)sender;
            this.Dispatcher.Invoke(() =>
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] Media ended on " + me.Name);
            });

            if (InProcessOfStoppingMedia)
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] Ignoring media ended because in process of stopping");
            }
            else
            {
                CurrentSignageVideoPlayCount++;
                if(CurrentSignageVideoPlayUntilEnd && (CurrentSignageVideoLoopCount - CurrentSignageVideoPlayCount) <= 0)
                {
                    Logger.D(TAG, "[SIGNAGE] [MEDIA] Finished media loops on: " + me.Name);
                    MainWindow.SkipCurrentSignageContent(true);
                }
                else
                {
                    Logger.D(TAG, "[SIGNAGE] [MEDIA] Replaying media on: " + me.Name);
                    await ReplayCurrentSignageContent(me);
                }
            }
        }

        /// <summary>
        /// A failed FFME player is discarded: a fresh element with the same name replaces it both
        /// in its field and in SignageVideoViewboxGrid, where it is appended last. Elements that
        /// are neither player of the pair, matched by reference, are not replaced. The item is
        /// skipped with false in every case.
        /// </summary>
        private void SignageVideoPlayer_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            Unosquare.FFME.MediaElement mediaElement = (Unosquare.FFME.MediaElement)sender;

            Logger.E(TAG, "[SIGNAGE] [MEDIA] Media failed: " + e.ErrorException.Message);

            Dispatcher.Invoke(() =>
            {
                Logger.E(TAG, "[SIGNAGE] [MEDIA] " + mediaElement.Name + " Media failed: " + e.ErrorException.Message);
                int whichVideoElement = 1;

                if (mediaElement == SignageVideoPlayer1)
                {
                    whichVideoElement = 1;
                }
                else if (mediaElement == SignageVideoPlayer2)
                {
                    whichVideoElement = 2;
                }
                else
                {
                    whichVideoElement = -1;
                }

                if (whichVideoElement != -1)
                {
                    Logger.D(TAG, "[SIGNAGE] [MEDIA] Swapping media element on SignageVideoPlayer" + whichVideoElement.ToString());

                    //swap out the media element
                    Unosquare.FFME.MediaElement replacementSignageVideoPlayer = CreateMediaElement();
                    if (whichVideoElement == 1)
                    {
                        replacementSignageVideoPlayer.Name = "SignageVideoPlayer1";
                        SignageVideoPlayer1.Stop();
                        SignageVideoPlayer1.Close();
                        SignageVideoViewboxGrid.Children.Remove(SignageVideoPlayer1);
                        SignageVideoPlayer1 = replacementSignageVideoPlayer;
                        SignageVideoViewboxGrid.Children.Add(SignageVideoPlayer1);
                    }
                    else
                    {
                        replacementSignageVideoPlayer.Name = "SignageVideoPlayer2";
                        SignageVideoPlayer2.Stop();
                        SignageVideoPlayer2.Close();
                        SignageVideoViewboxGrid.Children.Remove(SignageVideoPlayer2);
                        SignageVideoPlayer2 = replacementSignageVideoPlayer;
                        SignageVideoViewboxGrid.Children.Add(SignageVideoPlayer2);
                    }
                }
            });

            MainWindow.SkipCurrentSignageContent(false);
        }

        private void SignageVideoPlayer_MouseMove(object sender, MouseEventArgs e)
        {
            RefreshSignageHiddenUXItemState(sender);
        }
        #endregion

        #endregion
        #region Private Functions
        /// <summary>
        /// Reads the unscaled values once; each key must exist in the window resources with the
        /// cast type or the unboxing cast throws. Must run before the first UpdateUIScaling, which
        /// overwrites these same keys with scaled values.
        /// </summary>
        private void GrabDefaults()
        {
            WindowHeight = this.Height;
            WindowWidth = this.Width;

            BodyTextFontSize = (double)Resources["BodyTextFontSize"];
            BottomLeftDittoLogoViewboxHeight = (double)Resources["BottomLeftDittoLogoViewboxHeight"];
            FeatureStateViewboxHeight = (double)Resources["FeatureStateViewboxHeight"];
            IconButtonViewboxHeight = (double)Resources["IconButtonViewboxHeight"];
            LogoViewboxHeight = (double)Resources["LogoViewboxHeight"];

            RoomCodeHeaderTextFontSize = (double)Resources["RoomCodeHeaderTextFontSize"];
            RoomCodeFullScreenMaxHeight = (double)Resources["RoomCodeFullScreenMaxHeight"];
            RoomCodeTextFontSize = (double)Resources["RoomCodeTextFontSize"];
            TitleTextFontSize = (double)Resources["TitleTextFontSize"];

            BottomLeftDittoLogoMargin = (Thickness)Resources["BottomLeftDittoLogoMargin"];
            ConnectMessageTextMargin = (Thickness)Resources["ConnectMessageTextMargin"];
            DateTimeTextMargin = (Thickness)Resources["DateTimeTextMargin"];
            FeatureStateTextMargin = (Thickness)Resources["FeatureStateTextMargin"];
            FeatureStateStackPanelMargin = (Thickness)Resources["FeatureStateStackPanelMargin"];
            LogoTopViewboxMargin = (Thickness)Resources["LogoTopViewboxMargin"];
            MirroringGridMargin = (Thickness)Resources["MirroringGridMargin"];
            NeedHelpButtonMargin = (Thickness)Resources["NeedHelpButtonMargin"];
            NeedHelpTextMargin = (Thickness)Resources["NeedHelpTextMargin"];

            RoomCodeStackPanelMargin = (Thickness)Resources["RoomCodeStackPanelMargin"];
            RoomCodeTextMargin = (Thickness)Resources["RoomCodeTextMargin"];
            RoomCodeViewBoxMargin = (Thickness)Resources["RoomCodeViewBoxMargin"];
            SettingsButtonMargin = (Thickness)Resources["SettingsButtonMargin"];
            ShareYourScreenStackPanelMargin = (Thickness)Resources["ShareYourScreenStackPanelMargin"];
        }

        internal bool GetDittoConnectionWindowIsFullscreen()
        {
            return IsFullscreen;
        }

        /// <summary>
        /// Alternates the FFME pair: with no current player the first is used, otherwise the one
        /// that is not current. Because PrecacheSignage and SetSignageVideo both ask this method,
        /// media precached while player 1 is current lands on player 2, which the next
        /// SetSignageVideo then makes current.
        /// </summary>
        private Unosquare.FFME.MediaElement GetNextSignageVideoPlayer()
        {
            if (CurrentSignageVideoPlayer == null)
            {
                return SignageVideoPlayer1;
            }
            if (CurrentSignageVideoPlayer == SignageVideoPlayer1)
            {
                return SignageVideoPlayer2;
            }
            else
            {
                return SignageVideoPlayer1;
            }
        }

        /// <summary>
        /// Same alternation for the native pair; SetSignageVideo2 finds the precached Source on the
        /// player it receives and replays it instead of loading again.
        /// </summary>
        private MediaElement GetNextSignageVideoPlayer2()
        {
            if (CurrentSignageMediaPlayer == null)
            {
                return SignageMediaPlayer1;
            }
            if (CurrentSignageMediaPlayer == SignageMediaPlayer1)
            {
                return SignageMediaPlayer2;
            }
            else
            {
                return SignageMediaPlayer1;
            }
        }

        private void LoadSavedWindowPosition()
        {
            // Reads the string written by SaveWindowPosition as comma-separated left, top, width
            // and height.
            WindowPosition savedWindowPosition = WindowPosition.ParseFromString(MainWindow.GetKVStoreValue("DittoConnectWindowPosition", true), ',');

            if (savedWindowPosition != null)
            {
                Logger.V(TAG, "[UX] [DT] [DTMNWND] Loading saved window position");
                // Width and height are replaced by the current size, so a stored "100,200,800,600"
                // only moves the window to left 100 and top 200.
                savedWindowPosition.Width = this.Width;
                savedWindowPosition.Height = this.Height;
                Logger.I(TAG, "[UX] [DT] [DTMNWND] Applying saved position: " + savedWindowPosition.ToString());
                if (!savedWindowPosition.ApplyPositionToWindow(this))
                {
                    Logger.E(TAG, "[UX] [DT] [DTMNWND] Unable to apply saved position.");
                }
            }
            // The current screen, and through it the UI scaling, is updated even when nothing was
            // saved.
            UpdateCurrentScreen(this.Top, this.Left);
        }

        /// <summary>
        /// Loads upcoming signage video onto the next player without showing it. A blank id or
        /// path, or an unknown current signage type in MainWindow (checked on MainWindow's type,
        /// not the parameter), cancels. GIF and video go to FFME when the file is HEVC and the HEVC
        /// extension is missing, else to the native pair, matching the routing in
        /// RefreshSignageAsync. Being async void, it cannot be awaited by callers.
        /// </summary>
        internal async void PrecacheSignage(string id, string path, WinDTSignageContentType type)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] [PRECACHE] Precaching signage " + (String.IsNullOrWhiteSpace(id) ? "[null]" : id) + ", " + (String.IsNullOrWhiteSpace(path) ? "[null]" : path) + ", " + type.ToString().Replace("WinDTSignageContentType", ""));
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(path) || MainWindow.MainWindowInstance.DittoSignageType == WinDTSignageContentType.WinDTSignageContentTypeUnknown)
            {
                return;
            }
            Uri mediaUrl;
            switch (type)
            {
                case WinDTSignageContentType.WinDTSignageContentTypeImage:
                    Logger.W(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] [PRECACHE] Image types not yet precached");
                    break;

                case WinDTSignageContentType.WinDTSignageContentTypeGIF:
                case WinDTSignageContentType.WinDTSignageContentTypeVideo:

                    //Does not handle multiple loops or volume changes

                    mediaUrl = new Uri(path);
                    if (mediaUrl == null)
                    {
                        Logger.E(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] [PRECACHE] Couldn't make URI with path " + path);
                        return;
                    }

                    if(RFServerWrapper.RFServerWrapper.IsMediaFileHEVC(mediaUrl.LocalPath) && !HasHEVCVideoExtension)
                    {
                        await SetSignageVideoPrecache(id, mediaUrl);
                    }
                    else
                    {
                        SetSignageVideoPrecache2(id, mediaUrl);
                    }
                    break;

                case WinDTSignageContentType.WinDTSignageContentTypeWebsite:

                    Logger.W(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] [PRECACHE] Website types not yet precached");
                    break;
            }
        }

        /// <summary>
        /// Joins the set parts with " - ": organization, room and receiver names give "Org - Room -
        /// Receiver"; with no organization the header starts with " - Room", and with only a
        /// receiver name it is " - Receiver". Special characters are converted before display.
        /// </summary>
        internal void RefreshHeader()
        {
            string header = "";

            header += String.IsNullOrEmpty(OrganizationName) ? "" : OrganizationName;
            header += String.IsNullOrEmpty(RoomName) ? "" : " - ";
            header += String.IsNullOrEmpty(RoomName) ? "" : RoomName;
            if (!String.IsNullOrEmpty(ReceiverName))
            {
                header += " - " + ReceiverName;
            }

            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting the Header to: " + header);
            HeaderText.Text = SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(header);
        }

        /// <summary>
        /// Copies MainWindow's show-connection-info setting onto SignageConnectGrid and places the
        /// grid in the chosen corner, with bottom-left used for any unlisted position. The
        /// help-button state is refreshed only when the overlay's shown state actually changes.
        /// </summary>
        internal void RefreshShowConnectionInfo()
        {
            bool shouldRefreshHiddenUX = false;
            if (ShowingConnectionInfoOverlay != MainWindow.MainWindowInstance.DittoShowConnectionInfo)
            {
                shouldRefreshHiddenUX = true;
            }

            if (MainWindow.MainWindowInstance.DittoShowConnectionInfo)
            {
                ShowingConnectionInfoOverlay = true;

                SignageConnectGrid.Visibility = Visibility.Visible;

                switch (MainWindow.MainWindowInstance.DittoConnectionInfoPosition)
                {
                    case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionTopLeft:

                        SignageConnectGrid.HorizontalAlignment = HorizontalAlignment.Left;
                        SignageConnectGrid.VerticalAlignment = VerticalAlignment.Top;
                        break;

                    case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionTopRight:

                        SignageConnectGrid.HorizontalAlignment = HorizontalAlignment.Right;
                        SignageConnectGrid.VerticalAlignment = VerticalAlignment.Top;
                        break;

                    case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionBottomRight:

                        SignageConnectGrid.HorizontalAlignment = HorizontalAlignment.Right;
                        SignageConnectGrid.VerticalAlignment = VerticalAlignment.Bottom;
                        break;

                    case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionBottomLeft:
                    default:

                        SignageConnectGrid.HorizontalAlignment = HorizontalAlignment.Left;
                        SignageConnectGrid.VerticalAlignment = VerticalAlignment.Bottom;
                        break;
                }
            }
            else
            {
                ShowingConnectionInfoOverlay = false;

                SignageConnectGrid.Visibility = Visibility.Collapsed;
            }

            if (shouldRefreshHiddenUX)
            {
                RefreshGeneralHiddenUXItemState(null);
            }
        }

        /// <summary>
        /// Applies MainWindow's current signage item. IsSwappingSignageContent stays true across
        /// the await, so signage mouse moves are ignored until any video setup finishes, and the
        /// three signage grids go on the ignore list so each one's next mouse move is dropped once.
        /// Signage is hidden when a device is connected, signage is disabled or the window is
        /// windowed. Being async void, callers such as SetWindowFullscreenMode continue before an
        /// awaited open completes.
        /// </summary>
        internal async void RefreshSignageAsync()
        {
            IsSwappingSignageContent = true;
            SignageContentControlMouseMoveIgnoreList.Clear();
            SignageContentControlMouseMoveIgnoreList.Add(SignageGrid);
            SignageContentControlMouseMoveIgnoreList.Add(SignageImageGrid);
            SignageContentControlMouseMoveIgnoreList.Add(SignageVideoGrid);

            // If devices are connected to mirror, then don't show ditto signage.
            if (MainWindow.HasConnectedDevices || MainWindow.MainWindowInstance.DittoSignageEnabled == false)
            {
                Logger.I(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Disabling signage because devices connected or signage is disabled");
                ShowSignage(false);
            }
            else if (IsFullscreen)
            {
                Logger.I(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Refreshing signage");

                bool shouldRefreshHiddenUX = false;
                bool signageContentFailed = false;
                if (ShowingSignage != MainWindow.MainWindowInstance.DittoSignageEnabled)
                {
                    shouldRefreshHiddenUX = true;
                }

                if (MainWindow.MainWindowInstance.DittoSignageEnabled)
                {
                    if (MainWindow.MainWindowInstance.DittoSignageType == WinDTSignageContentType.WinDTSignageContentTypeUnknown || string.IsNullOrWhiteSpace(MainWindow.MainWindowInstance.DittoSignagePath))
                    {
                        signageContentFailed = true;
                    }
                    else
                    {
                        ShowSignage(true);

                        RefreshShowConnectionInfo();
                        
                        CurrentSignageId = MainWindow.MainWindowInstance.DittoSignageId;

                        // Stopped for every item; only SetSignageVideo starts it again, so the
                        // watchdog runs only for FFME video.
                        if (SignageCheckTimer != null)
                        {
                            SignageCheckTimer.Stop();
                        }

                        switch (MainWindow.MainWindowInstance.DittoSignageType)
                        {
                            case WinDTSignageContentType.WinDTSignageContentTypeImage:
                                if (!string.IsNullOrWhiteSpace(MainWindow.MainWindowInstance.DittoSignagePath))
                                {
                                    BitmapImage imageFromFilePath = SquirrelsWPFObjects.SquirrelsImageTools.GetImageFromFilePath(MainWindow.MainWindowInstance.DittoSignagePath, false);
                                    // A failed load skips to the next item and marks the refresh
                                    // failed, which also suppresses the help-button refresh at the
                                    // end.
                                    if (imageFromFilePath == null)
                                    {
                                        //error out
                                        Logger.E(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Could not retrieve local image: " + (string.IsNullOrWhiteSpace(MainWindow.MainWindowInstance.DittoSignagePath) ? "[null]" : MainWindow.MainWindowInstance.DittoSignagePath));
                                        MainWindow.SkipCurrentSignageContent(false);
                                        signageContentFailed = true;
                                        break;
                                    }
                                    ImageSource imageSource = imageFromFilePath;
                                    if (imageSource != null)
                                    {

                                        SignageImage.Source = imageSource;
                                    }
                                    else
                                    {
                                        //error out
                                        Logger.E(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Could not retrieve local image: " + MainWindow.MainWindowInstance.DittoSignagePath);
                                        MainWindow.SkipCurrentSignageContent(false);
                                        signageContentFailed = true;
                                        break;
                                    }

                                    // Both video player families are stopped and hidden before the
                                    // image grid is shown.
                                    ShowSignageVideoPlayer2(null);
                                    ShowSignageVideoPlayer(null);
                                    SignageImageGrid.Visibility = Visibility.Visible;
                                    SignageVideoGrid.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    Logger.E(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] No path provided for the image");
                                    MainWindow.SkipCurrentSignageContent(false);
                                    signageContentFailed = true;
                                    break;
                                }
                                break;

                            case WinDTSignageContentType.WinDTSignageContentTypeGIF:
                            case WinDTSignageContentType.WinDTSignageContentTypeVideo:

                                //Getting the logger statement seperated out to be able to log whether gif or video
                                string vidGif = "video";
                                if(MainWindow.MainWindowInstance.DittoSignageType == WinDTSignageContentType.WinDTSignageContentTypeGIF)
                                {
                                    vidGif = "gif";
                                }

                                Uri videoUri = null;
                                if (!string.IsNullOrWhiteSpace(MainWindow.MainWindowInstance.DittoSignagePath))
                                {
                                    videoUri = new Uri(MainWindow.MainWindowInstance.DittoSignagePath);
                                }

                                // A blank path leaves videoUri null, and the item is skipped.
                                if (videoUri == null)
                                {
                                    //error out
                                    Logger.E(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Neither a path nor a URL were provided for the " + vidGif);
                                    MainWindow.SkipCurrentSignageContent(false);
                                    signageContentFailed = true;
                                    break;
                                }

                                bool playSound = MainWindow.MainWindowInstance.DittoSignagePlaySound;
                                int loopCount = MainWindow.MainWindowInstance.DittoSignageLoopCount;
                                bool playUntilEnd = MainWindow.MainWindowInstance.DittoSignagePlayUntilEnd;
                                // GIFs always play muted and never finish their loops: zero loops
                                // with play-until-end off makes both MediaEnded handlers replay
                                // every time.
                                if (MainWindow.MainWindowInstance.DittoSignageType == WinDTSignageContentType.WinDTSignageContentTypeGIF)
                                {
                                    playSound = false;
                                    loopCount = 0;
                                    playUntilEnd = false;
                                }

                                // for re-initializing
                                CurrentSignageVideoUri = videoUri;
                                // HEVC files without the HEVC video extension go to the FFME
                                // players; everything else uses the native players.
                                // CurrentSignageVideoUri was set just above for
                                // SignageCheckTimer_Tick to reopen.
                                if (RFServerWrapper.RFServerWrapper.IsMediaFileHEVC(videoUri.LocalPath) && !HasHEVCVideoExtension)
                                {
                                    await SetSignageVideo(MainWindow.MainWindowInstance.DittoSignageId, videoUri, playSound, loopCount, playUntilEnd);

                                }
                                else
                                {
                                    SetSignageVideo2(MainWindow.MainWindowInstance.DittoSignageId, videoUri, playSound, loopCount, playUntilEnd);

                                }
                                break;

                            // Websites are not displayed by this window; both content grids are
                            // collapsed.
                            case WinDTSignageContentType.WinDTSignageContentTypeWebsite:

                                SignageImageGrid.Visibility = Visibility.Collapsed;
                                SignageVideoGrid.Visibility = Visibility.Collapsed;
                                break;

                            default:
                                SignageImageGrid.Visibility = Visibility.Collapsed;
                                SignageVideoGrid.Visibility = Visibility.Collapsed;
                                break;
                        }
                    }
                }
                else
                {
                    Logger.I(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Disabling signage");
                    ShowSignage(false);
                }
                // The help-button state is refreshed only when signage visibility toggled and the
                // item did not fail.
                if (shouldRefreshHiddenUX && !signageContentFailed)
                {
                    RefreshGeneralHiddenUXItemState(null);
                }
            }
            else
            {
                Logger.I(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Window is not fullscreen, disabling");
                ShowSignage(false);
            }
            IsSwappingSignageContent = false;
        }

        /// <summary>
        /// Measures the full sentence built around CustomUrl against the stack panel's current
        /// ActualWidth; if the text would be trimmed and wrap past one line, the single-line text
        /// block is swapped for the alternative viewbox. ActualWidth is zero before layout, which
        /// the delay timer in SetCustomURL leaves time for.
        /// </summary>
        internal void RefreshSignageConnectionInfoCustomUrlTextWrapping()
        {
            int lines = 0;
            bool isTrimmed = SquirrelsWPFExtendedFunctionality.GetIsTextTrimmed(SignageConnectVisitDittoTextBlock.FontFamily, SignageConnectVisitDittoTextBlock.FontStyle, SignageConnectVisitDittoTextBlockRun.FontWeight, SignageConnectVisitDittoTextBlock.FontStretch, "Visit " + CustomUrl + " on your device", SignageConnectVisitDittoTextBlock.FlowDirection, SignageConnectVisitDittoTextBlock.FontSize, SignageConnectShareYourScreenStackPanel.ActualWidth, out lines);

            if (isTrimmed && lines > 1)
            {
                SignageConnectVisitDittoTextBlock.Visibility = Visibility.Collapsed;
                SignageConnectVisitDittoAltViewbox.Visibility = Visibility.Visible;
            }
            else
            {
                SignageConnectVisitDittoTextBlock.Visibility = Visibility.Visible;
                SignageConnectVisitDittoAltViewbox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the help button when no connection details are on screen: mirroring disabled and
        /// no signage, or fullscreen signage without the connection overlay. Each call resets
        /// opacity to 0.9 and restarts the five-second fade, so ongoing mouse movement keeps it
        /// visible; in every other case the button is collapsed.
        /// </summary>
        private void RefreshGeneralHiddenUXItemState(object sender)
        {
            if ((!IsMirroringEnabled && !ShowingSignage) || (ShowingSignage && !ShowingConnectionInfoOverlay && IsFullscreen))
            {
                NoConnectionInfoHelpButton.Visibility = Visibility.Visible;

                NoConnectionInfoHelpButtonVisibilityTimer.Stop();
                NoConnectionInfoHelpButton.Opacity = 0.9;
                NoConnectionInfoHelpButtonVisibilityTimer.Start();
            }
            else
            {
                NoConnectionInfoHelpButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// While IsSwappingSignageContent is set nothing happens, not even ignore-list consumption;
        /// otherwise a listed sender has its one move dropped and removed from the list before the
        /// video-ready and visibility flags are checked. A move that passes every check shows the
        /// cursor, restarts the five-second hide timer and reevaluates the help button.
        /// </summary>
        private void RefreshSignageHiddenUXItemState(object sender)
        {
            if (IsSwappingSignageContent)
            {
                return;
            }

            if (SignageContentControlMouseMoveIgnoreList.Contains(sender))
            {
                SignageContentControlMouseMoveIgnoreList.Remove(sender);
                return;
            }

            if (IsSwappingSignageContentBecauseVideoReady)
            {
                return;
            }

            if(InProcessOfChangingSignageVideoPlayerVisibility)
            {
                return;
            }

            SignageMouseCursorVisibilityTimer.Stop();
            ShowMouseCursor(true);
            SignageMouseCursorVisibilityTimer.Start();

            RefreshGeneralHiddenUXItemState(sender);
        }

        /// <summary>
        /// The windowed background viewbox is shown only for the default image in windowed mode.
        /// </summary>
        private void RefreshWindowedBackgroundImageVisibility()
        {
            if (IsFullscreenBackgroundImageDefault && !IsFullscreen)
            {
                MirroringWindowedBackgroundViewbox.Visibility = Visibility.Visible;
            }
            else
            {
                MirroringWindowedBackgroundViewbox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Seeks the FFME player to the start and plays it through TellMediaElementToPlay, so a
        /// player that is no longer current is not restarted. Always returns true.
        /// </summary>
        private async Task<bool> ReplayCurrentSignageContent(Unosquare.FFME.MediaElement mediaElement)
        {
            await mediaElement.Seek(TimeSpan.Zero);
            await TellMediaElementToPlay(mediaElement);

            return true;
        }

        /// <summary>
        /// Rewinds the native player to zero, then sets its position to one second, and plays
        /// through TellMediaElementToPlay2, which plays only the current native player.
        /// </summary>
        private void ReplayCurrentSignageContent2(MediaElement mediaElement)
        {
            mediaElement.Position = TimeSpan.Zero;
            mediaElement.Position = new TimeSpan(0, 0, 1);
            TellMediaElementToPlay2(mediaElement);
        }

        /// <summary>
        /// Callback from the position tracker; other windows and null positions are ignored. Saves
        /// "left,top,width,height", such as "100,200,800,600", under DittoConnectWindowPosition for
        /// LoadSavedWindowPosition. A saving failure is logged, and the current screen is updated
        /// in either case.
        /// </summary>
        private void SaveWindowPosition(Window window, SquirrelsWPFObjects.WindowPosition windowPosition)
        {
            if (window != this || windowPosition == null)
            {
                return;
            }

            try
            {
                Logger.V(TAG, "[UX] [DT] [DTMNWND] Saving window position: " + windowPosition.ToString());
                string windowPositionString = windowPosition.Left.ToString() + "," + windowPosition.Top.ToString() + "," + windowPosition.Width.ToString() + "," + windowPosition.Height.ToString();
                MainWindow.SetValueInKVStore("DittoConnectWindowPosition", windowPositionString, true, false);
            }
            catch (Exception ex)
            {
                Logger.E(TAG, "[UX] [DT] [DTMNWND] ERROR: Could not save ditto connect window position.  Exception: " + ex.Message);
            }

            UpdateCurrentScreen(windowPosition.Top, windowPosition.Left);
        }

        internal void ShowError(string err)
        {
            MessageWindow.ShowDialog(err, "Error", this);
        }

        /// <summary>
        /// Shows or hides both AirPlayStateStackPanel and SignageConnectAirPlayStateViewbox, so the
        /// windowed layout and the signage overlay stay in step.
        /// </summary>
        internal void SetAirPlayEnabled(bool isEnabled)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting AirPlay enabled: " + isEnabled.ToString());
            AirPlayIsEnabled = isEnabled;

            if (isEnabled)
            {
                AirPlayStateStackPanel.Visibility = Visibility.Visible;
                SignageConnectAirPlayStateViewbox.Visibility = Visibility.Visible;
            }
            else
            {
                AirPlayStateStackPanel.Visibility = Visibility.Collapsed;
                SignageConnectAirPlayStateViewbox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The main grid and the signage connection overlay each get a new brush of the same color.
        /// </summary>
        internal void SetBackgroundColor(Color bgColor)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Background Color to: " + bgColor.ToString());

            BackgroundColor = bgColor;
            AllGrid.Background = new SolidColorBrush(BackgroundColor);
            SignageConnectGrid.Background = new SolidColorBrush(BackgroundColor);
        }

        internal void SetFullscreenBackgroundImage(ImageSource bgImage)
        {
            SetFullscreenBackgroundImage(bgImage, false);
        }

        /// <summary>
        /// A null image is replaced by the default background packaged in the executing assembly
        /// and marked default; otherwise isDefault is recorded as given. The control is set on the
        /// dispatcher at DataBind priority; a failure retries through this method while the failure
        /// count is 1 or 2 and stops at 3, and the count resets on success. Visibility of the
        /// windowed viewbox is refreshed at once, before the queued assignment runs.
        /// </summary>
        private void SetFullscreenBackgroundImage(ImageSource bgImage, bool isDefault)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] [BRANDING] Setting fullscreen background image");

            if (bgImage == null)
            {
                bgImage = BitmapFrame.Create(new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Ditto Receiver/default-bg.jpg", UriKind.RelativeOrAbsolute));

                IsFullscreenBackgroundImageDefault = true;
            }
            else
            {
                IsFullscreenBackgroundImageDefault = isDefault;
            }

            FullscreenBackgroundImageSource = bgImage;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate
            {
                try
                {
                    FullscreenBackgroundImage.Source = bgImage;
                    BackgroundImageFailureCount = 0;
                }
                catch (Exception ex)
                {
                    Logger.E(TAG, "[UX] [DT] [DTMNWND] [BRANDING] Unable to set fullscreen background image.  Exception: " + ex.Message);

                    BackgroundImageFailureCount++;

                    if (BackgroundImageFailureCount < 3)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                        {
                            Logger.I(TAG, "[UX] [DT] [DTMNWND] [BRANDING] Trying to set fullscreen background image again");
                            SetFullscreenBackgroundImage(bgImage, IsFullscreenBackgroundImageDefault);
                        }));
                    }
                    else
                    {
                        Logger.E(TAG, "[UX] [DT] [DTMNWND] [BRANDING] Failed to set fullscreen background image too many times, not trying again.");
                    }
                }
            }));

            RefreshWindowedBackgroundImageVisibility();
        }

        internal void SetBottomLeftLogoVisibility(bool isVisible)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Bottom left logo isVisible = " + isVisible.ToString());

            DittoBottomLeftLogoVisibility = isVisible;

            if (DittoBottomLeftLogoVisibility)
            {
                DittoLogoStackPanel.Visibility = Visibility.Visible;
            }
            else
            {
                DittoLogoStackPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stores the message; this method updates no control itself.
        /// </summary>
        internal void SetCustomMessage(string message)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting the custom message to  " + message);
            CustomMessage = message;
        }

        /// <summary>
        /// Blank URLs are ignored, leaving the previous URL in place. The URL goes to three text
        /// elements, and the wrap check is deferred by restarting its one-second timer.
        /// </summary>
        internal void SetCustomURL(string url)
        {
            if(string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting the custom url to  " + (string.IsNullOrWhiteSpace(url) ? "[null]" : url));
            CustomUrl = url;
            VisitDittoText.Text = CustomUrl;
            SignageConnectVisitDittoTextBlockRun.Text = CustomUrl;
            SignageConnectVisitDittoAltTextBlockRun.Text = CustomUrl;

            SignageConnectionInfoCustomUrlTextWrappingTimer.Stop();
            SignageConnectionInfoCustomUrlTextWrappingTimer.Start();
        }

        /// <summary>
        /// Shows or hides both Google Cast indicators, in the windowed layout and the signage
        /// overlay.
        /// </summary>
        internal void SetGoogleCastEnabled(bool isEnabled)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Google Cast enabled: " + isEnabled.ToString());

            GoogleCastIsEnabled = isEnabled;

            if (isEnabled)
            {
                GoogleCastStateStackPanel.Visibility = Visibility.Visible;
                SignageConnectCastStateViewbox.Visibility = Visibility.Visible;
            }
            else
            {
                GoogleCastStateStackPanel.Visibility = Visibility.Collapsed;
                SignageConnectCastStateViewbox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Null is ignored. The assignment is queued at DataBind priority; on an exception it
        /// retries with the stored LogoImageSource while fewer than three failures have occurred,
        /// then stops without further logging. The count resets on success.
        /// </summary>
        internal void SetLogoImage(ImageSource logoImage)
        {
            if (logoImage == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Logo Image");

            LogoImageSource = logoImage;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                try
                {
                    LogoBottomRightImage.Source = LogoImageSource;
                    LogoTopImage.Source = LogoImageSource;
                    LogoImageFailureCount = 0;
                }
                catch (Exception ex)
                {
                    Logger.E(TAG, "[UX] [DT] [DTMNWND] Unable to set logo image.  Exception: " + ex.Message);

                    LogoImageFailureCount++;

                    if (LogoImageFailureCount < 3)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                        {
                            Logger.I(TAG, "[UX] [DT] [DTMNWND] Trying to set logo image again");
                            this.SetLogoImage(LogoImageSource);
                        }));
                    }
                }
            }));
        }

        /// <summary>
        /// Enabling mirroring shows the mirroring grids and restarts the dim countdown; disabling
        /// shows the lobby and removes any dimmer. The help button is reevaluated either way.
        /// </summary>
        internal void SetMirroringEnabled(bool isMirroringEnabled)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Mirroring enabled: " + isMirroringEnabled.ToString());

            IsMirroringEnabled = isMirroringEnabled;

            if (IsMirroringEnabled)
            {
                LobbyBackgroundGrid.Visibility = Visibility.Collapsed;
                MirroringBackgroundsGrid.Visibility = Visibility.Visible;
                MirroringGrid.Visibility = Visibility.Visible;
                UpdateDimmerTimer();
            }
            else
            {
                LobbyBackgroundGrid.Visibility = Visibility.Visible;
                MirroringBackgroundsGrid.Visibility = Visibility.Collapsed;
                MirroringGrid.Visibility = Visibility.Collapsed;
                ShowDimmer(false);
            }

            RefreshGeneralHiddenUXItemState(null);
        }

        internal void SetOrganizationName(string orgName)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Organization Name to: " + orgName);

            OrganizationName = orgName;

            // Each of the three name setters rebuilds the whole header through RefreshHeader.
            RefreshHeader();
        }

        internal void SetReceiverName(string rName)
        {
            ReceiverName = rName;

            RefreshHeader();
        }

        /// <summary>
        /// The room code is shown in three places: the windowed text, the fullscreen text and the
        /// signage overlay.
        /// </summary>
        internal void SetRoomCode(string roomCode)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Room Code to: " + roomCode);

            _RoomCode = roomCode;
            RoomCodeText.Text = RoomCode;
            RoomCodeTextFullScreen.Text = RoomCode;
            SignageConnectRoomCodeText.Text = RoomCode;
        }

        internal void SetRoomName(string roomName)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Room Name to: " + roomName);

            RoomName = roomName;

            RefreshHeader();
        }

        /// <summary>
        /// Clamps to 0 through 100 and maps to DimmerGrid opacity: 40 gives 0.4, 150 gives 1.0 and
        /// -5 gives 0.
        /// </summary>
        internal void SetScreenDimPercent(int settingsScreenDimPercent)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting screen dim percent to: " + settingsScreenDimPercent.ToString());

            if (settingsScreenDimPercent < 0)
            {
                settingsScreenDimPercent = 0;
            }
            if (settingsScreenDimPercent > 100)
            {
                settingsScreenDimPercent = 100;
            }

            DimmerGrid.Opacity = (double)settingsScreenDimPercent / 100;
        }

        /// <summary>
        /// Treats percentageDownloaded as a 0-to-1 fraction: 1 or more forces the not-downloading
        /// state, so 0.5 shows progress and 1.0 clears it. Offline status wins over downloading.
        /// With the connection overlay on in fullscreen, progress shows in the overlay; otherwise
        /// in the minimal indicator grid, which stopping collapses only if the window is not also
        /// offline.
        /// </summary>
        internal void SetSignageIsDownloading(bool isDownloading, double percentageDownloaded)
        {
            isDownloading = percentageDownloaded < 1 ? isDownloading : false;

            SignageIsDownloading = isDownloading;

            if (SignageIsDownloading)
            {
                // More obvious way is checked first.
                if (SignageIsOffline)
                {
                    SignageIsDownloading = false;
                }
                else if (MainWindow.MainWindowInstance.DittoShowConnectionInfo && IsFullscreen)
                {
                    SignageConnectDownloadingIndicatorViewbox.Visibility = Visibility.Visible;
                    SignageConnectDownloadingIndicatorCircularProgressBar.Value = percentageDownloaded;
                }
                else
                {
                    SignageMinimalStatusIndicatorsGrid.Visibility = Visibility.Visible;
                    SignageMinimalDownloadingIndicatorViewbox.Visibility = Visibility.Visible;
                    GeneralSignageDownloadingIndicatorCircularProgressBar.Value = percentageDownloaded;
                }
            }
            else
            {
                SignageConnectDownloadingIndicatorCircularProgressBar.Value = 0;
                GeneralSignageDownloadingIndicatorCircularProgressBar.Value = 0;
                SignageConnectDownloadingIndicatorViewbox.Visibility = Visibility.Collapsed;
                SignageMinimalDownloadingIndicatorViewbox.Visibility = Visibility.Collapsed;
                if (!SignageIsOffline)
                {
                    SignageMinimalStatusIndicatorsGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Going offline clears any download indicator first, then shows the offline indicator in
        /// the overlay when connection info is enabled, whatever the fullscreen state, or in the
        /// minimal grid otherwise. Coming back online hides both offline indicators, and the shared
        /// grid unless a download is in progress.
        /// </summary>
        internal void SetSignageIsOffline(bool isOffline)
        {
            SignageIsOffline = isOffline;

            if (SignageIsOffline)
            {
                SetSignageIsDownloading(false, 0);
                if (MainWindow.MainWindowInstance.DittoShowConnectionInfo)
                {
                    SignageConnectOfflineIndicatorViewbox.Visibility = Visibility.Visible;
                }
                else
                {
                    SignageMinimalStatusIndicatorsGrid.Visibility = Visibility.Visible;
                    SignageMinimalOfflineIndicatorViewbox.Visibility = Visibility.Visible;
                }
            }
            else
            {
                SignageConnectOfflineIndicatorViewbox.Visibility = Visibility.Collapsed;
                SignageMinimalOfflineIndicatorViewbox.Visibility = Visibility.Collapsed;
                if (!SignageIsDownloading)
                {
                    SignageMinimalStatusIndicatorsGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Null clears the branding logo: its viewbox collapses and the main logo is centered; an
        /// image shows the viewbox and moves the main logo left. A failed assignment leaves the
        /// layout unchanged.
        /// </summary>
        internal void SetSignageLogoImage(ImageSource logoImage)
        {
            if (logoImage == null)
            {
                Logger.I(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Clearing signage logo image");
            }
            else
            {
                Logger.I(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Setting signage logo image");
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                try
                {
                    SignageConnectBrandingLogoImage.Source = logoImage;
                }
                catch (Exception ex)
                {
                    Logger.E(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Unable to set/clear signage logo image.  Exception: " + ex.Message);
                    return;
                }

                if (logoImage == null)
                {
                    SignageConnectBrandingLogoViewbox.Visibility = Visibility.Collapsed;
                    SignageConnectLogoViewbox.HorizontalAlignment = HorizontalAlignment.Center;
                }
                else
                {
                    SignageConnectBrandingLogoViewbox.Visibility = Visibility.Visible;
                    SignageConnectLogoViewbox.HorizontalAlignment = HorizontalAlignment.Left;
                }
            }));
        }

        /// <summary>
        /// Resets the loop counters for the new item, makes the next native player current and
        /// records the old one as previous. Volume is 1.0 or 0, with mute matching playSound. If
        /// the player already holds this URI (precached or left from an earlier round) it is
        /// replayed, which reveals it directly; otherwise Source is set and Play called, and
        /// MediaOpened later reveals it through TellMediaElementToPlay2.
        /// </summary>
        private void SetSignageVideo2(string id, Uri uri, bool playSound, int loopCount, bool playUntilEnd)
        {
            Logger.V(TAG, "[SIGNAGE] (Native) Setting signage video: " + uri.ToString() + ", " + loopCount.ToString() + ", " + playUntilEnd.ToString());
            CurrentSignageVideoPlayCount = 0;
            CurrentSignageVideoLoopCount = loopCount;
            CurrentSignageVideoPlayUntilEnd = playUntilEnd;

            var nextVideoPlayer = GetNextSignageVideoPlayer2();

            if (PreviousSignageMediaPlayer != CurrentSignageMediaPlayer)
            {
                PreviousSignageMediaPlayer = CurrentSignageMediaPlayer;
            }
            Logger.V(TAG, "[SIGNAGE] Setting current video player: " + nextVideoPlayer.Name);
            CurrentSignageMediaPlayer = nextVideoPlayer;

            if (playSound)
            {
                CurrentSignageMediaPlayer.Volume = 1.0;
                CurrentSignageMediaPlayer.IsMuted = false;
            }
            else
            {
                CurrentSignageMediaPlayer.Volume = 0;
                CurrentSignageMediaPlayer.IsMuted = true;
            }
            if (CurrentSignageMediaPlayer.Source == uri)
            {
                Logger.V(TAG, "[SIGNAGE] [PRECACHE] Video precached or still set from previously.");
                ReplayCurrentSignageContent2(CurrentSignageMediaPlayer);
            }
            else
            {
                CurrentSignageMediaPlayer.Source = uri;
                CurrentSignageMediaPlayer.Play();
            }
        }

        /// <summary>
        /// Same counter reset and player rotation as SetSignageVideo2 for the FFME pair, with
        /// volume 100 or 0. The player is reopened on uri even if precached, and MediaReady then
        /// plays and reveals it through TellMediaElementToPlay. The watchdog is created on first
        /// use and started after the open completes. Always returns true.
        /// </summary>
        private async Task<bool> SetSignageVideo(string id, Uri uri, bool playSound, int loopCount, bool playUntilEnd)
        {
            Logger.V(TAG, "[SIGNAGE] (FFMPEG) Setting signage video: " + uri.ToString() + ", " + loopCount.ToString() + ", " + playUntilEnd.ToString());
            CurrentSignageVideoPlayCount = 0;
            CurrentSignageVideoLoopCount = loopCount;
            CurrentSignageVideoPlayUntilEnd = playUntilEnd;

            var nextVideoPlayer = GetNextSignageVideoPlayer();

            if (PreviousSignageVideoPlayer != CurrentSignageVideoPlayer)
            {
                PreviousSignageVideoPlayer = CurrentSignageVideoPlayer;
            }
            Logger.V(TAG, "[SIGNAGE] Setting current video player: " + nextVideoPlayer.Name);
            CurrentSignageVideoPlayer = nextVideoPlayer;

            if (playSound)
            {
                CurrentSignageVideoPlayer.Volume = 100;
                CurrentSignageVideoPlayer.IsMuted = false;
            }
            else
            {
                CurrentSignageVideoPlayer.Volume = 0;
                CurrentSignageVideoPlayer.IsMuted = true;
            }
            await CurrentSignageVideoPlayer.Open(uri);

            if (SignageCheckTimer == null)
            {
                SignageCheckTimer = new DispatcherTimer();
                SignageCheckTimer.Interval = TimeSpan.FromSeconds(1);
                SignageCheckTimer.Tick += SignageCheckTimer_Tick;
            }
            SignageCheckTimer.Start();

            return true;
        }

        /// <summary>
        /// Opens uri on the player that is not current, without revealing it; the MediaReady that
        /// follows does not play it, since it is not current. Returns false only for a null uri.
        /// </summary>
        private async Task<bool> SetSignageVideoPrecache(string id, Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            var nextVideoPlayer = GetNextSignageVideoPlayer();
            if (nextVideoPlayer != null)
            {
                Logger.V(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] (FFMPEG) Precaching " + uri.ToString() + " on " + nextVideoPlayer.Name);
                await nextVideoPlayer.Open(uri);

                Logger.V(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Done setting " + uri.ToString() + " to precache on " + nextVideoPlayer.Name);
            }

            return true;
        }

        /// <summary>
        /// Only assigns Source on the non-current native player; no Play call is made here.
        /// </summary>
        private void SetSignageVideoPrecache2(string id, Uri uri)
        {
            if (uri == null)
            {
                return;
            }

            var nextVideoPlayer = GetNextSignageVideoPlayer2();
            if (nextVideoPlayer != null)
            {
                Logger.V(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] (Native) Precaching " + uri.ToString() + " on " + nextVideoPlayer.Name);
                nextVideoPlayer.Source = uri;
                Logger.V(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Done setting " + uri.ToString() + " to precache on " + nextVideoPlayer.Name);

            }

            return;
        }

        /// <summary>
        /// Replaces the TextColor and TextColorBrush window resources; elements that look these
        /// keys up dynamically pick up the new color.
        /// </summary>
        internal void SetTextColor(Color txtColor)
        {
            Logger.I(TAG, "[UX] [DT] [DTMNWND] Setting Text Color to: " + txtColor.ToString());
            TextColor = txtColor;
            Resources["TextColor"] = TextColor;
            Resources["TextColorBrush"] = new SolidColorBrush(TextColor);
        }

        /// <summary>
        /// Returns true only when the state actually changes. A fullscreen request before the
        /// window is loaded is deferred and returns false. Fullscreen removes the border, maximizes
        /// under the state-change guard, switches to the fullscreen room-code layout and refreshes
        /// signage; windowed restores a bordered, minimizable window and removes the dimmer and
        /// signage. Both paths then rescale the UI, restart the dim countdown, reevaluate the help
        /// button and inform MainWindow.
        /// </summary>
        internal bool SetWindowFullscreenMode(bool setFullscreen)
        {
            Logger.V(TAG, "[UX] [DT] [DTMNWND] Setting fullscreen: " + setFullscreen.ToString() + " ReflectorSettings.DisplayFullScreen: " + ReflectorSettings.DisplayFullscreen.ToString());

            if (IsFullscreen == setFullscreen)
            {
                Logger.V(TAG, "[UX] [DT] [DTMNWND] Already in that fullscreen state");
                return false;
            }

            if (setFullscreen)
            {
                if (!IsLoaded)
                {
                    Logger.V(TAG, "[UX] [DT] [DTMNWND] Not yet loaded, waiting to go fullscreen");
                    IsWaitingTilLoadedToSetFullscreen = true;
                    return false;
                }
            }
            else
            {
                IsWaitingTilLoadedToSetFullscreen = false;
            }

            // Set before any UI change, because RefreshSignageAsync, ShowSignage and ShowDimmer
            // all read IsFullscreen and refuse to show content while it is false.
            _IsFullscreen = setFullscreen;
            if (setFullscreen)
            {
                ResizeMode = ResizeMode.NoResize;

                WindowStyle = WindowStyle.None;

                InProcessOfChangingWindowState = true;
                WindowState = WindowState.Maximized;
                InProcessOfChangingWindowState = false;
                LogoTopViewbox.Visibility = Visibility.Collapsed;
                LogoBottomRightViewbox.Visibility = Visibility.Visible;
                DateTimeText.Visibility = Visibility.Visible;
                FullscreenButton.Visibility = Visibility.Collapsed;
                ExitFullscreenButton.Visibility = Visibility.Visible;
                MirroringFullscreenBackgroundViewbox.Visibility = Visibility.Visible;

                RoomCodeGrid.HorizontalAlignment = HorizontalAlignment.Left;
                RoomCodeBackgroundRectangleRight.Visibility = Visibility.Collapsed;
                RoomCodeText.Visibility = Visibility.Collapsed;
                RoomCodeFullScreenViewBox.Visibility = Visibility.Visible;

                RefreshSignageAsync();
            }
            else
            {
                ResizeMode = ResizeMode.CanMinimize;

                WindowStyle = WindowStyle.SingleBorderWindow;

                InProcessOfChangingWindowState = true;
                WindowState = WindowState.Normal;
                InProcessOfChangingWindowState = false;

                LogoTopViewbox.Visibility = Visibility.Visible;
                LogoBottomRightViewbox.Visibility = Visibility.Collapsed;
                DateTimeText.Visibility = Visibility.Collapsed;
                FullscreenButton.Visibility = Visibility.Visible;
                ExitFullscreenButton.Visibility = Visibility.Collapsed;
                MirroringFullscreenBackgroundViewbox.Visibility = Visibility.Collapsed;

                RoomCodeGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                RoomCodeBackgroundRectangleRight.Visibility = Visibility.Visible;
                RoomCodeText.Visibility = Visibility.Visible;
                RoomCodeFullScreenViewBox.Visibility = Visibility.Collapsed;

                ShowDimmer(false);
                ShowSignage(false);
            }
            RefreshWindowedBackgroundImageVisibility();
            UpdateUIScaling(setFullscreen);
            UpdateDimmerTimer();
            RefreshGeneralHiddenUXItemState(null);

            MainWindow.MainWindowInstance.SetFullScreen(setFullscreen);

            return true;
        }

        /// <summary>
        /// Always stops the dim countdown. Showing is refused when windowed; hiding always proceeds
        /// and resets the ignore-first-move flag. A call with the current state only logs and
        /// applies the same state again.
        /// </summary>
        internal void ShowDimmer(bool show)
        {
            DimmerTimer.Stop();

            if (!IsFullscreen && show)
            {
                return;
            }

            Logger.I(TAG, "[UX] [DTMNWND] [DIM] Showing dimmer " + show);

            if (IsDimmed == show)
            {
                Logger.I(TAG, "[UX] [DTMNWND] [DIM] Already in that dimmed state");
            }
            IsDimmed = show;

            if (show)
            {
                DimmerGrid.Visibility = Visibility.Visible;
            }
            else
            {
                DimmerGrid.Visibility = Visibility.Collapsed;
                HasIgnoredInitialDimmingMouseMovement = false;
            }
        }

        /// <summary>
        /// A null Cursor falls back to the inherited cursor; Cursors.None hides it over this
        /// window.
        /// </summary>
        private void ShowMouseCursor(bool show)
        {
            if (show)
            {
                Cursor = null;
            }
            else
            {
                Cursor = Cursors.None;
            }
        }

        /// <summary>
        /// No-op if already in the requested state, and showing is refused when windowed. Showing
        /// hides the cursor until mouse movement; hiding stops the cursor timer, shows the cursor,
        /// collapses every signage grid and stops and hides both player families.
        /// </summary>
        internal void ShowSignage(bool show)
        {
            if (ShowingSignage == show)
            {
                return;
            }

            Logger.I(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] Showing signage " + show);

            if (!IsFullscreen && show)
            {
                Logger.E(TAG, "[UX] [DT] [DTMNWND] [SIGNAGE] ERROR: Not fullscreen, not showing signage.");
                return;
            }

            _ShowingSignage = show;

            if (show)
            {
                ShowMouseCursor(false);

                SignageGrid.Visibility = Visibility.Visible;
            }
            else
            {
                SignageMouseCursorVisibilityTimer.Stop();
                ShowMouseCursor(true);

                ShowingConnectionInfoOverlay = false;
                SignageGrid.Visibility = Visibility.Collapsed;
                SignageImageGrid.Visibility = Visibility.Collapsed;
                SignageVideoGrid.Visibility = Visibility.Collapsed;
                SignageConnectGrid.Visibility = Visibility.Collapsed;

                ShowSignageVideoPlayer2(null);
                ShowSignageVideoPlayer(null);
            }
        }

        /// <summary>
        /// With null, stops and closes both native players, hides all four players and stops the
        /// watchdog. Otherwise stops the other native player, shows the given one (anything but
        /// SignageMediaPlayer1 counts as player 2) and hides the FFME pair without stopping it.
        /// Both guard flags wrap the work, so end and mouse-move handlers raised meanwhile ignore
        /// it.
        /// </summary>
        private void ShowSignageVideoPlayer2(MediaElement mediaElement)
        {
            InProcessOfChangingSignageVideoPlayerVisibility = true;
            if (mediaElement == null)
            {
                InProcessOfStoppingMedia = true;
                StopAndCloseVideoPlayer2(SignageMediaPlayer1);
                StopAndCloseVideoPlayer2(SignageMediaPlayer2);
                InProcessOfStoppingMedia = false;
                SignageMediaPlayer1.Visibility = Visibility.Collapsed;
                SignageMediaPlayer2.Visibility = Visibility.Collapsed;
                SignageVideoPlayer1.Visibility = Visibility.Collapsed;
                SignageVideoPlayer2.Visibility = Visibility.Collapsed;
                if (SignageCheckTimer != null)
                {
                    SignageCheckTimer.Stop();
                }
            }
            else
            {
                if (mediaElement == SignageMediaPlayer1)
                {
                    InProcessOfStoppingMedia = true;
                    StopAndCloseVideoPlayer2(SignageMediaPlayer2);
                    InProcessOfStoppingMedia = false;
                    SignageMediaPlayer1.Visibility = Visibility.Visible;
                    SignageMediaPlayer2.Visibility = Visibility.Collapsed;
                }
                else
                {
                    InProcessOfStoppingMedia = true;
                    StopAndCloseVideoPlayer2(SignageMediaPlayer1);
                    InProcessOfStoppingMedia = false;
                    SignageMediaPlayer1.Visibility = Visibility.Collapsed;
                    SignageMediaPlayer2.Visibility = Visibility.Visible;
                }
                SignageVideoPlayer1.Visibility = Visibility.Collapsed;
                SignageVideoPlayer2.Visibility = Visibility.Collapsed;
            }
            InProcessOfChangingSignageVideoPlayerVisibility = false;
        }

        /// <summary>
        /// FFME counterpart of ShowSignageVideoPlayer2: with null both FFME players are stopped and
        /// closed and all four hidden; otherwise the other FFME player is stopped and the native
        /// pair hidden without being stopped. Anything but SignageVideoPlayer1 counts as player 2.
        /// </summary>
        private void ShowSignageVideoPlayer(Unosquare.FFME.MediaElement mediaElement)
        {
            InProcessOfChangingSignageVideoPlayerVisibility = true;
            if (mediaElement == null)
            {
                InProcessOfStoppingMedia = true;
                StopAndCloseVideoPlayer(SignageVideoPlayer1);
                StopAndCloseVideoPlayer(SignageVideoPlayer2);
                InProcessOfStoppingMedia = false;
                SignageVideoPlayer1.Visibility = Visibility.Collapsed;
                SignageVideoPlayer2.Visibility = Visibility.Collapsed;
                SignageMediaPlayer1.Visibility = Visibility.Collapsed;
                SignageMediaPlayer2.Visibility = Visibility.Collapsed;
                if (SignageCheckTimer != null)
                {
                    SignageCheckTimer.Stop();
                }
            }
            else
            {
                if (mediaElement == SignageVideoPlayer1)
                {
                    InProcessOfStoppingMedia = true;
                    StopAndCloseVideoPlayer(SignageVideoPlayer2);
                    InProcessOfStoppingMedia = false;
                    SignageVideoPlayer1.Visibility = Visibility.Visible;
                    SignageVideoPlayer2.Visibility = Visibility.Collapsed;
                }
                else
                {
                    InProcessOfStoppingMedia = true;
                    StopAndCloseVideoPlayer(SignageVideoPlayer1);
                    InProcessOfStoppingMedia = false;
                    SignageVideoPlayer1.Visibility = Visibility.Collapsed;
                    SignageVideoPlayer2.Visibility = Visibility.Visible;
                }
                SignageMediaPlayer1.Visibility = Visibility.Collapsed;
                SignageMediaPlayer2.Visibility = Visibility.Collapsed;
            }
            InProcessOfChangingSignageVideoPlayerVisibility = false;
        }

        /// <summary>
        /// Null is ignored; otherwise Stop and then Close are called unconditionally.
        /// </summary>
        private void StopAndCloseVideoPlayer2(MediaElement signageVideoPlayer)
        {
            if (signageVideoPlayer == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [SIGNAGE] Stopping and/or closing video player: " + signageVideoPlayer.Name.Replace("SignageMediaPlayer", ""));

            Logger.D(TAG, "[UX] [SIGNAGE] Stopping video player: " + signageVideoPlayer.Name.Replace("SignageMediaPlayer", ""));
            signageVideoPlayer.Stop();

            Logger.D(TAG, "[UX] [SIGNAGE] Closing video player: " + signageVideoPlayer.Name.Replace("SignageMediaPlayer", ""));
            signageVideoPlayer.Close();
        }

        /// <summary>
        /// Skips calls the player's state makes redundant: in the Close state nothing is called, in
        /// the Stop state only Close, in any other state Stop then Close. MediaState is read again
        /// right before each call.
        /// </summary>
        private void StopAndCloseVideoPlayer(Unosquare.FFME.MediaElement signageVideoPlayer)
        {
            if (signageVideoPlayer == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [SIGNAGE] Stopping and/or closing video player: " + signageVideoPlayer.Name.Replace("SignageVideoPlayer", ""));
            bool shouldStop = true;
            bool shouldClose = true;

            switch (signageVideoPlayer.MediaState)
            {
                case Unosquare.FFME.Common.MediaPlaybackState.Close:
                    shouldStop = false;
                    shouldClose = false;
                    break;
                case Unosquare.FFME.Common.MediaPlaybackState.Stop:
                    shouldStop = false;
                    break;
                default:
                    break;
            }

            if (!shouldStop && !shouldClose)
            {
                Logger.W(TAG, "[UX] [SIGNAGE] Video player already stopped and closed.");
            }

            if (shouldStop && signageVideoPlayer.MediaState != Unosquare.FFME.Common.MediaPlaybackState.Stop)
            {
                Logger.D(TAG, "[UX] [SIGNAGE] Stopping video player: " + signageVideoPlayer.Name.Replace("SignageVideoPlayer", ""));
                signageVideoPlayer.Stop();
            }

            if (shouldClose && signageVideoPlayer.MediaState != Unosquare.FFME.Common.MediaPlaybackState.Close)
            {
                Logger.D(TAG, "[UX] [SIGNAGE] Closing video player: " + signageVideoPlayer.Name.Replace("SignageVideoPlayer", ""));
                signageVideoPlayer.Close();
            }
        }

        /// <summary>
        /// Plays and reveals the element only if it is the current FFME player or no player is
        /// current. Any other element, such as a precached one, is not played; instead the current
        /// player is resumed if it is paused or not playing, and false is returned. Play starts
        /// before the visibility swap and is awaited after it, and the video-ready flag wraps the
        /// grid changes so mouse moves raised meanwhile do not reveal the cursor.
        /// </summary>
        private async Task<bool> TellMediaElementToPlay(Unosquare.FFME.MediaElement mediaElement)
        {
            if (mediaElement == null)
            {
                return false;
            }

            if (mediaElement != CurrentSignageVideoPlayer && CurrentSignageVideoPlayer != null)
            {
                Logger.E(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Media element is not current signage video player.  Not playing");

                Logger.E(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Current signage video player.  isPaused: " + CurrentSignageVideoPlayer.IsPaused.ToString() + " isPlaying: " + CurrentSignageVideoPlayer.IsPlaying.ToString());
                if (CurrentSignageVideoPlayer.IsPlaying == false || CurrentSignageVideoPlayer.IsPaused == true)
                {
                    Logger.E(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Current signage video player isn't playing, attempting to restart the process.");
                    await CurrentSignageVideoPlayer.Play();
                }

                return false;
            }
            else
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Playing media on " + mediaElement.Name);
                var t = mediaElement.Play();
                ShowSignageVideoPlayer(mediaElement);
                IsSwappingSignageContentBecauseVideoReady = true;
                SignageImageGrid.Visibility = Visibility.Collapsed;
                SignageVideoGrid.Visibility = Visibility.Visible;
                IsSwappingSignageContentBecauseVideoReady = false;
                await t;
            }
            return true;
        }

        /// <summary>
        /// Native counterpart of TellMediaElementToPlay; for a non-current element the current
        /// native player is told to play, without checking its state.
        /// </summary>
        private void TellMediaElementToPlay2(MediaElement mediaElement)
        {
            if (mediaElement == null)
            {
                return;
            }

            if (mediaElement != CurrentSignageMediaPlayer && CurrentSignageMediaPlayer != null)
            {
                Logger.E(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Media element is not current signage video player.  Not playing");
                CurrentSignageMediaPlayer.Play();
                return;
            }
            else
            {
                Logger.D(TAG, "[SIGNAGE] [MEDIA] [PRECACHE] Playing media on " + mediaElement.Name);
                mediaElement.Play();
                ShowSignageVideoPlayer2(mediaElement);
                IsSwappingSignageContentBecauseVideoReady = true;
                SignageImageGrid.Visibility = Visibility.Collapsed;
                SignageVideoGrid.Visibility = Visibility.Visible;
                IsSwappingSignageContentBecauseVideoReady = false;
            }
        }

        /// <summary>
        /// Finds the screen containing the point (left, top) in WPF units. A temporary HwndSource
        /// placed one pixel inside each screen's corner supplies the device-to-WPF transform,
        /// applied to the screen's origin and to its width and height; the point must fall in the
        /// half-open range from origin to origin plus size. With a transform dividing by 1.5, a
        /// 2880-wide screen at X 1920 maps to origin 1280 and width 1920, so left 1500 matches.
        /// </summary>
        private void UpdateCurrentScreen(double top, double left)
        {
            Logger.V(TAG, "[UX] [DT] [DTMNWND] Updating current screen: " + top.ToString() + ", " + left.ToString());
            var screens = Screen.AllScreens.ToList();
            foreach (Screen screen in screens)
            {
                var boundsArea = screen.Bounds;

                var parms = new HwndSourceParameters();
                parms.SetPosition(boundsArea.X + 1, boundsArea.Y + 1);

                var source = new HwndSource(parms);

                var positionTopLeft = new System.Windows.Point(0, 0);
                var positionBottomRight = new System.Windows.Point(0, 0);

                positionTopLeft = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(boundsArea.X, boundsArea.Y));
                positionBottomRight = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(boundsArea.Width, boundsArea.Height));
                source.Dispose();
                
                if((left >= positionTopLeft.X && left < positionTopLeft.X + positionBottomRight.X) && (top >= positionTopLeft.Y && top < positionTopLeft.Y + positionBottomRight.Y))
                {
                    _CurrentScreen = screen;
                    break;
                }
            }

            // If no screen matched, _CurrentScreen keeps its earlier value and scaling still runs
            // whenever one was set before.
            if (_CurrentScreen != null)
            {
                UpdateUIScaling(IsFullscreen);
            }
            else
            {
                Logger.E(TAG, "[UX] [DT] [DTMNWND] ERROR: Could not determine current screen");
            }
        }

        /// <summary>
        /// Full month name, two-digit day, four-digit year, two spaces, then 12-hour time with an
        /// AM or PM designator.
        /// </summary>
        private void UpdateDateTime()
        {
            DateTimeText.Text = DateTime.Now.ToString("MMMM dd, yyyy  h:mm tt");
        }

        /// <summary>
        /// Restarts the countdown from zero only in fullscreen, with mirroring enabled and no
        /// connected device; in every other case the timer stays stopped.
        /// </summary>
        internal void UpdateDimmerTimer()
        {
            DimmerTimer.Stop();

            if (!IsFullscreen || MainWindow.HasConnectedDevices || !IsMirroringEnabled)
            {
                return;
            }
            else
            {
                DimmerTimer.Start();
            }
        }

        /// <summary>
        /// Multiplies each stored base value by the screen factor from GetScreenSizingScaleFactor
        /// and, in fullscreen, by 1.5, writing results back into the window resources. A base font
        /// size of 14 on a screen with factor 1 becomes 21 in fullscreen and stays 14 windowed. The
        /// window itself is resized only when windowed.
        /// </summary>
        private void UpdateUIScaling(bool isFullScreen)
        {
            Logger.V(TAG, "[UX] [DT] [DTMNWND] Updating UI scaling: " + isFullScreen.ToString());
            double screenWidth = 1920;
            double screenHeight = 1080;

            double widthUIScalingFactor = 1;
            widthUIScalingFactor = SquirrelsWPFObjects.SquirrelsWindowsEnvironment.GetScreenSizingScaleFactor(CurrentScreen, out screenWidth, out screenHeight);

            double fullscreenSizingFactor = 1;
            if (isFullScreen)
            {
                fullscreenSizingFactor = 1.5;
            }

            Logger.V(TAG, "[UX] [DT] [DTMNWND] Scaling factors: " + widthUIScalingFactor.ToString() + ", " + fullscreenSizingFactor.ToString());

            if (!isFullScreen)
            {
                Height = WindowHeight * widthUIScalingFactor;
                Width = WindowWidth * widthUIScalingFactor;
            }

            Resources["BodyTextFontSize"] = BodyTextFontSize * widthUIScalingFactor * fullscreenSizingFactor;
            Resources["BottomLeftDittoLogoViewboxHeight"] = BottomLeftDittoLogoViewboxHeight * widthUIScalingFactor * fullscreenSizingFactor;
            Resources["FeatureStateViewboxHeight"] = FeatureStateViewboxHeight * widthUIScalingFactor * fullscreenSizingFactor;
            Resources["IconButtonViewboxHeight"] = IconButtonViewboxHeight * widthUIScalingFactor * fullscreenSizingFactor;
            Resources["LogoViewboxHeight"] = LogoViewboxHeight * widthUIScalingFactor * fullscreenSizingFactor;

            Resources["RoomCodeHeaderTextFontSize"] = RoomCodeHeaderTextFontSize * widthUIScalingFactor * fullscreenSizingFactor;
            Resources["RoomCodeTextFontSize"] = RoomCodeTextFontSize * widthUIScalingFactor * fullscreenSizingFactor;
            Resources["TitleTextFontSize"] = TitleTextFontSize * widthUIScalingFactor * fullscreenSizingFactor;
            Thickness scaledMirroringGridMargin = SquirrelsWPFExtendedFunctionality.ScaleThickness(MirroringGridMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["MirroringGridMargin"] = scaledMirroringGridMargin;

            Resources["ConnectMessageTextMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(ConnectMessageTextMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["DateTimeTextMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(DateTimeTextMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["FeatureStateTextMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(FeatureStateTextMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["LogoTopViewboxMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(LogoTopViewboxMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["NeedHelpButtonMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(NeedHelpButtonMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["NeedHelpTextMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(NeedHelpTextMargin, widthUIScalingFactor * fullscreenSizingFactor);

            Resources["RoomCodeTextMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(RoomCodeTextMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["RoomCodeViewBoxMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(RoomCodeViewBoxMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["SettingsButtonMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(SettingsButtonMargin, widthUIScalingFactor * fullscreenSizingFactor);
            Resources["ShareYourScreenStackPanelMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(ShareYourScreenStackPanelMargin, widthUIScalingFactor * fullscreenSizingFactor);

            Thickness scaledRoomCodeStackPanelMargin = SquirrelsWPFExtendedFunctionality.ScaleThickness(RoomCodeStackPanelMargin, widthUIScalingFactor * fullscreenSizingFactor);
            // The room-code margin is widened on the right by the scaled mirroring margin plus the
            // current width of MirroringGridColumn0, so the result depends on layout having run.
            scaledRoomCodeStackPanelMargin.Right += scaledMirroringGridMargin.Left + MirroringGridColumn0.ActualWidth;
            Resources["RoomCodeStackPanelMargin"] = scaledRoomCodeStackPanelMargin;

            // Scaled by the screen factor only, without the fullscreen 1.5.
            Resources["RoomCodeFullScreenMaxHeight"] = RoomCodeFullScreenMaxHeight * widthUIScalingFactor;

            // In fullscreen these two margins get an extra factor of 3, for 4.5 times the base at
            // screen factor 1.
            if (isFullScreen)
            {
                Resources["FeatureStateStackPanelMargin"] = SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.ScaleThickness(FeatureStateStackPanelMargin, widthUIScalingFactor * fullscreenSizingFactor * 3);
                Resources["BottomLeftDittoLogoMargin"] = SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.ScaleThickness(BottomLeftDittoLogoMargin, widthUIScalingFactor * fullscreenSizingFactor * 3);
            }
            else
            {
                Resources["FeatureStateStackPanelMargin"] = SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.ScaleThickness(FeatureStateStackPanelMargin, widthUIScalingFactor * fullscreenSizingFactor);
                Resources["BottomLeftDittoLogoMargin"] = SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.ScaleThickness(BottomLeftDittoLogoMargin, widthUIScalingFactor * fullscreenSizingFactor);
            }
            // The signage video grid takes the screen size returned through the out parameters,
            // which replace the 1920 by 1080 starting values, and UpdateLayout applies all new
            // sizes at once.
            SignageVideoViewboxGrid.Height = screenHeight;
            SignageVideoViewboxGrid.Width = screenWidth;
            UpdateLayout();
        }
        #endregion
    }
}
