/*
 * Tests the regional and general settings screens of the running program, and checks that their
 * changes reach the stored files. Each test sets combos or check boxes on the UI thread and
 * presses Apply or answers the save question. It then compares App.Data.userSettings with a copy
 * that stored() reads back through a fresh DataManager. Try/finally blocks set English, Berlin and
 * metric back, so later tests and the other classes start from the same state. settle() is shared
 * with the other test classes to clear messages between steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.infra.lntimer;
using com.renvavo.infra.ui;
using Xunit;

namespace Amaze.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            App.start();
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            settle();
        }

        /// <summary>
        /// Answers the messages shown with their last key, and waits out those that have none
        /// (wait and saved messages), until none is left.
        /// </summary>
        internal static void settle()
        {
            // Each round waits up to 2 for a message, and the loop ends once none appears in that
            // time.
            while (App.waitFor(() => App.message() != null, 2))
            {
                // A message whose menu has at least one item with text gets its last key; one with
                // only blank items has no key to press, so it is left to close itself within 15.
                if (App.Main.msgBoxCurrent.Menu != null && App.Main.msgBoxCurrent.Menu.MenuItems.Cast<MenuItem>().Any(m => m.Text != ""))
                {
                    App.pressMessageKey();
                }
                App.waitFor(() => App.message() == null, 15);
            }
        }

        /// <summary>
        /// The regional settings of the menu, with the combos (state, language, voice, units) set to
        /// the items shown as the given texts (null keeps one) and Apply pressed.
        /// </summary>
        private static void applyRegional(params string[] items)
        {
            chooseRegional(items);
            App.click(AmazeDictionary.get("BApply"));
        }

        private static void chooseRegional(params string[] items)
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS, 30));
            App.onUi(() =>
            {
                // Combos are matched to items by their order on the screen (state, language,
                // voice, units), so items[i] sets combos[i].
                ComboBox[] combos = App.controls().OfType<ComboBox>().ToArray();
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i] != null)
                    {
                        combos[i].Focus();
                        // IndexOf gives -1 for a text that isn't in the list, and in WinForms
                        // SelectedIndex -1 clears the selection.
                        combos[i].SelectedIndex = combos[i].Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(items[i]);
                    }
                }
            });
        }

        /// <summary>
        /// The settings as read back from the stored files by a fresh DataManager in this process,
        /// as MainFSM.start reads them (the program is not restarted); its timer task is dropped.
        /// </summary>
        private static com.renvavo.amaze.datatypes.UserSetttings stored()
        {
            DataManager second = new DataManager(App.Main);
            // The task is removed before the files are read, so this throwaway manager doesn't
            // stay registered with LNTimer.
            LNTimer.getInstance().removeTask(second);
            second.initAppFromFileSystem();
            return second.userSettings;
        }

        private static string text(string resource, string key)
        {
            string line = File.ReadAllLines(Path.Combine(App.DataDir, "resources", resource)).First(l => l.StartsWith(key + "="));
            // Substring skips the key and its '=': for TRegConf (8 characters) in
            // TRegConf=Regional, the text starts at index 9.
            return line.Substring(key.Length + 1);
        }

        [Fact]
        public void ANewLanguageReloadsTheDictionaryAndANewVoiceDownloadsItsSounds()
        {
            try
            {
                // null keeps the state; language and voice are both set to Deutsch.
                applyRegional(null, "Deutsch", "Deutsch");
                // The dictionary counts as reloaded when TRegConf matches the German resource
                // file's text.
                Assert.True(App.waitFor(() => AmazeDictionary.get("TRegConf") == text("11.DICTIONARY_de.txt", "TRegConf"), 60), AmazeDictionary.get("TRegConf"));
                string sound = Path.Combine(App.Bin, "sound_normal", "001.amr");
                // The new voice's sounds are downloaded into sound_normal; 001.amr must match the
                // server's German file byte for byte.
                Assert.True(App.waitFor(() => File.ReadAllBytes(sound).SequenceEqual(File.ReadAllBytes(Path.Combine(App.DataDir, "sounds", "de", "001.amr"))), 60));
                // Both language and voice must be stored as "de" in the files.
                Assert.True(App.waitFor(() => stored().getLanguageEncoding() == "de" && stored().SoundLanguage == "de", 30));
            }
            finally
            {
                // The restore waits are not asserted, so a failed restore doesn't replace the
                // test's own failure.
                settle();
                applyRegional(null, "English", "English");
                App.waitFor(() => AmazeDictionary.get("TRegConf") == text("11.DICTIONARY.txt", "TRegConf") && App.Data.userSettings.SoundLanguage == "en", 60);
                settle();
            }
        }

        [Fact]
        public void RegionalSettingsLabelsShowTheScreensColour()
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS, 30));
            // Compared on the UI thread; Single also requires exactly one control to show the
            // FState label.
            App.onUi(() => Assert.Equal(App.Main.CurrentScreenManager.screen.BackColor,
                App.controls().Single(c => c.Text == AmazeDictionary.get("FState")).BackColor));
        }

        [Fact]
        public void StateAndUnitsAreSavedAndAskForTheRegionsResources()
        {
            try
            {
                // The state is Hamburg and the units Imperial; language and voice stay as they
                // are.
                applyRegional("Hamburg, Germany", null, null, AmazeDictionary.get("Imperial"));
                // Hamburg is stored as state key HH, and Imperial as MeasurmentMethod 1.
                Assert.True(App.waitFor(() => stored().DefaultStateKey == "HH", 30));
                Assert.Equal(1, stored().MeasurmentMethod);
                // The premium resource key is built from the new state key.
                Assert.Equal("PREMIUM_SERVICES_HH_1", App.Data.getMhashResourceIdKey(LLPManager.LLP_RESOURCE_PREMIUM));
            }
            finally
            {
                settle();
                applyRegional("Berlin, Germany", null, null, AmazeDictionary.get("Metric"));
                App.waitFor(() => stored().DefaultStateKey == "BE" && stored().MeasurmentMethod == 0, 30);
                settle();
            }
        }

        [Fact]
        public void UnitsAloneSavedFromBacksQuestionLeaveTheScreen()
        {
            try
            {
                // Units only are chosen and not applied, so leaving must ask whether to save.
                chooseRegional(null, null, null, AmazeDictionary.get("Imperial"));
                App.menu(AmazeDictionary.get("BBack"));
                Assert.True(App.waitFor(() => App.message() == AmazeDictionary.get("MsgSaveChanges"), 10), App.message());
                App.pressMessageKey(AmazeDictionary.get("BYes"));
                // Yes saves and leaves the regional screen.
                Assert.True(App.waitFor(() => App.Main.CurrentScreenManager.getScreenManagerId() != MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS, 10), App.message());
                Assert.Equal(1, stored().MeasurmentMethod);
            }
            finally
            {
                settle();
                applyRegional(null, null, null, AmazeDictionary.get("Metric"));
                App.waitFor(() => stored().MeasurmentMethod == 0, 30);
                settle();
            }
        }

        [Fact]
        public void GeneralSettingsAreSavedAndReadBackFromTheStoredFiles()
        {
            string[] keys = { "FConfTips", "showSpeedTraps", "showStreetTags", "showTooltipsInShortcutMenu", "AllowSMS" };
            // Values in the same order as keys; IsShowToolTipsInShortcutMenu is already a bool,
            // the others are ints compared with 1.
            Func<com.renvavo.amaze.datatypes.UserSetttings, bool[]> values = us => new[] { us.IsShowTips == 1, us.IsShowSpeedTraps == 1,
                us.IsShowStreetTags == 1, us.IsShowToolTipsInShortcutMenu, us.IsAllowSms == 1 };
            bool[] before = values(App.Data.userSettings);
            // Round 0 toggles every box, so all values flip; round 1 toggles them again, back to
            // before, which also restores the settings.
            for (int round = 0; round < 2; round++)
            {
                App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_GENERAL_SETTINGS));
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_GENERAL_SETTINGS, 30));
                App.onUi(() =>
                {
                    // Only boxes whose label is one of the five keys' texts are toggled.
                    foreach (LNCheckBox box in App.controls().OfType<LNCheckBox>().Where(b => keys.Select(AmazeDictionary.get).Contains(b.Label.Text)))
                    {
                        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
                    }
                });
                App.click(AmazeDictionary.get("BApply"));
                bool[] expected = before.Select(v => round == 0 ? !v : v).ToArray();
                // Both the files read back by stored() and the settings in memory must match.
                Assert.Equal(expected, values(stored()));
                Assert.Equal(expected, values(App.Data.userSettings));
                settle();
            }
        }
    }
}
