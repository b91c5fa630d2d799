/*
 * Shows advertisements as a vertical list of selectable labels in one container, with a soft-key
 * main menu and a context menu shared by every label. build must run first. It creates the main
 * menu items, then the context items (which copy their texts), then the labels, and then fills
 * both menus. Which menu entries are enabled comes from AdvertisementManager.getEnabled for the
 * focused advertisement. Every handler finds that advertisement through getSelectedDataItem, which
 * also refreshes selectedIndex, then records report data or calls AdvertisementManager before the
 * base behaviour runs.
 */
using System;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;
using System.Drawing;
using com.renvavo.amaze.multimedia.audio;

namespace com.renvavo.amaze.screens
{
    /// <summary>
    /// Screen manager for advertisement results; it holds the menu items it creates and tracks the
    /// focused label so focus can be restored.
    /// </summary>
    class AdvertisementResultScreenManager : ListActionScreenManager
    {
        #region Constants
        public const int NO_REPORT_ACTION = -1;
        #endregion

        #region Attributes

        /// <summary>
        /// Main-menu submenu holding navigation, map and route items; its enabled state follows
        /// index 1 of the getEnabled array.
        /// </summary>
        private MenuItem menuItemOptions;
        private MenuItem menuItemVideo;
        private MenuItem menuItemAudio;
        private MenuItem menuItemDescription;
        private MenuItem menuItemBrowseUrl;

        /// <summary>
        /// One context menu attached to every label in build, so its popup handler must work out
        /// which advertisement opened it.
        /// </summary>
        private ContextMenu resultListContextMenu;
        /// <summary>
        /// Control index, within the container, of the label to focus; -1 means none. build sets it
        /// to the first label, and getSelectedDataItem and getSelectedGeoItem keep it current, so
        /// setFocus returns to the last used label.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Right soft key on screens other than SCREEN_SALES_AND_BENEFITS; its click handler sends
        /// the user to the main menu.
        /// </summary>
        public MenuItem menuItemContinue;
        private MenuItem contextMenuItemNavigation;

        protected MenuItem contextMenuItemMap;
        private MenuItem contextMenuItemRouteMenu;
        private MenuItem contextMenuItemSrcPoint;
        private MenuItem contextMenuItemDstPoint;
        private MenuItem contextMenuItemCall;
        private MenuItem contextMenuItemBrowseURL;
        private MenuItem contextMenuItemDescription;
        private MenuItem contextMenuItemVideo;
        private MenuItem contextMenuItemAudio;
        #endregion

        #region Constructor
        public AdvertisementResultScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId)
            : base(f, currentScreenManagerId)
        {
        }
        #endregion

        #region Screen management methods
        public override LNScreen build()
        {
            //Build main menu & context menu
            initMenuItems();
            initContextMenuItems();

            // The same dictionary text serves as both the screen name and the visible title.
            String title = AmazeDictionary.get("MSales");
            screen.Name = title;
            screen.Title = title;
            AdvertisementManager advManager = dataManager.getAdvertisementManager();
            Advertisement[] advArray = advManager.getAdvertisements();
            // With an empty array no labels are added and selectedIndex stays -1, so setFocus
            // later does nothing.
            int listSize = advArray.Length;

            // Layout is suspended while labels are added and resized; it is resumed at the end of
            // build, after base.build.
            screen.SuspendLayout();

            addContainer();
           
            // Reset before the loop so a rebuild starts with no remembered selection.
            selectedIndex = -1;
            //Get list width
            int listWidth = screen.getControl(containerIndex).ClientSize.Width;
            
            //Calculate label size
            Point point = new Point(LNScreen.StandardXRowStart, 0);

     
            // Each pass adds one label at point and then moves point down by that label's final
            // height, stacking labels with no gaps beyond the added spacing.
            for (int i = 0; i < listSize; i++)
            {
                // The display item may be a string, shown as text, or an Image, shown on top; any
                // other kind gives a label with empty text.
                object ref_item = advArray[i].getItemForResultScreen();

                string text = ref_item is string ? (string)ref_item : "";
                 // Width is the container width minus the left margin on both sides; for example,
                 // a width of 240 with a margin of 5 gives 230. The height starts at 0 and the
                 // label carries the shared context menu and its advertisement as its data object.
                 int j = screen.addSelectedLabelToContainer(containerIndex, new LnControlProperties(text, new Size(listWidth - (point.X*2), 0), point, resultListContextMenu, advArray[i]));

                 // Only the first label's index is kept as the default selection.
                 if (selectedIndex == -1 && i == 0)
                 {
                     selectedIndex = j;
                 }

                LnSelectedLabel currControl = (LnSelectedLabel)screen.getControl(j, containerIndex);
                  currControl.TextAlign = ContentAlignment.TopCenter;
                // Image items get the on-top image plus a transparency mode that depends on
                // whether the label already has a background image.
                if (ref_item is Image)
                {
                    currControl.OnTopImage = (Image)ref_item;
                    if (currControl.hasBackgroundImage())
                    {
                        currControl.Transparency = LNImagePanel.TransparencyStatus.BackgroundImageNonTransparentOnTopImage;
                    }
                    else
                    {
                        currControl.Transparency = LNImagePanel.TransparencyStatus.BackgroundColorNonTransparentOnTopImage;
                    }

                    // The height grows to fit the image, plus spacing. For example, a label 20
                    // high with a 48-high image and spacing 4 becomes 52.
                    currControl.Size = new Size(currControl.Size.Width, Math.Max(currControl.Size.Height, currControl.OnTopImage.Height) + LNScreen.StandardControlVerticalSpacing);
                } 
                else
                {
                    currControl.Size = new Size(currControl.Size.Width, currControl.Size.Height + LNScreen.StandardControlVerticalSpacing);
                }
                // Tab order follows list order and starts just after the container's own index.
                currControl.TabIndex = containerIndex + i + 1;
                currControl.TabStop = true;
                point.Y += currControl.Size.Height;
            }

            // The menus are filled only after all labels exist; the context menu object itself was
            // already attached to each label.
            buildSideMenu();
            buildContextMenu();
            screen.Menu = mainMenu1;

            // base.build runs while layout is still suspended, and the single ResumeLayout
            // follows.
            base.build();
            screen.ResumeLayout(false);

            return screen;
        }

        
        /// <summary>
        /// The base items are created first, because the context items built later copy texts from
        /// fields such as menuItemNavigation and menuItemMap. Local items are created only while
        /// mainMenu1 is null, so later builds reuse them.
        /// </summary>
        protected override void initMenuItems()
        {

            //Buld the screen menu
            base.initMenuItems();
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();

                menuItemMenu = new MenuItem();
                menuItemMenu.Text = AmazeDictionary.get("BMenu");
                menuItemMenu.Popup += new System.EventHandler(this.menuItemMenu_Popup);

                menuItemOptions = new MenuItem();
                menuItemOptions.Text = AmazeDictionary.get("MOptions");
                menuItemOptions.Popup += new System.EventHandler(this.optionsMenu_Popup);

                menuItemMoreInfo = new MenuItem();
                menuItemMoreInfo.Text = AmazeDictionary.get("MoreInfo");
                menuItemMoreInfo.Popup += new System.EventHandler(this.moreInfoMenu_Popup);

                menuItemVideo = new MenuItem();
                menuItemVideo.Text = AmazeDictionary.get("MAdvVi");
                menuItemVideo.Click += new System.EventHandler(this.menuItemVideo_Click);

                menuItemAudio = new MenuItem();
                menuItemAudio.Text = AmazeDictionary.get("MAdvAu");
                menuItemAudio.Click += new System.EventHandler(this.menuItemAudio_Click);

                menuItemDescription = new MenuItem();
                menuItemDescription.Text = AmazeDictionary.get("MAdvDsc");
                menuItemDescription.Click += new System.EventHandler(this.menuItemDescription_Click);

                menuItemBrowseUrl = new MenuItem();
                menuItemBrowseUrl.Text = AmazeDictionary.get("MAdvURL");
                menuItemBrowseUrl.Click += new System.EventHandler(this.menuItemBrowseUrl_Click);

                menuItemContinue = new MenuItem();
                menuItemContinue.Text = AmazeDictionary.get("BCont");
                menuItemContinue.Click += new System.EventHandler(this.menuItemContinue_Click);

                //Create the menu and add it to the left key
                if (screenManagerId.Equals(MainFSM.SCREENS.SCREEN_SALES_AND_BENEFITS))
                {
                    screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemBackClose);
                }
                else
                {
                    screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemContinue);
                } 
            }

        }

        /// <summary>
        /// Clears the main menu and puts back/close on the right key before switching to the
        /// main-menu screen.
        /// </summary>
        public void menuItemContinue_Click(Object sender, EventArgs e)
        {
            mainMenu1.MenuItems.Clear();
            screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemBackClose);
            mainForm.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
        }

        
        /// <summary>
        /// Must run after initMenuItems, because every context item takes its text from the
        /// matching main-menu item, which would otherwise be null.
        /// </summary>
        private void initContextMenuItems()
        {
            resultListContextMenu = new ContextMenu();
            resultListContextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
        
          
            contextMenuItemNavigation = new MenuItem();
            contextMenuItemNavigation.Text = menuItemNavigation.Text;
            contextMenuItemNavigation.Click += new System.EventHandler(this.menuItemRealNav_Click);

            contextMenuItemMap = new MenuItem();
            contextMenuItemMap.Text = menuItemMap.Text ;
            contextMenuItemMap.Click += new System.EventHandler(this.menuItemLastMap_Click);

            // No click handler is attached here; this item only acts as a submenu, filled with
            // source and destination items by getContextRouteMenu.
            contextMenuItemRouteMenu = new MenuItem();
            contextMenuItemRouteMenu.Text = menuItemRouteMenu.Text;
            
            contextMenuItemSrcPoint = new MenuItem();
            contextMenuItemSrcPoint.Text = menuItemSrcPoint.Text;
            contextMenuItemSrcPoint.Click += new System.EventHandler(this.menuItemSrcPoint_Click);
            
            contextMenuItemDstPoint = new MenuItem();
            contextMenuItemDstPoint.Text = menuItemDstPoint.Text;
            contextMenuItemDstPoint.Click += new System.EventHandler(this.menuItemDstPoint_Click);

            contextMenuItemCall = new MenuItem();
            contextMenuItemCall.Text = menuItemCall.Text;
            contextMenuItemCall.Click += new EventHandler(menuItemCall_Click);

            contextMenuItemBrowseURL = new MenuItem();
            contextMenuItemBrowseURL.Text = menuItemBrowseUrl.Text;
            contextMenuItemBrowseURL.Click += new System.EventHandler(this.menuItemBrowseUrl_Click);

            contextMenuItemDescription = new MenuItem();
            contextMenuItemDescription.Text = menuItemDescription.Text;
            contextMenuItemDescription.Click += new System.EventHandler(this.menuItemDescription_Click);

            contextMenuItemVideo = new MenuItem();
            contextMenuItemVideo.Text = menuItemVideo.Text;
            contextMenuItemVideo.Click += new System.EventHandler(this.menuItemVideo_Click);

            contextMenuItemAudio = new MenuItem();
            contextMenuItemAudio.Text = menuItemAudio.Text;
            contextMenuItemAudio.Click += new System.EventHandler(this.menuItemAudio_Click);

            // The context menu is left empty here and filled in buildContextMenu.
            resultListContextMenu.MenuItems.Clear();
        }

        /// <summary>
        /// Returns a GeoItem with the focused advertisement's coordinate. With no selection, a
        /// GeoItem with no coordinate or description set is returned.
        /// </summary>
        protected override GeoItem getSelectedGeoItem(Consts.whatSelectedItem whatSelectedItem)
        {
            GeoItem coordinate = new GeoItem();
            Advertisement advItem = (Advertisement)getSelectedDataItem();

            if (advItem != null)
            {
                 coordinate.setCoordinate( advItem.getCoordinate());

                 // For calls other than CONTEXT_MENU, selectedIndex is refreshed and the
                 // description key is set for the destination, source or weather purpose. Any
                 // other value sets no description.
                 if (whatSelectedItem != Consts.whatSelectedItem.CONTEXT_MENU)
                 {
                     selectedIndex = ((LnContainer)screen.getControl(containerIndex)).getSelectedIndex();
                     switch (whatSelectedItem)
                     {

                         case Consts.whatSelectedItem.DESTINATION:
                             coordinate.setSystemObjectDescription("TRouteDstFromAdvertise");
                             break;

                         case Consts.whatSelectedItem.SOURCE:
                             coordinate.setSystemObjectDescription("TRouteSrcFromAdvertise");
                             break;

                         case Consts.whatSelectedItem.WEATHER:
                             coordinate.setSystemObjectDescription("TWeatherFromAdvertise");
                             break;
                     }
                 }
            }

            return coordinate;
        }
        
        /// <summary>
        /// Requires both a remembered label and a container. It focuses the label and then reports
        /// exposure for the advertisement now selected.
        /// </summary>
        public override void setFocus()
        {
            if (selectedIndex != -1 && containerIndex != -1)
            {
                LnSelectedLabel selectedDefaultLabel = (LnSelectedLabel)screen.getControl(selectedIndex, containerIndex);
                selectedDefaultLabel.Focus();
                reportExposure();
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Focus first moves to the label that opened the menu, so getSelectedDataItem resolves
        /// that label's advertisement rather than an earlier one.
        /// </summary>
        private void contextMenu_Popup(Object sender, EventArgs e)
        {
            if (sender.Equals(resultListContextMenu))
            {
                Control focused = resultListContextMenu.SourceControl;
                focused.Focus();
                screen.Refresh();
            }

            Advertisement currentItem = (Advertisement)getSelectedDataItem();
            // With no advertisement selected, the items keep whatever enabled state they had
            // before.
            if (currentItem == null)
                return;

            //Bring availability of context menu options
            bool[] enabledActionArray = AdvertisementManager.getEnabled(currentItem);
            contextMenuItemNavigation.Enabled = enabledActionArray[1];
            contextMenuItemMap.Enabled = enabledActionArray[1];
            contextMenuItemRouteMenu.Enabled = enabledActionArray[1]; 

            contextMenuItemVideo.Enabled=enabledActionArray[2];
            contextMenuItemAudio.Enabled = enabledActionArray[3];

            contextMenuItemBrowseURL.Enabled = enabledActionArray[4];
            contextMenuItemDescription.Enabled=enabledActionArray[5];

            contextMenuItemCall.Enabled = enabledActionArray[0];
   
        }

        /// <summary>
        /// Applies the same getEnabled array to the main menu as contextMenu_Popup applies to the
        /// context menu.
        /// </summary>
        private void menuItemMenu_Popup(Object sender, EventArgs e)
        {
            Advertisement currentItem = (Advertisement)getSelectedDataItem();
            if (currentItem == null)
                return;

            bool[] enabledActionArray = AdvertisementManager.getEnabled(currentItem);

            menuItemOptions.Enabled = enabledActionArray[1];
            menuItemCall.Enabled = enabledActionArray[0];

            // More Info is enabled if any of indices 2 to 5 is true. For example, only a
            // description (index 5) is enough.
            bool shouldEnableMoreInfo = enabledActionArray[2] || enabledActionArray[3] || enabledActionArray[4] || enabledActionArray[5]; 
            menuItemMoreInfo.Enabled = shouldEnableMoreInfo;
            // Sub-item states are updated only when More Info is enabled; otherwise they keep
            // their earlier values but cannot be reached.
            if (shouldEnableMoreInfo)
            {
                menuItemVideo.Enabled = enabledActionArray[2];
                menuItemAudio.Enabled=enabledActionArray[3];
                menuItemBrowseUrl.Enabled = enabledActionArray[4];
                menuItemDescription.Enabled=enabledActionArray[5];

            }
        }

        private void optionsMenu_Popup(Object sender, EventArgs e)
        {
        }

        private void moreInfoMenu_Popup(Object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Updates the context menu Route menu.
        /// </summary>
        protected MenuItem getContextRouteMenu()
        {
            // The submenu is cleared before adding, so repeated calls leave exactly the source and
            // destination items.
            contextMenuItemRouteMenu.MenuItems.Clear();
            contextMenuItemRouteMenu.MenuItems.Add(contextMenuItemSrcPoint);
            contextMenuItemRouteMenu.MenuItems.Add(contextMenuItemDstPoint);

            return contextMenuItemRouteMenu;
        }


        /// <summary>
        /// Rebuilt from empty on each call; the add order below is the order shown to the user.
        /// </summary>
        private void buildContextMenu()
        {
            resultListContextMenu.MenuItems.Clear();

            resultListContextMenu.MenuItems.Add(contextMenuItemDescription);
            resultListContextMenu.MenuItems.Add(contextMenuItemVideo);
            resultListContextMenu.MenuItems.Add(contextMenuItemAudio);
            resultListContextMenu.MenuItems.Add(contextMenuItemBrowseURL);

            resultListContextMenu.MenuItems.Add(contextMenuItemCall);

            resultListContextMenu.MenuItems.Add(contextMenuItemNavigation);

         
            resultListContextMenu.MenuItems.Add(contextMenuItemMap);

            resultListContextMenu.MenuItems.Add(getContextRouteMenu());
        }

        private MenuItem getOptionsMenu()
        {
            menuItemOptions.MenuItems.Add(menuItemNavigation);

            menuItemOptions.MenuItems.Add(menuItemMap);

            // getRouteMenu supplies the main-menu route submenu; the context menu builds its own
            // separately in getContextRouteMenu.
            menuItemOptions.MenuItems.Add(getRouteMenu());
            return menuItemOptions;
        }

        private MenuItem getMoreInfoMenu()
        {
            menuItemMoreInfo.MenuItems.Add(menuItemBrowseUrl);
            menuItemMoreInfo.MenuItems.Add(menuItemDescription);
            menuItemMoreInfo.MenuItems.Add(menuItemVideo);
            menuItemMoreInfo.MenuItems.Add(menuItemAudio);
            return menuItemMoreInfo;
        }


        private void buildSideMenu()
        {
             menuItemMenu.MenuItems.Add(getMoreInfoMenu());
             menuItemMenu.MenuItems.Add(menuItemCall);
             menuItemMenu.MenuItems.Add(getOptionsMenu());
             menuItemMenu.MenuItems.Add(menuItemMainMenuScreen);
        }

        /// <summary>
        /// Returns null unless the screen's selected control is a container. Otherwise it returns
        /// the selected label's data object and, as a side effect, updates selectedIndex.
        /// </summary>
        protected override object getSelectedDataItem()
        {
            Control control = screen.getSelectedControl();

            if (control == null || !(control is LnContainer))
            {
                return null;
            }
 
            object ao = ((LnContainer)control).getSelectedObject();
            selectedIndex = ((LnContainer)screen.getControl(containerIndex)).getSelectedIndex();
            return ao;
        }
        #endregion

        /// <summary>
        /// Stores the new screen id and enables the menu key again; the right soft key chosen in
        /// initMenuItems is not changed here.
        /// </summary>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            screenManagerId = screenID;
            menuItemMenu.Enabled = true;
        }
        #region media methods

        /// <summary>
        /// Each media handler passes the current selection, which may be null, to the matching
        /// static handler on AdvertisementManager.
        /// </summary>
        private void menuItemVideo_Click(Object sender, EventArgs e)
        {
            Advertisement advertisement = (Advertisement)getSelectedDataItem();
            AdvertisementManager.menuItemVideo_Click(advertisement);
        }

        private void menuItemAudio_Click(Object sender, EventArgs e)
        {
            Advertisement advertisement = (Advertisement)getSelectedDataItem();
            AdvertisementManager.menuItemAudio_Click(advertisement);
        }

        private void menuItemBrowseUrl_Click(Object sender, EventArgs e)
        {
            Advertisement advertisement = (Advertisement)getSelectedDataItem();
            AdvertisementManager.menuItemBrowseUrl_Click(advertisement);
        }

        private void menuItemDescription_Click(Object sender, EventArgs e)
        {
            Advertisement advertisement = (Advertisement)getSelectedDataItem();
            AdvertisementManager.menuItemDescription_Click(advertisement);
        }

        #endregion

        #region report methods

        /// <summary>
        /// Exposure is reported through the advertisement's onFocused and only when something is
        /// selected; setFocus calls this each time it restores focus.
        /// </summary>
        private void reportExposure()
        {
            Object adv = getSelectedDataItem();
            if (adv!=null)
            {
                Advertisement item = (Advertisement)adv;
                item.onFocused();
            }
        }

        protected override void menuItemCall_Click(Object sender, EventArgs e)
        {
           // The report update runs before the base handler performs the call, using action value
           // 3 and the current selection.
           AdvertisementManager.updateAdReportItemAndExposureCount(3,(Advertisement)getSelectedDataItem());
            base.menuItemCall_Click(sender, e);
        }

        protected override void menuItemLastMap_Click(Object sender, EventArgs e)
        {
            
            // The map action is reported for the selected advertisement before the base handler
            // opens the map.
            Advertisement advItem = (Advertisement)getSelectedDataItem();
            AdvertisementManager.mapReportAction(advItem);
            base.menuItemLastMap_Click(sender, e);
        }

        protected override void menuItemDstPoint_Click(Object sender, EventArgs e)
        {
            // With no selection nothing happens: neither the report item is stored nor the base
            // handler called.
            Object selected = getSelectedDataItem();
            if (selected != null)
            {
                Advertisement a = (Advertisement)selected;
                // The browse report item holds field 24 of the advertisement and the strings "5"
                // and "0", in that order.
                dataManager.reportManager.memorizeBrowseReportItem(new String[] { a.getField(24), System.Convert.ToString(5), System.Convert.ToString(0) });
                base.menuItemDstPoint_Click(sender, e);
            }
        }

        protected override void menuItemRealNav_Click(Object sender, EventArgs e)
        {
            // Same guard and report item as the destination handler, followed by the base
            // navigation handler.
            Object selected = getSelectedDataItem();
            if (selected != null)
            {
                Advertisement a = (Advertisement)selected;
                dataManager.reportManager.memorizeBrowseReportItem(new String[] { a.getField(24), System.Convert.ToString(5), System.Convert.ToString(0) });
                base.menuItemRealNav_Click(sender, e);
            }
        }
        #endregion

        #region Advertisement manager methods
        public override bool finalizeScreen(DataManager dm)
        {
            // The manager's exposure-counted state is reset before base finalization, on the
            // manager held in the dataManager field.
            dataManager.getAdvertisementManager().resetIsExposureCounted();
            return base.finalizeScreen(dataManager);
        }
        #endregion

        #region Comm methods
        public override void CommNotify(ParsedResponse pr)
        {
            // Only type 36 is handled here; every response, handled or not, then goes to
            // base.CommNotify.
            int type = pr.getType();

            switch (type)
            {
                case 36:
                    // For type 36 the loading-media message is removed and action 12 is reported
                    // for the current selection.
                    screen.removeFloatingMessage(dataManager.msgIdLoadingMedia);
                    AdvertisementManager.updateAdReportItemAndExposureCount(12, (Advertisement)getSelectedDataItem());
                    ResourceItem[] ri = (ResourceItem[])pr.getData();
                     // The first resource's path is queued in the shared AudioManager, so the data
                     // must hold at least one ResourceItem.
                     string path = ri[0].getResource();
                    AudioManager.getInstance(dataManager).add(path);
                    break;
            }

            base.CommNotify(pr);
        }
        #endregion
    }
}
