/*
 * Converts between WGS84 latitude/longitude and UTM grid coordinates, and formats degrees as
 * degree-minute-second text. LL_To_UTM and UTM_WGS84_To_LL share the ellipsoid constants a84 and
 * f84 and the same series coefficients, so the two stay inverse only while those match. The Grid5
 * helpers change a Coord in place: convertUTMToGrid5 replaces UTM easting/northing with
 * microdegree latitude/longitude and zone 1, and convertGrid5ToUTM reverses that.
 * getCurrLatitudeLongitude feeds the inverse projection into the string formatter.
 */
using System;
using com.renvavo.amaze;

namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Helper class for conversions
    /// </summary>
    class LocationConverter
    {
        /// <summary>
        /// WGS84 semi-major axis in metres, used with f84 by both projection methods.
        /// </summary>
        private static double a84 = 6378137.0;

        /// <summary>
        /// WGS84 flattening; 2f − f² below turns it into the squared eccentricity.
        /// </summary>
        private static double f84 = 1.0 / 298.257223563;
        
        /// <summary>
        /// Projects longitude then latitude, both in degrees, and writes easting, northing, zone
        /// and a hemisphere flag into iParamArr, which needs at least four slots. The flag is 1 for
        /// latitude ≥ 0 and 0 otherwise. ReqZone 0 derives the zone from longitude. Returns 0 on
        /// success, or -1 without touching iParamArr when easting or northing ends up negative.
        /// </summary>
        public static int LL_To_UTM(double dInLon, double dInLat, long[] iParamArr, int ReqZone)
        {
            double a, b, c, d, e, f, g, h, i, j, k, l, n, o, r, s, w, x, y, 
                    a35P, bo, bp, bq, br, bs, bt, bu, bv, bw; 
            double dA = 0.9996; 
            double dFN = 0.0; 
            double dFE = 0.0;

            b = (dInLat / 180.0) * Math.PI;
            c = (dInLon / 180.0) * Math.PI;

            // Compute the sine and cosine of the latitude
            d = Math.Sin(b);
            e = Math.Cos(b);

            bt = (c / Math.PI) * 180.0; 
            int airyest;
            // Zone from longitude: for 34.8°, (34.8 + 180) / 6 + 1 = 36.8, which truncates to zone
            // 36. Its central meridian below is 3 + 35·6 − 180 = 33°.
            if (ReqZone == 0)
            { //ZONE = ZONE CALCS

                bv = ((bt + 180.0) / 6.0) + 1.0; //bv IS LONG1
                airyest = (int)bv;
            }
            else
            { //ZONE = SPECIFIED
                airyest = ReqZone;
            }
            bu = (3.0 + (((double)airyest - 1.0) * 6.0) - 180.0); //bu IS LON0

            // Convert from degrees to radians
            bu = (bu / 180.0) * Math.PI;
            //Compute coefficient based upon datum

            bw = f84 - dFE; // dFE IS F0
            // The semi-major axis is pre-scaled by the 0.9996 central-meridian factor, so every
            // distance below already includes it.
            a = (a84 - dFN) * dA; // dFN IS a0

            //Compute intermediate coefficients
            f = 2.0 * bw - bw * bw;
            g = a / Math.Sqrt((1.0 - f * d * d));
            h = a * (1.0 - f);

            //Compute Rho based upon the above computed coefficients
            i = 1.0 + f * (0.75 + f * (0.703125 + f * 175.0 / 256.0));
            j = f * (0.75 + f * (0.9375 + f * 525.0 / 512.0)) / 2.0;
            k = f * f * (0.234375 + f * 105.0 / 256.0) / 4.0;
            l = f * f * f * 35.0 / 3072.0;
            n = h * (i * b - j * Math.Sin(2.0 * b) +
                k * Math.Sin(4.0 * b) - l * Math.Sin(6.0 * b));

            // Compute the N & E coordinates
            o = e * (c - bu);
            r = o * o;
            s = r * r;
            w = d / e;
            x = w * w;
            y = f * e * e / (1 - f);
            a35P = r * (5.0 - x + 9.0 * y + 4.0 * y * y) / 12.0;
            bo = s * (61.0 - 58.0 * x + 270.0 * y + x * x - 330.0 * x * y) / 360.0;
            bp = r * (1.0 - x + y) / 6.0;
            bq = s * (5.0 - 18.0 * x + 14.0 * y + x * x - 58.0 * x * y) / 120.0;
            br = g * o * (1.0 + bp + bq);
            // The 500000 m false easting keeps eastings positive west of the central meridian.
            br = br + 500000.0;

            bs = n + r * w * g * (1.0 + a35P + bo) / 2.0;
            // Southern latitudes give a negative arc length; adding the 10,000,000 m false
            // northing makes them positive.
            if (bs < 0.0)
                bs = bs + 10000000.0;

            if (br >= 0.0 && bs >= 0.0)
            {
                // Adding 0.5 before truncation rounds to the nearest metre, which works because
                // both values are non-negative here.
                iParamArr[0] = (int)(br + 0.5);
                iParamArr[1] = (int)(bs + 0.5);
                iParamArr[2] = (int)airyest;
                if (dInLat < 0.0)
                { //Note:  W.Lat. is expressed as a negative
                    iParamArr[3] = 0;
                }
                else
                {
                    iParamArr[3] = 1;
                }
                return (0);
            }
            else
                return (-1);
            
        }

        /// <summary>
        /// Inverse projection using the Coord's zone and hemisphere. Returns latitude at index 0
        /// and longitude at index 1, both in degrees, which is the reverse of LL_To_UTM's argument
        /// order.
        /// </summary>
        public static double[] UTM_WGS84_To_LL(Coord inUtm)
        {
            double a, b, c, d, e, f, g, h, i, j, k, l, n, o, r, s, w, x, y, a35P, bo, bp, bq; 

            double dA = 0.9996;

            double Ot = 0.0;
            double Oe = 0.0;

            y = inUtm.North;
            a35P = inUtm.East;
            int clong = inUtm.getZone();
            b = 0.0;

            dA = 0.9996;

            Ot = 0.0;
            Oe = 0.0; //East Offset 0.0

            bp = ((3.0 + (((double)clong - 1.0) * 6.0) - 180.0) / 180.0) * Math.PI;

            bq = f84 - Oe;

            a = (a84 - Ot) * dA;

            c = 2.0 * bq - bq * bq;
            d = a * (1.0 - c);
            e = 1.0 + c * (0.75 + c * (0.703125 + c * 175.0 / 256.0));
            f = c * (0.75 + c * (0.9375 + c * 525.0 / 512.0)) / 2.0;
            g = c * c * (0.234375 + c * 105.0 / 256.0) / 4.0;
            h = c * c * c * 35.0 / 3072.0;

            i = d * (e * b - f * Math.Sin(2.0 * b) +
                g * Math.Sin(4.0 * b) - h * Math.Sin(6.0 * b));

            if (inUtm.getNorthHalf())
                bo = 0.0;
            else
                bo = 10000000.0;

            // For southern coordinates the false northing is removed and the absolute value taken,
            // so y becomes the distance from the equator. The sign is restored at the end by
            // negating the latitude.
            y = y - bo;

            if (y < 0.0)
                y = y * -1;

            y = y + i;
            y = y - 0.0;
            a35P = a35P - 500000.0;

            // The arc length gives the starting estimate. Eight fixed iterations of the inverted
            // arc series then refine it to the footpoint latitude, with no convergence test.
            j = y / (e * d);
            b = j;

            for (int iter = 1; iter <= 8; iter++)
            {
                b = j + (f * Math.Sin(2.0 * b) - g * Math.Sin(4.0 * b) + h * Math.Sin(6.0 * b)) / e;
            }
            k = Math.Cos(b);
            l = Math.Sin(b);
            n = c * k * k / (1.0 - c);
            o = l / k;

            s = a / Math.Sqrt((1.0 - c *l * l));
            r = a35P / s;
            w = o * o;
            // Corrects the footpoint latitude. Longitude is then computed as an offset from the
            // zone's central meridian bp, using r, the easting offset divided by the
            // prime-vertical radius.
            b = b - o * (1.0 + n) * (r * r / 2.0 - r * r * r * r * (5.0 + 3.0 * w + n - 9.0 * n * w) / 24.0);

            x = bp + (r - r * r * r * (1.0 + 2.0 * w + n) / 6.0 +
                r * r * r * r * r * (5.0 + 28.0 * w + 24.0 * w * w) / 120.0) / k;
           
            if (!inUtm.getNorthHalf())
            {
                b = -b;
            }

            b *= (180 / Math.PI);
            x *= (180 / Math.PI);

            double[] retVal = new double[2];
            retVal[0] = b;
            retVal[1] = x;

            return retVal;
        }

        /// <summary>
        /// Replaces the Coord's UTM values in place: latitude goes into North and longitude into
        /// East, as microdegrees truncated toward zero (32.0853° becomes 32085300). The zone is set
        /// to 1.
        /// </summary>
        public static void convertUTMToGrid5(Coord coord)
        {
            double[] retVal = UTM_WGS84_To_LL(coord);

            int lat = (int)(retVal[0] * 1000000);
            int lon = (int)(retVal[1] * 1000000);

            coord.North = lat;
            coord.East = lon;
            coord.setZone(1);
        }
        
        /// <summary>
        /// Reads East as longitude and North as latitude in microdegrees, then overwrites them with
        /// UTM easting, northing and the computed zone. The return code is not checked, so when it
        /// is -1 the still-zeroed array sets both values and the zone to 0.
        /// </summary>
        public static void convertGrid5ToUTM(Coord coordInGrid5)
        {
            long[] retVal = new long[4];
            LL_To_UTM((double)(coordInGrid5.East / 1000000.0), (double)coordInGrid5.North / 1000000, retVal, 0);
            coordInGrid5.East = (int)retVal[0];
            coordInGrid5.North = (int)retVal[1];
            coordInGrid5.setZone(((byte)retVal[2]));
        }

        public static String[] getCurrLatitudeLongitude(bool addPlusWhenPositive, Coord coordinate)
        {
            double[] latLon = UTM_WGS84_To_LL(coordinate);
            String[] currLatLon = new String[2];
            currLatLon[0] = fromDegreesDoubleToDegreesMinutesSeconds(latLon[0], addPlusWhenPositive);
            currLatLon[1] = fromDegreesDoubleToDegreesMinutesSeconds(latLon[1], addPlusWhenPositive);
            return currLatLon;
        }

        /// <summary>
        /// Packs the parts into one DDMMSS-style number rather than a fraction of degrees: 32, 5, 7
        /// gives 320507. The sign comes from deg alone, so a negative value with zero degrees
        /// cannot be expressed.
        /// </summary>
        public static double fromDegreesMinutesSecondsToDegreesDouble(int deg, int min, int sec)
        {
            double retVal = 0.0;
            bool positive = true;
            if (deg < 0)
                positive = false;

            retVal += Math.Abs(deg) * 10000;
            retVal += (min * 100);
            retVal += (sec);
            
            if (!positive){
                return -retVal;
            }
            else{
                return retVal;
            }
        }

        /// <summary>
        /// Minutes are truncated and seconds rounded, then any overflow carries upward. For
        /// example, 34.99999 gives 34 degrees, 59 minutes and 60 seconds, which carries to
        /// 35°00'00".
        /// </summary>
        public static String fromDegreesDoubleToDegreesMinutesSeconds(double degrees, bool addPlusWhenPositive)
        {
            String retVal = "";

            if (degrees < 0)
            {
                retVal += "-";
                degrees = -degrees;
            }
            else if(addPlusWhenPositive){
                retVal += "+";
            }

            int degInt = (int)degrees;
            degrees -= degInt;
            int minInt = (int)(degrees * 60);
            degrees -= ((double)minInt / 60.0);
            int secInt = (int)((degrees * 3600) + 0.5);


            while (secInt >= 60)
            {
                secInt -= 60;
                minInt+=1;
            }
            while (minInt >= 60)
            {
                minInt -= 60;
                degInt+=1;
            }

            // Each part is zero-padded to two digits; three-digit degrees print unpadded.
            retVal += ((degInt >= 10) ? "" : "0") + degInt + "°";
            retVal += ((minInt >= 10) ? "" : "0") + minInt + "'";
            retVal += ((secInt >= 10) ? "" : "0") + secInt + "\"";

            return retVal;            
        }

        /// <summary>
        /// Uses the same truncate, round and carry steps as above but returns unpadded degree,
        /// minute and second strings. The minus sign goes on the degree part only, so -0.5 gives
        /// "-0", "30", "0".
        /// </summary>
        public static String[] fromDegreesDoubleToDegreesMinutesSecondsArray(double degrees)
        {
            String[] retVal = new String[3];

            int degInt, minInt, secInt;

            bool negative = false;

            if (degrees < 0)
            {
                negative = true;
                degrees = -degrees;
            }

            degInt = (int)degrees;
            degrees -= degInt;
            minInt = (int)(degrees * 60);
            degrees -= ((double)minInt / 60.0);
            secInt = (int)((degrees * 3600) + 0.5);


            while (secInt >= 60)
            {
                secInt -= 60;
                minInt += 1;
            }
            while (minInt >= 60)
            {
                minInt -= 60;
                degInt += 1;
            }

            retVal[0] = (((negative) ? "-" : "") + degInt);
            retVal[1] = (("") + minInt);
            retVal[2] =(("") + secInt);

            return retVal;

        }

    }
}
