using System;
using System.Drawing;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.uiitems
{
    /// <summary>
    /// Speed-camera marker on the radar view. Each position update goes GPS offset, then yaw
    /// rotation, then pitch perspective, then screen pixels, and reports either a distance or an
    /// off-screen count to the parent manager.
    /// </summary>
    internal class SpeedTrapItemOnRadarScreen : OnMapImage
    {
        /// <summary>
        /// Shared by every marker and loaded by the first one built; if loading fails, later
        /// markers try again.
        /// </summary>
        private static System.Drawing.Image speedTrapImage;
        private RadarScreenManager parentSM;
        private int distToGpsInMeters;
        private bool skipPaint;

        public SpeedTrapItemOnRadarScreen(Coord pinCoordinate, RadarScreenManager parentSM)
            : base(pinCoordinate, (LnItem)null, Consts.MAP_ITEM_ALIGN.VCENTER_HCENTER, true)
        {
            this.parentSM = parentSM;

            if (speedTrapImage == null)
            {
                speedTrapImage = com.renvavo.infra.ui.GUtils.getImage("onMap\\speedCamera.png");
            }
            if (speedTrapImage != null)
            {
                setImage(speedTrapImage);
            }
            // Places the marker at once, so the first paint already has a position and a distance.
            setXY();
        }
				
        public override void paintItemContent(Graphics g)
        {
            // if it is not on screnn -> dont paint
            if (skipPaint)
            {
                return;
            }
            // else -> paint
            base.paintItemContent(g);
        }

        public bool setXY()
        {
            bool isRepaintRequired = false;
            // Returns null when the trap is behind, so skipPaint has to be checked before the
            // array is used.
            int[] xyInPixFromGps = coordToScreen();
            // de to the orientation - trap "far away" from screen
            if (skipPaint)
            {
                return false;
            }
            // Screen Y is moved by the shared label offset so the icon sits in line with the radar
            // labels.
            PointCord = new Point(xyInPixFromGps[0], xyInPixFromGps[1] + RadarScreenManager.yOffsetForLabel);
            return isRepaintRequired;
        }
				
        private int[] coordToScreen()
        {
            int[] intXY = new int[2];
            double[] dbXY_M = getXYInPixFromGps();
            dbXY_M = threeDMatrixConversion(dbXY_M[0], dbXY_M[1]);
            // The projection returned null here, and indexing it would throw.
            if (skipPaint)
            {
                return null;
            }
            //----- for East:
            int bodyWidth = parentSM.getBodyWidth();
            // Centred horizontally and rounded half up. Example: width 240 and offset 10.3 give
            // 120 + 10.3 + 0.5, truncated to 130.
            intXY[0] = (int)(bodyWidth / 2 + dbXY_M[0] + 0.5);
            // check not on screen
            if (intXY[0] < 0 || intXY[0] >= bodyWidth)
            {
                // -1 marks the trap as not visible for getDistanceToGpsInMeters. Each call adds
                // one to the parent's off-screen count, so the parent has to reset that count for
                // each pass.
                distToGpsInMeters = -1;
                parentSM.updateSpeedTrapsNotOnScreenCount();
            }
            else
            {
                // Only traps inside the horizontal bounds take part in the nearest-distance value.
                parentSM.updateDistanceToNearestTrapValue(distToGpsInMeters);
            }
            // for North:
            intXY[1] = (int)(parentSM.getBodyHeight() - dbXY_M[1] + 0.5);
            return intXY;
        }


        // return is in Meter! - not pixel!
        private double[] getXYInPixFromGps()
        {
            long pinEast, pinNorth;
            Coord gpsCoord = parentSM.getGpsCoord();
            byte zone = gpsCoord.getZone();
            // on different zone - change pin zone!
            if (zone != PinCord.getZone())
            {
                long[] outUTM = new long[4];
                Coord tmpPinCord = new Coord(PinCord);
                double[] outlatlong = LocationConverter.UTM_WGS84_To_LL(tmpPinCord);
                LocationConverter.LL_To_UTM(outlatlong[1], outlatlong[0], outUTM, zone);
                pinEast = outUTM[0];
                pinNorth = outUTM[1];
            }
            else
            {
                pinEast = PinCord.East;
                pinNorth = PinCord.North;
            }
            double dE = pinEast - gpsCoord.East;
            double dN = pinNorth - gpsCoord.North;
            // A side effect: the straight-line distance in meters is stored here for the callers
            // that follow. Example: dE 30 and dN 40 give 50.
            distToGpsInMeters = (int)Math.Sqrt(dE*dE + dN*dN);
            double[] outXY = new double[2];
            // Divided by meters per pixel, so despite the comment above the values returned are in
            // pixels.
            outXY[0]= dE / parentSM.getBodyMeterPerPixel();
            outXY[1] = dN / parentSM.getBodyMeterPerPixel();
            return outXY;
        }
				
        /// <summary>
        /// a 3 dimention matrix convertion as explaind in the documentation
        /// THe camera rotating around the X-axis - and by that create perspective
        /// </summary>
        /// <param name="orgX">original X (distance from Yaw line -  |)</param>
        /// <param name="orgY">original Y (distance perpindicular to Yaw line - -)</param>
        /// <returns>the new point after conversion on the sceen</returns>
        private double[] threeDMatrixConversion(double orgX, double orgY)
        {
            double relX,relY,YAW_axeX1, YAW_axeY1;
            double[] outXY = new double[2];
            double cosYaw = parentSM.getCosYaw();
            double sinYaw = parentSM.getSinYaw();
            // first the rotation of X,Y on the XY plane base on rotation metrix
            // by the YAW
            YAW_axeX1=orgX*cosYaw - orgY*sinYaw;
            YAW_axeY1=orgX*sinYaw + orgY*cosYaw;
            // A negative forward component after the yaw rotation means the trap is behind the
            // heading. The off-screen count is bumped here, and coordToScreen does not run its own
            // bounds check in that case.
            if (YAW_axeY1 < 0.0f)
            {
                distToGpsInMeters = -1;
                skipPaint = true;
                parentSM.updateSpeedTrapsNotOnScreenCount();
                return null;
            }
            else
            {
                skipPaint = false;
            }

            // secend - rotation around the new X axe
            // reaspect to the screen inc and remove Z
            relX=YAW_axeX1;
            relY=YAW_axeY1 * Consts.COS_PITCH;
            double rotAroundX_z=YAW_axeY1 * Consts.SIN_PITCH;

            double distanceToScreen = parentSM.getDistanceToScreen();
            // Perspective divide: points further forward shrink toward the centre. Example:
            // distance 100 and z 100 give a factor of 0.5.
            double correctForZdist = distanceToScreen / (distanceToScreen + rotAroundX_z);

            outXY [0] = relX*correctForZdist;
            outXY [1] = relY*correctForZdist;

            return outXY;
        }

        /// <summary>
        /// Returns -1 when the trap was off screen on the last update.
        /// </summary>
        public int getDistanceToGpsInMeters()
        {
            return distToGpsInMeters;
        }
    }
}
