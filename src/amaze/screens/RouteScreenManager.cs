/*
 * Builds and drives the route screen, which has a start combo, a destination combo, navigation,
 * route calculation and demo navigation buttons, and a soft-key menu. build lays the controls out
 * once by moving one Point down the screen, and it keeps each control's index so that the handlers
 * and itemAction can tell the controls apart. UpdateNotify first takes any list result that was
 * pushed for this screen on mainForm.ReturnedResultStack, then refills both combos from
 * dataManager, and it can fill the start point from GPS. Each button records whether the action is
 * a calculation or a navigation, checks the fields through ScreenManagerHelper, and then either
 * opens a route settings screen or sends a route request to dataManager. actionOnRedGPS uses the
 * recorded action to resend the same kind of request.
 */
namespace com.renvavo.amaze.screens
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using com.renvavo.amaze.dataitems;
    using com.renvavo.amaze.engine;
    using com.renvavo.amaze.uiitems;
    using com.renvavo.infra.location.api;
    using com.renvavo.infra.ui;

    public class RouteScreenManager : LNScreenManager
    {
        /// <summary>
        /// True after the route calculation path starts and false after the navigation path starts;
        /// actionOnRedGPS reads it to choose which request to resend.
        /// </summary>
        private bool isCalculateRoute = false;

        /// <summary>
        /// Copied from the last list result popped in UpdateNotify; menuItemBackClose_Click reads
        /// it to decide whether fieldIndication is pushed back before leaving.
        /// </summary>
        private MainFSM.SCREENS previousScreen;

        /// <summary>
        /// Start or destination marker from that same popped result, and it is pushed back together
        /// with this screen's id.
        /// </summary>
        private int fieldIndication;

        // menu
        private MenuItem menuItemRoute;
        private MenuItem menuItemRouteSettings;
        private MenuItem menuItemClean;
        private MenuItem menuItemMainMenu;
        private MenuItem menuItemBackClose;

        /// <summary>
        /// Container indexes of the start and destination combos, set in build and -1 before it
        /// runs; handlers compare controls and indexes against them.
        /// </summary>
        private int fieldIndexSP = -1;
        private int fieldIndexDP = -1;

        /// <summary>
        /// Button indexes set in build; itemAction compares incoming indexes with them to choose an
        /// action.
        /// </summary>
        private int fieldIndexCalcButton = -1;
        private int fieldIndexNavButton = -1;
        private int fieldIndexNavDemoButtton = -1;

        public RouteScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base(f, currentScreenManagerId)
        {
        }

        public override LNScreen build()
        {
            // Layout is suspended while the controls are added and resumed with
            // ResumeLayout(false) just before the screen is returned.
            screen.SuspendLayout();

            addContainer();
            string dependencyString;

            // Running position of the next control; after each control is added, Y grows by that
            // control's height plus some spacing.
            Point point = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);

            screen.Name = AmazeDictionary.get("TCalcVoiceNav");
            screen.Title = screen.Name;
            if (screen.Title.IndexOf("/") != -1) // 2 rows tabs -> increase starting point
            {
                point.Y += LNScreen.StandardControlHeight;
            }

            //From:
            dependencyString = AmazeDictionary.get("Src");
            // This label is later cast to LnSelectedLabel, so addLabel must create that type here;
            // only the start label is linked to its combo and made a tab stop.
            int indexControl = screen.addLabel(dependencyString, point, LNScreen.ControlSizeType.Maximize_X, this.containerIndex);
            Control sourceLabelControl = screen.getControl(indexControl, this.containerIndex);
            point.Y += sourceLabelControl.Height;
            //From combo
            this.fieldIndexSP = screen.addComboBox("", point, LNScreen.ControlSizeType.Maximize_X, false, this.containerIndex)[0];
            // The start and destination combos share one SelectedIndexChanged handler, which tells
            // them apart by their stored indexes.
            Control cb = screen.getControl(this.fieldIndexSP, this.containerIndex);
            ((com.renvavo.infra.ui.LNComboBox)cb).SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
            ((com.renvavo.amaze.uiitems.LnSelectedLabel)sourceLabelControl).mainControl = cb;
            sourceLabelControl.TabStop = true;

            // To:
            dependencyString = AmazeDictionary.get("Dst");
            // The destination block starts one standard spacing below the start combo, using the
            // same label-then-combo steps.
            point.Y += cb.Height + LNScreen.StandardControlVerticalSpacing;
            indexControl = screen.addLabel(dependencyString, point, LNScreen.ControlSizeType.Maximize_X, this.containerIndex);
            Control destLabelControl = screen.getControl(indexControl, this.containerIndex);
            point.Y += destLabelControl.Height;
            this.fieldIndexDP = screen.addComboBox("", point, LNScreen.ControlSizeType.Maximize_X, false, this.containerIndex)[0];
            cb = screen.getControl(this.fieldIndexDP, this.containerIndex);
            ((com.renvavo.infra.ui.LNComboBox)cb).SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);

            // Navigation button
            point.X = LNScreen.StandardControlXStart;
            // The button group is separated from the combos by a fixed 10 pixels instead of the
            // standard spacing.
            point.Y += cb.Height + 10;

            dependencyString = AmazeDictionary.get("Nav");
            this.fieldIndexNavButton = screen.addButton(dependencyString, point, this.containerIndex);
            cb = screen.getControl(this.fieldIndexNavButton, this.containerIndex);
            cb.Click += new EventHandler(NavButton_Click);

            // Calculate Route navigation button
            point.Y += cb.Height + LNScreen.StandardControlVerticalSpacing;

            dependencyString = AmazeDictionary.get("CalculateRoute");
            this.fieldIndexCalcButton = screen.addButton(dependencyString, point, this.containerIndex);
            cb = screen.getControl(this.fieldIndexCalcButton, this.containerIndex);
            cb.Click += new EventHandler(CalcButton_Click);

            // Navigation DEMO button
            point.Y += cb.Height + LNScreen.StandardControlVerticalSpacing;
            dependencyString = AmazeDictionary.get("NavDemo");
            this.fieldIndexNavDemoButtton = screen.addButton(dependencyString, point, this.containerIndex);
            cb = screen.getControl(this.fieldIndexNavDemoButtton, this.containerIndex);
            cb.Click += new EventHandler(DemoNavButton_Click);

            // The soft-key menu is built before base.build runs and before layout resumes.
            BuildBasicMenu();
            base.build();
            screen.ResumeLayout(false);

            return screen;
        }

        public override void BuildBasicMenu()
        {
            // The null check means the menu, its items and their click handlers are created only
            // once, however many times this method runs.
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();
                menuItemRoute = new MenuItem();
                menuItemRouteSettings = new MenuItem();
                menuItemClean = new MenuItem();
                menuItemMainMenu = new MenuItem();

                // The Route soft key opens a submenu with settings, clear and main menu items;
                // Back is the separate second soft key.
                menuItemRoute.MenuItems.Add(this.menuItemRouteSettings);
                menuItemRoute.MenuItems.Add(this.menuItemClean);
                menuItemRoute.MenuItems.Add(this.menuItemMainMenu);

                menuItemBackClose = new MenuItem();
                menuItemBackClose.Text = AmazeDictionary.get("BBack");
                menuItemBackClose.Click += new EventHandler(menuItemBackClose_Click);

                menuItemRoute.Text = AmazeDictionary.get("BMenu");
                menuItemRouteSettings.Text    = AmazeDictionary.get("MRoutConfig");
                menuItemRouteSettings.Click += new EventHandler(menuItemRouteSettings_Click);
                menuItemClean.Text = AmazeDictionary.get("Clr");
                menuItemClean.Click += new EventHandler(menuItemClean_Click);
                menuItemMainMenu.Text = AmazeDictionary.get("MMain");
                menuItemMainMenu.Click += new EventHandler(menuItemMainMenu_Click);

                screen.SetSoftKeyMenu(mainMenu1, this.menuItemRoute, menuItemBackClose);
                screen.Menu = mainMenu1;
            }
        }

        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast assumes the sender is one of the two LNComboBox controls wired up in build.
            LNComboBox cb = (LNComboBox) sender;
            if (cb.SelectedItem == null)
                return;

            if (!cb.Focused) //handle only in focused (actual update). not from parent updates
                return;

            // The sender is matched by comparing it with the controls at the stored start and
            // destination indexes; a combo that matches neither is ignored.
            if (cb.Equals(screen.getControl(fieldIndexSP, this.containerIndex)))
            {
                GetSourcePoint();
                return;
            }
            if (cb.Equals(screen.getControl(fieldIndexDP, this.containerIndex)))
            {
                GetDestPoint();
                return;
            }
        }

        private void CalcButton_Click(object sender, System.EventArgs e)
        {
            // The base handling runs first, then the same calculation path that itemAction uses
            // for this button's index.
            base.itemAction(sender, e);
            calculateRoute();
        }

        private void calculateRoute()
        {
            // The flag is set before validation, so a later actionOnRedGPS resends a calculation
            // request and not a navigation request.
            isCalculateRoute = true;
            dataManager.stopTbt();
            dataManager.IsDemo = false;
            // Only NAV_CONDITIONS_OK leads to a request; any other result leaves the screen as it
            // is. The navigation path passes true and isDemo where this call passes false.
            if (ScreenManagerHelper.checkIfFieldsAreValidForNav(screen, fieldIndexSP, fieldIndexDP, false, false, false, this.containerIndex) == ScreenManagerHelper.NAV_CONDITIONS_OK)
            {
                sendRouteCalculateRequest();
            }
        }

        private void sendRouteCalculateRequest()
        {
            // A value of 1 defers the request to a settings screen; any other value sends it at
            // once.
            if (dataManager.userSettings.DisplayRouteSettings == 1)
            {
                //Ask settings first. request will be sent at the BACK screen after OKing choices
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_CALC);
            }
            else
            {
                // The GPS source check runs before the request is queued. The third argument,
                // false here, is true on the navigation path.
                checkIfSourceIsGpsIsItStatusOk();
                dataManager.addNewRouteRequest(dataManager.sourceGeoItem, dataManager.destGeoItem, false);
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_RESULTS_ROUTE);
            }
        }

        /// <summary>
        /// Nothing happens unless the start point can be set from the last GPS coordinate; if it
        /// can, the last started action is repeated.
        /// </summary>
        public override void actionOnRedGPS()
        {
            if (dataManager.setRouteSourceGeoItemByLastGpsCoord())
            {
                if (isCalculateRoute)
                {
                    sendRouteCalculateRequest();
                }
                else
                {
                    sendRouteNavigationRequest();
                }
            }
        }

        private void NavButton_Click(object sender, EventArgs e)
        {
            base.itemAction(sender, e);
            // false selects real navigation; DemoNavButton_Click passes true for demo navigation.
            startNavigationProcess(false);
        }

        private void DemoNavButton_Click(object sender, EventArgs e)
        {
            base.itemAction(sender, e);
            startNavigationProcess(true);
        }

        private void menuItemRouteSettings_Click(object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS);
        }

        private void menuItemClean_Click(object sender, EventArgs e)
        {
            // Both points, their flags and the route are cleared, as the map's Clear route does, and
            // the screen is refreshed through UpdateNotify, which can refill the start point from GPS.
            dataManager.resetRouteData(true);
            UpdateNotify(MainFSM.SCREENS.SCREEN_ROUTE);
        }

        private void menuItemMainMenu_Click(object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
        }

        private void sendRouteNavigationRequest()
        {
            if (dataManager.userSettings.DisplayRouteSettings == 1)
            {
                //Ask settings first. request will be sent at the BACK screen after OKing choices
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_NAV);
            }
            else
            {   // recalculate in case of gps position changes
                checkIfSourceIsGpsIsItStatusOk();
                dataManager.addNewRouteRequest(dataManager.sourceGeoItem, dataManager.destGeoItem, true);
                // Navigation requests go on to SCREEN_HELP_ROUTE, while calculation requests go to
                // SCREEN_RESULTS_ROUTE.
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_HELP_ROUTE);
            }
        }

        private void startNavigationProcess(bool isDemo)
        {
            // The navigation path clears isCalculateRoute and sets IsDemo before validation, the
            // reverse of calculateRoute.
            isCalculateRoute = false;
            dataManager.stopTbt();
            dataManager.IsDemo = isDemo;
            if (ScreenManagerHelper.checkIfFieldsAreValidForNav(screen, fieldIndexSP, fieldIndexDP, false, true, isDemo, this.containerIndex) == ScreenManagerHelper.NAV_CONDITIONS_OK)
            {
                sendRouteNavigationRequest();
            }
        }

        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            // The same local holds the chosen item for either the start point or the destination.
            GeoItem destGeoItem = null;
            /************************************************/
            /* if came back from selecting points from List:*/
            /* get the item and chaneg source/dest accordingly*/

            if ((mainForm.ReturnedResultStack.Count > 0) && (((LogicMenuObjectAndResultLogicObject)mainForm.ReturnedResultStack.Peek()).BackToScreen == MainFSM.SCREENS.SCREEN_ROUTE))
            {
                // A result is popped only when the top of the stack targets this screen; results
                // meant for other screens stay on the stack.
                LogicMenuObjectAndResultLogicObject thisLogicResult = (LogicMenuObjectAndResultLogicObject)mainForm.ReturnedResultStack.Pop();
                fieldIndication = thisLogicResult.FieldIndication;
                previousScreen = thisLogicResult.PreviousScreen;

                // A null selection leaves the point and its pin unchanged. Otherwise the old flag
                // is removed before the new one is added, so at most one start flag is kept.
                if (thisLogicResult.FieldIndication == ListActionScreenManager.SET_AS_START_POINT)
                {
                    destGeoItem = thisLogicResult.getSelectedGeoItem();
                    if (destGeoItem != null)
                    {
                        this.dataManager.sourceGeoItem = destGeoItem;
                        dataManager.removePin(PinnedItem.Type.START_ROUTE_FLAG);
                        this.dataManager.pinItemList.Add(new PinnedItem(Consts.START_FLAG, this.dataManager.sourceGeoItem.coord, PinnedItem.Type.START_ROUTE_FLAG, 0));
                    }
                }
                else if (thisLogicResult.FieldIndication == ListActionScreenManager.SET_AS_DESTINATION)
                {
                    // The destination branch mirrors the start branch, using END_ROUTE_FLAG and
                    // destGeoItem.
                    destGeoItem = thisLogicResult.getSelectedGeoItem();
                    if (destGeoItem != null)
                    {
                        this.dataManager.destGeoItem = destGeoItem;
                        dataManager.removePin(PinnedItem.Type.END_ROUTE_FLAG);
                        this.dataManager.pinItemList.Add(new PinnedItem(Consts.END_FLAG, this.dataManager.destGeoItem.coord, PinnedItem.Type.END_ROUTE_FLAG, 0));
                    }
                }
            }

            // When the start combo would show an empty string and a GPS URL is configured, the
            // start is shown as the GPS position.
            AmazeDataObject sP = buildGenericLocationComboBox(MainFSM.SCREENS.SCREEN_ROUTE, dataManager.sourceGeoItem, true);
            if (sP != null && string.IsNullOrEmpty(sP.getString()) && !string.IsNullOrEmpty(dataManager.userSettings.GpsUrl))
            {
                // A missing source item is created first, but it gets a coordinate and a start pin
                // only when GPS status is GPS_OK; otherwise the combo still shows the GPS label.
                if (dataManager.sourceGeoItem == null) dataManager.sourceGeoItem = new GeoItem();
                if (dataManager.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_OK)
                {
                    dataManager.sourceGeoItem.setCoordinate(dataManager.getGpsCoord());
                    dataManager.removePin(PinnedItem.Type.START_ROUTE_FLAG);
                    this.dataManager.pinItemList.Add(new PinnedItem(Consts.START_FLAG, this.dataManager.sourceGeoItem.coord, PinnedItem.Type.START_ROUTE_FLAG, 0));
                }
                sP.setString(AmazeDictionary.get("GPSPos"));
                sP.setObject(dataManager.sourceGeoItem);
                // Finds the first combo entry whose text equals the GPS label and gives it the
                // same GeoItem, so choosing that entry yields sourceGeoItem.
                for (int i = 0; i < sP.Length(); i++)
                {
                    if (sP.getString().Equals(sP.get(i).getString()))
                    {
                        sP.get(i).setObject(sP.getObject());
                        break;
                    }
                }
            }
            screen.SetComboItemContent(this.fieldIndexSP, sP, false, this.containerIndex);
            // The destination combo is refilled from destGeoItem without the GPS fallback.
            AmazeDataObject dP = buildGenericLocationComboBox(MainFSM.SCREENS.SCREEN_ROUTE, dataManager.destGeoItem, false);
            screen.SetComboItemContent(this.fieldIndexDP, dP, false, this.containerIndex);
        }

        // Pushes the screen for selecting from start point screen if start option is selected
        private void GetSourcePoint()
        {
            // locationFieldChooser picks the screen for choosing a start point; when it returns
            // this screen's own id, no switch happens.
            MainFSM.SCREENS screenChangeTo = ScreenManagerHelper.locationFieldChooser(fieldIndexSP, ListActionScreenManager.SET_AS_START_POINT, this);

            // Check that we are not already in the screen
            if (screenChangeTo != this.screenManagerId)
            {
                screen.switchToNextScreen(screenChangeTo);
            }
        }

        // Takes to screen for selecting destination based on user selection
        private void GetDestPoint()
        {
            // Same steps as GetSourcePoint, but for the destination field with the
            // SET_AS_DESTINATION marker.
            MainFSM.SCREENS screenChangeTo = ScreenManagerHelper.locationFieldChooser(fieldIndexDP, ListActionScreenManager.SET_AS_DESTINATION, this);

            // Check that we are not already in the screen
            if (screenChangeTo != this.screenManagerId)
            {
                screen.switchToNextScreen(screenChangeTo);
            }
        }

        /// <summary>
        /// Occurs when an item is selected.
        /// </summary>
        /// <param name="indexControl">The index of the control in the tag property of the control that was clicked</param>
        public override int itemAction(int indexControl)
        {
            // The base handling runs first; each button index then starts the same action as that
            // button's click handler.
            base.itemAction(indexControl);

            if (indexControl == this.fieldIndexCalcButton)
            {
                calculateRoute();
            }
            else if (indexControl == this.fieldIndexNavButton)
            {
                startNavigationProcess(false);
            }
            else if (indexControl == this.fieldIndexNavDemoButtton)
            {
                startNavigationProcess(true);
            }

            // The index is returned unchanged, whether or not it matched a button.
            return indexControl;
        }

        public override void menuItemBackClose_Click(object sender, EventArgs e)
        {

            // When the last popped result came from a results, favorites or weather screen,
            // fieldIndication is pushed again with this screen's id before going back; any other
            // screen pushes nothing.
            switch (previousScreen)
            {
                case MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS:
                case MainFSM.SCREENS.SCREEN_RESULTS_YP_AROUND_ADDRESS:
                case MainFSM.SCREENS.SCREEN_RESULTS_YP_WITHIN_CITY:
                case MainFSM.SCREENS.SCREEN_RESULTS_LAST:
                case MainFSM.SCREENS.SCREEN_RESULTS_POI_AROUND_ADDRESS:
                case MainFSM.SCREENS.SCREEN_RESULTS_POI_WITHIN_CITY:
                case MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS:
                case MainFSM.SCREENS.SCREEN_FAVORITES:
                case MainFSM.SCREENS.SCREEN_WEATHER_RESULT:
                case MainFSM.SCREENS.SCREEN_RESULTS_WHITE_PAGES:

                    ScreenManagerHelper.pushToStack(this.fieldIndication, this.screenManagerId);
                    break;
                case MainFSM.SCREENS.SCREEN_ARROWS:
                case MainFSM.SCREENS.SCREEN_RESULTS_ROUTE:
                default:
                    break;
            }

            screen.BackToPrevScreen();
        }

        /// <summary>
        /// Always returns false for this screen.
        /// </summary>
        public override bool isScreenMoveBackOnTeaser()
        {
            return false;
        }
    }
}
