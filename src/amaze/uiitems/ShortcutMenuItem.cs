/*
 * Draws and drives a full-screen overlay menu as one shared Control. The mode, the list of
 * sub-mode names, the selected sub-mode and the keyboard mark are kept in fields; on every paint,
 * tap and key press layoutItems builds the whole list of hot areas again from those fields and the
 * current size, so no layout is kept between events. A tap takes the first item whose rectangle
 * holds the point, arrow keys move the mark along rows of items, and both end in activate, which
 * stores any chosen value in the iconData table and passes a name to the current screen manager
 * through fire. Icons and their transparency settings are loaded once into static tables.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.tbt;

namespace com.renvavo.amaze.uiitems
{
    /// <summary>
    /// The shortcut menu laid over the Map and Arrows screens. One instance is shared by both. A top
    /// bar holds the close button and the sub-mode icons of the current mode; the selected sub-mode
    /// fills the bottom inner bar; a selected pin or favourite adds the middle items. Every tap is
    /// reported by name to the current screen manager's handleShortcutMenuAction.
    /// </summary>
    public class ShortcutMenuItem : Control
    {
        /// <summary>
        /// Picked by the screen managers' getShortcutMenuMode; decides which sub-modes are shown.
        /// </summary>
        public enum ShortcutMenuMode
        {
            MODE_NONE,
            MODE_SCREEN_ARROW_DEMO_ROUTE,
            MODE_SCREEN_ARROW_REAL_ROUTE,
            MODE_SCREEN_ARROW_REAL_ROUTE_RTTI,
            MODE_MAP_STREET,
            MODE_MAP_STREET_DEMO,
            MODE_MAP_STREET_DEMO_WALK,
            MODE_MAP_STREET_GPS,
            MODE_MAP_STREET_TBT,
            MODE_MAP_STREET_FULL,
            MODE_MAP_STREET10,
            /// <summary>
            /// Everything declared before this value counts as a street mode and gets the zoom
            /// sub-mode in getTabsForMode, so moving a value across it changes the menu.
            /// </summary>
            MODE_MAP_AERIAL,
            MODE_MAP_AERIAL_DEMO,
            MODE_MAP_AERIAL_DEMO_WALK,
            MODE_MAP_AERIAL_GPS,
            MODE_MAP_AERIAL_TBT,
            MODE_MAP_AERIAL_FULL,
            MODE_MAP_AERIAL10
        }

        /// <summary>
        /// The kind decides what activate does with an item and how isSelected decides whether it
        /// is filled.
        /// </summary>
        private enum ItemKind { CLOSE, TAB, MIDDLE, ICON, LIST, PAGE, ZOOM, VOLUME, DEMO_SPEED }

        /// <summary>
        /// A hot area of the menu; key and value name what a tap or Enter on it does.
        /// </summary>
        private class Item
        {
            /// <summary>
            /// One Item is created per hot area on every layout and thrown away after the event.
            /// </summary>
            public ItemKind kind;
            public string key;
            /// <summary>
            /// -1 when unused; otherwise the pin or favourite index, the scale index, the volume,
            /// or the paging or speed direction.
            /// </summary>
            public int value;
            public string text;
            /// <summary>
            /// 0 is the top bar, 1 to 7 the middle items and BOTTOM_ROW the bottom bar; keyboard
            /// moves treat items with equal row values as one row and need the list in row order.
            /// </summary>
            public int row;
            public Rectangle rect;
        }

        // Top bar sub-modes; each name is also its image file. HAMBURGER is the button that opens
        // the menu and CLOSE the one that closes it.
        public const string TOP_BAR_HAMBURGER = "app\\shortCutMenu_open_btn.png";
        public const string TOP_BAR_CLOSE = "app\\shortCutMenu_close_btn.png";
        public const string TOP_BAR_PINS = "app\\top_pins.png";
        public const string TOP_BAR_FAVORITES = "app\\top_favorites.png";
        private const string TOP_BAR_MAP_TYPE = "app\\top_mapType.png";
        private const string TOP_BAR_ZOOM = "app\\top_zoom.png";
        private const string TOP_BAR_NAV_MODE = "app\\top_navigationMode.png";
        private const string TOP_BAR_DRIVING_DIRECTIONS = "app\\top_drivingDirection.png";
        private const string TOP_BAR_CAMERA_REPORTS = "app\\top_cameraReports.png";
        private const string TOP_BAR_RECALC_ROUTE = "app\\top_recalcRoute.png";
        private const string TOP_BAR_DEMO_SPEED = "app\\top_demoSpeed.png";
        private const string TOP_BAR_VOLUME = "app\\top_soundVolume.png";

        // Middle items, acting on the selected pin or favourite.
        public const string MID_NAVIGATE = "mid_navigate";
        public const string MID_WEATHER = "mid_weather";
        public const string MID_ADD_FAVORITE = "mid_addFavorite";
        public const string MID_SRC = "mid_src";
        public const string MID_DST = "mid_dst";
        public const string MID_CALL = "mid_call";
        public const string MID_OPEN_PAGE = "mid_openPage";

        // NEXT_PINS sits on the left and PREV_PINS on the right of the pins bar.
        public const string NEXT_PINS = "next_pins";
        public const string PREV_PINS = "prev_pins";
        public const string FORMATTED_DIRECTIONS_STAR = "formattedDirections_star";
        public const string FORMATTED_DIRECTIONS_POUND = "formattedDirections_pound";

        // Bottom inner bar icons. PREF + name is both the reported name and the image file, except
        // for the two "_CLICK" names, which report a click on a top bar sub-mode.
        public const string BOTTOM_INNER_BAR_ICON_PREF = "app\\";
        /// <summary>
        /// Not an image: every zoom cell reports BOTTOM_INNER_BAR_ICON_PREF + "zoomKey", and the
        /// chosen scale index travels in iconData.
        /// </summary>
        public const string BOTTOM_INNER_BAR_ZOOM_KEY = "zoomKey";
        public const string BOTTOM_INNER_BAR_MAP_MODE_VECTOR = "mapMode_vector.png";
        public const string BOTTOM_INNER_BAR_MAP_MODE_RASTER = "mapMode_raster.png";
        public const string BOTTOM_INNER_BAR_MAP_MODE_AERIAL = "mapMode_aerial.png";
        public const string BOTTOM_INNER_BAR_MAP_MODE_HYBRID = "mapMode_hybrid.png";
        public const string BOTTOM_INNER_BAR_NAV_HEADUP = "navMode_northUp.png";
        public const string BOTTOM_INNER_BAR_NAV_ROTATE = "navMode_headUp.png";
        public const string BOTTOM_INNER_BAR_NAV_3D = "navMode_3d.png";
        public const string BOTTOM_INNER_BAR_CENTER_GPS = "centerGps.png";
        public const string BOTTOM_INNER_BAR_CENTER_REPORT_FIXED = "reportSpeedTrap_fixed.png";
        public const string BOTTOM_INNER_BAR_CENTER_REPORT_FIXED_REVERSE = "reportSpeedTrap-reverse_fixed.png";
        public const string BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE = "reportSpeedTrap_mobile.png";
        public const string BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE_REVERSE = "reportSpeedTrap-reverse_mobile.png";
        public const string BOTTOM_INNER_BAR_CENTER_REPORT_CLEAN = "reportSpeedTrap_clear.png";
        // Opens the radar screen (PREF + name is Consts.RADAR_PATH).
        public const string BOTTOM_INNER_BAR_RADAR = "Radar.png";

        // Suffixes of the icon data keys and of the reported names.
        public const string BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX = "_CLICK";
        /// <summary>
        /// Data keys are built as a name plus a suffix; for example TOP_BAR_FAVORITES plus this
        /// suffix holds the index of the selected favourite.
        /// </summary>
        public const string BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX = "_BOTTOM_INNER_BAR_SELECTED_VALUE";
        public const string BOTTOM_INNER_BAR_LAST_INDEX_CLICKED_SUFFIX = "_BOTTOM_INNER_BAR_LAST_INDEX_CLICKED";
        public const string BOTTOM_INNER_BAR_LAST_INDEX_FOR_MORE_INFO_SUFFIX = "_BOTTOM_INNER_BAR_LAST_INDEX_FOR_MORE_INFO";
        /// <summary>
        /// Holds the volume last tapped on the volume bar.
        /// </summary>
        private const string BOTTOM_INNER_BAR_MARKED_VALUE_SUFFIX = "_BOTTOM_INNER_BAR_MARKED_VALUE";
        /// <summary>
        /// The code always reads and writes this key with BOTTOM_INNER_BAR_ICON_PREF in front of
        /// it.
        /// </summary>
        public const string BOTTOM_INNER_BAR_ZOOM_KEY_SELECTED_VALUE_SUFFIX = BOTTOM_INNER_BAR_ZOOM_KEY + BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX;

        /// <summary>
        /// activate sends this with BOTTOM_INNER_BAR_ICON_PREF in front; getImage drops the
        /// "_CLICK" suffix, which gives exactly TOP_BAR_RECALC_ROUTE, so both names share one
        /// image.
        /// </summary>
        public const string BOTTOM_INNER_BAR_RECALCULATE_ROUTE = "top_recalcRoute.png" + BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX;
        public const string BOTTOM_INNER_BAR_DEMO_NAVIGATE = "top_demoSpeed.png" + BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX;

        /// <summary>
        /// Results per server page, so also the number of pins in the bar and the icons shown per
        /// page of a longer bar.
        /// </summary>
        public const int AMOUNT_OF_ICONS_IN_PAGE = 10;

        /// <summary>
        /// Row number of the bottom bar; it is above the highest middle row (7), so the bottom bar
        /// always comes last when stepping through rows.
        /// </summary>
        private const int BOTTOM_ROW = 100;
        /// <summary>
        /// Pause after the last arrow key press on the zoom bar before the zoom is reported.
        /// </summary>
        private const int ZOOM_DELAY_IN_MSECS = 1000;

        /// <summary>
        /// Created by getInstance on first use and reused afterwards.
        /// </summary>
        private static ShortcutMenuItem instance = null;
        private static Image shortcutMenuButton = null;
        /// <summary>
        /// Images by key, including null for a missing file, so a missing file is looked up only
        /// once; imageAttributes holds an entry only for images that loaded.
        /// </summary>
        private static Hashtable images = new Hashtable();
        private static Hashtable imageAttributes = new Hashtable();

        /// <summary>
        /// Control under the menu, painted as its background (the map); null paints a plain one.
        /// </summary>
        public Control painterControl = null;

        /// <summary>
        /// Set by a screen before it opens the map; the next build selects this sub-mode once.
        /// </summary>
        public string lastTopIconNameThatWasMarked = null;

        /// <summary>
        /// checkToUpdateShortcutMenu compares the mode and screenId it gets against these to decide
        /// whether to rebuild.
        /// </summary>
        private ShortcutMenuMode mode = ShortcutMenuMode.MODE_NONE;
        private bool open = false;
        private int screenId = -1;
        /// <summary>
        /// Ordered sub-mode names of the top bar, from getTabsForMode.
        /// </summary>
        private ArrayList tabs = new ArrayList();
        private string selectedTab = "";
        /// <summary>
        /// The keyboard mark is kept as a key and value pair rather than an index, because the item
        /// list is built anew for every event; indexOfMarked finds it again.
        /// </summary>
        private string markedKey = null;
        private int markedValue = -1;
        /// <summary>
        /// Index of the first favourite shown; selectTab sets it to a multiple of
        /// AMOUNT_OF_ICONS_IN_PAGE and favourites paging moves it one page at a time.
        /// </summary>
        private int listPageStart = 0;
        /// <summary>
        /// Values shared with the screen managers through getIconData and addIconData, such as the
        /// selected pin, favourite and scale.
        /// </summary>
        private Hashtable iconData = new Hashtable();
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread.
        /// </summary>
        private Timer zoomTimer = new Timer();
        /// <summary>
        /// Kept between paints and made again only when painterControl changes size.
        /// </summary>
        private Bitmap background = null;
        /// <summary>
        /// True only while paintBackground copies painterControl; causeRefresh checks it.
        /// </summary>
        private bool isCopyingBackground = false;

        public static ShortcutMenuItem getInstance()
        {
            if (instance == null)
            {
                instance = new ShortcutMenuItem();
            }
            return instance;
        }

        private ShortcutMenuItem()
        {
            // Hidden until updateShortcutMenuStatus opens it, and it fills its parent.
            Visible = false;
            Dock = DockStyle.Fill;
            DoubleBuffered = true;
            zoomTimer.Interval = ZOOM_DELAY_IN_MSECS;
            zoomTimer.Tick += new EventHandler(zoomTimer_Tick);
        }

        public ShortcutMenuMode Mode
        {
            get { return mode; }
        }

        public bool Open
        {
            get { return open; }
        }

        /// <summary>
        /// True while a page of pins was asked for and has not arrived; the paging arrows wait.
        /// </summary>
        public bool WaitingForPinsResponse { get; set; }

        /// <summary>
        /// Set when an Enter closed the menu, so the screen's own Enter handling does not reopen
        /// it; the screen clears it.
        /// </summary>
        public bool WasShortcutMenuJustClosedByKeyboard { get; set; }

        /// <summary>
        /// Sets the sub-modes for the mode and selects the first one, or the one a screen asked
        /// for through lastTopIconNameThatWasMarked.
        /// </summary>
        public void build(ShortcutMenuMode mode, int screenId)
        {
            this.mode = mode;
            this.screenId = screenId;
            tabs = getTabsForMode(mode);
            // The first sub-mode is selected, or none when the mode has no sub-modes.
            selectTab(tabs.Count > 0 ? (string)tabs[0] : "");
            // Runs after the default choice, so a sub-mode asked for by a screen takes its place.
            applyLastTopIconName();
            Invalidate();
        }

        /// <summary>
        /// Puts the menu on the screen and rebuilds it when the mode or the screen changed;
        /// otherwise only takes a pending lastTopIconNameThatWasMarked and repaints.
        /// </summary>
        public void checkToUpdateShortcutMenu(ShortcutMenuMode mode, MainFSM.SCREENS screenId, LNScreen screen)
        {
            // Adding a control that already has a parent moves it, so the single instance follows
            // whichever screen called last.
            if (!screen.Controls.Contains(this))
            {
                screen.Controls.Add(this);
            }
            // A new mode or screen rebuilds from the first sub-mode; otherwise the current
            // selection is kept.
            if (mode != this.mode || (int)screenId != this.screenId)
            {
                build(mode, (int)screenId);
            }
            else
            {
                // The sub-modes are worked out again because they depend on whether turn-by-turn
                // is running; the selection changes only when its sub-mode is gone.
                tabs = getTabsForMode(mode);
                if (!tabs.Contains(selectedTab))
                {
                    selectTab(tabs.Count > 0 ? (string)tabs[0] : "");
                }
                applyLastTopIconName();
                Invalidate();
            }
        }

        /// <summary>
        /// Opens or closes the menu. refreshScreen repaints the whole screen under it afterwards.
        /// </summary>
        public void updateShortcutMenuStatus(bool open, bool refreshScreen)
        {
            this.open = open;
            if (open)
            {
                // The zoom bar starts on the map's current scale each time the menu opens.
                if (selectedTab == TOP_BAR_ZOOM)
                {
                    addIconData(BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_ZOOM_KEY_SELECTED_VALUE_SUFFIX, MainFSM.getInstance().m_dataManager.calculateSelectedScaleIndex());
                }
                // Each opening puts the keyboard mark back on the selected sub-mode.
                markedKey = selectedTab;
                markedValue = -1;
                Visible = true;
                BringToFront();
            }
            else
            {
                // Closing stops the timer, so a zoom chosen with the arrow keys but not yet
                // reported is dropped.
                timerStop();
                Visible = false;
            }
            if (refreshScreen && Parent != null)
            {
                Parent.Refresh();
            }
        }

        /// <summary>
        /// The button drawn at the bottom centre of the screen that opens the menu. Never null: a
        /// missing image is replaced by a drawn one whose corner color is the transparent key.
        /// </summary>
        public Image getShortcutMenuButton()
        {
            if (shortcutMenuButton == null)
            {
                // getImage caches the result, including a null for a missing file.
                shortcutMenuButton = getImage(TOP_BAR_HAMBURGER);
                if (shortcutMenuButton == null)
                {
                    // Drawn fallback: a 48 by 24 image with a one-pixel magenta border around a
                    // grey body, and three white bars 20 by 2 pixels at y = 6, 11 and 16.
                    Bitmap button = new Bitmap(48, 24);
                    using (Graphics g = Graphics.FromImage(button))
                    {
                        g.Clear(Color.Magenta);
                        g.FillRectangle(Brushes.DimGray, 1, 1, 46, 22);
                        for (int i = 0; i < 3; i++)
                        {
                            g.FillRectangle(Brushes.White, 14, 6 + i * 5, 20, 2);
                        }
                    }
                    shortcutMenuButton = button;
                }
            }
            return shortcutMenuButton;
        }

        public string getSelectedTopBarImageName()
        {
            return selectedTab;
        }

        public object getIconData(string key)
        {
            // Hashtable gives null for a key never stored.
            return iconData[key];
        }

        public void addIconData(string key, object value)
        {
            iconData[key] = value;
        }

        /// <summary>
        /// A sub-mode name selects that sub-mode and reports it; any other name is only reported.
        /// </summary>
        public void itemAction(string iconName)
        {
            // Selecting a sub-mode also resets the mark and the favourites page in selectTab; the
            // name is reported either way.
            if (tabs.Contains(iconName))
            {
                selectTab(iconName);
                Invalidate();
            }
            fire(iconName);
        }

        /// <summary>
        /// The default action of the selected pin or favourite: opening its page.
        /// </summary>
        public void actionFire()
        {
            fire(MID_OPEN_PAGE);
        }

        /// <summary>
        /// Repaints now, from any thread; used when the pins data changed.
        /// </summary>
        public void refreshSelf()
        {
            if (InvokeRequired)
            {
                // Invoke runs this method again on the UI thread and waits for it to finish.
                Invoke(new MethodInvoker(refreshSelf));
            }
            else
            {
                Refresh();
            }
        }

        /// <summary>
        /// Asks for a repaint after the control under the menu repainted. Ignored while this menu is
        /// itself copying that control, which would otherwise repaint forever.
        /// </summary>
        public void causeRefresh()
        {
            // Without this check, copying painterControl in paintBackground would ask for a new
            // paint, which would copy it again.
            if (!isCopyingBackground)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Cancels a pending zoom change made with the arrow keys.
        /// </summary>
        public void timerStop()
        {
            zoomTimer.Stop();
        }

        /// <summary>
        /// Splits text into lines that fit the rectangle's width, breaking between words and
        /// inside a word that is wider than a line on its own.
        /// </summary>
        public static ArrayList paragraphString(Graphics g, string text, RectangleF rect, Font font)
        {
            // Empty text gives an empty list: the single empty word fits, the line stays empty and
            // nothing is added. Example with room for "a bb" but not "a bb ccc": "a bb ccc" gives
            // "a bb" and "ccc".
            ArrayList lines = new ArrayList();
            string line = "";
            foreach (string word in text.Split(' '))
            {
                string candidate = (line.Length == 0) ? word : line + " " + word;
                if (g.MeasureString(candidate, font).Width <= rect.Width)
                {
                    line = candidate;
                    continue;
                }
                if (line.Length > 0)
                {
                    lines.Add(line);
                }
                line = word;
                // A word too wide on its own is cut into the longest prefix that fits, again and
                // again; the prefix is never shorter than one character, so each pass shortens the
                // rest and the loop ends. A single character that still does not fit stays as its
                // own line.
                while (line.Length > 1 && g.MeasureString(line, font).Width > rect.Width)
                {
                    int fit = line.Length - 1;
                    while (fit > 1 && g.MeasureString(line.Substring(0, fit), font).Width > rect.Width)
                    {
                        fit--;
                    }
                    lines.Add(line.Substring(0, fit));
                    line = line.Substring(fit);
                }
            }
            if (line.Length > 0)
            {
                lines.Add(line);
            }
            return lines;
        }

        private ArrayList getTabsForMode(ShortcutMenuMode mode)
        {
            ArrayList modeTabs = new ArrayList();
            // Read once here; turn-by-turn adds the volume sub-mode and, in the GPS modes, route
            // recalculation.
            bool isTbtRunning = MainFSM.getInstance().m_dataManager.isTbtRunning();
            switch (mode)
            {
                case ShortcutMenuMode.MODE_NONE:
                    // Returns before the volume check, so MODE_NONE has no sub-modes even while
                    // turn-by-turn runs.
                    return modeTabs;
                case ShortcutMenuMode.MODE_SCREEN_ARROW_DEMO_ROUTE:
                    modeTabs.Add(TOP_BAR_DEMO_SPEED);
                    modeTabs.Add(TOP_BAR_CAMERA_REPORTS);
                    break;
                case ShortcutMenuMode.MODE_SCREEN_ARROW_REAL_ROUTE:
                case ShortcutMenuMode.MODE_SCREEN_ARROW_REAL_ROUTE_RTTI:
                    modeTabs.Add(TOP_BAR_CAMERA_REPORTS);
                    modeTabs.Add(TOP_BAR_RECALC_ROUTE);
                    break;
                // All map modes. Example: MODE_MAP_STREET_GPS with turn-by-turn running gives map
                // type, zoom, navigation mode, camera reports, recalculate route and volume.
                default:
                    modeTabs.Add(TOP_BAR_MAP_TYPE);
                    // The street modes are declared before the aerial ones; only streets zoom.
                    if (mode < ShortcutMenuMode.MODE_MAP_AERIAL)
                    {
                        modeTabs.Add(TOP_BAR_ZOOM);
                    }
                    modeTabs.Add(TOP_BAR_NAV_MODE);
                    switch (mode)
                    {
                        case ShortcutMenuMode.MODE_MAP_STREET_DEMO:
                        case ShortcutMenuMode.MODE_MAP_AERIAL_DEMO:
                            modeTabs.Add(TOP_BAR_DEMO_SPEED);
                            modeTabs.Add(TOP_BAR_CAMERA_REPORTS);
                            break;
                        case ShortcutMenuMode.MODE_MAP_STREET_DEMO_WALK:
                        case ShortcutMenuMode.MODE_MAP_AERIAL_DEMO_WALK:
                            modeTabs.Add(TOP_BAR_RECALC_ROUTE);
                            break;
                        case ShortcutMenuMode.MODE_MAP_STREET_GPS:
                        case ShortcutMenuMode.MODE_MAP_AERIAL_GPS:
                            modeTabs.Add(TOP_BAR_CAMERA_REPORTS);
                            if (isTbtRunning)
                            {
                                modeTabs.Add(TOP_BAR_RECALC_ROUTE);
                            }
                            break;
                        case ShortcutMenuMode.MODE_MAP_STREET_TBT:
                        case ShortcutMenuMode.MODE_MAP_AERIAL_TBT:
                            modeTabs.Add(TOP_BAR_DRIVING_DIRECTIONS);
                            modeTabs.Add(TOP_BAR_PINS);
                            modeTabs.Add(TOP_BAR_FAVORITES);
                            break;
                        case ShortcutMenuMode.MODE_MAP_STREET_FULL:
                        case ShortcutMenuMode.MODE_MAP_AERIAL_FULL:
                            modeTabs.Add(TOP_BAR_DRIVING_DIRECTIONS);
                            modeTabs.Add(TOP_BAR_FAVORITES);
                            break;
                        case ShortcutMenuMode.MODE_MAP_STREET10:
                        case ShortcutMenuMode.MODE_MAP_AERIAL10:
                            modeTabs.Add(TOP_BAR_PINS);
                            modeTabs.Add(TOP_BAR_FAVORITES);
                            break;
                        default:
                            // The plain MODE_MAP_STREET and MODE_MAP_AERIAL modes end here.
                            modeTabs.Add(TOP_BAR_FAVORITES);
                            break;
                    }
                    break;
            }
            if (isTbtRunning)
            {
                modeTabs.Add(TOP_BAR_VOLUME);
            }
            return modeTabs;
        }

        private void applyLastTopIconName()
        {
            // The request is used once; one that names no current sub-mode is kept for a later
            // build or update.
            if (lastTopIconNameThatWasMarked != null && tabs.Contains(lastTopIconNameThatWasMarked))
            {
                selectTab(lastTopIconNameThatWasMarked);
                lastTopIconNameThatWasMarked = null;
            }
        }

        /// <summary>
        /// A favourites bar opens on the page of the selected favourite; the zoom bar on the map's
        /// current scale. The mark (and so the tooltip) moves to the selected sub-mode.
        /// </summary>
        private void selectTab(string tab)
        {
            // Selecting a sub-mode moves the mark onto it and resets the favourites page.
            selectedTab = tab;
            markedKey = tab;
            markedValue = -1;
            listPageStart = 0;
            if (tab == TOP_BAR_FAVORITES)
            {
                object selected = getIconData(TOP_BAR_FAVORITES + BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX);
                if (selected != null && (int)selected > 0)
                {
                    // The page holding the selected favourite: index 23 gives listPageStart 20,
                    // index 7 gives 0.
                    listPageStart = ((int)selected / AMOUNT_OF_ICONS_IN_PAGE) * AMOUNT_OF_ICONS_IN_PAGE;
                }
            }
            else if (tab == TOP_BAR_ZOOM)
            {
                addIconData(BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_ZOOM_KEY_SELECTED_VALUE_SUFFIX, MainFSM.getInstance().m_dataManager.calculateSelectedScaleIndex());
            }
        }

        private void fire(string iconName)
        {
            // With no current screen manager the name is dropped.
            LNScreenManager screenManager = MainFSM.getInstance().getCurrentScreenManager();
            if (screenManager != null)
            {
                screenManager.handleShortcutMenuAction(iconName);
            }
        }

        private void zoomTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so each Start gives exactly one tick.
            zoomTimer.Stop();
            fire(BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_ZOOM_KEY);
        }

        private int getSelectedValue(string key)
        {
            object value = getIconData(key);
            // -1 when nothing is stored; a stored value must be a boxed int.
            return (value == null) ? -1 : (int)value;
        }

        private int getCellSize()
        {
            // Two lines of the font, at least 24 pixels: a font height of 13 gives 26.
            return Math.Max(Font.Height * 2, 24);
        }

        private Item addItem(ArrayList items, ItemKind kind, string key, int value, string text, int row, Rectangle rect)
        {
            Item item = new Item();
            item.kind = kind;
            item.key = key;
            item.value = value;
            item.text = text;
            item.row = row;
            item.rect = rect;
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Lays out the hot areas for the current size and state, in row order.
        /// </summary>
        private ArrayList layoutItems()
        {
            ArrayList items = new ArrayList();
            DataManager dataManager = MainFSM.getInstance().m_dataManager;
            int cell = getCellSize();

            // top bar: close button, then the sub-modes
            int topWidth = Math.Min(cell * 3 / 2, Width / (tabs.Count + 1));
            // The close button is always the first item, which indexOfMarked falls back to.
            addItem(items, ItemKind.CLOSE, TOP_BAR_CLOSE, -1, AmazeDictionary.get("BClose"), 0, new Rectangle(0, 0, topWidth, cell));
            for (int i = 0; i < tabs.Count; i++)
            {
                string tab = (string)tabs[i];
                addItem(items, ItemKind.TAB, tab, -1, getLabel(tab), 0, new Rectangle((i + 1) * topWidth, 0, topWidth, cell));
            }

            // middle items for a selected pin or favourite
            if ((selectedTab == TOP_BAR_PINS || selectedTab == TOP_BAR_FAVORITES) && getSelectedValue(selectedTab + BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX) > -1)
            {
                ArrayList middle = new ArrayList();
                middle.Add(new string[] { MID_NAVIGATE, AmazeDictionary.get("Nav") });
                middle.Add(new string[] { MID_WEATHER, AmazeDictionary.get("TRouteWthFromMap") });
                if (selectedTab == TOP_BAR_PINS)
                {
                    middle.Add(new string[] { MID_ADD_FAVORITE, AmazeDictionary.get("AddToFavorit") });
                }
                middle.Add(new string[] { MID_SRC, AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Src") });
                middle.Add(new string[] { MID_DST, AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Dst") });
                middle.Add(new string[] { MID_CALL, AmazeDictionary.get("Call") });
                middle.Add(new string[] { MID_OPEN_PAGE, AmazeDictionary.get("MoreInfo") });
                // One row per item below the top bar, centred at three quarters of the width: a
                // width of 240 gives x = 30 and a row width of 180.
                int rowHeight = Font.Height + 6;
                for (int i = 0; i < middle.Count; i++)
                {
                    string[] entry = (string[])middle[i];
                    addItem(items, ItemKind.MIDDLE, entry[0], -1, entry[1], i + 1, new Rectangle(Width / 8, cell + cell / 2 + i * rowHeight, Width * 3 / 4, rowHeight));
                }
            }

            // bottom inner bar of the selected sub-mode
            ArrayList bottom = new ArrayList();
            switch (selectedTab)
            {
                case TOP_BAR_MAP_TYPE:
                    bottom.Add(BOTTOM_INNER_BAR_MAP_MODE_VECTOR);
                    bottom.Add(BOTTOM_INNER_BAR_MAP_MODE_RASTER);
                    bottom.Add(BOTTOM_INNER_BAR_MAP_MODE_AERIAL);
                    bottom.Add(BOTTOM_INNER_BAR_MAP_MODE_HYBRID);
                    break;
                case TOP_BAR_NAV_MODE:
                    bottom.Add(BOTTOM_INNER_BAR_NAV_HEADUP);
                    bottom.Add(BOTTOM_INNER_BAR_NAV_ROTATE);
                    bottom.Add(BOTTOM_INNER_BAR_NAV_3D);
                    bottom.Add(BOTTOM_INNER_BAR_CENTER_GPS);
                    break;
                case TOP_BAR_CAMERA_REPORTS:
                    bottom.Add(BOTTOM_INNER_BAR_CENTER_REPORT_FIXED);
                    bottom.Add(BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE);
                    bottom.Add(BOTTOM_INNER_BAR_CENTER_REPORT_FIXED_REVERSE);
                    bottom.Add(BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE_REVERSE);
                    bottom.Add(BOTTOM_INNER_BAR_CENTER_REPORT_CLEAN);
                    bottom.Add(BOTTOM_INNER_BAR_RADAR);
                    break;
            }
            // Every bottom bar sits in the last cell-high band of the control.
            int y = Height - cell;
            if (bottom.Count > 0)
            {
                // Icons are at most 1.5 cells wide and centred: cell 26, width 240 and 6 camera
                // icons give width 39 and x = (240 - 234) / 2 = 3.
                int width = Math.Min(cell * 3 / 2, Width / bottom.Count);
                int x = (Width - width * bottom.Count) / 2;
                for (int i = 0; i < bottom.Count; i++)
                {
                    string key = BOTTOM_INNER_BAR_ICON_PREF + (string)bottom[i];
                    addItem(items, ItemKind.ICON, key, -1, getLabel(key), BOTTOM_ROW, new Rectangle(x + i * width, y, width, cell));
                }
            }
            else if (selectedTab == TOP_BAR_ZOOM || selectedTab == TOP_BAR_VOLUME)
            {
                // The cells share the full width equally. Zoom cells carry the scale's index but
                // volume cells the volume itself, which is why isSelected compares them
                // differently.
                int[] values = (selectedTab == TOP_BAR_ZOOM) ? dataManager.possibleScales : dataManager.possibleVolumes;
                int width = Width / values.Length;
                for (int i = 0; i < values.Length; i++)
                {
                    Rectangle rect = new Rectangle(i * width, y, width, cell);
                    if (selectedTab == TOP_BAR_ZOOM)
                    {
                        // Zoom cells have no text and no image, so OnPaint draws them as empty
                        // framed cells.
                        addItem(items, ItemKind.ZOOM, BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_ZOOM_KEY, i, "", BOTTOM_ROW, rect);
                    }
                    else
                    {
                        addItem(items, ItemKind.VOLUME, TOP_BAR_VOLUME, values[i], values[i].ToString(), BOTTOM_ROW, rect);
                    }
                }
            }
            else if (selectedTab == TOP_BAR_DRIVING_DIRECTIONS || selectedTab == TOP_BAR_DEMO_SPEED)
            {
                // Two cells side by side, meeting at the centre, each at most 2 cells wide.
                int width = Math.Min(cell * 2, Width / 2);
                Rectangle left = new Rectangle(Width / 2 - width, y, width, cell);
                Rectangle right = new Rectangle(Width / 2, y, width, cell);
                if (selectedTab == TOP_BAR_DRIVING_DIRECTIONS)
                {
                    addItem(items, ItemKind.ICON, FORMATTED_DIRECTIONS_STAR, -1, "<", BOTTOM_ROW, left);
                    addItem(items, ItemKind.ICON, FORMATTED_DIRECTIONS_POUND, -1, ">", BOTTOM_ROW, right);
                }
                else
                {
                    // Value 0 slows the demo route and value 1 speeds it up in activate.
                    addItem(items, ItemKind.DEMO_SPEED, TOP_BAR_DEMO_SPEED, 0, "-", BOTTOM_ROW, left);
                    addItem(items, ItemKind.DEMO_SPEED, TOP_BAR_DEMO_SPEED, 1, "+", BOTTOM_ROW, right);
                }
            }
            else if (selectedTab == TOP_BAR_PINS || selectedTab == TOP_BAR_FAVORITES)
            {
                layoutList(items, y, cell);
            }
            return items;
        }

        /// <summary>
        /// Numbered cells for the pins of the current result page (global indices from getFrom) or
        /// for one page of favourites, between two paging arrows when there is more than one page.
        /// </summary>
        private void layoutList(ArrayList items, int y, int cell)
        {
            int first;
            int count;
            bool paged;
            // Pins come from the last search page; getFrom is that page's offset, so getFrom 20
            // with 10 results gives cells labelled 21 to 30 carrying the values 20 to 29.
            if (selectedTab == TOP_BAR_PINS)
            {
                ProviderData providerData = MainFSM.getInstance().m_dataManager.getLastSearchData();
                DataItem[] results = (providerData != null) ? providerData.getResultList() : null;
                first = (results != null) ? providerData.getFrom() : 0;
                count = (results != null) ? results.Length : 0;
                paged = (providerData != null) && (providerData.getTotal() > AMOUNT_OF_ICONS_IN_PAGE);
            }
            else
            {
                AmazeDataObject[] favorites = StorageManager.getInstance().getFavorites();
                int total = (favorites != null) ? favorites.Length : 0;
                first = listPageStart;
                // At most one page from listPageStart: 23 favourites with listPageStart 20 give 3
                // cells.
                count = Math.Min(AMOUNT_OF_ICONS_IN_PAGE, total - listPageStart);
                paged = total > AMOUNT_OF_ICONS_IN_PAGE;
            }
            // The paging arrows take two more cells whenever the whole list is longer than one
            // page.
            int cells = count + (paged ? 2 : 0);
            if (cells == 0)
            {
                // Nothing to list adds no bottom items.
                return;
            }
            // Cells are at most one cell wide and shrink to fit: 12 cells in a width of 240 at
            // cell 26 give 20 each.
            int width = Math.Min(cell, Width / cells);
            int x = (Width - width * cells) / 2;
            if (paged)
            {
                // The left arrow carries -1 and the right one 1; for favourites activate
                // multiplies this by the page size to step one page back or forward.
                addItem(items, ItemKind.PAGE, NEXT_PINS, -1, "<", BOTTOM_ROW, new Rectangle(x, y, width, cell));
                x += width;
            }
            for (int i = 0; i < count; i++)
            {
                // Every cell reports the sub-mode name with "_CLICK" and carries the global index.
                addItem(items, ItemKind.LIST, selectedTab + BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX, first + i, (first + i + 1).ToString(), BOTTOM_ROW, new Rectangle(x + i * width, y, width, cell));
            }
            if (paged)
            {
                addItem(items, ItemKind.PAGE, PREV_PINS, 1, ">", BOTTOM_ROW, new Rectangle(x + count * width, y, width, cell));
            }
        }

        /// <summary>
        /// What a tap or Enter on the item does.
        /// </summary>
        private void activate(Item item, bool byKeyboard)
        {
            DataManager dataManager = MainFSM.getInstance().m_dataManager;
            // The mark moves to the item used, so the keyboard continues from there.
            markedKey = item.key;
            markedValue = item.value;
            switch (item.kind)
            {
                case ItemKind.CLOSE:
                    // The menu is hidden and the parent repainted before the close is reported.
                    updateShortcutMenuStatus(false, true);
                    fire(TOP_BAR_CLOSE);
                    break;
                case ItemKind.TAB:
                    // Route recalculation is not selected as a sub-mode; its tap is reported as
                    // the click name, so the bottom bar stays as it was.
                    if (item.key == TOP_BAR_RECALC_ROUTE)
                    {
                        fire(BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_RECALCULATE_ROUTE);
                    }
                    else
                    {
                        itemAction(item.key);
                    }
                    break;
                case ItemKind.LIST:
                    // The index is stored before firing, so the handler can read it; it also makes
                    // the middle items appear on the next layout.
                    addIconData(selectedTab + BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX, item.value);
                    fire(item.key);
                    break;
                case ItemKind.PAGE:
                    if (selectedTab == TOP_BAR_PINS)
                    {
                        // Pin pages come from the search, so paging is only reported, and ignored
                        // while a page is awaited.
                        if (!WaitingForPinsResponse)
                        {
                            fire(item.key);
                        }
                    }
                    else
                    {
                        // Favourites page locally: with 23 favourites, right from 10 goes to 20,
                        // right again gives 30, which is not below 23 and is ignored, and left
                        // from 0 gives -10, also ignored.
                        int total = StorageManager.getInstance().getFavorites().Length;
                        int start = listPageStart + item.value * AMOUNT_OF_ICONS_IN_PAGE;
                        if (start >= 0 && start < total)
                        {
                            listPageStart = start;
                        }
                    }
                    break;
                case ItemKind.ZOOM:
                    // The scale index is stored before the zoom is reported.
                    addIconData(BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_ZOOM_KEY_SELECTED_VALUE_SUFFIX, item.value);
                    fire(item.key);
                    break;
                case ItemKind.VOLUME:
                    // The tapped volume is stored before the click is reported.
                    addIconData(TOP_BAR_VOLUME + BOTTOM_INNER_BAR_MARKED_VALUE_SUFFIX, item.value);
                    fire(TOP_BAR_VOLUME + BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX);
                    break;
                case ItemKind.DEMO_SPEED:
                    if (item.value > 0)
                    {
                        // Any positive value speeds up, 0 slows down; either way the demo
                        // navigation click is reported.
                        dataManager.increaseDemoRouteSpeed(Consts.DEMO_SPEED_FACTOR);
                    }
                    else
                    {
                        dataManager.decreaseDemoRouteSpeed(Consts.DEMO_SPEED_FACTOR);
                    }
                    fire(BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_DEMO_NAVIGATE);
                    break;
                default:
                    fire(item.key);
                    break;
            }
            // Only a form that previews keys sees the same Enter afterwards and clears the flag.
            Form form = FindForm();
            // Set only when the keyboard was used and the action closed the menu.
            if (byKeyboard && !open && form != null && form.KeyPreview)
            {
                WasShortcutMenuJustClosedByKeyboard = true;
            }
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The items are laid out again for the current state; the first one in list order that
            // holds the point is used.
            foreach (Item item in layoutItems())
            {
                if (item.rect.Contains(e.X, e.Y))
                {
                    activate(item, false);
                    break;
                }
            }
            base.OnMouseDown(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Returning true makes the arrows and Enter reach OnKeyDown instead of moving the
            // focus.
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                case Keys.Enter:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Left/Right move the mark within a row, Up/Down to the next row, Enter acts on the marked
        /// item. Moving on the zoom bar applies the scale after a short pause.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The items are laid out again, and the mark is found in them by key and value.
            ArrayList items = layoutItems();
            int index = indexOfMarked(items);
            switch (e.KeyCode)
            {
                case Keys.Left:
                    index = stepInRow(items, index, -1);
                    break;
                case Keys.Right:
                    index = stepInRow(items, index, 1);
                    break;
                case Keys.Up:
                    index = stepRow(items, index, -1);
                    break;
                case Keys.Down:
                    index = stepRow(items, index, 1);
                    break;
                case Keys.Enter:
                    e.Handled = true;
                    // activate sets the mark itself, so the code after the switch is skipped.
                    activate((Item)items[index], true);
                    return;
                default:
                    // Other keys are passed to the base handling without moving the mark.
                    base.OnKeyDown(e);
                    return;
            }
            Item marked = (Item)items[index];
            markedKey = marked.key;
            markedValue = marked.value;
            string zoomKey = BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_ZOOM_KEY_SELECTED_VALUE_SUFFIX;
            // Moving onto a different scale stores it at once, so the fill follows the mark, and
            // restarts the timer; presses less than a second apart keep putting the tick off,
            // which then reports only the last scale.
            if (marked.kind == ItemKind.ZOOM && marked.value != getSelectedValue(zoomKey))
            {
                addIconData(zoomKey, marked.value);
                zoomTimer.Stop();
                zoomTimer.Start();
            }
            e.Handled = true;
            Invalidate();
        }

        /// <summary>
        /// The marked item, else the selected sub-mode, else the close button (always first).
        /// </summary>
        private int indexOfMarked(ArrayList items)
        {
            // Stays 0, the close button, when neither the mark nor a selected sub-mode is found.
            int tabIndex = 0;
            for (int i = 0; i < items.Count; i++)
            {
                Item item = (Item)items[i];
                // Key and value must both match, so the list cells, which share one key, are told
                // apart by their index.
                if (item.key == markedKey && item.value == markedValue)
                {
                    return i;
                }
                if (item.kind == ItemKind.TAB && item.key == selectedTab)
                {
                    tabIndex = i;
                }
            }
            return tabIndex;
        }

        /// <summary>
        /// At the end of a row the mark wraps to its other end: in a row of items 3 to 6, Right
        /// from 6 goes back to 3 and Left from 3 goes to 6.
        /// </summary>
        private int stepInRow(ArrayList items, int index, int direction)
        {
            int row = ((Item)items[index]).row;
            int next = index + direction;
            if (next < 0 || next >= items.Count || ((Item)items[next]).row != row)
            {
                next = index;
                while (next - direction >= 0 && next - direction < items.Count && ((Item)items[next - direction]).row == row)
                {
                    next -= direction;
                }
            }
            return next;
        }

        private int stepRow(ArrayList items, int index, int direction)
        {
            int row = ((Item)items[index]).row;
            int next = index;
            // Walks out of the current row in the given direction; past either end of the list the
            // mark stays put.
            while (next >= 0 && next < items.Count && ((Item)items[next]).row == row)
            {
                next += direction;
            }
            if (next < 0 || next >= items.Count)
            {
                return index;
            }
            int nextRow = ((Item)items[next]).row;
            // Walks back to the first item of the row reached, since stepping up enters that row
            // at its last item.
            while (next > 0 && ((Item)items[next - 1]).row == nextRow)
            {
                next--;
            }
            // Lands on the selected item of the row when it has one, else on its first item.
            for (int i = next; i < items.Count && ((Item)items[i]).row == nextRow; i++)
            {
                if (isSelected((Item)items[i]))
                {
                    return i;
                }
            }
            return next;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Paints the control under the menu (or a plain background), then the bars and items over
        /// it. The selected sub-mode, pin, favourite, scale and volume are filled; the keyboard mark
        /// is framed.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            paintBackground(g);
            ArrayList items = layoutItems();
            int cell = getCellSize();
            int markedIndex = indexOfMarked(items);
            // Both bar colors are semi-transparent, so the map stays visible through them.
            using (SolidBrush barBrush = new SolidBrush(Color.FromArgb(190, 30, 30, 30)))
            using (SolidBrush selectedBrush = new SolidBrush(Color.FromArgb(220, 255, 140, 0)))
            using (Pen framePen = new Pen(Color.Gray))
            using (Pen markPen = new Pen(Color.Yellow, 2))
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                // The top and bottom bands are filled across the full width first, then each item
                // over them.
                g.FillRectangle(barBrush, 0, 0, Width, cell);
                g.FillRectangle(barBrush, 0, Height - cell, Width, cell);
                for (int i = 0; i < items.Count; i++)
                {
                    Item item = (Item)items[i];
                    g.FillRectangle(isSelected(item) ? selectedBrush : barBrush, item.rect);
                    // Only the close button, sub-modes and icons look for an image; all other
                    // items are drawn as framed text.
                    Image image = (item.kind == ItemKind.CLOSE || item.kind == ItemKind.TAB || item.kind == ItemKind.ICON) ? getImage(item.key) : null;
                    if (image != null)
                    {
                        // Images are scaled down to fit and never up, keeping their shape: a 48 by
                        // 48 image in a 39 by 26 cell gives ratio 26/48, so 26 by 26, centred.
                        float ratio = Math.Min(1f, Math.Min((float)item.rect.Width / image.Width, (float)item.rect.Height / image.Height));
                        int w = (int)(image.Width * ratio);
                        int h = (int)(image.Height * ratio);
                        g.DrawImage(image, new Rectangle(item.rect.X + (item.rect.Width - w) / 2, item.rect.Y + (item.rect.Height - h) / 2, w, h),
                            0, 0, image.Width, image.Height, GraphicsUnit.Pixel, (ImageAttributes)imageAttributes[item.key]);
                    }
                    else
                    {
                        g.DrawRectangle(framePen, item.rect.X + 1, item.rect.Y + 1, item.rect.Width - 3, item.rect.Height - 3);
                        g.DrawString(item.text, Font, Brushes.White, item.rect, format);
                    }
                    if (i == markedIndex)
                    {
                        g.DrawRectangle(markPen, item.rect.X + 1, item.rect.Y + 1, item.rect.Width - 3, item.rect.Height - 3);
                    }
                }
                // The marked item's tooltip is drawn in a band just above the bottom bar, only
                // when the user setting allows it; items without a tooltip show none.
                string tooltip = getTooltip(((Item)items[markedIndex]).key);
                if (tooltip != null && MainFSM.getInstance().m_dataManager.userSettings.IsShowToolTipsInShortcutMenu)
                {
                    Rectangle tooltipRect = new Rectangle(0, Height - cell - Font.Height - 4, Width, Font.Height + 4);
                    g.FillRectangle(barBrush, tooltipRect);
                    g.DrawString(AmazeDictionary.get(tooltip), Font, Brushes.White, tooltipRect, format);
                }
            }
        }

        private bool isSelected(Item item)
        {
            switch (item.kind)
            {
                case ItemKind.TAB:
                    return item.key == selectedTab;
                case ItemKind.LIST:
                    // A pin or favourite cell is filled when its global index is the one stored
                    // for the current sub-mode.
                    return item.value == getSelectedValue(selectedTab + BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX);
                case ItemKind.ZOOM:
                    return item.value == getSelectedValue(BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_ZOOM_KEY_SELECTED_VALUE_SUFFIX);
                case ItemKind.VOLUME:
                    // Volume cells are compared with the current volume, not with the value last
                    // tapped.
                    return item.value == MainFSM.getInstance().m_dataManager.getCurrentVolume();
            }
            return false;
        }

        /// <summary>
        /// Copies painterControl into a bitmap and draws the part that lies under the menu.
        /// </summary>
        private void paintBackground(Graphics g)
        {
            // No control to copy, or one without a size, gives a plain fill in the parent's color,
            // or this control's own when there is no parent.
            if (painterControl == null || painterControl.Width <= 0 || painterControl.Height <= 0)
            {
                using (SolidBrush brush = new SolidBrush(Parent != null ? Parent.BackColor : BackColor))
                {
                    g.FillRectangle(brush, ClientRectangle);
                }
                return;
            }
            // The bitmap is kept while painterControl keeps its size.
            if (background == null || background.Width != painterControl.Width || background.Height != painterControl.Height)
            {
                background = new Bitmap(painterControl.Width, painterControl.Height);
            }
            // Raised around DrawToBitmap, so causeRefresh calls made while copying are ignored.
            isCopyingBackground = true;
            painterControl.DrawToBitmap(background, new Rectangle(0, 0, background.Width, background.Height));
            isCopyingBackground = false;
            // Drawn shifted by the offset between the two controls: painterControl at (0, 0) and
            // this menu at (0, 20) draw the copy at (0, -20).
            g.DrawImage(background, painterControl.Left - Left, painterControl.Top - Top);
        }

        /// <summary>
        /// Loads an icon once, with the color of its top-left pixel as the transparent key; null
        /// when the file is missing. The "_CLICK" names load the image of their sub-mode.
        /// </summary>
        private static Image getImage(string key)
        {
            if (!images.ContainsKey(key))
            {
                // "_CLICK" names load the image file of the same name without the suffix.
                string path = key.EndsWith(BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX) ? key.Substring(0, key.Length - BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX.Length) : key;
                Image image = ImageManager.getInstance().get(path);
                images[key] = image;
                if (image != null)
                {
                    ImageAttributes attributes = new ImageAttributes();
                    Color color = LNGraphicsFactory.BackgroundImageColor(image);
                    // The same color as low and high key makes only that one exact color
                    // transparent.
                    attributes.SetColorKey(color, color);
                    imageAttributes[key] = attributes;
                }
            }
            return (Image)images[key];
        }

        /// <summary>
        /// Text drawn on an item whose image is missing: its tooltip, else its file name.
        /// </summary>
        private static string getLabel(string key)
        {
            string tooltip = getTooltip(key);
            // Backslashes become slashes so the folder is dropped: "app\\top_demoSpeed.png" would
            // give "top_demoSpeed".
            return (tooltip != null) ? AmazeDictionary.get(tooltip) : Path.GetFileNameWithoutExtension(key.Replace('\\', '/'));
        }

        private static string getTooltip(string key)
        {
            // Returns a dictionary key, not the text; null for names without a tooltip, such as
            // list cells and paging arrows.
            switch (key)
            {
                case TOP_BAR_CLOSE: return "BClose";
                case TOP_BAR_MAP_TYPE: return AmazeDictionary.ShortcutSubmodeType;
                case TOP_BAR_ZOOM: return AmazeDictionary.ShortcutSubmodeZoom;
                case TOP_BAR_PINS: return AmazeDictionary.ShortcutSubmodePins;
                case TOP_BAR_DRIVING_DIRECTIONS: return AmazeDictionary.ShortcutSubmodeDrivingDir;
                case TOP_BAR_NAV_MODE: return AmazeDictionary.ShortcutSubmodeMode;
                case TOP_BAR_DEMO_SPEED: return AmazeDictionary.ShortcutSubmodeDemoSpeed;
                case TOP_BAR_RECALC_ROUTE: return AmazeDictionary.ShortcutSubmodeRecalcRoute;
                case TOP_BAR_VOLUME: return AmazeDictionary.ShortcutSubmodeVolume;
                case TOP_BAR_FAVORITES: return AmazeDictionary.ShortcutSubmodeFavorites;
                case TOP_BAR_CAMERA_REPORTS: return AmazeDictionary.ShortcutSubmodeCameraReports;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_MAP_MODE_VECTOR: return AmazeDictionary.ShortcutControlStreet;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_MAP_MODE_RASTER: return AmazeDictionary.ShortcutControlRaster;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_MAP_MODE_AERIAL: return AmazeDictionary.ShortcutControlAerial;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_MAP_MODE_HYBRID: return AmazeDictionary.ShortcutControlHybrid;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_NAV_HEADUP: return AmazeDictionary.ShortcutControlNorthUp;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_NAV_ROTATE: return AmazeDictionary.ShortcutControlHeadUp;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_NAV_3D: return AmazeDictionary.ShortcutControl3d;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_CENTER_GPS: return "CenterMap";
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_CENTER_REPORT_FIXED: return AmazeDictionary.ShortcutControlCameraFFixed;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE: return AmazeDictionary.ShortcutControlCameraFMobile;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_CENTER_REPORT_FIXED_REVERSE: return AmazeDictionary.ShortcutControlCameraBFixed;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE_REVERSE: return AmazeDictionary.ShortcutControlCameraBMobile;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_CENTER_REPORT_CLEAN: return AmazeDictionary.ShortcutControlDeleteCamera;
                case BOTTOM_INNER_BAR_ICON_PREF + BOTTOM_INNER_BAR_RADAR: return AmazeDictionary.ShortcutControlRadar;
            }
            return null;
        }
    }
}
