/*
 * Paints the GPS position marker onto a map graphics surface. paintgpsMarker reads the last GPS
 * screen point through MainFSM's data manager and picks the 3D or flat icon according to the map
 * mode. It rotates the icon when the map itself does not rotate, then draws it centred on the
 * point. When no icon is available, DrawGpsMarker_Cursor draws a vector arrow instead. Both paths
 * draw nothing for the point (-1, -1).
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.uiitems
{
	public class GpsMarkerItem
	{
		private System.ComponentModel.IContainer components;
		private Image src3dIconImage;
		private Image srcIconImage;

		public GpsMarkerItem()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		
		public void paintItemContent(Graphics graphics)
		{
				paintgpsMarker(graphics);
		}

		/// <summary>
		/// Builds a four-point arrow around the GPS point. The tip is ARROW_SIZE ahead, the base
		/// corners are ARROW_TAIL_SIZE behind and offset sideways, and a notch sits half the tail
		/// length behind. On a rotating map the azimuth stays 0, so the arrow points straight up.
		/// </summary>
		private void DrawGpsMarker_Cursor(Graphics g, amaze.engine.Map map)
		{
			double azim = 0;
			int ARROW_BASE_ROTATED_X = Theme.ARROW_BASE_ROTATED_X;
			Point p = map.getLastGpsCoordToScreen();

			int x = p.X;
			int y = p.Y;

			// Check if current GPS position is on the screen
			if (x == -1 && y == -1)
			{
				return;
			}

			if(!map.getRotateEnable())
			{
				azim = map.getGpsAzimuth();

				azim = azim / 180.0 * Math.PI;					// convert to radians
				ARROW_BASE_ROTATED_X = Theme.ARROW_BASE;
			}

			
			// Screen y grows downward, so the tip subtracts the cosine term. Example: an azimuth
			// of 90 degrees gives sin 1 and cos 0, which puts the tip ARROW_SIZE pixels to the
			// right of the point.
			int sizex = (int)(x + Theme.ARROW_SIZE * Math.Sin(azim));
			int sizey = (int)(y - Theme.ARROW_SIZE * Math.Cos(azim));

			double tailx = x - Theme.ARROW_TAIL_SIZE * Math.Sin(azim);		// tail should be between the wheels
			double taily = y + Theme.ARROW_TAIL_SIZE * Math.Cos(azim);

			int tailresx = (int)(x - (Theme.ARROW_TAIL_SIZE / 2) * Math.Sin(azim));
			int tailresy = (int)(y + (Theme.ARROW_TAIL_SIZE / 2) * Math.Cos(azim));

			int aleftx = (int)(tailx - ARROW_BASE_ROTATED_X * Math.Cos(azim));
			int alefty = (int)(taily - Theme.ARROW_BASE * Math.Sin(azim));

			int arightx = (int)(tailx + ARROW_BASE_ROTATED_X * Math.Cos(azim));
			int arighty = (int)(taily + Theme.ARROW_BASE * Math.Sin(azim));

			// A non-rotating map gets a 3-pixel outline plus a 10-pixel cross at the point. A
			// rotating map gets the same shape filled, closed by repeating the first point.
			if(!map.getRotateEnable())
			{
				Pen mPen = new Pen(Theme.MAP_SCREEN_TERMINAL_POSITION_COLOR);
	
				mPen.Color = Theme.MAP_SCREEN_TERMINAL_POSITION_COLOR;
				mPen.Width = 3;

				g.DrawLine(mPen, x-5, y, x+5, y);
				g.DrawLine(mPen, x, y-5, x, y+5);
			
				g.DrawLine(mPen, tailresx,tailresy, aleftx,alefty);
				g.DrawLine(mPen, aleftx,alefty, sizex,sizey);
				g.DrawLine(mPen, sizex,sizey, arightx, arighty);
				g.DrawLine(mPen, arightx, arighty, tailresx,tailresy);
				mPen.Dispose();
			}
			else
			{
				Point[] points = new Point[5];
				points[0].X = tailresx;
				points[0].Y = tailresy;
				points[1].X = aleftx;
				points[1].Y = alefty;
				points[2].X = sizex;
				points[2].Y = sizey;
				points[3].X = arightx;
				points[3].Y = arighty;
				points[4].X = tailresx;
				points[4].Y = tailresy;
			
				SolidBrush sb = new SolidBrush(Theme.MAP_SCREEN_TERMINAL_POSITION_COLOR);
				g.FillPolygon(sb,points);
				sb.Dispose();
				points = null;
			}
		}

		protected void paintgpsMarker(Graphics g) 
		{
			DataManager dataManager = MainFSM.getInstance().m_dataManager;
			amaze.engine.Map map = dataManager.getMap();	
			int x, y;

			Point gpsPoint = map.getLastGpsCoordToScreen();
			x = gpsPoint.X;
			y = gpsPoint.Y;

			// Check if current GPS position is on the screen
			if (x == -1 && y == -1)
			{
				return;
			}

			Image img;
			bool drawImage;
			// The 3D icon is chosen in 3D mode, and drawImage checks the chosen icon.
			img = (map.isIn3DMode()) ? src3dIconImage : srcIconImage;
			drawImage = 
				(img != null);

			double azim = 0;
			azim = dataManager.getGpsAzimuth();

			// The icon is rotated only when the map is not rotated and the azimuth is nonzero. A
			// null result from the rotation falls back to the vector arrow.
			if (!map.getRotateEnable() && (azim != 0))
			{
				if (drawImage)
				{
					img = GUtils.rotateIconImage(azim, img);
					drawImage = (img != null);
				}
			}

			if (drawImage)
			{
				// Centres the image on the point and draws it with ImageManager's shared
				// transparency attributes.
				Rectangle r = new Rectangle(x - img.Width / 2, y - img.Height / 2, img.Width, img.Height);
				System.Drawing.Imaging.ImageAttributes attr = ImageManager.getInstance().imageAttrTransparent;
				g.DrawImage(img, r, 0, 0, img.Width, img.Height,GraphicsUnit.Pixel, attr);
			}
			else
			{
				DrawGpsMarker_Cursor(g, map);
			} 
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.srcIconImage = ImageManager.getInstance().get("onMap\\arrow.png");
			this.src3dIconImage = ImageManager.getInstance().get("onMap\\3DArrow.png");
		}
	}
}
