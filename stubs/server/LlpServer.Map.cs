// The location server stand-in: RQMA, the map pages. Drawing a map is a renderer's work, so each
// page image is a plain stand-in of one colour per map type; the rest of the reply is computed from
// the request (see data/map.txt).

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LlpStandIn
{
    partial class LlpServer
    {
        /// <summary>
        /// Tokens of one page in an RQMA body (LLPManager.buildOneMapRequest).
        /// </summary>
        private const int MAP_REQUEST_TOKENS = 27;

        /// <summary>
        /// Grid of longitude and latitude in micro-degrees; 0 is UTM in metres.
        /// </summary>
        private const string GEO_GRID = "5";

        /// <summary>
        /// Micro-degrees of a metre along a great circle of the WGS84 equator.
        /// </summary>
        private static readonly double MICRO_DEGREES_PER_METRE = 1e6 * 360 / (2 * Math.PI * 6378137.0);

        partial void addMapHandlers()
        {
            handlers["RQMA"] = answerMap;
        }

        /// <summary>
        /// RQMA#n# then n pages of reqId#prov##grid#datum#1#datum#grid###east#north#zone#half#width#
        /// height#scale#mapType#format#depth##quality#fineTune#route#0#0#FINE# -> RSMA#n# and per page
        /// reqId#1#center#1#topLeft#0#0#scale#mapType#0#0#metresPerPixel#0#0#0#0#0#credits#length#image#.
        /// </summary>
        private string answerMap(Exchange ex)
        {
            string[] t = ex.Request.Body;
            Dictionary<string, string> map = readKeyValues(Path.Combine(dataDir, "map.txt"));
            int n = int.Parse(t[1]);
            StringBuilder sb = new StringBuilder("RSMA#" + n + "#");
            for (int i = 0; i < n; i++)
            {
                sb.Append(mapPage(t.Skip(2 + i * MAP_REQUEST_TOKENS).Take(MAP_REQUEST_TOKENS).ToArray(), map));
            }
            return sb.ToString();
        }

        /// <summary>
        /// One page of the reply. The map units of the page are metres (UTM) or micro-degrees (grid
        /// 5); a pixel is metres_per_pixel_per_scale times the scale in metres; the top-left corner
        /// lies half the page away from the centre, west and north.
        /// </summary>
        private string mapPage(string[] p, Dictionary<string, string> map)
        {
            string datum = p[6], grid = p[7], zone = p[12], half = p[13];
            long east = long.Parse(p[10]), north = long.Parse(p[11]);
            int width = int.Parse(p[14]), height = int.Parse(p[15]);
            int scale = int.Parse(p[16]);
            string mapType = p[17];
            double perPixel = scale * double.Parse(map["metres_per_pixel_per_scale"], CultureInfo.InvariantCulture);
            if (grid == GEO_GRID)
            {
                perPixel *= MICRO_DEGREES_PER_METRE;
            }
            long left = east - (long)Math.Round(width * perPixel / 2);
            long top = north + (long)Math.Round(height * perPixel / 2);
            if (grid == GEO_GRID && left < -180000000L)
            {
                left += 360000000L;
            }
            byte[] image = pageImage(width, height, map["colour_" + mapType], p[18] == "1", p[21]);
            return p[0] + "#1#"
                + datum + "#" + grid + "###" + east + "#" + north + "#" + zone + "#" + half + "#"
                + "1#" + datum + "#" + grid + "###" + left + "#" + top + "#" + zone + "#" + half + "#"
                + "0#0#" + scale + "#" + mapType + "#0#0#"
                + perPixel.ToString("0.######", CultureInfo.InvariantCulture) + "#0#0#0#0#0#"
                + enc(map["credits"]) + "#" + image.Length + "#" + binary(image) + "#";
        }

        /// <summary>
        /// A page of one colour (hex RRGGBB): PNG when asked for, otherwise JPEG of the asked quality.
        /// </summary>
        private static byte[] pageImage(int width, int height, string colour, bool png, string quality)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(ColorTranslator.FromHtml("#" + colour));
                }
                if (png)
                {
                    bitmap.Save(stream, ImageFormat.Png);
                }
                else
                {
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    EncoderParameters parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, long.Parse(quality));
                    bitmap.Save(stream, jpeg, parameters);
                }
                return stream.ToArray();
            }
        }
    }
}
