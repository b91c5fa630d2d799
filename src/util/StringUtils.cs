using System;
using System.Collections;
using System.Drawing;
using System.Text;
using com.renvavo.amaze.engine;

namespace com.renvavo.util
{
    /// <summary>
    /// String helpers: tokenizing, word wrap, UTF-8 conversion, phone number cleaning, and the
    /// formatting of distances, times, speeds and temperatures in metric or imperial units. The
    /// distance, time and speed formatters fill a two-slot array, number first and unit second,
    /// which concatStringArray then joins.
    /// </summary>
    public class StringUtils
    {
        private const double METERS_IN_MILE = 1609.344;

        /// <summary>
        /// Imperial distances below a tenth of a mile are given in feet.
        /// </summary>
        private const double MIN_FEET_FOR_MILES = 528;

        /// <summary>
        /// fixNumber types: 1 keeps digits only, 3 is a phone number.
        /// </summary>
        private const int NUMBER_TYPE_DIGITS = 1;
        private const int NUMBER_TYPE_PHONE = 3;

        /// <summary>
        /// Day lasts from 6:00 to the end of hour 18, as for the weather icons.
        /// </summary>
        private const int FIRST_DAY_HOUR = 6;
        private const int LAST_DAY_HOUR = 18;

        // Unit names; English until the dictionary sets them through setDictionaryValues.
        private static string feetUnitLong = "feet";
        private static string feetUnitShort = "ft";
        private static string mileUnitLong = "miles";
        public static string mileUnitShort = "mi";
        private static string mph = "mph";
        private static string meterUnitLong = "meters";
        private static string meterUnitShort = "m";
        private static string kmUnitLong = "kilometers";
        public static string kmUnitShort = "km";
        private static string kph = "km/h";

        private static readonly StringUtils instance = new StringUtils();

        private StringUtils()
        {
        }

        public static StringUtils getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Takes the unit names of the current language.
        /// </summary>
        public static void setDictionaryValues(string feetLong, string feetShort, string mileLong, string mileShort, string mphUnit,
                                               string meterLong, string meterShort, string kmLong, string kmShort, string kphUnit)
        {
            feetUnitLong = feetLong;
            feetUnitShort = feetShort;
            mileUnitLong = mileLong;
            mileUnitShort = mileShort;
            mph = mphUnit;
            meterUnitLong = meterLong;
            meterUnitShort = meterShort;
            kmUnitLong = kmLong;
            kmUnitShort = kmShort;
            kph = kphUnit;
        }

        public static bool isEmpty(string str)
        {
            return str == null || str.Length == 0;
        }

        /// <summary>
        /// With isNullTextEmpty the text "null", as a server writes a missing value, counts as
        /// empty too.
        /// </summary>
        public static bool isEmpty(string str, bool isNullTextEmpty)
        {
            return isEmpty(str) || (isNullTextEmpty && Consts.STRING_NULL.Equals(str));
        }

        /// <summary>
        /// Replaces every occurrence of oldValue. A null text (such as a token read past the end of
        /// a record) stays null.
        /// </summary>
        public static string replace(string str, string oldValue, string newValue)
        {
            return str == null ? null : str.Replace(oldValue, newValue);
        }

        /// <summary>
        /// Splits at every delimiter and keeps empty tokens between two delimiters, but a trailing
        /// delimiter ends the last token instead of opening an empty one: "a^^b^" gives "a", "",
        /// "b", and "" gives no tokens.
        /// </summary>
        public static string[] tokenizeStringByDelimeter(string str, char delimiter)
        {
            ArrayList tokens = new ArrayList();
            int start = 0;
            int index;
            while ((index = str.IndexOf(delimiter, start)) > -1)
            {
                tokens.Add(str.Substring(start, index - start));
                start = index + 1;
            }
            if (start < str.Length)
            {
                tokens.Add(str.Substring(start));
            }
            return (string[])tokens.ToArray(typeof(string));
        }

        /// <summary>
        /// Word-wraps the text into lines no wider than width when drawn with font. Line breaks in
        /// the text are kept, and a word wider than a whole line is cut where it stops fitting.
        /// There is always at least one line; empty text gives one empty line.
        /// </summary>
        public static ArrayList tokenizeStringByWidth(Graphics g, string text, int width, Font font)
        {
            ArrayList lines = new ArrayList();
            string[] paragraphs = (text == null ? "" : text).Split('\n');
            for (int p = 0; p < paragraphs.Length; p++)
            {
                string line = "";
                string[] words = paragraphs[p].Split(' ');
                for (int w = 0; w < words.Length; w++)
                {
                    string candidate = (w == 0) ? words[w] : line + " " + words[w];
                    if (line.Length > 0 && g.MeasureString(candidate, font).Width > width)
                    {
                        lines.Add(line);
                        candidate = words[w];
                    }
                    while (candidate.Length > 1 && g.MeasureString(candidate, font).Width > width)
                    {
                        int fit = candidate.Length - 1;
                        while (fit > 1 && g.MeasureString(candidate.Substring(0, fit), font).Width > width)
                        {
                            fit--;
                        }
                        lines.Add(candidate.Substring(0, fit));
                        candidate = candidate.Substring(fit);
                    }
                    line = candidate;
                }
                lines.Add(line);
            }
            return lines;
        }

        public static byte[] convertStrToUTF8Buff(string str)
        {
            return (str == null) ? null : Encoding.UTF8.GetBytes(str);
        }

        public static string convertBuffToUTF8Str(byte[] buff)
        {
            return (buff == null) ? null : Encoding.UTF8.GetString(buff, 0, buff.Length);
        }

        /// <summary>
        /// Decodes UTF-8 bytes; a .NET string already holds the text in the device's form.
        /// </summary>
        public static string UTF8toLocale(byte[] buff)
        {
            return convertBuffToUTF8Str(buff);
        }

        /// <summary>
        /// The value stored under key. A missing or empty value gives "", or with
        /// isDictionaryDefault the dictionary's text for the same key. A null hash counts as empty.
        /// </summary>
        public static string getStringFromHash(Hashtable hash, string key, bool isDictionaryDefault)
        {
            string value = (hash != null) ? (string)hash[key] : null;
            if (isEmpty(value))
            {
                return isDictionaryDefault ? AmazeDictionary.get(key) : "";
            }
            return value;
        }

        /// <summary>
        /// Joins the non-null entries, with delimiter between them when it is not null.
        /// </summary>
        public static string concatStringArray(string[] arr, string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == null)
                {
                    continue;
                }
                if (sb.Length > 0 && delimiter != null)
                {
                    sb.Append(delimiter);
                }
                sb.Append(arr[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// With isDirectionAware and a right-to-left language the entries are joined in reverse
        /// order, so a number and its unit read in the right order when drawn left to right.
        /// </summary>
        public static string concatStringArray(string[] arr, string delimiter, bool isDirectionAware)
        {
            if (isDirectionAware && !MainFSM.getInstance().m_dataManager.isLanguageLTR())
            {
                string[] reversed = (string[])arr.Clone();
                Array.Reverse(reversed);
                return concatStringArray(reversed, delimiter);
            }
            return concatStringArray(arr, delimiter);
        }

        /// <summary>
        /// Index of the first entry from startIndex on that contains part, or -1.
        /// </summary>
        public static int findInStringArray(string[] arr, string part, int startIndex)
        {
            for (int i = startIndex; i < arr.Length; i++)
            {
                if (arr[i] != null && arr[i].IndexOf(part, StringComparison.Ordinal) > -1)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Whether an entry equals value exactly, case included.
        /// </summary>
        public static bool inArray(string[] arr, string value)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] != null && arr[i].Equals(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether str contains part, case included.
        /// </summary>
        public static bool isPartOf(string str, string part)
        {
            return str.IndexOf(part, StringComparison.Ordinal) > -1;
        }

        public static string padCharsFromLeft(string str, int count, char c)
        {
            return new string(c, count) + str;
        }

        /// <summary>
        /// Type 1 keeps only the digits. Type 3, a phone number, keeps the digits and a leading '+',
        /// dropping spaces, dashes, brackets and the like, so a lone "+" stays as typed. Any other
        /// type returns the text unchanged.
        /// </summary>
        public static string fixNumber(string number, int type)
        {
            if (type != NUMBER_TYPE_DIGITS && type != NUMBER_TYPE_PHONE)
            {
                return number;
            }
            StringBuilder sb = new StringBuilder();
            bool hasPlus = false;
            for (int i = 0; i < number.Length; i++)
            {
                char c = number[i];
                if (c >= '0' && c <= '9')
                {
                    sb.Append(c);
                }
                else if (c == '+' && type == NUMBER_TYPE_PHONE && sb.Length == 0)
                {
                    hasPlus = true;
                }
            }
            if (hasPlus)
            {
                sb.Insert(0, '+');
            }
            return sb.ToString();
        }

        public static string createGUID()
        {
            return Guid.NewGuid().ToString();
        }

        public static bool isNightHour()
        {
            int hour = DateTime.Now.Hour;
            return hour < FIRST_DAY_HOUR || hour > LAST_DAY_HOUR;
        }

        /// <summary>
        /// Converts a km/h text to whole miles per hour, e.g. "20" gives "12".
        /// </summary>
        public static string convertKmphToMph(string kmph)
        {
            double kmPerHour = double.Parse(kmph, Consts.RenvavoNumberFormat);
            return round(kmPerHour * Consts.KM_TO_METER_FACTOR / METERS_IN_MILE).ToString();
        }

        /// <summary>
        /// Formats a Celsius text as whole degrees in the unit of measureMethod, Fahrenheit for
        /// imperial, optionally followed by the degree sign and the unit letter, e.g. "21°C" or
        /// "70°F". Empty text gives "".
        /// </summary>
        public static string formatTemperatureToString(string celsius, int measureMethod, bool withDegreeSign, bool withUnit)
        {
            if (isEmpty(celsius))
            {
                return "";
            }
            double degrees = double.Parse(celsius, Consts.RenvavoNumberFormat);
            char unit = Consts.CELCIUS_UNIT;
            if (measureMethod == (int)Consts.MeasuremnetMethod.IMPERIAL_SYSTEM)
            {
                degrees = degrees * 9 / 5 + 32;
                unit = Consts.FARHENHEIT_UNIT;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(round(degrees));
            if (withDegreeSign)
            {
                sb.Append(Consts.DEGREE);
            }
            if (withUnit)
            {
                sb.Append(unit);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fills result with the number and the unit. Metric gives meters below 1 km and
        /// kilometers above; imperial gives feet below a tenth of a mile and miles above. The long
        /// flags choose the long unit names; hasDecimalPoint gives kilometers and miles one
        /// decimal, e.g. "12.3" "km", and whole numbers otherwise.
        /// </summary>
        public void formatMetersToDistanceString(double meters, int measureMethod, string[] result,
                                                 bool isLongKmMileFormat, bool isLongMeterFeetFormat, bool hasDecimalPoint)
        {
            if (measureMethod == (int)Consts.MeasuremnetMethod.IMPERIAL_SYSTEM)
            {
                double feet = meters * Consts.METER_TO_FEET_TIMES_FACTOR / Consts.FLOAT_FACTOR;
                if (feet < MIN_FEET_FOR_MILES)
                {
                    result[0] = round(feet).ToString();
                    result[1] = isLongMeterFeetFormat ? feetUnitLong : feetUnitShort;
                }
                else
                {
                    result[0] = formatLength(meters / METERS_IN_MILE, hasDecimalPoint);
                    result[1] = isLongKmMileFormat ? mileUnitLong : mileUnitShort;
                }
            }
            else
            {
                if (meters < Consts.KM_TO_METER_FACTOR)
                {
                    result[0] = round(meters).ToString();
                    result[1] = isLongMeterFeetFormat ? meterUnitLong : meterUnitShort;
                }
                else
                {
                    result[0] = formatLength(meters / Consts.KM_TO_METER_FACTOR, hasDecimalPoint);
                    result[1] = isLongKmMileFormat ? kmUnitLong : kmUnitShort;
                }
            }
        }

        /// <summary>
        /// Fills result with the hours and then ":mm", or ":mm:ss" with withSeconds; without
        /// seconds the minutes are rounded. For example 3930 seconds give "1" and ":06".
        /// </summary>
        public void formatSecondsToTimeString(int seconds, string[] result, bool withSeconds)
        {
            int minutes = withSeconds ? seconds / 60 : (seconds + 30) / 60;
            result[0] = (minutes / Consts.MINUTES_IN_HOUR).ToString();
            StringBuilder sb = new StringBuilder();
            sb.Append(Consts.HOUR_DELIM).Append((minutes % Consts.MINUTES_IN_HOUR).ToString("00"));
            if (withSeconds)
            {
                sb.Append(Consts.HOUR_DELIM).Append((seconds % 60).ToString("00"));
            }
            result[1] = sb.ToString();
        }

        /// <summary>
        /// Fills result with the whole speed and its unit, km/h for metric and mph for imperial.
        /// </summary>
        public void formatMetersPerSecondToSpeedString(int metersPerSecond, int measureMethod, string[] result)
        {
            if (measureMethod == (int)Consts.MeasuremnetMethod.IMPERIAL_SYSTEM)
            {
                result[0] = round(metersPerSecond * 3600 / METERS_IN_MILE).ToString();
                result[1] = mph;
            }
            else
            {
                result[0] = round(metersPerSecond * 3600.0 / Consts.KM_TO_METER_FACTOR).ToString();
                result[1] = kph;
            }
        }

        private static int round(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        private static string formatLength(double value, bool hasDecimalPoint)
        {
            if (hasDecimalPoint)
            {
                return value.ToString("0.0", Consts.RenvavoNumberFormat);
            }
            return round(value).ToString();
        }
    }
}
