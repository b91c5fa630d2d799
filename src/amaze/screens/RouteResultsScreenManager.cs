/*
 * Shows one page of route directions as a scrollable list of numbered rows, each with a direction
 * icon. Level-1 rows can be expanded or collapsed to show or hide the level-2 rows under them.
 * build creates the menus once; UpdateNotify rebuilds every control, including the optional
 * distance/time header, the rows and the Previous/Next buttons, from the data manager's last route
 * search data. The Previous/Next buttons request another page through the data manager, and
 * CommNotify rebuilds the screen when a route error or provider status response arrives. Row
 * heights and level-1 positions are recorded during the rebuild and reused by the expand/collapse
 * handlers to restack rows.
 */
namespace com.renvavo.amaze.screens
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Text;

    using WinControl = System.Windows.Forms.Control;
    using WinMainMenu = System.Windows.Forms.MainMenu;
    using WinMenuItem = System.Windows.Forms.MenuItem;
    using WinContextMenu = System.Windows.Forms.ContextMenu;

    using dataitems;
    using engine;
    using infra.ui;
    using uiitems;
    using util;
    using MainFSM = com.renvavo.amaze.engine.MainFSM;

    /// <summary>
    /// Route results list screen; the same instance serves both the results screen and the
    /// last-results screen, told apart by screenManagerId.
    /// </summary>
    public class RouteResultsScreenManager : ListActionScreenManager
    {
        /// <summary>
        /// Slots in fieldIndex holding the container control index of the Previous and Next
        /// buttons.
        /// </summary>
        private const int BUTTON_PREVIOUS_RESULT = 0;
        private const int BUTTON_NEXT_RESULT = 1;
        /// <summary>
        /// Size of fieldIndex, one slot per paging button.
        /// </summary>
        private const int MAX_NUM_OF_CONTROLS = 2;
        /// <summary>
        /// Response type values compared with ParsedResponse.getType() in CommNotify to decide
        /// whether this screen rebuilds itself.
        /// </summary>
        private const int ROUTE_COMMAND_TYPE = 20;
        private const int PROVIDERS_STATUS_COMMAND_TYPE = 4;
        #region Data members

        /// <summary>
        /// Error text waiting to be shown; set by CommNotify and cleared by UpdateNotify once it
        /// has been placed on the screen, so it appears for one rebuild only.
        /// </summary>
        private string routeErrorDescription;
        private WinMenuItem menuItemOptions;
        private WinMenuItem menuItemCollapseExpand;
        private WinContextMenu resultListContextMenu;
        /// <summary>
        /// Final pixel height of each result row, indexed by row position; used to restack rows
        /// when they are collapsed or expanded. Its length is the number of rows on the page.
        /// </summary>
        private int[] itemsHeight;
        /// <summary>
        /// Row positions of the level-1 rows, in ascending order; getChildIndexes uses neighbouring
        /// entries to find the level-2 rows under a level-1 row.
        /// </summary>
        private ArrayList itemsLevel1Ix;
        /// <summary>
        /// Set when a page has no results; ActivateScreen consumes it to show the advertisement
        /// message once.
        /// </summary>
        private bool showAdvertisement = false;

        protected WinMenuItem contextMenuItemExpandCollapse;
        protected WinMenuItem contextMenuItemMap;
        protected WinMenuItem contextMenuItemCollapse;
        protected WinMenuItem contextMenuItemExpand;

        private RouteProviderData lastRouteSearchData;
        /// <summary>
        /// Page number last rendered, compared with the data's Page so the last-results screen can
        /// skip a rebuild.
        /// </summary>
        private int resultPage;
        /// <summary>
        /// Control index of each paging button, or -1 when that button is not on the current page.
        /// </summary>
        private int[] fieldIndex;

        #endregion

        public RouteResultsScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId)
            : base(f, currentScreenManagerId)
        {
            // Every slot starts at -1 so hasFilledControls reports false before the first rebuild.
            fieldIndex = new int[MAX_NUM_OF_CONTROLS];

            for (int i = 0; i < fieldIndex.Length; i++)
            {
                fieldIndex[i] = -1;
            }
            itemsLevel1Ix = new ArrayList();
        }

        public override LNScreen build()
        {
            // Refreshed on every build so later handlers work on the current search data.
            lastRouteSearchData = dataManager.getLastRouteSearchData();

            // Menus are created only on the first build; mainMenu1 stays non-null afterwards.
            // initMenuItems must run first because initContextMenuItems copies the text of
            // menuItemCollapseExpand.
            if (mainMenu1 == null)
            {
                initMenuItems();
                initContextMenuItems();
            }
            return screen;
        }

        protected override void initMenuItems()
        {
            // Base setup runs first; menuItemMenu, menuItemBackClose and menuItemMap used here and
            // later are inherited members.
            base.initMenuItems();

            this.mainMenu1 = new WinMainMenu();

            this.menuItemMenu = new WinMenuItem();
            this.menuItemMenu.Text = AmazeDictionary.get("BMenu");

            this.menuItemOptions = new WinMenuItem();
            this.menuItemOptions.Text = AmazeDictionary.get("MOptions");
            this.menuItemOptions.Popup += new EventHandler(this.optionsMenu_Popup);

            // Not placed in any menu here; buildOptionsMenu adds it and optionsMenu_Popup decides
            // whether it stays.
            this.menuItemCollapseExpand = new WinMenuItem();
            this.menuItemCollapseExpand.Text = AmazeDictionary.get("Expand");
            this.menuItemCollapseExpand.Click += new EventHandler(this.menuItemExpandCollapse_Click);

            this.mainMenu1.MenuItems.Clear();

            // Attaches the soft-key menu using the Back/Close item set up by the base class.
            this.screen.SetSoftKeyMenu(this.mainMenu1, this.menuItemMenu, this.menuItemBackClose);
        }

        private void initContextMenuItems()
        {
            // The popup handler rebuilds this menu's items every time it opens, so the items
            // created below are only templates.
            this.resultListContextMenu = new WinContextMenu();
            this.resultListContextMenu.Popup += new EventHandler(this.contextMenu_Popup);

            this.contextMenuItemExpandCollapse = new WinMenuItem();
            this.contextMenuItemExpandCollapse.Text = this.menuItemCollapseExpand.Text;
            this.contextMenuItemExpandCollapse.Click += new EventHandler(this.contextMenuItemExpandCollapse_Click);

            this.contextMenuItemMap = new WinMenuItem();
            this.contextMenuItemMap.Text = this.menuItemMap.Text;
            // The map entry reuses the inherited last-map click handler.
            this.contextMenuItemMap.Click += new EventHandler(this.menuItemLastMap_Click);

            this.resultListContextMenu.MenuItems.Clear();
        }

        private void optionsMenu_Popup(object sender, EventArgs e)
        {
            // The expand/collapse entry is removed first and then re-added only when it applies,
            // so the options menu never shows it for level-2 or immutable rows. Its caption
            // follows the row's current state.
            FormattedDirectionsItem item = this.getSelectedItem();
            this.menuItemOptions.MenuItems.Remove(this.menuItemCollapseExpand);

            if (item.getLevel() == 1 && item.getDisplayStatus() != FormattedDirectionsItem.IMMUTABLE)
            {
                this.menuItemCollapseExpand.Text = item.getDisplayStatus() == FormattedDirectionsItem.COLLAPSED ?
                                                   AmazeDictionary.get("Expand") : AmazeDictionary.get("Collapse");
                this.menuItemOptions.MenuItems.Add(this.menuItemCollapseExpand);
            }
        }

        private void contextMenu_Popup(object sender, EventArgs e)
        {
            // When opened from the list, the row under the menu is focused first so that
            // getSelectedItem below returns that row and not the earlier selection.
            if (sender.Equals(this.resultListContextMenu))
            {
                WinControl selectedControl = this.resultListContextMenu.SourceControl;
                selectedControl.Focus();
                // Repaint so the focus highlight moves to the row before the menu appears.
                screen.Refresh(); //Update only the screen collapse the focus
            }

            FormattedDirectionsItem item = this.getSelectedItem();
            this.buildContextMenu(item);
        }

        /// <summary>
        /// True once at least one paging button was added by the last rebuild; the loop stops at
        /// the first filled slot.
        /// </summary>
        private bool hasFilledControls()
        {
            int numOfControls = 0;
            for (int i = 0; i < fieldIndex.Length; i++)
            {
                if (fieldIndex[i] != -1)
                {
                    numOfControls++;
                    break;
                }
            }

            return numOfControls > 0;
        }

        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            FormattedDirectionsItem[] fdi = null;
            // Reset on every rebuild; it is set again below only when the page has no results.
            this.showAdvertisement = false;

            this.screenManagerId = screenID;
            this.lastRouteSearchData = this.dataManager.getLastRouteSearchData();

            // On the last-results screen, a rebuild is skipped when paging controls exist and the
            // page number is unchanged, which keeps the current expand/collapse state. For
            // example, with page 2 already rendered and Page still 2, the method returns here.
            if (screenID == MainFSM.SCREENS.SCREEN_LAST_RESULTS_ROUTE)
            {
                if (this.hasFilledControls() && this.resultPage == this.lastRouteSearchData.Page)
                {
                    return;
                }
            }
            // Past this point the screen is fully rebuilt, so the page number is remembered for
            // the next check above.
            this.resultPage = this.lastRouteSearchData.Page;

            this.menuItemMenu.MenuItems.Clear();
            this.resultListContextMenu.MenuItems.Clear();

            screen.SuspendLayout();

            int labelIndex;
            // Header controls start just below the title area; the Y value advances by each added
            // control's height.
            Point currentControlLocation = new Point(4, screen.StartPointYTitleByClient + 3);

            // Clear all screen controls
            screen.clearControls(false);
            // Button slots are cleared because the controls they pointed to were just removed.
            for (int i = 0; i < fieldIndex.Length; i++)
            {
                fieldIndex[i] = -1;
            }

            this.menuItemMenu.Enabled = true;
            this.containerIndex = -1;
            screen.Name = AmazeDictionary.get("RouteResult");
            screen.Title = screen.Name;

            if (this.lastRouteSearchData != null)
            {
                // Add route header
                if (this.routeErrorDescription != null)
                {
                    // A pending route error replaces the whole list with one full-width label and
                    // is consumed so it is not shown again.
                    labelIndex = screen.addLabel(this.routeErrorDescription, currentControlLocation, LNScreen.ControlSizeType.Maximize_X);
                    screen.setSelectedLabelBackground(labelIndex, Consts.NO_CONTAINER_INDEX, Theme.SUB_TITLE_COLOR);
                    this.routeErrorDescription = null;
                }
                else if ((this.lastRouteSearchData.getResultList() != null) && (this.lastRouteSearchData.getResultList() is FormattedDirectionsItem[]))
                {
                    // The distance and time header rows are shown only on the page that starts at
                    // the first result.
                    if (this.lastRouteSearchData.getFrom() == 0)
                    {
                        string[] routeHeaderData = this.formatRouteHeader();

                        labelIndex = screen.addLabel(routeHeaderData[0], currentControlLocation, LNScreen.ControlSizeType.Centre_X);
                        screen.setSelectedLabelBackground(labelIndex, Consts.NO_CONTAINER_INDEX, Theme.SUB_TITLE_COLOR);
                        uiitems.LnSelectedLabel ctrl = (uiitems.LnSelectedLabel)screen.getControl(labelIndex);
                        ctrl.SpaceToText = LNScreen.StandardXListStart;
                        currentControlLocation.Y += ctrl.Height;

                        labelIndex = screen.addLabel(routeHeaderData[1], currentControlLocation, LNScreen.ControlSizeType.Centre_X);
                        screen.setSelectedLabelBackground(labelIndex, Consts.NO_CONTAINER_INDEX, Theme.SUB_TITLE_COLOR);
                        ctrl = (uiitems.LnSelectedLabel)screen.getControl(labelIndex);
                        ctrl.SpaceToText = LNScreen.StandardXListStart;
                        currentControlLocation.Y += ctrl.Height;
                    }

                    // From here on fdi is non-null, which lets arrangeItems run after the base
                    // build.
                    fdi = (FormattedDirectionsItem[])(this.lastRouteSearchData.getResultList());

                    int numberOfItems = fdi.Length;
                    // Row bookkeeping is rebuilt to match this page's result count.
                    itemsHeight = new int[numberOfItems];
                    this.itemsLevel1Ix.Clear();

                    // Adding container
                    this.addContainer(currentControlLocation);

                    // Adding prev button
                    // Calculate the container width
                    int containerWidth = this.container.ClientSize.Width;

                    // Construct the first location
                    currentControlLocation = new Point(0, 0);

                    // A Previous button is added only when this page does not start at the first
                    // result. Its room is kept above the rows; it is added after them, so that row
                    // i is container control i on every page.
                    if (this.lastRouteSearchData.getFrom() > 0)
                    {
                        // Skips the height reserved for the Previous button placed at Y 0 in the
                        // container.
                        currentControlLocation.Y += LNScreen.StandardButtonYOffset;
                    }

                    int fieldRes = 0;
                    string labelText = null;

                    uiitems.LnSelectedLabel ctrl2 = null;

                    Size sz = this.screen.ClientSize;
                    // The icon side is 15% of the larger screen dimension; on a 240x320 client
                    // that is 320 * 15 / 100 = 48 pixels.
                    int maxSize = Math.Max(sz.Width, this.screen.getClientHeight());
                    int directionIconSize = maxSize * 15 / 100;

                    for (int i = 0; i < numberOfItems; i++)
                    {
                        // Rows are numbered by their running position in the whole result set;
                        // with a running index of 10, the first row on the page is labelled "11.
                        // ...".
                        labelText = (this.lastRouteSearchData.getFromRunningIndex() + i + 1) + ". " + fdi[i].formattedString();
                        // A level-1 row that is not the last row starts collapsed and gets a "+"
                        // marker; onItemExpandCollapse later swaps the first character between "+"
                        // and "-".
                        if (fdi[i].getLevel() == 1)
                        {
                            this.itemsLevel1Ix.Add(i);
                            if (i < numberOfItems - 1)
                            {
                                fdi[i].setDisplayStatus(FormattedDirectionsItem.COLLAPSED);
                                labelText = "+" + labelText;
                            }
                        }

                        fieldRes = screen.addSelectedLabelToContainer(this.containerIndex,
                                                                              new LnControlProperties(labelText,
                                                                                                          new Size(containerWidth, 0),
                                                                                                          currentControlLocation,
                                                                                                          this.resultListContextMenu,
                                                                                                          fdi[i]));
                        // After paging or an empty result, the selection was reset, so the first
                        // row of the new page becomes the selected control.
                        if (this.dataManager.SelectedRouteResultIndex == Consts.FIRST_AVAILABLE_CONTROL_INDEX)
                        {
                            if (i == 0)
                            {
                                this.dataManager.SelectedRouteResultIndex = fieldRes;
                            }
                        }

                        ctrl2 = (uiitems.LnSelectedLabel)screen.getControl(fieldRes, this.containerIndex);
                        // Tab order follows the rows, offset from the container's own index.
                        ctrl2.TabIndex = this.containerIndex + i + 1;
                        ctrl2.TabStop = true;

                        // The row's data item is passed to the icon lookup as a DrivingDirection;
                        // the icon's background is made transparent using the label's own
                        // background colour.
                        ctrl2.OnTopImage = DrivingDirection.getIcon(directionIconSize, directionIconSize,
                                                                    ctrl2.BackColor, (DrivingDirection)fdi[i], false);
                        ctrl2.Transparency = LNImagePanel.TransparencyStatus.BackgroundColorTransparentByDefinedColor;
                        ctrl2.OnTopImagePreDefinedBackgroundColorForTransperacy = ctrl2.BackColor;

                        // Dont calc the height of the new label in HW, calc it by SW
                        string text = ctrl2.Text;
                        Size s = screen.ClientSize;
                        // The bitmap only exists to obtain a Graphics for MeasureString.
                        Bitmap bm = new Bitmap(s.Width, screen.ClientSize.Height);

                        using (Graphics g = Graphics.FromImage(bm))
                        {
                            SizeF tst = g.MeasureString(text, screen.Font);

                            // Width available for text is the label width minus twice the icon
                            // width.
                            int w = ctrl2.Size.Width -
                                (int)((ctrl2.OnTopImage != null ? ctrl2.OnTopImage.Size.Width : 0) * 2);
                            int h = ctrl2.Size.Height;

                            // Estimated wrapped lines are the single-line width divided by the
                            // available width, plus one. For example, 500 px of text in a 220 px
                            // label with a 48 px icon gives w = 124, lines = 4, and a height of 5
                            // text lines. The label only grows, never shrinks.
                            int lines = (int)tst.Width / w;
                            float tmpHeight = (lines + 1) * tst.Height;
                            if (tmpHeight > h)
                            {
                                ctrl2.Size = new Size(ctrl2.Size.Width, (int)tmpHeight);
                            }

                            g.Dispose();
                            bm.Dispose();
                        }
                        ctrl2.onTopImageAlign = screen.getAlign(false);
                        if (ctrl2.OnTopImage != null)
                        {
                            // A row is never shorter than its icon.
                            ctrl2.Size = new Size(ctrl2.Size.Width, Math.Max(ctrl2.Size.Height, ctrl2.OnTopImage.Height));
                        }
                        ctrl2.SpaceToText = 4;

                        // The final height is stored so collapse/expand can restack rows without
                        // measuring again.
                        itemsHeight[i] = ctrl2.Size.Height;
                        currentControlLocation.Y += ctrl2.Size.Height;
                    }

                    if (this.lastRouteSearchData.getFrom() > 0)
                    {
                        // Placed at Y 0 in the room kept above the first row.
                        this.fieldIndex[BUTTON_PREVIOUS_RESULT] = screen.addButton(AmazeDictionary.get("LstPrv"), new Point(LNScreen.StandardControlXStart, 0), this.containerIndex);
                        WinControl b = screen.getControl(this.fieldIndex[BUTTON_PREVIOUS_RESULT], this.containerIndex);
                        b.Click += new EventHandler(this.buttonPreviousResult_click);
                    }

                    // Next is offered only when results remain past this page; with a running
                    // index of 10, 10 rows and a total of 25, 10 + 10 < 25, so the button is added
                    // below the last row.
                    if (this.lastRouteSearchData.getFromRunningIndex() + fdi.Length < this.lastRouteSearchData.getTotal())
                    {
                        // Add next route
                        currentControlLocation.Y += LNScreen.StandardControlVerticalSpacing;
                        currentControlLocation.X = LNScreen.StandardControlXStart;
                        this.fieldIndex[BUTTON_NEXT_RESULT] = screen.addButton(AmazeDictionary.get("LstNxt"), currentControlLocation, this.containerIndex);
                        WinControl b = screen.getControl(this.fieldIndex[BUTTON_NEXT_RESULT], this.containerIndex);
                        b.Click += new EventHandler(this.buttonNextResult_click);
                    }

                    LnContainer contr = (LnContainer)this.screen.getControl(this.containerIndex);
                    // Called after every row has been added to the container.
                    contr.SetResultLabelWidthByNumberOfResults();
                }
                // With no results, the options menu is left out, the whole menu is disabled, the
                // selection is reset and an advertisement is queued for ActivateScreen.
                if (this.lastRouteSearchData.getTotal() > 0)
                {
                    this.menuItemMenu.MenuItems.Add(this.buildOptionsMenu());
                }
                else
                {
                    this.dataManager.SelectedRouteResultIndex = Consts.FIRST_AVAILABLE_CONTROL_INDEX;
                    this.menuItemMenu.Enabled = false;
                    this.showAdvertisement = true;
                }
                // The main-menu entry is added whenever search data exists, even when the menu is
                // disabled.
                this.menuItemMenu.MenuItems.Add(this.menuItemMainMenuScreen);
            }

            screen.Menu = this.mainMenu1;
            base.build();

            // Initial collapsing runs after the base build and only when there are results; fdi is
            // still null when an error label was shown instead of rows.
            if (this.lastRouteSearchData != null)
            {
                if (this.lastRouteSearchData.getTotal() > 0)
                {
                    // Arrange items according to collapse state
                    this.arrangeItems(fdi);
                }
            }

            screen.ResumeLayout(false);
        }

        /// <summary>
        /// Sets up the initial collapsed view. Level-1 rows are stacked from the first row's place
        /// using their stored heights, and level-2 rows are hidden. This happens only on the route
        /// results screen; the last-results screen keeps the positions from the build.
        /// </summary>
        private void arrangeItems(FormattedDirectionsItem[] formattedDirections)
        {
            if (formattedDirections == null)
            {
                return;
            }
            if (this.screenManagerId == MainFSM.SCREENS.SCREEN_RESULTS_ROUTE)
            {
                uiitems.LnSelectedLabel ctrl;
                int totalNumOfItems = formattedDirections.Length;
                // Despite its name, aboveX holds a Y value: row 0's position, which already
                // includes any Previous button room. Each level-1 row is placed at the running Y
                // and the Y grows by that row's stored height. For example, with heights 30 (level
                // 1), 20 (level 2) and 40 (level 1), row 2 moves to row 0's Y plus 30.
                int aboveX = screen.getControl(0, this.containerIndex).Location.Y;

                for (int i = 0; i < totalNumOfItems; i++)
                {
                    // Row i is container control i because the paging buttons are added after the
                    // rows.
                    ctrl = (uiitems.LnSelectedLabel)screen.getControl(i, this.containerIndex);
                    if (formattedDirections[i].getLevel() == 1)
                    {
                        ctrl.Location = new Point(ctrl.Location.X, aboveX);
                        aboveX = aboveX + this.itemsHeight[i];
                    }
                    else if (formattedDirections[i].getLevel() == 2)
                    {
                        ctrl.Visible = false;
                    }
                }
            }
        }

        private WinMenuItem buildOptionsMenu()
        {
            // Rebuilt on each UpdateNotify; the expand/collapse entry is added here and may be
            // removed again by optionsMenu_Popup.
            this.menuItemOptions.MenuItems.Clear();
            this.menuItemOptions.MenuItems.Add(this.menuItemCollapseExpand);
            this.menuItemOptions.MenuItems.Add(this.menuItemMap);

            return this.menuItemOptions;
        }

        private void buildContextMenu(FormattedDirectionsItem formattedDirectionsItem)
        {
            // The map entry is always present, while expand/collapse appears only for a level-1
            // row that is not immutable, with a caption matching its current state.
            this.resultListContextMenu.MenuItems.Clear();
            if (formattedDirectionsItem.getLevel() == 1 && formattedDirectionsItem.getDisplayStatus() != FormattedDirectionsItem.IMMUTABLE)
            {
                this.contextMenuItemExpandCollapse.Text = formattedDirectionsItem.getDisplayStatus() == FormattedDirectionsItem.COLLAPSED ?
                                                          AmazeDictionary.get("Expand") : AmazeDictionary.get("Collapse");
                this.resultListContextMenu.MenuItems.Add(this.contextMenuItemExpandCollapse);
            }
            this.resultListContextMenu.MenuItems.Add(this.contextMenuItemMap);
        }

        public override void CommNotify(ParsedResponse pr)
        {
            // Only a route response carrying an error, or a providers-status response, rebuilds
            // the screen here; every response is still passed to the base class at the end.
            if ((pr.getType() == ROUTE_COMMAND_TYPE &&
                 this.lastRouteSearchData.getError() != null) ||
                (pr.getType() == PROVIDERS_STATUS_COMMAND_TYPE))
            {
                this.routeErrorDescription = null;
                // Set the Error description to be printed on the screen
                if (pr.getType() == ROUTE_COMMAND_TYPE)
                {
                    if (this.lastRouteSearchData.getError() != null)
                    {
                        // The provider's description is used when it has text; otherwise the
                        // dictionary's route-not-found text is shown.
                        if (string.IsNullOrEmpty(this.routeErrorDescription = this.lastRouteSearchData.getError().getDescription()))
                        {
                            this.routeErrorDescription = AmazeDictionary.get("RouteNotFound");
                        }
                    }
                }

                // Rebuilds with the current screen id so the error label or fresh data is drawn.
                this.UpdateNotify(this.screenManagerId);
                // The screen is re-enabled and focused only while no advertisement is currently
                // exposed.
                if (this.dataManager.getAdvertisementManager().getExposedAdvertisementsCounter() < 1)
                {
                    this.screen.Enabled = true;
                    this.setFocus();
                }

                this.notifyToCheckAdvertisementHideCondition();
            }

            base.CommNotify(pr);
            return;
        }

        private void buttonPreviousResult()
        {
            if (this.dataManager.getLastRouteSearchData() == null)
            {
                return;
            }

            // The screen stays disabled while the new page is requested, and the selection is
            // reset so the first row of the incoming page becomes selected.
            this.screen.Enabled = false;
            this.menuItemMenu.MenuItems.Clear();
            this.dataManager.SelectedRouteResultIndex = Consts.FIRST_AVAILABLE_CONTROL_INDEX;
            // Requests the previous page for the same source and destination.
            this.dataManager.addNewRouteRequest(this.dataManager.sourceGeoItem, this.dataManager.destGeoItem, false, ProviderData.StatusType.STATUS_PREV);
        }

        private void buttonPreviousResult_click(object sender, EventArgs e)
        {
            // Base item handling runs before the page request.
            base.itemAction(sender, e);
            this.buttonPreviousResult();
        }

        private void buttonNextResult()
        {
            if (this.dataManager.getLastRouteSearchData() == null)
            {
                return;
            }

            this.screen.Enabled = false;
            this.menuItemMenu.MenuItems.Clear();
            this.dataManager.SelectedRouteResultIndex = Consts.FIRST_AVAILABLE_CONTROL_INDEX;
            // Requests the next page for the same source and destination.
            this.dataManager.addNewRouteRequest(this.dataManager.sourceGeoItem, this.dataManager.destGeoItem, false, ProviderData.StatusType.STATUS_NEXT);
        }

        private void buttonNextResult_click(object sender, EventArgs e)
        {
            base.itemAction(sender, e);
            this.buttonNextResult();
        }

        protected override GeoItem getSelectedGeoItem(Consts.whatSelectedItem whatSelectedItem)
        {
            WinControl selectedControl = screen.getSelectedControl();
            // When a result row is selected, a new GeoItem is built from that row's coordinate. A
            // context-menu request leaves the stored selection index unchanged; other requests
            // update it from the container.
            if ((selectedControl != null) && (selectedControl is LnContainer))
            {
                dataitems.FormattedDirectionsItem itemSelected =
                    (dataitems.FormattedDirectionsItem)((LnContainer)selectedControl).getSelectedObject();

                if (whatSelectedItem != Consts.whatSelectedItem.CONTEXT_MENU)
                {
                    dataManager.SelectedRouteResultIndex = container.getSelectedIndex();
                }

                GeoItem gtemp = new GeoItem();
                gtemp.setCoordinate(itemSelected.getCord());
                return gtemp;
            }
            return base.getSelectedGeoItem(whatSelectedItem);
        }

        /// <summary>
        /// Returns null when the selection is not the result container. As a side effect, it stores
        /// the container's selected index as the current route result index, which
        /// menuItemExpandCollapse_Click relies on.
        /// </summary>
        protected FormattedDirectionsItem getSelectedItem()
        {
            WinControl selectedControl = screen.getSelectedControl();
            if ((selectedControl != null) && (selectedControl is LnContainer))
            {
                dataitems.FormattedDirectionsItem itemSelected =
                    (dataitems.FormattedDirectionsItem)((LnContainer)selectedControl).getSelectedObject();

                dataManager.SelectedRouteResultIndex = container.getSelectedIndex();

                return itemSelected;
            }
            return null;
        }

        public override int itemAction(int indexControl)
        {
            // The base class handles row selection first; the index is then compared with the
            // stored paging button indexes.
            base.itemAction(indexControl); // Will handle the selected object

            if (indexControl == this.fieldIndex[BUTTON_PREVIOUS_RESULT])
            {
                this.buttonPreviousResult();
            }
            else if (indexControl == this.fieldIndex[BUTTON_NEXT_RESULT])
            {
                this.buttonNextResult();
            }
            return indexControl;
        }

        public override void setFocus()
        {
            // Focus is restored only when a row was selected and the result container exists.
            if ((dataManager.SelectedRouteResultIndex != Consts.FIRST_AVAILABLE_CONTROL_INDEX) &&
                (this.containerIndex != Consts.NO_CONTAINER_INDEX))
            {
                int indexToFocus = 0;

                try
                {
                    FormattedDirectionsItem[] totalResultList = (FormattedDirectionsItem[])lastRouteSearchData.getResultList();
                    indexToFocus = this.getClosestIndexToFocusOn(totalResultList, dataManager.SelectedRouteResultIndex);
                }
                catch (Exception)
                {
                    indexToFocus = 0;
                }

                uiitems.LnSelectedLabel ctrl = (uiitems.LnSelectedLabel)screen.getControl(indexToFocus, this.containerIndex);
                ctrl.Focus();
            }
        }

        /// <summary>
        /// Walks back from the given row to the nearest row whose getLevel() value equals
        /// COLLAPSED, stopping at 0, and stores the result as the selection. For example, starting
        /// at 5 where only row 3 matches gives 3; starting at 0 gives 0.
        /// </summary>
        private int getClosestIndexToFocusOn(FormattedDirectionsItem[] totalResultList, int currentIndexToCheck)
        {
            int answer = 0;

            if (currentIndexToCheck > 0)
            {

                if (totalResultList[currentIndexToCheck].getLevel() == FormattedDirectionsItem.COLLAPSED)
                {
                    answer = currentIndexToCheck;
                }
                else
                {
                    answer = this.getClosestIndexToFocusOn(totalResultList, currentIndexToCheck - 1);
                }
            }

            dataManager.SelectedRouteResultIndex = answer;
            return answer;
        }

        public override void ActivateScreen()
        {
            // One-shot flag set by UpdateNotify for an empty result page; it is cleared before the
            // advertisement is shown.
            if (this.showAdvertisement)
            {
                this.showAdvertisement = false;
                this.dataManager.getAdvertisementManager().showAdvertiseMessage(Consts.MESSAGE_VERTICAL_ALIGN.BOTTOM, false, this.screenManagerId);
            }

            base.ActivateScreen();
        }

        private string[] formatRouteHeader()
        {
            StringBuilder sb = new StringBuilder();
            string[] answer = new string[2];

            try
            {
                string[] resultFormatted = new string[2];
                sb.Append(AmazeDictionary.get("RoutDst"));
                sb.Append(' ');
                // The distance is parsed with the app's number format and multiplied by 1000
                // before formatting as meters, so it is treated as kilometers. resultFormatted
                // receives the value and its unit, which are joined with a space.
                StringUtils.getInstance().formatMetersToDistanceString(double.Parse(lastRouteSearchData.getDistance(), Consts.RenvavoNumberFormat) * 1000,
                                                                       dataManager.userSettings.MeasurmentMethod,
                                                                       resultFormatted, false, true, true);
                sb.Append(resultFormatted[0]);
                sb.Append(' ');
                sb.Append(resultFormatted[1]);
                answer[0] = sb.ToString();

                answer[1] = formatSecondsToHoursMinString(this.lastRouteSearchData.getTime());

                sb = null;
            }
            catch (Exception)
            {
            }
            return answer;
        }

        /// <summary>
        /// Builds the travel-time header from a seconds string. intTimeInMinutes holds the parsed
        /// seconds and intTimeInMilis the whole minutes. int.Parse throws on non-integer input,
        /// which formatRouteHeader catches.
        /// </summary>
        private string formatSecondsToHoursMinString(string timeInSeconds)
        {
            StringBuilder sb = new StringBuilder(AmazeDictionary.get("RoutTime"));
            sb.Append(' ');

            int intTimeInMinutes = int.Parse(timeInSeconds);
            int intTimeInMilis = intTimeInMinutes / 60;
            int hours = intTimeInMilis / 60;
            int minutes = intTimeInMilis % 60;

            // Under an hour, minutes are shown with a minimum of 1, so 45 seconds reads as 1
            // minute. Exactly 60 minutes gives the single-hour text. Above that, hours are shown,
            // followed by the leftover minutes when non-zero. For example, 7500 s = 125 min gives
            // the two-hours text plus "5" minutes, and 3660 s gives one hour plus "1" minute.
            if (intTimeInMilis < 60)
            {
                sb.Append(Math.Max(1,intTimeInMilis));
                sb.Append(' ');
                sb.Append(AmazeDictionary.get("RoutMin"));
            }
            else if (intTimeInMilis == 60)
            {
                sb.Append(AmazeDictionary.get("RoutHr"));
            }
            else
            {
                if (hours == 1)
                {
                    sb.Append(AmazeDictionary.get("RoutHr"));
                }
                else if (hours == 2)
                {
                    sb.Append(AmazeDictionary.get("RoutTwoHrs"));
                }
                else
                {
                    sb.Append(hours);
                    sb.Append(' ');
                    sb.Append(AmazeDictionary.get("RoutHrs"));
                }
                if (minutes > 0)
                {
                    sb.Append(' ');
                    sb.Append(AmazeDictionary.get("And"));
                    sb.Append(' ');
                    sb.Append(intTimeInMilis % 60);
                    sb.Append(' ');
                    sb.Append(AmazeDictionary.get("RoutMin"));
                }
            }

            return sb.ToString();
        }

        private void menuItemExpandCollapse_Click(object sender, EventArgs e)
        {
            // Uses the selection index stored by getSelectedItem as the row's control index in the
            // container.
            if (this.dataManager.SelectedRouteResultIndex != Consts.FIRST_AVAILABLE_CONTROL_INDEX && this.containerIndex != Consts.NO_CONTAINER_INDEX)
            {
                uiitems.LnSelectedLabel ctrl = (uiitems.LnSelectedLabel)screen.getControl(
                       this.dataManager.SelectedRouteResultIndex, this.containerIndex);
                this.onItemExpandCollapse(ctrl);
            }
        }

        private void contextMenuItemExpandCollapse_Click(object sender, EventArgs e)
        {
            // Acts on the label that opened the context menu rather than on the stored selection.
            if (this.resultListContextMenu.SourceControl is uiitems.LnSelectedLabel)
            {
                uiitems.LnSelectedLabel ctrl = (uiitems.LnSelectedLabel)this.resultListContextMenu.SourceControl;
                this.onItemExpandCollapse(ctrl);
            }
        }

        /// <summary>
        /// Returns the row indexes under a level-1 row: those after it up to the next level-1 row,
        /// or up to the last row when it is the last level-1 row. With itemsLevel1Ix = [0, 3, 7]
        /// and 9 rows, row 3 gives [4, 5, 6] and row 7 gives [8]. Returns null for a row that is
        /// not level 1 or that has no children.
        /// </summary>
        private int[] getChildIndexes(int controlIndex)
        {
            int numberOfItemsAtLevel1 = this.itemsLevel1Ix.Count;
            int lastItemIx = this.itemsHeight.Length;

            int index = 0;
            int l1Ix = 0;
            bool foundLevel1Ix = false;
            while (!foundLevel1Ix && index < numberOfItemsAtLevel1)
            {
                if ((l1Ix = (int)this.itemsLevel1Ix[index]) == controlIndex)
                {
                    foundLevel1Ix = true;
                }
                else
                {
                    index++;
                }
            }

            int numberOfChildItems = 0;
            if (foundLevel1Ix)
            {
                if (index == numberOfItemsAtLevel1 - 1)
                {
                    numberOfChildItems = lastItemIx - l1Ix - 1;
                }
                else
                {
                    numberOfChildItems = (int)this.itemsLevel1Ix[index+1] - l1Ix - 1;
                }
            }

            if (numberOfChildItems > 0)
            {
                int[] answer = new int[numberOfChildItems];
                for (int i = 0; i < numberOfChildItems; i++)
                {
                    answer[i] = ++l1Ix;
                }
                return answer;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Linear search for currentIndex in the child list; a null list means no children, so the
        /// result is false.
        /// </summary>
        private bool isInChildIndexesOfSelectedItem(int[] childIdexes, int currentIndex)
        {
            if (childIdexes == null)
            {
                return false;
            }
            int numberOfChildItems = childIdexes.Length;

            int index = 0;
            bool foundLevel2Ix = false;
            while (!foundLevel2Ix && index < numberOfChildItems)
            {
                if (childIdexes[index] == currentIndex)
                {
                    foundLevel2Ix = true;
                }
                else
                {
                    index++;
                }
            }
            return foundLevel2Ix;
        }

        private void onItemExpandCollapse(uiitems.LnSelectedLabel selectedControl)
        {
            // The data item's display status is toggled first, and the label's first character is
            // then swapped to match: "-" when expanded, "+" otherwise.
            FormattedDirectionsItem itemSelected = (FormattedDirectionsItem)selectedControl.getDataItem();
            itemSelected.toggleDisplayStatus();

            selectedControl.Text = (itemSelected.getDisplayStatus() == FormattedDirectionsItem.EXPANDED ? "-" : "+") +
                                    selectedControl.Text.Substring(1);
            selectedControl.Refresh(); //The text as the picture are not refresh reset

            int selectedControlIndex = 0;

            bool finish = false;
            // Despite its name, this holds the number of rows on the page; rows are searched by
            // reference to find the clicked label's index.
            int numberOfItemsAtLevel1 = this.itemsHeight.Length;
            while (!finish && selectedControlIndex < numberOfItemsAtLevel1)
            {
                uiitems.LnSelectedLabel currentLabel = (uiitems.LnSelectedLabel)screen.getControl(
                       selectedControlIndex, this.containerIndex);

                if ((object)currentLabel == (object)selectedControl)
                {
                    finish = true;
                }
                else
                {
                    selectedControlIndex++;
                }
            }

            // A label that is not one of the rows is left with its new text, and the layout is not
            // changed.
            if (!finish)
            {
                // Nothing to change
                return;
            }

            int[] childIndexes = this.getChildIndexes(selectedControlIndex);

            // Rows after the clicked one are restacked from its bottom edge. Its children have
            // their visibility flipped rather than set from the new status. Each visible row is
            // moved to the running Y, and the Y grows by that row's stored height, while hidden
            // rows keep their old position. For example, with the clicked row at Y 100 and height
            // 30, and children of height 20 each, expanding puts the children at 130 and 150 and
            // the next level-1 row at 170.
            int nextYLocation = selectedControl.Location.Y + this.itemsHeight[selectedControlIndex];
            for (int controlIndex = selectedControlIndex + 1; controlIndex < numberOfItemsAtLevel1;
                controlIndex++)
            {
                uiitems.LnSelectedLabel currentLabel = (uiitems.LnSelectedLabel)screen.getControl(
                       controlIndex, this.containerIndex);

                if (this.isInChildIndexesOfSelectedItem(childIndexes, controlIndex))
                {
                    currentLabel.Visible = !currentLabel.Visible;
                }

                if (currentLabel.Visible)
                {
                    currentLabel.Location = new Point(currentLabel.Location.X, nextYLocation);
                    nextYLocation = nextYLocation + this.itemsHeight[controlIndex];
                }
            }

            // A full repaint is needed because several rows moved or changed visibility.
            screen.Refresh(); // Active the total update of the screen
        }
    }
}
