/*
 * Holds the fixed geometry tables that DeviceFrame instances are built from: per-model inset
 * thicknesses, outset thicknesses and corner radii as static fields. It also holds the static
 * fields behind the lazily built AllDeviceFrames collection, and the FrameColors enum. Nothing in
 * this part reads the tables. DeviceFrame.cs takes values of the same types through its private
 * constructors and InitializeDeviceFrame, which doubles inset, outset and corner values when the
 * image file name contains "@2X". The fields are static and not readonly, so one value is shared
 * by the whole class.
 */
namespace Reflector;

using System.Collections.ObjectModel;
using System.Windows;

public partial class DeviceFrame : SquirrelsWPFObjects.SquirrelsBaseClass
{
    #region iPad Definitions

    private static Thickness IPAD_FRAMEINSETS = new Thickness(115, 120, 113, 122);
    /// <summary>
    /// Several rows repeat the same four values: IPAD10_2, IPAD_2021, IPADAIR and IPADPRO9_7 all
    /// use 56, 120, 56, 120. They are separate fields, so changing one leaves the others as they
    /// are.
    /// </summary>
    private static Thickness IPAD10_2_FRAMEINSETS = new Thickness(56, 120, 56, 120);
    private static Thickness IPAD_2021_FRAMEINSETS = new Thickness(56, 120, 56, 120);
    private static Thickness IPADAIR_FRAMEINSETS = new Thickness(56, 120, 56, 120);
    private static Thickness IPADAIR_2020_FRAMEINSETS = new Thickness(50, 60, 50, 50);
    private static Thickness IPADMINI_FRAMEINSETS = new Thickness(56, 139, 56, 139);
    private static Thickness IPADMINI_2021_FRAMEINSETS = new Thickness(70, 85, 70, 83);
    private static Thickness IPADPRO_FRAMEINSETS = new Thickness(76, 117, 76, 130);
    private static Thickness IPADPRO9_7_FRAMEINSETS = new Thickness(56, 120, 56, 120);
    private static Thickness IPADPRO10_5_FRAMEINSETS = new Thickness(45, 110, 45, 110);
    private static Thickness IPADPRO11_2018_FRAMEINSETS = new Thickness(37, 100, 40, 90);
    private static Thickness IPADPRO12_9_2018_FRAMEINSETS = new Thickness(30, 100, 30, 90);

    static Thickness IPAD_FRAMEOUTSETS = new Thickness(10, 6, 10, 5.5);
    private static Thickness IPAD10_2_FRAMEOUTSETS = new Thickness(3, 6, 3, 6.5);
    private static Thickness IPAD_2021_FRAMEOUTSETS = new Thickness(3, 3, 3, 3.5);
    private static Thickness IPADAIR_FRAMEOUTSETS = new Thickness(3, 6, 3, 6.5);
    private static Thickness IPADAIR_2020_FRAMEOUTSETS = new Thickness(3, 6, 3, 6.5);
    private static Thickness IPADMINI_FRAMEOUTSETS = new Thickness(6, 6, 8, 6);
    private static Thickness IPADMINI_2021_FRAMEOUTSETS = new Thickness(1, 6, 1, 1);
    private static Thickness IPADPRO_FRAMEOUTSETS = new Thickness(3, 3, 11, 3);
    private static Thickness IPADPRO9_7_FRAMEOUTSETS = new Thickness(3, 6, 3, 6.5);
    private static Thickness IPADPRO10_5_FRAMEOUTSETS = new Thickness(3, 6, 3, 6.5);
    private static Thickness IPADPRO11_2018_FRAMEOUTSETS = new Thickness(3, 6, 3, 6.5);
    private static Thickness IPADPRO12_9_2018_FRAMEOUTSETS = new Thickness(3, 6, 3, 6.5);

    /// <summary>
    /// CornerRadius takes top-left, top-right, bottom-right, bottom-left in that order.
    /// ConvertCornerRadiusFor2x keeps that order when it doubles the values, so (50, 50, 50, 50)
    /// becomes (100, 100, 100, 100).
    /// </summary>
    private static CornerRadius IPAD_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPAD10_2_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPAD_2021_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPADAIR_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPADAIR_2020_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPADMINI_CORNERRADIUS = new CornerRadius(55, 55, 55, 55);
    /// <summary>
    /// IPADMINI_2021 is the only row in this group with 100 on every corner; IPADMINI uses 55 and
    /// every other row here uses 50.
    /// </summary>
    private static CornerRadius IPADMINI_2021_CORNERRADIUS = new CornerRadius(100, 100, 100, 100);
    private static CornerRadius IPADPRO_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPADPRO9_7_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPADPRO10_5_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPADPRO11_2018_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius IPADPRO12_9_2018_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);

    #endregion

    #region iPhone Definitions

    /// <summary>
    /// The phone inset rows follow the same left, top, right, bottom order. For IPHONE4_FRAMEINSETS
    /// the total width is 59+52 = 111 and the total height is 271+248 = 519. Left and right differ
    /// here (59 against 52), so these margins are not symmetric.
    /// </summary>
    private static Thickness IPHONE4_FRAMEINSETS = new Thickness(59, 271, 52, 248);
    private static Thickness IPHONE5_FRAMEINSETS = new Thickness(59, 211, 52, 220);
    private static Thickness IPHONE5C_FRAMEINSETS = new Thickness(59, 210, 52, 220);
    private static Thickness IPHONE6_FRAMEINSETS = new Thickness(59, 214, 59, 215);
    /// <summary>
    /// IPHONE6PLUS and IPHONE7PLUS share (84, 309, 87, 315), while IPHONE8PLUS differs slightly at
    /// (80, 309, 85, 310). A row copied from a neighbour does not necessarily match its own values.
    /// </summary>
    private static Thickness IPHONE6PLUS_FRAMEINSETS = new Thickness(84, 309, 87, 315);
    private static Thickness IPHONE7_FRAMEINSETS = new Thickness(59, 214, 59, 215);
    private static Thickness IPHONE7PLUS_FRAMEINSETS = new Thickness(84, 309, 87, 315);
    private static Thickness IPHONE8_FRAMEINSETS = new Thickness(55, 214, 55, 210);
    private static Thickness IPHONE8PLUS_FRAMEINSETS = new Thickness(80, 309, 85, 310);
    /// <summary>
    /// From IPHONEX onward the top and bottom insets are two-digit values, against more than 200
    /// for the rows above. As a result, total heights differ greatly: IPHONE8 sums to 214+210 = 424
    /// while IPHONEX sums to 70+70 = 140.
    /// </summary>
    private static Thickness IPHONEX_FRAMEINSETS = new Thickness(55, 70, 55, 70);
    private static Thickness IPHONEXS_FRAMEINSETS = new Thickness(55, 70, 55, 70);
    private static Thickness IPHONEXSMAX_FRAMEINSETS = new Thickness(55, 70, 55, 70);
    private static Thickness IPHONEXR_FRAMEINSETS = new Thickness(55, 65, 55, 60);
    private static Thickness IPHONE11_FRAMEINSETS = new Thickness(55, 60, 55, 70);
    private static Thickness IPHONE11PRO_FRAMEINSETS = new Thickness(55, 30, 55, 30);
    private static Thickness IPHONE11PROMAX_FRAMEINSETS = new Thickness(55, 30, 55, 30);
    private static Thickness IPHONE12_FRAMEINSETS = new Thickness(50, 36, 50, 40);
    private static Thickness IPHONE12MINI_FRAMEINSETS = new Thickness(50, 35, 50, 40);
    private static Thickness IPHONE12PRO_FRAMEINSETS = new Thickness(51, 36, 51, 36);
    private static Thickness IPHONE12PROMAX_FRAMEINSETS = new Thickness(50, 35, 50, 35);
    private static Thickness IPHONE13_FRAMEINSETS = new Thickness(49, 37, 47, 37);
    private static Thickness IPHONE13MINI_FRAMEINSETS = new Thickness(45, 35, 44, 34);
    private static Thickness IPHONE13PRO_FRAMEINSETS = new Thickness(45, 41, 44, 42);
    private static Thickness IPHONE13PROMAX_FRAMEINSETS = new Thickness(58, 54, 57, 52);
    private static Thickness IPHONE14_FRAMEINSETS = new Thickness(44, 43, 44, 43);
    private static Thickness IPHONE14PLUS_FRAMEINSETS = new Thickness(45, 41, 44, 42);
    private static Thickness IPHONE14PRO_FRAMEINSETS = new Thickness(55, 61, 55, 60);
    private static Thickness IPHONE14PROMAX_FRAMEINSETS = new Thickness(78, 74, 78, 68);

    /// <summary>
    /// IPHONE15 and IPHONE15PLUS repeat the IPHONE14 and IPHONE14PLUS values exactly, while the PRO
    /// and PROMAX rows have values of their own.
    /// </summary>
    private static Thickness IPHONE15_FRAMEINSETS = new Thickness(44, 43, 44, 43);
    private static Thickness IPHONE15PLUS_FRAMEINSETS = new Thickness(45, 41, 44, 42);
    private static Thickness IPHONE15PRO_FRAMEINSETS = new Thickness(44, 47, 44, 47);
    private static Thickness IPHONE15PROMAX_FRAMEINSETS = new Thickness(68, 46, 68, 46);

    /// <summary>
    /// The IPHONE16 rows repeat the IPHONE15 rows value for value. They are independent fields, so
    /// a change to one series has to be made to each row separately.
    /// </summary>
    private static Thickness IPHONE16_FRAMEINSETS = new Thickness(44, 43, 44, 43);
    private static Thickness IPHONE16PLUS_FRAMEINSETS = new Thickness(45, 41, 44, 42);
    private static Thickness IPHONE16PRO_FRAMEINSETS = new Thickness(44, 47, 44, 47);
    private static Thickness IPHONE16PROMAX_FRAMEINSETS = new Thickness(68, 46, 68, 46);

    /// <summary>
    /// IPHONESE_2020 keeps large top and bottom insets (167 and 171), like the older rows, rather
    /// than the small ones of the rows just above it.
    /// </summary>
    private static Thickness IPHONESE_2020_FRAMEINSETS = new Thickness(63, 167, 62, 171);

    private static Thickness IPHONE4_FRAMEOUTSETS = new Thickness(10, 10, 5, 5);
    private static Thickness IPHONE5_FRAMEOUTSETS = new Thickness(12, 10, 7, 3);
    private static Thickness IPHONE5C_FRAMEOUTSETS = new Thickness(11, 9, 6, 2);
    private static Thickness IPHONE6_FRAMEOUTSETS = new Thickness(10, 5, 10, 5);
    private static Thickness IPHONE6PLUS_FRAMEOUTSETS = new Thickness(20, 10, 20, 10);
    private static Thickness IPHONE7_FRAMEOUTSETS = new Thickness(10, 5, 10, 5);
    private static Thickness IPHONE7PLUS_FRAMEOUTSETS = new Thickness(20, 10, 20, 10);
    private static Thickness IPHONE8_FRAMEOUTSETS = new Thickness(10, 5, 10, 5);
    private static Thickness IPHONE8PLUS_FRAMEOUTSETS = new Thickness(20, 10, 20, 10);
    /// <summary>
    /// IPHONEX has outsets only on the left and right (15 each) and zero at top and bottom;
    /// IPHONE13MINI is similar at (10, 0, 10, 0). Zero stays zero when doubled.
    /// </summary>
    private static Thickness IPHONEX_FRAMEOUTSETS = new Thickness(15, 0, 15, 0);
    private static Thickness IPHONEXS_FRAMEOUTSETS = new Thickness(15, 15, 15, 15);
    private static Thickness IPHONEXSMAX_FRAMEOUTSETS = new Thickness(15, 15, 15, 15);
    private static Thickness IPHONEXR_FRAMEOUTSETS = new Thickness(15, 15, 15, 15);
    private static Thickness IPHONE11_FRAMEOUTSETS = new Thickness(15, 15, 15, 15);
    private static Thickness IPHONE11PRO_FRAMEOUTSETS = new Thickness(15, 5, 15, 6);
    private static Thickness IPHONE11PROMAX_FRAMEOUTSETS = new Thickness(15, 15, 15, 10);
    private static Thickness IPHONE12_FRAMEOUTSETS = new Thickness(15, 15, 15, 5);
    private static Thickness IPHONE12MINI_FRAMEOUTSETS = new Thickness(15, 15, 15, 5);
    private static Thickness IPHONE12PRO_FRAMEOUTSETS = new Thickness(15, 15, 15, 5);
    private static Thickness IPHONE12PROMAX_FRAMEOUTSETS = new Thickness(15, 15, 15, 5);
    private static Thickness IPHONE13_FRAMEOUTSETS = new Thickness(9, 1, 9, 1);
    private static Thickness IPHONE13MINI_FRAMEOUTSETS = new Thickness(10, 0, 10, 0);
    private static Thickness IPHONE13PRO_FRAMEOUTSETS = new Thickness(9, 1, 9, 1);
    private static Thickness IPHONE13PROMAX_FRAMEOUTSETS = new Thickness(15, 15, 15, 17);
    /// <summary>
    /// From IPHONE13 on, the outset rows use one of two patterns, (9, 1, 9, 1) or (15, 15, 15, 17),
    /// chosen row by row rather than by series.
    /// </summary>
    private static Thickness IPHONE14_FRAMEOUTSETS = new Thickness(9, 1, 9, 1);
    private static Thickness IPHONE14PLUS_FRAMEOUTSETS = new Thickness(15, 15, 15, 17);
    private static Thickness IPHONE14PRO_FRAMEOUTSETS = new Thickness(9, 1, 9, 1);
    private static Thickness IPHONE14PROMAX_FRAMEOUTSETS = new Thickness(15, 15, 15, 17);
    private static Thickness IPHONE15_FRAMEOUTSETS = new Thickness(9, 1, 9, 1);
    private static Thickness IPHONE15PLUS_FRAMEOUTSETS = new Thickness(15, 15, 15, 17);
    private static Thickness IPHONE15PRO_FRAMEOUTSETS = new Thickness(9, 1, 9, 1);
    private static Thickness IPHONE15PROMAX_FRAMEOUTSETS = new Thickness(15, 15, 15, 17);
    private static Thickness IPHONE16_FRAMEOUTSETS = new Thickness(9, 1, 9, 1);
    private static Thickness IPHONE16PLUS_FRAMEOUTSETS = new Thickness(15, 15, 15, 17);
    private static Thickness IPHONE16PRO_FRAMEOUTSETS = new Thickness(9, 1, 9, 1);
    private static Thickness IPHONE16PROMAX_FRAMEOUTSETS = new Thickness(15, 15, 15, 17);
    private static Thickness IPHONESE_2020_FRAMEOUTSETS = new Thickness(15, 15, 15, 15);

    /// <summary>
    /// In this group IPHONE5 is the only row whose two top corners differ: top-left 100 and
    /// top-right 90. Its bottom corners are 80 each.
    /// </summary>
    private static CornerRadius IPHONE4_CORNERRADIUS = new CornerRadius(100, 100, 100, 100);
    private static CornerRadius IPHONE5_CORNERRADIUS = new CornerRadius(100, 90, 80, 80);
    private static CornerRadius IPHONE5C_CORNERRADIUS = new CornerRadius(80, 80, 80, 80);
    /// <summary>
    /// Rows like (100, 100, 125, 125) round the bottom-right and bottom-left corners more than the
    /// top ones, because of the CornerRadius argument order.
    /// </summary>
    private static CornerRadius IPHONE6_CORNERRADIUS = new CornerRadius(100, 100, 125, 125);
    private static CornerRadius IPHONE6PLUS_CORNERRADIUS = new CornerRadius(150, 150, 170, 170);
    private static CornerRadius IPHONE7_CORNERRADIUS = new CornerRadius(100, 100, 125, 125);
    private static CornerRadius IPHONE7PLUS_CORNERRADIUS = new CornerRadius(150, 150, 170, 170);
    private static CornerRadius IPHONE8_CORNERRADIUS = new CornerRadius(100, 100, 125, 125);
    private static CornerRadius IPHONE8PLUS_CORNERRADIUS = new CornerRadius(150, 150, 170, 170);
    private static CornerRadius IPHONEX_CORNERRADIUS = new CornerRadius(100, 100, 125, 125);
    private static CornerRadius IPHONEXS_CORNERRADIUS = new CornerRadius(100, 100, 150, 150);
    private static CornerRadius IPHONEXSMAX_CORNERRADIUS = new CornerRadius(100, 100, 125, 125);
    private static CornerRadius IPHONEXR_CORNERRADIUS = new CornerRadius(100, 100, 125, 125);
    private static CornerRadius IPHONE11_CORNERRADIUS = new CornerRadius(100, 100, 170, 170);
    private static CornerRadius IPHONE11PRO_CORNERRADIUS = new CornerRadius(100, 100, 170, 170);
    private static CornerRadius IPHONE11PROMAX_CORNERRADIUS = new CornerRadius(100, 100, 170, 170);
    private static CornerRadius IPHONE12_CORNERRADIUS = new CornerRadius(100, 100, 200, 200);
    private static CornerRadius IPHONE12MINI_CORNERRADIUS = new CornerRadius(100, 100, 200, 200);
    private static CornerRadius IPHONE12PRO_CORNERRADIUS = new CornerRadius(100, 100, 200, 200);
    private static CornerRadius IPHONE12PROMAX_CORNERRADIUS = new CornerRadius(100, 100, 200, 200);
    private static CornerRadius IPHONE13_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE13MINI_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE13PRO_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE13PROMAX_CORNERRADIUS = new CornerRadius(100, 100, 200, 200);
    private static CornerRadius IPHONE14_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE14PLUS_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE14PRO_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE14PROMAX_CORNERRADIUS = new CornerRadius(100, 100, 200, 200);
    private static CornerRadius IPHONE15_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE15PLUS_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE15PRO_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE15PROMAX_CORNERRADIUS = new CornerRadius(100, 100, 200, 200);
    private static CornerRadius IPHONE16_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE16PLUS_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE16PRO_CORNERRADIUS = new CornerRadius(125, 125, 125, 125);
    private static CornerRadius IPHONE16PROMAX_CORNERRADIUS = new CornerRadius(100, 100, 200, 200);
    private static CornerRadius IPHONESE_2020_CORNERRADIUS = new CornerRadius(100, 100, 125, 125);
    #endregion

    #region iPod definitions

    /// <summary>
    /// This region defines only an outset and a corner radius; it has no inset field.
    /// </summary>
    private static Thickness IPOD_FRAMEOUTSETS = new Thickness(12, 10, 5, 5);
    private static CornerRadius IPOD_CORNERRADIUS = new CornerRadius(100, 100, 90, 90);

    #endregion

    #region Android Definitions

    /// <summary>
    /// Fields in this region omit the private keyword, which makes them private by default. The
    /// region has five phone inset rows, distinguished by the suffix after PHONE, but only one
    /// phone outset and one phone corner radius.
    /// </summary>
    static Thickness GALAXY_PHONE_3_2_FRAMEINSETS = new Thickness(47, 140, 50, 150);
    static Thickness GALAXY_PHONE_4_3_FRAMEINSETS = new Thickness(62, 162, 65, 194);
    static Thickness GALAXY_PHONE_5_3_FRAMEINSETS = new Thickness(48, 122, 49, 137);
    static Thickness GALAXY_PHONE_16_9_FRAMEINSETS = new Thickness(47, 136, 49, 156);
    static Thickness GALAXY_PHONE_16_10_FRAMEINSETS = new Thickness(48, 142, 49, 162);

    /// <summary>
    /// The tablet insets are much larger on the left and right than the phone rows: 116 to 154
    /// against 47 to 62. GALAXY_TABLET_4_3 is the largest, totalling 154+147 = 301 wide and 151+150
    /// = 301 high.
    /// </summary>
    static Thickness GALAXY_TABLET_3_2_FRAMEINSETS = new Thickness(116, 114, 112, 115);
    static Thickness GALAXY_TABLET_4_3_FRAMEINSETS = new Thickness(154, 151, 147, 150);
    static Thickness GALAXY_TABLET_5_3_FRAMEINSETS = new Thickness(116, 114, 112, 116);
    static Thickness GALAXY_TABLET_16_9_FRAMEINSETS = new Thickness(133, 114, 127, 117);
    static Thickness GALAXY_TABLET_16_10_FRAMEINSETS = new Thickness(130, 114, 124, 119);

    static Thickness GALAXY_PHONE_FRAMEOUTSETS = new Thickness(8, 5, 10, 5);
    /// <summary>
    /// The tablet outset is non-zero only on the left (5); top, right and bottom are zero.
    /// </summary>
    static Thickness GALAXY_TABLET_FRAMEOUTSETS = new Thickness(5, 0, 0, 0);


    static CornerRadius GALAXY_PHONE_CORNERRADIUS = new CornerRadius(100, 100, 100, 100);
    static CornerRadius GALAXY_TABLET_CORNERRADIUS = new CornerRadius(65, 65, 65, 65);

    #endregion

    #region Nexus Definitions

    /// <summary>
    /// The phone insets here keep the sides at 30 or 31 but vary widely at top and bottom. For
    /// example, NEXUS_PHONE_16_10 totals 146+166 = 312 high against 31+30 = 61 wide.
    /// </summary>
    private static Thickness NEXUS_PHONE_3_2_FRAMEINSETS = new Thickness(30, 145, 30, 145);
    private static Thickness NEXUS_PHONE_4_3_FRAMEINSETS = new Thickness(39, 155, 39, 177);
    private static Thickness NEXUS_PHONE_5_3_FRAMEINSETS = new Thickness(31, 117, 31, 124);
    private static Thickness NEXUS_PHONE_16_9_FRAMEINSETS = new Thickness(31, 123, 30, 140);
    private static Thickness NEXUS_PHONE_16_10_FRAMEINSETS = new Thickness(31, 146, 30, 166);

    private static Thickness NEXUS_PHONE_FRAMEOUTSETS = new Thickness(5, 3, 5, 3);

    private static CornerRadius NEXUS_PHONE_CORNERRADIUS = new CornerRadius(100, 100, 100, 100);

    #endregion

    #region Galaxy S8 Definitions

    /// <summary>
    /// This region has exactly one inset, one outset and one corner radius.
    /// </summary>
    private static Thickness S8_PHONE_18_5_9_FRAMEINSETS = new Thickness(66, 86, 63, 83);


    private static Thickness S8_PHONE_18_5_9_FRAMEOUTSETS = new Thickness(15, 5, 15, 5);

    private static CornerRadius S8_PHONE_CORNERRADIUS = new CornerRadius(100, 100, 100, 100);

    #endregion

    #region Pixel Definitions

    /// <summary>
    /// PIXEL and PIXEL2 share a suffix but not values: PIXEL2 has larger insets on every side, for
    /// example 80+77 = 157 wide against 45+45 = 90.
    /// </summary>
    private static Thickness PIXEL_PHONE_16_9_FRAMEINSETS = new Thickness(45, 140, 45, 150);
    private static Thickness PIXEL2_PHONE_16_9_FRAMEINSETS = new Thickness(80, 191, 77, 187);

    private static Thickness PIXEL2XL_PHONE_18_9_FRAMEINSETS = new Thickness(65, 125, 61, 135);

    private static Thickness PIXELC_TABLET_64_45_FRAMEINSETS = new Thickness(122, 105, 121, 111);

    /// <summary>
    /// PIXEL2 outsets are 20 on every side, four times the 5 used by PIXEL and PIXEL2XL.
    /// </summary>
    private static Thickness PIXEL_PHONE_16_9_FRAMEOUTSETS = new Thickness(5, 5, 5, 5);
    private static Thickness PIXEL2_PHONE_16_9_FRAMEOUTSETS = new Thickness(20, 20, 20, 20);

    private static Thickness PIXEL2XL_PHONE_18_9_FRAMEOUTSETS = new Thickness(5, 5, 5, 5);

    private static Thickness PIXELC_TABLET_64_45_FRAMEOUTSETS = new Thickness(15, 10, 15, 10);

    /// <summary>
    /// All four corner-radius fields in this region are 50 on every corner. They are separate
    /// fields even though their values match.
    /// </summary>
    private static CornerRadius PIXEL_PHONE_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius PIXELC_TABLET_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius PIXEL2_PHONE_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);
    private static CornerRadius PIXEL2XL_PHONE_CORNERRADIUS = new CornerRadius(50, 50, 50, 50);

    #endregion

    #region Class Definitions
    /// <summary>
    /// Guard flag for the lazy AllDeviceFrames getter in DeviceFrame.cs. While it is false, each
    /// read of AllDeviceFrames calls GetAllDeviceFrames and stores the result in _AllDeviceFrames.
    /// That getter itself never sets the flag to true.
    /// </summary>
    static bool AllDeviceFramesInitialized = false;
    /// <summary>
    /// Holds the collection returned by GetAllDeviceFrames; it stays null until the first read of
    /// AllDeviceFrames.
    /// </summary>
    static ObservableCollection<DeviceFrame> _AllDeviceFrames = null;
    /// <summary>
    /// Colour values used by DeviceFrame.FrameColor. The Name property turns the chosen member into
    /// display text through GetFrameColorName.
    /// </summary>
    public enum FrameColors
    {
        /// <summary>
        /// Unknown is the first member, so it has the value 0 and is what a FrameColors field holds
        /// before anything is assigned.
        /// </summary>
        Unknown,
        Black,
        Blue,
        Coral,
        Gold,
        Graphite,
        Green,
        /// <summary>
        /// Multi-word members keep their underscore in the identifier; how they appear as text is
        /// up to GetFrameColorName.
        /// </summary>
        Jet_Black,
        Midnight,
        Midnight_Green,
        Pacific_Blue,
        Pink,
        Purple,
        Red,
        Rose_Gold,
        Sierra_Blue,
        Sky_Blue,
        Silver,
        Space_Black,
        Space_Gray,
        Starlight,
        White,
        Yellow,
        /// <summary>
        /// Natural sits after Yellow, out of alphabetical order. Members take implicit values by
        /// position, so adding a member anywhere but the end renumbers every member after it.
        /// </summary>
        Natural
    };
    #endregion
}
