/*
 * Converts a Berlin latitude and longitude to UTM and back, checking the zone and that the round
 * trip lands within about 0.01 degree.
 */
using com.renvavo.amaze.engine;
using Xunit;

namespace Amaze.Tests
{
    public class LocationConverterTests
    {
        [Fact]
        public void LatLonGoesToUtmAndBack()
        {
            // Berlin, 52.52 N 13.405 E lies in UTM zone 33, northern half.
            long[] utm = new long[5];
            LocationConverter.LL_To_UTM(13.405, 52.52, utm, 0);
            // The converter's output fields become a Coord: east, north, zone, and a flag where 1
            // means the northern half.
            Coord c = new Coord((int)utm[0], (int)utm[1], (byte)utm[2], utm[3] == 1);
            double[] ll = LocationConverter.UTM_WGS84_To_LL(c);
            Assert.Equal(33, utm[2]);
            Assert.InRange(ll[0], 52.51, 52.53);
            Assert.InRange(ll[1], 13.40, 13.41);
        }
    }
}
