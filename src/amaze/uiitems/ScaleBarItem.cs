/*
 * Draws a map scale bar: a distance label in metres, kilometres, feet or miles above a striped bar
 * whose pixel length matches that distance on the current map. calculateUnit converts the map's
 * metres per pixel into a round distance near a quarter of the width and stores the matching bar
 * length in iUnitSizeInPixels, which drawUnit then uses. A static table built once from the data
 * manager's possibleScales serves maps of type 0, while other maps use their own meterPerPixel.
 * setScaleSize sizes the control and places it along the bottom of a given parent size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;

namespace com.renvavo.amaze.uiitems
{
    public class ScaleBarItem : Control
    {
        /// <summary>
        /// The bar length in pixels, written by calculateUnit and read by drawUnit; calculateUnit
        /// must run before each draw.
        /// </summary>
        private int iUnitSizeInPixels;

        /// <summary>
        /// Metres per pixel times 10000 for each possibleScales index; entries at or above
        /// START_BIG_SCALE are also multiplied by the integer part of HIGH_SCALE_FACTOR.
        /// </summary>
        private static int[] MPP_TABLE; // static table will use the same table for ALL

        private int SCALE_BAR_PIXELS_FROM_BORDER;
        private int SCALE_BAR_HEIGHT;
        private int smallScaleHeight;

        private Image smallScaleBarImage;
        int menuHeight = SystemInformation.MenuHeight;
        private Size parentSize;
        private int fontHeight;

        private int iBricksBarYStart;

        DataManager dataManager;

        private int amountOfScales;

        private bool animate;

        /// <summary>
        /// The first scale index at or above START_BIG_SCALE. It stays at possibleScales.Length
        /// when no scale qualifies, so no selected index then counts as high.
        /// </summary>
        private static int highScaleindex = -1;

        System.ComponentModel.IContainer components;

        public bool Animate
        {
            get { return animate; }
            set { animate = value; }
        }

        public Size ParentSize
        {
            get { return parentSize; }
            set { parentSize = value; }
        }

        /// <summary>
        /// Example: a parent width of 480 gives SCALE_BAR_HEIGHT 14, smallScaleHeight 7 and a
        /// border of 15.
        /// </summary>
        public ScaleBarItem(DataManager dataManager, Size parentSize, int fontHeight)
        {
            this.fontHeight = fontHeight;
            this.SCALE_BAR_HEIGHT = (int)(parentSize.Width * 0.03);


            this.smallScaleHeight = this.SCALE_BAR_HEIGHT / 2;
            this.SCALE_BAR_PIXELS_FROM_BORDER = (int)(parentSize.Width * 0.03) + 1;

            this.dataManager = dataManager;
            this.parentSize = new Size(parentSize.Width, parentSize.Height);

            // Both statics are filled once by the first instance; later instances reuse them even
            // if given another DataManager.
            if (highScaleindex == -1)
            {
                highScaleindex = this.dataManager.possibleScales.Length;
            }

            smallScaleBarImage = ImageManager.getInstance().get(@"app\scaleSmall.png");

            if (MPP_TABLE == null)
            {
                MPP_TABLE = new int[this.dataManager.possibleScales.Length];
                for (int i = 0; i < MPP_TABLE.Length; i++)
                {
                    MPP_TABLE[i] = (int)(this.dataManager.possibleScales[i] * Map.SCALE_TO_MPP_VECTOR);
                    if (this.dataManager.possibleScales[i] >= Map.START_BIG_SCALE)
                    {
                        // Records only the first qualifying index, because later ones no longer
                        // match the Length sentinel.
                        if (highScaleindex == this.dataManager.possibleScales.Length)
                        {
                            highScaleindex = i;
                        }
                        MPP_TABLE[i] *= (int)Map.HIGH_SCALE_FACTOR;
                    }
                }
            }

            this.amountOfScales = this.dataManager.possibleScales.Length;
            this.setScaleSize(parentSize, fontHeight);
        }

        /// <summary>
        /// Height fits the label plus three bar heights. Example: fontHeight 16 and
        /// smallScaleHeight 7 give 37 pixels, placed at parent height minus 37.
        /// </summary>
        public void setScaleSize(Size parentSize, int fontHeight)
        {
            SCALE_BAR_HEIGHT = (int)(parentSize.Width * 0.03);

            this.smallScaleHeight = this.SCALE_BAR_HEIGHT / 2;
            SCALE_BAR_PIXELS_FROM_BORDER = (int)(parentSize.Width * 0.03) + 1;
            this.parentSize = new Size(parentSize.Width, parentSize.Height);

            int height = this.fontHeight + 3 * smallScaleHeight;
            this.Location = new Point(0, parentSize.Height - height);
            this.Size = new Size(parentSize.Width, height);
        }

        delegate void PaintScaleItemCallback();

        /// <summary>
        /// From another thread, this re-enters itself on the UI thread through Invoke; a hidden
        /// control is not repainted.
        /// </summary>
        public void PaintScaleItem()
        {
            if (this.InvokeRequired)
            {
                PaintScaleItemCallback d = new PaintScaleItemCallback(this.PaintScaleItem);
                this.Invoke(d);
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

        protected override void OnPaint(PaintEventArgs pe)
        {
            this.paintItemContent(pe.Graphics);
        }

        public void paintItemContent(Graphics g)
        {
            this.paintSmallScaleBar(g);
        }

        protected void paintSmallScaleBar(Graphics g)
        {
            // calculateUnit is evaluated as an argument before drawUnit runs, so iUnitSizeInPixels
            // already holds the current bar length. The high-scale flag undoes the table's
            // HIGH_SCALE_FACTOR.
            drawUnit(g, com.renvavo.amaze.engine.Theme.SCALE_BAR_PIXELS_FROM_BORDER, this.Location.Y, calculateUnit(parentSize.Width, this.dataManager.SelectedScaleIndex >= highScaleindex));
        }

        /// <summary>
        /// Centres the label over the bar, fills the bar, then lightens alternate quarters; it
        /// returns the y just below the bar.
        /// </summary>
        public int drawUnit(Graphics g, int x, int y, String unit)
        {
            SolidBrush brush = new SolidBrush(Theme.SCALE_BAR_TEXT_COLOR);

            SizeF textSize = g.MeasureString(unit, Font);
            g.DrawString(unit, Font, brush, x + (iUnitSizeInPixels - textSize.Width) / 2, y);

            int brickSize = iUnitSizeInPixels / 4;
            // draw scale 

            y += fontHeight;

            // base of the unit rectangle 
            g.FillRectangle(brush, x, y, iUnitSizeInPixels, smallScaleHeight);

            // bricks fill
            brush.Color = Theme.SCALE_BAR_BRICK_FILL_COLOR;
            // Bricks fill the second and fourth quarters, inset by one pixel. Example: a 120-pixel
            // bar gives brickSize 30 and 29-pixel bricks at x + 30 and x + 90.
            for (long i = x + brickSize; i < x + iUnitSizeInPixels; i += 2 * brickSize)
            {
                g.FillRectangle(brush, (int)i, y + 1, brickSize - 1, smallScaleHeight - 2);
            }

            brush.Dispose();

            return y + smallScaleHeight;
        }

        /// <summary>
        /// Picks a round distance spanning about a quarter of the width, sets iUnitSizeInPixels to
        /// its pixel length, and returns the number followed by the localized unit.
        /// </summary>
        public String calculateUnit(int width, bool isHighScale)
        {
            int mapMPP;

            if (this.dataManager.getMap().getMapType() == 0) // attlas etc
            {
                mapMPP = MPP_TABLE[this.dataManager.SelectedScaleIndex];
            }
            else // real map
            {
                // Adding 0.5 rounds the scaled value to the nearest integer, matching the table's
                // units.
                mapMPP = (int)(this.dataManager.getMap().meterPerPixel * 10000 + 0.5);
            }
            String retVal;
            float MppValue = mapMPP / 10000.0f;
            if (isHighScale)
            {
                // Undoes the factor applied to big-scale table entries; this also happens for
                // non-type-0 maps when the index is high.
                MppValue /= (float)Map.HIGH_SCALE_FACTOR;
            }

            float unitSizeInMeters;
            bool moreThanAThousand = false;

            int width_4 = width / 4;
            int unitInWholeWords;
            long temp;

            com.renvavo.amaze.engine.Consts.MeasuremnetMethod measureMethod = (com.renvavo.amaze.engine.Consts.MeasuremnetMethod)this.dataManager.userSettings.MeasurmentMethod;
            if (measureMethod == Consts.MeasuremnetMethod.METHOD_METERS)
            {
                // Example: width 480 (quarter 120) at 3.3 metres per pixel gives 396 m, rounded to
                // 400, so the bar is 400 / 3.3 = 121 pixels.
                unitInWholeWords = (int)(width_4 * MppValue);

                unitInWholeWords = round(unitInWholeWords);

                iUnitSizeInPixels = (int)(unitInWholeWords / MppValue);

                // From 1000 m upward the label switches to kilometres, e.g. 2000 m reads 2 with
                // the kilometre unit.
                if (unitInWholeWords >= 1000)
                {
                    moreThanAThousand = true;
                    unitInWholeWords /= 1000;
                }
                else
                {
                    moreThanAThousand = false;
                }
            }
            else
            {
                int TWO_KILOMETERS_IN_FEET = 4500;

                // Multiplies by 32808 (feet per metre times 10000) before dividing back by 10000,
                // keeping precision in a long. Example: 2.5 m/px and a quarter of 120 give 984
                // feet, which rounds to 1000.
                temp = (long)(MppValue * 32808f);
                temp = temp * width_4;
                temp = temp / 10000;

                unitInWholeWords = (int)temp;

                // At 4500 feet and above the distance is shown in miles, rounded to the nearest
                // whole mile of 5280 feet by adding half a mile first, then to one significant digit.
                if (unitInWholeWords < TWO_KILOMETERS_IN_FEET)
                {
                    unitInWholeWords = round(unitInWholeWords);
                    // nothing more to do  
                }
                else
                {
                    moreThanAThousand = true;
                    unitInWholeWords = round((unitInWholeWords + 2640) / 5280) * 5280;
                }

                // Converts the rounded feet back to pixels at 0.3048037 m per foot, e.g. 1000 ft
                // at 2.5 m/px is 121 pixels.
                unitSizeInMeters = 0.3048037f;
                unitSizeInMeters = (unitSizeInMeters * unitInWholeWords / MppValue);
                iUnitSizeInPixels = (int)unitSizeInMeters;

                // The pixel length was already taken from the value in feet, so only the label
                // changes to whole miles, e.g. 5280 becomes 1.
                if (moreThanAThousand)
                {
                    unitInWholeWords /= 5280;
                    unitInWholeWords = round(unitInWholeWords);
                }
 
            }

            String metric;
            if (!moreThanAThousand)
            {
                metric = (measureMethod == Consts.MeasuremnetMethod.METHOD_METERS) ? AmazeDictionary.get("ScaleM") : AmazeDictionary.get("FeetMap");
            }
            else
            {
                metric = (measureMethod == Consts.MeasuremnetMethod.METHOD_METERS) ? AmazeDictionary.get("ScaleKM") : AmazeDictionary.get("MilesMap");
            }
            retVal = unitInWholeWords + metric;

            return retVal;
        }

        /// <summary>
        /// Rounds to one significant digit by repeated half-up rounding at each power of ten.
        /// Example: 1234 becomes 1230, then 1200, then 1000; since each step starts from the
        /// rounded value, 1450 becomes 1500, then 2000.
        /// </summary>
        private int round(int units)
        {
            String unitsStringLength = units.ToString();

            int rounder = 1;
            if (unitsStringLength.Length - 1 > 0)
            {
                for (int j = 0; j < unitsStringLength.Length - 1; j++)
                {
                    rounder = rounder * 10;
                    units = ((units + 5 * (rounder / 10)) / rounder) * rounder;
                }
            }

            return units;
        }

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
            this.BackColor = Theme.SCALE_BAR_DEF_BACKGROUND_COLOR;
        }

        #endregion
    }
}
