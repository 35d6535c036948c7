/*
 * Serves as the abstract base of a project panel that puts a tree over a split panel with a tool
 * bar and a popup menu. The derived control supplies images, buttons, deletion and visibility
 * handling. On first load Initialize runs the set-up steps in a fixed order; closing the form
 * saves and unregisters. When built with a project UI the panel is a notification client in the
 * project's group, and SetButtons messages refresh it. UpdateTree records the focused key before a
 * rebuild, and GoToFirstNode restores it afterwards.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using bririzoLib;
using Extensions;
using HostServices;
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsBaseUI
{
	/// <summary>A project panel: tree of the project's drawings and measurements over a lower panel, a tool bar and a popup menu.</summary>
	public abstract class Base2dTreeCtrl : UserControl, INotificationClient
	{
		protected TreeList tlMain;
		protected RepositoryItemColorEdit riColor;
		protected RepositoryItemCheckEdit riVisible;
		protected SplitContainerControl sccMainTree;
		protected BarManager bmMain;
		protected Bar bar1;
		protected PopupMenu ppMain;
		protected ToolTipController ttcCommon;
		protected bool m_SkipFocusingNode;
		protected int m_Loading;
		protected object m_CurFocusedNodeKey;
		protected bool m_SettingMeasurementVisibility;
		readonly IProjectUI m_ProjUI;
		/// <summary>
		/// m_Initialized makes Initialize run once and keeps notifications out until set-up is
		/// done; m_FocusToTop holds UpdateTree's choice for GoToFirstNode.
		/// </summary>
		bool m_Initialized, m_FocusToTop;
		/// <summary>
		/// This is the focused key between UpdateTree and GoToFirstNode; GoToFirstNode clears it so
		/// a stale key is never reused.
		/// </summary>
		object m_KeyBeforeUpdate;
		/// <summary>
		/// This is the sheet control seen at the last handled notification, used to detect a sheet
		/// change.
		/// </summary>
		DocCtrl m_LastDocCtrl;

		protected Base2dTreeCtrl()
		{
			tlMain = new TreeList { Dock = DockStyle.Fill, Name = "tlMain" };
			riColor = new RepositoryItemColorEdit { Name = "riColor" };
			riVisible = new RepositoryItemCheckEdit { Name = "riVisible" };
			sccMainTree = new SplitContainerControl { Dock = DockStyle.Fill, Horizontal = false, Name = "sccMainTree" };
			sccMainTree.Panel1.Controls.Add(tlMain);
			ttcCommon = new ToolTipController();
			bmMain = new BarManager();
			ppMain = new PopupMenu { Manager = bmMain, Name = "ppMain" };
			bar1 = new Bar { BarName = "Tools", Text = "Tools" };
			bmMain.Bars.Add(bar1);
			// The id is incremented before use, so the three buttons get 90001, 90002 and 90003.
			int id = 90000;
			foreach(string name in new[] { "bbiAddStrctrlElmnt", "bbiSubStrcrlElmnt", "bbiAssignMeasurementToItems" })
			{
				// Each button is filed under the state that should enable it: Add under
				// SheetIsOpen, Sub under FocusedNodeIsMeasurement and Assign under
				// FocusedNodeIsSheet.
				var item = new BarButtonItem { Id = ++id, Name = name, Caption = ilUIUtils.CaptionOf(name), Category = bmMain.Categories[name == "bbiAddStrctrlElmnt" ? "SheetIsOpen" : name == "bbiSubStrcrlElmnt" ? "FocusedNodeIsMeasurement" : "FocusedNodeIsSheet"] };
				bmMain.Items.Add(item);
				bar1.AddItem(item);
			}
			Controls.Add(sccMainTree);
			bmMain.Form = this;
			tlMain.KeyDown += tlMain_KeyDown;
		}
		protected Base2dTreeCtrl(IProjectUI projUI) : this()
		{
			m_ProjUI = projUI;
			// Each panel gets its own OperationId, which also serves as its notification client
			// id.
			OperationId = Guid.NewGuid();
			NotificationsManager.AddNotificationClient(this);
		}

		public IProjectUI ProjUI { get { return m_ProjUI; } }
		public IProjectDomainExt Proj { get { return m_ProjUI == null ? null : m_ProjUI.Proj; } }
		public DocCtrl CurDocCtrl
		{
			get
			{
				var m = m_ProjUI == null ? null : m_ProjUI.ActiveModule as IProjectModuleMsrmnts2dUI;
				return m == null ? null : m.CurDocCtrl;
			}
		}
		public OperationModeBase CurOperationModeBase { get { return CurDocCtrl == null ? null : CurDocCtrl.OperationMode; } }
		public Guid OperationId { get; private set; }
		public bool TreeListSorted { get; set; }
		public bool ButtonsInitialized { get; private set; }
		public string RsrcAuxContainers { get; set; }

		#region lifecycle
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Initialize();
		}
		/// <summary>Images, tree, buttons and data once the derived control is built (first load).</summary>
		void Initialize()
		{
			// Without a project UI nothing is set up, and m_Initialized stays false, so
			// HandleNotification ignores every message.
			if(m_Initialized || m_ProjUI == null) return;
			m_Initialized = true;
			SetupImages();
			SetupTree();
			AddButtons();
			// The flag is set right after AddButtons, before the visibility and enable passes, so
			// overrides of those can tell that the buttons exist.
			ButtonsInitialized = true;
			SetButtonsVisibility();
			UpdateTree(true);
			SetButtons();
			Form f = FindForm();
			// On closing, the project is saved first and the panel is unregistered afterwards.
			if(f != null) f.FormClosing += (s, e) => { SaveProject(); ProjectClosing(); };
			// AfterLoad comes last because it re-handles the focused node, which needs the tree
			// and the buttons.
			AfterLoad();
		}
		protected abstract string CtrlAuxName { get; }
		protected abstract string LayoutVersion { get; }
		protected abstract void SetupImages();
		protected virtual void SetupTree()
		{
			tlMain.SelectImageList = bmMain.Images as ImageList;
		}
		public abstract void AddButtons();
		protected virtual void AfterLoad()
		{
			Name = CtrlAuxName;
			DrawingSelectedPageChanged();
		}
		protected virtual void ProjectClosing()
		{
			NotificationsManager.RemoveNotificationClient(this);
		}
		/// <summary>Saves the open sheet with the project.</summary>
		protected virtual void SaveProject()
		{
			// SaveDoc stores the open sheet's document and saves the project; with no sheet open,
			// only the project is saved.
			if(CurDocCtrl != null) CurDocCtrl.SaveDoc();
			else if(Proj != null) Proj.Save();
		}
		public void Save() { SaveProject(); }
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				NotificationsManager.RemoveNotificationClient(this);
				ppMain.Dispose();
				bmMain.Dispose();
				ttcCommon.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region tree
		/// <summary>Remembers the focused node; GoToFirstNode goes back to it after the rebuild (or to the top when focusToTop).</summary>
		protected virtual void UpdateTree(bool focusToTop)
		{
			m_FocusToTop = focusToTop;
			// With no focused node, the last key recorded in m_CurFocusedNodeKey is kept.
			m_KeyBeforeUpdate = tlMain.FocusedNode == null ? m_CurFocusedNodeKey : tlMain.FocusedNode[tlMain.KeyFieldName];
		}
		public void GoToFirstNode()
		{
			TreeListNode n = m_KeyBeforeUpdate == null ? null : tlMain.FindNodeByKeyID(m_KeyBeforeUpdate);
			// The top visible node is used only when the recorded key is missing or not found and
			// focusToTop was asked for.
			if(n == null && m_FocusToTop) n = tlMain.GetNodeByVisibleIndex(0);
			m_KeyBeforeUpdate = null;
			if(n != null) tlMain.SetFocusedNode(n);
		}
		protected abstract void SetVisibilityColumnFocus(TreeListNode node);
		protected abstract void SetMeasurementVisibility(string Id, bool Set2Visible);
		protected abstract void SetNodeImage(GetSelectImageEventArgs e);
		/// <summary>The Visible checks of the sheet's structural elements from the document's layers.</summary>
		public void SetSheetMeasurementsVisibility(vdDocument doc)
		{
			if(doc == null) return;
			foreach(vdLayer l in doc.Layers)
				if(!l.Deleted && l.IsMeasurementLayer()) SetMeasurementVisibility(l.MeasurementGID(), !l.Frozen);
		}
		/// <summary>Rebuilds the tree for new sheets and focuses the first one ("SheetGID=.." or the id) when inserting.</summary>
		public void SheetsAdded(object data, DrawingOperationMode dom)
		{
			// The override rebuilds the tree; false keeps the previous focus instead of jumping to
			// the top.
			UpdateTree(false);
			string s = data == null ? "" : data.ToString();
			// For data like "SheetGID=<id>;…" the token value is used; an empty result falls back
			// to the whole text as the id.
			string id = s.ReadToken("SheetGID", ";");
			if(id == "") id = s;
			TreeListNode n = ilLIB.IsGuid(id) ? tlMain.FindNodeByKeyID(new Guid(id)) : null;
			// The new sheet is focused only for insertion; other modes keep the current focus.
			if(n != null && dom == DrawingOperationMode.Insertion) tlMain.SetFocusedNode(n);
		}
		/// <summary>The focused node is handled again with the sheet now open (a bar loads with its drawing).</summary>
		protected virtual void DrawingSelectedPageChanged()
		{
			TreeListNode node = tlMain.FocusedNode;
			// Clearing the focus and setting it again makes the tree handle a focus change even
			// for the same node.
			tlMain.SetFocusedNode(null);
			tlMain.SetFocusedNode(node);
			SetVisibilityColumnFocus(tlMain.FocusedNode);
			tlMain.Invalidate();
			SetButtons();
		}
		protected void TreeList_MouseDown(object sender, MouseEventArgs e)
		{
			// The popup opens only on a right click while a node is focused, after the buttons are
			// updated for that node.
			if(e.Button != MouseButtons.Right || tlMain.FocusedNode == null) return;
			SetButtons();
			ppMain.ShowPopup(tlMain.PointToScreen(e.Location));
		}
		void tlMain_KeyDown(object sender, KeyEventArgs e)
		{
			// Delete is ignored while a drawing command runs; the derived control's result decides
			// whether the key counts as handled.
			if(e.KeyCode == Keys.Delete && m_ProjUI != null && !m_ProjUI.IsDrawing) e.Handled = HandleDelete();
		}
		protected abstract bool HandleDelete();
		/// <summary>Shows (check) or hides every measurement of the open sheet; the checks follow.</summary>
		protected void SetMsrmntsSelection(bool check)
		{
			DocCtrl doc = CurDocCtrl;
			if(doc == null || m_ProjUI.IsDrawing) return;
			// Each layer notifies, so the tree checks follow; the sheet is saved once after the
			// loop and then repainted without refitting.
			foreach(vdLayer l in doc.vdDoc.Layers.ToList()) if(!l.Deleted && l.IsMeasurementLayer()) doc.SetLayerVisible(l, check, true);
			doc.SaveDoc();
			doc.DocDraw(false);
		}
		#endregion

		#region buttons
		public BarItem GetButton(string name) { return bmMain.Items[name]; }
		public void SetBtnVisibility(string name, bool visible)
		{
			BarItem item = GetButton(name);
			// When GetButton gives null, the call does nothing.
			if(item != null) item.Visibility = visible ? BarItemVisibility.Always : BarItemVisibility.Never;
		}
		public void SetBtnAbility(string name, bool enabled)
		{
			BarItem item = GetButton(name);
			if(item != null) item.Enabled = enabled;
		}
		protected virtual void SetButtonsVisibility()
		{
			foreach(string name in new[] { "bbiAddStrctrlElmnt", "bbiSubStrcrlElmnt", "bbiAssignMeasurementToItems" }) SetBtnVisibility(name, true);
		}
		/// <summary>Everything is enabled unless a drawing command runs; the derived control narrows it.</summary>
		protected virtual void SetButtons(object prms = null)
		{
			// This covers every item in the manager, including the ones the derived control adds.
			bool on = m_ProjUI != null && !m_ProjUI.IsDrawing;
			foreach(BarItem item in bmMain.Items) item.Enabled = on;
		}
		#endregion

		#region notifications
		public Guid NtfctnClientId { get { return OperationId; } }
		public Guid NtfctnGroupId { get { return Proj == null ? Guid.Empty : Proj.ProjGID; } }
		public NotificationClientClass NtfctnClass { get { return NotificationClientClass.eCLProjectView; } }
		/// <summary>SetButtons requests refresh the buttons and the rows (a drawing command changes values), after a change of the open sheet the whole view.</summary>
		public virtual bool HandleNotification(INotificationMessage message)
		{
			var m = message as ProjectViewNotificationMessage;
			// Messages for another project or another code, and any message before set-up, are
			// ignored but still answered true.
			if(m == null || Proj == null || m.ProjId != Proj.ProjGID || m.Code != ProjectViewNotificationCode.SetButtons || !m_Initialized) return true;
			// When the active sheet control has changed since the last message, the focused node
			// is handled again as a fresh sheet.
			if(CurDocCtrl != m_LastDocCtrl)
			{
				m_LastDocCtrl = CurDocCtrl;
				DrawingSelectedPageChanged();
			}
			else { SetButtons(); tlMain.Invalidate(); }
			return true;
		}
		#endregion
	}
}
