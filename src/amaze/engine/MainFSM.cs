/*
 * Runs the application as one form that owns every screen manager, the navigation between screens
 * and the message boxes shown over them. Startup goes from the Shown event to start(), which
 * builds the DataManager and the opening screen, then to a low-priority thread that polls the
 * loading sequence and hands each reported screen id to handleResult and switchScreen.
 * switchScreen resolves back navigation against ScreenStack, reuses or builds a manager and passes
 * it to ChangeCurrentForm; calls from other threads are marshalled to the UI thread with Invoke.
 * timerTaskTick handles pending message types, moves queued messages onto the screen through
 * handleStoredMessages and animates the current screen. ChangeCurrentForm and handleStoredMessages
 * share autoResetEvent as a gate, so their guarded sections do not overlap.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using com.renvavo.infra.lntimer;
using com.renvavo.infra.location.api;
using com.renvavo.infra.ui;

using com.renvavo.amaze.screens;
using com.renvavo.amaze.uiitems;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.dataitems;

namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// One instance serves as the application's top-level form and as the LNTimerTask it registers
    /// with LNTimer; each screen is a separate LNScreen form that is made current through
    /// ChangeCurrentForm.
    /// </summary>
    public class MainFSM : System.Windows.Forms.Form, LNTimerTask
    {
        private object mainFsmlock = new object();

        /// <summary>
        /// Starts signalled, so the first WaitOne passes at once. ChangeCurrentForm and
        /// handleStoredMessages take it with WaitOne and give it back with Set, so one waits while
        /// the other holds it. Every path that takes it must Set it again, exception paths
        /// included, or later WaitOne calls block for good.
        /// </summary>
        public AutoResetEvent autoResetEvent = new AutoResetEvent(true);
        /// <summary>
        /// The UI thread's context, captured in Form1_Load; destroyApp compares the calling
        /// thread's context with it to decide whether to post itself to the UI thread.
        /// </summary>
        private SynchronizationContext uiContext;
        private bool exiting;

        /// <summary>
        /// Starts at FAVORITE_MAX_SIZE and is replaced in start() by
        /// Version.getMaxNumberOfFavorites(); getAddToFavoritesError compares the stored favourites
        /// count with it.
        /// </summary>
        private int favoriteMaxSize = FAVORITE_MAX_SIZE;

         public const int FAVORITE_MAX_SIZE = 30;

         /// <summary>
         /// Number of 100-nanosecond ticks in one millisecond, the unit of DateTime and TimeSpan
         /// ticks; dividing a tick count by it gives milliseconds, for example 25,000,000 / 10,000
         /// = 2,500 ms.
         /// </summary>
         public const int TickToMilliSecond = 10 * 1000;

         public const int GPS_POSITION = -20;

        
        public const int INITIAL_ACTION_DEFAULT = 0;

        public const int INITIAL_ACTION_SOUTCE = 1;

        public const int INITIAL_ACTION_DESTINATION = 2;

        public const int INITIAL_ACTION_POI = 3;

        
        /// <summary>
        /// Windows virtual-key codes of the arrow keys (left 37, up 38, right 39, down 40),
        /// matching the int values of Keys.Left, Keys.Up, Keys.Right and Keys.Down.
        /// </summary>
        public const int LEFT = 37;
        public const int RIGHT = 39;
        public const int UP = 38;
        public const int DOWN = 40;

        public static int DEBUG_TYPE_EXCEPTION = 1;
        public static int DEBUG_TYPE_COMM = 2;
        public static int DEBUG_TYPE_GUI = 3;
        public static int DEBUG_TYPE_SWITCH_CASE_DEFAULTS = 4;

        public static int DEBUG_LEVEL_NO = 0;
        public static int DEBUG_LEVEL_EXCEPTION = 1;
        public static int DEBUG_LEVEL_COMM = 2;
        public static int DEBUG_LEVEL_REQUEST_RESPONSE = 3;
        public static int DEBUG_LEVEL_ALL = 4;
        public static int m_iDebugFilterLevel = DEBUG_LEVEL_ALL;

        /// <summary>
        /// The message box now on screen, set by addMessageToScreen. handleStoredMessages closes
        /// and disposes it when its message is dropped, and ChangeCurrentForm reads its pending
        /// action after a screen change made from a message box.
        /// </summary>
        public LNMessageBox msgBoxCurrent;

        /// <summary>
        /// A request flag read by timerTaskTick: when it is true, the next tick clears it, calls
        /// OpenGPS(false) and does no other work on that tick.
        /// </summary>
        private bool isReOpenGPSExternal = false;
        /// <summary>
        /// Makes handleResult show the server message at most once per run; once it is set, later
        /// ready results switch screens directly.
        /// </summary>
        private bool wasSystemMessageDisplayed = false;

        public DataManager m_dataManager;

        /// <summary>
        /// Volatile, so a read from another thread sees the latest value. It is set through
        /// isInSwitching while switchScreen runs, and timerTaskTick skips its tick while it is
        /// true.
        /// </summary>
        private volatile bool switchingScreen = false;

        /// <summary>
        /// Held by getInstance; the constructor is private, so getInstance is the only way to
        /// create the form.
        /// </summary>
        private static MainFSM mainFsmInstance = null;

        /// <summary>
        /// 2 by default, 3 when the shorter side of the form is above 250 pixels, as the
        /// constructor sets it.
        /// </summary>
        private int screenDimension = 2;

        private int maxScreenDimension;

        private int scrollBarWidth;

        public int msgNumberWhenVersionCompatibleNotOk;

        private delegate void SetTextCallback(string text);

        /// <summary>
        /// Signature CommNotify uses to call itself through Invoke when it is reached from a worker
        /// thread.
        /// </summary>
        public delegate void SetCommNotifyCallback(ParsedResponse response);

        private delegate void StartProgressBarCallback();

        private delegate void StopProgressBarCallback();

        private delegate void GpsPortClosedCallback();

        public void println(String str)
        {
            if (InvokeRequired)
            {
                try
                {
                    this.Invoke(new SetTextCallback(println), new object[] { str });
                }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// Appends one line to TestAmaze.txt in the working directory and ignores any IO failure;
        /// start() deletes that file, so each run begins a new log.
        /// </summary>
        private void printToLog(String str)
        {
            try
            {
                using (StreamWriter w = new StreamWriter("TestAmaze.txt", true))
                {
                    w.WriteLine(str);
                    w.Close();
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Same append as printToLog, usable without an instance.
        /// </summary>
        private static void staticPrintToLog(String str)
        {
            try
            {
                using (StreamWriter w = new StreamWriter("TestAmaze.txt", true))
                {
                    w.WriteLine(str);
                    w.Close();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Forwards a parsed response to the current screen manager on the UI thread; Invoke waits
        /// until the response has been handled. With no current manager, the response is dropped.
        /// </summary>
        public void CommNotify(ParsedResponse response)
        {
            if (m_currentScreenManager != null)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new SetCommNotifyCallback(CommNotify), new object[] { response });
                    return;
                }
                m_currentScreenManager.CommNotify(response);

            }
        }

        public int FavoriteMaxSize
        {
            get
            {
                return favoriteMaxSize;
            }
        }

        public int ScreenDimension
        {
            get
            {
                return screenDimension;
            }
        }

        public bool IsReOpenGPSExternal
        {
            get
            {
                return isReOpenGPSExternal;
            }
            set
            {
                this.isReOpenGPSExternal = value;
            }
        }

        public int ScrollBarWidth
        {
            get
            {
                return scrollBarWidth;
            }
        }        

        public int MaxScreenDimension
        {
            get
            {
                return maxScreenDimension;
            }
        }        

        private System.Collections.Stack returnedResultStack = null;

        public System.Collections.Stack ReturnedResultStack
        {
            get
            {
                if (returnedResultStack == null)
                {
                    returnedResultStack = new Stack();
                }
                return returnedResultStack;
            }
        }
        
        /// <summary>
        /// Navigation history of screen ids, created empty on first access through ScreenStack.
        /// switchScreen pushes each newly shown screen unless it is already on top (results screens
        /// go in as SCREEN_RESULTS_LAST, route results as SCREEN_LAST_RESULTS_ROUTE), and
        /// SCREEN_BACK pops entries to find where to return.
        /// </summary>
        private System.Collections.Stack screenStack = null;
        
        public System.Collections.Stack ScreenStack
        {
            get
            {
                if (screenStack == null)
                {
                    screenStack = new Stack();
                }
                return screenStack;
            }
        }       

        /// <summary>
        /// Screen ids used by switchScreen, ScreenStack and the message queue. NOTHING means no
        /// screen; ALL_SCREENS marks a message that belongs to every screen and is ignored by
        /// switchScreen; SCREEN_BACK asks switchScreen to return along ScreenStack. A name set
        /// equal to another member has that member's value, so it reaches the same case in
        /// switchScreen and matches the same entry on the stack.
        /// </summary>
        public enum SCREENS { 
            NOTHING = -1, ALL_SCREENS = -2, LOAD_SEQ_FIN_SCREEN_NO_CHANGE = 0,
            SCREEN_BACK = 10, SCREEN_OPENING_DURING_APP_RUNNING = 98, SCREEN_OPENING = 99, 
            SCREEN_MAIN_MENU = 100, SCREEN_MENU_SEARCH = 102, SCREEN_SEARCH_ADDRSS = 1021, 
            SCREEN_SEARCH_ADDRSS_FROM_SOURCE = 10211, SCREEN_SEARCH_ADDRSS_FROM_DESTINATION = 10212,
            SCREEN_MENU_SEARCH_POI = 1022, SCREEN_WEATHER = 1023, SCREEN_WEATHER_RESULT = 10231, SCREEN_RESULTS_WHITE_PAGES = 10232, 
            SCREEN_MENU_SEARCH_YP = 10228, SCREEN_MENU_SEARCH_WP = 10229, SCREEN_SEARCH_YP = 10223,
            SCREEN_SEARCH_POI = 10221, SCREEN_SEARCH_WP = 10222, 
            SCREEN_SELECT_COORDINATE_FROM_LOCATION_COMBOBOX = 10225, SCREEN_SELECT_COORDINATE = 10226,
            SCREEN_RESULTS_ADDRESS = 104, 
            SCREEN_RESULTS_YP_AROUND_ADDRESS = 105, SCREEN_RESULTS_YP_WITHIN_CITY = 106, 
            SCREEN_RESULTS_LAST = 107, SCREEN_RESULTS_POI_AROUND_ADDRESS = 108, 
            SCREEN_RESULTS_POI_WITHIN_CITY = 109, 
            SCREEN_RESULTS_FROM_SMS = 110, SCREEN_MAP = 1100, SCREEN_MAP_FROM_TBT = 1101, SCREEN_ARROWS = 111,
            SCREEN_ROUTE = 1121, SCREEN_ROUTE_SETTINGS = 1122, SCREEN_ROUTE_SETTINGS_BEFORE_NAV = 1123, SCREEN_ROUTE_SETTINGS_BEFORE_CALC = 1124, 
            SCREEN_RESULTS_ROUTE = 113, SCREEN_LAST_RESULTS_ROUTE = 1131,
            SCREEN_FAVORITES = 114, SCREEN_LOGIN = 115, SCREEN_TOOLS_MENU = 116, SCREEN_SETTINGS_MENU = 1161, SCREEN_REGIONAL_SETTINGS = 11612, SCREEN_REGIONAL_SETTINGS_FIRST_TIME = 11613,
            SCREEN_GPS_SCAN = 1162, SCREEN_TELL_A_FRIEND = 1163, SCREEN_GENERAL_SETTINGS = 11614,             
            SCREEN_HELP = 117,
            SCREEN_HELP_MENU = 119,
            SCREEN_HELP_MORE_INFORMATION = 120, SCREEN_HELP_ROUTE = 121, SCREEN_FAVORITE_NAME = 122,
            SCREEN_HELP_ROUTE_DISCLAIMER = 124, SCREEN_PROVISION_DATA = 125, SCREEN_TERMS_OF_USE = 126,
            SCREEN_SALES_AND_BENEFITS = 127, SCREEN_RADAR = 129, SCREEN_MENU_PREMIUM = 128, SCREEN_TERMS_OF_USE_FOR_PREMIUM = 1281, SCREEN_PREMIUM_BY_SMS_MENU = 1282,
            SCREEN_TEXT = 300,
            // Other names of screens above: the main menu, a result or favourite shown from the
            // map, and the POI and yellow pages searches as location pickers
            MAIN_MENU = SCREEN_MAIN_MENU, SCREEN_DISP_96 = SCREEN_RESULTS_LAST, SCREEN_DISP_FAV_96 = SCREEN_FAVORITES,
            SCREEN_MENU_SEARCH_POI_LOCATION_COMBO_BOX = SCREEN_MENU_SEARCH_POI, SCREEN_MENU_SEARCH_YP_LOCATION_COMBO_BOX = SCREEN_MENU_SEARCH_YP,
            SCREEN_GO_FROM = 1125,
            // Message actions of the premium-by-SMS buttons (LNScreenManager 115, 118, 117)
            PREMIUM_BY_SMS_SCREEN_MANAGER_SUBSCRIBE = 115, PREMIUM_BY_SMS_SCREEN_MANAGER_UNSUBSCRIBE = 118, PREMIUM_BY_SMS_SCREEN_MANAGER_RETRIEVE_PASSWORD = 117
        };

        public SCREENS CurrentScreenId
        {
            get
            {
                return currentScreenId;
            }
        }

        /// <summary>
        /// NOTHING until the first successful switch; switchScreen then sets it from the id of the
        /// current screen manager.
        /// </summary>
        private SCREENS currentScreenId = SCREENS.NOTHING;

        /// <summary>
        /// True between waitingForResponse and allDataArrived, so repeated waitingForResponse calls
        /// start the progress bar only once.
        /// </summary>
        public bool m_bStartProgressBarUp = false;

        ////////////////////////////////
        //the available ScreenManagers
        ////////////////////////////////

        public Form m_currentForm = null;
        /// <summary>
        /// The manager whose screen is showing. Only ChangeCurrentForm assigns it, after
        /// cleanCurrentSM has dealt with the outgoing manager.
        /// </summary>
        private LNScreenManager m_currentScreenManager = null;
        /// <summary>
        /// Most managers below are kept after their screen is left and are reused by switchScreen;
        /// the ones cleanCurrentSM sets to null on leaving, and the ones switchScreen always
        /// creates anew, are built again on each visit.
        /// </summary>
        public CoordinateScreenManager m_CoordSM = null;
        public MapScreenManager m_MapSM = null;
        private SearchMenuScreenManager m_SearchMenuSM = null;
        private SearchAddressScreenManager m_AddressSM = null;
        private SearchPoiMenuScreenManager m_PoiMenuSM = null;
        public SearchPOIScreenManager m_PoiSM = null;
        private ResultScreenManager m_ResultSM = null;
        public RouteResultsScreenManager m_routeResultSM = null;
        private RouteScreenManager m_RouteSM = null;
        private WeatherScreenManager m_WeatherSM = null;
        private AdvertisementResultScreenManager m_AdvertisementSM = null;
        private MainMenuScreenManager m_MainMenuSM = null;
        private OpeningScreenManager m_OpeningSM = null;
        private ToolsMenuScreenManager m_ToolsMenuSM = null;
        private SettingsMenuScreenManager m_SettingsMenuSM = null;
        private RegionalSettingScreenManager m_RegionalSetSM = null;
        private RouteSettingScreenManager m_RouteSettingsSM = null;
        private GeneralSettingScreenManager m_GeneralSettingsSM = null;
        private FavoriteNameScreenManager m_FavoriteNameSM = null;

        private FavoritesScreenManager m_FavoritesSM = null;
        private SendSMScreenManager m_SendSmsSM = null;
        public ArrowsScreenManager m_ArrowSM = null;
        private LNScreenManager m_LoginSM = null;
        private HelpMenuScreenManager m_HelpMenuSM = null;
        private GpsScanScreenManager m_GpsScanSM = null;
        private HelpScreenManager m_HelpSM = null;
        private ProvisionDataScreenManager m_provisionSM = null;
        private TermsOfUseScreenManager m_termsOfUseSM = null;
        private PremiumBySMSMenuScreenManager m_premium_by_SMS_menu = null;
        private HelpRouteScreenManager m_RouteHelpSM = null;
        private RadarScreenManager m_RadarScreenManager = null;
        private TextScreenManager m_TextScreenManager = null;

        ////////////////////////////
        //End of sreenManagers
        ////////////////////////////

        private LNLocationProviderEngine locationProvider;

        /// <summary>
        /// Background thread running Loading; CloseLoadingThread aborts it, and the
        /// ObjectDisposedException handler in Loading clears it.
        /// </summary>
        private Thread openThread;

        /////////////////////////////////////
        //getters and setters
        /////////////////////////////////////
        
        public LNScreenManager CurrentScreenManager
        {
            get
            {
                return m_currentScreenManager;
            }
        }

        private MainFSM()
        {
            InitializeComponent();

            // Layout sizes come from the form size set by InitializeComponent. For a 240 by 320
            // form, maxScreenDimension is 320 and scrollBarWidth is Math.Round(240 * 0.0625 + 0.5)
            // + 1 = Math.Round(15.5) + 1 = 17, because Math.Round sends halves to the even number;
            // a 480 by 640 form gives Math.Round(30.5) + 1 = 31. screenDimension stays 2 up to a
            // shorter side of 250.
            maxScreenDimension = Math.Max(Width, Height);
            scrollBarWidth = (int)(Math.Round(Math.Min(Width, Height) * 0.0625 + 0.5)) + 1;

            if (Math.Min(Width, Height) > 250)
            {
                screenDimension = 3;
            }
            // Hides the title-bar control box, so the form offers no close button of its own.
            this.ControlBox = false;
        }
        /// <summary>
        /// Creates the form on the first call and returns that same form on every later call, so
        /// callers reach shared state such as m_dataManager through it.
        /// </summary>
        public static MainFSM getInstance()
        {
            if (mainFsmInstance == null)
            {
                mainFsmInstance = new MainFSM();
            }
            return mainFsmInstance;
        }
        
        static public int SELECTED_LOCATION = 200;
        /// <summary>
        /// Defaults for the screen size. InitializeComponent overwrites them with the form's client
        /// size, and isPortraitOrientation falls back to them while no screen form is showing.
        /// </summary>
        public static int SCREEN_WIDTH = 240;
        public static int SCREEN_HEIGHT = 320;
        public static int fontHeight = -1;

        public static Boolean isPhoneHD = false;

        //the width of a char in single font
        public static int singleFontCharWidth = -1;

        public static Image topImage = null;
        public static Image bottomImage = null;
        public static Image backgroundImage = null;

        private void Form1_Load(object sender, EventArgs e)
        {
            Form1_Load();
        }

        /// <summary>
        /// Runs once the form is first shown. uiContext has to be captured here on the UI thread
        /// before anything calls destroyApp from another thread. start() runs synchronously and
        /// creates m_dataManager, so the loading thread started next finds it set. Last, the form
        /// registers itself with LNTimer as a timer task with the arguments 125 and -1.
        /// </summary>
        private void Form1_Load()
        {
            uiContext = SynchronizationContext.Current;
            this.startApp();

            OpenLoadingThread();

            LNTimer.getInstance().addTask(this, 125, -1);
        }

        private void OpenLoadingThread()
        {
            ThreadStart openingProcess = new ThreadStart(Loading);
            openThread = new Thread(openingProcess);
            // Lowest priority keeps the once-a-second polling loop from competing with the UI
            // thread for the processor.
            openThread.Priority = ThreadPriority.Lowest;
            openThread.Start();
        }

        /// <summary>
        /// Aborts the loading thread if one is running and forgets it; Form1_Closing calls it
        /// during shutdown.
        /// </summary>
        public void CloseLoadingThread()
        {
            if (openThread != null)
            {
                openThread.Abort();
                openThread = null;
            }
        }

        /// <summary>
        /// Polls the data manager once a second. The inner loop waits until
        /// checkLoadingSequenceDone returns a value above zero (NOTHING, ALL_SCREENS and
        /// LOAD_SEQ_FIN_SCREEN_NO_CHANGE are zero or below) or until loading has finished. The
        /// result then goes to handleResult. The outer loop ends once loading is finished and the
        /// main menu is reached, or when the terminate message is up.
        /// </summary>
        public void Loading()
        {
            try
            {
                SCREENS result = SCREENS.NOTHING;
                while (!m_dataManager.getIsLoadingSequenceFinishedAndInMainMenu() && !m_dataManager.isApplicationTerminateMessageDisplayed)
                {
                    while (!m_dataManager.getIsLoadingSequenceFinishedAndInMainMenu())
                    {
                        result = m_dataManager.checkLoadingSequenceDone();
                        if (result <= 0)
                        {
                            try
                            {
                                Thread.Sleep(1000);
                            }
                            catch (Exception) { }
                        }
                        else
                            break;
                    }
                    // Runs on this worker thread; any switchScreen inside marshals to the UI
                    // thread with Invoke, which blocks here until the switch is done.
                    this.handleResult(result);
                    try
                    {
                        Thread.Sleep(1000);
                    }
                    catch (Exception) { }
                }
            }
            catch (IOException)
            {
                //after close comm
                Thread.CurrentThread.Abort();
            }
            catch (ObjectDisposedException)
            {
                // Invoke on a disposed form throws ObjectDisposedException, which ends the loop;
                // the thread reference is cleared so CloseLoadingThread has nothing left to abort.
                if (openThread != null)
                {
                    openThread = null;
                }
            }
            catch (Exception)
            {
            }
        }

        protected Boolean handleResult(SCREENS screenId)
        {
            Boolean result = false;

            // Returns false and does nothing while a confirmation message is pending or the
            // terminate message is up; the loading thread tries again a second later.
            if (m_dataManager.isWaitToConfirmBrandChange || m_dataManager.isWaitToConfirmSystemMessage ||
                m_dataManager.isWaitToConfirmMayMustDownloadLaterButton || m_dataManager.isApplicationTerminateMessageDisplayed)
            {
                return result;
            }

            result = true;

            Boolean screenToHandleIsDisplayed = false;

            Boolean wasFirstLoadSequence = m_dataManager.isFirstApplicationLoad();

            if (wasFirstLoadSequence)
            {
                // On the first load, only the main menu counts as ready, and only once the
                // sponsorship response has arrived when sponsorship is supported.
                screenToHandleIsDisplayed = screenId == SCREENS.SCREEN_MAIN_MENU && ((!m_dataManager.IsSponsorshipSupported || m_dataManager.IsSponsorshipResponseArrived));                
            }
            else
            {
                // On later loads, any screen is ready at once except SCREEN_OPENING, which is
                // ready only after more than 5000 ms since TimeInMilliSponsorshipFirstShown. With
                // that value at tick 1,000,000, a call at 1,003,000 (3000 ms) is not ready and one
                // at 1,006,000 (6000 ms) is. && binds tighter than ||, so the test reads: (opening
                // and time passed) or not opening.
                screenToHandleIsDisplayed = screenId == SCREENS.SCREEN_OPENING && (Environment.TickCount - m_dataManager.TimeInMilliSponsorshipFirstShown > 5000) || screenId != SCREENS.SCREEN_OPENING;                
            }

            if (screenToHandleIsDisplayed)
            {
                // Loading is marked as ended before any switch. On the first load the app then
                // goes straight to the main menu and skips the server message.
                m_dataManager.firstLoadingEndedSuccessfully();

                if (wasFirstLoadSequence)
                {
                    switchScreen(SCREENS.SCREEN_MAIN_MENU);
                    return true;
                }

                try
                {
                    // An empty server message switches at once. A message other than "No resource"
                    // is shown once, on the current screen for ALL_SCREENS, with an OK button
                    // carrying action 105, and no switch happens; isWaitToConfirmSystemMessage
                    // makes later calls return early until it is cleared. A message seen after the
                    // first display, or "No resource", clears that wait flag and switches.
                    String message = m_dataManager.getServerMessage();
                    if (String.IsNullOrEmpty(message))
                    {
                        switchScreen(screenId);
                    }
                    else
                        if (!wasSystemMessageDisplayed && !String.IsNullOrEmpty(message) && !"No resource".Equals(message))
                        {
                            wasSystemMessageDisplayed = true;
                            String strClose = AmazeDictionary.get("BCont");
                            m_dataManager.isWaitToConfirmSystemMessage = true;
                            m_currentScreenManager.screen.setMessage(message, 1, null, new AmazeDataObject(AmazeDictionary.get("BOk"), 105), SCREENS.ALL_SCREENS);
                        }
                        else
                        {
                            wasSystemMessageDisplayed = true;
                            m_dataManager.isWaitToConfirmSystemMessage = false;
                            switchScreen(screenId);
                        }
                }
                catch (Exception e)
                {
                    // If reading or showing the message throws, the switch still happens unless
                    // getIsLoadSoundTar returns true.
                    if (!m_dataManager.getIsLoadSoundTar())
                    {
                        switchScreen(screenId);
                    }
                }
            }
            else
                if (currentScreenId != screenId && screenId > SCREENS.NOTHING && screenId != SCREENS.SCREEN_MAIN_MENU)
                {
                    switchScreen(screenId);
                }

            return result;
        }

        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Form1_Closing();
        }

        /// <summary>
        /// Closes the GPS provider, stops the loading thread and releases the screen managers;
        /// freeStatus 0 passes NOTHING as the id to keep.
        /// </summary>
        private void Form1_Closing()
        {
            if (locationProvider != null)
            {
                locationProvider.Close();
            }

            CloseLoadingThread();

            freeScreenManagers(0);
        }

        #region Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Text = Version.getProjectName();

            this.Name = Version.getProjectName();
            this.Shown += new System.EventHandler(this.Form1_Load);
            this.Activated += new System.EventHandler(this.Form1_Activated);
            this.Deactivate += new System.EventHandler(this.Form1_Deactivate);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);

            this.Dock = DockStyle.Fill;
            this.ClientSize = new Size(240, 320);

            SCREEN_WIDTH = this.ClientSize.Width;
            SCREEN_HEIGHT = this.ClientSize.Height;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private void Form1_Activated(object sender, EventArgs e)
        {
            this.Form1_Activated();

        }

        private void Form1_Activated()
        {
        }

        private void Form1_Deactivate(object sender, EventArgs e)
        {
            Form1_Deactivated();
        }

        private void Form1_Deactivated()
        {
        }

        //---------------------------- from midlet

        protected void startApp()
        {
            this.start();
        }

        //application init
        private void start()
        {
            // Sets the application up in a fixed order. The old TestAmaze.txt log is removed and
            // the DataManager is created; if StartComm fails, everything after it is skipped.
            // Otherwise the ad temp folder is cleared, state is read from the file system, the
            // opening screen is shown, resources are loaded, the favourites limit is read and
            // stored reports are loaded.
            try
            {
                if (File.Exists("TestAmaze.txt"))
                    File.Delete("TestAmaze.txt");
            }
            catch (System.Exception)
            { }
            
            m_dataManager = new DataManager(this);

            if (!m_dataManager.StartComm())
                return;

            StorageManager.getInstance().deleteAdTempFolder();
            
            m_dataManager.initAppFromFileSystem();
            
            // The opening screen is shown before initResources, so it is on screen while the
            // resources load.
            switchScreen(SCREENS.SCREEN_OPENING);

            m_dataManager.initResources();
         
            favoriteMaxSize = Version.getMaxNumberOfFavorites();
            
            m_dataManager.reportManager.readReportsFromRms();
        }

        public bool isPaused()
        {
            // Reads SystemState.PhoneCallCalling from the Windows Mobile status API on every call;
            // nothing is cached.
            return Microsoft.WindowsMobile.Status.SystemState.PhoneCallCalling ? true : false;
        }

        public void PreCloseApp()
        {
            // With a GPS provider, only the provider is closed here. Without one there is nothing
            // to close, so GPSCommClosed(true) leads straight to destroyApp.
            if (locationProvider != null)
            {
                CloseGPS(LNLocationProvider.ProviderType.BASE);
                Thread.Sleep(1);
            }
            else
            {
                GPSCommClosed(true);
            }
        }

        public void GPSCommClosed(bool exitApp)
        {
            // Only true leads to destroyApp; false leaves the application running.
            if (exitApp)
            {
                this.destroyApp();
            }
        }

        public void destroyApp()
        {
            // The message loop can only be ended from its own thread.
            if (SynchronizationContext.Current != uiContext)
            {
                // Post does not wait, so a caller on another thread returns before the exit has
                // happened.
                uiContext.Post(delegate { destroyApp(); }, null);
                return;
            }
            // Application.Exit raises Closing here, which closes the GPS and comes back: exit once.
            if (exiting)
            {
                return;
            }
            exiting = true;
            // The data manager's closing sequence runs before the message loop is ended.
            m_dataManager.closingSequenceAfterCommClose();
            System.Windows.Forms.Application.Exit();
        }

        public void MainThreadSleep(int milliseconds)
        {
            // Sleeps whichever thread calls it; on the UI thread, this blocks message handling for
            // that time.
            Thread.Sleep(milliseconds);
        }

        /////////////////////////////////////////////////    
        /////////////////////      
        /////////////////////  ------------   screen managers
        /////////////////////
        /////////////////////////////////////////////////  

        public LNScreenManager getCurrentScreenManager()
        {
            return m_currentScreenManager;
        }

        /// <summary>
        /// Returns null when it released the manager's screen, and returns sm unchanged when sm is
        /// null or has the kept id. Callers assign the result back to their field, so a released
        /// manager's field becomes null and switchScreen builds a new manager next time.
        /// </summary>
        private LNScreenManager freeScreenManager(LNScreenManager sm, SCREENS screenIdThatIsNotDeleted)
        {
            //this method must call the form.close() because from some reason 
            //the GC does not collect about the forms

            if (sm != null && sm.getScreenManagerId() != screenIdThatIsNotDeleted)
            {
                if (sm.screen != null)
                {
                    // ShortcutMenuItem is a single shared control that the map or arrows screen
                    // may hold. It is taken out of their Controls before Close, so the shared item
                    // does not go down with the closing form.
                    if (ShortcutMenuItem.getInstance() != null)
                    {
                        if (m_MapSM != null && sm == m_MapSM)
                        {
                            m_MapSM.screen.Controls.Remove(ShortcutMenuItem.getInstance());
                        }
                        else if (m_ArrowSM != null && sm == m_ArrowSM)
                        {
                            m_ArrowSM.screen.Controls.Remove(ShortcutMenuItem.getInstance());
                        }
                    }
                    sm.screen.Close();                    
                }                
                // The manager drops its screen reference even when the screen was already null, so
                // it no longer holds the closed form.
                sm.screen = null;
                return null;
            }
            return sm;
        }

        delegate void FreeScreenManagersCallback(byte freeStatus);

        /// <summary>
        /// Marshals to the UI thread, where the forms are closed, and finalizes the current manager
        /// first. freeStatus picks one screen to keep: 2 keeps the current manager's, 1 keeps the
        /// regional settings manager's, and any other value keeps none. Example: freeStatus 2 while
        /// SCREEN_FAVORITES is current keeps m_FavoritesSM, and every other manager listed below is
        /// released and set to null.
        /// </summary>
        public void freeScreenManagers(byte freeStatus)
        {
            if (InvokeRequired)
            {
                this.Invoke(new FreeScreenManagersCallback(freeScreenManagers), new object[] { freeStatus });
                return;
            }

            if (m_currentScreenManager != null)
            {
                m_currentScreenManager.finalizeScreen(m_dataManager);
            }

            SCREENS screenToRebuild = SCREENS.NOTHING;

            if (freeStatus == 2)
            {
                screenToRebuild = CurrentScreenManager.getScreenManagerId();
            }
            else if (freeStatus == 1)
            {
                screenToRebuild = m_RegionalSetSM.getScreenManagerId();
            }

            m_MapSM = (MapScreenManager)freeScreenManager(m_MapSM, screenToRebuild);

            m_OpeningSM = (OpeningScreenManager)freeScreenManager(m_OpeningSM, screenToRebuild);

            m_FavoriteNameSM = (FavoriteNameScreenManager)freeScreenManager(m_FavoriteNameSM, screenToRebuild);

            // The map data is rebuilt right after the map screen is released, unless the
            // application is already terminated.
            if (!m_dataManager.isApplicationTerminated)
            {
                m_dataManager.rebuildMap();
            }

            // Managers not assigned in this method (coordinate, radar, advertisement, terms of use
            // and text) keep their screens.
            m_SearchMenuSM = (SearchMenuScreenManager)freeScreenManager(m_SearchMenuSM, screenToRebuild);
            m_HelpMenuSM = (HelpMenuScreenManager)freeScreenManager(m_HelpMenuSM, screenToRebuild);

            m_PoiMenuSM = (SearchPoiMenuScreenManager)freeScreenManager(m_PoiMenuSM, screenToRebuild);

            m_SettingsMenuSM = (SettingsMenuScreenManager)freeScreenManager(m_SettingsMenuSM, screenToRebuild);

            m_AddressSM = (SearchAddressScreenManager)freeScreenManager(m_AddressSM, screenToRebuild);

            m_PoiSM = (SearchPOIScreenManager)freeScreenManager(m_PoiSM, screenToRebuild);
            
            m_ResultSM = (ResultScreenManager)freeScreenManager(m_ResultSM, screenToRebuild);

            m_RouteSM = (RouteScreenManager)freeScreenManager(m_RouteSM, screenToRebuild);

            m_WeatherSM = (WeatherScreenManager)freeScreenManager(m_WeatherSM, screenToRebuild);

            m_FavoritesSM = (FavoritesScreenManager)freeScreenManager(m_FavoritesSM, screenToRebuild);

            m_SendSmsSM = (SendSMScreenManager)freeScreenManager(m_SendSmsSM, screenToRebuild);

            m_ArrowSM = (ArrowsScreenManager)freeScreenManager(m_ArrowSM, screenToRebuild);

            m_GpsScanSM = (GpsScanScreenManager)freeScreenManager(m_GpsScanSM, screenToRebuild);

            m_HelpSM = (HelpScreenManager)freeScreenManager(m_HelpSM, screenToRebuild);

            m_RouteHelpSM = (HelpRouteScreenManager)freeScreenManager(m_RouteHelpSM, screenToRebuild);

            m_RouteSettingsSM = (RouteSettingScreenManager)freeScreenManager(m_RouteSettingsSM, screenToRebuild);

            m_routeResultSM = (RouteResultsScreenManager)freeScreenManager(m_routeResultSM, screenToRebuild);           

            m_provisionSM = (ProvisionDataScreenManager)freeScreenManager(m_provisionSM, screenToRebuild);

            m_premium_by_SMS_menu = (PremiumBySMSMenuScreenManager)freeScreenManager(m_premium_by_SMS_menu, screenToRebuild);

            m_RegionalSetSM = (RegionalSettingScreenManager)freeScreenManager(m_RegionalSetSM, screenToRebuild);
            m_LoginSM = (LoginScreenManager)freeScreenManager(m_LoginSM, screenToRebuild);

            m_GeneralSettingsSM = (GeneralSettingScreenManager)freeScreenManager(m_GeneralSettingsSM, screenToRebuild);
            m_ToolsMenuSM = (ToolsMenuScreenManager)freeScreenManager(m_ToolsMenuSM, screenToRebuild);
            m_MainMenuSM = (MainMenuScreenManager)freeScreenManager(m_MainMenuSM, screenToRebuild);
        }

        public void loseFocus()
        {
        }

        public void clearRouteFDI()
        {
            // Does nothing while the map manager has not been built or has been released.
            if (m_MapSM != null)
            {
                m_MapSM.clearRouteFDI();
            }
        }

        public void updateAdsMainMenuButton()
        {
            if (m_MainMenuSM != null)
            {
                m_MainMenuSM.updateAdvertisementButton();
            }
        }

        public bool isScreenIdIsMapScreen(SCREENS screenId)
        {
            // SCREEN_MAP_FROM_TBT is the second id served by the same map manager in switchScreen.
            switch (screenId)
            {
                case SCREENS.SCREEN_MAP:
                case SCREENS.SCREEN_MAP_FROM_TBT:
                    return true;
                default:
                    return false;
            }
        }

        public bool isResultOrFavoriteScreen(SCREENS screenId, bool toIncludeFavorite)
        {
            // Favourites count only when toIncludeFavorite is true; switchScreen passes false when
            // it picks the stack entry. SCREEN_RESULTS_FROM_SMS is not in this list, so it goes on
            // ScreenStack under its own id.
            switch (screenId)
            {
                case SCREENS.SCREEN_RESULTS_ADDRESS:
                case SCREENS.SCREEN_RESULTS_YP_AROUND_ADDRESS:
                case SCREENS.SCREEN_RESULTS_YP_WITHIN_CITY:
                case SCREENS.SCREEN_RESULTS_LAST:
                case SCREENS.SCREEN_RESULTS_POI_AROUND_ADDRESS:
                case SCREENS.SCREEN_RESULTS_POI_WITHIN_CITY:
                case SCREENS.SCREEN_WEATHER_RESULT:
                case SCREENS.SCREEN_RESULTS_WHITE_PAGES:
                    return true;
                case SCREENS.SCREEN_FAVORITES:
                    return toIncludeFavorite;
                default:
                    return false;
            }
        }

        /// <summary>
        /// getAddToFavoritesError
        /// </summary>
        /// <returns> returns an error that should be displayed or null if no error</returns>
        public String getAddToFavoritesError(GeoItem geoItemSelected)
        {
            if (geoItemSelected == null)
            {
                //should never happen - programming problem
                return "Programming problem";
            }
            
            // Checks run only when storage returns an array; with null there is nothing to compare
            // against, and the item is accepted.
            AmazeDataObject[] storedFavorites = StorageManager.getInstance().getFavorites();

            // The duplicate check runs only below the limit. An item is a duplicate if its
            // coordinate compares equal to a stored one, or if it has a non-empty nick equal to a
            // stored nick. With a limit of 30 and 30 stored, this block is skipped and the next
            // test returns the full error.
            if (storedFavorites != null && storedFavorites.Length < favoriteMaxSize)
            {
                //check this is not already a favorite
                String itemFromList = null;
                GeoItem listGeoItemIterated = null;
                for (int i = 0; i < storedFavorites.Length; i++)
                {
                    itemFromList = ((GeoItem)(storedFavorites[i].getObject())).getFavoriteNick();
                    listGeoItemIterated = (GeoItem)(storedFavorites[i].getObject());
                    if (listGeoItemIterated.getCoordinate().compare(geoItemSelected.getCoordinate()) ||
                        (!String.IsNullOrEmpty(geoItemSelected.getFavoriteNick()) && itemFromList.Equals(geoItemSelected.getFavoriteNick())))
                    {
                        return AmazeDictionary.get("EFavoritExist");
                    }
                }
            }

            if (storedFavorites != null && storedFavorites.Length >= favoriteMaxSize)
            {
                return AmazeDictionary.get("EFavoritFull");
            }

            //set the item to be saved
            m_dataManager.favoriteGeoItem = geoItemSelected;
            return null;
        }

        //////////////////////////////////
        //---- End of screen managers
        //////////////////////////////////

        public void switchScreen(SCREENS screenId)
        {
            switchScreen(screenId, false);
        }

        delegate void SwitchScreenRebuildCallback(SCREENS result, bool rebuild);

        /// <summary>
        /// 1 sets the flag, 0 clears it, and any other value (timerTaskTick passes 2) only reads
        /// it. The result is the flag after any change.
        /// </summary>
        public Boolean isInSwitching(int status)
        {
            if (status == 1)
            {
                switchingScreen = true;
            }
            else if (status == 0)
            {
                switchingScreen = false;
            }
            return switchingScreen;
        }

        //the result should be SWITCH_BACK / a screen id / none
        public void switchScreen(SCREENS screenId, Boolean toRebuildTheCurrentScreen)
        {
            // Every screen change runs on the UI thread; calls from other threads wait in Invoke
            // until the change is done.
            if (InvokeRequired)
            {
                this.Invoke(new SwitchScreenRebuildCallback(switchScreen), new object[] { screenId, (object)toRebuildTheCurrentScreen });
                return;
            }

            // ALL_SCREENS only tags messages and is never a screen to show.
            if (screenId == SCREENS.ALL_SCREENS)
            {
                return;
            }

            // The flag stays set until the finally block, early returns included, so timerTaskTick
            // stays out while forms are being swapped.
            isInSwitching(1);

            try
            {
                // GetTotalMemory(true) forces a full garbage collection and waits for it, so
                // released forms are collected before the next screen is built.
                System.GC.GetTotalMemory(true);

                Boolean toSearch = true;

                SCREENS result;
                // SCREEN_BACK pops the current entry and peeks at the one below. An entry that
                // can't be returned to, or one equal to the current screen, is skipped and popped
                // on the next pass; an empty stack means the main menu. Example: stack MAIN_MENU,
                // SCREEN_MAP, SCREEN_LOGIN, SCREEN_FAVORITES with favourites showing: pop
                // favourites, peek login (skipped), pop login, peek map, so the result is
                // SCREEN_MAP. The target stays on the stack and is not pushed again below.
                if (screenId == SCREENS.SCREEN_BACK)
                {
                    do
                    {
                        toSearch = true;
                        if (ScreenStack.Count > 0)
                        {
                            ScreenStack.Pop();
                        }

                        if (ScreenStack.Count == 0)
                        {
                            result = SCREENS.SCREEN_MAIN_MENU;
                        }
                        else
                        {
                            result = (SCREENS)ScreenStack.Peek();
                            // Skipped entries: route results unless isRouteResultsScreenIsBack is
                            // set, arrows unless isTbtRunning, sales and benefits without
                            // advertisements, and in every case the coordinate pickers, login,
                            // opening, help, route help and the route settings shown before
                            // navigating or calculating.
                            if ((result == SCREENS.SCREEN_LAST_RESULTS_ROUTE && !m_dataManager.isRouteResultsScreenIsBack) ||
                                (result == SCREENS.SCREEN_ARROWS && !m_dataManager.isTbtRunning()) ||
                                 result == SCREENS.SCREEN_SELECT_COORDINATE_FROM_LOCATION_COMBOBOX || result == SCREENS.SCREEN_SELECT_COORDINATE ||
                                 result == SCREENS.SCREEN_LOGIN || result == SCREENS.SCREEN_OPENING ||
                                 result == SCREENS.SCREEN_HELP_ROUTE || result == SCREENS.SCREEN_HELP_ROUTE_DISCLAIMER ||
                                 result == SCREENS.SCREEN_HELP || result == SCREENS.SCREEN_HELP_MORE_INFORMATION ||
                                 result == SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_NAV || result == SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_CALC ||
                                (result == SCREENS.SCREEN_SALES_AND_BENEFITS && !m_dataManager.getAdvertisementManager().hasAdvertisements()))
                            {
                                toSearch = false;
                            }
                        }
                    } while (ScreenStack.Count > 0 && (!toSearch || currentScreenId == result));
                }
                else
                {
                    result = screenId;
                }

                // Leaving the current screen hides any advertisement, provided
                // isFunctionalitySupported(2010000) returns anything but -1.
                if (result != currentScreenId && (m_dataManager.isFunctionalitySupported(2010000) != -1))
                {
                    m_dataManager.getAdvertisementManager().hideAdvertisementWithoutCondition();                    
                }

                // The current manager can veto the change: if finalizeScreen returns false, the
                // switch ends here, and with SCREEN_BACK the entries popped above stay popped. A
                // rebuild skips this check.
                if (!toRebuildTheCurrentScreen && m_currentScreenManager != null && m_currentScreenManager.screen != null &&
                     !m_currentScreenManager.finalizeScreen(m_dataManager))
                {
                    return;
                }

                Object lock1 = new Object();

                // A rebuild first releases every screen except the current one (freeStatus 2). A
                // rebuild of the current screen then only calls its rebuild() and leaves
                // ScreenStack unchanged.
                if (toRebuildTheCurrentScreen)
                {
                    lock (lock1)
                    {
                        freeScreenManagers(2);
                    }
                }

                // Without a rebuild, a switch to the screen already shown still runs its case
                // below; only SCREEN_LOGIN checks for this and does nothing.
                if (result == currentScreenId)
                {
                    if (toRebuildTheCurrentScreen)
                    {
                        m_currentScreenManager.rebuild();
                        return;
                    }
                }

                lock (lock1)
                {
                    // Each case builds a manager with createScreen when there is none or a rebuild
                    // is asked for, and otherwise reuses the kept one. It then calls UpdateNotify
                    // with the id and shows the manager through ChangeCurrentForm; ids that share
                    // a manager pass their own id to both.
                    switch (result)
                    {
                        case SCREENS.NOTHING:
                            break;

                        case SCREENS.SCREEN_OPENING:
                            // A new opening manager is built on every switch here; cleanCurrentSM
                            // drops it once another screen replaces it.
                            m_OpeningSM = new OpeningScreenManager(this, result);
                            createScreen(m_OpeningSM);
                            m_OpeningSM.UpdateNotify(result);
                            ChangeCurrentForm(m_OpeningSM);
                            break;

                        case SCREENS.SCREEN_MAIN_MENU:
                            // wasOnceSwitchedToMainMenu is set only when a main menu manager is
                            // built, not when the kept one is reused.
                            if (m_MainMenuSM == null || toRebuildTheCurrentScreen)
                            {
                                m_MainMenuSM = new MainMenuScreenManager(this, result);
                                createScreen(m_MainMenuSM);
                                m_dataManager.wasOnceSwitchedToMainMenu = true;
                            }
                            m_MainMenuSM.UpdateNotify(result);
                            ChangeCurrentForm(m_MainMenuSM);
                            break;

                        case SCREENS.SCREEN_RADAR:
                            if (m_RadarScreenManager == null || toRebuildTheCurrentScreen)
                            {
                                m_RadarScreenManager = new RadarScreenManager(this, result);
                                createScreen(m_RadarScreenManager);
                            }
                            m_RadarScreenManager.UpdateNotify(result);
                            ChangeCurrentForm(m_RadarScreenManager);
                            break;

                        case SCREENS.SCREEN_SALES_AND_BENEFITS:

                            // Every switch to sales and benefits also sets
                            // wasOnceSwitchedToMainMenu.
                            m_dataManager.wasOnceSwitchedToMainMenu = true;
                            if (m_AdvertisementSM == null || toRebuildTheCurrentScreen)
                            {
                                m_AdvertisementSM = new AdvertisementResultScreenManager(this, result);
                                createScreen(m_AdvertisementSM);
                            }
                            m_AdvertisementSM.UpdateNotify(result);
                            ChangeCurrentForm(m_AdvertisementSM);
                            break;

                        case SCREENS.SCREEN_MENU_SEARCH:
                            if (m_SearchMenuSM == null || toRebuildTheCurrentScreen)
                            {
                                m_SearchMenuSM = new SearchMenuScreenManager(this, result);
                                createScreen(m_SearchMenuSM);
                            }
                            m_SearchMenuSM.UpdateNotify(result);
                            ChangeCurrentForm(m_SearchMenuSM);
                            break;

                        case SCREENS.SCREEN_SEARCH_ADDRSS:
                        case SCREENS.SCREEN_SEARCH_ADDRSS_FROM_SOURCE:
                        case SCREENS.SCREEN_SEARCH_ADDRSS_FROM_DESTINATION:
                            if (m_AddressSM == null || toRebuildTheCurrentScreen)
                            {
                                m_AddressSM = new SearchAddressScreenManager(this, result);
                                createScreen(m_AddressSM);
                            }
                            m_AddressSM.UpdateNotify(result);
                            ChangeCurrentForm(m_AddressSM);
                            break;

                        case SCREENS.SCREEN_MENU_SEARCH_POI:
                        case SCREENS.SCREEN_MENU_SEARCH_YP:
                        case SCREENS.SCREEN_MENU_SEARCH_WP:
                            if (m_PoiMenuSM == null || toRebuildTheCurrentScreen)
                            {
                                m_PoiMenuSM = new SearchPoiMenuScreenManager(this, result);
                                createScreen(m_PoiMenuSM);
                            }
                            else
                            {
                                // A kept manager serves three ids by SearchType: 0 for
                                // SCREEN_MENU_SEARCH_POI, 1 for SCREEN_MENU_SEARCH_YP and 2 for
                                // SCREEN_MENU_SEARCH_WP. It is notified only when the requested
                                // id's type differs from its current one. Example: with SearchType
                                // 1, SCREEN_MENU_SEARCH_POI calls UpdateNotify, while
                                // SCREEN_MENU_SEARCH_YP shows the screen as it was.
                                int currentSearchType = m_PoiMenuSM.SearchType;
                                Boolean switchToTheSameScreenAndTheSearchTypeDiffer = false;
                                if (result == SCREENS.SCREEN_MENU_SEARCH_POI && currentSearchType != 0)
                                {
                                    switchToTheSameScreenAndTheSearchTypeDiffer = true;
                                }
                                else if (result == SCREENS.SCREEN_MENU_SEARCH_YP && currentSearchType != 1)
                                {
                                    switchToTheSameScreenAndTheSearchTypeDiffer = true;
                                }
                                else if (result == SCREENS.SCREEN_MENU_SEARCH_WP && currentSearchType != 2)
                                {
                                    switchToTheSameScreenAndTheSearchTypeDiffer = true;
                                }
                                if (switchToTheSameScreenAndTheSearchTypeDiffer)
                                {
                                    m_PoiMenuSM.UpdateNotify(result);
                                }
                            }
                            ChangeCurrentForm(m_PoiMenuSM);
                            break;

                        case SCREENS.SCREEN_SEARCH_POI:
                        case SCREENS.SCREEN_SEARCH_WP:
                        case SCREENS.SCREEN_SEARCH_YP:
                            // A newly built manager gets no UpdateNotify here; only a kept manager
                            // is notified with the new id.
                            if (m_PoiSM == null || toRebuildTheCurrentScreen)
                            {
                                m_PoiSM = new SearchPOIScreenManager(this, result);
                                createScreen(m_PoiSM);
                            }
                            else
                            {
                                m_PoiSM.UpdateNotify(result);
                            }
                            ChangeCurrentForm(m_PoiSM);
                            break;

                        case SCREENS.SCREEN_SELECT_COORDINATE_FROM_LOCATION_COMBOBOX:
                        case SCREENS.SCREEN_SELECT_COORDINATE:
                            if (m_CoordSM == null || toRebuildTheCurrentScreen)
                            {
                                m_CoordSM = new CoordinateScreenManager(this, result);
                                createScreen(m_CoordSM);
                            }
                            m_CoordSM.UpdateNotify(result);
                            ChangeCurrentForm(m_CoordSM);
                            break;

                        case SCREENS.SCREEN_RESULTS_ADDRESS:
                        case SCREENS.SCREEN_RESULTS_YP_AROUND_ADDRESS:
                        case SCREENS.SCREEN_RESULTS_YP_WITHIN_CITY:
                        case SCREENS.SCREEN_RESULTS_LAST:
                        case SCREENS.SCREEN_RESULTS_POI_AROUND_ADDRESS:
                        case SCREENS.SCREEN_RESULTS_POI_WITHIN_CITY:
                        case SCREENS.SCREEN_RESULTS_FROM_SMS:
                        case SCREENS.SCREEN_WEATHER_RESULT:
                        case SCREENS.SCREEN_RESULTS_WHITE_PAGES:
                            // All result ids share one ResultScreenManager, which is disposed and
                            // built again on every switch. Back navigation reaches it through
                            // SCREEN_RESULTS_LAST, the id these screens are pushed under.
                            if (m_ResultSM != null)
                            {
                                m_ResultSM.disposeScreen();
                                m_ResultSM = null;
                            }
                            m_ResultSM = new ResultScreenManager(this, result);
                            createScreen(m_ResultSM);
                            m_ResultSM.UpdateNotify(result);
                            ChangeCurrentForm(m_ResultSM);
                            break;

                        case SCREENS.SCREEN_RESULTS_ROUTE:
                            // isRouteResultsScreenIsBack lets SCREEN_BACK stop at
                            // SCREEN_LAST_RESULTS_ROUTE, the id this screen is pushed under.
                            m_dataManager.isRouteResultsScreenIsBack = true;
                            if (m_routeResultSM != null)
                            {
                                m_routeResultSM.disposeScreen();
                                m_routeResultSM = null;
                            }
                            m_routeResultSM = new RouteResultsScreenManager(this, result);
                            createScreen(m_routeResultSM);
                            m_routeResultSM.UpdateNotify(result);
                            ChangeCurrentForm(m_routeResultSM);
                            break;

                        case SCREENS.SCREEN_LAST_RESULTS_ROUTE:
                            // The route results manager kept from SCREEN_RESULTS_ROUTE is reused
                            // without UpdateNotify; only a newly built one is notified.
                            if (m_routeResultSM == null || toRebuildTheCurrentScreen)
                            {
                                m_routeResultSM = new RouteResultsScreenManager(this, result);
                                createScreen(m_routeResultSM);
                                m_routeResultSM.UpdateNotify(result);
                            }
                            ChangeCurrentForm(m_routeResultSM);
                            break;

                        case SCREENS.SCREEN_MAP:
                        case SCREENS.SCREEN_MAP_FROM_TBT:
                            if (m_MapSM == null || toRebuildTheCurrentScreen)
                            {
                                m_MapSM = new MapScreenManager(this, result);
                                createScreen(m_MapSM);
                            }
                            // One map manager serves both map ids, so its id is updated first. It
                            // is made current before UpdateNotify, as are the arrows and GPS scan
                            // screens, while most other cases do the opposite.
                            m_MapSM.UpdateScreenManagerID(result);
                            ChangeCurrentForm(m_MapSM);
                            m_MapSM.UpdateNotify(result);
                            break;

                        case SCREENS.SCREEN_ROUTE:
                            if (m_RouteSM == null || toRebuildTheCurrentScreen)
                            {
                                m_RouteSM = new RouteScreenManager(this, result);
                                createScreen(m_RouteSM);
                            }
                            m_RouteSM.UpdateNotify(result);
                            ChangeCurrentForm(m_RouteSM);
                            break;

                        case SCREENS.SCREEN_ROUTE_SETTINGS:
                        case SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_NAV:
                        case SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_CALC:
                            if (m_RouteSettingsSM == null || toRebuildTheCurrentScreen)
                            {
                                m_RouteSettingsSM = new RouteSettingScreenManager(this, result);
                                createScreen(m_RouteSettingsSM);
                            }
                            m_RouteSettingsSM.UpdateNotify(result);
                            ChangeCurrentForm(m_RouteSettingsSM);
                            break;

                        case SCREENS.SCREEN_WEATHER:
                            if (m_WeatherSM == null || toRebuildTheCurrentScreen)
                            {
                                m_WeatherSM = new WeatherScreenManager(this, result);
                                createScreen(m_WeatherSM);
                            }
                            m_WeatherSM.UpdateNotify(result);
                            ChangeCurrentForm(m_WeatherSM);
                            break;

                        case SCREENS.SCREEN_FAVORITES:
                            if (m_FavoritesSM == null || toRebuildTheCurrentScreen)
                            {
                                m_FavoritesSM = new FavoritesScreenManager(this, result);
                                createScreen(m_FavoritesSM);
                            }
                            m_FavoritesSM.UpdateNotify(result);
                            ChangeCurrentForm(m_FavoritesSM);
                            break;

                        case SCREENS.SCREEN_LOGIN:
                            // Switching to the login screen while it is already showing does
                            // nothing.
                            if (result == currentScreenId)
                            {
                                break;
                            }
                            if (m_LoginSM == null || toRebuildTheCurrentScreen)
                            {
                                m_LoginSM = new LoginScreenManager(this, result);
                                createScreen(m_LoginSM);
                            }
                            m_LoginSM.UpdateNotify(result);
                            ChangeCurrentForm(m_LoginSM);
                            break;

                        case SCREENS.SCREEN_TOOLS_MENU:
                            if (m_ToolsMenuSM == null || toRebuildTheCurrentScreen)
                            {
                                m_ToolsMenuSM = new ToolsMenuScreenManager(this, result);
                                createScreen(m_ToolsMenuSM);
                            }
                            m_ToolsMenuSM.UpdateNotify(SCREENS.SCREEN_TOOLS_MENU);
                            ChangeCurrentForm(m_ToolsMenuSM);
                            break;

                        case SCREENS.SCREEN_SETTINGS_MENU:
                            if (m_SettingsMenuSM == null || toRebuildTheCurrentScreen)
                            {
                                m_SettingsMenuSM = new SettingsMenuScreenManager(this, result);
                                createScreen(m_SettingsMenuSM);
                            }
                            // The settings menu and tell-a-friend screens are shown without
                            // UpdateNotify.
                            ChangeCurrentForm(m_SettingsMenuSM);
                            break;

                        case SCREENS.SCREEN_TELL_A_FRIEND:
                            if (m_SendSmsSM == null || toRebuildTheCurrentScreen)
                            {
                                m_SendSmsSM = new SendSMScreenManager(this, result);
                                createScreen(m_SendSmsSM);
                            }
                            ChangeCurrentForm(m_SendSmsSM);
                            break;

                        case SCREENS.SCREEN_ARROWS:
                            if (m_ArrowSM == null || toRebuildTheCurrentScreen)
                            {
                                m_ArrowSM = new ArrowsScreenManager(this, result);
                                createScreen(m_ArrowSM);
                            }
                            ChangeCurrentForm(m_ArrowSM);
                            m_ArrowSM.UpdateNotify(result);
                            break;

                        case SCREENS.SCREEN_HELP_MENU:
                            if (m_HelpMenuSM == null || toRebuildTheCurrentScreen)
                            {
                                m_HelpMenuSM = new HelpMenuScreenManager(this, result);
                                createScreen(m_HelpMenuSM);
                            }
                            m_HelpMenuSM.UpdateNotify(SCREENS.SCREEN_HELP_MENU);
                            ChangeCurrentForm(m_HelpMenuSM);
                            break;

                        case SCREENS.SCREEN_GPS_SCAN:
                            if (m_GpsScanSM == null || toRebuildTheCurrentScreen)
                            {
                                m_GpsScanSM = new GpsScanScreenManager(this, result);
                                createScreen(m_GpsScanSM);
                            }
                            ChangeCurrentForm(m_GpsScanSM);
                            m_GpsScanSM.UpdateNotify(SCREENS.SCREEN_GPS_SCAN);
                            break;

                        case SCREENS.SCREEN_HELP:
                        case SCREENS.SCREEN_HELP_MORE_INFORMATION:
                            // Help, provision, terms of use, premium-by-SMS and route help
                            // managers are built anew on every switch; cleanCurrentSM drops most
                            // of them once another screen replaces them.
                            m_HelpSM = new HelpScreenManager(this, result);
                            createScreen(m_HelpSM);
                            m_HelpSM.UpdateNotify(result);
                            ChangeCurrentForm(m_HelpSM);
                            break;

                        case SCREENS.SCREEN_PROVISION_DATA:
                        case SCREENS.SCREEN_MENU_PREMIUM:
                            m_provisionSM = new ProvisionDataScreenManager(this, result);
                            createScreen(m_provisionSM);
                            m_provisionSM.UpdateNotify(result);
                            ChangeCurrentForm(m_provisionSM);
                            break;

                        case SCREENS.SCREEN_TERMS_OF_USE:
                        case SCREENS.SCREEN_TERMS_OF_USE_FOR_PREMIUM:
                            m_termsOfUseSM = new TermsOfUseScreenManager(this, result);
                            createScreen(m_termsOfUseSM);
                            ChangeCurrentForm(m_termsOfUseSM);
                            break;

                        case SCREENS.SCREEN_PREMIUM_BY_SMS_MENU:
                            m_premium_by_SMS_menu = new PremiumBySMSMenuScreenManager(this, result);
                            createScreen(m_premium_by_SMS_menu);
                            ChangeCurrentForm(m_premium_by_SMS_menu);
                            break;

                        case SCREENS.SCREEN_HELP_ROUTE:
                        case SCREENS.SCREEN_HELP_ROUTE_DISCLAIMER:
                            m_RouteHelpSM = new HelpRouteScreenManager(this, result);
                            createScreen(m_RouteHelpSM);
                            m_RouteHelpSM.UpdateNotify(result);
                            ChangeCurrentForm(m_RouteHelpSM);
                            break;

                        case SCREENS.SCREEN_FAVORITE_NAME:
                            if (m_FavoriteNameSM == null || toRebuildTheCurrentScreen)
                            {
                                m_FavoriteNameSM = new FavoriteNameScreenManager(this, result);
                                createScreen(m_FavoriteNameSM);
                            }
                            m_FavoriteNameSM.UpdateNotify(result);
                            ChangeCurrentForm(m_FavoriteNameSM);
                            break;

                        case SCREENS.SCREEN_TEXT:
                            if (m_TextScreenManager == null || toRebuildTheCurrentScreen)
                            {
                                m_TextScreenManager = new TextScreenManager(this, result);
                                createScreen(m_TextScreenManager);
                            }
                            m_TextScreenManager.UpdateNotify(result);
                            ChangeCurrentForm(m_TextScreenManager);
                            break;

                        case SCREENS.SCREEN_REGIONAL_SETTINGS:                
                        case SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME:
                            // Both regional ids set wasOnceSwitchedToRegionalSettingsFirstLoad. A
                            // kept manager whose id is SCREEN_REGIONAL_SETTINGS_FIRST_TIME is
                            // disposed and built again, while one with SCREEN_REGIONAL_SETTINGS is
                            // reused and notified with the requested id.
                            m_dataManager.wasOnceSwitchedToRegionalSettingsFirstLoad = true;
                            if  (m_RegionalSetSM != null && m_RegionalSetSM.getScreenManagerId() == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
                            {
                                m_RegionalSetSM.disposeScreen();
                                m_RegionalSetSM = null;
                            }
                            if (m_RegionalSetSM == null || toRebuildTheCurrentScreen)
                            {
                                m_RegionalSetSM = new RegionalSettingScreenManager(this, result);
                                createScreen(m_RegionalSetSM);
                            }
                            m_RegionalSetSM.UpdateNotify(result);
                            ChangeCurrentForm(m_RegionalSetSM);
                            break;

                        case SCREENS.SCREEN_GENERAL_SETTINGS:                        
                            if (m_GeneralSettingsSM == null || toRebuildTheCurrentScreen)
                            {
                                m_GeneralSettingsSM = new GeneralSettingScreenManager(this, result);
                                createScreen(m_GeneralSettingsSM);
                            }
                            m_GeneralSettingsSM.UpdateNotify(result);
                            ChangeCurrentForm(m_GeneralSettingsSM);
                            break;

                        default:
                            // Ids without a case, such as LOAD_SEQ_FIN_SCREEN_NO_CHANGE,
                            // SCREEN_OPENING_DURING_APP_RUNNING and SCREEN_GO_FROM, end the switch
                            // here: nothing is shown and ScreenStack is left unchanged.
                            return;
                    }
                }

                //the screen was not configured properly
                if (result == SCREENS.NOTHING)
                {
                    return;
                }

                currentScreenId = m_currentScreenManager.ScreenManagerId;

                if (screenId != SCREENS.SCREEN_BACK)
                {
                    SCREENS toAdd;
                    // Results screens go on the stack as SCREEN_RESULTS_LAST and route results as
                    // SCREEN_LAST_RESULTS_ROUTE, the ids whose cases bring them back, and an id
                    // equal to the top is not pushed again. Example: SCREEN_RESULTS_ADDRESS pushes
                    // SCREEN_RESULTS_LAST; a following SCREEN_RESULTS_POI_WITHIN_CITY finds that
                    // on top and pushes nothing.
                    if (isResultOrFavoriteScreen(screenId, false))
                    {
                        toAdd = SCREENS.SCREEN_RESULTS_LAST;
                    }
                    else if (screenId == SCREENS.SCREEN_RESULTS_ROUTE)
                    {
                        toAdd = SCREENS.SCREEN_LAST_RESULTS_ROUTE;
                    }
                    else
                    {
                        toAdd = screenId;
                    }

                    if (ScreenStack.Count == 0 || (SCREENS)ScreenStack.Peek() != toAdd)
                    {
                        ScreenStack.Push(toAdd);
                    }
                }                
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Clears the switching flag on every exit, including the early returns and the
                // swallowed exceptions above.
                isInSwitching(0);
            }
        }

        private void createScreen(LNScreenManager screenManager)
        {
            // The screen receives its manager before the manager receives the screen, and build()
            // runs last, once both links exist.
            LNScreen screen = new LNScreen();
            screen.init(this, screenManager);
            screenManager.init(screen);
            screenManager.build();
        }

        public void ChangeCurrentForm(LNScreenManager SM)
        {
            ChangeCurrentForm(SM, true);
        }

        public void ChangeCurrentForm(LNScreenManager SM, bool notFromMessageBox)
        {
            // A null manager only clears m_currentForm; m_currentScreenManager keeps the previous
            // manager.
            if (SM == null)
            {
                m_currentForm = null;
                return;
            }

            try
            {
                // Takes the gate shared with handleStoredMessages, so the manager swap and any
                // pending message action don't run while queued messages are being moved.
                autoResetEvent.WaitOne();
                StopProgressBar();

                // The old manager is cleaned while m_currentForm still refers to its form, which
                // cleanCurrentSM may close.
                if (m_currentScreenManager != null && m_currentScreenManager != SM)
                {
                    SCREENS currentSM_Id = m_currentScreenManager.getScreenManagerId();
                    cleanCurrentSM(currentSM_Id);
                }

                m_currentScreenManager = SM;

                // When the call follows a message box (notFromMessageBox false) that carries an
                // action, that action runs now. An ExposedMessageBox passes its data object to
                // handleAdAction; for any other box, the action string is parsed as an int id for
                // handleAction.
                if (!notFromMessageBox && msgBoxCurrent != null && msgBoxCurrent.actionDataObject != null)
                {
                    if (msgBoxCurrent is ExposedMessageBox)
                    {                        
                        LNScreenManager.handleAdAction(msgBoxCurrent.actionDataObject);
                    }
                    else
                    {
                        Int32 Id = Int32.Parse(msgBoxCurrent.actionDataObject.getString());
                        msgBoxCurrent.actionDataObject = null;
                        msgBoxCurrent = null;
                        LNScreen.messageCurrentDisplayed = null;
                        try
                        {
                            msgBoxCurrent.Dispose();
                        }
                        catch (Exception) { }
                        LNScreenManager.handleAction(Id);
                    }
                }

                // The gate is released before the new form is made visible and activated.
                autoResetEvent.Set();

                SM.GetForm.commVisible();

                m_currentForm = SM.GetForm;
                m_currentForm.Enabled = true;

                this.Enabled = true;

                StopProgressBar();

                // ActivateScreen runs only for ordinary switches; after a message box, the screen
                // only gets focus back.
                if (notFromMessageBox)
                {
                    SM.ActivateScreen();
                }

                SM.setFocus();
            }
            catch (Exception e)
            {
                // Set again so a failure can't leave the gate taken; Set on an event that is
                // already signalled leaves it signalled, so a second Set after the one above
                // changes nothing.
                autoResetEvent.Set();                
                println("ex change" + e.Message);
            }
        }

        private void cleanCurrentSM(SCREENS currentSM_Id)
        {
            // For the opening, login, route help, first-time regional settings, help, provision
            // data, premium-by-SMS, terms of use, GPS scan and tell-a-friend screens, the outgoing
            // form is closed and the manager dropped, so the next visit builds it again. Every
            // other manager keeps its form.
            if (currentSM_Id == SCREENS.SCREEN_OPENING)
            {
                cleanCurrentForm();
                m_OpeningSM = null;
            }
            else
                if (currentSM_Id == SCREENS.SCREEN_LOGIN)
                {
                    cleanCurrentForm();
                    m_LoginSM = null;
                }
                else
                    if (currentSM_Id == SCREENS.SCREEN_HELP_ROUTE || currentSM_Id == SCREENS.SCREEN_HELP_ROUTE_DISCLAIMER)
                    {
                        cleanCurrentForm();
                        m_RouteHelpSM = null;
                    }
                    else
                        if (currentSM_Id == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
                        {
                            cleanCurrentForm();
                            m_RegionalSetSM = null;
                        }
                        else
                            if (currentSM_Id == SCREENS.SCREEN_HELP || currentSM_Id == SCREENS.SCREEN_HELP_MORE_INFORMATION)
                            {
                                cleanCurrentForm();
                                m_HelpSM = null;
                            }
                            else
                                if (currentSM_Id == SCREENS.SCREEN_PROVISION_DATA)
                                {
                                    cleanCurrentForm();
                                    m_provisionSM = null;
                                }
                                else
                                    if (currentSM_Id == SCREENS.SCREEN_PREMIUM_BY_SMS_MENU)
                                    {
                                        cleanCurrentForm();
                                        m_premium_by_SMS_menu = null;
                                    }
                                    else
                                        if (currentSM_Id == SCREENS.SCREEN_TERMS_OF_USE || currentSM_Id == SCREENS.SCREEN_TERMS_OF_USE_FOR_PREMIUM)
                                        {
                                            cleanCurrentForm();
                                            m_termsOfUseSM = null;
                                        }
                                        else
                                            if (currentSM_Id == SCREENS.SCREEN_GPS_SCAN)
                                            {
                                                cleanCurrentForm();
                                                m_GpsScanSM = null;
                                            }
                                            else
                                                if (currentSM_Id == SCREENS.SCREEN_TELL_A_FRIEND)
                                                {
                                                    cleanCurrentForm();
                                                    m_SendSmsSM = null;
                                                }
        }

        private void cleanCurrentForm()
        {
            // Closes and forgets m_currentForm; ChangeCurrentForm sets the new form right
            // afterwards.
            if (m_currentForm != null)
            {
                m_currentForm.Close();
                m_currentForm = null;
            }
        }

        public void deleteRouteResultsScreen()
        {
            // Disposes and drops the route results manager, so the next SCREEN_LAST_RESULTS_ROUTE
            // switch builds a new one.
            if (m_routeResultSM != null)
            {
                m_routeResultSM.disposeScreen();
                m_routeResultSM = null;
            }
        }
        
        public void waitingForResponse()
        {
            if (m_bStartProgressBarUp)
            {
                return;
            }

            m_bStartProgressBarUp = true;

            StartProgressBar();
        }

        public void allDataArrived()
        {
            m_bStartProgressBarUp = false;

            if (m_currentForm != null)
            {
                StopProgressBar();
            }

        }

        public void StartProgressBar()
        {
            if (m_currentForm != null)
            {
                ((LNScreen)m_currentForm).StartProgressBar();
            }
        }

        public void StopProgressBar()
        {
            if (m_currentForm != null)
            {
                ((LNScreen)m_currentForm).StopProgressBar();
            }
        }

        public void communicationProblem(Boolean terminate, byte commRequestType)
        {
            communicationProblem(terminate, commRequestType, null);
        }

        public void communicationProblem(Boolean terminate, byte commRequestType, String commRequestURL)
        {
            // Request type 1 is ignored, and type 2 only reports the failed sponsor image for the
            // given URL; any other type shows a message.
            if (commRequestType == 1)
            {
                return;
            }
            if (commRequestType == 2)
            {
                m_dataManager.notifyGetSponsorImageFailed(commRequestURL);
                return;
            }
            String communicationProblemStr = AmazeDictionary.get("EComProb");
            String exitStr = AmazeDictionary.get("MExit");

            if (terminate)
            {
                // A terminating problem is shown unless the application is already terminated.
                // isApplicationTerminateMessageDisplayed also makes handleResult return early and
                // ends the Loading loop. The message goes to ALL_SCREENS with an exit button
                // carrying action 101, one of the values that timerTaskTick follows with
                // startClosingSequence.
                if (!m_dataManager.isApplicationTerminated)
                {
                    m_dataManager.isApplicationTerminateMessageDisplayed = true;

                    CurrentScreenManager.screen.setMessage(communicationProblemStr, 0, null, new AmazeDataObject(exitStr, 101), SCREENS.ALL_SCREENS);
                }
            }
            else
            {
                // A non-terminating problem is shown at most once per screen manager; the flag
                // lives on the manager, so a newly built manager can show it again.
                if (!CurrentScreenManager.isCommProblemMessageHadShown)
                {
                    CurrentScreenManager.isCommProblemMessageHadShown = true;
                    CurrentScreenManager.screen.setMessage(AmazeDictionary.get("EComProb"), 0, 2, CurrentScreenManager.getScreenManagerId(), false);
                }
            }
        }

        public void timerTaskTick()
        {
            // Does nothing while switchScreen is running, so messages and animation don't act on a
            // half-swapped screen.
            if (isInSwitching(2))
            {
                return;
            }

            if (m_dataManager.msgTypeToHandle > 0)
            {
                // The pending type is copied and cleared before it is handled, so a type set
                // during handling waits for the next tick instead of being erased. Types 102, 101,
                // 108 and 109 then start the closing sequence and end the tick; values of zero or
                // below mean nothing is pending.
                int copyOfMsgTypeToHandle = m_dataManager.msgTypeToHandle;
                m_dataManager.msgTypeToHandle = 0;

                CurrentScreenManager.handleResponseFromMessage(copyOfMsgTypeToHandle);
                if (copyOfMsgTypeToHandle == 102 || copyOfMsgTypeToHandle == 101 ||
                    copyOfMsgTypeToHandle == 108 || copyOfMsgTypeToHandle == 109)
                {
                    m_dataManager.startClosingSequence();
                    return;
                }
            }

            if (isReOpenGPSExternal)
            {
                isReOpenGPSExternal = false;
                OpenGPS(false);
                return;
            }

            // Without a screen form, there is nothing to show messages on or to animate.
            if (m_currentForm == null)
            {
                return;
            }

            try
            {
                // Queued messages are moved first, then the current screen animates; an exception
                // from either is swallowed and the tick ends.
                handleStoredMessages();
                CurrentScreenManager.callAnimate();
            }
            catch (Exception e)
            {
            }
        }

        public void routeEnded()
        {
            // The arrows screen gets the full routeEnded only when its form is the one showing,
            // and SetRouteEnded otherwise. The map manager is told whenever it exists, and the
            // radar only while it is the current screen.
            if (m_ArrowSM != null)
            {
                if (m_currentForm.Equals(m_ArrowSM.GetForm))
                {
                    m_ArrowSM.routeEnded();
                }
                else
                {
                    m_ArrowSM.SetRouteEnded();
                }
            }
            if (m_MapSM != null)
            {
                m_MapSM.routeEnded();
            }
            if (m_RadarScreenManager != null && CurrentScreenId == SCREENS.SCREEN_RADAR)
            {
                m_RadarScreenManager.routeEnded();
            }
        }

        public void calculatingNewRoute()
        {
            // Only a map or arrows screen that is currently showing is told about the new route.
            if (m_ArrowSM != null)
            {
                if (m_currentForm.Equals(m_ArrowSM.GetForm))
                {
                    m_ArrowSM.calculatingNewRoute();
                }
            }
            if (m_MapSM != null)
            {
                if (m_currentForm.Equals(m_MapSM.GetForm))
                {
                    m_MapSM.calculatingNewRoute();
                }
            }
        }
        
        ///////////////////////////////////////////////////////////////
        //---------------------GPS OPen / Close listen
        ///////////////////////////////////////////////////////////////

        public LNLocationProviderEngine LocationProvider
        {
            get
            {
                return locationProvider;
            }
        }

        public void OpenGPS(bool bSave)
        {
            // The provider is created once and reused; start() is called on it on every call.
            if (locationProvider == null)
            {
                locationProvider = new LNLocationProviderEngine(this);
            }
            locationProvider.start();
        }

        public String[] GetSerialPorts()
        {
            // Asking for the ports without a provider creates and starts one first.
            if (locationProvider == null)
            {
                OpenGPS(false);
            }

            return locationProvider.GetSerialPorts();
        }

        public void CloseGPS(LNLocationProvider.ProviderType providerType)
        {
            if (locationProvider != null)
            {
                locationProvider.Close();
            }
        }

        #region Gets
        delegate int GetHeightCallback();

        delegate int GetWidthCallback();

        public bool isPortraitOrientation()
        {
            // Before any screen form exists, orientation comes from the static size, where 240 by
            // 320 gives portrait; after that, the current screen answers.
            if (m_currentForm == null)
            {
                return MainFSM.SCREEN_WIDTH < MainFSM.SCREEN_HEIGHT;
            }
            else
            {
                return ((LNScreen)m_currentForm).isPortrait();
            }
        }
        #endregion //Gets

        public void initializeAdsSM()
        {
            // Only drops the reference; the next SCREEN_SALES_AND_BENEFITS switch then builds a
            // new advertisement manager.
            m_AdvertisementSM = null;
        }

        public 
        delegate void addMessageToScreenCallback (MessageItem messageItem);

        private void addMessageToScreen(MessageItem messageItem)
        {
            InputDevice.getInstance().Enabled = false;
            if (InvokeRequired)
            {
                this.Invoke(new addMessageToScreenCallback(addMessageToScreen), new object[] { messageItem });
                return;
            }

            // A modal message first takes focus away from the current screen.
            if (messageItem.IsModal)
            {
                CurrentScreenManager.loseFocus();
            }
            // An exposed message becomes an ExposedMessageBox holding that single item; this
            // method does not call Show on it.
            if (messageItem.IsExposed)
            {
                ArrayList itemsToDisplay = new ArrayList();
                itemsToDisplay.Add(messageItem.ObjectToDisplay);
                msgBoxCurrent = new ExposedMessageBox(itemsToDisplay, (byte)messageItem.Style, messageItem.IsWaitForResultsToFinishExposure);
                return;
            }
            String textPrimaryButton = messageItem.PrimaryButton != null ? messageItem.PrimaryButton.getString() : null;
            String textSecondaryButton = messageItem.SecondaryButton != null ? messageItem.SecondaryButton.getString() : null;
            // A message with either button becomes a button message box; when its menuOk is false,
            // it gets its mainMenuBar as its menu before Show.
            if (messageItem.PrimaryButton != null || messageItem.SecondaryButton != null)
            {
                msgBoxCurrent = new LNMessageBox(this, (String)messageItem.ObjectToDisplay, (byte)messageItem.Style, messageItem.PrimaryButton, messageItem.SecondaryButton);
                if (!msgBoxCurrent.menuOk)
                {
                    msgBoxCurrent.Menu = msgBoxCurrent.mainMenuBar;
                }
                msgBoxCurrent.Show();
                return;
            }
            // Without buttons, the message becomes a timed box built from the one item, its
            // Duration and the modal flag.
            msgBoxCurrent = new LNMessageBox(this, new object[] { messageItem.ObjectToDisplay }, new int[] { messageItem.Duration }, (byte)messageItem.Style, messageItem.IsModal);

        }

        public bool handleStoredMessages()
        {
            bool isMessageFinishedFromScreenManager = false;
            try
            {
                // Holds the gate shared with ChangeCurrentForm for the whole pass.
                autoResetEvent.WaitOne();

                //check if the displayed message is from the previous screen
                if (LNScreen.messageCurrentDisplayed != null)
                {
                    // && binds tighter than ||: a displayed message is dropped when it belongs to
                    // another screen and not to ALL_SCREENS, or when it is already handled.
                    // ALL_SCREENS messages therefore survive screen changes, and dropping one
                    // makes the method return true.
                    if (LNScreen.messageCurrentDisplayed.ScreenId != CurrentScreenId && LNScreen.messageCurrentDisplayed.ScreenId != SCREENS.ALL_SCREENS
                        || LNScreen.messageCurrentDisplayed.IsMessageHandled)
                    {
                        LNScreen.messageCurrentDisplayed = null;

                        // A floating box is closed unless it is already closing; the box is then
                        // disposed and forgotten.
                        if (msgBoxCurrent != null && msgBoxCurrent.IsFloating && !msgBoxCurrent.isInCloseProcess)
                        {
                            msgBoxCurrent.closeMessage();
                        }
                        try
                        {
                            msgBoxCurrent.Dispose();
                        }
                        catch (Exception e) { println("dipose message ex is " + e.Message); }

                        msgBoxCurrent = null;
                        isMessageFinishedFromScreenManager = true;
                    }
                }

                int numberOfsMessagesInQueue = LNScreen.messageQueue.Count;

                //remove messages from the queue that should not be displayed
                if (m_dataManager.msgToDeleteFromQueue.Count > 0)
                {
                    // Queued messages listed in msgToDeleteFromQueue are removed, and each id is
                    // taken off the list when it matches; the index only advances when nothing was
                    // removed. Example: queue ids 4, 7, 9 with list 7, 12 leave queue 4, 9 and
                    // list 12. With an empty queue, the whole list is cleared.
                    if (numberOfsMessagesInQueue > 0)
                    {
                        int index = 0;
                        while (index < LNScreen.messageQueue.Count)
                        {
                            MessageItem msg = (MessageItem)LNScreen.messageQueue[index];
                            if (m_dataManager.msgToDeleteFromQueue.Contains(msg.Id))
                            {
                                LNScreen.messageQueue.RemoveAt(index);
                                m_dataManager.msgToDeleteFromQueue.Remove(msg.Id);
                            }
                            else
                            {
                                index++;
                            }
                        }
                    }
                    else
                    {
                        m_dataManager.msgToDeleteFromQueue.Clear();
                    }
                    numberOfsMessagesInQueue = LNScreen.messageQueue.Count;
                }

                if (LNScreen.messageCurrentDisplayed == null)
                {
                    if (numberOfsMessagesInQueue > 0 && m_dataManager.msgTypeToHandle == 102 ||
                         m_dataManager.msgTypeToHandle == 108)
                    {
                        for (int i = 0; i < numberOfsMessagesInQueue; i++)
                        {
                            LNScreen.messageQueue.RemoveAt(0);
                        }
                    }

                    //check if the queue contain messages - if contain & no messageCurrentDisplayed display the message
                    numberOfsMessagesInQueue = LNScreen.messageQueue.Count;
                    // Messages are taken from the head. One for another screen, and not for
                    // ALL_SCREENS, is discarded; the first that fits is shown and ends the loop,
                    // and the rest stay queued. Example: on SCREEN_MAP, a queue of a favourites
                    // message, an ALL_SCREENS message and a map message drops the first, shows the
                    // second and keeps the third.
                    if (numberOfsMessagesInQueue > 0)
                    {
                        for (int i = 0; i < numberOfsMessagesInQueue; i++)
                        {
                            try
                            {
                                LNScreen.messageCurrentDisplayed = (MessageItem)LNScreen.messageQueue[0];
                                LNScreen.messageQueue.RemoveAt(0);
                            }
                            catch (Exception e)
                            {
                                // An entry that fails, such as one that isn't a MessageItem, is
                                // removed from the head and the next entry is tried.
                                LNScreen.messageQueue.RemoveAt(0);
                                continue;
                            }
                            if (LNScreen.messageCurrentDisplayed != null && LNScreen.messageCurrentDisplayed.ScreenId != CurrentScreenId && LNScreen.messageCurrentDisplayed.ScreenId != SCREENS.ALL_SCREENS)
                            {
                                LNScreen.messageCurrentDisplayed = null;
                            }
                            else if (LNScreen.messageCurrentDisplayed != null)
                            {
                                addMessageToScreen(LNScreen.messageCurrentDisplayed);
                                break;
                            }
                        }
                    }
                }
                // The gate is given back on both the normal path and the exception path.
                autoResetEvent.Set();
            }
            catch (Exception e)
            {
                println("ex handle " + e.Message);
                autoResetEvent.Set();
            }
            return isMessageFinishedFromScreenManager;
        }
    }
}
