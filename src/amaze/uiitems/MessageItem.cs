using System;

namespace com.renvavo.amaze.uiitems
{
    /// <summary>
    /// The base 'bean' for UI messages.
    /// </summary>
    public class MessageItem
    {
        /// <summary>
        /// This counter is shared by all messages and is not locked, so ids can repeat if messages
        /// are created concurrently or if the counter overflows.
        /// </summary>
        public static int messageCounter;
        /// <summary>
        /// an auto-generated ID of the message that does its best to be unique.
        /// </summary>
        int id;
        /// <summary>
        /// Indicates if the message has been already handled (e.g. the dialog echoed on the screen or the message was consumed).
        /// Pay attention that this flag does not guarantee that the message is displayed. First always refer to the flag 'isExposed'.
        /// This flag indicates that the message has been already handled somehow.
        /// </summary>
        bool isMessageHandled;
        /// <summary>
        /// UI object to dispay. Most likey "com.renvavo.infra.ui.LNControl"
        /// </summary>
        Object displayedObject;
        /// <summary>
        /// duration before disappearing
        /// </summary>
        int duration;
        /// <summary>
        /// -1: disable priority handling
        /// </summary>
        int style;
        /// <summary>
        /// The parameter 'isModal' is the indicator.  If the message is modal,
        /// it gets the higher priority and appears as first. 
        /// All other messages get in the queue, and can appear only after the modal message perished.
        /// </summary>
        Boolean isModal;
        /// <summary>
        /// Every message has the both 'isModal' and 'isExposed' flags initially set off (false).
        /// This way every message waits in the queue till the 'isExposed' attribute is turned on.
        /// The attribute 'isExposed' can be accessed from within the AmazeMessageQueue queue.
        /// The setting occurs following the rules, specified by the AmazeMessageQueue.
        /// </summary>
        Boolean isExposed;

        com.renvavo.amaze.engine.AmazeDataObject primaryButton;
        com.renvavo.amaze.engine.AmazeDataObject secondaryButton;

        private com.renvavo.amaze.engine.MainFSM.SCREENS screenId;
        private bool isWaitForResultsToFinishExposure;

        public MessageItem(Object displayedObject, Boolean isModal, Boolean isExposed, int duration, com.renvavo.amaze.engine.AmazeDataObject primaryButton, com.renvavo.amaze.engine.AmazeDataObject secondaryButton, int style, com.renvavo.amaze.engine.MainFSM.SCREENS screenId)
        {
            this.displayedObject = displayedObject;
            this.isModal = isModal;
            this.isExposed = isExposed;
            this.duration = duration;
            this.primaryButton = primaryButton;
            this.secondaryButton = secondaryButton;
            this.style = style;
            this.screenId = screenId;
            // Ids start at 1 and increase with each message. The public setter can still overwrite
            // an id afterwards.
            this.id = ++MessageItem.messageCounter;
        }
        /// <summary>
        /// Message is "floating" if its lifetime is less then 'infinity' 
        /// </summary>
        public Boolean isFloating()
        {
            // A duration of 0 or less means the message stays until it is removed. Any positive
            // duration makes it floating.
            return (this.duration > 0);
        }

        public Boolean IsWaitForResultsToFinishExposure
        {
            get { return isWaitForResultsToFinishExposure; }
            set { isWaitForResultsToFinishExposure = value; }
        }

        public com.renvavo.amaze.engine.MainFSM.SCREENS ScreenId
        {
            get
            {
                return screenId;
            }
            set
            {
                screenId = value;
            }
        }

        /// <summary>
        /// an auto-generated ID of the message that does its best to be unique
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
		/// Setter and Getter goes here for variable isMessageHandled
		/// </summary>
		public Boolean IsMessageHandled
        {
            get { return isMessageHandled; }
            set { isMessageHandled = value; }
        }
        /// <summary>
		/// Setter and Getter goes here for variable displayedObject
		/// </summary>
		public Object ObjectToDisplay
        {
            get { return displayedObject; }
            set { displayedObject = value; }
        }
        /// <summary>
		/// Setter and Getter goes here for variable duration
		/// </summary>
		public int Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        public int Style
        {
            get { return this.style; }
            set { this.style = value; }
        }

        /// <summary>
        /// Setter and Getter goes here for variable isModal
        /// </summary>
        public Boolean IsModal
        {
            get { return isModal; }
            set { isModal = value; }
        }
        /// <summary>
		/// Setter and Getter goes here for variable isExposed. See the isExposed atribute description
		/// for the details
		/// </summary>
		public Boolean IsExposed
        {
            get { return isExposed; }
            set { isExposed = value; }
        }

        public override string ToString()
        {
            // Only string payloads produce text. Any other payload, including null, gives an empty
            // string.
            if (this.displayedObject is string)
            {
                return (string)this.displayedObject;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// @return the primaryButton
        /// </summary>
        public com.renvavo.amaze.engine.AmazeDataObject PrimaryButton
        {
            get { return primaryButton; }
            set { primaryButton = value; }
        }
        /// <summary>
        ///  @return the secondaryButton
        /// </summary>
        public  com.renvavo.amaze.engine.AmazeDataObject SecondaryButton
        {
            get { return secondaryButton; }
            set { secondaryButton = value; }
        }
    }
}
