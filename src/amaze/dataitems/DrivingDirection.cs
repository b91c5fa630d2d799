/*
 * Holds one route maneuver (its direction code, length, speed limit, time, street, stay side,
 * coordinate and junction topology) and turns it into arrays of integer narration codes and a
 * drawn icon. Setting the direction code also sets or clears the drive-left flag on the
 * NodeTopology, and getIcon later passes that flag to LNGraphicsFactory through a static field.
 * getNarrationSequence picks a distance code from the Navigator alert-distance constants and
 * follows it with a maneuver code. getCombinedNarrationSequence joins two maneuvers' last-alert
 * sequences. Topology is filled by initTopology, which sets the exit counts and calls initEdges
 * with the edge count, and then by setEdgeTopology, which writes edges by index.
 */
using System;
using System.Drawing;
using com.renvavo.amaze.tbt;
using com.renvavo.amaze.engine;
namespace com.renvavo.amaze.dataitems
{
	public class DrivingDirection
         : DataItem
	{
		/// <summary>
		/// Values for m_StaySide; isAContinue treats a maneuver as a plain continue only while the
		/// stay side is STAY_NO_SIDE.
		/// </summary>
		public const byte STAY_NO_SIDE    = 0; 
		public const byte STAY_RIGHT_SIDE = 1;
		public const byte STAY_LEFT_SIDE  = 2;


		/// <summary>
		/// Members are numbered in sequence from 0, and only ARRIVAL is fixed at 100.
		/// setDirectionCode(int) casts raw integers to this enum, so inserting a member anywhere
		/// but the end shifts the value of every member after it.
		/// </summary>
		public enum DirectionCode : int
		{
			DIRECTION_CODE_NONE = 0,
			DIRECTION_CODE_START_POINT,
			DIRECTION_CODE_RIGHT_TO,
			DIRECTION_CODE_LEFT_TO,
			DIRECTION_CODE_STRAIGHT_AT,
			DIRECTION_CODE_RIGHT_AT_SQUARE,
			DIRECTION_CODE_LEFT_AT_SQUARE,
			DIRECTION_CODE_CONTINUE_AT_SQUARE,
			DIRECTION_CODE_END_POINT,
			DIRECTION_CODE_CONTINUE_TO,
			DIRECTION_CODE_CONTINUE_AT,
			DIRECTION_CODE_SAME_POINT,
			DIRECTION_CODE_U_TURN,
			DIRECTION_CODE_EXIT_TO_RIGHT,
			DIRECTION_CODE_EXIT_TO_LEFT,
			DIRECTION_CODE_STAY_TO_YOUR_RIGHT,
			DIRECTION_CODE_STAY_TO_YOUR_LEFT,
			DIRECTION_CODE_SLIGHT_RIGHT_TO,
			DIRECTION_CODE_SLIGHT_LEFT_TO,
			DIRECTION_CODE_HARD_RIGHT_TO,
			DIRECTION_CODE_HARD_LEFT_TO,
			DIRECTION_CODE_BOARD_FERRY,
			DIRECTION_CODE_LEAVE_FERRY,
			DIRECTION_CODE_CHANGE_STATE,
			DIRECTION_CODE_BOARD_FERRY_AND_CHANGE_STATE,
            DIRECTION_CODE_RIGHT_AT_SQUARE_DRIVE_LEFT,
            DIRECTION_CODE_LEFT_AT_SQUARE_DRIVE_LEFT,
            DIRECTION_CODE_CONTINUE_AT_SQUARE_DRIVE_LEFT,
            DIRECTION_CODE_LEFT_U_TURN,
            DIRECTION_CODE_IN_THE_SQUARE,
            DIRECTION_CODE_IN_THE_SQUARE_DRIVE_LEFT,
			DIRECTION_CODE_ARRIVAL = 100
		}
		
		private DirectionCode m_iDirectionCode;
		private int m_iLengthInMeters;
		private int m_iAllowedSpeed;
		private int m_iEstimatedTimeInSeconds;
		private bool m_bIsRamp;
    	private byte m_StaySide;
    	private String m_Street;
        
        /// <summary>
        /// Created in Init. Besides edges and exit counts, it stores the drive-left flag that
        /// setBrittishRoadType and getBrittishRoadType read and write.
        /// </summary>
        private NodeTopology nodeTopology;
		private Coord coord;

        /// <summary>
        /// Init sets this to -1, and it stays -1 until setFromCoordIndex is called.
        /// </summary>
        protected int m_iFromCoordIndex;

        public void setFromCoordIndex(int iFromCoordIndex){
            m_iFromCoordIndex = iFromCoordIndex;
        }
        
        public int getFromCoordIndex(){
            return m_iFromCoordIndex;
        }
        
        /// <summary>
        /// ToString prints this type value at the start of its text.
        /// </summary>
        public override byte getType()
        {
			return 20;
        }
        
        public override String formattedString()
        {
            return ToString();
        }
        
        public override void onFocused(){}
        
        /// <summary>
        /// The cast does no range check. An int that matches no member is stored as is and falls to
        /// the default branches, so getNarrationSequence and getIcon return null for it.
        /// </summary>
        public void setDirectionCode(int iDirectionCode)
        {
            setDirectionCode((DirectionCode) iDirectionCode);
        }
        
        public void setDirectionCode(DirectionCode iDirectionCode)
        {
			m_iDirectionCode = iDirectionCode;
			// The drive-left codes and LEFT_U_TURN set the topology's British flag, and every
			// other code clears it. A call here therefore overrides an earlier
			// setBrittishRoadType(String) call.
			switch (iDirectionCode)
			{
				// British road type
				case DirectionCode.DIRECTION_CODE_RIGHT_AT_SQUARE_DRIVE_LEFT:
				case DirectionCode.DIRECTION_CODE_LEFT_AT_SQUARE_DRIVE_LEFT:
				case DirectionCode.DIRECTION_CODE_CONTINUE_AT_SQUARE_DRIVE_LEFT:
                case DirectionCode.DIRECTION_CODE_LEFT_U_TURN:
                case DirectionCode.DIRECTION_CODE_IN_THE_SQUARE_DRIVE_LEFT:
					setBrittishRoadType(true);
					break;

				default:
					setBrittishRoadType(false);
					break;
			}
        }
        
        public DirectionCode getDirectionCode()
        {
        	return m_iDirectionCode;
        }
        
        public void setLengthInMeters(int iLengthInMeters)
        {
			m_iLengthInMeters = iLengthInMeters;
        }

        public int getLengthInMeters()
        {
        	return m_iLengthInMeters;
        }
        
        public void setAllowedSpeed(int iAllowedSpeed)
        {
			m_iAllowedSpeed = iAllowedSpeed;
        }
        
        public int getAllowedSpeed()
        {
        	return m_iAllowedSpeed;
        }
        
        public void setIsRamp(bool bIsRamp)
        {
			m_bIsRamp = bIsRamp;
        }
        
        public bool getIsRamp()
        {
        	return m_bIsRamp;
        }
        
        public void setStaySide(byte iStaySide)
        {
			m_StaySide = iStaySide;
        }
        
        public byte getStaySide()
        {
        	return m_StaySide;
        }
        
		public DrivingDirection()
			:base()
		{
			Init();
		}
		
		/// <summary>
		/// Resets every field except the estimated time. It also replaces the topology and
		/// coordinate with fresh instances, so any earlier topology setup is lost.
		/// </summary>
		protected void Init()
		{
			m_iDirectionCode = DirectionCode.DIRECTION_CODE_NONE;
			m_iFromCoordIndex = -1;
			
			m_iLengthInMeters = 0;
			m_iAllowedSpeed = 0;
			m_bIsRamp = false;
			m_StaySide = STAY_NO_SIDE;
			m_Street = "";

			nodeTopology = new NodeTopology();
			coord = new Coord();
		}

		/// <summary>
		/// Sets the exit counts first and then sizes the edges with initEdges(size), so edges set
		/// through setEdgeTopology must come after this call.
		/// </summary>
		public void initTopology(int size, int iTotalExits, int iExitNo, int iExitWithPeler)
		{
			setNodeTopology(iTotalExits, iExitNo, iExitWithPeler);
			nodeTopology.initEdges(size);
		}
		
		/// <summary>
		/// Only an iIsExit of exactly 1 marks the edge as an exit. Any other value, including 2 or
		/// -1, gives false.
		/// </summary>
		public void setEdgeTopology(int index, int iIsExit, int iAngle)
		{
			nodeTopology.setEdge(index, iAngle, (iIsExit == 1));
		}
		
		/// <summary>
		/// As with setEdgeTopology, only the value 1 for iExitWithPeler becomes true.
		/// </summary>
		public void setNodeTopology(int iTotalExits, int iExitNo, int iExitWithPeler)
		{
			nodeTopology.setTotalExits(iTotalExits);
			nodeTopology.setExitNum(iExitNo);
			nodeTopology.setExitWithPeler((iExitWithPeler == 1));
		}


		public NodeTopology getNodeTopology()
		{
			return nodeTopology;
		}

		
		/// <summary>
		/// Builds a multi-line text that ends with the topology's own ToString. The ramp flag and
		/// the stay side are not included.
		/// </summary>
		override public String ToString()
		{
			String strResult = "[" + getType() +
								"\nCode: " + m_iDirectionCode +
								",\nCoord idx: " + m_iFromCoordIndex +
								",\nStreet: " + m_Street +
								",\nLength: " + m_iLengthInMeters +
								",\nAllowed speed: " + m_iAllowedSpeed +
								",\nEstimated seconds: " + m_iEstimatedTimeInSeconds +
								",\n" + nodeTopology.ToString() +
								"]";
			return strResult;
		}

		/// <summary>
		/// Example: CONTINUE_TO with STAY_RIGHT_SIDE gives false, because a set stay side rules out
		/// a continue even for a straight code.
		/// </summary>
		public bool isAContinue()
		{
			return ((getStaySide() == STAY_NO_SIDE) && 
					(( m_iDirectionCode == DirectionCode.DIRECTION_CODE_CONTINUE_AT) ||
					 ( m_iDirectionCode == DirectionCode.DIRECTION_CODE_CONTINUE_TO) ||
					 ( m_iDirectionCode == DirectionCode.DIRECTION_CODE_STRAIGHT_AT)));
		}

		/// <summary>
		/// For the last alert distance the array holds only the maneuver code at index 0. For any
		/// other distance, index 0 holds a distance code and index 1 holds the maneuver code.
		/// Roundabouts add a trailing 133. A null return means there is nothing to narrate.
		/// </summary>
		public int[] getNarrationSequence(int alertDistance, bool isCalledForCombined)
		{
			int head = 1;
			int tail = 0;
			int headOffs = head;
			int tailOffs = tail;
			int len;
			
			// headOffs moves to 0 here because no distance code comes before the maneuver code at
			// the last alert.
			if (alertDistance == Navigator.LAST_ALERT_DIST_FROM_TURN)
			{
				len = 1;
				headOffs = 0;
			}
			else
			{
				len = 2;
			}
			
			int[] narSeq = new int[len];
			// Distances other than the three named ones and the last alert all use the
			// one-before-last code, so any unknown distance still gets a prefix.
			if (alertDistance == Navigator.THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_FIRST_CHANCE)
			{
				narSeq[tailOffs] = Navigator.code_three_before_last_alert_dist_from_turn_first_chance;
			} 
			else if (alertDistance == Navigator.THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_SECOND_CHANCE) 
			{
				narSeq[tailOffs] = Navigator.code_three_before_last_alert_dist_from_turn_second_chance;
			} 
			else if (alertDistance == Navigator.TWO_BEFORE_LAST_ALERT_DIST_FROM_TURN) 
			{
				narSeq[tailOffs] = Navigator.code_two_before_last_alert_dist_from_turn;
			} 
			else if (alertDistance != Navigator.LAST_ALERT_DIST_FROM_TURN) 
			{
				narSeq[tailOffs] = Navigator.code_one_before_last_alert_dist_from_turn;
			}
			
			DirectionCode code = getDirectionCode();
			switch (code)
			{
				case DirectionCode.DIRECTION_CODE_STRAIGHT_AT:
				case DirectionCode.DIRECTION_CODE_CONTINUE_TO:
				case DirectionCode.DIRECTION_CODE_CONTINUE_AT:
					narSeq[headOffs] = 47;
					break;
					
				case DirectionCode.DIRECTION_CODE_U_TURN:
                case DirectionCode.DIRECTION_CODE_LEFT_U_TURN:
					narSeq[headOffs] = 41;
					break;
				
				case DirectionCode.DIRECTION_CODE_LEFT_TO:
					narSeq[headOffs] = 5;
					break;
				
				case DirectionCode.DIRECTION_CODE_RIGHT_TO:
					narSeq[headOffs] = 3;
					break;
					
				case DirectionCode.DIRECTION_CODE_HARD_LEFT_TO:
					narSeq[headOffs] = 13;
					break;
					
				case DirectionCode.DIRECTION_CODE_HARD_RIGHT_TO:
					narSeq[headOffs] = 12;
					break;
				
				case DirectionCode.DIRECTION_CODE_SLIGHT_LEFT_TO:
					narSeq[headOffs] = 11;
					break;
				
				case DirectionCode.DIRECTION_CODE_SLIGHT_RIGHT_TO:
					narSeq[headOffs] = 10;
					break;
				
				case DirectionCode.DIRECTION_CODE_RIGHT_AT_SQUARE:
				case DirectionCode.DIRECTION_CODE_LEFT_AT_SQUARE:
				case DirectionCode.DIRECTION_CODE_CONTINUE_AT_SQUARE:
				case DirectionCode.DIRECTION_CODE_RIGHT_AT_SQUARE_DRIVE_LEFT:
				case DirectionCode.DIRECTION_CODE_LEFT_AT_SQUARE_DRIVE_LEFT:
				case DirectionCode.DIRECTION_CODE_CONTINUE_AT_SQUARE_DRIVE_LEFT:
					// Roundabout codes need edges, because the exit number read below comes from
					// the topology.
					if ((nodeTopology == null) || (nodeTopology.getEdges() == null))
					{
						return null;
					}
					
					// if British the exit index is from right to left
					int iExitNum = nodeTopology.getExitNum();
					if ((code == DirectionCode.DIRECTION_CODE_CONTINUE_AT_SQUARE_DRIVE_LEFT) ||
						(code == DirectionCode.DIRECTION_CODE_LEFT_AT_SQUARE_DRIVE_LEFT) ||
						(code == DirectionCode.DIRECTION_CODE_RIGHT_AT_SQUARE_DRIVE_LEFT))
					{
						iExitNum = nodeTopology.getTotalExits() - iExitNum + 1;
					}

					// Exit 1 maps to 19, and exit 4 maps to 19 + 4 - 1 = 22. Any exit above 10
					// passes 28, and the whole sequence becomes null.
					int iNarCode = 19 + iExitNum - 1;

					if (iNarCode > 28)
					{
            			narSeq = null;
					}
					else
					{
						// The distance code is saved here because the array is replaced below
						// whenever a trailing slot is added.
						int iPrevNarCode = -1;
						if (len == 2)
						{
							iPrevNarCode = narSeq[tailOffs];
						}

						// add tail
						if ((alertDistance != Navigator.LAST_ALERT_DIST_FROM_TURN) || isCalledForCombined)
						{	
							// Non-last alerts give [distance, exit code, 133]. A last alert for a
							// combined prompt gives [exit code, 133]. A plain last alert keeps
							// [exit code].
							len++;
							narSeq = new int[len];
							
							// A saved code of zero or less is not copied; that slot keeps the zero
							// value of the new array.
							if (iPrevNarCode > 0)
							{
								narSeq[tailOffs] = iPrevNarCode;
							}
						}

						narSeq[headOffs] = iNarCode;
						
						if ((alertDistance != Navigator.LAST_ALERT_DIST_FROM_TURN) || isCalledForCombined)
						{
							// headOffs + 1 is always the final slot, because len was increased by
							// one under the same condition.
							narSeq[headOffs + 1] = 133;
						}
					}
					
					break;
        				
        		case DirectionCode.DIRECTION_CODE_EXIT_TO_LEFT:
					narSeq[headOffs] = 36;
					break;
					
				case DirectionCode.DIRECTION_CODE_EXIT_TO_RIGHT:
					narSeq[headOffs] = 34;
					break;
				
				case DirectionCode.DIRECTION_CODE_STAY_TO_YOUR_LEFT:
					narSeq[headOffs] = 32;
					break;
					
				case DirectionCode.DIRECTION_CODE_STAY_TO_YOUR_RIGHT:
					narSeq[headOffs] = 30;
					break;
				
				case DirectionCode.DIRECTION_CODE_BOARD_FERRY:
				case DirectionCode.DIRECTION_CODE_BOARD_FERRY_AND_CHANGE_STATE:
					narSeq[headOffs] = 44;
					break;
				
				case DirectionCode.DIRECTION_CODE_LEAVE_FERRY:
					narSeq[headOffs] = 46;
					break;

				case DirectionCode.DIRECTION_CODE_CHANGE_STATE:
					narSeq[headOffs] = 48;
					break;

				case DirectionCode.DIRECTION_CODE_ARRIVAL:
					// Arrival picks code 90 at the last alert and 89 at every earlier distance.
					if (alertDistance == Navigator.LAST_ALERT_DIST_FROM_TURN)
					{
						narSeq[headOffs] = 90;
					}
					else
					{
						narSeq[headOffs] = 89;
					}
					
					break;
				
				// In-the-square codes have no spoken form, even though getIcon draws a roundabout
				// for them.
				case DirectionCode.DIRECTION_CODE_NONE:
				case DirectionCode.DIRECTION_CODE_IN_THE_SQUARE:
				case DirectionCode.DIRECTION_CODE_IN_THE_SQUARE_DRIVE_LEFT:
				default:
					narSeq = null;
					break;
			}

			return narSeq;
		}
		
		/// <summary>
		/// Returns null when either direction's last-alert sequence is null. Example: a first
		/// direction of RIGHT_TO and this one LEFT_TO give [3, 71, 5].
		/// </summary>
		public int[] getCombinedNarrationSequence(DrivingDirection firstDirection)
		{
			int[] totalNarSeq = null;

			// The combined flag makes a roundabout here end with 133, so a joined prompt keeps
			// that trailing code.
			int[] secondNarSeq = getNarrationSequence(Navigator.LAST_ALERT_DIST_FROM_TURN, true);
			if (secondNarSeq != null)
			{
				// Without a first direction the result is [71, this sequence], so the connecting
				// code still comes first.
				if (firstDirection == null)
				{
					totalNarSeq = new int[secondNarSeq.Length + 1];
					totalNarSeq[0] = 71;
					Array.Copy(secondNarSeq, 0, totalNarSeq, 1, secondNarSeq.Length);
				}
				else
				{
					int[] firstNarSeq = firstDirection.getNarrationSequence(Navigator.LAST_ALERT_DIST_FROM_TURN, true);
					if (firstNarSeq != null)
					{
						totalNarSeq = new int[firstNarSeq.Length + secondNarSeq.Length + 1];
						// Copy first sequence
						Array.Copy(firstNarSeq, 0, totalNarSeq, 0, firstNarSeq.Length);
						
						// Copy "And then"
						totalNarSeq[firstNarSeq.Length] = 71;
						
						// Copy second sequence
						Array.Copy(secondNarSeq, 0, totalNarSeq, firstNarSeq.Length + 1, secondNarSeq.Length);
					}
				}
			}
			
			return totalNarSeq;
		}
		
		public String getStreet()
		{
			return m_Street;
		}

		public void setStreet(String street)
		{
			// String.Copy throws ArgumentNullException on null, so a null street is never stored
			// through this setter.
			m_Street = String.Copy(street);
		}
		
		public int getEstimatedTimeInSeconds()
		{
			return m_iEstimatedTimeInSeconds;
		}

		public void setEstimatedTimeInSeconds(int estimatedTimeInSeconds)
		{
			m_iEstimatedTimeInSeconds = estimatedTimeInSeconds;
		}

		/// <summary>
		/// Has no effect if the topology is null. setDirectionCode calls this method on every code
		/// change.
		/// </summary>
		public void setBrittishRoadType(bool isBrittish)
		{
			if (nodeTopology != null)
			{
				nodeTopology.setBrittishRoadType(isBrittish);
			}
		}

		/// <summary>
		/// The comparison is exact and case-sensitive, and only the two names listed give true. A
		/// null state throws NullReferenceException.
		/// </summary>
		public void setBrittishRoadType(String state)
		{
			setBrittishRoadType(state.Equals("England") || state.Equals("South Africa"));
		}
		
		public bool getBrittishRoadType()
		{
			// Reads false when there is no topology, so getIcon then draws with right-hand rules.
			return ((nodeTopology != null) && nodeTopology.getBrittishRoadType());
		}
		
		public override byte[] writeObject(){
			return null;
		}
		public override void readObject(byte[] o){}
		public void setCoord(Coord coord)
		{
			this.coord = coord;
		}
		public Coord getCoord()
		{
			return coord;
		}

		/// <summary>
		/// Draws on a transparent background by default.
		/// </summary>
		public static System.Drawing.Image getIcon(int width,int height, System.Drawing.Color BackColor, DrivingDirection drivingDirection)
		{
			return getIcon(width, height, BackColor, drivingDirection, true);
		}
		public static System.Drawing.Image getIcon(int width,int height, System.Drawing.Color BackColor, DrivingDirection drivingDirection, bool isDrawTransparent)
		{
			// The flag goes into a static field shared by every drawing call, so it must be set
			// before the factory draws. Overlapping calls see whichever value was written last.
			LNGraphicsFactory.m_bIsBrittishRoadType = drivingDirection.getBrittishRoadType();
			DirectionCode dirCode = drivingDirection.getDirectionCode();
			
			// The junction, roundabout, exit, fork and U-turn branches draw onto this bitmap. The
			// ferry, border and arrival branches return an image the factory builds and leave this
			// one unused.
			System.Drawing.Bitmap img = new System.Drawing.Bitmap(width, height);
			System.Drawing.Image imgTemp = img;
			
			System.Drawing.Graphics gLocal = System.Drawing.Graphics.FromImage(imgTemp);
            System.Drawing.SolidBrush brush = null;

            // With isDrawTransparent the back color is ignored during this fill, though the
            // roundabout, ferry and arrival drawing still receive it.
            if (isDrawTransparent)
                brush= new System.Drawing.SolidBrush(Color.Transparent);
            else
			    brush = new System.Drawing.SolidBrush(BackColor);
            gLocal.FillRectangle(brush, 0, 0, width, height);
            brush.Dispose();
		    
		    switch (dirCode)
		    {
			    case DirectionCode.DIRECTION_CODE_U_TURN:
                case DirectionCode.DIRECTION_CODE_LEFT_U_TURN:
				    LNGraphicsFactory.createUTurn(gLocal, width, height);
				    return imgTemp;

			    case DirectionCode.DIRECTION_CODE_RIGHT_TO:
			    case DirectionCode.DIRECTION_CODE_LEFT_TO:
			    case DirectionCode.DIRECTION_CODE_STRAIGHT_AT:
			    case DirectionCode.DIRECTION_CODE_CONTINUE_TO:
			    case DirectionCode.DIRECTION_CODE_CONTINUE_AT:
			    case DirectionCode.DIRECTION_CODE_SLIGHT_RIGHT_TO:
			    case DirectionCode.DIRECTION_CODE_SLIGHT_LEFT_TO:
			    case DirectionCode.DIRECTION_CODE_HARD_RIGHT_TO:
			    case DirectionCode.DIRECTION_CODE_HARD_LEFT_TO:
                    // Junction arrows only need a topology object. Roundabouts below also require
                    // its edges.
                    if (drivingDirection.getNodeTopology() == null)
                    {
                        return null;
                    }

                    // The factory receives a new NodeTopology constructed from the direction's
                    // topology instead of the field itself.
                    LNGraphicsFactory.createJunction(gLocal, width, height, new NodeTopology(drivingDirection.getNodeTopology()));

				    return imgTemp;
				    
			    case DirectionCode.DIRECTION_CODE_EXIT_TO_LEFT:
			    	// The sign passed to createExit and createFork chooses the side: -1 for left
			    	// and 1 for right.
			    	LNGraphicsFactory.createExit(gLocal, width, height, -1);
			    	
				    return imgTemp;

			    case DirectionCode.DIRECTION_CODE_EXIT_TO_RIGHT:
				    LNGraphicsFactory.createExit(gLocal, width, height, 1);

				    return imgTemp;

				case DirectionCode.DIRECTION_CODE_RIGHT_AT_SQUARE:
				case DirectionCode.DIRECTION_CODE_LEFT_AT_SQUARE:
				case DirectionCode.DIRECTION_CODE_CONTINUE_AT_SQUARE:
				case DirectionCode.DIRECTION_CODE_RIGHT_AT_SQUARE_DRIVE_LEFT:
				case DirectionCode.DIRECTION_CODE_LEFT_AT_SQUARE_DRIVE_LEFT:
				case DirectionCode.DIRECTION_CODE_CONTINUE_AT_SQUARE_DRIVE_LEFT:
                case DirectionCode.DIRECTION_CODE_IN_THE_SQUARE:
                case DirectionCode.DIRECTION_CODE_IN_THE_SQUARE_DRIVE_LEFT:
                    // Returns null with no edges, matching the null narration that
                    // getNarrationSequence gives for the same case.
                    if ((drivingDirection.getNodeTopology() == null) || (drivingDirection.getNodeTopology().getEdges() == null))
                    {
                        return null;
                    }

				    // The back color is passed as an ARGB int, even when the background was filled
				    // transparent.
				    LNGraphicsFactory.createCircle(gLocal, width, height, new NodeTopology(drivingDirection.getNodeTopology()), BackColor.ToArgb());

				    return imgTemp;
				    
			    case DirectionCode.DIRECTION_CODE_STAY_TO_YOUR_LEFT:
			    	LNGraphicsFactory.createFork(gLocal, width, height, -1);
				    return imgTemp;

			    case DirectionCode.DIRECTION_CODE_STAY_TO_YOUR_RIGHT:
			    	LNGraphicsFactory.createFork(gLocal, width, height, 1);

				    return imgTemp;

                // Boarding and board-and-change-state share one ferry image. Leaving differs only
                // by the false flag.
                case DirectionCode.DIRECTION_CODE_BOARD_FERRY:
                case DirectionCode.DIRECTION_CODE_BOARD_FERRY_AND_CHANGE_STATE:
				    return LNGraphicsFactory.createBoardLeaveFerry(width, height, true, BackColor);
				    
                case DirectionCode.DIRECTION_CODE_LEAVE_FERRY:
				    return LNGraphicsFactory.createBoardLeaveFerry(width, height, false, BackColor);

				case DirectionCode.DIRECTION_CODE_CHANGE_STATE:
				    return LNGraphicsFactory.createBorderSign(width, height);

				case DirectionCode.DIRECTION_CODE_ARRIVAL:
				    return LNGraphicsFactory.createArrival(width, height, BackColor);
				
				// Any code without a drawing, including raw ints cast in through setDirectionCode,
				// gives null.
				case DirectionCode.DIRECTION_CODE_NONE:
				default:
					return null;
		    }
        }
	}
}
