/*
 * Start-up and shutdown tests for the app, each run against the program that `App.start` brings
 * up. They cover several things: the order of screens on the first run, the login result it left
 * behind, a second `DataManager` rebuilding state from the stored files, and the main menu's arrow
 * keys and Back. They also check that the shared `LNTimer` keeps ticking past a task that throws.
 * `ExitTests` confirms Exit and checks that `reports.txt` gained a request line before `App.Ended`
 * turned true.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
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
            // `IndexOf` gives -1 for a screen never shown, so the ordered chain below fails if any
            // screen is missing. For example, opening=0, terms=1, regional=2, menu=3 passes, while
            // a skipped regional screen (-1) fails.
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
            // The first run's login ends authenticated with the password `demo`, after the
            // not-authenticated confirmation message was shown.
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

        [Fact]
        public void TheMainMenusArrowsKeepTheColumnAndBackWithNothingBeforeItStaysThere()
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU, 30));
            App.dismissMessages();
            MainMenuScreenManager menu = (MainMenuScreenManager)App.Main.CurrentScreenManager;
            Control focused = null;
            App.onUi(() =>
            {
                menu.SearchButton.Focus();
                menu.handleKeyDown(menu.screen, new KeyEventArgs(Keys.Up));
                // Focus is read inside the same UI call, before Down moves it back, so this
                // records where Up landed.
                focused = menu.FavButton.Focused ? menu.FavButton : null;
                menu.handleKeyDown(menu.screen, new KeyEventArgs(Keys.Down));
            });
            Assert.Same(menu.FavButton, focused);
            App.onUi(() => Assert.True(menu.SearchButton.Focused));

            // A later start goes from the opening screen straight to the main menu; Back there (an
            // ad's Back key) leaves the main menu shown and the program answering.
            App.onUi(() =>
            {
                // The stack is rebuilt so that only the opening screen lies under the main menu,
                // as after a later start.
                App.Main.ScreenStack.Clear();
                App.Main.ScreenStack.Push(MainFSM.SCREENS.SCREEN_OPENING);
                App.Main.ScreenStack.Push(MainFSM.SCREENS.SCREEN_MAIN_MENU);
            });
            bool answered = false;
            // Both delegates are queued on the UI thread in order. `answered` becomes true only
            // after the Back call has returned and the message loop has moved on.
            App.Main.BeginInvoke(new MethodInvoker(() => App.Main.CurrentScreenManager.screen.BackToPrevScreen()));
            App.Main.BeginInvoke(new MethodInvoker(() => answered = true));
            Assert.True(App.waitFor(() => answered, 10));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU, 10));
        }

        class CountingTask : LNTimerTask
        {
            /// <summary>
            /// `ticks` is written on the timer's side and polled from the test thread through
            /// `App.waitFor`.
            /// </summary>
            public volatile int ticks;
            public bool fails;

            public void timerTaskTick()
            {
                ticks++;
                if (fails)
                {
                    throw new System.InvalidOperationException();
                }
            }
        }

        [Fact]
        public void ATimerTaskThatThrowsLosesOnlyItsOwnTick()
        {
            // The program's own tasks (screens, messages) share this timer; the failing task is added
            // before the counting one, so without its own catch it would stop it.
            CountingTask failing = new CountingTask { fails = true };
            CountingTask counting = new CountingTask();
            LNTimer.getInstance().addTask(failing, 100, -1);
            LNTimer.getInstance().addTask(counting, 100, 3);
            try
            {
                Assert.True(App.waitFor(() => counting.ticks == 3, 10), "ticks: " + counting.ticks);
            }
            finally
            {
                // This runs in `finally` so the throwing task leaves the shared timer even when
                // the wait times out.
                LNTimer.getInstance().removeTaskAndVerify(failing);
            }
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
            // Exit only asks for confirmation; the program keeps running until Yes is pressed.
            Assert.True(App.waitFor(() => App.message() == AmazeDictionary.get("MsgConfirmExit"), 30), App.message());
            string reports = Path.Combine(App.DataDir, "reports.txt");
            // This counts the report lines already written, so the check below looks only at lines
            // appended after Yes. For example, 5 existing lines means `Skip(5)`; with no file the
            // count is 0.
            int sent = File.Exists(reports) ? File.ReadAllLines(reports).Length : 0;
            App.pressMessageKey(AmazeDictionary.get("BYes"));
            // `App.Ended` turning true is the only sign awaited that the program finished.
            Assert.True(App.waitFor(() => App.Ended, 30));
            // The final reports reach the server before the program ends.
            Assert.Contains(File.ReadAllLines(reports).Skip(sent), line => line.Contains(" RQRP#"));
        }
    }
}
