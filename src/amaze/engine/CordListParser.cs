/*
 * Decodes a compact coordinate list from an LLPTokenizer into the public m_coordinates array, with
 * m_coordinatesSize counting the filled slots. protocol2Coordinate reads the total count and then
 * a series of zone groups. Each zone group sets the zone and half for the thousands groups inside
 * it, and each thousands group supplies a base east and north in thousands plus packed 3-byte
 * offsets. The current zone and half are kept in fields so that parseThousandsGroup can stamp them
 * on every point.
 */
namespace com.renvavo.amaze.engine
{
    public class CordListParser
    {
        protected byte[] m_protocol;
        private byte m_currentZone;
        private byte m_currentEarthHalf;
        public Coord[] m_coordinates;
        public int m_coordinatesSize;

        public CordListParser()
        {
            m_currentZone = 0;
            m_currentEarthHalf = 0;
            m_protocol = null;
            m_coordinates = null;
            m_coordinatesSize = 0;
        }

        public void protocol2Coordinate(LLPTokenizer llpTok)
        {
            int coordinatesCount = llpTok.nextInt();

            // A non-positive count stops before any further token is read and leaves m_coordinates
            // as it was.
            if (coordinatesCount <= 0)
            {
                return;
            }

            m_coordinates = new Coord[coordinatesCount];

            // skipp pictures and labels
            llpTok.skip(2);
            int zoneGroupCount = llpTok.nextInt();

            for (int i = 0; i < zoneGroupCount; i++)
            {
                parseZoneGroup(llpTok);
            }

            llpTok.nextBytes(1, false);
        }

        private void parseZoneGroup(LLPTokenizer llpTok)
        {
            m_currentZone = (byte)llpTok.nextInt();
            // A value of 0 marks the north half here, as in Coord.fromLLP.
            m_currentEarthHalf = (byte)llpTok.nextInt();

            // This integer is read and discarded.
            llpTok.nextInt();

            int thousandsGroupCount = llpTok.nextInt();

            for (int i = 0; i < thousandsGroupCount; i++)
            {
                parseThousandsGroup(llpTok);
            }
        }

        private void parseThousandsGroup(LLPTokenizer llpTok)
        {
            int x0;
            int y0;
            int lengthParams;

            x0 = llpTok.nextInt();
            y0 = llpTok.nextInt();
            lengthParams = llpTok.nextInt();

            Coord coordinate = new Coord();
            coordinate.setZone(this.m_currentZone);
            // One working Coord is reused for every entry in the group; each stored slot gets its
            // own copy, so entries do not share state.
            coordinate.setNorthHalf(this.m_currentEarthHalf == 0);

            for (int i = 0; i < lengthParams; i++)
            {
                byte[] params_ = llpTok.nextBytes(3, false);
                short s0 = params_[0];
                short s1 = params_[1];
                short s2 = params_[2];

                if (s0 < 0)
                {
                    s0 += 256;
                }

                if (s1 < 0)
                {
                    s1 += 256;
                }

                if (s2 < 0)
                {
                    s2 += 256;
                }

                // Joins the three bytes low-first into 24 bits, drops bit 0, takes the low ten
                // bits as dx, then shifts twelve bits further for a ten-bit dy, so both offsets
                // range from 0 to 1023. Bytes 02 00 00 give X 2, then 1, so dx 1 and dy 0; bytes
                // 00 20 00 give 8192, then 4096, so dx 0 and dy 1.
                int X = s0 + (s1 << 8) + (s2 << 16);
                X >>= 1;

                int dx = X & 0x3FF;
                X >>= 0x0C;
                int dy = X & 0x3FF;

                coordinate.East = x0 * 1000 + dx;
                coordinate.North = y0 * 1000 + dy;

                // Entries beyond the announced total are still decoded but then dropped, so the
                // token stream keeps advancing past them.
                if (m_coordinates == null || m_coordinatesSize >= m_coordinates.Length)
                {
                    continue;
                }

                m_coordinates[m_coordinatesSize] = new Coord();
                m_coordinates[m_coordinatesSize++].copy(coordinate);
            }

            // An odd entry count leaves an odd number of bytes, so one padding byte follows; one
            // more byte is then consumed to close the group.
            if (lengthParams % 2 == 1)
            {
                llpTok.nextBytes(1, false);
            }

            llpTok.nextBytes(1, false);
        }
    }
}
