/*
 * Builds the '#'-separated text of LLP requests and turns the server's LLP answers into
 * ParsedResponse objects for DataManager. Request builders append tokens to a StringBuilder,
 * usually a four-letter record code and then the header from headerRequestParams2LLP, and most of
 * them advance the shared m_HeaderRequest.RequestId once their text is made. Answers come in
 * through handleResponse. It tokenizes the buffer and has handleCommAnswer read, in order, the
 * RSMR record, any RSSE or RSAP records and one body record whose parser is picked through
 * m_responseCodesHash and, for RSII, through the request code. Every parser reads from the same
 * tokenizer position, so each must take tokens in exactly the order and number the answer lays
 * them out; the skip calls keep them in step. Several parsers also write straight into DataManager
 * state, such as credentials, the session id, route totals, advertisements and weather records.
 */
namespace com.renvavo.amaze.engine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using com.renvavo.amaze.dataitems;
	using com.renvavo.amaze.datatypes;
	using com.renvavo.amaze.multimedia.image;
	using com.renvavo.util;
	
	/// <summary>
	/// Sends nothing itself: the builders return text or a CommRequest, except addMapPagesRequests,
	/// which queues its own CommRequests through dataManager.addRequest, and the parsers work on an
	/// answer that has already arrived.
	/// </summary>
	public class LLPManager
	{
		
		/// <summary>
		/// Kinds of parsed result handed to DataManager. Record codes reach only the values
		/// registered in setResponseCodeHash; parseRoute, parseRSII and the weather, speed trap,
		/// sponsorship and advertisement parsers pick some of the other values directly, and the
		/// NOTIFY, CONFIRM and remaining values are not produced by this class.
		/// </summary>
		public enum Response
		{
			
			RESPONSE_SET_MAIN_RESPONSE = 1,
			RESPONSE_SET_APPLICATION_RESPONSE = 2,
			RESPONSE_SET_MAP = 3,
			RESPONSE_SET_FORMATTED_ROUTE = 4,
			RESPONSE_SET_LOCATION = 5,
			RESPONSE_SET_AUTHENTICATION = 6,
			RESPONSE_SET_PROVISION = 7,
			RESPONSE_SET_INFORMATION_CATEGORY = 8,
			RESPONSE_SET_INFORMATION = 9,
			RESPONSE_SET_GEO_CODE = 10,
			RESPONSE_SET_GEO_ITEMS = 11,
			RESPONSE_SET_PERMISSION_LIST = 12,
			RESPONSE_SET_LANDMARK_LIST = 13,
			RESPONSE_SET_FAVORITE_CATEGORIES_LIST = 14,
			RESPONSE_SET_USER_SETTING_LIST = 15,
			RESPONSE_SET_USER_DETAILS = 16,
			RESPONSE_SET_RESOURCE = 17,
			RESPONSE_SET_COORDINATE = 18,
			RESPONSE_SET_SESSION = 19,
			RESPONSE_SET_UNFORMATTED_ROUTE = 20,
			NOTIFY_SOUND_SAVE_FINISHED = 21,
			NOTIFY_AUDIO_VIDEO_GET_FINISHED = 22,
			NOTIFY_AUDIO_VIDEO_GET_FAILED = 23,
			RESPONSE_SET_WEATHER_SYNOP = 24,
			RESPONSE_SET_MORE_INFORMATION = 25,
			RESPONSE_SET_SPONSORSHIP = 26,
			RESPONSE_SET_ADVERTISEMENT = 27,
			RESPONSE_IMAGE_ARRIVED = 28,
			RESPONSE_SET_REPORT = 29,
			RESPONSE_SET_GPS_SCAN_ENDED = 30,
			CONFIRM_SOUNDS_DOWNLOAD = 31,
			CONFIRM_UPDATE_BRAND_DATA_AND_COUNTRIES = 32,
			CONFIRM_UPDATE_BRAND_VERSION_DATA_AND_COUNTRIES = 33,
			HIDE_UPDATE_DATA_MESSAGE = 34,
			NOTIFY_SOUND_GET_FAILED = 35,
			ADS_VIDEO_AUDIO_READY = 36,
			SPONSOR_AUDIO_READY = 37,
			SPONSOR_VIDEO_READY = 38,
			NOTIFY_SPONSOR_IMAGE_SAVED = 39,
			NOTIFY_BRAND_IMAGE_SAVED = 40,
			RESPONSE_SET_SPEED_TRAPS = 41,
			RESPONSE_SET_SPEED_TRAPS_FOR_MAP = 42,
			NOTIFY_MAP_PINS_UPDATED = 43,
			NOTIFY_SPEED_TRAP_PERMISSION = 45,
			NOTIFY_ONLINE_ADD_DISPLAY = 46,
			NOTIFY_PREMIUM_PARSED = 47
		}
		
		/// <summary>
		/// Per-request header values written out by headerRequestParams2LLP. The class keeps a
		/// single instance, so each builder overwrites the provider and grid left by the previous
		/// one before writing them; ResponseDatumId is only ever set to 0, in the constructor.
		/// </summary>
		public struct HeaderRequest
		{
			/// <summary>
			/// Advanced by most builders after their text is made, and once per page in
			/// addMapPagesRequests, so consecutive requests carry rising ids; buildOneMapRequest
			/// and buildLLPOneRouteRequest also copy it onto the page they describe.
			/// </summary>
			public int RequestId;
			public string RequestProviderId;
			public byte ResponseGridId;
			public byte ResponseDatumId;
		}
		
		/// <summary>
		/// Source of the user settings and search state the builders read, and the receiver of
		/// parsed results through commNotify; several parsers also write into it directly.
		/// </summary>
		private DataManager dataManager;
		
		public const int ROUTE_BLOCK_SIZE = 7;

		/// <summary>
		/// Resource ids sent in RQRS and read back from RSRS: the LLPConstants ids under the names
		/// the data manager uses. 0 is the empty entry both resource tables start with.
		/// </summary>
		public const int LLP_RESOURCE_NULL = 0;
		public const int LLP_RESOURCE_ID_ABOUT = LLPConstants.LLP_RESOURCE_ABOUT_ID;
		public const int LLP_RESOURCE_ID_TERMS_OF_USE = LLPConstants.LLP_RESOURCE_TERMS_ID;
		public const int LLP_RESOURCE_COUNTRY_CODE = LLPConstants.LLP_RESOURCE_COUNTRIES_ID;
		public const int LLP_RESOURCE_AERIAL_MAP = LLPConstants.LLP_RESOURCE_HELP_AERIAL_MAP_ID;
		public const int LLP_RESOURCE_AERIAL_MAP_PROVIDER = LLPConstants.LLP_RESOURCE_AERIAL_MAP_PROVIDER_ID;
		public const int LLP_RESOURCE_VECTOR_MAP = LLPConstants.LLP_RESOURCE_HELP_VECTOR_MAP_ID;
		public const int LLP_RESOURCE_MAP_SCALE = LLPConstants.LLP_RESOURCE_HELP_ZOOM_ID;
		public const int LLP_RESOURCE_ID_SUPPORTED_LANGUAGES = LLPConstants.LLP_RESOURCE_SUPPORTED_LANGUAGES_ID;
		public const int LLP_RESOURCE_ID_GET_VERSION = LLPConstants.LLP_RESOURCE_VERSION_COMMAND_ID;
		public const int LLP_RESOURCE_ID_GET_SYSTEM_MESSAGE = LLPConstants.LLP_RESOURCE_GET_SYSTEM_MESSAGE_ID;
		public const int LLP_RESOURCE_ID_DICTIONARY = LLPConstants.LLP_RESOURCE_DICTIONARY_ID;
		public const int LLP_RESOURCE_ID_SEARCH_ALL_HELP = LLPConstants.LLP_RESOURCE_SEARCH_ALL_HELP_ID;
		public const int LLP_RESOURCE_ID_ROUTE_ALL_HELP = LLPConstants.LLP_RESOURCE_ROUTE_ALL_HELP_ID;
		public const int LLP_RESOURCE_ID_MAP_ALL_HELP = LLPConstants.LLP_RESOURCE_MAP_ALL_HELP_ID;
		public const int LLP_RESOURCE_ID_TOOLS_ALL_HELP = LLPConstants.LLP_RESOURCE_TOOLS_ALL_HELP_ID;
		public const int LLP_RESOURCE_ID_POI_SEARCH_ALL_HELP = LLPConstants.LLP_RESOURCE_POI_SEARCH_ALL_HELP_ID;
		public const int LLP_RESOURCE_ID_SEARCH_ADDRESS_HELP = LLPConstants.LLP_RESOURCE_SEARCH_ADDRESS_HELP_ID;
		public const int LLP_RESOURCE_ID_SEARCH_IN_CITY_HELP = LLPConstants.LLP_RESOURCE_SEARCH_IN_CITY_HELP_ID;
		public const int LLP_RESOURCE_ID_SEARCH_AROUND_FAVORITE_HELP = LLPConstants.LLP_RESOURCE_SEARCH_AROUND_FAVORITE_HELP_ID;
		public const int LLP_RESOURCE_ID_SEARCH_GOLDEN_PAGES_HELP = LLPConstants.LLP_RESOURCE_SEARCH_GOLDEN_PAGES_HELP_ID;
		public const int LLP_RESOURCE_ID_ROUTE_NEW_HELP = LLPConstants.LLP_RESOURCE_SEARCH_NEW_ROUTE_HELP_ID;
		public const int LLP_RESOURCE_ID_ROUTE_SETTINGS_HELP = LLPConstants.LLP_RESOURCE_ROUTE_SETTINGS_HELP_ID;
		public const int LLP_RESOURCE_ID_COUNTRY_CHANGE_HELP = LLPConstants.LLP_RESOURCE_CHANGE_COUNTRY_HELP_ID;
		public const int LLP_RESOURCE_ID_LANGUAGE_CHANGE_HELP = LLPConstants.LLP_RESOURCE_CHANGE_LANGUAGE_HELP_ID;
		public const int LLP_RESOURCE_ID_RESULTS_ADDRESS_HELP = LLPConstants.LLP_RESOURCE_RESULTS_ADDRESS_HELP_ID;
		public const int LLP_RESOURCE_ID_RESULTS_IN_CITY_HELP = LLPConstants.LLP_RESOURCE_RESULTS_IN_CITY_HELP_ID;
		public const int LLP_RESOURCE_ID_RESULTS_AROUND_FAVORITE_HELP = LLPConstants.LLP_RESOURCE_RESULTS_AROUND_FAVORITE_HELP_ID;
		public const int LLP_RESOURCE_ID_RESULTS_GOLDEN_PAGES_HELP = LLPConstants.LLP_RESOURCE_RESULTS_GOLDEN_PAGES_HELP_ID;
		public const int LLP_RESOURCE_ID_RESULTS_ROUTE_INSTRUCTIONS_HELP = LLPConstants.LLP_RESOURCE_RESULTS_ROUTE_INSTRUCTIONS_HELP_ID;
		public const int LLP_RESOURCE_ID_RESULTS_FAVORITES_HELP = LLPConstants.LLP_RESOURCE_RESULTS_FAVORITES_HELP_ID;
		public const int LLP_RESOURCE_ID_VECTOR_MAP_PROVIDER = LLPConstants.LLP_RESOURCE_VECTOR_MAP_PROVIDER_ID;
		public const int LLP_RESOURCE_ID_DICTIONARY_VERSION = LLPConstants.LLP_RESOURCE_DICTIONARY_VERSION_ID;
		public const int LLP_RESOURCE_DEFAULT_COORDS = LLPConstants.LLP_RESOURCE_DEFAULT_COORD_ID;
		public const int LLP_RESOURCE_ID_PROVIDER_CLASSIFICATION_LIST = LLPConstants.LLP_RESOURCE_PROVIDER_CLASSIFICATION_LIST_ID;
		public const int LLP_RESOURCE_GET_AREA_LIST = LLPConstants.LLP_RESOURCE_AREA_LIST_ID;
		public const int SOUND_URL = LLPConstants.LLP_RESOURCE_SOUNDS_URL_ID;
		public const int LLP_RESOURCE_BRAND_DATA = LLPConstants.LLP_RESOURCE_BRANDID_DATA_ID;
		public const int LLP_RESOURCE_SUPPORTED_SOUNDS = LLPConstants.LLP_RESOURCE_SUPPORTED_SOUND_LANGUAGES_ID;
		public const int LLP_RESOURCE_ID_SUPPORTED_LANGUAGES_VERSION = LLPConstants.LLP_RESOURCE_LANGUAGES_VERSION_ID;
		public const int LLP_RESOURCE_ID_SUPPORTED_SOUNDS_VERSION = LLPConstants.LLP_RESOURCE_SUPPORTED_SOUND_VERSION_ID;
		public const int LLP_RESOURCE_ID_WEATHER_HELP = LLPConstants.LLP_RESOURCE_WEATHER_HELP_ID;
		public const int LLP_RESOURCE_ID_RESULTS_WEATHER_HELP = LLPConstants.LLP_RESOURCE_WEATHER_RESULTS_HELP_ID;
		public const int LLP_RESOURCE_HYBRID_MAP = LLPConstants.LLP_RESOURCE_HELP_HYBRID_MAP_ID;
		public const int LLP_RESOURCE_RASTER_MAP = LLPConstants.LLP_RESOURCE_HELP_RASTER_MAP_ID;
		public const int LLP_RESOURCE_ID_TBT_NAVIGATION_HELP = LLPConstants.LLP_RESOURCE_TBT_NAVIGATION_HELP_ID;
		public const int LLP_RESOURCE_ID_REGIONAL_SETTINGS_HELP = LLPConstants.LLP_RESOURCE_REGIONAL_SETTINGS_HELP_ID;
		public const int LLP_RESOURCE_ID_MAP_REGIONAL_SETTINGS_HELP = LLPConstants.LLP_RESOURCE_MAP_REGIONAL_SETTINGS_HELP_ID;
		public const int LLP_RESOURCE_ID_SMS_SETTINGS_HELP = LLPConstants.LLP_RESOURCE_SMS_SETTINGS_HELP_ID;
		public const int LLP_RESOURCE_ID_BLUETOOTH_SCAN_HELP = LLPConstants.LLP_RESOURCE_BLUETOOTH_SCAN_HELP_ID;
		public const int LLP_RESOURCE_ID_LOGIN = LLPConstants.LLP_RESOURCE_LOGIN_ID;
		public const int LLP_RESOURCE_ID_GENERAL_SETTINGS_HELP = LLPConstants.LLP_RESOURCE_GENERAL_SETTINGS_HELP_ID;
		public const int LLP_RESOURCE_ID_GPS_STATS_HELP = LLPConstants.LLP_RESOURCE_GPS_STATS_HELP_ID;
		public const int LLP_RESOURCE_ID_CONSTELLATION_HELP = LLPConstants.LLP_RESOURCE_CONSTELLATION_HELP_ID;
		public const int LLP_RESOURCE_ID_SATELLITE_SIGNALS_HELP = LLPConstants.LLP_RESOURCE_SATELLITE_SIGNALS_HELP_ID;
		public const int LLP_RESOURCE_ID_REGISTRATION_RULES = LLPConstants.LLP_REGISTRATION_RULES_HELP_ID;
		public const int RESOURCE_SOUND_VERSION = LLPConstants.LLP_RESOURCE_SOUND_FILE_VERSION_ID;
		public const int LLP_RESOURCE_ID_URL_FOR_DOWNLOAD = LLPConstants.LLP_RESOURCE_DOWNLOAD_URL_ID;
		public const int LLP_RESOURCE_URL_FOR_NEW_USER_CREATION = LLPConstants.LLP_RESOURCE_URL_FOR_NEW_USER_CREATION_ID;
		public const int LLP_RESOURCE_BRAND_VERSION = LLPConstants.LLP_RESOURCE_BRANDID_VERSION_ID;
		public const int LLP_RESOURCE_PROVISIONING_AND_PROMOTION = LLPConstants.LLP_RESOURCE_PROVISION_DATA_ID;
		public const int LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS = LLPConstants.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS_ID;
		public const int LLP_RESOURCE_BRAND_EXONYMS = LLPConstants.LLP_RESOURCE_EXONYMS_ID;
		public const int LLP_RESOURCE_PROVIDERS_RADIUS = LLPConstants.LLP_RESOURCE_PROVIDERS_RADIUS_ID;
		public const int LLP_RESOURCE_REGION_SERVER_URL = LLPConstants.LLP_RESOURCE_REGION_SERVER_URL_ID;
		public const int LLP_RESOURCE_ADVERTISEMENT_HELP = LLPConstants.LLP_RESOURCE_ADVERTISEMENT_HELP_ID;
		public const int LLP_RESOURCE_ID_RADAR_SCREEN_HELP = LLPConstants.LLP_RESOURCE_RADAR_SCREEN_HELP_ID;
		public const int LLP_RESOURCE_ID_PREMIUM_SERVICES_HELP = LLPConstants.LLP_RESOURCE_PREMIUM_HELP_ID;
		public const int LLP_RESOURCE_ID_COORDINATE_SCREEN_HELP = LLPConstants.LLP_RESOURCE_COORDINATE_SCREEN_HELP_ID;
		public const int LLP_RESOURCE_ID_SEARCH_WHITE_PAGES_HELP = LLPConstants.LLP_RESOURCE_SEARCH_WHITE_PAGES_HELP_ID;
		public const int LLP_RESOURCE_ID_SEARCH_WHITE_REVERSE_PAGES_HELP = LLPConstants.LLP_RESOURCE_SEARCH_REVERSE_WHITE_PAGES_HELP_ID;
		public const int LLP_RESOURCE_ID_RESULTS_WHITE_PAGES_HELP = LLPConstants.LLP_RESOURCE_RESULTS_WHITE_PAGES_HELP_ID;
		public const int LLP_RESOURCE_PREMIUM = LLPConstants.LLP_RESOURCE_PREMIUM_ID;
		/// <summary>
		/// Requested together with a new sound set and keyed by its own id; it takes the one
		/// LLPConstants id no other name here uses.
		/// </summary>
		public const int LLP_RESOURCE_ID_PREMIUM_NUMBER_ICONS = LLPConstants.LLP_RESOURCE_SOUND_FILES_NAMES_ID;

		/// <summary>
		/// Download kinds of the media GETs, equal to the CommRequest request types they are sent
		/// with.
		/// </summary>
		public const byte SOUNDS_ARCHIVE = CommRequest.COM_REQ_TYPE_AUDIO_TAR;
		public const byte ADS_AUDIO = CommRequest.COM_REQ_TYPE_AUDIO_AD;
		public const byte ADS_VIDEO = CommRequest.COM_REQ_TYPE_VIDEO_AD;
		public const byte SPONSOR_AUDIO = CommRequest.COM_REQ_TYPE_AUDIO_SPONSORSHIP;
		public const byte SPONSOR_VIDEO = CommRequest.COM_REQ_TYPE_VIDEO_SPONSORSHIP;
		public const byte FIELD_SPONSORSHIP_LOGO = CommRequest.COM_REQ_TYPE_SPONSOR_IMAGE;

		/// <summary>
		/// Route instruction modes: navigation asks for the coordinates and the unformatted
		/// directions, routing for the formatted directions (see buildLLPOneRouteRequest).
		/// </summary>
		public const int ROUTE_MODE_NAVIGATION = 0;
		public const int ROUTE_MODE_ROUTING = 1;
		/// <summary>
		/// Direction indexes asked for in navigation: all of them, from the first to an end index
		/// past any route's last direction. The end index must not be 0, or none are asked for.
		/// </summary>
		public const int ROUTE_INDEX_FROM_VALUE = 0;
		public const int ROUTE_INDEX_TO_VALUE = 9999;
		public const int DRIVING_DIRECTIONS_FORMATED = 1;
		/// <summary>
		/// First coordinate id of the route line that navigation asks for.
		/// </summary>
		public const int DRIVING_DIRECTIONS_NO_HEIGHT_COORDINATION = 0;

		/// <summary>
		/// Provisioning operations sent in RQPV: 2 accepts the full registration, 1 is the other
		/// operation a user can start.
		/// </summary>
		public const int IP_CONFIRM_OK = 2;
		public const int IP_CONFIRM_NOK = 1;

		/// <summary>
		/// Fields of the advertisement and sponsorship requests: the application id prefix of the
		/// criteria text, the country field of the query item, and the reply formats asked for.
		/// </summary>
		public const string FIELD_APPLICATION_ID = LLPConstants.ADV_APP_ID;
		public const int FIELD_COUNTRY = GeoItem.COUNTRY;
		public const string RESPONSE_FORMAT_TYPE_MIME = LLPConstants.MIME_TYPE;
		public const int RESPONSE_FORMAT_TYPE_SPONSORSHIP = LLPConstants.TYPE_SPONSORSHIP;

		/// <summary>
		/// File names the sponsor logos are saved under.
		/// </summary>
		public const string PORTRAIT_TO_SAVE = Consts.SPONSORSHIP_LOGO_FILE_PORTRAIT;
		public const string LANDSCAPE_TO_SAVE = Consts.SPONSORSHIP_LOGO_FILE_LANDSCAPE;
		
		/// <summary>
		/// Maps four-letter record codes to Response values. It is filled once in the constructor
		/// and read by handleCommAnswer and parseRSMR.
		/// </summary>
		private Hashtable m_responseCodesHash = null;
		
		/// <summary>
		/// A struct held in a field, so the assignments made through m_HeaderRequest.X change the
		/// stored value itself rather than a copy.
		/// </summary>
		private HeaderRequest m_HeaderRequest;
		
		/// <summary>
		/// Server total from the last RSII answer, set by parseRSII before it dispatches. The
		/// PoiItem branch and parseAdvertisement report it as the response's count instead of the
		/// number of items read.
		/// </summary>
		public int PoiTotalItemCount;
		
		/// <summary>
		/// Session id written into every RQMR header by buildLLPHeader. It keeps its initial value
		/// until an RSMR answer with the session flag set replaces it in parseRSMR.
		/// </summary>
		private string m_SessionID = "999";
		
		private string loadBalancerId = "999";
		
		public string LoadBalancerId {
			get { return loadBalancerId; }
			set { loadBalancerId = value; }
		}
		
		/// <summary>
		/// RequestId starts at 1 and the response datum at 0; provider and grid stay unset until
		/// the first headerRequestParams2LLP call. The code table has to exist before any answer is
		/// parsed, which is why it is built here.
		/// </summary>
		public LLPManager(DataManager newDataManager)
		{
			dataManager = newDataManager;
			
			m_HeaderRequest = new HeaderRequest();
			m_HeaderRequest.RequestId = 1;
			m_HeaderRequest.ResponseDatumId = 0;
			
			setResponseCodeHash();
		}
		
		/// <summary>
		/// This method converts a UTF8 coded byte array to locale
		/// </summary>
		/// <param name="orig">the orignial byte buffer</param>
		/// <param name="requestedLength">the length of the orignial buffer</param>
		/// <returns>a converted string</returns>
		protected string UTF8toLocale(byte[] orig, int requestedLength)
		{
			
			// Only the first requestedLength bytes are decoded. A requestedLength larger than orig
			// makes Array.Copy throw outside the try, while a failure in decoding returns an empty
			// string.
			String charset = "";
			byte[] temp = new byte[requestedLength];
			Array.Copy(orig, 0, temp, 0, requestedLength);
			System.Text.Encoding encoding = System.Text.Encoding.UTF8;
			try {
				charset = encoding.GetString(temp, 0, temp.Length);	
			} 
			catch (System.Exception) { }
			
			return charset;
		}
		
		/// <summary>
		/// Entry point for a finished CommRequest. The answer is parsed only when its error code is
		/// 200. Any other code, an exception from the tokenizer or the parsers, or a null result
		/// from handleCommAnswer leaves prArray null, and then DataManager hears nothing. The
		/// request code is passed on because several requests share the RSII record and only this
		/// code tells them apart.
		/// </summary>
		public void handleResponse(CommRequest commRequest)
		{
			
			ParsedResponse[] prArray = null;
			
			byte[] responseBuffer = commRequest.getResponse();
			int errorCode = commRequest.getErrorCode();
			int requestCode = commRequest.getCode();
			
			switch (errorCode)
			{
				
				case 200: 
					LLPTokenizer llpTok = null;
					try
					{
						llpTok = new LLPTokenizer(responseBuffer);
						prArray = handleCommAnswer(llpTok, requestCode);
					}
					catch (Exception)
					{
						break;
					}
					
					break;

                default:
                    break;
			}
			
			try
			{
				// Exceptions thrown by commNotify are swallowed here, so they never reach the
				// caller of handleResponse.
				if (prArray != null)
				{
					dataManager.commNotify(prArray, requestCode);
				}
			}
			catch (Exception e)
			{
				e.ToString();
			}
		}
		
		/// <summary>
		/// Only the codes added here can be dispatched. For any other code the Hashtable lookup
		/// gives null, and the unboxing casts in parseRSMR and handleCommAnswer then throw.
		/// </summary>
		private void setResponseCodeHash()
		{
			m_responseCodesHash = new Hashtable();
			m_responseCodesHash.Add("RSMR", Response.RESPONSE_SET_MAIN_RESPONSE);
			m_responseCodesHash.Add("RSAP", Response.RESPONSE_SET_APPLICATION_RESPONSE);
			m_responseCodesHash.Add("RSMA", Response.RESPONSE_SET_MAP);
			m_responseCodesHash.Add("RSRO", Response.RESPONSE_SET_FORMATTED_ROUTE);
			m_responseCodesHash.Add("RSLO", Response.RESPONSE_SET_LOCATION);
			m_responseCodesHash.Add("RSAT", Response.RESPONSE_SET_AUTHENTICATION);
			m_responseCodesHash.Add("RSPV", Response.RESPONSE_SET_PROVISION);
			m_responseCodesHash.Add("RSIC", Response.RESPONSE_SET_INFORMATION_CATEGORY);
			m_responseCodesHash.Add("RSII", Response.RESPONSE_SET_INFORMATION);
			m_responseCodesHash.Add("RSGO", Response.RESPONSE_SET_GEO_CODE);
			m_responseCodesHash.Add("RSGI", Response.RESPONSE_SET_GEO_ITEMS);
			m_responseCodesHash.Add("RSPE", Response.RESPONSE_SET_PERMISSION_LIST);
			m_responseCodesHash.Add("RSLM", Response.RESPONSE_SET_LANDMARK_LIST);
			m_responseCodesHash.Add("RSFC", Response.RESPONSE_SET_FAVORITE_CATEGORIES_LIST);
			m_responseCodesHash.Add("RSUS", Response.RESPONSE_SET_USER_SETTING_LIST);
			m_responseCodesHash.Add("RSUD", Response.RESPONSE_SET_USER_DETAILS);
			m_responseCodesHash.Add("RSRS", Response.RESPONSE_SET_RESOURCE);
			m_responseCodesHash.Add("RSCO", Response.RESPONSE_SET_COORDINATE);
			m_responseCodesHash.Add("RSSE", Response.RESPONSE_SET_SESSION);
			m_responseCodesHash.Add("RSRP", Response.RESPONSE_SET_REPORT);
		}

        /// <summary>
        /// Reads one answer in wire order: the RSMR record, then any run of RSSE and RSAP records,
        /// then a single body record. A failed RSMR comes back at once as a one-element array
        /// holding the error. A null return means the RSSE/RSAP loop hit an exception.
        /// </summary>
        private ParsedResponse[] handleCommAnswer(LLPTokenizer llpTok, int codeOfComRequest)
        {
            ParsedResponse[] prArray = new ParsedResponse[1];
            // parseRSMR always returns an object, and its data holds a LoginItem whenever no error
            // is set; the cast below relies on that.
            prArray[0] = parseRSMR(llpTok);
            if (prArray[0] != null && prArray[0].getError() != null)
                return prArray;
            LoginItem newLoginItem = (LoginItem)prArray[0].getData()[0];

            string llpResponse = null;
            try
            {
                // parseRSSE notifies DataManager itself and returns null, so the loop goes on; an
                // RSAP record ends the answer only when parseAppResponse reports an error. Either
                // null result is also stored in prArray[0], so after such a record the RSMR
                // response is no longer in the array.
                llpResponse = llpTok.nextRequestSeperator();
                while (llpResponse.Equals("RSSE", StringComparison.OrdinalIgnoreCase) || llpResponse.Equals("RSAP", StringComparison.OrdinalIgnoreCase))
                {
                    if (llpResponse.Equals("RSAP", StringComparison.OrdinalIgnoreCase))
                    {
                        prArray[0] = parseAppResponse(llpTok);
                        if (prArray[0] != null)
                            return prArray;
                    }
                    else
                    {
                        prArray[0] = parseRSSE(llpTok, newLoginItem);
                        if (prArray[0] != null)
                            return prArray;
                    }

                    llpResponse = llpTok.nextRequestSeperator();
                }
            }
            catch (Exception)
            {
                return null;
            }

            // If the body's record code is not registered, this unboxing throws outside any try
            // here, so the exception reaches handleResponse and nothing is passed on.
            int llpResponseEnum = (int)m_responseCodesHash[llpResponse];
            try
            {
                // Parsers that return arrays (maps, routes, resources) replace prArray; the others
                // fill its single slot. Codes that have no case here, such as RSLO, return prArray
                // as it stands.
                switch (llpResponseEnum)
                {
                    case (int)Response.RESPONSE_SET_REPORT:
                        prArray[0] = parseRSRP(llpTok);
                        break;
                    case (int)Response.RESPONSE_SET_MAP:
                        prArray = parseRSMA(llpTok);
                        break;
                    case (int)Response.RESPONSE_SET_FORMATTED_ROUTE:
                        prArray = parseRSRO(llpTok);
                        break;
                    case (int)Response.RESPONSE_SET_AUTHENTICATION:
                        prArray[0] = parseRSAT(llpTok, newLoginItem);
                        break;
                    case (int)Response.RESPONSE_SET_PROVISION:
                        prArray[0] = parseRSPV(llpTok);
                        break;
                    case (int)Response.RESPONSE_SET_INFORMATION:
                        // Several request kinds are answered with an RSII record. Request code 26
                        // is read as a category list, a speed trap report yields no result at all,
                        // and every other code goes to parseRSII, which uses the code again to
                        // pick the kind of result.
                        switch (codeOfComRequest)
                        {
                            case 26:
                                prArray[0] = parseRSIICategory(llpTok);
                                break;
                            case CommRequest.REPORT_SPEED_TRAP_CODE:
                                // A camera report's answer holds no search results to show.
                                prArray = null;
                                break;
                            default:
                                // search poi response
                                prArray[0] = parseRSII(llpTok, codeOfComRequest);
                                break;
                        }
                        break;
                    case (int)Response.RESPONSE_SET_GEO_CODE:
                        prArray[0] = parseRSGO(llpTok);
                        break;
                    case (int)Response.RESPONSE_SET_RESOURCE:
                        prArray = parseRSRS(llpTok);
                        break;
                    default:
                        break;
                }
            }
            catch (LLPException) { }
            // An LLPException from a parser is dropped, and whatever prArray held at that moment
            // is returned.
            return prArray;
        }

		
		/// <summary>
		/// Parsing of Application Response code
		/// </summary>
		/// <returns></returns>
		private ParsedResponse parseAppResponse(LLPTokenizer llpTok)
		{
			// The RSAP body is expected to hold two tokens. If skip reports fewer, an error 101
			// response ends handleCommAnswer; otherwise null lets it read on. Exceptions also give
			// null.
			try {
				if (llpTok.skip(2) != 2) {
					ParsedResponse parsedResponse = new ParsedResponse((int)Response.RESPONSE_SET_APPLICATION_RESPONSE);
					parsedResponse.SetParsedResponse(null, new LLPError(101, -1, ""));
					return parsedResponse;
				}
				return null;
			} 
			catch (Exception) 
			{
				return null;
			}
		}

		/// <summary>
		/// A zero status token gives a result of 0 without reading further; otherwise the next
		/// integer is the result. Only a positive result copies the user name and password from the
		/// RSMR LoginItem into user settings.
		/// </summary>
		private ParsedResponse parseRSAT(LLPTokenizer llpTok, DataItem loginItem)
		{
			llpTok.skip(2);
			
			int newValue;
			if (llpTok.nextInt() == 0) {
				newValue = 0;
				
			} 
			else {
				newValue = llpTok.nextInt();
			}
			if (newValue > 0) {
				dataManager.userSettings.UserName = ((LoginItem)loginItem).UserName;
				dataManager.userSettings.Password = ((LoginItem)loginItem).Password;
			}
			
			ParsedResponse parsedResponse = new ParsedResponse((int)Response.RESPONSE_SET_AUTHENTICATION);
			parsedResponse.SetParsedResponse(new LoginItem[] { new LoginItem(newValue) }, null);
			return parsedResponse;
		}
		
		/// <summary>
		/// Reads a count followed by that many map records. Any exception discards the whole batch
		/// and returns null, which handleCommAnswer then passes on as the result.
		/// </summary>
		private ParsedResponse[] parseRSMA(LLPTokenizer llpTok)
		{
			try {
				
				int numOfMaps = llpTok.nextInt();
				
				ParsedResponse[] maps = new ParsedResponse[numOfMaps];
				
				for (int mapsIndex = 0; mapsIndex < numOfMaps; mapsIndex++) {
					parseMap(llpTok, maps, mapsIndex);
					
				}
				
				return maps;
			} 
			catch (Exception) 
			{
				return null;
			}
		}
		
		/// <summary>
		/// Fills pr[prIndex] with one MapPage and always returns 1. The first integer is stored in
		/// m_requestId, the same field buildOneMapRequest stamps with the request id. A zero status
		/// reads an LLPError and leaves the page empty; otherwise the page fields are read in wire
		/// order.
		/// </summary>
		private int parseMap(LLPTokenizer llpTok, ParsedResponse[] pr, int prIndex)
		{
			int errorCode = 0;
			int lengthOfBlock = 0;
			MapPage mp = null;
			mp = new MapPage();
			
			errorCode = llpTok.nextInt();
			mp.m_requestId = errorCode;
			
			int test = llpTok.nextInt();
			
			LLPError error = null;
			
			if (test == 0) {
				error = new LLPError(llpTok);
			} 
			else {
				
				
				mp.m_center.copy(new Coord(llpTok));
				
				int parseCoord = llpTok.nextInt();
				// Flag 1 means a top-left coordinate follows; otherwise m_topLeftReal is left as
				// it was.
				if (parseCoord == 1) {
					mp.m_topLeftReal = new Coord(llpTok);
					
				}
				
				llpTok.skip(2);
				
				mp.m_iScale = llpTok.nextInt();
				mp.m_iMapType = llpTok.nextInt();
				llpTok.skip(1);
				
				llpTok.skip(1);
				
				string sMeterPerPixel = llpTok.nextString();
				// Parsed with the Consts.RenvavoNumberFormat provider, so the separator expected
				// is that provider's and not the device culture's. A malformed value throws and
				// loses the whole RSMA batch.
				mp.m_fMeterPerPixel = float.Parse(sMeterPerPixel, Consts.RenvavoNumberFormat);
				
				llpTok.skip(5);
				
				mp.Credits = llpTok.nextString();
				
				// The block length comes before the raw image bytes that nextBytes reads; the
				// array allocated first is replaced by the one nextBytes returns.
				lengthOfBlock = llpTok.nextInt();
				
				mp.m_data = new byte[lengthOfBlock];
				mp.m_data = llpTok.nextBytes(lengthOfBlock);
			}
			
			pr[prIndex] = new ParsedResponse((int)Response.RESPONSE_SET_MAP);
			pr[prIndex].SetParsedResponse(new MapPage[] { mp }, error);
			
			return 1;
		}

		/// <summary>
		/// Allocates one slot per announced route and stops at the first parseRoute that returns 0;
		/// the slots after it stay null. Example: with 3 routes where the second carries an error,
		/// slots 0 and 1 are filled and slot 2 stays null.
		/// </summary>
		private ParsedResponse[] parseRSRO(LLPTokenizer llpTok)
		{
			
			int numberOfRoutes = 0;
			
			numberOfRoutes = llpTok.nextInt();
			
			ParsedResponse[] prArr = new ParsedResponse[numberOfRoutes];
			
			for (int i = 0; i < numberOfRoutes; i++) {
				
				if (parseRoute(llpTok, prArr, i) == 0) {
					break;
				}
			}
			
			return prArr;
		}

		/// <summary>
		/// Fills retValCurrent[retValIndex] and returns 1 to go on or 0 to stop. Response mode 1 is
		/// the first block, with time, distance and instruction totals stored on the last route
		/// search data. Mode 2 is a later block that takes its total from that stored value, so a
		/// mode 1 block must have been parsed before it. Modes 3 and above stop at once and leave
		/// the slot null, and modes 0 or below read no block header.
		/// </summary>
		private int parseRoute(LLPTokenizer llpTok, ParsedResponse[] retValCurrent, int retValIndex)
		{
			
			// routing parameters
			int mapID = 0;
			int sessionID = 0;
			Coord routeCoords = new Coord();
			Coord[] pCoords;
			int totalNumOfInstructions = 0;
			int instructionToStopParsingAt = 6;
			int totalInstructionsAvailable = 0;
			// temporary variables
			
			string timeTempStr;
			string timeTotalStr = "";
			FormattedDirectionsItem[] fDirectionArray = null;
			DrivingDirection[] dDirectionsLLP = null;
			// parse time of route
			CordListParser cordParser = new CordListParser();
			
			int currentLLPPriority;
			
			try {
				
				mapID = llpTok.nextInt();					/* mapID	"0#" */
				sessionID = llpTok.nextInt();				/* sessionID 	"26#" */
				
				currentLLPPriority = llpTok.nextInt();			/* responseCategory	"0#" */
				// Category 0 means the server sent an error: it is stored under the
				// unformatted-route kind and parsing stops.
				if (currentLLPPriority == 0) {
					retValCurrent[retValIndex] = new ParsedResponse((int)Response.RESPONSE_SET_UNFORMATTED_ROUTE);
					retValCurrent[retValIndex].SetParsedResponse(null, new LLPError(llpTok));
					
					return 0;
				}
				
				// Twelve tokens of the route header are skipped, and the map id string after them
				// is read and dropped.
				llpTok.skip(12);
				
				llpTok.nextString();  //7		Map ID
				
				int responseMode = llpTok.nextInt();
				if (responseMode == 1) {
					
					timeTempStr = llpTok.nextString();
					timeTotalStr = llpTok.nextString();
					
					// The last route search data must exist here, since the time and distance
					// strings and the instruction total are written onto it.
					dataManager.getLastRouteSearchData().setTimeAndDistance(timeTempStr, timeTotalStr);
					
					llpTok.nextInt();
					
					// total number of formatted directions for route
					totalNumOfInstructions = llpTok.nextInt();
					dataManager.getLastRouteSearchData().setTotalFormattedInstructionsCount(totalNumOfInstructions);
					
					llpTok.nextInt();
					
					// how many formatted directions are available via this answer
					totalInstructionsAvailable = llpTok.nextInt();
					if (instructionToStopParsingAt > totalInstructionsAvailable - 1)
					instructionToStopParsingAt = totalInstructionsAvailable - 1;
					llpTok.skip(1);		// 0 or 1 = with road properties
					
				}
				else if (responseMode == 2) {		// this is a response for second routing block request
					
					// A later block has seven header tokens that are skipped.
					llpTok.skip(7);
					totalNumOfInstructions = dataManager.getLastRouteSearchData().getTotalFormattedInstructionsCount();
					
				}
				else if (responseMode >= 3) {
					return 0;			// this mode was invoked for non format directions, we are ignoring it
					
				}
				
				// The start and the end of the route each come as a flag, followed by ten tokens
				// that are skipped when the flag is 1.
				if (llpTok.nextInt() == 1) {
					// finishing with the start of the route, no need to keep it
					llpTok.skip(10);
					
				}
				
				if (llpTok.nextInt() == 1) {
					// finishing with the end of the route, no need to keep it
					llpTok.skip(10);
					
				}
				
				// CordListParser reads the route line. Its coordinates serve as fallback positions
				// for directions that carry no coordinate of their own.
				cordParser.protocol2Coordinate(llpTok);
				
				pCoords = cordParser.m_coordinates;
				
				_ = cordParser.m_coordinatesSize;
				
				// Formatted directions come before the unformatted ones in the answer, so the two
				// calls must stay in this order.
				fDirectionArray = parseFormattedDirections(llpTok, pCoords);
				dDirectionsLLP = parseNonFormattedDirections(llpTok, pCoords);
				
				// The kind is FORMATTED only when formatted directions were present. The
				// DirectionsItem carries both arrays and the route line.
				retValCurrent[retValIndex] = new ParsedResponse((fDirectionArray == null ? (int)Response.RESPONSE_SET_UNFORMATTED_ROUTE : (int)Response.RESPONSE_SET_FORMATTED_ROUTE));
				retValCurrent[retValIndex].SetParsedResponse(mapID, sessionID, totalNumOfInstructions, new DirectionsItem[] { new DirectionsItem(fDirectionArray, dDirectionsLLP, pCoords) }, null);
				
			}
			catch (Exception) {
				// Any exception, including an answer that ends early, gives a RouteNotFound error.
				// Its kind reflects whether formatted directions had been read, and returning 0
				// stops the route loop.
				LLPError error = new LLPError(-1, -1, AmazeDictionary.get("RouteNotFound"));
				ParsedResponse pr = new ParsedResponse((fDirectionArray == null ? (int)Response.RESPONSE_SET_UNFORMATTED_ROUTE : (int)Response.RESPONSE_SET_FORMATTED_ROUTE));
				pr.SetParsedResponse(mapID, sessionID, totalNumOfInstructions, null, error);
				retValCurrent[retValIndex] = pr;
				return 0;
				
			}
			return 1;
		}
		
		/// <summary>
		/// Returns null when the count is 0 or less, and otherwise one DrivingDirection per record,
		/// reading each field in wire order. Every optional block is announced by a flag token and
		/// takes no tokens when absent, so each flag must be read even when its data is not needed.
		/// </summary>
		private DrivingDirection[] parseNonFormattedDirections(LLPTokenizer llpTok, Coord[] routeCoords)
		{
			
			int driverDirectionNumber = llpTok.nextInt();
			int nodesCount, edgesCount;
			Coord tempCoord = null;
			
			DrivingDirection[] dDirectionsLLP = null;
			
			if (driverDirectionNumber > 0) {
				
				dDirectionsLLP = new DrivingDirection[driverDirectionNumber];
				
				for (int index = 0; index < driverDirectionNumber; index++) {
					llpTok.skip(1);
					
					dDirectionsLLP[index] = new DrivingDirection();
					
					int coordIndex = llpTok.nextInt();
					dDirectionsLLP[index].setFromCoordIndex(coordIndex);
					
					llpTok.skip(3);
					
					dDirectionsLLP[index].setEstimatedTimeInSeconds(llpTok.nextInt());
					
					// Flag 1 opens a road block holding the road type, three name strings and an
					// optional coordinate.
					if (llpTok.nextInt() == 1) {
						
						llpTok.skip(1);
						
						dDirectionsLLP[index].setBrittishRoadType(llpTok.nextString());
						
						
						llpTok.skip(3);
						
						string y7 = llpTok.nextString();
						string y1 = llpTok.nextString();
						string y3 = " " + llpTok.nextString();
						
						// The street is joined as y1, then y7, then y3 with its leading space. y1
						// gets a trailing space only when it has text, and y7 gets one only when
						// y3 has text.
						if (y1.Trim().Length > 0) {
							y1 += " ";
						}
						
						if (y3.Trim().Length > 0) {
							y7 += " ";
						}    
						dDirectionsLLP[index].setStreet(string.Concat(y1, y7, y3));
						llpTok.skip(2);
						
						if (llpTok.nextInt() == 1) {
							tempCoord =  new Coord(llpTok);
							dDirectionsLLP[index].setCoord(tempCoord);
						}   
						
					}                        
					
					// A coordinate here replaces one set in the road block. Without it, the route
					// line point at coordIndex is copied when the index is in range; otherwise any
					// earlier coordinate stays.
					if (llpTok.nextInt() == 1) {						
						tempCoord = new Coord(llpTok);
						dDirectionsLLP[index].setCoord(tempCoord);
					} 
					else if (coordIndex < routeCoords.Length) {
						dDirectionsLLP[index].setCoord(new Coord(routeCoords[coordIndex]));
					}
					
					// Topology: a second flag tells whether edge pairs follow. When they do,
					// initTopology sizes storage for edgesNumber pairs, each read as two integers;
					// when they don't, only the node and edge counts are kept.
					if (llpTok.nextInt() == 1) {
						//Topology
						nodesCount = llpTok.nextInt();
						edgesCount = llpTok.nextInt();
						int topologyLatitudeHalf = llpTok.nextInt();
						if (llpTok.nextInt() == 1) {//We get Nodes & Edges
							 int edgesNumber = llpTok.nextInt();
							dDirectionsLLP[index].initTopology(edgesNumber, nodesCount, edgesCount, topologyLatitudeHalf);
							for (int edgeIndex = 0; edgeIndex < edgesNumber; edgeIndex++) {
								dDirectionsLLP[index].setEdgeTopology(edgeIndex, llpTok.nextInt(), llpTok.nextInt());
							}    
						}
						else // get only nodes
						{
							dDirectionsLLP[index].setNodeTopology(nodesCount, edgesCount, topologyLatitudeHalf);
						}
					}
					
					llpTok.skip(3);
					
					// length in meters of driving directions
					dDirectionsLLP[index].setLengthInMeters(llpTok.nextInt());
					
					// direction code
					dDirectionsLLP[index].setDirectionCode(llpTok.nextInt());
					
					// is ramp
					dDirectionsLLP[index].setIsRamp(llpTok.nextInt() == 1);
					
					// driving direction intensty
					dDirectionsLLP[index].setAllowedSpeed(llpTok.nextInt());
					
					// driving direction staysIn
					int staysIn = llpTok.nextInt();
					// The wire values are swapped when stored: 2 becomes stay side 1, 1 becomes 2,
					// and any other value becomes 0.
					if (staysIn == 2) {
						dDirectionsLLP[index].setStaySide(1);
					}
					else if (staysIn == 1) {
						dDirectionsLLP[index].setStaySide(2);
					}
					else {
						dDirectionsLLP[index].setStaySide(0);
					}
				}
			}
			return dDirectionsLLP;
		}
		
		/// <summary>
		/// Reads the formatted list the same way parseNonFormattedDirections reads its own: null
		/// for a count of 0 or less, otherwise one item per record. Each record holds the
		/// instruction text, a coordinate index, an optional traffic block of ten skipped tokens,
		/// an optional coordinate with fallback to the route line, optional topology, a level and a
		/// direction code.
		/// </summary>
		private FormattedDirectionsItem[] parseFormattedDirections(LLPTokenizer llpTok, Coord[] routeCoords)
		{
			int nodesCount, edgesCount, topologyLatitudeHalf;
			FormattedDirectionsItem[] fDirectionArray = null;
			int instructionsToRead = llpTok.nextInt();
			if (instructionsToRead > 0) {
				int instructionsAmount = instructionsToRead;
				fDirectionArray = new FormattedDirectionsItem[instructionsAmount];
				
				for (int index = 0; index < instructionsAmount; index++) {
					Coord tempCoord = null;
					string tempStr = null;
					fDirectionArray[index] = new FormattedDirectionsItem();
					
					tempStr = llpTok.nextString();
					fDirectionArray[index].setInstruction(tempStr);
					
					int coordIndex = llpTok.nextInt();
					fDirectionArray[index].setFromCoordIndex(coordIndex);
					
					llpTok.skip(4);
					if (llpTok.nextInt() == 1) {
						// fTraffic information, skip it for now
						llpTok.skip(10);
					}           
					if (llpTok.nextInt() == 1) {
						tempCoord = new Coord(llpTok);
						fDirectionArray[index].setCord(tempCoord);
					}
					
					else if (coordIndex < routeCoords.Length) {
						fDirectionArray[index].setCord(new Coord(routeCoords[coordIndex]));
					}
					
					if (llpTok.nextInt() == 1) {
						//Topology
						nodesCount = llpTok.nextInt();
						edgesCount = llpTok.nextInt();
						topologyLatitudeHalf = llpTok.nextInt();
						
						if (llpTok.nextInt() == 1) {//We get Nodes & Edges
							int edgesNumber = llpTok.nextInt();
							fDirectionArray[index].initTopology(edgesNumber, nodesCount, edgesCount, topologyLatitudeHalf);
							for (int edgeIndex = 0; edgeIndex < edgesNumber; edgeIndex++) {
								fDirectionArray[index].setEdgeTopology(edgeIndex, llpTok.nextInt(), llpTok.nextInt());
							}
						}
						else // get only nodes
						{
							fDirectionArray[index].setNodeTopology(nodesCount, edgesCount, topologyLatitudeHalf);
						}
					}
					
					int level = llpTok.nextInt();
					fDirectionArray[index].setLevel(level);
					llpTok.skip(3);
					// direction code
					fDirectionArray[index].setDirectionCode(llpTok.nextInt());
					llpTok.skip(3);
				}
			}
			
			return fDirectionArray;
		}

		/// <summary>
		/// Builds the geocode result list and puts the last search query's field 1 into every
		/// returned item. When the server sends no item list, one item is put together from the
		/// more-info item and/or the result coordinate, so callers always get at least one slot.
		/// Any exception inside the try returns null, which handleCommAnswer stores in the array
		/// handed to DataManager.
		/// </summary>
		private ParsedResponse parseRSGO(LLPTokenizer llpTok)
		{
			// Read before the try, so a failure here reaches handleResponse instead of producing
			// null.
			GeoItem searchQuery = dataManager.lastSearchData.getSearchQuery();
			LLPError error = null;
			
			try {
				
				llpTok.nextInt();
				int mapID = llpTok.nextInt();
				int sessionID = llpTok.nextInt();
				
				int responseCategory = llpTok.nextInt();
				
				ParsedResponse pr = new ParsedResponse(((int)Response.RESPONSE_SET_GEO_CODE));
				
				// Category 0 reads the server's error, 1 gives an error object with an empty
				// message, and any other value leaves error null. The error travels with the data
				// instead of stopping the parse.
				if (responseCategory == 0) {
					error = new LLPError(llpTok);
				}
				else if (responseCategory == 1) // Message
				{
					error = new LLPError(-1, -1, null);
				}
				
				
				// An answer that ends after the status carries only the error.
				if (!llpTok.hasMoreTokens()) {
					pr.SetParsedResponse(null, error);
					return pr;
				}
				
				llpTok.skip(2);
				
				int amountOfItems = llpTok.nextInt();
				
				int moreInfoFound = llpTok.nextInt();
				
				GeoItem resultGeoItem = null;
				
				if (moreInfoFound == 1)
				{
					resultGeoItem = new GeoItem(llpTok);
				}
				
				int secInLevel = llpTok.nextInt();
				
				Coord resultCoord = null;
				if (secInLevel == 1) {
					resultCoord = new Coord(llpTok);
				}
				
				int numOfQsGeoItems = llpTok.nextInt();
				GeoItem[] allGeoItems;

				if (numOfQsGeoItems > 0)
				{
					// Every parsed item gets the query's field 1, replacing whatever the server
					// sent in it.
					string tempZip2 = searchQuery.getField(1);
					_ = searchQuery.IsZip;
					
					allGeoItems = new GeoItem[numOfQsGeoItems];
					
					for (int i = 0; i < allGeoItems.Length; i++)
					{
						allGeoItems[i] = new GeoItem(llpTok);
						allGeoItems[i].setField(1, tempZip2);
					}
				}
				else
				{
					allGeoItems = new GeoItem[1];
				}
				
				// No item list. If only a coordinate came back, a new GeoItem takes the query's
				// fields wherever it is empty and also gets the coordinate. A more-info item keeps
				// its own fields and only gains the coordinate. With neither, an empty GeoItem
				// fills the single slot.
				if (numOfQsGeoItems == 0)
				{	
					if (moreInfoFound == 1 || secInLevel == 1)
					{
						if (moreInfoFound != 1)
						{
							resultGeoItem = new GeoItem();
							_ = searchQuery.IsZip;
							for (int i = 0; i < GeoItem.NUMBER_OF_FIELDS; i++)
							{
								if (string.IsNullOrEmpty(resultGeoItem.getField(i)))
								{
									resultGeoItem.setField(i, searchQuery.getField(i));
								}
							}
							resultGeoItem.setField(1, searchQuery.getField(1));
						}
						
						if (secInLevel == 1)
						{
							resultGeoItem.setCoordinate(resultCoord);
						}
					}
					else
					{
						resultGeoItem = new GeoItem();
					}
					allGeoItems[0] = resultGeoItem;
				}
				else if (numOfQsGeoItems == 1 && allGeoItems[0].coord == null)
				{
					if (resultCoord != null)
					allGeoItems[0].setCoordinate(resultCoord);
				}
				
				// A zero total is replaced by the array length: 0 with 3 parsed items gives 3, and
				// with no list the one made-up slot gives 1.
				if (amountOfItems == 0 && allGeoItems != null)
				{
					amountOfItems = allGeoItems.Length;
				}
				
				pr.SetParsedResponse(mapID, sessionID, amountOfItems, allGeoItems, error);
				return pr;
				
			}
			catch (Exception)
			{
				
			}
			
			return null;
		}
		
		/// <summary>
		/// Weather values are not returned in the response. Each key/value pair goes into
		/// dataManager.getSynopRecord(), and the response carries only the ids and a count.
		/// </summary>
		private ParsedResponse parseSynopWeather(LLPTokenizer llpTok, int numOfItems, int responseId, int poiCodeMiniSessionId)
		{
			ParsedResponse pr = new ParsedResponse(((int)Response.RESPONSE_SET_WEATHER_SYNOP));
			
			int nextInt;
			
			for (int i = 0; i < numOfItems; i++)
			{
				llpTok.skip(12);
				// A "1" token here is followed by eleven further tokens, which are skipped.
				if (llpTok.nextString().Equals("1"))
				{
					llpTok.skip(11);
				}
				
				// A pair count that is absent or unreadable is treated as 0, and the record still
				// ends by skipping its four trailing tokens.
				try {
					nextInt = llpTok.nextInt();
				}
				catch (Exception)
				{
					nextInt = 0;
				}
				
				if (nextInt != 0)
				{
					for (int j = 0; j < nextInt; j ++)
					{
                        dataManager.getSynopRecord().set(llpTok.nextString(), llpTok.nextString());
						
					}
				}
				llpTok.skip(4);
				pr.SetParsedResponse(responseId, poiCodeMiniSessionId, 1, new DataItem[] { null}, null);
				return pr;
			}
			
			pr.SetParsedResponse(responseId, poiCodeMiniSessionId, 0, null, null);
			return pr;
			
		}
		
		/// <summary>
		/// Reads numOfItems trap records, each made of a position, extensions and four trailing
		/// tokens, into SpeedTrapItems. The azimuth starts at -1 for every record and is set only
		/// by an "Azimuth" extension. With no items the data is an empty array, never null. Any
		/// exception, including an azimuth that is not a number, drops all traps and returns a
		/// count of 0 with null data.
		/// </summary>
		private ParsedResponse parseSpeedTraps(LLPTokenizer llpTok, int numOfItems, int responseId, int poiCodeMiniSessionId, Response responseType)
		{
			ArrayList arraylistOfSpeedLimit = null;
			SpeedTrapItem speedLimit;
			SpeedTrapItem[] speedLimitArray = null;
			Coord mapPosition = null;
			int azimuth = -1;
			string extensionKey, extensionValue;

			ParsedResponse pr = new ParsedResponse(((int)responseType));
			
		    try {
				
			    for (int i = 0; i < numOfItems; i++)
			    {
				    llpTok.skip(4);
				    mapPosition = new Coord(llpTok);
					azimuth = -1;
				    // Extensions
				    llpTok.skip(1);
				    int nextInt = llpTok.nextInt();
					if (nextInt > 0)
					{
						for (int j = 0; j < nextInt; j++)
						{
							extensionKey = llpTok.nextString();
							extensionValue = llpTok.nextString();
							
							if (extensionKey.Equals("Azimuth"))
							{
								azimuth = Int32.Parse(extensionValue);
							}
					    }
				    }
				    //Skip ImgMIME + URL
				    llpTok.skip(4);
				
					speedLimit = new SpeedTrapItem(mapPosition, azimuth);
				    if (arraylistOfSpeedLimit == null)
				    {
					    arraylistOfSpeedLimit = new ArrayList();
				    }
					arraylistOfSpeedLimit.Add(speedLimit);
				
			    }
			
			
			    if (arraylistOfSpeedLimit != null)
			    {
				    speedLimitArray = new SpeedTrapItem[arraylistOfSpeedLimit.Count];
				    arraylistOfSpeedLimit.CopyTo(speedLimitArray);
				    // For GC don't need it any more...
				    arraylistOfSpeedLimit = null;
			    }
			    else
			    {
				    speedLimitArray = new SpeedTrapItem[0]; // just mean no limits were find...
			    }
			
			
			 }
			 catch (Exception)
			 {
				 pr.SetParsedResponse(responseId, poiCodeMiniSessionId, 0, null, null);
				 return pr;
			 } 
			 
			 pr.SetParsedResponse(responseId, poiCodeMiniSessionId, speedLimitArray.Length, speedLimitArray, null);
			 return pr;
		}

		/// <summary>
		/// Parses RSII answers for the POI search and for the other requests that share this
		/// record. The request code picks the Response kind. After the common header, the
		/// sponsorship, advertisement, weather and speed trap codes hand off to their own parsers,
		/// and every other code is read here as a list of PoiItems.
		/// </summary>
		private ParsedResponse parseRSII(LLPTokenizer llpTok, int codeOfComRequest)
		{
			Response responseType;
			switch (codeOfComRequest)
			{
				case 23:
					responseType = Response.RESPONSE_SET_MORE_INFORMATION;
					break;
				case 24:
					responseType = Response.RESPONSE_SET_WEATHER_SYNOP;
					break;
				
				case 33:
					responseType = Response.RESPONSE_SET_SPONSORSHIP;
					break;
				case 34:
					responseType = Response.RESPONSE_SET_ADVERTISEMENT;
					break;
				case 36:
					responseType = Response.RESPONSE_SET_SPEED_TRAPS;
					break;
				case 37:
					responseType = Response.RESPONSE_SET_SPEED_TRAPS_FOR_MAP;
					break;
				default:
					responseType = Response.RESPONSE_SET_INFORMATION;
					break;
			}
			
			const int MorePoiDetailsCmd = 23;
			
			int numOfItems = 0;
			
			PoiItem[] itemsArray = null;
			ParsedResponse pr = null;
			
			try {
				
				llpTok.nextInt();
				int responseId = llpTok.nextInt();
				int poiCodeMiniSessionId = llpTok.nextInt();
				
				int responseCategory = llpTok.nextInt();
				
				LLPError error = null;
				
				// Category 0 returns the server's error with a count of 0 and no items.
				if (responseCategory == 0) {
					error = new LLPError(llpTok);
					pr = new ParsedResponse(responseType);
					pr.SetParsedResponse(responseId, poiCodeMiniSessionId, 0, null, error);
					
					return pr;
				}
				
				error = new LLPError(-1, -1, null);
				
				llpTok.skip(2);
				
				// Stored in the shared field before dispatch, so that parseAdvertisement can
				// report it.
				PoiTotalItemCount = llpTok.nextInt();
				
				numOfItems = llpTok.nextInt();
				
				// Advertisement answers carry the per-screen maximum in the first of these two
				// header tokens; the other kinds skip both tokens.
				if (responseType == Response.RESPONSE_SET_ADVERTISEMENT) {
					dataManager.getAdvertisementManager().MaxAddsToShowInOneScreen
												= llpTok.nextInt();
					
					llpTok.skip(1);
				}
				else {
					llpTok.skip(2);
				}
				
				llpTok.skip(1);
				llpTok.skip(1);
				
				if (codeOfComRequest == 33) {
					return parseSponsorship(llpTok, numOfItems, responseId, poiCodeMiniSessionId);
				}
				if (codeOfComRequest == 34) {
					return parseAdvertisement(llpTok, numOfItems, responseId, poiCodeMiniSessionId);
				}
				
				if (codeOfComRequest == 24) {
					return parseSynopWeather(llpTok, numOfItems, responseId, poiCodeMiniSessionId);
				}
				if (codeOfComRequest == 36) {
					return parseSpeedTraps(llpTok, numOfItems, responseId, poiCodeMiniSessionId, responseType);
				}
				
				if (codeOfComRequest == 37) {
					return parseSpeedTraps(llpTok, numOfItems, responseId, poiCodeMiniSessionId, responseType);
				}
				
				// From here the answer is a POI list. Each item holds the provider id, the name,
				// two tokens, a coordinate, optional topology, properties and four closing fields.
				itemsArray = new PoiItem[numOfItems];
				
				GeoItem resultGeoItem = dataManager.lastSearchData.getSearchQuery();
				
				for (int i = 0; i < numOfItems; i++)
				{
					
					itemsArray[i] = new PoiItem();
					
					bool analysisIsOK = true;
					
					// Field 22 records which provider answered; addExtendedInformationRequest
					// later sends it back as the provider id.
					itemsArray[i].setField(22, dataManager.lastSearchData.getProviderId()); //BugFix 600
					
					// Turns each &dz; sequence back into '#', the character that ends every token.
					string ss = StringUtils.replace(llpTok.nextString(), "&dz;", "#");
					//BugFix:50
					
					itemsArray[i].setField(12, ss);
					llpTok.skip(1);
					// Field 21 is sent back by addExtendedInformationRequest.
					itemsArray[i].setField(21, llpTok.nextString());
					llpTok.skip(1);
					
					try
					{
						// More-details answers (code 23) get a blank Coord, and their eight
						// coordinate tokens are skipped. A coordinate that fails to parse marks
						// the item for removal, but reading goes on through the rest of its
						// record.
						if (codeOfComRequest == MorePoiDetailsCmd) {
							itemsArray[i].coord = new Coord();
							llpTok.skip(8);
							
						}
						else {
							itemsArray[i].coord = new Coord(llpTok);
						}
					}
					catch (LLPParseException)
					{
						analysisIsOK = false;
						
					}
					
					if (llpTok.nextInt() == 1) { //Topology
						itemsArray[i].fromLLP(llpTok, false);
					}
					
					int numOfProperties = llpTok.nextInt();
					
					itemsArray[i].extensions = new Hashtable();
					// Weather mode is the last search's poi mode 6, the mode that addPoiRequest
					// sends with the MOS category; in that mode every property goes into
					// extensions unchanged.
					bool isWeatherRequest = (dataManager.lastSearchData.getPoiMode() == 6);
					
					string tmpKey = "";
					string tmpValue = "";
					
					if (numOfProperties > 0) {
						
						if (isWeatherRequest) {//Weather information
							
							itemsArray[i].setAsWeatherItem();
							for (int j = 0; j < numOfProperties; j++) {
								
								
								tmpKey = llpTok.nextString();
								tmpValue = llpTok.nextString();
								
								itemsArray[i].extensions[tmpKey] = tmpValue;
								
							}
							
						}
						else {
							// Known keys go to dedicated fields: Phone to field 20, URL to
							// URLToBrowseTo, ExtraDataAvailable true when its value is "1", any
							// key containing EntryPoint as an entry coordinate, and ImgMIME, whose
							// value is the byte count of image data that follows in the stream.
							// All other keys go to extensions.
							for (int j = 0; j < numOfProperties; j++) {
								tmpKey = llpTok.nextString();
								tmpValue = llpTok.nextString();
								
								if (tmpKey.Equals("Phone")) {
									// special property
									itemsArray[i].setField(20, (tmpValue));
								}
								else if (tmpKey.Equals("URL")) {
									itemsArray[i].URLToBrowseTo = (tmpValue);
								}
								else if (tmpKey.Equals("ExtraDataAvailable")) {
									itemsArray[i].setIsExtraDataAvailable((tmpValue.Equals("1")));
								}
								else if (tmpKey.IndexOf("EntryPoint") != -1) {//Entry Points
									Coord coordToParse = parsePropertyStringToCoordinate(tmpValue);
									itemsArray[i].addEntryPoint(coordToParse);
								}
								else if (tmpKey.Equals("ImgMIME")) {//Parsing images
									System.Drawing.Image image = parseMIMEImage(tmpValue, llpTok);
									if (image != null) {
										itemsArray[i].ImageMIME = image;
									}
								}
								else {
									
									// all properties are added into a general properties list
									itemsArray[i].extensions[tmpKey] = tmpValue;
								}
							}
						}
					}
					
					// Fields 14 to 17 close every record. addPoiRequest sends fields 14 to 17 of a
					// query back when field 14 has text, and addExtendedInformationRequest sends
					// field 17.
					itemsArray[i].setField(14, (llpTok.nextString()));
					
					itemsArray[i].setField(15, (llpTok.nextString()));
					
					itemsArray[i].setField(16, llpTok.nextString());
					
					//resultset comparison
					itemsArray[i].setField(17, (llpTok.nextString()));
					
					// An item whose coordinate failed to parse becomes a null slot in the array.
					if (!analysisIsOK) {
						itemsArray[i] = null;
					}
                    // When user doesn't enter street but only city name,
                    // the streetid has empty value and the Geocode doen't
                    // (More information can follow other requests than a search: then there is
                    // no search query to take them from.)
                    if (itemsArray[i] != null && resultGeoItem != null)
                    {
                        if (StringUtils.isEmpty(itemsArray[i].getField(1)))
                        {
                            itemsArray[i].setStateKey(resultGeoItem.getField(1));
                        }
                        if (StringUtils.isEmpty(itemsArray[i].getField(0)))
                        {
                            itemsArray[i].setCountry(resultGeoItem.getField(0));
                        }
                        if (StringUtils.isEmpty(itemsArray[i].getField(1)))
                        {
                            itemsArray[i].setStateKey(resultGeoItem.getField(1));
                        }

                    }
				}
				
				// The count passed on is the server's total, not numOfItems, so it can differ from
				// the length of the array.
				pr = new ParsedResponse(responseType);
				pr.SetParsedResponse(responseId, poiCodeMiniSessionId, PoiTotalItemCount, itemsArray, null);
				
				return pr;
				
			}
			catch (Exception)
			{
				
			}
			
			// Any exception gives an empty response of the chosen kind, with no ids, count or
			// data.
			return new ParsedResponse(responseType);
		}
		
		/// <summary>
		/// Reads resource records into ResourceItems. A failed entry keeps its id together with the
		/// error's major and minor codes; a good entry keeps its text with trailing newlines
		/// removed. Every record after the first is preceded by one token that is skipped. Any
		/// exception returns a single empty RESPONSE_SET_RESOURCE response, losing the entries read
		/// so far.
		/// </summary>
		private ParsedResponse[] parseRSRS(LLPTokenizer llpTok)
		{
			int resourceId, resourceErrorCode, numberOfResources = 0;
			string resourceData;
			ParsedResponse prTmp;
			ResourceItem[] resourceArr;
			int c;
			LLPError error;
			
			try {
				numberOfResources = llpTok.nextInt();
				
				prTmp = new ParsedResponse((int)Response.RESPONSE_SET_RESOURCE);
				
				resourceArr = new ResourceItem[numberOfResources];
				
				for (c = 0; c < numberOfResources; c++) {
					
					if (c > 0) {
						llpTok.skip(1);
					}
					
					resourceId = llpTok.nextInt();
					resourceErrorCode = llpTok.nextInt();
					
					if (resourceErrorCode == 0) {
						error = new LLPError(llpTok);
						resourceArr[c] = new ResourceItem(resourceId, error.getMajor(), error.getMinor());
					}
					else {
						resourceData = llpTok.nextString();
						
						resourceData = resourceData.TrimEnd(new char[]{'\n'});
						
						resourceArr[c] = new ResourceItem(resourceData, resourceId);
						
					}
				}
				
				prTmp.SetParsedResponse(resourceArr, null);
				
				return new ParsedResponse[] {prTmp};
			}
			catch (Exception)
			{
				return new ParsedResponse[] { new ParsedResponse((int)Response.RESPONSE_SET_RESOURCE)};
			}
		}
		
		/// <summary>
		/// Reads a counted list of entries, each a street id, a status and a coordinate. A failed
		/// status reads the error record and leaves a null slot. A count of 0 or less, or any read
		/// failure, surfaces as an LLPParseException.
		/// </summary>
		protected Coord[] parseCoordList(LLPTokenizer llp)
		{
			try {
				
				int numOfCoords = llp.nextInt();
				
				Coord[] cArr = new Coord[numOfCoords];
				
				if (numOfCoords > 0) {
					
					for (int i = 0; i < numOfCoords; i++) {
						llp.nextInt();		/* streetID */
						int noError = llp.nextInt();
						
						if (noError == 1) {
							cArr[i] = new Coord(llp);
						}
						else {
							LLPError test = new LLPError(llp);
							cArr[i] = null;
						}
					}
					
					return cArr;
				}
				else {
					throw new LLPParseException(this);
				}
			}
			catch (Exception)
			{
				throw new LLPParseException(this);
			}
		}
		
		/// <summary>
		/// Writes RQRS#count# and then id#key# for each id, looking the key up in
		/// hashResourceIdKey; an id the table lacks writes an empty key. Example: id 5 with key k
		/// gives RQRS#1#5#k#. Unlike addResourcesRequest, it adds no language suffix and returns
		/// text instead of a CommRequest.
		/// </summary>
		public string buildLLPResourceRequests(int[] resourceRequests, Hashtable hashResourceIdKey)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("RQRS" + "#");
			
			sb.Append(resourceRequests.Length + "#");
			
			for (int i = 0; i < resourceRequests.Length; i++) {
				
				sb.Append(resourceRequests[i] + "#");
				sb.Append(hashResourceIdKey[resourceRequests[i]] + "#");
				
			}
			
			m_HeaderRequest.RequestId++;
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Reads the RSMR record that starts every answer. If the record is not found or its status
		/// cannot be read, the result is error 101; status 0 reads the server's description, major
		/// and minor codes. Otherwise it stores the msisdn and takes the user id and password. When
		/// the session flag is 1 it also replaces the session id and reads the re-register time,
		/// which stays -1 when that value is absent or not a number.
		/// </summary>
		private ParsedResponse parseRSMR(LLPTokenizer llpTok)
		{
			int errorCode;
			ParsedResponse retVal = new ParsedResponse((int)Response.RESPONSE_SET_MAIN_RESPONSE);	// create a response containing error
			try
			{
				string llpResponse = llpTok.nextRequestSeperator();
				int llpResponseEnum = (int)m_responseCodesHash[llpResponse];
				if (llpResponseEnum != (int)Response.RESPONSE_SET_MAIN_RESPONSE)
				{
					throw new Exception();
				}
				errorCode = llpTok.nextInt();
			}
			catch (Exception)
			{
				retVal.SetParsedResponse(null, new LLPError(101, -1, ""));
				return retVal;
			}
			
			if (errorCode == 0) {
				string description = null;
				int major = -1, minor = -1;
				try {
					description = llpTok.nextString();
					major = llpTok.nextInt();
					minor = llpTok.nextInt();
				}
				catch (Exception)
				{
					retVal.SetParsedResponse(null, new LLPError(101, -1, ""));
					return retVal;
				}

				retVal.SetParsedResponse(null, new LLPError(major, minor, description));
				return retVal;
			}
			
			// These reads are outside any try. An answer that ends early throws up through
			// handleCommAnswer to handleResponse, which then notifies nothing.
			string msisdn = llpTok.nextString();
			dataManager.userSettings.setMsisdn(msisdn);
			string userID = llpTok.nextString();
			string password = llpTok.nextString();
			
			llpTok.skip(2);
			
			try {
				errorCode = llpTok.nextInt();
			}
			catch (Exception)
			{
				retVal.SetParsedResponse(null, new LLPError(101, -1, ""));
				return retVal;
			}
			
			int newTime = -1;
			if (errorCode == 1) {//Also fill our sessionID
				object s = new object();
				lock (s) {
					m_SessionID = llpTok.nextString();
				}
				llpTok.skip(1);
				string maxDataTimeStr = llpTok.nextString();
				if (!StringUtils.isEmpty(maxDataTimeStr)) {
					try {
						newTime = Int32.Parse(maxDataTimeStr);
					}
					catch (Exception e) { e.ToString(); }
				}                                                                 
			}	
			// The LoginItem carries the credentials as sent back by the server. parseRSAT and
			// parseRSSE copy them into user settings when the status is positive.
			LoginItem newLoginItem = new LoginItem(userID, password);
			newLoginItem.TimeToReregister = newTime;
			
			retVal.SetParsedResponse(new LoginItem[] { newLoginItem }, null);
			return retVal;
		}
		
		/// <summary>
		/// Notifies DataManager directly, with request code -1, instead of returning a result, and
		/// always returns null so that handleCommAnswer keeps reading. A positive status copies the
		/// RSMR credentials into user settings, and the re-register time is carried over from the
		/// RSMR LoginItem. Exceptions are swallowed, so a malformed RSSE record produces no notice.
		/// </summary>
		private ParsedResponse parseRSSE(LLPTokenizer llpTok, DataItem loginItem)
		{
			ParsedResponse pr = new ParsedResponse((int)Response.RESPONSE_SET_SESSION);
			
			try {
				
				llpTok.skip(2);
				
				int authed = llpTok.nextInt();
				
				if (authed > 0)
				{
					dataManager.userSettings.UserName = ((LoginItem)loginItem).UserName;
					dataManager.userSettings.Password = ((LoginItem)loginItem).Password;
				}
				
				LoginItem newLoginItem = new LoginItem(authed);
				newLoginItem.TimeToReregister = ((LoginItem)loginItem).TimeToReregister;
				pr.SetParsedResponse(new LoginItem[] { newLoginItem }, null);
				dataManager.commNotify(new ParsedResponse[] { pr}, -1);
			}
			catch (Exception e) 
			{ 
                e.ToString(); 
			}
						
			return null;
		}
		
		/// <summary>
		/// Sets every byte to zero; a null buffer throws.
		/// </summary>
		private void clearBuffer(byte[] buffer)
		{
			
			for (int i = 0; i < buffer.Length; i++) {
				buffer[i] = 0;
			}
		}
		
		public void printBuffer(byte[] buffer, int offset, int len)
		{
			
			for (int i = offset; i < offset + len; i++) {
				
				if (buffer[i] >= 48 && buffer[i] <= 59) {//0-9, # , A-N
					continue;
				}
				else if (buffer[i] >= 65 && buffer[i] <= 90) {
					continue;
				}
				else if (buffer[i] >= 97 && buffer[i] <= 122) {
					continue;
				}
				else if (buffer[i] == 35) {
					continue;
				}
				else
				{
					char test = (char)buffer[i];
				}
			}
		}
		
		/// <summary>
		/// Returns the session id from the last RSMR answer that set one, or the initial value
		/// before any did.
		/// </summary>
		public string getSessionId()
		{
			object s = new object();
			lock (s)
			{
				return m_SessionID;
			}
		}

		/// <summary>
		/// Writes the common request header and records the provider and grid in the shared header.
		/// It does not advance RequestId; the calling builder does. Example: RequestId 5, provider
		/// P and grid 2 give 5#P##2#0#, where the empty token is the debug flags.
		/// </summary>
		private string headerRequestParams2LLP(string providerID, byte responseGrid)
		{
			StringBuilder sb = new StringBuilder();
			
			m_HeaderRequest.ResponseGridId = responseGrid;
			
			m_HeaderRequest.RequestProviderId = providerID;
			
			sb.Append(m_HeaderRequest.RequestId + "#");
			sb.Append(m_HeaderRequest.RequestProviderId + "#");
			sb.Append("#"); //DebugFlags (must always "" now)
			sb.Append(m_HeaderRequest.ResponseGridId + "#"); // send grid zone of response
			sb.Append(m_HeaderRequest.ResponseDatumId + "#"); // send datum subdivision of response
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Writes the datum, the grid, two empty reserved tokens, east, north, the zone and the
		/// half flag, with the northern half sent as 0 and the southern as 1.
		/// </summary>
		private string UTMcoordinate2LLP(Coord cord, byte gridId, byte datumId)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(datumId + "#");
			
			sb.Append(gridId + "#");
			
			sb.Append("" + "#"); //reserved
			sb.Append("" + "#"); //reserved
			
			sb.Append(cord.East + "#");
			sb.Append(cord.North + "#");
			sb.Append(cord.getZone() + "#");
			sb.Append((cord.getNorthHalf() ? "0" : "1") + "#");
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Builds the RQMR and RQAP records that come before a request body. RQMR holds the
		/// protocol and client version, language, default state key, msisdn, user name and
		/// password, the application id and password constants appended as they stand, the batch
		/// numbers, session id, device id and brand id. The session id comes from getSessionId, so
		/// the header picks up whatever the last RSMR answer set.
		/// </summary>
		public string buildLLPHeader()
		{
			StringBuilder retVal = new StringBuilder();
			
			UserSetttings US = dataManager.userSettings;
			
			retVal.Append("$$");
			retVal.Append("RQMR#");
			retVal.Append("3.35#");	// protocol version
			retVal.Append("3.4#");	// version
				
			retVal.Append(US.getLanguageEncoding()).Append("#"); //Default tbt engine language
			retVal.Append(US.DefaultStateKey).Append("#"); //Default start state key
            retVal.Append(US.getMsisdn()).Append("#");
			retVal.Append(US.UserName).Append("#");
			retVal.Append(US.Password).Append("#");
			retVal.Append("#"); //Premium + other
			retVal.Append("#"); // Reserved
			
			retVal.Append(LLPConstants.APPLICATION_ID);
			retVal.Append(LLPConstants.APPLICATION_PASSWORD);
			
			retVal.Append("1" + "#"); //Version Batch
			retVal.Append("1" + "#"); //Current BatchPart
			
			retVal.Append(getSessionId()).Append("#");
			
			retVal.Append(Version.getDeviceId()).Append("#");
			retVal.Append(US.BrandId).Append("#");
			
			retVal.Append("$$");
			retVal.Append("RQAP").Append("#");
			retVal.Append("1" + "#");    // data products version
			retVal.Append("2" + "#");	// charging profile
			retVal.Append("$$");
			
			return retVal.ToString();
		}
		
		
		/// <summary>
		/// Builds one page entry of an RQMA request and stamps the page with the current RequestId;
		/// addMapPagesRequests advances the id afterwards. Each entry carries the header, datum,
		/// grid, page center, size, scale and map type, the image settings and the route context.
		/// </summary>
		private string buildOneMapRequest(MapPage page, int RequestID)
		{
			
			StringBuilder sb = new StringBuilder();
			
			sb.Append(headerRequestParams2LLP(dataManager.userSettings.MapProviderId, (byte)Map.currentGridId));
			
			page.m_requestId = m_HeaderRequest.RequestId; //Table Mapping
			
			sb.Append("1" + "#");
			sb.Append(m_HeaderRequest.ResponseDatumId + "#");
			sb.Append((byte)Map.currentGridId + "#");
			
			sb.Append("" + "#"); //reserved
			sb.Append("" + "#"); //reserved
			
			int center_x = page.m_center.East;
			int center_y = page.m_center.North;
			// At high scale, an east value beyond plus or minus MaxHalfLat is moved once by
			// MaxLat. For example, a center at MaxHalfLat + 10 is sent as MaxHalfLat + 10 -
			// MaxLat.
			if (dataManager.getMap().isHighScale())
			{
				if (center_x > Map.MaxHalfLat)
				{
					center_x -= Map.MaxLat;
				}
				else if (center_x < -Map.MaxHalfLat)
				{
					center_x += Map.MaxLat;
				}
			}
			sb.Append(center_x + "#");
			sb.Append(center_y + "#");
			sb.Append(page.m_center.getZone() + "#");
			sb.Append((page.m_center.getNorthHalf() ? "0" : "1") + "#");
			sb.Append(page.m_width + "#");
			sb.Append(page.m_height + "#");
			
			sb.Append(page.m_iScale + "#");
			sb.Append(page.m_iMapType + "#"); //Map, Satellite, Hybrid
			byte imageFormat = 0;
			byte colorDepth = 0;
			string nightMode = null;
			// Map type 0 asks for image format 1 at color depth 8 with an empty night-mode token;
			// any other type asks for format 0 at depth 24, with 75 in that token.
			if (page.m_iMapType != 0)
			{
				imageFormat = 0;
				colorDepth = 24;
				nightMode = "75";
			}
			else
			{
				imageFormat = 1;
				colorDepth = 8;
				nightMode = "";
			}
			
			sb.Append(imageFormat + "#");
			sb.Append(colorDepth + "#");
			sb.Append("" + "#");
			sb.Append(nightMode + "#");
			
			bool isFinetune = false;
			
			// Fine-tune is asked for at high scale, or when formatted route directions exist
			// without route coordinates.
			if (dataManager.getMap().isHighScale() ||
				(dataManager.routeDirectInstructions != null && dataManager.routeDirectInstructions.getFormattedDirections() != null && dataManager.routeDirectInstructions.getRouteCoordinates() == null )) {
				isFinetune = true;
			}
			
			if (isFinetune) {
				sb.Append("1" + "#");
			} else {
				
				sb.Append("0" + "#");
			} 
			
			// While a last route search exists, pages carry routeMiniSessionId; otherwise they
			// carry 0.
			if (dataManager.getLastRouteSearchData() != null) {
				
				sb.Append(dataManager.routeMiniSessionId).Append("#");
				
			} else {
				
				sb.Append("0").Append("#");
				
			}
			sb.Append("0" + "#"); //tile Version
			sb.Append("0" + "#"); //partFlags: 0-return entire tile, 1-return extended tile, 2-return front part of extended tile, 3-return back part of extended tile
			if (MainFSM.isPhoneHD)
			{
				sb.Append("FINE" + "#"); //Device orientation LANDSCAPE/PORTRAIT
			}
			else
			{
				sb.Append("FINE" + "#"); //Device orientation LANDSCAPE/PORTRAIT
			}
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Sends every valid, in-view page that has not yet been requested, nearest first, in RQMA
		/// messages of at most MaxMapsInRequest pages each. Each message is queued through
		/// dataManager.addRequest together with the page indexes it holds. Returns how many pages
		/// were put into messages. MaxMapsInRequest must be at least 1, since the first page chosen
		/// is stored in curArr before any flush.
		/// </summary>
		public int addMapPagesRequests(MapPage[] MapPagesList, int MaxMapsInRequest)
		{
			
			StringBuilder sbMany = new StringBuilder();

            int mapsToSend = 0; // total requests
			int iTotalMapsInMessage = 0;
			
			int distanceToLoadFirst = 0;
			
			
			// Distance limits of the successive passes. Each pass takes the pages within its limit
			// that earlier passes left behind, so near pages fill the first messages.
			int[] plusDistanceArray = new int[]{1, 5, 9, 13, 17, 50};
			
			sbMany.Append("#");
			
			
			
			for (int i = 0; i < MapPagesList.Length; i++)
			{
				if ((MapPagesList[i] != null) && (MapPagesList[i].m_bValid) && (MapPagesList[i].m_bInView))
				{
					if (MapPagesList[i].m_bDataRequested == 0 ) //must have been reset before new area
					{
						mapsToSend++;
					}
				}
				
			}
			
			// When everything fits into one message, the first pass's limit becomes 100, so all
			// pages within that distance are taken at once.
			if (mapsToSend <= MaxMapsInRequest)
			{
				plusDistanceArray[0] = 100;
			}
			
			int reqIndex = 0;
			long[] curArr = new long[MaxMapsInRequest];
			
			for (int i = 0; i < plusDistanceArray.Length; i++)
			{
				
				for (int j = 0; j < MapPagesList.Length; j++)
				{
					if ((MapPagesList[j] != null) && (MapPagesList[j].m_bValid) && (MapPagesList[j].m_bInView))
					{
						if (MapPagesList[j].m_bDataRequested == 0 )
						{
							if (MapPagesList[j].m_distFrCenter <= plusDistanceArray[i])
							{
								
								// Each chosen page is built with the current RequestId and marked
								// as requested, so later passes and later calls skip it; the id
								// then moves on for the next page.
								sbMany.Append(buildOneMapRequest(MapPagesList[j], m_HeaderRequest.RequestId));
								
								//Table Mapping
								MapPagesList[j].m_bDataRequested = 1; //modifying here, to not dup requests
								
								// table mapping
								m_HeaderRequest.RequestId++;
								
								iTotalMapsInMessage++;
								distanceToLoadFirst++;
								
								
								curArr[reqIndex++] = MapPagesList[j].m_pageIndex;
							}
						}
					}
						
						
					// A message goes out when it is full, or when the last counted page has been
					// added. Example: 7 pages with a limit of 3 give messages of 3, 3 and 1 pages.
					// The body starts with '#', so inserting the count and then RQMA# in front
					// gives RQMA#3#..., and five '#' close it.
					if ((iTotalMapsInMessage == MaxMapsInRequest) || ((mapsToSend == distanceToLoadFirst) && iTotalMapsInMessage > 0))
					{
						//create and send request
						
						sbMany.Insert(0, iTotalMapsInMessage);
						sbMany.Insert(0, "RQMA#");
						
						//page ending
						sbMany.Append("#####");
						
						CommRequest crTemp = new CommRequest(sbMany.ToString());
						crTemp.setPagesId(curArr);
						
						dataManager.addRequest(crTemp);
						
						//clean buffer
						sbMany.Remove(0, sbMany.Length);
						sbMany.Append("#");
						
						iTotalMapsInMessage = 0;
						reqIndex = 0;
						curArr = new long[MaxMapsInRequest];
					}
					
					if (mapsToSend == distanceToLoadFirst)
					{
						break;
					}
				}
			}
			
			return distanceToLoadFirst;
		}
		
		/// <summary>
		/// Builds an RQRO request for one route between two coordinates, using the route provider
		/// and the default grid; iInstructions chooses between navigation and routing output. No
		/// page is passed, so no page is stamped with a route request id.
		/// </summary>
		public CommRequest buildLLPRouteRequests(MapPage[] MapPagesList, Coord coordAddressSource,
						Coord coordAddressDest, int routeFromDirectionIndex, int routeToDirectionIndex,
						int iMaxMapsInRequest, int iRouteSessionId, int iInstructions, int  iAzimuth, int iZone, int iFromCoordId, int iToCoordId)
		{
			CommRequest routesCommRequest = null;
			StringBuilder sb = new StringBuilder();
			
			string providerID = dataManager.userSettings.RouteProviderId;
			
			sb.Append("RQRO" + "#" + "1" + "#");
			sb.Append(headerRequestParams2LLP(providerID, (byte)Map.DEFAULT_GRID_ID));
			
			sb.Append(iRouteSessionId).Append("#");
			sb.Append("0" + "#"); // Quantifier
			
			sb.Append(buildLLPOneRouteRequest(iRouteSessionId, null, coordAddressSource, coordAddressDest, routeFromDirectionIndex,
				routeToDirectionIndex, iFromCoordId, iToCoordId, iInstructions, iAzimuth, iZone));
			
			m_HeaderRequest.RequestId++;
			
			routesCommRequest = new CommRequest(sb.ToString());
			
			return routesCommRequest;
		}
		
		/// <summary>
		/// Writes the route query: the page scale or an empty token, route options from user
		/// settings, the instructions type and language, the azimuth, the source and destination
		/// coordinates, then the tile block and the two direction blocks. Tiles are asked for only
		/// with type 0. The formatted block is sent only for type 1 and the unformatted block only
		/// for type 0, each needing a non-zero end index; a block that is not sent is written as
		/// 0#.
		/// </summary>
		private string buildLLPOneRouteRequest(int routeSessionId, MapPage page, Coord coordAddressSource,
				Coord coordAddressDest, int routeFromDirectionIndex, int routeToDirectionIndex,
		                                       int iFromCoordId, int iToCoordId,  
				/* Instructions One Page Request */ int iInstructionsType, int iAzimuth, int iZone)
		{
			StringBuilder sb = new StringBuilder();
			
			// A given page gets the current RequestId as its route request id, and the id then
			// moves on.
			if (page != null) {
				page.m_iRouteRequestId = m_HeaderRequest.RequestId;
				
				m_HeaderRequest.RequestId++;
				
				sb.Append((page.m_fMeterPerPixel) + "#");
			}
			else {
				sb.Append("#");
			}
			
			if (dataManager.IsDemo)
			{
				sb.Append(dataManager.userSettings.RouteType + 3 + "#");
			}
			else
			{
				sb.Append(dataManager.userSettings.RouteType + "#");
			}
			
			sb.Append(("2" + "#" ));		/*# Best segments for start / end*/
			
			sb.Append(dataManager.userSettings.VehicleType + "#");    //car

            sb.Append(dataManager.userSettings.MeasurmentMethod + "#");	/*# distance*/
			
			sb.Append(("3" + "#" ));
						
			sb.Append(dataManager.userSettings.TollFree + "#"); //TOLL_ROAD_ALLOW

			sb.Append(dataManager.userSettings.UseFerries).Append("#");

            // Include Avoid/Accept restricted while routing
            sb.Append(MainFSM.getInstance().m_dataManager.userSettings.RestrictedAreaUse).Append("#");
            
			sb.Append(iInstructionsType + "#");
			sb.Append(dataManager.userSettings.getRouteInstructionsLanguage() + "#");
			
			sb.Append(("-1" + "#" ));
			
			sb.Append("1" + "#"); //RequestFormatType - should must be 1 - GENERAL
			
			sb.Append(iAzimuth + "#"); //azimuth
			
			// source of trip
			sb.Append(("1" + "#"));                     //Specifies whether a location is set
			
			sb.Append(coordAddressSource.toLLP((byte)Map.DEFAULT_GRID_ID, m_HeaderRequest.ResponseDatumId));
			
			sb.Append(("1" + "#"));
			sb.Append(("-1" + "#"));
			
			// destination of trip
			sb.Append(("1"+ "#"));
			
			sb.Append(coordAddressDest.toLLP((byte)Map.DEFAULT_GRID_ID, m_HeaderRequest.ResponseDatumId));
			
			// the request must always tell wether graphical data (1) or just the line (0) should be sent
			bool isGraphical = (iInstructionsType == 0);
			
		
			if (isGraphical)
			{
				sb.Append("1" + "#"); //kind of tile request. 0 for visible tiles, 1 for tiles around the trraped location
				
				// A non-zero end coordinate id asks for the single tile between the two coordinate
				// ids. Otherwise a page, if one is given, asks for one tile of its size around its
				// center; with neither, nothing follows the 1# token.
				if (iToCoordId != 0)
				{				
					sb.Append(1);						// single tile
					sb.Append("#");
					sb.Append(0); 					 	// don't need extended
					sb.Append("#");
					sb.Append(iFromCoordId); 			// from coord
					sb.Append("#");
					sb.Append(iToCoordId); 				// to coord
					sb.Append("#");
					sb.Append(0);						// don't force map only output
					sb.Append("#");
				}
				else if (page != null)
				{
					sb.Append(0);
					sb.Append("#");
					sb.Append(1);	// 1 page
					sb.Append("#");
					sb.Append(page.m_width);
					sb.Append("#");
					sb.Append(page.m_height);
					sb.Append("#");
					sb.Append(page.m_center.toLLP((byte)Map.DEFAULT_GRID_ID, m_HeaderRequest.ResponseDatumId));
				}
			}
			else
			{
				sb.Append("0" + "#");
			}
			
			if (routeToDirectionIndex != 0 && iInstructionsType == 1)
			{// we got direction indexes to fetch
				sb.Append(addRequiredDirections("1" + "#", routeFromDirectionIndex, routeToDirectionIndex));
			}
			else
			{
				sb.Append("0" + "#");
			}
			
			if (routeToDirectionIndex != 0 && iInstructionsType == 0)
			{// we got direction indexes to fetch
				sb.Append(addRequiredDirections("0" + "#", routeFromDirectionIndex, routeToDirectionIndex));
			}
			else
			{
				sb.Append("0" + "#");
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Writes one direction request block. For example, formatted directions from 0 to 9999
		/// give 1#1#1##0#9999#3#.
		/// </summary>
		private string addRequiredDirections(string isFormatDirections, int routeFromDirectionIndex, int routeToDirectionIndex)
		{
			StringBuilder local = new StringBuilder();
			
			local.Append("1" + "#"); //required direction lo for route
			local.Append(isFormatDirections);//required kind of directions
			local.Append("1" + "#"); //kind of directions required
			local.Append("" + "#");
			local.Append(routeFromDirectionIndex + "#");
			local.Append(routeToDirectionIndex + "#");
			local.Append("3" + "#");
			return local.ToString();
		}
		
		/// <summary>
		/// Builds an RQGO geocode request for the results from..to with the geocode provider; the
		/// address writes itself through toLLPString(false). parseRSGO fills gaps in the answer
		/// from lastSearchData's query, not from this address.
		/// </summary>
		public CommRequest addAddressRequest(GeoItem address, int from, int to, int miniSessionId)
		{
			StringBuilder sb = new StringBuilder();
			_ = dataManager.userSettings.GeoCodeProviderId;
			
			sb.Append("RQGO" + "#" + "1" + "#");
			sb.Append(headerRequestParams2LLP(dataManager.userSettings.GeoCodeProviderId, (byte)Map.DEFAULT_GRID_ID));
			
			sb.Append("0"+"#");
			sb.Append(miniSessionId + "#");
			
			sb.Append("0" + "#"); //Specify search response
			
			sb.Append(from + "#");
			sb.Append(to + "#");
			sb.Append("" + "#"); //Specify Result item category
			sb.Append("" + "#"); //Specify Result item Field
			sb.Append("2" + "#"); //GeoQuerry
			sb.Append(address.toLLPString(false));
			
			m_HeaderRequest.RequestId++;
			
			return new CommRequest(sb.ToString());
		}
		
		/// <summary>
		/// Builds an RQII query. Modes 7, 8 and 9 use the other-information query, with its field
		/// 22 as the provider and a range from 0 to 1, or up to the advertisement count minus 1 for
		/// mode 9. Every other mode uses the search query and its own range. The mode then also
		/// picks the query body, the category text and the closing flag.
		/// </summary>
		public CommRequest addPoiRequest(ProviderData dpPoi, int poiMode, int miniSessionId)
		{
			StringBuilder sb = new StringBuilder();
			
			GeoItem query;
			int from, to;
			String theProviderId;
			
			if (poiMode == 7 ||
				poiMode == 8 ||
				poiMode == 9)
			{
				query = dpPoi.getOtherInformationQuery();
				theProviderId = query.getField(22);
				from = 0;
				
				if (poiMode == 9)
				{
					to = Version.getAdvertisementsCountToRequest() - 1;
				}
				else
				{
					to = 1;
				}
			}
			else
			{
				
				query = dpPoi.getSearchQuery();
				theProviderId = dpPoi.getProviderId();
				from = dpPoi.getFrom();
				to = dpPoi.getTo();
			}
			
			sb.Append(openMiniSessionSequence(query, theProviderId, from, to, miniSessionId));
			
			sb.Append("1" + "#" );
			sb.Append("0" + "#" );
			sb.Append("" + "#");
			sb.Append("" + "#");
			sb.Append("1" + "#"); // LEVELS_COMMAND
			
			switch (poiMode)
			{
				// Modes 8 and 9 send the query through toLLPString(true); 2, 6 and 7 send field 11
				// and the query coordinate, which must not be null; 3, 10 and 11 send
				// toLLPString(false). Any other mode writes no query body here.
				case 8:
				case 9:
				sb.Append("2" + "#");
				sb.Append(query.toLLPString(true));
				break;
				case 2:
				case 6:
				case 7:
				sb.Append("1" + "#");
				string temp = query.getField(11);
				if (!string.IsNullOrEmpty(temp))
				{
					sb.Append(temp);
				}
				sb.Append("#");

				// do query...
				sb.Append("1" + "#");	// one coordinate
				sb.Append(query.coord.toLLP((byte)Map.DEFAULT_GRID_ID, m_HeaderRequest.ResponseDatumId));
				break;
				case 3:
				case 10:
				case 11:
				sb.Append("2" + "#");
				
				// When field 3 has text, field 13 is cleared on the caller's own query object
				// before it is written. Field 3 must not be null here.
				if (query.getField(3).Length > 0)
				{
					query.setField(13, "");
				}
				
				sb.Append(query.toLLPString(false));
				
				break;
			}
			
			sb.Append("0" + "#" );
			sb.Append("1" + "#" );
			
			// Fields 14 to 17 are sent back as a group when field 14 has text; otherwise a single
			// 0# is written.
			if (!StringUtils.isEmpty(query.getField(14),true))
			{
				sb.Append(query.getField(14) + "#");
				sb.Append(query.getField(15) + "#");
				sb.Append(query.getField(16) + "#");
				sb.Append(query.getField(17) + "#"); 
			}
			else {
				sb.Append("0" + "#");
			}
						
			
			// Modes 6 and 7 send fixed category names; all other modes send field 12.
			if (poiMode == 6) {
				sb.Append("MOS");
				
			}
			else if (poiMode == 7) {
				sb.Append("SYNOP");
								
			}
			else{
				sb.Append(query.getField(12));
			}

			sb.Append("#");
			
			
			sb.Append("" + "#");
			
			sb.Append("" + "#");
			
			// Modes 10 and 11 end with 3# and 4#; all other modes end with an empty token.
			switch (poiMode)
			{
				case 10:
				// Brodcast SpeedLimits
				sb.Append("3" + "#");
				break;
				case 11:
				// Brodcast SpeedLimits for full screen
				sb.Append("4" + "#");
				break;
				default:
				sb.Append("" + "#");
				break;
			}
			
			m_HeaderRequest.RequestId++;
			
			return new CommRequest(sb.ToString());
		}
		
		/// <summary>
		/// Writes RQRS#count# and then id and key# for each resource, as buildLLPResourceRequests
		/// does, but leaves the key out when the table lacks it. Some ids also get _ and a language
		/// appended: the language encoding for 33 and 41, and for 58 the sound language, or the one
		/// the user chose when that setting is empty. Example: id 33, key k and encoding en give
		/// 33#k_en#. Failures are swallowed, so the entry still ends with #.
		/// </summary>
		public CommRequest addResourcesRequest(int[] resourceRequests, Hashtable hashResourceIdKey)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("RQRS").Append("#");
			sb.Append(resourceRequests.Length).Append("#");
			
			for (int i = 0, j = resourceRequests.Length; i < j; i++)
			{
				sb.Append(resourceRequests[i]).Append("#");
				
				if (hashResourceIdKey.ContainsKey(resourceRequests[i]))
				{
					sb.Append(hashResourceIdKey[resourceRequests[i]]);
				}
				
                // Set Language
                try
                {
                	switch (resourceRequests[i])
					{
					case 33:
					case 41:
						sb.Append("_").Append(dataManager.userSettings.getLanguageEncoding());
						break;

					case 58: // Language Locale Code
						string str = dataManager.userSettings.SoundLanguage;
						if (string.IsNullOrEmpty(str))
						{
							str = dataManager.getSoundLanguageThatTheUserChoose();						
						}
						sb.Append("_").Append(str);
						break;
					
					default:
						break;
					}
                   
                }
                catch (Exception e)
                {
                    e.ToString();
                }
				
				sb.Append("#");
			}
			
			m_HeaderRequest.RequestId++;
			
			return new CommRequest(sb.ToString());
		}
		
		/// <summary>
		/// Builds an RQAT request with an empty provider, an empty licence operation, the given
		/// credentials and two empty tokens, and leaves RequestId unchanged. parseRSAT takes the
		/// credentials it stores from the answer's RSMR LoginItem, not from these arguments.
		/// </summary>
		public CommRequest buildAuthRequest(string userName, string password)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("RQAT").Append("#").Append(1).Append("#");
			sb.Append(headerRequestParams2LLP("", (byte)Map.DEFAULT_GRID_ID));
			
			sb.Append("#"); //Licence Operation
			
			sb.Append(userName).Append("#").Append(password).Append("#");
			
			sb.Append("#"); //License Parameters
			
			sb.Append("#"); //CRM update Requests
			
			return new CommRequest(sb.ToString());
		}
		
		/// <summary>
		/// Starts an RQII request with the record code, the header for the provider, the mini
		/// session id, 0# and the result range. Callers append the rest and advance RequestId.
		/// </summary>
		private StringBuilder openMiniSessionSequence(GeoItem poi, string providerId,
			/* from to index */ int fromIndex, int toIndex, int miniSessionId)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("RQII").Append("#").Append("1").Append("#");
			
			sb.Append(headerRequestParams2LLP(providerId, (byte)Map.DEFAULT_GRID_ID));
			
			sb.Append(miniSessionId + "#");
			sb.Append("0" + "#"); //specify search response
			
			/* from to index */
			sb.Append(fromIndex + "#");
			sb.Append(toIndex + "#");
			
			return sb;
		}
		
		/// <summary>
		/// Asks the provider that returned a POI (field 22) for more details, with range 0 to 1. It
		/// sends back values that parseRSII stored from the earlier answer: field 17, or 0 when it
		/// is empty, and field 21.
		/// </summary>
		public CommRequest addExtendedInformationRequest(PoiItem poi, int miniSessionId)
		{
			StringBuilder sb = openMiniSessionSequence(poi, poi.getField(22), 0, 1, miniSessionId);
			sb.Append("1" + "#"); //level commands include more POI details
			
			sb.Append("0" + "#");
			
			sb.Append("" + "#"); // Extended Properties related
			sb.Append("" + "#");
			
			sb.Append("1" + "#"); //Extended Info Format
			sb.Append("2" + "#"); // always 2
			sb.Append(poi.toLLPString(false));
			
			sb.Append("0" + "#");
			sb.Append("1" + "#"); //numberOfMapperQueries
			sb.Append("1" + "#"); //randomAccess
			sb.Append("" + "#"); //minScopeLevel
			sb.Append("" + "#"); //maxScopeLevel
			sb.Append("" + "#"); //mapperFlag
			
			if (string.IsNullOrEmpty(poi.getField(17)))
			{
				sb.Append(0);
			}
			else
			{
				sb.Append(poi.getField(17));
			}

			sb.Append("#");
			
			sb.Append(12 + "#"); //maxReceivedTotal
			
			sb.Append("" + "#"); //contextSizeFactor
			
			sb.Append(poi.getField(21) + "#");
			
			sb.Append("2" + "#"); //responseFlag
			
			m_HeaderRequest.RequestId++;
			
			return new CommRequest(sb.ToString());
		}
		
		/// <summary>
		/// Builds an RQPV request for the given operation, with the msisdn as its one extra
		/// parameter; the run of empty tokens and the fixed text after it are sent as they stand.
		/// RequestId is not advanced.
		/// </summary>
		public CommRequest buildProvisioningRequest(int provisionOperation)
		{
			StringBuilder local = new StringBuilder();
			
			local.Append("RQPV").Append("#").Append("1").Append("#");
			
			local.Append(headerRequestParams2LLP("", (byte)Map.DEFAULT_GRID_ID));
			
			local.Append(provisionOperation + "#");
			
			local.Append("" + "#");
			
			// Additional parameters
			local.Append("1" + "#");	// 1 more parameter
			local.Append(dataManager.userSettings.getMsisdn()).Append("#");
			local.Append("################");
			local.Append("Monthly TBT");
			local.Append("#");
			
			return new CommRequest(local.ToString());
		}
		
		/// <summary>
		/// Reads per-parameter results of a report. Status 0 reads and drops the error record and
		/// marks the item false; any other status marks it true. Two trailing tokens end each
		/// entry. Any exception returns null data with a 0,0 error.
		/// </summary>
		private ParsedResponse parseRSRP(LLPTokenizer llpTok)
		{
			ParsedResponse retValue = new ParsedResponse((int)Response.RESPONSE_SET_REPORT);
			
			try {
				int parametersCount = llpTok.nextInt();
				
				int parameterId;
				int parameterErr;
				bool status;
				
				ReportManagerItem[] itemsArray = new ReportManagerItem[parametersCount];
				
				for (int index = 0; index < parametersCount; index++) {
					
					parameterId = llpTok.nextInt();
					parameterErr = llpTok.nextInt();
					
					if (parameterErr == 0) {
						status = false;
						LLPError er = new LLPError(llpTok);
						
					}
					else {
						status = true;
					}
					
					llpTok.skip(1); //pollingCode
					
					llpTok.skip(1); //leftover
					
					itemsArray[index] = new ReportManagerItem(parameterId, status);
				}
				
				retValue.SetParsedResponse(0, 0, 0, itemsArray, null);
				
			}
			catch (Exception) {
				retValue.SetParsedResponse(0, 0, 0, null, new LLPError(0, 0, null));
			}
			
			return retValue;
		}
		
		/// <summary>
		/// Skips two leading integers. Status 0 returns the server's error; any other status
		/// returns success with null data and no error. On an exception the type is set to 1, the
		/// value of RESPONSE_SET_MAIN_RESPONSE, with a fixed Provision Add error.
		/// </summary>
		private ParsedResponse parseRSPV(LLPTokenizer llpTok)
		{
			ParsedResponse pr = new ParsedResponse((int)Response.RESPONSE_SET_PROVISION);
			
			try
			{
				llpTok.nextInt();

				llpTok.nextInt();
				int test = llpTok.nextInt();
				
				if (test == 0)
				{
					LLPError error = new LLPError(llpTok);
					pr.SetParsedResponse(null, error);
					
					return pr;
				}
				
				pr.SetParsedResponse(null, null);
				
				return pr;
			}
			catch (Exception)
			{
				pr.SetType(1);
				pr.SetParsedResponse(null, new LLPError(1, 1, "Provision Add"));
				
				return pr;
			}
		}
		
		/// <summary>
		/// Builds an RQII category query for a country and a category, with range -1 to -1 and no
		/// query item, followed by three empty tokens.
		/// </summary>
		public CommRequest addCategoryRequest(String providerId, String country, String category, int miniSessionId)
		{
			StringBuilder sb = openMiniSessionSequence(null, providerId, -1, -1, miniSessionId);
			
			sb.Append("0" + "#" );
			sb.Append("0" + "#" );
			sb.Append(country).Append("#");
			sb.Append(category).Append("#");
			sb.Append("" + "#"); //Result item category
			sb.Append("" + "#"); //Result item Field
			sb.Append("" + "#"); //Extended prop values
			
			m_HeaderRequest.RequestId++;
			
			return new CommRequest(sb.ToString());
		}
		
		/// <summary>
		/// Reads category entries: field 17 and field 14, then a counted list of field 15 values,
		/// each followed by a counted list of field 16 values, all written through setField on the
		/// same item. A failure inside one item is swallowed and the loop moves on to the next; a
		/// failure anywhere else returns zero ids and count with null data.
		/// </summary>
		private ParsedResponse parseRSIICategory(LLPTokenizer llpTok)
			
		{
			PoiItem[] itemsArray = null;
			ParsedResponse pr = new ParsedResponse((int)Response.RESPONSE_SET_INFORMATION_CATEGORY);
			
			try {
				
				llpTok.skip(1);
				
				int responseId = llpTok.nextInt();
				
				int poiCodeMiniSessionId = llpTok.nextInt();
				int responseCategory = llpTok.nextInt();
				
				LLPError error;
				
				if (responseCategory == 0) {
					error = new LLPError(llpTok);
					pr.SetParsedResponse(responseId, poiCodeMiniSessionId, 0, null, error);
					
					return pr;
				}
				else {
					
					llpTok.skip(2);
					
					int numOfItems = llpTok.nextInt();
					
					itemsArray = new PoiItem[numOfItems];
					
					for (int i = 0; i < numOfItems; i++) {
						try
						{
							itemsArray[i] = new PoiItem();
							
							itemsArray[i].setField(17, llpTok.nextString());
							
							itemsArray[i].setField(14, llpTok.nextString());
							int size1 = llpTok.nextInt();
							for (int j = 0; j < size1; j++)
							{
								itemsArray[i].setField(15,llpTok.nextString());
								
								int size2 = llpTok.nextInt();
								for(int k= 0; k < size2; k++)
								{
									itemsArray[i].setField(16,llpTok.nextString());
								}
								
							}
						} catch (Exception e) { e.ToString(); }              
					}
					
					pr.SetParsedResponse(responseId, poiCodeMiniSessionId, numOfItems, itemsArray, null);
					
					return pr;
				}
			}
			catch (Exception) { }
			
			pr.SetParsedResponse(0, 0, 0, null, null);
			
			return pr;
		}

		/// <summary>
		/// numOfBytes is the decimal byte count taken from the property value; a value that is not
		/// a number throws to the caller. The bytes are read straight from the stream. If the
		/// stream ends first, imageData stays null and is still passed to ImageManager.createImage
		/// with the announced length.
		/// </summary>
		private System.Drawing.Image parseMIMEImage(string numOfBytes, LLPTokenizer llpTok)
		{
			
			int numberOfBytesToRead = Int32.Parse(numOfBytes);
			byte[] imageData = null;
			try
			{
				imageData = llpTok.nextBytes(numberOfBytesToRead, true);
			}
			catch (LLPTokenizerEOFException) { /* it's ok - just don't assign image... */ } 

            System.Drawing.Image imageParsed = ImageManager.createImage(imageData, 0, numberOfBytesToRead);
			
			return imageParsed;
		}

		/// <summary>
		/// Reads one sponsorship record, whatever numOfItems says, into the object from
		/// dataManager.getSponsorship(true, true): field 24, the coordinate, the extension pairs
		/// and the provider id. The response itself carries no data, only the ids and a count of 0.
		/// </summary>
		private ParsedResponse parseSponsorship(LLPTokenizer llpTok, int numOfItems, int responseId, int poiCodeMiniSessionId)
		{
			ParsedResponse pr = new ParsedResponse((int)Response.RESPONSE_SET_SPONSORSHIP);
			Advertisement sponsorship;
			int extentionsSize, j;
			
			try {
				sponsorship = dataManager.getSponsorship(true, true);
				
				llpTok.skip(1);// Brand ID
				llpTok.skip(1);// Advertisement ID
				
				sponsorship.setField(24, llpTok.nextString());
				llpTok.skip(1);// Properties
				sponsorship.setCoordinate(new Coord(llpTok));
				llpTok.skip(1);// Branch
				
				extentionsSize = llpTok.nextInt();
				for (j = 0; j < extentionsSize; j++) {
					sponsorship.setExtensions(new string[]{llpTok.nextString(), llpTok.nextString()});
				}
				llpTok.skip(4);
				sponsorship.setField(25, dataManager.userSettings.AdvertiseProviderId);
				
				
				pr.SetParsedResponse(responseId, poiCodeMiniSessionId, 0, null, null);
			}
			
			catch (Exception)
			{
				pr.SetParsedResponse(responseId, poiCodeMiniSessionId, 0, null, null);
			}

			return pr;
		}
		
		/// <summary>
		/// Parsing advertisement
		/// </summary>
		private ParsedResponse parseAdvertisement(LLPTokenizer llpTok, int numOfItems, int responseId, int poiCodeMiniSessionId)
		{
			// Resets the advertisement manager, then reads numOfItems records into an array from
			// createAdvertisements. Each record holds the brand id, field 24, the first branch
			// coordinate, the extensions and the provider id. The response carries no data, only
			// the ids and PoiTotalItemCount from parseRSII; an exception returns a count of 0.
			ParsedResponse pr = new ParsedResponse((int)Response.RESPONSE_SET_ADVERTISEMENT);
			
			dataManager.getAdvertisementManager().reset();
			
			try {
				
				Advertisement[] advArray = dataManager.getAdvertisementManager().createAdvertisements(numOfItems);
				
				ArrayList removedAdd = new ArrayList();
				
				bool isRemoveAdvertisementFromList;
				int counter, j;
				string id;
				
				for (counter = 0; counter < numOfItems; counter++)
				{
					advArray[counter] = new Advertisement((byte)22);
					
					id = llpTok.nextString(); // BrandID
					advArray[counter].setField(22, id);
					
					llpTok.skip(1);// Advertisement ID
					
					advArray[counter].setField(24, llpTok.nextString());
					
					llpTok.skip(1);// Properties
					
					advArray[counter].addFirstBranch(new Coord(llpTok));
					
					llpTok.skip(1);// Branch
					
					j = llpTok.nextInt();

					isRemoveAdvertisementFromList = parseAdvertisementExtensions(llpTok, j, advArray[counter]);
					
					llpTok.skip(4);
					
					advArray[counter].setField(25, dataManager.userSettings.AdvertiseProviderId);
					
					if (isRemoveAdvertisementFromList)
					{
						removedAdd.Add(counter);
					}
				}
				
				int totalRemovedAdds = removedAdd.Count;
				
				if (totalRemovedAdds > 0)
				{
					int removedAddsIndex;
					for (int i = 0; i < totalRemovedAdds; i++)
					{
						removedAddsIndex = (int)removedAdd[i];
						advArray[removedAddsIndex] = null;
					}
					
					Advertisement[] tempArray = dataManager.getAdvertisementManager().createAdvertisements(numOfItems - totalRemovedAdds);
					
					int tempArrayCounter = 0;
					
					for (int i = 0; i < numOfItems; i++)
					{
						if (advArray[i] != null)
						{
							tempArray[tempArrayCounter] = advArray[i];
							tempArrayCounter++;
						}
					}
				}
				
				// update impressions/exposures
				dataManager.getAdvertisementManager().updateTotalExposureCounters();

				pr.SetParsedResponse(responseId, poiCodeMiniSessionId, PoiTotalItemCount, null, null);
				
				return pr;
				
			}
			catch (Exception)
			{
				pr.SetParsedResponse(responseId, poiCodeMiniSessionId, 0, null, null);
				return pr;
			}
		}
		
		/// <summary>
		/// Reads propertiesCount key/value pairs into the advertisement. Image keys hold a byte
		/// count of raw data that follows at once; an image URL queues a download; basic extension
		/// names are stored as they are; keys containing Branch_UTM add branch coordinates. Any
		/// other key of the form prefix_suffix is grouped by its suffix: ExtraDataType values go
		/// into a type table, description values are dropped, and the rest go into a value table.
		/// </summary>
		private bool parseAdvertisementExtensions(LLPTokenizer llpTok, int propertiesCount, Advertisement advertisement)
		{
			bool isRemoveAdvertisementFromList = true;
			
			if (propertiesCount > 0)
			{
				string[] keyValue = new string[2];
				Hashtable adsExtraData_Type = new Hashtable();
				Hashtable adsExtraData_Value = new Hashtable();
				
				int index;
				string extraDataKeyIndex = null;
				
				for (int i = 0; i < propertiesCount; i++) {
					
					keyValue[0] = llpTok.nextString();
					keyValue[1] = llpTok.nextString();
					
					if (keyValue[0].Equals("AdMIME") || keyValue[0].Equals("AdPinMIME")) {
						// A length that is not a number throws past the try to parseAdvertisement,
						// which then drops every advertisement read; a stream that ends early only
						// loses this image.
						int length = System.Int32.Parse(keyValue[1]);
						try {
							byte[] m_ImageData = llpTok.nextBytes(length, true);
							advertisement.setImage(keyValue[0].Equals("AdPinMIME"), m_ImageData);
						}
						catch (Exception e) { e.ToString(); }

					} else if (keyValue[0].Equals("Ad_Image_URL")){

						if (StringUtils.isEmpty(keyValue[1], true) == false)
							getServerOnlineAdImageByUrl(keyValue[1], advertisement);
					
					}else if (dataManager.getAdvertisementManager().getIndexsInListOfRegularExtensions(keyValue[0], LLPConstants.BASIC_ADV_EXTENSIONS_NAMES) != -1) {
						advertisement.setExtensions(keyValue);
						
					}
					else if (keyValue[0].IndexOf("Branch_UTM") != -1) {
						
						Coord coordToParse = parsePropertyStringToCoordinate(keyValue[1]);
						
						if (coordToParse != null) {
							advertisement.addBranchCoord(coordToParse);
						}
					}
					else {
						index = keyValue[0].IndexOf('_');
						if (index != -1) { //Non default extensions
							
							extraDataKeyIndex = keyValue[0].Substring(index + 1);
							
							if (keyValue[0].Substring(0, index).Equals("ExtraDataType")) {
								// Hashtable.Add throws on a repeated suffix, which also ends
								// parseAdvertisement.
								adsExtraData_Type.Add(extraDataKeyIndex, keyValue[1]);
							}
							else if (!keyValue[0].Substring(0, index).Equals("ExtraDataDescription")) {
								adsExtraData_Value.Add(extraDataKeyIndex, keyValue[1]);
							}
						}
					}
				}
				
				//Browse/Phone
				if (adsExtraData_Type != null && adsExtraData_Type.Count > 0)
				{
					string keyType = null;
					object tmpObj = null;
					// Each type is matched with StringUtils.isPartOf against phone, url, video and
					// audio, and paired with the value that shares its suffix. Example: type url
					// under suffix 2 and value x under suffix 2 give browse_url = x.
					foreach (DictionaryEntry entry in adsExtraData_Type)
					{
						keyType = (string) entry.Key;
						tmpObj = adsExtraData_Type[keyType];
						
						if (tmpObj != null)
						{
							if (StringUtils.isPartOf((string) tmpObj, "phone"))
							{
								advertisement.setExtensions(new[] {"phone", (string) adsExtraData_Value[keyType]});
							}
							else if (StringUtils.isPartOf((string) tmpObj, "url"))
							{
								advertisement.setExtensions(new[] {"browse_url", (string) adsExtraData_Value[keyType]}); 
							}
							else if (StringUtils.isPartOf((string) tmpObj, "video"))
							{
								advertisement.setExtensions(new[] {"video_type", (string) tmpObj});
								advertisement.setExtensions(new[] {"video_url", (string) adsExtraData_Value[keyType]}); 
							}
							else if (StringUtils.isPartOf((string) tmpObj, "audio"))
							{
								advertisement.setExtensions(new[] {"audio_type", (string) tmpObj});
								advertisement.setExtensions(new[] {"audio_url", (string) adsExtraData_Value[keyType]});
							}
						}
					}
				}
			}
			return !isRemoveAdvertisementFromList;
		}
		
		/// <summary>
		/// Records that online ads exist, stores the URL on the advertisement and queues an image
		/// request for it under code 34.
		/// </summary>
		private void getServerOnlineAdImageByUrl(string url, Advertisement advertisement)
		{
			if (StringUtils.isEmpty(url, true) == false)
			{
				dataManager.getAdvertisementManager().HasOnlineAds = true;

				advertisement.setImageUrl(url); 
				dataManager.addNewImageRequest(url, 34);
			}
		}

		/// <summary>
		/// Wraps an already formatted report as RQRP#report# with no header, so RequestId is
		/// neither written nor advanced.
		/// </summary>
		public CommRequest buildReportRequest(string report)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("RQRP").Append("#").Append(report).Append("#");

			return new CommRequest(sb.ToString());
		}
		
		/// <summary>
		/// Parses north,east,zone,half text. For example, 3500000,450000,36,1 gives North 3500000,
		/// East 450000, zone 36 and northern half true. Empty text, or any part that fails to
		/// parse, gives null.
		/// </summary>
		private Coord parsePropertyStringToCoordinate(string dataToParse)
		{
			string[] resultArray = null;
			Coord c = null;
			// signed value separated with , utm zone sorth half
			if (!StringUtils.isEmpty(dataToParse))
			{
				c = new Coord();
				resultArray = StringUtils.tokenizeStringByDelimeter(dataToParse, ',');
				
				try
				{
					c.East = (Int32.Parse(resultArray[1]));
					c.North = (Int32.Parse(resultArray[0]));
					c.setZone(byte.Parse(resultArray[2]));
					c.setNorthHalf(resultArray[3].Equals("1"));
				}
				catch (Exception e)
				{
                    e.ToString();

			        c = null;
				}	
			}
			return c;
		}
	}
}
