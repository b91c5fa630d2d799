/*
 * Holds the program's shared constants and a few values computed once: enum codes, integer and
 * boolean flags used as named arguments, text keys, delimiters and relative image paths. Most
 * members are const, so the compiler copies their values into every caller, and reading them runs
 * no code in this class. The other static fields are set when the type is first initialized. Their
 * initializers run in declaration order: the two pitch values, then the two URLs and the pin
 * widths taken from Version. The static constructor then finds the application folder from the
 * running assembly, builds the content folders under it and prepares a number format whose decimal
 * separator is a dot.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace com.renvavo.amaze.engine
{
	/// <summary>
	/// Every member is static and the class has a static constructor, so the runtime initializes it
	/// just before the first access to a static field. Const members are inlined and do not trigger
	/// that. If a field initializer or the constructor throws, every later access to a static field
	/// fails with a TypeInitializationException.
	/// </summary>
	public class Consts
	{
        #region MAP_ITEM_ALIGN enum
        ///////////////////////////////////////////////////////////////
        /// ENUM MAP_ITEM_ALIGN
        ///////////////////////////////////////////////////////////////
        public enum MAP_ITEM_ALIGN : byte
        {
            /// <summary>
            /// The values start at 1, so a zero byte, which is the default of an unset field of
            /// this enum, matches none of the named alignments.
            /// </summary>
            BOTTOM_CENTER   = 1,
            BOTTOM_LEFT     = 2,
            VCENTER_HCENTER = 3
        };
        #endregion

        #region MESSAGE_VERTICAL_ALIGN enum
        ///////////////////////////////////////////////////////////////
        /// ENUM MESSAGE_VERTICAL_ALIGN
        ///////////////////////////////////////////////////////////////
        public enum MESSAGE_VERTICAL_ALIGN : byte
        {
            /// <summary>
            /// As with MAP_ITEM_ALIGN, the values start at 1, and default(MESSAGE_VERTICAL_ALIGN),
            /// which is 0, names no alignment.
            /// </summary>
            TOP     = 1,
            MIDDLE  = 2,
            BOTTOM  = 3
        };
        #endregion
        ///////////////////////////////////////////////////////////////
        public enum MeasuremnetMethod
        {
            /// <summary>
            /// METRIC_SYSTEM and IMPERIAL_SYSTEM are 0 and 1, so COUNT (2) can serve as the length
            /// of an array indexed by the two systems.
            /// </summary>
            METRIC_SYSTEM = 0,
            IMPERIAL_SYSTEM = 1,
            COUNT = 2,
            /// <summary>
            /// METHOD_METERS is a second name for 0. With two names on one value, Enum.ToString or
            /// Enum.GetName on 0 may return either name, so compare by value, not by name text.
            /// </summary>
            METHOD_METERS = METRIC_SYSTEM
        };
        //////////////////////////////////////////////////
        /// CONSTANTES
        //////////////////////////////////////////////////
        public const int MAINFSM_LOCK_SET_TO_FALSE = 0;
        /// <summary>
        /// The three MAINFSM_LOCK codes are 0, 1 and 2. They are all distinct and can serve as case
        /// labels of one switch.
        /// </summary>
        public const int MAINFSM_LOCK_SET_TO_TRUE = 1;
        public const int MAINFSM_LOCK_GET = 2;
        //////////////////////////////////////////////////
        public const int SCREEN_DIMENSION_SMALL = 1;
        /// <summary>
        /// The screen size classes go up from 1 to 4 without gaps, so they can be compared with
        /// &lt; and &gt;. The value 0 is none of them.
        /// </summary>
        public const int SCREEN_DIMENSION_MEDIUM = 2;
        public const int SCREEN_DIMENSION_LARGE = 3;
        public const int SCREEN_DIMENSION_XLARGE = 4;
        public const int MAX_MEDIUM_SCREEN_SIZE = 250;
        //////////////////////////////////////////////////
        public const char HOUR_DELIM = ':';
        /// <summary>
        /// NO_SOUND is the empty string, not null. A test for it needs a string comparison or a
        /// length check; a null check will not match it.
        /// </summary>
        public const string NO_SOUND = "";
        //////////////////////////////////////////////////
        public const bool SAVE_PREVIOUS_FUNCTIONALITY = true;
        //////////////////////////////////////////////////
        public const long CHECK_TIME_SINCE_THE_USER_SENT_SMS_IN_MSECS = 120000; //two minutes
        //////////////////////////////////////////////////
        public const int SUBSCRIBE = 0;
        /// <summary>
        /// SUBSCRIBE, UNSUBSCRIBE and RETRIEVE are 0, 1 and 2. SUBSCRIBE_BUTTON and
        /// UNSUBSCRIBE_BUTTON further down are defined as SUBSCRIBE and UNSUBSCRIBE, so changing a
        /// value here also changes the matching button code.
        /// </summary>
        public const int UNSUBSCRIBE = 1;
        public const int RETRIEVE = 2;
        public const int DAY_LEFT_MESSAGE_INDICATOR = 10;
        //////////////////////////////////////////////////
        public const int ORANGE_BRAND = 1;
        //////////////////////////////////////////////////
        public const int ORANGE_USER_NOT_AUTH_FUNCTIONALITY = -3;
        //////////////////////////////////////////////////
        public const string PROVISION_PREM_RESOURCE_EXISTANCE_INDICATION = "PROV_PREM_RESOURCE_ID";
        //////////////////////////////////////////////////

        //////////////////////////////////////////////////
        public const string PROVIDER_DISABLE = "-1";
        /// <summary>
        /// Both provider codes are strings. They must be compared as text: an int -1 never equals
        /// PROVIDER_DISABLE.
        /// </summary>
        public const string PROVIDER_CHECK_NOT_NEEDED = "-2";

        /// <summary>
        /// Each of the six values is 2000000 plus a single 1 in its own decimal place, from the
        /// hundred-thousands for SMS down to the units for TBT. No two values are equal, and each
        /// differs from the others in exactly one digit position.
        /// </summary>
        public const int CHECK_SMS = 2100000;
        public const int CHECK_ADS = 2010000;
        public const int CHECK_SPEED_TRAPS = 2001000;
        public const int CHECK_RTTI = 2000100;
        public const int CHECK_WEATHER = 2000010;
        public const int CHECK_TBT = 2000001;

        /// <summary>
        /// The service levels are ordered -1 &lt; 0 &lt; 1, so a test such as level &gt;=
        /// FUNCTIONALITY_STANDARD_USER lets through both the standard and the premium values.
        /// </summary>
        public const int FUNCTIONALITY_SERVICE_NOT_EXIST = -1;
        public const int FUNCTIONALITY_STANDARD_USER = 0;
        public const int FUNCTIONALITY_PREMIUM_USER = 1;
        /// <summary>
        /// The three SEND_TO targets are 1 to 3. Zero is not among them.
        /// </summary>
        public const int SEND_TO_SMSRESULT_SCREEN = 1;
        public const int SEND_TO_NAVIGATION_SCREEN = 2;
        public const int SEND_TO_EDIT_USERNAME_AND_PASSWORD = 3;
        //////////////////////////////////////////////////
        public const string SMS_INTERCEPTOR_FILTER = "LNT#";

        /// <summary>
        /// The ad action codes have gaps: 3, 4 and 5 are not used, so an array indexed by action
        /// code would need 13 slots, most of them empty.
        /// </summary>
        public const int AD_CALL_ACTION = 1;
        public const int AD_LAST_MAP_ACTION = 2;
        public const int AD_NAVIGATE_TO_ACTION = 6;
        public const int AD_ROUTE_SRC_ACTION = 7;
        public const int AD_ROUTE_DST_ACTION = 8;
        public const int AD_VIDEO_ACTION = 9;
        public const int AD_AUDIO_ACTION = 10;
        public const int AD_BROWSE_URL_ACTION = 11;
        public const int AD_DESCRIPTION_ACTION = 12;

        /// <summary>
        /// These are positions 0 to 5 of a flag array, so an array of six entries covers every ad
        /// feature, from phone to description.
        /// </summary>
        public const int AD_PHONE_ENABLED_IX = 0;
        public const int AD_COORD_ENABLED_IX = 1;
        public const int AD_VIDEO_ENABLED_IX = 2;
        public const int AD_AUDIO_ENABLED_IX = 3;
        public const int AD_BROWSE_URL_ENABLED_IX = 4;
        public const int AD_DESCRIPTION_ENABLED_IX = 5;


        public const bool IS_WAIT_FOR_RESULTS_TO_FINISH_EXPOSURE = true;
        ///////////////////////// 

        public const int EP_DATA_SEGMENT = 4;
        //////////////////////////////////////////////////
        public const bool TEXT_ALIGN = true;
        /// <summary>
        /// Many bool constants in this class name the true and false values of one argument, as
        /// TEXT_ALIGN and IMAGE_ALIGN do here. Each such pair is simply true and false, so passing
        /// one name or the other is the same as passing the literal.
        /// </summary>
        public const bool IMAGE_ALIGN = false;
        //////////////////////////////////////////////////
        public const bool RADAR_AROUND_MAP_CENTER = true;
        public const bool RADAR_AROUND_GPS = false;
        //////////////////////////////////////////////////
        public const bool CLEAN_DISTANCE_TO_NEAREST_SPEED_TRAP = true;
        public const bool UPDATE_DISTANCE_TO_NEAREST_SPEED_TRAP = false;

        public const bool TRANSPARENT = true;

        public const int NO_SCALE_CHANGE = -1;

        public const bool FORCE_SINGLE_LINE = true;
        public const bool WITHOUT_BORDER = false;
        public const bool INGNORE_LANG_LTR = true;  // ignore language left-to-right/right-to-left and use the requested alignment

        /// <summary>
        /// Both labels carry a leading and a trailing space, so appending a value gives " LAT:
        /// 32.5" with no extra spacing code.
        /// </summary>
        public const string LAT_LABEL = " LAT: ";
        public const string LON_LABEL = " LON: ";
        /// <summary>
        /// LAT and LON are positions 0 and 1 of a coordinate pair, in that order.
        /// </summary>
        public const int LAT = 0;
        public const int LON = 1;
        //////////////////////////////////////////////////
        // FREE SCREEN_MANAGERS
        //////////////////////////////////////////////////
        public const byte FREE_ALL_SCREEN_MANAGERS = 0;
        /// <summary>
        /// The three FREE modes are bytes 0 to 2, each a different scope of release named by the
        /// constant.
        /// </summary>
        public const byte FREE_ALL_SCREEN_MANAGERS_EXCEPT_REGIONAL = 1;
        public const byte FREE_ALL_SCREEN_MANAGERS_EXCEPT_CURRENT = 2;
        //////////////////////////////////////////////////
        public enum whatSelectedItem
        {
            /// <summary>
            /// NO_MATTER is -1, below every real selection kind, and the real kinds run from 0 to 6
            /// without gaps.
            /// </summary>
            NO_MATTER       = -1,
            DESTINATION     = 0,
            SOURCE          = 1,
            FAVORITE        = 2,
            LOCATION        = 3,
            WEATHER         = 4,
            CONTEXT_MENU    = 5,
            MIDDLE_MENU     = 6
        };
        //////////////////////////////////////////////////
        public enum VehicleTypes
        {
            /// <summary>
            /// The vehicle types run from 0 to 7 without gaps, so an array of eight covers them.
            /// </summary>
            VEHICLE_PRIVATE         = 0,
            VEHICLE_PEDESTRIANS     = 1,
            VEHICLE_BUS             = 2,
            VEHICLE_TAXI            = 3,
            VEHICLE_POOL            = 4,
            VEHICLE_LIGHT_TRUCK     = 5,
            VEHICLE_LARGE_TRUCK     = 6,
            VEHICLE_EMERGENCY       = 7
        };
        //////////////////////////////////////////////////
        /// <summary>
        /// A memorized ad report (see ReportManager.memorizeBrowseReportItem): the action it waits
        /// for, which is the report field a route calculation then counts, and its item type.
        /// </summary>
        public enum modeItemView
        {
            /// <summary>
            /// An enum member must be given a compile-time constant.
            /// ReportManagerItem.ADVERTISEMENT_ROUTING_CALC_DONE_TYPE therefore has to stay an
            /// integral const for this line to compile.
            /// </summary>
            SEARCH_AD = ReportManagerItem.ADVERTISEMENT_ROUTING_CALC_DONE_TYPE
        };
        public enum reportItemType
        {
            /// <summary>
            /// As with modeItemView, ReportItem.REPORT_ADVERTISEMENT_TYPE must stay an integral
            /// const for this enum to compile.
            /// </summary>
            AD_BROWSE = ReportItem.REPORT_ADVERTISEMENT_TYPE
        };
        //////////////////////////////////////////////////
        /// <summary>
        /// EXISTING and NOT_EXISTING are the yes and no answers (NON_EXISTING, -1, is "unknown");
        /// FIRST_INDEX is the first position of an array or string.
        /// </summary>
        public const int EXISTING = 1;
        public const int NOT_EXISTING = 0;
        public const int FIRST_INDEX = 0;
        //////////////////////////////////////////////////
        public const int SUBSCRIBE_BUTTON = SUBSCRIBE;
        public const int UNSUBSCRIBE_BUTTON = UNSUBSCRIBE;
        //////////////////////////////////////////////////
        public const int POI_MODE_NO_POI = LLPConstants.TYPE_GEO;
        /// <summary>
        /// Search mode of the speed-trap requests (DataManager.addNewSpeedTrapsRequest): around
        /// their coordinate within their radius, the mode that sends both.
        /// </summary>
        public const int POI_MODE_BY_WHITE_PAGES = LLPConstants.TYPE_POI_AROUND_ADDRESS;
        /// <summary>
        /// WP_SCREEN_ID reuses TYPE_SEARCH_VECTOR_WP (2), which is declared further down. A const
        /// field may refer to a later one because its value is fixed at compile time.
        /// </summary>
        public const int WP_SCREEN_ID = TYPE_SEARCH_VECTOR_WP;
        //////////////////////////////////////////////////
        public const int ROUTE_TYPE_REGULAR = ROUTE_TYPE_FASTEST;
        /// <summary>
        /// ROUTE_TYPE_REGULAR is ROUTE_TYPE_FASTEST (1), and ROUTE_TYPE_REAL_TIME_TRAFFIC is
        /// ROUTE_TYPE_FASTEST_WITH_RTTI (2). Both follow any change made to those constants below.
        /// </summary>
        public const int ROUTE_TYPE_REAL_TIME_TRAFFIC = ROUTE_TYPE_FASTEST_WITH_RTTI;
        /// <summary>
        /// MAP_MODE_ROTATE is HEADUP (1) and MAP_MODE_3D is THREE_D (2), both from the map mode
        /// constants further down.
        /// </summary>
        public const int MAP_MODE_ROTATE = HEADUP;
        public const int MAP_MODE_3D = THREE_D;
        /// <summary>
        /// Start speed of the demo drive in meters per second, three speed steps.
        /// </summary>
        public const int DEMO_SPEED_FACTOR = 3 * DEMO_ROUTE_SPEED_DELTA_IN_METERS_PER_SECOND;
        //////////////////////////////////////////////////
        public const int SPEEDTRAPS_RADIUS = SPEED_TRAPS_REQUEST_RADIUS_IN_METERS;
        /// <summary>
        /// THRESHOLD_SPEEDTRAPS_RENEWING is 3625 m, exactly half of SPEEDTRAPS_RADIUS (7250 m).
        /// Both names take their values from the speed-trap constants declared further down.
        /// </summary>
        public const int THRESHOLD_SPEEDTRAPS_RENEWING = SPEED_TRAPS_DISTANCE_BEFORE_REQUEST_IN_METERS;
        /// <summary>
        /// The cache maximum is SPEED_TRAPS_MAX_SAVED_NUMBER (100), the same number as
        /// SPEED_TRAPS_MAX_NUMBER_PER_REQUEST.
        /// </summary>
        public const int MAX_MAP_SPEED_TRAPS_IN_CACHE = SPEED_TRAPS_MAX_SAVED_NUMBER;
        //////////////////////////////////////////////////
        /// <summary>
        /// Outcomes of a sound download that are shown to the screens. Both mean the sound set is
        /// in place, which the screens take as a finished sound load.
        /// </summary>
        public const int SOUND_FILE_ALREADY_EXIST = (int)LLPManager.Response.NOTIFY_SOUND_SAVE_FINISHED;
        /// <summary>
        /// The two outcomes share one value, so a received number cannot tell them apart. They also
        /// cannot both be case labels of one switch, because a duplicate case label does not
        /// compile.
        /// </summary>
        public const int SOUND_LANGUAGE_IS_CHANGED = (int)LLPManager.Response.NOTIFY_SOUND_SAVE_FINISHED;
        //////////////////////////////////////////////////
        private const double PITCH = 45;
        /// <summary>
        /// SIN_PITCH and COS_PITCH are computed once, during type initialization. PITCH_IN_RADIAN
        /// is declared after them, but it is a const, so its value is already fixed. If it were a
        /// plain static field it would still be 0 when these run, giving 0 and 1. Worked through:
        /// 45 / 180 × π ≈ 0.7854 rad, so both come out at about 0.7071.
        /// </summary>
        public static double SIN_PITCH = Math.Sin(PITCH_IN_RADIAN);
        public static double COS_PITCH = Math.Cos(PITCH_IN_RADIAN);
        private const double PITCH_IN_RADIAN = PITCH / 180 * Math.PI;
        /// <summary>
        /// NON_EXISTING, NO_CONTAINER_INDEX and FIRST_AVAILABLE_CONTROL_INDEX all start at -1. They
        /// are static fields, not const, so they cannot be case labels or default parameter values,
        /// and any code can assign a new value to them.
        /// </summary>
        public static int NON_EXISTING = -1;
        //////////////////////////////////////////////////
        public static int NO_CONTAINER_INDEX = -1;
        //////////////////////////////////////////////////
        public static int FIRST_AVAILABLE_CONTROL_INDEX = -1;
        //////////////////////////////////////////////////
        public static float HIGH_DEFINITION_DPI = 150f;
        //////////////////////////////////////////////////
        public const string WHITE_PAGES = "W";

        public const bool PAINT_SHADOW = true;
        public const bool PAINT_IMAGE = false;
        //Amaze speed traps constants///////////////////////
        public const int SPEED_TRAPS_MAX_NUMBER_PER_REQUEST = 100;
        public const int SPEED_TRAPS_MAX_SAVED_NUMBER = 100;
        public const int TIME_OF_ALERT_IS_RESETED = -1;
        /// <summary>
        /// 10 × 60 × 1000 = 600000 ms. SPEED_TRAPS_TIME_STAMP_RESET further down has the same value
        /// as a separate literal, so changing one leaves the other as it is.
        /// </summary>
        public const int SPEED_TRAPS_TIME_STAMP_RESET_IN_MSECS = 10 * 60 * 1000; //10 minutes
        /// <summary>
        /// SPEED_TRAPS_MIN_SPEED_FOR_ALARM further down also holds 6, as its own literal.
        /// </summary>
        public const int SPEED_TRAPS_MIN_SPEED_IN_METERS_FOR_ALARM = 6;
        //Amaze speed traps constants///////////////////////
        //Minitor on regions param
        public const int SPEED_TRAPS_REQUEST_RADIUS_IN_METERS = 7250;
        public const string AZIMUTH = "Azimuth";
        //Speed andler task time before appox distance from the nearest trap
        public const int SPEED_TRAPS_DISTANCE_BEFORE_REQUEST_IN_METERS = 3625; //speed at 45 mph for 15 secs (approx) (26.816)*15
        //In how many time alert will occur 25/30
        public const int SPEED_TRAPS_ALARM_TIME_IN_SECS = 30; //must be greater than time taken at low speed in secs

        public const int SPEED_TRAPS_MAX_ANGLE = 45;
        //////////////////////////////////////////////////
        public const bool IS_PORTRAIT_ORIENTATION = true;
        //////////////////////////////////////////////////
        // Sponsors Logos
        public const bool COUNT_SPONSOR_LOGO_REQUEST = true;
        // Audio and Video
        public const bool DELETE_SPONSORSHIP_AUDIO_VIDEO_WITHOUT_CONDITION = true;
        /// <summary>
        /// The sponsorship media kinds are bytes 0 and 1, so a two-entry array indexed by them
        /// covers audio and video.
        /// </summary>
        public const byte AUDIO_SPONSORSHIP = 0;
        public const byte VIDEO_SPONSORSHIP = 1;
        //////////////////////////////////////////////////
        public const bool IS_PROVIDER_ACTION = true;
        public const bool IS_CLEAN_ACTION = false;
		//////////////////////////////////////////////////
		public const bool MODAL = true;
		//////////////////////////////////////////////////		
		public const bool ADD_BRAND_VERSION_REQUEST = true;
        //////////////////////////////////////////////////
		public const int UTM_POS_NORTH       = 0;
		/// <summary>
		/// North, east, zone and earth half take positions 0 to 3, so an array of UTM parts needs
		/// four entries.
		/// </summary>
		public const int UTM_POS_EAST        = 1;
		public const int UTM_POS_ZONE        = 2;
		public const int UTM_POS_EARTH_HALF  = 3;
        //////////////////////////////////////////////////

        public const int NO_SELECTION = -1; //List items selection
        //////////////////////////////////////////////////
        // RADAR_SCREEN_NOTIFICATIONS
        //////////////////////////////////////////////////
        public const int GPS_OR_RTTI_OR_REPORT_SEND_TASK_IN_SEC = 1;
        /// <summary>
        /// The four report send states are bytes 0 to 3. By their names, a report moves from
        /// needing a send (0) to sent (1) to answered or timed out (2), and 3 means no send.
        /// </summary>
        public const byte NEED_REPORT_REQUEST_SEND = 0;
        public const byte REPORT_REQUEST_SEND = 1;
        public const byte REPORT_RESPONSE_OR_TIMEOUT = 2;
        public const byte NO_REPORT_REQUEST_SEND = 3;
        //////////////////////////////////////////////////
        public const bool ENTER_TO_CLOSE_MESSAGE_IF_NO_EXPOSED_OBJECTS = true;
        //////////////////////////////////////////////////
        public const char ADV_SEQ_NUMBER_DELIMETER = '_';
        //////////////////////////////////////////////////
        public const char COMMA_CHAR = ',';
        /// <summary>
        /// DEC_POINT_CHAR is the same dot that the static constructor sets as the decimal separator
        /// of the shared number format.
        /// </summary>
        public const char DEC_POINT_CHAR = '.';
        //////////////////////////////////////////////////
        public static NumberFormatInfo RenvavoNumberFormat;
        //////////////////////////////////////////////////
        public const bool IS_MODAL = true;
        public const bool IS_EXPOSED = true;
        //////////////////////////////////////////////////
        public const int FORMAT_NAME_IMAGE_MESSAGE_BOTTOM = 0;
        //////////////////////////////////////////////////
        public const bool CHECK_ADVERTISEMENT_TIMEOUT_CONDITION = true;
        public const bool NO_CHECK_ADVERTISEMENT_TIMEOUT_CONDITION = false;
        //////////////////////////////////////////////////
        public const bool INCREMENT_EXPOSURE_COUNTER = true;
        public const bool NO_INCREMENT_EXPOSURE_COUNTER = false;
        //////////////////////////////////////////////////
        public const long REPORT_RESPONSE_MAX_TIME_WAIT_MSECS = 15000; /*msecs*/
        //////////////////////////////////////////////////
        public const bool CHECK_SAVE_REPORT_TO_RMS_COUNT_CONDITION = true;
        public const bool NO_CHECK_SAVE_REPORT_TO_RMS_COUNT_CONDITION = false;
        //////////////////////////////////////////////////
        public const bool AUTOMATIC_RESET = true;
        public const bool NO_AUTOMATIC_RESET = false;
        //////////////////////////////////////////////////
        public const long CHECK_ADVERTISEMENTS_COORD_CHECK_TIME_IN_MSECS = 1000 /*msecs*/;
        public const int DISTANCE_TO_RENEW_ADVERTISEMENTS_IN_METERS = 50000; /* meters = 50 km */
        //////////////////////////////////////////////////
        public static string APPLICATION_DIR = null;
        /// <summary>
        /// APPLICATION_DIR and these folder fields are declared null. The static constructor fills
        /// them, and it always runs before the first read of any of them, so code outside the class
        /// never sees the null.
        /// </summary>
        public static string BRAND_IMAGES_DIR = null;
        public static string WEATHER_PROVIDER_IMAGE_DIR = null;
        public static string SOUNDS_DIR = null;
        public static string SPONSORSHIP_DIR = null;
        public static string ADS_TEMP_DIR = null;
        public const bool isNoSponsorshipImage = false;
        public const bool isNoPinImage = false;
        //////////////////////////////////////////////////
        public const bool IS_PINNED_IMAGE = true;
        //////////////////////////////////////////////////
        public const int NOT_DEFINED = -1;
        //////////////////////////////////////////////////
        public const int NOT_FOUND_ADVERTISEMENT_TO_EXPOSE = -1;
        /// <summary>
        /// NOT_FOUND_ADVERTISEMENT_TO_EXPOSE, NO_ADVERTISEMNTS, NOT_FOUND_INDEX and NOT_DEFINED are
        /// all -1. A -1 therefore matches every one of them, and the value alone does not say which
        /// case it came from.
        /// </summary>
        public const int NO_ADVERTISEMNTS = -1;
        public const int NOT_FOUND_INDEX = -1;
        //////////////////////////////////////////////////
        public const bool SET_AS_IMAGE = true;
        public const bool SET_AS_BYTE_ARRAY = false;
        //////////////////////////////////////////////////
        public const bool BY_SCREEN_SIZE = true;
        public const bool BY_ICON_SIZE = false;
        //////////////////////////////////////////////////
        public const bool REMOVE_SPACES = true;
        //////////////////////////////////////////////////
        public const bool TABSTOP_LABEL = true;
        //////////////////////////////////////////////////
        public const bool CREATE_IF_NOT_EXISTS = true;
        public const bool NO_CREATE_IF_NOT_EXISTS = false;
        //////////////////////////////////////////////////
        public const bool RESET_IF_EXISTS = true;
        public const bool NO_RESET_IF_EXISTS = false;
        //////////////////////////////////////////////////
        public const int SPONSORSHIP_NONE = 0;
        /// <summary>
        /// The image sponsorship codes run from SPONSORSHIP_NONE (0) to SPONSORSHIP_DELETE (4)
        /// without gaps.
        /// </summary>
        public const int GET_SPOSORSHIP_IMAGE = 1;
        public const int SPONSORSHIP_READY = 2;
        public const int SPONSORSHIP_IMAGE_DOWNLOAD_FAILED = 3;
        public const int SPONSORSHIP_DELETE = 4;
        /// <summary>
        /// GET_SPOSORSHIP_SOUND_VIDEO (1) and SPONSORSHIP_SOUND_VIDEO_DELETE (2) reuse the numbers
        /// of GET_SPOSORSHIP_IMAGE and SPONSORSHIP_READY. A bare value only has meaning once you
        /// know which of the two sets it belongs to.
        /// </summary>
        public const int GET_SPOSORSHIP_SOUND_VIDEO = 1;    //download
        public const int SPONSORSHIP_SOUND_VIDEO_DELETE = 2;
        // Sponsorship
        // time to display logos not First App Load  //LOCAT-329
        public const long TIME_TO_DISPLAY_LOGOS_NOT_FIRST_APP_LOAD_MILLISECONDS = 5000;
        //////////////////////////////////////////////////
        public const string MESSAGE = "message";
        public const string LINK_TITLE = "link_title";
        public const string PHONE_NUM_TITLE = "phone_num_title";
        public const string LINK = "link";
        public const string PHONE_NUM = "phone_num";
        public const string T_USAGE_TERMS = "TUsageTerms";
        public const string USAGE_TERMS = "UsageTerms";
        public const string USAGE_TERMS_APPLY = "UsageTermsApply";
        public const string CODE_TO_BE_SENT = "CodeToBeSent";
        public const string SMS_PHONE_NUMBER = "SMSPhoneNumber";
        // new
        public const string SUBSCRIBE_TITLE = "title";
        /// <summary>
        /// Some of these texts repeat: SERVICE_DESCRIPTION and MESSAGE are both "message", and
        /// SUBSCRIBE_LINK and LINK are both "link". Wherever the text serves as a key, each pair
        /// names the same entry.
        /// </summary>
        public const string SERVICE_DESCRIPTION = "message";
        public const string TERMS_OF_USE_BUTTON = "terms_of_use_button";
        public const string ACCEPT_TERMS_OF_USE_CHECK_BOX_TEXT = "accept_terms_of_use_check_box_text";
        public const string SMS_BUTTON = "sms_button";
        public const string LINK_BUTTON = "link_button";
        public const string SUBSCRIBE_LINK = "link";
        public const string SUBSCRIBE_PHONE = "phone";
        // Subscribe Sponsors SMS message
        public const string SUBSCRIBE_SMS_BUTTON = "subscribe_sms_button";
        public const string SUBSCRIBE_SMS_WORD = "subscribe_sms_word";
        public const string SUBSCRIBE_SMS_NUMBER = "subscribe_sms_number";
        public const string SUBSCRIBE_SMS_MESSAGE = "subscribe_sms_message";
        public const string SUBSCRIBE_SMS_DESCRIPTION = "subscribe_sms_description";
        public const string AFTER_SUBSCRIBE_MESSAGE = "after_subscribe_message";
        public const string SMS_TITLE = "sms_title";
        // Unsubscribe Sponsors SMS message
        public const string UNSUBSCRIBE_SMS_BUTTON = "unsubscribe_sms_button";
        /// <summary>
        /// The unsubscribe names follow the subscribe ones with an "un" prefix. SMS_TITLE has no
        /// unsubscribe counterpart.
        /// </summary>
        public const string UNSUBSCRIBE_SMS_WORD = "unsubscribe_sms_word";
        public const string UNSUBSCRIBE_SMS_NUMBER = "unsubscribe_sms_number";
        public const string UNSUBSCRIBE_SMS_MESSAGE = "unsubscribe_sms_message";
        public const string UNSUBSCRIBE_SMS_DESCRIPTION = "unsubscribe_sms_description";
        public const string AFTER_UNSUBSCRIBE_MESSAGE = "after_unsubscribe_message";
        // Retrieve Password
        public const string RETRIEVE_PASSWORD_BUTTON = "retrieve_password_button";
        public const string RETRIEVE_PASSWORD_SMS_NUMBER = "retrieve_password_sms_number";
        public const string RETRIEVE_PASSWORD_SMS_WORD = "retrieve_password_sms_word";
        public const string RETRIEVE_PASSWORD_SMS_MESSAGE = "retrieve_password_sms_message";
        public const string AFTER_RETRIEVE_PASSWORD_MESSAGE = "after_retrieve_password_message";
        public const string RETRIEVE_PASSWORD_SMS_DESCRIPTION = "retrieve_password_sms_description";
        // Provision on Amaze gps retrieve password
        public const string CALLING_PHONE_NUMBER = "calling_phone_number";
        public const string CALLING_PHONE_NUMBER_BUTTON = "calling_phone_number_button";
        public const string ORANGE_WAIT_SUBSCRIBE_SMS_MESSAGE = "wait_for_reg_message";
        public const string ORANGE_AFTER_SUBSCRIBE_SMS_MESSAGE = "non_success_message";

        /// <summary>
        /// COUNTRY and STATE are positions 0 and 1, country first.
        /// </summary>
        public const int COUNTRY = 0;
        public const int STATE = 1;

        /// <summary>
        /// The '#' of PATTERN_FORMAT_DELIM is also the last character of SMS_INTERCEPTOR_FILTER.
        /// STAR holds the same '*' as CATEGORIES_DELIM further down.
        /// </summary>
        public const char PATTERN_FORMAT_DELIM = '#';
        public const char EQUAL_CHAR = '=';
        public const char STAR = '*';
        //////////////////////////////////////////////////
        public const bool SUPPORT_OTHER = true;
        //////////////////////////////////////////////////
        public const bool NORMAL_VERTICAL_SPACE = true;
        //////////////////////////////////////////////////
        public const bool NO_REBUILD_CURRENT_SCREEN = false;
        public const bool REBUILD_CURRENT_SCREEN = true;
        //////////////////////////////////////////////////
        public const string PLUS = "+";
        /// <summary>
        /// MINUS, HYPHEN and TEMPERATURE_MINUS all hold "-" as a string, not a char.
        /// </summary>
        public const string MINUS = "-";
        //////////////////////////////////////////////////
        public const int MINUTES_IN_HOUR = 60;
        /// <summary>
        /// Worked through: 3 km × KM_TO_METER_FACTOR = 3000 m.
        /// </summary>
        public const int KM_TO_METER_FACTOR = 1000;
        //////////////////////////////////////////////////
        public const bool INCLUDE_FAVORITES_SCREEN = true;
        //////////////////////////////////////////////////
        public const string HYPHEN = "-";
        public const string DOT_AND_SPACE = ". ";
        //////////////////////////////////////////////////
        public const int NO_NOTIFICATION = 0;
        public const bool LEAVE_MENU = false;
        public const bool REMOVE_MENU = true;
        public const int DEFAULT_REFRESH_RTTI = 30;
        /// <summary>
        /// The three download levels are 0, 1 and 2, with 0 meaning none.
        /// </summary>
        public const int NO_DOWNLOAD = 0;
        public const int MUST_DOWNLOAD = 1;
        public const int MAY_DOWNLOAD = 2;
        /// <summary>
        /// The multiplier is a float. A height of 10 scales to 12, and a height of 15 to 18.
        /// </summary>
        public const float FONT_HEIGHT_MULTIPLIER = 1.2f;
        /// <summary>
        /// START_FLAG and END_FLAG are consecutive, 300 and 301.
        /// </summary>
        public const int START_FLAG = 300;
        public const int END_FLAG = 301;
        public const int FAVORITE_UNIQUE = -700;
        public const int GEO_UNIQUE = -701;
        public const bool VISIBLE = true;
        public const bool DISPLAY_TIME_WITH_SECONDS = true;
        public const string AMAZE_GPS_PROJ_NAME = "amaze";
        public const string ORANGE_GPS_PROJ_NAME = "orangeGPS";
        public const string VF_ROMANIA_PROJ_NAME = "vf_navigator";
        public const string HEBREW_ENCODING = "hebrew";
        public const string ARABIC_ENCODING = "arabic";
        public const string ASCII_ENCODING = "ascii";
        //////////////////////////////////////////////////
        public const bool IS_LONG_KM_MILE_FORMAT = true;
        public const bool IS_LONG_METER_FEET_FORMAT = true;
        public const bool HAS_DECIMAL_PNT = true;
        public const bool REMOVE_DUPLICATES = true;
        public const bool BIG_SCALE = true;
        public const bool SAVE_GEOITEM = true;
        public const bool CHECK_EXISTANCE = true;
        public const bool SUCCESS = true;
        public const bool WITH_EXIT = true;
        public const bool WITH_BACK = false;
        public const bool WITH_DEGREE_SIGN = true;
        public const bool WITHOUT_DEGREE_SIGN = false;
        public const bool WITH_UNIT = true;
        public const bool WITHOUT_UNIT = false;
        //////////////////////////////////////////////////
		public const string TEMPERATURE_MINUS         = "-"  ; 
		/// <summary>
		/// The temperature units are single chars, 'C' and 'F', while TEMPERATURE_MINUS is a
		/// one-character string.
		/// </summary>
		public const char   CELCIUS_UNIT              = 'C'  ;
        public const char   FARHENHEIT_UNIT           = 'F'  ;
        /// <summary>
        /// HALF_FLOAT_FACTOR is half of FLOAT_FACTOR. Added before an integer division by 10000, it
        /// rounds to the nearest whole number: (12345 + 5000) / 10000 = 1, and (15000 + 5000) /
        /// 10000 = 2.
        /// </summary>
        public const int FLOAT_FACTOR                 = 10000;
        public const int HALF_FLOAT_FACTOR            = 5000 ;
        /// <summary>
        /// DEGREE is not an ASCII character, so this file must stay saved in an encoding that keeps
        /// it. With MINUTES_SIGN and SECONDS_SIGN it writes the degree-minute-second form, such as
        /// 32°5'10".
        /// </summary>
        public const char   DEGREE                    = '°'  ;
        public const string MINUTES_SIGN              = "\'" ;
        public const string SECONDS_SIGN              = "\"" ;
        public const string ZERO                      = "0"  ;
		//////////////////////////////////////////////////
		public const int MIN_DISTANCE_FOR_WEATHER_DRAW  = 100000;
        //////////////////////////////////////////////////

        public const int NUM_OF_ROUTE_TYPES = 3; // optional: 0 ('Quick' on globals.dll, 'Fastest' as appear) / optional: 1('Shortest' on globals.dll, 'Shortest' as appear) / optional: 2('MinimumChanges' on globals.dll, '' as appear)
        //////////////////////////////////////////////////
        public const string BRAND_LOGO_PORTRAIT_FILE = "BRAND_LOGO_PORTRAIT" ;
        /// <summary>
        /// These logo base names carry no extension. IMAGE_FILE_EXTENSION (".png") is a separate
        /// constant.
        /// </summary>
        public const string BRAND_LOGO_LANDSCAPE_FILE = "BRAND_LOGO_LANDSCAPE" ;  
        public const string WEATHER_PROVIDER_LOGO_FILE = "WEATHER_LOGO" ;  
        public const string SPONSORSHIP_LOGO_FILE_PORTRAIT = "LOGO_PORTRAIT" ;
        public const string SPONSORSHIP_LOGO_FILE_LANDSCAPE = "LOGO_LANDSCAPE" ;
        /// <summary>
        /// The audio and video suffixes include the leading dot, so they are appended directly to a
        /// base name.
        /// </summary>
        public const string ADS_AUDIO_SUFFIX = ".amr";
        public const string ADS_VIDEO_SUFFIX = ".3gp";
        //////////////////////////////////////////////////
        public const int VERSION_OK = 1;
        /// <summary>
        /// The version check has three states: 1 for OK, 0 for not OK and -1 for not checked yet.
        /// </summary>
        public const int VERSION_NOT_OK = 0;
        public const int VERSION_NOT_CHECK = -1;

        public const bool NO_EXPOSURE_REPORT = false;
        //////////////////////////////////////////////////
        public const string NO_BRAND_VERSION = "-1";
		/// <summary>
		/// Brand versions are held as text ("-1" for none, "1" by default), while the brand itself
		/// is an int whose 0 means no brand.
		/// </summary>
		public const int    NO_BRAND    = 0;
        public const string DEFAULT_BRAND_VERSION = "1";
        /// <summary>
        /// LN_URL and DOWNLOAD_URL are read from Version once, in declaration order, during type
        /// initialization and before the static constructor body runs. They are writable static
        /// fields that all callers share.
        /// </summary>
        public static string LN_URL = Version.getUrl();
        public static string DOWNLOAD_URL = Version.getDefaultDownloadUrl();
        //////////////////////////////////////////////////
        /// SEARCH SCREEN
        //////////////////////////////////////////////////
        public const int TYPE_SEARCH_VECTOR_POI = 0;
        /// <summary>
        /// The three search vector types are 0 to 2. WP_SCREEN_ID takes its value from the WP type.
        /// </summary>
        public const int TYPE_SEARCH_VECTOR_YP = 1;
        public const int TYPE_SEARCH_VECTOR_WP = 2;
        public const int FIELD_REQUIRED = 1;
        public const bool GPS_IN_COMBO = true;
        public const bool SUPPORT_FREE_TEXT = true;
        public const bool NEW_COMBO = true;
        public const bool SORT_DATA_BY_STRINGS = true;
        public const bool SELECT_FIRST = true;
        /// <summary>
        /// The category and provider separators are single chars, '*' and '!'.
        /// </summary>
        public const char CATEGORIES_DELIM = '*';
        public const char PROVIDERS_DELIM = '!';
        public const string PRECENTAGE_SIGN = "%";
        public const char PRECENTAGE_SIGN_CHAR = '%';
        /// <summary>
        /// ZIP_DELIM is two characters, so it has to be searched for as a string, not as a char.
        /// </summary>
        public const string ZIP_DELIM = "&z";
        /// <summary>
        /// STRING_NULL is the four-letter text "null", not a null reference. A string equal to it
        /// is still a non-null string, just as EMPTY is.
        /// </summary>
        public const string EMPTY = "";
        public const string STRING_NULL = "null";
        public const string SPACE = " ";
        public const string COMMA_AND_SPACE = ", ";
        /// <summary>
        /// END_LINE is a line feed alone, with no carriage return before it.
        /// </summary>
        public const char END_LINE = '\n';
        public const string UNDERLINE = "_";
        public const string EQUAL = "=";
        /// <summary>
        /// The display separator ": " has a trailing space; ERROR_DISPLAY_DELIM is the colon alone.
        /// </summary>
        public const string EXTENSIONS_DISPLAY_DELIM_WITH_SPACE = ": ";
        public const string ERROR_DISPLAY_DELIM = ":";
        public const bool DISPLAY_RECOMMENDED = true;
        public const string IMAGE_FILE_EXTENSION = ".png";
        public const string FORECAST_TEMPERATURE_DELIM = " | ";
        public const string COMBO_LOCATION_DELIM = " - ";
		/// <summary>
		/// The four location sources take 0 to 3 without gaps.
		/// </summary>
		public const int    IB_LOCATION_SEARCH = 0;
		public const int    IB_LOCATION_MAP = 1;
		public const int    IB_LOCATION_FAV = 2;
		public const int    IB_LOCATION_TOOLS = 3;
        /// <summary>
        /// 100 k
        /// </summary>
        public const long MIN_MEMORY_BEFORE_FREEMEM = 100000;
        public const string APP_PWD = "pw";
        public const string SESSION_INIT_VALUE = "999";
        public const string LLP_APP_ID = "100";
        /// <summary>
        /// The three data versions are separate constants that are all 1 at present, so each one
        /// can be raised on its own.
        /// </summary>
        public const int HISTORY_VERSION        = 1 ;
        public const int FAVORITES_VERSION      = 1 ;
        public const int DATA_ITEMS_VERSION     = 1 ;
        /// <summary>
        /// pinsDigitsFontWidth is filled once from Version during type initialization. The array is
        /// shared, and any caller can change its elements.
        /// </summary>
        public static int[] pinsDigitsFontWidth = Version.getPinsWidth();
        //////////////////////////////////////////////////
        public const int USER_NOT_AUTH = 0 ;
        /// <summary>
        /// Authorization has three states: 1 for authorized, 0 for not authorized and -1 for
        /// unknown.
        /// </summary>
        public const int USER_AUTH = 1 ;
        public const int USER_UNKNOWN_AUTH = -1;
        //////////////////////////////////////////////////
        public const int FUNCTIONALITY_TbtProvision_LIMIT = -1;
        /// <summary>
        /// The functionality levels are ordered -1 &lt; 0 &lt; 1, with FUNCTIONALITY_FULL at the
        /// top.
        /// </summary>
        public const int FUNCTIONALITY_MyMapToTbtProvision_OR_AmazeLogin = 0;
        public const int FUNCTIONALITY_FULL = 1;
        public const int TWENTY_SECONDS_IN_MILLISECONDS = 20000;
        public const int MIN_15 = 15;
        public const int MIN_30 = 30;
        public const int MIN_60 = 60;
        public const int MIN_DISABLE = 0;
        public const int MIN_TIME_TO_DESTINATION_TO_REROUTE_inSECS = 900;//15 minutes as written in ICT
        //////////////////////////////////////////////////
        public const int ROUTE_TYPE_SHORTEST                = 0;
        /// <summary>
        /// The three route types take 0 to 2, which is the count NUM_OF_ROUTE_TYPES (3) holds.
        /// ROUTE_TYPE_REGULAR and ROUTE_TYPE_REAL_TIME_TRAFFIC are aliases of 1 and 2.
        /// </summary>
        public const int ROUTE_TYPE_FASTEST                 = 1;
        public const int ROUTE_TYPE_FASTEST_WITH_RTTI		= 2;
        /// <summary>
        /// 32808 / FLOAT_FACTOR (10000) is 3.2808, the number of feet in one meter, so whole
        /// numbers can be scaled without floating point: 100 m × 32808 / 10000 = 328 ft.
        /// </summary>
        public const int METER_TO_FEET_TIMES_FACTOR         = 32808;
        /// <summary>
        /// SCALE_PINNED_ITEM_NOT_SHOWN_ON_MAP (500000) is ten times this default raster scale.
        /// </summary>
        public const int RASTER_DEFAULT_SCALE				= 50000; 
        /// <summary>
        /// RESOURCES_SEPERATOR is the single char '^'.
        /// </summary>
        public const char RESOURCES_SEPERATOR				= '^';
		/////////////////////////////////////////////////
		public const String ADDRESS = "Address";
		public const String CIRCLE  = "Circle";
		public const String BY_NAME = "By name";
		public const String BY_PHONE  = "By phone";
        /////////////////////////////////////////////////
		public const int NORTHUP = 0;
		/// <summary>
		/// The map modes are 0 to 2. MAP_MODE_ROTATE and MAP_MODE_3D above take HEADUP and THREE_D.
		/// </summary>
		public const int HEADUP  = 1;
		public const int THREE_D = 2;

		/// <summary>
		/// 5 m/s is 18 km/h, and DEMO_SPEED_FACTOR is three of these steps.
		/// </summary>
		public const int DEMO_ROUTE_SPEED_DELTA_IN_METERS_PER_SECOND = 5;

		/// <summary>
		/// DISABLED and ENABLED are 0 and 1, so either one can be used directly where an int flag
		/// is expected.
		/// </summary>
		public const int DISABLED        = 0;	
		public const int ENABLED         = 1;	
		public const int FULL_SCREEN_LIGHT = 100; // See IDM_PresetBacklightControl.BacklightBrightnessChanged
		public const int DIM_SCREEN_LIGHT  = 20;   // See Manager.TIMER_WAIT 
		//////////////////////////////////////////////////////////
		public const int MORE_INFORMATION_TYPE = 2;
		public const bool REMOVE_ROUTE_SOURCE_DESTINATION = true;
		public const bool NO_REMOVE_ROUTE_SOURCE_DESTINATION = false;

		/// <summary>
		/// The two modes are bytes 0 and 1, with navigation mode at 0.
		/// </summary>
		public const byte NAVIGATION_MODE     = 0;
		public const byte NON_NAVIGATION_MODE = 1;
		//////////////////////////////////////////////////

        public static string[] RADIUS_IN_KM = { "1", "5", "10" };
        /// <summary>
        /// These arrays and the mile arrays below are parallel: the same index gives the shown
        /// radius and its value in meters, so RADIUS_IN_KM[1] "5" pairs with "5000". All four
        /// arrays hold three entries and must keep the same length and order.
        /// </summary>
        public static string[] RADIUS_FROM_KM_TO_M = { "1000", "5000", "10000" };
        public static string[] RADIUS_IN_MILE = { "1", "5", "10" };
        /// <summary>
        /// Here 1 mile is taken as 1609 m, so 5 miles gives 5 × 1609 = 8045 m and 10 miles gives
        /// 16090 m. These arrays are static and not readonly, so their elements can be overwritten.
        /// </summary>
        public static string[] RADIUS_FROM_MILE_TO_M = { "1609", "8045", "16090" };
		//////////////////////////////////////////////////
		public const int LNMB_STYLE_ERROR		= 0;
		/// <summary>
		/// The message box styles take 0 to 4 without gaps.
		/// </summary>
		public const int LNMB_STYLE_INFO		= 1;
		public const int LNMB_STYLE_COUPON		= 2;
		public const int LNMB_STYLE_ADVERTISEMENT = 3;
		public const int LNMB_STYLE_CONFIRM		= 4;

		/// <summary>
		/// The float durations are in seconds. The "for ever" value is 600 s, which is ten minutes.
		/// </summary>
		public const int LNMB_1SECOND_FLOAT_DURATION_IN_SEC = 1;
		public const int LNMB_DEFAULT_FLOAT_DURATION_IN_SEC = 2;
		public const int LNMB_FOR_EVER_FLOAT_DURATION_IN_SEC = 600;

		public const bool MODELESS_MESSAGE = false;

		//////////////////////////////////////////////////
		////////// MENU IMAGE PATHS
		//////////////////////////////////////////////////
		// LEFT MENU
		//////////////////////////////////////////////////
		public const String SEARCH_ADDRESS_PATH			= "menu\\addressSearch.png";
		/// <summary>
		/// The image paths are relative and use a literal backslash as their separator. The folders
		/// built in the static constructor use Path.DirectorySeparatorChar instead.
		/// </summary>
		public const String FAVORITES_PATH					= "menu\\favorites.png";
		public const String KEYWORD_POI_PATH				= "menu\\keywordPoi.png";
		public const String LOCAL_SEARCH_PATH				= "menu\\localSearch.png";
		public const String WHITE_PAGES_PATH				= "menu\\whitePages.png";
		public const String WEATHER_PATH					= "menu\\weather.png";
		public const String SEARCH_COORDINATES_PATH		= "menu\\byCoordinate.png";
		public const String DRIVING_DIRECTIONS_PATH		= "menu\\drivingDirection.png";
		public const String SALES_COUPONS_PATH			= "menu\\salesAndCoupons.png";
		public const String LAST_RESULTS_PATH				= "menu\\searchResults.png";
		public const String BY_NAME_PATH					= "menu\\byName.png";
		public const String AROUND_LOCATION_PATH			= "menu\\nearLocation.png";
		public const String BY_PHONE_PATH					= "menu\\byPhone.png";
		public const String PREMIUM_SERVICES_PATH			= "menu\\myAccount.png";
		public const String SETTINGS_PATH					= "menu\\settings.png";
		public const String GPS_SCAN_PATH					= "menu\\gpsScan.png";
		public const String GPS_DETAILS_PATH				= "menu\\gpsDetails.png";
		public const String TELL_A_FRIEND_PATH			= "menu\\tellAfriend.png";
		public const String HELP_PATH						= "menu\\help.png";
		public const String REGIONAL_SETTINGS_PATH		= "menu\\regionalSettings.png";
		public const String ROUTE_SETTINGS_PATH			= "menu\\routeSettings.png";
		public const String GENERAL_SETTINGS_PATH			= "menu\\generalSettings.png";
		public const String TERMS_OF_USE_HELP_PATH		= "menu\\termsOfUse.png";
		public const String ABOUT_HELP_PATH				= "menu\\about.png";
		public const String SEARCH_NAV_HELP_PATH			= "menu\\helpSearch.png";
		public const String MAP_HELP_PATH					= "menu\\helpMap.png";
		public const String NAVIGATION_HELP_PATH			= "menu\\helpCalcRoute.png";
		public const String SAFETY_CAMERA_HELP_PATH		= "menu\\helpSpeedTraps.png";
		public const String TOOLS_HELP_PATH				= "menu\\helpTools.png";
		public const String FAVORITES_HELP_PATH			= "menu\\helpFavorites.png";
		public const String VERSION_NUMBER_HELP_PATH		= "menu\\versionNumber.png";

		/// <summary>
		/// Most of these images have a small variant whose name adds "_small" before ".png".
		/// </summary>
		public const String ARRIVAL_PATH					= "app\\arrival.png";
		public const String ARRIVAL_SMALL_PATH			= "app\\arrival_small.png";
		public const String ARRIVING_BORDER_PATH			= "app\\Arriving_border.png";
		public const String ARRIVING_BORDER_SMALL_PATH	= "app\\Arriving_border_small.png";
		public const String BOARD_FERRY_PATH				= "app\\boardingFerry.png";
		public const String BOARD_FERRY_SMALL_PATH		= "app\\boardingFerry_small.png";
		public const String LEAVE_FERRY_PATH				= "app\\leavingFerry.png";
		public const String LEAVE_FERRY_SMALL_PATH		= "app\\leavingFerry_small.png";
		public const String NUMBERS_PATH					= "app\\numbers.png";
		public const String RADAR_PATH					= "app\\Radar.png";
		public const String SCALE_BIG_PATH				= "app\\scaleBig.png";
		public const String SCALE_SMALL_PATH				= "app\\scaleSmall.png";
		public const String BACKGROUND_PATH				= "app\\searchback.png";
		public const String GPS_DATA_BACKGROUND_PATH		= "app\\GPSDataBackground.png";
        public const String TITLE_TRIANGLE                = "app\\triangle.png";
		public const String COUPON_PATH					= "app\\cupon.png";
		public const String MAPA_RECOMMENDED_PATH			= "app\\recommended.png";
        public const String SKY_NIGHT                     = "app\\sky_night.png";
        //////////////////////////////////////////////////
		// ON_MAP_ICONS
		//////////////////////////////////////////////////
		public const String FDI_NEXT_PATH					= "onMap\\jumpToNext.png";
		public const String FDI_PREV_PATH					= "onMap\\jumpToPrev.png";
		public const String ZOOM_BUTTON_PATH				= "onMap\\ZoomButton.png";
		public const String LOAD_ICON_PATH_1				= "app\\loadIcon01.png";  // loading from MapScreen
		public const String LOAD_ICON_PATH_2				= "app\\loadIcon02.png";
		public const String LOAD_ICON_PATH_3				= "app\\loadIcon03.png";
		public const String LOAD_ICON_PATH_4				= "app\\loadIcon04.png";
		public const String ARROW_PATH					= "onMap\\arrow.png";
		public const String ARROW_3D_PATH					= "onMap\\3DArrow.png";
		public const String FLAG_SHADOW_PATH				= "onMap\\flag_shadow.png";
		public const String END_FLAG_PATH					= "onMap\\flagEnd.png";
		public const String START_FLAG_PATH				= "onMap\\flagStart.png";
		public const String PIN_POI_PATH					= "onMap\\pin_blue.png";
		public const String PIN_FAVORITE_PATH				= "onMap\\pin_favorite.png";
		public const String PIN_GEO_PATH					= "onMap\\pin_green.png";
		public const String PIN_POI_SELECTED_PATH			= "onMap\\pin_red.png";
		public const String PIN_SHADOW_PATH				= "onMap\\pin_shadow.png";
		/// <summary>
		/// PIN_NUMBERS_PATH further down holds this same path as a separate constant.
		/// </summary>
		public const String PINS_NUMBERS_PATH				= "onMap\\pinsNumbers.png";
		public const String SOUTH_ARROW_PATH				= "onMap\\sArrow.png";
		public const String NORTH_ARROW_PATH              = "onMap\\nArrow.png";
		public const String WEST_ARROW_PATH               = "onMap\\wArrow.png";
        public const String EAST_ARROW_PATH               = "onMap\\eArrow.png";
        /// <summary>
        /// The 3D arrow files add a "3d_" prefix to the name of the matching flat arrow.
        /// </summary>
        public const String NORTH_3D_ARROW_PATH           = "onMap\\3d_nArrow.png";
        public const String SOUTH_3D_ARROW_PATH           = "onMap\\3d_sArrow.png";
        public const String EAST_3D_ARROW_PATH            = "onMap\\3d_eArrow.png";
        public const String WEST_3D_ARROW_PATH            = "onMap\\3d_wArrow.png";
        public const String SKY_3D_PATH                   = "app\\sky.png";

        //////////////////////////////////////////////////
		public const String NEXT_TURN_ARROW_PATH			= "onMap\\nextTurnArrow.png";
		public const String NO_MAP_DATA_PATH				= "onMap\\noMapData.png";
		//////////////////////////////////////////////////
		// NOTIFICATIONS_MSGS_IMAGES
		//////////////////////////////////////////////////
		public const String LED_GRAY_PATH					= "notifications\\ledgray.png";
		/// <summary>
		/// LED_GRAY_PATH (declared just above) and these three LED images all sit under
		/// "notifications\\".
		/// </summary>
		public const String LED_GREEN_PATH				= "notifications\\ledgreen.png";
		public const String LED_RED_PATH					= "notifications\\ledred.png";
		public const String LED_SIMULATOR_PATH			= "notifications\\ledsimulation.png";
		/// <summary>
		/// The speed camera icons for the map come in a directional version and a "noDir" version.
		/// </summary>
		public const String SPEED_TRAP_ICON_ON_MAP_SCREEN_PATH = "onMap\\speedCamera_small.png";
		public const String SPEED_TRAP_NO_DIR_ICON_ON_MAP_SCREEN_PATH             = "onMap\\speedCamera_noDir_small.png";
		public const String SPEED_TRAP_ICON_ON_RADAR_SCREEN_NEAR_DISTANCE_PATH    = "notifications\\speedCamera_icon.png";
		public const String SPEED_TRAP_ICON_ON_RADAR_SCREEN_PATH                  = "onMap\\speedCamera.png";
		public const String CURRENT_SPEED_ICON_ON_RADAR_SCREEN_PATH    = "notifications\\currentSpeed_icon.png";
		//////////////////////////////////////////////////
		public const String PIN_NUMBERS_PATH              = "onMap\\pinsNumbers.png";
		public const String WEATHER_NUMBERS_PATH			= "onMap\\numbersWeather.png";
		public const String NO_WEATHER_PATH				= "onMap\\noWeather.png";
		public const String WIND_ARROWS_PATH				= "onMap\\arrowsWind.png";
		/// <summary>
		/// DEFAULT_WEATHER_PATH follows the day naming pattern: ON_MAP_FOLDER_SUFFIX + "01" +
		/// DAY_IMAGE_SUFFIX gives "onMap\\01_day.png".
		/// </summary>
		public const String DEFAULT_WEATHER_PATH			= "onMap\\01_day.png";
		public const String MPH_UNIT_IMAGE_PATH			= "onMap\\mph.png";
		public const String KPH_UNIT_IMAGE_PATH			= "onMap\\kph.png";
		public const String ON_MAP_FOLDER_SUFFIX			= "onMap\\";
		public const int    LAST_DUPLICATE_WEATHER_ICON_INDEX = 3;
		//////////////////////////////////////////////////////////
		public const int    START_DAY_HOUR = 6;
		public const int    END_DAY_HOUR = 18;
		/// <summary>
		/// Both suffixes already end in ".png", so "01" + NIGHT_IMAGE_SUFFIX is a complete file
		/// name, "01_night.png".
		/// </summary>
		public const String DAY_IMAGE_SUFFIX = "_day.png";
		public const String NIGHT_IMAGE_SUFFIX = "_night.png";
		//////////////////////////////////////////////////////////
		public const String TOTAL_DISTANCE_LEFT_PATH = "notifications\\distanceLeft_icon.png";
		/// <summary>
		/// The night variants add "_night" before ".png" to the day icon name.
		/// </summary>
		public const String TOTAL_TIME_LEFT_PATH     = "notifications\\timeLeft_icon.png";
        public const String TOTAL_TIME_LEFT_NIGHT_PATH = "notifications\\timeLeft_icon_night.png";
        public const String TOTAL_DISTANCE_LEFT_NIGHT_PATH = "notifications\\distanceLeft_icon_night.png";

		//////////////////////////////////////////////////
		/// MENU FRIENDLY IDS
		//////////////////////////////////////////////////
        public const string MENU_FAVORITES_1_PATH         = "menu\\favorite_F01.png";
        /// <summary>
        /// Each of the four menus has three images, numbered F01 to F03.
        /// </summary>
        public const string MENU_FAVORITES_2_PATH         = "menu\\favorite_F02.png";
        public const string MENU_FAVORITES_3_PATH         = "menu\\favorite_F03.png";
        public const string MENU_MAP_1_PATH               = "menu\\map_F01.png";
        public const string MENU_MAP_2_PATH               = "menu\\map_F02.png";
        public const string MENU_MAP_3_PATH               = "menu\\map_F03.png";
        public const string MENU_SEARCH_1_PATH            = "menu\\search_F01.png";
        public const string MENU_SEARCH_2_PATH            = "menu\\search_F02.png";
        public const string MENU_SEARCH_3_PATH            = "menu\\search_F03.png";
        public const string MENU_SETTING_1_PATH           = "menu\\settings_F01.png";
        public const string MENU_SETTING_2_PATH           = "menu\\settings_F02.png";
        public const string MENU_SETTING_3_PATH           = "menu\\settings_F03.png";
        //////////////////////////////////////////////////
		public const int    INTERNAL_GPS = 2;
		public const int    EXTERNAL_GPS = 1;

		/////////////////////////////////////////////////
        public const int SPEED_TRAPS_REQUEST_RADIUS = 7250; //7.25 km radius from location to search on server
        public const int RADAR_SCREEN_SPEED_TRAP_REGION_HEIGHT = 2000; //The mark will be display only in "button" zone of 2 kilometers S-N    
        /// <summary>
        /// SPEED_TRAPS_TIME_BEFORE_REQUEST is 15 seconds.
        /// </summary>
        public const int SPEED_TRAPS_TIME_BEFORE_REQUEST = 15; //It's in seconds.
        /// <summary>
        /// 3625 is also held in SPEED_TRAPS_DISTANCE_BEFORE_REQUEST_IN_METERS above, as its own
        /// literal. It is half of the 7250 m request radius.
        /// </summary>
        public const int SPEED_TRAPS_DISTANCE_BEFORE_REQUEST = 3625; //speed at 45 mph for 15 secs (approx) (26.816)*15
        /// <summary>
        /// 30 s is the same value as SPEED_TRAPS_ALARM_TIME_IN_SECS above.
        /// </summary>
        public const int SPEED_TRAPS_ALARM_IN_ADVANCE_TIME = 30; //It's in seconds.
        public const int SPEED_TRAPS_ALARM_TIME = 5; //It's in seconds.
        public const int SPEED_TRAPS_MIN_SPEED_FOR_ALARM = 6;
        /// <summary>
        /// 600000 ms repeats SPEED_TRAPS_TIME_STAMP_RESET_IN_MSECS above.
        /// </summary>
        public const int SPEED_TRAPS_TIME_STAMP_RESET = 10 * 60 * 1000; //it's in msec
        /// <summary>
        /// In km/h: 2.78 m/s × 3.6 ≈ 10 km/h.
        /// </summary>
        public const double SPEED_LIMIT_TO_SHOW_ADS = 2.78;//m/s i.e . 6 mpm // old = 6; This is the speed over which the MISCELLANEOUS will be didplayed. (repaint at this stage)
        /// <summary>
        /// 5.56 m/s is twice SPEED_LIMIT_TO_SHOW_ADS: 5.56 × 3.6 ≈ 20 km/h.
        /// </summary>
        public const double SPEED_LIMIT_TO_ALLOW_RADAR_REPORTS = 5.56;//m/s i.e . 12 mpm  //old = 12;
        /// <summary>
        /// The default country and state are English names, matched as text.
        /// </summary>
        public const string COUNTRY_DEFAULT_USA = "USA";
        public const string STATE_DEFAULT_ALABAMA = "Alabama";
		/////////////////////////////////////////////////
        public const string REPORT_SPEED_CAMERA_DIRECTION_FORWARD = "Forward";
		/// <summary>
		/// The camera type codes are one-letter strings, while the two directions are whole words.
		/// </summary>
		public const string REPORT_SPEED_CAMERA_DIRECTION_BACKWARD = "Backward";
		public const string REPORT_SPEED_CAMERA_TYPE_FIXED = "F";
		public const string REPORT_SPEED_CAMERA_TYPE_MOBILE = "M";
		public const string REPORT_SPEED_CAMERA_TYPE_CANCEL = "C";
		/////////////////////////////////////////////////
        public const double KM2MILE = 0.6;
        //////////////////////////////////////////////////
        /// SCREEN SCROLL BAR
        //////////////////////////////////////////////////
        public const double SCROLLBAR_WIDTH_AS_PERCENT_OF_SCREEN_MIN_DIM = 0.0625;
        /// <summary>
        /// 500 Km
        /// </summary>
        public const int SCALE_PINNED_ITEM_NOT_SHOWN_ON_MAP = 500000;
        //////////////////////////////////////////////////
        /// TEXTBOX VALIDATION
        //////////////////////////////////////////////////
        public const byte ALL_CHARS = 0;
        /// <summary>
        /// The textbox validation modes are bytes 0 to 3, with ALL_CHARS at 0 meaning no
        /// restriction.
        /// </summary>
        public const byte DIGITS = 1;
        public const byte SIGNED_DIGITS = 2;
        public const byte PHONE_VALIDATION = 3;
        //////////////////////////////////////////////////

        static Consts()
        {
            // The first module of the running assembly gives the full path of the program file,
            // and the folders below are derived from it.
            string applicationFile = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            // Cutting after the last separator keeps the trailing separator. For example,
            // "\Apps\Nav\nav.exe" becomes "\Apps\Nav\". If no separator were found, LastIndexOf
            // would return -1, the cut would start and end at 0, and the folder would be the empty
            // string.
            APPLICATION_DIR = applicationFile.Substring(0, applicationFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            // Each content folder ends with a separator, so a file name can be appended directly,
            // as in BRAND_IMAGES_DIR + BRAND_LOGO_PORTRAIT_FILE + IMAGE_FILE_EXTENSION.
            BRAND_IMAGES_DIR = APPLICATION_DIR + "Brand" + Path.DirectorySeparatorChar;
            WEATHER_PROVIDER_IMAGE_DIR = APPLICATION_DIR + "Weather" + Path.DirectorySeparatorChar;
            SOUNDS_DIR = APPLICATION_DIR + "sound_normal" + Path.DirectorySeparatorChar;
            SPONSORSHIP_DIR = APPLICATION_DIR + "Sponsorship" + Path.DirectorySeparatorChar;
            ADS_TEMP_DIR = APPLICATION_DIR + "AdsTemp" + Path.DirectorySeparatorChar;
            // Passing false for useUserOverride makes the en-US format ignore the user's regional
            // settings. The culture is created here rather than taken from
            // CultureInfo.GetCultureInfo, so its NumberFormat can be written to.
            RenvavoNumberFormat = new CultureInfo("en-US", false).NumberFormat;
            // The decimal separator is set to a dot outright, so numbers formatted or parsed with
            // this format always use a dot, matching DEC_POINT_CHAR.
            RenvavoNumberFormat.NumberDecimalSeparator = ".";
        }
	}
}
