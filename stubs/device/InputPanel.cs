// Stand-in for Microsoft.WindowsCE.Forms.InputPanel (the soft input panel of Windows Mobile,
// .NET Compact Framework). This host has no soft keyboard: the panel never opens, so Enabled
// always reads false, EnabledChanged never fires and Bounds is empty.
using System;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// The soft input panel. There is none here, so it stays closed.
    /// </summary>
    public class InputPanel
    {
        public InputPanel()
        {
        }

        /// <summary>
        /// Raised when the panel opens or closes; the panel never does here.
        /// </summary>
        public event EventHandler EnabledChanged;

        /// <summary>
        /// Always false: a request to open the panel is ignored because there is no panel.
        /// </summary>
        public bool Enabled
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Screen area the open panel covers: empty, as the panel never opens.
        /// </summary>
        public Rectangle Bounds
        {
            get { return Rectangle.Empty; }
        }
    }
}
