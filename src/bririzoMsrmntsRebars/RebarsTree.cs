/*
 * Keeps, per project, the list of nodes for the Rebars tree, built from the Drawings, Sheets,
 * Measurements and RebarElmnts tables. The list is rebuilt lazily whenever the project's Version
 * has moved. Rebuilds reuse node objects by id, and each node keeps its source DataRow, so setting
 * Descr writes straight into the data. Element nodes carry the summed weight of their bars.
 * UpdateNode, Move and RebuildCodes change nodes and rows in place, MsrmntsRebarsIntfc hands out
 * one tree per project object, and Dt gives typed reads that map DBNull to defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HostServices;

namespace bririzoMsrmntsRebars
{
	public interface IMsrmntRebarsTreeNode
	{
		int NodeType { get; }
	}

	/// <summary>One row of the Rebars tree: drawing (1), sheet (2), structural element (3) or bar (4).</summary>
	public class MsrmntRebarsTreeNode : IMsrmntRebarsTreeNode
	{
		internal DataRow Row;
		internal string DescrCol;
		public Guid Id { get; set; }
		public Guid ParentId { get; set; }
		public int NodeType { get; set; }
		public string Code { get; set; }
		public int Visible { get; set; }
		public int Clr { get; set; }
		public double Value { get; set; }
		public int Pos { get; set; }
		public Guid SheetId { get; set; }
		string m_Descr;
		public string Descr {
			get { return m_Descr; }
			set {
				m_Descr = value;
				// Writes only to a row that is still attached and only when the text differs, so
				// setting the same text leaves the row unchanged.
				if(Row != null && Row.RowState != DataRowState.Detached && Row[DescrCol].ToString() != value) Row[DescrCol] = value;
			}
		}
	}

	public static class MsrmntsRebarsIntfc
	{
		/// <summary>
		/// One tree per project object, kept for as long as the process runs.
		/// </summary>
		static readonly Dictionary<IProjectDomainExt, RebarsTree> m_Trees = new Dictionary<IProjectDomainExt, RebarsTree>();
		public static RebarsTree RebarsTree(IProjectDomainExt proj) {
			RebarsTree t;
			if(!m_Trees.TryGetValue(proj, out t)) m_Trees[proj] = t = new RebarsTree(proj);
			return t;
		}
	}

	/// <summary>The tree's node list, rebuilt from the project data when the project's version changes.</summary>
	public class RebarsTree
	{
		readonly IProjectDomainExt m_Proj;
		readonly List<MsrmntRebarsTreeNode> m_Nodes = new List<MsrmntRebarsTreeNode>();
		int m_Version = -1;

		public RebarsTree(IProjectDomainExt proj) { m_Proj = proj; }

		public List<MsrmntRebarsTreeNode> Nodes4View {
			get {
				// Nodes are rebuilt only when the project's Version differs from the one seen at
				// the last refresh.
				if(m_Version != m_Proj.Version) Refresh();
				return m_Nodes;
			}
		}

		/// <summary>Rebuilds the nodes in the same list, keeping node objects by id.</summary>
		public void Refresh() {
			m_Version = m_Proj.Version;
			// Ids must be unique across all four tables; ToDictionary throws on a repeated id.
			var old = m_Nodes.ToDictionary(n => n.Id);
			var list = new List<MsrmntRebarsTreeNode>();
			DataSet ds = m_Proj.Data;
			// Existing node objects are reused, so references held to them stay valid across
			// rebuilds.
			Func<Guid, MsrmntRebarsTreeNode> get = id => { MsrmntRebarsTreeNode n; return old.TryGetValue(id, out n) ? n : new MsrmntRebarsTreeNode { Id = id }; };
			int i = 0;
			foreach(DataRow r in Dt.Live(ds.Tables["Drawings"])) {
				var n = get(Dt.G(r, "DRNGGID"));
				// Drawings and sheets take their positions from one running counter in table
				// order; a sheet's SheetId is its own id.
				Fill(n, r, Guid.Empty, 1, "DRNGDescr", Dt.S(r, "DRNGCode"), ++i, Guid.Empty);
				list.Add(n);
			}
			foreach(DataRow r in Dt.Live(ds.Tables["Sheets"])) {
				var n = get(Dt.G(r, "SHTGID"));
				Fill(n, r, Dt.G(r, "SHTDRNGGID"), 2, "SHTDescr", Dt.S(r, "SHTCode"), ++i, n.Id);
				list.Add(n);
			}
			foreach(DataRow r in Dt.Live(ds.Tables["Measurements"])) {
				var n = get(Dt.G(r, "MSRMNTGID"));
				// An element's parent is its sheet or another element.
				Fill(n, r, Dt.G(r, "MSRMNTParentGID"), 3, "MSRMNTDescr", Dt.S(r, "MSRMNTCode"), Dt.I(r, "MSRMNTPos"), Dt.G(r, "MSRMNTSHTGID"));
				n.Visible = Dt.I(r, "MSRMNTVisible");
				n.Clr = Dt.I(r, "MSRMNTColor");
				list.Add(n);
			}
			foreach(DataRow r in Dt.Live(ds.Tables["RebarElmnts"])) {
				var n = get(Dt.G(r, "MREId"));
				Fill(n, r, Dt.G(r, "MSRMNTGID"), 4, "MREDescr", Dt.S(r, "MRECode"), Dt.I(r, "MREPos"), Guid.Empty);
				n.Value = Dt.D(r, "MREWeight");
				list.Add(n);
			}
			// The same list instance is refilled, so callers holding Nodes4View see the new nodes.
			m_Nodes.Clear();
			m_Nodes.AddRange(list);
			// Runs after m_Nodes is filled because Find searches m_Nodes; bars take the sheet of
			// their parent element.
			foreach(var n in m_Nodes.Where(x => x.NodeType == 4)) {
				var p = Find(n.ParentId);
				if(p != null) n.SheetId = p.SheetId;
			}
			foreach(var n in m_Nodes.Where(x => x.NodeType == 3).ToList()) {
				var p = Find(n.ParentId);
				// Only top-level elements start a sum; SumValue recurses into their sub-elements.
				if(p == null || p.NodeType != 3) SumValue(n);
			}
		}

		static void Fill(MsrmntRebarsTreeNode n, DataRow r, Guid parentId, int type, string descrCol, string code, int pos, Guid sheetId) {
			// Row is cleared before Descr is set, so loading the text does not write it back into
			// the row.
			n.Row = null;
			n.ParentId = parentId; n.NodeType = type; n.Code = code; n.Pos = pos; n.SheetId = sheetId;
			n.Visible = 1; n.Value = 0; n.Clr = 0;
			n.Descr = Dt.S(r, descrCol);
			n.Row = r; n.DescrCol = descrCol;
		}

		MsrmntRebarsTreeNode Find(Guid id) { return m_Nodes.FirstOrDefault(n => n.Id == id); }

		/// <summary>An element's value is the weight of its bars and sub-elements.</summary>
		double SumValue(MsrmntRebarsTreeNode n) {
			if(n.NodeType == 4) return n.Value;
			double v = 0;
			// Children that are bars or elements are summed: bars of 1.25 and 2.1 plus a
			// sub-element of 0.4 give 3.75.
			foreach(var c in m_Nodes.Where(x => x.ParentId == n.Id && x.NodeType >= 3).ToList()) v += SumValue(c);
			return n.Value = Math.Round(v, 3);
		}

		/// <summary>Refreshes a bar's node and the values of the elements above it.</summary>
		public void UpdateNode(RebarElmnt re) {
			var n = Nodes4View.FirstOrDefault(x => x.Id == re.MREId);
			// An unknown bar triggers a full rebuild instead.
			if(n == null) { Refresh(); return; }
			n.Code = re.MRECode; n.Pos = re.MREPos; n.Value = re.MREWeight;
			n.Descr = re.MREDescr;
			var p = Find(n.ParentId);
			// Climbs to the top-level element and sums from there, which also updates every
			// element on the way.
			while(p != null && p.NodeType == 3) {
				var pp = Find(p.ParentId);
				if(pp == null || pp.NodeType != 3) { SumValue(p); break; }
				p = pp;
			}
			ILVSLib.Notify.SetButtons(m_Proj.ProjGID);	// the views show the node's new values
		}

		/// <summary>Swaps the node's position with its previous (up) or next sibling and saves the project.</summary>
		public void Move(List<MsrmntRebarsTreeNode> nodes, Guid id, bool up) {
			var n = nodes.FirstOrDefault(x => x.Id == id);
			if(n == null || n.Row == null) return;
			// Only siblings of the same type with a data row take part, in position order.
			var sibs = nodes.Where(x => x.ParentId == n.ParentId && x.NodeType == n.NodeType && x.Row != null).OrderBy(x => x.Pos).ToList();
			int i = sibs.IndexOf(n), j = up ? i - 1 : i + 1;
			// Moving the first up or the last down does nothing.
			if(j < 0 || j >= sibs.Count) return;
			var t = sibs[i]; sibs[i] = sibs[j]; sibs[j] = t;
			string col = n.NodeType == 4 ? "MREPos" : "MSRMNTPos";
			// All siblings are renumbered from 1 after the swap, so gaps such as 1, 3, 7 become 1,
			// 2, 3.
			for(int k = 0; k < sibs.Count; k++) { sibs[k].Pos = k + 1; sibs[k].Row[col] = k + 1; }
			m_Proj.Save();
		}

		/// <summary>Gives the bars among the nodes (tree order) the codes prefix+num, prefix+num+1, ...; saves and tells the views.</summary>
		public void RebuildCodes(Guid opId, Guid nodeId, List<Guid> nodeIds, string prefix, int num, bool onlyElement) {
			var ids = new List<Guid>();
			foreach(Guid id in nodeIds) {
				var n = Find(id);
				// Non-bars, nodes without a row and repeated ids are skipped, so they use up no
				// number.
				if(n == null || n.NodeType != 4 || n.Row == null || ids.Contains(id)) continue;
				ids.Add(id);
				// Prefix "B" and num 5 over three bars give B5, B6 and B7.
				n.Code = prefix + num++;
				n.Row["MRECode"] = n.Code;
			}
			var glbl = (m_Proj.GetProjectModule(Activatar.lncModules.MsrmntRebars) as ProjectModuleRebars).GlblRbr.RbrElmnt;
			// The current bar re-reads its code, so its next save keeps the rebuilt one.
			if(ids.Contains(glbl.MREId)) glbl.ReloadCode();
			m_Proj.Save();
			RbrNotify.ProjReloaded(m_Proj);
		}
	}

	/// <summary>Typed reads of data rows (DBNull gives the default).</summary>
	internal static class Dt
	{
		public static Guid G(DataRow r, string c) { return bririzoLib.ilLIB.o2g(r[c]); }
		public static string S(DataRow r, string c) { return r[c] == DBNull.Value ? "" : r[c].ToString(); }
		public static int I(DataRow r, string c) { return r[c] == DBNull.Value ? 0 : Convert.ToInt32(r[c]); }
		public static double D(DataRow r, string c) { return r[c] == DBNull.Value ? 0d : Convert.ToDouble(r[c]); }
		/// <summary>
		/// Deleted rows are skipped because reading their current values throws.
		/// </summary>
		public static IEnumerable<DataRow> Live(DataTable t) { return t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted); }
		public static DataRow Find(DataTable t, string c, Guid id) {
			// Linear search for the first live row with that id; null when there is none.
			foreach(DataRow r in t.Rows) if(r.RowState != DataRowState.Deleted && G(r, c) == id) return r;
			return null;
		}
	}

}
