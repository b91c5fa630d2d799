using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using LlpStandIn;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Amaze.Tests.ExitLast", "Amaze.Tests")]

namespace Amaze.Tests
{
    /// <summary>
    /// The program as a user runs it, once for the whole test run: the server stand-in in-process on a
    /// free port with a copy of its data, and the program on its own UI thread. The settings file
    /// holds a wrong password, so the start goes login (a wrong password, then the right one), terms
    /// of use, first-time regional settings, main menu; every screen shown is recorded in Screens.
    /// </summary>
    static class App
    {
        public static MainFSM Main;
        public static DataManager Data;
        public static string DataDir;
        public static string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly List<MainFSM.SCREENS> Screens = new List<MainFSM.SCREENS>();
        public static readonly List<string> Messages = new List<string>();
        public static volatile bool Ended;
        private static readonly object gate = new object();
        private static bool started;

        public static void start()
        {
            lock (gate)
            {
                if (started)
                {
                    return;
                }
                started = true;
                foreach (string record in new[] { "DICTIONARY", "USER_SETTINGS", "REGIONAL_SETTINGS", "HISTORY", "FAVORITES", "DEFAULT_COORD", "REPORT", "PREMIUM_DATA", "STORAGE_USAGE" })
                {
                    File.Delete(Path.Combine(Bin, record));
                }
                DataDir = Path.Combine(Path.GetTempPath(), "amaze-tests-" + Guid.NewGuid().ToString("N"));
                copy(LlpServer.defaultDataDir(), DataDir);
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                new Thread(new LlpServer(port, DataDir).run) { IsBackground = true }.Start();
                File.WriteAllText(Path.Combine(Bin, "amazejad.ini"),
                    "LN-URL: http://127.0.0.1:" + port + "/sm_5\nLN-AMAZE-USER: demo\nLN-AMAZE-PASSWORD: wrong\n");
                new Thread(() =>
                {
                    Main = MainFSM.getInstance();
                    Application.Run(Main);
                    Ended = true;
                }) { IsBackground = true }.Start();
                new Thread(watch) { IsBackground = true }.Start();
                firstRun();
            }
        }

        /// <summary>
        /// Records every screen and message the user sees.
        /// </summary>
        private static void watch()
        {
            while (true)
            {
                record();
                Thread.Sleep(50);
            }
        }

        private static string lastMessage;

        /// <summary>
        /// Records the screen and message shown now; the start calls it too before it answers a
        /// screen or message, so that none goes by between two looks of the watcher.
        /// </summary>
        private static void record()
        {
            MainFSM main = Main;
            var sm = main == null ? null : main.CurrentScreenManager;
            lock (Screens)
            {
                if (sm != null && (Screens.Count == 0 || Screens[Screens.Count - 1] != sm.getScreenManagerId()))
                {
                    Screens.Add(sm.getScreenManagerId());
                }
                string text = main == null ? null : message();
                if (text != null && text != lastMessage)
                {
                    Messages.Add(text);
                }
                lastMessage = text;
            }
        }

        private static void firstRun()
        {
            Assert(waitFor(() => Main.m_dataManager != null, 30), "program started");
            Data = Main.m_dataManager;
            Assert(waitForScreen(MainFSM.SCREENS.SCREEN_LOGIN, 60), "login screen");
            record();
            login("demo", "bad");
            Assert(waitFor(() => message() != null, 30), "not-authenticated message");
            record();
            pressMessageKey();
            login("demo", "demo");
            Assert(waitForScreen(MainFSM.SCREENS.SCREEN_TERMS_OF_USE, 60), "terms of use");
            record();
            click(AmazeDictionary.get("TermsOfUseButton"));
            Assert(waitForScreen(MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME, 30), "regional settings");
            record();
            onUi(() =>
            {
                ComboBox state = controls().OfType<ComboBox>().First();
                state.Focus();
                state.SelectedIndex = 1;
            });
            click(AmazeDictionary.get("BApply"));
            Assert(waitForScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU, 60), "main menu");
        }

        /// <summary>
        /// Types user and password into the login screen's two text boxes and presses Apply.
        /// </summary>
        public static void login(string user, string password)
        {
            onUi(() =>
            {
                TextBox[] boxes = controls().OfType<TextBox>().ToArray();
                boxes[0].Text = user;
                boxes[1].Focus();
                boxes[1].Text = password;
            });
            click(AmazeDictionary.get("BApply"));
        }

        private static void Assert(bool ok, string what)
        {
            if (!ok)
            {
                throw new InvalidOperationException("the start did not reach: " + what + "; screens " + string.Join(",", Screens) + "; messages " + string.Join("|", Messages));
            }
        }

        public static bool waitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                try
                {
                    if (condition())
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public static bool waitForScreen(MainFSM.SCREENS screen, int seconds)
        {
            return waitFor(() => Main.CurrentScreenManager.getScreenManagerId() == screen && Main.CurrentScreenManager.screen.Visible, seconds);
        }

        public static void onUi(Action action)
        {
            Exception error = null;
            Main.Invoke(new MethodInvoker(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            }));
            if (error != null)
            {
                throw new InvalidOperationException("on the UI thread: " + error.Message, error);
            }
        }

        /// <summary>
        /// Every control of the current screen, nested ones included.
        /// </summary>
        public static List<Control> controls()
        {
            List<Control> all = new List<Control>();
            Stack<Control> open = new Stack<Control>();
            open.Push(Main.CurrentScreenManager.screen);
            while (open.Count > 0)
            {
                foreach (Control c in open.Pop().Controls)
                {
                    all.Add(c);
                    open.Push(c);
                }
            }
            return all;
        }

        /// <summary>
        /// Clicks the control of the current screen that shows text, as a tap on it.
        /// </summary>
        public static void click(string text)
        {
            onUi(() =>
            {
                Control c = controls().FirstOrDefault(x => x.Text == text);
                if (c == null)
                {
                    throw new InvalidOperationException("no control '" + text + "' on " + Main.CurrentScreenManager.getScreenManagerId() + ": " + string.Join("|", controls().Select(x => x.GetType().Name + "=" + x.Text)));
                }
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
            });
        }

        /// <summary>
        /// Picks the soft-key or menu item with this text (at any depth) of the current screen.
        /// </summary>
        public static void menu(string text)
        {
            onUi(() => find(Main.CurrentScreenManager.screen.Menu.MenuItems, text).PerformClick());
        }

        private static MenuItem find(Menu.MenuItemCollection items, string text)
        {
            foreach (MenuItem item in items)
            {
                if (item.Text == text)
                {
                    return item;
                }
                MenuItem inner = find(item.MenuItems, text);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }

        /// <summary>
        /// The text of the message box shown now, or null.
        /// </summary>
        public static string message()
        {
            var box = Main.msgBoxCurrent;
            if (box == null || box.IsDisposed || !box.Visible)
            {
                return null;
            }
            return string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>
        /// Presses the message box's soft key that shows text (by default the last one with a text).
        /// </summary>
        public static void pressMessageKey(string text = null)
        {
            onUi(() => Main.msgBoxCurrent.Menu.MenuItems.Cast<MenuItem>().Last(m => text == null ? m.Text != "" : m.Text == text).PerformClick());
        }

        /// <summary>
        /// Answers the messages shown now with their last key (Later, OK, No ...) until none is left.
        /// </summary>
        public static void dismissMessages()
        {
            while (waitFor(() => message() != null, 2))
            {
                var box = Main.msgBoxCurrent;
                if (box.Menu != null && box.Menu.MenuItems.Cast<MenuItem>().Any(m => m.Text != ""))
                {
                    pressMessageKey();
                }
                waitFor(() => message() == null, 5);
            }
        }

        private static void copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }

    /// <summary>
    /// Runs ExitTests last: they end the program that the other tests share.
    /// </summary>
    public class ExitLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.Contains("ExitTests") ? 1 : 0);
        }
    }
}
