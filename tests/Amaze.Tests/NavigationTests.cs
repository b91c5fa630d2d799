/*
 * Checks turn-by-turn guidance: a demo drive, the radar on the shortcut menu, voice prompts up to
 * arrival, real guidance from a simulated GPS with pause and a new route, and the GPS port scan.
 * Each test starts without a route and gives the demo account the paid turn-by-turn flag; Dispose
 * takes it away again. RouteTests is imported statically for routeScreen, place and menu. Results
 * are read from the program's state, from its private backlight field by reflection, and from the
 * log of played sound files.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using com.directshow;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.tbt;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.location.api;
using com.renvavo.infra.ui;
using LlpStandIn;
using Xunit;
using static Amaze.Tests.RouteTests;

namespace Amaze.Tests
{
    public class NavigationTests : IDisposable
    {
        public NavigationTests()
        {
            RouteTests.startWithoutRoute();
            paid(true);
        }

        public void Dispose()
        {
            paid(false);
        }

        /// <summary>
        /// Gives the demo account the turn-by-turn bit (guidance is the paid service) or takes it
        /// away again, in the test run's copy of the server's accounts.txt; the program takes the
        /// flags from the server's next answer.
        /// </summary>
        private static void paid(bool on)
        {
            string file = Path.Combine(App.DataDir, "accounts.txt");
            // The regex finds the demo line and the number after the two names. Integer /2*2
            // clears its lowest bit and on sets it again: 6 becomes 7 when on, 7 becomes 6 when
            // off, and the higher bits stay as they were.
            File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), @"^(demo\s+demo\s+)(\d+)", m => m.Groups[1].Value + (int.Parse(m.Groups[2].Value) / 2 * 2 + (on ? 1 : 0)), RegexOptions.Multiline));
            // Asking for the version resource makes the server answer with the account flags
            // again, and that answer is where the program takes them from.
            App.Data.addNewResourceRequest(new[] { LLPManager.LLP_RESOURCE_ID_GET_VERSION });
            // Waits until the turn-by-turn support reported by the program matches the flag just
            // written.
            Assert.True(App.waitFor(() => App.Data.isFunctionalitySupported(com.renvavo.amaze.engine.Version.PROVIDER_TYPE_TBT) == (on ? 1 : 0), 20));
        }

        private static bool backlightOn()
        {
            // The backlight is a private field of DataManager, so reflection is the only way to
            // ask whether it is on.
            return ((Backlight)typeof(DataManager).GetField("backlight", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.Data)).isLightOn();
        }

        private static string[] played()
        {
            // With no log yet the result is an empty array, so callers can count what was played
            // before a test.
            return File.Exists(FilterGraph.PLAYED_LOG) ? File.ReadAllLines(FilterGraph.PLAYED_LOG) : new string[0];
        }

        /// <summary>
        /// Nav or Demo on the route screen; past the route disclaimer (shown once) to guidance on the
        /// arrows screen.
        /// </summary>
        private static void navigate(string button)
        {
            // The first start shows the route disclaimer; later starts go straight to guidance.
            // The wait accepts either outcome.
            App.click(AmazeDictionary.get(button));
            Assert.True(App.waitFor(() => App.Data.isTbtOn() || App.Main.CurrentScreenManager.getScreenManagerId() == MainFSM.SCREENS.SCREEN_HELP_ROUTE_DISCLAIMER, 20));
            if (!App.Data.isTbtOn())
            {
                // Continues past the disclaimer when it was shown.
                menu("BCont");
            }
            // Guidance is ready once it runs and has a next direction; only then is the arrows
            // screen opened.
            Assert.True(App.waitFor(() => App.Data.isTbtRunning() && App.Data.getNextDrivingDirection() != null, 20));
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_ARROWS));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_ARROWS, 20));
        }

        [Fact]
        public void ADemoDrivesAlongTheRouteFasterOrSlowerWithTheMapUntilStopped()
        {
            // North on Friedrichstrasse from Behrenstrasse, then right along Unter den Linden.
            routeScreen(place(390692, 5819500), place(391100, 5819795));
            navigate("NavDemo");
            // A demo drive reports the demo GPS status and keeps the backlight on.
            Assert.Equal(LNLocationProvider.GpsStatuses.GPS_DEMO_OK, App.Data.getGpsStatus());
            Assert.True(backlightOn());
            Assert.Equal(DrivingDirection.DirectionCode.DIRECTION_CODE_RIGHT_TO, App.Data.getNextDrivingDirection().getDirectionCode());
            int left = App.Data.getNavigationRemainingDistanceToDestination();
            // The remaining distance must fall by more than 20 within the wait, which shows the
            // demo is moving.
            Assert.True(App.waitFor(() => App.Data.getNavigationRemainingDistanceToDestination() < left - 20, 10));

            // One step up and one step down by DEMO_SPEED_FACTOR must return to the starting
            // speed.
            int speed = App.Data.getDemoRouteSpeed();
            App.Data.increaseDemoRouteSpeed(Consts.DEMO_SPEED_FACTOR);
            Assert.Equal(speed + Consts.DEMO_SPEED_FACTOR, App.Data.getDemoRouteSpeed());
            App.Data.decreaseDemoRouteSpeed(Consts.DEMO_SPEED_FACTOR);
            Assert.Equal(speed, App.Data.getDemoRouteSpeed());

            // Switches from the arrows to the map during guidance and back again.
            menu("MMap");
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP_FROM_TBT, 20));
            menu("Arrows");
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_ARROWS, 20));

            menu("StopNav");
            // Stopping ends guidance and demo mode and turns the backlight off.
            Assert.True(App.waitFor(() => !App.Data.isTbtOn() && !App.Data.isNavigationInDemoMode() && !backlightOn(), 10));
        }

        [Fact]
        public void TheShortcutMenuOffersTheRadarDuringADemo()
        {
            const string cameraReports = "app\\top_cameraReports.png";
            routeScreen(place(390692, 5819500), place(391100, 5819795));
            navigate("NavDemo");
            ShortcutMenuItem shortcut = ShortcutMenuItem.getInstance();
            App.onUi(() =>
            {
                // Sets the shortcut menu's status before it opens, on the UI thread like the
                // actions that follow.
                shortcut.updateShortcutMenuStatus(true, true);
                App.Main.CurrentScreenManager.handleShortcutMenuAction(ShortcutMenuItem.TOP_BAR_HAMBURGER);
                // Picking the camera-reports item makes its image the selected one on the top bar.
                shortcut.itemAction(cameraReports);
            });
            Assert.Equal(cameraReports, shortcut.getSelectedTopBarImageName());
            // Picking the radar path opens the radar screen during the demo.
            App.onUi(() => shortcut.itemAction(Consts.RADAR_PATH));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_RADAR, 10));
            menu("StopNav");
            Assert.True(App.waitFor(() => !App.Data.isTbtOn() && !App.Data.isNavigationInDemoMode(), 10));
        }

        [Fact]
        public void VoicePromptsAreHeardAtTheTurnsUntilTheArrival()
        {
            // The played log grows across tests, so only lines written after this count are
            // checked.
            int before = played().Length;
            routeScreen(place(390692, 5819500), place(391100, 5819795));
            navigate("NavDemo");
            DrivingDirection turn = App.Data.getNextDrivingDirection();
            // A faster demo reaches the destination within the 60-unit wait.
            App.Data.increaseDemoRouteSpeed(Consts.DEMO_SPEED_FACTOR);
            // Maps a narrator code to its clip file: the code padded to three digits plus ".amr",
            // so 7 becomes "007.amr".
            Func<int, string> clip = code => code.ToString("000") + ".amr";
            // Arrival means guidance is off and the last clip played is the arrival clip.
            Assert.True(App.waitFor(() => !App.Data.isTbtOn() && played().Last().EndsWith(clip((int)Narrator.Code.code_arrived)), 60));
            string[] heard = played().Skip(before).Select(Path.GetFileName).ToArray();
            // Expected clips: the greeting, the first turn's narration sequence at the last alert
            // distance, then arrival.
            string[] expected = new[] { (int)Narrator.Code.code_good_journey }
                .Concat(turn.getNarrationSequence(Navigator.LAST_ALERT_DIST_FROM_TURN, false))
                .Concat(new[] { (int)Narrator.Code.code_arrived }).Select(clip).ToArray();
            // This checks only that each expected clip was heard, so other prompts in between do
            // not fail it. The next assertion requires arrival to be last.
            Assert.True(expected.All(heard.Contains), string.Join(" ", heard));
            Assert.Equal(clip((int)Narrator.Code.code_arrived), heard.Last());
        }

        [Fact]
        public void RealNavigationFollowsTheGpsPausesAndAsksForANewRouteOffTheRoute()
        {
            // The GPS drives north along Friedrichstrasse past Unter den Linden; the route turns
            // right there.
            using (new TestGps(new Coord(390700, 5819400, 33, true), new Coord(390640, 5820450, 33, true), 15))
            {
                try
                {
                    routeScreen(null, place(391100, 5819795));
                    navigate("Nav");
                    Assert.False(App.Data.isNavigationInDemoMode());
                    Assert.Equal(DrivingDirection.DirectionCode.DIRECTION_CODE_RIGHT_TO, App.Data.getNextDrivingDirection().getDirectionCode());
                    // The distance to the next turn must fall by more than 20, which shows
                    // guidance follows the GPS.
                    int left = App.Data.getNavigationRemainingDistanceToNextTurn();
                    Assert.True(App.waitFor(() => App.Data.getNavigationRemainingDistanceToNextTurn() < left - 20, 10));

                    menu("NavPaus");
                    // Pausing turns the backlight off, and continuing turns it on again.
                    Assert.True(App.Data.isTbtPaused() && !backlightOn());
                    menu("NavCont");
                    Assert.True(!App.Data.isTbtPaused() && backlightOn());

                    // A new route gets a new mini-session id, so a change of id shows the program
                    // calculated a new route after the GPS went past the turn.
                    int session = App.Data.routeMiniSessionId;
                    int heard = played().Length;
                    Assert.True(App.waitFor(() => App.Data.routeMiniSessionId != session, 60));
                    // The new route's start lies north of the turn, where the GPS is by then.
                    Assert.True(App.Data.sourceGeoItem.getCoordinate().North > 5819795, "the new route starts where the driver is");
                    // Only clips played after the counted length are searched for the new-route
                    // announcement.
                    Assert.True(App.waitFor(() => played().Skip(heard).Any(p => p.EndsWith(((int)Narrator.Code.code_calculating_new_route).ToString("000") + ".amr")), 10));
                    Assert.True(App.waitFor(() => App.Data.isTbtRunning() && App.Data.getNextDrivingDirection() != null, 20));
                }
                finally
                {
                    // Stops guidance even after a failed assertion, before the simulated GPS is
                    // disposed.
                    App.onUi(() => App.Data.stopTbt());
                }
            }
        }

        [Fact]
        public void GpsScanPicksTheStandInsPortForAGreenLedAndShowsThePortsStatus()
        {
            // The script lies two folders above the server's default data directory; its first
            // output line names the port it plays GPS data on.
            string script = Path.GetFullPath(Path.Combine(LlpServer.defaultDataDir(), "..", "..", "gps", "play.sh"));
            Process play = Process.Start(new ProcessStartInfo("bash", script) { RedirectStandardOutput = true, UseShellExecute = false });
            // The GPS settings are saved here and restored in finally.
            string gpsUrl = App.Data.userSettings.GpsUrl;
            bool isInternal = App.Data.userSettings.IsInternalGps;
            try
            {
                string port = play.StandardOutput.ReadLine();
                App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_GPS_SCAN));
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_GPS_SCAN, 20));
                // Each call chooses the port in the first port combo box, applies it, and reports
                // whether the settings now use that port with the internal GPS turned off.
                Func<string, Func<bool>> pick = name => () =>
                {
                    App.onUi(() =>
                    {
                        ComboBox ports = App.controls().OfType<LNComboBox>().First();
                        ports.Focus();
                        ports.SelectedItem = name;
                    });
                    App.click(AmazeDictionary.get("BApply"));
                    return App.Data.userSettings.GpsUrl == name && !App.Data.userSettings.IsInternalGps;
                };
                Func<string, bool> shows = status => App.controls().Any(c => c.Text == AmazeDictionary.get(status));
                Assert.True(pick(port)());
                Assert.True(App.waitFor(() => App.Data.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_OK && shows("GPSStatsStatusOK"), 20));
                // The green GPS icon is a private static field of LNScreen, and the check compares
                // the top image with that same object.
                Image green = (Image)typeof(LNScreen).GetField("GpsImageGreen", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.True(App.waitFor(() => App.Main.CurrentScreenManager.screen.GpsStateIcon.OnTopImage == green, 10));

                // A serial port with no GPS on it.
                string silent = SerialPort.GetPortNames().FirstOrDefault();
                if (silent != null)
                {
                    Assert.True(pick(silent)());
                    // A port with no GPS shows either no satellites or offline.
                    Assert.True(App.waitFor(() => shows("GPSStatsStatusNoSats") || shows("GPSStatsStatusOffline"), 20));
                }
            }
            finally
            {
                // Kills the playing script, then restores the saved settings and restarts the
                // location provider on the original URL.
                Process.Start("kill", play.Id.ToString()).WaitForExit();
                App.Data.userSettings.GpsUrl = gpsUrl;
                App.Data.userSettings.IsInternalGps = isInternal;
                App.Main.LocationProvider.FinishReadWorkingLoop(gpsUrl);
                App.Main.LocationProvider.start();
            }
        }
    }
}
