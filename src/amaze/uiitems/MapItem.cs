using System;
using System.Drawing;
using System.ComponentModel;
using Microsoft.Win32;
using com.renvavo.infra.ui;
using com.renvavo.amaze.tbt;
using System.Windows.Forms;
using System.Drawing.Imaging;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.uiitems
{
    /// <summary>
    /// This is the mapItem class. It represents the map item on an item map.
    /// This item is responsible for rendering the map, and handling key events.
    /// </summary>
    public class MapItem : LNControl
    {
        private enum mapCenterActionTypes
        {
            NavigateHere,
            SelectAsSrc,
            SelectAsDst,
            WeatherForecast,
            AddToFav,
            ShowNearestCamera,
            SendViaSMS,
            Close,
            TypeSUM
        };

        public Bitmap mapBuffer;

        public bool Animate
        {
            get { return animate; }
            set { animate = value; }
        }

        private const int ON_MAP_MENU_TIMER_INTERVAL_IN_MILISECONDS = 1500;

        private Map map;
        /// <summary>
        /// default is false: no cross.
        /// </summary>
        private Boolean showCursor;
        static int cursorSize;
        /// <summary>
        /// the cross position.
        /// </summary>
        private int m_iFloatingCursorX, m_iFloatingCursorY;
        private GpsMarkerItem gpMarkerItem;

        static int paintCount;
        /// <summary>
        /// duration of the last paint in milliseconds.
        /// </summary>
        private long lastPaintTime;

        MainFSM mainFsm1;
        //for current credits;
        private LNImagePanel gpsStateIcon;
        private string currentCredits;

        private bool animate;

        // Support long press menu on the map
        private MapScreenManager parent;
        private ContextMenu onMapMenu;
        private MenuItem menuNavigateHere;
        private MenuItem menuSelectAsSrc;
        private MenuItem menuSelectAsDst;
        private MenuItem menuWeatherForecast;
        private MenuItem menuAddToFav;
        private MenuItem menuShowNearestCamera;
        private MenuItem menuClose;
        private Coord longPressCoord;
        // "Nearest camera" feature
        private Timer onMapMenuTimer;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Constructs the MapItem object.
        /// @param mapScreenManager is the MapScreen manager that owns this MapItem
        /// @param map is the underlying map object.
        /// @param width is the width of the item
        /// @param height is the height of the item.
        /// @param bRotate selects the best rotation quality
        /// </summary>
        public MapItem(MainFSM mainFsm, Map map, int width, int height, bool bRotate, LNImagePanel gpsStateIcon, MapScreenManager mapScreenManager)
        {

            mainFsm1 = mainFsm;
            this.gpsStateIcon = gpsStateIcon;
            this.parent = mapScreenManager;
            InitializeComponent();
            buildMenu();
            updateMap(map, width, height, bRotate, true);
            // "Nearest camera" feature, timer shows the on map menu
            onMapMenuTimer = new Timer();
            onMapMenuTimer.Interval = ON_MAP_MENU_TIMER_INTERVAL_IN_MILISECONDS;
            onMapMenuTimer.Tick += new System.EventHandler(this.onMapMenuTimer_Tick);
            onMapMenuTimer.Enabled = false;
        }

        private void buildMenu()
        {
            onMapMenu = new ContextMenu();
            onMapMenu.Popup += new EventHandler(onMapMenu_Popup);
            menuNavigateHere = new MenuItem();
            menuNavigateHere.Text = AmazeDictionary.get("Nav"); // "Navigate Here"
            menuNavigateHere.Click += new EventHandler(this.menuNavigateHere_Click);
            this.onMapMenu.MenuItems.Add(menuNavigateHere);
            menuSelectAsSrc = new MenuItem();
            menuSelectAsSrc.Text = AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Src"); // "Select as Source"
            menuSelectAsSrc.Click += new EventHandler(this.menuSelectAsSrc_Click);
            this.onMapMenu.MenuItems.Add(menuSelectAsSrc);
            menuSelectAsDst = new MenuItem();
            menuSelectAsDst.Text = AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Dst"); // "Select as Destination"
            menuSelectAsDst.Click += new EventHandler(this.menuSelectAsDst_Click);
            this.onMapMenu.MenuItems.Add(menuSelectAsDst);
            menuWeatherForecast = new MenuItem();
            menuWeatherForecast.Text = AmazeDictionary.get("TRouteWthFromMap"); // "Weather forecast"
            menuWeatherForecast.Click += new EventHandler(this.menuWeatherForecast_Click);
            this.onMapMenu.MenuItems.Add(menuWeatherForecast);
            menuAddToFav = new MenuItem();
            menuAddToFav.Text = AmazeDictionary.get("AddToFavorit"); // "Add to favorites"
            menuAddToFav.Click += new EventHandler(this.menuAddToFav_Click);
            this.onMapMenu.MenuItems.Add(menuAddToFav);
            // "Nearest camera" feature
            menuShowNearestCamera = new MenuItem();
            menuShowNearestCamera.Text = AmazeDictionary.get("updateSpeedTraps"); // "Show nearest camera"
            menuShowNearestCamera.Click += new EventHandler(this.menuShowNearestCamera_Click);
            this.onMapMenu.MenuItems.Add(menuShowNearestCamera);
            menuClose = new MenuItem();
            menuClose.Text = AmazeDictionary.get("BClose"); // "Close"
            this.onMapMenu.MenuItems.Add(menuClose);
        }

        public void updateMap(Map map, int width, int height, bool bRotate, bool shouldUpdateMap)
        {

            mapBuffer = new Bitmap(width, height);
            this.map = map;
            cursorSize = 10 * width / 200;
            if (bRotate)
            {
                map.rotationSupportQuality = Map.RotationOptions.ROTATE_QUALITY_BEST;
            }

            Map.RotationOptions rotStr = map.rotationSupportQuality;

            m_iFloatingCursorX = width / 2;
            m_iFloatingCursorY = height / 2;

            if (shouldUpdateMap)
            {
                this.map.setMapSize(width, height, rotStr, false);
            }
            showCursor = false;
        }

        public Object getObjectContent()
        {
            return map;
        }

        public override void paintItemContent(Graphics graph)
        {
            paintItemContent(graph, false, 0);
        }

        public override void paintItemContent(Graphics graph, bool noReturn, int yOffSet)
        {
            // Measures only this control's own work; the Invoke and Refresh overhead in
            // PaintMapItem is not counted. The value is overwritten on each full paint and left
            // unchanged on the early return.
            int start = Environment.TickCount;

            //in order to avoid flickering, we render all to the buffer and then only move the buffer to the screen.

            Graphics bufferG = Graphics.FromImage(this.mapBuffer);

            // When the map has nothing to paint and noReturn is false, the method leaves before
            // the buffer is copied, so the screen keeps whatever was drawn last.
            bool success = this.map.paint(bufferG, 0, 0);
            if (!success && !noReturn)
            {
                bufferG.Dispose();
                return; // we don't have the last official and no temp map. no need to paint!
            }

            // must paint control images first because they contain images (multi card).
            this.parent.paintItemContent(bufferG);

            this.gpMarkerItem.paintItemContent(bufferG);
            this.map.paintScale(bufferG);

            // Draw credits from center. this is also in route line screen
            bool isTBT = mainFsm1.m_dataManager.isTbtRunning();
            //don't repaint credits in tbt

            if (!isTBT)
            {
                // Credits are remembered so that a frame whose map reports none still shows the
                // last non-empty credits. They are drawn only while turn-by-turn is not running.
                String mapCredits = this.map.getCredits();
                if (mapCredits != null && mapCredits.Length > 0)
                {
                    this.drawCredits(bufferG, mapCredits);
                    this.currentCredits = mapCredits;
                }
                else if (currentCredits != null && currentCredits.Length > 0)
                {
                    this.drawCredits(bufferG, currentCredits);
                }
            }

            // If flag is on, show cursor as floating object
            if (this.showCursor)
            {
                // The cross is 2 * cursorSize pixels on each axis. cursorSize scales with width,
                // for example 10 * 240 / 200 = 12 for a 240 pixel wide control, and integer
                // division makes it 0 for widths under 20.
                Pen crossLine = new Pen(Theme.MAP_ITEM_CROSS_COLOR);
                bufferG.DrawLine(crossLine, this.m_iFloatingCursorX - MapItem.cursorSize, this.m_iFloatingCursorY, this.m_iFloatingCursorX + MapItem.cursorSize, this.m_iFloatingCursorY);
                bufferG.DrawLine(crossLine, this.m_iFloatingCursorX, this.m_iFloatingCursorY - MapItem.cursorSize, this.m_iFloatingCursorX, this.m_iFloatingCursorY + MapItem.cursorSize);
                crossLine.Dispose();
            }
            this.gpsStateIcon.paintItemContent(bufferG);

            // "Between 2 Points" feature 
            MapScreenManager parent = null;

            //for double click on the screen view tbt screen
            try
            {
                // The cast throws when the current screen manager is not a MapScreenManager. The
                // empty catch makes the route rulers simply not drawn in that case.
                parent = (MapScreenManager)MainFSM.getInstance().getCurrentScreenManager();
                if (parent.tbtRuler != null)
                {
                    parent.tbtRuler.PaintTBTItem(bufferG);
                }
                if (parent.tbtRulerDirection != null)
                {
                    parent.tbtRulerDirection.PaintTBTItem(bufferG);
                }

            }
            catch (Exception) { }


            // Show shortcuts menu button
            if (!ShortcutMenuItem.getInstance().Open)
            {
                Image shortcutBtnImage = ShortcutMenuItem.getInstance().getShortcutMenuButton();
                if (shortcutBtnImage != null)
                {
                    //transparency key
                    ImageAttributes imgAttr2 = new ImageAttributes();
                    Color color = LNGraphicsFactory.BackgroundImageColor(shortcutBtnImage);
                    imgAttr2.SetColorKey(color, color);

                    // The button's position here must match wasShortcutMenuButtonPressed, or taps
                    // will miss the drawn image.
                    bufferG.DrawImage(shortcutBtnImage,
                    new Rectangle((this.Width - shortcutBtnImage.Width) / 2, this.Size.Height - shortcutBtnImage.Height, shortcutBtnImage.Width, shortcutBtnImage.Height),
                    0, 0,
                    shortcutBtnImage.Width, shortcutBtnImage.Height,
                    GraphicsUnit.Pixel, imgAttr2);
                    imgAttr2.Dispose();
                }
            }
            else
            {
                drawNavigationMarker(bufferG);
            }
            // The buffer is drawn shifted up by yOffSet, so the top yOffSet rows of the map fall
            // outside the target graphics.
            graph.DrawImage(this.mapBuffer, 0, -yOffSet);
            bufferG.Dispose();
            lastPaintTime = Environment.TickCount - start;
        }

        private void drawCredits(Graphics bufferG, String credits)
        {
            // A new Font and SolidBrush are created and disposed on every call.
            Font mapCreditsFont = new Font(this.Font.Name, this.Font.Size, FontStyle.Regular);
            SizeF creditsStringSize = bufferG.MeasureString(credits, mapCreditsFont);
            // Anchors the text to the bottom-right corner. Text wider than the client area starts
            // at a negative x and is clipped on the left.
            SolidBrush creditsBrush = new SolidBrush(Theme.MAP_ITEM_CREDITS_TEXT_COLOR);
            bufferG.DrawString(credits, mapCreditsFont, creditsBrush,
                this.ClientSize.Width - creditsStringSize.Width,
                          this.ClientSize.Height - creditsStringSize.Height);
            creditsBrush.Dispose();
            mapCreditsFont.Dispose();
        }
        /// <summary>
        /// if 'cross' is on. the cross is drawn at the floating cursor position.
        /// @param flag indicates whether to draw or not.
        /// </summary>
        public void setShowCursor(bool flag)
        {
            showCursor = flag;
        }

        public Map getMap()
        {
            return map;
        }

        #region emanager functions

        //callback so we can repaint from other threads
        delegate void PaintMapItemCallback();

        //Need to make thread safe
        public void PaintMapItem()
        {
            // When called from a worker thread, this re-enters itself on the UI thread through
            // Invoke, which blocks until the repaint is finished.
            if (this.InvokeRequired)
            {
                PaintMapItemCallback d = new PaintMapItemCallback(PaintMapItem);
                this.Invoke(d);
            }
            else
            {
                // Hidden controls skip Refresh, so calling this while the map screen is off costs
                // nothing.
                if (this.Visible)
                {
                    this.Refresh();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            paintItemContent(e.Graphics);
        }

        /// <summary>
        /// Left empty on purpose so the background is not erased before OnPaint. The full buffer
        /// covers the control anyway, and erasing would make it flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        { }
        #endregion

        /// <summary>
        /// handle pointer pressed: check for image pressed.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Check if shortcut menu open button was pressed
            if (this.wasShortcutMenuButtonPressed(e.X, e.Y))
            {
                ShortcutMenuItem shortcutMenu = ShortcutMenuItem.getInstance();
                shortcutMenu.updateShortcutMenuStatus(true, true);
                shortcutMenu.Focus();
                shortcutMenu.BringToFront();
                // Any tap inside the button opens the shortcut menu instead of starting a map
                // press. Because longPressCoord is not refreshed, a later menu action uses the
                // previous press position.
                MainFSM.getInstance().getCurrentScreenManager().handleShortcutMenuAction("app\\shortCutMenu_open_btn.png");
            }
            else
            {
                map.pointerPressed(e.X, e.Y);
                storePressCoordinate(e.X, e.Y);
                this.ContextMenu = null;
            }

            // Timer shows the on map menu
            if (!ShortcutMenuItem.getInstance().Open)
                onMapMenuTimer.Enabled = true;
        }

        private bool wasShortcutMenuButtonPressed(int x, int y)
        {
            Image shortcutBtnImage = ShortcutMenuItem.getInstance().getShortcutMenuButton();
            if (shortcutBtnImage == null)
                return false;
            int xBtn = (this.Width - shortcutBtnImage.Width) / 2;
            int yBtn = this.Size.Height - shortcutBtnImage.Height;
            // Bounds are strict, so taps on the button's outermost pixel rows and columns do not
            // count.
            return (x > xBtn && x < xBtn + shortcutBtnImage.Width && y > yBtn && y < yBtn + shortcutBtnImage.Height);
        }

        /// <summary>
        /// the pointer was dragged on the map.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only a held stylus drags: a desktop pointer also moves with no button down.
            if (e.Button != MouseButtons.None && !ShortcutMenuItem.getInstance().Open && map.pointerDragged(e.X, e.Y))
            {
                this.ContextMenu = null;
                // Dragging the map cancels the long press, so the menu never pops up after a pan.
                onMapMenuTimer.Enabled = false;
                PaintMapItem();
            }
        }

        /// <summary>
        /// the pointer was released on the map.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            map.pointerReleased(e.X, e.Y);
            // Stop the on map menu timer
            onMapMenuTimer.Enabled = false;
            this.ContextMenu = null;
        }

        /// <summary>
        /// Sets the map center from a click position.
        /// </summary>
        private void SetMapCenterFromClick(int X, int Y)
        {
            map.SetMapCenterFromClick(X, Y);
        }

        /// <summary>
        ///handle key events 
        /// Handle special keys up, down, left, right. cupacity for 4 directions
        /// @param keyCode is the key code
        /// @return true if event was consumed, false otherwise
        /// @since V5R0
        /// </summary>
        public bool handleKeyPressed(KeyEventArgs e)
        {
            bool consumed = false;
            DataManager dataManager = MainFSM.getInstance().m_dataManager;
            int keyCode = e.KeyValue;
            switch (keyCode)
            {
                case (int)Keys.Left: //left
                case (int)Keys.Up: //up
                case (int)Keys.Right: //right
                case (int)Keys.Down: //down 
                    // Each arrow press moves the map by one tenth of the mirror map height.
                    dataManager.changeMapCenterByControllers(keyCode, dataManager.getMap().getMirrorMapHeight() / 10);
                    consumed = true;
                    break;
                // 13 is the key value of Enter. It opens the shortcut menu in the same way as
                // tapping its button, but its first status argument differs.
                case 13: //enter
                    ShortcutMenuItem.getInstance().updateShortcutMenuStatus(true, false);
                    ShortcutMenuItem.getInstance().Focus();
                    ShortcutMenuItem.getInstance().BringToFront();
                    MainFSM.getInstance().getCurrentScreenManager().handleShortcutMenuAction("app\\shortCutMenu_open_btn.png");
                    consumed = true;
                    break;

            }
            return consumed;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            handleKeyPressed(e);
        }

        /// <summary>
        /// The arrow keys reach OnKeyDown to pan the map, as on the phone, instead of moving the
        /// focus to another control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        private void storePressCoordinate(int x, int y)
        {
            // Converts the pressed pixel into a map coordinate by offsetting from the map centre.
            // Screen y grows downward, so the y offset is inverted. For example, a press 20 pixels
            // right of centre at 5 m per pixel gives offsetX = 100.
            longPressCoord = map.getMapCenter();
            bool isHighScale = map.isHighScale();
            //offset the coordinate of the center of the map so that it will represent the coordinate under the press action
            int offsetX = (int)(((float)x - (float)map.originWidth / 2) * map.meterPerPixel);
            int offsetY = (int)(((float)map.originHeight / 2 - (float)y) * map.meterPerPixel);
            // This mutates longPressCoord, the object returned by getMapCenter, in place.
            map.offsetCoord(longPressCoord, offsetX, offsetY, isHighScale);
            if (isHighScale)
            {
                // At high scale the offset coordinate is converted from grid to UTM, so the stored
                // coordinate is always in the form the menu actions receive.
                LocationConverter.convertGrid5ToUTM(longPressCoord);
            }
        }

        private void onMapMenuTimer_Tick(Object sender, EventArgs e)
        {
            // The timer stays enabled until popup, so onMapMenu_Popup must disable it or the menu
            // would be shown again on every tick.
            if (onMapMenu != null)
            {
                this.ContextMenu = onMapMenu;
                this.ContextMenu.Show(this, new Point(this.Location.X + this.Size.Width, this.Location.Y + this.Size.Height));
            }
        }

        private void onMapMenu_Popup(object sender, EventArgs e)
        {
            // "Nearest camera" feature (2001000: show speed traps action code)
            if (MainFSM.getInstance().m_dataManager.isFunctionalitySupported(2001000) != -1)
            {
                // The item is enabled only when the user setting value is exactly 1.
                menuShowNearestCamera.Enabled = MainFSM.getInstance().m_dataManager.userSettings.IsShowSpeedTraps == 1;
            }
            onMapMenuTimer.Enabled = false;
            this.ContextMenu = null;
        }

        private void menuNavigateHere_Click(object sender, EventArgs e)
        {
            handleMenuAction(MapItem.mapCenterActionTypes.NavigateHere);
        }

        private void menuSelectAsSrc_Click(object sender, EventArgs e)
        {
            handleMenuAction(MapItem.mapCenterActionTypes.SelectAsSrc);
        }

        private void menuSelectAsDst_Click(object sender, EventArgs e)
        {
            handleMenuAction(MapItem.mapCenterActionTypes.SelectAsDst);
        }

        private void menuWeatherForecast_Click(object sender, EventArgs e)
        {
            handleMenuAction(MapItem.mapCenterActionTypes.WeatherForecast);
        }

        private void menuAddToFav_Click(object sender, EventArgs e)
        {
            handleMenuAction(MapItem.mapCenterActionTypes.AddToFav);
        }

        // "Nearest camera" feature
        private void menuShowNearestCamera_Click(object sender, EventArgs e)
        {
            handleMenuAction(MapItem.mapCenterActionTypes.ShowNearestCamera);
        }

        // "Send position via SMS"
        private void menuSendViaSMS_Click(object sender, EventArgs e)
        {
            handleMenuAction(MapItem.mapCenterActionTypes.SendViaSMS);
        }
        private void menuClose_Click(object sender, EventArgs e)
        {
            handleMenuAction(MapItem.mapCenterActionTypes.Close);
        }


        private bool handleMenuAction(MapItem.mapCenterActionTypes type)
        {
            bool consumed = false;
            MapScreenManager msm = null;
            try
            {
                msm = (MapScreenManager)MainFSM.getInstance().getCurrentScreenManager();
            }
            catch (Exception) { }
            // Each action consumes the press coordinate once, because longPressCoord is cleared
            // afterwards. A second action without a new press does nothing and returns false.
            if (longPressCoord != null && !longPressCoord.IsEmpty() && msm != null)
            {
                MainFSM.SCREENS screenId = MainFSM.SCREENS.NOTHING;
                GeoItem item = new GeoItem();
                item.setCoordinate(longPressCoord);
                switch (type)
                {
                    case MapItem.mapCenterActionTypes.NavigateHere:
                        msm.RealNavigation(item);
                        consumed = true;
                        break;
                    case MapItem.mapCenterActionTypes.SelectAsSrc:
                        item.setSystemObjectDescription("TRouteSrcFromMap");
                        msm.dataManager.sourceGeoItem = item;
                        //before selecting the destination, addded in case that destination is empty in route line screen
                        msm.addRoutePin(Consts.START_FLAG);
                        consumed = true;
                        break;
                    case MapItem.mapCenterActionTypes.SelectAsDst:
                        item.setSystemObjectDescription("TRouteDstFromMap");
                        msm.dataManager.destGeoItem = item;
                        msm.addRoutePin(Consts.END_FLAG);
                        screenId = MainFSM.SCREENS.SCREEN_ROUTE;
                        consumed = true;
                        break;
                    case MapItem.mapCenterActionTypes.WeatherForecast:
                        item.setSystemObjectDescription("FavoritFromMap");
                        msm.dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_WEATHER, item);
                        screenId = MainFSM.SCREENS.SCREEN_WEATHER;
                        consumed = true;
                        break;
                    case MapItem.mapCenterActionTypes.AddToFav:
                        item.setSystemObjectDescription("FavoritFromMap");
                        msm.AddToFavoritesStart(false, item);
                        consumed = true; // May not be an error - might be a duplication from favorites etc.
                        break;
                    case MapItem.mapCenterActionTypes.ShowNearestCamera:
                        // "Nearest camera" feature
                        if (msm.dataManager.isFunctionalitySupported(2001000) == 1)
                        {
                            msm.dataManager.addNewSpeedTrapsRequest(true, this.longPressCoord);
                            consumed = true;
                        }
                        break;

                    case MapItem.mapCenterActionTypes.SendViaSMS:
                        break;

                    case MapItem.mapCenterActionTypes.Close:

                        break;
                }
                this.longPressCoord = null;
                if (screenId != MainFSM.SCREENS.NOTHING)
                {
                    msm.screen.switchToNextScreen(screenId);
                }
            }
            this.ContextMenu = null;
            return consumed;
        }

        private void drawNavigationMarker(Graphics g)
        {
            Coord coord = MainFSM.getInstance().m_dataManager.getGpsCoord();
            Point imageLocation = getMap().coordToScreen(coord);

            Image marker = GUtils.getImage("onMap\\reportTarget.png");
            imageLocation = new Point(imageLocation.X - (marker.Width / 2), imageLocation.Y - (marker.Height / 2));

            // The marker is skipped whenever its top-left corner goes off the top or left edge.
            // There is no matching check for the right or bottom edge.
            if (imageLocation.X < 0 || imageLocation.Y < 0)
                return;

            ImageAttributes imAttr = new ImageAttributes();
            imAttr.SetColorKey(Theme.TRANSPARENCY_COLOR_KEY_LOW, Theme.TRANSPARENCY_COLOR_KEY_HIGH);
            g.DrawImage(marker,
            new Rectangle(imageLocation.X, imageLocation.Y, marker.Width, marker.Height),
            0, 0,
            marker.Width, marker.Height,
            GraphicsUnit.Pixel, imAttr);
        }

        #region Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            // main container
            this.gpMarkerItem = new GpsMarkerItem();

        }
        #endregion Designer generated code
    }
}
