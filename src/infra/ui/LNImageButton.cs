/*
 * A painted button that picks one of several images based on its pressed, focused and enabled
 * state. Mouse down/up and Return down / carriage-return press drive the pressed flag. In animated
 * mode, a 500 ms timer created on first focus cycles defaultImage through the frame array while
 * focused, and resets it to frame 0 on focus loss.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.util;
using com.renvavo.amaze.uiitems;

namespace com.renvavo.infra.ui
{
    public class LNImageButton : LNControl
	{
        #region Attributes
        /// <summary>
        /// Attribute necessary in order to write notifications in a labelmap
        /// </summary>
        public int indexOfAttachedLabel = -1;		
		private System.Drawing.Image defaultImage;
        
        private System.Drawing.Image pressedImage;
        
        private System.Drawing.Image focusedImage;
        
        /// <summary>
        /// Frames for animated mode, written only through AnimatedGifArr and read by Increment and
        /// OnLostFocus.
        /// </summary>
        private System.Drawing.Image[] animatedGifArr;
        
		/// <summary>
		/// Index of the frame now held in defaultImage.
		/// </summary>
		private int currentComIndex;
		
		private System.Windows.Forms.Timer time;
        
		/// <summary>
		/// Fixed at construction; in this mode the focused image is never shown, since focus is
		/// shown by the animation.
		/// </summary>
		private bool isAnimatedGif;
        
		/// <summary>
		/// Set by mouse down or Return key down; cleared by mouse up or a carriage-return key
		/// press.
		/// </summary>
		private bool pressed;
        
		private System.Drawing.Image disabledImage;

        private System.ComponentModel.IContainer components;

		#endregion
		#region Constructor

		public LNImageButton(bool isAnimatedGifVar)
		{
            InitializeComponent();
            isAnimatedGif = isAnimatedGifVar;
		}
        #endregion
		#region Propertes

        public System.Drawing.Image[] AnimatedGifArr
        {
            set { animatedGifArr = value; }
        }

        public System.Drawing.Image DisabledImage
        {
            set { disabledImage = value; }
        }
       
        public System.Drawing.Image DefaultImage
        {
		    get { return defaultImage; }
		    set { defaultImage = value; }
	    }

	    public System.Drawing.Image PressedImage
        {
		    get { return pressedImage; }
		    set { pressedImage = value; }
	    }

	    public System.Drawing.Image FocusedImage
        {
		    get { return focusedImage; }
		    set { focusedImage = value; }
	    }
        #endregion
        #region Events Handlers
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();
            pressed = true;
            this.Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            pressed = false;
            this.Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            //This adds the condition if control is an animated gif
            if (time == null && isAnimatedGif)
            {
                InitializeMyTimer();
                time.Enabled = true;
            }
            else if (time != null)
            {
                time.Enabled = true;
            }
            base.OnGotFocus(e);
            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (time != null)
            {
                time.Enabled = false;
            }
            
            //This adds the condition if control is an animated gif
            if (isAnimatedGif)
            {
                // Returns to the first frame, so an unfocused animated button always shows frame
                // 0.
                defaultImage = animatedGifArr[0];
            }

            base.OnLostFocus(e);
            this.Invalidate();
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            Keys key = e.KeyData;

            // Return shows the pressed image at once; the matching release happens in OnKeyPress
            // when '\r' arrives.
            if (key == Keys.Return)
            {
                
                this.Focus();
                pressed = true;
                this.Invalidate();
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            char keyPressed = e.KeyChar;
            // Other characters return before base.OnKeyPress, so KeyPress handlers never see them.
            if (keyPressed != '\r')
            {
                return;
            }

            pressed = false;
            this.Invalidate();
            base.OnKeyPress(e);
	    }
        #endregion
        #region Components Methods

        public override void paintItemContent(Graphics graphics)
        {
            // Precedence: pressed image, then focused image (not animated), then disabled image
            // when not enabled, then the default; images that are not set are skipped.
            Image activeImage = defaultImage;

            if (!this.Enabled && disabledImage != null)
            {
                activeImage = disabledImage;
            }

            if (pressed && pressedImage != null)
            {
                activeImage = pressedImage;
            }
            else if (this.Focused && focusedImage != null && !isAnimatedGif)
            {
                activeImage = focusedImage;
            }
           
            Rectangle rectSrc = new Rectangle(0, 0, activeImage.Width, activeImage.Height);
            // The whole image is drawn unscaled at the top-left with the shared transparency
            // attributes.
            graphics.DrawImage(activeImage, rectSrc, 0, 0, activeImage.Width, activeImage.Height, GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
            
        }

		private void InitializeMyTimer()
		{
			//instantiates the Timer
            time = new System.Windows.Forms.Timer();

			//Adjust the milliseconds
			time.Interval = 500;

			//Tells what methods to call
			time.Tick += new EventHandler(Increment);
		}

		
        /// <summary>
        /// Example with 3 frames: index 2 becomes 3, equals the length, and wraps to 0.
        /// </summary>
        private void Increment(Object sender, EventArgs e)
        {
            //counter now increment...
			currentComIndex++;
			if (currentComIndex == animatedGifArr.Length)
			{
				currentComIndex = 0;
			}
			
			defaultImage = animatedGifArr[currentComIndex];
			this.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
