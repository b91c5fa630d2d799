// The location server stand-in: the speed-trap provider. The cameras of data/speedtraps.txt within
// the asked radius of a coordinate (RQII codes 36 and 37, read by the client's speed-trap parser),
// and the camera reports of the shortcut menu (RQII code 39, ScreenManagerHelper.sendRadarCameraReport),
// which are appended to data/reports.txt.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LlpStandIn
{
    partial class LlpServer
    {
        partial void addSpeedTrapHandlers()
        {
            infoHandlers["speedtraps"] = answerSpeedTraps;
        }

        /// <summary>
        /// Both go to the speed-trap provider around a coordinate (1#radius#1#C8). A report carries
        /// the camera in the category fields (major#minor#subminor# at 29: kind F fixed, M mobile or
        /// C cleared, direction Forward or Backward, the reporter's heading); a read has none.
        /// </summary>
        private string answerSpeedTraps(Exchange ex)
        {
            InfoQuery q = InfoQuery.parse(ex.Request.Body);
            return q.CategoryName != "" ? answerCameraReport(ex, q) : answerCameras(q);
        }

        /// <summary>
        /// The cameras within the radius, nearest first, items from..to: id#0#id#0#C8#0# then the
        /// properties Azimuth (-1 = every heading) and Type, and four empty fields.
        /// id|kind|east|north|azimuth|place
        /// </summary>
        private string answerCameras(InfoQuery q)
        {
            List<string[]> cameras = readRows("speedtraps.txt")
                .Where(c => q.distanceTo(long.Parse(c[2]), long.Parse(c[3])) <= q.Radius)
                .OrderBy(c => q.distanceTo(long.Parse(c[2]), long.Parse(c[3]))).ToList();
            int last = Math.Min(q.To, cameras.Count - 1);
            StringBuilder sb = new StringBuilder();
            for (int i = q.From; i <= last; i++)
            {
                string[] c = cameras[i];
                sb.Append(enc(c[5])).Append("#0#").Append(c[0]).Append("#0#").Append(q.coordinate(long.Parse(c[2]), long.Parse(c[3])));
                sb.Append("0#2#Azimuth#").Append(c[4]).Append("#Type#").Append(c[1]).Append("#####");
            }
            return infoHeader(q, cameras.Count, Math.Max(0, last - q.From + 1), null) + sb;
        }

        /// <summary>
        /// Stores the report as a line of data/reports.txt ("time user camera kind direction heading
        /// east north zone") and accepts it with an answer of no items.
        /// </summary>
        private string answerCameraReport(Exchange ex, InfoQuery q)
        {
            string[] t = ex.Request.Body;
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(dataDir, "reports.txt"),
                    DateTime.Now.ToString("s") + " " + ex.User + " camera " + q.CategoryName + " " + t[30] + " " + t[31]
                    + " " + q.East + " " + q.North + " " + q.Zone + "\n", new UTF8Encoding(false));
            }
            return infoHeader(q, 0, 0, null);
        }
    }
}
