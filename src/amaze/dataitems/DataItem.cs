namespace com.renvavo.amaze.dataitems
{
    /// <summary>
    /// Base of the items that server replies and result lists hold. Each kind reports its own type
    /// code. Items are not stored unless a subclass overrides the serialization, so by default
    /// writeObject returns null and readObject ignores its input.
    /// </summary>
    public abstract class DataItem : Serializable
    {
        /// <summary>
        /// Separator between the fields of an item in LLP text; a '#' inside a value travels as
        /// "&amp;dz;".
        /// </summary>
        public const string LLP_DATA_DELIMITER_C_STR = "#";

        /// <summary>
        /// Type code of a plain address or coordinate result (GeoItem.getType).
        /// </summary>
        public const byte TYPE_COORDINATE = 14;

        /// <summary>
        /// Type code of a point of interest (PoiItem.getType).
        /// </summary>
        public const byte TYPE_POI = PoiItem.BUSINESS_NAME;

        /// <summary>
        /// Field index of a point of interest's phone number, for getField.
        /// </summary>
        public const int FIELD_PHONE = PoiItem.PHONE_NUMBER;

        public abstract byte getType();

        /// <summary>
        /// The text a list shows for the item.
        /// </summary>
        public abstract string formattedString();

        /// <summary>
        /// Called when the user selects the item.
        /// </summary>
        public abstract void onFocused();

        public override byte[] writeObject()
        {
            return null;
        }

        public override void readObject(byte[] o)
        {
        }
    }
}
