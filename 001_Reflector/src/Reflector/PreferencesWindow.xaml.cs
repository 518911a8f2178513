/*
 * Shows the receiver's stored settings in check boxes, combo boxes and text boxes, and writes the
 * user's edits back only when they pass validation. The constructor fills every combo box with
 * label/value pairs first. LoadPreferences then copies ReflectorSettings and
 * ReflectorRegistrySettings into the controls, and CheckPreferenceOverrides locks any control
 * whose value is forced by the config file or a machine-wide registry entry. ApplyPreferences
 * checks all entered values before it touches any setting, then copies each differing value back,
 * notes which groups changed, saves, notifies MainWindow per group and reloads the controls. Combo
 * box values travel in each ComboBoxItem's Tag, so AddChoice, SelectChoice and TryGetChoice must
 * agree on the enum type stored there.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RFServerWrapper;
using SquirrelsWPFControls;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// Edits the values ReflectorSettings and ReflectorRegistrySettings hold.  Apply (or OK) sets each changed
    /// value with its *ValueChanged flag, saves the settings and lets MainWindow.SettingsDidChange pass them
    /// to the server; network interfaces go through MainWindow.SaveNetworkInterfaces.
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        /// <summary>
        /// Prefix for every Logger.I call in this window, so its log lines can be picked out.
        /// </summary>
        const string TAG = "PREFSWND";

        /// <summary>
        /// Chosen by callers of SetSelectedTab. Any value other than Director or Student, including
        /// an unknown number cast to this type, selects the General tab.
        /// </summary>
        public enum PreferencesTabs
        {
            General,
            Director,
            Student
        }

        /// <summary>
        /// A network interface as listed here; written back to MainWindow.NetworkInterfaces on Apply.
        /// </summary>
        public class NetworkInterfaceRow
        {
            /// <summary>
            /// Key looked up in MainWindow.NetworkInterfaces during apply. A row whose Id is null
            /// or no longer in that dictionary is not written back to any interface object, though
            /// its Id still goes into the key lists when flagged.
            /// </summary>
            public string Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Starts from the interface's IsEnabled. ApplyPreferences compares it back to that
            /// flag and also uses it for the include key list.
            /// </summary>
            public bool IsIncluded { get; set; }
            public bool IsPreferred { get; set; }
        }

        /// <summary>
        /// Replaced with a new list on each LoadNetworkInterfaces call, and the list view's
        /// ItemsSource is pointed at the new list. Validation and apply read the flags from
        /// whichever list is current.
        /// </summary>
        private List<NetworkInterfaceRow> NetworkInterfaceRows = new List<NetworkInterfaceRow>();

        public PreferencesWindow()
        {
            // Must run first, because every later step uses the named controls it creates.
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME + " Preferences";

            // Must come before LoadPreferences: SelectChoice can only select items that already
            // exist. In the other order every combo box would stay unselected, and apply would
            // then skip those settings because TryGetChoice fails.
            this.FillChoices();
            this.LoadPreferences();
        }

        #region Public methods

        /// <summary>
        /// Selects the tab for the given enum value; the switch maps Director and Student to their
        /// tabs and sends everything else to General.
        /// </summary>
        public void SetSelectedTab(PreferencesTabs tab)
        {
            switch (tab)
            {
                case PreferencesTabs.Director:
                    this.PreferencesTabControl.SelectedItem = this.DirectorTab;
                    break;
                case PreferencesTabs.Student:
                    this.PreferencesTabControl.SelectedItem = this.StudentTab;
                    break;
                default:
                    this.PreferencesTabControl.SelectedItem = this.GeneralTab;
                    break;
            }

            // Bring the tab's controls into the window now, so that callers can focus them
            this.PreferencesTabControl.UpdateLayout();
        }

        /// <summary>
        /// Show the values that are forced from outside these preferences (config file, machine-wide registry
        /// entries, the computer name) and disable the controls that cannot change them.
        /// </summary>
        public void CheckPreferenceOverrides()
        {
            // Receiver name: the computer name is used when asked for, or when no name is set
            bool useSystemName = ReflectorSettings.UseSystemName;
            // Example: UseSystemName false and BroadcastName "  " shows the machine name in an
            // editable box. Applying then trims that text and stores the machine name as
            // BroadcastName, since it differs from "  ".
            this.UseSystemNameCheckBox.IsChecked = useSystemName;
            this.BroadcastNameTextBox.Text = (useSystemName || string.IsNullOrWhiteSpace(ReflectorSettings.BroadcastName)) ? Environment.MachineName : ReflectorSettings.BroadcastName;
            this.BroadcastNameTextBox.IsEnabled = !useSystemName;

            // Config file (Reflector.exe.config)
            SetForcedCheckBox(this.AlwaysOnTopCheckBox, ReflectorConfigSettings.DisableAlwaysOnTop, false);
            // When a config flag is set, its box is forced unchecked and disabled; when not set,
            // the box keeps the value LoadPreferences gave it and is re-enabled. ApplyPreferences
            // skips disabled boxes, so a forced state is never written into ReflectorSettings as
            // the user's choice.
            SetForcedCheckBox(this.AirPlayEnabledCheckBox, ReflectorConfigSettings.DisableAirPlay, false);
            SetForcedCheckBox(this.GoogleCastEnabledCheckBox, ReflectorConfigSettings.DisableGoogleCast, false);
            SetForcedCheckBox(this.MiracastEnabledCheckBox, ReflectorConfigSettings.DisableMiracast, false);

            // Launch at login: disabled by the config file, or set for the whole machine
            if (ReflectorConfigSettings.DisableLaunchAtLogin)
            {
                // The config file wins over the registry: the box is forced unchecked even when a
                // machine-wide launch entry exists.
                SetForcedCheckBox(this.LaunchAtLoginCheckBox, true, false);
            }
            else
            {
                // A machine-wide entry shows the registry's value locked; without one, the
                // per-user value loaded earlier stays editable.
                SetForcedCheckBox(this.LaunchAtLoginCheckBox, ReflectorRegistrySettings.LaunchAtLoginSetInLocalMachine, ReflectorRegistrySettings.LaunchAtLogin);
            }

            // Registry
            SetForcedCheckBox(this.UseClassicRendererCheckBox, ReflectorRegistrySettings.UseClassicRendererSetInLocalMachine, ReflectorRegistrySettings.UseClassicRenderer);
            // When ReflectorRegistrySettings.ShowQuickConnectAtStartup is true the box is locked
            // checked; when false it is left editable with its loaded value.
            SetForcedCheckBox(this.ShowQuickConnectWindowOnStartupCheckBox, ReflectorRegistrySettings.ShowQuickConnectAtStartup, true);
        }

        /// <summary>
        /// Show what the server can tell about paired Reflector Director and Reflector Student remotes.
        /// </summary>
        public void RefreshPairedRemotes()
        {
            // With no server wrapper both status texts keep whatever they showed before, either
            // the markup's text or an earlier refresh.
            if (MainWindow.ServerWrapper == null)
            {
                return;
            }

            if (MainWindow.ServerWrapper.IsDirectorConnected())
            {
                string directorName = MainWindow.ServerWrapper.GetConnectedDirectorName();
                // A null or empty name falls back to the generic product wording.
                this.DirectorStatusText.Text = "Connected to " + (string.IsNullOrEmpty(directorName) ? "Reflector Director" : directorName) + ".";
            }
            else
            {
                this.DirectorStatusText.Text = "No Reflector Director is connected.";
            }

            int studentsConnected = MainWindow.ServerWrapper.NumberOfStudentsConnected();
            // Any count below 1, negatives included, reads as none. Example: 3 gives "3 Reflector
            // Student devices are connected." and 1 takes the singular wording.
            if (studentsConnected < 1)
            {
                this.StudentStatusText.Text = "No Reflector Student devices are connected.";
            }
            else if (studentsConnected == 1)
            {
                this.StudentStatusText.Text = "1 Reflector Student device is connected.";
            }
            else
            {
                this.StudentStatusText.Text = studentsConnected.ToString() + " Reflector Student devices are connected.";
            }
        }

        #endregion

        #region Event handlers

        private void AirPlaySecurityModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the password box enabled only while Password mode is selected. This also runs
            // while SelectChoice clears and then sets the selection during loading.
            this.RefreshAirPlayPasswordState();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [PREFS] User clicked apply");
            // The window stays open whether or not applying succeeds; on success the controls are
            // reloaded from the stored settings.
            this.ApplyPreferences();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [PREFS] User clicked cancel");
            // Discards only edits not yet applied; values stored by an earlier Apply click remain
            // stored.
            this.Close();
        }

        private void ForgetDevicesButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [PREFS] User clicked forget devices");

            MessageWindow messageWindow = new MessageWindow("Forget the approvals, frames and window positions remembered for all devices? Devices will be handled as new the next time they connect.", App.APPNAME, "Forget", "Cancel");
            messageWindow.Owner = this;
            // ShowDialog returns true only on confirmation; Cancel or closing the dialog gives
            // false or null and leaves the cache untouched.
            if (messageWindow.ShowDialog() != true)
            {
                return;
            }

            Logger.I(TAG, "[UX] [PREFS] Forgetting remembered devices");
            // Takes effect at once: it does not wait for Apply or OK and is not undone by Cancel.
            MainWindow.MainWindowInstance.ClearDeviceCache();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [PREFS] User clicked OK");

            // On failure ApplyPreferences has already shown the message and focused the offending
            // control, so the window stays open for correction.
            if (this.ApplyPreferences())
            {
                this.Close();
            }
        }

        private void UseSpecificNetworkInterfacesCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            // Only enables or disables the list; the rows and their flags are kept. An
            // indeterminate check box counts as unchecked.
            this.NetworkInterfacesListView.IsEnabled = (this.UseSpecificNetworkInterfacesCheckBox.IsChecked == true);
        }

        private void UseSystemNameCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            // Checking replaces the text with the machine name; unchecking leaves that text in
            // place as the starting point for a custom name.
            bool useSystemName = (this.UseSystemNameCheckBox.IsChecked == true);
            this.BroadcastNameTextBox.IsEnabled = !useSystemName;

            if (useSystemName)
            {
                this.BroadcastNameTextBox.Text = Environment.MachineName;
            }
        }

        #endregion

        #region Loading

        private void FillChoices()
        {
            // Each Tag holds an enum value of the exact type that the matching setting and
            // TryGetChoice<T> use. A Tag of any other type would never be matched by SelectChoice
            // nor read by TryGetChoice. Call order is display order.
            AddChoice(this.ShowClientNameComboBox, "Never", DeviceWindow.ShowClientNameOptions.Off);
            AddChoice(this.ShowClientNameComboBox, "When the pointer is over a device", DeviceWindow.ShowClientNameOptions.OnHover);
            AddChoice(this.ShowClientNameComboBox, "Always", DeviceWindow.ShowClientNameOptions.Always);

            // Scale choices for device windows; the stored DefaultScale selects one of these three
            // entries when loading.
            AddChoice(this.DefaultScaleComboBox, "Stretch to fit", RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch);
            AddChoice(this.DefaultScaleComboBox, "Actual size", RFWinLayoutScaleMode.RFWinLayoutScaleModeActual);
            AddChoice(this.DefaultScaleComboBox, "Half size", RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf);

            // What happens to a newly connecting device; stored as OnConnection.
            AddChoice(this.OnConnectionComboBox, "Show it", RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndShow);
            AddChoice(this.OnConnectionComboBox, "Connect it hidden", RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndHide);
            AddChoice(this.OnConnectionComboBox, "Ask me to approve it", RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt);

            // Only the Password entry enables AirPlayPasswordBox, through
            // RefreshAirPlayPasswordState.
            AddChoice(this.AirPlaySecurityModeComboBox, "None", RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeNone);
            AddChoice(this.AirPlaySecurityModeComboBox, "On-screen code (every time)", RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeOnscreen);
            AddChoice(this.AirPlaySecurityModeComboBox, "On-screen code (first time only)", RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeOnscreenOneTime);
            AddChoice(this.AirPlaySecurityModeComboBox, "Password", RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeString);

            AddChoice(this.SSPSecurityModeComboBox, "None", RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeNone);
            AddChoice(this.SSPSecurityModeComboBox, "On-screen code (every time)", RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeOnscreen);
            AddChoice(this.SSPSecurityModeComboBox, "On-screen code (first time only)", RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeOnscreenOneTime);

            // A stored DefaultResolution whose value is not among these entries leaves the box
            // unselected, and ApplyPreferences then leaves that setting as it is.
            AddChoice(this.DefaultResolutionComboBox, "720p", RFServerWrapperOptimizeMode.RFServerWrapperOptimize720p);
            AddChoice(this.DefaultResolutionComboBox, "1080p", RFServerWrapperOptimizeMode.RFServerWrapperOptimize1080p);
            AddChoice(this.DefaultResolutionComboBox, "4K", RFServerWrapperOptimizeMode.RFServerWrapperOptimize4k);
            AddChoice(this.DefaultResolutionComboBox, "4:3", RFServerWrapperOptimizeMode.RFServerWrapperOptimize4x3);
            AddChoice(this.DefaultResolutionComboBox, "iPad", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPad);
            AddChoice(this.DefaultResolutionComboBox, "iPad 2", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPad2);
            AddChoice(this.DefaultResolutionComboBox, "iPad Air", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPadAir);
            AddChoice(this.DefaultResolutionComboBox, "iPad Pro", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPadPro);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 4", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone4);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 5", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone5);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 6", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 6 Plus", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6Plus);
            AddChoice(this.DefaultResolutionComboBox, "iPhone XR", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhoneXr);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 11", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone11);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 11 Pro", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone11Pro);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 11 Pro Max", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone11ProMax);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 12 Pro", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone12Pro);
            AddChoice(this.DefaultResolutionComboBox, "iPhone 12 Pro Max", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone12ProMax);
            AddChoice(this.DefaultResolutionComboBox, "Manual", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeManual);

            // The four recording boxes below feed the recording group, which has its own change
            // flag in ApplyPreferences.
            AddChoice(this.RecordingModeComboBox, "All connected devices", ReflectorSettings.RFRecordingMode.RFRecordingModeAllConnectedDevices);
            AddChoice(this.RecordingModeComboBox, "A single device", ReflectorSettings.RFRecordingMode.RFRecordingModeBestForSingleDevice);
            AddChoice(this.RecordingModeComboBox, "A single device for the App Store", ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore);

            AddChoice(this.RecordingQualityComboBox, "Very low", ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityVeryLow);
            AddChoice(this.RecordingQualityComboBox, "Low", ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityLow);
            AddChoice(this.RecordingQualityComboBox, "Medium", ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityMedium);
            AddChoice(this.RecordingQualityComboBox, "High", ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityHigh);
            AddChoice(this.RecordingQualityComboBox, "Very high", ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityVeryHigh);

            AddChoice(this.RecordingResolutionComboBox, "Automatic", ReflectorSettings.RFRecordingResolution.RFRecordingAutomatic);
            AddChoice(this.RecordingResolutionComboBox, "4K (3840 x 2160)", ReflectorSettings.RFRecordingResolution.RFRecordingFourK);
            AddChoice(this.RecordingResolutionComboBox, "1080p (1920 x 1080)", ReflectorSettings.RFRecordingResolution.RFRecordingTenEightyP);
            AddChoice(this.RecordingResolutionComboBox, "720p (1280 x 720)", ReflectorSettings.RFRecordingResolution.RFRecordingSevenTwentyP);
            AddChoice(this.RecordingResolutionComboBox, "480p (640 x 480)", ReflectorSettings.RFRecordingResolution.RFRecordingFourEightyP);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 4s", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone4s);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 5", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone5);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 6", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 6 Plus", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6Plus);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 11", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone11);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 11 Pro", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone11Pro);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 11 Pro Max", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone11ProMax);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 12 Pro", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone12Pro);
            AddChoice(this.RecordingResolutionComboBox, "iPhone 12 Pro Max", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone12ProMax);
            AddChoice(this.RecordingResolutionComboBox, "iPad", ReflectorSettings.RFRecordingResolution.RFRecordingiPad);
            AddChoice(this.RecordingResolutionComboBox, "iPad Air", ReflectorSettings.RFRecordingResolution.RFRecordingiPadAir);
            AddChoice(this.RecordingResolutionComboBox, "iPad Pro", ReflectorSettings.RFRecordingResolution.RFRecordingiPadPro);

            AddChoice(this.RecordingFrameRateComboBox, "15 frames per second", ReflectorSettings.RFRecordingFrameRate.RFRecordingFifteenFramesPerSecond);
            AddChoice(this.RecordingFrameRateComboBox, "24 frames per second", ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyFourFramesPerSecond);
            AddChoice(this.RecordingFrameRateComboBox, "29.97 frames per second", ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyNinePointNineSevenFramesPerSecond);
            AddChoice(this.RecordingFrameRateComboBox, "30 frames per second", ReflectorSettings.RFRecordingFrameRate.RFRecordingThirtyFramesPerSecond);
            AddChoice(this.RecordingFrameRateComboBox, "60 frames per second", ReflectorSettings.RFRecordingFrameRate.RFRecordingSixtyFramesPerSecond);

            // The three labels map onto LogLevel members; a stored level outside these leaves the
            // box empty.
            AddChoice(this.LoggingLevelComboBox, "Production", LogLevel.I);
            AddChoice(this.LoggingLevelComboBox, "Debug", LogLevel.D);
            AddChoice(this.LoggingLevelComboBox, "Verbose", LogLevel.V);
        }

        /// <summary>
        /// Show the current settings.
        /// </summary>
        private void LoadPreferences()
        {
            // General (the receiver name is shown by CheckPreferenceOverrides)
            this.AlwaysOnTopCheckBox.IsChecked = ReflectorSettings.AlwaysOnTop;
            // Plain copies of stored values; forced boxes among them are overwritten by
            // CheckPreferenceOverrides at the end of this method.
            this.ShowFrameCheckBox.IsChecked = ReflectorSettings.ShowFrame;
            SelectChoice(this.ShowClientNameComboBox, ReflectorSettings.ShowClientName);
            SelectChoice(this.DefaultScaleComboBox, ReflectorSettings.DefaultScale);
            this.IncludeControlWindowInAutoLayoutCheckBox.IsChecked = ReflectorSettings.IncludeControlWindowInAutoLayout;
            this.DisplayFullscreenCheckBox.IsChecked = ReflectorSettings.DisplayFullscreen;
            this.UseDesktopBackgroundCheckBox.IsChecked = ReflectorSettings.UseDesktopBackground;
            this.FullscreenBackgroundTextBox.Text = ReflectorSettings.FullscreenBackground;
            // Read from the registry settings rather than ReflectorSettings, and written back
            // there by ApplyPreferences.
            this.LaunchAtLoginCheckBox.IsChecked = ReflectorRegistrySettings.LaunchAtLogin;
            this.ShowQuickConnectWindowOnStartupCheckBox.IsChecked = ReflectorSettings.ShowQuickConnectWindowOnStartup;
            this.DisableScreensaverCheckBox.IsChecked = ReflectorSettings.DisableScreensaver;

            // Connection
            SelectChoice(this.OnConnectionComboBox, ReflectorSettings.OnConnection);
            // These boxes show "enabled", so each stored Disable flag is inverted here and
            // inverted back in ApplyPreferences.
            this.AirPlayEnabledCheckBox.IsChecked = !ReflectorSettings.DisableAirPlay;
            this.GoogleCastEnabledCheckBox.IsChecked = !ReflectorSettings.DisableChromecast;
            this.MiracastEnabledCheckBox.IsChecked = !ReflectorSettings.DisableMiracast;
            this.SSPEnabledCheckBox.IsChecked = !ReflectorSettings.DisableSsp;
            SelectChoice(this.AirPlaySecurityModeComboBox, ReflectorSettings.AirPlaySecurityMode);
            // A null stored password shows as empty; ApplyPreferences compares against the stored
            // value in the same way, so null and empty count as equal.
            this.AirPlayPasswordBox.Password = ReflectorSettings.AirPlayPassword ?? string.Empty;
            SelectChoice(this.SSPSecurityModeComboBox, ReflectorSettings.SSPSecurityMode);
            SelectChoice(this.DefaultResolutionComboBox, ReflectorSettings.DefaultResolution);
            this.UseSpecificNetworkInterfacesCheckBox.IsChecked = ReflectorSettings.UseSpecificNetworkInterfaces;
            // Rebuilt on each load, including the reload at the end of ApplyPreferences, so the
            // rows match the current interface list.
            this.LoadNetworkInterfaces();

            // Advanced
            SelectChoice(this.RecordingModeComboBox, ReflectorSettings.RecordingMode);
            SelectChoice(this.RecordingQualityComboBox, ReflectorSettings.RecordingQuality);
            SelectChoice(this.RecordingResolutionComboBox, ReflectorSettings.RecordingResolution);
            SelectChoice(this.RecordingFrameRateComboBox, ReflectorSettings.RecordingFrameRate);
            this.RecordingBackgroundTextBox.Text = ReflectorSettings.RecordingBackground;
            // Shown as a plain integer; ApplyPreferences accepts 0 to 65535 back.
            this.CustomBaseAudioPortTextBox.Text = ReflectorSettings.CustomBaseAudioPort.ToString();
            this.UseClassicRendererCheckBox.IsChecked = ReflectorRegistrySettings.UseClassicRenderer;
            SelectChoice(this.LoggingLevelComboBox, ReflectorSettings.LoggingLevel);

            // Director and Student
            this.AllowReflectorRemoteDiscoveryCheckBox.IsChecked = ReflectorSettings.AllowReflectorRemoteDiscovery;
            this.AllowReflectorStudentDiscoveryCheckBox.IsChecked = ReflectorSettings.AllowReflectorStudentDiscovery;

            // Derived state is set only after all values are loaded, since it depends on them.
            this.NetworkInterfacesListView.IsEnabled = (this.UseSpecificNetworkInterfacesCheckBox.IsChecked == true);
            this.RefreshAirPlayPasswordState();
            // Must follow the plain assignments above, since it overwrites forced check boxes and
            // the receiver name box.
            this.CheckPreferenceOverrides();
            // Also run on every load so the status texts are current when the window opens and
            // after Apply.
            this.RefreshPairedRemotes();
        }

        private void LoadNetworkInterfaces()
        {
            // Refreshed before reading, so the rows come from the dictionary's current contents; a
            // null dictionary gives an empty list.
            MainWindow.RefreshNetworkInterfaces();

            this.NetworkInterfaceRows = new List<NetworkInterfaceRow>();
            if (MainWindow.NetworkInterfaces != null)
            {
                // Each row copies the interface's values, so ticking a row changes nothing on the
                // interface object until ApplyPreferences writes it back.
                foreach (RFNetworkInterface networkInterface in MainWindow.NetworkInterfaces.Values)
                {
                    NetworkInterfaceRow row = new NetworkInterfaceRow();
                    row.Id = networkInterface.Id;
                    row.Name = networkInterface.Name;
                    row.IsIncluded = networkInterface.IsEnabled;
                    row.IsPreferred = networkInterface.IsPreferred;
                    this.NetworkInterfaceRows.Add(row);
                }
            }

            this.NetworkInterfacesListView.ItemsSource = this.NetworkInterfaceRows;
            // Example: no interfaces gives Count 0, so the placeholder text is shown instead of an
            // empty list.
            this.NoNetworkInterfacesText.Visibility = (this.NetworkInterfaceRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed);
        }

        private void RefreshAirPlayPasswordState()
        {
            RFServerWrapperAirPlaySecurityMode airPlaySecurityMode;
            // False when nothing is selected or the Tag is not this enum type, so the box is
            // disabled then.
            this.AirPlayPasswordBox.IsEnabled = TryGetChoice(this.AirPlaySecurityModeComboBox, out airPlaySecurityMode) && airPlaySecurityMode == RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeString;
        }

        #endregion

        #region Applying

        /// <summary>
        /// Store every changed value (with its *ValueChanged flag), save, and apply.  Returns false when a
        /// value is not valid (nothing is changed then).
        /// </summary>
        private bool ApplyPreferences()
        {
            // Check the values first

            bool useSystemName = (this.UseSystemNameCheckBox.IsChecked == true);
            // With the system name the text box is ignored; otherwise the text is trimmed, so "
            // Lab 1 " is checked and stored as "Lab 1".
            string broadcastName = useSystemName ? Environment.MachineName : this.BroadcastNameTextBox.Text.Trim();
            // Whitespace-only text trims to empty and is rejected before any setting is touched.
            if (string.IsNullOrEmpty(broadcastName))
            {
                this.ShowInvalidValue(this.GeneralTab, this.BroadcastNameTextBox, "Please enter a name for this receiver.");
                return false;
            }

            // Normalized form: "red" becomes "#FF0000". Null means the text is not a colour; the
            // normalized string is what gets compared and stored.
            string fullscreenBackground = GetColorString(this.FullscreenBackgroundTextBox.Text);
            if (fullscreenBackground == null)
            {
                this.ShowInvalidValue(this.GeneralTab, this.FullscreenBackgroundTextBox, "Please enter the full screen background colour as #RRGGBB.");
                return false;
            }

            // Read once here and reused when storing, so the mode checked and the mode stored are
            // the same.
            RFServerWrapperAirPlaySecurityMode airPlaySecurityMode;
            bool hasAirPlaySecurityMode = TryGetChoice(this.AirPlaySecurityModeComboBox, out airPlaySecurityMode);
            string airPlayPassword = this.AirPlayPasswordBox.Password;
            // A password is required only in Password mode; in other modes the box is disabled and
            // its text is ignored when storing.
            if (hasAirPlaySecurityMode && airPlaySecurityMode == RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeString && string.IsNullOrEmpty(airPlayPassword))
            {
                this.ShowInvalidValue(this.ConnectionTab, this.AirPlayPasswordBox, "Please enter the AirPlay password.");
                return false;
            }

            bool useSpecificNetworkInterfaces = (this.UseSpecificNetworkInterfacesCheckBox.IsChecked == true);
            // Applies only when rows exist: the toggle on with an empty list passes. Example: two
            // rows, both unticked, with the toggle on is rejected.
            if (useSpecificNetworkInterfaces && this.NetworkInterfaceRows.Count > 0 && !this.NetworkInterfaceRows.Exists(row => row.IsIncluded))
            {
                this.ShowInvalidValue(this.ConnectionTab, this.NetworkInterfacesListView, "Please select at least one network interface to broadcast on.");
                return false;
            }

            string recordingBackground = GetColorString(this.RecordingBackgroundTextBox.Text);
            if (recordingBackground == null)
            {
                this.ShowInvalidValue(this.AdvancedTab, this.RecordingBackgroundTextBox, "Please enter the recording background colour as #RRGGBB.");
                return false;
            }

            int customBaseAudioPort;
            // Example: " 8000 " is trimmed and accepted; "70000", "-1" and "abc" are rejected.
            if (!int.TryParse(this.CustomBaseAudioPortTextBox.Text.Trim(), out customBaseAudioPort) || customBaseAudioPort < 0 || customBaseAudioPort > 65535)
            {
                this.ShowInvalidValue(this.AdvancedTab, this.CustomBaseAudioPortTextBox, "Please enter a port number from 0 to 65535 (0 for automatic).");
                return false;
            }

            // Store what changed

            bool settingsChanged = false;
            // Three flags choose the follow-up: settingsChanged saves and calls SettingsDidChange,
            // recordingSettingsChanged saves and updates recording, layoutChanged redoes the
            // device window layout. The bool value below is reused for each check box.
            bool recordingSettingsChanged = false;
            bool layoutChanged = false;
            bool value;

            // General

            if (useSystemName != ReflectorSettings.UseSystemName)
            {
                // Every block below follows this pattern: only a value that differs from the
                // stored one is stored, flagged and logged; flags for unchanged settings are left
                // as they were.
                ReflectorSettings.UseSystemName = useSystemName;
                ReflectorSettings.UseSystemNameValueChanged = true;
                settingsChanged = true;
                LogChange("UseSystemName", useSystemName);
            }

            if (broadcastName != ReflectorSettings.BroadcastName)
            {
                // With the system name on, broadcastName is the machine name, so the stored name
                // follows it.
                ReflectorSettings.BroadcastName = broadcastName;
                ReflectorSettings.BroadcastNameValueChanged = true;
                settingsChanged = true;
                LogChange("BroadcastName", broadcastName);
            }

            value = (this.AlwaysOnTopCheckBox.IsChecked == true);
            // The IsEnabled check skips a box locked by CheckPreferenceOverrides, so the forced
            // value is not stored as the user's.
            if (this.AlwaysOnTopCheckBox.IsEnabled && value != ReflectorSettings.AlwaysOnTop)
            {
                ReflectorSettings.AlwaysOnTop = value;
                ReflectorSettings.AlwaysOnTopValueChanged = true;
                settingsChanged = true;
                LogChange("AlwaysOnTop", value);
            }

            value = (this.ShowFrameCheckBox.IsChecked == true);
            if (value != ReflectorSettings.ShowFrame)
            {
                ReflectorSettings.ShowFrame = value;
                ReflectorSettings.ShowFrameValueChanged = true;
                settingsChanged = true;
                LogChange("ShowFrame", value);
            }

            DeviceWindow.ShowClientNameOptions showClientName;
            // When TryGetChoice fails (no selection) the setting is left untouched rather than set
            // to the enum default.
            if (TryGetChoice(this.ShowClientNameComboBox, out showClientName) && showClientName != ReflectorSettings.ShowClientName)
            {
                ReflectorSettings.ShowClientName = showClientName;
                ReflectorSettings.ShowClientNameValueChanged = true;
                settingsChanged = true;
                LogChange("ShowClientName", showClientName);
            }

            RFWinLayoutScaleMode defaultScale;
            if (TryGetChoice(this.DefaultScaleComboBox, out defaultScale) && defaultScale != ReflectorSettings.DefaultScale)
            {
                ReflectorSettings.DefaultScale = defaultScale;
                ReflectorSettings.DefaultScaleValueChanged = true;
                settingsChanged = true;
                LogChange("DefaultScale", defaultScale);
            }

            value = (this.IncludeControlWindowInAutoLayoutCheckBox.IsChecked == true);
            if (value != ReflectorSettings.IncludeControlWindowInAutoLayout)
            {
                // No ValueChanged flag here; layoutChanged triggers UpdateDeviceWindowLayout after
                // saving instead.
                ReflectorSettings.IncludeControlWindowInAutoLayout = value;
                settingsChanged = true;
                layoutChanged = true;
                LogChange("IncludeControlWindowInAutoLayout", value);
            }

            value = (this.DisplayFullscreenCheckBox.IsChecked == true);
            if (value != ReflectorSettings.DisplayFullscreen)
            {
                ReflectorSettings.DisplayFullscreen = value;
                ReflectorSettings.DisplayFullscreenValueChanged = true;
                settingsChanged = true;
                LogChange("DisplayFullscreen", value);
            }

            value = (this.UseDesktopBackgroundCheckBox.IsChecked == true);
            if (value != ReflectorSettings.UseDesktopBackground)
            {
                ReflectorSettings.UseDesktopBackground = value;
                ReflectorSettings.UseDesktopBackgroundValueChanged = true;
                settingsChanged = true;
                LogChange("UseDesktopBackground", value);
            }

            // Case-insensitive, so a stored "#ff0000" and the normalized "#FF0000" count as the
            // same colour and nothing is rewritten.
            if (!string.Equals(fullscreenBackground, ReflectorSettings.FullscreenBackground, StringComparison.OrdinalIgnoreCase))
            {
                ReflectorSettings.FullscreenBackground = fullscreenBackground;
                ReflectorSettings.FullscreenBackgroundValueChanged = true;
                settingsChanged = true;
                LogChange("FullscreenBackground", fullscreenBackground);
            }

            value = (this.ShowQuickConnectWindowOnStartupCheckBox.IsChecked == true);
            if (this.ShowQuickConnectWindowOnStartupCheckBox.IsEnabled && value != ReflectorSettings.ShowQuickConnectWindowOnStartup)
            {
                ReflectorSettings.ShowQuickConnectWindowOnStartup = value;
                ReflectorSettings.ShowQuickConnectWindowOnStartupValueChanged = true;
                settingsChanged = true;
                LogChange("ShowQuickConnectWindowOnStartup", value);
            }

            value = (this.DisableScreensaverCheckBox.IsChecked == true);
            if (value != ReflectorSettings.DisableScreensaver)
            {
                ReflectorSettings.DisableScreensaver = value;
                ReflectorSettings.DisableScreensaverValueChanged = true;
                settingsChanged = true;
                LogChange("DisableScreensaver", value);
            }

            // Connection

            RFServerWrapperDeviceStartupVisibility onConnection;
            if (TryGetChoice(this.OnConnectionComboBox, out onConnection) && onConnection != ReflectorSettings.OnConnection)
            {
                ReflectorSettings.OnConnection = onConnection;
                ReflectorSettings.OnConnectionValueChanged = true;
                settingsChanged = true;
                LogChange("OnConnection", onConnection);
            }

            // Inverted: an unchecked or indeterminate box gives DisableAirPlay true.
            value = (this.AirPlayEnabledCheckBox.IsChecked != true);
            if (this.AirPlayEnabledCheckBox.IsEnabled && value != ReflectorSettings.DisableAirPlay)
            {
                ReflectorSettings.DisableAirPlay = value;
                ReflectorSettings.DisableAirPlayValueChanged = true;
                settingsChanged = true;
                LogChange("DisableAirPlay", value);
            }

            value = (this.GoogleCastEnabledCheckBox.IsChecked != true);
            // The check box's disabled state comes from ReflectorConfigSettings.DisableGoogleCast,
            // while the stored value is DisableChromecast.
            if (this.GoogleCastEnabledCheckBox.IsEnabled && value != ReflectorSettings.DisableChromecast)
            {
                ReflectorSettings.DisableChromecast = value;
                ReflectorSettings.DisableChromecastValueChanged = true;
                settingsChanged = true;
                LogChange("DisableChromecast", value);
            }

            value = (this.MiracastEnabledCheckBox.IsChecked != true);
            if (this.MiracastEnabledCheckBox.IsEnabled && value != ReflectorSettings.DisableMiracast)
            {
                ReflectorSettings.DisableMiracast = value;
                ReflectorSettings.DisableMiracastValueChanged = true;
                settingsChanged = true;
                LogChange("DisableMiracast", value);
            }

            value = (this.SSPEnabledCheckBox.IsChecked != true);
            // CheckPreferenceOverrides does not lock this box, so there is no IsEnabled check.
            if (value != ReflectorSettings.DisableSsp)
            {
                ReflectorSettings.DisableSsp = value;
                ReflectorSettings.DisableSspValueChanged = true;
                settingsChanged = true;
                LogChange("DisableSsp", value);
            }

            if (hasAirPlaySecurityMode && airPlaySecurityMode != ReflectorSettings.AirPlaySecurityMode)
            {
                ReflectorSettings.AirPlaySecurityMode = airPlaySecurityMode;
                ReflectorSettings.AirPlaySecurityModeValueChanged = true;
                settingsChanged = true;
                LogChange("AirPlaySecurityMode", airPlaySecurityMode);
            }

            // The box is enabled only in Password mode; otherwise any typed text is ignored and
            // the stored password is kept. The log line omits the value.
            if (this.AirPlayPasswordBox.IsEnabled && airPlayPassword != (ReflectorSettings.AirPlayPassword ?? string.Empty))
            {
                ReflectorSettings.AirPlayPassword = airPlayPassword;
                ReflectorSettings.AirPlayPasswordValueChanged = true;
                settingsChanged = true;
                Logger.I(TAG, "[UX] [PREFS] AirPlayPassword changed");
            }

            RFServerWrapperSSPSecurityMode sspSecurityMode;
            if (TryGetChoice(this.SSPSecurityModeComboBox, out sspSecurityMode) && sspSecurityMode != ReflectorSettings.SSPSecurityMode)
            {
                ReflectorSettings.SSPSecurityMode = sspSecurityMode;
                ReflectorSettings.SSPSecurityModeValueChanged = true;
                settingsChanged = true;
                LogChange("SSPSecurityMode", sspSecurityMode);
            }

            RFServerWrapperOptimizeMode defaultResolution;
            if (TryGetChoice(this.DefaultResolutionComboBox, out defaultResolution) && defaultResolution != ReflectorSettings.DefaultResolution)
            {
                ReflectorSettings.DefaultResolution = defaultResolution;
                ReflectorSettings.DefaultResolutionValueChanged = true;
                settingsChanged = true;
                LogChange("DefaultResolution", defaultResolution);
            }

            bool networkInterfacesChanged = false;
            // A toggle change alone marks the interfaces as changed, so SaveNetworkInterfaces runs
            // even when no row changed.
            if (useSpecificNetworkInterfaces != ReflectorSettings.UseSpecificNetworkInterfaces)
            {
                ReflectorSettings.UseSpecificNetworkInterfaces = useSpecificNetworkInterfaces;
                ReflectorSettings.UseSpecificNetworkInterfacesValueChanged = true;
                settingsChanged = true;
                networkInterfacesChanged = true;
                LogChange("UseSpecificNetworkInterfaces", useSpecificNetworkInterfaces);
            }

            // Collect the Id of every flagged row, whatever the toggle and whether the Id is still
            // in the dictionary; they are passed on only when something changed.
            List<string> includeKeys = new List<string>();
            List<string> priorityKeys = new List<string>();
            foreach (NetworkInterfaceRow row in this.NetworkInterfaceRows)
            {
                if (MainWindow.NetworkInterfaces != null && row.Id != null && MainWindow.NetworkInterfaces.ContainsKey(row.Id))
                {
                    RFNetworkInterface networkInterface = MainWindow.NetworkInterfaces[row.Id];
                    // Interface objects are updated only with the toggle on. Example: toggle on
                    // and row A ticked off while its interface is enabled sets IsEnabled false and
                    // marks the change.
                    if (useSpecificNetworkInterfaces && (networkInterface.IsEnabled != row.IsIncluded || networkInterface.IsPreferred != row.IsPreferred))
                    {
                        networkInterface.IsEnabled = row.IsIncluded;
                        networkInterface.IsPreferred = row.IsPreferred;
                        networkInterfacesChanged = true;
                    }
                }

                if (row.IsIncluded)
                {
                    includeKeys.Add(row.Id);
                }
                if (row.IsPreferred)
                {
                    priorityKeys.Add(row.Id);
                }
            }

            // Advanced

            ReflectorSettings.RFRecordingMode recordingMode;
            // Recording settings carry no ValueChanged flags; they set recordingSettingsChanged,
            // which saves and calls UpdateServerWithRecordingSettings.
            if (TryGetChoice(this.RecordingModeComboBox, out recordingMode) && recordingMode != ReflectorSettings.RecordingMode)
            {
                ReflectorSettings.RecordingMode = recordingMode;
                recordingSettingsChanged = true;
                LogChange("RecordingMode", recordingMode);
            }

            ReflectorSettings.RFRecorderOutputVideoQuality recordingQuality;
            if (TryGetChoice(this.RecordingQualityComboBox, out recordingQuality) && recordingQuality != ReflectorSettings.RecordingQuality)
            {
                ReflectorSettings.RecordingQuality = recordingQuality;
                recordingSettingsChanged = true;
                LogChange("RecordingQuality", recordingQuality);
            }

            ReflectorSettings.RFRecordingResolution recordingResolution;
            if (TryGetChoice(this.RecordingResolutionComboBox, out recordingResolution) && recordingResolution != ReflectorSettings.RecordingResolution)
            {
                ReflectorSettings.RecordingResolution = recordingResolution;
                recordingSettingsChanged = true;
                LogChange("RecordingResolution", recordingResolution);
            }

            ReflectorSettings.RFRecordingFrameRate recordingFrameRate;
            if (TryGetChoice(this.RecordingFrameRateComboBox, out recordingFrameRate) && recordingFrameRate != ReflectorSettings.RecordingFrameRate)
            {
                ReflectorSettings.RecordingFrameRate = recordingFrameRate;
                recordingSettingsChanged = true;
                LogChange("RecordingFrameRate", recordingFrameRate);
            }

            if (!string.Equals(recordingBackground, ReflectorSettings.RecordingBackground, StringComparison.OrdinalIgnoreCase))
            {
                ReflectorSettings.RecordingBackground = recordingBackground;
                recordingSettingsChanged = true;
                LogChange("RecordingBackground", recordingBackground);
            }

            // The port belongs to the general group, not the recording one, so it goes through
            // settingsChanged and its own flag.
            if (customBaseAudioPort != ReflectorSettings.CustomBaseAudioPort)
            {
                ReflectorSettings.CustomBaseAudioPort = customBaseAudioPort;
                ReflectorSettings.CustomBaseAudioPortValueChanged = true;
                settingsChanged = true;
                LogChange("CustomBaseAudioPort", customBaseAudioPort);
            }

            LogLevel loggingLevel;
            if (TryGetChoice(this.LoggingLevelComboBox, out loggingLevel) && loggingLevel != ReflectorSettings.LoggingLevel)
            {
                // The new level is stored and flagged here; whatever acts on LoggingLevel is
                // reached through SettingsDidChange.
                ReflectorSettings.LoggingLevel = loggingLevel;
                ReflectorSettings.LoggingLevelValueChanged = true;
                settingsChanged = true;
                LogChange("LoggingLevel", loggingLevel);
            }

            // Director and Student

            value = (this.AllowReflectorRemoteDiscoveryCheckBox.IsChecked == true);
            if (value != ReflectorSettings.AllowReflectorRemoteDiscovery)
            {
                ReflectorSettings.AllowReflectorRemoteDiscovery = value;
                ReflectorSettings.AllowReflectorRemoteDiscoveryValueChanged = true;
                settingsChanged = true;
                LogChange("AllowReflectorRemoteDiscovery", value);
            }

            value = (this.AllowReflectorStudentDiscoveryCheckBox.IsChecked == true);
            if (value != ReflectorSettings.AllowReflectorStudentDiscovery)
            {
                ReflectorSettings.AllowReflectorStudentDiscovery = value;
                ReflectorSettings.AllowReflectorStudentDiscoveryValueChanged = true;
                settingsChanged = true;
                LogChange("AllowReflectorStudentDiscovery", value);
            }

            // Registry settings (stored as they are set)

            value = (this.LaunchAtLoginCheckBox.IsChecked == true);
            // Skipped when the config file or a machine-wide entry locks the box.
            if (this.LaunchAtLoginCheckBox.IsEnabled && value != ReflectorRegistrySettings.LaunchAtLogin)
            {
                ReflectorRegistrySettings.LaunchAtLogin = value;
                settingsChanged = true; // SettingsDidChange passes it to the server
                LogChange("LaunchAtLogin", value);
            }

            value = (this.UseClassicRendererCheckBox.IsChecked == true);
            if (this.UseClassicRendererCheckBox.IsEnabled && value != ReflectorRegistrySettings.UseClassicRenderer)
            {
                // Sets none of the three flags, so changing only this box is followed by no save
                // or MainWindow call.
                ReflectorRegistrySettings.UseClassicRenderer = value; // used from the next start
                LogChange("UseClassicRenderer", value);
            }

            // Save and apply

            if (settingsChanged || recordingSettingsChanged)
            {
                // One save covers both the general and the recording groups, before any MainWindow
                // follow-up runs.
                ReflectorSettings.SaveSettings();
            }

            if (networkInterfacesChanged)
            {
                // Passes the complete key lists built from the rows, not just the rows that
                // changed.
                MainWindow.SaveNetworkInterfaces(includeKeys, priorityKeys);
            }

            if (recordingSettingsChanged)
            {
                // Runs only when a recording setting changed.
                MainWindow.UpdateServerWithRecordingSettings(null, null);
            }

            if (settingsChanged)
            {
                // Runs only when a general setting, including LaunchAtLogin, changed.
                MainWindow.MainWindowInstance.SettingsDidChange(true);
            }

            if (layoutChanged)
            {
                MainWindow.UpdateDeviceWindowLayout(true);
            }

            // Reload so the controls show the stored forms (trimmed name, #RRGGBB colours),
            // reapply overrides and rebuild the interface rows.
            this.LoadPreferences();

            return true;
        }

        /// <summary>
        /// Switches to the tab holding the control, shows a message owned by this window, and
        /// focuses the control once the message is closed.
        /// </summary>
        private void ShowInvalidValue(TabItem tab, Control control, string message)
        {
            Logger.I(TAG, "[UX] [PREFS] Value not valid: " + message);

            this.PreferencesTabControl.SelectedItem = tab;

            MessageWindow messageWindow = new MessageWindow(message);
            messageWindow.Owner = this;
            messageWindow.ShowDialog();

            control.Focus();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The label is what the box shows; the value rides along boxed in Tag.
        /// </summary>
        private static void AddChoice(ComboBox comboBox, string label, object value)
        {
            ComboBoxItem item = new ComboBoxItem();
            item.Content = label;
            item.Tag = value;
            comboBox.Items.Add(item);
        }

        private static void SelectChoice(ComboBox comboBox, object value)
        {
            // Cleared first so a value matching no item leaves nothing selected instead of the
            // previous choice.
            comboBox.SelectedIndex = -1;

            foreach (ComboBoxItem item in comboBox.Items)
            {
                // object.Equals on boxed enums needs the same type and value; with duplicate Tags
                // the first item wins.
                if (object.Equals(item.Tag, value))
                {
                    comboBox.SelectedItem = item;
                    return;
                }
            }
        }

        private static bool TryGetChoice<T>(ComboBox comboBox, out T value)
        {
            ComboBoxItem item = comboBox.SelectedItem as ComboBoxItem;
            // A null Tag or a Tag of another type gives false with default(T), and callers then
            // leave the setting unchanged.
            if (item != null && item.Tag is T)
            {
                value = (T)item.Tag;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// A forced check box shows the forced value and cannot be changed; otherwise it is left as it is.
        /// </summary>
        private static void SetForcedCheckBox(CheckBox checkBox, bool isForced, bool forcedValue)
        {
            // When not forced IsChecked is left as it is and the box is only re-enabled, undoing
            // an earlier lock.
            if (isForced)
            {
                checkBox.IsChecked = forcedValue;
            }

            checkBox.IsEnabled = !isForced;
        }

        /// <summary>
        /// A colour as #RRGGBB, or null when the text is not a colour.
        /// </summary>
        private static string GetColorString(string text)
        {
            // Null, empty or whitespace text is rejected without trying to convert it.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                // Accepts colour names and hex forms; text it cannot read throws, which the catch
                // turns into null. Alpha is dropped: "#80FF0000" gives "#FF0000".
                object converted = ColorConverter.ConvertFromString(text.Trim());
                // Any result that is not a Color also ends as null.
                if (converted is Color)
                {
                    Color color = (Color)converted;
                    return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
                }
            }
            catch (Exception)
            {
                // Not a colour
            }

            return null;
        }

        private static void LogChange(string name, object value)
        {
            // Null prints "[null]"; enums print their member name and bools "True" or "False".
            Logger.I(TAG, "[UX] [PREFS] " + name + " set to " + (value == null ? "[null]" : value.ToString()));
        }

        #endregion
    }
}
