/*
 * Paints like a plain picture box, then calls LNScreen.trySIP after every paint.
 */
using System.Windows.Forms;
using com.renvavo.amaze.screens;

namespace com.renvavo.infra.ui
{
    public class PictureBoxWrap : PictureBox
    {
        #region Methods

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            LNScreen.trySIP();
        }

        #endregion
    }
}
