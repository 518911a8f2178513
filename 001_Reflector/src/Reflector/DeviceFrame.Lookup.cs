/*
 * Resolves frame descriptions to entries of the AllDeviceFrames collection, matching on device
 * type, frame color and cast ratio together. GetDefaultFrameColorByDeviceType supplies a per-type
 * color, which the GetDefaultDeviceFrame overloads pass on to GetDeviceFrame.
 * GetDeviceFrameFromString parses free text of the form "Device Name: Color" into the same three
 * values. Every lookup path ends in the three-argument GetDeviceFrame, the only method that
 * searches the collection. When nothing matches, it logs a warning and returns null, so callers
 * must handle null.
 */
using System;
using System.Linq;

using RFServerWrapper;

using SquirrelsWPFObjects;

namespace Reflector
{
	#region DeviceFrame

	public partial class DeviceFrame : SquirrelsBaseClass
	{
		/// <summary>
		/// Picks the frame color used when the caller gives none. Black is the result for two
		/// separate groups of cases, so editing one group leaves the other in place. Any value that
		/// is not listed, including Unknown and the desktop, webcam and local display types, yields
		/// FrameColors.Unknown.
		/// </summary>
		public static DeviceFrame.FrameColors GetDefaultFrameColorByDeviceType(Device.DeviceTypes deviceType)
		{
			DeviceFrame.FrameColors result;
			switch (deviceType)
			{
				// This group includes every iPad type that is named in this switch, as well as the
				// listed phones.
				case Device.DeviceTypes.iPhone11ProMax:
				case Device.DeviceTypes.iPhone11Pro:
				case Device.DeviceTypes.iPhoneXSMax:
				case Device.DeviceTypes.iPhoneXS:
				case Device.DeviceTypes.iPhoneX:
				case Device.DeviceTypes.iPhone8Plus:
				case Device.DeviceTypes.iPhone8:
				case Device.DeviceTypes.iPhone6s:
				case Device.DeviceTypes.iPhone6sPlus:
				case Device.DeviceTypes.iPhoneSe:
				case Device.DeviceTypes.iPhone5s:
				case Device.DeviceTypes.iPad10_2:
				case Device.DeviceTypes.iPad_2021:
				case Device.DeviceTypes.iPadAir_2020:
				case Device.DeviceTypes.iPadAir:
				case Device.DeviceTypes.iPadmini:
				case Device.DeviceTypes.iPadmini_2021:
				case Device.DeviceTypes.iPadPro:
				case Device.DeviceTypes.iPadPro9_7:
				case Device.DeviceTypes.iPadPro10_5:
				case Device.DeviceTypes.iPadPro11_2018:
				case Device.DeviceTypes.iPadPro12_9_2018:
					result = DeviceFrame.FrameColors.Space_Gray;
					break;
				case Device.DeviceTypes.iPhone13ProMax:
				case Device.DeviceTypes.iPhone13Pro:
				case Device.DeviceTypes.iPhone12ProMax:
				case Device.DeviceTypes.iPhone12Pro:
					result = DeviceFrame.FrameColors.Graphite;
					break;
				case Device.DeviceTypes.iPhone14:
				case Device.DeviceTypes.iPhone14Plus:
				case Device.DeviceTypes.iPhone13:
				case Device.DeviceTypes.iPhone13mini:
					result = DeviceFrame.FrameColors.Midnight;
					break;
				case Device.DeviceTypes.iPhone14Pro:
				case Device.DeviceTypes.iPhone14ProMax:
					result = DeviceFrame.FrameColors.Space_Black;
					break;
				case Device.DeviceTypes.iPhone15:
				case Device.DeviceTypes.iPhone15Plus:
				case Device.DeviceTypes.iPhone15Pro:
				case Device.DeviceTypes.iPhone15ProMax:
				case Device.DeviceTypes.iPhone16:
				case Device.DeviceTypes.iPhone16Plus:
				case Device.DeviceTypes.iPhone16Pro:
				case Device.DeviceTypes.iPhone16ProMax:
				case Device.DeviceTypes.iPhone11:
					result = DeviceFrame.FrameColors.Black;
					break;
				case Device.DeviceTypes.iPhone5c:
					result = DeviceFrame.FrameColors.Blue;
					break;
				case Device.DeviceTypes.iPhone12:
				case Device.DeviceTypes.iPhone12mini:
				case Device.DeviceTypes.iPhoneXR:
				case Device.DeviceTypes.iPhone7Plus:
				case Device.DeviceTypes.iPhone7:
				case Device.DeviceTypes.iPhoneSE_2020:
				case Device.DeviceTypes.iPhone5:
				case Device.DeviceTypes.iPhone4s:
				case Device.DeviceTypes.iPad:
				case Device.DeviceTypes.GalaxyS8:
				case Device.DeviceTypes.Pixel:
				case Device.DeviceTypes.Pixel2:
				case Device.DeviceTypes.Pixel2XL:
				case Device.DeviceTypes.PixelC:
				case Device.DeviceTypes.GalaxyPhone:
				case Device.DeviceTypes.GalaxyTab:
				case Device.DeviceTypes.NexusPhone:
					result = DeviceFrame.FrameColors.Black;
					break;
				// The inner switch returns Unknown in both of its branches. Naming a type there
				// therefore gives the same result as leaving it out.
				default:
					switch (deviceType)
					{
						case Device.DeviceTypes.Unknown:
						case Device.DeviceTypes.MacDesktop:
						case Device.DeviceTypes.PCDesktop:
						case Device.DeviceTypes.Webcam:
						case Device.DeviceTypes.LocalDisplay:
							result = DeviceFrame.FrameColors.Unknown;
							break;
						default:
							result = DeviceFrame.FrameColors.Unknown;
							break;
					}
					break;
			}
			return result;
		}

		/// <summary>
		/// Converts the client device type twice through Device helpers, once to a device type and
		/// once to a cast ratio. The default color for that device type is then added, and all
		/// three values go to the search.
		/// </summary>
		public static DeviceFrame GetDefaultDeviceFrame(RFWinClientDeviceType rfWinClientDeviceType)
		{
			var deviceType = Device.GetDeviceTypeWithClientDeviceType(rfWinClientDeviceType);
			var castDeviceRatio = Device.GetCastDeviceRatioByClientDeviceType(rfWinClientDeviceType);

			return DeviceFrame.GetDefaultDeviceFrame(deviceType, castDeviceRatio);
		}

		/// <summary>
		/// Frames are matched on ratio as well as type and color. This overload can therefore only
		/// find frames stored with CastDeviceRatio.Default.
		/// </summary>
		public static DeviceFrame GetDefaultDeviceFrame(Device.DeviceTypes deviceType)
		{
			return DeviceFrame.GetDefaultDeviceFrame(deviceType, CastDeviceRatio.Default);
		}

		public static DeviceFrame GetDefaultDeviceFrame(Device.DeviceTypes deviceType, CastDeviceRatio castDeviceRatio)
		{
			// The color comes from GetDefaultFrameColorByDeviceType. A type that maps to Unknown
			// finds a frame only if one is stored with an Unknown color.
			return DeviceFrame.GetDeviceFrame(deviceType, DeviceFrame.GetDefaultFrameColorByDeviceType(deviceType), castDeviceRatio);
		}

		/// <summary>
		/// Turns an enum name into display text by replacing underscores with spaces. For example,
		/// Space_Gray becomes "Space Gray" and Midnight_Green becomes "Midnight Green".
		/// GetDeviceFrameFromString accepts these spaced, lower-cased forms, so the names
		/// round-trip.
		/// </summary>
		public static string GetFrameColorName(FrameColors frameColor)
		{
			return frameColor.ToString().Replace("_", " ");
		}

		public static DeviceFrame GetDeviceFrame(Device.DeviceTypes deviceType, FrameColors frameColor)
		{
			return DeviceFrame.GetDeviceFrame(deviceType, frameColor, CastDeviceRatio.Default);
		}

		/// <summary>
		/// The device type, frame color and cast ratio must all be equal for a frame to match. If
		/// several frames match, the first in the collection's enumeration order is returned. The
		/// query is deferred, so Any and First each enumerate AllDeviceFrames again.
		/// </summary>
		public static DeviceFrame GetDeviceFrame(Device.DeviceTypes deviceType, FrameColors frameColor, CastDeviceRatio castDeviceRatio)
		{
			var deviceFrames = from frm in AllDeviceFrames
							   where (frm.DeviceType == deviceType && frm.FrameColor == frameColor && frm.CastRatio == castDeviceRatio)
							   select frm;

			if (deviceFrames != null && deviceFrames.Any())
			{
				return deviceFrames.First();
			}
			else
			{
				// The warning lists the three requested values to show which combination has no
				// frame. The method then falls through and returns null.
				SquirrelsCommonLogger.WriteLine("[UX] [FRAME] No frames found for " + deviceType.ToString() + ", " + frameColor.ToString() + ", " + castDeviceRatio.ToString(), SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
			}

			return null;
		}


		/// <summary>
		/// Parses text such as "iPhone 12 Pro: Blue" or "Galaxy Phone 16:9: Black" and then
		/// searches for a frame. Null, empty and the exact text "No Frame" skip parsing. In that
		/// case the search runs with Unknown type, Unknown color and Default ratio, and it finds a
		/// frame only if one is stored with those values.
		/// </summary>
		public static DeviceFrame GetDeviceFrameFromString(string deviceFrameAndColor)
		{
			var deviceType = Device.DeviceTypes.Unknown;
			var frameColor = FrameColors.Unknown;
			var castDeviceRatio = CastDeviceRatio.Default;

			if (!string.IsNullOrEmpty(deviceFrameAndColor) && !deviceFrameAndColor.Equals("No Frame"))
			{
				// Ratios such as 16:9 contain the separator, so a ratio splits into an extra part.
				// For example, "Galaxy Phone 16:9: Black" splits into "Galaxy Phone 16", "9" and "
				// Black", and the first two parts are rejoined as "Galaxy Phone 16:9". Text with
				// no colon keeps the whole string as the device name.
				var parts = deviceFrameAndColor.Split(':');
				var deviceName = parts[0];

				// Only parts 0 and 1 are rejoined, so a name containing two colons before the
				// color would lose its third piece.
				if (parts.Count() > 2)
				{
					deviceName += ":" + parts[1];
				}

				// Trimming the end removes the space before the colon, and invariant lower-casing
				// makes the match case-insensitive. A name that matches no case leaves the device
				// type Unknown. The iOS cases keep the Default ratio. The Android cases set an
				// explicit ratio, or None for the fixed-shape models.
				switch (deviceName.TrimEnd().ToLowerInvariant())
				{
					case "iphone 4s":
						deviceType = Device.DeviceTypes.iPhone4s;
						break;

					case "iphone 5":
						deviceType = Device.DeviceTypes.iPhone5;
						break;

					case "iphone 5c":
						deviceType = Device.DeviceTypes.iPhone5c;
						break;

					case "iphone 5s":
						deviceType = Device.DeviceTypes.iPhone5s;
						break;

					case "iphone se":
						deviceType = Device.DeviceTypes.iPhoneSe;
						break;

					case "iphone se (2020)":
						deviceType = Device.DeviceTypes.iPhoneSE_2020;
						break;

					case "iphone 6s":
						deviceType = Device.DeviceTypes.iPhone6s;
						break;

					case "iphone 6s plus":
						deviceType = Device.DeviceTypes.iPhone6sPlus;
						break;

					case "iphone 7":
						deviceType = Device.DeviceTypes.iPhone7;
						break;

					case "iphone 7 plus":
						deviceType = Device.DeviceTypes.iPhone7Plus;
						break;

					case "iphone 8":
						deviceType = Device.DeviceTypes.iPhone8;
						break;

					case "iphone 8 plus":
						deviceType = Device.DeviceTypes.iPhone8Plus;
						break;

					case "iphone x":
						deviceType = Device.DeviceTypes.iPhoneX;
						break;

					case "iphone xs":
						deviceType = Device.DeviceTypes.iPhoneXS;
						break;

					case "iphone xs max":
						deviceType = Device.DeviceTypes.iPhoneXSMax;
						break;

					case "iphone xr":
						deviceType = Device.DeviceTypes.iPhoneXR;
						break;

					case "iphone 11":
						deviceType = Device.DeviceTypes.iPhone11;
						break;

					case "iphone 11 pro":
						deviceType = Device.DeviceTypes.iPhone11Pro;
						break;

					case "iphone 11 pro max":
						deviceType = Device.DeviceTypes.iPhone11ProMax;
						break;

					case "iphone 12":
						deviceType = Device.DeviceTypes.iPhone12;
						break;

					case "iphone 12 mini":
						deviceType = Device.DeviceTypes.iPhone12mini;
						break;

					case "iphone 12 pro":
						deviceType = Device.DeviceTypes.iPhone12Pro;
						break;

					case "iphone 12 pro max":
						deviceType = Device.DeviceTypes.iPhone12ProMax;
						break;

					case "iphone 13":
						deviceType = Device.DeviceTypes.iPhone13;
						break;

					case "iphone 13 mini":
						deviceType = Device.DeviceTypes.iPhone13mini;
						break;

					case "iphone 13 pro":
						deviceType = Device.DeviceTypes.iPhone13Pro;
						break;

					case "iphone 13 pro max":
						deviceType = Device.DeviceTypes.iPhone13ProMax;
						break;

					case "iphone 14":
						deviceType = Device.DeviceTypes.iPhone14;
						break;

					case "iphone 14 plus":
						deviceType = Device.DeviceTypes.iPhone14Plus;
						break;

					case "iphone 14 pro":
						deviceType = Device.DeviceTypes.iPhone14Pro;
						break;

					case "iphone 14 pro max":
						deviceType = Device.DeviceTypes.iPhone14ProMax;
						break;

					case "iphone 15":
						deviceType = Device.DeviceTypes.iPhone15;
						break;

					case "iphone 15 plus":
						deviceType = Device.DeviceTypes.iPhone15Plus;
						break;

					case "iphone 15 pro":
						deviceType = Device.DeviceTypes.iPhone15Pro;
						break;

					case "iphone 15 pro max":
						deviceType = Device.DeviceTypes.iPhone15ProMax;
						break;

					case "iphone 16":
						deviceType = Device.DeviceTypes.iPhone16;
						break;

					case "iphone 16 plus":
						deviceType = Device.DeviceTypes.iPhone16Plus;
						break;

					case "iphone 16 pro":
						deviceType = Device.DeviceTypes.iPhone16Pro;
						break;

					case "iphone 16 pro max":
						deviceType = Device.DeviceTypes.iPhone16ProMax;
						break;

					case "ipad":
						deviceType = Device.DeviceTypes.iPad;
						break;

					case "ipad 10.2":
						deviceType = Device.DeviceTypes.iPad10_2;
						break;

					case "ipad 2021":
						deviceType = Device.DeviceTypes.iPad_2021;
						break;

					case "ipad air":
						deviceType = Device.DeviceTypes.iPadAir;
						break;

					case "ipad air 4th gen":
						deviceType = Device.DeviceTypes.iPadAir_2020;
						break;

					case "ipad mini":
						deviceType = Device.DeviceTypes.iPadmini;
						break;

					case "ipad mini 2021":
						deviceType = Device.DeviceTypes.iPadmini_2021;
						break;

					case "ipad pro":
						deviceType = Device.DeviceTypes.iPadPro;
						break;

					case "ipad pro 9.7":
						deviceType = Device.DeviceTypes.iPadPro9_7;
						break;

					case "ipad pro 10.5":
						deviceType = Device.DeviceTypes.iPadPro10_5;
						break;

					case "ipad pro 11":
						deviceType = Device.DeviceTypes.iPadPro11_2018;
						break;

					case "ipad pro 12.9":
						deviceType = Device.DeviceTypes.iPadPro12_9_2018;
						break;

					// A Galaxy phone named without a ratio is given SixteenNine, the same as the
					// explicit "galaxy phone 16:9" case below. The tablet and Nexus entries follow
					// the same rule for their bare names.
					case "galaxy phone":
						deviceType = Device.DeviceTypes.GalaxyPhone;
						castDeviceRatio = CastDeviceRatio.SixteenNine;
						break;

					case "galaxy phone 16:9":
						deviceType = Device.DeviceTypes.GalaxyPhone;
						castDeviceRatio = CastDeviceRatio.SixteenNine;
						break;

					case "galaxy phone 16:10":
						deviceType = Device.DeviceTypes.GalaxyPhone;
						castDeviceRatio = CastDeviceRatio.SixteenTen;
						break;

					case "galaxy phone 5:3":
						deviceType = Device.DeviceTypes.GalaxyPhone;
						castDeviceRatio = CastDeviceRatio.FiveThree;
						break;

					case "galaxy phone 4:3":
						deviceType = Device.DeviceTypes.GalaxyPhone;
						castDeviceRatio = CastDeviceRatio.FourThree;
						break;

					case "galaxy phone 3:2":
						deviceType = Device.DeviceTypes.GalaxyPhone;
						castDeviceRatio = CastDeviceRatio.ThreeTwo;
						break;

					case "galaxy tab":
					case "galaxy tablet":
						deviceType = Device.DeviceTypes.GalaxyTab;
						castDeviceRatio = CastDeviceRatio.SixteenNine;
						break;

					case "galaxy tab 16:9":
					case "galaxy tablet 16:9":
						deviceType = Device.DeviceTypes.GalaxyTab;
						castDeviceRatio = CastDeviceRatio.SixteenNine;
						break;

					case "galaxy tab 16:10":
					case "galaxy tablet 16:10":
						deviceType = Device.DeviceTypes.GalaxyTab;
						castDeviceRatio = CastDeviceRatio.SixteenTen;
						break;

					case "galaxy tab 5:3":
					case "galaxy tablet 5:3":
						deviceType = Device.DeviceTypes.GalaxyTab;
						castDeviceRatio = CastDeviceRatio.FiveThree;
						break;

					case "galaxy tab 4:3":
					case "galaxy tablet 4:3":
						deviceType = Device.DeviceTypes.GalaxyTab;
						castDeviceRatio = CastDeviceRatio.FourThree;
						break;

					case "galaxy tab 3:2":
					case "galaxy tablet 3:2":
						deviceType = Device.DeviceTypes.GalaxyTab;
						castDeviceRatio = CastDeviceRatio.ThreeTwo;
						break;

					case "nexus 16:9":
					case "nexus phone 16:9":
						deviceType = Device.DeviceTypes.NexusPhone;
						castDeviceRatio = CastDeviceRatio.SixteenNine;
						break;

					case "nexus 16:10":
					case "nexus phone 16:10":
						deviceType = Device.DeviceTypes.NexusPhone;
						castDeviceRatio = CastDeviceRatio.SixteenTen;
						break;

					case "nexus 5:3":
					case "nexus phone 5:3":
						deviceType = Device.DeviceTypes.NexusPhone;
						castDeviceRatio = CastDeviceRatio.FiveThree;
						break;

					case "nexus 4:3":
					case "nexus phone 4:3":
						deviceType = Device.DeviceTypes.NexusPhone;
						castDeviceRatio = CastDeviceRatio.FourThree;
						break;

					case "nexus 3:2":
					case "nexus phone 3:2":
						deviceType = Device.DeviceTypes.NexusPhone;
						castDeviceRatio = CastDeviceRatio.ThreeTwo;
						break;

					case "nexus":
					case "nexus phone":
						deviceType = Device.DeviceTypes.NexusPhone;
						castDeviceRatio = CastDeviceRatio.SixteenNine;
						break;

					// GalaxyS8, PixelC and Pixel2XL set None instead of a proportion. Their frames
					// must be stored with that ratio to be found.
					case "galaxy s8":
						deviceType = Device.DeviceTypes.GalaxyS8;
						castDeviceRatio = CastDeviceRatio.None;
						break;

					case "pixel 16:9":
						deviceType = Device.DeviceTypes.Pixel;
						castDeviceRatio = CastDeviceRatio.SixteenNine;
						break;

					case "pixel c":
						deviceType = Device.DeviceTypes.PixelC;
						castDeviceRatio = CastDeviceRatio.None;
						break;

					case "pixel 2 16:9":
						deviceType = Device.DeviceTypes.Pixel2;
						castDeviceRatio = CastDeviceRatio.SixteenNine;
						break;

					case "pixel 2xl":
						deviceType = Device.DeviceTypes.Pixel2XL;
						castDeviceRatio = CastDeviceRatio.None;
						break;
				}

				// The color is the text after the last colon, with leading whitespace trimmed and
				// then lower-cased. Trailing whitespace is kept, so "black " matches no case. If
				// the input has no colon, this is the whole string, so "iPhone 8" gives type
				// iPhone8 and an Unknown color. An unmatched color leaves FrameColors.Unknown.
				switch (deviceFrameAndColor.Split(':').Last().TrimStart().ToLowerInvariant())
				{
					case "black":
						frameColor = FrameColors.Black;
						break;

					// The meaning of "blue" depends on the device type, which is why the device
					// name must be parsed before the color. iPadAir_2020 gets Sky_Blue. The 12 Pro
					// models get Pacific_Blue, the 13 Pro models get Sierra_Blue, and every other
					// type gets plain Blue.
					case "blue":
						if (deviceType == Device.DeviceTypes.iPadAir_2020)
						{
							frameColor = FrameColors.Sky_Blue;
						}
						else if (deviceType == Device.DeviceTypes.iPhone12Pro || deviceType == Device.DeviceTypes.iPhone12ProMax)
						{
							frameColor = FrameColors.Pacific_Blue;
						}
						else if (deviceType == Device.DeviceTypes.iPhone13Pro || deviceType == Device.DeviceTypes.iPhone13ProMax)
						{
							frameColor = FrameColors.Sierra_Blue;
						}
						else
						{
							frameColor = FrameColors.Blue;
						}
						break;

					case "coral":
						frameColor = FrameColors.Coral;
						break;

					case "gold":
						frameColor = FrameColors.Gold;
						break;

					case "graphite":
						frameColor = FrameColors.Graphite;
						break;

					// "green" becomes Midnight_Green only for the 11 Pro and 11 Pro Max, and Green
					// otherwise.
					case "green":
						if (deviceType == Device.DeviceTypes.iPhone11Pro || deviceType == Device.DeviceTypes.iPhone11ProMax)
						{
							frameColor = FrameColors.Midnight_Green;
						}
						else
						{
							frameColor = FrameColors.Green;
						}
						break;

					// Multi-word colors are accepted written together, with a space, or with an
					// underscore. The spaced form is what GetFrameColorName produces after
					// lower-casing.
					case "jetblack":
					case "jet black":
					case "jet_black":
						frameColor = FrameColors.Jet_Black;
						break;

					case "midnight":
						frameColor = FrameColors.Midnight;
						break;

					case "midnightgreen":
					case "midnight green":
					case "midnight_green":
						frameColor = FrameColors.Midnight_Green;
						break;

					case "natural":
						frameColor = FrameColors.Natural;
						break;

					case "pacificblue":
					case "pacific blue":
					case "pacific_blue":
						frameColor = FrameColors.Pacific_Blue;
						break;

					case "pink":
						frameColor = FrameColors.Pink;
						break;

					case "purple":
						frameColor = FrameColors.Purple;
						break;

					case "red":
						frameColor = FrameColors.Red;
						break;

					case "rosegold":
					case "rose gold":
					case "rose_gold":
						frameColor = FrameColors.Rose_Gold;
						break;

					case "silver":
						frameColor = FrameColors.Silver;
						break;

					case "sierrablue":
					case "sierra blue":
					case "sierra_blue":
						frameColor = FrameColors.Sierra_Blue;
						break;

					case "skyblue":
					case "sky blue":
					case "sky_blue":
						frameColor = FrameColors.Sky_Blue;
						break;

					// Unlike the other multi-word colors, Space Gray has no run-together spelling,
					// but it does accept "grey". For example, "iPad Pro 12.9: Space Grey" gives
					// iPadPro12_9_2018 with Space_Gray.
					case "space gray":
					case "space_gray":
					case "space grey":
						frameColor = FrameColors.Space_Gray;
						break;

					// Space Black accepts only the spaced and underscored forms, so "spaceblack"
					// stays Unknown.
					case "space black":
					case "space_black":
						frameColor = FrameColors.Space_Black;
						break;

					case "starlight":
						frameColor = FrameColors.Starlight;
						break;

					case "white":
						frameColor = FrameColors.White;
						break;

					case "yellow":
						frameColor = FrameColors.Yellow;
						break;
				}
			}

			// Any value that was not parsed keeps its starting value of Unknown type, Unknown
			// color or Default ratio. A combination that has no stored frame logs a warning and
			// returns null.
			return DeviceFrame.GetDeviceFrame(deviceType, frameColor, castDeviceRatio);
		}
	}
	#endregion
}
