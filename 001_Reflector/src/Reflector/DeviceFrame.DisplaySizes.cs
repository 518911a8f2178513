/*
 * Holds a height and width constant pair for each supported device model, along with the frame's
 * bindable properties. Property setters raise change notifications by property name so WPF
 * bindings re-read the new values, and setting FrameColor also announces the image properties.
 * AlternateDeviceFrames and FrameImageSource are filled lazily: each getter calls its loader only
 * while a loaded flag is false, and otherwise hands back the cached backing field. AspectRatio
 * divides the native width by the native height, and falls back to 1 when either value is missing
 * or zero.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

using RFServerWrapper;

using SquirrelsWPFObjects;
#endregion

namespace Reflector
{
    /// <summary>
    /// A device frame is the physical EVO UI that surrounds the Device view. The device view is where the casted content shows within the EVO window.
    /// </summary>
    public partial class DeviceFrame : SquirrelsBaseClass
    {
        #region IPAD

        /// <summary>
        /// Each region below pairs a height and a width constant for one model. In every pair the
        /// height is larger than the width, so the values describe a portrait screen.
        /// </summary>
        private const double IPAD_DISPLAYHEIGHT = 1024;
        private const double IPAD_DISPLAYWIDTH = 768;
        #endregion
        #region IPAD_10_2
        /// <summary>
        /// These values match the IPAD_2021 pair below, but they are separate constants, so editing
        /// one pair leaves the other unchanged.
        /// </summary>
        private const double IPAD10_2_DISPLAYHEIGHT = 2160;
        private const double IPAD10_2_DISPLAYWIDTH = 1620;
        #endregion
        #region IPAD_2021
        private const double IPAD_2021_DISPLAYHEIGHT = 2160;
        private const double IPAD_2021_DISPLAYWIDTH = 1620;
        #endregion
        #region IPADAIR

        /// <summary>
        /// Holds the same values as the IPADPRO9_7 pair further down, again as independent
        /// constants.
        /// </summary>
        private const double IPADAIR_DISPLAYHEIGHT = 2048;
        private const double IPADAIR_DISPLAYWIDTH = 1536;
        #endregion
        #region IPADAIR_2020

        private const double IPADAIR_2020_DISPLAYHEIGHT = 2360;
        private const double IPADAIR_2020_DISPLAYWIDTH = 1640;
        #endregion
        #region IPADMINI

        /// <summary>
        /// Holds the same values as the IPAD pair at the top of the list.
        /// </summary>
        private const double IPADMINI_DISPLAYHEIGHT = 1024;
        private const double IPADMINI_DISPLAYWIDTH = 768;
        #endregion
        #region IPADMINI_2021

        private const double IPADMINI_2021_DISPLAYHEIGHT = 2266;
        private const double IPADMINI_2021_DISPLAYWIDTH = 1488;
        #endregion
        #region IPADPRO

        private const double IPADPRO_DISPLAYHEIGHT = 2732;
        private const double IPADPRO_DISPLAYWIDTH = 2048;
        #endregion
        #region IPADPRO9_7

        private const double IPADPRO9_7_DISPLAYHEIGHT = 2048;
        private const double IPADPRO9_7_DISPLAYWIDTH = 1536;
        #endregion
        #region IPADPRO10_5

        private const double IPADPRO10_5_DISPLAYHEIGHT = 2224;
        private const double IPADPRO10_5_DISPLAYWIDTH = 1668;
        #endregion
        #region IPADPRO11_2018

        private const double IPADPRO11_2018_DISPLAYHEIGHT = 2388;
        private const double IPADPRO11_2018_DISPLAYWIDTH = 1668;
        #endregion
        #region IPADPRO12_9_2018

        /// <summary>
        /// Holds the same 2732 by 2048 values as the IPADPRO pair. Anything that must keep the two
        /// in step has to edit both.
        /// </summary>
        private const double IPADPRO12_9_2018_DISPLAYHEIGHT = 2732;
        private const double IPADPRO12_9_2018_DISPLAYWIDTH = 2048;
        #endregion
        #region IPHONE4

        private const double IPHONE4_DISPLAYHEIGHT = 960;
        private const double IPHONE4_DISPLAYWIDTH = 640;
        #endregion
        #region IPHONE5

        private const double IPHONE5_DISPLAYHEIGHT = 1136;
        private const double IPHONE5_DISPLAYWIDTH = 640;
        #endregion
        #region IPHONE6

        private const double IPHONE6_DISPLAYHEIGHT = 1334;
        private const double IPHONE6_DISPLAYWIDTH = 750;
        #endregion
        #region IPHONE6PLUS

        private const double IPHONE6PLUS_DISPLAYHEIGHT = 1920;
        private const double IPHONE6PLUS_DISPLAYWIDTH = 1080;
        #endregion
        #region IPHONE7

        /// <summary>
        /// IPHONE6, IPHONE7, IPHONE8 and IPHONESE_2020 all hold 1334 by 750. Each is its own
        /// constant, so a change to one does not carry over to the others.
        /// </summary>
        private const double IPHONE7_DISPLAYHEIGHT = 1334;
        private const double IPHONE7_DISPLAYWIDTH = 750;
        #endregion
        #region IPHONE7PLUS

        /// <summary>
        /// IPHONE6PLUS, IPHONE7PLUS and IPHONE8PLUS share 1920 by 1080, the same pair later used by
        /// both PIXEL constants.
        /// </summary>
        private const double IPHONE7PLUS_DISPLAYHEIGHT = 1920;
        private const double IPHONE7PLUS_DISPLAYWIDTH = 1080;
        #endregion
        #region IPHONE8

        private const double IPHONE8_DISPLAYHEIGHT = 1334;
        private const double IPHONE8_DISPLAYWIDTH = 750;
        #endregion
        #region IPHONE8PLUS

        private const double IPHONE8PLUS_DISPLAYHEIGHT = 1920;
        private const double IPHONE8PLUS_DISPLAYWIDTH = 1080;
        #endregion
        #region IPHONEX

        /// <summary>
        /// IPHONEX, IPHONEXS and IPHONE11PRO hold identical 2436 by 1125 values.
        /// </summary>
        private const double IPHONEX_DISPLAYHEIGHT = 2436;
        private const double IPHONEX_DISPLAYWIDTH = 1125;
        #endregion
        #region IPHONEXS

        private const double IPHONEXS_DISPLAYHEIGHT = 2436;
        private const double IPHONEXS_DISPLAYWIDTH = 1125;
        #endregion
        #region IPHONEXSMAX

        /// <summary>
        /// IPHONEXSMAX and IPHONE11PROMAX both hold 2688 by 1242.
        /// </summary>
        private const double IPHONEXSMAX_DISPLAYHEIGHT = 2688;
        private const double IPHONEXSMAX_DISPLAYWIDTH = 1242;
        #endregion
        #region IPHONEXR

        private const double IPHONEXR_DISPLAYHEIGHT = 1792;
        private const double IPHONEXR_DISPLAYWIDTH = 828;
        #endregion
        #region IPHONE11

        private const double IPHONE11_DISPLAYHEIGHT = 1792;
        private const double IPHONE11_DISPLAYWIDTH = 828;
        #endregion
        #region IPHONE11PRO

        private const double IPHONE11PRO_DISPLAYHEIGHT = 2436;
        private const double IPHONE11PRO_DISPLAYWIDTH = 1125;
        #endregion
        #region IPHONE11PROMAX

        private const double IPHONE11PROMAX_DISPLAYHEIGHT = 2688;
        private const double IPHONE11PROMAX_DISPLAYWIDTH = 1242;
        #endregion
        #region IPHONE12

        /// <summary>
        /// 2532 by 1170 recurs for every non-mini, non-plus, non-max model from IPHONE12 to
        /// IPHONE16PRO. The 2778 by 1284 pairs recur in the same way for the larger models.
        /// </summary>
        private const double IPHONE12_DISPLAYHEIGHT = 2532;
        private const double IPHONE12_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE12MINI

        /// <summary>
        /// IPHONE12MINI and IPHONE13MINI both use 2340 by 1080, so their height over width is about
        /// 2.17.
        /// </summary>
        private const double IPHONE12MINI_DISPLAYHEIGHT = 2340;
        private const double IPHONE12MINI_DISPLAYWIDTH = 1080;
        #endregion
        #region IPHONE12PRO

        private const double IPHONE12PRO_DISPLAYHEIGHT = 2532;
        private const double IPHONE12PRO_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE12PROMAX

        private const double IPHONE12PROMAX_DISPLAYHEIGHT = 2778;
        private const double IPHONE12PROMAX_DISPLAYWIDTH = 1284;
        #endregion
        #region IPHONE13

        private const double IPHONE13_DISPLAYHEIGHT = 2532;
        private const double IPHONE13_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE13MINI

        private const double IPHONE13MINI_DISPLAYHEIGHT = 2340;
        private const double IPHONE13MINI_DISPLAYWIDTH = 1080;
        #endregion
        #region IPHONE13PRO

        private const double IPHONE13PRO_DISPLAYHEIGHT = 2532;
        private const double IPHONE13PRO_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE13PROMAX

        private const double IPHONE13PROMAX_DISPLAYHEIGHT = 2778;
        private const double IPHONE13PROMAX_DISPLAYWIDTH = 1284;
        #endregion
        #region IPHONE14

        private const double IPHONE14_DISPLAYHEIGHT = 2532;
        private const double IPHONE14_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE14PLUS

        private const double IPHONE14PLUS_DISPLAYHEIGHT = 2778;
        private const double IPHONE14PLUS_DISPLAYWIDTH = 1284;
        #endregion
        #region IPHONE14PRO

        private const double IPHONE14PRO_DISPLAYHEIGHT = 2532;
        private const double IPHONE14PRO_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE14PROMAX

        private const double IPHONE14PROMAX_DISPLAYHEIGHT = 2778;
        private const double IPHONE14PROMAX_DISPLAYWIDTH = 1284;
        #endregion
        #region IPHONE15

        private const double IPHONE15_DISPLAYHEIGHT = 2532;
        private const double IPHONE15_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE15PLUS

        private const double IPHONE15PLUS_DISPLAYHEIGHT = 2778;
        private const double IPHONE15PLUS_DISPLAYWIDTH = 1284;
        #endregion
        #region IPHONE15PRO

        private const double IPHONE15PRO_DISPLAYHEIGHT = 2532;
        private const double IPHONE15PRO_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE15PROMAX

        private const double IPHONE15PROMAX_DISPLAYHEIGHT = 2778;
        private const double IPHONE15PROMAX_DISPLAYWIDTH = 1284;
        #endregion
        #region IPHONE16

        private const double IPHONE16_DISPLAYHEIGHT = 2532;
        private const double IPHONE16_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE16PLUS

        private const double IPHONE16PLUS_DISPLAYHEIGHT = 2778;
        private const double IPHONE16PLUS_DISPLAYWIDTH = 1284;
        #endregion
        #region IPHONE16PRO

        private const double IPHONE16PRO_DISPLAYHEIGHT = 2532;
        private const double IPHONE16PRO_DISPLAYWIDTH = 1170;
        #endregion
        #region IPHONE16PROMAX

        private const double IPHONE16PROMAX_DISPLAYHEIGHT = 2778;
        private const double IPHONE16PROMAX_DISPLAYWIDTH = 1284;
        #endregion
        #region IPHONESE_2020

        private const double IPHONESE_2020_DISPLAYHEIGHT = 1334;
        private const double IPHONESE_2020_DISPLAYWIDTH = 750;
        #endregion
        #region GALAXY_PHONE_3_2

        /// <summary>
        /// The galaxy phone pairs keep the width near 533 and vary the height with the ratio in the
        /// region name. For example, 801 divided by 533 is about 1.50 for 3_2, and 712 divided by
        /// 533 is about 1.34 for 4_3.
        /// </summary>
        private const double GALAXY_PHONE_3_2_DISPLAYHEIGHT = 801;
        private const double GALAXY_PHONE_3_2_DISPLAYWIDTH = 533;
        #endregion
        #region GALAXY_PHONE_4_3

        private const double GALAXY_PHONE_4_3_DISPLAYHEIGHT = 712;
        private const double GALAXY_PHONE_4_3_DISPLAYWIDTH = 533;
        #endregion
        #region GALAXY_PHONE_5_3

        private const double GALAXY_PHONE_5_3_DISPLAYHEIGHT = 889;
        private const double GALAXY_PHONE_5_3_DISPLAYWIDTH = 533;
        #endregion
        #region GALAXY_PHONE_16_9

        private const double GALAXY_PHONE_16_9_DISPLAYHEIGHT = 950;
        private const double GALAXY_PHONE_16_9_DISPLAYWIDTH = 534;
        #endregion
        #region GALAXY_PHONE_16_10

        private const double GALAXY_PHONE_16_10_DISPLAYHEIGHT = 853;
        private const double GALAXY_PHONE_16_10_DISPLAYWIDTH = 533;
        #endregion
        #region GALAXY_TABLET_3_2

        /// <summary>
        /// The galaxy tablet pairs share a width of 796. Their heights follow the named ratio: 1193
        /// divided by 796 is about 1.50 for 3_2, and 1417 divided by 796 is about 1.78 for 16_9.
        /// </summary>
        private const double GALAXY_TABLET_3_2_DISPLAYHEIGHT = 1193;
        private const double GALAXY_TABLET_3_2_DISPLAYWIDTH = 796;
        #endregion
        #region GALAXY_TABLET_4_3

        private const double GALAXY_TABLET_4_3_DISPLAYHEIGHT = 1061;
        private const double GALAXY_TABLET_4_3_DISPLAYWIDTH = 796;
        #endregion
        #region GALAXY_TABLET_5_3

        private const double GALAXY_TABLET_5_3_DISPLAYHEIGHT = 1325;
        private const double GALAXY_TABLET_5_3_DISPLAYWIDTH = 796;
        #endregion
        #region GALAXY_TABLET_16_9

        private const double GALAXY_TABLET_16_9_DISPLAYHEIGHT = 1417;
        private const double GALAXY_TABLET_16_9_DISPLAYWIDTH = 796;
        #endregion
        #region GALAXY_TABLET_16_10

        private const double GALAXY_TABLET_16_10_DISPLAYHEIGHT = 1275;
        private const double GALAXY_TABLET_16_10_DISPLAYWIDTH = 796;
        #endregion
        #region NEXUS_PHONE_3_2

        /// <summary>
        /// The nexus phone pairs use a width of 539 or 540, except 4_3. That pair uses 960 by 720,
        /// which gives exactly 1.333.
        /// </summary>
        private const double NEXUS_PHONE_3_2_DISPLAYHEIGHT = 809;
        private const double NEXUS_PHONE_3_2_DISPLAYWIDTH = 539;
        #endregion
        #region NEXUS_PHONE_4_3

        private const double NEXUS_PHONE_4_3_DISPLAYHEIGHT = 960;
        private const double NEXUS_PHONE_4_3_DISPLAYWIDTH = 720;
        #endregion
        #region NEXUS_PHONE_5_3

        private const double NEXUS_PHONE_5_3_DISPLAYHEIGHT = 899;
        private const double NEXUS_PHONE_5_3_DISPLAYWIDTH = 539;
        #endregion
        #region NEXUS_PHONE_16_9

        private const double NEXUS_PHONE_16_9_DISPLAYHEIGHT = 961;
        private const double NEXUS_PHONE_16_9_DISPLAYWIDTH = 540;
        #endregion
        #region NEXUS_PHONE_16_10

        private const double NEXUS_PHONE_16_10_DISPLAYHEIGHT = 865;
        private const double NEXUS_PHONE_16_10_DISPLAYWIDTH = 540;
        #endregion
        #region S8_PHONE_18_5_9

        /// <summary>
        /// 1480 divided by 720 is about 2.06, matching the 18.5 to 9 ratio in the name.
        /// </summary>
        private const double S8_PHONE_18_5_9_DISPLAYHEIGHT = 1480;
        private const double S8_PHONE_18_5_9_DISPLAYWIDTH = 720;
        #endregion
        #region PIXEL_PHONE_16_9

        private const double PIXEL_PHONE_16_9_DISPLAYHEIGHT = 1920;
        private const double PIXEL_PHONE_16_9_DISPLAYWIDTH = 1080;
        #endregion
        #region PIXEL2_PHONE_16_9

        private const double PIXEL2_PHONE_16_9_DISPLAYHEIGHT = 1920;
        private const double PIXEL2_PHONE_16_9_DISPLAYWIDTH = 1080;
        #endregion
        #region PIXEL2XL_PHONE_18_9

        /// <summary>
        /// 2880 divided by 1440 is exactly 2, matching the 18 to 9 ratio in the name.
        /// </summary>
        private const double PIXEL2XL_PHONE_18_9_DISPLAYHEIGHT = 2880;
        private const double PIXEL2XL_PHONE_18_9_DISPLAYWIDTH = 1440;
        #endregion
        #region PIXELC_TABLET_64_45

        /// <summary>
        /// 2560 divided by 1800 reduces exactly to 64 over 45, the ratio in the name.
        /// </summary>
        private const double PIXELC_TABLET_64_45_DISPLAYHEIGHT = 2560;
        private const double PIXELC_TABLET_64_45_DISPLAYWIDTH = 1800;
        #endregion
        #region AlternateDeviceFrames

        /// <summary>
        /// <see cref="AlternateDeviceFrames"/>
        /// Flag to specify if the AlternateDeviceFrames have been loaded or not.
        /// </summary>
        private bool AlternateDeviceFramesLoaded;
        /// <summary>
        /// Backing store for AlternateDeviceFrames. The getter below assigns it on its first read.
        /// </summary>
        private ObservableCollection<DeviceFrame> _AlternateDeviceFrames;
        /// <summary>
        /// An collection representing the alternate frames that can be used to wrap the Device View.
        /// </summary>
        public ObservableCollection<DeviceFrame> AlternateDeviceFrames
        {
            get
            {
                #region If( If we havent loaded AlternateDeviceFrames yet )
                // The collection is built on first access rather than at construction, so frames
                // that never display their alternates skip the call to GetAlternateDeviceFrames.
                if (!AlternateDeviceFramesLoaded)
                {
                    _AlternateDeviceFrames = GetAlternateDeviceFrames();
                    // The flag is set only after the assignment succeeds. If
                    // GetAlternateDeviceFrames throws, the flag stays false and the next read
                    // tries again. A null result is cached like any other value and is not
                    // retried.
                    AlternateDeviceFramesLoaded = true;
                }
                #endregion

                // Later reads return whatever the field holds without rebuilding it. Bound lists
                // therefore keep the same instance and follow its collection-changed events.
                return _AlternateDeviceFrames;
            }
        }
        #endregion
        #region AspectRatio

        /// <summary>
        /// <see cref="AspectRatio"/>
        /// This is the AspectRatio of the device frame itself
        /// </summary>
        public double AspectRatio
        {

            get
            {
                #region If( If the native width and height are undefined, or 0 )
                // A zero or NaN dimension would turn the division below into infinity or NaN. The
                // getter reports 1, a square ratio, until both native dimensions hold real
                // non-zero values.
                if (double.IsNaN(this._NativeResolutionHeight) || double.IsNaN(this._NativeResolutionWidth) || _NativeResolutionHeight == 0 || _NativeResolutionWidth == 0)
                {
                    return 1;
                }
                #endregion

                // Width over height. For example, a native width of 1170 and a height of 2532
                // gives about 0.462. Portrait values like the constants above always give a result
                // below 1.
                return (this._NativeResolutionWidth / this._NativeResolutionHeight);
            }
        }
        #endregion
        #region CornerRadius

        /// <summary>
        /// <see cref="CornerRadius"/>
        /// </summary>
        public CornerRadius CornerRadius
        {
            get
            {
                // Plain read with no side effects; only the setter raises a notification.
                return _CornerRadius;
            }
            set
            {
                this._CornerRadius = value;
                // The string must match the property name exactly, or bindings to CornerRadius
                // will not refresh.
                this.NotifyPropertyChanged("CornerRadius");
            }
        }
        #endregion
        #region DeviceCategory

        /// <summary>
        /// <see cref="DeviceCategory"/>
        /// </summary>
        public Device.DeviceCategories DeviceCategory
        {
            get
            {
                // Computed on every read with no backing field, so the category always follows the
                // current DeviceType. The mapping itself comes from
                // Device.GetDeviceCategoryByType.
                return Device.GetDeviceCategoryByType(this.DeviceType);
            }
        }
        #endregion
        #region FrameColor

        /// <summary>
        /// Backing store for FrameColor. It starts at the enum's default value until the setter
        /// runs.
        /// </summary>
        private FrameColors _FrameColor;
        /// <summary>
        /// <see cref="FrameColor"/>
        /// </summary>
        public FrameColors FrameColor
        {
            get
            {
                return this._FrameColor;
            }
            set
            {
                // The colour affects which image is shown. Besides FrameColor itself, the setter
                // raises FrameImageSource and ImageSource so bindings on those names query their
                // getters again.
                this._FrameColor = value;
                this.NotifyPropertyChanged("FrameColor");
                // FrameImageSource returns its cached field once the loaded flag is true. This
                // notification alone does not force a fresh load.
                this.NotifyPropertyChanged("FrameImageSource");
                this.NotifyPropertyChanged("ImageSource");
            }
        }
        #endregion
        #region DeviceType

        /// <summary>
        /// Backing store for DeviceType. DeviceCategory and DeviceTypeOrderingIndex both derive
        /// from this value on each read.
        /// </summary>
        private Device.DeviceTypes _DeviceType;
        /// <summary>
        /// <see cref="DeviceType"/>
        /// </summary>
        public Device.DeviceTypes DeviceType
        {
            get
            {
                return _DeviceType;
            }
            set
            {
                // Only DeviceType is announced here. DeviceCategory and DeviceTypeOrderingIndex
                // are recomputed from the new value whenever something reads them.
                this._DeviceType = value;
                this.NotifyPropertyChanged("DeviceType");
            }
        }
        #endregion
        #region CastDeviceRatio

        /// <summary>
        /// Holds the aspect ratio that will be used by the current receiver for scaling touch coordinates.
        /// </summary>
        public CastDeviceRatio CastRatio
        {
            // Plain read of the stored ratio; only the setter raises a notification.
            get => _CastRatio;
            set
            {
                // The value is stored as given, with no null or range check, before bindings are
                // notified.
                _CastRatio = value;
                this.NotifyPropertyChanged("CastRatio");
            }
        }
        #endregion
        #region DeviceTypeOrderingIndex

        /// <summary>
        /// <see cref="DeviceTypeOrderingIndex"/>
        /// </summary>
        public int DeviceTypeOrderingIndex
        {
            get
            {
                // Casts the enum to its underlying integer, so sorting frames by this index
                // follows the numeric values declared on Device.DeviceTypes.
                return (int)this._DeviceType;
            }
        }
        #endregion
        #region FrameImageSource

        /// <summary>
        /// <see cref="FrameImageSourceLoaded"/>
        /// Specifies if we have attempted to load the frame image source yet.
        /// </summary>
        private Boolean FrameImageSourceLoaded;

        /// <summary>
        /// Cached result of LoadFrameImageSource, returned by FrameImageSource.
        /// </summary>
        private ImageSource _FrameImageSource;

        #region IgnoreTopResizeRegions

        private bool _IgnoreTopResizeRegions;
        #endregion
        #region ImageFileName

        private String _ImageFileName;
        #endregion
        #region NativeResolutionHeight

        /// <summary>
        /// Together with _NativeResolutionWidth, this feeds AspectRatio. A zero or NaN value in
        /// either field makes AspectRatio report 1.
        /// </summary>
        private double _NativeResolutionHeight;
        #endregion 
        #region NativeResolutionWidth

        private double _NativeResolutionWidth;
        #endregion
        #region RoundAllHeaderCorners

        private bool _RoundAllHeaderCorners;
        #endregion
        #region UseLargerResizeGrips

        /// <summary>
        /// Indicates whether to use larger resize grips on the device header (lighter shadow around the device header)
        /// </summary>
        private bool _UseLargerResizeGrips;
        #endregion

        /// <summary>
        /// <see cref="FrameImageSource"/>
        /// This is the image source that will be rendered as the Device Frame for this instance of the backing Device throughout EVO.
        /// </summary>
        public ImageSource FrameImageSource
        {
            get
            {
                #region If( if the image source for this device frame not loaded )
                // The getter reads FrameImageSourceLoaded but never assigns it. Later reads reuse
                // the cached field only once the flag has been set to true.
                if (!FrameImageSourceLoaded)
                {
                    // The loader's result, including null, overwrites the cached field on every
                    // pass through this branch.
                    this._FrameImageSource = LoadFrameImageSource();
                }
                #endregion

                #region return...

                // Returns the cached image source, which can be null if the loader produced none.
                return this._FrameImageSource;
                #endregion
            }
        }
        #endregion
    }
}
