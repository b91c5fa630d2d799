/*
 * Lets the user view and change route settings: route type, an optional real-time traffic refresh
 * rate, vehicle type, toll roads, optional ferries, whether route settings are displayed, optional
 * restricted areas, and automatic night mode. build lays out the controls once and uses three
 * flags to decide which optional rows exist. UpdateNotify copies the saved settings into int
 * fields and controls, then snapshots the displayed strings into defaultOptions. Each control
 * handler updates its field and calls setApplyButtonEnableStatus, which compares the screen with
 * that snapshot. Apply/Continue saves through StorageManager and takes a new snapshot. On the two
 * pre-route screen IDs it also requests a route and switches screens, and leaving with unsaved
 * changes raises a Yes/No prompt whose answer returns through handleResponseFromMessage.
 */
using com.renvavo.amaze.engine;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.storage;

namespace com.renvavo.amaze.screens
{

    /// <summary>
    /// One manager serves several screen IDs: SCREEN_ROUTE_SETTINGS and the two
    /// SCREEN_ROUTE_SETTINGS_BEFORE_* variants. UpdateNotify stores which one is active in
    /// screenManagerId, and the button caption, button enabling and the action after saving all
    /// branch on it.
    /// </summary>
    internal class RouteSettingScreenManager : LNScreenManager
    {

        /// <summary>
        /// Rebuilt on every UpdateNotify with two entries, or three when RTTI is supported. The
        /// position of an entry is the value stored in iRouteType and in the saved RouteType.
        /// </summary>
        private string[] routeTypesStr;
        /// <summary>
        /// Refresh periods in minutes, kept parallel to rttiRefreshRateStr: position 3 holds 0 and
        /// pairs with the "MinDisable" entry. saveData stores the minutes value, not the position,
        /// and getRttiIndexByValue maps it back.
        /// </summary>
        public static int[] rttiRefreshRateTimeInMin = { 15, 30, 60, 0 };
        /// <summary>
        /// Localized refresh-rate captions in the same order as rttiRefreshRateTimeInMin. The combo
        /// handler matches the selected caption against this array to recover the position.
        /// </summary>
        private string[] rttiRefreshRateStr;
        public System.Windows.Forms.MenuItem menuItemApply;
        /// <summary>
        /// Working copies of the user settings, edited by the handlers and written back only in
        /// saveData. Flags are 0 or 1, except iTollFree, which is inverted: a checked toll box
        /// means 0.
        /// </summary>
        private int iRouteType;
        /// <summary>
        /// Position in rttiRefreshRateTimeInMin, not a number of minutes; it is used only when
        /// isRtti is set.
        /// </summary>
        private int iRttiRefreshPeriod;
        private int iVehicleType;
        private int iTollFree;
        private int iUseFerries;
        private int iDisplayRouteSettings;
        private int iUseRestrictedArea;
        private int iAutomaticNightMode;

        
        /// <summary>
        /// Set in each build call. These flags decide which optional rows are created, which fields
        /// saveData writes, and how many slots defaultOptions has.
        /// </summary>
        private bool isRtti;
        private bool isFerry;
        private bool isRestricted;

        //last updates of screen
        private string[] defaultOptions;
        /// <summary>
        /// True while the displayed values differ from the defaultOptions snapshot. The main-menu
        /// and back handlers use it to decide whether to ask about saving, and on
        /// SCREEN_ROUTE_SETTINGS it also drives the Apply button.
        /// </summary>
        private bool buttonConfirmEnabled;

        //Idx for control:
        private int iRouteTypeLabelIdx = -1;

        /// <summary>
        /// Each control index stays -1 until build assigns it. The ferry, restricted-area and RTTI
        /// indexes stay -1 when their row is not built.
        /// </summary>
        private int iVehicleTypeLabelIdx = -1;

        private int iRttiRefreshRateLabelIdx = -1;

        private int iRouteTypeComboIdx = -1;

        private int iVehicleTypeComboIdx = -1;

        private int iRttiRefreshRateComboIdx = -1;

        /// <summary>
        /// addCheckBox returns a pair, so each check box has both a check index and a label index;
        /// build uses both to find the row height.
        /// </summary>
        private int iTollRoadCheckIdx = -1;
        
        private int iTollRoadLabelIdx = -1;
        

        private int iFerryCheckIdx = -1;

        private int iFerryLabelIdx = -1;
        
        private int iRouteSettingsCheckIdx = -1;

        private int iRouteSettingsLabelIdx = -1;

        private int iRestrictedAreaCheckIdx = -1;

        private int iRestrictedAreaLabelIdx = -1;

        private int iAutomaticNightModeCheckIdx = -1;

        private int iAutomaticNightModeLabelIdx = -1;
        

        /// <summary>
        /// The same button is labelled Continue or Apply depending on the screen ID; UpdateNotify
        /// sets the caption and whether it is enabled.
        /// </summary>
        private int iApplyContButtonIdx = -1;

        public RouteSettingScreenManager(MainFSM f, MainFSM.SCREENS screenID)
            : base(f, screenID)
        {
        }

        public override LNScreen build()
        {
            // Any result other than -1 shows the RTTI rows. Keeping the third route type later
            // needs the stricter result 1, which onRouteTypeComboBox_SelectedIndexChanged checks.
            isRtti = (dataManager.isFunctionalitySupported(2000100)) != -1;
            isFerry = Version.isFerrySupport();
            // The comparison ignores case because the key is lowercased first. Only then are the
            // restricted-area row and its setting handled.
            isRestricted = dataManager.userSettings.DefaultStateKey.ToLower().Equals("israel");

            // Layout stays suspended while every control is added and resumes only after
            // base.build, so the screen is laid out once.
            screen.SuspendLayout();
            addContainer();
            // pos is a running cursor. Each row adds its height plus the standard spacing to Y, so
            // the optional rows push everything below them down.
            System.Drawing.Point pos = new System.Drawing.Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
            screen.Name = AmazeDictionary.get("MRoutConfig");
            screen.Title = screen.Name;

            iRouteTypeLabelIdx = screen.addLabel(AmazeDictionary.get("FConfSpeed"),
                    pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            System.Windows.Forms.Control lnc = screen.getControl(iRouteTypeLabelIdx, containerIndex);
            lnc.TabStop = true;
            pos.Y += lnc.Height;

            // addComboBox returns an array whose first element is the new combo's index in the
            // container.
            iRouteTypeComboIdx = screen.addComboBox("", pos, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
            System.Windows.Forms.Control ctrl = screen.getControl(iRouteTypeComboIdx, containerIndex);
            ((com.renvavo.infra.ui.LNComboBox)ctrl).SelectedIndexChanged += new System.EventHandler(onRouteTypeComboBox_SelectedIndexChanged);
            ((com.renvavo.amaze.uiitems.LnSelectedLabel)lnc).mainControl = ctrl;
            // The RTTI label and combo sit directly under the route-type combo, and only when RTTI
            // is supported.
            if (isRtti)
            {
                pos.Y += ctrl.Height + LNScreen.StandardControlVerticalSpacing;
                iRttiRefreshRateLabelIdx = screen.addLabel(AmazeDictionary.get("RefreshRTTI"),
                        pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
                ctrl = screen.getControl(iRttiRefreshRateLabelIdx, containerIndex);
                pos.Y += ctrl.Height;

                iRttiRefreshRateComboIdx = screen.addComboBox("", pos, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
                ctrl = screen.getControl(iRttiRefreshRateComboIdx, containerIndex);
                ((com.renvavo.infra.ui.LNComboBox)ctrl).SelectedIndexChanged += new System.EventHandler(onRttiRefreshRateComboBox_SelectedIndexChanged);
            }


            // At this point ctrl is the RTTI combo if one was added, or the route-type combo
            // otherwise. The vehicle row is therefore spaced from whichever control is last.
            pos.Y += ctrl.Height + LNScreen.StandardControlVerticalSpacing;
            iVehicleTypeLabelIdx = screen.addLabel(AmazeDictionary.get("FConfVehicle"),
                    pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            ctrl = screen.getControl(iVehicleTypeLabelIdx, containerIndex);
            pos.Y += ctrl.Height;
            iVehicleTypeComboIdx = screen.addComboBox("", pos, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];

            ctrl = screen.getControl(iVehicleTypeComboIdx, containerIndex);
            ((com.renvavo.infra.ui.LNComboBox)ctrl).SelectedIndexChanged += new System.EventHandler(onVehicleTypeComboBox_SelectedIndexChanged);
            pos.Y += ctrl.Height + LNScreen.StandardControlVerticalSpacing;

            // The first element is the check box index and the second is its label index. The row
            // advances by the taller of the two, computed as maxHeight.
            int[] tmp = screen.addCheckBox(AmazeDictionary.get("FConfToll"),
                    pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            iTollRoadCheckIdx = tmp[0];
            iTollRoadLabelIdx = tmp[1];
            ctrl = screen.getControl(iTollRoadCheckIdx, containerIndex);
            ((com.renvavo.infra.ui.LNCheckBox)ctrl).CheckStateChanged += new com.renvavo.infra.ui.LNCheckBox.CheckHandler(onTollRoadCheckStateChanged);
            int maxHeight = System.Math.Max(screen.getControlHeight(iTollRoadCheckIdx, containerIndex, false), screen.getControlHeight(iTollRoadLabelIdx, containerIndex, false));
            if (isFerry)
            {
                // The ferry row is placed using the toll row's maxHeight, then replaces maxHeight
                // with its own.
                pos.Y += maxHeight + LNScreen.StandardControlVerticalSpacing;
                tmp = screen.addCheckBox(AmazeDictionary.get("FConfFerry"),
                        pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
                iFerryCheckIdx = tmp[0];
                iFerryLabelIdx = tmp[1];
                ctrl = screen.getControl(iFerryCheckIdx, containerIndex);
                ((com.renvavo.infra.ui.LNCheckBox)ctrl).CheckStateChanged += new com.renvavo.infra.ui.LNCheckBox.CheckHandler(onFerryCheckStateChanged);
                maxHeight = System.Math.Max(screen.getControlHeight(iFerryCheckIdx, containerIndex, false), screen.getControlHeight(iFerryLabelIdx, containerIndex, false));
            }

            pos.Y += maxHeight + LNScreen.StandardControlVerticalSpacing;
            tmp = screen.addCheckBox(AmazeDictionary.get("DisplayRouteSettings"),
                    pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            iRouteSettingsCheckIdx = tmp[0];
            iRouteSettingsLabelIdx = tmp[1];
            ctrl = screen.getControl(iRouteSettingsCheckIdx, containerIndex);
            ((com.renvavo.infra.ui.LNCheckBox)ctrl).CheckStateChanged += new com.renvavo.infra.ui.LNCheckBox.CheckHandler(onRouteSettingsCheckStateChanged);
            maxHeight = System.Math.Max(screen.getControlHeight(iRouteSettingsCheckIdx, containerIndex, false), screen.getControlHeight(iRouteSettingsLabelIdx, containerIndex, false));
            if (isRestricted)
            {
                pos.Y += maxHeight + LNScreen.StandardControlVerticalSpacing;
                // The caption is the result of looking up the value that is itself looked up under
                // "UseRestrictedAreas".
                tmp = screen.addCheckBox(AmazeDictionary.get(AmazeDictionary.get("UseRestrictedAreas")),
                        pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
                iRestrictedAreaCheckIdx = tmp[0];
                iRestrictedAreaLabelIdx = tmp[1];
                ctrl = screen.getControl(iRestrictedAreaCheckIdx, containerIndex);
                ((com.renvavo.infra.ui.LNCheckBox)ctrl).CheckStateChanged += new com.renvavo.infra.ui.LNCheckBox.CheckHandler(onRestrictedAreaCheckStateChanged);
                maxHeight = System.Math.Max(screen.getControlHeight(iRestrictedAreaCheckIdx, containerIndex, false), screen.getControlHeight(iRestrictedAreaLabelIdx, containerIndex, false));
            }

            // This row is spaced from the height of ctrl, which is the last check box added, not
            // from maxHeight.
            pos.Y += ctrl.Height + LNScreen.StandardControlVerticalSpacing;
            tmp = screen.addCheckBox(AmazeDictionary.get("AutomticallyNightMode"),
                    pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            iAutomaticNightModeCheckIdx = tmp[0];
            iAutomaticNightModeLabelIdx = tmp[1];
            ctrl = screen.getControl(iAutomaticNightModeCheckIdx, containerIndex);
            ((com.renvavo.infra.ui.LNCheckBox)ctrl).CheckStateChanged += new com.renvavo.infra.ui.LNCheckBox.CheckHandler(onAutomaticNightModeCheckStateChanged);
            maxHeight = System.Math.Max(screen.getControlHeight(iAutomaticNightModeCheckIdx, containerIndex, false), screen.getControlHeight(iAutomaticNightModeLabelIdx, containerIndex, false));

            pos.X = LNScreen.StandardControlXStart;
            pos.Y += maxHeight + LNScreen.StandardControlVerticalSpacing;
            // The button Y is passed through getYLocationForButtonBottom rather than used directly
            // after the last row.
            pos.Y = screen.getYLocationForButtonBottom(pos.Y, containerIndex);
            // The caption starts as a single space. UpdateNotify replaces it with Continue or
            // Apply once the screen ID is known.
            iApplyContButtonIdx = screen.addButton(" ", pos, containerIndex);
            ctrl = screen.getControl(iApplyContButtonIdx, containerIndex);
            ((com.renvavo.infra.ui.LNButton)ctrl).Click += new System.EventHandler(onApplyContinueButton_Click);

            // sets the spacing to be as needed
            ((com.renvavo.infra.ui.LnContainer)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults(1);

            // The soft-key menu is built before base.build runs.
            BuildBasicMenu();

            base.build();
            screen.ResumeLayout(false);
            return screen;
        }

        /// <summary>
        /// Guarded on mainMenu1 so repeated builds reuse the existing menu. Both items route to
        /// this class's overrides, which ask about unsaved changes first.
        /// </summary>
        public override void BuildBasicMenu()
        {
            if (mainMenu1 == null)
            {
                mainMenu1 = new System.Windows.Forms.MainMenu();

                menuItemMenu = new System.Windows.Forms.MenuItem();
                menuItemMenu.Text = AmazeDictionary.get("MMain");
                menuItemMenu.Click += new System.EventHandler(this.menuItemMainMenuScr_Click);

                menuItemBack = new System.Windows.Forms.MenuItem();
                menuItemBack.Text = AmazeDictionary.get("BBack");
                menuItemBack.Click += new System.EventHandler(this.menuItemBack_Click);

                screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemBack);
                screen.Menu = mainMenu1;
            }
        }



        /// <summary>
        /// Linear search for valueToFind in values. A null array gives 0 and a missing value gives
        /// the last index. For example, with {15,30,60,0} a stored 30 gives 1, while a stored 45
        /// gives 3, the 0 / disabled entry.
        /// </summary>
        private int getRttiIndexByValue(int[] values, int valueToFind)
        {
            if (values == null)
            {
                return 0;
            }
            int i = 0;
            bool found = false;
            int length = values.Length;

            while ((!found) && (i < length))
            {
                if (values[i] == valueToFind)
                {
                    found = true;
                }
                else
                {
                    i++;
                }
            }
            if (found)
            {
                return i;
            }
            return (values.Length - 1);
        }


        /// <summary>
        /// Called each time the screen is shown. It reloads the saved settings, rebuilds the
        /// localized combo lists, sets the check boxes and button, and then calls
        /// setDefaultOptions. The snapshot must come last because it reads back the strings the
        /// controls now display.
        /// </summary>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            // This boolean will turn to true onlly if there is a change that must be confirmed
            buttonConfirmEnabled = false;
            screenManagerId = screenID;

            UserSetttings us = dataManager.userSettings;
            iRouteType = us.RouteType;
            iVehicleType = us.VehicleType;
            iTollFree = us.TollFree;
            iUseFerries = us.UseFerries;
            iDisplayRouteSettings = us.DisplayRouteSettings;
            iUseRestrictedArea = us.RestrictedAreaUse;
            iAutomaticNightMode = us.IsAutomaticNightMode ? 1 : 0;
            
            if (isRtti)
            {
                // The stored value is in minutes and is turned into a position so that
                // rttiRefreshRateStr can be indexed with it.
                iRttiRefreshPeriod = getRttiIndexByValue(rttiRefreshRateTimeInMin, us.RefreshRttiIx);
            }
            screen.UpdateTitle(AmazeDictionary.get("MRoutConfig"));
            string sMinRoad = AmazeDictionary.get("MinRoad");
            string sMinTime = AmazeDictionary.get("MinTime");
            if (isRtti)
            {
                routeTypesStr = new string[] { sMinRoad, sMinTime,
                                AmazeDictionary.get("TagFastestWithRTTI") };
            }
            else
            {
                routeTypesStr = new string[] { sMinRoad, sMinTime };
            }

            screen.UpdateStrComboData(this.iRouteTypeComboIdx, routeTypesStr, containerIndex);
            // The selection indexes the list directly, so a stored route type must be 0–1, or 0–2
            // when RTTI is supported.
            screen.SetStrComboSelectItem(this.iRouteTypeComboIdx, routeTypesStr[iRouteType], containerIndex);

            if (isRtti)
            {
                rttiRefreshRateStr = new string[]{
                AmazeDictionary.get("Min15"),
                AmazeDictionary.get("Min30"),
                AmazeDictionary.get("Min60"),
                AmazeDictionary.get("MinDisable")
            };
                screen.UpdateStrComboData(this.iRttiRefreshRateComboIdx, rttiRefreshRateStr, containerIndex);
                // iRttiRefreshPeriod is always a valid position here, because getRttiIndexByValue
                // returns at most Length - 1.
                screen.SetStrComboSelectItem(this.iRttiRefreshRateComboIdx, rttiRefreshRateStr[iRttiRefreshPeriod], containerIndex);
            }

            string sPrivateVeh = AmazeDictionary.get("PrivatVehicl");
            string sPedestrian = AmazeDictionary.get("Pedestrian");
            string sPublictran = AmazeDictionary.get("Bus");
            string staxi = AmazeDictionary.get("Taxi");
            string sCarpool = AmazeDictionary.get("CarPool");
            string sLightTruck = AmazeDictionary.get("LightTruck");

            // This order defines the iVehicleType codes 0–5, and
            // onVehicleTypeComboBox_SelectedIndexChanged repeats the same mapping.
            string[] vehicleTypeStringItems = { sPrivateVeh, sPedestrian,
            sPublictran, staxi ,sCarpool,sLightTruck  };
            screen.UpdateStrComboData(this.iVehicleTypeComboIdx, vehicleTypeStringItems, containerIndex);

            // The stored vehicle type indexes this six-item array directly, so it must be between
            // 0 and 5.
            string selectedVehicleTypeStr = vehicleTypeStringItems[iVehicleType];
            screen.SetStrComboSelectItem(this.iVehicleTypeComboIdx, selectedVehicleTypeStr,containerIndex);

            // Inverted: the toll box is checked when TollFree is 0.
            screen.UpdateCheckBox(this.iTollRoadCheckIdx, (iTollFree == 0),containerIndex);
            screen.UpdateCheckBox(this.iFerryCheckIdx, (iUseFerries == 1),containerIndex);
            screen.UpdateCheckBox(this.iRouteSettingsCheckIdx, (iDisplayRouteSettings == 1),containerIndex);
            screen.UpdateCheckBox(this.iRestrictedAreaCheckIdx, (iUseRestrictedArea == 1),containerIndex);
            screen.UpdateCheckBox(this.iAutomaticNightModeCheckIdx, (iAutomaticNightMode == 1),containerIndex);
            // On the two pre-route screens the button reads Continue and is enabled at once, so
            // the user can proceed without changing anything. On the plain settings screen it
            // reads Apply and stays disabled until a change is made.
            if ((screenManagerId == MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_NAV) || (screenManagerId == MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_CALC))
            {
                screen.SetTextData(iApplyContButtonIdx, AmazeDictionary.get("BCont"), containerIndex);
                screen.SetEnabledControl(iApplyContButtonIdx, true, this.containerIndex);
            }
            else
            {
                screen.SetTextData(iApplyContButtonIdx, AmazeDictionary.get("BApply"), containerIndex);
                screen.SetEnabledControl(iApplyContButtonIdx, false, this.containerIndex);
            }

            //store default setting here (for later use)
            setDefaultOptions();
        }

        /// <summary>
        /// Matches the selected caption against rttiRefreshRateStr to recover the position. If no
        /// caption matches, iRttiRefreshPeriod keeps its previous value.
        /// </summary>
        private void onRttiRefreshRateComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is com.renvavo.infra.ui.LNComboBox)
            {
                com.renvavo.infra.ui.LNComboBox combo = (com.renvavo.infra.ui.LNComboBox)sender;
                string selectedString = (string)combo.SelectedItem;
                bool found = false;
                int length = rttiRefreshRateStr.Length;
                int idx = 0;
                while ((!found) && (idx < length))
                {
                    if (selectedString.Equals(this.rttiRefreshRateStr[idx]))
                    {
                        iRttiRefreshPeriod = idx;
                        found = true;
                    }
                    else
                    {
                        idx++;
                    }
                }
                setApplyButtonEnableStatus();
            }
        }

        /// <summary>
        /// Side effect: when a match is found it also sets iRouteType. The return value is the
        /// matched position, or routeTypesStr.Length when nothing matches, in which case iRouteType
        /// is unchanged.
        /// </summary>
        private int getRouteTypeComboIndexByString(string selectedString, com.renvavo.infra.ui.LNComboBox combo)
        {
            bool found = false;
            int length = routeTypesStr.Length;
            int idx = 0;
            while ((!found) && (idx < length))
            {
                if (selectedString.Equals(this.routeTypesStr[idx]))
                {
                    iRouteType = idx;
                    found = true;
                }
                else
                {
                    idx++;
                }
            }
            return idx;
        }

        /// <summary>
        /// Updates iRouteType from the selected caption. With RTTI, the refresh-rate controls are
        /// enabled only for route type 2.
        /// </summary>
        private void onRouteTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is com.renvavo.infra.ui.LNComboBox)
            {
                com.renvavo.infra.ui.LNComboBox combo = (com.renvavo.infra.ui.LNComboBox)sender;
                string selectedString = (string)combo.SelectedItem;
                getRouteTypeComboIndexByString(selectedString, combo);
                if (isRtti)
                {
                    if (iRouteType == 2)
                    {
                        // Route type 2 is kept only when the functionality check returns exactly
                        // 1. Otherwise the refresh controls are disabled and the combo is set back
                        // to the snapshot caption defaultOptions[0]. That lookup also resets
                        // iRouteType to the snapshot's position, and then a teaser is shown.
                        if (dataManager.isFunctionalitySupported(2000100) != 1)
                        {
                            screen.SetEnabledControl(this.iRttiRefreshRateComboIdx, false, containerIndex);
                            screen.SetEnabledControl(this.iRttiRefreshRateLabelIdx, false, containerIndex);

                            int route_type_idx = getRouteTypeComboIndexByString(defaultOptions[0], combo);
                            combo.SelectedIndex = route_type_idx;
                            addTeaserMessage();
                        }
                        else
                        {
                            screen.SetEnabledControl(this.iRttiRefreshRateComboIdx, true, containerIndex);
                            screen.SetEnabledControl(this.iRttiRefreshRateLabelIdx, true, containerIndex);
                        }
                    }
                    else
                    {
                        // In this branch iRouteType is never 2, so state is false and the
                        // refresh-rate controls are disabled.
                        bool state = (iRouteType == 2);
                        screen.SetEnabledControl(this.iRttiRefreshRateComboIdx, state, containerIndex);
                        screen.SetEnabledControl(this.iRttiRefreshRateLabelIdx, state, containerIndex);
                    }
                }
                setApplyButtonEnableStatus();
            }
        }

        /// <summary>
        /// Maps the localized caption back to the codes used in UpdateNotify. A caption that
        /// matches none of them leaves iVehicleType unchanged.
        /// </summary>
        private void onVehicleTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is com.renvavo.infra.ui.LNComboBox)
            {
                com.renvavo.infra.ui.LNComboBox combo = (com.renvavo.infra.ui.LNComboBox)sender;
                if (combo.SelectedItem.Equals(AmazeDictionary.get("PrivatVehicl")))
                    iVehicleType = 0;
                else if (combo.SelectedItem.Equals(AmazeDictionary.get("Pedestrian")))
                    iVehicleType = 1;
                else if (combo.SelectedItem.Equals(AmazeDictionary.get("Bus")))
                    iVehicleType = 2;
                else if (combo.SelectedItem.Equals(AmazeDictionary.get("Taxi")))
                    iVehicleType = 3;
                else if (combo.SelectedItem.Equals(AmazeDictionary.get("CarPool")))
                    iVehicleType = 4;
                else if (combo.SelectedItem.Equals(AmazeDictionary.get("LightTruck")))
                    iVehicleType = 5;
                setApplyButtonEnableStatus();
            }
        }

        private void onTollRoadCheckStateChanged(bool isChecked)
        {
            // Checked means tolls are allowed, which is stored as TollFree = 0.
            iTollFree = (isChecked) ? 0 : 1;
            setApplyButtonEnableStatus();
        }

        private void onFerryCheckStateChanged(bool isChecked)
        {
            iUseFerries = (isChecked) ? 1 : 0;
            setApplyButtonEnableStatus();
        }
        private void onRouteSettingsCheckStateChanged(bool isChecked)
        {
            iDisplayRouteSettings = (isChecked) ? 1 : 0;
            setApplyButtonEnableStatus();
        }

        private void onRestrictedAreaCheckStateChanged(bool isChecked)
        {
            iUseRestrictedArea = (isChecked) ? 1 : 0;
            setApplyButtonEnableStatus();
        }

        private void onAutomaticNightModeCheckStateChanged(bool isChecked)
        {
            iAutomaticNightMode = (isChecked) ? 1 : 0;
            setApplyButtonEnableStatus();
        }

        /// <summary>
        /// Runs the base item action, saves and navigates through confirmChanged, and then takes a
        /// new snapshot. After that, later comparisons measure changes against the values just
        /// saved.
        /// </summary>
        private void onApplyContinueButton_Click(object sender, System.EventArgs e)
        {
            base.itemAction(sender, e);
            confirmChanged();

            //store default setting here (for later use)
            setDefaultOptions();
        }

        /// <summary>
        /// Disables the button and moves focus to the route-type combo before saving.
        /// SCREEN_ROUTE_SETTINGS_BEFORE_NAV requests a route with true and opens the help-route
        /// screen. SCREEN_ROUTE_SETTINGS_BEFORE_CALC requests one with false and opens the results
        /// screen. Any other ID stays on this screen.
        /// </summary>
        private void confirmChanged()
        {
            buttonConfirmEnabled = false;
            screen.SetEnabledControl(this.iApplyContButtonIdx, buttonConfirmEnabled, containerIndex);
            screen.getControl(this.iRouteTypeComboIdx, containerIndex).Focus();
            saveData();
            if (getScreenManagerId() == MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_NAV)
            {
                checkIfSourceIsGpsIsItStatusOk();
                dataManager.addNewRouteRequest(dataManager.sourceGeoItem, dataManager.destGeoItem, true);
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_HELP_ROUTE);
            } else if (getScreenManagerId() == MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_CALC)
            {
                checkIfSourceIsGpsIsItStatusOk();
                dataManager.addNewRouteRequest(dataManager.sourceGeoItem, dataManager.destGeoItem, false);
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_RESULTS_ROUTE);
            }
        }

        /// <summary>
        /// Writes the working fields back to the shared settings object, persists it, and shows a
        /// message.
        /// </summary>
        private void saveData()
        {
            UserSetttings us = dataManager.userSettings;
            us.RouteType = iRouteType;
            us.VehicleType = iVehicleType;
            us.TollFree = iTollFree;
            us.UseFerries = iUseFerries;
            us.DisplayRouteSettings = iDisplayRouteSettings;
            if (isRtti)
            {
                // Stores minutes rather than the position: for example, position 2 stores 60 and
                // position 3 stores 0.
                us.RefreshRttiIx = rttiRefreshRateTimeInMin[iRttiRefreshPeriod];
            }
            if (isRestricted)
            {
                // Written only when the restricted-area row exists; otherwise the saved value is
                // left untouched.
                us.RestrictedAreaUse = iUseRestrictedArea;
            }
            us.IsAutomaticNightMode = iAutomaticNightMode == 1;

            StorageManager.getInstance().saveUserSettings(us);

            screen.setMessage(AmazeDictionary.get("MsgLoadOk"), 1, 2, screenManagerId, false);
        }
        /// <summary>
        /// Recomputes buttonConfirmEnabled by comparing each displayed control string with the
        /// snapshot. It returns without a change while the main form reports a switch in progress,
        /// and before any snapshot has been taken.
        /// </summary>
        private void setApplyButtonEnableStatus()
        {
            if (mainForm.isInSwitching(2))
            {
                return;
            }
            if (defaultOptions == null)
            {
                return;
            }
            bool bOldValueOfButtonEnable = buttonConfirmEnabled;
            this.buttonConfirmEnabled = false;
            if (!this.buttonConfirmEnabled)
            {
                int tollFerryInc = 0;
                if (isFerry)
                    tollFerryInc = 1;
                int rttiInc = 0;
                if (isRtti)
                    rttiInc = 1;
                // These offsets follow setDefaultOptions' order: route type, [RTTI], vehicle,
                // toll, [ferry], display settings, [restricted], night mode. With all three
                // options the indexes are vehicle 2, toll 3, ferry 4, settings 5, restricted 6,
                // night 7. With none of them they are vehicle 1, toll 2, settings 3, night 4.
                int firstVehicle = 1 + rttiInc;
                int firstToll = firstVehicle + 1;
                int firstFerry = firstToll + tollFerryInc;
                int firstSettings = firstToll + 1 + tollFerryInc;
                int firstRestricted = firstToll + 2 + tollFerryInc;
                int lastIndex = defaultOptions.Length - 1;

                // Any row whose displayed string differs from its snapshot enables the button. For
                // example, switching the vehicle combo away from its shown value makes the second
                // comparison true.
                this.buttonConfirmEnabled = !(screen.getItemContent(iRouteTypeComboIdx, containerIndex).getString().Equals(defaultOptions[0]))
                        || !(screen.getItemContent(iVehicleTypeComboIdx,containerIndex).getString().Equals(defaultOptions[firstVehicle]))
                        || !(screen.getItemContent(iTollRoadCheckIdx,containerIndex).getString().Equals(defaultOptions[firstToll]))
                        || !(screen.getItemContent(iRouteSettingsCheckIdx, containerIndex).getString().Equals(defaultOptions[firstSettings]))
                        || !(screen.getItemContent(iAutomaticNightModeCheckIdx,containerIndex).getString().Equals(defaultOptions[lastIndex]));
                    

                if (isFerry)
                {
                    this.buttonConfirmEnabled = this.buttonConfirmEnabled
                            || !(screen.getItemContent(iFerryCheckIdx,containerIndex).getString().Equals(defaultOptions[firstFerry]));
                }
                if (isRtti)
                {
                    // The RTTI snapshot always sits right after the route type, at index 1.
                    int rttiDefIdx = 1;
                    this.buttonConfirmEnabled = this.buttonConfirmEnabled
                            || !(screen.getItemContent(iRttiRefreshRateComboIdx, containerIndex).getString().Equals(defaultOptions[rttiDefIdx]));
                }
                if (isRestricted)
                {
                    this.buttonConfirmEnabled = this.buttonConfirmEnabled
                            || !(screen.getItemContent(iRestrictedAreaCheckIdx, containerIndex).getString().Equals(defaultOptions[firstRestricted]));
                }
            }

            // The button is touched only on the plain settings screen, and only when the computed
            // state changed. On the pre-route screens it stays enabled as UpdateNotify set it.
            if ((screenManagerId == MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS) && (bOldValueOfButtonEnable != buttonConfirmEnabled))
            {
                screen.SetEnabledControl(this.iApplyContButtonIdx, buttonConfirmEnabled, containerIndex);
            }
        }

        /// <summary>
        /// Snapshots the strings shown by each existing row. The array size is 5 plus one for each
        /// optional row; with RTTI and ferries but no restricted areas that gives 7 slots. The
        /// night-mode slot is always last, and setApplyButtonEnableStatus relies on this order.
        /// </summary>
        private void setDefaultOptions()
        {
            defaultOptions = new string[5 +
                    (isRestricted ? 1 : 0) +
                    (isFerry ? 1 : 0) +
                    (isRtti ? 1 : 0)];
            int idx = 0;
            defaultOptions[idx++] = screen.getItemContent(iRouteTypeComboIdx, containerIndex).getString();
            if (isRtti)
            {
                defaultOptions[idx++] = screen.getItemContent(iRttiRefreshRateComboIdx, containerIndex).getString();
            }
            defaultOptions[idx++] = screen.getItemContent(iVehicleTypeComboIdx,containerIndex).getString();
            defaultOptions[idx++] = screen.getItemContent(iTollRoadCheckIdx,containerIndex).getString();
            if (isFerry)
            {
                defaultOptions[idx++] = screen.getItemContent(iFerryCheckIdx,containerIndex).getString();
            }
            defaultOptions[idx++] = screen.getItemContent(iRouteSettingsCheckIdx,containerIndex).getString();
            if (isRestricted)
            {
                defaultOptions[idx++] = screen.getItemContent(iRestrictedAreaCheckIdx,containerIndex).getString();
            }
            defaultOptions[idx] = screen.getItemContent(iAutomaticNightModeCheckIdx,containerIndex).getString();
        }

        override public void menuItemMainMenuScr_Click(object sender, System.EventArgs e)
        {
            // With unsaved changes, the user is asked whether to save. The answers return as 113
            // for Yes and 111 for No through handleResponseFromMessage, and nothing else happens
            // here.
            if (buttonConfirmEnabled)
            {
                screen.setMessage(AmazeDictionary.get("MsgSaveChanges"),
                        1,
                        new AmazeDataObject(AmazeDictionary.get("BYes"), 113),
                        new AmazeDataObject(AmazeDictionary.get("BNo"), 111),
                        screenManagerId);
                return;
            }
            base.menuItemMainMenuScr_Click(sender, e);
        }

        override public void menuItemBack_Click(object sender, System.EventArgs e)
        {
            // Same prompt as the main-menu path, but with codes 114 and 112 so the response
            // handler knows to go back afterwards. Without changes it returns to the previous
            // screen at once.
            if (buttonConfirmEnabled)
            {
                screen.setMessage(AmazeDictionary.get("MsgSaveChanges"),
                        1,
                        new AmazeDataObject(AmazeDictionary.get("BYes"), 114),
                        new AmazeDataObject(AmazeDictionary.get("BNo"), 112),
                        screenManagerId);
                return;
            }

            screen.BackToPrevScreen();
        }

        /// <summary>
        /// Index-based activation: when the index is the Apply/Continue button, it runs the same
        /// path as a click, with null arguments.
        /// </summary>
        override public int itemAction(int indexControl)
        {
            base.itemAction(indexControl);
            if (indexControl == iApplyContButtonIdx)
            {
                onApplyContinueButton_Click(null, null);
            }
            return indexControl;
        }

        /// <summary>
        /// When called off the UI thread, it re-invokes itself on the screen's thread and returns,
        /// so the switch always runs on the UI thread. Codes 113 and 114 save first and then open
        /// the main menu or go back. Codes 111 and 112 do the same without saving. Every code is
        /// then passed to the base handler as well.
        /// </summary>
        override public void handleResponseFromMessage(int typeToHandle)
        {
            if (this.screen.InvokeRequired)
            {
                com.renvavo.amaze.screens.LNScreen.SetHandleResponseFromMessageCallback method = new com.renvavo.amaze.screens.LNScreen.SetHandleResponseFromMessageCallback(this.handleResponseFromMessage);
                this.screen.Invoke(method, new object[] { typeToHandle });
                return;
            }
            switch (typeToHandle)
            {
                case 113:
                    onApplyContinueButton_Click(null, null);
                    base.menuItemMainMenuScr_Click(null, null);
                    break;
                case 114:
                    onApplyContinueButton_Click(null, null);
                    base.menuItemBack_Click(null, null);
                    break;
                case 111:
                    base.menuItemMainMenuScr_Click(null, null);
                    break;
                case 112:
                    base.menuItemBack_Click(null, null);
                    break;
            }
            base.handleResponseFromMessage(typeToHandle);
        }
        /// <summary>
        /// Always reports the first available control index as the last focused one.
        /// </summary>
        public override int getLastFocusedIndex()
        {
            return Consts.FIRST_AVAILABLE_CONTROL_INDEX;
        }

        /// <summary>
        /// Always false for this screen. The teaser raised from the route-type handler is shown
        /// after the combo has already been reset to its snapshot value.
        /// </summary>
        override public bool isScreenMoveBackOnTeaser()
        {
            return false;
        }
    }
}
