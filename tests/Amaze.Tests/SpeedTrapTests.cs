/*
 * Drives the running program through its speed-camera features from end to end. TestGps feeds the
 * program a moving GPS track, and each test opens screens through App, then waits on UI text,
 * alert state, pin lists or the server's files and compares them with the cameras in
 * speedtraps.txt. A route is built from a camera's east and north fields with at(). Each drive is
 * wrapped in a using block, so the program's GPS setting comes back even when an assertion fails.
 * mapFollowingGps runs before the shortcut actions that need the map centred on the GPS.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using com.directshow;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.location.api;
using Xunit;

namespace Amaze.Tests
{
    /// <summary>
    /// A drive the program reads as its GPS: RMC fixes appended twice a second to a file named as
    /// the GPS (GpsUrl), moving from one point towards another at a speed. Disposing ends it and
    /// gives the program its GPS setting back.
    /// </summary>
    sealed class TestGps : IDisposable
    {
        /// <summary>
        /// A new temp file for each instance, so two drives never append to the same track.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "amaze-gps-" + Guid.NewGuid().ToString("N") + ".nmea");
        /// <summary>
        /// Field initialisers run before the constructor body, so this holds the setting in force
        /// before the constructor points GpsUrl at the test file; Dispose puts it back.
        /// </summary>
        private readonly string gpsUrl = App.Data.userSettings.GpsUrl;
        /// <summary>
        /// Volatile so the writer thread sees the false written by Dispose on its next loop check;
        /// a sentence already being written may still be appended.
        /// </summary>
        private volatile bool driving = true;

        public TestGps(Coord from, Coord to, int metresPerSecond)
        {
            // Creates the file empty, so it exists before the writer's first append and before the
            // provider is pointed at it.
            File.WriteAllText(file, "");
            // The drive's clock: the distance covered is metresPerSecond times the time elapsed
            // since this moment.
            DateTime start = DateTime.Now;
            // A background thread, so a drive left running cannot keep the test process alive.
            new Thread(() =>
            {
                while (driving)
                {
                    double length = from.distance(to);
                    // Capped at the route length, so the position stops at to. Example: from
                    // camera+300 east to camera-800 at 20 m/s, length is 1100, and after 10 s done
                    // is 200.
                    double done = Math.Min(length, metresPerSecond * (DateTime.Now - start).TotalSeconds);
                    double[] delta = from.distanceByXY(to);
                    Coord at = new Coord(from);
                    // Moves along the straight line by the covered fraction of each axis offset.
                    // In the example, delta east is -1100, so the shift is -1100*200/1100 = -200,
                    // which puts the position 100 m east of the camera.
                    at.SetDeltaEast((int)(delta[0] * done / length));
                    at.SetDeltaNorth((int)(delta[1] * done / length));
                    double[] latLon = LocationConverter.UTM_WGS84_To_LL(at);
                    // RMC carries speed in knots, so metres per second are divided by 0.514444: 20
                    // m/s is written as 38.9, and the speed is 0 once the end is reached. The
                    // course is the fixed azimuth from start to end, and one UTC time fills both
                    // the time and date fields.
                    string rmc = string.Format(CultureInfo.InvariantCulture, "GPRMC,{0:HHmmss}.00,A,{1},{2},{3:0.0},{4},{0:ddMMyy},,,A",
                        DateTime.UtcNow, nmea(latLon[0], "00", "N", "S"), nmea(latLon[1], "000", "E", "W"),
                        (done < length ? metresPerSecond : 0) / 0.514444, from.azimuthTo(to));
                    // The NMEA checksum is the XOR of every character between $ and *, written as
                    // two hex digits; lines end in CR LF.
                    File.AppendAllText(file, "$" + rmc + "*" + rmc.Aggregate(0, (sum, c) => sum ^ c).ToString("X2") + "\r\n");
                    Thread.Sleep(500);
                }
            }) { IsBackground = true }.Start();
            // The program is pointed at the track only after the writer has started; the provider
            // is then restarted so it reads the new setting.
            App.Data.userSettings.GpsUrl = file;
            App.Main.LocationProvider.start();
            // Blocks until the program reports GPS_OK, waiting up to 10, so every drive begins
            // with a position.
            Assert.True(App.waitFor(() => App.Data.getGpsStatus() == LNLocationProvider.GpsStatuses.GPS_OK, 10));
        }

        /// <summary>
        /// Formats degrees as whole NMEA degrees plus decimal minutes and a hemisphere letter;
        /// format pads the degrees to two digits for latitude and three for longitude. Example:
        /// -13.25 with "000" gives "01315.0000,W".
        /// </summary>
        private static string nmea(double degrees, string format, string positive, string negative)
        {
            double a = Math.Abs(degrees);
            return ((int)a).ToString(format) + ((a - (int)a) * 60).ToString("00.0000", CultureInfo.InvariantCulture) + "," + (degrees >= 0 ? positive : negative);
        }

        /// <summary>
        /// Stops the writer, restores the setting captured at construction and restarts the
        /// provider so it stops reading the test track.
        /// </summary>
        public void Dispose()
        {
            driving = false;
            App.Data.userSettings.GpsUrl = gpsUrl;
            App.Main.LocationProvider.start();
        }
    }

    public class SpeedTrapTests
    {
        /// <summary>
        /// Each test instance starts the program and begins on the main menu with no message open.
        /// </summary>
        public SpeedTrapTests()
        {
            App.start();
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU));
            App.dismissMessages();
        }

        /// <summary>
        /// The cameras of the server's speedtraps.txt: id, kind, east, north, azimuth, place.
        /// </summary>
        private static List<string[]> cameras()
        {
            // Lines starting with # are skipped; each remaining line is split on | into the fields
            // named above.
            return File.ReadAllLines(Path.Combine(App.DataDir, "speedtraps.txt")).Where(l => !l.StartsWith("#")).Select(l => l.Split('|')).ToList();
        }

        private static Coord at(string[] camera, int east)
        {
            // A UTM coordinate that is east metres east of the camera (negative values go west),
            // at the camera's northing.
            return new Coord(int.Parse(camera[2]) + east, int.Parse(camera[3]), 33, true);
        }

        /// <summary>
        /// The map, following the GPS, as the shortcut menu's "centre on GPS" leaves it.
        /// </summary>
        private static void mapFollowingGps()
        {
            App.onUi(() => ScreenManagerHelper.openMapScreen(-1, 0, null));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP, 10));
            // Presses the centre-on-GPS item and waits until the map reports that it follows the
            // GPS, so later actions work from the drive's position.
            App.onUi(() => ShortcutMenuItem.getInstance().itemAction(ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_GPS));
            Assert.True(App.waitFor(() => App.Data.getMap().isCenterByGps(), 5));
            App.onUi(() => ShortcutMenuItem.getInstance().itemAction("app\\top_cameraReports.png"));
        }

        [Fact]
        public void RadarFromTheShortcutMenuShowsTheNearestCameraAndTheSpeed()
        {
            // The drive starts 300 m east of C01 and passes 800 m west of it at 20 m/s.
            string[] camera = cameras().First(c => c[0] == "C01");
            using (new TestGps(at(camera, 300), at(camera, -800), 20))
            {
                mapFollowingGps();
                App.onUi(() => ShortcutMenuItem.getInstance().itemAction(Consts.RADAR_PATH));
                Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_RADAR, 10));
                // The 38.9 knots that were written must come back as 72 in the dictionary's km/h
                // unit.
                Assert.True(App.waitFor(() => App.controls().Any(c => c.Text == "72" + AmazeDictionary.get(AmazeDictionary.KPH)), 10));
                // The distance label follows the drive towards the camera.
                Func<int> metres = () => App.controls().Select(c => c.Text).Where(t => t.EndsWith(" m")).Select(t => int.Parse(t.Split(' ')[0])).Single();
                // Exactly one label may end in " m". The drive starts 300 m out, so this waits for
                // a first reading, and a later reading must then be smaller.
                Assert.True(App.waitFor(() => metres() <= 300, 10));
                int first = metres();
                Assert.True(App.waitFor(() => metres() < first, 5));
            }
        }

        [Fact]
        public void DrivingTowardsACameraGivesTheAlertAndItsSound()
        {
            // The drive starts 250 m east of C05 and passes it heading west.
            string[] camera = cameras().First(c => c[0] == "C05");
            // Looked up again on each call, matched by coordinate, so after the renewal it finds
            // the item in the renewed list.
            Func<SpeedTrapItem> trap = () => App.Data.getSpeedTrapItems().First(t => t.Coordinate.compare(at(camera, 0)));
            // Counts the lines in the FilterGraph log that end in 053.amr, or 0 when the log is
            // absent; the count taken before the drive is the baseline.
            Func<int> played = () => File.Exists(FilterGraph.PLAYED_LOG) ? File.ReadAllLines(FilterGraph.PLAYED_LOG).Count(l => l.EndsWith("053.amr")) : 0;
            int before = played();
            using (new TestGps(at(camera, 250), at(camera, -800), 20))
            {
                Assert.True(App.waitFor(() => trap().AlertStatus == SpeedTrapItem.alertTypes.ALERTED_IN_ADVANCE, 15));
                Assert.True(App.waitFor(() => played() > before, 10));
                // A renewed camera list keeps the alerts already given.
                App.Data.addNewSpeedTrapsRequest(false);
                // Waits for the renewal to end before the status is read, so the check sees the
                // renewed list.
                Assert.True(App.waitFor(() => !App.Data.isInSpeedTrapsRenewing, 10));
                Assert.NotEqual(SpeedTrapItem.alertTypes.NOT_ALERTED, trap().AlertStatus);
            }
        }

        [Fact]
        public void UpdateSpeedTrapsPutsTheCamerasAroundTheMapCentreOnTheMap()
        {
            Coord center = new Coord(390652, 5819752, 33, true);
            App.onUi(() => ScreenManagerHelper.openMapScreen(-1, 0, null));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_MAP, 10));
            App.onUi(() =>
            {
                // GPS following is turned off first, so the fixed centre is not moved.
                App.Data.getMap().setCenterByGps(false);
                App.Data.setMapCenter(center);
            });
            // The expected pin count is the number of cameras within SPEEDTRAPS_RADIUS of the
            // centre.
            int near = cameras().Count(c => center.distance(at(c, 0)) <= Consts.SPEEDTRAPS_RADIUS);
            Func<int> pins = () => App.Data.pinItemList.Cast<PinnedItem>().Count(p => p.getPinType() == PinnedItem.Type.SPEED_TRAP_PIN);
            // Two updates in a row: the second must replace the pins, not add to them.
            for (int update = 0; update < 2; update++)
            {
                WeatherTests.openMenu();
                App.menu(AmazeDictionary.get("updateSpeedTraps"));
                Assert.True(App.waitFor(() => pins() == near, 10));
                // A pause and a second check catch pins that arrive after the count is first
                // reached.
                Thread.Sleep(500);
                Assert.Equal(near, pins());
            }
        }

        [Fact]
        public void ReportingACameraFromTheShortcutMenuReachesTheServerAndKeepsTheResults()
        {
            PoiItem place = new PoiItem();
            place.setCoordinate(new Coord(393361, 5819953, 33, true));
            place.setRadius("1000");
            place.setAsWeatherItem();
            // A weather search comes first, so there are last search results for the report to
            // leave untouched.
            App.Data.addNewSearchRequest(place, 6, App.Data.userSettings.WeatherProviderId);
            ProviderData results = App.Data.getLastSearchData();
            Assert.True(App.waitFor(() => results.getResultList() != null, 10));
            DataItem[] shown = results.getResultList();
            string reports = Path.Combine(App.DataDir, "reports.txt");
            // The drive starts at the searched place and moves at 15 m/s.
            using (new TestGps(place.getCoordinate(), new Coord(395160, 5819476, 33, true), 15))
            {
                mapFollowingGps();
                App.onUi(() => ShortcutMenuItem.getInstance().itemAction(ShortcutMenuItem.BOTTOM_INNER_BAR_ICON_PREF + ShortcutMenuItem.BOTTOM_INNER_BAR_CENTER_REPORT_MOBILE_REVERSE));
                // The server's reports.txt must gain a line containing " camera M Backward ", and
                // the thank-you message must appear.
                Assert.True(App.waitFor(() => File.ReadAllText(reports).Contains(" camera M Backward "), 10));
                Assert.True(App.waitFor(() => App.Messages.Any(m => m.Contains(AmazeDictionary.get("MRadarThankYouForReport"))), 10));
                // The pause lets a late reply arrive. The report must leave the search data and
                // its result array as the very same instances.
                Thread.Sleep(1000);
                Assert.Same(results, App.Data.getLastSearchData());
                Assert.Same(shown, results.getResultList());
            }
        }
    }
}
