using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.screens;
using com.renvavo.amaze.uiitems;

namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// The map engine. It keeps the map centre (a UTM coordinate), the scale, the map type and the
    /// rotate/3D/follow-GPS modes. The view is tiled into square pages; the pages the view needs
    /// are requested from the server (RQMA) and the received images are kept in mapPagesList,
    /// which doubles as a cache. At high scales the pages are laid out in grid 5 (micro-degrees),
    /// and meterPerPixel is then in micro-degrees per pixel.
    /// </summary>
    public class Map
    {
        /// <summary>
        /// How the map may be drawn rotated. NONE draws it north-up whatever the rotate/3D flags
        /// say; BEST rotates it with high quality interpolation.
        /// </summary>
        public enum RotationOptions
        {
            ROTATE_QUALITY_NONE,
            ROTATE_QUALITY_BEST
        }

        /// <summary>
        /// WGS84, the datum of every coordinate the client sends.
        /// </summary>
        public const int DEFAULT_DATUM_ID = 0;

        /// <summary>
        /// UTM, the client's own grid (Coord.writeObject stores coordinates with grid 0).
        /// </summary>
        public const int DEFAULT_GRID_ID = 0;

        /// <summary>
        /// Grid 5: longitude and latitude in micro-degrees (LocationConverter.convertUTMToGrid5).
        /// </summary>
        private const int GEO_GRID_ID = 5;

        public const int SCALE_1000 = 1000;

        /// <summary>
        /// Scale used when a navigation starts.
        /// </summary>
        public const int DEFAULT_MAP_ROUTE_SCALE = 10 * SCALE_1000;

        /// <summary>
        /// Scale of a new map.
        /// </summary>
        private const int DEFAULT_SCALE = 25 * SCALE_1000;

        /// <summary>
        /// From this scale up the pages are requested in grid 5 instead of UTM.
        /// </summary>
        public const int START_BIG_SCALE = 1000 * SCALE_1000;

        /// <summary>
        /// Metres per pixel times 10000 for each unit of scale: a 0.2 mm screen pixel.
        /// </summary>
        public const double SCALE_TO_MPP_VECTOR = 2.0;

        /// <summary>
        /// Grid-5 units (micro-degrees) per metre, about nine (1e6 / 111320 m per degree).
        /// </summary>
        public const double HIGH_SCALE_FACTOR = 9.0;

        /// <summary>
        /// Half and full turn of longitude in micro-degrees, used to wrap grid-5 eastings.
        /// </summary>
        public const int MaxHalfLat = 180000000;
        public const int MaxLat = 360000000;

        /// <summary>
        /// Grid of the map requests now: DEFAULT_GRID_ID, or GEO_GRID_ID at high scale.
        /// </summary>
        public static int currentGridId = DEFAULT_GRID_ID;

        /// <summary>
        /// Width and height of one page in pixels.
        /// </summary>
        private const int PAGE_SIZE = 256;

        private const int MAX_PAGES_IN_REQUEST = 4;

        /// <summary>
        /// A press must move this many pixels before it counts as a drag.
        /// </summary>
        private const int DRAG_THRESHOLD = 5;

        private const int SMOOTH_JUMP_STEPS = 5;
        private const int SMOOTH_JUMP_FRAME_MILLIS = 100;
        private const int DEFAULT_FRAME_MILLIS = 300;

        /// <summary>
        /// Height of the rows the 3D view is drawn in.
        /// </summary>
        private const int BAND_3D = 2;

        private const int JUNCTION_RADIUS = 8;

        public MapPage[] mapPagesList;
        public int scale;
        public int mapType;
        /// <summary>
        /// Map units per pixel: metres, or micro-degrees at high scale.
        /// </summary>
        public float meterPerPixel;
        public int originWidth;
        public int originHeight;
        public RotationOptions rotationSupportQuality = RotationOptions.ROTATE_QUALITY_NONE;
        public ScaleBarItem scaleBarItemSmall;
        public bool bShowRouteOnMap = true;
        public Coord nextDrivingDirectionJunction;

        private DataManager dataManager;
        private Coord mapCenter;
        private bool centerByGps = false;
        private bool rotateEnable = false;
        private bool in3DMode = false;
        /// <summary>
        /// Heading the rotated map is drawn with, taken from the GPS.
        /// </summary>
        private double viewAzimuth = 0;
        private double gpsAzimuth = 0;
        private Coord lastGpsCoord;

        private Coord jumpStart;
        private Coord futureMapCenter;
        private int jumpStep;

        private int pressX, pressY;
        private Coord pressCenter;
        private bool dragging = false;

        private string layoutKey = "";
        private bool needsRepaint = false;
        private bool freed = false;

        private Bitmap mirrorImage;
        private Bitmap headUpImage;
        private Image skyImage;

        private readonly object pagesLock = new object();

        /// <summary>
        /// Creates the map around center at the default scale, as a street map. No page is
        /// requested until the map is shown.
        /// </summary>
        public Map(DataManager dataManager, Coord center)
        {
            this.dataManager = dataManager;
            this.mapCenter = new Coord(center);
            this.mapType = 0;
            setScaleValue(DEFAULT_SCALE);
            setMapSize(MainFSM.SCREEN_WIDTH, MainFSM.SCREEN_HEIGHT, RotationOptions.ROTATE_QUALITY_NONE, false);
        }

        #region centre, scale and modes

        /// <summary>
        /// A copy of the map centre, so callers may change it freely.
        /// </summary>
        public Coord getMapCenter()
        {
            return new Coord(mapCenter);
        }

        /// <summary>
        /// Puts the centre on coord and requests the pages around it.
        /// </summary>
        public void setMapCenter(Coord coord)
        {
            if (coord == null || coord.IsEmpty())
            {
                return;
            }
            lock (pagesLock)
            {
                cancelJump();
                mapCenter.copy(coord);
                needsRepaint = true;
            }
            updateView(true);
        }

        /// <summary>
        /// Moves the centre to coord at once and redraws.
        /// </summary>
        public void jumpTo(Coord coord)
        {
            if (coord == null || coord.IsEmpty())
            {
                return;
            }
            setMapCenter(coord);
            refreshMap();
        }

        /// <summary>
        /// Moves the centre to coord in a few animation steps. A target more than two screens away
        /// is jumped to at once. The target's pages are requested at the start.
        /// </summary>
        public void smoothJumpTo(Coord coord)
        {
            if (coord == null || coord.IsEmpty())
            {
                return;
            }
            double[] delta = mapCenter.distanceByXY(coord);
            double pixels = Math.Sqrt(delta[0] * delta[0] + delta[1] * delta[1]) / metresPerPixel();
            if (pixels > 2 * Math.Max(originWidth, originHeight))
            {
                jumpTo(coord);
                return;
            }
            lock (pagesLock)
            {
                jumpStart = new Coord(mapCenter);
                futureMapCenter = new Coord(coord);
                jumpStep = 0;
                layoutPages(futureMapCenter);
                requestPages();
            }
        }

        /// <summary>
        /// True while a smooth jump is on its way to a target centre.
        /// </summary>
        public bool FutureMapCenterRelevant
        {
            get { return futureMapCenter != null; }
        }

        /// <summary>
        /// Drops the pending smooth jump; the map stays where it is.
        /// </summary>
        public void resetFutureMapCenterRelevant()
        {
            lock (pagesLock)
            {
                cancelJump();
            }
        }

        private void cancelJump()
        {
            futureMapCenter = null;
            jumpStart = null;
            jumpStep = 0;
        }

        /// <summary>
        /// Pans by speed pixels for an arrow key (Keys.Left/Up/Right/Down).
        /// </summary>
        public void changeCenterCoordinate(int gameAction, int speed)
        {
            int dx = 0, dy = 0;
            switch (gameAction)
            {
                case (int)Keys.Left:
                    dx = -speed;
                    break;
                case (int)Keys.Right:
                    dx = speed;
                    break;
                case (int)Keys.Up:
                    dy = speed;
                    break;
                case (int)Keys.Down:
                    dy = -speed;
                    break;
                default:
                    return;
            }
            lock (pagesLock)
            {
                cancelJump();
                moveInMapUnits(mapCenter, dx * meterPerPixel, dy * meterPerPixel);
                needsRepaint = true;
            }
            updateView(true);
        }

        /// <summary>
        /// Centres the map on the point under the screen position (X, Y).
        /// </summary>
        public void SetMapCenterFromClick(int X, int Y)
        {
            Coord coord;
            lock (pagesLock)
            {
                coord = screenToCoord(X, Y);
            }
            if (coord != null)
            {
                setMapCenter(coord);
            }
        }

        /// <summary>
        /// Sets the scale (-1 keeps the current one) and the map type, and requests the pages.
        /// </summary>
        public void changeScale(int scale, int mapType)
        {
            setScale(scale == -1 ? this.scale : scale, mapType, 1);
        }

        /// <summary>
        /// Sets the scale and the map type. The pages are requested now when requestNow is not 0,
        /// otherwise on the next refresh.
        /// </summary>
        public void setScale(int scale, int mapType, int requestNow)
        {
            lock (pagesLock)
            {
                this.mapType = mapType;
                setScaleValue(scale);
                needsRepaint = true;
            }
            updateView(requestNow != 0);
        }

        private void setScaleValue(int newScale)
        {
            scale = newScale;
            // The scale bar takes the index of the new scale from the data manager again.
            dataManager.SelectedScaleIndex = Consts.NON_EXISTING;
            currentGridId = isHighScale() ? GEO_GRID_ID : DEFAULT_GRID_ID;
            meterPerPixel = (float)(scale * SCALE_TO_MPP_VECTOR / 10000.0);
            if (isHighScale())
            {
                meterPerPixel *= (float)HIGH_SCALE_FACTOR;
            }
        }

        public bool isHighScale()
        {
            return scale >= START_BIG_SCALE;
        }

        public int getMapType()
        {
            return mapType;
        }

        public bool isCenterByGps()
        {
            return centerByGps;
        }

        /// <summary>
        /// Turning GPS centring on moves the map to the last GPS position at once.
        /// </summary>
        public void setCenterByGps(bool centerByGps)
        {
            this.centerByGps = centerByGps;
            if (centerByGps)
            {
                Coord gps = dataManager.getGpsCoord();
                if (gps != null && !gps.IsEmpty())
                {
                    setMapCenter(gps);
                }
            }
        }

        public bool getRotateEnable()
        {
            return rotateEnable;
        }

        /// <summary>
        /// Head-up: the map turns so that the GPS heading points up.
        /// </summary>
        public void setRotateEnable(bool rotateEnable)
        {
            lock (pagesLock)
            {
                this.rotateEnable = rotateEnable;
                viewAzimuth = rotateEnable ? getGpsAzimuth() : 0;
                needsRepaint = true;
            }
            updateView(false);
        }

        public bool isIn3DMode()
        {
            return in3DMode;
        }

        /// <summary>
        /// 3D: the map is drawn as a plane seen from behind, with the sky above it.
        /// </summary>
        public void set3DMode(bool in3DMode)
        {
            lock (pagesLock)
            {
                this.in3DMode = in3DMode;
                needsRepaint = true;
            }
            updateView(false);
        }

        private bool isRotated()
        {
            return rotateEnable && rotationSupportQuality != RotationOptions.ROTATE_QUALITY_NONE;
        }

        private bool is3D()
        {
            return in3DMode && rotationSupportQuality != RotationOptions.ROTATE_QUALITY_NONE;
        }

        /// <summary>
        /// Sets the size of the map on screen and sizes the page list so that it holds twice the
        /// pages of the largest (3D) view; the extra pages are the cache.
        /// </summary>
        public void setMapSize(int width, int height, RotationOptions rotation, bool requestNow)
        {
            lock (pagesLock)
            {
                originWidth = width;
                originHeight = height;
                rotationSupportQuality = rotation;
                int side = (mirrorSide3D() + PAGE_SIZE - 1) / PAGE_SIZE + 1;
                int capacity = Math.Max(1, 2 * side * side);
                if (mapPagesList == null || mapPagesList.Length != capacity)
                {
                    MapPage[] pages = new MapPage[capacity];
                    for (int i = 0; i < capacity; i++)
                    {
                        pages[i] = (mapPagesList != null && i < mapPagesList.Length) ? mapPagesList[i] : new MapPage();
                    }
                    for (int i = capacity; mapPagesList != null && i < mapPagesList.Length; i++)
                    {
                        mapPagesList[i].reset();
                    }
                    mapPagesList = pages;
                }
                layoutKey = "";
                needsRepaint = true;
            }
            if (requestNow)
            {
                updateView(true);
            }
        }

        /// <summary>
        /// Height of the off-screen map the view is drawn from: the screen height, or the side of
        /// the square that rotation and 3D need.
        /// </summary>
        public int getMirrorMapHeight()
        {
            return mirrorHeight();
        }

        private int mirrorWidth()
        {
            if (is3D())
            {
                return mirrorSide3D();
            }
            return isRotated() ? diagonal() : originWidth;
        }

        private int mirrorHeight()
        {
            if (is3D())
            {
                return mirrorSide3D();
            }
            return isRotated() ? diagonal() : originHeight;
        }

        private int diagonal()
        {
            return (int)Math.Ceiling(Math.Sqrt((double)originWidth * originWidth + (double)originHeight * originHeight));
        }

        /// <summary>
        /// At the 3D sky line the view is twice the screen wide, so the square is at least 2W.
        /// </summary>
        private int mirrorSide3D()
        {
            return Math.Max(diagonal(), 2 * originWidth);
        }

        private double metresPerPixel()
        {
            return isHighScale() ? meterPerPixel / HIGH_SCALE_FACTOR : meterPerPixel;
        }

        #endregion

        #region route and GPS

        public void setNextDrivingDirectionJunction(Coord coord)
        {
            nextDrivingDirectionJunction = (coord == null) ? null : new Coord(coord);
            needsRepaint = true;
        }

        /// <summary>
        /// Heading of the last GPS reading in degrees; the last known one when there is no reading.
        /// </summary>
        public double getGpsAzimuth()
        {
            var record = dataManager.getGpsLocationRecord();
            if (record != null)
            {
                gpsAzimuth = record.azimuth;
            }
            return gpsAzimuth;
        }

        /// <summary>
        /// Screen point of the last GPS position, or (-1,-1) when there is none or it is off the map.
        /// </summary>
        public Point getLastGpsCoordToScreen()
        {
            Coord gps = dataManager.getGpsCoord();
            if (gps != null && !gps.IsEmpty())
            {
                lastGpsCoord = new Coord(gps);
            }
            if (lastGpsCoord == null)
            {
                return new Point(-1, -1);
            }
            Point p = coordToScreen(lastGpsCoord);
            if (p.X < 0 || p.Y < 0 || p.X >= originWidth || p.Y >= originHeight)
            {
                return new Point(-1, -1);
            }
            return p;
        }

        #endregion

        #region screen transforms

        /// <summary>
        /// Screen point of coord, or (-1,-1) when it falls behind the 3D horizon.
        /// </summary>
        public Point coordToScreen(Coord coord)
        {
            PointF p;
            if (coord == null || !toScreen(coord, viewCenterInMapUnits(), out p))
            {
                return new Point(-1, -1);
            }
            return new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }

        /// <summary>
        /// Moves coord by (offsetX, offsetY) map units given along the screen axes (x right, y up),
        /// turned by the map rotation. At high scale coord is first converted to grid 5 and is left
        /// in grid 5.
        /// </summary>
        public void offsetCoord(Coord coord, int offsetX, int offsetY, bool isHighScale)
        {
            double dx = offsetX, dy = offsetY;
            if (isRotated())
            {
                double a = viewAzimuth * Math.PI / 180.0;
                dx = offsetX * Math.Cos(a) + offsetY * Math.Sin(a);
                dy = -offsetX * Math.Sin(a) + offsetY * Math.Cos(a);
            }
            if (isHighScale)
            {
                LocationConverter.convertUTMToGrid5(coord);
            }
            coord.East += (int)Math.Round(dx);
            coord.North += (int)Math.Round(dy);
        }

        /// <summary>
        /// The centre in map units: UTM, or grid 5 at high scale.
        /// </summary>
        private Coord viewCenterInMapUnits()
        {
            Coord c = new Coord(mapCenter);
            if (isHighScale())
            {
                LocationConverter.convertUTMToGrid5(c);
            }
            return c;
        }

        /// <summary>
        /// Offset of coord from the centre in map units, north-up.
        /// </summary>
        private void offsetFromCenter(Coord coord, Coord center, out double dx, out double dy)
        {
            if (isHighScale())
            {
                Coord c = new Coord(coord);
                LocationConverter.convertUTMToGrid5(c);
                dx = wrapLongitude((double)c.East - center.East);
                dy = (double)c.North - center.North;
            }
            else
            {
                double[] d = mapCenter.distanceByXY(coord);
                dx = d[0];
                dy = d[1];
            }
        }

        private static double wrapLongitude(double dx)
        {
            if (dx > MaxHalfLat)
            {
                dx -= MaxLat;
            }
            else if (dx < -MaxHalfLat)
            {
                dx += MaxLat;
            }
            return dx;
        }

        /// <summary>
        /// Moves the UTM coordinate coord by (dx, dy) map units, north-up.
        /// </summary>
        private void moveInMapUnits(Coord coord, double dx, double dy)
        {
            if (isHighScale())
            {
                LocationConverter.convertUTMToGrid5(coord);
                coord.East = (int)Math.Round(wrapLongitude(coord.East + dx));
                coord.North += (int)Math.Round(dy);
                coord.setNorthHalf(coord.North >= 0);
                LocationConverter.convertGrid5ToUTM(coord);
            }
            else
            {
                coord.East += (int)Math.Round(dx);
                coord.North += (int)Math.Round(dy);
            }
        }

        private bool toScreen(Coord coord, Coord center, out PointF p)
        {
            double dx, dy;
            offsetFromCenter(coord, center, out dx, out dy);
            return project(dx / meterPerPixel, dy / meterPerPixel, out p);
        }

        /// <summary>
        /// Flat pixel offset from the centre (x right, y up, north-up) to a screen point. The rotated
        /// map turns the GPS heading up; in 3D the plane is seen in perspective with the centre at
        /// three quarters of the height and the mirror's far edge at the sky line (a quarter).
        /// </summary>
        private bool project(double px, double py, out PointF p)
        {
            double xr = px, yr = py;
            if (isRotated())
            {
                double a = viewAzimuth * Math.PI / 180.0;
                xr = px * Math.Cos(a) - py * Math.Sin(a);
                yr = px * Math.Sin(a) + py * Math.Cos(a);
            }
            if (is3D())
            {
                double d = mirrorSide3D() / 2.0;
                double yc = originHeight * 3 / 4.0, yh = -originHeight / 4.0;
                if (d + yr <= 0)
                {
                    p = new PointF(-1, -1);
                    return false;
                }
                double s = d / (d + yr);
                p = new PointF((float)(originWidth / 2.0 + xr * s), (float)(yh + (yc - yh) * s));
                return yr <= d;
            }
            p = new PointF((float)(originWidth / 2.0 + xr), (float)(originHeight / 2.0 - yr));
            return true;
        }

        /// <summary>
        /// Screen point to a flat pixel offset from the centre; false above the 3D sky line.
        /// </summary>
        private bool unproject(double sx, double sy, out double px, out double py)
        {
            double xr, yr;
            px = py = 0;
            if (is3D())
            {
                double d = mirrorSide3D() / 2.0;
                double yc = originHeight * 3 / 4.0, yh = -originHeight / 4.0;
                double s = (sy - yh) / (yc - yh);
                if (s <= 0.5)
                {
                    return false;
                }
                yr = d / s - d;
                xr = (sx - originWidth / 2.0) / s;
            }
            else
            {
                xr = sx - originWidth / 2.0;
                yr = originHeight / 2.0 - sy;
            }
            px = xr;
            py = yr;
            if (isRotated())
            {
                double a = viewAzimuth * Math.PI / 180.0;
                px = xr * Math.Cos(a) + yr * Math.Sin(a);
                py = -xr * Math.Sin(a) + yr * Math.Cos(a);
            }
            return true;
        }

        private Coord screenToCoord(int sx, int sy)
        {
            double px, py;
            if (!unproject(sx, sy, out px, out py))
            {
                return null;
            }
            Coord coord = new Coord(mapCenter);
            moveInMapUnits(coord, px * meterPerPixel, py * meterPerPixel);
            return coord;
        }

        #endregion

        #region pointer

        public void pointerPressed(int x, int y)
        {
            pressX = x;
            pressY = y;
            pressCenter = new Coord(mapCenter);
            dragging = false;
        }

        /// <summary>
        /// Pans the map with the pointer. Nothing moves while the map follows the GPS or is rotated,
        /// nor before the pointer left a small square around the press. True when the map moved.
        /// </summary>
        public bool pointerDragged(int x, int y)
        {
            if (pressCenter == null || centerByGps || isRotated() || is3D())
            {
                return false;
            }
            if (!dragging && Math.Abs(x - pressX) < DRAG_THRESHOLD && Math.Abs(y - pressY) < DRAG_THRESHOLD)
            {
                return false;
            }
            lock (pagesLock)
            {
                dragging = true;
                cancelJump();
                Coord center = new Coord(pressCenter);
                moveInMapUnits(center, -(x - pressX) * (double)meterPerPixel, (y - pressY) * (double)meterPerPixel);
                mapCenter.copy(center);
                needsRepaint = true;
            }
            return true;
        }

        /// <summary>
        /// Ends a drag and requests the pages of the new view.
        /// </summary>
        public void pointerReleased(int x, int y)
        {
            bool wasDragging = dragging;
            dragging = false;
            pressCenter = null;
            if (wasDragging)
            {
                updateView(true);
            }
        }

        #endregion

        #region animation

        /// <summary>
        /// Animation tick: advances a smooth jump, follows the GPS, and lays out and requests pages
        /// when the view needs other pages. True when the map has to be repainted.
        /// </summary>
        public bool animate()
        {
            bool changed;
            lock (pagesLock)
            {
                if (futureMapCenter != null)
                {
                    jumpStep++;
                    if (jumpStep >= SMOOTH_JUMP_STEPS)
                    {
                        mapCenter.copy(futureMapCenter);
                        cancelJump();
                    }
                    else
                    {
                        double[] delta = jumpStart.distanceByXY(futureMapCenter);
                        Coord center = new Coord(jumpStart);
                        center.East += (int)Math.Round(delta[0] * jumpStep / SMOOTH_JUMP_STEPS);
                        center.North += (int)Math.Round(delta[1] * jumpStep / SMOOTH_JUMP_STEPS);
                        mapCenter.copy(center);
                    }
                    needsRepaint = true;
                }

                Coord gps = dataManager.getGpsCoord();
                if (gps != null && !gps.IsEmpty())
                {
                    if (lastGpsCoord == null || !lastGpsCoord.compare(gps))
                    {
                        lastGpsCoord = new Coord(gps);
                        needsRepaint = true;
                    }
                    if (centerByGps && futureMapCenter == null && !mapCenter.compare(gps))
                    {
                        mapCenter.copy(gps);
                        needsRepaint = true;
                    }
                }
                if (isRotated())
                {
                    double azimuth = getGpsAzimuth();
                    if (azimuth != viewAzimuth)
                    {
                        viewAzimuth = azimuth;
                        needsRepaint = true;
                    }
                }
            }
            if (futureMapCenter == null)
            {
                updateView(false);
            }
            lock (pagesLock)
            {
                changed = needsRepaint;
                needsRepaint = false;
            }
            return changed;
        }

        /// <summary>
        /// Animation period the map screen uses: short while a smooth jump runs.
        /// </summary>
        public int getFilterAnimateTimeInMillis()
        {
            return futureMapCenter != null ? SMOOTH_JUMP_FRAME_MILLIS : DEFAULT_FRAME_MILLIS;
        }

        #endregion

        #region pages

        /// <summary>
        /// Lays out the pages for the view and repaints the map screen. Pages are requested only
        /// when the layout changed, so a failed request is asked again on the next move.
        /// </summary>
        public void refreshMap()
        {
            updateView(false);
            if (dataManager.m_Form1 != null && dataManager.m_Form1.getCurrentScreenManager() is MapScreenManager)
            {
                dataManager.m_Form1.CommNotify(new ParsedResponse(ParsedResponse.COMM_DRAW_REQUEST));
            }
        }

        /// <summary>
        /// A request carrying this page failed or was dropped: the page may be asked for again.
        /// </summary>
        public void resetDataRequestedByMapPageId(long pageId)
        {
            lock (pagesLock)
            {
                foreach (MapPage page in mapPagesList)
                {
                    if (page.m_pageIndex == pageId && page.m_image == null)
                    {
                        page.m_bDataRequested = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Stores a page reply (RSMA) in the page that asked for it, matched by the echoed request
        /// id; a reply for a page that was reused since is dropped. When the server draws the
        /// current scale with another resolution, its metres per pixel is adopted and the view is
        /// laid out again. False once the map was freed, so the rest of the replies are skipped.
        /// </summary>
        public bool handleMapResponseData(ParsedResponse response)
        {
            if (freed)
            {
                return false;
            }
            DataItem[] data = response.getData();
            if (data == null || data.Length == 0 || !(data[0] is MapPage))
            {
                return true;
            }
            MapPage reply = (MapPage)data[0];
            lock (pagesLock)
            {
                MapPage page = null;
                foreach (MapPage p in mapPagesList)
                {
                    if (p.m_bValid && p.m_bDataRequested == 1 && p.m_image == null && p.m_requestId == reply.m_requestId)
                    {
                        page = p;
                        break;
                    }
                }
                if (page == null)
                {
                    return true;
                }
                Image image = (response.getError() == null) ? decodeImage(reply.m_data) : null;
                if (image == null)
                {
                    // No data: the page may be asked for again with the next request.
                    page.m_errorOccured = true;
                    page.m_bDataRequested = 0;
                    return true;
                }
                page.m_image = image;
                page.m_data = reply.m_data;
                page.Credits = reply.Credits;
                page.m_topLeftReal = reply.m_topLeftReal;
                page.m_lImageDrawTime = Environment.TickCount;
                page.m_errorOccured = false;
                if (reply.m_fMeterPerPixel > 0)
                {
                    page.m_fMeterPerPixel = reply.m_fMeterPerPixel;
                    if (matchesView(page) && Math.Abs(reply.m_fMeterPerPixel - meterPerPixel) > meterPerPixel * 0.01f)
                    {
                        meterPerPixel = reply.m_fMeterPerPixel;
                    }
                }
                needsRepaint = true;
            }
            return true;
        }

        private static Image decodeImage(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                using (Image decoded = Image.FromStream(stream))
                {
                    return new Bitmap(decoded);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lays out the pages when the view needs other ones and sends the requests for pages
        /// without data: always when sendRequests is set, otherwise only after a new layout.
        /// </summary>
        private void updateView(bool sendRequests)
        {
            lock (pagesLock)
            {
                string key = currentLayoutKey();
                if (!key.Equals(layoutKey))
                {
                    layoutKey = key;
                    layoutPages(mapCenter);
                    sendRequests = true;
                    needsRepaint = true;
                }
                if (sendRequests)
                {
                    requestPages();
                }
            }
        }

        /// <summary>
        /// Everything that decides which pages the view needs.
        /// </summary>
        private string currentLayoutKey()
        {
            int i, j, i0, i1, j0, j1;
            Coord center = viewCenterInMapUnits();
            int extent = pageExtent();
            tileOf(center, extent, out i, out j);
            tileRange(center, extent, out i0, out i1, out j0, out j1);
            return i + "/" + j + "/" + i0 + ":" + i1 + "/" + j0 + ":" + j1 + "/" + center.GetZoneEarthHalf() + "/" + currentGridId + "/" + scale + "/" + mapType + "/"
                + extent + "/" + routeKey() + "/" + mirrorWidth() + "x" + mirrorHeight();
        }

        /// <summary>
        /// Side of a page in map units at the current resolution.
        /// </summary>
        private int pageExtent()
        {
            return Math.Max(1, (int)Math.Round(PAGE_SIZE * (double)meterPerPixel));
        }

        /// <summary>
        /// Columns i0..i1 and rows j0..j1 of the pages that cover the mirror map around center.
        /// </summary>
        private void tileRange(Coord unitsCenter, int extent, out int i0, out int i1, out int j0, out int j1)
        {
            double halfW = mirrorWidth() / 2.0 * meterPerPixel;
            double halfH = mirrorHeight() / 2.0 * meterPerPixel;
            i0 = (int)Math.Floor((unitsCenter.East - halfW) / extent);
            i1 = (int)Math.Floor((unitsCenter.East + halfW) / extent);
            j0 = (int)Math.Floor((unitsCenter.North - halfH) / extent);
            j1 = (int)Math.Floor((unitsCenter.North + halfH) / extent);
        }

        private static void tileOf(Coord mapUnits, int extent, out int i, out int j)
        {
            i = (int)Math.Floor((double)mapUnits.East / extent);
            j = (int)Math.Floor((double)mapUnits.North / extent);
        }

        /// <summary>
        /// The server draws the route of this session on the pages, so pages are cached per route.
        /// </summary>
        private int routeKey()
        {
            return dataManager.getLastRouteSearchData() != null ? dataManager.routeMiniSessionId : 0;
        }

        /// <summary>
        /// True when the page shows the current scale, type, grid, zone and route, so it can be
        /// drawn in the current view.
        /// </summary>
        private bool matchesView(MapPage page)
        {
            Coord center = viewCenterInMapUnits();
            return page.m_iScale == scale && page.m_iMapType == mapType && page.m_iRouteRequestId == routeKey()
                && page.m_topLeftId.getZone() == currentGridId && page.m_center.GetZoneEarthHalf() == center.GetZoneEarthHalf();
        }

        /// <summary>
        /// Marks the pages that cover the mirror map around center as in view, reusing cached pages
        /// of the same tile and taking the free or farthest pages for the missing ones. Each page
        /// gets its ring distance from the centre page (1, 5, 9 ...) for the request order, and the
        /// centre page is moved to index 0.
        /// </summary>
        private void layoutPages(Coord center)
        {
            foreach (MapPage page in mapPagesList)
            {
                page.m_bInView = false;
            }
            if (center == null || center.IsEmpty() || originWidth <= 0 || originHeight <= 0)
            {
                return;
            }
            Coord unitsCenter = new Coord(center);
            if (isHighScale())
            {
                LocationConverter.convertUTMToGrid5(unitsCenter);
            }
            int extent = pageExtent();
            int route = routeKey();
            int ci, cj;
            int i0, i1, j0, j1;
            tileOf(unitsCenter, extent, out ci, out cj);
            tileRange(unitsCenter, extent, out i0, out i1, out j0, out j1);

            for (int i = i0; i <= i1; i++)
            {
                for (int j = j0; j <= j1; j++)
                {
                    MapPage page = findPage(i, j, extent, unitsCenter);
                    if (page == null)
                    {
                        page = freePage(ci, cj, unitsCenter);
                        if (page == null)
                        {
                            continue;
                        }
                        page.reset();
                        page.m_bValid = true;
                        page.m_topLeftId = new Coord(i, j, (byte)currentGridId, unitsCenter.getNorthHalf());
                        page.m_center = new Coord(i * extent + extent / 2, j * extent + extent / 2, unitsCenter.getZone(), unitsCenter.getNorthHalf());
                        page.m_width = PAGE_SIZE;
                        page.m_height = PAGE_SIZE;
                        page.m_widthInMeter = extent;
                        page.m_heightInMeter = extent;
                        page.m_iScale = scale;
                        page.m_iMapType = mapType;
                        page.m_fMeterPerPixel = meterPerPixel;
                        page.m_iRouteRequestId = route;
                    }
                    page.m_bInView = true;
                    page.m_distFrCenter = Math.Max(Math.Abs(i - ci), Math.Abs(j - cj)) * 4 + 1;
                    if (i == ci && j == cj)
                    {
                        int index = Array.IndexOf(mapPagesList, page);
                        mapPagesList[index] = mapPagesList[0];
                        mapPagesList[0] = page;
                    }
                }
            }
        }

        private MapPage findPage(int i, int j, int extent, Coord unitsCenter)
        {
            foreach (MapPage page in mapPagesList)
            {
                if (page.m_bValid && page.m_widthInMeter == extent && page.m_topLeftId.East == i && page.m_topLeftId.North == j
                    && page.m_iScale == scale && page.m_iMapType == mapType && page.m_iRouteRequestId == routeKey()
                    && page.m_topLeftId.getZone() == currentGridId && page.m_center.GetZoneEarthHalf() == unitsCenter.GetZoneEarthHalf())
                {
                    return page;
                }
            }
            return null;
        }

        /// <summary>
        /// A page not in view: an unused one, else one of another view, else the farthest one.
        /// </summary>
        private MapPage freePage(int ci, int cj, Coord unitsCenter)
        {
            MapPage best = null;
            long bestScore = -1;
            foreach (MapPage page in mapPagesList)
            {
                if (page.m_bInView)
                {
                    continue;
                }
                long score;
                if (!page.m_bValid)
                {
                    score = long.MaxValue;
                }
                else if (page.m_iScale != scale || page.m_iMapType != mapType || page.m_topLeftId.getZone() != currentGridId
                    || page.m_center.GetZoneEarthHalf() != unitsCenter.GetZoneEarthHalf())
                {
                    score = long.MaxValue - 1;
                }
                else
                {
                    score = Math.Max(Math.Abs((long)page.m_topLeftId.East - ci), Math.Abs((long)page.m_topLeftId.North - cj));
                }
                if (score > bestScore)
                {
                    bestScore = score;
                    best = page;
                }
            }
            return best;
        }

        /// <summary>
        /// Sends the pages in view that have no data yet, nearest first. Map requests still queued
        /// are taken back first, so pages that left the view are not fetched.
        /// </summary>
        private void requestPages()
        {
            bool pending = false;
            foreach (MapPage page in mapPagesList)
            {
                if (page.m_bValid && page.m_bInView && page.m_bDataRequested == 0)
                {
                    pending = true;
                    break;
                }
            }
            if (!pending)
            {
                return;
            }
            dataManager.removeRequestsFromQueue("RQMA", mapPagesList);
            dataManager.addMapPagesRequests(mapPagesList, MAX_PAGES_IN_REQUEST);
        }

        /// <summary>
        /// Credits of the centre page, else of any page of the view.
        /// </summary>
        public string getCredits()
        {
            lock (pagesLock)
            {
                string credits = null;
                foreach (MapPage page in mapPagesList)
                {
                    if (page.m_bValid && page.m_image != null && !string.IsNullOrEmpty(page.Credits) && matchesView(page))
                    {
                        if (page == mapPagesList[0])
                        {
                            return page.Credits;
                        }
                        if (credits == null)
                        {
                            credits = page.Credits;
                        }
                    }
                }
                return credits;
            }
        }

        /// <summary>
        /// Frees the page images and the drawing buffers; later page replies are ignored.
        /// </summary>
        public void FreeMapEvent()
        {
            lock (pagesLock)
            {
                freed = true;
                foreach (MapPage page in mapPagesList)
                {
                    page.reset();
                }
                layoutKey = "";
                if (mirrorImage != null)
                {
                    mirrorImage.Dispose();
                    mirrorImage = null;
                }
                if (headUpImage != null)
                {
                    headUpImage.Dispose();
                    headUpImage = null;
                }
            }
        }

        #endregion

        #region painting

        /// <summary>
        /// Loads the sky drawn above the 3D map, for day or night.
        /// </summary>
        public void updateSkyImage(bool isNightMode)
        {
            skyImage = ImageManager.getInstance().get(isNightMode ? Consts.SKY_NIGHT : Consts.SKY_3D_PATH);
        }

        /// <summary>
        /// Draws the map at (x, y): the pages on the off-screen mirror map, which is copied as it
        /// is, turned, or drawn in perspective; then the route, the next junction and the pins.
        /// False when no page of the view has an image yet, and nothing is drawn then.
        /// </summary>
        public bool paint(Graphics g, int x, int y)
        {
            if (originWidth <= 0 || originHeight <= 0)
            {
                return false;
            }
            if (is3D() && skyImage == null)
            {
                updateSkyImage(dataManager.NightModeOn);
            }
            lock (pagesLock)
            {
                Coord center = viewCenterInMapUnits();
                int mw = mirrorWidth();
                int mh = mirrorHeight();
                mirrorImage = ensureBuffer(mirrorImage, mw, mh);
                bool drawn;
                using (Graphics mg = Graphics.FromImage(mirrorImage))
                {
                    mg.Clear(opaque(Theme.MAP_SCREEN_BACKGROUND));
                    drawn = drawPages(mg, mw, mh, center);
                }
                if (!drawn)
                {
                    return false;
                }

                Bitmap flat = mirrorImage;
                if (isRotated())
                {
                    if (is3D())
                    {
                        headUpImage = ensureBuffer(headUpImage, mw, mh);
                        using (Graphics hg = Graphics.FromImage(headUpImage))
                        {
                            hg.Clear(opaque(Theme.MAP_SCREEN_BACKGROUND));
                            drawTurned(hg, mirrorImage, mw / 2f, mh / 2f);
                        }
                        flat = headUpImage;
                    }
                    else
                    {
                        using (Brush background = new SolidBrush(opaque(Theme.MAP_SCREEN_BACKGROUND)))
                        {
                            g.FillRectangle(background, x, y, originWidth, originHeight);
                        }
                        drawTurned(g, mirrorImage, x + originWidth / 2f, y + originHeight / 2f);
                    }
                }
                if (is3D())
                {
                    paint3D(g, x, y, flat);
                }
                else if (!isRotated())
                {
                    g.DrawImage(mirrorImage, x, y);
                }

                paintRoute(g, x, y, center);
                paintPins(g, x, y, center);
                return true;
            }
        }

        /// <summary>
        /// Draws the scale bar over the map.
        /// </summary>
        public void paintScale(Graphics g)
        {
            if (scaleBarItemSmall != null)
            {
                scaleBarItemSmall.paintItemContent(g);
            }
        }

        private static Color opaque(Color color)
        {
            return Color.FromArgb(255, color);
        }

        private static Bitmap ensureBuffer(Bitmap buffer, int width, int height)
        {
            if (buffer != null && buffer.Width == width && buffer.Height == height)
            {
                return buffer;
            }
            if (buffer != null)
            {
                buffer.Dispose();
            }
            return new Bitmap(width, height);
        }

        /// <summary>
        /// Draws each page of the view that has an image where its area lies, north-up, with the
        /// centre in the middle of the mirror map.
        /// </summary>
        private bool drawPages(Graphics mg, int mw, int mh, Coord center)
        {
            bool drawn = false;
            mg.InterpolationMode = InterpolationMode.NearestNeighbor;
            foreach (MapPage page in mapPagesList)
            {
                if (!page.m_bValid || page.m_image == null || !matchesView(page))
                {
                    continue;
                }
                double dx = page.m_center.East - (double)center.East;
                if (isHighScale())
                {
                    dx = wrapLongitude(dx);
                }
                double dy = page.m_center.North - (double)center.North;
                double pageMpp = page.m_fMeterPerPixel > 0 ? page.m_fMeterPerPixel : (double)page.m_widthInMeter / page.m_width;
                double halfW = page.m_width * pageMpp / meterPerPixel / 2;
                double halfH = page.m_height * pageMpp / meterPerPixel / 2;
                double px = mw / 2.0 + dx / meterPerPixel;
                double py = mh / 2.0 - dy / meterPerPixel;
                Rectangle r = new Rectangle((int)Math.Round(px - halfW), (int)Math.Round(py - halfH),
                    (int)Math.Round(2 * halfW), (int)Math.Round(2 * halfH));
                mg.DrawImage(page.m_image, r);
                drawn = true;
            }
            return drawn;
        }

        /// <summary>
        /// Draws image centred on (cx, cy), turned so that the GPS heading points up.
        /// </summary>
        private void drawTurned(Graphics g, Image image, float cx, float cy)
        {
            GraphicsState state = g.Save();
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;
            g.TranslateTransform(cx, cy);
            g.RotateTransform((float)-viewAzimuth);
            g.DrawImage(image, -image.Width / 2f, -image.Height / 2f, image.Width, image.Height);
            g.Restore(state);
        }

        /// <summary>
        /// Sky above the sky line, then the flat map row by row, each row taken from the distance
        /// the perspective of project() gives it.
        /// </summary>
        private void paint3D(Graphics g, int x, int y, Bitmap flat)
        {
            int w = originWidth, h = originHeight;
            double m = flat.Width;
            double d = m / 2.0;
            double yc = h * 3 / 4.0, yh = -h / 4.0;
            int ySky = (int)Math.Round(yh + (yc - yh) / 2);
            if (skyImage != null)
            {
                g.DrawImage(skyImage, new Rectangle(x, y, w, ySky));
            }
            else
            {
                using (Brush background = new SolidBrush(opaque(Theme.MAP_SCREEN_BACKGROUND)))
                {
                    g.FillRectangle(background, x, y, w, ySky);
                }
            }
            for (int row = ySky; row < h; row += BAND_3D)
            {
                int bandH = Math.Min(BAND_3D, h - row);
                double sTop = (row - yh) / (yc - yh);
                double sBottom = (row + bandH - yh) / (yc - yh);
                double sMiddle = (row + bandH / 2.0 - yh) / (yc - yh);
                double farY = d / sTop - d;
                double nearY = d / sBottom - d;
                float halfSrcW = (float)(w / 2.0 / sMiddle);
                g.DrawImage(flat, new Rectangle(x, y + row, w, bandH),
                    (float)(m / 2.0 - halfSrcW), (float)(m / 2.0 - farY), 2 * halfSrcW, (float)(farY - nearY), GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// The route line from the route coordinates, when shown, and a circle on the next junction.
        /// </summary>
        private void paintRoute(Graphics g, int x, int y, Coord center)
        {
            var route = dataManager.routeDirectInstructions;
            Coord[] coords = (route != null) ? route.getRouteCoordinates() : null;
            if (bShowRouteOnMap && coords != null && coords.Length > 1)
            {
                using (Pen pen = new Pen(opaque(Theme.MAP_ROUTE_COLOR), 4))
                {
                    PointF previous = PointF.Empty;
                    bool previousVisible = false;
                    foreach (Coord coord in coords)
                    {
                        PointF p;
                        if (coord == null || !toScreen(coord, center, out p))
                        {
                            previousVisible = false;
                            continue;
                        }
                        p = new PointF(p.X + x, p.Y + y);
                        if (previousVisible)
                        {
                            g.DrawLine(pen, previous, p);
                        }
                        previous = p;
                        previousVisible = true;
                    }
                }
            }
            Coord junction = nextDrivingDirectionJunction;
            PointF jp;
            if (junction != null && toScreen(junction, center, out jp))
            {
                using (Pen pen = new Pen(opaque(Theme.MAP_RED_CIRCLE_JUNC_PEN_COLOR), 2))
                {
                    g.DrawEllipse(pen, jp.X + x - JUNCTION_RADIUS, jp.Y + y - JUNCTION_RADIUS, 2 * JUNCTION_RADIUS, 2 * JUNCTION_RADIUS);
                }
            }
        }

        /// <summary>
        /// Places every pin of the data manager on its screen point, then draws all shadows and then
        /// all pins, so no shadow covers a pin.
        /// </summary>
        private void paintPins(Graphics g, int x, int y, Coord center)
        {
            System.Collections.ArrayList pins = dataManager.pinItemList;
            lock (pins.SyncRoot)
            {
                System.Collections.ArrayList shown = new System.Collections.ArrayList();
                foreach (object item in pins)
                {
                    PinnedItem pin = item as PinnedItem;
                    PointF p;
                    if (pin == null || pin.PinCord == null || !toScreen(pin.PinCord, center, out p))
                    {
                        continue;
                    }
                    pin.PointCord = new Point((int)Math.Round(p.X) + x, (int)Math.Round(p.Y) + y);
                    shown.Add(pin);
                }
                foreach (PinnedItem pin in shown)
                {
                    pin.paintShadow(g);
                }
                foreach (PinnedItem pin in shown)
                {
                    pin.paintItemContent(g);
                }
            }
        }

        #endregion
    }
}
