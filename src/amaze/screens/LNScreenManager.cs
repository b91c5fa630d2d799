/*
 * Base manager that every screen's controller builds on: it owns one LNScreen, builds its soft-key
 * menus, restores focus, fills geo-item comboboxes and reacts to server responses and message-box
 * buttons. init must run before build, rebuild or any menu builder, because they all work through
 * the screen field that init sets. A periodic timer path reaches animate through callAnimate,
 * which throttles calls and refreshes the GPS icon, progress bar and one-time teaser prompts.
 * Message buttons carry integer action codes that come back through handleResponseFromMessage,
 * which marshals to the UI thread and dispatches on the code. Shared state lives in DataManager,
 * in a few static flags and in static graphics colours.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.audio;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.tbt;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.location.api;
using com.renvavo.infra.ui;
using com.renvavo.util;
using Version = com.renvavo.amaze.engine.Version;

namespace com.renvavo.amaze.screens
{
    /// <summary>
    /// Subclasses override the virtual hooks (animate, itemAction, handleKeyDown,
    /// getSelectedGeoItem and others) and reuse the rest. Integer constants below are the action
    /// codes placed on message-box buttons. handleResponseFromMessage switches on them, so a
    /// button's code and its case must stay in step.
    /// </summary>
    public class LNScreenManager
    {
        public const int MESSAGE_RESP_HANDLE_TYPE_NONE = 0; // Do not change!!! In many places we assume that the response is 0
        public const int MESSAGE_RESP_HANDLE_TYPE_COMM_PROB_FORM_TERM = 101;
        public const int MESSAGE_RESP_HANDLE_TYPE_CONFIRM_EXIT = 102;
        public const int MESSAGE_UPDATE_BRAND_DATA_EXONYM_CLASSIFICATION_CONTINUE = 103;
        public const int MESSAGE_UPDATE_BRAND_VERSION_DATA_EXONYM_CLASSIFICATION_CONTINUE = 104;
        public const int MESSAGE_SYSTEM_OR_SPONSORSHIP = 105;
        public const int MESSAGE_RESP_HANDLE_TYPE_GPS_PROB_SWITCH = 107;
        public const int MESSAGE_RESP_HANDLE_DOWNLOAD = 108;
        public const int MESSAGE_RESP_HANDLE_EXIT = 109;
        public const int MESSAGE_RESP_HANDLE_CONTINUE = 110;

        public const int MESSAGE_RESP_HANDLE_TYPE_MAIN_MENU = 111;

        public const int MESSAGE_RESP_HANDLE_TYPE_BACK = 112;

        protected const int MESSAGE_RESP_HANDLE_TYPE_MAIN_MENU_SAVE_DATA = 113;

        protected const int MESSAGE_RESP_HANDLE_TYPE_BACK_SAVE_DATA = 114;

        protected const int MESSAGE_RESP_HANDLE_TYPE_BUTTON_ACCEPT_SUBSCRIBE_BY_SMS = 115;
        protected const int MESSAGE_RESP_HANDLE_TYPE_BUTTON_NOT_ACCEPT_SUBSCRIBE_BY_SMS = 116;
        protected const int MESSAGE_RESP_HANDLE_TYPE_BUTTON_ACCEPT_RETRIEVE_PASSWORD_SMS = 117;
        protected const int MESSAGE_RESP_HANDLE_TYPE_BUTTON_ACCEPT_UNSUBSCRIBE_BY_SMS = 118;
        protected const int MESSAGE_RESP_HANDLE_TYPE_BUTTON_NOT_ACCEPT_UNSUBSCRIBE_BY_SMS = 119;
        protected const int MESSAGE_RESP_HANDLE_TYPE_BUTTON_NOT_ACCEPT_RETRIEVE_PASSWORD_SMS = 120;

        public const int MESSAGE_RESP_HANDLE_TYPE_BUTTON_CONFIRM_CALCULATE_BY_LAST_GPS = 121;

        /// <summary>
        /// The members count up from 123, so the values are 123, 124, 125 and 126, and they do not
        /// collide with the other action codes.
        /// </summary>
        public enum ButtonCode
        {
            BUTTON_ACCEPT_LAST_GPS_POSITION_NAV = 123,
            BUTTON_ACCEPT_LAST_GPS_POISTION_CALC,
            BUTTON_GPS_SCAN,
            BUTTON_GPS_SCAN_FOR_NAVIGATE
        }

        /// <summary>
        /// Sent as the Yes and No codes of the sound-download question raised in CommNotify. Only
        /// the confirm code has a case in handleResponseFromMessage, so No just closes the message.
        /// </summary>
        public const int MESSAGE_RESP_CONFIRM_SOUND_TAR_DOWNLOAD = 130;
        public const int MESSAGE_RESP_CANCEL_SOUND_TAR_DOWNLOAD = 131;

        /// <summary>
        /// Teaser button codes. The teaser builders put them on buttons and
        /// handleResponseFromMessage dispatches them.
        /// </summary>
        public const int BUTTON_TEASER_ADD_MESSAGE = 800020;
        public const int BUTTON_TEASER_REGISTER_NOW = 800021;
        public const int BUTTON_TEASER_REGISTER_LATER = 800022;

        public const int BUTTON_ACCEPT_REGISTRATION_FULL_VERSION = 608;
        public const int BUTTON_DONT_ACCEPT_REGISTRATION_FULL_VERSION = 609;

        public const int BUTTON_TEASER_OK = 800050;
        public const int BUTTON_TEASER_BACK = 800051;

        /// <summary>
        /// Reset to false by ActivateScreen each time the screen is activated.
        /// </summary>
        public bool isCommProblemMessageHadShown;

        /// <summary>
        /// Static, so the value is shared by every manager instance. Once animate has checked the
        /// teaser condition, no screen runs that check again in this process.
        /// </summary>
        private static bool timeMessageHadShown;
        /// <summary>
        /// True while the teaser that animate showed on its own is still open. Register-now and
        /// register-later clear it, and register-later reads it to choose what the OK button of its
        /// follow-up message does.
        /// </summary>
        private static bool iscurrentScreenOpenTeaserMessage;

        /// <summary>
        /// Cached container control. addContainer sets it, and findFirstItemToFocus and
        /// resizeContainerHeight look it up again from containerIndex when it is null.
        /// </summary>
        public LnContainer container;

        //menu items
        public MainMenu mainMenu1;
        public MenuItem menuItemMenu;
        public MenuItem menuItemExitOrBack;
        public MenuItem menuItemBack;
        public MenuItem menuItemMainMenuScr;
        public MenuItem menuItemSearch;
        public MenuItem menuItemSearchAddress;
        public MenuItem menuItemSearchByKey;
        public MenuItem[] menuItemSearchByKeySub;
        public MenuItem menuItemSearchLocal;
        public MenuItem[] menuItemSearchAdvancedSub;
        public MenuItem menuItemSearchWP;
        public MenuItem[] menuItemSearchWPSub;
        public MenuItem menuItemSearchWeatherForecast;
        public MenuItem menuItemSelectCoordinate;
        public MenuItem menuItemCalculateRoute;
        public MenuItem menuItemSearchLastResults;
        public MenuItem menuItemSalesAndCoupons;
        public MenuItem menuItemMap;
        public MenuItem menuItemFavorites;
        public MenuItem menuItemTools;
        public MenuItem menuItemToolsSettings; // General configuration+Routing configuration
        public MenuItem menuItemToolsSettingsRegConf;
        public MenuItem menuItemToolsSettingsRouteConf;
        public MenuItem menuItemToolsSettingsGeneralConf;
        public MenuItem menuItemToolsGpsScan;
        public MenuItem menuItemToolsTellFriend;
        public MenuItem menuItemToolsPremium;
        public MenuItem menuItemToolsHelp;
        public MenuItem menuItemToolsHelpTerms;
        public MenuItem menuItemToolsHelpAbout;
        public MenuItem menuItemToolsHelpSearch;
        public MenuItem menuItemToolsHelpMap;
        public MenuItem menuItemToolsHelpRoute;
        public MenuItem menuItemToolsHelpRadar;
        public MenuItem menuItemToolsHelpTools;
        public MenuItem menuItemToolsHelpFavorit;
        public MenuItem menuItemToolsHelpVersion;
        protected MenuItem menuItemSponsor;
        protected MenuItem menuItemSponsorUrl;
        protected MenuItem menuItemSponsorCall;
        protected MenuItem menuItemSponsorVideo;


        public static bool isWaitToConfirmExitOnMissingResource;
        public static bool isWaitToConfirmCancelSoundsDownload;
        public static bool isWaitToConfirmBrandChange;
        public static bool isWaitToConfirmLoginFailure;

        public LNScreen screen;

        protected MainFSM.SCREENS screenManagerId;

        protected MainFSM mainForm;
        public DataManager dataManager;
        /// <summary>
        /// -1 until addContainer stores the index of the scrolling container. Focus handling and
        /// combobox building then put controls in that container instead of directly on the screen.
        /// </summary>
        public int containerIndex = -1;
        private string helpTitle = "";

        private int helpId;

        /// <summary>
        /// Index of the control that last had focus, counted at screen level.
        /// FIRST_AVAILABLE_CONTROL_INDEX means no control is remembered, and setFocus then falls
        /// back to the first focusable control.
        /// </summary>
        public int lastIndexFocused = Consts.FIRST_AVAILABLE_CONTROL_INDEX;

        /// <summary>
        /// Environment.TickCount value of the last animate call that passed the throttle. It starts
        /// at 0, so the first call nearly always passes.
        /// </summary>
        private int lastAnimateTime;

        /// <summary>
        /// Holds on to the FSM and its DataManager. No screen exists yet; init must provide one.
        /// </summary>
        public LNScreenManager(MainFSM mainFsm, MainFSM.SCREENS currentScreenManagerId)
        {
            mainForm = mainFsm;
            dataManager = mainForm.m_dataManager;
            screenManagerId = currentScreenManagerId;
        }

        /// <summary>
        /// Attaches the screen and adds its top components at once. Every other member uses screen,
        /// so this must come first.
        /// </summary>
        public void init(LNScreen screen)
        {
            this.screen = screen;
            this.screen.addTopComponents();
        }
        public MainFSM.SCREENS ScreenManagerId
        {
            get { return screenManagerId; }
        }
        public LNScreen GetForm
        {
            get { return this.screen; }
        }

        public MainFSM.SCREENS getScreenManagerId()
        {
            return screenManagerId;
        }

        /// <summary>
        /// Builds the screen controls, then pushes the day or night arrow colours that match the
        /// current night-mode flag into the static graphics settings, and returns the same screen.
        /// </summary>
        public virtual LNScreen build()
        {
            screen.build(true);
            if (screen != null)
            {
                setDayNightColors(MainFSM.getInstance().m_dataManager.NightModeOn);
            }
            return screen;
        }

        /// <summary>
        /// The screenID argument is ignored. The base version only asks the screen to refresh its
        /// own data.
        /// </summary>
        public virtual void UpdateNotify(MainFSM.SCREENS screenID)
        {
            screen.UpdateNotify();
        }

        /// <summary>
        /// Reacts to a parsed server response by its numeric type. Null responses are ignored.
        /// Types not handled here fall through with no effect.
        /// </summary>
        public virtual void CommNotify(ParsedResponse parsedResponse)
        {
            if (parsedResponse == null)
            {
                return;
            }

            int type = parsedResponse.getType();

            // Brand data update. The wait flag is raised first. Away from the opening screen the
            // user must confirm: the Continue button carries code 103 or 104, which
            // handleResponseFromMessage turns into OnBrandDataUpdateContinue(false or true). On
            // the opening screen the update starts at once with no prompt.
            if (type == 32 || type == 33)
            {
                // Ask user if continue with the update brand
                dataManager.isWaitToConfirmBrandChange = true;

                bool isVersion = type == 33;
                bool isOpeningScreen = screenManagerId == MainFSM.SCREENS.SCREEN_OPENING;

                if (!isOpeningScreen) {
                    int messageAction;
                    if (isVersion)
                    {
                        messageAction = MESSAGE_UPDATE_BRAND_VERSION_DATA_EXONYM_CLASSIFICATION_CONTINUE;
                    }
                    else
                    {
                        messageAction = MESSAGE_UPDATE_BRAND_DATA_EXONYM_CLASSIFICATION_CONTINUE;
                    }

                    screen.setMessage(AmazeDictionary.get("ConfirmBrandDataIsUpdated"), 1, null, new AmazeDataObject(AmazeDictionary.get("BCont"), messageAction), MainFSM.SCREENS.ALL_SCREENS);
                    return;
                } else {
                    OnBrandDataUpdateContinue(isVersion);
                }
            } else if (type == 37 && !dataManager.isSponsorshipSoundWasPlayed) { // First time arrived in this response, play it
                dataManager.isSponsorshipSoundWasPlayed = true;
                ResourceItem[] responseData = ((ResourceItem[])parsedResponse.getData());
                String soundName = responseData[0].getResource();
                if (soundName != null)
                {
                    AudioManager.getInstance(dataManager).add(soundName);
                    MainFSM.getInstance().m_dataManager.reportManager.addUpdateSponsorshipReportAction(10);
                }

            } else if (type == 34) {
                // Removes the wait message whose id OnBrandDataUpdateContinue stored, then sets
                // the id to -1 so it is not removed twice. When the brand data is marked
                // corrupted, control goes to the communication-problem flow and the method stops
                // there.
                screen.removeFloatingMessage(dataManager.msgIdUpdateBrandResources);
                dataManager.msgIdUpdateBrandResources = -1;
                dataManager.isWaitToConfirmBrandChange = false;
                if (dataManager.isBrandDataCorrupted) {
                    mainForm.communicationProblem(false, 0);
                    return;
                }
            } else if (type == 46) {
                // Only the first advertisement of the response is wrapped in a one-item list and
                // shown as an exposed message. Any further items are dropped.
                Advertisement[] adItems=(Advertisement[])parsedResponse.getData();
                ArrayList adItenAsArrayList = new ArrayList();
                adItenAsArrayList.Add(adItems[0]);
                screen.setExposedMessage(adItenAsArrayList, 3,MainFSM.SCREENS.ALL_SCREENS,true,false);
            } else if (type == 47) {
                // Only refreshes which full-menu items are enabled. It uses the same routine that
                // runs whenever the menu pops up.
                setFullMenuItemsEnabled();
            } else if (type == 31) {
                // Asks whether to download sounds. Yes carries
                // MESSAGE_RESP_CONFIRM_SOUND_TAR_DOWNLOAD, which leads handleResponseFromMessage
                // to call loadSounds.
                screen.setMessage(AmazeDictionary.get("QuestionUpdateSounds"), 4, new AmazeDataObject(AmazeDictionary.get("BYes"), MESSAGE_RESP_CONFIRM_SOUND_TAR_DOWNLOAD), new AmazeDataObject(AmazeDictionary.get("BNo"), MESSAGE_RESP_CANCEL_SOUND_TAR_DOWNLOAD), MainFSM.SCREENS.ALL_SCREENS);
            }
        }

        /// <summary>
        /// Throttled entry point for periodic animation. When less than
        /// getFilterAnimateTimeInMillis has passed since the last accepted call, it returns false
        /// without doing any work.
        /// </summary>
        public virtual bool callAnimate() {
            if (!filterAnimate()) {
                return false;
            }
            return animate();
        }


        /// <summary>
        /// Periodic per-screen update. It returns true when something visible changed. A pending
        /// rebuild wins: the flag is cleared, the GPS images are reset and the current screen is
        /// switched to again, and the call returns false without doing the other steps.
        /// </summary>
        public virtual bool animate()
        {
            if (screen.toRebuild)
            {
                screen.toRebuild = false;

                LNScreen.resetGPSImages();
                screen.switchToNextScreen(MainFSM.getInstance().CurrentScreenId, true);
                return false;
            }
            bool screenHasChanged = false;
            LNLocationProvider.GpsStatuses gpsStatus = dataManager.getGpsStatus();

            // On the first animate after activation the GPS state icon is made visible once. The
            // flag is then cleared so later calls skip this step.
            if (screen.isJustActivated) {
                screen.GpsStateIcon.SetVisible(true);
                screen.isJustActivated = false;
            }

            // The progress bar follows the global flag. It is started while the flag is up and
            // stopped only if this screen had started it.
            if (MainFSM.getInstance().m_bStartProgressBarUp)
            {
                screen.StartProgressBar();
            }
            else
            {
                if (screen.bProgressBarStarted)
                {
                    screen.StopProgressBar();
                }
            }

            // The GPS image is redrawn only when the status differs from the one last drawn, which
            // is what makes this call report a change.
            if (screen.lastGpsStatus != gpsStatus) {
                screen.lastGpsStatus = gpsStatus;
                screen.UpdateGpsImage();
                screenHasChanged = true;
            }

            // The teaser runs only after loading has finished and the main menu has been shown
            // once. The static flag is set before the inner checks, so even when the time branch
            // shows nothing (time is -1 or above 10) the check never runs again in this process.
            if (dataManager.isLoadingSequenceFinished && dataManager.wasOnceSwitchedToMainMenu)
            {
                if (!timeMessageHadShown && dataManager.isProvisionDataInHash(78))
                {
                    if (this.dataManager.isSubscribeUnsubscribeButtonsConditionsExist() || this.dataManager.isMessageInPremiumOrProvision())
                    {
                        timeMessageHadShown = true;
                        iscurrentScreenOpenTeaserMessage = true;
                        int time = dataManager.TimeToReregister;
                        // When functionality 2000001 reports 0, the plain teaser is shown.
                        // Otherwise the countdown teaser is shown only for a known time of 10 or
                        // less. For example, time 7 shows the timed text with 7; time 12 shows
                        // nothing.
                        if (dataManager.isFunctionalitySupported(2000001) == 0)
                        {
                            addTeaserMessage();
                        }
                        else if (time != -1)
                        {//if there is this data
                            if (time <= 10)
                            {//If the value is 10 or lower, show the message.
                                addTimeTeaserMessage(time);
                            }
                        }
                    }
                }
            }

            // Consumes the one-shot dictionary-update flag and shows the loading-dictionary
            // message once, to all screens.
            if (dataManager.isDictionaryUpdating)
            {
                dataManager.isDictionaryUpdating = false;
                screenHasChanged = true;
                screen.setMessage(AmazeDictionary.get("MsgLoadDict"), 1, 1, MainFSM.SCREENS.ALL_SCREENS, true);
            }

            return screenHasChanged;
        }

        /// <summary>
        /// Time-based throttle. For example, with the default 300 ms and last accepted tick 1000, a
        /// call at 1250 is refused (250 &lt; 300) and a call at 1300 is accepted and moves
        /// lastAnimateTime to 1300. Because the check subtracts tick counts instead of comparing
        /// them, the result stays correct when TickCount wraps to negative values under default
        /// unchecked arithmetic.
        /// </summary>
        private bool filterAnimate() {
            int currentTime = Environment.TickCount;
            if (currentTime - lastAnimateTime >= getFilterAnimateTimeInMillis()) {
                lastAnimateTime = currentTime;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Minimum gap in milliseconds between accepted animate calls. Subclasses override it to
        /// animate more or less often.
        /// </summary>
        protected virtual int getFilterAnimateTimeInMillis() {
            return 300;
        }



        /// <summary>
        /// Short form: no extra item, no forced selection, no sorting, and the combobox is visible.
        /// </summary>
        public int buildGeoItemsComboBox(ref Point StartPoint, string comboName, string labelDictionaryTag, GeoItem savedGeoItem, 
            GeoItem parentGeoItem, int[] filterFields, int[] formatFields, int index, bool supportFreeText, bool toBuildNewCombobox, bool removeDuplicates
            )
        {
            return buildGeoItemsComboBox(ref StartPoint, comboName, labelDictionaryTag, savedGeoItem,
                parentGeoItem, filterFields, formatFields, index, supportFreeText, toBuildNewCombobox,
                null, false, false, false, removeDuplicates, true);
        }

        /**
     	 * Builds the Geo-Item combobox ( auto complete and free text double combo )
     	 * @param comboName                 - The name of the labels' dictionary values
     	 * @param savedGeoItem              - The GeoItem value to add to the list
     	 * @param parentGeoItem             - The parent GeoItem of the combobox data
     	 * @param index                     - Current combobox index
     	 * @param supportFreeText           - True if the combobox should support free text
     	 * @param toBuildNewCombobox        - True if the method should override the current combobox ot a new one
     	 */
        public int buildGeoItemsComboBox(ref Point StartPoint, string comboName, string labelDictionaryTag, GeoItem savedGeoItem, GeoItem parentGeoItem, int[] filterFields, int[] formatFields, int index, bool supportFreeText, bool toBuildNewCombobox, AmazeDataObject additionalItem, bool setAdditionalItemAsSelected,
            bool setEmptyItemAsSelected, bool toSortDataByStrings, bool removeDuplicates, bool visible)
        {
                // STEP 1: Get all data by the given parameters
            AmazeDataObject allGeoData = dataManager.getGeoItemsAsDataObject(parentGeoItem, filterFields, formatFields);
            AmazeDataObject data = null;

            GeoItem foundDataObject = null;
            if (savedGeoItem != null)
            {
                // If the dataVector is not null
                if (allGeoData != null)
                {
                    int dataSize = allGeoData.Length();
                    GeoItem dataGeoItem = null;

                    // Find the *selected* element (i.e the dataObject equal to the saved geo item - in all the optional filter fields )
                    for (int i = 0; i < dataSize; i++)
                    {
                        dataGeoItem = (GeoItem)allGeoData.get(i).getObject();
                        if (dataGeoItem.isMatch(savedGeoItem, filterFields))
                        {
                            foundDataObject = dataGeoItem;
                            break;
                        }
                    }
                }
                // STEP 2: save the user selection - as the *first* element of the combobox

                String formattedString = savedGeoItem.formattedString(formatFields);

                if (foundDataObject != null)
                {
                    // The selection points at the list's own GeoItem instance, not at
                    // savedGeoItem, so later identity or equality checks on the selection see a
                    // real entry.
                    data = new AmazeDataObject(formattedString, foundDataObject);
                }
                else
                {
                    // If such dataObject doesn't exist in the data vector (maybe supportFreeText?)
                    data = new AmazeDataObject(formattedString, formattedString);
                }

                // Save all other elements
                if (allGeoData != null)
                {
                    int size = allGeoData.Length();
                    for (int i = 0; i < size; i++)
                    {
                        // Every fetched entry is copied in, including the one matched above. The
                        // selected entry therefore also appears in its normal position in the
                        // list.
                        data.add(allGeoData.get(i));
                    }
                }
            }
            // STEP 3: Build the combobox
            if (toBuildNewCombobox)
            {
                AmazeDataObject comboData;
                //data can contain all data objects(if saved geo item exists) 
                if (data == null)
                {
                    // When no saved item was given, the raw fetched data is used as is, and it may
                    // be null.
                    comboData = allGeoData;
                }
                else
                {
                    comboData = data;
                }

                // Sorting and duplicate removal happen before the additional item is inserted.
                // That item therefore always ends up at position 0 and is never removed as a
                // duplicate.
                if (toSortDataByStrings && comboData != null)
                {
                    comboData.sortDataVectorByStrings();
                }

                if (comboData != null)
                {
                    if (removeDuplicates)
                    {
                        comboData.removeDuplicates();
                    }
                }

                if (additionalItem != null)
                {
                    if (comboData == null)
                    {
                        comboData = new AmazeDataObject();
                    }
                    comboData.insert(additionalItem, 0);
                    if (setAdditionalItemAsSelected)
                    {
                        // setEmptyItemAsSelected is checked after setAdditionalItemAsSelected, so
                        // when both are true the empty selection (an empty GeoItem with empty
                        // text) wins. Both flags are used only when additionalItem is given.
                        comboData.setObject(additionalItem.getObject());
                    }
                    if (setEmptyItemAsSelected)
                    {
                        comboData.setObject(new GeoItem());
                        comboData.setString("");
                    }
                }

                int[] indexComboAndLabel = null;
                // With a label tag, the label text and the name are joined with '#' and the
                // content is set at creation. Without one, only '#' and the name are passed, the
                // combobox is sized to the full width, and the content is set in a second call.
                if (!StringUtils.isEmpty(labelDictionaryTag))
                {
                    indexComboAndLabel = screen.addComboBox(
                        AmazeDictionary.get(labelDictionaryTag) + "#" + comboName,
                        StartPoint, comboData, false, supportFreeText, containerIndex);
                }
                else
                {
                    indexComboAndLabel = screen.addComboBox("#" + comboName,
                        StartPoint, LNScreen.ControlSizeType.Maximize_X, supportFreeText, containerIndex);
                    screen.SetComboItemContent(indexComboAndLabel[0], comboData, false, containerIndex);
                }
                // addComboBox returns the combobox index at [0] and its label index at [1]. The
                // combobox index replaces the caller's index and is what this method returns.
                index = indexComboAndLabel[0];
                // Hidden comboboxes do not move StartPoint. Visible ones move it down by their
                // height plus the standard spacing. For example, Y 40 with a 30-pixel control
                // becomes 70 plus StandardControlVerticalSpacing.
                if (!visible)
                {
                    screen.SetVisibleControl(indexComboAndLabel[0], false, containerIndex);
                    screen.SetVisibleControl(indexComboAndLabel[1], false, containerIndex);
                }
                else
                {
                    Control lnControl = screen.getControl(indexComboAndLabel[0], containerIndex);
                    StartPoint.Y = StartPoint.Y + lnControl.Height + LNScreen.StandardControlVerticalSpacing;
                }
            }
            else
            {
                AmazeDataObject comboData;

                // Refresh of an existing combobox. A free-text value already typed into it is a
                // String object, and it is kept as the selection over the new data. A GeoItem
                // selection is not carried over.
                if (allGeoData != null) 
                    comboData = allGeoData;
                else comboData = new AmazeDataObject();
                
                Object currentItemData = screen.getItemContent(index, containerIndex).getObject();
                if (currentItemData != null && currentItemData is String)
                {
                    comboData.setString((String)currentItemData);
                    comboData.setObject(currentItemData);
                }

                if (comboData != null)
                {
                    if (removeDuplicates)
                    {
                        comboData.removeDuplicates();
                    }
                }
                // The label text is looked up again from labelDictionaryTag. The saved item, sort
                // flag and additional item are not used on this path.
                screen.SetComboItemContent(index, AmazeDictionary.get(labelDictionaryTag), comboData, containerIndex);
            }
            return index;
        }


        /**
	 * <param name="savedGeoItem">              - The GeoItem value to add to the list</param>
	 * <param name="parentGeoItem">             - The parent GeoItem of the combobox data</param>
	 * <param name="index">                     - Current combobox index</param>
	 * <param name="supportFreeText">           - True if the combobox should support free text</param>
	 * <param name="toBuildNewCombobox">        - True if the method should override the current combobox ot a new one</param>
        */
        public int rebuildGeoItemsComboBox(string labelDictionaryTag, GeoItem savedGeoItem, GeoItem parentGeoItem, int[] filterFields, int[] formatFields, int index, bool supportFreeText, bool toBuildNewCombobox, AmazeDataObject additionalItem, bool setAdditionalItemAsSelected,
            bool setEmptyItemAsSelected, bool toSortDataByStrings, bool removeDuplicates, int containerIndex)
        {
            // STEP 1: Get all data by the given parameters
            AmazeDataObject allGeoData = dataManager.getGeoItemsAsDataObject(parentGeoItem, filterFields, formatFields);
            AmazeDataObject data = null;
            GeoItem foundDataObject = null;

            if (savedGeoItem != null)
            {
                // If the dataVector is not null
                if (allGeoData != null)
                {
                    int dataSize = allGeoData.Length();
                    GeoItem dataGeoItem = null;

                    // Find the *selected* element (i.e the dataObject equal to the saved geo item - in all the optional filter fields )
                    for (int i = 0; i < dataSize; i++)
                    {
                        dataGeoItem = (GeoItem)allGeoData.get(i).getObject();
                        if (dataGeoItem.isMatch(savedGeoItem, filterFields))
                        {
                            foundDataObject = dataGeoItem;
                            break;
                        }
                    }
                }
                // STEP 2: save the user selection - as the *first* element of the combobox
                String formattedString = savedGeoItem.formattedString(formatFields);

                if (foundDataObject != null)
                {
                    data = new AmazeDataObject(formattedString, foundDataObject);
                }
                else
                {
                    // If such dataObject doesn't exist in the data vector (maybe supportFreeText?)
                    data = new AmazeDataObject(formattedString, formattedString);
                }

                // Save all other elements
                if (allGeoData != null)
                {
                    int size = allGeoData.Length();
                    for (int i = 0; i < size; i++)
                    {
                        data.add(allGeoData.get(i));
                    }
                }
            }
            // STEP 3: Build the combobox
            if (toBuildNewCombobox)
            {
                AmazeDataObject comboData;
                if (data == null)
                {
                    comboData = allGeoData;
                }
                else
                {
                    comboData = data;
                }

                if (toSortDataByStrings && comboData != null)
                {
                    comboData.sortDataVectorByStrings();
                }

                if (comboData != null)
                {
                    if (removeDuplicates)
                    {
                        comboData.removeDuplicates();
                    }
                }
                if (additionalItem != null)
                {
                    if (comboData == null)
                    {
                        comboData = new AmazeDataObject();
                    }
                    comboData.insert(additionalItem, 0);
                    if (setAdditionalItemAsSelected)
                    {
                        comboData.setObject(additionalItem.getObject());
                    }
                    if (setEmptyItemAsSelected)
                    {
                        comboData.setObject(new GeoItem());
                        comboData.setString("");
                    }
                }

                // Unlike the creating overload, the label is always looked up from
                // labelDictionaryTag, so the tag should be non-empty here.
                screen.SetComboItemContent(index, AmazeDictionary.get(labelDictionaryTag), comboData, containerIndex);
            }
            else
            {

                AmazeDataObject comboData;

                if (allGeoData != null) 
                    comboData = allGeoData;
                else comboData = new AmazeDataObject();

                Object currentItemData = screen.getItemContent(index, containerIndex).getObject();
                if (currentItemData != null && currentItemData is String)
                {
                    comboData.setString((String)currentItemData);
                    comboData.setObject(currentItemData);
                }

                if (comboData != null)
                {
                    if (removeDuplicates)
                    {
                        comboData.removeDuplicates();
                    }
                }
                screen.SetComboItemContent(index, AmazeDictionary.get(labelDictionaryTag), comboData, containerIndex);
            }
            return index;
        }



        /// <summary>
        /// Builds the option list for a location picker. Each entry pairs display text with an
        /// action code. The array size is 8, minus one for no stored last results and minus one for
        /// no stored favorites. For example, with favorites but no last results there are 7 slots:
        /// GPS, favorites, address, POI, GP, WP and coordinate. Entries whose code equals the
        /// numeric value of screenId are left out.
        /// </summary>
        public AmazeDataObject buildGenericLocationComboBox(MainFSM.SCREENS screenId, GeoItem geoItem, bool isGpsInCombo)
        {
            String enumGp = AmazeDictionary.get("MSearchGP");
            String enumPoi = AmazeDictionary.get("MSearchPoi");
            String enumWp = AmazeDictionary.get("MSearchWhitePages");
            bool isLastSearchResultExists = dataManager.hasSearchResults();
            bool isFavoritesExist = false;
            AmazeDataObject[] listOfFavorites = StorageManager.getInstance().getFavorites();
            if (listOfFavorites != null && listOfFavorites.Length > 0)
            {
                isFavoritesExist = true;
            }
            int uiStringLength =  8;
            if(!isLastSearchResultExists)uiStringLength--;
            if(!isFavoritesExist)uiStringLength--;
            String[] uiString = new String[uiStringLength];
            int[] uiStringActionsScreens = new int[uiStringLength];
            uiString[0] = AmazeDictionary.get("GPSPos");
            uiStringActionsScreens[0] = -20;
            // Slot 0 is always the GPS position. Optional entries fill the slots after it, so the
            // fixed entries shift up when an optional one is missing.
            int index = 1;
            //Adding other entries
            if (isFavoritesExist)
            {
                uiString[index] = AmazeDictionary.get("MFavorit");
                uiStringActionsScreens[index++] = 114;
            }
            if (isLastSearchResultExists)
            {
                uiString[index] =  AmazeDictionary.get("MLastRes");
                uiStringActionsScreens[index++] = 107;
            }
            uiString[index] = AmazeDictionary.get("MSearchAdr");
            uiStringActionsScreens[index++] = 1021;

            uiString[index] = enumPoi;
            uiStringActionsScreens[index++] = 1022;

            uiString[index] = enumGp;
            uiStringActionsScreens[index++] = 10228;

            uiString[index] = enumWp;
            uiStringActionsScreens[index++] = 10229;

            // index is not incremented on the last entry, so it ends at uiStringLength - 1. This
            // fills the array exactly for every combination of the two optional entries.
            uiString[index] = AmazeDictionary.get("MSelectCoord");
            uiStringActionsScreens[index] = 10225;
            AmazeDataObject validValues = new AmazeDataObject();

            // Handling the initial source - 
            if (geoItem != null && !geoItem.isEmpty())
            {
                string nickName = geoItem.getFavoriteNick();

                if (nickName != null && nickName.Length > 0)
                    nickName += " - ";

                string streetAddress = geoItem.formattedString();

                validValues.setString(nickName + streetAddress); 
                validValues.setObject(geoItem); 

                validValues.add(new AmazeDataObject(validValues.getString(), validValues.getObject()));
            }

            DataManager dataMan = dataManager;

            for (int i = 0; i < uiString.Length; i++) 
            {
                if (uiStringActionsScreens[i] != (int)screenId) 
                {
                    // Entries are classified by comparing their display text. POI, GP and WP
                    // entries appear only when the matching provider flag in the user settings is
                    // on.
                    if (uiString[i].Equals(enumGp) || uiString[i].Equals(enumPoi) || uiString[i].Equals(enumWp)) 
                    {
                        if ((uiString[i].Equals(enumGp) && dataMan.userSettings.IsYpInProvider) || (uiString[i].Equals(enumPoi) && dataMan.userSettings.IsPoiInProvider) || (uiString[i].Equals(enumWp) && dataMan.userSettings.IsWhitePagesInProvider)) 
                        {
                            validValues.add(new AmazeDataObject(uiString[i], uiStringActionsScreens[i]));
                        }
                    } 
                    else if (uiString[i].Equals(AmazeDictionary.get("GPSPos"))) // Logic for adding or not adding the GPS position to the combo
                    {
                       
                        // The GPS entry is added only when requested. Duplicates are then removed,
                        // which covers a selected geoItem with the same text and object as the GPS
                        // entry.
                        if (isGpsInCombo) 
                        {
                            validValues.add(new AmazeDataObject(uiString[i], uiStringActionsScreens[i]));
                            validValues.removeDuplicates();
                        }
                    }
                    else
                    {
                        validValues.add(new AmazeDataObject(uiString[i], uiStringActionsScreens[i]));
                    }
                }  
            }
            return validValues;
        }

        /// <summary>
        /// Base action for a control: it disables the shared input device and returns the index
        /// unchanged. Overrides add the screen-specific behaviour.
        /// </summary>
        public virtual int itemAction(int indexControl)
        {
            InputDevice.getInstance().Enabled = false;
            return indexControl;
        }

        /// <summary>
        /// Counts consecutive selections of one non-default region and, at the threshold, makes it
        /// the default. Without a previous search query, the count is simply incremented. Otherwise
        /// the count goes up only when the new country and state both differ from the defaults and
        /// equal the last search's country and state; any other selection resets it to 1.
        /// </summary>
        public void updateCountNonDefaultCountrySelection(GeoItem geoItem)
        {
            UserSetttings userSettings = dataManager.userSettings;
            ProviderData providerData = dataManager.getLastSearchData();
            if (providerData == null || providerData.getSearchQuery() == null)
            {
                dataManager.setCountNonDefaultCountrySelection(dataManager.getCountNonDefaultCountrySelection() + 1);
                return;
            }
            GeoItem lastSearchGeoItem = providerData.getSearchQuery();

            // Field 0 is read as the country, 1 as the state and 111 as the city. These same
            // positions are passed to setDefaultAndCleanScreens.
            String newState = geoItem.getField(1);
            String newCountry = geoItem.getField(0);
            String newCity = geoItem.getField(111); // City
            if (!userSettings.DefaultCountry.Equals(newCountry) &&
                !userSettings.DefaultStateKey.Equals(newState) &&
                newCountry.Equals(lastSearchGeoItem.getField(0)) &&
                newState.Equals(lastSearchGeoItem.getField(1)))
            {
                dataManager.setCountNonDefaultCountrySelection(dataManager.getCountNonDefaultCountrySelection()+1);
                // The check is for equality, so the default switches exactly when the count
                // reaches Version.getCountNonDefaultCountrySelections(). For example, with a
                // threshold of 3 and a count of 2, one more matching selection makes that region
                // the default, resets the count to 1, requests resource 68 and marks
                // RegionServerURLDone.
                if (dataManager.getCountNonDefaultCountrySelection() == Version.getCountNonDefaultCountrySelections())
                {
                    userSettings.setDefaultAndCleanScreens(newCountry, newCity, newState);
                    dataManager.setCountNonDefaultCountrySelection(1);
                    int[] paramsArrayWithoutDefaultRegion = new[] { 68 };
                    dataManager.addNewResourceRequest(paramsArrayWithoutDefaultRegion);
                    dataManager.RegionServerURLDone = true;
                }
            }
            else
            {
                dataManager.setCountNonDefaultCountrySelection(1);
            }
        }
 
        /// <summary>
        /// Saves the focused control index before the screen finalizes, so setFocus can restore it
        /// when the screen returns. Always returns true.
        /// </summary>
        public virtual bool finalizeScreen(DataManager dm)
        {
            setLastIndexFocused();
            this.screen.finalizeScreen();
            return true;
        }

        /// <summary>
        /// Re-enables the screen and restores focus. When the shortcut menu is on this screen and
        /// open, it gets focus. Otherwise the remembered index is used if it is set and still
        /// within the control count, and in any other case the first focusable control is chosen.
        /// </summary>
        public virtual void setFocus()
        {
            this.screen.Enabled = true;

            if (this.screen.Controls.Contains(ShortcutMenuItem.getInstance()))
            {
                if (ShortcutMenuItem.getInstance().Open)
                {
                    ShortcutMenuItem.getInstance().Focus();
                }else
                {
                    int lastFocusedIndex = getLastFocusedIndex();
                    if (lastFocusedIndex != Consts.FIRST_AVAILABLE_CONTROL_INDEX && lastFocusedIndex < screen.Controls.Count)
                    {
                        Control controlToFocus = screen.getControl(lastFocusedIndex);
                        
                        // Without a container, the control at the saved index gets focus directly.
                        // Inside a container, the saved index points at the container, so focus
                        // goes to the container's selected child. With no selection, the first
                        // available control is focused instead.
                        if (containerIndex == Consts.NO_CONTAINER_INDEX)
                        {
                            controlToFocus.Focus();
                        }
                        else
                        {
                            if (controlToFocus is LnContainer && ((LnContainer)controlToFocus).SelectedIndex != -1)
                            {
                                controlToFocus = screen.getControl(((LnContainer)controlToFocus).SelectedIndex, containerIndex);
                                controlToFocus.Focus();
                            }
                            else
                            {
                                findFirstItemToFocus();
                            }
                        }
                    }
                    else
                    {
                        findFirstItemToFocus();
                    }
                }
            }
            else
            {
                // Same restore rules as above, used when the shortcut menu is not among the
                // screen's controls.
                int lastFocusedIndex = getLastFocusedIndex();
                if (lastFocusedIndex != Consts.FIRST_AVAILABLE_CONTROL_INDEX && lastFocusedIndex < screen.Controls.Count)
                {
                    Control controlToFocus = screen.getControl(lastFocusedIndex);
                    if (containerIndex == Consts.NO_CONTAINER_INDEX)
                    {
                        controlToFocus.Focus();
                    }
                    else 
                    {
                        if (controlToFocus is LnContainer && ((LnContainer)controlToFocus).SelectedIndex != -1)
                        {
                            controlToFocus = screen.getControl(((LnContainer)controlToFocus).SelectedIndex, containerIndex);
                            controlToFocus.Focus();
                        }
                        else 
                        {
                            findFirstItemToFocus();
                        }
                    }
                } else
                {
                    findFirstItemToFocus();
                }
            }
        }

        /// <summary>
        /// With a container, it fetches the container from its index on first use and lets it pick
        /// its first available control. Otherwise it focuses the first screen-level control that is
        /// a tab stop, visible and enabled, in index order. When no control qualifies, focus does
        /// not change.
        /// </summary>
        public virtual void findFirstItemToFocus()
        {
            int size = this.screen.Controls.Count;
            if (containerIndex != Consts.NO_CONTAINER_INDEX)
            {
                if (container == null)
                {
                    container = (LnContainer)screen.getControl(containerIndex);
                }
                container.setFocusToFirstAvailableControl();
                return;
            }

            Control toSelect = null;
            for (int i = 0; i < size; i++)
            {
                toSelect = this.screen.getControl(i);
                if (toSelect.TabStop && toSelect.Visible && toSelect.Enabled) 
                {
                    toSelect.Focus();
                    return;
                }
            }
        }

        /// <summary>
        /// Simpler rule: focuses the first control that is an LNButton or LnContainer, without
        /// checking visibility or enabled state.
        /// </summary>
        public virtual void findFirstItemToFocusOriginal()
        {
            for (int i = 0; i < this.screen.Controls.Count; i++)
            {
                if (this.screen.Controls[i] is LNButton || this.screen.Controls[i] is LnContainer)
                {
                    this.screen.Controls[i].Focus();
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the full soft-key menu once; while mainMenu1 is set, later calls do nothing, and
        /// withExit only matters on the first call. The search submenus list each provider's
        /// supported searches, one item per entry. Each click handler finds its position in the
        /// item array, and that position is the index into the same supported-search list. Enabled
        /// states set here are a snapshot; setFullMenuItemsEnabled refreshes them whenever the menu
        /// pops up.
        /// </summary>
        public void buildFullMenu(bool withExit)
        {
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();	

                menuItemMenu = new MenuItem();
                menuItemMenu.Text = AmazeDictionary.get("BMenu");

                menuItemSearch = new MenuItem();
                menuItemSearch.Text = AmazeDictionary.get("TSearch");

                menuItemSearchAddress = new MenuItem();
                menuItemSearchAddress.Text = AmazeDictionary.get("MSearchAdr");
                menuItemSearchAddress.Click += new EventHandler(menuItemSearchAddress_Click);
                menuItemSearch.MenuItems.Add(menuItemSearchAddress);

                menuItemSearchByKey = new MenuItem();
                menuItemSearchByKey.Text = AmazeDictionary.get("TSearchPoi");

                menuItemSearchLocal = new MenuItem();
                menuItemSearchLocal.Text = AmazeDictionary.get("TSearchGP");

                menuItemSearchWP = new MenuItem();
                menuItemSearchWP.Text = AmazeDictionary.get("TSearchWhitePages");
                ArrayList pointOfInterestDataStructure;
                String currText;
                int size, i;

                if (dataManager.userSettings.IsPoiInProvider)
                {
                    // Search type 0 feeds the POI submenu, 1 the YP (local) submenu and 2 the WP
                    // submenu. The click handlers pass the same numbers to setPoiOrYpOrWpIndex, so
                    // array position and list index must stay in step.
                    pointOfInterestDataStructure = dataManager.getPoiOrYpOrWpDataStructure(0).getSupportedSearch();
                    size = pointOfInterestDataStructure.Count;
                    this.menuItemSearchByKeySub = new MenuItem[size];

                    for (i = 0; i < size; i++)
                    {
                        currText = ((AmazeDataObject)pointOfInterestDataStructure[i]).getString();
                        this.menuItemSearchByKeySub[i] = new MenuItem();
                        this.menuItemSearchByKeySub[i].Text = AmazeDictionary.get(currText);
                        this.menuItemSearchByKeySub[i].Click += new EventHandler(menuItemPOISearch_Click);
                        menuItemSearchByKey.MenuItems.Add(this.menuItemSearchByKeySub[i]);
                    }

                    menuItemSearch.MenuItems.Add(menuItemSearchByKey);
                }

                int size2, i2;

                if (dataManager.userSettings.IsYpInProvider)
                {
                    pointOfInterestDataStructure = dataManager.getPoiOrYpOrWpDataStructure(1).getSupportedSearch();
                    size2 = pointOfInterestDataStructure.Count;
                    this.menuItemSearchAdvancedSub = new MenuItem[size2];

                    for (i2 = 0; i2 < size2; i2++)
                    {
                        currText = ((AmazeDataObject)pointOfInterestDataStructure[i2]).getString();
                        this.menuItemSearchAdvancedSub[i2] = new MenuItem();
                        this.menuItemSearchAdvancedSub[i2].Text = AmazeDictionary.get(currText);
                        this.menuItemSearchAdvancedSub[i2].Click += new EventHandler(menuItemYPSearch_Click);
                        menuItemSearchLocal.MenuItems.Add(this.menuItemSearchAdvancedSub[i2]);
                    }

                    menuItemSearch.MenuItems.Add(menuItemSearchLocal);
                }

                int size3, i3;

                if (dataManager.userSettings.IsWhitePagesInProvider)
                {
                    pointOfInterestDataStructure = dataManager.getPoiOrYpOrWpDataStructure(2).getSupportedSearch();
                    size3 = pointOfInterestDataStructure.Count;
                    this.menuItemSearchWPSub = new MenuItem[size3];

                    for (i3 = 0; i3 < size3; i3++)
                    {
                        currText = ((AmazeDataObject)pointOfInterestDataStructure[i3]).getString();
                        this.menuItemSearchWPSub[i3] = new MenuItem();
                        this.menuItemSearchWPSub[i3].Text = AmazeDictionary.get(currText);
                        this.menuItemSearchWPSub[i3].Click += new EventHandler(menuItemWPSearch_Click);
                        menuItemSearchWP.MenuItems.Add(this.menuItemSearchWPSub[i3]);
                    }

                    menuItemSearch.MenuItems.Add(menuItemSearchWP);
                }

                menuItemSearchWeatherForecast = new MenuItem();
                menuItemSearchWeatherForecast.Text = AmazeDictionary.get("TRouteWthFromMap");
                menuItemSearchWeatherForecast.Click += new EventHandler(menuItemWeatherSearch_Click);
                // Weather search is added only when functionality 2000010 reports something other
                // than -1. The item is created either way.
                if (dataManager.isFunctionalitySupported(2000010) != -1)
                {
                    menuItemSearch.MenuItems.Add(menuItemSearchWeatherForecast);
                }

                menuItemSelectCoordinate = new MenuItem();
                menuItemSelectCoordinate.Text = AmazeDictionary.get("MSelectCoord");
                menuItemSelectCoordinate.Click += new EventHandler(menuItemSelectCoordinate_Click);
                menuItemSearch.MenuItems.Add(menuItemSelectCoordinate);

                menuItemCalculateRoute = new MenuItem();
                menuItemCalculateRoute.Text = AmazeDictionary.get("CalculateRoute");
                menuItemCalculateRoute.Click += new EventHandler(menuItemCalculateRoute_Click);
                menuItemSearch.MenuItems.Add(menuItemCalculateRoute);

                menuItemSearchLastResults = new MenuItem();
                menuItemSearchLastResults.Text = AmazeDictionary.get("MLastRes");
                menuItemSearchLastResults.Click += new EventHandler(menuItemLastResultsSearch_Click);
                menuItemSearchLastResults.Enabled = dataManager.hasSearchResults();
                menuItemSearch.MenuItems.Add(menuItemSearchLastResults);

                //Sales and coupons menu 
                menuItemSalesAndCoupons = new MenuItem();
                menuItemSalesAndCoupons.Text = AmazeDictionary.get("MSales");
                menuItemSalesAndCoupons.Click += new EventHandler(menuItemSalesAndCoupons_Click);
                menuItemSalesAndCoupons.Enabled = hasSalesCoupons();
                menuItemSearch.MenuItems.Add(menuItemSalesAndCoupons);

                menuItemMap = new MenuItem();
                menuItemMap.Text = AmazeDictionary.get("TMap");
                menuItemMap.Click += new EventHandler(menuItemLastMap_Click);

                menuItemFavorites = new MenuItem();
                menuItemFavorites.Text = AmazeDictionary.get("TFavorit");
                menuItemFavorites.Click += new EventHandler(menuItemFavorites_Click);

                menuItemTools = new MenuItem();
                menuItemTools.Text = AmazeDictionary.get("TTools");

                menuItemToolsSettings = new MenuItem();
                menuItemToolsSettings.Text = AmazeDictionary.get("Settings");
                menuItemToolsSettings.Click += new EventHandler(menuItemToolsSettings_Click);
                menuItemTools.MenuItems.Add(menuItemToolsSettings);

                menuItemToolsSettingsRegConf = new MenuItem();
                menuItemToolsSettingsRegConf.Text = AmazeDictionary.get("TRegConf");
                menuItemToolsSettingsRegConf.Click += new EventHandler(menuItemToolsRegConf_Click);
                menuItemToolsSettings.MenuItems.Add(menuItemToolsSettingsRegConf);

                menuItemToolsGpsScan = new MenuItem();
                menuItemToolsGpsScan.Text = AmazeDictionary.get("BTSearch");
                menuItemToolsGpsScan.Click += new EventHandler(menuItemToolsGpsScan_Click);
                menuItemTools.MenuItems.Add(menuItemToolsGpsScan);

                menuItemToolsTellFriend = new MenuItem();
                menuItemToolsTellFriend.Text = AmazeDictionary.get("TSms");
                menuItemToolsTellFriend.Click += new EventHandler(menuItemTellFriend_Click);
                menuItemTools.MenuItems.Add(menuItemToolsTellFriend);

                menuItemToolsPremium = new MenuItem();
                menuItemToolsPremium.Text = AmazeDictionary.get("AmazePremium");
                menuItemToolsPremium.Click += new EventHandler(menuItemPremium_Click);
                menuItemTools.MenuItems.Add(menuItemToolsPremium);

                menuItemToolsSettingsRouteConf = new MenuItem();
                menuItemToolsSettingsRouteConf.Text = AmazeDictionary.get("MRoutConfig");
                menuItemToolsSettingsRouteConf.Click += new EventHandler(menuItemToolsRouteConf_Click);
                menuItemToolsSettings.MenuItems.Add(menuItemToolsSettingsRouteConf);

                menuItemToolsSettingsGeneralConf = new MenuItem();
                menuItemToolsSettingsGeneralConf.Text = AmazeDictionary.get("TGeneralConf");
                menuItemToolsSettingsGeneralConf.Click += new EventHandler(menuItemToolsGeneralConf_Click);
                menuItemToolsSettings.MenuItems.Add(menuItemToolsSettingsGeneralConf);

                menuItemToolsHelp = new MenuItem();
                menuItemToolsHelp.Text = AmazeDictionary.get("THlp");
                menuItemTools.MenuItems.Add(menuItemToolsHelp);

                menuItemToolsHelpTerms = new MenuItem();
                menuItemToolsHelpTerms.Text = AmazeDictionary.get("TTerms");
                menuItemToolsHelpTerms.Click += new EventHandler(menuItemToolsHelpTerms_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpTerms);

                menuItemToolsHelpAbout = new MenuItem();
                menuItemToolsHelpAbout.Text = AmazeDictionary.get("TAbout");
                menuItemToolsHelpAbout.Click += new EventHandler(menuItemToolsHelpAbout_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpAbout);

                menuItemToolsHelpSearch = new MenuItem();
                menuItemToolsHelpSearch.Text = AmazeDictionary.get("TSearch");
                menuItemToolsHelpSearch.Click += new EventHandler(menuItemToolsHelpSearch_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpSearch);

                menuItemToolsHelpMap = new MenuItem();
                menuItemToolsHelpMap.Text = AmazeDictionary.get("TMap");
                menuItemToolsHelpMap.Click += new EventHandler(menuItemToolsHelpMap_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpMap);

                menuItemToolsHelpRoute = new MenuItem();
                menuItemToolsHelpRoute.Text = AmazeDictionary.get("TRout");
                menuItemToolsHelpRoute.Click += new EventHandler(menuItemToolsHelpRoute_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpRoute);

                menuItemToolsHelpRadar = new MenuItem();
                menuItemToolsHelpRadar.Text = AmazeDictionary.get("speedTrapPin");
                menuItemToolsHelpRadar.Click += new EventHandler(menuItemToolsHelpRadar_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpRadar);

                menuItemToolsHelpTools = new MenuItem();
                menuItemToolsHelpTools.Text = AmazeDictionary.get("TTools");
                menuItemToolsHelpTools.Click += new EventHandler(menuItemToolsHelpTools_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpTools);

                menuItemToolsHelpFavorit = new MenuItem();
                menuItemToolsHelpFavorit.Text = AmazeDictionary.get("TFavorit");
                menuItemToolsHelpFavorit.Click += new EventHandler(menuItemToolsHelpFavorit_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpFavorit);

                menuItemToolsHelpVersion = new MenuItem();
                menuItemToolsHelpVersion.Text = AmazeDictionary.get("TagBVersion");
                menuItemToolsHelpVersion.Click += new EventHandler(menuItemToolsHelpVersion_Click);
                menuItemToolsHelp.MenuItems.Add(menuItemToolsHelpVersion);

                //Begin sponsorship
                menuItemSponsorUrl = new MenuItem();
                menuItemSponsorCall = new MenuItem();
                menuItemSponsorVideo = new MenuItem();

                String sponsorshipMenuItemName = "";
                menuItemSponsor = new MenuItem();
                if (dataManager.IsSponsorshipSupported)
                {
                    sponsorshipMenuItemName = dataManager.userSettings.SponsorshipName;
                    menuItemSponsor.Text = sponsorshipMenuItemName;
                    menuItemMenu.MenuItems.Add(menuItemSponsor);
                }

                //Sponsor browse URL
                menuItemSponsorUrl.Text = AmazeDictionary.get("MAdvURL");
                menuItemSponsorUrl.Enabled = false;
                menuItemSponsorUrl.Click += new EventHandler(menuItemSponsorUrlToBrowseTo_Click);
                menuItemSponsor.MenuItems.Add(menuItemSponsorUrl);

                //Sponsor Phone call
                menuItemSponsorCall.Text = AmazeDictionary.get("Call");
                menuItemSponsorCall.Enabled = false;
                menuItemSponsorCall.Click += new EventHandler(menuItemSponsorCall_Click);
                menuItemSponsor.MenuItems.Add(menuItemSponsorCall);

                //Sponsor video
                menuItemSponsorVideo.Text = AmazeDictionary.get("MAdvVi");
                menuItemSponsorVideo.Enabled = false;
                menuItemSponsorVideo.Click += new EventHandler(menuItemSponsorVideo_Click);
                menuItemSponsor.MenuItems.Add(menuItemSponsorVideo);
                //End sponsorship

                menuItemMenu.Popup += new EventHandler(menuItemMainMenu_PopUp);

                menuItemMenu.MenuItems.Add(menuItemSearch);
                menuItemMenu.MenuItems.Add(menuItemMap);
                menuItemMenu.MenuItems.Add(menuItemFavorites);
                menuItemMenu.MenuItems.Add(menuItemTools);

                // One item serves as Exit or Back depending on withExit. Its handler decides at
                // click time from screenManagerId, not from the text.
                menuItemExitOrBack = new MenuItem();
                menuItemExitOrBack.Text = withExit ? AmazeDictionary.get("MExit") : AmazeDictionary.get("BBack");
                menuItemExitOrBack.Click += new EventHandler(menuItemBackClose_Click);
                // Any exception while attaching the menu is swallowed. mainMenu1 is already set by
                // then, so the menu is not built again for this manager.
                try
                {
                    screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemExitOrBack);
                    screen.Menu = mainMenu1;
                }
                catch (Exception){}
            }

        }



        /// <summary>
        /// True only when functionality 2010000 is not reported as -1, an advertisement manager
        /// exists and it holds advertisements. The null check comes before hasAdvertisements, so a
        /// missing manager gives false instead of an exception.
        /// </summary>
        private bool hasSalesCoupons()
        {
            return dataManager.isFunctionalitySupported(2010000) != -1 &&
                  dataManager.getAdvertisementManager() != null &&
                  dataManager.getAdvertisementManager().hasAdvertisements();
        }

        /**
     * Builds the menu for this screen only
     */
        public virtual void BuildBasicMenu()
        {
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();

                menuItemMenu = new MenuItem();
                menuItemMenu.Text = AmazeDictionary.get("MMain");
                menuItemMenu.Click += new EventHandler(menuItemMainMenuScr_Click);

                menuItemBack = new MenuItem();
                menuItemBack.Text = AmazeDictionary.get("BBack");
                menuItemBack.Click += new EventHandler(menuItemBack_Click);

                screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemBack);
                screen.Menu = mainMenu1;
            }
        }

        /**
         * Builds the menu for this screen only
         */
        public void BuildBasicMenu(MenuItem[] firstMenuItem)
        {
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();

                menuItemMenu = new MenuItem();
                menuItemMenu.Text = AmazeDictionary.get("BMenu");

                for (int i = 0; i < firstMenuItem.Length; i++)
                {
                    menuItemMenu.MenuItems.Add(firstMenuItem[i]);
                }

                menuItemMainMenuScr = new MenuItem();
                menuItemMainMenuScr.Text = AmazeDictionary.get("MMain");
                menuItemMainMenuScr.Click += new EventHandler(menuItemMainMenuScr_Click);

                menuItemMenu.MenuItems.Add(menuItemMainMenuScr);

                menuItemBack = new MenuItem();
                menuItemBack.Text = AmazeDictionary.get("BBack");
                menuItemBack.Click += new EventHandler(menuItemBack_Click);

                screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemBack);
                screen.Menu = mainMenu1;
            }
        }


        //***************************** Open help *****************************/
        public void getHelpData(int id, String title, String bodyMessage)
        {
            setHelpId(id);
            String s = "-" + AmazeDictionary.get("THlp");
            setHelpTitle(title + s);
            //delete data
            dataManager.removeMhashResourceIdVal(helpId);
            dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_HELP, bodyMessage, helpTitle, helpId);
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_HELP);
        }

        /// <summary>
        /// Each help topic passes its own help id and a null body, so getHelpData does all the
        /// work.
        /// </summary>
        public void menuItemToolsHelpTerms_Click(Object sender, EventArgs e)
        {
            getHelpData(2, AmazeDictionary.get("TTerms"), null);
        }

        public void menuItemToolsHelpAbout_Click(Object sender, EventArgs e)
        {
            getHelpData(1, AmazeDictionary.get("TAbout"), null);
        }

        public void menuItemToolsHelpSearch_Click(Object sender, EventArgs e)
        {
            getHelpData(12, AmazeDictionary.get("TSearch"), null);
        }

        public void menuItemToolsHelpMap_Click(Object sender, EventArgs e)
        {
            getHelpData(14, AmazeDictionary.get("TMap"), null);
        }

        public void menuItemToolsHelpRoute_Click(Object sender, EventArgs e)
        {
            getHelpData(13, AmazeDictionary.get("TRout"), null);
        }

        public void menuItemToolsHelpRadar_Click(Object sender, EventArgs e)
        {
            getHelpData(70, AmazeDictionary.get("speedTrapPin"), null);
        }

        public void menuItemToolsHelpTools_Click(Object sender, EventArgs e)
        {
            getHelpData(15, AmazeDictionary.get("TTools"), null);
        }

        public void menuItemToolsHelpFavorit_Click(Object sender, EventArgs e)
        {
            getHelpData(31, AmazeDictionary.get("TFavorit"), null);
        }

        //***************************** Open help *****************************/

        public void menuItemToolsHelpVersion_Click(Object sender, EventArgs e)
        {
            // Builds a four-line text of application version, build date, build version and device
            // id, and shows it as help id 0.
            StringBuilder versionText = new StringBuilder("Application version: V");
            versionText.Append(Version.getApplicationVersion());
            versionText.Append('\n');
            versionText.Append("Build date: " + Version.getBuildDate());
            versionText.Append('\n');
            versionText.Append("Build version: " + Version.getBuildVersion());
            versionText.Append('\n');
            versionText.Append("Build Device: " + Version.getDeviceId());
            getHelpData(0, AmazeDictionary.get("TagBVersion"), versionText.ToString());
        }

        public void menuItemToolsGeneralConf_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_GENERAL_SETTINGS);
        }

        public void menuItemToolsRouteConf_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS);
        }

        public void menuItemToolsGpsScan_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_GPS_SCAN);
        }

        public void menuItemTellFriend_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_TELL_A_FRIEND);
        }

        public void menuItemToolsRegConf_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS);
        }

        public void menuItemToolsSettings_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SETTINGS_MENU);
        }

        public void menuItemPremium_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MENU_PREMIUM);
        }

        /**
     	 * Basic click event for menu -> Main menu
     	 * Opens the main menu
     	 */
        public virtual void menuItemMainMenuScr_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
        }

        public virtual void menuItemExit_Click(Object sender, EventArgs e)
        {
            handleAction(MESSAGE_RESP_HANDLE_EXIT);
        }

        public virtual void menuItemBack_Click(Object sender, EventArgs e)
        {
            screen.BackToPrevScreen();
        }

        public void menuItemLastResultsSearch_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_RESULTS_LAST);
        }

        public void menuItemWeatherSearch_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_WEATHER);
        }

        public void menuItemSelectCoordinate_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SELECT_COORDINATE);
        }

        public void menuItemCalculateRoute_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE);
        }

        public void menuItemSearchAddress_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_ADDRSS);
        }

        /// <summary>
        /// Sets the chosen supported-search entry as the current index of the POI, YP or WP
        /// structure (0, 1 or 2).
        /// </summary>
        private void setPoiOrYpOrWpIndex(int searchType, int choosenIndex)
        {
            YpPoiWpDataStructure yp = dataManager.getPoiOrYpOrWpDataStructure(searchType);
            ArrayList supportedSearch = yp.getSupportedSearch();
            AmazeDataObject supportedSearchResult = (AmazeDataObject)supportedSearch[choosenIndex];
            yp.getIndex().setPoiOrYpOrWpIndex(supportedSearchResult);
        }

        /// <summary>
        /// Finds the position of the clicked item in its submenu array; the loop stops at the first
        /// match. The handler is attached only to those items, so the sender is always found.
        /// </summary>
        public void menuItemPOISearch_Click(Object sender, EventArgs e)
        {
            int choosenIndex = -1;
            for (int i = 0; i < menuItemSearchByKeySub.Length && choosenIndex == -1; i++)
            {
                if (sender.Equals(menuItemSearchByKeySub[i]))
                {
                    choosenIndex = i;
                }
            }
            setPoiOrYpOrWpIndex(0, choosenIndex);
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_POI);
        }

        public void menuItemYPSearch_Click(Object sender, EventArgs e)
        {
            int choosenIndex = -1;
            for (int i = 0; i < menuItemSearchAdvancedSub.Length && choosenIndex == -1; i++)
            {
                if (sender.Equals(menuItemSearchAdvancedSub[i]))
                {
                    choosenIndex = i;
                }
            }
            setPoiOrYpOrWpIndex(1, choosenIndex);
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_YP);
        }

        public void menuItemWPSearch_Click(Object sender, EventArgs e)
        {
            int choosenIndex = -1;
            for (int i = 0; i < menuItemSearchWPSub.Length && choosenIndex == -1; i++)
            {
                if (sender.Equals(menuItemSearchWPSub[i]))
                {
                    choosenIndex = i;
                }
            }
            setPoiOrYpOrWpIndex(2, choosenIndex);
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_WP);
        }

        public void menuItemSearch_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MENU_SEARCH);
        }

        /// <summary>
        /// Queues the sponsorship video name on the audio manager and records report action 11.
        /// </summary>
        protected void menuItemSponsorVideo_Click(object sender, System.EventArgs e)
        {
            AudioManager.getInstance(dataManager).add(StorageManager.getInstance().getSponsorshipVideoName());
            dataManager.reportManager.addUpdateSponsorshipReportAction(11);
        }

        /// <summary>
        /// Dials the sponsorship phone only when one is set, and records report action 8 after
        /// dialling. Exceptions from dialling are swallowed.
        /// </summary>
        protected void menuItemSponsorCall_Click(object sender, System.EventArgs e)
        {
            try
            {
                String phone = dataManager.userSettings.SponsorshipPhone;
                if (!StringUtils.isEmpty(phone) && phone.Length > 0)
                {
                    PlatformRequest.MakeCall(StringUtils.fixNumber(phone, 3));
                    dataManager.reportManager.addUpdateSponsorshipReportAction(8);
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Records report action 9 before opening the sponsorship URL, so the action is recorded
        /// even when browsing then fails; that exception is swallowed.
        /// </summary>
        protected void menuItemSponsorUrlToBrowseTo_Click(object sender, System.EventArgs e)
        {
            try
            {
                String browseURL = dataManager.userSettings.SponsorshipBrowseURL;
                if (!StringUtils.isEmpty(browseURL))
                {
                    dataManager.reportManager.addUpdateSponsorshipReportAction(9);
                    PlatformRequest.browseToURL(browseURL);
                }
            }
            catch (Exception) { }
        }

        protected void menuItemMainMenu_PopUp(Object sender, EventArgs e)
        {
            this.setFullMenuItemsEnabled();
        }

        //Menu items
        public void menuItemSalesAndCoupons_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SALES_AND_BENEFITS);
        }

        public void menuItemFavorites_Click(Object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_FAVORITES);
        }

        public virtual void UpdateMenu()
        {
        }

        public string getHelpTitle()
        {
            return helpTitle;
        }

        public void setHelpTitle(string helpTitle)
        {
            this.helpTitle = helpTitle;
        }

        public void setHelpId(int helpId)
        {
            this.helpId = helpId;
        }

        public int getHelpId()
        {
            return helpId;
        }

        /// <summary>
        /// Stores the focused control's screen-level index. For a focused container this is the
        /// container's own index; setFocus then moves to its selected child. With nothing focused
        /// it stores FIRST_AVAILABLE_CONTROL_INDEX.
        /// </summary>
        public void setLastIndexFocused()
        {
            Control focused = screen.getSelectedControl();
            if (focused == null)
            {
                this.lastIndexFocused = Consts.FIRST_AVAILABLE_CONTROL_INDEX;
            } else {
                lastIndexFocused = screen.getIndexOf(focused, Consts.NO_CONTAINER_INDEX);
                if (focused is LnContainer)
                {
                    ((LnContainer)focused).getSelectedIndex();
                }
            }
        }

        /// <summary>
        /// Remembers focus and disables the screen. setFocus re-enables it and restores the focus.
        /// </summary>
        public virtual void loseFocus()
        {
            setLastIndexFocused();
            screen.Enabled = false;
        }

        /// <summary>
        /// When the source is marked as the GPS position, its coordinate is replaced with the last
        /// coordinate kept for route calculation. Any other source is left as it is.
        /// </summary>
        protected void checkIfSourceIsGpsIsItStatusOk()
        {
            if (dataManager.sourceGeoItem.isGpsPosition())
            {
                // Sets the source geo item to represent the GPS coordinate
                dataManager.sourceGeoItem.setCoordinate(dataManager.getLastCoordForCalc());
            }
        }

        public virtual void actionOnRedGPS()
        {
            //Default - no action
        }

        /// <summary>
        /// phone and code are keys into the provision premium hash, not literal values. Before
        /// sending, the SMS flags, the mode (0 subscribe, 1 unsubscribe, 2 retrieve password, as
        /// passed by handleResponseFromMessage) and the send time in ticks are stored. The body is
        /// the looked-up code followed by user name, password and MSISDN, each after a '#'.
        /// </summary>
        protected void sendSmsForSubscribeAndUnSubscribe(string phone, string code, int isSubscribe)
        {
            dataManager.getProvisionPremiumHash();
            dataManager.setSubscribeAndUnsubscribeBySms(true);
            dataManager.setSubscribeOrUnsubscribeOrRetrieve(isSubscribe);
            dataManager.setTimeTheUserSendTheSms(Environment.TickCount);

            string userSprovisionPhone = StringUtils.getStringFromHash(dataManager.getProvisionPremiumHash(), phone, false);
            string userSprovisionCode = StringUtils.getStringFromHash(dataManager.getProvisionPremiumHash(), code, false);

            userSprovisionCode = userSprovisionCode + "#" + dataManager.userSettings.UserName + "#" + dataManager.userSettings.Password + "#" + dataManager.userSettings.getMsisdn();

            sendTextMessage(userSprovisionPhone, userSprovisionCode);
        }

        /// <summary>
        /// Sends one SMS through Windows Mobile PocketOutlook with no delivery report. Only Send is
        /// inside the try, and either outcome shows a message on this screen.
        /// </summary>
        public void sendTextMessage(string telephone, string messageText)
        {
            Microsoft.WindowsMobile.PocketOutlook.SmsMessage messageToSend = new Microsoft.WindowsMobile.PocketOutlook.SmsMessage();
            // Adds the body of the message.
            messageToSend.Body = messageText;
            // Adds the recipients of the message.
            messageToSend.To.Add(new Microsoft.WindowsMobile.PocketOutlook.Recipient(telephone));
            messageToSend.RequestDeliveryReport = false;
            try
            {
                messageToSend.Send();
                screen.setMessage(AmazeDictionary.get("SmsWasSuccSent"), 1, 2, screenManagerId, false);
            }
            catch (System.Exception)
            {
                screen.setMessage(AmazeDictionary.get("WSMS"), 1, 2, screenManagerId, false);
            }
        }

        /// <summary>
        /// Dispatches the action code of a pressed message-box button. When called off the UI
        /// thread, it calls itself again through Invoke so the switch always runs on the screen's
        /// thread. Codes without a case, including MESSAGE_RESP_HANDLE_TYPE_NONE (0), do nothing.
        /// </summary>
        public virtual void handleResponseFromMessage(int typeToHandle)
        {
            if (screen.InvokeRequired)
            {
                LNScreen.SetHandleResponseFromMessageCallback d = new LNScreen.SetHandleResponseFromMessageCallback(handleResponseFromMessage);
                this.screen.Invoke(d, new object[] { typeToHandle });
            }
            else
            {
                switch (typeToHandle)
                {
                    case BUTTON_TEASER_ADD_MESSAGE:
                        {
                            addTeaserMessage();
                            break;
                        }
                    case BUTTON_TEASER_REGISTER_NOW:
                        {
                            if (iscurrentScreenOpenTeaserMessage) 
                            {
                                iscurrentScreenOpenTeaserMessage = false;
                            }
                            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MENU_PREMIUM);
                            break;
                        }
                    // The follow-up OK carries 0 (no action) unless this screen moves back on
                    // teasers and the teaser was not opened by animate; in that case OK carries
                    // BUTTON_TEASER_BACK and leaves the screen. An automatically shown teaser has
                    // its flag cleared here, so its OK simply closes the message.
                    case BUTTON_TEASER_REGISTER_LATER:
                        {
                            int action = 0;
                            if (isScreenMoveBackOnTeaser() && !iscurrentScreenOpenTeaserMessage) //  Button Back
                                action = BUTTON_TEASER_BACK;
                            else
                                iscurrentScreenOpenTeaserMessage = false;
                            screen.setMessage(AmazeDictionary.get("MsgTeaserHowToRegisterText"),
                                1, new AmazeDataObject(AmazeDictionary.get("BOk"),action), null, screenManagerId);
                            break;
                        }
                    case BUTTON_TEASER_BACK:
                        screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_BACK);
                        break;
                    // Requests provisioning and shows a wait message with no buttons.
                    case BUTTON_ACCEPT_REGISTRATION_FULL_VERSION:
                        dataManager.addProvisioningRequest(2);
                        screen.setMessage(AmazeDictionary.get("MsgWaitRegTBT"), 0, null, null, getScreenManagerId());
                        break;
                    case MESSAGE_RESP_HANDLE_TYPE_BUTTON_CONFIRM_CALCULATE_BY_LAST_GPS:
                        actionOnRedGPS();
                        break;
                    case MESSAGE_RESP_HANDLE_TYPE_BUTTON_ACCEPT_SUBSCRIBE_BY_SMS:
                        sendSmsForSubscribeAndUnSubscribe("subscribe_sms_number", "subscribe_sms_word", 0);
                        break;
                    case MESSAGE_RESP_HANDLE_TYPE_BUTTON_ACCEPT_UNSUBSCRIBE_BY_SMS:
                        sendSmsForSubscribeAndUnSubscribe("unsubscribe_sms_number", "unsubscribe_sms_word", 1);
                        break;
                    case MESSAGE_RESP_HANDLE_TYPE_BUTTON_ACCEPT_RETRIEVE_PASSWORD_SMS:
                        sendSmsForSubscribeAndUnSubscribe("retrieve_password_sms_number", "retrieve_password_sms_word", 2);
                        break;
                    // Marks the application as terminating and sets the final-report wait counter
                    // to 3.
                    case MESSAGE_RESP_HANDLE_TYPE_COMM_PROB_FORM_TERM:
                        dataManager.isApplicationTerminated = true;
                        dataManager.waitForFinalReportResponseOrTimeout = 3;
                        break;
                    case MESSAGE_SYSTEM_OR_SPONSORSHIP:
                        dataManager.isWaitToConfirmSystemMessage = false;
                        // Move to main menu screen
                        screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
                        break;
                    // These two codes come from the brand-update prompt in CommNotify. They start
                    // the update without or with the version request.
                    case MESSAGE_UPDATE_BRAND_DATA_EXONYM_CLASSIFICATION_CONTINUE:
                        OnBrandDataUpdateContinue(false);
                        break;
                    case MESSAGE_UPDATE_BRAND_VERSION_DATA_EXONYM_CLASSIFICATION_CONTINUE:
                        OnBrandDataUpdateContinue(true);
                        break;
                    // Download, exit and continue all clear both pending-confirmation flags. Only
                    // download starts the application download, and only continue marks the
                    // version as compatible (1).
                    case MESSAGE_RESP_HANDLE_DOWNLOAD:
                        dataManager.isWaitToConfirmSystemMessage = false;
                        dataManager.isWaitToConfirmMayMustDownloadLaterButton = false;
                        dataManager.downloadApplication();
                        break;
                    case MESSAGE_RESP_HANDLE_EXIT:
                        dataManager.isWaitToConfirmSystemMessage = false;
                        dataManager.isWaitToConfirmMayMustDownloadLaterButton = false;
                        break;
                    case MESSAGE_RESP_HANDLE_CONTINUE:
                        dataManager.isWaitToConfirmSystemMessage = false;
                        dataManager.isWaitToConfirmMayMustDownloadLaterButton = false;
                        dataManager.VersionCompatable = 1;
                        break;
                    case MESSAGE_RESP_HANDLE_TYPE_GPS_PROB_SWITCH:
                        screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_GPS_SCAN);
                        break;
                    // Shows the closing message, then calls animate directly instead of waiting
                    // for the next throttled tick.
                    case MESSAGE_RESP_HANDLE_TYPE_CONFIRM_EXIT:
                        showMessageCloseApp();
                        // Animate to proceed to close the app
                        this.animate();
                        break;
                    case MESSAGE_RESP_CONFIRM_SOUND_TAR_DOWNLOAD:
                        dataManager.loadSounds();
                        break;
                }
            }
        }
        
        /// <summary>
        /// Default true. Subclasses return false to keep the user on the screen after a manually
        /// opened teaser.
        /// </summary>
        public virtual bool isScreenMoveBackOnTeaser()
        {
            return true;
        }

        public void showMessageCloseApp()
        {
            screen.setMessage(AmazeDictionary.get("MsgClsApp"), 1, 2, MainFSM.SCREENS.ALL_SCREENS, true);
        }
 
        /**
         * Activates screens
         */
        public virtual void ActivateScreen()
        {
            this.isCommProblemMessageHadShown = false;
        }

        /// <summary>
        /// Disposal errors are logged with their stack trace, not thrown. screen is set to null in
        /// every case, so no method that uses screen may run on this manager afterwards.
        /// </summary>
        public virtual void disposeScreen()
        {
            try
            {
                screen.runDispose();
            }
            catch (Exception e)
            {
                MainFSM.getInstance().println("dispose exception " + e.StackTrace);
            }
            screen = null;
        }

        /// <summary>
        /// Places the container 3 pixels below the title area.
        /// </summary>
        protected void addContainer() {
            Point point = new Point(0, screen.StartPointYTitleByClient + 3);
            addContainer(point);
        }
        /// <summary>
        /// The container fills the full client width and reaches from StartPoint.Y to the bottom.
        /// For example, a client height of 268 with Y 43 gives a height of 225. Setting
        /// containerIndex switches focus handling and combobox building to this container.
        /// </summary>
        protected void addContainer(Point StartPoint) {
            LnControlProperties properties = new LnControlProperties("", screen.ClientSize.Width, 
                screen.getClientHeight() - StartPoint.Y, StartPoint);

            properties.backColor = Theme.FORM_BACKGROUND_COLOR;
            containerIndex = screen.addContainer(properties);
            container = (LnContainer)screen.getControl(containerIndex);
        }

        /// <summary>
        /// Recomputes enabled states. Sponsor items change only when sponsorship is supported and
        /// buildFullMenu has created the children. Each other item is touched only if it exists, so
        /// this is safe to call after a basic menu build.
        /// </summary>
        public void setFullMenuItemsEnabled()
        {
               //Set sponsor menu items
            if (dataManager.IsSponsorshipSupported && menuItemSponsorUrl != null && menuItemSponsorCall != null && menuItemSponsorVideo != null)
            {
                bool isSponsorshipExists = menuItemMenu.MenuItems.IndexOf(menuItemSponsor) != -1 ? true : false;
                
                menuItemSponsor.Text = dataManager.userSettings.SponsorshipName;

                menuItemSponsorUrl.Enabled = !StringUtils.isEmpty(dataManager.userSettings.SponsorshipBrowseURL);
                menuItemSponsorCall.Enabled = !StringUtils.isEmpty(dataManager.userSettings.SponsorshipPhone);
                menuItemSponsorVideo.Enabled = StorageManager.getInstance().isSponsorshipVideoExists();


                // The sponsor parent is in the top menu exactly when at least one of URL, call or
                // video is enabled. The IndexOf check keeps it from being added twice or removed
                // when it is absent.
                if (!menuItemSponsorUrl.Enabled && !menuItemSponsorCall.Enabled && !menuItemSponsorVideo.Enabled) //ALL 3 NotEnabled
                {
                    //if Menu Item exists then remove it. 
                    //If it doesn't exist then don't add it, because we need to show it only if at least one of the 3 items is enabled.
                    if (isSponsorshipExists)
                    {
                        menuItemMenu.MenuItems.Remove(menuItemSponsor);
                    }
                }
                else //at least one menuItem is enabled
                {
                    //if Menu Item doesn't exist then add it (because one of the 3 items is enabled), but if it already exists
                    //    then don't add anything
                    if (!isSponsorshipExists)
                    {
                        menuItemMenu.MenuItems.Add(menuItemSponsor);
                    }
                }
            }

            if (menuItemSalesAndCoupons != null)
            {
                menuItemSalesAndCoupons.Enabled = dataManager.isFunctionalitySupported(2010000) != -1 &&
                    dataManager.getAdvertisementManager() != null &&
                    dataManager.getAdvertisementManager().hasAdvertisements();
            }

            // Favorites are enabled only when stored favorites exist and the list is non-empty.
            if (menuItemFavorites != null)
            {
                AmazeDataObject[] favorites = StorageManager.getInstance().getFavorites();
                menuItemFavorites.Enabled = (favorites != null && favorites.Length > 0);
            }

            if (menuItemSearchLastResults != null)
            {
                menuItemSearchLastResults.Enabled = dataManager.hasSearchResults();
            }

            if (menuItemSalesAndCoupons != null)
            {
                menuItemSalesAndCoupons.Enabled = hasSalesCoupons();
            }

            dataManager.getProvisionPremiumHash();
            if (menuItemToolsPremium != null)
            {
                // Premium follows the shop-enabled state.
                menuItemToolsPremium.Enabled = dataManager.isAmazeShopEnabled();
            }
        }

        /**
         * Return the last focused control, if any.
         * @return index of last focused control
         */
        public virtual int getLastFocusedIndex()
        {
            return lastIndexFocused;
        }

        /**
		 * Triggered when a *combobox* item changes its index
		 * @param sender
		 * @param e
		 */
        protected virtual void OnComboBoxIndexChange(Object sender, EventArgs e)
        {
            AmazeDataObject other = null;
            var comboBox = ((LNComboBox)sender);
            int selectedIndex = comboBox.SelectedIndex;
            if(selectedIndex != -1  && comboBox.Items != null && comboBox.Items.Count > 0)
            {
                if (((AmazeDataObject)comboBox.Items[selectedIndex]).getString().Equals(AmazeDictionary.get("Othr")))
                {
                    other = ((AmazeDataObject)comboBox.Items[selectedIndex]);
                }
                if (other != null)
                {
                    dataManager.LastTextBoxDataObject = new AmazeDataObject();
                    dataManager.LastComboBoxToUse = comboBox;
                    MainFSM.getInstance().switchScreen(MainFSM.SCREENS.SCREEN_TEXT);
                }
                else
                {
                    comboBox.PreviousSelectedIndex = selectedIndex;
                }
            }
        }

        /// <summary>
        /// Default key handlers return true and do nothing else. Screens override them for their
        /// own keys.
        /// </summary>
        public virtual bool handleKeyPress(object sender, KeyPressEventArgs e)
        {
            return true;
        }

        public virtual bool handleKeyDown(object sender, KeyEventArgs e)
        {
            return true;
        }

        public virtual void postActivateScreen(Object sender, EventArgs e)
        {

        }

        public virtual bool addTopComponents()
        {
            return true;
        }

        /// <summary>
        /// Returns a new bold font with the screen font's name and size on each call.
        /// </summary>
        public virtual Font getTitleFont()
        {
            return new Font(screen.Font.Name, screen.Font.Size, FontStyle.Bold);
        }

        public virtual int getTitleFontHeight()
        {
            return MainFSM.fontHeight;
        }

        /// <summary>
        /// Does nothing when no advertisement message is shown. Otherwise it flags the
        /// advertisement manager and asks the current message to recheck its hide conditions.
        /// </summary>
        public void notifyToCheckAdvertisementHideCondition()
        {
            if (screen.getCurrentAdvertisementMessage() != null) {
                dataManager.getAdvertisementManager().setIsNotifyToCheckAdvertisementHideCondition(true);
                screen.getCurrentAdvertisementMessage().notifyToCheckExposedObjectsHideConditionAfterResultsArrived();
            }

        }

        /// <summary>
        /// Queues the brand resource requests; the version form adds 63 at the front. It switches
        /// to the main menu, then shows a wait message and stores its id, which CommNotify uses to
        /// remove the message when the response of type 34 arrives. The switch comes before
        /// setMessage, so the message is created after the screen change.
        /// </summary>
        public virtual void OnBrandDataUpdateContinue(bool addBrandVersionRequest) {
            // reset everything
            if (addBrandVersionRequest) {
                dataManager.addNewResourceRequest(new int[] { 63, 38, 3, 66, 35, 67, 68 });
            } else {
                dataManager.addNewResourceRequest(new int[] { 38, 3, 66, 35, 67, 68 });
            }
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
            dataManager.msgIdUpdateBrandResources = screen.setMessage(AmazeDictionary.get("MsgWaitBrandDataIsUpdated"),
                4, 600, MainFSM.SCREENS.ALL_SCREENS, true);
        }

        /// <summary>
        /// Sets the container height to its creation height minus heightOffset, so offsets are not
        /// cumulative. For example, a 225-pixel container with offset 80 becomes 145, and offset 0
        /// restores 225. This only happens while the FSM's current screen is visible. A positive
        /// offset saves focus and focuses the container; otherwise the current screen is redrawn.
        /// </summary>
        public void resizeContainerHeight(int heightOffset) {

            if (containerIndex != Consts.NON_EXISTING) {
                if (container == null) {
                    container = (LnContainer)screen.getControl(containerIndex);
                }
                if (mainForm.getCurrentScreenManager().screen.Visible) {
                    container.ClientSize = new Size(container.ClientSize.Width, container.HeightOnCreation - heightOffset);
                    if (heightOffset > 0) {
                        setLastIndexFocused();
                        container.Focus();
                    } else {
                        mainForm.getCurrentScreenManager().screen.Refresh();
                    }
                }

            }
        }

        /// <summary>
        /// Event-handler form of itemAction. The base version does nothing.
        /// </summary>
        public virtual void itemAction(Object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Back and close button - click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void menuItemBackClose_Click(Object sender, EventArgs e)
        {
            try
            {
                switch (screenManagerId)
                {
                    case MainFSM.SCREENS.NOTHING:
                    case MainFSM.SCREENS.SCREEN_MAIN_MENU:
                        screen.setMessage(AmazeDictionary.get("MsgConfirmExit"), 0,
                            new AmazeDataObject(AmazeDictionary.get("BYes"), MESSAGE_RESP_HANDLE_TYPE_CONFIRM_EXIT),
                            new AmazeDataObject(AmazeDictionary.get("BNo"), 0),
                            MainFSM.SCREENS.ALL_SCREENS);
                        break;
                    case MainFSM.SCREENS.SCREEN_ARROWS:
                        screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAP_FROM_TBT);
                        break;
                    default:
                        screen.BackToPrevScreen();
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs an advertisement or result action. The object's string must hold the integer action
        /// id; its object holds the Advertisement or GeoItem that the case casts to. The current
        /// message box's action data is cleared before the dispatch. Unknown ids do nothing.
        /// </summary>
        public static void handleAdAction(AmazeDataObject adActionObject) {
            int actionId = int.Parse(adActionObject.getString());
            Object actionDataObject = adActionObject.getObject();

            MainFSM.getInstance().msgBoxCurrent.actionDataObject = null;

            switch (actionId) {
                // Records the report update and exposure count before dialling. The call happens
                // only when field 7 is non-empty.
                case 1:
                    {
                        Advertisement adData = (Advertisement)actionDataObject;
                        AdvertisementManager.updateAdReportItemAndExposureCount(3, adData);
                        String phone = adData.getField(7);
                        if (phone.Length > 0)
                        {
                            PlatformRequest.MakeCall(StringUtils.fixNumber(phone, 3));
                        }
                    }
                    break;
                case 2:
                    {
                        GeoItem geoItem = (GeoItem)actionDataObject;
                        ScreenManagerHelper.openMapScreen(-1, MainFSM.getInstance().m_dataManager.getMap().getMapType(), geoItem);
                    }
                    break;
                case 9:
                    {
                        Advertisement adData = (Advertisement)actionDataObject;
                        AdvertisementManager.menuItemVideo_Click(adData);
                    }
                    break;
                case 10:
                    {
                        Advertisement adData = (Advertisement)actionDataObject;
                        AdvertisementManager.menuItemAudio_Click(adData);
                    }
                    break;
                case 11:
                    {
                        Advertisement adData = (Advertisement)actionDataObject;
                        AdvertisementManager.menuItemBrowseUrl_Click(adData);
                    }
                    break;
                case 12:
                    {
                        Advertisement adData = (Advertisement)actionDataObject;
                        AdvertisementManager.menuItemDescription_Click(adData);
                    }
                    break;
                case 7:
                    {
                        GeoItem geoItem = (GeoItem)actionDataObject;
                        ScreenManagerHelper.menuItemSrcPoint_Click(geoItem);
                    }
                    break;
                case 8:
                    {
                        GeoItem geoItem = (GeoItem)actionDataObject;
                        ScreenManagerHelper.menuItemDstPoint_Click(geoItem);
                    }
                    break;

                case 6:
                    ScreenManagerHelper.NavigationToResultItem();
                    break;
            }
        }

        /// <summary>
        /// Only stores the action id in msgTypeToHandle; nothing else happens here.
        /// </summary>
        public static void handleAction(int actionId)
        {
            MainFSM.getInstance().m_dataManager.msgTypeToHandle = actionId;
        }

        /// <summary>
        /// With the shop enabled, the teaser has register-now and register-later buttons. Without
        /// it, only register-later is offered.
        /// </summary>
        public void addTeaserMessage()
        {
            if (dataManager.isAmazeShopEnabled())
            {
                screen.setMessage(AmazeDictionary.get("MsgTeaserText"),
                    1, new AmazeDataObject(AmazeDictionary.get("MsgTeaserRegisterNow"), BUTTON_TEASER_REGISTER_NOW),
                    new AmazeDataObject(AmazeDictionary.get("MsgTeaserRegisterLater"), BUTTON_TEASER_REGISTER_LATER), getScreenManagerId());
            }
            else
            {
                screen.setMessage(AmazeDictionary.get("MsgTeaserText"),
                    1, null,
                    new AmazeDataObject(AmazeDictionary.get("MsgTeaserRegisterLater"), BUTTON_TEASER_REGISTER_LATER), getScreenManagerId());
            }
        }

        /// <summary>
        /// Puts the remaining time in place of "{0}" in the translated text. For example, 5 gives
        /// the text with 5 in that spot.
        /// </summary>
        public void addTimeTeaserMessage(int time)
        {
            string messageText = AmazeDictionary.get("MsgTimeTeaserText");
            messageText = messageText.Replace("{0}", time.ToString());
            screen.setMessage(messageText, 1,
                new AmazeDataObject(AmazeDictionary.get("MsgTeaserRegisterNow"), BUTTON_TEASER_REGISTER_NOW),
                new AmazeDataObject(AmazeDictionary.get("MsgTeaserRegisterLater"), BUTTON_TEASER_REGISTER_LATER), getScreenManagerId());
        }

        /// <summary>
        /// Base screens have no selection and return null, so the map and source/destination
        /// handlers pass null unless a subclass overrides this.
        /// </summary>
        protected virtual GeoItem getSelectedGeoItem(Consts.whatSelectedItem whatSelectedItem)
        {
            return null;
        }

        /// <summary>
        /// Before opening the map, it marks the top icon that matches where the user came from:
        /// favorites, pins or driving directions. Other screens leave the marked icon as it is.
        /// </summary>
        protected virtual void menuItemLastMap_Click(Object sender, EventArgs e)
        {
            //Only in result or favorite screen
            if (MainFSM.getInstance().isResultOrFavoriteScreen(screenManagerId, true))
            {
                if (screenManagerId == MainFSM.SCREENS.SCREEN_FAVORITES)
                {
                    ShortcutMenuItem.getInstance().lastTopIconNameThatWasMarked = "app\\top_favorites.png";
                }
                else
                {
                    ShortcutMenuItem.getInstance().lastTopIconNameThatWasMarked = "app\\top_pins.png";
                }
            }
            else
            {
                if (screenManagerId == MainFSM.SCREENS.SCREEN_RESULTS_ROUTE)
                {
                    ShortcutMenuItem.getInstance().lastTopIconNameThatWasMarked = "app\\top_drivingDirection.png";
                }
            }
            ScreenManagerHelper.openMapScreen(-1, dataManager.getMap().getMapType(), getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
        }

        /// <summary>
        /// The selected item is stored as the source (or, below, the destination) in DataManager
        /// before the helper is called with it.
        /// </summary>
        protected virtual void menuItemSrcPoint_Click(Object sender, EventArgs e)
        {
            dataManager.sourceGeoItem = getSelectedGeoItem(Consts.whatSelectedItem.SOURCE);
            ScreenManagerHelper.menuItemSrcPoint_Click(dataManager.sourceGeoItem); 
        }

        protected virtual void menuItemDstPoint_Click(Object sender, EventArgs e)
        {
            dataManager.destGeoItem = getSelectedGeoItem(Consts.whatSelectedItem.DESTINATION);
            ScreenManagerHelper.menuItemDstPoint_Click(dataManager.destGeoItem);
        }


        public virtual ShortcutMenuItem.ShortcutMenuMode getShortcutMenuMode()
        {
            return ShortcutMenuItem.ShortcutMenuMode.MODE_NONE;
        }

        /// <summary>
        /// OVERRIDE IN YOUR SCREEN TO SHOW FURTHER INFORMATION
        /// </summary>
        /// <param name="iconNameToHandle"></param>
        public virtual void handleShortcutMenuAction(String iconNameToHandle)
        {
            ShortcutMenuItem shortcutMenuItem = ShortcutMenuItem.getInstance();
            shortcutMenuItem.getSelectedTopBarImageName();
            switch (iconNameToHandle)
            {
                case "app\\top_soundVolume.png_CLICK":
                   if (!dataManager.userSettings.SoundLanguage.Equals(""))
                   {
                       int value = -1;
                       Object valueObject = shortcutMenuItem.getIconData("app\\top_soundVolume.png_BOTTOM_INNER_BAR_MARKED_VALUE");
                       if (valueObject != null)
                       {
                           value = (int)valueObject;
                       }
                           
                       if (value > -1)
                       {
                           dataManager.userSettings.SoundVolumeIndex = value;
                           AudioManager.getInstance(dataManager).SetVolume(value);
                           shortcutMenuItem.addIconData("app\\top_soundVolume.png_BOTTOM_INNER_BAR_SELECTED_VALUE", value);
                       }
                   }
                   break;
                case "app\\top_recalcRoute.png_CLICK":
                    AudioManager.getInstance(dataManager).add(135);
                    dataManager.calculatingNewRoute();
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, true);
                    break;
                case "app\\reportSpeedTrap_fixed.png":
                    ScreenManagerHelper.sendRadarCameraReport("F", "Forward");
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, true);
                    break;
                case "app\\reportSpeedTrap-reverse_fixed.png":
                    ScreenManagerHelper.sendRadarCameraReport("F", "Backward");
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, true);
                    break;
                case "app\\reportSpeedTrap_mobile.png":
                    ScreenManagerHelper.sendRadarCameraReport("M", "Forward");
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, true);
                    break;
                case "app\\reportSpeedTrap-reverse_mobile.png":
                    ScreenManagerHelper.sendRadarCameraReport("M", "Backward");
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, true);
                    break;
               case "app\\reportSpeedTrap_clear.png":
                    ScreenManagerHelper.sendRadarCameraReport("C", "Forward");
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, true);
                    break;
                case Consts.RADAR_PATH:
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, true);
                    screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_RADAR);
                    break;
            }

        }

        /// <summary>
        /// Writes static arrow colours in LNGraphicsFactory, so the choice applies to everything
        /// drawn afterwards, not only this screen.
        /// </summary>
        public virtual void setDayNightColors(bool isNightMode)
        {
            if (isNightMode)
            {
                LNGraphicsFactory.DIRECTION_ARROW_ROAD_COLOR = Theme.NIGHT_MODE_ARROW_ROAD_COLOR.ToArgb();
                LNGraphicsFactory.DIRECTION_ARROW_FILL_COLOR_START = Theme.NIGHT_MODE_COLOR_ARROW.ToArgb();
                LNGraphicsFactory.DIRECTION_ARROW_BORDER_COLOR = Theme.NIGHT_MODE_COLOR_ARROW.ToArgb();
            }
            else
            {
                LNGraphicsFactory.DIRECTION_ARROW_ROAD_COLOR = Theme.DIRECTION_ARROW_ROAD_COLOR.ToArgb();
                LNGraphicsFactory.DIRECTION_ARROW_FILL_COLOR_START = Theme.DIRECTION_ARROW_ROAD_COLOR.ToArgb();
                LNGraphicsFactory.DIRECTION_ARROW_BORDER_COLOR = Theme.DIRECTION_ARROW_BORDER_COLOR.ToArgb();
            }
        }

        /// <summary>
        /// Switches night mode once when automatic mode is on in settings, has not yet been
        /// applied, and the night-hour check disagrees with the current mode. For example, at night
        /// with NightModeOn false it turns the mode on and returns true. AutomaticNightMode then
        /// stays true, so later calls return false.
        /// </summary>
        protected virtual bool changeNightMode(bool isAutomaticallyNightModeInUserSettings)
        {
            if (isAutomaticallyNightModeInUserSettings && !dataManager.AutomaticNightMode && (StringUtils.isNightHour() != dataManager.NightModeOn))
            {
                dataManager.AutomaticNightMode = true;
                dataManager.NightModeOn = !dataManager.NightModeOn;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: clear the controls, build again (which also reapplies the arrow colours),
        /// reload data, enable the screen, then restore the saved focus.
        /// </summary>
        public virtual void rebuild()
        {
            screen.clearControls(false);
            build();
            UpdateNotify(screenManagerId);
            screen.Enabled = true;
            screen.commVisible();
            setFocus();
        }

        /// <summary>
        /// Hook for screens that react when a route ends. The base version does nothing.
        /// </summary>
        public virtual void handleRouteHasEnded()
        {
        }
    }
}
