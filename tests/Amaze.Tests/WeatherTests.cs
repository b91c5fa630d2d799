/*
 * Drives the weather features through the UI and checks them against the server's weather.txt. It
 * covers a search for a chosen coordinate, the GPS position with no fix, a favourite, the map, the
 * Back path from a forecast and the map's weather overlay. Helpers pick the location combo entry,
 * open the soft-key menu by reflection, and compare the forecast rows with the station nearest to
 * the searched coordinate. SpeedTrapTests also uses openMenu.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using Xunit;

namespace Amaze.Tests
{
    public class WeatherTests
    {
        public WeatherTests()
        {
            App.start();
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            App.dismissMessages();
        }

        /// <summary>
        /// The station of the server's weather.txt nearest to the coordinate.
        /// </summary>
        private static string[] nearestStation(Coord at)
        {
            // Ranks stations by squared planar distance over the east and north fields 2 and 3;
            // the square root is left out because it keeps the order. Example: offsets 300,400
            // give 250000, which beats 600,0 at 360000. Ties keep file order.
            return File.ReadAllLines(Path.Combine(App.DataDir, "weather.txt")).Where(l => !l.StartsWith("#")).Select(l => l.Split('|'))
                .OrderBy(s => Math.Pow(long.Parse(s[2]) - at.East, 2) + Math.Pow(long.Parse(s[3]) - at.North, 2)).First();
        }

        /// <summary>
        /// Presses Search on the weather screen and checks the forecast screen against the station
        /// nearest to the searched location: one row per day, first day today.
        /// </summary>
        private static void searchAndCheckForecast()
        {
            App.click(AmazeDictionary.get("BSearch"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_WEATHER_RESULT, 10));
            Assert.True(App.waitFor(() => App.Data.getLastSearchData().getResultList() != null, 15));
            ProviderData forecast = App.Data.getLastSearchData();
            // Field 8 holds the days, separated by commas; each day splits on / with the day
            // temperature at 1 and the night temperature at 2.
            string[][] days = nearestStation(forecast.getSearchQuery().getCoordinate())[8].Split(',').Select(d => d.Split('/')).ToArray();
            PoiItem[] rows = forecast.getResultList().Cast<PoiItem>().ToArray();
            Assert.Equal(days.Length, rows.Length);
            // DayOfWeek gives Sunday as 0, so a forecast made on a Sunday must start with DayId 1
            // and one made on a Saturday with 7.
            Assert.Equal(((int)DateTime.Today.DayOfWeek + 1).ToString(), rows[0].getExtension("DayId"));
            // Compares the rows in order as day/night Celsius strings.
            Assert.Equal(days.Select(d => d[1] + "/" + d[2]), rows.Select(r => r.getExtension("DayTemperatureInCelsius") + "/" + r.getExtension("NightTemperatureInCelsius")));
            // The first row's formatted text must open with the dictionary's name for its day.
            Assert.StartsWith(AmazeDictionary.get("TDay" + rows[0].getExtension("DayId")), rows[0].formattedWeatherMOSString(0));
        }

        /// <summary>
        /// Opens the screen's left soft-key menu, as a tap on it does.
        /// </summary>
        internal static void openMenu()
        {
            // Invokes the non-public MenuItem.OnPopup of the first top-level item, which raises
            // its Popup event; it runs on the UI thread.
            App.onUi(() => typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(App.Main.CurrentScreenManager.screen.Menu.MenuItems[0], new object[] { EventArgs.Empty }));
        }

        /// <summary>
        /// The weather screen, with the entry of its location combo that shows text picked.
        /// </summary>
        private static void chooseLocation(string text)
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_WEATHER));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_WEATHER, 10));
            App.onUi(() =>
            {
                ComboBox location = App.controls().OfType<ComboBox>().First();
                location.Focus();
                // FindLastIndex takes the last entry with that text when several match, and -1
                // when none does. Setting SelectedIndex raises the combo's change event, which the
                // program acts on.
                location.SelectedIndex = location.Items.Cast<AmazeDataObject>().ToList().FindLastIndex(o => o.getString() == text);
            });
        }

        [Fact]
        public void SearchWeatherForAChosenCoordinateShowsTheForecastOfTheNearestStation()
        {
            chooseLocation(AmazeDictionary.get("MSelectCoord"));
            // One coordinate screen serves both entries; it keeps the id it was first made with.
            Assert.True(App.waitFor(() => App.Main.CurrentScreenManager is CoordinateScreenManager && App.Main.CurrentScreenManager.screen.Visible, 10));
            // Select takes the coordinate and returns to the weather screen.
            App.click(AmazeDictionary.get("BSelect"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_WEATHER, 10));
            searchAndCheckForecast();
        }

        [Fact]
        public void WeatherAtTheGpsPositionWithoutAFixAsksInsteadOfSearching()
        {
            chooseLocation(AmazeDictionary.get("GPSPos"));
            // No TestGps runs here. The search data from before the click must still be the last
            // one, so no search has started.
            ProviderData before = App.Data.getLastSearchData();
            App.click(AmazeDictionary.get("BSearch"));
            Assert.True(App.waitFor(() => App.message() != null, 10));
            Assert.Contains(AmazeDictionary.get("WGPSForSearch"), App.message());
            Assert.Equal(MainFSM.SCREENS.SCREEN_WEATHER, App.Main.CurrentScreenId);
            Assert.Same(before, App.Data.getLastSearchData());
            App.dismissMessages();
        }

        [Fact]
        public void ForecastOfAFavouriteFromTheFavouritesOptions()
        {
            PoiItem place = new PoiItem();
            place.setCoordinate(new Coord(395400, 5818900, 33, true));
            place.setFavoriteNick("Boxhagener Platz");
            App.onUi(() =>
            {
                // Added on the UI thread before the favourites screen opens, so the list shows it.
                StorageManager.getInstance().addFavorite(place);
                App.Main.switchScreen(MainFSM.SCREENS.SCREEN_FAVORITES);
            });
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_FAVORITES, 10));
            App.onUi(() => App.controls().OfType<LnSelectedLabel>().First(c => c.Text.Contains("Boxhagener Platz")).Focus());
            App.menu(AmazeDictionary.get("TRouteWthFromMap"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_WEATHER, 10));
            // The weather screen opens with the favourite's nick as its location.
            Assert.StartsWith("Boxhagener Platz", App.controls().OfType<ComboBox>().First().Text);
            searchAndCheckForecast();
        }

        [Fact]
        public void BackAfterAForecastAskedOnTheMapLeadsBackToTheMap()
        {
            App.onUi(() => ScreenManagerHelper.openMapScreen(-1, 0, null));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP, 10));
            // Following is turned off so the map keeps its centre.
            App.onUi(() => App.Data.getMap().setCenterByGps(false));
            openMenu();
            App.menu(AmazeDictionary.get("TRouteWthFromMap"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_WEATHER, 10));
            searchAndCheckForecast();
            // The first Back leaves the forecast for the weather screen; the second returns to the
            // map the forecast was asked from.
            App.menu(AmazeDictionary.get("BBack"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_WEATHER, 10));
            App.menu(AmazeDictionary.get("BBack"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP, 10));
        }

        [Fact]
        public void MapWeatherGetsTheStationInTheVisibleAreaAndHides()
        {
            Coord center = new Coord(391580, 5820380, 33, true);
            App.onUi(() => ScreenManagerHelper.openMapScreen(-1, 0, null));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP, 10));
            App.onUi(() =>
            {
                App.Data.getMap().setCenterByGps(false);
                App.Data.setMapCenter(center);
            });
            openMenu();
            App.menu(AmazeDictionary.get("MWeaGet"));
            string[] station = nearestStation(center);
            // Fetched once and read after both requests, so the program must fill this same
            // instance each time.
            SynopRecord weather = App.Data.getSynopRecord();
            Assert.True(App.waitFor(() => weather.isReady() && weather.hasData(), 15));
            // Wind speed is compared as the station's raw string at field 6, and direction as the
            // integer at field 7.
            Assert.Equal(station[6], weather.getWindSpeed());
            Assert.Equal(int.Parse(station[7]), weather.getWindDirection());
            // Exactly one WeatherItem control must exist; hiding and showing it through the menu
            // toggles Visible.
            WeatherItem item = App.controls().OfType<WeatherItem>().Single();
            Assert.True(App.waitFor(() => item.Visible, 10));

            openMenu();
            App.menu(AmazeDictionary.get("FHideWeather"));
            Assert.True(App.waitFor(() => !item.Visible, 5));
            openMenu();
            App.menu(AmazeDictionary.get("FShowWeather"));
            Assert.True(App.waitFor(() => item.Visible, 5));

            // With no station within the asked radius the map shows that there is no weather.
            App.onUi(() => App.Data.setMapCenter(new Coord(367746, 5807418, 33, true)));
            openMenu();
            App.menu(AmazeDictionary.get("MWeaGet"));
            // A record that is ready but has no data marks the far centre as having no station in
            // range.
            Assert.True(App.waitFor(() => weather.isReady() && !weather.hasData(), 15));
        }
    }
}
