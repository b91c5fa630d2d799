/*
 * Builds the shared popup menu items of list screens and handles their clicks, each acting on the
 * geo item the screen has selected. Data goes to another screen by saving it with dataManager
 * under that screen's id and then switching to it. A stack of returned results on mainForm lets a
 * list screen send a chosen location back: getSelectedInMenu peeks the stack to add a menu entry,
 * and the entry's click handler pops the object, fills it and pushes it back. Adding a favorite
 * takes two calls: AddToFavoritesStart checks and stores the item and opens the nickname screen,
 * then AddToFavoritesFinish saves it and builds the result message. initMenuItems must run before
 * getSelectedInMenu or getRouteMenu, which use the items it creates.
 */
namespace com.renvavo.amaze.screens
{
    using com.renvavo.amaze.engine;
    using com.renvavo.amaze.dataitems;
    using com.renvavo.util;

    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Base screen manager holding the shared action menu items of list screens.<br>
    /// Subclasses should override function {@link initMenuItems()}
    /// with their implementation, and if needed, the handling
    /// of menu item clicking.
    /// </summary>
    public class ListActionScreenManager: LNScreenManager
    {

        public static int SET_AS_START_POINT = 5000;

        public static int SET_AS_DESTINATION = 5001;

        /// <summary>
        /// Used when there are results coming from other screens as 
        /// search results or favorites or last locations.
        /// </summary>
        protected MenuItem menuItemReturnedResult;

        protected MenuItem menuItemForecast;
        protected MenuItem menuItemAddFav;
        public MenuItem menuItemMainMenuScreen;

        /// <summary>
        /// Parent item only; getRouteMenu refills it with the source and destination items each
        /// time it is called.
        /// </summary>
        protected MenuItem menuItemRouteMenu;
        protected MenuItem menuItemSrcPoint;
        protected MenuItem menuItemDstPoint;
        protected MenuItem menuItemNavigation;
        protected MenuItem menuItemCall;
        protected MenuItem menuItemMoreInfo;
        protected MenuItem menuItemUrlToBrowseTo;

        public MenuItem menuItemBackClose;

        /// <summary>
        /// Holding the menu for the last retrieval from other screens
        /// as search results or favorites or last locations;
        /// Needed in {@link #getSelectedInMenu(MenuItem) this class}.
        /// </summary>
        private int returnedResultScreenID;

        /// <summary>
        /// Creates no menu items, so the menu fields stay null until initMenuItems runs.
        /// </summary>
        public ListActionScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId)
                : base(f, currentScreenManagerId)
        {
        }

        /// <summary>
        /// Place the menu items of the screen, into the popup(hidden) menu of this device.
        /// </summary>
        protected virtual void initMenuItems()
        {
            // Starts with empty text; getSelectedInMenu sets its text from the top of the
            // returned-result stack before adding it to a menu.
            this.menuItemReturnedResult = new MenuItem();
            this.menuItemReturnedResult.Text = ("");
            this.menuItemReturnedResult.Click += new System.EventHandler(this.menuItemReturnedResult_Click);

            this.menuItemMap = new MenuItem();
            this.menuItemMap.Text = AmazeDictionary.get("TMap");
            this.menuItemMap.Click += new System.EventHandler(this.menuItemLastMap_Click);

            this.menuItemForecast = new MenuItem();
            this.menuItemForecast.Text = AmazeDictionary.get("TRouteWthFromMap");
            this.menuItemForecast.Click += new System.EventHandler(this.menuItemForecast_Click);

            this.menuItemCall = new MenuItem();
            this.menuItemCall.Text = AmazeDictionary.get("Call");
            this.menuItemCall.Click += new System.EventHandler(this.menuItemCall_Click);

            this.menuItemUrlToBrowseTo = new MenuItem();
            this.menuItemUrlToBrowseTo.Text = AmazeDictionary.get("TagBrowseTo");
            this.menuItemUrlToBrowseTo.Click += new System.EventHandler(this.menuItemUrlToBrowseTo_Click);

            this.menuItemMoreInfo = new MenuItem();
            this.menuItemMoreInfo.Text = AmazeDictionary.get("MoreInfo");
            this.menuItemMoreInfo.Click += new System.EventHandler(this.menuItemMoreInfo_Click);

            this.menuItemAddFav = new MenuItem();
            this.menuItemAddFav.Text = AmazeDictionary.get("AddToFavorit");

            // Gets no click handler because it only holds the source and destination items as
            // children.
            this.menuItemRouteMenu = new MenuItem();
            this.menuItemRouteMenu.Text = AmazeDictionary.get("TRout");

            this.menuItemNavigation = new MenuItem();
            this.menuItemNavigation.Text = AmazeDictionary.get("Nav");
            this.menuItemNavigation.Click += new System.EventHandler(this.menuItemRealNav_Click);

            this.menuItemSrcPoint = new MenuItem();
            this.menuItemSrcPoint.Text = AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Src");
            this.menuItemSrcPoint.Click += new System.EventHandler(this.menuItemSrcPoint_Click);

            this.menuItemDstPoint = new MenuItem();
            this.menuItemDstPoint.Text = AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Dst");
            this.menuItemDstPoint.Click += new System.EventHandler(this.menuItemDstPoint_Click);

            this.menuItemMainMenuScreen = new MenuItem();
            this.menuItemMainMenuScreen.Text = AmazeDictionary.get("MMain");
            this.menuItemMainMenuScreen.Click += new System.EventHandler(this.menuItemMainMenuScr_Click);

            this.menuItemBackClose = new MenuItem();
            this.menuItemBackClose.Text = AmazeDictionary.get("BBack");
            this.menuItemBackClose.Click += new System.EventHandler(this.menuItemBackClose_Click);
        }

        /// <summary>
        /// Answers a pending return request with this screen's selected location, then goes to the
        /// screen named in the request.
        /// </summary>
        protected void menuItemReturnedResult_Click(object sender, System.EventArgs e)
        {
            // With an empty stack there is no request to answer, so a message is shown and the
            // screen stays put.
            if (mainForm.ReturnedResultStack.Count <= 0)
            {
                screen.setMessage("Bug menuItemReturnedResult_Click", 0, 2, screenManagerId, true);
                return;
            }
            // Popped here and pushed again once filled, so the same object is back on top when the
            // target screen opens.
            LogicMenuObjectAndResultLogicObject returnResultObj =
                    (LogicMenuObjectAndResultLogicObject)mainForm.ReturnedResultStack.Pop();
            // On a null selection the popped object is not pushed back, so the request leaves the
            // stack before the screen goes back.
            GeoItem geoSelectedItem = getSelectedGeoItem(Consts.whatSelectedItem.LOCATION);
            if (geoSelectedItem == null)
            {
                screen.setMessage("SelectedGeoItem is null", 0, 2, screenManagerId, true);
                screen.BackToPrevScreen();
                return;// ====================================>
            }
            returnResultObj.setSelectedGeoItem(geoSelectedItem);
            returnResultObj.OperationCode = MainFSM.SELECTED_LOCATION;
            returnResultObj.DesignatedMenu = null;
            returnResultObj.IsOverrideMenu = false;
            // if it was an operation going out from the map, this operation calls map.
            returnResultObj.PreviousScreen = getScreenManagerId();
            // this should lead us back to places it came.
            dataManager.saveScreenData(getScreenManagerId(), getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
            mainForm.ReturnedResultStack.Push(returnResultObj);
            // The target comes from BackToScreen on the request, not from this screen.
            mainForm.switchScreen(returnResultObj.BackToScreen);
        }

        protected void menuItemForecast_Click(object sender, System.EventArgs e)
        {
            // Saved under the weather screen's id before the switch, using the WEATHER selector,
            // so that screen gets the item when it opens.
            dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_WEATHER, getSelectedGeoItem(Consts.whatSelectedItem.WEATHER));
            mainForm.switchScreen(MainFSM.SCREENS.SCREEN_WEATHER);
        }

        /// <summary>
        /// If a returned result is there, add a menu item for it, so user will be able to
        /// move back to the place where the stack of return will lead him back to.
        /// Note: The result can suggest going back to the map, or populated search items.
        /// </summary>
        protected void getSelectedInMenu(MenuItem parentMenuItem)
        {
            // Peek leaves the object on the stack; menuItemReturnedResult_Click pops it later.
            if (mainForm.ReturnedResultStack.Count > 0)
            {
                // then in the menu options we'll put a link back to the result screen.
                LogicMenuObjectAndResultLogicObject retrunResultObj;
                retrunResultObj = (LogicMenuObjectAndResultLogicObject)mainForm.ReturnedResultStack.Peek();
                menuItemReturnedResult.Text = retrunResultObj.DesignatedMenu.getString();
                // The cast unboxes, so DesignatedMenu.getObject() must hold a boxed int or it
                // throws.
                returnedResultScreenID = (int)retrunResultObj.DesignatedMenu.getObject();
                parentMenuItem.MenuItems.Add(menuItemReturnedResult);
            }
        }
        /// <summary>
        /// </summary>
        /// <returns> a route menu built from Source and Destination menu options</returns>
        protected MenuItem getRouteMenu()
        {
            // Clearing first means repeated calls leave exactly the two children, not duplicates.
            menuItemRouteMenu.MenuItems.Clear();
            menuItemRouteMenu.MenuItems.Add(menuItemSrcPoint);
            menuItemRouteMenu.MenuItems.Add(menuItemDstPoint);
            return (menuItemRouteMenu);
        }

        /// <summary>
        /// Returns null here; subclasses override it to give their selected data object, which
        /// menuItemCall_Click casts to Advertisement on the sales-and-benefits screen.
        /// </summary>
        protected virtual object getSelectedDataItem()
        {
            return null;
        }

        /// <summary>
        /// Takes the phone number from field 7 of the selected Advertisement on the
        /// sales-and-benefits screen and from field 20 of the selected PoiItem on every other
        /// screen; both branches need a selection of that type.
        /// </summary>
        protected virtual void menuItemCall_Click(object sender, System.EventArgs e)
        {
            string phone;
            if (screenManagerId == MainFSM.SCREENS.SCREEN_SALES_AND_BENEFITS)
            {
                Advertisement advertisement = (Advertisement)getSelectedDataItem();
                phone = advertisement.getField(7);
            }
            else
            {
                PoiItem poiItem = (PoiItem)getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
                phone = poiItem.getField(20);
            }
            // An empty field places no call; otherwise the number goes through
            // StringUtils.fixNumber before the call.
            if (phone.Length > 0)
                PlatformRequest.MakeCall(StringUtils.fixNumber(phone, 3));
        }

        protected void menuItemUrlToBrowseTo_Click(object sender, System.EventArgs e)
        {
            // Any exception, such as a null selection or one that is not a PoiItem, is swallowed,
            // so the click then does nothing.
            try
            {
                PoiItem poiItem = (PoiItem)getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
                String url = poiItem.URLToBrowseTo;
                if (!StringUtils.isEmpty(url))
                {
                    PlatformRequest.browseToURL(url);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Clientside methods callback - after clicking on a more-info menu item.
        /// </summary>
        protected void menuItemMoreInfo_Click(object sender, System.EventArgs e)
        {
            // Opens the more-info screen with an object array of item, text and title, in three
            // cases: flag false and extensions present gives the formatted extensions; flag true
            // gives empty text; flag false with zero extensions does nothing.
            PoiItem poiItem = (PoiItem)getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
            bool isIcon = poiItem.getIsExtraDataAvailable();
            if (!isIcon && poiItem.getExtensionSize() > 0)
            {
                dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION, new object[] { poiItem, poiItem.getFormattedExtensions(false), AmazeDictionary.get("MoreInfo") });
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION);
            }
            else if (isIcon)
            {
                dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION, new object[] { poiItem, "", AmazeDictionary.get("MoreInfo") });
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION);
            }
        }

        protected virtual void menuItemRealNav_Click(System.Object sender, System.EventArgs e)
        {
            // The selection is stored as the destination before NavigationToResultItem is called.
            dataManager.destGeoItem = (getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));
            ScreenManagerHelper.NavigationToResultItem();
        }

        protected virtual void menuItemAddFav_Click(object sender, System.EventArgs e)
        {
            AddToFavoritesStart(true);
        }

        /// <summary>
        /// Uses the NO_MATTER selector; the overload below lets the caller choose it, and both end
        /// in the GeoItem overload.
        /// </summary>
        public virtual void AddToFavoritesStart(bool emptyNicknameAllowed)
        {

            AddToFavoritesStart(emptyNicknameAllowed,// ==>>
               getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER));

        }
        public virtual void AddToFavoritesStart(bool emptyNicknameAllowed, Consts.whatSelectedItem typeOfItem)
        {

            AddToFavoritesStart(emptyNicknameAllowed,// ==>>
               getSelectedGeoItem(typeOfItem));

        }

        public virtual void AddToFavoritesStart(bool emptyNickNameAllowed,
              GeoItem geoSelectedItem)
        {
            // A null item returns with no message and leaves the earlier favorite state unchanged.
            if (geoSelectedItem == null) return; // ==>>>
            // Clears the item and message from any earlier attempt so AddToFavoritesFinish cannot
            // reuse them.
            dataManager.favoriteGeoItem = (null);
            dataManager.FavoriteMessage = (null);
            // An empty nickname is never allowed for an item described as "GPSPos", whatever the
            // caller passed.
            dataManager.emptyNicknameAllowed = (
                   emptyNickNameAllowed
                   && !"GPSPos".Equals(geoSelectedItem.getSystemObjectDescription()));
            // A null error means the item may be added: it is stored and the nickname screen
            // opens; otherwise the error is shown and favoriteGeoItem stays null.
            string errMsg = mainForm.getAddToFavoritesError(geoSelectedItem);
            if (errMsg == null)
            {
                dataManager.favoriteGeoItem = (
                              geoSelectedItem);
                mainForm.switchScreen(
                              MainFSM.SCREENS.SCREEN_FAVORITE_NAME);
                return;// ==>> 
            }
            else
            {
                screen.setMessage(errMsg,
                         0,
                         2, screenManagerId, true);
            }

        }

        /// <summary>
        /// Runs after the nickname screen; FavoriteMessage holds the nickname on entry and the
        /// message to show on exit, and false means the user cancelled, so the message is cleared.
        /// </summary>
        public void AddToFavoritesFinish(bool saveGeoItem)
        {
            if (saveGeoItem)
            {
                // With empty nicknames not allowed and a null nickname, appending gives just the
                // error text and nothing is saved.
                if (!dataManager.emptyNicknameAllowed
                       && string.IsNullOrEmpty(dataManager.FavoriteMessage))
                {
                    dataManager.FavoriteMessage += AmazeDictionary.get("EFavoritNameEmpty");
                }
                else
                {
                    // Needs the favoriteGeoItem stored by AddToFavoritesStart.
                    dataManager.favoriteGeoItem.setFavoriteNick(
                               dataManager.FavoriteMessage);

                    // Items saved from a map screen get a fixed system description instead of
                    // their own.
                    if (MainFSM.getInstance().isScreenIdIsMapScreen(getScreenManagerId()))
                    {
                        dataManager.favoriteGeoItem.setSystemObjectDescription("FavoritFromMap");
                    }

                    bool stat = com.renvavo.amaze.storage.StorageManager.getInstance().addFavorite(
                               dataManager.favoriteGeoItem);

                    // For nickname "Home" the message becomes the EFavoritTheItem text, a space,
                    // "Home", a space and the success or failure text.
                    dataManager.FavoriteMessage = AmazeDictionary.get("EFavoritTheItem") + " "
                               + dataManager.FavoriteMessage;
                    if (stat)
                    {
                        dataManager.FavoriteMessage += " " + AmazeDictionary.get("EFavoritOkAdd");
                    }
                    else
                    {
                        dataManager.FavoriteMessage += " " + AmazeDictionary.get("EFavoritNotOkAdd");
                    }
                }
            }
            else
            {
                dataManager.FavoriteMessage = (null);
            }
            // Every branch ends here, so the previous screen opens whether the item was saved,
            // refused or cancelled.
            screen.BackToPrevScreen();
        }

        public override void actionOnRedGPS()
        {
            // The route request goes out only if the route source could be set from the last GPS
            // coordinate.
            if (dataManager.setRouteSourceGeoItemByLastGpsCoord())
            {
                ScreenManagerHelper.saveConfigurationSetPinsAndSendRouteRequest();
            }
        }
    }
}
