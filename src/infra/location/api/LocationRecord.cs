using com.renvavo.amaze.engine;

namespace com.renvavo.infra.location.api
{
    /// <summary>
    /// One position reading: the UTM coordinate (null before the first fix), the speed in m/s
    /// (-1 when unknown) and the azimuth in degrees clockwise from north.
    /// </summary>
    public class LocationRecord
    {
        public Coord coord;
        public int speed;
        public double azimuth;

        public LocationRecord(Coord coord, int speed, double azimuth)
        {
            this.coord = coord;
            this.speed = speed;
            this.azimuth = azimuth;
        }
    }
}
