// Stand-in for VectorDraw.Professional.vdFigures (lines, polylines with bulge arcs, inserts, texts, blocks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace VectorDraw.Professional.vdFigures
{
	public abstract class vdCurve : vdFigure
	{
		// Points approximating the curve (arcs subdivided), in world coordinates.
		public abstract List<gPoint> GetPoints();
		public virtual double Length()
		{
			var p = GetPoints(); double l = 0;
			for (int i = 1; i < p.Count; i++) l += p[i - 1].Distance2D(p[i]);
			return l;
		}
		public override void Draw(vdRender r) { r.DrawLines(GetPoints()); }
		public override Box GetBoundingBox() { var b = new Box(); foreach (var p in GetPoints()) b.AddPoint(p); return b; }
		public override double DistanceTo(gPoint p)
		{
			var pts = GetPoints(); double d = pts.Count == 1 ? p.Distance2D(pts[0]) : double.MaxValue;
			for (int i = 1; i < pts.Count; i++) d = Math.Min(d, p.DistanceToSegment(pts[i - 1], pts[i]));
			return d;
		}
	}

	public class vdLine : vdCurve
	{
		public vdLine() { }
		public vdLine(gPoint s, gPoint e) { StartPoint = s; EndPoint = e; }
		public gPoint StartPoint { get; set; } = new gPoint();
		public gPoint EndPoint { get; set; } = new gPoint();
		public override List<gPoint> GetPoints() { return new List<gPoint> { StartPoint, EndPoint }; }
		public override double Length() { return StartPoint.Distance2D(EndPoint); }
		public override void Transformby(Matrix m) { StartPoint = m.Transform(StartPoint); EndPoint = m.Transform(EndPoint); }
		public override gPoint[] GetGripPoints() { return new[] { StartPoint, EndPoint }; }
		public override void MoveGripPoint(int index, gPoint p) { if (index == 0) StartPoint = new gPoint(p); else EndPoint = new gPoint(p); }
		public override string GripPropertyName(int index) { return index == 0 ? "StartPoint" : "EndPoint"; }
		public override void WriteData(XmlWriter w)
		{
			base.WriteData(w);
			Att(w, "s", StartPoint); Att(w, "e", EndPoint);
		}
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			StartPoint = gPoint.Parse(e.GetAttribute("s")); EndPoint = gPoint.Parse(e.GetAttribute("e"));
		}
	}

	// Polyline vertex: the bulge (tan of a quarter of the arc's sweep, + = counter-clockwise) shapes the segment to the next vertex.
	public class Vertex : gPoint
	{
		public double bulge;
		public Vertex() { }
		public Vertex(double x, double y, double bulge = 0d) : base(x, y) { this.bulge = bulge; }
		public Vertex(gPoint p, double bulge = 0d) : base(p.x, p.y, p.z) { this.bulge = bulge; }
	}
	public class Vertexes : List<Vertex> { }

	public class vdPolyline : vdCurve
	{
		public Vertexes VertexList { get; set; } = new Vertexes();
		public VdConstPlineFlag Flag { get; set; }
		bool Closed { get { return Flag == VdConstPlineFlag.PlFlagCLOSE && VertexList.Count > 1; } }
		public int SegmentCount { get { return Closed ? VertexList.Count : Math.Max(0, VertexList.Count - 1); } }
		// Segment i runs from vertex i to vertex i+1 (the last one back to vertex 0 when closed).
		public void GetSegment(int i, out Vertex a, out gPoint b) { a = VertexList[i]; b = VertexList[(i + 1) % VertexList.Count]; }
		public static double ArcLength(gPoint a, gPoint b, double bulge)
		{
			double c = a.Distance2D(b), t = Math.Abs(4 * Math.Atan(bulge));
			return bulge == 0 || c == 0 ? c : c * t / (2 * Math.Sin(t / 2));
		}
		// Points of the arc from a to b with the given bulge (a excluded).
		public static List<gPoint> ArcPoints(gPoint a, gPoint b, double bulge, int n = 24)
		{
			var r = new List<gPoint>();
			if (bulge == 0) { r.Add(b); return r; }
			double dx = b.x - a.x, dy = b.y - a.y, h = (1 - bulge * bulge) / (4 * bulge);
			double cx = (a.x + b.x) / 2 - dy * h, cy = (a.y + b.y) / 2 + dx * h, rad = Math.Sqrt((a.x - cx) * (a.x - cx) + (a.y - cy) * (a.y - cy));
			double a0 = Math.Atan2(a.y - cy, a.x - cx), sweep = 4 * Math.Atan(bulge);
			for (int i = 1; i < n; i++) r.Add(new gPoint(cx + rad * Math.Cos(a0 + sweep * i / n), cy + rad * Math.Sin(a0 + sweep * i / n)));
			r.Add(b);
			return r;
		}
		public override List<gPoint> GetPoints()
		{
			var r = new List<gPoint>();
			if (VertexList.Count > 0) r.Add(VertexList[0]);
			for (int i = 0; i < SegmentCount; i++) { Vertex a; gPoint b; GetSegment(i, out a, out b); r.AddRange(ArcPoints(a, b, a.bulge)); }
			return r;
		}
		public override double Length()
		{
			double l = 0;
			for (int i = 0; i < SegmentCount; i++) { Vertex a; gPoint b; GetSegment(i, out a, out b); l += ArcLength(a, b, a.bulge); }
			return l;
		}
		public override void Transformby(Matrix m)
		{
			bool mirror = m.Determinant < 0;
			for (int i = 0; i < VertexList.Count; i++) VertexList[i] = new Vertex(m.Transform(VertexList[i]), mirror ? -VertexList[i].bulge : VertexList[i].bulge);
		}
		public override gPoint[] GetGripPoints() { return VertexList.ToArray(); }
		public override void MoveGripPoint(int index, gPoint p) { VertexList[index].x = p.x; VertexList[index].y = p.y; }
		public override string GripPropertyName(int index) { return "VertexList"; }
		public override void WriteData(XmlWriter w)
		{
			base.WriteData(w);
			Att(w, "flag", (int)Flag);
			Att(w, "v", string.Join(";", VertexList.Select(v => new gPoint(v.x, v.y, v.bulge))));
		}
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			Flag = (VdConstPlineFlag)(int)Dbl(e, "flag");
			VertexList.Clear();
			foreach (var s in e.GetAttribute("v").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var p = gPoint.Parse(s);
				VertexList.Add(new Vertex(p.x, p.y, p.z));
			}
		}
	}

	public class vdBlock : vdPrimary
	{
		public vdBlock() { Entities = new vdEntities(this); }
		public vdBlock(string name) : this() { Name = name; }
		public string Name { get; set; } = "";
		public vdEntities Entities { get; }
		public Box GetBoundingBox() { var b = new Box(); foreach (vdFigure f in Entities) if (!f.Deleted) b.AddBox(f.GetBoundingBox()); return b; }
		public override void WriteData(XmlWriter w) { base.WriteData(w); Att(w, "name", Name); }
		public override void ReadData(XmlElement e) { base.ReadData(e); Name = e.GetAttribute("name"); }
	}

	public class vdInsert : vdFigure
	{
		public vdBlock Block { get; set; }
		public gPoint InsertionPoint { get; set; } = new gPoint();
		public double Xscale { get; set; } = 1d;
		public double Yscale { get; set; } = 1d;
		public double Rotation { get; set; }
		// Block coordinates -> world.
		public Matrix BlockToWorld { get { return new Matrix().ScaleMatrix(Xscale, Yscale).RotateMatrix(Rotation).TranslateMatrix(InsertionPoint.x, InsertionPoint.y); } }
		public override void Draw(vdRender r)
		{
			if (Block == null) return;
			var old = r.Matrix; var c = r.Color;
			r.Matrix = BlockToWorld.Multiply(old);
			foreach (vdFigure f in Block.Entities)
			{
				if (f.Deleted || !f.Visible) continue;
				r.Color = f.PenColor.ByLayer ? c : f.PenColor.SystemColor;
				f.Draw(r);
			}
			r.Matrix = old; r.Color = c;
		}
		public override Box GetBoundingBox()
		{
			var b = new Box(); var m = BlockToWorld;
			if (Block != null) foreach (var p in Block.GetBoundingBox().Corners()) b.AddPoint(m.Transform(p));
			if (b.IsEmpty) b.AddPoint(InsertionPoint);
			return b;
		}
		public override void Transformby(Matrix m)
		{
			double sx = Math.Sqrt(m.A * m.A + m.C * m.C);
			InsertionPoint = m.Transform(InsertionPoint);
			Rotation += Math.Atan2(m.C, m.A);
			Xscale *= sx; Yscale *= m.Determinant / sx;
		}
		public override gPoint[] GetGripPoints() { return new[] { InsertionPoint }; }
		public override void MoveGripPoint(int index, gPoint p) { InsertionPoint = new gPoint(p); }
		public override string GripPropertyName(int index) { return "InsertionPoint"; }
		public override void WriteData(XmlWriter w)
		{
			base.WriteData(w);
			if (Block != null) Att(w, "block", Block.Name);
			Att(w, "p", InsertionPoint); Att(w, "sx", Xscale); Att(w, "sy", Yscale); Att(w, "rot", Rotation);
		}
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			if (Document != null) Block = Document.Blocks.FindName(e.GetAttribute("block"));
			InsertionPoint = gPoint.Parse(e.GetAttribute("p"));
			Xscale = Dbl(e, "sx", 1); Yscale = Dbl(e, "sy", 1); Rotation = Dbl(e, "rot");
		}
	}

	public class vdText : vdFigure
	{
		public string TextString { get; set; } = "";
		public gPoint InsertionPoint { get; set; } = new gPoint();
		public double Height { get; set; } = 1d;
		public override void Draw(vdRender r) { r.DrawText(TextString, InsertionPoint, Height); }
		public override Box GetBoundingBox()
		{
			var b = new Box(); b.AddPoint(InsertionPoint);
			b.AddPoint(new gPoint(InsertionPoint.x + 0.6 * Height * Math.Max(1, TextString.Length), InsertionPoint.y + Height));
			return b;
		}
		public override void Transformby(Matrix m) { InsertionPoint = m.Transform(InsertionPoint); Height *= Math.Sqrt(Math.Abs(m.Determinant)); }
		public override gPoint[] GetGripPoints() { return new[] { InsertionPoint }; }
		public override string GripPropertyName(int index) { return "InsertionPoint"; }
		public override void WriteData(XmlWriter w)
		{
			base.WriteData(w);
			Att(w, "text", TextString); Att(w, "p", InsertionPoint); Att(w, "height", Height);
		}
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			TextString = e.GetAttribute("text"); InsertionPoint = gPoint.Parse(e.GetAttribute("p")); Height = Dbl(e, "height", 1);
		}
	}
}
