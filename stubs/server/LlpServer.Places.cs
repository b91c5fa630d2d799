// The location server stand-in: the RQII search for places, business and people listings (answered
// as the client's code 0 parser reads them), the categories of a provider and state (code 26), and
// a plain ad service: the ads (code 34) and the sponsor (code 33) of its data files near the asked
// coordinate. Their images and media are files of data/images/ads, fetched by GET /images/ads/...

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LlpStandIn
{
    /// <summary>
    /// The parts of an RQII body (LLPManager.addPoiRequest / addCategoryRequest) the answers use.
    /// </summary>
    class InfoQuery
    {
        public string RequestId;
        public string Provider;
        public string Grid;
        public string Datum;
        public string MiniSession;
        public int From;
        public int To;
        /// <summary>
        /// The address fields country, stateKey, county, mainCity, city ... zip; empty for a
        /// search around a coordinate.
        /// </summary>
        public string[] Address = new string[10];
        public bool HasCoordinate;
        public long East;
        public long North;
        public string Zone = "";
        /// <summary>
        /// Radius in metres; 0 = no limit.
        /// </summary>
        public long Radius;
        public string CategoryName = "";
        public string CategoryKey = "";
        public string Text = "";

        /// <summary>
        /// RQII#1#reqId#prov##grid#datum#mini#0#from#to#1#0###1# then the location (1#radius#1#C8, or
        /// 2# and ten address fields with a coordinate flag and C8), 0#1#, the category
        /// (major#minor#subminor#typeId# or 0#) and the text. A category request (from -1) has the
        /// state key at 13 and the category text at 14.
        /// </summary>
        public static InfoQuery parse(string[] t)
        {
            InfoQuery q = new InfoQuery { RequestId = t[2], Provider = t[3], Grid = t[5], Datum = t[6], MiniSession = t[7] };
            q.From = int.Parse(t[9]);
            q.To = int.Parse(t[10]);
            for (int j = 0; j < q.Address.Length; j++)
            {
                q.Address[j] = "";
            }
            if (q.From < 0)
            {
                q.Address[1] = t[13];
                q.Text = t[14];
                return q;
            }
            int i = 17;
            if (t[16] == "1")
            {
                long.TryParse(t[17], out q.Radius);
                i = q.readCoordinate(t, 19);
            }
            else
            {
                Array.Copy(t, 17, q.Address, 0, 10);
                i = t[27] == "1" ? q.readCoordinate(t, 28) : 28;
            }
            i += 2;
            if (t[i] == "0")
            {
                i++;
            }
            else
            {
                q.CategoryName = t[i];
                q.CategoryKey = t[i + 3];
                i += 4;
            }
            q.Text = t[i];
            return q;
        }

        /// <summary>
        /// C8 = datum#grid#name#desc#east#north#zone#half# at i; returns the index after it.
        /// </summary>
        private int readCoordinate(string[] t, int i)
        {
            HasCoordinate = true;
            East = long.Parse(t[i + 4]);
            North = long.Parse(t[i + 5]);
            Zone = t[i + 6];
            return i + 8;
        }

        /// <summary>
        /// Metres from the asked coordinate to a point of UTM zone 33 north; MaxValue for a query
        /// in another zone.
        /// </summary>
        public double distanceTo(long east, long north)
        {
            if (Zone != "33")
            {
                return double.MaxValue;
            }
            return Math.Sqrt((double)(east - East) * (east - East) + (double)(north - North) * (north - North));
        }

        /// <summary>
        /// C8 of a point of UTM zone 33 north, in the grid and datum of the request.
        /// </summary>
        public string coordinate(long east, long north)
        {
            return Datum + "#" + Grid + "###" + east + "#" + north + "#33#0#";
        }
    }

    partial class LlpServer
    {
        partial void addPlacesHandlers()
        {
            infoHandlers["places"] = answerPlaces;
            infoHandlers["category"] = answerCategories;
            infoHandlers["ads"] = answerAds;
            infoHandlers["sponsorship"] = answerSponsorship;
        }

        /// <summary>
        /// The lines of a '|' data file, comments and key=value lines left out, split into columns.
        /// {port} is replaced by this server's port.
        /// </summary>
        private List<string[]> readRows(string name)
        {
            List<string[]> rows = new List<string[]>();
            foreach (string line in File.ReadAllLines(Path.Combine(dataDir, name), Encoding.UTF8))
            {
                if (!line.StartsWith("#") && line.Contains("|"))
                {
                    rows.Add(line.Replace("{port}", port.ToString()).Split('|'));
                }
            }
            return rows;
        }

        /// <summary>
        /// RSII header: x#respId#mini#1#x#x#total#n# then (maxOnScreen#x# for ads, x#x# otherwise)
        /// and x#x#.
        /// </summary>
        private static string infoHeader(InfoQuery q, int total, int n, string maxOnScreen)
        {
            return "RSII#0#" + q.RequestId + "#" + q.MiniSession + "#1#0#0#" + total + "#" + n + "#"
                + (maxOnScreen ?? "0") + "#0#0#0#";
        }

        // ---------------------------------------------------------------- places and listings

        /// <summary>
        /// The places of the asked provider (data/places.txt) that match the query: within the radius
        /// of the coordinate (nearest first) or in the state and city asked (by name), of the
        /// category asked, and whose name, keywords or category hold the text (or whose phone holds
        /// its digits). Items from..to of them, with the total.
        /// </summary>
        private string answerPlaces(Exchange ex)
        {
            InfoQuery q = InfoQuery.parse(ex.Request.Body);
            // provider|id|state|city|street|house|zip|east|north|name|typeId|major|minor|subminor|phone|url|keywords
            IEnumerable<string[]> found = readRows("places.txt").Where(p => p[0] == q.Provider);
            if (q.HasCoordinate)
            {
                found = found.Where(p => q.Radius == 0 || q.distanceTo(long.Parse(p[7]), long.Parse(p[8])) <= q.Radius)
                    .OrderBy(p => q.distanceTo(long.Parse(p[7]), long.Parse(p[8])));
            }
            else
            {
                string city = q.Address[3] != "" ? q.Address[3] : q.Address[4];
                found = found.Where(p => (q.Address[1] == "" || p[2] == q.Address[1]) && (city == "" || same(p[3], city)))
                    .OrderBy(p => p[9], StringComparer.OrdinalIgnoreCase);
            }
            List<string[]> places = found.Where(p => inCategory(p, q) && holdsText(p, q.Text)).ToList();
            // Places with details in moreinfo.txt (LlpServer.Geocode.cs) offer "more info".
            string moreInfo = Path.Combine(dataDir, "moreinfo.txt");
            HashSet<string> detailed = new HashSet<string>(File.Exists(moreInfo)
                ? File.ReadAllLines(moreInfo, Encoding.UTF8).Where(l => !l.StartsWith("#")).Select(l => l.Split('^')[0]) : new string[0]);
            int last = Math.Min(q.To, places.Count - 1);
            StringBuilder sb = new StringBuilder();
            for (int i = q.From; i <= last; i++)
            {
                string[] p = places[i];
                List<string> props = new List<string>();
                if (p[14] != "")
                {
                    props.Add("Phone#" + enc(p[14]));
                }
                if (p[15] != "")
                {
                    props.Add("URL#" + enc(p[15]));
                }
                if (detailed.Contains(p[1]))
                {
                    props.Add("ExtraDataAvailable#1");
                }
                sb.Append(enc(p[9])).Append("#0#").Append(p[1]).Append("#0#").Append(q.coordinate(long.Parse(p[7]), long.Parse(p[8])));
                sb.Append("1#").Append(enc(countryOf(p[2]))).Append("#").Append(p[2]).Append("##").Append(enc(p[3])).Append("##").Append(enc(p[4])).Append("###")
                    .Append(enc(p[5])).Append("#").Append(p[6]).Append("#0#");
                sb.Append(props.Count).Append("#");
                foreach (string prop in props)
                {
                    sb.Append(prop).Append("#");
                }
                sb.Append(enc(p[11])).Append("#").Append(enc(p[12])).Append("#").Append(enc(p[13])).Append("#").Append(p[10]).Append("#");
            }
            return infoHeader(q, places.Count, Math.Max(0, last - q.From + 1), null) + sb;
        }

        /// <summary>
        /// The country of a state key, from the countries of resource 3 (country^state^stateKey^...).
        /// </summary>
        private string countryOf(string stateKey)
        {
            return resource(3, "COUNTRIES").Split('\n').Select(l => l.Split('^')).Where(c => c.Length > 2 && c[2] == stateKey)
                .Select(c => c[0]).FirstOrDefault() ?? "";
        }

        private static bool same(string a, string b)
        {
            return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool contains(string value, string part)
        {
            return value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The category key (typeId) must match when sent; otherwise the category name must be part
        /// of the major, minor or subminor.
        /// </summary>
        private static bool inCategory(string[] p, InfoQuery q)
        {
            if (q.CategoryKey != "")
            {
                return p[10] == q.CategoryKey;
            }
            return q.CategoryName == "" || contains(p[11] + " " + p[12] + " " + p[13], q.CategoryName);
        }

        /// <summary>
        /// An empty text matches all; otherwise the name, keywords or category must hold it, or the
        /// phone its digits.
        /// </summary>
        private static bool holdsText(string[] p, string text)
        {
            if (text.Trim() == "")
            {
                return true;
            }
            // A national number ("030 ...") is matched without its leading zeros, as in "+49 30 ...".
            string digits = new string(text.Where(char.IsDigit).ToArray()).TrimStart('0');
            return contains(p[9] + " " + p[16] + " " + p[11] + " " + p[12] + " " + p[13], text.Trim())
                || (digits != "" && new string(p[14].Where(char.IsDigit).ToArray()).Contains(digits));
        }

        /// <summary>
        /// Code 26: the categories of the provider's places in the asked state whose major, minor or
        /// subminor holds the asked text, as typeId#major#nMinors# and per minor minor#nSub#sub#...
        /// </summary>
        private string answerCategories(Exchange ex)
        {
            InfoQuery q = InfoQuery.parse(ex.Request.Body);
            var majors = readRows("places.txt")
                .Where(p => p[0] == q.Provider && p[2] == q.Address[1] && p[10] != "" && contains(p[11] + " " + p[12] + " " + p[13], q.Text.Trim()))
                .GroupBy(p => p[10] + "|" + p[11]).ToList();
            StringBuilder sb = new StringBuilder("RSII#0#" + q.RequestId + "#" + q.MiniSession + "#1#0#0#" + majors.Count + "#");
            foreach (var major in majors)
            {
                var minors = major.Where(p => p[12] != "").GroupBy(p => p[12]).ToList();
                sb.Append(major.First()[10]).Append("#").Append(enc(major.First()[11])).Append("#").Append(minors.Count).Append("#");
                foreach (var minor in minors)
                {
                    List<string> subs = minor.Select(p => p[13]).Where(s => s != "").Distinct().ToList();
                    sb.Append(enc(minor.Key)).Append("#").Append(subs.Count).Append("#");
                    foreach (string sub in subs)
                    {
                        sb.Append(enc(sub)).Append("#");
                    }
                }
            }
            return sb.ToString();
        }

        // ---------------------------------------------------------------- the ad service

        /// <summary>
        /// Code 34: the ads of data/ads.txt with a branch within their reach of the asked coordinate,
        /// nearest first, up to the count asked (to + 1). Per ad: type#x#adId#x#C8(first branch)#x#
        /// then its properties (texts, durations, image URL, branches, phone/url/video/audio as
        /// ExtraData) and x#x#x#x#.
        /// </summary>
        private string answerAds(Exchange ex)
        {
            InfoQuery q = InfoQuery.parse(ex.Request.Body);
            // id|type|reach|text|description|minDisplaySec|maxDisplayTimes|timeToLiveSec|image|phone|url|video|audio|branches
            List<string[]> ads = readRows("ads.txt")
                .Select(a => new { Ad = a, Distance = branches(a[13]).Min(b => q.distanceTo(b[0], b[1])) })
                .Where(a => a.Distance <= long.Parse(a.Ad[2]))
                .OrderBy(a => a.Distance).Select(a => a.Ad).Take(q.To + 1).ToList();
            Dictionary<string, string> settings = readKeyValues(Path.Combine(dataDir, "ads.txt"));
            StringBuilder sb = new StringBuilder(infoHeader(q, ads.Count, ads.Count, settings["max_on_screen"]));
            foreach (string[] a in ads)
            {
                List<long[]> at = branches(a[13]);
                List<string> props = new List<string>
                {
                    "AdditionalText#" + enc(a[3]), "AdDescription#" + enc(a[4]), "MinDisplayDuration#" + a[5],
                    "MaxDisplayTimes#" + a[6], "AdTimeToLive #" + a[7], "Num_Branches#" + at.Count
                };
                if (a[8] != "")
                {
                    props.Add("Ad_Image_URL#" + enc(a[8]));
                }
                for (int i = 1; i < at.Count; i++)
                {
                    props.Add("Branch_UTM_" + i + "#" + at[i][1] + "," + at[i][0] + ",33,1");
                }
                string[] extraTypes = { "phone", "url", "video/3gp", "audio/amr" };
                string[] extraKeys = { "ExtraDataPhone", "ExtraDataURL", "ExtraDataURL", "ExtraDataURL" };
                for (int i = 0; i < extraTypes.Length; i++)
                {
                    if (a[9 + i] != "")
                    {
                        props.Add("ExtraDataType_" + (i + 1) + "#" + extraTypes[i]);
                        props.Add(extraKeys[i] + "_" + (i + 1) + "#" + enc(a[9 + i]));
                    }
                }
                sb.Append(a[1]).Append("#0#").Append(a[0]).Append("#0#").Append(q.coordinate(at[0][0], at[0][1]));
                sb.Append("0#").Append(props.Count).Append("#");
                foreach (string prop in props)
                {
                    sb.Append(prop).Append("#");
                }
                sb.Append("0#0#0#0#");
            }
            return sb.ToString();
        }

        /// <summary>
        /// "east north;east north..." as [east, north] pairs.
        /// </summary>
        private static List<long[]> branches(string column)
        {
            return column.Split(';').Select(b => b.Split(' ').Select(long.Parse).ToArray()).ToList();
        }

        /// <summary>
        /// Code 33: the nearest sponsor of data/sponsors.txt whose reach covers the asked coordinate:
        /// x#x#sponsorId#x#C8#x# and its properties (name, message, phone, URL, logos, video, sound)
        /// then x#x#x#x#. With none in reach, an RSII error (no description).
        /// </summary>
        private string answerSponsorship(Exchange ex)
        {
            InfoQuery q = InfoQuery.parse(ex.Request.Body);
            // id|east|north|reach|name|message|phone|url|portraitImage|landscapeImage|video|audio
            string[] s = readRows("sponsors.txt")
                .Where(r => q.distanceTo(long.Parse(r[1]), long.Parse(r[2])) <= long.Parse(r[3]))
                .OrderBy(r => q.distanceTo(long.Parse(r[1]), long.Parse(r[2]))).FirstOrDefault();
            if (s == null)
            {
                return "RSII#0#" + q.RequestId + "#" + q.MiniSession + "#0##0#0#";
            }
            string[] keys = { "Sponsor_Name", "Sponsor_Message", "Sponsor_Phone_Number", "Sponsor_Clickthrough_URL",
                "Sponsor_Image_URL", "Sponsor_Landscape_Image_URL", "Sponsor_Video_URL", "Sponsor_Sound_URL" };
            List<string> props = new List<string>();
            for (int i = 0; i < keys.Length; i++)
            {
                if (s[4 + i] != "")
                {
                    props.Add(keys[i] + "#" + enc(s[4 + i]));
                }
            }
            StringBuilder sb = new StringBuilder(infoHeader(q, 1, 1, null));
            sb.Append("0#0#").Append(s[0]).Append("#0#").Append(q.coordinate(long.Parse(s[1]), long.Parse(s[2])));
            sb.Append("0#").Append(props.Count).Append("#");
            foreach (string prop in props)
            {
                sb.Append(prop).Append("#");
            }
            return sb.Append("0#0#0#0#").ToString();
        }
    }
}
