// The location server stand-in: the weather provider. The forecast (RQII mode 6, "MOS", read by the
// client's code 0 parser as weather items) of the station nearest the asked coordinate, and the
// observation on the map (RQII mode 7, "SYNOP", code 24) of the stations within the asked radius,
// from data/weather.txt.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LlpStandIn
{
    partial class LlpServer
    {
        partial void addWeatherHandlers()
        {
            infoHandlers["forecast"] = answerForecast;
            infoHandlers["synop"] = answerSynop;
        }

        /// <summary>
        /// The stations of data/weather.txt, nearest to the asked coordinate first.
        /// id|name|east|north|icon|temperature|windSpeed|windDirection|forecast
        /// </summary>
        private List<string[]> stationsByDistance(InfoQuery q)
        {
            return readRows("weather.txt").OrderBy(s => q.distanceTo(long.Parse(s[2]), long.Parse(s[3]))).ToList();
        }

        /// <summary>
        /// One item as the client's RSII parsers read it: name#0#id#0#C8, no address (0#), the
        /// properties as key#value pairs, then four empty category fields.
        /// </summary>
        private static string infoItem(InfoQuery q, string[] station, List<string> props)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(enc(station[1])).Append("#0#").Append(station[0]).Append("#0#")
                .Append(q.coordinate(long.Parse(station[2]), long.Parse(station[3])));
            sb.Append("0#").Append(props.Count).Append("#");
            foreach (string prop in props)
            {
                sb.Append(prop).Append("#");
            }
            return sb.Append("####").ToString();
        }

        /// <summary>
        /// Mode 6 (MOS): the forecast days from..to of the station nearest the asked coordinate, one
        /// item a day: DayId (1 = Sunday ... 7, counted from today), Icon, DayTemperatureInCelsius,
        /// NightTemperatureInCelsius. The total is the number of days the station has.
        /// </summary>
        private string answerForecast(Exchange ex)
        {
            InfoQuery q = InfoQuery.parse(ex.Request.Body);
            string[] station = stationsByDistance(q).First();
            string[] days = station[8].Split(',');
            int last = Math.Min(q.To, days.Length - 1);
            StringBuilder sb = new StringBuilder();
            for (int i = q.From; i <= last; i++)
            {
                string[] day = days[i].Split('/');
                int dayId = (int)DateTime.Today.AddDays(i).DayOfWeek + 1;
                sb.Append(infoItem(q, station, new List<string>
                {
                    "DayId#" + dayId, "Icon#" + day[0], "DayTemperatureInCelsius#" + day[1], "NightTemperatureInCelsius#" + day[2]
                }));
            }
            return infoHeader(q, days.Length, Math.Max(0, last - q.From + 1), null) + sb;
        }

        /// <summary>
        /// Mode 7 (SYNOP, code 24): the stations within the asked radius of the coordinate, nearest
        /// first, each with its observation: Icon, TemperatureInCelsius, WindSpeedInKpH and
        /// WindDirection. The client shows the first; with none in the radius it shows no weather.
        /// </summary>
        private string answerSynop(Exchange ex)
        {
            InfoQuery q = InfoQuery.parse(ex.Request.Body);
            List<string[]> stations = stationsByDistance(q)
                .Where(s => q.Radius == 0 || q.distanceTo(long.Parse(s[2]), long.Parse(s[3])) <= q.Radius).ToList();
            int last = Math.Min(q.To, stations.Count - 1);
            StringBuilder sb = new StringBuilder();
            for (int i = q.From; i <= last; i++)
            {
                string[] s = stations[i];
                sb.Append(infoItem(q, s, new List<string>
                {
                    "Icon#" + s[4], "TemperatureInCelsius#" + s[5], "WindSpeedInKpH#" + s[6], "WindDirection#" + s[7]
                }));
            }
            return infoHeader(q, stations.Count, Math.Max(0, last - q.From + 1), null) + sb;
        }
    }
}
