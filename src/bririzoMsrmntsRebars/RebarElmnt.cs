/*
 * Models single bars (RebarElmnt) of a structural element, plus the one current bar per project
 * that GlobalRebarElmnt holds for editing. A RebarElmnt reads its RebarElmnts row when built and
 * keeps edits in fields whose setters flag it modified and recompute the weight. Save writes all
 * fields back, stores the sheet document, saves the project, reloads a stale copy held as current
 * and refreshes the tree node. The bar's figures in the drawing are found by their MREId and
 * MREFigType extended properties; AssignFigure, SetMarkingFigures and DeleteFigure keep those
 * tags, and UpdateFig_OnAfterModify feeds drawing edits back into the quantities. Length comes
 * from the bar's shape; weight comes from length, size weight and total bar count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using HostServices;
using ILVSLib;
using ILVSLib.Notifications;
using bririzoLib.bririzoServices;
using bririzoMsrmntsBase;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsRebars
{
	public enum RebarsMeasuringMethood { rmmNone, rmmSelectingFigure, rmmDrawingLine, rmmLibraryFigure, rmmAllocationLength, rmmMarkBars }
	/// <summary>
	/// Stored on figures as MREFigType; Figures treats 0 as every type.
	/// </summary>
	public enum RBRFigType { None = 0, Rebar = 1, AllocationLength = 2, Mark = 3 }

	/// <summary>
	/// Holds the project's GlobalRebarElmnt; GlobalRebarElmnt.Of reaches it through the project's
	/// module list.
	/// </summary>
	public class ProjectModuleRebars
	{
		public GlobalRebarElmnt GlblRbr { get; private set; }
		public ProjectModuleRebars() { GlblRbr = new GlobalRebarElmnt(); }
	}

	public static class RebarElmntUtil
	{
		public static IEnumerable<string> MarkingFigures {
			// A new list of the library's MFName values is built on every get.
			get { return BririzoAppServices.Lib.MarkingFigures.Rows.Cast<DataRow>().Select(r => r["MFName"].ToString()).ToList(); }
		}
	}

	public static class MeasurementSettings
	{
		/// <summary>A code is an optional prefix and a whole number: "B12" gives "B" and 12.</summary>
		public static bool IsRebarCodeFormatValid(string code, bool allowPrefix, ref string prefix, ref int num) {
			// The lazy prefix leaves all trailing digits to the number: "A1B23" gives "A1B" and
			// 23, "12" gives "" and 12, while "B" or "B12a" fails. With allowPrefix false, "B12"
			// fails. A number too large for int also fails, and TryParse then leaves num at 0.
			Match m = Regex.Match(code ?? "", @"^(.*?)(\d+)$");
			if(!m.Success || (!allowPrefix && m.Groups[1].Length > 0) || !int.TryParse(m.Groups[2].Value, out num)) return false;
			prefix = m.Groups[1].Value;
			return true;
		}
	}

	/// <summary>The bar being edited (one per project), shared by the tree, the editor and the drawing.</summary>
	public class GlobalRebarElmnt
	{
		public RebarElmnt RbrElmnt { get; private set; }
		/// <summary>
		/// Starts as an empty bar with no measurement, so RbrElmnt is never null but is not
		/// Enabled.
		/// </summary>
		public GlobalRebarElmnt() { RbrElmnt = new RebarElmnt(null, Guid.Empty); }

		public void Save(bool focusNode) {
			var re = RbrElmnt;
			// Only an Enabled bar with unsaved edits is written; it goes out with updateNode on
			// and no undo action.
			if(!re.Enabled || !re.Modified) return;
			re.Save(true, null);
			if(focusNode) NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.FocusToNode, re.Proj.ProjGID, new pncFocusNodeInfo { FocusToNodeId = re.MREId }));
		}

		/// <summary>Adds a new bar (row saved) under the element and makes it the current one.</summary>
		public Guid New(Guid opId, IProjectDomainExt proj, Guid msrmntId, vdDocument doc) {
			// The previous current bar is saved first so its edits are not lost when it is
			// replaced.
			Save(false);
			var m = MsrmntBase.LoadMeasurement(opId, proj, msrmntId, MsrmntClassType.MsrmntRebars, doc) as MsrmntRebars;
			RbrElmnt = RebarElmnt.CreateNew(m);
			return RbrElmnt.MREId;
		}

		public void Load(Guid opId, IProjectDomainExt proj, Guid msrmntId, Guid reId, vdDocument doc, bool readOnly, bool saveExisting) {
			if(saveExisting) Save(false);
			var m = MsrmntBase.LoadMeasurement(opId, proj, msrmntId, MsrmntClassType.MsrmntRebars, doc) as MsrmntRebars;
			// When the measurement cannot be loaded the bar id is dropped, which leaves an empty
			// bar.
			RbrElmnt = new RebarElmnt(m, m == null ? Guid.Empty : reId);
		}

		/// <summary>Reads the current bar again from the data (after undo or delete); a bar that is gone leaves an empty one.</summary>
		public void Reload(IProjectDomainExt proj, vdDocument doc) {
			var m = RbrElmnt.Msrmnt;
			if(m == null) return;
			// The bar's own document is preferred and doc is only the fallback. saveExisting is
			// off, so unsaved edits of the current bar are discarded.
			Load(Guid.Empty, proj, m.MSRMNTGID, RbrElmnt.MREId, m.Doc == null ? doc : m.Doc, false, false);
			if(!RbrElmnt.Exists) RbrElmnt = new RebarElmnt(null, Guid.Empty, proj);
		}

		public static GlobalRebarElmnt Of(IProjectDomainExt proj) {
			var mod = proj.GetProjectModule(Activatar.lncModules.MsrmntRebars) as ProjectModuleRebars;
			return mod == null ? null : mod.GlblRbr;
		}
		internal static void ForgetDeleted(IProjectDomainExt proj) {
			var g = Of(proj);
			// Acts only when the current bar had a measurement and its row no longer exists; it
			// keeps the project on the empty bar.
			if(g != null && g.RbrElmnt.Msrmnt != null && !g.RbrElmnt.Exists) g.RbrElmnt = new RebarElmnt(null, Guid.Empty, proj);
		}

		/// <summary>A bar figure was moved or edited in the drawing: the bar's quantities follow.</summary>
		public void UpdateFig_OnAfterModify(IProjectDomainExt proj, vdFigure fig, string propertyName, IAction action, object prms, bool notify) {
			Guid reId = bririzoLib.ilLIB.o2g(fig.GetXPropStr("MREId"));
			// Figures without a bar id are not bar figures and are ignored.
			if(reId == Guid.Empty) return;
			var m = MsrmntBase.GetMeasurement(proj, fig.Layer, Guid.Empty) as MsrmntRebars;
			if(m == null) return;
			// The current bar object is reused when it is the same bar, so its unsaved edits go
			// into this save; otherwise the bar is read fresh from its row.
			RebarElmnt re = RbrElmnt.MREId == reId && RbrElmnt.Msrmnt != null ? RbrElmnt : new RebarElmnt(m, reId);
			int t = bririzoLib.ilLIB.ToInt(fig.GetXPropStr("MREFigType"), 0);
			// Once the vertices change, the figure no longer keeps stored side lengths.
			if(t == (int)RBRFigType.Rebar && propertyName == "VertexList") fig.XProperties.Remove("SideLengths");
			// Curve length in drawing units times UnitToM, rounded to 3 decimals: 2500 drawing
			// units in millimetres give 2.5. The setter also recalculates the weight.
			if(t == (int)RBRFigType.AllocationLength && fig is vdCurve) re.MREAllctnLen = Math.Round(((vdCurve)fig).Length() * re.UnitToM, 3);
			re.SetModified(true);
			// Forced, so the save runs even when nothing else changed; Save then recomputes the
			// length from the moved figure.
			re.Save(notify, action, true);
			if(notify) RbrNotify.DataModified(proj, fig.Document);
		}
	}

	/// <summary>A bar: a RebarElmnts row, its figures in the sheet document and its quantities.</summary>
	public class RebarElmnt
	{
		/// <summary>
		/// Backing fields of the editable properties; Set raises m_Modified when any of them
		/// changes.
		/// </summary>
		bool m_Modified, m_IsNew;
		int m_BarsNo, m_ElmntsNo, m_VisibilityMode, m_Rotation;
		double m_Spacing, m_AllctnLen, m_MarkingFigSize;
		string m_Code, m_Descr, m_SizeCode, m_MarkingFig;
		Guid m_TypeId, m_WBSId, m_TblLibShapeId;

		public MsrmntRebars Msrmnt { get; private set; }
		readonly IProjectDomainExt m_Proj;
		/// <summary>An empty bar (no measurement) keeps the project it was made for.</summary>
		public IProjectDomainExt Proj { get { return Msrmnt == null ? m_Proj : Msrmnt.Proj; } }
		vdDocument Doc { get { return Msrmnt == null ? null : Msrmnt.Doc; } }
		/// <summary>
		/// Null whenever there is no measurement, even if MREId is set; otherwise looked up again
		/// on each access.
		/// </summary>
		DataRow Row { get { return Msrmnt == null ? null : Dt.Find(Proj.Data.Tables["RebarElmnts"], "MREId", MREId); } }
		internal bool Exists { get { return Row != null; } }

		public Guid MREId { get; private set; }
		public int MREPos { get; private set; }
		public Guid MRELibShapeId { get; private set; }
		public string MREShapeParams { get; internal set; }
		public double MRELength { get; private set; }
		public double MREWeight { get; private set; }
		/// <summary>
		/// Bars per element times elements: 5 bars over 3 elements give 15.
		/// </summary>
		public int MRETotalBarsNo { get { return MREBarsNo * MREElmntsNo; } }

		public string MRECode { get { return m_Code; } set { Set(ref m_Code, value); } }
		public string MREDescr { get { return m_Descr; } set { Set(ref m_Descr, value); } }
		public Guid MRERebarTypeId { get { return m_TypeId; } set { Set(ref m_TypeId, value); } }
		public string MRERebarSizeCode { get { return m_SizeCode; } set { Set(ref m_SizeCode, value); } }
		public int MREVisibilityMode { get { return m_VisibilityMode; } set { Set(ref m_VisibilityMode, value); } }
		public string MREMarkingFig { get { return m_MarkingFig; } set { Set(ref m_MarkingFig, value); } }
		public double MREMarkingFigSize { get { return m_MarkingFigSize; } set { Set(ref m_MarkingFigSize, value); } }
		public int MREElmntsNo { get { return m_ElmntsNo; } set { Set(ref m_ElmntsNo, value); } }
		/// <summary>
		/// Clamped to 0..360: -10 becomes 0 and 400 becomes 360.
		/// </summary>
		public int MRERotation { get { return m_Rotation; } set { Set(ref m_Rotation, Math.Max(0, Math.Min(360, value))); } }
		public double MRESpacing { get { return m_Spacing; } set { Set(ref m_Spacing, value); } }
		public double MREAllctnLen { get { return m_AllctnLen; } set { Set(ref m_AllctnLen, value); } }
		public Guid MREWBSId { get { return m_WBSId; } set { Set(ref m_WBSId, value); } }
		public Guid MRETblLibShapeId { get { return m_TblLibShapeId; } set { Set(ref m_TblLibShapeId, value); } }
		/// <summary>Bars no: allocation length / spacing + 1 (whole bars) when both are given, else as entered.</summary>
		public int MREBarsNo {
			// Allocation 2.0 and spacing 0.2 give floor(10) + 1 = 11 bars. The small epsilon keeps
			// 0.6 / 0.2, which is 2.9999999999999996 in double, from flooring to 2. The setter
			// still stores the entered count, which is used whenever spacing or length is 0.
			get { return m_Spacing > 0 && m_AllctnLen > 0 ? (int)Math.Floor(m_AllctnLen / m_Spacing + 1e-9) + 1 : m_BarsNo; }
			set { Set(ref m_BarsNo, value); }
		}

		void Set<T>(ref T field, T value) {
			// Equal values leave Modified and the weight untouched; each real change recalculates
			// the weight.
			if(Equals(field, value)) return;
			field = value;
			m_Modified = true;
			Calc();
		}

		public bool Modified { get { return m_Modified; } }
		public void SetModified(bool modified) { m_Modified = modified; }
		/// <summary>
		/// GlobalRebarElmnt.Save skips bars that are not Enabled.
		/// </summary>
		public bool Enabled { get { return Msrmnt != null && Msrmnt.MSRMNTLayer != null; } }

		public RebarElmnt(MsrmntRebars msrmnt, Guid reId, IProjectDomainExt proj = null) {
			Msrmnt = msrmnt; MREId = reId; m_Proj = proj;
			// Defaults for a bar without a row: empty texts, and 1 for element count, bar count
			// and visibility mode.
			m_Code = m_Descr = m_SizeCode = m_MarkingFig = MREShapeParams = "";
			m_ElmntsNo = m_BarsNo = m_VisibilityMode = 1;
			DataRow r = Row;
			if(r == null) return;
			// The fields are set directly, not through the setters, so loading neither flags the
			// bar modified nor recalculates; MREWeight is taken from the row.
			MREPos = Dt.I(r, "MREPos"); m_Code = Dt.S(r, "MRECode"); m_Descr = Dt.S(r, "MREDescr");
			m_TypeId = Dt.G(r, "MRERebarTypeId"); m_SizeCode = Dt.S(r, "MRERebarSizeCode"); m_VisibilityMode = Dt.I(r, "MREVisibilityMode");
			m_MarkingFig = Dt.S(r, "MREMarkingFig"); m_MarkingFigSize = Dt.D(r, "MREMarkingFigSize"); m_ElmntsNo = Dt.I(r, "MREElmntsNo");
			m_Rotation = Dt.I(r, "MRERotation"); m_BarsNo = Dt.I(r, "MREBarsNo"); m_Spacing = Dt.D(r, "MRESpacing");
			m_AllctnLen = Dt.D(r, "MREAllctnLen"); MRELength = Dt.D(r, "MRELength"); MREWeight = Dt.D(r, "MREWeight");
			m_WBSId = Dt.G(r, "MREWBSId"); MRELibShapeId = Dt.G(r, "MRELibShapeId"); m_TblLibShapeId = Dt.G(r, "MRETblLibShapeId");
			MREShapeParams = Dt.S(r, "MREShapeParams");
		}

		/// <summary>A new bar of the element with default values, saved at once.</summary>
		internal static RebarElmnt CreateNew(MsrmntRebars m) {
			// m_IsNew is what lets Save add a row for this id.
			var re = new RebarElmnt(m, Guid.NewGuid()) { m_IsNew = true };
			DataSet ds = m.Proj.Data;
			var lib = BririzoAppServices.Lib;
			if(lib.RebarTypes.Rows.Count > 0) re.m_TypeId = bririzoLib.ilLIB.o2g(lib.RebarTypes.Rows[0]["RTId"]);
			var units = re.Doc == null ? 2 : re.Doc.DrawingPropsOfSheet(m.Proj).UnitsType;
			// Picks the lightest library size whose RSUnitType matches the sheet's units: units
			// type 2, or no document, selects size type 1, and any other value selects 2.
			var size = lib.RebarSizes.Select(string.Format("RSUnitType = {0}", units == 2 ? 1 : 2), "RSWeight").FirstOrDefault();
			if(size != null) re.m_SizeCode = size["RSCode"].ToString();
			re.m_MarkingFigSize = 0.1;
			var bars = ds.Tables["RebarElmnts"].Rows.Cast<DataRow>();
			// Next position within the element: one above the highest MREPos, or 1 for the first
			// bar.
			re.MREPos = bars.Where(r => Dt.G(r, "MSRMNTGID") == m.MSRMNTGID).Select(r => Dt.I(r, "MREPos")).DefaultIfEmpty(0).Max() + 1;
			var sheetElmnts = ds.Tables["Measurements"].Rows.Cast<DataRow>().Where(r => Dt.G(r, "MSRMNTSHTGID") == m.MSRMNTSHTGID).Select(r => Dt.G(r, "MSRMNTGID")).ToList();
			// Counts the bars of all elements on the same sheet: with 7 already there, the new
			// code is "B8".
			re.m_Code = "B" + (bars.Count(r => sheetElmnts.Contains(Dt.G(r, "MSRMNTGID"))) + 1);
			re.Save(false, null, true);
			return re;
		}

		/// <summary>
		/// Only the code is read again, so other unsaved edits of this object stay. Without this,
		/// the next Save would write the old code back over the rebuilt one.
		/// </summary>
		internal void ReloadCode() { DataRow r = Row; if(r != null) m_Code = Dt.S(r, "MRECode"); }

		/// <summary>Drawing unit to metres.</summary>
		internal double UnitToM {
			// Factor from the sheet's drawing unit to metres; 1 when there is no document.
			get { return Doc == null ? 1d : UnitsLIB.UnitToUnitCoef(BririzoAppServices.Lib.UnitAliases, Doc.DrngUnit(Proj), "m"); }
		}

		/// <summary>The bar's figures of a type (0 = all) in the sheet document.</summary>
		internal List<vdFigure> Figures(int figType) {
			var list = new List<vdFigure>();
			if(Doc == null || MREId == Guid.Empty) return list;
			string id = MREId.ToString();
			// Only the active layout's entities are searched. The id is compared
			// case-insensitively because the extended property is text.
			foreach(vdFigure f in Doc.ActiveLayOut.Entities)
				if(!f.Deleted && string.Compare(f.GetXPropStr("MREId"), id, true) == 0 && (figType == 0 || bririzoLib.ilLIB.ToInt(f.GetXPropStr("MREFigType"), 0) == figType)) list.Add(f);
			return list;
		}

		void Calc() {
			// An unknown size code gives weight 0. Length 2.5, size weight 0.888 and 15 bars give
			// 2.5 × 0.888 × 15 = 33.3.
			DataRow size = BririzoAppServices.Lib.RebarSizes.Rows.Cast<DataRow>().FirstOrDefault(r => r["RSCode"].ToString() == m_SizeCode);
			MREWeight = Math.Round(MRELength * (size == null ? 0d : Dt.D(size, "RSWeight")) * MRETotalBarsNo, 3);
		}

		/// <summary>Length from the shape, weight, and the figures' visibility and rotation.</summary>
		internal void UpdateQuantities() {
			IShape shape = GetShape();
			if(shape != null) MRELength = Math.Round(shape.Length, 3);
			else if(Enabled) MRELength = 0;
			Calc();
			foreach(vdFigure f in Figures(0)) {
				// Visibility mode 2 hides all of the bar's figures.
				f.Visible = MREVisibilityMode != 2;
				var ins = f as vdInsert;
				// Only library-shape rebar inserts are turned; degrees become radians, so 90
				// becomes π/2.
				if(ins != null && MRELibShapeId != Guid.Empty && bririzoLib.ilLIB.ToInt(f.GetXPropStr("MREFigType"), 0) == (int)RBRFigType.Rebar) ins.Rotation = MRERotation * Math.PI / 180d;
			}
			if(Doc != null) Doc.Redraw();
		}

		public IShape GetShape() {
			vdFigure fig = Figures((int)RBRFigType.Rebar).FirstOrDefault();
			if(fig == null) return null;
			// The first rebar figure decides: a library shape when MRELibShapeId is set, otherwise
			// the shape drawn in the sheet.
			return MRELibShapeId != Guid.Empty ? (IShape)new ShapeInLib(this, fig) : new ShapeInDrawing(this, fig);
		}

		public Image ShpImage {
			get { IShape s = GetShape(); return s == null ? null : s.GetImage(); }
		}

		/// <summary>Makes fig the bar's figure of that type, replacing the old one.</summary>
		public void AssignFigure(vdFigure fig, int figType, Guid libShapeId) {
			if(fig == null || Msrmnt == null) return;
			// fig itself is kept if it was already the bar's figure of that type.
			foreach(vdFigure old in Figures(figType)) if(old != fig) DeleteFig(old);
			if(Doc != null) Doc.ClearEraseItems();
			if(Msrmnt.MSRMNTLayer != null) fig.Layer = Msrmnt.MSRMNTLayer;
			fig.XProperties.SetValue("MREId", MREId.ToString());
			fig.XProperties.SetValue("MREFigType", figType);
			if(figType == (int)RBRFigType.Rebar) {
				MRELibShapeId = libShapeId;
				if(libShapeId == Guid.Empty) MREShapeParams = "";
			}
			// Written straight to the field instead of through the setter; the UpdateQuantities
			// below still recalculates the weight.
			if(figType == (int)RBRFigType.AllocationLength && fig is vdCurve) m_AllctnLen = Math.Round(((vdCurve)fig).Length() * UnitToM, 3);
			m_Modified = true;
			UpdateQuantities();
		}

		/// <summary>Deletes a figure; an insert of a library shape takes its block along.</summary>
		static void DeleteFig(vdFigure f) {
			f.Deleted = true;
			var ins = f as vdInsert;
			// Only blocks whose name carries the library-instance prefix are deleted with the
			// insert; other blocks are left in place.
			if(ins != null && ins.Block != null && ins.Block.Name.StartsWith(HostServices.LibShape.LibShpInstanceLeading)) ins.Block.Deleted = true;
		}

		public void DeleteMarkingFigures() {
			// Neither MREElmntsNo nor the row changes here.
			foreach(vdFigure f in Figures((int)RBRFigType.Mark)) f.Deleted = true;
			if(Doc != null) Doc.ClearEraseItems();
		}

		/// <summary>The placed marks become the bar's marks; their number is the same elements no.</summary>
		public void SetMarkingFigures(List<vdInsert> marks) {
			// An empty list leaves the existing marks and count alone. Msrmnt must be set. Marks
			// already tagged stay unless DeleteMarkingFigures ran first.
			if(marks == null || marks.Count == 0) return;
			foreach(vdInsert ins in marks) {
				if(Msrmnt.MSRMNTLayer != null) ins.Layer = Msrmnt.MSRMNTLayer;
				ins.XProperties.SetValue("MREId", MREId.ToString());
				ins.XProperties.SetValue("MREFigType", (int)RBRFigType.Mark);
			}
			// Set through the property, so the bar is flagged modified and its weight
			// recalculated.
			MREElmntsNo = marks.Count;
		}

		/// <summary>The library shape placed as insert ins becomes the bar's shape.</summary>
		public void ShapeFromLib(ILibShape shape, vdFigure ins) {
			AssignFigure(ins, (int)RBRFigType.Rebar, shape.ShpId);
			MREShapeParams = shape.ParamsInMetres;
			// AssignFigure has already updated the quantities; this runs them again once the
			// parameters are set.
			UpdateQuantities();
		}

		/// <summary>Deletes one figure of the bar (undoable) and saves the bar.</summary>
		public void DeleteFigure(vdFigure fig, int figType, IActionsList actionsList) {
			// The action is created before the figure is removed, so the undo step covers the
			// deletion.
			IAction act = ActionsList.CreateAction(typeof(MsrmntRebarsEditFigureAction), new MsrmntActionParams { Info = Msrmnt, ParentActionsList = actionsList });
			DeleteFig(fig);
			if(Doc != null) Doc.ClearEraseItems();
			// The element count follows the remaining marks but stays at least 1: deleting one of
			// 3 leaves 2, and deleting the last leaves 1.
			if(figType == (int)RBRFigType.Mark) m_ElmntsNo = Math.Max(1, Figures(figType).Count);
			if(figType == (int)RBRFigType.Rebar) { MRELibShapeId = Guid.Empty; MREShapeParams = ""; }
			m_Modified = true;
			Save(true, act, true);
			RbrNotify.DataModified(Proj, Doc);
		}

		/// <summary>Writes the row, saves the sheet document and the project, registers the action, refreshes the tree node.</summary>
		public void Save(bool updateNode, IAction action, bool force = false) {
			// Nothing is written without a measurement, or when nothing changed and no action was
			// given, unless forced.
			if(Msrmnt == null || (!force && !m_Modified && action == null)) return;
			DataTable t = Proj.Data.Tables["RebarElmnts"];
			DataRow r = Row;
			if(r == null) {
				// A missing row is recreated only for a new bar, so a bar deleted elsewhere is not
				// brought back.
				if(!m_IsNew) return;
				r = t.NewRow();
				r["MREId"] = MREId;
				t.Rows.Add(r);
			}
			// Length and weight are brought up to date before they are written.
			UpdateQuantities();
			r["MSRMNTGID"] = Msrmnt.MSRMNTGID; r["MREPos"] = MREPos; r["MRECode"] = m_Code; r["MREDescr"] = m_Descr;
			r["MRERebarTypeId"] = m_TypeId; r["MRERebarSizeCode"] = m_SizeCode; r["MREVisibilityMode"] = m_VisibilityMode;
			r["MREMarkingFig"] = m_MarkingFig; r["MREMarkingFigSize"] = m_MarkingFigSize; r["MREElmntsNo"] = m_ElmntsNo;
			r["MRERotation"] = m_Rotation; r["MREBarsNo"] = MREBarsNo; r["MRESpacing"] = m_Spacing; r["MREAllctnLen"] = m_AllctnLen;
			r["MRELength"] = MRELength; r["MREWeight"] = MREWeight; r["MRETotalBarsNo"] = MRETotalBarsNo; r["MREWBSId"] = m_WBSId;
			r["MRELibShapeId"] = MRELibShapeId; r["MRETblLibShapeId"] = m_TblLibShapeId; r["MREShapeParams"] = MREShapeParams ?? "";
			if(action != null && action.Actions != null) action.Actions.Add(action, Msrmnt.MSRMNTLayer, false);
			RbrNotify.SaveDoc(Proj, Doc, Msrmnt.MSRMNTSHTGID);
			Proj.Save();
			m_Modified = m_IsNew = false;
			var g = GlobalRebarElmnt.Of(Proj);
			// Another object for the same bar held as current is reloaded, so it does not keep
			// values older than this save.
			if(g != null && g.RbrElmnt != this && g.RbrElmnt.MREId == MREId) g.Reload(Proj, Doc);
			if(updateNode) MsrmntsRebarsIntfc.RebarsTree(Proj).UpdateNode(this);
		}
	}
}
