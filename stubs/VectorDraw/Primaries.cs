// Stand-in for VectorDraw.Professional constants and primaries (figure/layer base classes, colours, extended properties).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Render;

namespace VectorDraw.Professional.Constants
{
	public enum VdConstPlineFlag { PlFlagOPEN = 0, PlFlagCLOSE = 1 }
	public enum VdConstLineWeight { LW_DEFAULT = -3, LW_0 = 0, LW_13 = 13, LW_25 = 25, LW_35 = 35, LW_50 = 50, LW_70 = 70, LW_100 = 100 }
}

namespace VectorDraw.Professional.vdPrimaries
{
	// name -> value store (names case-insensitive); values of primitive types, string and Guid persist.
	public class vdXProperties
	{
		readonly Dictionary<string, object> m_Items = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public int Count { get { return m_Items.Count; } }
		public IEnumerable<string> Names { get { return m_Items.Keys.ToList(); } }
		public void SetValue(string name, object value) { m_Items[name] = value; }
		public object GetValue(string name) { object v; return m_Items.TryGetValue(name, out v) ? v : null; }
		public void Remove(string name) { m_Items.Remove(name); }
		internal void Write(XmlWriter w)
		{
			foreach (var kv in m_Items.Where(kv => kv.Value != null))
			{
				w.WriteStartElement("X");
				w.WriteAttributeString("n", kv.Key); w.WriteAttributeString("t", kv.Value.GetType().FullName);
				w.WriteAttributeString("v", vdPrimary.Inv(kv.Value));
				w.WriteEndElement();
			}
		}
		internal void Read(XmlElement e)
		{
			m_Items.Clear();
			foreach (XmlElement x in e.SelectNodes("X"))
			{
				Type t = Type.GetType(x.GetAttribute("t")) ?? typeof(string);
				string v = x.GetAttribute("v");
				m_Items[x.GetAttribute("n")] = t == typeof(Guid) ? new Guid(v) : typeof(IConvertible).IsAssignableFrom(t) ? Convert.ChangeType(v, t, CultureInfo.InvariantCulture) : v;
			}
		}
	}

	public class vdPrimary
	{
		public vdXProperties XProperties { get; } = new vdXProperties();
		public ulong Handle { get; set; }
		public ulong HandleId { get { return Handle; } }
		public vdDocument Document { get; set; }
		public bool Deleted { get; set; }
		public virtual void Delete() { Deleted = true; }
		// Persistence hooks: WriteData writes attributes (base first), then optional child elements (not named "X"; the document adds the XProperties).
		public virtual void WriteData(XmlWriter w) { Att(w, "h", Handle); }
		public virtual void ReadData(XmlElement e) { Handle = ulong.Parse(e.GetAttribute("h"), CultureInfo.InvariantCulture); XProperties.Read(e); }
		protected static void Att(XmlWriter w, string name, object value) { w.WriteAttributeString(name, Inv(value)); }
		internal static string Inv(object v) { return v is double ? ((double)v).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture); }
		protected static double Dbl(XmlElement e, string name, double def = 0d)
		{
			return e.HasAttribute(name) ? double.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture) : def;
		}
	}

	public class vdColor
	{
		Color m_Color = Color.Black;
		public vdColor() { ByLayer = true; }
		public vdColor(Color c) { SystemColor = c; }
		public bool ByLayer { get; set; }
		public Color SystemColor { get { return m_Color; } set { m_Color = value; ByLayer = false; } }
		public override string ToString() { return ByLayer ? "ByLayer" : m_Color.ToArgb().ToString(CultureInfo.InvariantCulture); }
		public static vdColor Parse(string s) { return s == "ByLayer" || string.IsNullOrEmpty(s) ? new vdColor() : new vdColor(Color.FromArgb(int.Parse(s, CultureInfo.InvariantCulture))); }
	}

	public class vdLayer : vdPrimary
	{
		public vdLayer() { setDocumentDefaults(); }
		public string Name { get; set; } = "";
		public vdColor PenColor { get; set; }
		public VdConstLineWeight LineWeight { get; set; }
		public bool Lock { get; set; }
		public bool Frozen { get; set; }
		// Gives the layer its document without adding it to the document's layers.
		public void SetUnRegisterDocument(vdDocument doc) { Document = doc; }
		public void setDocumentDefaults()
		{
			PenColor = new vdColor(Color.Black);
			LineWeight = VdConstLineWeight.LW_DEFAULT;
			Lock = false; Frozen = false;
		}
		public float PenWidth { get { return LineWeight <= 0 ? 1f : Math.Max(1f, (float)LineWeight / 25f); } }
		public override void WriteData(XmlWriter w)
		{
			base.WriteData(w);
			Att(w, "name", Name); Att(w, "color", PenColor); Att(w, "lw", (int)LineWeight); Att(w, "lock", Lock); Att(w, "frozen", Frozen);
		}
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			Name = e.GetAttribute("name"); PenColor = vdColor.Parse(e.GetAttribute("color"));
			LineWeight = (VdConstLineWeight)(int)Dbl(e, "lw", -3); Lock = e.GetAttribute("lock") == "True"; Frozen = e.GetAttribute("frozen") == "True";
		}
	}

	// Base of all drawable figures; subclasses override Draw, Transformby, the grip and persistence hooks.
	public abstract class vdFigure : vdPrimary
	{
		public ulong Id { get { return Handle; } }
		public vdLayer Layer { get; set; }
		public vdColor PenColor { get; set; } = new vdColor();
		public vdLineType LineType { get; set; }
		public bool IsDocumentRegister { get; internal set; }
		public bool Highlight { get; set; }
		public bool Visible { get; set; } = true;
		public bool ShowGrips
		{
			get { return Document != null && Document.GripSelection.Contains(this); }
			set
			{
				if (Document == null || value == ShowGrips) return;
				if (value) Document.GripSelection.Add(this); else Document.GripSelection.Remove(this);
			}
		}
		public Matrix ECSMatrix { get { return new Matrix(); } }
		public abstract void Transformby(Matrix m);
		public abstract void Draw(vdRender r);
		public virtual gPoint[] GetGripPoints() { return GetBoundingBox().Corners(); }
		// Default grip move: moves the whole figure by the grip's offset.
		public virtual void MoveGripPoint(int index, gPoint p)
		{
			var g = GetGripPoints()[index];
			Transformby(new Matrix { E = p.x - g.x, F = p.y - g.y });
		}
		// Property name reported in the modify events when grip 'index' is moved.
		public virtual string GripPropertyName(int index) { return "Position"; }
		public abstract Box GetBoundingBox();
		// World distance from p to the figure (0 inside a box-like figure).
		public virtual double DistanceTo(gPoint p)
		{
			var b = GetBoundingBox();
			if (b.IsEmpty) return double.MaxValue;
			double dx = Math.Max(0, Math.Max(b.Min.x - p.x, p.x - b.Max.x)), dy = Math.Max(0, Math.Max(b.Min.y - p.y, p.y - b.Max.y));
			return Math.Sqrt(dx * dx + dy * dy);
		}
		public void Invalidate() { if (Document != null) Document.Redraw(); }
		public virtual void UpdateEx() { Invalidate(); }
		// Deep copy (through the persistence hooks) with no handle, not registered.
		public virtual object Clone(vdDocument doc)
		{
			var f = (vdFigure)Activator.CreateInstance(GetType());
			f.Document = doc ?? Document;
			f.ReadData(vdDocument.WriteFigureElement(this));
			f.Handle = 0;
			if (f.Layer == null || f.Document == Document) f.Layer = Layer;
			f.Highlight = Highlight;
			return f;
		}
		public override void WriteData(XmlWriter w)
		{
			base.WriteData(w);
			if (Layer != null) Att(w, "layer", Layer.Name);
			Att(w, "color", PenColor);
			if (LineType != null) Att(w, "lt", LineType.Name);
			if (!Visible) Att(w, "visible", 0);
		}
		public override void ReadData(XmlElement e)
		{
			base.ReadData(e);
			PenColor = vdColor.Parse(e.GetAttribute("color"));
			Visible = e.GetAttribute("visible") != "0";
			if (Document == null) return;
			Layer = Document.Layers.FindName(e.GetAttribute("layer")) ?? Layer;
			LineType = e.HasAttribute("lt") ? Document.LineTypes.FindName(e.GetAttribute("lt")) : null;
		}
	}
}
