/*
 * Describes one leg of a route, the segment between two coordinates, and measures how well it
 * matches a driver's position and heading. setLegCoordinates copies the endpoints and computes the
 * leg's length and azimuth. It then finds the driver's distance to the leg: the perpendicular
 * distance when the foot of the perpendicular lies within the leg's bounding box, otherwise the
 * distance to the nearer endpoint. calcGrade must run after that call, because it reads the
 * azimuth and driver distance, which stay -1 until then. It scores the leg by heading agreement
 * plus a distance ratio against a minimum distance supplied by the caller.
 */
using System;
using com.renvavo.amaze.engine;


namespace com.renvavo.amaze.tbt
{
    #region LegData class
    public class LegData
    {
        private Coord startOfLegCoord;
        private Coord endOfLegCoord;
        private double lengthInMeters;
        private double azimuthInDegrees;
        private double distanceToDriverInMeters;
        private double azimuthDiffInDegrees;
        private double minDistanceToNodeInMeters;
        private double perpendicularDistanceInMeters;
        private Coord crossPointCoord;
        private int index;

        /// <summary>
        /// Stays -1 until calcGrade runs; it is kept only for ToString.
        /// </summary>
        private double grade;

        /// <summary>
        /// Sets -1 as the marker for values not yet computed. The Coord objects are created here so
        /// later calls can fill them in place instead of replacing them.
        /// </summary>
        public LegData()
        {
            this.startOfLegCoord = new Coord();
            this.endOfLegCoord = new Coord();
            this.lengthInMeters = -1;
            this.azimuthInDegrees = -1;
            this.azimuthDiffInDegrees = -1;
            this.distanceToDriverInMeters = -1;
            this.minDistanceToNodeInMeters = -1;
            this.perpendicularDistanceInMeters = -1;
            this.crossPointCoord = new Coord();
            this.index = -1;
            this.grade = -1;
        }

        /// <summary>
        /// Chains to the default constructor first, so every other field gets the same -1 defaults
        /// and only the index differs.
        /// </summary>
        public LegData(int index) : this()
        {
            this.index = index;
        }

        public int getIndex()
        {
            return this.index;
        }
        
        public double getLengthInMeters()
        {
            return this.lengthInMeters;
        }
        public double getDistanceToDriverInMeters()
        {
            return this.distanceToDriverInMeters;
        }
        public double getAzimuthDiffInDegrees()
        {
            return this.azimuthDiffInDegrees;
        }
        public Coord getCrossPointCoord()
        {
            return this.crossPointCoord;
        }
        
        public void setLegCoordinates(Coord startOfLegCoord, Coord endOfLegCoord, Coord driverCoord)
        {
            // Fills the leg's own Coord objects through copy rather than keeping the caller's
            // references.
            this.startOfLegCoord.copy(startOfLegCoord);
            this.endOfLegCoord.copy(endOfLegCoord);
                  
            // calc length
            this.lengthInMeters = this.startOfLegCoord.distance(this.endOfLegCoord);
            
            // calc azimuth
            this.azimuthInDegrees = this.startOfLegCoord.azimuthTo(this.endOfLegCoord);
    
            // get distance from driver's coordinate to the link
            this.perpendicularDistanceInMeters = getDistanceOfPointToLine(driverCoord, this.startOfLegCoord, this.endOfLegCoord, this.crossPointCoord);
    
            // Must follow the getDistanceOfPointToLine call, because that call writes
            // crossPointCoord, which this test reads.
            if (this.isCrossCoordInsideLeg())
            {
                // driver coordinate is closest to the point we got on the link (2 points of link and perpendicular from driver's coordinate)
                this.distanceToDriverInMeters = this.perpendicularDistanceInMeters;
            }
            else
            {
                // we need to measure to separated points on the link
                double distToStartOfLeg = driverCoord.distance(this.startOfLegCoord);
                double distToEndOfLeg = driverCoord.distance(this.endOfLegCoord);
    
                // see which is the nearest to driver
                if (distToStartOfLeg <= distToEndOfLeg)
                {
                    // On a tie the start node is chosen.
                    this.minDistanceToNodeInMeters = distToStartOfLeg;
                }
                else
                {
                    this.minDistanceToNodeInMeters = distToEndOfLeg;
                }
                
                // minDistanceToNodeInMeters is set only on this branch, so it keeps its earlier
                // value whenever the perpendicular distance is used.
                this.distanceToDriverInMeters = this.minDistanceToNodeInMeters;
            }
        }
        
        public double calcGrade(double driverAzimuthInDegrees, double minDistanceToDriverInMeters)
        {
            double grade1;

            double grade2 = 0;

            // Folds the difference into the range 0..180. For example, a driver heading of 350 and
            // a leg azimuth of 10 give 340, which becomes 20, so grade1 = 160/180 ≈ 0.889.
            this.azimuthDiffInDegrees = Math.Abs(driverAzimuthInDegrees - this.azimuthInDegrees);
            if (this.azimuthDiffInDegrees > 180)
            {
                this.azimuthDiffInDegrees = 360 - this.azimuthDiffInDegrees;
            }

            // first grade value: azimuths compare
            grade1 = (180 - this.azimuthDiffInDegrees) / 180;

            // second grade value: driver's vs. min distance from other legs
            bool bNoValue = false;

            // The caller passes the smallest driver distance among the legs it compares. When that
            // minimum is 0 and this leg is the one at distance 0, grade2 is fixed at 1 and the
            // division is skipped.
            if (minDistanceToDriverInMeters == 0)
            {
                // this is the minimum distance relatively to other legs
                if (this.distanceToDriverInMeters == 0)
                {
                    grade2 = 1;
                    bNoValue = true;
                }
                else
                {
                    // use some number other than 0 (because of need to divide)
                    minDistanceToDriverInMeters = 0.1;
                }
            }

            if (!bNoValue)
            {
                // The ratio is at most 1 for the nearest leg and shrinks for farther legs. For
                // example, a minimum of 5 and this leg's distance of 20 give 0.25; added to a
                // grade1 of 0.889, the total is about 1.139. A leg that is both nearest and fully
                // aligned scores 2.
                grade2 = minDistanceToDriverInMeters / this.distanceToDriverInMeters;
            }

            this.grade = grade1 + grade2;
            return this.grade;
        }
        
        /// <summary>
        /// Prints every computed field, so any field still at -1 shows which step has not run yet.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("\n===== leg data =====\n");
            sb.Append("index: ").Append(this.index).Append("\n");
            sb.Append("start coord: ").Append(this.startOfLegCoord.ToString()).Append("\n");
            sb.Append("end coord: ").Append(this.endOfLegCoord.ToString()).Append("\n");
            sb.Append("length: ").Append(this.lengthInMeters).Append("\n");
            sb.Append("azimuth: ").Append(this.azimuthInDegrees).Append("\n");
            sb.Append("min. dist. to node: ").Append(this.minDistanceToNodeInMeters).Append("\n");
            sb.Append("perpendicular dist.: ").Append(perpendicularDistanceInMeters).Append("\n");
            sb.Append("dist. to driver: ").Append(this.distanceToDriverInMeters).Append("\n");
            sb.Append("azimuth diff.: ").Append(this.azimuthDiffInDegrees).Append("\n");
            sb.Append("grade: ").Append(this.grade).Append("\n");

            sb.Append("====================");

            return sb.ToString();
        }

        /// <summary>
        /// An inclusive axis-aligned bounding-box test on the integer East/North values. The
        /// endpoints are ordered first so the test works whatever direction the leg runs.
        /// </summary>
        private bool isCrossCoordInsideLeg()
        {
            // start with X coordinates
            int xLeft = this.startOfLegCoord.East;
            int xRight = this.endOfLegCoord.East;

            // edge might be right-to-left, so switch coordinates if needed
            if (this.endOfLegCoord.East < this.startOfLegCoord.East)
            {
                xLeft = this.endOfLegCoord.East;
                xRight = this.startOfLegCoord.East;
            }

            // continue with Y coordinates
            int yBottom = this.startOfLegCoord.North;
            int yTop = this.endOfLegCoord.North;

            // edge might be bottom-to-top, so switch coordinates if needed
            if (this.endOfLegCoord.North < this.startOfLegCoord.North)
            {
                yBottom = this.endOfLegCoord.North;
                yTop = this.startOfLegCoord.North;
            }

            if ((this.crossPointCoord.East >= xLeft) &&
                (this.crossPointCoord.East <= xRight) &&
                (this.crossPointCoord.North >= yBottom) &&
                (this.crossPointCoord.North <= yTop))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Projects the point onto the infinite line through the two leg ends. It writes the foot
        /// of the perpendicular into crossPointUTMCoord as an output and returns the integer
        /// Euclidean distance in the same East/North units.
        /// </summary>
        private int getDistanceOfPointToLine(Coord pointUTMCoord, Coord lineStartUTMCoord, Coord lineEndUTMCoord, Coord crossPointUTMCoord)
        {
            double nLineSlope;
            double nPerpLineSlope;
            int nDistOfGpsFromLine;
    
            // check for "vertical" line
            if ((float) (lineStartUTMCoord.East - lineEndUTMCoord.East) == 0)
            {
                // For a line with constant East, the foot takes the line's East and the point's
                // North. This also avoids a zero division in the slope.
                crossPointUTMCoord.East = lineStartUTMCoord.East;
                crossPointUTMCoord.North = pointUTMCoord.North;
            }
            // check for "horizontal" line
            else if ((float) (lineStartUTMCoord.North - lineEndUTMCoord.North) == 0)
            {
                crossPointUTMCoord.East = pointUTMCoord.East;
                crossPointUTMCoord.North = lineStartUTMCoord.North;
            }
            else
            {
                // all other cases
                nLineSlope = (double) (lineStartUTMCoord.North - lineEndUTMCoord.North) / (double) (lineStartUTMCoord.East - lineEndUTMCoord.East);
                // The perpendicular's slope is -1/m. This variable holds its negation, which is
                // why it is added rather than subtracted in the intersection formula below.
                nPerpLineSlope = 1 / nLineSlope;
    
                // calc x of crossing temp outgoing road with perpendicular line
                double nCrossPointFromEquations = ((nLineSlope * lineStartUTMCoord.East) - lineStartUTMCoord.North + (nPerpLineSlope * pointUTMCoord.East) + pointUTMCoord.North) / (nLineSlope + nPerpLineSlope);
                // The North of the foot comes from putting the solved East back into the leg's
                // line equation.
                double nCrossPointTemp = nLineSlope * (nCrossPointFromEquations - lineStartUTMCoord.East) + lineStartUTMCoord.North;
                
                // save coordinates of cross point
                crossPointUTMCoord.East = (int) (nCrossPointFromEquations + .5);
                crossPointUTMCoord.North = (int) (nCrossPointTemp + .5);
            }
    
            // compute current distance
            int nDx = crossPointUTMCoord.East - pointUTMCoord.East;
            int nDy = crossPointUTMCoord.North - pointUTMCoord.North;
            // The cast truncates the result. For example, dx 3 and dy 4 give 5, while dx 1 and dy
            // 1 give 1.41, which becomes 1.
            nDistOfGpsFromLine = (int) Math.Sqrt(nDx * nDx + nDy * nDy);
    
            return nDistOfGpsFromLine;
        }
    }
    #endregion LegData class
}
