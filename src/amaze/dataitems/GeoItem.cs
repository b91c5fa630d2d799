using System;
using System.Text;
using com.renvavo.amaze.engine;
using System.Collections;
using com.renvavo.util;

namespace com.renvavo.amaze.dataitems
{
/// <summary>
/// A GeoItem is the basic Amaze data item for the represenation of addresses
/// </summary>
	public class GeoItem : DataItem
	{
		/// <summary>
		/// Index of the country in the string field array
		/// </summary>
		public const int COUNTRY = 0;
		
		/// <summary>
		/// Index of the state id in the string field array
		/// </summary>
		public const int STATE_KEY = 1;
		
		/// <summary>
		/// Index of the county in the string field array
		/// </summary>
		public const int COUNTY = 2;
		
		/// <summary>
		/// Index of the main city in the string field array
		/// </summary>
		public const int MAIN_CITY = 3;
		
		/// <summary>
		/// Index of the city in the string field array
		/// </summary>
		public const int CITY = 4;
		
		/// <summary>
		/// Index of the street in the string field array
		/// </summary>
		public const int STREET = 5;

		/// <summary>
		/// Index of the street prefix in the string field array
		/// </summary>
		public const int STREET_PREFIX = 6;
		
		/// <summary>
		/// Index of the street suffix in the string field array
		/// </summary>
		public const int STREET_SUFFIX = 7;
		
		/// <summary>
		/// Index of the house number in the string field array
		/// </summary>
		public const int HOUSE_NUMBER = 8;
		
		/// <summary>
		/// Index of the zipcode in the string field array
		/// </summary>
		public const int ZIPCODE = 9;
		
		/// <summary>
		/// Index of the location in the string field array
		/// </summary>
		public const int LOCATION = 10;

        /// <summary>
        /// Index of the Displayed state
        /// </summary>
        public const int DISPLAYED_STATE = 111;

        /// <summary>
        /// Index of the street, fully specified
        /// </summary>
        public const int FULL_STREET = 100;

        /// <summary>
        /// Index of the city, fully specified
        /// </summary>
        public const int FULL_CITY = 101;

        /// <summary>
        /// Index of the city, primarily for use in the contactview
        /// </summary>
        public const int SHORT_CITY = 102;

        /// <summary>
        /// Index of the full geoitem desription
        /// </summary>
        public const int FULL_DESCRIPTION = 105;

        /// <summary>
        /// Index of the favorite description
        /// </summary>
        public const int FAVORITE_DESCRIPTION = 107;

		/// <summary>
		/// Index for the fixed phone number
		/// </summary>
		public const int FIXED_PHONE_NUMBER = 110;

		/// <summary>
		/// Other names of the state key, street prefix and house number fields
		/// </summary>
		public const int STATE = STATE_KEY;
		public const int STREET_PRE_DIR = STREET_PREFIX;
		public const int STREET_NUM = HOUSE_NUMBER;

		/// <summary>
		/// Fields of a point of interest query (see PoiItem): the text the search is named by,
		/// the phone number and the provider
		/// </summary>
		public const int NAV_ID = PoiItem.BUSINESS_NAME;
		public const int PHONE = PoiItem.PHONE_NUMBER;
		public const int PROVIDER_ID = PoiItem.PROVIDER_ID;
		
		/// <summary>
		/// Holds NUMBER_OF_FIELDS entries indexed by the constants above; every constructor fills
		/// them with "" so the Length checks in the formatting code never meet null.
		/// </summary>
		private String[] m_fields;
		public Coord coord;
		public Hashtable extensions;
		private String m_favoriteNick;
		public bool isPinned;
		private string systemObjectDescription;

		/// <summary>
		/// Number of fields used in this class
		/// </summary>
		public static readonly int NUMBER_OF_FIELDS = 11;

		/// <summary>
		/// Constant for constructor.
		/// If true, the constructor creates a GeoItem with a coordinate
		/// </summary>
		public static bool WITH_COORD = true;

		/// <summary>
		/// Constant for constructor.
		/// If false, the constructor creates a GeoItem without a coordinate
		/// </summary>
		public static bool WITHOUT_COORD = false;

		/// <summary>
		/// Constant for constructor.
		/// If true, the constructor creates a GeoItem with the seperate item type indicator
		/// </summary>
		public static bool WITH_TYPE = true;

		/// <summary>
		/// Constant for constructor.
		/// If false, the constructor creates a GeoItem without the seperate item type indicator
		/// </summary>
		public static bool WITHOUT_TYPE = false;
		/// <summary>
		/// Builds the item straight from a tokenizer; the fields are set to "" first so that a
		/// parse failure leaves no null fields behind.
		/// </summary>
		public GeoItem(LLPTokenizer llp) 
		{
			m_fields = new String[NUMBER_OF_FIELDS];
			
			for(int i = 0; i < m_fields.Length; i++)
			{
				m_fields[i] = "";
			}
			
			coord = null;
			extensions = null;

			fromLLP(llp);
		}
		/// <summary>
		/// Copy constructor; chains to the sized constructor so m_fields exists before copy writes
		/// into it.
		/// </summary>
		public GeoItem(GeoItem di):this(NUMBER_OF_FIELDS)
		{
			copy(di);
		}

		public GeoItem():this(NUMBER_OF_FIELDS)
		{}

		/// <summary>
		/// The field count is a parameter so that a derived type can keep more than
		/// NUMBER_OF_FIELDS strings.
		/// </summary>
		protected GeoItem(int numOfFields)
		{
			m_fields = new String[numOfFields];
			
			for(int i = 0; i < m_fields.Length; i++)
			{
				m_fields[i] = "";
			}
			systemObjectDescription = "";
		}
		
		
		/// <summary>
		/// Return string representation
		/// </summary>
		/// <returns>GeoItem as String</returns>
		public override String ToString()
		{
			return ToString('^');
		}

		/// <summary>
		/// Return string representation using a given delimiter
		/// </summary>
		/// <returns>GeoItem as String</returns>
		public String ToString(char dlm)
		{
			StringBuilder sb = new StringBuilder();
			
			// Output opens with the delimiter and puts one after every field, so an empty item
			// gives only delimiters, e.g. "^^^^^^^^^^^^" for 11 empty fields; isEmpty depends on
			// this.
			sb.Append(dlm);
			
			for(int i = 0; i < m_fields.Length; i++)
			{
				sb.Append(m_fields[i] + dlm);
			}
			if (coord!=null) {
				sb.Append(coord.ToString());
				sb.Append(dlm);
			}
			return sb.ToString();
		}
		
		
		/// <summary>
		/// Get bytes
		/// </summary>
		/// <returns>A serialized byte array</returns>
		protected byte[] GetBytes()
		{
			System.Text.Encoding utf8 = System.Text.Encoding.UTF8;
			return utf8.GetBytes(ToString());
		}
		
		/// <summary>
		/// delete all data form the item
		/// </summary>
		protected void reset()
		{
			// Allocates the array again if it is missing, so a later field read does not meet a
			// null array.
			if(m_fields == null)
			{
				m_fields = new String[NUMBER_OF_FIELDS];
			}
			
			for(int i = 0; i < m_fields.Length; i++)
			{
				m_fields[i] = "";
			}
			
			if(coord != null)
			{
				// The existing Coord is reset in place rather than dropped, so coord stays
				// non-null after reset.
				coord.reset();
			}
			if(extensions != null)
			{
				extensions.Clear();
			}
			systemObjectDescription = "";
		}
		
		/// <summary>
		/// Copy a given GeoItem to the actual
		/// </summary>
		/// <param name="item">GeoItem that have to be copied</param>
		public void copy(GeoItem item)
		{
			// With a null source only the fields are cleared; coord, extensions, the nick and the
			// description keep their values.
			if (item == null) {
				for(int i = 0; i < NUMBER_OF_FIELDS; i++) {
					m_fields[i] = "";
				}
				return;
			}
			// Copies only the shared index range, so a source of a different length neither
			// overflows nor shrinks this array.
			for(int i = Math.Min(item.m_fields.Length, m_fields.Length) ; i-- > 0;)
			{
				m_fields[i] = item.m_fields[i];
			}
			// copy extensions
			if (item.extensions == null) // No extensions
			{
				extensions = null;
			} else {
				// Takes a new table so that adding or removing keys here does not change the
				// source's table; the values are the same objects.
				extensions = copyExtensions(item.getExtensions());
			}
			
			if(item.coord == null)
			{
				coord = null;
			}
			else
			{
				coord = new Coord(item.coord);
			}
			// The nick, description and pin state are copied as well, so a copy looks and saves
			// like its source.
			m_favoriteNick = item.m_favoriteNick;
			setSystemObjectDescription(item.systemObjectDescription);
			isPinned = item.isPinned;
		}
		
		public System.Collections.Hashtable getExtensions() {
			return this.extensions;
		}
		/// <summary>
		/// copy an HashTable object into an another one
		/// </summary>
		/// <param name="sourceHashtable"></param>
		/// <returns></returns>
		private Hashtable copyExtensions(Hashtable sourceHashtable) {
			Hashtable destHashtable = new Hashtable();
			IEnumerator iter = sourceHashtable.Keys.GetEnumerator();
			// Walks the key enumerator by count, so each key is read once; the keys of a Hashtable
			// are unique, so Add cannot throw for a duplicate.
			for (int i=0; i<sourceHashtable.Keys.Count; i++) {
				iter.MoveNext();
				destHashtable.Add(iter.Current, sourceHashtable[iter.Current]);
			}
			return destHashtable;
		}
		
		/// <summary>
		/// Copy some data from a GeoItem to the actual
		/// </summary>
		/// <param name="item">GeoItem that have to be copied</param>
		/// <param name="lastCopiedField">All data from 0 to this index will be copied</param>
		public void copyFields(GeoItem item, int lastCopiedField)
		{
			// The index is inclusive, e.g. passing CITY (4) copies indices 0 to 4; an index past
			// either array throws.
			for(int i = 0; i  <= lastCopiedField; i++)
			{
				this.m_fields[i] = item.m_fields[i];
			}
			this.isPinned = item.isPinned;
		}
		
		/// <summary>
		/// Set a specific string field
		/// </summary>
		/// <param name="iFieldIndex">Index of the field that have to be set</param>
		/// <param name="val">Value of the field</param>
	    public void setField(int iFieldIndex, String val)
		{
	    	// Out-of-range indexes are ignored quietly, which is why the derived indexes (100 and
	    	// above) cannot be set.
	    	if(iFieldIndex >= 0 && iFieldIndex < this.m_fields.Length)
	    	{
		    	this.m_fields[iFieldIndex] = val;
	    	}
		}
		protected void setField(String[] val)
		{
			// Ignored unless the lengths match exactly, so a partial array never half-overwrites
			// the item.
			if(val.Length == this.m_fields.Length)
			{
				for(int i = 0; i < this.m_fields.Length;i++)
				{
					this.m_fields[i] = val[i];
				}
			}
		}
		
		
		/// <summary>
		/// Get a specific string field
		/// </summary>
		/// <param name="iFieldIndex">Index of the field that have to be get</param>
		/// <returns>Value of the field</returns>
	    public String getField(int iFieldIndex)
		{
			// special case
			switch (iFieldIndex)
			{
				// COUNTRY is never read from its own field; it is looked up through the state key
				// in the history, so setCountry has no effect on this getter.
				case COUNTRY : // Latter used format has to be translated
					return MainFSM.getInstance().m_dataManager.getHistory().getCountryByStateKey(this.m_fields[STATE_KEY]);
				case FULL_STREET : // Latter used format has to be translated
					return this.getFullStreet(true);
				case FULL_CITY :
					return this.getFullCity();
				case SHORT_CITY :
					return this.getShortCity();
				case FAVORITE_DESCRIPTION:
					return this.getFavoriteNick();
				case FULL_DESCRIPTION:
					return itemFullDescription();
				case DISPLAYED_STATE:
					return MainFSM.getInstance().m_dataManager.getHistory().getDisplayStateByStateKey(this.m_fields[STATE_KEY]);
				// Other indexes inside the array return the raw field; unknown indexes, including
				// FIXED_PHONE_NUMBER (110), return "".
				default: //Nothing special to handle => default treatment
					if(iFieldIndex >= 0 && iFieldIndex < this.m_fields.Length)
					{
						return this.m_fields[iFieldIndex];
					}
					break;
			}
			return "";
		}
		
		private string itemFullDescription()
		{
			return getAddressFull();
		}
		
		private string getAddressFull()
		{
			StringBuilder retString = new StringBuilder();
			retString.Append(getFullStreet(false));
			// The house number goes after the street, joined by a space only when there is a
			// street.
			if(m_fields[GeoItem.HOUSE_NUMBER].Length != 0) {
				if(retString.Length > 0)
				{
					retString.Append(" ");
				}
				retString.Append(m_fields[GeoItem.HOUSE_NUMBER]);
			}
			string fullcity = getFullCity();
			if(fullcity.Length > 0 && retString.Length > 0)
			{
				retString.Append(", ");
			}
			retString.Append(fullcity);
			return retString.ToString();
		}
		
		private string getFullCity()
		{
			StringBuilder retString = new StringBuilder();
			// Gives "City (MainCity)" when both are set, otherwise MainCity alone; the county is
			// appended after ", " if present, e.g. "Soho (London), Greater London".
			if(m_fields[CITY].Length > 0)
			{
				retString.Append(m_fields[CITY]);
				if(m_fields[MAIN_CITY].Length > 0)
				{
					retString.Append(" (");
					retString.Append(m_fields[MAIN_CITY]);
					retString.Append(")");
				}
			}
			else
			{
				retString.Append(m_fields[MAIN_CITY]);
			}
			if(m_fields[COUNTY].Length > 0)
			{
				if(retString.Length > 0)
				{
					retString.Append(", ");
				}
				retString.Append(m_fields[COUNTY]);
			}
			return retString.ToString();
		}
		
		/// <summary>
		/// Return the smallest state widh wich the GeoItem city can be described.
		/// Primarily used for favorite display in the ContactView
		/// </summary>
		/// <returns>City, State</returns>
		private string getShortCity()
		{
			StringBuilder retString = new StringBuilder();
			// Shows only the most specific level that is filled: "City, MainCity", then MainCity,
			// then County.
			if(m_fields[CITY].Length > 0)
			{
				retString.Append(m_fields[CITY]);
				if(m_fields[MAIN_CITY].Length > 0)
				{
					retString.Append(", ");
					retString.Append(m_fields[MAIN_CITY]);
				}
			}
			else if(m_fields[MAIN_CITY].Length > 0)
			{
				retString.Append(m_fields[MAIN_CITY]);
			}
			else if(m_fields[COUNTY].Length > 0)
			{
				retString.Append(m_fields[COUNTY]);
			}
			return retString.ToString();
		}
		
		/// <summary>
		/// Get the full Street : prefix+street+suffix
		/// </summary>
		/// <param name="withHouseNumber">is the house number included in the returned string</param>
		/// <returns>Full street</returns>
		private string getFullStreet(bool withHouseNumber)
		{
			StringBuilder retString = new StringBuilder();
			// The prefix, street and suffix are joined with no separator, so any spacing has to be
			// inside the stored values.
			if(m_fields[STREET_PREFIX].Length > 0)
			{
				retString.Append(m_fields[STREET_PREFIX]);
			}
			if(m_fields[STREET].Length > 0)
			{
				retString.Append(m_fields[STREET]);
			}
			if(m_fields[STREET_SUFFIX].Length > 0)
			{
				retString.Append(m_fields[STREET_SUFFIX]);
			}
			if(withHouseNumber && m_fields[HOUSE_NUMBER].Length > 0)
			{
				if(retString.Length > 0)
				{
					retString.Append(" ");
				}
				retString.Append(m_fields[HOUSE_NUMBER]);
			}
			return retString.ToString();
		}

		/// <summary>
		/// Copy a GeoItem to the actual one
		/// </summary>
		/// <param name="item">GeoItem used for copy</param>
		public void update(GeoItem item)
		{
			if(item != null)
			{
				for(int i = Math.Min(item.m_fields.Length, this.m_fields.Length) ; i-- > 0; )
				{
					// Unlike copy, empty or null source fields do not overwrite this item;
					// extensions and coord, however, are always replaced, including with null.
					if(item.m_fields[i] != null && item.m_fields[i].Length > 0)
					this.m_fields[i] = item.m_fields[i];
				}
				// copy extensions
				if (item.extensions==null) // No extensions
				{
					this.extensions = null;
				} else {
					this.extensions = this.copyExtensions(item.getExtensions());
				}
				if(item.coord == null)
				{
					this.coord = null;
				}
				else
				{
					this.coord = new Coord(item.coord);
				}
			}
		}
		
		/// <summary>
		/// Returns a Amaze LLP Tokenizer compatible string
		/// </summary>
		/// <param name="addCoord">should a coordiante been taken in account</param>
		/// <returns>The LLP data</returns>
		public String toLLPString(bool addCoord)
		{
			return toLLPString(addCoord,GeoItem.WITHOUT_TYPE);
		}
		
		/// <summary>
		/// Returns a Amaze LLP Tokenizer compatible string
		/// </summary>
		/// <param name="addCoord">should a coordiante been taken in account</param>
		/// <param name="addType">should be the item dataType been included</param>
		/// <returns>The LLP data</returns>
		public String toLLPString(bool addCoord, bool addType)
		{
			StringBuilder vListItem = new System.Text.StringBuilder();
			// Writes indices 0 to 9 (COUNTRY to ZIPCODE); LOCATION is not part of the wire format.
			// Each field ends with '#'.
			int Index_First = 0; //0 or 1 depend if there is #
			int Index_Last = GeoItem.LOCATION;
			for(int Index_i = Index_First; Index_i < Index_Last; Index_i++)
			{
				vListItem.Append(m_fields[Index_i]);
				vListItem.Append("#");
			}
			// A count flag of 0 or 1 follows the fields, and fromLLP reads the same flag before it
			// parses a Coord.
			if(coord == null || !addCoord)
			{
				vListItem.Append("0#");
			}
			else
			{
				vListItem.Append("1#").Append(coord.toLLP((byte)Map.DEFAULT_GRID_ID,0));
			}
			return vListItem.ToString();
		}
		/// <summary>
		/// Compares this instance with a specified GeoItem and indicates whether this instance precedes, follows, or appears in the same position
		/// in the sort order as the specified GeoItem.
		/// </summary>
		/// <param name="di">GeoItem is use with the current to do the comparaison</param>
		/// <returns>negative value: this instance preceeds di
		/// zero:this insance equal to di
		/// positive vlaue:this instance folows di</returns>
		public int CompareTo(GeoItem di)
		{
			// The "null" GeoItem always is smaller than any non-null GeoItem
			if (di == null) {
				return 1;
			}

			int comparisonResult=0;
			int fieldCount = Math.Min(m_fields.Length, di.m_fields.Length);
			// The sign of the result says the order and its magnitude gives the first differing
			// field plus one, e.g. -3 means the fields first differ at index 2. The comparison is
			// di against this, so the order is reversed, and fields are read through getField, so
			// index 0 is the country looked up by state key.
			for(int i = 0; i < fieldCount; i++)
			{
				if (di.getField(i)!=null) {
					comparisonResult = di.getField(i).CompareTo(this.getField(i));
				} else {
					comparisonResult = -1;
				}
				if(comparisonResult < 0)
					return -i - 1;
				else if(comparisonResult > 0)
					return  i + 1;
			}
			return 0;
		}
		
		/// <summary>
		/// Checks whether every field of the given factor GeoItem is a prefix or suffix
		/// of the corresponding field of this instance.
		/// </summary>
		/// <param name="factor">GeoItem represents the search pattern</param>
		/// <returns>true if this instance matches the factor, false otherwise</returns>
		public bool isFactor(GeoItem factor)
		{
			if (factor == null)
				return true;
			
			// A field of the pattern matches when it is a prefix or a suffix; an empty pattern
			// field matches anything, since every string starts with "".
			for(int i = Math.Min(m_fields.Length, factor.m_fields.Length); i-- > 0; )
				if (factor.m_fields[i] != null)
					if (!this.m_fields[i].StartsWith(factor.m_fields[i])
						&& !this.m_fields[i].EndsWith(factor.m_fields[i]))
						return false;
            
			return true;
		}
		
		public override bool Equals(object obj)
		{
			if(obj is GeoItem)
				return equals((GeoItem) obj);
			else
				return base.Equals(obj);
		}

		public bool equals(GeoItem item)
		{
			//check coordinate
			if(coord != null)
			{
				// Coordinates must both be null or compare equal before any field is checked.
				if(item.coord != null)
				{
					if(!coord.compare(item.coord))
						return false;
					}
					else
					{
						return false;
					}
			}
			else if(item.coord != null)
			{
				return false;
			}
			for(int i=0; i<m_fields.Length; i++)
			{
					// A shorter item makes the result false rather than letting the index run out
					// of range.
					if(item.m_fields.Length == i)
					{
						return false;
					}

					if(!m_fields[i].Equals(item.m_fields[i]))
					{
						return false;
					}
			}
			return true;
		}

		/// <summary>
		/// adjust query specific geoItem with the existing ones
		/// </summary>
		/// <param name="queryGeoItem"></param>
		/// <returns></returns>
		public bool isMatch(GeoItem queryGeoItem)
		{
			if (queryGeoItem == null) {
				return true;
			}
			for(int i=0; i<m_fields.Length; i++)
			{
				if(!isMatch(queryGeoItem,i))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// adjust query specific geoItem fields with others
		/// </summary>
		/// <param name="queryGeoItem"></param>
		/// <param name="fields"></param>
		/// <returns></returns>
		public bool isMatch(GeoItem queryGeoItem, int[] fields)
		{
			if (queryGeoItem == null) {
				return true;
			}
			for(int i=0; i<fields.Length; i++)
			{
				if(!isMatch(queryGeoItem, fields[i]))
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// adjust field with a GeotItem
		/// </summary>
		/// <param name="queryGeoItem"></param>
		/// <param name="field"></param>
		/// <returns></returns>
		public bool isMatch(GeoItem queryGeoItem, int field)
		{
			if (queryGeoItem == null) {
				return true;
			}
			String tmp = getField(field);
			String tmp2 = queryGeoItem.getField(field);

			// Only a null query value counts as a wildcard; an empty query field must equal an
			// empty field here.
			return (tmp2==null) || tmp2.Equals(tmp);
		}
		/// <summary>
		/// crops the GeoItem using a given mask-GeoItem
		/// Removes all fields from this GeoItem, which are not filled in the mask GeoItem
		/// </summary>
		/// <param name="mask">GeoItem, used for cropping</param>
		public void crop(GeoItem mask)
		{
			int maskLength = Math.Min(m_fields.Length, mask.m_fields.Length);
			for(int i=0; i < maskLength; i++)
			{
				// Fields left empty in the mask are cleared here, and any fields beyond the mask's
				// length are cleared as well.
				if (mask.m_fields[i].Length == 0) m_fields[i]="";
			}
			if (maskLength < m_fields.Length) {
				for(int i=maskLength; i < m_fields.Length; i++)
				{
					m_fields[i]="";
				}
			}
		}
		
		/// <summary>
		/// Set the coordinate of the GeoItem
		/// </summary>
		/// <param name="coordinate">The new coordinate</param>
		public void setCoordinate(Coord coordinate)
		{
			this.coord = coordinate;
		}
		
		/// <summary>
		/// Set the country
		/// </summary>
		/// <param name="country">The new country</param>
		public void setCountry(string country)
		{
			this.setField(GeoItem.COUNTRY, country);
		}
		
		/// <summary>
		/// Set the state
		/// </summary>
		/// <param name="stateKey">The new state</param>
		public void setStateKey(string stateKey)
		{
			this.setField(GeoItem.STATE_KEY, stateKey);
		}
		
		/// <summary>
		/// Set the county
		/// </summary>
		/// <param name="county">The new county</param>
		public void setCounty(string county)
		{
			this.setField(GeoItem.COUNTY, county);
		}

		/// <summary>
		/// Set the main city
		/// </summary>
		/// <param name="mainCity">The new main city</param>
		public void setMainCity(string mainCity)
		{
			this.setField(GeoItem.MAIN_CITY, mainCity);
		}

		/// <summary>
		/// Set the city
		/// </summary>
		/// <param name="city">The new city</param>
		public void setCity(string city)
		{
			this.setField(GeoItem.CITY, city);
		}
		
		/// <summary>
		/// Set the street
		/// </summary>
		/// <param name="street">The new street</param>
		public void setStreet(string street)
		{
			this.setField(GeoItem.STREET, street);
		}
		
		/// <summary>
		/// Set the street prefix
		/// </summary>
		/// <param name="streetPrefix">The new street prefix</param>
		public void setStreetPrefix(string streetPrefix)
		{
			this.setField(GeoItem.STREET_PREFIX, streetPrefix);
		}
		
		/// <summary>
		/// Set the street suffix
		/// </summary>
		/// <param name="streetSuffix">The new street suffix</param>
		public void setStreetSuffix(string streetSuffix)
		{
			this.setField(GeoItem.STREET_SUFFIX, streetSuffix);
		}
		
		/// <summary>
		/// Set the house number
		/// </summary>
		/// <param name="houseNumber">The new house number</param>
		public void setHouseNumber(string houseNumber)
		{
			this.setField(GeoItem.HOUSE_NUMBER, houseNumber);
		}
		
		/// <summary>
		/// Set the zip code
		/// </summary>
		/// <param name="zipCode">The new zip code</param>
		public void setZipcode(string zipCode)
		{
			this.setField(GeoItem.ZIPCODE, zipCode);
		}
		
		public bool IsZip
		{
			get 
			{ 
				return MainFSM.getInstance().m_dataManager.getHistory().getHasZipByStateKey(this.m_fields[GeoItem.STATE_KEY]); 
			}
		}
		
        public void fromLLP(LLPTokenizer llp)
        {
			this.fromLLP(llp, GeoItem.WITH_COORD, GeoItem.WITHOUT_TYPE);
		}
		
        public void fromLLP(LLPTokenizer llp, bool parseCoord)
        {
			this.fromLLP(llp, parseCoord, GeoItem.WITHOUT_TYPE);
		}
		
        public void fromLLP(LLPTokenizer llp, bool parseCoord, bool parseType)
        {
			try {
				// Every token is read into a local before any setter runs, so a parse error thrown
				// partway leaves the fields unchanged. The coord, however, may already be assigned
				// by then.
				string country = llp.nextString();
				string stateKey = llp.nextString();
				string county = llp.nextString();
				string mainCity = llp.nextString();
				string city = llp.nextString();
				string street = llp.nextString();
				string streetPrefix = llp.nextString();
				string streetSuffix = llp.nextString();
				string houseNumber = llp.nextString();
				string zipCode = llp.nextString();
				// The flag is always consumed; the Coord tokens follow only when it is 1, and they
				// are read only when parseCoord is true.
				int coordSize = llp.nextInt();
				if (parseCoord && coordSize == 1) {
					coord = new Coord(llp);
				}
				this.setCountry(country);
				this.setStateKey(stateKey);
                this.setCounty(county);
                this.setMainCity(mainCity);
                this.setCity(city);
                this.setStreet(street);
                this.setStreetPrefix(streetPrefix);
                this.setStreetSuffix(streetSuffix);
                this.setHouseNumber(houseNumber);
                this.setZipcode(zipCode);
                this.setCoordinate(coord);
            }
            catch (Exception)
			{
				// Any failure, including the tokenizer running out of data, is reported as an
				// LLPParseException.
				throw new LLPParseException(this);
			}
		}
		
		public override byte getType()
        {
            return 14;
		}
		
        public static GeoItem createGeoItem(String tmp)
        {
            return null;
		}
		
        public string getFavoriteNick()
        {
        	
        	if (m_favoriteNick == null || m_favoriteNick.Length == 0) {
        		return "";
        	} else {
				return m_favoriteNick;
        	}
		}
		
        public void setFavoriteNick(String favoriteNick)
        {		
			this.m_favoriteNick = favoriteNick;
		}
		
        public override String formattedString()
        {
        	// A system object description, when set, replaces the address as the display text.
        	if(StringUtils.isEmpty(systemObjectDescription)) {
	        	return FormatManager.formatGeoItem(this);
        	} else {
        		return AmazeDictionary.get(systemObjectDescription);
        	}
		}
		
		public String formattedString(int[] fields)
		{
			// "&dz;" in the stored text is turned back into '#', the wire delimiter.
			return StringUtils.replace(this.formattedStringNoLlpReplace(fields), "&dz;", "#");
		}
		
		private String formattedStringNoLlpReplace(int[] fields)
		{
			if(fields == null)
			{
				StringBuilder retString = new StringBuilder();
            	return retString.ToString();
			}

			//Special case 1 : State followed by State Key or State Key followed by State
			if(fields.Length == 2
				&& ((fields[0] == GeoItem.COUNTRY && fields[1] == GeoItem.STATE_KEY)
					||(fields[0] == GeoItem.COUNTRY && fields[1] == DISPLAYED_STATE)
					||(fields[1] == GeoItem.COUNTRY && fields[0] == GeoItem.STATE_KEY)
					||(fields[1] == GeoItem.COUNTRY && fields[0] == GeoItem.DISPLAYED_STATE)))
			{
				// When the country and state key are the same, only the displayed state is
				// returned, so one name is not shown twice; otherwise the general path below runs.
				if(this.getField(GeoItem.COUNTRY).Equals(this.getField(GeoItem.STATE_KEY), StringComparison.OrdinalIgnoreCase))
				{
					return this.getField(GeoItem.DISPLAYED_STATE);
				}
			}
			
			//Special case 2 : County - MainCity - City
			if(fields.Length == 3
				&& fields[0] == GeoItem.COUNTY 
				&& fields[1] == GeoItem.MAIN_CITY
				&& fields[2] == GeoItem.CITY)
			{
				return this.getFullCity();
			}

			//Special case 3 : full Street
			if(fields.Length == 3
				&& ((fields[0] == GeoItem.STREET_PREFIX 
				&& fields[1] == GeoItem.STREET
				&& fields[2] == GeoItem.STREET_SUFFIX) 
				|| (fields[0] == GeoItem.STREET
				&& fields[1] == GeoItem.STREET_PREFIX
				&& fields[2] == GeoItem.STREET_SUFFIX)))
			{
				return this.getFullStreet(false);
			}
			StringBuilder retString1 = new StringBuilder();
			//Add system object description
			if(systemObjectDescription != null
				&& !systemObjectDescription.Equals("")
				&& fields != null
				&& fields.Length != 1
				&& fields[0] != 12)
			{
				retString1.Append(AmazeDictionary.get(systemObjectDescription));
			}
			for(int i = 0; i < fields.Length ; i++)
			{
				String curr = "";
				// A state key is shown by its display name rather than as the raw key.
				if(fields[i] == GeoItem.STATE_KEY)
				{
					// nonstandard state key need to be displayed for the user, not his key
					curr = this.getField(DISPLAYED_STATE);
				} else {
					curr = this.getField(fields[i]);
				}
				if(curr != null && !curr.Equals(""))
				{
					retString1.Append(curr);
					retString1.Append(", ");
				}
			}
			// Removes the ", " left after the last part; if the system description was added
			// first, it is joined to the first field with no separator.
			if(retString1.Length > 1 && retString1[retString1.Length-2] == ',' && retString1[retString1.Length-1] == ' ')
			{
				retString1.Remove(retString1.Length-2, 2);
			}
			return retString1.ToString();
		}
		
		/// <summary>
		/// gets the coordinate of the geoitem
		/// </summary>
		/// <returns></returns>
		public Coord getCoordinate()
		{
			return coord;
		}

		public override void readObject(byte[] o)
		{
			LLPTokenizer llp = new LLPTokenizer(o);
			this.readObjectAsLLP(llp);
		}

		protected virtual void readObjectAsLLP(LLPTokenizer llpTok)
		{
			try {
				// Reads the address fields and the coordinate flag first, then the nick, the
				// description and a trailing Coord, which is the order writeLLPObject writes them
				// in.
				this.fromLLP(llpTok, GeoItem.WITH_COORD, GeoItem.WITH_TYPE);

				this.m_favoriteNick = llpTok.nextString();
				setSystemObjectDescription(llpTok.nextString());
				// The trailing Coord always replaces any coord parsed by fromLLP.
				coord = new Coord(llpTok);

			} catch (LLPException) {
			}
		}

		public override byte[] writeObject()
		{
			// Data serialization
			string s = this.writeLLPObject();
			// The leading '#' is added only on write.
			s = s.Insert(0, "#");

			return StringUtils.convertStrToUTF8Buff(s);
		}

		protected virtual string writeLLPObject()
		{
			// The coordinate is left out of the field block, so the flag is always 0, and the
			// Coord is written at the end instead; readObjectAsLLP reads it from there.
			string s = this.toLLPString(GeoItem.WITHOUT_COORD, GeoItem.WITH_TYPE);
			s += m_favoriteNick + "#";
			s += systemObjectDescription + "#";
			if (coord != null) {
				s += coord.toLLP((byte)Map.DEFAULT_GRID_ID, (byte)Map.DEFAULT_DATUM_ID);
			}

			return s;
		}

		public GeoItem mergeGeoitem(GeoItem geoitemSearchQuery)
		{
			for (int i=0; i<m_fields.Length; i++) {
				// Empty local fields and fields holding the translated "Othr" value are filled
				// from the query; the query's getField is used, so its COUNTRY comes from the
				// state key lookup.
				if (  string.IsNullOrEmpty(m_fields[i])
					|| this.m_fields[i].Equals(AmazeDictionary.get("Othr")))
				{
					// Overwrite empty local data or "other"
					this.m_fields[i] = geoitemSearchQuery.getField(i);
				}
			}
			return this;
		}

		// Extensions management
		/// <summary>
		/// gets the extension specified of the geoitem
		/// </summary>
		/// <param name="extensionName"></param>
		/// <returns></returns>
		public string getExtension(string extensionName)
		{
			if (this.extensions!=null
				&& this.extensions.ContainsKey(extensionName))
			{
				return (string)this.extensions[extensionName];
			} else {
				return null;
			}
		}
		
		public int getExtensionSize()
		{
			return (this.extensions != null)?this.extensions.Count:0;
		}
		
		public bool IsAddressFieldsEmpty()
		{
			for(int i = 0; i < GeoItem.NUMBER_OF_FIELDS; ++i)
			{
				if(!string.IsNullOrEmpty((m_fields[i])))
				{
					return false;
				}
			}
			return true;
		}
		
		public String getSystemObjectDescription()
		{
			return systemObjectDescription;
		}
		
		public void setSystemObjectDescription(String systemObjectDescriptionParam)
		{
			// The GPS position flag is derived from the description, so the description has to go
			// through this setter for isGpsPosition to stay correct.
			if ("GPSPos".Equals(systemObjectDescriptionParam))
			{
				m_isGpsPosition = true;
			}
			else
			{
				m_isGpsPosition = false;
			}
			this.systemObjectDescription = systemObjectDescriptionParam;
		}
		
		private bool m_isGpsPosition;
		public bool isGpsPosition()
		{
			return m_isGpsPosition;
		}

		/// <summary>
		/// formats the extensions
		/// </summary>
		/// <param name="displayRecommended"></param>
		/// <returns></returns>
		public string getFormattedExtensions(bool displayRecommended)
		{
			StringBuilder sb = new StringBuilder();
			if (this.extensions != null)
			{
				int size = this.extensions.Count;
				int iDisplayableExtensionSize = this.getDisplayableExtensionSize(displayRecommended);

				if (size > 0)
				{
					String extensionName, extensionTitle;

					foreach (DictionaryEntry extensionDictionaryEntry in this.extensions)
					{
						extensionName = (string)extensionDictionaryEntry.Key;
						extensionTitle = this.getExtensionKeyTranslation(extensionName);

						// Extensions with no dictionary translation are never shown.
						if (extensionTitle != null)
						{
							if (extensionName.Equals("Phone"))
							{
								// The phone number appears only when no other extension can be
								// displayed.
								if (iDisplayableExtensionSize == 0)
								{
									sb.Append(extensionTitle);
									sb.Append(": ");
									sb.Append((string)this.extensions[extensionName]);
								}
							}
							else if (extensionName.Equals("Recommendation"))
							{
								if (displayRecommended)
								{
									if (sb.Length > 0)
									{
										sb.Append('\n');
									}
									sb.Append(extensionTitle);
								}
							}
							else if (StringUtils.inArray(LLPConstants.BOOLEAN_EXTENSIONS_NAMES, extensionName))
							{
								if (sb.Length > 0)
								{
									sb.Append('\n');
								}
								// A boolean extension adds its title only when its value is in
								// BOOLEAN_OK.
								if (StringUtils.inArray(LLPConstants.BOOLEAN_OK, (string)this.extensions[extensionName]))
								{
									sb.Append(extensionTitle);
								}
							}
							else
							{
								if (sb.Length > 0)
								{
									sb.Append('\n');
								}
								sb.Append(extensionTitle);
								sb.Append(": ");
								sb.Append((string)this.extensions[extensionName]);

							}
						}
					}
				}
			}
			else
			{
				sb.Append("");
			}

			// An empty result, from missing or hidden extensions, becomes the translated
			// "NoMoreInfoFound" text.
			if (sb.Length == 0)
			{
				sb.Append(AmazeDictionary.get("NoMoreInfoFound"));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Get the number of extensions to display to screen
		/// </summary>
		/// <returns></returns>
		public int getDisplayableExtensionSize(bool displayRecommended)
		{
			int totalExtensionLength     = this.getExtensionSize();
			int nonDisplayableExtensions = LLPConstants.NON_DISPLAYABLE_EXTENSIONS_NAMES.Length;

			int displayableExtensionsSize = totalExtensionLength;
			int iIndexRecommended;
			if (displayRecommended) {
				// When recommendations are shown, the first non-displayable name is counted as
				// displayable.
				iIndexRecommended = 0;
			} else {
				iIndexRecommended = -1;
			}

			if (totalExtensionLength > 0)
			{
				for (int i=0; i < nonDisplayableExtensions; i++ )
				{
					if (i != iIndexRecommended)
					{
						if (this.extensions.ContainsKey(LLPConstants.NON_DISPLAYABLE_EXTENSIONS_NAMES[i]))
						{
							displayableExtensionsSize -= 1;
						}
					}
				}
			}

			return displayableExtensionsSize;
		}
		
		public byte PatternId
		{
			get 
			{ 
				return MainFSM.getInstance().m_dataManager.getHistory().getPatternByStateKey(this.m_fields[GeoItem.STATE_KEY]);
			}
		}
		
		/// <summary>
		/// The result is always a plain GeoItem.
		/// </summary>
		public virtual GeoItem clone()
		{
			GeoItem newGeoItem = new GeoItem();
			newGeoItem.copy(this);
			return newGeoItem;
		}
		
		public bool isEmpty()
		{
			bool empty = true;
			
			if(this != null)
			{
				// Treats the item as empty when ToString holds only '^' characters; a field
				// containing '^' itself would therefore also look empty.
				string toStringValue = this.ToString();
				
				for(int i = 0; i < toStringValue.Length; i++)
				{
					if(!toStringValue[i].Equals('^'))
					{
						empty = false;
						break;
					}
				}
			}
			
			return empty;
		}
		
		/// <summary> Use a key in the AmazeDictionary to get it's translation
		/// </summary>
		private string getExtensionKeyTranslation(string key)
		{
			string extensionKeyTranslation = AmazeDictionary.get(key, null);

			return extensionKeyTranslation;
		}

		public override void onFocused()
		{
			// do nothing
		}

		public virtual Coord getDestinationCoordinateForNavigation() 
		{
			return coord;
		}
		
	}
}
