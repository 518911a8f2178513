/*
 * This is the code-behind of the app's main window. It starts hidden and runs startup in a fixed
 * order inside its constructor: it sets up the native server wrapper, loads settings, logs the
 * environment, gates on the OS version, resolves a license key, checks for updates, prepares
 * devices, timers and the context menu, and then finishes startup unless a trial window is
 * waiting. The rest of the file is event handlers. Buttons and menu items carry a connection id,
 * an audio device or a device/frame pair in their Tag, and each handler unpacks it and passes it
 * to a worker method such as CloseConnection, SetDeviceVisibility or ShowFrame. Static members
 * such as MainWindowInstance, ServerWrapper and the device dictionaries are shared with other
 * classes. Handlers for child windows closing reset the matching instance field to null, so the
 * next request opens a fresh window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using Reflector;
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFObjects;
using SquirrelsWPFControls;

namespace Reflector
{
    public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
    {
        /// <summary>
        /// Log tag passed as the first argument to every Logger call in this class.
        /// </summary>
        private const string TAG = "MainWindow";

        private const string MiracastPlayToReceiverKey = @"SOFTWARE\Microsoft\PlayToReceiver";
        private const string MiracastPlayToReceiverAutoEnabledValue = "AutoEnabled";

        /// <summary>
        /// Both this command's handler and FullScreenButton toggle full screen the same way, by
        /// calling SetFullScreen(!IsFullScreen).
        /// </summary>
        public static RoutedCommand FullScreenCommand = new RoutedCommand();
        public static RoutedCommand ShowHideCommand = new RoutedCommand();

        private delegate void UpdateDeviceWindowLayoutAsyncDelegate(bool forceArrange);



        private const double CONTEXTMENUTASKBARSPACING = 10;
        private const int DEVICERECONNECTGRACEPERIOD = 5000;
        private const int REFRESHRENDERERSMAXATTEMPTS = 3;



        /// <summary>
        /// Created empty in the constructor just before UpdateAudioInputDevices fills it, so it
        /// stays null if construction returns early.
        /// </summary>
        internal static Dictionary<string, RFWinAudioInputDevice> AudioInputDevices;

        internal static DeviceWindow DeviceWindowThatStoppedRecording;

        internal static bool IsRecording;
        internal static bool IsUpdatingLayout;
        internal static bool IsVoiceOverOn;
        internal static bool IsWebcamOn;

        internal static RFWinAudioInputDevice SelectedAudioInputDevice;
        internal static RFWinWebcamDevice SelectedWebcamDevice;

        internal static bool UpdateDeviceWindowLayoutForceArrange;

        private static bool _IsReflectorClosing;

        internal bool AreAlertsEnabled;
        internal static bool IsAlertShowing;

        internal WinDTReceiverConnectionInfoPosition DittoConnectionInfoPosition;
        internal string DittoCustomURL;
        private System.Windows.Media.ImageSource DittoBackgroundImage;
        private System.Windows.Media.ImageSource DittoLogoImage;
        internal WinDTReceiverOnscreenCodePosition DittoOnscreenCodePosition;
        internal bool DittoShowConnectionInfo;

        internal bool DittoSignageEnabled;
        internal string DittoSignageId;
        internal int DittoSignageLoopCount;
        internal string DittoSignagePath;
        internal bool DittoSignagePlaySound;
        internal bool DittoSignagePlayUntilEnd;
        internal WinDTSignageContentType DittoSignageType;

        private DittoMainWindow DittoMainWindowInstance;
        private DittoMiniRoomCodeWindow DittoMiniRoomCodeWindowInstance;
        private DittoOnscreenCodeWindow DittoOnscreenCodeWindowInstance;
        private DittoPairingWindow DittoPairingWindowInstance;
        private bool IsInDittoSettingsTransaction;

        internal bool IsFullScreen;
        internal bool IsFullScreenOpen;
        internal bool IsWaitingForContinueTrial;
        internal bool IsWindowShowing;

        /// <summary>
        /// Assigned in the constructor after InitializeComponent, so it is still null if
        /// App.AllowToOpen was false or an exception occurred before that point.
        /// </summary>
        internal static MainWindow MainWindowInstance;

        internal static Dictionary<string, RFNetworkInterface> NetworkInterfaces;

        internal double MaxScreenBottom;
        internal double MaxScreenLeft;
        internal double MaxScreenRight;
        internal double MaxScreenTop;

        internal int NumberOfDisplays;

        internal Device PreviouslySelectedDevice;

        internal static double PrimaryScreenTaskbarSize;
        internal static SquirrelsWindowsEnvironment.TaskbarPosition PrimaryScreenTaskbarPosition;
        internal static Rectangle PrimaryScreenWorkingArea;

        private bool hasHEVCVideoExtension;

        private bool IsFirstSettingsChanged = true;
        private object IsReflectorClosingLock = new object();

        private bool AbortShowWindow;

        private AboutWindow AboutWindowInstance;

        private bool AbsorbMicrophoneButtonClick;

        private bool AbsorbWebcamButtonClick;

        private AdWindow AdWindowInstance;

        private bool AllowToClose;

        private Dictionary<string, OperationalStatus> BroadcastNetworkInterfaceStates;

        /// <summary>
        /// Holds the dispatcher of the thread that built this window, so static members can reach
        /// the UI thread.
        /// </summary>
        private static Dispatcher UiThreadDispatcher;

        private DispatcherTimer CheckDisplaySizesTimer;

        private DispatcherTimer CheckPassedCommandLineArgsTimer;

        private Dictionary<string, string> CmdlnArgs;

        private static DispatcherTimer CloseHangTimer;

        /// <summary>
        /// Keyed by connection id, the same int that the device list buttons store in their Tag and
        /// that the click handlers look up here.
        /// </summary>
        private Dictionary<int, Device> ConnectedDevices;

        private DispatcherTimer DebugTimer;

        private bool InProcessOfFirstTimePairing;

        private bool InProcessOfManuallySettingValue;

        private bool IsCapturingScreen;

        private bool IsCurrentlyRefreshingConnectedDevicesList;

        private ContextMenu MainContextMenu;

        private ReflectorOnscreenCodeWindow OnscreenCodeWindowInstance;

        private Window ParentWindow;

        private string QuickConnectCode;

        private QuickConnectWindow QuickConnectWindowInstance;

        private int RefreshRenderersCount;

        private DispatcherTimer RefreshRenderersTimer;

        private DispatcherTimer RestartBroadcastTimer;

        private SquirrelsMouse.ResizeDirection ResizeLastDirection;

        private Thread ServerThread;

        private DispatcherTimer UpdateRenderersTimer;

        private bool UserSessionChangedHandlerRegistered;




        private RemotePairingWindow RemotePairingWindowInstance;

        private RecordingProgressWindow RecordingProgressWindowInstance;

        private TrialWindow TrialWindowInstance;

        private Dictionary<int, Device> ConnectedDevicesWaitingOnPrompt;

        private Dictionary<string, DateTime> DeviceLastConnectedTimes;

        private DevicePromptWindow DevicePromptWindowInstance;

        private Dictionary<string[], Device.PromptResults> DevicesPromptedAndApproved;

        private MessageWindow ImportSettingsMessageWindow;

        internal static DispatcherTimer UpdateDeviceWindowLayoutTimer;

        private PreferencesWindow PreferencesWindowInstance;

        /// <summary>
        /// Created and configured in the constructor; every handler below that calls it depends on
        /// construction having got that far.
        /// </summary>
        internal static RFServerWrapper.RFServerWrapper ServerWrapper;

        internal static Dictionary<string, RFWinWebcamDevice> WebcamDevices;

        /// <summary>
        /// The steps run in a fixed order: the wrapper must exist before the license check uses it,
        /// and settings must be loaded before they are logged or read by later steps.
        /// </summary>
        public MainWindow()
        {
            // When a second open is not allowed, the window closes itself and shuts down the
            // application, and any exception is swallowed. Returning before InitializeComponent
            // leaves every field and static unset.
            if (!App.AllowToOpen) {
                try {
                    Close();
                    Application.Current.Shutdown();
                }
                catch { }
                return;
            }

            InitializeComponent();

            Icon = App.GetIcon();

            // The window and its menu are hidden immediately, so nothing is visible until later
            // code shows it.
            Hide();
            HideMenu();

            // Handle window events

            Loaded += MainWindow_Loaded;
            // Loaded is where the session change handler gets registered, because that needs the
            // window to exist on screen-side first.
            Activated += MainWindow_Activated;

            // Set static members

            MainWindowInstance = this;
            UiThreadDispatcher = Dispatcher;

            // Parse any command-line parameters

            CmdlnArgs = SquirrelsWindowsEnvironment.ParseCommandlineArguments(Environment.GetCommandLineArgs(), "?");

            // Get renderer setting

            App.UseClassicRenderer = ReflectorRegistrySettings.UseClassicRenderer;

            // Now init the native wrapper

            ServerWrapper = new RFServerWrapper.RFServerWrapper();
            // The callback is attached before Setup and RegisterInstance. This class implements
            // IRFServerWrapperCallback, so native events come back to this window.
            ServerWrapper.SetNativeCallback(this);
            ServerWrapper.Setup(ReflectorRegistrySettings.UseRoamingFolder, App.UseClassicRenderer, ReflectorConfigSettings.EnableStatsLogging, ReflectorConfigSettings.UseQAEndpoints);
            ServerWrapper.RegisterInstance();

            // Load settings

            if (!SquirrelsSettings.SettingsLoaded) {
                ReflectorSettings.LoadSettings();
            }

            // Now set the log level when configured to do so

            if (ReflectorSettings.LoggingLevel != LogLevel.V) {
                SetLoggingLevel(ReflectorSettings.LoggingLevel);
            }

            // Log basic startup information

            Logger.I(TAG, "[UX] [Startup] Reflector 4 startup " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss"));

            Logger.I(TAG, "[UX] [Startup]  Environment settings");
            Logger.I(TAG, "[UX] [Startup]    OsVersion:          " + SquirrelsWindowsEnvironment.OsVersion.ToString()
                                                    + " (" + SquirrelsWindowsEnvironment.OsVersionDescription + ")");
            Logger.I(TAG, "[UX] [Startup]    Service Pack:       " + SquirrelsWindowsEnvironment.OsVersion.ServicePack);
            Logger.I(TAG, "[UX] [Startup]    Is 64-bit OS:       " + SquirrelsWindowsEnvironment.Is64BitOs.ToString());
            Logger.I(TAG, "[UX] [Startup]    Is 64-bit Process:  " + SquirrelsWindowsEnvironment.Is64BitProcess.ToString());
            Logger.I(TAG, "[UX] [Startup]    CurrentDirectory:   " + SquirrelsWindowsEnvironment.CurrentDirectory.ToString());
            Logger.I(TAG, "[UX] [Startup]    CurrentCulture:     " + CultureInfo.CurrentCulture.ToString());

            // Machine specifications are logged after the environment lines, so one startup block
            // in the log holds both.
            LogMachineSpecs();

            // With the classic renderer only a note is logged; otherwise the DirectX details are
            // dumped.
            if (App.UseClassicRenderer) {
                Logger.I(TAG, "[UX] [Startup] [SETTINGS] [Renderer] Using classic renderer");
            }
            else {
                RendererDumpDirectX();
            }

            // Check that the computer is at least Windows Vista

            if (!SquirrelsWindowsEnvironment.CheckOsVersionMeetsMinimum(SquirrelsWindowsEnvironment.WindowsVersions.WindowsVista)) {

                Window windowErrorPromptMessage =
                    new MessageWindow("This version of Windows is not supported.");
                windowErrorPromptMessage.WindowStartupLocation =
                    WindowStartupLocation.CenterScreen;
                windowErrorPromptMessage.ShowDialog();

                CloseReflector();
                return;
            }

            // Between Vista and Windows 7 the user only gets a warning dialog, and startup
            // continues.
            if (!SquirrelsWindowsEnvironment.CheckOsVersionMeetsMinimum(SquirrelsWindowsEnvironment.WindowsVersions.Windows7)) {

                MessageWindow.ShowDialog("Reflector 4 is supported on Windows 10 and later. However, it may run on older versions. Update to Windows 10 for the best experience.", null);
            }

            // Check for license & get key

            ReflectorLicense.ReflectorNativeInstance = ServerWrapper;

            // With no valid key in the registry, candidate sources are tried in order: the key
            // stored on the machine, a REGISTER command-line argument, the mass-deployment
            // registry key, then the silent-install key. The first non-empty one wins. For
            // example, with nothing stored and REGISTER given on the command line, that key is
            // used even if the registry also holds one.
            if (ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey) == false) {

                string keyToStore = null;

                string keyInStore = SquirrelsProgramData.GetStoredKey();

                if (!String.IsNullOrEmpty(keyInStore)) {

                    keyToStore = keyInStore;
                    Logger.I(TAG, "[UX] [Startup] [License] Key provided by previous registration on this machine");
                }
                else if ((CmdlnArgs != null) && (CmdlnArgs.Count > 0) && CmdlnArgs.ContainsKey("REGISTER")) {

                    keyToStore = CmdlnArgs["REGISTER"];
                    Logger.I(TAG, "[UX] [Startup] [License] Key provided via command-line");
                }
                else if (!String.IsNullOrEmpty(ReflectorRegistrySettings.GetMassDeploymentLicenseKey())) {

                    keyToStore = ReflectorRegistrySettings.GetMassDeploymentLicenseKey();
                    Logger.I(TAG, "[UX] [Startup] [License] Key provided via registry");
                }
                else {
                    string keyInInstallFile = SquirrelsProgramData.GetSilentInstallKey();

                    if (!String.IsNullOrEmpty(keyInInstallFile)) {

                        keyToStore = keyInInstallFile;
                        Logger.I(TAG, "[UX] [Startup] [License] Key provided by silent install");
                    }
                }

                // The chosen candidate is normalized. It is kept only if the result is non-empty
                // and passes validation; otherwise the registry key stays as it was.
                keyToStore = ReflectorLicense.FormatLicense(keyToStore);

                if (!String.IsNullOrEmpty(keyToStore) && (ReflectorLicense.CheckLicenseIsValid(keyToStore) == true)) {
                    ReflectorRegistrySettings.LicenseKey = keyToStore;

                    // The machine-wide store and the RegistrationDate entry are written only when
                    // the key did not already come from that store, so re-using a stored key
                    // leaves the recorded date unchanged.
                    if (String.IsNullOrEmpty(keyInStore)) {

                        SquirrelsProgramData.StoreKey(keyToStore);
                        SetValueInKVStore("RegistrationDate", SquirrelsConversion.ConvertDateTimeToString(DateTime.Now), true, false);
                    }
                }
            }

            // The key is checked again after the resolution step. If it is still invalid, the
            // trial window opens. If it is valid, ValidateBL runs with this window as its callback
            // (the class implements ISQLicenseValidationCallback), and then SetPRD runs.
            if (ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey) == false) {

                ShowTrialWindow(false);
            }
            else {
                ReflectorLicense license = new ReflectorLicense();
                license.ValidateBL(ReflectorRegistrySettings.LicenseKey, this);

                ServerWrapper.SetPRD();
            }

            ReflectorCommonLogger.AttachCommonLoggingInstance();

            // Move a machine-wide Launch At Login entry to the user setting

            if (DateTime.Now >= new DateTime(2020, 2, 1)) {

                Assembly assembly = Assembly.GetExecutingAssembly();
                string appName = assembly.GetName().Name;
                RegistryRootKeys rootKey = RegistryRootKeys.HKEY_CLASSES_ROOT;
                string regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                string runEntryPath = SquirrelsWindowsRegistry.Read(RegistryRootKeys.HKEY_LOCAL_MACHINE, regPath, appName, out rootKey);
                bool launchAtLogin = false;

                // Both paths are upper-cased before comparing, so a difference only in letter case
                // still matches. An entry pointing at another executable is left untouched.
                if (!String.IsNullOrEmpty(runEntryPath) && (runEntryPath.ToUpper() == assembly.Location.ToUpper())) {
                    launchAtLogin = true;
                }

                // The machine-wide value is overwritten with an empty string, and the per-user
                // LaunchAtLogin setting is turned on in its place.
                if (launchAtLogin) {
                    SquirrelsWindowsRegistry.Write(RegistryRootKeys.HKEY_LOCAL_MACHINE, regPath, appName, String.Empty);
                    ReflectorRegistrySettings.LaunchAtLogin = true;
                }
            }

            // Save settings file in case we deleted it earlier

            if (SquirrelsSettings.DidDeleteSettingsFile) {

                ReflectorSettings.SaveSettings();
            }

            ReflectorSettings.LogSettings();
            ReflectorRegistrySettings.LogSettings();

            // Check for updates

            if (!ReflectorRegistrySettings.DisableAutoUpdates) {

                Logger.I(TAG, "[UX] [Startup] [UPDATES] Checking for updates");

                if (SquirrelsWindowsEnvironment.CheckIsUserAdmin()) {

                    App.CheckForUpdatesAsync(Dispatcher, false);
                }
                else {

                    Logger.I(TAG, "[UX] [Startup] [UPDATES] User is not admin, not checking for update automatically");
                }
            }

            // If closing has already begun during the steps above, the display, device, timer and
            // menu setup below is skipped.
            if (IsReflectorClosing) {

                return;
            }

            // Display sizes are measured once before subscribing to DisplaySettingsChanged; later
            // changes arrive through that event.
            CheckDisplaySizes();

            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // Refresh the audio input and webcam lists

            AudioInputDevices = new Dictionary<string, RFServerWrapper.RFWinAudioInputDevice>();
            UpdateAudioInputDevices();

            WebcamDevices = new Dictionary<string, RFServerWrapper.RFWinWebcamDevice>();
            UpdateWebcamDevices();

            // Set up timers

            SetTimers();

            RefreshNetworkInterfaces();
            CheckSavedSettings();
            CreateMainContextMenu();

            // These collections are created only here, so the click handlers that read
            // ConnectedDevices depend on the constructor having reached this point.
            ConnectedDevices = new Dictionary<int, Device>();
            ConnectedDevicesWaitingOnPrompt = new Dictionary<int, Device>();
            DevicesPromptedAndApproved = new Dictionary<String[], Device.PromptResults>();
            DeviceLastConnectedTimes = new Dictionary<string, DateTime>();

            RefreshPairedRemotes();
            RefreshDirectorConnectedIndicator();
            RefreshStudentConnectedIndicator();
            CheckWebViewBrowserCompatibility();

           
            // A non-null TrialWindowInstance means a trial window was opened above. In that case
            // FinalizeStartup is not called here, and IsWaitingForContinueTrial records that
            // startup is still waiting on the trial window.
            if (TrialWindowInstance == null) {

               
                FinalizeStartup();
            }
            else {

                IsWaitingForContinueTrial = true;
            }
       

            // This runs in both branches. The handler is called directly with null sender and
            // arguments to push the current recording settings to the server.
            UpdateServerWithRecordingSettings(null, null);
            ReflectorSettings.LogRememberedDevices();
            
            // Ads are checked last, after everything else in startup has been set up.
            ServerWrapper.CheckForAds();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked About menu item");
            ShowAboutWindow();
        }

        private void AboutWindowInstance_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "About window closed");
            AboutWindowInstance = null;
        }

        /// <summary>
        /// IgnoreAd and ImageURL are read before the field is cleared. When the user chose to
        /// ignore the ad, its image URL is passed to the wrapper's IgnoreAd.
        /// </summary>
        private void AdWindowInstance_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "[UX] [ADS] [ADWND] [MNWND] Ad window closed.");
            if (AdWindowInstance != null) {
                bool ignore = AdWindowInstance.IgnoreAd;
                string imageURL = AdWindowInstance.ImageURL;
                AdWindowInstance = null;

                if (ignore) {

                    ServerWrapper.IgnoreAd(imageURL);
                }
            }
        }

        private void AudioMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked audio menu item");

            // Only an exact MenuItem passes the check. A null Tag selects no specific device, so
            // the renderer picks the default; otherwise the Tag is cast to the chosen audio input
            // device.
            if (sender != null) {
                if (sender.GetType() == typeof(MenuItem)) {
                    MenuItem mnuThisItem = (MenuItem)sender;
                    if (mnuThisItem.Tag == null) {
                        SetSelectedAudioSource(null);         // Let the renderer select the default device
                    }
                    else {
                        SetSelectedAudioSource((RFWinAudioInputDevice)mnuThisItem.Tag);
                    }
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked check for updates menu item");
            // A dialog is shown only when CheckForUpdates(true) returns false. It gets this window
            // as owner only while this window is visible; otherwise it has no owner.
            if (!App.CheckForUpdates(true)) {

                Window noUpdatesMessageWindow =
                    new MessageWindow("No updates available at this time.");
                if (this.IsVisible) {
                    noUpdatesMessageWindow.Owner = this;
                }
                noUpdatesMessageWindow.WindowStartupLocation =
                    WindowStartupLocation.CenterScreen;
                noUpdatesMessageWindow.ShowDialog();
            }
        }

        private void CheckProcesses_Click(object sender, RoutedEventArgs e)
        {
            // List all running instances of Reflector

            Logger.V(TAG, "Getting processes with name " + Process.GetCurrentProcess().ProcessName);
            // Diagnostic only: it lists every process sharing this process's name and logs whether
            // more than one is running.
            foreach (Process p in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName)) {
                Logger.V(TAG, p.ProcessName.ToString());
            }

            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1) {
                Logger.V(TAG, "   another process with same name running: " + Process.GetCurrentProcess().ProcessName);
            }
        }

        private void ClearIgnoredAds_Click(object sender, RoutedEventArgs e)
        {
            ServerWrapper.ClearIgnoredAds();
        }

        /// <summary>
        /// The button Tag holds the connection id. CloseConnection receives it with false as the
        /// second argument, and nothing happens when the Tag is null.
        /// </summary>
        private void ConnectedDeviceEjectButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked device disconnect button");
            if (sender != null) {
                if (sender.GetType() == typeof(Button)) {
                    if (((Button)sender).Tag != null) {
                        CloseConnection((int)((Button)sender).Tag, false);
                    }
                }
            }
        }

        private void ConnectedDeviceIsDeviceEmphasizedButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked emphasize device button");
            if (sender != null) {
                if (sender.GetType() == typeof(Button)) {
                    if (((Button)sender).Tag != null) {
                        int connectionId = (int)((Button)sender).Tag;
                        ToggleDeviceIsEmphasized(connectionId, true);
                    }
                }
            }
        }

        /// <summary>
        /// Visibility is flipped from the device's current ClientIsVisible. Ids no longer in
        /// ConnectedDevices, or mapped to null, are ignored.
        /// </summary>
        private void ConnectedDeviceIsDeviceVisibleButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked device visibility button");
            if (sender != null) {
                if (sender.GetType() == typeof(Button)) {
                    if (((Button)sender).Tag != null) {
                        int connectionId = (int)((Button)sender).Tag;
                        if (ConnectedDevices.ContainsKey(connectionId)) {
                            Device device = ConnectedDevices[connectionId];
                            if (device != null) {
                                SetDeviceVisibility(device, !device.ClientIsVisible);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The handler runs only for a Grid whose Tag is an int connection id, and only while at
        /// least one device window is open.
        /// </summary>
        private void ConnectedDeviceListBoxNameGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender == null) || (sender.GetType() != typeof(Grid)))
                return;

            Grid gridThisDeviceButton = (Grid)sender;

            if ((gridThisDeviceButton.Tag == null) || (gridThisDeviceButton.Tag.GetType() != typeof(int)))
                return;

            if ((DeviceWindow.OpenDeviceWindows == null) || (DeviceWindow.OpenDeviceWindows.Count < 1))
                return;

            int connectionId = (int)gridThisDeviceButton.Tag;

            // A right-click with debug options enabled builds a one-item context menu on the spot.
            // Its item carries the connection id so that ShowUiOutputMenuItem_Click can log that
            // device.
            if (ReflectorConfigSettings.ShowDebugMenuOptions && (e.ChangedButton == MouseButton.Right)) {
                ContextMenu mnu = new ContextMenu();
                MenuItem mnuItem = new MenuItem();

                mnuItem.IsCheckable = false;
                mnuItem.Tag = connectionId;
                mnuItem.Header = "Log device/window data";
                mnuItem.HorizontalContentAlignment = HorizontalAlignment.Left;
                mnuItem.VerticalContentAlignment = VerticalAlignment.Center;
                mnuItem.Click += ShowUiOutputMenuItem_Click;

                mnu.Items.Add(mnuItem);

                gridThisDeviceButton.ContextMenu = mnu;
                gridThisDeviceButton.ContextMenu.IsOpen = true;
            }
            else {
                DeviceWindow deviceWindow;
                // TryGetValue leaves deviceWindow null for an unknown id. The window is activated
                // only if it exists and its device is visible and not streaming audio only.
                DeviceWindow.OpenDeviceWindows.TryGetValue(connectionId, out deviceWindow);
                if ((deviceWindow != null) && (deviceWindow.Device.ClientIsVisibleAndIsNotStreamingAudioOnly)) {
                    deviceWindow.Activate();
                }
            }
        }

        private void DebugButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DeviceFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked device frame menu item");

            // The Tag must be exactly a KeyValuePair of Device and DeviceFrame. The frame is
            // selected first, and the frame is then shown only if it is currently hidden.
            if ((sender != null) && (sender.GetType() == typeof(MenuItem))) {
                if ((((MenuItem)sender).Tag != null) && (((MenuItem)sender).Tag.GetType() == typeof(KeyValuePair<Device, DeviceFrame>))) {
                    KeyValuePair<Device, DeviceFrame> keyValuePair = (KeyValuePair<Device, DeviceFrame>)((MenuItem)sender).Tag;
                    Device device = keyValuePair.Key;
                    DeviceFrame deviceFrame = keyValuePair.Value;
                    SetSelectedDeviceFrame(device, deviceFrame, true);
                    if (!device.IsFrameShown) {
                        ShowFrame(device, true, true);
                    }
                }
            }
        }

        private void DeviceFrameIcon_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked device frame button");

            // The button Tag holds the connection id; the frame menu opens anchored to this
            // button.
            if ((sender != null) && (sender.GetType() == typeof(Button))) {
                Button button = (Button)sender;
                if (button.Tag != null) {
                    int connectionId = (int)button.Tag;
                    ShowSelectFrameContextMenu(connectionId, button);
                }
            }
        }

        private void DevicePromptWindowInstance_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "[UX] [APRVPRMT] Device prompt window closed");
            DevicePromptWindowInstance = null;
        }

        /// <summary>
        /// The layout is recomputed only if the closing window is still in OpenDeviceWindows and
        /// the count is above one. A count of 1 means it was the only window, so nothing is
        /// rearranged. With three windows listed, for example, the call is
        /// UpdateDeviceWindowLayout(true).
        /// </summary>
        private void DeviceWindow_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "[UX] [DVCWND] Device window closed");
            if (sender != null) {
                if (sender.GetType() == typeof(DeviceWindow)) {
                    DeviceWindow thisWindow = (DeviceWindow)sender;
                    bool updateLayout = false;
                    if ((thisWindow != null) && (DeviceWindow.OpenDeviceWindows != null) && DeviceWindow.OpenDeviceWindows.ContainsValue(thisWindow)) {
                        if (DeviceWindow.OpenDeviceWindows.Count > 1) {
                            updateLayout = true;
                        }
                    }

                    thisWindow = null;

                    if (updateLayout) {
                        UpdateDeviceWindowLayout(true);
                    }
                }
            }
        }

        private void EnterLicenseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked enter license menu item");
            // The flag is set before the trial window opens, so entering a license is handled like
            // the startup trial path.
            IsWaitingForContinueTrial = true;
            this.ShowTrialWindow(true);
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [CLOSE] User clicked exit menu item");

            if (sender != null) {
                if (sender.GetType() == typeof(MenuItem)) {
                    MenuItem thisMenuItem = (MenuItem)sender;

                    // The parent context menu is closed before shutting down, so it doesn't stay
                    // open while CloseReflector runs.
                    if ((thisMenuItem.Parent != null) && (thisMenuItem.Parent.GetType() == typeof(ContextMenu))) {
                        ((ContextMenu)thisMenuItem.Parent).IsOpen = false;
                    }
                }
            }

            CloseReflector();
        }

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked fullscreen button");
            this.SetFullScreen(!IsFullScreen);
        }

        private void FullScreenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Logger.I(TAG, "Fullscreen command executed");
            SetFullScreen(!IsFullScreen);
        }

        private void HeaderEditNameButton_Click(object sender, RoutedEventArgs e)
        {
            // This code depends on ShowPreferencesWindow leaving PreferencesWindowInstance
            // non-null. It then switches to the General tab, unticks the system-name option, and
            // puts the caret at the end of the name box so the user can edit the name right away.
            ShowPreferencesWindow();
            PreferencesWindowInstance.SetSelectedTab(PreferencesWindow.PreferencesTabs.General);
            PreferencesWindowInstance.UseSystemNameCheckBox.IsChecked = false;
            PreferencesWindowInstance.BroadcastNameTextBox.Focus();
            PreferencesWindowInstance.BroadcastNameTextBox.CaretIndex = PreferencesWindowInstance.BroadcastNameTextBox.Text.Length;
        }

        private void HeaderText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the header text does exactly the same as the edit-name button.
            ShowPreferencesWindow();
            PreferencesWindowInstance.SetSelectedTab(PreferencesWindow.PreferencesTabs.General);
            PreferencesWindowInstance.UseSystemNameCheckBox.IsChecked = false;
            PreferencesWindowInstance.BroadcastNameTextBox.Focus();
            PreferencesWindowInstance.BroadcastNameTextBox.CaretIndex = PreferencesWindowInstance.BroadcastNameTextBox.Text.Length;
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked help menu item");
            ShowHelp();
        }

        private void ClearPairedModerators_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked clear paired moderators menu item");
            ServerWrapper.ClearPairedModerators();
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            Logger.V(TAG, "[UX] [MNWND] Main window activated");
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.V(TAG, "[UX] [MNWND] Main window loaded");
            // The registration result is kept in UserSessionChangedHandlerRegistered, which
            // records whether session-change events will arrive.
            UserSessionChangedHandlerRegistered = SquirrelsWindowsSystemFunctions.RegisterSessionChangeHandler(this, UserSession_Changed);
        }

        private void MicrophoneButton_Click(object sender, RoutedEventArgs e)
        {
            // A click on the selection button sets AbsorbMicrophoneButtonClick, and the next
            // microphone button click is swallowed once and clears the flag. The button is
            // disabled while voice-over toggles, to block a second click during the switch.
            if (AbsorbMicrophoneButtonClick) {
                AbsorbMicrophoneButtonClick = false;
                return;
            }

            Logger.I(TAG, "[UX] User clicked microphone button");
            MicrophoneButton.IsEnabled = false;
            SetIsVoiceOverOn(!IsVoiceOverOn);
            MicrophoneButton.IsEnabled = true;
        }

        private void MicrophoneSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked microphone source button");
            // The flag is set first, so a click that also reaches the microphone button is
            // absorbed instead of toggling voice-over.
            AbsorbMicrophoneButtonClick = true;
            MicrophoneSelectionButton.IsEnabled = false;
            ShowMicrophoneButtonContextMenu();
            MicrophoneSelectionButton.IsEnabled = true;
        }
        

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [MNWND] User clicked minimize button");
            WindowState = WindowState.Minimized;
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            Logger.V(TAG, "[NETPROPS] Network address change detected");
            // The broadcast restarts only when CheckIfRestartBroadcastRequired reports that the
            // network change matters.
            if (CheckIfRestartBroadcastRequired()) {
                RestartBroadcast();
            }
        }

        private void NoFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked No Frame menu item");
            // The Tag must be a Device/DeviceFrame pair; only the device is used, and its frame is
            // hidden.
            if ((sender != null) && (sender.GetType() == typeof(MenuItem)) && ((MenuItem)sender).Tag != null && (((MenuItem)sender).Tag.GetType() == typeof(KeyValuePair<Device, DeviceFrame>))) {
                KeyValuePair<Device, DeviceFrame> keyValuePair = (KeyValuePair<Device, DeviceFrame>)((MenuItem)sender).Tag;
                Device device = keyValuePair.Key;
                ShowFrame(device, false, true);
            }
        }

        private void OnscreenCodeWindowInstance_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "On screen code window closed");
            OnscreenCodeWindowInstance = null;
        }

        private void PreferencesWindowInstance_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "Preferences window closed");
            PreferencesWindowInstance = null;
        }

        private void QuickConnectGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked Quick Connect");
            // This goes through the static MainWindowInstance rather than this, so it uses the
            // globally registered window.
            MainWindowInstance.ShowQuickConnectWindow();
        }

        private void QuickConnectWindowInstance_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "Quick Connect window closed");
            // Besides clearing the field, the wrapper is told the Quick Connect window is no
            // longer shown.
            QuickConnectWindowInstance = null;
            ServerWrapper.SetShowQuickConnectWindow(false);
        }

    }
}
