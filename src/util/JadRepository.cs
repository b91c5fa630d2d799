/*
 * Reads named settings from a text file next to the running assembly. getInstance lazily creates
 * one shared instance and works out the file path once. Each typed getProperty overload then calls
 * getAppProperty, which rescans the whole file for a line of the form "key: value". The caller's
 * default is returned when no path is set, the key is absent, or the file cannot be read. The
 * string members are the keys callers pass in.
 */
namespace com.renvavo.util {
	
	using System;
	using System.IO;
	using System.Reflection;
	
	public class JadRepository {
		
		
		/// <summary>
		/// Shared instance; it stays null until the first getInstance call.
		/// </summary>
		private static JadRepository jadRepository = null;
		
		/// <summary>
		/// Set in the same step as the instance; each getProperty overload returns its default
		/// while this is null.
		/// </summary>
		private static String jadFileName = null;
		
		/// <summary>
		/// Background image should be printed to the map.
		/// </summary>
		public const String IS_BACKGROUND_IMAGE = "is-background_image";
		
		public const String IS_RTTI = "is-rtti";
		public const String BRAND_ID = "brand-id";
		public const String AMAZE_DEBUG = "amaze-debugMode";
		public const String STROAGE_API = "amaze-storageapi";
		public const String DEVICE_BRAND = "Dev-Brand";
		public const String USER_NAME = "LN-AMAZE-USER";
		public const String PASSWORD = "LN-AMAZE-PASSWORD";
		
		// In-device
		public const String GPS_TYPE = "gps-type";
		public const String FONT_SIZE = "Font-Size";
		public const String REAL_WIDTH = "real-width";
		public const String REAL_HEIGHT = "real-height";
		public const String RASTER_SUPPORT = "raster-support";
		public const String THEME = "theme";
		
		
		/// <summary>
		/// Transparent rotation support
		/// </summary>
		public const String isTransparentRotationSupported = "isTransparentRotationSupported";
		public const String USE_RESTRICTED_AREA = "use-restricted-area";
		
		public const String PROVIDERS_LOGOS_SIZE = "providers-logos-size";
		public const String NUMBER_OF_MAX_COORDINATE = "number-of-max-coordinate";
		public const String SOUNDS_ASCII_WEIGHT = "sounds-weight";
		public const String NUMBER_OF_MAX_FAVORITE = "number-of-max-favorite";
		public const String COMPATIBLE_VERSION = "compatible-version";
		public const String DEVICE_ID = "device-id";
		
		
		/// <summary>
		/// Torch supported 
		/// </summary>
		public const String TOG_LIGHTS = "togg-light-supp";
		public const String IS_NEED_FLASHING = "is-need-flashing";
		
		/// <summary>
		/// Server URL 
		/// </summary>
		public const String LN_URL = "LN-URL";
		public const String IS_WEATHER = "is-weather";
		public const String IS_URL_STREAMING = "is-url-streaming";
		public const String IS_FERRY = "is-ferry";
		public const String IS_BIG_SCALE = "is-big-scale";
		/// <summary>
		/// Unlike the const keys, this is a static field, so callers read its current value at run
		/// time and it can be reassigned.
		/// </summary>
		public static String IS_JPEG_SUPPORTED = "is-jpeg-supported";
		
		/// <summary>
		///  JPEG support level
		/// </summary>
		public static String JPEG_SUPPORT_LEVEL = "jpeg-support-level";
		public const String IS_HEBREW_OK = "hebrew-ok";
		public const String MSISDN = "msisdn";
		public const String IS_MULTIPLE_SEND_SMS = "is-multiple-send-sms";
		
		public const String MIDLET_VERSION = "MIDlet-Version";
		
		/// <summary>
		/// Zoom-in-3D
		/// </summary>
		public static String ZOOM_IN_IN_3D = "zoom-in-in-3d";
		public const String DEFAULT_ROTATION_QUALITY = "default-rotation-quality";
		
		
		/// <summary>
		/// Enable GPS 
		/// </summary>
		public const String SUPPORT_ENABLER_GPS = "supp-enabler-gps";
		
		/// <summary>
		/// Bluetooth Read mode
		/// </summary>
		public const String BLUETOOTH_READ_MODE = "bluetooth-read-mode";
		
		/// <summary>
		/// Few settings for garbage collection .
		/// </summary>
		public static String ACTIVATE_GC_RATIO = "activate_gc_ratio";
		public static String ACTIVATE_GC_TICKS = "activate_gc_ticks";
		public const String IS_ROUND_RECT_EXTRA_PIXEL = "is-round-rect-extra-pixel";
		public static String IS_TAR_SUPPORT = "is_tar_support";
		public static String IS_FULL_HISTORY = "is_full_history";
		
		public const String IS_STORE_MAIN_MENU_IMAGES = "is-store-main-menu-images";
		
		public static String IS_TOUCH_MODE = "is-touch-mode";
		public const String IS_SUPPORT_SPONSORSHIP = "is-support-sponsorship";
		public const String IS_SUPPORT_ADVERTISEMENT = "is-support-advertisement";
		public const String ACTIONS_COUNT_TO_REPORT_RMS = "actions-count-to-report-rms";
		
		
		public const String ADVERTISEMENTS_COUNT_TO_REQUEST = "advertisements-count-to-request";
		
		/// <summary>
		/// Country selected by user, unless it is the default country.
		/// </summary>
		public static String DEFAULT_COUNTRY = "default-country";
		public const String COUNT_NON_DEFAULT_COUNTRY_SELECTIONS = "count-non-default-country-selections";
		
		/// <summary>
		/// Encoding of all resources such as jpegs and languages without specifying encoding.
		/// (e.g., ArabicEng.lang)
		/// </summary>
		public static String DEFAULT_RESOURCES_ENCODING = "default-resources-encoding";
		public const String IS_DISPLAY_SOUND_ICON = "is-display-sound-icon";
		public static String HEB_ENGLISH_FIX = "heb-english-fix";
		
		/// <summary>
		/// private constructor for singleton impl.
		/// </summary>
		private JadRepository () {
		}
		
		
		/// <summary>
		/// The first call creates the instance and derives the file path; every later call returns
		/// that same object without touching the path.
		/// </summary>
		public static JadRepository getInstance () {
			if (jadRepository == null) {
				jadRepository = new JadRepository ();
				
				String fullModulePath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
				// The module path is cut before its last dot, dropping the dot, and "jad.ini" is
				// appended: "C:\app\Nav.exe" becomes "C:\app\Navjad.ini". A path with no dot makes
				// LastIndexOf return -1, and Substring then throws.
				jadFileName = fullModulePath.Substring(0, fullModulePath.LastIndexOf('.'))+ "jad.ini";
			}
			return jadRepository;
		}
		
		/// <summary>
		/// A value such as "number-of-max-favorite: 20" yields 20. int.Parse throws on non-numeric
		/// text, and nothing here catches that.
		/// </summary>
		public int getProperty (String propName, int defVal) {
			if (jadFileName == null) {
				return defVal;
			}
			
			String val = getAppProperty (propName);
			if (val != null) {
				return int.Parse(val);
			}
			else {
				return defVal;
			}
		}
		/// <summary>
		/// Boolean.Parse accepts "true" or "false" in any letter case; text such as "1" or "yes"
		/// throws.
		/// </summary>
		public bool getProperty (String propName, bool defVal) {
			if (jadFileName == null) {
				return defVal;
			}
			
			String val = getAppProperty (propName);
			if (val != null) {
				return Boolean.Parse(val);
			}
			else {
				return defVal;
			}
		}
		/// <summary>
		/// Returns the raw text after the key prefix, so an empty value yields an empty string
		/// rather than the default.
		/// </summary>
		public String getProperty (String propName, String defVal) {
			if (jadFileName == null) {
				return defVal;
			}
			
			String val = getAppProperty (propName);
			if (val != null) {
				return val;
			}
			else {
				return defVal;
			}
		}
		
		/// <summary>
		/// Read application property from JAD (.ini)  file ...
		/// </summary>
		/// <param name="propName"></param>
		protected String getAppProperty (String propName) {
			String val = null;
			
			try {
				// The key must be followed by exactly a colon and one space. "key:value" or "key :
				// value" does not match, and the default is then used.
				String propPrefix = propName + ": ";
				using (StreamReader bis = new StreamReader (jadFileName)) {
					String line;
					while ((line = bis.ReadLine()) != null) {
						// Trimming lets the key be indented and strips trailing spaces from the
						// value.
						line = line.Trim();
						// The first matching line wins; later duplicates of the same key are
						// ignored.
						if (line.StartsWith(propPrefix)) {
							val = line.Substring(propPrefix.Length);
							break;
						}
					}
				}
				return val;
			}
			catch (Exception) {
				return null;
			}
		}
		
	}
}
