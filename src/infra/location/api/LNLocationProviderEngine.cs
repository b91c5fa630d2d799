using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Globalization;

using com.renvavo.amaze.engine;

namespace com.renvavo.infra.location.api
{
    /// <summary>
    /// The application's location provider. A background thread reads NMEA 0183 sentences
    /// (RMC and GGA) from the GPS named by the user settings' GpsUrl: a serial port such as "COM2"
    /// or /dev/ttyUSB0, or another path (a pty such as /dev/pts/3, or a file, which is followed as
    /// it grows). With no GPS the status is GPS_OFFLINE. In demo mode a timer drives along a route
    /// instead, and the status is GPS_DEMO_OK. Coordinates are UTM, speed is m/s, azimuth is
    /// degrees.
    /// </summary>
    public class LNLocationProviderEngine : LNLocationProvider
    {
        /// <summary>
        /// Standard NMEA 0183 line speed.
        /// </summary>
        private const int NMEA_BAUD_RATE = 4800;

        /// <summary>
        /// A fix older than this counts as lost (the base class's 5 second signal loss).
        /// </summary>
        private const int FIX_TIMEOUT_MS = 5000;

        /// <summary>
        /// Wait before reading again at the end of a file.
        /// </summary>
        private const int END_OF_FILE_WAIT_MS = 200;

        private const int DEMO_STEP_MS = 1000;

        private const string PSEUDO_TERMINALS = "/dev/pts";

        private const double KNOTS_TO_METERS_PER_SECOND = 1852.0 / 3600.0;

        private MainFSM owner;
        private object sync = new object();

        // GPS reader: the token identifies the current reader thread; a replaced reader's
        // thread no longer changes the state.
        private volatile object readerToken;
        private string readerUrl;
        private Thread readerThread;
        private IDisposable readerSource;
        private int lastFixTick;

        // Demo drive
        private Timer demoTimer;
        private Coord[] demoRoute;
        private int demoLeg;
        private double demoLegOffset;
        private volatile int demoSpeed;
        private volatile bool demoMode;
        private LocationRecord demoRecord;

        private Coord lastUpdatedCoord;

        public LNLocationProviderEngine(MainFSM owner)
        {
            this.owner = owner;
            locationRecord = new LocationRecord(null, -1, 0);
            nStatus = GpsStatuses.GPS_OFFLINE;
        }

        /// <summary>
        /// Starts reading the GPS named by GpsUrl on a background thread and returns at once. A
        /// reader already running on the same URL is kept; a changed URL replaces it; an empty
        /// URL means no GPS. A reader that ended (no device) is started again.
        /// </summary>
        public override void start()
        {
            string url = getGpsUrl();
            lock (sync)
            {
                if (readerThread != null && readerThread.IsAlive && url == readerUrl)
                {
                    return;
                }
                closeReader();
                readerUrl = url;
                if (url.Length == 0)
                {
                    return;
                }
                object token = new object();
                readerToken = token;
                readerThread = new Thread(delegate() { readGps(url, token); });
                readerThread.IsBackground = true;
                readerThread.Start();
            }
        }

        /// <summary>
        /// Stops the GPS reader and the demo drive, then tells the owner the GPS is closed.
        /// </summary>
        public override void Close()
        {
            lock (sync)
            {
                closeReader();
                readerUrl = null;
                endDemo();
            }
            owner.GPSCommClosed(true);
        }

        /// <summary>
        /// Ends the reader on the current GPS, so that the next start opens newGpsUrl even when it
        /// names the same device.
        /// </summary>
        public override void FinishReadWorkingLoop(string newGpsUrl)
        {
            lock (sync)
            {
                closeReader();
                readerUrl = newGpsUrl;
            }
        }

        /// <summary>
        /// The serial ports the system lists and, where there are any, the pseudo-terminals
        /// (/dev/pts/N): the serial-like ports that GPS simulators offer.
        /// </summary>
        public override string[] GetSerialPorts()
        {
            List<string> ports = new List<string>(SerialPort.GetPortNames());
            if (Directory.Exists(PSEUDO_TERMINALS))
            {
                foreach (string pty in Directory.GetFiles(PSEUDO_TERMINALS))
                {
                    if (Path.GetFileName(pty) != "ptmx")
                    {
                        ports.Add(pty);
                    }
                }
            }
            return ports.ToArray();
        }

        /// <summary>
        /// Never null. A copy, so callers may change it. Without a current fix the coordinate is
        /// the last one known (null if none) and the speed is -1.
        /// </summary>
        public override LocationRecord getLocationRecord()
        {
            LocationRecord record;
            int speed;
            if (demoMode)
            {
                record = demoRecord;
                speed = record.speed;
            }
            else
            {
                record = locationRecord;
                speed = getStatus() == GpsStatuses.GPS_OK ? record.speed : -1;
            }
            return new LocationRecord(record.coord == null ? null : new Coord(record.coord), speed, record.azimuth);
        }

        /// <summary>
        /// GPS_DEMO_OK in demo mode; otherwise GPS_OFFLINE with no GPS open, GPS_OK with a fix
        /// from the last 5 seconds, and GPS_NO_SATTELITES while the GPS is open without one.
        /// </summary>
        public GpsStatuses getStatus()
        {
            if (demoMode)
            {
                return GpsStatuses.GPS_DEMO_OK;
            }
            GpsStatuses status = nStatus;
            if (status == GpsStatuses.GPS_OK && Environment.TickCount - lastFixTick > FIX_TIMEOUT_MS)
            {
                return GpsStatuses.GPS_NO_SATTELITES;
            }
            return status;
        }

        /// <summary>
        /// True when the position moved by at least one map pixel since the last time this
        /// returned true.
        /// </summary>
        public bool needToUpdateCoord(int metersPerPixel)
        {
            Coord coord = getLocationRecord().coord;
            if (coord == null)
            {
                return false;
            }
            if (lastUpdatedCoord != null && lastUpdatedCoord.distance(coord) < Math.Max(metersPerPixel, 1))
            {
                return false;
            }
            lastUpdatedCoord = coord;
            return true;
        }

        public LocationProviderTypes getLocationProviderType()
        {
            return demoMode ? LocationProviderTypes.LOCATION_PROVIDER_DEMO : LocationProviderTypes.LOCATION_PROVIDER_GPS;
        }

        #region Demo

        /// <summary>
        /// Starts a simulated drive from the first route coordinate to the last, moving speed
        /// metres every second. Replaces a running demo; an empty route starts nothing.
        /// </summary>
        public void startDemo(Coord[] route, int speed)
        {
            if (route == null || route.Length == 0)
            {
                return;
            }
            lock (sync)
            {
                endDemo();
                demoRoute = route;
                demoLeg = 0;
                demoLegOffset = 0;
                demoSpeed = speed;
                demoRecord = new LocationRecord(new Coord(route[0]), speed, route.Length > 1 ? route[0].azimuthTo(route[1]) : 0);
                demoMode = true;
                demoTimer = new Timer(new TimerCallback(demoStep), null, DEMO_STEP_MS, DEMO_STEP_MS);
            }
        }

        /// <summary>
        /// Ends the simulated drive; readings come from the GPS again.
        /// </summary>
        public void stopDemo()
        {
            lock (sync)
            {
                endDemo();
            }
        }

        public bool isDemoMode()
        {
            return demoMode;
        }

        /// <summary>
        /// Demo speed in m/s; 0 halts the simulated car.
        /// </summary>
        public void setSpeed(int speed)
        {
            demoSpeed = Math.Max(speed, 0);
        }

        public void increaseDemoRouteSpeed(int supplement)
        {
            setSpeed(demoSpeed + supplement);
        }

        public void decreaseDemoRouteSpeed(int reduction)
        {
            setSpeed(demoSpeed - reduction);
        }

        public int getDemoRouteSpeed()
        {
            return demoSpeed;
        }

        private void endDemo()
        {
            demoMode = false;
            if (demoTimer != null)
            {
                demoTimer.Dispose();
                demoTimer = null;
            }
            demoRoute = null;
        }

        /// <summary>
        /// Timer tick: moves the simulated car one second further along the route. At the last
        /// coordinate it stands still.
        /// </summary>
        private void demoStep(object state)
        {
            lock (sync)
            {
                if (!demoMode)
                {
                    return;
                }
                double step = demoSpeed;
                while (step > 0 && demoLeg < demoRoute.Length - 1)
                {
                    double left = demoRoute[demoLeg].distance(demoRoute[demoLeg + 1]) - demoLegOffset;
                    if (step < left)
                    {
                        demoLegOffset += step;
                        step = 0;
                    }
                    else
                    {
                        step -= left;
                        demoLeg++;
                        demoLegOffset = 0;
                    }
                }
                if (demoLeg >= demoRoute.Length - 1)
                {
                    demoRecord = new LocationRecord(new Coord(demoRoute[demoRoute.Length - 1]), 0, demoRecord.azimuth);
                    return;
                }
                Coord from = demoRoute[demoLeg];
                Coord to = demoRoute[demoLeg + 1];
                double length = from.distance(to);
                double part = length > 0 ? demoLegOffset / length : 0;
                double[] delta = from.distanceByXY(to);
                Coord coord = new Coord(from);
                coord.SetDeltaEast((int)Math.Round(delta[0] * part));
                coord.SetDeltaNorth((int)Math.Round(delta[1] * part));
                demoRecord = new LocationRecord(coord, demoSpeed, from.azimuthTo(to));
            }
        }

        #endregion

        #region GPS reader

        private string getGpsUrl()
        {
            if (owner == null || owner.m_dataManager == null || owner.m_dataManager.userSettings.GpsUrl == null)
            {
                return "";
            }
            return owner.m_dataManager.userSettings.GpsUrl.Trim();
        }

        /// <summary>
        /// Stops the current reader; its thread ends at its next read. Call under sync.
        /// </summary>
        private void closeReader()
        {
            readerToken = null;
            readerThread = null;
            if (readerSource != null)
            {
                readerSource.Dispose();
                readerSource = null;
            }
            nStatus = GpsStatuses.GPS_OFFLINE;
        }

        /// <summary>
        /// Reader thread: opens the GPS, then parses its lines until it is closed or replaced.
        /// A serial port name (one the system lists, or a name that is not a path or file) is
        /// opened as a serial port, anything else (a pty, a file) as a stream.
        /// </summary>
        private void readGps(string url, object token)
        {
            IDisposable source = null;
            try
            {
                Stream stream;
                if (Array.IndexOf(SerialPort.GetPortNames(), url) >= 0 || (url.IndexOf('/') < 0 && !File.Exists(url)))
                {
                    SerialPort port = new SerialPort(url, NMEA_BAUD_RATE);
                    source = port;
                    port.Open();
                    stream = port.BaseStream;
                }
                else
                {
                    stream = new FileStream(url, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    source = stream;
                }
                lock (sync)
                {
                    if (readerToken != token)
                    {
                        source.Dispose();
                        return;
                    }
                    readerSource = source;
                    nStatus = GpsStatuses.GPS_NO_SATTELITES;
                }
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                while (readerToken == token)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        Thread.Sleep(END_OF_FILE_WAIT_MS);
                        continue;
                    }
                    parseSentence(line.Trim(), token);
                }
            }
            catch (Exception)
            {
                // The device could not be opened, went away, or was closed: no GPS.
            }
            lock (sync)
            {
                if (readerToken == token)
                {
                    readerSource = null;
                    nStatus = GpsStatuses.GPS_OFFLINE;
                }
            }
            if (source != null)
            {
                source.Dispose();
            }
        }

        /// <summary>
        /// Parses one NMEA sentence ("$GPRMC,...*hh" or "$GPGGA,...*hh", any talker); sentences
        /// with a wrong checksum or of other types are skipped.
        /// </summary>
        private void parseSentence(string sentence, object token)
        {
            if (!sentence.StartsWith("$"))
            {
                return;
            }
            int star = sentence.IndexOf('*');
            if (star >= 0)
            {
                int checksum = 0;
                for (int i = 1; i < star; i++)
                {
                    checksum ^= sentence[i];
                }
                int expected;
                if (!int.TryParse(sentence.Substring(star + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out expected) || expected != checksum)
                {
                    return;
                }
                sentence = sentence.Substring(0, star);
            }
            string[] fields = sentence.Split(',');
            if (fields[0].Length != 6)
            {
                return;
            }
            string type = fields[0].Substring(3);
            if (type == "RMC" && fields.Length > 8)
            {
                // $GPRMC,time,status A|V,lat,N|S,lon,E|W,speed knots,course degrees,...
                Coord coord = toCoord(fields[3], fields[4], fields[5], fields[6]);
                if (fields[2] != "A" || coord == null)
                {
                    setNoFix(token);
                    return;
                }
                double knots;
                int speed = -1;
                if (double.TryParse(fields[7], NumberStyles.Float, CultureInfo.InvariantCulture, out knots))
                {
                    speed = (int)Math.Round(knots * KNOTS_TO_METERS_PER_SECOND);
                }
                double azimuth = locationRecord.azimuth;
                double course;
                if (speed >= MIN_SPEED_FOR_AZIMUTH_CHANGE_IN_METERS_PER_SECOND && double.TryParse(fields[8], NumberStyles.Float, CultureInfo.InvariantCulture, out course))
                {
                    azimuth = course;
                }
                setFix(new LocationRecord(coord, speed, azimuth), token);
            }
            else if (type == "GGA" && fields.Length > 6)
            {
                // $GPGGA,time,lat,N|S,lon,E|W,fix quality (0 = none),satellites,...
                Coord coord = toCoord(fields[2], fields[3], fields[4], fields[5]);
                if (fields[6] == "0" || fields[6].Length == 0 || coord == null)
                {
                    setNoFix(token);
                    return;
                }
                setFix(new LocationRecord(coord, locationRecord.speed, locationRecord.azimuth), token);
            }
        }

        private void setFix(LocationRecord record, object token)
        {
            lock (sync)
            {
                if (readerToken != token)
                {
                    return;
                }
                locationRecord = record;
                m_gpsPosition = record.coord;
                lastFixTick = Environment.TickCount;
                _timedOut = false;
                nStatus = GpsStatuses.GPS_OK;
            }
        }

        private void setNoFix(object token)
        {
            lock (sync)
            {
                if (readerToken != token)
                {
                    return;
                }
                locationRecord = new LocationRecord(locationRecord.coord, -1, locationRecord.azimuth);
                nStatus = GpsStatuses.GPS_NO_SATTELITES;
            }
        }

        /// <summary>
        /// NMEA latitude "ddmm.mmmm" and longitude "dddmm.mmmm" with hemisphere letters to a UTM
        /// coordinate, converted as the SMS coordinates are. Null when a field is empty or bad.
        /// </summary>
        private static Coord toCoord(string latField, string northSouth, string lonField, string eastWest)
        {
            double latValue;
            double lonValue;
            if (!double.TryParse(latField, NumberStyles.Float, CultureInfo.InvariantCulture, out latValue) ||
                !double.TryParse(lonField, NumberStyles.Float, CultureInfo.InvariantCulture, out lonValue))
            {
                return null;
            }
            double lat = Math.Floor(latValue / 100) + (latValue % 100) / 60;
            double lon = Math.Floor(lonValue / 100) + (lonValue % 100) / 60;
            if (northSouth == "S")
            {
                lat = -lat;
            }
            if (eastWest == "W")
            {
                lon = -lon;
            }
            long[] values = new long[5];
            if (LocationConverter.LL_To_UTM(lon, lat, values, 0) != 0)
            {
                return null;
            }
            Coord coord = new Coord();
            coord.East = (int)values[0];
            coord.North = (int)values[1];
            coord.setZone((byte)values[2]);
            coord.setNorthHalf(values[3] == 1);
            return coord;
        }

        #endregion
    }
}
