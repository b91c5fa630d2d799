/*
 * Draws an optional foreground image over a background image or a solid color, and optionally a
 * border. LNControl's OnPaint paints the background first. paintItemContent then picks a path from
 * transparencyStatus: plain drawing, drawing over the background image, or clearing to BackColor
 * and drawing with a color key. Border colors are chosen at each paint from the enabled and
 * focused state. Assigning BackGroundImage changes transparencyStatus, so the order in which the
 * image and the mode are set decides the final mode.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using com.renvavo.infra.ui;
using com.renvavo.amaze.tbt;
using com.renvavo.amaze.multimedia.image;
using System;
using com.renvavo.amaze.engine;

namespace com.renvavo.infra.ui
{
    public class LNImagePanel : com.renvavo.infra.ui.LNControl, com.renvavo.infra.ui.LnItem
    {

        public LNImagePanel()
        {
            InitializeComponent();
            // Goes through the overriding setter; since the field initializer already set
            // BackgroundColor, the mode stays BackgroundColor.
            BackGroundImage = null;
            this.onTopImagePadding = 0;
        }

        /// <summary>
        /// Drawn by every paint path; when null, only the background and the border appear.
        /// </summary>
        protected System.Drawing.Image onTopImage;	  //The image to be presented on top if the back ground image 
        /// <summary>
        /// Used by TopLeft and TopRight placement and by centering in getImageXLocation. It is also
        /// added to Location on the path without a background image.
        /// </summary>
        public int onTopImagePadding;   //Horizontal padding of onTopImage inside the control

        /// <summary>
        /// Only TopLeft and TopRight are honoured, and only in mode No.
        /// </summary>
        public System.Drawing.ContentAlignment onTopImageAlign = System.Drawing.ContentAlignment.TopLeft;   // Align onTopImage to the left of the control/ to the right 

        // Border properties
        protected bool border = false;	//Flag to specify whether or not to present a border around the component
        /// <summary>
        /// These four are working values, overwritten on each bordered paint from the Disabled,
        /// Selected or UnSelected set.
        /// </summary>
        protected System.Drawing.Color topBorderColor;
        protected System.Drawing.Color bottomBorderColor;
        protected System.Drawing.Color leftBorderColor;
        protected System.Drawing.Color rightBorderColor;
        /// <summary>
        /// Border, which is 0, means all four sides; any other value is read as bit flags.
        /// </summary>
        protected BorderStyle defaultBorder = BorderStyle.Border;
        protected System.Drawing.Color topBorderColorSelected = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color bottomBorderColorSelected = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color leftBorderColorSelected = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color rightBorderColorSelected = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color topBorderColorUnSelected = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color bottomBorderColorUnSelected = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color leftBorderColorUnSelected = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color rightBorderColorUnSelected = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color topBorderColorDisabled = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color bottomBorderColorDisabled = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color leftBorderColorDisabled = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;
        protected System.Drawing.Color rightBorderColorDisabled = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;

        /// <summary>
        /// Serves as the color key only in mode BackgroundColorTransparentByDefinedColor.
        /// </summary>
        public System.Drawing.Color OnTopImagePreDefinedBackgroundColorForTransperacy = Theme.IMAGE_PANEL_DEF_BORDER_COLOR;      // A color that is predefine as the background color of the onTopImage         

        public void setOnTopImageAlign(System.Drawing.ContentAlignment Position)
        {
            this.onTopImageAlign = Position;
        }

        /// <summary>
        /// Sets all twelve state-specific colors at once, so the border looks the same in every
        /// state.
        /// </summary>
        public System.Drawing.Color BorderColor
        {
            set
            {
                this.bottomBorderColorSelected = value;
                this.rightBorderColorSelected = value;
                this.leftBorderColorSelected = value;
                this.topBorderColorSelected = value;

                this.bottomBorderColorUnSelected = value;
                this.rightBorderColorUnSelected = value;
                this.leftBorderColorUnSelected = value;
                this.topBorderColorUnSelected = value;

                this.bottomBorderColorDisabled = value;
                this.rightBorderColorDisabled = value;
                this.leftBorderColorDisabled = value;
                this.topBorderColorDisabled = value;
            }
        }

        /// <summary>
        /// Assign the border color to be presented around the component.
        /// </summary>
        public System.Drawing.Color BottomBorderColorUnSelected { set { this.bottomBorderColorUnSelected = value; } }
        public System.Drawing.Color RightBorderColorUnSelected { set { this.rightBorderColorUnSelected = value; } }
        public System.Drawing.Color LeftBorderColorUnSelected { set { this.leftBorderColorUnSelected = value; } }
        public System.Drawing.Color TopBorderColorUnSelected { set { this.topBorderColorUnSelected = value; } }

        public System.Drawing.Color BottomBorderColorSelected { set { this.bottomBorderColorSelected = value; } }
        public System.Drawing.Color RightBorderColorSelected { set { this.rightBorderColorSelected = value; } }
        public System.Drawing.Color LeftBorderColorSelected { set { this.leftBorderColorSelected = value; } }
        public System.Drawing.Color TopBorderColorSelected { set { this.topBorderColorSelected = value; } }

        public System.Drawing.Color BottomBorderColorDisabled { set { this.bottomBorderColorDisabled = value; } }
        public System.Drawing.Color RightBorderColorDisabled { set { this.rightBorderColorDisabled = value; } }
        public System.Drawing.Color LeftBorderColorDisabled { set { this.leftBorderColorDisabled = value; } }
        public System.Drawing.Color TopBorderColorDisabled { set { this.topBorderColorDisabled = value; } }

        /// <summary>
        /// Pen width in pixels, shared by every side.
        /// </summary>
        protected int borderWidth = 1;
        public int BorderWidth { set { this.borderWidth = value; } }

        /// <summary>
        /// A non-null image always switches the mode to BackgroundImage, replacing any other mode,
        /// including No and BackgroundImageNonTransparentOnTopImage. Null turns the two image modes
        /// into their color counterparts and leaves other modes unchanged. To use a different mode,
        /// set Transparency after the image.
        /// </summary>
        public override System.Drawing.Image BackGroundImage
        {
            set
            {
                this.backGroundImage = value;
                if (this.backGroundImage == null)
                {
                    if (this.transparencyStatus == TransparencyStatus.BackgroundImage)
                    {
                        this.transparencyStatus = TransparencyStatus.BackgroundColor;
                    }
                    else if (this.transparencyStatus == TransparencyStatus.BackgroundImageNonTransparentOnTopImage)
                    {
                        this.transparencyStatus = TransparencyStatus.BackgroundColorNonTransparentOnTopImage;
                    }

                }
                else
                {
                    this.transparencyStatus = TransparencyStatus.BackgroundImage;
                }
            }

            get
            {
                return this.backGroundImage;
            }
        }

        /// <summary>
        /// Let the Control know what type of border to present.
        /// You can generate any combination between the 4 options.
        /// </summary>

        public BorderStyle BorderType
        {

            // NoBorder only hides the border and keeps the previous style in defaultBorder. Flags
            // combine: Top | Left is 5, which draws only those two sides. A value that includes
            // NoBorder together with other bits is not equal to NoBorder, so the border stays on.
            set
            {
                if (value == BorderStyle.NoBorder)
                {
                    this.border = false;
                }
                else
                {
                    this.defaultBorder = value;
                    this.border = true;
                }

            }
        }

        /// <summary>
        /// Assigning the image does not trigger a repaint; callers must refresh the control
        /// themselves.
        /// </summary>
        public System.Drawing.Image OnTopImage { set { this.onTopImage = value; } get { return this.onTopImage; } }

        /// <summary>
        /// Sets the mode directly, without the adjustments that the BackGroundImage setter makes.
        /// </summary>
        public TransparencyStatus Transparency { get { return this.transparencyStatus; } set { this.transparencyStatus = value; } }

        public TransparencyStatus transparencyStatus = TransparencyStatus.BackgroundColor;	// The type of transparency that is applied on the onTopImage before painting it on it's background       

        public int ImagePadding { get { return onTopImagePadding; } set { onTopImagePadding = value; } }
        /// <summary>
        /// When true, the transparent-image path centers the image instead of drawing it at (0, 0)
        /// or at Location.
        /// </summary>
        public bool paintBkByControlSize = false;

        /// <summary>
        /// Each side is a distinct bit so that sides can be OR-ed together; Border, being 0, cannot
        /// be tested as a bit and is matched by equality instead.
        /// </summary>
        public enum BorderStyle
        {
            Border = 0,
            Top = 1,
            Bottom = 2,
            Left = 4,
            Right = 8,
            NoBorder = 16
        }

        /// <summary>
        /// Selects both the paint path and the color key. UNDEFINED and
        /// BackgroundColorNonTransparentOnTopImage fall through to the solid-color path with no
        /// key.
        /// </summary>
        public enum TransparencyStatus
        {
            No = 0, BackgroundColor, BackgroundImage, BackgroundImageNonTransparentOnTopImage, BackgroundColorNonTransparentOnTopImage,
            BackgroundColorTransparentByDefinedColor,	// Transparency is determined by a predefined member variable            
            UNDEFINED
        }

        public override object getSelectedObject()
        {
            return null;
        }

        /// <summary>
        /// Any other alignment draws nothing. For TopRight, with a 200-pixel-wide client, padding 5
        /// and a 50-pixel image, x is 200 - 5 - 50 = 145.
        /// </summary>
        private void drawNonTransparentImage(Graphics graphics)
        {
            if (onTopImage != null)
            {
                if (onTopImageAlign == System.Drawing.ContentAlignment.TopLeft)
                {
                    graphics.DrawImage(onTopImage, this.onTopImagePadding, 0);
                }
                else if (onTopImageAlign == System.Drawing.ContentAlignment.TopRight)
                {
                    graphics.DrawImage(onTopImage, (this.ClientSize.Width - this.onTopImagePadding - onTopImage.Width), 0);
                }
            }
        }

        /// <summary>
        /// Any exception stops drawing and is swallowed, so a failing paint leaves whatever was
        /// drawn up to that point.
        /// </summary>
        public override void paintItemContent(Graphics graphics)
        {
            try
            {
                if (transparencyStatus == TransparencyStatus.No)
                {
                    drawNonTransparentImage(graphics);

                }
                else if (transparencyStatus == TransparencyStatus.BackgroundImage ||
                        transparencyStatus == TransparencyStatus.BackgroundImageNonTransparentOnTopImage)
                {
                    PaintTransparentImage(graphics);
                }
                else
                {
                    // Reached for BackgroundColor, BackgroundColorNonTransparentOnTopImage,
                    // BackgroundColorTransparentByDefinedColor and UNDEFINED.
                    PaintImageOnBackgroundColor(graphics);
                }
                if (border == true)
                {
                    Pen borderPen;
                    // Disabled takes priority over focused; a focused control uses the Selected
                    // set, and any other uses UnSelected.
                    if (!this.Enabled)
                    {
                        this.leftBorderColor = this.leftBorderColorDisabled;
                        this.topBorderColor = this.topBorderColorDisabled;
                        this.rightBorderColor = this.rightBorderColorDisabled;
                        this.bottomBorderColor = this.bottomBorderColorDisabled;
                    }
                    else if (this.Focused)
                    {
                        this.leftBorderColor = this.leftBorderColorSelected;
                        this.topBorderColor = this.topBorderColorSelected;
                        this.rightBorderColor = this.rightBorderColorSelected;
                        this.bottomBorderColor = this.bottomBorderColorSelected;
                    }
                    else
                    {
                        this.leftBorderColor = this.leftBorderColorUnSelected;
                        this.topBorderColor = this.topBorderColorUnSelected;
                        this.rightBorderColor = this.rightBorderColorUnSelected;
                        this.bottomBorderColor = this.bottomBorderColorUnSelected;
                    }
                    Rectangle borderRectangle = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
                    //Adjusting the rectangle dimensions by removing one pixel from the width and another one from the heigth 
                    borderRectangle.Width = borderRectangle.Width - 1;
                    // Shrinking by one places the right and bottom lines on the last pixel inside
                    // the client area. A 100-wide client draws its right edge at x 99.
                    borderRectangle.Height = borderRectangle.Height - 1;
                    //Is this a close border that need to be drawn
                    if (defaultBorder == BorderStyle.Border)
                    {
                        borderPen = new Pen(this.leftBorderColor, borderWidth);
                        graphics.DrawLine(borderPen, 0, 0, 0, borderRectangle.Height);
                        borderPen.Color = this.topBorderColor;
                        graphics.DrawLine(borderPen, 0, 0, borderRectangle.Width, 0);
                        borderPen.Color = this.rightBorderColor;
                        graphics.DrawLine(borderPen, borderRectangle.Width, 0, borderRectangle.Width, borderRectangle.Height);
                        borderPen.Color = this.bottomBorderColor;
                        graphics.DrawLine(borderPen, 0, borderRectangle.Height, borderRectangle.Width, borderRectangle.Height);
                    }
                    else
                    {
                        // The pen starts with the left color even when the left side is skipped;
                        // each side that is drawn sets its own color first.
                        borderPen = new Pen(this.leftBorderColor, this.borderWidth);

                        if ((defaultBorder & BorderStyle.Left) == BorderStyle.Left)
                        {
                            graphics.DrawLine(borderPen, 0, 0, 0, borderRectangle.Height);
                        }

                        if ((defaultBorder & BorderStyle.Top) == BorderStyle.Top)
                        {
                            borderPen.Color = this.topBorderColor;
                            graphics.DrawLine(borderPen, 0, 0, borderRectangle.Width, 0);
                        }

                        if ((defaultBorder & BorderStyle.Right) == BorderStyle.Right)
                        {
                            borderPen.Color = this.rightBorderColor;
                            graphics.DrawLine(borderPen, borderRectangle.Width, 0, borderRectangle.Width, borderRectangle.Height);
                        }

                        if ((defaultBorder & BorderStyle.Bottom) == BorderStyle.Bottom)
                        {
                            borderPen.Color = this.bottomBorderColor;
                            graphics.DrawLine(borderPen, 0, borderRectangle.Height, borderRectangle.Width, borderRectangle.Height);
                        }
                    }

                    borderPen.Dispose();
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only mode BackgroundImage applies the shared transparent attributes from ImageManager.
        /// BackgroundImageNonTransparentOnTopImage draws with empty attributes, so the image is
        /// copied as it is.
        /// </summary>
        private void PaintTransparentImage(System.Drawing.Graphics graphics)
        {
            if (onTopImage == null)
            {
                return;
            }
            ImageAttributes attr = new ImageAttributes();
            if (this.transparencyStatus == TransparencyStatus.BackgroundImage)
            {
                attr = (com.renvavo.amaze.multimedia.image.ImageManager.getInstance()).imageAttrTransparent;
            }
            //We only use transaprency on images who has a background image
            if (BackGroundImage != null)
            {
                int xLocation = 0;
                int yLocation = 0;
                // A parented control draws at (0, 0), and one without a parent draws at its
                // Location. paintBkByControlSize overrides both with a centered position.
                if (this.Parent == null)
                {
                    xLocation = this.Location.X;
                    yLocation = this.Location.Y;
                }
                if (this.paintBkByControlSize)
                {
                    xLocation = getImageXLocation(onTopImage);
                    yLocation = getImageYLocation(onTopImage);
                }

                Rectangle destinationRectangle = new Rectangle(xLocation, yLocation, onTopImage.Width, onTopImage.Height);
                graphics.DrawImage(onTopImage, destinationRectangle,
                    0, 0, onTopImage.Width, onTopImage.Height,
                    GraphicsUnit.Pixel, attr);
            }
            else // Draw the onTopImage relative to the control location
            {
                // Without a background image, the image is placed at the control's Location
                // shifted right by the padding, not centered.
                Rectangle rr = new Rectangle(this.Location.X + this.onTopImagePadding, this.Location.Y,
                        onTopImage.Width, this.onTopImage.Height);
                graphics.DrawImage(onTopImage, rr,
                    0, 0, onTopImage.Width, onTopImage.Height,
                    GraphicsUnit.Pixel, attr);
            }
        }

        /// <summary>
        /// Centers the image in the width left after padding on both sides. A width of 200, an
        /// image of 50 and padding 5 give (200 - 50 - 10) / 2 + 5 = 75.
        /// </summary>
        protected virtual int getImageXLocation(Image image)
        {
            return (ClientSize.Width - image.Width - 2 * onTopImagePadding) / 2 + onTopImagePadding;
        }

        /// <summary>
        /// An image taller than the control gives a negative value, so it is clipped equally at top
        /// and bottom.
        /// </summary>
        protected virtual int getImageYLocation(Image image)
        {
            return (this.ClientSize.Height - image.Height) / 2;
        }

        /// <summary>
        /// Clearing overwrites whatever paintBackGround drew, so a background image never shows on
        /// this path.
        /// </summary>
        private void PaintImageOnBackgroundColor(Graphics graphics)
        {
            // Set the background color of this control class

            graphics.Clear(this.BackColor);
            Image image = onTopImage;
            if (image != null)
            {
                int imageXLocation = getImageXLocation(image);
                int imageYLocation = getImageYLocation(image);

                Rectangle destinationRectangle = new Rectangle(imageXLocation, imageYLocation, image.Width, image.Height);
                ImageAttributes attr = new ImageAttributes();
                // A color key with equal low and high bounds makes exactly that one color
                // transparent. In mode BackgroundColor, the key is whatever color
                // LNGraphicsFactory reports for this image.
                if (this.transparencyStatus == TransparencyStatus.BackgroundColor)
                    attr.SetColorKey(LNGraphicsFactory.BackgroundImageColor(onTopImage), LNGraphicsFactory.BackgroundImageColor(onTopImage));
                else if (this.transparencyStatus == TransparencyStatus.BackgroundColorTransparentByDefinedColor)
                    attr.SetColorKey(this.OnTopImagePreDefinedBackgroundColorForTransperacy, this.OnTopImagePreDefinedBackgroundColorForTransperacy);
                graphics.DrawImage(onTopImage, destinationRectangle, 0, 0, onTopImage.Width, onTopImage.Height,
                        GraphicsUnit.Pixel, attr);
            }
        }

        /// <summary>
        /// LNControl.OnPaint fills the background itself, so only mode No also gets the framework's
        /// standard erase.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.transparencyStatus == TransparencyStatus.No)
                base.OnPaintBackground(e);
        }

        private delegate bool SetVisibleCallback(bool bVisible);

        /// <summary>
        /// Returns true only when the call ran on the UI thread and actually changed Visible. The
        /// path through Invoke, and any exception, return false.
        /// </summary>
        public bool SetVisible(bool bVisible)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    SetVisibleCallback si = new SetVisibleCallback(SetVisible);
                    this.Invoke(si, new object[] { bVisible });
                }
                else
                {
                    if (this.Visible != bVisible)
                    {
                        this.Visible = bVisible;
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return false;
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

        public bool Animate
        {
            get { return animate; }
            set { animate = value; }
        }

        private bool animate = false;
        private System.ComponentModel.IContainer components;
    }
}
