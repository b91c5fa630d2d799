/*
 * Builds the help menu as nine icon-labelled items stacked from the top of one container, and
 * routes a tap on any of them to the matching help action. build stores the control index returned
 * for each item in fieldIndex. Button_Click turns the tapped control back into its index within
 * the container, and itemAction compares that index with each fieldIndex slot to pick a
 * menuItemToolsHelp*_Click handler. build must run before any click reaches itemAction, because
 * fieldIndex is only allocated there.
 */
using System.Windows.Forms;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using System;

using com.renvavo.amaze.uiitems;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.screens
{
    public class HelpMenuScreenManager : LNScreenManager
    {
        /// <summary>
        /// These constants are slots in fieldIndex, not control indexes; the on-screen order comes
        /// from the order of the add calls in build.
        /// </summary>
        private const int BUTTON_HELP_TERMS = 0;
        private const int BUTTON_HELP_ABOUT = 1;
        private const int BUTTON_HELP_SEARCH = 2;
        private const int BUTTON_HELP_MAP = 3;
        private const int BUTTON_HELP_CALC_ROUTE = 4;
        private const int BUTTON_HELP_RADAR = 5;
        private const int BUTTON_HELP_TOOLS = 6;
        private const int BUTTON_HELP_FAVORITES = 7;
        private const int BUTTON_HELP_VERSION = 8;
        /// <summary>
        /// Sizes fieldIndex, so it must stay one more than the highest slot (BUTTON_HELP_VERSION is
        /// 8, giving 9).
        /// </summary>
        private const int NUM_OF_BUTTONS = 9;
        /// <summary>
        /// Maps each slot to the index its control received inside the container; itemAction
        /// matches clicks against these values.
        /// </summary>
        int[] fieldIndex;

        public HelpMenuScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base(f, currentScreenManagerId) {}
        public override LNScreen build()
        {
            // Reallocated on every build, so indexes from an earlier build are discarded rather
            // than mixed with new ones.
            fieldIndex = new int[NUM_OF_BUTTONS];
            for (int i = 0; i < fieldIndex.Length; i++)
            {
                // -1 marks a slot whose item has not been added yet.
                fieldIndex[i] = -1;
            }

            // Paired with ResumeLayout(false) at the end of build, so the nine inserts do not
            // trigger a layout pass each.
            screen.SuspendLayout();

            screen.Title = AmazeDictionary.get(AmazeDictionary.Titles.THlp);
            screen.Name = screen.Title;
      
            addContainer();
            
            Point location = new Point(0, 0);
            int buttonIndex;

            LnSelectedLabel fl;
            // buttonIndex starts at containerIndex and is pre-incremented for each item; with
            // containerIndex 0, the nine items receive 1 through 9 as that argument.
            buttonIndex = containerIndex;
            // Each item spans the container's full client width.
            int width = screen.getControl(containerIndex).ClientSize.Width;


            // Each item follows the same pattern: add it at location, read the control back and
            // move location.Y down by its height; with 40-pixel items, Y runs 0, 40, 80 and so on.
            fieldIndex[BUTTON_HELP_TERMS] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.TTerms), width, location, "menu\\termsOfUse.png", ++buttonIndex, new EventHandler(Button_Click));
            fl = (LnSelectedLabel)screen.getControl(fieldIndex[BUTTON_HELP_TERMS], containerIndex);
            location.Y += fl.Size.Height;

            fieldIndex[BUTTON_HELP_ABOUT] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.TAbout), width, location, "menu\\about.png", ++buttonIndex, new EventHandler(Button_Click));
            fl = (LnSelectedLabel)screen.getControl(fieldIndex[BUTTON_HELP_ABOUT], containerIndex);
            location.Y += fl.Size.Height;

            fieldIndex[BUTTON_HELP_SEARCH] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.TSearch), width, location, "menu\\helpSearch.png", ++buttonIndex, new EventHandler(Button_Click));
            fl = (LnSelectedLabel)screen.getControl(fieldIndex[BUTTON_HELP_SEARCH], containerIndex);
            location.Y += fl.Size.Height;

            fieldIndex[BUTTON_HELP_MAP] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.TMap), width, location, "menu\\helpMap.png", ++buttonIndex, new EventHandler(Button_Click));
            fl = (LnSelectedLabel)screen.getControl(fieldIndex[BUTTON_HELP_MAP], containerIndex);
            location.Y += fl.Size.Height;

            fieldIndex[BUTTON_HELP_CALC_ROUTE] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.TRout), width, location, "menu\\helpCalcRoute.png", ++buttonIndex, new EventHandler(Button_Click));
            fl = (LnSelectedLabel)screen.getControl(fieldIndex[BUTTON_HELP_CALC_ROUTE], containerIndex);
            location.Y += fl.Size.Height;

            fieldIndex[BUTTON_HELP_RADAR] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.speedTrapPin), width, location, "menu\\helpSpeedTraps.png", ++buttonIndex, new EventHandler(Button_Click));
            fl = (LnSelectedLabel)screen.getControl(fieldIndex[BUTTON_HELP_RADAR], containerIndex);
            location.Y += fl.Size.Height;

            fieldIndex[BUTTON_HELP_TOOLS] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.TTools), width, location, "menu\\helpTools.png", ++buttonIndex, new EventHandler(Button_Click));
            fl = (LnSelectedLabel)screen.getControl(fieldIndex[BUTTON_HELP_TOOLS], containerIndex);
            location.Y += fl.Size.Height;

            fieldIndex[BUTTON_HELP_FAVORITES] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.TFavorit), width, location, "menu\\helpFavorites.png", ++buttonIndex, new EventHandler(Button_Click));
            fl = (LnSelectedLabel)screen.getControl(fieldIndex[BUTTON_HELP_FAVORITES], containerIndex);
            location.Y += fl.Size.Height;

            // The last item does not advance location, because nothing is placed below it.
            fieldIndex[BUTTON_HELP_VERSION] = screen.addMenuItemWithIconToContainer(containerIndex, AmazeDictionary.get(AmazeDictionary.Titles.TagBVersion), width, location, "menu\\versionNumber.png", ++buttonIndex, new EventHandler(Button_Click));

           ((LnContainer)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults();

            buildFullMenu(false);
            
            // Runs after every item exists, but while layout is still suspended.
            base.build();
            screen.ResumeLayout(false);
            return screen;
        }

        private void Button_Click(object sender, EventArgs e)
        {
            // getIndexOf turns the clicked control into its position in the container, which is
            // the value fieldIndex recorded.
            this.itemAction(screen.getIndexOf((Control)sender, containerIndex));
        }

        public override int itemAction(int indexControl)
        {
            // The base handling runs first for every index, even one that matches no help item.
            base.itemAction(indexControl);

            // The first matching slot wins; an index that matches no slot calls nothing.
            if (indexControl == fieldIndex[BUTTON_HELP_TERMS])
                menuItemToolsHelpTerms_Click(null, null);
            else if (indexControl == fieldIndex[BUTTON_HELP_ABOUT])
                menuItemToolsHelpAbout_Click(null, null);
            else if (indexControl == fieldIndex[BUTTON_HELP_SEARCH])
                menuItemToolsHelpSearch_Click(null, null);
            else if (indexControl == fieldIndex[BUTTON_HELP_MAP])
                menuItemToolsHelpMap_Click(null, null);
            else if (indexControl == fieldIndex[BUTTON_HELP_CALC_ROUTE])
                menuItemToolsHelpRoute_Click(null, null);
            else if (indexControl == fieldIndex[BUTTON_HELP_RADAR])
                menuItemToolsHelpRadar_Click(null, null);
            else if (indexControl == fieldIndex[BUTTON_HELP_TOOLS])
                menuItemToolsHelpTools_Click(null, null);
            else if (indexControl == fieldIndex[BUTTON_HELP_FAVORITES])
                menuItemToolsHelpFavorit_Click(null, null);
            else if (indexControl == fieldIndex[BUTTON_HELP_VERSION])
                menuItemToolsHelpVersion_Click(null, null);

            // The input index is returned unchanged whether or not a handler ran.
            return indexControl;
        }
    }
}
