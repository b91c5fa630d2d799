/*
 * Draws the next-turn box: an icon for the upcoming DrivingDirection and the remaining distance to
 * that turn, using the same DataManager, theme colors and font size as TbtRuler. Painting comes
 * from outside through PaintTBTItem, which moves the call onto the control's thread.
 * paintItemContent caches the last direction and the last distance, so the panel and the label
 * change only when a value is new. In portrait the distance is written in a strip at the bottom of
 * the box; in landscape it gets its own bordered box to the left.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.screens;
using com.renvavo.util;
using com.renvavo.infra.ui;
using Microsoft.Win32;


namespace com.renvavo.amaze.uiitems
{
    public class TbtRulerDirection : LnContainer
    {
        /// <summary>
        /// Filled by formatMetersToDistanceString and joined into distanceToNextLabel.
        /// </summary>
        private String[] dest = new String[2];
        private delegate void PaintTBTItemCallback(System.Drawing.Graphics g);
        private delegate void RefreshItemCallback();



        private MainFSM mainFsm;
        private DataManager dataManager;

        /// <summary>
        /// Last distance read, so the label is rebuilt only when the distance changes.
        /// </summary>
        private int remainingDistanceToNextTurn;

        private int imageHeight;
        private int imageWidth;

        private DrivingDirection nextDrivingDirection;

        private string distanceToNextLabel;
        /// <summary>
        /// paintItemContent gives this panel each new non-null direction and passes its BackColor
        /// to the icon lookup. addDDImagePanel replaces it with a panel that is added to Controls;
        /// the constructor's panel is not added.
        /// </summary>
        private DDImagePanel directionImagePanel;
        private bool animate;

        /// <summary>
        /// set the control to paint the image as with rotation (animation) or not
        /// used when thisd item is constructed from othere items Bmp paint, callram, Taxi mode.
        /// should be a mess - maily because the code belong to TBT items...
        /// </summary>
        public bool Animate
        {
            get { return animate; }
            set { animate = value; }
        }


        private System.ComponentModel.IContainer components;
        

        public TbtRulerDirection(Point startPoint, Size controlSize)
        {
            mainFsm = MainFSM.getInstance();
            dataManager = mainFsm.m_dataManager;
            bool isNightMode = dataManager.NightModeOn;
            Location = startPoint;
            Size = controlSize;
            // These colors follow the night mode at construction time, while paintItemContent
            // reads NightModeOn again for its own brushes. Setting BorderWidth also makes
            // LnContainer work out its half width.
            HeightOnCreation = Size.Height;
            BorderColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER;
            BorderWidth = Theme.TBT_BORDER_WIDTH;
            BackColor = isNightMode ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND;
            ForeColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT;
            directionImagePanel = new DDImagePanel(true);
            InitializeComponent();
        }
        /// <summary>
        /// Overrides LnContainer's paint without calling it, so the container's background image
        /// and border are not drawn; this method fills and borders its own box.
        /// </summary>
        public override void paintItemContent(Graphics g)
        {
            DrivingDirection nextdriveDir = dataManager.getNextDrivingDirection();

            Rectangle rect = new Rectangle(this.Location.X, this.Location.Y, this.Size.Width - 1, this.Size.Height - 1);

            StringFormat sf = new StringFormat();
            LNScreen currentScreen=MainFSM.getInstance().getCurrentScreenManager().screen;
            // Landscape is judged from the current screen's client size, not from this control's
            // size.
            bool isLandscapeMode=currentScreen.ClientSize.Width>currentScreen.ClientSize.Height;
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            SolidBrush fill = new SolidBrush(dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND);
            Pen border = new Pen(dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER, Theme.TBT_BORDER_WIDTH / 2f);
            SolidBrush brush = new SolidBrush(dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT);

            // The bottom text strip is always FONT_SIZE + 6 * TBT_BORDER_WIDTH high: yOffSet steps
            // that far up from the bottom edge and height measures back down. With a border width
            // of 4 that gives 12 + 24 = 36 pixels.
            int yOffSet = rect.Y + rect.Height - TbtRuler.FONT_SIZE - 6 * Theme.TBT_BORDER_WIDTH;
            int height = rect.Height - (yOffSet - rect.Y);
            int width = rect.Width;
            // In landscape the label sits outside the box, so the icon may use the full height; in
            // portrait the icon gives up the strip.
            int imageMaxHeight = isLandscapeMode ? rect.Height : rect.Height - height;

            // A null direction is recorded but not passed to the panel, so the panel keeps its
            // last direction.
            if (nextDrivingDirection != nextdriveDir)
            {
                nextDrivingDirection = nextdriveDir;
                if (nextdriveDir != null)
                    directionImagePanel.nextDrivingDirection = nextdriveDir;
            }

            // The icon is fetched on every paint. It is drawn inset by one border width at the
            // left, top and right, with its target height two border widths shorter than the
            // image; the whole source image is used.
            Image dirSignImage = DrivingDirection.getIcon(width, imageMaxHeight, directionImagePanel.BackColor, nextdriveDir);

            g.FillRectangle(fill, rect);
            g.DrawRectangle(border, rect);
            // draw image - and allow and empty direction image -> no turn
            if (dirSignImage != null)
                g.DrawImage(dirSignImage,
                    new Rectangle(rect.X + Theme.TBT_BORDER_WIDTH, rect.Y + Theme.TBT_BORDER_WIDTH,
                    rect.Width - 2 * Theme.TBT_BORDER_WIDTH, dirSignImage.Height - 2 * Theme.TBT_BORDER_WIDTH),
                    0, 0, dirSignImage.Width, dirSignImage.Height, GraphicsUnit.Pixel,
                    ImageManager.getInstance().imageAttrTransparent);

            // get remaining distance
            int tmpRemainingDistanceToNextTurn = dataManager.getNavigationRemainingDistanceToNextTurn();
            // -1 clears the label instead of formatting it.
            if (remainingDistanceToNextTurn != tmpRemainingDistanceToNextTurn)
            {
                remainingDistanceToNextTurn = tmpRemainingDistanceToNextTurn;
                if (tmpRemainingDistanceToNextTurn > -1)
                {
                    // Distances below 100000 set the formatter's last argument: 2500 sets it and
                    // 150000 does not.
                    bool isInShortDistance = tmpRemainingDistanceToNextTurn < 100000;
                    StringUtils.getInstance().formatMetersToDistanceString(tmpRemainingDistanceToNextTurn,
                                dataManager.userSettings.MeasurmentMethod, dest, false, false, isInShortDistance);
                    distanceToNextLabel = StringUtils.concatStringArray(dest, "", true);
                }
                else
                    distanceToNextLabel = "";
            }

            fill.Dispose();
            border.Dispose();
            brush.Dispose();
            fill = null;
            border = null;
            brush = null;

            fill = new SolidBrush(dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND);
            border = new Pen(dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER, Theme.TBT_BORDER_WIDTH / 2f);
            brush = new SolidBrush(dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT);
            Rectangle localRect;
            // In landscape the label box moves one control width left plus a border width; with X
            // 300, width 100 and border 4 it starts at 300 - 100 - 4 = 196.
            if (isLandscapeMode)
                localRect = new Rectangle(rect.X - Size.Width - (int)((Theme.TBT_BORDER_WIDTH / 2f)) * 2, yOffSet, rect.Width, height);
            else
                localRect = new Rectangle(rect.X, yOffSet, rect.Width, height);
            RectangleF fLocalRect = new RectangleF((float)localRect.X, (float)yOffSet, (float)localRect.Width, (float)height);
            // Only the landscape box gets its own fill and border; in portrait the text sits
            // inside the box already drawn.
            if (isLandscapeMode)
            {
                g.FillRectangle(fill, localRect);
                g.DrawRectangle(border, localRect);
            }
            g.DrawString(distanceToNextLabel, new Font(FontFamily.GenericSansSerif, TbtRuler.FONT_SIZE, FontStyle.Bold), brush, fLocalRect, sf);
            fill.Dispose();
            border.Dispose();
            brush.Dispose();
        }

        public void PaintTBTItem(Graphics g)
        {
            // Replays the call through Invoke when it comes from another thread; nothing is drawn
            // while the control is hidden.
            if (this.InvokeRequired)
            {
                PaintTBTItemCallback d = new PaintTBTItemCallback(PaintTBTItem);
                this.Invoke(d, new object[] { g });
                return;
            }
            // if visible
            if (this.Visible)
            {
                paintItemContent(g);
            }


        }

        /// <summary>
        /// Builds a bold FONT_SIZE label that is named after its text and takes the container's
        /// colors, adds it to Controls, and returns it for further setup.
        /// </summary>
        protected LnSelectedLabel addLNLabel(string text, Point StartPoint, Size ControlSize)
        {
            LnSelectedLabel label = new LnSelectedLabel(false);
            label.Text = text;
            label.Name = label.Text;
            label.Location = StartPoint;
            label.Size = ControlSize;
            label.Transparency = LNImagePanel.TransparencyStatus.BackgroundColor;
            label.BackColor = BackColor;
            label.Font = new Font(FontFamily.GenericSansSerif, TbtRuler.FONT_SIZE, FontStyle.Bold);
            label.BorderColor = BorderColor;
            label.ForeColor = ForeColor;
            this.Controls.Add(label);
            return label;

        }

        /// <summary>
        /// Replaces directionImagePanel with a new panel sized to the image and adds it to
        /// Controls. Returns the panel's index in Controls, or -1 if adding throws; later paints
        /// push directions into this panel.
        /// </summary>
        public int addDDImagePanel(Image image, Point StartPoint)
        {
            directionImagePanel = new DDImagePanel(false);
            directionImagePanel.OnTopImage = image;
            directionImagePanel.BackColor = BackColor;
            directionImagePanel.Location = StartPoint;
            directionImagePanel.Size = directionImagePanel.OnTopImage.Size;

            try
            {
                Controls.Add(directionImagePanel);

            }
            catch (Exception e)
            {
                return -1;
            }
            return Controls.IndexOf(directionImagePanel);
        }

        public void refreshItem()
        {
            if (this.InvokeRequired)
            {
                RefreshItemCallback d = new RefreshItemCallback(refreshItem);
                this.Invoke(d, null);
                return;
            }

            Refresh();
        }

 
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // LnContainer's Dispose also disposes each child control, so labels and panels added
            // here are released with the ruler.
            base.Dispose(disposing);
        }

        #region Component Designer generated code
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
