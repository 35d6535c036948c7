using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using bririzoLib;
using bririzoMsrmntsBase;
using bririzoMsrmntsRebars;
using HostServices;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsBaseUI
{
	/// <summary>What the drawing of one sheet does with the user's input: selection, edits of the selection, layers, undo.</summary>
	public abstract class OperationModeBase
	{
		protected DocCtrl m_DocCtrl;
		protected IAction m_ActionItem;
		protected vdFigure m_FigureOnMouseInPopup, m_FigureOnMouseInPopup2, m_FigureOnMouse;
		protected bool m_ControlTooltipInEvent = true;
		int m_CalcDisabled;
		gPoint m_PopupPoint;

		protected OperationModeBase(DocCtrl docCtrl) { m_DocCtrl = docCtrl; }

		public DocCtrl DocCtrl { get { return m_DocCtrl; } }
		public IProjectDomainExt Proj { get { return m_DocCtrl.Proj; } }
		public vdDocument vdDoc { get { return m_DocCtrl.vdDoc; } }
		public Guid vdDocId { get { return new Guid(m_DocCtrl.SheetGID); } }
		public PopupMenu ppRightClick { get { return m_DocCtrl.ppRightClick; } }
		/// <summary>The mode's items and their handlers (null: the item has no click of its own).</summary>
		public Dictionary<BarItem, ItemClickEventHandler> Buttons { get; } = new Dictionary<BarItem, ItemClickEventHandler>();

		/// <summary>True while a command of the mode asks the user for input.</summary>
		public bool Recording { get; private set; }
		public abstract bool InMeasurement { get; }
		public void StartRecording(bool setButtons) { Recording = true; if(setButtons) m_DocCtrl.SetButtons(); }
		/// <summary>Ends a command; the views show the sheet's data it may have changed.</summary>
		public void StopRecording(bool setButtons)
		{
			Recording = false;
			if(setButtons) m_DocCtrl.SetButtons();
			NotificationsManager.SendNotification(new SheetNotificationMessage(DrawingNotificationCode.SheetDataModified, Proj.ProjGID, new SheetSpecNtfMsg { SheetDoc = vdDoc }));
		}

		public bool CalcEnabled { get { return m_CalcDisabled == 0; } }
		public void DisableCalc() { m_CalcDisabled++; }
		public void EnableCalc() { if(m_CalcDisabled > 0) m_CalcDisabled--; }

		#region mouse and selection
		public abstract void BaseControl_vdMouseDown(MouseEventArgs e, ref bool cancel);

		/// <summary>A click selects the figure under the mouse (Ctrl/Shift add to or remove from the selection); elsewhere it clears the selection.</summary>
		protected void HandleSelect(MouseEventArgs e, ref bool cancel)
		{
			if(e.Button != MouseButtons.Left || Recording || vdDoc.InAction) return;
			vdFigure fig = FigureOf(vdDoc.GetFigureOnMouse(false));
			bool add = (Control.ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
			if(!add || fig == null) vdDoc.ClearAllGrips(vdDoc.GripSelection);
			if(fig != null)
			{
				if(add && fig.ShowGrips) fig.ShowGrips = false;
				else SelectFigure(vdDoc.GripSelection, fig);
			}
			cancel = true;
			m_DocCtrl.SetButtons();
			vdDoc.Redraw();
		}
		/// <summary>Adds fig to the grip selection unless it is deleted, locked or already in it.</summary>
		protected virtual bool SelectFigure(vdSelection gripEntities, vdFigure fig)
		{
			if(fig == null || fig.Deleted || (fig.Layer != null && fig.Layer.Lock) || gripEntities.Contains(fig)) return false;
			gripEntities.Add(fig);
			return true;
		}
		static vdFigure FigureOf(object o) { return o is TransformedFigure ? ((TransformedFigure)o).Entity : o as vdFigure; }

		/// <summary>Remembers where the popup menu was asked for and the figure there.</summary>
		internal void SetPopupPoint(gPoint p)
		{
			m_PopupPoint = p;
			m_FigureOnMouse = GetPopupFigure();
		}
		public vdFigure GetPopupFigure()
		{
			if(m_PopupPoint == null) return null;
			vdDoc.CursorPos = m_PopupPoint;
			return FigureOf(vdDoc.GetFigureOnMouse(true));
		}
		public abstract Guid GetFigureFocusId(vdFigure fig);
		public abstract void EnableButtons(DrawingOperationMode dom, bool enable);
		#endregion

		#region transformations
		gPoint AskPoint(string msgKey)
		{
			vdDoc.ToolTipText = ilStandardLIB.RsrcMngr.rsrcGetMessage(msgKey);
			try
			{
				gPoint p;
				return vdDoc.CommandAction.GetPoint(out p) ? p : null;
			}
			finally { vdDoc.ToolTipText = ""; }
		}
		/// <summary>Transforms the selected figures by the matrix getMatrix asks for (null: nothing done) as one undoable action; returns them.</summary>
		vdSelection TransformSelection(Func<vdSelection, Matrix> getMatrix)
		{
			var sel = new vdSelection();
			foreach(vdFigure f in vdDoc.GripSelection) if(!f.Deleted) sel.Add(f);
			if(sel.Count == 0 || Recording || vdDoc.InAction) return null;
			Matrix m;
			StartRecording(true);
			try { m = getMatrix(sel); }
			finally { StopRecording(true); }
			if(m == null) return null;
			m_DocCtrl.m_ActionsList.Add(ActionsList.CreateAction(typeof(MsrmntRebarsEditFigureAction), new MsrmntActionParams { ParentActionsList = m_DocCtrl.m_ActionsList }), null, false);
			foreach(vdFigure f in sel) { f.Transformby(m); f.UpdateEx(); }
			vdDoc.Redraw();
			return sel;
		}
		static gPoint Centre(vdSelection sel)
		{
			var b = new Box();
			foreach(vdFigure f in sel) b.AddBox(f.GetBoundingBox());
			return b.IsEmpty ? new gPoint() : new gPoint((b.Min.x + b.Max.x) / 2, (b.Min.y + b.Max.y) / 2);
		}
		static Matrix About(gPoint c, Matrix m) { return new Matrix().TranslateMatrix(-c.x, -c.y).Multiply(m).TranslateMatrix(c.x, c.y); }

		/// <summary>Moves the selection from a base point to a target point.</summary>
		protected virtual vdSelection MoveSelection()
		{
			return TransformSelection(sel =>
			{
				gPoint a = AskPoint("MoveBasePoint"), b = a == null ? null : AskPoint("MoveTargetPoint");
				return b == null ? null : new Matrix().TranslateMatrix(b.x - a.x, b.y - a.y);
			});
		}
		/// <summary>Rotates the selection about a picked centre, by the direction to a second point or, on Esc/Enter, by a typed angle (degrees).</summary>
		public virtual vdSelection RotateSelection()
		{
			return TransformSelection(sel =>
			{
				gPoint c = AskPoint("RotationCenter");
				if(c == null) return null;
				gPoint p = AskPoint("RotationAnglePoint");
				double ang;
				if(p != null) ang = Math.Atan2(p.y - c.y, p.x - c.x);
				else
				{
					object v = 0d;
					if(!InputValueFrm.GetValue(ilStandardLIB.RsrcMngr.GetStrRsrc("Rotate"), ilStandardLIB.RsrcMngr.GetStrRsrc("AngleDeg"), "N", false, 4, ref v)) return null;
					ang = Convert.ToDouble(v) * Math.PI / 180d;
				}
				return About(c, new Matrix().RotateMatrix(ang));
			});
		}
		public virtual vdSelection Rotate90(bool clockwise)
		{
			return TransformSelection(sel => About(Centre(sel), new Matrix().RotateMatrix(clockwise ? -Math.PI / 2 : Math.PI / 2)));
		}
		/// <summary>Mirrors the selection about its centre: horizontally swaps left and right, else top and bottom.</summary>
		public virtual vdSelection Mirror(bool horizontally)
		{
			return TransformSelection(sel => About(Centre(sel), new Matrix().ScaleMatrix(horizontally ? -1 : 1, horizontally ? 1 : -1)));
		}
		#endregion

		#region document events
		public virtual bool vdDoc_OnAfterModifyObject(object sender, string propertyname) { return CalcEnabled; }
		public virtual bool vdDoc_OnBeforeModifyObject(object sender, string propertyname, object newvalue, ref bool cancel) { return CalcEnabled; }
		public abstract bool FigIsModified(vdFigure fig, string propertyName);
		#endregion

		#region polyline nodes
		/// <summary>Adds the popup point as a vertex into the segment nearest to it.</summary>
		public void AddNodeToPolyline(vdPolyline pl)
		{
			if(pl == null || m_PopupPoint == null || pl.VertexList.Count < 2) return;
			int seg = 0; double best = double.MaxValue;
			for(int i = 0; i < pl.SegmentCount; i++)
			{
				Vertex a; gPoint b;
				pl.GetSegment(i, out a, out b);
				double d = m_PopupPoint.DistanceToSegment(a, b);
				if(d < best) { best = d; seg = i; }
			}
			Vertexes list = CopyVertices(pl);
			list[seg].bulge = 0d;
			list.Insert(seg + 1, new Vertex(m_PopupPoint));
			ChangeVertices(pl, list, seg + 1, true);
		}
		/// <summary>Deletes the vertex nearest to the popup point; a polyline keeps at least two.</summary>
		public void DeleteNodeFromPolyline(vdPolyline pl)
		{
			if(pl == null || m_PopupPoint == null || pl.VertexList.Count <= 2) return;
			int idx = 0;
			for(int i = 1; i < pl.VertexList.Count; i++)
				if(pl.VertexList[i].Distance2D(m_PopupPoint) < pl.VertexList[idx].Distance2D(m_PopupPoint)) idx = i;
			Vertexes list = CopyVertices(pl);
			list.RemoveAt(idx);
			ChangeVertices(pl, list, idx, false);
		}
		static Vertexes CopyVertices(vdPolyline pl)
		{
			var list = new Vertexes();
			foreach(Vertex v in pl.VertexList) list.Add(new Vertex(v, v.bulge));
			return list;
		}
		void ChangeVertices(vdPolyline pl, Vertexes list, int nodeNo, bool isAdd)
		{
			if(vdDoc.RaiseBeforeModify(pl, "VertexList", list)) return;
			pl.VertexList = list;
			pl.UpdateEx();
			vdDoc.RaiseAfterModify(pl, "VertexList");
			UpdateFigureOnNodeChange(pl, nodeNo, isAdd);
			m_DocCtrl.SaveDoc();
			m_DocCtrl.DocDraw(false);
		}
		protected abstract void UpdateFigureOnNodeChange(vdPolyline pl, int nodeNo, bool isAdd);
		#endregion

		#region layers
		public void HideLayer(vdFigure fig)
		{
			if(fig == null || fig.Layer == null) return;
			m_DocCtrl.SetLayerVisible(fig.Layer, false, true);
			m_DocCtrl.SaveDoc();
			m_DocCtrl.DocDraw(false);
		}
		/// <summary>Shows only the figure's layer, or every layer when showAll; the tree's checks follow.</summary>
		public void ShowThisLayerOnly(vdFigure fig, bool showAll)
		{
			if(fig == null && !showAll) return;
			foreach(vdLayer l in vdDoc.Layers.ToList()) if(!l.Deleted) m_DocCtrl.SetLayerVisible(l, showAll || l == fig.Layer, false);
			m_DocCtrl.NotifyVisibility("SheetGID=" + m_DocCtrl.SheetGID, showAll);
			if(!showAll && fig.Layer.IsMeasurementLayer()) m_DocCtrl.NotifyVisibility("MSRMNTGID=" + fig.Layer.MeasurementGID(), true);
			m_DocCtrl.SaveDoc();
			m_DocCtrl.DocDraw(false);
		}
		#endregion

		#region delete, undo, measurements
		/// <summary>Deletes the selected figures: measurement figures grouped by their layer, the others one by one.</summary>
		public void DeleteSelection()
		{
			List<vdFigure> figs = vdDoc.GripSelection.Where(f => !f.Deleted).ToList();
			if(figs.Count == 0 || Recording) return;
			vdDoc.ClearAllGrips(vdDoc.GripSelection);
			var groups = new Dictionary<vdLayer, List<vdFigure>>();
			foreach(vdFigure f in figs)
			{
				if(f.Layer != null && f.Layer.IsMeasurementLayer())
				{
					if(!groups.ContainsKey(f.Layer)) groups[f.Layer] = new List<vdFigure>();
					groups[f.Layer].Add(f);
				}
				else DeleteFigure(f, m_DocCtrl.m_ActionsList);
			}
			foreach(var kv in groups) DeleteMsrmntFigures(kv, m_DocCtrl.m_ActionsList);
			vdDoc.ClearEraseItems();
			m_DocCtrl.SaveDoc();
			m_DocCtrl.DocDraw(false);
			m_DocCtrl.SetButtons();
		}
		public abstract void DeleteFigure(vdFigure fig, IActionsList actionsList);
		public abstract void DeleteMsrmntFigures(KeyValuePair<vdLayer, List<vdFigure>> msrmntFigs, IActionsList actionsList);

		public void bbiUndo_ItemClick(object sender, ItemClickEventArgs e) { m_DocCtrl.Undo(); }
		/// <summary>Tells the tree which node the undone action concerned.</summary>
		public virtual void HandleUndo(IUndoInfo undoInfo)
		{
			NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.FocusToNode, Proj.ProjGID, new pncFocusNodeInfo { UndoInfo = undoInfo }));
		}
		public abstract bool EditMeasurement(string flag, IActionsList actionsList = null);
		public abstract IMsrmntBase AddMeasurement(int msrmntType, Guid msrmntSpecId, Guid msrmntParentId, string msrmntDescr = "");
		#endregion
	}
}
