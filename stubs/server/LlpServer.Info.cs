// The location server stand-in: RQII, the information request, sorted into its kinds.

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LlpStandIn
{
    partial class LlpServer
    {
        /// <summary>
        /// RQII kind (see infoKind) -> method that returns the RSII section.
        /// </summary>
        private readonly Dictionary<string, Func<Exchange, string>> infoHandlers = new Dictionary<string, Func<Exchange, string>>();

        /// <summary>
        /// RQII#1#reqId#prov##grid#datum#mini#0#from#to#... : answered by the handler of its kind, or
        /// with an RSII error when no part of the server answers that kind.
        /// </summary>
        private string answerInfo(Exchange ex)
        {
            string kind = infoKind(ex.Request.Body);
            Func<Exchange, string> handler;
            if (infoHandlers.TryGetValue(kind, out handler))
            {
                return handler(ex);
            }
            return "RSII#0#" + ex.Request.Body[2] + "#" + ex.Request.Body[7] + "#0#" + enc("No " + kind + " here") + "#0#0#";
        }

        /// <summary>
        /// The kind of an RQII body, told apart as the client builds them (LLPManager addPoiRequest,
        /// addExtendedInformationRequest, addCategoryRequest) and by the provider it is sent to (the
        /// providers of the brand data, resource 38): "category" (from -1), "moreinfo" (ends with
        /// 12##poiId#2#), "forecast" (MOS), "synop" (SYNOP), "speedtraps" (the speed-trap provider),
        /// "sponsorship" / "ads" (the advertising provider, to 1 / more) or "places".
        /// </summary>
        private string infoKind(string[] t)
        {
            int n = t.Length;
            string provider = t[3];
            string[] brand = resource(38, "BrandID_DATA").Split('\n')[0].Split('^');
            if (t[9] == "-1")
            {
                return "category";
            }
            if (n > 5 && t[n - 2] == "2" && t[n - 5] == "12")
            {
                return "moreinfo";
            }
            if (Array.IndexOf(t, "MOS") >= 0)
            {
                return "forecast";
            }
            if (Array.IndexOf(t, "SYNOP") >= 0)
            {
                return "synop";
            }
            if (brand.Length > 7 && provider == brand[7])
            {
                return "speedtraps";
            }
            if (brand.Length > 6 && provider == brand[6])
            {
                return t[10] == "1" ? "sponsorship" : "ads";
            }
            return "places";
        }
    }
}
