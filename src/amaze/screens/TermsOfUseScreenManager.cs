/*
 * Builds one of two terms screens, chosen by the screen id the manager was created with: the
 * normal terms of use, or a premium variant whose body text comes from the provisioning hash. Both
 * layouts place a body label in a private container that fills the client area below the title and
 * above a centred accept button. BuildBasicMenu follows the same split for its soft-key menu.
 * Accepting through the button, the menu item or itemAction either moves to the first-time
 * regional settings screen or sets isPremiumTermsOfUseAccepted on the data manager and goes back.
 */
#region using ...

using System;
using System.Windows.Forms;
using com.renvavo.util;
using System.Drawing;
using com.renvavo.amaze.engine;

#endregion

namespace com.renvavo.amaze.screens
{
    public class TermsOfUseScreenManager : LNScreenManager
    {
        /// <summary>
        /// Indices filled by build; setFocus and itemAction read the button index, so build has to
        /// run before either is used.
        /// </summary>
        private int fieldTermsOfUseButtonIndex = -1;
        private int fieldTermsOfUseLabelIndex = -1;
        /// <summary>
        /// This container is created directly from explicit properties in build, not through
        /// addContainer, and is reset to -1 at the start of every build.
        /// </summary>
        private int privateContainerIndex = -1;
        private MenuItem menuItemAccept;


	    /// <summary>Constructor.</summary>
	    /// <param name="f">MainFSM.</param> 
        public TermsOfUseScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) :
                base(f, currentScreenManagerId)
        {
		}

        public override LNScreen build()
        {
            // The content area starts 3 pixels below the point where the title ends.
            System.Drawing.Point location = new Point(0, this.screen.StartPointYTitleByClient + 3);    
            this.privateContainerIndex = -1;

            // The container takes the client height left below that start, minus room for the
            // button; for example, client height 300, start 33 and StandardButtonYOffset 40 give
            // 300 - (33 + 40) = 227.
            int heightShift = this.screen.getClientHeight() - (location.Y + LNScreen.StandardButtonYOffset);
            LnControlProperties containerProperties = new LnControlProperties("",((Control)this.screen).ClientSize.Width,heightShift,location);
            containerProperties.backColor = Theme.FORM_BACKGROUND_COLOR;

            this.screen.SuspendLayout();
            this.privateContainerIndex  = this.screen.addContainer(containerProperties);
            
            Point locationInContainer = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);

            // Any screen id other than SCREEN_TERMS_OF_USE takes the premium branch.
            if (this.getScreenManagerId() == MainFSM.SCREENS.SCREEN_TERMS_OF_USE)
            {
                screen.Name = AmazeDictionary.get("TermsOfUseTitle");

                this.fieldTermsOfUseLabelIndex = this.screen.addLabel(AmazeDictionary.get("TermsOfUseBody"), locationInContainer, LNScreen.ControlSizeType.Maximize_X, this.privateContainerIndex);
                location.X = LNScreen.StandardControlXStart;
                // Adding the container height puts the button directly under the container, at Y
                // 33 + 227 = 260 in the example above.
                location.Y += heightShift;

                // The button is added to the screen itself, not to the private container, which is
                // why setFocus looks it up without a container index.
                this.fieldTermsOfUseButtonIndex = this.screen.addButton(AmazeDictionary.get("TermsOfUseButton"), location, LNScreen.ControlSizeType.Centre_X, new System.EventHandler(this.termsOfUseButton_Click));
            }
            else  // SCREEN_TERMS_OF_USE_PREMIUM
            {
                screen.Name = AmazeDictionary.get("TermsOfUseTitleForPremiumBySms");

                System.Collections.Hashtable provisionSmsData = this.dataManager.getProvisionPremiumHash();
                // The premium body text is read from the provisioning hash under the
                // subscribe_sms_message key instead of from the dictionary.
                String msg = StringUtils.getStringFromHash(provisionSmsData, "subscribe_sms_message", true);

                this.fieldTermsOfUseLabelIndex = this.screen.addLabel(msg, locationInContainer, LNScreen.ControlSizeType.Maximize_X, this.privateContainerIndex);
                location.X = LNScreen.StandardControlXStart;
                location.Y += heightShift;

                this.fieldTermsOfUseButtonIndex = this.screen.addButton(AmazeDictionary.get("AcceptTermsOfUseButton"), location, LNScreen.ControlSizeType.Centre_X, new System.EventHandler(this.termsOfUseButton_Click));
            }
            // The accept button is recorded on the screen as its next button.
            this.screen.nextButtonIndex = this.fieldTermsOfUseButtonIndex;
            // The title is copied from the Name set by whichever branch ran.
            this.screen.Title = this.screen.Name;
            this.BuildBasicMenu();

            base.build();
            this.screen.ResumeLayout(false);
            return this.screen;
        }


        public override void BuildBasicMenu()
        {
            // The whole menu is created only when none exists, so later calls keep the first menu
            // and its handlers.
            if (this.mainMenu1 == null)
            {
                this.mainMenu1 = new MainMenu();
                this.menuItemExitOrBack = new MenuItem();
                this.menuItemAccept = new MenuItem();
                // The normal screen gets two top-level items, accept and exit; the premium screen
                // gets back at top level, with accept and a main-menu item nested under a menu
                // entry.
                if (this.getScreenManagerId() == MainFSM.SCREENS.SCREEN_TERMS_OF_USE)
                {
                    this.menuItemExitOrBack.Text = AmazeDictionary.get("MExit");
                    this.menuItemExitOrBack.Click += new System.EventHandler(this.menuItemExit_Click);

                    this.menuItemAccept.Text = AmazeDictionary.get("TermsOfUseButton");
                    this.menuItemAccept.Click += new System.EventHandler(this.termsOfUseButton_Click);

                    this.mainMenu1.MenuItems.Add(this.menuItemAccept);
                    this.mainMenu1.MenuItems.Add(this.menuItemExitOrBack);
                }
                else
                {
                    this.menuItemExitOrBack.Text = AmazeDictionary.get("BBack");
                    this.menuItemExitOrBack.Click += new System.EventHandler(this.menuItemBackClose_Click);

                    this.menuItemAccept.Text = AmazeDictionary.get("TermsOfUseButton");
                    this.menuItemAccept.Click += new System.EventHandler(this.termsOfUseButton_Click);

                    this.menuItemMainMenuScr = new MenuItem();
                    this.menuItemMainMenuScr.Text = AmazeDictionary.get("MMain");
                    this.menuItemMainMenuScr.Click += new System.EventHandler(this.menuItemMainMenuScr_Click);

                    this.menuItemMenu = new MenuItem();
                    this.menuItemMenu.Text = AmazeDictionary.get("BMenu");
                    this.menuItemMenu.MenuItems.Add(this.menuItemAccept);
                    this.menuItemMenu.MenuItems.Add(this.menuItemMainMenuScr);

                    this.mainMenu1.MenuItems.Add(this.menuItemMenu);
                    this.mainMenu1.MenuItems.Add(this.menuItemExitOrBack);
                }
                
                screen.Menu = this.mainMenu1;
            }
        }


        public override int itemAction(int indexControl)
        {
            base.itemAction(indexControl);
            // Only the accept button's index triggers acceptance; every index is still passed to
            // the base first and returned unchanged.
            if (indexControl == fieldTermsOfUseButtonIndex)
            {
                termsOfUseButton_Click(null,null);
            }

            return indexControl;
        }


        private void termsOfUseButton_Click(object sender, System.EventArgs e)
        {
            // The base action runs first, also when this handler is called from itemAction with
            // null arguments.
            base.itemAction(sender,e);
            if (this.getScreenManagerId() == MainFSM.SCREENS.SCREEN_TERMS_OF_USE)
            {
                screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_REGIONAL_SETTINGS_FIRST_TIME);
            }
            else
            {
                // The flag is set before going back, so code that runs after the back step sees
                // the terms as accepted.
                this.dataManager.isPremiumTermsOfUseAccepted = true;

                this.menuItemBackClose_Click(null, null);
            }
        }


        public override void setFocus()
        {
            // The button lives directly on the screen, so it is found without a container index.
            screen.getControl(fieldTermsOfUseButtonIndex).Focus();
        }
    }
}
