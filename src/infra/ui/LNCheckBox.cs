/*
 * A painted check box that flips its state on each click or key character, raises
 * CheckStateChanged with the new value, and repaints. The drawing is a border, an inner focus
 * border, and a two-stroke tick when checked. An optional label is recoloured as focus enters and
 * leaves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.uiitems;

namespace com.renvavo.infra.ui
{
    public class LNCheckBox : LNControl
    {
        /// <summary>
        /// Receives the state after the toggle, so true means the box has just become checked.
        /// </summary>
        public delegate void CheckHandler(bool isChecked);
        public event CheckHandler CheckStateChanged;
        /// <summary>
        /// Optional companion label; null until the Label setter is used, and every use checks for
        /// null.
        /// </summary>
        LnSelectedLabel label;


        private bool isChecked;
        /// <summary>
        /// Inset and pen width for the border rectangles.
        /// </summary>
        private int THICK = 1;
        /// <summary>
        /// Shrinks the border to fit inside the client area, and also serves as the tick pen width.
        /// </summary>
        private const Int16 widthMinimizer = 3;
        System.Drawing.Color currentColor;
        private System.ComponentModel.IContainer components;


        public LNCheckBox()
        {
            InitializeComponent();
            currentColor = Theme.CONTROL_COLOR_SELECTED;
            label = null;
        }


        public LnSelectedLabel Label
        {
            get { return label; }
            set { label = value; }
        }

        #region Service Methods

        /// <summary>
        /// Setting this changes the state without raising CheckStateChanged or invalidating, so
        /// callers must repaint if needed.
        /// </summary>
        public bool Checked { get { return isChecked; } set { isChecked = value; } }

        #endregion
        #region Even Handlers

        protected override void OnClick(EventArgs e)
        {
            ChangeCheckBoxValue();
            // Focus is taken on click so the focus border and label colour follow the touched box.
            this.Focus();
            base.OnClick(e);
        }

        /// <summary>
        /// Any character key toggles, not only space or Enter.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            ChangeCheckBoxValue();
            base.OnKeyPress(e);
        }

        private void ChangeCheckBoxValue()
        {
            isChecked = !isChecked;
            if (CheckStateChanged != null)
            {
                CheckStateChanged(isChecked);
            }
            // Invalidate is called after the handlers, so the repaint shows the final state even
            // if a handler changes Checked.
            this.Invalidate();
        }
        #endregion
        #region Graphics Methods

        public override void paintItemContent(Graphics graphics)
        {
            // For a 20x20 client area this gives a rectangle at (1,1) of size 17x17, covering
            // pixels 1 to 18.
            Rectangle rect = new Rectangle(THICK, THICK, this.ClientSize.Width - widthMinimizer, this.ClientSize.Height - widthMinimizer);
            graphics.DrawRectangle(new Pen(Theme.CHECK_BOX_BORDER_COLOR, THICK), rect);

            if (this.Focused)
            {
                // Draws one pixel inside the outer border, giving (2,2,15,15) for a 20x20 box.
                Rectangle rect2 = new Rectangle(THICK + 1, THICK + 1, this.ClientSize.Width - widthMinimizer - 2, this.ClientSize.Height - widthMinimizer - 2);
                graphics.DrawRectangle(new Pen(Theme.CHECK_BOX_BORDER_SELECTED_COLOR, THICK), rect2);
            }

            if (isChecked)
            {
                paintV(graphics);
            }
        }

        private void paintV(Graphics g)
        {
            Pen p;

            if (Focused)
                p = new Pen(Theme.CHECK_BOX_V_COLOR_FOCUSED, widthMinimizer);
            else
                p = new Pen(Theme.CHECK_BOX_V_COLOR, widthMinimizer);

            // For 20x20 the tick runs from (3,10) down to (10,15), then up to (14,5), because 20 -
            // (1+2) - 3 = 14.
            g.DrawLine(p, 3, this.ClientSize.Height / 2, this.ClientSize.Width / 2, this.ClientSize.Height - 5);
            g.DrawLine(p, this.ClientSize.Width / 2, this.ClientSize.Height - 5,
                this.ClientSize.Width - (THICK + 2) - widthMinimizer, 5);
            p.Dispose();
        }
        #endregion
        #region Event Handlers
        protected override void OnGotFocus(EventArgs e)
        {
            // Colour and invalidate errors are swallowed so that base.OnGotFocus always runs.
            try
            {
                if (Label != null)
                {
                    Label.ForeColor = Theme.CHECK_BOX_V_COLOR_FOCUSED;
                }
                this.Invalidate();
            }
            catch (Exception)
            {

            }

            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            try
            {
                if (Label != null)
                {
                    Label.ForeColor = Theme.CHECK_BOX_V_COLOR;
                }
                this.Invalidate();
            }
            catch (Exception)
            {

            }
            base.OnLostFocus(e);
        }
        #endregion



        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
