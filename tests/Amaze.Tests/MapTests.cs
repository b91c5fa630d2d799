using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using com.renvavo.util;
using Xunit;

namespace Amaze.Tests
{
    /// <summary>
    /// The map screen: pages from the server stand-in, pan and zoom, map types and modes, the
    /// long-press menu, the coordinates screen and the pins.
    /// </summary>
    public class MapTests
    {
        private const string PREF = ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF;

        public MapTests()
        {
            App.start();
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            SettingsTests.settle();
        }

        private static Map map => App.Data.getMap();

        private static MapItem mapItem => ((MapScreenManager)App.Main.CurrentScreenManager).getMapItem();

        private static string setting(string key)
        {
            return File.ReadAllLines(Path.Combine(App.DataDir, "map.txt")).First(l => l.StartsWith(key + "=")).Substring(key.Length + 1);
        }

        /// <summary>
        /// Main menu -> Map, the map not following the GPS (the shortcut menu's centre-on-GPS
        /// toggles it), as a street map.
        /// </summary>
        private static void openMap()
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            reach(MainFSM.SCREENS.SCREEN_MAIN_MENU);
            // A tap on the image button named Map.
            App.onUi(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(App.controls().First(c => c.Name == AmazeDictionary.get("TMap")), new object[] { EventArgs.Empty }));
            reach(MainFSM.SCREENS.SCREEN_MAP);
            SettingsTests.settle();
            if (map.isCenterByGps())
            {
                fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_GPS);
            }
            if (map.getMapType() != DataManager.MAP_TYPE_STREETS)
            {
                fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_VECTOR);
            }
            Assert.True(App.waitFor(loaded, 15));
        }

        /// <summary>
        /// A tap on the shortcut menu icon of that name, as the menu reports it.
        /// </summary>
        private static void fire(string icon)
        {
            App.onUi(() => App.Main.CurrentScreenManager.handleShortcutMenuAction(icon));
            SettingsTests.settle();
        }

        /// <summary>
        /// Every page the view needs has arrived, of the map's scale and type.
        /// </summary>
        private static bool loaded()
        {
            MapPage[] view = map.mapPagesList.Where(p => p.m_bValid && p.m_bInView).ToArray();
            return view.Length > 0 && view.All(p => p.m_image != null && p.m_iScale == map.scale && p.m_iMapType == map.mapType);
        }

        /// <summary>
        /// The colours the user sees at the left, right, top and bottom edge of the map (halfway
        /// along each), after a repaint.
        /// </summary>
        private static Color[] edges()
        {
            Color[] seen = null;
            App.onUi(() =>
            {
                MapItem item = mapItem;
                item.Refresh();
                int w = item.Width, h = item.Height;
                seen = new[] { new Point(0, h / 2), new Point(w - 1, h / 2), new Point(w / 3, 0), new Point(w / 3, h - 1) }
                    .Select(p => item.mapBuffer.GetPixel(p.X, p.Y)).ToArray();
            });
            return seen;
        }

        private static void mouse(string what, MouseButtons button, int x, int y)
        {
            typeof(Control).GetMethod(what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(mapItem, new object[] { new MouseEventArgs(button, button == MouseButtons.None ? 0 : 1, x, y, 0) });
        }

        private static void reach(MainFSM.SCREENS screen)
        {
            Assert.True(App.waitForScreen(screen, 10), screen + " not reached; " + App.message());
        }

        /// <summary>
        /// The coordinates screen, whichever of its two ids its one manager still carries.
        /// </summary>
        private static void reachCoordinates()
        {
            Assert.True(App.waitFor(() => App.Main.CurrentScreenManager is CoordinateScreenManager && App.Main.CurrentScreenManager.screen.Visible, 10));
        }

        /// <summary>
        /// Picks item in the n-th of the screen's combo boxes that hold it.
        /// </summary>
        private static void choose(int n, string item)
        {
            App.onUi(() =>
            {
                ComboBox c = App.controls().OfType<ComboBox>().Where(x => x.Items.Cast<object>().Any(o => o.ToString() == item)).ElementAt(n);
                c.Focus();
                c.SelectedIndex = c.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(item);
            });
        }

        /// <summary>
        /// The coordinates are the same within tolerance metres.
        /// </summary>
        private static void assertAt(Coord expected, Coord actual, double tolerance = 1)
        {
            Assert.True(expected.getZone() == actual.getZone() && Math.Abs(expected.East - actual.East) <= tolerance && Math.Abs(expected.North - actual.North) <= tolerance,
                expected.East + "," + expected.North + " expected, " + actual.East + "," + actual.North + " seen");
        }

        [Fact]
        public void TheMapOpensWhereItWasFirstAtTheDefaultCoordinateWithPagesScaleBarAndShortcutButton()
        {
            Coord start = App.Screens.Contains(MainFSM.SCREENS.SCREEN_MAP) ? map.getMapCenter() : StorageManager.getInstance().loadDefaultCoord();
            openMap();
            assertAt(start, map.getMapCenter());
            MapPage centre = map.mapPagesList[0];
            Assert.Equal(setting("credits"), centre.Credits);
            Assert.Equal(map.scale * double.Parse(setting("metres_per_pixel_per_scale"), System.Globalization.CultureInfo.InvariantCulture), centre.m_fMeterPerPixel, 3);
            Assert.Equal(new Size(centre.m_width, centre.m_height), centre.m_image.Size);
            Assert.NotNull(map.scaleBarItemSmall);
            Assert.Contains(ShortcutMenuItem.getInstance(), App.controls());
            Assert.False(ShortcutMenuItem.getInstance().Open);
            // The pages fill the map the user sees (the GPS light drawn over it clears nothing).
            Color page = ColorTranslator.FromHtml("#" + setting("colour_0"));
            Assert.Contains(edges(), c => c.ToArgb() == page.ToArgb());
        }

        [Fact]
        public void PanWithTheArrowKeysAndByDraggingAsksOnlyForThePagesItLacks()
        {
            openMap();
            var kept = map.mapPagesList.Where(p => p.m_bInView && p.m_image != null).ToDictionary(p => p, p => p.m_image);
            Coord start = map.getMapCenter();
            int step = map.getMirrorMapHeight() / 10;
            // More than a page east, press by press: each time the view is filled to its edges.
            for (int i = 1; i * step * map.meterPerPixel < 1.5 * 256 * map.meterPerPixel; i++)
            {
                App.onUi(() => mapItem.handleKeyPressed(new KeyEventArgs(Keys.Right)));
                Assert.Equal(start.East + i * (int)Math.Round(step * map.meterPerPixel), map.getMapCenter().East);
                Assert.True(App.waitFor(loaded, 15));
                Assert.All(edges(), c => Assert.True(c.ToArgb() != Color.FromArgb(255, Theme.MAP_SCREEN_BACKGROUND).ToArgb(), "map edge not covered after " + i + " presses"));
            }
            // Pages still in view were not asked for again.
            Assert.All(kept.Where(k => k.Key.m_bInView), k => Assert.Same(k.Value, k.Key.m_image));

            Coord before = map.getMapCenter();
            App.onUi(() =>
            {
                mouse("OnMouseDown", MouseButtons.Left, 100, 150);
                // A pointer moving with no button held (a desktop mouse) drags nothing.
                mouse("OnMouseMove", MouseButtons.None, 160, 200);
                assertAt(before, map.getMapCenter());
                mouse("OnMouseMove", MouseButtons.Left, 40, 150);
                mouse("OnMouseUp", MouseButtons.Left, 40, 150);
            });
            Coord dragged = new Coord(before);
            dragged.East += (int)Math.Round(60 * map.meterPerPixel);
            assertAt(dragged, map.getMapCenter());
            Assert.True(App.waitFor(loaded, 15));
        }

        /// <summary>
        /// After a navigation mode is picked the map follows the GPS, so the reopened menu has
        /// other sub-modes and opens on its first, the map types. The marked item, the one the
        /// tooltip names and Enter acts on, is that open sub-mode.
        /// </summary>
        [Fact]
        public void AfterANavigationModeTheShortcutMenuNamesTheSubModeItOpensOn()
        {
            const string mapTypes = "app\\top_mapType.png";
            openMap();
            ShortcutMenuItem menu = ShortcutMenuItem.getInstance();
            Action tapMenuButton = () => App.onUi(() => mouse("OnMouseDown", MouseButtons.Left, mapItem.Width / 2, mapItem.Height - 2));
            tapMenuButton();
            App.onUi(() => menu.itemAction("app\\top_navigationMode.png"));
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_ROTATE);
            App.dismissMessages();
            tapMenuButton();
            Assert.True(menu.Open);
            Assert.Equal(mapTypes, menu.getSelectedTopBarImageName());
            App.onUi(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { new KeyEventArgs(Keys.Enter) }));
            Assert.Equal(mapTypes, menu.getSelectedTopBarImageName());
            App.onUi(() => menu.updateShortcutMenuStatus(false, true));
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_HEADUP);
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_GPS);
            Assert.False(map.isCenterByGps());
        }

        [Fact]
        public void TheShortcutMenuZoomBarSetsTheScaleAndTheScaleBarFollows()
        {
            openMap();
            int scale = map.scale;
            int index = Array.IndexOf(App.Data.possibleScales, scale) + 2;
            App.onUi(() => ShortcutMenuItem.getInstance().addIconData(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_ZOOM_KEY_SELECTED_VALUE_SUFFIX, index));
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_ZOOM_KEY);
            Assert.Equal(App.Data.possibleScales[index], map.scale);
            Assert.Equal(index, App.Data.SelectedScaleIndex);
            Assert.True(App.waitFor(loaded, 15));
            Assert.All(map.mapPagesList.Where(p => p.m_bInView), p => Assert.Equal(map.scale * 0.0002, p.m_fMeterPerPixel, 3));
            App.onUi(() => map.changeScale(scale, DataManager.MAP_TYPE_STREETS));
        }

        [Fact]
        public void MapTypesAndModesFromTheShortcutMenuAndTheSoftMenuAndNightMode()
        {
            openMap();
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_AERIAL);
            Assert.Equal(DataManager.MAP_TYPE_AERIAL, map.getMapType());
            Assert.True(App.waitFor(loaded, 15));
            // Aerial pages come as JPEG, street pages as PNG.
            Assert.All(map.mapPagesList.Where(p => p.m_bInView), p => Assert.Equal(new byte[] { 0xFF, 0xD8 }, p.m_data.Take(2)));
            WeatherTests.openMenu();
            App.menu(AmazeDictionary.get(AmazeDictionary.TagTHybrid));
            reach(MainFSM.SCREENS.SCREEN_MAP);
            Assert.Equal(DataManager.MAP_TYPE_HYBRID, map.getMapType());
            // Raster maps are for paying users: the default account is offered them and stays.
            App.onUi(() => App.Main.CurrentScreenManager.handleShortcutMenuAction(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_RASTER));
            Assert.True(App.waitFor(() => App.message() != null, 5));
            SettingsTests.settle();
            Assert.Equal(DataManager.MAP_TYPE_HYBRID, map.getMapType());
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_VECTOR);
            Assert.True(App.waitFor(loaded, 15));
            Assert.All(map.mapPagesList.Where(p => p.m_bInView), p => Assert.Equal(new byte[] { 0x89, (byte)'P' }, p.m_data.Take(2)));

            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_3D);
            Assert.True(map.isIn3DMode() && map.getRotateEnable() && map.isCenterByGps());
            Assert.True(App.waitFor(loaded, 15));
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_ROTATE);
            Assert.True(!map.isIn3DMode() && map.getRotateEnable());
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_NAV_HEADUP);
            Assert.True(!map.isIn3DMode() && !map.getRotateEnable() && map.isCenterByGps());

            // Night mode is offered while the map follows the GPS.
            bool night = App.Data.NightModeOn;
            WeatherTests.openMenu();
            App.menu(AmazeDictionary.get(night ? "NightModeOff" : "NightModeOn"));
            Assert.Equal(!night, App.Data.NightModeOn);
            WeatherTests.openMenu();
            App.menu(AmazeDictionary.get(night ? "NightModeOn" : "NightModeOff"));
            Assert.Equal(night, App.Data.NightModeOn);
            fire(PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_GPS);
            Assert.False(map.isCenterByGps());
        }

        /// <summary>
        /// Opens the map and presses at (x, y) long enough for the long-press menu, then picks its
        /// item; gives the point under the press.
        /// </summary>
        private static Coord longPress(int x, int y, int item)
        {
            openMap();
            Coord under = null;
            App.onUi(() =>
            {
                ContextMenu menu = (ContextMenu)typeof(MapItem).GetField("onMapMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mapItem);
                mouse("OnMouseDown", MouseButtons.Left, x, y);
                mouse("OnMouseUp", MouseButtons.Left, x, y);
                Point centre = map.coordToScreen(map.getMapCenter());
                under = map.getMapCenter();
                under.East += (int)((x - centre.X) * map.meterPerPixel);
                under.North += (int)((centre.Y - y) * map.meterPerPixel);
                menu.MenuItems[item].PerformClick();
            });
            return under;
        }

        [Fact]
        public void TheLongPressMenuHandsThePointOnToEachJob()
        {
            Coord at = longPress(60, 80, 1);
            assertAt(at, App.Data.sourceGeoItem.getCoordinate(), map.meterPerPixel);
            Assert.Equal(MainFSM.SCREENS.SCREEN_MAP, App.Main.CurrentScreenManager.getScreenManagerId());
            at = longPress(180, 200, 2);
            reach(MainFSM.SCREENS.SCREEN_ROUTE);
            assertAt(at, App.Data.destGeoItem.getCoordinate(), map.meterPerPixel);
            at = longPress(100, 100, 0);
            assertAt(at, App.Data.destGeoItem.getCoordinate(), map.meterPerPixel);
            SettingsTests.settle();
            at = longPress(120, 120, 3);
            reach(MainFSM.SCREENS.SCREEN_WEATHER);
            assertAt(at, ((GeoItem)App.Data.getScreenMangerData(MainFSM.SCREENS.SCREEN_WEATHER)).getCoordinate(), map.meterPerPixel);
            at = longPress(150, 60, 4);
            reach(MainFSM.SCREENS.SCREEN_FAVORITE_NAME);
            assertAt(at, App.Data.favoriteGeoItem.getCoordinate(), map.meterPerPixel);
            App.Data.sourceGeoItem = null;
            App.Data.destGeoItem = null;
        }

        [Fact]
        public void CoordinatesAreCheckedThenJumpToTheMapOrReturnToTheScreenThatAsked()
        {
            long[] utm = new long[4];
            LocationConverter.LL_To_UTM(13 + 24 / 60.0, 52 + 31 / 60.0, utm, 0);
            Coord expected = new Coord((int)utm[0], (int)utm[1], (byte)utm[2], utm[3] == 1);
            Action<string[]> type = values => App.onUi(() =>
            {
                TextBox[] boxes = App.controls().OfType<TextBox>().ToArray();
                for (int i = 0; i < values.Length; i++)
                {
                    boxes[i].Focus();
                    boxes[i].Text = values[i];
                }
            });

            // From the route screen's destination: Select returns the point there. (First, as the
            // screen's one manager keeps the id of its first use, which other tests wait for.)
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_ROUTE));
            reach(MainFSM.SCREENS.SCREEN_ROUTE);
            choose(1, AmazeDictionary.get("MSelectCoord"));
            reachCoordinates();
            type(new[] { "52", "31", "0", "13", "24", "0" });
            App.click(AmazeDictionary.get("BSelect"));
            reach(MainFSM.SCREENS.SCREEN_ROUTE);
            assertAt(expected, App.Data.destGeoItem.getCoordinate());
            App.Data.destGeoItem = null;

            // From the Search menu: checked, then the map centred there.
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MENU_SEARCH));
            reach(MainFSM.SCREENS.SCREEN_MENU_SEARCH);
            App.click(AmazeDictionary.get("MSelectCoord"));
            reachCoordinates();
            // 75 minutes are refused with a message; the screen stays.
            type(new[] { "52", "75" });
            App.menu(AmazeDictionary.get("JumpToMap"));
            Assert.True(App.waitFor(() => App.message() != null, 5), "no message for 75 minutes");
            SettingsTests.settle();
            Assert.IsType<CoordinateScreenManager>(App.Main.CurrentScreenManager);
            type(new[] { "52", "31", "0", "13", "24", "0" });
            App.click(AmazeDictionary.get("JumpToMap"));
            reach(MainFSM.SCREENS.SCREEN_MAP);
            assertAt(expected, map.getMapCenter());

            // The menu's Jump to map works while the Jump to map button has the focus.
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MENU_SEARCH));
            reach(MainFSM.SCREENS.SCREEN_MENU_SEARCH);
            App.click(AmazeDictionary.get("MSelectCoord"));
            reachCoordinates();
            type(new[] { "52", "31", "0", "13", "24", "0" });
            App.onUi(() => App.controls().Single(c => c.Text == AmazeDictionary.get("JumpToMap")).Focus());
            App.menu(AmazeDictionary.get("JumpToMap"));
            reach(MainFSM.SCREENS.SCREEN_MAP);
        }

        [Fact]
        public void ResultsAndFavouritesAreShownAsPinsWithPinPages()
        {
            // Restaurants around the default point within 5 km: the server's copy of the data gets
            // more of them than a page of pins holds.
            string places = Path.Combine(App.DataDir, "places.txt");
            if (!File.ReadAllText(places).Contains("|MT1|"))
            {
                File.AppendAllLines(places, Enumerable.Range(1, 8).Select(k => "4|MT" + k + "|BE|Berlin|Wilhelmstrasse|" + k + "|10117|"
                    + (389918 + 200 * k) + "|" + (5819702 - 150 * k) + "|Map Test Grill " + k + "|1|Restaurants|Grill||||grill"));
            }
            openMap();
            App.onUi(() => map.jumpTo(StorageManager.getInstance().loadDefaultCoord()));
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MENU_SEARCH));
            reach(MainFSM.SCREENS.SCREEN_MENU_SEARCH);
            App.click(AmazeDictionary.get("MSearchPoi"));
            reach(MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI);
            App.click(AmazeDictionary.get("MSearchPoiAroundLocation"));
            reach(MainFSM.SCREENS.SCREEN_SEARCH_POI);
            choose(0, AmazeDictionary.get("MSelectCoord"));
            reachCoordinates();
            App.click(AmazeDictionary.get("BSelect"));
            reach(MainFSM.SCREENS.SCREEN_SEARCH_POI);
            choose(0, "5 " + StringUtils.kmUnitShort);
            choose(0, "Restaurants");
            App.click(AmazeDictionary.get("BSearch"));
            Assert.True(App.waitFor(() => App.Data.getLastSearchData().getResultList() != null, 15), App.message());
            ProviderData results = App.Data.getLastSearchData();
            Assert.True(results.getTotal() > ShortcutMenuItem.AMOUNT_OF_ICONS_IN_PAGE);

            // Results -> Map: a pin per result of the page, the pins bar selected.
            App.menu(AmazeDictionary.get("TMap"));
            reach(MainFSM.SCREENS.SCREEN_MAP);
            Func<PinnedItem[]> pins = () => App.Data.pinItemList.Cast<PinnedItem>()
                .Where(p => p.getPinType() == PinnedItem.Type.POI_PIN || p.getPinType() == PinnedItem.Type.SELECTED_PIN).ToArray();
            Assert.Equal(ShortcutMenuItem.AMOUNT_OF_ICONS_IN_PAGE, pins().Length);
            Assert.Equal(ShortcutMenuItem.TOP_BAR_PINS, ShortcutMenuItem.getInstance().getSelectedTopBarImageName());
            // The right arrow asks for the next page of pins, the left one for the previous.
            fire(ShortcutMenuItem.PREV_PINS);
            Assert.True(App.waitFor(() => App.Data.getLastSearchData().getFrom() == ShortcutMenuItem.AMOUNT_OF_ICONS_IN_PAGE
                && pins().Length == results.getTotal() - ShortcutMenuItem.AMOUNT_OF_ICONS_IN_PAGE, 15));
            fire(ShortcutMenuItem.NEXT_PINS);
            Assert.True(App.waitFor(() => App.Data.getLastSearchData().getFrom() == 0 && pins().Length == ShortcutMenuItem.AMOUNT_OF_ICONS_IN_PAGE, 15));

            // A favourite added from the map is a pin too; picking it in the favourites bar
            // centres the map on it.
            longPress(150, 100, 4);
            reach(MainFSM.SCREENS.SCREEN_FAVORITE_NAME);
            App.onUi(() => App.controls().OfType<TextBox>().First().Text = "Map pin " + DateTime.Now.Ticks);
            App.menu(AmazeDictionary.get("BOk"));
            SettingsTests.settle();
            openMap();
            AmazeDataObject[] favorites = StorageManager.getInstance().getFavorites();
            Assert.Equal(favorites.Length, App.Data.pinItemList.Cast<PinnedItem>().Count(p => p.getPinType() == PinnedItem.Type.FAVORITE_PIN));
            int last = favorites.Length - 1;
            App.onUi(() => ShortcutMenuItem.getInstance().addIconData(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_SELECTED_VALUE_SUFFIX, last));
            fire(ShortcutMenuItem.TOP_BAR_FAVORITES + ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_CLICK_SUFFIX);
            Assert.True(App.waitFor(() => !map.FutureMapCenterRelevant, 10));
            assertAt(((GeoItem)favorites[last].getObject()).getCoordinate(), map.getMapCenter());
        }
    }
}
