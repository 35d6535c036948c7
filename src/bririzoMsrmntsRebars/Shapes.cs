/*
 * Two IShape classes let a bar's side lengths be read and edited, either from a line or polyline
 * drawn in the drawing or from a library shape placed as an insert. Both hand the editor
 * ilNameValue lists in the drawing unit and keep lengths in metres, converting with the bar's
 * UnitToM factor. REShapeUtils holds the shared steps: it reads and writes "A=..;B=.." parameter
 * strings, measures curve segments and imposes new lengths by moving later vertices, and builds
 * and refreshes a block made of a polyline and one text per side. After storing values, each shape
 * marks the bar modified and asks it to recompute its quantities.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using HostServices;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsRebars
{
	/// <summary>The shape of a bar: side values are shown in the drawing unit, lengths are in metres.</summary>
	public interface IShape
	{
		vdFigure Figure { get; }
		double Length { get; }
		List<ilNameValue> GetValues();
		/// <summary>
		/// When adjust is true, ShapeInDrawing also reshapes the curve. ShapeInLib does not read
		/// adjust and always redraws its block.
		/// </summary>
		void StoreValues(List<ilNameValue> vals, bool adjust);
		void UpdateElement();
		Image GetImage();
	}

	/// <summary>A drawn bar (line or polyline); side lengths set by the user are kept in the figure's xprop "SideLengths" (m).</summary>
	public class ShapeInDrawing : IShape
	{
		readonly RebarElmnt m_Re;
		public ShapeInDrawing(RebarElmnt re, vdFigure fig) { m_Re = re; Figure = fig; }
		public vdFigure Figure { get; private set; }

		/// <summary>Side lengths in metres: the stored ones, else the figure's segments.</summary>
		double[] Sides() {
			// Segment lengths come in the drawing unit and are multiplied by UnitToM to give
			// metres.
			double[] seg = REShapeUtils.SegmentLengths(Figure as vdCurve).Select(l => l * m_Re.UnitToM).ToArray();
			double[] stored = REShapeUtils.ParseParams(Figure.GetXPropStr("SideLengths"));
			// The stored lengths are used only when there is one per segment. With 3 segments and
			// a stored "A=1;B=2", the geometry's lengths are used instead.
			return stored.Length == seg.Length && stored.Length > 0 ? stored : seg;
		}
		public double Length { get { return Sides().Sum(); } }

		/// <summary>
		/// The factor converts metres to the drawing unit: with UnitToM 0.01, a 1.25 m side shows
		/// as 125.
		/// </summary>
		public List<ilNameValue> GetValues() { return REShapeUtils.ToValues(Sides(), 1d / m_Re.UnitToM); }

		public void StoreValues(List<ilNameValue> vals, bool adjust) {
			double[] l = vals.Select(v => Convert.ToDouble(v.Value, CultureInfo.InvariantCulture)).ToArray();
			// The xprop receives metres, rounded to 4 decimals by ParamsStr. The geometry below
			// receives the unconverted drawing-unit values.
			Figure.XProperties.SetValue("SideLengths", REShapeUtils.ParamsStr(l.Select(x => x * m_Re.UnitToM).ToArray()));
			if(adjust) REShapeUtils.SetSegmentLengths(Figure as vdCurve, l);
			Figure.Invalidate();
			UpdateElement();
		}

		public void UpdateElement() { m_Re.SetModified(true); m_Re.UpdateQuantities(); }

		public Image GetImage() {
			var c = Figure as vdCurve;
			// A figure that is not a curve, such as an insert, gives no image.
			return c == null ? null : REShapeUtils.ShapeImage(c.GetPoints(), null);
		}
	}

	/// <summary>A library shape placed as an insert; its parameters (m) are the bar's MREShapeParams.</summary>
	public class ShapeInLib : IShape
	{
		readonly RebarElmnt m_Re;
		readonly LibShape m_Lib;
		public ShapeInLib(RebarElmnt re, vdFigure fig) {
			m_Re = re; Figure = fig;
			// The LibShape is seeded with the bar's parameters as stored, in metres (factor 1).
			m_Lib = new LibShape(re.MRELibShapeId);
			m_Lib.SetValues(REShapeUtils.ParseParams(re.MREShapeParams), 1d);
		}
		public vdFigure Figure { get; private set; }
		/// <summary>
		/// Every parsed parameter is added, read from MREShapeParams rather than from the geometry.
		/// </summary>
		public double Length { get { return REShapeUtils.ParseParams(m_Re.MREShapeParams).Sum(); } }

		public List<ilNameValue> GetValues() {
			// The LibShape is reseeded on each call, so the values shown follow the current
			// MREShapeParams converted to the drawing unit.
			m_Lib.SetValues(REShapeUtils.ParseParams(m_Re.MREShapeParams), 1d / m_Re.UnitToM);
			return m_Lib.GetParams();
		}

		/// <summary>Stores the values (drawing unit) and redraws the insert's block.</summary>
		public void StoreValues(List<ilNameValue> vals, bool adjust) {
			m_Lib.StoreParamValues(vals);
			// The metres string is read back from the LibShape after it holds the new values.
			m_Re.MREShapeParams = m_Lib.ParamsInMetres;
			var ins = Figure as vdInsert;
			// Only an insert with a block is redrawn. Its texts are rewritten with the values as
			// entered, in the drawing unit.
			if(ins != null && ins.Block != null) REShapeUtils.UpdateSideLengths(ins.Block, vals, true);
			UpdateElement();
		}

		public void UpdateElement() { m_Re.SetModified(true); m_Re.UpdateQuantities(); }
		public Image GetLibShape() { return m_Lib.GetImage(); }
		public Image GetImage() { return m_Lib.GetImage(); }
	}

	public static class REShapeUtils
	{
		/// <summary>
		/// Letter(0) is "A" and Letter(25) is "Z". Index 26 continues past 'Z' to "[".
		/// </summary>
		public static string Letter(int i) { return ((char)('A' + i)).ToString(); }

		/// <summary>
		/// Names are ignored and only order counts: "A=0.25;;B=1.5" gives [0.25, 1.5]. An entry
		/// without '=' is parsed whole, and an entry that fails to parse gives 0.
		/// </summary>
		public static double[] ParseParams(string s) {
			if(string.IsNullOrEmpty(s)) return new double[0];
			return s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => {
				double d;
				double.TryParse(p.Substring(p.IndexOf('=') + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
				return d;
			}).ToArray();
		}
		public static string ParamsStr(double[] vals) {
			// For example, [0.25, 1.23456] gives "A=0.25;B=1.2346".
			return string.Join(";", vals.Select((v, i) => Letter(i) + "=" + Math.Round(v, 4).ToString(CultureInfo.InvariantCulture)));
		}
		public static List<ilNameValue> ToValues(double[] vals, double factor) {
			return vals.Select((v, i) => new ilNameValue { Name = Letter(i), Caption = Letter(i), Value = Math.Round(v * factor, 4) }).ToList();
		}

		public static double[] SegmentLengths(vdCurve c) {
			var pl = c as vdPolyline;
			// A null curve gives no lengths, and a curve that is not a polyline gives one length.
			if(pl == null) return c == null ? new double[0] : new[] { c.Length() };
			var r = new double[pl.SegmentCount];
			// Each segment's arc length uses the bulge of its start vertex.
			for(int i = 0; i < r.Length; i++) { Vertex a; gPoint b; pl.GetSegment(i, out a, out b); r[i] = vdPolyline.ArcLength(a, b, a.bulge); }
			return r;
		}

		/// <summary>Gives the segments the lengths (drawing unit), keeping the first point, directions and arcs.</summary>
		public static void SetSegmentLengths(vdCurve c, double[] lengths) {
			var ln = c as vdLine;
			if(ln != null && lengths.Length > 0) ln.EndPoint = Along(ln.StartPoint, ln.EndPoint, lengths[0], 0);
			var pl = c as vdPolyline;
			if(pl == null) return;
			// Lengths beyond the segment count are ignored, and segments beyond the lengths keep
			// their own length.
			int n = Math.Min(pl.VertexList.Count - 1, lengths.Length);
			var pts = pl.VertexList.Select(v => new gPoint(v)).ToList();
			for(int i = 0; i < n; i++) {
				gPoint e = Along(pts[i], pts[i + 1], lengths[i], pl.VertexList[i].bulge);
				double dx = e.x - pts[i + 1].x, dy = e.y - pts[i + 1].y;
				// Every later point is shifted by the same offset, so later segments keep their
				// direction and length. For (0,0),(2,0),(2,1) with lengths [3], the first segment
				// ends at (3,0) and the last point moves to (3,1).
				for(int k = i + 1; k < pts.Count; k++) { pts[k].x += dx; pts[k].y += dy; }
			}
			// The first vertex is never written, and bulges are left as they are.
			for(int k = 1; k < pts.Count; k++) { pl.VertexList[k].x = pts[k].x; pl.VertexList[k].y = pts[k].y; }
		}

		/// <summary>The point from a towards b whose segment (with that bulge) has length len.</summary>
		static gPoint Along(gPoint a, gPoint b, double len, double bulge) {
			// A bulge b spans the angle 4·atan|b|.
			double d = a.Distance2D(b), t = Math.Abs(4 * Math.Atan(bulge));
			// This is the chord of an arc of length len. For bulge 1 (a half circle), len 3.1416
			// gives chord 2.
			double chord = bulge == 0 ? len : len * 2 * Math.Sin(t / 2) / t;
			// When a and b coincide, the direction falls back to +x.
			return d == 0 ? new gPoint(a.x + chord, a.y) : new gPoint(a.x + (b.x - a.x) * chord / d, a.y + (b.y - a.y) * chord / d);
		}

		/// <summary>Points of a shape from side directions (degrees) and lengths.</summary>
		public static List<gPoint> SidePoints(double[] anglesDeg, double[] lengths) {
			var pts = new List<gPoint> { new gPoint(0, 0) };
			for(int i = 0; i < anglesDeg.Length; i++) {
				// A missing length counts as 0 and repeats the last point. Angles [0,90] with
				// lengths [2,1] give (0,0),(2,0),(2,1).
				double a = anglesDeg[i] * Math.PI / 180d, l = i < lengths.Length ? lengths[i] : 0;
				var p = pts[pts.Count - 1];
				pts.Add(new gPoint(p.x + Math.Cos(a) * l, p.y + Math.Sin(a) * l));
			}
			return pts;
		}

		/// <summary>A block holding the shape's polyline and one dimension text per side.</summary>
		public static vdBlock GetLibShapeBlock(vdDocument doc, string sides, string name, object prms, bool addToDoc) {
			var blk = new vdBlock(name);
			// The block joins the document's blocks only when addToDoc is set. Otherwise the
			// caller owns it.
			if(addToDoc) doc.Blocks.AddItem(blk);
			double[] ang, len;
			LibShape.ParseSides(sides, out ang, out len);
			var pl = new vdPolyline();
			foreach(gPoint p in SidePoints(ang, len)) pl.VertexList.Add(new Vertex(p));
			blk.Entities.Add(pl);
			for(int i = 0; i < ang.Length; i++) blk.Entities.Add(new vdText());
			// This positions and fills the per-side texts. The polyline already has these lengths,
			// so only the texts change.
			UpdateSideLengths(blk, ToValues(len, 1d), true);
			return blk;
		}

		/// <summary>Gives the block's polyline the side lengths and writes them into its texts.</summary>
		public static void UpdateSideLengths(vdBlock blk, List<ilNameValue> vals, bool updateTexts) {
			// Only the block's first polyline is reshaped.
			var pl = blk.Entities.OfType<vdPolyline>().FirstOrDefault();
			if(pl == null) return;
			double[] l = vals.Select(v => Convert.ToDouble(v.Value, CultureInfo.InvariantCulture)).ToArray();
			SetSegmentLengths(pl, l);
			if(!updateTexts) return;
			var texts = blk.Entities.OfType<vdText>().ToList();
			// Only as many texts are filled as the smallest of the text, segment and value counts.
			for(int i = 0; i < texts.Count && i < pl.SegmentCount && i < l.Length; i++) {
				Vertex a; gPoint b; pl.GetSegment(i, out a, out b);
				// The distance is clamped so that a zero-length segment does not divide by zero.
				double d = Math.Max(a.Distance2D(b), 1e-9), h = texts[i].Height;
				// Up to two decimals are shown: 1.256 becomes "1.26" and 2 becomes "2".
				texts[i].TextString = l[i].ToString("0.##", CultureInfo.InvariantCulture);
				// Each text sits on the segment's left normal, 0.6 text heights from its midpoint.
				// From (0,0) to (2,0) with height 0.1, the text goes at (1, 0.06).
				texts[i].InsertionPoint = new gPoint((a.x + b.x) / 2 - (b.y - a.y) / d * h * 0.6, (a.y + b.y) / 2 + (b.x - a.x) / d * h * 0.6);
			}
		}

		/// <summary>A small picture of the shape's points, fitted, with optional side labels.</summary>
		public static Image ShapeImage(List<gPoint> pts, string[] labels) {
			var bmp = new Bitmap(200, 120);
			// With fewer than two points the bitmap is returned uncleared.
			if(pts == null || pts.Count < 2) return bmp;
			double minX = pts.Min(p => p.x), maxX = pts.Max(p => p.x), minY = pts.Min(p => p.y), maxY = pts.Max(p => p.y);
			// The shape is fitted into 170 by 90 pixels while keeping its aspect. Flat extents are
			// clamped, so (0,0),(2,0),(2,1) gives s = min(85, 90) = 85.
			double s = Math.Min(170 / Math.Max(maxX - minX, 1e-9), 90 / Math.Max(maxY - minY, 1e-9));
			// Points are centred on (100,60), and y is flipped because screen y grows downwards.
			Func<gPoint, PointF> tp = p => new PointF((float)(100 + (p.x - (minX + maxX) / 2) * s), (float)(60 - (p.y - (minY + maxY) / 2) * s));
			using(var g = Graphics.FromImage(bmp))
			using(var pen = new Pen(Color.DarkRed, 3))
			using(var font = new Font(FontFamily.GenericSansSerif, 8)) {
				g.Clear(Color.White);
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.DrawLines(pen, pts.Select(tp).ToArray());
				// Labels beyond the last segment are skipped.
				for(int i = 0; labels != null && i < labels.Length && i + 1 < pts.Count; i++) {
					PointF a = tp(pts[i]), b = tp(pts[i + 1]);
					g.DrawString(labels[i], font, Brushes.Black, (a.X + b.X) / 2 + 2, (a.Y + b.Y) / 2 + 2);
				}
			}
			return bmp;
		}
	}
}
