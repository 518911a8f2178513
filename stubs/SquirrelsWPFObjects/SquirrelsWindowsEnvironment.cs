// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsWindowsEnvironment, facts
// about the app, Windows and the machine (version, 64-bit, memory, CPU, screens, taskbar), command-line parsing, the
// single-instance check that hands a second launch's command line to the running instance, the output folder and
// the startup log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsWindowsEnvironment
    {
        public enum TaskbarPosition
        {
            Unknown,
            Left,
            Top,
            Right,
            Bottom
        }

        public enum WindowsVersions
        {
            WindowsVista,
            Windows7
        }

        private const string PassedCommandLineArgsFileName = "PassedCommandLineArgs.txt";

        private static readonly object StartupLogLock = new object();

        // Held for the life of the process: while it exists, later launches know an instance is running.
        private static Mutex InstanceMutex;

        /// <summary>Related applications (other versions and variants) that must not run beside this one.</summary>
        public static List<InstalledApp> AltApps { get; } = new List<InstalledApp>();

        /// <summary>The app's Application (kept as object so that the class loads where WPF is absent).</summary>
        public static object AppCurrent { get; set; }

        /// <summary>The app's GUID; names the single-instance mutex.</summary>
        public static string AppGuid { get; set; }

        /// <summary>The app's name; names its folders.</summary>
        public static string AppName { get; set; }

        public static string AppVersion { get; set; }

        /// <summary>When true, library log lines are also written to the startup log in the output folder.</summary>
        public static bool LogStartup { get; set; }

        public static bool Is64BitOs
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static bool Is64BitProcess
        {
            get { return Environment.Is64BitProcess; }
        }

        public static string CurrentDirectory
        {
            get { return Environment.CurrentDirectory; }
        }

        /// <summary>The real Windows version (not the one Windows reports to programs without a compatibility manifest).</summary>
        public static OperatingSystem OsVersion
        {
            get
            {
                Version real = GetRealOsVersion();
                OperatingSystem reported = Environment.OSVersion;
                if (real == null || (reported.Version.Major == real.Major && reported.Version.Minor == real.Minor && reported.Version.Build == real.Build))
                {
                    return reported;
                }
                return new OperatingSystem(PlatformID.Win32NT, real);
            }
        }

        /// <summary>Product name, release and build, e.g. "Windows 10 Pro 22H2 (build 19045)".</summary>
        public static string OsVersionDescription
        {
            get
            {
                const string currentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                string product = SquirrelsWindowsRegistry.Read(RegistryRootKeys.LOCAL_MACHINE, currentVersionKey, "ProductName");
                string release = SquirrelsWindowsRegistry.Read(RegistryRootKeys.LOCAL_MACHINE, currentVersionKey, "DisplayVersion")
                                 ?? SquirrelsWindowsRegistry.Read(RegistryRootKeys.LOCAL_MACHINE, currentVersionKey, "ReleaseId");
                string build = SquirrelsWindowsRegistry.Read(RegistryRootKeys.LOCAL_MACHINE, currentVersionKey, "CurrentBuild");

                string description = string.IsNullOrEmpty(product) ? Environment.OSVersion.VersionString : product;
                if (!string.IsNullOrEmpty(release))
                {
                    description += " " + release;
                }
                if (!string.IsNullOrEmpty(build))
                {
                    description += " (build " + build + ")";
                }
                return description;
            }
        }

        /// <summary>Installed physical memory in bytes (0 when unknown).</summary>
        public static ulong Memory
        {
            get
            {
                Win32.MEMORYSTATUSEX status = new Win32.MEMORYSTATUSEX();
                status.dwLength = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32.MEMORYSTATUSEX));
                return Win32.GlobalMemoryStatusEx(ref status) ? status.ullTotalPhys : 0;
            }
        }

        /// <summary>Physical processor cores (logical processors when WMI cannot tell).</summary>
        public static int NumberOfProcessorCores
        {
            get
            {
                try
                {
                    int cores = 0;
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT NumberOfCores FROM Win32_Processor"))
                    {
                        foreach (ManagementBaseObject processor in searcher.Get())
                        {
                            cores += Convert.ToInt32(processor["NumberOfCores"]);
                        }
                    }
                    if (cores > 0)
                    {
                        return cores;
                    }
                }
                catch (Exception ex) when (ex is ManagementException || ex is System.Runtime.InteropServices.COMException || ex is UnauthorizedAccessException)
                {
                    SquirrelsCommonLogger.WriteLine("[ENV] Unable to count processor cores: " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                }
                return Environment.ProcessorCount;
            }
        }

        /// <summary>Processor speed in MHz (0 when unknown).</summary>
        public static uint CpuSpeed
        {
            get
            {
                uint speed;
                return uint.TryParse(SquirrelsWindowsRegistry.Read(RegistryRootKeys.LOCAL_MACHINE, @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "~MHz"), out speed) ? speed : 0;
            }
        }

        /// <summary>Processor name, e.g. "Intel(R) Core(TM) i7 ...".</summary>
        public static string CpuType
        {
            get { return SquirrelsWindowsRegistry.Read(RegistryRootKeys.LOCAL_MACHINE, @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString")?.Trim() ?? string.Empty; }
        }

        public static string SystemManufacturer
        {
            get { return SquirrelsWindowsRegistry.Read(RegistryRootKeys.LOCAL_MACHINE, @"HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer") ?? string.Empty; }
        }

        public static string SystemModel
        {
            get { return SquirrelsWindowsRegistry.Read(RegistryRootKeys.LOCAL_MACHINE, @"HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName") ?? string.Empty; }
        }

        /// <summary>AppName, or the entry assembly's name when the app has set none; names the app's folders.</summary>
        internal static string AppFolderName
        {
            get { return string.IsNullOrWhiteSpace(AppName) ? (System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Squirrels") : AppName; }
        }

        internal static string PassedCommandLineArgsFilePath
        {
            get { return Path.Combine(GetAppFolder(Environment.SpecialFolder.LocalApplicationData), PassedCommandLineArgsFileName); }
        }

        /// <summary>True when the running Windows is at least the given version.</summary>
        public static bool CheckOsVersionMeetsMinimum(WindowsVersions minimumVersion)
        {
            Version minimum = minimumVersion == WindowsVersions.Windows7 ? new Version(6, 1) : new Version(6, 0);
            Version current = GetRealOsVersion() ?? Environment.OSVersion.Version;
            return new Version(current.Major, current.Minor) >= minimum;
        }

        /// <summary>True when the process runs with administrator rights.</summary>
        public static bool CheckIsUserAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>A stable ID of this machine (Windows' MachineGuid), or null when it cannot be read.</summary>
        public static string GetDeviceId()
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                {
                    return key?.GetValue("MachineGuid") as string;
                }
            }
            catch (Exception ex) when (ex is System.Security.SecurityException || ex is UnauthorizedAccessException || ex is IOException)
            {
                SquirrelsCommonLogger.WriteLine("[ENV] Unable to read the machine ID: " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                return null;
            }
        }

        /// <summary>Parses command-line arguments into upper-case names and values. An argument is "name" or
        /// "name{separator}value" (e.g. "/REGISTER?XXXX-XXXX"), with any leading '/' or '-' and any URI scheme
        /// ("reflector4://") dropped; the program's own path is skipped.</summary>
        public static Dictionary<string, string> ParseCommandlineArguments(string[] passedCommandLineArgs, string separator)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (passedCommandLineArgs == null)
            {
                return result;
            }

            foreach (string rawArgument in passedCommandLineArgs)
            {
                if (string.IsNullOrWhiteSpace(rawArgument) || rawArgument.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string argument = rawArgument.Trim();
                int schemeEnd = argument.IndexOf("://", StringComparison.Ordinal);
                if (schemeEnd > 0)
                {
                    argument = argument.Substring(schemeEnd + 3);
                }
                argument = argument.TrimStart('/', '-').TrimEnd('/');

                string name = argument;
                string value = string.Empty;
                int separatorIndex = string.IsNullOrEmpty(separator) ? -1 : argument.IndexOf(separator, StringComparison.Ordinal);
                if (separatorIndex >= 0)
                {
                    name = argument.Substring(0, separatorIndex);
                    value = Uri.UnescapeDataString(argument.Substring(separatorIndex + separator.Length));
                }

                name = name.Trim().ToUpperInvariant();
                if (name.Length > 0)
                {
                    result[name] = value;
                }
            }
            return result;
        }

        /// <summary>True when this app (or one of AltApps) is already running. A running instance of this app is handed
        /// this process's command line (SquirrelsSettings.RetrievePassedCommandLineArgs reads it) so it can come to the
        /// front and act on it; for a running alternative app the user is told to close it.</summary>
        public static bool CheckForOtherOpenInstances()
        {
            WriteStartupLog("[ENV] " + AppName + " " + AppVersion + " (" + AppGuid + ") checking for other instances");
            string mutexName = @"Local\" + (string.IsNullOrWhiteSpace(AppGuid) ? (AppName ?? "SquirrelsApp") : AppGuid) + "_Instance";
            bool createdNew;
            Mutex mutex = new Mutex(true, mutexName, out createdNew);
            int parentId = createdNew ? -1 : GetParentProcessId();
            if (!createdNew && IsSameProgram(parentId))
            {
                // Started by the running instance as it restarts: wait for it to finish closing.
                WriteStartupLog("[ENV] Started by a closing instance; waiting for it to exit.");
                try
                {
                    createdNew = mutex.WaitOne(TimeSpan.FromSeconds(30));
                }
                catch (AbandonedMutexException)
                {
                    createdNew = true;
                }
            }
            if (!createdNew)
            {
                mutex.Dispose();
                WriteStartupLog("[ENV] Another instance is running; handing it the command line.");
                HandCommandLineToRunningInstance(Environment.GetCommandLineArgs());
                return true;
            }
            InstanceMutex = mutex;
            DeleteFile(PassedCommandLineArgsFilePath);

            int ownId = Process.GetCurrentProcess().Id;
            foreach (InstalledApp app in AltApps)
            {
                if (app == null || string.IsNullOrWhiteSpace(app.AppShortName))
                {
                    continue;
                }

                Process[] running = Process.GetProcessesByName(app.AppShortName).Concat(Process.GetProcessesByName(app.AppName ?? string.Empty)).ToArray();
                bool otherIsRunning = running.Any(process => process.Id != ownId && process.Id != parentId);
                foreach (Process process in running)
                {
                    process.Dispose();
                }

                if (otherIsRunning)
                {
                    WriteStartupLog("[ENV] " + app.AppName + " is running.");
                    MessageBox.Show(app.AppName + " is already running on this computer. Please quit it before starting " + (AppName ?? "this application") + ".",
                        AppName ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
                    InstanceMutex.ReleaseMutex();
                    InstanceMutex.Dispose();
                    InstanceMutex = null;
                    return true;
                }
            }

            WriteStartupLog("[ENV] No other instance is running.");
            return false;
        }

        /// <summary>Where the app writes its logs and output files (created when missing): LocalApplicationData\Squirrels\&lt;app name&gt;,
        /// or ApplicationData\Squirrels\&lt;app name&gt; (roaming) when asked; the native server keeps its data and log there too.</summary>
        public static string GetDefaultOutputFileDirectory(bool useRoamingFolder)
        {
            string folder = GetAppFolder(useRoamingFolder ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Deletes the startup log.</summary>
        public static void ClearStartupLog()
        {
            lock (StartupLogLock)
            {
                DeleteFile(GetStartupLogPath());
            }
        }

        /// <summary>Extent of all screens (WPF units), the primary screen's taskbar side and size, and the number of screens.</summary>
        public static void CheckDisplaySizes(out double maxScreenTop, out double maxScreenBottom, out double maxScreenLeft, out double maxScreenRight, out TaskbarPosition primaryScreenTaskbarPosition, out double primaryScreenTaskbarSize, out int numberOfDisplays)
        {
            double scale = GetSystemDpiScale();
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;

            numberOfDisplays = screens.Length;
            maxScreenTop = screens.Min(screen => screen.Bounds.Top) / scale;
            maxScreenBottom = screens.Max(screen => screen.Bounds.Bottom) / scale;
            maxScreenLeft = screens.Min(screen => screen.Bounds.Left) / scale;
            maxScreenRight = screens.Max(screen => screen.Bounds.Right) / scale;

            System.Windows.Forms.Screen primary = System.Windows.Forms.Screen.PrimaryScreen;
            System.Drawing.Rectangle bounds = primary.Bounds;
            System.Drawing.Rectangle work = primary.WorkingArea;
            if (work.Top > bounds.Top)
            {
                primaryScreenTaskbarPosition = TaskbarPosition.Top;
                primaryScreenTaskbarSize = (work.Top - bounds.Top) / scale;
            }
            else if (work.Bottom < bounds.Bottom)
            {
                primaryScreenTaskbarPosition = TaskbarPosition.Bottom;
                primaryScreenTaskbarSize = (bounds.Bottom - work.Bottom) / scale;
            }
            else if (work.Left > bounds.Left)
            {
                primaryScreenTaskbarPosition = TaskbarPosition.Left;
                primaryScreenTaskbarSize = (work.Left - bounds.Left) / scale;
            }
            else if (work.Right < bounds.Right)
            {
                primaryScreenTaskbarPosition = TaskbarPosition.Right;
                primaryScreenTaskbarSize = (bounds.Right - work.Right) / scale;
            }
            else
            {
                // Auto-hidden or hidden taskbar: it takes no room, but still has a side.
                primaryScreenTaskbarPosition = GetTaskbarEdge();
                primaryScreenTaskbarSize = 0;
            }
        }

        /// <summary>Scale of the screen against a 1920 x 1080 layout: the smaller of width / 1920 and height / 1080,
        /// with the screen's size in WPF units (the primary screen when none is given).</summary>
        public static double GetScreenSizingScaleFactor(System.Windows.Forms.Screen screen, out double screenWidth, out double screenHeight)
        {
            if (screen == null)
            {
                screen = System.Windows.Forms.Screen.PrimaryScreen;
            }

            double scale = GetSystemDpiScale();
            screenWidth = screen.Bounds.Width / scale;
            screenHeight = screen.Bounds.Height / scale;
            if (screenWidth <= 0 || screenHeight <= 0)
            {
                return 1;
            }
            return Math.Min(screenWidth / 1920.0, screenHeight / 1080.0);
        }

        /// <summary>True when the taskbar is hidden (e.g. by ShowTaskbar(false)).</summary>
        public static bool GetIsTaskbarHidden()
        {
            IntPtr taskbar = Win32.FindWindow("Shell_TrayWnd", null);
            return taskbar != IntPtr.Zero && !Win32.IsWindowVisible(taskbar);
        }

        /// <summary>Shows or hides the taskbar on every screen.</summary>
        public static void ShowTaskbar(bool show)
        {
            int command = show ? Win32.SW_SHOW : Win32.SW_HIDE;
            IntPtr taskbar = Win32.FindWindow("Shell_TrayWnd", null);
            if (taskbar != IntPtr.Zero)
            {
                Win32.ShowWindow(taskbar, command);
            }

            IntPtr secondary = IntPtr.Zero;
            while ((secondary = Win32.FindWindowEx(IntPtr.Zero, secondary, "Shell_SecondaryTrayWnd", null)) != IntPtr.Zero)
            {
                Win32.ShowWindow(secondary, command);
            }
        }

        internal static void WriteStartupLog(string line)
        {
            if (!LogStartup || line == null)
            {
                return;
            }

            lock (StartupLogLock)
            {
                try
                {
                    File.AppendAllText(GetStartupLogPath(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line + Environment.NewLine);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    Trace.WriteLine("[ENV] Unable to write the startup log: " + ex.Message);
                }
            }
        }

        internal static double GetSystemDpiScale()
        {
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return graphics.DpiX > 0 ? graphics.DpiX / 96.0 : 1.0;
            }
        }

        private static void HandCommandLineToRunningInstance(string[] args)
        {
            try
            {
                string path = PassedCommandLineArgsFilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string temporaryPath = path + "." + Process.GetCurrentProcess().Id + ".tmp";
                File.WriteAllLines(temporaryPath, args);
                if (File.Exists(path))
                {
                    File.Replace(temporaryPath, path, null);
                }
                else
                {
                    File.Move(temporaryPath, path);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                WriteStartupLog("[ENV] Unable to hand the command line to the running instance: " + ex.Message);
            }
        }

        private static int GetParentProcessId()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = " + Process.GetCurrentProcess().Id))
                {
                    foreach (ManagementBaseObject process in searcher.Get())
                    {
                        return Convert.ToInt32(process["ParentProcessId"]);
                    }
                }
            }
            catch (Exception ex) when (ex is ManagementException || ex is System.Runtime.InteropServices.COMException || ex is UnauthorizedAccessException)
            {
                WriteStartupLog("[ENV] Unable to find the parent process: " + ex.Message);
            }
            return -1;
        }

        private static bool IsSameProgram(int processId)
        {
            if (processId <= 0)
            {
                return false;
            }

            try
            {
                using (Process other = Process.GetProcessById(processId))
                using (Process own = Process.GetCurrentProcess())
                {
                    return string.Equals(other.ProcessName, own.ProcessName, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (ArgumentException)
            {
                // The parent has already exited.
                return false;
            }
        }

        private static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                WriteStartupLog("[ENV] Unable to delete " + path + ": " + ex.Message);
            }
        }

        private static string GetStartupLogPath()
        {
            return Path.Combine(GetDefaultOutputFileDirectory(false), (AppName ?? "App") + " Startup.log");
        }

        private static string GetAppFolder(Environment.SpecialFolder root)
        {
            return Path.Combine(Environment.GetFolderPath(root), "Squirrels", AppFolderName);
        }

        private static Version GetRealOsVersion()
        {
            try
            {
                Win32.OSVERSIONINFOEX info = new Win32.OSVERSIONINFOEX();
                info.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32.OSVERSIONINFOEX));
                if (Win32.RtlGetVersion(ref info) == 0)
                {
                    return new Version(info.dwMajorVersion, info.dwMinorVersion, info.dwBuildNumber);
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Trace.WriteLine("[ENV] RtlGetVersion is not available: " + ex.Message);
            }
            return null;
        }

        private static TaskbarPosition GetTaskbarEdge()
        {
            Win32.APPBARDATA data = new Win32.APPBARDATA();
            data.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32.APPBARDATA));
            if (Win32.SHAppBarMessage(Win32.ABM_GETTASKBARPOS, ref data) == IntPtr.Zero)
            {
                return TaskbarPosition.Unknown;
            }

            switch (data.uEdge)
            {
                case Win32.ABE_LEFT:
                    return TaskbarPosition.Left;
                case Win32.ABE_TOP:
                    return TaskbarPosition.Top;
                case Win32.ABE_RIGHT:
                    return TaskbarPosition.Right;
                case Win32.ABE_BOTTOM:
                    return TaskbarPosition.Bottom;
                default:
                    return TaskbarPosition.Unknown;
            }
        }
    }
}
