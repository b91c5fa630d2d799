/*
 * Shows the icon of the next driving direction inside an LNImagePanel. UpdateNotify stores the
 * direction on the UI thread and forces a repaint. OnPaint then asks DrivingDirection for an icon
 * sized to the client area, makes it the panel's on-top image and lets the base class draw it.
 * With no direction, or no icon returned, nothing is painted.
 */
using System.Drawing;
using System.Windows.Forms;

using com.renvavo.infra.ui;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using System;
using com.renvavo.amaze.tbt;


namespace com.renvavo.amaze.uiitems
{
    /// <summary> 
    /// Image panel that presents the icon of the next driving direction.
    /// </summary>
    public class DDImagePanel : com.renvavo.infra.ui.LNImagePanel
    {
        public delegate void SetNotifyCallback(DrivingDirection nextDrivingDirection);

        /// <summary>
        /// An opaque panel draws the icon over a solid color that depends on night mode.
        /// paintBkByControlSize makes the base class center the icon.
        /// </summary>
        public DDImagePanel(bool isTransparent)
        {
            this.Name="DDIImagePanel";
            
            if (!isTransparent)
            {
                this.transparencyStatus = LNImagePanel.TransparencyStatus.BackgroundColor;
                this.BackColor = (MainFSM.getInstance().m_dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND
                    : Theme.NAME_TBT_ITEM_BACKGROUND);
            }
            
            InitializeComponent();
            paintBkByControlSize = true;
        }

        public bool DrawBorder
        {
            set
            {
                this.border = value;
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Image im = null;

            if (nextDrivingDirection != null)
            {
                im = getIcon();
                if (im != null)
                {
                    // A new image is produced on every paint, so the previous one is disposed
                    // before being replaced.
                    if (onTopImage != null)
                        onTopImage.Dispose();

                    onTopImage = im;

                    // The border flag is cleared for the base paint, so the base class draws no
                    // frame around the icon, and it is set again afterwards.
                    border = false;
                    base.OnPaint(pe);
                    border = true;
                    im.Dispose();
                    im = null;
                    return;
                }

            }
        }

        public DrivingDirection nextDrivingDirection = null;

        public void UpdateNotify(DrivingDirection nextDrivingDirection)
        {
            try
            {
                if (this.InvokeRequired)
                {

                    // Called from another thread, the update is re-sent to the UI thread through
                    // Invoke. Any exception from the update or the repaint is swallowed.
                    SetNotifyCallback si = new SetNotifyCallback(UpdateNotify);
                    this.Invoke(si, new object[] { nextDrivingDirection });
                }
                else
                {
                    this.nextDrivingDirection = nextDrivingDirection;
                    this.Refresh();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cached icon size in pixels; zero means it is computed from the client area on the next
        /// getIcon call.
        /// </summary>
        public int PseudoImageWidth = 0;
        public int PseudoImageHeight = 0;

        public Image getIcon()
        {
            int borderWidth = 0;
            if (border == true)
            {
                borderWidth = 2 * Theme.TBT_BORDER_WIDTH;
            }

            // Each size is computed once and then kept, so a later resize does not change the icon
            // unless the field is reset to 0. Example: a 100 by 80 client with the border on and
            // TBT_BORDER_WIDTH 3 gives 94 by 74.
            if (PseudoImageWidth == 0)
                PseudoImageWidth = this.ClientSize.Width - borderWidth;
            if (PseudoImageHeight == 0)
                PseudoImageHeight = this.ClientSize.Height - borderWidth;

            return DrivingDirection.getIcon(PseudoImageWidth, PseudoImageHeight, BackColor, nextDrivingDirection);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        private System.ComponentModel.IContainer components;
    }
}
