/*
 * Runs a two-step registration screen. build shows an explanatory label and one button; the label
 * text depends on whether dataManager.Functionality is NO_FUNCTIONALITY. The first press, by click
 * or by itemAction, rebuilds the screen to show usage terms with a new apply button. The second
 * press disables that button, shows a wait message and queues a provisioning request. CommNotify
 * then handles the type 7 response. It either shows an error whose only button exits the
 * application, or switches to SCREENS.NOTHING.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.infra.ui;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.dataitems;

namespace com.renvavo.amaze.screens
{
    public class OrangeLoginScreenManager : LNScreenManager
    {
        /// <summary>
        /// Index of whichever button is current; updateScreenToUsageTerms replaces it so itemAction
        /// and setFocus follow the new button.
        /// </summary>
        private int fieldIndexRegisterButton = -1;
        private int fieldIndexText = -1;
        private MenuItem menuItemApply;
        private MenuItem menuItemExit;
        private int privateContainerIndex = -1;
        /// <summary>
        /// Starts false; the first press sets it and nothing in this class clears it, so every
        /// later press sends a request.
        /// </summary>
        private bool isSendProvisionRequest;

        public OrangeLoginScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId)
			: base(f, currentScreenManagerId)
		{
		}

        public override LNScreen build()
        {
            // The container spans from 3 pixels below the title down to one standard control
            // height above the client bottom, and the button fills that strip. For example, with
            // client height 300, title start 20 and control height 30, pos.Y is 23, the container
            // is 247 high and the button goes at Y 270.
            Point pos = new Point(0, screen.StartPointYTitleByClient + 3);
            this.screen.Name = AmazeDictionary.get("TLogin");
            this.screen.Title = this.screen.Name;

            int containerHeight = this.screen.getClientHeight() - (pos.Y + LNScreen.StandardControlHeight);
            LnControlProperties props = new LnControlProperties("", screen.ClientSize.Width, containerHeight, pos);
            props.backColor = Theme.FORM_BACKGROUND_COLOR;

            screen.SuspendLayout();
            privateContainerIndex = this.screen.addContainer(props);

            Point labelPos = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
            string sLabel;
            if (dataManager.Functionality == (int)DataManager.FUNC_KIND.NO_FUNCTIONALITY)
            {// display register label
                sLabel = AmazeDictionary.get("YouAreNotRegToTbt");
            }
            else
            {// display recover label
                sLabel = AmazeDictionary.get("MRegTBT");
            }
            this.fieldIndexText = screen.addLabel(sLabel, labelPos, LNScreen.ControlSizeType.Maximize_X, privateContainerIndex);

            pos.X = LNScreen.StandardControlXStart;
            pos.Y += containerHeight;
            fieldIndexRegisterButton = screen.addButton(AmazeDictionary.get("MTBTReg"), pos, LNScreen.ControlSizeType.Centre_X, new EventHandler(this.ApplyButton_Click));
            screen.nextButtonIndex = fieldIndexRegisterButton;

            this.BuildBasicMenu();

            base.build();
            screen.ResumeLayout(false);
            return screen;
        }

        /// <summary>
        /// The menu is built only once; later calls keep the existing menu, which holds only Exit.
        /// </summary>
        public override void BuildBasicMenu()
        {
            // Menu
            if (mainMenu1 == null)
            {
                this.mainMenu1 = new MainMenu();

                menuItemExit = new MenuItem();
                menuItemExit.Text = AmazeDictionary.get("MExit");
                menuItemExit.Click += new EventHandler(this.menuItemExit_Click);
                this.mainMenu1.MenuItems.Add(menuItemExit);
                screen.Menu = mainMenu1;
            }
        }

        /// <summary>
        /// Button click path: the base class handles the event first, then the shared two-step
        /// logic runs.
        /// </summary>
        private void ApplyButton_Click(Object sender, EventArgs e)
        {
            base.itemAction(sender, e);
            ApplyButton_Click();
        }

        private void ApplyButton_Click()
        {
            if (this.isSendProvisionRequest)
            {// registration wanted => in order to not be blocked, prepare tbt to receive registration
                // Disabling the button stops further clicks from queuing another request while the
                // wait message shows.
                this.screen.SetEnabledControl(fieldIndexRegisterButton, false, Consts.NO_CONTAINER_INDEX);

                // Display second wait message
                const int timerWaitMinutesRegTbt = 10;
                // The constant named in minutes is passed as 10 alongside the other message
                // settings.
                screen.setMessage(AmazeDictionary.get("MsgWaitRegTBT"), 1, timerWaitMinutesRegTbt, MainFSM.SCREENS.ALL_SCREENS, false);

                // add a request to ask assets registration and data change
                if (this.dataManager.Functionality == (int)DataManager.FUNC_KIND.NO_FUNCTIONALITY)
                {
                    this.dataManager.addProvisioningRequest(2);
                }
                else
                {
                    this.dataManager.addProvisioningRequest(1);
                }
            }
            else
            {
                // display Usage Terms
                this.isSendProvisionRequest = true;
                this.updateScreenToUsageTerms();
            }

        }

        public override void CommNotify(ParsedResponse parsedResponse)
		{
			if (parsedResponse.getType() == 7)
			{
                // Only type 7 is handled here. If the error has no description, a generic text is
                // followed by the major and minor codes, such as major 3 and minor 12 giving "...
                // 3:12". Both error forms give a single OK button with the EXIT_APP action.
                if (parsedResponse.getError() != null)
				{
                    string strError = parsedResponse.getError().getDescription();
                    if (string.IsNullOrEmpty(strError))
                    {
                        this.screen.setMessage(AmazeDictionary.get("ProvisionError") + " " + parsedResponse.getError().getMajor() + ":" + parsedResponse.getError().getMinor(),
                                                (int)LNScreen.MSG_TYPE.ERROR,
                                                (AmazeDataObject)null, new AmazeDataObject(AmazeDictionary.get("BOk"), (int)LNScreen.MSG_ACTION.EXIT_APP), this.screenManagerId);
                    }
                    else
                    {
                        this.screen.setMessage(strError,
                                               (int)LNScreen.MSG_TYPE.ERROR,
                                               (AmazeDataObject)null, new AmazeDataObject(AmazeDictionary.get("BOk"), (int)LNScreen.MSG_ACTION.EXIT_APP), this.screenManagerId);
                    }
				}
				else
				{
					this.mainForm.switchScreen(MainFSM.SCREENS.NOTHING);

				}
			}
			// The base class sees every response, including type 7, after this handling.
			base.CommNotify(parsedResponse);
		}

        /// <summary>
        /// Empty override, so the base UpdateNotify behaviour does not run for this screen.
        /// </summary>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            // On ne fait rien
        }

        private void menuItemApply_Click(object sender, EventArgs e)
        {
            this.ApplyButton_Click();
        }

        /// <summary>
        /// Index-based path: after the base handling, a match with the current register button runs
        /// the same logic as a click. The index is returned unchanged.
        /// </summary>
        public override int itemAction(int indexControl)
        {
            base.itemAction(indexControl);
            if (indexControl == this.fieldIndexRegisterButton)
            {
                this.ApplyButton_Click();
            }
            return indexControl;
        }

        /// <summary>
        /// Rebuilds the screen in place with the same container geometry as build. It clears the
        /// old controls and resets the container index before adding a new one. The new label and
        /// button indices overwrite the fields, so later itemAction calls match the apply button.
        /// </summary>
        private void updateScreenToUsageTerms()
        {
            Point pos = new Point(0, screen.StartPointYTitleByClient + 3);
            screen.clearControls(false);
            privateContainerIndex = -1;
            int containerHeight = this.screen.getClientHeight() - (pos.Y + LNScreen.StandardControlHeight);
            LnControlProperties props = new LnControlProperties("", screen.ClientSize.Width, containerHeight, pos);
            props.backColor = Theme.FORM_BACKGROUND_COLOR;

            screen.SuspendLayout();
            privateContainerIndex = this.screen.addContainer(props);

            // title
            this.screen.Title = AmazeDictionary.get("TUsageTerms");
            this.screen.addTitle();

            // display label
            Point labelPos = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
            fieldIndexText = screen.addLabel(AmazeDictionary.get("UsageTerms"), labelPos, LNScreen.ControlSizeType.Maximize_X, privateContainerIndex);
            Control ctrlUsageTerms = screen.getControl(fieldIndexText, privateContainerIndex);
            ctrlUsageTerms.TabStop = true; // to be able to scroll label content

            // display Apply button
            pos.X = LNScreen.StandardControlXStart;
            pos.Y += containerHeight;
            this.fieldIndexRegisterButton = screen.addButton(AmazeDictionary.get("UsageTermsApply"), pos, LNScreen.ControlSizeType.Centre_X, new EventHandler(this.ApplyButton_Click));
            screen.insertInitialComponents();
            screen.nextButtonIndex = fieldIndexRegisterButton;

            // Focus moves to the new apply button.
            this.setFocus();
        }

        public override void setFocus()
        {
            // Requires fieldIndexRegisterButton to have been set by build or
            // updateScreenToUsageTerms; before that it is -1.
            this.screen.getControl(fieldIndexRegisterButton).Focus();
        }
    }
}
