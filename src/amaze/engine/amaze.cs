using System;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.storage;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.WindowsMobile.Browser;
using Microsoft.WindowsMobile.Telephony;

namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Holds one parsed server reply: its type, the last request id, the item total, the items and
    /// any error. It is never written to storage, so writeObject returns null and readObject
    /// ignores its input.
    /// </summary>
    public class ParsedResponse : Serializable
    {
        /// <summary>
        /// Reply types the map screen reacts to, as LLPManager.Response values: map pages,
        /// changed pins to redraw, weather, a page of formatted directions, speed traps around
        /// the map, and a page of pins (points of interest or addresses).
        /// </summary>
        public const int COMM_MAP = (int)LLPManager.Response.RESPONSE_SET_MAP;
        public const int COMM_DRAW_REQUEST = (int)LLPManager.Response.NOTIFY_MAP_PINS_UPDATED;
        public const int COMM_MAP_WEATHER = (int)LLPManager.Response.RESPONSE_SET_WEATHER_SYNOP;
        public const int COMM_ROUTE = (int)LLPManager.Response.RESPONSE_SET_FORMATTED_ROUTE;
        public const int COMM_SPD_TRAP_REQUEST = (int)LLPManager.Response.RESPONSE_SET_SPEED_TRAPS_FOR_MAP;
        public const int COMM_POI = (int)LLPManager.Response.RESPONSE_SET_INFORMATION;
        public const int COMM_SUB_CAT = (int)LLPManager.Response.RESPONSE_SET_GEO_CODE;

        private int type;
        private int id;
        private int total;
        private DataItem[] data;
        private LLPError error;

        /// <summary>
        /// Default CST.
        /// </summary>
        /// <param name="type">LLP Response Type</param>
        public ParsedResponse(int type)
        {
            this.type = type;
            this.id = 0;
            this.total = 0;
            this.data = null;
            this.error = null;
        }

        /// <summary>
        /// Stores the numeric value of the enum, so getType matches the int constructor for the
        /// same response kind.
        /// </summary>
        public ParsedResponse(LLPManager.Response resp)
        {
            this.type = (int)resp;
            this.id = 0;
            this.total = 0;
            this.data = null;
            this.error = null;
        }

        public void SetType(int type)
        {
            this.type = type;
        }

        /// <param name="id">Last LLP sent ID</param>
        /// <param name="total">Total amount of items for Search response</param>
        /// <param name="miniSessionId"> Mini Session Id </param>
        /// <param name="data">Response data</param>
        /// <param name="error">LLP error</param>
        public void SetParsedResponse(
            int id,
            int miniSessionId,
            int total,
            DataItem[] data,
            LLPError error)
        {
            this.id = id;
            this.total = total;
            this.data = data;
            this.error = error;
        }

        /// <param name="data">Response data</param>
        /// <param name="error">LLP error</param>
        public void SetParsedResponse(
            DataItem[] data,
            LLPError error)
        {
            // For this overload total is the item count, 0 when data is null. id is left as it
            // was.
            this.total = (data == null) ? 0 : data.Length;
            this.data = data;
            this.error = error;
        }

        public DataItem[] getData()
        {
            return data;
        }

        public int getType()
        {
            return type;
        }

        public int getId()
        {
            return id;
        }

        public int getTotal()
        {
            return total;
        }

        public LLPError getError()
        {
            return error;
        }

        public override byte[] writeObject()
        {
            return null;
        }

        public override void readObject(byte[] o)
        {
        }
    }
}

namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Static helpers that hand a phone number to the phone dialer and a URL to the browser.
    /// </summary>
    public class PlatformRequest
    {
        private static long PMCF_DEFAULT = 1;
        private static long PMCF_PROMPTBEFORECALLING = 2;

        public static void MakeCall(String PhoneNumber)
        {
            MakeCall(PhoneNumber, false);
        }

        /// <summary>
        /// The number is copied into a pinned char array with a trailing '\0', because phone.dll
        /// reads a null-terminated wide string through a raw pointer.
        /// </summary>
        public static void MakeCall(String PhoneNumber, bool PromptBeforeCall)
        {
            unsafe
            {
                PhoneNumber += '\0';

                char[] nc = PhoneNumber.ToCharArray();

                // The pointer is only valid inside this fixed block, so the native call has to
                // happen here too.
                fixed (char* lpPhoneNumber = nc)
                {
                    PhoneMakeCallInfo pmci = new PhoneMakeCallInfo();
                    // cbSize must hold the struct size so the native side can tell which layout it
                    // was given.
                    pmci.cbSize = (IntPtr)Marshal.SizeOf(pmci);
                    pmci.pszDestAddress = (IntPtr)lpPhoneNumber;
                    if (PromptBeforeCall == true)
                    {
                        pmci.dwFlags = (IntPtr)PMCF_PROMPTBEFORECALLING;
                    }
                    else
                    {
                        pmci.dwFlags = (IntPtr)PMCF_DEFAULT;
                    }
                    // phone.dll is not on this host: the dialer stand-in takes the number the
                    // structure points to. A failed dial raises no error here.
                    new Phone().Talk(Marshal.PtrToStringUni(pmci.pszDestAddress), PromptBeforeCall);
                }
            }
        }

        [DllImport("phone.dll")]
        private static extern IntPtr PhoneMakeCall(ref PhoneMakeCallInfo ppmci);

        /// <summary>
        /// Field order and IntPtr widths must match the native structure, since it is passed by
        /// reference with no explicit layout.
        /// </summary>
        private struct PhoneMakeCallInfo
        {
            public IntPtr cbSize;
            public IntPtr dwFlags;
            public IntPtr pszDestAddress;
            public IntPtr pszAppName;
            public IntPtr pszCalledParty;
            public IntPtr pszComment;
        }

        /// <summary>
        /// Opens PocketIE with a given URL.
        /// </summary>
        /// <param name="url">URL for accessing</param>
        public static void browseToURL(string url)
        {
            try
            {
                // Null, empty and the literal "No resource" are skipped; any exception from
                // starting the browser is swallowed.
                if ((!String.IsNullOrEmpty(url)) && (!"No resource".Equals(url)))
                {
                    // Open the URL in PocketIE
                    PocketIE.Navigate(url);
                }
            }
            catch (Exception)
            {
                //do nothing
            }
        }
    }
}

namespace com.renvavo.amaze.engine
{
    internal static class Program
    {
        // Less "magic" if you import this into a named constant
        private const long ERROR_ALREADY_EXISTS = 183;

        // ------------------------------------------------------------------
        // Win32/32s
        // ------------------------------------------------------------------

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateMutex(
            IntPtr Attr,
            bool Own,
            string Name);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool ReleaseMutex(
            IntPtr hMutex);

        [MTAThread]
        static void Main()
        {
            // Runs the single MainFSM instance as the main form; the message loop ends when it
            // closes.
            Application.Run(MainFSM.getInstance());
        }
    }
}
