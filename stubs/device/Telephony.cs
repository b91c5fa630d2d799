// Stand-in for Microsoft.WindowsMobile.Telephony (the phone dialer of Windows Mobile, phone.dll).
// This host has no phone line: Talk() records each number it is asked to call by appending one
// line "<number>" to "calls.txt" in the working directory.
using System.IO;

namespace Microsoft.WindowsMobile.Telephony
{
    /// <summary>
    /// The phone's dialer.
    /// </summary>
    public class Phone
    {
        /// <summary>
        /// Log of the numbers called, in the working directory.
        /// </summary>
        public const string CALL_LOG = "calls.txt";

        private static object callLock = new object();

        public void Talk(string phoneNumber)
        {
            Talk(phoneNumber, false);
        }

        /// <summary>
        /// Dials the number: appends it as one line to the call log. A call that cannot be placed
        /// (the log cannot be written) is dropped without an error, as the dialer reports it only
        /// in a return code nobody reads.
        /// </summary>
        public void Talk(string phoneNumber, bool showPrompt)
        {
            lock (callLock)
            {
                try
                {
                    File.AppendAllText(CALL_LOG, phoneNumber + "\n");
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
