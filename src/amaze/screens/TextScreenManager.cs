/*
 * Gives a full-screen multiline text box for typing a custom value for the combo box stored in
 * dataManager.LastComboBoxToUse. build prefills the box from dataManager.LastTextBoxDataObject. OK
 * writes the text into that data object, inserts it into the combo and goes back; Cancel inserts
 * null and goes back. UpdateNotify sets the title to the combo's name and reloads the text from
 * the combo's previously selected item.
 */
#region using ...

using System;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.util;
using com.renvavo.infra.ui;
#endregion

namespace com.renvavo.amaze.screens
{
    internal class TextScreenManager : LNScreenManager
    {
        private MenuItem menuItemOk;
        private MenuItem menuItemBackCancel;
        private int tempTextBoxIndex;
        protected static string textEntered = "";

        public TextScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) :
                base(f, currentScreenManagerId)
        {
		}


        public override LNScreen build()
        {
            screen.SuspendLayout();

            int textBoxTop = this.screen.StartPointYTitleByClient + 3;


            // The box is added at the origin and then moved and resized below.
            tempTextBoxIndex = screen.addTextBox("",new System.Drawing.Point(0, 0))[0];
            int textBoxWidth = ((Control)screen).ClientSize.Width;
            // The height leaves room for the menu bar by subtracting SystemInformation.MenuHeight
            // from the client height.
            int textBoxHeight = ((Control)screen).ClientSize.Height - SystemInformation.MenuHeight;
            LNTextBox txt = null;

            // Any exception while setting up or prefilling the box is swallowed, so build still
            // finishes and returns the screen.
            try
            {

                txt = (LNTextBox)screen.getControl(tempTextBoxIndex);
                txt.Location = new System.Drawing.Point(0, textBoxTop);
                txt.Size = new System.Drawing.Size(textBoxWidth, textBoxHeight);
                txt.Multiline = true;

                String tmpStr = dataManager.LastTextBoxDataObject.getString();
                // The stored text is shown only when it is non-empty and differs from the
                // dictionary's "Othr" entry; otherwise the box stays empty.
                if (!StringUtils.isEmpty(tmpStr) && !tmpStr.Equals(AmazeDictionary.get("Othr")))
                {
                    txt.Text = tmpStr;
                }
                tmpStr = null;
            }
            catch (System.Exception )
            {
            }


            // Here base.build runs before the menu is built, the reverse of the other screens.
            base.build();
            this.BuildBasicMenu();

            return screen;
        }

        #region menu

        public override void BuildBasicMenu()
        {
            if (this.mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();

                menuItemOk = new MenuItem();
                menuItemOk.Text = com.renvavo.amaze.engine.AmazeDictionary.get("BOk");
                menuItemOk.Click += new System.EventHandler(this.mainMenuOk_Click);

                menuItemBackCancel = new MenuItem();
                menuItemBackCancel.Text = com.renvavo.amaze.engine.AmazeDictionary.get("CommandCncl");
                menuItemBackCancel.Click += new System.EventHandler(this.mainMenuCancel_Click);

                // OK and Cancel are assigned to the two soft keys of the menu.
                screen.SetSoftKeyMenu(this.mainMenu1, this.menuItemOk, this.menuItemBackCancel);
                screen.Menu = this.mainMenu1;
            }
        }


        private void mainMenuOk_Click(object sender, System.EventArgs e)
        {
            string textEntered = ((LNTextBox)screen.getControl(tempTextBoxIndex)).Text;
            // The typed text is stored both as the string and as the object value of the shared
            // data object before that object is inserted into the combo.
            dataManager.LastTextBoxDataObject.setString(textEntered);
            dataManager.LastTextBoxDataObject.setObject(textEntered);
            screen.SetComboInsertItemToContent(dataManager.LastComboBoxToUse, dataManager.LastTextBoxDataObject);
            menuItemBackClose_Click(sender, e);
        }

        private void mainMenuCancel_Click(object sender, System.EventArgs e)
        {
            // Cancel passes null as the content to insert, and then goes back the same way OK
            // does.
            screen.SetComboInsertItemToContent(dataManager.LastComboBoxToUse, null);
            menuItemBackClose_Click(sender, e);
        }

        #endregion menu

        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            // The title comes from the combo reached through the MainFSM singleton, before the
            // guarded block below.
            screen.UpdateTitle(MainFSM.getInstance().m_dataManager.LastComboBoxToUse.Name);

            try
            {
            LNTextBox txt = (LNTextBox)screen.getControl(tempTextBoxIndex);
            int index = dataManager.LastComboBoxToUse.PreviousSelectedIndex;
            int count = dataManager.LastComboBoxToUse.Items.Count;


            // An index of -1 or one past the last item empties the box; for example, with 3 items,
            // index 2 loads the third item's text and index 3 gives "".
            if (index != -1 && index < count)
            {
                txt.Text = ((AmazeDataObject)dataManager.LastComboBoxToUse.Items[index]).getString();
            }
            else
            {
                txt.Text = "";
            }
            }
            catch (System.Exception)
            {

            }
        }		
	}
}
