/*
 * Runs the map screen. It builds the map control, scale bar, weather item, coordinate box and Tbt
 * ruler onto one screen, and it builds a soft-key menu whose top level is refilled on each popup.
 * Communication responses, shortcut-menu icons and menu clicks move the map, rebuild the pins in
 * dataManager.pinItemList and switch screens. A periodic animate tick does the slower work:
 * automatic night mode, adding or removing the ruler, weather visibility and icon rotation, and a
 * call to UpdateNotify whenever something changed or CommNotify left the unhandledData flag set.
 * Calls that may arrive off the UI thread re-enter themselves through screen.Invoke before they
 * touch controls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.audio;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using com.renvavo.util;
using com.renvavo.infra.ui;
using com.renvavo.infra.location.api;

namespace com.renvavo.amaze.screens
{
	/// <summary>
	/// Keeps its controls and menu items in fields across builds. The build and add methods create
	/// each control only when its field is null and otherwise resize or move it, so rebuild()
	/// repositions the existing objects and does not replace them.
	/// </summary>
	public class MapScreenManager:ListActionScreenManager
	{
		#region Constants
		/// <summary>
		/// Widest-case coordinate text, measured only in calculateMapCenterLatLonSize. Sizing the
		/// labels from this fixed template keeps the coordinate box the same width whatever
		/// coordinate is shown.
		/// </summary>
		private string MAX_LAT_LON = "+199" + Convert.ToChar(0x00B0) + "99\'99\"";
		/// <summary>
		/// Base for the first PinnedItem argument of each search-result pin in addPins: result 0
		/// gets 48, result 3 gets 51.
		/// </summary>
		public const int KEY_NUM1 = 48;
		/// <summary>
		/// Response type passed to handleResponseFromMessage. The override here has no case for it,
		/// so it goes to the base handler.
		/// </summary>
		public const int MESSAGE_RESP_HANDLE_TYPE_GPS_PROB = 1;
		/// <summary>
		/// Response type that handleResponseFromMessage handles by resetting the GPS colour timing
		/// and replaying the reception error before calling the base handler.
		/// </summary>
		public const int MESSAGE_RESP_HANDLE_TYPE_GPS_RED = 2;
		#endregion

		/// <summary>
		/// Map center last written into the coordinate labels, copied in
		/// convertMapCenterUTM_To_LatLon. UpdateNotify compares the current center with it so the
		/// labels are reconverted only after the map has moved.
		/// </summary>
		private Coord previousMapCenter;
		/// <summary>
		/// Set by weatherDataArrived and cleared by the next animate tick, which then recreates or
		/// relocates the weather item and sets its visibility once for the new data.
		/// </summary>
		bool isCheckToAddWeatherItemOnDataArrived;
		/// <summary>
		/// Static so that code outside this instance can request a colour refresh. The next
		/// UpdateNotify reapplies day or night colours and clears it.
		/// </summary>
		public static bool shouldNightModeBeUpdated;

		#region getter and setter
		/// <summary>
		/// Exposes the legend so that other code can read or replace it. menuItemRttiLegend_Click
		/// creates it lazily when this is still null.
		/// </summary>
		public RttiLegend RttiItem
		{
			get { return rttiItem; }
			set { rttiItem = value; }
		}
		#endregion
		#region member variables
		/// <summary>
		/// Static tick counter shared by all instances. Each animate call increments it, and the
		/// automatic night-mode check runs only when it reaches a multiple of 100.
		/// </summary>
		static int counter;
		private int numLastResults;
		/// <summary>
		/// Index of the focused route direction in FormattedDirections. It starts at -1, and
		/// getFormattedDirectionCoord maps -1 to the route source and Length to the destination, so
		/// moving past either end of the list lands on those points.
		/// </summary>
		private int formattedDirectionsIndex = -1;
		/// <summary>
		/// Records whether the last pin-page request came from NEXT_PINS (true) or PREV_PINS
		/// (false). When the new page arrives, CommNotify uses it to select the page's last result
		/// or its first.
		/// </summary>
		private bool isLastPinsActionLeft;
		/// <summary>
		/// Route search data captured in build and ActivateScreen. FormattedDirections and the
		/// next/previous checks read this copy, while CommNotify reads the status from
		/// dataManager.lastRouteSearchData.
		/// </summary>
		private RouteProviderData lastRouteSearchData;
		/// <summary>
		/// Street name drawn in the top banner by paintItemContent. UpdateNotify replaces it while
		/// Tbt is running and the name from dataManager changes.
		/// </summary>
		public string nextStreet = null;
		/// <summary>
		/// Set when map or weather data arrives. The next animate tick counts it as a change, calls
		/// UpdateNotify and clears it, so CommNotify itself does no repaint for COMM_MAP.
		/// </summary>
		public bool unhandledData;
		/// <summary>
		/// Recomputed on every animate tick from getIsDisplayWeatherCondition. It drives the
		/// weather item's hiding and icon rotation.
		/// </summary>
		private bool isDisplayWeather;
		private bool isMapCenterGPS;
		public MapItem mapItem = null;
		private WeatherItem weatherItem = null;
		public TbtRuler tbtRuler = null;
		public TbtRulerDirection tbtRulerDirection = null;
		private LnContainer mapCenterLatLonContainer; 
		private LnSelectedLabel mapCenterLatLabel; 
		private LnSelectedLabel mapCenterLonLabel; 
		
		public ScaleBarItem scaleItemSmall = null;
		private RttiLegend rttiItem = null;
		/// <summary>
		/// Static and created anew by each constructor, so all instances share the font made by the
		/// most recent construction. Both coordinate labels and their size measurement use it.
		/// </summary>
		static private Font latLonLabelFont;
        
        private Coord savedFormattedDirectionCoord;

		#endregion

		#region Menu Items
		private MenuItem menuItemMapScreen = null;
		
		protected MenuItem menuItemRadarsCenter = null;
		protected MenuItem menuItemArrowsNav = null;
		private MenuItem menuItemRttiLegend = null;
		private MenuItem menuItemMapCenterTo = null;
		private MenuItem menuItemFromGpsToDstPoint = null;
		private MenuItem menuItemForecastCenter = null;
		private MenuItem menuItemAddToFavorites = null;
		
		private MenuItem menuItemMapWeatherMenu = null;
		private MenuItem menuItemWeatherUpdate = null;
		private MenuItem menuItemWeatherHideShow = null;
		private MenuItem menuItemClearRouteDisplay = null;
		private MenuItem menuItemNewRoute = null;
		private MenuItem menuItemStopStart = null;
		private MenuItem menuItemJitterDriver = null;
		private MenuItem menuItemLatLonCoordinateToggle = null;
		private MenuItem menuItemMainMenu = null;
		private MenuItem menuItemNightMode = null;
		private MenuItem menuItemJumpToDestination = null;
		private MenuItem menuItemMapType = null;

		#endregion

		public MapScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base(f, currentScreenManagerId)
		{
			// Assigns the shared static font. addMapCenterDescriptionInLatLon and
			// updateMapCenterLatLonPosition measure with it, so it has to exist before build runs.
			latLonLabelFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
		}

		/// <summary>
		/// Lays out the screen. The map item is added first because the scale bar link and
		/// setDayNightColors both go through mapItem.getMap(). The weather item is relocated before
		/// the coordinate box is placed, because the box takes its Y position and horizontal centre
		/// from the weather item's location. It returns the same screen object that it populated.
		/// </summary>
		public override LNScreen build()
		{
			lastRouteSearchData = dataManager.getLastRouteSearchData();
			Point position = new Point(0, 0);
			// Layout is suspended while the controls are added and resumed without a forced layout
			// at the end, so the screen is not laid out once for each control.
			screen.SuspendLayout();
			screen.Name = "Map";
			screen.Title = "Map";
			addMapItem(position);
			screen.Controls.Add(ShortcutMenuItem.getInstance());

			// Height of one text line in the screen font. It is passed to the scale bar so the bar
			// can size its captions.
			int fontHeight = screen.getMeasureGraph().MeasureString(" X", screen.Font).ToSize().Height;

			// The weather item exists only after an earlier build or activation. On the first
			// build it is created later, by ActivateScreen or animate calling
			// relocateWeatherItemOnScreen.
			if (weatherItem != null)
			{
				relocateWeatherItemOnScreen();
			}

			addMapCenterDescriptionInLatLon();
			setDayNightColors(dataManager.NightModeOn);
			addScaleBarItem(position, fontHeight);
			// Gives the map a reference to the scale bar, so drawing and scale changes inside the
			// map can reach it.
			mapItem.getMap().scaleBarItemSmall = scaleItemSmall;
			// When the form loads, the map is recentred through dataManager.GoToMapCenter.
			screen.Load += new System.EventHandler(this.MapForm_Load);
			screen.Deactivate += new EventHandler(LNScreen_Deactivate);
			buildMenu();
			// The screen builds its own parts with the current night-mode flag before the ruler is
			// added. animate adds or removes the ruler later as Tbt starts or stops.
			screen.build(false, dataManager.NightModeOn, false);
			if (dataManager.isTbtRunning())
			{
				addTBTRulerNotify();	
			}
			screen.KeyPreview = false;
			screen.ResumeLayout(false);
			mapItem.Focus();
			// The shortcut menu is a shared singleton. It is rebuilt here with the mode chosen
			// from the current navigation, search and map-type state, keyed by this manager's
			// screen id.
			ShortcutMenuItem.ShortcutMenuMode menuMode = getShortcutMenuMode();
			ShortcutMenuItem.getInstance().build(menuMode,(int)getScreenManagerId());
			return screen;
		}

		private void MapForm_Load(System.Object sender, System.EventArgs e)
		{
			dataManager.GoToMapCenter();
		}

		/// <summary>
		/// Builds the menu objects once per manager: the mainMenu1 guard makes later builds and
		/// rebuilds keep the existing menu. Only the submenus are filled here. The top-level items
		/// are added and removed by menuItemMapScreen_Popup each time the menu opens. If an
		/// exception occurs, the stack trace is logged and the partly built menu stays in place,
		/// because mainMenu1 is already set and no retry happens.
		/// </summary>
		private void buildMenu()
		{
			if (mainMenu1 != null)
				return;
			mainMenu1 = new MainMenu();
			try
			{
				menuItemMapScreen = new MenuItem();
				menuItemMapScreen.Text = AmazeDictionary.get("BMenu");
				menuItemArrowsNav = new MenuItem();
				menuItemArrowsNav.Text = AmazeDictionary.get("Arrows");
				menuItemArrowsNav.Click += new System.EventHandler(this.menuItemToArrowsNav_Click);
				menuItemRttiLegend = new MenuItem();
				menuItemRttiLegend.Text = AmazeDictionary.get("BRTTILegend");
				menuItemRttiLegend.Click += new System.EventHandler(this.menuItemRttiLegend_Click);
				menuItemMapCenterTo = new MenuItem();
				menuItemMapCenterTo.Text = AmazeDictionary.get("CenterMap");
				menuItemFromGpsToDstPoint = new MenuItem();
				menuItemFromGpsToDstPoint.Text = AmazeDictionary.get("Nav");
				menuItemFromGpsToDstPoint.Click += new System.EventHandler(this.menuItemFromGpsToDstPoint_Click);
                menuItemSrcPoint = new MenuItem();
				menuItemSrcPoint.Text = AmazeDictionary.get("SelectAs")+AmazeDictionary.get("Src");
                menuItemSrcPoint.Click += new System.EventHandler(this.menuItemSrcPoint_Click);
                menuItemDstPoint = new MenuItem();
				menuItemDstPoint.Text = AmazeDictionary.get("SelectAs")+AmazeDictionary.get("Dst");
                menuItemDstPoint.Click += new System.EventHandler(this.menuItemDstPoint_Click);
                menuItemRadarsCenter = new MenuItem();
				menuItemRadarsCenter.Text = AmazeDictionary.get("updateSpeedTraps");
				menuItemRadarsCenter.Click += new System.EventHandler(this.menuItemRadarsCenter_Click);
                menuItemForecastCenter = new MenuItem();
				menuItemForecastCenter.Text = AmazeDictionary.get("TRouteWthFromMap");
				menuItemForecastCenter.Click += new System.EventHandler(this.menuItemForecastCenter_Click);
				menuItemAddToFavorites = new MenuItem();
				menuItemAddToFavorites.Text = AmazeDictionary.get("AddToFavorit");
				menuItemAddToFavorites.Click += new EventHandler(menuItemAddFav_Click);
				menuItemMapWeatherMenu = new MenuItem();
				menuItemMapWeatherMenu.Text = AmazeDictionary.get("MWea");
				menuItemWeatherUpdate = new MenuItem();
				menuItemWeatherUpdate.Text = AmazeDictionary.get("MWeaGet");
				menuItemWeatherUpdate.Click += new System.EventHandler(this.menuItemWeatherUpdate_Click);
				menuItemWeatherHideShow = new MenuItem();
				// The hide/show entry gets its text at popup time, from UpdateMenuWeather.
				menuItemWeatherHideShow.Click += new System.EventHandler(this.menuItemWeatherDisplayToggle_Click);
				menuItemWeatherHideShow.Text = ""; // menuItemWeatherHideShow will be updated in UpdateMenuWeather().
				menuItemNewRoute = new MenuItem();
				menuItemNewRoute.Text = AmazeDictionary.get("TRoutNew");
				menuItemNewRoute.Click += new EventHandler(this.menuItemNewRoute_Click);
				menuItemClearRouteDisplay = new MenuItem();
				menuItemClearRouteDisplay.Text = AmazeDictionary.get("MRoutClean"); //"Clear route overview";
				menuItemClearRouteDisplay.Click += new EventHandler(this.menuItemClearRouteDisplay_Click);
				// Its text is set in menuItemMapScreen_Popup, where it reads pause, stop or
				// continue to match what menuItemStopStart_Click will do in the current navigation
				// state.
				menuItemStopStart = new MenuItem();
				menuItemStopStart.Click += new System.EventHandler(this.menuItemStopStart_Click);
				menuItemStopStart.Text = "";

				menuItemJitterDriver = new MenuItem();
				menuItemJitterDriver.Text = "Jitter Driver";
				menuItemJitterDriver.Click += new EventHandler(this.menuItemJitterDriver_Click);

				menuItemSelectCoordinate = new MenuItem();
				menuItemSelectCoordinate.Text = AmazeDictionary.get("MSelectCoord");
				menuItemSelectCoordinate.Click += new EventHandler(menuItemSelectCoordinate_Click);

				// Its text is set at popup time, from the current IsShowLatLonCoordinateOnMap
				// setting.
				menuItemLatLonCoordinateToggle = new MenuItem();
				menuItemLatLonCoordinateToggle.Click += new System.EventHandler(this.menuItemLatLonCoordinateToggle_Click);
				menuItemLatLonCoordinateToggle.Text = "";

				menuItemNightMode = new MenuItem();
				// The text names the action a click performs, so with night mode on it offers to
				// turn it off.
				menuItemNightMode.Text = AmazeDictionary.get(dataManager.NightModeOn ? "NightModeOff" : "NightModeOn");
				menuItemNightMode.Click += new System.EventHandler(this.menuItemNightMode_Click);

				menuItemJumpToDestination = new MenuItem();
				menuItemJumpToDestination.Text = AmazeDictionary.get("MJumpToDestination");
				menuItemJumpToDestination.Click += new EventHandler(this.menuItemJumpToDestination_Click);

				// The map types, as in the shortcut menu; raster only where it is allowed (the
				// shortcut menu's raster icon shows the teaser otherwise).
				menuItemMapType = new MenuItem();
				menuItemMapType.Text = AmazeDictionary.get(AmazeDictionary.TagTMap);
				addMenuItem(menuItemMapType, AmazeDictionary.TagTMapVector, menuItemVectorMap_Click);
				// The raster entry is added only when the feature check returns exactly
				// DataManager.ALLOWED. The other three map types are always listed.
				if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_RASTER) == DataManager.ALLOWED)
					addMenuItem(menuItemMapType, AmazeDictionary.TagTMapRaster, menuItemRasterMap_Click);
				addMenuItem(menuItemMapType, AmazeDictionary.TagTMapAerial, menuItemAerialMap_Click);
				addMenuItem(menuItemMapType, AmazeDictionary.TagTHybrid, menuItemHybridMap_Click);

				menuItemMainMenu = new MenuItem();
				menuItemMainMenu.Text = AmazeDictionary.get("MMain");
				menuItemMainMenu.Click += new EventHandler(this.menuItemMainMenu_Click);

				menuItemBack = new MenuItem();
				menuItemBack.Text = AmazeDictionary.get("BBack");
				menuItemBack.Click += new EventHandler(menuItemBack_Click);
				// Entries that act on the map centre. The forecast and speed-trap entries are
				// added only when their feature check is not -1, and the popup may later add or
				// remove the speed-trap entry to match the user setting.
				menuItemMapCenterTo.MenuItems.Add(menuItemFromGpsToDstPoint);
				menuItemMapCenterTo.MenuItems.Add(menuItemSrcPoint);
				menuItemMapCenterTo.MenuItems.Add(menuItemDstPoint);
				if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_WEATHER) != -1)
				{
					menuItemMapCenterTo.MenuItems.Add(menuItemForecastCenter);
				}
				menuItemMapCenterTo.MenuItems.Add(menuItemAddToFavorites);
				if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_SPD_TRAPS) != -1)
				{
					menuItemMapCenterTo.MenuItems.Add(menuItemRadarsCenter);	
				}

				menuItemMapWeatherMenu.MenuItems.Add(menuItemWeatherUpdate);
				menuItemMapWeatherMenu.MenuItems.Add(menuItemWeatherHideShow);

				// The main-menu entry is the only top-level item after construction. The popup
				// handler relies on it staying in the list and moves it to the end each time.
				menuItemMapScreen.MenuItems.Add(menuItemMainMenu);

				menuItemMapScreen.Popup += new EventHandler(menuItemMapScreen_Popup);

				// The screen receives the menu together with its left and right soft-key items,
				// and the same menu is also set as the form's Menu.
				screen.SetSoftKeyMenu(mainMenu1, menuItemMapScreen, menuItemBack);
				screen.Menu = mainMenu1;

			}
			catch (Exception ex)
			{
				dataManager.println("e buildMenu=" + ex.StackTrace.ToString());
			}
		}

		/// <summary>
		/// Rebuilds the top-level menu on each popup. The loop removes the entry at index 0 count-1
		/// times, skipping only when that entry is the main-menu item. For example, [A, B, C, Main]
		/// with count 4 shrinks to [Main]. Entries are then appended in a fixed order, each only in
		/// the navigation, GPS-follow and setting states where its action applies. Main menu is
		/// moved back to the end.
		/// </summary>
		private void menuItemMapScreen_Popup(object sender, EventArgs e)
		{
			int count = menuItemMapScreen.MenuItems.Count;
			for (int i = 0; i < count - 1; i++)
			{
				if (menuItemMapScreen.MenuItems[0] != menuItemMainMenu)
					menuItemMapScreen.MenuItems.RemoveAt(0);
			}

			if (dataManager.isTbtRunning())
			{
				menuItemMapScreen.MenuItems.Add(menuItemArrowsNav);
			}

			// Actions on the map centre are offered only when Tbt is not running and the map is
			// not following GPS, because in those states the centre is set by navigation or GPS.
			if (!dataManager.isTbtRunning() && !mapItem.getMap().isCenterByGps())
			{
				menuItemMapScreen.MenuItems.Add(menuItemMapCenterTo);
				// The speed-trap entry is kept in sync with the user setting: 1 adds it if
				// missing, 0 removes it if present, and any other value leaves the submenu as it
				// is.
				bool contains = menuItemMapCenterTo.MenuItems.Contains(menuItemRadarsCenter);
				if (dataManager.userSettings.IsShowSpeedTraps == 1 && !contains)
				{
					menuItemMapCenterTo.MenuItems.Add(menuItemRadarsCenter);	
				}
				else if (dataManager.userSettings.IsShowSpeedTraps == 0)
				{
					if (contains)
					{
						menuItemMapCenterTo.MenuItems.Remove(menuItemRadarsCenter);
					}
				}
			}

			menuItemMapScreen.MenuItems.Add(menuItemMapType);

			if (dataManager.isTbtRunning())
			{
				menuItemMapScreen.MenuItems.Add(menuItemJumpToDestination);	
			}

			if (dataManager.isTbtOn())
			{
				menuItemMapScreen.MenuItems.Add(menuItemNewRoute);
			}

			// Clearing the route display is offered only while Tbt is not running and the source
			// or the destination has a coordinate.
			bool shouldShowMenuItemClear = !dataManager.isTbtRunning() &&
					(((dataManager.sourceGeoItem != null) && (dataManager.sourceGeoItem.getCoordinate() != null)) ||
							((dataManager.destGeoItem != null) && (dataManager.destGeoItem.getCoordinate() != null)));
			if (shouldShowMenuItemClear)
			{
				menuItemMapScreen.MenuItems.Add(menuItemClearRouteDisplay);
			}

			// Label for the start/stop item. While running it reads StopNav in demo mode and
			// NavPaus otherwise. When Tbt is on and paused it reads NavCont. These follow the
			// branches of menuItemStopStart_Click: a non-paused demo is stopped, a non-paused real
			// navigation is paused, and a paused one is continued.
			if (dataManager.isTbtRunning())
			{
				menuItemMapScreen.MenuItems.Add(menuItemStopStart);
				if (dataManager.isNavigationInDemoMode())
				{
					menuItemStopStart.Text = AmazeDictionary.get("StopNav");
				}
				else
				{
					menuItemStopStart.Text = AmazeDictionary.get("NavPaus");
				}
			}
			else if (dataManager.isTbtOn() && dataManager.isTbtPaused())
			{
				menuItemMapScreen.MenuItems.Add(menuItemStopStart);
				menuItemStopStart.Text = AmazeDictionary.get("NavCont");
			}

			// The night-mode toggle appears only during active navigation (on and not paused) or
			// while the map follows GPS. Its text is refreshed here because animate may have
			// changed night mode automatically since the last popup.
			if ((dataManager.isTbtOn() && !dataManager.isTbtPaused()) || mapItem.getMap().isCenterByGps())
			{
				menuItemNightMode.Text = AmazeDictionary.get(dataManager.NightModeOn ? "NightModeOff" : "NightModeOn");
				menuItemMapScreen.MenuItems.Add(menuItemNightMode);
			}
			
			// The weather submenu is hidden during running Tbt. UpdateMenuWeather sets the
			// hide/show label from the stored display state before the menu is shown.
			if (!dataManager.isTbtRunning() && dataManager.isFunctionalitySupported(StorageManager.FS_MAP_WEATHER) != -1)
			{
				menuItemMapScreen.MenuItems.Add(menuItemMapWeatherMenu);
				UpdateMenuWeather();
			}

			if (!dataManager.isTbtRunning() && !mapItem.getMap().isCenterByGps())
			{
				menuItemMapScreen.MenuItems.Add(menuItemSelectCoordinate);
			}

			if (!dataManager.isTbtRunning())
			{
				bool isShowCoordinate = dataManager.userSettings.IsShowLatLonCoordinateOnMap == 1;
				menuItemLatLonCoordinateToggle.Text = isShowCoordinate ? AmazeDictionary.get("CoordOff") : AmazeDictionary.get("CoordOn");
				menuItemMapScreen.MenuItems.Add(menuItemLatLonCoordinateToggle);	
			}
			
			menuItemMapScreen.MenuItems.Add(menuItemRttiLegend);

			// Main menu was kept through the removal loop. It is removed and appended again so
			// that it always comes last.
			if (menuItemMapScreen.MenuItems.Contains(menuItemMainMenu))
			{
				menuItemMapScreen.MenuItems.Remove(menuItemMainMenu);
			}
			menuItemMapScreen.MenuItems.Add(menuItemMainMenu);
		}

		/// <summary>
		/// Chooses the right soft-key label with the same priority as menuItemBack_Click: Close
		/// while the shortcut menu is open or the legend is visible, Arrows while Tbt is running,
		/// Back otherwise. Any exception from updating the menu text is swallowed, so a failed
		/// label update leaves the old text.
		/// </summary>
		public void UpdateMenuItemBack()
		{
			string backText = "";
			ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
			if ((shortcutMenu != null && shortcutMenu.Open)
				|| (rttiItem != null && rttiItem.Visible))
			{
				backText = AmazeDictionary.get("BClose");
			}
			else if (dataManager.isTbtRunning())
			{
				backText = AmazeDictionary.get("Arrows");
			}
			else
			{
				backText = AmazeDictionary.get("BBack");
			}

			try
			{
				screen.updateMenuItemText(menuItemBack, backText);
			}
			catch (Exception)
			{
			}
		}

		public void UpdateScreenManagerID(MainFSM.SCREENS screenID)
		{
			screenManagerId = screenID;
		}

		/// <summary>
		/// Refreshes the screen from the current data. A call off the UI thread records the id,
		/// re-invokes itself on the UI thread and returns. On the UI thread it stores the default
		/// route screen while Tbt runs, applies any pending night-mode change, shows or hides the
		/// coordinate box, refreshes the GPS image and next street, shows any pending favourite
		/// message once, and repaints the map. animate calls it whenever a tick reports a change.
		/// </summary>
		public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
			screenManagerId = screenID;        
			if (screen.InvokeRequired)
			{
				LNScreen.SetUpdateNotifyCallback d = new LNScreen.SetUpdateNotifyCallback(UpdateNotify);
				screen.Invoke(d, new object[] { screenID });
			}
			else
			{
				if(dataManager.isTbtRunning())
				{
					dataManager.userSettings.DefaultRouteScreen = MainFSM.SCREENS.SCREEN_MAP_FROM_TBT;
				}
				if (shouldNightModeBeUpdated)
				{
					setDayNightColors(dataManager.NightModeOn);
					shouldNightModeBeUpdated = false;
				}

				// The coordinate box is shown only when the user setting is 1 and Tbt is not
				// running. animate and menuItemLatLonCoordinateToggle apply the same rule.
				mapCenterLatLonContainer.Visible = (dataManager.userSettings.IsShowLatLonCoordinateOnMap == 1 && !dataManager.isTbtRunning());

				// Labels are reconverted only when the map centre differs from the one stored at
				// the last conversion, so an unchanged map does not trigger a conversion on every
				// notify.
				if (mapCenterLatLonContainer != null &&
					mapCenterLatLonContainer.Visible &&
					!mapItem.getMap().getMapCenter().compare(previousMapCenter))
				{
					updateMapCenterLatLonPosition();
				}

				screen.GpsImageNotify();

				if (dataManager.isTbtRunning())
				{
					string fullName = dataManager.getNavigationFullNextStreetName();
					if (fullName != null && !fullName.Equals(nextStreet))
					{
						nextStreet = fullName;
					}
				}

				// A favourite message is shown once. The message and the favourite item are
				// cleared right after, so later notifies do not repeat it.
				if (dataManager.FavoriteMessage != null)
				{
					screen.setMessage(dataManager.FavoriteMessage, 1, 2, screenManagerId, true);
					dataManager.FavoriteMessage = null;
					dataManager.favoriteGeoItem = null;
				}
				mapItem.PaintMapItem();
			}

		}

		/// <summary>
		/// Dispatches by response type. Each handled type returns early, so only unmatched types
		/// reach base.CommNotify. Map data only raises unhandledData and leaves the repaint to the
		/// next animate tick, while weather data sets the flags read by animate.
		/// </summary>
		public override void CommNotify(ParsedResponse parsedResponse)
		{

			if (parsedResponse.getType() == ParsedResponse.COMM_DRAW_REQUEST)
			{
				mapItem.PaintMapItem();
				return;
			}

			if (parsedResponse.getType() == ParsedResponse.COMM_MAP)
			{
				unhandledData = true;
				return;
			}

			if (parsedResponse.getType() == ParsedResponse.COMM_MAP_WEATHER)
			{
				weatherDataArrived();
				return;
			}

			// A new page of route directions has arrived. When not navigating, focus goes to the
			// first direction if the page came from a STATUS_NEXT request, or to the last if it
			// came from STATUS_PREV. For example, a 10-item previous page gives index 9. Any other
			// status keeps the current index. The map is then centred on that point and marks it
			// as the next junction.
			if (parsedResponse.getType() == ParsedResponse.COMM_ROUTE)
			{
				if (!dataManager.isTbtRunning())
				{
					FormattedDirectionsItem[] results = this.FormattedDirections;
					if (results != null)
					{
						if (dataManager.lastRouteSearchData.Status == ProviderData.StatusType.STATUS_NEXT)
						{
							formattedDirectionsIndex = 0;
						}
						else if (dataManager.lastRouteSearchData.Status == ProviderData.StatusType.STATUS_PREV)
						{
							formattedDirectionsIndex = results.Length - 1;
						}
						Coord coord = getFormattedDirectionCoord(formattedDirectionsIndex);
						if (coord != null)
						{
							dataManager.setMapCenter(coord);
							mapItem.getMap().setNextDrivingDirectionJunction(coord);
						}
					}
				}
				return;
			}
			
			if (parsedResponse.getType() == ParsedResponse.COMM_SPD_TRAP_REQUEST)
			{
				addSpeedTrapPins();
				return;
			}

			// A page of POI or sub-category results has arrived. The selected result becomes the
			// page's last entry after a NEXT_PINS request (isLastPinsActionLeft true) or its first
			// otherwise. That index is stored as the pins icon's selected value, the pins action
			// is re-run, and all pins are rebuilt. Without a shortcut-menu instance the response
			// is dropped.
			if (parsedResponse.getType() == ParsedResponse.COMM_POI || parsedResponse.getType() == ParsedResponse.COMM_SUB_CAT)
			{
				ShortcutMenuItem shortcutMenuItem = ShortcutMenuItem.getInstance();
				if (shortcutMenuItem != null)
				{
					shortcutMenuItem.WaitingForPinsResponse = false;
					ProviderData lastSearchData = dataManager.getLastSearchData();

					if(isLastPinsActionLeft)
					{
						dataManager.SelectedResultIndex = lastSearchData.getResultList().Length - 1;
					}
					else
					{
						dataManager.SelectedResultIndex = 0;
					}

					shortcutMenuItem.addIconData(ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX ,dataManager.SelectedResultIndex);
					shortcutMenuItem.itemAction(ShortcutMenuItem.TOP_BAR_PINS);
					shortcutMenuItem.refreshSelf();
					addPins();
					mapItem.PaintMapItem();
					return;
				}
				return;
			}
			base.CommNotify(parsedResponse);
		}

		/// <summary>
		/// Puts a pin on each cached speed trap, in place of the old ones. This needs the feature
		/// to be exactly 1, not just different from -1, and the user setting to be on.
		/// </summary>
		public void addSpeedTrapPins()
		{
			if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_SPD_TRAPS) != 1)
			{
				return;
			}
			
			ArrayList arrayList = dataManager.getMapSpeedTrapItems();
			// Existing trap pins are removed before the list and the setting are checked, so when
			// the list is null or the setting is 0 the traps simply disappear from the map.
			dataManager.removePin(PinnedItem.Type.SPEED_TRAP_PIN);
				
			Coord coord = null;

			if (arrayList != null && dataManager.userSettings.IsShowSpeedTraps != 0)
			{
				AmazeDictionary.get("speedTrapPin");
				int size = arrayList.Count;

				PinnedItem pinItem;

				for (int i = 0; i < size; i++)
				{
					SpeedTrapItem speedTrap = (SpeedTrapItem) arrayList[i];
					if (speedTrap != null)
					{
						try
						{
							coord = speedTrap.Coordinate;
							if (coord != null)
							{
								// Each trap pin keeps the trap's azimuth and is anchored at its
								// centre, so the drawn icon sits on the coordinate rather than
								// beside it.
								pinItem = new PinnedItem(-1, coord, PinnedItem.Type.SPEED_TRAP_PIN, 0);
								pinItem.Azimuth = speedTrap.Azimuth;
								pinItem.anchor = Consts.MAP_ITEM_ALIGN.VCENTER_HCENTER;
								dataManager.pinItemList.Add(pinItem);
							}
						}
						// if any exception happends while inserting a pin, skip to other pins
						catch (Exception)
						{
						}
					}
				}
				// The repaint runs only when pins were re-added. When the traps were just removed,
				// the map shows the change on its next paint.
				mapItem.PaintMapItem();
			}
		}

		/// <summary>
		/// Only raises flags. The next animate tick recreates or relocates the weather item, sets
		/// its visibility and forces an UpdateNotify, so the work happens on the animation path and
		/// not in the response callback.
		/// </summary>
		public void weatherDataArrived()
		{
			isCheckToAddWeatherItemOnDataArrived = true;
			unhandledData = true;
		}

		/// <summary>
		/// The weather item may be shown only when all five conditions hold: the feature check is
		/// not -1, the display state is ALL_DATA_ARRIVED, the synop record is ready, the map centre
		/// is on the same earth half as the coordinate of the last weather request, and it lies
		/// within 100000 distance units of that coordinate. After the map has been panned farther
		/// than that, animate hides the item on its next tick.
		/// </summary>
		public bool getIsDisplayWeatherCondition()
		{
			bool result = false;
			bool isWeatherDataReady = dataManager.getSynopRecord().isReady();
			Coord currMapCenter = ((Map)mapItem.getObjectContent()).getMapCenter();
			Coord weatherMapCenter = dataManager.getLastWeatherCoordinate();
			
			result = ((dataManager.isFunctionalitySupported(StorageManager.FS_MAP_WEATHER) != -1) &&
				(dataManager.userSettings.getWeatherDisplayOnMapState() == UserSettingsManager.ALL_DATA_ARRIVED) &&
				(isWeatherDataReady) &&
				(currMapCenter.getEarthHalf() == weatherMapCenter.getEarthHalf()) &&
				(currMapCenter.distance(weatherMapCenter) <= 100000d));

			return result;
		}

		protected override int getFilterAnimateTimeInMillis()
		{
			return (mainForm.m_dataManager.getMap()).getFilterAnimateTimeInMillis();
		}

		/// <summary>
		/// Periodic tick. It returns true when the screen should be refreshed, and in that case it
		/// also calls UpdateNotify itself. A night-mode switch, a ruler added or removed, or
		/// pending unhandledData forces true. Otherwise the result is whatever the map's own
		/// animate returns.
		/// </summary>
		public override bool animate()
		{
			bool result = false;
			bool animateWeatherItem = false;
			result = base.animate();
			bool shouldAnimate = false;
			// The counter increments on every call, and because && short-circuits, changeNightMode
			// is evaluated only on ticks 100, 200, and so on. When it reports a switch, colours
			// are reapplied here and the arrows and radar screens are flagged to update on entry.
			if (((++counter) % 100 == 0)
				&& changeNightMode(dataManager.userSettings.IsAutomaticNightMode))
			{
				setDayNightColors(dataManager.NightModeOn);
				result = true;
				// Have arrows nightMode and Radars nightmode upon enter. date changes while in Main app
				ArrowsScreenManager.shouldNightModeBeUpdated = true;
				RadarScreenManager.shouldNightModeBeUpdated = true;
			}

			if (!dataManager.isTbtRunning())
			{
				// The coordinate box is changed only when its visibility differs from the setting,
				// so most ticks make no control call.
				if (screen.isVisible(mapCenterLatLonContainer) != (dataManager.userSettings.IsShowLatLonCoordinateOnMap == 1))
				{
					screen.SetVisibleControl(mapCenterLatLonContainer, dataManager.userSettings.IsShowLatLonCoordinateOnMap == 1);
				}
				// removeTBTRulerNotify returns 1 only when both ruler parts existed and were
				// dropped, and only that case counts as a change for this tick.
				if (tbtRuler != null && removeTBTRulerNotify() == 1)
				{
					result = true;
				}
			}
			else
			{
				// During Tbt the coordinate box is forced hidden, and the ruler is created the
				// first time a tick finds it missing.
				screen.SetVisibleControl(mapCenterLatLonContainer, false);
				if (tbtRuler == null && addTBTRulerNotify() == 1)
				{
					result = true;
				}
			}

			if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_WEATHER) != -1)
			{
				isDisplayWeather = getIsDisplayWeatherCondition();

				// Weather work starts only after the first request has been sent
				// (setWeatherInitialized). Until then, the branch below sends that request once
				// the map's future centre is no longer relevant.
				if (dataManager.getIsWeatherInitialized())//if Weather item was already created 
				{
					// build the weather item itself - relocation of the weather item will be done in the end of this function
					if (isCheckToAddWeatherItemOnDataArrived)
					{
						isCheckToAddWeatherItemOnDataArrived = false;
						// New weather data has arrived. The item is recreated or moved, then shown
						// only if the display condition holds and Tbt is not running. Exceptions
						// while setting visibility are ignored.
						if (relocateWeatherItemOnScreen())
						{
							try
							{
								setVisibleWeatherItem(isDisplayWeather && !dataManager.isTbtRunning());
							}
							catch (Exception)
							{
							}
						}
					}

					//change the visibility of the weather item if need
					if ((!isDisplayWeather) && (weatherItem != null) && screen.isVisible(weatherItem))
					{
						setVisibleWeatherItem(false);
						weatherItem.Animate = true;
						animateWeatherItem = true;
					}
					//rotate between the weatherIcons if needed
					else if ((isDisplayWeather) && (weatherItem != null) &&
							((Environment.TickCount - weatherItem.LastChangeDisplayTime) > 3000))
					{
						weatherItem.LastChangeDisplayTime = Environment.TickCount;
						int nSupportedWeatherIcons = dataManager.getSynopRecord().getSupportedItemsAmount();
						if (nSupportedWeatherIcons > 0)
						{
							weatherItem.rotationIndex = ((weatherItem.rotationIndex + 1) % (nSupportedWeatherIcons));
						}
						animateWeatherItem = true;
						setVisibleWeatherItem(!dataManager.isTbtRunning());
						weatherItem.Animate = true;
					}
				}

				// send the weather request
				if ((dataManager.isFunctionalitySupported(StorageManager.FS_MAP_WEATHER)!=-1) && !dataManager.getIsWeatherInitialized() && !dataManager.getMap().FutureMapCenterRelevant)
				{
					sendFirstWeatherSynopRequest();
				}
			}

			// The map's animate runs on every tick, even when a change has already been found, so
			// map motion keeps advancing.
			bool animateMapItem = dataManager.getMap().animate();
			// Read as (unhandledData || result) ? true : animateMapItem.
			shouldAnimate = unhandledData || result ? true : animateMapItem;

			if (unhandledData)
			{
				unhandledData = false;
			}

			// Icons are redrawn only when a visibility or rotation change above set the item's
			// Animate flag.
			if (animateWeatherItem)
			{
				updateWeatherIcons();
			}

			if (shouldAnimate)
			{
				UpdateNotify(getScreenManagerId());
			}

			return shouldAnimate;
		}

		/// <summary>
		/// Shows or hides the weather item. When SetVisible returns true and the item is being
		/// shown, the coordinate box is repositioned, because its location depends on the weather
		/// item's position.
		/// </summary>
		private void setVisibleWeatherItem(bool isVisible)
		{
			if (weatherItem != null)
			{
				bool changeVisibility = weatherItem.SetVisible(isVisible);
				if (changeVisibility)
				{
					if (isVisible)
					{
						updateMapCenterLatLonPosition();
					}
				}
			}
		}

		public System.Drawing.Size getClientSize()
		{
			return screen.ClientSize;
		}

		/// <summary>
		/// Restores a north-up, non-3D map after a route ends. A failure there is only logged, and
		/// the demo flag is cleared either way.
		/// </summary>
		public void routeEnded()
		{
			try
			{
				setHeadUp(false);
			}
			catch (Exception e)
			{
				dataManager.println("map e route Ended=" + e.Message);
			}

			dataManager.IsDemo = false;
		}

		/// <summary>
		/// Replaces the start flag with one at the current source coordinate and shows a new-route
		/// message. dataManager.sourceGeoItem must be non-null.
		/// </summary>
		public void calculatingNewRoute()
		{
			dataManager.removePin(PinnedItem.Type.START_ROUTE_FLAG);
			dataManager.pinItemList.Add(new PinnedItem(Consts.START_FLAG, dataManager.sourceGeoItem.coord, PinnedItem.Type.START_ROUTE_FLAG, 0));
			screen.setMessage(AmazeDictionary.get("CalcNewRoute"), 1, 2, screenManagerId, false);
		}

		/// <summary>
		/// Returns the item an action should use. For MIDDLE_MENU it reads the shortcut menu's
		/// selected index. For pins, that index is global across pages and is turned into a
		/// page-local one: with 10 results per page, from 10, to 19 and selection 13, the page is 1
		/// and the local index 3. For favorites it uses FavoritesScreenManager.selectedIndex. Any
		/// exception gives null. Every other kind gets a new item at the map centre.
		/// </summary>
		protected override GeoItem getSelectedGeoItem(Consts.whatSelectedItem whatSelectedItem)
		{
			GeoItem selectedGeoItem = null;
			if (whatSelectedItem == Consts.whatSelectedItem.MIDDLE_MENU)
			{
				try
				{
					string shortCutMenuIcon = ShortcutMenuItem.getInstance().getSelectedTopBarImageName();
				
					object object_selectedItemIndex = ShortcutMenuItem.getInstance().getIconData(shortCutMenuIcon + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX);
					int selectedItemIndex = -1;
					if (object_selectedItemIndex != null)
					{
						selectedItemIndex = (int)object_selectedItemIndex;
					}

					if (selectedItemIndex > -1)
					{
						int numPagesStart;
						int numPagesEnd;
						if (shortCutMenuIcon == ShortcutMenuItem.TOP_BAR_PINS)
						{
							ProviderData dm = dataManager.getLastSearchData();
							DataItem[] results = dm.getResultList();
                        
							numPagesStart = dm.getFrom();
							numPagesEnd = dm.getTo();
							int totalMenuItemsInPage = results != null ? results.Length : 0;
							int numPage = selectedItemIndex / totalMenuItemsInPage;

							if ((totalMenuItemsInPage > 0) && (selectedItemIndex >= numPagesStart) && (selectedItemIndex < (numPagesEnd + 1)))
							{
								int localIndex = selectedItemIndex - (numPage * totalMenuItemsInPage);
								selectedGeoItem = (GeoItem)results[localIndex];
							}
						}
						else if (shortCutMenuIcon == ShortcutMenuItem.TOP_BAR_FAVORITES)
						{
							AmazeDataObject[] favorites = StorageManager.getInstance().getFavorites();
							int cnt = FavoritesScreenManager.selectedIndex;
							if ((cnt > -1) && (favorites != null) && (favorites.Length > cnt))
							{
								selectedGeoItem = (GeoItem)favorites[cnt].getObject();
								
							}
						}
					}
				}
				catch (Exception)
				{

				}
			}
			else
			{
				selectedGeoItem = new GeoItem();
				selectedGeoItem.setCoordinate(((Map)mapItem.getObjectContent()).getMapCenter());
				// The description keys are assigned in sequence, so a later match overwrites an
				// earlier one: a destination or source request replaces the generic from-map key.
				if (screenManagerId == MainFSM.SCREENS.SCREEN_MAP ||
						screenManagerId == MainFSM.SCREENS.SCREEN_MAP_FROM_TBT ||
						whatSelectedItem == Consts.whatSelectedItem.WEATHER)
				{
					selectedGeoItem.setSystemObjectDescription("FavoritFromMap");	//$NON-NLS-1$
				}
				if ((int)whatSelectedItem == 0)	//FOR DESTINATION
				{
					selectedGeoItem.setSystemObjectDescription("TRouteDstFromMap");	//$NON-NLS-1$
				}
				if (whatSelectedItem == Consts.whatSelectedItem.SOURCE)
				{
					selectedGeoItem.setSystemObjectDescription("TRouteSrcFromMap");	//$NON-NLS-1$
				}
			}
			return selectedGeoItem;
		}

		protected override void menuItemAddFav_Click(System.Object sender, System.EventArgs e)
		{
			AddToFavoritesStart(false);
		}

		protected void LNScreen_Deactivate(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Back acts on the same priority as its label in UpdateMenuItemBack. It closes the
		/// shortcut menu, then the legend, then switches to the arrows screen while Tbt runs, and
		/// otherwise goes to the previous screen.
		/// </summary>
		public override void menuItemBack_Click(System.Object sender, System.EventArgs e)
		{

			ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
			if (shortcutMenu != null && shortcutMenu.Open)
			{
				// After the shortcut menu closes, the ruler's visibility is recomputed
				// (ShowHideTBTRuler hides it only while the menu is open) and the back label
				// reverts.
				shortcutMenu.updateShortcutMenuStatus(false, false);
				mapItem.Focus();
				ShowHideTBTRuler();
				UpdateMenuItemBack();
				mapItem.PaintMapItem();
			}
			else if (rttiItem != null && rttiItem.Visible)
			{
				rttiItem.Visible = false;
				UpdateMenuItemBack();
				mapItem.PaintMapItem();
			}
			else if (dataManager.isTbtRunning())
			{
				screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ARROWS);
			}
			else if (dataManager.getMap().isCenterByGps())
			{
				screen.BackToPrevScreen();
			}
			else
			{
				screen.BackToPrevScreen();
			}
		}

		private void menuItemVolume_Click(System.Object sender, System.EventArgs e)
		{
			AudioManager.getInstance(dataManager).SetVolume(AudioManager.VOLUME_SHAPE_SILENT);
		}

		/// <summary>
		/// When no weather data was requested yet, the display state is first set to
		/// ALL_DATA_ARRIVED, so the data from this request will be shown when it arrives.
		/// </summary>
		private void menuItemWeatherUpdate_Click(System.Object sender, System.EventArgs e)
		{
			if (dataManager.userSettings.getWeatherDisplayOnMapState() == UserSettingsManager.NO_DATA_ARRIVED)
			{
				dataManager.userSettings.setWeatherDisplayOnMapState(UserSettingsManager.ALL_DATA_ARRIVED);
			}
			sendWeatherSynopRequest();
		}

		/// <summary>
		/// Flips the stored display state by subtracting it from 1, so 0 and 1 swap. When it flips
		/// to ALL_DATA_ARRIVED, the item is first created or relocated so there is something to
		/// show.
		/// </summary>
		private void menuItemWeatherDisplayToggle_Click(System.Object sender, System.EventArgs e)
		{
			int newState = 1 - dataManager.userSettings.getWeatherDisplayOnMapState();
			dataManager.userSettings.setWeatherDisplayOnMapState(newState);

			if (newState == UserSettingsManager.ALL_DATA_ARRIVED)
			{
				relocateWeatherItemOnScreen();
			}

			setVisibleWeatherItem(newState == UserSettingsManager.ALL_DATA_ARRIVED);
		}

		private void menuItemMapCenterGPS_Click(System.Object sender, System.EventArgs e)
		{
			if ((dataManager.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_OK) || (dataManager.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_DEMO_OK) || isMapCenterGPS)
			{
				mapCenterOnGps();
			}
			else if (dataManager.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_NO_SATTELITES)
			{
				screen.setMessage(AmazeDictionary.get("WGPSForMapCenter"), (int)ScreenMsgManager.Type.INFO, null, new AmazeDataObject(AmazeDictionary.get("BOk"), (int)ScreenMsgManager.Buttons.CANCEL), screenManagerId);
			}
			else
			{
				gpsMessage();
			}
		}

		/// <summary>
		/// Toggles whether the map follows GPS. The cursor is shown only when not following, and in
		/// rotate or 3D navigation mode head-up is turned on or off to match.
		/// </summary>
		public void mapCenterOnGps()
		{
			dataManager.getMap().setCenterByGps(!mapItem.getMap().isCenterByGps());
			gpsOnChanges(mapItem.getMap().isCenterByGps());
			if ((dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_ROTATE) || (dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_3D))
			{
				setHeadUp(mapItem.getMap().isCenterByGps());
			}
			UpdateMenuItemBack();
		}

		/// <summary>
		/// Navigation is stopped before the route screen opens, so a new route starts from a
		/// stopped state.
		/// </summary>
		private void menuItemNewRoute_Click(System.Object sender, System.EventArgs e)
		{
			dataManager.stopTbt();
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE);
		}

		private void menuItemJitterDriver_Click(System.Object sender, System.EventArgs e)
		{
			dataManager.jitterDriverPositionInNavigation(-1000, -1000);
		}

		private void menuItemLatLonCoordinateToggle_Click(System.Object sender, System.EventArgs e)
		{
			// Subtracting the setting from 1 swaps 0 and 1. The box is then shown only if the new
			// value is 1 and Tbt is not running, which is the rule UpdateNotify and animate also
			// apply.
			dataManager.userSettings.IsShowLatLonCoordinateOnMap = 1 - dataManager.userSettings.IsShowLatLonCoordinateOnMap;

			bool isVisible = dataManager.userSettings.IsShowLatLonCoordinateOnMap == 1 && !dataManager.isTbtRunning();
			screen.SetVisibleControl(mapCenterLatLonContainer, isVisible);
			if (isVisible)
			{
				updateMapCenterLatLonPosition();
			}
		}

		/// <summary>
		/// Closes the shortcut menu, toggles GPS following through mapCenterOnGps, and then jumps
		/// the map to the destination coordinate when one exists. dataManager.destGeoItem must be
		/// non-null.
		/// </summary>
		private void menuItemJumpToDestination_Click(System.Object sender, System.EventArgs e)
		{
			if (ShortcutMenuItem.getInstance().Open)
			{
				ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, false);
				mapItem.Focus();
				UpdateMenuItemBack();
			}

			mapCenterOnGps();
			Coord destCoord = dataManager.destGeoItem.getCoordinate();
			if (destCoord != null)
			{
				mapItem.getMap().jumpTo(destCoord);
			}
		}

		/// <summary>
		/// Clears the route: its data is reset, navigation is stopped and the route directions are
		/// cleared through MainFSM. The map's future-centre flag is reset, and the shortcut menu
		/// mode is recomputed because it depends on route and search data.
		/// </summary>
		private void menuItemClearRouteDisplay_Click(System.Object sender, System.EventArgs e)
		{
			ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
			dataManager.resetRouteData(true);
			dataManager.stopTbt();
			MainFSM.getInstance().clearRouteFDI();
			if (shortcutMenu.Open)
			{				
				shortcutMenu.updateShortcutMenuStatus(false, false);
				mapItem.Focus();
			}

			Map map = dataManager.getMap();
			if (map != null)
			{
				map.resetFutureMapCenterRelevant();
			}

			shortcutMenu.checkToUpdateShortcutMenu(getShortcutMenuMode(), getScreenManagerId(), screen);
			mapItem.PaintMapItem();
		}

		/// <summary>
		/// Toggles night mode for this screen at once. The arrows and radar screens are only
		/// flagged, so they update when they are next entered.
		/// </summary>
		private void menuItemNightMode_Click(System.Object sender, System.EventArgs e)
		{
			dataManager.NightModeOn = !dataManager.NightModeOn;
			setDayNightColors(dataManager.NightModeOn);
			// Have arrows nightMode and Radars nightmode upon enter
			ArrowsScreenManager.shouldNightModeBeUpdated = true;
			RadarScreenManager.shouldNightModeBeUpdated = true;

		}
		/// <summary>
		/// Pauses, stops or resumes navigation. Head-up is first turned on in rotate or 3D mode. A
		/// running demo is stopped and a running real route is paused, and both then drop head-up
		/// and GPS following. A paused route is continued with head-up restored and the cursor
		/// hidden.
		/// </summary>
		private void menuItemStopStart_Click(System.Object sender, System.EventArgs e)
		{
			// Faulty menu item, should not be left a chace
			if (!dataManager.isTbtOn())
			{
				return;
			}

			if (dataManager.isTbtOn())
			{
				if ((dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_ROTATE) || (dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_3D))
				{
					setHeadUp(true);
				}
			}

			if (!dataManager.isTbtPaused())
			{
				if (dataManager.isNavigationInDemoMode())
				{
					dataManager.stopTbt();
				}
				else
				{
					dataManager.pauseTbt();
				}

				if ((dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_ROTATE) || (dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_3D))
				{
					setHeadUp(false);
				}
				gpsOnChanges(false);
			}
			else
			{
				dataManager.continueTbt();
				if ((dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_ROTATE) || (dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_3D))
				{
					setHeadUp(true);
				}

				mapItem.setShowCursor(false);
			}
			UpdateMenuItemBack();
			mapItem.PaintMapItem();
		}

		/// <summary>
		/// A demo navigation is stopped before leaving for the main menu. Real navigation keeps
		/// running.
		/// </summary>
		private void menuItemMainMenu_Click(System.Object sender, System.EventArgs e)
		{
			if (dataManager.isNavigationInDemoMode())
			{
				dataManager.stopTbt();
			}
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
		}

		/// <summary>
		/// Adds to menu an item showing the dictionary text of textKey.
		/// </summary>
		private static void addMenuItem(MenuItem menu, string textKey, EventHandler click)
		{
			MenuItem item = new MenuItem();
			item.Text = AmazeDictionary.get(textKey);
			item.Click += click;
			menu.MenuItems.Add(item);
		}

		/// <summary>
		/// Map type codes passed here are 0 for vector, 1 for raster, 2 for aerial and 3 for
		/// hybrid. Raster alone passes an explicit scale (SCALE_1000 * 50), and the others pass -1
		/// on to changeScale.
		/// </summary>
		protected void menuItemVectorMap_Click(System.Object sender, System.EventArgs e)
		{
			openMapScreen(-1, 0, getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
		}

		protected void menuItemHybridMap_Click(System.Object sender, System.EventArgs e)
		{
			openMapScreen(-1, 3, getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
		}

		protected void menuItemAerialMap_Click(System.Object sender, System.EventArgs e)
		{
			openMapScreen(-1, 2, getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
		}

		protected void menuItemRasterMap_Click(System.Object sender, System.EventArgs e)
		{
			openMapScreen(Map.SCALE_1000 * 50, 1, getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
		}

		protected void menuItemFromGpsToDstPoint_Click(System.Object sender, System.EventArgs e)
		{
			RealNavigation();
		}

		/// <summary>
		/// Choosing a source only places the start flag and stays on the map. Choosing a
		/// destination also opens the route screen.
		/// </summary>
		protected override void menuItemSrcPoint_Click(System.Object sender, System.EventArgs e)
		{
			dataManager.sourceGeoItem = getSelectedGeoItem(Consts.whatSelectedItem.SOURCE);
			addRoutePin(Consts.START_FLAG);
		}

		protected override void menuItemDstPoint_Click(System.Object sender, System.EventArgs e)
		{
			dataManager.destGeoItem = getSelectedGeoItem(Consts.whatSelectedItem.DESTINATION);
			addRoutePin(Consts.END_FLAG);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE);
		}

		/// <summary>
		/// The map-centre item is saved as input data for the weather screen before switching to
		/// it.
		/// </summary>
		protected void menuItemForecastCenter_Click(System.Object sender, System.EventArgs e)
		{
			dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_WEATHER, getSelectedGeoItem(Consts.whatSelectedItem.WEATHER));
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_WEATHER);
		}

		protected void menuItemRadarsCenter_Click(System.Object sender, System.EventArgs e)
		{
			// Requests speed traps only when the feature check returns exactly 1, the same test
			// addSpeedTrapPins uses. Any other value shows the teaser message instead.
			if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_SPD_TRAPS) == 1)
			{
				var existingCircle = dataManager.LastCircleCenterForMapSpeedTrapsRequest;
				this.dataManager.addNewSpeedTrapsRequest(true);	
			}
			else
			{
				addTeaserMessage();
			}
		}

		protected void menuItemToArrowsNav_Click(System.Object sender, System.EventArgs e)
		{
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ARROWS);
		}

		/// <summary>
		/// The first click only creates the legend and does not change its visibility. Later clicks
		/// toggle it, and focus moves to the legend or back to the map. Its top is centred as
		/// (height - 5 * StandardYOffset) / 2, clamped to at least the menu height: height 300 with
		/// offset 20 gives 100. It is 50 pixels in from each side.
		/// </summary>
		public void menuItemRttiLegend_Click(System.Object sender, System.EventArgs e)
		{
			if (rttiItem == null)
			{
				int startPointX = 50;
				int startPointY;
				Size clientSize = screen.ClientSize;
				startPointY = (clientSize.Height - LNScreen.StandardYOffset * 5)/2;
				startPointY = Math.Max(SystemInformation.MenuHeight, startPointY);

				Point p = new Point(startPointX, startPointY);

				rttiItem = new RttiLegend(p, screen.Font, screen.ClientSize.Width - 2 * startPointX);

			}
			else if (rttiItem.Visible)
			{
				rttiItem.Visible = false;
				mapItem.Focus();
				screen.Refresh();
			}
			else
			{
				rttiItem.Visible = true;
				rttiItem.Focus();
				rttiItem.PaintRttiItem();
			}
			UpdateMenuItemBack();
		}



		/// <summary>
		/// Rotation follows headUp. 3D is turned on only together with head-up and only when the
		/// stored navigation mode is 3D, and turning head-up off always leaves 3D off.
		/// </summary>
		public void setHeadUp(bool headUp)
		{
			dataManager.getMap().setRotateEnable(headUp);
			if (headUp)
			{
				dataManager.getMap().set3DMode(dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_3D);
			}
			else
			{
				dataManager.getMap().set3DMode(false);
			}
			mapItem.PaintMapItem();
			UpdateMenuItemBack();
		}

		private void UpdateMenuWeather()
		{
			if (dataManager.userSettings.getWeatherDisplayOnMapState() == UserSettingsManager.ALL_DATA_ARRIVED)
			{
				menuItemWeatherHideShow.Text = AmazeDictionary.get("FHideWeather");
			}
			else
			{
				menuItemWeatherHideShow.Text = AmazeDictionary.get("FShowWeather");
			}
		}

		/// <summary>
		/// Requests weather for the current map centre. That coordinate is stored as the last
		/// weather coordinate, which getIsDisplayWeatherCondition measures distance from, and the
		/// synop record is reset so it stays not ready until new data arrives. It returns false
		/// without sending when the weather feature check is -1.
		/// </summary>
		private bool sendWeatherSynopRequest()
		{
			if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_WEATHER) == -1)
			{
				return false;
			}

			Coord coord = new Coord(mapItem.getMap().getMapCenter());
			dataManager.setLastWeatherCoordinate(coord);
			dataManager.getSynopRecord().reset(false);
			PoiItem poiItem = new PoiItem();
			poiItem.setCoordinate(coord);
			poiItem.setRadius("1000");
			poiItem.setAsWeatherItem();
			dataManager.addNewSynopInformationRequest(poiItem);
			return true;
		}

		/// <summary>
		/// Explains why GPS centring is unavailable. When a GPS URL is configured, it reports
		/// either waiting for satellites or a request to check the GPS. Otherwise it asks whether
		/// to set up GPS, with Yes returning response code 107.
		/// </summary>
		public void gpsMessage()
		{
			if (!dataManager.userSettings.GpsUrl.Equals(""))
			{
				if (dataManager.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_NO_SATTELITES)
				{
					screen.setMessage(AmazeDictionary.get("WGPSForMapCenter"), (int)ScreenMsgManager.Type.INFO, null, new AmazeDataObject(AmazeDictionary.get("BOk"), (int)ScreenMsgManager.Buttons.CANCEL), screenManagerId);
				}
				else
				{
					screen.setMessage(AmazeDictionary.get("CheckGPS"), (int)ScreenMsgManager.Type.INFO, null, new AmazeDataObject(AmazeDictionary.get("BOk"), (int)ScreenMsgManager.Buttons.OK), screenManagerId);
				}
				return;
			}
			screen.setMessage(AmazeDictionary.get("SetGPS"), (int)ScreenMsgManager.Type.INFO, new AmazeDataObject(AmazeDictionary.get("BYes"), 107), new AmazeDataObject(AmazeDictionary.get("BNo"), 0), screenManagerId);
		}

		/// <summary>
		/// START_FLAG places the start flag at the source and END_FLAG the end flag at the destination.
		/// Any existing flag of that kind is replaced.
		/// </summary>
		public void addRoutePin(int flag)
		{
			Coord coord = null;
			Point point;
			// The start-flag branch returns after placing its pin. The end-flag branch below runs
			// only for END_FLAG with a destination coordinate, so any other flag value or a
			// missing coordinate places nothing.
			if (flag == Consts.START_FLAG && dataManager.sourceGeoItem != null)
			{
				if ((coord = dataManager.sourceGeoItem.getCoordinate()) != null)
				{
					point = dataManager.getMap().coordToScreen(coord);
					Rectangle clientRectangle = screen.ClientRectangle;
					if (!clientRectangle.Contains(point))
					{
						point.X = -1;
						point.Y = -1;
					}
					dataManager.removePin(PinnedItem.Type.START_ROUTE_FLAG);
					dataManager.pinItemList.Add(new PinnedItem(Consts.START_FLAG, coord, PinnedItem.Type.START_ROUTE_FLAG, 0));
					mapItem.PaintMapItem();
					return;
				}
			}
			if (flag == Consts.END_FLAG && dataManager.destGeoItem != null && (coord = dataManager.destGeoItem.getCoordinate()) != null)
			{
				Point pointDst = dataManager.getMap().coordToScreen(coord);
				if (!screen.ClientRectangle.Contains(pointDst))
				{
					pointDst.X = -1;
					pointDst.Y = -1;
				}
				dataManager.removePin(PinnedItem.Type.END_ROUTE_FLAG);
				dataManager.pinItemList.Add(new PinnedItem(Consts.END_FLAG, coord, PinnedItem.Type.END_ROUTE_FLAG, 0));
				mapItem.PaintMapItem();
			}
		}

		/// <summary>
		/// Showing the cursor and following GPS are opposites: the cursor is visible only when the
		/// map is not centred by GPS.
		/// </summary>
		public void gpsOnChanges(bool isGpsCenterd)
		{
			mapItem.setShowCursor(!isGpsCenterd);
			mapItem.getMap().setCenterByGps(isGpsCenterd);
		}

		/// <summary>
		/// The scale bar is created once at the full client size and only resized on later builds.
		/// It is always made visible, and the method always returns 0.
		/// </summary>
		public int addScaleBarItem(Point StartPoint, int fontHeight)
		{
			int statusBarHeigth = SystemInformation.MenuHeight;
			int clientWidth = screen.ClientSize.Width;
			int clientHeight = screen.getClientHeight();
			if (scaleItemSmall == null)
			{
				scaleItemSmall = new ScaleBarItem(dataManager, new Size(clientWidth, clientHeight), fontHeight);
			}
			else
			{
				scaleItemSmall.setScaleSize(getClientSize(), fontHeight);
			}
			scaleItemSmall.Visible = true;
			return 0;
		}

		/// <summary>
		/// When an item is given, the map is first recentred on its coordinate. The scale and map
		/// type change after that, and the map is repainted.
		/// </summary>
		protected void openMapScreen(int scale, int mapType, GeoItem gi)
		{
			if (gi != null)
			{
				dataManager.setMapCenter(gi.getCoordinate());
			}

			dataManager.getMap().getMapType();
			dataManager.getMap().changeScale(scale, mapType);
			mapItem.PaintMapItem();
		}

		public void RealNavigation()
		{
			RealNavigation(getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
		}

		public void RealNavigation(Consts.whatSelectedItem type)
		{
			RealNavigation(getSelectedGeoItem(type));
		}

		/// <summary>
		/// Navigation is stopped, and the destination is copied into the existing destination item
		/// (creating one if needed) so that other holders of that object see the new target. The
		/// route request is sent only if ScreenManagerHelper.checkFieldSource accepts the source.
		/// </summary>
		public void RealNavigation(GeoItem destinationGeoItem)
		{
			dataManager.stopTbt();
			if (dataManager.destGeoItem == null)
			{
				dataManager.destGeoItem = new GeoItem();
			}

			dataManager.destGeoItem.copy(destinationGeoItem);
			if (ScreenManagerHelper.checkFieldSource(dataManager, screen, AmazeDictionary.get("GPSPos"), false, true))
			{
				sendNavigateToRequest();
			}
		}

		/// <summary>
		/// A route request needs a destination coordinate. It is always sent as non-demo, and the
		/// screen then switches to the route help screen.
		/// </summary>
		private void sendNavigateToRequest()
		{
			if ((dataManager.destGeoItem != null) && (dataManager.destGeoItem.getCoordinate() != null))
			{
				dataManager.IsDemo = false;

				dataManager.addNewRouteRequest(dataManager.sourceGeoItem, dataManager.destGeoItem, true);
				screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_HELP_ROUTE);
			}
		}

		/// <summary>
		/// Uses the last known GPS coordinate as the route source. The request is sent only when
		/// that coordinate could be set.
		/// </summary>
		public override void actionOnRedGPS()
		{
			if (dataManager.setRouteSourceGeoItemByLastGpsCoord())
			{
				sendNavigateToRequest();
			}
		}

		/// <summary>
		/// Only the display state ALL_DATA_ARRIVED triggers the first request. The initialized mark
		/// is set only after a request was really sent, so animate retries on later ticks until one
		/// goes out.
		/// </summary>
		private void sendFirstWeatherSynopRequest()
		{
			if (dataManager.userSettings.getWeatherDisplayOnMapState() == UserSettingsManager.ALL_DATA_ARRIVED)
			{
				if (sendWeatherSynopRequest())
				{
					dataManager.setWeatherInitialized();
				}
			}
		}

		/// <summary>
		/// Creates the weather item and calculates its location
		/// *that's why it is important to make this function compatible with AddScaleBarItem function
		/// </summary>
		/// <returns></returns>
		private bool relocateWeatherItemOnScreen()
		{
			// When called off the UI thread, the method runs itself through screen.Invoke and
			// unboxes the returned bool.
			if (screen.InvokeRequired)
			{
				Callback d = new Callback(relocateWeatherItemOnScreen);
				return (bool)screen.Invoke(d, null);
			}
			else
			{
				bool result = false;
				// Y is the GPS box's top offset. addWeatherItem recomputes X from the icon width,
				// so the X set here is replaced.
				Point weatherLocation = new Point(screen.ClientSize.Width - 50, LNScreen.gpsBoxStartLocationY);
				if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_WEATHER) != -1)
				{
					addWeatherItem(weatherLocation);
					result = true;
				}

				return result;
			}
		}

		public override void postActivateScreen(object sender, EventArgs e)
		{
			// The progress bar and GPS icon both use the map's drawing buffer as their background,
			// so they draw over the map image.
			screen.progressBar.BackGroundImage = mapItem.mapBuffer;
			screen.GpsStateIcon.BackGroundImage = mapItem.mapBuffer;
		}

		/// <summary>
		/// Rebuilds all pins from current data. Every pin kind is removed under the list's lock,
		/// then route flags, favourites, search results and speed traps are added in that order.
		/// Each stage swallows its own exceptions, so a failure in one stage does not stop the
		/// stages after it.
		/// </summary>
		public void addPins()
		{
			PinnedItem.Type type = PinnedItem.Type.GEO_PIN;
			GeoItem gi = null;
			GeoItem selectedGi = null;
			Coord coord = null;

			try
			{
				lock (dataManager.pinItemList.SyncRoot)
				{
					dataManager.removePin(PinnedItem.Type.SPEED_TRAP_PIN);
					dataManager.removePin(PinnedItem.Type.FAVORITE_PIN);
					dataManager.removePin(PinnedItem.Type.GEO_PIN);
					dataManager.removePin(PinnedItem.Type.POI_PIN);
					dataManager.removePin(PinnedItem.Type.SELECTED_PIN);
					dataManager.removePin(PinnedItem.Type.START_ROUTE_FLAG);
					dataManager.removePin(PinnedItem.Type.END_ROUTE_FLAG);
				}
			}
			catch (Exception) { }

			addRoutePin(Consts.START_FLAG);
			addRoutePin(Consts.END_FLAG);

			AmazeDataObject[] favorites;

			try
			{
				favorites = StorageManager.getInstance().getFavorites();
						
				if (favorites != null)
				{
					if (favorites.Length > 0)
					{
						for (int i = 0; i < favorites.Length; i++)
						{
							if (favorites[i] != null && favorites[i].getObject() != null && ((GeoItem)favorites[i].getObject()).getCoordinate() != null)
							{
								coord = ((GeoItem)favorites[i].getObject()).getCoordinate();
								dataManager.pinItemList.Add(new PinnedItem(Consts.FAVORITE_UNIQUE, coord, PinnedItem.Type.FAVORITE_PIN, 0));
							}
						}
					}
				}
			}
			catch (Exception){}

			ProviderData lastSearchData = dataManager.getLastSearchData();

			try
			{
				if  (lastSearchData != null)
				{
					DataItem[] results = lastSearchData.getResultList();
					if  (results != null)
					{
						if (results.Length > 0)
						{
							int curSelectedIndex = dataManager.SelectedResultIndex;
							numLastResults = results.Length;

							// A selected index inside the page decides the kind of every
							// unselected pin: GEO when the selected result is a plain coordinate,
							// POI otherwise. An index outside the page gives POI pins and no
							// selected pin.
							if (curSelectedIndex >= 0 && curSelectedIndex < results.Length)
							{
								selectedGi = (GeoItem)results[curSelectedIndex];

								if(selectedGi.getType() == DataItem.TYPE_COORDINATE)
								{
									type = PinnedItem.Type.GEO_PIN;
								}
								else
								{
									type = PinnedItem.Type.POI_PIN;
								}
							}
							else
							{
								type = PinnedItem.Type.POI_PIN;
							}
							int nResults = results.Length;
									
							for (int i = 0; i < nResults; i++)
							{
								if (i != curSelectedIndex)
								{
									gi = (GeoItem)results[i];
									coord = gi.getCoordinate();
									// The last argument is a one-based index across pages: with
									// from 10, result 2 gets 13. The pin-click handler finds a pin
									// by matching this serial number to the selected index + 1.
									dataManager.pinItemList.Add(new PinnedItem(KEY_NUM1 + i, coord, type,lastSearchData.getFrom()+ i + 1));
								}
							}
							// The selected result is added after all the others, as a SELECTED_PIN
							// with its own serial number.
							if (selectedGi != null)
							{
								coord = selectedGi.getCoordinate();
								dataManager.pinItemList.Add(new PinnedItem(KEY_NUM1 + curSelectedIndex, coord, PinnedItem.Type.SELECTED_PIN,lastSearchData.getFrom() + curSelectedIndex + 1));
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			// Add spd traps  pin to map
			addSpeedTrapPins();
		}

		public MapItem getMapItem()
		{
			return mapItem;
		}

		/// <summary>
		/// Creates the weather item once, hidden, disabled and anchored top-right, then places it
		/// on every call. X is the client width minus the icon width minus the GPS box margin, and
		/// its width runs to the right edge. It returns the item's index in the screen's controls.
		/// </summary>
		public int addWeatherItem(Point StartPoint)
		{
			if (weatherItem == null)
			{
				weatherItem = new WeatherItem(this);
				weatherItem.TabStop = false;
				weatherItem.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				weatherItem.Visible = false;
				weatherItem.Enabled = false;
			}
			Size clientSize = screen.ClientSize;
			StartPoint.X = clientSize.Width - weatherItem.weatherIconWidth - LNScreen.gpsBoxStartLocationX;
			weatherItem.ParentSize = getClientSize();
			weatherItem.Location = StartPoint;
			weatherItem.Size = new Size(screen.ClientSize.Width - StartPoint.X, weatherItem.weatherIconHeight);
			screen.Controls.Add(weatherItem);
			return screen.Controls.IndexOf(weatherItem);
		}

		/// <summary>
		/// Redraws icons only when the item was flagged and its strip images exist. Clearing
		/// Animate afterwards means the next redraw waits for the next flag.
		/// </summary>
		public void updateWeatherIcons()
		{
			if (weatherItem != null && weatherItem.Animate)
			{
				if (weatherItem.StripImagesExist)
				{
					weatherItem.updateWeatherIcons();
					weatherItem.Animate = false;
				}
			}
		}

		/// <summary>
		/// Sizes and places the two ruler parts and always returns 1. The ruler width is 20% of the
		/// client width in landscape and 28% in portrait, but never narrower than the measured "
		/// 99.9 KM " text: a portrait width of 240 gives 67. The height follows the theme border B:
		/// with B = 4 it is (12 + 2 * (2 + 8)) * 2 + 2 * 2 = 68. The ruler sits at the bottom-left,
		/// the direction part at the bottom-right with a quarter of the height, and the weather
		/// item is hidden.
		/// </summary>
		public int addTBTRuler()
		{

			double tbtRulerWidthFactor = (screen.ClientSize.Width > screen.ClientSize.Height) ? 0.2 : 0.28;
			int width = (int)((float)screen.ClientSize.Width * tbtRulerWidthFactor);
			Image image = new System.Drawing.Bitmap(MainFSM.getInstance().ClientSize.Width, MainFSM.getInstance().ClientSize.Height);
			Graphics g = Graphics.FromImage(image);
			int measuredStringLength = g.MeasureString(" 99.9 KM ", screen.Font).ToSize().Width;
			width = Math.Max(width, measuredStringLength);
			int quaterHeight = (12 + 2 * ((int)(Theme.TBT_BORDER_WIDTH / 2f) + 8)) * 2 + (int)(Theme.TBT_BORDER_WIDTH / 2f) * 2; 
			int borderWith = Theme.TBT_BORDER_WIDTH;
			Point location = new Point(borderWith - 1, screen.ClientSize.Height - quaterHeight - borderWith);
			Size size = new Size(width, quaterHeight);

			if (tbtRuler == null)
			{
				tbtRuler = new TbtRuler(location, size);
			}
			else
			{
				tbtRuler.Location = location;
				tbtRuler.Size = size;
			}

			int directionItemWidth = width;
			int directionItemHeight = screen.ClientSize.Height / 4;
			Point rulerDirectionLocation = new Point(screen.ClientSize.Width - directionItemWidth - 1, screen.ClientSize.Height - directionItemHeight - 1);
			Size DirectionSize = new Size(directionItemWidth, directionItemHeight);
			if (tbtRulerDirection == null)
			{
				tbtRulerDirection = new TbtRulerDirection(rulerDirectionLocation, DirectionSize);
			}
			else
			{
				tbtRulerDirection.Location = rulerDirectionLocation;
				tbtRulerDirection.Size = DirectionSize;
			}
			if (weatherItem != null)
			{
				setVisibleWeatherItem(false);
			}
			return 1;
		}

		/// <summary>
		/// Both ruler parts are hidden while the shortcut menu is open and shown again when it
		/// closes.
		/// </summary>
		public void ShowHideTBTRuler()
		{
			if (tbtRuler != null)
			{
				tbtRuler.Visible = !ShortcutMenuItem.getInstance().Open; 
			}
			if (tbtRulerDirection != null)
			{
				tbtRulerDirection.Visible = !ShortcutMenuItem.getInstance().Open;
			}
		}

		/// <summary>
		/// Returns -1 unless both ruler parts exist. Otherwise it drops both references, makes the
		/// weather item visible when the feature check is not -1 (the next animate tick hides it
		/// again if getIsDisplayWeatherCondition is false), repaints and returns 1.
		/// </summary>
		public int removeTBTRuler()
		{
			if (tbtRuler == null || tbtRulerDirection == null)
			{
				return -1;
			}
			else
			{
				tbtRuler = null;
				tbtRulerDirection = null;
            
				if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_WEATHER) != -1)
				{
					setVisibleWeatherItem(true);
				}

				mapItem.PaintMapItem();
				return 1;
			}
		}

		public override bool addTopComponents()
		{
			// Adds the progress bar and GPS picture box ahead of the map controls, and always
			// returns false.
			screen.Controls.Add(screen.progressBar);
			screen.buildGpsPictureBox();
			return false;
		}

		/// <summary>
		/// The map fills the client area from StartPoint to the right and bottom edges. It is
		/// created once and given the current map on later builds, then added to the screen's
		/// controls, and its control index is returned.
		/// </summary>
		public int addMapItem(Point StartPoint)
		{
			int width = screen.ClientSize.Width - StartPoint.X;
			int statusBarHeight = SystemInformation.MenuHeight;
			int height = screen.getClientHeight() - StartPoint.Y;
			bool show = true;

			if (mapItem == null)
			{
				mapItem = new MapItem(mainForm, dataManager.getMap(), width, height, show, screen.GpsStateIcon, this);
			}
			else
			{
				mapItem.updateMap(dataManager.getMap(), width, height, show, false);
			}
			mapItem.Location = StartPoint;
			mapItem.Size = new Size(width, height);
			screen.Controls.Add(mapItem);
			return screen.Controls.IndexOf(mapItem);
		}

		public void paintItemContent(Graphics g)
		{
			// The next-street banner is drawn only while Tbt runs, a street name is known, and the
			// map is not in 3D.
			if(dataManager.isTbtRunning() && nextStreet != null && !mapItem.getMap().isIn3DMode())
			{
				// draw background
				SolidBrush tbtComponentBgBrush = new SolidBrush(dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND);
				float drawBorderOffset = Theme.TBT_BORDER_WIDTH/2.0f;
				Pen borderPen = new Pen(dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER, drawBorderOffset);
				SolidBrush tbtFontBrush = new SolidBrush(dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.MAPSM_NEXT_STREET_BRUSH_COLOR);

				g.FillRectangle(tbtComponentBgBrush, 0, 0, screen.ClientSize.Width, screen.StartPointYTitleByClient);
                g.DrawRectangle(borderPen, (int)drawBorderOffset - 1, (int)drawBorderOffset - 1, screen.ClientSize.Width - (int)drawBorderOffset, screen.StartPointYTitleByClient - (int)drawBorderOffset);
				StringFormat sf = new StringFormat();
                                
				int screenWidth = screen.ClientSize.Width;
				int screenHeight = screen.ClientSize.Height;

				dataManager.isLanguageLTR();
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				string fullName = nextStreet;
				SizeF size = g.MeasureString(fullName, screen.Font);

				// Text starts right of the GPS icon. A name wider than that area is split by
				// paragraphString and drawn one line per row, each row as tall as the measured
				// single-line height.
				int xOffset = LNScreen.gpsBoxStartLocationX + screen.getGpsImageWidth();
				RectangleF rect = new RectangleF(xOffset, screen.getStartPointY(), screen.ClientSize.Width - xOffset, screen.StartPointYTitleByClient);
					if (size.Width > rect.Width)
					{
                        ArrayList strAL = ShortcutMenuItem.paragraphString(g, fullName, rect, screen.Font);
                        // At most two lines are drawn, as the banner holds two rows of text.
                        int max = Math.Min(strAL.Count, 2);
                        for (int i = 0; i < max; i++)
                        {
                            string str = (string)strAL[i];
                            RectangleF drawRect = new RectangleF(rect.X, rect.Y + i * (int)size.Height, rect.Width, size.Height);
                            if (!StringUtils.isEmpty(str))
                            {
                                g.DrawString(str, screen.Font, tbtFontBrush, drawRect, sf);
                            }
						}
                    }
                    else
                    {
                        g.DrawString(fullName, screen.Font, tbtFontBrush, rect, sf);
					}
                    // The brushes and pen are created on every paint, so they are disposed here to
                    // free their GDI handles.
                    tbtComponentBgBrush.Dispose();
                    borderPen.Dispose();
                    tbtFontBrush.Dispose();
                }
			// After the map paints, an open shortcut menu is told to refresh so it stays drawn
			// over the map.
			if (ShortcutMenuItem.getInstance().Open)
			{
				ShortcutMenuItem.getInstance().causeRefresh();
			}
		}

		public bool usedMouseUp(int x, int y)
		{
			return false;
		}

		public override void handleResponseFromMessage(int typeToHandle)
		{
			// Off the UI thread, the call re-enters itself through Invoke and returns. Only the
			// UI-thread pass runs the handling.
			if (screen.InvokeRequired)
			{
				LNScreen.SetHandleResponseFromMessageCallback d = new LNScreen.SetHandleResponseFromMessageCallback(handleResponseFromMessage);
				screen.Invoke(d, new object[] { typeToHandle });
				return;
			}

			switch (typeToHandle)
			{
				case MESSAGE_RESP_HANDLE_TYPE_GPS_RED:
					{
						// Resets the GPS colour-change time and the played flag before playing the
						// error, so the reception error plays again now.
						dataManager.setTimeGPSChangeFromGreenToOtherColorInMillis(0);
                        dataManager.setGpsReceptionErrorPlayed(false);
						dataManager.playCodeGpsReceptionError();
						break; 
					}
			}
			// perform parent version also - default action
			base.handleResponseFromMessage(typeToHandle);
		}

		public override void loseFocus()
		{
			// Disables the whole screen. rebuild enables it again.
			screen.Enabled = false;
		}

		/// <summary>
		/// Removes the ruler on the UI thread. When called off that thread it runs itself through
		/// Invoke and returns -1, so only a UI-thread call passes on removeTBTRuler's result.
		/// Exceptions also give -1.
		/// </summary>
		public int removeTBTRulerNotify()
		{
			try
			{
				if (screen.InvokeRequired)
				{
					RemoveTBTRulerCallback d = new RemoveTBTRulerCallback(removeTBTRulerNotify);
					screen.Invoke(d);
				}
				else
				{
					return removeTBTRuler();
				}
			}
			catch (Exception)
			{

			}
			return -1;
		}

		/// <summary>
		/// Same pattern for adding the ruler: 1 only from a direct UI-thread call that succeeds,
		/// and -1 after an Invoke or an exception.
		/// </summary>
		public int addTBTRulerNotify()
		{
			try
			{
				if (screen.InvokeRequired)
				{
					AddTBTRulerCallback d = new AddTBTRulerCallback(addTBTRulerNotify);
					screen.Invoke(d);
				}
				else
				{
					return addTBTRuler();
				}
			}
			catch (Exception)
			{

			}
			return -1;

		}

		/// <summary>
		/// Moves focus one direction step. Steps whose coordinate is null or equal to the current
		/// one are skipped, and the walk may reach -1 (source) or Length (destination). At either
		/// end it requests the adjacent page when one exists and stops, and CommNotify sets focus
		/// when that page arrives. For example, with 5 items, index 4 and no next page, a forward
		/// step focuses the destination. GPS following is then turned off.
		/// </summary>
		private void moveByStarAndPound(bool isMoveForward)
		{
			// get the current search data results (i.e. Favorites/Scratchpad/Calculated Route)
			FormattedDirectionsItem[] results = this.FormattedDirections;
			if (results != null)
			{
				// get the dest coordinate of the current focused item
				Coord focusedFormattedItemCoord = this.getFormattedDirectionCoord(formattedDirectionsIndex);

				// map focus to the next formatted direction item if possible
				// if the focus is moved to the last item, check for fetching results
				int maxFormattedDirectionResult = results.Length;
				if (isMoveForward)
				{
					for (int curResult = formattedDirectionsIndex + 1; curResult <= maxFormattedDirectionResult; curResult++)
					{
						// fetch next batch of results (if the option is available)
						if (curResult >= maxFormattedDirectionResult && this.hasNextResults())
						{
							dataManager.addNewRouteRequest(dataManager.sourceGeoItem, dataManager.destGeoItem, false, ProviderData.StatusType.STATUS_NEXT);
							break;
						}

						// get next item coord of the current result
						Coord nextFormattedDirectionCoord = getFormattedDirectionCoord(curResult);

						// validate the next coord is not NULL or coupled and map focus to the new item
						if (nextFormattedDirectionCoord != null && !nextFormattedDirectionCoord.Equals(focusedFormattedItemCoord))
						{
							formattedDirectionsIndex = curResult;
							mapItem.getMap().smoothJumpTo(nextFormattedDirectionCoord);
							mapItem.getMap().setNextDrivingDirectionJunction(nextFormattedDirectionCoord);
							break;
						}
					}
				}
				else
				{
					for (int curResult = formattedDirectionsIndex - 1; curResult >= -1; curResult--)
					{
						// fetch previous batch of results (if the option is available)
						if (curResult < 0 && this.hasPreviousResults())
						{
							dataManager.addNewRouteRequest(dataManager.sourceGeoItem, dataManager.destGeoItem, false, ProviderData.StatusType.STATUS_PREV);
							break;
						}

						// get next item coord of the current result
						Coord prevFormattedDirectionCoord = getFormattedDirectionCoord(curResult);

						// validate the next coord is not NULL or coupled and map focus to the new item
						if (prevFormattedDirectionCoord != null && !prevFormattedDirectionCoord.Equals(focusedFormattedItemCoord))
						{
							formattedDirectionsIndex = curResult;
							mapItem.getMap().smoothJumpTo(prevFormattedDirectionCoord);
							mapItem.getMap().setNextDrivingDirectionJunction(prevFormattedDirectionCoord);
							break;
						}
					}
				}

				mapItem.getMap().setCenterByGps(false);
			}
		}

		#region formatted directions member
		/// <summary>
		/// Returns the captured route results only when they are a FormattedDirectionsItem array,
		/// and null otherwise. Other code uses null here to mean there is no route direction list.
		/// </summary>
		private FormattedDirectionsItem[] FormattedDirections
		{
			get
			{
				// return the last last data items of the route data search score board as a list of formatted directions
				if (lastRouteSearchData == null ||
						lastRouteSearchData.getResultList() == null ||
						!(lastRouteSearchData.getResultList() is FormattedDirectionsItem[]))
				{
					return null;
				}
				return (FormattedDirectionsItem[])lastRouteSearchData.getResultList();
			}
		}

		/// <summary>
		/// Determines whether there are previous results.
		/// </summary>
		/// <returns></returns>
		private bool hasPreviousResults()
		{
			bool hasPrevious = false;
			if (this.FormattedDirections != null)
			{
				// Earlier pages exist when this page does not start at 0.
				hasPrevious = lastRouteSearchData != null && lastRouteSearchData.getFrom() > 0;
			}
			return hasPrevious;
		}
		
		/// <summary>
		/// Determines whether there are next results.
		/// </summary>
		/// <returns></returns>
		private bool hasNextResults()
		{
			bool hasNext = false;
			if (this.FormattedDirections != null)
			{
				// Later pages exist when this page's start plus its length is still below the
				// total. With start 20, 10 items and total 35, 30 < 35, so there is a next page.
				hasNext = lastRouteSearchData != null && (lastRouteSearchData.getFromRunningIndex() + this.FormattedDirections.Length) < lastRouteSearchData.getTotal();
			}
			return hasNext;
		}

		/// <summary>
		/// Syncs focus with the route result selected elsewhere. It finds that result's position by
		/// reference in FormattedDirections, stores it as formattedDirectionsIndex, and marks its
		/// coordinate as the next junction. It does nothing while Tbt runs.
		/// </summary>
		private void addFormattedDirections()
		{
			if (dataManager.isTbtRunning())
			{
				return;
			}

			object resultObject;
			FormattedDirectionsItem selectedResult = null;

			// get the search data score board items and character (if active)
			FormattedDirectionsItem[] results = this.FormattedDirections;

			if (results != null)
			{
				// get currently selected result
				resultObject = results.GetValue(dataManager.SelectedRouteResultIndex);

				// check that the result is valid
				if ((resultObject != null) && (resultObject is FormattedDirectionsItem))
				{
					selectedResult = (FormattedDirectionsItem)resultObject;
					for (int i = 0; i < results.Length; i++)
					{
						if (selectedResult == results[i])
						{
							formattedDirectionsIndex = i;
                            savedFormattedDirectionCoord = this.getFormattedDirectionCoord(formattedDirectionsIndex);
							break;
						}
					}

					mapItem.getMap().setNextDrivingDirectionJunction(selectedResult.getCord());
				}
			}
		}

		/// <summary>
		/// Maps a focus index to a point: 0 to Length - 1 give direction coordinates, Length gives
		/// the destination, -1 gives the source, and anything else gives null.
		/// </summary>
		private Coord getFormattedDirectionCoord(int index)
		{
			FormattedDirectionsItem[] results = this.FormattedDirections;
			int nResults = results.Length;
			if (results != null)
			{
				if (index >= 0 && index < nResults)
				{
					return results[index].getCord();
				}
				else if (index == nResults)
				{
					GeoItem destGeoItem = dataManager.destGeoItem;
					if (destGeoItem != null)
					{
						return destGeoItem.getCoordinate();
					}
				}
				else if (index == -1)
				{
					GeoItem sourceGeoItem = dataManager.sourceGeoItem;
					if (sourceGeoItem != null)
					{
						return sourceGeoItem.getCoordinate();
					}
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Before leaving, the focus index is clamped to a real direction (-1 becomes 0, Length
		/// becomes Length - 1) and stored as the selected route result, which
		/// addFormattedDirections reads on the next activation. An open shortcut menu is closed.
		/// </summary>
		public override bool finalizeScreen(DataManager dm)
		{
			// replace the last formatted direction index
			FormattedDirectionsItem[] results = this.FormattedDirections;
			if (results != null)
			{
				int nResults = results.Length;
				if (formattedDirectionsIndex < 0)
				{
					formattedDirectionsIndex = 0;
				}
				else if (formattedDirectionsIndex >= nResults)
				{
					formattedDirectionsIndex = nResults - 1;
				}
				dm.SelectedRouteResultIndex = formattedDirectionsIndex;
			}
			ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
			if (shortcutMenu != null && shortcutMenu.Open)
			{
				shortcutMenu.updateShortcutMenuStatus(false, true);
				mapItem.Focus();
			}
			return base.finalizeScreen(dm);
		}

		public override bool callAnimate()
		{
			bool result = false;
			result = base.callAnimate();
			return result;
		}

		/// <summary>
		/// Clears the map's next-junction marker.
		/// </summary>
		public void clearRouteFDI()
		{
			mapItem.getMap().nextDrivingDirectionJunction = null;
		}

		// update content of latlon coordiante container on Set View state
		public void updateMapCenterLatLonPosition()
		{
			try
			{

				if (mapCenterLatLonContainer == null)
				{
					return;
				}
				if (mapCenterLatLonContainer.InvokeRequired)
				{
					LNScreen.SetRebuildScreenCallback SetRebuildScreen = new LNScreen.SetRebuildScreenCallback(updateMapCenterLatLonPosition);
					screen.Invoke(SetRebuildScreen);
				}
				else
				{
					// X is centred between the GPS icon and the weather item. Y follows the
					// weather item when it exists, and otherwise the box keeps its current Y.
					Size labelSize = calculateMapCenterLatLonSize(latLonLabelFont);
					int xPositionMapCenterLatLon = calculateMapCenterLatLonPositionX(labelSize.Width);
					if (weatherItem != null)
					{
						mapCenterLatLonContainer.Location = new Point(xPositionMapCenterLatLon, weatherItem.Location.Y);
					}
					else
					{
						mapCenterLatLonContainer.Location = new Point(xPositionMapCenterLatLon, mapCenterLatLonContainer.Location.Y);
					}

					string[] mapCenter = convertMapCenterUTM_To_LatLon();
					mapCenterLatLabel.Text = mapCenter[0]; 
					mapCenterLonLabel.Text = mapCenter[1]; 
					mapCenterLatLabel.Refresh();
					mapCenterLonLabel.Refresh();
					// The box is brought to the front after the update, and focus goes back to the
					// map, or to the shortcut menu when that menu is open.
					mapCenterLatLonContainer.BringToFront();
					mapItem.Focus();
					if (ShortcutMenuItem.getInstance().Open)
					{
						ShortcutMenuItem.getInstance().Focus();
					}
				}
			}
			catch (Exception)
			{

			}
		}

		private string[] convertMapCenterUTM_To_LatLon()
		{
			// Stores a copy of the centre being converted, so UpdateNotify can skip relabelling
			// until the map moves.
			previousMapCenter = new Coord(mapItem.getMap().getMapCenter());

			string[] currLatLon = LocationConverter.getCurrLatitudeLongitude(true, mapItem.getMap().getMapCenter());

			currLatLon[0] = " LAT: " + currLatLon[0];
			currLatLon[1] = " LON: " + currLatLon[1];
			return currLatLon;
		}

		private Size calculateMapCenterLatLonSize(Font labelFont)
		{
			
			Graphics graphics = screen.CreateGraphics();
			// Both prefixed templates are measured. The width is the larger of the two and the
			// height is that of one line.
			SizeF latBgSize = graphics.MeasureString(" LAT: " + MAX_LAT_LON, labelFont);

			SizeF lonBgSize = graphics.MeasureString(" LON: " + MAX_LAT_LON, labelFont);

			return new Size(Math.Max((int)latBgSize.Width, (int)lonBgSize.Width), (int)lonBgSize.Height);
		}

		/// <summary>
		/// Centres the label between the end of the GPS icon and the weather item's left edge. With
		/// the icon ending at 40, the weather item at 200 and a label 100 wide, the midpoint is 120
		/// and X is 70. Without a weather item, the label is centred on the client width.
		/// </summary>
		private int calculateMapCenterLatLonPositionX(int labelWidth)
		{
			int xPositionMapCenterLatLon = 0;
			Size clientSize = screen.ClientSize;
			xPositionMapCenterLatLon = clientSize.Width / 2;
			

			if (weatherItem != null)
			{
				// Finding how much space there is between the bugbar and the weatherIcon (width)
				// Placing the map center position at the middle of that
				int weatherIconStart = weatherItem.Location.X;
				int gpsIconStart = 0;
				if (screen.GpsStateIcon != null)
				{
					gpsIconStart = screen.GpsStateIcon.Location.X + screen.GpsStateIcon.Size.Width;
				}

				int actualSpace = weatherIconStart - gpsIconStart;
				int xPositionOnSpace = gpsIconStart + (actualSpace / 2);
				xPositionMapCenterLatLon = xPositionOnSpace;
			}
			
			// move half of label width to the left
			xPositionMapCenterLatLon -= labelWidth / 2;
			return xPositionMapCenterLatLon;
		}

		/// <summary>
		/// Creates the coordinate box and its two labels once, and resizes them on later builds.
		/// The box is the label width plus two borders wide, and twice (label height + border) plus
		/// a gap of 1% of the client height tall: label 14, border 2 and client height 320 give 35.
		/// The second label sits one gap below the first.
		/// </summary>
		private void addMapCenterDescriptionInLatLon()
        {
            if (mapCenterLatLonContainer == null)
            {
                mapCenterLatLonContainer = new LnContainer();
                mapCenterLatLonContainer.TabStop = false;
            }

            Size labelSize = calculateMapCenterLatLonSize(latLonLabelFont);
            int xPositionMapCenterLatLon = calculateMapCenterLatLonPositionX(labelSize.Width);

            if (weatherItem != null)
            {
                mapCenterLatLonContainer.Location = new Point(xPositionMapCenterLatLon, weatherItem.Location.Y);
            }
            else
            {
                mapCenterLatLonContainer.Location = new Point(xPositionMapCenterLatLon, LNScreen.gpsBoxStartLocationY);
            }
			mapCenterLatLonContainer.BorderColor = dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.LAT_LON_ON_MAP_BORDER;
			mapCenterLatLonContainer.HasBorder = true;
			mapCenterLatLonContainer.BorderWidth = Theme.LAT_LON_ON_MAP_BORDER_WIDTH;
			Color darkGreyBG = dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.LAT_LON_ON_MAP_BACKGROUND;
			mapCenterLatLonContainer.BackColor = darkGreyBG;
			mapCenterLatLonContainer.ForeColor = dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.LAT_LON_ON_MAP_TEXT_COLOR;
            int offsetBetweenLabels = (int)(screen.ClientSize.Height * 0.01);
            mapCenterLatLonContainer.Size = new Size(labelSize.Width + 2 * mapCenterLatLonContainer.BorderWidth, (labelSize.Height + mapCenterLatLonContainer.BorderWidth) * 2 + offsetBetweenLabels);
            mapCenterLatLonContainer.HeightOnCreation = mapCenterLatLonContainer.Size.Height;
            screen.Controls.Add(mapCenterLatLonContainer);

            // latitude label positioning
            Point positionOf1stLabel = new Point(mapCenterLatLonContainer.BorderWidth, mapCenterLatLonContainer.BorderWidth);
            Size labelSizeToSet = new Size(labelSize.Width, labelSize.Height);
            if (mapCenterLatLabel == null)
            {
                LnControlProperties csP = new LnControlProperties(" ", labelSizeToSet, positionOf1stLabel, false, true, System.Drawing.ContentAlignment.TopLeft, mapCenterLatLonContainer.ForeColor);
                csP.ctrlfont = latLonLabelFont;
                int latitudeLabelIndex = screen.addNonSelectedLabel(mapCenterLatLonContainer, csP);
                mapCenterLatLabel = (LnSelectedLabel)screen.getControl(latitudeLabelIndex, mapCenterLatLonContainer);
                mapCenterLatLabel.BackColor = darkGreyBG;
                mapCenterLatLabel.DisabledFontColor = mapCenterLatLonContainer.ForeColor;
            }
            else
            {
                mapCenterLatLabel.Location = positionOf1stLabel;
                mapCenterLatLabel.Size = labelSizeToSet;
            }

            // longitude label positioning
            positionOf1stLabel.Y += offsetBetweenLabels + mapCenterLatLabel.Height;

            if (mapCenterLonLabel == null)
            {
                LnControlProperties csP = new LnControlProperties(" ", labelSizeToSet, positionOf1stLabel, false, true, System.Drawing.ContentAlignment.TopLeft, mapCenterLatLonContainer.ForeColor);
                csP.ctrlfont = latLonLabelFont;
                int longitudeLabelIndex = screen.addNonSelectedLabel(mapCenterLatLonContainer, csP);
                mapCenterLonLabel = (LnSelectedLabel)screen.getControl(longitudeLabelIndex, mapCenterLatLonContainer);
                mapCenterLonLabel.BackColor = darkGreyBG;
                mapCenterLonLabel.DisabledFontColor = mapCenterLatLonContainer.ForeColor;
            }
            else
            {
                mapCenterLonLabel.Location = positionOf1stLabel;
                mapCenterLonLabel.Size = labelSizeToSet;
            }

            // Visibility follows the same rule as elsewhere: setting 1 and Tbt not running.
            mapCenterLatLonContainer.Visible = (dataManager.userSettings.IsShowLatLonCoordinateOnMap == 1 && !dataManager.isTbtRunning());
            mapCenterLatLonContainer.BringToFront();
        }

		public override bool isScreenMoveBackOnTeaser()
		{
			return false;
		}

		/// <summary>
		/// Handles a shortcut-menu icon, then always passes it to the base handler, except for the
		/// MID_CALL path that returns early when the selected pin is outside the current page.
		/// Selected indexes are read from the shortcut menu's icon data and default to -1 when no
		/// value is stored.
		/// </summary>
		public override void handleShortcutMenuAction(string iconNameToHandle)
		{
			ShortcutMenuItem shortcutMenuItem = ShortcutMenuItem.getInstance();
			string topBarIconName = shortcutMenuItem.getSelectedTopBarImageName();

			switch (iconNameToHandle)
			{
				case ShortcutMenuItem.TOP_BAR_HAMBURGER:
				case ShortcutMenuItem.TOP_BAR_CLOSE:
					// Close returns focus to the map. Opening the menu recomputes its mode from
					// the current state first.
					if (iconNameToHandle == ShortcutMenuItem.TOP_BAR_CLOSE)
					{
						mapItem.Focus();
					}
					else
					{
						shortcutMenuItem.checkToUpdateShortcutMenu(getShortcutMenuMode(), getScreenManagerId(), screen);
					}
					mapItem.PaintMapItem();
					UpdateMenuItemBack();
					break;
				case ShortcutMenuItem.MID_NAVIGATE:
					RealNavigation(Consts.whatSelectedItem.MIDDLE_MENU);
					break;
				case ShortcutMenuItem.MID_WEATHER:
					dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_WEATHER, getSelectedGeoItem(Consts.whatSelectedItem.MIDDLE_MENU));
					screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_WEATHER);
					break;
				case ShortcutMenuItem.MID_ADD_FAVORITE:
					AddToFavoritesStart(true, Consts.whatSelectedItem.MIDDLE_MENU);
					break;
				// Setting the source keeps the map and closes the menu. Setting the destination
				// opens the route screen.
				case ShortcutMenuItem.MID_SRC:
					dataManager.sourceGeoItem = getSelectedGeoItem(Consts.whatSelectedItem.MIDDLE_MENU);
					addRoutePin(Consts.START_FLAG);
					ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false, true);
					break;
				case ShortcutMenuItem.MID_DST:
					dataManager.destGeoItem = getSelectedGeoItem(Consts.whatSelectedItem.MIDDLE_MENU);
					addRoutePin(Consts.END_FLAG);
					screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE);
					break;
					// Dials the phone field of the selected pin or favourite when it has one. The
					// pin path uses the same page arithmetic as getSelectedGeoItem, and a
					// selection outside the current page returns at once, skipping the base
					// handler.
					case ShortcutMenuItem.MID_CALL:
						{
							string newStr = ShortcutMenuItem.getInstance().getSelectedTopBarImageName();
							string phone = "";

							PoiItem poiItem = null;
							switch (newStr)
							{
								case ShortcutMenuItem.TOP_BAR_PINS:
									{
										int cnt = -1;
										object object_cntPin = shortcutMenuItem.getIconData(ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX);
										if (object_cntPin != null)
										{
											cnt = (int)object_cntPin;
										}
										ProviderData dm = (ProviderData)dataManager.getLastSearchData();
										DataItem[] results = dm.getResultList();

										int from = dm.getFrom();
										int to = dm.getTo();
										int totalNum = results != null ? results.Length : 0;
										// With no results totalNum is 0 and the page is taken
										// as 0.
										int numPage = totalNum > 0 ? cnt / totalNum : 0;

										if ((totalNum > 0) && (cnt >= from) && (cnt < (to + 1)))
										{

											int localIndex = cnt - (numPage * totalNum);
											poiItem = (PoiItem)results[localIndex];
										}
										else
										{
											return;
										}
										break;
									}
								case ShortcutMenuItem.TOP_BAR_FAVORITES:
									{
										int cnt = -1;
										object object_cntFav = shortcutMenuItem.getIconData(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX);
										if (object_cntFav != null)
										{
											cnt = (int)object_cntFav;
										}
										AmazeDataObject[] favorites = StorageManager.getInstance().getFavorites();
										int totalInFavorite = (favorites != null) ? favorites.Length : 0;
										if (cnt > -1 && cnt < totalInFavorite)
										{
											poiItem = (PoiItem)favorites[cnt].getObject();
										}
									}
									break;
							}
							if (poiItem != null)
							{
								phone = poiItem.getField(DataItem.FIELD_PHONE);
								if (phone.Length > 0)
								{
									PlatformRequest.MakeCall(StringUtils.fixNumber(phone, 3));
								}
							}
							break;
						}
				// Opens the details screen for the selected entry. Favourites store the index for
				// FavoritesScreenManager, and pins store the page-local index (selection minus
				// page start). The index is also saved under the more-info key, which the
				// icon-click handlers check.
				case ShortcutMenuItem.MID_OPEN_PAGE:
					{
						bool isFavorite = false;
						int cnt = -1;
						object object_cnt = shortcutMenuItem.getIconData(topBarIconName + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX);
						if (object_cnt != null)
						{
							cnt = (int)object_cnt;
						}
						switch (topBarIconName)
						{
							case ShortcutMenuItem.TOP_BAR_FAVORITES:
								{
									isFavorite = true;
									if (cnt > -1)
									{
										FavoritesScreenManager.selectedIndex = cnt;
									}
									break;
								}
							case ShortcutMenuItem.TOP_BAR_PINS:
								{
									if (cnt > -1)
									{
										ProviderData dm = (ProviderData)dataManager.getLastSearchData();
										int from = dm.getFrom();
										dataManager.SelectedResultIndex = (cnt - from);
									}
									break;
								}
						}
						if (cnt > -1)
						{
							shortcutMenuItem.addIconData(topBarIconName + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_FOR_MORE_INFO_SUFFIX, cnt);
							screen.switchToNextScreen(isFavorite ? MainFSM.SCREENS.SCREEN_DISP_FAV_96 : MainFSM.SCREENS.SCREEN_DISP_96, true);
						}
						break;
					}


				// Requests the adjacent page with SEARCH_PREV when the current page does not start
				// at 0. The flag makes CommNotify select the last result of the returned page, and
				// the menu shows that it is waiting.
				case ShortcutMenuItem.NEXT_PINS:
					{

						if (topBarIconName != ShortcutMenuItem.TOP_BAR_PINS)
						{
							break;
						}

						ProviderData oldData = dataManager.lastSearchData;
						int count = oldData.getFrom();
						if (count <= 0)
						{
							break;
						}
						dataManager.addNewSearchRequest(oldData.getSearchQuery(), DataManager.SEARCH_PREV, oldData.getPoiMode(), oldData.getProviderId());
						isLastPinsActionLeft = true;
						shortcutMenuItem.WaitingForPinsResponse = true;
						mapItem.PaintMapItem();
						break;
					}
				// Requests the adjacent page with SEARCH_RESULT_FROM_SERVER when start plus
				// AMOUNT_OF_ICONS_IN_PAGE is below the total, and the first result of the returned
				// page is then selected.
				case ShortcutMenuItem.PREV_PINS:
					{
						if (topBarIconName != ShortcutMenuItem.TOP_BAR_PINS)
						{
							break;
						}
						ProviderData oldData = dataManager.lastSearchData;
						int totals = oldData.getTotal();
						int count = oldData.getFrom() + ShortcutMenuItem.AMOUNT_OF_ICONS_IN_PAGE;
						if (count >= totals)
						{
							break;
						}
						dataManager.addNewSearchRequest(oldData.getSearchQuery(), DataManager.SEARCH_RESULT_FROM_SERVER, oldData.getPoiMode(), oldData.getProviderId());
						isLastPinsActionLeft = false;
						shortcutMenuItem.WaitingForPinsResponse = true;
						mapItem.PaintMapItem();
						break;
					}
				case ShortcutMenuItem.FORMATTED_DIRECTIONS_STAR:
					{
						moveByStarAndPound(false);
						break;
					}
				case ShortcutMenuItem.FORMATTED_DIRECTIONS_POUND:
					{
						moveByStarAndPound(true);
						break;
					}
				case ShortcutMenuItem.TOP_BAR_FAVORITES:
				case ShortcutMenuItem.TOP_BAR_PINS:
					{
						mapItem.PaintMapItem();
						break;
					}
				// A favourite icon click jumps the map to it when nothing was clicked before or a
				// different favourite was last jumped to, and records it. Clicking the same
				// favourite again, or a favourite whose coordinate is invalid, clears the
				// more-info index and fires the item action instead, provided the coordinate is
				// not empty.
				case (ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX):
					{
						int cntFav = -1;
						int lastIndForJump = -1;
						int lastIndForMoreInfo = -1;
						object object_cntFav = shortcutMenuItem.getIconData(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX);
						object object_lastIndForJump = shortcutMenuItem.getIconData(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_CLICKED_SUFFIX);
						object object_lastIndForMoreInfo = shortcutMenuItem.getIconData(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_FOR_MORE_INFO_SUFFIX);
						if (object_cntFav != null)
						{
							cntFav = (int)object_cntFav;
						}
						if (object_lastIndForJump != null)
						{
							lastIndForJump = (int)object_lastIndForJump;
						}
						if (object_lastIndForMoreInfo != null)
						{
							lastIndForMoreInfo = (int)object_lastIndForMoreInfo;
						}
						AmazeDataObject[] favoritesItems = StorageManager.getInstance().getFavorites();
						int totalInFavorite = (favoritesItems != null) ? favoritesItems.Length : 0;
						if (cntFav > -1 && cntFav < totalInFavorite)
						{
							Coord favoriteCoord = ((GeoItem)favoritesItems[cntFav].getObject()).getCoordinate();
							bool fCoordValid = favoriteCoord.isValid();
							if ((lastIndForJump == -1 && lastIndForMoreInfo == -1) || (lastIndForJump > -1 && cntFav != lastIndForJump))
							{
								if (fCoordValid)
								{
									mapItem.getMap().smoothJumpTo(favoriteCoord);
									shortcutMenuItem.addIconData(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_CLICKED_SUFFIX, cntFav);
									shortcutMenuItem.addIconData(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX, cntFav);
									break;
								}
							}
							if (!favoriteCoord.IsEmpty())
							{
								shortcutMenuItem.addIconData(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_FOR_MORE_INFO_SUFFIX, -1);
								shortcutMenuItem.actionFire();
							}
						}
						break;
					}
				// Same jump-then-act pattern for result pins. On a jump the pin whose serial
				// number equals the selection + 1 becomes the selected pin, and the old selected
				// pin reverts to POI or GEO depending on whether the first result is a POI.
				case (ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX):
					{
						int cntPin = -1;
						int lastIndForJump = -1;
						int lastIndForMoreInfo = -1;
						object object_cntPin = shortcutMenuItem.getIconData(ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX);
						object object_lastIndForJump = shortcutMenuItem.getIconData(ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_CLICKED_SUFFIX);
						object object_lastIndForMoreInfo = shortcutMenuItem.getIconData(ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_FOR_MORE_INFO_SUFFIX);
						if (object_cntPin != null)
						{
							cntPin = (int)object_cntPin;
						}
						if (object_lastIndForJump != null)
						{
							lastIndForJump = (int)object_lastIndForJump;
						}
						if (object_lastIndForMoreInfo != null)
						{
							lastIndForMoreInfo = (int)object_lastIndForMoreInfo;
						}
						ProviderData dm = (ProviderData)dataManager.getLastSearchData();
						DataItem[] results = dm.getResultList();
						int from = dm.getFrom();
						int to = dm.getTo();
						int totalNum = results != null ? results.Length : 0;
						int numPage = totalNum > 0 ? cntPin / totalNum : 0;
						int localIndex = -1;
						bool pCoordValid = true;

						if ((totalNum > 0) && (cntPin >= from) && (cntPin < (to + 1)))
						{

							localIndex = cntPin - (numPage * totalNum);
							Coord pinCoord = ((GeoItem)(results[localIndex])).getCoordinate();
							pCoordValid = pinCoord.isValid();

							if ((lastIndForJump == -1 && lastIndForMoreInfo == -1) || (lastIndForJump > -1 && cntPin != lastIndForJump))
							{
								if (pCoordValid)
								{
									ArrayList itemsList = dataManager.pinItemList;

									bool isPoiSearch = false;
									try
									{
										DataItem firstPoiItem = dataManager.getLastSearchData().getResultList()[0];
										isPoiSearch = (firstPoiItem.getType() == DataItem.TYPE_POI);
									}
									catch (Exception)
									{ }
									int nItems = itemsList.Count;
									int nSelectedItemIndex = -1;
									for (int i = 0; i < nItems; i++)
									{
										try
										{
											PinnedItem pin = (PinnedItem)itemsList[i];
											int serialNumber = pin.SerialNumber;
											PinnedItem.Type pinType = pin.getPinType();
											if (serialNumber == cntPin + 1)
											{
												if (pinType == PinnedItem.Type.GEO_PIN || pinType == PinnedItem.Type.POI_PIN)
												{
													pin.setPinType(PinnedItem.Type.SELECTED_PIN);//it is precessary to mark the new one
													nSelectedItemIndex = i;
													continue;
												}
											}
											if (pin.getPinType() == PinnedItem.Type.SELECTED_PIN && serialNumber != cntPin + 1)
											{
												if (isPoiSearch)
												{
													pin.setPinType(PinnedItem.Type.POI_PIN);//it is precessary to mark the old one
												}
												else
												{
													pin.setPinType(PinnedItem.Type.GEO_PIN);
												}
											}
										}
										catch (Exception)
										{
											continue;
										}
									}

									// The newly selected pin is moved to the end of the list, the
									// same position addPins gives the selected pin.
									if (nSelectedItemIndex > -1)
									{
										PinnedItem tmp = (PinnedItem)itemsList[nSelectedItemIndex];
										itemsList.Remove(tmp);
										itemsList.Add(tmp);
									}

									dataManager.SelectedResultIndex = localIndex;
									mapItem.getMap().smoothJumpTo(pinCoord);
									mapItem.PaintMapItem();
									shortcutMenuItem.addIconData(ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_CLICKED_SUFFIX, cntPin);
									shortcutMenuItem.addIconData(ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX, cntPin);
									dataManager.SelectedResultIndex = localIndex;
									break;
								}
							}
							if (!pinCoord.IsEmpty())
							{
								shortcutMenuItem.addIconData(ShortcutMenuItem.TOP_BAR_PINS + ShortcutMenuItem.BOTTOM_INNER_BAR_LAST_INDEX_FOR_MORE_INFO_SUFFIX, -1);
								shortcutMenuItem.actionFire();
							}
						}
						break;
					}
				// Zoom from the menu applies only to the street map. It closes the legend, stops
				// the menu timer, and picks the scale possibleScales[index] from the stored zoom
				// selection.
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_ZOOM_KEY:
					{
						// change mode to map only when in street mode, after change scale
						if (dataManager.getMap().getMapType() != DataManager.MAP_TYPE_STREETS)
						{
							break;
						}

						// Enable the closing of the RTTI item, mouseup.
						if (rttiItem != null && rttiItem.Visible)
						{
							rttiItem.Visible = false;
							rttiItem = null;
							mapItem.Focus();
							screen.Refresh();
							UpdateMenuItemBack();
						}

						shortcutMenuItem.timerStop();
						int index = (int)shortcutMenuItem.getIconData(ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_ZOOM_KEY_SELECTED_VALUE_SUFFIX);
						if (index > -1)
						{
							shortcutMenuItem.updateShortcutMenuStatus(false, false);
							mapItem.Focus();
							mapItem.getMap().changeScale(dataManager.possibleScales[index], DataManager.MAP_TYPE_STREETS);
							mapItem.PaintMapItem();
							ShowHideTBTRuler();
							UpdateMenuItemBack();
						}
						break;
					}
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_VECTOR:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_RASTER:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_AERIAL:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_HYBRID:
					{
						int type = -1;
						int scale = -1;
						switch (iconNameToHandle)
						{
							case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_VECTOR:
								type = DataManager.MAP_TYPE_STREETS;
								break;
							case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_AERIAL:
								type = DataManager.MAP_TYPE_AERIAL;
								break;
							case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_HYBRID:
								type = DataManager.MAP_TYPE_HYBRID;
								break;
							case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_RASTER:
								{
									// When the raster check fails, the teaser is shown and type
									// stays -1, so the menu closes without any map change.
									if (dataManager.isFunctionalitySupported(StorageManager.FS_MAP_RASTER) != DataManager.ALLOWED)
									{
										addTeaserMessage();
										break;
									}
									scale = Map.SCALE_1000 * 50;
									type = DataManager.MAP_TYPE_RASTER;
									break;
								}
						}

						shortcutMenuItem.updateShortcutMenuStatus(false, false);
						mapItem.Focus();
						if (type != -1)
						{
							openMapScreen(scale, type, getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
						}
						UpdateMenuItemBack();
						break;
					}
				// Sets the navigation mode index (0, 1 or 2) and whether head-up is used, then
				// follows GPS. With no GPS fix, no running Tbt and no GPS following, a GPS message
				// is shown first, but the mode is still applied.
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_HEADUP:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_ROTATE:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_3D:
					{
						int index = -1;
						bool isHeadUp = false;

						LNLocationProvider.GpsStatuses gpsStatus = dataManager.getGpsStatus();
						if (!dataManager.isTbtRunning() && gpsStatus != LNLocationProvider.GpsStatuses.GPS_OK && gpsStatus != LNLocationProvider.GpsStatuses.GPS_DEMO_OK && !dataManager.getMap().isCenterByGps())
						{
							shortcutMenuItem.updateShortcutMenuStatus(false, false);
							mapItem.Focus();
							UpdateMenuItemBack();
							if (gpsStatus == LNLocationProvider.GpsStatuses.GPS_NO_SATTELITES)
							{
								screen.setMessage(AmazeDictionary.get("WGPSForMapCenter"), (int)ScreenMsgManager.Type.INFO, null, new AmazeDataObject(AmazeDictionary.get("BOk"), (int)ScreenMsgManager.Buttons.CANCEL), screenManagerId);
							}
							else
							{
								gpsMessage();
							}
						}

						switch (iconNameToHandle)
						{
							case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_3D:
								{
									index = 2;
									isHeadUp = true;
									break;
								}
							case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_ROTATE:
								{
									index = 1;
									isHeadUp = true;
									break;
								}
							case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_HEADUP:
								{
									index = 0;
									isHeadUp = false;
									break;
								}
							default:
								{
									index = -1;
									isHeadUp = false;
									break;
								}
						}
						dataManager.userSettings.MapNavigationMode = index;
						if (index > -1)
						{
							setHeadUp(isHeadUp);
							gpsOnChanges(true);
							shortcutMenuItem.updateShortcutMenuStatus(false, false);
							mapItem.Focus();
							mapItem.PaintMapItem();
							UpdateMenuItemBack();
						}
						break;
					}
				// Toggles GPS following, then recomputes the menu mode, which differs between
				// following and free map.
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_GPS:
					{
						shortcutMenuItem.updateShortcutMenuStatus(false, false);
						mapItem.Focus();
						UpdateMenuItemBack();
						mapCenterOnGps();
						shortcutMenuItem.checkToUpdateShortcutMenu(getShortcutMenuMode(), getScreenManagerId(), screen);
						break;
					}
				// These actions are carried out by the base handler. Here only the back label is
				// refreshed.
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_REPORT_FIXED:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_REPORT_FIXED_REVERSE:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE_REVERSE:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_REPORT_CLEAN:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_RECALCULATE_ROUTE:
				case ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_DEMO_NAVIGATE:
					{
						UpdateMenuItemBack();
						break;
					}
				default:
					{
						break;
					}
			}
			base.handleShortcutMenuAction(iconNameToHandle);
		}

		/// <summary>
		/// Chooses the shortcut menu mode in priority order: demo navigation, then GPS following or
		/// running Tbt (with walking variants), then a route direction list, then non-weather
		/// search results, then the plain map. Each choice has a street and an aerial form, picked
		/// by map type. A first result that is not a PoiItem or is missing leaves the weather check
		/// false.
		/// </summary>
		public override ShortcutMenuItem.ShortcutMenuMode getShortcutMenuMode()
		{
			bool isStreet = (mapItem.getMap().getMapType() == DataManager.MAP_TYPE_STREETS);

			ShortcutMenuItem.ShortcutMenuMode menuMode = ShortcutMenuItem.ShortcutMenuMode.MODE_NONE;
			ProviderData providerData = dataManager.getLastSearchData();
			DataItem[] results = null;
			bool isWeatherSearchData = false;
			if (providerData != null)
			{
				results = providerData.getResultList();
				try
				{
					PoiItem poiItem = (PoiItem)results[0];
					if ((poiItem != null) && (poiItem.isWeatherItem))
					{
						isWeatherSearchData = true;
					}
				}
				catch (Exception)
				{

				}
			}
			if (dataManager.isNavigationInDemoMode())
			{
				menuMode = isStreet ? ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_STREET_DEMO : 
								ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_AERIAL_DEMO;
			}
			else if (mapItem.getMap().isCenterByGps() || dataManager.isTbtRunning())
			{
				if (dataManager.isTbtRunning() && dataManager.userSettings.RouteType == DataManager.ROUTE_TYPE_WALKING)
				{
					menuMode = isStreet ? ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_STREET_DEMO_WALK : 
					                      ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_AERIAL_DEMO_WALK;
				}
				else
				{
					menuMode = isStreet ? ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_STREET_GPS : 
					                      ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_AERIAL_GPS;
				}
			}
			else if (this.FormattedDirections != null)
			{
				// With a direction list, the TBT mode needs non-empty route results and non-empty,
				// non-weather search results. Otherwise the FULL mode is used.
				if ((dataManager.getLastRouteSearchData() != null) && (dataManager.getLastRouteSearchData().getResultList() != null)
						&& (dataManager.getLastRouteSearchData().getResultList().Length > 0)
						&& (!isWeatherSearchData)
						&& (results != null)
						&& (results.Length > 0))
				{
					menuMode = isStreet ? ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_STREET_TBT : 
					                      ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_AERIAL_TBT;
				}
				else
				{
					menuMode = isStreet ? ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_STREET_FULL :
					                      ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_AERIAL_FULL;
				}
			}
			else if ((results != null) && results.Length > 0 && (!isWeatherSearchData))
			{
				menuMode = isStreet ? ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_STREET10 : 
				                      ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_AERIAL10;
			}
			else
			{
				menuMode = isStreet ? ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_STREET : 
				                      ShortcutMenuItem.ShortcutMenuMode.MODE_MAP_AERIAL;
			}

			return menuMode;
		}

		/// <summary>
		/// Reports every key as handled without acting on it.
		/// </summary>
		public override bool handleKeyDown(object sender, KeyEventArgs e)
		{
			return true;
		}

		/// <summary>
		/// Prepares the screen on each activation. The route data is refreshed before
		/// addFormattedDirections reads it, and the pins are rebuilt. While Tbt runs or the map
		/// follows GPS, the map jumps to the last calculated coordinate and keeps following.
		/// Otherwise following is turned off, with head-up matched in rotate or 3D mode. The ruler
		/// and shortcut menu are then updated before the base activation.
		/// </summary>
		public override void ActivateScreen()
		{
			UpdateMenuItemBack();
			ShortcutMenuItem.getInstance().painterControl = mapItem;
			relocateWeatherItemOnScreen();
			lastRouteSearchData = dataManager.getLastRouteSearchData();
			addFormattedDirections();
			addPins();

			// The local flag is true when the map should not follow GPS, so following is set to
			// its negation below.
			bool isCenterByGps = true;
			if (dataManager.isTbtRunning() ||
				dataManager.getMap().isCenterByGps())
			{
				dataManager.getMap().jumpTo(dataManager.getLastCoordForCalc());
				isCenterByGps = false;
			}
			gpsOnChanges(!isCenterByGps);
			if ((dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_ROTATE) ||
					(dataManager.userSettings.MapNavigationMode == Consts.MAP_MODE_3D))
			{
				setHeadUp(!isCenterByGps);
			}

			if (dataManager.isTbtRunning())
			{
				addTBTRulerNotify();
			}										
			else
			{
				removeTBTRulerNotify();
			}			


			ShortcutMenuItem.getInstance().checkToUpdateShortcutMenu(getShortcutMenuMode(), getScreenManagerId(), screen);
			base.ActivateScreen();
		}

		/// <summary>
		/// After the base colours, the map's sky image is updated for the mode and the map
		/// repainted, and the ruler parts are refreshed while Tbt runs.
		/// </summary>
		public override void setDayNightColors(bool isNightMode)
		{
			// Day or Night
			base.setDayNightColors(isNightMode);
			mapItem.getMap().updateSkyImage(isNightMode);
			mapItem.PaintMapItem();
			if (dataManager.isTbtRunning() && tbtRuler != null && tbtRulerDirection != null)
			{
				tbtRuler.refreshItem();
				tbtRulerDirection.refreshItem();
			}
		}

		/// <summary>
		/// Removes every control and rebuilds from scratch. The build methods reuse existing
		/// controls because their fields are still set. The screen is re-enabled, undoing
		/// loseFocus.
		/// </summary>
		public override void rebuild()
		{
			while (screen.Controls.Count > 0)
			{
				screen.Controls.RemoveAt(0);
			}
			screen.recalculateSizeDependantVariables();
			screen.addTopComponents();
			build();
			UpdateNotify(screenManagerId);
			screen.Enabled = true;
			screen.commVisible();
		}

		public override void handleRouteHasEnded()
		{
			// The cursor is shown again when a route ends, before the base handling runs.
			mapItem.setShowCursor(true);
			base.handleRouteHasEnded();
		}

	/// <summary>
	/// Signatures for the screen.Invoke calls that re-enter addTBTRulerNotify,
	/// relocateWeatherItemOnScreen and removeTBTRulerNotify on the UI thread.
	/// </summary>
	private delegate int AddTBTRulerCallback();
	private delegate bool Callback();
	private delegate int RemoveTBTRulerCallback();
	private delegate void voidCallback();
	}
}
