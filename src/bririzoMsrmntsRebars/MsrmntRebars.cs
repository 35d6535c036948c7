/*
 * Keeps each structural element of the Rebars measurements in two places: a row of the project's
 * "Measurements" table and a layer of the sheet document that carries the element's id as the
 * MSRMNTGID extended property. MsrmntRebars either loads the row and finds the layer by that id,
 * or builds both for a new element. Save copies the fields back into the row, adding the row on
 * the first save. It then re-tags the layer, stores the sheet document in the project through
 * RbrNotify.SaveDoc and saves the project. Delete and DeleteRebarElement remove rows and drawing
 * figures together, then let GlobalRebarElmnt drop a current bar whose row is gone, then send the
 * reload notification. StrctrlElmnt carries the dialog's values in and out of an element.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using HostServices;
using ILVSLib;
using ILVSLib.Notifications;
using bririzoMsrmntsBase;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsRebars
{
	public interface IMsrmntRebars
	{
		/// <summary>The name of the element's layer (OperationModeRebars finds the layer by it).</summary>
		string MSRMNTDescr { get; }
		Color MSRMNTColorClr { get; }
		Guid MSRMNTGID { get; }
		int MSRMNTType { get; }
	}

	/// <summary>
	/// Undo information that names the affected bar by its id.
	/// </summary>
	public class RebarsUndoInfo : IUndoInfo
	{
		public Guid REId { get; set; }
	}

	/// <summary>
	/// Empty subclasses of MsrmntAction that act as type keys for ActionsList.CreateAction; Delete,
	/// DeleteRebarElement and DeleteFigure pass theirs by typeof.
	/// </summary>
	public class MsrmntRebarsEditFigureAction : MsrmntAction { }
	public class MsrmntRebarsNewStrctrlElmntAction : MsrmntAction { }
	public class MsrmntRebarsEditStrctrlElmntAction : MsrmntAction { }
	public class MsrmntRebarsNewRebarElmntAction : MsrmntAction { }
	public class MsrmntRebarsNewFigureAction : MsrmntAction { }
	public class MsrmntRebarsSetSideLengthsAction : MsrmntAction { }
	public class MsrmntRebarsSetShapesParamsAction : MsrmntAction { }
	public class MsrmntRebarsDeleteAction : MsrmntAction { }

	public class MsrmntRebarsNewRebarElmntActionsList : ActionsList
	{
		public MsrmntRebarsNewRebarElmntActionsList(ActionsList parent) : base(parent) { }
	}

	/// <summary>The values the structural element dialog edits.</summary>
	public class StrctrlElmnt
	{
		public string Descr { get; set; }
		public string Code { get; set; }
		public Color Color { get; set; }
		/// <summary>
		/// m is typed MsrmntRebars, so this reads the class's own description, not the layer name
		/// that the explicit IMsrmntRebars property returns.
		/// </summary>
		public void FromMsrmnt(MsrmntRebars m) { Descr = m.MSRMNTDescr; Code = m.MSRMNTCode; Color = m.MSRMNTColorClr; }
		/// <summary>A changed description renames the element's layer too.</summary>
		public void ToMsrmnt(MsrmntRebars m) {
			// The layer is renamed only when the element has a layer and the description really
			// changed; the new name comes from the layer's document. Only the object changes here,
			// so Save must follow for the row to see it.
			if(m.MSRMNTLayer != null && m.MSRMNTDescr != Descr) m.MSRMNTLayer.Name = m.MSRMNTLayer.Document.GetLayerName(Descr);
			m.MSRMNTDescr = Descr; m.MSRMNTCode = Code; m.MSRMNTColor = Color.ToArgb();
		}
	}

	internal static class RbrNotify
	{
		/// <summary>
		/// Asks the project views to refresh and marks the refresh as a Rebars one.
		/// </summary>
		public static void ProjReloaded(IProjectDomainExt proj) {
			NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.ProjReloaded, proj.ProjGID, new pncRefreshViewsInfo { IsRebars = true }));
		}
		/// <summary>A bar changed in the drawing: the tree is rebuilt, then the focused node's page shows the new data.</summary>
		public static void DataModified(IProjectDomainExt proj, vdDocument doc) {
			ProjReloaded(proj);
			NotificationsManager.SendNotification(new SheetNotificationMessage(DrawingNotificationCode.SheetDataModified, proj.ProjGID, new bririzoLib.SheetSpecNtfMsg { SheetDoc = doc }));
		}
		public static void SaveDoc(IProjectDomainExt proj, vdDocument doc, Guid sheetId) {
			// The whole sheet document is written into the project as a string. Without a document
			// or a sheet id nothing is written, so an element with no drawing still saves its
			// rows.
			if(doc != null && sheetId != Guid.Empty) proj.SetSheetDoc(sheetId, doc.SaveToString());
		}
	}

	/// <summary>A structural element: a Measurements row and its layer in the sheet document.</summary>
	public class MsrmntRebars : IMsrmntBase, IMsrmntRebars
	{
		public IProjectDomainExt Proj { get; private set; }
		public vdDocument Doc { get; private set; }
		/// <summary>
		/// Row is looked up on every access and Dt.Find skips Deleted rows, so Exists turns false
		/// as soon as the row is deleted.
		/// </summary>
		internal bool Exists { get { return Row != null; } }
		DataRow Row { get { return Dt.Find(Proj.Data.Tables["Measurements"], "MSRMNTGID", MSRMNTGID); } }

		public Guid MSRMNTGID { get; private set; }
		public Guid MSRMNTParentGID { get; set; }
		public Guid MSRMNTSHTGID { get; set; }
		public Guid MSRMNTDRNGGID { get; set; }
		public string MSRMNTDescr { get; set; }
		public string MSRMNTCode { get; set; }
		public int MSRMNTPos { get; set; }
		public int MSRMNTVisible { get; set; }
		public int MSRMNTColor { get; set; }
		public int MSRMNTType { get; set; }
		public string MSRMNTStrcrlElmntLibId { get; set; }
		public string MSRMNTLayerName { get; set; }
		/// <summary>
		/// MSRMNTColor holds the colour as an ARGB integer; this turns it back into a Color.
		/// </summary>
		public Color MSRMNTColorClr { get { return Color.FromArgb(MSRMNTColor); } }
		/// <summary>
		/// Through IMsrmntRebars the description is the layer name, which OperationModeRebars
		/// needs; the public MSRMNTDescr stays the user's text.
		/// </summary>
		string IMsrmntRebars.MSRMNTDescr { get { return MSRMNTLayerName; } }
		public vdLayer MSRMNTLayer { get; set; }
		public object MsrmntDrngOperations { get; set; }
		public MeasurementOpMode OperationMode { get; set; }

		/// <summary>Loads the element's row; its layer is the document's layer carrying its id.</summary>
		public MsrmntRebars(IProjectDomainExt proj, Guid id, vdDocument doc) {
			Proj = proj; Doc = doc; MSRMNTGID = id;
			DataRow r = Row;
			// With no row only Proj, Doc and the id are set and Exists is false; Save will then
			// create the row.
			if(r == null) return;
			MSRMNTParentGID = Dt.G(r, "MSRMNTParentGID"); MSRMNTSHTGID = Dt.G(r, "MSRMNTSHTGID"); MSRMNTDRNGGID = Dt.G(r, "MSRMNTDRNGGID");
			MSRMNTDescr = Dt.S(r, "MSRMNTDescr"); MSRMNTCode = Dt.S(r, "MSRMNTCode"); MSRMNTPos = Dt.I(r, "MSRMNTPos");
			MSRMNTVisible = Dt.I(r, "MSRMNTVisible"); MSRMNTColor = Dt.I(r, "MSRMNTColor"); MSRMNTType = Dt.I(r, "MSRMNTType");
			MSRMNTStrcrlElmntLibId = Dt.S(r, "MSRMNTStrcrlElmntLibId"); MSRMNTLayerName = Dt.S(r, "MSRMNTLayerName");
			if(doc != null) MSRMNTLayer = vdDocumentExt.GetLayerOnXProp(doc, "MSRMNTGID", id.ToString());
			// A layer found in the drawing wins over the stored name, so a layer renamed in the
			// drawing is followed.
			if(MSRMNTLayer != null) MSRMNTLayerName = MSRMNTLayer.Name;
		}

		/// <summary>A new element of the sheet (or under parentId) with a new layer named layerName.</summary>
		public MsrmntRebars(IProjectDomainExt proj, Guid sheetId, Guid parentId, vdDocument doc, int type, string layerName) {
			Proj = proj; Doc = doc; MSRMNTGID = Guid.NewGuid();
			// Without a parent the element hangs directly under its sheet, which is how the tree
			// puts top-level elements below the sheet node.
			MSRMNTSHTGID = sheetId; MSRMNTParentGID = parentId == Guid.Empty ? sheetId : parentId;
			DataRow sht = Dt.Find(proj.Data.Tables["Sheets"], "SHTGID", sheetId);
			if(sht != null) MSRMNTDRNGGID = Dt.G(sht, "SHTDRNGGID");
			MSRMNTDescr = MSRMNTLayerName = layerName; MSRMNTCode = ""; MSRMNTVisible = 1; MSRMNTType = type;
			MSRMNTColor = Color.FromArgb(255, 200, 0, 0).ToArgb();
			MSRMNTStrcrlElmntLibId = "";
			// Without a document there is no layer, and bars of this element are then not Enabled.
			if(doc == null) return;
			var lay = new vdLayer { Name = layerName, PenColor = new vdColor(MSRMNTColorClr) };
			doc.Layers.AddItem(lay);
			// These tags are what the loading constructor and Delete use to find the layer again.
			// The row itself waits until Save.
			lay.XProperties.SetValue("MSRMNTGID", MSRMNTGID.ToString());
			lay.XProperties.SetValue("MSRMNTType", type);
			MSRMNTLayer = lay;
		}

		/// <summary>Writes the row (creating it on first save), updates the layer, saves the sheet and the project.</summary>
		public void Save(MsrmntSaveParams prms) {
			DataTable t = Proj.Data.Tables["Measurements"];
			DataRow r = Row;
			if(r == null) {
				r = t.NewRow();
				r["MSRMNTGID"] = MSRMNTGID;
				// The position is one more than the highest MSRMNTPos among rows with the same
				// parent: siblings at 1 and 3 give 4, and no siblings give 1. The new row is not
				// yet in the table, so it is not counted.
				MSRMNTPos = t.Rows.Cast<DataRow>().Where(x => Dt.G(x, "MSRMNTParentGID") == MSRMNTParentGID).Select(x => Dt.I(x, "MSRMNTPos")).DefaultIfEmpty(0).Max() + 1;
				t.Rows.Add(r);
			}
			// The layer is re-tagged on every save and its current name is copied back, so the
			// row's MSRMNTLayerName follows renames made in the drawing.
			if(MSRMNTLayer != null) {
				MSRMNTLayer.PenColor = new vdColor(MSRMNTColorClr);
				MSRMNTLayer.XProperties.SetValue("MSRMNTGID", MSRMNTGID.ToString());
				MSRMNTLayer.XProperties.SetValue("MSRMNTType", MSRMNTType);
				MSRMNTLayerName = MSRMNTLayer.Name;
			}
			r["MSRMNTParentGID"] = MSRMNTParentGID; r["MSRMNTSHTGID"] = MSRMNTSHTGID; r["MSRMNTDRNGGID"] = MSRMNTDRNGGID;
			r["MSRMNTDescr"] = MSRMNTDescr ?? ""; r["MSRMNTCode"] = MSRMNTCode ?? ""; r["MSRMNTPos"] = MSRMNTPos;
			r["MSRMNTVisible"] = MSRMNTVisible; r["MSRMNTColor"] = MSRMNTColor; r["MSRMNTType"] = MSRMNTType;
			r["MSRMNTStrcrlElmntLibId"] = MSRMNTStrcrlElmntLibId ?? ""; r["MSRMNTLayerName"] = MSRMNTLayerName ?? "";
			// An undo action is registered with the layer only when the caller passed one with an
			// actions list.
			if(prms != null && prms.Action != null && prms.Action.Actions != null) prms.Action.Actions.Add(prms.Action, MSRMNTLayer, false);
			// The document goes into the project before Proj.Save, so the saved project holds the
			// current drawing.
			RbrNotify.SaveDoc(Proj, Doc, MSRMNTSHTGID);
			Proj.Save();
			if(prms != null && prms.NotifyAfterSave) RbrNotify.ProjReloaded(Proj);
		}

		/// <summary>Stores the visible flag and freezes or thaws the layer.</summary>
		public void SetVisible(bool visible) {
			MSRMNTVisible = visible ? 1 : 0;
			DataRow r = Row;
			// The flag reaches the row only if the row exists, and the project is not saved here.
			if(r != null) r["MSRMNTVisible"] = MSRMNTVisible;
			if(MSRMNTLayer != null) MSRMNTLayer.SetFrozen(!visible, true, false);
		}

		/// <summary>Ids of this element and its sub-elements.</summary>
		List<Guid> Family() {
			var ids = new List<Guid> { MSRMNTGID };
			// Only rows whose parent is this element are added: one level down, not their own
			// children.
			foreach(DataRow r in Proj.Data.Tables["Measurements"].Rows) if(Dt.G(r, "MSRMNTParentGID") == MSRMNTGID) ids.Add(Dt.G(r, "MSRMNTGID"));
			return ids;
		}

		/// <summary>Removes the element, its sub-elements, their bars, layers and figures; saves and notifies.</summary>
		public void Delete(IActionsList actionsList) {
			// The action is created before anything is removed.
			var act = ActionsList.CreateAction(typeof(MsrmntRebarsDeleteAction), new MsrmntActionParams { Info = this, ParentActionsList = actionsList });
			foreach(Guid id in Family()) {
				// Select() returns an array, so deleting rows inside the loop does not disturb the
				// enumeration.
				foreach(DataRow r in Proj.Data.Tables["RebarElmnts"].Select().Where(x => Dt.G(x, "MSRMNTGID") == id)) r.Delete();
				DataRow mr = Dt.Find(Proj.Data.Tables["Measurements"], "MSRMNTGID", id);
				if(mr != null) mr.Delete();
				vdLayer lay = Doc == null ? null : vdDocumentExt.GetLayerOnXProp(Doc, "MSRMNTGID", id.ToString());
				if(lay == null) continue;
				foreach(vdFigure f in lay.GetReferenceObjects()) f.Deleted = true;
				lay.Delete();
			}
			// AcceptChanges drops the Deleted rows from the tables for good.
			Proj.Data.AcceptChanges();
			if(Doc != null) Doc.ClearEraseItems();
			// Runs after the rows are gone, so the current bar's Exists check already sees them
			// missing.
			GlobalRebarElmnt.ForgetDeleted(Proj);
			if(act.Actions != null) act.Actions.Add(act, null, false);
			RbrNotify.SaveDoc(Proj, Doc, MSRMNTSHTGID);
			Proj.Save();
			RbrNotify.ProjReloaded(Proj);
		}

		/// <summary>Removes one bar with its figures; saves and notifies.</summary>
		public void DeleteRebarElement(Guid reId, IActionsList actionsList) {
			var act = ActionsList.CreateAction(typeof(MsrmntRebarsDeleteAction), new MsrmntActionParams { Info = this, ParentActionsList = actionsList });
			var re = new RebarElmnt(this, reId);
			// Figures of every type (0) belonging to the bar are marked deleted.
			foreach(vdFigure f in re.Figures(0)) f.Deleted = true;
			if(Doc != null) Doc.ClearEraseItems();
			DataRow r = Dt.Find(Proj.Data.Tables["RebarElmnts"], "MREId", reId);
			// Only the RebarElmnts table accepts its changes here.
			if(r != null) { r.Delete(); r.Table.AcceptChanges(); }
			GlobalRebarElmnt.ForgetDeleted(Proj);
			if(act.Actions != null) act.Actions.Add(act, null, false);
			RbrNotify.SaveDoc(Proj, Doc, MSRMNTSHTGID);
			Proj.Save();
			RbrNotify.ProjReloaded(Proj);
		}
	}
}
