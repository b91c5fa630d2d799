/*
 * Drives one search form that serves three kinds of search: points of interest, business directory
 * or person directory, chosen by the screen id the manager runs under. build lays out a provider
 * selector and one labelled control per field the chosen provider supports. It records each
 * control's container position in fieldIndex and each field's required group in
 * hashtableOfIsRequired. search and actionOnRedGPS read those controls back into a PoiItem, check
 * the required groups and hand the item to the data manager before switching to a result screen.
 * finalizeScreen saves a snapshot of the form under this screen's id, and the next UpdateNotify
 * and build read it back so the entries reappear.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;
using com.renvavo.util;
using Version = com.renvavo.amaze.engine.Version;

namespace com.renvavo.amaze.screens
{
	public class SearchPOIScreenManager : LNScreenManager {
		/// <summary>
		/// Slot numbers into fieldIndex, not control positions; FIELD_CATEGORY and
		/// FIELD_CATEGORY_FIXED also appear further down as the literal indexes 10 and 11.
		/// </summary>
		private const int BUTTON_CLEAN = 0;
		private const int BUTTON_SEARCH = 1;
		private const int FIELD_COUNTRY = 2;
		private const int FIELD_STATE = 3;
		private const int FIELD_CITY = 4;
		private const int FIELD_NAME = 5;
		private const int FIELD_PROVIDER = 6;		
		private const int FIELD_LOCATION = 7;
		private const int FIELD_RADIUS = 8;
		private const int FIELD_COUNTY = 9;
		private const int FIELD_CATEGORY = 10;
		private const int FIELD_CATEGORY_FIXED = 11;
		private const int FIELD_ZIP = 12;
		private const int FIELD_PHONE = 13;

		/// <summary>
		/// Sizes fieldIndex to one entry for each slot constant 0 through 13.
		/// </summary>
		private const int MAX_NUM_OF_CONTROLS = 14;

		/// <summary>
		/// Taken from the result object popped off the returned-result stack in build, and read by
		/// menuItemBackClose_Click to decide whether to push a start-point marker before going
		/// back.
		/// </summary>
		private MainFSM.SCREENS previousScreen;

		/// <summary>
		/// True when the provider list for the chosen type has more than one entry; it decides
		/// whether the provider label and combo are shown and take vertical space, and whether the
		/// first field label is linked to its control.
		/// </summary>
		private bool isManyProviders = false;
		private MenuItem menuItemClean = null;

		/// <summary>
		/// Container position of each slot's control as returned by the screen's add methods, or -1
		/// when the last full build created no such control. The restore path in build and every
		/// handler read these values without rebuilding, so they must match the controls currently
		/// on screen.
		/// </summary>
		private int[] fieldIndex = new int[MAX_NUM_OF_CONTROLS];

		/// <summary>
		/// 0 for the POI screen, 1 for the business directory screen, 2 for any other id; passed to
		/// getPoiOrYpOrWpDataStructure to pick the data set and used by setDefaultStateAndCountry
		/// to pick defaults.
		/// </summary>
		private int typeOfProviderSearch = 0;
		/// <summary>
		/// Type of the current index entry; a saved snapshot is restored only when its stored type
		/// equals this value.
		/// </summary>
		private string typeThatWasChosen = null;
		/// <summary>
		/// Provider-search code of the selected provider; integer division by 100 picks the entry
		/// in getYpProviders, so code 305 selects entry 3.
		/// </summary>
		private int codeOfSelectedType = -1;
		private int providerId = -1;
		/// <summary>
		/// Screen id that was active before the last UpdateNotify switched screenManagerId; build
		/// looks up the saved snapshot under this id.
		/// </summary>
		private MainFSM.SCREENS lastShownScreenId = 0;
		/// <summary>
		/// Set by setDefaultStateAndCountry when the provider has a state field; the country combo
		/// then shows only the country item.
		/// </summary>
		private bool hasState = false;
		/// <summary>
		/// Maps each required value, as a string, to an AmazeDataObject whose children hold GeoItem
		/// field numbers as strings. For example, city and zip both in group "2" give key "2" with
		/// children "3" and "9".
		/// </summary>
		private Hashtable hashtableOfIsRequired = new Hashtable();
		/// <summary>
		/// Fallback country (field 0) and state key (field 1) for the search item and the city
		/// list; rebuilt on each build and updated when the country or state combo changes.
		/// </summary>
		private GeoItem defaultGeoItem = new GeoItem();
		/// <summary>
		/// Replaced by a five-item array: chosen type, provider code, search kind, search GeoItem
		/// and location GeoItem. build reads the same layout back from saved screen data.
		/// </summary>
		private object tempTypeAndIsPoiAndGeoitem;
		/// <summary>
		/// Key under which the snapshot array is stored in the saved screen table; the other keys
		/// in that table are control positions added by finalizeScreen.
		/// </summary>
		private static int SEARCH_POI_SCREEN_GEO_ITEM = 700000;

		public SearchPOIScreenManager(MainFSM mainForm, MainFSM.SCREENS screenId):base(mainForm, screenId) {
            tempTypeAndIsPoiAndGeoitem = new AmazeDataObject();
        }       

		/// <summary>
		/// Passing nulls lets build take the provider either from a matching saved snapshot or from
		/// the current index entry of the data structure.
		/// </summary>
		public override LNScreen build() {
			return build(null, null);
		}

		public override void BuildBasicMenu() {
			// The null check builds the menu once, so repeated builds do not attach a second Click
			// handler.
			if(menuItemClean == null) {
				menuItemClean = new MenuItem();
                menuItemClean.Text = AmazeDictionary.get("Clr");
				menuItemClean.Click += new EventHandler(menuItemClean_Click);
				BuildBasicMenu(new MenuItem[]{menuItemClean});
			}
		}

		private void menuItemClean_Click(object sender, EventArgs e) {
			// The menu item acts like the clean button: it rebuilds the form for the current
			// provider and drops whatever was entered.
			ButtonCleanOrFieldProvider_Click(false);
		}

		/// <summary>
		/// Either restores a saved form in place or clears and rebuilds every control. A non-null
		/// providerSearch comes from a provider change or a clean and skips the snapshot restore,
		/// so the form is built empty. Otherwise a snapshot saved under lastShownScreenId whose
		/// type and search kind match the current ones is restored. The restore path only refreshes
		/// the location and fixed category combos on controls from the previous build and returns
		/// early.
		/// </summary>
		private LNScreen build(ProviderSearch providerSearch, YPProviderData yPprovider) {

			GeoItem[] tempGeoItem = new GeoItem[2];
			GeoItem tempGeoItemLocation = null;

			// The screen id alone decides the search kind and title, so one class serves all three
			// menu entries.
			if((int)getScreenManagerId() == (int)MainFSM.SCREENS.SCREEN_SEARCH_POI){
				typeOfProviderSearch = 0;
				screen.Title = AmazeDictionary.get("TSearchPoi");
			} else if((int)getScreenManagerId() == (int)MainFSM.SCREENS.SCREEN_SEARCH_YP){
				typeOfProviderSearch = 1;
				screen.Title = AmazeDictionary.get("TSearchGP");
			} else {
				typeOfProviderSearch = 2;
				screen.Title = AmazeDictionary.get("TSearchWhitePages");
			}
            screen.Name = screen.Title;
            typeThatWasChosen = dataManager.getPoiOrYpOrWpDataStructure(typeOfProviderSearch).getIndex().getType();
            // Saved data is read under the previous screen id because UpdateNotify has already
            // moved screenManagerId to the new id before calling build.
            Hashtable checkIfFromGeoItem = ((Hashtable)(dataManager.getScreenMangerData(lastShownScreenId)));
			object[] objectHolder = null;
			if(checkIfFromGeoItem != null && checkIfFromGeoItem.ContainsKey(SEARCH_POI_SCREEN_GEO_ITEM)) {
				objectHolder = (object[])checkIfFromGeoItem[SEARCH_POI_SCREEN_GEO_ITEM];
			}
			bool checkIfFromGeoItemAndIfIsPOI = false;

			// Restoring needs both the same index type and the same search kind; a snapshot from
			// the POI screen is ignored when the form opens for directory search.
			if (objectHolder != null && providerSearch == null) {
				string tempType = ((string) objectHolder[0]);
				int tempcodeOfSelectedType = ((int) objectHolder[1]);
				int tempTypeOfProviderSearch = ((int) objectHolder[2]);
                bool tempC1 = typeThatWasChosen.Equals(tempType);
                bool tempC2 = tempTypeOfProviderSearch.Equals(typeOfProviderSearch);
                
				checkIfFromGeoItemAndIfIsPOI = (tempC1 && tempC2);
		
				if (checkIfFromGeoItemAndIfIsPOI) {
					codeOfSelectedType = tempcodeOfSelectedType;
					tempGeoItem[0] = (GeoItem)objectHolder[3];
					tempGeoItem[1] = (GeoItem)objectHolder[4];
					providerSearch = dataManager.userSettings.getSearchProvider(tempcodeOfSelectedType);
					// Same code-to-provider rule as elsewhere: code / 100 picks the provider
					// entry, and its provider id string is parsed to an int.
					yPprovider = dataManager.userSettings.getYpProviders()[tempcodeOfSelectedType / 100];
					providerId = int.Parse(yPprovider.getProviderID());
					// Clearing the saved data means a snapshot is restored only once.
					dataManager.saveScreenData((MainFSM.SCREENS) getScreenManagerId(), null);
				}
			}

			// A result object addressed to this screen carries a location picked on another
			// screen; it replaces the saved location, while the saved search item is reloaded from
			// this screen's own saved data.
			Stack resultStack = mainForm.ReturnedResultStack;
			if (resultStack.Count > 0 &&
				((LogicMenuObjectAndResultLogicObject) (resultStack.Peek())).BackToScreen ==
				getScreenManagerId()) {
				LogicMenuObjectAndResultLogicObject resultObject =
					(LogicMenuObjectAndResultLogicObject) mainForm.ReturnedResultStack.Pop();
				previousScreen = resultObject.PreviousScreen;
				tempGeoItemLocation = resultObject.getSelectedGeoItem();
				if (tempGeoItemLocation != null) {
					tempGeoItem[1] = tempGeoItemLocation;
				}
				checkIfFromGeoItem =
					((Hashtable) (dataManager.getScreenMangerData(getScreenManagerId())));
				objectHolder = null;
				if (checkIfFromGeoItem != null && checkIfFromGeoItem.ContainsKey(SEARCH_POI_SCREEN_GEO_ITEM)) {
					objectHolder = (object[]) checkIfFromGeoItem[SEARCH_POI_SCREEN_GEO_ITEM];
					tempGeoItem[0] = (GeoItem) objectHolder[3];
				}
			}

			// Any unrestored snapshot is dropped so a later build cannot pick it up.
			if(!checkIfFromGeoItemAndIfIsPOI){
				dataManager.saveScreenData((MainFSM.SCREENS) getScreenManagerId(), null);
			}
			// Without a restored or passed provider, the data structure's current index code is
			// used and also stored as codeOfSelectedType.
			if(providerSearch == null) {
				int code = this.getCodeByProviderSearch();
				this.codeOfSelectedType = (int) code;
				providerSearch = dataManager.userSettings.getSearchProvider(code);
				yPprovider = dataManager.userSettings.getYpProviders()[code / 100];
				providerId = int.Parse(yPprovider.getProviderID());
			}
	
			setDefaultStateAndCountry(providerSearch, yPprovider);

			// The provider search object's Code is taken as authoritative after either path.
			codeOfSelectedType = providerSearch.Code;
			AmazeDataObject tempProviderList = setTempProviderListByProviderSearch(codeOfSelectedType);
	
			// Restore path: only the location and fixed category combos are refreshed, and the
			// method returns before any control is cleared or re-added.
			if(checkIfFromGeoItemAndIfIsPOI){
				if(fieldIndex[FIELD_LOCATION]!=-1){
					AmazeDataObject temp = screen.getItemContent(fieldIndex[FIELD_LOCATION], containerIndex);
					AmazeDataObject gpsObject = null;
					if(tempGeoItem[1]!=null){
						tempGeoItemLocation = tempGeoItem[1];
					}

					// When no location item is known but the location combo holds an int, an empty
					// GeoItem is used so the generic location combo is still rebuilt.
					if(tempGeoItemLocation == null && temp.getObject() is int){
						tempGeoItemLocation = new GeoItem();
					}
					
					if(tempGeoItemLocation!=null){
						MainFSM.SCREENS temPScreenId;
						if (getScreenManagerId() == MainFSM.SCREENS.SCREEN_SEARCH_POI) {
							temPScreenId = MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI;
						} else if (getScreenManagerId() == MainFSM.SCREENS.SCREEN_SEARCH_YP) {
							temPScreenId = MainFSM.SCREENS.SCREEN_MENU_SEARCH_YP;
						} else {
							temPScreenId = MainFSM.SCREENS.SCREEN_MENU_SEARCH_WP;
						}

						gpsObject = buildGenericLocationComboBox(temPScreenId, tempGeoItemLocation, true);
						screen.SetComboItemContent(fieldIndex[FIELD_LOCATION],gpsObject, false, containerIndex);
					}
				}

				if(fieldIndex[FIELD_CATEGORY_FIXED]!=-1){
					AmazeDataObject temp = dataManager.userSettings.getProviderCategories(screen.getItemContent(fieldIndex[FIELD_PROVIDER], containerIndex).getString());
					if(temp!=null){
						if(tempGeoItem[0]!=null){
							// Field 19 holds the category display text and field 17 its key; they
							// become the combo's selected string and object.
							string tempcodeOfSelectedCategory = tempGeoItem[0].getField(19);
							string tempSelectedCategory = tempGeoItem[0].getField(17);
							temp.setString(tempcodeOfSelectedCategory);
							temp.setObject(tempSelectedCategory);				
						}
						// Index 11 is FIELD_CATEGORY_FIXED.
						screen.SetComboItemContent(fieldIndex[11], temp, false, containerIndex);
					}
				}

				return screen;
			}
	
			// Full rebuild: the required groups and every slot position are reset, because
			// runOverTheSupportedSearches refills both for the current provider only.
			hashtableOfIsRequired.Clear();
			for(int j = 0; j < fieldIndex.Length; j++) {
				fieldIndex[j] = -1;
			}
	
 			Image imageLogo = StorageManager.getInstance().getBrandImage(yPprovider.getName());
			screen.SuspendLayout();
			screen.clearControls(false);
			addContainer();
			container = (LnContainer)screen.getControl(containerIndex);
			int containerWidth = container.ClientSize.Width;
			Point StartPoint = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
			if(imageLogo != null) {
				// The logo is centred in the container; a 240-pixel-wide container and a 100-pixel
				// logo give X = 70, and fields start below the logo's height.
				StartPoint.X = (containerWidth - imageLogo.Width) / 2;
				StartPoint.Y = 5;
				screen.addImage(imageLogo, StartPoint, containerIndex, LNImagePanel.TransparencyStatus.No);
				StartPoint.Y += imageLogo.Height;
			}

			StartPoint.X = LNScreen.StandardXRowStart;
			StartPoint.Y += 5;

			isManyProviders = tempProviderList.getObjects().Count > 1;
			int titleProvidername = screen.addLabel(AmazeDictionary.get("FProvider"), StartPoint, LNScreen.ControlSizeType.Maximize, containerIndex);
			Control titleProvidernameControl = screen.getControl(titleProvidername, containerIndex);
			// The label and combo are always created so FIELD_PROVIDER has a position, but their
			// height is added only when several providers exist, so a hidden selector takes no
			// space.
			StartPoint.Y = StartPoint.Y + (isManyProviders? screen.getControlHeight(titleProvidernameControl, false): 0);
			fieldIndex[FIELD_PROVIDER] = screen.addComboBox("", StartPoint, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
			screen.SetComboItemContent(fieldIndex[FIELD_PROVIDER], tempProviderList, false, containerIndex);
			Control controlcb = screen.getControl(fieldIndex[FIELD_PROVIDER], containerIndex);
			StartPoint.Y = StartPoint.Y + (isManyProviders? controlcb.Height + LNScreen.StandardControlVerticalSpacing: 0);
			screen.SetVisibleControl(titleProvidername, isManyProviders, containerIndex);
			screen.SetVisibleControl(fieldIndex[FIELD_PROVIDER], isManyProviders, containerIndex);
			if(isManyProviders){
				titleProvidernameControl.TabStop = true;
				((LnSelectedLabel)titleProvidernameControl).mainControl = controlcb;
			}

			// Adds one control per provider field, advancing StartPoint by reference so the search
			// button lands below the last field.
			runOverTheSupportedSearches(ref StartPoint, providerSearch, yPprovider, tempGeoItem);
			StartPoint.X = LNScreen.StandardControlXStart;
			StartPoint.Y = screen.getYLocationForButtonBottom(StartPoint.Y, containerIndex);
			fieldIndex[BUTTON_SEARCH] = screen.addButton(AmazeDictionary.get("BSearch"), StartPoint, containerIndex);
			
			// Every created combo and button is routed to itemAction, which maps the sender back
			// to a slot through its container position.
			for(int j = 0; j < fieldIndex.Length; j++) {
				if(fieldIndex[j] != -1) {
					controlcb = screen.getControl(fieldIndex[j], containerIndex);
					if(controlcb is LNComboBox) {
						((LNComboBox)controlcb).SelectedIndexChanged += new EventHandler(this.itemAction);
					} else if(controlcb is LNButton) {
						((LNButton)controlcb).Click += new EventHandler(this.itemAction);
					}
				}
			}

			// Losing focus on the fixed category combo is how a typed new category is detected.
			if(fieldIndex[FIELD_CATEGORY_FIXED]!=-1){
				((LNComboBox)screen.getControl(fieldIndex[11], containerIndex)).LostFocus += new EventHandler(Category_LostFocus);

			}

			BuildBasicMenu();
			base.build();

			// Focus goes to the provider selector only when it is visible.
			if(yPprovider != null && isManyProviders){
				screen.getControl(fieldIndex[FIELD_PROVIDER], containerIndex).Focus();
			}

			screen.ResumeLayout(false);
			return screen;
		}


		private int getCodeByProviderSearch(){
			// Current index code of the data structure for this search kind.
			int code = dataManager.getPoiOrYpOrWpDataStructure(typeOfProviderSearch).getIndex().Code;
			return code;
		}

		private void Category_LostFocus(object sender, System.EventArgs e) {
			LNComboBox temp = (LNComboBox)sender;
			// The handler is ignored unless the sender is the fixed category combo of the current
			// build.
			if(temp.Equals((LNComboBox)screen.getControl(fieldIndex[FIELD_CATEGORY_FIXED], containerIndex))){
				AmazeDataObject cCategory = (AmazeDataObject)temp.SelectedItem;
				bool SelectedItemStringEmpty;
				// With drop-down support a typed value leaves no selected item; without it, a new
				// entry is one whose object equals its string and which is not the "Othr" entry.
				if(LNScreen.isDropDownSupported){
					SelectedItemStringEmpty = cCategory == null && temp.Text != null;
				} else {
					SelectedItemStringEmpty = cCategory != null && ((string)cCategory.getObject()).Equals(cCategory.getString()) &&
						!cCategory.getString().Equals(AmazeDictionary.get("Othr"));
				}
				if(SelectedItemStringEmpty){
					handlingCategory();
				}
			}
		}

		/// <summary>
		/// Handling new category
		/// </summary>
		public void handlingCategory() {
			AmazeDataObject cCategory = screen.getItemContent(fieldIndex[FIELD_CATEGORY_FIXED], containerIndex);
			string SelectedCategory = cCategory.getString();
			string codeOfSelectedCategory = (string) cCategory.getObject();
			// A category counts as new when its display text equals its code and is not blank;
			// existing categories carry a different key as their object.
			bool newCategory = (SelectedCategory.Equals(codeOfSelectedCategory) && SelectedCategory.Trim().Length > 0);
			if(newCategory) {
				int cProvider = (int)screen.getItemContent(fieldIndex[FIELD_PROVIDER], containerIndex).getObject();
				YPProviderData provider = dataManager.userSettings.getYpProviders()[cProvider / 100];				
				// The request carries the provider id and the state key from defaultGeoItem.
				// Search stays disabled and a wait message is shown until CommNotify receives the
				// reply of type 8.
				dataManager.addNewCategoryRequest(provider.getProviderID(), defaultGeoItem.getField(1),  SelectedCategory);
				screen.SetEnabledControl(fieldIndex[BUTTON_SEARCH], false, containerIndex);

				dataManager.msgIdYpCategoriesLoaded = screen.setMessage(AmazeDictionary.get("PlsWait"), 1, null, null, getScreenManagerId());
			}
		}

		public override int itemAction(int indexControl) {
			// The base handler runs first; a search is started only for the search button's
			// position.
			base.itemAction(indexControl);
			if(indexControl == fieldIndex[BUTTON_SEARCH]){
				search();
			}
			return indexControl;
		}

		private void search() {

			ProviderSearch providerSearch = null;
			string providerId = null;
			// The provider search and provider id come from codeOfSelectedType, which build and
			// provider changes keep in step with the selector.
			int code = this.codeOfSelectedType;
			providerSearch = dataManager.userSettings.getSearchProvider(code);
			providerId = dataManager.userSettings.getPoiProviderData(code).getProviderID();

			GeoItem tempGeoItem = setAndGetGeoItemForNewSearchRequest();
			// Returns without a message of its own; checkIfAllIsFieldRequiredAreFull has already
			// shown one when it fails.
			bool ifAllIsFieldRequiedAreFull = checkIfAllIsFieldRequiredAreFull(tempGeoItem);
			if(!ifAllIsFieldRequiedAreFull){
				return;
			}
			
			if(fieldIndex[FIELD_PHONE] != -1){
				// The text in the phone box is normalised by StringUtils.fixNumber with 3. When the
				// box is not empty, an empty result blocks the search and shows the invalid-phone message.
				string phoneText = getStringFromItemContent(screen.getItemContent(fieldIndex[FIELD_PHONE], containerIndex));
				// The existing check rejects phone text that fixNumber empties; a blank box passes
				// and the search goes on without a phone.
				string temp = StringUtils.fixNumber(phoneText, 3);
				if(!StringUtils.isEmpty(phoneText) && String.IsNullOrEmpty(temp)){
					screen.setMessage(AmazeDictionary.get("MessagePhoneNumberIsNotValidate"), 0, null, 
						new AmazeDataObject(AmazeDictionary.get("CommandOk"), 0), screenManagerId);
					return;
				}
			}
			GeoItem tempGeoItemLocation = null;
			AmazeDataObject tempContentLocation = screen.getItemContent(fieldIndex[FIELD_LOCATION], containerIndex);
			// A location is used only when the combo holds an object;
			// ScreenManagerHelper.checkFieldSource may stop the search.
			if(tempContentLocation != null && tempContentLocation.getObject() != null){
				if (!ScreenManagerHelper.checkFieldSource(
						dataManager, screen, tempContentLocation.getString(), true, false ))
					return;
				bool isGPSPos = tempContentLocation.getString().Equals(AmazeDictionary.get("GPSPos"));
                // For the GPS entry the location is rebuilt from the last known coordinate;
                // otherwise the combo's GeoItem becomes the location and passes fields into the
                // search item.
                tempGeoItemLocation = getLocationGeoItemForSearch(ref tempGeoItem, isGPSPos, isGPSPos ? null : (GeoItem)tempContentLocation.getObject());
			}
			// The poi mode of the provider search picks the result screen to open.
			saveScreenConfigurationAndSendRequest(tempGeoItem, tempGeoItemLocation, providerId, providerSearch.getPoiMode());

		}

		public override void itemAction(object sender, EventArgs e) {
			base.itemAction(sender, e);
			// Combos and buttons are mapped to their container position; any other sender, or one
			// not found, leaves -1 and the method returns.
			int index = -1;
			if(sender is LNComboBox) {
				LNComboBox temp = (LNComboBox)sender;
				index = screen.getIndexOf(temp, container);
			} else if(sender is LNButton) {
				LNButton temp = (LNButton)sender;
				index = screen.getIndexOf(temp, container);
			}

			if(index == -1) {
				return;
			}

			if(index == fieldIndex[FIELD_COUNTRY] ||
				index == fieldIndex[FIELD_STATE]) {
				// A new country or state replaces the city list and the fallback defaults.
				buildNewListOfCityByFieldCountryOrState(index);
			} else if(index == fieldIndex[FIELD_LOCATION]) {

				// Check for board crossing actions
				MainFSM.SCREENS switchToScreen = ScreenManagerHelper.locationFieldChooser( index, ListActionScreenManager.SET_AS_START_POINT, this );
				// The helper returns this screen's id when the location choice stays on this form;
				// any other id means another screen must supply the location.
				if ( switchToScreen != screenManagerId )
				{
					screen.switchToNextScreen(switchToScreen);
					return;
				}				
			}
			else if(index == fieldIndex[FIELD_PROVIDER])
            {
				// true means a no-op when the selected provider code is unchanged.
				ButtonCleanOrFieldProvider_Click(true);
            }
			else if(index == fieldIndex[BUTTON_CLEAN]) {
				ButtonCleanOrFieldProvider_Click(false);
			} 
			else if(index == fieldIndex[BUTTON_SEARCH]){
				search();
			}
			else if (index == fieldIndex[FIELD_COUNTY])
			{
				// Under IsOrangeTheme, county and city exclude each other: choosing a non-empty
				// county clears the city selection, and choosing a city clears the county.
				if (dataManager.IsOrangeTheme)
				{
					AmazeDataObject cContent = screen.getItemContent(fieldIndex[FIELD_COUNTY], containerIndex);
					if ((cContent != null) && (!string.IsNullOrEmpty(cContent.getString())))
					{
						screen.SetComboUnSelect(fieldIndex[FIELD_CITY], containerIndex);
					}
				}
			}
			else if (index == fieldIndex[FIELD_CITY])
			{
				if (dataManager.IsOrangeTheme)
				{
					AmazeDataObject cContent = screen.getItemContent(fieldIndex[FIELD_CITY], containerIndex);
					if ((cContent != null) && (!string.IsNullOrEmpty(cContent.getString())))
					{
						screen.SetComboUnSelect(fieldIndex[FIELD_COUNTY], containerIndex);
					}
				}
			}
		}

		public string toString() {
			return "SearchPoiScreenManager";
		}

		private int getProviderId() {
			return providerId;
		}

		private void setDefaultStateAndCountry(ProviderSearch providerSearch, YPProviderData yPprovider) {
			// hasState is recomputed from the provider's field types, compared case-insensitively
			// with "FState".
			hasState = false;

			for(int j=0; j<providerSearch.size(); j++){
                if (providerSearch.getFieldType(j).Equals("FState", StringComparison.OrdinalIgnoreCase)){
					hasState = true;
					break;
				}
			}
			defaultGeoItem = new GeoItem();
			
			string defaultCountry = dataManager.userSettings.DefaultCountry;
			string defaultStateKey = dataManager.userSettings.DefaultStateKey;

			// POI search takes the user's default country and state key. Other searches use the
			// provider's first country, keep the user's state key only when it is the same
			// country, use the key for the exonym "Alabama" when that country is "USA", and
			// otherwise ask the history for the key by country.
			if(typeOfProviderSearch == 0){
				defaultGeoItem.setCountry(defaultCountry);
				defaultGeoItem.setStateKey(defaultStateKey);
			} else {
				
				string[] providerCountry = yPprovider.getCountry();
					defaultGeoItem.setCountry(providerCountry[0]);
				if(providerCountry[0].Equals(defaultCountry)){
					defaultGeoItem.setStateKey(defaultStateKey);
				}
				else if (!defaultCountry.Equals(providerCountry[0]) && providerCountry[0].Equals("USA")) {
					defaultGeoItem.setStateKey(dataManager.getHistory().getStateKeyByStateWithExonym("Alabama"));
				} else {
					defaultGeoItem.setStateKey(dataManager.getHistory().getStateKeyByCountry(providerCountry[0]));
				}
			}
		}

		/// <summary>
		/// Builds the PoiItem sent as the search request from the current controls. Later fields
		/// override earlier ones: the state combo overrides the country pair, and the county combo
		/// overrides the county from the city item. Empty country or state fall back to
		/// defaultGeoItem. A phone number, when given, replaces the business name.
		/// </summary>
		private GeoItem setAndGetGeoItemForNewSearchRequest() {
			string country = "";
			string state = "";
			string county = "";
			string mainCity = "";
			string city = "";
			string ClassificationType = "";
			GeoItem tempGeoItem = null;

			AmazeDataObject temp = screen.getItemContent(fieldIndex[FIELD_COUNTRY], containerIndex);
			if(temp != null) {
				tempGeoItem = (GeoItem)temp.getObject();
				country = tempGeoItem.getField(0);
				// An empty country in the selected item falls back to both default country and
				// default state, not just the country.
				if(String.IsNullOrEmpty(country)) {
					country = defaultGeoItem.getField(0);
					state = defaultGeoItem.getField(1);
				} else {
					state = tempGeoItem.getField(1);
				}
			}

			temp = screen.getItemContent(fieldIndex[FIELD_STATE], containerIndex);
			// A state selection overrides the country combo's pair; an item with no state key
			// falls back to both defaults.
			if(temp != null && !temp.getString().Equals("")) {
				tempGeoItem = (GeoItem)temp.getObject();
				state = tempGeoItem.getField(1);
				if(String.IsNullOrEmpty(state)) {
					country = defaultGeoItem.getField(0);
					state = defaultGeoItem.getField(1);
				} else {
					country = tempGeoItem.getField(0);
				}
			}

			temp = screen.getItemContent(fieldIndex[FIELD_CITY], containerIndex);
			// The blank entry and the "Othr" entry leave the city fields empty. When the combo's
			// object is not a GeoItem, the cast fails and the visible text becomes the main city.
			if(temp != null && !temp.getString().Equals("") && !temp.getString().Equals(AmazeDictionary.get("Othr"))) {
				try {
					tempGeoItem = (GeoItem)temp.getObject();
					// Fields 3, 4 and 2 of the city item give main city, city and county.
					mainCity = getStringFromGeoItemContent(tempGeoItem, 3);
					city = getStringFromGeoItemContent(tempGeoItem, 4);
					county = getStringFromGeoItemContent(tempGeoItem, 2);
				} catch(InvalidCastException) {		// I do not know why but sometimes this happen
					mainCity = temp.getString();
				}				
			}

			temp = screen.getItemContent(fieldIndex[FIELD_COUNTY], containerIndex);
			if(temp != null) {
				county = getObjectFromItemContent(temp);
			}

			// Fallback when neither combo produced a country or state.
			if(String.IsNullOrEmpty(state) && String.IsNullOrEmpty(country)) {
				country = defaultGeoItem.getField(0);
				state = defaultGeoItem.getField(1);
			}

			temp = screen.getItemContent(fieldIndex[FIELD_NAME], containerIndex);
			string searchText = getStringFromItemContent(temp);

			temp = screen.getItemContent(fieldIndex[FIELD_LOCATION], containerIndex);
			Coord coord = null;
			string systemCoordString = "";
			if(temp != null) {
				// The GPS entry first gets a fixed coordinate, which stays only if the following
				// cast fails. systemCoordString becomes "GPSPos" whenever the location combo has
				// content, not only for the GPS entry.
				if(temp.getString().Equals(AmazeDictionary.get("GPSPos"))) {
					coord = new Coord(670736, 3549867, 36, true);
				}				
				
				try {
					systemCoordString = "GPSPos";
					tempGeoItem = (GeoItem)temp.getObject();
					coord = new Coord(tempGeoItem.getCoordinate());
				} catch(InvalidCastException) {		// I do not know why but sometimes this happen
				
				}				
			}

			temp = screen.getItemContent(fieldIndex[FIELD_RADIUS], containerIndex);
			// The radius combo's object is the radius value string set by getProviderRadius or the
			// fixed tables.
			string selectedRadius = getObjectFromItemContent(temp);

			string ClassificationKey = "";
			string ClassificationDisplayProperty1 = "";
			string ClassificationDisplayProperty2 = "";
			string ClassificationActualDisplayProperty1 = "";
			string ClassificationActualKey = "";

			// Index 10 is FIELD_CATEGORY. A GeoItem selection supplies fields 14 to 17; typed text
			// goes to field 14 alone.
			temp = screen.getItemContent(fieldIndex[10], containerIndex);
			if (temp != null)
			{
				if (!string.IsNullOrEmpty(temp.getString()))
				{
                    if (temp.getObject() is GeoItem)
                    {
                        tempGeoItem = (GeoItem)temp.getObject();
                        ClassificationDisplayProperty1 = getStringFromGeoItemContent(tempGeoItem, 14);
                        ClassificationDisplayProperty2 = getStringFromGeoItemContent(tempGeoItem, 15);
                        ClassificationActualDisplayProperty1 = getStringFromGeoItemContent(tempGeoItem, 16);
                        ClassificationActualKey = getStringFromGeoItemContent(tempGeoItem, 17);
                    }
					else
					{
						ClassificationDisplayProperty1 = getStringFromItemContent(temp);
					}
				}
			}

			temp = screen.getItemContent(fieldIndex[FIELD_CATEGORY_FIXED], containerIndex);
			if (temp != null)
			{
				if (!string.IsNullOrEmpty(temp.getString()))
				{
					ClassificationDisplayProperty1 = getStringFromItemContent(temp);
					ClassificationActualKey = getObjectFromItemContent(temp);
					ClassificationType = getStringFromItemContent(temp);
					// An entry whose display differs from its key is an existing provider category
					// and is recorded in the user settings for this provider name; new typed
					// categories have display equal to key.
					if (!ClassificationDisplayProperty1.Equals(ClassificationActualKey))
					{
                        dataManager.userSettings.addCategory(temp, screen.getItemContent(fieldIndex[FIELD_PROVIDER], containerIndex).getString());
					}
				}
			}

			temp = screen.getItemContent(fieldIndex[FIELD_PHONE], containerIndex);
			string tempPhone = null;
			if(temp != null) {
				tempPhone = getStringFromItemContent(temp);
			}

			temp = screen.getItemContent(fieldIndex[FIELD_ZIP], containerIndex);
			string zipCode = getStringFromItemContent(temp);

			PoiItem poi = new PoiItem();
			poi.setMainCity(mainCity);
			poi.setCounty(county);
			poi.setCity(city);
			poi.setCountry(country);
			poi.setStateKey(state);
			// A non-empty phone number replaces the search text as business name and is also set
			// as the phone number.
			if(StringUtils.isEmpty(tempPhone)) {
				poi.setBusinessName(searchText);
			} else {
				poi.setBusinessName(tempPhone);
			}
			poi.setPhoneNumber(tempPhone);
			poi.setZipcode(zipCode);
			// Fields 11, 14 to 17 and 19 are read back by the required-field check and by restore
			// code in build and runOverTheSupportedSearches.
			poi.setField(11, selectedRadius);
			poi.setField(14, ClassificationDisplayProperty1);
			poi.setField(15, ClassificationDisplayProperty2);
			poi.setField(16, ClassificationActualDisplayProperty1);	
			poi.setField(17, ClassificationActualKey);
			poi.setField(19, ClassificationType);
			poi.setCoordinate(coord);

			poi.setSystemObjectDescription(systemCoordString);
			return poi;
		}

		/// <summary>
		/// Returns "" when the item is null, so callers can store the value without null checks.
		/// </summary>
		private string getStringFromGeoItemContent(GeoItem temp, int fieldIndex) {
			string tempString = ""; 
			if(temp != null) {
				tempString = temp.getField(fieldIndex);
			}
			return tempString;
		}

		private string getStringFromItemContent(AmazeDataObject temp) {
			string tempString = "";
			if(temp != null) {
				tempString = temp.getString();
			}
			return tempString;
		}

		private string getObjectFromItemContent(AmazeDataObject temp) {
			// Returns "" for a null item; a non-null item must hold a string object or the cast
			// throws.
			string obj = "";
			if(temp != null) {
				obj = (string)temp.getObject();
			}
			return obj;
		}

		/// <summary>
		/// Builds the kilometre radius list. Each entry pairs display text with the value from
		/// RADIUS_FROM_KM_TO_M at the same index, so both arrays must be at least as long as
		/// RADIUS_IN_KM. An empty selection preselects the first entry.
		/// </summary>
		private AmazeDataObject getRadiusInMetricSystem(string selectedRadius){
			AmazeDataObject comboRadius = new AmazeDataObject(Consts.RADIUS_IN_KM.Length);
			if(String.IsNullOrEmpty(selectedRadius)){
                comboRadius.setString(Consts.RADIUS_IN_KM[0] + " " + StringUtils.kmUnitShort);
				comboRadius.setObject(Consts.RADIUS_FROM_KM_TO_M[0]);
			} else {
				comboRadius.setObject(selectedRadius);
			}

			for(int i = 0; i < Consts.RADIUS_IN_KM.Length; i++) {
                comboRadius.add(new AmazeDataObject(Consts.RADIUS_IN_KM[i] + " " + StringUtils.kmUnitShort, Consts.RADIUS_FROM_KM_TO_M[i]));
			}

			return comboRadius;
		}

		private AmazeDataObject getRadiusInImperialSystem(string selectedRadius){			
			// The miles list always uses the given selection, even when empty; entries pair text
			// with values from RADIUS_FROM_MILE_TO_M at the same index.
			AmazeDataObject comboRadius = new AmazeDataObject(Consts.RADIUS_IN_MILE.Length);
			comboRadius.setObject(selectedRadius);
			for(int i = 0; i < Consts.RADIUS_IN_MILE.Length; i++) {
				comboRadius.add(new AmazeDataObject(Consts.RADIUS_IN_MILE[i]+' '+StringUtils.mileUnitShort, Consts.RADIUS_FROM_MILE_TO_M[i]));
			}

			return comboRadius;
		}

		/// <summary>
		/// Adds one label and control per provider field in the provider's order, advancing
		/// StartPoint, setting the field's slot in fieldIndex and recording its required group.
		/// tempGeoItem[0] is a saved search item and tempGeoItem[1] a saved location; either may be
		/// null, and they prefill the controls.
		/// </summary>
		private void runOverTheSupportedSearches(ref Point StartPoint, ProviderSearch tempProviderSearch, YPProviderData tempYPprovider, GeoItem[] tempGeoItem) {
			GeoItem tempGeoItemLocation = null;
			string providerKeyWord = "";
			int size = tempProviderSearch.size();
			string type = "";
			string fieldName = "";
			string isFieldRequired = "";
			Control temp = null;
			Control title = null;
			int tempTitle = 0;


			for(int j = 0; j < size; j++) {
				providerKeyWord = "";
				title = null;
				type = tempProviderSearch.getFieldType(j);
				fieldName = tempProviderSearch.getFieldName(j);
				isFieldRequired = System.Convert.ToString(tempProviderSearch.getIsFieldRequired(j));

				// Zip and phone add their own labels, so the shared label is skipped for them.
				if(!type.Equals("FZip") && !type.Equals("FPhone")) {
					tempTitle = screen.addLabel(AmazeDictionary.get(fieldName), StartPoint, LNScreen.ControlSizeType.Maximize, containerIndex);
					title = screen.getControl(tempTitle, containerIndex);
					StartPoint.Y += title.Height + LNScreen.StandardControlVerticalSpacing;
				}

                if (type.Equals("FCounty", StringComparison.OrdinalIgnoreCase))
				{
					// The number given with each field type is the GeoItem field the required
					// check reads: 2 county, 3 city, 0 country, 1 state, 10 location, 11 radius,
					// 14 classification, 19 fixed category, 9 zip, 12 name and 20 phone.
					insertToHashtableOfIsRequired(isFieldRequired, 2);
					if(tempGeoItem[0] != null){
						providerKeyWord = tempGeoItem[0].getField(2);
						tempGeoItemLocation = tempGeoItem[0];
					}
					// The county combo is created only under IsOrangeTheme with at least one area;
					// otherwise only the label is added and FIELD_COUNTY stays -1.
					if (dataManager.IsOrangeTheme && (dataManager.getAreas().Count > 0))
					{
						fieldIndex[FIELD_COUNTY] = screen.addComboBox("", StartPoint, getAreaDataObject(providerKeyWord, tempGeoItemLocation), false, false, containerIndex)[0];
						temp = screen.getControl(fieldIndex[FIELD_COUNTY], containerIndex);
						((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
						StartPoint.Y += temp.Height + LNScreen.StandardControlVerticalSpacing;
					}
				}
				else if(type.Equals("FCity", StringComparison.OrdinalIgnoreCase)) {
					insertToHashtableOfIsRequired(isFieldRequired, 3);
					if(tempGeoItem[0] != null) {
						tempGeoItemLocation = tempGeoItem[0];
					}

					GeoItem defaultGeoItemCityList = new GeoItem();
					if(tempGeoItemLocation != null) {
						defaultGeoItemCityList.setCountry(tempGeoItemLocation.getField(0));
						defaultGeoItemCityList.setStateKey(tempGeoItemLocation.getField(1));
					} else {
						defaultGeoItemCityList.setCountry(defaultGeoItem.getField(0));
						defaultGeoItemCityList.setStateKey(defaultGeoItem.getField(1));
					}

					// Which GeoItem fields make up the city list items depends on the project
					// name: fields 3 and 4 for one project, fields 2, 3 and 4 otherwise.
					int[] availableItemsForCityListInYellowPage;
					if(Version.getProjectName().Equals("orangeGPS")) {
						availableItemsForCityListInYellowPage = new int[]{3, 4};
					} else {
						availableItemsForCityListInYellowPage = new int[]{2, 3, 4};
					}

					fieldIndex[FIELD_CITY] = buildGeoItemsComboBox(ref StartPoint, AmazeDictionary.get(fieldName), "", tempGeoItemLocation, defaultGeoItemCityList, availableItemsForCityListInYellowPage, availableItemsForCityListInYellowPage, fieldIndex[FIELD_CITY], true, true, null, false, false, false, true, true);
					temp = screen.getControl(fieldIndex[FIELD_CITY], containerIndex);
					((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
				}
                else if (type.Equals("FCountry", StringComparison.OrdinalIgnoreCase))
				{
					insertToHashtableOfIsRequired(isFieldRequired, 0);
					if(tempGeoItem[0] != null) {
						tempGeoItemLocation = tempGeoItem[0];
					} else {
						tempGeoItemLocation = defaultGeoItem;
					}

					int[] availableItemsForSate;
					int[] availableItemsForCountry;
					// With a separate state field the country combo shows only field 0. Otherwise
					// it uses 0 and 1 for the state list and 111 and 0 for the country list, as
					// passed to buildGeoItemsComboBox.
					if(hasState) {
						availableItemsForSate = new int[]{0};
						availableItemsForCountry = availableItemsForSate;
					} else {
						availableItemsForSate = new int[]{0, 1};
						availableItemsForCountry = new int[]{111, 0};
					}

					fieldIndex[FIELD_COUNTRY] = buildGeoItemsComboBox(ref StartPoint, AmazeDictionary.get(fieldName), "",
                        tempGeoItemLocation, defaultGeoItem, 
						availableItemsForSate, availableItemsForCountry, fieldIndex[FIELD_COUNTRY], 
						false, true, null, false, false,
						true, false, dataManager.IsMultiState);
					temp = screen.getControl(fieldIndex[FIELD_COUNTRY], containerIndex);
					((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
					// Without multi-state support the country label is hidden, though the combo
					// stays in place.
					if(!dataManager.IsMultiState) {
						screen.SetVisibleControl(tempTitle, dataManager.IsMultiState, containerIndex);
					}
				}
                else if (type.Equals("FState", StringComparison.OrdinalIgnoreCase))
				{
					insertToHashtableOfIsRequired(isFieldRequired, 1);
					if(tempGeoItem[0] != null) {
						tempGeoItemLocation = tempGeoItem[0];
					} else {
						tempGeoItemLocation = defaultGeoItem;
					}

					int[] availableItemsForSate = new int[]{1};
					int[] availableItemsForCountry = new int[]{111};
					fieldIndex[FIELD_STATE] = buildGeoItemsComboBox(ref StartPoint, AmazeDictionary.get(fieldName), "",
                        tempGeoItemLocation, defaultGeoItem, 
						availableItemsForSate, availableItemsForCountry, 
						fieldIndex[FIELD_STATE], false, true, null, false, false,
						true, false, dataManager.IsMultiState);
					temp = screen.getControl(fieldIndex[FIELD_STATE], containerIndex);
					((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
					// Without multi-state support the state combo is hidden, though its label
					// stays in place.
					if(!dataManager.IsMultiState) {
						screen.SetVisibleControl(fieldIndex[FIELD_STATE], dataManager.IsMultiState, containerIndex);
					}
				}
                else if (type.Equals("TLocation", StringComparison.OrdinalIgnoreCase))
				{
					insertToHashtableOfIsRequired(isFieldRequired, 10);
					AmazeDataObject gpsObject;
					// A saved location with a coordinate preselects it; otherwise the location
					// combo starts without one. Both branches use the POI menu id only on the POI
					// screen and the business directory id otherwise.
					if(tempGeoItem[1] != null && tempGeoItem[1].getCoordinate() != null){
						gpsObject = buildGenericLocationComboBox(getScreenManagerId() == MainFSM.SCREENS.SCREEN_SEARCH_POI?MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI_LOCATION_COMBO_BOX:MainFSM.SCREENS.SCREEN_MENU_SEARCH_YP_LOCATION_COMBO_BOX, tempGeoItem[1], true);
					} else {
						gpsObject = buildGenericLocationComboBox(getScreenManagerId() == MainFSM.SCREENS.SCREEN_SEARCH_POI?MainFSM.SCREENS.SCREEN_MENU_SEARCH_POI_LOCATION_COMBO_BOX:MainFSM.SCREENS.SCREEN_MENU_SEARCH_YP_LOCATION_COMBO_BOX, null, true);
					}					
					fieldIndex[FIELD_LOCATION] = screen.addComboBox("", StartPoint, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
					screen.SetComboItemContent(fieldIndex[FIELD_LOCATION], gpsObject, false, containerIndex);
					temp = screen.getControl(fieldIndex[FIELD_LOCATION], containerIndex);
					((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
					StartPoint.Y += temp.Height + LNScreen.StandardControlVerticalSpacing;
				}
                else if (type.Equals("FPoiRadius", StringComparison.OrdinalIgnoreCase))
				{
					int headLineModeForSearch = dataManager.userSettings.MeasurmentMethod;
					insertToHashtableOfIsRequired(isFieldRequired, 11);
					if(tempGeoItem[0] != null) {
						providerKeyWord = tempGeoItem[0].getField(11);
					}
					// The saved radius value (field 11) becomes the selected object, replacing any
					// preselection from the fixed tables.
					AmazeDataObject comboRadius = getProviderRadius(headLineModeForSearch, dataManager.userSettings.ProviderRadiusTable);
					comboRadius.setObject(providerKeyWord);
					fieldIndex[FIELD_RADIUS] = screen.addComboBox("", StartPoint, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
					screen.SetComboItemContent(fieldIndex[FIELD_RADIUS], comboRadius, false, containerIndex);
					temp = screen.getControl(fieldIndex[FIELD_RADIUS], containerIndex);
					((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
					StartPoint.Y += temp.Height + LNScreen.StandardControlVerticalSpacing;
				}
                else if (type.Equals("FGpClassificat", StringComparison.OrdinalIgnoreCase))
				{
					insertToHashtableOfIsRequired(isFieldRequired, 14);
					if(tempGeoItem[0] != null) {
						providerKeyWord = tempGeoItem[0].getField(14);
					}
					int[] availableItemsForPoiCategorySearch = new int[]{14, 15, 16};

					fieldIndex[FIELD_CATEGORY] = buildGeoItemsComboBox(ref StartPoint, AmazeDictionary.get(fieldName), "", tempGeoItem[0], null, availableItemsForPoiCategorySearch, availableItemsForPoiCategorySearch, fieldIndex[FIELD_CATEGORY], true, true, true);
					temp = screen.getControl(fieldIndex[FIELD_CATEGORY], containerIndex);
					((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
				}
                else if (type.Equals("FGpClassificatFixed", StringComparison.OrdinalIgnoreCase))
				{
					insertToHashtableOfIsRequired(isFieldRequired, 19);

					// The fixed category list is looked up by the provider selector's display
					// text, so the provider combo must be created first, as build does.
					AmazeDataObject temp1 = dataManager.userSettings.getProviderCategories(screen.getItemContent(fieldIndex[FIELD_PROVIDER], containerIndex).getString());
					fieldIndex[FIELD_CATEGORY_FIXED] = screen.addComboBox("", StartPoint, LNScreen.ControlSizeType.Maximize_X, true, containerIndex)[0];
					AmazeDataObject temp2 = null;
					if(temp1 != null){
						// A saved item restores field 19 as shown text and field 17 as key over a
						// copy of the provider's list; with no categories an empty list is used.
						if(tempGeoItem[0] != null){
							providerKeyWord = tempGeoItem[0].getField(19);
							String fieldResultKey = tempGeoItem[0].getField(17);
							temp2 = new AmazeDataObject();
							temp2.setObjects(temp1.getObjects());
							temp2.setString(providerKeyWord);
							temp2.setObject(fieldResultKey);
						} else {
							temp2 = temp1;
						}
					} else {
						temp2 = new AmazeDataObject();
					}

					screen.SetComboItemContent(fieldIndex[FIELD_CATEGORY_FIXED], temp2, false, containerIndex);
					temp = screen.getControl(fieldIndex[FIELD_CATEGORY_FIXED], containerIndex);
					temp.Name = AmazeDictionary.get(fieldName);
					((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
					StartPoint.Y += temp.Height + LNScreen.StandardControlVerticalSpacing;
				}
                else if (type.Equals("FZip", StringComparison.OrdinalIgnoreCase))
				{
					insertToHashtableOfIsRequired(isFieldRequired, 9);
					fieldIndex[FIELD_ZIP] = screen.addTextBox(AmazeDictionary.get(fieldName), StartPoint, LNScreen.ControlSizeType.Medium_X, containerIndex)[0];
					temp = screen.getControl(fieldIndex[FIELD_ZIP], containerIndex);
					StartPoint.Y += temp.Height + LNScreen.StandardControlVerticalSpacing;
					if(tempGeoItem[0] != null) {
						providerKeyWord = tempGeoItem[0].getField(9);
						if(providerKeyWord != null) {
							((LNTextBox)temp).Text= providerKeyWord;
						}						
					}
				}
                else if (type.Equals("FPoiName", StringComparison.OrdinalIgnoreCase))
				{
					// FIELD_PHONE - 1 is 12, the GeoItem field used for the name in the required
					// check and in getStringByIndex.
					insertToHashtableOfIsRequired(isFieldRequired, FIELD_PHONE - 1);
					if(tempGeoItem[0] != null) {
						providerKeyWord = tempGeoItem[0].getField(FIELD_PHONE - 1);
					}
					int[] availableItemsForNameSearch = new int[]{FIELD_PHONE - 1};
					fieldIndex[FIELD_NAME] = buildGeoItemsComboBox(ref StartPoint, AmazeDictionary.get(fieldName), "", tempGeoItem[0], null, availableItemsForNameSearch, availableItemsForNameSearch, fieldIndex[FIELD_NAME], true, true, true);
					temp = screen.getControl(fieldIndex[FIELD_NAME], containerIndex);
					((LNComboBox)temp).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
				}
                else if (type.Equals("FPhone", StringComparison.OrdinalIgnoreCase))
				{
					insertToHashtableOfIsRequired(isFieldRequired, 20);
					if(tempGeoItem[0] != null) {
						providerKeyWord = tempGeoItem[0].getField(FIELD_ZIP);
					}

					int phoneTitle = screen.addLabel(AmazeDictionary.get(fieldName), StartPoint, LNScreen.ControlSizeType.Maximize_X, containerIndex);
					StartPoint.Y += screen.getControl(phoneTitle, containerIndex).Height + LNScreen.StandardControlVerticalSpacing;

					fieldIndex[FIELD_PHONE] = screen.addTextBox("", StartPoint, LNScreen.ControlSizeType.Maximize_X, containerIndex)[0];
					temp = screen.getControl(fieldIndex[FIELD_PHONE], containerIndex);
					if(providerKeyWord != null) {
						((LNTextBox)temp).Text = providerKeyWord;
					}
					StartPoint.Y += temp.Height + LNScreen.StandardControlVerticalSpacing;
				}
				// When the provider selector is hidden, the first field's label is linked to its
				// control and becomes a tab stop instead.
				if(!isManyProviders && j == 0 && title != null) {
					((LnSelectedLabel)title).mainControl = temp;
					title.TabStop = true;
				}
			}

		}

		/**
	 * Inserting the record to hashtable contains the result of field which is required
	 * @param isRequired
	 * @param fieldId
	 */
		private void insertToHashtableOfIsRequired(string isRequired, int fieldId) {
			AmazeDataObject allFieldIsRequired;
			AmazeDataObject size;
			// The first field with a given required value creates the group; later fields with the
			// same value are appended to it.
			if(!hashtableOfIsRequired.ContainsKey(isRequired)) {
				allFieldIsRequired = new AmazeDataObject(isRequired);
				size = new AmazeDataObject(System.Convert.ToString(fieldId));
				allFieldIsRequired.add(size);
				hashtableOfIsRequired[isRequired] = allFieldIsRequired;
			} else {
				allFieldIsRequired = (AmazeDataObject)hashtableOfIsRequired[isRequired];
				size = new AmazeDataObject(System.Convert.ToString(fieldId));
				allFieldIsRequired.add(size);
			}
		} //end insertToHashtableOfIsRequired

		/**
	 * This method check if all of fields that are required is full other wise this
	 * method give the relating message
	 * @param tempGeoItem
	 * @return true all fields require are full and can do a search request
	 */
		private bool checkIfAllIsFieldRequiredAreFull(GeoItem tempGeoItem){ 
			// Checks each required group in order and shows one message for the first group that
			// fails. Group "1" needs every field filled and lists the missing ones with commas.
			// Any higher group needs at least one, listing its fields joined by the word for "or".
			// Keys are probed from "1" up to the number of distinct keys, so group "0" is never
			// checked.
			int isFull;
			string message;
			AmazeDataObject fieldIndexSearch = null;
			object allFieldIsRequiredResult = null;
			int count = 0;
			for(int i = 1; i <= hashtableOfIsRequired.Count; i++) {
				allFieldIsRequiredResult = hashtableOfIsRequired[System.Convert.ToString(i)];
				if(allFieldIsRequiredResult != null) {
					fieldIndexSearch = (AmazeDataObject)allFieldIsRequiredResult;
					isFull = 0;
					message = "";
					count = fieldIndexSearch.Length();
					int containerIndex;
					for(int j = 0; j < count; j++) {
						containerIndex = int.Parse(fieldIndexSearch.get(j).getString());
						// A location field counts as filled when the item has a coordinate; other
						// fields must be non-empty and not the "Othr" entry.
						if(getStringByIndex(containerIndex).Equals(AmazeDictionary.get("TLocation")) && tempGeoItem.getCoordinate() != null) {
							isFull++;
						} else if(!tempGeoItem.getField(containerIndex).Equals("") && !tempGeoItem.getField(containerIndex).Equals(AmazeDictionary.get("Othr"))) {
							isFull++;
						} else {
							if(i == 1) {
								if(message.Equals("")) {
									message = getStringByIndex(containerIndex);
								} else {
									// Missing names are prepended, so with city then zip missing
									// in group "1" the message ends "Zip,  City".
									message = getStringByIndex(containerIndex) + ",  " + message;
								}
							} else {
								if(message.Equals("")) {
									message = getStringByIndex(containerIndex);
								} else {
									message = getStringByIndex(containerIndex) + " " + AmazeDictionary.get("WOr") + " " + message;
								}
							}
						}
					}
					// With group "2" holding city and zip, both empty gives isFull 0 and the
					// message; one filled gives isFull 1 and the check passes.
					if((i == 1 && isFull != fieldIndexSearch.Length()) || (i > 1 && isFull == 0)) {
						screen.setMessage(AmazeDictionary.get("MsgYouShouldFillNextFields") + " " + message, 0, null, 
							new AmazeDataObject(AmazeDictionary.get("CommandOk"), 0), screenManagerId);
						return false;
					}
				} //end if allFieldIsRequiredResult==null
			}//end for
			return true;
		}

		/**
	 * Return the field type of search poi
	 * @param temp index of this kind of field 
	 * @return Relating string
	 */
		private string getStringByIndex(int index) {
			// Maps a GeoItem field number from the required groups to its label text; numbers
			// without a case, such as 0 and 2, give "", so a missing country or county adds no
			// name to the message.
			string tempString;
			switch(index) {
				case 3:
					{
						tempString = AmazeDictionary.get("FCity");
					}
					break;
				case 1:
					{
						tempString = AmazeDictionary.get("FState");
					}
					break;
				case 11:
					{
						tempString = AmazeDictionary.get("FPoiRadius");
					}
					break;
				case 10:
					{
						tempString = AmazeDictionary.get("TLocation");
					}
					break;
				case 14:
					{
						tempString = AmazeDictionary.get("FGpClassificat");
					}
					break;
				case 19:
					{
						tempString = AmazeDictionary.get("FGpClassificatFixed");
					}
					break;
				case 9:
					{
						tempString = AmazeDictionary.get("FZip");
					}
					break;
				case 12:
					{
						tempString = AmazeDictionary.get("FPoiName");
					}
					break;
				case 20:
					{
						tempString = AmazeDictionary.get("FPhone");
					}
					break;
				default:
					{
						tempString = "";
					}
					break;
			}
			return tempString;
		}

		/**
	 * This method handling the changing of value in field country or state and
	 * building the new list of city
	 * @param index field country of fiels state
	 */
		private void buildNewListOfCityByFieldCountryOrState(int index) {
            // The changed combo's GeoItem supplies country and state key to both the new city list
            // defaults and defaultGeoItem.
            GeoItem tempGeoItem = (GeoItem)screen.getItemContent(index, containerIndex).getObject();
			GeoItem defaultGeoItemCityList = new GeoItem();
			defaultGeoItemCityList.setCountry(tempGeoItem.getField(0));
			defaultGeoItemCityList.setStateKey(tempGeoItem.getField(1));

			defaultGeoItem.setCountry(tempGeoItem.getField(0));
			defaultGeoItem.setStateKey(tempGeoItem.getField(1));

			// The city combo is refilled in place at its existing position, so the empty
			// StartPoint does not move it.
			if(fieldIndex[FIELD_CITY] != -1) {
				Point StartPoint = new Point();
				int[] availableItemsForCityList = new int[]{2, 3, 4};
				buildGeoItemsComboBox(ref StartPoint, AmazeDictionary.get("FCity"), "FCity", null,
					defaultGeoItemCityList, availableItemsForCityList, availableItemsForCityList,
					fieldIndex[FIELD_CITY], true, false, true);
			}
		} //end buildNewListOfCityByFieldCountryOrState

		/***
	 * remove the currently view before leaving the screen
	 */
		public override bool finalizeScreen(DataManager dm) {
			// Saves the form before leaving: the location's coordinate, the search item built from
			// all controls and the text of free-text combos and text boxes. All of it goes under
			// this screen's id, where the next build looks it up through lastShownScreenId.
			AmazeDataObject tempContentLocation = null;
			Coord coordToCalc = null;
			GeoItem tempGeoItem = null;
			GeoItem tempGeoItemToSave = null;
			string systemObjectDescriptionGpsPos = "";
			Hashtable textBoxInformation = new Hashtable();
			LnContainer contrl;
			Control con;
			string cc;
			int index;
			//AmazeGPS5.010 - Handling location for the SP screen with GPS selection
			tempContentLocation = screen.getItemContent(fieldIndex[FIELD_LOCATION], containerIndex);
            if (tempContentLocation != null)
            {
                // The GPS entry saves the last coordinate used for calculation; any other entry
                // saves its GeoItem's coordinate, or none when the object is not a GeoItem.
                if (tempContentLocation.getString().Equals(AmazeDictionary.get("GPSPos"))) {
                    coordToCalc = dataManager.getLastCoordForCalc();
                }				
				else {
					try {
						coordToCalc = new Coord(((GeoItem) tempContentLocation.getObject()).getCoordinate());
					} catch(InvalidCastException) {		// I do not know why but sometimes this happen
						coordToCalc = null;
					}				
				}
			}						

			tempGeoItem = new GeoItem();
            if (coordToCalc != null)
            {
				systemObjectDescriptionGpsPos = AmazeDictionary.get("GPSPos");
				// A picked location is copied whole; a GPS position keeps only the GPS description
				// and the coordinate.
				if (!tempContentLocation.getString().Equals(systemObjectDescriptionGpsPos))
					tempGeoItem.copy((GeoItem)tempContentLocation.getObject());
				else
					tempGeoItem.setSystemObjectDescription(systemObjectDescriptionGpsPos);
            }
			tempGeoItem.setCoordinate(coordToCalc);

			tempGeoItemToSave = setAndGetGeoItemForNewSearchRequest();
			SearchPOIScreenManager self = this;
			// Same five-item layout that build reads back: index 1 is an int here, matching the
			// cast in build.
			self.tempTypeAndIsPoiAndGeoitem = new object[]{self.typeThatWasChosen, self.codeOfSelectedType, self.typeOfProviderSearch, tempGeoItemToSave, tempGeoItem};
			textBoxInformation.Add(SEARCH_POI_SCREEN_GEO_ITEM, self.tempTypeAndIsPoiAndGeoitem);

            try
            {
                contrl = (LnContainer)screen.Controls[containerIndex];
                index = contrl.Controls.Count;
                // Text is keyed by control position in the container. The try block ends the scan
                // at the first exception, and the table is still saved with what was collected.
                for (int i = 0; i < index; i++)
                {
                    con = contrl.Controls[i];
					cc = con.Text;
					if (((con != null) && (!StringUtils.isEmpty(cc))) 
	                && ((((con is LNComboBox) && ((LNComboBox) con).SupportFreeText) || (con is LNTextBox))))
					{
						textBoxInformation.Add(i, cc);
					}
                }

            }
            catch (Exception)
            {

            }

			dm.saveScreenData(getScreenManagerId(), textBoxInformation);
			base.finalizeScreen(dm);
			return true;
		}

		/// <summary>
		/// Picks the result screen by poi mode. Modes 2 and 3 open the POI screen when the provider
		/// id equals the user's POI provider id and the directory screen otherwise; 10 and 11 open
		/// white-pages results. Any other mode returns the no-change id.
		/// </summary>
		private MainFSM.SCREENS getResultScreenToReturn(int poiMode, string providerId) {
			string poiProviderId = dataManager.userSettings.PoiProviderId;

			switch(poiMode) {
				case 2:
					if(providerId.Equals(poiProviderId)) {
						return MainFSM.SCREENS.SCREEN_RESULTS_POI_AROUND_ADDRESS;
					} else {
						return (MainFSM.SCREENS.SCREEN_RESULTS_YP_AROUND_ADDRESS);
					}
				case 3:
					if(providerId.Equals(poiProviderId)) {
						return MainFSM.SCREENS.SCREEN_RESULTS_POI_WITHIN_CITY;
					} else {
						return (MainFSM.SCREENS.SCREEN_RESULTS_YP_WITHIN_CITY);
					}
				case 10:
				case 11:
					{
						return MainFSM.SCREENS.SCREEN_RESULTS_WHITE_PAGES;
					}
				default:
					return MainFSM.SCREENS.LOAD_SEQ_FIN_SCREEN_NO_CHANGE;
			}
		}

		private void ButtonCleanOrFieldProvider_Click(bool isProviderAction) {
			// With a provider selector, its code becomes the selection and the provider's category
			// choice is reset; a provider event with an unchanged code does nothing.
			if(fieldIndex[FIELD_PROVIDER] != -1) {
				int code = (int)screen.getItemContent(fieldIndex[FIELD_PROVIDER], containerIndex).getObject();
				if(isProviderAction && code==this.codeOfSelectedType){
					return;
				} 
				this.codeOfSelectedType = code;
				string selectProviderName=screen.getItemContent(fieldIndex[FIELD_PROVIDER], containerIndex).getString();
				dataManager.userSettings.resetProviderCategorySelection(selectProviderName);
			}
			ProviderSearch tempProviderSearch = null;
			YPProviderData tempYPprovider = null;
			tempProviderSearch = dataManager.userSettings.getSearchProvider(this.codeOfSelectedType);
			// The code is written back onto the provider search object so build's later read of
			// Code gives this selection.
			tempProviderSearch.Code = this.codeOfSelectedType;
			tempYPprovider = dataManager.userSettings.getYpProviders()[this.codeOfSelectedType / 100];
			providerId = int.Parse(tempYPprovider.getProviderID());
			// Passing a provider makes build skip the snapshot and rebuild the form empty.
			build(tempProviderSearch, tempYPprovider);		
		}

		public override void ActivateScreen() {
			// Clearing these lets UpdateNotify rebuild the form on the next notification.
			dataManager.LastTextBoxDataObject = null;
			dataManager.LastComboBoxToUse = null;
			base.ActivateScreen();
		}

		public override void UpdateNotify(MainFSM.SCREENS screenId) {
			// While a text box data object is pending the form is not rebuilt, so entries made
			// through another screen are not wiped.
			if(dataManager.LastTextBoxDataObject != null) {
				return;
			}
			// The old id is kept so build can find the snapshot saved under it.
			this.lastShownScreenId = this.screenManagerId;
			this.screenManagerId = screenId;//Now build() will call
			build();
		}

		public override void CommNotify(ParsedResponse parsedResponse) {
			// Type 8 is the reply to the add-category request from handlingCategory; it clears the
			// wait message and re-enables search whether or not the request succeeded.
			if(parsedResponse.getType() == 8) {
				screen.removeFloatingMessage(dataManager.msgIdYpCategoriesLoaded);
				dataManager.msgIdYpCategoriesLoaded = -1;
				screen.SetEnabledControl(fieldIndex[BUTTON_SEARCH], true, containerIndex);

				LNComboBox categoryCombobox = (LNComboBox)screen.getControl(fieldIndex[FIELD_CATEGORY_FIXED], containerIndex);

				// Without drop-down support the temporary new-category entry is removed by its
				// object; with it, the typed text and both selection indexes are cleared.
				if(!LNScreen.isDropDownSupported){
					//Find the code that need to delete - The selected code is NEW category
					AmazeDataObject currentSelectedObject = (AmazeDataObject) categoryCombobox.Items[categoryCombobox.SelectedIndex];
					Object delKey = currentSelectedObject.getObject();
					//remove the new Category when add category success or on fail
					screen.RemoveComboItemByObject(categoryCombobox, delKey);
				} else {
					categoryCombobox.Text = null;
					categoryCombobox.SelectedIndex = -1; //Clear the previus selection
					categoryCombobox.PreviousSelectedIndex = -1;
				}

				if(parsedResponse.getError() != null) {
					if(!StringUtils.isEmpty(parsedResponse.getError().getDescription())) {
						screen.setMessage(parsedResponse.getError().getDescription(), 0, null, new AmazeDataObject(AmazeDictionary.get("BOk"), 0), screenManagerId);
					}
				} else {
					// On success the server's categories are merged with the provider's stored
					// ones, loaded into the fixed combo and the first entry selected.
					PoiItem[] data = (PoiItem[])parsedResponse.getData();
					AmazeDataObject categories = makeCategoryFromPoiToData(data);
					string currentProviderName = screen.getItemContent(fieldIndex[FIELD_PROVIDER], containerIndex).getString();
					AmazeDataObject mergCategories = mergeServerCategoriesWithClientCategories(categories, dataManager.userSettings.getProviderCategories(currentProviderName));
					screen.SetComboItemContent(fieldIndex[FIELD_CATEGORY_FIXED], (string)null, mergCategories, containerIndex);
					screen.SetStrComboSelectItem(fieldIndex[FIELD_CATEGORY_FIXED], mergCategories.get(0).getString(), containerIndex);
				}
			}

			base.CommNotify(parsedResponse);
		}

		/**
	 * Changing  poi data to AmazeDataObject contained only category
	 * @param poi poi data object
	 * @return data contained only category
	 */
		private AmazeDataObject makeCategoryFromPoiToData(PoiItem[] poi) {
			// Each result becomes one entry with field 14 as display text and field 17 as key.
			int size = poi.Length;
			AmazeDataObject data = new AmazeDataObject(size);
			for(int i = 0; i < size; i++) {
				data.add(new AmazeDataObject(poi[i].getField(14), poi[i].getField(17)));
			}
			return data;
		}

		/**
	 * merging server categories with client categories each from data object format
	 * @param serverCategories
	 * @param clientCategories
	 * @return merging result
	 */
		private AmazeDataObject mergeServerCategoriesWithClientCategories(AmazeDataObject serverCategories, AmazeDataObject clientCategories) {
			// Appends to the server list each client category whose display text is not already
			// there, then returns that same server object, now changed. A null client list adds
			// nothing.
			int clientCategoriesLenght = clientCategories == null ? 0 : clientCategories.Length();
			int serverCategoriesLenght = serverCategories.Length();
			AmazeDataObject margerResult = new AmazeDataObject();
			bool newRecord;
			//searching of the records that does not contained in client categories
			for(int i = 0; i < clientCategoriesLenght; i++) {
				newRecord = false;
				for(int j = 0; j < serverCategoriesLenght; j++) {
					if(clientCategories.get(i).getString().Equals(serverCategories.get(j).getString())) {
						newRecord = true;
						break;
					}
				}
				if(!newRecord) {
					serverCategories.add(clientCategories.get(i));
				}
			}
			return serverCategories;
		}

		/**
	 * getting of AmazeDataObject building the all of former hashtable entrys of areas
	 * and index areaIndex contained all entrys of hashtable and one entry contain
	 * the point value of hashtable entry
	 * @param areaIndex
	 * @param savedGeoItem
	 * @return AmazeDataObject of all of former hashtable entrys of areas
	 */
		private AmazeDataObject getAreaDataObject(string areaIndex, GeoItem savedGeoItem) {

			// getAreas returns two rows, so half the array length is the number of areas. The area
			// index is the selected object, and its text is looked up in the areas table with that
			// index as key.
			string[,] resultAreasArray = getAreas();
			int count = resultAreasArray.Length / 2;
			AmazeDataObject areaDataObject = new AmazeDataObject(count);

			areaDataObject.setObject(areaIndex);
			areaDataObject.setString((string)dataManager.getAreas()[areaIndex]);

			for(int i = 0; i < count; i++) {
				areaDataObject.add(new AmazeDataObject(resultAreasArray[0, i], resultAreasArray[1, i]));
			}
			return areaDataObject;
		}

		/**
	 * Returns the areas from dataManager
	 *
	 * @return string[][]
	 */
		private string[,] getAreas() {
			// Row 0 holds area names and row 1 their values. The entry whose value is "-1" always
			// goes to column 0, and the rest fill columns from 1 in table order.
			Hashtable areas = dataManager.getAreas();
			int hashtableSize = dataManager.getAreas().Count;
			string[,] resultAreasArray = new string[2, hashtableSize];

			if(hashtableSize > 0) {
				string key = null;
				int index = 1;
				foreach(DictionaryEntry entry in areas) {
					key = (string)entry.Key;
					if(((string)areas[key]).Equals("-1")) {
						resultAreasArray[0, 0] = key;    //here key is area name
						resultAreasArray[1, 0] = (string)areas[key];    //here areas[key] is point on
					} else {
						resultAreasArray[0, index] = key;    //here key is area name
						resultAreasArray[1, index] = (string)areas[key];    //here areas[key] is point on
						index++;
					}
				}
			}
			return resultAreasArray;
		}

		/**
	 * Just go back
	 */
		public override void menuItemBackClose_Click(object sender, EventArgs e) {
			// Returning to a result, favourites, weather or white-pages screen first pushes a
			// set-as-start-point marker with this screen's id; arrows and route screens return
			// without one.
			switch((int)previousScreen) {
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS:
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_YP_AROUND_ADDRESS:
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_YP_WITHIN_CITY:
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_LAST:
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_POI_AROUND_ADDRESS:
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_POI_WITHIN_CITY:
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_FROM_SMS:
				case (int)MainFSM.SCREENS.SCREEN_FAVORITES:
				case (int)MainFSM.SCREENS.SCREEN_WEATHER_RESULT:
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_WHITE_PAGES:
					ScreenManagerHelper.pushToStack(ListActionScreenManager.SET_AS_START_POINT, this.screenManagerId);
					break;
				case (int)MainFSM.SCREENS.SCREEN_ARROWS:
					break;
				case (int)MainFSM.SCREENS.SCREEN_RESULTS_ROUTE:
					break;
			}
			screen.BackToPrevScreen();
		}

		//Set the combo box index change
		protected void ComboBox_SelectedIndexChanged(object sender, System.EventArgs e) {
			// Combo changes are forwarded only while the main form is not in switching state 2.
			if(!MainFSM.getInstance().isInSwitching(2)) {
				base.OnComboBoxIndexChange(sender, e);
			}
		}

		/// <summary>
		/// Builds the radius combo from the provider's radius string, a '*'-separated list of
		/// kilometre values. In miles each value is multiplied by 0.6 and truncated, with 1 as the
		/// floor. The stored object is the value times 1000. For example, "1*5" in miles gives
		/// entries "1" with "1000" and "3" with "5000". Without a provider string the fixed tables
		/// are used.
		/// </summary>
		private AmazeDataObject getProviderRadius(int measurementMethod, String tempStringToShow) {
			AmazeDataObject comboRadius = null;

			string unit = StringUtils.kmUnitShort;
			double unitTypeConvertRate = 1;
			string numAsString = "";
			double distanceCalcInDegree1 = 0;
			int distanceCalcInDegree = 0;
			bool isMilleAsUnit = (measurementMethod == 1) ? true : false;
			string code = screen.getItemContent(fieldIndex[FIELD_PROVIDER], containerIndex).getString();

			if(!(StringUtils.isEmpty(code))) {
				string radiusString = dataManager.userSettings.getRadiusByProvider(code);

				//Making all action for range by Imperial Miles
				if(!(StringUtils.isEmpty(radiusString))) {
					string[] radiusStringSplited = StringUtils.tokenizeStringByDelimeter(radiusString, '*');

					if(isMilleAsUnit) {
						unit = StringUtils.mileUnitShort;
						unitTypeConvertRate = 0.6;
					}

					comboRadius = new AmazeDataObject(radiusStringSplited.Length);

					for(int j = 0; j < radiusStringSplited.Length; j++) {
						distanceCalcInDegree1 = System.Convert.ToDouble(radiusStringSplited[j]) * unitTypeConvertRate;
						distanceCalcInDegree = (int)distanceCalcInDegree1 <= 0 ? 1 : (int)distanceCalcInDegree1;
						numAsString = distanceCalcInDegree + " " + unit;
						int n = System.Convert.ToInt32(radiusStringSplited[j]) * 1000;
						comboRadius.add(new AmazeDataObject(numAsString, n.ToString()));
					}
				}
			}

			//This is radius is already in metrix system
			if(comboRadius == null) {
				if(!isMilleAsUnit) {
					comboRadius = this.getRadiusInMetricSystem(tempStringToShow);
				} else {
					comboRadius = this.getRadiusInImperialSystem(tempStringToShow);
				}
			}

			return comboRadius;
		}

		/**
	 * Getting temporary mutable synchronised  for remove temporary provider list by definder provider code
	 * @param code
	 * @return temporary provider list
	 */
		private AmazeDataObject setTempProviderListByProviderSearch(int code) {
			// Copies the provider list for the chosen type and preselects the given code by
			// object, so the combo's shared entries are not changed by the selection.
			AmazeDataObject tempProviderList = new AmazeDataObject();
            tempProviderList.setObjects(dataManager.getPoiOrYpOrWpDataStructure(typeOfProviderSearch).getProviderListByType(typeThatWasChosen).getObjects());
			tempProviderList.setObject(code);
			tempProviderList.setString(null);
			return tempProviderList;
		}

		/**
	*
	* @param tempGeoItem - the object that should be saved into DM
	* @param poiMode - Final stage (POI or YP)
	* @param tempProviderId - Final search stage
	*/
		private void saveScreenConfigurationAndSendRequest(GeoItem tempGeoItem, GeoItem tempGeoItemLocation, string tempProviderId, int poiMode) {
			SearchPOIScreenManager self = this;
			// The snapshot array is rebuilt with the code as a string, updated non-default country
			// counts, then the request is sent and the result screen recorded before switching to
			// it.
			self.tempTypeAndIsPoiAndGeoitem = new object[]{ self.typeThatWasChosen, self.codeOfSelectedType.ToString(), self.typeOfProviderSearch, tempGeoItem, tempGeoItemLocation };
			updateCountNonDefaultCountrySelection(tempGeoItem);
			dataManager.addNewSearchRequest(tempGeoItem, poiMode, tempProviderId);
			MainFSM.SCREENS switchToScreen = getResultScreenToReturn(poiMode, tempProviderId);
			dataManager.setLastResultScreenId(switchToScreen);
			screen.switchToNextScreen(switchToScreen);
		}

		public override void actionOnRedGPS() {
			// Sends the search with the GPS position as location, without the required-field or
			// phone checks that search applies.
			string tempProviderId = dataManager.userSettings.getPoiProviderData(codeOfSelectedType).getProviderID();

			int poiMode = dataManager.userSettings.getSearchProvider(codeOfSelectedType).getPoiMode();
			GeoItem tempGeoItem = setAndGetGeoItemForNewSearchRequest();
            GeoItem tempGeoItemLocation = getLocationGeoItemForSearch(ref tempGeoItem, true, null);
			saveScreenConfigurationAndSendRequest(tempGeoItem, tempGeoItemLocation, tempProviderId, poiMode);
		}

        /// <summary>
        /// For GPS, both the search item and a new location item get the "GPSPos" description and
        /// the last coordinate. Otherwise the given GeoItem becomes the location, passes fields
        /// into the search item through copyFields with FIELD_CATEGORY, and sets its state key; a
        /// null GeoItem then throws.
        /// </summary>
        private GeoItem getLocationGeoItemForSearch(ref GeoItem tempGeoItem, bool isGPSPos, GeoItem dataObjectGeoItem)
        {
            GeoItem tempGeoItemLocation = new GeoItem();
            if (isGPSPos)
            {
                tempGeoItem.setSystemObjectDescription("GPSPos");
                tempGeoItemLocation.setSystemObjectDescription("GPSPos");
                Coord tempCoordToConvert = dataManager.getLastCoordForCalc();
                tempGeoItem.setCoordinate(tempCoordToConvert);
                tempGeoItemLocation.setCoordinate(tempCoordToConvert);
            }
            else
            {
                tempGeoItemLocation = dataObjectGeoItem;
                tempGeoItem.copyFields(tempGeoItemLocation, FIELD_CATEGORY);
                tempGeoItem.setStateKey(tempGeoItemLocation.getField(1));
            }

            return tempGeoItemLocation;
        }
    }
}
