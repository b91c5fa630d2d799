// The location server stand-in: RQRO, the route request, computed over the street network of
// data/streets.txt with the texts of data/directions.txt.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LlpStandIn
{
    /// <summary>
    /// A stretch of street between two points of the network, usable both ways.
    /// </summary>
    class Stretch
    {
        public int A;
        public int B;
        public string Street;
        public double Speed;
        public string Flags;
        public double Length;
    }

    /// <summary>
    /// The street network: points (junctions, street ends and the snapped source and destination)
    /// and the stretches between them.
    /// </summary>
    class StreetNetwork
    {
        public List<double[]> Points = new List<double[]>();
        public List<Stretch> Stretches = new List<Stretch>();
        public Dictionary<string, string> Values = new Dictionary<string, string>();

        public int addPoint(double east, double north)
        {
            Points.Add(new[] { east, north });
            return Points.Count - 1;
        }

        public Stretch addStretch(int a, int b, string street, double speed, string flags)
        {
            Stretch s = new Stretch { A = a, B = b, Street = street, Speed = speed, Flags = flags,
                Length = distance(Points[a], Points[b]) };
            Stretches.Add(s);
            return s;
        }

        public static double distance(double[] p, double[] q)
        {
            return Math.Sqrt((p[0] - q[0]) * (p[0] - q[0]) + (p[1] - q[1]) * (p[1] - q[1]));
        }

        /// <summary>
        /// Degrees clockwise from north of the way from p to q.
        /// </summary>
        public static double bearing(double[] p, double[] q)
        {
            return (Math.Atan2(q[0] - p[0], q[1] - p[1]) * 180 / Math.PI + 360) % 360;
        }
    }

    partial class LlpServer
    {
        partial void addRouteHandlers()
        {
            handlers["RQRO"] = answerRoute;
        }

        /// <summary>
        /// RQRO#1#reqId#prov##grid#datum#routeSession#0##routeType#2#vehicle#measure#3#tollFree#
        /// ferries#restricted#mode#lang#-1#1#azimuth#1#C8(source)1#-1#1#C8(destination), then the
        /// tiles block, the formatted block and the unformatted block (each 0#, or
        /// 1#kind#1##from#to#3#).
        /// Route types 0 shortest, 1 and 2 fastest (3 more for a demo drive); vehicle 1
        /// (pedestrian) walks; a driver's azimuth (not -1) starts the route on the way ahead. The
        /// answer is RSRO with one route: time, distance, its coordinates and the formatted (mode
        /// 1) or driving (mode 0) directions from..to; a later page of formatted directions is sent
        /// as the second routing block (mode 2). No route gives category 0 with the error noroute
        /// of directions.txt; a navigation route (mode 0) for an account without the turn-by-turn
        /// bit (flags % 100, bit 1) gets the error notbt of directions.txt instead.
        /// </summary>
        private string answerRoute(Exchange ex)
        {
            string[] t = ex.Request.Body;
            int routeType = int.Parse(t[10]) % 3;
            bool walking = t[12] == "1";
            bool imperial = t[13] == "1";
            bool avoidTolls = t[15] == "1";
            bool useFerries = t[16] == "1";
            int mode = int.Parse(t[18]);
            int i = 43;
            if (t[i++] == "1" && mode == 0 && t[i] == "1")
            {
                i += 5;
            }
            int[] formatted = directionRange(t, ref i);
            int[] driving = directionRange(t, ref i);

            Dictionary<string, string> texts = readDirectionTexts(t[19]);
            string head = "RSRO#1#" + t[2] + "#" + t[7] + "#";
            // Category 0 with the error of directions.txt under that name.
            Func<string, string> error = name => head + "0#" + enc(texts[name + ".description"]) + "#" + texts[name + ".major"] + "#" + texts[name + ".minor"] + "#";
            if (mode == 0 && int.Parse(ex.Account.Flags) % 100 % 2 == 0)
            {
                return error("notbt");
            }
            Func<Stretch, bool> usable = s => !(s.Flags.Contains("foot") && !walking) && !(s.Flags.Contains("car") && walking)
                && !(s.Flags.Contains("toll") && avoidTolls) && !(s.Flags.Contains("ferry") && !useFerries);
            StreetNetwork net = readStreets();
            // Values of streets.txt; the network is read again for each try below.
            double maxSnap = double.Parse(net.Values["max_snap"], CultureInfo.InvariantCulture);
            double walkingSpeed = double.Parse(net.Values["walking_speed"], CultureInfo.InvariantCulture);
            Func<Stretch, double> seconds = s => s.Length / ((walking ? walkingSpeed : s.Speed) / 3.6);
            int source = -1;
            List<Stretch> path = null;
            // With the driver's heading first (going on the way ahead), then, when that finds no
            // way, leaving in either direction.
            foreach (int heading in new[] { int.Parse(t[22]), -1 }.Distinct())
            {
                net = readStreets();
                source = snap(net, usable, double.Parse(t[28]), double.Parse(t[29]), maxSnap, heading);
                int destination = snap(net, usable, double.Parse(t[39]), double.Parse(t[40]), maxSnap, -1);
                path = source < 0 || destination < 0 ? null
                    : shortestPath(net, usable, source, destination, routeType == 0 || walking ? (s => s.Length) : seconds);
                if (path != null)
                {
                    break;
                }
            }
            if (path == null)
            {
                return error("noroute");
            }

            List<int> points = new List<int> { source };
            foreach (Stretch s in path)
            {
                points.Add(s.A == points[points.Count - 1] ? s.B : s.A);
            }
            List<Direction> directions = buildDirections(net, path, points, texts, seconds, imperial);
            List<Direction> lines = new List<Direction>();
            foreach (Direction d in directions)
            {
                lines.Add(d);
                lines.AddRange(d.Crossings);
            }
            int totalSeconds = (int)Math.Round(path.Sum(seconds));
            string kilometres = (path.Sum(s => s.Length) / 1000).ToString("0.00", CultureInfo.InvariantCulture);
            List<Direction> formattedPage = page(lines, formatted);

            StringBuilder sb = new StringBuilder(head + "1#");
            sb.Append(string.Concat(Enumerable.Repeat("0#", 12))).Append(t[2]).Append("#");
            if (mode == 1 && formatted[0] > 0)
            {
                sb.Append("2#").Append(string.Concat(Enumerable.Repeat("0#", 7)));
            }
            else
            {
                sb.Append("1#").Append(totalSeconds).Append("#").Append(kilometres).Append("#0#").Append(lines.Count)
                    .Append("#0#").Append(formattedPage.Count).Append("#0#");
            }
            sb.Append("0#0#");
            sb.Append(coordinateList(net, points));
            sb.Append(formattedPage.Count).Append("#");
            foreach (Direction d in formattedPage)
            {
                sb.Append(enc(d.Text)).Append("#").Append(d.Point).Append("#0#0#0#0#0#0#").Append(topology(d))
                    .Append(d.Level).Append("#0#0#0#").Append(d.Code).Append("#0#0#0#");
            }
            List<Direction> drivingPage = page(directions, driving);
            sb.Append(drivingPage.Count).Append("#");
            foreach (Direction d in drivingPage)
            {
                sb.Append("0#").Append(d.Point).Append("#0#0#0#").Append(d.Seconds).Append("#1#0#").Append(enc(net.Values["country"]))
                    .Append("#0#0#0#").Append(enc(d.Street)).Append("###0#0#0#0#").Append(topology(d))
                    .Append("0#0#0#").Append(d.Metres).Append("#").Append(d.Code).Append("#0#").Append(d.Speed).Append("#0#");
            }
            return sb.ToString();
        }

        /// <summary>
        /// One direction of the answer: a manoeuvre (level 1, with the crossings after it) or a
        /// crossing (level 2), at route point Point.
        /// </summary>
        class Direction
        {
            public int Code;
            public int Level = 1;
            public int Point;
            public string Street = "";
            public string Text;
            public int Metres;
            public int Seconds;
            public int Speed;
            public List<int> Angles;
            public int Exit;
            public List<Direction> Crossings = new List<Direction>();
        }

        /// <summary>
        /// A requested block 1#kind#1##from#to#3# as {from, to}; a block 0# asks for none.
        /// </summary>
        private static int[] directionRange(string[] t, ref int i)
        {
            if (t[i] == "1")
            {
                int[] range = { int.Parse(t[i + 4]), int.Parse(t[i + 5]) };
                i += 7;
                return range;
            }
            i++;
            return new[] { 0, -1 };
        }

        private static List<Direction> page(List<Direction> all, int[] range)
        {
            return all.Skip(range[0]).Take(Math.Max(0, Math.Min(range[1], all.Count - 1) - range[0] + 1)).ToList();
        }

        private StreetNetwork readStreets()
        {
            StreetNetwork net = new StreetNetwork();
            Dictionary<string, int> ids = new Dictionary<string, int>();
            foreach (string line in File.ReadAllLines(Path.Combine(dataDir, "streets.txt"), Encoding.UTF8))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq);
                string[] f = line.Substring(eq + 1).Split('^');
                if (key == "node")
                {
                    ids[f[0]] = net.addPoint(double.Parse(f[1]), double.Parse(f[2]));
                }
                else if (key == "street")
                {
                    for (int k = 4; k < f.Length; k++)
                    {
                        net.addStretch(ids[f[k - 1]], ids[f[k]], f[0], double.Parse(f[1], CultureInfo.InvariantCulture), f[2]);
                    }
                }
                else
                {
                    net.Values[key] = line.Substring(eq + 1);
                }
            }
            return net;
        }

        /// <summary>
        /// The texts of directions_&lt;lang&gt;.txt, or of directions.txt when there is none for the
        /// language; the turn lines are kept as turn0, turn1 ... in file order.
        /// </summary>
        private Dictionary<string, string> readDirectionTexts(string lang)
        {
            string file = Path.Combine(dataDir, "directions_" + lang + ".txt");
            file = File.Exists(file) && !lang.Contains("..") ? file : Path.Combine(dataDir, "directions.txt");
            Dictionary<string, string> texts = readKeyValues(file);
            int n = 0;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8).Where(l => l.StartsWith("turn=")))
            {
                texts["turn" + n++] = line.Substring("turn=".Length);
            }
            return texts;
        }

        /// <summary>
        /// Puts a place on the nearest usable stretch: a new point at the foot of the perpendicular
        /// splits it in two (a foot on an end of the stretch is that end). With a heading (degrees,
        /// -1 for none), as a driver sends it, only the part ahead of the driver is kept: the point
        /// leads on towards that end alone. -1 when no usable stretch is within maxSnap metres.
        /// </summary>
        private static int snap(StreetNetwork net, Func<Stretch, bool> usable, double east, double north, double maxSnap, int heading)
        {
            Stretch best = null;
            double[] bestFoot = null;
            double bestDistance = maxSnap;
            double[] p = { east, north };
            foreach (Stretch s in net.Stretches.Where(usable))
            {
                double[] a = net.Points[s.A];
                double[] b = net.Points[s.B];
                double f = ((p[0] - a[0]) * (b[0] - a[0]) + (p[1] - a[1]) * (b[1] - a[1])) / (s.Length * s.Length);
                f = Math.Max(0, Math.Min(1, f));
                double[] foot = { Math.Round(a[0] + f * (b[0] - a[0])), Math.Round(a[1] + f * (b[1] - a[1])) };
                double d = StreetNetwork.distance(p, foot);
                if (d <= bestDistance)
                {
                    best = s;
                    bestFoot = foot;
                    bestDistance = d;
                }
            }
            if (best == null)
            {
                return -1;
            }
            foreach (int end in new[] { best.A, best.B })
            {
                if (StreetNetwork.distance(net.Points[end], bestFoot) < 1)
                {
                    return end;
                }
            }
            int point = net.addPoint(bestFoot[0], bestFoot[1]);
            net.Stretches.Remove(best);
            foreach (int end in new[] { best.A, best.B })
            {
                double turn = Math.Abs(StreetNetwork.bearing(bestFoot, net.Points[end]) - heading) % 360;
                if (heading < 0 || Math.Min(turn, 360 - turn) < 90)
                {
                    net.addStretch(point, end, best.Street, best.Speed, best.Flags);
                }
            }
            return point;
        }

        /// <summary>
        /// Dijkstra over the usable stretches by the given cost; the stretches from source to
        /// destination in order, or null when there is no way.
        /// </summary>
        private static List<Stretch> shortestPath(StreetNetwork net, Func<Stretch, bool> usable, int source, int destination, Func<Stretch, double> cost)
        {
            int n = net.Points.Count;
            double[] best = Enumerable.Repeat(double.MaxValue, n).ToArray();
            Stretch[] via = new Stretch[n];
            bool[] done = new bool[n];
            best[source] = 0;
            List<Stretch> stretches = net.Stretches.Where(usable).ToList();
            while (true)
            {
                int u = -1;
                for (int k = 0; k < n; k++)
                {
                    if (!done[k] && best[k] < double.MaxValue && (u < 0 || best[k] < best[u]))
                    {
                        u = k;
                    }
                }
                if (u < 0)
                {
                    return null;
                }
                if (u == destination)
                {
                    break;
                }
                done[u] = true;
                foreach (Stretch s in stretches.Where(s => s.A == u || s.B == u))
                {
                    int v = s.A == u ? s.B : s.A;
                    if (best[u] + cost(s) < best[v])
                    {
                        best[v] = best[u] + cost(s);
                        via[v] = s;
                    }
                }
            }
            List<Stretch> path = new List<Stretch>();
            for (int v = destination; v != source; v = via[v].A == v ? via[v].B : via[v].A)
            {
                path.Insert(0, via[v]);
            }
            return path;
        }

        /// <summary>
        /// The manoeuvres along the path: the start, a turn wherever the street changes (its code
        /// from the turn's angle, or boarding / leaving a ferry), and the arrival. Each one has the
        /// length and time of the stretch up to the next one, and the streets crossed on the way.
        /// </summary>
        private List<Direction> buildDirections(StreetNetwork net, List<Stretch> path, List<int> points,
            Dictionary<string, string> texts, Func<Stretch, double> seconds, bool imperial)
        {
            List<Direction> list = new List<Direction>();
            Direction current = null;
            for (int k = 0; k < path.Count; k++)
            {
                Stretch s = path[k];
                if (current == null || s.Street != path[k - 1].Street)
                {
                    current = new Direction { Point = k, Street = s.Street, Speed = (int)s.Speed, Code = 1 };
                    if (k > 0)
                    {
                        junction(net, current, points[k - 1], points[k], points[k + 1]);
                        current.Code = s.Flags.Contains("ferry") ? 21 : path[k - 1].Flags.Contains("ferry") ? 22 : turnCode(texts, current.Angles[current.Exit - 1]);
                    }
                    list.Add(current);
                }
                else
                {
                    string crossed = string.Join(", ", net.Stretches.Where(o => (o.A == points[k] || o.B == points[k]) && o.Street != s.Street)
                        .Select(o => o.Street).Distinct());
                    if (crossed != "")
                    {
                        Direction crossing = new Direction { Code = 4, Level = 2, Point = k, Street = crossed,
                            Text = texts["text.cross"].Replace("{street}", crossed) };
                        junction(net, crossing, points[k - 1], points[k], points[k + 1]);
                        current.Crossings.Add(crossing);
                    }
                }
                current.Metres += (int)Math.Round(s.Length);
                current.Seconds += (int)Math.Round(seconds(s));
            }
            foreach (Direction d in list)
            {
                d.Text = texts["text." + d.Code].Replace("{street}", d.Street).Replace("{distance}", distanceText(texts, d.Metres, imperial));
            }
            list.Add(new Direction { Code = 100, Point = path.Count, Text = texts["text.100"] });
            return list;
        }

        /// <summary>
        /// The roads leaving the junction at point "at" when coming from point "from": their angles
        /// clockwise from straight ahead, in order, and which of them (counted from 1) goes on to
        /// point "to".
        /// </summary>
        private static void junction(StreetNetwork net, Direction d, int from, int at, int to)
        {
            double heading = StreetNetwork.bearing(net.Points[from], net.Points[at]);
            List<int[]> roads = new List<int[]>();
            foreach (Stretch o in net.Stretches.Where(o => (o.A == at || o.B == at) && o.A != from && o.B != from))
            {
                int other = o.A == at ? o.B : o.A;
                int angle = (int)Math.Round((StreetNetwork.bearing(net.Points[at], net.Points[other]) - heading + 360) % 360);
                roads.Add(new[] { angle, other == to ? 1 : 0 });
            }
            roads.Sort((x, y) => x[0].CompareTo(y[0]));
            d.Angles = roads.Select(r => r[0]).ToList();
            d.Exit = roads.FindIndex(r => r[1] == 1) + 1;
        }

        /// <summary>
        /// The direction code of the first turn line whose angle range holds the angle.
        /// </summary>
        private static int turnCode(Dictionary<string, string> texts, int angle)
        {
            for (int n = 0; texts.ContainsKey("turn" + n); n++)
            {
                int[] f = texts["turn" + n].Split('^').Select(int.Parse).ToArray();
                if (angle >= f[1] && angle <= f[2])
                {
                    return f[0];
                }
            }
            throw new InvalidDataException("directions.txt has no turn line for the angle " + angle);
        }

        private static string distanceText(Dictionary<string, string> texts, int metres, bool imperial)
        {
            double value = imperial ? metres / 0.3048 : metres;
            bool big = imperial ? value >= 5280 : value >= 1000;
            string unit = imperial ? (big ? "mi" : "ft") : (big ? "km" : "m");
            string number = big ? (value / (imperial ? 5280 : 1000)).ToString("0.0", CultureInfo.InvariantCulture) : ((int)value).ToString();
            return texts["distance." + unit].Replace("{0}", number);
        }

        /// <summary>
        /// The junction of a direction as the client reads it: 1#roads#exit#0#1#roads#(1#angle#)*,
        /// or 0# for none (start and arrival).
        /// </summary>
        private static string topology(Direction d)
        {
            if (d.Angles == null)
            {
                return "0#";
            }
            return "1#" + d.Angles.Count + "#" + d.Exit + "#0#1#" + d.Angles.Count + "#" + string.Concat(d.Angles.Select(a => "1#" + a + "#"));
        }

        /// <summary>
        /// The route points as CordListParser reads them: count#0#0#1#zone#0#0#groups#, then per
        /// run of points in one square kilometre x0#y0#n# and 3 bytes a point (east and north
        /// within the square, (de &lt;&lt; 1) | (dn &lt;&lt; 13) little-endian), a pad byte when n is odd
        /// and '#'; a last '#' ends the list.
        /// </summary>
        private string coordinateList(StreetNetwork net, List<int> points)
        {
            List<List<int[]>> runs = new List<List<int[]>>();
            foreach (int p in points)
            {
                int[] c = { (int)net.Points[p][0], (int)net.Points[p][1] };
                List<int[]> last = runs.Count > 0 ? runs[runs.Count - 1] : null;
                if (last == null || last[0][0] / 1000 != c[0] / 1000 || last[0][1] / 1000 != c[1] / 1000)
                {
                    runs.Add(last = new List<int[]>());
                }
                last.Add(c);
            }
            StringBuilder sb = new StringBuilder(points.Count + "#0#0#1#" + net.Values["zone"] + "#0#0#" + runs.Count + "#");
            foreach (List<int[]> run in runs)
            {
                List<byte> bytes = new List<byte>();
                foreach (int[] c in run)
                {
                    int v = ((c[0] % 1000) << 1) | ((c[1] % 1000) << 13);
                    bytes.AddRange(new[] { (byte)v, (byte)(v >> 8), (byte)(v >> 16) });
                }
                if (run.Count % 2 == 1)
                {
                    bytes.Add(0);
                }
                sb.Append(run[0][0] / 1000).Append("#").Append(run[0][1] / 1000).Append("#").Append(run.Count).Append("#")
                    .Append(binary(bytes.ToArray())).Append("#");
            }
            return sb.Append("#").ToString();
        }
    }
}
