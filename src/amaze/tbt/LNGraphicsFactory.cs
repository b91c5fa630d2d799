/*
 * Draws turn-by-turn maneuver icons with System.Drawing onto a caller's Graphics, and returns
 * ready-made pictures for arrival, ferry and border events. Simple maneuvers (turn, U-turn, fork,
 * exit) are built from small primitives: arcs, quads, discs, arrow bases, curved shafts and arrow
 * heads. Junction and roundabout diagrams are built from a NodeTopology's edges, and drawing them
 * changes the node: separateCloseEdges is called and some edge angles are clamped with setAngle.
 * Every shape reads the public static colour ints and the road-side flag at draw time, so changing
 * them affects all later icons. Edge angles are degrees with 0 pointing up and growing clockwise,
 * and are rounded to 10-degree steps before use.
 */
using System;
using System.Drawing;
using com.renvavo.amaze.engine;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.tbt
{
	public static class LNGraphicsFactory
	{
		/// <summary>
		/// Both width and height must exceed this for the large static pictures; otherwise the
		/// small variants are used.
		/// </summary>
		private const int STATIC_IMAGE_SIZE_SWITCH = 80;
		/// <summary>
		/// Below this size in either dimension, nodes with too many edges draw nothing.
		/// createJunction also passes it to separateCloseEdges and uses it to choose the head
		/// ratio.
		/// </summary>
		private const int MINIMUM_IMAGE_SIZE_FOR_COMPLEX_NODES = 40;
		/// <summary>
		/// A roundabout with more edges than this is skipped on images smaller than the minimum
		/// size.
		/// </summary>
		private const int MAXIMUM_NUM_OF_EDGES_FOR_COMPLEX_CIRCLES = 8;
		/// <summary>
		/// A junction with more edges than this is skipped on images smaller than the minimum size.
		/// </summary>
		private const int MAXIMUM_NUM_OF_EDGES_FOR_COMPLEX_JUNCTIONS = 6;

		/// <summary>
		/// Subtracted from min(w, h) so the drawing square leaves a border; it is also the text
		/// offset on the placeholder image.
		/// </summary>
		private const int MARGIN_SIZE = 2;
		/// <summary>
		/// Edge kinds used while drawing nodes. An entry-only edge gets a no-entry sign.
		/// </summary>
		private const byte EDGE_TYPE_ENTRY = 1;
		private const byte EDGE_TYPE_EXIT = 2;
		/// <summary>
		/// BOTH marks an edge whose next edge forms a bidirectional pair per isEdgePairBidi; the
		/// pair is handled as one road and the loop skips the second edge.
		/// </summary>
		private const byte EDGE_TYPE_BOTH = 3;

		/// <summary>
		/// The step in degrees used by roundAngle. It is also used as a plain divisor (10) for
		/// arrow head length and as the minimum stripe percentage in createCircle.
		/// </summary>
		private const int ANGLE_ROUNDING = 10;

		/// <summary>
		/// ARGB ints taken once from Theme when the type is initialised; they are public and
		/// writable, and each drawing call reads them when it runs.
		/// </summary>
		public static int DIRECTION_ARROW_BORDER_COLOR = Theme.DIRECTION_ARROW_BORDER_COLOR.ToArgb();
		public static int DIRECTION_ARROW_ROAD_COLOR = Theme.DIRECTION_ARROW_ROAD_COLOR.ToArgb();
		public static int DIRECTION_ARROW_FILL_COLOR_START = Theme.DIRECTION_ARROW_ROAD_COLOR.ToArgb();
		public static int DIRECTION_ARROW_FILL_COLOR_END = Theme.DIRECTION_ARROW_FILL_COLOR_END.ToArgb();

		/// <summary>
		/// When true, createUTurn turns with +180 instead of -180, and createCircle mirrors the
		/// roundabout arrow and skips bidirectional edge pairs instead of drawing one of them.
		/// </summary>
		public static bool m_bIsBrittishRoadType = false;

		/// <summary>
		/// Rising product a*(a+1)*...*(a+n-1) as a double; n &lt;= 0 gives 1. For example, prod(2,
		/// 3) = 2*3*4 = 24.
		/// </summary>
		private static double prod(double a, int n)
		{
			int jo;
			double r = 1;
			for (jo = 0; jo < n; jo++)
			{
				r *= (a + jo);
			}
			return r;
		}

		/// <summary>
		/// n! as a double, so large n loses precision instead of overflowing; n &lt; 2 gives 1. For
		/// example, fact(5) = 120.
		/// </summary>
		private static double fact(int n)
		{
			double r = 1;
			for (int jo = 2; jo <= n; jo++)
			{
				r *= jo;
			}
			return r;
		}

		/// <summary>
		/// Rounds to the nearest multiple of round; a remainder of exactly half rounds down.
		/// Results &lt;= 0 are shifted by 360, so 3 gives 0 and then 360. Example: 47 has remainder
		/// 7 &gt; 5, giving 50; 45 gives 40. A negative input has a negative remainder and moves
		/// toward zero: -47 gives -40, then 320.
		/// </summary>
		private static int roundAngle(int angle, int round)
		{
			if (angle % round > round / 2)
			{
				angle += round - (angle % round);
			}
			else
			{
				angle -= (angle % round);
			}

			if (angle <= 0)
			{
				return angle + 360;
			}

			return angle;
		}

		/// <summary>
		/// Filled disc of radius r centred on (cx, cy), using its bounding square; c is an ARGB
		/// int.
		/// </summary>
		private static void drawCircle(Graphics g, int cx, int cy, int r, int c)
		{
			SolidBrush brush = new SolidBrush(Color.FromArgb(c));

			g.FillEllipse(brush, cx - r, cy - r, r * 2, r * 2);

			brush.Dispose();
		}

		/// <summary>
		/// Strokes an arc around (x, y) in 0.02-radian steps and returns the sampled Points, which
		/// callers splice into fill polygons. Angles are radians in screen convention: 0 points
		/// right, and angles grow clockwise because y grows downward. Both ends are normalised into
		/// [0, 2π); if the start then exceeds the end, the start is moved back by 2π so the sweep
		/// always increases.
		/// </summary>
		public static System.Collections.ArrayList drawArc(Graphics g, int x, int y, double startAngle, double endAngle, int r, int c, float thick)
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();

			double px;
			double py;
			bool first = true;

			double cx = x - (((endAngle - startAngle) > 0) ? 1 : 0) * (r + 0.5);
			double cy = y - (((endAngle - startAngle) < 0) ? 1 : 0) * (r + 0.5);

			startAngle = (startAngle + 2 * Math.PI) % (2 * Math.PI);
			endAngle = (endAngle + 2 * Math.PI) % (2 * Math.PI);

			if (startAngle > endAngle)
			{
				startAngle -= 2 * Math.PI;
			}

			double angle;
			Pen pen = new Pen(Color.FromArgb(c), thick);
			// One array slot per 0.02 step up to endAngle + 0.02, plus one, so the clamped final
			// sample fits.
			int num = (int) ((endAngle + 0.02 - startAngle) / 0.02) + 1;
			int count = 0;
			Point[] arcPoints = new Point[num];

			for (angle = startAngle; angle <= endAngle + 0.02; angle += 0.02)
			{
				// On the step that passes the end, the sample is pinned to exactly endAngle.
				// Lowering endAngle by 1 then fails the loop test, so this pinned point is always
				// the last one.
				if (angle > endAngle)
				{
					angle = endAngle;
					endAngle--;
				}

				px = x + Math.Cos(angle) * r;
				py = y + Math.Sin(angle) * r;

				// The first sample only seeds the previous point; segments are drawn from the
				// second sample onward.
				if (!first)
				{
					g.DrawLine(pen, (int) cx, (int) cy, (int) px, (int) py);
				}

				arcPoints[count] = new Point((int) px, (int) py);

				first = false;

				cx = px;
				cy = py;

				count++;
			}

			pen.Dispose();

			list.AddRange(arcPoints);

			return list;
		}

		/// <summary>
		/// Fills, or outlines when bFill is false, an arbitrary quadrilateral. The corners must be
		/// given in perimeter order, or the polygon self-intersects. borderColor is the fill colour
		/// when filling.
		/// </summary>
		public static void drawRect(Graphics g, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int borderColor, bool bFill)
		{
			Point[] points = new Point[4];
			points[0] = new Point(x1, y1);
			points[1] = new Point(x2, y2);
			points[2] = new Point(x3, y3);
			points[3] = new Point(x4, y4);

			if (bFill)
			{
				SolidBrush brush = new SolidBrush(Color.FromArgb(borderColor));

				g.FillPolygon(brush, points);

				brush.Dispose();
			}
			else
			{
				Pen pen = new Pen(Color.FromArgb(borderColor));

				g.DrawPolygon(pen, points);

				pen.Dispose();
			}

			points = null;
		}

		/// <summary>
		/// Axis-aligned overload taking top-left, width and height.
		/// </summary>
		private static void drawRect(Graphics g, int rectX, int rectY, int rectW, int rectH, int borderColor, bool bFill)
		{
			if (bFill)
			{
				SolidBrush brush = new SolidBrush(Color.FromArgb(borderColor));

				g.FillRectangle(brush, rectX, rectY, rectW, rectH);

				brush.Dispose();
			}
			else
			{
				Pen pen = new Pen(Color.FromArgb(borderColor));

				g.DrawRectangle(pen, rectX, rectY, rectW, rectH);

				pen.Dispose();
			}
		}

		public static double toRadians(double AngleDegree)
		{
			double Angle = AngleDegree * Math.PI / 180;
			return Angle;
		}

		/// <summary>
		/// Draws and fills the bent shaft that joins createTurn's straight base to its head. a is
		/// signed degrees: m = -1 mirrors to the left for negative a, otherwise 1. ex/ey is the
		/// curve end at radius curveRadius; for example, a = 90, curveRadius 10 and the curve start
		/// at (50, 60) gives (60, 50). createTurn places the head with the same formula, so the two
		/// meet.
		/// </summary>
		private static void drawArrowCurve(Graphics g, int w, int h, int curveX, int curveY, int a, int curveWidth, int curveRadius, int color)
		{
			int arrowHeadCoreCurveStart = 0;

			double angle = toRadians(Math.Abs(a));
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);

			double signedAngle = toRadians(a);
			double signedCos = Math.Cos(signedAngle);
			double signedSin = Math.Sin(signedAngle);

			int k;
			if (a > 0)
			{
				k = 1;
			}
			else if (a == 0)
			{
				k = 0;
			}
			else
			{
				k = -1;
			}

			int m = (k == -1) ? -1 : 1;

			System.Collections.ArrayList points = new System.Collections.ArrayList();

			points.AddRange(drawArc(g, curveX + m * curveRadius, curveY, (k == -1) ? (signedAngle) : (-Math.PI), (k == -1) ? (0) : (signedAngle - Math.PI), curveRadius - curveWidth, color, 1));

			// The shaft edge is lifted by half the width (integer-halved) scaled by |sin|, so it
			// is zero for small angles.
			int curveAdjustment = (int) ((curveWidth / 2) * Math.Abs(sin));
			int ex = (int) (curveX + m * curveRadius * (1 - cos));
			int ey = (int) (curveY - curveRadius * sin);

			Pen pen = new Pen(Color.FromArgb(color));

			g.DrawLine(pen, curveX, curveY, curveX, curveY - curveAdjustment);

			g.DrawLine(pen, (int) (ex - m * curveAdjustment * sin), (int) (ey + curveAdjustment * cos), ex, ey);

			pen.Dispose();

			if (a > 0)
			{
				points.Add(new Point(ex, ey));
				points.Add(new Point((int) (ex - m * curveAdjustment * sin), (int) (ey + curveAdjustment * cos)));

				arrowHeadCoreCurveStart = points.Count;
			}

			// Horizontal shift of the second arc's centre, so its radius curveRadius - ix keeps
			// the shaft width along the bend. It divides by signedSin, so a = 0 must not reach
			// here; createTurn only calls this when a != 0.
			int ix = (int) (m * curveAdjustment * (1 + signedCos) / signedSin);
			int ix2 = (curveX + m * (curveRadius - ix));
			int iy = curveY - curveAdjustment;

			points.AddRange(drawArc(g, ix2, iy, (k == -1) ? (signedAngle) : (-Math.PI), (k == -1) ? (0) : (signedAngle - Math.PI), curveRadius - ix, color, 1));

			if (a > 0)
			{
				// For positive a, the second arc's points are reversed. The outline then runs out
				// along one arc and back along the other, closing at the base corners instead of
				// crossing itself.
				points.Reverse(arrowHeadCoreCurveStart, points.Count - arrowHeadCoreCurveStart);

				points.Add(new Point(curveX, curveY - curveAdjustment));
				points.Add(new Point(curveX, curveY));
			}

			// The polygon is filled with DIRECTION_ARROW_BORDER_COLOR; the color argument only
			// colours the arc and line strokes above.
			SolidBrush fillBrush = new SolidBrush(Color.FromArgb(DIRECTION_ARROW_BORDER_COLOR));

			Point[] pointsArray = new Point[points.Count];

			points.CopyTo(0, pointsArray, 0, points.Count);

			g.FillPolygon(fillBrush, pointsArray);

			fillBrush.Dispose();

			points = null;
			pointsArray = null;
		}

		/// <summary>
		/// Filled rectangle whose top corner is (baseX, baseY), extending baseHeight down and
		/// negate*baseWidth sideways; negate -1 extends it to the left.
		/// </summary>
		private static void drawArrowBase(Graphics g, int baseX, int baseY, int baseWidth, int baseHeight, int negate, int color)
		{
			SolidBrush fillBrush = new SolidBrush(Color.FromArgb(color));

			Point[] points = new Point[4];
			points[0] = new Point(baseX, baseY);
			points[1] = new Point(baseX, baseY + baseHeight);
			points[2] = new Point(baseX + negate * baseWidth, baseY + baseHeight);
			points[3] = new Point(baseX + negate * baseWidth, baseY);

			g.FillPolygon(fillBrush, points);

			fillBrush.Dispose();

			points = null;
		}

		/// <summary>
		/// Draws a shaft of the given width and length from the base edge (x1, y1)-(x2, y2), tilted
		/// by |a| degrees (mirrored for negative a), then a triangular head of width headSize.
		/// Direction (m*sin, -cos) means a = 0 points up and a = 90 points right. Example with a =
		/// 0, width 10, headRatio 2 and x1 = 0: headSize 20, x2 = 10, x5 = -5, x6 = 15, apex x7 =
		/// 15 - 10 = 5, centred on the shaft.
		/// </summary>
		private static void drawArrowHead(Graphics g, int x, int y, int width, int length, int a, bool closed, double headRatio, int borderColor, int fillColorStart, int fillColorEnd)
		{
			Pen pen = new Pen(Color.FromArgb(borderColor));
			SolidBrush brush = new SolidBrush(Color.FromArgb(borderColor));

			double angle = toRadians(Math.Abs(a));
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);

			int k;
			if (a > 0)
			{
				k = 1;
			}
			else if (a == 0)
			{
				k = 0;
			}
			else
			{
				k = -1;
			}

			int m = (k == -1) ? -1 : 1;

			int x1 = x;
			int y1 = y;
			int x2 = (int) (x1 + m * width * cos);
			int y2 = (int) (y1 + width * sin);
			int x3 = (int) (x1 + m * length * sin + 0.5);
			int y3 = (int) (y1 - length * cos + 0.5);
			int x4 = (int) (x2 + m * length * sin + 0.5);
			int y4 = (int) (y2 - length * cos + 0.5);
			int headSize = (int) (width * headRatio);

			// An odd head size is bumped to even, so (headSize - width) / 2 splits evenly on both
			// sides.
			if (headSize % 2 == 1)
			{
				headSize++;
			}

			// A closed head also strokes its base edge, twice as thick, then resets the pen width.
			if (closed)
			{
				pen.Width = 2;
				g.DrawLine(pen, x1, y1, x2, y2);
				pen.Width = 1;
			}

			g.DrawLine(pen, x1, y1, x3, y3);
			g.DrawLine(pen, x2, y2, x4, y4);

			int x5 = (int) (x3 - m * ((headSize - width) / 2) * cos + 0.5);
			int y5 = (int) (y3 - ((headSize - width) / 2) * sin + 0.5);
			int x6 = (int) (x4 + m * ((headSize - width) / 2) * cos + 0.5);
			int y6 = (int) (y4 + ((headSize - width) / 2) * sin + 0.5);
			int x7 = (int) (x6 + m * headSize * (sin - cos) / 2 + 0.5);
			int y7 = (int) (y6 - headSize * (sin + cos) / 2 + 0.5);

			g.DrawLine(pen, x5, y5, x3, y3);
			g.DrawLine(pen, x6, y6, x4, y4);
			g.DrawLine(pen, x5, y5, x7, y7);
			g.DrawLine(pen, x6, y6, x7, y7);

			// Outline order: base corner, up one shaft side, out to the wing, apex, other wing,
			// down the other side, other base corner. It is filled in borderColor.
			Point[] points = new Point[7];
			points[0] = new Point(x1, y1);
			points[1] = new Point(x3, y3);
			points[2] = new Point(x5, y5);
			points[3] = new Point(x7, y7);
			points[4] = new Point(x6, y6);
			points[5] = new Point(x4, y4);
			points[6] = new Point(x2, y2);

			g.FillPolygon(brush, points);

			points = null;
			brush.Dispose();
			pen.Dispose();
		}

		/// <summary>
		/// Straight or turning arrow inside a centred square of side min(w, h) - MARGIN_SIZE. a is
		/// signed degrees: 0 is straight ahead, positive bends one way and negative is mirrored
		/// through m. ±180 is used for U-turns.
		/// </summary>
		public static void createTurn(Graphics g, int w, int h, int a)
		{
			double angle = toRadians(Math.Abs(a));
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);
			int squareSize = Math.Min(w, h) - MARGIN_SIZE;
			int hMargins = (w - squareSize) / 2;
			int vMargins = (h - squareSize) / 2;
			// About 5% of the square is kept clear at the top or bottom edge.
			int lineThickness = squareSize * 5 / 100;
			double headRatio = 6.0 / 3.6;

			int k;
			if (a > 0)
			{
				k = 1;
			}
			else if (a == 0)
			{
				k = 0;
			}
			else
			{
				k = -1;
			}

			int m = (k == -1) ? (-1) : 1;
			int arrowBaseWidth = (int) (squareSize * 0.3);
			int arrowBaseHeight = (int) (squareSize * 0.4);


			// The width is made even so that halving it stays symmetric.
			if (arrowBaseWidth % 2 == 1)
			{
				arrowBaseWidth++;
			}

			// A straight arrow's base sits near the top; a turn's base ends just above the bottom
			// margin.
			int arrowBaseY = (a == 0) ? (vMargins + lineThickness + arrowBaseWidth) : (vMargins + squareSize - arrowBaseHeight - lineThickness);
			int arrowBaseX = 0;

			int arrowHeadLength = 0;
			// This holds |a| and only selects the head length by angle band. For w = h = 100
			// (square 98): up to 30 or above 150 gives 9; 31–60 and 91–150 give 14; 61–90 gives
			// 24; a = 0 leaves 0.
			int arrowHeadWidth = Math.Abs(a);

			if (arrowHeadWidth > 0 && arrowHeadWidth <= 30)
			{
				arrowHeadLength = squareSize / ANGLE_ROUNDING;
			}
			else if (arrowHeadWidth > 30 && arrowHeadWidth <= 60)
			{
				arrowHeadLength = squareSize * 15 / 100;
			}
			else if (arrowHeadWidth > 60 && arrowHeadWidth <= 90)
			{
				arrowHeadLength = squareSize * 25 / 100;
			}
			else if (arrowHeadWidth > 90 && arrowHeadWidth <= 120)
			{
				arrowHeadLength = squareSize * 15 / 100;
			}
			else if (arrowHeadWidth > 120 && arrowHeadWidth <= 150)
			{
				arrowHeadLength = squareSize * 15 / 100;
			}
			else if (arrowHeadWidth > 150 && arrowHeadWidth <= 180)
			{
				arrowHeadLength = squareSize / ANGLE_ROUNDING;
			}


			// For example, a base width of 30 (98 * 0.3 = 29, bumped to even) gives a curve radius
			// of 37.
			int curveRadius = (int) (arrowBaseWidth * 1.25);

			// Right turns start near the left edge and left turns near the right edge, each pulled
			// inward by head length * |cos| so the head stays inside. Straight arrows are centred
			// and taller.
			switch (k)
			{
				case 1:

					arrowBaseX = (int) (hMargins + squareSize * 0.05 + arrowHeadLength * Math.Abs(cos));

					break;

				case 0:

					arrowBaseHeight = (int) (squareSize * 0.5);
					arrowBaseX = hMargins + (squareSize - arrowBaseWidth) / 2;

					break;

				case -1:

					arrowBaseX = (int) (hMargins + squareSize * 0.95 - arrowHeadLength * Math.Abs(cos));

					break;
			}

			drawArrowBase(g, arrowBaseX, arrowBaseY, arrowBaseWidth, arrowBaseHeight, m, DIRECTION_ARROW_BORDER_COLOR);

			if (a != 0)
			{
				drawArrowCurve(g, w, h, arrowBaseX, arrowBaseY, a, arrowBaseWidth, curveRadius, DIRECTION_ARROW_BORDER_COLOR);
			}

			// The head anchor uses the same end-of-curve formula as drawArrowCurve. For a = 0, cos
			// = 1 and sin = 0, so it is the base's top-left corner.
			int ax = (int) (arrowBaseX + m * curveRadius * (1 - cos));
			int ay = (int) (arrowBaseY - curveRadius * sin);

			drawArrowHead(g, ax, ay, arrowBaseWidth, arrowHeadLength, a, false, headRatio, DIRECTION_ARROW_BORDER_COLOR, DIRECTION_ARROW_FILL_COLOR_START, DIRECTION_ARROW_FILL_COLOR_END);
		}

		/// <summary>
		/// The sign of the half-turn follows the road-side flag, so the U-turn bends toward the
		/// matching side.
		/// </summary>
		public static void createUTurn(Graphics g, int w, int h)
		{
			createTurn(g, w, h, (m_bIsBrittishRoadType) ? 180 : -180);
		}

		/// <summary>
		/// Draws a junction diagram: a road from the bottom to a central disc, one road band per
		/// edge, no-entry signs on entry-only edges, and a bold arrow from the bottom curving into
		/// the exit edge. The node is changed while drawing: close edges are separated, and end
		/// edges pointing backward get their angles clamped.
		/// </summary>
		public static void createJunction(Graphics g, int w, int h, NodeTopology node)
		{
			// Large nodes are skipped on images under 40 px. A null node draws nothing.
			if (node != null && node.getEdges() != null && node.getEdges().Length > MAXIMUM_NUM_OF_EDGES_FOR_COMPLEX_JUNCTIONS)
			{
				if (w < MINIMUM_IMAGE_SIZE_FOR_COMPLEX_NODES || h < MINIMUM_IMAGE_SIZE_FOR_COMPLEX_NODES)
				{
					return;
				}
			}

			// Nothing is drawn without exits.
			if (node == null || node.getTotalExits() == 0 || node.getExitNum() == 0)
			{
				return;
			}

			double angle = 0.0;

			int imgSize = Math.Min(w, h);
			int intersectionSize = (int) (imgSize / 4.0);

			int realExitNumber = node.getRealExitNumber();

			// The exit index is read before edges are separated, then checked against the new edge
			// array before it is used.
			node.separateCloseEdges(MINIMUM_IMAGE_SIZE_FOR_COMPLEX_NODES);

			EdgeTopology[] edges = node.getEdges();
			int numOfEdges = edges.Length;

			if (realExitNumber < 0 || realExitNumber >= numOfEdges)
			{
				return;
			}

			// The disc is shifted imgSize/5 away from the exit, leaving room for the exit road.
			// With edge convention 0 = up and x = +sin: for an exit at 90 (right), angle is -90,
			// so the centre moves imgSize/5 to the left.
			angle = toRadians(edges[realExitNumber].getAngle()) - Math.PI;

			double ox = Math.Sin(angle);
			double oy = Math.Cos(angle);

			int baseX = (w - imgSize) / 2;
			int baseY = (h - imgSize) / 2;

			int compasX = (int) (baseX + (imgSize / 2.0) + ((imgSize / 5.0) * ox));
			int compasY = (int) (baseY + (imgSize / 2.0) - ((imgSize / 5.0) * oy));

			// The bands are imgSize long, so they always run past the image edge and get clipped.
			int arcR = imgSize;

			// For a 100 px image: intersectionSize 25, left 12, innerRadius 2, height 21,
			// noEntryRadius 12.
			int left = intersectionSize / 2;
			int innerRadius = (int) (intersectionSize / 10.0);
			int height = (int) (intersectionSize - (2.0 * innerRadius));
			double headRatio = imgSize > MINIMUM_IMAGE_SIZE_FOR_COMPLEX_NODES ? 3.4 / 2 : 2;

			int arrowBorderColorInt = DIRECTION_ARROW_ROAD_COLOR;

			byte edgeType;
			int noEntryX;
			int noEntryY;
			int arrowHeadLength = 0;
			int insertIndex = 0;

			// Incoming road: a band 2*left wide from the disc centre straight down to y = imgSize,
			// capped with the disc.
			drawRect(g, compasX - left, compasY, compasX + left, compasY, compasX + left, imgSize, compasX - left, imgSize, arrowBorderColorInt, true);

			drawCircle(g, compasX, compasY, left, arrowBorderColorInt);

			int arrowHeadX = 0;
			int arrowHeadY = 0;
			int arrowMPX = 0;
			int arrowMPY = 0;
			int noEntryRadius = intersectionSize / 2 - intersectionSize / 2 % 2;
			int x1 = 0;
			int y1 = 0;
			int x2 = 0;
			int y2 = 0;
			int x4 = 0;
			int y4 = 0;
			int x3 = 0;
			int y3 = 0;

			Pen pen = new Pen(Color.FromArgb(arrowBorderColorInt));

			for (int i = 0; i < numOfEdges; i++)
			{
				// BOTH pairs are drawn once and the partner is skipped by the i++ at the loop end.
				if (i < numOfEdges - 1 && node.isEdgePairBidi(edges[i], edges[i + 1]))
				{
					edgeType = EDGE_TYPE_BOTH;
				}
				else if (edges[i].getIsExit())
				{
					edgeType = EDGE_TYPE_EXIT;
				}
				else
				{
					edgeType = EDGE_TYPE_ENTRY;
				}

				// The first or last edge pointing backward (strictly between 135 and 225) would
				// overlap the incoming road. Entry-only ones are dropped; exits are clamped to 135
				// or 225 in the node itself, so the second pass and the final arrow see the
				// clamped value.
				if (i == numOfEdges - 1 || i == 0)
				{
					if (edges[i].getAngle() > 135 && edges[i].getAngle() < 225)
					{
						if (!edges[i].getIsExit())
						{
							continue;
						}

						if (edges[i].getAngle() > 180)
						{
							edges[i].setAngle(225);
						}
						else
						{
							edges[i].setAngle(135);
						}
					}
				}

				int roundMod = roundAngle(edges[i].getAngle(), ANGLE_ROUNDING);
				angle = roundMod * Math.PI / 180;
				double sinA = Math.Sin(angle);
				double cosA = Math.Cos(angle);

				// (x1, y1) and (x4, y4) lie `left` either side of the centre, perpendicular to the
				// edge direction (sin, -cos). The far corners are arcR along that direction.
				x1 = (int) (compasX - cosA * left + 0.5);
				y1 = (int) (compasY - sinA * left + 0.5);
				x2 = (int) (x1 + sinA * arcR + 0.5);
				y2 = (int) (y1 - cosA * arcR + 0.5);
				x4 = (int) (compasX + cosA * left + 0.5);
				y4 = (int) (compasY + sinA * left + 0.5);
				x3 = (int) (x4 + sinA * arcR + 0.5);
				y3 = (int) (y4 - cosA * arcR + 0.5);

				drawRect(g, x1, y1, x2, y2, x3, y3, x4, y4, arrowBorderColorInt, true);

				// For the exit, angle is first brought into (-π, π]. Right-hand exits use the
				// disc's right side and left-hand exits the left. The corner on that side becomes
				// the centre of the arrow's curved part (arrowMPX/Y), and the head start is set
				// back from it.
				if (i == realExitNumber)
				{
					if (angle > Math.PI)
					{
						angle -= 2 * Math.PI;
					}

					int side = (angle >= 0) ? 1 : -1;
					int exitX = (int) (compasX + side * cosA * left + 0.5);
					int exitY = (int) (compasY + side * sinA * left + 0.5);
					int cornerX = compasX + side * left;
					int cornerY = (angle == 0) ? exitY : (int) (-(cosA / sinA) * (cornerX - exitX) + exitY + 0.5);

					if (angle >= 0)
					{
						arrowHeadX = (int) (cornerX - cosA * (intersectionSize - innerRadius) + 0.5);
						arrowHeadY = (int) (cornerY - sinA * (intersectionSize - innerRadius) + 0.5);
					}
					else
					{
						arrowHeadX = (int) (cornerX + cosA * innerRadius + 0.5);
						arrowHeadY = (int) (cornerY + sinA * innerRadius + 0.5);
					}

					arrowMPX = cornerX;
					arrowMPY = cornerY;
				}

				if (edgeType == EDGE_TYPE_BOTH)
				{
					i++;
				}
			}

			// A second pass adds no-entry signs after every band is drawn, so later bands can't
			// cover them. The skipping and pairing rules match the first pass, and each sign sits
			// intersectionSize out along its edge.
			for (int j = 0; j < numOfEdges; j++)
			{
				if (j < numOfEdges - 1 && node.isEdgePairBidi(edges[j], edges[j + 1]))
				{
					edgeType = EDGE_TYPE_BOTH;
				}
				else if (edges[j].getIsExit())
				{
					edgeType = EDGE_TYPE_EXIT;
				}
				else
				{
					edgeType = EDGE_TYPE_ENTRY;
				}

				if (j == numOfEdges - 1 || j == 0)
				{
					if (edges[j].getAngle() > 135 && edges[j].getAngle() < 225)
					{
						if (!edges[j].getIsExit())
						{
							continue;
						}

						if (edges[j].getAngle() > 180)
						{
							edges[j].setAngle(225);
						}
						else
						{
							edges[j].setAngle(135);
						}
					}
				}

				angle = roundAngle(edges[j].getAngle(), ANGLE_ROUNDING) * Math.PI / 180;
				double sin = Math.Sin(angle);
				double cos = Math.Cos(angle);

				if (edgeType == EDGE_TYPE_ENTRY)
				{
					noEntryX = (int) (compasX + intersectionSize * sin);
					noEntryY = (int) (compasY - intersectionSize * cos);

					drawNoEntry(g, noEntryX, noEntryY, noEntryRadius);
				}
				else if (edgeType == EDGE_TYPE_BOTH)
				{
					j++;
				}
			}

			// The exit angle is rounded again and mapped into (-π, π], so the arc sweep below is
			// chosen by sign.
			int mod = roundAngle(edges[realExitNumber].getAngle(), ANGLE_ROUNDING);

			if (mod < 0)
			{
				mod += 360;
			}

			angle = toRadians(mod);

			if (angle > Math.PI)
			{
				angle -= 2 * Math.PI;
			}

			arrowHeadLength = intersectionSize;

			// The head is drawn closed, with the arrow's full shaft width and one intersection
			// size long.
			drawArrowHead(g, arrowHeadX, arrowHeadY, height, arrowHeadLength, mod, true, headRatio, DIRECTION_ARROW_BORDER_COLOR, DIRECTION_ARROW_FILL_COLOR_START, DIRECTION_ARROW_FILL_COLOR_END);

			System.Collections.ArrayList list = new System.Collections.ArrayList();

			int outerRadius = height + innerRadius;

			// Turning exits get a curved shaft: an outer arc of radius outerRadius and an inner
			// arc of radius innerRadius around the corner point. The reversals make the point list
			// run out along one arc and back along the other. A straight exit skips this and
			// leaves the list empty.
			if (angle != 0)
			{
				list.AddRange(drawArc(g, arrowMPX, arrowMPY, (angle < 0) ? angle : -Math.PI, (angle < 0) ? 0 : angle - Math.PI, outerRadius, DIRECTION_ARROW_BORDER_COLOR, 1));

				if (angle > 0)
				{
					list.Reverse();
				}

				insertIndex = list.Count;

				list.AddRange(drawArc(g, arrowMPX, arrowMPY, (angle < 0) ? angle : -Math.PI, (angle < 0) ? 0 : angle - Math.PI, outerRadius - height, DIRECTION_ARROW_BORDER_COLOR, 1));

				list.Reverse(insertIndex, list.Count - insertIndex);

				pen.Color = Color.FromArgb(DIRECTION_ARROW_BORDER_COLOR);

				Point firstPoint = (Point) list[0];
				Point lastPoint = (Point) list[list.Count - 1];

				g.DrawLine(pen, firstPoint.X, firstPoint.Y, lastPoint.X, lastPoint.Y);
			}

			// Straight legs from the arc ends down to the image bottom, on the side opposite the
			// turn, at the outer and inner radii.
			x1 = arrowMPX + ((angle >= 0) ? -1 : 1) * outerRadius;
			y1 = arrowMPY;
			x2 = x1;
			y2 = h;
			x3 = arrowMPX + ((angle >= 0) ? -1 : 1) * innerRadius;
			y3 = arrowMPY;
			x4 = x3;
			y4 = h;

			pen.Color = Color.FromArgb(DIRECTION_ARROW_BORDER_COLOR);

			g.DrawLine(pen, x1, y1, x2, y2);
			g.DrawLine(pen, x3, y3, x4, y4);

			pen.Dispose();

			// The leg corners are inserted between the outer and inner arc points, so the outline
			// runs outer arc, outer leg, bottom, inner leg, inner arc. Re-adding list[0] closes
			// it. With a straight exit, insertIndex is 0 and only the leg rectangle is filled.
			list.Insert(insertIndex, new Point(x1, y1));
			insertIndex++;

			list.Insert(insertIndex, new Point(x2, y2));
			insertIndex++;

			list.Insert(insertIndex, new Point(x4, y4));
			insertIndex++;

			list.Insert(insertIndex, new Point(x3, y3));

			list.Add(list[0]);

			SolidBrush fillBrush = new SolidBrush(Color.FromArgb(DIRECTION_ARROW_BORDER_COLOR));

			Point[] fill = new Point[list.Count];

			list.CopyTo(0, fill, 0, list.Count);

			g.FillPolygon(fillBrush, fill);

			fillBrush.Dispose();

			list = null;
			fill = null;
		}

		/// <summary>
		/// A disc in the background colour with a centred horizontal bar 1.5r wide and r/2 high,
		/// both rounded down to even. For example, radius 12 gives an 18x6 bar drawn from (x-9,
		/// y-3).
		/// </summary>
		private static void drawNoEntry(Graphics g, int x, int y, int radius)
		{
			int cl = Theme.GRAPH_FACT_NO_ENTRY_BACKGROUND_COLOR.ToArgb();
			int co = Theme.GRAPH_FACT_NO_ENTRY_FOREGROUND_COLOR.ToArgb();

			drawCircle(g, x, y, radius, cl);

			int outterRectWidth = radius * 3 / 2;
			int outterRectHeight = radius / 2;

			outterRectWidth -= outterRectWidth % 2;
			outterRectHeight -= outterRectHeight % 2;

			drawRect(g, x - outterRectWidth / 2, y - outterRectHeight / 2, outterRectWidth, outterRectHeight, co, true);
		}

		/// <summary>
		/// Roundabout stub: a band `width` wide, starting on the circle of `radius` at `angle`
		/// (radians, 0 up, clockwise), running 3*width outward. angleWidth is the half-angle the
		/// band spans on the circle. Asin needs width &lt;= 2*radius, or the corners become NaN.
		/// Entry edges get a no-entry sign width/3 (integer) beyond the circle.
		/// </summary>
		private static void drawEdge(Graphics g, int centerX, int centerY, int radius, int width, double angle, byte edgeType)
		{
			double sa = Math.Sin(angle);
			double ca = Math.Cos(angle);
			double angleWidth = Math.Asin(width / 2.0 / radius);
			int arrowWidth = width * 3;
			int x1 = (int) (centerX + Math.Sin(angle - angleWidth) * radius);
			int y1 = (int) (centerY - Math.Cos(angle - angleWidth) * radius);
			int x2 = (int) (centerX + Math.Sin(angle + angleWidth) * radius);
			int y2 = (int) (centerY - Math.Cos(angle + angleWidth) * radius);
			int x3 = (int) (x1 + arrowWidth * sa);
			int y3 = (int) (y1 - arrowWidth * ca);
			int x4 = (int) (x2 + arrowWidth * sa);
			int y4 = (int) (y2 - arrowWidth * ca);

			drawRect(g, x1, y1, x3, y3, x4, y4, x2, y2, DIRECTION_ARROW_ROAD_COLOR, true);

			int mx = (int) (centerX + sa * radius);
			int my = (int) (centerY - ca * radius);
			int nx;
			int ny;

			int halfEdgeWidth = width / 2;

			halfEdgeWidth -= halfEdgeWidth % 2;

			if (edgeType == EDGE_TYPE_ENTRY)
			{
				nx = (int) (mx + width / 3 * sa);
				ny = (int) (my - width / 3 * ca);

				drawNoEntry(g, nx, ny, halfEdgeWidth);
			}
		}

		/// <summary>
		/// Draws a roundabout: a ring, a stub per edge, and a bold arrow that enters from the
		/// bottom, follows the ring and leaves at the exit edge. Its direction follows the
		/// road-side flag. Edges within 30 degrees of straight back are omitted. If the exit is one
		/// of them, a U-turn is drawn instead and the method returns.
		/// </summary>
		public static void createCircle(Graphics g, int w, int h, NodeTopology node, int backColor)
		{
			if (node != null && node.getEdges() != null && node.getEdges().Length > MAXIMUM_NUM_OF_EDGES_FOR_COMPLEX_CIRCLES)
			{
				if (w < MINIMUM_IMAGE_SIZE_FOR_COMPLEX_NODES || h < MINIMUM_IMAGE_SIZE_FOR_COMPLEX_NODES)
				{
					return;
				}
			}

			if (node == null || node.getTotalExits() == 0 || node.getExitNum() == 0)
			{
				return;
			}

			double angle = 0;
			int imgSize = Math.Min(w, h) - MARGIN_SIZE;
			int cl = DIRECTION_ARROW_BORDER_COLOR;
			int cd = DIRECTION_ARROW_ROAD_COLOR;
			int cm = DIRECTION_ARROW_FILL_COLOR_START;

			EdgeTopology[] edges = node.getEdges();
			int numOfEdges = edges.Length;

			int realExitNumber = node.getRealExitNumber();

			// The ring width is (25 - edge count) percent of the image, at least 10, and cut to
			// 3/4 for images of 50 px or less. For example, 6 edges at 98 px gives 19%, so a
			// stripe of 18; at 48 px it gives 14%, so a stripe of 6.
			int stripeRelWidth = 25 - numOfEdges;

			if (stripeRelWidth < ANGLE_ROUNDING)
			{
				stripeRelWidth = ANGLE_ROUNDING;
			}

			if (imgSize <= 50)
			{
				stripeRelWidth = stripeRelWidth * 3 / 4;
			}

			int stripeSize = imgSize * stripeRelWidth / 100;

			node.separateCloseEdges(stripeSize * 2);

			// The arrow bar takes 80% of the stripe, with checkSize clear on each side; a stripe
			// of 18 gives a bar of 14 and a check of 2.
			int barExitValue = stripeSize * 4 / 5;
			int checkSize = (stripeSize - barExitValue) / 2;

			int baseX = w / 2;
			int baseY = h / 2;
			// The ring's outer radius is 35% of the image (34 at 98 px). circularWidth is the
			// half-angle the stripe width spans on that circle.
			int circleR = imgSize * 35 / 100;
			double circularWidth = Math.Asin(stripeSize / 2.0 / circleR);
			double OrientationBR = 0.0;
			double OrientationAR = 0.0;
			double leftAngle = 0;
			double rightAngle = 0;
			int arrowL = 0;
			int arrowClosingStripeI = 0;
			byte edgeType = 0;

			// The ring is a road-coloured disc covered by a backColor disc stripeSize smaller, so
			// backColor must match the image background.
			drawCircle(g, baseX, baseY, circleR, cd);
			drawCircle(g, baseX, baseY, circleR - stripeSize, backColor);

			bool skipNext = false;

			// Pass -1 draws the entry road straight down (π). edgeType is still 0 there, which is
			// none of the three kinds, so drawEdge adds no sign.
			for (int i = -1; i < numOfEdges; i++)
			{
				if (skipNext)
				{
					skipNext = false;
				}
				else
				{
					if (i == -1)
					{
						angle = Math.PI;
					}
					else
					{
						// Angles of zero or below are moved into (0, 360] before testing.
						int modAngle = (edges[i].getAngle() > 0) ? edges[i].getAngle() : edges[i].getAngle() + 360;

						if (Math.Abs(modAngle - 180) < 30)
						{
							if (i != realExitNumber)
							{
								continue;
							}

							createUTurn(g, w, h);

							return;
						}

						int roundMod = roundAngle(modAngle, ANGLE_ROUNDING);
						if (roundMod > 140 && roundMod < 180)
						{
							// Otherwise it is impossible to view the junction image on some screens
							roundMod = 140;
						}
						angle = toRadians(roundMod);

						if (i < edges.Length - 1 && node.isEdgePairBidi(edges[i], edges[i + 1]))
						{
							edgeType = EDGE_TYPE_BOTH;
						}
						else
						{
							if (edges[i].getIsExit())
							{
								edgeType = EDGE_TYPE_EXIT;
							}
							else
							{
								edgeType = EDGE_TYPE_ENTRY;
							}
						}
					}

					// da is the angular size of checkSize on the ring, used to inset the arrow
					// from the stripe edges.
					double da = Math.Asin(checkSize / (double) circleR);

					// A bidirectional pair is skipped outright when the flag is set. Otherwise its
					// first edge is drawn and the partner is skipped.
					if (edgeType == EDGE_TYPE_BOTH)
					{
						if (m_bIsBrittishRoadType)
						{
							continue;
						}
						else
						{
							skipNext = true;
						}
					}

					// The exit is always drawn as EXIT, so it never gets a no-entry sign.
					drawEdge(g, baseX, baseY, circleR, stripeSize, angle, (i == realExitNumber) ? EDGE_TYPE_EXIT : edgeType);

					if (i == realExitNumber)
					{
						// These store the arrow's arc limits in drawArc's convention (0 right,
						// clockwise), hence the -π/2 shifts from edge angles. AR/BR bound the
						// inner arc at arrowClosingStripeI, and left/right bound the outer arc at
						// arrowL. Which pair starts at the bottom depends on the flag.
						OrientationAR = m_bIsBrittishRoadType ? Math.PI / 2 - circularWidth - da : angle - circularWidth - da - Math.PI / 2;
						OrientationBR = m_bIsBrittishRoadType ? angle + circularWidth + da - Math.PI / 2 : Math.PI / 2 + circularWidth + da;
						arrowClosingStripeI = circleR - checkSize - barExitValue;
						leftAngle = m_bIsBrittishRoadType ? Math.PI / 2 + circularWidth - da : angle + circularWidth - da - Math.PI / 2;
						rightAngle = m_bIsBrittishRoadType ? angle - circularWidth + da - Math.PI / 2 : Math.PI / 2 - circularWidth + da;
						arrowL = circleR - checkSize;
					}
				}
			}

			int x5;
			int y5;
			
			// (x5, y5) is the arrow's bottom corner on the ring at the entry side. The base below
			// it is a fixed 30 px tall.
			if (m_bIsBrittishRoadType)
			{
				x5 = (int) (baseX + Math.Cos(leftAngle) * arrowL);
				y5 = (int) (baseY + Math.Sin(leftAngle) * arrowL);
			}
			else
			{
				x5 = (int) (baseX + Math.Cos(rightAngle) * arrowL) - barExitValue;
				y5 = (int) (baseY + Math.Sin(rightAngle) * arrowL);
			}

			drawArrowBase(g, x5, y5, barExitValue, 30, 1, cl);

			int px = (int) (baseX + Math.Cos(m_bIsBrittishRoadType ? OrientationAR : OrientationBR) * arrowClosingStripeI);
			int py = (int) (baseY + Math.Sin(m_bIsBrittishRoadType ? OrientationAR : OrientationBR) * arrowClosingStripeI);

			Pen pen = new Pen(Color.FromArgb(cl));

			System.Collections.ArrayList list = new System.Collections.ArrayList();

			g.DrawLine(pen, px, py, x5 + (m_bIsBrittishRoadType ? barExitValue : 0), y5);

			list.Add(new Point(x5 + (m_bIsBrittishRoadType ? barExitValue : 0), y5));

			list.Add(new Point(px, py));

			int ex = roundAngle(edges[realExitNumber].getAngle(), ANGLE_ROUNDING);
			angle = toRadians(ex);
			double sinA = Math.Sin(angle);
			double cosA = Math.Cos(angle);

			// The inner arc's points are reversed as they are appended after the shaft corner. The
			// outline then runs inner arc backward and outer arc forward instead of crossing.
			int backTmp = list.Count - 1;

			list.AddRange(drawArc(g, baseX, baseY, OrientationAR, OrientationBR, arrowClosingStripeI, cl, 1));

			int tmpl = list.Count - backTmp - 1;
			list.Reverse(backTmp + 1, tmpl);

			int forwardTmp = list.Count - 1;

			list.AddRange(drawArc(g, baseX, baseY, leftAngle, rightAngle, arrowL, cl, 1));

			tmpl = list.Count - forwardTmp - 1;

			int arrowHeadW = stripeSize - checkSize * 2;

			double arrowHeadAngle = m_bIsBrittishRoadType ? rightAngle : leftAngle;

			// The head's base corner sits at the outer arc end; for the non-flag direction it is
			// pulled back by the head width along the exit direction.
			int x31 = (int) (baseX + Math.Cos(arrowHeadAngle) * arrowL - (m_bIsBrittishRoadType ? 0 : cosA * arrowHeadW));
			int y31 = (int) (baseY + Math.Sin(arrowHeadAngle) * arrowL - (m_bIsBrittishRoadType ? 0 : sinA * arrowHeadW));

			// The head is longest on diagonals: stripe/4 * (1 + |sin 2θ|). A stripe of 18 gives 8
			// at 45 degrees and 4 at 90.
			int arrowHeadLength = (int) (stripeSize / 4 + (stripeSize / 4) * Math.Abs(Math.Sin(2 * angle)));

			drawArrowHead(g, x31, y31, arrowHeadW, arrowHeadLength, ex > 0 ? ex : ex + 360, false, 2, cl, cm, cm);

			double arctmp = (m_bIsBrittishRoadType) ? OrientationBR : OrientationAR;

			int cx = (int) (baseX + Math.Cos(arctmp) * arrowClosingStripeI);
			int cy = (int) (baseY + Math.Sin(arctmp) * arrowClosingStripeI);

			g.DrawLine(pen, cx, cy, x31 + (int) ((m_bIsBrittishRoadType) ? (cosA * arrowHeadW) : 0), y31 + (int) ((m_bIsBrittishRoadType) ? (sinA * arrowHeadW) : 0));
			pen.Dispose();

			// The head base points are inserted between the inner and outer arc points, so the
			// filled outline passes around the head's root before following the outer arc back.
			list.Insert(forwardTmp, new Point(cx, cy));
			forwardTmp++;

			list.Insert(forwardTmp, new Point(x31 + (int) ((m_bIsBrittishRoadType) ? (cosA * arrowHeadW) : 0), y31 + (int) ((m_bIsBrittishRoadType) ? (sinA * arrowHeadW) : 0)));
			forwardTmp++;

			int cx3 = (int) (x31 + (arrowHeadW) * Math.Cos(toRadians(Math.Abs(ex > 0 ? ex : ex + 360))));
			int cy3 = (int) (y31 + (arrowHeadW) * Math.Sin(toRadians(Math.Abs(ex > 0 ? ex : ex + 360))));

			list.Insert(forwardTmp, new Point(cx3, cy3));

			list.Add(new Point(x5, y5));

			Point[] fill = new Point[list.Count];

			list.CopyTo(0, fill, 0, list.Count);

			Color fillColor = Color.FromArgb(cl);

			SolidBrush fillBrush = new SolidBrush(Color.FromArgb(cl));

			g.FillPolygon(fillBrush, fill);
			fillBrush.Dispose();

			list = null;
			fill = null;
		}

		/// <summary>
		/// Y-shaped fork: a stem from the bottom to the centre and two 45-degree branches filled in
		/// road colour, then a bold arrow up the stem into one branch. A positive direction picks
		/// the right branch; zero or negative picks the left.
		/// </summary>
		public static void createFork(Graphics g, int w, int h, int direction)
		{
			int imgSize = Math.Min(w, h) - MARGIN_SIZE;
			int hMargins = (w - imgSize) / 2;
			int vMargins = (h - imgSize) / 2;
			int d = (direction > 0) ? 1 : -1;
			double h3Y = Math.Sqrt(3) / 2;
			int forkX = imgSize / 4;

			// An even quarter is bumped to odd; for example, imgSize 98 gives 24, then 25.
			forkX += (forkX + 1) % 2;

			int baseX = hMargins + imgSize / 2;
			int baseY = vMargins + imgSize / 2;

			int leftForkBR = baseX + forkX / 2;
			// The stem's top corners sit forkX*sin60 below the centre, where the branches meet it.
			int leftForkTR = (int) (baseY + forkX * h3Y);

			int rightForkBR = hMargins + imgSize;
			int rightForkTR = leftForkTR - (hMargins + imgSize - leftForkBR);

			int middleForkBR = hMargins + imgSize;
			int middleForkTR = baseY - (hMargins + imgSize - baseX);

			int leftForkBL = baseX - forkX / 2;
			int leftForkTL = (int) (baseY + forkX * h3Y);

			int rightForkBL = hMargins;
			int rightForkTL = leftForkTR - (hMargins + imgSize - leftForkBR);

			int middleForkBL = hMargins;
			int middleForkTL = baseY - (hMargins + imgSize - baseX);

			Point[] junctionFork = new Point[9];

			junctionFork[0] = new Point(leftForkBL, vMargins + imgSize);
			junctionFork[1] = new Point(leftForkBL, leftForkTL);
			junctionFork[2] = new Point(rightForkBL, rightForkTL);
			junctionFork[3] = new Point(middleForkBL, middleForkTL);
			junctionFork[4] = new Point(baseX, baseY);
			junctionFork[5] = new Point(middleForkBR, middleForkTR);
			junctionFork[6] = new Point(rightForkBR, rightForkTR);
			junctionFork[7] = new Point(leftForkBR, leftForkTR);
			junctionFork[8] = new Point(leftForkBR, vMargins + imgSize);

			SolidBrush fillBrush = new SolidBrush(Color.FromArgb(DIRECTION_ARROW_ROAD_COLOR));

			g.FillPolygon(fillBrush, junctionFork);

			junctionFork = null;

			// The arrow is inset from the road edges by floor(imgSize/50) (1 at 98 px).
			int barHalfSize = (int) Math.Floor(imgSize / 50.0);
			int arrowHeadX = baseX - d * (forkX / 2 - barHalfSize);
			int arrowHeadY = arrowHeadX + d * (forkX - barHalfSize * 2);
			int arrowHeadT = leftForkTL - barHalfSize;

			int arrowHeadBrX = (int) (arrowHeadY - (d * (forkX - barHalfSize * 2) * Math.Sqrt(2) / 2.0));
			int arrowHeadBrY = (int) (arrowHeadT - ((forkX - barHalfSize * 3) * Math.Sqrt(2) / 2.0));
			int arrowHeadBLx = Math.Abs(arrowHeadBrX - arrowHeadX) + arrowHeadBrY;
			int arrowHeadBLy = arrowHeadX;
			int arrowHeadBLy2 = vMargins + imgSize - barHalfSize;
			int arrowHeadBRx = arrowHeadX + d * (forkX - barHalfSize * 2);
			int arrowHeadBRy = vMargins + imgSize - barHalfSize;

			// The head runs 45 degrees into the chosen branch, as wide as the stem minus the
			// insets and a third of the image long. The five-point polygon below fills between the
			// head base and the stem bottom.
			drawArrowHead(g, arrowHeadBrX, arrowHeadBrY, forkX - barHalfSize * 2, imgSize / 3, d * 45, false, 2, DIRECTION_ARROW_BORDER_COLOR, DIRECTION_ARROW_FILL_COLOR_START, DIRECTION_ARROW_FILL_COLOR_END);
		
			Point[] verticalArrow = new Point[5];
			verticalArrow[0] = new Point(arrowHeadBrX, arrowHeadBrY);
			verticalArrow[1] = new Point(arrowHeadX, arrowHeadBLx);
			verticalArrow[2] = new Point(arrowHeadBLy, arrowHeadBLy2);
			verticalArrow[3] = new Point(arrowHeadBRx, arrowHeadBRy);
			verticalArrow[4] = new Point(arrowHeadY, arrowHeadT);

			fillBrush.Color = Color.FromArgb(DIRECTION_ARROW_BORDER_COLOR);

			g.FillPolygon(fillBrush, verticalArrow);

			fillBrush.Dispose();

			verticalArrow = null;
		}

		/// <summary>
		/// Motorway-style exit. The main road is a vertical band a quarter of the image wide at the
		/// left edge (positive direction) or right edge (negative), and a 45-degree ramp leaves its
		/// inner side. The arrow runs up the band and bends onto the ramp. Direction 0 draws
		/// nothing.
		/// </summary>
		public static void createExit(Graphics g, int w, int h, int direction)
		{
			int imgSize = Math.Min(w, h) - MARGIN_SIZE;
			int hMargins = (w - imgSize) / 2;
			int vMargins = (h - imgSize) / 2;

			if (direction == 0)
			{
				return;
			}
			else
			{
				int d = (direction > 0) ? 1 : -1;
				// Used as a slope of 1, so ramp ends move one unit up per unit sideways.
				double arrowHeadAngle = 1;

				int arrowBaseWidth = imgSize / 4;
				// This holds the x of the main road's outer edge, not a height.
				int arrowBaseHeight = d == 1 ? hMargins : hMargins + imgSize;

				drawRect(g, arrowBaseHeight, vMargins, arrowBaseHeight + d * arrowBaseWidth, vMargins, arrowBaseHeight + d * arrowBaseWidth, vMargins + imgSize, arrowBaseHeight, vMargins + imgSize, DIRECTION_ARROW_ROAD_COLOR, true);

				int arrowMPX = arrowBaseHeight + d * arrowBaseWidth;
				int arrowMPY = vMargins + (imgSize - arrowBaseWidth) / 2;
				int forward1L0X = (int) (arrowMPX + d * arrowHeadAngle * imgSize);
				int forward1L0Y = (int) (arrowMPY - arrowHeadAngle * imgSize);

				// A ramp end past the top is pulled back along the 45-degree line. The slope is
				// integer division of equal magnitudes, so it is ±1. Example at 98 px, right exit:
				// start (25, 38), end (123, -60); it is moved by 61 to (62, 1).
				if (forward1L0Y < vMargins)
				{
					forward1L0X += (int) ((vMargins - forward1L0Y) / ((forward1L0Y - arrowMPY) / (forward1L0X - arrowMPX)));
					forward1L0Y = vMargins;
				}
				else if (forward1L0X > hMargins + imgSize)
				{
					forward1L0Y -= (int) ((hMargins + imgSize - forward1L0X) * ((forward1L0Y - arrowMPY) / (forward1L0X - arrowMPX)));
					forward1L0X = hMargins + imgSize;
				}

				int bx = arrowBaseHeight + d * arrowBaseWidth;
				int by = (int) (arrowMPY + arrowBaseWidth * arrowHeadAngle * 1.5);
				int ex = (int) (bx + d * arrowHeadAngle * imgSize);
				int ey = (int) (by - arrowHeadAngle * imgSize);

				// The second ramp edge is clipped to the top, then to the side that applies.
				if (ey < vMargins)
				{
					ex += (int) ((vMargins - ey) / ((ey - by) / (ex - bx)));
					ey = vMargins;
				}

				if (ex > hMargins + imgSize)
				{
					ey += (int) ((hMargins + imgSize - ex) * ((ey - by) / (ex - bx)));
					ex = hMargins + imgSize;
				}
				else if (ex < hMargins)
				{
					ey += (int) ((hMargins - ex) * ((ey - by) / (ex - bx)));
					ex = hMargins;
				}

				drawRect(g, arrowMPX, arrowMPY, forward1L0X, forward1L0Y, ex, ey, bx, by, DIRECTION_ARROW_ROAD_COLOR, true);

				// The arrow is inset from the road edges by floor(imgSize/50).
				int barHalfSize = (int) Math.Floor(imgSize / 50.0);
				int arrowHeadBaseX = arrowBaseHeight + d * barHalfSize;
				int arrowHeadBaseY = by - barHalfSize;
				int arrowHeadBaseW = arrowBaseWidth - 2 * barHalfSize;

				// The arrow's stem runs from the ramp's lower corner down to the bottom of the
				// square.
				drawArrowBase(g, arrowHeadBaseX, arrowHeadBaseY, arrowHeadBaseW, vMargins + imgSize - by, d, DIRECTION_ARROW_BORDER_COLOR);

				int arrowHeadLX = arrowHeadBaseX + d * arrowHeadBaseW;
				int arrowHeadLY = arrowHeadBaseY;
				int arrowHeadW = arrowBaseWidth - 2 * barHalfSize;
				int arrowHeadBX = (int) (arrowHeadLX - d * arrowHeadW * Math.Sqrt(2) / 2.0 + 0.5);
				int arrowHeadBY = (int) (arrowHeadLY - arrowHeadW * Math.Sqrt(2) / 2.0);

				Pen pen = new Pen(Color.FromArgb(DIRECTION_ARROW_BORDER_COLOR));

				// A strip fills the gap between the stem top and the 45-degree head base, so the
				// bend has no notch.
				g.DrawLine(pen, arrowBaseHeight + d * barHalfSize, arrowHeadLY, arrowBaseHeight + d * barHalfSize, arrowHeadLY - Math.Abs(arrowHeadBX - (arrowBaseHeight + d * barHalfSize)));
				g.DrawLine(pen, arrowBaseHeight + d * barHalfSize, arrowHeadLY - Math.Abs(arrowHeadBX - (arrowBaseHeight + d * barHalfSize)), arrowHeadBX, arrowHeadBY);
				drawRect(g, arrowBaseHeight + d * barHalfSize, arrowHeadLY, arrowBaseHeight + d * barHalfSize, arrowHeadLY - Math.Abs(arrowHeadBX - (arrowBaseHeight + d * barHalfSize)), arrowHeadBX, arrowHeadBY, arrowHeadBaseX + d * arrowHeadBaseW, arrowHeadBaseY, DIRECTION_ARROW_BORDER_COLOR, true);

				pen.Dispose();

				// The head points 45 degrees up the ramp, mirrored for left exits, and is half the
				// image long.
				drawArrowHead(g, arrowHeadBX, arrowHeadBY, arrowHeadW, imgSize / 2, 45 * d, false, 2, DIRECTION_ARROW_BORDER_COLOR, DIRECTION_ARROW_FILL_COLOR_START, DIRECTION_ARROW_FILL_COLOR_END);
			}
		}

		/// <summary>
		/// Picks the large or small arrival picture by size. If loading fails, getImage returns a
		/// labelled placeholder of w×h instead.
		/// </summary>
		public static Image createArrival(int w, int h, Color backColor)
		{
			if (w > STATIC_IMAGE_SIZE_SWITCH && h > STATIC_IMAGE_SIZE_SWITCH)
			{
				return getImage("app\\arrival.png", w, h, backColor);
			}

			return getImage("app\\arrival_small.png", w, h, backColor);
		}

		/// <summary>
		/// Samples the top-left pixel.
		/// </summary>
		public static Color BackgroundImageColor(Image image)
		{
			return BackgroundImageColor(image, 0, 0);
		}

		/// <summary>
		/// Out-of-range coordinates are clamped to the nearest edge pixel. The image is copied into
		/// a Bitmap so GetPixel can be used on any Image type.
		/// </summary>
		public static Color BackgroundImageColor(Image image, int x, int y)
		{
			if (x < 0)
			{
				x = 0;
			}
			else if (x >= image.Width)
			{
				x = (image.Width - 1);
			}

			if (y < 0)
			{
				y = 0;
			}
			else if (y >= image.Height)
			{
				y = (image.Height - 1);
			}

			Bitmap bmp = new Bitmap(image);
			return bmp.GetPixel(x, y);
		}

		/// <summary>
		/// A loaded image is returned as it is; w and h are used only for the placeholder. The
		/// placeholder is filled with the background colour, framed, crossed corner to corner, and
		/// labelled with the requested path.
		/// </summary>
		private static Image getImage(string imageUrl, int w, int h, Color backgroundColor)
		{
			Image image = GUtils.getImage(imageUrl);

			if (image == null)
			{
				Bitmap bitImg = new Bitmap(w, h);

				image = bitImg;

				Graphics g = Graphics.FromImage(image);

				SolidBrush brush = new SolidBrush(backgroundColor);

				g.FillRectangle(brush, 0, 0, w, h);

				Pen p = new Pen(Theme.GRAPH_FACT_EMPTY_IMAGE_X_COLOR);

				g.DrawRectangle(p, 0, 0, w - 1, h - 1);

				g.DrawLine(p, 0, 0, w, h);
				g.DrawLine(p, w, 0, 0, h);

				Font titleFont = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Regular);

				brush.Color = Theme.GRAPH_FACT_EMPTY_IMAGE_TITLE_TEXT_COLOR;

				g.DrawString(imageUrl, titleFont, brush, MARGIN_SIZE, MARGIN_SIZE);

				titleFont.Dispose();
				p.Dispose();
				brush.Dispose();
			}

			return image;
		}

		/// <summary>
		/// The large variants go through getImage and its placeholder fallback; the small variants
		/// return whatever GUtils.getImage returns.
		/// </summary>
		public static Image createBoardLeaveFerry(int w, int h, bool board, Color backColor)
		{
			if (w > STATIC_IMAGE_SIZE_SWITCH && h > STATIC_IMAGE_SIZE_SWITCH)
			{
				if (board)
				{
					return getImage("app\\boardingFerry.png", w, h, backColor);
				}

				return getImage("app\\leavingFerry.png", w, h, backColor);
			}

			if (board)
			{
				return GUtils.getImage("app\\boardingFerry_small.png");
			}

			return GUtils.getImage("app\\leavingFerry_small.png");
		}

		/// <summary>
		/// The border sign picks the large or small picture by the same size rule, with no
		/// placeholder fallback.
		/// </summary>
		public static Image createBorderSign(int w, int h)
		{
			if (w > STATIC_IMAGE_SIZE_SWITCH && h > STATIC_IMAGE_SIZE_SWITCH)
			{
				return GUtils.getImage("app\\Arriving_border.png");
			}

			return GUtils.getImage("app\\Arriving_border_small.png");
		}
	}
}
