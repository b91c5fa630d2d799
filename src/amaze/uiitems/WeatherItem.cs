/*
 * Draws a small weather box right-aligned over the map screen, showing a condition icon, a wind
 * box or a temperature box. The owner sets rotationIndex and calls updateWeatherIcons. That call
 * moves to the form's thread, sizes and places the control through PrepareToPaint, and repaints.
 * OnPaint then asks the data manager's synop record which kind to draw for that index. Numbers are
 * drawn glyph by glyph from one strip image whose glyph boundaries come from an int array, so
 * width measuring and drawing must follow the same index rules. PrepareToPaint repeats the width
 * sums of the drawing methods, so the two must change together.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.infra.ui;
using com.renvavo.infra.lntimer;
using com.renvavo.infra.location.api;

namespace com.renvavo.amaze.uiitems
{
	/// <summary>
	/// A WinForms control that owns its images but reads every weather value from the DataManager's
	/// synop record at paint time.
	/// </summary>
	public class WeatherItem : Control
	{
		public const long WEATHER_ICON_MAX_DISPLAY_TIME = 3000;

		private DataManager dataManager;

		/** On what kind of data should be rotated*/
		int rotationDisplayIndex;

		/** All image used for weather items*/
		Image weatherDigitFontImage, windArrowImage, noWeatherImage, windSpeedUnitImage;

		/** If measure system has been changed we need to reload wind speed unit image*/
		int lastMeasurementSystem = -1;

		/** Standart size for wind icon weather*/
		int arrowWindHeight, arrowWindWidth;

		/** Size of weather icon*/
		public int weatherIconWidth, weatherIconHeight;

		/** Character positions in the weather font image and its height*/
		int[] digitsWeatherFontWidth;
		int digitsWeatherFontHeight;

		/** Item index in list*/
		public int rotationIndex;

		/** Last display weather time to get some timeout*/
		long lastChangeDisplayTime;

		/** Size of parent map screen*/
		Size parentSize;

		/** Place between arrow and number parameters*/
		public static int X_OFFSET_FROM_WEATHER_BORDER;

		/** if some images missing we should not paint weather window at all*/
		bool stripImagesExist;


		/// <summary>
		/// Supplies the form whose thread all UI work is marshalled to, the client size, and the
		/// map buffer used as backdrop for the condition icon.
		/// </summary>
		private MapScreenManager parent;

		/// <summary>
		/// These delegates match updateWeatherIcons and SetVisible, so each method can re-run
		/// itself through Control.Invoke.
		/// </summary>
		private delegate void PaintWeatherItemCallback();
		private delegate bool SetVisibleCallback(bool bVisible);
		/// <summary>
		/// Every call of loadWindSpeedImageOnMeasureSystemChanged sets this back to true; this
		/// class only exposes it through Animate.
		/// </summary>
		private bool animate = true;


		/// <summary>
		/// The parent size is read only once here, so ParentSize must be set again if the map
		/// screen is resized. The glyph boundaries and the wind-arrow frame width come from
		/// engine.Version, not from the images, so they must match the loaded image files.
		/// </summary>
		public WeatherItem(MapScreenManager mapScreenManager)
		{
			parent = mapScreenManager;
			dataManager = mapScreenManager.dataManager;
			parentSize = mapScreenManager.getClientSize();

			// The offset is static and is reset to 3 by every new instance, so all instances share
			// it.
			X_OFFSET_FROM_WEATHER_BORDER = 3;

			// load all images used for weather
			weatherDigitFontImage = GUtils.getImage("onMap\\numbersWeather.png");
			digitsWeatherFontHeight = weatherDigitFontImage.Height;
			windArrowImage = GUtils.getImage("onMap\\arrowsWind.png");
			arrowWindHeight = windArrowImage.Height;
			noWeatherImage = GUtils.getImage("onMap\\noWeather.png");
			// The no-weather image sets the standard box size: text boxes are never narrower than
			// this width, and all boxes are this tall.
			weatherIconWidth = noWeatherImage.Width;
			weatherIconHeight = noWeatherImage.Height;
			// At this point lastMeasurementSystem is -1 and no unit image is loaded, so this call
			// always loads one.
			loadWindSpeedImageOnMeasureSystemChanged();
			StripImagesExist = windSpeedUnitImage != null &&
				noWeatherImage != null &&
				windArrowImage != null &&
				weatherDigitFontImage != null;
			// if strip position in realtime we need all theses sizes static
			arrowWindWidth = engine.Version.getWeatherArrowsWindWidth();
			digitsWeatherFontWidth = engine.Version.getWeatherFontWidth();
		}

		public int RotationDisplayIndex
		{
			get { return rotationDisplayIndex; }
			set { rotationDisplayIndex = value; }
		}

		public long LastChangeDisplayTime
		{
			get { return lastChangeDisplayTime; }
			set { lastChangeDisplayTime = value; }
		}

		public Size ParentSize
		{
			get { return parentSize; }
			set { parentSize = value; }
		}

		public bool Animate
		{
			get { return animate; }
			set { animate = value; }
		}

		public bool StripImagesExist
		{
			get { return stripImagesExist; }
			set { stripImagesExist = value; }
		}

		/// <summary>
		/// Reloads the unit image only when none is loaded or the user's measurement setting
		/// differs from the last one seen. Setting 0 loads the kph image; any other value loads the
		/// mph image. Animate is set true on every call, whether or not the image changed.
		/// </summary>
		public void loadWindSpeedImageOnMeasureSystemChanged()
		{
			if ((windSpeedUnitImage == null) || (dataManager.userSettings.MeasurmentMethod != lastMeasurementSystem))
			{
				lastMeasurementSystem = dataManager.userSettings.MeasurmentMethod;
				if (lastMeasurementSystem == 0)
				{
					windSpeedUnitImage = GUtils.getImage("onMap\\kph.png");
				}
				else
				{
					windSpeedUnitImage = GUtils.getImage("onMap\\mph.png");
				}
			}
			Animate = true;
		}

		/// <summary>
		/// Invoke blocks the calling thread until the update has run on the form's thread. A hidden
		/// control is neither resized nor repainted.
		/// </summary>
		public void updateWeatherIcons()
		{
			// The form's thread is asked: this control's handle may not exist yet, and it must be
			// made on the form's thread.
			if (parent.screen.InvokeRequired)
			{
				parent.screen.Invoke(new PaintWeatherItemCallback(updateWeatherIcons), new object[] { });
			}
			else
			{
				if (Visible)
				{
					// Size and position are set before Refresh so the paint uses the width for the
					// current item type.
					PrepareToPaint();
					// An open shortcut menu stays on top, so its bar under this corner keeps working.
					if (!ShortcutMenuItem.getInstance().Open)
					{
						BringToFront();
					}
					Refresh();
				}
			}
		}

		/// <summary>
		/// Draws the speed digits centred in the space left of the unit image, with the unit image
		/// flush against the right edge. One arrow frame is drawn below the digits. Example: speed
		/// text 20 px, unit 15 px, offset 3, standard width 40 gives a box width of max(20+15+6,
		/// 40)=41 and text x=(41-15-20)/2=3.
		/// </summary>
		private void drawWindIcon(Graphics g, String speed, int direction)
		{
			bool endsWithDegree = false;
			char firstChar = '0';
			// Non-digit glyphs for the wind box start at strip index 14; PrepareToPaint uses the
			// same value.
			int unitPositionInd = 14;

			// draw wind speed first
			int speedWidth = getFontStringWidth(speed, digitsWeatherFontWidth, firstChar, unitPositionInd, endsWithDegree);
			int unitImageWidth = windSpeedUnitImage.Width;
			int windIconWidth = Math.Max(speedWidth + unitImageWidth + 2 * X_OFFSET_FROM_WEATHER_BORDER, weatherIconWidth);
			int x = (windIconWidth - unitImageWidth - speedWidth) / 2;

			// fill background
			SolidBrush br = new SolidBrush(Theme.WEATHER_TEMPERATURE_WIND_BACKGROUND);
			// The fill is inset one pixel, and the frame ends at width-1 because DrawRectangle
			// covers one pixel more than its given size.
			g.FillRectangle(br, 1, 1, windIconWidth - 2, weatherIconHeight - 2);

			// draw frame
			Pen p = new Pen(Theme.WEATHER_TEMPERATURE_WIND_FRAME);
			g.DrawRectangle(p, 0, 0, windIconWidth - 1, weatherIconHeight - 1);

			br.Dispose();
			p.Dispose();

			// draw wind speed text
			drawString(g, speed, weatherDigitFontImage, digitsWeatherFontWidth, digitsWeatherFontHeight, unitPositionInd, x, 0, endsWithDegree);

			// draw wind speed unit
			Rectangle r = new Rectangle(windIconWidth - unitImageWidth, 0, unitImageWidth, windSpeedUnitImage.Height);
			g.DrawImage(windSpeedUnitImage, r, 0, 0, windSpeedUnitImage.Width, windSpeedUnitImage.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);

			// draw wind arrow
			int arrowPosition = (int)((direction / 45.0 + 0.5) % 8);
			x = (windIconWidth - unitImageWidth - arrowWindWidth) / 2;
			// The arrow sits on the row below the digits, centred in the area left of the unit
			// image, like the speed text.
			r = new Rectangle(x, digitsWeatherFontHeight, arrowWindWidth, arrowWindHeight);
			g.DrawImage(windArrowImage, r, arrowWindWidth * arrowPosition, 0, arrowWindWidth, arrowWindHeight, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			paintItemContent(pe.Graphics);
		}

		/// <summary>
		/// Item type 0 draws the condition icon, 1 the wind box and 2 the temperature box; any
		/// other type paints nothing. Without data, drawWeatherIcon shows the no-weather image.
		/// </summary>
		protected void paintItemContent(Graphics g)
		{
			SynopRecord synopRecord = dataManager.getSynopRecord();
			if (synopRecord.hasData())
			{
				switch (synopRecord.getItemType(rotationIndex))
				{
					case 0:
						drawWeatherIcon(g);
						break;
					case 1:
						drawWindIcon(g, synopRecord.getWindSpeed(), synopRecord.getWindDirection());
						break;
					case 2:
						// The sign is prepended to the absolute value, so the string can start
						// with '-', which maps to its own glyph.
						drawTemperatureIcon(g,
						synopRecord.getTemperatureSign() + synopRecord.getTemperatureAbsValue(),
						synopRecord.getTemperatureUnit().ToString());
						break;
				}
			}
			else // We have no data to display
			{
				drawWeatherIcon(g);
			}
		}

		/// <summary>
		/// Copies the map buffer region under the control first, then draws the icon with
		/// transparency over it, so transparent icon pixels show the map. The source column matches
		/// the X that PrepareToPaint gives the control when the icon is weatherIconWidth wide; the
		/// source row is always 0.
		/// </summary>
		private void drawWeatherIcon(Graphics g)
		{
			Image icon = null;
			SynopRecord item = dataManager.getSynopRecord();
			if (item.hasData())
			{
				icon = item.getIcon();
			}
			else if (noWeatherImage != null)
			{
				icon = noWeatherImage;
			}

			if (icon != null)
			{
				int startX = ParentSize.Width - icon.Width - LNScreen.gpsBoxStartLocationX;
				Rectangle r = new Rectangle(0, 0, icon.Width, icon.Height);
				g.DrawImage(parent.getMapItem().mapBuffer, r, startX, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, new ImageAttributes());
				g.DrawImage(icon, r, 0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
			}
		}

		/// <summary>
		/// Draws two rows. The first is the signed value plus a degree glyph, centred in the box.
		/// The second is the unit string from the same strip, with no degree glyph, shifted right
		/// by the border offset. Temperature non-digit glyphs start at strip index 10.
		/// </summary>
		private void drawTemperatureIcon(Graphics g, String temperatureStr, String unit)
		{
			bool endsWithDegree = true;
			char firstChar = '0';
			int unitPositionInd = 10;

			// draw temperature first
			int temperatureWidth = getFontStringWidth(temperatureStr, digitsWeatherFontWidth, firstChar, unitPositionInd, endsWithDegree);
			// Only the value row sets the box width, which matches the sum in PrepareToPaint.
			int tempertureIconWidth = Math.Max(temperatureWidth + 2 * X_OFFSET_FROM_WEATHER_BORDER, weatherIconWidth);

			// fill background
			SolidBrush br = new SolidBrush(Theme.WEATHER_TEMPERATURE_WIND_BACKGROUND);
			g.FillRectangle(br, 1, 1, tempertureIconWidth - 2, weatherIconHeight - 2);

			// draw frame
			Pen p = new Pen(Theme.WEATHER_TEMPERATURE_WIND_FRAME);
			g.DrawRectangle(p, 0, 0, tempertureIconWidth - 1, weatherIconHeight - 1);

			br.Dispose();
			p.Dispose();

			int x = (tempertureIconWidth - temperatureWidth) / 2;
			drawString(g, temperatureStr, weatherDigitFontImage, digitsWeatherFontWidth, digitsWeatherFontHeight, unitPositionInd, x, 0, endsWithDegree);

			// draw temperature unit
			temperatureWidth = getFontStringWidth(unit, digitsWeatherFontWidth, firstChar, unitPositionInd, false);
			x = (tempertureIconWidth - temperatureWidth) / 2 + X_OFFSET_FROM_WEATHER_BORDER;
			drawString(g, unit, weatherDigitFontImage, digitsWeatherFontWidth, digitsWeatherFontHeight, unitPositionInd, x, digitsWeatherFontHeight, false);
		}

		/**
	* Returns width of string by fonts array, firstChar is char coresponding first 
	* image in font image. Last parameter indicates whether String contains character on
	* end in unit position
	*/
		protected int getFontStringWidth(String str, int[] font, char firstChar, int unitPositionInd, bool endsWithDegree)
		{
			int result = 0;
			int strLength = str.Length;
			for (int i = 0; i < strLength; i++)
			{
				char symbol = str[i];
				if (symbol >= firstChar && symbol <= '9')
				{
					result += font[symbol - firstChar + 1] - font[symbol - firstChar];
				}
				else
				{
					if (symbol == 'C')
					{
						result += font[unitPositionInd + 1] - font[unitPositionInd + 0];
					}
					else if (symbol == 'F')
					{
						result += font[unitPositionInd + 2] - font[unitPositionInd + 1];
					}
					else if (symbol == '-')
					{
						result += font[unitPositionInd + 3] - font[unitPositionInd + 2];
					}
					else
					{
						result += font[unitPositionInd + 4] - font[unitPositionInd + 3];
					}
				}
			}
			// add width of degree symbol
			if (endsWithDegree)
			{
				result += font[font.Length - 1] - font[font.Length - 2];
			}
			return result;
		}

		/// <summary>
		/// Uses the same index rules as getFontStringWidth, copying each glyph's span from row 0 of
		/// the strip and advancing by its width. For the same arguments, the drawn width therefore
		/// equals the measured width.
		/// </summary>
		private void drawString(Graphics g, String str, Image fontImage, int[] xPosition, int fontHeight, int firstUnitPosition, int x, int y, bool endsWithDegree)
		{
			int length = str.Length;
			char firstChar = '0';
			// x - current string position
			int strX = 0;
			Rectangle r;
			int letterWidth;
			for (int si = 0; si < length; si++)
			{
				char symbol = str[si];
				if (symbol >= firstChar && symbol <= '9') // print number
				{
					letterWidth = xPosition[symbol - firstChar + 1] - xPosition[symbol - firstChar];
					r = new Rectangle(x + strX, y, letterWidth, fontHeight);
					g.DrawImage(fontImage, r, xPosition[symbol - firstChar], 0, letterWidth, fontHeight, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
					strX += letterWidth;
				}
				else
				{
					if (symbol == 'C') // print degree celsium unit
					{
						letterWidth = xPosition[firstUnitPosition + 1] - xPosition[firstUnitPosition];
						r = new Rectangle(x + strX, y, letterWidth, fontHeight);
						g.DrawImage(fontImage, r, xPosition[firstUnitPosition], 0, letterWidth, fontHeight, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
						strX += letterWidth;
					}
					else if (symbol == 'F') // print degree fahrenheit  unit
					{
						letterWidth = xPosition[firstUnitPosition + 2] - xPosition[firstUnitPosition + 1];
						r = new Rectangle(x + strX, y, letterWidth, fontHeight);
						g.DrawImage(fontImage, r, xPosition[firstUnitPosition + 1], 0, letterWidth, fontHeight, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
						strX += letterWidth;
					}
					else if (symbol == '-') // print minus sign
					{
						letterWidth = xPosition[firstUnitPosition + 3] - xPosition[firstUnitPosition + 2];
						r = new Rectangle(x + strX, y, letterWidth, fontHeight);
						g.DrawImage(fontImage, r, xPosition[firstUnitPosition + 2], 0, letterWidth, fontHeight, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
						strX += letterWidth;
					}
					else // print wind speed unit
					{
						letterWidth = xPosition[firstUnitPosition + 4] - xPosition[firstUnitPosition + 3];
						r = new Rectangle(x + strX, y, letterWidth, fontHeight);
						g.DrawImage(fontImage, r, xPosition[firstUnitPosition + 3], 0, letterWidth, fontHeight, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
						strX += letterWidth;
					}
				}
			}

			// print degree sign 
			if (endsWithDegree)
			{
				letterWidth = xPosition[xPosition.Length - 1] - xPosition[xPosition.Length - 2];
				r = new Rectangle(x + strX, y, letterWidth, fontHeight);
				g.DrawImage(fontImage, r, xPosition[xPosition.Length - 2], 0, letterWidth, fontHeight, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
				strX += letterWidth;
			}
		}

		/// <summary>
		/// Computes the width that the paint methods will use for the current item type, keeps the
		/// current Y, and always uses the standard height. An item type other than 0, 1 or 2 leaves
		/// the width at 0.
		/// </summary>
		private void PrepareToPaint()
		{
			SynopRecord item = dataManager.getSynopRecord();
			int x = 0;
			if (item != null && item.hasData())
			{
				bool endsWithDegree;
				char firstChar = '0';
				int unitPositionInd;
				int length;
				int unitWidth;
				int intWidth;

				switch (item.getItemType(rotationIndex))
				{
					case 0:
						x = weatherIconWidth;
						break;
					case 1:
						endsWithDegree = false;
						unitPositionInd = 14;
						length = getFontStringWidth(item.getWindSpeed(), digitsWeatherFontWidth, firstChar, unitPositionInd, endsWithDegree);
						unitWidth = windSpeedUnitImage.Width;
						// This is the same sum as in drawWindIcon: text, unit image and both
						// border offsets, never below the standard width.
						x = Math.Max(length + unitWidth + 2 * X_OFFSET_FROM_WEATHER_BORDER, weatherIconWidth);
						break;
					case 2:
						endsWithDegree = true;
						unitPositionInd = 10;
						intWidth = getFontStringWidth(item.getTemperatureSign() + item.getTemperatureAbsValue(), digitsWeatherFontWidth, firstChar, unitPositionInd, endsWithDegree);
						x = Math.Max(intWidth + 2 * X_OFFSET_FROM_WEATHER_BORDER, weatherIconWidth);
						break;
				}
			}
			else
			{
				x = weatherIconWidth;
			}

			// The right edge sits gpsBoxStartLocationX pixels in from the parent's right edge.
			// Example: parent width 480, gpsBoxStartLocationX 10 and width 41 give X = 480-41-10 =
			// 429.
			Location = new Point(ParentSize.Width - x - LNScreen.gpsBoxStartLocationX, Location.Y);
			Size = new Size(x, weatherIconHeight);
		}

		/// <summary>
		/// Returns true only when called on the form's thread and the visibility actually changed.
		/// A call from another thread re-runs itself through Invoke and then returns false whatever
		/// that call returned. Any exception also yields false.
		/// </summary>
		public bool SetVisible(bool bVisible)
		{
			try {
				if (parent.screen.InvokeRequired)
				{
					SetVisibleCallback callback = new SetVisibleCallback(this.SetVisible);
					parent.screen.Invoke(callback, new object[]{bVisible});
				}
				else
				{
					if (Visible == bVisible)
					{
						return false;
					}
					Visible = bVisible;
					return true;
				}
			} catch (Exception) {}
			
			return false;
		}
	}
}
