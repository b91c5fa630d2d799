// Stand-in for Microsoft.WindowsMobile.Status.SystemState (the phone's state notifications on
// Windows Mobile). This host has no phone line, so no call is ever being placed.
namespace Microsoft.WindowsMobile.Status
{
    /// <summary>
    /// Phone state read by the navigation pause check.
    /// </summary>
    public static class SystemState
    {
        /// <summary>
        /// True while an outgoing call is being dialled; there are no calls here, so false.
        /// </summary>
        public static bool PhoneCallCalling
        {
            get { return false; }
        }
    }
}
