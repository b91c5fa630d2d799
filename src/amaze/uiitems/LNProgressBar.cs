using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using com.renvavo.amaze.multimedia.image;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.uiitems
{
	/// <summary>
	/// Busy indicator that cycles through four images every half second while started.
	/// </summary>
	public class LNProgressBar:LNImagePanel
	{
		private Image[] comImages = new Image[4];
		private int currentComIndex;
		private Timer time;
		private System.ComponentModel.IContainer components;

		public LNProgressBar()
		{
			InitializeComponent();
		}

		public bool animate()
		{
			return true;
		}

		/// <summary>
		/// The timer is created lazily on first Start and then reused. Stop only disables it, so a
		/// restart continues from the current frame.
		/// </summary>
		public void Start()
		{
			SetVisible(true);
			if (time == null)  InitializeMyTimer();
			time.Enabled=true;
			this.Invalidate();
		}

		public void Stop()
		{
			if (time != null)
				time.Enabled=false;
			SetVisible(false);
		}

		private void InitializeMyTimer()
		{
			// Create a timer with a half second interval.
			time = new System.Windows.Forms.Timer();
			time.Interval = 500;
        
			// Hook up the Tick event for the timer. 
			time.Tick += new System.EventHandler(Increment);
		}

		private void Increment(Object sender,System.EventArgs e)
		{
			currentComIndex++;
			// Wraps 0→1→2→3→0 to match the four-element image array.
			if (currentComIndex == 4) currentComIndex = 0;
			onTopImage = comImages[currentComIndex];
			this.Invalidate();
		}

		public override void paintItemContent(Graphics graphics) 
		{
			base.paintItemContent(graphics);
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
			this.comImages[0] = ImageManager.getInstance().comImages[0];
			this.comImages[1] = ImageManager.getInstance().comImages[1];
			this.comImages[2] = ImageManager.getInstance().comImages[2];
			this.comImages[3] = ImageManager.getInstance().comImages[3];
			
		
			this.onTopImage = comImages[0];
			this.Size=new Size(onTopImage.Width,onTopImage.Height);
			this.Name = "progress bar";
		}
		#endregion
	}
}
