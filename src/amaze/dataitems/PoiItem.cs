/*
 * Extends a GeoItem with point-of-interest data: twelve string fields kept in the base field table
 * at indices RADIUS (11) to PROVIDER_ID (22), an extra-data flag and an optional list of
 * entry-point coordinates. readObjectAsLLP reads the base fields and then fromLLPPoiFields, and
 * writeLLPObject writes the base text and then toLLPStringPoiFields, so the reader and writer must
 * use the same token order. formattedString builds the display text, and
 * getDestinationCoordinateForNavigation picks the first entry point before falling back to the
 * item's own coordinate.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using com.renvavo.amaze.engine;
using com.renvavo.util;
using com.renvavo.amaze.dataitems;

namespace com.renvavo.amaze.dataitems {
	public class PoiItem :GeoItem {
	
		/// <summary>
		/// With 23 fields, toLLPStringPoiFields writes indices 11 through 22, which is twelve
		/// values.
		/// </summary>
		public static int NUMBER_OF_FIELDS = 23;
        public const int RADIUS = 11;
		public const int BUSINESS_NAME = 12; 
		public const int LOOKIN = 13;
		public const int MAJOR = 14;
		public const int MINOR = 15;
		public const int SUBMINOR = 16;
		public const int TYPE_ID = 17;
		public const int CATEGORY = 18;
		public const int CATEGORY_FIXED = 19;
		public const int PHONE_NUMBER = 20;
		public const int POI_ID = 21;
		public const int PROVIDER_ID = 22;

		/// <summary>
		/// Set through setAsWeatherItem; it makes formattedString use one of the two weather
		/// formats.
		/// </summary>
		public bool isWeatherItem = false;
		private bool isExtraDataAvailable = false;
		private Image imageMIME = null;
		/// <summary>
		/// Holds Coord objects and is created on the first add, so null means there are no entry
		/// points.
		/// </summary>
		private ArrayList entryPoints = null;
		private string poiURLToBrowse = "";

		public PoiItem() : base (NUMBER_OF_FIELDS) {
		}

		/// <summary>
		/// Any exception from parsing is discarded, so a short token stream leaves the fields read
		/// so far set and the rest at their defaults.
		/// </summary>
		public PoiItem(LLPTokenizer llptok) : base(NUMBER_OF_FIELDS) {
			try {
				fromLLP(llptok);
			} catch (Exception ) {
			}
		}

		public PoiItem(GeoItem gi) : base(NUMBER_OF_FIELDS) {
			copy(gi);
		}

		public override byte getType() {
			return BUSINESS_NAME;
		}

		/// <summary>
		/// Each setter here stores an empty string in place of null.
		/// </summary>
		public void setRadius(string radius) {
			setField(RADIUS, radius != null ? radius : "");
		}

		public void setBusinessName( string businessName ) {
			setField(BUSINESS_NAME, businessName != null ? businessName : "");
		}

		public void setLookin( string lookin ) {
			setField(LOOKIN, lookin != null ? lookin : "");
		}

		public void setMajor( string major ) {
			setField(MAJOR, major != null ? major : "");
		}

		public void setMinor( string minor ) {
			setField(MINOR, minor != null ? minor : "");
		}

		public void setSubminor( string subminor ) {
			setField(SUBMINOR, subminor != null ? subminor : "");
		}

		public void setTypeid( string typeid ) {
			setField(TYPE_ID, typeid != null ? typeid : "");
		}

		public void setPhoneNumber( string phone ) {
			setField(PHONE_NUMBER, phone != null ? phone : "");
		}

		public void setProviderId( string providerId ) {
			setField(PROVIDER_ID, providerId != null ? providerId : "");
		}

		public void setPoiId( string poiId ) {
			setField(POI_ID, poiId != null ? poiId : "");
		}

		protected override void readObjectAsLLP(LLPTokenizer llp) {
			base.readObjectAsLLP(llp);
			fromLLPPoiFields(llp);
		}

		protected override string writeLLPObject() {
			StringBuilder buffer = new StringBuilder();

			buffer.Append(base.writeLLPObject());
			buffer.Append(toLLPStringPoiFields());

			return buffer.ToString();
		}

		/// <summary>
		/// Tokens are read in this order: radius, business name, lookin, major, minor, subminor,
		/// type id, two category tokens, phone, POI id, provider id, the extra-data flag, then an
		/// optional entry-point count and block.
		/// </summary>
		public void fromLLPPoiFields(LLPTokenizer llp) {
			setRadius(llp.nextString());
			// Reverses the "&dz;" escape that toLLPStringPoiFields applies, so a delimiter inside
			// the name survives the round trip.
			setBusinessName(StringUtils.replace(llp.nextString(), "&dz;", LLP_DATA_DELIMITER_C_STR));
			setLookin(llp.nextString());
			setMajor(llp.nextString());
			setMinor(llp.nextString());
			setSubminor(llp.nextString());
			setTypeid(llp.nextString());
			// The two tokens match CATEGORY and CATEGORY_FIXED as written by toLLPStringPoiFields,
			// but their values are not restored.
			llp.skip(2); /* skip category ans suncategory */
			setPhoneNumber(llp.nextString());
			setPoiId(llp.nextString());
			setProviderId(llp.nextString());

			string extdataAvailable = llp.nextString();
			// Only the exact text "1" sets the flag; any other value, empty or null, clears it.
			setIsExtraDataAvailable(!string.IsNullOrEmpty(extdataAvailable) && extdataAvailable.Equals("1"));

			// Entry points are read only when the settings do not report a changed format. A
			// missing or non-numeric count throws, the exception is swallowed, and entryPoints is
			// left as it was.
			if (!MainFSM.getInstance().m_dataManager.userSettings.isApplicationUpgradedAndFormatChanged()) {
				try {
					/* can be or can be not */
					int numOfEp = llp.nextInt();
					if (numOfEp > 0) {
						fromLlpStringEntryPoints(llp.nextString(), numOfEp);
					}
				} catch (Exception ) {
				}
			}
		}

		public string toLLPStringPoiFields() {
			StringBuilder buffer = new StringBuilder();
			string currentItem;
			// Writes each field followed by a delimiter. In the business name, a delimiter is
			// replaced by "&dz;".
			for(int i = RADIUS; i < NUMBER_OF_FIELDS; i++) {
				currentItem = getField(i);
				if (i == BUSINESS_NAME) {
					buffer.Append(StringUtils.replace(currentItem,LLP_DATA_DELIMITER_C_STR, "&dz;"));
				} else {
					buffer.Append(currentItem);
				}
				buffer.Append(DataItem.LLP_DATA_DELIMITER_C_STR);
			}

			// Then the flag as '1' or '0' and the entry-point block, each followed by a delimiter.
			buffer.Append(isExtraDataAvailable ? '1' : '0').Append(DataItem.LLP_DATA_DELIMITER_C_STR);
			buffer.Append(toLlpStringEntryPoints()).Append(DataItem.LLP_DATA_DELIMITER_C_STR);

			return buffer.ToString();
		}

		/// <summary>
		/// With no points this gives "0". Otherwise it gives the count, a delimiter, then four
		/// comma-separated values per point (east, north, zone, north-half as 1 or 0). Two points
		/// give "2&lt;delimiter&gt;e1,n1,z1,1,e2,n2,z2,0".
		/// </summary>
		private string toLlpStringEntryPoints() {
			StringBuilder buffer = new StringBuilder();
			int numOfEp = 0;
			Coord ep = null;
			if (entryPoints != null && entryPoints.Count > 0) {
				numOfEp = entryPoints.Count;
				buffer.Append(numOfEp).Append(DataItem.LLP_DATA_DELIMITER_C_STR);
				for(int i = 0; i < numOfEp; i++) {
					try {
						ep = (Coord) entryPoints[i];
						if (i > 0) {
							buffer.Append(',');
						}
					} catch (Exception ) {
					}
					if (ep != null) {
						buffer.Append(ep.East).Append(',');
						buffer.Append(ep.North).Append(',');
						buffer.Append(ep.getZone()).Append(',');
						buffer.Append(ep.getNorthHalf() ? 1 : 0);
					}
				}
			} else {
				buffer.Append(numOfEp);
			}
			return buffer.ToString();
		}

		/// <summary>
		/// Entry i reads items 4i to 4i+3, so the second entry uses items 4 to 7. Parsing stops at
		/// the first entry that fails or runs out of items, and the entries parsed before it are
		/// kept. Parsed points are added to any existing list.
		/// </summary>
		private void fromLlpStringEntryPoints(string bufferDataToParse, int numOfEPToParse) {
			string[] items;
			Coord ep = null;
			int offset = 0;
			if (!StringUtils.isEmpty(bufferDataToParse)) {
				items = StringUtils.tokenizeStringByDelimeter(bufferDataToParse, ',');
				for(int i = 0; i < numOfEPToParse; i++) {
					ep = new Coord();
					offset = i * 4;
					try {
						ep.East = Int32.Parse(items[0 + offset]);
						ep.North = Int32.Parse(items[1 + offset]);
						ep.setZone(byte.Parse(items[2 + offset]));
						ep.setNorthHalf((items[3 + offset]).Equals("1"));
						if (entryPoints == null) {
							entryPoints = new ArrayList();
						}
						entryPoints.Add(ep);
					} catch (Exception ) {
						break;
					}
				}
			}
		}

		/// <summary>
		/// Pads a one-digit icon number, so "7" gives "07_day.png".
		/// </summary>
		public string formattedWeatherMOSIconName() {
			string iconNumber = getExtension("Icon");
			if (iconNumber.Length < 2) {
				iconNumber = "0" + iconNumber;
			}
			return iconNumber + "_day.png";
		}

		/// <summary>
		/// Gives the localized day name from key "TDay" plus DayId, a newline, then the day and
		/// night temperatures formatted by method with "  |  " between them.
		/// </summary>
		public string formattedWeatherMOSString(int method) {
			StringBuilder buffer = new StringBuilder();

			buffer.Append(AmazeDictionary.get("TDay" + (getExtension("DayId"))));
			buffer.Append('\n');
			buffer.Append(StringUtils.formatTemperatureToString(getExtension("DayTemperatureInCelsius"), method, true, true));
			buffer.Append("  |  ");
			buffer.Append(StringUtils.formatTemperatureToString(getExtension("NightTemperatureInCelsius"), method, true, true));

			return buffer.ToString();
		}

		/// <summary>
		/// Checks are made in this order. A non-empty system description returns its dictionary
		/// text. A type code equal to MAJOR uses the base formatting. A weather item uses the
		/// multi-state or one-state weather format. Otherwise it joins, with ", ", the business
		/// name, the minor field (or major if minor is empty), the formatted geo text and the
		/// phone. For example, name "Cafe", minor "Coffee", no geo text and phone "123" give "Cafe,
		/// Coffee, 123".
		/// </summary>
		public override string formattedString() {
			if (!StringUtils.isEmpty(getSystemObjectDescription())) {
				return AmazeDictionary.get(getSystemObjectDescription());
			} else {
				StringBuilder buffer = new StringBuilder();
				if (getType() == PoiItem.MAJOR) {
					return base.formattedString();
				} else if (isWeatherItem) {
					if (MainFSM.getInstance().m_dataManager.IsMultiState) {
						return formattedString(FormatManager.weatherItemFormatMultiStates);
					} else {
						return formattedString(FormatManager.weatherItemFormatOneState);
					}
				} else {
					if (!StringUtils.isEmpty(getField(PoiItem.BUSINESS_NAME))) {
						buffer.Append(getField(PoiItem.BUSINESS_NAME).Trim());
					}
					if (!StringUtils.isEmpty(getField(PoiItem.MINOR), true)) {
						if (buffer.Length > 0) {
							buffer.Append(", "); 
						}
						buffer.Append(getField(PoiItem.MINOR).Trim()); 
					} else if (!StringUtils.isEmpty(getField(PoiItem.MAJOR), true)) {
						if (buffer.Length > 0) {
							buffer.Append(", "); 
						}
						buffer.Append(getField(PoiItem.MAJOR).Trim()); 
					}
					string geo = FormatManager.formatGeoItem(this);
					if (!string.IsNullOrEmpty(geo)) { 
						if (buffer.Length > 0) {
							buffer.Append(", "); 
						}
						buffer.Append(geo.Trim()); 
					}		
					if(!StringUtils.isEmpty(getField(PHONE_NUMBER)))	{
						if (buffer.Length > 0) {
							buffer.Append(", "); 
						}
						buffer.Append(getField(PHONE_NUMBER).Trim()); 
					}
				}
				return buffer.ToString();
			}
		}

		public void setAsWeatherItem() {
			isWeatherItem = true;
		}

		/// <summary>
		/// True only when the flag is set and the POI id is neither empty nor "-1".
		/// </summary>
		public bool getIsExtraDataAvailable() {
			string poiId = getField(POI_ID);
			return isExtraDataAvailable && !string.IsNullOrEmpty(poiId) && !poiId.Equals("-1"); 
		}

		public void setIsExtraDataAvailable(bool isExtraDataAvailable) {
			this.isExtraDataAvailable = isExtraDataAvailable;
		}

		/// <summary>
		/// Stores the effective value, so the clone's flag is false when this item's POI id is
		/// empty or "-1".
		/// </summary>
		public override GeoItem clone() {
			PoiItem dataItem = new PoiItem();
			dataItem.copy(this);
			dataItem.isExtraDataAvailable = getIsExtraDataAvailable();
			return dataItem;
		}

		public Image ImageMIME {
			get { return imageMIME; }
			set { this.imageMIME = value; }
		}

		public string URLToBrowseTo {
			get { return poiURLToBrowse; }
			set { this.poiURLToBrowse = value; }
		}

		public override void onFocused() {}

		/// <summary>
		/// A null coordinate is ignored.
		/// </summary>
		public void addEntryPoint(Coord entryPoint) {
			if (entryPoint != null) {
				if (entryPoints == null) {
					entryPoints = new ArrayList();
				}
				entryPoints.Add(entryPoint);
			}
		}

		/// <summary>
		/// Returns null when the list is empty or the index is too large. A negative index throws
		/// inside the try block and also gives null.
		/// </summary>
		private Coord getEntryPointCoordinate(int indexOfEntryPointToGet) {
			Coord entryPoint = null;
			if (entryPoints != null && entryPoints.Count > 0 && indexOfEntryPointToGet < entryPoints.Count) {
				try {
					entryPoint = (Coord) entryPoints[indexOfEntryPointToGet];
				} catch (Exception ) { }
			}
			return entryPoint;
		}

		/// <summary>
		/// Uses the base coordinate when there is no usable first entry point.
		/// </summary>
		public override Coord getDestinationCoordinateForNavigation() {
			Coord ep = null;
			if (entryPoints != null && entryPoints.Count > 0) {
				ep = getEntryPointCoordinate(0);
			}
			if (ep == null) {
				ep = coord;
			}
			return ep;
		}		
	}
}
