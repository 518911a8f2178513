/*
 * Defines the instance side of DeviceFrame: four private constructors that all forward to
 * InitializeDeviceFrame, and bindable properties whose setters in this file raise
 * NotifyPropertyChanged. Helpers turn the stored image file name into a pack URI, then into a
 * small icon or a full frame image. InitializeDeviceFrame holds the doubling rule: when the image
 * name contains "@2X", inset, outset and corner values are doubled by ConvertMarginsFor2x and
 * ConvertCornerRadiusFor2x. GetAlternateDeviceFrames reads the static AllDeviceFrames collection
 * to find frames of the same category with a close aspect ratio, or, for desktops, the same cast
 * ratio.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using SquirrelsWPFObjects;
using Reflector;
using RFServerWrapper;

namespace Reflector
{
    public partial class DeviceFrame : SquirrelsBaseClass
    {
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region Constructors
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////

        private DeviceFrame(Device.DeviceTypes deviceType, FrameColors frameColor, string imageFileName, Thickness insetMargins, double nativeResolutionWidth, double nativeResolutionHeight, CornerRadius cornerRadius, Thickness outsetMargins) 
        {
            // The shortest constructor fills the remaining options with defaults: normal resize
            // grips, a 1x1 cast ratio, header corners not all rounded, and top resize regions
            // kept.
            InitializeDeviceFrame(deviceType, frameColor, imageFileName, insetMargins, nativeResolutionWidth, nativeResolutionHeight, cornerRadius, outsetMargins, false, CastDeviceRatio.r1x1, false, false);
        }

        private DeviceFrame(Device.DeviceTypes deviceType, FrameColors frameColor, string imageFileName, Thickness insetMargins, double nativeResolutionWidth, double nativeResolutionHeight, CornerRadius cornerRadius, Thickness outsetMargins, bool useLargerResizeGrips)
        {
            // Same defaults as above, except that the caller chooses useLargerResizeGrips.
            InitializeDeviceFrame(deviceType, frameColor, imageFileName, insetMargins, nativeResolutionWidth, nativeResolutionHeight, cornerRadius, outsetMargins, useLargerResizeGrips, CastDeviceRatio.r1x1, false, false);
        }

        private DeviceFrame(Device.DeviceTypes deviceType, FrameColors frameColor, string imageFileName, Thickness insetMargins, double nativeResolutionWidth, double nativeResolutionHeight, CornerRadius cornerRadius, Thickness outsetMargins, bool useLargerResizeGrips, CastDeviceRatio castRatio)
        {
            // Adds the cast ratio; the rounding and top-region options still default to false.
            InitializeDeviceFrame(deviceType, frameColor, imageFileName, insetMargins, nativeResolutionWidth, nativeResolutionHeight, cornerRadius, outsetMargins, useLargerResizeGrips, castRatio, false, false);
        }

        private DeviceFrame(Device.DeviceTypes deviceType, FrameColors frameColor, string imageFileName, Thickness insetMargins, double nativeResolutionWidth, double nativeResolutionHeight, CornerRadius cornerRadius, Thickness outsetMargins, bool useLargerResizeGrips, CastDeviceRatio castRatio, bool roundAllHeaderCorners, bool ignoreTopResizeRegions)
        {
            // The full constructor passes every argument through unchanged. All four overloads end
            // in this one InitializeDeviceFrame call, so field setup lives only there.
            InitializeDeviceFrame(deviceType, frameColor, imageFileName, insetMargins, nativeResolutionWidth, nativeResolutionHeight, cornerRadius, outsetMargins, useLargerResizeGrips, castRatio, roundAllHeaderCorners, ignoreTopResizeRegions);
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////



        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region Fields
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
        
        CornerRadius _CornerRadius = new CornerRadius(0, 0, 0, 0);
        /// <summary>
        /// r1x1 is also the value ToString leaves out of its output.
        /// </summary>
        CastDeviceRatio _CastRatio = CastDeviceRatio.r1x1;
        Thickness _InsetMargins = new Thickness(0, 0, 0, 0);
        Thickness _OutsetMargins = new Thickness(0, 0, 0, 0);
        /// <summary>
        /// Cache for the IconSource getter. It stays null until the first read. It also stays null
        /// if LoadFrameIconSource returns null for an empty image name, in which case the load is
        /// retried on the next read.
        /// </summary>
        ImageSource _IconSource;

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////



        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region Properties
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
        
        public static ObservableCollection<DeviceFrame> AllDeviceFrames
        {
            // Lazy accessor for the shared frame list. It does not set AllDeviceFramesInitialized
            // itself. Whether later reads reuse _AllDeviceFrames or call GetAllDeviceFrames again
            // depends on that method updating the flag.
            get
            {
                //initialize the collection if it doesn't already exist:
                if (AllDeviceFramesInitialized == false)
                {
                    _AllDeviceFrames = GetAllDeviceFrames();
                }
                //return the DeviceFrame collection:
                return _AllDeviceFrames;
            }
        }

        public bool IgnoreTopResizeRegions
        {
            get
            {
                return _IgnoreTopResizeRegions;
            }
            set
            {
                _IgnoreTopResizeRegions = value;
                NotifyPropertyChanged("IgnoreTopResizeRegions");
            }
        }

        public string ImageFileName
        {
            get
            {
                return _ImageFileName;
            }
            set
            {
                _ImageFileName = value;
                NotifyPropertyChanged("ImageFileName");
            }
        }

        /// <summary>
        /// The frame image decoded small, for the frame menus and the connected-device list.
        /// </summary>
        public ImageSource IconSource
        {
            get
            {
                if (_IconSource == null)
                    _IconSource = LoadFrameIconSource();
                return _IconSource;
            }
        }

        public Thickness InsetMargins
        {
            get
            {
                return _InsetMargins;
            }
            set
            {
                _InsetMargins = value;
                NotifyPropertyChanged("InsetMargins");
            }
        }

        public double InsetMarginsTotalHeight
        {
            get
            {
                return (InsetMargins.Top + InsetMargins.Bottom);
            }
        }

        /// <summary>
        /// Horizontal counterpart: for the same insets it returns 59+59 = 118.
        /// </summary>
        public double InsetMarginsTotalWidth
        {
            get
            {
                return (InsetMargins.Left + InsetMargins.Right);
            }
        }

        public double NativeResolutionHeight
        {
            get
            {
                return _NativeResolutionHeight;
            }
            set
            {
                _NativeResolutionHeight = value;
                NotifyPropertyChanged("NativeResolutionHeight");
            }
        }

        public double NativeResolutionWidth
        {
            get
            {
                return _NativeResolutionWidth;
            }
            set
            {
                _NativeResolutionWidth = value;
                NotifyPropertyChanged("NativeResolutionWidth");
            }
        }

        /// <summary>
        /// Desktop and LocalDisplay share the fixed name "Desktop", and Webcam gets "Webcam", so no
        /// colour appears for those. Every other category joins the device type name and the colour
        /// name with a single space.
        /// </summary>
        public string Name
        {
            get
            {
                switch (DeviceCategory)
                {
                    case Device.DeviceCategories.Desktop:
                    case Device.DeviceCategories.LocalDisplay:
                        return "Desktop";
                    case Device.DeviceCategories.Webcam:
                        return "Webcam";
                    default:
                        return Device.GetDeviceTypeName(DeviceType)
                            + " " + GetFrameColorName(FrameColor);
                }
            }
        }

        public Thickness OutsetMargins
        {
            get
            {
                return _OutsetMargins;
            }
            set
            {
                _OutsetMargins = value;
                NotifyPropertyChanged("OutsetMargins");
            }
        }

        public bool RoundAllHeaderCorners
        {
            get
            {
                return _RoundAllHeaderCorners;
            }
            set
            {
                _RoundAllHeaderCorners = value;
                NotifyPropertyChanged("RoundAllHeaderCorners");
            }
        }

        public bool UseLargerResizeGrips
        {
            get
            {
                return _UseLargerResizeGrips;
            }
            set
            {
                _UseLargerResizeGrips = value;
                NotifyPropertyChanged("UseLargerResizeGrips");
            }
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////



        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region Static Methods
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public static CornerRadius ConvertCornerRadiusFor2x(CornerRadius cornerRadius)
        {
            // Builds a new CornerRadius in top-left, top-right, bottom-right, bottom-left order,
            // so each corner keeps its position. For example, (100, 100, 125, 125) becomes (200,
            // 200, 250, 250).
            cornerRadius = new CornerRadius(
            cornerRadius.TopLeft * 2,
            cornerRadius.TopRight * 2,
            cornerRadius.BottomRight * 2,
            cornerRadius.BottomLeft * 2);
            return cornerRadius;
        }

        public static Thickness ConvertMarginsFor2x(Thickness margin)
        {
            // Doubles all four sides in Thickness order, so (15, 15, 15, 17) becomes (30, 30, 30,
            // 34).
            const int scale = 2;
            margin = new Thickness(
            margin.Left * scale,
            margin.Top * scale,
            margin.Right * scale,
            margin.Bottom * scale);
            return margin;
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////


        
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region Instance Methods
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
        
        public bool Equals(DeviceFrame frame)
        {
            if (ReferenceEquals(this, frame)) return true; //same object

            // Two distinct frames are equal when category, type, colour and cast ratio all match.
            // Image file name, margins, corner radius and native resolution are not compared, so
            // frames differing only in those count as equal. This overload takes a DeviceFrame and
            // does not override object.Equals.
            if (frame.DeviceCategory == DeviceCategory &&
                frame.DeviceType == DeviceType &&
                frame.FrameColor == FrameColor &&
                frame.CastRatio == CastRatio)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the frames of this frame's kind from AllDeviceFrames, sorted by
        /// DeviceTypeOrderingIndex. It returns null rather than an empty collection when none
        /// match.
        /// </summary>
        private ObservableCollection<DeviceFrame> GetAlternateDeviceFrames()
        {
            ObservableCollection<DeviceFrame> deviceFrames = null;

            // Keeps frames of the same category whose aspect ratio is equal or differs by less
            // than 0.05 either way; a difference of exactly 0.05 is rejected. With AspectRatio
            // 0.5625, a frame at 0.55 passes (0.55 + 0.05 = 0.60 > 0.5625), and one at 0.50 fails
            // (0.55 is not above 0.5625).
            var frames = AllDeviceFrames.Where(frm =>
            {
                if (frm.DeviceCategory == DeviceCategory) // must be the same category
                {
                    if (frm.AspectRatio != AspectRatio) // if they are the same, add
                        if (frm.AspectRatio < AspectRatio && frm.AspectRatio + 0.05 > AspectRatio) //aspect ratio must be within 0.05
                        {
                            return true;
                        }
                        else if (frm.AspectRatio > AspectRatio && frm.AspectRatio - 0.05 < AspectRatio)
                        {
                            return true;
                        }
                        else
                            return false;
                    else
                        return true;
                }
                else
                    return false;
            });

            // desktop frames must match the cast ratio
            if (DeviceCategory == Device.DeviceCategories.Desktop)
            {
                // For desktop frames the aspect-ratio filter above is discarded, not narrowed.
                // Only the same category and an identical cast ratio count, whatever the aspect
                // ratio.
                frames = AllDeviceFrames.Where(frm => (frm.DeviceCategory == DeviceCategory) && (frm.CastRatio == CastRatio));
            }

            // Where never returns null, so Any decides the result. Any runs the query once, and
            // the ordered loop below runs it again against AllDeviceFrames.
            if (frames != null && frames.Any())
            {
                deviceFrames = new ObservableCollection<DeviceFrame>();
                foreach (var item in frames.OrderBy(f => f.DeviceTypeOrderingIndex))
                    deviceFrames.Add(item);
            }
            return deviceFrames;
        }

        public Uri GetFrameImageSourceUri()
        {
            if (String.IsNullOrEmpty(ImageFileName))
                return null;
            return new Uri("pack://application:,,,/" +
                Assembly.GetExecutingAssembly().GetName().Name
                + ";component/Resources/Frames/" + ImageFileName, UriKind.RelativeOrAbsolute);
        }

        private void InitializeDeviceFrame(
            Device.DeviceTypes deviceType,
            FrameColors frameColor,
            string imageFileName,
            Thickness insetMargins,
            double nativeResolutionWidth,
            double nativeResolutionHeight,
            CornerRadius cornerRadius,
            Thickness outsetMargins,
            bool useLargerResizeGrips,
            CastDeviceRatio castRatio,
            bool roundAllHeaderCorners,
            bool ignoreTopResizeRegions)
        {
            // ImageFileName must be set before the "@2X" test below, because that test reads the
            // property rather than the parameter.
            DeviceType = deviceType;
            FrameColor = frameColor;
            CastRatio = castRatio;
            NativeResolutionWidth = nativeResolutionWidth;
            NativeResolutionHeight = nativeResolutionHeight;
            ImageFileName = imageFileName;

            //Special scaling for 2X images
            if (ImageFileName.ToUpper().Contains("@2X"))
            {
                // Inset, corner and outset values are doubled together; NativeResolutionWidth and
                // NativeResolutionHeight are stored as given.
                InsetMargins = ConvertMarginsFor2x(insetMargins);
                CornerRadius = ConvertCornerRadiusFor2x(cornerRadius);
                OutsetMargins = ConvertMarginsFor2x(outsetMargins);
            }
            else
            {
                InsetMargins = insetMargins;
                CornerRadius = cornerRadius;
                OutsetMargins = outsetMargins;
            }

            // These flags are assigned last; each setter raises its own property-changed
            // notification.
            UseLargerResizeGrips = useLargerResizeGrips;
            RoundAllHeaderCorners = roundAllHeaderCorners;
            IgnoreTopResizeRegions = ignoreTopResizeRegions;
        }

        /// <summary>
        /// Decodes the frame image at 64 pixels high for icon use.
        /// </summary>
        private ImageSource LoadFrameIconSource()
        {
            Uri frameImageSourceUri = GetFrameImageSourceUri();
            if (frameImageSourceUri == null)
                return null;
            BitmapImage iconSource = new BitmapImage();
            iconSource.BeginInit();
            iconSource.UriSource = frameImageSourceUri;
            // Only the height is set, so WPF scales the width to keep the image's aspect ratio.
            iconSource.DecodePixelHeight = 64;
            // OnLoad decodes the whole image during EndInit and holds it in memory, so the
            // resource stream is not needed afterwards.
            iconSource.CacheOption = BitmapCacheOption.OnLoad;
            iconSource.EndInit();
            // Freeze makes the bitmap read-only and usable from threads other than the one that
            // created it.
            iconSource.Freeze();
            return iconSource;
        }

        private ImageSource LoadFrameImageSource()
        {
            // The loaded flag is set before the attempt, so it is true even when the URI is null
            // and null is returned.
            FrameImageSourceLoaded = true;
            ImageSource imageSource = null;
            Uri frameImageSourceUri = GetFrameImageSourceUri();
            if (frameImageSourceUri != null)
                imageSource = BitmapFrame.Create(frameImageSourceUri);
            return imageSource;
        }

        public override string ToString()
        {
            // Name cannot be null here, but it can be whitespace: a type name and a colour name
            // that are both empty give " ", which prints as "[null]".
            var frame = "Name: " + (string.IsNullOrWhiteSpace(Name) ? "[null]" : Name);
            // The cast ratio is written only when it differs from r1x1.
            if (CastRatio != CastDeviceRatio.r1x1)
            {
                frame += ", CastRatio: " + CastRatio.ToString();
            }
            frame = frame + ", InsetMargins: " + InsetMargins.ToString();
            // Width and Height are those of FrameImageSource in WPF device-independent units, not
            // NativeResolutionWidth and NativeResolutionHeight.
            frame = frame + ", Width: " + (FrameImageSource == null ? "[null]" : FrameImageSource.Width.ToString());
            frame = frame + ", Height: " + (FrameImageSource == null ? "[null]" : FrameImageSource.Height.ToString());
            return frame;
            
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////

    }
}
