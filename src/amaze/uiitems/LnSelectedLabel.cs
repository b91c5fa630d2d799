/*
 * A panel item that paints its base image and then word-wrapped text, acting either as a
 * selectable entry or as a plain label. Focus drives its look. OnGotFocus saves the transparency
 * status and switches to the theme's selected colours and the selected border set. OnLostFocus
 * restores the saved status and the unselected defaults. When a border is shown, OnEnabledChanged
 * swaps in the disabled borders. A plain label with no data item passes focus on to mainControl,
 * and UpdateData lets other threads replace the text.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using com.renvavo.infra.ui;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.util;

namespace com.renvavo.amaze.uiitems
{
	public class LnSelectedLabel : LNImagePanel  
	{
		/// <summary>
		/// Lets UpdateData re-enter itself on the UI thread through Invoke.
		/// </summary>
		public delegate void SetNotifyCallback (string text);
		private bool isFixedSize;
		public ContentAlignment TextAlign;
		private DataItem dataItem;
		public System.Windows.Forms.Control mainControl;
		/// <summary>
		/// Stays UNDEFINED until the first highlight. It is captured only once, so every later loss
		/// of focus restores that first value.
		/// </summary>
		private TransparencyStatus transparencyStatusForRestoreAfterSelection;

		/// <summary>
		/// When false and the data item is null, the item is a plain label and never highlights.
		/// </summary>
		public bool canBeSelected;
		/// <summary>
		/// The pixel inset before the text. DrawString also subtracts it from the wrap width.
		/// </summary>
		private int spaceToText;
		/// <summary>
		/// The text colour DrawString uses while Enabled is false.
		/// </summary>
		private Color disabledFontColor;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Applies theme defaults with no text inset, and sets the current borders from the
		/// unselected set.
		/// </summary>
		public LnSelectedLabel(bool canBeSelectedParam) 
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			this.paintBkByControlSize = true;
			this.mainControl = null;
			this.transparencyStatusForRestoreAfterSelection = TransparencyStatus.UNDEFINED;
			this.ForeColor = Theme.DEFAULT_FONT_COLOR;
			this.disabledFontColor = Theme.DEFAULT_FONT_COLOR;
			this.BackColor = Theme.FORM_BACKGROUND_COLOR;
			this.spaceToText = 0;
			this.canBeSelected = canBeSelectedParam;
			this.Enabled = true;
			this.topBorderColor	= this.topBorderColorUnSelected;
			this.bottomBorderColor = this.bottomBorderColorUnSelected;
			this.rightBorderColor = this.rightBorderColorUnSelected;
			this.leftBorderColor = this.leftBorderColorUnSelected;
		}

		/// <summary>
		/// Builds the item from a property bundle. Unlike the other constructor, this one sets the
		/// current border colours only when withBorder is true, after copying all twelve
		/// unselected, selected and disabled colours.
		/// </summary>
		public LnSelectedLabel(bool canBeSelectedParam, LnControlProperties lnControlProperties) 
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			this.paintBkByControlSize = true;
			this.mainControl = null;
			this.transparencyStatusForRestoreAfterSelection = TransparencyStatus.UNDEFINED;
			this.ForeColor = Theme.DEFAULT_FONT_COLOR;
			this.disabledFontColor = Theme.DEFAULT_FONT_COLOR;
			this.BackColor = Theme.FORM_BACKGROUND_COLOR;
			this.canBeSelected = canBeSelectedParam;
			this.Enabled = true;
			this.spaceToText = lnControlProperties.SpaceToText;
		
			this.setDataItem(lnControlProperties.dataItem);
			this.Text = lnControlProperties.text;
			this.Location = lnControlProperties.location;
			this.OnTopImage = lnControlProperties.image;

            // The context menu is attached only where context menus are supported; OnKeyPress is
            // what shows it.
            if (LNScreen.isContextMenuSupported)
            {
                this.ContextMenu = lnControlProperties.contextMenu;
            }
			this.Font = lnControlProperties.ctrlfont;
			if (lnControlProperties.withBorder)
			{
				BorderType=BorderStyle.Border;
				this.TopBorderColorUnSelected =lnControlProperties.topBorderColor;
				this.BottomBorderColorUnSelected=lnControlProperties.bottomBorderColor;
				this.RightBorderColorUnSelected=lnControlProperties.rightBorderColor;
				this.LeftBorderColorUnSelected=lnControlProperties.leftBorderColor;
				this.TopBorderColorSelected=lnControlProperties.topBorderColorSelected;
				this.BottomBorderColorSelected=lnControlProperties.bottomBorderColorSelected;
				this.RightBorderColorSelected=lnControlProperties.rightBorderColorSelected;
				this.LeftBorderColorSelected=lnControlProperties.leftBorderColorSelected;
				this.TopBorderColorDisabled=lnControlProperties.topBorderColorDisabled;
				this.BottomBorderColorDisabled=lnControlProperties.bottomBorderColorDisabled;
				this.RightBorderColorDisabled=lnControlProperties.rightBorderColorDisabled;
				this.LeftBorderColorDisabled=lnControlProperties.leftBorderColorDisabled;
				this.topBorderColor	= this.topBorderColorUnSelected;
				this.bottomBorderColor = this.bottomBorderColorUnSelected;
				this.rightBorderColor = this.rightBorderColorUnSelected;
				this.leftBorderColor = this.leftBorderColorUnSelected;
			}
		}

		public Color DisabledFontColor
		{
			set
			{
				disabledFontColor = value;
			}
		}

		public bool IsFixedSize
		{
			set
			{
				isFixedSize = value;
			}
			get
			{
				return isFixedSize;
			}
		}

		public int SpaceToText
		{
			set
			{
				spaceToText = value;
			}
			get
			{
				return spaceToText;
			}
		}

		/// <summary>
		/// The text is drawn after the base paint so it lands over the background and the image.
		/// </summary>
		public override void paintItemContent(Graphics graphics) 
		{
			base.paintItemContent(graphics);
			DrawString(graphics);
		}

		public override Object getSelectedObject()
		{
			return getDataItem();
		}

		public DataItem getDataItem()
		{
			return dataItem;
		}

		public void setDataItem(DataItem dataItem)
		{
			this.dataItem = dataItem;
		}

		/// <summary>
		/// An item without a border returns before base.OnEnabledChanged, so no EnabledChanged
		/// event is raised for it.
		/// </summary>
		protected override void OnEnabledChanged(System.EventArgs e)
		{
			if (!border) 
				return;
		
			if (this.Enabled) 
			{
				this.topBorderColor		= this.topBorderColorUnSelected;
				this.bottomBorderColor	= this.bottomBorderColorUnSelected;
				this.rightBorderColor	= this.rightBorderColorUnSelected;
				this.leftBorderColor	= this.leftBorderColorUnSelected;
			} 
			else 
			{
				this.topBorderColor		= this.topBorderColorDisabled;
				this.bottomBorderColor	= this.bottomBorderColorDisabled;
				this.rightBorderColor	= this.rightBorderColorDisabled;
				this.leftBorderColor	= this.leftBorderColorDisabled;
			}
			this.Invalidate();
			base.OnEnabledChanged(e);
		}

		/// <summary>
		/// A plain label (null data item, not selectable) takes no highlight. If it has a
		/// mainControl, it raises GotFocus, repaints and passes focus on. An item with a data item
		/// is always highlighted, whatever canBeSelected holds.
		/// </summary>
		protected override void OnGotFocus(System.EventArgs e)
		{
			if (dataItem == null)
			{
				if (canBeSelected == false)
				{
                    // This is a label     
					if (mainControl != null)
					{
						base.OnGotFocus(e);
						Refresh();
						mainControl.Focus();
					}
					return;
				}
			}

			// Saves the status only while it is still UNDEFINED, then maps it so the selected
			// BackColor shows. A background image with a non-transparent top image becomes its
			// colour-filled form, colour-key transparency is kept, and any other status becomes a
			// plain background colour.
			if (transparencyStatusForRestoreAfterSelection ==TransparencyStatus.UNDEFINED)
				transparencyStatusForRestoreAfterSelection = transparencyStatus;
			// redundant vars ->
			if(this.transparencyStatus == TransparencyStatus.BackgroundImageNonTransparentOnTopImage)
				this.transparencyStatus = TransparencyStatus.BackgroundColorNonTransparentOnTopImage;
			else if(this.transparencyStatus == TransparencyStatus.BackgroundColorTransparentByDefinedColor)	
				this.transparencyStatus = TransparencyStatus.BackgroundColorTransparentByDefinedColor;
			else
				this.transparencyStatus = TransparencyStatus.BackgroundColor;

			// The selected colours come from the theme, not from the item's own ForeColor or
			// BackColor.
			this.ForeColor = Theme.CONTROL_FONT_COLOR_SELECTED;
			this.BackColor = Theme.CONTROL_COLOR_SELECTED;
			this.topBorderColor = this.topBorderColorSelected;
			this.bottomBorderColor = this.bottomBorderColorSelected;
			this.rightBorderColor = this.rightBorderColorSelected;
			this.leftBorderColor = this.leftBorderColorSelected;

			this.Invalidate();

			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(System.EventArgs e)
		{
			// Plain labels (no data item, not selectable) never changed colours on focus, so
			// there is nothing to restore.
			if (this.dataItem == null && this.canBeSelected == false)
				return;

			if (transparencyStatusForRestoreAfterSelection!=TransparencyStatus.UNDEFINED)
				this.transparencyStatus = transparencyStatusForRestoreAfterSelection;
			
			// The colours return to the theme defaults, not to any custom ForeColor or BackColor
			// set before focus.
			this.ForeColor = Theme.DEFAULT_FONT_COLOR;
			this.BackColor = Theme.FORM_BACKGROUND_COLOR;
			this.topBorderColor		= this.topBorderColorUnSelected;
			this.bottomBorderColor	= this.bottomBorderColorUnSelected;
			this.rightBorderColor	= this.rightBorderColorUnSelected;
			this.leftBorderColor	= this.leftBorderColorUnSelected;
			
			this.Invalidate();

			base.OnLostFocus(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Focus runs OnGotFocus, which applies the highlight before the mouse event is passed
			// on.
			this.Focus();
			this.Invalidate();
			base.OnMouseDown(e);
		}

        /// <summary>
        /// Wraps Text to the client width minus spaceToText and minus the top image width, if there
        /// is one. It then draws line by line, with ForeColor when enabled and disabledFontColor
        /// otherwise.
        /// </summary>
        protected void DrawString(Graphics graphics)
        {
			int x = 0;
			int y = 0;
			Brush sBrush = null;
			ArrayList arr = null;
			string str;
			MainFSM.getInstance().m_dataManager.isLanguageLTR();

            if (this.Enabled) 
            {
                sBrush = new SolidBrush(this.ForeColor);
            } 
            else 
            {
                sBrush = new SolidBrush(this.disabledFontColor);
            }
			arr = StringUtils.tokenizeStringByWidth(graphics,this.Text, this.ClientSize.Width - spaceToText - ((this.OnTopImage != null) ? this.OnTopImage.Width : 0), Font);
			int size = arr.Count;
			for (int i = 0 ; i < size ; i++)
			{
				str = (string)arr[i];
	
				SizeF strFormatSize = graphics.MeasureString(str, this.Font);

				// Only a single line is centred vertically. Several lines start at the top, each
				// moved down by its measured height. Example: an item 30 pixels high with 14-pixel
				// text gives y = 8.
				if (arr.Count == 1)
					y = (this.Size.Height - (int)strFormatSize.Height) / 2;
            
				// Only the three Top alignments are handled; any other TextAlign is drawn
				// left-aligned at spaceToText.
				switch (TextAlign)
				{
					// Centred text ignores both spaceToText and the image.
					case ContentAlignment.TopCenter :
                        x= (this.ClientSize.Width - (int)strFormatSize.Width) / 2;               
                        break;
					case ContentAlignment.TopLeft :       
                        // The text follows the image when the image is left-aligned; otherwise it
                        // starts at the inset.
                        if (this.onTopImage == null)              
                            x = this.SpaceToText;
                        else
                        {
                            if (this.onTopImageAlign == ContentAlignment.TopLeft)
                                x = this.SpaceToText + this.OnTopImage.Width + this.onTopImagePadding;
                            else
                                x = this.SpaceToText;
                        }
                        break;
					case ContentAlignment.TopRight :
                        // Right-aligned text leaves room for the image unless the image is
                        // left-aligned. Example: width 100, text 40, inset 4, and a right-aligned
                        // 16-pixel image with padding 2 give 100 - 16 - 2 - 4 - 40 = 38.
                        if (this.onTopImage == null)
                            x = this.ClientSize.Width -(int)strFormatSize.Width - this.SpaceToText;
                        else 
                        {
                            if (this.onTopImageAlign == ContentAlignment.TopLeft)
                                x = this.ClientSize.Width - (int)strFormatSize.Width - this.SpaceToText;
                            else
                                x = this.ClientSize.Width - this.OnTopImage.Width - this.onTopImagePadding - this.SpaceToText - (int)strFormatSize.Width;

                        }
                        break;
					default :
                        x = this.SpaceToText;
                        break;
				}

				graphics.DrawString(str, Font, sBrush , x, y);
				y += (int)strFormatSize.Height;
			}

			sBrush.Dispose();
        }


		/// <summary>
		/// Places the top image according to onTopImageAlign. Centring splits whatever width is
		/// left after padding on both sides: width 100, image 20 and padding 4 give (100 - 20 - 8)
		/// / 2 + 4 = 40. Left alignment keeps at least 1 pixel from the edge, and any unhandled
		/// alignment puts the image at 0.
		/// </summary>
		protected override int getImageXLocation(Image image)
		{
			int x;
			int imgWidth = image.Width;
			switch (onTopImageAlign)
			{
				case ContentAlignment.TopCenter :
					x = (this.ClientSize.Width - imgWidth - onTopImagePadding*2) / 2 + onTopImagePadding;
					break;
				case ContentAlignment.TopLeft :
					x = Math.Max(1,onTopImagePadding);
					break;
				case ContentAlignment.TopRight :
					x = this.ClientSize.Width - imgWidth - onTopImagePadding;
					break;
				default:
					x = 0;
					break;
			}
			return (x);
		}

		/// <summary>
		/// Off the UI thread, the method re-enters through Invoke, which waits for the UI thread.
		/// There it sets Text and calls Refresh, which repaints at once. Any exception is
		/// discarded, and the old text stays.
		/// </summary>
		public void UpdateData(string text) 
		{
		
			try 
			{
				if (this.InvokeRequired)
				{
					SetNotifyCallback d = new SetNotifyCallback(UpdateData);
					Invoke(d, new object[]{text});
			
				}
				else
				{
					this.Text = text;
					this.Refresh();
				}
			}
			catch(Exception ex){}			
	
		}

		/// <summary>
		/// Any key press pops up the attached context menu at the item's centre. Base is never
		/// called, so KeyPress subscribers are not notified.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (this.ContextMenu != null)
			{
				 this.ContextMenu.Show(this, new System.Drawing.Point(Size.Width / 2, Size.Height / 2));
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();		
		}
		#endregion
	}
}
