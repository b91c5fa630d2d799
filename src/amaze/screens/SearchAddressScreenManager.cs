/*
 * Builds and runs an address-search form with a country/state combo, city and street combos,
 * house-number and zip text boxes, and a search button. build lays out the controls and stores
 * their container indices in fieldIndex, which every other method uses to find them again. Combo
 * changes cascade: a new state reloads the cities and streets, a new city reloads the streets, and
 * each change clears the house number and zip. UpdateNotify refills the form from a result handed
 * back by the results screen, or else from what finalizeScreen saved, or else from the default
 * country and state. Searching reads the form into a GeoItem, checks it, queues a request and
 * switches to the results screen.
 */
using System;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.infra.ui;
using com.renvavo.util;

namespace com.renvavo.amaze.screens
{
	public class SearchAddressScreenManager:LNScreenManager
	{
		/// <summary>
		/// Key for the form's GeoItem in the Hashtable that finalizeScreen saves and UpdateNotify
		/// reads back. The same table uses small int keys for control positions, so this value must
		/// stay clear of any real position.
		/// </summary>
		private static int SEARCH_ADDRESS_SCREEN_GEO_ITEM = 700000;
		
		private MenuItem menuItemClean;
		private MenuItem menuItemMainMenuScreen;
		private MenuItem menuItemBackClose;
		/// <summary>
		/// Indexed by GeoItem field number and holding container control indices: 1 is the state
		/// combo, 3 the city combo, 5 the street combo, 8 the house number and 9 the zip. Every
		/// other entry stays -1.
		/// </summary>
		private int[] fieldIndex;
		private int fieldIndexSearchButton = - 1;

		/// <summary>
		/// Index of the zip label, kept so the label is shown and hidden together with the zip
		/// field.
		/// </summary>
		private int fieldIndexZipLabel = - 1;

		public SearchAddressScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId):base(f, currentScreenManagerId)
		{
			// Sized by GeoItem.NUMBER_OF_FIELDS so any field number is a valid index. A value of
			// -1 means build has not created that control.
			fieldIndex = new int[GeoItem.NUMBER_OF_FIELDS];
			for (int i = 0; i < GeoItem.NUMBER_OF_FIELDS; i++)
			{
				fieldIndex[i] = - 1;
			}
		}

		public override LNScreen build()
		{
			
			// UpdateNotify returns at once while this is set, so it is cleared before the form is
			// built.
			dataManager.LastTextBoxDataObject = null;
			
			// Paired with ResumeLayout(false) at the end, so the controls are not laid out one by
			// one as they are added.
			screen.SuspendLayout();

			screen.Title = AmazeDictionary.get("TSearchAdr");
			screen.Name = screen.Title;
			
			addContainer();
			
			System.Drawing.Point cntrlPos = new System.Drawing.Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
            Control c;

			int index = screen.addLabel(AmazeDictionary.get("FCountry"), cntrlPos, LNScreen.ControlSizeType.Maximize, containerIndex);
			Control labelControl1 = screen.getControl(index, containerIndex);
			// The country label's height is added only in multi-state mode. Otherwise the country
			// row is hidden just below, and the city row takes its Y position.
			cntrlPos.Y += dataManager.IsMultiState ? screen.getControlHeight(labelControl1, false):0;

			fieldIndex[1] = screen.addComboBox("", cntrlPos, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
			c = screen.getControl(fieldIndex[1], containerIndex);
			((LNComboBox)c).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
			
			cntrlPos.Y += dataManager.IsMultiState ? screen.getControlHeight(c, true):0;
			
			// In multi-state mode the country label is linked to its combo and can take focus.
			// Otherwise the city label gets that link instead, a few lines below.
			if (dataManager.IsMultiState)
			{
				// Combobox control and label to be muxed together
				((com.renvavo.amaze.uiitems.LnSelectedLabel)labelControl1).mainControl = c;
				labelControl1.TabStop = true;
			}
			
			screen.SetVisibleControl(index,dataManager.IsMultiState,containerIndex);
			screen.SetVisibleControl(fieldIndex[1],dataManager.IsMultiState,containerIndex);

			index = screen.addLabel(AmazeDictionary.get("FCity"), cntrlPos, LNScreen.ControlSizeType.Maximize, containerIndex);
			Control labelControl = screen.getControl(index, containerIndex);
			cntrlPos.Y += screen.getControlHeight(labelControl,false);
 
			fieldIndex[3] = screen.addComboBox(AmazeDictionary.get("FCity"),
				"", cntrlPos, LNScreen.ControlSizeType.Maximize_X, true, containerIndex)[0];
			c = screen.getControl(fieldIndex[3], containerIndex);
			((LNComboBox)c).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
			if (!dataManager.IsMultiState)
			{
				// Combobox control and label to be muxed together
				((com.renvavo.amaze.uiitems.LnSelectedLabel)labelControl).mainControl = c;
				labelControl.TabStop = true;
			}

			// From here on, rows advance by the height of the control just added, so the order of
			// the add calls sets the vertical layout.
			cntrlPos.Y += screen.getControlHeight(fieldIndex[3], containerIndex, true);

			index = screen.addLabel(AmazeDictionary.get("FStreet"), cntrlPos, LNScreen.ControlSizeType.Maximize, containerIndex);
			c = screen.getControl(index, containerIndex);
			cntrlPos.Y += screen.getControlHeight(index, containerIndex, false);
			
			fieldIndex[5] = screen.addComboBox(AmazeDictionary.get("FStreet"), "", cntrlPos, LNScreen.ControlSizeType.Maximize_X, true, containerIndex)[0];
			c = screen.getControl(fieldIndex[5], containerIndex);
			((LNComboBox)c).SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
			cntrlPos.Y += screen.getControlHeight(fieldIndex[5], containerIndex, true);

			fieldIndex[8] = screen.addTextBox(AmazeDictionary.get("FNumbr"), cntrlPos, LNScreen.ControlSizeType.Medium_X, containerIndex)[0];
			c = screen.getControl(fieldIndex[8], containerIndex);
			((LNTextBox)c).Type = 1;
			
			cntrlPos.Y += c.Size.Height+LNScreen.StandardControlVerticalSpacing;
            
            // Zip code
			int[] zipCodeFieldAndLabel = screen.addTextBox(AmazeDictionary.get("FZip"), cntrlPos, LNScreen.ControlSizeType.Medium_X, containerIndex);
			fieldIndex[9] = zipCodeFieldAndLabel[0];
			fieldIndexZipLabel = zipCodeFieldAndLabel[1];
			c = screen.getControl(fieldIndex[9], containerIndex);
			
			cntrlPos.X = LNScreen.StandardControlXStart;
			// The step below the zip row uses the zip field's height when Version.isZipSupport()
			// is true, and the house-number field's height otherwise.
			cntrlPos.Y +=
				screen.getControlHeight(
					com.renvavo.amaze.engine.Version.isZipSupport()
						? fieldIndex[9]
						: fieldIndex[8], containerIndex, true); 

			cntrlPos.Y = screen.getYLocationForButtonBottom(cntrlPos.Y, containerIndex);
			
			fieldIndexSearchButton = screen.addButton(AmazeDictionary.get("BSearch"), cntrlPos, containerIndex);
			c = screen.getControl(fieldIndexSearchButton, containerIndex);
			c.Click += new EventHandler(SearchButton_Click);
			
			// The menu is built before base.build(), which runs after all controls and menus
			// exist.
			BuildBasicMenu();
			
			base.build();

			screen.ResumeLayout(false);
			return screen;
		}

		public override void BuildBasicMenu()
		{
			// The early return makes repeated build calls reuse the existing menu, so the click
			// handlers are not attached twice.
			if (mainMenu1 != null)
				return;

			mainMenu1 = new MainMenu();
			menuItemMenu = new MenuItem();
			menuItemMenu.Text = AmazeDictionary.get("BMenu");
			menuItemClean = new MenuItem();
			menuItemClean.Text = AmazeDictionary.get("Clr");
			menuItemClean.Click += new EventHandler(menuItemClean_Click);
			menuItemMenu.MenuItems.Add(menuItemClean);
			menuItemMainMenuScreen = new MenuItem();
			menuItemMainMenuScreen.Text = AmazeDictionary.get("MMain");
			menuItemMainMenuScreen.Click += new EventHandler(menuItemMainMenuScreen_Click);
			menuItemMenu.MenuItems.Add(menuItemMainMenuScreen);
			menuItemBackClose = new MenuItem();
			menuItemBackClose.Text = AmazeDictionary.get("BBack");
			menuItemBackClose.Click += new EventHandler(menuItemBackClose_Click);
			// menuItemMenu holds the Clear and Main Menu items. The Back item is passed as the
			// second soft key.
			screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemBackClose);

			screen.Menu = mainMenu1;
		}

		private void menuItemClean_Click(object sender, EventArgs e)
		{
			// Resets the form: the state combo gets a default GeoItem built from user settings and
			// formatted with the same arguments UpdateNotify uses for the state list. City and
			// street are unselected, and house number is emptied.
			GeoItem gi = new GeoItem();
			gi.setCountry(dataManager.userSettings.DefaultCountry);
			gi.setStateKey(dataManager.userSettings.DefaultStateKey);
			string str = gi.formattedString(new int[] { 111, 0 });
			screen.SetComboDefaultDataObject(fieldIndex[1], containerIndex, str, true);
			screen.SetComboUnSelect(fieldIndex[3], containerIndex);
			screen.SetComboUnSelect(fieldIndex[5], containerIndex);
			screen.SetTextData(fieldIndex[8], "", containerIndex);
			
			// The zip is cleared only when build has created the zip field.
			if(fieldIndex[9]!=-1)
				screen.SetTextData(fieldIndex[9], "", containerIndex);
		}

		private void menuItemMainMenuScreen_Click(object sender, EventArgs e)
		{
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_MAIN_MENU);
		}

		/**
			When selecting a state, the cities box should be filled with the cities
			List for the state, if it is not empty, select the first one else set it
			to empty.
			The street list must be filled with the street list for the new city
			or with an empty list if no cities provided
		*/

		protected void ChangeCountry(Control control)
		{
			// Called only for the state combo. It reloads cities for the chosen GeoItem, then
			// reloads streets for whatever the new city combo holds.
			LNComboBox cb = (LNComboBox)control;

			if (cb.SelectedIndex == -1)
				return;

			AmazeDataObject ado = null;
			AmazeDataObject obj = (AmazeDataObject)cb.SelectedItem;
			GeoItem geoi = (GeoItem)obj.getObject();
			AmazeDataObject obj2 = mainForm.m_dataManager.getCityList(geoi);
			screen.SetComboItemContent(fieldIndex[3], obj2, false, containerIndex);
			ado = screen.getItemContent(fieldIndex[3], containerIndex);
			// An empty city list, or a city entry whose object is not a GeoItem, falls back to an
			// empty GeoItem for the street lookup.
			if ((ado == null) || (ado.getObject() == null) || !(ado.getObject() is GeoItem))
				geoi = new GeoItem();
			else
			{
				geoi = (GeoItem)ado.getObject();
			}
			obj2 = mainForm.m_dataManager.getStreetList(geoi);
			// When the street combo's current text matches one of its own items, the new street
			// list's string is blanked, creating an empty data object if the lookup returned null.
			// Typed text that matches nothing leaves the new list's string unchanged.
			if (isItemExistsInPreviousCombo(5) )
			{
				if (obj2 == null)
				{
					obj2 = new AmazeDataObject("", null);
				}
				else
				{
					obj2.setString("");
				}
			}
			screen.SetComboItemContent(fieldIndex[5], obj2, false, containerIndex);
			
			CleanHouseAndZip();
			
			// The zip field and label are shown only if history reports zip support for the state
			// key, which is field 1 of the state combo's GeoItem.
			int[] zipAndLabel = { fieldIndex[9], fieldIndexZipLabel };
			GeoItem stateGeo = (GeoItem)screen.getItemContent(fieldIndex[1], containerIndex).getObject();
			setVisibility(zipAndLabel, dataManager.getHistory().getHasZipByStateKey(stateGeo.getField(1)));
		}
		
		protected void ChangeCity(Control control)
		{
			LNComboBox cb = (LNComboBox)control;

			if (cb.SelectedIndex == -1)
				return;

			AmazeDataObject obj = (AmazeDataObject)cb.SelectedItem;
			
			object o = obj.getObject();
			GeoItem geoItem = null;
			// A city entry without a GeoItem (free text) makes the street lookup use an empty
			// GeoItem.
			if (o is GeoItem)
			{
				geoItem = (GeoItem)o;
			}
			else
			{
				geoItem = new GeoItem();
			}

			AmazeDataObject ado = mainForm.m_dataManager.getStreetList(geoItem);
			if (isItemExistsInPreviousCombo(5))
			{
				if (ado == null)
				{
					ado = new AmazeDataObject("", null);
				}
				else
				{
					ado.setString("");
				}
			}
			screen.SetComboItemContent(fieldIndex[5], ado, false, containerIndex);
			
			CleanHouseAndZip();
		}

		/// <summary>
		/// Returns true only when the combo at fieldIndex[previousIndexToCheck] has non-empty text
		/// equal to some item's string. For example, text "Oak" with items "Elm","Oak" gives true,
		/// while a typed "Oa" gives false. An item that is not an AmazeDataObject stops the scan,
		/// and the result is whatever had been found by then.
		/// </summary>
		private bool isItemExistsInPreviousCombo(int previousIndexToCheck)
		{
			bool isExists = false;
			LNComboBox cbPrevious = (LNComboBox)screen.getControl(fieldIndex[previousIndexToCheck], containerIndex);

			if (cbPrevious != null && !StringUtils.isEmpty(cbPrevious.Text))
			{
				try
				{
					int sz = cbPrevious.Items.Count;
					for (int i = 0; i < sz; i++)
					{
						try
						{
							AmazeDataObject ado = (AmazeDataObject) cbPrevious.Items[i];
							if (ado.getString().Equals(cbPrevious.Text))
							{
								isExists = true;
								break;
							}
						}
						catch (Exception)
						{
							break;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return isExists;
		}

		protected void ChangeStreet(Control control)
		{
			CleanHouseAndZip();
		}
		
		private void CleanHouseAndZip()
		{
			screen.SetTextData(fieldIndex[8], "", containerIndex);
			screen.SetTextData(fieldIndex[9], "", containerIndex);
		}

		/// <summary>
		/// Dispatches by comparing the sender with the stored state, city and street controls. A
		/// null SelectedItem is ignored before any cascade runs.
		/// </summary>
		protected void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			LNComboBox cb = (LNComboBox)sender;

			if (cb.SelectedItem == null)
				return;

			if (cb.Equals((LNComboBox)screen.getControl(fieldIndex[1], containerIndex)))
			{
				ChangeCountry(cb);
			}
			else
			{
				if (cb.Equals((LNComboBox)screen.getControl(fieldIndex[3], containerIndex)))
				{
					ChangeCity(cb);
				}
				else
				{
					if (cb.Equals((LNComboBox)screen.getControl(fieldIndex[5], containerIndex)))
					{
						ChangeStreet(cb);
					}
				}
			}

			// The base handler is called after the cascade, but skipped while the state machine
			// reports it is switching.
			if (!MainFSM.getInstance().isInSwitching(2))
				OnComboBoxIndexChange(cb, e);
		}

		/// <summary>
		/// Dispatches city and street senders the same way as ComboBox_SelectedIndexChanged. Any
		/// sender that is not an LNComboBox is cast to LNTextBox, and the state combo is not
		/// handled here.
		/// </summary>
		private void SearchAddressScreenManager_TextChanged(object sender, EventArgs e)
		{
			if (sender is LNComboBox)
			{
				LNComboBox cb = (LNComboBox)sender;
				if (cb.Equals((LNComboBox)screen.getControl(fieldIndex[3], containerIndex)))
				{
					ChangeCity(cb);
				}
				else
				{
					if (cb.Equals((LNComboBox)screen.getControl(fieldIndex[5], containerIndex)))
					{
						ChangeStreet(cb);
					}
				}
			}
			else
			{
				LNTextBox tb = (LNTextBox)sender;
				if (tb.Equals((LNTextBox)screen.getControl(fieldIndex[3], containerIndex)))
				{
					ChangeCity(tb);
				}
				else
				{
					if (tb.Equals((LNTextBox)screen.getControl(fieldIndex[5], containerIndex)))
					{
						ChangeStreet(tb);
					}
				}
			}
		}

		private void SearchButton_Click(object sender, EventArgs e)
		{
			// The base class handles the event of the control
			// and sets the current control id and also updates the
			// control data when the user has switched screen data
			base.itemAction(sender, e);
			SearchButton_Click();
		}

		/// <summary>
		/// Checks run in order: the search needs a city or zip, then a house number without a
		/// street is rejected. Either failure shows a message and queues nothing.
		/// </summary>
		void SearchButton_Click()
		{
			GeoItem geoi = getCurrentScreenGeoItem();
			
			// Verify we have necessary info
			if (!checkIfCityOrZipAreFull(geoi))
			{
				screen.setMessage(AmazeDictionary.get("WCityZip"), 0, null, new AmazeDataObject(AmazeDictionary.get("CommandOk"), 0), screenManagerId);
				return; // Message
			}
			else if (String.IsNullOrEmpty(geoi.getField(GeoItem.STREET)) && 
			         (!String.IsNullOrEmpty(geoi.getField(8)))
			         )
			{
				screen.setMessage(AmazeDictionary.get("WStreetName"), 0, null, new AmazeDataObject(AmazeDictionary.get("CommandOk"), 0), screenManagerId);
				return; // Message
			}

			// Called only after validation passes, so rejected searches are not counted.
			updateCountNonDefaultCountrySelection(geoi);
			
			// get the geo coding provider to use
			string geoCodeProvider = mainForm.m_dataManager.userSettings.GeoCodeProviderId; 
			
			// updates the search number and changes the status to the search results
			mainForm.m_dataManager.addNewSearchRequest(geoi, - 1, geoCodeProvider);
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS);
			
		}

		/// <summary>
		/// Both cached objects are cleared before the base activation, so the UpdateNotify that
		/// follows is not cut short by a leftover text-box object.
		/// </summary>
		public override void ActivateScreen()
		{
			dataManager.LastTextBoxDataObject = null;
			dataManager.LastComboBoxToUse = null;
			base.ActivateScreen();
		}

		public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
			// Returns early while a text-box data object is pending, leaving the form untouched.
			if (dataManager.LastTextBoxDataObject != null)
				return;

			GeoItem selectedGeoItem = null;
			
			DataManager dataMgr = MainFSM.getInstance().m_dataManager;
			
			System.Collections.Hashtable dataObject = null;
			object obj = null;
			try
			{
				// A missing or wrongly typed saved entry is swallowed here, and selectedGeoItem
				// stays null.
				dataObject = (System.Collections.Hashtable)dataMgr.getScreenMangerData(getScreenManagerId());
				obj = dataObject[SEARCH_ADDRESS_SCREEN_GEO_ITEM];
			}
			catch (Exception)
			{
			}
			
			if (obj != null)
			{
				selectedGeoItem = (GeoItem)obj;
			}

			// Update the selected geo address by results from previouse screens
			obj = dataMgr.getScreenMangerData(MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS);
			// A result from the results screen takes priority over saved data. It is consumed once
			// by saving null in its place.
			if (obj != null)
			{
				selectedGeoItem = (GeoItem)obj;

				// after taking the geo data - and placing in the text box
				// we clean the result
				dataMgr.saveScreenData(MainFSM.SCREENS.SCREEN_RESULTS_ADDRESS, null);
			}
			else
			{
				// There is no history record to update,so do not update the screen
				if (selectedGeoItem != null)
				{
					AmazeDataObject obj1 = screen.getItemContent(fieldIndex[1], containerIndex);
					if ((obj1 != null) && (obj1.getObject() != null) && obj1.getObject() is GeoItem)
					{
						return;
					}
				}
			}
			GeoItem gi = null;

			// With nothing saved or returned, the default country and state key from user settings
			// seed the form.
			if (selectedGeoItem == null)
			{
				gi = new GeoItem();
				gi.setCountry(dataMgr.userSettings.DefaultCountry);
				gi.setStateKey(dataMgr.userSettings.DefaultStateKey);
			}
			else
			{
				gi = selectedGeoItem;
			}

			AmazeDataObject adoIndex;
			int[] idxs;
			
			// The sorted state list carries gi as its object and its formatted string as its text,
			// so the state combo shows gi.
			AmazeDataObject stateList = dataManager.getStatesList();
			stateList.sortDataVectorByStrings();
			stateList.setObject(gi);
			stateList.setString(gi.formattedString(new int[] { 111, 0 }));

			//Update state combo
			screen.SetComboItemContent(fieldIndex[1], stateList, false, containerIndex);

			adoIndex = null;
			bool allowAppendAll = false;
			bool allowTempAppend = false;
			
			// Update city combo
			int indexNow = fieldIndex[3];
			// Cities are rebuilt from the GeoItem now in the state combo, using fields 2, 3 and 4
			// (county, main city, city, as getCurrentScreenGeoItem reads them).
			GeoItem upGi = (GeoItem)screen.getItemContent(fieldIndex[1], containerIndex).getObject();
			idxs = new int[]{2, 3, 4};
			rebuildGeoItemsComboBox(
				"FCity", selectedGeoItem, upGi, idxs, idxs, indexNow, 
				true, true, adoIndex, allowAppendAll, allowTempAppend, false, true, containerIndex);

			indexNow = fieldIndex[5];
			GeoItem localGi = null;
			// A free-text city without a GeoItem gives an empty GeoItem as the parent for the
			// street rebuild.
			obj = ((AmazeDataObject)screen.getItemContent(fieldIndex[3], containerIndex)).getObject();
			if (obj is GeoItem)
			{
				localGi = (GeoItem)obj;
			}
			else
			{
				localGi = new GeoItem();
			}
			
			idxs = new int[]{ 5 };
			int[] upidxs = { 6, 5, 7 };
			rebuildGeoItemsComboBox(
				"FStreet", selectedGeoItem, localGi, idxs, upidxs,
				indexNow, true, true, adoIndex, allowAppendAll, allowTempAppend, false, true, containerIndex);

			// keep the house number
			indexNow = fieldIndex[8];
			screen.SetTextData(AmazeDictionary.get("FNumbr"), indexNow, (selectedGeoItem == null) ? "" : selectedGeoItem.getField(
				8), containerIndex);

			// ZIP code
			indexNow = fieldIndex[9];
			
			// Zip visibility comes from the restored item's IsZip, or else from history for the
			// state combo's state key. The zip text is set only when zip applies.
			bool hasZipByState = false;
			if(selectedGeoItem!=null)
				hasZipByState = selectedGeoItem.IsZip;
			else
			{
				// take the state from the dropdown
				GeoItem ggg = (GeoItem)screen.getItemContent(fieldIndex[1], containerIndex).getObject();
				hasZipByState = dataManager.getHistory().getHasZipByStateKey(ggg.getField(1));
			}
			
			if (hasZipByState)
			{
				screen.SetTextData(AmazeDictionary.get("FZip"), indexNow, (selectedGeoItem == null) ? "" : selectedGeoItem.getField(
					9), containerIndex);
			}
			int[] zipAndLabel = { fieldIndex[9], fieldIndexZipLabel };
			setVisibility(zipAndLabel, hasZipByState);
		}

		private void setVisibility(int[] indexes, bool isVisible)
		{
			int size = indexes.Length;
			for (int i = 0; i < size; i++)
				screen.SetVisibleControl(indexes[i], isVisible, containerIndex);
		}

		/// <summary>
		/// Return the GeoItem of the selected text of the combo
		/// </summary>
		/// <returns></returns>
		public GeoItem getCurrentScreenGeoItem()
		{

			// Assembles a GeoItem from the controls: country (0) and state key (1) from the state
			// combo's GeoItem; county, main city and city (2, 3, 4) from the city combo; street
			// (5), house number and zip.
			GeoItem retGeoItem = new GeoItem();

			AmazeDataObject ado;
			GeoItem geoi = null;
			
			ado = screen.getItemContent(fieldIndex[1], containerIndex);
			geoi = (GeoItem)ado.getObject();
			string country = geoi.getField(0);
			string stateKey = geoi.getField(1);
			
			retGeoItem.setCountry(country);
			retGeoItem.setStateKey(stateKey);

			geoi = null;
			ado = screen.getItemContent(fieldIndex[3], containerIndex);
			
			string txt = "";
			object o = ado.getObject();
			if(o is GeoItem)
			{
				geoi = (GeoItem)o;
				retGeoItem.setCounty(geoi.getField(2));
				retGeoItem.setMainCity(geoi.getField(3));
				retGeoItem.setCity(geoi.getField(4));
			}
			else
			{ // Free text "City"
				txt = ado.getString();
				retGeoItem.setMainCity(txt);
			}
			
			ado = screen.getItemContent(fieldIndex[5], containerIndex);
			
			o = ado.getObject();
			if(o is GeoItem)
			{
				geoi =(GeoItem)o;
				retGeoItem.setStreet(geoi.getField(5));
			}
			else
			{	// Free text "Street"
				txt = ado.getString();
				retGeoItem.setStreet(txt);
			}
			ado = screen.getItemContent(fieldIndex[8], containerIndex);
			txt = ado.getString();
			retGeoItem.setHouseNumber(txt);
				
			ado = screen.getItemContent(fieldIndex[9], containerIndex);
			txt = ado.getString();
			retGeoItem.setZipcode(txt);
			return retGeoItem;
		}

		public override bool finalizeScreen(DataManager dm)
		{
			// Saves the form's GeoItem under the fixed key, plus the text of each free-text combo
			// or text box, keyed by its position in the container.
			System.Collections.Hashtable dataObject = new System.Collections.Hashtable();
			LnContainer container = null;
			Control controlToCheck = null;
			string textToCheck = "";
			int sizeOfInternalControls = - 1;

			dataObject.Add(SEARCH_ADDRESS_SCREEN_GEO_ITEM, getCurrentScreenGeoItem());
			// save free text
			try
			{
				container = (LnContainer)screen.Controls[containerIndex];
				sizeOfInternalControls = container.Controls.Count;
				for (int i = 0; i < sizeOfInternalControls; i++)
				{
					controlToCheck = container.Controls[i];
					textToCheck = controlToCheck.Text;
					// Controls with empty text are skipped, so only positions holding text appear
					// in the table.
					if (controlToCheck != null && !StringUtils.isEmpty(textToCheck))
					{
						if ((controlToCheck is LNComboBox && ((LNComboBox)controlToCheck).SupportFreeText) || controlToCheck is LNTextBox)
						{
							dataObject.Add(i, textToCheck);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			dm.saveScreenData(getScreenManagerId(), dataObject);
			base.finalizeScreen(dm);
			return true;
		}

		/// <summary>
		/// Returns true if main city (3), city (4) or zip (9) is non-empty. A form with only a zip
		/// filled in therefore passes.
		/// </summary>
		public bool checkIfCityOrZipAreFull(GeoItem geoitem)
		{
			if (!geoitem.getField(3).Equals(""))
			{
				// This one contains free text
				return true;
			}
			if (!geoitem.getField(4).Equals(""))
				return true;
			if (!geoitem.getField(9).Equals(""))
				return true;
			return false;
		}

		/// <summary>
		/// Key-driven path: the base handler runs first, then a search starts if the index is the
		/// search button's. The index is returned unchanged.
		/// </summary>
		public override int itemAction(int indexControl)
		{
			base.itemAction(indexControl);
			if (indexControl == fieldIndexSearchButton)
			{
				SearchButton_Click();
			}
			return indexControl;
		}
        public override void setFocus()
        {
			// The city combo gets focus only when no earlier focus has been recorded and build has
			// created the combo.
			if (getLastFocusedIndex() == -1 && fieldIndex[3]!=-1)
			{
				Control c = screen.getControl(fieldIndex[3], containerIndex);
				c.Focus();
			}
        }
	}
}
