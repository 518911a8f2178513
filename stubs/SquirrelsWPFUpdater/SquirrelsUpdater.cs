// Stand-in for the maker's SquirrelsWPFUpdater library (not served by any registry): SquirrelsUpdater, the app's update
// client. The maker's update server is not rebuilt: the client fetches the update feed at the address the app gives
// (HTTP GET) and reads it as XML, taking the first "version" element or attribute (the newest version) and the first
// "url" (or "downloadUrl") element or attribute (an https address of the installer), plus an optional "sha256" of the
// installer. When the feed cannot be had or names no newer version than the app's, there is no update ("No updates
// available at this time."). Otherwise it offers the update, downloads and checks the installer, starts it and raises
// InstallingUpdate so the app can close. No statistics are sent.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;

namespace SquirrelsWPFUpdater
{
    public class SquirrelsUpdater
    {
        private const string NoUpdatesMessage = "No updates available at this time.";
        private const int RequestTimeoutMilliseconds = 15000;

        private readonly string FeedAddress;
        private readonly Version CurrentVersion;
        private readonly string ApplicationName;
        private readonly bool AskBeforeInstalling;

        /// <param name="feedAddress">Address of the update feed.</param>
        /// <param name="application">The app's assembly; its version is the installed version.</param>
        /// <param name="askBeforeInstalling">Ask the user before downloading and installing an update.</param>
        /// <param name="statsUrl">Address for update statistics; not used (no statistics are sent).</param>
        /// <param name="icon">Icon of the updater's windows; not used (they are MessageWindows, which show MessageWindow.WindowIcon).</param>
        public SquirrelsUpdater(string feedAddress, Assembly application, bool askBeforeInstalling, string statsUrl, ImageSource icon)
        {
            FeedAddress = feedAddress;
            AssemblyName name = (application ?? Assembly.GetEntryAssembly())?.GetName();
            CurrentVersion = name?.Version ?? new Version(0, 0);
            ApplicationName = SquirrelsWindowsEnvironment.AppName ?? name?.Name ?? "the application";
            AskBeforeInstalling = askBeforeInstalling;
        }

        /// <summary>Raised (on the UI thread) once the installer has been started; the app should close.</summary>
        public event EventHandler<RoutedEventArgs> InstallingUpdate;

        /// <summary>Who to contact when an update fails; named in the error message.</summary>
        public static string SupportContact { get; set; }

        /// <summary>When false the updater shuts the application down itself after starting the installer.</summary>
        public bool AppWillHandleClosing { get; set; }

        /// <summary>Turns TLS 1.2 on for the updater's requests.</summary>
        public bool ForceTLS12 { get; set; }

        /// <summary>Dispatcher of the UI thread, for the windows an asynchronous check shows.</summary>
        public Dispatcher UiThreadDispatcher { get; set; }

        /// <summary>Checks now, on this (UI) thread. True when a newer version was found and offered (the download and
        /// install then go on in the background); false when there is no update, so the caller can say so.</summary>
        public bool CheckForUpdates(bool forceCheck)
        {
            UpdateInfo update = FetchNewerUpdate();
            if (update == null)
            {
                return false;
            }

            OfferUpdate(update, UiThreadDispatcher ?? Dispatcher.CurrentDispatcher);
            return true;
        }

        /// <summary>Checks in the background; a newer version is offered on the UI thread. When forceCheck is true
        /// (the user asked) and there is no update, the user is told "No updates available at this time."</summary>
        public void CheckForUpdatesAsync(bool forceCheck)
        {
            Dispatcher dispatcher = UiThreadDispatcher ?? Application.Current?.Dispatcher;
            Task.Run(() =>
            {
                UpdateInfo update = FetchNewerUpdate();
                if (dispatcher == null)
                {
                    return;
                }

                dispatcher.BeginInvoke(new Action(() =>
                {
                    if (update != null)
                    {
                        OfferUpdate(update, dispatcher);
                    }
                    else if (forceCheck)
                    {
                        MessageWindow.ShowDialog(NoUpdatesMessage, Application.Current?.MainWindow);
                    }
                }));
            });
        }

        private UpdateInfo FetchNewerUpdate()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(FeedAddress))
                {
                    throw new InvalidOperationException("no update feed address");
                }

                XDocument feed;
                using (WebResponse response = CreateRequest(FeedAddress).GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    feed = XDocument.Load(stream);
                }

                Version version;
                string versionText = FindValue(feed, "version");
                if (!Version.TryParse(versionText ?? string.Empty, out version))
                {
                    throw new InvalidDataException("the feed names no version");
                }
                if (version <= CurrentVersion)
                {
                    Log(NoUpdatesMessage + " (installed " + CurrentVersion + ", feed " + version + ")");
                    return null;
                }

                Uri installer;
                string installerText = FindValue(feed, "url") ?? FindValue(feed, "downloadUrl");
                if (!Uri.TryCreate(installerText ?? string.Empty, UriKind.Absolute, out installer) || installer.Scheme != Uri.UriSchemeHttps)
                {
                    throw new InvalidDataException("the feed names no https installer address for version " + version);
                }

                Log("Update available: " + version + " (installed " + CurrentVersion + ")");
                return new UpdateInfo(version, installer, FindValue(feed, "sha256"));
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is InvalidDataException || ex is System.Xml.XmlException || ex is InvalidOperationException || ex is NotSupportedException || ex is UriFormatException || ex is System.Security.SecurityException)
            {
                Log(NoUpdatesMessage + " (update feed unavailable: " + ex.Message + ")");
                return null;
            }
        }

        private void OfferUpdate(UpdateInfo update, Dispatcher dispatcher)
        {
            if (AskBeforeInstalling)
            {
                MessageWindow question = new MessageWindow(
                    "A new version of " + ApplicationName + " (" + update.Version + ") is available. Would you like to install it now?",
                    ApplicationName, "Install", "Later");
                Window owner = Application.Current?.MainWindow;
                if (owner != null && owner.IsVisible)
                {
                    question.Owner = owner;
                }
                if (question.ShowDialog() != true)
                {
                    Log("Update " + update.Version + " postponed by the user");
                    return;
                }
            }

            Task.Run(() =>
            {
                string installerPath = null;
                string error = null;
                try
                {
                    installerPath = Download(update);
                }
                catch (Exception ex) when (ex is WebException || ex is IOException || ex is UnauthorizedAccessException || ex is InvalidDataException || ex is NotSupportedException)
                {
                    error = ex.Message;
                }

                dispatcher.BeginInvoke(new Action(() =>
                {
                    if (installerPath == null)
                    {
                        Log("Unable to download update " + update.Version + ": " + error);
                        ShowFailure("The update could not be downloaded.");
                        return;
                    }
                    Install(installerPath);
                }));
            });
        }

        private string Download(UpdateInfo update)
        {
            string folder = Path.Combine(Path.GetTempPath(), (SquirrelsWindowsEnvironment.AppName ?? "Squirrels") + " Update");
            Directory.CreateDirectory(folder);
            string fileName = Path.GetFileName(update.Installer.LocalPath);
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = "Setup-" + update.Version + ".exe";
            }
            string path = Path.Combine(folder, fileName);

            using (WebResponse response = CreateRequest(update.Installer.AbsoluteUri).GetResponse())
            using (Stream source = response.GetResponseStream())
            using (FileStream target = File.Create(path))
            {
                source.CopyTo(target);
            }

            if (!string.IsNullOrWhiteSpace(update.Sha256))
            {
                string actual;
                using (FileStream file = File.OpenRead(path))
                using (SHA256 sha = SHA256.Create())
                {
                    actual = string.Concat(sha.ComputeHash(file).Select(b => b.ToString("x2")));
                }
                if (!string.Equals(actual, update.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(path);
                    throw new InvalidDataException("the downloaded installer does not match the feed's checksum");
                }
            }
            return path;
        }

        private void Install(string installerPath)
        {
            try
            {
                Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true });
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException || ex is FileNotFoundException)
            {
                Log("Unable to start the installer " + installerPath + ": " + ex.Message);
                ShowFailure("The update could not be installed.");
                return;
            }

            Log("Installing update from " + installerPath);
            InstallingUpdate?.Invoke(this, new RoutedEventArgs());
            if (!AppWillHandleClosing)
            {
                Application.Current?.Shutdown();
            }
        }

        private WebRequest CreateRequest(string address)
        {
            if (ForceTLS12)
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }

            WebRequest request = WebRequest.Create(address);
            request.Method = "GET";
            request.Timeout = RequestTimeoutMilliseconds;
            return request;
        }

        private static string FindValue(XDocument feed, string name)
        {
            foreach (XElement element in feed.Descendants())
            {
                if (string.Equals(element.Name.LocalName, name, StringComparison.OrdinalIgnoreCase) && !element.HasElements)
                {
                    return element.Value.Trim();
                }

                XAttribute attribute = element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
                if (attribute != null)
                {
                    return attribute.Value.Trim();
                }
            }
            return null;
        }

        private void ShowFailure(string message)
        {
            MessageWindow.ShowDialog(message + (string.IsNullOrWhiteSpace(SupportContact) ? " Please try again later." : " Please try again later or contact " + SupportContact + "."), Application.Current?.MainWindow);
        }

        private static void Log(string line)
        {
            SquirrelsCommonLogger.WriteLine("[UPDATE] " + line);
        }

        private sealed class UpdateInfo
        {
            public UpdateInfo(Version version, Uri installer, string sha256)
            {
                Version = version;
                Installer = installer;
                Sha256 = sha256;
            }

            public Version Version { get; }

            public Uri Installer { get; }

            public string Sha256 { get; }
        }
    }
}
