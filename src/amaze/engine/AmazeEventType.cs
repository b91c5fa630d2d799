namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Actions chosen on an exposed ad. The value, as a number string, is the action id of the
    /// message box's AmazeDataObject, and LNScreenManager.handleAdAction switches on it.
    /// </summary>
    public enum AmazeEventType
    {
        CALL_EVENT_TYPE = 1,
        GPSORSEARCHTEMP_EVENT_TYPE = 2,
        NAVIGATETO_EVENT_TYPE = 6,
        /// <summary>
        /// handleAdAction sets the chosen point as the route source.
        /// </summary>
        SELECT_SOURCE_FOR_ROUTE_EVENT_TYPE = 7,
        /// <summary>
        /// handleAdAction sets the chosen point as the route destination.
        /// </summary>
        SELECT_FOR_ROUTE_EVENT_TYPE = 8,
        PLAYVIDEO_EVENT_TYPE = 9,
        PLAYAUDIO_EVENT_TYPE = 10,
        BROWSEURL_EVENT_TYPE = 11,
        VIEWDETAILS_EVENT_TYPE = 12
    }
}
