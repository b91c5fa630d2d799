using System;
using System.Drawing;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.multimedia.image;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using com.renvavo.amaze.tbt;
using com.renvavo.amaze.uiitems;
using Version = com.renvavo.amaze.engine.Version;

namespace com.renvavo.infra.ui
{
    ///<summary>
    ///Static class of General utilities
    ///</summary>
    class GUtils
    {
        /// <summary>
        /// Indicates real font height along the ascent-descender line
        /// </summary>
        public const int FONT_INDEX_ACTUAL_HEIGHT = 0;
        /// <summary>
        /// indicates virtual font height measure
        /// </summary>
        public const int FONT_INDEX_HEIGHT_FOR_CALC = 1;

        ///<summary>
        ///Draws a growl frame around specified rectangle bounds
        ///</summary>
        ///<param name=g>The graphics context to draw in</param>
        ///<param name=colorFill>The color of region background</param>
        ///<param name=colorBorder>The border color</param>
        ///<param name=borderThickness>The border line thickness</param>
        ///<param name=colorTitleFill>The color of the eyebrows fill area</param>
        ///<param name=x>The left X coordinate of the frame</param>
        ///<param name=y>The top Y coordinate of the frame</param>
        ///<param name=width>The width of the frame</param>
        ///<param name=height>The height of the frame</param>
        ///<param name=cornerRadius>The radius of the frame corners</param>

        public static void drawRoundedBox(Graphics g, Color colorBorder, Color colorFill, Color colorTitleFill, float borderThickness, int x, int y, int width, int height, int cornerRadius)
        {
            //Fill background
            fillRoundedBox(g, colorFill, x, y, width, height, cornerRadius);

            //Fill title
            fillRoundedBoxTitle(g, colorTitleFill, colorFill, x, y, width, height, cornerRadius);

            //Draw title border
            g.DrawLine(new Pen(colorBorder, borderThickness), x, y + cornerRadius + (height / 12), x + width, y + cornerRadius + (height / 12));

            //Draw box border
            drawRoundedBoxFrame(g, colorBorder, 2 * borderThickness, x, y, width, height, cornerRadius);
        }

        /// <summary>
        /// Paints the title band: two top corner circles plus a strip of cornerRadius + height/12
        /// rows, then repaints everything below that band in the body color.
        /// </summary>
        private static void fillRoundedBoxTitle(Graphics g, Color colorTitle, Color colorBody, int x, int y, int width, int height, int cornerRadius)
        {
            // Prepare to paint
            SolidBrush blackBrush = new SolidBrush(colorTitle);

            //Draw point like growl
            g.FillEllipse(blackBrush, x, y, 2 * cornerRadius, 2 * cornerRadius);
            g.FillEllipse(blackBrush, x + (width - 2 * cornerRadius), y, 2 * cornerRadius, 2 * cornerRadius);
            g.FillRectangle(blackBrush, x + cornerRadius, y, width - 2 * cornerRadius, cornerRadius);
            // The title band ends at y + cornerRadius + height/12, the same row drawRoundedBox
            // draws its divider on; e.g. height 120, radius 10 puts it 20 rows below y.
            g.FillRectangle(blackBrush, x, y + cornerRadius, width, height / 12);

            //Prepare to paint inner space in a different color
            SolidBrush insideBrush = new SolidBrush(colorBody);

            //Draw bottom
            g.FillRectangle(insideBrush, x, y + cornerRadius + (height / 12), width, height - 2 * cornerRadius - (height / 12));

            //Clean resources
            blackBrush.Dispose();
            insideBrush.Dispose();
        }

        /// <summary>
        /// Strokes the outline as four arcs joined by four straight edges, clockwise from the
        /// top-left corner.
        /// </summary>
        private static void drawRoundedBoxFrame(Graphics g, Color color, float thickness, int x, int y, int width, int height, int cornerRadius)
        {
            //Prepare to paint
            Pen blackpen = new Pen(color, thickness * 2);

            //Draw corners
            LNGraphicsFactory.drawArc(g, x + cornerRadius, y + cornerRadius, Math.PI, Math.PI * 3 / 2, cornerRadius, color.ToArgb(), thickness * 1.5f);
            g.DrawLine(blackpen, x + cornerRadius, y, x + width - cornerRadius, y);
            LNGraphicsFactory.drawArc(g, x + width - cornerRadius, y + cornerRadius, Math.PI * 3 / 2, 0, cornerRadius, color.ToArgb(), thickness * 1.5f);
            g.DrawLine(blackpen, x + width, y + cornerRadius, x + width, y + height - cornerRadius);
            LNGraphicsFactory.drawArc(g, x + width - cornerRadius, y + height - cornerRadius, 0, Math.PI / 2, cornerRadius, color.ToArgb(), thickness);
            g.DrawLine(blackpen, x + cornerRadius, y + height, x + width - cornerRadius, y + height);
            LNGraphicsFactory.drawArc(g, x + cornerRadius, y + height - cornerRadius, Math.PI / 2, Math.PI, cornerRadius, color.ToArgb(), thickness * 1.5f);
            g.DrawLine(blackpen, x, y + cornerRadius, x, y + height - cornerRadius);

            //Clean resources
            blackpen.Dispose();
        }

        /// <summary>
        /// A rounded fill is four corner circles plus two overlapping rectangles, one full height
        /// and one full width, so the corners are covered only by the circles.
        /// </summary>
        private static void fillRoundedBox(Graphics g, Color color, int x, int y, int width, int height, int cornerRadius)
        {
            //Prepare to paint
            SolidBrush blackpen = new SolidBrush(color);

            //Draw corners
            g.FillEllipse(blackpen, x, y, 2 * cornerRadius, 2 * cornerRadius);
            g.FillEllipse(blackpen, x + (width - 2 * cornerRadius), y, 2 * cornerRadius, 2 * cornerRadius);
            g.FillEllipse(blackpen, x + (width - 2 * cornerRadius), y + height - 2 * cornerRadius, 2 * cornerRadius, 2 * cornerRadius);
            g.FillEllipse(blackpen, x, y + height - 2 * cornerRadius, 2 * cornerRadius, 2 * cornerRadius);
            g.FillRectangle(blackpen, x + cornerRadius, y, width - 2 * cornerRadius, height);
            g.FillRectangle(blackpen, x, y + cornerRadius, width, height - 2 * cornerRadius);

            //Clean resources
            blackpen.Dispose();
        }

        /// <summary>
        /// Fills a sector by drawing concentric one-pixel arcs from radius down to 1; a radius of
        /// zero or less draws nothing.
        /// </summary>
        public static void fillArc(Graphics g, Color color, int centerX, int centerY, int radius, double radAngleStart, double radAngleEnd)
        {
            for (int r = radius; r > 0; r--)
            {
                LNGraphicsFactory.drawArc(g, centerX, centerY, radAngleStart, radAngleEnd, r, color.ToArgb(), 1);
            }
        }

        /// <summary>
        /// Looks the image up under the application folder in a subfolder chosen by the logo size;
        /// any load failure returns null, so callers must check for it.
        /// </summary>
        public static Image getImage(string relativePath)
        {
            try
            {
                Image image = new Bitmap(Consts.APPLICATION_DIR + (Version.getProvidersLogoSize() + "\\" + relativePath).Replace('\\', System.IO.Path.DirectorySeparatorChar));
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static float[] getFontHeight(float maxHeight, FontStyle style)
        {
            return getFontHeight(0, maxHeight, style);
        }

        /// <summary>
        /// Gets icons' header font measurements
        /// </summary>
        /// <param name="startingHeight">Suggested height to start with</param>
        /// <param name="maxHeight">Maximum height possible</param>
        /// <param name="style">Specific style: Regular, Bold, etc.</param>
        /// <returns>
        /// Index 0: Actual height of latine Letters
        /// Index 1: Estimated normalized heifht for calculations
        /// </returns>
        public static float[] getFontHeight(float startingHeight, float maxHeight, FontStyle style)
        {
            // Index 0 gets the measured pixel height of "X", index 1 the point size that produced
            // it.
            float[] ans = new float[2];

            //Set limits
            if (startingHeight > maxHeight)
            {
                ans[FONT_INDEX_ACTUAL_HEIGHT] = maxHeight;
                ans[FONT_INDEX_HEIGHT_FOR_CALC] = maxHeight;
                return ans;
            }
            // Size zero or negative would give an invalid font, so the search starts at one point.
            if (startingHeight <= 0)
            {
                startingHeight = 1;
            }

            // A scratch bitmap the size of the main form exists only to get a Graphics to measure
            // with.
            Image img = new Bitmap(MainFSM.getInstance().ClientSize.Width,
                MainFSM.getInstance().ClientSize.Height);
            Graphics g = Graphics.FromImage(img);

            float pixelHeight = 0;
            float pointHeight = startingHeight;
            float designedHeight = 0;
            Font fnt;
            // Grows the point size one step at a time until "X" measures at least maxHeight;
            // pixelHeight keeps the last measurement that still fit.
            do
            {
                fnt = new Font(FontFamily.GenericSansSerif, pointHeight, style);
                designedHeight = g.MeasureString("X", fnt).Height;
                pointHeight++;

                //Move Step by step
                if (designedHeight < maxHeight)
                {
                    pixelHeight = designedHeight;
                }
                fnt.Dispose();
            } while (designedHeight < maxHeight);

            // The loop has already stepped one past the size that reached maxHeight, so this steps
            // back to it.
            if (pointHeight > 0) { pointHeight--; }

            ans[FONT_INDEX_ACTUAL_HEIGHT] = pixelHeight;
            ans[FONT_INDEX_HEIGHT_FOR_CALC] = pointHeight;

            g.Dispose();
            img.Dispose();

            return ans;
        }

        #region Rotating Experiments

        /// <summary>
        /// Rotates a square icon into a smaller square of about (size - 2) * 0.707, so every output
        /// pixel samples from inside the source at any angle; e.g. 66 px in gives 45 px out.
        /// </summary>
        public static Image rotateIconImage(double degreesAngle, Image imageToRotate)
        {
            int x, y;
            double X, Y, rad;
            int iX, iY, iMax, iMax2, iXIncX, iYIncX, iXIncY, iYIncY, iXStart, iYStart;

            // Input image size
            int h = imageToRotate.Width;
            int w = imageToRotate.Height;
            // Choose a size that will be enough for any angle
            int newSize = (int)((h - 2) * 0.707106781); // sin(PI/4) 
            // calc some values
            rad = ((double)degreesAngle) * Math.PI / 180.0;
            double fSin = Math.Sin(rad);
            double fCos = Math.Cos(rad);

            // Divide everything by 2^16 to avoir 64 bit double precision ( we calculate only 32 bits precision ) 
            int dShift = 16, dFactor = 1 << dShift;
            iXIncX = (int)(fCos * dFactor);
            iYIncX = (int)(fSin * dFactor);
            iXIncY = (int)(-fSin * dFactor);
            iYIncY = (int)(fCos * dFactor);
            iMax2 = newSize / 2;
            int iDX = (h - newSize) / 2;
            int iDY = (w - newSize) / 2;
            // Start sample is the output center mapped back through the rotation, plus 0.5 for
            // rounding when truncated.
            X = (double)iDX + iMax2 + (-(double)iMax2 * fCos + -(double)iMax2 * fSin + 0.5);
            Y = (double)iDY + iMax2 - -(double)iMax2 * fSin + -(double)iMax2 * fCos + 0.5;
            iXStart = (int)(X * dFactor);
            iYStart = (int)(Y * dFactor);

            Bitmap imageSource = (Bitmap)imageToRotate;
            Rectangle rect = new Rectangle(0, 0, h, w);
            // Locking as 32bpp makes each pixel one int, so the buffer can be copied straight into
            // an int array indexed x + y * width.
            BitmapData bmpData1 = imageSource.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
            IntPtr ptr1 = bmpData1.Scan0;

            Bitmap image = new Bitmap(newSize, newSize);
            Rectangle rect2 = new Rectangle(0, 0, newSize, newSize);
            BitmapData bmpData2 = image.LockBits(rect2, ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
            IntPtr ptr2 = bmpData2.Scan0;

            // (x,y) (0,0)
            int sourceSize = imageSource.Width * imageSource.Height;
            int outSize = newSize * newSize;

            int[] sourceArray = new int[sourceSize];
            int[] outArray = new int[outSize];

            Marshal.Copy(ptr1, sourceArray, 0, sourceSize);
            imageSource.UnlockBits(bmpData1);

            for (y = 0; y < newSize; y++)
            {
                iX = iXStart;
                iY = iYStart;
                for (x = 0; x < newSize; x++)
                {
                    int inX = iX >> dShift;
                    int inY = iY >> dShift;
                    // Rows and columns are swapped when writing: the outer loop fills an output
                    // column per y.
                    outArray[y + (x * newSize)] = sourceArray[inX + (inY * h)];
                    iX += iYIncX;
                    iY += iYIncY;
                }
                iXStart += iXIncX;
                iYStart += iXIncY;
            }

            // If copying back fails the method returns null, and the output bitmap stays locked.
            try
            {

                Marshal.Copy(outArray, 0, ptr2, outSize);

                image.UnlockBits(bmpData2);
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
        #region Movement Directions

        public static int LEFT = 1;
        public static int RIGHT = 2;
        public static int UP = 3;
        public static int DOWN = 4;
        #endregion
    }
}
