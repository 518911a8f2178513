// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsImageTools, loading
// images from a file or a web address.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsImageTools
    {
        /// <summary>Loads an image file fully into memory (the file is not kept open); null when the file is missing
        /// or not an image. ignoreImageCache reloads the file even if WPF cached an image from the same path.</summary>
        public static BitmapImage GetImageFromFilePath(string filePath, bool ignoreImageCache)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                if (ignoreImageCache)
                {
                    image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                }
                image.UriSource = new Uri(Path.GetFullPath(filePath), UriKind.Absolute);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                SquirrelsCommonLogger.WriteLine("[IMG] Unable to load image " + filePath + ": " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                return null;
            }
        }

        /// <summary>An image that WPF downloads from the absolute address; null when the address is not valid.</summary>
        public static ImageSource GetImageFromUrl(string imageUrl)
        {
            Uri uri;
            if (string.IsNullOrWhiteSpace(imageUrl) || !Uri.TryCreate(imageUrl, UriKind.Absolute, out uri))
            {
                return null;
            }

            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                image.EndInit();
                return image;
            }
            catch (Exception ex)
            {
                SquirrelsCommonLogger.WriteLine("[IMG] Unable to load image " + imageUrl + ": " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                return null;
            }
        }
    }
}
