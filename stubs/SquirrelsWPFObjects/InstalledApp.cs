// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): InstalledApp, a related
// application that SquirrelsWindowsEnvironment.AltApps lists.
namespace SquirrelsWPFObjects
{
    /// <summary>A related application (by install GUID, display name and short/process name).</summary>
    public class InstalledApp
    {
        public InstalledApp(string appGuid, string appName, string appShortName)
        {
            AppGuid = appGuid;
            AppName = appName;
            AppShortName = appShortName;
        }

        public string AppGuid { get; }

        public string AppName { get; }

        public string AppShortName { get; }
    }
}
