using System;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;

using com.renvavo.amaze.engine;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.storage;
using com.renvavo.util;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.screens
{
	/// <summary>
	/// Screen for typing a latitude and longitude as degrees, minutes and seconds in six text
	/// boxes. The point can be returned to the calling screen as a selected place, or opened on the
	/// map.
	/// </summary>
	public class CoordinateScreenManager : LNScreenManager
    {
		/// <summary>
		/// Response code attached to the OK button of the error message. handleResponseFromMessage
		/// uses it to restore and refocus the rejected box.
		/// </summary>
		private const int MESSAGE_RESP_HANDLE_FOCUS_INVALID_CONTROL = 1;


        // consts
        private const double ILLEGAL_LAT_LON_VALUE = 
			Double.MaxValue;


        /// <summary>
        /// Also sizes fieldLatLonTextIx as this value + 2, which is 6, one slot per text box.
        /// Changing it changes that array length too.
        /// </summary>
        private const int CONTROL_TO_SPACE_RATIO = 4; // width of a control in spaces
        /// <summary>
        /// Positions in fieldLatLonTextIx, latitude first. They match i * 3 + k in build, where i
        /// is 0 for latitude and 1 for longitude.
        /// </summary>
        private const int LAT_DEG_IX = 0;
		private const int LAT_MIN_IX = 1;
		private const int LAT_SEC_IX = 2;
		private const int LON_DEG_IX = 3;
		private const int LON_MIN_IX = 4;
		private const int LON_SEC_IX = 5;

        /// <summary>
        /// While true, the lost-focus check is skipped because a menu handler validates the focused
        /// box itself. It is cleared in UpdateNotify and when the error message is dismissed.
        /// </summary>
        private bool menuPressed = false;
        // Index to jump to map button
        private int fieldJumpToMapIx = -1;
        // Index to Selected Screen 
        private int fieldSelectIx = -1;

        // array to contain indices to controls with latitude & longitude values
        private int[] fieldLatLonTextIx;

        /** The object that is sent from this manager as an outcome. */
        private GeoItem coordGeoItem;
		/// <summary>
		/// -1 means no error message is pending. While set, setCoordGeoItem refuses and
		/// memorizeLastValue stores nothing.
		/// </summary>
		private int errorMessageControlIx = -1;
        private MenuItem menuItemJumpToMap;
        private MenuItem menuItemSelect;

        /// <summary> Constructs a new CoordinateScreenManager object.</summary>
        /// <param name="f">The field that this manager screen refers to.
        /// </param>
        public CoordinateScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) :
            base(f, currentScreenManagerId) 
		{
            // Every slot starts at -1 until build fills it with a text box index.
            fieldLatLonTextIx = 
				new int[CONTROL_TO_SPACE_RATIO + 2];
            for(int i = 0; i < (CONTROL_TO_SPACE_RATIO + 2); i++)
                fieldLatLonTextIx[i] = -1;
        }
        
        /// <summary> Builds the screen.</summary>
        /// <returns> 
        /// </returns>
        public override LNScreen build() 
		{
			dataManager.LastTextBoxDataObject = null;
			screen.SuspendLayout();
			screen.Title = AmazeDictionary.get("TSelectCoord");
			screen.Name = screen.Title;
			
			//creating new container
			addContainer();
			Control c = screen.getControl(containerIndex);
			
			// Gives free space for edit fields by subtracting from screen width
			// the total width of the labels
			int totalWidthForControls = 
				c.Width - 
				(LNScreen.StandardXRowStart * 2);
			
			// The free width is split into 14 units: three boxes of 4 units plus two spacers of 1.
			// For example, 224 px gives a spacer of 16 and a box of 64, so 3*64 + 2*16 = 224.
			// Integer division can leave up to 13 px unused.
			int spacerWidth =
				(totalWidthForControls / ((CONTROL_TO_SPACE_RATIO * 3) + 
				2));
			int contrlWidth = spacerWidth * CONTROL_TO_SPACE_RATIO;

			Point point = new Point(LNScreen.StandardXRowStart,
				LNScreen.StandardControlVerticalSpacing);

			int index = 0;
			string[] labels = { AmazeDictionary.get("SelectLat"),  
						AmazeDictionary.get("SelectLon") };
			string[] deg_min_sec = { AmazeDictionary.get("LatLonDegree"),
								   AmazeDictionary.get("LatLonMinutes"),
								   AmazeDictionary.get("LatLonSeconds")
								    };

			// For latitude, then longitude: a heading row, a row of unit labels, then a row of
			// three text boxes.
			for(int i = 0; i < labels.Length; i++) 
			{         
				// Lat and Lon labels
				point.X = LNScreen.StandardXRowStart;				
				index = screen.addLabel(labels[i], point, 
					LNScreen.ControlSizeType.Maximize, containerIndex);
				c = screen.getControl(index, containerIndex);
				point.Y += screen.getControlHeight(index, containerIndex, false);

				// Degree, Seconds and Minutes labels				
				for( int j = 0; j < deg_min_sec.Length; j++ )
				{
					index = screen.addLabel(deg_min_sec[j], point, 
						new Size(contrlWidth, LNScreen.StandardControlHeight), 
						false, null, true, ContentAlignment.TopLeft, false, true, containerIndex);
					c = screen.getControl(index, containerIndex);
					point.X += c.Width + spacerWidth;
				}

				// Degree, Seconds and Minutes text boxes				
				point.X = LNScreen.StandardXRowStart;
				point.Y += LNScreen.StandardControlHeight;
				for( int k = 0; k < deg_min_sec.Length; k++ )
				{
					// Latitude boxes land at 0..2 and longitude boxes at 3..5, the order the
					// LAT_/LON_ constants and setLatLonFieldsByMapCenter rely on.
					fieldLatLonTextIx[i*deg_min_sec.Length + k] =
						screen.addTextBox("", point, 
						new Size(contrlWidth, LNScreen.StandardControlHeight),
						containerIndex)[0];

					c = screen.getControl(fieldLatLonTextIx[i*deg_min_sec.Length + k], containerIndex);
					if(k == 0)
						((LNTextBox)c).Type  = 2; // Degrees;
					else
						((LNTextBox)c).Type  = 1; // Minutes and seconds
					// Leaving a box validates it. Entering a box saves its text in Name so an
					// invalid entry can be put back later.
					c.LostFocus +=
						new System.EventHandler(checkValidity);
                    c.GotFocus +=
                        new System.EventHandler(memorizeLastValue);
                    point.X += c.Width + spacerWidth;
				}
                point.Y += screen.getControlHeight(fieldLatLonTextIx[i * deg_min_sec.Length],
                    containerIndex, false)
                    + LNScreen.StandardControlVerticalSpacing;
            }

			// Define.
			point.X = LNScreen.StandardControlXStart;
			// Here c is the last seconds box, so this adds an extra gap below the longitude row.
			point.Y += c.Height + LNScreen.StandardControlVerticalSpacing;
			fieldSelectIx =
				screen.addButton(AmazeDictionary.get("BSelect"),
				point, containerIndex);
			c = screen.getControl(fieldSelectIx, containerIndex);
			c.Click +=
				new System.EventHandler(this.buttonSelect_Click);

			// Show on Map
			point.Y += c.Height + 10;
			// Placed 10 px below Select. UpdateNotify moves it up into Select's place when Select
			// is hidden.
			fieldJumpToMapIx =
				screen.addButton(AmazeDictionary.get("JumpToMap"),
				point, containerIndex);
			c = screen.getControl(fieldJumpToMapIx, containerIndex);
			c.Click +=
				new System.EventHandler(this.buttonJumpToMap_Click);

			((LnContainer)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults();

			// Should be last, cause softkeys are relative to last
			// in the last updated container
			c = screen.getControl(fieldJumpToMapIx, containerIndex);
            BuildBasicMenu();
			// Required for all screens.
			base.build();
			screen.ResumeLayout(false);
        
			return screen;
		}


        public override void BuildBasicMenu()
        {
            // The menu is created once and reused on every later build.
            if (mainMenu1 == null)
            {
                mainMenu1 = new System.Windows.Forms.MainMenu();
                this.menuItemMenu = new System.Windows.Forms.MenuItem();
                // new menu item Selected
                this.menuItemSelect = new System.Windows.Forms.MenuItem();
                // new menu item JumpToMap
                this.menuItemJumpToMap = new System.Windows.Forms.MenuItem();
                this.menuItemMainMenuScr = new System.Windows.Forms.MenuItem();
                this.menuItemExitOrBack = new System.Windows.Forms.MenuItem();
                // 
                // menuItemMenu
                // 
                this.menuItemMenu.Text = AmazeDictionary.get("BMenu");
                this.menuItemMenu.Popup += menuItemMenu_Popup;
                // 
                // menuItemSelect
                // 
                this.menuItemSelect.Text = AmazeDictionary.get("BSelect");
                this.menuItemSelect.Click += menuItemSelect_Click;
                // 
                // menuItemJumpToMap
                // 
                this.menuItemJumpToMap.Text = AmazeDictionary.get("JumpToMap");
                this.menuItemJumpToMap.Click += menuItemJumpToMap_Click;
                this.menuItemMenu.MenuItems.Add(this.menuItemSelect);
                this.menuItemMenu.MenuItems.Add(this.menuItemJumpToMap);
                
                this.menuItemMainMenuScr.Text = AmazeDictionary.get("MMain");
                this.menuItemMainMenuScr.Click += menuItemMainMenuScr_Click;

                this.menuItemMenu.MenuItems.Add(this.menuItemMainMenuScr);

                this.menuItemExitOrBack.Text = AmazeDictionary.get("BBack");
                this.menuItemExitOrBack.Click += menuItemBackClose_Click;
                screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemExitOrBack);
                screen.Menu = mainMenu1;
            }
        }

        /// <summary>
        /// Returns ILLEGAL_LAT_LON_VALUE for empty or non-numeric text. Fractions parse here but
        /// are cut to whole numbers in getLatitudeLontitide.
        /// </summary>
        private double getCoordinateComponent(Control control)
        {
            string szValue = control.Text;
            double dblValue = 0;
            try
            {
                dblValue = double.Parse(szValue);
            }
            catch (Exception)
            {
                return ILLEGAL_LAT_LON_VALUE;
            }
            return dblValue;
        }

        /// <summary>
        /// Validates one box and shows the error for it. Degrees must be at most 89 (latitude) or
        /// 179 (longitude) in size, and minutes and seconds must be 0 to 59. Returns the parsed
        /// value, or ILLEGAL_LAT_LON_VALUE when rejected. Controls outside the six boxes get no
        /// check.
        /// </summary>
        private double checkValidity(Control control)
        {
            double dblValue = this.getCoordinateComponent(control);
            string szMessage = null;
            int selectedControlIndex = -1;

            if (control.Equals(screen.getControl(fieldLatLonTextIx[LAT_DEG_IX], 
                containerIndex)))
            {
                // LatDEG limit: abs 89
                if ((Math.Abs(dblValue) > 89) 
                    || (ILLEGAL_LAT_LON_VALUE == dblValue))
                {
                    dblValue = ILLEGAL_LAT_LON_VALUE;
                    szMessage = buildMessage(AmazeDictionary.get("LatLonDegree"),
                        "-90 <" + AmazeDictionary.get("LatLonDegree") + "< 90");
                    this.displayErrorMessage(szMessage,
                        fieldLatLonTextIx[LAT_DEG_IX]);
                }
            }
            else if (control.Equals(screen.getControl(fieldLatLonTextIx[LON_DEG_IX],
                containerIndex)))
            {
                // LonDEG limit: abs 179
                if ((Math.Abs(dblValue) > 179)
                    || (ILLEGAL_LAT_LON_VALUE == dblValue))
                {
                    dblValue = ILLEGAL_LAT_LON_VALUE;
                    szMessage = buildMessage(AmazeDictionary.get("LatLonDegree"),
                        "-180 <" + AmazeDictionary.get("LatLonDegree") + "< 180");
                    this.displayErrorMessage(szMessage,
                        fieldLatLonTextIx[LON_DEG_IX]);
                }
            }
                // throwing Latitute & Longitude to same else if prompts the same message!
                // check Minutes
            else if (control.Equals(screen.getControl(selectedControlIndex = fieldLatLonTextIx[LAT_MIN_IX],
                containerIndex)) ||
                control.Equals(screen.getControl(selectedControlIndex = fieldLatLonTextIx[LON_MIN_IX],
                containerIndex))) 
            {
                if ((dblValue < 0) || (Math.Abs(dblValue))> 59
                    || (ILLEGAL_LAT_LON_VALUE == dblValue))
                {
                    dblValue = ILLEGAL_LAT_LON_VALUE;
                    szMessage = buildMessage(AmazeDictionary.get("LatLonMinutes"),
                        "0-59");
                    // The || short-circuits, so selectedControlIndex holds the latitude box when
                    // that one matched and is only overwritten with the longitude box otherwise.
                    this.displayErrorMessage(szMessage,
                        selectedControlIndex);
                }
            }
                // check Seconds
            else if (control.Equals(screen.getControl(selectedControlIndex = fieldLatLonTextIx[LAT_SEC_IX],
                containerIndex)) ||
                control.Equals(screen.getControl(selectedControlIndex = fieldLatLonTextIx[LON_SEC_IX],
                containerIndex))) 
            {
                if ((dblValue < 0) || (Math.Abs(dblValue)) > 59
                    || (ILLEGAL_LAT_LON_VALUE == dblValue))
                {
                    dblValue = ILLEGAL_LAT_LON_VALUE;
                    szMessage = buildMessage(AmazeDictionary.get("LatLonSeconds"),
                        "0-59");
                    this.displayErrorMessage(szMessage,
                        selectedControlIndex);
                }
            }
            else
            {
                // Controls outside the six boxes are not checked.
                dblValue = 0;
            }

            // Menu handlers compare this against ILLEGAL_LAT_LON_VALUE to decide whether to
            // continue.
            return dblValue;
        }

        // Called from the lose focus call-backs of the text boxes.
        private void checkValidity(object sender, System.EventArgs e)
        {
            Control control = (Control)sender;
            // Skipped during a screen switch or when a menu handler does the check, so the same
            // error is not shown twice.
            if (mainForm.isInSwitching(2) || this.menuPressed == true)
                return;

            checkValidity(control);
        }

        private void memorizeLastValue(object sender, System.EventArgs e)
        {
            Control control = (Control)sender;
            // only memorise current value if it is not an illegal one!
            if (this.errorMessageControlIx == -1)
            {
                // Name holds the last accepted text. handleResponseFromMessage copies it back into
                // a rejected box.
                control.Name = control.Text;
            }
        }

        /// <summary>
        /// Fills {0} with the field name and {1} with the allowed range. An empty dictionary text
        /// is returned unchanged.
        /// </summary>
        private string buildMessage( string field, 
				string value)
		{
			// locating the text for this error.
			String szMessage = AmazeDictionary.get("MsgIllegalBoxInLatLon");

			// filling in field & value
			if( StringUtils.isEmpty( szMessage ) == false )
			{
				szMessage = StringUtils.replace(szMessage, 
					"{0}", field);
				szMessage = StringUtils.replace(szMessage, 
					"{1}", value);
			}
			return szMessage;
		}


        //
        // Description:
        //	Display message for invalid input
        //
        //
        // Arguments:
        //	message - the message to display
        //	errorMessageControlIx - index of the control holding the invalid value
        //
        // Return Values:
        //	N/A
        //
        //
        // Assumptions:
        //	None
        //
        private void displayErrorMessage(string message, int errorMessageControlIx)
        {
            // Blocks building the coordinate and memorising values until the user presses OK.
            this.errorMessageControlIx = errorMessageControlIx;
            screen.setMessage(message, 0, null,
                new AmazeDataObject(AmazeDictionary.get("BOk"), MESSAGE_RESP_HANDLE_FOCUS_INVALID_CONTROL), screenManagerId);
        }




        //
        // Description:
        //	This method sets up all necessary values of the screen that 
        //  is activated - set by screen manager ID
        //
        //
        // Arguments:
        //	screenID - the screen that will be activated
        //
        // Return Values:
        //	N/A
        //
        //
        // Assumptions:
        //	None
        //
        public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
            // Re-enables lost-focus validation each time the screen is entered.
            menuPressed = false;
			System.Windows.Forms.Control c = screen.getControl(fieldJumpToMapIx, containerIndex);
			// Select is shown only when the screen was opened from the location combo box.
			bool b = (MainFSM.SCREENS.SCREEN_SELECT_COORDINATE_FROM_LOCATION_COMBOBOX == screenID) ? true : false;
			if (b)
			{
				SetLocation(c, c.Location.X, screen.getControl(fieldSelectIx, containerIndex).Location.Y + screen.getControl(fieldSelectIx, containerIndex).Height + 10);
				screen.SetVisibleControl(screen.getControl(fieldSelectIx, containerIndex), true);
			}
			else
			{
				SetLocation(c, c.Location.X, screen.getControl(fieldSelectIx, containerIndex).Location.Y);
				screen.SetVisibleControl(screen.getControl(fieldSelectIx, containerIndex), false);
			}
            //set lat/lon fields by the values of the map center
            this.setLatLonFieldsByMapCenter();
        }

        /// <summary>
        /// This method set the lat/lon fields by the values 
        /// of the map center.
        /// </summary>
        private void setLatLonFieldsByMapCenter()
        {
            // Runs on every UpdateNotify, so any typed values are replaced by the current map
            // centre.
            Coord coord = this.dataManager.getMap().getMapCenter();
            double[] latLonArray = LocationConverter.UTM_WGS84_To_LL(coord);
            // Index 0 fills the latitude boxes and index 1 the longitude boxes.
            for (int i = 0; i < 2; i++)
            {
                string[] latLonStringsArray =
                    LocationConverter.fromDegreesDoubleToDegreesMinutesSecondsArray(latLonArray[i]);
                int strArrayLength = latLonStringsArray.Length;
                for (int j = 0; j < strArrayLength; j++)
                {
                    // i * length + j matches the LAT_/LON_ positions only when the converter
                    // returns three strings.
                    this.screen.SetTextData(fieldLatLonTextIx[(i * strArrayLength) + j], latLonStringsArray[j], containerIndex);
                }
            }
        }

		/// <summary> Releasing resources used by this screen.
		/// </summary>
		/// <param name="dm">The data manager object
		/// </param>
		/// <returns> returns wheter the back operation is legal in the
		/// current state.
		/// </returns>
		public override bool finalizeScreen(com.renvavo.amaze.engine.DataManager dm)
		{
			return base.finalizeScreen(dataManager);
		}

        /// <summary> The function is used to handle an action on item.
        /// 
        /// </summary>
        /// <param name="indexControl">The control index that the use has triggered
        /// </param>
        /// <returns> the index of the element that was clicked in the item it self.
        /// </returns>
		public override int itemAction(int indexControl)
		{
			base.itemAction(indexControl);
            if (indexControl == fieldSelectIx)
            {
                select_click();
            }
            else if (indexControl == fieldJumpToMapIx)
			{
				jumpToMap();
			}
			return indexControl;
        }

        // 
        // Reads the degrees, minutes and seconds fields starting at the given index
        // and returns the coordinate as a decimal value.
		// 
        private double getLatitudeLontitide(int startIndex)
		{
			// Fractional degrees, minutes and seconds are dropped by the int casts.
			double dblLatLon = ILLEGAL_LAT_LON_VALUE;

			double dDeg = getCoordinateComponent(screen.getControl(fieldLatLonTextIx[startIndex], containerIndex));
			double dMinutes = getCoordinateComponent(screen.getControl(fieldLatLonTextIx[startIndex+1], containerIndex));
			double dSec = getCoordinateComponent(screen.getControl(fieldLatLonTextIx[startIndex+2], containerIndex));

			dblLatLon = LocationConverter.fromDegreesMinutesSecondsToDegreesDouble((int)dDeg, (int)dMinutes, (int)dSec);
            // "-0" parses to zero, so the sign is lost. A minus typed on zero degrees is applied
            // here instead, so "-0 30 00" becomes south or west of zero.
            if (dDeg == 0 && screen.getControl(fieldLatLonTextIx[startIndex], containerIndex).Text.StartsWith("-"))
            {
                dblLatLon = dblLatLon * -1;
            }

			// The local conversion below reads the result above as a packed DDDMMSS number.
			dblLatLon = fromDegreesMinutesSecondsToDegreesDouble(dblLatLon);

            return	dblLatLon;
		}

        /// <summary>
        /// Convert a double that represents degrees, minutes and seconds to a decimal value.
        /// Required format is DDDMMSS (Warning: 100 means 1 minute, not 1 seconds)
        /// </summary>
        /// <param name="degsMinsSecs">Longitue or Latitude sorted in 3, pairs of nubmers, representing
        /// degrees, minutes and seconds</param>
        /// <returns>A double representing DDD.MMMMMMMM, for example 12.50 means 12 degrees and
        ///  30 minutes.</returns>
        private double fromDegreesMinutesSecondsToDegreesDouble(double degsMinsSecs)
        {
            // Unpacks DDDMMSS. For example, -320530 gives -(32 + 5/60 + 30/3600) = -32.0917.
            // Returns ILLEGAL_LAT_LON_VALUE when minutes or seconds are 60 or more.
            bool bPositive = true;
            if (degsMinsSecs < 0)
            {
                bPositive = false;
            }
            degsMinsSecs = Math.Abs(degsMinsSecs);
            double result = 0;
            // The cast applies before the division. The remainders are kept as doubles, so
            // 320530.5 gives 32 degrees, 5 minutes and 30.5 seconds.
            int degrees = (int)degsMinsSecs / 10000;
            result += degrees;
            degsMinsSecs -= (degrees * 10000);
            int minutes = (int)degsMinsSecs / 100;
            if (Math.Abs(minutes) >= 60)
            {
                return ILLEGAL_LAT_LON_VALUE;
            }
            result += ((double)minutes / 60);
            degsMinsSecs -= (minutes * 100);
            if (Math.Abs(degsMinsSecs) >= 60)
            {
                return ILLEGAL_LAT_LON_VALUE;
            }
            result += (degsMinsSecs / 3600);
            if (!bPositive)
            {
                return -result;
            }
            return result;
        }



        /// <summary>
        /// Does nothing if the coordinate cannot be built. The map centre is moved only when this
        /// manager's id is SCREEN_SELECT_COORDINATE; other ids just open the map with the item.
        /// </summary>
        private void jumpToMap()
		{
			//Get coordGeoItem - if this fails - we stay in this screen and do nothing...
			if (setCoordGeoItem())
			{
				// first set the map center
				if (MainFSM.SCREENS.SCREEN_SELECT_COORDINATE == this.getScreenManagerId())
					dataManager.setMapCenter(coordGeoItem.getCoordinate());
				ScreenManagerHelper.openMapScreen(-1, dataManager.getMap().getMapType(), coordGeoItem);
			}
		}

		private void menuItemJumpToMap_Click(object sender, System.EventArgs e)
		{
			// Validate the focused field before jumping to the map.
			base.itemAction(sender, e);

            // With no focused control nothing happens. menuPressed is set before the check so the
            // message appears only once.
            Control ctrl = ((LnContainer)screen.getControl(containerIndex)).getFocusedControl();
			if( ctrl != null )
			{
                this.menuPressed = true;
                if (this.checkValidity(ctrl) != ILLEGAL_LAT_LON_VALUE)
                {
                    jumpToMap();
                }
			}
		}

        /// <summary>
        /// Calling this function means that the user got the selected Location on the
        /// map and hits the Confirm button.
        /// The code checks that the outcome is writed in LogicMenuObjectAndResultLogicObject and pops
        /// back to the screen that lead to the calling "query map" menu.
        /// The system is now in replay with outcome mood (deffer). In the next step the outcome
        /// should be applied with the designated meny.
        /// </summary>
        private void select_click()
        {
            // do not proceed if there are errors.
            if (!this.setCoordGeoItem())
                return;

            // Takes the result object left by the calling screen, fills it and pushes it back for
            // that screen to read.
            LogicMenuObjectAndResultLogicObject obj =
                (LogicMenuObjectAndResultLogicObject)mainForm.ReturnedResultStack.Pop();
            if (null == coordGeoItem)
            {
                mainForm.switchScreen(obj.BackToScreen);
                return;
            }

            obj.setSelectedGeoItem(coordGeoItem);
            obj.OperationCode = MainFSM.SELECTED_LOCATION;
            obj.DesignatedMenu = null;
            obj.IsOverrideMenu = false;
            obj.PreviousScreen = this.getScreenManagerId();
            // Saved under this screen's id so the chosen place can be read back later.
            this.dataManager.saveScreenData(getScreenManagerId(), this.coordGeoItem);

            mainForm.ReturnedResultStack.Push(obj);
            mainForm.switchScreen(obj.BackToScreen);
        }

        private void buttonSelect_Click(object sender, System.EventArgs e)
        {
            base.itemAction(sender, e);
            this.select_click();
        }

        private void buttonJumpToMap_Click(object sender, System.EventArgs e)
        {
            base.itemAction(sender, e);
            this.jumpToMap();
        }


        private void menuItemSelect_Click(object sender, System.EventArgs e)
        {
            //We need a container here because we are in a drawer screen - we have to make sure you left the last box
            base.itemAction(sender, e);

            // Unlike the jump menu, selection still goes ahead when no control has focus.
            Control ctrl = ((LnContainer)this.screen.getControl(this.containerIndex)).getFocusedControl();
            if (ctrl != null)
            {
                this.menuPressed = true;
                if (this.checkValidity(ctrl) == ILLEGAL_LAT_LON_VALUE)
                {
                    return;
                }
            }

            select_click();
        }

        // 
        // set up the coordsGeoItem with the given lat & lon
        // returns false on any error that coords are not all good. 
        private bool setCoordGeoItem()
        {
			// Refuses while an error message is still pending.
			if (errorMessageControlIx != -1)
				return false;
            double lat = this.getLatitudeLontitide(0);
            double lon = this.getLatitudeLontitide(LON_DEG_IX);

			// should always pass LL to LL_To_UTM:
            long[] r = new long[4];
            // Longitude is passed before latitude. r receives east, north, zone and a flag where 1
            // means the northern half, in that order.
            LocationConverter.LL_To_UTM(lon, lat, r, 0);
            coordGeoItem =
                new GeoItem();
			coordGeoItem.setSystemObjectDescription( AmazeDictionary.get("userCoordDefintion"));

                Coord coordPoint = new Coord();
                coordPoint.East = (int)r[0];
                coordPoint.North = (int)r[1];
                coordPoint.setZone((byte)r[2]);
                coordPoint.setNorthHalf(r[3] == 1 ? true : false);
                coordGeoItem.setCoordinate(coordPoint);

			return true;
        }

        public override void handleResponseFromMessage(int typeToHandle)
        {
            // Marshals the call onto the thread that owns the screen.
            if (screen.InvokeRequired)
            {
                LNScreen.SetHandleResponseFromMessageCallback d =
                    new LNScreen.SetHandleResponseFromMessageCallback(handleResponseFromMessage);
                screen.Invoke(d, new object[] { typeToHandle });
            }
            else
            {
                switch (typeToHandle)
                {
                    case MESSAGE_RESP_HANDLE_FOCUS_INVALID_CONTROL:
                        // Restores the last accepted text, refocuses the box, then clears the
                        // error state so validation and memorising resume.
                        Control control = screen.getControl(this.errorMessageControlIx, containerIndex);
                        control.Text = control.Name;
                        screen.SetFocusControl(control);
                        this.errorMessageControlIx = -1;
                        this.menuPressed = false;
                        break;
                }
                base.handleResponseFromMessage(typeToHandle);
            }
        }

		public override bool handleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{			
			switch (e.KeyData)
			{
				// Left and Right move between boxes as Up and Down. They return false, and every
				// other key returns true.
				case System.Windows.Forms.Keys.Left:
					screen.keyDown(System.Windows.Forms.Keys.Up);
					return false;
				case System.Windows.Forms.Keys.Right:
					screen.keyDown(System.Windows.Forms.Keys.Down);
					return false;
				default:
					return true;
			}
		}

        private void menuItemMenu_Popup(object sender, System.EventArgs e)
        {
            // Clearing and re-adding keeps the order Select, Jump to map, Main menu. Select is in
            // the menu only while its button is visible.
            if (screen.isVisible(screen.getControl(fieldSelectIx, this.containerIndex))
                    && !this.menuItemMenu.MenuItems.Contains(this.menuItemSelect))
            {
                this.menuItemMenu.MenuItems.Clear();
                this.menuItemMenu.MenuItems.Add(this.menuItemSelect);
                this.menuItemMenu.MenuItems.Add(this.menuItemJumpToMap);
                this.menuItemMenu.MenuItems.Add(this.menuItemMainMenuScr);
            }
            else if (!screen.isVisible(screen.getControl(fieldSelectIx, this.containerIndex)) &&
                this.menuItemMenu.MenuItems.Contains(this.menuItemSelect))
            {
                this.menuItemMenu.MenuItems.Remove(this.menuItemSelect);
            }
        }

        public override void ActivateScreen()
        {
            screen.SetFocusControl(screen.getControl(fieldLatLonTextIx[0], containerIndex));
            base.ActivateScreen();
        }

        #region Set location for control
        public void SetLocation(Control control, int x, int y)
        {
            if (control == null)
                return;
            // Marshals the move onto the thread that owns the screen.
            if (control.InvokeRequired)
            {
                SetLocationControlCallback d = new SetLocationControlCallback(SetLocation);
                screen.Invoke(d, new object[] { control, x, y });
            }
            else
            {
                control.Location = new Point(x, y);
            }
        }
        private delegate void SetLocationControlCallback(Control control, int x, int y);
        #endregion
	}
}
