namespace com.renvavo.infra.location.api
{
    /// <summary>
    /// Where the location engine's readings come from: the GPS receiver or the demo drive.
    /// </summary>
    public enum LocationProviderTypes
    {
        LOCATION_PROVIDER_GPS,
        LOCATION_PROVIDER_DEMO
    }
}
