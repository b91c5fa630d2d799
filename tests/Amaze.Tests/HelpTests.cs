/*
 * Checks that each help topic reached through Tools and Help shows exactly the text of its
 * resource file in the data directory, and that the version topic starts with the program's
 * version. The constructor starts the app, goes to the main menu and waits through
 * SettingsTests.settle. shows navigates the menus from the start for every topic and reports
 * whether any control's text passes the given test.
 */
using System;
using System.IO;
using System.Linq;
using com.renvavo.amaze.engine;
using Xunit;

namespace Amaze.Tests
{
    public class HelpTests
    {
        public HelpTests()
        {
            App.start();
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            SettingsTests.settle();
        }

        /// <summary>
        /// Tools -> Help -> the topic shown as title: the help screen opens and shows a text that
        /// matches.
        /// </summary>
        private static bool shows(string title, Func<string, bool> match)
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_TOOLS_MENU));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_TOOLS_MENU, 30));
            App.click(AmazeDictionary.get("THlp"));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_HELP_MENU, 30));
            App.click(title);
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_HELP, 30));
            // Returns the result instead of asserting, so the caller can put the topic's key in
            // the failure message.
            return App.waitFor(() => App.controls().Any(c => match(c.Text)), 30);
        }

        private static string resource(string file)
        {
            // Removes carriage returns and trailing newlines, so a file with Windows line ends
            // still equals the text on screen.
            return File.ReadAllText(Path.Combine(App.DataDir, "resources", file)).Replace("\r", "").TrimEnd('\n');
        }

        [Fact]
        public void EveryHelpTopicShowsItsTextFromTheServerAndVersionShowsTheProgramsVersion()
        {
            string[][] topics = {
                new[] { "TAbout", "1.ABOUT.txt" }, new[] { "TSearch", "12.SEARCH_ALL_HELP.txt" },
                new[] { "TMap", "14.MAP_ALL_HELP.txt" }, new[] { "TRout", "13.ROUTE_ALL_HELP.txt" },
                new[] { "speedTrapPin", "70.RADAR_SCREEN_HELP.txt" }, new[] { "TTools", "15.TOOLS_ALL_HELP.txt" },
                new[] { "TFavorit", "31.RESULTS_FAVORITES_HELP.txt" } };
            foreach (string[] topic in topics)
            {
                Assert.True(shows(AmazeDictionary.get(topic[0]), t => t == resource(topic[1])), topic[0]);
            }
            Assert.True(shows(AmazeDictionary.get("TagBVersion"), t => t.StartsWith("Application version: V" + com.renvavo.amaze.engine.Version.getApplicationVersion() + "\n")));
        }

        [Fact]
        public void TermsOfUseFromTheHelpMenuShowTheServersTerms()
        {
            Assert.True(shows(AmazeDictionary.get("TTerms"), t => t == resource("2.TERMS_OF_USE.txt")));
        }
    }
}
