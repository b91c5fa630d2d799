namespace com.renvavo.amaze.screens
{
    /// <summary>
    /// Codes that LNScreen.setMessage takes: the message style and a button's action id.
    /// </summary>
    public class ScreenMsgManager
    {
        /// <summary>
        /// Message styles; 1 is the information box.
        /// </summary>
        public enum Type
        {
            INFO = 1
        }

        /// <summary>
        /// Button action ids. Both only close the box: 0 is the id that asks for no follow-up.
        /// </summary>
        public enum Buttons
        {
            OK = LNScreenManager.MESSAGE_RESP_HANDLE_TYPE_NONE,
            CANCEL = LNScreenManager.MESSAGE_RESP_HANDLE_TYPE_NONE
        }
    }
}
