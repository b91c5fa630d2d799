/*
 * Keeps one process-wide table that maps UI text keys to display strings. The table is seeded with
 * a few built-in English texts when the class is first loaded. Text received as "key=value" lines,
 * either passed to initDictionary or reloaded by initFromStorage, replaces the whole table. Each
 * load also pushes the resolved unit labels to StringUtils, and text passed to initDictionary is
 * saved through StorageManager for later reloads. Lookups through get fall back to the key itself,
 * or to a caller default, when no text is found. The many constants are only keys and hold no
 * display text.
 */
using System;
using System.Collections;
using com.renvavo.amaze.storage;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
	/// <summary>
	/// Only one instance exists: the constructor is private and runs once through the static
	/// theDictionary initializer. Lookups are static, while loading and parsing are instance
	/// methods reached through getInstance. The dictionary is kept as raw text through
	/// StorageManager, not through the Serializable writeObject and readObject methods.
	/// </summary>
	public class AmazeDictionary : Serializable
	{
		/// <summary>
		/// Set to true only after parsed text has been applied by initDictionary or
		/// initFromStorage; the built-in constructor texts alone leave it false.
		/// </summary>
		private static bool isInitiaized = false;

		/// <summary>
		/// Each constant below is a lookup key for get. The string value, not the field name, is
		/// what must appear in the dictionary text; for example, SmsNotSent looks up "WSMS" and
		/// buttonRadarScreen looks up "bRadarScreen".
		/// </summary>
		public const String SmsMessage = "MsgSmsDflt";
		public const String allowSms = "AllowSMS";
		public const String YouAreNotRegToTbt = "YouAreNotRegToTbt";

		public const String TagMsgTeaserText = "MsgTeaserText";
		public const String TagMsgTeaserRegisterNow = "MsgTeaserRegisterNow";
		public const String TagMsgTeaserRegisterLater = "MsgTeaserRegisterLater";
		public const String TagMsgTeaserHowToRegisterText = "MsgTeaserHowToRegisterText";
		public const String TermsOfUseTitleForPremiumBySms = "TermsOfUseTitleForPremiumBySms";

		public const String TagMsgTimeTeaserText = "MsgTimeTeaserText";
		public const String LabelTimeTeaserText = "LabelTimeTeaserText";
		public const String UnlimitedTimeText = "UnlimitedTimeText";
		public const String showStreetTags = "showStreetTags";
		public const String QuestionUpdateSounds = "QuestionUpdateSounds";
		public const String showTooltipsInShortcutMenu = "showTooltipsInShortcutMenu";
		public const String AutomticallyNightMode = "AutomticallyNightMode";
		public const String PushToRecalculate = "PushToRecalculate";

		public const String AmazePremium = "AmazePremium";
		public const String userNamePasswordLabelProvisionScreen = "userNamePasswordLabelProvisionScreen";

		public const String TagNightModeOn = "NightModeOn";
		public const String TagNightModeOff = "NightModeOff";

		public const String TSelectCoord = "TSelectCoord";
		public const String MSelectCoord = "MSelectCoord";
		public const String SelectLat = "SelectLat";
		public const String SelectLon = "SelectLon";
		public const String userCoordDefintion = "userCoordDefintion";
		public const String LatLonDegree = "LatLonDegree";
		public const String LatLonMinutes = "LatLonMinutes";
		public const String LatLonSeconds = "LatLonSeconds";
		public const String JumpToMap = "JumpToMap";
		public const String MsgIllegalBoxInLatLon = "MsgIllegalBoxInLatLon";

		public const String Coord = "Coord";
		public const String CoordOn = "CoordOn";
		public const String CoordOff = "CoordOff";

		public const String TRadarScreen = "TRadarScreen";
		/// <summary>
		/// The value starts with a lowercase "b" and differs from the field name, so dictionary
		/// lines must use "bRadarScreen".
		/// </summary>
		public const String buttonRadarScreen = "bRadarScreen";
		public const String showSpeedTraps = "showSpeedTraps";
		public const String speedTrapPin = "speedTrapPin";
		public const String updateSpeedTraps = "updateSpeedTraps";

		public const String ConfirmBrandDataIsUpdated = "ConfirmBrandDataIsUpdated";
		public const String MsgWaitBrandDataIsUpdated = "MsgWaitBrandDataIsUpdated";

		public const String EarthView = "EarthView";

		public const String AdMissingDescription = "AdMissingDescription";

		public const String CreateNewUser = "CreateNewUser";

		public const String TRouteDstFromAdvertise = "TRouteDstFromAdvertise";
		public const String TRouteSrcFromAdvertise = "TRouteSrcFromAdvertise";
		public const String TWeatherSrcFromAdvertise = "TWeatherFromAdvertise";

		public const String TermsOfUseTitle = "TermsOfUseTitle";
		public const String TermsOfUseBody = "TermsOfUseBody";
		public const String TermsOfUseButton = "TermsOfUseButton";
		public const String AcceptTermsOfUseButton = "AcceptTermsOfUseButton";
		public const String TagTProvisionData = "ProvisionDataScreen";

		//from NavigationMenumenu
		public const String NO_MORE_INFO_FOUND = "NoMoreInfoFound";
		public const String IBSearch = "IBSearch";
		public const String IBRoute = "IBRoute";
		public const String IBMap = "IBMap";
		public const String IBFavorites = "IBFavorites";
		public const String IBTools = "IBTools";
		public const String IBAds = "IBAds";

		public const String TagEComTarProblem = "EComTarProb";
		public const String SelectState = "SelectState";

		public const String TagMSales = "MSales";
		public const String TagPlsWait = "PlsWait";
		public const String MsgLoadDict = "MsgLoadDict";
		public const String TagOthr = "Othr";
		public const String MsgClsApp = "MsgClsApp";
		public const String TagLstNxt = "LstNxt";
		public const String TagLstPrv = "LstPrv";

		//route 
		public const String TagRoutDst = "RoutDst";
		public const String TagRoutKm = "RoutKm";
		public const String TagRoutTime = "RoutTime";
		public const String TagRoutHrs = "RoutHrs";
		public const String TagRout1Hr = "RoutHr";
		public const String TagRout2Hrs = "RoutTwoHrs";
		public const String TagRoutMin = "RoutMin";

		//main menu
		public const String TagTSearch = "TSearch";
		public const String TagTHlp = "THlp";
		public const String TagTMap = "TMap";
		public const String Tag3DMap = "T3DMap";
		public const String TagTRout = "TRout";
		public const String TagTools = "TTools";
		public const String TagSettings = "Settings";
		public const String GPSStatsStatusLabel = "GPSStatsStatusLabel";
		public const String GPSStatsStatusUndefined = "GPSStatsStatusUndefined";
		public const String GPSStatsStatusOffline = "GPSStatsStatusOffline";
		public const String GPSStatsStatusNoSats = "GPSStatsStatusNoSats";
		public const String GPSStatsStatusOK = "GPSStatsStatusOK";
		public const String GPSStatsStatusDemo = "GPSStatsStatusDemo";
		public const String MCOUPON = "MCOUPON";
		//custom menu            
		public const String TagTFavorit = "TFavorit";
		public const String TagBVersion = "TagBVersion";

		//fav
		public const String MsgConfirmFavDel = "MsgConfirmFavDel";
		public const String MsgConfirmFavDelOne = "MsgConfirmFavDelOne";

		//search menu
		public const String TagTSearchAddr = "TSearchAdr";
		public const String TagTSearchPoi = "TSearchPoi";
		public const String TagTSearchGP = "TSearchGP";
		public const String TagTSearchWhitePages = "TSearchWhitePages";

		//map menu
		public const String TagTRoutNew = "TRoutNew";
		public const String TagTMapVector = "TMapVector";
		public const String TagTMapAerial = "TMapAerial";
		public const String TagTMapRaster = "TMapRaster";

		public const String TagTMsg = "TMsg";
		public const String TagTAbout = "TAbout";
		public const String TagTTerms = "TTerms";

		public const String TagMMain = "MMain";
		public const String TagMMap = "MMap";
		public const String TagMRout = "MRout";
		public const String TagMFavorit = "MFavorit";

		public const String TagMExit = "MExit";
		public const String TagMRoutConfig = "MRoutConfig";
		public const String TagMRoutClean = "MRoutClean";

		public const String TagMSearchAdr = "MSearchAdr";
		public const String TagMSearchPoi = "MSearchPoi";
		public const String TagMSearchGP = "MSearchGP";
		public const String TagMSearchWhitePages = "MSearchWhitePages";

		public const String TagMRsltPoi = "MRsltPoi";
		public const String TagMRoutInstr = "MRoutInstr";

		public const String TagBSearch = "BSearch";
		public const String TagBMenu = "BMenu";
		public const String TagBClose = "BClose";
		public const String TagBBack = "BBack";
		public const String TagBSelect = "BSelect";
		public const String TagBSelectCity = "BSelectCity";

		public const String TagBOk = "BOk";
		/// <summary>
		/// Shares the value "CommandCncl" with TagCommandCncl, so both keys resolve to the same
		/// text. The constructor adds this key only once, because a second Hashtable.Add of the
		/// same key throws ArgumentException.
		/// </summary>
		public const String TagBCancel = "CommandCncl";
		public const String TagBYes = "BYes";
		public const String TagBNo = "BNo";
		public const String TagBScale = "BScale";
		public const String TagBQuit = "BQuit";

		public const String TagSrc = "Src";
		public const String TagDst = "Dst";
		public const String TagSelectAs = "SelectAs";
		public const String TagClr = "Clr";
		public const String TagOneRslt = "OneRslt";
		public const String TagNoRslt = "NoRslt";
		public const String TagFCounty = "FCounty";
		public const String TagFCity = "FCity";
		public const String TagFStreet = "FStreet";
		public const String TagFNumbr = "FNumbr";
		public const String TagFZip = "FZip";
		public const String TagFPoiName = "FPoiName";
		public const String TagFPoiRadius = "FPoiRadius";
		public const String TagFConfSpeed = "FConfSpeed";
		public const String TagFConfVehicle = "FConfVehicle";
		public const String TagFConfToll = "FConfToll";
		public const String TagFConfFerry = "FConfFerry";
		public const String TagFConfDisplayTips = "FConfTips";

		public const String TagFGpClassificat = "FGpClassificat";
		/// <summary>
		/// Same value as TagFGpClassificat above, so either constant finds the same entry.
		/// </summary>
		public const String FGpClassificat = "FGpClassificat";

		public const String TagWFavoritName = "WFavoritName";
		public const String WStreetName = "WStreetName";

		public const String TagEComProb = "EComProb";
		public const String TagENoSearchCommit = "ENoSearchCommit";
		public const String TagENoRoutCommit = "ENoRoutCommit";

		public const String TagEFavoritEmpty = "EFavoritEmpty";
		public const String TagEFavoritFull = "EFavoritFull";
		public const String TagEFavoritOkAdd = "EFavoritOkAdd";
		public const String TagEFavoritNotOkAdd = "EFavoritNotOkAdd";
		public const String TagEFavoritTheItem = "EFavoritTheItem";
		public const String TagEFavoritExist = "EFavoritExist";

		public const String TagFound = "Found";
		public const String TagAddToFavorit = "AddToFavorit";
		public const String TagCall = "Call";
		public const String TagBrowseTo = "TagBrowseTo";
		
		public const String TagMoreInfo = "MoreInfo";
		public const String TagCenterMap = "CenterMap";

		public const String TagMinTime = "MinTime";
		public const String TagMinRoad = "MinRoad";
		public const String TagPrivatVehicl = "PrivatVehicl";
		public const String TagPedestrian = "Pedestrian";
		public const String TagWithToll = "WithToll";
		public const String TagWithoutToll = "WithoutToll";
		public const String TagBus = "Bus";
		public const String TagTaxi = "Taxi";

		public const String CarPool = "CarPool";
		public const String LightTruck = "LightTruck";

		public const String TagClsMenu = "ClsMenu";
		public const String TagPinLoc = "PinLoc";

		//3D
		public const String BDownldNow = "BDownldNow";
		public const String BDownldLater = "BDownldLater";

		// Dictionary keys:
		public const String TagBCont = "BCont";
		public const String TagClsCombo = "ClsCombo";
		public const String TagRslts = "Rslts";
		public const String TagRslt = "Rslt";
		public const String TagCommandOk = "CommandOk";
		/// <summary>
		/// Identical to TagBCancel's value, so overriding one overrides both.
		/// </summary>
		public const String TagCommandCncl = "CommandCncl";

		public const String TagMsgConfirmExit = "MsgConfirmExit";
		public const String TagMsgConfirmNonAuthenticated = "MsgConfirmNotAuthenticated";
		public const String TagMsgUpgradeWasSuccessfullyDone = "MsgUpgradeWasSuccessfullyDone";
		public const String TagMsgUpgradeWasNotSuccessfullyDone = "MsgUpgradeWasNotSuccessfullyDone";
		public const String TagDel = "Del";
		public const String TagDelAll = "DelAll";
		public const String TagAdd = "Add";
		public const String TagFCountry = "FCountry";

		public const String ARRIVAL = "Arrival";
		public const String To = "To";
		public const String CalcNewRoute = "CalcNewRoute";

		public const String TRegConf = "TRegConf";
		public const String TSms = "TSms";
		public const String BTSearch = "BTSearch";
		public const String TagBApply = "BApply";
		public const String TagBSend = "BSend";
		public const String TagBMsgHi = "MsgHi";
		public const String TagFPhone = "FPhone";
		public const String MessagePhoneNumberIsNotValidate = "MessagePhoneNumberIsNotValidate";
		public const String TagRenameFavorite = "TagRenameFavorite";
		public const String RsltsFromSMS = "RsltsFromSMS";
		public const String ItemFromSms = "ItemFromSms";
		public const String SmsNotSent = "WSMS";
		public const String SmsWasSuccSent = "SmsWasSuccSent";

		public const String FEET_MAP = "FeetMap";
		public const String MILES_MAP = "MilesMap";
		public const String SCALE_METER = "ScaleM";
		public const String SCALE_KM = "ScaleKM";

		public const String TLocation = "TLocation";
		public const String FState = "FState";
		public const String TagMSearchPoiAroundLocation = "MSearchPoiAroundLocation";
		public const String FProvider = "FProvider";
		public const String MOptions = "MOptions";
		public const String TagMetric = "Metric";
		public const String TagImperial = "Imperial";
		public const String FMeasureMethod = "FMeasureMethod";
		public const String FSndLang = "FSndLang";
		public const String FLang = "FLang";
		public const String TagScanMethod = "ScanMethod";
		public const String TagInternalGPS = "IntGPS";
		public const String TagAutoScan = "AutoScan";
		public const String TagManualScan = "ManualScan";
		public const String TagScan = "Scan";
		public const String TagScanning = "Scanning";
		public const String TagPort = "Port";
		public const String TagArrows = "Arrows";
		public const String GPSPos = "GPSPos";
		public const String MLastRes = "MLastRes";
		public const String TagTWeather = "TWea";
		public const String TagTHybrid = "MMapHybrid";
		public const String TagTNavCont = "NavCont";
		public const String TagTNavPaus = "NavPaus";
		public const String TagTStopNav = "StopNav";
		public const String TagBWeatherFore = "TRouteWthFromMap";
		public const String And = "And";
		public const String WOr = "WOr";
		public const String Nav = "Nav";
		public const String MsgLoadOk = "MsgLoadOk";
		public const string MsgSaveChanges = "MsgSaveChanges";
		public const String NavDemo = "NavDemo";
		public const String MPLAY_VIDEO = "MAdvVi";
		public const String MPLAY_SOUND = "MAdvAu";
		public const String MBROWSE_URL = "MAdvURL";
		public const String MVIEW_DESCRIPTION = "MAdvDsc";
		public const String MSG_ROUTE_DEMO_BRAKE = "msgRouteDemoBrake";
		public const String MSG_ROUTE_DEMO_ACCELERATE = "msgRouteDemoAccel";
		public const String MSGSetGPS = "SetGPS";

		public const String TRouteDstFromMap = "TRouteDstFromMap";
		public const String TRouteSrcFromMap = "TRouteSrcFromMap";
		public const String MJumpToDestination = "MJumpToDestination";
		public const String WGPS = "WGPS";
		public const String WGPSForSearch = "WGPSForSearch";
		public const String TCalcVoiceNav = "TCalcVoiceNav";
		public const String LargeTruck = "LargeTruck";
		public const String Emergency = "Emergency";
		public const String MGPSCenterOn = "MGPSCenterOn";
		public const String MGPSCenterOff = "MGPSCenterOff";
		public const String DestAndSourceShouldBeOk = "DestAndSourceShouldBeOk";
		public const String MSetVol = "MSetVol";
		public const String Page = "Page";
		public const String WCityZip = "WCityZip";

		public const String SelectGPSPos = "SelectGPSPos";

		public const String MsgMoveBetweenFDI = "MsgMoveBetweenFDI";

		public const String TRsltAdr = "TRsltAdr";
		public const String ConfirmNav = "ConfirmNav";
		public const String VoiceNav = "VoiceNav";
		public const String TGeneralConf = "TGeneralConf";
		/// <summary>
		/// These very short keys are given the texts "Username" and "Password" by the constructor
		/// until parsed text replaces the table.
		/// </summary>
		public const String un = "un";
		public const String pw = "pw";
		public const String DisplayRouteSettings = "DisplayRouteSettings";
		public const String TagFastestWithRTTI = "TagFastestWithRTTI";

		public const String MWea = "MWea";
		public const String MWeaGet = "MWeaGet";

		public const String FHideWeather = "FHideWeather";
		public const String FShowWeather = "FShowWeather";

		public const String ArrowNav = "ArrowNav";

		public const String Min15 = "Min15";
		public const String Min30 = "Min30";
		public const String Min60 = "Min60";
		public const String MinDisable = "MinDisable";
		
		public const String RefreshRTTI = "RefreshRTTI";
		public const String CheckGPS = "CheckGPS";
		public const String RouteNotFound = "RouteNotFound";
		public const String MsgLoadSound = "MsgLoadSound";
		public const String EFavoritNameEmpty = "EFavoritNameEmpty";
		public const String FavoritFromMap = "FavoritFromMap";
		public const String FGpClassificatFixed = "FGpClassificatFixed";
		public const String ButtonForRTTI = "FireButtonMsgForRTTI";
		
		public const String HeadUp = "HeadUp";
		public const String NorthUp = "NorthUp";

		// Dictionary keys:
		public const String ButtonServiceCancellation = "ButtonServiceCancelation";

		/* IConstantUIDictionary */
		public const String MsgWaitRegTBT = "MsgWaitRegTBT";
		public const String ProvisionError = "ProvisionError";
		public const String MsgYouShouldFillNextFields = "MsgYouShouldFillNextFields";
		public const String Collapse = "Collapse";
		public const String Expand = "Expand";
		public const String GetClassificationList = "GetClassificationList";
		public const String RouteResult = "RouteResult";
		public const String CalculateRoute = "CalculateRoute";
		public const String ShowRouteSettings = "ShowRouteSettings";
		public const String DontShowRouteSettings = "DontShowRouteSettings";
		public const String WGPSForMapCenter = "WGPSForMapCenter";

		public const String TLogin = "TLogin";
		public const String MTBTReg = "MTBTReg";
		public const String MRegTBTMessage = "MRegTBT";
		/// <summary>
		/// Shares the value "YouAreNotRegToTbt" with YouAreNotRegToTbt near the top, so the two
		/// names always show the same text.
		/// </summary>
		public const String MUpgradeToTBTFromMyMapMessage = "YouAreNotRegToTbt";
		public const String TUsageTerms = "TUsageTerms";
		public const String UsageTerms = "UsageTerms";
		public const String TagBUsageTermsApply = "UsageTermsApply";		
		public const String MsgWait = "MsgWait";
		public const String MsgWaitRegMyMap = "MsgWaitRegMyMap";
		/// <summary>
		/// These ten unit keys are read right after each load and passed to
		/// StringUtils.setDictionaryValues, in the order FeetUnitLong through KPH. Missing ones are
		/// passed as their own key names; for example, "MPH" is passed as "MPH".
		/// </summary>
		public const String FeetUnitLong = "FeetUnitLong";
		public const String FeetUnitShort = "FeetUnitShort";
		public const String MileUnitLong = "MileUnitLong";
		public const String MileUnitShort = "MileUnitShort";
		public const String MPH = "MPH";
		public const String MeterUnitLong = "MeterUnitLong";
		public const String MeterUnitShort = "MeterUnitShort";
		public const String KilometerUnitLong = "KilometerUnitLong";
		public const String KilometerUnitShort = "KilometerUnitShort";
		public const String KPH = "KPH";

		/// <summary>
		/// These values use underscores and lowercase, unlike most keys. A default Hashtable
		/// compares string keys case-sensitively, so dictionary lines must match this exact
		/// spelling.
		/// </summary>
		public const String UrlForDownload = "URL_For_Download";
		public const String DownloadMessageOptional = "message_optional";
		public const String DownloadMessageMust = "message_must";

		public const String TagBRTTILegend = "BRTTILegend";
		public const String TagBRTTILegendLight = "BRTTILight";
		public const String TagBRTTILegendMedium = "BRTTIMedium";
		public const String TagBRTTILegendHeavy = "BRTTIHeavy";
		public const String TagBRTTILegendBlocked = "BRTTIBlocked";

		public const String TagNavMenu = "NavMenu";
		public const String TagUseRestrictedAreas = "UseRestrictedAreas";

		public const String MRadarAddNewCameraFrontFixed = "MRadarAddNewCameraFrontFixed";
		public const String MRadarAddNewCameraFrontMobile = "MRadarAddNewCameraFrontMobile";
		public const String MRadarAddNewCameraBackFixed = "MRadarAddNewCameraBackFixed";
		public const String MRadarAddNewCameraBackMobile = "MRadarAddNewCameraBackMobile";
		public const String MRadarDeleteCamera = "MRadarDeleteCamera";
		public const String MRadarCanNotBeReported = "MRadarCanNotBeReported";
		public const String MessageLanguageIsNotValidate = "MessageLanguageIsNotValidate";
		public const String MRadarThankYouForReport = "MRadarThankYouForReport";

		//MapControlConstants
		public const String ShortcutSubmodeType = "tt-type";
		public const String ShortcutSubmodeZoom = "tt-zoom";
		public const String ShortcutSubmodePins = "tt-pins";
		public const String ShortcutSubmodeDrivingDir = "tt-drivingDir";
		public const String ShortcutSubmodeMode = "tt-mode";
		public const String ShortcutSubmodeDemoSpeed = "tt-demoSpeed";
		public const String ShortcutSubmodeRecalcRoute = "tt-recalcRoute";
		public const String ShortcutSubmodeVolume = "tt-volume";
		public const String ShortcutSubmodeFavorites = "tt-favorites";
		public const String ShortcutSubmodeCameraReports = "tt-cameraReports";
		public const String ShortcutControlStreet = "tt-street";
		public const String ShortcutControlAerial = "tt-aerial";
		public const String ShortcutControlHybrid = "tt-hybrid";
		public const String ShortcutControlRaster = "tt-raster";
		public const String ShortcutControlRadar = "tt-radar";
		public const String ShortcutControlNorthUp = "tt-north-up";
		public const String ShortcutControlHeadUp = "tt-head-up";
		public const String ShortcutControl3d = "tt-3d";
		public const String ShortcutControlCameraFFixed = "tt-cameraFFixed";
		public const String ShortcutControlCameraFMobile = "tt-cameraFMobile";
		public const String ShortcutControlCameraBFixed = "tt-cameraBFixed";
		public const String ShortcutControlCameraBMobile = "tt-cameraBMobile";
		public const String ShortcutControlDeleteCamera = "tt-deleteCamera";
		public const String ShortcutTooltipGlobeView = "tt-globeView";

		/// <summary>
		/// Keys of the regional defaults in the DEFAULT_REGIONAL_SETTINGS resource.
		/// </summary>
		public const String DEFAULT_LANG_KEY = LLPConstants.DEFAULT_LANGUAGE;
		/// <summary>
		/// The value comes from LLPConstants, so this key changes if that constant changes. Because
		/// it is declared const, LLPConstants.DEFAULT_SOUND must itself be a compile-time constant.
		/// </summary>
		public const String DEFAULT_SOUND_KEY = LLPConstants.DEFAULT_SOUND;

		/// <summary>
		/// Keys of the premium and provisioning table (resources 64 and 78).
		/// </summary>
		public const String KEY_MESSAGE = Consts.MESSAGE;
		/// <summary>
		/// Each KEY_ alias takes its value from a Consts constant. A lookup with either the alias
		/// or the Consts name finds the same entry.
		/// </summary>
		public const String KEY_BROWSE_BUTTON = Consts.LINK_BUTTON;
		public const String KEY_BROWSE_URL = Consts.SUBSCRIBE_LINK;
		public const String KEY_CALLING_PAY_BUTTON = Consts.CALLING_PHONE_NUMBER_BUTTON;
		public const String KEY_CALLING_PAY_PHONE_NUMBER = Consts.CALLING_PHONE_NUMBER;
		public const String KEY_PREMIUM_SMS_BUTTON = Consts.SMS_BUTTON;
		public const String KEY_SUBSCRIBE_SMS_BUTTON = Consts.SUBSCRIBE_SMS_BUTTON;
		public const String KEY_SUBSCRIBE_SMS_MESSAGE = Consts.SUBSCRIBE_SMS_MESSAGE;
		public const String KEY_SUBSCRIBE_SMS_WORD = Consts.SUBSCRIBE_SMS_WORD;
		public const String KEY_SUBSCRIBE_SMS_NUMBER = Consts.SUBSCRIBE_SMS_NUMBER;
		public const String KEY_AFTER_SUBSCRIBE_MESSAGE = Consts.AFTER_SUBSCRIBE_MESSAGE;
		public const String KEY_UNSUBSCRIBE_SMS_BUTTON = Consts.UNSUBSCRIBE_SMS_BUTTON;
		public const String KEY_UNSUBSCRIBE_SMS_MESSAGE = Consts.UNSUBSCRIBE_SMS_MESSAGE;
		public const String KEY_UNSUBSCRIBE_SMS_WORD = Consts.UNSUBSCRIBE_SMS_WORD;
		public const String KEY_UNSUBSCRIBE_SMS_NUMBER = Consts.UNSUBSCRIBE_SMS_NUMBER;
		public const String KEY_AFTER_UNSUBSCRIBE_MESSAGE = Consts.AFTER_UNSUBSCRIBE_MESSAGE;
		public const String KEY_RETRIEVE_PASSWORD_SMS_BUTTON = Consts.RETRIEVE_PASSWORD_BUTTON;
		public const String KEY_RETRIEVE_PASSWORD_SMS_MESSAGE = Consts.RETRIEVE_PASSWORD_SMS_MESSAGE;
		public const String KEY_RETRIEVE_PASSWORD_SMS_WORD = Consts.RETRIEVE_PASSWORD_SMS_WORD;
		public const String KEY_RETRIEVE_PASSWORD_SMS_NUMBER = Consts.RETRIEVE_PASSWORD_SMS_NUMBER;
		public const String KEY_AFTER_RETRIEVE_PASSWORD_MESSAGE = Consts.AFTER_RETRIEVE_PASSWORD_MESSAGE;

		/// <summary>
		/// Keys of screen titles and menu texts, grouped for the help screens.
		/// </summary>
		public static class Titles
		{
			/// <summary>
			/// Each member equals an outer key, so get returns the same text whichever name is
			/// used.
			/// </summary>
			public const String THlp = TagTHlp;
			public const String TTerms = TagTTerms;
			public const String TAbout = TagTAbout;
			public const String TSearch = TagTSearch;
			public const String TMap = TagTMap;
			public const String TRout = TagTRout;
			/// <summary>
			/// The name is qualified with AmazeDictionary because inside Titles the plain name
			/// binds to the field being declared, which would be a circular constant definition.
			/// RouteNotFound and ConfirmNav below are qualified for the same reason.
			/// </summary>
			public const String speedTrapPin = AmazeDictionary.speedTrapPin;
			public const String TTools = TagTools;
			public const String TFavorit = TagTFavorit;
			public const String TagBVersion = AmazeDictionary.TagBVersion;
			public const String MMain = TagMMain;
			public const String NoRslt = TagNoRslt;
			public const String MoreInfo = TagMoreInfo;
			public const String RouteNotFound = AmazeDictionary.RouteNotFound;
			public const String ConfirmNav = AmazeDictionary.ConfirmNav;
			public const String TMsg = TagTMsg;
		}

		/// <summary>
		/// Keys of soft key texts.
		/// </summary>
		public static class TextType
		{
			/// <summary>
			/// Aliases of the outer button keys; no new dictionary entries are introduced.
			/// </summary>
			public const String BBack = TagBBack;
			public const String BCont = TagBCont;
			public const String BMenu = TagBMenu;
		}

		/// <summary>
		/// The one shared table behind every lookup. It stays null until the constructor runs, and
		/// C# runs static initializers in textual order, so the constructor runs when theDictionary
		/// is created just below. Parsing clears and refills this same object rather than replacing
		/// it, so references obtained from getHashtable stay live.
		/// </summary>
		private static Hashtable m_hDictionary;
		/// <summary>
		/// Creating this instance runs the private constructor, which fills m_hDictionary before
		/// any static get can run.
		/// </summary>
		private static AmazeDictionary theDictionary = new AmazeDictionary();

		/// <summary>
		/// These built-in texts are available before any parsed text is applied. They are lost once
		/// parseDictionary clears the table, unless the new text defines the same keys. Every key
		/// added here must be distinct, because a repeated key makes Hashtable.Add throw during
		/// type initialization.
		/// </summary>
		private AmazeDictionary()
		{
			m_hDictionary = new Hashtable();
			m_hDictionary.Add(TLogin, "Login");
			m_hDictionary.Add(un, "Username");
			m_hDictionary.Add(pw, "Password");
			m_hDictionary.Add(TRegConf, "Regional Settings");
			m_hDictionary.Add(FLang, "Language"); 
			m_hDictionary.Add(FSndLang, "Sound");
			m_hDictionary.Add(TagMetric, "Metric/Kph/Celcius");
			m_hDictionary.Add(TagImperial, "Imperial/Mph/Fahrenheit");
			m_hDictionary.Add(FMeasureMethod, "Measurement Method");
			m_hDictionary.Add(FState, "State");
			m_hDictionary.Add(TagBApply, "Apply");
			m_hDictionary.Add(TagTHlp, "Help");
			m_hDictionary.Add(MOptions, "Options");
			m_hDictionary.Add(TagMExit, "Exit");
			m_hDictionary.Add(TagBSelect, "Select");
			m_hDictionary.Add(TagClsCombo, "Close");
			m_hDictionary.Add(MsgWait, "Please wait while requested changes are loaded ...");
			m_hDictionary.Add(TagEComProb, "Communication problem");
			m_hDictionary.Add(DownloadMessageMust, "Current version out-of-date. Please download a new version.");
			m_hDictionary.Add(DownloadMessageOptional, "New version available. Recommended download.");
			m_hDictionary.Add(BDownldNow, "Now");
			m_hDictionary.Add(BDownldLater, "Later");
			m_hDictionary.Add(TagBNo, "No");
			m_hDictionary.Add(TagBOk, "Ok");
			m_hDictionary.Add(TagBCancel, "Cancel");
			m_hDictionary.Add(TagBYes, "Yes");
			m_hDictionary.Add(TagMsgConfirmExit, "Are you sure you want to exit?");
			m_hDictionary.Add(CreateNewUser, "Create New User");
			m_hDictionary.Add(TagBCont, "Continue");
			m_hDictionary.Add(MsgYouShouldFillNextFields, "Please fill in:");
			m_hDictionary.Add(TagClsMenu, "Close Menu");
			m_hDictionary.Add(TagMMain, "Main Menu");
		}

		/// <summary>
		/// Gives access to the single instance; instance methods such as initDictionary and
		/// removeEntry are called through it.
		/// </summary>
		public static AmazeDictionary getInstance()
		{
			return theDictionary;
		}

		/// <summary>
		/// Returns the live table, not a copy, so changes made by a caller are visible to get at
		/// once.
		/// </summary>
		public static Hashtable getHashtable()
		{
			return m_hDictionary;
		}

		/// <summary>
		/// Handles newly received dictionary text and also saves it, by passing isNew as true.
		/// </summary>
		public void initDictionary(String dict)
		{
			initDictionary(dict, true);
		}

		/// <summary>
		/// Parses the text, marks the dictionary initialized, pushes the unit labels, and only then
		/// updates storage. The labels must be read after parsing so they come from the new text.
		/// When isNew is false, storage is left as it is.
		/// </summary>
		private void initDictionary(String dict, Boolean isNew)
		{
			// Splits the text into one string per line, which is the same shape initFromStorage
			// receives from StorageManager.getDictionary.
			String[] strArr = StringUtils.tokenizeStringByDelimeter(dict, '\n');
			parseDictionary(strArr, m_hDictionary);
			isInitiaized = true;
			StringUtils.setDictionaryValues(get(AmazeDictionary.FeetUnitLong), get(AmazeDictionary.FeetUnitShort), get(AmazeDictionary.MileUnitLong), get(AmazeDictionary.MileUnitShort), get(AmazeDictionary.MPH), get(AmazeDictionary.MeterUnitLong), get(AmazeDictionary.MeterUnitShort), get(AmazeDictionary.KilometerUnitLong), get(AmazeDictionary.KilometerUnitShort), get(AmazeDictionary.KPH));
			if (isNew == true)
			{
				// The raw text, not the parsed table, is stored, so a later initFromStorage goes
				// through the same parsing rules.
				StorageManager.getInstance().deleteDictionary();

				StorageManager.getInstance().saveDictionary(dict);
			}
		}

		/// <summary>
		/// Uses the key as its own fallback, so a missing entry shows the key name. For example,
		/// get("BOk") gives "Ok" from the built-in texts, and get("Coord") gives "Coord" while no
		/// such entry exists.
		/// </summary>
		public static String get(String key)
		{
			return get(key, key);
		}

		/// <summary>
		/// There are three outcomes. A present, non-empty value is returned as is. A present but
		/// empty value returns the key, not defaultValIfNoKey. An absent key returns
		/// defaultValIfNoKey. For example, the line "XY=" stores an empty value, so get("XY", "d")
		/// returns "XY", while get("ZZ", "d") with no entry returns "d".
		/// </summary>
		public static String get(String key, String defaultValIfNoKey)
		{
			if (m_hDictionary.ContainsKey(key))
			{
				// The cast holds because every value the shown code stores is a String; a value of
				// another type put in through getHashtable would throw InvalidCastException here.
				String retVal = (String)m_hDictionary[key];
				if (StringUtils.isEmpty(retVal))
				{
					return key;
				}
				else
					return retVal;
			}
			else
				return defaultValIfNoKey;
		}

		/// <summary>
		/// Clears the given table first, so all earlier content, including the built-in texts, is
		/// dropped even if the new lines contain few entries.
		/// </summary>
		public void parseDictionary(String[] strArr, Hashtable hash)
		{
			hash.Clear();
			// Any exception ends the loop and is ignored. Entries parsed before it stay, and later
			// lines are not read. A null strArr leaves the table empty, because Clear has already
			// run and the exception is caught here.
			try
			{
				String key = null;
				String value = null;
				for (int i = 0; i < strArr.Length; i++)
				{
					// A null element would throw here and end parsing at that point.
					int leng = strArr[i].Length;
					// Lines shorter than three characters are skipped, so the shortest usable line
					// is "a=b". A line such as "a=" is dropped even though it names a key.
					if (leng >= 3)
					{
						int idx = strArr[i].IndexOf('=');
						// Requires a non-empty key. A line like "=abc" (idx 0) or one with no '='
						// (idx -1) is skipped.
						if (idx > 0)
						{
							// The line is split at the first '=', so a value may itself contain
							// '='. For example, "k=a=b" gives the key "k" and the value "a=b".
							key = strArr[i].Substring(0, idx);
							// The length leng - idx - 1 takes everything after the '=' to the end
							// of the line. With "MPH=mph", idx is 3 and leng is 7, so the value is
							// the 3 characters "mph".
							value = strArr[i].Substring(idx + 1, leng - idx - 1);
							// The sequence "&dz;" in a value stands for '#' and is converted here.
							// Keys are not converted.
							if (value.IndexOf("&dz;") >= 0)
							{
								value = StringUtils.replace(value, "&dz;", "#");
							}
							// A later line with the same key overwrites the earlier one, so the
							// last occurrence wins. Calling Add alone would throw on the repeat
							// and stop parsing.
							if (hash.ContainsKey(key))
							{
								hash[key] = value;
							}
							else
							{
								hash.Add(key, value);
							}
						}
					}
				}
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Reloads text saved earlier by initDictionary. It returns false and leaves the table and
		/// isInitiaized untouched when nothing is stored, so the built-in texts remain in use.
		/// </summary>
		public bool initFromStorage()
		{
			String[] strArr = StorageManager.getInstance().getDictionary();
			if (strArr == null || strArr.Length == 0)
			{
				return false;
			}

			// Uses the same parsing and unit update as initDictionary, but does not write storage
			// back, since this text already came from storage.
			parseDictionary(strArr, m_hDictionary);
			isInitiaized = true;
			StringUtils.setDictionaryValues(get(AmazeDictionary.FeetUnitLong), get(AmazeDictionary.FeetUnitShort), get(AmazeDictionary.MileUnitLong), get(AmazeDictionary.MileUnitShort), get(AmazeDictionary.MPH), get(AmazeDictionary.MeterUnitLong), get(AmazeDictionary.MeterUnitShort), get(AmazeDictionary.KilometerUnitLong), get(AmazeDictionary.KilometerUnitShort), get(AmazeDictionary.KPH));
			return true;
		}

		/// <summary>
		/// Reports whether any parsed dictionary has been applied; true only after a successful
		/// initDictionary or initFromStorage.
		/// </summary>
		public static Boolean IsInitiaized
		{
			get
			{
				return isInitiaized;
			}
		}

		/// <summary>
		/// Produces no bytes, because the dictionary is kept as raw text through StorageManager.
		/// </summary>
		public override byte[] writeObject() 
		{
			return null;
		}

		public override void readObject(byte[] o) 
		{
		}

		/// <summary>
		/// Removes the key from the in-memory table only. Afterwards get returns the key name or
		/// the caller default. Removing an absent key has no effect, but a null key throws
		/// ArgumentNullException. The stored text is unchanged, so the entry comes back after the
		/// next initFromStorage.
		/// </summary>
		public void removeEntry(String key)
		{
			m_hDictionary.Remove(key);
		}
	}
}
