/*
 * Draws a two-box ruler with the remaining time and remaining distance to the destination, read
 * from the DataManager held by the MainFSM singleton. Callers paint it through PaintTBTItem with a
 * Graphics they supply and ask for a repaint through refreshItem; both first move the call onto
 * the control's thread. paintItemContent rebuilds a label only when its value has changed since
 * the last paint, then fills, borders and writes the time box above the distance box.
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
using Microsoft.Win32;



namespace com.renvavo.amaze.uiitems
{
    public class TbtRuler : System.Windows.Forms.Control
    {
        /// <summary>
        /// Two-slot buffer that the StringUtils formatters fill and concatStringArray joins; time
        /// and distance reuse it in turn, so each label is joined before the other formatter
        /// overwrites it.
        /// </summary>
        private String[] dest = new String[2];

        /// <summary>
        /// Used with Invoke to replay PaintTBTItem and refreshItem on the control's thread.
        /// </summary>
        private delegate void PaintTBTItemCallback(System.Drawing.Graphics g);
        private delegate void RefreshItemCallback();



        /// <summary>
        /// TbtRulerDirection also reads FONT_SIZE, so both rulers draw text at the same size.
        /// </summary>
        public const int FONT_SIZE = 12;
        public const int PADDING = 8;

        private MainFSM mainFsm;
        private DataManager dataManager;
        /// <summary>
        /// Last values seen by paintItemContent. Both start at 0, so a first reading of 0 leaves
        /// its label unset.
        /// </summary>
        private int remainingDistanceToDestination;
        private int remainingTimeToDestination;
        private string distanceToDestinationLabel;
        private string timeToDestinationLabel;

        private System.ComponentModel.IContainer components;


        public TbtRuler(Point StartPoint, Size controlSize)
        {
            InitializeComponent();
            mainFsm = MainFSM.getInstance();
            dataManager = mainFsm.m_dataManager;
            Location = StartPoint;
            Size = controlSize;
        }

        protected void paintItemContent(Graphics g)
        {
            DrivingDirection nextdriveDir = dataManager.getNextDrivingDirection();

            int tmpRemainingTimeToDestination = dataManager.getNavigationRemainingTimeToDestination();
            int tmpRemainingDistanceToDestination = dataManager.getNavigationRemainingDistanceToDestination();

            // The time is formatted into dest on every change, but the label is replaced only for
            // values above -1, so -1 keeps the old time text, while the distance label below is
            // cleared to an empty string.
            if (remainingTimeToDestination != tmpRemainingTimeToDestination)
            {
                StringUtils.getInstance().formatSecondsToTimeString(tmpRemainingTimeToDestination, dest, false);
                remainingTimeToDestination = tmpRemainingTimeToDestination;
                if (tmpRemainingTimeToDestination > -1)
                    timeToDestinationLabel = StringUtils.concatStringArray(dest, (string)null);
            }
            if (remainingDistanceToDestination != tmpRemainingDistanceToDestination)
            {
                remainingDistanceToDestination = tmpRemainingDistanceToDestination;
                if (tmpRemainingDistanceToDestination > -1)
                {
                    StringUtils.getInstance().formatMetersToDistanceString(tmpRemainingDistanceToDestination,
                                dataManager.userSettings.MeasurmentMethod, dest, false, false, false);
                    distanceToDestinationLabel = StringUtils.concatStringArray(dest, "", true);
                }
                else
                    distanceToDestinationLabel = "";
            }

            if (dataManager.NightModeOn)
            {
                Image etta = ImageManager.getInstance().get("notifications\\distanceLeft_icon_night.png", 24, 24);
                Image eta = ImageManager.getInstance().get("notifications\\timeLeft_icon_night.png", 24, 24);
            }
            else
            {
                Image etta = ImageManager.getInstance().get("notifications\\distanceLeft_icon.png", 24, 24);

                Image eta = ImageManager.getInstance().get("notifications\\timeLeft_icon.png", 24, 24);
            }

            Rectangle rect;
            RectangleF localRect;

            // Colors follow NightModeOn on every paint, so a mode switch shows on the next
            // repaint.
            SolidBrush fill = new SolidBrush(dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BACKGROUND : Theme.NAME_TBT_ITEM_BACKGROUND);
            float pixel_outblock = Theme.TBT_BORDER_WIDTH / 2f;
            Pen border = new Pen(dataManager.NightModeOn ? Theme.NIGHT_MODE_BOX_COLOR_BORDER : Theme.NAME_TBT_ITEM_BORDER, pixel_outblock);

            SolidBrush brush = new SolidBrush(dataManager.NightModeOn ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.DAY_MODE_COLOR_TEXT);

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            // Each box is half the client height less one pixel and is offset by Location, so the
            // Graphics passed in uses the coordinates that Location is given in.
            rect = new Rectangle(this.Location.X, this.Location.Y, this.ClientSize.Width - 1, this.ClientSize.Height / 2 - 1);
            localRect = new RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
            g.FillRectangle(fill, rect);
            g.DrawRectangle(border, rect);
            g.DrawString(timeToDestinationLabel, new Font(FontFamily.GenericSansSerif, FONT_SIZE, FontStyle.Bold), brush, localRect, sf);
            // The distance box starts below the time box with a gap of 2 * pixel_outblock, which
            // equals TBT_BORDER_WIDTH; with a height of 80 and a border width of 4, each box is 39
            // high and the second starts 43 pixels lower.
            rect = new Rectangle(rect.X, rect.Y + rect.Height + (int)(2 * pixel_outblock), rect.Width, rect.Height);
            localRect = new RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
            g.FillRectangle(fill, rect);
            g.DrawRectangle(border, rect);
            g.DrawString(distanceToDestinationLabel, new Font(FontFamily.GenericSansSerif, FONT_SIZE, FontStyle.Bold), brush, localRect, sf);
            fill.Dispose();
            border.Dispose();
            brush.Dispose();
        }

        public void PaintTBTItem(Graphics g)
        {
            // From another thread the call is replayed synchronously through Invoke, and this call
            // returns; a hidden control draws nothing.
            if (this.InvokeRequired)
            {
                PaintTBTItemCallback d = new PaintTBTItemCallback(PaintTBTItem);
                this.Invoke(d, new object[] { g });
                return;
            }
            if (Visible)
            {
                paintItemContent(g);
            }
        }

        public void refreshItem()
        {
            // Uses the same thread handoff as PaintTBTItem; Refresh then invalidates and repaints
            // the control at once.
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
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
