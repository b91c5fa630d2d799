namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Content an ExposedMessageBox shows for a minimum time: the box starts the exposure with the
    /// TickCount it opened at and finishes it when it closes, so the item can report how long it
    /// was seen.
    /// </summary>
    public interface Exposed
    {
        void startExposing(long now);

        /// <summary>
        /// Returns false when no exposure was running.
        /// </summary>
        bool finishExposing();

        /// <summary>
        /// An Image, or the string to show when there is no image.
        /// </summary>
        object getExposedImageOrText();

        int getMinDurationTimeInSec();
    }
}
