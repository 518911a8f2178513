// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): DesktopWallpaper, the current
// user's desktop wallpaper file and its placement, read from HKCU\Control Panel\Desktop.
using System;
using System.IO;

namespace SquirrelsWPFObjects
{
    public class DesktopWallpaper
    {
        /// <summary>Placement of the wallpaper (Control Panel\Desktop WallpaperStyle / TileWallpaper).</summary>
        public enum WallpaperStyle
        {
            Invalid,
            Centered,
            Stretched,
            Fit,
            Fill,
            Span,
            Tiled
        }

        public string ImageFileLocation { get; set; }

        public WallpaperStyle Style { get; set; }

        /// <summary>The wallpaper now set; null when the desktop has no picture.</summary>
        public static DesktopWallpaper GetCurrentDesktopWallpaper()
        {
            const string desktopKey = @"Control Panel\Desktop";

            string file = SquirrelsWindowsRegistry.Read(RegistryRootKeys.CURRENT_USER, desktopKey, "WallPaper");
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
            {
                // Windows keeps a copy of the picture it shows here when the original is gone or was set from a stream.
                string transcoded = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Themes\TranscodedWallpaper");
                if (string.IsNullOrWhiteSpace(file) || !File.Exists(transcoded))
                {
                    return null;
                }
                file = transcoded;
            }

            string style = SquirrelsWindowsRegistry.Read(RegistryRootKeys.CURRENT_USER, desktopKey, "WallpaperStyle");
            string tile = SquirrelsWindowsRegistry.Read(RegistryRootKeys.CURRENT_USER, desktopKey, "TileWallpaper");

            DesktopWallpaper wallpaper = new DesktopWallpaper();
            wallpaper.ImageFileLocation = file;
            wallpaper.Style = GetStyle(style, tile);
            return wallpaper;
        }

        private static WallpaperStyle GetStyle(string style, string tile)
        {
            if ((tile ?? string.Empty).Trim() == "1")
            {
                return WallpaperStyle.Tiled;
            }

            switch ((style ?? "0").Trim())
            {
                case "0":
                    return WallpaperStyle.Centered;
                case "2":
                    return WallpaperStyle.Stretched;
                case "6":
                    return WallpaperStyle.Fit;
                case "10":
                    return WallpaperStyle.Fill;
                case "22":
                    return WallpaperStyle.Span;
                default:
                    return WallpaperStyle.Invalid;
            }
        }
    }
}
