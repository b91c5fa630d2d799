/*
 * Stores a from-coordinate index for a directions entry, reports type code 1, and produces its
 * formatted text through ToString.
 */
namespace com.renvavo.amaze.dataitems
{
    public class FormattedAndNonFormattedDirectionsItem : DataItem
    {

        /// <summary>
        /// Set through setFromCoordIndex or directly by subclasses, and zero until assigned.
        /// </summary>
        protected int m_iFromCoordIndex;


        public void setFromCoordIndex ( int iFromCoordIndex )
        {
            m_iFromCoordIndex = iFromCoordIndex;
        }

        public int getFromCoordIndex ()
        {
            return m_iFromCoordIndex;
        }

		public override byte getType()
        {
            return 1;
        }

        public override string formattedString()
        {
            return this.ToString();
        }

        public override void onFocused() {}
    }
}
