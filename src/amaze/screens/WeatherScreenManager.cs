/*
 * Builds a screen where the user picks a location from a combo box and asks for a weather forecast
 * there. build lays out an optional brand image for the configured weather provider, a location
 * label, the combo box and a search button, then the soft-key menu. UpdateNotify fills the combo
 * each time the screen is shown. It uses a location popped from the shared result stack, else the
 * one saved by finalizeScreen, else a new GeoItem, and it attaches GPS data when the field is
 * empty. Search, whether by click or through itemAction, queues a weather search request and
 * switches to the weather result screen.
 */
using System;
using com.renvavo.amaze.engine;
using System.Windows.Forms;
using com.renvavo.infra.ui;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.dataitems;
using com.renvavo.infra.location.api;
using System.Drawing;
using com.renvavo.amaze.storage;

namespace com.renvavo.amaze.screens
{
    /// <summary>
    /// previousScreen is set only when UpdateNotify pops a result addressed to SCREEN_WEATHER.
    /// Otherwise it keeps its last value, the enum default at first, and menuItemBackClose_Click
    /// uses it to decide whether to call pushToStack.
    /// </summary>
    public class WeatherScreenManager : LNScreenManager
    {
        /// <summary>
        ///  the id of the previous screen
        /// </summary>
        private MainFSM.SCREENS previousScreen;

        // Menu references
        private MenuItem menuItemMainMenu;
        private MenuItem menuItemBackClose;

        /// <summary>
        /// Container indexes of the combo box and the search button, assigned in build. They stay
        /// -1 until then, so the handlers, UpdateNotify, itemAction and finalizeScreen all rely on
        /// build having run first.
        /// </summary>
        private int fieldIndexWeatherSrc = -1;
        private int fieldIndexGetForecastButton = -1;

        public WeatherScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId)
            : base(f, currentScreenManagerId)
        {
        }

        public override LNScreen build()
        {
            System.Windows.Forms.Control ctrl;
            int width;
            Point point = new Point(0, screen.StartPointYTitleByClient + 3);
            // to prevent screen updating until filling is complete
            screen.SuspendLayout();
            // The localized text serves as both the control name and the visible title.
            screen.Name = AmazeDictionary.get("TRouteWthFromMap");
            screen.Title = screen.Name;
            addContainer();
            // Every control added below goes into this container through containerIndex, and its
            // client width is used for centering.
            container = (LnContainer)screen.getControl(containerIndex);
            string val;
            width = container.ClientSize.Width;
            // points for control positioning
            Point point1 = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);

            // A brand image is looked up only when settings hold provider data for
            // WeatherProviderId. Without it, layout starts at the default vertical spacing instead
            // of below the image.
            YPProviderData providerData = dataManager.userSettings.getYpProviderByProviderId(dataManager.userSettings.WeatherProviderId);
            Image brand = null;
            if (providerData != null)
            {
                brand = StorageManager.getInstance().getBrandImage(providerData.getName());
            }

            if (brand != null)
            {
                // Centers the image horizontally and pins it 5 pixels from the top. With a width
                // of 240 and an image 100 wide, X = 70, and Y then moves to 5 + image height.
                point1.X = (width - brand.Width) / 2;
                point1.Y = 5;
                screen.addImage(brand, point1, containerIndex, LNImagePanel.TransparencyStatus.No);
                point1.Y += brand.Height;
            }

            // Restores the row start after the centering, then adds a 5-pixel gap.
            point1.X = LNScreen.StandardXRowStart;
            point1.Y += 5;

            // label "Location :"
            val = AmazeDictionary.get("TLocation");
            // The label's index is used only to read its height, so the combo box is placed right
            // below it.
            int underCurIndexWeatherSrc = screen.addLabel(val, point1, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            ctrl = screen.getControl(underCurIndexWeatherSrc, containerIndex);
            point1.Y += ctrl.Height;
            // combo box for currentlocation (source location)
            fieldIndexWeatherSrc = screen.addComboBox("", point1, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
            // addComboBox returns an array whose first element is the combo's index. Selection
            // changes are routed to ComboBox_SelectedIndexChanged.
            ctrl = screen.getControl(fieldIndexWeatherSrc, containerIndex);
            ((LNComboBox)ctrl).SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);

            // advance the y position
            point1.X = LNScreen.StandardControlXStart;
            // Moves below the combo by its height plus the standard spacing.
            // getYLocationForButtonBottom then decides the button's final Y.
            point1.Y += ctrl.Height + LNScreen.StandardControlVerticalSpacing;

            point1.Y = screen.getYLocationForButtonBottom(point1.Y, containerIndex);
            // button for getting the forecast
            val = AmazeDictionary.get("BSearch");
            fieldIndexGetForecastButton = screen.addButton(val, point1, containerIndex);
            ctrl = screen.getControl(this.fieldIndexGetForecastButton, containerIndex);
            // A click runs menuItemGetForecast_Click, which reaches the same getForecast as
            // itemAction.
            ctrl.Click += new EventHandler(menuItemGetForecast_Click);

            // The menu is built before base.build. ResumeLayout(false) lifts the suspension
            // without forcing an immediate layout pass.
            BuildBasicMenu();
            base.build();
            screen.ResumeLayout(false);
            return screen;
        }

        public override void BuildBasicMenu()
        {
            // The null check makes repeated calls reuse the existing menu, so items and Click
            // handlers are not added twice.
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();
                //
                menuItemMainMenu = new MenuItem();
                //
                menuItemBackClose = new MenuItem();

                //  Menu initial
                menuItemMainMenu.Text = AmazeDictionary.get("MMain");
                menuItemMainMenu.Click += new EventHandler(this.menuItemMainMenu_Click);

                menuItemBackClose.Text = AmazeDictionary.get("BBack");
                menuItemBackClose.Click += new EventHandler(this.menuItemBackClose_Click);

                // Frame menu key mappings
                screen.SetSoftKeyMenu(mainMenu1, menuItemMainMenu, menuItemBackClose);
                screen.Menu = mainMenu1;
            }
        }

        // Events
        /// <summary>
        /// methods as per per event type and receiving source control
        /// </summary>
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            LNComboBox cb = (LNComboBox)sender;
            // Returns on a null selection and on any change made while the combo lacks focus. Only
            // a change made by the focused user opens the source point chooser.
            if (cb.SelectedItem == null) return;
            if (cb.Focused == false) return;
            if (cb.Equals(screen.getControl(fieldIndexWeatherSrc, containerIndex)))
            {   // on changing combo box values by the focused user call to get screen for entering source point
                GetSourcePoint();
            }
        }

        /// <summary>
        /// methods as per per event type and receiving source control
        /// </summary>
        private void menuItemGetForecast_Click(object sender, EventArgs e)
        {
            // base.itemAction runs before the forecast is requested.
            base.itemAction(sender, e);

            getForecast();
        }

        /// <summary>
        /// method called on click of "Search" button; 
        /// it checks a source point exists
        /// 
        /// </summary>
        private void getForecast()
        {
            // Checks the source combo box holds a source point
            AmazeDataObject adbo = screen.getItemContent(fieldIndexWeatherSrc, containerIndex);
            // Without content in the location combo nothing happens and the screen stays put.
            if (adbo != null)
                calculateWeather(adbo);
        }

        private void menuItemMainMenu_Click(object sender, EventArgs e)
        {
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
        }

        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            GeoItem gi = null;
            // return from location selection screen
            if (mainForm.ReturnedResultStack.Count > 0 && ((LogicMenuObjectAndResultLogicObject)mainForm.ReturnedResultStack.Peek()).BackToScreen == MainFSM.SCREENS.SCREEN_WEATHER)
            {   // from list
                // Pops only when the top entry is addressed to SCREEN_WEATHER. Entries meant for
                // other screens are left on the stack.
                LogicMenuObjectAndResultLogicObject o = (LogicMenuObjectAndResultLogicObject)mainForm.ReturnedResultStack.Pop();
                previousScreen = o.PreviousScreen;
                gi = o.getSelectedGeoItem();
            }

            // Fallback order: the popped selection, then the GeoItem saved by finalizeScreen under
            // this screen's id, then an empty GeoItem.
            if (gi == null)
            {   // nothing selected, iterate from last source or our position (GPS or default)
                object o = dataManager.getScreenMangerData(getScreenManagerId());
                if (o != null)
                    // from last source
                    gi = (GeoItem)o;
                else
                    // default
                    gi = new GeoItem();
            }

            AmazeDataObject itemStart1 = buildGenericLocationComboBox(
                MainFSM.SCREENS.SCREEN_WEATHER, gi, true);

            // Get GPS coordinates
            if (itemStart1 != null && string.IsNullOrEmpty(itemStart1.getString()) &&
                !string.IsNullOrEmpty(dataManager.userSettings.GpsUrl))
            {  // Use GPS option
                // This branch runs only when the built item's string is empty and a GPS URL is
                // configured. The coordinate is updated only on GPS_OK. Otherwise gi keeps its old
                // coordinate but is still tagged and labeled as the GPS position.
                if (dataManager.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_OK)
                {
                    gi.setCoordinate(dataManager.getGpsCoord());
                }
                // to identify for the following process
                gi.setSystemObjectDescription("GPSPos");
                itemStart1.setObject(gi);
                itemStart1.setString(AmazeDictionary.get("GPSPos"));
                // search in comboOb
                for (int k = 0; k < itemStart1.Length(); k++)
                {
                    // Finds the list entry whose text equals the localized GPS label and attaches
                    // gi to it, so a later search finds the GeoItem on that entry. Only the first
                    // match is changed.
                    if (itemStart1.getString().Equals(itemStart1.get(k).getString()))
                    {
                        // Hook GPS geoitem to get coordinates after click on search (usually is a current pos)
                        itemStart1.get(k).setObject(itemStart1.getObject());
                        break;
                    }
                }
            }

            // put in combobox
            screen.SetComboItemContent(fieldIndexWeatherSrc, itemStart1, false, containerIndex);

            // Put teaser message
            if (dataManager.isFunctionalitySupported(2000010) != 1)
            {
                // The teaser is added whenever isFunctionalitySupported returns anything other
                // than 1.
                addTeaserMessage();
            }
        }

        /// <summary>
        /// screen for entering source point. switch to next screen showing case as per the
        /// validation flags
        /// </summary>
        private void GetSourcePoint()
        {
            // The helper returns the screen for entering the location. No switch happens when it
            // returns this screen's own id.
            MainFSM.SCREENS next = ScreenManagerHelper.locationFieldChooser(fieldIndexWeatherSrc, ListActionScreenManager.SET_AS_START_POINT, this);
            if (next != screenManagerId)
                screen.switchToNextScreen(next);
        }

        /// <summary>
        /// Add new request for weather calculations
        /// </summary>
        private void calculateWeather(AmazeDataObject dbobj)
        {
            // When dbobj or its object is null, no request is queued, but the switch to the result
            // screen at the end still happens.
            if ((dbobj != null) && (dbobj.getObject() != null))
            {
                // If checkFieldSource rejects the text, the method returns before any request is
                // made or any screen is switched.
                if (!ScreenManagerHelper.checkFieldSource(dataManager, screen, dbobj.getString(), true, false))
                    return;
                PoiItem pi;
                // calculate coordinates when no GPS found
                if (dbobj.getString().Equals(AmazeDictionary.get("GPSPos")))
                {
                    pi = new PoiItem();
                    pi.setCoordinate(dataManager.getLastCoordForCalc());
                    pi.setSystemObjectDescription("GPSPos");
                }
                else
                    pi = new PoiItem((GeoItem)dbobj.getObject());

                pi.setRadius("1000");
                pi.setAsWeatherItem();
                // Queues the request with the fixed value 6 and the configured weather provider
                // id, and sets the radius as the string "1000".
                dataManager.addNewSearchRequest(pi, 6,
                    dataManager.userSettings.WeatherProviderId);

            }
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_WEATHER_RESULT);
        }


        public override int itemAction(int indexControl)
        {
            base.itemAction(indexControl);
            // Gives indexed actions the same forecast path as a button click. The index is
            // returned unchanged.
            if (indexControl == fieldIndexGetForecastButton)
            {
                getForecast();
            }

            return indexControl;
        }


        public override bool finalizeScreen(DataManager dm)
        {
            try
            {
                // Saves the selected GeoItem so the next UpdateNotify can fall back to it. If the
                // object is not a GeoItem, the cast fails, nothing is saved and
                // base.finalizeScreen still runs.
                GeoItem p = (GeoItem)screen.getItemContent(fieldIndexWeatherSrc, containerIndex).getObject();
                dataManager.saveScreenData(getScreenManagerId(), p);
            }
            catch (InvalidCastException)
            {
            }
            return base.finalizeScreen(dataManager);
        }

        public override void menuItemBackClose_Click(object sender, EventArgs e)
        {
            // For the listed result and favorites screens, pushToStack gets SET_AS_START_POINT and
            // this screen's id before going back. Every other previous screen, including the empty
            // cases, just goes back.
            switch (previousScreen)
            {
                case MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS:
                case MainFSM.SCREENS.SCREEN_RESULTS_YP_AROUND_ADDRESS:
                case MainFSM.SCREENS.SCREEN_RESULTS_YP_WITHIN_CITY:
                case MainFSM.SCREENS.SCREEN_RESULTS_LAST:
                case MainFSM.SCREENS.SCREEN_RESULTS_POI_AROUND_ADDRESS:
                case MainFSM.SCREENS.SCREEN_RESULTS_POI_WITHIN_CITY:
                case MainFSM.SCREENS.SCREEN_FAVORITES:
                case MainFSM.SCREENS.SCREEN_WEATHER_RESULT:
                case MainFSM.SCREENS.SCREEN_RESULTS_WHITE_PAGES:
                    // return to start screen
                    ScreenManagerHelper.pushToStack(ListActionScreenManager.SET_AS_START_POINT, MainFSM.SCREENS.SCREEN_WEATHER);
                    break;
                case MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS:
                    break;
                case MainFSM.SCREENS.SCREEN_ARROWS:
                    break;
                case MainFSM.SCREENS.SCREEN_GO_FROM:
                    break;
                case MainFSM.SCREENS.SCREEN_RESULTS_ROUTE:
                    break;
            }
            screen.BackToPrevScreen();
        }

        /// <summary>
        /// Queues the same request as the GPS branch of calculateWeather, built from the last
        /// coordinate for calculation. It does not read the combo or call checkFieldSource.
        /// </summary>
        public override void actionOnRedGPS()
        {
            PoiItem pi;
            pi = new PoiItem();
            pi.setCoordinate(dataManager.getLastCoordForCalc());
            pi.setSystemObjectDescription("GPSPos");
            pi.setRadius("1000");

            pi.setAsWeatherItem();
            dataManager.addNewSearchRequest(pi, 6,
                dataManager.userSettings.WeatherProviderId);

            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_WEATHER_RESULT);
        }
    }
}
