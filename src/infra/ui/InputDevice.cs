/*
 * Keeps one shared handle to the device's on-screen keyboard panel. When the panel opens or
 * closes, it records the new state in the main state machine's data manager and resizes the
 * current screen's container to fit. If the panel cannot be created, keyboard support is reported
 * as off and Enabled stays false.
 */
using System;
using Microsoft.WindowsCE.Forms;
using com.renvavo.amaze.uiitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;

namespace com.renvavo.infra.ui
{
    class InputDevice
    {
        #region Attributes

        private static InputDevice inputDeviceInstance;
        InputPanel inputPanel;
        bool virtualKeyboardSupport = true;

        private bool isScreenResized;
        #endregion
        #region Public Service Methods
        
        public bool VirtualKeyboardSupport { get { return virtualKeyboardSupport; } }

        /// <summary>
        /// With no panel, reads give false and writes are ignored, so callers need no null checks.
        /// </summary>
        public bool Enabled { get { return (inputPanel != null) && inputPanel.Enabled; } set { if (inputPanel != null) inputPanel.Enabled = value; } }

        #endregion
        #region Constructor
        private InputDevice()
        {
            InitializeComponent();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Lazily creates the single instance on first call; every later call returns that same
        /// object.
        /// </summary>
        static public InputDevice getInstance()
        {
            if (inputDeviceInstance == null)
            {
                inputDeviceInstance = new InputDevice();
            }
            return inputDeviceInstance;
        }

        /// <summary>
        /// Any exception while creating the panel leaves inputPanel null and clears
        /// virtualKeyboardSupport.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                inputPanel = new InputPanel();
                inputPanel.EnabledChanged += new EventHandler(InputPanel_EnabledChanged);
            }
            catch (Exception)
            {
                virtualKeyboardSupport = false;
            }
        }

        #endregion
        #region Event handler

        protected void InputPanel_EnabledChanged(Object sender, EventArgs e)
        {
            try
            {
                isScreenResized = true;
                MainFSM.getInstance().m_dataManager.KeyboardToOpen = inputPanel.Enabled;
                // The container height is reduced by the panel's height while it is open, and
                // restored with 0 when it closes; failures here are swallowed.
                MainFSM.getInstance().getCurrentScreenManager().resizeContainerHeight(this.inputPanel.Enabled ? this.inputPanel.Bounds.Height : 0);
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
