/*
 * Shows the tools menu: an optional premium item followed by settings, GPS scan, tell-a-friend and
 * help items, stacked in one container. addMenuItems lays out the items and stores each control
 * index in fieldIndex, leaving the premium slot at -1 when its provisioning conditions fail.
 * Clicks are mapped back to an index, and itemAction dispatches to the matching handler. On
 * activation, and on a comm response of type 47, setControlsVisibilityAndLocation recomputes the
 * premium condition. When it disagrees with whether the premium item is shown, all items are
 * removed and laid out again from the top.
 */
#region using ...

using System;
using System.Windows.Forms;
using com.renvavo.infra.ui;
using com.renvavo.amaze.engine;
using System.Drawing;
using com.renvavo.amaze.uiitems;

#endregion

namespace com.renvavo.amaze.screens
{
    public class ToolsMenuScreenManager : LNScreenManager
    {
        /// <summary>
        /// Slot positions inside fieldIndex; the order on screen comes from the order of calls in
        /// addMenuItems, not from these values.
        /// </summary>
        private const int BUTTON_PREMIUM = 0;
        private const int BUTTON_TOOLS_SETTINGS = 1;
        private const int BUTTON_TOOLS_GPS_SCAN = 2;
        private const int BUTTON_TELL_A_FRIEND = 3;
        private const int BUTTON_TOOLS_HELP = 4;

        private const int NUM_OF_BUTTONS = 5;

        /// <summary>
        /// -1 in a slot means no control exists for it, and the premium slot can stay -1 after a
        /// build.
        /// </summary>
        private int[] fieldIndex;


        /// <summary>Constructor.</summary>
        /// <param name="f">MainFSM.</param> 
        public ToolsMenuScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) :
                base(f, currentScreenManagerId)
        {
        }


        private void addMenuItems()
        {
            Point locationOffSetWithinContainer = new Point(0, 0);
            LnSelectedLabel temp;

            // Counters are pre-incremented from the container index, so when the premium item is
            // skipped, settings gets containerIndex + 1 and every later item is one lower than
            // when premium is shown.
            int fieldCounter = containerIndex;
            int containerWidth = screen.getControl(containerIndex).ClientSize.Width;

            System.Collections.Hashtable provisionPremiumHash = dataManager.getProvisionPremiumHash();
            // The premium item needs a non-null provisioning hash, provisioning entry 78 present,
            // and either the subscribe/unsubscribe conditions or a premium or provisioning
            // message.
            bool isPremiumConditions = provisionPremiumHash != null && dataManager.isProvisionDataInHash(78) && 
                (dataManager.isSubscribeUnsubscribeButtonsConditionsExist() || dataManager.isMessageInPremiumOrProvision());

            // Reset here because this method also runs when items are rebuilt, so an index from an
            // earlier layout cannot remain in the slot.
            this.fieldIndex[BUTTON_PREMIUM] = -1;
            if (isPremiumConditions != false)
            {
                this.fieldIndex[BUTTON_PREMIUM] = screen.addMenuItemWithIconToContainer(
                                                                                        containerIndex, 
                                                                                        AmazeDictionary.get("AmazePremium"), 
                                                                                        containerWidth, 
                                                                                        locationOffSetWithinContainer, 
                                                                                        @"menu\myAccount.png", 
                                                                                        ++fieldCounter, 
                                                                                        new System.EventHandler(this.Button_Click));
                temp = (LnSelectedLabel)screen.getControl(this.fieldIndex[BUTTON_PREMIUM], containerIndex);
                // The offset moves only when the premium item was added, so settings starts at Y 0
                // when premium is absent.
                locationOffSetWithinContainer.Y += temp.Size.Height;
            }

            this.fieldIndex[BUTTON_TOOLS_SETTINGS] = screen.addMenuItemWithIconToContainer(
                                                                                            containerIndex,
                                                                                            AmazeDictionary.get("Settings"),
                                                                                            containerWidth,
                                                                                            locationOffSetWithinContainer,
                                                                                            @"menu\settings.png",
                                                                                            ++fieldCounter,
                                                                                            new System.EventHandler(this.Button_Click));
            temp = (LnSelectedLabel)screen.getControl(this.fieldIndex[BUTTON_TOOLS_SETTINGS], containerIndex);
            // Each following item starts where the previous one ends; with 40-pixel items and
            // premium shown, settings, GPS scan, tell-a-friend and help sit at 40, 80, 120 and
            // 160.
            locationOffSetWithinContainer.Y += temp.Size.Height;


            this.fieldIndex[BUTTON_TOOLS_GPS_SCAN] = screen.addMenuItemWithIconToContainer(
                                                                                            containerIndex,
                                                                                            AmazeDictionary.get("BTSearch"),
                                                                                            containerWidth,
                                                                                            locationOffSetWithinContainer,
                                                                                            @"menu\gpsScan.png",
                                                                                            ++fieldCounter,
                                                                                            new System.EventHandler(this.Button_Click));
            temp = (LnSelectedLabel)screen.getControl(this.fieldIndex[BUTTON_TOOLS_GPS_SCAN], containerIndex);
            locationOffSetWithinContainer.Y += temp.Size.Height;


            this.fieldIndex[BUTTON_TELL_A_FRIEND] = screen.addMenuItemWithIconToContainer(
                                                                                            containerIndex,
                                                                                            AmazeDictionary.get("TSms"),
                                                                                            containerWidth,
                                                                                            locationOffSetWithinContainer,
                                                                                            @"menu\tellAfriend.png",
                                                                                            ++fieldCounter,
                                                                                            new System.EventHandler(this.Button_Click));
            temp = (LnSelectedLabel)screen.getControl(this.fieldIndex[BUTTON_TELL_A_FRIEND], containerIndex);
            locationOffSetWithinContainer.Y += temp.Size.Height;


            // Help is placed last, so the offset is not advanced after it.
            this.fieldIndex[BUTTON_TOOLS_HELP] = screen.addMenuItemWithIconToContainer(
                                                                                            containerIndex,
                                                                                            AmazeDictionary.get("THlp"),
                                                                                            containerWidth,
                                                                                            locationOffSetWithinContainer,
                                                                                            @"menu\help.png",
                                                                                            ++fieldCounter,
                                                                                            new System.EventHandler(this.Button_Click));


            // set resultLabel width to fix text wrapping
            ((LnContainer)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults();

            return;
        }


        public override LNScreen build()
        {
            // A fresh array is made on each build, and every slot starts at -1 before addMenuItems
            // fills it.
            this.fieldIndex = new int[NUM_OF_BUTTONS];
            for (int index = 0; index < this.fieldIndex.Length; index++)
            {
                this.fieldIndex[index] = -1;
            }

            this.screen.SuspendLayout();
            screen.Title = AmazeDictionary.get("TTools");
            screen.Name = screen.Title;

            // The container has to exist before addMenuItems reads its width and adds items to it.
            this.addContainer();

            this.addMenuItems();
            
            this.buildFullMenu(false);

            base.build();
            this.screen.ResumeLayout(false);
            return this.screen;
        }


        private void Button_Click(object sender, System.EventArgs e)
        {
            // Clicks are turned into container indices so they share the dispatch in itemAction.
            itemAction(screen.getIndexOf((Control)sender, containerIndex));
        }



        // Thread operation:
        delegate void SetLocationControlCallback(Control control, int x, int y);

        /// <summary>
        /// Moves a control, switching to the screen's UI thread when needed; a null control is
        /// ignored.
        /// </summary>
        public void SetLocation(Control control, int x, int y)
        {
            if (control == null)
            {
                return;
            }

            if (control.InvokeRequired)
            {
                SetLocationControlCallback d = new SetLocationControlCallback(SetLocation);
                // Control.Invoke runs the same method again on the UI thread and waits for it;
                // there InvokeRequired is false, so the location is set.
                this.screen.Invoke(d, new object[] { control, x, y });
            }
            else
            {
                control.Location = new Point(x, y);
            }
        }


        /// <summary>Rebuilds the menu items when the premium conditions have changed</summary>
        private void setControlsVisibilityAndLocation()
        {
            bool premiumCondition;
            System.Collections.Hashtable provisionPremiumHash = dataManager.getProvisionPremiumHash();
            // This condition checks the subscribe/unsubscribe conditions but not
            // isMessageInPremiumOrProvision, which addMenuItems also accepts.
            premiumCondition = provisionPremiumHash != null && dataManager.isProvisionDataInHash(78) && dataManager.isSubscribeUnsubscribeButtonsConditionsExist();

            // Rebuilds only when the shown state and the condition disagree: no premium item with
            // the condition true, or a premium item with the condition false; otherwise nothing
            // changes.
            if ((this.fieldIndex[BUTTON_PREMIUM] == -1 && premiumCondition != false) || (this.fieldIndex[BUTTON_PREMIUM] != -1 && !premiumCondition)) 
            {
                LnContainer container = (LnContainer)screen.getControl(containerIndex);
                Control tempControl = screen.getControl(fieldIndex[BUTTON_TOOLS_HELP], containerIndex);
                // Items are taken out of the container's Controls collection one by one, from help
                // up to premium.
                container.Controls.Remove(tempControl);
                tempControl = screen.getControl(fieldIndex[BUTTON_TELL_A_FRIEND], containerIndex);
                container.Controls.Remove(tempControl);
                // GPS scan and premium are removed only when their slot holds an index; the other
                // items are expected to be present.
                if (fieldIndex[BUTTON_TOOLS_GPS_SCAN] != -1)
                {
                    tempControl = screen.getControl(fieldIndex[BUTTON_TOOLS_GPS_SCAN], containerIndex);
                    container.Controls.Remove(tempControl);
                }
                tempControl = screen.getControl(fieldIndex[BUTTON_TOOLS_SETTINGS], containerIndex);
                container.Controls.Remove(tempControl);
                if (fieldIndex[BUTTON_PREMIUM] != -1)
                {
                    tempControl = screen.getControl(fieldIndex[BUTTON_PREMIUM], containerIndex);
                    container.Controls.Remove(tempControl);
                }

                
                // Lays the items out again from Y 0, reassigning every slot, including the premium
                // slot.
                addMenuItems();
            }

        }


        public override void ActivateScreen()
        {
            // Premium visibility is brought up to date before base.ActivateScreen runs.
            setControlsVisibilityAndLocation();

            base.ActivateScreen();
        }


        public override int itemAction(int indexControl)
        {
            // Every index goes to the base first; settings, GPS scan, tell-a-friend and premium
            // call base handlers with null arguments, while help switches straight to the help
            // menu screen.
            base.itemAction(indexControl);
            if(indexControl == fieldIndex[BUTTON_TOOLS_SETTINGS])                                       
            {
                this.menuItemToolsSettings_Click(null,null);
            }
            else if(indexControl == fieldIndex[BUTTON_TOOLS_GPS_SCAN])
            {
                this.menuItemToolsGpsScan_Click(null,null);
            }
            else if(indexControl == fieldIndex[BUTTON_TELL_A_FRIEND])
            {
                this.menuItemTellFriend_Click(null,null);
            }
            else if (indexControl == fieldIndex[BUTTON_PREMIUM])
            {
                this.menuItemPremium_Click(null, null);
            }
            else if (indexControl == fieldIndex[BUTTON_TOOLS_HELP])
            {
                this.screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_HELP_MENU);
            }

            return indexControl;
        }

        public override void CommNotify(ParsedResponse pr)
        {
            // Only responses of type 47 cause the premium item to be checked again; every response
            // is then passed on to the base.
            if (pr.getType() == 47)
            {
                this.setControlsVisibilityAndLocation();
            }

            base.CommNotify(pr); 
        }
    }
}
