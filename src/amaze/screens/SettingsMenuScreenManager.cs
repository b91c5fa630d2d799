/*
 * Shows a settings menu of three icon items, for regional, route and general settings, stacked top
 * to bottom in one container. build records the control index of each item in fieldIndex. A click
 * maps the clicked control back to its index, and itemAction compares that index with the stored
 * ones to call the matching settings handler of the base class. fieldIndex is recreated on every
 * build, so indices from an earlier build are not kept.
 */
#region using ...

using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.util;
using System.Drawing;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;
#endregion

namespace com.renvavo.amaze.screens
{
    public class SettingsMenuScreenManager : LNScreenManager
    {
        /// <summary>
        /// Slot positions inside fieldIndex, not control indices; NUM_OF_BUTTONS sizes the array
        /// and must cover the highest slot.
        /// </summary>
        private const int BUTTON_REGIONAL_SETTINGS = 0;
        private const int BUTTON_ROUTE_SETTINGS = 1;
        private const int BUTTON_GENERAL_SETTINGS = 2;

        private const int NUM_OF_BUTTONS = 3;

        /// <summary>
        /// Maps each slot constant to the control index returned by the screen; -1 means the item
        /// has not been added.
        /// </summary>
        private int[] fieldIndex;


        /// <summary>Constructor.</summary>
        /// <param name="f">MainFSM.</param> 
        public SettingsMenuScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) :
                base(f, currentScreenManagerId)
        {
        }

        public override LNScreen build()
        {
            // Starting every slot at -1 means a slot that never gets filled cannot match a real
            // control index in itemAction.
            this.fieldIndex = new int[NUM_OF_BUTTONS];
            for (int index = 0; index < this.fieldIndex.Length; index++)
            {
                this.fieldIndex[index] = -1;
            }

            this.screen.SuspendLayout();
            screen.Title = AmazeDictionary.get("Settings");
            screen.Name = screen.Title;
            addContainer();

            Point locationOffSetWithinContainer = new Point(0, 0);
            LnSelectedLabel temp;

            // The counter starts at the container index and is pre-incremented for each item, so
            // with containerIndex 2 the three items are passed 3, 4 and 5.
            int fieldCounter = containerIndex;
            // Every item is given the full inner width of the container.
            int containerWidth = screen.getControl(containerIndex).ClientSize.Width;

            this.fieldIndex[BUTTON_REGIONAL_SETTINGS] = screen.addMenuItemWithIconToContainer(
                                                                                    containerIndex, 
                                                                                    AmazeDictionary.get("TRegConf"), 
                                                                                    containerWidth, 
                                                                                    locationOffSetWithinContainer, 
                                                                                    @"menu\regionalSettings.png", 
                                                                                    ++fieldCounter, 
                                                                                    new System.EventHandler(this.Button_Click));
            // The offset moves down by the height of the item just added, so items 40 pixels tall
            // sit at Y 0, 40 and 80 inside the container.
            temp = (LnSelectedLabel)screen.getControl(this.fieldIndex[BUTTON_REGIONAL_SETTINGS], containerIndex);
            locationOffSetWithinContainer.Y += temp.Size.Height;


            this.fieldIndex[BUTTON_ROUTE_SETTINGS] = screen.addMenuItemWithIconToContainer(
                                                                                    containerIndex,
                                                                                    AmazeDictionary.get("MRoutConfig"),
                                                                                    containerWidth,
                                                                                    locationOffSetWithinContainer,
                                                                                    @"menu\routeSettings.png",
                                                                                    ++fieldCounter,
                                                                                    new System.EventHandler(this.Button_Click));
            temp = (LnSelectedLabel)screen.getControl(this.fieldIndex[BUTTON_ROUTE_SETTINGS], containerIndex);
            locationOffSetWithinContainer.Y += temp.Size.Height;


            // The last item is added without moving the offset further, because nothing is placed
            // after it.
            this.fieldIndex[BUTTON_GENERAL_SETTINGS] = screen.addMenuItemWithIconToContainer(
                                                                                    containerIndex,
                                                                                    AmazeDictionary.get("TGeneralConf"),
                                                                                    containerWidth,
                                                                                    locationOffSetWithinContainer,
                                                                                    @"menu\generalSettings.png",
                                                                                    ++fieldCounter,
                                                                                    new System.EventHandler(this.Button_Click));

            // set resultLabel width to fix text wrapping
            ((LnContainer)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults();

            this.buildFullMenu(false);

            // Runs after the items and the menu are in place, and before layout is resumed.
            base.build();
            this.screen.ResumeLayout(false);
            return this.screen;
        }


        /// <summary>
        /// Clicks are turned into container indices so that mouse clicks and index-based actions
        /// both take the single dispatch path in itemAction.
        /// </summary>
        private void Button_Click(object sender, System.EventArgs e)
        {
            itemAction(screen.getIndexOf((Control)sender, containerIndex));
        }


        public override int itemAction(int indexControl)
        {
            // The base action runs for every index first; an index that matches no slot does
            // nothing more and is returned unchanged, and matched handlers receive null sender and
            // arguments.
            base.itemAction(indexControl);
            if (indexControl == fieldIndex[BUTTON_REGIONAL_SETTINGS])
            {
                this.menuItemToolsRegConf_Click(null, null);
            }
            else if (indexControl == fieldIndex[BUTTON_ROUTE_SETTINGS])    
            {   
                this.menuItemToolsRouteConf_Click(null, null);
            }
            else if (indexControl == fieldIndex[BUTTON_GENERAL_SETTINGS])
            {
                this.menuItemToolsGeneralConf_Click(null, null);
            }
            return indexControl;
        }   
    }
}
