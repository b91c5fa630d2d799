/*
 * Drives the running application on its UI thread to check favourites, the tell-a-friend SMS
 * screen and location messages that arrive by SMS. Every test instance starts the app and clears
 * open message boxes first. Helpers read the stored favourites through StorageManager, focus list
 * rows by part of their text, pop up options menus by reflection and answer message boxes. The
 * favourite store keeps its contents between tests, so favourite tests empty it before they start
 * and some empty it again at the end. Calls and sent SMS are checked through the log files the
 * phone and SMS classes write; each test deletes the log first so that only its own lines are in
 * it.
 */
using System;
using System.IO;
using System.Linq;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using Xunit;

namespace Amaze.Tests
{
    /// <summary>
    /// Favourites, tell a friend, locations by SMS (jobs J11, J17, J22).
    /// </summary>
    public class FavoritesAndSmsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this start and clean-up runs before each
        /// one.
        /// </summary>
        public FavoritesAndSmsTests()
        {
            App.start();
            // Clears any box left open by an earlier test, which would otherwise be in front of
            // the first menu or key action.
            App.dismissMessages();
        }

        /// <summary>
        /// Returns the nicks of the stored favourites in stored order, which the tests compare as
        /// exact arrays.
        /// </summary>
        private static string[] nicks()
        {
            AmazeDataObject[] stored = StorageManager.getInstance().getFavorites();
            // A null store becomes an empty array, so an empty favourite list compares equal to
            // new string[0] and gives Length 0.
            return stored == null ? new string[0] : stored.Select(f => ((GeoItem)f.getObject()).getFavoriteNick()).ToArray();
        }

        /// <summary>
        /// Focuses the first row whose text contains textPart, so "Gate" also matches "Brandenburg
        /// Gate". First throws when no row matches, which fails the test.
        /// </summary>
        private static void select(string textPart)
        {
            // Runs on the UI thread because focus can only change there.
            App.onUi(() => App.controls().OfType<LnSelectedLabel>().First(l => l.Text.Contains(textPart)).Focus());
        }

        /// <summary>
        /// Opens the Options submenu of the current screen, as the user does before picking one.
        /// </summary>
        internal static void options()
        {
            // OnPopup is protected on MenuItem, so it is called by reflection on the first item of
            // the first top menu. Screens fill that submenu when it pops up, so this must run
            // before App.menu looks for an options entry.
            App.onUi(() => typeof(System.Windows.Forms.MenuItem).GetMethod("OnPopup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(App.Main.CurrentScreenManager.screen.Menu.MenuItems[0].MenuItems[0], new object[] { EventArgs.Empty }));
        }

        /// <summary>
        /// Waits for the message box with this text and presses its soft key named key.
        /// </summary>
        private static void answer(string text, string key)
        {
            // The failure text holds both the expected text and the message actually shown, or
            // nothing after the slash when no box is open.
            Assert.True(App.waitFor(() => App.message() != null && App.message().Contains(text), 20), text + " / " + App.message());
            App.pressMessageKey(key);
        }

        /// <summary>
        /// Searches the address and adds its first result as a favourite named nick.
        /// </summary>
        private static void addResult(string street, string number, string nick)
        {
            // Builds an address query in Berlin under state key BE, with street and house number.
            GeoItem query = new GeoItem();
            query.setStateKey("BE");
            query.setMainCity("Berlin");
            query.setStreet(street);
            query.setHouseNumber(number);
            // The search request and the switch to the results screen are issued together on the
            // UI thread, so the screen opens on the request just queued.
            App.onUi(() =>
            {
                App.Data.addNewSearchRequest(query, -1, App.Data.userSettings.GeoCodeProviderId);
                App.Main.switchScreen(MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS);
            });
            // A row containing the street means the results have arrived. Only then can select
            // find it.
            Assert.True(App.waitFor(() => App.controls().OfType<LnSelectedLabel>().Any(l => l.Text.Contains(street)), 20));
            select(street);
            App.menu(AmazeDictionary.get("AddToFavorit"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_FAVORITE_NAME, 20));
            // The name screen has exactly one text box; Single throws if it has none or more than
            // one.
            App.onUi(() => App.controls().OfType<LNTextBox>().Single().Text = nick);
            App.menu(AmazeDictionary.get("BOk"));
            // Closes the box that confirms the new favourite, so the next step starts with no box
            // open.
            App.dismissMessages();
        }

        private static void openFavorites()
        {
            // Only switches screen; callers then focus a row by its nick.
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_FAVORITES));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_FAVORITES, 20));
        }

        /// <summary>
        /// Adding, refusing duplicates and empty names, renaming, a cancelled rename, deleting one
        /// favourite and deleting all, with the store checked after each step.
        /// </summary>
        [Fact]
        public void FavouritesAreAddedRenamedAndDeletedAndStayStored()
        {
            // Starts from an empty store, so the list of nicks holds only what this test adds.
            StorageManager.getInstance().deleteFavorites();
            addResult("Unter den Linden", "5", "Gate");
            Assert.Equal(new[] { "Gate" }, nicks());
            // The confirmation took the focus; the selected result has it again.
            Assert.True(App.waitFor(() => App.controls().OfType<LnSelectedLabel>().Any(l => l.Focused && l.Text.Contains("Unter den Linden")), 10));

            // The same place again, and a place from the map without a name.
            select("Unter den Linden");
            // Adding the same result a second time is refused with the EFavoritExist message, and
            // nothing new is stored.
            App.menu(AmazeDictionary.get("AddToFavorit"));
            Assert.True(App.waitFor(() => App.message() != null && App.message().Contains(AmazeDictionary.get("EFavoritExist")), 20));
            // A point with only a coordinate has no name to suggest, so the name screen opens
            // empty.
            GeoItem spot = new GeoItem();
            spot.setCoordinate(new Coord(391000, 5820000, 33, true));
            App.onUi(() => com.renvavo.amaze.screens.ScreenManagerHelper.openMapScreen(-1, App.Data.getMap().getMapType(), spot));
            // Opening the map is asynchronous, so the test waits until the current screen manager
            // is the map's.
            Assert.True(App.waitFor(() => App.Main.CurrentScreenManager is com.renvavo.amaze.screens.MapScreenManager, 20));
            // The map fills its menu when it pops up.
            App.onUi(() => typeof(System.Windows.Forms.MenuItem).GetMethod("OnPopup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(App.Main.CurrentScreenManager.screen.Menu.MenuItems[0], new object[] { EventArgs.Empty }));
            // From the map, Add to favourites goes to the name screen; OK with an empty name must
            // be refused.
            App.menu(AmazeDictionary.get("AddToFavorit"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_FAVORITE_NAME, 20));
            App.menu(AmazeDictionary.get("BOk"));
            // The EFavoritNameEmpty message shows the empty name was refused.
            Assert.True(App.waitFor(() => App.message() != null && App.message().Contains(AmazeDictionary.get("EFavoritNameEmpty")), 20));
            // Neither the duplicate nor the unnamed place was stored.
            Assert.Equal(new[] { "Gate" }, nicks());

            // Rename, and a cancelled rename that must not turn the next add into a rename.
            openFavorites();
            select("Gate");
            App.menu(AmazeDictionary.get("TagRenameFavorite"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_FAVORITE_NAME, 20));
            // Replaces the old nick in the single text box of the name screen.
            App.onUi(() => App.controls().OfType<LNTextBox>().Single().Text = "Brandenburg Gate");
            App.menu(AmazeDictionary.get("BOk"));
            // The favourites list shows a row as its position, the nick and " - ", so this row
            // proves the rename stored and redrew.
            Assert.True(App.waitFor(() => App.controls().Any(c => c.Text.StartsWith("1. Brandenburg Gate - ")), 20));
            select("Brandenburg Gate");
            // Opens the rename screen and cancels it at once. The add that follows must still
            // create a new favourite.
            App.menu(AmazeDictionary.get("TagRenameFavorite"));
            App.menu(AmazeDictionary.get("CommandCncl"));
            addResult("Friedrichstraße", "120", "Office");
            // Two nicks in this order show the old favourite kept its new name and Office was
            // appended rather than written over it.
            Assert.Equal(new[] { "Brandenburg Gate", "Office" }, nicks());

            openFavorites();
            select("Office");
            // Delete is in the options submenu, which has to be popped up first.
            options();
            App.menu(AmazeDictionary.get("Del"));
            // Confirms with the box's Del key.
            answer(AmazeDictionary.get("MsgConfirmFavDelOne"), AmazeDictionary.get("Del"));
            // Deletion completes later, so the test polls. The failure text lists the nicks that
            // are left.
            Assert.True(App.waitFor(() => nicks().SequenceEqual(new[] { "Brandenburg Gate" }), 20), string.Join(",", nicks()));
            // Delete all is offered on the same favourites screen and asks its own confirmation.
            App.menu(AmazeDictionary.get("DelAll"));
            answer(AmazeDictionary.get("MsgConfirmFavDel"), AmazeDictionary.get("DelAll"));
            Assert.True(App.waitFor(() => nicks().Length == 0, 20));
        }

        [Fact]
        public void ThirtyFavouritesAreTheMost()
        {
            // Thirty places with distinct nicks and coordinates 100 apart in the east value, so
            // none counts as a duplicate of another.
            GeoItem[] full = Enumerable.Range(0, 30).Select(i =>
            {
                PoiItem p = new PoiItem();
                p.setFavoriteNick("Place " + i);
                p.setCoordinate(new Coord(380000 + i * 100, 5810000, 33, true));
                return (GeoItem)p;
            }).ToArray();
            // Writes the whole list to the store directly, without the UI.
            StorageManager.getInstance().saveFavorites(full);
            GeoItem another = new GeoItem();
            another.setCoordinate(new Coord(399999, 5819999, 33, true));
            // getAddToFavoritesError gives the error text without opening any screen; at thirty
            // stored it must be EFavoritFull.
            Assert.Equal(AmazeDictionary.get("EFavoritFull"), App.Main.getAddToFavoritesError(another));
            // Empties the store so later tests start without the thirty places.
            StorageManager.getInstance().deleteFavorites();
        }

        [Fact]
        public void AStoredPlaceIsCalledAndShowsItsMoreInfo()
        {
            // A place with a phone number and a place id. Extra data is marked available so that
            // More info has something to show.
            PoiItem cafe = new PoiItem();
            cafe.setBusinessName("Pariser Platz Cafe");
            cafe.setFavoriteNick("Cafe");
            cafe.setPhoneNumber("+49 30 5550101");
            cafe.setPoiId("P01");
            cafe.setProviderId(App.Data.userSettings.PoiProviderId);
            cafe.setIsExtraDataAvailable(true);
            cafe.setCoordinate(new Coord(390026, 5819677, 33, true));
            // The store holds only this place, so "Cafe" selects it.
            StorageManager.getInstance().deleteFavorites();
            StorageManager.getInstance().addFavorite(cafe);
            string calls = Microsoft.WindowsMobile.Telephony.Phone.CALL_LOG;
            // Deleting the call log first means its content is exactly this test's call.
            File.Delete(calls);

            openFavorites();
            select("Cafe");
            App.menu(AmazeDictionary.get("Call"));
            // The log line is the dialled number with its spaces removed, followed by a newline.
            Assert.Equal("+49305550101\n", File.ReadAllText(calls));
            select("Cafe");
            App.menu(AmazeDictionary.get("MoreInfo"));
            // More info shows a line that begins with the opening-hours label and a colon.
            Assert.True(App.waitFor(() => App.controls().Any(c => c.Text.StartsWith(AmazeDictionary.get("OpeningHours") + ": ")), 20));
            StorageManager.getInstance().deleteFavorites();
        }

        [Fact]
        public void TellAFriendSendsTheDefaultTextOnlyToANumber()
        {
            string sent = Microsoft.WindowsMobile.PocketOutlook.SmsMessage.SENT_LOG;
            File.Delete(sent);
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_TELL_A_FRIEND));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_TELL_A_FRIEND, 20));
            // Text with no digits is not a phone number.
            App.onUi(() => App.controls().OfType<LNTextBox>().Single().Text = "no number");
            App.click(AmazeDictionary.get("BSend"));
            // The WSMS warning appears and the missing sent log shows nothing was sent.
            Assert.True(App.waitFor(() => App.message() != null && App.message().Contains(AmazeDictionary.get("WSMS")), 20));
            Assert.False(File.Exists(sent));
            App.onUi(() => App.controls().OfType<LNTextBox>().Single().Text = "030 1234567");
            App.click(AmazeDictionary.get("BSend"));
            // The sent log holds the number with its spaces removed, a tab, the default message
            // text and a newline.
            Assert.Equal("0301234567\t" + AmazeDictionary.get("MsgSmsDflt") + "\n", File.ReadAllText(sent));
        }

        [Fact]
        public void APhoneNumberTypedKeyByKeyIsSentAsWritten()
        {
            string sent = Microsoft.WindowsMobile.PocketOutlook.SmsMessage.SENT_LOG;
            File.Delete(sent);
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_TELL_A_FRIEND));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_TELL_A_FRIEND, 20));
            App.onUi(() =>
            {
                LNTextBox box = App.controls().OfType<LNTextBox>().Single();
                // The box takes the focus first, so each insertion reaches it as typing would.
                box.Focus();
                foreach (char key in "+49 170 5551234")
                {
                    // Assigning SelectedText inserts the character at the caret, one key at a
                    // time, "+" and spaces included.
                    box.SelectedText = key.ToString();
                }
            });
            App.click(AmazeDictionary.get("BSend"));
            // The number is sent as typed, with only the spaces removed.
            Assert.Equal("+491705551234\t" + AmazeDictionary.get("MsgSmsDflt") + "\n", File.ReadAllText(sent));
        }

        [Fact]
        public void ALocationSmsIsTakenOnlyWhenTheAccountAndTheSettingsAllowIt()
        {
            // The demo account may not receive locations by SMS.
            MessageInterceptor.deliver("LNT#1#13.3777#52.5163#Gate");
            // A short wait, because success here means the results screen never opens.
            Assert.False(App.waitForScreen(MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS, 3));

            // The fields of this message name the smsdemo account. The wait that follows shows the
            // account change came through, with SMS support now on.
            MessageInterceptor.deliver("LNT#3#smsdemo#smsdemo");
            try
            {
                Assert.True(App.waitFor(() => App.Data.isFunctionalitySupported(com.renvavo.amaze.engine.Version.PROVIDER_TYPE_SMS) == 1, 20));
                // With SMS turned off in the settings, the same location message must still be
                // ignored.
                App.Data.userSettings.IsAllowSms = 0;
                MessageInterceptor.deliver("LNT#1#13.3777#52.5163#Gate");
                Assert.False(App.waitForScreen(MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS, 3));

                App.Data.userSettings.IsAllowSms = 1;
                MessageInterceptor.deliver("LNT#1#13.3777#52.5163#Gate");
                // With both the account and the setting allowing it, the message opens the
                // results-from-SMS screen.
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS, 20));
                Coord gate = App.Data.geoItemFromSms.getCoordinate();
                // The coordinate must lie within 20 of the expected east and north values. The
                // failure text gives the values received.
                Assert.True(Math.Abs(gate.East - 389918) < 20 && Math.Abs(gate.North - 5819702) < 20, gate.East + "," + gate.North);
                // The name carried in the message shows as a label.
                Assert.True(App.waitFor(() => App.controls().Any(c => c.Text == "Gate"), 10));
            }
            finally
            {
                // Signs in as demo again even after a failed assertion, so later tests do not run
                // with SMS allowed.
                App.Data.addNewAuthRequest("demo", "demo", true);
                Assert.True(App.waitFor(() => App.Data.isFunctionalitySupported(com.renvavo.amaze.engine.Version.PROVIDER_TYPE_SMS) != 1, 20));
            }
        }
    }
}
