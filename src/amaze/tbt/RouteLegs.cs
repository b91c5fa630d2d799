/*
 * Collects a route's legs around a driver position and heading and picks the leg the driver is
 * most likely on. reInit stores the driver state and clears old legs. addLeg then measures each
 * new leg against that position and keeps the smallest distance seen, which getDriverLeg passes
 * into every leg's grade. Legs added before reInit are measured against the default coordinate.
 */
using System.Text;
using System.Collections;

namespace com.renvavo.amaze.tbt
{
    public class RouteLegs
    {

        private double driverAzimuthInDegrees;
        private com.renvavo.amaze.engine.Coord driverCoord;
        private double minDistanceToDriverInMeters;
        /// <summary>
        /// Holds LegData objects in insertion order; this non-generic list needs a cast on every
        /// read.
        /// </summary>
        private ArrayList legs;

        public RouteLegs()
        {
            driverAzimuthInDegrees = -1.0;
            minDistanceToDriverInMeters = System.Double.MaxValue;
            driverCoord = new com.renvavo.amaze.engine.Coord();
            legs = new ArrayList();
        }

        public void reInit(double driverAzimuthInDegrees, com.renvavo.amaze.engine.Coord driverCoord)
        {
            minDistanceToDriverInMeters = System.Double.MaxValue;
            legs.Clear();
            this.driverAzimuthInDegrees = driverAzimuthInDegrees;
            this.driverCoord.copy(driverCoord);
        }

        public void addLeg(com.renvavo.amaze.engine.Coord startOfLegCoord, com.renvavo.amaze.engine.Coord endOfLegCoord,
                int sequenceInRoute)
        {
            LegData newLeg = new LegData(sequenceInRoute);
            newLeg.setLegCoordinates(startOfLegCoord, endOfLegCoord, this.driverCoord);
            this.legs.Add(newLeg);
            // Ties also replace the minimum, and the value only shrinks as legs are added until
            // the next reInit.
            double distanceToDriver = newLeg.getDistanceToDriverInMeters();
            if (distanceToDriver <= minDistanceToDriverInMeters)
            {
                minDistanceToDriverInMeters = distanceToDriver;
            }
        }

        /// <summary>
        /// Linear search by the index each leg reports, not by list position; -1.0 means no leg has
        /// that index.
        /// </summary>
        public double getLegLengthInMeters(int legIndex)
        {
            int legCount = this.legs.Count;
            for (int i = 0; i < legCount; i++)
            {
                LegData leg = (LegData)this.legs[i];
                if (leg != null && leg.getIndex() == legIndex)
                {
                    return leg.getLengthInMeters();

                }
            }
            return -1.0;
        }

        public LegData getDriverLeg()
        {
            // Because grade starts at -1.0, a leg graded below -1 is never chosen. The >=
            // comparison lets a later leg win a tie, and an empty list returns null.
            double grade = -1.0;
            LegData driverLeg = null;
            int legCount = this.legs.Count;

            for (int i = 0; i < legCount; i++)
            {
                LegData tempLeg = (LegData)this.legs[i];
                if (tempLeg != null)
                {
                    double tempGrade = tempLeg.calcGrade(driverAzimuthInDegrees, minDistanceToDriverInMeters);
                    if (tempGrade >= grade)
                    {
                        grade = tempGrade;
                        driverLeg = tempLeg;
                    }
                }
            }
            return driverLeg;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            int legCount = this.legs.Count;
            for (int i = 0; i < legCount; i++)
            {
                LegData tempLeg = (LegData)this.legs[i];
                if (tempLeg != null)
                {
                    sb.Append(tempLeg.ToString()).Append("\n");
                }

            }
            return sb.ToString();
        }
    }
}
