namespace com.microsoft.gps
{
    /// <summary>
    /// State of the GPS device carried by DeviceStateChangedEventArgs. Nothing in the application
    /// reads its details, so it carries none.
    /// </summary>
    public class GpsDeviceState
    {
    }
}
