using System.Text;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.dataitems
{
    /// <summary>
    /// One parsed route: the formatted instructions for the route list, the driving directions for
    /// turn-by-turn, and the route points both of them index into. Any of the three may be null
    /// when the reply did not carry it.
    /// </summary>
    public class DirectionsItem : DataItem
    {
        private FormattedDirectionsItem[] formattedDirections;
        private DrivingDirection[] nonformattedDirections;
        private Coord[] routeCoordinates;

        public DirectionsItem(FormattedDirectionsItem[] formattedDirections, DrivingDirection[] nonformattedDirections, Coord[] routeCoordinates)
        {
            this.formattedDirections = formattedDirections;
            this.nonformattedDirections = nonformattedDirections;
            this.routeCoordinates = routeCoordinates;
        }

        public FormattedDirectionsItem[] getFormattedDirections()
        {
            return formattedDirections;
        }

        public DrivingDirection[] getNonformattedDirections()
        {
            return nonformattedDirections;
        }

        public Coord[] getRouteCoordinates()
        {
            return routeCoordinates;
        }

        /// <summary>
        /// Sits between the formatted instruction (18) and the driving direction (20) it carries.
        /// </summary>
        public override byte getType()
        {
            return 19;
        }

        /// <summary>
        /// The formatted instructions, one per line; empty when the reply had none.
        /// </summary>
        public override string formattedString()
        {
            StringBuilder sb = new StringBuilder();
            if (formattedDirections != null)
            {
                for (int i = 0; i < formattedDirections.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append('\n');
                    }
                    sb.Append(formattedDirections[i].formattedString());
                }
            }
            return sb.ToString();
        }

        public override void onFocused()
        {
        }
    }
}
