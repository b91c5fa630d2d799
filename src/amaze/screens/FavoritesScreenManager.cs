/*
 * Shows the stored favorite places as a list of selectable labels inside one container, with a
 * soft-key Options menu and a per-label context menu that offer the same actions. build creates
 * the screen, the container and the menu objects once, while UpdateNotify reloads the favorites
 * from StorageManager and refills the labels and menus each time it runs. The remove actions only
 * open a confirmation message; the chosen button's code comes back through
 * handleResponseFromMessage, which changes storage and calls rebuildScreen to clear the controls,
 * run UpdateNotify again and restore focus. The static selectedIndex is shared by these steps:
 * rebuilds reset it, getSelectedGeoItem updates it, and setFocus and the label loop read it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;
using com.renvavo.amaze.storage;

namespace com.renvavo.amaze.screens
{
    public class FavoritesScreenManager : ListActionScreenManager
    {
        /// <summary>
        /// Response codes attached to message buttons and matched in handleResponseFromMessage; the
        /// "No" buttons carry 0 instead.
        /// </summary>
        private const int MESSAGE_RESP_HANDLE_REMOVE_ALL_FAV = 1;
        private const int MESSAGE_RESP_HANDLE_REMOVE_ONE_FAV = 2;
        private const int MESSAGE_RESP_HANDLE_FAV_EMPTY = 3;

        /// <summary>
        /// Static, so the value is shared by every instance of this manager; -1 means no label has
        /// been chosen yet.
        /// </summary>
        public static int selectedIndex = -1;

        private ContextMenu resultListContextMenu;
        private MenuItem contextMenuItemReturnedResult;
        private MenuItem contextMenuItemNavigation;
        protected MenuItem contextMenuItemMap;
        private MenuItem contextMenuItemForecast;
        private MenuItem contextMenuItemRouteMenu;
        private MenuItem contextMenuItemSrcPoint;
        private MenuItem contextMenuItemDstPoint;
        private MenuItem contextMenuItemRemoveFromFav;
        private MenuItem contextMenuItemRemoveAllFav;
        private MenuItem contextMenuItemCall;
        private MenuItem contextMenuItemMoreInfo;
        private MenuItem contextMenuItemRenameFav;

        private MenuItem menuItemOptions;
        private MenuItem menuItemRemoveFromFav;
        private MenuItem menuItemRemoveAllFav;
        private MenuItem menuItemAddNew;
        private MenuItem menuItemRenameFav;

        /// <summary>
        /// Set by UpdateNotify from storage and replaced by removeObjectFromFavorite;
        /// ActivateScreen treats null and zero length alike as an empty list.
        /// </summary>
        private AmazeDataObject[] favorites;

        public FavoritesScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base(f, currentScreenManagerId)
        {
        	
        }
		/// <summary>
		/// Both reset selectedIndex and add the container before the menus are built; initMenuItems
		/// must run before initContextMenuItems, because the context items copy their Text from the
		/// main menu items.
		/// </summary>
		public override LNScreen build()
		{
			screen.SuspendLayout();
			screen.Name = AmazeDictionary.get("TFavorit");
			screen.Title = screen.Name;
			
			addContainer();
			
			selectedIndex = -1;
			
			// dynamic part
			initMenuItems();			
			initContextMenuItems();
			
			screen.ResumeLayout(false);
			return screen;
		}
		
        public override void ActivateScreen()
        {
            // Shows a one-button notice whose OK code is not handled in this class's switch, so it
            // reaches only base.handleResponseFromMessage.
            if (favorites == null || favorites.Length == 0)
            {
                screen.setMessage(AmazeDictionary.get("EFavoritEmpty"), 1,
                   null, new AmazeDataObject(AmazeDictionary.get("BOk"), MESSAGE_RESP_HANDLE_FAV_EMPTY), screenManagerId);
            }
            base.ActivateScreen();
        }
		
		protected override void initMenuItems()
		{
			base.initMenuItems();
			// Guard so the menu objects and their handlers are created only on the first call;
			// later calls run just base.initMenuItems.
			if (mainMenu1 == null)
			{
				mainMenu1 = new MainMenu();
				
				// Menu
				menuItemMenu = new MenuItem();
				menuItemMenu.Text = AmazeDictionary.get("BMenu");
				
				// Options item
				menuItemOptions = new MenuItem();
				menuItemOptions.Text = AmazeDictionary.get("MOptions");
				menuItemOptions.Popup += new System.EventHandler(this.optionsMenu_Popup);
				
				// Add 
				menuItemAddNew = new MenuItem();
				menuItemAddNew.Text = AmazeDictionary.get("Add");
				menuItemAddNew.Click += new System.EventHandler(this.menuItemSearch_Click);
				
				// Remove from Favorites menu item
				menuItemRemoveFromFav = new MenuItem();
				menuItemRemoveFromFav.Text = AmazeDictionary.get("Del");
				menuItemRemoveFromFav.Click += new System.EventHandler(this.menuItemRemoveFromFav_Click);
				
				// Remove ALL from Favorites menu item
				menuItemRemoveAllFav = new MenuItem();
				menuItemRemoveAllFav.Text = AmazeDictionary.get("DelAll");
				menuItemRemoveAllFav.Click += new System.EventHandler(this.menuItemRemoveAllFav_Click);
				
				// Rename
				menuItemRenameFav = new MenuItem();
				menuItemRenameFav.Text = AmazeDictionary.get("TagRenameFavorite");
				menuItemRenameFav.Click += new System.EventHandler(this.menuItemRenameFav_Click);
				
                // Left empty here; UpdateNotify fills menuItemMenu each time the list changes.
                mainMenu1.MenuItems.Clear();
				
		        screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemBackClose);
			}
		}		
		
		/// <summary>
		/// Rebuilds the submenu from scratch on every call so items are never added twice;
		/// withTitle false gives it an empty caption.
		/// </summary>
		private MenuItem getOptionsMenu(bool withTitle)
		{
			menuItemOptions.MenuItems.Clear();
			menuItemOptions.Text = withTitle ? AmazeDictionary.get("MOptions") : "";
			getSelectedInMenu(menuItemOptions);
			
			menuItemOptions.MenuItems.Add(menuItemNavigation);
			menuItemOptions.MenuItems.Add(getRouteMenu());
			menuItemOptions.MenuItems.Add(menuItemMap);

			// The forecast entry is shown only when isFunctionalitySupported returns something
			// other than -1; the context menu uses the same test.
			if (dataManager.isFunctionalitySupported(2000010) != -1)
				menuItemOptions.MenuItems.Add(menuItemForecast);

			menuItemOptions.MenuItems.Add(menuItemCall);
			menuItemOptions.MenuItems.Add(menuItemMoreInfo);
			menuItemOptions.MenuItems.Add(menuItemRemoveFromFav);
			menuItemOptions.MenuItems.Add(menuItemRemoveAllFav);
			menuItemOptions.MenuItems.Add(menuItemRenameFav);
			return menuItemOptions;
		}

        public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
			// Always rereads storage, so any changes to the favorites array since the last call
			// are replaced by what storage returns.
			favorites = StorageManager.getInstance().getFavorites();

            menuItemMenu.MenuItems.Clear();
            menuItemMenu.Enabled = true; // Important. See PopMessageScreenManager.handleResponseFromMessage 
            menuItemBackClose.Enabled = true; // Ensure we'll be able to go back in case of STARV when getting there from message
			resultListContextMenu.MenuItems.Clear();
			
			screen.SuspendLayout();
		    
			// With no favorites, only Add and the main-menu entry are added below, and no Options
			// menu or context menu items are built.
			if (favorites != null && favorites.Length > 0)
			{	
				Point point = new Point(4, screen.StartPointYTitleByClient + 3);

				menuItemMenu.MenuItems.Add(getOptionsMenu(true));
				buildContextMenu();
				
				string headerStr = null;
				int lbIndex = 0, i;
				
				// Set container Size and position
				Point headerPoint = new Point(0, LNScreen.StandardControlVerticalSpacing);
				point.Y = point.Y + (screen.getClientHeight() - (point.Y + LNScreen.StandardControlHeight));
				
				// Add result items to the container
				object dataObj;
				Size containerSize = screen.getControl(containerIndex).ClientSize;
				int resultsLabelWidth = containerSize.Width;

				screen.getControl(containerIndex).Controls.Clear();
				for (i = 0; i < favorites.Length; i++)
				{
					dataObj = new GeoItem();
					dataObj = favorites[i].getObject();
					
				    // Label text example: first favorite with nick "Home" becomes "1. Home - "
				    // followed by formattedString(); a second favorite without a nick becomes "2.
				    // " followed by formattedString().
				    headerStr = ((GeoItem)dataObj).getFavoriteNick();
					if (headerStr != null && headerStr.Length > 0)
					{
						headerStr += " - ";
					}
					else
					{
						headerStr = "";
					}
					headerStr = (i + 1) + ". " + headerStr;
					favorites[i].setString(headerStr + ((PoiItem)dataObj).formattedString());

					// Each label gets the shared context menu and carries its PoiItem, which the
					// container later returns as the selected object.
					lbIndex = screen.addSelectedLabelToContainer(containerIndex, new LnControlProperties(favorites[i].getString(), 
					                                                                                      new Size(resultsLabelWidth, 0),
					                                                                                      headerPoint,
					                                                                                      resultListContextMenu,
					                                                                                      (PoiItem)favorites[i].getObject()));
				    
				    
					// Select the first item (if no selection yet)
					if (selectedIndex == -1 && i == 0)
					{
						// selectedIndex takes the control index returned for the first label, and
						// only when nothing was selected before, so a reset selection lands on the
						// first favorite.
						selectedIndex = lbIndex;
					}
				    
					// Adjust focus order & position
					LnSelectedLabel selectedLabel = (LnSelectedLabel)screen.getControl(lbIndex, containerIndex);
					// Tab order follows list order, offset past the container's own index.
					selectedLabel.TabIndex = containerIndex + i + 1;
					selectedLabel.TabStop = true;
					// Labels are stacked top to bottom by adding each label's height to the next Y
					// position.
					headerPoint.Y = headerPoint.Y + selectedLabel.Size.Height;
				}
				((LnContainer)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults();
			}
			
			// Add and the main-menu entry are appended on every call, after Options when it
			// exists.
			menuItemMenu.MenuItems.Add(menuItemAddNew);
            menuItemMenu.MenuItems.Add(menuItemMainMenuScreen);
            screen.Menu = mainMenu1;

			// Called after the menus and labels are in place.
			base.build();
			screen.ResumeLayout(false);
		}

        protected void menuItemRemoveFromFav_Click(object sender, EventArgs e)
        {
            // Only asks for confirmation; the removal runs when the Del button's code reaches
            // handleResponseFromMessage.
            screen.setMessage(AmazeDictionary.get("MsgConfirmFavDelOne"), 0,
                  new AmazeDataObject(AmazeDictionary.get("Del"), MESSAGE_RESP_HANDLE_REMOVE_ONE_FAV),
                  new AmazeDataObject(AmazeDictionary.get("BNo"), 0), screenManagerId);
        }

        protected void menuItemRemoveAllFav_Click(object sender, EventArgs e)
        {
            screen.setMessage(AmazeDictionary.get("MsgConfirmFavDel"), 0,
                   new AmazeDataObject(AmazeDictionary.get("DelAll"), MESSAGE_RESP_HANDLE_REMOVE_ALL_FAV),
                   new AmazeDataObject(AmazeDictionary.get("BNo"), 0), screenManagerId);
        }

        protected void menuItemRenameFav_Click(object sender, EventArgs e)
        {
            // Nothing happens when no favorite is selected; otherwise the chosen item is handed to
            // the rename screen through saved screen data before switching.
            GeoItem geo = getSelectedGeoItem(Consts.whatSelectedItem.FAVORITE);
            if (geo != null)
            {
				dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_FAVORITE_NAME, geo);
				MainFSM.getInstance().switchScreen(MainFSM.SCREENS.SCREEN_FAVORITE_NAME);
            }
        }

        private void removeObjectFromFavorite()
        {
            LnSelectedLabel selectedLabel = (LnSelectedLabel)screen.getControl(selectedIndex, containerIndex);
            // Also refreshes selectedIndex from the container; returns early with no selection.
            GeoItem geo = getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
            if(geo==null)
                return;
            // Keeps every favorite that is not equal to the selected one; for example with three
            // favorites and the second selected, the new array holds the first and third.
            GeoItem[] tmpGeoItem = new GeoItem[favorites.Length - 1];

            int k = 0;
            for (int i = 0; i < favorites.Length; i++)
            {
                if (!((GeoItem)favorites[i].getObject()).equals(geo))
                {
                    tmpGeoItem[k] = (GeoItem)favorites[i].getObject();
                    k++;
                }
            }
			// The new list is written to storage first, and then the in-memory wrappers are
			// rebuilt from it with plain formattedString text; UpdateNotify later replaces that
			// text with numbered headers.
			StorageManager.getInstance().saveFavorites(tmpGeoItem);

            favorites = new AmazeDataObject[tmpGeoItem.Length];
            for (int i = 0; i < favorites.Length; i++)
            {
                favorites[i] = new AmazeDataObject(tmpGeoItem[i].formattedString(), tmpGeoItem[i]);
            }	
        }

        private void rebuildScreen()
        {
            // When called off the UI thread it calls itself again through Invoke, so the control
            // changes below run on the screen's thread.
            if (screen.InvokeRequired)
            {
                LNScreen.SetRebuildScreenCallback d = new LNScreen.SetRebuildScreenCallback(this.rebuildScreen);
                screen.Invoke(d);
            }
            else
            {
                // The container is removed and re-added only when one exists; selectedIndex is
                // reset so UpdateNotify selects the first label again and setFocus focuses it.
                if (containerIndex != -1)
                {
					screen.clearControls(false);
	                selectedIndex = -1;
                	addContainer();
                }
                UpdateNotify(getScreenManagerId());
				setFocus();
            }
        }

		/// <summary>
		/// When the focused control is the list container, its selected object is returned; for any
		/// request except CONTEXT_MENU, selectedIndex is also updated from the container. Other
		/// controls fall back to the base class.
		/// </summary>
		protected override GeoItem getSelectedGeoItem(Consts.whatSelectedItem whatSelectedItem)
		{
			Control control = screen.getSelectedControl();
			if (control != null && control is LnContainer)
			{
				GeoItem geo = (GeoItem)((LnContainer)control).getSelectedObject();
                if (whatSelectedItem != Consts.whatSelectedItem.CONTEXT_MENU)
                {
					selectedIndex = ((LnContainer)screen.getControl(containerIndex)).getSelectedIndex();
                }
				return geo;
			}
			return base.getSelectedGeoItem(whatSelectedItem);
		}        
        
        private void optionsMenu_Popup(object sender, EventArgs e)
        {
            GeoItem g = getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
            // Navigation, map, forecast and routing depend on a valid coordinate; Call needs a
            // non-empty field 20; More Info needs extra data or extension text other than the
            // dictionary's "NoMoreInfoFound" string.
            bool isEnable = g.coord.isValid();
            menuItemNavigation.Enabled = isEnable;
            menuItemMap.Enabled = isEnable;
            menuItemForecast.Enabled = isEnable;
            menuItemRouteMenu.Enabled = isEnable;
            menuItemCall.Enabled = g.getField(20).Length > 0 ? true : false;
            PoiItem poi = (PoiItem)g;
            menuItemMoreInfo.Enabled = poi.getIsExtraDataAvailable() || (!poi.getFormattedExtensions(true).Equals(AmazeDictionary.get("NoMoreInfoFound")));
        }

		/// <summary>
		/// Creates the context-menu twins of the main actions, wired to the same click handlers, so
		/// both menus behave the same way.
		/// </summary>
		private void initContextMenuItems()
		{
			resultListContextMenu = new ContextMenu();
			resultListContextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
			
			// Returned Result menu item
			contextMenuItemReturnedResult = new MenuItem();
			contextMenuItemReturnedResult.Text = menuItemReturnedResult.Text;
			contextMenuItemReturnedResult.Click += new System.EventHandler(this.menuItemReturnedResult_Click);
			
			// Real Navigation menu item
			contextMenuItemNavigation = new MenuItem();
			contextMenuItemNavigation.Text = menuItemNavigation.Text;
			contextMenuItemNavigation.Click += new System.EventHandler(this.menuItemRealNav_Click);
			
			// Last Map menu item
			contextMenuItemMap = new MenuItem();
			contextMenuItemMap.Text = menuItemMap.Text;
			contextMenuItemMap.Click += new System.EventHandler(this.menuItemLastMap_Click);
			
			// Weather menu item
			contextMenuItemForecast = new MenuItem();
			contextMenuItemForecast.Text = menuItemForecast.Text;
			contextMenuItemForecast.Click += new System.EventHandler(this.menuItemForecast_Click);
			
			// Routing menu item
			contextMenuItemRouteMenu = new MenuItem();
			// The routing parent has no click handler; its From and To children are attached in
			// getContextRouteMenu.
			contextMenuItemRouteMenu.Text = menuItemRouteMenu.Text;
			
			// Routing From menu item
			contextMenuItemSrcPoint = new MenuItem();
			contextMenuItemSrcPoint.Text = menuItemSrcPoint.Text;
			contextMenuItemSrcPoint.Click += new System.EventHandler(this.menuItemSrcPoint_Click);
			
			// Routing To menu item
			contextMenuItemDstPoint = new MenuItem();
			contextMenuItemDstPoint.Text = menuItemDstPoint.Text;
			contextMenuItemDstPoint.Click += new System.EventHandler(this.menuItemDstPoint_Click);
			
			// Remove from Favorites menu item
			contextMenuItemRemoveFromFav = new MenuItem();
			contextMenuItemRemoveFromFav.Text = menuItemRemoveFromFav.Text;
			contextMenuItemRemoveFromFav.Click += new System.EventHandler(this.menuItemRemoveFromFav_Click);
			
			// Remove ALL from Favorites menu item
			contextMenuItemRemoveAllFav = new MenuItem();
			contextMenuItemRemoveAllFav.Text = menuItemRemoveAllFav.Text;
			contextMenuItemRemoveAllFav.Click += new System.EventHandler(this.menuItemRemoveAllFav_Click);

			// Call menu item
			contextMenuItemCall = new MenuItem();
            contextMenuItemCall.Text = menuItemCall.Text;
			contextMenuItemCall.Click += new System.EventHandler(this.menuItemCall_Click);
			
			// More Info menu item
			contextMenuItemMoreInfo = new MenuItem();
			contextMenuItemMoreInfo.Text = menuItemMoreInfo.Text;
			contextMenuItemMoreInfo.Click += new System.EventHandler(this.menuItemMoreInfo_Click);		
			
			// Rename
			contextMenuItemRenameFav = new MenuItem();
			contextMenuItemRenameFav.Text = menuItemRenameFav.Text;
			contextMenuItemRenameFav.Click += new System.EventHandler(this.menuItemRenameFav_Click);				

            // The menu starts empty; buildContextMenu fills it during UpdateNotify when favorites
            // exist.
            resultListContextMenu.MenuItems.Clear();
		}

		private void contextMenu_Popup(object sender, EventArgs e)
		{
			// Focusing the label the menu was opened on makes the container select that item
			// before getSelectedGeoItem reads it below.
			if(sender.Equals(resultListContextMenu))
        	{
				Control src = resultListContextMenu.SourceControl;
				src.Focus();
				screen.Refresh();
        	}
			// Same enable rules as the Options menu, applied to the context copies.
			GeoItem g = getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
			bool isEnable = g.coord.isValid();
			contextMenuItemNavigation.Enabled = isEnable;
			contextMenuItemMap.Enabled = isEnable;
			contextMenuItemForecast.Enabled = isEnable;
			contextMenuItemRouteMenu.Enabled = isEnable;
			contextMenuItemCall.Enabled = g.getField(20).Length > 0 ? true : false;
			PoiItem poi = (PoiItem)g;
			contextMenuItemMoreInfo.Enabled = poi.getIsExtraDataAvailable() || (!poi.getFormattedExtensions(true).Equals(AmazeDictionary.get("NoMoreInfoFound")));
		}

        private void buildContextMenu()
		{
            resultListContextMenu.MenuItems.Clear();
			// When a returned result is pending, the top stack entry supplies the first item's
			// caption without being removed from the stack.
			if(mainForm.ReturnedResultStack.Count > 0)
			{
				LogicMenuObjectAndResultLogicObject lo = (LogicMenuObjectAndResultLogicObject)mainForm.ReturnedResultStack.Peek();
				contextMenuItemReturnedResult.Text = lo.DesignatedMenu.getString();
				resultListContextMenu.MenuItems.Add(contextMenuItemReturnedResult);
			}
            resultListContextMenu.MenuItems.Add(contextMenuItemNavigation);
            resultListContextMenu.MenuItems.Add(getContextRouteMenu());
            resultListContextMenu.MenuItems.Add(contextMenuItemMap);
			if (dataManager.isFunctionalitySupported(2000010) != -1)
				resultListContextMenu.MenuItems.Add(contextMenuItemForecast);
            resultListContextMenu.MenuItems.Add(contextMenuItemCall);
            resultListContextMenu.MenuItems.Add(contextMenuItemMoreInfo);
            resultListContextMenu.MenuItems.Add(contextMenuItemRemoveFromFav);
            resultListContextMenu.MenuItems.Add(contextMenuItemRemoveAllFav);
			resultListContextMenu.MenuItems.Add(contextMenuItemRenameFav);
		}

        /// <summary>
        /// Clears before adding so repeated calls from buildContextMenu keep exactly the two
        /// routing children.
        /// </summary>
        protected MenuItem getContextRouteMenu()
		{
			contextMenuItemRouteMenu.MenuItems.Clear();
			contextMenuItemRouteMenu.MenuItems.Add(contextMenuItemSrcPoint);
			contextMenuItemRouteMenu.MenuItems.Add(contextMenuItemDstPoint);
			return contextMenuItemRouteMenu;
		}

		public override void handleResponseFromMessage(int typeToHandle)
		{
            // Re-enters itself on the UI thread with the same code, since the handlers below
            // change controls.
            if (screen.InvokeRequired)
            {
				LNScreen.SetHandleResponseFromMessageCallback d = new LNScreen.SetHandleResponseFromMessageCallback(this.handleResponseFromMessage);
				screen.Invoke(d, new object[] { typeToHandle });
            }
            else
            {
            	switch (typeToHandle)
            	{
            		case MESSAGE_RESP_HANDLE_REMOVE_ONE_FAV:
            			removeObjectFromFavorite();
            			rebuildScreen();
            			break;
            		
            		case MESSAGE_RESP_HANDLE_REMOVE_ALL_FAV:
						// Deletes all stored favorites; the rebuild then reloads an empty list
						// from storage.
						StorageManager.getInstance().deleteFavorites();
            			rebuildScreen();
            			break;
            	}
            	
				// Runs for every code after the local handling, including the OK and No codes this
				// switch ignores.
				base.handleResponseFromMessage(typeToHandle);
            }
		}
		
		public override void setFocus()
		{
			// Focus is set only when both a selection and a container exist; selectedIndex is used
			// as the label's control index inside the container.
			if (selectedIndex != -1 && containerIndex != -1)
			{
				LnSelectedLabel ll = (LnSelectedLabel)screen.getControl(selectedIndex, containerIndex);
				ll.Focus();
			}
		}
    }
}
