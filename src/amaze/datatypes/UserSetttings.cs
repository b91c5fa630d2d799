/*
 * Holds the user's stored preferences and turns them into and out of one '#'-separated UTF-8
 * record. The preferences cover credentials, branding, languages, routing options, provider ids,
 * map scales, sponsorship data, news categories and the list of YP providers. writeObject emits
 * every field in a fixed order, led by USER_SETTINGS_VERSION, and readObject pulls them back
 * through an LLPTokenizer in exactly that order, so a change to one must be mirrored in the other.
 * After a full read, init marks the speed-trap provider, asks the shared DataManager to refresh
 * search providers and recomputes the POI/YP/white-pages flags. Nested data such as the provider
 * radius table and news categories is flattened with '!' between entries and '=' or '*' inside an
 * entry.
 */
namespace com.renvavo.amaze.datatypes
{
    using System;
    using System.Collections;
    using System.Text;
    using com.renvavo.amaze.engine;
    using com.renvavo.amaze.storage;
    using com.renvavo.infra.ui;
    using com.renvavo.util;
    using Version = com.renvavo.amaze.engine.Version;
    
    //-----------------------------------------------------------------------
    public class UserSetttings :Serializable
    {
        /// <summary>
        /// Written as the first value of every record. A stored record with a lower number counts
        /// as coming from an older build (isApplicationUpgraded), and the trailing block of fields
        /// after speedTrapProviderId is only read when the stored number is at least this value.
        /// </summary>
        public const int USER_SETTINGS_VERSION = 19;
        /// <summary>
        /// Stored records below this number are treated as the old layout: readObject clamps
        /// vehicleType to 5 and skips two extra tokens after the YP providers. Because it equals
        /// USER_SETTINGS_VERSION, every upgraded record is also treated as format-changed.
        /// </summary>
        public const int USER_SETTINGS_VERSION_OF_FORMAT_CHANGED = 19;


        //Note: if you are going to append fields to this class please do it after the fields that already wrote then check the next lines: 
        //		1) If you changed the fields order or the fields types you must to change the version number above this line.
        //		2) user setting object is written/readed by using of readObject and writeObject functions. These functions writes objects fields to string.
        //		   If the stored UserSettings file is older than the new package then this file can contain fields that do not match the new fields,
        //		   and the parsing in readObject can fail. Changing the version number causes old UserSettings files to be treated as upgraded.
        //		
        private int fileSystemUserSettingsVersion;
        /// <summary>
        /// Integer flag, 1 by default. It is persisted near the end of the record and only read
        /// back from records at or above USER_SETTINGS_VERSION, so older records keep this default.
        /// </summary>
        private int isAllowSms = 1;

        /// <summary>
        /// Maps a provider name to an AmazeDataObject list of (category name, flag) pairs. It stays
        /// null until setCategories receives at least two entries, and setCategories replaces the
        /// whole table rather than merging into it.
        /// </summary>
        private Hashtable categories;

        /// <summary>
        /// Supplied once by the constructor and never replaced. readObject, init, the RouteType
        /// setter and setDefaultAndCleanScreens all call into it, so it must be non-null before any
        /// of them run.
        /// </summary>
        private DataManager dataManager;
        /// <summary>
        /// The constructor sets this to 30, and readObject then overwrites it from storage; it is
        /// exposed through RefreshRttiIx.
        /// </summary>
        private int refreshRTTI;
        /// <summary>
        /// A value of 0 makes sortYpProvidersByCountry return without reordering; any other value
        /// enables the sort.
        /// </summary>
        private int isSortProvidersByCountry;

        //
        // Api user name
        //
        private string userName;
        /// <summary>
        /// Written and read as a single token right after userName, so it must not contain the '#'
        /// separator.
        /// </summary>
        private string password; //$NON-NLS-1$

        /// <summary>
        /// The sponsorship strings start empty so that writeObject can always append them, even
        /// when no sponsorship data has ever been set.
        /// </summary>
        private string sponsorshipName = ""; // = ""
        private string sponsorshipPhone = ""; // = ""
        private string sponsorshipBrowseURL = ""; // = ""
        private string sponsorshipMessage = ""; // = ""
        private string sponsorshipId = ""; // = ""
        private string sponsorshipLogoURL_portrait = ""; // = ""
        private string sponsorshipLogoURL_landscape = ""; // = ""
        private string sponsorshipVideoURL = "";
        private string sponsorshipAudioURL = "";
        /// <summary>
        /// Kept apart from weatherState and never written by writeObject, so every new instance
        /// starts again at 1.
        /// </summary>
        private int weatherDisplayOnMapState = 1;

        /// <summary>
        /// Persisted as an integer token right after the credentials.
        /// </summary>
        private int brandId;
        private string brandName;
        /// <summary>
        /// Stays "-1" until storage or a caller supplies a brand version.
        /// </summary>
        private string brandVersion = "-1"; //$NON-NLS-1$
        /// <summary>
        /// The starting value comes from Version; readObject replaces it through
        /// setLanguageEncoding, which also refreshes the message box text direction.
        /// </summary>
        private string languageEncoding = Version.getDefaultResourcesEncoding();
        private string routeInstructionsLanguage = "";
        /// <summary>
        /// readObject clears this to "" whenever the stored record comes from an older build.
        /// </summary>
        private string dictionaryVersion = "";
        private string soundLanguage = "";
        /// <summary>
        /// The constructor seeds this from Version, and readObject or setDefaultAndCleanScreens
        /// overwrite it. sortYpProvidersByCountry uses it to pull matching providers to the front.
        /// </summary>
        private string defaultCountry;

        /// <summary>
        /// Not persisted. Each instance starts with the default country from the constructor, and
        /// setDefaultAndCleanScreens can change it.
        /// </summary>
        private string defaultDisplayState = "";

        /// <summary>
        /// Persisted. The constructor starts it equal to defaultDisplayState.
        /// </summary>
        private string defaultStateKey = "";

        // defaultStateKey = 0 if not defined
        private int measurmentMethod;
        /// <summary>
        /// 1 by default; stored and read as an integer token.
        /// </summary>
        private int useFerries = 1;
        private int weatherState; // weather is displayed on map or not
        private int tollFree;
        private int vehicleType;
        /// <summary>
        /// The field initializer gives -1, but the constructor always assigns 2 directly, bypassing
        /// the RouteType setter's support check.
        /// </summary>
        private int routeType = -1;
        /// <summary>
        /// 2 by default; readObject replaces it with the stored mode.
        /// </summary>
        private int mapNavigationMode = 2;

        /// <summary>
        /// "-1" marks "no provider" in all these ids. The WeatherProviderId, AdvertiseProviderId,
        /// SpeedTrapProviderId and GeoCodeProviderId setters turn empty input back into "-1", while
        /// the Map, Route and Poi setters store whatever they get.
        /// </summary>
        private string mapProviderId = "-1";
        private string routeProviderId = "-1";
        private string geoCodeProviderId = "-1";
        private string poiProviderId = "-1";
        private string weatherProviderId = "-1";
        private string advertiseProviderId = "-1";
        private string speedTrapProviderId = "-1";
        private string brandLogoURL = "";
        private string brandBackgroundColor = ""; //Default background color for amaze.

        /// <summary>
        /// Null until readObject or buildYPProvider fills it. getSearchProviders, getSearchProvider
        /// and getPoiProviderData index it directly, so they must only be called once the array
        /// exists.
        /// </summary>
        private YPProviderData[] ypProviders;

        /// <summary>
        /// The sum of supported searches across all YP providers. buildYPProvider rebuilds it, and
        /// it fixes the length of the array returned by getSearchProviders.
        /// </summary>
        private int searchOptions;
        /// <summary>
        /// These flags are derived from ypProviders and poiProviderId by
        /// updateExistanceOfPoi_Yp_Wp_In_ProvidersList, not read from storage.
        /// </summary>
        private bool isPoiInProvider = false;
        private bool isYpInProvider = false;
        private bool isWhitePagesInProvider = false;
        /// <summary>
        /// Default port name. readObject restores this default whenever the stored value is empty.
        /// </summary>
        private string gpsUrl = "COM2";
        private bool isInternalGps = true;
        /// <summary>
        /// Persisted as an integer between gpsUrl and screenLightMode.
        /// </summary>
        private int soundVolumeIndex;

        //variables for  default sound provider
        private string soundsURL = "";
        /// <summary>
        /// "0" by default; readObject resets it to "0" when the stored record comes from an older
        /// build.
        /// </summary>
        private string soundFileVersion = "0";

        //End

        private Coord lastGpsCoord;
        /// <summary>
        /// Written twice in each record, and readObject reads it at both places, so the later read
        /// is the value kept.
        /// </summary>
        private int displayRouteSettings;

        private int authenticationType;
        /// <summary>
        /// setScreenLightMode toggles this between 100 and 20.
        /// </summary>
        private int screenLightMode = 100;
        /// <summary>
        /// Taken from Version when the object is built and never persisted; setMsisdn only replaces
        /// it with non-empty input.
        /// </summary>
        private string msisdn = Version.getMsisdn();
        /// <summary>
        /// -1 until set. The three double scales are written with the Consts number format, and
        /// vectorScale is an integer.
        /// </summary>
        private double hybridScale = -1;
        private double aerialScale = -1;
        private double rasterScale = -1;
        private int vectorScale = -1;

        /// <summary>
        /// Persisted through getSystemMessage in writeObject, but read straight into the field.
        /// </summary>
        private string systemMessage = "";
        private int isShowTips = 1;
        private int isShowStreetTags = 1;
        private int isShowSpeedTraps = 1;
        /// <summary>
        /// 256 unless storage holds another capacity.
        /// </summary>
        private int historyMaxCapacity = 256;
        /// <summary>
        /// 1 means the disclaimer is still to be shown; disclaimerHadBeenShown sets it to 0 and
        /// saves at once.
        /// </summary>
        private int needToShowDisclaimer = 1;
        //
        // Keep alive
        //
        private int isShowNetworkTraffic;
        /// <summary>
        /// Integer flag persisted in the trailing block, which is read only from current-version
        /// records.
        /// </summary>
        private int isShowLatLonCoordinateOnMap;
        /// <summary>
        /// Persisted near the start of the record through the KeepAliveTimeInMinutes property.
        /// </summary>
        private int keepAlivePeriodInMinutes;

        /**
         * Use this members to store profile language and encoding until dictionary will be ready.
         * It can not be erased until dictionary ready status be sent to i.e. onDictionaryReady function was called.
         * After dictionary will be ready profile language and encoding will replace current used values and set to nulls.
         */
        private string tempLanguageEncoding = null;
        /// <summary>
        /// Like tempLanguageEncoding, this is not persisted; null means no pending value, and
        /// getRouteInstructionsLanguage prefers it when it is set.
        /// </summary>
        private string tempRouteInstructionsLanguageEncoding = null;
        /// <summary>
        /// Persisted as its integer value. On reading, only values above 0 replace this default.
        /// </summary>
        private MainFSM.SCREENS defaultRouteScreen = MainFSM.SCREENS.SCREEN_MAP_FROM_TBT;
        /// <summary>
        /// Persisted right after the sponsorship strings.
        /// </summary>
        private int restrictedAreaUse;
        /// <summary>
        /// Replaced at save time by Consts.LN_URL when empty, and cleared on read when the record
        /// comes from an older build.
        /// </summary>
        private string regionServerURL = "";

        /// <summary>
        /// Persisted as 1 or 0 near the end of the record.
        /// </summary>
        private bool isAutomaticNightMode = true;
        /// <summary>
        /// Maps provider id to radius string. It stays null unless ProviderRadiusTable is given a
        /// value that yields at least two pieces.
        /// </summary>
        private Hashtable providerRadiusHash;
        /// <summary>
        /// Stored as 1 or 0 in the record; only 1 reads back as true.
        /// </summary>
        private bool isShowToolTipsInShortcutMenu = true;

        /// <summary>
        /// Read back in readObject only when the stored integer is positive.
        /// </summary>
        public MainFSM.SCREENS DefaultRouteScreen
        {
            get { return defaultRouteScreen; }
            set { defaultRouteScreen = value; }
        }

        /// <summary>
        /// Plain integer flag; see the field for when it is persisted.
        /// </summary>
        public int IsAllowSms
        {
            get { return isAllowSms; }
            set { isAllowSms = value; }
        }

        /// <summary>
        /// Compares the version found in storage with this build's version.
        /// </summary>
        public bool isApplicationUpgraded()
        {
            // Example: a record stored as 18 under USER_SETTINGS_VERSION 19 gives true. Before any
            // successful read the field is 0, so this is also true.
            return fileSystemUserSettingsVersion < USER_SETTINGS_VERSION;
        }

        /// <summary>
        /// True only when the stored record is both older and below the format-change threshold.
        /// </summary>
        public bool isApplicationUpgradedAndFormatChanged()
        {
            // With both constants at 19, a stored 18 gives true and a stored 19 gives false.
            return isApplicationUpgraded() && (fileSystemUserSettingsVersion < USER_SETTINGS_VERSION_OF_FORMAT_CHANGED);
        }


        /// <summary>
        /// readObject clears this on upgrade and may copy it into Consts.LN_URL.
        /// </summary>
        public string RegionServerURL
        {
            get { return regionServerURL; }
            set { regionServerURL = value; }
        }

        /// <summary>
        /// Set by readObject from the first token; writeObject never writes this field, only the
        /// current constant.
        /// </summary>
        public int FileSystemUserSettingsVersion
        {
            get { return fileSystemUserSettingsVersion; }
            set { fileSystemUserSettingsVersion = value; }
        }

        /// <summary>
        /// Persisted as an integer right after the sponsorship strings.
        /// </summary>
        public int RestrictedAreaUse
        {
            get { return restrictedAreaUse; }
            set { restrictedAreaUse = value; }
        }

        /// <summary>
        /// -1 means no scale has been chosen yet.
        /// </summary>
        public int VectorScale
        {
            get
            {
                return vectorScale;
            }
            set
            {
                vectorScale = value;
            }
        }

        /// <summary>
        /// Persisted with the Consts number format, as are the other double scales.
        /// </summary>
        public double AerialScale
        {
            get
            {
                return aerialScale;
            }
            set
            {
                aerialScale = value;
            }
        }

        public double HybridScale
        {
            get
            {
                return hybridScale;
            }
            set
            {
                hybridScale = value;
            }
        }

        public double RasterScale
        {
            get
            {
                return rasterScale;
            }
            set
            {
                rasterScale = value;
            }
        }


        /// <summary>
        /// Flattens providerRadiusHash to and from the text form "id=radius!" used in the stored
        /// record.
        /// </summary>
        public string ProviderRadiusTable
        {
            get
            {
                // An empty string is returned when no table exists, so writeObject always has a
                // value to emit.
                string providerRadiusString = "";
                if (providerRadiusHash != null)
                {
					// Each entry becomes "key=value!"; for example {"7":"500"} yields "7=500!".
					// Entry order follows Hashtable enumeration, which is not defined.
					IDictionaryEnumerator en = providerRadiusHash.GetEnumerator();
					while (en.MoveNext())
					{
						DictionaryEntry pair = (DictionaryEntry)en.Entry;

                    	providerRadiusString += pair.Key + "=" + pair.Value + '!';
                	}
				}
                return providerRadiusString;
            }
            set
            {
                // Null or empty input leaves the current table untouched.
                if (!StringUtils.isEmpty(value))
                {
                    Hashtable providerRadiusHash = null;
                    // The entries are split on '!' first, then each entry on '='.
                    string[] providersStringArray = StringUtils.tokenizeStringByDelimeter(value, '!');
                    // When the split yields fewer than two pieces, the local table stays null and
                    // replaces any table held before.
                    if (providersStringArray != null && providersStringArray.Length >= 2)
                    {
                        providerRadiusHash = new Hashtable();
                        for (int i = 0; i < providersStringArray.Length; i++)
                        {
                            string[] providerElements = StringUtils.tokenizeStringByDelimeter(
                                providersStringArray[i], '=');
                            // Entries missing a key or a value are skipped. A repeated id makes
                            // Hashtable.Add throw ArgumentException, which this setter does not
                            // catch.
                            if (!StringUtils.isEmpty(providerElements[0]) &&
                                !StringUtils.isEmpty(providerElements[1]))
                            {
                                providerRadiusHash.Add(providerElements[0], providerElements[1]);
                            }
                        }
                    }
                    // The new table replaces the previous one as a whole.
                    this.providerRadiusHash = providerRadiusHash;
                }
            }
        }

        /// <summary>
        /// Persisted as 1 or 0 by writeObject.
        /// </summary>
        public bool IsAutomaticNightMode
        {
            get
            {
                return isAutomaticNightMode;
            }
            set
            {
                isAutomaticNightMode = value;
            }
        }

        //-----------------------------------------------------------------------
        // Constructors
        //-----------------------------------------------------------------------

        public UserSetttings(DataManager dataManager)
        {
            // The DataManager must be given here because later reads and setters call it.
            this.dataManager = dataManager;
            // This value is used until readObject replaces it from storage.
            this.refreshRTTI = 30;
            // Assigned to the field directly, so the RouteType support check does not run.
            routeType = 2;
            // All three location defaults start from the same Version country.
            defaultCountry = Version.getDefaultCountry();
            defaultDisplayState = Version.getDefaultCountry();
            // The key copies the display state, so the three values start equal.
            defaultStateKey = defaultDisplayState;
            defaultRouteScreen = MainFSM.SCREENS.SCREEN_MAP_FROM_TBT;
        }
        
        //-----------------------------------------------------------------------
        // Functions
        //-----------------------------------------------------------------------
        
        //------------------------------------------------------------
        /**
         * Reads this UserSettings from the provided variable of type byte[]
         * format - variable length string
         * deleimeter - #
         * The values are read in the same order as they are written by writeObject.
         */
        //------------------------------------------------------------
        
        public override void readObject( byte[] o )
        {
            // Any LLPException from the tokenizer ends the read at that point: fields already
            // assigned keep their new values, and init is not called.
            try
            {
                // The tokenizer walks the '#'-separated record one value at a time, in the order
                // writeObject produced.
                LLPTokenizer token = new LLPTokenizer( o );

                try
                {
                    // If even the version token cannot be read, the method returns before touching
                    // anything else. The version then stays 0, so isApplicationUpgraded reports
                    // true.
                    fileSystemUserSettingsVersion =	 token.nextInt();
                }
                catch( Exception e )
                {
                    return;
                }

				// From here every token must be taken in exactly the order writeObject appends it;
				// reading one token too many or too few shifts every later field.
				historyMaxCapacity	= token.nextInt();
				// Read through the KeepAliveTimeInMinutes and IsShowNetworkTraffic properties,
				// which only assign the backing fields.
				KeepAliveTimeInMinutes = token.nextInt();
				IsShowNetworkTraffic = token.nextInt();
				userName			= token.nextString();
				password			= token.nextString();
				brandId				= token.nextInt();
				brandVersion		= token.nextString();		//$NON-NLS-1$
				brandName			= token.nextString();
				// Goes through setLanguageEncoding, which also reads language direction from
				// MainFSM's data manager, so that instance must exist while settings are read.
				setLanguageEncoding(token.nextString());
				routeInstructionsLanguage = token.nextString();
				dictionaryVersion	= token.nextString();
				soundLanguage       = token.nextString();
				defaultCountry		= token.nextString();
				defaultStateKey		= token.nextString();		// defaultStateKey = 0 if not defined
				measurmentMethod	= token.nextInt();
				// Called right after the measurement method is read, so the data manager can base
				// its unit on the stored value.
				dataManager.setSynopRecordUnit();

				weatherState		= token.nextInt();			// weather is displayed on map or not
				displayRouteSettings = token.nextInt();
				useFerries			= token.nextInt();
				tollFree			= token.nextInt();
				vehicleType			= token.nextInt();
				// Old-format records can hold vehicle types above 5. For example, stored type 7 in
				// a version-18 record becomes 5; in a current-version record 7 is kept.
				if ((isApplicationUpgradedAndFormatChanged()) && (vehicleType > 5))
				{
					vehicleType = 5;
				}
				// Goes through the RouteType setter, so a stored 2 becomes 1 when the data manager
				// reports that the time functionality is unsupported.
				RouteType			=  token.nextInt();
				mapNavigationMode	= token.nextInt();			// this is where we left last time
				mapProviderId		= token.nextString();
				routeProviderId		= token.nextString();
				// The GeoCodeProviderId and AdvertiseProviderId setters turn an empty stored id
				// into "-1".
				GeoCodeProviderId	= token.nextString();
				poiProviderId		= token.nextString();
				weatherProviderId	= token.nextString();
				AdvertiseProviderId = token.nextString();
				systemMessage		= token.nextString();
				brandLogoURL		= token.nextString();
				brandBackgroundColor= token.nextString();		//Default background color for amaze.
				// Stored as an integer and applied through the setter.
				setIsSortProvidersByCountry( token.nextInt() );
				gpsUrl				= token.nextString();
				// An empty stored port name falls back to "COM2".
				if( gpsUrl.Length == 0  ) {
					gpsUrl =  "COM2";
				}
				
				soundVolumeIndex	= token.nextInt();
				screenLightMode		= token.nextInt();
				// These three tokens are read and dropped; writeObject fills their places with -1,
				// "" and "".
				token.nextString();			// Network Logo Type
				token.nextString();
				token.nextString();
				// This second copy of displayRouteSettings overwrites the value read earlier;
				// writeObject writes both copies from the same field.
				displayRouteSettings = token.nextInt();
				refreshRTTI			= token.nextInt();
				vectorScale			= token.nextInt();
				// The doubles were written with the Consts number format.
				aerialScale			= token.nextDouble();
				rasterScale			= token.nextDouble();
				hybridScale			= token.nextDouble();
				authenticationType	= token.nextInt();
				soundFileVersion	= token.nextString();
				// false selects the storage format, where provider entries are separated by '!'
				// rather than by newlines.
				setCategories		( token.nextString(),false );
				needToShowDisclaimer=token.nextInt();
				//
				// Parse Coordinate if exists
				//
				if( token.nextInt() == 1 ) {
					// A 1 flag means a coordinate follows; Coord reads it from the same tokenizer,
					// matching lastGpsCoord.toLLP in writeObject.
					lastGpsCoord = new Coord(token);
				}

				//
				// Parse YP providers
				// if exists
				//
				
				if( token.nextInt() == 1 )
				{
					// After the presence flag comes the provider count, then one token per
					// provider.
					int YPProviders = token.nextInt();

					// Pre-sized to the stored count, so buildYPProvider keeps this array and only
					// fills its slots.
					ypProviders = new YPProviderData[YPProviders];

					for( int j=0; j<YPProviders; j++ ) {
						// Passes the stored file version and false for server data. Index 0 resets
						// searchOptions, and each later call adds that provider's searches.
						buildYPProvider( token.nextString(), YPProviders, j, fileSystemUserSettingsVersion, false/*this values is not loaded from server*/);
					}
				}                
				// Old-format records carry two extra tokens at this point, and they are consumed
				// unparsed.
				if ( isApplicationUpgradedAndFormatChanged() )	//Should be false only when  UserSettings are in old format.
				{
					token.skip(2); //In old format YPProvidersString was ending before isPoiInProvider&isYpInProvider. 
								   //If to try to read these values they are empty in old format and their parsing will be NaN.			
				}
				//
				// Parse sponsorship
				//

				SponsorshipLogoURL_portrait		= token.nextString();
				// Sponsorship fields follow in the same order as writeObject emits them, read
				// through plain property setters.
				SponsorshipId					= token.nextString();
				SponsorshipName					= token.nextString();
				SponsorshipPhone				= token.nextString();
				SponsorshipBrowseURL			= token.nextString();
				SponsorshipMessage				= token.nextString();
				// A failure anywhere in this region block clears RegionServerURL and points
				// Consts.LN_URL back at Version.getUrl(), after which reading continues.
				try
				{
				  RestrictedAreaUse		=	token.nextInt()				;
				  // Goes through the ProviderRadiusTable setter, so a value that splits into fewer
				  // than two pieces clears the radius table.
				  ProviderRadiusTable	=	token.nextString()				;	
				  RegionServerURL		=	token.nextString()				;	
				  // For records from an older build, the region URL, dictionary version and sound
				  // file version go back to their empty or "0" defaults.
				  if(isApplicationUpgraded()) 
				  {
					RegionServerURL			=	""; 
					DictionaryVersion		=	"" ;
					soundFileVersion		=	"0";
				  }
				
					//
					// Load Region Server URL from JAD
					//-----------------------------
					string vtstr = JadRepository.getInstance().getProperty( "LN-URL", "");
					// Consts.LN_URL takes the stored region URL only when the "LN-URL" property is
					// empty and the stored URL is non-empty and differs from Version.getUrl().
					// After an upgrade the URL was just cleared, so this assignment does not
					// happen.
					if( 
						StringUtils.isEmpty(vtstr) 
						&& regionServerURL != null 
						&& regionServerURL.Length > 0
						&& // not the same as in Version
						!regionServerURL.Equals(Version.getUrl()) )
						Consts.LN_URL = RegionServerURL;
			
				}catch(Exception e)
				{
				// This fallback runs only when something inside the region block threw.
				RegionServerURL			=	""				; 
				Consts.LN_URL			=	Version.getUrl();
				}
				// These four fields are read for every record that reached this point, whatever
				// its version.
				IsShowTips					= token.nextInt();
				SponsorshipVideoURL		    = token.nextString();
				SponsorshipAudioURL		    = token.nextString();
				speedTrapProviderId         = token.nextString();
				// The trailing block exists only in current-version records; older ones keep the
				// field defaults here.
				if (fileSystemUserSettingsVersion >= USER_SETTINGS_VERSION) 
				{
					// Any exception in this block is swallowed, so fields read before the failure
					// keep their new values and the rest keep their defaults.
					try
					{
						SponsorshipLogoURL_landscape= token.nextString();
						IsShowSpeedTraps			= token.nextInt();
						IsShowLatLonCoordinateOnMap = token.nextInt();
						isShowStreetTags            = token.nextInt();
						int readIsShowToolTipsInShortcutMenu = token.nextInt();                        
						// Only a stored 1 gives true; any other integer gives false.
						isShowToolTipsInShortcutMenu = (readIsShowToolTipsInShortcutMenu == 1 ? true : false);
						isAllowSms = token.nextInt();
						int toDefaultScreenValue = token.nextInt();
						// Zero or negative values keep the default route screen.
						if (toDefaultScreenValue > 0)
						{
							defaultRouteScreen = (MainFSM.SCREENS)toDefaultScreenValue;
						}
					}
					catch (Exception e)
					{

					}
				}
	            
				// These two flags are read outside the version check. Only a stored 1 gives true.
				IsAutomaticNightMode = (token.nextInt() == 1 ? true : false);

				IsInternalGps = (token.nextInt() == 1 ? true : false);

                // Runs only after every token above was read without an LLPException.
                init();

            }
            catch( LLPException e )
            {
                return;
            }
        }

        //-----------------------------------------------------------------------

        public void init()
        {
            // Without a provider list there is nothing to mark, so the search-provider refresh is
            // skipped as well.
            if( ypProviders==null )
            {
                return;
            }

            // An empty or "-1" speed-trap id leaves every provider's flag as it was. Otherwise
            // each provider is flagged only when its id equals SpeedTrapProviderId.
            if( !StringUtils.isEmpty(speedTrapProviderId) && !speedTrapProviderId.Equals("-1") )
            {
                for( int i = 0; i < ypProviders.Length; i++ )
                {
                    ypProviders[i].setIsSpeedTrap( ypProviders[i].getProviderID().Equals( SpeedTrapProviderId ) );
                }
            }

            // The refresh comes first, then the derived flags are recomputed from the current
            // list.
            dataManager.refreshSearchProviders();
            updateExistanceOfPoi_Yp_Wp_In_ProvidersList();

        }

        //-----------------------------------------------------------------------

        //------------------------------------------------------------
        /**
         * Serialize this UserSetting object to the string
         */
        //------------------------------------------------------------
        public override byte[] writeObject()
        {
            // The record starts with a '#' before the version, and every value is followed by '#'.
            // The order below must match readObject token for token.
            StringBuilder sb = new StringBuilder();

            sb.Append("#");									//$NON-NLS-1$
            // The current constant is written, not the version that was read, so a saved record
            // reads back as not upgraded.
            sb.Append( USER_SETTINGS_VERSION    ).Append("#");
            sb.Append( historyMaxCapacity				).Append("#");
			sb.Append( KeepAliveTimeInMinutes			).Append("#");
			sb.Append( IsShowNetworkTraffic				).Append("#");
            sb.Append( userName							).Append("#");
            sb.Append( password							).Append("#");
            sb.Append( brandId							).Append("#");
            sb.Append( brandVersion						).Append("#");
            sb.Append( brandName						).Append("#");
            sb.Append( languageEncoding					).Append("#");
            sb.Append( routeInstructionsLanguage		).Append("#");
            sb.Append( dictionaryVersion				).Append("#");
            sb.Append( soundLanguage					).Append("#");
            sb.Append( defaultCountry					).Append("#");
            sb.Append( defaultStateKey					).Append("#");	// defaultStateKey = 0 if not defined
            sb.Append( measurmentMethod					).Append("#");
            sb.Append( weatherState						).Append("#");	//weather is displayed on map or not
            sb.Append( displayRouteSettings				).Append("#");
            sb.Append( useFerries						).Append("#");
            sb.Append( tollFree							).Append("#");
            sb.Append( vehicleType						).Append("#");
            sb.Append( routeType						).Append("#");
            sb.Append( mapNavigationMode				).Append("#");	// this is where we left last time
            sb.Append( mapProviderId					).Append("#");
            sb.Append( routeProviderId					).Append("#");
            sb.Append( geoCodeProviderId				).Append("#");
            sb.Append( poiProviderId					).Append("#");
            sb.Append( weatherProviderId				).Append("#");
            sb.Append( AdvertiseProviderId				).Append("#");
            // Written through the getter; readObject assigns the field directly.
            sb.Append( getSystemMessage()				).Append("#");
            sb.Append( brandLogoURL						).Append("#");
            sb.Append( brandBackgroundColor				).Append("#");	//Default background color for amaze.
            sb.Append( getIsSortProvidersByCountry()	).Append("#");

            // readObject substitutes "COM2" if this is empty.
            sb.Append( gpsUrl							).Append("#");	// Usually 'COM2'
            sb.Append( soundVolumeIndex					).Append("#");	// Driver friendly sounds volume
            sb.Append( screenLightMode					).Append("#");
            // Fillers for the three tokens readObject reads and discards.
            sb.Append( ( -1 )                           ).Append("#");	// Network Logo Type - default
            sb.Append( "" 								).Append("#");	// Tip of the day last update date
            sb.Append( "" 								).Append("#");	// Tip of the day
            // Second copy of displayRouteSettings, matching the second read in readObject.
            sb.Append( displayRouteSettings				).Append("#");
            sb.Append( refreshRTTI						).Append("#");

            sb.Append( vectorScale						).Append("#");
            // The Consts number format keeps the doubles in a form nextDouble can read back.
            sb.Append( aerialScale.ToString											( Consts.RenvavoNumberFormat ) ).Append("#");
            sb.Append( rasterScale.ToString											( Consts.RenvavoNumberFormat ) ).Append("#");
            sb.Append( hybridScale.ToString											( Consts.RenvavoNumberFormat ) ).Append("#");
            sb.Append( authenticationType				).Append("#");
            sb.Append( soundFileVersion					).Append("#");
            // An empty string is written when there are no categories, so the token is still
            // present.
            sb.Append( categoriesToString()				).Append("#");
            sb.Append( needToShowDisclaimer				).Append("#");
           	//
            // Save coordinates if exist
            //---------------------------
            if( lastGpsCoord == null )
            {
                // A 0 flag tells readObject that no coordinate follows.
                sb.Append( 0 )					.Append("#");
            }
            else
            {
                // A 1 flag is followed by the coordinate in the form Coord's tokenizer constructor
                // reads.
                sb.Append( 1 )					.Append("#")
                    .Append( lastGpsCoord.toLLP(0,0) );
            }

            //
            // Save YP providers if exist
            // 
            if( ypProviders == null ) {
                // "0" marks an absent provider list; "1" is followed by the count and one token
                // per provider.
                sb.Append("0")					.Append("#");
            }
            else {
                sb.Append("1")					.Append("#");
                sb.Append(ypProviders.Length)	.Append("#");

                for( int i=0; i < ypProviders.Length; i++ ) {
                    sb.Append( ypProviders[i].ToString() )	.Append("#");
                }
                // Saving also recomputes the POI/YP/white-pages flags from the current list.
                updateExistanceOfPoi_Yp_Wp_In_ProvidersList();
            }


            //
            // Save sponsorship
            //
            sb.Append( SponsorshipLogoURL_portrait	)	.Append("#");
            sb.Append( SponsorshipId				)	.Append("#");
            sb.Append( SponsorshipName				)	.Append("#");
            sb.Append( SponsorshipPhone				)	.Append("#");
            sb.Append( SponsorshipBrowseURL			)	.Append("#");
            sb.Append( SponsorshipMessage			)	.Append("#");
            // Read back through the RestrictedAreaUse property.
            sb.Append( RestrictedAreaUse			)	.Append("#");
            sb.Append( ProviderRadiusTable			)	.Append("#");
            // If RegionServerURL is empty, the URL currently in Consts.LN_URL is saved in its
            // place; for example, an empty RegionServerURL with LN_URL set to X writes X.
            string toSaveURL = Consts.LN_URL;
            if(!StringUtils.isEmpty(RegionServerURL))
            {
               toSaveURL = RegionServerURL;
            }
            sb.Append( toSaveURL		    		)	.Append("#");        
            sb.Append( IsShowTips					)	.Append("#");
            sb.Append( SponsorshipVideoURL			)	.Append("#");
            sb.Append( SponsorshipAudioURL			)	.Append("#");
            // Fields from here on are read back only from current-version records.
            sb.Append( SpeedTrapProviderId          )   .Append("#");
            sb.Append( SponsorshipLogoURL_landscape )   .Append("#");
            sb.Append( IsShowSpeedTraps             )   .Append("#");
            sb.Append( IsShowLatLonCoordinateOnMap  )   .Append("#");
            sb.Append( IsShowStreetTags             )   .Append("#");
            // Stored as 1 or 0; readObject turns only 1 back into true.
            int toSaveIsShowToolTipsInShortcutMenu  = (IsShowToolTipsInShortcutMenu == true ? 1 : 0);
            sb.Append( toSaveIsShowToolTipsInShortcutMenu)   .Append("#");
			sb.Append( isAllowSms							).Append("#");
            // The enum is written as its integer value and restored only when that value is above
            // 0.
            sb.Append( (int)defaultRouteScreen			).Append("#");
            sb.Append( IsAutomaticNightMode ? 1 : 0			).Append("#");
            sb.Append( IsInternalGps ? 1 : 0			).Append("#");

			// The whole record is encoded as UTF-8 bytes.
			Encoding enc = Encoding.UTF8;
			return enc.GetBytes(sb.ToString());
        }

        //--------------------------------------------------------------
        public void buildYPProvider( string providerString, int numOfTotalProviders, int numOfCurrentProvider, int usVersion, bool isDataFromServer )
        {
            // A missing array, or one of a different length, is replaced by a fresh array, which
            // drops any providers held before. Callers must pass indices 0..n-1 with the same
            // total for every call.
            if( ypProviders == null || ypProviders.Length != numOfTotalProviders )
            {
                ypProviders = new YPProviderData[numOfTotalProviders];
            }
            // Index 0 restarts the search count. For example, providers with 3 and 2 searches
            // leave searchOptions at 5 after both calls.
            if( numOfCurrentProvider == 0 )
            {
                searchOptions =	0;
            }

            // Each provider is also told its own index in the array.
            ypProviders[ numOfCurrentProvider ] = new YPProviderData( providerString, numOfCurrentProvider, usVersion, isDataFromServer );
            searchOptions += ypProviders[ numOfCurrentProvider ].getAmountOfSupportedSearches();
        }

        //--------------------------------------------------------------
        public int BrandId
        {
            get
	        {
	            return brandId;
	        }
            set
	        {
		        brandId = value;
	        }
        }

        //--------------------------------------------------------------
        public int MeasurmentMethod
        {
            get
	        {
	            return measurmentMethod;
	        }
            set
	        {
		        measurmentMethod = value;
	        }
        }

        //--------------------------------------------------------------
        public string Password
        {
            get
	        {
	            return password;
	        }
            set
	        {
		        password = value;
	        }
        }

        //--------------------------------------------------------------
        public int RouteType
        {
            get
            {
                return routeType;
            }
            // Requests for 2 are checked against the data manager once its functionality data has
            // arrived.
            set
            {
                //If Dictionary is arrived from server, which has time functions, and if time functions are not supported, then use distance functions
                if (dataManager.isFunctionalityArrived)
                    if (value == 2)
                        if (dataManager.isFunctionalitySupported(2000100) != 1)
                        {
                            // For example, value 2 with isFunctionalitySupported returning 0
                            // stores 1. Values 1 and 3 are stored as given, as is 2 before the
                            // functionality data arrives.
                            routeType = 1;
                            return;
                        }
                routeType = value;
            }
        }

        //--------------------------------------------------------------
        public string SoundLanguage
        {
            get { return soundLanguage; }
            set { soundLanguage = value; }
        }

        //--------------------------------------------------------------
        public string UserName
        {
            get
	        {
	            return userName;
	        }
            set
	        {
		        userName = value;
	        }
        }

        //--------------------------------------------------------------
        public int TollFree
        {
            get
	        {
	            return tollFree;
	        }
            set
	        {
		        tollFree = value;
	        }
        }

        //--------------------------------------------------------------
        public int VehicleType
        {
            get
	        {
	            return vehicleType;
	        }
            set
	        {
		        vehicleType = value;
	        }
        }

        //--------------------------------------------------------------
        public string BrandVersion
        {
            get
	        {
	            return brandVersion;
	        }
            set
	        {
		        brandVersion = value;
	        }
        }

        //--------------------------------------------------------------
        public string BrandBackgroundColor
        {
            get
	        {
	            return brandBackgroundColor;
	        }
            set
	        {
		        brandBackgroundColor = value;
	        }
        }

        //--------------------------------------------------------------
        public string BrandLogoURL
        {
            get
	        {
	            return brandLogoURL;
	        }
            set
	        {
		        brandLogoURL = value;
	        }
        }

        //--------------------------------------------------------------
        public string GeoCodeProviderId
        {
            get
	        {
	            return geoCodeProviderId;
	        }
            set
	        {
                // An empty string is stored as "-1", the no-provider marker.
                geoCodeProviderId = value.Equals( "" ) ? "-1" : value;
	        }
        }

        //--------------------------------------------------------------
        public string MapProviderId
        {
            get
	        {
	            return mapProviderId;
	        }
            set
	        {
		        mapProviderId = value;
	        }
        }

        //--------------------------------------------------------------
        public string PoiProviderId
        {
            get
	        {
	            return poiProviderId;
	        }
            set
	        {
		        poiProviderId = value;
	        }
        }

        //--------------------------------------------------------------
        public string WeatherProviderId
        {
            get
	        {
	            return weatherProviderId;
	        }
            set
	        {
                // Null and empty input both become "-1".
                if (StringUtils.isEmpty(value))
                {
                    //null string so assign "-1" that signifies no provider
                    weatherProviderId = "-1";
                }
                else
                {
                    weatherProviderId = value;
                }
	        }
        }

        //--------------------------------------------------------------
        public bool IsEmptyWeatherProviderId()
        {
            // Both the empty string and "-1" count as no weather provider.
            if (weatherProviderId.Equals("") || weatherProviderId.Equals("-1")) 
            {
                return true;
            }
            return false;
        }
        //--------------------------------------------------------------
        public string AdvertiseProviderId
        {
            get
	        {
	            return advertiseProviderId;
	        }
            set
	        {
                if (StringUtils.isEmpty(value))
                {
                    //null string so assign "-1" that signifies no provider
                    advertiseProviderId = "-1";
                }
                else
                {
                    //actual provider id
                    advertiseProviderId = value;
                }
	        }
        }

        //--------------------------------------------------------------
        public string SpeedTrapProviderId
        {
            get
	        {
	            return speedTrapProviderId;
	        }
            set
	        {
                if (StringUtils.isEmpty(value))
                {
                    //null string so assign "-1" that signifies no provider
                    speedTrapProviderId = "-1";
                }
                else
                {
                    //actual provider id
                    speedTrapProviderId = value;
                }
	        }
        }
        //--------------------------------------------------------------
        public string RouteProviderId
        {
            get
	        {
	            return routeProviderId;
	        }
            set
	        {
		        routeProviderId = value;
	        }
        }

        //--------------------------------------------------------------
        public string BrandName
        {
            get
	        {
	            return brandName;
	        }
            set
	        {
		        brandName = value;
	        }
        }

        //--------------------------------------------------------------
        public string DictionaryVersion
        {
            get
	        {
	            return dictionaryVersion;
	        }
            set
	        {
		        dictionaryVersion = value;
	        }
        }

        //--------------------------------------------------------------
        public YPProviderData[] getYpProviders()
        {
            return ypProviders;
        }

        //--------------------------------------------------------------
        public void setYpProviders( YPProviderData[] ypProviders )
        {
            this.ypProviders = ypProviders;
        }

        //--------------------------------------------------------------
        public AmazeDataObject[] getSearchProviders()
        {
            // Sized by searchOptions, so it relies on buildYPProvider having counted exactly the
            // searches the providers now report.
            AmazeDataObject[] ret = new AmazeDataObject[ searchOptions ];
            int k = 0;

            for( int i = 0; i < ypProviders.Length; i++ )
            {
                for( int j = 0; j < ypProviders[i].getAmountOfSupportedSearches(); j++ )
                {
                    // Each entry's label is the provider name, a space and the search type; its
                    // value is the search code.
                    ret[k++] = new AmazeDataObject(ypProviders[i].getName() + " "+ypProviders[i].getSearchByIndex(j).getType(),
                                                    ypProviders[i].getSearchByIndex(j).Code );
                }
            }
            return ret;
        }

        //--------------------------------------------------------------
        public ProviderSearch getSearchProvider( int searchProvId )
        {
            ProviderSearch ret = null;
            // The id packs the provider index times 100 plus the search index. For example, 205
            // selects provider 2, search 5, so each provider can address at most 100 searches.
            int provIdx = searchProvId / 100;
            int searchIdx = searchProvId % 100;

            ret = ypProviders[provIdx].getSearchByIndex( searchIdx );

            return ret;
        }

        //--------------------------------------------------------------
        public string DefaultCountry
        {
            get
	        {
	            return defaultCountry;
	        }
        }

        public string DefaultDisplayState
        {
            get
            {
                return defaultDisplayState;
            }
            set
            {
                defaultDisplayState = value;
            }
        }

        public string DefaultStateKey
        {
            get
            {
                return defaultStateKey;
            }
            set
            {
                defaultStateKey = value;
            }
        }

        //--------------------------------------------------------------
        public string GpsUrl
        {
            get
	        {
	            return gpsUrl;
	        }
            set
	        {
		        gpsUrl = value;
	        }
        }

        //--------------------------------------------------------------
        public bool IsInternalGps
        {
            get
            {
                return isInternalGps;
            }
            set
            {
                isInternalGps = value;
            }
        }
        /**
         * sets default country, default display state and default state key by given values
         * after setting new defaults the cached screen content by list screen will be cleared so
         * the application will have to fetch new search results for the next search.
         *
         * It's called only when user change a default search profile
         * Note that search results for one-touch screens are cleared in the SetProfile
         *
         * @param country
         * @param displayState
         * @param stateKey
         */
        public void setDefaultAndCleanScreens(string country, string dsplayState, string stateKey )
        {
            // The three new defaults are assigned before init so that init runs with them in
            // place.
            defaultCountry		= country;
            defaultDisplayState	= dsplayState;
            defaultStateKey		= stateKey;

            // Re-marks the speed-trap provider and refreshes the search providers.
            init();

            //
            // Clean search screens context - next search should be performed from 0
            dataManager.saveScreenData( MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI, null);
            // Clearing each search screen's saved data makes the next search start from the
            // beginning.
            dataManager.saveScreenData( MainFSM.SCREENS.SCREEN_MENU_SEARCH_YP , null);
            dataManager.saveScreenData( MainFSM.SCREENS.SCREEN_MENU_SEARCH_WP , null);
            dataManager.saveScreenData( MainFSM.SCREENS.SCREEN_SEARCH_YP      , null);
            dataManager.saveScreenData( MainFSM.SCREENS.SCREEN_SEARCH_POI     , null);
            dataManager.saveScreenData( MainFSM.SCREENS.SCREEN_SEARCH_WP      , null);
            dataManager.saveScreenData( MainFSM.SCREENS.SCREEN_SEARCH_ADDRSS  , null);
        }

        public int getMrPerPixel(int mapType)
        {
            return -1;
        }

        //--------------------------------------------------------------
        public int WeatherState
        {
            get
	        {
	            return weatherState;
	        }
            set
	        {
		        weatherState = value;
	        }
        }

        //--------------------------------------------------------------
        private void updateExistanceOfPoi_Yp_Wp_In_ProvidersList()
        {
            // Requires ypProviders to be non-null; init and writeObject call this only after
            // checking.
            YPProviderData[] providers = ypProviders;
            string providerID = poiProviderId;
            // The POI and YP flags are cleared and recomputed from scratch, while the white-pages
            // flag is only ever set to true here.
            this.isPoiInProvider = false;
            this.isYpInProvider = false;

            for( int i = 0; i< providers.Length; i++ )
            {
                if( providers[i] != null )
                {
                    // A provider whose id equals poiProviderId counts as POI. Any other provider
                    // counts as YP unless it is white pages, in which case it sets the white-pages
                    // flag.
                    if( providers[i].getProviderID().Equals(providerID) )
                    {
                        this.isPoiInProvider = true;
                    }
                    else if( !providers[i].IsWhitePages()  )
                    {
                        this.isYpInProvider = true;
                    }
                    else
                    {
                        this.isWhitePagesInProvider = true;
                    }
                }
            }
        }

        //--------------------------------------------------------------
        public bool IsPoiInProvider
        {
            get
	        {
	            return isPoiInProvider;
	        }
        }

        //--------------------------------------------------------------
        public bool IsYpInProvider
        {
            get
	        {
	            return isYpInProvider;
	        }
        }

        //--------------------------------------------------------------
        public int SoundVolumeIndex
        {
            get
	        {
	            return soundVolumeIndex;
	        }
            set
	        {
		        soundVolumeIndex = value;
	        }
        }

        public int ScreenLightMode
        {
            get
            {
                return screenLightMode;
            }
            set
            {
                screenLightMode = value;
            }
        }

        /// <summary>
        /// Toggles the light mode.
        /// </summary>
        public void setScreenLightMode()
        {
            // 100 becomes 20, and any other value, such as 20 or 50, becomes 100.
            if( screenLightMode ==  100)
            {
                screenLightMode = 20;
            } else {
                screenLightMode =  100;
            }
        }

        //--------------------------------------------------------------
        public string getMsisdn()
        {
            return msisdn;
        }

        //--------------------------------------------------------------
        public void setMsisdn( string msisdn )
        {
            // Null or empty input keeps the current msisdn.
            if( msisdn != null && msisdn.Length > 0 )
            {
                this.msisdn = msisdn;
            }
        }

        //--------------------------------------------------------------
        public int UseFerries
        {
            get
	        {
	            return useFerries;
	        }
            set
	        {
		        useFerries = value;
	        }
        }

        //--------------------------------------------------------------
        public Coord LastGpsCoord
        {
            get
	        {
                return lastGpsCoord;
	        }
            set
	        {
		        lastGpsCoord = value;
	        }
        }

        //--------------------------------------------------------------
        public string SoundsURL
        {
            get
	        {
		        return soundsURL;
	        }
            set
	        {
		        soundsURL = value;
	        }
        }

        //-----------------------------------------------------------------------
        public int DisplayRouteSettings
        {
            get
	        {
	            return displayRouteSettings;
	        }
            set
	        {
		        displayRouteSettings = value;
	        }
        }

        //--------------------------------------------------------------
        public int RefreshRttiIx
        {
            get
	        {
	            return refreshRTTI;
	        }
            set
	        {
		        refreshRTTI = value;
	        }
        }

        public int MapNavigationMode
        {
            get
	        {
	            return mapNavigationMode;
	        }
            set
	        {
		        mapNavigationMode = value;
	        }
        }

        //--------------------------------------------------------------
        public string SoundFileVersion
        {
            get
	        {
	            return soundFileVersion;
	        }
            set
	        {
		        soundFileVersion = value;
	        }
        }

        //--------------------------------------------------------------
        public int HistoryMaxCapacity
        {
            get
	        {
	            return historyMaxCapacity;
	        }
            set
	        {
		        historyMaxCapacity = value;
	        }
        }

        

        /**
         * Return locale for guidance language
         * The returned value could be any of route instruction languages defined
         * in properties file.
         * It's default value is same as Default Language from Encodings field of jar
         * descriptor.
         * It returns temporary value until dictionary ready was received.
         * @return
         */
        public string getRouteInstructionsLanguage()
        {
            // A pending temporary value takes priority until setLanguageOnDictionaryReady moves it
            // into the permanent field.
            return tempRouteInstructionsLanguageEncoding != null ? tempRouteInstructionsLanguageEncoding : routeInstructionsLanguage;
        }

        /**
         * permanent set of route instructions language
         * @param routeInstructionsLanguage Loc value to set
         */
        public void setRouteInstructionsLanguage(string routeInstructionsLanguage)
        {
            this.routeInstructionsLanguage = routeInstructionsLanguage;
        }


        /**
         * Try to return temporary language encoding which is currently loaded by
         * LanguageEncodingExtractor class. It's temporary until dictionary ready will be called.
         * On dictionary ready language encoding is updated with temporary value and temporary value is
         * erased. Temporary values are stored int tempLanguageEncoding and tempRouteInstructionsLanguageEncoding
         * @return langauage encoding value
         */
        public string getLanguageEncoding()
        {
            // Same rule as the route instructions language: the pending temporary value wins while
            // it is non-null.
            return tempLanguageEncoding != null ? tempLanguageEncoding : languageEncoding;
        }

        /**
         * Set Dictionary language encoding, computed from passing value according to such as Encodings: from jar
         * file. Dictionary language encoding is responsible for encoding data coming from server and is used by
         * all serializable objects. Take it as a base for language functionality.
         *
         * Since amaze 2.4 dictionary language encoding is strongly connected to profile language. Right after login
         * is over and profile acquired in onLogin, every language encoding is set to tempLanguage value.
         * Right after dictionary received onDictionaryReady is ran. It erase all temporary values and set
         * value of temporary language as language encoding, and value of temporary route instructions language
         * as route instructions language. Available services function String[] getProfileLanguages()
         * return language  value and locale value as number of languages entries.
         * These values are read either from Encodings field from jar file or from storage in order
         * to make them available even from intro screen.
         * @param encodingLanguage
         */
        public void setLanguageEncoding(string encodingLanguage)
        {
            // Besides storing the value, this updates LNMessageBox.isLangLtr from MainFSM's data
            // manager, so MainFSM must already exist.
            languageEncoding = encodingLanguage;
            //Update isLtr in message box.
            LNMessageBox.isLangLtr = MainFSM.getInstance().m_dataManager.isLanguageLTR();
        }

        /**
         * Set temporary tempLanguageEncoding from string.
         * Until dictonary will be ready and will set it as language encoding, the temporary value can be received from
         * getLanguageEncoding function
         * @param tempLanguageEncoding Language Encoding String
         */
        public void setTempDictionaryLanguageEncoding(string tempLanguageEncoding)
        {
            this.tempLanguageEncoding = tempLanguageEncoding;
        }

        /**
         * Set temporary tempRouteInstructionsLanguage from string.
         * Until dictonary will be ready and will set it as route instructions language, the temporary value can be received from
         * getRouteInstructionsLanguage function
         * @param tempRouteInstructionsLanguage temporary route instructions language
         */
        public void setTempRouteInstructionsLanguage(string tempRouteInstructionsLanguage)
        {
            this.tempRouteInstructionsLanguageEncoding = tempRouteInstructionsLanguage;
        }

        /**
         * Set language encoding and route instructions language on dictionary ready received
         * This function will replace the language encoding and route instructions language
         * that currently loaded into memory according to userSetting's profile value. In case if
         * profile has changed, the tempLanguageEncoding and tempRouteInstructionsLanguageEncoding will be
         * set to not null, and they will contains value of new profile's language encoding and route instructions
         * language value. In this case they should be set as current language encoding and route instructions language.
         * In default case (when profile has not changed) these values will be same as already loaded and will have no effect.
         * Original value of language encoding and route instructions language is stored in userSettings object parameter
         * 'languageEncoding' and 'routeInstructionsLanguage'
         */
        public void setLanguageOnDictionaryReady()
        {
                // Each pending value is applied once and then set to null, so later getters return
                // the permanent values.
                if(tempLanguageEncoding != null)
                {
                        setLanguageEncoding( tempLanguageEncoding );
                        tempLanguageEncoding = null;
                }
                if(tempRouteInstructionsLanguageEncoding != null)
                {
                        setRouteInstructionsLanguage( tempRouteInstructionsLanguageEncoding );
                        tempRouteInstructionsLanguageEncoding = null;
                }
        }
        

		/// <summary>
		/// Looks up the provider encoded in a search code.
		/// </summary>
		public YPProviderData getPoiProviderData( int searchProvCode )
		{
			// The provider index is the code divided by 100; for example, 305 gives provider 3.
			// There is no bounds or null check.
			int pvi = searchProvCode / 100;
			return ypProviders[pvi];
		}

        public int getIsSortProvidersByCountry()
        {
            return isSortProvidersByCountry;
        }

        public void setIsSortProvidersByCountry( int isSortProvidersByCountry )
        {
            this.isSortProvidersByCountry = isSortProvidersByCountry;
        }

        public int getWeatherDisplayOnMapState()
        {
            return weatherDisplayOnMapState;
        }

        public void setWeatherDisplayOnMapState( int weatherState )
        {
            this.weatherDisplayOnMapState = weatherState;
        }

        /// <summary>
        /// Exact, case-sensitive match of country against each entry of the provider's country
        /// list.
        /// </summary>
        private bool isInListOfProviderCountries( string country, YPProviderData provider )
        {
            bool ret = false;
            // The provider's country array must not be null.
            string[] countries = provider.getCountry();

            for( int i=0; i < countries.Length; i++ )
            {
                if( countries[i].Equals( country ) )
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Sorts providers by their first country, then moves those serving defaultCountry to the
        /// front while keeping their relative order.
        /// </summary>
        public void sortYpProvidersByCountry()
        {
            //
            // sort by country only if needed
            if (isSortProvidersByCountry == 0 || ypProviders == null || ypProviders.Length < 1 )
            {
                return;
            }

            AmazeDataObject strings = new AmazeDataObject();
            int k = ypProviders.Length;

            for( int i = 0; i<k; i++ )
            {
                // Each provider is paired with its first country, which becomes its sort key.
                strings.add( new AmazeDataObject( ypProviders[i].getCountry()[0], ypProviders[i]) );
            }

            //
            // Sort According country
            //

            strings.sortDataVectorByStrings();

            // The sorted order is copied back into the same array.
            for( int i = 0; i<k; i++ )
            {
                ypProviders[i] = (YPProviderData)strings.get(i).getObject();
            }

            //
            // Find YP provider with the same country

            int idx = 0;
            // Each match is shifted down to slot idx. For example, [A(fr), B(us), C(us)] with
            // country "us" becomes [B, A, C] and then [B, C, A]. When the provider at index 0
            // already matches, the loop stops there.
            for( int i=0; i < ypProviders.Length; i++ )
            {
                if ( isInListOfProviderCountries( defaultCountry, ypProviders[i] ) )
                {
                    if( i == 0 )
                    {
                        break;
                    }
                    YPProviderData temp = ypProviders[i];

                    for( int j = i; j > idx; j-- )
                    {
                        ypProviders[j] = ypProviders[j-1];
                    }
                    ypProviders[idx] = temp;
                    idx++;

                } //End is in the list
            }  // End for

            // Each provider's stored index is rewritten to equal its new array position.
            for( int i = 0; i<k; i++ )
            {
                ypProviders[i].setProviderIndex( i );
            }


        } // End sortYpProvidersByCountry

        public string getSystemMessage()
        {
            return systemMessage;
        }

        public void setSystemMessage( string message )
        {
            systemMessage = message;
        }

        /**
         * Get YP provider name by its logo URL
         * @param  providerLogoURL - is the logo URL for the provider we want to find the name of
         * @return  name of the provider fit the logo URL, if no such provider exist then return null
         * */
        public String getYPProviderNameByLogoURL( String providerLogoURL ) 
        {
            String providerName = null;
            // Null or empty input returns null without scanning.
            if(String.IsNullOrEmpty(providerLogoURL))
            {
                return providerName;
            }
            int nofYPProviders = 0;
            if(ypProviders != null)
            {
            nofYPProviders = ypProviders.Length;
            }
            // The first provider whose logo URL matches supplies the name; null is returned when
            // none does.
            for ( int i = 0; i < nofYPProviders && providerName == null; i++) {
                if(providerLogoURL.Equals(ypProviders[i].getLogoURL()))
                {
                    providerName = ypProviders[i].getName();
                }
            }    
            return providerName;
        }

        public string getProviderStateById(string id)
        {
            string state = null;
            // Returns null for a null id or when there is no provider list.
            if(ypProviders == null || id == null)
            {
                return null;
            }
            int ypProvidersLength = ypProviders.Length;
            bool isFound = false;
            int i = 0;
            // The first provider with a matching id wins, and its first country is returned; null
            // is returned when no provider matches.
            while( !isFound && i < ypProvidersLength )
            {
                if(ypProviders[i].getProviderID().Equals(id))
                {
                    isFound = true;
                    state = ypProviders[i].getCountry()[0];
                }
                else
                {
                    ++i;
                }
            }
            return state;
        }

        public int IsShowLatLonCoordinateOnMap
        {
            get { return isShowLatLonCoordinateOnMap; }
            set { isShowLatLonCoordinateOnMap = value; }
        }

        //---------------------------------------------------------
        public int IsShowSpeedTraps
        {
            get { return isShowSpeedTraps; }
            set { isShowSpeedTraps = value; }
        }

        public int IsShowTips
        {
            get
            {
                return isShowTips;
            }
            set
            {
                isShowTips = value;
            }
        }

        public int IsShowStreetTags
        {
            get { return isShowStreetTags; }
            set { isShowStreetTags = value; }
        }

		public int IsShowNetworkTraffic
		{
			get { return isShowNetworkTraffic; }
			set { isShowNetworkTraffic = value; }
		}

		public int KeepAliveTimeInMinutes
		{
			get { return keepAlivePeriodInMinutes; }
			set { keepAlivePeriodInMinutes = value; }
		}

        public bool isDisclaimerNeedToShow()
        {
            // Only the value 1 means the disclaimer still has to be shown.
            return 1 == needToShowDisclaimer;
        }

        /**
         * Function should be called by connectionController for indication of needToShowDisclaimer state.
         */
        public void disclaimerHadBeenShown()
        {
            // The cleared flag is saved at once through StorageManager, so it survives a restart.
            needToShowDisclaimer = 0;
            StorageManager.getInstance().saveUserSettings(this);
        }

        public bool IsShowToolTipsInShortcutMenu
        {
            get
            {
                return isShowToolTipsInShortcutMenu;
            }set
            {
                isShowToolTipsInShortcutMenu = value;
            }
        }



        //------------------------------------ 
        //  NEW STUFF 
        //------------------------------------
        /**NEWS CATEGORIES
        *      
        * if fromServer is false parse accoriding to the userSettings       
        * and if true then parse accoriding server responce.
         
         */

        ///<summary>
        /// consisting of String[provider][categories] where                                                                             
        /// {                                                          
        /// providers[] and categories[][]                             
        /// PROVIDERi - if not empty, current category                 
        /// CATEGORYi - a (name=value) pair of the category definition 
        /// NULL in the earleir case means no news arrived yet         
        ///"((PROVIDER,(CATEGORY1,CATEGORY2...CATEGORYn)...(PROVIDER,(CATEGORY1,CATEGORY2...CATEGORYn);" ->                                                                                                                                               
        /// }                    
        ///</summary>
        public void setCategories(string categoriesString, bool fromServer)
        {
            // Empty input leaves the existing categories unchanged.
            if(StringUtils.isEmpty(categoriesString)) return;
            string[ ] providers = null;
            // Server data separates provider entries with newlines, stored data with '!'.
            if(fromServer)
            {                 
                providers = StringUtils.tokenizeStringByDelimeter(categoriesString, '\n');
            }
            else
            {
                providers = StringUtils.tokenizeStringByDelimeter(categoriesString, '!');
            }
            // Fewer than two pieces also leaves the existing table in place; otherwise the table
            // is rebuilt from scratch.
            if(providers.Length < 2) return;
            categories = new Hashtable();
            for(int i = 0; i < providers.Length; i++)              
            {                   
                if(!StringUtils.isEmpty(providers[i]))                                      
                {                          
                    // Each entry looks like "provider=cat*flag*cat*flag*". For example,
                    // "News=Sport*1*Tech*0*" maps News to [(Sport,1),(Tech,0)], and an odd
                    // trailing element is ignored.
                    string[ ] providerElements = StringUtils.tokenizeStringByDelimeter(providers[i], '=');                        
                    AmazeDataObject providerCategories = new AmazeDataObject();
                    string []  categoryElements = StringUtils.tokenizeStringByDelimeter(providerElements[1], '*');
                    for(int k = 0; k < categoryElements.Length - 1; k+=2)                           
                    {                              
                        providerCategories.add(new AmazeDataObject(categoryElements[k], categoryElements[k + 1]));                          
                    }                               
                    // The indexer overwrites, so a provider named twice keeps its last list.
                    categories[providerElements[0]] = providerCategories;                                       
                }                   
            }
        } 
 
        /**       
        * This function serializes the lists of news categories based on the specified wire format.        
        * </br> 2(PROVIDER,(CATEGORY,value)...(CATEGORY,value)) 
        * 
        * @param categories the news categories to serialize         
        * @return a string with the serialized news categories */
        private string categoriesToString()
        {               
            // Returns "" for a missing or empty table, which setCategories then ignores on the
            // next read.
            if(categories == null || categories.Count == 0) return "";                
            StringBuilder buffer = new StringBuilder();
            //here we loop on all the providers and print providers               
            //followed by all there categories
            foreach(DictionaryEntry entry in categories)
            {                            
                // Produces "provider=cat*flag*...!" per provider, the same shape setCategories
                // parses with '!' as separator.
                buffer.Append((string)entry.Key);                 
                buffer.Append('=');                 
                //the category      
                buffer.Append(providerCategoriesToString((AmazeDataObject)categories[entry.Key]));               
                buffer.Append('!');                   
            }              
            return buffer.ToString();   
        }

        /**
         * 
         * @param providerCategories  Vector containing AmazeData objects
         * that have String named as category name and object named as flag
         * showing if that category was selected during the last review
         * @param data formated string specifying the name of the categoty and 
         * boolean value representing if category is selected or not
         * @return 
         */
        private string providerCategoriesToString(AmazeDataObject providerCategories)
        {
          // Every category contributes its name and flag, each followed by '*'.
          StringBuilder buffer = new StringBuilder();             
          //the number of categories
          int num = providerCategories.Length();              
          //now we loop on all the categories            
          for(int i = 0; i < num; i++)   
          {                            
          AmazeDataObject category = providerCategories.get(i);                 
          buffer.Append(category.getString());                 
          buffer.Append('*');                      
          buffer.Append(category.getObject());                        
          buffer.Append('*');              
          }              
          return buffer.ToString();   
        }

        /**    
        * Function which adds a category to the corresponding provider and moves it to the top of the list.     
        * @param category AmazeDataObject encapsulating the name of the category as then String and boolean     
        * value that specifies it it is selected as the AmazeDataObject   
        * @param providerName the name where the category should be added     
        */   
        public void addCategory(AmazeDataObject category, string providerName)   
        {             
            // Only providers that already have a list are updated.
            AmazeDataObject providerCategories = null;
            try
            {
                // If the table is null, the lookup throws, the exception is caught, and the method
                // does nothing.
                providerCategories = (AmazeDataObject)categories[providerName];
            }
            catch(Exception e)
            {
            }
            if(providerCategories != null)
            {
                int len = providerCategories.Length();                 
                for(int i = 0; i < len; i++)                 
                {                     
                    // The first entry with the same name is removed, and the new category is then
                    // inserted at index 0. For example, [A, B, C] with B added becomes [B, A, C].
                    if(category.getString().Equals(providerCategories.get(i).getString()))                       
                    {                         
                        //first remove the category wherever it currently is                           
                        providerCategories.remove(i);                         
                        break;                     
                    }                 
                }                 
                //then add it at the top of the list                 
                providerCategories.insert(category, 0);                    
                // The table entry is reassigned to the same list.
                categories[providerName] = providerCategories;                  
            }   
        }

        /**    
        * Gets the all recent categories stored and a static set of default categories,     
        * which are provider - category specific  
        * @param providerName name of the provider whose categories we look for     
        * @return vector of categories for the specified provider exist     
        */    
        public AmazeDataObject getProviderCategories(string providerName)    
        {              
            AmazeDataObject providerCategories;   
            // Returns null when no table exists or the provider has no entry, since the Hashtable
            // indexer gives null for a missing key.
            if(categories != null)              
            {
                try
                {
                    providerCategories = (AmazeDataObject)categories[providerName];               
            }
                catch(Exception e)
                {
                    providerCategories = null;
                }                    
            }
            else
            {
                return null;
            }
   
            return providerCategories;   
        }

        /**    
        * Resets the category flag in the category list. This means that the category was used   
        * for filtering in the category review screen and should appear as selected.  
        * @param providerName name of the provider to find the category the categories were selected from     
        */    
        public void resetProviderCategorySelection(string providerName)    
        {               
            // Does nothing when the provider has no category list.
            AmazeDataObject providerCategories = getProviderCategories(providerName);   
            if(providerCategories != null)               
            {                                
                // These calls clear the string and object of the list holder itself, not those of
                // the individual category entries.
                providerCategories.setObject( "" );
                providerCategories.setString( "" );   
                categories[providerName] = providerCategories;              
            }   
        }



        public string SponsorshipName
        {
            get
            {
                return sponsorshipName;
            }
            set
            {
                sponsorshipName = value;
            }
        }


        public string SponsorshipVideoURL
        {
            get
            {
                return sponsorshipVideoURL;
            }
            set
            {
                sponsorshipVideoURL = value;
            }
        }


        public string SponsorshipAudioURL
        {
            get
            {
                return sponsorshipAudioURL;
            }
            set
            {
                sponsorshipAudioURL = value;
            }
        }


        public string SponsorshipPhone
        {
            get
            {
                return sponsorshipPhone;
            }
            set
            {
                sponsorshipPhone = value;
            }
        }


        public string SponsorshipBrowseURL
        {
            get
            {
                return sponsorshipBrowseURL;
            }
            set
            {
                sponsorshipBrowseURL = value;
            }
        }


        public string SponsorshipMessage
        {
            get
            {
                return sponsorshipMessage;
            }
            set
            {
                sponsorshipMessage = value;
            }
        }

        public string SponsorshipId
        {
            get
            {
                return sponsorshipId;
            }
            set
            {
                sponsorshipId = value;
            }
        }

        public string SponsorshipLogoURL_portrait
        {
            get
            {
                return sponsorshipLogoURL_portrait;
            }
            set
            {
                sponsorshipLogoURL_portrait = value;
            }
        }

        public string SponsorshipLogoURL_landscape
        {
            get
            {
                return sponsorshipLogoURL_landscape;
            }
            set
            {
                sponsorshipLogoURL_landscape = value;
            }
        }

    	   /**
		 * Get provider by id, that must be speed trap
		 * 
		 * @param providerToSearch
		 *            empty string if can't be found
		 */
		public string getRadiusByProvider( string providerToSearchBy ) {
			// Returns "" when no table exists or the lookup throws, for example on a null key. An
			// id that is not in the table returns null from the indexer.
			string providerToSearch = "";
			try
			{
				if (  providerRadiusHash != null )
					providerToSearch = (String) providerRadiusHash[providerToSearchBy];
			}
			catch(Exception e)
			{}
			return providerToSearch;
		}


    /**
     * Return YPProvider Name  
     *
     * @return YPProvider
     *
     */
    public string getSpeedTrapProviderLogoName()
    {
        // Returns null when there is no provider list or no provider is flagged as speed trap.
        string providerName = null;
    
        if ( ypProviders != null )
        {
            for( int i=0; i<ypProviders.Length; i++ ) {
                if ( ypProviders[i].IsSpeedTrap() )
                {
                    // The name comes from the first provider sharing the speed-trap provider's
                    // logo URL, which may be a different provider with the same URL.
                    return getYPProviderNameByLogoURL( ypProviders[i].getLogoURL() );
                }
            }
        }
        return providerName;
    }

        public bool IsWhitePagesInProvider
        {
            get
            {
                return isWhitePagesInProvider;
            }
        }

        /// <summary>
        /// Sets the derived white-pages flag directly, outside the provider-list scan.
        /// </summary>
        public void setWhitePagesInProvider(bool isWhitePagesInProvider)
        {
            this.isWhitePagesInProvider = isWhitePagesInProvider;
        }

    /// <summary>
    /// Linear search by provider id.
    /// </summary>
    public YPProviderData getYpProviderByProviderId( string providerIdToGet )
    {
        YPProviderData voidProvdata = null;
        // Returns the first provider with an equal id, or null when there is no list or no match.
        if (ypProviders!=null)
        {
            //lets check by provider id
            for (int i = 0,k=ypProviders.Length; i<k;i++)
            {
                if(ypProviders[i].getProviderID().Equals(providerIdToGet))
                {
                    voidProvdata = ypProviders[i];
                    break;
                }
            }
        }
        return voidProvdata;
    }

	} // End UserSetttings
}
