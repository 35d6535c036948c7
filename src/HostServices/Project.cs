/*
 * Keeps the project as one DataSet and reads and writes it as XML with its schema. A new and a
 * loaded project both pass through the private constructor, where EnsureSchema adds any table,
 * column, default or key the file lacks, so later code can rely on the five tables and their keys.
 * Sheet lookups go through the SHTGID key, and ProjectServices hands out filtered copies of
 * project and library tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Activatar;
using bririzoLib;
using bririzoLib.bririzoServices;
using bririzoMediatorLib;
using bririzoMsrmntsRebars;

namespace HostServices
{
	/// <summary>The project file: a DataSet written as XML with its schema.</summary>
	public class Project : IProjectDomainExt
	{
		// table:column list; a column suffix :g Guid, :i int, :d double, else string; the first column is the key
		static readonly string[] s_Schema = {
			"Drawings:DRNGGID:g,DRNGDescr,DRNGCode,DRNGNotes",
			"Sheets:SHTGID:g,SHTDRNGGID:g,SHTDescr,SHTCode,SHTUnitsType:i,SHTDrngUnit,SHTDoc",
			"Measurements:MSRMNTGID:g,MSRMNTParentGID:g,MSRMNTSHTGID:g,MSRMNTDRNGGID:g,MSRMNTDescr,MSRMNTCode,MSRMNTPos:i,MSRMNTVisible:i,MSRMNTColor:i,MSRMNTType:i,MSRMNTStrcrlElmntLibId,MSRMNTLayerName",
			"RebarElmnts:MREId:g,MSRMNTGID:g,MREPos:i,MRECode,MREDescr,MRERebarTypeId:g,MRERebarSizeCode,MREVisibilityMode:i,MREMarkingFig,MREMarkingFigSize:d,MREElmntsNo:i,MRERotation:i,MREBarsNo:i,MRESpacing:d,MREAllctnLen:d,MRELength:d,MREWeight:d,MRETotalBarsNo:i,MREWBSId:g,MRELibShapeId:g,MRETblLibShapeId:g,MREShapeParams",
			"WBS:WPGID:g,WPCode,WPDescr" };
		/// <summary>
		/// Defaults by column name; any other column gets an empty string, Guid.Empty or zero,
		/// except the key column, which gets no default.
		/// </summary>
		static readonly Dictionary<string, object> s_Defaults = new Dictionary<string, object> { { "SHTUnitsType", 2 }, { "SHTDrngUnit", "cm" }, { "MSRMNTVisible", 1 }, { "MREVisibilityMode", 1 }, { "MREElmntsNo", 1 } };

		/// <summary>
		/// Module objects made on first request and kept for the life of this project.
		/// </summary>
		private readonly Dictionary<lncModules, object> m_Modules = new Dictionary<lncModules, object>();

		public Guid ProjGID { get; private set; }
		public string FileName { get; set; }
		public DataSet Data { get; private set; }
		public int Version { get; private set; }
		public IProjectUI ProjUI { get; set; }
		public ProjectServices Services { get; private set; }
		public DataTable WBS { get { return Data.Tables["WBS"]; } }
		public DataTable Drawings { get { return Data.Tables["Drawings"]; } }
		public DataTable Sheets { get { return Data.Tables["Sheets"]; } }
		public DataTable Measurements { get { return Data.Tables["Measurements"]; } }
		public DataTable RebarElmnts { get { return Data.Tables["RebarElmnts"]; } }

		public Project() : this(new DataSet("Project")) { }

		private Project(DataSet ds)
		{
			// A new id on every construction, Load included, since it is not read from the file.
			ProjGID = Guid.NewGuid();
			Data = ds;
			Services = new ProjectServices(this);
			EnsureSchema(ds);
		}

		public static Project Load(string file)
		{
			var ds = new DataSet("Project");
			// ReadSchema takes the tables and column types from the schema stored in the file;
			// EnsureSchema then fills in only what is missing.
			ds.ReadXml(file, XmlReadMode.ReadSchema);
			return new Project(ds) { FileName = file };
		}

		/// <summary>Adds the tables and columns the project file lacks.</summary>
		private static void EnsureSchema(DataSet ds)
		{
			foreach(string spec in s_Schema) {
				string[] cols = spec.Substring(spec.IndexOf(':') + 1).Split(',');
				string name = spec.Substring(0, spec.IndexOf(':'));
				DataTable t = ds.Tables[name] ?? ds.Tables.Add(name);
				foreach(string c in cols) {
					string[] p = c.Split(':');
					if(t.Columns.Contains(p[0])) continue;
					// Any suffix other than g or i gives double, so ":d" and any unknown suffix
					// both map to double.
					Type type = p.Length < 2 ? typeof(string) : p[1] == "g" ? typeof(Guid) : p[1] == "i" ? typeof(int) : typeof(double);
					DataColumn col = t.Columns.Add(p[0], type);
					// SHTDoc, which holds the sheet's document XML, stays an element; every other
					// column is written as an XML attribute.
					if(p[0] != "SHTDoc") col.ColumnMapping = MappingType.Attribute;
					object def;
					if(s_Defaults.TryGetValue(p[0], out def)) col.DefaultValue = def;
					else if(c != cols[0]) col.DefaultValue = type == typeof(string) ? "" : type == typeof(Guid) ? (object)Guid.Empty : Convert.ChangeType(0, type);
				}
				// The key is set only when the table has none, so Rows.Find in SheetRow also works
				// on files whose schema lacked it.
				if(t.PrimaryKey.Length == 0) t.PrimaryKey = new[] { t.Columns[cols[0].Split(':')[0]] };
			}
		}

		public void Save()
		{
			// Version counts every call, also when there is no file name and nothing is written.
			Version++;
			if(string.IsNullOrEmpty(FileName)) return;
			var sw = new StringWriter();
			Data.WriteXml(sw, XmlWriteMode.WriteSchema);
			// The regex cuts everything after "System.Guid" in the Guid type names of the written
			// schema, leaving msdata:DataType="System.Guid".
			File.WriteAllText(FileName, Regex.Replace(sw.ToString(), @"msdata:DataType=""System.Guid, [^""]*""", @"msdata:DataType=""System.Guid"""));
		}

		public object GetProjectModule(lncModules module)
		{
			object m;
			// Only MsrmntRebars is ever created and stored, so any other module returns null.
			if(!m_Modules.TryGetValue(module, out m) && module == lncModules.MsrmntRebars) m_Modules[module] = m = new ProjectModuleRebars();
			return m;
		}

		/// <summary>SelectWBSItem: the chosen WPGID, "" for none, null on cancel.</summary>
		public object MdtrExec(ProjMdtrActions action, object prms)
		{
			// The action is not examined: every call opens the WBS selection dialog, with default
			// parameters when prms is not a WBSSelectionPrms.
			var p = prms as WBSSelectionPrms ?? new WBSSelectionPrms();
			using(var frm = new WBSSelectFrm(WBS, p))
				return frm.ShowDialog(ilLIB.MainForm) == DialogResult.OK ? frm.SelectedWPGID : null;
		}

		public DataRow SheetRow(Guid sheetId)
		{
			// Find uses the SHTGID primary key set by EnsureSchema and gives null for an unknown
			// id.
			return Sheets.Rows.Find(sheetId);
		}

		public string GetSheetDoc(Guid sheetId)
		{
			DataRow r = SheetRow(sheetId);
			// An unknown sheet and a null SHTDoc both give an empty string.
			return r == null || r.IsNull("SHTDoc") ? "" : (string)r["SHTDoc"];
		}

		public void SetSheetDoc(Guid sheetId, string xml)
		{
			DataRow r = SheetRow(sheetId);
			if(r != null) r["SHTDoc"] = xml;
		}
	}

	/// <summary>Data services of a project. One user: sheets are always editable.</summary>
	public class ProjectServices
	{
		private readonly Project m_Proj;
		public ProjectServices(Project proj) { m_Proj = proj; }

		/// <summary>Copies of the asked tables, in the asked order, each filtered by its filter string or load params.</summary>
		public DataSet LoadData(Guid opId, object ctx, DataItem[] items, string[] filters, object[] prms, ObjectUseMode mode, object extra)
		{
			var ds = new DataSet();
			for(int i = 0; i < items.Length; i++) {
				// Sheet reads the project; ShpResource reads the library; any other item reads the
				// library's ShapesInStrctrlElmnts.
				DataTable src = items[i] == DataItem.Sheet ? m_Proj.Sheets : items[i] == DataItem.ShpResource ? BririzoAppServices.Lib.ShpResource : BririzoAppServices.Lib.ShapesInStrctrlElmnts;
				string filter = filters != null && i < filters.Length ? filters[i] : null;
				var lp = prms != null && i < prms.Length ? prms[i] as ShapesInStrctrlElmntsLoadParams : null;
				if(lp != null) filter = string.Format("SEId = '{0}'", lp.SEId);
				// Clone copies only the structure; ImportRow then adds new rows, so changes to the
				// returned tables do not reach the source rows.
				DataTable t = src.Clone();
				foreach(DataRow r in string.IsNullOrEmpty(filter) ? src.Select() : src.Select(filter)) t.ImportRow(r);
				ds.Tables.Add(t);
			}
			return ds;
		}

		public ObjectUseMode GetObjectMode(DataItem item, string docCode)
		{
			// Sheets are editable; every other item is read-only, whatever docCode is.
			return item == DataItem.Sheet ? ObjectUseMode.Edit : ObjectUseMode.ReadOnly;
		}

		public string DocCode(Guid projId, Guid drawingId, Guid sheetId)
		{
			return string.Format("{0}/{1}/{2}", projId, drawingId, sheetId);
		}
	}
}
