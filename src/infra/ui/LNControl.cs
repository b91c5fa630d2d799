/*
 * Base class for the custom controls. OnPaint first draws the background, then calls the
 * subclass's paintItemContent with the same Graphics. The framework's OnPaint, which raises the
 * Paint event, runs only when shouldBaseOnPaintBeCalled is set. The constructor clears that flag,
 * so Paint handlers are skipped by default.
 */
using System.Windows.Forms;
using System.Drawing;


namespace com.renvavo.infra.ui
{

    public abstract class LNControl : System.Windows.Forms.ScrollableControl, com.renvavo.infra.ui.LnItem
    {

        public LNControl() {
            InitializeComponent();
            shouldBaseOnPaintBeCalled = false;
            BackColor = com.renvavo.amaze.engine.Theme.FORM_BACKGROUND_COLOR;
        }


        /// <summary>
        /// Subclasses set this to true so that Paint event handlers run after their own drawing.
        /// </summary>
        protected bool shouldBaseOnPaintBeCalled;
        public System.Drawing.Image backGroundImage = null;
        private System.ComponentModel.IContainer components;

        public virtual System.Drawing.Image BackGroundImage
        {
            set
            {
                backGroundImage = value;
            }

            get
            {
                return backGroundImage;
            }
        }

        public bool hasBackgroundImage()
        {
            return !(backGroundImage == null);
        }

        public virtual object getSelectedObject()
        {
            return null;
        }

        /// <summary>
        /// Default no-op overload; only subclasses that draw with an offset need to override it.
        /// </summary>
        public virtual void paintItemContent(System.Drawing.Graphics graph, bool noReturn, int yOffSet)
        {
        }

        public abstract void paintItemContent(System.Drawing.Graphics graphics);

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            paintBackGround(g);
            paintItemContent(g);
            if (shouldBaseOnPaintBeCalled == true)
            {
                base.OnPaint(e);
            }
        }

        /// <summary>
        /// The background image is sampled starting at the control's Location, so a control cut out
        /// of a parent-sized image lines up with it. Example: a 100 by 30 control at (40, 10) shows
        /// the image region from (40, 10) to (140, 40). Without an image, the client area is filled
        /// with BackColor.
        /// </summary>
        public virtual void paintBackGround(Graphics graphics)
        {
            Rectangle rect = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
            if (backGroundImage != null)
            {
                graphics.DrawImage(backGroundImage, rect, this.Location.X, this.Location.Y,
                        this.ClientSize.Width, this.ClientSize.Height, GraphicsUnit.Pixel, new System.Drawing.Imaging.ImageAttributes());
            }
            else
            {
                SolidBrush sb = new SolidBrush(this.BackColor);
                graphics.FillRectangle(sb, rect);
                sb.Dispose();
            }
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

        /// <summary>
        /// No-op hook that subclasses override to release their own resources.
        /// </summary>
        public virtual void lnDispose()
        {
        }
    }
}
