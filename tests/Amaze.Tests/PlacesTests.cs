/*
 * Checks the search menus for places, business and people listings, the sales and coupon ads and
 * the sponsor, comparing what the program shows with the server's data files in App.DataDir.
 * Helpers go through the search menus, choose combo items by their text, start a search and wait
 * for the result list, and read the pipe-separated rows of a data file. lastLine reads the newest
 * line of the call, browse and played logs under App.Bin, and tests compare it with what the
 * chosen action should write. Ad tests reset the advertisement manager in finally and wait until
 * no ad box or queued message is left.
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
using com.renvavo.amaze.multimedia.image;
using com.renvavo.infra.ui;
using com.renvavo.util;
using com.directshow;
using Xunit;

namespace Amaze.Tests
{
    /// <summary>
    /// Search for places, business and people listings; sales and coupons; the sponsor.
    /// </summary>
    public class PlacesTests
    {
        public PlacesTests()
        {
            App.start();
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            // Lets the main menu finish opening before a test starts clicking.
            SettingsTests.settle();
        }

        /// <summary>
        /// Search menu -> the row of that kind -> the search type: its search screen.
        /// </summary>
        private static void openSearch(string kind, MainFSM.SCREENS menu, string type, MainFSM.SCREENS screen)
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MENU_SEARCH));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MENU_SEARCH, 10));
            App.click(AmazeDictionary.get(kind));
            Assert.True(App.waitForScreen(menu, 10));
            App.click(AmazeDictionary.get(type));
            Assert.True(App.waitForScreen(screen, 10));
        }

        private static ComboBox combo(string item)
        {
            // Finds the first combo box that lists the item, so a combo is found by one of its
            // entries and not by its position.
            return App.controls().OfType<ComboBox>().First(c => c.Items.Cast<object>().Any(o => o.ToString() == item));
        }

        private static void choose(string item)
        {
            App.onUi(() =>
            {
                ComboBox c = combo(item);
                // The combo takes the focus before the index is set, as it would when a user picks
                // from it.
                c.Focus();
                // combo has already found the item, so IndexOf never returns -1 here.
                c.SelectedIndex = c.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(item);
            });
        }

        /// <summary>
        /// Location -> Coordinates -> Select: the coordinate screen's default point.
        /// </summary>
        private static void locationFromCoordinateScreen(MainFSM.SCREENS back)
        {
            choose(AmazeDictionary.get("MSelectCoord"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_SELECT_COORDINATE_FROM_LOCATION_COMBOBOX, 10));
            // Select takes the coordinate screen's default point, and the screen goes back to the
            // one given.
            App.click(AmazeDictionary.get("BSelect"));
            Assert.True(App.waitForScreen(back, 10));
        }

        private static void searchAndWait(MainFSM.SCREENS results)
        {
            App.click(AmazeDictionary.get("BSearch"));
            Assert.True(App.waitForScreen(results, 10));
            // The results screen can open before the answer arrives, so the test also waits for a
            // non-null result list.
            Assert.True(App.waitFor(() => App.Data.getLastSearchData().getResultList() != null, 15));
        }

        private static string[] names()
        {
            // People listings are PoiItems as well, and their name is in the same business-name
            // field.
            return App.Data.getLastSearchData().getResultList().Select(i => ((PoiItem)i).getField(PoiItem.BUSINESS_NAME)).ToArray();
        }

        private static string[][] rows(string file)
        {
            // Skips lines starting with "#" and lines without "|"; the other lines become arrays
            // of fields.
            return File.ReadAllLines(Path.Combine(App.DataDir, file)).Where(l => !l.StartsWith("#") && l.Contains("|")).Select(l => l.Split('|')).ToArray();
        }

        private static double distance(Coord at, string east, string north)
        {
            // Straight-line distance in Coord units: 3000 east and 4000 north apart gives 5000.
            return Math.Sqrt(Math.Pow(long.Parse(east) - at.East, 2) + Math.Pow(long.Parse(north) - at.North, 2));
        }

        private static string lastLine(string log)
        {
            string file = Path.Combine(App.Bin, log);
            // Null when the log does not exist yet; LastOrDefault also gives null for an empty
            // file.
            return File.Exists(file) ? File.ReadAllLines(file).LastOrDefault() : null;
        }

        [Fact]
        public void PlacesAroundAChosenPointOfACategoryTheServerAddsNearestFirst()
        {
            openSearch("MSearchPoi", MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI, "MSearchPoiAroundLocation", MainFSM.SCREENS.SCREEN_SEARCH_POI);
            locationFromCoordinateScreen(MainFSM.SCREENS.SCREEN_SEARCH_POI);
            // Chooses a 5 km radius, which matches the 5000 limit of the expected list below.
            choose("5 " + StringUtils.kmUnitShort);
            // A category that is not in the list is asked from the provider (code 26).
            App.onUi(() =>
            {
                // Clears the selection and types a name that is not in the list; handlingCategory
                // then asks the provider for it.
                ComboBox category = combo("Restaurants");
                category.SelectedIndex = -1;
                category.Text = "Museum";
                ((SearchPOIScreenManager)App.Main.CurrentScreenManager).handlingCategory();
            });
            // The combo then shows the provider's category and no error box is open. The failure
            // text gives any message shown.
            Assert.True(App.waitFor(() => combo("Museums").Text == "Museums" && App.message() == null, 10), App.message());
            searchAndWait(MainFSM.SCREENS.SCREEN_RESULTS_POI_AROUND_ADDRESS);
            Coord at = App.Data.getLastSearchData().getSearchQuery().getCoordinate();
            // Expected names are the rows of places.txt with "4" in field 0, "Museums" in field
            // 11, and a point (fields 7 and 8) within 5000 of the search point, nearest first,
            // taken from field 9.
            string[] expected = rows("places.txt").Where(p => p[0] == "4" && p[11] == "Museums" && distance(at, p[7], p[8]) <= 5000)
                .OrderBy(p => distance(at, p[7], p[8])).Select(p => p[9]).ToArray();
            // An empty expected list would make the comparison pass with no results, so it must
            // have entries.
            Assert.NotEmpty(expected);
            Assert.Equal(expected, names());
        }

        [Fact]
        public void PlacesByNameAskForTheNameThenFindIt()
        {
            openSearch("MSearchPoi", MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI, "ByName", MainFSM.SCREENS.SCREEN_SEARCH_POI);
            App.click(AmazeDictionary.get("BSearch"));
            // Searching with no name must first report the missing name field.
            Assert.True(App.waitFor(() => App.message() != null, 10));
            Assert.Contains(AmazeDictionary.get("MsgYouShouldFillNextFields") + " " + AmazeDictionary.get("FPoiName"), App.message());
            SettingsTests.settle();
            // The last combo box takes the place name.
            App.onUi(() => App.controls().OfType<ComboBox>().Last().Text = "pizza");
            searchAndWait(MainFSM.SCREENS.SCREEN_RESULTS_POI_WITHIN_CITY);
            Assert.Equal(new[] { "Trattoria Mitte" }, names());
        }

        [Fact]
        public void BusinessListingsOfTheProviderPickedAndPeopleByPhone()
        {
            openSearch("MSearchGP", MainFSM.SCREENS.SCREEN_MENU_SEARCH_YP, "MSearchPoiAroundLocation", MainFSM.SCREENS.SCREEN_SEARCH_YP);
            choose("Kiez Directory");
            // Waits until the picked provider shows as the combo's text before continuing.
            Assert.True(App.waitFor(() => combo("Kiez Directory").Text == "Kiez Directory", 10));
            locationFromCoordinateScreen(MainFSM.SCREENS.SCREEN_SEARCH_YP);
            App.onUi(() => App.controls().OfType<ComboBox>().Last().Text = "bike");
            searchAndWait(MainFSM.SCREENS.SCREEN_RESULTS_YP_AROUND_ADDRESS);
            // The search must have gone to the provider picked above, not the default one.
            Assert.Equal("9", App.Data.getLastSearchData().getProviderId());
            Assert.Equal(new[] { "Kastanien Bikes" }, names());

            openSearch("MSearchWhitePages", MainFSM.SCREENS.SCREEN_MENU_SEARCH_WP, "ByPhone", MainFSM.SCREENS.SCREEN_SEARCH_WP);
            // On the people-by-phone screen the last text box takes the number.
            App.onUi(() => App.controls().OfType<TextBox>().Last().Text = "030 5550403");
            searchAndWait(MainFSM.SCREENS.SCREEN_RESULTS_WHITE_PAGES);
            Assert.Equal(new[] { "Lena Fischer" }, names());
            Assert.Equal(11, App.Data.getLastSearchData().getPoiMode());
        }

        [Fact]
        public void PeopleByNameCallTheLastOne()
        {
            openSearch("MSearchWhitePages", MainFSM.SCREENS.SCREEN_MENU_SEARCH_WP, "ByName", MainFSM.SCREENS.SCREEN_SEARCH_WP);
            App.onUi(() =>
            {
                // First combo box is the city, last is the name.
                App.controls().OfType<ComboBox>().First().Text = "Berlin";
                App.controls().OfType<ComboBox>().Last().Text = "Schmidt";
            });
            searchAndWait(MainFSM.SCREENS.SCREEN_RESULTS_WHITE_PAGES);
            Assert.Equal(new[] { "Anna Schmidt", "Max Schmidt" }, names());
            // The last result ends the server's answer with its empty category fields. Opening the
            // options puts it in the history, which the call then compares it with.
            App.onUi(() => App.controls().OfType<LnSelectedLabel>().Last(l => l.Text.Contains("Max Schmidt")).Focus());
            FavoritesAndSmsTests.options();
            App.menu(AmazeDictionary.get("Call"));
            // The call log's last line must be the listing's number after the same fixNumber step
            // the program uses.
            Assert.Equal(StringUtils.fixNumber("+49 30 5550404", 3), lastLine("calls.txt"));
        }

        [Fact]
        public void SalesAndCouponsListTheAdsNearbyAndActOnThem()
        {
            AdvertisementManager ads = App.Data.getAdvertisementManager();
            try
            {
                // The request the program sends after the sign-in of a later start.
                App.Data.addNewSponsorshipAdvertisementRequest(";Mode=Ads", 9, CommRequest.COMM_REQUEST_CODE_ADVERTISEMENT);
                Assert.True(App.waitFor(() => ads.hasAdvertisements(), 15));
                // Each ad image that arrives pops the ad up on the screen shown.
                Assert.True(App.waitFor(() => App.Main.msgBoxCurrent is ExposedMessageBox, 15));
                Coord at = ads.getRequestCoordinate();
                // Expected ad ids are the rows of ads.txt with any ";"-separated "east north"
                // point in field 13 within the radius in field 2 of the request point, nearest
                // point first, id from field 0.
                string[] expected = rows("ads.txt").Where(a => a[13].Split(';').Any(b => distance(at, b.Split(' ')[0], b.Split(' ')[1]) <= long.Parse(a[2])))
                    .OrderBy(a => a[13].Split(';').Min(b => distance(at, b.Split(' ')[0], b.Split(' ')[1]))).Select(a => a[0]).ToArray();
                Assert.Equal(expected, ads.getAdvertisements().Select(a => a.getField(Advertisement.ADV_GEO_OBJECT_ID)));

                // Enter on the search menu's sales row opens the sales.
                App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MENU_SEARCH));
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MENU_SEARCH, 10));
                App.onUi(() =>
                {
                    App.controls().OfType<LnSelectedLabel>().First(l => l.Text == AmazeDictionary.get("MSales")).Focus();
                    // OnKeyPress is protected on Control, so Enter is sent to the screen by
                    // reflection while the sales row has the focus.
                    typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(App.Main.CurrentScreenManager.screen, new object[] { new KeyPressEventArgs('\r') });
                });
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_SALES_AND_BENEFITS, 10));
                App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_SALES_AND_BENEFITS));
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_SALES_AND_BENEFITS, 10));
                // Gives the list the focus, so the menu actions below act on the first ad.
                App.onUi(() => App.Main.CurrentScreenManager.setFocus());
                Advertisement first = ads.getAdvertisements()[0];
                // Which ad comes first depends on where the earlier tests left the position; an ad
                // without a phone number places no call.
                string phone = StringUtils.fixNumber(first.getField(Advertisement.ADV_PHONE), 3);
                string before = lastLine("calls.txt");
                App.menu(AmazeDictionary.get("Call"));
                // An ad without a phone number leaves the call log as it was; otherwise the log's
                // last line is the normalised number.
                Assert.Equal(phone == "" ? before : phone, lastLine("calls.txt"));
                string url = first.getField(Advertisement.ADV_BROWSE_URL);
                before = lastLine("browsed.txt");
                App.menu(AmazeDictionary.get("MAdvURL"));
                // In the same way, an ad without a URL leaves the browse log as it was.
                Assert.Equal(string.IsNullOrEmpty(url) ? before : url, lastLine("browsed.txt"));
                // Only an ad with an audio URL plays anything; its clip is named after the ad's
                // id.
                if (!string.IsNullOrEmpty(first.getField(Advertisement.ADV_AUDIO_URL)))
                {
                    App.menu(AmazeDictionary.get("MAdvAu"));
                    Assert.True(App.waitFor(() => lastLine(FilterGraph.PLAYED_LOG).EndsWith(first.getField(Advertisement.ADV_GEO_OBJECT_ID) + ".amr"), 15));
                }
                // A tip has no image: shown as the ad menu's description shows an ad, its text is a
                // label of the box, painted with a font that must still draw.
                Advertisement tip = new Advertisement(ads.getAdvertisements().First(a => a.getField(Advertisement.ADV_GEO_OBJECT_ID) == rows("ads.txt").First(r => r[1] == "Tip")[0]));
                tip.setMinDuration(1);
                App.onUi(() => App.Main.CurrentScreenManager.screen.setExposedMessage(new System.Collections.ArrayList { tip }, 3, MainFSM.SCREENS.ALL_SCREENS, true, false));
                Label label = null;
                // Waits for a label in the current box whose text is the tip's text, and keeps it
                // in label.
                Assert.True(App.waitFor(() => (label = App.Main.msgBoxCurrent.Controls.OfType<Label>().FirstOrDefault(l => l.Text == tip.getField(Advertisement.ADV_TEXT))) != null, 30));
                int height = 0;
                // The font is read on the UI thread; a height above 0 shows it can still draw.
                App.onUi(() => height = label.Font.Height);
                Assert.True(height > 0);
            }
            finally
            {
                ads.reset();
                // The wait's result is ignored, so clean-up itself never fails the test.
                App.waitFor(() => !(App.Main.msgBoxCurrent is ExposedMessageBox) && LNScreen.messageQueue.Count == 0, 30);
            }
        }

        [Fact]
        public void AResultsOptionsActOnTheSelectedRowWhileAnAdPopsUpOverTheList()
        {
            AdvertisementManager ads = App.Data.getAdvertisementManager();
            try
            {
                App.Data.addNewSponsorshipAdvertisementRequest(";Mode=Ads", 9, CommRequest.COMM_REQUEST_CODE_ADVERTISEMENT);
                Assert.True(App.waitFor(() => ads.hasAdvertisements(), 15));
                GeoItem query = new GeoItem();
                query.setStateKey("BE");
                query.setMainCity("Berlin");
                query.setStreet("Unter den Linden");
                query.setHouseNumber("5");
                App.onUi(() =>
                {
                    App.Data.addNewSearchRequest(query, -1, App.Data.userSettings.GeoCodeProviderId);
                    App.Main.switchScreen(MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS);
                });
                // A focused row shows the results are listed and one row is selected.
                Assert.True(App.waitFor(() => App.controls().OfType<LnSelectedLabel>().Any(l => l.Focused), 20));
                // The next ad pops up over the list; the list keeps its selected row.
                LNMessageBox before = App.Main.msgBoxCurrent;
                // Waits for a new visible ad box: an ExposedMessageBox that is not the one open
                // before.
                Assert.True(App.waitFor(() => App.Main.msgBoxCurrent is ExposedMessageBox && App.Main.msgBoxCurrent != before && App.Main.msgBoxCurrent.Visible, 20));
                // The first result is the row that had the focus.
                GeoItem selected = (GeoItem)App.Data.getLastSearchData().getResultList()[0];
                FavoritesAndSmsTests.options();
                App.menu(AmazeDictionary.get("TMap"));
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP, 10));
                // The map is centred on the selected result, so the options acted on that row even
                // with the ad on top.
                Assert.Equal(selected.getCoordinate().East, App.Data.getMapCenter().East);
            }
            finally
            {
                ads.reset();
                App.waitFor(() => !(App.Main.msgBoxCurrent is ExposedMessageBox) && LNScreen.messageQueue.Count == 0, 30);
            }
        }

        [Fact]
        public void TheSponsorNearTheStartShowsItsLogoAndAnswersItsMenu()
        {
            // The server sets the sponsorship id some time after start, so the test waits for it.
            Assert.True(App.waitFor(() => !StringUtils.isEmpty(App.Data.userSettings.SponsorshipId), 15));
            // Row of sponsors.txt whose field 0 is that id; field 4 holds the name the settings
            // must show.
            string[] sponsor = rows("sponsors.txt").First(s => s[0] == App.Data.userSettings.SponsorshipId);
            Assert.Equal(sponsor[4], App.Data.userSettings.SponsorshipName);
            // The sponsor's logo is image 0 of the image manager.
            Assert.NotNull(ImageManager.getInstance().getImage(0));
            Assert.True(App.waitFor(() => StorageManager.getInstance().getSponsorshipVideoName() != null, 15));
            WeatherTests.openMenu();
            App.menu(AmazeDictionary.get("Call"));
            // The sponsor's Call uses field 6, its URL item field 7 and its video field 10, each
            // checked through the last line of its log.
            Assert.Equal(StringUtils.fixNumber(sponsor[6], 3), lastLine("calls.txt"));
            App.menu(AmazeDictionary.get("MAdvURL"));
            Assert.Equal(sponsor[7], lastLine("browsed.txt"));
            App.menu(AmazeDictionary.get("MAdvVi"));
            Assert.True(App.waitFor(() => lastLine(FilterGraph.PLAYED_LOG).EndsWith(Path.GetFileName(sponsor[10])), 15));
        }
    }
}
