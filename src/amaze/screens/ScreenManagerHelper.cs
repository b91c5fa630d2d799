using System;
using System.Collections;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.location.api;

namespace com.renvavo.amaze.screens
{
    /// <summary>
    /// Screen logic shared by several screen managers: location choosers, route source and
    /// destination, navigation to a result, the search type lists and speed-trap reports.
    /// </summary>
    public class ScreenManagerHelper
    {
        /// <summary>
        /// Results of checkIfFieldsAreValidForNav.
        /// </summary>
        public const int NAV_CONDITIONS_OK = 0;
        public const int NAV_CONDITIONS_POINTS_MISSING = 1;
        public const int NAV_CONDITIONS_GPS_NOT_READY = 2;

        /// <summary>
        /// Search mode of a request around one coordinate (LLPManager.addPoiRequest).
        /// </summary>
        private const int POI_MODE_AROUND_COORDINATE = 2;

        /// <summary>
        /// Navigates from the GPS position to dataManager.destGeoItem. When the GPS has no fix,
        /// checkFieldSource asks the user, and actionOnRedGPS of the current screen goes on.
        /// </summary>
        public static void NavigationToResultItem()
        {
            MainFSM mainFsm = MainFSM.getInstance();
            DataManager dataManager = mainFsm.m_dataManager;
            if (dataManager.destGeoItem == null)
            {
                return;
            }
            dataManager.stopTbt();
            dataManager.IsDemo = false;
            if (checkFieldSource(dataManager, mainFsm.getCurrentScreenManager().screen, AmazeDictionary.get("GPSPos"), false, true))
            {
                saveConfigurationSetPinsAndSendRouteRequest();
            }
        }

        /// <summary>
        /// Opens the map centred on the item (GPS centring is released), at the given scale and
        /// map type; a null item keeps the current centre.
        /// </summary>
        public static void openMapScreen(int scale, int mapType, GeoItem geoItem)
        {
            MainFSM mainFsm = MainFSM.getInstance();
            DataManager dataManager = mainFsm.m_dataManager;
            if (geoItem != null && geoItem.getCoordinate() != null)
            {
                dataManager.getMap().setCenterByGps(false);
                dataManager.setMapCenter(geoItem.getCoordinate());
            }
            dataManager.getMap().changeScale(scale, mapType);
            mainFsm.switchScreen(MainFSM.SCREENS.SCREEN_MAP);
        }

        /// <summary>
        /// Makes the item the route source, with its start flag, and opens the route screen.
        /// </summary>
        public static void menuItemSrcPoint_Click(GeoItem geoItem)
        {
            DataManager dataManager = MainFSM.getInstance().m_dataManager;
            dataManager.sourceGeoItem = geoItem;
            if (geoItem != null)
            {
                setRoutePin(dataManager, geoItem, Consts.START_FLAG, PinnedItem.Type.START_ROUTE_FLAG);
            }
            MainFSM.getInstance().switchScreen(MainFSM.SCREENS.SCREEN_ROUTE);
        }

        /// <summary>
        /// Makes the item the route destination, with its end flag, and opens the route screen.
        /// </summary>
        public static void menuItemDstPoint_Click(GeoItem geoItem)
        {
            DataManager dataManager = MainFSM.getInstance().m_dataManager;
            dataManager.destGeoItem = geoItem;
            if (geoItem != null)
            {
                setRoutePin(dataManager, geoItem, Consts.END_FLAG, PinnedItem.Type.END_ROUTE_FLAG);
            }
            MainFSM.getInstance().switchScreen(MainFSM.SCREENS.SCREEN_ROUTE);
        }

        /// <summary>
        /// Replaces the pin of that type with one on the item.
        /// </summary>
        private static void setRoutePin(DataManager dataManager, GeoItem geoItem, int pinId, PinnedItem.Type type)
        {
            dataManager.removePin(type);
            dataManager.pinItemList.Add(new PinnedItem(pinId, geoItem.coord, type, 0));
        }

        /// <summary>
        /// Reads the entry chosen in a location combo. An entry that stands for a screen (address,
        /// POI, business or people listings, coordinate, favourites, last results) leaves a
        /// returned-result request on the stack and gives that screen; the GPS position or a
        /// location gives the screen manager's own id.
        /// </summary>
        public static MainFSM.SCREENS locationFieldChooser(int fieldIndex, int fieldIndication, LNScreenManager screenManager)
        {
            AmazeDataObject chosen = screenManager.screen.getItemContent(fieldIndex, screenManager.containerIndex);
            if (chosen == null || !(chosen.getObject() is int))
            {
                return screenManager.getScreenManagerId();
            }
            MainFSM.SCREENS nextScreen;
            switch ((int)chosen.getObject())
            {
                case (int)MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI:
                    nextScreen = getScreenToSwitchToForPOIorYPorWP(ProviderData.THIS_SCREEN_POI_SEARCH, screenManager);
                    break;
                case (int)MainFSM.SCREENS.SCREEN_MENU_SEARCH_YP:
                    nextScreen = getScreenToSwitchToForPOIorYPorWP(ProviderData.THIS_SCREEN_YP_SEARCH, screenManager);
                    break;
                case (int)MainFSM.SCREENS.SCREEN_MENU_SEARCH_WP:
                    nextScreen = getScreenToSwitchToForPOIorYPorWP(Consts.WP_SCREEN_ID, screenManager);
                    break;
                case (int)MainFSM.SCREENS.SCREEN_SEARCH_ADDRSS:
                case (int)MainFSM.SCREENS.SCREEN_SELECT_COORDINATE_FROM_LOCATION_COMBOBOX:
                case (int)MainFSM.SCREENS.SCREEN_FAVORITES:
                case (int)MainFSM.SCREENS.SCREEN_RESULTS_LAST:
                    nextScreen = (MainFSM.SCREENS)chosen.getObject();
                    break;
                default:
                    // MainFSM.GPS_POSITION: nothing to choose on another screen.
                    return screenManager.getScreenManagerId();
            }
            pushToStack(fieldIndication, screenManager.getScreenManagerId());
            return nextScreen;
        }

        /// <summary>
        /// With the GPS position chosen, checks that the GPS has a fix. Without one it asks to set a
        /// GPS (action 107) or to use the last known position (action 121, which runs
        /// actionOnRedGPS), and returns false. For navigation the GPS position becomes the route
        /// source. Any other choice passes.
        /// </summary>
        public static bool checkFieldSource(DataManager dataManager, LNScreen screen, string fieldValue, bool isSearch, bool isNavigation)
        {
            if (!AmazeDictionary.get("GPSPos").Equals(fieldValue))
            {
                return true;
            }
            if (dataManager.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_OK)
            {
                if (isNavigation)
                {
                    dataManager.setRouteSourceGeoItemByLastGpsCoord();
                }
                return true;
            }
            MainFSM.SCREENS screenId = MainFSM.getInstance().CurrentScreenId;
            if (string.IsNullOrEmpty(dataManager.userSettings.GpsUrl))
            {
                screen.setMessage(AmazeDictionary.get("SetGPS"), 1,
                    new AmazeDataObject(AmazeDictionary.get("BYes"), LNScreenManager.MESSAGE_RESP_HANDLE_TYPE_GPS_PROB_SWITCH),
                    new AmazeDataObject(AmazeDictionary.get("BNo"), LNScreenManager.MESSAGE_RESP_HANDLE_TYPE_NONE), screenId);
            }
            else
            {
                screen.setMessage(AmazeDictionary.get(isSearch ? "WGPSForSearch" : "WGPS"), 4,
                    new AmazeDataObject(AmazeDictionary.get("BYes"), LNScreenManager.MESSAGE_RESP_HANDLE_TYPE_BUTTON_CONFIRM_CALCULATE_BY_LAST_GPS),
                    new AmazeDataObject(AmazeDictionary.get("BNo"), LNScreenManager.MESSAGE_RESP_HANDLE_TYPE_NONE), screenId);
            }
            return false;
        }

        /// <summary>
        /// Leaves a returned-result request for the screen to come back to: the result lists offer
        /// it as a menu item and hand the chosen location back to backToScreen.
        /// </summary>
        public static void pushToStack(int fieldIndication, MainFSM.SCREENS backToScreen)
        {
            string menuText = AmazeDictionary.get("BSelect");
            if (backToScreen == MainFSM.SCREENS.SCREEN_ROUTE)
            {
                menuText = AmazeDictionary.get("SelectAs") + AmazeDictionary.get(fieldIndication == ListActionScreenManager.SET_AS_DESTINATION ? "Dst" : "Src");
            }
            MainFSM.getInstance().ReturnedResultStack.Push(new LogicMenuObjectAndResultLogicObject(
                new AmazeDataObject(menuText, (int)backToScreen), false, backToScreen, null, 0, fieldIndication));
        }

        /// <summary>
        /// Takes the route destination and source from their combos. Returns NAV_CONDITIONS_OK, or
        /// NAV_CONDITIONS_POINTS_MISSING (with a message) when either has no location or both are
        /// the same place, or NAV_CONDITIONS_GPS_NOT_READY when the source is the GPS position
        /// without a fix (see checkFieldSource). A demo starts from the last known position.
        /// </summary>
        public static int checkIfFieldsAreValidForNav(LNScreen screen, int sourceFieldIndex, int destinationFieldIndex, bool isSearch, bool isNavigation, bool isDemo, int containerIndex)
        {
            DataManager dataManager = MainFSM.getInstance().m_dataManager;
            AmazeDataObject source = screen.getItemContent(sourceFieldIndex, containerIndex);
            AmazeDataObject destination = screen.getItemContent(destinationFieldIndex, containerIndex);
            bool isSourceGps = source != null && AmazeDictionary.get("GPSPos").Equals(source.getString());
            if (!isLocation(destination) || (!isSourceGps && (!isLocation(source) || isSamePlace((GeoItem)source.getObject(), (GeoItem)destination.getObject()))))
            {
                return pointsMissing(screen);
            }
            dataManager.destGeoItem = (GeoItem)destination.getObject();
            if (!isSourceGps)
            {
                dataManager.sourceGeoItem = (GeoItem)source.getObject();
                return NAV_CONDITIONS_OK;
            }
            if (!isDemo && !checkFieldSource(dataManager, screen, source.getString(), isSearch, isNavigation))
            {
                return NAV_CONDITIONS_GPS_NOT_READY;
            }
            if (dataManager.setRouteSourceGeoItemByLastGpsCoord() && isSamePlace(dataManager.sourceGeoItem, dataManager.destGeoItem))
            {
                return pointsMissing(screen);
            }
            return NAV_CONDITIONS_OK;
        }

        private static int pointsMissing(LNScreen screen)
        {
            screen.setMessage(AmazeDictionary.get("DestAndSourceShouldBeOk"), 0, 2, MainFSM.getInstance().CurrentScreenId, true);
            return NAV_CONDITIONS_POINTS_MISSING;
        }

        private static bool isSamePlace(GeoItem source, GeoItem destination)
        {
            return source.getCoordinate().compare(destination.getCoordinate());
        }

        private static bool isLocation(AmazeDataObject comboItem)
        {
            return comboItem != null && comboItem.getObject() is GeoItem && ((GeoItem)comboItem.getObject()).getCoordinate() != null;
        }

        /// <summary>
        /// Search kind 0 (POI), 1 (business listings) or 2 (people listings). With a single search
        /// type it is chosen at once and the search screen is given, otherwise the submenu of
        /// search types.
        /// </summary>
        public static MainFSM.SCREENS getScreenToSwitchToForPOIorYPorWP(int typeOfProviderSearch, LNScreenManager screenManager)
        {
            YpPoiWpDataStructure dataStructure = screenManager.dataManager.getPoiOrYpOrWpDataStructure(typeOfProviderSearch);
            bool isSingleSearchType = dataStructure.getSupportedSearch().Count == 1;
            if (isSingleSearchType)
            {
                dataStructure.getIndex().setPoiOrYpOrWpIndex((AmazeDataObject)dataStructure.getSupportedSearch()[0]);
            }
            if (typeOfProviderSearch == ProviderData.THIS_SCREEN_POI_SEARCH)
            {
                return isSingleSearchType ? MainFSM.SCREENS.SCREEN_SEARCH_POI : MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI;
            }
            if (typeOfProviderSearch == ProviderData.THIS_SCREEN_YP_SEARCH)
            {
                return isSingleSearchType ? MainFSM.SCREENS.SCREEN_SEARCH_YP : MainFSM.SCREENS.SCREEN_MENU_SEARCH_YP;
            }
            return isSingleSearchType ? MainFSM.SCREENS.SCREEN_SEARCH_WP : MainFSM.SCREENS.SCREEN_MENU_SEARCH_WP;
        }

        /// <summary>
        /// The search kind of a search type entry built by buildSearchType, taken from the provider
        /// of its first search code.
        /// </summary>
        public static int getSearchType(AmazeDataObject searchTypeEntry)
        {
            UserSetttings userSettings = MainFSM.getInstance().m_dataManager.userSettings;
            return getSearchType(userSettings, userSettings.getPoiProviderData((int)searchTypeEntry.get(0).getObject()));
        }

        /// <summary>
        /// The POI provider is the brand's POI provider id; other providers are people listings
        /// when marked so, business listings otherwise.
        /// </summary>
        private static int getSearchType(UserSetttings userSettings, YPProviderData provider)
        {
            if (provider.getProviderID().Equals(userSettings.PoiProviderId))
            {
                return ProviderData.THIS_SCREEN_POI_SEARCH;
            }
            return provider.IsWhitePages() ? Consts.WP_SCREEN_ID : ProviderData.THIS_SCREEN_YP_SEARCH;
        }

        /// <summary>
        /// One entry per search type offered by the providers of this kind (speed-trap providers
        /// left out), in provider order: its string is the type (a dictionary key) and each child
        /// is a provider as (name, search code).
        /// </summary>
        public static ArrayList buildSearchType(int typeOfProviderSearch)
        {
            ArrayList searchTypes = new ArrayList();
            UserSetttings userSettings = MainFSM.getInstance().m_dataManager.userSettings;
            YPProviderData[] providers = userSettings.getYpProviders();
            if (providers == null)
            {
                return searchTypes;
            }
            for (int i = 0; i < providers.Length; i++)
            {
                if (providers[i].IsSpeedTrap() || getSearchType(userSettings, providers[i]) != typeOfProviderSearch)
                {
                    continue;
                }
                ProviderSearch[] searches = providers[i].getSupportedSearches();
                for (int j = 0; j < searches.Length; j++)
                {
                    AmazeDataObject searchType = null;
                    for (int k = 0; k < searchTypes.Count && searchType == null; k++)
                    {
                        if (((AmazeDataObject)searchTypes[k]).getString().Equals(searches[j].getType()))
                        {
                            searchType = (AmazeDataObject)searchTypes[k];
                        }
                    }
                    if (searchType == null)
                    {
                        searchType = new AmazeDataObject(searches[j].getType());
                        searchTypes.Add(searchType);
                    }
                    searchType.add(new AmazeDataObject(providers[i].getName(), searches[j].Code));
                }
            }
            return searchTypes;
        }

        /// <summary>
        /// Route from dataManager.sourceGeoItem to destGeoItem as navigation: sets both flags, then
        /// either shows the route settings first (they send the request) or sends it and opens the
        /// route help screen.
        /// </summary>
        public static void saveConfigurationSetPinsAndSendRouteRequest()
        {
            MainFSM mainFsm = MainFSM.getInstance();
            DataManager dataManager = mainFsm.m_dataManager;
            setRoutePin(dataManager, dataManager.sourceGeoItem, Consts.START_FLAG, PinnedItem.Type.START_ROUTE_FLAG);
            setRoutePin(dataManager, dataManager.destGeoItem, Consts.END_FLAG, PinnedItem.Type.END_ROUTE_FLAG);
            if (dataManager.userSettings.DisplayRouteSettings == 1)
            {
                mainFsm.switchScreen(MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_NAV);
            }
            else
            {
                dataManager.addNewRouteRequest(dataManager.sourceGeoItem, dataManager.destGeoItem, true);
                mainFsm.switchScreen(MainFSM.SCREENS.SCREEN_HELP_ROUTE);
            }
        }

        /// <summary>
        /// Reports a speed camera at the GPS position to the speed-trap provider: cameraType "F"
        /// fixed, "M" mobile or "C" clear, direction "Forward" or "Backward" of the heading.
        /// Needs a GPS fix. The request (code 39) goes out through the search request; the last
        /// search results and their session stay as they were.
        /// </summary>
        public static void sendRadarCameraReport(string cameraType, string direction)
        {
            MainFSM mainFsm = MainFSM.getInstance();
            DataManager dataManager = mainFsm.m_dataManager;
            LNScreen screen = mainFsm.getCurrentScreenManager().screen;
            if (dataManager.getGpsStatus() != LNLocationProvider.GpsStatuses.GPS_OK)
            {
                screen.setMessage(AmazeDictionary.get("MRadarCanNotBeReported"), 0, 2, mainFsm.CurrentScreenId, false);
                return;
            }
            PoiItem report = new PoiItem();
            report.setProviderId(dataManager.userSettings.SpeedTrapProviderId);
            report.setCoordinate(dataManager.getGpsCoord());
            report.setMajor(cameraType);
            report.setMinor(direction);
            report.setSubminor(((int)dataManager.getGpsAzimuth()).ToString());
            ProviderData lastSearchData = dataManager.getLastSearchData();
            int infoSearchMiniSessionId = dataManager.infoSearchMiniSessionId;
            dataManager.addNewSearchRequest(report, ProviderData.THIS_SCREEN_SEARCH, POI_MODE_AROUND_COORDINATE,
                dataManager.userSettings.SpeedTrapProviderId, CommRequest.REPORT_SPEED_TRAP_CODE);
            dataManager.setLastSearchData(lastSearchData);
            dataManager.infoSearchMiniSessionId = infoSearchMiniSessionId;
            screen.setMessage(AmazeDictionary.get("MRadarThankYouForReport"), 1, 2, mainFsm.CurrentScreenId, false);
        }
    }
}
