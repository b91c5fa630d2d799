using System.Drawing;
using System.Windows.Forms;

using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.uiitems
{
    /// <summary>
    /// Splash panel: the sponsor logo centred at the top, the brand logo centred at the bottom and
    /// the application version between them, over a background image or the background colour.
    /// Setting an image does not repaint; the owner calls Refresh.
    /// </summary>
    public class OpeningImagePanel : Control
    {
        private Image topImage;
        private Image bottomImage;
        private Image backGroundImage;

        public OpeningImagePanel()
        {
            // The theme colours carry an alpha of 0, which a plain control refuses as BackColor.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.Name = "OpeningImagePanel";
        }

        public Image TopImage
        {
            get { return topImage; }
            set { topImage = value; }
        }

        public Image BottomImage
        {
            get { return bottomImage; }
            set { bottomImage = value; }
        }

        /// <summary>
        /// Stretched over the whole panel when set; otherwise BackColor fills it.
        /// </summary>
        public Image BackGroundImage
        {
            get { return backGroundImage; }
            set { backGroundImage = value; }
        }

        /// <summary>
        /// Disposes the three images and forgets them, so a later paint draws only the background.
        /// </summary>
        public void disposeImages()
        {
            if (topImage != null)
            {
                topImage.Dispose();
                topImage = null;
            }
            if (bottomImage != null)
            {
                bottomImage.Dispose();
                bottomImage = null;
            }
            if (backGroundImage != null)
            {
                backGroundImage.Dispose();
                backGroundImage = null;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // BackColor is the theme's RGB value, so it is drawn fully opaque.
            g.Clear(Color.FromArgb(255, this.BackColor));
            if (backGroundImage != null)
            {
                g.DrawImage(backGroundImage, new Rectangle(0, 0, ClientSize.Width, ClientSize.Height));
            }
            int topHeight = 0;
            if (topImage != null)
            {
                g.DrawImage(topImage, (ClientSize.Width - topImage.Width) / 2, 0, topImage.Width, topImage.Height);
                topHeight = topImage.Height;
            }
            int bottomY = ClientSize.Height;
            if (bottomImage != null)
            {
                bottomY -= bottomImage.Height;
                g.DrawImage(bottomImage, (ClientSize.Width - bottomImage.Width) / 2, bottomY, bottomImage.Width, bottomImage.Height);
            }
            // The version is centred in the gap left between the two logos.
            string version = com.renvavo.amaze.engine.Version.getApplicationVersion();
            SizeF textSize = g.MeasureString(version, this.Font);
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, Theme.OPENING_IMAGE_PANEL_APPLICATION_VERSION_TEXT_COLOR)))
            {
                g.DrawString(version, this.Font, brush, (ClientSize.Width - textSize.Width) / 2, (topHeight + bottomY - textSize.Height) / 2);
            }
            base.OnPaint(e);
        }
    }
}
