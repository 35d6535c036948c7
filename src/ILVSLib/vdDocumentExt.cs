using System;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using bririzoLib.bririzoServices;
using bririzoMsrmntsBase;
using HostServices;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace ILVSLib
{
	/// <summary>A figure inside a block insert, with the insert's block-to-world matrix.</summary>
	public class TransformedFigure
	{
		public vdFigure Entity { get; set; }
		public Matrix ObjectToWorldMatrix { get; set; }
	}

	/// <summary>Units system and drawing unit of a sheet.</summary>
	public class DrawingProps
	{
		public int UnitsType { get; set; }
		public string DrngUnit { get; set; }
	}

	public static class UnitsLIB
	{
		/// <summary>Factor turning a length in fromUnit into toUnit (UnitAliases: UAUnit, UAFactor metres per unit).</summary>
		public static double UnitToUnitCoef(DataTable unitAliases, string fromUnit, string toUnit)
		{
			return Metres(unitAliases, fromUnit) / Metres(unitAliases, toUnit);
		}

		static double Metres(DataTable ua, string unit)
		{
			DataRow r = ua.AsEnumerable().FirstOrDefault(x => string.Equals(x["UAUnit"].ToString(), unit, StringComparison.OrdinalIgnoreCase));
			if(r == null) throw new ArgumentException("Unknown unit: " + unit);
			return Convert.ToDouble(r["UAFactor"]);
		}
	}

	public static class vdDocumentExt
	{
		class DocInfo
		{
			public string SheetGID = "";
			public IProjectDomainExt Proj;
			public bool Modified;
		}
		static readonly ConditionalWeakTable<vdDocument, DocInfo> s_Info = new ConditionalWeakTable<vdDocument, DocInfo>();
		static DocInfo Info(vdDocument doc) { return s_Info.GetOrCreateValue(doc); }

		#region sheet of the document
		/// <summary>Tells the document which sheet (of which project) it shows; DocCtrl calls it on load.</summary>
		public static void SetSheetGID(this vdDocument doc, string sheetGID, IProjectDomainExt proj = null)
		{
			DocInfo i = Info(doc);
			i.SheetGID = sheetGID ?? "";
			if(proj != null) i.Proj = proj;
		}

		public static string SheetGID(this vdDocument doc)
		{
			return Info(doc).SheetGID;
		}

		static DataRow SheetRow(vdDocument doc, IProjectDomainExt proj)
		{
			proj = proj ?? Info(doc).Proj;
			Guid id = bririzoLib.ilLIB.GetGuid(SheetGID(doc));
			return proj == null || id == Guid.Empty ? null : proj.Data.Tables["Sheets"].Rows.Find(id);
		}

		/// <summary>The id of the drawing the document's sheet belongs to (an empty Guid when unknown).</summary>
		public static string DrawingGID(vdDocument doc)
		{
			DataRow r = SheetRow(doc, null);
			return (r == null ? Guid.Empty : (Guid)r["SHTDRNGGID"]).ToString();
		}

		public static DrawingProps DrawingPropsOfSheet(this vdDocument doc, IProjectDomainExt proj)
		{
			DataRow r = SheetRow(doc, proj);
			return r == null ? new DrawingProps { UnitsType = 2, DrngUnit = "m" } : new DrawingProps { UnitsType = (int)r["SHTUnitsType"], DrngUnit = r["SHTDrngUnit"].ToString() };
		}

		/// <summary>The drawing unit of the document's sheet, e.g. "cm".</summary>
		public static string DrngUnit(this vdDocument doc, IProjectDomainExt proj)
		{
			return DrawingPropsOfSheet(doc, proj).DrngUnit;
		}

		public static void IsModified(this vdDocument doc, bool modified)
		{
			Info(doc).Modified = modified;
		}

		public static bool IsModified(this vdDocument doc)
		{
			return Info(doc).Modified;
		}
		#endregion

		#region layers
		public static vdLayer GetLayerOnXProp(vdDocument doc, string name, string value)
		{
			return doc.Layers.FirstOrDefault(l => !l.Deleted && string.Equals(l.GetXPropStr(name), value, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The measurement layer of flag (its MSRMNTGID, else its name), or null.</summary>
		public static vdLayer GetMeasurementLayer(this vdDocument doc, string flag)
		{
			vdLayer l = GetLayerOnXProp(doc, "MSRMNTGID", flag) ?? doc.Layers.FindName(flag);
			return l.IsMeasurementLayer() ? l : null;
		}

		/// <summary>A layer name for a new measurement: the description, numbered when already used.</summary>
		public static string GetLayerName(this vdDocument doc, string descr)
		{
			string name = string.IsNullOrWhiteSpace(descr) ? "Layer" : descr.Trim();
			string r = name;
			for(int n = 2; doc.Layers.FindName(r) != null; n++) r = string.Format("{0} ({1})", name, n);
			return r;
		}

		/// <summary>The special layer (named after the enum, xprop SpecialLayer); created when asked.</summary>
		public static vdLayer GetLayer(this vdDocument doc, SpecialLayers special, bool create)
		{
			string name = "_" + special;
			vdLayer l = doc.Layers.FindName(name);
			if(l == null && create) {
				l = new vdLayer { Name = name };
				l.SetUnRegisterDocument(doc);
				doc.Layers.AddItem(l);
				l.SetXProp("SpecialLayer", special.ToString());
			}
			return l;
		}
		#endregion

		#region selection and picking
		public static void ClearHighlighted(vdDocument doc)
		{
			if(doc == null) return;
			foreach(vdFigure f in doc.ActiveLayOut.Entities) f.Highlight = false;
			doc.Redraw();
		}

		/// <summary>True when the mouse-down is a pick (left button).</summary>
		public static bool HandleMouseDown(this vdDocument doc, MouseEventArgs e)
		{
			return e.Button == MouseButtons.Left;
		}

		/// <summary>The figure at the cursor; inside a block insert (when deep) a TransformedFigure of the block's figure.</summary>
		public static object GetFigureOnMouse(this vdDocument doc, bool deep)
		{
			double tol = doc.PixelSize * 5;
			bool locked = (doc.LockLayerMethod & vdDocument.LockLayerMethodEnum.EnableGetObjects) != 0;
			vdFigure f = doc.FindFigureAt(doc.CursorPos, tol, locked);
			var ins = f as vdInsert;
			if(!deep || ins == null || ins.Block == null) return f;
			Matrix m = ins.BlockToWorld;
			gPoint p = m.GetInvertion().Transform(doc.CursorPos);
			double t = tol / Math.Sqrt(Math.Abs(m.Determinant));
			vdFigure child = ins.Block.Entities.LastOrDefault(c => !c.Deleted && c.DistanceTo(p) <= t);
			return child == null ? (object)f : new TransformedFigure { Entity = child, ObjectToWorldMatrix = m };
		}

		public static bool InAction(this vdDocument doc)
		{
			return doc.InAction;
		}

		public static vdSelection GetGripsCollection(this vdDocument doc, bool create)
		{
			return doc.GripSelection;
		}

		public static void ClearAllGrips(this vdDocument doc, vdSelection sel)
		{
			foreach(vdFigure f in sel) f.ShowGrips = false;
			sel.Clear();
			doc.Redraw();
		}

		/// <summary>The insert of the imported plan (xprop MainDrawing), or null.</summary>
		public static vdFigure MainDrawing(this vdDocument doc)
		{
			return doc.ActiveLayOut.Entities.FirstOrDefault(f => f.GetXPropStr("MainDrawing") == "1");
		}
		#endregion

		#region user input
		/// <summary>Asks n + 1 points and adds the polyline through them; null on Esc.</summary>
		public static vdFigure GetPolylineSegmentsNo(this vdDocument doc, int n)
		{
			var pl = new vdPolyline { Layer = doc.ActiveLayer };
			for(int i = 0; i <= n; i++) {
				gPoint p;
				if(!doc.CommandAction.GetPoint(out p)) return null;
				pl.VertexList.Add(new Vertex(p));
			}
			doc.ActiveLayOut.Entities.Add(pl);
			doc.Redraw();
			return pl;
		}

		/// <summary>
		/// The block of a library marking figure (created on first use, one unit across) with the insert scale for
		/// size (metres; 0.1 when not given) in the drawing's unit; null for an unknown figure.
		/// </summary>
		public static vdBlock GetBlock4Mark(this vdDocument doc, IProjectDomainExt proj, string markingFig, double size, ref double xScale, ref double yScale, string suffix = "")
		{
			if(string.IsNullOrEmpty(markingFig)) return null;
			DataRow r = BririzoAppServices.Lib.MarkingFigures.AsEnumerable().FirstOrDefault(x => string.Equals(x["MFName"].ToString(), markingFig, StringComparison.OrdinalIgnoreCase));
			if(r == null) return null;
			string kind = r["MFKind"].ToString();
			xScale = yScale = (size > 0 ? size : 0.1) * UnitsLIB.UnitToUnitCoef(BririzoAppServices.Lib.UnitAliases, "m", doc.DrngUnit(proj));
			string name = "_MARK_" + r["MFName"] + suffix;
			vdBlock blk = doc.Blocks.FindName(name);
			if(blk != null) return blk;
			blk = new vdBlock(name);
			if(kind == "Cross") {
				blk.Entities.Add(new vdLine(new gPoint(-0.5, -0.5), new gPoint(0.5, 0.5)));
				blk.Entities.Add(new vdLine(new gPoint(-0.5, 0.5), new gPoint(0.5, -0.5)));
			}
			else {
				var pl = new vdPolyline { Flag = VdConstPlineFlag.PlFlagCLOSE };
				if(kind == "Triangle") pl.VertexList.AddRange(new[] { new Vertex(-0.5, -0.433), new Vertex(0.5, -0.433), new Vertex(0, 0.433) });
				else pl.VertexList.AddRange(new[] { new Vertex(-0.5, 0, 1), new Vertex(0.5, 0, 1) });
				blk.Entities.Add(pl);
			}
			doc.Blocks.AddItem(blk);
			return blk;
		}
		#endregion
	}

	public static class vdFigureExt
	{
		public static string GetXPropStr(this vdPrimary p, string name)
		{
			object v = p == null ? null : p.XProperties.GetValue(name);
			return v == null ? "" : v.ToString();
		}

		public static void SetXProp(this vdPrimary p, string name, object value)
		{
			p.XProperties.SetValue(name, value);
		}

		public static bool IsMeasurementLayer(this vdLayer l)
		{
			return l != null && l.GetXPropStr("MSRMNTGID") != "";
		}

		public static string MeasurementGID(this vdLayer l)
		{
			return l.GetXPropStr("MSRMNTGID");
		}

		/// <summary>The layer's figures in its document's entities.</summary>
		public static vdEntities GetReferenceObjects(this vdLayer l)
		{
			var r = new vdEntities(null);
			if(l.Document != null) foreach(vdFigure f in l.Document.ActiveLayOut.Entities) if(f.Layer == l && !f.Deleted) r.Add(f);
			return r;
		}

		public static vdFigure GetFigByLrFigId(this vdLayer l, ulong id)
		{
			return l.GetReferenceObjects().FirstOrDefault(f => f.Handle == id);
		}

		/// <summary>Freezes (hides) or thaws the layer; a frozen layer's figures leave the grip selection.</summary>
		public static void SetFrozen(this vdLayer l, bool frozen, bool redraw, bool keepGrips)
		{
			l.Frozen = frozen;
			if(l.Document == null) return;
			if(frozen && !keepGrips) foreach(vdFigure f in l.Document.GripSelection) if(f.Layer == l) f.ShowGrips = false;
			if(redraw) l.Document.Redraw();
		}

		/// <summary>Sets the height of the texts among the entities.</summary>
		public static void AdjustTexts(this vdEntities ents, double height)
		{
			foreach(vdText t in ents.OfType<vdText>()) t.Height = height;
		}

		/// <summary>
		/// Joins the curve to the selection polyline at touching ends, either direction (null: a new polyline in the
		/// document's entities). False when it cannot be joined.
		/// </summary>
		public static bool AddToPolyline(this vdCurve c, vdDocument doc, ref vdPolyline pl)
		{
			Vertexes q = Vertices(c);
			if(q.Count < 2) return false;
			if(pl == null) {
				pl = new vdPolyline { Layer = doc.ActiveLayer, Flag = c is vdPolyline ? ((vdPolyline)c).Flag : VdConstPlineFlag.PlFlagOPEN };
				pl.VertexList.AddRange(q);
				doc.ActiveLayOut.Entities.Add(pl);
				return true;
			}
			Vertexes p = pl.VertexList;
			if(pl.Flag == VdConstPlineFlag.PlFlagCLOSE || (c is vdPolyline && ((vdPolyline)c).Flag == VdConstPlineFlag.PlFlagCLOSE)) return false;
			double tol = 1e-6 * Math.Max(1, Math.Max(pl.GetBoundingBox().Width, pl.GetBoundingBox().Height));
			Func<gPoint, gPoint, bool> eq = (a, b) => a.Distance2D(b) <= tol;
			if(eq(p[p.Count - 1], q[q.Count - 1]) || eq(p[0], q[0])) q = Reverse(q);
			if(eq(p[p.Count - 1], q[0])) {
				p[p.Count - 1].bulge = q[0].bulge;
				p.AddRange(q.Skip(1));
			}
			else if(eq(p[0], q[q.Count - 1])) p.InsertRange(0, q.Take(q.Count - 1));
			else return false;
			if(p.Count > 2 && eq(p[0], p[p.Count - 1])) {
				p.RemoveAt(p.Count - 1);
				pl.Flag = VdConstPlineFlag.PlFlagCLOSE;
			}
			return true;
		}

		static Vertexes Vertices(vdCurve c)
		{
			var r = new Vertexes();
			if(c is vdLine) r.AddRange(new[] { new Vertex(((vdLine)c).StartPoint), new Vertex(((vdLine)c).EndPoint) });
			else if(c is vdPolyline) r.AddRange(((vdPolyline)c).VertexList.Select(v => new Vertex(v, v.bulge)));
			return r;
		}

		// the same path the other way: a segment's bulge moves to its new start vertex, negated
		static Vertexes Reverse(Vertexes q)
		{
			var r = new Vertexes();
			for(int k = q.Count - 1; k >= 0; k--) r.Add(new Vertex(q[k], k > 0 ? -q[k - 1].bulge : 0d));
			return r;
		}
	}
}
