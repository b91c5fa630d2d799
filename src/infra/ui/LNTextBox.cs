/*
 * A text box using theme colours that swap on focus. When given a nonzero Type, it reformats its
 * text on every change through StringUtils.fixNumber and keeps the caret in place.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.util;


namespace com.renvavo.infra.ui
{
    public class LNTextBox : TextBox, LnItem
    {
        #region Attributes

        /// <summary>
        /// Mode passed to StringUtils.fixNumber; 0 means no fixing.
        /// </summary>
        byte type;


        #endregion
        #region Constructors

        public LNTextBox()
        {
            ForeColor = Theme.CONTROL_TEXT_COLOR;
            BackColor = Theme.CONTROL_COLOR;

            type = 0;
        }

        #endregion

        public byte Type
        {
            get { return type; }
            set
            {
                type = value;

                // Only a nonzero value attaches validate, and each such assignment subscribes it
                // once more.
                if (type != 0)
                {
                    TextChanged += new EventHandler(validate);
                }
            }
        }

        /// <summary>
        /// Assigning Text raises TextChanged again, so this runs once more on the fixed text. The
        /// caret stays after the typed text, less what the fixer dropped.
        /// </summary>
        private void validate(object sender, EventArgs e)
        {
            // Example: text of length 6, caret at 5, fixed length 5 gives caret 5 + 5 - 6 = 4.
            int caret = SelectionStart + StringUtils.fixNumber(Text, Type).Length - Text.Length;
            Text = StringUtils.fixNumber(Text, Type);
            // The clamp keeps the caret at 0 when more characters were dropped than lay before it.
            SelectionStart = Math.Max(caret, 0);
        }

        #region Event handlers

        protected override void OnGotFocus(EventArgs e)
        {
            ForeColor = Theme.CONTROL_FONT_COLOR_SELECTED;
            BackColor = Theme.CONTROL_COLOR_SELECTED;
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            ForeColor = Theme.CONTROL_TEXT_COLOR;
            BackColor = Theme.CONTROL_COLOR;
            base.OnLostFocus(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            char keyPressed = e.KeyChar;
            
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
