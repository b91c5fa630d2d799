// The location server stand-in: RQGO, the address search (geocoding), over data/addresses.txt,
// and the RQII kind "moreinfo" (extra details of a place) over data/moreinfo.txt.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LlpStandIn
{
    /// <summary>
    /// A line of addresses.txt: a street segment whose house numbers run from First to Last,
    /// with the UTM coordinates of the first and the last number.
    /// </summary>
    class AddressSegment
    {
        public string Country;
        public string StateKey;
        public string City;
        public string Street;
        public int First;
        public int Last;
        public double East1;
        public double North1;
        public double East2;
        public double North2;
        public int Zone;
    }

    /// <summary>
    /// One result of an address search: the place and, for a house, its number.
    /// </summary>
    class AddressMatch
    {
        public AddressSegment Place;
        public string Street = "";
        public string House = "";
        public int East;
        public int North;
    }

    partial class LlpServer
    {
        partial void addGeocodeHandlers()
        {
            handlers["RQGO"] = answerGeocode;
            infoHandlers["moreinfo"] = answerMoreInfo;
        }

        /// <summary>
        /// RQGO#1#reqId#prov##grid#datum#0#mini#0#from#to###2#country#stateKey#county#mainCity#city#
        /// street#prefix#suffix#house#zip#0# -> RSGO#1#reqId#mini#2#0#0#total#0#0#n# and the results
        /// from..to (zero-based, inclusive) as addresses with coordinates. No match gives category 0
        /// with the error "nomatch" of geocode.txt; a city text that fits several cities gives the
        /// error "selectcity" followed by those cities as the results.
        /// </summary>
        private string answerGeocode(Exchange ex)
        {
            string[] t = ex.Request.Body;
            string head = "RSGO#1#" + t[2] + "#" + t[8] + "#";
            Dictionary<string, string> texts = readKeyValues(Path.Combine(dataDir, "geocode.txt"));
            string country = t[15];
            string stateKey = t[16];
            string cityText = t[19] != "" ? t[19] : t[18];
            string streetText = t[20];
            int house = leadingNumber(t[23]);
            List<AddressSegment> state = readAddresses().Where(a => a.StateKey.Equals(stateKey, StringComparison.OrdinalIgnoreCase)
                && (country == "" || a.Country.Equals(country, StringComparison.OrdinalIgnoreCase))).ToList();

            List<string> cities = bestMatches(state.Select(a => a.City).Distinct(), cityText)
                .Where(c => streetText == "" || bestMatches(state.Where(a => a.City == c).Select(a => a.Street), streetText).Count > 0)
                .ToList();
            List<AddressMatch> matches = new List<AddressMatch>();
            string error = "";
            if (cityText == "" || cities.Count == 0)
            {
                return head + "0#" + geocodeError(texts, "nomatch");
            }
            if (cities.Count > 1)
            {
                error = geocodeError(texts, "selectcity");
                foreach (string city in cities)
                {
                    List<AddressSegment> inCity = state.Where(a => a.City == city).ToList();
                    AddressMatch m = new AddressMatch { Place = inCity[0] };
                    m.East = (int)Math.Round(inCity.Average(a => (a.East1 + a.East2) / 2));
                    m.North = (int)Math.Round(inCity.Average(a => (a.North1 + a.North2) / 2));
                    matches.Add(m);
                }
            }
            else
            {
                List<AddressSegment> inCity = state.Where(a => a.City == cities[0]).ToList();
                foreach (string street in bestMatches(inCity.Select(a => a.Street).Distinct(), streetText))
                {
                    List<AddressSegment> segments = inCity.Where(a => a.Street == street).ToList();
                    AddressMatch m = new AddressMatch { Street = street };
                    int number = house;
                    AddressSegment at = segments.FirstOrDefault(a => number >= a.First && number <= a.Last);
                    if (at != null)
                    {
                        m.House = number.ToString();
                    }
                    else
                    {
                        // No such house: the middle of the street's numbers stands for the street.
                        number = (segments.Min(a => a.First) + segments.Max(a => a.Last)) / 2;
                        at = segments.FirstOrDefault(a => number >= a.First && number <= a.Last) ?? segments[0];
                        number = Math.Max(at.First, Math.Min(at.Last, number));
                    }
                    double share = at.Last == at.First ? 0 : (double)(number - at.First) / (at.Last - at.First);
                    m.Place = at;
                    m.East = (int)Math.Round(at.East1 + (at.East2 - at.East1) * share);
                    m.North = (int)Math.Round(at.North1 + (at.North2 - at.North1) * share);
                    matches.Add(m);
                }
            }

            int from = Math.Max(0, int.Parse(t[10]));
            int to = Math.Min(matches.Count - 1, int.Parse(t[11]));
            StringBuilder sb = new StringBuilder(head);
            sb.Append(error == "" ? "2#" : "0#" + error);
            sb.Append("0#0#").Append(matches.Count).Append("#0#0#").Append(Math.Max(0, to - from + 1)).Append("#");
            for (int i = from; i <= to; i++)
            {
                AddressMatch m = matches[i];
                sb.Append(enc(m.Place.Country)).Append("#").Append(enc(m.Place.StateKey)).Append("##")
                    .Append(enc(m.Place.City)).Append("##").Append(enc(m.Street)).Append("###")
                    .Append(m.House).Append("##1#")
                    .Append(t[6]).Append("#").Append(t[5]).Append("###")
                    .Append(m.East).Append("#").Append(m.North).Append("#").Append(m.Place.Zone).Append("#0#");
            }
            return sb.ToString();
        }

        /// <summary>
        /// RQII more-info: ...#12##&lt;placeId&gt;#2# (the place id is the third token from the end) ->
        /// RSII#1#reqId#mini#1#0#0#1#1#0#0#0#0# and the place as one item: its name from places.txt,
        /// its details from moreinfo.txt as properties. A place without details gives the error
        /// "nomoreinfo" of geocode.txt.
        /// </summary>
        private string answerMoreInfo(Exchange ex)
        {
            string[] t = ex.Request.Body;
            string id = t[t.Length - 3];
            string head = "RSII#1#" + t[2] + "#" + t[7] + "#";
            string[] details = File.ReadAllLines(Path.Combine(dataDir, "moreinfo.txt"), Encoding.UTF8)
                .Where(l => !l.StartsWith("#")).Select(l => l.Split('^')).FirstOrDefault(f => f[0] == id);
            if (details == null)
            {
                return head + "0#" + geocodeError(readKeyValues(Path.Combine(dataDir, "geocode.txt")), "nomoreinfo");
            }
            // places.txt: provider|id|state|city|street|house|zip|east|north|name|...
            string name = File.ReadAllLines(Path.Combine(dataDir, "places.txt"), Encoding.UTF8)
                .Where(l => !l.StartsWith("#")).Select(l => l.Split('|')).Where(p => p.Length > 9 && p[1] == id)
                .Select(p => p[9]).FirstOrDefault() ?? "";
            StringBuilder sb = new StringBuilder(head + "1#0#0#1#1#0#0#0#0#");
            sb.Append(enc(name)).Append("#0#").Append(enc(id)).Append("#0#########0#").Append(details.Length - 1).Append("#");
            for (int i = 1; i < details.Length; i++)
            {
                int eq = details[i].IndexOf('=');
                sb.Append(enc(details[i].Substring(0, eq))).Append("#").Append(enc(details[i].Substring(eq + 1))).Append("#");
            }
            return sb.Append("####").ToString();
        }

        /// <summary>
        /// The names equal to the text (ignoring case, "str." = "strasse" = "straße"), or else the
        /// names that contain it, sorted. An empty text fits every name.
        /// </summary>
        private static List<string> bestMatches(IEnumerable<string> names, string text)
        {
            string key = placeKey(text);
            List<string> all = names.OrderBy(n => n, StringComparer.Ordinal).ToList();
            List<string> exact = all.Where(n => placeKey(n) == key).ToList();
            return exact.Count > 0 ? exact : all.Where(n => placeKey(n).Contains(key)).ToList();
        }

        private static string placeKey(string name)
        {
            return name.Trim().ToLowerInvariant().Replace("strasse", "straße").Replace("str.", "straße");
        }

        private static int leadingNumber(string text)
        {
            string digits = new string(text.Trim().TakeWhile(char.IsDigit).ToArray());
            return digits == "" ? -1 : int.Parse(digits);
        }

        /// <summary>
        /// The error triple description#major#minor# named name in geocode.txt.
        /// </summary>
        private static string geocodeError(Dictionary<string, string> texts, string name)
        {
            return enc(texts[name + ".description"]) + "#" + texts[name + ".major"] + "#" + texts[name + ".minor"] + "#";
        }

        /// <summary>
        /// Reads data/addresses.txt: country^stateKey^city^street^first^last^east1^north1^east2^north2^zone
        /// lines, '#' comments.
        /// </summary>
        private List<AddressSegment> readAddresses()
        {
            List<AddressSegment> list = new List<AddressSegment>();
            foreach (string line in File.ReadAllLines(Path.Combine(dataDir, "addresses.txt"), Encoding.UTF8))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] f = line.Split('^');
                list.Add(new AddressSegment
                {
                    Country = f[0], StateKey = f[1], City = f[2], Street = f[3],
                    First = int.Parse(f[4]), Last = int.Parse(f[5]),
                    East1 = double.Parse(f[6], CultureInfo.InvariantCulture), North1 = double.Parse(f[7], CultureInfo.InvariantCulture),
                    East2 = double.Parse(f[8], CultureInfo.InvariantCulture), North2 = double.Parse(f[9], CultureInfo.InvariantCulture),
                    Zone = int.Parse(f[10])
                });
            }
            return list;
        }
    }
}
