/*
 * Holds one grid position as integer east and north values plus a single byte that packs a zone
 * number in its low seven bits and a north-half flag in bit 0x80, with helpers that read and write
 * the two parts separately. A position can be built from raw values, from the "E.., N.., Z.." text
 * that ToString produces, from LLP tokens or from a string array. It is serialized through toLLP
 * and fromLLP, which write and read the same field order. distance, distanceByXY and azimuthTo
 * compare two positions; when zones differ, the other point is converted through LocationConverter
 * into this point's zone before subtracting, and the caller's Coord is not changed.
 */
namespace com.renvavo.amaze.engine
{
    using System.Text;

    using Serializable = com.renvavo.amaze.Serializable;

    public class Coord : Serializable
    {
        public int m_east;
        public int m_north;
        /// <summary>
        /// Zone in bits 0–6 and the north-half flag in bit 7; for example, zone 33 in the north
        /// half is stored as 33 | 0x80 = 161. compare and ToString both use this combined value, so
        /// two points that differ only in half are not equal.
        /// </summary>
        public byte m_iZone_EarthHalf;

        /// <summary>
        /// Coord
        /// </summary>
        /// <param name="iEast">int</param>
        /// <param name="iNorth">int</param>
        /// <param name="iZone">byte</param>
        /// <param name="northHalf">bool</param>
        public Coord(int iEast, int iNorth, byte iZone, bool northHalf)
        {
            m_east = iEast;
            m_north = iNorth;
            m_iZone_EarthHalf = iZone;
            if (northHalf)
            {
                // Sets the north-half bit without touching the zone bits; an iZone of 128 or more
                // already carries that bit, so northHalf false cannot clear it here.
                m_iZone_EarthHalf |= 0x80;
            }
        }

        /// <summary>
        /// Coord
        /// </summary>
        public Coord()
        {
            m_east = m_north = 0;
            m_iZone_EarthHalf = 0;
        }

        /// <summary>
        /// Coord
        /// </summary>
        /// <param name="coord">Coord</param>
        public Coord(Coord coord)
        {
            // copy sets all fields to zero when coord is null, so this constructor then gives the
            // same value as the parameterless one.
            copy(coord);
        }

        /// <summary>
        /// Coord
        /// </summary>
        /// <param name="data">java.lang.String</param>
        public Coord(string data)
        {
            if (data == null || data.Length == 0)
            {
                m_east = m_north = 0;
                m_iZone_EarthHalf = 0;

                return;
            }

            // Records the index of every character that is neither a digit nor '-', then adds a
            // final entry for the string's end; the numbers are the runs between chosen
            // separators. For "E500, N4000, Z161" the separators are E, comma, space, N, comma,
            // space and Z, so east lies between rdi[0] and rdi[1], north between rdi[3] and
            // rdi[4], and the zone byte between rdi[6] and the end.
            int di = 0, j = 0;
            int[] rdi = new int[8];
            do
            {
                if (!char.IsDigit(data[di]) && data[di] != '-')
                {
                    rdi[j] = di;
                    j++;
                }

                di++;
            }
            while (di < data.Length);
            rdi[j++] = di;
            m_east = int.Parse(data.Substring(rdi[0] + 1, (rdi[1] - rdi[0] - 1)));
            m_north = int.Parse(data.Substring(rdi[3] + 1, (rdi[4] - rdi[3] - 1)));
            // The zone field is read as the whole combined byte that ToString wrote, so the
            // north-half bit survives a ToString round trip: 161 parses back to zone 33 in the
            // north half.
            m_iZone_EarthHalf = byte.Parse(data.Substring(rdi[6] + 1, (rdi[7] - rdi[6] - 1)));
        }

        /// <summary>
        /// Coord
        /// </summary>
        /// <param name="llp">LLPTokenizer</param>
        public Coord(LLPTokenizer llp)
        {
            fromLLP(llp);
        }

        /// <summary>
        /// copy
        /// </summary>
        /// <param name="coord">Coord</param>
        public void copy(Coord coord)
        {
            if (coord == null)
            {
                m_east = m_north = 0;
                m_iZone_EarthHalf = 0;

                return;
            }

            m_east = coord.m_east;
            m_north = coord.m_north;
            m_iZone_EarthHalf = coord.m_iZone_EarthHalf;
        }

        /// <summary>
        /// compare
        /// </summary>
        /// <param name="coord">Coord</param>
        /// <returns>bool</returns>
        public bool compare(Coord coord)
        {
            // Equality covers east, north and the combined zone byte; a null argument is never
            // equal.
            if (coord == null)
            {
                return false;
            }

            if (m_east != coord.m_east)
            {
                return false;
            }

            if (m_north != coord.m_north)
            {
                return false;
            }

            if (this.m_iZone_EarthHalf != coord.m_iZone_EarthHalf)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// reset
        /// </summary>
        public void reset()
        {
            m_east = m_north = 0;
            m_iZone_EarthHalf = 0;
        }

        /// <summary>
        /// toString
        /// </summary>
        /// <returns>java.lang.String</returns>
        public override string ToString()
        {
            // Prints the raw combined byte after Z rather than getZone(), so a northern point
            // shows for example Z161; the string constructor depends on this exact comma-and-space
            // layout.
            StringBuilder sb = new StringBuilder("E");
            sb.Append(m_east);
            sb.Append(", N");
            sb.Append(m_north);
            sb.Append(", Z");
            sb.Append(m_iZone_EarthHalf);

            return sb.ToString();
        }

        /// <summary>
        /// getEast
        /// </summary>
        /// <returns>int</returns>
        public int East
        {
            get
            {
                return m_east;
            }

            set
            {
                m_east = value;
            }
        }

        /// <summary>
        /// getNorth
        /// </summary>
        /// <returns>int</returns>
        public int North
        {
            get
            {
                return m_north;
            }

            set
            {
                m_north = value;
            }
        }

        /// <summary>
        /// getZone
        /// </summary>
        /// <returns>byte</returns>
        public byte getZone()
        {
            // Masks off bit 7 so only the zone number, 0 to 127, is returned.
            int temp = m_iZone_EarthHalf;
            temp &= 0x7F;
            return (byte)temp;
        }

        /// <summary>
        /// setZone
        /// </summary>
        /// <param name="iZone">int</param>
        public void setZone(byte iZone)
        {
            // Keeps only the north-half bit and ORs in the new zone, so earlier zone bits are
            // cleared; a zone value of 128 or more also sets the north-half bit.
            int temp = m_iZone_EarthHalf;
            temp &= 0x80;
            temp |= iZone;
            m_iZone_EarthHalf = (byte)temp;
        }

        /// <summary>
        /// getNorthHalf
        /// </summary>
        /// <returns>boolean</returns>
        public bool getNorthHalf()
        {
            int temp = m_iZone_EarthHalf;
            temp &= 0x80;
            return temp == 0x80;
        }

        /// <summary>
        /// isZero
        /// </summary>
        /// <returns>bool</returns>
        public bool isZero()
        {
            // True only when all three fields are zero, unlike IsEmpty, which is true when any one
            // of them is zero.
            return m_east == 0 && m_north == 0 && m_iZone_EarthHalf == 0;
        }

        /// <summary>
        /// setNorthHalf
        /// </summary>
        /// <param name="northHalf">boolean</param>
        public void setNorthHalf(bool northHalf)
        {
            int temp = m_iZone_EarthHalf;
            if (northHalf)
            {
                temp |= 0x80;
            }
            else
            {
                temp &= 0x7F;
            }

            m_iZone_EarthHalf = (byte)temp;
        }

        /// <summary>
        /// toLLP
        /// </summary>
        /// <param name="gridId">byte</param>
        /// <param name="datumId">byte</param>
        /// <returns>java.lang.String</returns>
        public string toLLP(byte gridId, byte datumId)
        {
            // Writes datum, grid, two empty slots for name and description, then east, north, zone
            // and an earth-half flag, each followed by '#'. The flag is 0 for the north half and 1
            // otherwise, matching fromLLP and buildDefCoord, which both read 0 as north.
            StringBuilder sb = new StringBuilder();
            sb.Append(datumId);
            sb.Append('#');
            sb.Append(gridId);
            sb.Append('#');
            sb.Append("#"); // name
            sb.Append("#"); // description
            sb.Append(m_east);
            sb.Append('#');
            sb.Append(m_north);
            sb.Append('#');
            sb.Append(getZone());
            sb.Append('#'); // zone
            sb.Append(getNorthHalf() ? 0 : 1);
            sb.Append('#');

            return sb.ToString();
        }

        /// <summary>
        /// fromLLP
        /// </summary>
        /// <param name="llp">LLPTokenizer</param>
        protected void fromLLP(LLPTokenizer llp)
        {
            try
            {
                // Reads and discards the datum and grid ids that toLLP writes first; they do not
                // affect the stored value.
                llp.nextInt();
                llp.nextInt();

                llp.skip(2); // name // description

                // Every field is read into a local before any is assigned, so a tokenizer failure
                // part-way through leaves this Coord unchanged when the LLPParseException is
                // thrown.
                int east = llp.nextInt();
                int north = llp.nextInt();
                int zone = llp.nextInt();
                int northHalf = llp.nextInt();

                m_east = east;
                m_north = north;
                setZone((byte)zone);
                setNorthHalf(northHalf == 0);
            }
            catch (System.Exception e)
            {
                throw new LLPParseException(this);
            }
        }

        /// <summary>
        /// SetDeltaEast
        /// </summary>
        /// <param name="nDelta">int</param>
        public void SetDeltaEast(int nDelta)
        {
            m_east += nDelta;
        }

        /// <summary>
        /// SetDeltaNorth
        /// </summary>
        /// <param name="nDelta">int</param>
        public void SetDeltaNorth(int nDelta)
        {
            m_north += nDelta;
        }

        /// <summary>
        /// SetZoneEarthHalf
        /// </summary>
        /// <param name="ZoneEarthHalf">byte</param>
        public void SetZoneEarthHalf(byte ZoneEarthHalf)
        {
            // Replaces zone and half together with the raw packed byte, bypassing the masking done
            // by setZone and setNorthHalf.
            m_iZone_EarthHalf = ZoneEarthHalf;
        }

        /// <summary>
        /// GetZoneEarthHalf
        /// </summary>
        /// <returns>byte</returns>
        public byte GetZoneEarthHalf()
        {
            return m_iZone_EarthHalf;
        }

        /// <summary>
        /// getEarthHalf
        /// </summary>
        /// <returns>int</returns>
        public byte getEarthHalf()
        {
            // Moves the north-half bit down to bit 0, giving 1 for north and 0 otherwise.
            int temp = m_iZone_EarthHalf;
            temp &= 0x80;
            return (byte)(temp >> 7);
        }

        /// <summary>
        /// distance
        /// </summary>
        /// <param name="c">Coord</param>
        /// <returns>double</returns>
        public double distance(Coord c)
        {
            // Works on a copy so that converting the other point into this zone never changes the
            // caller's Coord.
            Coord nc = new Coord(c);

            if (this.getZone() != nc.getZone())
            {
                // The other point is converted to latitude/longitude and back to UTM with this
                // point's zone passed in; utmParams then holds east, north, zone and a half flag
                // where 1 means north.
                long[] utmParams = new long[4];
                double[] coordLL = LocationConverter.UTM_WGS84_To_LL(nc);
                LocationConverter.LL_To_UTM(coordLL[1], coordLL[0], utmParams, this.getZone());

                nc.m_east = (int)utmParams[0];
                nc.m_north = (int)utmParams[1];
                nc.setZone((byte)utmParams[2]);
                nc.setNorthHalf(utmParams[3] == 1 ? true : false);
            }

            // Straight-line distance in the units of east and north; the signs of the differences
            // do not matter because both are squared, so dE 3 and dN 4 give 5.
            double dE = m_east - nc.East;
            double dN = m_north - nc.North;

            return System.Math.Sqrt(dE * dE + dN * dN);
        }

        /** @return array of two elements: deltaCoordX & deltaCoordY */

        /// <summary>
        /// distanceByXY
        /// </summary>
        /// <param name="c">Coord</param>
        /// <returns>double[]</returns>
        public double[] distanceByXY(Coord c)
        {
            // Uses the same zone conversion as distance but returns signed differences, c minus
            // this, so positive values mean c lies east or north of this point; c is copied only
            // when zones differ.
            if (this.getZone() != c.getZone())
            {
                Coord nc = new Coord(c);

                long[] utmParams = new long[4];
                double[] coordLL = LocationConverter.UTM_WGS84_To_LL(nc);
                LocationConverter.LL_To_UTM(coordLL[1], coordLL[0], utmParams, this.getZone());

                nc.East = (int)utmParams[0];
                nc.North = (int)utmParams[1];
                nc.setZone((byte)utmParams[2]);
                nc.setNorthHalf(utmParams[3] == 1 ? true : false);

                double[] deltaCoord = new double[2];
                deltaCoord[0] = nc.East - this.East;
                deltaCoord[1] = nc.North - this.North;

                return deltaCoord;
            }

            double[] retVal = new double[2];
            retVal[0] = c.East - this.East;
            retVal[1] = c.North - this.North;

            return retVal;
        }

        /// <summary>
        /// azimuth (in degrees) from referenced coordinate to this
        /// </summary>
        /// <param name="otherCoord">other Coord</param>
        /// <returns>int</returns>
        public int azimuthTo(Coord otherCoord)
        {
            // 1. Calculate deltaX and deltaY.
            int deltaY;
            // When the points are in different halves, the north-half point's northing is raised
            // by 10000000 so both northings lie on one axis before subtracting. The differences
            // run from this point toward otherCoord.
            if (this.getNorthHalf() != otherCoord.getNorthHalf())
            {
                if (this.getNorthHalf())
                {
                    deltaY = otherCoord.North - (this.m_north + 10000000);
                }
                else
                {
                    deltaY = (otherCoord.North + 10000000) - this.m_north;
                }
            }
            else
            {
                deltaY = otherCoord.North - this.m_north;
            }

            int deltaX = otherCoord.East - this.m_east;

            double azimutTo;

            // 2. Handle special cases.
            if (deltaX == 0)
            {
                // With no east difference the result is 0 when otherCoord is to the north and 180
                // otherwise, including when both points coincide.
                if (deltaY > 0)
                {
                    azimutTo = 0.0; // North
                }
                else
                {
                    azimutTo = 180.0; // South
                }

                return (int)azimutTo;
            }

            if (deltaY == 0)
            {
                // A purely east or west offset gives 90 or 270.
                if (deltaX > 0)
                {
                    azimutTo = 90.0; // East
                }
                else
                {
                    azimutTo = 270; // West
                }

                return (int)azimutTo;
            }

            // 3. Calculate azimuth.
            double x = deltaX / System.Math.Sqrt((double)deltaX * deltaX + (double)deltaY * deltaY);

            // Arcsin of the normalized east difference.
            azimutTo = System.Math.Asin(x);

            // Adjust to angle in 3-d or 4-th quarters.
            if (deltaY < 0)
            {
                // Asin alone covers only -90 to 90 degrees, so for points to the south it is
                // reflected to PI minus the angle. For deltaX 1 and deltaY -1, asin(0.707) = PI/4
                // is reflected to 3PI/4, which is 135 degrees.
                azimutTo = System.Math.PI - azimutTo;
            }

            // radians to degrees.
            azimutTo = azimutTo * 180.0 / System.Math.PI;
            // Negative angles on the north-west side are wrapped: deltaX -1 and deltaY 1 give -45,
            // returned as 315. The final cast truncates, so 134.9 becomes 134.
            if (azimutTo < 0)
            {
                azimutTo += 360;
            }

            return (int)azimutTo;
        }

        public override byte[] writeObject()
        {
            // Sets id of own grid & datum.
            byte gridId = 0;
            byte datumId = gridId;

            string data = toLLP(gridId, datumId);

            // Increments symbols count.
            data = data.Insert(0, "#");

            // The text is sent as UTF-8 bytes; readObject reads it back through an LLPTokenizer.
            return com.renvavo.util.StringUtils.convertStrToUTF8Buff(data);
        }

        public override void readObject(byte[] o)
        {
            // Parse failures are swallowed, so a bad buffer leaves this Coord with its previous
            // value.
            LLPTokenizer llp = new LLPTokenizer(o);

            try
            {
                fromLLP(llp);
            }
            catch (LLPParseException e)
            {
            }
        }

        /// <summary>
        /// buildDefCoord
        /// </summary>
        /// <param name="paramsStr">System.String[]</param>
        /// <param name="si">int</param>
        /// <returns>Coord</returns>
        public static Coord buildDefCoord(string[] paramsStr, int si)
        {
            // Each of the four fields is parsed on its own, starting at paramsStr[si]. A missing
            // index or unparsable text sets only that field to its fallback: 0 for east, north and
            // zone, and north half for the flag. A flag value of 0 also means north half, as in
            // fromLLP.
            Coord dc = new Coord();
            try
            {
                dc.East = int.Parse(paramsStr[si]);
            }
            catch (System.Exception e)
            {
                dc.East = 0;
            }

            try
            {
                dc.North = int.Parse(paramsStr[si + 1]);
            }
            catch (System.Exception e)
            {
                dc.North = 0;
            }

            try
            {
                dc.setZone((byte)int.Parse(paramsStr[si + 2]));
            }
            catch (System.Exception e)
            {
                dc.setZone(0);
            }

            try
            {
                dc.setNorthHalf(int.Parse(paramsStr[si + 3]) == 0);
            }
            catch (System.Exception e)
            {
                dc.setNorthHalf(true);
            }

            return dc;
        }

        public bool IsEmpty()
        {
            // True when any one of east, north or the combined zone byte is zero; a northern point
            // always has a nonzero byte, so only its east or north can make it empty.
            if (m_east == 0 || m_north == 0 || m_iZone_EarthHalf == 0)
            {
                return true;
            }

            return false;
        }

        public bool isValid()
        {
            // Builds an east^north^zone key and rejects exactly one fixed triple; every other
            // position, zero included, counts as valid.
            string debug = this.East + "^" + this.North + "^" + this.getZone();

            if (debug.Equals("722562^9889402^30"))
            {
                return false;
            }

            return true;
        }
    }
}
