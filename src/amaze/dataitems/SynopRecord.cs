/*
 * Holds one weather observation: an icon image, a wind speed string, a wind direction and a
 * Celsius temperature. set(key, value) fills it, and setReady records which of ICON, WIND and
 * TEMPERATURE are present. getItemType and hasData read that list. setMeasureMethod with 1
 * switches the reported unit to 'F' and wind speed to mph.
 */
using System;
using com.renvavo.amaze.engine;
using com.renvavo.util;
using com.renvavo.infra.ui;
using com.renvavo.amaze.dataitems;
using com.renvavo.infra;

namespace com.renvavo.amaze.dataitems
{
	public class SynopRecord : DataItem
	{
		public const int NO_DATA = -1;
		public const int ICON = 0;
		public const int WIND = 1;
		public const int TEMPERATURE = 2;

		private System.Drawing.Image icon;
		private string windSpeed;
		private int windDirection;
		private int temperature;
		private bool ready = false;
		private char temperatureUnit;
		/// <summary>
		/// Up to three item codes in fixed order; only the first itemsAmount entries are valid.
		/// </summary>
		private int[] supportedItems;
		protected int itemsAmount;
		private int measureMethod;

		public SynopRecord()
		{
			supportedItems =  new int[3];
			reset(true);
		}

		public void setMeasureMethod(int currentMeasureMethod) { 
			measureMethod = currentMeasureMethod;
			// Method 1 gives 'F'; any other value gives 'C'.
			temperatureUnit = (measureMethod == 1) ? 'F' : 'C';
		}

		public override byte getType()
		{
			return 11;
		}

		public override void readObject(byte[] o)
		{
		}

		public override byte[] writeObject()
		{
			return null;
		}

		public override string formattedString()
		{ return null; }

		/// <summary>
		/// Passing false keeps the current unit. measureMethod is never cleared here.
		/// </summary>
		public void reset(bool resetTemperatureUnit) {
			icon = null;
			windSpeed = null;
			windDirection = 0;
			temperature = 0;
			ready = false;
			for(int i = 0; i < 3; i++) 
			{
				supportedItems[i] = 0;
			}
			itemsAmount = 0;
			if (resetTemperatureUnit) {
				temperatureUnit = 'C';
			}
		}

		public string toString() {
			if (windSpeed != null) {
				return "temp:" + temperature +
				" speed:" + windSpeed +
				" dir:" + windDirection;
			} else {
				return "synop record not full";
			}
		}

		/// <summary>
		/// Indices at or above itemsAmount return NO_DATA. The index must not be negative.
		/// </summary>
		public int getItemType(int index) {
			if (index < itemsAmount) {
				return supportedItems[index];
			} else {
				return NO_DATA;
			}
		}

		public string getTemperatureSign() {
			if (temperature >= 0) {
				return "";
			} else {
				return "-";
			}
		}

		public System.Drawing.Image getIcon() { return icon; }

		public string getWindSpeed() {
			return getSpeed(windSpeed);
		}

		public int getWindDirection() { return windDirection; }

		public int getTemperatureAbsValue() {
			// Converts the Celsius value through formatTemperatureToString for the current method,
			// parses the result to an int and makes it non-negative. The sign comes separately
			// from getTemperatureSign, which tests the raw Celsius value.
			return Math.Abs(Int32.Parse(StringUtils.formatTemperatureToString(temperature.ToString(), measureMethod, false, false)));
		}

		public bool hasData() {
			return itemsAmount > 0;
		}

		/// <summary>
		/// Adds codes in the order icon, wind, temperature. A temperature of exactly 0 counts as
		/// absent. An icon and a temperature of 5 with no wind give [ICON, TEMPERATURE] and a count
		/// of 2.
		/// </summary>
		private int evaluateSupportedItems() {
			int currentAmount = 0;
			if (icon != null) {
				supportedItems[currentAmount++] = ICON;
			}
			if (windSpeed != null) {
				supportedItems[currentAmount++] = WIND;
			}
			if (temperature != 0) {
				supportedItems[currentAmount++] = TEMPERATURE;
			}
			return currentAmount;
		}

		public int getSupportedItemsAmount() { return itemsAmount; }

		public bool isReady() { return ready; }

		/// <summary>
		/// The argument is ignored: the record is always marked ready and the item list is rebuilt.
		/// </summary>
		public void setReady(bool ready)
		{
			itemsAmount = evaluateSupportedItems();
			this.ready = true;
		}

		/// <summary>
		/// Unknown keys are ignored, and non-numeric values make Int32.Parse throw. Icon codes are
		/// padded to two digits. Codes above 3 always use the day image. Codes 0 to 3 use the day
		/// image from hour 6 to 18 and the night image otherwise, so "2" at 20:00 loads
		/// "onMap\02_night.png".
		/// </summary>
		public void set(string key, string value)
		{
			if (key.Equals("Icon")) {
				if (value.Length < 2) {
					value = '0' + value;
				}
				int icn = Int32.Parse(value);
				if ( icn > 3) {
					icon = GUtils.getImage("onMap\\" + value + "_day.png");
				} else {
					DateTime cd = DateTime.Now;
					int hour = cd.Hour;
					if (hour >= 6 && hour <= 18) {
						icon = GUtils.getImage("onMap\\" + value + "_day.png");
					} else {
						icon = GUtils.getImage("onMap\\" + value + "_night.png");
					}
				}
			}
			else if (key.Equals("WindSpeedInKpH")) {
				windSpeed = value;
			}
			else if (key.Equals("WindDirection")) {
				windDirection = Int32.Parse(value);
			}
			else if (key.Equals("TemperatureInCelsius")) {
				temperature = Int32.Parse(value);
			}
		}

		public char getTemperatureUnit() { 
			return temperatureUnit;
		}

		/// <summary>
		/// Method 1 converts the km/h text to mph; other methods return it unchanged.
		/// </summary>
		private string getSpeed(String speed) {
			if (measureMethod == 1) {
				return StringUtils.convertKmphToMph(speed);
			} else {
				return speed;
			}
		}

		public override void onFocused() {}
	}
}
