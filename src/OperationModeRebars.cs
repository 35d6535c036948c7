/*
 * Runs a drawing document in a rebar-measurement mode: it hides the toolbar buttons this mode does
 * not use, wires its own handlers for the others, and turns user actions into changes to the rebar
 * elements held by the project's rebar module. Moves, rotations, mirrors, node edits and property
 * edits of figures all flow back through UpdateFig_OnAfterModify on the shared global rebar
 * object, so the stored rebar data follows the drawing. DrawingOperation puts the mode into
 * recording and, depending on the measuring method, lets the user select, draw, insert or mark
 * figures. It then assigns the result to the rebar element and restores its state in a finally
 * block. The before-modify handler prepares an undo action that the after-modify handler uses once
 * and then clears, so the two events must arrive in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using bririzoLib;
using bririzoLib.bririzoServices;
using bririzoLibrary;
using bririzoMediatorLib;
using bririzoMsrmntsBase;
using bririzoMsrmntsBaseUI;
using bririzoMsrmntsRebars;
using HostServices;
using ILVSLib;
using ILVSLib.Notifications;
using ILStandardLIB;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using bririzoDrawings;
using Activatar;

#pragma warning disable 1591

namespace quasaNex
{
	public class OperationModeRebars : OperationModeBase
	{
		//******************************************************************************************
		public override bool InMeasurement { get { return Recording; } }
		/// <summary>
		/// Property names that count as a geometric change. Each name is wrapped in semicolons so
		/// FigIsModified can match whole names with a plain substring search: ";StartPoint;" is
		/// found, but ";Point;" is not.
		/// </summary>
		string m_ModificationValidProperties{get{return ";VertexList;StartPoint;EndPoint;InsertionPoint;";}}
		//******************************************************************************************
		#region **************************** Measurement Properties ********************************
		//******************************************************************************************
		private GlobalRebarElmnt m_GlblRbr {get {return (Proj.GetProjectModule(lncModules.MsrmntRebars) as ProjectModuleRebars).GlblRbr;}}
		/// <summary>
		/// Both properties look up the project module on every access, so they always return the
		/// element that is current at that moment rather than a cached one.
		/// </summary>
		private RebarElmnt m_GlblRbrElmnt {get {return m_GlblRbr.RbrElmnt;}}
		#endregion
		/// <summary>
		/// Measuring method of the DrawingOperation in progress, and rmmNone outside one.
		/// Mouse-down sends clicks to DoSelectObject only while this is rmmSelectingFigure and
		/// recording is on.
		/// </summary>
		private RebarsMeasuringMethood m_RebarsMeasuringMethood = RebarsMeasuringMethood.rmmNone;
		/// <summary>
		/// Polyline built up by DoSelectObject from the lines and polylines the user clicks during
		/// figure selection. DrawingOperation resets it to null at its start and in its finally
		/// block.
		/// </summary>
		private vdPolyline m_SelectionPln = null;
		//******************************************************************************************
		public OperationModeRebars(DocCtrl docCtrl) : base(docCtrl) {
			Init();
		}
		//------------------------------------------------------------------------------------------
		private void Init() {
			//** visibility of buttons
			m_DocCtrl.bbiCount.Visibility = BarItemVisibility.Never;
			// Items hidden here stay hidden in this mode. The right-click popup disables only
			// items whose visibility is Always, so it leaves these Never items alone.
			m_DocCtrl.bbiLinear.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiArea.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiVolume.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiExtraMeasurement.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiEditMeasurement.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiFigData.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiEditNote.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiSplitterHor__Table.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiRebuildTable.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiDuplicate__Selection.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiDefineRegion.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiAnnotations.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiView3d.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiDrawRegions.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiEditHyperlink.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiHyperlink.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiMsrmntFigure_CopyMove.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiSplitMsrmntFigures.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiChangeDirection__Polyline.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiChangeOffsetSide__Polyline.Visibility = BarItemVisibility.Never;
			m_DocCtrl.bbiSearchText__Label.Visibility = BarItemVisibility.Never;
			//** dictionary
			Buttons.Add(m_DocCtrl.bbiAddNodeToPolyline, PopupOnFigure_ItemClick);
			// Buttons maps each item this mode owns to its handler. A null handler, as for
			// bbiRotate and bbiRebarTables, still marks the item as owned, but the loop below does
			// not subscribe it to clicks.
			Buttons.Add(m_DocCtrl.bbiDeleteNodeFromPolyline, PopupOnFigure_ItemClick);
			Buttons.Add(m_DocCtrl.bbiFigLayerNonVis, PopupOnFigure_ItemClick);
			Buttons.Add(m_DocCtrl.bbiFigLayerVisOnly, PopupOnFigure_ItemClick);
			Buttons.Add(m_DocCtrl.bbiShowAllLayers, PopupOnFigure_ItemClick);
			Buttons.Add(m_DocCtrl.bbiDrawingArc, bbiDrawingArc_ItemClick);
			Buttons.Add(m_DocCtrl.bbiMove__Selection, bbiMove__Selection_ItemClick);
			Buttons.Add(m_DocCtrl.bbiDeleteX__Selected, bbiDeleteX__Selected_ItemClick);
			Buttons.Add(m_DocCtrl.bbiRotate, null);
			// The rotate and mirror handlers belong to the document control rather than to this
			// mode.
			Buttons.Add(m_DocCtrl.bbiRotate__Selection, m_DocCtrl.bbiRotate__Selection_ItemClick);
			Buttons.Add(m_DocCtrl.bbiRotate_Anticlockwise90, m_DocCtrl.bbiRotate_90_ItemClick);
			Buttons.Add(m_DocCtrl.bbiRotate_Clockwise90, m_DocCtrl.bbiRotate_90_ItemClick);
			Buttons.Add(m_DocCtrl.bbiMirrorHorizontally, m_DocCtrl.bbiMirror_ItemClick);
			Buttons.Add(m_DocCtrl.bbiMirrorVertically, m_DocCtrl.bbiMirror_ItemClick);
			Buttons.Add(m_DocCtrl.bbiRebarTables, null);
			Buttons.Add(m_DocCtrl.bbiExportTableToXls, bbiExportTableToXls_ItemClick);
			Buttons.Add(m_DocCtrl.bbiUndo, bbiUndo_ItemClick);
			//** ..
			foreach(BarItem item in Buttons.Keys) {
				// Every owned item is put in the Assigned category. Items with a non-null handler
				// are subscribed to the document control's shared ItemClick handler, not to their
				// own handler directly; TryGetValue always succeeds for a key being iterated, so
				// only the null check filters.
				item.Category = m_DocCtrl.bmDoc.Categories["Assigned"];
				ItemClickEventHandler eh;
				if(Buttons.TryGetValue(item, out eh) && eh != null)
					item.ItemClick += m_DocCtrl.HandleOperationModeButton_ItemClick;
			}
			// The arc toggle and undo are then moved from Assigned to DrawingPolyline. The popup's
			// disabling loop skips that category.
			m_DocCtrl.bbiDrawingArc.Category = m_DocCtrl.bmDoc.Categories["DrawingPolyline"];
			m_DocCtrl.bbiUndo.Category = m_DocCtrl.bmDoc.Categories["DrawingPolyline"];
			//** events ..
			ppRightClick.BeforePopup += ppRightClick_BeforePopup;
			// The rebar-table drop-down is filled from the library whenever the item asks for its
			// data, so specs added later appear without rebuilding the mode.
			m_DocCtrl.bbiRebarTables.GetItemData += bbiRebarTables_GetItemData;
		}
		//------------------------------------------------------------------------------------------
		private void UpdateDoc(vdSelection sel) {
			// A null or empty selection causes no save, redraw or button refresh.
			if(sel == null || sel.Count == 0) return;
			// Each transformed figure is resynced with an empty property name and no action. The
			// document is then saved once, redrawn and its buttons refreshed.
			foreach(vdFigure fig in sel) m_GlblRbr.UpdateFig_OnAfterModify(Proj, fig, "", null, null, false);
			m_DocCtrl.SaveDoc();
			m_DocCtrl.DocDraw(false);
			m_DocCtrl.SetButtons();
		}
		//------------------------------------------------------------------------------------------
		protected override vdSelection MoveSelection() {
			// The base transform's selection is used here for the resync, and this override
			// returns null instead of the selection. RotateSelection, Rotate90 and Mirror follow
			// the same pattern.
			UpdateDoc(base.MoveSelection());
			return null;
		}
		//------------------------------------------------------------------------------------------
		private void bbiMove__Selection_ItemClick(object sender, ItemClickEventArgs e) {
			MoveSelection();
		}
		//------------------------------------------------------------------------------------------
		public override vdSelection RotateSelection() {
			UpdateDoc(base.RotateSelection());
			return null;
		}
		//------------------------------------------------------------------------------------------
		public override vdSelection Rotate90(bool clockwise) {
			UpdateDoc(base.Rotate90(clockwise));
			return null;
		}
		//------------------------------------------------------------------------------------------
		public override vdSelection Mirror(bool horizontally) {
			UpdateDoc(base.Mirror(horizontally));
			return null;
		}
		//------------------------------------------------------------------------------------------
		public override bool vdDoc_OnAfterModifyObject(object sender, string propertyname) {
			// While recording, the change is accepted without a resync, because DrawingOperation
			// saves the rebar element itself after assigning the figure.
			if(Recording) return true;
			if(!base.vdDoc_OnAfterModifyObject(sender, propertyname)) return false;
			vdFigure fig = sender as vdFigure;
			if(fig != null) {
				// Only registered figures (HandleId > 0) that carry an MREId and changed a listed
				// geometric property are resynced. The action prepared before the modify is passed
				// in once and then cleared, so a later edit cannot reuse it.
				if(fig.HandleId > 0 && FigIsModified(fig, propertyname)) {
					string reId = fig.GetXPropStr("MREId");
					if(!string.IsNullOrEmpty(reId)) {
						m_GlblRbr.UpdateFig_OnAfterModify(Proj, fig, propertyname, m_ActionItem, null, true);
						m_ActionItem = null;
					}
				}
			}
			return true;
		}
		//------------------------------------------------------------------------------------------
		public override bool vdDoc_OnBeforeModifyObject(object sender, string propertyname, object newvalue, ref bool cancel) {
			if(!base.vdDoc_OnBeforeModifyObject(sender, propertyname, newvalue, ref cancel)) return false;
			// Figure edits are checked only while calculation is enabled and no measurement is
			// running. DisableCalc makes nested modify events skip this block until the finally
			// re-enables it.
			if(sender is vdFigure && CalcEnabled && !InMeasurement) {
				DisableCalc();
				try {
					// Clearing the action first means an edit to a figure off a measurement layer
					// leaves no stale action for vdDoc_OnAfterModifyObject.
					m_ActionItem = null;
					var f = sender as vdFigure;
					if(f != null) {
						// An unregistered figure returns false from inside the try, and the
						// finally still re-enables calculation.
						if(!f.IsDocumentRegister) return false;
						// An edit to a figure on a locked layer is cancelled, and so is moving a
						// figure onto a locked layer through its Layer property.
						if(f.Layer.Lock) cancel = true;
						else if(ilLIB.IsEqual(propertyname, "Layer") && newvalue is vdLayer && (newvalue as vdLayer).Lock) cancel = true;	// excemption - Layer SetTo locked layer
						// For a figure on a measurement layer, an edit-figure action is created
						// from that layer's measurement id and parented to the document's action
						// list. vdDoc_OnAfterModifyObject then consumes it.
						if(f.Layer.IsMeasurementLayer()) {
							MsrmntActionState state = new MsrmntActionState(Proj, new Guid(f.Layer.MeasurementGID()), f.Document, typeof(MsrmntRebars));
							m_ActionItem = ActionsList.CreateAction(typeof(MsrmntRebarsEditFigureAction), new MsrmntActionParams { Info = state, ParentActionsList = m_DocCtrl.m_ActionsList });
						}
					}
				}
				finally { EnableCalc(); }
			}
			return true;
		}
		//------------------------------------------------------------------------------------------
		private void bbiDrawingArc_ItemClick(object sender, ItemClickEventArgs e) {
			// The toggle's Down state chooses the segment kind sent to the running polyline
			// command: arc when pressed, line otherwise.
			if(m_DocCtrl.bbiDrawingArc.Down) vdDoc.SendCommandActionString("A");	// polyline arc
			else vdDoc.SendCommandActionString("L");	// polyline line
		}
		//------------------------------------------------------------------------------------------
		public override void BaseControl_vdMouseDown(MouseEventArgs e, ref bool cancel) {
			if(vdDoc == null) return;
			// During figure selection the click is handled here and cancelled for the base. In
			// every other state the base selection handling runs.
			if(m_RebarsMeasuringMethood == RebarsMeasuringMethood.rmmSelectingFigure && InMeasurement) {
				if(!vdDoc.HandleMouseDown(e)) return;
				// The pick runs under a temporary lock-layer method that is pushed here and popped
				// right after GetFigureOnMouse. The pushed value is 1 when bit 8 of the current
				// method is set and None otherwise: a current value of 12 pushes 1, and a value of
				// 4 pushes None.
				vdDoc.ActiveLayOut.Document.LockLayerMethodStack.Push(vdDocument.LockLayerMethodEnum.None | 
					(((int)vdDoc.ActiveLayOut.Document.LockLayerMethod & 8) != 0 ? (vdDocument.LockLayerMethodEnum)1 : vdDocument.LockLayerMethodEnum.None));
				var fig = vdDoc.GetFigureOnMouse(true);
				vdDoc.ActiveLayOut.Document.LockLayerMethodStack.Pop();
				if(fig != null) DoSelectObject(fig);
				// cancel is set even when no figure was under the mouse, so a missed click is
				// still consumed.
				cancel = true;
			}
			else base.HandleSelect(e, ref cancel);
		}
		//------------------------------------------------------------------------------------------
		private void bbiExportTableToXls_ItemClick(object sender, EventArgs e) {
			// Export uses the figure captured when the popup opened, not the current mouse figure,
			// and does nothing if that figure is not a table.
			vdAlcTable tbl = m_FigureOnMouseInPopup as vdAlcTable;
			if(tbl == null) return;
			MsrmntsTables msrmntsTables = new MsrmntsTables();
			msrmntsTables.ExportToXls(Proj, tbl, "RE", null);
		}
		//------------------------------------------------------------------------------------------
		private void bbiRebarTables_GetItemData(object sender, EventArgs e) {
			// Each library spec row becomes an entry formatted as
			// "Tag=DSId;Caption=DSDescription". The tag later comes back as e.Item.Tag and is
			// passed to RebarsTableSpec.
			IEnumerable<string> items = BririzoAppServices.Lib.RebarTablesSpecs.AsEnumerable().Select(d =>string.Format("Tag={0};Caption={1}", d["DSId"].ToString(), d["DSDescription"].ToString()));
			var list = new List<string>(items);
			BarMngr.FillDropDown(m_DocCtrl.bbiRebarTables, list, bbiRebarTables_ItemClick, m_DocCtrl.bmDoc.Categories["Assigned"]);
		}
		//------------------------------------------------------------------------------------------
		private void bbiRebarTables_ItemClick(object sender, ItemClickEventArgs e) {
			// Pending global rebar data is saved before the table is built from the chosen spec,
			// and the drawing is saved after the table is added.
			m_GlblRbr.Save(false);
			RebarsTableSpec spec = new RebarsTableSpec(e.Item.Tag.ToString());
			RebarsTable tbl = new RebarsTable(Proj);
			tbl.BuildTable(vdDoc, vdDocId, spec);
			m_DocCtrl.SaveDoc();
		}
		//------------------------------------------------------------------------------------------
		private void PopupOnFigure_ItemClick(object sender, ItemClickEventArgs e) {
			// Both popup figures are taken and cleared at once, so a later click cannot act on a
			// stale figure. Node edits use the mouse figure; the layer-visibility commands use the
			// figure the base returned for the popup.
			vdFigure fig = m_FigureOnMouseInPopup; m_FigureOnMouseInPopup = null;
			vdFigure fig2 = m_FigureOnMouseInPopup2; m_FigureOnMouseInPopup2 = null;
			if(e.Item == m_DocCtrl.bbiAddNodeToPolyline) AddNodeToPolyline(fig as vdPolyline);
			else if(e.Item == m_DocCtrl.bbiDeleteNodeFromPolyline) DeleteNodeFromPolyline(fig as vdPolyline);
			else if(e.Item == m_DocCtrl.bbiFigLayerNonVis) base.HideLayer(fig2);
			else if(e.Item == m_DocCtrl.bbiFigLayerVisOnly) ShowThisLayerOnly(fig2, false);
			else if(e.Item == m_DocCtrl.bbiShowAllLayers) ShowThisLayerOnly(null, true);
		}
		//------------------------------------------------------------------------------------------
		private void ppRightClick_BeforePopup(object sender, CancelEventArgs e) {
			m_GlblRbr.Save(true);
			BarManagerCategory catPolyline = m_DocCtrl.bmDoc.Categories["DrawingPolyline"];
			// Every visible item outside DrawingPolyline is disabled first. The branches below
			// re-enable only the items that are valid for the current state and figure.
			for(int i = 0; i < ppRightClick.ItemLinks.Count; i++ ) {
				BarItem bbi = ppRightClick.ItemLinks[i].Item;
				if(bbi.Category != catPolyline && bbi.Visibility == BarItemVisibility.Always) bbi.Enabled = false;	//2011-11-09 otherwise cause errors at ppRightClick_ItemClick
			}
			// The popup's mouse figure is set again only in the non-recording branch, so while
			// recording the node and export commands receive null.
			m_FigureOnMouseInPopup = null;
			m_FigureOnMouseInPopup2 = base.GetPopupFigure();
			// The hide-layer and show-only-layer commands need a figure from the base popup
			// lookup, while show-all-layers and disable-osnaps are always offered.
			m_DocCtrl.bbiFigLayerNonVis.Enabled = m_FigureOnMouseInPopup2 != null;
			m_DocCtrl.bbiFigLayerVisOnly.Enabled = m_DocCtrl.bbiFigLayerNonVis.Enabled;
			m_DocCtrl.bbiShowAllLayers.Enabled = true;
			m_DocCtrl.bbiDisableOsnaps.Enabled = true;
			// While recording, only terminate job is added on top of the layer items and the
			// DrawingPolyline items. Otherwise undo is enabled when the action list has items and
			// no vector command is in progress.
			if(Recording) {
				m_DocCtrl.bbiTerminateJob.Enabled = true;
			}
			else {
				//** undo
				m_DocCtrl.bbiUndo.Enabled = m_DocCtrl.m_ActionsList.HasItems  && !vdDoc.InAction();	//  VectorGraphics BUG  InAction()
				//** measure edit
				var fig = m_FigureOnMouse;
				if(fig != null) {
					// Measurement editing needs an unlocked measurement layer. Node editing also
					// needs a polyline whose MREFigType parses to Rebar; text that does not parse
					// reads as 0.
					bool measureEditEnabled = fig.Layer.IsMeasurementLayer() && !fig.Layer.Lock;
					m_DocCtrl.bbiEditMeasurement.Enabled = measureEditEnabled;
					if(measureEditEnabled && fig is vdPolyline && ilLIB.ToInt(fig.GetXPropStr("MREFigType"), 0) == (int)RBRFigType.Rebar) {
						m_DocCtrl.bbiAddNodeToPolyline.Enabled = true;
						m_DocCtrl.bbiDeleteNodeFromPolyline.Enabled = true;
					}
					else if(fig is vdAlcTable && fig.Layer == vdDoc.GetLayer(SpecialLayers.MsrmntTables, true)) {
						m_DocCtrl.bbiSplitterHor__Table.Enabled = ilLIB.IsGuid(fig.GetXPropStr("RebarsTableId"));
						m_DocCtrl.bbiRebuildTable.Enabled = m_DocCtrl.bbiSplitterHor__Table.Enabled;
						m_DocCtrl.bbiExportTableToXls.Enabled = m_DocCtrl.bbiSplitterHor__Table.Enabled;
					}
					// The figure is kept whatever its type, and the handlers check their own
					// casts; export, for example, returns when the figure is not a table.
					m_FigureOnMouseInPopup = fig;
				}
			}
		}
		//------------------------------------------------------------------------------------------
		public void EditMsrmnt(MsrmntRebars msrmnt, bool isNewStrctrlElmnt) {
			if(msrmnt == null) ilLIB.ThrowExceptionSNH("Measurement should not be null");		// SNH
			// A new structural element gets a new-element action with no info, while an existing
			// one gets an edit action that carries the measurement.
			var at = isNewStrctrlElmnt ? typeof(MsrmntRebarsNewStrctrlElmntAction) : typeof(MsrmntRebarsEditStrctrlElmntAction);
			var action = ActionsList.CreateAction(at, new MsrmntActionParams { Info = isNewStrctrlElmnt ? null : msrmnt, ParentActionsList = m_DocCtrl.m_ActionsList });
			// The form edits a StrctrlElmnt copy, and the measurement receives the edited values
			// only when the user confirms with OK.
			StrctrlElmnt sElmnt = new StrctrlElmnt();
			sElmnt.FromMsrmnt(msrmnt);
			using(var frm = new StrctrlElmntFrm(this, sElmnt)) {
				if(frm.ShowDialog(ilLIB.MainForm) == DialogResult.OK) {
					sElmnt.ToMsrmnt(msrmnt);
					// The save notifies listeners, saves the measurement document and skips value
					// calculation, recording the change in the action created above.
					msrmnt.Save(new MsrmntSaveParams {NotifyAfterSave=true, SaveMeasurementDoc=true, SkipMeasurementValuesCalculation=true, Action=action});
					m_DocCtrl.DocDraw(true);
				}
				else if(isNewStrctrlElmnt) {
					//** delete temp. created layer
					msrmnt.MSRMNTLayer.Delete();
					// Cancelling a new element deletes the layer made for it and purges the erased
					// items from the document.
					vdDoc.ClearEraseItems();
				}
			}
		}
		//------------------------------------------------------------------------------------------
		/// <summary>
		/// Edit measurement for the flag provided.
		/// - load measurement of the flag's layer
		/// - open form for data entering
		/// - save measurement + create, save, notify action
		/// </summary>
		/// <param name="flag">Measurement flag (layer name)</param>
		public override bool EditMeasurement(string flag, IActionsList actionsList = null) {
			vdLayer layer = vdDoc.GetMeasurementLayer(flag);
			// A flag whose layer is not a measurement layer returns false, and nothing is loaded
			// or edited.
			if(!layer.IsMeasurementLayer()) return false;
			m_DocCtrl.SetActiveLayer(layer);
			MsrmntRebars msrmnt = MsrmntBase.LoadMeasurement(m_DocCtrl.OperationId, Proj, new Guid(layer.MeasurementGID()), MsrmntClassType.MsrmntRebars, vdDoc) as MsrmntRebars;
			// The loaded measurement is bound to this mode and to its layer before the form opens,
			// so later saves and figure work refer back here.
			msrmnt.MsrmntDrngOperations = this;
			msrmnt.MSRMNTLayer = layer;
			EditMsrmnt(msrmnt, false);
			return true;
		}
		//------------------------------------------------------------------------------------------
		private vdLayer GetLayer(IMsrmntRebars msrmnt) {
			// Layers are matched by the measurement description. An existing layer is reused as
			// is; a missing one is created with default line weight, the measurement colour, and
			// GID and type XProps.
			vdLayer layer = vdDoc.Layers.FindName(msrmnt.MSRMNTDescr);
			if(layer == null) {
				layer = new vdLayer();
				layer.Name = msrmnt.MSRMNTDescr;
				layer.SetUnRegisterDocument(vdDoc);
				layer.setDocumentDefaults();
				layer.LineWeight = VdConstLineWeight.LW_DEFAULT;
				layer.PenColor = new vdColor(msrmnt.MSRMNTColorClr);
				vdDoc.Layers.AddItem(layer);
				layer.SetXProp("MSRMNTGID", msrmnt.MSRMNTGID);
				layer.SetXProp("MSRMNTType", msrmnt.MSRMNTType);
			}
			// In both cases the layer is unfrozen and made active, so figures drawn next land on
			// it.
			layer.SetFrozen(false, false, false);
			vdDoc.ActiveLayer = layer;
			return layer;
		}
		//------------------------------------------------------------------------------------------
		public override IMsrmntBase AddMeasurement(int msrmntType, Guid msrmntSpecId, Guid msrmntParentId, string msrmntDescr="") {
			// The new rebar measurement is tied to this document's sheet, and its layer name is
			// derived from the description.
			MsrmntRebars meas = MsrmntBase.AddMeasurement(m_DocCtrl.OperationId, Proj, new Guid(m_DocCtrl.SheetGID), msrmntParentId, MsrmntClassType.MsrmntRebars, "B004", null, m_DocCtrl.vdDoc, msrmntType, m_DocCtrl.vdDoc.GetLayerName(msrmntDescr)) as MsrmntRebars;
			meas.MSRMNTStrcrlElmntLibId = msrmntSpecId.ToString();
			meas.MsrmntDrngOperations = this;
			meas.OperationMode = MeasurementOpMode.Linear;	//	to avoid setting the measurement values (MeasurementLayer.SetFigure())
			return meas;
		}
		//------------------------------------------------------------------------------------------
		public Guid AddBar(Guid msrmntId, ActionsList actionsList) {
			// After New returns the element id, the lines below work on m_GlblRbrElmnt, which is
			// the global object's current element.
			Guid reId = m_GlblRbr.New(m_DocCtrl.OperationId, Proj, msrmntId, vdDoc);
			m_GlblRbrElmnt.Msrmnt.MSRMNTLayer = GetLayer(m_GlblRbrElmnt.Msrmnt);
			var act = ActionsList.CreateAction(typeof(MsrmntRebarsNewRebarElmntAction), new MsrmntActionParams { Info = m_GlblRbrElmnt.Msrmnt, ParentActionsList = actionsList });
			m_GlblRbrElmnt.Msrmnt.Save(new MsrmntSaveParams {NotifyAfterSave = true, Action = act});
			vdDoc.IsModified(false);
			return reId;
		}
		//------------------------------------------------------------------------------------------
		public void DrawingOperation(RebarElmnt re, RebarsMeasuringMethood rebarsMeasuringMethood, ActionsList actionsList = null) {
			// The element is saved twice: once before the figure step and once after it, the
			// second time with the new-figure action.
			re.Save(true, null, true);
			// The actionsList argument becomes the action's parent when it is given; otherwise the
			// document's list is used.
			IAction act = ActionsList.CreateAction(typeof(MsrmntRebarsNewFigureAction), new MsrmntActionParams { Info = re.Msrmnt, ParentActionsList = actionsList != null ? (IActionsList)actionsList : m_DocCtrl.m_ActionsList});
			try {
				// The method must be set and recording started before the switch runs. Mouse-down
				// sends clicks to DoSelectObject only while both hold, and the popup also changes
				// its offer while recording.
				m_RebarsMeasuringMethood = rebarsMeasuringMethood;
				m_ControlTooltipInEvent = false;
				StartRecording(true);
				m_SelectionPln = null;
				Notify.SetButtons(Proj.ProjGID);
				// The return value is ignored; the call makes the measurement layer exist,
				// unfreezes it and activates it before anything is drawn.
				GetLayer(re.Msrmnt);
				switch(m_RebarsMeasuringMethood) {
					case RebarsMeasuringMethood.rmmSelectingFigure:
						vdDoc.ToolTipText = ilStandardLIB.RsrcMngr.rsrcGetMessage("SelectBar");
						// Once CmdSelect returns, the polyline built from the user's clicks is
						// assigned as the rebar figure, and it may still be null.
						vdDoc.CommandAction.CmdSelect("USER");
						re.AssignFigure(m_SelectionPln, (int)RBRFigType.Rebar, Guid.Empty);
						break;
					case RebarsMeasuringMethood.rmmDrawingLine:
						// A drawn polyline is assigned only when the command succeeds. It is read
						// as the last entity of the active layout.
						if(vdDoc.CommandAction.CmdPolyLine(null)) re.AssignFigure(vdDoc.ActiveLayOut.Entities.Last, (int)RBRFigType.Rebar, Guid.Empty);
						break;
					case RebarsMeasuringMethood.rmmLibraryFigure:
						AddRebarFromLibrary(re);
						break;
					case RebarsMeasuringMethood.rmmAllocationLength:
						vdDoc.ToolTipText = ilStandardLIB.RsrcMngr.rsrcGetMessage("GetAllocationLength");
						// The figure from GetPolylineSegmentsNo(1) is assigned with the
						// AllocationLength type rather than Rebar.
						re.AssignFigure(vdDoc.GetPolylineSegmentsNo(1), (int)RBRFigType.AllocationLength, Guid.Empty);
						break;
					case RebarsMeasuringMethood.rmmMarkBars:
						vdDoc.ToolTipText = ilStandardLIB.RsrcMngr.rsrcGetMessage("MarkBars");
						// Old marking figures are removed before the inserts placed by MarkBars
						// are attached.
						re.DeleteMarkingFigures();
						re.SetMarkingFigures(MarkBars(re));
						break;
				}
				re.Save(true, act, true);
			}
			finally {
				// The finally block runs even on exceptions. It returns tooltip control, stops
				// recording, clears the tooltip, the selection polyline and the method, and
				// refreshes the buttons.
				m_ControlTooltipInEvent = true;
				StopRecording(true);
				vdDoc.ToolTipText = "";
				m_SelectionPln = null;
				m_RebarsMeasuringMethood = RebarsMeasuringMethood.rmmNone;
				Notify.SetButtons(Proj.ProjGID);
			}
		}
		//------------------------------------------------------------------------------------------
		[SuppressMessage("Microsoft.Performance", "CA1804")]
		private List<vdInsert> MarkBars(RebarElmnt re) {
			// px and py are filled by GetBlock4Mark and passed to every insert of the mark block.
			double px = 0d, py = 0d;
			vdBlock fig = vdDoc.GetBlock4Mark(Proj, re.MREMarkingFig, re.MREMarkingFigSize, ref px, ref py, "");
			// When the marking block is not found, a message is shown and null is returned without
			// inserting anything.
			if(fig == null) { 
				ilLIB.MsgBoxRsrc("MarkingFigureNotFound", false); 
				return null; 
			}
			List<vdInsert> list = new List<vdInsert>();
			// Marks are inserted repeatedly while recording. CmdInsert returning false, for
			// example on Esc, ends the loop, and the list keeps every insert placed up to then.
			while(Recording) {
				if(!vdDoc.CommandAction.CmdInsert(fig.Name, "USER", px, py, 0d)) {	// Esc
					break;
				}
				// Each new insert is read as the last entity of the active layout. Any entity that
				// is not a vdInsert is skipped; the others get the BYLAYER line type and are
				// refreshed.
				vdInsert ins = vdDoc.ActiveLayOut.Entities[vdDoc.ActiveLayOut.Entities.Count - 1] as vdInsert;
				if(ins != null) {
					ins.LineType = vdDoc.LineTypes.FindName("BYLAYER");
					ins.UpdateEx();
					list.Add(ins);
				}
			}
			return list;
		}
		//------------------------------------------------------------------------------------------
		private bool AddRebarFromLibrary(RebarElmnt re) {
			// The dialog opens on the measurement's structural library id. Cancelling returns
			// false before any block is created.
			using(ShapeSelectFrm dlg = new ShapeSelectFrm(Proj, vdDoc, new Guid(re.Msrmnt.MSRMNTStrcrlElmntLibId), false, 0, Guid.Empty)) {
				if(dlg.ShowDialog(ilLIB.MainForm) == DialogResult.Cancel) return false;
				bool ok = false;
				vdBlock fig = null;
				try {
					//** create figure block fom the library figure
					string shpName = LibShape.LibShpInstanceLeading + Guid.NewGuid().ToString();
					fig = REShapeUtils.GetLibShapeBlock(vdDoc, dlg.LibShape.LibShpDoc, shpName, null, true);
					//** adjust text size
					fig.Entities.AdjustTexts(Math.Round(ilAppSettings.AppSettings.RebarElmntDimTextHeight * UnitsLIB.UnitToUnitCoef(BririzoAppServices.Lib.UnitAliases, "m", vdDoc.DrngUnit(Proj)), 2));
					//** update the library figure with the measurent's specific
					REShapeUtils.UpdateSideLengths(fig, dlg.LibShape.GetParams(), true);
					//** run insert command
					vdDoc.ToolTipText = ilStandardLIB.RsrcMngr.rsrcGetMessage("AddShape");
					// If the insert fails, for example on Esc, the method returns false and the
					// finally block deletes the new block, because ok is still false.
					if(!vdDoc.CommandAction.CmdInsert(fig.Name, "USER", 1d, 1d, 0d)) return false;
					// The library shape and the inserted entity are linked to the element only
					// after a successful insert.
					re.ShapeFromLib(dlg.LibShape, vdDoc.ActiveLayOut.Entities.Last);
					ok = true;
				}
				finally { if(!ok) fig.Delete(); }
				return true;
			}
		}
		//------------------------------------------------------------------------------------------
		private void DoSelectObject(object curFig) {
			// The method accepts a plain figure or a transformed one, using the latter's entity.
			// It ignores figures on measurement layers and anything other than lines and
			// polylines.
			if(!(curFig is vdFigure) && !(curFig is TransformedFigure)) return;
			var ent = curFig is vdFigure ? (curFig as vdFigure) : (curFig as TransformedFigure).Entity;
			if(ent == null || ent.Layer.IsMeasurementLayer()) return;		// don't allow measurement elements
			if(!(ent is vdLine) && !(ent is vdPolyline)) return;
			//**
			var fig = ent.Clone(vdDoc) as vdFigure;
			try {
				vdDoc.ActiveLayOut.Entities.Add(fig);
				fig.Transformby(ent.ECSMatrix.GetInvertion());
				if(curFig is TransformedFigure) fig.Transformby((curFig as TransformedFigure).ObjectToWorldMatrix);
				// The clone is joined to m_SelectionPln. A beep signals that it could not be
				// joined or that the polyline is now closed.
				if(!(fig as vdCurve).AddToPolyline(vdDoc, ref m_SelectionPln) || m_SelectionPln.Flag == VdConstPlineFlag.PlFlagCLOSE) System.Media.SystemSounds.Beep.Play();
			}
			finally {
				// The temporary clone is deleted and purged in every case. Only the accumulated
				// polyline stays, placed on the active layer with ByLayer colour.
				if(fig != null) {
					fig.Delete();
					vdDoc.ClearEraseItems();
				}
				if(m_SelectionPln != null) {
					m_SelectionPln.Layer = vdDoc.ActiveLayer;
					m_SelectionPln.PenColor.ByLayer = true;
					m_SelectionPln.UpdateEx();
				}
			}
		}
		//------------------------------------------------------------------------------------------
		public override void EnableButtons(DrawingOperationMode dom, bool enable) {
			// Delete, move and rotate stay enabled only if they were already enabled and some
			// grips exist; with no grips, all three are turned off.
			bool hasGrips = vdDoc.GetGripsCollection(false).Count > 0;
			m_DocCtrl.bbiDeleteX__Selected.Enabled = m_DocCtrl.bbiDeleteX__Selected.Enabled && hasGrips;
			m_DocCtrl.bbiMove__Selection.Enabled = m_DocCtrl.bbiMove__Selection.Enabled && hasGrips;
			m_DocCtrl.bbiRotate.Enabled = m_DocCtrl.bbiRotate.Enabled && hasGrips;
		}
		//------------------------------------------------------------------------------------------
		protected override bool SelectFigure(vdSelection gripEntities, vdFigure fig) {
			// In dev mode the main drawing is selected the way the base selects it.
			if(fig == vdDoc.MainDrawing() && ilLIB.DevMode) return base.SelectFigure(gripEntities, fig);
			string reId = fig.GetXPropStr("MREId");
			string tblId = fig.GetXPropStr("RebarsTableId");
			// Only rebar figures (MREId) and rebar tables (RebarsTableId) can be selected; any
			// other figure returns false.
			if(string.IsNullOrEmpty(reId) && string.IsNullOrEmpty(tblId)) return false;
			// Selecting a table clears the existing grips, so a table is always selected alone. A
			// rebar figure is refused when the grips already hold a figure from another rebar
			// element, compared by MREId without regard to case.
			if(string.IsNullOrEmpty(reId)) vdDoc.ClearAllGrips(gripEntities);
			else {
				//** the olready selected element is from a different measurement
				if(gripEntities.Count > 0 && string.Compare(gripEntities[0].GetXPropStr("MREId"), reId, true) != 0) return false;
				//** get complex figure main part
				string tmp = MsrmntXProps.GetMsrmntXPropStr(fig, MsrmntXPropsEnum.ComplexFigureChildId, null);
				// A child of a complex figure is swapped for its main part, looked up by id on the
				// same layer. An id that does not parse reads as 0, and a missing main part stops
				// the selection.
				if(!string.IsNullOrEmpty(tmp)) {
					fig = fig.Layer.GetFigByLrFigId(ilLIB.ToULong(tmp, 0ul));
					if(fig == null) return false;
				}
			}
			if(!base.SelectFigure(gripEntities, fig)) return false;
			//** send notification
			if(!string.IsNullOrEmpty(reId) && gripEntities.Count == 1) NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.FocusToNode, Proj.ProjGID, new pncFocusNodeInfo { FocusToNodeId = new Guid(reId) }));
			return true;
		}
		//------------------------------------------------------------------------------------------
		public override Guid GetFigureFocusId(vdFigure fig) {
			// A figure that is not on a measurement layer gives Guid.Empty. A measurement figure
			// gives its MREId, or its layer's measurement id when the MREId is empty.
			if(fig == null || !fig.Layer.IsMeasurementLayer()) return Guid.Empty;
			Guid r = ilLIB.GetGuid(fig.GetXPropStr("MREId"));
			return r == Guid.Empty ? ilLIB.GetGuid(fig.Layer.MeasurementGID()) : r;
		}
		//------------------------------------------------------------------------------------------
		protected override void UpdateFigureOnNodeChange(vdPolyline pl, int nodeNo, bool isAdd) {
			// Adding or deleting a node resyncs the whole polyline with the rebar module, so the
			// node number and the add flag do not change the result.
			m_GlblRbr.UpdateFig_OnAfterModify(Proj, pl, "", null, null, false);
		}
		//------------------------------------------------------------------------------------------
		private void DeleteBlocksOfTableImages(string tblId) {
			if(string.IsNullOrEmpty(tblId)) return;
			List<vdBlock> blocks = new List<vdBlock>();
			// Matching blocks are collected first and marked deleted afterwards, so the Blocks
			// collection is not changed while it is being enumerated.
			foreach(vdBlock blk in vdDoc.Blocks) if(blk.Name.IndexOf(tblId)>0) blocks.Add(blk);
			foreach(vdBlock blk in blocks) blk.Deleted = true;
			vdDoc.ClearEraseItems();
		}
		//------------------------------------------------------------------------------------------
		public override void DeleteFigure(vdFigure fig, IActionsList actionsList) {
			// The layer is read before the figure is marked deleted and is then recorded with the
			// delete action.
			vdLayer lay = fig.Layer;
			IAction act = ActionsList.CreateAction(typeof(DrngDeleteFigureAction), new DrngActionParams { ParentActionsList = actionsList, Proj = Proj, Fig = fig, DocId = new Guid(m_DocCtrl.SheetGID) });
			fig.ShowGrips = false;
			fig.Deleted = true;
			// Deleting a rebar table also removes the image blocks whose names contain that
			// table's id.
			if(fig is vdAlcTable) DeleteBlocksOfTableImages(fig.GetXPropStr("RebarsTableId"));
			act.Actions.Add(act, lay, false);
		}
		//------------------------------------------------------------------------------------------
		public override void DeleteMsrmntFigures(KeyValuePair<vdLayer, List<vdFigure>> msrmntFigs, IActionsList actionsList) {
			//** all the measurement figures are identical (grouges)
			MsrmntRebars msrmnt = MsrmntBase.GetMeasurement(Proj, msrmntFigs.Key, m_DocCtrl.OperationId) as MsrmntRebars;
			// Each figure with a positive MREFigType and an MREId is deleted through a RebarElmnt
			// built for that id. A type of 0, including unparsable text, or an empty id skips the
			// figure.
			foreach(vdFigure fig in msrmntFigs.Value) {
				int t = ilLIB.ToInt(fig.GetXPropStr("MREFigType"), 0);
				if(t>0) {
					string figId = fig.GetXPropStr("MREId");
					if(!string.IsNullOrEmpty(figId)) {
						RebarElmnt re = new RebarElmnt(msrmnt, new Guid(figId));
						re.DeleteFigure(fig, t, actionsList);
					}
				}
			}
		}

		//******************************************************************************************
		private void bbiDeleteX__Selected_ItemClick(object sender, ItemClickEventArgs e) {
			DeleteSelection();
		}
		//------------------------------------------------------------------------------------------
		public override bool FigIsModified(vdFigure fig, string propertyName) {
			// The match is case-insensitive and on whole names only: "vertexlist" returns true,
			// but "Vertex" returns false.
			return m_ModificationValidProperties.IndexOf(";" + propertyName + ";", StringComparison.InvariantCultureIgnoreCase) >= 0;
		}
		//------------------------------------------------------------------------------------------
		public override void HandleUndo(IUndoInfo undoInfo) {
			// Pending global rebar data is saved before the undo. The base then receives an undo
			// info naming the current rebar element, or Guid.Empty when there is none, in place of
			// the undoInfo passed in.
			m_GlblRbr.Save(true);
			base.HandleUndo(new RebarsUndoInfo { REId = m_GlblRbrElmnt == null ? Guid.Empty : m_GlblRbrElmnt.MREId });
		}
	}
}
