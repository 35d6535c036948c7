// Stand-in for the VectorDraw CAD library (geometry, document, figures, persistence, commands, canvas).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using static System.Globalization.CultureInfo;
using static System.Math;

namespace VectorDraw.Geometry
{
	public class gPoint
	{
		public double x, y, z;
		public gPoint() { }
		public gPoint(double x, double y, double z = 0d) { this.x = x; this.y = y; this.z = z; }
		public gPoint(gPoint p) : this(p.x, p.y, p.z) { }
		public double Distance2D(gPoint p) => Sqrt((p.x - x) * (p.x - x) + (p.y - y) * (p.y - y));
		public double DistanceToSegment(gPoint a, gPoint b)
		{
			double dx = b.x - a.x, dy = b.y - a.y, l2 = dx * dx + dy * dy, t = l2 == 0 ? 0 : Max(0, Min(1, ((x - a.x) * dx + (y - a.y) * dy) / l2));
			return Distance2D(new gPoint(a.x + t * dx, a.y + t * dy));
		}
		public override string ToString() => string.Format(InvariantCulture, "{0:R},{1:R},{2:R}", x, y, z);
		public static gPoint Parse(string s) { var p = s.Split(',').Select(v => double.Parse(v, InvariantCulture)).Concat(new[] { 0d, 0d }).ToList(); return new gPoint(p[0], p[1], p[2]); }
	}

	// 2D affine: X = A*x + B*y + E, Y = C*x + D*y + F.
	public class Matrix
	{
		public double A = 1, B, C, D = 1, E, F;
		public double Determinant => A * D - B * C;
		// this := this, then m.
		public Matrix Multiply(Matrix m)
		{
			double a = m.A * A + m.B * C, b = m.A * B + m.B * D, e = m.A * E + m.B * F + m.E, c = m.C * A + m.D * C, d = m.C * B + m.D * D, f = m.C * E + m.D * F + m.F;
			A = a; B = b; C = c; D = d; E = e; F = f; return this;
		}
		public Matrix TranslateMatrix(double dx, double dy) => Multiply(new Matrix { E = dx, F = dy });
		public Matrix ScaleMatrix(double sx, double sy) => Multiply(new Matrix { A = sx, D = sy });
		public Matrix RotateMatrix(double a) => Multiply(new Matrix { A = Cos(a), B = -Sin(a), C = Sin(a), D = Cos(a) });
		public gPoint Transform(gPoint p) => new gPoint(A * p.x + B * p.y + E, C * p.x + D * p.y + F, p.z);
		public Matrix GetInvertion()
		{
			double det = Determinant; if (det == 0) throw new InvalidOperationException("Matrix is not invertible");
			var m = new Matrix { A = D / det, B = -B / det, C = -C / det, D = A / det }; m.E = -(m.A * E + m.B * F); m.F = -(m.C * E + m.D * F);
			return m;
		}
	}

	public class Box
	{
		public gPoint Min, Max;
		public bool IsEmpty => Min == null;
		public double Width => IsEmpty ? 0 : Max.x - Min.x;
		public double Height => IsEmpty ? 0 : Max.y - Min.y;
		public void AddPoint(gPoint p)
		{
			if (IsEmpty) { Min = new gPoint(p); Max = new gPoint(p); return; }
			Min.x = Math.Min(Min.x, p.x); Min.y = Math.Min(Min.y, p.y);
			Max.x = Math.Max(Max.x, p.x); Max.y = Math.Max(Max.y, p.y);
		}
		public void AddBox(Box b) { if (!b.IsEmpty) { AddPoint(b.Min); AddPoint(b.Max); } }
	}
}

namespace VectorDraw.Professional.Constants
{
	public enum VdConstPlineFlag { PlFlagOPEN, PlFlagCLOSE }
	public enum VdConstLineWeight { LW_DEFAULT = -3 }
}

namespace VectorDraw.Professional.vdPrimaries
{
	// Names ignore case; primitive, string and Guid values persist.
	public class vdXProperties : Dictionary<string, object>
	{
		public vdXProperties() : base(StringComparer.OrdinalIgnoreCase) { }
		public void SetValue(string name, object value) { this[name] = value; }
		public object GetValue(string name) => TryGetValue(name, out var v) ? v : null;
		internal void Write(XmlWriter w)
		{
			foreach (var kv in this.Where(kv => kv.Value != null))
			{
				w.WriteStartElement("X");
				vdPrimary.Att(w, "n", kv.Key); vdPrimary.Att(w, "t", kv.Value.GetType().FullName); vdPrimary.Att(w, "v", kv.Value);
				w.WriteEndElement();
			}
		}
		internal void Read(XmlElement e)
		{
			Clear(); foreach (XmlElement x in e.SelectNodes("X"))
			{
				Type t = Type.GetType(x.GetAttribute("t")) ?? typeof(string); string v = x.GetAttribute("v");
				this[x.GetAttribute("n")] = t == typeof(Guid) ? new Guid(v) : typeof(IConvertible).IsAssignableFrom(t) ? Convert.ChangeType(v, t, InvariantCulture) : v;
			}
		}
	}

	public class vdPrimary
	{
		public vdXProperties XProperties { get; } = new vdXProperties();
		public ulong Handle { get; set; }
		public ulong HandleId => Handle;
		public vdDocument Document { get; set; }
		public bool Deleted { get; set; }
		public virtual void Delete() { Deleted = true; }
		// Persistence: attributes (base first), then elements not named "X".
		public virtual void WriteData(XmlWriter w) { Att(w, "h", Handle); }
		public virtual void ReadData(XmlElement e) { Handle = ulong.Parse(e.GetAttribute("h")); XProperties.Read(e); }
		protected internal static void Att(XmlWriter w, string name, object v) { w.WriteAttributeString(name, v is double ? ((double)v).ToString("R", InvariantCulture) : Convert.ToString(v, InvariantCulture)); }
		protected static double Dbl(XmlElement e, string name, double def = 0d) => e.HasAttribute(name) ? double.Parse(e.GetAttribute(name), InvariantCulture) : def;
		protected static gPoint Pt(XmlElement e, string name) => gPoint.Parse(e.GetAttribute(name));
	}

	public class vdColor
	{
		Color m_Color = Color.Black;
		public vdColor() { ByLayer = true; }
		public vdColor(Color c) { SystemColor = c; }
		public bool ByLayer { get; set; }
		public Color SystemColor { get { return m_Color; } set { m_Color = value; ByLayer = false; } }
		public override string ToString() => ByLayer ? "ByLayer" : m_Color.ToArgb().ToString(InvariantCulture);
		public static vdColor Parse(string s) => s == "ByLayer" || s == "" ? new vdColor() : new vdColor(Color.FromArgb(int.Parse(s, InvariantCulture)));
	}

	public class vdNamed : vdPrimary
	{
		public string Name { get; set; } = "";
		public override void WriteData(XmlWriter w) { base.WriteData(w); Att(w, "name", Name); }
		public override void ReadData(XmlElement e) { base.ReadData(e); Name = e.GetAttribute("name"); }
	}

	public class vdLayer : vdNamed
	{
		public vdLayer() { setDocumentDefaults(); }
		public vdColor PenColor { get; set; }
		public VdConstLineWeight LineWeight { get; set; }
		public bool Lock { get; set; }
		public bool Frozen { get; set; }
		public void SetUnRegisterDocument(vdDocument doc) { Document = doc; }
		public void setDocumentDefaults() { PenColor = new vdColor(Color.Black); LineWeight = VdConstLineWeight.LW_DEFAULT; Lock = Frozen = false; }
		public override void WriteData(XmlWriter w) { base.WriteData(w); Att(w, "color", PenColor); Att(w, "lw", (int)LineWeight); Att(w, "lock", Lock); Att(w, "frozen", Frozen); }
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			PenColor = vdColor.Parse(e.GetAttribute("color")); LineWeight = (VdConstLineWeight)(int)Dbl(e, "lw", -3); Lock = e.GetAttribute("lock") == "True"; Frozen = e.GetAttribute("frozen") == "True";
		}
	}

	public abstract class vdFigure : vdPrimary
	{
		public ulong Id => Handle;
		public vdLayer Layer { get; set; }
		public vdColor PenColor { get; set; } = new vdColor();
		public vdLineType LineType { get; set; }
		public bool IsDocumentRegister { get; internal set; }
		public bool Highlight { get; set; }
		public bool Visible { get; set; } = true;
		public bool ShowGrips
		{
			get { return Document != null && Document.GripSelection.Contains(this); }
			set { if (!value) Document?.GripSelection.Remove(this); else Document?.GripSelection.Add(this); }
		}
		internal bool Shown => !Deleted && Visible && (Layer == null || !(Layer.Frozen || Layer.Deleted));
		public Matrix ECSMatrix => new Matrix();
		public abstract void Transformby(Matrix m);
		public abstract void Draw(vdRender r);
		public abstract Box GetBoundingBox();
		public virtual gPoint[] GetGripPoints() { var b = GetBoundingBox(); return b.IsEmpty ? new gPoint[0] : new[] { b.Min, b.Max }; }
		public virtual void MoveGripPoint(int index, gPoint p) { var g = GetGripPoints()[index]; Transformby(new Matrix { E = p.x - g.x, F = p.y - g.y }); }
		public virtual string GripPropertyName(int index) => "Position";
		public virtual double DistanceTo(gPoint p)
		{
			var b = GetBoundingBox();
			return b.IsEmpty ? double.MaxValue : p.Distance2D(new gPoint(Max(b.Min.x, Min(p.x, b.Max.x)), Max(b.Min.y, Min(p.y, b.Max.y))));
		}
		public void Invalidate() { Document?.Redraw(); }
		public virtual void UpdateEx() { Invalidate(); }
		public virtual object Clone(vdDocument doc)
		{
			var f = (vdFigure)Activator.CreateInstance(GetType()); f.Document = doc ?? Document;
			f.ReadData(vdDocument.WriteFigureElement(this));
			f.Handle = 0; if (f.Layer == null) f.Layer = Layer;
			return f;
		}
		public override void WriteData(XmlWriter w)
		{
			base.WriteData(w);
			if (Layer != null) Att(w, "layer", Layer.Name);
			Att(w, "color", PenColor); if (LineType != null) Att(w, "lt", LineType.Name); if (!Visible) Att(w, "visible", 0);
		}
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			PenColor = vdColor.Parse(e.GetAttribute("color")); Visible = e.GetAttribute("visible") != "0";
			if (Document == null) return;
			Layer = Document.Layers.FindName(e.GetAttribute("layer")) ?? Layer; LineType = Document.LineTypes.FindName(e.GetAttribute("lt"));
		}
	}
}

namespace VectorDraw.Professional.vdCollections
{
	// Enumerates a snapshot: may change inside a foreach.
	public class vdCollection<T> : IEnumerable<T> where T : class
	{
		protected readonly List<T> Items = new List<T>();
		public int Count => Items.Count;
		public T this[int index] => Items[index];
		public T Last => Items.LastOrDefault();
		public bool Contains(T item) => Items.Contains(item);
		public virtual bool Remove(T item) => Items.Remove(item);
		internal int RemoveAll(Predicate<T> match) => Items.RemoveAll(match);
		public void Clear() { Items.Clear(); }
		public IEnumerator<T> GetEnumerator() => Items.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class vdEntities : vdCollection<vdFigure>
	{
		readonly object m_Owner;
		public vdEntities(object owner) { m_Owner = owner; }
		vdDocument Doc => (m_Owner as vdLayout)?.Document ?? (m_Owner as vdPrimary)?.Document;
		public void Add(vdFigure f) { if (f != null && !Items.Contains(f)) { Items.Add(f); Doc?.Register(f); } }
		public override bool Remove(vdFigure f) { if (!Items.Remove(f)) return false; f.IsDocumentRegister = false; Doc?.GripSelection.Remove(f); return true; }
	}

	public class vdSelection : vdCollection<vdFigure>
	{
		public void Add(vdFigure f) { if (f != null && !Items.Contains(f)) Items.Add(f); }
	}

	public class vdNamedCollection<T> : vdCollection<T> where T : vdNamed
	{
		readonly vdDocument m_Doc;
		internal vdNamedCollection(vdDocument doc) { m_Doc = doc; }
		public T FindName(string name) => Items.FirstOrDefault(i => !i.Deleted && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
		public T AddItem(T item) { if (!Items.Contains(item)) { Items.Add(item); m_Doc.Register(item); } return item; }
	}

	public class vdLineType : vdNamed { }
}

namespace VectorDraw.Professional.vdFigures
{
	public abstract class vdCurve : vdFigure
	{
		public abstract List<gPoint> GetPoints();
		public virtual double Length() { var p = GetPoints(); return p.Zip(p.Skip(1), (a, b) => a.Distance2D(b)).Sum(); }
		public override void Draw(vdRender r) { r.DrawLines(GetPoints()); }
		public override Box GetBoundingBox() { var b = new Box(); foreach (var p in GetPoints()) b.AddPoint(p); return b; }
		public override double DistanceTo(gPoint p) { var q = GetPoints(); return q.Count == 1 ? p.Distance2D(q[0]) : q.Zip(q.Skip(1), p.DistanceToSegment).DefaultIfEmpty(double.MaxValue).Min(); }
	}

	public class vdLine : vdCurve
	{
		public vdLine() { }
		public vdLine(gPoint s, gPoint e) { StartPoint = s; EndPoint = e; }
		public gPoint StartPoint { get; set; } = new gPoint();
		public gPoint EndPoint { get; set; } = new gPoint();
		public override List<gPoint> GetPoints() => new List<gPoint> { StartPoint, EndPoint };
		public override void Transformby(Matrix m) { StartPoint = m.Transform(StartPoint); EndPoint = m.Transform(EndPoint); }
		public override gPoint[] GetGripPoints() => new[] { StartPoint, EndPoint };
		public override void MoveGripPoint(int index, gPoint p) { if (index == 0) StartPoint = new gPoint(p); else EndPoint = new gPoint(p); }
		public override string GripPropertyName(int index) => index == 0 ? "StartPoint" : "EndPoint";
		public override void WriteData(XmlWriter w) { base.WriteData(w); Att(w, "s", StartPoint); Att(w, "e", EndPoint); }
		public override void ReadData(XmlElement e) { base.ReadData(e); StartPoint = Pt(e, "s"); EndPoint = Pt(e, "e"); }
	}

	// bulge = tan(sweep / 4) of the arc to the next vertex, + = counter-clockwise.
	public class Vertex : gPoint
	{
		public double bulge;
		public Vertex(double x, double y, double bulge = 0d) : base(x, y) { this.bulge = bulge; }
		public Vertex(gPoint p, double bulge = 0d) : base(p) { this.bulge = bulge; }
	}
	public class Vertexes : List<Vertex> { }

	public class vdPolyline : vdCurve
	{
		public Vertexes VertexList { get; set; } = new Vertexes();
		public VdConstPlineFlag Flag { get; set; }
		public int SegmentCount => Flag == VdConstPlineFlag.PlFlagCLOSE && VertexList.Count > 1 ? VertexList.Count : Max(0, VertexList.Count - 1);
		public void GetSegment(int i, out Vertex a, out gPoint b) { a = VertexList[i]; b = VertexList[(i + 1) % VertexList.Count]; }
		public static double ArcLength(gPoint a, gPoint b, double bulge) { double c = a.Distance2D(b), t = Abs(4 * Atan(bulge)); return bulge == 0 || c == 0 ? c : c * t / (2 * Sin(t / 2)); }
		public override List<gPoint> GetPoints()
		{
			var r = VertexList.Take(1).ToList<gPoint>();
			for (int s = 0; s < SegmentCount; s++)
			{
				Vertex a; gPoint b; GetSegment(s, out a, out b);
				if (a.bulge != 0)
				{
					double dx = b.x - a.x, dy = b.y - a.y, h = (1 - a.bulge * a.bulge) / (4 * a.bulge);
					double cx = (a.x + b.x) / 2 - dy * h, cy = (a.y + b.y) / 2 + dx * h, rad = a.Distance2D(new gPoint(cx, cy));
					double a0 = Atan2(a.y - cy, a.x - cx), sweep = 4 * Atan(a.bulge);
					for (int i = 1; i < 24; i++) r.Add(new gPoint(cx + rad * Cos(a0 + sweep * i / 24), cy + rad * Sin(a0 + sweep * i / 24)));
				}
				r.Add(b);
			}
			return r;
		}
		public override double Length() => Enumerable.Range(0, SegmentCount).Sum(i => ArcLength(VertexList[i], VertexList[(i + 1) % VertexList.Count], VertexList[i].bulge));
		public override void Transformby(Matrix m) { for (int i = 0; i < VertexList.Count; i++) VertexList[i] = new Vertex(m.Transform(VertexList[i]), Sign(m.Determinant) * VertexList[i].bulge); }
		public override gPoint[] GetGripPoints() => VertexList.ToArray();
		public override void MoveGripPoint(int index, gPoint p) { VertexList[index].x = p.x; VertexList[index].y = p.y; }
		public override string GripPropertyName(int index) => "VertexList";
		public override void WriteData(XmlWriter w) { base.WriteData(w); Att(w, "flag", (int)Flag); Att(w, "v", string.Join(";", VertexList.Select(v => new gPoint(v.x, v.y, v.bulge)))); }
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			Flag = (VdConstPlineFlag)(int)Dbl(e, "flag"); VertexList.Clear();
			VertexList.AddRange(e.GetAttribute("v").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(gPoint.Parse).Select(p => new Vertex(p.x, p.y, p.z)));
		}
	}

	public class vdBlock : vdNamed
	{
		public vdBlock() { Entities = new vdEntities(this); }
		public vdBlock(string name) : this() { Name = name; }
		public vdEntities Entities { get; }
		public Box GetBoundingBox() { var b = new Box(); foreach (vdFigure f in Entities) if (!f.Deleted) b.AddBox(f.GetBoundingBox()); return b; }
	}

	public class vdInsert : vdFigure
	{
		public vdBlock Block { get; set; }
		public gPoint InsertionPoint { get; set; } = new gPoint();
		public double Xscale { get; set; } = 1d;
		public double Yscale { get; set; } = 1d;
		public double Rotation { get; set; }
		public Matrix BlockToWorld => new Matrix().ScaleMatrix(Xscale, Yscale).RotateMatrix(Rotation).TranslateMatrix(InsertionPoint.x, InsertionPoint.y);
		public override void Draw(vdRender r)
		{
			if (Block == null) return; var old = r.Matrix;
			r.Matrix = BlockToWorld.Multiply(old);
			foreach (vdFigure f in Block.Entities) if (!f.Deleted && f.Visible) f.Draw(r);
			r.Matrix = old;
		}
		public override Box GetBoundingBox()
		{
			var b = new Box(); var k = Block == null ? b : Block.GetBoundingBox();
			if (!k.IsEmpty) foreach (var x in new[] { k.Min.x, k.Max.x }) foreach (var y in new[] { k.Min.y, k.Max.y }) b.AddPoint(BlockToWorld.Transform(new gPoint(x, y)));
			if (b.IsEmpty) b.AddPoint(InsertionPoint);
			return b;
		}
		public override void Transformby(Matrix m)
		{
			double sx = Sqrt(m.A * m.A + m.C * m.C); InsertionPoint = m.Transform(InsertionPoint); Rotation += Atan2(m.C, m.A); Xscale *= sx; Yscale *= m.Determinant / sx;
		}
		public override gPoint[] GetGripPoints() => new[] { InsertionPoint };
		public override string GripPropertyName(int index) => "InsertionPoint";
		public override void WriteData(XmlWriter w)
		{
			base.WriteData(w); if (Block != null) Att(w, "block", Block.Name);
			Att(w, "p", InsertionPoint); Att(w, "sx", Xscale); Att(w, "sy", Yscale); Att(w, "rot", Rotation);
		}
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e); Block = Document?.Blocks.FindName(e.GetAttribute("block"));
			InsertionPoint = Pt(e, "p"); Xscale = Dbl(e, "sx", 1); Yscale = Dbl(e, "sy", 1); Rotation = Dbl(e, "rot");
		}
	}

	public class vdText : vdFigure
	{
		public string TextString { get; set; } = "";
		public gPoint InsertionPoint { get; set; } = new gPoint();
		public double Height { get; set; } = 1d;
		public override void Draw(vdRender r) { r.DrawText(TextString, InsertionPoint, Height); }
		public override Box GetBoundingBox() { var b = new Box(); b.AddPoint(InsertionPoint); b.AddPoint(new gPoint(InsertionPoint.x + 0.6 * Height * Max(1, TextString.Length), InsertionPoint.y + Height)); return b; }
		public override void Transformby(Matrix m) { InsertionPoint = m.Transform(InsertionPoint); Height *= Sqrt(Abs(m.Determinant)); }
		public override string GripPropertyName(int index) => "InsertionPoint";
		public override void WriteData(XmlWriter w) { base.WriteData(w); Att(w, "text", TextString); Att(w, "p", InsertionPoint); Att(w, "height", Height); }
		public override void ReadData(XmlElement e) { base.ReadData(e); TextString = e.GetAttribute("text"); InsertionPoint = Pt(e, "p"); Height = Dbl(e, "height", 1); }
	}
}

namespace VectorDraw.Professional.vdObjects
{
	public delegate void vdBeforeModifyObjectEventHandler(object sender, string propertyname, object newvalue, ref bool cancel);
	public delegate void vdAfterModifyObjectEventHandler(object sender, string propertyname);
	public delegate void vdMouseDownEventHandler(MouseEventArgs e, ref bool cancel);

	public class vdLayout
	{
		public vdLayout(vdDocument doc) { Document = doc; Entities = new vdEntities(this); }
		public vdDocument Document { get; }
		public vdEntities Entities { get; }
	}

	public class vdLockLayerMethodStack : Stack<vdDocument.LockLayerMethodEnum>
	{
		readonly vdDocument m_Doc;
		internal vdLockLayerMethodStack(vdDocument doc) { m_Doc = doc; }
		public new void Push(vdDocument.LockLayerMethodEnum value) { base.Push(m_Doc.LockLayerMethod); m_Doc.LockLayerMethod = value; }
		public new void Pop() { if (Count > 0) m_Doc.LockLayerMethod = base.Pop(); }
	}

	public class vdDocument
	{
		[Flags] public enum LockLayerMethodEnum { None = 0, EnableGetObjects = 1, EnableSelect = 8 }
		ulong m_NextHandle = 1; string m_ToolTip = "";
		public vdDocument()
		{
			Layers = new vdNamedCollection<vdLayer>(this); Blocks = new vdNamedCollection<vdBlock>(this); LineTypes = new vdNamedCollection<vdLineType>(this);
			ActiveLayOut = new vdLayout(this); CommandAction = new vdCommandAction(this); LockLayerMethodStack = new vdLockLayerMethodStack(this);
			Clear();
		}
		public vdNamedCollection<vdLayer> Layers { get; }
		public vdNamedCollection<vdBlock> Blocks { get; }
		public vdNamedCollection<vdLineType> LineTypes { get; }
		public vdLayout ActiveLayOut { get; }
		public vdLayer ActiveLayer { get; set; }
		public vdSelection GripSelection { get; } = new vdSelection();
		public vdCommandAction CommandAction { get; }
		public UserInputQueue Input { get; } = new UserInputQueue();
		public bool InAction { get; internal set; }
		public vdFigure ActionFigure { get; internal set; }
		public gPoint CursorPos { get; set; } = new gPoint();
		// World units per pixel (set by the canvas).
		public double PixelSize { get; set; } = 1d;
		public LockLayerMethodEnum LockLayerMethod { get; set; } = LockLayerMethodEnum.EnableGetObjects | LockLayerMethodEnum.EnableSelect;
		public vdLockLayerMethodStack LockLayerMethodStack { get; }
		public string ToolTipText { get { return m_ToolTip; } set { m_ToolTip = value ?? ""; Redraw(); } }
		public event EventHandler Changed;
		public event vdBeforeModifyObjectEventHandler OnBeforeModifyObject;
		public event vdAfterModifyObjectEventHandler OnAfterModifyObject;
		public event vdMouseDownEventHandler vdMouseDown;
		public void Redraw() { Changed?.Invoke(this, EventArgs.Empty); }
		public bool RaiseBeforeModify(object sender, string propertyname, object newvalue) { bool cancel = false; OnBeforeModifyObject?.Invoke(sender, propertyname, newvalue, ref cancel); return cancel; }
		public void RaiseAfterModify(object sender, string propertyname) { OnAfterModifyObject?.Invoke(sender, propertyname); }
		public void RaiseMouseDown(MouseEventArgs e) { bool cancel = false; vdMouseDown?.Invoke(e, ref cancel); }
		public void SendCommandActionString(string s) { Input.Enqueue(s); }
		internal void Register(vdPrimary p)
		{
			p.Document = this;
			if (p.Handle == 0) p.Handle = m_NextHandle++;
			else m_NextHandle = Max(m_NextHandle, p.Handle + 1);
			if (p is vdFigure f) { f.IsDocumentRegister = true; if (f.Layer == null) f.Layer = ActiveLayer; }
			if (p is vdBlock b) foreach (vdFigure e in b.Entities) Register(e);
		}
		static bool Gone(vdFigure f) => f.Deleted || (f.Layer != null && f.Layer.Deleted);
		public void ClearEraseItems()
		{
			foreach (var f in ActiveLayOut.Entities.Where(Gone)) ActiveLayOut.Entities.Remove(f);
			Blocks.RemoveAll(b => b.Deleted);
			foreach (var b in Blocks) foreach (var f in b.Entities.Where(Gone)) b.Entities.Remove(f);
			Layers.RemoveAll(l => l.Deleted && l != Layers[0]);
			if (ActiveLayer == null || ActiveLayer.Deleted) ActiveLayer = Layers[0];
			Redraw();
		}
		public vdFigure FindFigureAt(gPoint p, double tol, bool includeLocked) => ActiveLayOut.Entities.LastOrDefault(f => f.Shown && (includeLocked || f.Layer == null || !f.Layer.Lock) && f.DistanceTo(p) <= tol);
		void Clear()
		{
			Layers.Clear(); Blocks.Clear(); LineTypes.Clear(); ActiveLayOut.Entities.Clear(); GripSelection.Clear();
			m_NextHandle = 1;
			ActiveLayer = Layers.AddItem(new vdLayer { Name = "0" });
			LineTypes.AddItem(new vdLineType { Name = "BYLAYER" });
		}
		internal static XmlElement WriteFigureElement(vdFigure f)
		{
			var doc = new XmlDocument(); using (var w = doc.CreateNavigator().AppendChild()) Write(w, "Fig", f);
			return doc.DocumentElement;
		}
		static void Write(XmlWriter w, string tag, vdPrimary p)
		{
			w.WriteStartElement(tag);
			var t = p.GetType();
			if (p is vdFigure) w.WriteAttributeString("type", t.Assembly == typeof(vdFigure).Assembly ? t.FullName : t.AssemblyQualifiedName);
			p.WriteData(w);
			p.XProperties.Write(w);
			if (p is vdBlock b) WriteAll(w, "Fig", b.Entities);
			w.WriteEndElement();
		}
		static void WriteAll(XmlWriter w, string tag, IEnumerable<vdPrimary> items) { foreach (var p in items) if (!p.Deleted) Write(w, tag, p); }
		void ReadEntities(XmlNode parent, vdEntities ents)
		{
			foreach (XmlElement e in parent.SelectNodes("Fig"))
			{
				var f = (vdFigure)Activator.CreateInstance(Type.GetType(e.GetAttribute("type"), true));
				f.Document = this; f.Layer = Layers[0]; f.ReadData(e); ents.Add(f);
			}
		}
		public string SaveToString()
		{
			var sw = new System.IO.StringWriter();
			using (var w = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("vdDocument");
				w.WriteAttributeString("nextHandle", m_NextHandle.ToString()); w.WriteAttributeString("activeLayer", ActiveLayer.Name);
				WriteAll(w, "Layer", Layers); WriteAll(w, "Block", Blocks);
				w.WriteStartElement("Entities"); WriteAll(w, "Fig", ActiveLayOut.Entities);
			}
			return sw.ToString();
		}
		public void LoadFromString(string xml)
		{
			var x = new XmlDocument(); x.LoadXml(xml); var root = x.DocumentElement;
			Clear(); Layers.Clear();
			foreach (XmlElement e in root.SelectNodes("Layer")) { var l = new vdLayer(); l.ReadData(e); Layers.AddItem(l); }
			ActiveLayer = Layers.FindName(root.GetAttribute("activeLayer")) ?? Layers[0];
			foreach (XmlElement e in root.SelectNodes("Block")) { var b = new vdBlock(); b.ReadData(e); Blocks.AddItem(b); ReadEntities(e, b.Entities); }
			ReadEntities(root.SelectSingleNode("Entities"), ActiveLayOut.Entities);
			m_NextHandle = Max(m_NextHandle, ulong.Parse(root.GetAttribute("nextHandle")));
			Redraw();
		}
	}

	// Command input (canvas or tests): gPoint, key string, Enter, Esc.
	public class UserInputQueue : Queue<object>
	{
		internal static readonly object Enter = new object(), Esc = new object();
		public void EnqueuePoint(double x, double y) { Enqueue(new gPoint(x, y)); }
		public void EnqueueEnter() { Enqueue(Enter); }
		public void EnqueueEscape() { Enqueue(Esc); }
		public void EnqueueRightClick() { Enqueue(Enter); }
		public void EnqueueKey(string key) { Enqueue(key); }
	}

	public class vdCommandAction
	{
		readonly vdDocument m_Doc;
		internal vdCommandAction(vdDocument doc) { m_Doc = doc; }
		// Nested message loop; step returns null to go on, else the result.
		bool Run(Func<object, bool?> step)
		{
			if (m_Doc.InAction) return false; m_Doc.InAction = true; m_Doc.Redraw();
			try
			{
				while (true)
				{
					if (m_Doc.Input.Count == 0) { Application.DoEvents(); System.Threading.Thread.Sleep(10); continue; }
					var u = m_Doc.Input.Dequeue();
					if (u is gPoint q) m_Doc.CursorPos = q;
					var r = u == UserInputQueue.Esc ? false : step(u);
					if (r.HasValue) return r.Value;
				}
			}
			finally { m_Doc.InAction = false; m_Doc.ActionFigure = null; m_Doc.Redraw(); }
		}
		public bool GetPoint(out gPoint p)
		{
			gPoint r = null; bool ok = Run(u => (r = u as gPoint) != null || u == UserInputQueue.Enter ? r != null : (bool?)null);
			p = r; return ok;
		}
		public bool CmdPolyLine(object unused)
		{
			var pl = new vdPolyline { Document = m_Doc, Layer = m_Doc.ActiveLayer };
			bool arc = false; m_Doc.ActionFigure = pl;
			return Run(u =>
			{
				var v = pl.VertexList; var p = u as gPoint; var k = (u as string)?.ToUpperInvariant();
				if (k != null) arc = k == "A" || arc && k != "L";
				else if (p != null && (v.Count == 0 || v[v.Count - 1].Distance2D(p) > 0))
				{
					if (arc && v.Count > 0) v[v.Count - 1].bulge = TangentBulge(v, p);
					v.Add(new Vertex(p));
					m_Doc.Redraw();
				}
				else if (u == UserInputQueue.Enter) { if (v.Count < 2) return false; m_Doc.ActiveLayOut.Entities.Add(pl); return true; }
				return null;
			});
		}
		static double TangentBulge(Vertexes v, gPoint p)
		{
			if (v.Count < 2) return 1d; Vertex a = v[v.Count - 2], b = v[v.Count - 1];
			double d = Atan2(p.y - b.y, p.x - b.x) - Atan2(b.y - a.y, b.x - a.x) - 2 * Atan(a.bulge);
			return Tan(Atan2(Sin(d), Cos(d)) / 2);
		}
		public bool CmdSelect(string mode) => Run(u =>
		{
			if (u is gPoint) m_Doc.RaiseMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			return u == UserInputQueue.Enter ? true : (bool?)null;
		});
		public bool CmdInsert(string blockName, object insPoint, double xScale, double yScale, double rotation)
		{
			var blk = m_Doc.Blocks.FindName(blockName); gPoint p;
			if (blk == null || !GetPoint(out p)) return false;
			m_Doc.ActiveLayOut.Entities.Add(new vdInsert { Block = blk, InsertionPoint = new gPoint(p), Xscale = xScale, Yscale = yScale, Rotation = rotation, Layer = m_Doc.ActiveLayer });
			m_Doc.Redraw(); return true;
		}
	}
}

namespace VectorDraw.Render
{
	public class vdRender
	{
		public vdRender(Graphics g, Matrix worldToScreen) { Graphics = g; Matrix = worldToScreen; }
		public Graphics Graphics { get; }
		public Matrix Matrix { get; set; }
		public Color Color { get; set; } = Color.Black;
		public PointF ToScreen(gPoint p) { var s = Matrix.Transform(p); return new PointF((float)s.x, (float)s.y); }
		public void DrawLines(IList<gPoint> pts) { if (pts.Count > 1) using (var pen = new Pen(Color)) Graphics.DrawLines(pen, pts.Select(ToScreen).ToArray()); }
		// p: baseline-left corner; height in world units.
		public void DrawText(string text, gPoint p, double height)
		{
			float px = (float)(height * Sqrt(Abs(Matrix.Determinant)));
			if (px < 3 || string.IsNullOrEmpty(text)) return; var s = ToScreen(p);
			using (var f = new Font(FontFamily.GenericSansSerif, Min(px, 500f), GraphicsUnit.Pixel))
			using (var b = new SolidBrush(Color))
				Graphics.DrawString(text, f, b, s.X, s.Y - px * 1.15f);
		}
	}
}

namespace VectorDraw.Professional.Control
{
	public class vdCanvas : System.Windows.Forms.Control
	{
		const int Gap = 12, StatusHeight = 20, GripSize = 7;
		vdDocument m_Doc;
		Matrix m_W2S = new Matrix();
		vdFigure m_DragFig; int m_DragGrip; Point m_Down; bool m_Painting;
		// No ResizeRedraw: Mono repaints on every WM_WINDOWPOSCHANGED.
		public vdCanvas() { DoubleBuffered = true; BackColor = Color.White; SetStyle(ControlStyles.Selectable, true); }
		public vdDocument Document
		{
			get { return m_Doc; }
			set { if (m_Doc != null) m_Doc.Changed -= Doc_Changed; m_Doc = value; if (m_Doc != null) m_Doc.Changed += Doc_Changed; ZoomExtents(); }
		}
		// Painting must not invalidate: fit here, ignore changes raised while painting; a running command takes the keys (Esc).
		void Doc_Changed(object sender, EventArgs e) { if (m_Painting) return; if (m_Doc.InAction) Focus(); else if (m_DragFig == null) Fit(); Invalidate(); }
		protected override void Dispose(bool disposing) { if (disposing && m_Doc?.InAction == true) m_Doc.Input.EnqueueEscape(); base.Dispose(disposing); }
		protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); ZoomExtents(); }
		public gPoint ScreenToWorld(Point p) => m_W2S.GetInvertion().Transform(new gPoint(p.X, p.Y));
		public PointF WorldToScreen(gPoint p) => new vdRender(null, m_W2S).ToScreen(p);
		public void ZoomExtents() { Fit(); Invalidate(); }
		void Fit()
		{
			var box = new Box(); if (m_Doc != null) foreach (var f in m_Doc.ActiveLayOut.Entities) if (f.Shown) box.AddBox(f.GetBoundingBox());
			if (box.IsEmpty) box.AddPoint(new gPoint());
			double w = box.Width, h = box.Height, s = w == 0 && h == 0 ? 1 : Min(Max(1, Width - 2 * Gap) / Max(w, 1e-9), Max(1, Height - 2 * Gap - StatusHeight) / Max(h, 1e-9));
			m_W2S = new Matrix().TranslateMatrix(-(box.Min.x + box.Max.x) / 2, -(box.Min.y + box.Max.y) / 2).ScaleMatrix(s, -s).TranslateMatrix(Width / 2d, (Height - StatusHeight) / 2d);
			if (m_Doc != null) m_Doc.PixelSize = 1 / s;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (m_Doc == null) return;
			try { m_Painting = true; Draw(e.Graphics); }
			finally { m_Painting = false; }
		}
		void Draw(Graphics g)
		{
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias; var r = new vdRender(g, m_W2S);
			foreach (var f in m_Doc.ActiveLayOut.Entities.Where(f => f.Shown).Concat(new[] { m_Doc.ActionFigure }.Where(f => f != null)))
			{
				r.Color = f.Highlight ? Color.OrangeRed : !f.PenColor.ByLayer || f.Layer == null ? f.PenColor.SystemColor : f.Layer.PenColor.SystemColor;
				f.Draw(r);
				if (m_Doc.GripSelection.Contains(f)) foreach (var s in f.GetGripPoints().Select(r.ToScreen)) g.FillRectangle(Brushes.Blue, s.X - 3, s.Y - 3, GripSize, GripSize);
			}
			if (m_Doc.ToolTipText == "") return; g.FillRectangle(SystemBrushes.Info, 0, Height - StatusHeight, Width, StatusHeight);
			g.DrawString(m_Doc.ToolTipText, Font, SystemBrushes.InfoText, 2, Height - StatusHeight + 3);
		}
		protected override bool IsInputKey(Keys k) => k == Keys.Enter || k == Keys.Escape || base.IsInputKey(k);
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (m_Doc?.InAction != true) return;
			if (e.KeyCode == Keys.Enter) m_Doc.Input.EnqueueEnter();
			if (e.KeyCode == Keys.Escape) m_Doc.Input.EnqueueEscape();
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus(); base.OnMouseDown(e);
			if (m_Doc == null) return;
			var w = ScreenToWorld(e.Location);
			if (m_Doc.InAction)
			{
				if (e.Button == MouseButtons.Left) m_Doc.Input.EnqueuePoint(w.x, w.y);
				if (e.Button == MouseButtons.Right) m_Doc.Input.EnqueueRightClick();
				return;
			}
			if (e.Button != MouseButtons.Left) return;
			foreach (var f in m_Doc.GripSelection)
				for (int i = 0; i < f.GetGripPoints().Length; i++)
				{
					var s = WorldToScreen(f.GetGripPoints()[i]);
					if (Abs(s.X - e.X) <= GripSize && Abs(s.Y - e.Y) <= GripSize) { m_DragFig = f; m_DragGrip = i; m_Down = e.Location; return; }
				}
			m_Doc.CursorPos = w;
			m_Doc.RaiseMouseDown(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			var f = m_DragFig; m_DragFig = null;
			if (f == null || e.Location == m_Down) return;
			var p = ScreenToWorld(e.Location); string prop = f.GripPropertyName(m_DragGrip);
			if (!m_Doc.RaiseBeforeModify(f, prop, p)) { f.MoveGripPoint(m_DragGrip, p); m_Doc.RaiseAfterModify(f, prop); }
			m_Doc.Redraw();
		}
	}
}
