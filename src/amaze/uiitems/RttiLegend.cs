/*
 * Shows a small bordered window holding a legend: a centred title and four rows, each pairing the
 * localized label for light, medium, heavy or blocked with a filled colour swatch. All drawing
 * happens in OnPaint, which measures the labels to lay out the rows and mirrors the layout for
 * right-to-left languages. PaintRttiItem lets other threads request a repaint. Losing focus closes
 * the window, disposes and clears the map screen manager's RttiItem, and hands focus back to the
 * map.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;

namespace com.renvavo.amaze.uiitems
{
    public class RttiLegend : Form
    {
        System.ComponentModel.IContainer components;

        /// <summary>
        /// build shows the form before its size, location and font are set. The height fits five
        /// rows of StandardYOffset (title plus four entries) plus 5 pixels.
        /// </summary>
        public RttiLegend(Point location, Font font, int width)
        {
            InitializeComponent();
            build();
            this.Size = new Size(width, LNScreen.StandardYOffset * 5 + 5);
            this.Location = location;
            this.Font = font;
        }

        private void build()
        {
            this.SuspendLayout();
            this.BackColor = Theme.RTTI_LEGEND_BACKGROUND_COLOR;
            Show();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The title width is measured so that the title can be centred; the centring uses
            // integer division before the cast to float.
            SizeF sizeF = g.MeasureString(AmazeDictionary.get("BRTTILegend"), Font);
            int headerSize = (int)sizeF.Width;

            Pen pen = new Pen(Theme.RTTI_LEGEND_BORDER_COLOR, 3);
            g.DrawRectangle(pen, 0, 0, this.ClientSize.Width, this.ClientSize.Height);
            pen.Dispose();

            // insideMargins also serves as the swatch width that paintOneLine receives as
            // imageSize.
            int insideMargins = 50;
            Brush brush = new SolidBrush(Theme.RTTI_LEGEND_TEXT_COLOR);
            int offset = 5;
            bool islangLtr = MainFSM.getInstance().m_dataManager.isLanguageLTR();

            g.DrawString(AmazeDictionary.get("BRTTILegend"), Font, brush, (float)((this.ClientSize.Width - headerSize) / 2), offset);
            sizeF = g.MeasureString(AmazeDictionary.get("BRTTILight"), Font);
            int wordSize = (int)sizeF.Width;
            // Only the widest of the four labels counts, so all rows share one column layout.
            wordSize = Math.Max(wordSize, (int)g.MeasureString(AmazeDictionary.get("BRTTIMedium"), Font).Width);
            wordSize = Math.Max(wordSize, (int)g.MeasureString(AmazeDictionary.get("BRTTIHeavy"), Font).Width);
            wordSize = Math.Max(wordSize, (int)g.MeasureString(AmazeDictionary.get("BRTTIBlocked"), Font).Width);

            var size = ClientSize;
            // Example: width 300 and widest label 80 give setSize (300 − 80 − 50) / 5 = 34 and win
            // 68. Left-to-right gives startString 182 and startColor 68; right-to-left gives 68
            // and 232.
            int setSize = (size.Width - wordSize - insideMargins) / 5;
            int win = 2 * setSize;
            int startString = islangLtr ? this.ClientSize.Width - win - insideMargins : win;
            int startColor = islangLtr ? win : this.ClientSize.Width - win;
            offset += LNScreen.StandardYOffset;

            // By parameter order, startString becomes xImage (the swatch's left edge) and
            // startColor becomes startXString (the text anchor). The 0 passed for xString is
            // always overwritten.
            paintOneLine(g, islangLtr, AmazeDictionary.get("BRTTILight"), 0, startString, insideMargins, offset, Theme.B_RTTI_LIGHT, startColor, brush);

            offset += LNScreen.StandardYOffset;
            paintOneLine(g, islangLtr, AmazeDictionary.get("BRTTIMedium"), 0, startString, insideMargins, offset, Theme.B_RTTI_MEDIUM, startColor, brush);

            offset += LNScreen.StandardYOffset;
            paintOneLine(g, islangLtr, AmazeDictionary.get("BRTTIHeavy"), 0, startString, insideMargins, offset, Theme.B_RTTI_HEAVY, startColor, brush);

            offset += LNScreen.StandardYOffset;
            paintOneLine(g, islangLtr, AmazeDictionary.get("BRTTIBlocked"), 0, startString, insideMargins, offset, Theme.B_RTTI_BLOCKED, startColor, brush);

            brush.Dispose();

            base.OnPaint(e);
        }

        /// <summary>
        /// Left-to-right text starts at startXString; right-to-left text is shifted left by its
        /// measured width so it ends there. The swatch is imageSize wide and StandardControlHeight
        /// tall, and it is drawn only when imageSize is positive.
        /// </summary>
        private void paintOneLine(Graphics g, bool islangLtr, string text, int xString, int xImage, int imageSize, int y, Color color, int startXString, Brush brush)
        {
            if (islangLtr)
            {
                xString = startXString;
            }
            else
            {
                xString = startXString - (int)g.MeasureString(text, Font).Width;
            }
   
            g.DrawString(text, Font, brush, xString, y);

            if (imageSize > 0)
            {
                g.FillRectangle(new SolidBrush(color), xImage, y, imageSize, LNScreen.StandardControlHeight);
            }
        }

        delegate void PaintRttiItemCallback();

        /// <summary>
        /// Called from another thread, this re-enters itself on the UI thread through Invoke, which
        /// waits for completion; a hidden legend is not repainted.
        /// </summary>
        public void PaintRttiItem()
        {
            if (this.InvokeRequired)
            {
                PaintRttiItemCallback d = new PaintRttiItemCallback(this.PaintRttiItem);
                Invoke(d);
            }
            else
            {
                if (this.Visible)
                {
                    this.BringToFront();
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// The cast fails when the current screen manager is not a MapScreenManager. Any exception
        /// is swallowed, and the remaining teardown steps are skipped, but base.OnLostFocus still
        /// runs. Clearing RttiItem lets the manager create a new legend next time, and focus goes
        /// back to the map item.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            MainFSM fsm = MainFSM.getInstance();

            try
            {
                MapScreenManager screenManager = (MapScreenManager)fsm.getCurrentScreenManager();

                this.Visible = false;
                this.Close();
                screenManager.RttiItem.Dispose();
                screenManager.RttiItem = null;
                screenManager.getMapItem().Focus();
                screenManager.screen.Refresh();
                screenManager.UpdateMenuItemBack();
            }

            catch (Exception)
            {
            }

            base.OnLostFocus(e);
        }

        /// <summary>
        /// components is created by InitializeComponent in the constructor, so it is normally set
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
