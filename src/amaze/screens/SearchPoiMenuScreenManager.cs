/*
 * Builds a menu of search kinds for one of three providers, POI, YP or white pages, chosen by the
 * screen id, and records which kind the user picks. build takes the provider's supported-search
 * list, adds one row per entry and keeps each row's control index in fieldIndex at that entry's
 * list position. A click maps the clicked control back to its list position, stores the matching
 * data object in the provider's data structure and switches to that provider's search screen.
 * itemAction(int) does the same, but treats its index directly as the list position. UpdateNotify
 * rebuilds the whole menu on each notification.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.uiitems;

namespace com.renvavo.amaze.screens
{
	public class SearchPoiMenuScreenManager:LNScreenManager
	{
		/// <summary>
		/// Supported-search entries for the current provider; position i in this list pairs with
		/// fieldIndex[i].
		/// </summary>
		private ArrayList typeAndProviderNameAndIDVector; 
		/// <summary>
		/// Holds 0, 1 or 2, read from the first list entry. It picks the click handler for all rows
		/// and the target screen in itemAction.
		/// </summary>
		private int searchType;
		private int[] fieldIndex;
		/// <summary>
		/// List position of the last chosen row; it keeps its previous value when
		/// setChoosedIndex(Control) finds no match.
		/// </summary>
		private int indexThatWasChosen;

		public SearchPoiMenuScreenManager(MainFSM f, MainFSM.SCREENS screenId):base(f,screenId)
		{
			
		}
		public int SearchType
		{
			get
			{
				return searchType;
			}
			set
			{
				searchType = value;
			}
		}

		public override void UpdateNotify(MainFSM.SCREENS screenId)
		{
			// The new id is stored before build, so build reads the provider for this
			// notification.
			screenManagerId = screenId;
			build();
		}

		/// <summary>
		/// An unknown key gets an empty string, which is then passed as that row's icon path.
		/// </summary>
		private String getImagePathBySearchType(String searchType)
		{
			if (searchType == "MSearchPoiAroundLocation")
				return "menu\\nearLocation.png";
			else if(searchType == "MSearchPoiInCity"
					|| searchType == "ByName")
				return "menu\\byName.png";
			else if(searchType == "ByPhone")
				return "menu\\byPhone.png";
			else
				return "";
		}

		public override LNScreen build()
		{			
			if(getScreenManagerId() == MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI)
			{
				// The codes 0, 1 and 2 select the POI, YP and white pages data structures;
				// setPoiOrYpOrWpIndex uses the same codes.
				typeAndProviderNameAndIDVector= dataManager.getPoiOrYpOrWpDataStructure(0).getSupportedSearch();
				screen.Title = AmazeDictionary.get("MRsltPoi");
			}
			else if(getScreenManagerId() == MainFSM.SCREENS.SCREEN_MENU_SEARCH_YP) 
			{				
				typeAndProviderNameAndIDVector= dataManager.getPoiOrYpOrWpDataStructure(1).getSupportedSearch();
				screen.Title = AmazeDictionary.get("MSearchGP");
			}
			else // SCREEN_MENU_SEARCH_WP
			{				
				typeAndProviderNameAndIDVector= dataManager.getPoiOrYpOrWpDataStructure(2).getSupportedSearch();
				screen.Title = AmazeDictionary.get("MSearchWhitePages");
			}
							
			// Only the first entry decides the search type, so every row in this build shares one
			// handler.
			searchType = ScreenManagerHelper.getSearchType((AmazeDataObject)typeAndProviderNameAndIDVector[0]);
			// Rows from an earlier build are cleared before the new ones are added.
			screen.clearControls(false);			
			screen.SuspendLayout();
			screen.Name = screen.Title;
			int size = typeAndProviderNameAndIDVector.Count; 						
						
			addContainer();
			Point lastPos = new Point(0,0);
			
			int screenWidth = screen.Width;
			
			int width = screen.getControl(containerIndex).ClientSize.Width;
			int index = containerIndex;
			fieldIndex = new int[size];
			
			EventHandler eh = null;
			String advText;
			for(int i=0; i<size;i++)
			{
				// The entry's string is used both as the dictionary key for the row's text and as
				// the key for its icon.
				advText = ((AmazeDataObject)typeAndProviderNameAndIDVector[i]).getString();
				switch(searchType)
				{
					case 0:
						eh = new EventHandler(this.ButtonSearchPoi_Click);
						break;
					case 1:
						eh = new EventHandler(this.ButtonSearchYP_Click);
						break;
					case 2:
						eh = new EventHandler(this.ButtonSearchWP_Click);
						break;
				}
				if (eh != null)
					fieldIndex[i] = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get(advText), width,lastPos,getImagePathBySearchType(advText),++index, eh);

				LnSelectedLabel tempCtrl = (LnSelectedLabel)screen.getControl(fieldIndex[i],containerIndex);
				lastPos.Y += tempCtrl.Size.Height;
			}
			buildFullMenu(false);
			base.build();
			screen.ResumeLayout(false);
			return screen;
		} 

		private void ButtonSearchPoi_Click(object sender, System.EventArgs e) 
		{
			base.itemAction(sender, e);
			setChoosedIndex((Control)sender);
			setPoiOrYpOrWpIndex(0);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_POI);			
		}

		/// <summary>
		/// Requires indexThatWasChosen to be set first, which is why each caller runs
		/// setChoosedIndex before this.
		/// </summary>
		private void setPoiOrYpOrWpIndex(int searchType)
		{
			AmazeDataObject dataObj = (AmazeDataObject)typeAndProviderNameAndIDVector[indexThatWasChosen];
			dataManager.getPoiOrYpOrWpDataStructure(searchType).getIndex().setPoiOrYpOrWpIndex(dataObj);
		}

		private void ButtonSearchYP_Click(object sender, System.EventArgs e) 
		{
			base.itemAction(sender, e);			
			setChoosedIndex((Control)sender);
			setPoiOrYpOrWpIndex(1);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_YP);
		}

		private void ButtonSearchWP_Click(object sender, System.EventArgs e)
		{			
			base.itemAction(sender, e);
			setChoosedIndex((Control)sender);			
			setPoiOrYpOrWpIndex(2);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_WP);
		}

		/// <summary>
		/// Always returns true after the base call.
		/// </summary>
		public override bool finalizeScreen( DataManager dm ) 
		{
			base.finalizeScreen( dm );			
			return true;
		}

		/// <summary>
		/// The control's position among the container's children is matched against fieldIndex. For
		/// example, if fieldIndex is {3,4,5} and the clicked control sits at position 4, the chosen
		/// list position becomes 1.
		/// </summary>
		private void setChoosedIndex(System.Windows.Forms.Control control)
		{
			int index=screen.Controls[containerIndex].Controls.IndexOf(control); 
			for(int i=0; i< fieldIndex.Length; i++)
			{
				if(fieldIndex[i]==index)
				{
					indexThatWasChosen=i;
					break;
				}	
			}
		}

		private void setChoosedIndex(int indexInContainer)
		{
			indexThatWasChosen=indexInContainer;
		}

		/// <summary>
		/// Unlike the click path, indexControl is stored as the list position directly, without
		/// going through fieldIndex.
		/// </summary>
		public override int itemAction( int indexControl )
		{
			base.itemAction(indexControl);
			setChoosedIndex(indexControl);
			setPoiOrYpOrWpIndex(searchType);

			switch(searchType)
			{
				case 0:					
					screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_POI);
					break;
				case 1:
					screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_YP);
					break;
				case 2:
					screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_WP);
					break;
			}			
			return indexControl; 
		}
	}
	
}
