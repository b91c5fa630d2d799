/*
 * A combo box using theme colours that swap on focus. Two public handlers must be wired by the
 * owner to KeyDown and SelectedIndexChanged. Together they undo selection changes that happen
 * while the list is not dropped down: KeyDown saves the index, and SelectedIndexChanged puts it
 * back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;

namespace com.renvavo.infra.ui
{
    public class LNComboBox : ComboBox, LnItem
    {
        #region Attributes

        /// <summary>
        /// Index saved by KeyDown for a later restore; -1 means nothing is pending.
        /// </summary>
        int iComboBoxSelIndex;//VARIABLE USED TO OVERCOME RANDOM SELECTION CHANGE ON MOTOROLLA Q PHONES

        /// <summary>
        /// Drop-down state as tracked by Enter presses in ComboBox_KeyDown.
        /// </summary>
        bool bIsDroppedDown;
        /// <summary>
        /// Kept only for callers; -1 means no earlier selection.
        /// </summary>
        private int previousSelectedIndex = -1;
        private bool bIsFreeTextSupported;

        #endregion
        #region Properties

        public bool SupportFreeText
        {
            get { return bIsFreeTextSupported; }
            set { bIsFreeTextSupported = value; }
        }

        public int PreviousSelectedIndex
        {
            get { return previousSelectedIndex; }
            set { previousSelectedIndex = value; }
        }

        public bool DroppedDown
        {
            get { return bIsDroppedDown; }
            set { bIsDroppedDown = value; }
        }

        #endregion
        #region Constructors

        public LNComboBox()
        {
            ForeColor = Theme.COMBOBOX_TEXT_COLOR;
            BackColor = Theme.COMBOBOX_BACKGROUND_COLOR;

            iComboBoxSelIndex = -1;
            bIsDroppedDown = false;
        }

        #endregion
        #region Event handlers

        public void ComboBox_KeyDown(Object sender, KeyEventArgs e)
        {
            LNComboBox combo = (LNComboBox)sender;

            if (e.KeyCode == Keys.Enter)
            {
                // Each Enter flips the flag, so a first Enter counts as opening the list and a
                // second one as closing it.
                bIsDroppedDown = !bIsDroppedDown;
            }
            else if (combo.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                // Only list-only combos snapshot; in editable styles typing must change the
                // selection.
                iComboBoxSelIndex = combo.SelectedIndex;
            }
        }

        public void ComboBox_SelectedIndexChanged(Object sender, EventArgs e)
        {
            LNComboBox combo = (LNComboBox)sender;

            // Example: index 2, a non-Enter key is pressed, and the control moves to 4; since the
            // list is not open, index 2 is restored.
            if ((!bIsDroppedDown) && (iComboBoxSelIndex != -1))
            {
                int tmp = iComboBoxSelIndex;//IF NO ARROWDOWN WAS PRESSED, RESTORE PREVIOUS SELECTED INDEX
                // The snapshot is cleared before the assignment because setting SelectedIndex
                // raises this handler again; with -1 the re-entry does nothing.
                iComboBoxSelIndex = -1;
                combo.SelectedIndex = tmp;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            ForeColor = Theme.CONTROL_FONT_COLOR_SELECTED;
            BackColor = Theme.CONTROL_COLOR_SELECTED;
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.SuspendLayout();
            ForeColor = Theme.CONTROL_TEXT_COLOR;
            BackColor = Theme.CONTROL_COLOR;
            // Clears any pending restore so a later selection change is not reverted.
            iComboBoxSelIndex = -1;

            base.OnLostFocus(e);
            this.ResumeLayout();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (DropDownStyle == ComboBoxStyle.DropDown)
            {
                char keyPressed = e.KeyChar;
            }
            base.OnKeyPress(e);
        }
        #endregion
        #region Service Methods

        /// <summary>
        /// Satisfies LnItem; no extra drawing or selected object is supplied here.
        /// </summary>
        public void paintItemContent(Graphics gr)
        {
        }

        public object getSelectedObject()
        {
            return null;
        }


        #endregion
    }
}
