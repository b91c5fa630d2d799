using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.lntimer;
using Version = com.renvavo.amaze.engine.Version;

namespace com.renvavo.infra.ui
{
    /// <summary>
    /// Borderless message window pinned to the bottom of the current screen. A floating box shows
    /// text (or images) and closes itself after its duration; a box with buttons puts them on the
    /// two soft keys and, when one is pressed, hands its action id to MainFSM. A modal box disables
    /// the screen underneath until it closes.
    /// </summary>
    public class LNMessageBox : Form, LNTimerTask
    {
        public enum ExposedMessageBoxStyle
        {
            EXPOSED_MESSAGEBOX = Consts.LNMB_STYLE_ADVERTISEMENT
        }

        /// <summary>
        /// Returned by the exposed-status check for boxes that are not exposed; kept apart from the
        /// counts it otherwise returns.
        /// </summary>
        public enum CalledFromCaseStatement
        {
            CALLED_FROM_OTHER_OPTION = -1
        }

        private const int MARGIN = 4;

        /// <summary>
        /// Soft-key order: for right-to-left languages the two keys swap places.
        /// </summary>
        public static bool isLangLtr = Version.getDefaultIsLTR();

        /// <summary>
        /// The action chosen in the box; getString() is the action id. MainFSM reads it and clears it.
        /// </summary>
        public AmazeDataObject actionDataObject;
        public MainMenu mainMenuBar;
        /// <summary>
        /// True once the soft keys are set as the form's Menu; otherwise the caller sets mainMenuBar.
        /// </summary>
        public bool menuOk;
        public bool isInCloseProcess;

        protected int messageStyle;
        protected Color colorFrame;
        protected int borderThickness;
        protected bool isTimerOver;
        protected bool isContextMenuOpened;
        protected MenuItem menuPrimarySoftKey;
        protected MenuItem menuSecondarySoftKey;

        private bool isFloating;
        private AmazeDataObject primaryButton;
        private AmazeDataObject secondaryButton;
        /// <summary>
        /// The message on show when the box was made; it is marked handled when the box closes, so
        /// MainFSM drops it and can show the next one.
        /// </summary>
        private MessageItem messageItem;
        /// <summary>
        /// The screen a modal box disabled, enabled again on close.
        /// </summary>
        private Form disabledScreen;

        /// <summary>
        /// The control of the screen underneath that had the focus: it keeps the focus while the
        /// box is shown, so the screen keeps its selected row.
        /// </summary>
        private Control focusedControl;

        public LNMessageBox()
        {
            // The theme colours carry an alpha of 0, which a plain form refuses as BackColor.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ClientSize = new Size(MainFSM.SCREEN_WIDTH, MainFSM.SCREEN_HEIGHT);
            this.messageItem = LNScreen.messageCurrentDisplayed;
        }

        /// <summary>
        /// A modal box with buttons: each non-null button is a soft key whose object is the action
        /// id. The caller shows it.
        /// </summary>
        public LNMessageBox(MainFSM owner, string text, byte messageStyle, AmazeDataObject primaryButton, AmazeDataObject secondaryButton)
            : this()
        {
            this.Owner = owner;
            this.primaryButton = primaryButton;
            this.secondaryButton = secondaryButton;
            this.menuPrimarySoftKey = createSoftKey(primaryButton);
            this.menuSecondarySoftKey = createSoftKey(secondaryButton);
            this.mainMenuBar = new MainMenu();
            if (isLangLtr)
            {
                this.mainMenuBar.MenuItems.Add(this.menuPrimarySoftKey);
                this.mainMenuBar.MenuItems.Add(this.menuSecondarySoftKey);
            }
            else
            {
                this.mainMenuBar.MenuItems.Add(this.menuSecondarySoftKey);
                this.mainMenuBar.MenuItems.Add(this.menuPrimarySoftKey);
            }
            try
            {
                this.Menu = this.mainMenuBar;
                this.menuOk = true;
            }
            catch (NotSupportedException)
            {
                this.menuOk = false;
            }
            // Built after the menu, so the height of the menu bar is known when the box is placed.
            buildForm(new object[] { text }, new int[] { 0 }, messageStyle, true);
            disableScreen(true);
        }

        /// <summary>
        /// A floating box, shown at once; durationInSec[0] seconds later it closes (0: it stays
        /// until removed).
        /// </summary>
        public LNMessageBox(MainFSM owner, object[] textOrImageObject, int[] durationInSec, byte messageStyle, bool isModal)
            : this()
        {
            createFloatingMessageBox(owner, textOrImageObject, durationInSec, messageStyle, isModal);
            // MainFSM takes the message from the queue before it makes the box: a removal in
            // between found no box and only left the id for the queue, so the box closes now.
            if (messageItem != null && MainFSM.getInstance().m_dataManager.msgToDeleteFromQueue.Contains(messageItem.Id))
            {
                closeMessage();
            }
        }

        public bool IsFloating
        {
            get { return isFloating; }
        }

        protected void createFloatingMessageBox(Form owner, object[] textOrImageObject, int[] timeToAppearInSec, int messageStyle, bool isModal)
        {
            this.isFloating = true;
            this.Owner = owner;
            buildForm(textOrImageObject, timeToAppearInSec, messageStyle, isModal);
            disableScreen(isModal);
            Show();
        }

        /// <summary>
        /// Stacks the objects from the top, text as wrapped labels and images centred, sizes the
        /// box to them and places it at the bottom of the screen. A positive first duration starts
        /// the close timer.
        /// </summary>
        protected virtual void buildForm(object[] textOrImageObject, int[] timeToAppearInSec, int messageStyle, bool isModal)
        {
            this.messageStyle = messageStyle;
            this.Name = Version.getProjectName();
            this.Text = this.Name;
            int width = this.ClientSize.Width;
            int boundaryTopPosition = this.ClientSize.Height;
            int top = MARGIN;
            for (int idx = 0; idx < textOrImageObject.Length; idx++)
            {
                if (textOrImageObject[idx] == null)
                {
                    continue;
                }
                Control element;
                if (textOrImageObject[idx] is Image)
                {
                    PictureBox picture = new PictureBox();
                    picture.Image = (Image)textOrImageObject[idx];
                    picture.Size = picture.Image.Size;
                    element = picture;
                }
                else
                {
                    Label label = new Label();
                    label.Text = textOrImageObject[idx].ToString();
                    label.TextAlign = ContentAlignment.TopCenter;
                    // The label keeps the box width and grows by the wrapped lines.
                    using (Graphics g = this.CreateGraphics())
                    {
                        SizeF size = g.MeasureString(label.Text, label.Font, width - 2 * MARGIN);
                        label.Size = new Size(width - 2 * MARGIN, (int)Math.Ceiling(size.Height) + 1);
                    }
                    setParamByStyle(messageStyle, ref label);
                    element = label;
                }
                element.Location = new Point((width - element.Width) / 2, top);
                this.Controls.Add(element);
                top += element.Height + MARGIN;
            }
            this.ClientSize = new Size(width, top);
            this.Location = new Point(0, boundaryTopPosition - this.Height);

            if (timeToAppearInSec[0] > 0)
            {
                LNTimer.getInstance().addTaskAndVerify(this, timeToAppearInSec[0] * 1000, 1);
            }
            this.isTimerOver = false;
        }

        /// <summary>
        /// Colours by style: 0 error, 2 coupon, any other (info, question) the info colours.
        /// </summary>
        protected virtual void setParamByStyle(int mbStyle, ref Label label)
        {
            Color fontColor;
            Color backColor;
            switch (mbStyle)
            {
                case Consts.LNMB_STYLE_ERROR:
                    fontColor = Theme.LNMB_ERROR_BODY_FONT_COLOR;
                    backColor = Theme.LNMB_ERROR_BODY_BACK_COLOR;
                    this.colorFrame = Theme.LNMB_ERROR_FRAME_COLOR;
                    break;
                case Consts.LNMB_STYLE_COUPON:
                    fontColor = Theme.LNMB_COUPON_BODY_FONT_COLOR;
                    backColor = Theme.LNMB_COUPON_BODY_BACK_COLOR;
                    this.colorFrame = Theme.LNMB_COUPON_FRAME_COLOR;
                    break;
                default:
                    fontColor = Theme.LNMB_INFO_BODY_FONT_COLOR;
                    backColor = Theme.LNMB_INFO_BODY_BACK_COLOR;
                    this.colorFrame = Theme.LNMB_INFO_FRAME_COLOR;
                    break;
            }
            // The theme gives 0xRRGGBB values (alpha 0), so they are made opaque here.
            label.ForeColor = Color.FromArgb(255, fontColor);
            label.BackColor = Color.FromArgb(255, backColor);
            this.BackColor = label.BackColor;
            this.borderThickness = 1;
        }

        /// <summary>
        /// Disposes the images the box shows; called when it closes.
        /// </summary>
        protected virtual void disposeImages()
        {
            foreach (Control control in this.Controls)
            {
                if (control is PictureBox && ((PictureBox)control).Image != null)
                {
                    ((PictureBox)control).Image.Dispose();
                }
            }
        }

        /// <summary>
        /// The duration is over.
        /// </summary>
        protected virtual void timerTask()
        {
            this.isTimerOver = true;
            closeMessage();
        }

        /// <summary>
        /// Called on the LNTimer thread; timerTask runs on the UI thread.
        /// </summary>
        public void timerTaskTick()
        {
            BeginInvoke(new MethodInvoker(runTimerTask));
        }

        private void runTimerTask()
        {
            // An exception escaping a posted call would end the application under Mono.
            try
            {
                timerTask();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the box once, from any thread: stops its timer, closes the form, marks its message
        /// handled and enables the screen again. When an action was chosen, MainFSM then runs it.
        /// </summary>
        public void closeMessage()
        {
            if (isInCloseProcess)
            {
                return;
            }
            isInCloseProcess = true;
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(close));
            }
            else
            {
                close();
            }
        }

        private void close()
        {
            // The box may be closed from a soft-key handler, so nothing may escape.
            try
            {
                LNTimer.getInstance().removeTaskAndVerify(this);
                disposeImages();
                Close();
                if (messageItem != null)
                {
                    messageItem.IsMessageHandled = true;
                }
                if (disabledScreen != null)
                {
                    disabledScreen.Enabled = true;
                    // As after loseFocus, the screen's manager selects a row when the screen has
                    // none: a list built while the box was up (a page of route results).
                    if (disabledScreen == MainFSM.getInstance().CurrentScreenManager.screen && focusedIn(disabledScreen) == null)
                    {
                        MainFSM.getInstance().CurrentScreenManager.setFocus();
                    }
                }
                if (actionDataObject != null)
                {
                    MainFSM.getInstance().ChangeCurrentForm(MainFSM.getInstance().CurrentScreenManager, false);
                }
            }
            catch (Exception)
            {
            }
        }

        private void disableScreen(bool isModal)
        {
            focusedControl = focusedIn(MainFSM.getInstance().CurrentScreenManager.screen);
            if (isModal)
            {
                disabledScreen = MainFSM.getInstance().CurrentScreenManager.screen;
                disabledScreen.Enabled = false;
            }
        }

        /// <summary>
        /// The control inside parent that has the focus, or null.
        /// </summary>
        private static Control focusedIn(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                Control focused = c.Focused ? c : focusedIn(c);
                if (focused != null)
                {
                    return focused;
                }
            }
            return null;
        }

        private MenuItem createSoftKey(AmazeDataObject button)
        {
            MenuItem softKey = new MenuItem();
            softKey.Text = (button != null) ? button.getString() : "";
            softKey.Click += new EventHandler(this.softKey_Click);
            return softKey;
        }

        /// <summary>
        /// A key without a button does nothing.
        /// </summary>
        private void softKey_Click(object sender, EventArgs e)
        {
            AmazeDataObject button = (sender == this.menuPrimarySoftKey) ? this.primaryButton : this.secondaryButton;
            if (button == null)
            {
                return;
            }
            this.actionDataObject = new AmazeDataObject(button.getObject());
            closeMessage();
        }

        /// <summary>
        /// Mono gives the focus to a form it shows (whatever ShowWithoutActivation says), but the
        /// box has nothing to focus: the screen's control gets it back. A disabled screen takes no
        /// focus, so it is enabled for that. Under Mono the screen's menus stay open to the user
        /// under a box, so below a floating box (an ad, a notice) it stays enabled, and a tap
        /// still selects the row the screen's menus act on; a box with buttons keeps it disabled.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            if (value && focusedControl != null)
            {
                Form screen = focusedControl.FindForm();
                bool enabled = screen.Enabled;
                screen.Enabled = true;
                focusedControl.Focus();
                screen.Enabled = enabled || isFloating;
            }
        }

        /// <summary>
        /// The layout is in the screen's client coordinates (the whole display on the phone); the
        /// box is moved by the screen's origin so it sits over the screen.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            LNScreen screen = MainFSM.getInstance().CurrentScreenManager.screen;
            Point origin = screen.PointToScreen(Point.Empty);
            // The screen's own menu bar takes from its client height, so the box is kept above it.
            this.Location = new Point(origin.X + this.Location.X, origin.Y + Math.Min(this.Location.Y, screen.ClientSize.Height - this.Height));
            base.OnLoad(e);
        }

        /// <summary>
        /// Draws the frame in the style's colour over the edge of the box.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (borderThickness > 0)
            {
                using (Pen pen = new Pen(Color.FromArgb(255, colorFrame), borderThickness))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
                }
            }
            base.OnPaint(e);
        }
    }
}
