/*
 * Builds the search menu as a vertical list of icon rows inside one container and sends each row
 * to another screen. build lays the rows out top to bottom, adds some of them only when user
 * settings or a functionality check allow it, and stores each row's control index in a field.
 * Clicks arrive through the private handlers. Keyed selection arrives through itemAction(int),
 * which compares the index against those fields and calls the same handlers with null arguments.
 * UpdateNotify enables or disables the last-results and sales rows from current data, so it
 * depends on build having set those indexes first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.screens
{
	public class SearchMenuScreenManager:LNScreenManager
	{
		//<-- Find Indexes
		private int searchAddressIndex;
		/// <summary>
		/// Each optional row's index stays -1 when build skips that row because its provider flag
		/// is off.
		/// </summary>
		private int searchPoiIndex;
		private int searchGPIndex;
		private int searchWPIndex;
		

		/// <summary>
		/// Set only when the functionality check in build passes; otherwise it stays -1.
		/// </summary>
		private int weatherForeIndex;
		private int searchCoordinateIndex;
		private int drivingDirectionsIndex;
		/// <summary>
		/// Not reset to -1 in build; its row is added every time, so build always overwrites it.
		/// </summary>
		private int salesCouponsIndex;
		private int lastResIndex;
		//-->


		public SearchMenuScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId):base(f,currentScreenManagerId)
		{			
		}
		/// <summary>
		/// Rows are added in a fixed order, and each row's top is the sum of the heights of the
		/// rows above it. For example, with 40-pixel rows and the POI row hidden, the YP row starts
		/// at Y=40 instead of Y=80.
		/// </summary>
		public override LNScreen build()
		{
			
			// Reset first so that an optional row left out of this build keeps no stale index that
			// itemAction or UpdateNotify could match.
			searchAddressIndex = -1;
			searchPoiIndex = -1;
			searchGPIndex = -1;
			searchWPIndex=-1;
			

			weatherForeIndex = -1;
			searchCoordinateIndex =-1;
			drivingDirectionsIndex=-1;
			lastResIndex = -1;

			// Layout is suspended while rows are added and resumed at the end, so the form does
			// not lay itself out again after each insertion.
			screen.SuspendLayout();
			screen.Title = AmazeDictionary.get("TSearch");
			screen.Name = screen.Title;

			addContainer();		
			Point lastPos = new Point(0,0);

			LnSelectedLabel tempCtrl;
			// Each row receives the next value after containerIndex, so the values stay
			// consecutive in the order rows are added, whichever optional rows are skipped.
			int index = containerIndex;
			// Every row takes the container's inner width.
			int width = screen.getControl(containerIndex).ClientSize.Width;
			
			searchAddressIndex = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("MSearchAdr"), width,lastPos,"menu\\addressSearch.png", ++index, new EventHandler(this.ButtonAddressSearch_Click));
			// The cast to LnSelectedLabel is used only to read the new row's height, which places
			// the next row.
			tempCtrl = (LnSelectedLabel)screen.getControl(searchAddressIndex,containerIndex);
			lastPos.Y += tempCtrl.Size.Height;
			// The POI, YP and white pages rows each depend on their own provider flag in the user
			// settings.
			if(dataManager.userSettings.IsPoiInProvider)
			{
				searchPoiIndex = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("MSearchPoi"), width,lastPos,"menu\\keywordPoi.png",++index, new EventHandler(this.ButtonKeywordSearch_Click));
				tempCtrl = (LnSelectedLabel)screen.getControl(searchPoiIndex,containerIndex);
				lastPos.Y += tempCtrl.Size.Height;
			}
				
			if(dataManager.userSettings.IsYpInProvider)
			{
				searchGPIndex = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("MSearchGP"), width,lastPos,"menu\\localSearch.png", ++index,new EventHandler(this.ButtonYPSearch_Click));
				tempCtrl = (LnSelectedLabel)screen.getControl(searchGPIndex,containerIndex);
				lastPos.Y += tempCtrl.Size.Height;
			} 

			if(dataManager.userSettings.IsWhitePagesInProvider)
			{
				searchWPIndex = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("MSearchWhitePages"),width,lastPos,"menu\\whitePages.png", ++index,new EventHandler(this.ButtonWPSearch_Click));
				tempCtrl = (LnSelectedLabel)screen.getControl(searchWPIndex,containerIndex);
				lastPos.Y += tempCtrl.Size.Height;
			}
			
			// The weather row is added only when the functionality check returns something other
			// than -1.
			if(dataManager.isFunctionalitySupported(2000010) != -1)
			{
				weatherForeIndex = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("TRouteWthFromMap"), width,lastPos,"menu\\weather.png", ++index, new EventHandler(this.ButtonWeatherSearch_Click));
				tempCtrl = (LnSelectedLabel)screen.getControl(weatherForeIndex,containerIndex);
				lastPos.Y += tempCtrl.Size.Height;
			}
			
			// The rows from here to the end are added on every build.
			searchCoordinateIndex = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("MSelectCoord"), width,lastPos, "menu\\byCoordinate.png", ++index,new EventHandler(this.ButtonSearchCoordinate_Click));
			tempCtrl = (LnSelectedLabel)screen.getControl(searchCoordinateIndex,containerIndex);
			lastPos.Y += tempCtrl.Size.Height;

			drivingDirectionsIndex=screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("CalculateRoute"), width,lastPos,"menu\\drivingDirection.png",  ++index,new EventHandler(this.ButtonDrivingDirections_Click));
			tempCtrl = (LnSelectedLabel)screen.getControl(drivingDirectionsIndex,containerIndex);
			lastPos.Y += tempCtrl.Size.Height;

			salesCouponsIndex = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("MSales"), width,lastPos,"menu\\salesAndCoupons.png", ++index, new EventHandler(this.ButtonSalesAndCoupons_Click));
			tempCtrl = (LnSelectedLabel)screen.getControl(salesCouponsIndex, containerIndex);
			lastPos.Y += tempCtrl.Size.Height;

			lastResIndex = screen.addMenuItemWithIconToContainer(containerIndex,AmazeDictionary.get("MLastRes"), width,lastPos,"menu\\searchResults.png",  ++index, new EventHandler(this.ButtonLastResultSearch_Click));
			tempCtrl = (LnSelectedLabel)screen.getControl(lastResIndex,containerIndex);
			lastPos.Y += tempCtrl.Size.Height;

			((LnContainer)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults();					 
			buildFullMenu(false);
			base.build();
			
			screen.ResumeLayout(false);
			return screen;
		}

	
		/// <summary>
		/// Each handler first calls base.itemAction with its own arguments and then asks the screen
		/// to switch. When reached from itemAction(int), both arguments are null.
		/// </summary>
		private void ButtonAddressSearch_Click(object sender, System.EventArgs e) 
		{			
			base.itemAction(sender, e);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SEARCH_ADDRSS );
		}

		private void ButtonKeywordSearch_Click(object sender, System.EventArgs e) 
		{			
			base.itemAction(sender, e);
			// The codes 0, 1 and 2 passed here for POI, YP and white pages match the codes given
			// to getPoiOrYpOrWpDataStructure in SearchPoiMenuScreenManager.
			screen.switchToNextScreen(ScreenManagerHelper.getScreenToSwitchToForPOIorYPorWP(0,this));											
		}

		private void ButtonYPSearch_Click(object sender, System.EventArgs e) 
		{
			base.itemAction(sender, e);
			screen.switchToNextScreen(ScreenManagerHelper.getScreenToSwitchToForPOIorYPorWP(1,this));
		}

		private void ButtonWPSearch_Click(object sender, System.EventArgs e) 
		{
			base.itemAction(sender, e);
			screen.switchToNextScreen( ScreenManagerHelper.getScreenToSwitchToForPOIorYPorWP(2,this));
		}

		private void ButtonWeatherSearch_Click(object sender, System.EventArgs e) 
		{			
			base.itemAction(sender, e);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_WEATHER);
		}

		private void ButtonDrivingDirections_Click(object sender, System.EventArgs e) 
		{			
			base.itemAction(sender, e);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE);
		}

		private void ButtonSalesAndCoupons_Click(object sender, System.EventArgs e) 
		{
			base.itemAction(sender, e);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SALES_AND_BENEFITS);
		}

		private void ButtonSearchCoordinate_Click(object sender, System.EventArgs e) 
		{
			base.itemAction(sender, e);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_SELECT_COORDINATE);
		}

		private void ButtonLastResultSearch_Click(object sender, System.EventArgs e)
		{
			base.itemAction(sender, e);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_RESULTS_LAST);
		}

		private void ButtonBack_Click(object sender, System.EventArgs e) 
		{			
			base.itemAction(sender, e);
			screen.BackToPrevScreen();
		}

		/// <summary>
		/// Maps a control index to the matching row's handler; an index that matches no row just
		/// falls through.
		/// </summary>
		public override int itemAction( int indexControl )
		{
			if (indexControl == searchAddressIndex)
				ButtonAddressSearch_Click(null, null);
			else if (indexControl == searchPoiIndex)
				ButtonKeywordSearch_Click(null, null);
			else if ( indexControl == searchGPIndex)
				ButtonYPSearch_Click(null,null);
			else if (indexControl == searchWPIndex)			
				ButtonWPSearch_Click(null,null);
			else if (indexControl == lastResIndex)			
				ButtonLastResultSearch_Click(null,null);
			else if ( indexControl == weatherForeIndex)
				ButtonWeatherSearch_Click(null, null);
			else if ( indexControl == drivingDirectionsIndex)
				ButtonDrivingDirections_Click(null,null);
			else if ( indexControl == searchCoordinateIndex)
				ButtonSearchCoordinate_Click(null,null);
			else if ( indexControl == salesCouponsIndex)
				ButtonSalesAndCoupons_Click(null,null);

			// The index is returned unchanged whether or not a row matched.
			return indexControl; 
		}


		/// <summary>
		/// screenID is not read; both rows are refreshed from the data manager's state on every
		/// notification.
		/// </summary>
		public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
			// Update the state of action controls
			screen.SetEnabledControl(lastResIndex, dataManager.hasSearchResults(), containerIndex);			
				
			// isAdvEnabled is true only when the functionality is supported, an advertisement
			// manager exists and it has advertisements. The || chain stops at the first test that
			// succeeds, so hasAdvertisements is never called on a null manager.
			bool isAdvEnabled = ((dataManager.isFunctionalitySupported(2010000)==-1) || 
				(dataManager.getAdvertisementManager() == null) ||
				(!dataManager.getAdvertisementManager().hasAdvertisements()))? false:true;
			screen.SetEnabledControl(salesCouponsIndex, isAdvEnabled, containerIndex);
		}		
		
	}
}
