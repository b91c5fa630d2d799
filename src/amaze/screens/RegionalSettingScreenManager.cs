/*
 * Runs the regional settings screen, where the user picks a state, an interface language, a sound
 * language and a measurement system, and then applies them. build lays out the labels, combo boxes
 * and Apply button, and records their indices. UpdateNotify then fills the combos from the data
 * manager and stores their texts as a baseline. Each change on a focused combo is compared against
 * that baseline to enable or disable Apply. Applying writes the settings, queues resource requests
 * and shows a wait message; CommNotify then persists the results and either rebuilds the screen or
 * finishes a pending navigation. The same class serves both SCREEN_REGIONAL_SETTINGS and
 * SCREEN_REGIONAL_SETTINGS_FIRST_TIME, which differ in menus, state selection and which requests
 * are sent.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using com.renvavo.amaze;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.tbt;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.multimedia.audio;
using com.renvavo.infra.ui;
using com.renvavo.amaze.uiitems;
using com.renvavo.util;
using System.Drawing;
using SCREENS = com.renvavo.amaze.engine.MainFSM.SCREENS;

namespace com.renvavo.amaze.screens
{
    #region Title " RegionalScreenManager "

    internal class RegionalSettingScreenManager : LNScreenManager
    {
        /// <summary>
        /// Container index of the Apply button, -1 until build assigns it; itemAction compares
        /// against it to decide whether to save.
        /// </summary>
        public int buttonConfirmIndex = -1;
        /// <summary>
        /// Label indices are -1 until build adds the labels; the state label is added even when it
        /// is hidden, so its index is always set after build.
        /// </summary>
        private int measureMethodLabelIndex = -1;
        private int soundLabelIndex = -1;
        private int languageLabelIndex = -1;
        private int stateLabelIndex = -1;

        /// <summary>
        /// Combo indices stay -1 until build assigns them; UpdateNotify, setDefaultOptions and
        /// saveDataAndSendRequests all read the combos through these indices, so build must run
        /// first.
        /// </summary>
        public int languageComboIndex = -1;
        public int soundComboIndex = -1;
        public int measureMethodComboIndex = -1;
        public int stateComboIndex = -1;

        // Menu items
        private MenuItem menuItemExit;

        /// <summary>
        /// Baseline combo texts in the order language, sound, measurement, state;
        /// setApplyButtonEnableStatus relies on this exact order and does nothing while the array
        /// is null.
        /// </summary>
        private string[] defaultOptions = null;
        /// <summary>
        /// Mirrors whether Apply is enabled; while true, Back and Main menu ask to save instead of
        /// leaving at once.
        /// </summary>
        private bool buttonConfirmEnabled;
        /// <summary>
        /// Set only by a Yes answer to the save prompt; it tells confirmChanged and CommNotify to
        /// navigate away once saving ends, instead of staying on the screen.
        /// </summary>
        private bool buttonSaveChangesPressed = false;
        /// <summary>
        /// Target of that pending navigation, SCREEN_BACK or SCREEN_MAIN_MENU; NOTHING means stay.
        /// </summary>
        private SCREENS outOfCurrScreenPressedItemId = SCREENS.NOTHING;
        /// <summary>
        /// Number of entries in the state list as read by UpdateNotify before any placeholder is
        /// inserted; a value of 1 makes the first-time flow auto-select that entry and allow Apply.
        /// </summary>
        private int countriesAmount = 0;
        /// <summary>
        /// Response id bound to the OK button of the tar-problem message; handleResponseFromMessage
        /// resets the sound tar flag when it comes back.
        /// </summary>
        private const int MESSAGE_RESP_HANDLE_TYPE_TAR_PROBLEM = 3;

        #region Title " RegionalScreenManager() "

        /// <summary>
        /// Constructor for the screen manager.
        /// </summary>
        /// <param name="f">A reference to the MainFSM, needed mainly for sending requests to transmitter.</param>
        /// <param name="screenID">The screen's ID.</param>
        public RegionalSettingScreenManager(MainFSM f, SCREENS screenID)
            : base(f, screenID)
        {
        }

        #endregion // RegionalScreenManager()

        #region Title " build() "

        /// <summary>
        /// Setting all of the screen's conrols.
        /// </summary>
        public override LNScreen build()
        {
            UserSetttings setting = dataManager.userSettings;

            // Layout stays suspended until ResumeLayout at the end, so all controls are placed in
            // one pass.
            screen.SuspendLayout();

            string allText = AmazeDictionary.get("TRegConf");
            screen.Title = allText;
            // addContainer sets containerIndex, which every add and get call below uses.
            addContainer();
            // point is a running cursor: after each row, Y grows by the control height plus the
            // standard spacing.
            Point point = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
            Control existControl;

            stateLabelIndex = screen.addLabel(AmazeDictionary.get("FState"), point, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            Control stateLabelControl = screen.getControl(stateLabelIndex, containerIndex);
            // Only in multi-state mode does the cursor move below the state label; otherwise the
            // state combo is placed on the label's spot and both are hidden, so the language row
            // starts at the top.
            if (MainFSM.getInstance().m_dataManager.IsMultiState)
            {
                point.Y += stateLabelControl.Height;
            }

            // addComboBox returns an array, and its first element is the combo's index.
            stateComboIndex = screen.addComboBox("", point, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
            existControl = screen.getControl(stateComboIndex, containerIndex);
            ((LNComboBox)existControl).SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);

            // A visible state row advances the cursor and links the label to its combo through
            // mainControl, making the label a tab stop.
            if (dataManager.IsMultiState)
            {
                point.Y += existControl.Height + LNScreen.StandardControlVerticalSpacing;
                screen.SetVisibleControl(stateComboIndex, true, containerIndex);
                screen.SetVisibleControl(stateLabelIndex, true, containerIndex);
                ((LnSelectedLabel)stateLabelControl).mainControl = existControl;
                stateLabelControl.TabStop = true;
            }
            else
            {
                screen.SetVisibleControl(stateComboIndex, false, containerIndex);
                screen.SetVisibleControl(stateLabelIndex, false, containerIndex);
            }

            languageLabelIndex = screen.addLabel(AmazeDictionary.get("FLang"), point, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            Control languageLabelControl = screen.getControl(languageLabelIndex, containerIndex);
            point.Y += languageLabelControl.Height;

            languageComboIndex = screen.addComboBox("", point, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
            existControl = screen.getControl(languageComboIndex, containerIndex);
            ((LNComboBox)existControl).SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);

            // When the state row is hidden, the language label takes the role of the linked
            // tab-stop label instead.
            if (!dataManager.IsMultiState)
            {
                ((LnSelectedLabel)languageLabelControl).mainControl = existControl;
                languageLabelControl.TabStop = true;
            }

            point.Y += existControl.Height + LNScreen.StandardControlVerticalSpacing;

            soundLabelIndex = screen.addLabel(AmazeDictionary.get("FSndLang"), point, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            // The cursor advances by the language combo's height, since existControl still refers
            // to it here.
            point.Y += existControl.Height;

            soundComboIndex = screen.addComboBox("", point, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
            existControl = screen.getControl(soundComboIndex, containerIndex);
            ((LNComboBox)existControl).SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);

            point.Y += existControl.Height + LNScreen.StandardControlVerticalSpacing;

            this.measureMethodLabelIndex = this.screen.addLabel(AmazeDictionary.get("FMeasureMethod"), point, LNScreen.ControlSizeType.Maximize_X, this.containerIndex);

            point.Y += existControl.Height;
            this.measureMethodComboIndex = this.screen.addComboBox("", point, LNScreen.ControlSizeType.Maximize_X, false, this.containerIndex)[0];
            existControl = this.screen.getControl(this.measureMethodComboIndex, this.containerIndex);
            ((LNComboBox)existControl).SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);

            // The button row starts at the standard control X, and getYLocationForButtonBottom
            // derives its Y from the cursor.
            point.X = LNScreen.StandardControlXStart;
            point.Y += existControl.Height + LNScreen.StandardControlVerticalSpacing;
            point.Y = this.screen.getYLocationForButtonBottom(point.Y, this.containerIndex);
            buttonConfirmIndex = screen.addButton(AmazeDictionary.get("BApply"), point, containerIndex);
            existControl = screen.getControl(buttonConfirmIndex, containerIndex);
            existControl.Click += new EventHandler(ApplyButton_Click);

            // The menu is prepared before base.build, and ResumeLayout(false) below skips an
            // immediate relayout.
            BuildBasicMenu();

            base.build();
            screen.ResumeLayout(false);
            return screen;
        }

        /// <summary>
        /// Rebuilds the form after a language or sound change. Controls are cleared, build runs
        /// again, and UpdateNotify refills the combos with SCREEN_REGIONAL_SETTINGS stored as the
        /// screen id. UpdateNotify also clears buttonSaveChangesPressed and
        /// outOfCurrScreenPressedItemId, which is why callers that still need them save them first.
        /// The screen is then re-enabled and the wait message is removed, with its id reset to -1.
        /// </summary>
        private void rebuildScreenSameOrientation()
        {
            screen.clearControls(false);
            build();
            UpdateNotify(SCREENS.SCREEN_REGIONAL_SETTINGS);
            screen.Enabled = true;
            screen.removeFloatingMessage(dataManager.msgIdReginalDataLoaded);
            dataManager.msgIdReginalDataLoaded = -1;
        }

        #endregion // build()

        #region Title " BuildBasicMenu() "

        /// <summary>
        /// Build the basic menu's structure
        /// </summary>
        public override void BuildBasicMenu()
        {
            // Menu items are created and wired only once; later calls just clear the menu and
            // reuse the same objects, so no Click handler is attached twice.
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();

                menuItemMenu = new MenuItem();

                menuItemMenu.Click += new EventHandler(menuItemMainMenuScr_Click);

                menuItemExit = new MenuItem();
                menuItemExit.Click += new EventHandler(this.menuItemExit_Click);

                menuItemBack = new MenuItem();
                menuItemBack.Click += new EventHandler(this.menuItemBack_Click);
            }
            else
            {
                this.mainMenu1.MenuItems.Clear();
            }

            // Texts are applied on every call so that a rebuild after a language change shows
            // translated labels.
            menuItemMenu.Text = AmazeDictionary.get("MMain");
            menuItemExit.Text = AmazeDictionary.get("MExit");
            menuItemBack.Text = AmazeDictionary.get("BBack");

            // The regular screen uses soft keys for Menu and Back, while the first-time screen
            // only gets an Exit item.
            if (this.screenManagerId == SCREENS.SCREEN_REGIONAL_SETTINGS)
            {
                screen.SetSoftKeyMenu(this.mainMenu1, this.menuItemMenu, this.menuItemBack);
            }
            else if (screenManagerId == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
            {
                mainMenu1.MenuItems.Add(this.menuItemExit);
            }

            // The menu is assigned to the screen only when it has none yet.
            if (screen.Menu == null)
            {
                screen.Menu = mainMenu1;
            }
        }

        #endregion // BuildBasicMenu()

        #region Title "  ComboBox_SelectedIndexChanged"

        /// <summary>
        /// Re-evaluates Apply after a combo change. Empty selections are ignored, and so are
        /// changes on a combo that lacks focus, so only changes on the focused combo count.
        /// </summary>
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            LNComboBox senderCombo = (LNComboBox)sender;

            if (senderCombo.SelectedItem == null)
            {
                return;
            }
            if (!senderCombo.Focused)
            {
                return;
            }

            this.setApplyButtonEnableStatus();
        }
        #endregion //ComboBox_SelectedIndexChanged

        #region Title "  ApplyButton_Click"

        /// <summary>
        /// Lets the base handle the click first, then saves through confirmChanged.
        /// </summary>
        private void ApplyButton_Click(object sender, System.EventArgs e)
        {
            base.itemAction(sender, e);
            this.confirmChanged();
        }

        #endregion //ApplyButton_Click

        #region Title " menuItemMainMenuScr_Click() "

        /// <summary>
        /// Event handler for Main menu item 'mMain'.
        /// </summary>
        public override void menuItemMainMenuScr_Click(object sender, System.EventArgs e)
        {
            // With no pending changes, goes straight to the main menu. Otherwise it asks whether
            // to save: Yes returns 113, which saves and then opens the main menu; No returns 111,
            // which leaves without saving. Both are handled in handleResponseFromMessage.
            if (!this.buttonConfirmEnabled)
            {
                base.menuItemMainMenuScr_Click(sender, e);

                return;
            }

            this.screen.setMessage(AmazeDictionary.get("MsgSaveChanges"),
                                        1,
                                        new AmazeDataObject(AmazeDictionary.get("BYes"), 113),
                                        new AmazeDataObject(AmazeDictionary.get("BNo"), 111),
                                        this.screenManagerId);
        }

        #endregion // menuItemMainMenuScr_Click()

        #region Title " menuItemBack_Click() "

        /// <summary>
        /// Event handler for menu item 'Back'.
        /// </summary>
        public override void menuItemBack_Click(object sender, System.EventArgs e)
        {
            // Same pattern for Back: Yes returns 114, which saves and then goes back, and No
            // returns 112, which goes back without saving.
            if (!this.buttonConfirmEnabled)
            {
                screen.BackToPrevScreen();

                return;
            }

            this.screen.setMessage(AmazeDictionary.get("MsgSaveChanges"),
                                        1,
                                        new AmazeDataObject(AmazeDictionary.get("BYes"), 114),
                                        new AmazeDataObject(AmazeDictionary.get("BNo"), 112),
                                        this.screenManagerId);
        }

        #endregion //menuItemBack_Click

        #region Title " menuItemExit_Click() "

        /// <summary>
        /// Event handler for Main menu item 'Exit'.
        /// </summary>
        public override void menuItemExit_Click(object sender, System.EventArgs e)
        {
            // Exit is handed to the static handleAction with id 109.
            LNScreenManager.handleAction(109);
        }

        #endregion // menuItemExit_Click()

        #region Title " CommNotify() "

        public override void CommNotify(ParsedResponse pr)
        {
            // Response types 17, 21 and 35 get screen-specific handling here; every other
            // response, and these too, then goes to base.CommNotify unless the method returns
            // early.
            int typeRsp = pr.getType();

            // A language change marks exonym parsing unfinished, so type 17 responses on the
            // regular screen are dropped until parsing ends. This early return also skips
            // base.CommNotify.
            if ((typeRsp == 17) &&
                (screenManagerId == SCREENS.SCREEN_REGIONAL_SETTINGS) &&
                (!dataManager.IsParseExonymsFinished))
            {
                return;
            }

            if ((typeRsp == 17) &&
                (screenManagerId == SCREENS.SCREEN_REGIONAL_SETTINGS))
            {

                // Language changed and sound loading done: the server URL flag is cleared and both
                // settings objects are persisted. Without a sound change and with a pending
                // navigation, miniItemAction finishes it. Otherwise the screen is rebuilt; when a
                // sound change is still pending, the navigation state cleared by the rebuild is
                // restored. Example: the user changes language and sound and answers Yes on Back.
                // The type 17 response rebuilds the screen and restores true and SCREEN_BACK, and
                // the later type 21 response reaches the buttonSaveChangesPressed check and goes
                // back.
                if ((dataManager.IsLangWasChange()) && (dataManager.SoundLangDone))//sound or language change and sground ok
                {
                    dataManager.RegionServerURLDone = false;
                    StorageManager.getInstance().saveUserSettings(dataManager.userSettings);
                    StorageManager.getInstance().saveRegionalSettings(dataManager.regionalSettings);
                    if ((!dataManager.IsSoundWasChange()) && (buttonSaveChangesPressed))
                    {
                        miniItemAction(true);
                    }
                    else //only language change and press confirm, rebuild the screen
                    {
                        bool isBackToScreenToDo = buttonSaveChangesPressed;
                        SCREENS screenSchouldBe = outOfCurrScreenPressedItemId;
                        this.rebuildScreenSameOrientation();
                        if (dataManager.IsSoundWasChange())
                        {
                            buttonSaveChangesPressed = isBackToScreenToDo;
                            outOfCurrScreenPressedItemId = screenSchouldBe;
                        }
                    }
                }
                else if (dataManager.RegionServerURLDone)//mhash save
                {
                    StorageManager.getInstance().saveUserSettings(dataManager.userSettings);

                    dataManager.RegionServerURLDone = false;
                    screen.removeFloatingMessage(dataManager.msgIdReginalDataLoaded);
                    dataManager.msgIdReginalDataLoaded = -1;

                    // With no sound change, a pending navigation is completed. Without one, the
                    // baseline is retaken, so the new state counts as unchanged and Apply turns
                    // off.
                    if ((!dataManager.IsSoundWasChange()) && (buttonSaveChangesPressed)) //mhash change only and press confirm
                    {
                        miniItemAction(dataManager.IsLangWasChange());
                    }
                    else if (!dataManager.IsSoundWasChange())  //mhash change only (state and no confirm press)
                    {
                        setDefaultOptions();
                        setApplyButtonEnableStatus();
                    }
                }
            }
            else if ((typeRsp == 21) ||
                        (typeRsp == 35))
            {
                // Type 21 resets the sound tar flag, and on the regular screen it also shows a
                // load-OK message.
                if (typeRsp == 21)
                {
                    if (this.screenManagerId == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
                    {
                        dataManager.resetIsLoadSoundTar();
                    }
                    else
                    {
                        dataManager.resetIsLoadSoundTar();
                        screen.setMessage((object)AmazeDictionary.get("MsgLoadOk"), 1, 2, this.screenManagerId, false);
                    }
                }
                else if (typeRsp == 35)
                {
                    // Type 35 restores the first-time sound combo to the stored sound language,
                    // removes the wait message and shows the tar-problem message, whose OK returns
                    // MESSAGE_RESP_HANDLE_TYPE_TAR_PROBLEM.
                    if (this.screenManagerId == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
                    {
                        AmazeDataObject supportedSounds = dataManager.regionalSettings.getSupportedSounds();
                        supportedSounds.setObject(dataManager.userSettings.SoundLanguage);
                        screen.SetComboItemContent(soundComboIndex, supportedSounds, false, containerIndex);
                    }
                    screen.removeFloatingMessage(dataManager.msgIdReginalDataLoaded);
                    dataManager.msgIdReginalDataLoaded = -1;
                    this.screen.setMessage(AmazeDictionary.get("EComTarProb"),
                                           1,
                                           null ,
                                           new AmazeDataObject(AmazeDictionary.get("BOk"), MESSAGE_RESP_HANDLE_TYPE_TAR_PROBLEM),
                                           this.screenManagerId);
                }
                // On the regular screen, both types persist settings and then either finish a
                // pending navigation or rebuild the screen so the new sound choice is shown.
                if (this.screenManagerId == SCREENS.SCREEN_REGIONAL_SETTINGS) //screenManager FIRST_TIME is different
                {
                    StorageManager.getInstance().saveUserSettings(dataManager.userSettings);
                    StorageManager.getInstance().saveRegionalSettings(dataManager.regionalSettings);

                    if (buttonSaveChangesPressed)
                    {
                        miniItemAction(dataManager.IsLangWasChange());
                    }
                    else //only sound change, rebuild the screen
                    {
                        this.rebuildScreenSameOrientation();
                    }
                }
            }
            base.CommNotify(pr);
        }
        /// <summary>
        /// Completes a navigation chosen from the save prompt. The target is copied first, because
        /// the rebuild done after a language change runs UpdateNotify, which resets
        /// outOfCurrScreenPressedItemId to NOTHING.
        /// </summary>
        private void miniItemAction(bool toRebuild)
        {
            SCREENS tempItemId = outOfCurrScreenPressedItemId;

            if (dataManager.IsLangWasChange())
            {
                rebuildScreenSameOrientation();
            }

            // SCREEN_BACK returns to the previous screen and SCREEN_MAIN_MENU switches to the main
            // menu; NOTHING falls through and the user stays.
            switch (tempItemId)
            {
                case SCREENS.SCREEN_BACK://BACK - in main menu
                    screen.BackToPrevScreen();
                    break;
                case SCREENS.SCREEN_MAIN_MENU://Exit - in main menu
                    mainForm.switchScreen(SCREENS.SCREEN_MAIN_MENU);
                    break;
            }
        }
        #endregion //CommNotify

        #region Title " updateNotify() "
        /// <summary>
        /// Refills all four combos and retakes the baseline. Pending navigation is cleared first,
        /// so any caller that still needs it must save it beforehand.
        /// </summary>
        public override void UpdateNotify(SCREENS screenID)
        {
            this.buttonSaveChangesPressed = false;
            outOfCurrScreenPressedItemId = SCREENS.NOTHING;
            UpdateMenu();

            UserSetttings settings = dataManager.userSettings;
            screenManagerId = screenID;

            SCREENS managerId = this.getScreenManagerId();

            // The preselected state is built from DefaultStateKey, with its country looked up in
            // the history by that key.
            GeoItem geoItemSelectedState = new GeoItem();
            string country = dataManager.getHistory().getCountryByStateKey(settings.DefaultStateKey);
            geoItemSelectedState.setCountry(country);
            geoItemSelectedState.setStateKey(settings.DefaultStateKey);

            AmazeDataObject stateList = dataManager.getStatesList();
            // The count is taken before sorting and before any placeholder is inserted.
            this.countriesAmount = stateList.Length();
            stateList.setObject(geoItemSelectedState); //set selected state
            stateList.sortDataVectorByStrings();

            #region "FIRST_TIME"
            // First-time setup in multi-state mode: if the dictionary text for SelectState splits
            // on '^' into more than one token, it is read as a geo item and preselected, but only
            // when its state key is in the states hash.
            if (this.getScreenManagerId() == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
            {
                if (MainFSM.getInstance().m_dataManager.IsMultiState)
                {
                    string[] stateArray = this.isGeoitem(AmazeDictionary.get("SelectState"));

                    if (stateArray != null)
                    {
                        geoItemSelectedState = buildGeoitem(stateArray);
                        if(dataManager.getHistory().isStateKeyOfGeoitemIsInStatesHash(geoItemSelectedState))
                        {
                            stateList.setString(geoItemSelectedState.formattedString(new int[] { 111, 0 }));
                            stateList.setObject(geoItemSelectedState);
                        }
                    }
                    else
                    {
                        // Otherwise a placeholder entry is inserted at position 0 and selected,
                        // and Apply is disabled and redrawn, so the user has to pick a real state
                        // first.
                        stateList.setString(AmazeDictionary.get("SelectState"));
                        stateList.setObject(new GeoItem());
                        stateList.insert(new AmazeDataObject(AmazeDictionary.get("SelectState"), new GeoItem()), 0);

                        buttonConfirmEnabled = false;
                        screen.SetEnabledControl(buttonConfirmIndex, buttonConfirmEnabled, containerIndex);                        
                        screen.getControl(buttonConfirmIndex, containerIndex).Invalidate();
                    }
                }
                else
                {
                    // In single-state mode with exactly one entry, that entry is selected
                    // automatically.
                    if (this.countriesAmount == 1) //auto select one country/state
                    {
                        geoItemSelectedState = ((GeoItem)((AmazeDataObject)stateList.getObjects()[0]).getObject());
                        stateList.setString(geoItemSelectedState.formattedString(new int[] { 111, 0 }));
                        stateList.setObject(geoItemSelectedState);
                    }
                }
            }
            #endregion //FIRST_TIME

            else
            {
                // The regular screen shows the current default state as the selected text.
                stateList.setString(geoItemSelectedState.formattedString(new int[] { 111, 0 })); //set DefaultState
            }
            screen.SetComboItemContent(stateComboIndex, stateList, false, containerIndex);


            AmazeDataObject suppportedLanguages = dataManager.regionalSettings.getSupportedLanguages();
            // Language entries hold "instructionLanguage^encoding" strings; the current pair
            // selects the matching entry, and saveDataAndSendRequests later splits it at the '^'.
            suppportedLanguages.setObject(settings.getRouteInstructionsLanguage() + '^' + settings.getLanguageEncoding());
            screen.SetComboItemContent(languageComboIndex, suppportedLanguages, false, containerIndex);

            AmazeDataObject supportedSounds = dataManager.regionalSettings.getSupportedSounds();
            // Sound entries hold the sound language string, and the stored value selects the
            // matching one.
            supportedSounds.setObject(settings.SoundLanguage);
            screen.SetComboItemContent(soundComboIndex, supportedSounds, false, containerIndex);

            //MEASUREMENT
            Type enumType = typeof(Consts.MeasuremnetMethod);
            string screenText = "";
            string strMetric = AmazeDictionary.get("Metric");
            string strImperial = AmazeDictionary.get("Imperial");
            AmazeDataObject measuremnetList = new AmazeDataObject();
            // Enum.Parse with a numeric string gives the enum value with that number. For example,
            // a stored MeasurmentMethod of 1 parses from "1" and selects the Imperial row.
            object enumValue = Enum.Parse(enumType, settings.MeasurmentMethod.ToString(), true);
            measuremnetList.setObject(enumValue);

            // Two rows are built for values 0 and 1, labelled Metric and Imperial respectively.
            for (int i = 0; i < 2; i++)
            {
                enumValue = Enum.Parse(enumType, i.ToString(), true);

                if (i == 1)
                {
                    screenText = strImperial;
                }
                else if (i == 0)
                {
                    screenText = strMetric;
                }
                else
                {
                    screenText = "";
                }
                measuremnetList.add(new AmazeDataObject(screenText, enumValue));
            }
            screen.SetComboItemContent(measureMethodComboIndex, measuremnetList, false, containerIndex);

            // The baseline is taken only after all combos are filled. The status check that
            // follows also enables Apply at once in the single-country first-time case.
            setDefaultOptions();
            setApplyButtonEnableStatus();
        }

        private void setDefaultOptions()
        {
            // Entry order must match currentValues in setApplyButtonEnableStatus: language, sound,
            // measurement, state.
            this.defaultOptions = new string[4];

            defaultOptions[0] = screen.getItemContent(languageComboIndex, containerIndex).getString();
            defaultOptions[1] = screen.getItemContent(soundComboIndex, containerIndex).getString();
            defaultOptions[2] = screen.getItemContent(measureMethodComboIndex, containerIndex).getString();
            defaultOptions[3] = screen.getItemContent(stateComboIndex, containerIndex).getString();
        }

        private void setApplyButtonEnableStatus()
        {
            // No baseline yet means UpdateNotify has not run, for example during build, so the
            // button is left as it is.
            if (this.defaultOptions == null)
            {
                return;
            }

            string[] test = new string[1];
            // On the first-time screen the state decides first. With no state content, nothing
            // changes. With one country, Apply is enabled at once. Otherwise an unchanged state
            // returns and leaves the button as it is, while a changed state enables Apply and
            // falls through to the full comparison.
            if (this.getScreenManagerId() == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
            {
                if (screen.getItemContent(this.stateComboIndex, this.containerIndex) != null)
                {
                    if (this.countriesAmount == 1)
                    {
                        this.buttonConfirmEnabled = true;
                        this.screen.SetEnabledControl(this.buttonConfirmIndex, this.buttonConfirmEnabled, this.containerIndex);

                        return;
                    }
                    else
                    {
                        test[0] = screen.getItemContent(this.stateComboIndex, this.containerIndex).getString();

                        if (!this.defaultOptions[3].Equals(test[0]))
                        {
                            this.buttonConfirmEnabled = true;
                            this.screen.SetEnabledControl(this.buttonConfirmIndex, this.buttonConfirmEnabled, this.containerIndex);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    return;
                }
            }

            string[] currentValues = new string[4];
            // A combo without content leaves a null entry; Equals(null) on a baseline string is
            // false, so that entry counts as changed.
            if (screen.getItemContent(this.languageComboIndex, this.containerIndex) != null)
            {
                currentValues[0] = screen.getItemContent(this.languageComboIndex, this.containerIndex).getString();
            }
            if (screen.getItemContent(this.soundComboIndex, this.containerIndex) != null)
            {

                currentValues[1] = screen.getItemContent(this.soundComboIndex, this.containerIndex).getString();
            }
            if (screen.getItemContent(this.measureMethodComboIndex, this.containerIndex) != null)
            {
                currentValues[2] = screen.getItemContent(this.measureMethodComboIndex, this.containerIndex).getString();
            }
            if (screen.getItemContent(this.stateComboIndex, this.containerIndex) != null)
            {
                currentValues[3] = screen.getItemContent(this.stateComboIndex, this.containerIndex).getString();
            }

            // Apply is enabled if any of the four texts differs from the baseline. Example: the
            // language moves from A to B, so index 0 differs and Apply turns on; moving back to A
            // makes all four equal and turns it off.
            this.buttonConfirmEnabled = false;
            for (int i = 0; i < currentValues.Length; i++)
            {
                if (!this.defaultOptions[i].Equals(currentValues[i]))
                {
                    this.buttonConfirmEnabled = true;

                    break;
                }
            }

            screen.SetEnabledControl(this.buttonConfirmIndex, this.buttonConfirmEnabled, this.containerIndex);

            return;

        }


        #endregion // updateNotify()

        #region Title " confirmChanged() "

        /// <summary>
        /// Confirm user setting changes
        /// </summary>
        private void confirmChanged()
        {
            AmazeDataObject stateItemContent;
            string country;
            // On the first-time screen nothing is saved unless the selected state's GeoItem has a
            // non-empty field 1.
            if (this.getScreenManagerId() == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
            {
                 stateItemContent = screen.getItemContent(stateComboIndex, containerIndex);
                 country = ((GeoItem)stateItemContent.getObject()).getField(1);
                 if (String.IsNullOrEmpty(country))
                 {
                     return;
                 }
            }

            // The flag is cleared before saving, so Back and Main menu stop prompting.
            this.buttonConfirmEnabled = false;
            bool res = saveDataAndSendRequests();
            if (res)
            {
                // True means requests were queued: a wait message is shown, and its id is stored
                // in the data manager so CommNotify, the rebuild or finalizeScreen can remove it.
                dataManager.msgIdReginalDataLoaded = screen.setMessage((object)AmazeDictionary.get("MsgWait"), 1, 600, this.screenManagerId, true);
            }
            else //if there are'nt any requests to send to server
            {
                // Nothing was queued: the baseline is retaken and Apply disabled, then a pending
                // navigation finishes, or else a load-OK message with response 0 is shown.
                setDefaultOptions();
                screen.SetEnabledControl(this.buttonConfirmIndex, this.buttonConfirmEnabled, this.containerIndex);
                if (buttonSaveChangesPressed)
                {
                    miniItemAction(dataManager.IsLangWasChange());
                }
                else
                {
                    screen.setMessage(AmazeDictionary.get("MsgLoadOk"), 1, null, new AmazeDataObject(AmazeDictionary.get("BOk"), 0), this.screenManagerId);
                }
            }
        }

        private bool saveDataAndSendRequests()
        {
            UserSetttings settings = dataManager.userSettings;
            // Exonym parsing is marked finished up front; only a language change below marks it
            // unfinished again.
            dataManager.IsParseExonymsFinished = true; //not in the middle on parsin Exonyms
            AmazeDataObject comboItemContent = screen.getItemContent(this.measureMethodComboIndex, this.containerIndex);
            if (comboItemContent == null)
            {
                return false;
            }
            Type enumType = typeof(Consts.MeasuremnetMethod);
            // Measurement is applied at once to the settings, the Navigator and the synop unit,
            // before any request. An early false return further down leaves this change in place.
            Consts.MeasuremnetMethod enumValue = (Consts.MeasuremnetMethod)Enum.Parse(enumType, comboItemContent.getObject().ToString(), true);

            this.dataManager.userSettings.MeasurmentMethod = (int)enumValue;
            Navigator.setAlertDistanceInMeters(this.dataManager.userSettings.MeasurmentMethod);
            Navigator.setMeasurmentSystemCodes(this.dataManager.userSettings.MeasurmentMethod);
            this.dataManager.setSynopRecordUnit();

            #region state check if change
            AmazeDataObject stateQueryObject = this.screen.getItemContent(this.stateComboIndex, this.containerIndex);
            GeoItem stateGeoItem = (GeoItem)stateQueryObject.getObject();
            string newDefaultDisplayState = stateGeoItem.getField(111);

            // A state change is detected by comparing field 111 of the selected GeoItem with
            // DefaultDisplayState.
            bool isStateChange = !(settings.DefaultDisplayState.Equals(newDefaultDisplayState));
            #endregion// state check if change

            ArrayList list = new ArrayList();
           
            dataManager.RegionServerURLDone = false;
            bool isMhashChange = false;

            // A state change queues request 68 and sets RegionServerURLDone, which routes the
            // later type 17 response into its state branch.
            if (isStateChange)
            {
                isMhashChange = true;
                list.Add(68);
                dataManager.RegionServerURLDone = true;
            }
            // A changed state, or any first-time confirmation, resets the default state and
            // screens, refreshes the premium hash key and queues request 78.
            if ((isMhashChange) || (getScreenManagerId() == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME))
            {
                settings.setDefaultAndCleanScreens(stateGeoItem.getField(0), newDefaultDisplayState, stateGeoItem.getField(1));
                dataManager.updateHashResourceIdKeyOfPremuim();
                list.Add(78);
            }

            #region "LANGUAGE"
            comboItemContent = screen.getItemContent(this.languageComboIndex, this.containerIndex);
            if (comboItemContent == null)
            {
                return false;
            }
            // The text before the first '^' is the spoken instruction language and the rest is the
            // encoding; for example "xx^yy" gives "xx" and "yy".
            string contentString = (string)comboItemContent.getObject();
            int temstart = contentString.IndexOf('^');
            String spokeninstructonLang = contentString.Substring(0, temstart);
            String languageCode = contentString.Substring(temstart + 1);

            bool isLangChange = false;
            bool isDictionaryResave = false;
            // The encoding comparison ignores case. On a change, the new values are set as
            // temporary settings and several requests are queued. Exonyms are marked unparsed, so
            // type 17 responses wait. The sound version is reset to "0", and the first-time screen
            // also queues a dictionary resave.
            if (!settings.getLanguageEncoding().Equals(languageCode, StringComparison.OrdinalIgnoreCase))
            {
                settings.setTempRouteInstructionsLanguage(spokeninstructonLang);
                settings.setTempDictionaryLanguageEncoding(languageCode);
                list.Add(11);
                list.Add(33);
                isLangChange = true;
                list.Add(66);
                dataManager.IsParseExonymsFinished = false; // parse exonyms in the middle - if changing enter the Regional screen, exit and enter again, we mustnt parse Exonyms
                dataManager.removeMhashResourceIdVal(39);
                list.Add(39);
                list.Add(41);
                dataManager.regionalSettings.setSoundVersion("0");

                if (getScreenManagerId() == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
                {
                    list.Add(10);
                    isDictionaryResave = true;
                }
            }
            #endregion //"LANGUAGE"

            #region "SOUND"
            comboItemContent = screen.getItemContent(this.soundComboIndex, this.containerIndex);
            if (comboItemContent == null)
            {
                return false;
            }
            String soundLang = (string)comboItemContent.getObject();
            bool isSoundChange = false;
            // A different sound language clears the stored one, records the choice, deletes the
            // stored sounds and resets the version. Requests and the change flag follow only when
            // the new choice is non-empty, so choosing no sound just clears it without any
            // request.
            if (!settings.SoundLanguage.Equals(soundLang, StringComparison.OrdinalIgnoreCase))
            {
                settings.SoundLanguage = "";
                dataManager.setSoundLanguageThatTheUserChoose(soundLang);
                StorageManager.getInstance().deleteSounds();
                settings.SoundFileVersion = "0";

                if (!String.IsNullOrEmpty(soundLang))
                {
                    AudioManager.getInstance(dataManager).ReleaseInterfaces();
                    list.Add(37);
                    list.Add(58);
                    isSoundChange = true;
                }
            }

            // The first-time screen always queues sound, language and dictionary requests that
            // were not already added, plus request 34, so confirming there always sends something.
            if (getScreenManagerId() == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
            {
                if ((!String.IsNullOrEmpty(soundLang)) && (!isSoundChange))
                {
                    settings.SoundFileVersion = "0";
                    list.Add(37);
                    list.Add(58);
                    settings.SoundLanguage = "";
                    dataManager.setSoundLanguageThatTheUserChoose(soundLang);
                    isSoundChange = true;
                }

                if (!isLangChange)
                {
                    settings.setTempRouteInstructionsLanguage(spokeninstructonLang);
                    settings.setTempDictionaryLanguageEncoding(languageCode);
                    list.Add(11);
                    list.Add(33);
                    isLangChange = true;
                }

                if (!isDictionaryResave)
                {
                    list.Add(10);
                    isDictionaryResave = true;
                }
                list.Add(34);
            }
            #endregion //"SOUND"

            // The return value of addNewResourceRequest is passed back to confirmChanged as
            // "requests queued".
            bool isAddRequestFinished = dataManager.addNewResourceRequest(list);

            // These flags drive the branches in CommNotify and the rebuild in miniItemAction.
            dataManager.setLangWasChange(isLangChange);
            dataManager.setSoundWasChange(isSoundChange);

            StorageManager.getInstance().saveUserSettings(settings);

            return isAddRequestFinished;
        }
        #endregion //confirmChanged

        #region Title " updateMenu() "
        /// <summary>
        /// Reapplies menu texts after a language change. It relies on BuildBasicMenu having created
        /// the items, which build does before UpdateNotify runs.
        /// </summary>
        public override void UpdateMenu()
        {
            string mExit = AmazeDictionary.get("MExit");
            menuItemExit.Text = mExit;
            menuItemMenu.Text = AmazeDictionary.get("MMain");
            menuItemBack.Text = AmazeDictionary.get("BBack");

        }
        #endregion // updateMenu()

        #region Title " isGeoitem() "
        /// <summary>
        /// Splits the text on '^' and returns null when that yields fewer than two tokens, meaning
        /// the text is not a geo item.
        /// </summary>
        private string[] isGeoitem(string SelectState)
        {
            string[] stateArray = StringUtils.tokenizeStringByDelimeter(SelectState, '^');
            if (stateArray.Length <= 1)
            {
                return null;
            }
            return stateArray;
        }
        #endregion //isGeoitem

        #region Title " buildGeoitem() "
        /// <summary>
        /// Builds a GeoItem from the tokens, using token 0 as the country and token 2 as the state
        /// key; token 1 is not used.
        /// </summary>
        private GeoItem buildGeoitem(string[] stateArray)
        {
            GeoItem geoitem = new GeoItem();
            geoitem.setCountry(stateArray[0]);
            geoitem.setStateKey(stateArray[2]);
            return geoitem;
        }
        #endregion //buildGeoitem

        #region Title " itemAction() "

        /// <summary>
        /// Perform a task based on an itemID.
        /// </summary>
        /// <param name="indexControl">The index of the control that was performed the action.</param>
        /// <returns>The id of the item that was performed the action.</returns>
        public override int itemAction(int indexControl)
        {
            // The base runs first, then only the Apply button's index triggers a save; the index
            // is returned unchanged.
            base.itemAction(indexControl);

            if (indexControl == buttonConfirmIndex)
            {
                confirmChanged();
            }
            return indexControl;
        }

        #endregion // itemAction()

        #region Title " handleResponseFromMessage() "

        /// <summary>
        /// Perform a task based on the message parameters
        /// </summary>
        /// <param name="typeToHandle">The item's id that will be handled.</param>
        public override void handleResponseFromMessage(int typeToHandle)
        {
            // Must be first since other methods may show messages.
            if (screen.InvokeRequired)
            {
                // The callback is invoked again on the screen's thread, and the rest of the method
                // runs only there.
                LNScreen.SetHandleResponseFromMessageCallback d = new LNScreen.SetHandleResponseFromMessageCallback(handleResponseFromMessage);

                screen.Invoke(d, new object[] { typeToHandle });

                return;
            }

            switch (typeToHandle)
            {
                // 111 and 112 call the base handlers directly, skipping this class's overrides,
                // which would show the save prompt again.
                case 111:
                    base.menuItemMainMenuScr_Click(null, null);
                    break;
                case 112:
                    base.menuItemBack_Click(null, null);
                    break;
                // 113 and 114 record the navigation target and then save; the navigation itself
                // happens in confirmChanged or CommNotify once saving ends.
                case 113:
                    {
                        this.buttonSaveChangesPressed = true;
                        this.outOfCurrScreenPressedItemId = SCREENS.SCREEN_MAIN_MENU;
                        this.confirmChanged();

                        break;
                    }
                case 114:
                    {
                        this.buttonSaveChangesPressed = true;
                        this.outOfCurrScreenPressedItemId = SCREENS.SCREEN_BACK;
                        this.confirmChanged();

                        break;
                    }
                // The tar-problem OK only resets the sound tar flag.
                case MESSAGE_RESP_HANDLE_TYPE_TAR_PROBLEM:
                    dataManager.resetIsLoadSoundTar();
                    break;
            }

            //handle requestTypes
            base.handleResponseFromMessage(typeToHandle);
        }

        #endregion // handleResponseFromMessage()

        #region Title " getLastFocusedIndex() "

        /// <summary>
        /// The control that had the focus last time. 
        /// </summary>
        public override int getLastFocusedIndex()
        {
            // Focus always starts at the first available control instead of the last focused one.
            return Consts.FIRST_AVAILABLE_CONTROL_INDEX;
        }

        #endregion // getLastFocusedIndex()

        #region Title " finalizeScreen() "

        /// <summary>
        /// This method is invoked after the screen was swithced.
        /// Do not use it for adding controls or callback proxies.
        /// </summary>
        public override bool finalizeScreen(DataManager dm)
        {
            // On the first-time screen, any wait message still showing is removed and its id reset
            // before the base finalizes the screen.
            if (this.screenManagerId == SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME)
            {
                screen.removeFloatingMessage(dataManager.msgIdReginalDataLoaded);
                dataManager.msgIdReginalDataLoaded = -1;
            }
            return base.finalizeScreen(dm);
        }

        #endregion // finalizeScreen()
    }

    #endregion // Title " RegionalScreenManager " 
}
