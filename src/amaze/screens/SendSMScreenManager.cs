/*
 * Builds a screen for sending a text message: a greeting label, a phone-number text box and a send
 * button stacked top to bottom in one container, plus a menu with a clear item. Sending can start
 * from a button click or from itemAction with the send index. Both paths trim and normalize the
 * entered number, then either show a warning when nothing is left or pass the number with a
 * default message text to sendTextMessage. The field value is saved in phoneNumberMemorized by
 * rebuild and written back into the new text box by build.
 */
#region using ...

using System;
using System.Windows.Forms;
using System.Drawing;
using com.renvavo.util;
using com.renvavo.amaze.engine;
using com.renvavo.infra.ui;

#endregion

namespace com.renvavo.amaze.screens
{
    public class SendSMScreenManager : LNScreenManager
    {
        /// <summary>
        /// Text-box value captured by rebuild and copied into the text box by build; the
        /// constructor sets it to empty so the first build shows a blank field.
        /// </summary>
        private String phoneNumberMemorized;
        /// <summary>
        /// Control indices returned by the screen's add methods, -1 until build runs; itemAction
        /// compares against sendIx, and the send, clear and rebuild paths read or write the field
        /// through phoneIx.
        /// </summary>
        private int         messageIx = -1;
        private int			phoneIx = -1;
        private int         sendIx = -1;
        private int         BUTTON_CLEAN = -1;
		
        public MenuItem menuItemClean;
		
		
        /// <summary>Constructor.</summary>
        /// <param name="f">MainFSM.</param> 
        public SendSMScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) :
                base(f, currentScreenManagerId)
        {
            phoneNumberMemorized = "";
        }


        public override LNScreen build()
        {
            Control label;
            Point location;

            // Layout stays suspended while controls are added and positioned, and is resumed only
            // after base.build at the end.
            screen.SuspendLayout();
            this.addContainer();

            screen.Title = AmazeDictionary.get("TSms");
            screen.Name = screen.Title;

            location = new System.Drawing.Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
            messageIx = screen.addLabel(AmazeDictionary.get("MsgHi"), location, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            
            // The label's real height is needed to place the text box directly below it, offset by
            // StandardLabelToFieldYOffset.
            label = screen.getControl(messageIx,containerIndex);
            
            location.Y += label.Height + LNScreen.StandardLabelToFieldYOffset;

            // addTextBox returns an array: element 0 is the text box itself and element 1 is a
            // second control on the same row, whose height is used below.
            int[] ia = (int[])screen.addTextBox(AmazeDictionary.get("FPhone"), location, containerIndex);
            phoneIx = ia[0];
            LNTextBox textBox = (LNTextBox)screen.getControl(phoneIx, containerIndex);
            textBox.Text = phoneNumberMemorized;
            textBox.Type = 3;

            // The row is as tall as the taller of the two controls; for example, heights 24 and 30
            // move the button down by 30 + 10 before getYLocationForButtonBottom adjusts the final
            // Y.
            int maxHeight = Math.Max(textBox.Height, screen.getControl(ia[1],containerIndex).Height);

            location.X = LNScreen.StandardControlXStart;
            location.Y += maxHeight + 10;
            location.Y = screen.getYLocationForButtonBottom(location.Y, containerIndex);
            sendIx = screen.addButton(AmazeDictionary.get("BSend"), location, containerIndex);
            label = screen.getControl(sendIx, containerIndex);
            label.Click += new System.EventHandler(this.SendButton_Click);

            this.BuildBasicMenu();

            base.build();
            screen.ResumeLayout(false);
            return screen;
        }


        public override void BuildBasicMenu()
        {
            // Creates the clear item and attaches its handler once, so a repeated call does not
            // add a second item or a second handler.
            if (this.menuItemClean == null)
            {
                this.menuItemClean = new MenuItem();
                this.menuItemClean.Text = AmazeDictionary.get("Clr");
                this.menuItemClean.Click += new System.EventHandler(this.menuItemClean_Click);
                this.BuildBasicMenu(new MenuItem[] {
                                          this.menuItemClean });
            }
        }


        public void menuItemClean_Click(object sender, System.EventArgs e)
        {
            // Clears only the phone field; the greeting label is left as it is.
            CleanButton_Click();
        }


        /// <summary>Send SMS</summary>
        private void SendButton_Click(object sender, System.EventArgs e)
        {
            // The base handler runs before the shared send logic, the same order used in
            // itemAction.
            base.itemAction(sender, e);
            SendButton_Click();
        }

        private void SendButton_Click()
        {
            // Example: " 0501 " becomes "0501" after Trim, and fixNumber then normalizes it with
            // mode 3, the same value set as the text box Type.
            String message = screen.getItemContent(phoneIx,containerIndex).getString().Trim();
            message = StringUtils.fixNumber(message, 3);
			// When normalizing leaves nothing, a warning is shown and sendTextMessage is not
			// called.
			if (StringUtils.isEmpty(message))
			{
				screen.setMessage((object)AmazeDictionary.get("WSMS"), 1, 2, screenManagerId, false);
                return;
			}
			sendTextMessage(message, AmazeDictionary.get("MsgSmsDflt"));
        }


		private void CleanButton_Click(object sender, System.EventArgs e)
		{
            base.itemAction(sender, e);
            CleanButton_Click();
		}

        private void CleanButton_Click()
        {
            // Clears the field through the screen by index rather than through the control object.
            screen.SetTextData(phoneIx, "", containerIndex);
        }


        /// <summary>
        /// Index-based route for the same actions as the click handlers; every index goes to the
        /// base first, only sendIx triggers a send, and the index is returned unchanged.
        /// </summary>
        public override int itemAction(int indexControl)
        {
            base.itemAction(indexControl);
            if (indexControl == sendIx)
            {
                SendButton_Click();
            }

            return indexControl;
        }


        /// <summary>rebuild the control, keeping the phone number entered so far</summary>
        public override void rebuild()
        {
            // keep phone number entered by user in case of back from contacts
            phoneNumberMemorized = screen.getItemContent(phoneIx, containerIndex).getString().Trim();
            // The number is read from the current text box before base.rebuild runs, so build can
            // write it back into the new one.
            base.rebuild();
        }
    }
}
