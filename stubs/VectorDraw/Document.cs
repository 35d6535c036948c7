// Stand-in for VectorDraw.Professional.vdObjects (the document: layers, blocks, layout, events, persistence).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;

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

	public class vdLockLayerMethodStack
	{
		readonly vdDocument m_Doc;
		readonly Stack<vdDocument.LockLayerMethodEnum> m_Saved = new Stack<vdDocument.LockLayerMethodEnum>();
		internal vdLockLayerMethodStack(vdDocument doc) { m_Doc = doc; }
		public void Push(vdDocument.LockLayerMethodEnum value) { m_Saved.Push(m_Doc.LockLayerMethod); m_Doc.LockLayerMethod = value; }
		public vdDocument.LockLayerMethodEnum Pop()
		{
			var cur = m_Doc.LockLayerMethod;
			if (m_Saved.Count > 0) m_Doc.LockLayerMethod = m_Saved.Pop();
			return cur;
		}
	}

	public class vdDocument
	{
		[Flags]
		public enum LockLayerMethodEnum { None = 0, EnableGetObjects = 1, EnableGrips = 2, EnableModify = 4, EnableSelect = 8 }

		ulong m_NextHandle = 1;
		string m_ToolTip = "";
		public vdDocument()
		{
			Layers = new vdLayers(this); Blocks = new vdBlocks(this); LineTypes = new vdLineTypes(this);
			ActiveLayOut = new vdLayout(this);
			CommandAction = new vdCommandAction(this);
			LockLayerMethodStack = new vdLockLayerMethodStack(this);
			Clear();
		}
		public vdLayers Layers { get; }
		public vdBlocks Blocks { get; }
		public vdLineTypes LineTypes { get; }
		public vdLayout ActiveLayOut { get; }
		public vdLayer ActiveLayer { get; set; }
		public vdSelection GripSelection { get; } = new vdSelection("GRIPS");
		public vdCommandAction CommandAction { get; }
		public UserInputQueue Input { get; } = new UserInputQueue();
		public bool InAction { get; internal set; }
		// Figure drawn by the canvas while a command builds it (not yet in the entities).
		public vdFigure ActionFigure { get; internal set; }
		public gPoint CursorPos { get; set; } = new gPoint();
		// World units per screen pixel, kept by the canvas (1 without one); for pick tolerances.
		public double PixelSize { get; set; } = 1d;
		public LockLayerMethodEnum LockLayerMethod { get; set; } = LockLayerMethodEnum.EnableGetObjects | LockLayerMethodEnum.EnableSelect;
		public vdLockLayerMethodStack LockLayerMethodStack { get; }
		public string ToolTipText { get { return m_ToolTip; } set { m_ToolTip = value ?? ""; Redraw(); } }

		public event EventHandler Changed;
		public event vdBeforeModifyObjectEventHandler OnBeforeModifyObject;
		public event vdAfterModifyObjectEventHandler OnAfterModifyObject;
		public event vdMouseDownEventHandler vdMouseDown;

		public void Redraw() { if (Changed != null) Changed(this, EventArgs.Empty); }
		// Returns true when a handler cancelled the change.
		public bool RaiseBeforeModify(object sender, string propertyname, object newvalue)
		{
			bool cancel = false;
			if (OnBeforeModifyObject != null) OnBeforeModifyObject(sender, propertyname, newvalue, ref cancel);
			return cancel;
		}
		public void RaiseAfterModify(object sender, string propertyname) { if (OnAfterModifyObject != null) OnAfterModifyObject(sender, propertyname); }
		// Returns the handlers' cancel flag.
		public bool RaiseMouseDown(MouseEventArgs e)
		{
			bool cancel = false;
			if (vdMouseDown != null) vdMouseDown(e, ref cancel);
			return cancel;
		}
		public void SendCommandActionString(string s) { Input.EnqueueKey(s); }

		internal void Register(vdPrimary p)
		{
			p.Document = this;
			if (p.Handle == 0) p.Handle = m_NextHandle++;
			else m_NextHandle = Math.Max(m_NextHandle, p.Handle + 1);
			var f = p as vdFigure;
			if (f != null) { f.IsDocumentRegister = true; if (f.Layer == null) f.Layer = ActiveLayer; }
			var b = p as vdBlock;
			if (b != null) foreach (vdFigure e in b.Entities) Register(e);
		}

		static bool Gone(vdFigure f) { return f.Deleted || (f.Layer != null && f.Layer.Deleted); }
		public void ClearEraseItems()
		{
			foreach (var f in ActiveLayOut.Entities.Where(Gone)) ActiveLayOut.Entities.Remove(f);
			Blocks.RemoveAll(b => b.Deleted);
			foreach (var b in Blocks) foreach (var f in b.Entities.Where(Gone)) b.Entities.Remove(f);
			Layers.RemoveAll(l => l.Deleted && l != Layers[0]);
			if (ActiveLayer == null || ActiveLayer.Deleted) ActiveLayer = Layers[0];
			Redraw();
		}

		// Topmost visible figure within tol of p, not on frozen (nor, unless includeLocked, locked) layers.
		public vdFigure FindFigureAt(gPoint p, double tol, bool includeLocked)
		{
			for (int i = ActiveLayOut.Entities.Count - 1; i >= 0; i--)
			{
				var f = ActiveLayOut.Entities[i];
				if (Gone(f) || !f.Visible || (f.Layer != null && (f.Layer.Frozen || (f.Layer.Lock && !includeLocked)))) continue;
				if (f.DistanceTo(p) <= tol) return f;
			}
			return null;
		}

		void Clear()
		{
			Layers.Clear(); Blocks.Clear(); LineTypes.Clear(); ActiveLayOut.Entities.Clear(); GripSelection.Clear();
			m_NextHandle = 1;
			ActiveLayer = Layers.AddItem(new vdLayer { Name = "0" });
			LineTypes.AddItem(new vdLineType("BYLAYER")); LineTypes.AddItem(new vdLineType("CONTINUOUS"));
		}

		internal static XmlElement WriteFigureElement(vdFigure f)
		{
			var doc = new XmlDocument();
			using (var w = doc.CreateNavigator().AppendChild()) Write(w, "Fig", f);
			return doc.DocumentElement;
		}
		// Figures carry their type name (assembly-qualified when not of this assembly), blocks their entities.
		static void Write(XmlWriter w, string tag, vdPrimary p)
		{
			w.WriteStartElement(tag);
			var t = p.GetType();
			if (p is vdFigure) w.WriteAttributeString("type", t.Assembly == typeof(vdFigure).Assembly ? t.FullName : t.AssemblyQualifiedName);
			p.WriteData(w);
			p.XProperties.Write(w);
			if (p is vdBlock) WriteAll(w, "Fig", ((vdBlock)p).Entities);
			w.WriteEndElement();
		}
		static void WriteAll(XmlWriter w, string tag, IEnumerable<vdPrimary> items) { foreach (var p in items) if (!p.Deleted) Write(w, tag, p); }
		void ReadEntities(XmlElement parent, vdEntities ents)
		{
			foreach (XmlElement e in parent.SelectNodes("Fig"))
			{
				var f = (vdFigure)Activator.CreateInstance(Type.GetType(e.GetAttribute("type"), true));
				f.Document = this; f.Layer = Layers[0];
				f.ReadData(e);
				ents.Add(f);
			}
		}

		public string SaveToString()
		{
			var sw = new StringWriter(CultureInfo.InvariantCulture);
			using (var w = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("vdDocument");
				w.WriteAttributeString("nextHandle", m_NextHandle.ToString(CultureInfo.InvariantCulture));
				w.WriteAttributeString("activeLayer", ActiveLayer.Name);
				WriteAll(w, "Layer", Layers);
				WriteAll(w, "Block", Blocks);
				w.WriteStartElement("Entities");
				WriteAll(w, "Fig", ActiveLayOut.Entities);
				w.WriteEndElement();
				w.WriteEndElement();
			}
			return sw.ToString();
		}

		// Replaces the content of this document (the same instance stays in use).
		public void LoadFromString(string xml)
		{
			var x = new XmlDocument(); x.LoadXml(xml);
			var root = x.DocumentElement;
			Clear();
			Layers.Clear();
			foreach (XmlElement e in root.SelectNodes("Layer")) { var l = new vdLayer(); l.ReadData(e); Layers.AddItem(l); }
			if (Layers.Count == 0) Layers.AddItem(new vdLayer { Name = "0" });
			ActiveLayer = Layers.FindName(root.GetAttribute("activeLayer")) ?? Layers[0];
			foreach (XmlElement e in root.SelectNodes("Block")) { var b = new vdBlock(); b.ReadData(e); Blocks.AddItem(b); ReadEntities(e, b.Entities); }
			ReadEntities((XmlElement)root.SelectSingleNode("Entities"), ActiveLayOut.Entities);
			m_NextHandle = Math.Max(m_NextHandle, ulong.Parse(root.GetAttribute("nextHandle"), CultureInfo.InvariantCulture));
			Redraw();
		}
	}
}
