using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;

using com.renvavo.amaze.engine;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.storage;
using com.renvavo.util;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.screens
{
    /// <summary>
    /// Screen for editing the nick name of a favorite.
    /// </summary>
    internal class FavoriteNameScreenManager : ListActionScreenManager
	{
		/// <summary>
		/// Index of the name text box. It is added with NO_CONTAINER_INDEX, so it is read without a
		/// container index.
		/// </summary>
		private int iFavoriteNameIx = -1;
        private GeoItem lastSelectedGeoItem;
		// Menu items
		private System.Windows.Forms.MenuItem menuItemConfirm;
		private System.Windows.Forms.MenuItem menuItemCancel;

		/// <summary> Constructs a new FavortieNameScreenManager object.
		/// 
		/// </summary>
		/// <param name="f">The field that this manager screen refers to.
		/// </param>
		public FavoriteNameScreenManager(MainFSM f, MainFSM.SCREENS screenID):base(f, screenID)
		{
			screenManagerId = screenID;
		}

		/// <summary> Builds the screen.</summary>
		/// <returns> 
		/// </returns>
		public override LNScreen build()
		{
			System.Drawing.Point p = new Point(4, screen.StartPointYTitleByClient + 3);
			System.Drawing.Size size = new Size(LNScreen.StandardControlWidth, LNScreen.StandardControlHeight);
			screen.SuspendLayout();

			screen.Name = AmazeDictionary.get("WFavoritName");
			screen.Title = screen.Name;

            p.Y += LNScreen.StandardYOffset;
			
			// Favorite name
			iFavoriteNameIx = screen.addTextBox("", p,
                new Size(screen.ClientSize.Width - 2 * LNScreen.StandardXRowStart, LNScreen.StandardControlHeight),
				Consts.NO_CONTAINER_INDEX)[0];

			BuildBasicMenu();

			// Required for all screens.
			screen.build(true);

			screen.ResumeLayout(false);
			return screen;
		}

        public override void BuildBasicMenu()
        {
            if (this.mainMenu1 == null)
            {
                this.mainMenu1 = new System.Windows.Forms.MainMenu();
                this.menuItemConfirm = new System.Windows.Forms.MenuItem();
                this.menuItemCancel = new System.Windows.Forms.MenuItem();
                // 
                // menuItemConfirm
                // 
                this.menuItemConfirm.Text = AmazeDictionary.get("BOk");
                this.menuItemConfirm.Click += new System.EventHandler(this.menuItemOk_Click);
                // 
                // menuItemCancel
                // 
                this.menuItemCancel.Text = AmazeDictionary.get("CommandCncl");
                this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
                this.screen.SetSoftKeyMenu(mainMenu1, menuItemConfirm, menuItemCancel);
                this.screen.Menu = mainMenu1;
            }
        }

		/// <summary>
        /// Event handler for clicking the "Confirm" menu
		/// </summary>
        public void menuItemOk_Click(object sender, System.EventArgs e)
		{
			GeoItem itemToEdit = null;
			this.lastSelectedGeoItem = null;
			// Trimmed, so a name of only spaces becomes empty. It is stored even when no favourite
			// is being edited.
			this.dataManager.FavoriteMessage = 
				((LNTextBox)this.screen.getControl(this.iFavoriteNameIx)).Text.Trim();
			// get the last item that was choosen from list
			try
			{
				// A failed read or cast leaves lastSelectedGeoItem null and is handled as "no
				// item".
				this.lastSelectedGeoItem =
					(GeoItem)this.dataManager.getScreenMangerData(MainFSM.SCREENS.SCREEN_FAVORITE_NAME);
			}
			catch (Exception)
			{
			}

			if (lastSelectedGeoItem != null)
			{
				// itemToEdit is the same object, so it already carries the new nick when compared
				// below.
				itemToEdit = lastSelectedGeoItem;
				// update the local data member (to be used when saving the data):
                lastSelectedGeoItem.setFavoriteNick(this.dataManager.FavoriteMessage);
				// Replace the current fovorite with the new nick...
				AmazeDataObject[] items = StorageManager.getInstance().getFavorites();
				StorageManager.getInstance().deleteFavorites();
				for (int i = 0; i < items.Length; i++)
				{
					if (!((GeoItem)(items[i].getObject())).equals(itemToEdit))
					{
						StorageManager.getInstance().addFavorite((GeoItem)(items[i].getObject()));
					}
					else
					{
						StorageManager.getInstance().addFavorite(lastSelectedGeoItem);
					}
				}
				AddToFavoritesFinish(false);
				// Cleared so a later visit does not edit the same favourite again.
				this.dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_FAVORITE_NAME,
					null);
			}
			else
				AddToFavoritesFinish(true);
		}
  
		/// <summary>
		/// Event handler for clicking the "Cancel" menu
		/// </summary>
        public void menuItemCancel_Click(object sender, System.EventArgs e)
		{
            // Nothing is stored. Typed text is discarded, and so is a favourite chosen for renaming,
            // so the next add is not taken for that rename.
            this.dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_FAVORITE_NAME, null);
            AddToFavoritesFinish(false);
		}

        /// <summary>
        /// Used mainly to load data into controls that can change from time to time.
        /// This methods sets up all necissary values of the screen that is activated.
        /// </summary>
        /// <param name="screenID">The screenID to set up</param>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
			// The box is emptied when there is no stored item or reading it fails.
			string text = "";
			this.screenManagerId = screenID;
			screen.UpdateTitle(AmazeDictionary.get("WFavoritName"));

			try
            {
                this.lastSelectedGeoItem =
                    (GeoItem)MainFSM.getInstance().m_dataManager.getScreenMangerData(
                   MainFSM.SCREENS.SCREEN_FAVORITE_NAME);
				if (this.lastSelectedGeoItem != null)
					text = this.lastSelectedGeoItem.getFavoriteNick();
			}
			catch (Exception)
			{
			}

			screen.SetTextData(this.iFavoriteNameIx, text);
		}

		/// <summary>
		/// Go to this screen. Currently everything is default, if we need extra stuff later, we'll
		/// use dataManager.SetCurrentScreenSetUp
		/// </summary>
		public override void ActivateScreen()
		{
			// Enable the input device so the user can type the name
			com.renvavo.infra.ui.InputDevice.getInstance().Enabled = true;
			base.ActivateScreen();
		}
	}
}
