/*
 * Application object: the constructor reads a config flag and builds the shared branding brush,
 * and Startup fills the shared SquirrelsWindowsEnvironment settings before checking for another
 * running instance. Both unhandled-exception handlers go through GracefullyHandleException, which
 * writes a timestamped log, shows a modal message and then lets the handler shut the application
 * down. The updater is created lazily on the first update check. Its endpoints depend on OS
 * bitness and a QA config setting, and its InstallingUpdate event closes MainWindow. The class
 * also caches the window icon and builds resource URIs for product-variant images that the windows
 * use.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Check reflector config file for control of debug menu options
            bool forceShowDebugMenu = false;
            // If parsing fails, the flag falls back to false.
            if (!SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(ConfigurationManager.AppSettings.Get("ShowDebugMenuOptions"), out forceShowDebugMenu))
                forceShowDebugMenu = false;

            // ColorConverter parses the "#RRGGBB" constant, and the brush is stored in a static
            // field so any window can share it.
            BrandingBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(App.BRANDINGCOLOR));
        }

        const string TAG = "App";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Hooked first, so exceptions raised later in startup also reach the logging handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            SquirrelsWPFObjects.SquirrelsSettings.AppName = APPNAME;
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AppCurrent = Application.Current;
            // Reads the first GuidAttribute on the executing assembly. If the assembly has none,
            // GetValue(0) on the empty array throws.
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AppGuid = ((GuidAttribute)(Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0))).Value.ToString();
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AppName = APPNAME;
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.LogStartup = ReflectorConfigSettings.LogStartup;
            // Registers related installed applications with the shared environment. One identifier
            // is added both with and without braces.
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AltApps.Add(new SquirrelsWPFObjects.InstalledApp("7FDECF70-A30E-4736-9819-586B35F28652", "Reflector 2", "Reflector2"));
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AltApps.Add(new SquirrelsWPFObjects.InstalledApp("{7FDECF70-A30E-4736-9819-586B35F28652}", "Reflector 2", "Reflector2"));
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AltApps.Add(new SquirrelsWPFObjects.InstalledApp("{E79BB2CD-7644-4543-A180-117F91C2441D}", "Reflector 2", "Reflector2"));
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AltApps.Add(new SquirrelsWPFObjects.InstalledApp("72C37D03-61B4-4927-9405-BD71CBFDAF45", "Reflector 3", "Reflector3"));
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AltApps.Add(new SquirrelsWPFObjects.InstalledApp("623CCAEF-9E57-466B-A3F1-0037D044FF83", App.APPNAME, App.APPSHORTNAME));
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AltApps.Add(new SquirrelsWPFObjects.InstalledApp("1C9E4918-E000-43BD-8839-70FAB2CAE306", "Reflector Teacher", "ReflectorTeacher"));
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.AltApps.Add(new SquirrelsWPFObjects.InstalledApp("C29701B3-83DF-41F8-81B0-C3839F576727", "Ditto Receiver", "DittoReceiver"));
            // Runs only after every environment setting above has been assigned.
            SquirrelsWPFObjects.SquirrelsWindowsEnvironment.ClearStartupLog();

            // When another instance is found, startup returns early and leaves AllowToOpen false.
            // The message-window icon is then never assigned.
            if (CheckForOtherOpenInstances())
                return;

            SquirrelsWPFControls.MessageWindow.WindowIcon = GetIcon();
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [App] Detected application session ending.  Closing.");
            // All closing work for this case is delegated to MainWindow.
            Reflector.MainWindow.CloseBecauseOfAppSessionEnding();
        }

        /// <summary>
        /// Hooked in InitializeUpdater, so an update install closes the main window through
        /// MainWindow's own path.
        /// </summary>
        private static void UpdaterInstance_InstallingUpdate(object sender, RoutedEventArgs e)
        {
            Reflector.MainWindow.CloseBecauseOfUpdating();
        }

        #region Error Handling

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and may not be an Exception, so a placeholder is
            // used to keep the log and message path working.
            Exception exception = e.ExceptionObject as Exception ?? new Exception("UNHANDLED EXCEPTION FROM CURRENT DOMAIN");
            GracefullyHandleException(exception);
            // ShowDialog inside the handler blocks, so shutdown happens only after the user
            // dismisses the message.
            App.Current.Shutdown();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception exception = e.Exception;
            if (exception == null)
                exception = new Exception("UNHANDLED EXCEPTION FROM DISPATCHER");
            GracefullyHandleException(exception);
            // Marking the exception handled stops WPF's default crash handling, and the explicit
            // shutdown that follows still ends the application.
            e.Handled = true;
            App.Current.Shutdown();
        }

        /// <summary>
        /// Appends the exception chain to a log file in the default output directory, then shows a
        /// topmost modal error message. Null input and the limit on open messages both return
        /// before anything is logged or shown.
        /// </summary>
        private void GracefullyHandleException(Exception exception)
        {
            if (exception == null)
                return;
            // Once three messages are open, further exceptions are neither logged nor shown.
            if (OpenExceptionMessageCount >= MAXOPENEXCEPTIONMESSAGECOUNT)
                return;

            DateTime errorTime = DateTime.Now;

            // Save a log file
            string fileName = "Reflector4Error_" + errorTime.ToString(@"yyyyMMddHHmmss") + ".log";
            // The file name carries the time to the second in yyyyMMddHHmmss form. The writer
            // opens in append mode, so two errors in the same second share one file.
            string path = System.IO.Path.Combine(SquirrelsWPFObjects.SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(ReflectorRegistrySettings.UseRoamingFolder), fileName);
            using (TextWriter writer = new StreamWriter(path, true))
            {
                writer.WriteLine("The error time: " + errorTime.ToShortDateString() + " " + errorTime.ToShortTimeString());
                // Walks the InnerException chain and writes one "Exception:" line per level until
                // it reaches null.
                while (exception != null)
                {
                    writer.WriteLine("Exception: " + exception.ToString());
                    exception = exception.InnerException;
                }
            }

            // Prepare the error message to show
            SquirrelsWPFControls.MessageWindow m = new SquirrelsWPFControls.MessageWindow("Reflector 4 has encountered an error and must now close. A log has been created at " + path);

            Application sysApp = App.Current;

            // If MainWindow is not yet created, there is no need to set the owner!
            if (sysApp.MainWindow != null && sysApp.MainWindow.GetType() == typeof(MainWindow))
            {
                // The main window is only used as owner when it is actually visible. A hidden or
                // missing main window leaves Owner null.
                MainWindow mainWindow = (MainWindow)sysApp.MainWindow;
                if (mainWindow != null)
                {
                    // The main window might have been created but hidden
                    if (mainWindow.IsVisible == true)
                    {
                        m.Owner = mainWindow;
                    }
                }
            }

            // With no owner, the message centres on the screen. Otherwise the owner is shown and
            // activated so the dialog appears in front of it.
            if (m.Owner == null)
            {
                m.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // Unhide owner
                if (!m.Owner.IsVisible)
                    m.Owner.Show();
                if (!m.Owner.IsActive)
                    m.Owner.Activate();
            }

            // Counts the dialogs currently open, which MAXOPENEXCEPTIONMESSAGECOUNT limits. The
            // matching decrement runs after ShowDialog returns.
            OpenExceptionMessageCount++;

            try
            {
                // Topmost keeps the error message above any other windows while it is shown.
                m.Topmost = true;
                m.ShowDialog();
                OpenExceptionMessageCount--;
            }
            catch
            { }
        }

        #endregion

        /// <summary>
        /// Returns true when another instance is running, and stores the inverse in AllowToOpen for
        /// other code to read.
        /// </summary>
        private bool CheckForOtherOpenInstances()
        {
            AllowToOpen = !SquirrelsWPFObjects.SquirrelsWindowsEnvironment.CheckForOtherOpenInstances();
            return !AllowToOpen;
        }

        /// <summary>
        /// Number of error messages allowed on screen at the same time.
        /// </summary>
        const int MAXOPENEXCEPTIONMESSAGECOUNT = 3;

        /// <summary>
        /// Synchronous check that returns whether the updater started an update. Any exception is
        /// logged and reported as false.
        /// </summary>
        static internal bool CheckForUpdates(bool forceCheck)
        {
            InitializeUpdater();
            bool initiatedUpdate = false;
            try
            {
                initiatedUpdate = UpdaterInstance.CheckForUpdates(forceCheck);
            }
            catch (Exception e)
            {
                Squirrels.Logger.I(TAG, "[UX] [Update] Unable to check for update. Exception: " + e.Message);
                initiatedUpdate = false;
            }

            return initiatedUpdate;
        }

        /// <summary>
        /// Hands the UI dispatcher to the updater before starting the check. Only exceptions thrown
        /// while starting the check are caught and logged here.
        /// </summary>
        static internal void CheckForUpdatesAsync(Dispatcher uiThreadDispatcher, bool forceCheck)
        {
            InitializeUpdater();
            try
            {
                UpdaterInstance.UiThreadDispatcher = uiThreadDispatcher;
                UpdaterInstance.CheckForUpdatesAsync(forceCheck);
            }
            catch (Exception e)
            {
                Squirrels.Logger.I(TAG, "[UX] [Update] Unable to check for update asynchronously. Exception: " + e.Message);
            }
        }

        internal static string GetAppVersion()
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return " " + versionInfo.FileMajorPart.ToString() + "." + versionInfo.FileMinorPart.ToString() + "." + versionInfo.FileBuildPart.ToString() + " (" + versionInfo.FileVersion + ")";
        }

        internal static string GetBackupPurchaseURL()
        {
            return App.BACKUPPURCHASEURL;
        }

        internal static string GetHelpUrl()
        {
            return App.HELPURL;
        }

        /// <summary>
        /// The icon is loaded on the first call and reused afterwards. Windows and the updater all
        /// share this one instance.
        /// </summary>
        internal static System.Windows.Media.ImageSource GetIcon()
        {
            if (CachedIcon == null)
            {
                CachedIcon = GetProductVariantImageSource("Icon.ico");
            }

            return CachedIcon;
        }

        /// <summary>
        /// Null or whitespace input returns null. Otherwise the image is loaded from a pack
        /// resource URI under Resources/Product-Variants/&lt;APPNAME&gt;/ in the executing
        /// assembly.
        /// </summary>
        internal static ImageSource GetProductVariantImageSource(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;
            return BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Product-Variants/" + App.APPNAME + @"/" + path, UriKind.RelativeOrAbsolute));
        }

        #region Updater
        /// <summary>
        /// Four endpoint pairs: 32- or 64-bit OS combined with production or QA, each pairing a
        /// manifest address with a statistics address.
        /// </summary>
        const string UPDATEURL32 = @"https://updates-prod.example/Reflector4/Windows/Reflector4-32.xml";
        const string UPDATEURL64 = @"https://updates-prod.example/Reflector4/Windows/Reflector4-64.xml";

        const string UPDATESTATSURL32 = @"https://updates-prod.example/Reflector4/Windows/updateCheck32/";
        const string UPDATESTATSURL64 = @"https://updates-prod.example/Reflector4/Windows/updateCheck64/";

        const string UPDATEURL32QA = @"https://updates-qa.example/Reflector4/Windows/Reflector4-32.xml";
        const string UPDATEURL64QA = @"https://updates-qa.example/Reflector4/Windows/Reflector4-64.xml";

        const string UPDATESTATSURL32QA = @"https://updates-qa.example/Reflector4/Windows/updateCheck32/";
        const string UPDATESTATSURL64QA = @"https://updates-qa.example/Reflector4/Windows/updateCheck64/";
        /// <summary>
        /// Stays null until InitializeUpdater first runs.
        /// </summary>
        static SquirrelsWPFUpdater.SquirrelsUpdater UpdaterInstance;

        /// <summary>
        /// Creates the updater once, guarded by UpdaterInitialized. For example, a 64-bit OS with
        /// UseQAEndpoints set selects UPDATEURL64QA and UPDATESTATSURL64QA.
        /// </summary>
        static void InitializeUpdater()
        {
            if (!UpdaterInitialized)
            {
                string address = null;
                string statsUrl = null;
                if (SquirrelsWPFObjects.SquirrelsWindowsEnvironment.Is64BitOs)
                {
                    if (ReflectorConfigSettings.UseQAEndpoints)
                    {
                        address = UPDATEURL64QA;
                        statsUrl = UPDATESTATSURL64QA;
                    } else
                    {
                        address = UPDATEURL64;
                        statsUrl = UPDATESTATSURL64;
                    }
                }
                else
                {
                    if (ReflectorConfigSettings.UseQAEndpoints)
                    {
                        address = UPDATEURL32QA;
                        statsUrl = UPDATESTATSURL32QA;
                    }
                    else
                    {
                        address = UPDATEURL32;
                        statsUrl = UPDATESTATSURL32;
                    }
                }
                UpdaterInstance = new SquirrelsWPFUpdater.SquirrelsUpdater(address, Assembly.GetEntryAssembly(), true, statsUrl, GetIcon());
                // The application takes over closing during an install. The InstallingUpdate
                // handler hooked below performs that close through MainWindow.
                UpdaterInstance.AppWillHandleClosing = true;
                UpdaterInstance.ForceTLS12 = true;
                UpdaterInstance.InstallingUpdate += UpdaterInstance_InstallingUpdate;
                SquirrelsWPFUpdater.SquirrelsUpdater.SupportContact = "support@support.example";
                // Set last, so the flag turns true only after the updater has been fully
                // configured.
                UpdaterInitialized = true;
            }
        }

        static bool UpdaterInitialized = false;
        #endregion

        internal const string UNKNOWNDEVICEID = "UNKNOWNDEVICE";

        static ImageSource CachedIcon = null;
        /// <summary>
        /// Increased before an error dialog is shown and decreased after ShowDialog returns.
        /// </summary>
        static int OpenExceptionMessageCount = 0;

        const string BACKUPPURCHASEURL = @"https://store.example/#buy-reflector";
        /// <summary>
        /// Written by CheckForOtherOpenInstances, and false means another instance was detected.
        /// </summary>
        internal static bool AllowToOpen = true;
        const string HELPURL = @"http://support.example/reflector/support/source/in-app";
        internal const string APPNAME = @"Reflector 4";
        internal const string APPSHORTNAME = @"Reflector4";
        // The official Cyranor color for this app.
        internal const string BRANDINGCOLOR = @"#D60080";

        /// <summary>
        /// Assigned in the constructor from BRANDINGCOLOR.
        /// </summary>
        internal static SolidColorBrush BrandingBrush;

        internal const string REGSUBDIR = @"Software\Squirrels\Reflector 4";

        internal static bool UseClassicRenderer = false;
    }
}
