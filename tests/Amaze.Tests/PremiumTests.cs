/*
 * Drives the running program through its premium-services flows end to end and checks the outcome
 * in its data and in the text files it writes under App.Bin. Each test starts from the main menu,
 * then moves on with clicks on dictionary or premium texts. Expected labels, numbers and SMS words
 * are never written into the tests: premium() reads them from the provision premium hash, so the
 * checks follow whatever premium data the program holds. The route and weather helpers set up the
 * demo drive and the map menu.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.uiitems;
using com.renvavo.util;
using Xunit;

namespace Amaze.Tests
{
    public class PremiumTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; settle()
        /// clears any message an earlier test left, so the waits on App.message() below start from
        /// nothing.
        /// </summary>
        public PremiumTests()
        {
            App.start();
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            SettingsTests.settle();
        }

        /// <summary>
        /// Tools -> Premium services: the provision-data screen built from the premium data.
        /// </summary>
        private static void openPremium()
        {
            // Going through the tools menu opens the premium screen the way a user reaches it, so
            // the AmazePremium entry is tested too.
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_TOOLS_MENU));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_TOOLS_MENU, 30));
            App.click(AmazeDictionary.get("AmazePremium"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MENU_PREMIUM, 30));
        }

        /// <summary>
        /// Every expected text, number and SMS word below comes from here, keyed by the premium
        /// data's own names.
        /// </summary>
        private static string premium(string key)
        {
            return StringUtils.getStringFromHash(App.Data.getProvisionPremiumHash(), key, false);
        }

        private static string lastLine(string log)
        {
            string file = Path.Combine(App.Bin, log);
            // Gives null when the program has not written the log yet, or the file is empty, so
            // waitFor predicates that compare it simply keep polling.
            return File.Exists(file) ? File.ReadAllLines(file).LastOrDefault() : null;
        }

        [Fact]
        public void TheUnpaidAccountIsRefusedGuidanceAndTheRasterMapWithTheTeaserThatLeadsToPremium()
        {
            // A demo drive: the server refuses the navigation route with its own text.
            Assert.Equal(0, App.Data.isFunctionalitySupported(2000001));
            // Clearing route and navigation first means the refusal checked below can only come
            // from this demo request.
            RouteTests.startWithoutRoute();
            RouteTests.routeScreen(RouteTests.place(390692, 5819500), RouteTests.place(391100, 5819795));
            App.click(AmazeDictionary.get("NavDemo"));
            // The expected refusal is the notbt.description value in the server data's
            // directions.txt; Split('=')[1] keeps the text only up to a second '=', if there is
            // one.
            string refusal = File.ReadAllLines(Path.Combine(App.DataDir, "directions.txt")).First(l => l.StartsWith("notbt.description=")).Split('=')[1];
            Assert.True(App.waitFor(() => App.controls().Any(c => c.Visible && c.Text == refusal), 20));
            Assert.False(App.Data.isTbtOn());
            // The refused route is cleared before the map opens.
            App.onUi(() => App.Data.resetRouteData(true));

            // The map's soft menu offers no raster map; the shortcut menu's raster icon gives the teaser.
            App.onUi(() => ScreenManagerHelper.openMapScreen(-1, 0, null));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP, 10));
            WeatherTests.openMenu();
            string[] offered = null;
            // Flattens the submenus of the first soft-menu entry, two levels deep, into their item
            // texts; it runs on the UI thread because WinForms menus belong to it.
            App.onUi(() => offered = App.Main.CurrentScreenManager.screen.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().SelectMany(m => m.MenuItems.Cast<MenuItem>()).Select(m => m.Text).ToArray());
            Assert.Contains(AmazeDictionary.get(AmazeDictionary.TagTMapVector), offered);
            Assert.DoesNotContain(AmazeDictionary.get(AmazeDictionary.TagTMapRaster), offered);
            // Calls the shortcut menu's action with the raster icon's key (prefix plus raster
            // mode) directly, as a tap on that icon would.
            App.onUi(() => ShortcutMenuItem.getInstance().itemAction(ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_MAP_MODE_RASTER));
            Assert.True(App.waitFor(() => App.message() == AmazeDictionary.get("MsgTeaserText"), 30), App.message());
            // The teaser must leave the map type unchanged; the account may not switch to raster.
            Assert.NotEqual(DataManager.MAP_TYPE_RASTER, App.Data.getMap().getMapType());
            // The teaser's register key leads to the premium provision screen.
            App.pressMessageKey(AmazeDictionary.get("MsgTeaserRegisterNow"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MENU_PREMIUM, 30));
        }

        [Fact]
        public void TermsUnlockTheLinkAndTheCallOfTheProvisionDataScreen()
        {
            // Resetting the flag makes the test independent of any acceptance an earlier test
            // stored; the link button must then start disabled.
            App.Data.isPremiumTermsOfUseAccepted = false;
            openPremium();
            Assert.Equal(premium("title"), App.Main.CurrentScreenManager.screen.Title);
            App.onUi(() => Assert.False(App.controls().First(c => c.Text == premium("link_button")).Enabled));
            App.click(premium("terms_of_use_button"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_TERMS_OF_USE_FOR_PREMIUM, 30));
            App.onUi(() => Assert.Contains(App.controls(), c => c.Text == premium("subscribe_sms_message")));
            App.click(AmazeDictionary.get("AcceptTermsOfUseButton"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MENU_PREMIUM, 30));
            App.click(premium("link_button"));
            // browsed.txt records opened links; only the prefix is checked, since the msisdn that
            // follows comes from the user's settings.
            Assert.StartsWith(premium("link") + "?user=demo&pass=demo&msisdn=", lastLine("browsed.txt"));
            App.click(premium("calling_phone_number_button"));
            // calls.txt holds the number after StringUtils.fixNumber with 3, so the same call
            // builds the expected value.
            Assert.Equal(StringUtils.fixNumber(premium("calling_phone_number"), 3), lastLine("calls.txt"));
        }

        [Fact]
        public void PremiumBySmsSendsTheConfirmedMessagesAndTheAccountStaysUnpaid()
        {
            App.Data.isPremiumTermsOfUseAccepted = true;
            openPremium();
            App.click(premium("sms_button"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_PREMIUM_BY_SMS_MENU, 30));
            foreach (string action in new[] { "subscribe_sms", "unsubscribe_sms", "retrieve_password" })
            {
                // Button keys follow the action name except retrieve_password, whose button is
                // retrieve_password_button while its message, number and word keys use
                // retrieve_password_sms; subscribe_sms, for example, gives subscribe_sms_button
                // and subscribe_sms_message.
                string button = premium(action == "retrieve_password" ? "retrieve_password_button" : action + "_button");
                string prefix = action == "retrieve_password" ? "retrieve_password_sms" : action;
                App.click(button);
                Assert.True(App.waitFor(() => App.message() == premium(prefix + "_message"), 30), App.message());
                // Only after OK on the confirmation is the SMS sent.
                App.pressMessageKey(AmazeDictionary.get("BOk"));
                // The expected sent_sms.txt line is the number, a tab, then the word followed by
                // #demo#demo# and the user's MSISDN.
                string sms = premium(prefix + "_number") + "\t" + premium(prefix + "_word") + "#demo#demo#" + App.Data.userSettings.getMsisdn();
                Assert.True(App.waitFor(() => lastLine("sent_sms.txt") == sms, 30), lastLine("sent_sms.txt"));
                // Clears leftover messages before the next action's click, so its confirmation is
                // the only message waited for.
                SettingsTests.settle();
            }
            // Sending the SMS alone doesn't change what isFunctionalitySupported(2000001) reports;
            // it stays 0, as at the start of the unpaid-account test.
            Assert.Equal(0, App.Data.isFunctionalitySupported(2000001));
        }
    }
}
