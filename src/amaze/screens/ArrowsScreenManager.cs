/*
 * Drives a turn-by-turn navigation screen that shows the next-turn arrow, the current and next
 * street names, remaining distance and time to destination, and a progress bar to the next turn.
 * build lays the controls out in a landscape or a portrait arrangement and records each control's
 * position in parallel index lists, which later lookups go through. animate polls the data manager
 * against values cached from the last display and calls UpdateNotify, which rewrites only what
 * changed, on the UI thread. Route-ended and recalculating states arrive as flags, possibly from
 * other threads, and are shown at once or at the next update. Menu and shortcut-menu handlers keep
 * the soft-key texts and the navigation state in step.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.infra.ui;
using com.renvavo.util;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.multimedia.audio;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.uiitems;


namespace com.renvavo.amaze.screens{
    
    /// <summary>
    /// Controls are tracked by their position in a Controls collection, not by reference, so any
    /// reordering of screen.Controls, such as bringing the shortcut menu to the front, has to be
    /// mirrored in uiItemsIndices; shiftAllScreenIndicesUp does that.
    /// </summary>
    public class ArrowsScreenManager: LNScreenManager    
    {   
        /// <summary>
        /// Values last written to the screen. UpdateNotify rewrites a label only when the data
        /// manager returns a different value, and rebuild resets all three to -1 so the next update
        /// refreshes them.
        /// </summary>
        private int remainingTimeToDestination;
        private int remainingDistanceToDestination;
        int remainingDistanceToNextTurn;
        /// <summary>
        /// Compared by reference with the data manager's objects. After rebuild both are null, so
        /// any non-null direction counts as new.
        /// </summary>
        DrivingDirection nextDrivingDirection = null;
        DrivingDirection currentDrivingDirection = null;
        /// <summary>
        /// Stored in place of a control index when an item's text is drawn in the screen title
        /// rather than in its own control. It differs from -1, which means the item has no control.
        /// </summary>
        private const int ITEM_IS_SHOWN_IN_TITLE = -2;

        /// <summary>
        /// Filled by build from the fitted title font; getTitleFont and getTitleFontHeight return
        /// these, so they hold their defaults until build runs.
        /// </summary>
        public static int ITEM_NEXT_TURN_DISTANCE_FONT_HEIGHT;
        public static int ITEM_NEXT_TURN_DISTANCE_FONT_SIZE = 12;
        /// <summary>
        /// Static, so the every-100th-call night-mode check in animate counts calls from all
        /// instances together.
        /// </summary>
        private static int counter = 0;
        /// <summary>
        /// Width set aside at the left of the portrait container for the progress bar; the arrow
        /// panel starts at this x. Only buildNormal sets it.
        /// </summary>
        private static int progressBarWidth;

        /// <summary>
        /// Set by routeEnded and calculatingNewRoute so the next componentAnimate reports a change
        /// even when no navigation value moved; UpdateNotify clears it.
        /// </summary>
        private bool callRepaint = false;
        /// <summary>
        /// Pending route-end display. Cleared by RouteEndedDisplay, so it is shown once, either at
        /// once when the screen is visible or at the next UpdateNotify or ActivateScreen.
        /// </summary>
        private bool RouteEnded = false;
        /// <summary>
        /// Other screens can set this; UpdateNotify reapplies the colors and clears it. This class
        /// sets the matching flags of the map and radar managers in the same way.
        /// </summary>
        public static bool shouldNightModeBeUpdated = false;
        /// <summary>
        /// Pending recalculation message. UpdateNotify checks it before RouteEnded, and
        /// CalcNewDisplay clears it.
        /// </summary>
        private bool CalcNew = false;
        /// <summary>
        /// Chosen by build from the client area's shape; UpdateNotify, setDayNightColors and
        /// addDrivingProgressBar branch on it, so it must be set before the layout is built.
        /// </summary>
        private bool isWideScreen = false;

        /// <summary>
        /// Created by buildNormal. UpdateNotify gives a street label the small font when the name,
        /// measured in the label's current font, is wider than the label, and the large font
        /// otherwise.
        /// </summary>
        public static Font screenFontLarge = null; 
        public static Font screenFontSmall = null;
        
        /// <summary>
        /// Readable names for the bool parameters of getControlIndex and setControlIndex. IN_SCREEN
        /// and CURRENT_INDEX are both true, so either one passed as isCurrent reads the current
        /// list.
        /// </summary>
        private const bool IN_SCREEN = true;
        private const bool IN_CONTAINER = false;
        private const bool CURRENT_INDEX = true;
        private const bool LAST_INDEX = false;

        /// <summary>
        /// Three parallel lists indexed by itemsInScreen: the control's current index, the index
        /// captured right after build, and whether the control sits directly on the screen (true)
        /// or inside a container (false).
        /// </summary>
        private ArrayList uiItemsIndices = null;
        private ArrayList uiItemsIndicesLast = null;
        private ArrayList uiItemsIndicesLocation = null;
       
        private MenuItem menuItemNavigation;
        private MenuItem menuSideItemMap;
        private MenuItem menuItemNewRoute;
        private MenuItem menuItemStopStart;
        private MenuItem menuItemNightMode;
        private MenuItem menuItemMainMenu;
        
        public const int MAX_TIMES_TO_DISPLAY_SPEED_MESSAGE = 1;
        public static int speedMessageCounter = 0;

        /// <summary>
        /// Delegate types used with Invoke to rerun the matching method on the screen's UI thread.
        /// </summary>
        private delegate void SetCalcNewRouteCallback();
        private delegate void SetImageCallback(int indexControl, Image image);
        private delegate void SetRouteEndedCallback();

        /// <summary>
        /// Positions in the three index lists; ITEM_SUM is their length (13). ITEM_DEMO_SPEED is
        /// never given a control here, so it stays -1.
        /// </summary>
        enum itemsInScreen
        {
            ITEM_NEXT_TURN_IMAGE = 0,
            ITEM_CURRENT_STREET,
            ITEM_NEXT_STREET,
            ITEM_REMAINING_TIME_TO_DESTINATION,
            ITEM_REMAINING_DISTANCE_TO_DESTINATION,
            ITEM_REMAINING_DISTANCE_TO_NEXT_TURN,
            ITEM_PROGRESS_BAR_TO_NEXT_TURN,
            ITEM_DEMO_SPEED,
            ITEM_CONTAINER_VISUAL_INDICATION,
            ITEM_CONTAINER_DD,
            ITEM_TITLE_SCREEN,
            ITEM_IMAGE_FLAG,
            ITEM_IMAGE_CLOCK,
            ITEM_SUM
        }

        public ArrowsScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId)
            : base(f, currentScreenManagerId)
        {

        }

        /// <summary>
        /// Order matters: the index lists must exist before either layout records controls, the
        /// title index exists only after screen.build, and the snapshot into the last list must
        /// come after all indices are set so UpdateNotify can tell whether the shortcut-menu shift
        /// has been applied.
        /// </summary>
        public override LNScreen build()
        {    
            // The title font is fitted to 12% of the height left after the menu bar and the
            // shortcut button; for example, 250 px available gives a 30 px limit. Element 0 of the
            // result is used as the pixel height and element 1 as the font size.
            int maxTitleWidth = 11;
            int availableHeight = screen.getClientHeight() - SystemInformation.MenuHeight - ShortcutMenuItem.getInstance().getShortcutMenuButton().Height;
            int maxTitleHeight = 12 * availableHeight / 100;
            float[] fontHeightAndSize = GUtils.getFontHeight((float)maxTitleWidth, (float)maxTitleHeight, FontStyle.Bold);
            int nextTurnFontheight = (int)fontHeightAndSize[0];
            ITEM_NEXT_TURN_DISTANCE_FONT_HEIGHT = nextTurnFontheight;
            Font defFont = new Font(FontFamily.GenericSansSerif, fontHeightAndSize[1], FontStyle.Bold);
            // The size is stored one point smaller than the fitted one; getTitleFont builds the
            // title font from this value.
            ITEM_NEXT_TURN_DISTANCE_FONT_SIZE = ((int)fontHeightAndSize[1]) - 1;

            // Layout stays suspended while the layout methods add their controls, and is resumed
            // only after the colors are applied.
            screen.setStartPoint();
            screen.SuspendLayout();

            // Resets every entry to -1 (no control) and marks it as on the screen, so items a
            // layout skips read as absent.
            setUpControlIndices();
        
            // Landscape when the client area is wider than it is tall; a square area gets the
            // portrait layout.
            if (screen.ClientSize.Height < screen.ClientSize.Width)
            {
                this.isWideScreen = true;
                this.buildWide();
            }
            else
            {
                this.isWideScreen = false;
                this.buildNormal();
            }

            // buildMenu does nothing when mainMenu1 already exists, so the menu items and their
            // handlers are created once.
            this.buildMenu();

            //Building a label as the title. Label index will be stored.
            screen.Title = " ";

            // Creates the title label; only after this is screen.titleIndex valid to record.
            screen.build(true, dataManager.NightModeOn, false);
            this.setControlIndex(itemsInScreen.ITEM_TITLE_SCREEN, screen.titleIndex, CURRENT_INDEX, IN_SCREEN);

            // Captures the indices before the shortcut menu is brought to the front; UpdateNotify
            // compares current with last to see whether the one-time shift is still due.
            storeCurrentIndicesListInLast();

            // Runs after all indices are recorded, because setDayNightColors finds every control
            // through them.
            setDayNightColors(dataManager.NightModeOn);

            screen.ResumeLayout(false);
            // Added after the snapshot, so it is the last control in screen.Controls and has no
            // entry in the index lists. UpdateNotify later brings it to the front and shifts the
            // recorded indices.
            screen.Controls.Add(ShortcutMenuItem.getInstance());

            // The shortcut menu's mode depends on demo mode and route type; see
            // getShortcutMenuMode.
            ShortcutMenuItem.ShortcutMenuMode mode = getShortcutMenuMode();
            ShortcutMenuItem.getInstance().build(mode, (int)getScreenManagerId());

            // The snapshot above already copied this value, so what changes here is the shared
            // location flag: the container is marked as a top-level control, which
            // shiftAllScreenIndicesUp requires to shift it.
            int indexControlContainerCurrent = getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION,CURRENT_INDEX);
            setControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, indexControlContainerCurrent, LAST_INDEX, IN_SCREEN); 

            return screen;
        }

        /// <summary>
        /// Left column of stacked rows plus a bordered container on the right holding the turn
        /// arrow. Heights are hundredths of the client height minus the shortcut button, after a
        /// 13% title: client 240 with a 40 px button gives 200, a 26 px title and 174 left, so each
        /// 19% row is 33 px with 1 px spacing. Four rows with spacing take about 80%, the same as
        /// the container, and the fifth row, current street, spans the full width below.
        /// </summary>
        public void buildWide()
        {
            int indexLastAdded = -1;
            Point StartPoint = new Point(4, screen.StartPointYTitleByClient);
            Size SizePoint = new Size(0, 0);
            Font screenFont = new Font(screen.Font.Name, screen.Font.Size, FontStyle.Bold);
            // This layout has no visual-indication container, so the item is recorded as -1 and
            // the labels below are added with -1, which places them on the screen itself, as
            // buildNormal does explicitly.
            int indexContainerContainer = -1;
            this.setControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, indexContainerContainer, CURRENT_INDEX, IN_SCREEN);
            LnControlProperties propertiesNonSelected = new LnControlProperties("", SizePoint, StartPoint, true, true, ContentAlignment.TopCenter);
            propertiesNonSelected.ctrlfont = screenFont;
            propertiesNonSelected.borderColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER;
            propertiesNonSelected.borderWidth = Theme.TBT_BORDER_WIDTH;
            propertiesNonSelected.backColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
            propertiesNonSelected.fontColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
            Image distanceImage;
            Image timeImage;
            if (dataManager.NightModeOn)
            {
                distanceImage = ImageManager.getInstance().get("notifications\\distanceLeft_icon_night.png", 24, 24);
                timeImage = ImageManager.getInstance().get("notifications\\timeLeft_icon_night.png", 24, 24);
            }
            else
            {
                distanceImage = ImageManager.getInstance().get("notifications\\distanceLeft_icon.png", 24, 24);
                timeImage = ImageManager.getInstance().get("notifications\\timeLeft_icon.png", 24, 24);
            }

            this.screen.Title = "";
            this.screen.Name = "";
            // In this layout the next street name goes to the title, so the item gets the title
            // marker instead of a control.
            this.setControlIndex(itemsInScreen.ITEM_NEXT_STREET, ITEM_IS_SHOWN_IN_TITLE, CURRENT_INDEX, IN_SCREEN);
            // The title offset is recomputed as 13% of the height above the shortcut button, and
            // the rows share what remains.
            int supLeftHeight = ((int)screen.getClientHeight()) - ShortcutMenuItem.getInstance().getShortcutMenuButton().Height;
            screen.StartPointYTitleByClient = ((int)(13 * supLeftHeight / 100));
            supLeftHeight -= screen.StartPointYTitleByClient;
            double oneHundredthHeight = supLeftHeight / 100.0;
            // maxWidth excludes a 4 px margin on each side. The left column uses widthSupRight,
            // the larger half when maxWidth is odd; for example, 313 gives 157.
            int maxWidth = this.screen.ClientSize.Width - 2 * StartPoint.X;
            int widthSupLeft = maxWidth / 2;
            int widthSupRight = maxWidth - widthSupLeft;
            int heightDistance = (int)(19.0 * oneHundredthHeight);
            int spacing = (int)(1.0 * oneHundredthHeight);
            SizePoint.Width = widthSupRight;
            SizePoint.Height = heightDistance;
            propertiesNonSelected.definedSize = SizePoint;
            indexLastAdded = this.screen.addNonSelectedLabel(indexContainerContainer, propertiesNonSelected);
            this.setControlIndex(itemsInScreen.ITEM_REMAINING_DISTANCE_TO_NEXT_TURN, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            StartPoint.Y += heightDistance + spacing;
            propertiesNonSelected.location = StartPoint;
            // The time label is narrowed by the icon width so the clock icon, placed right after
            // it, keeps the row within the column width.
            SizePoint.Width = widthSupRight - timeImage.Width;
            propertiesNonSelected.definedSize = SizePoint;
            indexLastAdded = screen.addNonSelectedLabel(indexContainerContainer, propertiesNonSelected);
            this.setControlIndex(itemsInScreen.ITEM_REMAINING_TIME_TO_DESTINATION, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            // StartPoint.X moves to the end of the label for the icon and is reset to the margin
            // before the next row.
            StartPoint.X += SizePoint.Width;
            indexLastAdded = screen.addImagePanel(timeImage, StartPoint);
            this.setControlIndex(itemsInScreen.ITEM_IMAGE_CLOCK, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            StartPoint.Y += heightDistance + spacing;
            StartPoint.X = 4;
            propertiesNonSelected.location = StartPoint;
            SizePoint.Width = widthSupRight - timeImage.Width;
            propertiesNonSelected.definedSize = SizePoint;
            indexLastAdded = screen.addNonSelectedLabel(indexContainerContainer, propertiesNonSelected);
            this.setControlIndex(itemsInScreen.ITEM_REMAINING_DISTANCE_TO_DESTINATION, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            StartPoint.X += SizePoint.Width;
            indexLastAdded = screen.addImagePanel(distanceImage, StartPoint);
            this.setControlIndex(itemsInScreen.ITEM_IMAGE_FLAG, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            StartPoint.Y += heightDistance + spacing;
            StartPoint.X = 4;
            propertiesNonSelected.location = StartPoint;
            SizePoint.Width = widthSupRight;
            propertiesNonSelected.definedSize = SizePoint;
            // The progress bar goes on the screen (null container), so its index is recorded as
            // in-screen and is shifted along with the labels.
            indexLastAdded = addDrivingProgressBar(StartPoint, SizePoint,null);
            this.setControlIndex(itemsInScreen.ITEM_PROGRESS_BAR_TO_NEXT_TURN, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            StartPoint.Y += heightDistance + spacing;
            StartPoint.X = 4;
            propertiesNonSelected.location = StartPoint;
            SizePoint.Width = maxWidth;
            propertiesNonSelected.definedSize = SizePoint;
            indexLastAdded = screen.addNonSelectedLabel(indexContainerContainer, propertiesNonSelected);
            this.setControlIndex(itemsInScreen.ITEM_CURRENT_STREET, indexLastAdded, CURRENT_INDEX, IN_SCREEN);

            // The right container starts back at the title offset, just past the column plus one
            // border width and a 4 px gap.
            StartPoint.Y = screen.StartPointYTitleByClient;
            StartPoint.X = widthSupRight + Theme.TBT_BORDER_WIDTH + 4;

            // It fills the rest of the width and 80% of the row height, matching the four stacked
            // rows beside it.
            int maxContainerWidth = maxWidth - StartPoint.X;
            int maxContainerHeight = (int)(80.0 * oneHundredthHeight);

            LnControlProperties proContainerDD = new LnControlProperties("", maxContainerWidth, maxContainerHeight, StartPoint);
            proContainerDD.fontColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
            proContainerDD.backColor = dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND; 
            proContainerDD.borderColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER;
            proContainerDD.withBorder = true;
            proContainerDD.borderWidth = Theme.TBT_BORDER_WIDTH;
            indexLastAdded = screen.addContainer(proContainerDD);
            this.setControlIndex(itemsInScreen.ITEM_CONTAINER_DD, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            // The image size fixes the arrow panel size: the container interior less one border
            // width on each side.
            Image tmpImage = ImageManager.getInstance().get("", maxContainerWidth - 2 * Theme.TBT_BORDER_WIDTH, maxContainerHeight - 2 * Theme.TBT_BORDER_WIDTH);
            indexLastAdded = addDDImagePanel(tmpImage, new Point(Theme.TBT_BORDER_WIDTH,Theme.TBT_BORDER_WIDTH), (LnContainer)screen.getControl(this.getControlIndex(itemsInScreen.ITEM_CONTAINER_DD, CURRENT_INDEX)), this.dataManager.NightModeOn);
            // Recorded as inside the container: shifting the screen's controls does not move it,
            // and lookups pass the DD container index.
            this.setControlIndex(itemsInScreen.ITEM_NEXT_TURN_IMAGE, indexLastAdded, CURRENT_INDEX, !IN_SCREEN);
        }

        /// <summary>
        /// Portrait: a next-street label across the top, then a bordered container holding the
        /// progress bar at left, the arrow at right and the current street below them, then a
        /// bottom row with flag icon, distance, a gap, clock icon and time. Heights are hundredths
        /// of the client height minus the 24 px icon row and the 13% title.
        /// </summary>
        public void buildNormal()
        {
            int indexLastAdded = -1;
            Point StartPoint = new Point(4, screen.getStartPointY());
            Size SizePoint = new Size(0, 0);
            // Static fonts shared with UpdateNotify for fitting street names; the small one is 75%
            // of the screen font size.
            screenFontLarge = new Font(screen.Font.Name, screen.Font.Size, FontStyle.Bold);
            screenFontSmall = new Font(screen.Font.Name, screen.Font.Size*0.75F, FontStyle.Bold);

            
            Image distanceImage;
            Image timeImage;
            if (dataManager.NightModeOn)
            {
                distanceImage = ImageManager.getInstance().get("notifications\\distanceLeft_icon_night.png", 24, 24);
                timeImage = ImageManager.getInstance().get("notifications\\timeLeft_icon_night.png", 24, 24);
            }
            else
            {
                distanceImage = ImageManager.getInstance().get("notifications\\distanceLeft_icon.png", 24, 24);
                timeImage = ImageManager.getInstance().get("notifications\\timeLeft_icon.png", 24, 24);
            }

            this.screen.Title = "";
            this.screen.Name = "";
            // In this layout the distance to the next turn is written to the title, so it gets the
            // title marker.
            this.setControlIndex(itemsInScreen.ITEM_REMAINING_DISTANCE_TO_NEXT_TURN, ITEM_IS_SHOWN_IN_TITLE, CURRENT_INDEX, IN_SCREEN);

            int BSHMenuY = ShortcutMenuItem.getInstance().getShortcutMenuButton().Height;
            // The 24 px icon height is taken off first so the bottom row still fits below the
            // percentage-based rows.
            int supLeftHeight = this.screen.getClientHeight() - distanceImage.Height;
            this.screen.StartPointYTitleByClient = ((int)(13 * supLeftHeight / 100));
            supLeftHeight -= this.screen.StartPointYTitleByClient;
            double oneHundredthHeight = supLeftHeight / 100.0;

            int maxWidth = this.screen.ClientSize.Width - 2 * StartPoint.X;
            int maxHeightVisIndContainer = (int)(60.0 * oneHundredthHeight);

            // Five sixths of the width goes to the arrow image, and the remaining sixth becomes
            // progressBarWidth for the bar; for example, 232 px gives 193 for the arrow and 39 for
            // the bar.
            int widthProgressBar = 5 * maxWidth /6;

            StartPoint.X = 4;
            // Rows start below the title offset computed just above.
            StartPoint.Y += this.screen.StartPointYTitleByClient;

            //PROPERTIES FOR THE NEXT STREET LABEL.
            SizePoint.Width = maxWidth;
            // The next-street label is 17% tall and spans the full inner width; the container
            // starts 18% lower, leaving a 1% gap.
            SizePoint.Height = (int)(17.0 * oneHundredthHeight); 
            LnControlProperties propertiesNonSelected = new LnControlProperties("", SizePoint, StartPoint, true, true, ContentAlignment.TopCenter);
            propertiesNonSelected.ctrlfont = screenFontLarge;
            propertiesNonSelected.borderColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER;
            // This label gets a fixed 3 px border rather than Theme.TBT_BORDER_WIDTH.
            propertiesNonSelected.borderWidth = 3;
            propertiesNonSelected.backColor = Theme.NAME_TBT_ITEM_BACKGROUND;
            propertiesNonSelected.fontColor = Theme.DAY_MODE_COLOR_TEXT;
            indexLastAdded = this.screen.addNonSelectedLabel(-1, propertiesNonSelected);
            this.setControlIndex(itemsInScreen.ITEM_NEXT_STREET, indexLastAdded, CURRENT_INDEX, IN_SCREEN);


            //PROPERTIES FOR VISUAL INDICATION CONTAINER
            ArrowsScreenManager.progressBarWidth = maxWidth - widthProgressBar;
            StartPoint.Y += (int)(18.0 * oneHundredthHeight);
            // The container is 78% tall: 60% for the bar and the arrow, and 18% for the
            // current-street row inside it.
            int heightProgressBar = maxHeightVisIndContainer + (int)(18.0 * oneHundredthHeight);
            LnControlProperties proContainerContainer = new LnControlProperties("", maxWidth, heightProgressBar, StartPoint);
            proContainerContainer.borderColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER;
            proContainerContainer.withBorder = true;
            proContainerContainer.borderWidth = Theme.TBT_BORDER_WIDTH;
            proContainerContainer.fontColor = Theme.DAY_MODE_COLOR_TEXT;
            proContainerContainer.backColor = Theme.NAME_TBT_ITEM_BACKGROUND;
            indexLastAdded = this.screen.addContainer(proContainerContainer);
            this.setControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            // Both container items get the same index, so code that looks up ITEM_CONTAINER_DD
            // finds this container in portrait just as it finds the arrow container in landscape.
            this.setControlIndex(itemsInScreen.ITEM_CONTAINER_DD, indexLastAdded, CURRENT_INDEX, IN_SCREEN);

            LnContainer containerContainer = null;
            containerContainer = (LnContainer)this.screen.getControl(this.getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, CURRENT_INDEX));
            // The children are positioned to fit exactly, so the container does not scroll.
            containerContainer.AutoScroll = false;
            Point StartPointProgressBar = new Point(Theme.TBT_BORDER_WIDTH, Theme.TBT_BORDER_WIDTH);
            // The bar is inset by one border width inside its slice; for example, a 39 px slice
            // and a 2 px border give a 35 px wide bar.
            SizePoint.Width = progressBarWidth - 2 * Theme.TBT_BORDER_WIDTH;
            SizePoint.Height = maxHeightVisIndContainer - 2 * Theme.TBT_BORDER_WIDTH;
            indexLastAdded = addDrivingProgressBar(StartPointProgressBar, SizePoint, containerContainer);
            // Recorded as in-container, so screen-level shifts leave it alone and lookups pass the
            // container index.
            this.setControlIndex(itemsInScreen.ITEM_PROGRESS_BAR_TO_NEXT_TURN, indexLastAdded, CURRENT_INDEX, !IN_SCREEN);

            //INITIAL DIRECTION
            StartPointProgressBar.X = progressBarWidth;
            DrivingDirection firstDrivingDirection = dataManager.getNextDrivingDirection();
            // The arrow panel starts at x = progressBarWidth, right after the bar's slice, and is
            // as tall as the bar.
            Image tmpImage = ImageManager.getInstance().get("",widthProgressBar -2*Theme.TBT_BORDER_WIDTH, maxHeightVisIndContainer-2*Theme.TBT_BORDER_WIDTH);
            indexLastAdded = addDDImagePanel(tmpImage,StartPointProgressBar, containerContainer, this.dataManager.NightModeOn);
            this.setControlIndex(itemsInScreen.ITEM_NEXT_TURN_IMAGE, indexLastAdded, CURRENT_INDEX, !IN_SCREEN);

            StartPointProgressBar.X = Theme.TBT_BORDER_WIDTH;
            // The current street sits 1% below the 60% band, inside the container, full inner
            // width and without a border.
            StartPointProgressBar.Y += maxHeightVisIndContainer + (int)oneHundredthHeight;
            SizePoint.Width = maxWidth - 2 * Theme.TBT_BORDER_WIDTH;
            SizePoint.Height = (int)(17.0 * oneHundredthHeight); 
            propertiesNonSelected.definedSize = SizePoint;
            propertiesNonSelected.location = StartPointProgressBar;
            propertiesNonSelected.withBorder = false;
            propertiesNonSelected.backColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.ARROW_SM_NEXT_STREET_BACKGROUND_COLOR;
            propertiesNonSelected.fontColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
            indexLastAdded = this.screen.addNonSelectedLabel(this.getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, CURRENT_INDEX), propertiesNonSelected);
            this.setControlIndex(itemsInScreen.ITEM_CURRENT_STREET, indexLastAdded, CURRENT_INDEX, !IN_SCREEN);

            StartPoint.X = 6;
            // The bottom row starts 1% below the container: 18% (label plus gap) plus 60% plus 1%
            // past the container top, while the container itself is 78% tall.
            StartPoint.Y += (int)(18.0 * oneHundredthHeight) + maxHeightVisIndContainer + (int)oneHundredthHeight;
            // The flag icon starts at x = 6, and the labels that follow are laid out from that x.
            indexLastAdded = screen.addImagePanel(distanceImage, StartPoint, distanceImage.Size, LNImagePanel.TransparencyStatus.BackgroundColor);
            this.setControlIndex(itemsInScreen.ITEM_IMAGE_FLAG, indexLastAdded, CURRENT_INDEX, IN_SCREEN);


            propertiesNonSelected.withBorder = true;
            propertiesNonSelected.backColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
            propertiesNonSelected.fontColor = this.dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
            SizePoint.Height = distanceImage.Height;
            // Padding multiplies StartPoint.X (6) in the width formula, so the large provider logo
            // takes 36 px instead of 18 px.
            int padding = 3;
            if (engine.Version.getProvidersLogoSize().Equals("large"))
            {
                padding = 6;
            }
            // Both labels share what is left after the two icons, a gap as wide as the shortcut
            // button is tall, and the padding. With maxWidth 232, a 40 px button and padding 3:
            // (232 - 24 - 24 - 40 - 18) / 2 = 63.
            SizePoint.Width = (maxWidth - distanceImage.Width - timeImage.Width - BSHMenuY - padding * StartPoint.X) / 2;     
            StartPoint.X += distanceImage.Width;
            propertiesNonSelected.definedSize = SizePoint;
            propertiesNonSelected.location = StartPoint;
            indexLastAdded = this.screen.addNonSelectedLabel(-1, propertiesNonSelected);
            this.setControlIndex(itemsInScreen.ITEM_REMAINING_DISTANCE_TO_DESTINATION, indexLastAdded, CURRENT_INDEX, IN_SCREEN);

            // After the distance label, a gap as wide as the shortcut menu button is left before
            // the clock icon.
            StartPoint.X += SizePoint.Width + ShortcutMenuItem.getInstance().getShortcutMenuButton().Width;
            indexLastAdded = screen.addImagePanel(timeImage, StartPoint, timeImage.Size, LNImagePanel.TransparencyStatus.BackgroundColor);
            this.setControlIndex(itemsInScreen.ITEM_IMAGE_CLOCK, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
            StartPoint.X += timeImage.Width;
            propertiesNonSelected.definedSize = SizePoint;
            propertiesNonSelected.location = StartPoint;
            indexLastAdded = this.screen.addNonSelectedLabel(-1, propertiesNonSelected);
            this.setControlIndex(itemsInScreen.ITEM_REMAINING_TIME_TO_DESTINATION, indexLastAdded, CURRENT_INDEX, IN_SCREEN);
        }

        /// <summary>
        /// Returns true when anything on this screen needs redrawing; in that case it has already
        /// called UpdateNotify itself.
        /// </summary>
        public override bool animate()
        {
            
            bool shouldRepaint = false;

            // The automatic night-mode check runs on every 100th call only; the counter is shared
            // by all instances.
            if ((++counter % 100) == 0)
            {
                // When the base reports a mode change, this screen recolors itself, and the map
                // and radar screens are flagged to recolor on their next update.
                if (this.changeNightMode(this.dataManager.userSettings.IsAutomaticNightMode))
                {
                    this.setDayNightColors(this.dataManager.NightModeOn);
                    shouldRepaint = true;
                    MapScreenManager.shouldNightModeBeUpdated = true;
                    RadarScreenManager.shouldNightModeBeUpdated = true;
                    
                }
            }

            // componentAnimate runs even when the night-mode check already asked for a repaint, so
            // base.animate runs on every call.
            shouldRepaint = this.componentAnimate() ? true : shouldRepaint;
            if (shouldRepaint)
            {
                // UpdateNotify marshals itself to the UI thread, so this call is valid from
                // whichever thread runs animate.
                UpdateNotify(MainFSM.SCREENS.SCREEN_ARROWS);
            }
            return shouldRepaint;
        }

        /// <summary>
        /// Calls base.animate first so its work always happens, then reports true at the first
        /// cached value that differs from the data manager: next direction, current direction,
        /// distance, then time. Otherwise the result is the base result or a pending callRepaint.
        /// </summary>
        private bool componentAnimate()
        {
            bool shouldRepaint = base.animate();
        
            DrivingDirection drivingDirection = dataManager.getNextDrivingDirection();
            DrivingDirection lastDrivingDirection = dataManager.getCurrentDrivingDirection();
            // A reference comparison, so a new DrivingDirection object with the same content still
            // counts as a change.
            if (nextDrivingDirection != drivingDirection)
            {
                
                return true;
            }
            if (currentDrivingDirection != lastDrivingDirection)
            {
                return true;
            }
            int newdistance = dataManager.getNavigationRemainingDistanceToDestination();
            if (remainingDistanceToDestination != newdistance)
            {
                return true;
            }
            int newTime = dataManager.getNavigationRemainingTimeToDestination();

            if (remainingTimeToDestination != newTime)
            {
                return true;
            }
            int newRemainingDistanceToNextTurn = dataManager.getNavigationRemainingDistanceToNextTurn();
    
            return shouldRepaint || callRepaint;
        }

        /// <summary>
        /// Runs on the UI thread and updates only what changed since the last call. A pending
        /// recalculation message wins over a pending route end, and both return early after
        /// GpsImageNotify without the regular refresh.
        /// </summary>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            this.screenManagerId = screenID;
            // Called from another thread, the method reruns itself through Invoke with the same
            // screen id and does nothing more here.
            if (screen.InvokeRequired)
            {
                LNScreen.SetUpdateNotifyCallback d = new LNScreen.SetUpdateNotifyCallback(this.UpdateNotify);
                screen.Invoke(d, new object[] { screenID });
            }
            else
            {
                this.screenManagerId = screenID;
                // Each update records the arrows screen as the default route screen.
                dataManager.userSettings.DefaultRouteScreen = MainFSM.SCREENS.SCREEN_ARROWS;
                try
                {   
                    // Cleared before anything else, so one repaint request leads to exactly one
                    // extra refresh.
                    callRepaint = false;

                    if (CalcNew)
                    {
                        CalcNewDisplay();
                        screen.GpsImageNotify();
                        return;
                    }
                    else
                    {
                        if (RouteEnded)
                        {
                            RouteEndedDisplay();
                            screen.GpsImageNotify();
                            return;
                        }
                        else
                        {                          
                            // Two slots filled by the StringUtils formatters and then joined; the
                            // array is reused for every value below.
                            string[] retString = new string[2];                          
                            ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();

                            //Ensure the shortCutMenu control is loaded on screen.
                            if (!screen.Controls.Contains(shortcutMenu))
                            {
                                // rebuild removes the shortcut menu, so it may be missing here; it
                                // is re-added at the end of screen.Controls.
                                screen.Controls.Add(shortcutMenu);
                            }

                            // An index above 0 means the menu is not in front. In WinForms,
                            // BringToFront moves a control to index 0 of its parent's Controls,
                            // which pushes every other top-level control one index higher.
                            if (screen.Controls.IndexOf(shortcutMenu) > 0)
                            {
                                //Ensure the shortCutMenu control is the last added.
                                shortcutMenu.BringToFront();
                                int indexCurrentContainer = getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, true);
                                int indexLastContainer = getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, false);

                                // Current equal to last means the indices still match the snapshot
                                // taken in build, before the first move to front. After
                                // shiftAllScreenIndicesUp the current index is one higher, so the
                                // shift happens once: a container at 1 in both lists becomes 2,
                                // and later calls see 2 versus 1. In landscape the
                                // visual-indication container is -1, so the DD container is tested
                                // instead.
                                int indexCurrentContainerDD = getControlIndex(itemsInScreen.ITEM_CONTAINER_DD, true);
                                int indexLastContainerDD = getControlIndex(itemsInScreen.ITEM_CONTAINER_DD, false);

                                //In this case, the shortcut menu hasn't appeared before.
                                if (((indexLastContainer > -1) && ((indexCurrentContainer - indexLastContainer) == 0)) || (isWideScreen && ((indexCurrentContainerDD - indexLastContainerDD) == 0)))
                                {
                                    //In this case, controls of the screen need a one element shift to the right, to preserve the access to all the controls of the screen.
                                    this.shiftAllScreenIndicesUp();  
                                }
                            }

                            // Applies a color change requested by another screen and clears the
                            // request.
                            if (shouldNightModeBeUpdated)
                            {
                                setDayNightColors(dataManager.NightModeOn);
                                shouldNightModeBeUpdated = false;
                            }

                            DrivingDirection drivingDirection = dataManager.getNextDrivingDirection();
                            DrivingDirection lastDrivingDirection = dataManager.getCurrentDrivingDirection();

                            // The cache is updated before the null check, so a null next direction
                            // is recorded too and does not count as new on the next call.
                            if (nextDrivingDirection != drivingDirection)
                            {
                                nextDrivingDirection = drivingDirection;

                                // IN_SCREEN has the same value as CURRENT_INDEX, so both lookups
                                // read the current list, and the arrow panel is fetched from
                                // inside the DD container.
                                if (null != drivingDirection)
                                {
                                    ((DDImagePanel)screen.getControl(this.getControlIndex(itemsInScreen.ITEM_NEXT_TURN_IMAGE, IN_SCREEN), this.getControlIndex(itemsInScreen.ITEM_CONTAINER_DD, IN_SCREEN))).UpdateNotify(drivingDirection);

                                    // Landscape shows the next street in the title; portrait
                                    // writes it to the top label after choosing a font.
                                    if (isWideScreen)
                                    {
                                        screen.UpdateTitle(dataManager.getNavigationFullNextStreetName(), this.dataManager.NightModeOn,false);
                                    }
                                    else
                                    {
        
                                        string StreetNextLable = this.dataManager.getNavigationFullNextStreetName();
                                        int indexLabel = this.getControlIndex(itemsInScreen.ITEM_NEXT_STREET, CURRENT_INDEX);
                                        Control label = this.screen.Controls[indexLabel];
                                        int widthOfLabel = label.Width;
                                        // The bitmap exists only to get a Graphics for
                                        // MeasureString; its size does not affect the measurement.
                                        Bitmap image = new Bitmap((MainFSM.getInstance()).ClientSize.Width, (MainFSM.getInstance()).ClientSize.Height);
                                        Graphics g = System.Drawing.Graphics.FromImage(image);
                                        SizeF s = g.MeasureString(StreetNextLable, (label).Font);
                                        int currentSize = (int)s.Width;
                                        // For example, a name measuring 180 px in a 150 px label
                                        // switches to the small font. The name is not measured
                                        // again, so it can still be wider than the label in the
                                        // small font.
                                        if (currentSize > widthOfLabel)
                                        {
                                            label.Font = screenFontSmall;
                                            
                                        }
                                        else
                                        {
                                            label.Font = screenFontLarge ;
                                        }

                                        // The null first argument selects the overload that writes
                                        // to a top-level control, matching the
                                        // Controls[indexLabel] lookup above.
                                        this.screen.SetTextData(null, indexLabel, StreetNextLable);
                                    }
                                }
                            }

                            if (currentDrivingDirection != lastDrivingDirection)
                            {
                                // As with the next direction, the cache takes the new value even
                                // when it is null.
                                currentDrivingDirection = lastDrivingDirection;

                                if (null != lastDrivingDirection)
                                {
                                    string currentStreet = lastDrivingDirection.getStreet();
                                    int indexLabel = this.getControlIndex(itemsInScreen.ITEM_CURRENT_STREET, CURRENT_INDEX);
                                    int indexContainerVisInd = this.getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, CURRENT_INDEX);
                                    // In portrait this reads from the visual-indication container.
                                    // In landscape that container index is -1, which reads from
                                    // the screen, where that layout put the label.
                                    Control label = this.screen.getControl(indexLabel, indexContainerVisInd);
                                    int widthOfLabel = label.Width;
                                    Bitmap image = new Bitmap((MainFSM.getInstance()).ClientSize.Width, (MainFSM.getInstance()).ClientSize.Height);
                                    Graphics g = System.Drawing.Graphics.FromImage(image);
                                    SizeF s = g.MeasureString(currentStreet, label.Font);
                                    int currentSize = (int)s.Width;
                                    if (currentSize > widthOfLabel)
                                    {
                                        label.Font = screenFontSmall;
                                    }
                                    else
                                    {
                                        label.Font = screenFontLarge;
                                    }

                                    this.screen.SetTextData(indexLabel, currentStreet, indexContainerVisInd);
                                }
                            }                           

                            // A value of -1 from the data manager is cached but not displayed, so
                            // the label keeps its previous text.
                            int tmpNewint = dataManager.getNavigationRemainingDistanceToDestination();

                            if (remainingDistanceToDestination != tmpNewint)
                            {
                                remainingDistanceToDestination = tmpNewint;

                                if (remainingDistanceToDestination > -1)
                                {
                                    StringUtils.getInstance().formatMetersToDistanceString(remainingDistanceToDestination, dataManager.userSettings.MeasurmentMethod, retString, false, false, false);
                                    string tmpNewString = StringUtils.concatStringArray(retString, " ");
                                    this.screen.SetTextData(null, this.getControlIndex(itemsInScreen.ITEM_REMAINING_DISTANCE_TO_DESTINATION, CURRENT_INDEX), tmpNewString);
                                }
                            }

                            tmpNewint = dataManager.getNavigationRemainingTimeToDestination();

                            if (remainingTimeToDestination != tmpNewint)
                            {
                                // Time is formatted before the -1 check and joined with a null
                                // separator, while distances are joined with a space.
                                StringUtils.getInstance().formatSecondsToTimeString(tmpNewint, retString, false);
                                remainingTimeToDestination = tmpNewint;
                                if (remainingTimeToDestination > -1)
                                {                        
                                    string tmpNewString = StringUtils.concatStringArray(retString, null);
                                    screen.SetTextData(null, this.getControlIndex(itemsInScreen.ITEM_REMAINING_TIME_TO_DESTINATION, CURRENT_INDEX), tmpNewString);
                                }
                            }
                            
                            tmpNewint = dataManager.getNavigationRemainingDistanceToNextTurn();


                            if (remainingDistanceToNextTurn != tmpNewint)
                            {
                                remainingDistanceToNextTurn = tmpNewint;
                                if (remainingDistanceToNextTurn > -1)
                                {                             
                                    // The next-turn distance uses different formatter flags from
                                    // the destination distance (true, true instead of false,
                                    // false).
                                    StringUtils.getInstance().formatMetersToDistanceString(remainingDistanceToNextTurn, dataManager.userSettings.MeasurmentMethod, retString, false, true, true);
                                    string tmp = StringUtils.concatStringArray(retString, " ");
                                    
                                    // Portrait shows this distance in the title; landscape has its
                                    // own label for it.
                                    if (!isWideScreen)
                                    {
                                        this.screen.UpdateTitle(tmp, this.dataManager.NightModeOn,false);
                                    }
                                    else
                                    {
                                        this.screen.SetTextData(null, this.getControlIndex(itemsInScreen.ITEM_REMAINING_DISTANCE_TO_NEXT_TURN, CURRENT_INDEX), tmp);
                                    }

                                    // The bar shows the fraction still to drive on the current
                                    // step. With a 500 m step and 200 m remaining, 300/500 = 0.6
                                    // is done and the bar is set to 0.4. At 0 m remaining the
                                    // fraction stays 0, so the bar is set full.
                                    double newPercenatge = 0;
                                    if (remainingDistanceToNextTurn > 0)
                                    {
                                        // Reads the cached current direction, which was refreshed
                                        // earlier in this same call.
                                        newPercenatge = (((double)currentDrivingDirection.getLengthInMeters()) - remainingDistanceToNextTurn) / currentDrivingDirection.getLengthInMeters();
                                    }
                                                              
                                    // The container index is -1 in landscape, which fetches the
                                    // bar from the screen, and is the visual-indication container
                                    // in portrait.
                                    DrivingProgressBar progress = (DrivingProgressBar)screen.getControl(this.getControlIndex(itemsInScreen.ITEM_PROGRESS_BAR_TO_NEXT_TURN, CURRENT_INDEX), this.getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, CURRENT_INDEX));        
                                    progress.setPercentFilled(1-newPercenatge);
                                }
                            }

                            // An open shortcut menu gets the focus back after the labels are
                            // updated.
                            if ((shortcutMenu != null) && (shortcutMenu.Open))
                            {
                                shortcutMenu.Focus();
                            }


                            screen.GpsImageNotify();
                            
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception ends the update without a message; steps after the failing
                    // one, including GpsImageNotify, do not run for this call.
                    return;
                }    
            }
        }

        /// <summary>
        /// Callable from any thread. Sets the route-end flag and a repaint request; the arrival
        /// display is drawn at once only when the screen is visible, and otherwise at the next
        /// UpdateNotify or ActivateScreen. Exceptions from Invoke or the display are swallowed.
        /// </summary>
        public void routeEnded()
        {
            try
            {            	
            	if (screen.InvokeRequired)
                {
                    SetRouteEndedCallback d = new SetRouteEndedCallback(this.routeEnded);
                    screen.Invoke(d);
                }
                else
                {
                    // callRepaint makes the next animate return true even if no navigation value
                    // changes.
                    this.callRepaint = true;
                    this.RouteEnded = true;
                    if (screen.Visible)
                    {
                        this.RouteEndedDisplay();
                    }
                }
            }
            catch (Exception)
            {
                
            }        
        }

        /// <summary>
        /// Only sets the flag: no repaint request and no display, so the arrival view appears at
        /// the next ActivateScreen or UpdateNotify.
        /// </summary>
        public void SetRouteEnded()
        {
            this.RouteEnded = true;
        }
        
        /// <summary>
        /// Same pattern as routeEnded, for the recalculation message. CalcNew is consumed by
        /// CalcNewDisplay, here or from UpdateNotify; ActivateScreen does not check it.
        /// </summary>
        public void calculatingNewRoute()
        {

            try
            {
                if (screen.InvokeRequired)
                {
                    SetCalcNewRouteCallback d = new SetCalcNewRouteCallback(this.calculatingNewRoute);
                    screen.Invoke(d);
                }
                else
                {

                    this.callRepaint = true;
                    this.CalcNew = true;
                    if (screen.Visible)
                    {
                        this.CalcNewDisplay();
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Responses of any type other than 20 are dropped here and never reach the base class.
        /// </summary>
        public override void CommNotify(ParsedResponse response)
        {
            if (response.getType() != 20)
            {
                return;
            }
            
            base.CommNotify(response);
        }

        
        /// <summary>
        /// Returns the panel's index in the collection it joined, the container's when one is given
        /// and the screen's otherwise, or -1 when adding it throws.
        /// </summary>
        public int addDDImagePanel(Image image, Point StartPoint, LnContainer lncontainer, bool isNightMode)
        {
            // The constructor gets the inverse of the night-mode flag.
            DDImagePanel panel = new DDImagePanel(!isNightMode);

            // Inherits the parent's background so the panel blends in; setDayNightColors later
            // sets it from the theme.
            panel.BackColor = (lncontainer != null) ? lncontainer.BackColor : screen.BackColor;
            panel.OnTopImage = image;
            panel.Location = StartPoint;
            // The panel takes the image's exact size, and the pseudo image size is set to match.
            panel.Size = new System.Drawing.Size(panel.OnTopImage.Size.Width, panel.OnTopImage.Size.Height);
            panel.PseudoImageWidth = panel.Size.Width;
            panel.PseudoImageHeight = panel.Size.Height;
            try
            {
                if (lncontainer != null)
                {
                    lncontainer.Controls.Add(panel);

                }
                else
                {
                    screen.Controls.Add(panel);
                }
            }
            catch (Exception)
            {

                return -1;
            }

            if (lncontainer == null)
            {
                return (screen.Controls.IndexOf(panel));
            }
            else
            {
                return (lncontainer.Controls.IndexOf(panel));
            }
        }

        /// <summary>
        /// Same contract as addDDImagePanel: the index in the chosen collection, or -1 if adding
        /// fails. The colors are day-theme defaults; setDayNightColors overrides them afterwards.
        /// </summary>
        public int addDrivingProgressBar(Point StartPoint, Size SizePoint, LnContainer lncontainer)
        {
            DrivingProgressBar panel = new DrivingProgressBar();
            // Copies the layout flag, so build must set isWideScreen before the layout method
            // runs.
            panel.IsWide = isWideScreen;   
            panel.BackColor = Theme.NAME_TBT_ITEM_BACKGROUND;
            panel.BorderColor = Theme.NAME_TBT_ITEM_BORDER;
            panel.Location = StartPoint;
            panel.Size = SizePoint;
            try
            {
                if (lncontainer != null)
                {
                    lncontainer.Controls.Add(panel);

                }
                else
                {
                    screen.Controls.Add(panel);
                }
            }
            catch (Exception)
            {

                return -1;
            }

            if (lncontainer != null)
            {
                return (lncontainer.Controls.IndexOf(panel));
            }
            else
            {
                return (screen.Controls.IndexOf(panel));
            }
        }


        /// <summary>
        /// The left soft key opens a submenu (map, new route, stop/start, night mode, main menu);
        /// the right soft key is menuItemMap, whose text UpdateMenuItemBack switches between map
        /// and close.
        /// </summary>
        private void buildMenu()
        {
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();
                this.menuItemNavigation = new MenuItem();
                this.menuItemMap = new MenuItem();
                this.menuSideItemMap = new MenuItem();
                this.menuItemNewRoute = new MenuItem();
                this.menuItemStopStart = new MenuItem();
                this.menuItemNightMode = new MenuItem();
                this.menuItemMainMenu = new MenuItem();

                this.menuItemNavigation.MenuItems.Add(this.menuSideItemMap);
                this.menuItemNavigation.MenuItems.Add(this.menuItemNewRoute);
                this.menuItemNavigation.MenuItems.Add(this.menuItemStopStart);
                this.menuItemNavigation.MenuItems.Add(this.menuItemNightMode);
                this.menuItemNavigation.MenuItems.Add(this.menuItemMainMenu);
                this.menuItemNavigation.Text = AmazeDictionary.get("BMenu");

                this.menuItemMap.Text = AmazeDictionary.get("MMap");
                this.menuItemMap.Click += new EventHandler(menuItemMap_Click);
                this.menuSideItemMap.Text = AmazeDictionary.get("MMap");
                this.menuSideItemMap.Click += new EventHandler(menuItemSideMap_Click);

                this.menuItemNewRoute.Text = AmazeDictionary.get("TRoutNew");
                this.menuItemNewRoute.Click += new EventHandler(menuItemNewRoute_Click);

                this.menuItemStopStart.Text = AmazeDictionary.get("StopNav");
                this.menuItemStopStart.Click += new EventHandler(menuItemStopStart_Click);

                // The night-mode item names the mode a click will switch to, not the current one.
                this.menuItemNightMode.Text = AmazeDictionary.get((dataManager.NightModeOn) ? "NightModeOff" : "NightModeOn");
                this.menuItemNightMode.Click += new EventHandler(menuItemNightMode_Click);

                this.menuItemMainMenu.Text = AmazeDictionary.get("MMain");
                this.menuItemMainMenu.Click += new EventHandler(menuItemMainMenu_Click);

                // menuItemMap is created here, but its field is not declared in this class.
                screen.SetSoftKeyMenu(mainMenu1, this.menuItemNavigation, this.menuItemMap);
                screen.Menu = mainMenu1;
            }
        }

        /// <summary>
        /// Stop/start item: running in demo shows stop, running for real shows pause, on and paused
        /// shows continue, and anything else disables it along with the night-mode item.
        /// menuItemStopStart_Click performs the action each text names.
        /// </summary>
        public override void UpdateMenu()
        {
            menuItemStopStart.Enabled = true;
            if (dataManager.isTbtRunning())
            {
                if (dataManager.isNavigationInDemoMode())
                {
                    menuItemStopStart.Text = AmazeDictionary.get("StopNav"); 
                }
                else
                {
                    menuItemStopStart.Text = AmazeDictionary.get("NavPaus");                           
                }
                menuItemNightMode.Enabled = true;
            }
            else
            {
                // The night-mode item's enabled state is only changed in the branches that set it:
                // enabled while running, disabled when navigation is off, unchanged when paused.
                if (dataManager.isTbtOn() && dataManager.isTbtPaused())
                {
                    menuItemStopStart.Text = AmazeDictionary.get("NavCont");
                }
                else
                {
                    // Navigation is not in process 
                    menuItemStopStart.Enabled = false;
                    menuItemNightMode.Enabled = false;
                } 
            }

            if (dataManager.NightModeOn)
            {
                menuItemNightMode.Text = AmazeDictionary.get("NightModeOff");
            }
            else
            {                                               
                menuItemNightMode.Text = AmazeDictionary.get("NightModeOn");
            }
        }      

        /// <summary>
        /// Refreshes the menu, shows a pending route end, and rebuilds the shortcut menu only when
        /// the mode it needs differs from its current one, for example after a demo route ends.
        /// </summary>
        public override void ActivateScreen()
        {
            ShortcutMenuItem.getInstance().painterControl = null;
            this.UpdateMenu();
            if (RouteEnded)
            {
                this.RouteEndedDisplay();
            }

            ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
            ShortcutMenuItem.ShortcutMenuMode mode = shortcutMenu.Mode;
            ShortcutMenuItem.ShortcutMenuMode shouldBeMode = this.getShortcutMenuMode();
            if (shouldBeMode != mode) {
                shortcutMenu.build(shouldBeMode, (int)this.getScreenManagerId());
            }

            // The base activation runs last, after this screen's state is current.
            base.ActivateScreen();
        }

        /// <summary>
        /// The index refers to screen.Controls only, not to container children. Out-of-range or
        /// null slots are ignored, and the control at that index must be an LNImagePanel or the
        /// cast throws.
        /// </summary>
        public void SetImage(int indexControl, Image image)
        {
            if ((indexControl < 0) || (indexControl >= screen.Controls.Count))
            {
                return;
            }
            if (screen.Controls[indexControl] == null)
            {
                return;
            }            

            // Called from another thread, the method reruns itself through Invoke with the same
            // arguments.
            if (screen.Controls[indexControl].InvokeRequired)
            {
                SetImageCallback d = new SetImageCallback(this.SetImage);
                screen.Invoke(d, new object[] { indexControl, image });
            }
            else
            {
                ((LNImagePanel)screen.Controls[indexControl]).OnTopImage = image;
            }
        }

        private void menuItemVolume_Click(object sender, EventArgs e)
        {
            AudioManager.getInstance(dataManager).SetVolume(0);
            return;
        }


        /// <summary>
        /// While the shortcut menu is open this soft key acts as close: it closes the menu,
        /// refocuses the screen and resets the key text; otherwise it opens the map.
        /// </summary>
        private void menuItemMap_Click(object sender, EventArgs e)
        {
            ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
            if ((shortcutMenu != null) && (shortcutMenu.Open))
            {
                shortcutMenu.updateShortcutMenuStatus(false, true);
                screen.Focus();
                this.UpdateMenuItemBack();
            }
            else
            {
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAP_FROM_TBT);
            }
        }
        
        /// <summary>
        /// The submenu entry always opens the map, whether or not the shortcut menu is open.
        /// </summary>
        private void menuItemSideMap_Click(object sender, EventArgs e)
        {        
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAP_FROM_TBT);
        }
        
        /// <summary>
        /// Navigation is stopped before the route screen opens.
        /// </summary>
        private void menuItemNewRoute_Click(object sender, EventArgs e)
        {
            dataManager.stopTbt();
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE);        
        }

        /// <summary>
        /// Toggles the mode, updates the menu text, recolors this screen, and flags the map and
        /// radar screens to recolor on their next update.
        /// </summary>
        private void menuItemNightMode_Click(object sender, EventArgs e)
        {
            dataManager.NightModeOn = !dataManager.NightModeOn;	// toggle
            this.UpdateMenu();   
            setDayNightColors(dataManager.NightModeOn);
            MapScreenManager.shouldNightModeBeUpdated = true;
            RadarScreenManager.shouldNightModeBeUpdated = true;
        }   

        /// <summary>
        /// Demo navigation is stopped outright, and real navigation is paused. When not running, a
        /// paused route resumes; in any other state the click does nothing.
        /// </summary>
        private void menuItemStopStart_Click(object sender, EventArgs e)
        {

            if (dataManager.isTbtRunning())
            {
                if(dataManager.isNavigationInDemoMode())
                {
                    dataManager.stopTbt();
                }
                else
                {
                    dataManager.pauseTbt();
                }

                this.UpdateMenu();
            }
            else
            {
                if (dataManager.isTbtPaused())
                {
                    dataManager.continueTbt();
                    this.UpdateMenu();
                }
            }
        }

        private void menuItemScreenLightMode_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Only demo navigation is stopped; a real route keeps running when the main menu opens.
        /// </summary>
        private void menuItemMainMenu_Click(object sender, EventArgs e)
        {
            if (dataManager.isNavigationInDemoMode())
            {
                dataManager.stopTbt();
            }
            screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
        }

        /// <summary>
        /// Disables the whole screen, including its input.
        /// </summary>
        public override void loseFocus()
        {
            this.screen.Enabled = false;
        }

        /// <summary>
        /// Clears the flag first, then shows the arrival arrow, the next street name, empty
        /// current-street and remaining labels, an empty progress bar and an empty title, then
        /// refreshes the menu.
        /// </summary>
        protected void RouteEndedDisplay()
        {
            this.RouteEnded = false;
            // A fresh DrivingDirection carrying only the arrival code is enough for the arrow
            // panel to draw the arrival symbol.
            DrivingDirection arrivalDirection = new DrivingDirection();
            arrivalDirection.setDirectionCode(DrivingDirection.DirectionCode.DIRECTION_CODE_ARRIVAL);
            ((DDImagePanel)screen.getControl(this.getControlIndex(itemsInScreen.ITEM_NEXT_TURN_IMAGE, CURRENT_INDEX), this.getControlIndex(itemsInScreen.ITEM_CONTAINER_DD, IN_SCREEN))).UpdateNotify(arrivalDirection);
            
            
            this.screen.SetTextData(null, this.getControlIndex(itemsInScreen.ITEM_NEXT_STREET, CURRENT_INDEX), this.dataManager.getNavigationFullNextStreetName());
            // The current-street label is addressed through its container, since portrait places
            // it inside the visual-indication container.
            this.screen.SetTextData(null, this.getControlIndex(itemsInScreen.ITEM_CURRENT_STREET, CURRENT_INDEX), "", this.getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, CURRENT_INDEX));
            this.screen.SetTextData(null, this.getControlIndex(itemsInScreen.ITEM_REMAINING_DISTANCE_TO_DESTINATION, CURRENT_INDEX), "");
            this.screen.SetTextData(null, this.getControlIndex(itemsInScreen.ITEM_REMAINING_TIME_TO_DESTINATION, CURRENT_INDEX), "");
            
            ((DrivingProgressBar)screen.getControl(this.getControlIndex(itemsInScreen.ITEM_PROGRESS_BAR_TO_NEXT_TURN, CURRENT_INDEX),this.getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, CURRENT_INDEX))).setPercentFilled(0);
            // The title is cleared because portrait shows the next-turn distance there and
            // landscape the next street.
            screen.UpdateTitle("",this.dataManager.NightModeOn,false);
            UpdateMenu();
        }

        /// <summary>
        /// Clears the flag and replaces the next-street text with the recalculation message.
        /// </summary>
        protected void CalcNewDisplay()
        {
            this.CalcNew = false;
            this.screen.SetTextData(null, this.getControlIndex(itemsInScreen.ITEM_NEXT_STREET, CURRENT_INDEX), (AmazeDictionary.get("CalcNewRoute")));
        }

        /// <summary>
        /// Only Enter is handled. It opens the shortcut menu unless the menu is already open or a
        /// keyboard close has just happened; the method returns false only when it opened the menu.
        /// </summary>
        public override bool handleKeyPress(object sender, KeyPressEventArgs e)
        {
            bool enterHandled = true;

            char key = e.KeyChar;
            if (key == (char)Keys.Enter)
            {
                ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
                // WasShortcutMenuJustClosedByKeyboard suppresses one Enter and is then cleared, so
                // the next Enter opens the menu again.
                if (!shortcutMenu.Open && !shortcutMenu.WasShortcutMenuJustClosedByKeyboard)
                {
                    shortcutMenu.updateShortcutMenuStatus(true, true);
                    this.UpdateMenuItemBack();
                    shortcutMenu.Focus();
                    // Forwards the open action to whichever screen manager is current, which may
                    // be another screen.
                    MainFSM.getInstance().getCurrentScreenManager().handleShortcutMenuAction("app\\shortCutMenu_open_btn.png");
                    enterHandled = false;
                }
                shortcutMenu.WasShortcutMenuJustClosedByKeyboard = false;
            }

            return enterHandled;
        }

        /// <summary>
        /// A new Font is built on each call, from the size stored by build.
        /// </summary>
        public override Font getTitleFont()
        {
            Font ttFont = new Font(screen.Font.Name, (float)ITEM_NEXT_TURN_DISTANCE_FONT_SIZE, FontStyle.Bold);
            return ttFont;
        }

        public override int getTitleFontHeight()
        {
            return ITEM_NEXT_TURN_DISTANCE_FONT_HEIGHT;
        }

        /// <summary>
        /// Demo mode takes precedence; otherwise a running route with RouteType 2 gets the RTTI
        /// variant, and every other case gets the plain real-route mode.
        /// </summary>
        public override ShortcutMenuItem.ShortcutMenuMode getShortcutMenuMode()
        {
            ShortcutMenuItem.ShortcutMenuMode mode;
            if (dataManager.isNavigationInDemoMode())
            {
                mode = ShortcutMenuItem.ShortcutMenuMode.MODE_SCREEN_ARROW_DEMO_ROUTE;
            }
            else
            {
                if (dataManager.isTbtRunning() && dataManager.userSettings.RouteType == 2)
                {
                    mode = ShortcutMenuItem.ShortcutMenuMode.MODE_SCREEN_ARROW_REAL_ROUTE_RTTI;
                }
                else
                {
                    mode = ShortcutMenuItem.ShortcutMenuMode.MODE_SCREEN_ARROW_REAL_ROUTE;
                }
            }
            return mode;
        }

        public override void handleShortcutMenuAction(string iconNameToHandle)
        {
            ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
            // The returned name is not used; only iconNameToHandle decides the branch.
            shortcutMenu.getSelectedTopBarImageName();
            
            switch(iconNameToHandle)
            {
                case "app\\shortCutMenu_open_btn.png":
                case "app\\shortCutMenu_close_btn.png":
                    // Closing returns focus to the screen; opening first refreshes the menu's
                    // contents for the current mode, then focuses it.
                    if(iconNameToHandle.Equals("app\\shortCutMenu_close_btn.png")){
                        screen.Focus();
                    }
                    else
                    {
                        shortcutMenu.checkToUpdateShortcutMenu(this.getShortcutMenuMode(), this.getScreenManagerId(), this.screen);
                        shortcutMenu.Focus();
                    }
                    this.UpdateMenuItemBack();
                    break;
                // Each of these actions closes the shortcut menu before the base class handles it.
                case "app\\reportSpeedTrap_fixed.png":
                case "app\\reportSpeedTrap-reverse_fixed.png":
                case "app\\reportSpeedTrap_mobile.png":
                case "app\\reportSpeedTrap-reverse_mobile.png":
                case "app\\reportSpeedTrap_clear.png":
                case "app\\top_recalcRoute.png_CLICK":
                case "app\\top_demoSpeed.png_CLICK":
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(false,true);	
                    this.UpdateMenuItemBack();			
                    break;
            }
            // The base class sees every action, including the ones handled above.
            base.handleShortcutMenuAction(iconNameToHandle);
        }


        /// <summary>
        /// Every item starts at -1 in both lists and flagged as on-screen; the layout methods
        /// overwrite the items they create.
        /// </summary>
        private void setUpControlIndices()
        {
            uiItemsIndices = new ArrayList();
            uiItemsIndicesLast = new ArrayList();
            uiItemsIndicesLocation = new ArrayList();

            for (int index = 0; index < (int)itemsInScreen.ITEM_SUM; index++)
            {
                uiItemsIndices.Add(-1);
                uiItemsIndicesLast.Add(-1);
                uiItemsIndicesLocation.Add(true);
            }
        }

        /// <summary>
        /// Copies the current indices into the last list; UpdateNotify compares the two lists to
        /// tell whether the shortcut-menu shift has happened.
        /// </summary>
        private void storeCurrentIndicesListInLast()
        {
            for (int index = 0; index < (int)itemsInScreen.ITEM_SUM; index++)
            {
                uiItemsIndicesLast[index] = uiItemsIndices[index];
            }
        }

        /// <summary>
        /// Bringing the shortcut menu to the front adds one to the index of every other top-level
        /// control. Only positive indices of on-screen items are moved. Container children keep
        /// their indices, and the -1 and -2 markers and entries at 0 stay as they are. For example,
        /// a label at 3 becomes 4.
        /// </summary>
        private void shiftAllScreenIndicesUp()
        {
            for (int index = 0; index < (int)itemsInScreen.ITEM_SUM; index++)
            {
                int newIndex = ((int)uiItemsIndices[index]);
                bool isInScreen = (bool)uiItemsIndicesLocation[index];
                if (newIndex > 0)
                {
                    if (isInScreen)
                    {
                        uiItemsIndices[index] = newIndex + 1;
                        // The title's index is also kept by the screen itself, so both copies move
                        // together.
                        if ((int)itemsInScreen.ITEM_TITLE_SCREEN == index)
                        {
                            screen.titleIndex = screen.titleIndex + 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads from the current list when isCurrent is true and from the snapshot taken in build
        /// otherwise.
        /// </summary>
        private int getControlIndex(itemsInScreen itemToGet, bool isCurrent)
        {
            return getControlIndex((int)itemToGet, isCurrent);
        }

        private int getControlIndex(int itemToGet, bool isCurrent)
        {
            int indexControl = -1;
            object tmp = null;
            if (isCurrent)
            {
                tmp = uiItemsIndices[itemToGet];
            }
            else
            {
                tmp = uiItemsIndicesLast[itemToGet];
            }
            // A null entry yields -1, the same value as an item that has no control.
            if (tmp != null)
            {
                indexControl = ((int)tmp);
            }
            return indexControl;
        }

        /// <summary>
        /// The location flag is shared by both lists, so setting a last index also changes the flag
        /// used for the current one.
        /// </summary>
        private void setControlIndex(itemsInScreen itemToSet, int indexToSet, bool isCurrent, bool isAddedToScreen)
        {
            if (isCurrent)
            {
                uiItemsIndices[(int)itemToSet] = indexToSet;
            }
            else
            {
                uiItemsIndicesLast[(int)itemToSet] = indexToSet;
            }
            uiItemsIndicesLocation[(int)itemToSet] = isAddedToScreen;
        }

        /// <summary>
        /// An open shortcut menu is closed, the soft-key text reset and focus returned to the
        /// screen before the base finalizes.
        /// </summary>
        public override bool finalizeScreen(DataManager dm)
        {
            ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
            if ((shortcutMenu != null) && (shortcutMenu.Open))
            {
                shortcutMenu.updateShortcutMenuStatus(false,true);	
                this.UpdateMenuItemBack();	
                screen.Focus();
            }

            return base.finalizeScreen(dm);
        }

        /// <summary>
        /// Sets the right soft key to close while the shortcut menu is open and to map otherwise; a
        /// failure to update the text is ignored.
        /// </summary>
        public void UpdateMenuItemBack()
        {
            string old = "";
            ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
            if ((shortcutMenu != null) && (shortcutMenu.Open))
            {
                old = AmazeDictionary.get("BClose");                                        
            }
            else
            {
                old = AmazeDictionary.get("MMap");      
            }
            try
            {
                screen.updateMenuItemText(this.menuItemMap, old);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets our screen colors accoring to day/night
        /// </summary>
        /// <param name="isNightMode"></param>
        public override void setDayNightColors(bool isNightMode)
        {
            // The base colors come first, then each recorded control is recolored according to its
            // item.
            base.setDayNightColors(isNightMode);
          
            Image image;
            Image image2;
            
            // The flag and clock icons have separate night versions and are reloaded for the new
            // mode.
            if (isNightMode)
            {
                image = ImageManager.getInstance().get("notifications\\distanceLeft_icon_night.png", 24, 24);
                image2 = ImageManager.getInstance().get("notifications\\timeLeft_icon_night.png", 24, 24);
            }
            else
            {
                image = ImageManager.getInstance().get("notifications\\distanceLeft_icon.png", 24, 24);
                image2 = ImageManager.getInstance().get("notifications\\timeLeft_icon.png", 24, 24);
            }

            // Items inside a container are looked up in the arrow container in landscape and in
            // the visual-indication container in portrait, which also holds the arrow in that
            // layout.
            int indexFirstInterestControl = -1;
            if (isWideScreen)
            {
                indexFirstInterestControl = getControlIndex(itemsInScreen.ITEM_CONTAINER_DD, IN_SCREEN);
            }
            else
            {
                indexFirstInterestControl = getControlIndex(itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION, CURRENT_INDEX);
            }
            
            // Each item is handled on its own; an exception for one item skips only that item.
            for (int index = 0; index < (int)itemsInScreen.ITEM_SUM; index++)
            {
                try
                {
                    int ControlIndex = getControlIndex(index, CURRENT_INDEX);
                    bool isInscreen = (bool)uiItemsIndicesLocation[index];
                    // True when the item's index is the title marker: that item's text is in the
                    // title, so the title label is recolored instead.
                    bool isInContainerVisInd = (ControlIndex == ITEM_IS_SHOWN_IN_TITLE);

                    // -1 as the container argument fetches a top-level control, and container
                    // items use the container chosen above.
                    Control currentControl = screen.getControl(ControlIndex, isInscreen ? -1 : indexFirstInterestControl);
                    switch (index)
                    {
                        //Next turn icon .
                        case (int)itemsInScreen.ITEM_NEXT_TURN_IMAGE:
                                // The arrow panel's background follows the box color, and its
                                // transparency mode is set to the background color so the arrow
                                // sits on that color.
                                currentControl.BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
                                ((DDImagePanel)currentControl).transparencyStatus = LNImagePanel.TransparencyStatus.BackgroundColor;
                            break;
                        //Current street legend
                             case (int)itemsInScreen.ITEM_CURRENT_STREET:
                                 currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
                                 currentControl.BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.ARROW_SM_NEXT_STREET_BACKGROUND_COLOR;
                            break;
                        //Next street legend, or the title when it is shown there.
                        case (int)itemsInScreen.ITEM_NEXT_STREET:
                                 // Landscape stores the title marker here, so the title label gets
                                 // the title color; portrait recolors its own label.
                                 if (isInContainerVisInd)
                                 {
                                     //Changing the color that is diplayed in the title bar.
                                     int indexLabelTitle = this.screen.titleIndex;
                                     currentControl = this.screen.getControl(indexLabelTitle);
                                     currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.TITLE_COLOR;

                                 }
                                 else
                                 {
                                     currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
                                     currentControl.BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
                                 }
                            break;
                        //Remaining time to destination.
                             case (int)itemsInScreen.ITEM_REMAINING_TIME_TO_DESTINATION:
                                 currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
                                 currentControl.BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
                            break;
                        //Remaining distance to destination.
                            case (int)itemsInScreen.ITEM_REMAINING_DISTANCE_TO_DESTINATION:
                                currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
                                currentControl.BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
                            break;
                        //Remaining distance to next turn.
                             case (int)itemsInScreen.ITEM_REMAINING_DISTANCE_TO_NEXT_TURN:
                                 // Portrait stores the title marker here, so the title label is
                                 // recolored; landscape recolors its own label.
                                 if (isInContainerVisInd)
                                 {
                                     //Changing the color that is diplayed in the title bar.
                                     int indexLabelTitle = this.screen.titleIndex;
                                     currentControl = this.screen.getControl(indexLabelTitle);
                                     currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.TITLE_COLOR;

                                 }
                                 else
                                 {
                                     currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
                                     currentControl.BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
                                 }
                            break;
                        //Progress Bar to Next Turn and background of the container element to hold around it.
                             case (int)itemsInScreen.ITEM_PROGRESS_BAR_TO_NEXT_TURN:
                                 // The foreground takes the border color and the background
                                 // depends on both mode and layout, since landscape uses the box
                                 // background and portrait a progress-bar color.
                                 currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER; //This go into the DrivingProgress class.
                                 currentControl.BackColor = isNightMode ? (this.isWideScreen? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NIGHT_MODE_PROGRESS_BAR_COLOR_BACKGROUND) :  (this.isWideScreen? Theme.NAME_TBT_ITEM_BACKGROUND: Theme.ARROW_SC_PROGRESS_BAR_BACKGROUND_COLOR);                     
                            break;
                            // In portrait the same container is reached again through
                            // ITEM_CONTAINER_DD, because both items share one index.
                            case (int)itemsInScreen.ITEM_CONTAINER_VISUAL_INDICATION:
                                 currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
                                 currentControl.BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
                                 ((LnContainer)currentControl).BorderColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER;              
                            break;
                             case (int)itemsInScreen.ITEM_CONTAINER_DD:
                                 currentControl.ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
                                 currentControl.BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
                                 ((LnContainer)currentControl).BorderColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER;
                               break;
                        //Flag image in the horiozntal side of the screen.
                             case (int)itemsInScreen.ITEM_IMAGE_FLAG:
                                 ((LNImagePanel)currentControl).OnTopImage = image;
                               break;
                        //Time left image in horizontal side of the screen.
                             case (int)itemsInScreen.ITEM_IMAGE_CLOCK:
                                 ((LNImagePanel)currentControl).OnTopImage = image2;
                               break;
                    }
                }
                catch (Exception)
                {
                    // Any failure here, such as a cast to the wrong control type, moves on to the
                    // next item.
                    continue;
                }
            }
        }

        /// <summary>
        /// Removes the shortcut menu and resets every cached value, so the next UpdateNotify sees
        /// each non-null direction and each value other than -1 as new.
        /// </summary>
        public override void rebuild()
        {
            // build and UpdateNotify both add the shortcut menu back when it is missing.
            screen.Controls.Remove(ShortcutMenuItem.getInstance());
            this.nextDrivingDirection = null;
            this.currentDrivingDirection = null;
            // -1 is the value UpdateNotify does not display, so a data manager that still reports
            // -1 leaves the labels untouched.
            this.remainingDistanceToDestination = -1;
            this.remainingTimeToDestination = -1;
            this.remainingDistanceToNextTurn = -1;
            // The base rebuild runs after the caches are reset.
            base.rebuild();
        }
    }
}
