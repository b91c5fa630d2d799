/*
 * Draws a themed button from a body bitmap and a separate cap bitmap, swapping between normal,
 * over and disabled artwork as the button's state changes. The body images are static and loaded
 * when the class is first used. The cap images are also static, but they are loaded on the first
 * construction and their side depends on isLangLtr, so that flag must be set before the first
 * button exists. Focus, enabled-state and Enter key handlers update the current image pair and
 * text colour, then call Invalidate. paintItemContent draws the body, then the cap, then the
 * centred text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;

namespace com.renvavo.infra.ui
{
	public class LNButton : LNControl
	{
		private const string buttonDisable = "app\\button_disable.png";

		public const string buttonNormal = "app\\button_normal.png";

		private const string buttonOver = "app\\button_over.png";

		private const string buttonLcapDisable = "app\\buttonLcap_disable.png";

		private const string buttonRcapDisable = "app\\buttonRcap_disable.png";

		private const string buttonLcapNormal = "app\\buttonLcap_normal.png";

		private const string buttonRcapNormal = "app\\buttonRcap_normal.png";

		private const string buttonLcapOver = "app\\buttonLcap_over.png";

		private const string buttonRcapOver = "app\\buttonRcap_over.png";

        /// <summary>
        /// Read once by initImages to pick the right-cap or left-cap files, and again on every
        /// paint to decide which edge gets the cap.
        /// </summary>
        public static bool isLangLtr = false;

		private static Image buttonDisableImage = GUtils.getImage("app\\button_disable.png");

		public static Image buttonNormalImage = GUtils.getImage("app\\button_normal.png");

		private static Image buttonOverImage = GUtils.getImage("app\\button_over.png");

		/// <summary>
		/// All three cap images are loaded together in initImages; a null value here means no
		/// button has been constructed yet.
		/// </summary>
		private static Image buttonCapDisableImage;

		private static Image buttonCapNormalImage;

		private static Image buttonCapOverImage;

		/// <summary>
		/// The body and cap pair painted next, shared by reference with the static images.
		/// </summary>
		private Image currentButtonImage;

		private Image currentButtonCapImage;

		private IContainer components;

		public LNButton()
		{
			this.ForeColor = Theme.CONTROL_TEXT_COLOR;
			this.initImages();
		}

		private void initImages()
		{
			// Only the first instance loads the caps; later instances reuse them even if isLangLtr
			// has changed since.
			if (buttonCapDisableImage == null)
			{
				if (isLangLtr)
				{
					buttonCapDisableImage = GUtils.getImage("app\\buttonRcap_disable.png");
					buttonCapNormalImage = GUtils.getImage("app\\buttonRcap_normal.png");
					buttonCapOverImage = GUtils.getImage("app\\buttonRcap_over.png");
				}
				else
				{
					buttonCapDisableImage = GUtils.getImage("app\\buttonLcap_disable.png");
					buttonCapNormalImage = GUtils.getImage("app\\buttonLcap_normal.png");
					buttonCapOverImage = GUtils.getImage("app\\buttonLcap_over.png");
				}
			}
			// A new button always starts with normal artwork; OnEnabledChanged switches it to
			// disabled artwork if Enabled later becomes false.
			this.currentButtonImage = LNButton.buttonNormalImage;
			this.currentButtonCapImage = buttonCapNormalImage;
		}

		public override void paintItemContent(Graphics gr)
		{
			var rectangle = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
			var format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			Rectangle destRect;
			if (isLangLtr)
			{
				// The whole body image is scaled into a rectangle that ends half a cap width
				// before the right edge. For example, with a client width of 120 and a cap width
				// of 20, the body spans 0 to 110 and the cap spans 100 to 120, overlapping it.
				destRect = new Rectangle(0, 0, this.ClientSize.Width - this.currentButtonCapImage.Width/2, this.currentButtonImage.Height);
				gr.DrawImage(this.currentButtonImage, destRect, 0, 0, this.currentButtonImage.Width, this.currentButtonImage.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
				Size size = this.Size;
				destRect = new Rectangle(size.Width - this.currentButtonCapImage.Width, 0, this.currentButtonCapImage.Width, this.currentButtonCapImage.Height);
				gr.DrawImage(this.currentButtonCapImage, destRect, 0, 0, this.currentButtonCapImage.Width, this.currentButtonCapImage.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
			}
			else
			{
				// The body is drawn at its natural scale from half a cap width in, using the
				// right-hand part of the image. With a body width of 300, a client width of 120
				// and a cap width of 20, the source x is 300 - 120 + 10 = 190, so source pixels
				// 190 to 300 fill x 10 to 120.
				destRect = new Rectangle(this.currentButtonCapImage.Width/2, 0, this.currentButtonImage.Width, this.currentButtonImage.Height);
				gr.DrawImage(this.currentButtonImage, destRect, this.currentButtonImage.Width - this.ClientSize.Width + this.currentButtonCapImage.Width/2, 0, this.currentButtonImage.Width, this.currentButtonImage.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
				// The cap is drawn after the body so that it covers the body's left end.
				destRect = new Rectangle(0, 0, this.currentButtonCapImage.Width, this.currentButtonCapImage.Height);
				gr.DrawImage(this.currentButtonCapImage, destRect, 0, 0, this.currentButtonCapImage.Width, this.currentButtonCapImage.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
			}
			// The text is drawn last, on top of the artwork and centred in the full control
			// bounds.
			var brush = new SolidBrush(this.ForeColor);
			gr.DrawString(this.Text, this.Font, brush, rectangle, format);
			brush.Dispose();
		}

		protected override void OnGotFocus(System.EventArgs e)
		{
			this.ForeColor = Theme.BUTTON_FONT_COLOR_SELECTED;
			this.currentButtonImage = LNButton.buttonOverImage;
			this.currentButtonCapImage = buttonCapOverImage;
			this.Invalidate();
			base.OnGotFocus(e);
		}

		public void setSelectedColor()
		{
			this.Invalidate();
		}

		protected override void OnLostFocus(System.EventArgs e)
		{
			this.ForeColor = Theme.CONTROL_TEXT_COLOR;
			this.currentButtonImage = LNButton.buttonNormalImage;
			this.currentButtonCapImage = buttonCapNormalImage;
			this.Invalidate();
			base.OnLostFocus(e);
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			Keys keyCode = e.KeyData;
			if ( keyCode == Keys.Enter )
			{
				this.Invalidate();
			}
			base.OnKeyDown(e);
		}

		protected override void OnClick(System.EventArgs e)
		{
			this.Focus();
			base.OnClick(e);
		}
		
		/// <summary>
		/// After Enter is released on a focused, enabled button, the over images stay but the text
		/// colour becomes CONTROL_TEXT_COLOR instead of the selected colour.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			Keys keyCode = e.KeyData;
			if ( keyCode == Keys.Enter )
			{
				this.setColorByEnabledDisabled();
				this.Invalidate();
			}
			base.OnKeyUp(e);
		}

		/// <summary>
		/// Taking focus here triggers OnGotFocus, which switches to the over artwork.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.Focus();
			this.Invalidate();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.Invalidate();
			base.OnMouseUp(e);
		}

		protected override void OnEnabledChanged(System.EventArgs e)
		{
			this.setColorByEnabledDisabled();
			this.Invalidate();
			base.OnEnabledChanged(e);
		}

		/// <summary>
		/// State priority is disabled first, then focused, then normal.
		/// </summary>
		private void setColorByEnabledDisabled()
		{
			this.ForeColor = this.Enabled ? Theme.CONTROL_TEXT_COLOR : Theme.CONTROL_TEXT_COLOR_DISABLED;
			if (!this.Enabled)
			{
				this.currentButtonImage = LNButton.buttonDisableImage;
				this.currentButtonCapImage = buttonCapDisableImage;
				return;
			}
			if (this.Focused)
			{
				this.currentButtonImage = LNButton.buttonOverImage;
				this.currentButtonCapImage = buttonCapOverImage;
				return;
			}
			this.currentButtonImage = LNButton.buttonNormalImage;
			this.currentButtonCapImage = buttonCapNormalImage;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
		}
	}
}
