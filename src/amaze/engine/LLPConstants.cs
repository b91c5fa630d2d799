/*
 * Defines the vocabulary of a text protocol whose fields are separated by DLM. It also holds
 * client type codes, error codes, resource names with their numeric ids, and advertisement, report
 * and extension keys. Most protocol tokens already end with the delimiter, so a request is built
 * by concatenating them in the order the server expects. A few static fields are filled from
 * Version when the class is initialized, and static arrays group key constants; some integer
 * constants are positions inside those arrays, so array order is part of the contract. Const
 * members are copied into calling code at compile time, while static fields are read at run time.
 */
using System;

namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Has only static members. The non-const ones (the three strings built from Version and the
    /// name arrays) are public and writable, so a value assigned anywhere is seen by every later
    /// reader, and array elements can be changed in place too. Their initializers run at the latest
    /// on first access to a static field, never on a const read. If a Version call throws, the
    /// error surfaces as a TypeInitializationException on that access.
    /// </summary>
    public class LLPConstants
    {
        /*****************************************************************/
        /*------------------ Protocol related constants -----------------*/
        /*****************************************************************/



        public static string LLP_RESOURCE_SOUND_FILES_NAMES = "SOUND_FILES_NAMES_" + Version.getDeviceId();
        /// <summary>
        /// Ends with DLM, so it can be dropped straight into a request as a complete field.
        /// LLP_RESOURCE_SOUND_FILES_NAMES above is built the same way but without a delimiter: a
        /// device id "D" gives "SOUND_FILES_NAMES_D", so that resource name differs per device.
        /// </summary>
        public static string APPLICATION_ID = Version.getApplicationId() + "#"; 

        /// <summary>
        /// Joins two Version values with an underscore and closes the result with DLM. For an
        /// application version "A" and build "B", the field is "A_B#".
        /// </summary>
        public static string APPLICATION_PASSWORD = Version.getApplicationVersion() +"_" + Version.getBuildVersion() + "#"; 
        public const string MIME_TYPE = "MIME";

        /// <summary>
        /// Plain key text without a trailing delimiter, unlike most protocol tokens in this class.
        /// </summary>
        public const string KEY_Entry_Point = "EntryPoint";


        /// <summary>
        /// Because this is const, every test of it in referencing code is fixed when that code is
        /// compiled. Changing it only takes effect after those callers are rebuilt.
        /// </summary>
        public const bool WITH_REPORT = true;

        /// <summary>
        /// Status values where 1 means success and 0 means failure. Compare against these names
        /// rather than treating zero as success.
        /// </summary>
        public const int	ERROR			 			= 0;
        public const int	NO_ERROR		 			= 1;

        /// <summary>
        /// These share their numbers with NO_ERROR and ERROR, so the compiler cannot catch one
        /// being passed where the other is meant.
        /// </summary>
        public const int	HAS_DATA					= 1;
        public const int	NO_DATA						= 0;

        /// <summary>
        /// Kept as a string with no trailing delimiter, so a caller adding it to a request must
        /// append DLM itself.
        /// </summary>
        public const string WEATHER_SEARCH_REGION_RADIUS_IN_METERS = "1000";

        public const string NO_RESOURCE = "No resource";
        
        /// <summary>
        /// Numbered 1 to 3, while the wire tokens OP_SUBSESSION_* run from "0#" to "2#". An int
        /// from here therefore cannot become a wire token just by formatting it.
        /// </summary>
        public const int MINI_SESSION_OPENED = 1;
        public const int MINI_SESSION_PROGRESS = 2;
        public const int MINI_SESSION_CLOSED = 3;

        /// <summary>
        /// Sentinel ids stored as strings, so checks against them need string equality rather than
        /// a numeric comparison.
        /// </summary>
        public const string MISSING_POI_ID = "-1";

        public const string ALL_COUNTRY_INDEX = "-1";
        public const string ALL_COUNTRY = "";


        /// <summary>
        /// Same four texts as KEY_HasBusinessHours, KEY_MembersOnly, KEY_Open24_7 and
        /// KEY_National_Importance, written as separate literals. Renaming a key means editing both
        /// places.
        /// </summary>
        public static string[] BOOLEAN_EXTENSIONS_NAMES = { "HasBusinessHours", "MembersOnly", "Open24/7", "National-Importance" };

        /// <summary>
        /// Three spellings counted as true. How case or surrounding spaces are treated depends on
        /// the comparison the caller uses, not on this list.
        /// </summary>
        public static string[] BOOLEAN_OK = { "true", "y", "1" };
        

        /// <summary>
        /// Holds the same texts as KEY_RECOMMENDATION, KEY_Phone, KEY_CouponContent, KEY_Dcoupon
        /// and KEY_CouponHeader. "Recommendation" sits at position 0, which is the value of
        /// RECOMMENDATION_KEY_INDEX, so it has to stay first.
        /// </summary>
        public static string[] NON_DISPLAYABLE_EXTENSIONS_NAMES = { "Recommendation", "Phone", "CouponContent",
                                                              "Dcoupon", "CouponHeader" };

        /// <summary>
        /// Eight entries. The first seven match the first seven of
        /// ALL_ADV_SPONSOR_EXTENSIONS_NAMES, and the last is the literal equal to ADV_NUM_BRANCHES.
        /// The names used here are consts, so referencing them before their declaration is fine. If
        /// any became a non-const static field, it would be read before its own initializer ran and
        /// contribute null.
        /// </summary>
        public static string[] BASIC_ADV_EXTENSIONS_NAMES = { ADV_FILE_TYPE, ADV_TEXT, ADV_DESCRIPTION, ADV_MIN_DISPLAY_DURATION, ADV_MAX_DISPLAY_TIMES, ADV_PRIOR_TIMEOUT_IN_SECS_IN_TBT, ADV_TIME_TO_LIVE, "Num_Branches" };

        /// <summary>
        /// Twenty-two entries in fixed order: 0 to 6 are the basic ad keys, 7 to 12 the phone,
        /// audio, video and browse keys, 13 the branch count, and 14 to 21 the sponsor keys. The
        /// *_INDEX_IN_ADV_EXTENSIONS_NAMES constants point at positions 4 and 16 to 21; positions
        /// 16 to 21 exist only in this array. Inserting or reordering entries shifts every one of
        /// those indexes.
        /// </summary>
        public static string[] ALL_ADV_SPONSOR_EXTENSIONS_NAMES = { ADV_FILE_TYPE, ADV_TEXT, ADV_DESCRIPTION, ADV_MIN_DISPLAY_DURATION, ADV_MAX_DISPLAY_TIMES, ADV_PRIOR_TIMEOUT_IN_SECS_IN_TBT, ADV_TIME_TO_LIVE, ADV_PHONE, ADV_AUDIO_URL, ADV_AUDIO_TYPE, ADV_VIDEO_URL, ADV_VIDEO_TYPE, ADV_BROWSE_URL, "Num_Branches",
                                                            SPONSOR_IMAGE_URL_PORTRAIT, SPONSOR_IMAGE_URL_LANDSCAPE, SPONSOR_MESSAGE, SPONSOR_PHONE, SPONSOR_URL, SPONSOR_NAME, SPONSOR_VIDEO_URL, SPONSOR_AUDIO_URL };

        /// <summary>
        /// Twelve per-item counters and flags. The REPORT_NUM_* count keys and the REPORT_AD_ID,
        /// REPORT_YP_ID and REPORT_SPONSORSHIP_ID id keys are not part of it.
        /// </summary>
        public static string[] REPORT_NAMES = { REPORT_MORE_INFO_DONE, REPORT_ADVERTISE_ACTUAL_EXPOSE_TIMES, REPORT_ADVERTISE_ACTUAL_EXPOSE_DURATION,
                                                  REPORT_CALL_COUNT, REPORT_MAP_DONE, REPORT_NAVIGATE_DONE, REPORT_ADD_FAVORITE_DONE,
                                                  REPORT_SPONSORSHIP_ACTUAL_EXPOSE_TIMES, REPORT_SPONSORSHIP_CALL_COUNT,
                                                  REPORT_SPONSORSHIP_URL_CLICKTHROUGH_TIMES,
                                                  REPORT_SPONSORSHIP_AUDIO_COUNT, REPORT_SPONSORSHIP_VIDEO_COUNT
                                                  };

 
        /// <summary>
        /// Field delimiter. Nearly every string token below ends with it, so each concatenation
        /// adds one complete field; for example, LLP_MAIN_REQUEST followed by LLP_VERSION gives
        /// "RQMR#3.35#".
        /// </summary>
        public const string DLM = "#";
        /// <summary>
        /// Contains no DLM character, so it can separate whole requests without being mistaken for
        /// a field boundary.
        /// </summary>
        public const string REQUEST_SEPERATOR = "$$"; //CR22930
        //provision
        public const string LLP_MAIN_REQUEST = "RQMR#";
        /// <summary>
        /// Two forms of one version. This one closes with DLM for writing into a request;
        /// LLP_VERSION_3_35 has no delimiter and suits comparison with a field already split on
        /// DLM.
        /// </summary>
        public const string LLP_VERSION = "3.35#"; //CR22930
        public const string LLP_VERSION_3_35 = "3.35"; //CR22930
                                                       //provision
        public const string MAIN_REQUEST_VERSION = "3.4#";
        /// <summary>
        /// Holds only the delimiter, so it writes an empty field in that slot. NETWORK_UNIQ_ID,
        /// APPL_ID, USER_ID and NO_PARENT_ID do the same.
        /// </summary>
        public const string IMSI = "#";
        public const string NETWORK_UNIQ_ID = "#";
        /// <summary>
        /// Many differently named tokens in this class share "0#" or "1#". Their meaning comes only
        /// from where they are placed in the request, so a wrong name with the same value behaves
        /// identically at run time and is not caught by the compiler.
        /// </summary>
        public const string APPLICATION_DATA_SECTION_SESSION_ID = "1#";
        public const string NO_SESSION = "0#";
        public const string HAS_SESSION = "1#";
        public const string APPL_ID = "#";
        public const string USER_ID = "#";
        public const string SESSION_REQUEST = "RQSE#";
        public const string APPLICATION_REQUEST_SET = "RQAP#";
        public const string APPLICATION_REQUEST_SIZE = "1#";
        public const string APPLICATION_REQUEST_ID = "2#";
        /// <summary>
        /// Sub-session operations run from "0#" to "2#", while main-session operations start at
        /// "1#". So "1#" means in progress for a sub-session but open for a main session.
        /// </summary>
        public const string OP_SUBSESSION_OPEN = "0#";       
        public const string OP_SUBSESSION_INPROGRESS = "1#"; 
        public const string OP_SUBSESSION_CLOSE = "2#";        
        public const string OP_MAINSESSION_OPEN  = "1#";
        public const string OP_MAINSESSION_CLOSE  = "2#";

        //route
        public const string ROUTE_REQUEST_DOUBLE = "RQRO#2#";
        /// <summary>
        /// Route, info and geocode headers already contain the request code and the token after it.
        /// Callers append only the fields that follow; adding another "1#" or "2#" would shift
        /// every later field by one.
        /// </summary>
        public const string ROUTE_REQUEST_SINGLE = "RQRO#1#";
        public const string INFO_REQUEST_DOUBLE = "RQII#2#";
        public const string INFO_REQUEST_SINGLE = "RQII#1#";
        //report
        public const string REPORT_REQUEST ="RQRP#";       

        //resource
        public const string RESOURCE_REQUEST = "RQRS#1#";

        //AddressPoint
        public const string ADDRESS_POINT_SOURCE_ADDRESS = "2#";
        /// <summary>
        /// Point-source tokens: "1#" for coordinates and "2#" for an address. They must match the
        /// shape of the point data written after them.
        /// </summary>
        public const string COORDINATE_POINT_SOURCE = "1#";

        // Common
        public const string CIRCLE_REGION = "1#";
        /// <summary>
        /// Share the "n#" numbering with CIRCLE_REGION. These are wire tokens, separate from the
        /// TYPE_WHITE_PAGES and TYPE_REVERSE_WHITE_PAGES client codes, which are ints 10 and 11.
        /// </summary>
        public const string WHITE_PAGES = "3#";
        public const string REVERSE_WHITE_PAGES = "4#";

        /// <summary>
        /// An int rather than a wire token, so it has to be formatted and followed by DLM before it
        /// can go into a request.
        /// </summary>
        public const int GEO_PROVIDER_ID = 0;

        //CR 21104
        public const string FINE_QUALITY  = "FINE#";
        public const string HD_QUALITY    = "FINE#";

        /// <summary>
        /// Map drawing switches. DRAW_ON_MAP is "1#" and the other three are "0#", so only the name
        /// records which slot each one is meant for.
        /// </summary>
        public const string   DRAW_ON_MAP              = "1#";
        public const string   WITHOUT_DRAW_ON_MAP      = "0#";
        public const string   DRAW_CENTER              = "0#";
        public const string   DRAW_METER               = "0#";
        /// <summary>
        /// Byte values, not tokens. Like JPEG_QUALITY below, they carry no delimiter and need
        /// formatting plus DLM before being written into a request.
        /// </summary>
        public const byte     FILE_FORMAT_JPG          = 0;
        public const byte     FILE_FORMAT_PNG          = 1;
        public const byte     BIT_PER_PIXEL_8          = 8;
        public const byte     BIT_PER_PIXEL_24         = 24;
        public const string   JPEG_QUALITY             = "75";

        //search
        public const string ALPHANUMERIC_SORT = "0#";
        /// <summary>
        /// Sort order token: "0#" for alphanumeric, "1#" for distance.
        /// </summary>
        public const string DISTANCE_SORT = "1#";
        public const string HAS_REGION_SOURCE = "1#";
        public const string HAS_NO_REGION_SOURCE = "0#";
        public const string HAS_SINGLE_SEARCH_CRITERIA = "1#";
        public const string NO_TIMESLOTS = "0#";
        public const string SEARCH_CRITERIA_AMOUNT = "1#";
        public const string SEARCH_LIST_ID = "1#";
        public const string TYPE_LIST_ID = "0#";
        public const string NO_ICONS = "0#";
        public const string NO_INFO_CATEGORY = "0#";
        public const string HAS_INFO_CATEGORY = "1#";
        /// <summary>
        /// Its value "2#" is different from the "0#"/"1#" flags around it.
        /// </summary>
        public const string REQUEST_TYPE_EXTENDED = "2#";

        //common
        public const string NO_AZIMUTH = "-1#";

        //route
        public const string FASTEST = "1#";
        /// <summary>
        /// FASTEST/SHORTEST use "1#"/"0#", while ROUTE_BY_SHORTEST_TIME/ROUTE_BY_SHORTEST_DISTANCE
        /// use "1#"/"2#". The two sets are not interchangeable: SHORTEST and
        /// ROUTE_BY_SHORTEST_DISTANCE differ on the wire.
        /// </summary>
        public const string SHORTEST = "0#";
        public const string FORMATTED_INSTRUCTIONS = "1#";
        public const string UNFORMATTED_INSTRUCTIONS = "0#";
        /// <summary>
        /// Output selectors "2#" and "3#". No names for "0#" or "1#" are defined in this class.
        /// </summary>
        public const string ROUTE_OUT_BOTH = "2#";
        public const string ROUTE_OUT_DIRCOORDS = "3#";
        public const string ROUTE_BY_SHORTEST_TIME = "1#";
        public const string ROUTE_BY_SHORTEST_DISTANCE = "2#";
        public const string ROUTE_TRAVELING_METHOD_PRIVATE_CAR = "0#";
        public const string ROUTE_TRAVELING_METHOD_PEDESTRIANS = "1#";
        public const string HAS_OBJECT = "1#";
        public const string NO_OBJECT = "0#";
        /// <summary>
        /// HAS_ORIGIN and HAS_DESTINATION are both "1#", and this class has no matching "0#" names
        /// for them.
        /// </summary>
        public const string HAS_ORIGIN = "1#";
        public const string HAS_DESTINATION = "1#";
        public const string HAS_REQUIRED_DIRECTIONS = "1#";
        public const string START_FROM_DIRECTIONS_LEVEL_1 = "1#";
        public const string NO_PARENT_ID = "#";
        /// <summary>
        /// Sub-level depth for directions, running from "1#" (none) through "2#" (first level) to
        /// "3#" (all).
        /// </summary>
        public const string INCLUDE_NO_SUBLEVELS_DIRECTIONS = "1#";
        public const string INCLUDE_FIRST_SUBLEVELS_DIRECTIONS = "2#";
        public const string INCLUDE_ALL_SUBLEVELS_DIRECTIONS = "3#";
        /// <summary>
        /// Paired presence flags where "1#" means present and "0#" absent, the same convention as
        /// HAS_OBJECT/NO_OBJECT.
        /// </summary>
        public const string HAS_REQUIRED_COORDINATES = "1#";
        public const string  NO_REQUIRED_COORDINATES = "0#";
        public const string NO_REQUIRED_DIRECTIONS = "0#";
        public const string NO_COORDINATE_INDEXES = "0#";
        public const string HAS_COORDINATE_INDEXES = "1#";
        public const string HAS_MAP_COVERAGE = "1#";

        /// <summary>
        /// Same two-token header layout as the route and info headers above.
        /// </summary>
        public const string GEOCODE_REQUEST_DOUBLE = "RQGO#2#";
        public const string GEOCODE_REQUEST_SINGLE = "RQGO#1#";
        public const string ADDRESS_TO_COORDINATE_REQUEST_TYPE = "0#";


        // Special characters
        public const string LLP_NUMBER_SIGN = "&dz;";

        //Toll
        public const string ROUTE_TOLL_FREE = "0#";
        /// <summary>
        /// "0#" is toll-free and "1#" is not.
        /// </summary>
        public const string ROUTE_TOLL_NOT_FREE = "1#";


        /// <summary>
        /// No delimiter here, unlike the other protocol tokens; a caller must append DLM itself.
        /// </summary>
        public const string NORTH = "0";
        public const string SOUTH = "1";



        /*****************************************************************/
        /*------------------ Client related constants. ------------------*/
        /*****************************************************************/
        public const int  TYPE_GEO = -1;
        /// <summary>
        /// Client-side type codes. TYPE_GEO is -1, and the values 0, 1 and 5 are not assigned, so a
        /// switch over these names never meets them from this class.
        /// </summary>
        public const int  TYPE_POI_AROUND_ADDRESS  =2;
        public const int  TYPE_POI_WITHIN_CITY     =3;
        public const int  TYPE_POI_AROUND_FAVORITES=4;
        public const int  TYPE_WEATHER_MOS_AROUND = 6;
        public const int  TYPE_WEATHER_SYNOP_AROUND = 7;
        public const int  TYPE_SPONSORSHIP = 8;
        public const int  TYPE_ADVERTISEMENT =9;    
        public const int  TYPE_WHITE_PAGES = 10;
        public const int  TYPE_REVERSE_WHITE_PAGES = 11;
        /// <summary>
        /// Weather field keys, written without delimiters and matched as exact strings.
        /// </summary>
        public const string WEATHER_ICON_ID="Icon";
        /// <summary>
        /// Search kind names for the two weather searches, TYPE_WEATHER_MOS_AROUND and
        /// TYPE_WEATHER_SYNOP_AROUND.
        /// </summary>
        public const string MOS_SEARCH = "MOS";
        public const string SYNOP_SEARCH = "SYNOP";
        public const string WIND_SPEED = "WindSpeedInKpH";
        public const string WIND_DIRECTION = "WindDirection";
        public const string TEMPERATURE = "TemperatureInCelsius";
        public const string TIMESTAMP = "TimeStamp";        
        public const string TEMPERATURE_DAY = "DayTemperatureInCelsius";
        public const string TEMPERATURE_NIGHT = "NightTemperatureInCelsius";
        public const string WEATHER_DAY_ID ="DayId";

 
        /*****************************************************************/
        //            Error handling constants
        /*****************************************************************/

        public const int NO_MAJOR_ERROR               = -1;
        /// <summary>
        /// -1 marks "no error" for both levels, so 0 is not the neutral value here.
        /// </summary>
        public const int NO_MINOR_ERROR               = -1;

                                                               
        /// <summary>
        /// Major error codes. ERR_MAJOR_PROTOCOL is 10 and the rest run from 100 to 117 with gaps,
        /// so a numeric range check would accept unlisted codes.
        /// </summary>
        public const int ERR_MAJOR_PROTOCOL           = 10;
        public const int ERR_MAJOR_IIM                = 100;
        public const int ERR_MAJOR_APPLICATIONSERVER  = 101;
        public const int ERR_MAJOR_PERSONALIZATION    = 102;
        public const int ERR_MAJOR_AUTHENTICATION     = 103;
        public const int ERR_MAJOR_LOCATION           = 106;       
        public const int ERR_MAJOR_PROVISION          = 107;       
        public const int ERR_MAJOR_INFORMATION        = 109;       
        public const int ERR_MAJOR_MAPS               = 111;       
        public const int ERR_MAJOR_GEOCODE            = 112;      
        public const int ERR_MAJOR_ROUTE              = 113;      
        public const int ERR_MAJOR_MESSAGE            = 114;     
        public const int ERR_MAJOR_BILLING            = 115;     
        public const int ERR_MAJOR_SESSION            = 116;   
        public const int ERR_MAJOR_RESOURCE           = 117;
        /// <summary>
        /// Minor codes are small numbers in their own space, separate from the major codes, and
        /// NO_MINOR_ERROR (-1) marks that none is present.
        /// </summary>
        public const int ERR_MINOR_SESSION_INVALID_LANGUAGE       =6;  
        public const int ERR_MINOR_SESSION_NOT_AUTHENTICATED      =11;
        /// <summary>
        /// Monitor-side majors use 201 to 203, above the protocol majors.
        /// </summary>
        public const int MONITOR_ERR_MAJOR_KERNEL     = 201;
        public const int MONITOR_ERR_MAJOR_PROVIDERS  = 202;
        public const int MONITOR_ERR_MAJOR_APPLICATION= 203;

        /*****************************************************************/
        //            Resource requests constants
        /*****************************************************************/

        public const string LLP_RESOURCE_ABOUT                             = "ABOUT";
        /// <summary>
        /// Resource name texts, sent as written, so their case and punctuation are significant.
        /// </summary>
        public const string LLP_RESOURCE_TERMS                             = "TERMS_OF_USE";
        public const string LLP_RESOURCE_COUNTRIES                         = "COUNTRIES";
        public const string LLP_RESOURCE_HELP_VECTOR_MAP                   = "VECTOR_MAP";
        public const string LLP_RESOURCE_HELP_AERIAL_MAP                   = "AERIAL_MAP";
        public const string LLP_RESOURCE_HELP_ZOOM                         = "MAP_SCALE";
        public const string LLP_RESOURCE_SUPPORTED_LANGUAGES               = "SUPPORTED_LANGUAGES";
        public const string LLP_RESOURCE_RESULTS_HELP                      = "RESULTS_IN_CITY_HELP";
        /// <summary>
        /// Ends with an underscore because it is a prefix that needs a suffix, as
        /// LLP_RESOURCE_PREMIUM does; for example, "GET_VERSION_" plus "X" gives "GET_VERSION_X".
        /// </summary>
        public const string LLP_RESOURCE_VERSION_COMMAND                   = "GET_VERSION_";
        public const string LLP_RESOURCE_GET_SYSTEM_MESSAGE                = "GET_SYSTEM_MESSAGE";
        public const string LLP_RESOURCE_DOWNLOAD_URL                      = "URL_For_Download";
        public const string LLP_RESOURCE_URL_FOR_NEW_USER_CREATION         = "URL_FOR_NEW_USER_CREATION";
        public const string LLP_RESOURCE_DICTIONARY_VERSION                = "DICTIONARY_VERSION";
        public const string LLP_RESOURCE_CITY_LIST                         = "GET_CITY_LIST";
        public const string LLP_RESOURCE_VECTOR_MAP_PROVIDER               = "VECTOR_MAP_PROVIDER";
        public const string LLP_RESOURCE_AERIAL_MAP_PROVIDER               = "AERIAL_MAP_PROVIDER";
        public const string LLP_RESOURCE_DICTIONARY                        = "DICTIONARY";
        public const string LLP_RESOURCE_SEARCH_ALL_HELP                   = "SEARCH_ALL_HELP";
        public const string LLP_RESOURCE_ROUTE_ALL_HELP                    = "ROUTE_ALL_HELP";
        public const string LLP_RESOURCE_MAP_ALL_HELP                      = "MAP_ALL_HELP";
        public const string LLP_RESOURCE_TOOLS_ALL_HELP                    = "TOOLS_ALL_HELP";
        public const string LLP_RESOURCE_POI_SEARCH_ALL_HELP               = "POI_SEARCH_ALL_HELP";
        public const string LLP_RESOURCE_RESULTS_ADDRESS_HELP              = "RESULTS_ADDRESS_HELP";
        public const string LLP_RESOURCE_RESULTS_IN_CITY_HELP              = "RESULTS_IN_CITY_HELP";
        public const string LLP_RESOURCE_RESULTS_AROUND_FAVORITE_HELP      = "RESULTS_AROUND_FAVORITE_HELP";
        public const string LLP_RESOURCE_RESULTS_GOLDEN_PAGES_HELP         = "RESULTS_GOLDEN_PAGES_HELP";  
        public const string LLP_RESOURCE_RESULTS_ROUTE_INSTRUCTIONS_HELP   = "RESULTS_ROUTE_INSTRUCTIONS_HELP";
        public const string LLP_RESOURCE_RESULTS_FAVORITES_HELP            = "RESULTS_FAVORITES_HELP";
        public const string LLP_RESOURCE_SEARCH_ADDRESS_HELP               = "SEARCH_ADDRESS_HELP";
        public const string LLP_RESOURCE_SEARCH_IN_CITY_HELP               = "SEARCH_IN_CITY_HELP";
        public const string LLP_RESOURCE_SEARCH_AROUND_FAVORITE_HELP       = "SEARCH_AROUND_FAVORITE_HELP";
        public const string LLP_RESOURCE_SEARCH_GOLDEN_PAGES_HELP          = "SEARCH_GOLDEN_PAGES_HELP";
        public const string LLP_RESOURCE_SEARCH_NEW_ROUTE_HELP             = "ROUTE_NEW_HELP";
        public const string LLP_RESOURCE_ROUTE_SETTINGS_HELP               = "ROUTE_SETTINGS_HELP";
        public const string LLP_RESOURCE_CHANGE_COUNTRY_HELP               = "COUNTRY_CHANGE_HELP";
        public const string LLP_RESOURCE_CHANGE_LANGUAGE_HELP              = "LANGUAGE_CHANGE_HELP";

        public const string LLP_RESOURCE_DEFAULT_COORD                     = "DEFAULTCOORD";
        public const string LLP_RESOURCE_PROVIDER_CLASSIFICATION_LIST      = "PROVIDER_CLASSIFICATION_LIST";
        public const string LLP_RESOURCE_AREA_LIST                         = "GET_AREA_LIST";
        public const string LLP_RESOURCE_HELP_HYBRID_MAP                   = "HYBRID_MAP";
        public const string LLP_RESOURCE_HELP_RASTER_MAP                   = "RASTER_MAP";
        public const string LLP_RESOURCE_TBT_NAVIGATION_HELP               = "TBT_NAVIGATION_HELP";
        public const string LLP_RESOURCE_REGIONAL_SETTINGS_HELP            = "REGIONAL_SETTINGS_HELP";
        public const string LLP_RESOURCE_MAP_REGIONAL_SETTINGS_HELP        = "MAP_REGIONAL_SETTINGS_HELP";
        public const string LLP_RESOURCE_SMS_SETTINGS_HELP                 = "SMS_SETTINGS_HELP";          
        public const string LLP_RESOURCE_SOUNDS_URL                        = "sound_url";   
        public const string LLP_RESOURCE_BRANDID                           = "BrandID"; 
        public const string LLP_RESOURCE_SUPPORTED_SOUND_LANGUAGES         = "SUPPORTED_SOUNDS";
        public const string LLP_RESOURCE_LANGUAGES_VERSION                 = "LANGUAGES_VERSION";
        public const string LLP_RESOURCE_SUPPORTED_SOUND_VERSION           = "SUPPORTED_SOUNDS_VERSION";
        public const string LLP_RESOURCE_SOUND_FILE_VERSION                = "SOUND_VERSION";
        public const string LLP_RESOURCE_WEATHER_HELP                      = "WEATHER_HELP";
        public const string LLP_RESOURCE_WEATHER_RESULTS_HELP              = "RESULTS_WEATHER_HELP";
        public const string LLP_RESOURCE_BLUETOOTH_SCAN_HELP               = "BLUETOOTH_SCAN_HELP";
        public const string LLP_RESOURCE_LOGIN				               = "LOGIN";
        public const string LLP_RESOURCE_GENERAL_SETTINGS_HELP             = "GENERAL_SETTINGS_HELP";
        public const string LLP_RESOURCE_GPS_STATS_HELP                    = "GPS_STATS_HELP";
        public const string LLP_RESOURCE_CONSTELLATION_HELP                = "CONSTELLATION_HELP";
        public const string LLP_RESOURCE_SATELLITE_SIGNALS_HELP            = "SATELLITE_SIGNALS_HELP";
        public const string LLP_REGISTRATION_RULES_HELP                    = "REGISTRATION_RULES";
        public const string LLP_RESOURCE_BRANDID_VERSION                   = "BrandID_VERSION"; 
        public const string LLP_RESOURCE_BRANDID_DATA                      = "BrandID_DATA"; 
        public const string LLP_RESOURCE_PROVISION_DATA                    = "PROVISION_DATA";
        public const string LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS         = "DEFAULT_REGIONAL_SETTINGS";
        public const string LLP_RESOURCE_EXONYMS						   = "EXONYMS";
        public const string LLP_RESOURCE_PROVIDERS_RADIUS				   = "PROVIDERS_RADIUS";
        public const string LLP_RESOURCE_REGION_SERVER_URL				   = "REGION_SERVER_URL";
        public const string LLP_RESOURCE_ADVERTISEMENT_HELP                = "ADVERTISEMENT_HELP";
        public const string LLP_RESOURCE_RADAR_SCREEN_HELP                 = "RADAR_SCREEN_HELP";
        public const string LLP_RESOURCE_PREMIUM					       = "PREMIUM_SERVICES_";
        public const string LLP_RESOURCE_PREMIUM_HELP					   = "PREMIUM_SERVICES_HELP";
        public const string LLP_RESOURCE_COORDINATE_SCREEN_HELP            = "COORDINATE_SCREEN_HELP";
        public const string LLP_RESOURCE_SEARCH_WHITE_PAGES_HELP           = "SEARCH_WHITE_PAGES_HELP";
        public const string LLP_RESOURCE_SEARCH_REVERSE_WHITE_PAGES_HELP   = "SEARCH_REVERSE_WHITE_PAGES_HELP";
        public const string LLP_RESOURCE_RESULTS_WHITE_PAGES_HELP          = "RESULTS_WHITE_PAGES_HELP";

        /// <summary>
        /// Numeric ids that pair with the names above by shared prefix. Not every name has an _ID
        /// counterpart (LLP_RESOURCE_CITY_LIST has none), and the numbering has gaps.
        /// </summary>
        public const int LLP_RESOURCE_ABOUT_ID                             = 1;
        public const int LLP_RESOURCE_TERMS_ID                             = 2;
        public const int LLP_RESOURCE_COUNTRIES_ID                         = 3;
        public const int LLP_RESOURCE_HELP_AERIAL_MAP_ID                   = 4;
        public const int LLP_RESOURCE_AERIAL_MAP_PROVIDER_ID               = 5;
        public const int LLP_RESOURCE_HELP_VECTOR_MAP_ID                   = 6;
        public const int LLP_RESOURCE_HELP_ZOOM_ID                         = 7;
        public const int LLP_RESOURCE_SUPPORTED_LANGUAGES_ID               = 8;
        public const int LLP_RESOURCE_VERSION_COMMAND_ID                   = 9;
        public const int LLP_RESOURCE_GET_SYSTEM_MESSAGE_ID                = 10;
        public const int LLP_RESOURCE_DICTIONARY_ID                        = 11;
        public const int LLP_RESOURCE_SEARCH_ALL_HELP_ID                   = 12;
        public const int LLP_RESOURCE_ROUTE_ALL_HELP_ID                    = 13;
        public const int LLP_RESOURCE_MAP_ALL_HELP_ID                      = 14;
        public const int LLP_RESOURCE_TOOLS_ALL_HELP_ID                    = 15;
        public const int LLP_RESOURCE_POI_SEARCH_ALL_HELP_ID               = 16;
        public const int LLP_RESOURCE_RESULTS_HELP_ID                      = 17;
        public const int LLP_RESOURCE_SEARCH_ADDRESS_HELP_ID               = 18;
        public const int LLP_RESOURCE_SEARCH_IN_CITY_HELP_ID               = 19;
        public const int LLP_RESOURCE_SEARCH_AROUND_FAVORITE_HELP_ID       = 20;
        public const int LLP_RESOURCE_SEARCH_GOLDEN_PAGES_HELP_ID          = 21;
        public const int LLP_RESOURCE_SEARCH_NEW_ROUTE_HELP_ID             = 22;
        public const int LLP_RESOURCE_ROUTE_SETTINGS_HELP_ID               = 23;
        public const int LLP_RESOURCE_CHANGE_COUNTRY_HELP_ID               = 24;
        public const int LLP_RESOURCE_CHANGE_LANGUAGE_HELP_ID              = 25;
        public const int LLP_RESOURCE_RESULTS_ADDRESS_HELP_ID              = 26;
        public const int LLP_RESOURCE_RESULTS_IN_CITY_HELP_ID              = 27;
        public const int LLP_RESOURCE_RESULTS_AROUND_FAVORITE_HELP_ID      = 28;
        public const int LLP_RESOURCE_RESULTS_GOLDEN_PAGES_HELP_ID         = 29;  
        public const int LLP_RESOURCE_RESULTS_ROUTE_INSTRUCTIONS_HELP_ID   = 30;
	    public const int LLP_RESOURCE_RESULTS_FAVORITES_HELP_ID            = 31;
	    public const int LLP_RESOURCE_VECTOR_MAP_PROVIDER_ID               = 32;
	    public const int LLP_RESOURCE_DICTIONARY_VERSION_ID                = 33;
	    public const int LLP_RESOURCE_DEFAULT_COORD_ID                     = 34;
	    public const int LLP_RESOURCE_PROVIDER_CLASSIFICATION_LIST_ID      = 35;
	    public const int LLP_RESOURCE_AREA_LIST_ID                         = 36;
	    public const int LLP_RESOURCE_SOUNDS_URL_ID                        = 37;
        public const int LLP_RESOURCE_BRANDID_DATA_ID                      = 38;
        public const int LLP_RESOURCE_SUPPORTED_SOUND_LANGUAGES_ID         = 39;
        public const int LLP_RESOURCE_LANGUAGES_VERSION_ID                 = 40;
        public const int LLP_RESOURCE_SUPPORTED_SOUND_VERSION_ID           = 41;
		/// <summary>
		/// Jumps from 41 to 43, so 42 is unassigned in this class.
		/// </summary>
		public const int LLP_RESOURCE_WEATHER_HELP_ID                      = 43;
		public const int LLP_RESOURCE_WEATHER_RESULTS_HELP_ID              = 44;
		public const int LLP_RESOURCE_HELP_HYBRID_MAP_ID                   = 45;
        public const int LLP_RESOURCE_HELP_RASTER_MAP_ID                   = 46;             
        public const int LLP_RESOURCE_TBT_NAVIGATION_HELP_ID               = 47;             
        public const int LLP_RESOURCE_REGIONAL_SETTINGS_HELP_ID            = 48;              
        public const int LLP_RESOURCE_MAP_REGIONAL_SETTINGS_HELP_ID        = 49;              
        public const int LLP_RESOURCE_SMS_SETTINGS_HELP_ID                 = 50; 
		public const int LLP_RESOURCE_BLUETOOTH_SCAN_HELP_ID               = 51;     
        public const int LLP_RESOURCE_LOGIN_ID                             = 52;
		public const int LLP_RESOURCE_GENERAL_SETTINGS_HELP_ID             = 53;
		public const int LLP_RESOURCE_GPS_STATS_HELP_ID                    = 54;
		public const int LLP_RESOURCE_CONSTELLATION_HELP_ID                = 55;
		public const int LLP_RESOURCE_SATELLITE_SIGNALS_HELP_ID            = 56;
		public const int LLP_REGISTRATION_RULES_HELP_ID                    = 57;
		public const int LLP_RESOURCE_SOUND_FILE_VERSION_ID                = 58;
        /// <summary>
        /// 59 is skipped here, and 62 is skipped before LLP_RESOURCE_BRANDID_VERSION_ID.
        /// </summary>
        public const int LLP_RESOURCE_DOWNLOAD_URL_ID                      = 60;
        public const int LLP_RESOURCE_URL_FOR_NEW_USER_CREATION_ID         = 61;
		public const int LLP_RESOURCE_BRANDID_VERSION_ID                   = 63;
		public const int LLP_RESOURCE_PROVISION_DATA_ID                    = 64;
        public const int LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS_ID         = 65;      
		public const int LLP_RESOURCE_EXONYMS_ID			               = 66;
		public const int LLP_RESOURCE_PROVIDERS_RADIUS_ID			       = 67;
		public const int LLP_RESOURCE_REGION_SERVER_URL_ID			       = 68;
        public const int LLP_RESOURCE_ADVERTISEMENT_HELP_ID                = 69;     
        public const int LLP_RESOURCE_RADAR_SCREEN_HELP_ID                 = 70;
		public const int LLP_RESOURCE_PREMIUM_HELP_ID					   = 71;     
        public const int LLP_RESOURCE_COORDINATE_SCREEN_HELP_ID            = 72;     
        /// <summary>
        /// 73 and 74 are unassigned between LLP_RESOURCE_COORDINATE_SCREEN_HELP_ID and this id.
        /// </summary>
        public const int LLP_RESOURCE_SEARCH_WHITE_PAGES_HELP_ID           = 75;      
        public const int LLP_RESOURCE_SEARCH_REVERSE_WHITE_PAGES_HELP_ID   = 76;      
        public const int LLP_RESOURCE_RESULTS_WHITE_PAGES_HELP_ID          = 77;     
		public const int LLP_RESOURCE_PREMIUM_ID						   = 78;
		/// <summary>
		/// Pairs with the static LLP_RESOURCE_SOUND_FILES_NAMES. Its text varies by device, but
		/// this id stays fixed.
		/// </summary>
		public const int LLP_RESOURCE_SOUND_FILES_NAMES_ID				   = 79;

		/*****************************************************************/
        //            Route driving instructions Version constants
        /*****************************************************************/

        public const int LLP_ROUTE_DRIVING_INSTRUCTIONS_VERSION  = 3;


        /*****************************************************************/
        //            Advertisement constants
        /***************************************************************/
        public const string  ADV_APP_ID = "AppId=";
        /// <summary>
        /// Query fragments in key=value form joined with semicolons. ADV_APP_ID has no leading ';',
        /// so it goes first: "AppId=" + "1" + ";ClientName=" + "c" gives "AppId=1;ClientName=c".
        /// </summary>
        public const string  CLIENT_NAME                 = ";ClientName=";
        public const string  GUID                        = ";Guid=";
        public const string  ADV_BRAND_ID                = ";BrandId=";
        public const string  ADV_FUNCTIONALITY           = ";Functionality=";
        public const string  LANGUAGE			         = ";Language=";
        public const string  STATE                       = ";State=";
        public const string  ADV_PHONE_TYPE              = ";PhoneType=";
        /// <summary>
        /// Both of these set Mode, so a query should carry at most one of them.
        /// </summary>
        public const string  SPONSORSHIP_ONLY            = ";Mode=Sponsorship";
        public const string  ADS_ONLY                    = ";Mode=Ads";

        /// <summary>
        /// Sponsor keys. All of them except SPONSOR_LABEL are the last eight entries of
        /// ALL_ADV_SPONSOR_EXTENSIONS_NAMES, in the order used there.
        /// </summary>
        public const string  SPONSOR_IMAGE_URL_PORTRAIT  = "Sponsor_Image_URL";
        public const string  SPONSOR_IMAGE_URL_LANDSCAPE = "Sponsor_Landscape_Image_URL";       
        public const string  SPONSOR_MESSAGE             = "Sponsor_Message";
        public const string  SPONSOR_PHONE               = "Sponsor_Phone_Number";
        public const string  SPONSOR_NAME                = "Sponsor_Name";
        public const string  SPONSOR_LABEL               = "Sponsorship";
        public const string  SPONSOR_URL                 = "Sponsor_Clickthrough_URL";  
        public const string  SPONSOR_VIDEO_URL           = "Sponsor_Video_URL";  
        public const string  SPONSOR_AUDIO_URL           = "Sponsor_Sound_URL";  


        /// <summary>
        /// Ad extension keys matched as exact strings; the first seven make up the leading entries
        /// of both advertisement arrays.
        /// </summary>
        public const string  ADV_FILE_TYPE               = "AdType";
        public const string  ADV_MIME                    = "AdMIME";
        public const string  ADV_PIN_FILE_MIME           = "AdPinMIME";
        public const string  ADV_TEXT                    = "AdditionalText";
        public const string  ADV_DESCRIPTION             = "AdDescription";
        public const string  ADV_MIN_DISPLAY_DURATION    = "MinDisplayDuration";
        public const string  ADV_MAX_DISPLAY_TIMES       = "MaxDisplayTimes";
        public const string  ADV_PRIOR_TIMEOUT_IN_SECS_IN_TBT = "PriorAdTimeout";
        public const string  ADV_TIME_TO_LIVE            = "AdTimeToLive ";
        public const string  ADV_IMAGE_URL               = "Ad_Image_URL";
        /// <summary>
        /// Same text as the "Num_Branches" literal written into both advertisement arrays, so a
        /// change here must be repeated there.
        /// </summary>
        public const string  ADV_NUM_BRANCHES            = "Num_Branches";
        public const string  ADV_BRANCH_COORDINATE       = "Branch_UTM";
        public const string  ADV_EXTRA_URL              = "ExtraDataURL";
        public const string  ADV_EXTRA_SHORT_DESCRIPTION = "ExtraDataDescription";
        public const string  ADV_EXTRA_PHONE            = "ExtraDataPhone";
        public const string  ADV_EXTRA_TYPE             = "ExtraDataType";                         
        //Sound on
        public const string ADV_PHONE_TYPE_PREFFIX = "phone";
        /// <summary>
        /// Each prefix is the leading part of a related key: "audio" + "_url" gives ADV_AUDIO_URL,
        /// "video" + "_type" gives ADV_VIDEO_TYPE, and the phone prefix equals ADV_PHONE exactly.
        /// </summary>
        public const string ADV_AUDIO_TYPE_PREFFIX = "audio";
        public const string ADV_VIDEO_TYPE_PREFFIX = "video";
        public const string ADV_BROWSE_URL_TYPE_PREFFIX = "url";      
        public const string ADV_PHONE              = "phone";
        public const string ADV_AUDIO_URL          = "audio_url";
        public const string ADV_AUDIO_TYPE         = "audio_type";
        public const string ADV_VIDEO_URL          = "video_url";
        public const string ADV_VIDEO_TYPE         = "video_type";
        public const string ADV_BROWSE_URL         = "browse_url";

        public const string ADV_TYPE_Ad = "Ad";
        public const string ADV_TYPE_Coupon = "Coupon";
        public const string ADV_TYPE_Tip = "Tip";


        /// <summary>
        /// Positions inside ALL_ADV_SPONSOR_EXTENSIONS_NAMES. Position 4 holds
        /// ADV_MAX_DISPLAY_TIMES; 16 to 21 hold the sponsor message, phone, clickthrough URL, name,
        /// video URL and sound URL. They are not in declaration order below, so update them by
        /// value whenever the array changes.
        /// </summary>
        public const int ADV_MAX_DISPLAY_TIMES_INDEX_IN_ADV_EXTENSIONS_NAMES = 4;
        public const int SPONSORSHIP_NAME_INDEX_IN_ADV_EXTENSIONS_NAMES            = 19;
        public const int SPONSORSHIP_PHONE_INDEX_IN_ADV_EXTENSIONS_NAMES           = 17;
        public const int SPONSORSHIP_BROWSE_URL_INDEX_IN_ADV_EXTENSIONS_NAMES      = 18;   
        public const int SPONSORSHIP_MESSAGE_INDEX_ADV_EXTENSIONS_NAMES            = 16;
        public const int SPONSORSHIP_VIDEO_URL_INDEX_IN_ADV_EXTENSIONS_NAMES       = 20;
        public const int SPONSORSHIP_AUDIO_URL_NAME_INDEX_IN_ADV_EXTENSIONS_NAMES = 21;           

        /// <summary>
        /// Count and id keys for a report, kept outside REPORT_NAMES.
        /// </summary>
        public const string REPORT_NUM_ADS_REPORTED                 = "NumAdsReported";
        public const string REPORT_NUM_YPS_REPORTED                 = "NumYPsReported";
        public const string REPORT_NUM_SPS_REPORTED                 = "NumSponsorshipsReported";
        public const string REPORT_AD_ID                            = "AdId";
        public const string REPORT_YP_ID                            = "YpId";
        public const string REPORT_SPONSORSHIP_ID                   = "SponsorshipId";
        /// <summary>
        /// The keys from here through REPORT_ADD_FAVORITE_DONE are the twelve members of
        /// REPORT_NAMES.
        /// </summary>
        public const string REPORT_ADVERTISE_ACTUAL_EXPOSE_TIMES    = "ActualDisplayTimes";  
        public const string REPORT_SPONSORSHIP_ACTUAL_EXPOSE_TIMES  = "SponsorshipActualExposureTimes";          
        public const string REPORT_SPONSORSHIP_URL_CLICKTHROUGH_TIMES = "SponsorshipUrlClickthroughTimes";  
        public const string REPORT_ADVERTISE_ACTUAL_EXPOSE_DURATION = "ActualDisplayDurationSec";
        public const string REPORT_CALL_COUNT                       = "NumCallsMade";      
        public const string REPORT_SPONSORSHIP_CALL_COUNT           = "SponsorNumCallsMade";  
        public const string REPORT_SPONSORSHIP_AUDIO_COUNT          = "SponsorNumAudioPlay";  
        public const string REPORT_SPONSORSHIP_VIDEO_COUNT          = "SponsorNumVideoPlay";              
        public const string REPORT_MORE_INFO_DONE                   = "OtherDetailsShown";
        public const string REPORT_MAP_DONE                         = "JumpedToMap";
        public const string REPORT_NAVIGATE_DONE                    = "NavigatedTo";
        public const string REPORT_ADD_FAVORITE_DONE                = "AddedToFavorites";
        
        //radar
        public const string RADAR_CAMERA_LATITUDE="Latitude";
        /// <summary>
        /// Camera record field keys, matched as exact strings.
        /// </summary>
        public const string RADAR_CAMERA_LONGITUDE="Longitude";
        public const string RADAR_CAMERA_AZIMUTH="Azimuth";
        public const string RADAR_CAMERA_TYPE="Type";
        public const string RADAR_CAMERA_DIRECTION="Direction";
        public const string RADAR_CAMERA_SPEED="Speed";

        /// <summary>
        /// Index of KEY_RECOMMENDATION in NON_DISPLAYABLE_EXTENSIONS_NAMES. It holds only while
        /// that entry stays first.
        /// </summary>
        public const int RECOMMENDATION_KEY_INDEX = 0;
        /// <summary>
        /// Each KEY_ value repeats a literal that also appears in BOOLEAN_EXTENSIONS_NAMES or
        /// NON_DISPLAYABLE_EXTENSIONS_NAMES, except KEY_ExtraDataAvailable, KEY_URL and KEY_Mime.
        /// </summary>
        public const string KEY_Phone = "Phone";
        public const string KEY_ExtraDataAvailable = "ExtraDataAvailable";
        public const string KEY_RECOMMENDATION = "Recommendation";

        public const string KEY_CouponContent = "CouponContent";
        public const string KEY_URL           = "URL";
        public const string KEY_Mime          = "ImgMIME";
        public const string KEY_HasBusinessHours = "HasBusinessHours";
        public const string KEY_MembersOnly      = "MembersOnly";
        public const string KEY_Open24_7         = "Open24/7";
        public const string KEY_National_Importance = "National-Importance";
		public const string KEY_Dcoupon = "Dcoupon";
        public const string KEY_CouponHeader = "CouponHeader";



        //provision
        public const string INVALID_COORDINATE           = "722562^9889402^30";

        //provision old
        public const string PROV_REGISTRATION_TBT				  = "Monthly TBT";
        /// <summary>
        /// Edit operation codes numbered from 1, so 0 is not a valid operation here.
        /// </summary>
        public const int PROV_OPERATION_ADD = 1;
        public const int PROV_OPERATION_EDIT = 2;
        public const int PROV_OPERATION_DELETE = 3;

		//personalization
		public const String DEFAULT_LANGUAGE = "default_lang";
		/// <summary>
		/// String is the System type, which the using directive at the top brings into scope.
		/// </summary>
		public const String DEFAULT_SOUND = "default_sound";

    }
}
