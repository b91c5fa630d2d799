// Stand-in for the phone's web browser (PocketIE, started as "IExplore.exe <url>" on Windows
// Mobile). There is no phone browser here: Navigate() records each URL it is asked to open by
// appending one line "<url>" to "browsed.txt" in the working directory.
using System.IO;

namespace Microsoft.WindowsMobile.Browser
{
    /// <summary>
    /// The phone's browser.
    /// </summary>
    public static class PocketIE
    {
        /// <summary>
        /// Log of the URLs opened, in the working directory.
        /// </summary>
        public const string BROWSE_LOG = "browsed.txt";

        private static object browseLock = new object();

        /// <summary>
        /// Opens the URL: appends it as one line to the browse log. Throws IOException when the log
        /// cannot be written, as a browser that fails to start does.
        /// </summary>
        public static void Navigate(string url)
        {
            lock (browseLock)
            {
                File.AppendAllText(BROWSE_LOG, url + "\n");
            }
        }
    }
}
