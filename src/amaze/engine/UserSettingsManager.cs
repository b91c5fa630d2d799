namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Values of the weather-on-map state kept in the user settings. It is a 0/1 flag, which the
    /// map screen toggles as 1 minus the value.
    /// </summary>
    public class UserSettingsManager
    {
        public const int NO_DATA_ARRIVED = 0;
        public const int ALL_DATA_ARRIVED = 1;
    }
}
