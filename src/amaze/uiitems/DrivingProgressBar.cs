/*
 * A WinForms control that paints a bar made of coloured bricks inside a bordered rectangle. The
 * bricks are stacked vertically by default and laid out across the width when IsWide is set.
 * Callers pass a fraction to setPercentFilled, which stores it on the UI thread and forces a
 * repaint. OnPaint then picks PaintBar or PaintWideBar; both use the same brick arithmetic, one on
 * the height and the other on the width. The direction properties decide which edge the first
 * brick sits against, and the brick count falls as the stored fraction rises.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.uiitems
{
    /// <summary>
    /// Summary description for progressBar.
    /// </summary>
    public class DrivingProgressBar : Control
    {
        /// <summary>
        /// The number of bricks the inner length is divided into. Both paint methods also reserve
        /// spaceBetweenBricks &lt;&lt; 3, which is 16 pixels, for gaps.
        /// </summary>
        private const int numOfBricksCount = 7;
        private const int spaceBetweenBricks = 2;

        /// <summary>
        /// The fraction read by both paint methods. Nothing clamps it: a value above 1 gives a
        /// negative brick count, so no bricks are drawn.
        /// </summary>
        private double percentFilled;
        private int filledBarPart;
        /// <summary>
        /// OnPaint checks this to choose the horizontal layout. It is write-only through IsWide.
        /// </summary>
        private bool isWide;
        protected Color borderColor = Theme.DRIV_PROG_BAR_BORDER_COLOR;
        /// <summary>
        /// Read only by PaintWideBar.
        /// </summary>
        private horizontalDirection directionH;
        /// <summary>
        /// Read only by PaintBar.
        /// </summary>
        private verticalDirection directionV;
        private System.ComponentModel.IContainer components;

        public enum horizontalDirection
        {
            LEFT, RIGHT
        }

        public horizontalDirection DirectionHorizontal
        {
            set
            {
                directionH = value;
            }
            get { return directionH; }
        }

        public enum verticalDirection
        {
            UP, DOWN
        }

        public verticalDirection DirectionVertical
        {
            set
            {
                directionV = value;
            }
            get { return directionV; }
        }

        public DrivingProgressBar()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();			
            // Defaults: a vertical bar fills from the bottom and a wide bar fills from the left.
            directionH = horizontalDirection.RIGHT;
            directionV = verticalDirection.UP;
        }

        public Color BorderColor
        {
            set
            {
                borderColor = value;
            }
        }

        public bool IsWide
        {
            set
            {
                isWide = value;
            }
        }

        /// <summary>
        /// Custom drawing comes first; base.OnPaint then raises the Paint event, so any subscriber
        /// draws on top of the bar.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            if (isWide) 
            {
                PaintWideBar(pe);
            }
            else 
            {
                PaintBar(pe);    
            }
            base.OnPaint(pe);
        }

        private void PaintBar(System.Windows.Forms.PaintEventArgs pe)
        {
            int h = ClientSize.Height;
            int w = ClientSize.Width;

            filledBarPart =  (int) (percentFilled * h);
            SolidBrush sb = new SolidBrush(this.BackColor);
            Pen pen = new Pen(borderColor, Theme.TBT_BORDER_WIDTH);

            Graphics g = pe.Graphics;
            // Clears the whole client area to BackColor, using the same brush that later takes the
            // brick colours.
            g.FillRectangle(sb, 0, 0, w, h);
            g.DrawRectangle(pen, 0, 0, w, h);

            // Takes the inner height, subtracts twice the border width and the 16 gap pixels, and
            // splits the rest into seven; integer division drops the remainder. Example with a
            // border of 2 and h = 100: 100 - 4 - 16 = 80, and 80 / 7 = 11 pixels per brick.
            int singleBrickHeightInPx = ((h - (Theme.TBT_BORDER_WIDTH << 1) - (spaceBetweenBricks << 3)) / numOfBricksCount);
            int horSize = w - (Theme.TBT_BORDER_WIDTH << 1) - spaceBetweenBricks;
            int vertStartingPos = Theme.TBT_BORDER_WIDTH + 1;
            // The brick count is (1 - percentFilled) times the inner height divided by the brick
            // height, truncated. Continuing the example: 0.5 gives 40 / 11 = 3.6, so 3 bricks; 0
            // gives 80 / 11 = 7.27, so 7 bricks; 1 gives 0.
            int filledBricks = (int)((1 - percentFilled) * (h - (Theme.TBT_BORDER_WIDTH << 1) - (spaceBetweenBricks << 3)) / singleBrickHeightInPx);

            // UP places the first brick just above the bottom border and climbs; DOWN starts just
            // below the top border and descends.
            if (directionV == verticalDirection.UP)
            {
                // Up
                int vertPos = h - singleBrickHeightInPx - Theme.TBT_BORDER_WIDTH;

                for (int i = 0; i < filledBricks; i++)
                {
                    // Brick i takes palette entry i. Past the end of the palette the brush keeps
                    // the last colour it was given, and with an empty palette every brick stays
                    // BackColor.
                    if (i < Theme.ARROW_SCREEN_PROGRESS_BAR_COLORS.Length)
                    {
                        sb.Color = Theme.ARROW_SCREEN_PROGRESS_BAR_COLORS[i];
                    }

                    g.FillRectangle(sb, vertStartingPos, vertPos, horSize, singleBrickHeightInPx);
                    vertPos -= singleBrickHeightInPx + spaceBetweenBricks;
                }
            }
            else
            {
                // Down
                int vertPos = Theme.TBT_BORDER_WIDTH + spaceBetweenBricks; ;

                for (int i = 0; i < filledBricks; i++)
                {
                    if (i < Theme.ARROW_SCREEN_PROGRESS_BAR_COLORS.Length)
                    {
                        sb.Color = Theme.ARROW_SCREEN_PROGRESS_BAR_COLORS[i];
                    }

                    g.FillRectangle(sb, vertStartingPos, vertPos, horSize, singleBrickHeightInPx);
                    vertPos += singleBrickHeightInPx + spaceBetweenBricks;
                }
            }

            sb.Dispose();
            pen.Dispose();
        }

        /// <summary>
        /// Uses the same arithmetic as PaintBar with width and height swapped: each brick is a
        /// column hSize pixels tall.
        /// </summary>
        private void PaintWideBar(System.Windows.Forms.PaintEventArgs pe)
        {
            int h = ClientSize.Height;
            int w = ClientSize.Width;

            filledBarPart = (int)(percentFilled * h);
            SolidBrush sb = new SolidBrush(this.BackColor);
            Pen pen = new Pen(borderColor, Theme.TBT_BORDER_WIDTH);

            Graphics g = pe.Graphics;
            g.FillRectangle(sb, 0, 0, w, h);
            g.DrawRectangle(pen, 0, 0, w, h);

            int singleBrickWidthInPx = ((w - (Theme.TBT_BORDER_WIDTH << 1) - (spaceBetweenBricks << 3)) / numOfBricksCount);
            int hSize = h - (Theme.TBT_BORDER_WIDTH << 1) - spaceBetweenBricks;
            int hStartingPos = Theme.TBT_BORDER_WIDTH + 1;
            int filledBricks = (int)((1 - percentFilled) * (w - (Theme.TBT_BORDER_WIDTH << 1) - (spaceBetweenBricks << 3)) / singleBrickWidthInPx);

            // LEFT places the first brick against the right border and moves leftwards; any other
            // value starts at the left border and moves right.
            if (directionH == horizontalDirection.LEFT)
            {
                // Left
                int hPos = w - singleBrickWidthInPx - Theme.TBT_BORDER_WIDTH;

                for (int i = 0; i < filledBricks; i++)
                {
                    if (i < Theme.ARROW_SCREEN_PROGRESS_BAR_COLORS.Length)
                    {
                        sb.Color = Theme.ARROW_SCREEN_PROGRESS_BAR_COLORS[i];
                    }

                    g.FillRectangle(sb, hPos, hStartingPos, singleBrickWidthInPx, hSize);
                    hPos -= singleBrickWidthInPx + spaceBetweenBricks;
                }
            }
            else
            {
                // Right
                int hPos = Theme.TBT_BORDER_WIDTH + spaceBetweenBricks;;

                for (int i = 0; i < filledBricks; i++)
                {
                    if (i < Theme.ARROW_SCREEN_PROGRESS_BAR_COLORS.Length)
                    {
                        sb.Color = Theme.ARROW_SCREEN_PROGRESS_BAR_COLORS[i];
                    }

                    g.FillRectangle(sb, hPos, hStartingPos, singleBrickWidthInPx, hSize);
                    hPos += singleBrickWidthInPx + spaceBetweenBricks;
                }
            }

            sb.Dispose();
            pen.Dispose();
        }

        delegate void setPercentFilledCallback(double perFilled);

        /// <summary>
        /// An equal value returns at once without repainting. Off the UI thread, the method
        /// re-enters itself through Invoke, which blocks until the UI thread has run the else
        /// branch. That branch stores the value and calls Refresh, which repaints synchronously.
        /// </summary>
        public void setPercentFilled(double percentFilled)
        {
            if (this.percentFilled == percentFilled)
                return;
            try
            {
                if (InvokeRequired)
                {
                    setPercentFilledCallback d = new setPercentFilledCallback(setPercentFilled);
                    Invoke(d, new object[] { percentFilled });

                }
                else
                {
                    this.percentFilled = percentFilled;
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                // Ignore all paint exceptions in this case
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
