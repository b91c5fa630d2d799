/*
 * Shows an opening screen made of one full-size panel with a top and a bottom image, and swaps
 * either image when later responses arrive. build loads both images from ImageManager; if a top
 * image exists it sets dataManager.isSponsorshipLogoAlreadyDisplayed, records a report action and
 * reuses that image as the progress bar background. CommNotify routes responses by type to
 * updateSponsorshipLogoDisplay or updateBrandLogoDisplay and then always passes them to the base
 * class. That shared flag lets only the first sponsorship image that loads be shown and reported.
 * refresh repaints the panel on the screen's own thread, so the update methods may run on another
 * thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using Thread=System.Threading.Thread;

namespace com.renvavo.amaze.screens
{
	public class OpeningScreenManager : LNScreenManager
	{
		public OpeningScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId)
			: base(f, currentScreenManagerId)
		{
		}

		/// <summary>
		/// Matches refresh's signature so Control.Invoke can call refresh again.
		/// </summary>
		private delegate void SetNotifyCallback();

		/// <summary>
		/// When called off the UI thread, Invoke runs this same method synchronously on the
		/// screen's thread, where InvokeRequired is false and the panel repaints. Exceptions are
		/// caught and dropped, so a failed repaint never reaches the caller.
		/// </summary>
		private void refresh()
		{
			try
			{
				if (screen.InvokeRequired)
				{
					SetNotifyCallback d = new SetNotifyCallback(this.refresh);
					screen.Invoke(d);
				}
				else
				{
					openingPanel.Refresh();
				}
			}
			catch (Exception)
			{
			}

		}

		public override LNScreen build()
		{
			Point pos = new Point(0, 0);
			Size panelSize = new Size(0, 0);

			// BOTTOM image
			Image bottomImage = ImageManager.getInstance().getImage(1);
			// TOP image
			Image topImage = ImageManager.getInstance().getImage(0);
			// Setting the flag here makes any later sponsorship response leave this image in
			// place.
			if (topImage != null)
			{
				dataManager.isSponsorshipLogoAlreadyDisplayed = true;
				dataManager.reportManager.addUpdateSponsorshipReportAction(7);
			}
			// Layout stays suspended while the panel is added and the screen is built, and resumes
			// at the end without forcing a layout pass.
			screen.SuspendLayout();
			this.openingPanel = new OpeningImagePanel();
			this.openingPanel.TopImage = topImage;
			this.openingPanel.BottomImage = bottomImage;
			this.openingPanel.BackGroundImage = null;
			this.openingPanel.BackColor = Theme.FORM_BACKGROUND_COLOR;
			this.openingPanel.Location = pos;
			// The panel covers the whole client area from the origin.
			this.openingPanel.Size = new Size(screen.ClientSize.Width, screen.ClientSize.Height);
			screen.Title = "";
			screen.Name = "";

			screen.Controls.Add(this.openingPanel);
			screen.build(true);
			if (openingPanel.TopImage != null)
			{
				screen.progressBar.BackGroundImage = openingPanel.TopImage;
			}
			screen.ResumeLayout(false);
			return screen;
		}

		private OpeningImagePanel openingPanel;

		public void disposeImages()
		{
			if (openingPanel != null)
			{
				openingPanel.disposeImages();
			}
		}

		public override void CommNotify(ParsedResponse response)
		{
			if (response.getType() == 39)
			{
				// For this response type the data is cast to ResourceItem[]; any other data type
				// throws InvalidCastException. Only the first item's URL is used, and a null or
				// empty array changes nothing.
				ResourceItem[] resourceItems = (ResourceItem[])response.getData();
				if (resourceItems != null)
				{
					if (resourceItems.Length > 0)
					{
						string requestURL = resourceItems[0].getResource();
						updateSponsorshipLogoDisplay(requestURL);
					}
				}
			}
			else if(response.getType() == 40)
			{
				updateBrandLogoDisplay();
			}
			base.CommNotify(response);
		}

		public void updateBrandLogoDisplay()
		{
			this.openingPanel.BottomImage = StorageManager.getInstance().getBrandImage(ImageManager.getInstance().getBrandLogoFileSystemName());
			refresh();
		}

		public void updateSponsorshipLogoDisplay(string requestURL)
		{
			if (!dataManager.isSponsorshipLogoAlreadyDisplayed)
			{
				// The request URL is compared with two fields of the current sponsorship to choose
				// the stored file name. If it matches neither, filename stays null and that null
				// is passed to getSponsorshipImage.
				string image_url_portrait = dataManager.getSponsorship(true, false).getField(14);
				string image_url_landscape = dataManager.getSponsorship(true, false).getField(15);


				string filename = null;

				if (requestURL.Equals(image_url_portrait))
				{
					filename = "LOGO_PORTRAIT";
				}
				else if (requestURL.Equals(image_url_landscape))
				{
					filename = "LOGO_LANDSCAPE";
				}
				this.openingPanel.TopImage = StorageManager.getInstance().getSponsorshipImage(filename);
				// The flag, the progress bar background and the report action change only if an
				// image was actually loaded, so a failed load leaves later responses free to try
				// again.
				if (openingPanel.TopImage != null)
				{
					dataManager.isSponsorshipLogoAlreadyDisplayed = true;
					screen.progressBar.BackGroundImage = openingPanel.TopImage;
					refresh();
					dataManager.reportManager.addUpdateSponsorshipReportAction(7);
				}
			}
			
		}
	}
}
