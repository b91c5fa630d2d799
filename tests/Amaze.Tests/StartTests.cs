using System.IO;
using System.Linq;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.storage;
using com.renvavo.infra.lntimer;
using Xunit;

namespace Amaze.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            App.start();
        }

        [Fact]
        public void FirstRunGoesThroughTermsAndRegionalSettingsToTheMainMenu()
        {
            var seen = App.Screens.ToList();
            int terms = seen.IndexOf(MainFSM.SCREENS.SCREEN_TERMS_OF_USE);
            int regional = seen.IndexOf(MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME);
            int menu = seen.IndexOf(MainFSM.SCREENS.SCREEN_MAIN_MENU);
            Assert.Equal(MainFSM.SCREENS.SCREEN_OPENING, seen[0]);
            Assert.True(terms > 0 && regional > terms && menu > regional, string.Join(",", seen));
            Assert.True(StorageManager.getInstance().isDictionaryExists());
        }

        [Fact]
        public void LoginRefusesTheWrongPasswordAndTakesTheRightOne()
        {
            Assert.Contains(MainFSM.SCREENS.SCREEN_LOGIN, App.Screens);
            Assert.Contains(App.Messages, m => m.Contains(AmazeDictionary.get("MsgConfirmNotAuthenticated")));
            Assert.Equal(1, App.Data.IsAuthenticated);
            Assert.Equal("demo", App.Data.userSettings.Password);
        }

        [Fact]
        public void TheStoredFilesOfTheFirstRunLeadAFreshDataManagerToTheMainMenu()
        {
            // No restart: a fresh DataManager in this process reads what the first run stored, as
            // MainFSM.start does; its timer task is dropped so it does not tick on.
            DataManager second = new DataManager(App.Main);
            LNTimer.getInstance().removeTask(second);
            second.initAppFromFileSystem();
            Assert.Equal(MainFSM.SCREENS.SCREEN_MAIN_MENU, second.checkLoadingSequenceDone());
        }
    }
}

namespace Amaze.Tests
{
    public class ExitTests
    {
        [Fact]
        public void ExitFromTheMainMenuAfterConfirmationEndsTheProgram()
        {
            App.start();
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU, 30));
            App.dismissMessages();
            App.menu(AmazeDictionary.get("MExit"));
            Assert.True(App.waitFor(() => App.message() == AmazeDictionary.get("MsgConfirmExit"), 30), App.message());
            string reports = Path.Combine(App.DataDir, "reports.txt");
            int sent = File.Exists(reports) ? File.ReadAllLines(reports).Length : 0;
            App.pressMessageKey(AmazeDictionary.get("BYes"));
            Assert.True(App.waitFor(() => App.Ended, 30));
            // The final reports reach the server before the program ends.
            Assert.Contains(File.ReadAllLines(reports).Skip(sent), line => line.Contains(" RQRP#"));
        }
    }
}
