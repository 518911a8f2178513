// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): InstalledApp, a related
// application that SquirrelsWindowsEnvironment.AltApps lists.
namespace SquirrelsWPFObjects
{
    /// <summary>A related application (by display name and short/process name; the install GUID is not needed to find it running).</summary>
    public class InstalledApp
    {
        public InstalledApp(string appGuid, string appName, string appShortName)
        {
            AppName = appName;
            AppShortName = appShortName;
        }

        public string AppName { get; }

        public string AppShortName { get; }
    }
}
