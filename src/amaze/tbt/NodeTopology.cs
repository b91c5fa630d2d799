/*
 * Models the branches of a route node as an array of edges, each with an angle and an exit flag,
 * plus the counters totalExits and exitNum. Callers build the array with initEdges and fill it
 * with setEdge. They may then call separateCloseEdges, which nudges stored angles apart and uses
 * isEdgePairBidi to leave near-overlapping two-way pairs alone. getRealExitNumber maps the
 * exitNum-th exit onto an edge index, and the copy constructor gives each slot a new edge object.
 */
namespace com.renvavo.amaze.tbt
{

    /// <summary>
    /// This class represents either an Orgin or a Destination in a Route
    /// </summary>
    public class NodeTopology
    {
        // We use dynamic arrays instead of fixed arrays because a multiple exit
        // can lead to more than 2 lanes 
        private int totalExits;
        /// <summary>
        /// One-based position of the taken exit among edges flagged as exits; getRealExitNumber
        /// compares a running count of exit edges against it.
        /// </summary>
        private int exitNum;
        private bool isExitWithPeler;
        /// <summary>
        /// Stays null until initEdges or the copy constructor fills it; setEdge, getRealExitNumber
        /// and getNumOfEdges read it without a null check.
        /// </summary>
        private EdgeTopology[] edges = null;
        public const int INIT_VALUE = -1;
        public const int DELTA_ANGLE_FOR_BIDI_ROADS = 30;
        private bool isBrittishRoadType;


        public NodeTopology()
        {
        	totalExits = INIT_VALUE;
        	exitNum = INIT_VALUE;
            isExitWithPeler = false;
            isBrittishRoadType = false;

        }
        
        /// <summary>
        /// Leaves edges null and isBrittishRoadType false, so initEdges must run before setEdge.
        /// </summary>
        public NodeTopology(int iTotalExits, int iExitNo, bool isExitWithPeler)
        {
        	this.totalExits = iTotalExits;
        	this.exitNum  = iExitNo;
            this.isExitWithPeler = isExitWithPeler;
        	this.edges = null;
        }
        
        public NodeTopology(NodeTopology otherNode)
        {
            // A null source leaves every field at its language default (0, false, null), not at
            // INIT_VALUE.
            if (otherNode != null)
            {
                setTotalExits(otherNode.getTotalExits());
                setExitNum(otherNode.getExitNum());
                setExitWithPeler(otherNode.getExitWithPeler());
                setBrittishRoadType(otherNode.getBrittishRoadType());
                EdgeTopology[] otherEdges = otherNode.getEdges();
                if (otherEdges != null)
                {
                    int size = otherEdges.Length;
                    edges = new EdgeTopology[size];
                    for (int i = 0; i < size; ++i)
                    {
                        // Each slot gets a new EdgeTopology built from the source edge, so the two
                        // nodes hold distinct edge objects.
                        edges[i] = new EdgeTopology(otherEdges[i]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Replaces any existing array with size fresh default edges, so earlier angles and exit
        /// flags are lost.
        /// </summary>
        public void initEdges(int size)
        {
            edges = new EdgeTopology[size];
            for (int i = 0; i < size; i++)
            {
                edges[i] = new EdgeTopology();
            }
        }
        
        public void setEdge(int edgeNum, int angle, bool isExit)
        {
            // Indexes outside the array are ignored silently instead of throwing.
            if (edgeNum >= 0 && edgeNum < edges.Length)
            {
                edges[edgeNum].setAngle(angle);
                edges[edgeNum].setIsExit(isExit);
            }
        }
        
        public bool isEdgePairBidi(EdgeTopology firstEdge, EdgeTopology secondEdge)
        {
            bool isBidi = false;
            if (firstEdge != null && secondEdge != null)
            {
                int firstAngle = firstEdge.getAngle();
                int secondAngle = secondEdge.getAngle();

                // Angles on opposite sides of 180 are rewrapped by subtracting 360 from the larger
                // one before comparing. For 10 and 350, 350 becomes -10 and the gap is 20, within
                // DELTA_ANGLE_FOR_BIDI_ROADS. An angle of exactly 180 is never rewrapped.
                if (firstAngle < 180 && secondAngle > 180) 
                {
                    secondAngle -= 360;
                }
                else if (firstAngle > 180 && secondAngle < 180) 
                {
                    firstAngle -= 360;
                }
                // The accepted exit-flag pattern depends on the road type: the second edge is the
                // exit on British roads and the first edge otherwise. A pair of two non-exit edges
                // also qualifies.
                if (getBrittishRoadType() == true && secondEdge.getIsExit() == true &&
                    firstEdge.getIsExit() == false ||
                    (getBrittishRoadType() == false && firstEdge.getIsExit() == true && 
                    secondEdge.getIsExit() == false ||
                    firstEdge.getIsExit() == false && secondEdge.getIsExit() == false)
                    && System.Math.Abs(firstAngle - secondAngle) <= DELTA_ANGLE_FOR_BIDI_ROADS)
                {
                    isBidi = true;
                }
            }
            return isBidi;
        }
        /// <summary>
        /// Modifies angles in place. A two-edge node whose edges are roughly opposite is turned 45
        /// degrees as a whole. Otherwise each adjacent pair closer than minDeltaAngle is pushed
        /// apart, unless the pair is bidirectional.
        /// </summary>
        public void separateCloseEdges(int minDeltaAngle)
        {
            if (edges != null && edges.Length > 1)
            {
                if (edges.Length == 2)
                {
                    // Check whether this node is just split on 2
                    int first = edges[0].getAngle();
                    int second = edges[1].getAngle();
                    if (first < 180 && second > 180)
                    {
                        second -= 360;
                    }
                    else if (first > 180 && second < 180)
                    {
                        first -= 360;
                    }
                    int delta = System.Math.Abs(first - second);
                    // Example: 170 and 350 normalise to 170 and -10, so delta is 180, and first
                    // lies in (135, 180]. Both stored angles then drop by 45, giving 125 and 305.
                    if (delta > 140 && delta < 220)
                    {
                        if ((first > 135 && first <= 180) ||
                            // Pay attention that 180 is because we don't know what was the original angle of first,
                            // could be -179, or 0, or some other value
                            (first > 0 && first < 45))
                        {
                            if (first > 90)
                            {
                                // The shift is applied to the stored angles, not the normalised
                                // copies, so the edges keep their original wrap.
                                edges[0].setAngle(edges[0].getAngle() - 45);
                                edges[1].setAngle(edges[1].getAngle() - 45);
                            }
                            else
                            {
                                edges[0].setAngle(edges[0].getAngle() + 45);
                                edges[1].setAngle(edges[1].getAngle() + 45);
                            }
                            // Returning here skips the pairwise pass, so a rotated two-edge node
                            // is never also spread.
                            return;
                        }
                    }
                }
                // from 0 to n-2
                for (int i = 0; i < edges.Length - 1; i++)
                {
                    // Pairs are visited in array order, and each step reads angles that the
                    // previous step may already have moved.
                    int first = edges[i].getAngle();
                    int second = edges[i + 1].getAngle();
                    if (first < 180 && second > 180)
                    {
                        second -= 360;
                    }
                    else if (first > 180 && second < 180)
                    {
                        first -= 360;
                    }
                    int delta = System.Math.Abs(first - second);

                    if (delta < minDeltaAngle && isEdgePairBidi(edges[i], edges[i + 1]) == false)
                    {
                        // Writes the normalised values, so a result can be negative, and halving
                        // uses integer division. With minDeltaAngle 20, the angles 110 and 100
                        // become 120 and 90; the gap widens only when the earlier edge has the
                        // larger angle.
                        edges[i].setAngle(first + minDeltaAngle / 2);
                        edges[i + 1].setAngle(second - minDeltaAngle / 2);
                    }

                }
            }

        }

        public void setTotalExits(int iTotalExits)
        {
        	this.totalExits = iTotalExits;
        }
        
        public void setExitNum(int iExitNo)
        {
        	this.exitNum = iExitNo;
        }

        public void setExitWithPeler(bool isExitWithPeler)
        {
            this.isExitWithPeler = isExitWithPeler;
        }
        
        public int  getTotalExits()
        {
        	return totalExits;
        }
        
        public int  getExitNum()
        {
        	return exitNum;
        }

        /// <summary>
        /// Counts exit-flagged edges from index 0 and returns the index where the count reaches
        /// exitNum. With exits at indexes 1 and 3 and an exitNum of 2, the result is 3. An exitNum
        /// of zero, a negative one, or one beyond the exit count yields INIT_VALUE.
        /// </summary>
        public int getRealExitNumber()
        {
            int numExit = 0;
            for (int i = 0; i < edges.Length; ++i)
            {
                if (edges[i].getIsExit() == true)
                {
                    ++numExit;
                    if (numExit == getExitNum())
                        return i;
                }
            }
            return INIT_VALUE;
        }

        public bool getExitWithPeler()
        {
            return isExitWithPeler;
        }

        public int getNumOfEdges()
        {
            return edges.Length;
        }
        
        public EdgeTopology[] getEdges()
        {
            return edges;
        }

        public override string ToString()
        {
        	string ret = "Node: exit number="+this.getExitNum()+
        	"\nTotal exits: "+this.getTotalExits()+
            "\nIs Brittish: "+this.getBrittishRoadType()+"\n";
        	if(edges != null)
        	{
        		ret += "Total edges: "+ edges.Length +"\n";
        		for(int i=0;i<edges.Length;i++)
        		{
        			// Each edge is written as a setEdge call line, using the edge's own ToString
        			// for the arguments.
        			ret+="setEdge("+ i +","+edges[i]+");\n";
        		}
        	}
        			
            return ret;
        }

        public void setBrittishRoadType(bool isBrittish)
        {
            isBrittishRoadType = isBrittish;
        }

        public bool getBrittishRoadType()
        {
            return isBrittishRoadType;
        }
    }
}
