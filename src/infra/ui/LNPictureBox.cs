/*
 * A picture box that fills its background with BackColor when it has no image, and paints its
 * background the usual way when it has one.
 */
using System.Windows.Forms;
using System.Drawing;

namespace com.renvavo.infra.ui
{
    public class LNPictureBox : PictureBox
    {
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        
            if (this.Image == null)
            {
                SolidBrush backBrush = new SolidBrush(this.BackColor);
                e.Graphics.FillRectangle(backBrush, 0, 0, this.ClientSize.Width, this.ClientSize.Height);
                backBrush.Dispose();
            }
            else
            {
                base.OnPaintBackground(e);
            }
        }

        
    }
}
