using System;


namespace com.renvavo.amaze.tbt {

    /// <summary>
    /// Holds an edge's exit flag and its angle. An angle of INIT_VALUE (-1) means it is not set.
    /// </summary>
    public class EdgeTopology {
        public const int INIT_VALUE = -1;
        public const int ANGLE_ROUNDING = 10;

        private bool isExit;
        private int angle;

        public EdgeTopology()
        {
            isExit = false;
            angle = INIT_VALUE;
        }

        public EdgeTopology(int iIsExit, int iAngle)
        {
            // Only 1 means exit. Any other int, including 2, gives false.
            isExit = iIsExit == 1;
            angle = iAngle;
        }

        public EdgeTopology(EdgeTopology otherEdge)
        {
            // A null source leaves the fields at their C# defaults, false and 0, not INIT_VALUE.
            if (otherEdge != null)
            {
                // copy data from other edge
                this.setAngle(otherEdge.getAngle());
                this.setIsExit(otherEdge.getIsExit());
            }
        }

        /**
         * Set isExit of edge.
         * 
         * @param bIsExit
         *            Whether the edge is exit
         */
        public void setIsExit(bool bIsExit)
        {
            this.isExit = bIsExit;
        }

        public void setAngle(int iAngle)
        {
            this.angle = iAngle;
        }

        /**
         * Get the IsExit of edge.
         * 
         * @return Whether the edge is exit
         */
        public bool getIsExit()
        {
            return isExit;
        }

        /**
         * Get the angle of edge.
         * 
         * @return angle of edge
         */
        public int getAngle()
        {
            return this.angle;
        }

        public bool isAdjacentTo(int angle, int delta)
        {
            // The bound is strict. For example, angles 30 and 40 with delta 10 give 10 < 10, which
            // is false.
            return Math.Abs(this.getAngle() - angle) < delta;
        }

        /// <summary>
        /// Throws if otherEdge is null.
        /// </summary>
        public bool isAdjacentTo(EdgeTopology otherEdge, int delta)
        {
            return this.isAdjacentTo(otherEdge.getAngle(), delta);
        }

        public override string ToString()
        {
            return " " + this.getAngle() + ", " + this.getIsExit();
        }
    }
}
