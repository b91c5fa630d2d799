/*
 * Shows the results of the last search as a list of ten rows per page, with previous and next page
 * buttons, an options soft-key menu and a context menu on each row that mirrors it. build creates
 * the menus once. UpdateNotify then rebuilds the controls and menus from the data manager's last
 * search data, or only the menus when returning to a last-results screen that is already filled. A
 * page button disables the screen, clears the menu and issues a new search request; CommNotify
 * handles the reply by calling UpdateNotify again, re-enabling the screen and refocusing the
 * remembered row. The selected row is kept in the data manager's SelectedResultIndex, counted
 * without the previous button, which setFocus adds back and getSelectedGeoItem subtracts.
 */
namespace com.renvavo.amaze.screens
{
	using Microsoft.WindowsCE.Forms;
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using com.renvavo.amaze.dataitems;
	using com.renvavo.amaze.engine;
	using com.renvavo.amaze.multimedia.image;
	using com.renvavo.infra.ui;
	using com.renvavo.util;
	using com.renvavo.amaze.uiitems;

	public class ResultScreenManager : ListActionScreenManager 
	{
		// buttons index
		private const int BUTTON_PREVIOUS_RESULT = 0;
		private const int BUTTON_NEXT_RESULT = 1;
		/// <summary>
		/// Length of fieldIndex, one slot per page button.
		/// </summary>
		private const int MAX_NUM_OF_CONTROLS = 2;

		
		/// <summary>
		/// Values passed to screen.setMessage by menuItemCoupon_Click: the update-notify value as
		/// the message type and the coupon value as the data of its OK button.
		/// </summary>
		private const int MESSAGE_RESP_HANDLE_TYPE_COUPON = 1;
		private const int MESSAGE_RESP_HANDLE_TYPE_UPDATE_NTFY = 2;
		
		/// <summary>
		/// Shared by every result row, since each row label receives it through
		/// LnControlProperties; buildContextMenu refills its items on every rebuild.
		/// </summary>
		private ContextMenu resultListContextMenu = null;
		private MenuItem menuItemOptions;
		private MenuItem menuItemFuzzy;
		private MenuItem menuItemCoupon;
		/// <summary>
		/// Set by UpdateNotify when the last search has no result list, no error text and a nonzero
		/// total; ActivateScreen shows the advertisement once and clears the flag.
		/// </summary>
		private bool showAdvertisement = false;
		
		// context menu items
		private MenuItem contextMenuItemFuzzy;
		/// <summary>
		/// Its text is replaced in buildContextMenu by the menu text of the top entry of the main
		/// form's returned-result stack.
		/// </summary>
		private MenuItem contextMenuItemReturnedResult;
		private MenuItem contextMenuItemNavigation;
		protected MenuItem contextMenuItemMap;
		private MenuItem contextMenuItemForecast;
		private MenuItem contextMenuItemAddFav;
		/// <summary>
		/// A submenu holder with no Click handler; getContextRouteMenu refills it with the source
		/// and destination items.
		/// </summary>
		private MenuItem contextMenuItemRouteMenu;
		private MenuItem contextMenuItemSrcPoint;
		private MenuItem contextMenuItemDstPoint;
		private MenuItem contextMenuItemCall;
		private MenuItem contextMenuItemMoreInfo;
		private MenuItem contextMenuItemCoupon;
		
		private MenuItem contextMenuItemUrlToBrowseTo;

		// container index of previuos and next buttons
		private int[] fieldIndex = null;

		/// <summary>
		/// True while the last reply is the city-choice case detected in UpdateNotify; the menu
		/// builders then put the city-selection item first instead of the usual selected-item
		/// entries.
		/// </summary>
		private bool isFuzzy = false;
		/// <summary>
		/// Create a new instance of the ResultScreen class
		/// </summary>
		public ResultScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base (f, currentScreenManagerId)
		{
			// Control buttons init
			this.fieldIndex = new int[MAX_NUM_OF_CONTROLS];
			// -1 marks a page button that is not on screen; hasFilledControls, setFocus and
			// getSelectedGeoItem all test for it.
			for(int i =0;i<fieldIndex.Length;i++)
				this.fieldIndex[i] = -1;

			initHelpData(this.screenManagerId);
		}
		
		/// <summary>
		/// Counts the container as one and stops at the first page button found, so the result is
		/// true when a list container or at least one page button exists. UpdateNotify uses it to
		/// decide whether a last-results screen can be reused without rebuilding its controls.
		/// </summary>
		private bool hasFilledControls()
		{
			int count = this.containerIndex == Consts.NO_CONTAINER_INDEX ? 0 : 1;
			for(int i =0;i<fieldIndex.Length;i++)
				if (this.fieldIndex[i] != -1)
				{
					count++;
					break;
				}
			return count > 0;
		}
		/// <summary>
		/// Build the screen with all the controls and handlers.
		/// </summary>
		public override LNScreen build()
		{
			this.screen.Name = AmazeDictionary.get("Rslts");
			this.screen.Title = this.screen.Name;
			
			// mainMenu1 is created by initMenuItems, so the menus are built only on the first
			// call; later calls only reset the name and title.
			if (this.mainMenu1 == null)
			{
				initMenuItems();
				// Must follow initMenuItems, because every context item copies the Text of its
				// soft-key counterpart, including the city-selection item created there.
				initContextMenuItems();
			}
			return screen;
		}

		protected override void initMenuItems()
		{
			// Runs first, because the lines below use inherited items such as menuItemAddFav,
			// which must exist by then.
			base.initMenuItems();
			this.mainMenu1 = new MainMenu();
			this.menuItemMenu = new MenuItem();
			this.menuItemMenu.Text = AmazeDictionary.get("BMenu");

			this.menuItemOptions = new MenuItem();
			this.menuItemOptions.Text = AmazeDictionary.get("MOptions");
			// The options items are enabled or disabled each time the submenu opens, based on the
			// row selected at that moment.
			this.menuItemOptions.Popup += new EventHandler(optionsMenu_Popup);
			
			this.menuItemFuzzy = new MenuItem();
			this.menuItemFuzzy.Text = AmazeDictionary.get("BSelectCity");
			this.menuItemFuzzy.Click += new EventHandler(this.menuItemFuzzy_Click);

			this.menuItemAddFav.Click += new EventHandler(this.menuItemAddFav_Click);

			this.menuItemCoupon = new MenuItem();
			this.menuItemCoupon.Text = AmazeDictionary.get("MCOUPON");
			this.menuItemCoupon.Click += new EventHandler(menuItemCoupon_Click);

			// The soft-key menu starts empty; UpdateNotify and displaySMSCoordinateData fill
			// menuItemMenu later.
			this.mainMenu1.MenuItems.Clear();
			this.screen.SetSoftKeyMenu(this.mainMenu1, this.menuItemMenu, menuItemBackClose);
		}
		
		private void initContextMenuItems()
		{
			this.resultListContextMenu = new ContextMenu();
			this.resultListContextMenu.Popup += new EventHandler(contextMenu_Popup);
			
			this.contextMenuItemFuzzy = new MenuItem();
			this.contextMenuItemFuzzy.Text = menuItemFuzzy.Text;
			this.contextMenuItemFuzzy.Click += new EventHandler(menuItemFuzzy_Click);

			this.contextMenuItemReturnedResult = new MenuItem();
			this.contextMenuItemReturnedResult.Text = menuItemReturnedResult.Text;
			this.contextMenuItemReturnedResult.Click += new EventHandler(this.menuItemReturnedResult_Click);

			this.contextMenuItemNavigation = new MenuItem();
			this.contextMenuItemNavigation.Text = menuItemNavigation.Text;
			this.contextMenuItemNavigation.Click += new EventHandler(this.menuItemRealNav_Click);
			
			this.contextMenuItemMap = new MenuItem();
			this.contextMenuItemMap.Text = menuItemMap.Text;
			this.contextMenuItemMap.Click += new EventHandler(this.menuItemLastMap_Click);
			
			this.contextMenuItemForecast = new MenuItem();
			this.contextMenuItemForecast.Text = menuItemForecast.Text;
			this.contextMenuItemForecast.Click += new EventHandler(this.menuItemForecast_Click);

			this.contextMenuItemAddFav = new MenuItem();
			this.contextMenuItemAddFav.Text = menuItemAddFav.Text;
			this.contextMenuItemAddFav.Click += new EventHandler(this.menuItemAddFav_Click);

			this.contextMenuItemRouteMenu = new MenuItem();
			this.contextMenuItemRouteMenu.Text = menuItemRouteMenu.Text;
			
			this.contextMenuItemSrcPoint = new MenuItem();
			this.contextMenuItemSrcPoint.Text = menuItemSrcPoint.Text;
			this.contextMenuItemSrcPoint.Click += new EventHandler(menuItemSrcPoint_Click);

			this.contextMenuItemDstPoint = new MenuItem();
			this.contextMenuItemDstPoint.Text = menuItemDstPoint.Text;
			this.contextMenuItemDstPoint.Click += new EventHandler(this.menuItemDstPoint_Click);

			this.contextMenuItemCall = new MenuItem();
			this.contextMenuItemCall.Text = menuItemCall.Text;
			this.contextMenuItemCall.Click += new EventHandler(this.menuItemCall_Click);

			this.contextMenuItemUrlToBrowseTo = new MenuItem();
			this.contextMenuItemUrlToBrowseTo.Text = menuItemUrlToBrowseTo.Text;
			this.contextMenuItemUrlToBrowseTo.Click += new EventHandler(this.menuItemUrlToBrowseTo_Click);
				
			this.contextMenuItemMoreInfo = new MenuItem();
			this.contextMenuItemMoreInfo.Text = menuItemMoreInfo.Text;
			this.contextMenuItemMoreInfo.Click += new EventHandler(this.menuItemMoreInfo_Click);

			this.contextMenuItemCoupon = new MenuItem();
			this.contextMenuItemCoupon.Text = menuItemCoupon.Text;
			this.contextMenuItemCoupon.Click += new EventHandler(this.menuItemCoupon_Click);

			// Left empty here; buildContextMenu decides which of these items appear.
			this.resultListContextMenu.MenuItems.Clear();
		}

		private void setSecondaryMenuItem()
		{
			
		}

		/// <summary>
		/// Refines the previous query: the city the user picked is merged with the old search query
		/// and sent as a new request to the geocode provider from the user settings. The picked
		/// item is also saved as this screen's data. The NO_MATTER lookup also records its row and
		/// adds it to history.
		/// </summary>
		private void menuItemFuzzy_Click(object sender, EventArgs e)
		{
			ProviderData lastData = this.dataManager.getLastSearchData();
			GeoItem oldGeoItem = lastData.getSearchQuery();
			GeoItem selected = this.getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
			this.dataManager.saveScreenData(this.getScreenManagerId(), selected);
			GeoItem mergedGeoItem = selected.mergeGeoitem(oldGeoItem);
					
			string newProvId = dataManager.userSettings.GeoCodeProviderId;
			
			this.dataManager.addNewSearchRequest(mergedGeoItem, -1, newProvId);
		}

		/// <summary>
		/// Shows the selected row's coupon text in a message with an OK button; nothing happens
		/// when the row has no coupon text.
		/// </summary>
		private void menuItemCoupon_Click(object sender, EventArgs e)
		{
			GeoItem geoItem = this.getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);			
			string couponContent = geoItem.getExtension("CouponContent");
			if (couponContent != null && couponContent != "") 
			{
				this.screen.setMessage(couponContent, ResultScreenManager.MESSAGE_RESP_HANDLE_TYPE_UPDATE_NTFY, null, new AmazeDataObject(AmazeDictionary.get("BOk"), ResultScreenManager.MESSAGE_RESP_HANDLE_TYPE_COUPON), screenManagerId);
			}
		}
		/// <summary>
		/// Weather and SMS screens skip every check and leave the items as they were. Otherwise
		/// navigation, map, forecast and route are enabled only when the selected item has a valid
		/// coordinate. NO_MATTER is used rather than CONTEXT_MENU, so opening the menu also stores
		/// the row in SelectedResultIndex and adds the item to history.
		/// </summary>
		private void optionsMenu_Popup(object sender, EventArgs e)
		{
			MainFSM.SCREENS managerId = getScreenManagerId();
			if (managerId != MainFSM.SCREENS.SCREEN_WEATHER_RESULT 
				&& managerId != MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS)
			{
				GeoItem selected = this.getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
				bool isItemValid = selected.coord.isValid();
				this.menuItemNavigation.Enabled = isItemValid;
				this.menuItemMap.Enabled = isItemValid;
				this.menuItemForecast.Enabled = isItemValid;
				menuItemRouteMenu.Enabled = isItemValid;
				// The call item depends on a nonempty field 20 and the browse item on a PoiItem
				// URL. Any exception, such as a failed cast or a null field, is swallowed, and an
				// item not yet reached keeps its previous state.
				try
				{
					menuItemCall.Enabled = selected.getField(20).Length > 0;
					menuItemUrlToBrowseTo.Enabled = !StringUtils.isEmpty(((PoiItem)selected).URLToBrowseTo);
				}
				catch (Exception)
				{
					
				}
				// Address results skip the coupon and more-info checks. More info is enabled when
				// extra data is available or when the formatted extensions differ from the
				// no-more-info text.
				if (managerId != MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS)
				{
					string coupenContent = selected.getExtension("CouponContent");
					this.menuItemCoupon.Enabled = !(string.IsNullOrEmpty(coupenContent));
					PoiItem poiItem = (PoiItem) selected;
					this.menuItemMoreInfo.Enabled = poiItem.getIsExtraDataAvailable() || !poiItem.getFormattedExtensions(true).Equals(AmazeDictionary.get("NoMoreInfoFound")); 				
				}
			}
		}

		private void contextMenu_Popup(object sender, EventArgs e)
		{
			Control sourceControl;

			// When the menu was opened on a row, that row is focused and the screen repainted
			// first, so the selection read below matches the row the menu was opened on.
			if (sender.Equals(this.resultListContextMenu))
			{
				sourceControl = resultListContextMenu.SourceControl;
				sourceControl.Focus();
				this.screen.Refresh();
			}
				
			MainFSM.SCREENS managerId = getScreenManagerId();
			if (managerId != MainFSM.SCREENS.SCREEN_WEATHER_RESULT 
				&& managerId != MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS)
			{
				// As in the options popup, NO_MATTER also stores SelectedResultIndex and adds the
				// item to history.
				GeoItem selected = this.getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
				bool isItemValid = selected.coord.isValid();
				this.contextMenuItemNavigation.Enabled = isItemValid;
				this.contextMenuItemMap.Enabled = isItemValid;
				this.contextMenuItemForecast.Enabled = isItemValid;
				this.contextMenuItemRouteMenu.Enabled = isItemValid;
				
				// The returned-result item is present only when buildContextMenu found an entry on
				// the returned-result stack outside city-choice mode.
				if (resultListContextMenu.MenuItems.Contains(this.contextMenuItemReturnedResult))
				{
					this.contextMenuItemReturnedResult.Enabled = isItemValid;
				}
				
				// Same rules as optionsMenu_Popup, with exceptions swallowed in the same way.
				try
				{
					this.contextMenuItemCall.Enabled = selected.getField(20).Length > 0;
					this.contextMenuItemUrlToBrowseTo.Enabled = !StringUtils.isEmpty(((PoiItem)selected).URLToBrowseTo);
				}
				catch (Exception)
				{
					
				}
				if (managerId != MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS)
				{
					string coupenContent = selected.getExtension("CouponContent");
					this.contextMenuItemCoupon.Enabled = !(string.IsNullOrEmpty(coupenContent));
					PoiItem poiItem = (PoiItem) selected;
					this.contextMenuItemMoreInfo.Enabled = poiItem.getIsExtraDataAvailable() || !poiItem.getFormattedExtensions(false).Equals(AmazeDictionary.get("NoMoreInfoFound")); 				
				}
			}
		}


		/// <summary>
		/// Shows the single location received by SMS as one selectable row labelled with its
		/// favorite nick, under an SMS results title.
		/// </summary>
		private void displaySMSCoordinateData()
		{
			screen.Title = AmazeDictionary.get("RsltsFromSMS");
			screen.Name = screen.Title;

			GeoItem geoItemFromSms = (GeoItem) this.dataManager.geoItemFromSms.clone();
			screen.SuspendLayout();
			Point startPointYTitle = new Point(0, screen.StartPointYTitleByClient + 3);
			// Reset before addContainer; the lines below rely on it for the container and its
			// index.
			this.containerIndex = Consts.NO_CONTAINER_INDEX;
			this.addContainer(startPointYTitle);
			int width = container.ClientSize.Width;
			Point startPoint = new Point(0,0);

			LnControlProperties props = new LnControlProperties(geoItemFromSms.getFavoriteNick(), new Size(width,0), startPoint, resultListContextMenu, geoItemFromSms);
			int listIndex = screen.addSelectedLabelToContainer(this.containerIndex, props);
			
			// The row's index becomes the remembered selection, so setFocus can return to it.
			this.dataManager.SelectedResultIndex = listIndex;
			// The main-menu item serves as a marker, so the menus are added only once and repeated
			// SMS updates don't duplicate entries. No POI extras are offered here.
			if (!menuItemMenu.MenuItems.Contains(this.menuItemMainMenuScreen))
			{
				menuItemMenu.MenuItems.Add(buildOptionsMenu(false));
				menuItemMenu.MenuItems.Add(menuItemMainMenuScreen);
				buildContextMenu(false);
				screen.Menu = mainMenu1;
			}
			
			
			base.build();
			screen.ResumeLayout(false);
		}
        /// <summary>
        /// Rebuilds the screen for screenID from the last search data. SMS results take their own
        /// path. SCREEN_RESULTS_LAST restores the last real result screen id and, when its controls
        /// still exist, rebuilds only the menus.
        /// </summary>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            if (screenID == MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS)
            {
                this.screenManagerId = screenID;
                displaySMSCoordinateData();
                return;
            }

            // Cleared on each rebuild; it is set again below only in the case where there is no
            // list.
            this.showAdvertisement = false;

            ProviderData lastData = this.dataManager.getLastSearchData();
            // Both menus are emptied first, so every path below that should keep menus must refill
            // them.
            this.menuItemMenu.MenuItems.Clear();
            this.resultListContextMenu.MenuItems.Clear();
			
            // A real result id is remembered so a later SCREEN_RESULTS_LAST request can restore
            // it.
            if (screenID != MainFSM.SCREENS.SCREEN_RESULTS_LAST)
            {
                this.dataManager.setLastResultScreenId(screenID);
                this.screenManagerId = screenID;
            }
            else
            {
                this.screenManagerId = this.dataManager.getLastResultScreenId();
                // Returning to results already on screen keeps the controls and the selection and
                // rebuilds only the menus. This path counts modes 2, 3 and 4 as POI modes.
                if (this.hasFilledControls() && this.mainForm.isResultOrFavoriteScreen(this.screenManagerId, false))
                {
                    if (lastData != null && lastData.getTotal() > 0)
                    {
                        int modeType = lastData.getPoiMode();
                        bool isPoiMode = modeType == 3 || modeType == 2 || modeType == 4;
                        this.menuItemMenu.MenuItems.Add(buildOptionsMenu(isPoiMode));
                        this.menuItemMenu.MenuItems.Add(this.menuItemMainMenuScreen);
                        buildContextMenu(isPoiMode);
                    }
                    return;
                }
            }

            this.screen.SuspendLayout();
            Point startPoint = new Point(0, this.screen.StartPointYTitleByClient + 3);
            // In a full rebuild the page buttons are forgotten along with the controls, so their
            // old indices can't match later itemAction calls.
            this.screen.clearControls(false);
            for (int i = 0; i < fieldIndex.Length; i++)
                this.fieldIndex[i] = -1;
            this.menuItemMenu.Enabled =  true;
					
            this.isFuzzy = false;
            this.screen.Name = AmazeDictionary.get("Rslts");
            this.screen.Title = this.screen.Name;

            this.containerIndex = Consts.NO_CONTAINER_INDEX;
            if (lastData != null)
            {
                DataItem[] dataResult = lastData.getResultList();
                if (dataResult != null)
                {
                    int controlIndex;
                    LnSelectedLabel item;
                    Control control; 
                    // An error of major 112 and minor 18, with a nonempty field 5 in the query,
                    // switches the screen into city-choice mode, which changes the title and the
                    // first menu entries.
                    if (lastData.getError() != null && lastData.getError().getMajor() == 112 && lastData.getError().getMinor() == 18 && !lastData.getSearchQuery().getField(5).Equals(""))
                    {
                        this.isFuzzy = true;
                        this.screen.Name = AmazeDictionary.get("BSelectCity");
                        this.screen.Title = this.screen.Name;
                    }
					
                    if (this.getScreenManagerId() != MainFSM.SCREENS.SCREEN_WEATHER_RESULT)
                        controlIndex = screen.addLabel(AmazeDictionary.get("Found") + " " + lastData.getTotal() + " " + AmazeDictionary.get("Rslts"), startPoint, LNScreen.ControlSizeType.Centre_X);
                    else
                        controlIndex = screen.addLabel(lastData.getSearchQuery().formattedString(), startPoint, LNScreen.ControlSizeType.Centre_X);

                    item = (LnSelectedLabel)screen.getControl(controlIndex);
                    item.SpaceToText = LNScreen.StandardXListStart;
                    this.screen.setSelectedLabelBackground(controlIndex, Consts.NO_CONTAINER_INDEX, Theme.SUB_TITLE_COLOR);
                    startPoint.Y += item.Height;

                    // Page count for a page size of ten: total/10 is integer division, one page is
                    // added for a remainder when the total exceeds ten, and there is at least one
                    // page. A total of 25 gives 2 plus 1, so 3; a total of 7 gives 0, raised to 1;
                    // a total of 20 gives 2.
                    double numOfPages = lastData.getTotal() / 10;
                    int reminder = lastData.getTotal() % 10;
                    if (numOfPages == 0)
                    {
                        numOfPages = 1;
                    }
                    if (reminder >= 1 && lastData.getTotal() > 10)
                    {
                        numOfPages++;
                    }
                    if (this.getScreenManagerId() != MainFSM.SCREENS.SCREEN_WEATHER_RESULT)
                    {
                        controlIndex = screen.addLabel(AmazeDictionary.get("Page") + " " + lastData.getPage() + "/" + (int) numOfPages, startPoint, LNScreen.ControlSizeType.Centre_X);
                        item = (LnSelectedLabel)screen.getControl(controlIndex);
                        item.SpaceToText = LNScreen.StandardXListStart;
                        this.screen.setSelectedLabelBackground(controlIndex, Consts.NO_CONTAINER_INDEX, Theme.SUB_TITLE_COLOR);
                        startPoint.Y += item.Height;
                    }
					
                    // Rows and page buttons go into one container below the header labels; each
                    // row gets the client width less 2.
                    this.addContainer(startPoint);
                    Size s = container.ClientSize;
                    int width = s.Width - 2;

                    Point itemPoint = new Point(0, 0);

                    // A previous button appears when the page doesn't start at the first result.
                    // It takes the first slot in the container, which is why row indices are
                    // offset by one elsewhere.
                    if (lastData.getFrom() > 0)
                    {
                        itemPoint.X = LNScreen.StandardControlXStart;
                        this.fieldIndex[BUTTON_PREVIOUS_RESULT] = this.screen.addButton(AmazeDictionary.get("LstPrv"), itemPoint, this.containerIndex);
                        control = screen.getControl(this.fieldIndex[BUTTON_PREVIOUS_RESULT], this.containerIndex);
                        control.Click += new EventHandler(this.buttonPreviuosResult_click);

                        itemPoint.X = 0;
                        itemPoint.Y += LNScreen.StandardButtonYOffset;                    
                    }
                    
                    int listIndex = 0;
                    int len = dataResult.Length;
                    GeoItem gi;
					
                    if (this.screenManagerId != MainFSM.SCREENS.SCREEN_WEATHER_RESULT)
                    {
                        // Rows are numbered from the page offset, so getFrom() of 10 labels the
                        // first row 11.
                        int index = lastData.getFrom() + 1;
                        for (int i = 0; i < len; i++)
                        {
                            gi = (GeoItem)dataResult[i];
                            LnControlProperties props = new LnControlProperties((index + i) + ". " + gi.formattedString(), new Size(width, 0), itemPoint, resultListContextMenu, gi);
                            props.SpaceToText = LNScreen.StandardXListStart;
                            listIndex = screen.addSelectedLabelToContainer(this.containerIndex, props);

                            // Only the first row of a fresh page sets the selection, and
                            // subtracting the previous-button slot stores it as a row number. With
                            // the button present, a first row returned as index 1 is stored as 0.
                            if (this.dataManager.SelectedResultIndex == -1 && i == 0)
                            {
                                int sizeUpper = this.fieldIndex[BUTTON_PREVIOUS_RESULT] == -1 ? 0 : 1;
                                this.dataManager.SelectedResultIndex = listIndex - sizeUpper;
                            }

                            item = (LnSelectedLabel)screen.getControl(listIndex, this.containerIndex);
                            // The tab order follows the row order, offset by the container index.
                            item.TabIndex = this.containerIndex + i + 1;
                            item.TabStop = true;
                            // Type 12 items are treated as PoiItem. Their marker image is chosen
                            // by priority: the coupon icon, then the recommendation icon, then the
                            // item's own image.
                            if (dataResult[i].getType() == 12)
                            {
                                PoiItem pi = (PoiItem)dataResult[i];
                                if (!(string.IsNullOrEmpty(pi.getExtension("CouponContent"))))
                                {
                                    item.OnTopImage = ImageManager.getInstance().get("app\\cupon.png");
                                }
                                // Set Recommendation Icon.
                                else if (!(string.IsNullOrEmpty(pi.getExtension("Recommendation"))))
                                {
                                    item.OnTopImage = ImageManager.getInstance().get("app\\recommended.png");
                                }
                                else if (pi.ImageMIME != null)
                                {
                                    item.OnTopImage = pi.ImageMIME;
                                }
                            }
                            item.onTopImageAlign = this.screen.getAlign(false);
                            // A row grows to at least the height of its image, and the next row
                            // starts below the grown row.
                            if (item.OnTopImage != null)
                            {
                                item.Size = new Size(item.Size.Width, Math.Max(item.Size.Height, item.OnTopImage.Height));
                            }
                            itemPoint.Y += item.Size.Height;
                        }

                        ((LnContainer)screen.getControl(this.containerIndex)).SetResultLabelWidthByNumberOfResults(0);
                    }
                    else
                    {
                        // Weather rows show a forecast string in the user's measurement setting
                        // and an icon named by the item. Every row gets an image and is enlarged
                        // to fit it.
                        int unitedsystem = dataManager.userSettings.MeasurmentMethod;
                        PoiItem pItem = null;
                        string imagePath = null;
                        for (int i = 0; i < len; i++)
                        {
                            pItem = (PoiItem)dataResult[i];
                            imagePath = "onMap\\" + pItem.formattedWeatherMOSIconName();
                            listIndex = screen.addSelectedLabelToContainer(this.containerIndex, new LnControlProperties(pItem.formattedWeatherMOSString(unitedsystem), new Size(width, 0), itemPoint, resultListContextMenu, pItem));
                            if (this.dataManager.SelectedResultIndex == -1 && i == 0)
                            {
                                this.dataManager.SelectedResultIndex = listIndex;
                            }
                            item = (LnSelectedLabel)screen.getControl(listIndex, this.containerIndex);
                            item.SpaceToText = LNScreen.StandardXListStart;
                            item.OnTopImage = ImageManager.getInstance().get(imagePath);
                            item.onTopImageAlign = this.screen.getAlign(false);
                            item.Size = new Size(item.Size.Width, Math.Max(item.Size.Height, item.OnTopImage.Height));
                            item.TabIndex = this.containerIndex + i + 1;
                            item.TabStop = true;
                            itemPoint.Y += item.Size.Height;
                        }
                    }

                    // A next button follows when results remain beyond this page. With from 20 and
                    // total 35, 30 < 35, so the button appears; with total 25 it does not.
                    if (lastData.getFrom() + 10 < lastData.getTotal())
                    {
                        itemPoint.Y += LNScreen.StandardControlVerticalSpacing;
                        itemPoint.X = LNScreen.StandardControlXStart;
                        this.fieldIndex[BUTTON_NEXT_RESULT] = this.screen.addButton(AmazeDictionary.get("LstNxt"), itemPoint, this.containerIndex);
                        control = screen.getControl(this.fieldIndex[BUTTON_NEXT_RESULT], this.containerIndex);
                        control.Click += new EventHandler(this.buttonNextResult_click);
                    }
                    ((LnContainer)screen.getControl(this.containerIndex)).SetResultLabelWidthByNumberOfResults();
                }
                else if (lastData.getError() != null && !string.IsNullOrEmpty(lastData.getError().getDescription()))
                {
                    // When there is no result list but there is an error description, that
                    // description is shown in place of the list.
                    int index = screen.addLabel(lastData.getError().getDescription(), startPoint, LNScreen.ControlSizeType.Maximize_X);
                    this.screen.setSelectedLabelBackground(index, Consts.NO_CONTAINER_INDEX, Theme.SUB_TITLE_COLOR);
                }
                else if (lastData.getTotal() == 0)
                {
                    int index = screen.addLabel(AmazeDictionary.get("NoRslt"), startPoint, LNScreen.ControlSizeType.Maximize_X);
                    this.screen.setSelectedLabelBackground(index, Consts.NO_CONTAINER_INDEX, Theme.SUB_TITLE_COLOR);
                }
                else
                {
                    // With no list, no error text and a nonzero total, nothing is drawn and
                    // ActivateScreen shows an advertisement instead.
                    this.showAdvertisement = true;
                }

                // Menus exist only when the search found something. Here modes 10 and 11 also
                // count as POI modes, which adds the call, more-info, coupon and link items.
                if (lastData.getTotal() > 0)
                {
                    int modeType = lastData.getPoiMode();
                    bool isPoiMode = modeType == 3 || modeType == 2 || modeType == 4 || modeType == 10 || modeType == 11;
                    this.menuItemMenu.MenuItems.Add(buildOptionsMenu(isPoiMode));
                    buildContextMenu(isPoiMode);
                }
                else
                { 
                    // With no results the selection is reset and the menu soft key is disabled.
                    this.dataManager.SelectedResultIndex = Consts.FIRST_AVAILABLE_CONTROL_INDEX; 
                    this.menuItemMenu.Enabled = false;
                }
                this.menuItemMenu.MenuItems.Add(this.menuItemMainMenuScreen);  // moves main screen to the bottom of the menu list
            }

            // Assigned once; later rebuilds only change the items of the same menu.
            if (this.screen.Menu == null)
            {
                screen.Menu = mainMenu1;
            }
            base.build();
            this.screen.ResumeLayout(false);
        }
		/// <summary>
		/// Refills the single options submenu in a fixed order, so repeated calls never duplicate
		/// entries. City-choice mode offers the city selection first; otherwise getSelectedInMenu
		/// adds its entries. Forecast needs functionality 2000010 to be supported and is left out
		/// on the weather screen.
		/// </summary>
		private MenuItem buildOptionsMenu(bool isPoiMode)
		{
			this.menuItemOptions.MenuItems.Clear();
			if (this.isFuzzy)
			{
				this.menuItemOptions.MenuItems.Add(this.menuItemFuzzy);
			}
			else
			{				
				this.getSelectedInMenu(this.menuItemOptions);
			}

			this.menuItemOptions.MenuItems.Add(menuItemNavigation);
			this.menuItemOptions.MenuItems.Add(menuItemMap);
			if(dataManager.isFunctionalitySupported(2000010) != -1
				&& this.getScreenManagerId() != MainFSM.SCREENS.SCREEN_WEATHER_RESULT)
			{
				this.menuItemOptions.MenuItems.Add(this.menuItemForecast);
			}
			this.menuItemOptions.MenuItems.Add(menuItemAddFav);
			this.menuItemOptions.MenuItems.Add(this.getRouteMenu());
				
			if (isPoiMode)
			{
				this.menuItemOptions.MenuItems.Add(this.menuItemCall);
				this.menuItemOptions.MenuItems.Add(this.menuItemMoreInfo);
				this.menuItemOptions.MenuItems.Add(this.menuItemCoupon);
				this.menuItemOptions.MenuItems.Add(this.menuItemUrlToBrowseTo);
			}
			return menuItemOptions;
		}
		/// <summary>
		/// Mirrors buildOptionsMenu for the row context menu. Outside city-choice mode, the first
		/// entry repeats the top of the returned-result stack, read with Peek so the stack is
		/// unchanged, and is labelled with that entry's menu text.
		/// </summary>
		private void buildContextMenu(bool isPoiMode)
		{
			this.resultListContextMenu.MenuItems.Clear();
			if (this.isFuzzy)
			{
				this.resultListContextMenu.MenuItems.Add(this.contextMenuItemFuzzy);
			}
			else if (this.mainForm.ReturnedResultStack.Count > 0)
			{
				LogicMenuObjectAndResultLogicObject lastItem = (LogicMenuObjectAndResultLogicObject)this.mainForm.ReturnedResultStack.Peek();
				this.contextMenuItemReturnedResult.Text = lastItem.DesignatedMenu.getString();
				this.resultListContextMenu.MenuItems.Add(this.contextMenuItemReturnedResult);
			}
			
			this.resultListContextMenu.MenuItems.Add(this.contextMenuItemNavigation);
			this.resultListContextMenu.MenuItems.Add(this.contextMenuItemMap);
			if(dataManager.isFunctionalitySupported(2000010) != -1
				&& this.getScreenManagerId() != MainFSM.SCREENS.SCREEN_WEATHER_RESULT)
			{
				this.resultListContextMenu.MenuItems.Add(this.contextMenuItemForecast);
			}
			this.resultListContextMenu.MenuItems.Add(this.contextMenuItemAddFav);
			this.resultListContextMenu.MenuItems.Add(this.getContextRouteMenu());
				
			if (isPoiMode)
			{
				this.resultListContextMenu.MenuItems.Add(this.contextMenuItemCall);
				this.resultListContextMenu.MenuItems.Add(this.contextMenuItemMoreInfo);
				this.resultListContextMenu.MenuItems.Add(this.contextMenuItemCoupon);
				this.resultListContextMenu.MenuItems.Add(this.contextMenuItemUrlToBrowseTo);
			}
		}

		/// <summary>
		/// Clears before adding, so the route submenu holds exactly the source and destination
		/// items however often it is rebuilt.
		/// </summary>
		protected MenuItem getContextRouteMenu()
		{
			this.contextMenuItemRouteMenu.MenuItems.Clear();
			this.contextMenuItemRouteMenu.MenuItems.Add(contextMenuItemSrcPoint);
			this.contextMenuItemRouteMenu.MenuItems.Add(contextMenuItemDstPoint);
			return this.contextMenuItemRouteMenu;
		}
		
		/// <summary>
		/// Only response types 10 and 9 rebuild the screen; other types return before reaching the
		/// base handler.
		/// </summary>
		public override void CommNotify(ParsedResponse pr)
		{
			if (pr.getType() != 10 
				&& pr.getType() != 9)
			{
				return;
			}
			UpdateNotify(this.screenManagerId);
			
			// The screen was disabled when a page was requested. An advertisement shown over it
			// leaves it in use (LNMessageBox), so the page gets its selected row at once.
			this.screen.Enabled = true;
			this.setFocus();

			this.notifyToCheckAdvertisementHideCondition();
			base.CommNotify(pr);
		}
		
		/// <summary>
		/// Requests the previous page of the same query with the same POI mode and provider; the
		/// request kind, 3 here and 2 in buttonNextResult, selects the direction. The screen stays
		/// disabled and the menu empty until CommNotify rebuilds them from the reply.
		/// </summary>
		private void buttonPreviuosResult()
		{
			if (this.dataManager.getLastSearchData() == null)
			{
				return;
			}
			this.screen.Enabled = false;
			this.menuItemMenu.MenuItems.Clear();
			GeoItem query = this.dataManager.getLastSearchData().getSearchQuery();
			int poiMode = this.dataManager.getLastSearchData().getPoiMode();
			string providerId = this.dataManager.getLastSearchData().getProviderId();
			
			// While the index equals FIRST_AVAILABLE_CONTROL_INDEX, setFocus leaves the focus
			// alone.
			this.dataManager.SelectedResultIndex = Consts.FIRST_AVAILABLE_CONTROL_INDEX;
			this.dataManager.addNewSearchRequest(query, 3, poiMode, providerId);
			// Shown at the bottom while the request is pending.
			this.dataManager.getAdvertisementManager().showAdvertiseMessage(Consts.MESSAGE_VERTICAL_ALIGN.BOTTOM, false, screenManagerId);
		}
		
		private void buttonPreviuosResult_click(object sender, EventArgs e)
		{
			this.buttonPreviuosResult();			
		}
		
		/// <summary>
		/// Same steps as buttonPreviuosResult, but requesting the next page.
		/// </summary>
		private void buttonNextResult()
		{
			if (this.dataManager.getLastSearchData() == null)
			{
				return;
			}
			this.screen.Enabled = false;
			this.menuItemMenu.MenuItems.Clear();
			GeoItem query = this.dataManager.getLastSearchData().getSearchQuery();
			int poiMode = this.dataManager.getLastSearchData().getPoiMode();
			string providerId = this.dataManager.getLastSearchData().getProviderId();
			
			this.dataManager.SelectedResultIndex = Consts.FIRST_AVAILABLE_CONTROL_INDEX;
			this.dataManager.addNewSearchRequest(query, 2, poiMode, providerId);

			this.dataManager.getAdvertisementManager().showAdvertiseMessage(Consts.MESSAGE_VERTICAL_ALIGN.BOTTOM, false, screenManagerId);
		}

		private void buttonNextResult_click(object sender, EventArgs e)
		{
			this.buttonNextResult();			
		}

		/// <summary>
		/// When a result container holds the selection, returns its selected item, or on the
		/// weather screen the last search query itself; it returns null if either is missing.
		/// Except in the context-menu case, the pick is recorded: SelectedResultIndex gets the
		/// container index minus the previous-button slot, and the item is added to history.
		/// Without a selected container the base lookup is used.
		/// </summary>
		protected override GeoItem getSelectedGeoItem(Consts.whatSelectedItem whatSelectedItem)
		{
			Control selectedContainer = this.screen.getSelectedControl();
			if (selectedContainer != null && selectedContainer is LnContainer)
			{
				GeoItem geoItem;
				if (MainFSM.SCREENS.SCREEN_WEATHER_RESULT == this.getScreenManagerId())
				{
					ProviderData lastData = dataManager.getLastSearchData();
					if (lastData == null)
					{ 
						return null;
					}
					geoItem = lastData.getSearchQuery();
					if (geoItem == null)
					{
						return null;
					}
				}
				else
				{
					geoItem = (GeoItem) ((LnContainer) selectedContainer).getSelectedObject();
				}

				if (whatSelectedItem != Consts.whatSelectedItem.CONTEXT_MENU)
				{
					int sizeUpper = this.fieldIndex[BUTTON_PREVIOUS_RESULT] == -1 ? 0 : 1;
					// With the previous button shown, a container index of 3 is stored as 2, which
					// setFocus turns back into 3.
					this.dataManager.SelectedResultIndex = ((LnContainer)this.screen.getControl(this.containerIndex)).getSelectedIndex() - sizeUpper;
					this.dataManager.getHistory().addGeoItem(geoItem, true);
				}
				return geoItem;
			}
			return base.getSelectedGeoItem(whatSelectedItem);
		}

		/// <summary>
		/// Runs the base action first, then starts a page request when the activated control is one
		/// of the page buttons; the index is returned unchanged.
		/// </summary>
		public override int itemAction(int indexControl)
		{
			base.itemAction(indexControl);
			if (indexControl == this.fieldIndex[BUTTON_PREVIOUS_RESULT])
			{
				buttonPreviuosResult();
			}
			else if (indexControl == this.fieldIndex[BUTTON_NEXT_RESULT])
			{
                buttonNextResult();
			}
			return indexControl;
		}

		
		/// <summary>
		/// Focuses the remembered row by adding back the previous-button slot, so a stored 2 with
		/// the button present focuses container control 3. Skipped when there is no container or
		/// the index is FIRST_AVAILABLE_CONTROL_INDEX.
		/// </summary>
		public override void setFocus()
		{
			if (this.dataManager.SelectedResultIndex != Consts.FIRST_AVAILABLE_CONTROL_INDEX
				&& this.containerIndex != Consts.NO_CONTAINER_INDEX)
			{
				int sizeUpper = this.fieldIndex[BUTTON_PREVIOUS_RESULT] == -1 ? 0 : 1;
				LnSelectedLabel item = (LnSelectedLabel) this.screen.getControl(this.dataManager.SelectedResultIndex + sizeUpper, this.containerIndex);
				item.Focus();
			}
		}
		/// <summary>
		/// A pending advertisement is shown once, and then the flag is cleared.
		/// </summary>
		public override void ActivateScreen()
		{
			if (this.showAdvertisement)
			{
				this.showAdvertisement = false;
				this.dataManager.getAdvertisementManager().showAdvertiseMessage(Consts.MESSAGE_VERTICAL_ALIGN.BOTTOM, false, this.screenManagerId);
			}
			ProviderData lastData = this.dataManager.getLastSearchData();
			// When no search has been made, resets the selection, puts back the main-menu item and
			// tells the user that nothing was searched.
			if (lastData == null)
			{
				this.dataManager.SelectedResultIndex = -1;
				this.menuItemMenu.Enabled = true;
				this.menuItemMenu.MenuItems.Add(this.menuItemMainMenuScreen);  // moves main screen to the bottom of the menu list
				screen.setMessage(AmazeDictionary.get("ENoSearchCommit"), 0, null, new AmazeDataObject(AmazeDictionary.get("BOk"), 2), this.screenManagerId);
			}
			else if (this.dataManager.FavoriteMessage != null)
			{
				// A pending favorite message is shown once; clearing it and the favorite item
				// keeps it from repeating on the next activation.
				this.screen.setMessage(this.dataManager.FavoriteMessage, 1, 2, this.screenManagerId, true);
				this.dataManager.FavoriteMessage = null;
				this.dataManager.favoriteGeoItem = null;
			}
            base.ActivateScreen();
        }
		
		private void initHelpData(MainFSM.SCREENS screenManagerId)
		{
            AmazeDictionary.get("TRsltAdr");
            switch (screenManagerId)
            {
                case MainFSM.SCREENS.SCREEN_WEATHER_RESULT: AmazeDictionary.get("TRouteWthFromMap"); return;
                case MainFSM.SCREENS.SCREEN_RESULTS_LAST: AmazeDictionary.get("MLastRes"); return;
                case MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS: AmazeDictionary.get("TRsltAdr"); return;
                case MainFSM.SCREENS.SCREEN_RESULTS_POI_WITHIN_CITY:
                case MainFSM.SCREENS.SCREEN_RESULTS_POI_AROUND_ADDRESS: AmazeDictionary.get("TRsltAdr"); return;
                case MainFSM.SCREENS.SCREEN_RESULTS_YP_WITHIN_CITY:
                case MainFSM.SCREENS.SCREEN_RESULTS_YP_AROUND_ADDRESS: AmazeDictionary.get("Rslts"); return;
                case MainFSM.SCREENS.SCREEN_RESULTS_WHITE_PAGES: AmazeDictionary.get("Rslts"); return;
                case MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS: return;
            }
		}

		public override bool isScreenMoveBackOnTeaser()
		{
			return false;
		}

	}
}
