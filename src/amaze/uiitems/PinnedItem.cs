/*
 * Draws a map pin at a coordinate, choosing one of several shared, lazily loaded bitmaps by the
 * pin's type. The base OnMapImage receives no image and BOTTOM_LEFT alignment, and getImage
 * supplies the picture for the current type. paintItemContent lets the base draw the pin first,
 * then stamps a one- or two-digit serial number on it, cut from a single strip image of digits.
 * Speed-trap pins are also rotated by their Azimuth and, on a rotating or 3D map, by the GPS
 * heading.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.screens;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.uiitems
{
	public class PinnedItem : OnMapImage
	{
		/// <summary>
		/// Indexes into the two-element arrays from the offset getters: element 0 is the horizontal
		/// shift, element 1 the vertical shift.
		/// </summary>
		private const int X = 0;
		private const int Y = 1;

		/// <summary>
		/// Static, so all pins share one copy of each bitmap; each stays null until a pin that
		/// needs it is first drawn.
		/// </summary>
		private static Image favoriteImage = null;
		private static Image geoImage = null;
		private static Image poiImage = null;
		private static Image selectedImage = null;
		private static Image startRouteImage = null;
		private static Image endRouteImage = null;
		private static Image pinNumbers = null;
		private static Image speedTrapImage = null;
		private static Image speedTrapNoDirImage = null;

		public enum Type
		{
			NONE = -1,
			FAVORITE_PIN = 1,
			GEO_PIN = 2,
			POI_PIN = 3,
			SELECTED_PIN = 4,
			START_ROUTE_FLAG = 5,
			END_ROUTE_FLAG = 6,
			SPEED_TRAP_PIN = 7
		};

		private Type type = Type.GEO_PIN;
		private int serialNumber = -1;
		/// <summary>
		/// Speed-trap heading, where -1 selects the undirected icon; the field starts at 0, so a
		/// speed trap shows the directional icon unless Azimuth is set to -1.
		/// </summary>
		private int azimuth;

		/// <summary>
		/// A serialNumber of 0 or below means no number is painted on the pin.
		/// </summary>
		public PinnedItem(int uniqueID, Coord pinCoordinate, Type type, int serialNumber) : base(pinCoordinate, null, Consts.MAP_ITEM_ALIGN.BOTTOM_LEFT, true)
		{
			this.serialNumber = serialNumber;
			this.type = type;
		}

		public int SerialNumber
		{
			get { return serialNumber; }
		}

		public Type getPinType()
		{
			return type;
		}

		public void setPinType(Type typeToSet)
		{
			this.type = typeToSet;
		}

		public int Azimuth
		{
			get { return azimuth; }
			set { azimuth = value; }
		}

		/// <summary>
		/// Returns a new array on each call, with a different pair when the device id matches the
		/// tested value; paintItemContent adds it to the pin's top-left corner to place a lone
		/// digit.
		/// </summary>
		public static int[] getONE_DIGIT_ON_PIN_OFFSET()
		{
			return (engine.Version.getDeviceId() == "G1002") ? new int[] { 5, 4 } : new int[] { 4, 3 };
		}

		/// <summary>
		/// Offset of the units digit of a two-digit number; the tens digit sits at the pin's
		/// top-left corner with no offset.
		/// </summary>
		public static int[] getSECOND_DIGIT_ON_PIN_OFFSET()
		{
			return (engine.Version.getDeviceId() == "G1002") ? new int[] { 11, 7 } : new int[] { 9, 5 };
		}

		/// <summary>
		/// Each bitmap is loaded on first request and then reused. Types without their own case,
		/// including GEO_PIN and NONE, fall to the default green pin.
		/// </summary>
		protected override Image getImage()
		{
			switch (this.type)
			{
				case Type.FAVORITE_PIN:
					if (favoriteImage == null)
					{
						favoriteImage = GUtils.getImage(@"onMap\pin_favorite.png");
					}
					return favoriteImage;
				case Type.POI_PIN:
					if (poiImage == null)
					{
						poiImage = GUtils.getImage(@"onMap\pin_blue.png");
					}
					return poiImage;
				case Type.SELECTED_PIN:
					if (selectedImage == null)
					{
						selectedImage = GUtils.getImage(@"onMap\pin_red.png");
					}
					return selectedImage;
				case Type.START_ROUTE_FLAG:
					if (startRouteImage == null)
					{
						startRouteImage = GUtils.getImage(@"onMap\flagStart.png");
					}
					return startRouteImage;
				case Type.END_ROUTE_FLAG:
					if (endRouteImage == null)
					{
						endRouteImage = GUtils.getImage(@"onMap\flagEnd.png");
					}
					return endRouteImage;
				case Type.SPEED_TRAP_PIN:
					{
						// Lazy loading: only load the image if it is needed
						if (speedTrapImage == null)
						{
							speedTrapImage = GUtils.getImage(@"onMap\speedCamera_small.png");
						}
						if (speedTrapNoDirImage == null)
						{
							speedTrapNoDirImage = GUtils.getImage(@"onMap\speedCamera_noDir_small.png");
						}

						// The icon is turned by azimuth + 180; when the map rotates or is in 3D,
						// the GPS heading is subtracted so the icon keeps its bearing on the
						// turned map. Example: azimuth 90 and GPS heading 30 give 270 − 30 = 240.
						if (this.azimuth != -1)
						{
							// With azimuth
							double rotatedAngle = this.azimuth + 180;
							DataManager dataManager = MainFSM.getInstance().m_dataManager;
							if (dataManager.getMap().getRotateEnable() || dataManager.getMap().isIn3DMode())
							{
								rotatedAngle -= dataManager.getGpsAzimuth();
							}
							return GUtils.rotateIconImage(rotatedAngle, speedTrapImage);
						}
						else
						{
							// Without azimuth
							return speedTrapNoDirImage;
						}
					}
				default:
					if (geoImage == null)
					{
						geoImage = GUtils.getImage(@"onMap\pin_green.png");
					}
					return geoImage;
			}
		}

		/// <summary>
		/// Holds every digit glyph side by side in one image, loaded once and shared like the pin
		/// bitmaps.
		/// </summary>
		private Image getPinNumbers()
		{
			if (pinNumbers == null)
			{
				pinNumbers = GUtils.getImage(@"onMap\pinsNumbers.png");
			}
			return pinNumbers;
		}

		public void paintShadow(Graphics g)
		{
			// The pin type's integer value selects the shadow; when none is returned, nothing is
			// drawn.
			Image pinShadow = getShadow((int)getPinType());
			if (pinShadow == null)
			{
				return;
			}

			drawImage(g, pinShadow);
		}

		public override void paintItemContent(Graphics g)
		{
			base.paintItemContent(g);

			Image allPinNumbers = getPinNumbers();

			int height = getImage().Height;

			// The base has already drawn the pin, so returning here leaves a pin without a number.
			if (this.serialNumber <= 0)
			{
				return;
			}

			if (this.serialNumber < 10)
			{
				// All glyphs are taken to be as wide as the gap between the first two entries of
				// pinsDigitsFontWidth, which gives each digit's left edge in the strip; the
				// digit's own entry is the source x.
				int width = Consts.pinsDigitsFontWidth[1] - Consts.pinsDigitsFontWidth[0];
				// pointCord.Y minus the pin height reaches the top of the bottom-left-anchored
				// image, so the digit offsets are measured from the pin's top-left corner.
				Rectangle picRect = new Rectangle(this.pointCord.X + getONE_DIGIT_ON_PIN_OFFSET()[X], this.pointCord.Y - height + getONE_DIGIT_ON_PIN_OFFSET()[Y], width, allPinNumbers.Height);
				g.DrawImage(allPinNumbers, picRect, Consts.pinsDigitsFontWidth[this.serialNumber], 0, width, allPinNumbers.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
			}
			else
			{
				// Splits into tens and units. For example, 27 gives 2, drawn at the corner, and 7,
				// shifted by the second-digit offset.
				int digit1 = this.serialNumber / 10;
				int digit2 = this.serialNumber % 10;

				int width = Consts.pinsDigitsFontWidth[1] - Consts.pinsDigitsFontWidth[0];
				Rectangle picRect = new Rectangle(this.pointCord.X, this.pointCord.Y - height, width, allPinNumbers.Height);
				g.DrawImage(allPinNumbers, picRect, Consts.pinsDigitsFontWidth[digit1], 0, width, allPinNumbers.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);

				picRect = new Rectangle(this.pointCord.X + getSECOND_DIGIT_ON_PIN_OFFSET()[X], this.pointCord.Y - height + getSECOND_DIGIT_ON_PIN_OFFSET()[Y], width, allPinNumbers.Height);
				g.DrawImage(allPinNumbers, picRect, Consts.pinsDigitsFontWidth[digit2], 0, width, allPinNumbers.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
			}

		}
	}
}
