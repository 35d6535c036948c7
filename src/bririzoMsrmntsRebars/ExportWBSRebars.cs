using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HostServices;
using ILStandardLIB;
using bririzoLib;

namespace bririzoMsrmntsRebars
{
	/// <summary>The project's bars grouped by WBS item, for the export to .xlsx.</summary>
	public class ExportWBSRebars
	{
		readonly IProjectDomainExt m_Proj;
		public ExportWBSRebars(IProjectDomainExt proj) { m_Proj = proj; }

		/// <summary>Rows: WBS item, bar code, description, size, total bars, length (m), weight (kg); one group per item (none last).</summary>
		public List<object[]> GetRows() {
			var wbs = m_Proj.WBS.Rows.Cast<DataRow>().ToDictionary(r => Dt.G(r, "WPGID"), r => Dt.S(r, "WPDescr"));
			return m_Proj.Data.Tables["RebarElmnts"].Rows.Cast<DataRow>()
				.OrderBy(r => wbs.ContainsKey(Dt.G(r, "MREWBSId")) ? 0 : 1).ThenBy(r => Dt.G(r, "MREWBSId")).ThenBy(r => Dt.S(r, "MRECode"))
				.Select(r => new object[] { wbs.ContainsKey(Dt.G(r, "MREWBSId")) ? wbs[Dt.G(r, "MREWBSId")] : "", Dt.S(r, "MRECode"), Dt.S(r, "MREDescr"),
					Dt.S(r, "MRERebarSizeCode"), Dt.I(r, "MRETotalBarsNo"), Dt.D(r, "MRELength"), Dt.D(r, "MREWeight") }).ToList();
		}

		/// <summary>Writes GetRows to an .xlsx file under a header, each item's rows followed by its totals.</summary>
		public void Execute(string fileName) {
			var rows = new List<object[]> { new[] { "WBSItem", "MRECode", "MREDescr", "MRERebarSizeCode", "MRETotalBarsNo", "MRELength", "MREWeight" }.Select(k => (object)ilStandardLIB.RsrcMngr.GetStrRsrc(k)).ToArray() };
			foreach(var g in GetRows().GroupBy(r => r[0])) {
				rows.AddRange(g);
				rows.Add(new object[] { g.Key, ilStandardLIB.RsrcMngr.GetStrRsrc("Total"), "", "", g.Sum(r => (int)r[4]), null, g.Sum(r => (double)r[6]) });
			}
			ilLIB.SaveXlsx(fileName, rows);
		}
	}
}
