/*
 * Puts a table entity into the sheet drawing that lists the sheet's bars, with the columns named
 * by a library table spec. BuildTable walks the sheet's structural elements in position order and
 * each element's bars in position order. For every bar it adds a text row through CellText and a
 * shape block through ImageBlock, then places the table to the right of everything drawn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HostServices;
using ILStandardLIB;
using ILVSLib;
using bririzoLib.bririzoServices;
using bririzoMsrmntsBase;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsRebars
{
	/// <summary>A rebar table specification of the library: the RebarElmnts columns it shows.</summary>
	public class RebarsTableSpec
	{
		public RebarsTableSpec(string dsId) {
			// The spec id is compared case-insensitively. An unknown id gives an empty description
			// and no columns.
			DataRow r = BririzoAppServices.Lib.RebarTablesSpecs.Rows.Cast<DataRow>().FirstOrDefault(x => string.Compare(x["DSId"].ToString(), dsId, true) == 0);
			Description = r == null ? "" : r["DSDescription"].ToString();
			// Empty entries are dropped: "MRECode;;MREWeight" gives two columns.
			Columns = r == null ? new string[0] : r["DSColumns"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}
		public string Description { get; private set; }
		public string[] Columns { get; private set; }
	}

	public class RebarsTable
	{
		readonly IProjectDomainExt m_Proj;
		public RebarsTable(IProjectDomainExt proj) { m_Proj = proj; }

		/// <summary>Puts a table of the sheet's bars, right of the drawing, on the measurement-tables layer.</summary>
		public vdAlcTable BuildTable(vdDocument doc, Guid docId, RebarsTableSpec spec) {
			DataSet ds = m_Proj.Data;
			Guid sheetId = docId;
			// docId is compared with the elements' sheet id, so it must be the sheet's id;
			// sub-elements of the sheet are listed too.
			var elmnts = ds.Tables["Measurements"].Rows.Cast<DataRow>().Where(r => Dt.G(r, "MSRMNTSHTGID") == sheetId).OrderBy(r => Dt.I(r, "MSRMNTPos")).ToList();
			var tbl = new vdAlcTable();
			string tblId = Guid.NewGuid().ToString();
			// The text height setting is in metres and is converted to the drawing's unit.
			tbl.TextHeight = ilAppSettings.AppSettings.RebarElmntDimTextHeight * UnitsLIB.UnitToUnitCoef(BririzoAppServices.Lib.UnitAliases, "m", doc.DrngUnit(m_Proj));
			tbl.Cells.Add(spec.Columns.Select(c => ilStandardLIB.RsrcMngr.GetStrRsrc(c)).ToArray());
			// An empty image for the header row keeps Images aligned row by row with Cells.
			tbl.Images.Add("");
			int i = 0;
			foreach(DataRow e in elmnts) {
				var m = new MsrmntRebars(m_Proj, Dt.G(e, "MSRMNTGID"), doc);
				foreach(DataRow b in ds.Tables["RebarElmnts"].Rows.Cast<DataRow>().Where(r => Dt.G(r, "MSRMNTGID") == m.MSRMNTGID).OrderBy(r => Dt.I(r, "MREPos")).ToList()) {
					tbl.Cells.Add(spec.Columns.Select(c => CellText(b, c, e)).ToArray());
					// Block names are unique per table: "I", the table id, "_" and a running
					// count.
					tbl.Images.Add(ImageBlock(doc, new RebarElmnt(m, Dt.G(b, "MREId")), "I" + tblId + "_" + ++i));
				}
			}
			tbl.FitColumns();
			Box ext = new Box();
			foreach(vdFigure f in doc.ActiveLayOut.Entities) if(!f.Deleted) ext.AddBox(f.GetBoundingBox());
			// The table is not yet among the entities, so the extents cover only the drawing; it
			// goes 4 text heights right of their top-right corner, or at the origin when nothing
			// is drawn.
			tbl.InsertionPoint = ext.IsEmpty ? new gPoint() : new gPoint(ext.Max.x + tbl.TextHeight * 4, ext.Max.y);
			tbl.Layer = doc.GetLayer(SpecialLayers.MsrmntTables, true);
			tbl.SetXProp("RebarsTableId", tblId);
			doc.ActiveLayOut.Entities.Add(tbl);
			doc.Redraw();
			return tbl;
		}

		string CellText(DataRow bar, string col, DataRow elmnt) {
			// A column missing from the bar row is taken from the element row, and one missing
			// from both gives an empty cell.
			if(!bar.Table.Columns.Contains(col)) return elmnt.Table.Columns.Contains(col) ? elmnt[col].ToString() : "";
			object v = bar[col];
			if(col == "MRERebarTypeId") return LookUp(BririzoAppServices.Lib.RebarTypes, "RTId", v, "RTDescr");
			if(col == "MREWBSId") return LookUp(m_Proj.WBS, "WPGID", v, "WPDescr");
			if(col == "MSRMNTGID") return elmnt["MSRMNTDescr"].ToString();
			// Doubles show up to 3 decimals: 2.5 gives "2.5" and 1.23456 gives "1.235". Other
			// Guids and nulls are left blank.
			if(v is double) return ((double)v).ToString("0.###");
			return v == DBNull.Value || v is Guid ? "" : v.ToString();
		}

		static string LookUp(DataTable t, string key, object v, string col) {
			// Keys are compared as text; no match gives "".
			DataRow r = t.Rows.Cast<DataRow>().FirstOrDefault(x => x[key].ToString() == v.ToString());
			return r == null ? "" : r[col].ToString();
		}

		/// <summary>A block with the bar's shape (its polyline's points), or "" when the bar has no shape.</summary>
		static string ImageBlock(vdDocument doc, RebarElmnt re, string name) {
			IShape s = re.GetShape();
			// A library shape's curve is the first curve in its block; a drawn shape must be a
			// curve itself.
			vdCurve c = s == null ? null : s.Figure is vdInsert ? ((vdInsert)s.Figure).Block.Entities.OfType<vdCurve>().FirstOrDefault() : s.Figure as vdCurve;
			if(c == null) return "";
			var blk = new vdBlock(name);
			doc.Blocks.AddItem(blk);
			var pl = new vdPolyline();
			foreach(gPoint p in c.GetPoints()) pl.VertexList.Add(new Vertex(p));
			blk.Entities.Add(pl);
			return name;
		}
	}
}
