/*
 * Central controller for a navigation client. It owns the request queue (comm), the request
 * builder (llpManager), user and regional settings, history, the map and the turn-by-turn
 * navigator, and it sends every parsed server reply through commNotify to the matching handler
 * before passing it on to the main form. Startup runs in steps. The constructor registers a
 * one-second timer task. initResources and initResourcesContinue queue resource requests, whose
 * replies are stored in m_hashResourceIdVal and interpreted by logic. The form polls
 * checkLoadingSequenceDone, which picks the next screen from the flags those handlers set.
 * Shutdown goes through startClosingSequence, which may wait for a report reply before
 * runClosingSequence saves state and stops every service.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;

using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.multimedia.audio;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using com.renvavo.amaze.tbt;

using com.renvavo.infra.location.api;
using com.renvavo.infra.lntimer;
using com.renvavo.infra.ui;

using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
    public class DataManager : NavigationListener, LNTimerTask
    {
#region Fields
        public static int NEW_SCREEN;
        /// <summary>
        /// Map types as the map request sends them: 0 vector, 1 raster, 2 aerial, 3 hybrid.
        /// </summary>
        public const int MAP_TYPE_STREETS = 0;
        public const int MAP_TYPE_RASTER = 1;
        public const int MAP_TYPE_AERIAL = 2;
        public const int MAP_TYPE_HYBRID = 3;
        /// <summary>
        /// Past the route types the route settings offer (Consts.NUM_OF_ROUTE_TYPES), so a stored
        /// route type is never a walking route.
        /// </summary>
        public const int ROUTE_TYPE_WALKING = Consts.NUM_OF_ROUTE_TYPES;
        /// <summary>
        /// Paging of a repeated search: the previous or the next page of the last results.
        /// </summary>
        public const int SEARCH_PREV = (int)ProviderData.StatusType.STATUS_PREV;
        public const int SEARCH_RESULT_FROM_SERVER = (int)ProviderData.StatusType.STATUS_NEXT;
        /// <summary>
        /// isFunctionalitySupported's answer for a service the user has.
        /// </summary>
        public const int ALLOWED = Consts.EXISTING;
        public enum FUNC_KIND
        {
            NO_FUNCTIONALITY = Consts.ORANGE_USER_NOT_AUTH_FUNCTIONALITY
        };
        public int msgIdUpdateBrandResources = -1;
        public int msgIdLoadingMedia = -1;
        public int msgIdReginalDataLoaded = -1;
        public int msgIdYpCategoriesLoaded = -1;
        /// <summary>
        /// Launcher id for the persistent SMS interceptor. addSMSInterceptor and
        /// UnregisterSmsInterceptor both look up the registration by this id, so the two must use
        /// the same value.
        /// </summary>
        private string appIdForSMSInterception = "RenvaVo-SmsDeviceControl";
        /// <summary>
        /// Table from area name to area value, filled by parseAreas from the area-list resource. It
        /// stays empty unless that resource is requested, which initResourcesContinue does only for
        /// the themed build.
        /// </summary>
        private Hashtable areas = new Hashtable();
        /// <summary>
        /// functionality and prevFunctionality start at -1 until a login reply arrives.
        /// prevFunctionality holds the value saved by addNewAuthRequest, so
        /// handleAuthenticationResponse can tell whether a login changed the functionality.
        /// </summary>
        private int functionality = -1;
        private int prevFunctionality = -1;
        /// <summary>
        /// Login state, compared with 0 and 1 throughout: SMS handling, sponsorship and the loading
        /// checks only go ahead on 1. handleLoginResponseData sets it to the reply's status.
        /// handleProvision and a bad-session error in commNotify can force it. runClosingSequence
        /// treats only 0 as logged out, so the initial -1 still saves state.
        /// </summary>
        private int isAuthenticated = -1;

        /// <summary>
        /// Per-kind session ids stamped on outgoing requests. A new request of a kind takes a fresh
        /// value from getNextMiniSession, which advances miniSessionCounter. Paging requests reuse
        /// the id of the search they page through.
        /// </summary>
        public int routeMiniSessionId = 1;
        public int geoMiniSessionId = 1;
        public int infoSearchMiniSessionId = 1;
        public int infoExtendedSearchMiniSessionId = 1;
        public int miniSessionCounter = 1;

        private int countNonDefaultCountrySelection = 1;
        /// <summary>
        /// Map pins. removePin locks pinItemList.SyncRoot while deleting, so any code that changes
        /// the list from another thread has to take the same lock.
        /// </summary>
        public ArrayList pinItemList = new ArrayList();
        public ArrayList adsOnMapItems = new ArrayList(); // contain items to display text or image over map per page.
        public ArrayList speedTrapsOnMapItems = new ArrayList(); // contain items to display text or image over map per page.
        /// <summary>
        /// -1 means not computed yet. The SelectedScaleIndex getter fills it lazily from the
        /// current map scale and keeps returning the cached value until it is set back to
        /// Consts.NON_EXISTING.
        /// </summary>
        private int selectedScaleIndex = -1;
        /// <summary>
        /// Runs parallel to possibleScalesStr: one index gives both the scale denominator and its
        /// label. For example, index 2 is 10000 and "1:10,000". calculateSelectedScaleIndex needs
        /// exact equality with m_map.scale, so a map scale missing from this list yields -1.
        /// </summary>
        public int[] possibleScales ={ 2500, 5000, 10000, 25000, 50000, 100000, 250000, 500000, 1000000, 2500000, 5000000, 10000000, 25000000, 50000000, 100000000 };
        public string[] possibleScalesStr ={ "1:2,500", "1:5,000", "1:10,000", "1:25,000", "1:50,000", "1:100,000", "1:250,000", "1:500,000", "1:1,000,000", "1:2,500,000", "1:5,000,000", "1:10,000,000", "1:25,000,000", "1:50,000,000", "1:100,000,000" };
        /// <summary>
        /// Allowed volume levels. getCurrentVolumeIndex maps userSettings.SoundVolumeIndex to a
        /// position in this array: 75 gives 3, 0 gives 0, and any value not listed, such as 60,
        /// gives Consts.NON_EXISTING.
        /// </summary>
        public int[] possibleVolumes = { 0, 25, 50, 75, 100 };

        /// <summary>
        /// True except between calculatingNewRoute and the next startTbt. While it is false,
        /// isTbtRunning reports true even with no current direction, and handleRouteResponse
        /// restarts navigation when the recalculated route arrives.
        /// </summary>
        private bool isNewRoute = true;

        /// <summary>
        /// Selections are offsets within the displayed page. getRealResultIndex and
        /// getRealRouteResultIndex add the page start to turn them into absolute result indexes.
        /// </summary>
        private int selectedIndex = -1;
        private int selectedRouteItemIndex = -1;

        public ArrayList msgToDeleteFromQueue;
        public bool isRouteResultsScreenIsBack;
        public bool isFunctionalityArrived;
        private bool keyboardToOpen;
        /// <summary>
        /// Tick time of the last watchdog run. checkComm runs the watchdog again only after
        /// Comm.TIME_BETWEEN_CHECKS has passed since then.
        /// </summary>
        private long lastCommCheck;
        /// <summary>
        /// Latched once the GPS-loss sound plays, so it plays a single time.
        /// setGpsReceptionErrorPlayed(false) clears it: the constructor and startTbt do this for a
        /// new route.
        /// </summary>
        private bool isGpsReceptionErrorPlayed;
        private bool wasPremiumRequested;
        private bool isSubscribeAndUnsubscribeBySms;
        /// <summary>
        /// Environment.TickCount at the moment the subscribe or unsubscribe SMS was sent.
        /// timerTaskTick shows the follow-up message once more than 120 000 ms have passed since
        /// then.
        /// </summary>
        private long timeTheUserSendTheSmsInMsecs;
        private bool isSubscribeByWap;
        /// <summary>
        /// One of Consts.SUBSCRIBE_BUTTON, Consts.UNSUBSCRIBE_BUTTON or Consts.RETRIEVE.
        /// afterSubscribeAndUnsubscribe uses it to pick which follow-up text to show; any other
        /// value shows nothing.
        /// </summary>
        private int isSubscribeOrUnsubscribeOrRetrieve;
        public bool isPremiumTermsOfUseAccepted;
        /// <summary>
        /// Set when an upgrade login failed and a retry with the stored credentials was sent. The
        /// retry's success then only clears this flag instead of announcing an upgrade.
        /// </summary>
        private bool isSmsAuthenticationFailed;
        public GeoItem geoItemFromSms;
        /// <summary>
        /// Body of the last intercepted message. It is written from the interceptor event and
        /// consumed by timerTaskTick only once isAuthenticated is 1. A newer message overwrites one
        /// that has not been handled yet.
        /// </summary>
        private string smsInterceptionMsg;
        public MessageInterceptor interceptor;
        public int msgTypeToHandle;
        /// <summary>
        /// The three search-screen structures are created lazily by getPoiOrYpOrWpDataStructure and
        /// replaced together by refreshSearchProviders.
        /// </summary>
        private YpPoiWpDataStructure ypDataStructure;
        private YpPoiWpDataStructure poiDataStructure;
        private YpPoiWpDataStructure whitePagesDataStructure;
        public bool isSpeedTrapsOnMapPinsOnChange;
        public bool isAdsOnMapPinsOnChange;
        public int countOfSpeedTrapsRequests;
        /// <summary>
        /// Feature flags granted by the server, stored by setFunctionalityData and turned into
        /// availability answers by isFunctionalitySupported.
        /// </summary>
        private bool isAds;
        private bool isSpeedTrap;
        private bool isRtti;
        private bool isWeather;
        private bool isTbt;
        private bool isSms;
        private bool isNightModeOn;
        /// <summary>
        /// Makes sure the ads request after login is sent only once. On a first run initResources
        /// sets it early, so the first login sends no ads request.
        /// </summary>
        private bool wasAdvertisementRequest;
        /// <summary>
        /// True from a GPS-centred speed-trap request until its reply is handled in commNotify.
        /// While it is set, checkSpeedTrap queues no further renewal.
        /// </summary>
        public bool isInSpeedTrapsRenewing;
        /// <summary>
        /// Centres of the last GPS-based and map-based speed-trap requests. checkSpeedTrap compares
        /// the car position with the GPS-based one to decide when to renew.
        /// </summary>
        private Coord lastCircleCenterForSpeedTrapsRequest;
        private Coord lastCircleCenterForMapSpeedTrapsRequest;
        /// <summary>
        /// speedTrapItems holds the traps around the GPS position that drive the alerts; each reply
        /// replaces it, keeping the alert state of traps already warned about. mapSpeedTrapItems is
        /// a capped cache of traps to draw, merged from both kinds of reply.
        /// </summary>
        private SpeedTrapItem[] speedTrapItems;
        private ArrayList mapSpeedTrapItems;
        /// <summary>
        /// Set by handleSponsorship when the server's sponsorship id differs from the stored one.
        /// notifySponsorImageSaved and notifyGetSponsorImageFailed act only while it is set.
        /// </summary>
        private bool isSponsorshipIdChanged;
        /// <summary>
        /// countLogosSavedHandingSponsorship counts logo saves after an id change. Only the first
        /// save updates settings and media; later saves just add to the count.
        /// </summary>
        public int countLogosRequestedHandingSponsorship;
        public int countLogosSavedHandingSponsorship;
        public string previousSponsorshipSoundURLToBeDeleted;
        public bool isSponsorshipLogoAlreadyDisplayed;
        public bool isApplicationTerminated;
        public bool isSponsorshipSoundWasPlayed;
        public bool isBrandDataCorrupted;
        public bool isApplicationTerminateMessageDisplayed;
        public bool isWaitToConfirmBrandChange;
        public bool isWaitToConfirmSystemMessage;
        public bool isWaitToConfirmMayMustDownloadLaterButton;
        public ReportManager reportManager;
        /// <summary>
        /// Closing state. 0 means idle. 1 means waiting for the final report reply, set by
        /// addNewReportRequest. 2 means the timer has already started closing. 3 is set after the
        /// download browser is launched. startClosingSequence sends reports only while the state is
        /// 0.
        /// </summary>
        public byte waitForFinalReportResponseOrTimeout;
        /// <summary>
        /// Tick time when the waited-for report was sent. timerTaskTick allows 15 000 ms from this
        /// time before closing anyway.
        /// </summary>
        public long sendReportRequestTime;
        public bool reportInProcess;
        public string reportGUID;
        private bool isTermsOfUseDisplayed;
        /// <summary>
        /// Key-value pairs from the provisioning or premium resource, or from the stored copy. The
        /// extra key PROV_PREM_RESOURCE_ID records which resource filled it. Null means no such
        /// data, and every query method then returns false.
        /// </summary>
        private Hashtable provisionAndPremiumHash;
        /// <summary>
        /// Tick time of the last GPS-loss sound. A sound can play only when at least 20 000 ms have
        /// passed since this value, so resetting it to 0 lets the next loss play as soon as the
        /// device has been up that long.
        /// </summary>
        private long timeGPSChangeFromGreenToOtherColorInMillis;
        /// <summary>
        /// Start of the current real-time-traffic refresh period. It is stamped when a route starts
        /// or resets, and 0 (set by stopTbt) turns the refresh off in timerTaskTick.
        /// </summary>
        private long rttiZeroTime;
        /// <summary>
        /// 1 when checkVersion found this version unsupported (download or exit), 2 when an upgrade
        /// is offered but optional.
        /// </summary>
        public int downloadMustMayStatus;
        private SynopRecord synopRecord;
        private bool isWeatherInitialized;
        private Coord lastWeatherCoordinate;
        /// <summary>
        /// Set by cleanRmsOnFirstAppLoadCommProblem. From then on runClosingSequence saves nothing
        /// and deletes the stored files again instead.
        /// </summary>
        private bool isOpeningSequenceFirstLoadCommProblem;
        public bool wasOnceSwitchedToMainMenu;
        public bool wasOnceSwitchedToRegionalSettingsFirstLoad;
        public bool isLoadingSequenceFinished;
        public bool isInitialSequenceFinished;
        private bool isParseCountriesFinished;
        private bool isLoadSoundTar;
        /// <summary>
        /// True when no stored dictionary existed at start. It selects the first-run path in
        /// initResources, logic and checkLoadingSequenceDone, and firstLoadingEndedSuccessfully
        /// clears it.
        /// </summary>
        private bool isFirstApplicationRun;
        private string soundLanguageThatTheUserChoose;
        private MainFSM.SCREENS lastResultScreenId;
        public GeoItem sourceGeoItem;
        public GeoItem destGeoItem;
        protected LLPManager llpManager;
        private Comm comm;
        public MainFSM m_Form1;
        /// <summary>
        /// Lock taken by handleResourceResponseData while it stores a resource value in
        /// m_hashResourceIdVal.
        /// </summary>
        private object m_sync;
        public UserSetttings userSettings;
        public RegionalSettings regionalSettings;
        private Map m_map;
        private Navigator navigator;
        /// <summary>
        /// Screen data kept across screen switches, keyed by screen id. Saving null removes the
        /// entry.
        /// </summary>
        private Hashtable screensSavedData;
        public ProviderData lastSearchData;
        public RouteProviderData lastRouteSearchData;
        public DirectionsItem routeDirectInstructions;
        /// <summary>
        /// Resource id to key string sent to the server. Brand-specific ids get a _brandId suffix.
        /// m_hashResourceIdVal holds what came back: the text of each resource, "No resource" for
        /// invalid ones, and also the default Coord object under LLP_RESOURCE_DEFAULT_COORDS.
        /// </summary>
        private Hashtable m_hashResourceIdKey;
        public Hashtable m_hashResourceIdVal;
        private bool bRecalculateRoute;
        private bool provisionDataRequestedParsedIsFinished;
        private bool isSoundWasChange;
        private bool isLangWasChange;
        private bool isParseExonymsFinished;
        private bool isSponsorshipResponseArrived;
        private bool isNoSponsorship;
        private bool isSponsorshipWasRequested;
        private long timeInMilliSponsorshipFirstShown;
        /// <summary>
        /// Current sponsorship record. getSponsorship creates it on demand. handleSponsorship
        /// compares its fields with the stored user settings to decide what to download or delete.
        /// </summary>
        private Advertisement m_sponsorhipDI;
        private AdvertisementManager advertisementManager;
        private bool isRegionServerUrlDone;
        private bool isSoundLangDone;
        private AmazeDataObject lastTextBoxDataObject;
        private LNComboBox lastComboBoxToUse;
        /// <summary>
        /// Loading-step flags. The loading checks finish only when brand, language and sound are
        /// all ready and no sound download is running. checkLoadingSequenceDone clears
        /// brandInitiliazed to fetch brand resources again.
        /// </summary>
        private bool brandInitiliazed;
        private bool languageInitilazed;
        private bool soundInitilazed;
        public History history;
        /// <summary>
        /// Written by the navigator callbacks and read by screens and timer code. volatile makes
        /// each read see the latest write without a lock, though the fields are not updated
        /// together as a set.
        /// </summary>
        private volatile int remainingDistanceToNextTurn;
        private volatile int reminaingTimeToDestination;
        private volatile int reminingDistanceToDestination;
        private volatile DrivingDirection currentDrivingDirection;
        private volatile DrivingDirection nextDrivingDirection;
        private bool isDemo;
        private bool isConfimNavWasShown;
        private bool isLoadSound;
        private bool isOrangeTheme;
        public bool isDictionaryUpdating;
        public GeoItem calcRunTimeGeoItem;
        public int isVersionCompatible;
        private string favoriteMessage;
        public GeoItem favoriteGeoItem;
        public bool emptyNicknameAllowed;
        /// <summary>
        /// True when the state list has more than one entry. It is recomputed after countries are
        /// parsed and after stored history loads.
        /// </summary>
        private bool isMultiState;
        private Backlight backlight;
        /// <summary>
        /// Value taken from the last login reply; it is only exposed through TimeToReregister.
        /// </summary>
        private int timeToReregister;
        private bool automaticNightMode;

#endregion
        #region Public Methods
        /// <summary>
        /// Creates the settings, report, comm, SMS-interceptor, LLP, history and map-endpoint
        /// objects in a fixed order. It ends by joining the one-second timer, because timerTaskTick
        /// reads many of these fields and must not run before they exist.
        /// </summary>
        public DataManager(MainFSM MainForm)
        {
            msgToDeleteFromQueue = new ArrayList();
            backlight = new Backlight();
            isSponsorshipResponseArrived = false;
            // checkVersion later sets this to 1 or 0. The loading checks do not go past version
            // handling until it is 1.
            VersionCompatable = Consts.NON_EXISTING;
            // Theme flag taken from the project name. When it is set, initResourcesContinue also
            // asks for the area list.
            isOrangeTheme = Version.getProjectName().Equals("garvoZo");
            isOpeningSequenceFirstLoadCommProblem = false;
            wasOnceSwitchedToMainMenu = false;
            wasOnceSwitchedToRegionalSettingsFirstLoad = false;
            isInitialSequenceFinished = false;
            isLoadingSequenceFinished = false;
            isWeatherInitialized = false;
            // Placeholder settings so that code can run before initAppFromFileSystem replaces them
            // with the stored ones.
            userSettings = new UserSetttings(this);
            regionalSettings = new RegionalSettings();
            brandInitiliazed = false;
            m_Form1 = MainForm;
            reportManager = new ReportManager();
            comm = new Comm();
            // The handler only stores the message body, and the timer tick parses it, so
            // registering the interceptor before the timer exists is enough.
            addSMSInterceptor();
            m_sync = new Object();
            initScreenData();
            synopRecord = new SynopRecord();
            lastWeatherCoordinate = new Coord();
            llpManager = new LLPManager(this);
            history = new History(this);
            // A missing stored dictionary is what marks a first run for the rest of the class.
            isFirstApplicationRun = !StorageManager.getInstance().isDictionaryExists();
            destGeoItem = new GeoItem();
            sourceGeoItem = new GeoItem();
            setTimeGPSChangeFromGreenToOtherColorInMillis(0);
            setGpsReceptionErrorPlayed(false);
            // From this point timerTaskTick runs on the shared timer with a 1000 ms period, so
            // this registration stays last.
            LNTimer.getInstance().addTask(this, 1000, -1);
        }

        /// <summary>
        /// Attaches to an interceptor already enabled under appIdForSMSInterception, or creates one
        /// for messages whose body starts with LNT# and persists it under that id, so later runs
        /// take the first branch.
        /// </summary>
        private void addSMSInterceptor()
        {
            // An interceptor enabled earlier keeps its stored condition and action, so only the
            // handler needs attaching here.
            if (MessageInterceptor.IsApplicationLauncherEnabled(appIdForSMSInterception))
            {
                interceptor = new MessageInterceptor(appIdForSMSInterception);
                interceptor.MessageReceived += interceptor_MessageReceived;
            }
            else
            {
                // NotifyAndDelete removes the matched message once this handler has been told
                // about it. The true argument makes the library raise the event on the form
                // thread.
                interceptor = new MessageInterceptor(InterceptionAction.NotifyAndDelete, true);
                interceptor.MessageCondition = new MessageCondition(MessageProperty.Body, MessagePropertyComparisonType.StartsWith, "LNT#", false);
                interceptor.MessageReceived += interceptor_MessageReceived;
                // Enabling the launcher persists the registration beyond this run.
                interceptor.EnableApplicationLauncher(appIdForSMSInterception);
            }
        }
        /// <summary>
        /// Fires when a text message is received. 
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>

        protected void interceptor_MessageReceived(object sender, MessageInterceptorEventArgs e)
        {
            // Non-SMS messages are ignored. The body is only stored here; timerTaskTick parses it
            // on the timer thread.
            SmsMessage smsMessage = e.Message as SmsMessage;
            if (smsMessage != null)
            {
                /* Example of Message: "LNT#1#34.439029#31.758934" */
                smsInterceptionMsg = smsMessage.Body;
            }
        }

        /// <summary>
        /// Disables the persistent registration for the given id. It builds an interceptor for the
        /// id, detaches this handler with any failure ignored, and then disables the launcher.
        /// </summary>
        private void UnregisterSmsInterceptor(string appIdForSMSInterception)
        {
            if (MessageInterceptor.IsApplicationLauncherEnabled(appIdForSMSInterception))
            {
                MessageInterceptor interceptor = new MessageInterceptor(appIdForSMSInterception);
                try
                {
                    interceptor.MessageReceived -= interceptor_MessageReceived;
                }
                catch (Exception) { }
                interceptor.DisableApplicationLauncher();
            }
        }
        public void setGpsReceptionErrorPlayed(bool isGpsReceptionErrorPlayed)
        {
            this.isGpsReceptionErrorPlayed = isGpsReceptionErrorPlayed;
        }

        /// <summary>
        /// Plays sound 66 when navigation runs or the map follows GPS, the GPS is not OK, and at
        /// least 20 s have passed since the stored time. Example: stored time 0, TickCount 50 000,
        /// GPS lost: the sound plays, the time becomes 50 000 and the flag latches. It then stays
        /// silent until setGpsReceptionErrorPlayed(false) is called.
        /// </summary>
        public void playCodeGpsReceptionError()
        {
            if (getMap() == null)
            {
                return;
            }
            long currentTimeInMillis = System.Environment.TickCount;
            // Demo mode never plays the GPS-loss sound.
            if (!IsDemo)
            {
                if (this.isTbtRunning() || getMap().isCenterByGps())
                {
                    if (getGpsStatus() != LNLocationProvider.GpsStatuses.GPS_OK)
                    {
                        // The time check and the latch must both pass. After the first play the
                        // latch alone blocks repeats, even once 20 s have gone by.
                        if (currentTimeInMillis - getTimeGPSChangeFromGreenToOtherColorInMillis() >= 20 * 1000 && isGpsReceptionErrorPlayed == false)
                        {
                            setTimeGPSChangeFromGreenToOtherColorInMillis(currentTimeInMillis);
                            isGpsReceptionErrorPlayed = true;
                            AudioManager.getInstance(this).add(66);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the device idle timer through coredll so the device does not go idle.
        /// timerTaskTick calls this every second while navigating or following GPS.
        /// </summary>
        private void wakeUpSystem()
        {
            SystemIdleTimerReset();
        }
        [DllImport("coredll", EntryPoint = "SystemIdleTimerReset")]
        private static extern void SystemIdleTimerReset();
        public bool NightModeOn
        {
            get { return isNightModeOn; }
            set { isNightModeOn = value; }
        }

        public bool KeyboardToOpen
        {
            get { return keyboardToOpen; }
            set { keyboardToOpen = value; }
        }

        /// <summary>
        /// Linear search of possibleScales for the map's current scale. It returns -1 when the
        /// scale is not listed, and m_map must be set because it is read unconditionally.
        /// </summary>
        public int calculateSelectedScaleIndex()
        {
            int index = -1;
            if (possibleScales != null)
            {
                int size = possibleScales.Length;
                for (int i = 0; i < size; ++i)
                {
                    int scale = possibleScales[i];
                    if (m_map.scale == scale)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// The getter computes the index only when the cache holds Consts.NON_EXISTING. After a
        /// zoom change, set it back to that value or the index goes stale.
        /// </summary>
        public int SelectedScaleIndex
        {
            get
            {
                if (selectedScaleIndex == Consts.NON_EXISTING)
                {
                    selectedScaleIndex = calculateSelectedScaleIndex();
                }
                return selectedScaleIndex;
            }
            set
            {
                /** setting the value to -1 enforces recalculation of the index in getter*/
                selectedScaleIndex = value;
            }
        }

        public int Functionality
        {
            get { return functionality; }
            set { functionality = value; }
        }

        public int IsAuthenticated
        {
            get
            {
                return isAuthenticated;
            }
        }

        public long TimeInMilliSponsorshipFirstShown
        {
            get { return timeInMilliSponsorshipFirstShown; }
            set { timeInMilliSponsorshipFirstShown = value; }
        }

        public bool IsSponsorshipWasRequested
        {
            get { return isSponsorshipWasRequested; }
            set { isSponsorshipWasRequested = value; }
        }

        public bool IsNoSponsorship
        {
            get { return isNoSponsorship; }
            set { isNoSponsorship = value; }
        }

        /// <summary>
        /// Requires build support plus an advertise provider id that is neither empty nor "-1"; the
        /// brand data supplies that id.
        /// </summary>
        public bool IsSponsorshipSupported
        {
            get { return Version.isSupportSponsorship() && !userSettings.AdvertiseProviderId.Equals("") && !userSettings.AdvertiseProviderId.Equals("-1"); }
        }

        public bool IsSponsorshipResponseArrived
        {
            get { return isSponsorshipResponseArrived; }
            set { isSponsorshipResponseArrived = value; }
        }

        public Coord LastCircleCenterForSpeedTrapsRequest
        {
            get { return lastCircleCenterForSpeedTrapsRequest; }
        }

        public Coord LastCircleCenterForMapSpeedTrapsRequest
        {
            get { return lastCircleCenterForMapSpeedTrapsRequest; }
        }

        public bool IsParseExonymsFinished
        {
            get { return isParseExonymsFinished; }
            set { isParseExonymsFinished = value; }
        }

        public bool RegionServerURLDone
        {
            get { return isRegionServerUrlDone; }
            set { isRegionServerUrlDone = value; }
        }

        public bool RecalculateRoute
        {
            get { return bRecalculateRoute; }
            set { bRecalculateRoute = value; }
        }

        public bool SoundLangDone
        {
            get { return isSoundLangDone; }
            set { isSoundLangDone = value; }
        }

        public AmazeDataObject LastTextBoxDataObject
        {
            get { return lastTextBoxDataObject; }
            set { lastTextBoxDataObject = value; }
        }

        public LNComboBox LastComboBoxToUse
        {
            get { return lastComboBoxToUse; }
            set { lastComboBoxToUse = value; }
        }

        public bool IsMultiState
        {
            get { return isMultiState; }
            set { isMultiState = value; }
        }

        public int VersionCompatable
        {
            get { return isVersionCompatible; }
            set { isVersionCompatible = value; }
        }

        public int TimeToReregister
        {
            get { return timeToReregister; }
        }

        public bool AutomaticNightMode
        {
            get { return automaticNightMode; }
            set { automaticNightMode = value; }
        }

        /// <summary>
        /// Runs every second from LNTimer. SMS handling, the subscribe follow-up and speed traps
        /// run first. While closing waits for the final report, the tick returns early and skips
        /// advertisement renewal, the GPS sound, the watchdog, the route refresh and the wake-up.
        /// </summary>
        public void timerTaskTick()
        {
            long currentTimeInMillis = System.Environment.TickCount;

            // Messages wait here until login succeeds, then are parsed once and dropped, even if
            // parsing fails.
            if (smsInterceptionMsg != null && isAuthenticated == 1)
            {
                parseSMS(smsInterceptionMsg);
                smsInterceptionMsg = null;
            }

            // Once 120 000 ms have passed since the SMS was sent, the follow-up message is shown a
            // single time, because afterSubscribeAndUnsubscribe clears the flag.
            if (isSubscribeAndUnsubscribeBySms && currentTimeInMillis - timeTheUserSendTheSmsInMsecs > 1000 * 120)
            {
                afterSubscribeAndUnsubscribe();
            }
            // Speed-trap checks need the service from the server, the user's show setting, and
            // either demo navigation or a live GPS fix.
            if (isFunctionalitySupported(Version.PROVIDER_TYPE_SPEED_TRAPS) == 1)
            {
                if (userSettings.IsShowSpeedTraps == 1)
                {
                    if (isNavigationInDemoMode() || getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_OK)
                    {
                        checkSpeedTrap();
                    }
                }
            }
            // Waits up to 15 000 ms after sendReportRequestTime for the report reply. When
            // handleReport clears reportInProcess, or the time runs out, the state becomes 2 and
            // the application closes on that tick.
            if (waitForFinalReportResponseOrTimeout == 1)
            {
                if (reportInProcess && System.Environment.TickCount - sendReportRequestTime < 15 * 1000)
                {
                    return;
                }
                else
                {
                    waitForFinalReportResponseOrTimeout = 2;
                    runClosingSequence(true);
                    return;
                }
            }
            // Advertisement renewal is checked at most once per second and only after ads were
            // requested. The shared LNScreen timestamp stores the last check.
            if (Version.isAdvertismentRenewSupported())
            {
                if (getAdvertisementManager().wasAdsRequestedOnLoadFromServer() == true)
                {
                    if (currentTimeInMillis - LNScreen.lastAdvertisementDistanceCheckInMilliSeconds > 1000)
                    {
                        LNScreen.lastAdvertisementDistanceCheckInMilliSeconds = currentTimeInMillis;
                        getAdvertisementManager().checkToRenewAdvertisements();
                    }
                }
            }
            playCodeGpsReceptionError();
            checkComm(currentTimeInMillis);
            // Real-time-traffic refresh needs a started route (rttiZeroTime not 0), no demo drive,
            // no pause, and route type real-time traffic. Example: RefreshRttiIx 5 gives 300 000
            // ms. Once that has passed and the remaining time to destination is above 900, sound
            // 135 plays, the period restarts and a new route is requested.
            if (rttiZeroTime != 0 && (!isNavigationInDemoMode()) && (!isTbtPaused()) && userSettings.RouteType == Consts.ROUTE_TYPE_REAL_TIME_TRAFFIC)
            {
                long routeRefreshInterval = userSettings.RefreshRttiIx * 60 * 1000;
                if (routeRefreshInterval > 0 && currentTimeInMillis - rttiZeroTime > routeRefreshInterval && getNavigationRemainingTimeToDestination() > 900)
                {
                    rttiZeroTime = currentTimeInMillis;
                    AudioManager.getInstance(this).add(135);
                    this.calculatingNewRoute();
                }
            }
            // The device is kept awake only while navigating or while the map follows GPS.
            if (isTbtRunning() || (m_map != null && m_map.isCenterByGps()))
            {
                wakeUpSystem();
            }
        }
        /// <summary>
        /// Centres the map-mode request on the current map centre.
        /// </summary>
        public void addNewSpeedTrapsRequest(bool isAroundMapCenter)
        {
            Coord coordinateToUse = getMapCenter();
            addNewSpeedTrapsRequest(isAroundMapCenter, coordinateToUse);
        }
        /// <summary>
        /// Queues a speed-trap POI request within Consts.SPEEDTRAPS_RADIUS. In map mode it is
        /// centred on the given coordinate; in alert mode it uses the current GPS fix and ignores
        /// coordinateToUse. A zero centre aborts without sending. Only alert mode counts the
        /// request and sets isInSpeedTrapsRenewing, which blocks further renewals until the reply
        /// comes. The request code tells commNotify which reply kind this is.
        /// </summary>
        public void addNewSpeedTrapsRequest(bool isAroundMapCenter, Coord coordinateToUse)
        {
            if (isAroundMapCenter)
            {
                lastCircleCenterForMapSpeedTrapsRequest = coordinateToUse;
                if (lastCircleCenterForMapSpeedTrapsRequest.isZero())
                {
                    return;
                }
            }
            else
            {
                lastCircleCenterForSpeedTrapsRequest = getGpsCoord();
                if (lastCircleCenterForSpeedTrapsRequest.isZero())
                {
                    return;
                }
                countOfSpeedTrapsRequests++;
                isInSpeedTrapsRenewing = true;
            }

            CommRequest request;
            Coord CoordGps = new Coord(isAroundMapCenter ? lastCircleCenterForMapSpeedTrapsRequest : lastCircleCenterForSpeedTrapsRequest);
            PoiItem poiItem = new PoiItem();
            poiItem.setProviderId(userSettings.SpeedTrapProviderId);
            poiItem.setCoordinate(CoordGps);
            String radius = "" + Consts.SPEEDTRAPS_RADIUS;
            poiItem.setRadius(radius);
            // This is a local ProviderData, not the lastSearchData field, so the user's last
            // search results stay untouched.
            ProviderData lastSearchData = new ProviderData(userSettings.SpeedTrapProviderId);
            lastSearchData.setSearchQuery(poiItem);
            lastSearchData.Status = ProviderData.StatusType.STATUS_NEW;
            lastSearchData.setPoiMode(Consts.POI_MODE_BY_WHITE_PAGES);
            // Sets the end of the result range to 100.
            lastSearchData.setTo(100);
            // Takes a new id from the same infoSearch session counter that ordinary POI searches
            // use.
            infoSearchMiniSessionId = getNextMiniSession();
            request = llpManager.addPoiRequest(lastSearchData, lastSearchData.getPoiMode(), infoSearchMiniSessionId);
            // The code decides whether the reply replaces the alert list or only feeds the map
            // cache.
            request.setCode(isAroundMapCenter ? CommRequest.COMM_REQUEST_CODE_GET_SPEED_TRAPS_READ_ON_MAP_RENEW : CommRequest.COMM_REQUEST_CODE_GET_SPEED_TRAPS_READ);
            comm.addRequest(request);
        }

        public SpeedTrapItem[] getSpeedTrapItems()
        {
            return speedTrapItems;
        }
        public ArrayList getMapSpeedTrapItems()
        {
            return mapSpeedTrapItems;
        }
        /// <summary>
        /// Renews the trap list when needed, then alerts on the nearest traps ahead. A trap counts
        /// if its azimuth is within 22 degrees of the heading (wrapping at 360) or unknown, and it
        /// lies in front. Within speed*5 it gets a close alert with sound 150. Otherwise an
        /// unalerted trap within speed*30 gets an advance alert with sound 53. Example at speed 20,
        /// heading 90: a trap 80 east alerts now, 400 east alerts in advance, 700 east is skipped.
        /// </summary>
        private void checkSpeedTrap()
        {
            Coord gpsCoord = getGpsCoord();
            int currentSpeed = getGpsSpeed();

            // Renewal needs a fix and no pending request. It fires when there was no earlier
            // request or the car has moved past the threshold from the last centre.
            if (getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_OK || getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_DEMO_OK)
            {
                if (isInSpeedTrapsRenewing == false)
                {
                    if (lastCircleCenterForSpeedTrapsRequest == null || lastCircleCenterForSpeedTrapsRequest.distance(gpsCoord) > Consts.THRESHOLD_SPEEDTRAPS_RENEWING)
                    {
                        addNewSpeedTrapsRequest(false);
                    }
                }
            }

            // Pedestrians and speeds under 6 get no alerts, though the renewal above still ran.
            if (userSettings.VehicleType == (int)Consts.VehicleTypes.VEHICLE_PEDESTRIANS || currentSpeed < 6)
            {
                return;
            }
            SpeedTrapItem[] speedTraps;
            SpeedTrapItem closest = null;
            SpeedTrapItem closest_ahead = null;
            int dist = int.MaxValue; // stand for closest_ahead
            int dist1 = int.MaxValue; //stand for closest;
            // The heading is rounded to whole degrees for the azimuth comparison; sin and cos
            // below use the unrounded heading.
            int azimch = (int)(getGpsAzimuth() + 0.5);
            int dif = 22;
            int dif1 = 360 - dif;
            int distance_considered_ahead = (currentSpeed) * 30;
            int distance_considered = (currentSpeed) * 5;
            int azimavg;
            double dgre = getGpsAzimuth() * (System.Math.PI) / 180;
            double angle_in_sin = Math.Sin(dgre);
            double angle_in_cos = Math.Cos(dgre);
            // The loop works on a local copy of the array reference, so a reply that replaces
            // speedTrapItems meanwhile does not change this pass.
            if ((speedTraps = speedTrapItems) != null)
            {
                for (int i = 0; i < speedTraps.Length; ++i)
                {
                    SpeedTrapItem st = speedTraps[i];
                    if (!(st.AlertStatus == SpeedTrapItem.alertTypes.ALERTED))
                    {
                        // A trap without a known azimuth matches any heading.
                        if ((int)(st.Azimuth) != Consts.NON_EXISTING)
                            azimavg = Math.Abs(st.Azimuth - azimch);
                        else
                            azimavg = 0;
                        // Example: heading 350 and trap azimuth 5 give a difference of 345. That
                        // is at least 338, so the trap matches across north.
                        if (azimavg <= dif || azimavg >= dif1)
                        {
                            double[] xyDistance = gpsCoord.distanceByXY(st.Coordinate);
                            // The offset is projected on the heading's unit vector. A positive
                            // value means ahead; traps beside or behind the car are ignored.
                            if (xyDistance[0] * angle_in_sin + xyDistance[1] * angle_in_cos > 0)
                            {
                                int currentDistance = (int)(System.Math.Sqrt(xyDistance[0] * xyDistance[0] + xyDistance[1] * xyDistance[1]) + 0.5);
                                // ALERTED traps never reach this point, so a trap alerted in
                                // advance can still get its close alert later.
                                if (currentDistance < distance_considered && currentDistance < dist1)
                                {
                                    closest = speedTraps[i];
                                    dist1 = currentDistance;
                                }
                                else if (st.AlertStatus == SpeedTrapItem.alertTypes.NOT_ALERTED && currentDistance < distance_considered_ahead && currentDistance < dist)
                                {
                                    closest_ahead = speedTraps[i];
                                    dist = currentDistance;
                                }
                            }
                        }
                    }
                    // Any alert state ends after 10 minutes, so the same trap can alert again on a
                    // later pass.
                    if (st.AlertStatus != SpeedTrapItem.alertTypes.NOT_ALERTED && System.Environment.TickCount - st.TimeOfAlert >= 10 * 60 * 1000)
                        st.AlertStatus = SpeedTrapItem.alertTypes.NOT_ALERTED;

                }
            }
            // At most one close and one advance alert per tick, each for the nearest candidate of
            // its kind.
            if (closest != null)
            {
                closest.TimeOfAlert = System.Environment.TickCount;
                closest.AlertStatus = SpeedTrapItem.alertTypes.ALERTED;
                AudioManager.getInstance(this).add(150);
            }
            if (closest_ahead != null)
            {
                closest_ahead.TimeOfAlert = System.Environment.TickCount;
                closest_ahead.AlertStatus = SpeedTrapItem.alertTypes.ALERTED_IN_ADVANCE;
                AudioManager.getInstance(this).add(53);
            }


        }
        /// <summary>
        /// Replaces the constructor's placeholder settings with the stored ones. It must run before
        /// initResources, which reads userSettings.
        /// </summary>
        public void initAppFromFileSystem()
        {
            AmazeDictionary.getInstance().initFromStorage();
            userSettings = StorageManager.getInstance().getUserSettings(this);
            regionalSettings = StorageManager.getInstance().getRegionalSettings();
        }

        /// <summary>
        /// Builds both resource tables, loads stored data on later runs, fills missing credentials,
        /// fixes the brand id and queues the first resource requests. On a first run only default
        /// regional settings (and the version when a brand is known) are requested, and logic calls
        /// initResourcesContinue when that reply arrives. Later runs continue at once.
        /// </summary>
        public void initResources()
        {
            mapResourceIndexToKey();
            initResourceIndexToVal();
            if (!isFirstApplicationRun)
            {
                setInitialDataForNonFirstApplicationRun(false);
            }

            string[] cloneauth = new string[2];
            m_Form1.OpenGPS(false);
            if (string.IsNullOrEmpty(userSettings.UserName))
            {
                if (string.IsNullOrEmpty(cloneauth[0]) || string.IsNullOrEmpty(cloneauth[1]))
                {
                    // With no stored user name, the credentials come from the JadRepository
                    // properties. They are taken only when both the user name and the password are
                    // non-empty.
                    string username = JadRepository.getInstance().getProperty("LN-AMAZE-USER", "");
                    if (!string.IsNullOrEmpty(username))
                    {
                        string password = JadRepository.getInstance().getProperty("LN-AMAZE-PASSWORD", "");
                        if (!string.IsNullOrEmpty(password))
                        {
                            userSettings.UserName = username;
                            userSettings.Password = password;
                        }
                    }
                }
                else
                {
                    userSettings.UserName = cloneauth[0];
                    userSettings.Password = cloneauth[1];
                }
            }
            /* Set brand id */

            int brandId = userSettings.BrandId;
            // If the build default is also 0, the brand keys are not suffixed, but 0 is still
            // saved as the brand id.
            if (brandId == 0)
            {//this method is invoked in case there is no BrandId in settings file - BrandId=0 : not initialized (yet) by server
                brandId = Version.getDefaultBrandID();
            }
            if (brandId != 0)
            {
                // The brand-specific keys get their _brandId suffix before any request that uses
                // them is queued.
                addBrandToResource(brandId);
                mapResourceBrandIndexToKey();
            }
            userSettings.BrandId = brandId;
            // Saved now so the chosen brand survives even if startup stops before closing.
            StorageManager.getInstance().saveUserSettings(userSettings);
            if (isFirstApplicationRun)
            {
                if (brandId != 0)
                {
                    addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS, LLPManager.LLP_RESOURCE_ID_GET_VERSION });
                }
                else
                {
                    addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS });
                }
                // Marks the ads request as already done on a first run, so the first login does
                // not send one.
                wasAdvertisementRequest = true;
            }
            else
            {
                initResourcesContinue();
            }
        }

        /// <summary>
        /// Queues the second batch of startup resources as a single request. A first run resets the
        /// stored language and sound versions to "0" and fetches both full lists, so the version
        /// replies that follow count as changed. Later runs fetch the system message and dictionary
        /// version instead.
        /// </summary>
        public void initResourcesContinue()
        {
            // The sound version is requested only on later runs where a sound language is set or
            // has just been chosen.
            int needLoadSound = (isNoSoundSelected() || isFirstApplicationRun ? Consts.NOT_EXISTING : Consts.EXISTING);

            ArrayList requests = new ArrayList();
            requests.Add(LLPManager.LLP_RESOURCE_ID_GET_VERSION);
            requests.Add(LLPManager.LLP_RESOURCE_ID_URL_FOR_DOWNLOAD);
            requests.Add(LLPManager.LLP_RESOURCE_URL_FOR_NEW_USER_CREATION);
            if (isOrangeTheme)
            {
                requests.Add(LLPManager.LLP_RESOURCE_GET_AREA_LIST);
            }
            if (isFirstApplicationRun == true) // get latest supported languages and sounds
            {
                regionalSettings.setLanguageVersion("0");
                requests.Add(LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES);
                regionalSettings.setSoundVersion("0");
                requests.Add(LLPManager.LLP_RESOURCE_SUPPORTED_SOUNDS);
            }
            else
            {
                requests.Add(LLPManager.LLP_RESOURCE_ID_GET_SYSTEM_MESSAGE);
                requests.Add(LLPManager.LLP_RESOURCE_ID_DICTIONARY_VERSION);
            }
            requests.Add(LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES_VERSION);
            requests.Add(LLPManager.LLP_RESOURCE_ID_SUPPORTED_SOUNDS_VERSION);
            // The version reply is handled in the RESOURCE_SOUND_VERSION case of logic, which may
            // ask the user to confirm a new sound download.
            if (needLoadSound > 0)
            {
                requests.Add(LLPManager.RESOURCE_SOUND_VERSION);
            }
            addNewResourceRequest(requests);
        }

        /// <summary>
        /// The capacity is set on the current history, and then the history is replaced by the one
        /// StorageManager loads.
        /// </summary>
        public void setHistoryFromRMS()
        {
            history.MaxCapacity = userSettings.HistoryMaxCapacity;
            history = StorageManager.getInstance().getHistory(this);
        }

        /// <summary>
        /// initCoordAndChangingBrandCounter falls back to a fixed coordinate when none is stored,
        /// and it also creates the map.
        /// </summary>
        public void setDefaultCoordFromRMS()
        {
            initCoordAndChangingBrandCounter(StorageManager.getInstance().loadDefaultCoord());
        }

        /// <summary>
        /// Runs once per brand load, and only when a brand id is set. Later runs check only the
        /// brand version and premium data, plus countries when history is empty. A first run also
        /// fetches brand data, countries, exonyms, the provider classification list and provider
        /// radii. Replies arrive in logic.
        /// </summary>
        private void initBrandResources()
        {
            if (brandInitiliazed || userSettings.BrandId == Consts.NON_EXISTING)
            {
                return;
            }
            brandInitiliazed = true;
            mapResourceBrandIndexToKey();
            if (!isFirstApplicationRun)
            {
                if (history == null || history.size() == 0)
                {
                    addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_BRAND_VERSION, LLPManager.LLP_RESOURCE_COUNTRY_CODE, LLPManager.LLP_RESOURCE_PREMIUM });
                }
                else
                {
                    addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_BRAND_VERSION, LLPManager.LLP_RESOURCE_PREMIUM });
                }
                return;
            }
            addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_BRAND_VERSION, LLPManager.LLP_RESOURCE_BRAND_DATA, LLPManager.LLP_RESOURCE_COUNTRY_CODE, LLPManager.LLP_RESOURCE_BRAND_EXONYMS, LLPManager.LLP_RESOURCE_ID_PROVIDER_CLASSIFICATION_LIST, LLPManager.LLP_RESOURCE_PROVIDERS_RADIUS });
        }

        /// <summary>
        /// Called when communication has closed. It lets the main form finish first and then
        /// releases the SMS interceptor.
        /// </summary>
        public void CommClosed()
        {
            m_Form1.PreCloseApp();
            if (interceptor != null)
            {
                interceptor.Dispose();
            }
        }

        public ProviderData getLastSearchData()
        {
            return lastSearchData;
        }

        public RouteProviderData getLastRouteSearchData()
        {
            return lastRouteSearchData;
        }

        /// <summary>
        /// Fills the id-to-key table sent with resource requests. Hashtable.Add throws on a
        /// repeated key, so every id here must be distinct. The version and system-message keys
        /// embed the device id, and brand-related keys are later overwritten by
        /// mapResourceBrandIndexToKey and addBrandToResource.
        /// </summary>
        private void mapResourceIndexToKey()
        {
            m_hashResourceIdKey = new Hashtable();
            int i = 0;
            m_hashResourceIdKey.Add(i, "");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_ABOUT, "ABOUT");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_TERMS_OF_USE, "TERMS_OF_USE");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_AERIAL_MAP, "AERIAL_MAP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_AERIAL_MAP_PROVIDER, "AERIAL_MAP_PROVIDER");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_VECTOR_MAP, "VECTOR_MAP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_MAP_SCALE, "MAP_SCALE");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES, "SUPPORTED_LANGUAGES");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_GET_VERSION, "GET_VERSION_" + Version.getDeviceId());
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_GET_SYSTEM_MESSAGE, "GET_SYSTEM_MESSAGE_" + Version.getDeviceId());
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_URL_FOR_DOWNLOAD, "URL_For_Download");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_URL_FOR_NEW_USER_CREATION, "URL_FOR_NEW_USER_CREATION");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_DICTIONARY, "DICTIONARY");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SEARCH_ALL_HELP, "SEARCH_ALL_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_ROUTE_ALL_HELP, "ROUTE_ALL_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_MAP_ALL_HELP, "MAP_ALL_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_TOOLS_ALL_HELP, "TOOLS_ALL_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_POI_SEARCH_ALL_HELP, "POI_SEARCH_ALL_HELP");
            m_hashResourceIdKey.Add(17, "RESULTS_IN_CITY_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SEARCH_ADDRESS_HELP, "SEARCH_ADDRESS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SEARCH_IN_CITY_HELP, "SEARCH_IN_CITY_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SEARCH_AROUND_FAVORITE_HELP, "SEARCH_AROUND_FAVORITE_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SEARCH_GOLDEN_PAGES_HELP, "SEARCH_GOLDEN_PAGES_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_ROUTE_NEW_HELP, "ROUTE_NEW_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_ROUTE_SETTINGS_HELP, "ROUTE_SETTINGS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_COUNTRY_CHANGE_HELP, "COUNTRY_CHANGE_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_LANGUAGE_CHANGE_HELP, "LANGUAGE_CHANGE_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RESULTS_ADDRESS_HELP, "RESULTS_ADDRESS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RESULTS_IN_CITY_HELP, "RESULTS_IN_CITY_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RESULTS_AROUND_FAVORITE_HELP, "RESULTS_AROUND_FAVORITE_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RESULTS_GOLDEN_PAGES_HELP, "RESULTS_GOLDEN_PAGES_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RESULTS_ROUTE_INSTRUCTIONS_HELP, "RESULTS_ROUTE_INSTRUCTIONS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RESULTS_FAVORITES_HELP, "RESULTS_FAVORITES_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_VECTOR_MAP_PROVIDER, "VECTOR_MAP_PROVIDER");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_DICTIONARY_VERSION, "DICTIONARY_VERSION");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_PROVIDER_CLASSIFICATION_LIST, "PROVIDER_CLASSIFICATION_LIST");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_GET_AREA_LIST, "GET_AREA_LIST");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SUPPORTED_SOUNDS_VERSION, "SUPPORTED_SOUNDS_VERSION");
            m_hashResourceIdKey.Add(LLPManager.RESOURCE_SOUND_VERSION, "SOUND_VERSION");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_SUPPORTED_SOUNDS, "SUPPORTED_SOUNDS");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES_VERSION, "LANGUAGES_VERSION");
            m_hashResourceIdKey.Add(LLPManager.SOUND_URL, "sound_url");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_WEATHER_HELP, "WEATHER_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RESULTS_WEATHER_HELP, "RESULTS_WEATHER_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_HYBRID_MAP, "HYBRID_MAP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_RASTER_MAP, "RASTER_MAP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_TBT_NAVIGATION_HELP, "TBT_NAVIGATION_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_REGIONAL_SETTINGS_HELP, "REGIONAL_SETTINGS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SMS_SETTINGS_HELP, "SMS_SETTINGS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_MAP_REGIONAL_SETTINGS_HELP, "MAP_REGIONAL_SETTINGS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_BLUETOOTH_SCAN_HELP, "BLUETOOTH_SCAN_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_LOGIN, "LOGIN");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_GENERAL_SETTINGS_HELP, "GENERAL_SETTINGS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_GPS_STATS_HELP, "GPS_STATS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_CONSTELLATION_HELP, "CONSTELLATION_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SATELLITE_SIGNALS_HELP, "SATELLITE_SIGNALS_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_REGISTRATION_RULES, "REGISTRATION_RULES");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_BRAND_VERSION, "BrandID_VERSION");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_BRAND_DATA, "BrandID_DATA");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS, "DEFAULT_REGIONAL_SETTINGS");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_REGION_SERVER_URL, "REGION_SERVER_URL");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_PROVIDERS_RADIUS, "PROVIDERS_RADIUS");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ADVERTISEMENT_HELP, "ADVERTISEMENT_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RADAR_SCREEN_HELP, "RADAR_SCREEN_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_COORDINATE_SCREEN_HELP, "COORDINATE_SCREEN_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SEARCH_WHITE_PAGES_HELP, "SEARCH_WHITE_PAGES_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_SEARCH_WHITE_REVERSE_PAGES_HELP, "SEARCH_REVERSE_WHITE_PAGES_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_RESULTS_WHITE_PAGES_HELP, "RESULTS_WHITE_PAGES_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_PREMIUM_SERVICES_HELP, "PREMIUM_SERVICES_HELP");
            m_hashResourceIdKey.Add(LLPManager.LLP_RESOURCE_ID_PREMIUM_NUMBER_ICONS, LLPManager.LLP_RESOURCE_ID_PREMIUM_NUMBER_ICONS);
        }

        /// <summary>
        /// Points brand resources at keys ending in _brandId, overwriting the base keys. For
        /// example, brand 7 asks for COUNTRIES_7 and BrandID_VERSION_7. In the system-message key
        /// the suffix comes before the device id. The premium key also carries the default state
        /// key, so it has to be rebuilt when that state changes.
        /// </summary>
        private void mapResourceBrandIndexToKey()
        {
            string brandVersionSuffix = "_" + userSettings.BrandId;

            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_BRAND_EXONYMS] = "EXONYMS" + brandVersionSuffix;
            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_COUNTRY_CODE] = "COUNTRIES" + brandVersionSuffix;
            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_DEFAULT_COORDS] = "DEFAULTCOORD" + brandVersionSuffix;
            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_BRAND_VERSION] = "BrandID_VERSION" + brandVersionSuffix;
            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_BRAND_DATA] = "BrandID_DATA" + brandVersionSuffix;
            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_PREMIUM] = "PREMIUM_SERVICES_" + userSettings.DefaultStateKey + brandVersionSuffix;
            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_ID_GET_VERSION] = "GET_VERSION_" + Version.getDeviceId() + brandVersionSuffix;
            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_ID_GET_SYSTEM_MESSAGE] = "GET_SYSTEM_MESSAGE" + brandVersionSuffix + "_" + Version.getDeviceId();
        }

        /// <summary>
        /// Interprets one stored resource value after it lands in m_hashResourceIdVal. Nothing
        /// happens while the missing-resource exit prompt is waiting, or for request types other
        /// than REQUEST_PARSE. Several cases queue further requests, so each reply can start the
        /// next loading step.
        /// </summary>
        private void logic(int requestType, int rscId)
        {
            if (LNScreenManager.isWaitToConfirmExitOnMissingResource)
            {
                return;
            }
            if (requestType != Version.REQUEST_PARSE)
            {
                return;
            }
            object obj;
            string parameter;
            string countryCode;
            string supLanguages;
            switch (rscId)
            {
                // The area list is parsed into the areas table only when requested;
                // initResourcesContinue does that for the themed build.
                case LLPManager.LLP_RESOURCE_GET_AREA_LIST:
                    {
                        parseAreas();
                        break;
                    }

                // A null message leaves the stored system message unchanged. getServerMessage
                // later shows it, falling back to the sponsorship message.
                case LLPManager.LLP_RESOURCE_ID_GET_SYSTEM_MESSAGE:
                    {
                        string systemMessage = getLLPResourceSystemMessage();
                        if (systemMessage != null)
                        {
                            userSettings.setSystemMessage(systemMessage);
                        }
                        break;
                    }

                // After parsing, the default state is kept if history still knows it; otherwise
                // the history's own state key is used. The finally block always hides the
                // update-data message, even when parsing threw.
                case LLPManager.LLP_RESOURCE_COUNTRY_CODE:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_COUNTRY_CODE];
                        if (obj != null)
                        {
                            try
                            {
                                countryCode = (String)obj;
                                parseCountries(countryCode, true);
                                String[] countryState = history.getCountryStateByStateKey(userSettings.DefaultStateKey);
                                if (countryState == null)
                                {
                                    userSettings.DefaultStateKey = history.getStateKey();
                                    countryState = history.getCountryStateByStateKey(userSettings.DefaultStateKey);
                                }
                                if (countryState != null)
                                {
                                    userSettings.setDefaultAndCleanScreens(countryState[0], countryState[1], userSettings.DefaultStateKey);
                                }
                            }
                            catch (Exception)
                            { }
                            finally
                            {
                                // The hide-data notice goes through commNotify, so the main form
                                // receives it like a server reply.
                                ParsedResponse pr_downloadMoreRows = new ParsedResponse(LLPManager.Response.HIDE_UPDATE_DATA_MESSAGE);
                                pr_downloadMoreRows.SetParsedResponse(new ResourceItem[] { new ResourceItem(null, 0) }, null);
                                commNotify(new ParsedResponse[] { pr_downloadMoreRows }, Consts.NON_EXISTING);
                            }
                        }
                        break;
                    }

                // The version text goes to checkVersion, which sets VersionCompatable and may show
                // the must or may download prompt.
                case LLPManager.LLP_RESOURCE_ID_GET_VERSION:
                    {
                        if (checkIfContainsKeyLLPResourceVersionCommandIdInMhashResourceIdVal())
                        {
                            string version = getLLPResourceVersionCommandId();
                            checkVersion(version);
                        }
                        break;
                    }

                // The dictionary text is loaded, then the language is applied and the screen
                // managers are freed with argument 2 so they are rebuilt with the new words.
                case LLPManager.LLP_RESOURCE_ID_DICTIONARY:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_DICTIONARY];
                        if (obj != null)
                        {
                            string dictionary = (String)obj;
                            AmazeDictionary.getInstance().initDictionary(dictionary);
                            // The large text is replaced by the id itself, so the key still exists
                            // for the DICTIONARY_VERSION case while the memory is released.
                            m_hashResourceIdVal.Remove(LLPManager.LLP_RESOURCE_ID_DICTIONARY);//release memory
                            m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_DICTIONARY] = LLPManager.LLP_RESOURCE_ID_DICTIONARY;
                            userSettings.setLanguageOnDictionaryReady();
                            m_Form1.freeScreenManagers(2); // save History screen
                        }
                        break;
                    }

                // With no dictionary stored yet, initDictionary compares versions and requests the
                // dictionary when they differ. Otherwise the reply just becomes the stored
                // dictionary version.
                case LLPManager.LLP_RESOURCE_ID_DICTIONARY_VERSION:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_DICTIONARY];
                        if (obj == null)
                        {
                            initDictionary();
                        }
                        else
                        {
                            obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_DICTIONARY_VERSION];
                            userSettings.DictionaryVersion = obj.ToString();
                        }
                        break;
                    }

                // An empty or "No resource" reply leaves the current default untouched. Otherwise
                // the ^-separated tokens build the coordinate, which is saved, stored as a Coord
                // and used to recreate the map.
                case LLPManager.LLP_RESOURCE_DEFAULT_COORDS:
                    {
                        Coord defCoord = null;
                        string def = null;
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_DEFAULT_COORDS];
                        if (obj != null)
                        {
                            def = (String)obj;
                        }
                        if (!String.IsNullOrEmpty(def) && !def.Equals("No resource"))
                        {
                            String[] ss = StringUtils.tokenizeStringByDelimeter(def, '^');
                            defCoord = Coord.buildDefCoord(ss, 0);
                            StorageManager.getInstance().saveDefaultCoord(defCoord);
                            initCoordAndChangingBrandCounter(defCoord);

                        }
                        break;
                    }

                // The classification list is handed to the settings as categories, flagged as new
                // data.
                case LLPManager.LLP_RESOURCE_ID_PROVIDER_CLASSIFICATION_LIST:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_PROVIDER_CLASSIFICATION_LIST];
                        if (obj != null)
                        {
                            parameter = (String)obj;
                            userSettings.setCategories(parameter, true);
                        }
                        break;
                    }

                // Brand data is handed to HandleBrandIdData as one block of lines.
                case LLPManager.LLP_RESOURCE_BRAND_DATA:
                    {
                        //brand data includes providers specifications, theme colors and providers classifications
                        parameter = null;
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_BRAND_DATA];
                        if (obj != null)
                        {
                            parameter = (String)obj;
                            try
                            {
                                HandleBrandIdData(parameter);
                            }
                            catch (Exception)
                            {
                                // A parse failure marks the brand data as corrupt instead of
                                // stopping the loading sequence.
                                isBrandDataCorrupted = true;
                            }
                        }
                        break;
                    }
                // A new languages version is stored, and the full list is requested unless it has
                // already arrived. An equal version means the language step is done. After a
                // change, handleSupportedLanguages sets the flag once the list is parsed.
                case LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES_VERSION:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES_VERSION];
                        if (obj != null)
                        {
                            parameter = (String)obj;
                            if (!regionalSettings.getLanguageVersion().Equals(parameter))
                            {
                                regionalSettings.setLanguageVersion(parameter);
                                supLanguages = null;
                                obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES];
                                if (obj != null)
                                {
                                    supLanguages = (string)obj;
                                }
                                if (supLanguages == null)
                                {
                                    addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES });
                                }
                            }
                            else
                            {
                                languageInitilazed = true;
                            }
                        }
                        break;
                    }

                // Same pattern for sounds. The full list is requested only if it is not already
                // stored, and then the new version is saved. An equal version finishes the sound
                // step.
                case LLPManager.LLP_RESOURCE_ID_SUPPORTED_SOUNDS_VERSION:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_SUPPORTED_SOUNDS_VERSION];
                        if (obj != null)
                        {
                            parameter = (String)obj;
                            if (!regionalSettings.getSoundVersion().Equals(parameter))
                            {
                                if (m_hashResourceIdVal[LLPManager.LLP_RESOURCE_SUPPORTED_SOUNDS] == null)
                                {
                                    addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_SUPPORTED_SOUNDS });
                                }
                                regionalSettings.setSoundVersion(parameter);
                            }
                            else
                            {
                                soundInitilazed = true;
                            }
                        }
                        break;
                    }

                // Parses the list and marks the language step done.
                case LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES];
                        if (obj != null)
                        {
                            supLanguages = (string)obj;
                            handleSupportedLanguages(supLanguages);
                        }
                        break;
                    }

                // Parses the list, marks the sound step done and sets SoundLangDone.
                case LLPManager.LLP_RESOURCE_SUPPORTED_SOUNDS:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_SUPPORTED_SOUNDS];
                        if (obj != null)
                        {
                            string sounds = (string)obj;
                            handleSupportedSounds(sounds);
                            SoundLangDone = true;
                        }
                        break;
                    }

                // The URL is saved when present. Sounds load from the tar either way, so an empty
                // reply still starts the load.
                case LLPManager.SOUND_URL:
                    {
                        obj = m_hashResourceIdVal[LLPManager.SOUND_URL];
                        if (obj != null)
                        {
                            string soundsUrl = (string)obj;
                            userSettings.SoundsURL = soundsUrl;
                            StorageManager.getInstance().saveUserSettings(userSettings);
                        }
                        AudioManager.getInstance(this).loadTarSounds(true);
                        break;
                    }

                // Both provisioning and premium replies are parsed into the same hash, tagged with
                // the resource id they came from.
                case LLPManager.LLP_RESOURCE_PROVISIONING_AND_PROMOTION:
                case LLPManager.LLP_RESOURCE_PREMIUM:
                    {
                        parseProvisionAndPremium(rscId);
                        break;
                    }

                // Reached on a first run. After any defaults are applied, the second request batch
                // is queued whether or not parsing succeeded.
                case LLPManager.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS:
                    {
                        string defaultRegionalSettings = (string)m_hashResourceIdVal[LLPManager.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS];
                        if (!string.IsNullOrEmpty(defaultRegionalSettings.Trim()))
                        {
                            parseDefaultRegionalSettings(defaultRegionalSettings);
                        }
                        initResourcesContinue();
                        break;
                    }

                // A changed version asks the user to confirm updating brand data, unless the
                // stored version is -1, which a brand change has just set. In either case the new
                // version is stored and the brand step counts as done.
                case LLPManager.LLP_RESOURCE_BRAND_VERSION:
                    {
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_BRAND_VERSION];
                        if (obj != null)
                        {
                            string version = (String)obj;
                            if (!version.Equals(userSettings.BrandVersion))
                            {
                                if (!userSettings.BrandVersion.Equals("-1"))
                                {
                                    ParsedResponse pr = new ParsedResponse(LLPManager.Response.CONFIRM_UPDATE_BRAND_DATA_AND_COUNTRIES);
                                    pr.SetParsedResponse(new ResourceItem[] { new ResourceItem(null, 0) }, null);
                                    commNotify(new ParsedResponse[] { pr }, Consts.NON_EXISTING);
                                }
                                userSettings.BrandVersion = version;
                            }
                            brandInitiliazed = true;
                        }
                        break;
                    }

                // When the sound file version changes from a real version, later runs ask the user
                // to confirm the download and first runs download at once. A stored "0" just
                // adopts the new version without downloading.
                case LLPManager.RESOURCE_SOUND_VERSION:
                    {
                        obj = m_hashResourceIdVal[LLPManager.RESOURCE_SOUND_VERSION];
                        if (obj == null)
                        {
                            break;
                        }
                        else
                        {
                            String soundFileVersion = (String)obj;
                            if (!userSettings.SoundFileVersion.Equals(soundFileVersion))
                            {
                                if (!userSettings.SoundFileVersion.Equals("0"))
                                {
                                    if (!isFirstApplicationRun)
                                    {
                                        ParsedResponse pr_confirmSoundToDownload = new ParsedResponse(LLPManager.Response.CONFIRM_SOUNDS_DOWNLOAD);
                                        pr_confirmSoundToDownload.SetParsedResponse(new ResourceItem[] { new ResourceItem(null, 0) }, null);
                                        commNotify(new ParsedResponse[] { pr_confirmSoundToDownload }, Consts.NON_EXISTING);
                                    }
                                    else
                                    {
                                        loadSounds();
                                    }
                                }
                                else
                                {
                                    userSettings.SoundFileVersion = soundFileVersion;
                                }
                            }
                        }
                        break;
                    }

                // The exonyms feed history, the default country and state are applied again, and
                // the raw text is then removed from the table.
                case LLPManager.LLP_RESOURCE_BRAND_EXONYMS:
                    {
                        string[] strCountryState = null;
                        obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_BRAND_EXONYMS];
                        if (obj != null)
                        {
                            string tmp = (String)obj;
                            history.parseExonyms(tmp, true);

                            strCountryState = history.getCountryStateByStateKey(userSettings.DefaultStateKey);
                            if (strCountryState != null)
                            {
                                userSettings.setDefaultAndCleanScreens(strCountryState[0], strCountryState[1], userSettings.DefaultStateKey);
                            }
                            m_hashResourceIdVal.Remove(LLPManager.LLP_RESOURCE_BRAND_EXONYMS);
                        }
                        break;
                    }

                // Newlines become !, so "a\nb" is stored as "a!b". A missing value makes replace
                // throw, and the catch leaves the old table in place.
                case LLPManager.LLP_RESOURCE_PROVIDERS_RADIUS:
                    {

                        try
                        {
                            string providersRadius = (String)m_hashResourceIdVal[LLPManager.LLP_RESOURCE_PROVIDERS_RADIUS];
                            userSettings.ProviderRadiusTable = StringUtils.replace(providersRadius, "" + '\n', "" + '!');
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    }

                // The value is accepted only when a colon appears after the first character, as in
                // host:port. Otherwise the previous URL stays.
                case LLPManager.LLP_RESOURCE_REGION_SERVER_URL:
                    {
                        try
                        {
                            string dns = (String)m_hashResourceIdVal[LLPManager.LLP_RESOURCE_REGION_SERVER_URL];
                            if (dns.IndexOf(":") > 0)
                                userSettings.RegionServerURL = dns;
                        }
                        catch (Exception)
                        {

                        }
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Parses the sounds list and marks the sound step done for the loading checks.
        /// </summary>
        private void handleSupportedSounds(string sounds)
        {
            regionalSettings.parseSounds(sounds);
            soundInitilazed = true;
        }

        private void handleSupportedLanguages(string languages)
        {
            regionalSettings.parseLanguages(languages);
            languageInitilazed = true;
        }

        /// <summary>
        /// Saves the current functionality into prevFunctionality when asked, so
        /// handleAuthenticationResponse can tell whether the login changed it. Otherwise
        /// prevFunctionality becomes Consts.NON_EXISTING.
        /// </summary>
        public void addNewAuthRequest(String userName, String password, bool saveFunctionality)
        {
            prevFunctionality = Consts.NON_EXISTING;
            if (saveFunctionality)
            {
                prevFunctionality = functionality;
            }
            comm.addRequest(llpManager.buildAuthRequest(userName, password));
        }


        /// <summary>
        /// Sends all ids as one comm request, using the keys in m_hashResourceIdKey, so the ids
        /// must already be mapped.
        /// </summary>
        public void addNewResourceRequest(int[] resourceId)
        {
            comm.addRequest(llpManager.addResourcesRequest(resourceId, m_hashResourceIdKey));
        }

        public void addNewSearchRequest(GeoItem address, int poiMode, String providerId)
        {
            addNewSearchRequest(address, ProviderData.THIS_SCREEN_SEARCH, poiMode, providerId);
        }

        public void addNewSearchRequest(GeoItem address, int whichScreen, int poiMode, String providerId)
        {
            addNewSearchRequest(address, whichScreen, poiMode, providerId, 0);
        }

        /// <summary>
        /// THIS_SCREEN_SEARCH starts a fresh ProviderData with a new session id: the geocoder
        /// session when poiMode is POI_MODE_NO_POI, otherwise the POI session. Any other
        /// whichScreen is a paging status applied to the existing lastSearchData, reusing its
        /// session, so a search must have come before it.
        /// </summary>
        public void addNewSearchRequest(GeoItem address, int whichScreen, int poiMode, string providerId, int commReqCode)
        {
            if (whichScreen == ProviderData.THIS_SCREEN_SEARCH)
            {
                lastSearchData = new ProviderData(providerId);
                lastSearchData.setSearchQuery(address);
            }

            // whichScreen doubles as the status value, which is how paging requests tell the
            // provider data which page to fetch.
            lastSearchData.Status = (ProviderData.StatusType)whichScreen;
            lastSearchData.setPoiMode((int)poiMode);

            int miniSessionId;
            if (whichScreen == ProviderData.THIS_SCREEN_SEARCH) //new search request
            {
                miniSessionId = getNextMiniSession();
                if (poiMode == Consts.POI_MODE_NO_POI) //no poi (geocoder only)
                {
                    geoMiniSessionId = miniSessionId;
                }
                else
                {
                    infoSearchMiniSessionId = miniSessionId;
                }
            }

            CommRequest request = null;
            // The builder is chosen from the stored poi mode; its range comes from the provider
            // data's from and to.
            if (lastSearchData.getPoiMode() == Consts.POI_MODE_NO_POI)
            {
                request = llpManager.addAddressRequest(address,
            lastSearchData.getFrom(), lastSearchData.getTo(),
            geoMiniSessionId);
            }
            else
            {
                request = llpManager.addPoiRequest(lastSearchData, lastSearchData.getPoiMode(), infoSearchMiniSessionId);
            }
            request.setCode(commReqCode);
            comm.addRequest(request);
        }

        protected void addCloseSessionRequest()
        {
        }

        /** all parameters are in delimited text firm */
        private void HandleBrandIdData(String providers)
        {
            // The first line is a ^-separated header read in fixed order: brand name; map, route,
            // geocode, POI, weather, advertise and speed-trap provider ids; logo URL; background
            // color; sort-by-country flag; provider visibility. Each following line describes one
            // yellow-pages provider at index line-1. Brand images are deleted first and reloaded
            // at the end. A short or non-numeric header throws, and logic records that as corrupt
            // brand data.
            String[] ypProviders = StringUtils.tokenizeStringByDelimeter(providers, '\n');
            String[] providerGroup = StringUtils.tokenizeStringByDelimeter(ypProviders[Consts.FIRST_INDEX], '^');
            YPProviderData[] ypProvidersData = new YPProviderData[Consts.FIRST_INDEX];

            userSettings.setYpProviders(ypProvidersData);
            StorageManager.getInstance().deleteBrandImages();
            int i = Consts.FIRST_INDEX;
            userSettings.BrandName = providerGroup[i++];
            userSettings.MapProviderId = providerGroup[i++];
            userSettings.RouteProviderId = providerGroup[i++];
            userSettings.GeoCodeProviderId = providerGroup[i++];
            userSettings.PoiProviderId = providerGroup[i++];
            userSettings.WeatherProviderId = providerGroup[i++];
            userSettings.AdvertiseProviderId = providerGroup[i++];
            userSettings.SpeedTrapProviderId = providerGroup[i++];
            userSettings.BrandLogoURL = providerGroup[i++];
            userSettings.BrandBackgroundColor = providerGroup[i++];
            userSettings.setIsSortProvidersByCountry(int.Parse(providerGroup[i++]));
            // The visibility value read here applies to every provider line below.
            int providerVisibility = int.Parse(providerGroup[i++]);
            for (i = 1; i < ypProviders.Length; ++i)
            {
                userSettings.buildYPProvider(ypProviders[i], providerVisibility, i - 1, Version.LONGEST_YP_PROVIDER_NAME_NUM_OF_CHAR_FOR_MESSAGE, true);
            }
            // Settings are initialised only after all providers are built, and the confirmation
            // flag is cleared before the images reload.
            userSettings.init();
            isWaitToConfirmBrandChange = false;
            ImageManager.getInstance().loadBrandImages();
        }

        /// <summary>
        /// Pins the country lines into history and recomputes isMultiState. When isNew is set and
        /// history is not empty, history is saved. The finished flag is what isCountryLoaded
        /// checks.
        /// </summary>
        private void parseCountries(string countries, bool isNew)
        {
            string[] tmpList = StringUtils.tokenizeStringByDelimeter(countries, '\n');
            history.setPinnedItems(tmpList);

            isMultiState = getStatesList().Length() > 1;
            if (isNew)
            {
                if (history != null && history.size() > 0)
                {
                    StorageManager.getInstance().saveHistory(history);
                }
            }
            isParseCountriesFinished = true;
        }

        /// <summary>
        /// Uses the first result of the last search when its poi mode is -1 and it has results.
        /// Otherwise it copies the last history item.
        /// </summary>
        public GeoItem getLastGeoItem()
        {
            if (lastSearchData != null && lastSearchData.getPoiMode() == -1 && lastSearchData.getResultList() != null && lastSearchData.getResultList().Length != 0)
            {
                return new GeoItem((GeoItem)lastSearchData.GetResultItem(0));
            }
            return new GeoItem(history.getLast());
        }

        /// <summary>
        /// For each item, a successful value is stored under the lock and then passed to logic. An
        /// invalid-resource error is mapped per id so the loading sequence still moves on. Any
        /// other error is skipped.
        /// </summary>
        public void handleResourceResponseData(ParsedResponse pr)
        {
            ResourceItem[] data = (ResourceItem[])pr.getData();
            for (int i = 0; i < data.Length; i++)
            {
                int resourceId = data[i].getResourceId();
                // Only the general resources error with the invalid-resource minor code is
                // handled. Every other error drops the item without any action.
                if (data[i].getMajorError() != Consts.NON_EXISTING)
                {
                    if (data[i].getMajorError() == LLPError.MAJOR_ERROR_RESOURCES_GENERAL && data[i].getMinorError() != Consts.NON_EXISTING)
                    {
                        if (data[i].getMinorError() == LLPError.MINOR_ERROR_INVALID_RESOURCE)
                        {
                            switch (resourceId)
                            {
                                case LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES_VERSION:
                                    languageInitilazed = true;
                                    break;

                                case LLPManager.LLP_RESOURCE_ID_SUPPORTED_SOUNDS_VERSION:
                                    soundInitilazed = true;
                                    break;

                                case LLPManager.LLP_RESOURCE_ID_DICTIONARY_VERSION:
                                    m_hashResourceIdVal[resourceId] = "0";
                                    break;

                                default:
                                    {
                                        // A first run cannot continue without the dictionary,
                                        // languages, sounds, brand data or countries, so the form
                                        // shows a communication problem.
                                        if (isFirstApplicationLoad() && (resourceId == LLPManager.LLP_RESOURCE_ID_DICTIONARY || resourceId == LLPManager.LLP_RESOURCE_ID_SUPPORTED_LANGUAGES || resourceId == LLPManager.LLP_RESOURCE_SUPPORTED_SOUNDS || resourceId == LLPManager.LLP_RESOURCE_BRAND_DATA || resourceId == LLPManager.LLP_RESOURCE_COUNTRY_CODE))
                                        {
                                            m_Form1.communicationProblem(true, (byte)0);
                                            break;
                                        }
                                        if (resourceId == LLPManager.LLP_RESOURCE_COUNTRY_CODE)
                                        {//Case when user is in UPDATE_DATA screen when there is no internet
                                            ParsedResponse pr_downloadMoreRows = new ParsedResponse(LLPManager.Response.HIDE_UPDATE_DATA_MESSAGE);
                                            pr_downloadMoreRows.SetParsedResponse(new ResourceItem[] { new ResourceItem(null, 0) }, null);
                                            commNotify(new ParsedResponse[] { pr_downloadMoreRows }, Consts.NON_EXISTING);
                                        }
                                        else if (resourceId == LLPManager.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS)
                                        {
                                            initResourcesContinue();
                                        }
                                        else
                                        {
                                            // Other ids get the marker "No resource" and go
                                            // through logic, so each case sees a definite value
                                            // and can fall back.
                                            m_hashResourceIdVal[resourceId] = "No resource";
                                            logic(Version.REQUEST_PARSE, resourceId);
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                    continue;
                }
                else
                {
                    // The store uses the lock; logic runs outside it.
                    lock (m_sync)
                    {

                        if (m_hashResourceIdVal.ContainsKey(resourceId))
                        {
                            m_hashResourceIdVal[resourceId] = data[i].getResource();
                        }
                        else
                        {
                            m_hashResourceIdVal.Add(resourceId, data[i].getResource());
                        }
                    }
                    logic(Version.REQUEST_PARSE, resourceId);
                }
            }
        }

        /// <summary>
        /// An error clears the current route data and publishes the error. An empty reply is
        /// ignored. Otherwise the first item becomes routeDirectInstructions: formatted text is
        /// published for formatted replies, and any non-formatted directions replace it. Exceptions
        /// are swallowed.
        /// </summary>
        private void handleRouteResponse(ParsedResponse response)
        {
            try
            {
                LLPError error = response.getError();
                if (error != null)
                {
                    if (routeDirectInstructions != null)
                    {
                        resetRouteData(false);
                    }
                    lastRouteSearchData.setData(response.getData(), response.getError(), response.getTotal(), response.getId());
                    return;
                }
                if (response.getData() == null || response.getData().Length <= 0)
                {
                    return;
                }
                // This is set before the format checks, so even a reply without directions
                // replaces the previous instructions.
                routeDirectInstructions = (DirectionsItem)response.getData()[0];
                if (response.getType() == Version.LLP_RESPONSE_GET_FORMATED_ROUTE)
                {
                    lastRouteSearchData.setData(((DirectionsItem)response.getData()[0]).getFormattedDirections(), response.getError(), response.getTotal(), response.getId());
                }
                if (routeDirectInstructions.getNonformattedDirections() != null && routeDirectInstructions.getNonformattedDirections().Length > 0)
                {
                    m_map.setNextDrivingDirectionJunction(null);
                    lastRouteSearchData.setData(routeDirectInstructions.getNonformattedDirections(), response.getError(), response.getTotal(), response.getId());

                    // After a recalculation (isNewRoute false) navigation restarts by itself. In
                    // demo mode the demo drive restarts first on the new route.
                    if (!isNewRoute)
                    {
                        if (IsDemo)
                        {
                            startDemoRoute();
                        }
                        startTbt();
                    }
                }
            }
            catch (Exception)
            {

            }
        }



        /// <summary>
        /// Reads the login item and stores the re-register time. The branch taken decides which
        /// resources are requested next and whether the brand changes.
        /// </summary>
        private void handleLoginResponseData(ParsedResponse response)
        {
            LoginItem loginItem = (LoginItem)response.getData()[0];
            timeToReregister = loginItem.TimeToReregister;
            int tempFunctionality = loginItem.Functionality;
            // An authenticated status with functionality FIRST_INDEX marks an unsupported area:
            // not authenticated, and premium data requested once.
            if (tempFunctionality == (int)Consts.FIRST_INDEX && loginItem.AutStatus == Consts.EXISTING)
            {
                functionality = Version.NOT_SUPPORTED_AREA;
                isAuthenticated = 0;

                if (!wasPremiumRequested)
                {
                    wasPremiumRequested = true;
                    // The premium key here uses a fixed region name plus the reply's brand id
                    // instead of the default state key.
                    m_hashResourceIdKey[LLPManager.LLP_RESOURCE_PREMIUM] = "PREMIUM_SERVICES_Israel_" + loginItem.BrandId;

                    addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_PREMIUM });
                }
                return;
            }
            switch (loginItem.AutStatus)
            {
                // Status FIRST_INDEX with a new functionality below NON_EXISTING requests the
                // provisioning resource keyed by that functionality, e.g. PROVISION_DATA_2.
                case Consts.FIRST_INDEX: // not registered at all or needs to register further
                    if (tempFunctionality < Consts.NON_EXISTING && tempFunctionality != functionality)
                    {
                        functionality = tempFunctionality;
                        isAuthenticated = 0;
                        m_hashResourceIdKey[LLPManager.LLP_RESOURCE_PROVISIONING_AND_PROMOTION] = "PROVISION_DATA_" + functionality;
                        addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_PROVISIONING_AND_PROMOTION });
                    }
                    break;
                case Consts.EXISTING: // authenticated
                    // Sends the ads request once on later runs, but only if the ads service is not
                    // reported missing.
                    if (!isFirstApplicationRun && !wasAdvertisementRequest)
                    {
                        if (isFunctionalitySupported(Version.PROVIDER_TYPE_ADVERTISE) != Consts.NON_EXISTING)
                        {
                            addNewSponsorshipAdvertisementRequest(";Mode=Ads", 9, CommRequest.COMM_REQUEST_CODE_ADVERTISEMENT);
                            wasAdvertisementRequest = true;
                        }
                    }
                    // On a brand change, later runs ask the user to confirm reloading brand data,
                    // and first runs fetch the default regional settings. Both request the version
                    // again.
                    if (userSettings.BrandId != loginItem.BrandId)
                    {
                        addBrandToResource(loginItem.BrandId);
                        if (!isFirstApplicationRun)
                        {
                            userSettings.BrandId = loginItem.BrandId;
                            mapResourceBrandIndexToKey();
                            ParsedResponse pr = new ParsedResponse(LLPManager.Response.CONFIRM_UPDATE_BRAND_VERSION_DATA_AND_COUNTRIES);
                            pr.SetParsedResponse(new ResourceItem[] { new ResourceItem(null, 0) }, null);
                            commNotify(new ParsedResponse[] { pr }, Consts.NON_EXISTING);
                        }
                        else
                        {
                            addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS });
                        }
                        addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_ID_GET_VERSION });
                        // A BrandVersion of -1 makes the next brand-version reply count as changed
                        // without showing the confirmation prompt.
                        userSettings.BrandVersion = "-1";
                        userSettings.BrandId = loginItem.BrandId;
                        StorageManager.getInstance().saveUserSettings(userSettings);
                    }
                    functionality = tempFunctionality;
                    isAuthenticated = 1;
                    break;
                default:
                    break;
            }
            // isAuthenticated always ends as the reply's status here, so a value set inside the
            // switch survives only when it matches that status.
            isAuthenticated = loginItem.AutStatus;
        }
        /// <summary>
        /// Starts with the null resource mapped to an empty string; every other value arrives with
        /// replies or from setDefaultCoord.
        /// </summary>
        private void initResourceIndexToVal()
        {
            m_hashResourceIdVal = new Hashtable();
            m_hashResourceIdVal.Add(LLPManager.LLP_RESOURCE_NULL, "");
        }

        /// <summary>
        /// Fills crd from four tokens starting at si: east, north, zone, hemisphere. A token that
        /// is missing or not a number falls back to 0, 0, zone 0, or north. Example:
        /// ["100","200","36","1"] with si 0 gives east 100, north 200, zone 36, southern half.
        /// </summary>
        public void getCoord(string[] parameters, Coord crd, int si)
        {
            try
            {
                crd.East = int.Parse(parameters[si]);
            }
            catch (Exception)
            {
                crd.East = 0;
            }
            try
            {
                crd.North = int.Parse(parameters[si + 1]);
            }
            catch (Exception)
            {
                crd.North = 0;
            }
            try
            {
                crd.setZone(byte.Parse(parameters[si + 2]));
            }
            catch (Exception)
            {
                crd.setZone((byte)0);
            }
            try
            {
                // Only 0 means the northern half.
                crd.setNorthHalf(Int32.Parse(parameters[si + 3]) == 0);
            }
            catch (Exception)
            {
                crd.setNorthHalf(true);
            }
        }

        /// <summary>
        /// Panning with the keys is ignored while map rotation is on.
        /// </summary>
        public void changeMapCenterByControllers(int gameAction, int speed)
        {
            if (!m_map.getRotateEnable())
            {
                m_map.changeCenterCoordinate(gameAction, speed);
            }
        }

        /// <summary>
        /// Marshals itself to the current screen's UI thread when called from another thread. It
        /// then builds a new Map at the stored default coordinate, replacing m_map.
        /// </summary>
        public void createNewMapByDefaultCoordinate()
        {
            LNScreen screen = MainFSM.getInstance().CurrentScreenManager.screen;
            // The call returns right after the invoke, so the map is built only on the UI thread.
            if (screen.InvokeRequired)
            {
                LNScreen.WithoutParameterCallback f = new LNScreen.WithoutParameterCallback(createNewMapByDefaultCoordinate);
                screen.Invoke(f);
                return;
            }

            println("createNewMapByDefaultCoordinate");
            Coord c = StorageManager.getInstance().loadDefaultCoord();
            m_map = new Map(this, c);
        }

        public void FreeMapEvent()
        {
            if (m_map != null)
            {
                m_map.FreeMapEvent();
            }
        }

        /// <summary>
        /// Without a map it falls back to the default coordinate kept in the resource table. It
        /// returns null when neither exists.
        /// </summary>
        public Coord getMapCenter()
        {
            if (m_map != null)
            {
                return m_map.getMapCenter();
            }
            else
            {
                object obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_DEFAULT_COORDS];
                if (obj != null)
                {
                    return (Coord)obj;
                }
            }
            return null;
        }

        public void setMapCenter(Coord newMapCenter)
        {
            m_map.jumpTo(newMapCenter);
        }

        /// <summary>
        /// Centres on a result of the last search. A missing item at that index does nothing.
        /// </summary>
        public void setMapCenter(int indexPOI)
        {
            if (lastSearchData.GetResultItem(indexPOI) == null)
            {
                return;
            }
            m_map.setMapCenter(((GeoItem)lastSearchData.GetResultItem(indexPOI)).coord);
        }

        public void GoToMapCenter()
        {
            m_map.refreshMap();
        }

        public Map getMap()
        {
            return m_map;
        }

        public GeoItem[] getGeoItems(GeoItem geoItem, int[] returnFields)
        {
            return history.getGeoItems(geoItem, returnFields);
        }

        /// <summary>
        /// Wraps each matching history item with its text formatted from returnFormatFields.
        /// Returns null when history returns null.
        /// </summary>
        public AmazeDataObject getGeoItemsAsDataObject(GeoItem geoItem, int[] returnFilterFields, int[] returnFormatFields)
        {
            GeoItem[] items = getGeoItems(geoItem, returnFilterFields);
            if (items == null)
            {
                return null;
            }
            AmazeDataObject ado = new AmazeDataObject(items.Length);
            for (int i = 0, s = items.Length; i < s; i++)
            {
                ado.add(new AmazeDataObject(items[i].formattedString(returnFormatFields), items[i]));
            }
            return ado;
        }

        public AmazeDataObject getStatesList()
        {
            return getHistory().getStatesList();
        }

        /// <summary>
        /// Filters and formats by country, state and main city, then removes duplicate entries so
        /// each city appears once.
        /// </summary>
        public AmazeDataObject getCityList(GeoItem geoItem)
        {
            int[] fields = { GeoItem.COUNTRY, GeoItem.STATE, GeoItem.MAIN_CITY };
            AmazeDataObject ado = getGeoItemsAsDataObject(geoItem, fields, fields);
            if (ado != null)
            {
                ado.removeDuplicates();
            }
            return ado;
        }

        /// <summary>
        /// Builds a filter item from the three strings and lists its streets by number, prefix
        /// direction and name, without duplicates.
        /// </summary>
        public AmazeDataObject getStreetList(string state, string country, string city)
        {
            GeoItem geoItem = new GeoItem();
            geoItem.setCountry(country);
            geoItem.setStateKey(state);
            geoItem.setMainCity(city);
            int[] fields = { GeoItem.STREET_NUM, GeoItem.STREET_PRE_DIR, GeoItem.STREET };
            AmazeDataObject ado = getGeoItemsAsDataObject(geoItem, fields, fields);
            if (ado != null)
            {
                ado.removeDuplicates();
            }
            return ado;
        }

        public AmazeDataObject getStreetList(GeoItem geoItem)
        {
            int[] fields = { GeoItem.STREET_NUM, GeoItem.STREET_PRE_DIR, GeoItem.STREET };
            AmazeDataObject ado = getGeoItemsAsDataObject(geoItem, fields, fields);
            if (ado != null)
            {
                ado.removeDuplicates();
            }
            return ado;
        }

        protected void addMapRequest(object[] pages)
        {
        }

        public int addMapPagesRequests(MapPage[] pages, int maxNoOfPageInRequest)
        {
            return llpManager.addMapPagesRequests(pages, maxNoOfPageInRequest);
        }

        public void removeRequestsFromQueue(string llpLabel)
        {
            comm.removeRequestsFromQueue(llpLabel);
        }

        public void removeRequestsFromQueue(String llpLabel, MapPage[] mapList)
        {
            comm.removeRequestsFromQueue(llpLabel, mapList);
        }

        /// <summary>
        /// Dispatches each parsed response by type and then always forwards it to the main form, so
        /// screens see every reply after the engine state is updated. code is the request code;
        /// only provisioning uses it.
        /// </summary>
        public void commNotify(ParsedResponse[] response, int code) //code = -1
        {
            MapScreenManager mapScreen = null;
            if (response == null)
            {
                return;
            }
            for (int i = 0; i < response.Length; i++)
            {
                if (response[i] != null)
                {
                    switch (response[i].getType())
                    {
                        case Version.LLP_RESPONSE_ERROR:
                            LLPError err = response[i].getError();
                            if (err != null)
                            {
                                if (err.getMajor() == LLPError.MAJOR_ERROR_AUTHENTICATION &&
                                err.getMinor() == LLPError.MINOR_ERROR_AUTHENTICATION_BAD_SESSION)
                                {
                                    isAuthenticated = 0;
                                }
                            }
                            // On a first run any error response wipes the stored files, because
                            // the first load cannot be completed.
                            if (isFirstApplicationLoad())
                            {
                                cleanRmsOnFirstAppLoadCommProblem();
                                m_Form1.communicationProblem(true, (byte)0);
                            }
                            else
                            {
                                m_Form1.communicationProblem(false, (byte)0);
                            }
                            break;

                        case Version.LLP_RESPONSE_REPORT:
                            handleReport(response[i]);
                            break;

                        case Version.LLP_RESPONSE_SPONSORSHIP:
                            isSponsorshipResponseArrived = true;
                            handleSponsorship(response[i]);

                            break;
                        case Version.LLP_RESPONSE_ADVERTISEMENT_POI:
                            advertisementManager.setAdvertisementResponseParsed();
                            MainFSM.getInstance().updateAdsMainMenuButton();
                            break;
                        case Version.LLP_RESPONSE_POI:
                            lastSearchData.setData((GeoItem[])response[i].getData(), response[i].getError(), response[i].getTotal());
                            break;
                        case Version.LLP_RESPONSE_SYNOP_INFORMATION_UNIT:
                            setSynopRecordUnit();
                            synopRecord.setReady(true);
                            break;

                        case Version.LLP_RESPONSE_SYNOP_INFORMATION:
                            lastSearchData.setMoreInformationResult(response[i].getData(), response[i].getError());
                            break;

                        case Version.LLP_RESPONSE_ADDRESS:
                            lastSearchData.setData((GeoItem[])response[i].getData(), response[i].getError(), response[i].getTotal());
                            break;
                        case Version.LLP_RESPONSE_MAP:
                            // When the map reports failure, i jumps to the last index, so the rest
                            // of the batch is skipped, though this reply still reaches the main
                            // form.
                            if (!m_map.handleMapResponseData(response[i]))
                            {
                                i = response.Length - 1;
                            }
                            break;

                        case Version.LLP_RESPONSE_ROUTE:
                        case Version.LLP_RESPONSE_GET_FORMATED_ROUTE:
                            handleRouteResponse(response[i]);
                            break;

                        case Version.LLP_RESPONSE_RESOURCE:
                            handleResourceResponseData(response[i]);
                            break;

                        case Version.LLP_RESPONSE_LOGIN:
                            handleLoginResponseData(response[i]);

                            break;

                        case Version.LLP_RESPONSE_AUTHENTICATION:
                            {
                                MainFSM.SCREENS smId = MainFSM.getInstance().CurrentScreenId;
                                if (functionality != Consts.NON_EXISTING && smId != MainFSM.SCREENS.SCREEN_LOGIN)
                                {
                                    handleAuthenticationResponse(userSettings.UserName, userSettings.Password, response[i].getType());
                                }
                            }
                            break;
                        case Version.LLP_RESPONSE_PROVISIONING:

                            handleProvision(response[i], code);
                            break;
                        // Alert state and time carry over from old alerted traps to equal new
                        // ones, so a renewed list does not repeat warnings already given.
                        case Version.LLP_RESPONSE_SPEED_TRAP_READ:
                            SpeedTrapItem[] newSpItems = (SpeedTrapItem[])response[i].getData();
                            if (speedTrapItems != null)
                            {
                                int numberOfOldItems = speedTrapItems.Length;
                                int numberOfNewItems = (newSpItems != null ? newSpItems.Length : 0);
                                for (int j = 0; j < numberOfOldItems; j++)
                                {

                                    SpeedTrapItem old_one = speedTrapItems[j];
                                    if (old_one != null && old_one.TimeOfAlert != Consts.NON_EXISTING)
                                    {
                                        for (int k = 0; k < numberOfNewItems; k++)
                                        {
                                            SpeedTrapItem new_one = (SpeedTrapItem)newSpItems[k];
                                            if (old_one.Equals(new_one))
                                            {
                                                new_one.TimeOfAlert = old_one.TimeOfAlert;
                                                new_one.AlertStatus = old_one.AlertStatus;
                                            }
                                        }
                                    }
                                }
                            }
                            // The new list replaces the old one even when it is null, and renewal
                            // is then allowed again.
                            speedTrapItems = (SpeedTrapItem[])newSpItems;
                            isInSpeedTrapsRenewing = false;
                            addMapSpeedTrapItems(speedTrapItems);
                            try
                            {
                                // The cast throws when the current screen is not the map, and the
                                // empty catch absorbs that.
                                mapScreen = (MapScreenManager)MainFSM.getInstance().getCurrentScreenManager();
                                if (mapScreen != null)
                                {
                                    mapScreen.addSpeedTrapPins();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        case Version.LLP_RESPONSE_SPEED_TRAP_READ_ON_MAP_RENEW:
                            addMapSpeedTrapItems((SpeedTrapItem[])response[i].getData());
                            try
                            {
                                mapScreen = (MapScreenManager)MainFSM.getInstance().getCurrentScreenManager();
                                if (mapScreen != null)
                                {
                                    mapScreen.addSpeedTrapPins();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            break;
                    }
                    // Screens get the reply after the engine has handled it.
                    m_Form1.CommNotify(response[i]);

                }
            }
        }

        public LocationRecord getGpsLocationRecord()
        {
            if (m_Form1.LocationProvider != null)
            { return m_Form1.LocationProvider.getLocationRecord(); }
            return null;
        }

        /// <summary>
        /// Null when there is no provider or no location record yet.
        /// </summary>
        public Coord getGpsCoord()
        {
            if (m_Form1.LocationProvider != null && m_Form1.LocationProvider.getLocationRecord() != null)
            {
                return m_Form1.LocationProvider.getLocationRecord().coord;
            }
            return null;
        }

        /// <summary>
        /// Asks the provider whether the fix has moved enough to matter at the first map page's
        /// metres-per-pixel resolution.
        /// </summary>
        public bool isSignificantCoordChange()
        {
            if (m_Form1.LocationProvider != null)
            {
                return m_Form1.LocationProvider.needToUpdateCoord(
            (int)m_map.mapPagesList[(int)0].m_fMeterPerPixel);
            }
            return false;
        }

        /// <summary>
        /// Returns 0 without a location provider.
        /// </summary>
        public int getGpsSpeed()
        {
            if (m_Form1.LocationProvider != null)
            {
                return m_Form1.LocationProvider.getLocationRecord().speed;
            }
            return 0;
        }

        public double getGpsAzimuth()
        {
            if (m_Form1.LocationProvider != null)
            {
                return m_Form1.LocationProvider.getLocationRecord().azimuth;
            }
            return 0;
        }

        public LNLocationProvider.GpsStatuses getGpsStatus()
        {
            if (m_Form1.LocationProvider != null)
            {
                return m_Form1.LocationProvider.getStatus();
            }
            return LNLocationProvider.GpsStatuses.GPS_UNDEFINED;
        }

        /// <summary>
        /// Maps the provider status to dictionary text; no-protocol and undefined share one label,
        /// and any status not listed falls back to the undefined label.
        /// </summary>
        public string getGpsStatusStr()
        {
            if (m_Form1.LocationProvider != null)
            {
                switch (m_Form1.LocationProvider.getStatus())
                {
                    case LNLocationProvider.GpsStatuses.GPS_DEMO_OK:
                        return AmazeDictionary.get("GPSStatsStatusDemo");

                    case LNLocationProvider.GpsStatuses.GPS_UNDEFINED:
                    case LNLocationProvider.GpsStatuses.GPS_NO_PROTOCOL:
                        return AmazeDictionary.get("GPSStatsStatusUndefined");

                    case LNLocationProvider.GpsStatuses.GPS_NO_SATTELITES:
                        return AmazeDictionary.get("GPSStatsStatusNoSats");

                    case LNLocationProvider.GpsStatuses.GPS_OK:
                        return AmazeDictionary.get("GPSStatsStatusOK");

                    case LNLocationProvider.GpsStatuses.GPS_OFFLINE:
                        return AmazeDictionary.get("GPSStatsStatusOffline");
                }
            }
            return AmazeDictionary.get("GPSStatsStatusUndefined");
        }

        public void println(string str)
        {
        }


        public void println(string str, int debug_level)
        {
        }

        /// <summary>
        /// Navigator callback. The values are kept in volatile fields for the screens and for the
        /// traffic refresh check.
        /// </summary>
        public override void remainingTimeAndDistanceChanged(int remainingDistanceToNextTurn, int reminaingTimeToDestination, int reminingDistanceToDestination)
        {
            this.remainingDistanceToNextTurn = remainingDistanceToNextTurn;
            this.reminaingTimeToDestination = reminaingTimeToDestination;
            this.reminingDistanceToDestination = reminingDistanceToDestination;

        }

        public int getNavigationRemainingTimeToDestination()
        {
            return reminaingTimeToDestination;
        }

        /// <summary>
        /// Also moves the map's next-junction marker to the next direction's coordinate when there
        /// is one.
        /// </summary>
        public override void drivingDirectionChanged(DrivingDirection currentDrivingDirection, DrivingDirection nextDrivingDirection)
        {
            this.currentDrivingDirection = currentDrivingDirection;
            this.nextDrivingDirection = nextDrivingDirection;
            if (nextDrivingDirection != null)
                m_map.setNextDrivingDirectionJunction(nextDrivingDirection.getCoord());
        }
        /// <summary>
        /// Recalculates the route on demand with the same sound the timer uses, but only during
        /// real-time-traffic navigation.
        /// </summary>
        public void recalcNewRttiRoute()
        {
            if (isTbtRunning() && userSettings.RouteType == Consts.ROUTE_TYPE_REAL_TIME_TRAFFIC)
            {
                AudioManager.getInstance(this).add(135);
                this.calculatingNewRoute();
            }

        }

        /// <summary>
        /// Re-routes from the jitter coordinate when one is set, else from the last known position,
        /// to the same destination. resetRouteVariables(false) clears isNewRoute, so
        /// handleRouteResponse restarts navigation when the new route arrives.
        /// </summary>
        public override void calculatingNewRoute()
        {
            bRecalculateRoute = true;
            routeDirectInstructions = null;

            Coord crd;

            // The jitter coordinate is used once and then cleared.
            if (navigator.getJitterCooord() != null)
            {
                crd = new Coord(navigator.getJitterCooord());
                navigator.resetJitterCooord();
            }
            else
            {
                crd = getLastCoordForCalc();
            }
            GeoItem geo = new GeoItem();
            geo.setCoordinate(crd);
            // Passing false keeps the route counted as running during recalculation.
            resetRouteVariables(false);
            addNewRouteRequest(geo, destGeoItem, true, ProviderData.StatusType.STATUS_NEW);
            sourceGeoItem.setCoordinate(crd);
            navigator.resetRouteSpecificParams();
            m_Form1.calculatingNewRoute();
        }

        /// <summary>
        /// Clears navigation progress and the junction marker, and stamps rttiZeroTime, which
        /// restarts the traffic refresh period.
        /// </summary>
        private void resetRouteVariables(bool isNewRoute)
        {
            this.remainingDistanceToNextTurn = Consts.NON_EXISTING;
            this.reminaingTimeToDestination = Consts.NON_EXISTING;
            this.reminingDistanceToDestination = Consts.NON_EXISTING;
            this.currentDrivingDirection = null;
            this.nextDrivingDirection = null;
            if (m_map != null)
                m_map.nextDrivingDirectionJunction = null;

            this.isNewRoute = isNewRoute;
            rttiZeroTime = System.Environment.TickCount;
            if (this.isNewRoute)
            {
                // For a new route with automatic night mode enabled in settings, the automatic
                // night mode flag is switched off.
                if (this.userSettings.IsAutomaticNightMode)
                {
                    if (AutomaticNightMode)
                        AutomaticNightMode = false;
                }
            }
        }

        /// <summary>
        /// Navigator callback on arrival. It resets state as for a new route, stops following GPS,
        /// tells the screen, pauses and stops the navigator and stops any demo drive. Failures
        /// while stopping are ignored.
        /// </summary>
        public override void routeEnded()
        {
            resetRouteVariables(true);
            m_map.setCenterByGps(false);
            MainFSM.getInstance().getCurrentScreenManager().handleRouteHasEnded();
            if (navigator != null)
            {
                navigator.setPaused();
                m_Form1.routeEnded();
            }
            try
            {
                if (m_Form1.LocationProvider != null)
                {
                    m_Form1.LocationProvider.stopDemo();
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (navigator != null)
                {
                    navigator.stop();
                }
            }
            catch (Exception)
            {
            }
        }

        public int getNavigationRemainingDistanceToDestination()
        {
            return reminingDistanceToDestination;
        }

        public int getNavigationRemainingDistanceToNextTurn()
        {
            return this.remainingDistanceToNextTurn;
        }

        public DrivingDirection getCurrentDrivingDirection()
        {
            return currentDrivingDirection;
        }

        public DrivingDirection getNextDrivingDirection()
        {
            return nextDrivingDirection;
        }

        public bool isPaused()
        {
            return m_Form1.isPaused();
        }

        /// <summary>
        /// Creates the navigator on first use, restarts the traffic refresh period, turns on the
        /// backlight and follows GPS. For a new route the GPS-loss sound state is reset and checked
        /// at once.
        /// </summary>
        public void startTbt()
        {
            if (navigator == null)
            {
                navigator = new Navigator(this);
            }
            rttiZeroTime = System.Environment.TickCount;
            if (!backlight.isLightOn())
            {
                backlight.Activate();
            }
            // The navigator gets isNewRoute, so a recalculation continues the route instead of
            // starting over.
            navigator.start(isNewRoute);
            m_map.setCenterByGps(true);
            if (isNewRoute)
            {
                setTimeGPSChangeFromGreenToOtherColorInMillis(0);
                setGpsReceptionErrorPlayed(false);
                playCodeGpsReceptionError();
            }
            // After any start the next route counts as new again.
            isNewRoute = true;
        }

        /// <summary>
        /// Stopping sets rttiZeroTime to 0, which turns off the traffic refresh. The demo drive
        /// stops only if the provider is the demo type.
        /// </summary>
        public void stopTbt()
        {
            rttiZeroTime = 0;
            if (navigator != null)
            {
                navigator.stop();
            }
            resetRouteVariables(true);
            if (m_map != null)
            {
                m_map.setCenterByGps(false);
            }
            if (m_Form1.LocationProvider != null && m_Form1.LocationProvider.getLocationProviderType() == LocationProviderTypes.LOCATION_PROVIDER_DEMO)
            {
                m_Form1.LocationProvider.stopDemo();
            }
            if (backlight.isLightOn())
            {
                backlight.Release();
            }
        }

        /// <summary>
        /// Pausing stops GPS follow and releases the backlight; continueTbt reverses both.
        /// </summary>
        public void pauseTbt()
        {
            if (navigator != null)
            {
                navigator.pause();
            }
            m_map.setCenterByGps(false);
            if (backlight.isLightOn())
            {
                backlight.Release();
            }
        }

        /// <summary>
        /// Resumes the navigator, follows GPS again and turns the backlight back on.
        /// </summary>
        public void continueTbt()
        {
            if (navigator != null)
            {
                navigator.continueRunning();
            }
            m_map.setCenterByGps(true);
            if (!backlight.isLightOn())
            {
                backlight.Activate();
            }
        }

        /// <summary>
        /// True while the navigator has supplied a current driving direction.
        /// </summary>
        public bool isTbtOn()
        {
            return !(currentDrivingDirection == null);
        }

        /// <summary>
        /// No navigator counts as paused.
        /// </summary>
        public bool isTbtPaused()
        {
            return navigator == null || navigator.isPaused();
        }

        /// <summary>
        /// Also true during recalculation, when isNewRoute is false, even with no current
        /// direction. That keeps the device awake and speed traps checked.
        /// </summary>
        public bool isTbtRunning()
        {
            return (isTbtOn() && !isTbtPaused()) || !isNewRoute;
        }

        /// <summary>
        /// Empty when not navigating or when the next street has no name; "Arrival" text when the
        /// next direction is the arrival or there is none.
        /// </summary>
        public string getNavigationFullNextStreetName()
        {
            if (!isTbtRunning())
            {
                return "";
            }
            if (nextDrivingDirection != null)
            {
                if (nextDrivingDirection.getDirectionCode() != DrivingDirection.DirectionCode.DIRECTION_CODE_ARRIVAL)
                {
                    string street = nextDrivingDirection.getStreet();
                    if (string.IsNullOrEmpty(street))
                    {
                        return "";
                    }
                    return AmazeDictionary.get("To") + " " + street;
                }
                else
                {
                    return AmazeDictionary.get("Arrival");
                }
            }
            else
            {
                return AmazeDictionary.get("Arrival");
            }
        }

        /// <summary>
        /// Sets the demo speed to 0 only when it is above 0.
        /// </summary>
        public void stopDemoSpeed()
        {
            if (m_Form1.LocationProvider != null && getDemoRouteSpeed() > 0)
            {
                m_Form1.LocationProvider.setSpeed(0);
            }
        }

        public void increaseDemoRouteSpeed(int supplemnt)
        {
            if (m_Form1.LocationProvider != null)
            {
                m_Form1.LocationProvider.increaseDemoRouteSpeed(supplemnt);
            }
        }

        public void decreaseDemoRouteSpeed(int reduction)
        {
            if (m_Form1.LocationProvider != null)
            {
                m_Form1.LocationProvider.decreaseDemoRouteSpeed(reduction);
            }
        }

        public int getDemoRouteSpeed()
        {
            if (m_Form1.LocationProvider != null)
            {
                return m_Form1.LocationProvider.getDemoRouteSpeed();
            }
            return 0;
        }

        /**
         * @param east
         *            that will added to driver position
         * @param north
         *            that will added to driver position
         */
        public void jitterDriverPositionInNavigation(int east, int north)
        {
            // Shifts the current position by north and east and gives it to the navigator, only
            // while navigating. calculatingNewRoute later starts from this coordinate.
            if (navigator != null && isTbtRunning())
            {
                Coord crd = getLastCoordForCalc();
                crd.SetDeltaNorth(north);
                crd.SetDeltaEast(east);
                navigator.jitterDriverPositionInNavigation(crd);
            }
        }

        /// <summary>
        /// Starts a new route request, as opposed to paging existing results.
        /// </summary>
        public void addNewRouteRequest(GeoItem sourceGeoItem, GeoItem destGeoItem, bool isNavigation)
        {
            addNewRouteRequest(sourceGeoItem, destGeoItem, isNavigation, ProviderData.StatusType.STATUS_NEW);
        }

        /// <summary>
        /// Sends a route request from the source coordinate to the destination's navigation
        /// coordinate. STATUS_NEW takes a fresh session and provider data; other statuses page the
        /// existing data.
        /// </summary>
        public void addNewRouteRequest(GeoItem sourceGeoItem, GeoItem destGeoItem, bool isNavigation, ProviderData.StatusType whichScreen)
        {
            Coord sourceCoord = sourceGeoItem.getCoordinate();
            Coord distCoord = destGeoItem.getDestinationCoordinateForNavigation();

            // When an advertisement led to this route, its shown and routing-done report counters
            // both go up by one. The third token of the memorized item is parsed as an int.
            string[] advertisementReportData = reportManager.getMemorizedReportItem(ReportManagerItem.ADVERTISEMENT_ROUTING_CALC_DONE_TYPE);

            if (advertisementReportData != null)
            {
                reportManager.addUpdateReportItem(userSettings.AdvertiseProviderId, advertisementReportData[Consts.FIRST_INDEX], ReportManagerItem.ADVERTISEMENT_SHOWN_TYPE, 1, int.Parse(advertisementReportData[2]));
                reportManager.addUpdateReportItem(userSettings.AdvertiseProviderId, advertisementReportData[Consts.FIRST_INDEX], ReportManagerItem.ADVERTISEMENT_ROUTING_CALC_DONE_TYPE, 1, int.Parse(advertisementReportData[2]));
            }
            // Navigation mode or plain routing mode is chosen from isNavigation.
            int routingMode = (isNavigation == true ? LLPManager.ROUTE_MODE_NAVIGATION : LLPManager.ROUTE_MODE_ROUTING);

            int heading = Consts.NON_EXISTING;

            // The GPS heading is sent only when the sourceGeoItem field, not the parameter of the
            // same name, carries the GPSPos marker.
            if ("GPSPos".Equals(this.sourceGeoItem.getSystemObjectDescription()))
            {
                heading = (int)getGpsAzimuth();
            }
            int sourceZone = sourceCoord.getZone();

            // A new request starts fresh provider data, so results of the previous route are
            // dropped.
            if (whichScreen == ProviderData.StatusType.STATUS_NEW)
            {
                routeMiniSessionId = getNextMiniSession();
                lastRouteSearchData = new RouteProviderData(userSettings.RouteProviderId);
            }
            lastRouteSearchData.Status = whichScreen;

            // Plain routing asks for the current page range of formatted directions.
            if (isNavigation == false)
            {
                comm.addRequest(llpManager.buildLLPRouteRequests(m_map.mapPagesList, sourceCoord, distCoord, lastRouteSearchData.getFrom(), lastRouteSearchData.getTo(), LLPManager.DRIVING_DIRECTIONS_FORMATED, routeMiniSessionId, routingMode, heading, sourceZone, LLPManager.DRIVING_DIRECTIONS_NO_HEIGHT_COORDINATION, 0));
            }
            else
            {
                // Navigation asks for the fixed index range plus up to
                // Version.getNumberOfMaxCoordinates coordinates.
                comm.addRequest(llpManager.buildLLPRouteRequests(m_map.mapPagesList, sourceCoord, distCoord, LLPManager.ROUTE_INDEX_FROM_VALUE, LLPManager.ROUTE_INDEX_TO_VALUE, LLPManager.DRIVING_DIRECTIONS_FORMATED, routeMiniSessionId, routingMode, heading, sourceZone, LLPManager.DRIVING_DIRECTIONS_NO_HEIGHT_COORDINATION, Version.getNumberOfMaxCoordinates()));
            }
        }

        public LNLocationProviderEngine getLocationProviderEngine()
        {
            return m_Form1.LocationProvider;
        }

        /// <summary>
        /// Polled during startup to pick the next screen; NOTHING means stay. The checks run in
        /// this order: done and in main menu; provisioning data with buttons or a message opens the
        /// provision screen once; a compatible version with no login and no functionality opens
        /// login; otherwise the first-run or later-run check decides.
        /// </summary>
        public MainFSM.SCREENS checkLoadingSequenceDone()
        {
            if (getIsLoadingSequenceFinishedAndInMainMenu())
            {
                return MainFSM.SCREENS.NOTHING;
            }
            // The resource tag is removed after this, so the provision screen opens once. Clearing
            // brandInitiliazed makes the brand resources load again later.
            if (isProvisionDataInHash(LLPManager.LLP_RESOURCE_PROVISIONING_AND_PROMOTION))
            {
                if (isSubscribeUnsubscribeButtonsConditionsExist() || isMessageInPremiumOrProvision())
                {
                    provisionAndPremiumHash.Remove("PROV_PREM_RESOURCE_ID");
                    brandInitiliazed = false;
                    return MainFSM.SCREENS.SCREEN_PROVISION_DATA;
                }
            }
            // Login opens only after the version is confirmed compatible and no login has given
            // any functionality.
            if (VersionCompatable == 1 &&
                isAuthenticated == 0 &&
                functionality == Consts.NON_EXISTING)
            {
                brandInitiliazed = false;
                return MainFSM.SCREENS.SCREEN_LOGIN;
            }
            // isFirstApplicationRun picks which of the two checks decides the screen.
            if (!isFirstApplicationRun)
            {
                return notFirstTimeApplicationCheck();
            }
            return firstTimeApplicationCheck();
        }

        /// <summary>
        /// Sends the sponsorship request once after login when it is supported and a default
        /// coordinate is stored, playing the stored sponsorship sound first. Then it either starts
        /// brand loading or checks whether startup can finish.
        /// </summary>
        private MainFSM.SCREENS notFirstTimeApplicationCheck()
        {
            // The sponsorship request needs isAuthenticated to be exactly 1 and a stored default
            // coordinate.
            if (this.IsSponsorshipSupported && StorageManager.getInstance().loadDefaultCoord() != null && isAuthenticated == 1 && !this.IsSponsorshipWasRequested)
            {
                this.IsSponsorshipWasRequested = true;
                string soundName = StorageManager.getInstance().getSponsorshipSoundName();
                if (soundName != null)
                {
                    AudioManager.getInstance(this).add(soundName);
                    isSponsorshipSoundWasPlayed = true;
                    reportManager.addUpdateSponsorshipReportAction(ReportManagerItem.SPONSORSHIP_SOUNDS);
                }
                addNewSponsorshipAdvertisementRequest(";Mode=Sponsorship", 8, CommRequest.COMM_REQUEST_CODE_SPONSOR_RESPONSE);
            }
            // Once logged in, brand resources are requested before anything else can finish.
            if (isAuthenticated == Consts.EXISTING && !brandInitiliazed)
            {
                initBrandResources();
            }
            else
            {
                // When language, sound and brand are ready, no sound download runs and the
                // dictionary is loaded, state is saved, the dictionary text is dropped and both
                // loading flags are set.
                if (languageInitilazed && soundInitilazed && brandInitiliazed && !isLoadSoundTar && AmazeDictionary.IsInitiaized)
                {
                    runClosingSequence(false);
                    m_hashResourceIdVal.Remove(LLPManager.LLP_RESOURCE_ID_DICTIONARY);
                    isInitialSequenceFinished = true;
                    isLoadingSequenceFinished = true;
                    return MainFSM.SCREENS.NOTHING;
                }
                // Until then the main menu opens once the dictionary is ready, unless it has
                // already been shown.
                if (!wasOnceSwitchedToMainMenu && AmazeDictionary.IsInitiaized)
                {
                    return getScreenIdToOpen();
                }
            }
            return MainFSM.SCREENS.NOTHING;
        }

        /// <summary>
        /// First-run steps in priority order: after initialisation, go to the main menu; wait for a
        /// compatible version; once languages, sounds and countries are ready but the dictionary is
        /// not, show terms of use or the first-time regional settings; when everything is ready,
        /// finish initialisation; when logged in without brand, fetch brand resources. Exceptions
        /// give NOTHING.
        /// </summary>
        private MainFSM.SCREENS firstTimeApplicationCheck()
        {
            try
            {
                // Later polls after initialisation only pick the screen.
                if (isInitialSequenceFinished)
                {
                    isLoadingSequenceFinished = true;
                    return getScreenIdToOpen();
                }
                else if (VersionCompatable != 1)
                {
                    return MainFSM.SCREENS.NOTHING;
                }
                else if (languageInitilazed && soundInitilazed && !AmazeDictionary.IsInitiaized && isCountryLoaded())
                {
                    // Terms of use show only once; after that the regional settings screen opens
                    // until it has been visited once.
                    if (!isTermsOfUseDisplayed)
                    {
                        // A value equal to the key itself, or an empty value, counts as no terms
                        // text.
                        if (!AmazeDictionary.get("TermsOfUseBody").Equals("TermsOfUseBody") && !StringUtils.isEmpty(AmazeDictionary.get("TermsOfUseBody")))
                        {
                            isTermsOfUseDisplayed = true;
                            return MainFSM.SCREENS.SCREEN_TERMS_OF_USE;
                        }
                        if (!wasOnceSwitchedToRegionalSettingsFirstLoad)
                        {
                            return MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME;
                        }
                    }
                }
                else if (isAuthenticated == Consts.EXISTING && languageInitilazed && soundInitilazed && brandInitiliazed && !isLoadSoundTar && AmazeDictionary.IsInitiaized)
                {
                    // Saves state without closing, drops the dictionary text and marks
                    // initialisation done for the next poll.
                    runClosingSequence(false);
                    m_hashResourceIdVal.Remove(LLPManager.LLP_RESOURCE_ID_DICTIONARY);
                    isInitialSequenceFinished = true;
                }
                else if (VersionCompatable == 1 && isAuthenticated == Consts.EXISTING && !brandInitiliazed)
                {
                    // Brand resources are fetched only after version and login are both settled.
                    initBrandResources();
                }
                else if (isAuthenticated == Consts.NOT_EXISTING)
                {
                    return MainFSM.SCREENS.NOTHING;
                }
            }
            catch (Exception)
            {
            }
            return MainFSM.SCREENS.NOTHING;
        }
        /// <summary>
        /// The main menu opens on a first run or when ads are reported missing. Otherwise it opens
        /// only if it has not been shown before.
        /// </summary>
        private MainFSM.SCREENS getScreenIdToOpen()
        {
            MainFSM.SCREENS screenIdToOpen;
            if ((isFunctionalitySupported(Version.PROVIDER_TYPE_ADVERTISE) == Consts.NON_EXISTING) || isFirstApplicationLoad())
            {
                screenIdToOpen = MainFSM.SCREENS.SCREEN_MAIN_MENU;
            }
            else
            {
                if (!wasOnceSwitchedToMainMenu)
                {
                    screenIdToOpen = MainFSM.SCREENS.SCREEN_MAIN_MENU;
                }
                else
                {
                    screenIdToOpen = MainFSM.SCREENS.NOTHING;
                }
            }
            return screenIdToOpen;
        }
        /// <summary>
        /// True only when loading has finished, no sound download is running and the main menu has
        /// been shown once.
        /// </summary>
        public bool getIsLoadingSequenceFinishedAndInMainMenu()
        {
            return isLoadingSequenceFinished && !isLoadSoundTar && wasOnceSwitchedToMainMenu;
        }

        public bool getStatusIsInitialSequenceFinished()
        {
            return isInitialSequenceFinished;
        }

        public void setStatusIsInitialSequenceFinished(bool status)
        {
            isInitialSequenceFinished = status;
        }

        /// <summary>
        /// With no report pending, it deletes temporary ad files, saves reports and sends all of
        /// them. If something was sent, closing waits for handleReport or the 15 000 ms timeout in
        /// timerTaskTick. If nothing was sent, or a report is already pending, it closes at once.
        /// </summary>
        public void startClosingSequence()
        {
            if (waitForFinalReportResponseOrTimeout == 0)
            {
                StorageManager.getInstance().deleteAdTempFolder();
                reportManager.saveToRms(false);
                Report[] arrayOfReport = reportManager.getArrayOfAllReportsOldAndCurrentThatSentToRms();
                bool isReportSentToServer = sendAdvertisementReport(arrayOfReport, true);
                if (isReportSentToServer)
                {//closing continues when the server responds or on timeout
                }
                else
                {
                    runClosingSequence(true);
                }
            }
            else
            {
                runClosingSequence(true);
            }
        }

        /// <summary>
        /// Closes the open message box on the form thread, marshalling there when called from
        /// another thread.
        /// </summary>
        private void closeDisplayedMessage()
        {
            if (m_Form1.InvokeRequired)
            {
                LNScreen.WithoutParameterCallback d = new LNScreen.WithoutParameterCallback(closeDisplayedMessage);
                m_Form1.Invoke(d);
                return;
            }

            if (MainFSM.getInstance().msgBoxCurrent != null)
            {
                MainFSM.getInstance().msgBoxCurrent.Close();
                MainFSM.getInstance().msgBoxCurrent = null;
            }
        }



        /// <summary>
        /// Saves the map centre, last GPS coordinate and regional settings when not logged out and
        /// no first-load problem happened; otherwise it wipes the stored files. With bCloseApp it
        /// then shuts every service down in order. All exceptions are swallowed, so a failed step
        /// skips the rest.
        /// </summary>
        public void runClosingSequence(bool bCloseApp)
        {
            if (bCloseApp)
            {
                isApplicationTerminated = true;
            }
            try
            {
                // Only 0 counts as logged out, so a run that never logged in (-1) still saves.
                bool isAuthenticatedNow = true;
                if (isAuthenticated == 0)
                {
                    isAuthenticatedNow = false;
                }
                if (!isOpeningSequenceFirstLoadCommProblem)
                {
                    if (isAuthenticatedNow)
                    {
                        if (m_map != null && m_map.getMapCenter() != null && !m_map.getMapCenter().IsEmpty())
                        {
                            StorageManager.getInstance().saveDefaultCoord(m_map.getMapCenter());
                        }

                        if (userSettings != null)
                        {
                            // getLastCoordForCalc can also fall back to the map centre, so the
                            // saved coordinate is not always a GPS fix.
                            userSettings.LastGpsCoord = getLastCoordForCalc();
                            if (userSettings.LastGpsCoord != null)
                            {
                                StorageManager.getInstance().saveUserSettings(userSettings);
                            }
                        }
                        if (regionalSettings != null)
                        {
                            StorageManager.getInstance().saveRegionalSettings(regionalSettings);
                        }
                    }

                }
                else
                {
                    cleanRmsOnFirstAppLoadCommProblem();
                }
                // The shutdown order is messages, backlight, history, timer tasks, loading thread,
                // navigation, audio, comm, and finally a short sleep of the main thread.
                if (bCloseApp)
                {
                    closeDisplayedMessage();
                    if (backlight.isLightOn())
                    {
                        backlight.Release();
                    }

                    // History is saved only when state was saved above.
                    if (isAuthenticatedNow && !isOpeningSequenceFirstLoadCommProblem)
                    {
                        if (history != null && history.size() > 0)
                        {
                            StorageManager.getInstance().saveHistory(history);
                        }
                    }

                    // Timer tasks are removed first, so timerTaskTick cannot start closing a
                    // second time.
                    LNTimer.getInstance().cleanTasks();
                    m_Form1.CloseLoadingThread();
                    stopTbt();
                    AudioManager.CloseInstance();

                    StopComm();

                    m_Form1.MainThreadSleep(5);

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs after comm has closed: stops the timer and frees the map's event.
        /// </summary>
        public void closingSequenceAfterCommClose()
        {
            try
            {
                LNTimer.getInstance().stop();
                if (m_Form1 != null)
                {
                    FreeMapEvent();
                }
            }
            catch (Exception)
            {
            }
        }

        /**
         * 
         * @param msgType -
         *            0 - Command. 1 - Image. 2 - Map.
         * @return
         */
        public string getRequestHeader(byte msgType)
        {
            // Only command messages (type 0) carry an LLP header; other types get an empty string.
            if (msgType == 0)
            {
                return llpManager.buildLLPHeader();

            }
            else
            {
                return "";
            }

        }

        public string getSessionId(byte msgType)
        {
            // Session id only for command messages.
            if (msgType == 0)
            {
                return llpManager.getSessionId();
            }
            else
            {
                return "";
            }
        }

        public string getLoadBalancerId(byte msgType)
        {
            // Load-balancer id only for command messages; other types get an empty string.
            if (msgType == 0)
            {
                return llpManager.LoadBalancerId;
            }
            else
            {
                return "";
            }
        }

        public void setLoadBalancerId(byte msgType, string loadBalancerId)
        {
            // The load-balancer id is stored only for command messages; other types are ignored.
            if (msgType == 0)
            {
                llpManager.LoadBalancerId = loadBalancerId;
            }
        }

        /// <summary>
        /// Requests the dictionary when the server's version differs from the stored one. The new
        /// version is stored first and isDictionaryUpdating is set. Every path returns
        /// Consts.NON_EXISTING.
        /// </summary>
        private int initDictionary()
        {
            if (m_hashResourceIdVal == null)
            {
                return Consts.NON_EXISTING;
            }
            string resourceDictionaryVersion = null;
            object obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_DICTIONARY_VERSION];
            if (obj == null)
            {
                return Consts.NON_EXISTING;
            }
            resourceDictionaryVersion = (string)obj;
            if (resourceDictionaryVersion == null)
            {
                return Consts.NON_EXISTING;
            }
            // An equal version sends nothing, so the dictionary already stored stays in use.
            if (!resourceDictionaryVersion.Equals(userSettings.DictionaryVersion))
            {
                userSettings.DictionaryVersion = resourceDictionaryVersion;
                isDictionaryUpdating = true;
                addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_ID_DICTIONARY });
            }
            
            return Consts.NON_EXISTING;
            
        }



        /// <summary>
        /// Only control messages are passed to llpManager; other types are ignored here.
        /// </summary>
        public void handleResponse(CommRequest comRequest)
        {
            if (comRequest.getType() == Version.MSG_CONTROL)
            {
                llpManager.handleResponse(comRequest);
            }
        }

        /// <summary>
        /// Handles the response from a Web request. 
        /// </summary>
        /// <param name="commRequest"></param>
        /// <param name="response"></param>
        /// <param name="contentLength"></param>
        public void handleResponse(CommRequest commRequest, Stream response, int contentLength)
        {
            // Routes binary bodies by message type. Sounds go to AudioManager as a stream. Video
            // is read into memory first. JPEGs go to the advertisement manager for ad requests and
            // to ImageManager otherwise. Weather images go to ImageManager. Other types are
            // dropped.
            byte cmdType = commRequest.getType();
            if (cmdType == Version.MSG_SOUND_TAR || cmdType == Version.MSG_SOUND_MID || cmdType == Version.MSG_SOUND_WAV)
            {
                AudioManager.getInstance(this).handleResponse(cmdType, response, contentLength, commRequest.getUrl());
            }
            else if (cmdType == Version.MSG_VIDEO_3GP || cmdType == Version.MSG_VIDEO_MP4)
            {
                // Reads exactly contentLength bytes; the reader is closed before the data is
                // handed over.
                BinaryReader reader = new BinaryReader(response);
                byte[] data = reader.ReadBytes(contentLength);
                reader.Close();
                AudioManager.getInstance(this).handleResponse(cmdType, data, commRequest.getUrl());
            }
            else if (cmdType == Version.MSG_MAP_JPG)
            {
                // A null stream on an ad request is reported as a failed online ad.
                if (commRequest.getCode() == CommRequest.COMM_REQUEST_CODE_ADVERTISEMENT)
                {
                    if (response == null)
                    {
                        getAdvertisementManager().notifyAddOnlineRequestFailed(commRequest.getUrl());
                        return;
                    }
                    // Once the advertisement has its image, it is announced to the screens as an
                    // online ad to display.
                    byte[] image = StreamToByteArray(response, contentLength);
                    Advertisement advertisement = advertisementManager.setImage(commRequest.getUrl(), image);
                    if (advertisement != null)
                    {
                        ParsedResponse pr = new ParsedResponse(LLPManager.Response.NOTIFY_ONLINE_ADD_DISPLAY);
                        pr.SetParsedResponse(new Advertisement[] { advertisement }, null);
                        commNotify(new ParsedResponse[] { pr }, -1);
                    }

                }
                else
                {
                    byte[] image = StreamToByteArray(response, contentLength);
                    ImageManager.getInstance().handleResponse(commRequest.getUrl(), image);
                }

            }
            else if (cmdType == Version.MSG_WEATHER)
            {
                byte[] image = StreamToByteArray(response, contentLength);
                ImageManager.getInstance().handleResponse(commRequest.getUrl(), image);
            }
        }

        /// <summary>
        /// With a known length it reads until that many bytes arrive or the stream ends, and a
        /// short stream leaves the tail as zeros. An unknown length goes to ReadFully, which grows
        /// its buffer as needed.
        /// </summary>
        private byte[] StreamToByteArray(Stream stream, int contentLength)
        {
            byte[] data;
            if (contentLength != Consts.NON_EXISTING)
            {
                data = new byte[contentLength];
                int offset = 0;
                int remaining = data.Length;
                while (remaining > 0)
                {
                    int read = stream.Read(data, offset, remaining);
                    if (read <= 0)
                    {
                        break;
                    }
                    remaining -= read;
                    offset += read;
                }

            }
            else
            {
                data = ReadFully(stream, contentLength);
            }
            return data;
        }

        /// <summary>
        /// Example with initialLength below 1: the buffer starts at 32767. For a 40000-byte stream
        /// the buffer fills, one more byte is read and the buffer doubles to 65534 with that byte
        /// at 32767. Reading continues to 40000, and the result is trimmed to 40000 bytes.
        /// </summary>
        private byte[] ReadFully(Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                initialLength = 32767;
            }
            byte[] b;
            byte[] buffer = new byte[initialLength];

            int read = 0;
            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;
                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    int nextByte = stream.ReadByte();
                    // End of stream? If so, we're done
                    if (nextByte == Consts.NON_EXISTING)
                    {
                        return buffer;
                    }
                    // Nope. Need to grow the buffer.
                    b = new byte[buffer.Length * 2];
                    Array.Copy(buffer, b, buffer.Length);
                    // Add the byte we read before we put the buffer into play
                    b[read] = (byte)nextByte;
                    buffer = b;
                    read++;
                }
            }
            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }
        /// <summary>
        /// Passes the request through to comm and returns comm's result.
        /// </summary>
        public int addRequest(CommRequest request)
        {
            return comm.addRequest(request);
        }

        /// <summary>
        /// Returns the Coord placed in the resource table by initCoordAndChangingBrandCounter or
        /// setDefaultCoord.
        /// </summary>
        public Coord getDefaultCoord()
        {
            return (Coord)m_hashResourceIdVal[LLPManager.LLP_RESOURCE_DEFAULT_COORDS];
        }

        public void setDefaultCoord(Coord coord)
        {
            m_hashResourceIdVal[LLPManager.LLP_RESOURCE_DEFAULT_COORDS] = coord;
        }

        public string getLLPResourceVersionCommandId()
        {
            return (string)m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_GET_VERSION];
        }

        public string getLLPResourceSystemMessage()
        {
            return (string)m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_GET_SYSTEM_MESSAGE];
        }

        /// <summary>
        /// Only tells whether the version reply key exists; its value may be "No resource".
        /// </summary>
        public bool checkIfContainsKeyLLPResourceVersionCommandIdInMhashResourceIdVal()
        {
            if (m_hashResourceIdVal.ContainsKey(LLPManager.LLP_RESOURCE_ID_GET_VERSION))
            {
                return true;
            }
            return false;
        }

        public bool checkIfContainsKeyLLPResourceCompatabilityCommandIdInMhashResourceIdVal()
        {
            if (m_hashResourceIdVal.ContainsKey(LLPManager.LLP_RESOURCE_ID_GET_SYSTEM_MESSAGE))
            {
                return true;
            }
            return false;
        }

        public bool IsDemo
        {
            get { return isDemo; }
            set { isDemo = value; }
        }

        public bool IsConfimNavWasShown
        {
            get { return isConfimNavWasShown; }
            set { isConfimNavWasShown = value; }
        }

        public bool IsLoadSound
        {
            get { return isLoadSound; }
            set { isLoadSound = value; }
        }

        /// <summary>
        /// Drives the demo along the current route's coordinates, so routeDirectInstructions must
        /// be set.
        /// </summary>
        public void startDemoRoute()
        {
            startDemoRoute(routeDirectInstructions.getRouteCoordinates(), Consts.DEMO_SPEED_FACTOR);
        }

        /// <summary>
        /// The demo feeds simulated fixes and the map follows them.
        /// </summary>
        public void startDemoRoute(Coord[] route, int speed)
        {
            m_Form1.LocationProvider.startDemo(route, speed);
            m_map.setCenterByGps(true);
        }

        /// <summary>
        /// Requires the form's location provider to exist.
        /// </summary>
        public bool isNavigationInDemoMode()
        {
            return m_Form1.LocationProvider.isDemoMode();
        }

        public void followGPS()
        {
            m_map.setCenterByGps(true);
        }

        public bool StartComm()
        {
            return comm.start(this);
        }

        public void StopComm()
        {
            comm.stop();
        }

        /// <summary>
        /// Queues a raw request of the given type for the URL; the reply comes back through
        /// handleResponse with a stream.
        /// </summary>
        public void addNewImageRequest(string url, byte comRequestType)
        {
            comm.addRequest(new CommRequest(" ", url, comRequestType));
        }

        public void addNewImageRequest(string url, int code)
        {
            CommRequest r = new CommRequest("", url, Version.MSG_MAP_JPG);
            r.setCode(code);
            comm.addRequest(r);
        }

        public void addNewAudioRequest(string url, byte commRequestType)
        {
            comm.addRequest(new CommRequest("", url, commRequestType));
        }

        /// <summary>
        /// Stores the default coordinate, using a fixed four-token fallback when it is missing or
        /// empty. It seeds the last GPS coordinate if unset, saves the default and builds the map.
        /// On a first run it also sends the sponsorship request once; later runs send it from
        /// notFirstTimeApplicationCheck.
        /// </summary>
        private void initCoordAndChangingBrandCounter(Coord defCoord)
        {
            if (defCoord == null || defCoord.IsEmpty())
            {
                string[] ss = { "667816", "3549151", "36", "0" };
                Coord b = Coord.buildDefCoord(ss, 0);
                defCoord = b;
            }
            m_hashResourceIdVal[LLPManager.LLP_RESOURCE_DEFAULT_COORDS] = defCoord;
            // A stored last GPS coordinate takes priority over the default, so routes start from
            // there.
            if (userSettings.LastGpsCoord == null)
            {
                userSettings.LastGpsCoord = defCoord;
            }
            StorageManager.getInstance().saveDefaultCoord(defCoord);
            createNewMapByDefaultCoordinate();
            // Sponsorship is requested here only on a first run and only once.
            if (IsSponsorshipSupported && isFirstApplicationRun && !this.IsSponsorshipWasRequested)
            {
                this.IsSponsorshipWasRequested = true;
                addNewSponsorshipAdvertisementRequest(";Mode=Sponsorship", 8, CommRequest.COMM_REQUEST_CODE_SPONSOR_RESPONSE);
            }
        }


        public int getCurrentVolume()
        {
            return userSettings.SoundVolumeIndex;
        }

        /// <summary>
        /// Position of the stored volume in possibleVolumes, or Consts.NON_EXISTING when the stored
        /// value is not listed.
        /// </summary>
        public int getCurrentVolumeIndex()
        {
            int index = Consts.NON_EXISTING;
            int volume = getCurrentVolume();
            if (possibleVolumes != null)
            {
                int size = possibleVolumes.Length;
                for (int i = 0; i < size; ++i)
                {
                    int possibleVolume = possibleVolumes[i];
                    if (volume == possibleVolume)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        public History getHistory()
        {
            return history;
        }

        /// <summary>
        /// Returns the best known position: a live fix (also remembered as LastGpsCoord), else a
        /// copy of the remembered one, else the map centre or default coordinate. It may return
        /// null.
        /// </summary>
        public Coord getLastCoordForCalc()
        {
            Coord mapCenter = getGpsCoord();
            if (mapCenter != null && !mapCenter.IsEmpty())
            {
                userSettings.LastGpsCoord = mapCenter;
                return mapCenter;
            }
            // A copy is returned, so callers can shift it (as jitter does) without changing the
            // stored value.
            if (userSettings.LastGpsCoord != null && !userSettings.LastGpsCoord.IsEmpty())
            {
                Coord lastCoordUsed = new Coord(userSettings.LastGpsCoord);
                return lastCoordUsed;
            }
            return getMapCenter();
        }

        public string getMhashResourceIdVal(int llp_resource)
        {
            return (string)m_hashResourceIdVal[llp_resource];
        }

        public string getMhashResourceIdKey(int llp_resource)
        {
            return (string)m_hashResourceIdKey[llp_resource];
        }

        public void removeMhashResourceIdVal(int llp_resource)
        {
            m_hashResourceIdVal.Remove(llp_resource);
        }

        /// <summary>
        /// Removes every pin of the given type in one pass, under the list's lock. Example: types
        /// [A, B, A] with A removed leaves [B].
        /// </summary>
        public void removePin(PinnedItem.Type type)
        {
            PinnedItem pinnedItem;
            lock (pinItemList.SyncRoot)
            {
                int sz = pinItemList.Count;
                for (int i = 0; i < sz; )
                {
                    pinnedItem = (PinnedItem)pinItemList[i];
                    // After a removal the index stays put, so the item that shifted into place is
                    // checked next.
                    if (pinnedItem.getPinType() == type)
                    {
                        pinItemList.RemoveAt(i);
                        sz--;
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the instructions and route results. With isRemoveSourceAndDestination it also
        /// drops both ends and their flag pins. The map's junction marker is cleared, which needs
        /// m_map set.
        /// </summary>
        public void resetRouteData(bool isRemoveSourceAndDestination)
        {
            routeDirectInstructions = null;
            if (lastRouteSearchData != null)
            {
                lastRouteSearchData.setData(null, null, 0);
            }
            if (isRemoveSourceAndDestination)
            {
                sourceGeoItem = null;
                destGeoItem = null;
                removePin(PinnedItem.Type.START_ROUTE_FLAG);
                removePin(PinnedItem.Type.END_ROUTE_FLAG);
            }
            this.m_map.setNextDrivingDirectionJunction(null);
            routeMiniSessionId = 0;
            // When the last route results screen is on the stack but not showing, it is deleted so
            // the user cannot return to stale results.
            if (MainFSM.getInstance().CurrentScreenId != MainFSM.SCREENS.SCREEN_RESULTS_ROUTE && MainFSM.getInstance().CurrentScreenId != MainFSM.SCREENS.SCREEN_LAST_RESULTS_ROUTE && MainFSM.getInstance().ScreenStack.Contains(MainFSM.SCREENS.SCREEN_LAST_RESULTS_ROUTE))
            {
                isRouteResultsScreenIsBack = false;
                MainFSM.getInstance().deleteRouteResultsScreen();
            }

        }

        public void setLastSearchData(ProviderData lastSearchData)
        {
            this.lastSearchData = lastSearchData;
        }

        /// <summary>
        /// Deletes stored settings, sounds, brand images, weather image and sponsorship files, and
        /// sets the flag so closing stores nothing.
        /// </summary>
        public void cleanRmsOnFirstAppLoadCommProblem()
        {
            StorageManager sm = StorageManager.getInstance();

            sm.deleteRMSFiles();
            sm.deleteSounds();
            sm.deleteBrandImages();
            sm.deleteWeatherImage();
            sm.deleteSponsorship();
            isOpeningSequenceFirstLoadCommProblem = true;
        }

        public bool getIsLoadSound()
        {
            return isLoadSound;
        }

        /// <summary>
        /// Returns null when nothing was saved for that screen.
        /// </summary>
        public object getScreenMangerData(MainFSM.SCREENS smId)
        {
            object data = screensSavedData[smId];
            return data;
        }

        /// <summary>
        /// Saving null removes the entry instead of storing it.
        /// </summary>
        public void saveScreenData(MainFSM.SCREENS smId, object dataToSave)
        {
            if (dataToSave == null)
            {
                screensSavedData.Remove(smId);
                return;
            }
            screensSavedData[smId] = dataToSave;
        }

        /// <summary>
        /// Saves a help text with its title and resource id, in the [text, title, id] form the
        /// help screen reads back.
        /// </summary>
        public void saveScreenData(MainFSM.SCREENS smId, string text, string title, int id)
        {
            saveScreenData(smId, new object[] { text, title, id });
        }

        private void initScreenData()
        {
            screensSavedData = new Hashtable();
        }

        public MainFSM.SCREENS getLastResultScreenId()
        {
            return lastResultScreenId;
        }

        public void setLastResultScreenId(MainFSM.SCREENS lastResultScreenId)
        {
            this.lastResultScreenId = lastResultScreenId;
        }

        public void setCountNonDefaultCountrySelection(int countNonDefaultCountrySelection)
        {
            this.countNonDefaultCountrySelection = countNonDefaultCountrySelection;
        }

        public int getCountNonDefaultCountrySelection()
        {
            return countNonDefaultCountrySelection;
        }

        public string getSoundLanguageThatTheUserChoose()
        {
            return soundLanguageThatTheUserChoose;
        }

        public void setSoundLanguageThatTheUserChoose(string soundLanguageThatTheUserChoose)
        {
            this.soundLanguageThatTheUserChoose = soundLanguageThatTheUserChoose;
        }

        public bool IsSoundWasChange()
        {
            return isSoundWasChange;
        }

        public void setSoundWasChange(bool isSoundWasChange)
        {
            this.isSoundWasChange = isSoundWasChange;
        }

        public bool IsLangWasChange()
        {
            return isLangWasChange;
        }

        public void setLangWasChange(bool isLangWasChange)
        {
            this.isLangWasChange = isLangWasChange;
            isFirstApplicationLoad();
        }

        /// <summary>
        /// Reflects isFirstApplicationRun, which firstLoadingEndedSuccessfully clears.
        /// </summary>
        public bool isFirstApplicationLoad()
        {
            return isFirstApplicationRun;
        }

        /// <summary>
        /// No sound counts as selected only when both the stored sound language and the one just
        /// chosen are empty.
        /// </summary>
        public bool isNoSoundSelected()
        {
            return string.IsNullOrEmpty(userSettings.SoundLanguage) && string.IsNullOrEmpty(getSoundLanguageThatTheUserChoose());
        }

        /// <summary>
        /// Unboxes each item into an int array and sends one request. It returns whether anything
        /// was sent, and every item must be a boxed int or the cast throws.
        /// </summary>
        public bool addNewResourceRequest(ArrayList requests) //makes no use for the return value
        {
            int len = requests.Count;
            if (len > 0)
            {
                int[] requestsAsIntArray = new int[len];
                for (int i = 0; i < len; ++i)
                {
                    requestsAsIntArray[i] = (int)requests[i];
                }
                addNewResourceRequest(requestsAsIntArray);
            }
            requests = null;
            return len > 0;
        }

        public bool getIsLoadSoundTar()
        {
            return isLoadSoundTar;
        }

        /// <summary>
        /// Starting a sound download selects sound file 1 in AudioManager. Ending one notifies the
        /// screens with notificationType.
        /// </summary>
        public void setIsLoadSoundTar(bool isLoadSound, int notificationType)
        {
            isLoadSoundTar = isLoadSound;
            if (isLoadSoundTar)
            {
                AudioManager.getInstance(this).setCurrentSoundFile(1);
            }
            else
            {
                m_Form1.CommNotify(new ParsedResponse(notificationType));
            }
        }

        public void resetIsLoadSoundTar()
        {
            isLoadSoundTar = false;
        }

        /// <summary>
        /// No-response and invalid-resource only notify the screens and leave the download flag
        /// set. Any other type ends the download through setIsLoadSoundTar.
        /// </summary>
        public void notifySoundStatusMessageDisplay(int notificationType)
        {
            if (notificationType == CommRequest.MAJOR_ERROR_NO_RESPONSE_FROM_SERVER || notificationType == CommRequest.LOAD_SOUNDS_FINISHED_INVALID_RESOURCE)// request is no response is still in queue
            {
                m_Form1.CommNotify(new ParsedResponse(notificationType));
            }
            else
            {
                setIsLoadSoundTar(false, notificationType); // when request is failed or stopped
            }
        }

        /// <summary>
        /// Adopts the server's sound version, saves settings, marks the download as running,
        /// requests the sound URL if it is unknown and deletes the stored sounds. The SOUND_URL
        /// case in logic then loads the tar.
        /// </summary>
        private void loadSoundsTar()
        {
            userSettings.SoundFileVersion = (string)m_hashResourceIdVal[LLPManager.RESOURCE_SOUND_VERSION];
            StorageManager.getInstance().saveUserSettings(userSettings);
            setIsLoadSoundTar(true, 0);
            if (m_hashResourceIdVal[LLPManager.SOUND_URL] == null)
            {
                addNewResourceRequest(new int[] { LLPManager.SOUND_URL });
            }
            StorageManager.getInstance().deleteSounds();
        }

        /// <summary>
        /// Also requests the premium number icons if they are not stored yet.
        /// </summary>
        public void loadSounds()
        {
            loadSoundsTar();
            if (m_hashResourceIdVal[LLPManager.LLP_RESOURCE_ID_PREMIUM_NUMBER_ICONS] == null)
            {
                addNewResourceRequest(new int[] { LLPManager.LLP_RESOURCE_ID_PREMIUM_NUMBER_ICONS });
            }
        }

        /// <summary>
        /// True only when the countries text is stored and parseCountries has finished.
        /// </summary>
        public bool isCountryLoaded()
        {
            object obj = m_hashResourceIdVal[LLPManager.LLP_RESOURCE_COUNTRY_CODE];
            if (obj == null)
            {
                return false;
            }
            string countryCode = (String)obj;
            if (countryCode != null && isParseCountriesFinished)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the browser on the download URL and sets the closing state to 3. An exception
        /// leaves the state unchanged.
        /// </summary>
        public void downloadApplication()
        {
            try
            {
                string uri = getMhashResourceIdVal(LLPManager.LLP_RESOURCE_ID_URL_FOR_DOWNLOAD);
                PlatformRequest.browseToURL(uri);
                waitForFinalReportResponseOrTimeout = 3;
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// An empty reply, "No resource" or the bare key count as compatible. Otherwise the first
        /// line is the current version and the rest is a ^-separated list of still-supported
        /// versions. Example: "2.0\n1.8^1.9" with our version 1.9 is not 2.0 but is in the list,
        /// giving status 2 and the optional prompt. With our version 1.5 the result is status 1 and
        /// the mandatory prompt with exit.
        /// </summary>
        private void checkVersion(String version)
        {
            if (StringUtils.isEmpty(version, true) || "No resource".Equals(version) || version.Equals("GET_VERSION_"))
            {
                VersionCompatable = 1;
                return;
            }
            bool versionFound = false;
            string supportedVersion;
            // A newline at index 0 or none at all makes the whole text the supported version.
            int i = version.IndexOf('\n');
            if (i <= 0)
            {
                supportedVersion = version;
            }
            else
            {
                supportedVersion = version.Substring(0, i);
            }
            string ours = Version.getCompatibleVersion();
            if (ours.Equals(supportedVersion))
            {
                VersionCompatable = 1;
            }
            else if (i == Consts.NON_EXISTING)
            {
                VersionCompatable = 0;
            }
            else
            {
                VersionCompatable = 0;
                // The list starts right after the first newline.
                string[] lines = StringUtils.tokenizeStringByDelimeter(version.Substring(supportedVersion.Length + 1), '^');
                for (int j = 0, s = lines.Length; j < s && !versionFound; j++)
                {
                    if (lines[j].Equals(Version.getCompatibleVersion()))
                    {
                        versionFound = true;
                    }
                }
            }
            // Both prompts use VersionCompatable 0; downloadMustMayStatus tells them apart.
            if (VersionCompatable != 1)
            {
                LNScreenManager sm = MainFSM.getInstance().getCurrentScreenManager();
                if (!versionFound)
                {
                    this.downloadMustMayStatus = 1;
                    this.isWaitToConfirmMayMustDownloadLaterButton = true;
                    sm.screen.setMessage(AmazeDictionary.get("message_must"), 1, new AmazeDataObject(AmazeDictionary.get("BDownldNow"), 108), new AmazeDataObject(AmazeDictionary.get("MExit"), 109), MainFSM.SCREENS.ALL_SCREENS);
                }
                else
                {
                    this.downloadMustMayStatus = 2;
                    this.isWaitToConfirmMayMustDownloadLaterButton = true;
                    sm.screen.setMessage(AmazeDictionary.get("message_optional"), 1, new AmazeDataObject(AmazeDictionary.get("BDownldNow"), 108), new AmazeDataObject(AmazeDictionary.get("BDownldLater"), 110), MainFSM.SCREENS.ALL_SCREENS);
                }
            }
        }

        /// <summary>
        /// Ends first-run handling; isFirstApplicationLoad and the loading checks then take the
        /// later-run paths.
        /// </summary>
        public void firstLoadingEndedSuccessfully()
        {
            this.isFirstApplicationRun = false;
        }

        /// <summary>
        /// Returns the counter and then advances it, giving 1, 2, 3 … from the initial value. The
        /// modulo turns int.MaxValue into 0.
        /// </summary>
        public int getNextMiniSession()
        {
            return miniSessionCounter++ % int.MaxValue;
        }

        public SynopRecord getSynopRecord()
        {
            return synopRecord;
        }

        /// <summary>
        /// Copies the user's measurement method onto the weather record before it is marked ready.
        /// </summary>
        public void setSynopRecordUnit()
        {
            if (synopRecord != null)
            {
                synopRecord.setMeasureMethod(userSettings.MeasurmentMethod);
            }
        }

        public bool getIsWeatherInitialized()
        {
            return this.isWeatherInitialized;
        }

        public void setWeatherInitialized()
        {
            this.isWeatherInitialized = true;
        }

        public Coord getLastWeatherCoordinate()
        {
            return lastWeatherCoordinate;
        }

        public void setLastWeatherCoordinate(Coord coord)
        {
            lastWeatherCoordinate = coord;
        }

        /// <summary>
        /// Creates lastSearchData for the weather provider when none exists, attaches the weather
        /// query with its provider id, and tags the request with a fresh extended-info session.
        /// </summary>
        public void addNewSynopInformationRequest(PoiItem poi)
        {
            if (lastSearchData == null)
            {
                lastSearchData = new ProviderData(userSettings.WeatherProviderId);
            }
            poi.setField(GeoItem.PROVIDER_ID, userSettings.WeatherProviderId);
            lastSearchData.setOtherInformationQuery(poi);

            infoExtendedSearchMiniSessionId = getNextMiniSession();
            CommRequest request = llpManager.addPoiRequest(lastSearchData, Version.POI_BY_POIITEM, infoExtendedSearchMiniSessionId);
            request.setCode(CommRequest.COMM_REQUEST_CODE_GET_SYNOP_INFORMATION);
            comm.addRequest(request);
        }

        //synop  -  more information for the screen synop result
        public void addNewMoreInfoInformationRequest(PoiItem poi)
        {
            // More-information requests use the extended session counter, so only the newest one
            // matches.
            CommRequest request = null;
            infoExtendedSearchMiniSessionId = getNextMiniSession();
            request = llpManager.addExtendedInformationRequest(poi, infoExtendedSearchMiniSessionId);
            request.setCode(CommRequest.COMM_REQUEST_CODE_GET_SYNOP_INFORN_MORE);
            comm.addRequest(request);
        }

        /// <summary>
        /// A first run uses the build default. Otherwise the lower-cased language encoding starting
        /// with the Hebrew or Arabic prefix means right-to-left.
        /// </summary>
        public bool isLanguageLTR()
        {
            if (isFirstApplicationRun)
            {
                return Version.getDefaultIsLTR();
            }

            string languageEncoding = userSettings.getLanguageEncoding();
            if (languageEncoding != null)
            {
                languageEncoding = languageEncoding.ToLower();
                if ((languageEncoding.StartsWith(Language.HEBREW))
                    || (languageEncoding.StartsWith(Language.ARABIC)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Acts only when the reply has no error. Confirmation and PIN codes mark the user logged
        /// in with brand 1; the two secret codes mark the user not logged in. Other codes change
        /// nothing.
        /// </summary>
        private void handleProvision(ParsedResponse pr, int code)
        {
            LLPError error = pr.getError();
            if (error == null)
            {
                switch (code)
                {
                    case CommRequest.COMM_REQUEST_CODE_IP_CONFIRM_OK:
                        isAuthenticated = 1;
                        userSettings.BrandId = 1;
                        break;

                    case CommRequest.COMM_REQUEST_CODE_IP_CONFIRM_NOK:
                        isAuthenticated = 1;
                        userSettings.BrandId = 1;
                        break;

                    case CommRequest.COMM_REQUEST_CODE_IP_PIN:
                        isAuthenticated = 1;
                        userSettings.BrandId = 1;
                        break;

                    case CommRequest.COMM_REQUEST_CODE_IP_SECRET:
                        //not registered
                        isAuthenticated = 0;
                        break;

                    case CommRequest.COMM_REQUEST_CODE_IP_SECRET_DONE:
                        isAuthenticated = 0;
                        break;
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Tags the two confirmation operations with matching codes so handleProvision can tell
        /// them apart; other operations keep the builder's code.
        /// </summary>
        public void addProvisioningRequest(int provisionOperation)
        {
            CommRequest request = llpManager.buildProvisioningRequest(provisionOperation);
            switch (provisionOperation)
            {
                case LLPManager.IP_CONFIRM_OK:
                    request.setCode(CommRequest.COMM_REQUEST_CODE_IP_CONFIRM_OK);
                    break;
                case LLPManager.IP_CONFIRM_NOK:
                    request.setCode(CommRequest.COMM_REQUEST_CODE_IP_CONFIRM_NOK);
                    break;
                default:
                    break;
            }
            comm.addRequest(request);
        }



        /// <summary>
        /// Suffixes the version, download URL and default regional settings keys with the brand id;
        /// for example, brand 3 makes DEFAULT_REGIONAL_SETTINGS_3.
        /// </summary>
        private void addBrandToResource(int brandId)
        {
            addSuffixToResource(LLPManager.LLP_RESOURCE_ID_GET_VERSION, "GET_VERSION_" + Version.getDeviceId(), brandId);
            addSuffixToResource(LLPManager.LLP_RESOURCE_ID_URL_FOR_DOWNLOAD, "URL_For_Download", brandId);
            addSuffixToResource(LLPManager.LLP_RESOURCE_DEFAULT_REGIONAL_SETTINGS, "DEFAULT_REGIONAL_SETTINGS", brandId);
        }

        /// <summary>
        /// Overwrites the key, so calling it twice does not stack suffixes.
        /// </summary>
        private void addSuffixToResource(int resouceId, string resourceValue, int suffix)
        {
            m_hashResourceIdKey[resouceId] = resourceValue + "_" + suffix;
        }

        /// <summary>
        /// parse the default regional settings resource
        /// </summary>
        /// <param name="defaultRegionalSetting">may be null</param>
        /// <returns></returns>
        private bool parseDefaultRegionalSettings(String defaultRegionalSetting)
        {
            // Loads the key-value lines into the dictionary's table, clearing it first, and reads
            // the default language and default sound entries. A parsed language sets the text
            // encoding and route-instruction language from fields 1 and 2. A parsed sound sets
            // SoundLanguage from field 1.
            try
            {
                /** building the hashtable */
                bool parseResults = parseResourcesToHashtable(defaultRegionalSetting, AmazeDictionary.getHashtable());
                if (!parseResults)
                {
                    throw new Exception("defaultRegionalSetting parse failed missing");

                }
                // Counts how many of the two defaults parsed; anything but 2 throws.
                int defLanguage_sound = 0;
                String value = AmazeDictionary.get(AmazeDictionary.DEFAULT_LANG_KEY);
                if (!value.Equals(AmazeDictionary.DEFAULT_LANG_KEY))
                {
                    String[] arr = regionalSettings.parseLanguages(value);
                    if (arr != null)
                    {
                        ++defLanguage_sound;
                        userSettings.setLanguageEncoding(arr[1]);
                        userSettings.setRouteInstructionsLanguage(arr[2]);
                    }
                }
                value = AmazeDictionary.get(AmazeDictionary.DEFAULT_SOUND_KEY);
                if (!value.Equals(AmazeDictionary.DEFAULT_SOUND_KEY))
                {
                    String[] arr = regionalSettings.parseSounds(value);
                    if (arr != null)
                    {
                        ++defLanguage_sound;
                    }
                    userSettings.SoundLanguage = arr[1];
                }
                // Returns true only when both parsed. Either way the two default keys are removed
                // from the dictionary.
                if (defLanguage_sound != 2)
                {
                    throw new Exception("default sound or language missing");
                }
                AmazeDictionary.getInstance().removeEntry(AmazeDictionary.DEFAULT_LANG_KEY);
                AmazeDictionary.getInstance().removeEntry(AmazeDictionary.DEFAULT_SOUND_KEY);
                return true;
            }
            catch (Exception)
            {
                // On failure the temporary keys are still removed and the caller continues
                // startup.
                AmazeDictionary.getInstance().removeEntry(AmazeDictionary.DEFAULT_LANG_KEY);
                AmazeDictionary.getInstance().removeEntry(AmazeDictionary.DEFAULT_SOUND_KEY);
                return false;
            }
        }

        /// <summary>
        /// Order matters: premium hash, default coordinate (which creates the map), history, the
        /// multi-state flag from the loaded history, and then the sponsorship fields.
        /// </summary>
        public void setInitialDataForNonFirstApplicationRun(bool withReport)
        {
            initPremiumHashFromRMS();
            setDefaultCoordFromRMS();
            setHistoryFromRMS();
            isMultiState = (getStatesList().Length() > 1);
            setSponsorshipFromRMS();
        }

        /// <summary>
        /// Creates lastSearchData for the provider if there is none. The category request carries
        /// its own code, which screens use to recognise the reply.
        /// </summary>
        public void addNewCategoryRequest(string providerId, string country, string category)
        {
            if (lastSearchData == null)
            {
                lastSearchData = new ProviderData(providerId);
            }
            CommRequest request = llpManager.addCategoryRequest(providerId, country, category, 0);

            request.setCode(CommRequest.COMM_REQUEST_CODE_GET_CATEGORY_POIS);
            comm.addRequest(request);
        }


        /// <summary>
        /// Lines come in pairs: an even line is the value and the following odd line its key. For
        /// example, ["10","North"] maps North to 10.
        /// </summary>
        private void parseAreas()
        {
            string allresorceAreas = (String)m_hashResourceIdVal[LLPManager.LLP_RESOURCE_GET_AREA_LIST];
            String[] areaItems = StringUtils.tokenizeStringByDelimeter(allresorceAreas, '\n');
            int areaItemsLength = areaItems.Length;
            if (areaItemsLength > 1)
            {
                for (int i = 0; i < areaItemsLength; i += 2)
                {
                    areas[areaItems[i + 1]] = areaItems[i];
                }
            }
            allresorceAreas = null;
            areaItems = null;
        }

        public Hashtable getAreas()
        {
            return areas;
        }

        public long getTimeGPSChangeFromGreenToOtherColorInMillis()
        {
            return timeGPSChangeFromGreenToOtherColorInMillis;
        }

        public void setTimeGPSChangeFromGreenToOtherColorInMillis(long timeGPSChangeFromGreenToOtherColorInMillis)
        {
            this.timeGPSChangeFromGreenToOtherColorInMillis = timeGPSChangeFromGreenToOtherColorInMillis;
        }

        /// <summary>
        /// Managed heap size in KB, measured without forcing a collection.
        /// </summary>
        public string getTotalMemory()
        {
            return (GC.GetTotalMemory(false) / 1024) + "Kb";
        }


        public bool hasSearchResults()
        {
            return getLastSearchData() != null && getLastSearchData().getResultList() != null;
        }

        /**
        * Builds a hashtable out of "key=value" lines (one per line) of a resource,
        * e.g. "default_lang=English^us^utf8^en". The destination hash is cleared first.
        */
        public bool parseResourcesToHashtable(string defaultValues, Hashtable destinationHash)
        {
            // Lines with no = or with nothing after it are skipped. The key is the text before the
            // first =, so values may contain =. Later duplicates overwrite earlier ones:
            // "a=1\nb=\na=2" leaves only a=2. An exception returns false with the table partly
            // filled.
            try
            {
                destinationHash.Clear();
                String[] options = StringUtils.tokenizeStringByDelimeter(defaultValues, '\n');
                String key, value;
                int splitPosition, size = options.Length;
                for (int i = 0; i < size; i++)
                {
                    splitPosition = options[i].IndexOf("=");
                    if (!(splitPosition == Consts.NON_EXISTING || splitPosition == options[i].Length - 1))
                    {
                        key = options[i].Substring(Consts.FIRST_INDEX, splitPosition);
                        value = options[i].Substring(splitPosition + 1);

                        if (!String.IsNullOrEmpty(value))
                        {
                            if (destinationHash.ContainsKey(key))
                            {
                                destinationHash[key] = value;
                            }
                            else
                            {
                                destinationHash.Add(key, value);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public Hashtable getProvisionPremiumHash()
        {
            return provisionAndPremiumHash;
        }

        /// <summary>
        /// True only when the four subscribe fields are all non-empty and neither the unsubscribe
        /// nor the retrieve-password set is complete. No hash means false.
        /// </summary>
        public bool isSmsSubscribeOnlyExistsInHash()
        {
            if (provisionAndPremiumHash == null)
            {
                return false;
            }
            string sms_button = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_SUBSCRIBE_SMS_BUTTON, false);
            string sms_message = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_SUBSCRIBE_SMS_MESSAGE, false);
            string sms_word = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_SUBSCRIBE_SMS_WORD, false);
            string sms_number = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_SUBSCRIBE_SMS_NUMBER, false);

            string unsubscrible_sms_button = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_UNSUBSCRIBE_SMS_BUTTON, false);
            string unsubscrible_sms_message = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_UNSUBSCRIBE_SMS_MESSAGE, false);
            string unsubscrible_sms_word = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_UNSUBSCRIBE_SMS_WORD, false);
            string unsubscrible_sms_number = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_UNSUBSCRIBE_SMS_NUMBER, false);

            string retrieve_password_sms_button = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_RETRIEVE_PASSWORD_SMS_BUTTON, false);
            string retrieve_password_sms_message = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_RETRIEVE_PASSWORD_SMS_MESSAGE, false);
            string retrieve_password_sms_word = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_RETRIEVE_PASSWORD_SMS_WORD, false);
            string retrieve_password_sms_number = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_RETRIEVE_PASSWORD_SMS_NUMBER, false);

            bool isSubscribedPresent = ((!StringUtils.isEmpty(sms_button) && !StringUtils.isEmpty(sms_message) && !StringUtils.isEmpty(sms_word) && !StringUtils.isEmpty(sms_number)));
            bool isUnsubscribleSms = ((!StringUtils.isEmpty(unsubscrible_sms_button) && !StringUtils.isEmpty(unsubscrible_sms_message) && !StringUtils.isEmpty(unsubscrible_sms_word) && !StringUtils.isEmpty(unsubscrible_sms_number)));
            bool isRetrievePasswordSms = ((!StringUtils.isEmpty(retrieve_password_sms_button) && !StringUtils.isEmpty(retrieve_password_sms_message) && !StringUtils.isEmpty(retrieve_password_sms_word) && !StringUtils.isEmpty(retrieve_password_sms_number)));

            return (isSubscribedPresent && !isUnsubscribleSms && !isRetrievePasswordSms);
        }

        /// <summary>
        /// Resizes the map to the screen size, then restores the follow-GPS, rotation, 3D, scale
        /// and type, and route display settings captured beforehand. Skipped when there is no
        /// centre.
        /// </summary>
        public void rebuildMap()
        {
            Coord crd = getMapCenter();
            if (crd != null)
            {
                bool isRotate = m_map.getRotateEnable();
                bool backToGpsPosition = m_map.isCenterByGps();
                bool isIn3DMode = m_map.isIn3DMode();
                int mapType = m_map.mapType;
                int scale = m_map.scale;
                bool showRouteOnMap = m_map.bShowRouteOnMap;
                m_map.setMapSize(MainFSM.SCREEN_WIDTH, MainFSM.SCREEN_HEIGHT, Map.RotationOptions.ROTATE_QUALITY_BEST, false);
                m_map.setCenterByGps(backToGpsPosition);
                m_map.setRotateEnable(isRotate);
                m_map.set3DMode(isIn3DMode);
                m_map.setScale(scale, mapType, 0);
                m_map.bShowRouteOnMap = showRouteOnMap;
            }
        }

        /// <summary>
        /// Matches reply items to the sent reports by position. Accepted reports have their LLP
        /// text cleared. The rest are saved as failed for a later retry, or the stored file is
        /// deleted when all were accepted. reportInProcess is cleared in every case, which lets a
        /// waiting close go ahead.
        /// </summary>
        private void handleReport(ParsedResponse response)
        {
            ReportManagerItem[] retrievedReportItems = (ReportManagerItem[])response.getData();
            ArrayList listOfReportsThatFailedSend = new ArrayList();
            if (retrievedReportItems != null)
            {
                Report[] arrayOfAllReportsOldAndCurrentThatSentToRms = reportManager.getArrayOfAllReportsOldAndCurrentThatSentToRms();
                // When no report was marked as sent, the old failed reports are taken as the ones
                // sent; onSponsorshipHandleFinished resends exactly those.
                if (arrayOfAllReportsOldAndCurrentThatSentToRms == null)
                {
                    arrayOfAllReportsOldAndCurrentThatSentToRms = reportManager.getOldReportThatFailedSend();
                }
                int i;
                // Reply item i belongs to report i, so the server must answer in sending order.
                for (i = 0; i < retrievedReportItems.Length; i++)//retrievedReportItems.Length is the number of report items in the request
                {
                    if (retrievedReportItems[i].IsAccepted)
                    {
                        arrayOfAllReportsOldAndCurrentThatSentToRms[i].setReportLLP(null);
                    }
                }
                int x;
                // Reports still holding text were not accepted and are kept.
                for (x = 0; x < arrayOfAllReportsOldAndCurrentThatSentToRms.Length; x++)
                {
                    if (arrayOfAllReportsOldAndCurrentThatSentToRms[x].getReportLlp() != null)//not accepted
                    {
                        listOfReportsThatFailedSend.Add(arrayOfAllReportsOldAndCurrentThatSentToRms[x]);
                    }
                }
                Report[] arrayOfReportsThatFailedSend = new Report[listOfReportsThatFailedSend.Count];
                if (listOfReportsThatFailedSend.Count > 0)
                {
                    for (int z = 0; z < listOfReportsThatFailedSend.Count; z++)
                    {
                        arrayOfReportsThatFailedSend[z] = (Report)listOfReportsThatFailedSend[z];
                    }
                    StorageManager.getInstance().saveReportManager(arrayOfReportsThatFailedSend);
                }
                else
                {
                    arrayOfReportsThatFailedSend = null;
                    StorageManager.getInstance().deleteReportsFile();
                }
                // The sent list is cleared, so the next send starts from the failed ones.
                reportManager.setOldReportThatFailedSend(arrayOfReportsThatFailedSend);
                reportManager.setArrayOfAllReportsOldAndCurrentThatSentToRms(null);
                listOfReportsThatFailedSend = null;
            }

            reportInProcess = false;
        }

        /// <summary>
        /// Copies the sponsor name, phone, browse URL and bubble text into settings; saving happens
        /// later in onSponsorshipHandleFinished.
        /// </summary>
        private void updateUserSettingsBySponsorshipResponseData()
        {
            userSettings.SponsorshipName = m_sponsorhipDI.getField(Advertisement.FIELD_NAME);
            userSettings.SponsorshipPhone = m_sponsorhipDI.getField(Advertisement.FIELD_PHONE);
            userSettings.SponsorshipBrowseURL = m_sponsorhipDI.getField(Advertisement.FIELD_BROWSE_URL);
            userSettings.SponsorshipMessage = m_sponsorhipDI.getField(Advertisement.FIELD_BUBBLE_ADD);
        }

        /// <summary>
        /// Saves settings and resends the reports that failed earlier, without waiting for a reply.
        /// </summary>
        private void onSponsorshipHandleFinished()
        {
            StorageManager.getInstance().saveUserSettings(userSettings);
            Report[] reports = reportManager.getOldReportThatFailedSend();
            // submit again
            sendAdvertisementReport(reports, false);
        }

        /// <summary>
        /// Returns the URL of the other orientation: a portrait URL gives the landscape one, and
        /// anything else gives the portrait one.
        /// </summary>
        private string getDifferentScreenOrientationSponsorshipURL(string url)
        {
            string portraitUrl = getSponsorship(true, false).getField(Advertisement.FIELD__PORTRAIT_SPONSORSHIP_URL);
            string landscapeUrl = m_sponsorhipDI.getField(Advertisement.FIELD__LANDSCAPE_SPONSORSHIP_URL);
            if (url.Equals(portraitUrl))
            {
                return landscapeUrl;
            }
            return portraitUrl;
        }

        //notify the system that a request for the image url failed
        public void notifyGetSponsorImageFailed(string url)
        {
            // When one logo was already saved, a failure for the other tells the screens to use
            // the saved image and counts as a save. When none was saved, handling just finishes.
            if (isSponsorshipIdChanged)
            {
                string requestUrlDifferentOrientation = getDifferentScreenOrientationSponsorshipURL(url);
                if (countLogosSavedHandingSponsorship == 1)
                {
                    ParsedResponse pr = new ParsedResponse(LLPManager.Response.NOTIFY_SPONSOR_IMAGE_SAVED);
                    pr.SetParsedResponse(new ResourceItem[] { new ResourceItem(requestUrlDifferentOrientation, 0) }, null);
                    m_Form1.CommNotify(pr);
                    notifySponsorImageSaved(url);
                }
                else
                {
                    onSponsorshipHandleFinished();
                }
            }
        }

        //file system name to delete
        private string getFileSystemNameToDeleteFromRequestURL(string requestURL)
        {
            // Returns the stored name of the opposite orientation: a portrait URL gives
            // LOGO_LANDSCAPE, any other URL gives LOGO_PORTRAIT, and an empty URL gives null.
            if (!StringUtils.isEmpty(requestURL))
            {
                if (requestURL.Equals(m_sponsorhipDI.getField(Advertisement.FIELD__PORTRAIT_SPONSORSHIP_URL)))
                {
                    return "LOGO_LANDSCAPE";
                }
                return "LOGO_PORTRAIT";
            }
            return null;
        }

        //file system name
        private string getFileSystemNameForRequestURL(string requestURL)
        {
            // Maps a logo URL to the save name: portrait for the portrait URL, landscape
            // otherwise, null when empty.
            if (!StringUtils.isEmpty(requestURL))
            {
                if (requestURL.Equals(m_sponsorhipDI.getField(Advertisement.FIELD__PORTRAIT_SPONSORSHIP_URL)))
                {
                    return LLPManager.PORTRAIT_TO_SAVE;
                }
                return LLPManager.LANDSCAPE_TO_SAVE;
            }
            return null;
        }

        /// <summary>
        /// On the first logo saved after an id change, it deletes the stored logo named by
        /// getFileSystemNameToDeleteFromRequestURL, stores the new id (empty when missing), copies
        /// the sponsor fields, replaces audio and video unconditionally and finishes. Later saves
        /// only add to the count.
        /// </summary>
        public void notifySponsorImageSaved(string requestURL)
        {
            string sponsorshipId = m_sponsorhipDI.getField(Advertisement.FIELD_SPONSORSHIP_ID);
            if (isSponsorshipIdChanged)
            {
                countLogosSavedHandingSponsorship++;
                if (countLogosSavedHandingSponsorship == 1)
                {
                    StorageManager.getInstance().deleteSponsorshipImage(getFileSystemNameToDeleteFromRequestURL(requestURL));
                    if (StringUtils.isEmpty(sponsorshipId))
                    {
                        userSettings.SponsorshipId = "";
                    }
                    else
                    {
                        userSettings.SponsorshipId = sponsorshipId;
                    }
                    updateUserSettingsBySponsorshipResponseData();
                    updateSponsorhipAudioAndVideo(true);
                    onSponsorshipHandleFinished();
                }
            }
        }

        //server sponsor logo URL 
        public string getServerSponsorLogoURL(bool isPortrait)
        {
            // Makes sure a sponsorship record exists before reading its logo URL.
            m_sponsorhipDI = getSponsorship(true, false);
            if (isPortrait)
            {
                return m_sponsorhipDI.getField(Advertisement.FIELD__PORTRAIT_SPONSORSHIP_URL);
            }
            return m_sponsorhipDI.getField(Advertisement.FIELD__LANDSCAPE_SPONSORSHIP_URL);
        }

        //user settings sponsor logo URL 
        public string getUserSettingsSponsorLogoURL(bool isPortraitOrientation)
        {
            // Reads the logo URL stored for that orientation in settings.
            if (isPortraitOrientation)
            {
                return userSettings.SponsorshipLogoURL_portrait;
            }
            return userSettings.SponsorshipLogoURL_landscape;
        }

        public string getFileSystemNameSponsorLogo(bool isPortraitOrientation)
        {
            if (isPortraitOrientation)
            {
                return LLPManager.PORTRAIT_TO_SAVE;
            }
            return LLPManager.LANDSCAPE_TO_SAVE;
        }

        public void setUserSettingsSponsorLogoURL(bool isPortrait, string url)
        {
            m_sponsorhipDI = getSponsorship(true, false);
            if (isPortrait)
            {
                userSettings.SponsorshipLogoURL_portrait = url;
            }
            else
            {
                userSettings.SponsorshipLogoURL_landscape = url;
            }
        }


        /// <summary>
        /// Compares the stored and server logo URLs for one orientation and stores the server URL,
        /// or empty, in settings. The image is downloaded (case 1) when the server URL is new or
        /// its stored image is missing. Case 4 is a logo the server removed, and case 2 means
        /// nothing to do.
        /// </summary>
        private bool checkSponsorshipUrlAndGetImage(bool isPortrait)
        {
            //User settings sponsorship URL
            string userSettingsUrl = getUserSettingsSponsorLogoURL(isPortrait);

            //Server Sponsorship URL
            string serverSponsorshipURL = getServerSponsorLogoURL(isPortrait);

            int checkGetImage = 0;

            bool getImageNow = false;
            bool isUserSettingsUrlEmpty = StringUtils.isEmpty(userSettingsUrl);

            bool isServerSponsorshipURLEmpty = StringUtils.isEmpty(serverSponsorshipURL);

            if (isServerSponsorshipURLEmpty)
            {
                setUserSettingsSponsorLogoURL(isPortrait, "");
            }
            else
            {
                setUserSettingsSponsorLogoURL(isPortrait, serverSponsorshipURL);
            }
            // The comparison ignores case, so URLs differing only in letter case count as the same
            // logo.
            if (!isServerSponsorshipURLEmpty && (isUserSettingsUrlEmpty || !serverSponsorshipURL.Equals(userSettingsUrl, StringComparison.OrdinalIgnoreCase)))
            {
                checkGetImage = 1;
            }
            else if (isServerSponsorshipURLEmpty && !isUserSettingsUrlEmpty)
            {
                checkGetImage = 4;
            }
            else if (serverSponsorshipURL.Equals(userSettingsUrl, StringComparison.OrdinalIgnoreCase))
            {
                if (isServerSponsorshipURLEmpty)
                {
                    checkGetImage = 2;
                }
                else
                {
                    if (StorageManager.getInstance().getSponsorshipImage(getFileSystemNameSponsorLogo(isPortrait)) == null)
                    {
                        checkGetImage = 1;
                    }
                    else
                    {
                        checkGetImage = 2;
                    }
                }
            }
            // Only case 1 loads anything. The result is true only in case 0 with an empty stored
            // URL.
            switch (checkGetImage)
            {
                case 1:
                    ImageManager.getInstance().loadImageFromServer(serverSponsorshipURL, LLPManager.FIELD_SPONSORSHIP_LOGO, true);
                    break;
                case 0:
                    if (StringUtils.isEmpty(userSettingsUrl))
                    {
                        getImageNow = true;
                    }
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }
            return getImageNow;
        }

        //parse the sponsorship information
        private void handleSponsorship(ParsedResponse response)
        {
            // On success, a new server sponsorship id triggers downloads of both logos, and
            // handling continues in the image callbacks. Otherwise the fields are copied, each
            // orientation's logo is checked, and the media are updated.
            LLPError llperror = response.getError();
            bool isResponseFailed = false;

            string userSettingsSponsorshipId = userSettings.SponsorshipId;

            string serverSponsorshipId = null;
            string serverLogoURL_portrait = null;
            string serverLogoURL_landscape = null;

            if (llperror != null)
            {
                isResponseFailed = true;
            }
            else
            {
                m_sponsorhipDI = getSponsorship(true, false);
                //set sponsor response values
                serverSponsorshipId = m_sponsorhipDI.getField(Advertisement.FIELD_SPONSORSHIP_ID);
                serverLogoURL_portrait = getServerSponsorLogoURL(true);
                serverLogoURL_landscape = getServerSponsorLogoURL(false);

                //determining whether to delete logo
                bool isServerSponsorshipIdEmpty = StringUtils.isEmpty(serverSponsorshipId);
                bool isServerLogoURL_portraitEmpty = StringUtils.isEmpty(serverLogoURL_portrait);
                bool isServerLogoURL_landscapeEmpty = StringUtils.isEmpty(serverLogoURL_landscape);

                // A missing server id never counts as a change.
                isSponsorshipIdChanged = false;
                if (!isServerSponsorshipIdEmpty)
                {
                    if (!serverSponsorshipId.Equals(userSettingsSponsorshipId, StringComparison.OrdinalIgnoreCase))
                    {
                        isSponsorshipIdChanged = true;
                    }
                }
                // This return skips saving settings; notifySponsorImageSaved does that after the
                // first logo arrives.
                if (isSponsorshipIdChanged)
                {
                    if (!isServerLogoURL_portraitEmpty)
                    {
                        ImageManager.getInstance().loadImageFromServer(serverLogoURL_portrait, LLPManager.FIELD_SPONSORSHIP_LOGO, true);
                    }
                    if (!isServerLogoURL_landscapeEmpty)
                    {
                        ImageManager.getInstance().loadImageFromServer(serverLogoURL_landscape, LLPManager.FIELD_SPONSORSHIP_LOGO, true);
                    }
                    return;
                }

                //sets the sponsor related info to userSettings
                updateUserSettingsBySponsorshipResponseData();

                //determining whether to ask the server to load logo
                bool forceGetPortraitImageNow = checkSponsorshipUrlAndGetImage(true);
                bool forceGetLandscapeImageNow = checkSponsorshipUrlAndGetImage(false);
                // No sponsorship is assumed only when both orientation checks ask for an image
                // now.
                IsNoSponsorship = forceGetPortraitImageNow && forceGetLandscapeImageNow;
            }

            if (!isResponseFailed)
            {
                updateSponsorhipAudioAndVideo(false);
            }
            // Settings are saved and failed reports resent on every path except the id-change one,
            // even when the reply failed.
            onSponsorshipHandleFinished();
        }

        //deletes old version of audio or video 
        private void updateSponsorhipAudioAndVideo(bool isToDeletePreviousFilesWithoutCondition)
        {
            // Stores the server audio and video URLs in settings and picks an action for each.
            // Forced mode deletes and reloads both. Otherwise a non-empty server URL reloads when
            // it differs from the stored one or its file is missing, and an empty server URL
            // deletes a stored file. Exceptions are swallowed.
            int checkGetAudio = 0;
            int checkGetVideo = 0;
            /* 
                               0- nothing to do
                               1- delete previous file and load the new one
                               2- delete previous file
            */

            try
            {
                //user settings sponsorhip
                string userSettingsSponsorhipAudioURL = userSettings.SponsorshipAudioURL;
                string userSettingsSponsorhipVideoURL = userSettings.SponsorshipVideoURL;

                //sever sponsorship
                string serverVideoURL = null;
                string serverSponsorAudioURL = null;


                m_sponsorhipDI = getSponsorship(true, false);
                //set sponsor response values
                serverSponsorAudioURL = m_sponsorhipDI.getField(Advertisement.FIELD_AUDIO_URL);
                serverVideoURL = m_sponsorhipDI.getField(Advertisement.FIELD_VIDEO_URL);
                bool isServerSponsorshipAudioURLEmpty = StringUtils.isEmpty(serverSponsorAudioURL);

                bool isServerSponsorshipVideoURLEmpty = StringUtils.isEmpty(serverVideoURL);

                bool isUserSettingsSponsorhipAudioURLEmpty = StringUtils.isEmpty(userSettingsSponsorhipAudioURL);
                bool isUserSettingsSponsorhipVideoURLEmpty = StringUtils.isEmpty(userSettingsSponsorhipVideoURL);

                //update user settings sponsorhip 
                if (isServerSponsorshipAudioURLEmpty)
                {
                    userSettings.SponsorshipAudioURL = "";
                }
                else
                {
                    userSettings.SponsorshipAudioURL = serverSponsorAudioURL;
                }
                if (isServerSponsorshipVideoURLEmpty)
                {
                    userSettings.SponsorshipVideoURL = "";
                }
                else
                {
                    userSettings.SponsorshipVideoURL = serverVideoURL;
                }
                // The caller passes true after the sponsorship id changed.
                if (isToDeletePreviousFilesWithoutCondition)// if user logo has changed
                {
                    checkGetAudio = 1;
                    checkGetVideo = 1;
                }
                else
                {
                    // A URL match alone is not enough: a missing local file also forces a reload.
                    if (!isServerSponsorshipAudioURLEmpty)
                    {
                        if (!serverSponsorAudioURL.Equals(userSettingsSponsorhipAudioURL, StringComparison.OrdinalIgnoreCase) || !StorageManager.getInstance().isSponsorshipAudioExists())
                        {
                            checkGetAudio = 1;
                        }
                    }
                    else
                    {
                        if (!isUserSettingsSponsorhipAudioURLEmpty)
                        {
                            checkGetAudio = 2;
                        }

                    }
                    if (!isServerSponsorshipVideoURLEmpty)
                    {
                        if (!serverVideoURL.Equals(userSettingsSponsorhipVideoURL, StringComparison.OrdinalIgnoreCase) || !StorageManager.getInstance().isSponsorshipVideoExists())
                        {
                            checkGetVideo = 1;
                        }
                    }
                    else
                    {
                        if (!isUserSettingsSponsorhipVideoURLEmpty)
                        {
                            checkGetVideo = 2;
                        }

                    }
                }


                switch (checkGetAudio)
                {
                    //delete previous files
                    case 1:
                        // The old audio URL is kept for later deletion only when its file name, as
                        // extracted by StorageManager, differs from the new one's.
                        if (!StringUtils.isEmpty(userSettingsSponsorhipAudioURL))
                        {
                            if (!StorageManager.getInstance().extractFileNameFromURL(userSettingsSponsorhipAudioURL).Equals(StorageManager.getInstance().extractFileNameFromURL(serverSponsorAudioURL), StringComparison.OrdinalIgnoreCase))
                            {
                                previousSponsorshipSoundURLToBeDeleted = userSettingsSponsorhipAudioURL;
                            }
                            StorageManager.getInstance().deleteSponsorshipAudioVideo(userSettingsSponsorhipAudioURL);
                        }
                        if (!isServerSponsorshipAudioURLEmpty)
                        {
                            AudioManager.getInstance(this).loadFileFromServer(serverSponsorAudioURL, 6);
                        }
                        break;
                    case 2:
                        previousSponsorshipSoundURLToBeDeleted = userSettingsSponsorhipAudioURL;
                        StorageManager.getInstance().deleteSponsorshipAudioVideo(userSettingsSponsorhipAudioURL);
                        break;
                }


                switch (checkGetVideo)
                {
                    //delete previous files
                    case 1:
                        StorageManager.getInstance().deleteSponsorshipAudioVideo(userSettingsSponsorhipVideoURL);
                        if (!isServerSponsorshipVideoURLEmpty)
                        {
                            AudioManager.getInstance(this).loadFileFromServer(serverVideoURL, 7);
                        }
                        break;
                    case 2:
                        StorageManager.getInstance().deleteSponsorshipAudioVideo(userSettingsSponsorhipVideoURL);
                        break;
                }


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds a POI request around the last known position, with the criteria string in NAV_ID,
        /// the MIME format in PHONE, and the default country, state and advertise provider. Callers
        /// pass poiMode 8 for sponsorship and 9 for ads.
        /// </summary>
        public void addNewSponsorshipAdvertisementRequest(string llpHeaderMode, int poiMode, int commRequestType)
        {
            if (lastSearchData == null)
            {
                lastSearchData = new ProviderData(userSettings.AdvertiseProviderId);
            }
            PoiItem poiItem = new PoiItem();
            Coord eveThis = getLastCoordForCalc();
            getAdvertisementManager().setRequestCoordinate(eveThis);
            poiItem.setCoordinate(eveThis);
            // An ads request also resets the arrival state and refreshes the menu button before it
            // is sent.
            if (commRequestType == CommRequest.COMM_REQUEST_CODE_ADVERTISEMENT)
            {
                getAdvertisementManager().resetArrival();
                MainFSM.getInstance().updateAdsMainMenuButton();
                getAdvertisementManager().setRequestCoordinate(eveThis);
            }

            // The criteria string has no report fields here; reports build it with bIsReport true.
            poiItem.setField(GeoItem.NAV_ID, getAdvertisementCriteriaName(false, llpHeaderMode));
            poiItem.setField(GeoItem.PHONE, LLPManager.RESPONSE_FORMAT_TYPE_MIME);
            poiItem.setField(LLPManager.FIELD_COUNTRY, userSettings.DefaultCountry);
            poiItem.setStateKey(userSettings.DefaultStateKey);
            poiItem.setField(GeoItem.PROVIDER_ID, userSettings.AdvertiseProviderId);
            lastSearchData.setOtherInformationQuery(poiItem);
            infoExtendedSearchMiniSessionId = getNextMiniSession();
            CommRequest request = llpManager.addPoiRequest(lastSearchData, poiMode, infoExtendedSearchMiniSessionId);
            request.setCode((int)commRequestType);
            comm.addRequest(request);
        }

        public string getAdvertisementCriteriaName(bool bIsReport, string llpHeaderMode)
        {
            // Builds a ;-separated parameter string. Example without report, mode ";Mode=Ads",
            // brand 2, functionality 5, language en: application field and id, then
            // ;Mode=Ads;BrandId=2;Functionality=5;Language=en;PhoneType= and the device id. A
            // report adds ClientName (the user name, else the MSISDN), State, and a Guid created
            // once and reused.
            StringBuilder sb = new StringBuilder();

            sb.Append(LLPManager.FIELD_APPLICATION_ID);
            sb.Append(Version.getApplicationId());
            if (bIsReport)
            {
                sb.Append(";ClientName=");
                string username = userSettings.UserName;
                if (username != null)
                {
                    sb.Append(username);
                }
                else
                {
                    sb.Append(userSettings.getMsisdn());
                }
                sb.Append(";State=");
                sb.Append(userSettings.DefaultStateKey);
                if (reportGUID == null)
                {
                    reportGUID = StringUtils.createGUID();
                }
                sb.Append(";Guid=");
                sb.Append(reportGUID);
            }
            sb.Append(llpHeaderMode);
            sb.Append(";BrandId=");
            sb.Append(userSettings.BrandId);
            sb.Append(";Functionality=");
            sb.Append(functionality);
            sb.Append(";Language=");
            sb.Append(userSettings.getLanguageEncoding());
            sb.Append(";PhoneType=");
            if (!StringUtils.isEmpty(Version.getDeviceId()))
            {
                sb.Append(Version.getDeviceId());
            }
            else
            {
                sb.Append("");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates the record on demand when createIfNotExists is set, or resets an existing one
        /// when resetIfExists is set. It may return null if neither applies.
        /// </summary>
        public Advertisement getSponsorship(bool createIfNotExists, bool resetIfExists)
        {
            if (m_sponsorhipDI == null)
            {
                if (createIfNotExists)
                {
                    m_sponsorhipDI = new Advertisement((byte)LLPManager.RESPONSE_FORMAT_TYPE_SPONSORSHIP);
                }
            }
            else if (resetIfExists)
            {
                m_sponsorhipDI.reset();
            }
            return m_sponsorhipDI;
        }

        /// <summary>
        /// Created on first use; the instance is never replaced.
        /// </summary>
        public AdvertisementManager getAdvertisementManager()
        {
            if (advertisementManager == null)
            {
                advertisementManager = new AdvertisementManager();
            }
            return advertisementManager;
        }

        /// <summary>
        /// Empty reports are not sent. With waitForResponseOrTimeout set, the closing state becomes
        /// 1, so timerTaskTick waits for the reply.
        /// </summary>
        public void addNewReportRequest(string report, bool waitForResponseOrTimeout)
        {
            if (!StringUtils.isEmpty(report))
            {
                comm.addRequest(llpManager.buildReportRequest(report));
                if (waitForResponseOrTimeout)
                {
                    sendReportRequestTime = System.Environment.TickCount;
                    reportInProcess = true;
                    waitForFinalReportResponseOrTimeout = 1;
                }

            }
        }

        /**
         * Builds the report request body without the server and LLP header.
         */
        public string buildHeaderForNewReportRequest(Report[] arrayOfReport)
        {
            // The format is the count, followed by #index# and each report's LLP text: two reports
            // give "2#1#<r1>#2#<r2>". Null or empty input gives null.
            if (arrayOfReport != null)
            {
                int arrayLenghth;
                if ((arrayLenghth = arrayOfReport.Length) > 0)
                {
                    string actualReports = "";
                    for (int i = 0; i < arrayLenghth; i++)
                    {
                        string correctOrder = "#" + (i + 1) + "#";
                        actualReports = actualReports + correctOrder + arrayOfReport[i].getReportLlp();
                    }
                    // the leading count indicates how many reports are sent.
                    return arrayLenghth + actualReports;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns whether a request was queued; startClosingSequence closes at once when it was
        /// not.
        /// </summary>
        public bool sendAdvertisementReport(Report[] reportToSend, bool waitForResponseOrTimeout)
        {
            bool isReportSentToServer = false;
            if (reportToSend != null)
            {
                string header = buildHeaderForNewReportRequest(reportToSend);
                if (header != null)
                {
                    addNewReportRequest(header, waitForResponseOrTimeout);
                    isReportSentToServer = true;
                }
            }

            return isReportSentToServer;
        }

        /// <summary>
        /// Rebuilds the sponsorship record from stored settings, resetting an existing one, so
        /// handleSponsorship can compare against it.
        /// </summary>
        private void setSponsorshipFromRMS()
        {
            if (IsSponsorshipSupported)
            {
                Advertisement sponsorshipDI = getSponsorship(true, true);
                sponsorshipDI.setField(Advertisement.FIELD_SPONSORSHIP_ID, userSettings.SponsorshipId);
                sponsorshipDI.setField(Advertisement.FIELD_PROVIDER_ID, userSettings.AdvertiseProviderId);
                sponsorshipDI.setField(Advertisement.FIELD_NAME, userSettings.SponsorshipName);
                sponsorshipDI.setField(Advertisement.FIELD_PHONE, userSettings.SponsorshipPhone);
                sponsorshipDI.setField(Advertisement.FIELD_BROWSE_URL, userSettings.SponsorshipBrowseURL);
                sponsorshipDI.setField(Advertisement.FIELD_VIDEO_URL, userSettings.SponsorshipVideoURL);
                sponsorshipDI.setField(Advertisement.FIELD_AUDIO_URL, userSettings.SponsorshipAudioURL);
                sponsorshipDI.setField(Advertisement.FIELD__PORTRAIT_SPONSORSHIP_URL, userSettings.SponsorshipLogoURL_portrait);
                sponsorshipDI.setField(Advertisement.FIELD__LANDSCAPE_SPONSORSHIP_URL, userSettings.SponsorshipLogoURL_landscape);
            }
        }

        public void addAdvertisementOnMapItem(OnMapImage item)
        {
            adsOnMapItems.Add(item);
        }

        public void eraseAllAdsOnMapPins()
        {
            if (adsOnMapItems != null)
            {
                adsOnMapItems.Clear();
            }
        }

        /// <summary>
        /// The system message comes first, then the sponsorship message. An empty value or "No
        /// resource" moves on to the next, and null is returned when neither is usable.
        /// </summary>
        public string getServerMessage()
        {
            string message = userSettings.getSystemMessage();
            if (string.IsNullOrEmpty(message) || "No resource".Equals(message))
            {
                message = userSettings.SponsorshipMessage;
            }
            if (string.IsNullOrEmpty(message) || "No resource".Equals(message))
            {
                return null;
            }
            return message;
        }

        /// <summary>
        /// Stores the server feature flags. A change in speed-trap permission notifies the screens.
        /// Losing real-time traffic switches a real-time route type back to regular.
        /// </summary>
        public void setFunctionalityData(bool isSms, bool isAds, bool isSpeedTrap, bool isRtti, bool isWeather, bool isTbt)
        {
            this.isFunctionalityArrived = true;
            this.isSms = isSms;
            this.isAds = !isAds;
            bool wasSpeedTrapOn = this.isSpeedTrap;
            this.isSpeedTrap = isSpeedTrap;
            if (wasSpeedTrapOn != this.isSpeedTrap)
            {
                m_Form1.CommNotify(new ParsedResponse(LLPManager.Response.NOTIFY_SPEED_TRAP_PERMISSION));
            }
            this.isRtti = isRtti;
            if (!isRtti)
            {
                if (userSettings.RouteType == Consts.ROUTE_TYPE_REAL_TIME_TRAFFIC)
                {
                    userSettings.RouteType = Consts.ROUTE_TYPE_REGULAR;
                }
            }

            this.isWeather = isWeather;
            this.isTbt = isTbt;
        }

        /// <summary>
        /// Index of a cached trap with the same coordinate and azimuth, or Consts.NON_EXISTING when
        /// none matches.
        /// </summary>
        private int getSpeeditemPositionInMapSpeedTrapItems(SpeedTrapItem speedTrapItemsFromServer)
        {
            int numOfCurrentItems = mapSpeedTrapItems.Count;
            bool founded = false;
            int numberOfCurrentItem = 0;
            while (!founded && numberOfCurrentItem < numOfCurrentItems)
            {
                SpeedTrapItem currentItem = (SpeedTrapItem)mapSpeedTrapItems[numberOfCurrentItem];
                if (currentItem.Coordinate.compare(speedTrapItemsFromServer.Coordinate))
                {
                    if (currentItem.Azimuth == speedTrapItemsFromServer.Azimuth)
                    {
                        founded = true;
                    }
                    else
                    {
                        numberOfCurrentItem++;
                    }
                }
                else
                {
                    numberOfCurrentItem++;
                }
            }
            if (founded)
            {
                return numberOfCurrentItem;
            }
            return Consts.NON_EXISTING;
        }

        /// <summary>
        /// Merges traps into the map cache. A matching entry is moved to the end, and when the
        /// cache is full the oldest entry (index 0) is dropped first. Example with a cap of 3
        /// holding [A, B, C] and a new D: A is removed, giving [B, C, D].
        /// </summary>
        private void addMapSpeedTrapItems(SpeedTrapItem[] speedTrapItemsFromServer)
        {
            if (speedTrapItemsFromServer != null)
            {
                int numOfRequestItems = speedTrapItemsFromServer.Length;
                for (int i = 0; i < numOfRequestItems; i++)
                {
                    if (mapSpeedTrapItems == null)
                    {
                        mapSpeedTrapItems = new ArrayList();
                    }
                    int locationOfItemInCurrent = getSpeeditemPositionInMapSpeedTrapItems(speedTrapItemsFromServer[i]);
                    if (locationOfItemInCurrent != Consts.NON_EXISTING)
                    {
                        mapSpeedTrapItems.RemoveAt(locationOfItemInCurrent);
                    }
                    // The cap is checked before each add, so the cache never holds more than
                    // Consts.MAX_MAP_SPEED_TRAPS_IN_CACHE entries.
                    if (mapSpeedTrapItems.Count >= Consts.MAX_MAP_SPEED_TRAPS_IN_CACHE)
                    {
                        mapSpeedTrapItems.RemoveAt(0);
                    }
                    mapSpeedTrapItems.Add(speedTrapItemsFromServer[i]);

                }
            }
        }

        /// <summary>
        /// One structure per search kind, created on first use. Unknown kinds return null.
        /// </summary>
        public YpPoiWpDataStructure getPoiOrYpOrWpDataStructure(int typeOfSearch)
        {
            switch (typeOfSearch)
            {
                case ProviderData.THIS_SCREEN_POI_SEARCH:
                    if (poiDataStructure == null)
                    {
                        poiDataStructure = new YpPoiWpDataStructure(typeOfSearch);
                    }
                    return poiDataStructure;
                case ProviderData.THIS_SCREEN_YP_SEARCH:
                    if (ypDataStructure == null)
                    {
                        ypDataStructure = new YpPoiWpDataStructure(typeOfSearch);
                    }
                    return ypDataStructure;
                case Consts.WP_SCREEN_ID:
                    if (whitePagesDataStructure == null)
                    {
                        whitePagesDataStructure = new YpPoiWpDataStructure(typeOfSearch);
                    }
                    return whitePagesDataStructure;

            }
            return null;
        }

        /// <summary>
        /// Sorts providers by country when the brand asks for it, then rebuilds all three
        /// structures so they pick up the new provider list.
        /// </summary>
        public void refreshSearchProviders()
        {
            if (userSettings.getIsSortProvidersByCountry() == 1)
            {
                userSettings.sortYpProvidersByCountry();
            }
            poiDataStructure = new YpPoiWpDataStructure(ProviderData.THIS_SCREEN_POI_SEARCH);
            ypDataStructure = new YpPoiWpDataStructure(ProviderData.THIS_SCREEN_YP_SEARCH);
            whitePagesDataStructure = new YpPoiWpDataStructure(Consts.WP_SCREEN_ID);
        }

        /*
        * The SMS looks like: LNT#1#34.439029#31.758934 or LNT#2#34.439029#31.758934
        * type 1 - show item from SMS, type 2 - route to destination, type 3 - authentication (LNT#3#username#password)
        */
        private void parseSMS(string message)
        {
            // Type 1 shows the location, type 2 sets it as the route destination and opens the
            // route screen, and type 3 logs in with the given credentials when exactly four fields
            // are present. Any parse error is swallowed, so a bad message is dropped.
            try
            {
                if (StringUtils.isEmpty(message))
                {
                    return;
                }
                // Token 0 is the prefix and is not checked here; the type is token 1.
                string[] messageArr = StringUtils.tokenizeStringByDelimeter(message, '#');
                if (messageArr == null || messageArr.Length == 0)
                {
                    return;
                }
                int i = 1;
                // A non-numeric type throws, and the catch drops the message.
                int type = int.Parse(messageArr[i]);
                switch (type)
                {
                    case 1: //SMS request
                        geoItemFromSms = parseSMSForCoords(messageArr);
                        if (geoItemFromSms == null)
                        {
                            return;
                        }
                        AudioManager.getInstance(this).add(CommRequest.MINOR_ERROR_SERVER_DOWN);
                        MainFSM.getInstance().switchScreen(MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS);
                        break;
                    case 2: //destination
                        destGeoItem = parseSMSForCoords(messageArr);
                        if (destGeoItem == null)
                        {
                            return;
                        }
                        AudioManager.getInstance(this).add(CommRequest.MINOR_ERROR_SERVER_DOWN);
                        MainFSM.getInstance().switchScreen(MainFSM.SCREENS.SCREEN_ROUTE);
                        break;

                    case 3:
                        int usernameIndex = 2;
                        int passwordIndex = 3;
                        // Type 3 saves the current functionality so the reply can be reported as
                        // an upgrade.
                        if (messageArr.Length == 4 && !(StringUtils.isEmpty(messageArr[usernameIndex]) || StringUtils.isEmpty(messageArr[passwordIndex])))
                        {
                            addNewAuthRequest(messageArr[usernameIndex], messageArr[passwordIndex], true);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps a provider type to its server flag and provider id. Types without a provider id use
        /// "-2", which passes the id check. EXISTING means enabled, NOT_EXISTING means disabled,
        /// and NON_EXISTING means the provider id is empty or "-1".
        /// </summary>
        public int isFunctionalitySupported(int providerType)
        {
            bool isFunctionalEnabledByServer = false;
            string providerId = "-2";
            switch (providerType)
            {
                case Version.PROVIDER_TYPE_TBT:
                    isFunctionalEnabledByServer = isTbt;
                    break;

                case Version.PROVIDER_TYPE_WEATHER:
                    providerId = userSettings.WeatherProviderId;
                    isFunctionalEnabledByServer = isWeather;
                    break;

                case Version.PROVIDER_TYPE_RTTI:
                    isFunctionalEnabledByServer = isRtti;
                    break;

                case Version.PROVIDER_TYPE_SPEED_TRAPS:
                    providerId = userSettings.SpeedTrapProviderId;
                    isFunctionalEnabledByServer = isSpeedTrap;
                    break;

                case Version.PROVIDER_TYPE_ADVERTISE:
                    providerId = userSettings.AdvertiseProviderId;
                    isFunctionalEnabledByServer = isAds;
                    break;

                case Version.PROVIDER_TYPE_SMS:
                    isFunctionalEnabledByServer = isSms;
                    break;
            }
            return determineFunctionalityExistance(isFunctionalEnabledByServer, providerId);
        }

        /// <summary>
        /// The provider id check comes before the server flag, so a brand without that provider
        /// always gets NON_EXISTING.
        /// </summary>
        private int determineFunctionalityExistance(bool functionStatus, string providerId)
        {
            int result = Consts.NON_EXISTING;
            if (!StringUtils.isEmpty(providerId) && !providerId.Equals("-1"))
            {
                if (functionStatus)
                {
                    result = Consts.EXISTING;
                }
                else
                {
                    result = Consts.NOT_EXISTING;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null unless SMS is allowed both in settings and by the server. Field 2 is
        /// longitude and field 3 latitude, parsed with the app's number format and converted to
        /// UTM. Field 4 becomes the nickname, and the item is marked ItemFromSms.
        /// </summary>
        private GeoItem parseSMSForCoords(string[] messageArr)
        {
            GeoItem geoItem = null;
            if (userSettings.IsAllowSms == 0 || isFunctionalitySupported(Version.PROVIDER_TYPE_SMS) != 1)
            {
                return null;
            }
            // Example: LNT#1#10.5#20.25#Home gives longitude 10.5, latitude 20.25 and nickname
            // Home.
            double lon = double.Parse(messageArr[2], Consts.RenvavoNumberFormat);
            double lat = double.Parse(messageArr[3], Consts.RenvavoNumberFormat);
            long[] values = new long[5];
            // The converter fills east, north, zone and a hemisphere flag, where 1 means north.
            LocationConverter.LL_To_UTM(lon, lat, values, 0);
            Coord crd = new Coord();
            crd.East = (int)values[0];
            crd.North = (int)values[1];
            crd.setZone((byte)values[2]);
            crd.setNorthHalf(values[3] == 1);
            geoItem = new GeoItem();
            geoItem.setCoordinate(crd);
            geoItem.setFavoriteNick(messageArr[4]);
            geoItem.setSystemObjectDescription("ItemFromSms");
            return geoItem;
        }
        public string FavoriteMessage
        {
            get { return favoriteMessage; }
            set { favoriteMessage = value; }
        }

        public int SelectedResultIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; }
        }

        public int SelectedRouteResultIndex
        {
            get { return selectedRouteItemIndex; }
            set { selectedRouteItemIndex = value; }
        }

        public bool IsOrangeTheme
        {
            get { return isOrangeTheme; }
        }

        /// <summary>
        /// On success, settings are saved; when functionality changed and this is not the retry
        /// after a failure, an upgrade-success message is shown and the screens are rebuilt. On
        /// failure with a changed functionality, an upgrade-failed message is shown and, when
        /// credentials are stored, a retry login is sent without saving functionality.
        /// </summary>
        public void handleAuthenticationResponse(string username, string password, int responseType)
        {
            if (responseType == Version.LLP_RESPONSE_AUTHENTICATION)
            {
                if (isAuthenticated == 1)
                {
                    StorageManager.getInstance().saveUserSettings(userSettings);
                    // The retry's success only clears the failure flag, so the user sees the
                    // failure message and no success message.
                    if (!isSmsAuthenticationFailed && prevFunctionality != functionality)
                    {
                        AudioManager.getInstance(this).add(CommRequest.MINOR_ERROR_SERVER_DOWN);
                        m_Form1.CurrentScreenManager.screen.setMessage(AmazeDictionary.get("MsgUpgradeWasSuccessfullyDone"), 1, 1, MainFSM.SCREENS.ALL_SCREENS, false);
                        m_Form1.freeScreenManagers(2);
                        m_Form1.switchScreen(m_Form1.CurrentScreenId, true);
                    }
                    else
                    {
                        isSmsAuthenticationFailed = false;
                    }
                }
                else if (prevFunctionality != functionality)
                {
                    AudioManager.getInstance(this).add(CommRequest.MINOR_ERROR_SERVER_DOWN);
                    m_Form1.CurrentScreenManager.screen.setMessage(AmazeDictionary.get("MsgUpgradeWasNotSuccessfullyDone"), 1, new AmazeDataObject(AmazeDictionary.get("BOk"), 0), null, MainFSM.SCREENS.ALL_SCREENS);
                    // The retry passes false, so prevFunctionality becomes NON_EXISTING and the
                    // retry's reply is compared against that.
                    if (!StringUtils.isEmpty(userSettings.UserName) && !StringUtils.isEmpty(userSettings.Password))
                    {
                        isSmsAuthenticationFailed = true;
                        addNewAuthRequest(userSettings.UserName, userSettings.Password, false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same key as mapResourceBrandIndexToKey: state NY with brand 2 gives
        /// PREMIUM_SERVICES_NY_2. Call it after the default state changes.
        /// </summary>
        public void updateHashResourceIdKeyOfPremuim()
        {
            m_hashResourceIdKey[LLPManager.LLP_RESOURCE_PREMIUM] = "PREMIUM_SERVICES_" + userSettings.DefaultStateKey + "_" + userSettings.BrandId;
        }

        /// <summary>
        /// Builds the hash from the stored lines through the dictionary parser and notifies the
        /// screens. Empty input or a failure leaves it null.
        /// </summary>
        private void parseProvisionAndPremium(string[] premiumData)
        {
            try
            {
                if (premiumData == null || premiumData.Length == 0)
                {
                    provisionAndPremiumHash = null;
                    return;
                }
                provisionAndPremiumHash = new Hashtable();
                AmazeDictionary.getInstance().parseDictionary(premiumData, provisionAndPremiumHash);
                m_Form1.CommNotify(new ParsedResponse(LLPManager.Response.NOTIFY_PREMIUM_PARSED));
            }
            catch (Exception)
            {
                provisionAndPremiumHash = null;
            }
        }

        /// <summary>
        /// Parses the provisioning or premium resource into the hash, tags it with
        /// PROV_PREM_RESOURCE_ID and saves the text with that tag appended, so a restart knows
        /// where it came from.
        /// </summary>
        private void parseProvisionAndPremium(int resourceID)
        {
            try
            {
                string premiumLLPResource = (string)m_hashResourceIdVal[resourceID];

                // A missing value or "No resource" leaves the current hash as it is.
                if (StringUtils.isEmpty(premiumLLPResource) || premiumLLPResource.Equals("No resource"))
                {
                    provisionDataRequestedParsedIsFinished = true;
                    return;
                }
                if (provisionAndPremiumHash == null)
                {
                    provisionAndPremiumHash = new Hashtable();
                }
                // Parsing clears the hash first, so the tag is added fresh each time.
                if (parseResourcesToHashtable(premiumLLPResource, provisionAndPremiumHash))
                {
                    provisionAndPremiumHash.Add("PROV_PREM_RESOURCE_ID", resourceID + "");
                    premiumLLPResource = premiumLLPResource + "\nPROV_PREM_RESOURCE_ID=" + resourceID;

                    StorageManager.getInstance().savePremiumData(premiumLLPResource);
                }
                m_Form1.CommNotify(new ParsedResponse(LLPManager.Response.NOTIFY_PREMIUM_PARSED));
            }
            catch (Exception)
            {
                provisionAndPremiumHash = null;
            }
            // The finished flag is set on every path except the early return, where it is set
            // before returning.
            provisionDataRequestedParsedIsFinished = true;
        }

        /// <summary>
        /// Checks whether the provision/premium hash holds data of the given resource ID.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public bool isProvisionDataInHash(int resourceId)
        {
            // True when the stored tag matches resourceId, e.g. tag "12" with 12. A non-string tag
            // also counts as a match.
            if (provisionAndPremiumHash == null)
            {
                return false;
            }
            object obj = provisionAndPremiumHash["PROV_PREM_RESOURCE_ID"];
            if (obj == null)
            {
                return false;
            }
            // A tag that is not a number throws from int.Parse.
            if (obj is string && (int.Parse((string)obj) != resourceId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when a browse button exists together with a browse URL or a phone number stored
        /// under the literal key "phone".
        /// </summary>
        public bool isPremiumByOtherPaymentExistOrProvisionExist()
        {
            //check if there are values returned, link button exists, and link or phone exists
            if (provisionAndPremiumHash == null)
            {
                return false;
            }
            string linkButton = (string)provisionAndPremiumHash[AmazeDictionary.KEY_BROWSE_BUTTON];
            string link = (string)provisionAndPremiumHash[AmazeDictionary.KEY_BROWSE_URL];
            string phoneNumber = (string)provisionAndPremiumHash["phone"];

            if (!StringUtils.isEmpty(linkButton) && (!StringUtils.isEmpty(link) || !StringUtils.isEmpty(phoneNumber)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs the premium SMS button plus at least one complete set of button, message, word and
        /// number for subscribe, unsubscribe or retrieve password.
        /// </summary>
        public bool isPremiumBySmsExist()
        {
            if (provisionAndPremiumHash == null)
            {
                return false;
            }
            string smsButton = (string)provisionAndPremiumHash[AmazeDictionary.KEY_PREMIUM_SMS_BUTTON];
            string subscribeSMSButton = (string)provisionAndPremiumHash[AmazeDictionary.KEY_SUBSCRIBE_SMS_BUTTON];
            string subscribeSMSMessage = (string)provisionAndPremiumHash[AmazeDictionary.KEY_SUBSCRIBE_SMS_MESSAGE];
            string subscribeSMSWord = (string)provisionAndPremiumHash[AmazeDictionary.KEY_SUBSCRIBE_SMS_WORD];
            string subscribeSMSNumber = (string)provisionAndPremiumHash[AmazeDictionary.KEY_SUBSCRIBE_SMS_NUMBER];

            string unsubscribleSMSButton = (string)provisionAndPremiumHash[AmazeDictionary.KEY_UNSUBSCRIBE_SMS_BUTTON];
            string usubscribleSMSMessage = (string)provisionAndPremiumHash[AmazeDictionary.KEY_UNSUBSCRIBE_SMS_MESSAGE];
            string usubscribleSMSWord = (string)provisionAndPremiumHash[AmazeDictionary.KEY_UNSUBSCRIBE_SMS_WORD];
            string unsubscribleSMSNumber = (string)provisionAndPremiumHash[AmazeDictionary.KEY_UNSUBSCRIBE_SMS_NUMBER];

            string retrievePasswordSMSButton = (string)provisionAndPremiumHash[AmazeDictionary.KEY_RETRIEVE_PASSWORD_SMS_BUTTON];
            string retrievePasswordSMSMessage = (string)provisionAndPremiumHash[AmazeDictionary.KEY_RETRIEVE_PASSWORD_SMS_MESSAGE];
            string retrievePasswordSMSWord = (string)provisionAndPremiumHash[AmazeDictionary.KEY_RETRIEVE_PASSWORD_SMS_WORD];
            string retrievePasswordSMSNumber = (string)provisionAndPremiumHash[AmazeDictionary.KEY_RETRIEVE_PASSWORD_SMS_NUMBER];

            if (!StringUtils.isEmpty(smsButton))
            {
                if (((!StringUtils.isEmpty(subscribeSMSButton) && !StringUtils.isEmpty(subscribeSMSMessage) && !StringUtils.isEmpty(subscribeSMSWord) && !StringUtils.isEmpty(subscribeSMSNumber)) ||
                    (!StringUtils.isEmpty(unsubscribleSMSButton) && !StringUtils.isEmpty(usubscribleSMSMessage) && !StringUtils.isEmpty(usubscribleSMSWord) && !StringUtils.isEmpty(unsubscribleSMSNumber)) ||
                    (!StringUtils.isEmpty(retrievePasswordSMSButton) && !StringUtils.isEmpty(retrievePasswordSMSMessage) && !StringUtils.isEmpty(retrievePasswordSMSWord) && !StringUtils.isEmpty(retrievePasswordSMSNumber))))
                {
                    return true;
                }
            }
            return false;
        }

        //An existing link and an existing link's button.
        public bool isLinkInPremiumByOtherPaymentExistOrProvisionExist()
        {
            // Needs both the browse button and its URL.
            if (provisionAndPremiumHash == null)
            {
                return false;
            }
            string linkButton = (string)provisionAndPremiumHash[AmazeDictionary.KEY_BROWSE_BUTTON];
            string link = (string)provisionAndPremiumHash[AmazeDictionary.KEY_BROWSE_URL];

            if (!StringUtils.isEmpty(linkButton) && !StringUtils.isEmpty(link))
            {
                return true;
            }
            return false;
        }
        //Where a phone number button and a phone number exist.
        public bool isCallingInPremiumByOtherPaymentExistOrProvisionExist()
        {
            // Needs both the calling-pay button and its phone number.
            if (provisionAndPremiumHash == null)
            {
                return false;
            }
            string linkButton = (string)provisionAndPremiumHash[AmazeDictionary.KEY_CALLING_PAY_BUTTON];
            string linkPhoneNumber = (string)provisionAndPremiumHash[AmazeDictionary.KEY_CALLING_PAY_PHONE_NUMBER];

            if (!StringUtils.isEmpty(linkButton) && !StringUtils.isEmpty(linkPhoneNumber))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any non-empty message entry counts.
        /// </summary>
        public bool isMessageInPremiumOrProvision()
        {
            if (provisionAndPremiumHash == null)
            {
                return false;
            }
            string message = (string)provisionAndPremiumHash[AmazeDictionary.KEY_MESSAGE];

            if (!StringUtils.isEmpty(message))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when any purchase option exists: link, call or SMS.
        /// </summary>
        public bool isSubscribeUnsubscribeButtonsConditionsExist()
        {
            return (isLinkInPremiumByOtherPaymentExistOrProvisionExist() || isCallingInPremiumByOtherPaymentExistOrProvisionExist() || isPremiumBySmsExist());
        }

        public void setSubscribeByWap(bool isSubscribeByWap)
        {
            this.isSubscribeByWap = isSubscribeByWap;
        }

        public void setSubscribeOrUnsubscribeOrRetrieve(int subscribeOrUnsubscribe)
        {
            this.isSubscribeOrUnsubscribeOrRetrieve = subscribeOrUnsubscribe;
        }

        /// <summary>
        /// Shown once from timerTaskTick, 120 000 ms after the SMS. It picks the follow-up text for
        /// the last action and shows it only when that text is non-empty.
        /// </summary>
        public void afterSubscribeAndUnsubscribe()
        {
            isSubscribeAndUnsubscribeBySms = false;
            string messageText;
            switch (isSubscribeOrUnsubscribeOrRetrieve)
            {
                case Consts.SUBSCRIBE_BUTTON:
                    messageText = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_AFTER_SUBSCRIBE_MESSAGE, false);
                    break;
                case Consts.UNSUBSCRIBE_BUTTON:
                    messageText = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_AFTER_UNSUBSCRIBE_MESSAGE, false);
                    break;
                case Consts.RETRIEVE:
                    messageText = StringUtils.getStringFromHash(provisionAndPremiumHash, AmazeDictionary.KEY_AFTER_RETRIEVE_PASSWORD_MESSAGE, false);
                    break;
                default:
                    messageText = "";
                    break;
            }
            if (!StringUtils.isEmpty(messageText))
            {
                m_Form1.getCurrentScreenManager().screen.setMessage(messageText, 0, null, new AmazeDataObject(AmazeDictionary.get("BOk"), 0), MainFSM.SCREENS.ALL_SCREENS);
            }
        }

        /// <summary>
        /// Setting this starts the 120 000 ms follow-up countdown checked in timerTaskTick,
        /// measured from setTimeTheUserSendTheSms.
        /// </summary>
        public void setSubscribeAndUnsubscribeBySms(bool isSubscribeAndUnsubscribeBySms)
        {
            this.isSubscribeAndUnsubscribeBySms = isSubscribeAndUnsubscribeBySms;
        }

        public void setTimeTheUserSendTheSms(long timeTheUserSendTheSms)
        {
            this.timeTheUserSendTheSmsInMsecs = timeTheUserSendTheSms;
        }

        /// <summary>
        /// Called early when initialization starts: loads the stored premium data.
        /// </summary>
        /// <returns></returns>
        public bool initPremiumHashFromRMS()
        {
            // Returns false and leaves the hash untouched when nothing is stored.
            string[] premiumData = StorageManager.getInstance().getPremiumData();
            if (premiumData == null || premiumData.Length == 0)
            {
                return false;
            }
            parseProvisionAndPremium(premiumData);
            return true;
        }

        /// <summary>
        /// The shop needs premium data, not provisioning data, that offers purchase options or a
        /// message.
        /// </summary>
        public bool isAmazeShopEnabled()
        {
            return (isProvisionDataInHash(LLPManager.LLP_RESOURCE_PREMIUM) && (isSubscribeUnsubscribeButtonsConditionsExist() || isMessageInPremiumOrProvision()));
        }

        /// <summary>
        /// Runs the communication watchdog periodically.
        /// </summary>
        /// <param name="currTime"></param>
        private void checkComm(long currTime)
        {
            // lastCommCheck starts at 0, so the watchdog first runs once TickCount exceeds the
            // interval, and then at most once per interval.
            if (comm != null && currTime - lastCommCheck > Comm.TIME_BETWEEN_CHECKS)
            {
                comm.runWatchDog();
                lastCommCheck = currTime;
            }
        }

        /// <summary>
        /// Converts the on-page selection into an absolute index: page start 20 with selection 3
        /// gives 23. It needs a last search.
        /// </summary>
        public int getRealResultIndex()
        {
            ProviderData searchData = getLastSearchData();
            searchData.getResultList();
            int from = searchData.getFrom();
            searchData.getTo();
            searchData.getTotal();

            return from + SelectedResultIndex;
        }

        /// <summary>
        /// The same conversion for route results, which needs a last route search.
        /// </summary>
        public int getRealRouteResultIndex()
        {
            ProviderData searchData = getLastRouteSearchData();
            searchData.getResultList();
            int from = searchData.getFrom();
            searchData.getTo();
            searchData.getTotal();

            return from + SelectedRouteResultIndex;
        }



        /// <summary>
        /// Shows an OK/No prompt with the text stored under messagePremium. The two buttons carry
        /// the given codes. No text means no prompt.
        /// </summary>
        public void handleSubscribeAndUnsubscribePremiumBySms(string messagePremium, int buttonAccept, int buttonNotAccept)
        {
            string message = (string)StringUtils.getStringFromHash(provisionAndPremiumHash, messagePremium, false);
            if (!StringUtils.isEmpty(message))
            {
                MainFSM.getInstance().getCurrentScreenManager().screen.setMessage(message, 1, new AmazeDataObject(AmazeDictionary.get("BOk"), buttonAccept), new AmazeDataObject(AmazeDictionary.get("BNo"), buttonNotAccept), MainFSM.SCREENS.ALL_SCREENS);
            }
        }
        /// <summary>
        /// Marks the source as GPSPos, which makes addNewRouteRequest send the GPS heading. Returns
        /// false when no position is known at all.
        /// </summary>
        public bool setRouteSourceGeoItemByLastGpsCoord()
        {
            Coord lastGpsCoord = getLastCoordForCalc();
            if (lastGpsCoord == null || lastGpsCoord.IsEmpty())
            {
                return false;
            }
            if (sourceGeoItem == null)
            {
                sourceGeoItem = new GeoItem();
            }
            sourceGeoItem.setSystemObjectDescription("GPSPos");
            sourceGeoItem.setCoordinate(lastGpsCoord);
            return true;
        }
        #endregion
    }
}
