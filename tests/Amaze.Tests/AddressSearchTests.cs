/*
 * Drives the running app through its own UI to test address search. Each test fills the address
 * screen with the search helper, waits on the shared App.Data last search, then acts on result
 * rows by focusing them and choosing menu commands. Expected values are read from the data files
 * in App.DataDir, so the asserts follow that data rather than fixed numbers. UI changes go through
 * App.onUi, and anything that finishes later is polled with App.waitFor. The helpers must run in
 * order: search before results, and select before a menu command.
 */
using System;
using System.IO;
using System.Linq;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;
using Xunit;

namespace Amaze.Tests
{
    /// <summary>
    /// Search an address, act on the results, last results (jobs J1, J2, J4).
    /// </summary>
    public class AddressSearchTests
    {
        /// <summary>
        /// xUnit creates a new instance for every fact, so each test starts the app and clears its
        /// messages first.
        /// </summary>
        public AddressSearchTests()
        {
            App.start();
            App.dismissMessages();
        }

        /// <summary>
        /// The address screen as the user fills it (state by its index in the state combo, city and
        /// street typed), then its Search button.
        /// </summary>
        private static void search(int state, string city, string street, string number)
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_SEARCH_ADDRSS));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_SEARCH_ADDRSS, 20));
            App.onUi(() =>
            {
                // The combos are taken by position: 0 is state, 1 city and 2 street. SelectedIndex
                // is set to -1 before Text so an earlier selection does not override the typed
                // text.
                LNComboBox[] combos = App.controls().OfType<LNComboBox>().ToArray();
                combos[0].SelectedIndex = state;
                combos[1].SelectedIndex = -1;
                combos[1].Text = city;
                combos[2].SelectedIndex = -1;
                combos[2].Text = street;
                // The house number goes in the first LNTextBox; an empty number searches for
                // streets only.
                App.controls().OfType<LNTextBox>().First().Text = number;
            });
            App.click(AmazeDictionary.get("BSearch"));
        }

        private static ProviderData results()
        {
            // Both conditions must hold: a non-negative total with the address results screen
            // showing, so data left by an earlier search on another screen does not pass.
            Assert.True(App.waitFor(() => App.Data.getLastSearchData().getTotal() >= 0
                && App.Main.CurrentScreenManager.getScreenManagerId() == MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS, 20));
            return App.Data.getLastSearchData();
        }

        private static void select(string textPart)
        {
            // Focusing the first label that contains the text selects that row; First throws and
            // fails the test when no row matches.
            App.onUi(() => App.controls().OfType<LnSelectedLabel>().First(l => l.Text.Contains(textPart)).Focus());
        }

        private static string[] addressLine(string street)
        {
            // Fields are split on '^'. Field 3 is the street and fields 4 and 5 are a house number
            // range; the first line whose range holds 120 is used.
            return File.ReadAllLines(Path.Combine(App.DataDir, "addresses.txt")).Select(l => l.Split('^')).First(f => f.Length > 3 && f[3] == street && int.Parse(f[4]) <= 120 && int.Parse(f[5]) >= 120);
        }

        [Fact]
        public void AHouseIsPlacedOnItsSegmentAndPartialStreetsArePaged()
        {
            search(0, "Berlin", "Friedrichstr.", "120");
            GeoItem house = (GeoItem)results().getResultList().Single();
            string[] f = addressLine("Friedrichstraße");
            // This is the position of 120 within the range. For a range of 100 to 140 it is (120 -
            // 100) / 40 = 0.5.
            double share = (120.0 - int.Parse(f[4])) / (int.Parse(f[5]) - int.Parse(f[4]));
            Assert.Equal("120", house.getField(GeoItem.HOUSE_NUMBER));
            // East runs from field 6 to field 8, and North from field 7 to field 9. With a share
            // of 0.5, a start of 1000 and an end of 1200, the expected value is 1100 after
            // rounding.
            Assert.Equal(Math.Round(int.Parse(f[6]) + (int.Parse(f[8]) - int.Parse(f[6])) * share), house.getCoordinate().East);
            Assert.Equal(Math.Round(int.Parse(f[7]) + (int.Parse(f[9]) - int.Parse(f[7])) * share), house.getCoordinate().North);

            search(0, "Berlin", "str", "");
            // Counts distinct Berlin street names that contain "str" in any case; this is the
            // total a partial street search is expected to report.
            int streets = File.ReadAllLines(Path.Combine(App.DataDir, "addresses.txt"))
                .Where(l => l.StartsWith("Germany^BE^Berlin^")).Select(l => l.Split('^')[3]).Where(s => s.ToLower().Contains("str")).Distinct().Count();
            ProviderData first = results();
            Assert.Equal(streets, first.getTotal());
            // A page holds 10 rows, and the second page is expected to hold the rest. For example,
            // 14 streets leave 4 rows on page 2.
            Assert.Equal(10, first.getResultList().Length);
            App.click(AmazeDictionary.get("LstNxt"));
            Assert.True(App.waitFor(() => App.Data.getLastSearchData().getPage() == 2 && App.Data.getLastSearchData().getResultList().Length == streets - 10, 20));
            Assert.True(App.waitFor(() => App.controls().Any(c => c.Text == AmazeDictionary.get("LstPrv")), 20));
            // Back on the first page, which has no Previous button, the first row is selected.
            App.click(AmazeDictionary.get("LstPrv"));
            Assert.True(App.waitFor(() => App.Data.getLastSearchData().getPage() == 1 && App.Data.SelectedResultIndex == 0, 20));
        }

        [Fact]
        public void AnEmptyStreetNoMatchAndAnUnclearCityGiveTheirMessages()
        {
            search(0, "Berlin", "", "5");
            Assert.True(App.waitFor(() => App.message() != null && App.message().Contains(AmazeDictionary.get("WStreetName")), 20));
            App.pressMessageKey();

            search(0, "Berlin", "Nowhere Lane", "");
            // Substring(20) removes the 20-character "nomatch.description=" prefix.
            string noMatch = File.ReadAllLines(Path.Combine(App.DataDir, "geocode.txt")).First(l => l.StartsWith("nomatch.description=")).Substring(20);
            Assert.Equal(noMatch, results().getError().getDescription());
            Assert.True(App.waitFor(() => App.controls().Any(c => c.Text == noMatch), 10));

            // Brandenburg: "b" fits Cottbus and Brandenburg an der Havel, which both have a "str"
            // street; picking Cottbus searches again there.
            search(1, "b", "str", "");
            ProviderData cities = results();
            // The minor error code and the screen title show that the city was unclear, so a city
            // choice is offered instead of results.
            Assert.Equal(18, cities.getError().getMinor());
            Assert.Equal(AmazeDictionary.get("BSelectCity"), App.Main.CurrentScreenManager.screen.Title);
            select("Cottbus");
            App.menu(AmazeDictionary.get("BSelectCity"));
            // A last search that differs from the cities object shows that a new search ran. Its
            // total of 1 is the single "str" street in Cottbus.
            Assert.True(App.waitFor(() => App.Data.getLastSearchData() != cities && App.Data.getLastSearchData().getTotal() == 1, 20));
            GeoItem street = (GeoItem)App.Data.getLastSearchData().getResultList()[0];
            Assert.Equal("Cottbus", street.getField(GeoItem.MAIN_CITY));
            Assert.Equal("Berliner Straße", street.getField(GeoItem.STREET));
        }

        [Fact]
        public void AResultOpensTheMapTheRouteAndTheNameScreenAndComesBackAsLastResults()
        {
            search(0, "Berlin", "Unter den Linden", "5");
            ProviderData data = results();
            GeoItem item = (GeoItem)data.getResultList()[0];

            select("Unter den Linden");
            App.menu(AmazeDictionary.get("TMap"));
            // The map centre must reach the item's own coordinate, which shows that the selected
            // row was opened.
            Assert.True(App.waitFor(() => App.Data.getMapCenter().compare(item.getCoordinate()), 20));

            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_RESULTS_LAST));
            Assert.True(App.waitFor(() => App.controls().OfType<LnSelectedLabel>().Any(l => l.Text.Contains("Unter den Linden")), 20));
            // The last results screen reuses the same ProviderData object instead of searching
            // again.
            Assert.Same(data, App.Data.getLastSearchData());

            select("Unter den Linden");
            // The menu text is built from two dictionary entries: select as, plus destination.
            App.menu(AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Dst"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_ROUTE, 20));
            Assert.Same(item, App.Data.destGeoItem);

            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_RESULTS_LAST));
            select("Unter den Linden");
            App.menu(AmazeDictionary.get("AddToFavorit"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_FAVORITE_NAME, 20));
            // The test only checks that the favourite name screen opens, then cancels it.
            App.menu(AmazeDictionary.get("CommandCncl"));
        }

        [Fact]
        public void MoreInfoShowsThePlaceDetailsOfTheData()
        {
            PoiItem place = new PoiItem();
            place.setPoiId("P01");
            place.setProviderId(App.Data.userSettings.PoiProviderId);
            place.setIsExtraDataAvailable(true);
            // As ListActionScreenManager.menuItemMoreInfo_Click does for a place with extra data.
            App.onUi(() =>
            {
                // The screen data is the place, an empty string and the screen title, in that
                // order.
                App.Data.saveScreenData(MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION, new object[] { place, "", AmazeDictionary.get("MoreInfo") });
                App.Main.switchScreen(MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION);
            });
            // Each moreinfo line is an id, then '^', then an "OpeningHours=" entry. Its value is
            // cut out after the prefix.
            string hours = File.ReadAllLines(Path.Combine(App.DataDir, "moreinfo.txt")).First(l => l.StartsWith("P01^")).Split('^')[1].Substring("OpeningHours=".Length);
            Assert.True(App.waitFor(() => App.controls().Any(c => c.Text.Contains(AmazeDictionary.get("OpeningHours") + ": " + hours)), 20));
        }
    }
}
