/*
 * Runs the login screen, and also a second screen that reuses it without the "Create New User"
 * button: a user name field, a password field, an Apply button and soft-key Apply/Exit menu items.
 * build lays out the controls and BuildBasicMenu creates the menu. UpdateNotify fills the fields
 * from the saved user settings and stores them in defaultOptions. While the fields match that
 * snapshot (ignoring case), Apply is disabled; editing a field turns it back on. Apply checks that
 * both fields are filled, disables the controls and sends an authentication request through
 * dataManager. CommNotify turns the controls back on when a type-6 response arrives and the user
 * is still not authenticated.
 */
using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.infra.ui;
using Microsoft.WindowsCE.Forms;


namespace com.renvavo.amaze.screens
{
	public class LoginScreenManager : LNScreenManager
	{
		/// <summary>
		/// Code given to the OK button of the "not authenticated" dialog; handleResponseFromMessage
		/// takes no action of its own for it.
		/// </summary>
		private const int MESSAGE_NOT_AUTHENTICATED_RESP_HANDLE_TYPE_COMM_NTFY = 1;

		/// <summary>
		/// Control indices stay -1 until build adds the controls; fieldIndexCreateNewUser stays -1
		/// on screens other than SCREEN_LOGIN, and setApplyButtonEnabled(bool) checks for that.
		/// </summary>
		private int fieldIndexUN							= -1;
		private int fieldIndexPass							= -1;
		private int fieldIndexApplyButton					= -1;
		private int fieldIndexCreateNewUser					= -1;
		private bool authenticationFailedMessageWasDisplayed = false;
		
		/// <summary>
		/// Snapshot of the fields: [0] is the user name, [1] the password. It stays null until
		/// UpdateNotify finds settings or Apply is pressed, and while it is null
		/// isUsernameOrPasswordChanged returns false.
		/// </summary>
		private string [] defaultOptions					= null;

		private MenuItem menuItemApply						= null;
		private MenuItem menuItemExit						= null;

		public LoginScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base(f, currentScreenManagerId)
		{
		}

		public override LNScreen build()
		{
            string s = AmazeDictionary.get("TLogin");
            screen.Name = s;
            screen.Title = screen.Name;

            screen.SuspendLayout();
			addContainer();

			// loc is a running cursor: each label moves it down by its own height, and each text
			// box by its height plus the standard spacing.
			Point loc = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
			int index = screen.addLabel(AmazeDictionary.get("un"), loc, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            Control control = screen.getControl(index, containerIndex);
            loc.Y += control.Height;
            fieldIndexUN = screen.addTextBox("", loc, containerIndex)[0];
            control = screen.getControl(fieldIndexUN, containerIndex);
            control.TextChanged += new EventHandler(TextField_TextChanged);

            loc.Y += control.Height + LNScreen.StandardControlVerticalSpacing;
            index = screen.addLabel(AmazeDictionary.get("pw"), loc, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            control = screen.getControl(index, containerIndex);
            loc.Y += control.Height;
            fieldIndexPass = screen.addTextBox("", loc, containerIndex)[0];
            control = screen.getControl(fieldIndexPass, containerIndex);
			((LNTextBox)control).PasswordChar			= '1';
            control.TextChanged += new EventHandler(TextField_TextChanged);

            loc.X = LNScreen.StandardControlXStart;
            loc.Y += control.Height + 10;
			fieldIndexApplyButton = screen.addButton(AmazeDictionary.get("BApply"), loc, containerIndex);
            control = screen.getControl(fieldIndexApplyButton, containerIndex);
            control.Click += new EventHandler(ApplyButton_Click);

			// Create "Create New User" link button only in case of login screen and not password screen:
			if (getScreenManagerId() == MainFSM.SCREENS.SCREEN_LOGIN)
			{
				loc.Y += control.Height + 10;
				fieldIndexCreateNewUser = screen.addButton(AmazeDictionary.get("CreateNewUser"), loc, containerIndex);
				control = screen.getControl(fieldIndexCreateNewUser, containerIndex);
				control.Click += new EventHandler(CreateNewUserButton_Click);
			}

			// This creates menuItemApply, which both setApplyButtonEnabled overloads read, so the
			// menu has to exist before UpdateNotify fills the fields.
			BuildBasicMenu();

			base.build();
			
			screen.ResumeLayout(false);
			return screen;
		}

        private void TextField_TextChanged(object sender, EventArgs e)
        {
            setApplyButtonEnabled();
        }

		public override void BuildBasicMenu()
		{
            // The menu is built only once; later calls keep the existing items and their handlers.
            if (mainMenu1 == null)
            {
                mainMenu1           = new MainMenu();
                menuItemApply       = new MenuItem();
                menuItemExit        = new MenuItem();

				menuItemApply.Text          = AmazeDictionary.get("BApply");
                menuItemApply.Click         += new System.EventHandler(menuItemApply_Click);
                menuItemExit.Text           = AmazeDictionary.get("MExit");
                menuItemExit.Click          += new System.EventHandler(menuItemExit_Click);

                screen.SetSoftKeyMenu(mainMenu1, menuItemApply, menuItemExit);
                screen.Menu = mainMenu1;
            }
		}

        /// <summary>
        /// Determines whether input user/password are different from the
        /// saved settings (if any).
        /// </summary>
        /// <returns></returns>
        private bool isUsernameOrPasswordChanged()
        {
            // Example: saved "Bob"/"pw" and typed "bob"/"pw" compare as equal when case is
            // ignored, so the result is false; changing the password to "px" makes it true.
            return defaultOptions != null &&    // Settings for username or password not loaded yet.
                (!defaultOptions[0].Equals(screen.getItemContent(fieldIndexUN, containerIndex).getString(), StringComparison.OrdinalIgnoreCase) ||
                !defaultOptions[1].Equals(screen.getItemContent(fieldIndexPass, containerIndex).getString(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Leaves at once if nothing changed; otherwise it asks first, and
        /// handleResponseFromMessage acts on the answer.
        /// </summary>
        public override void menuItemBack_Click(object sender, EventArgs e)
		{
            if (isUsernameOrPasswordChanged())
            {
                // Yes sends code 114, which submits the entered credentials; No sends 112, which
                // goes back through the base handler.
                screen.setMessage(AmazeDictionary.get("MsgSaveChanges"), 1,
                    new AmazeDataObject(AmazeDictionary.get("BYes"), 114),
                    new AmazeDataObject(AmazeDictionary.get("BNo"), 112),
                    screenManagerId);
			}
			else
			{
                screen.BackToPrevScreen();
            }
		}

		private void ApplyButton_Click(Object sender, EventArgs e)
		{
			itemAction(sender, e);

            ApplyButton_Click();
		}

		private void CreateNewUserButton_Click(Object sender, EventArgs e)
		{
			itemAction(sender, e);

			try
			{
				// The URL is read from the data manager's resource table and opened in the
				// browser.
				string messageURL = MainFSM.getInstance().m_dataManager.getMhashResourceIdVal(61);
                PlatformRequest.browseToURL(messageURL);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Shared submit path for the on-screen button, the Apply menu item, itemAction and the
		/// "Yes" answer to the save prompt.
		/// </summary>
		private void ApplyButton_Click()
        {
			Control un										= screen.getControl(fieldIndexUN, containerIndex);
            string userName									= un.Text;
			Control pass									= screen.getControl(fieldIndexPass, containerIndex);
            string password									= pass.Text;

			if (false == checkIfNeededFieldAreFull(userName, password))
			{
				return;
			}

			setApplyButtonEnabled(false);
			setDefaultOptions();				// Prevents Apply Button from being repeatedly enabled during a user/pw login.
			// The controls disabled above are turned back on only by CommNotify, for a type-6
			// response while not authenticated, or by a later edit that makes the fields differ
			// from the snapshot.
			dataManager.addNewAuthRequest(userName, password, false);
		}

		/// <summary>
		/// Checks in order and stops at the first failure: if both fields are empty, one message
		/// names both labels; otherwise it names the missing one.
		/// </summary>
		private bool checkIfNeededFieldAreFull(string userName, string password)
		{
			if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
			{
				screen.setMessage(AmazeDictionary.get("MsgYouShouldFillNextFields")+ AmazeDictionary.get("un") + ", " + AmazeDictionary.get("pw"),
					0, null, new AmazeDataObject(AmazeDictionary.get("BOk"), 0), screenManagerId);
				return false;
			}
			if (string.IsNullOrEmpty(userName))
			{
				screen.setMessage(AmazeDictionary.get("MsgYouShouldFillNextFields") + AmazeDictionary.get("un"),
					0, null, new AmazeDataObject(AmazeDictionary.get("BOk"), 0), screenManagerId);
				return false;
			}
			if (string.IsNullOrEmpty(password))
			{
				screen.setMessage(AmazeDictionary.get("MsgYouShouldFillNextFields") + AmazeDictionary.get("pw"),
					0, null, new AmazeDataObject(AmazeDictionary.get("BOk"), 0), screenManagerId);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Receives a ParsedResponse with comm event notifications from the server.
		/// </summary>
		/// <param name="pr"></param>
		public override void CommNotify(ParsedResponse pr)
		{
			// Only a type-6 response that arrives while IsAuthenticated is not 1 re-enables the
			// controls and shows the message; every response is still passed to the base class.
			if(6 == pr.getType() && dataManager.IsAuthenticated != 1)
			{
				setApplyButtonEnabled(true);
				screen.setMessage(AmazeDictionary.get("MsgConfirmNotAuthenticated"), 0, null,
							new AmazeDataObject(AmazeDictionary.get("BOk"), MESSAGE_NOT_AUTHENTICATED_RESP_HANDLE_TYPE_COMM_NTFY), screenManagerId);
			}

			base.CommNotify(pr);
		}

		/// <summary>
		/// Does nothing until dataManager.userSettings is set.
		/// </summary>
		public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
			if (null != dataManager.userSettings)
			{
				com.renvavo.amaze.datatypes.UserSetttings userSettings = dataManager.userSettings;
				string userName = userSettings.UserName;
				screen.SetTextData(fieldIndexUN, userName, containerIndex);
				string password = userSettings.Password;
				screen.SetTextData(fieldIndexPass, password, containerIndex);

				// Remember what was saved in the settings so we can check if the input
				// text has changed.
				setDefaultOptions();
				// The fields now equal the new snapshot, so this disables Apply until the user
				// edits a field.
				setApplyButtonEnabled();
			}
		}

		private void setDefaultOptions()
		{
			defaultOptions									= new string [2];
			defaultOptions[0]								= screen.getItemContent(fieldIndexUN, containerIndex).getString();
			defaultOptions[1]								= screen.getItemContent(fieldIndexPass, containerIndex).getString();
		}

		private void menuItemApply_Click(object sender, EventArgs e)
		{
			ApplyButton_Click();
		}

		/**
		 * This Method is called when an item is selected on the screen
		 * (in the context of this LNScreenManager's screen).
		*/
		public override int itemAction(int indexControl)
		{
			base.itemAction(indexControl);

			if (fieldIndexApplyButton == indexControl)
			{
				ApplyButton_Click();
			}
			
			return indexControl;
		}

		public override void handleResponseFromMessage(int typeToHandle)
		{
			// When called from a non-UI thread, it re-invokes itself on the screen's thread with
			// the same code and returns, so the switch runs only once, on the UI thread.
			if (screen.InvokeRequired)
			{
				LNScreen.SetHandleResponseFromMessageCallback d	= new LNScreen.SetHandleResponseFromMessageCallback(handleResponseFromMessage);
				screen.Invoke(d, new object [] {typeToHandle});
				return;
			}

			switch (typeToHandle)
			{
				// "No" to the save prompt: goes back through the base handler, because this
				// class's override would ask again.
				case 112:
					base.menuItemBack_Click(null, null);
					break;
				// "Yes" to the save prompt: submits the fields as they are now.
				case 114:
					setApplyButtonEnabled(false);
					ApplyButton_Click();
					break;
				case MESSAGE_NOT_AUTHENTICATED_RESP_HANDLE_TYPE_COMM_NTFY:
					break;
				case 113:
					break;
				default:
					break;
			}

			// Let the parent handle the response as well.
			base.handleResponseFromMessage(typeToHandle);
		}

        /// <summary>
        /// Enables both the menu and button "apply" controls, based on whether
        /// the input user/password differ from the saved ones.
        /// </summary>
        private void setApplyButtonEnabled()
        {
			bool isEnabled									= isUsernameOrPasswordChanged();
			menuItemApply.Enabled							= isEnabled;
			screen.SetEnabledControl(fieldIndexApplyButton, isEnabled, containerIndex);
        }

		/// <summary>
		/// Forcibly enables or disables both the menu and button "apply" controls, disregarding input fields.
		/// </summary>
		/// <param name="isEnabled"></param>
		private void setApplyButtonEnabled(bool isEnabled)
		{
			menuItemApply.Enabled							= isEnabled;
			screen.SetEnabledControl(fieldIndexApplyButton, isEnabled, containerIndex);

			// Forcibly disable/enable "Create Account" button.  We show it conditionally based on the screen (login only, not password).
            if (fieldIndexCreateNewUser != -1)
            {
                screen.SetEnabledControl(fieldIndexCreateNewUser, isEnabled, containerIndex);
            }
		}
	}
}
