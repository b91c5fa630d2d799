/*
 * Exercises route calculation end to end in the running program. The helpers put the app at the
 * main menu with no route and build GeoItems from UTM coordinates. They then set source and
 * destination through ScreenManagerHelper, as a result's Route menu does, press Calc and wait
 * until a new RouteProviderData with results and the route results screen are both present. The
 * assertions then read the paged direction lines, the route coordinates, the pins, the map centre
 * and the stored settings. Soft-key menus are filled by invoking MenuItem's non-public OnPopup by
 * reflection before App.menu picks an item by its text. The internal helpers are reused by
 * PremiumTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;
using Xunit;

namespace Amaze.Tests
{
    public class RouteTests
    {
        public RouteTests()
        {
            // Every test starts with navigation stopped and the route cleared, whatever the
            // previous test left.
            startWithoutRoute();
        }

        /// <summary>
        /// The program at the main menu with no route and no navigation running.
        /// </summary>
        internal static void startWithoutRoute()
        {
            App.start();
            App.onUi(() =>
            {
                // Navigation and route data are cleared together on the UI thread before the
                // screen switch, so no running guidance is left on a removed route.
                App.Data.stopTbt();
                App.Data.resetRouteData(true);
                App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
            });
            // Clears any message the clearing or the switch raised.
            SettingsTests.settle();
        }

        /// <summary>
        /// A place picked on the coordinate screen: UTM metres in zone 33 north (Berlin).
        /// </summary>
        internal static GeoItem place(int east, int north)
        {
            GeoItem item = new GeoItem();
            // The description is the user-coordinate text the coordinate screen gives a picked
            // place.
            item.setSystemObjectDescription(AmazeDictionary.get("userCoordDefintion"));
            item.setCoordinate(new Coord(east, north, 33, true));
            return item;
        }

        /// <summary>
        /// Source and destination as a result's Route menu sets them (null leaves one unset), then the
        /// route screen.
        /// </summary>
        internal static void routeScreen(GeoItem from, GeoItem to)
        {
            App.onUi(() =>
            {
                ScreenManagerHelper.menuItemSrcPoint_Click(from);
                // A null destination keeps whatever destination is set; after startWithoutRoute
                // that is none, which the missing-destination test relies on.
                if (to != null)
                {
                    ScreenManagerHelper.menuItemDstPoint_Click(to);
                }
            });
            // Setting the source is expected to bring up the route screen; the test fails if it
            // doesn't appear within the wait.
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_ROUTE, 20));
        }

        /// <summary>
        /// Calc on the route screen; the route results once they arrive.
        /// </summary>
        private static RouteProviderData calculate(GeoItem from, GeoItem to)
        {
            routeScreen(from, to);
            // The object held before Calc lets results() tell the new search from the previous one
            // by reference.
            RouteProviderData before = App.Data.getLastRouteSearchData();
            App.click(AmazeDictionary.get("CalculateRoute"));
            return results(before);
        }

        private static RouteProviderData results(RouteProviderData before)
        {
            // All three conditions must hold at once: a different search object, a non-null result
            // list and the route results screen. Returning earlier would race the screen switch or
            // the arrival of the lines.
            Assert.True(App.waitFor(() => App.Data.getLastRouteSearchData() != before && App.Data.getLastRouteSearchData().getResultList() != null
                && App.Main.CurrentScreenManager.getScreenManagerId() == MainFSM.SCREENS.SCREEN_RESULTS_ROUTE, 20));
            return App.Data.getLastRouteSearchData();
        }

        private static FormattedDirectionsItem[] lines()
        {
            // Only the currently loaded page; the cast holds for route searches, whose results are
            // formatted direction lines.
            return (FormattedDirectionsItem[])App.Data.getLastRouteSearchData().getResultList();
        }

        /// <summary>
        /// The streets of the server's streets.txt that carry a flag (toll, ferry ...).
        /// </summary>
        internal static string[] streets(string flag)
        {
            // Each line reads street=name^…^flags: Substring(7) drops street=, field 0 is the name
            // and field 2 a comma list of flags. For example, street=Tunnel^x^toll,ferry gives
            // Tunnel for both toll and ferry.
            return File.ReadAllLines(Path.Combine(App.DataDir, "streets.txt")).Where(l => l.StartsWith("street="))
                .Select(l => l.Substring(7).Split('^')).Where(f => f[2].Split(',').Contains(flag)).Select(f => f[0]).ToArray();
        }

        /// <summary>
        /// Opens the soft-key menus as a tap does (each menu fills itself as it pops up), then picks
        /// the item with the text of this dictionary key.
        /// </summary>
        internal static void menu(string key)
        {
            // Declared before it is assigned, so the lambda can call itself for each submenu.
            Action<Menu> popup = null;
            popup = parent =>
            {
                // ToArray takes a snapshot, so the loop stays valid if OnPopup refills the item
                // list.
                foreach (MenuItem item in parent.MenuItems.Cast<MenuItem>().ToArray())
                {
                    // OnPopup is non-public, so it is invoked by reflection to run each menu's
                    // fill-on-popup handler.
                    typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[] { EventArgs.Empty });
                    popup(item);
                }
            };
            App.onUi(() => popup(App.Main.CurrentScreenManager.screen.Menu));
            // Only after every level is filled does the item with this key's text exist to be
            // picked.
            App.menu(AmazeDictionary.get(key));
        }

        [Fact]
        public void ARouteShowsTimeDistanceAndDirectionsPageByPageAndOnTheMap()
        {
            // From Mehringplatz north along Friedrichstrasse to the east end of Invalidenstrasse.
            GeoItem from = place(390783, 5817702);
            GeoItem to = place(391267, 5821474);
            RouteProviderData data = calculate(from, to);
            // getTime is seconds and getDistance kilometres in the program's number format, as the
            // failure message shows; the route must take time and cover more than 3 km.
            Assert.True(int.Parse(data.getTime()) > 0 && double.Parse(data.getDistance(), Consts.RenvavoNumberFormat) > 3, data.getTime() + " s " + data.getDistance() + " km");
            // More lines than STEP_SIZE means the directions come in pages, which the paging below
            // needs.
            Assert.True(data.getTotal() > ProviderData.STEP_SIZE, "one page is not the whole route: " + data.getTotal());
            FormattedDirectionsItem[] first = lines();
            Assert.Equal(ProviderData.STEP_SIZE, first.Length);
            Assert.Equal(DrivingDirection.DirectionCode.DIRECTION_CODE_START_POINT, first[0].getDirectionCode());
            // Level 2 lines are the sub-lines an expanded line shows; at least one must be on this
            // page.
            Assert.Contains(first, l => l.getLevel() == 2);
            Coord[] line = App.Data.routeDirectInstructions.getRouteCoordinates();
            // Both ends of the drawn route must lie within 50, as Coord.distance measures it, of
            // the chosen points.
            Assert.True(line[0].distance(from.getCoordinate()) < 50 && line[line.Length - 1].distance(to.getCoordinate()) < 50);

            // The first line opens to show the streets it crosses; the rest of the route is the
            // next page.
            App.onUi(() => App.controls().OfType<LnSelectedLabel>().First(l => l.getDataItem() == first[0]).Focus());
            // The focused line is first[0]; Expand works on the focused label.
            menu("Expand");
            Assert.True(App.waitFor(() => App.controls().OfType<LnSelectedLabel>().Any(l => l.Visible && l.getDataItem() == first[1] && first[1].getLevel() == 2), 10), "expanded");
            App.click(AmazeDictionary.get("LstNxt"));
            // After LstNxt the page starts at STEP_SIZE and holds the rest: if STEP_SIZE were 10
            // and the total 14, four lines.
            Assert.True(App.waitFor(() => data.getFrom() == ProviderData.STEP_SIZE && lines().Length == data.getTotal() - ProviderData.STEP_SIZE, 20));
            Assert.Equal(DrivingDirection.DirectionCode.DIRECTION_CODE_ARRIVAL, lines().Last().getDirectionCode());
            // Labels are numbered "n. ", so the last line's label starts with the total.
            Assert.True(App.waitFor(() => App.controls().OfType<LnSelectedLabel>().Any(l => l.Visible && l.Text.StartsWith(data.getTotal() + ". ")), 10));
            // The screen must be enabled again before LstPrv is clicked, or the click would be
            // lost.
            Assert.True(App.waitFor(() => App.Main.CurrentScreenManager.screen.Enabled, 10), "the next page can be used");
            App.click(AmazeDictionary.get("LstPrv"));
            Assert.True(App.waitFor(() => data.getFrom() == 0 && lines().Length == ProviderData.STEP_SIZE, 20));

            // The map of a line shows its place with the route drawn on it.
            FormattedDirectionsItem turn = lines().First(l => l.getLevel() == 1 && l.getDirectionCode() != DrivingDirection.DirectionCode.DIRECTION_CODE_START_POINT);
            App.onUi(() => App.controls().OfType<LnSelectedLabel>().First(l => l.getDataItem() == turn).Focus());
            menu("TMap");
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP, 20));
            // The map must centre on that line's coordinate.
            Assert.True(App.waitFor(() => App.Data.getMapCenter().compare(turn.getCord()), 10), "map centre");
            // The whole route is still drawn: the same number of points as before the map opened.
            Assert.Equal(line.Length, App.Data.routeDirectInstructions.getRouteCoordinates().Length);
        }

        [Fact]
        public void AMissingDestinationOrTheSamePlaceTwiceGivesTheMessageAndNoRequest()
        {
            // Taken once for both rounds: neither attempt may start a search, so the object must
            // stay the same.
            RouteProviderData before = App.Data.getLastRouteSearchData();
            // null checks a missing destination; the same coordinates as the source check
            // identical points.
            foreach (GeoItem to in new[] { null, place(390700, 5819400) })
            {
                routeScreen(place(390700, 5819400), to);
                App.click(AmazeDictionary.get("CalculateRoute"));
                Assert.True(App.waitFor(() => App.message() != null && App.message().Contains(AmazeDictionary.get("DestAndSourceShouldBeOk")), 10));
                // The refusal keeps the user on the route screen.
                Assert.Equal(MainFSM.SCREENS.SCREEN_ROUTE, App.Main.CurrentScreenManager.getScreenManagerId());
                Assert.Same(before, App.Data.getLastRouteSearchData());
                SettingsTests.settle();
            }
        }

        [Fact]
        public void RouteSettingsAreSavedAndTheNextCalculationUsesThem()
        {
            // From the main station to Potsdamer Platz: the quickest way is the toll tunnel.
            GeoItem from = place(389400, 5820879);
            GeoItem to = place(389760, 5818950);
            string[] tolls = streets("toll");
            calculate(from, to);
            // The first route must use a toll street, otherwise the toll-free check at the end
            // would prove nothing.
            Assert.Contains(lines(), l => tolls.Any(t => l.getInstruction().Contains(t)));
            // The finally block puts the defaults back and saves them even if an assertion fails.
            try
            {
                App.menu(AmazeDictionary.get("BBack"));
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_ROUTE, 20));
                menu("MRoutConfig");
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS, 20));
                App.onUi(() =>
                {
                    // The first LNComboBox is the route type; it is focused before its item is
                    // set, as a user would.
                    ComboBox type = App.controls().OfType<LNComboBox>().First();
                    type.Focus();
                    type.SelectedItem = AmazeDictionary.get("MinRoad");
                    foreach (LNCheckBox box in App.controls().OfType<LNCheckBox>().Where(b => b.Label.Text == AmazeDictionary.get("FConfToll")
                        || b.Label.Text == AmazeDictionary.get("DisplayRouteSettings")))
                    {
                        // OnClick by reflection toggles each box as a tap would; both start off,
                        // because the finally block leaves them at 0.
                        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
                    }
                });
                App.click(AmazeDictionary.get("BApply"));
                // MinRoad is stored as RouteType 0, and the two toggled boxes give TollFree and
                // DisplayRouteSettings 1.
                Assert.Equal(new[] { 0, 1, 1 }, new[] { App.Data.userSettings.RouteType, App.Data.userSettings.TollFree, App.Data.userSettings.DisplayRouteSettings });
                // A second DataManager reads the files, so this proves the values were saved and
                // not only held in memory.
                DataManager second = new DataManager(App.Main);
                second.initAppFromFileSystem();
                Assert.Equal(new[] { 0, 1, 1 }, new[] { second.userSettings.RouteType, second.userSettings.TollFree, second.userSettings.DisplayRouteSettings });
                SettingsTests.settle();

                // Calc now asks for the settings first; Continue calculates without the tolls.
                routeScreen(from, to);
                RouteProviderData before = App.Data.getLastRouteSearchData();
                App.click(AmazeDictionary.get("CalculateRoute"));
                // With DisplayRouteSettings at 1, Calc first shows the settings screen instead of
                // calculating.
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_ROUTE_SETTINGS_BEFORE_CALC, 20));
                App.click(AmazeDictionary.get("BCont"));
                // Continue calculates with TollFree at 1.
                results(before);
                Assert.DoesNotContain(lines(), l => tolls.Any(t => l.getInstruction().Contains(t)));
            }
            finally
            {
                App.Data.userSettings.RouteType = Consts.ROUTE_TYPE_FASTEST;
                App.Data.userSettings.TollFree = 0;
                App.Data.userSettings.DisplayRouteSettings = 0;
                // Saved as well as set, so stored files and later tests see the defaults.
                com.renvavo.amaze.storage.StorageManager.getInstance().saveUserSettings(App.Data.userSettings);
                SettingsTests.settle();
            }
        }

        [Fact]
        public void ClearRouteOnTheRouteScreenAndOnTheMapRemovesThePointsTheirFlagsAndTheRoute()
        {
            // The same clearing is checked from both screens; each round first calculates a fresh
            // route.
            foreach (string screen in new[] { "route", "map" })
            {
                calculate(place(390700, 5819400), place(391230, 5819806));
                Assert.NotNull(App.Data.routeDirectInstructions);
                App.onUi(() => App.Main.switchScreen(screen == "map" ? MainFSM.SCREENS.SCREEN_MAP : MainFSM.SCREENS.SCREEN_ROUTE));
                // The two screens name their clear item by different dictionary keys.
                menu(screen == "map" ? "MRoutClean" : "Clr");
                Assert.True(App.waitFor(() => App.Data.routeDirectInstructions == null && App.Data.destGeoItem == null, 10));
                // Besides the route and destination, the start and end flag pins must be gone.
                Assert.DoesNotContain(App.Data.pinItemList.Cast<PinnedItem>(), p => p.getPinType() == PinnedItem.Type.START_ROUTE_FLAG || p.getPinType() == PinnedItem.Type.END_ROUTE_FLAG);
            }
        }
    }
}
