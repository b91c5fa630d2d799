/*
 * Shows the outcome of a route calculation: an error message, a one-time navigation disclaimer
 * behind a Continue soft key, or a direct switch to the route screen. CommNotify handles only
 * route responses, saves a message/title pair as screen data and calls UpdateNotify. UpdateNotify
 * consumes that data, clears it, adds the message label and picks the soft-key set. When no data
 * is waiting, UpdateNotify sets showAdvertisement, and the next ActivateScreen shows an
 * advertisement once. setMenuContinue and setMenuBasic switch to the screen's UI thread before
 * changing menus and use continueMenuShown to tell which set is active.
 */
using System.Windows.Forms;
using System.Drawing;

using com.renvavo.amaze.uiitems;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.screens
{
    class HelpRouteScreenManager : LNScreenManager
    {
        /// <summary>
        /// Responses of any other type return from CommNotify before reaching the base call.
        /// </summary>
        private const int ROUTE_RESPONSE_TYPE = 20;
        /// <summary>
        /// Passed to isFunctionalitySupported, and the result is compared with FUNC_UNDEFINED to
        /// decide whether to take focus.
        /// </summary>
        private const int FUNC_UPGRADE_TO_STANDARD = 2010000;
        private const int FUNC_UNDEFINED = -1;

        /// <summary>
        /// Holds the index addLabel returned for the message label.
        /// </summary>
        private int iLabelIndex;
        /// <summary>
        /// Set when UpdateNotify finds no saved data; ActivateScreen clears it, so the
        /// advertisement appears at most once per set.
        /// </summary>
        private bool showAdvertisement;
        /// <summary>
        /// True while Continue has replaced the Menu and Back keys; setMenuBasic rebuilds the basic
        /// menu only when it is true.
        /// </summary>
        private bool continueMenuShown;

        public HelpRouteScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base(f, currentScreenManagerId) {}

        public override LNScreen build()
        {
            // The title starts empty; UpdateNotify fills it from the saved data.
            screen.Name = "";
            screen.Title = screen.Name;
            screen.SuspendLayout();
            addContainer();
            BuildBasicMenu();
            screen.build(true);
            screen.ResumeLayout(false);
            return screen;
        }

        public override void BuildBasicMenu()
        {
            // The null check builds the menu only once; setMenuBasic sets mainMenu1 to null to
            // force a fresh build.
            if (mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();

                // Create strings from dictionary
                menuItemMenu = new MenuItem();
                menuItemMenu.Text = AmazeDictionary.get(AmazeDictionary.TextType.BMenu);
                menuItemMainMenuScr = new MenuItem();
                menuItemMainMenuScr.Text = AmazeDictionary.get(AmazeDictionary.Titles.MMain);
                menuItemMainMenuScr.Click += new System.EventHandler(menuItemMainMenuScr_Click);

                // Menu opens a submenu whose only entry goes to the main menu screen.
                menuItemMenu.MenuItems.Add(menuItemMainMenuScr);

                menuItemBack = new MenuItem();
                menuItemBack.Text = AmazeDictionary.get(AmazeDictionary.TextType.BBack);
                menuItemBack.Click += new System.EventHandler(menuItemBack_Click);

                screen.SetSoftKeyMenu(mainMenu1, menuItemMenu, menuItemBack);
                screen.Menu = mainMenu1;
            }

        }

        /// <summary>
        /// Takes no parameters, so both setMenuContinue and setMenuBasic can use it to re-invoke
        /// themselves.
        /// </summary>
        private delegate void SetMenuContinueCallback();
        
        private void setMenuContinue()
        {
            // Menus must be changed on the screen's thread; a call from another thread is sent
            // there through Invoke and then returns.
            if (screen.InvokeRequired)
            {
                SetMenuContinueCallback d = new SetMenuContinueCallback(setMenuContinue);
                screen.Invoke(d);
                return;
            }
            // Menu and Back are removed, and only the new Continue item is added to mainMenu1.
            menuItemMenu.MenuItems.Clear();
            mainMenu1.MenuItems.Remove(menuItemBack);
            mainMenu1.MenuItems.Remove(menuItemMenu);

            menuItemMenu = new MenuItem();
            menuItemMenu.Text = AmazeDictionary.get(AmazeDictionary.TextType.BCont);            
            menuItemMenu.Click += new System.EventHandler(menuItemCont_Click);
            
            mainMenu1.MenuItems.Add(menuItemMenu);
            continueMenuShown = true;
        }

        private void setMenuBasic()
        {
            if (screen.InvokeRequired)
            {
                screen.Invoke(new SetMenuContinueCallback(setMenuBasic));
                return;
            }
            // Does nothing unless Continue is showing, so repeated error updates do not rebuild
            // the menu.
            if (!continueMenuShown) return;
            continueMenuShown = false;
            // Clearing mainMenu1 lets BuildBasicMenu get past its null check and create new Menu
            // and Back items.
            mainMenu1 = null;
            BuildBasicMenu();
        }

        public void menuItemCont_Click(object sender, System.EventArgs e)
        {

            // Follows the same steps as the no-disclaimer branch of CommNotify.
            startNavigation();
            dataManager.getMap().changeScale(Map.DEFAULT_MAP_ROUTE_SCALE, 0);
            mainForm.switchScreen(dataManager.userSettings.DefaultRouteScreen);
        }

        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            showAdvertisement = false;
            screenManagerId = screenID;
            // The payload is an object array: [0] is the message and [1] is the title.
            if (dataManager.getScreenMangerData(screenManagerId) != null)
            {
                // Update screen according to event data
                object[] updateScreenData = (object[]) dataManager.getScreenMangerData(screenManagerId);
                // Clearing the data right after reading it means each saved payload is shown only
                // once.
                dataManager.saveScreenData(screenManagerId, null);
                string message = (string) updateScreenData[0];
                string title = (string) updateScreenData[1];
                screen.UpdateTitle(title);
                Point point = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
                
                iLabelIndex = screen.addLabel(message, point, LNScreen.ControlSizeType.Maximize_X, containerIndex);
                // Only the disclaimer variant swaps in the Continue key. The error variant has
                // Menu and Back.
                if (screenManagerId == MainFSM.SCREENS.SCREEN_HELP_ROUTE_DISCLAIMER) setMenuContinue();
                else setMenuBasic();
            }
            else
            {
                // With no payload, the screen only queues an advertisement for the next
                // activation.
                showAdvertisement = true;
            }
        }

        public override void CommNotify(ParsedResponse response)
        {
            if (response.getType() != ROUTE_RESPONSE_TYPE)
                return;

            LLPError err = response.getError();
            if(err != null)
            {
                // An empty error description falls back to the RouteNotFound text, and the title
                // is left empty.
                string descr = err.getDescription();
                if(string.IsNullOrEmpty(descr))
                {
                    descr = AmazeDictionary.get(AmazeDictionary.Titles.RouteNotFound);
                }
                dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_HELP_ROUTE, new object[] { descr, "" });
                UpdateNotify(MainFSM.SCREENS.SCREEN_HELP_ROUTE);
                // Takes focus only when the functionality check returns FUNC_UNDEFINED or no
                // advertisement has been exposed; otherwise focus is left alone.
                if (dataManager.isFunctionalitySupported(FUNC_UPGRADE_TO_STANDARD) == FUNC_UNDEFINED || dataManager.getAdvertisementManager().getExposedAdvertisementsCounter() <= 0)
                    setFocus();
                notifyToCheckAdvertisementHideCondition();
            }
            else if( (dataManager.userSettings.isDisclaimerNeedToShow()) && !dataManager.IsDemo)
            {
                // The shown flag is updated before the disclaimer is displayed; demo runs skip
                // this branch entirely.
                dataManager.userSettings.disclaimerHadBeenShown();
                dataManager.saveScreenData(MainFSM.SCREENS.SCREEN_HELP_ROUTE_DISCLAIMER, new object[] { AmazeDictionary.get(AmazeDictionary.Titles.ConfirmNav), AmazeDictionary.get(AmazeDictionary.Titles.TMsg) });
                UpdateNotify(MainFSM.SCREENS.SCREEN_HELP_ROUTE_DISCLAIMER);
                if (dataManager.isFunctionalitySupported(FUNC_UPGRADE_TO_STANDARD) == FUNC_UNDEFINED || dataManager.getAdvertisementManager().getExposedAdvertisementsCounter() <= 0)
                    setFocus();
                notifyToCheckAdvertisementHideCondition();
            }
            else
            {
                // With no error and no disclaimer, navigation starts right away and the screen
                // switches to the user's default route screen.
                startNavigation();
                dataManager.getMap().changeScale(Map.DEFAULT_MAP_ROUTE_SCALE, 0);
                notifyToCheckAdvertisementHideCondition();
                mainForm.switchScreen(dataManager.userSettings.DefaultRouteScreen);
            }
            // Reached for every route response, after whichever branch ran.
            base.CommNotify(response);
        }

        private void startNavigation()
        {
            // In demo mode the demo route is started before turn-by-turn.
            if (dataManager.IsDemo)
            {
                // if demo route was calculated then we need to start it now
                dataManager.startDemoRoute();
            }
            dataManager.startTbt();
        }
        public override void ActivateScreen()
        {
            if (showAdvertisement)
            {
                // Cleared before showing, so a later activation does not repeat the advertisement.
                showAdvertisement = false;
                dataManager.getAdvertisementManager().showAdvertiseMessage(Consts.MESSAGE_VERTICAL_ALIGN.BOTTOM, false, this.screenManagerId);
            }
            base.ActivateScreen();
        }
    }
}
