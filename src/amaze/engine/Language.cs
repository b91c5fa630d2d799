namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Prefixes of the right-to-left language encodings; a lower-cased encoding name starting with
    /// one of them is written right to left.
    /// </summary>
    public class Language
    {
        public const string HEBREW = Consts.HEBREW_ENCODING;
        public const string ARABIC = Consts.ARABIC_ENCODING;
    }
}
