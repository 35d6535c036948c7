/*
 * Hosts one sheet's drawing document in a canvas. It loads the document from the project, applies
 * the stored measurement visibility, creates the sheet's undo list and builds every bar item, then
 * hands command behaviour to OperationModeRebars, whose Buttons map items to handlers. Document
 * events go to the mode. Changes made outside a command trigger one deferred save. Undo, deletion,
 * duplication and visibility changes go through ActionsList and the measurement classes, followed
 * by saving, redrawing and refreshing the items. The control is a document-class notification
 * client in the project's group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using bririzoLib;
using bririzoMsrmntsBase;
using bririzoMsrmntsRebars;
using HostServices;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using Licensing;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsBaseUI
{
	/// <summary>The drawing of one sheet: canvas, tool bar, right-click menu, actions list; the operation mode does the work.</summary>
	public class DocCtrl : UserControl, IDocMsrmnts2dCtrl, INotificationClient
	{
		public BarManager bmDoc;
		public PopupMenu ppRightClick;
		public BarButtonItem bbiCount, bbiLinear, bbiArea, bbiVolume, bbiExtraMeasurement, bbiEditMeasurement, bbiFigData, bbiEditNote, bbiSplitterHor__Table,
			bbiRebuildTable, bbiDuplicate__Selection, bbiDefineRegion, bbiAnnotations, bbiView3d, bbiDrawRegions, bbiEditHyperlink, bbiHyperlink,
			bbiMsrmntFigure_CopyMove, bbiSplitMsrmntFigures, bbiChangeDirection__Polyline, bbiChangeOffsetSide__Polyline, bbiSearchText__Label,
			bbiAddNodeToPolyline, bbiDeleteNodeFromPolyline, bbiFigLayerNonVis, bbiFigLayerVisOnly, bbiShowAllLayers, bbiDrawingArc, bbiMove__Selection,
			bbiDeleteX__Selected, bbiRotate__Selection, bbiRotate_Anticlockwise90, bbiRotate_Clockwise90, bbiMirrorHorizontally, bbiMirrorVertically,
			bbiExportTableToXls, bbiUndo, bbiDisableOsnaps, bbiTerminateJob;
		public BarSubItem bbiRotate, bbiRebarTables;
		public ActionsList m_ActionsList;
		readonly VectorDraw.Professional.Control.vdCanvas m_Canvas;
		bool m_SavePending;

		public DocCtrl(IProjectDomainExt proj, Guid sheetId, Guid operationId)
		{
			Proj = proj;
			SheetGID = sheetId.ToString();
			OperationId = operationId;
			vdDoc = new vdDocument();
			string xml = proj.GetSheetDoc(sheetId);
			// A null or empty stored document leaves a new, blank document.
			if(!string.IsNullOrEmpty(xml)) vdDoc.LoadFromString(xml);
			vdDoc.SetSheetGID(SheetGID, proj);
			// Visibility is applied before the canvas is given the document.
			ApplyMeasurementsVisibility();
			m_ActionsList = new ActionsList(proj, vdDoc, sheetId);

			m_Canvas = new VectorDraw.Professional.Control.vdCanvas { Dock = DockStyle.Fill, Document = vdDoc };
			Controls.Add(m_Canvas);
			bmDoc = new BarManager();
			ppRightClick = new PopupMenu { Manager = bmDoc, Name = "ppRightClick" };
			// The items are created before the mode, so the mode receives this control with every
			// item already existing.
			CreateItems();
			OperationMode = new quasaNex.OperationModeRebars(this);
			// BuildBars reads OperationMode.Buttons, so it runs only once the mode is set.
			BuildBars();

			vdDoc.vdMouseDown += vdDoc_vdMouseDown;
			vdDoc.OnBeforeModifyObject += vdDoc_OnBeforeModifyObject;
			vdDoc.OnAfterModifyObject += vdDoc_OnAfterModifyObject;
			m_Canvas.MouseDown += Canvas_MouseDown;
			// The refresh after the popup closes is posted to the message queue rather than run
			// inside the Closed event.
			ppRightClick.Menu.Closed += (s, e) => BeginInvokeIfCreated(SetButtons);
			SetButtons();
			NotificationsManager.AddNotificationClient(this);
		}

		public Guid NtfctnClientId { get { return OperationId; } }
		public Guid NtfctnGroupId { get { return Proj.ProjGID; } }
		public NotificationClientClass NtfctnClass { get { return NotificationClientClass.eCLDocument; } }
		/// <summary>Project data changed or buttons requested: the items follow (e.g. Undo).</summary>
		public bool HandleNotification(INotificationMessage message)
		{
			var m = message as ProjectViewNotificationMessage;
			// Only SetButtons and ProjReloaded messages for this sheet's project refresh the
			// items.
			if(m != null && m.ProjId == Proj.ProjGID && (m.Code == ProjectViewNotificationCode.SetButtons || m.Code == ProjectViewNotificationCode.ProjReloaded)) SetButtons();
			return true;
		}

		public IProjectDomainExt Proj { get; private set; }
		public Guid OperationId { get; private set; }
		public string SheetGID { get; private set; }
		public vdDocument vdDoc { get; private set; }
		public OperationModeBase OperationMode { get; private set; }

		#region items
		BarButtonItem NewItem(string name, ItemClickEventHandler click = null, bool visible = true)
		{
			// Ids follow the item count, so items and sub items share one sequence 1, 2, 3… in
			// creation order.
			var item = new BarButtonItem { Name = name, Id = bmDoc.Items.Count + 1, Caption = ilUIUtils.CaptionOf(name) };
			if(!visible) item.Visibility = BarItemVisibility.Never;
			if(click != null) item.ItemClick += click;
			bmDoc.Items.Add(item);
			return item;
		}
		BarSubItem NewSubItem(string name)
		{
			var item = new BarSubItem { Name = name, Id = bmDoc.Items.Count + 1, Caption = ilUIUtils.CaptionOf(name) };
			bmDoc.Items.Add(item);
			return item;
		}
		/// <summary>The items of every operation mode; those of other modes are hidden by the mode in use.</summary>
		void CreateItems()
		{
			bbiCount = NewItem("bbiCount"); bbiLinear = NewItem("bbiLinear"); bbiArea = NewItem("bbiArea"); bbiVolume = NewItem("bbiVolume");
			// bbiEditMeasurement starts hidden but is still placed in the right-click menu by
			// BuildBars, and so is bbiDisableOsnaps.
			bbiExtraMeasurement = NewItem("bbiExtraMeasurement"); bbiEditMeasurement = NewItem("bbiEditMeasurement", null, false); bbiFigData = NewItem("bbiFigData");
			bbiEditNote = NewItem("bbiEditNote"); bbiSplitterHor__Table = NewItem("bbiSplitterHor__Table"); bbiRebuildTable = NewItem("bbiRebuildTable");
			bbiDuplicate__Selection = NewItem("bbiDuplicate__Selection"); bbiDefineRegion = NewItem("bbiDefineRegion"); bbiAnnotations = NewItem("bbiAnnotations");
			bbiView3d = NewItem("bbiView3d"); bbiDrawRegions = NewItem("bbiDrawRegions"); bbiEditHyperlink = NewItem("bbiEditHyperlink"); bbiHyperlink = NewItem("bbiHyperlink");
			bbiMsrmntFigure_CopyMove = NewItem("bbiMsrmntFigure_CopyMove"); bbiSplitMsrmntFigures = NewItem("bbiSplitMsrmntFigures");
			bbiChangeDirection__Polyline = NewItem("bbiChangeDirection__Polyline"); bbiChangeOffsetSide__Polyline = NewItem("bbiChangeOffsetSide__Polyline");
			bbiSearchText__Label = NewItem("bbiSearchText__Label");

			bbiAddNodeToPolyline = NewItem("bbiAddNodeToPolyline"); bbiDeleteNodeFromPolyline = NewItem("bbiDeleteNodeFromPolyline");
			bbiFigLayerNonVis = NewItem("bbiFigLayerNonVis"); bbiFigLayerVisOnly = NewItem("bbiFigLayerVisOnly"); bbiShowAllLayers = NewItem("bbiShowAllLayers");
			// As a check button, its Down state is reset by SetButtons whenever no command
			// records.
			bbiDrawingArc = NewItem("bbiDrawingArc"); bbiDrawingArc.ButtonStyle = BarButtonStyle.Check;
			bbiMove__Selection = NewItem("bbiMove__Selection"); bbiDeleteX__Selected = NewItem("bbiDeleteX__Selected");
			bbiRotate = NewSubItem("bbiRotate");
			bbiRotate__Selection = NewItem("bbiRotate__Selection"); bbiRotate_Anticlockwise90 = NewItem("bbiRotate_Anticlockwise90");
			bbiRotate_Clockwise90 = NewItem("bbiRotate_Clockwise90"); bbiMirrorHorizontally = NewItem("bbiMirrorHorizontally"); bbiMirrorVertically = NewItem("bbiMirrorVertically");
			bbiRebarTables = NewSubItem("bbiRebarTables");
			bbiExportTableToXls = NewItem("bbiExportTableToXls"); bbiUndo = NewItem("bbiUndo");
			bbiDisableOsnaps = NewItem("bbiDisableOsnaps", null, false);
			// Escape is queued only while the document is in a command; otherwise the click does
			// nothing.
			bbiTerminateJob = NewItem("bbiTerminateJob", (s, e) => { if(vdDoc.InAction) vdDoc.Input.EnqueueEscape(); });
			foreach(BarItem i in new BarItem[] { bbiRotate__Selection, bbiRotate_Anticlockwise90, bbiRotate_Clockwise90, bbiMirrorHorizontally, bbiMirrorVertically })
				bbiRotate.AddItem(i).BeginGroup = i == bbiMirrorHorizontally;
		}
		/// <summary>Tool bar of the drawing commands; the right-click menu from the mode's items.</summary>
		void BuildBars()
		{
			var bar = new Bar { BarName = "Tools", Text = "Tools" };
			bmDoc.Bars.Add(bar);
			foreach(BarItem i in new BarItem[] { bbiDrawingArc, bbiMove__Selection, bbiRotate, bbiDeleteX__Selected, bbiRebarTables, bbiShowAllLayers, bbiUndo })
				bar.AddItem(i).BeginGroup = i == bbiMove__Selection || i == bbiRebarTables || i == bbiUndo;
			var groups = new HashSet<BarItem> { bbiFigLayerNonVis, bbiDrawingArc, bbiRebarTables, bbiUndo };
			foreach(BarItem i in OperationMode.Buttons.Keys)
				if(!bbiRotate.ItemLinks.Any(l => l.Item == i)) ppRightClick.AddItem(i).BeginGroup = groups.Contains(i);
			ppRightClick.AddItem(bbiEditMeasurement);
			ppRightClick.AddItem(bbiDisableOsnaps);
			ppRightClick.AddItem(bbiTerminateJob).BeginGroup = true;
			bmDoc.Form = this;
		}

		/// <summary>Enables the items for the state: while a command runs only its own; otherwise the mode narrows them.</summary>
		public void SetButtons()
		{
			if(OperationMode == null) return;
			bool rec = OperationMode.Recording;
			BarManagerCategory catPl = bmDoc.Categories["DrawingPolyline"];
			// While a command records, only items in the DrawingPolyline category stay enabled;
			// the lines below then set the special items.
			foreach(BarItem item in bmDoc.Items) item.Enabled = !rec || item.Category == catPl;
			// Undo needs an idle mode and at least one action in the sheet's list.
			bbiUndo.Enabled = !rec && m_ActionsList.HasItems;
			bbiDrawingArc.Enabled = rec;
			if(!rec) bbiDrawingArc.Down = false;
			bbiTerminateJob.Enabled = rec;
			// The mode narrows the items further only when idle.
			if(!rec) OperationMode.EnableButtons(DrawingOperationMode.Insertion, true);
		}
		public void HandleOperationModeButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			ItemClickEventHandler h;
			// An item that is not in the mode's map, or that has a null handler, does nothing.
			if(OperationMode.Buttons.TryGetValue(e.Item, out h) && h != null) h(sender, e);
		}
		public void bbiRotate__Selection_ItemClick(object sender, ItemClickEventArgs e) { OperationMode.RotateSelection(); }
		/// <summary>
		/// The clockwise item turns clockwise; the other item wired here turns anticlockwise.
		/// </summary>
		public void bbiRotate_90_ItemClick(object sender, ItemClickEventArgs e) { OperationMode.Rotate90(e.Item == bbiRotate_Clockwise90); }
		public void bbiMirror_ItemClick(object sender, ItemClickEventArgs e) { OperationMode.Mirror(e.Item == bbiMirrorHorizontally); }
		#endregion

		#region events
		void vdDoc_vdMouseDown(MouseEventArgs e, ref bool cancel) { OperationMode.BaseControl_vdMouseDown(e, ref cancel); }
		void vdDoc_OnBeforeModifyObject(object sender, string propertyname, object newvalue, ref bool cancel)
		{
			OperationMode.vdDoc_OnBeforeModifyObject(sender, propertyname, newvalue, ref cancel);
		}
		/// <summary>A figure changed outside a command (grips): the sheet is saved once the changes are done.</summary>
		void vdDoc_OnAfterModifyObject(object sender, string propertyname)
		{
			OperationMode.vdDoc_OnAfterModifyObject(sender, propertyname);
			// No save happens here during a command, and while a save is queued further changes
			// add none.
			if(OperationMode.Recording || m_SavePending) return;
			m_SavePending = true;
			// A burst of grip edits thus ends in one posted save, and SaveDoc clears the flag.
			BeginInvokeIfCreated(() => { if(m_SavePending) SaveDoc(); });
		}
		void Canvas_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Right || vdDoc.InAction) return;
			// The world point is stored before the popup opens, so the chosen item can act at the
			// clicked spot.
			OperationMode.SetPopupPoint(m_Canvas.ScreenToWorld(e.Location));
			ppRightClick.ShowPopup(m_Canvas.PointToScreen(e.Location));
		}
		void BeginInvokeIfCreated(Action a)
		{
			// Before the window handle exists there is no message loop to post to, so the action
			// runs at once.
			if(IsHandleCreated) BeginInvoke(a); else a();
		}
		#endregion

		#region document
		/// <summary>Freezes the layers of the measurements the project keeps hidden.</summary>
		void ApplyMeasurementsVisibility()
		{
			DataTable t = Proj.Data.Tables["Measurements"];
			foreach(vdLayer l in vdDoc.Layers)
			{
				if(!l.IsMeasurementLayer()) continue;
				// Rows are matched by MSRMNTGID case-insensitively, skipping deleted rows; a layer
				// with no row is left as loaded.
				DataRow r = t.Rows.Cast<DataRow>().FirstOrDefault(x => x.RowState != DataRowState.Deleted && x["MSRMNTGID"].ToString().Equals(l.MeasurementGID(), StringComparison.OrdinalIgnoreCase));
				// MSRMNTVisible 0 freezes the layer.
				if(r != null) l.SetFrozen(ilLIB.ToInt(r["MSRMNTVisible"], 1) == 0, false, false);
			}
		}
		public void SaveDoc()
		{
			// The flag is cleared first, so a save still queued finds nothing to do.
			m_SavePending = false;
			Proj.SetSheetDoc(new Guid(SheetGID), vdDoc.SaveToString());
			Proj.Save();
		}
		/// <summary>Repaints the drawing; regen also fits it to the window.</summary>
		public void DocDraw(bool regen)
		{
			if(regen) m_Canvas.ZoomExtents();
			vdDoc.Redraw();
		}
		public void SetActiveLayer(vdLayer layer)
		{
			if(layer != null) vdDoc.ActiveLayer = layer;
		}
		public void HighlightFigure(ulong figId, bool highlight)
		{
			// Only entities of the active layout are searched; an unknown id changes nothing.
			vdFigure f = vdDoc.ActiveLayOut.Entities.FirstOrDefault(x => x.Id == figId);
			if(f == null) return;
			f.Highlight = highlight;
			vdDoc.Redraw();
		}
		public void Undo()
		{
			// Undo is ignored while a command records or when the list is empty.
			if(OperationMode.Recording || !m_ActionsList.HasItems) return;
			// The grip selection is cleared before the snapshot replaces the document's contents.
			vdDoc.ClearAllGrips(vdDoc.GripSelection);
			IUndoInfo info = m_ActionsList.Undo();
			// The mode receives the undo info restored with the snapshot, which carries the rebar
			// element id.
			OperationMode.HandleUndo(info);
			DocDraw(false);
			SetButtons();
		}
		#endregion

		#region measurements
		internal void NotifyVisibility(string idToken, bool visible)
		{
			// The message text reads, for example, "MSRMNTGID=<id>;IsVisible=1".
			NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.SetMsrmntVisibilityRequest, Proj.ProjGID,
				idToken + ";IsVisible=" + (visible ? "1" : "0")));
		}
		/// <summary>Shows or hides a layer; a measurement's layer through its measurement (stored), telling the tree when notify.</summary>
		internal void SetLayerVisible(vdLayer layer, bool visible, bool notify)
		{
			MsrmntRebars m = layer.IsMeasurementLayer() ? MsrmntBase.GetMeasurement(Proj, layer, OperationId) as MsrmntRebars : null;
			// A layer that is not a measurement's is frozen directly; a measurement's layer goes
			// through its measurement, which stores the visibility.
			if(m == null) layer.SetFrozen(!visible, false, false);
			else
			{
				m.MSRMNTLayer = layer;
				m.SetVisible(visible);
				if(notify) NotifyVisibility("MSRMNTGID=" + layer.MeasurementGID(), visible);
			}
			// Figures on a layer being hidden lose their grips.
			if(!visible) foreach(vdFigure f in vdDoc.GripSelection.Where(f => f.Layer == layer).ToList()) f.ShowGrips = false;
		}
		/// <summary>Shows or hides the measurement's layer, telling the tree; false when the sheet has no such layer.</summary>
		public bool SetLayerVisibility(string msrmntGId, bool visible)
		{
			// The layer is found by its MSRMNTGID extended property.
			vdLayer layer = vdDocumentExt.GetLayerOnXProp(vdDoc, "MSRMNTGID", msrmntGId);
			if(layer == null) return false;
			SetLayerVisible(layer, visible, true);
			SaveDoc();
			DocDraw(false);
			return true;
		}
		public void ShowMeasurements(string msrmntGId) { SetLayerVisibility(msrmntGId, true); }
		/// <summary>Deletes the structural element after the user confirms the question msgKey.</summary>
		public bool DeleteMeasurement(Guid msrmntId, string msgKey)
		{
			// Nothing is deleted during a command; msgKey is a resource key for the question
			// shown.
			if(OperationMode.Recording) return false;
			if(XtraMessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc(msgKey), ilStandardLIB.RsrcMngr.GetStrRsrc("ConfirmDelete"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return false;
			var m = MsrmntBase.LoadMeasurement(OperationId, Proj, msrmntId, MsrmntClassType.MsrmntRebars, vdDoc) as MsrmntRebars;
			if(m == null) return false;
			vdDoc.ClearAllGrips(vdDoc.GripSelection);
			// The measurement is deleted with the sheet's actions list passed along.
			m.Delete(m_ActionsList);
			DocDraw(false);
			SetButtons();
			return true;
		}
		/// <summary>Copies the structural element with its bars and their figures onto a new layer (needs the CopyMsrmnt licence feature).</summary>
		public void DuplicateMsrmnt(Guid msrmntId)
		{
			if(!LicenseController.FeatureSupported(LicenseController.CopyMsrmnt)) { ilLIB.MsgBoxRsrc("FeatureNotLicensed"); return; }
			var src = MsrmntBase.LoadMeasurement(OperationId, Proj, msrmntId, MsrmntClassType.MsrmntRebars, vdDoc) as MsrmntRebars;
			if(src == null || OperationMode.Recording) return;
			// The action is created before anything is copied, so its snapshot holds the state
			// without the duplicate.
			var act = ActionsList.CreateAction(typeof(MsrmntRebarsNewStrctrlElmntAction), new MsrmntActionParams { ParentActionsList = m_ActionsList });
			var m = (MsrmntRebars)OperationMode.AddMeasurement(src.MSRMNTType, ilLIB.GetGuid(src.MSRMNTStrcrlElmntLibId), src.MSRMNTParentGID, src.MSRMNTDescr);
			m.MSRMNTCode = src.MSRMNTCode; m.MSRMNTColor = src.MSRMNTColor;
			DataTable t = Proj.Data.Tables["RebarElmnts"];
			// Each bar row of the source is copied with a new MREId and pointed at the new
			// measurement.
			foreach(DataRow r in t.Select().Where(x => ilLIB.o2g(x["MSRMNTGID"]) == msrmntId))
			{
				DataRow c = t.NewRow();
				c.ItemArray = r.ItemArray; c["MREId"] = Guid.NewGuid(); c["MSRMNTGID"] = m.MSRMNTGID;
				t.Rows.Add(c);
				if(src.MSRMNTLayer != null)
					foreach(vdFigure f in src.MSRMNTLayer.GetReferenceObjects().Where(f => f.GetXPropStr("MREId").Equals(r["MREId"].ToString(), StringComparison.OrdinalIgnoreCase)))
					{
						var copy = (vdFigure)f.Clone(vdDoc);
						copy.Layer = m.MSRMNTLayer;
						copy.SetXProp("MREId", c["MREId"].ToString());
						vdDoc.ActiveLayOut.Entities.Add(copy);
					}
			}
			// Saving receives the action created above and notifies after the save.
			m.Save(new MsrmntSaveParams { NotifyAfterSave = true, Action = act });
			DocDraw(false);
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				NotificationsManager.RemoveNotificationClient(this);
				// The document's handlers are removed along with the notification registration.
				vdDoc.vdMouseDown -= vdDoc_vdMouseDown;
				vdDoc.OnBeforeModifyObject -= vdDoc_OnBeforeModifyObject;
				vdDoc.OnAfterModifyObject -= vdDoc_OnAfterModifyObject;
				ppRightClick.Dispose();
				bmDoc.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
