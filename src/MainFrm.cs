/*
 * Hosts one project in a two-pane window: the Rebars panel on the left and the measurements module
 * on the right, with a File menu for saving, hiding or showing the panel, exporting and exit. The
 * constructor registers the window in the shared statics (ilLIB.MainForm,
 * MainOps.MainFrmOperations) and in proj.ProjUI, so other modules reach it through those
 * interfaces. Layout is restored from the file ilLIB keeps when the window is built and saved when
 * it closes. Lock and drawing state are read from the sheet open in the module. Panel visibility
 * changes are broadcast through NotificationsManager.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using bririzoLib;
using bririzoMsrmntsBaseUI;
using HostServices;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace quasaNex
{
	/// <summary>Main window: the Rebars panel on the left, the measurements module (open sheet) on the right.</summary>
	public class MainFrm : Form, IProjectUI, IMainFrmOperations, IMainFrmIntfc
	{
		/// <summary>
		/// The left pane holds the tree, and the right pane holds the module; Panel1 is fixed, so
		/// resizing the window only resizes the module.
		/// </summary>
		readonly SplitContainer m_Split;
		readonly MsrmntsRebarsTreeCtrl m_Tree;
		readonly Msrmnts2dModule m_Module;
		/// <summary>
		/// Paired menu items: the handlers keep exactly one of them enabled, matching the panel's
		/// state.
		/// </summary>
		readonly ToolStripMenuItem m_ClosePanel, m_ShowPanel;
		/// <summary>
		/// True only when RestoreControlLayout found and applied a stored layout; exposed as
		/// LayoutRestoredFromRegistry.
		/// </summary>
		bool m_LayoutRestored;

		/// <summary>
		/// The registrations come first because the tree and module built below are given this
		/// window or the project and may reach for it through those statics.
		/// </summary>
		public MainFrm(IProjectDomainExt proj)
		{
			Proj = proj;
			proj.ProjUI = this;
			ilLIB.MainForm = this;
			MainOps.MainFrmOperations = this;
			Text = "quasaNex - " + System.IO.Path.GetFileName(proj.FileName);
			Size = new Size(1200, 800);
			StartPosition = FormStartPosition.CenterScreen;

			var file = new ToolStripMenuItem(Rsrc("File"));
			file.DropDownItems.Add(Rsrc("Save"), null, (s, e) => { if(!ContainsFocus) Focus(); m_Tree.Save(); }).Name = "miSave";	// focus here as a click gives it on Windows: the floating editor posts its typed value
			m_ClosePanel = new ToolStripMenuItem(Rsrc("ClosePanel"), null, (s, e) => SetPanelVisible(false)) { Name = "miClosePanel" };
			// Starts disabled because the panel starts visible.
			m_ShowPanel = new ToolStripMenuItem(Rsrc("ShowPanel"), null, (s, e) => SetPanelVisible(true)) { Name = "miShowPanel", Enabled = false };
			file.DropDownItems.Add(m_ClosePanel);
			file.DropDownItems.Add(m_ShowPanel);
			file.DropDownItems.Add(Rsrc("ExportToXLS"), null, (s, e) => ExportActiveForm()).Name = "miExportToXLS";
			file.DropDownItems.Add(new ToolStripSeparator());
			file.DropDownItems.Add(Rsrc("Exit"), null, (s, e) => Close()).Name = "miExit";
			var menu = new MenuStrip();
			menu.Items.Add(file);

			m_Module = new Msrmnts2dModule(proj) { Dock = DockStyle.Fill };
			m_Split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
			m_Split.Panel2.Controls.Add(m_Module);
			// The menu is added after the fill-docked split, so it is docked first and takes its
			// top strip; the split then fills what remains.
			Controls.Add(m_Split);
			Controls.Add(menu);
			MainMenuStrip = menu;
			m_Tree = new MsrmntsRebarsTreeCtrl(this) { Dock = DockStyle.Fill };
			m_Split.Panel1.Controls.Add(m_Tree);

			// RestoreControlLayout switches StartPosition to Manual only when it applies a stored
			// rectangle, so the next line uses that as the sign that a layout was restored.
			ilLIB.RestoreControlLayout(this, "MainFrm");
			m_LayoutRestored = StartPosition == FormStartPosition.Manual;
		}
		static string Rsrc(string key) { return ilStandardLIB.RsrcMngr.GetStrRsrc(key); }

		#region IProjectUI, IMainFrmOperations, IMainFrmIntfc
		public IProjectDomainExt Proj { get; private set; }
		public object ActiveModule { get { return m_Module; } }
		/// <summary>True while the open sheet's operation mode runs a command.</summary>
		public bool IsDrawing { get { return m_Module.CurDocCtrl != null && m_Module.CurDocCtrl.OperationMode.Recording; } }
		public ProjectPanel ActivePanel { get { return ProjectPanel.Rebars; } }
		/// <summary>A measurement is locked when its layer in the open sheet is.</summary>
		public bool MeasurementIsLocked(Guid msrmntId)
		{
			vdDocument doc = m_Module.CurDoc;
			// With no open sheet or an empty id there is no lookup. Otherwise the layer is the one
			// whose extended property "MSRMNTGID" holds the id's string form; no such layer means
			// the measurement is not locked.
			vdLayer l = doc == null || msrmntId == Guid.Empty ? null : vdDocumentExt.GetLayerOnXProp(doc, "MSRMNTGID", msrmntId.ToString());
			return l != null && l.Lock;
		}
		/// <summary>
		/// The two strings below are resource keys, not text to show.
		/// </summary>
		public bool RebarEnableWBSItem { get { return true; } }
		public string RebarSelectWBSMsg { get { return "SelectWBSItem"; } }
		public string RebarElmntWBSCaption { get { return "WBSItem"; } }
		public bool LayoutRestoredFromRegistry { get { return m_LayoutRestored; } }
		public DefaultAppearance DefAppearance { get; } = new DefaultAppearance { BackColor = SystemColors.Control };
		#endregion

		void SetPanelVisible(bool visible)
		{
			// Closing notifies before the pane collapses; showing notifies ShowPanel and then
			// PanelVisible only after the pane is expanded again.
			string panel = ProjectPanel.Rebars.ToString();
			if(!visible) NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.ClosePanel, Proj.ProjGID, panel));
			m_Split.Panel1Collapsed = !visible;
			m_ClosePanel.Enabled = visible;
			m_ShowPanel.Enabled = !visible;
			if(!visible) return;
			NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.ShowPanel, Proj.ProjGID, panel));
			NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.PanelVisible, Proj.ProjGID, panel));
		}
		/// <summary>Exports the active form (the editor with the focus, the floating editor, or the visible one) to an .xlsx file.</summary>
		void ExportActiveForm()
		{
			// The search order is: the nearest ilUserControl at or above the active control of the
			// active form (or this window); then the first visible one under that form; then the
			// first under a visible owned form; then the first under this window.
			ilUserControl ctrl = null;
			Form f = ActiveForm ?? this;
			for(Control c = f.ActiveControl; c != null && ctrl == null; c = c.Parent) ctrl = c as ilUserControl;
			if(ctrl == null) ctrl = VisibleEditor(f) ?? OwnedForms.Where(o => o.Visible).Select(VisibleEditor).FirstOrDefault(x => x != null) ?? VisibleEditor(this);
			if(ctrl == null) { ilLIB.MsgBoxRsrc("NothingToExport"); return; }
			string file = ilLIB.GetFileToSave(MsgsConsts.XLSFileFilter, "");
			if(string.IsNullOrEmpty(file)) return;
			// A file chosen that another process holds open is refused with a message rather than
			// overwritten.
			if(System.IO.File.Exists(file) && ilLIB.IsFileOpen(file)) { ilLIB.MsgBoxRsrc("FileIsOpen"); return; }
			ctrl.ExportFormToXLS(file);
		}
		/// <summary>
		/// Depth first in Controls order; a hidden control's whole subtree is skipped, and the
		/// first ilUserControl found is returned.
		/// </summary>
		static ilUserControl VisibleEditor(Control root)
		{
			foreach(Control c in root.Controls)
			{
				if(!c.Visible) continue;
				ilUserControl u = c as ilUserControl ?? VisibleEditor(c);
				if(u != null) return u;
			}
			return null;
		}

		protected override void OnLoad(EventArgs e)
		{
			// Caps the Rebars panel at 460 pixels and gives it half the width on narrow windows: a
			// client width of 1184 gives 460, and 700 gives 350.
			m_Split.SplitterDistance = Math.Min(460, ClientSize.Width / 2);
			base.OnLoad(e);
		}
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Returning before base means FormClosing handlers never see a close refused for a
			// running measurement command.
			if(IsDrawing) { ilLIB.MsgBoxRsrc("TerminateMeasurementCommandBeforeExecutingCommand"); e.Cancel = true; return; }
			ilLIB.MainForm = null;	// closing: the panels' tool windows are not shown again
			base.OnFormClosing(e);
			// A FormClosing handler may cancel; only a close that goes ahead closes the sheet and
			// stores the layout.
			if(e.Cancel) return;
			m_Module.CloseDocument();
			ilLIB.SaveControlLayout(this, "MainFrm", null);
		}
	}
}
