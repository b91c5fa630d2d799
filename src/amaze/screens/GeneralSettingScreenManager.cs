/*
 * Shows five checkboxes and an Apply button, fills the checkboxes from the stored user settings
 * and writes them back on Apply. build records the control index of each checkbox in a field, and
 * UpdateNotify, isChecked and saveData reach the controls only through those indices and
 * containerIndex, so build must run before any of them. Apply gets to saveData either from a click
 * on the button or from itemAction when the keypad acts on the button's index. Four settings are
 * stored as the integers 1 or 0; the shortcut menu tooltip setting is stored as a bool.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.storage;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.screens
{
    /// <summary>
    /// General settings: tips, speed traps, street tags, shortcut menu tool tips and incoming
    /// location SMS. Apply stores them in the user settings.
    /// </summary>
    public class GeneralSettingScreenManager : LNScreenManager
    {
        private MenuItem menuItemHelp;

        /// <summary>
        /// Control indices filled in by build; they stay -1 until the screen is built.
        /// </summary>
        private int iShowTipsCheckIdx = -1;
        private int iShowSpeedTrapsCheckIdx = -1;
        private int iShowStreetTagsCheckIdx = -1;
        private int iShowToolTipsCheckIdx = -1;
        private int iAllowSmsCheckIdx = -1;
        private int iApplyButtonIdx = -1;

        public GeneralSettingScreenManager(MainFSM f, MainFSM.SCREENS screenID)
            : base(f, screenID)
        {
        }

        /// <summary>
        /// One checkbox row per setting, then Apply at the bottom.
        /// </summary>
        public override LNScreen build()
        {
            screen.SuspendLayout();
            addContainer();
            // Layout cursor: each addCheckBoxRow call moves its Y down by one row, and the Apply
            // button is placed from the Y it ends at.
            Point pos = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
            screen.Name = AmazeDictionary.get("TGeneralConf");
            screen.Title = screen.Name;

            // The rows appear top to bottom in the order of these calls.
            iShowTipsCheckIdx = addCheckBoxRow(ref pos, "FConfTips");
            iShowSpeedTrapsCheckIdx = addCheckBoxRow(ref pos, "showSpeedTraps");
            iShowStreetTagsCheckIdx = addCheckBoxRow(ref pos, "showStreetTags");
            iShowToolTipsCheckIdx = addCheckBoxRow(ref pos, "showTooltipsInShortcutMenu");
            iAllowSmsCheckIdx = addCheckBoxRow(ref pos, "AllowSMS");

            pos.X = LNScreen.StandardControlXStart;
            // The button's Y is worked out by the screen from the cursor's Y, so the button lands
            // below the last row.
            pos.Y = screen.getYLocationForButtonBottom(pos.Y, containerIndex);
            iApplyButtonIdx = screen.addButton(AmazeDictionary.get("BApply"), pos, containerIndex);
            screen.getControl(iApplyButtonIdx, containerIndex).Click += new EventHandler(onApplyButton_Click);

            ((LnContainer)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults(1);

            BuildBasicMenu();
            base.build();
            screen.ResumeLayout(false);
            return screen;
        }

        /// <summary>
        /// Adds a checkbox with its label at pos and moves pos below the taller of the two.
        /// </summary>
        private int addCheckBoxRow(ref Point pos, string dictionaryKey)
        {
            // addCheckBox returns two indices; the first is the one the rest of this class reads
            // and updates as the checkbox, and both are measured for the row height.
            int[] indexes = screen.addCheckBox(AmazeDictionary.get(dictionaryKey), pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            // The row is as tall as the taller of the two controls: heights 20 and 26 with a
            // spacing of 4 move pos.Y down by 30.
            pos.Y += Math.Max(screen.getControlHeight(indexes[0], containerIndex, false), screen.getControlHeight(indexes[1], containerIndex, false))
                + LNScreen.StandardControlVerticalSpacing;
            return indexes[0];
        }

        /// <summary>
        /// Menu: Help and Main menu; Back on the right.
        /// </summary>
        public override void BuildBasicMenu()
        {
            // Built only once; later calls do nothing, so the Help handler is never attached
            // twice.
            if (menuItemHelp == null)
            {
                menuItemHelp = new MenuItem();
                menuItemHelp.Text = AmazeDictionary.get("THlp");
                menuItemHelp.Click += new EventHandler(menuItemHelp_Click);
                BuildBasicMenu(new MenuItem[] { menuItemHelp });
            }
        }

        private void menuItemHelp_Click(object sender, EventArgs e)
        {
            getHelpData(LLPManager.LLP_RESOURCE_ID_GENERAL_SETTINGS_HELP, AmazeDictionary.get("TGeneralConf"), null);
        }

        /// <summary>
        /// Shows the stored settings.
        /// </summary>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            UserSetttings us = dataManager.userSettings;
            // A stored value other than exactly 1, for example 2, shows as unchecked.
            screen.UpdateCheckBox(iShowTipsCheckIdx, us.IsShowTips == 1, containerIndex);
            screen.UpdateCheckBox(iShowSpeedTrapsCheckIdx, us.IsShowSpeedTraps == 1, containerIndex);
            screen.UpdateCheckBox(iShowStreetTagsCheckIdx, us.IsShowStreetTags == 1, containerIndex);
            screen.UpdateCheckBox(iShowToolTipsCheckIdx, us.IsShowToolTipsInShortcutMenu, containerIndex);
            screen.UpdateCheckBox(iAllowSmsCheckIdx, us.IsAllowSms == 1, containerIndex);
        }

        private void onApplyButton_Click(object sender, EventArgs e)
        {
            // The base handling runs first, then the settings are saved.
            base.itemAction(sender, e);
            saveData();
        }

        /// <summary>
        /// Copies the checkboxes into the user settings and stores them.
        /// </summary>
        private void saveData()
        {
            UserSetttings us = dataManager.userSettings;
            // Each checkbox becomes 1 or 0; the tooltip setting below is copied as a bool.
            us.IsShowTips = isChecked(iShowTipsCheckIdx) ? 1 : 0;
            us.IsShowSpeedTraps = isChecked(iShowSpeedTrapsCheckIdx) ? 1 : 0;
            us.IsShowStreetTags = isChecked(iShowStreetTagsCheckIdx) ? 1 : 0;
            us.IsShowToolTipsInShortcutMenu = isChecked(iShowToolTipsCheckIdx);
            us.IsAllowSms = isChecked(iAllowSmsCheckIdx) ? 1 : 0;
            // The settings are stored before the confirmation message is shown.
            StorageManager.getInstance().saveUserSettings(us);
            screen.setMessage(AmazeDictionary.get("MsgLoadOk"), 1, 2, screenManagerId, false);
        }

        private bool isChecked(int checkBoxIdx)
        {
            // The item content must hold a boxed bool; the cast reads it back as the checked
            // state.
            return (bool)screen.getItemContent(checkBoxIdx, containerIndex).getObject();
        }

        /// <summary>
        /// Apply from the keypad works like a click.
        /// </summary>
        public override int itemAction(int indexControl)
        {
            // The base handling runs for every index; only the Apply index saves, and the index is
            // returned unchanged.
            base.itemAction(indexControl);
            if (indexControl == iApplyButtonIdx)
            {
                saveData();
            }
            return indexControl;
        }
    }
}
