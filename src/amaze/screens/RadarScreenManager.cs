/*
 * Draws a radar view of nearby speed traps: a sky and provider-logo strip on top, a perspective
 * body with distance lines and coloured trapezoid bands, and two bottom labels for current speed
 * and distance to the nearest trap. build lays out the controls and renders the static body once
 * into a bitmap, then stores the current GPS position and heading. UpdateNotify is reached from
 * animate, the pause/continue menu and routeEnded. It redraws only when the position or a trap
 * coordinate changed: it clones that bitmap, has each SpeedTrapItemOnRadarScreen paint onto it,
 * and refreshes the labels. build must run first, since UpdateNotify relies on the container and
 * bitmap it creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.infra.ui;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using com.renvavo.util;
using com.renvavo.amaze.tbt;

namespace com.renvavo.amaze.screens
{
    public class RadarScreenManager : LNScreenManager
    {
        /// <summary>
        /// The band stack's bottom edge is this many times wider than its top edge.
        /// </summary>
        private const double TRAPEZOIDS_WIDTH_BOTTOM_TO_TOP_RATIO = 4;
        /// <summary>
        /// Width of the widest trapezoid row as a percentage of the body width.
        /// </summary>
        public const int RADAR_SCREEN_TRAPEZOIDS_IMAGE_WIDTH_PERCENT = 33;
        /// <summary>
        /// Pen width of the distance lines; addMileStones also subtracts it when placing each line.
        /// </summary>
        public const int RADAR_SCREEN_MILE_STONES_LINES_HEIGHT = 2;
        /// <summary>
        /// The sky strip ends, and the body begins, at this percentage of the client height.
        /// </summary>
        private const int StartPointYInPercentsOfScreenHeight = 15;
        /// <summary>
        /// Distance cap in meters: each redraw resets the nearest distance to it, and only smaller
        /// distances count as a nearest trap.
        /// </summary>
        private const int INITIAL_DISTANCE_IN_METERS = 10000;        

        public static bool shouldNightModeBeUpdated = false;

        /// <summary>
        /// The new-route and stop/pause/continue items stay in the menu only while turn-by-turn
        /// navigation is on.
        /// </summary>
        private MenuItem menuItemNewRoute;
        private MenuItem menuItemStopPauseContinue;
        private MenuItem menuItemNightMode;
        //below fields are set according to input parameters in build and are used among update mathods
        private int skyImagePanelIx = -1;

        /// <summary>
        /// Shows the teaser once per activation; finalizeScreen sets it back to true.
        /// </summary>
        private bool shouldMessageBeShown = true;

        /// <summary>
        /// Control indices returned by the screen when the labels and container are added;
        /// NON_EXISTING until build runs.
        /// </summary>
        private int distanceToTheNearestTrapIx = Consts.NON_EXISTING;
        private int speedometerIx = Consts.NON_EXISTING;
        private int visualIndicationContainerIndex = Consts.NON_EXISTING;

        /// <summary>
        /// Set by updateDistanceToNearestTrapValue during a redraw and cleared at the start of each
        /// UpdateNotify.
        /// </summary>
        private bool isDistanceToNearestSpeedTrapUpdated = false;
        private int shortestDistanceInMeters = INITIAL_DISTANCE_IN_METERS;
        /// <summary>
        /// Counts calls to updateSpeedTrapsNotOnScreenCount since the last UpdateNotify; when it
        /// equals the trap count, the labels are cleared.
        /// </summary>
        private int countSpeedTrapsNotOnScreen = 0;

        /// <summary>
        /// Body size for the trap items: the container width and its height minus the label offset,
        /// captured on each redraw.
        /// </summary>
        private int containerWidth;
        private int containerHeight;
        //GPSdata
        private Coord gpsCoord;
        /// <summary>
        /// Sine and cosine of the GPS azimuth, refreshed on every UpdateNotify that passes the
        /// renewing check, even when nothing is redrawn.
        /// </summary>
        private double sinYaw;
        private double cosYaw;

        /// <summary>
        /// Both are set by addMileStones during build and handed out through getters; they stay 0
        /// until build has run.
        /// </summary>
        private double meterPerPixel;
        private double distToScreen;

        private LnContainer mileStoneContainer;
        /// <summary>
        /// Static offsets are measured from the bold font once per process and shared by every
        /// instance; yOffsetForLabel stays 0 until the first build.
        /// </summary>
        public static int yOffsetForLabel = 0;
        private static int xOffsetForLabel = 0;
        /// <summary>
        /// Pristine body image with lines, bands and arrow; each redraw paints traps onto a clone,
        /// so it never collects trap icons.
        /// </summary>
        private System.Drawing.Image mileStonesContainerImage;
        /// <summary>
        /// Distance-line labels parsed as kilometres by addMileStones.
        /// </summary>
        private static string[] mileStones = new string[] { "0", "1", "3", "5", "7" };
        private int numberOfPreviousSpeedTraps = 0;
        /// <summary>
        /// Parallel by index to the data manager's trap array; it is rebuilt only when the trap
        /// count changes.
        /// </summary>
        private SpeedTrapItemOnRadarScreen[] speedTrapItemOnRadarScreen = null;

        public RadarScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId)
            : base(f, currentScreenManagerId)
        {
        }

        /// <summary>
        /// Builds the screen top-down: sky strip, then the body container, then two half-width
        /// labels along the bottom edge.
        /// </summary>
        public override LNScreen build()
        {
            int screenHeight = screen.getClientHeight();

            // One percent of the client height, used for the strip height and the label offset
            // padding.
            double dPercent = (double)screenHeight / 100;

            screen.StartPointYTitleByClient = (int)(StartPointYInPercentsOfScreenHeight * dPercent);

            Font f = new Font(screen.Font.Name, screen.Font.Size, FontStyle.Bold);

            screen.Title = "";
            screen.Name = "";
            int increment = 0;

            Point StartPoint = new Point(increment, 0);
            Size containerSize = new Size(0, 0);

            screen.SuspendLayout();

            System.Drawing.Image speedCamera = ImageManager.getInstance().get("notifications\\speedCamera_icon.png", 24, 24);
            System.Drawing.Image speedometer = ImageManager.getInstance().get("notifications\\currentSpeed_icon.png", 24, 24);

            // Integer division comes first, so a 240-pixel width gives 240/100*2 = 4 rather than
            // 4.8 for a 241-pixel width.
            int xStartPoint = ((Control)screen).ClientSize.Width / 100 * 2;
            int totalWidthUnderOffsets = ((Control)screen).ClientSize.Width - 2 * increment - xStartPoint;
            double PercentsFromTotalWidthUnderOffsets = (double)totalWidthUnderOffsets / 100;

            int imageHeight = Math.Max(speedometer.Height, speedCamera.Height);
            int imagePadding = 4;
            imageHeight += 2 * imagePadding;
            // This local shadows the static field: it is the top of the bottom labels, screen
            // height minus the padded icon height.
            int yOffsetForLabel = screenHeight - imageHeight;
            containerSize.Height = imageHeight;
            // Each label takes half the width left after the 2 percent margin, e.g. (240-4)/2 =
            // 118.
            containerSize.Width = totalWidthUnderOffsets / 2;

            StartPoint.X = increment;
            StartPoint.Y = yOffsetForLabel;

            LnControlProperties labelProperties = new LnControlProperties("", containerSize, StartPoint, true, true, ContentAlignment.TopLeft);
            labelProperties.ctrlfont = f;
            labelProperties.borderColor = Theme.RADAR_SCREEN_DISTANCE_TO_NEAREST_SPEED_TRAP_BORDER_COLOR;
            labelProperties.borderWidth = Theme.TBT_BORDER_WIDTH;
            labelProperties.backColor = Theme.RADAR_SCREEN_DISTANCE_TO_NEAREST_SPEED_TRAP_BACKGROUND_COLOR;
            labelProperties.definedSize = containerSize;
            labelProperties.location = StartPoint;
            labelProperties.withBorder = true;

            labelProperties.image = speedometer;
            labelProperties.imagePadding = imagePadding;

            speedometerIx = screen.addNonSelectedLabel(-1, labelProperties);

            // Right-aligns the second label, which reuses the same properties with a new location
            // and icon.
            StartPoint.X = ((Control)screen).ClientSize.Width - increment - containerSize.Width;
            labelProperties.location = new Point(StartPoint.X, yOffsetForLabel);

            labelProperties.image = speedCamera;
            distanceToTheNearestTrapIx = screen.addNonSelectedLabel(-1, labelProperties);

            System.Drawing.Image skyPlusProviderImage = getSkyAndProviderImage();
            // The sky panel covers everything above the body, from y 0 to the title start.
            skyImagePanelIx = screen.addImagePanel(skyPlusProviderImage, new Point(0, 0), new Size(((Control)screen).ClientSize.Width, screen.StartPointYTitleByClient));
            LNImagePanel skyAndProviderImagePanel = (LNImagePanel)screen.getControl(skyImagePanelIx);
            skyAndProviderImagePanel.Transparency = LNImagePanel.TransparencyStatus.BackgroundImageNonTransparentOnTopImage;
            skyPlusProviderImage = null;

            totalWidthUnderOffsets = ((Control)screen).ClientSize.Width - 2 * increment;

            StartPoint.Y = yOffsetForLabel;

            // The body fills the space between the sky strip and the labels; StartPoint.Y still
            // holds the label top.
            mileStoneContainer = addVisualContainer(StartPoint, totalWidthUnderOffsets);
            // Same size as the container, so clones can later become its background unscaled.
            mileStonesContainerImage = new Bitmap(mileStoneContainer.Width, mileStoneContainer.Height);

            Graphics g = Graphics.FromImage(mileStonesContainerImage);
            SolidBrush brush = new SolidBrush(Theme.RADAR_SCREEN_BACKGROUND_COLOR);
            g.FillRectangle(brush, 0, 0, mileStoneContainer.Width, mileStoneContainer.Height);
            brush.Dispose();
            
            // Measures a digit height and width once, padded by 1 percent of the height and width,
            // to place the distance labels.
            if (RadarScreenManager.yOffsetForLabel == 0)
            {
                SizeF labelSize = g.MeasureString("1", f);
                RadarScreenManager.yOffsetForLabel = (int)(labelSize.Height + dPercent);
                RadarScreenManager.xOffsetForLabel = (int)(labelSize.Width + PercentsFromTotalWidthUnderOffsets);
            }
            
            // Order matters: lines first, then the bands over them, then the GPS arrow on top.
            addMileStones(g, f, mileStoneContainer.Width, mileStoneContainer.Height);
            addTrapezoidsImage(g, mileStoneContainer.Width, mileStoneContainer.Height);
            addGPSIcon(g, mileStoneContainer.Width, mileStoneContainer.Height);

            BuildBasicMenu();

            screen.build(false);

            screen.ResumeLayout(false);

            // f is not disposed: the two labels keep painting with it.

            this.setParametersCurrentGPSData();

            return screen;
        }

        /// <summary>
        /// Shows the teaser only when the data manager does not report 1 for the feature code
        /// checked, and only on the first activation since finalizeScreen.
        /// </summary>
        public override void ActivateScreen()
        {
            if (shouldMessageBeShown && dataManager.isFunctionalitySupported(2001000) != 1)
            {
                addTeaserMessage();
                shouldMessageBeShown = false;
            }

            base.ActivateScreen();
        }

        /// <summary>
        /// Resets the teaser flag so the next activation can show it again.
        /// </summary>
        public override bool finalizeScreen(DataManager dm)
        {
            shouldMessageBeShown = true;
            return base.finalizeScreen(dataManager);
        }

        /// <summary>
        /// Returns the day or night sky image with the provider logo, if one exists, drawn at its
        /// top-right corner.
        /// </summary>
        private System.Drawing.Image getSkyAndProviderImage()
        {
            System.Drawing.Image result;
            if (dataManager.NightModeOn)
            {
                result = ImageManager.getInstance().get("app\\sky_night.png");
            }
            else
            {
                result = ImageManager.getInstance().get("app\\sky.png");
            }

            System.Drawing.Image brandImage = StorageManager.getInstance().getBrandImage(dataManager.userSettings.getSpeedTrapProviderLogoName());

            if (brandImage != null)
            {
                // Draws the logo right-aligned to the client width, so it sits at the strip's
                // right edge.
                Graphics g = Graphics.FromImage(result);
                g.DrawImage(brandImage, ((Control)screen).ClientSize.Width - brandImage.Width, 0);
            }
            brandImage = null;
            return result;
        }

        /// <summary>
        /// Converts the azimuth from degrees to radians through LNGraphicsFactory before taking
        /// sine and cosine.
        /// </summary>
        private void setParametersCurrentGPSData()
        {
            this.gpsCoord = this.dataManager.getGpsCoord();
            double radYaw = LNGraphicsFactory.toRadians(this.dataManager.getGpsAzimuth());
            this.sinYaw = Math.Sin(radYaw);
            this.cosYaw = Math.Cos(radYaw);
        }

        private LnContainer addVisualContainer(Point StartPoint, int containerWidth)
        {
            // The body height is the gap between the title start and the incoming label top;
            // StartPoint is a struct copy, so the caller's value is unchanged.
            int bodyHeight = StartPoint.Y - screen.StartPointYTitleByClient;

            StartPoint.X = 0;
            StartPoint.Y = screen.StartPointYTitleByClient;

            LnControlProperties containerProperty = new LnControlProperties("", containerWidth, bodyHeight, StartPoint);
            containerProperty.borderColor = Theme.NAME_TBT_ITEM_BORDER;
            containerProperty.withBorder = false;
            containerProperty.fontColor = Theme.DAY_MODE_COLOR_TEXT;
            containerProperty.backColor = Theme.RADAR_SCREEN_BACKGROUND_COLOR;

            visualIndicationContainerIndex = screen.addContainer(containerProperty);

            LnContainer visualIndicationContainer = (LnContainer)screen.getControl(visualIndicationContainerIndex);
            // With scrolling off, nothing drawn past the edges expands the container.
            visualIndicationContainer.AutoScroll = false;
            return visualIndicationContainer;
        }

        private void addGPSIcon(Graphics g, int bodyWidth, int bodyHeight)
        {
            OnMapImage gpsImage = new OnMapImage(null, ImageManager.getInstance().get("onMap\\3DArrow.png"), Consts.MAP_ITEM_ALIGN.BOTTOM_CENTER, true);
            // Anchored bottom-centre at the body's bottom middle, so the arrow marks the viewer's
            // position at the base of the perspective.
            gpsImage.PointCord = new Point(bodyWidth / 2,  bodyHeight);
            gpsImage.paintItemContent(g);
            gpsImage = null;
        }

        private void addMileStones(Graphics g, Font labelFont, int bodyWidth, int bodyHeight)
        {
            // Works in a body shortened by the label offset, then adds the offset back to each
            // line, leaving room above the top line for its label.
            bodyHeight -= yOffsetForLabel;
            // The virtual eye distance is twice the body diagonal; it and meterPerPixel come from
            // the pitch constants and are stored for the trap items.
            distToScreen = Math.Sqrt(bodyWidth * bodyWidth + bodyHeight * bodyHeight) * 2;
            meterPerPixel = 7250 * (Consts.COS_PITCH - Consts.SIN_PITCH * bodyHeight / distToScreen) / bodyHeight;

            Pen p = new Pen(Theme.RADAR_SCREEN_MILE_STONES_LINES_COLOR, RADAR_SCREEN_MILE_STONES_LINES_HEIGHT);
            SolidBrush textBrush = new SolidBrush(Theme.RADAR_SCREEN_MILESTONES_CONTAINER_TEXT_COLOR);

            int labelXCoord = bodyWidth - xOffsetForLabel;

            for (int i = 0; i < mileStones.Length; i++)
            {
                // Converts the milestone kilometres to pixels on the flat ground plane at the
                // bottom row's scale.
                double dist = int.Parse(mileStones[i]) * 1000d / meterPerPixel;
                double sinX = dist * Consts.COS_PITCH;
                double pitchY = dist * Consts.SIN_PITCH;
                // Perspective division: the farther the mark, the larger pitchY and the more the
                // distance is compressed toward the top.
                sinX = sinX * distToScreen / (distToScreen + pitchY);
                // For "0" the distance is 0, so the line lands at bodyHeight - 2 + offset, which
                // is the container height minus the pen width.
                int yPoint = (int)(bodyHeight - sinX - p.Width + 0.5) + RadarScreenManager.yOffsetForLabel;
                g.DrawLine(p, 0, yPoint, bodyWidth, yPoint);
                // Draws the label one label-height above its line, right-aligned by
                // xOffsetForLabel.
                g.DrawString(mileStones[i], labelFont, textBrush, labelXCoord, yPoint - RadarScreenManager.yOffsetForLabel);
            }
            
            textBrush.Dispose();
            p.Dispose();
        }

        /// <summary>
        /// Draws one filled band per theme colour, stacked from the top with 2-pixel gaps, widening
        /// from a quarter of the stack width at the top to the full width at the bottom.
        /// </summary>
        private void addTrapezoidsImage(Graphics g, int bodyWidth, int bodyHeight)
        {
            bodyHeight -= yOffsetForLabel;
            // E.g. body width 240 gives 79; top width 19.75; halfWidthDiff 29.625.
            int trapezoidsImageWidth = bodyWidth * RADAR_SCREEN_TRAPEZOIDS_IMAGE_WIDTH_PERCENT / 100;
            double trapezoidTopWidth = trapezoidsImageWidth / TRAPEZOIDS_WIDTH_BOTTOM_TO_TOP_RATIO;
            int trapezoidsTotalHeight = bodyHeight;
            double halfWidthDiff = (trapezoidsImageWidth - trapezoidTopWidth) / 2;

            int numberOfTrapezoids = Theme.RADAR_SCREEN_TRAPEZOID_COLORS.Length;
            // Integer arithmetic: height 200 with 4 colours gives (200-6)/4 = 48, dropping the
            // half pixel.
            double lineHeight = (trapezoidsTotalHeight - 2 * (numberOfTrapezoids - 1)) / numberOfTrapezoids;

            for (int i = 0; i < numberOfTrapezoids; i++)
            {
                double acumulativeTopY = (lineHeight + 2) * i;
                double acumulativeBottomY = acumulativeTopY + lineHeight;

                // The inset shrinks linearly with depth: at y 0 it is 29.625 rounded to 30, so the
                // top row spans 79-60 = 19 pixels.
                int x1 = (int)(halfWidthDiff - halfWidthDiff * acumulativeTopY / trapezoidsTotalHeight + 0.5);
                int y1 = (int)(acumulativeTopY + 0.5) + yOffsetForLabel / 2;
                int x2 = trapezoidsImageWidth - x1;
                int y2 = y1;

                int x3 = (int)(halfWidthDiff - halfWidthDiff * acumulativeBottomY / trapezoidsTotalHeight + 0.5);
                int y3 = (int)(acumulativeBottomY + 0.5) + yOffsetForLabel / 2;
                int x4 = trapezoidsImageWidth - x3;
                int y4 = y3;

                // Centres each edge in the body, e.g. (240-19)/2 = 110 for the top row.
                int xStart = (bodyWidth - Math.Abs(x2 - x1)) / 2;
                int xEnd = (bodyWidth - Math.Abs(x4 - x3)) / 2;

                LNGraphicsFactory.drawRect(
                    g,
                    xStart,
                    y1,
                    xStart + Math.Abs(x1 - x2),
                    y2,
                    xEnd + Math.Abs(x4 - x3),
                    y4,
                    xEnd,
                    y3,
                    Theme.RADAR_SCREEN_TRAPEZOID_COLORS[i],
                    true);
            }
        }

        /// <summary>
        /// Creates or updates one radar item per trap, paints all of them onto the cloned
        /// background, then updates or clears the bottom labels.
        /// </summary>
        private void addSpeedTrapItems()
        {
            SpeedTrapItem[] speedtraps = this.dataManager.getSpeedTrapItems();

            if (speedtraps != null)
            {
                // When the count changes, all items are recreated from scratch; otherwise existing
                // items take the new coordinates in place and recompute their position.
                if (this.numberOfPreviousSpeedTraps != speedtraps.Length)
                {
                    this.numberOfPreviousSpeedTraps = speedtraps.Length;
                    this.speedTrapItemOnRadarScreen = new SpeedTrapItemOnRadarScreen[this.numberOfPreviousSpeedTraps];

                    for (int i = 0; i < speedtraps.Length; i++)
                    {
                        this.speedTrapItemOnRadarScreen[i] = new SpeedTrapItemOnRadarScreen(speedtraps[i].Coordinate, this);
                    }
                }
                else
                {
                    for (int i = 0; i < speedtraps.Length; i++)
                    {
                        this.speedTrapItemOnRadarScreen[i].PinCord = speedtraps[i].Coordinate;
                        this.speedTrapItemOnRadarScreen[i].setXY();
                    }
                }

                for (int i = 0; i < speedtraps.Length; i++)
                {
                    // Each item gets its own Graphics on the container background, disposed right
                    // after painting.
                    using (Graphics trapGraphics = Graphics.FromImage(this.mileStoneContainer.getBkImage()))
                    {
                        this.speedTrapItemOnRadarScreen[i].paintItemContent(trapGraphics);
                    }
                }

                // If any item reported a distance under the cap, both labels are shown. If every
                // item reported being off screen, they are cleared. Otherwise they keep their
                // previous text.
                if (this.isDistanceToNearestSpeedTrapUpdated)
                {
                    this.updateDistanceToNearestTrapAndSpeed(false);
                }
                else
                {
                    if (this.countSpeedTrapsNotOnScreen == speedtraps.Length)
                    {
                        this.updateDistanceToNearestTrapAndSpeed(true);
                    }
                }
            }
        }

        private delegate void UpdateNotifyCallBack(MainFSM.SCREENS screenID);

        /// <summary>
        /// Runs on the UI thread; calls from other threads are re-dispatched synchronously through
        /// Invoke.
        /// </summary>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            if (screen.InvokeRequired)
            {
                UpdateNotifyCallBack callback = new UpdateNotifyCallBack(UpdateNotify);
                this.screen.Invoke(callback, new object[] { screenID });
                return;
            }

            // Per-redraw counters are reset before any early return.
            this.isDistanceToNearestSpeedTrapUpdated = false;
            this.countSpeedTrapsNotOnScreen = 0;

            //Check if we are in renewing cycle:
            //1.7 checking speed traps is done in a separate thread - so we need to check if we really need to update the screen
            //and to refresh the GUI
            if (this.dataManager.isInSpeedTrapsRenewing)
            {
                return;
            }

            SpeedTrapItem[] newSpeedTraps = this.dataManager.getSpeedTrapItems();

            // A redraw is skipped only when the position is unchanged and every trap matches its
            // on-screen item by index.
            bool toUpdateCoords = !this.gpsCoord.compare(this.dataManager.getGpsCoord());
            bool toNotUpdate = (newSpeedTraps != null) && (this.speedTrapItemOnRadarScreen != null) && (this.speedTrapItemOnRadarScreen.Length == newSpeedTraps.Length) && !toUpdateCoords;

            this.setParametersCurrentGPSData();

            if (toNotUpdate)
            {
                for (int i = 0; i < newSpeedTraps.Length; i++)
                {
                    if (!newSpeedTraps[i].Coordinate.compare(this.speedTrapItemOnRadarScreen[i].PinCord))
                    {
                        toNotUpdate = false;
                        break;
                    }
                }
            }

            if (toNotUpdate)
            {
                return;
            }

            // Starts from a clone of the pristine body so old trap icons disappear.
            System.Drawing.Image bkImage = (System.Drawing.Image)this.mileStonesContainerImage.Clone();
            this.mileStoneContainer.setBkImageAsIs(bkImage);

            this.containerWidth = this.mileStoneContainer.Width;
            this.containerHeight = this.mileStoneContainer.Height - yOffsetForLabel;

            // Resets the nearest distance so only this redraw's reports count.
            this.shortestDistanceInMeters = INITIAL_DISTANCE_IN_METERS;

            try
            {
                if (newSpeedTraps != null && newSpeedTraps.Length > 0)
                {
                    this.addSpeedTrapItems();
                }
                else
                {
                    // With no traps, both labels are blanked.
                    this.updateDistanceToNearestTrapAndSpeed(true);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                mileStoneContainer.Refresh();
            }
        }        

        /// <summary>
        /// Periodic tick: the traps and labels follow the position (UpdateNotify returns at once
        /// when neither the position nor the traps changed).
        /// </summary>
        public override bool animate()
        {
            // Calls UpdateNotify every tick after the base animation; it returns early unless
            // something changed.
            bool screenHasChanged = base.animate();
            UpdateNotify(screenManagerId);
            return screenHasChanged;
        }

        public double getBodyMeterPerPixel()
        {
            return this.meterPerPixel;
        }

        public int getBodyHeight()
        {
            return this.containerHeight;
        }

        public int getBodyWidth()
        {
            return this.containerWidth;
        }

        public void updateSpeedTrapsNotOnScreenCount()
        {
            this.countSpeedTrapsNotOnScreen++;
        }

        public double getDistanceToScreen()
        {
            return this.distToScreen;
        }

        public Coord getGpsCoord()
        {
            return this.gpsCoord;
        }

        public double getSinYaw()
        {
            return this.sinYaw;
        }

        public double getCosYaw()
        {
            return this.cosYaw;
        }

        /// <summary>
        /// Keeps the minimum of the reported distances; e.g. a report of 12000 leaves the 10000 cap
        /// and the flag untouched.
        /// </summary>
        public void updateDistanceToNearestTrapValue(int newItemDistanceFromGpsInMeters)
        {
            if (newItemDistanceFromGpsInMeters < this.shortestDistanceInMeters)
            {
                this.shortestDistanceInMeters = newItemDistanceFromGpsInMeters;
                this.isDistanceToNearestSpeedTrapUpdated = true;
            }
        }

        /// <summary>
        /// True blanks both labels; false shows the nearest distance (value and unit joined by a
        /// space) and the current speed.
        /// </summary>
        public void updateDistanceToNearestTrapAndSpeed(bool toClean)
        {
            if (toClean)
            {
                this.screen.SetTextData(this.distanceToTheNearestTrapIx, "");
                this.screen.SetTextData(this.speedometerIx, "");
                return;
            }

            string[] sTextToShow = new string[2];
            StringUtils.getInstance().formatMetersToDistanceString(this.shortestDistanceInMeters, dataManager.userSettings.MeasurmentMethod, sTextToShow, false, false, true);
            string nearestSpeedTrapDistance = StringUtils.concatStringArray(sTextToShow, " ");

            this.screen.SetTextData(this.distanceToTheNearestTrapIx, nearestSpeedTrapDistance);
            this.screen.SetTextData(this.speedometerIx, this.getGpsSpeedString());
        }

        /// <summary>
        /// The night-mode and stop/pause/continue texts start empty and are filled in each time the
        /// menu pops up.
        /// </summary>
        public override void BuildBasicMenu()
        {
            //create NightMode
            this.menuItemNightMode = new MenuItem();
            this.menuItemNightMode.Text = "";
            this.menuItemNightMode.Click += new EventHandler(this.menuItemNightMode_Click);
            //create New Route
            this.menuItemNewRoute = new MenuItem();
            this.menuItemNewRoute.Text = AmazeDictionary.get("TRoutNew");
            this.menuItemNewRoute.Click += new System.EventHandler(this.menuItemNewRoute_Click);
            //create Stop Pause and Continue menu
            this.menuItemStopPauseContinue = new MenuItem();
            this.menuItemStopPauseContinue.Text = "";
            this.menuItemStopPauseContinue.Click += new System.EventHandler(this.menuItemStopPauseContinue_Click);

            MenuItem[] tempMenuItemArray = new MenuItem[3];
            tempMenuItemArray[0] = this.menuItemNightMode;
            tempMenuItemArray[1] = this.menuItemNewRoute;
            tempMenuItemArray[2] = this.menuItemStopPauseContinue;
            BuildBasicMenu(tempMenuItemArray);
            this.menuItemMenu.Popup += new EventHandler(this.menuItemMenu_Popup);
        }

        /// <summary>
        /// Relabels the night-mode toggle. It removes the route items when navigation is off and
        /// they are present, and re-adds them with the main-menu item when navigation is on and
        /// they are absent.
        /// </summary>
        private void menuItemMenu_Popup(object sender, EventArgs e)
        {
            this.menuItemNightMode.Text = this.dataManager.NightModeOn ? AmazeDictionary.get("NightModeOff") : AmazeDictionary.get("NightModeOn");
            
            bool isMenuItemIsRemoved = this.menuItemMenu.MenuItems.Contains(this.menuItemNewRoute);
            bool isNavigationOn = dataManager.isTbtOn();
          
            if (isMenuItemIsRemoved && !isNavigationOn)
            {
                this.menuItemMenu.MenuItems.Remove(this.menuItemNewRoute);
                this.menuItemMenu.MenuItems.Remove(this.menuItemStopPauseContinue);
            }
            else if (!isMenuItemIsRemoved)
            {
                if (isNavigationOn)
                {
                    // Rebuilds the whole list so the items keep a fixed order.
                    this.menuItemMenu.MenuItems.Clear();
                    this.menuItemMenu.MenuItems.Add(menuItemNightMode);
                    this.menuItemMenu.MenuItems.Add(this.menuItemNewRoute);
                    this.menuItemMenu.MenuItems.Add(this.menuItemStopPauseContinue);
                    this.menuItemMenu.MenuItems.Add(this.menuItemMainMenuScr);
                }
            }

            if (isNavigationOn)
            {
                setNavigationItemText(this.menuItemStopPauseContinue);
            }
        }


        /// <summary>
        /// Picks the label from the navigation state: stop while a demo runs, pause while real
        /// navigation runs, continue while paused.
        /// </summary>
        private void setNavigationItemText(MenuItem menuItem)
        {
            if (dataManager.isTbtOn())
            {
                if (!dataManager.isTbtPaused())
                {
                    if (dataManager.isNavigationInDemoMode())
                    {
                        menuItem.Text = AmazeDictionary.get("StopNav");
                    }
                    else
                    {
                        menuItem.Text = AmazeDictionary.get("NavPaus");
                    }
                }
                else
                {
                    menuItem.Text = AmazeDictionary.get("NavCont");
                }
            }
        }

        /// <summary>
        /// Applies the action that setNavigationItemText named, then redraws the radar.
        /// </summary>
        private void menuItemStopPauseContinue_Click(Object sender, EventArgs e)
        {
            if (dataManager.isTbtOn())
            {
                if (!dataManager.isTbtPaused())
                {
                    if (dataManager.isNavigationInDemoMode())
                    {
                        dataManager.stopTbt();
                    }
                    else
                    {
                        dataManager.pauseTbt();
                    }
                }
                else
                {
                    dataManager.continueTbt();
                }
            }
            UpdateNotify(this.screenManagerId);
        }

        private void menuItemNewRoute_Click(Object sender, EventArgs e)
        {
            // Stops navigation before opening the route screen.
            dataManager.stopTbt();
            this.screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_ROUTE);
        }

        private void menuItemNightMode_Click(Object sender, EventArgs e)
        {
            dataManager.NightModeOn = !dataManager.NightModeOn;
            LNImagePanel skyAndProviderImagePanel = (LNImagePanel)screen.getControl(this.skyImagePanelIx);
            // Rebuilds the strip for the new mode so the logo is drawn onto the matching sky
            // image.
            skyAndProviderImagePanel.OnTopImage = getSkyAndProviderImage();
            skyAndProviderImagePanel.Refresh();
        }

        private string getGpsSpeedString()
        {
            int speed = dataManager.getGpsSpeed();
            // A speed of -1 means no GPS speed, and the label shows nothing.
            if (speed == -1)
            {
                return "";
            }
            string[] sTextToShow = new string[2];

            // format the text
            StringUtils.getInstance().formatMetersPerSecondToSpeedString(speed,
                    dataManager.userSettings.MeasurmentMethod, sTextToShow);
            // Value and unit are joined with no separator, unlike the distance label.
            string sTextToShowString = StringUtils.concatStringArray(sTextToShow, "");
            
            return sTextToShowString;
        }

        /// <summary>
        /// Redraws the radar when the route ends.
        /// </summary>
        public void routeEnded()
        {
            this.UpdateNotify(this.screenManagerId);
        }
    }
}
