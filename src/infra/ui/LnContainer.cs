using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Status;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;



namespace com.renvavo.infra.ui
{
	/// <summary>
	/// Control that holds list items and keeps track of which child has keyboard focus.
	/// FIRST_AVAILABLE_CONTROL_INDEX in selectedIndex means no choice has been made yet.
	/// </summary>
	public class LnContainer : LNControl 
	{
		public const int         containerInnerWidth = 90;


		private System.ComponentModel.IContainer components;
		private int    selectedIndex=Consts.FIRST_AVAILABLE_CONTROL_INDEX;

		// se default propertys for the container - > will set to the containing controls
		private System.Drawing.Color borderColor;
		private int borderWidth;
		private int borderWidthHalf;
		private bool hasBorder;
		private  int  heightOnCreation;

		public LnContainer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// a important propert of containers - to supply the Y point of the (last) ruler
		/// keep in mind - when a other control is in the container - this info is not corrent
		/// </summary>
		public int HeightOnCreation
		{
			get
			{
				return heightOnCreation;
			}
			set
			{
				heightOnCreation=value;
			}
		}
		/// <summary>
		/// sets the border color
		/// </summary>
		public System.Drawing.Color BorderColor
		{
			get
			{
				return borderColor;
			}
			set
			{
				borderColor=value;
			}
		}
		/// <summary>
		/// boder width to be set around the container border
		/// </summary>
		public int BorderWidth
		{
			get
			{
				return borderWidth;
			}
			set
			{
				borderWidth=value;
				// Integer division happens before adding 0.5, so the cast just truncates: widths 3
				// and 2 both give 1.
				borderWidthHalf=(int)(value/2+0.5);
			}
		}

		/// <summary>
		/// remove the border at all (if not - the border is not painted
		/// </summary>
		public bool HasBorder
		{
			set
			{
				hasBorder=value;
			}
		}

		// index index of the current selected list item
		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}
			set
			{
				selectedIndex = value;
			}
		}
		public int ControlsCount
		{
			get
			{
				return Controls.Count;
			}
		}

		/// <summary>
		/// set the background of the screen from the backGroundImage
		/// orgPoint is the original screen starting point     (x,y)
		/// orgSize is the original screen size     (width,height)
		/// </summary>
		/// <param name="backgroundImage"></param>
		public void setBkImage(Image backgroundImage)
		{
			Bitmap StBitmap;
			Graphics StGraphics;
			Size s1 = this.Size;
			StBitmap = new Bitmap(s1.Width, this.Size.Height);
			// Stored here because later callers use the height at this moment as the Y of the last
			// ruler.
			heightOnCreation=this.ClientSize.Height;
			StGraphics = Graphics.FromImage(StBitmap);
			// Cuts out the part of the full-screen image that lies under this control, so the
			// container blends with the screen behind it.
			StGraphics.DrawImage(backgroundImage, 0, 0, new Rectangle(this.Location.X, this.Location.Y, this.Size.Width, this.Size.Height), GraphicsUnit.Pixel);
			this.BackGroundImage = StBitmap;
		}
		/// <summary>
		/// as is  - should be change but kept for backward compatible until all old list containers will be gone
		/// </summary>
		/// <param name="backgroundImage"></param>
		public void setBkImageAsIs(Image backgroundImage)
		{
			this.BackGroundImage = backgroundImage;
		}

		public Image getBkImage()
		{
			return BackGroundImage;
		}

		/// <summary>
		/// Counts only focused LnItem children that take part in tab navigation.
		/// </summary>
		private bool isFocusedLnItem(Control control)
		{
			return (control != null && control.Focused && control is LnItem && control.TabStop);
		}

		public override object getSelectedObject()
		{
			for (int i=0; i < ControlsCount; i++)
				if (isFocusedLnItem(Controls[i]))
				{
					// Reading the selection also updates the cached selectedIndex.
					selectedIndex = i;
					return ((LnItem)Controls[i]).getSelectedObject();
				}
			return null;
		}

		/// <summary>
		/// check the sume all controls hasFocus propert be flase
		/// </summary>
		/// <returns></returns>
		public bool hasFocusedItem()
		{
			for (int i=0; i < ControlsCount; i++)
				if (isFocusedLnItem(Controls[i]))
					return true;
			return false;
		}
		private int getPreviousAvailableIndexFrom(int index,int indexToReturnIfNoAvailable)
		{
			int selectedIndex = indexToReturnIfNoAvailable;

			// Searches backward from index, inclusive. The caller must keep index below
			// Controls.Count.
			for (int i = index; i >= 0; i--)
			{
				Control ctrl = Controls[i];
				// An LnSelectedLabel qualifies only while canBeSelected is true.
				if (ctrl != null && ctrl.Visible && ctrl.Enabled && ctrl is LnItem && ctrl.TabStop
					&&
					(!(ctrl is LnSelectedLabel) || ((LnSelectedLabel)ctrl).canBeSelected)
					)
				{
					selectedIndex = i;
					break;
				}
			}
			return selectedIndex;
		}

		public int getPreviousAvailableIndexFrom(int selectedIndex)
		{
			// Starts one before the current index. If nothing qualifies it wraps to the last
			// control, and the second pass then searches back from there, so the result may still
			// be the last index when no control qualifies.
			int newSelectedIndex = getPreviousAvailableIndexFrom(selectedIndex - 1, Controls.Count - 1);
			newSelectedIndex = getPreviousAvailableIndexFrom(newSelectedIndex, newSelectedIndex);
			return newSelectedIndex;
		}

		public int getSelectedIndex()
		{
			for (int i=0; i < ControlsCount; i++)
			{
				if (isFocusedLnItem(Controls[i]))
					return selectedIndex=i;
			}
			// 0 is returned both when nothing is focused and when the first child is focused.
			return 0;
		}

		/// <summary>
		/// The container counts as focused when any child holds focus, whatever kind that child is.
		/// </summary>
		public override bool Focused 
		{
			get
			{
				return checkIsFocused();
			}
		}

		public bool checkIsFocused()
		{
			for (int i=0; i < ControlsCount; i++)
			{
				if (Controls[i] != null && Controls[i].Focused)
					return true;
			}
			return false;
		}

		public Control getFocusedControl()
		{
			bool isfocused = false;
			int  i=0;
			while (!isfocused && i < ControlsCount)
			{
				if (Controls[i] != null && 
					Controls[i].Focused) 
					isfocused = true;
				else i++;
			}
		
			if (isfocused)
				return Controls[i]; 
			else
				return null; 
		}

		public override  void paintItemContent(Graphics graphics)
		{
			// first - paint the image
			if (BackGroundImage != null)
				graphics.DrawImage(BackGroundImage, 0,0,new Rectangle(0,0,this.Size.Width, this.Size.Height), GraphicsUnit.Pixel);

			// then paint the border
			if (hasBorder)
			{
				Pen pen=new Pen(borderColor,borderWidth);
				graphics.DrawRectangle(pen, 0, 0, this.Size.Width-borderWidthHalf, this.Size.Height-borderWidthHalf);
				pen.Dispose();
			}

			// the controls see thier own paint.
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// set the first time per default.
			if (ControlsCount > 0)
			{
				// On first focus, the first navigable child is chosen. After that, focus goes back
				// to the saved index if it is still in range.
				if (selectedIndex == Consts.FIRST_AVAILABLE_CONTROL_INDEX)
				{
					setFocusToFirstAvailableControl();
				}
				else
				{
					if (selectedIndex < ControlsCount)
					{
						// Unlike the first-time path, the saved child is not checked for being
						// visible, enabled or a tab stop.
						Controls[selectedIndex].Focus();
					}
				}
			}
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
		}

		public void setFocusToFirstAvailableControl()
		{
			int i=0;
			bool isNavigable = false;
			Control ctrl = null;
			while (!isNavigable && i < ControlsCount)
			{
				ctrl=Controls[i];
				if (ctrl is LnItem && ctrl.TabStop && ctrl.Visible && ctrl.Enabled)
				{
					ctrl.Focus();
					isNavigable = true;
					selectedIndex = i;
				}
				else
					i++;
			}
		}

		public void setFocusToLastAvailableControl()
		{
			int i = ControlsCount - 1;
			bool isNavigable = false;
			Control ctrl = null;
			while (!isNavigable && i >= 0)
			{
				ctrl = Controls[i];
				if (ctrl is LnItem && ctrl.TabStop && ctrl.Visible && ctrl.Enabled)
				{
					ctrl.Focus();
					isNavigable = true;
					selectedIndex = i;
				}
				else
					i--;
			}
		}

		/// <summary>
		/// When selected label has multiple words and there is a scroll bar - need to expand label.
		/// </summary>
		public void SetResultLabelWidthByNumberOfResults()
		{
			SetResultLabelWidthByNumberOfResults(1);
		}

		/// <summary>
		/// Uses the last child's bottom edge to decide whether a scroll bar shows, and narrows
		/// every child except checkboxes by scrollSizeToMinimize scroll-bar widths. Assumes at
		/// least one child, since an empty container would throw. Each call narrows the children
		/// again.
		/// </summary>
		public void SetResultLabelWidthByNumberOfResults(int scrollSizeToMinimize)
		{
			int numberOfControls = Controls.Count;

			Control selectionLabel = null;
			int containerControlsBottomY = 0;
			selectionLabel = Controls[Controls.Count - 1];
			containerControlsBottomY = selectionLabel.Location.Y + selectionLabel.Size.Height;

			if (containerControlsBottomY > this.Size.Height) //scroll bar on
			{
				for (int i = 0; i < Controls.Count; i++)
				{
					if (!(Controls[i] is LNCheckBox))
					{
						// NOTE: checkbox alread reduce 'scrollSizeToMinimize' (from SelectOptionsScreen)
						Controls[i].Size = new Size(Controls[i].Size.Width - (MainFSM.getInstance().ScrollBarWidth * scrollSizeToMinimize), Controls[i].Size.Height);
					}
				}
			}
		}
 
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}

			int orgControlCount = 0;
			try
			{
				orgControlCount = Controls.Count;
			}
			catch (Exception e) {} // cant do anything - needed for resource dispose of items on dispose of container
			// A finalizer (disposing false) must not touch the children: the toolkit may be gone.
			if (disposing && Controls != null && orgControlCount > 0)
				for (int i = 0; i < orgControlCount; i++)
				{
					Controls[i].Dispose(); 
					// A child can remove itself from Controls while disposing. The index is
					// stepped back so the next child, which has moved into this slot, is not
					// skipped.
					if (Controls.Count < orgControlCount)
					{
						orgControlCount = Controls.Count;
						i--;//because control has decided to remove itself from parent
					}
				}
			base.Dispose( disposing );
		}
		public override void lnDispose()
		{
			if (Controls != null)
			{
				int orgControlCount = Controls.Count;
				for (int i = 0; i < orgControlCount; i++)
				{
					try
					{
						((LNControl)Controls[i]).lnDispose();
						if (Controls.Count < orgControlCount)
						{
							orgControlCount = Controls.Count;
							i--;//because control has decided to remove itself from parent
						}
					}
					catch(Exception e)
					{//here is will end up if i ad to delay getting messages and value downloading
					}
				}
			}
			base.lnDispose();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
