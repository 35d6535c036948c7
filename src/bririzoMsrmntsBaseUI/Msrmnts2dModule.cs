/*
 * Opens and closes sheet drawings in a project's measurements module and fills toolbar drop-downs.
 * The static OpenSheet finds the active measurements module, turns the id into a Guid and, when
 * reload is set, closes that same sheet first, then hands the work to the module. The module
 * builds the new DocCtrl before closing the current one, so a sheet that fails to load leaves the
 * open sheet in place. A hint label fills the area whenever no sheet is open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using bririzoLib;
using bririzoMsrmntsRebars;
using Extensions;
using HostServices;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Professional.vdObjects;

namespace bririzoMsrmntsBaseUI
{
	public enum OpeningSheetResult { Failure, NewSheetWasOpen, SheetAlreadyOpen }

	public static class MsrmntsBaseUIIntfc
	{
		/// <summary>Opens the sheet in the project's measurements module (reopens it when reload).</summary>
		public static OpeningSheetResult OpenSheet(IProjectDomainExt proj, string sheetGId, bool reload, DrawingOperationMode dom)
		{
			var module = proj.ProjUI == null ? null : proj.ProjUI.ActiveModule as Msrmnts2dModule;
			Guid id = ilLIB.GetGuid(sheetGId);
			// Fails when the active module is not a measurements module or the id gives
			// Guid.Empty.
			if(module == null || id == Guid.Empty) return OpeningSheetResult.Failure;
			// Closing the sheet first means the module's SheetAlreadyOpen check no longer matches,
			// so the sheet is built anew from its saved state.
			if(reload && module.CurDocCtrl != null && module.CurDocCtrl.SheetGID == id.ToString()) module.CloseDocument();
			return module.OpenSheet(id);
		}
	}

	public static class BarMngr
	{
		/// <summary>Fills the list item with one item per "Tag=..;Caption=.." entry; a click runs itemClick.</summary>
		public static void FillDropDown(BarSubItem listItem, List<string> items, ItemClickEventHandler itemClick, BarManagerCategory category)
		{
			BarManager bm = listItem.Manager;
			// The old items are taken out of the manager, not just unlinked, so that repeated
			// fills do not pile up unused items in bm.Items.
			foreach(BarItemLink l in listItem.ItemLinks.ToList()) bm.Items.Remove(l.Item);
			listItem.ClearLinks();
			int n = 0;
			foreach(string s in items)
			{
				// Names are numbered from 1 after the list's own name, so a list "lst" gets
				// "lst__1", "lst__2" and so on; each Id takes MaxItemId and then raises it by one.
				var item = new BarButtonItem { Name = listItem.Name + "__" + (++n), Id = bm.MaxItemId++, Caption = s.ReadToken("Caption", ";"), Tag = s.ReadToken("Tag", ";"), Category = category };
				item.ItemClick += itemClick;
				bm.Items.Add(item);
				listItem.AddItem(item);
			}
		}
	}

	/// <summary>The measurements module: the document area showing the open sheet's drawing.</summary>
	public class Msrmnts2dModule : UserControl, IProjectModuleMsrmnts2dUI
	{
		readonly IProjectDomainExt m_Proj;
		readonly Label m_Hint;

		public Msrmnts2dModule(IProjectDomainExt proj)
		{
			m_Proj = proj;
			OperationId = Guid.NewGuid();
			m_Hint = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = SystemColors.GrayText,
				Text = ilStandardLIB.RsrcMngr.GetStrRsrc("OpenSheetHint") };
			Controls.Add(m_Hint);
		}
		public Guid OperationId { get; private set; }
		public DocCtrl CurDocCtrl { get; private set; }
		public vdDocument CurDoc { get { return CurDocCtrl == null ? null : CurDocCtrl.vdDoc; } }
		public bool CurDocIsEditable { get { return true; } }

		public OpeningSheetResult OpenSheet(Guid sheetId)
		{
			// Sheets are compared by the Guid's string form, so SheetGID must hold that same
			// format.
			if(CurDocCtrl != null && CurDocCtrl.SheetGID == sheetId.ToString()) return OpeningSheetResult.SheetAlreadyOpen;
			// A sheet that is still waiting for the user's input is not replaced.
			if(CurDocCtrl != null && CurDocCtrl.OperationMode.Recording) return OpeningSheetResult.Failure;
			DocCtrl doc;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// If the sheet cannot be loaded, the error is shown and the current sheet stays
				// open.
				doc = new DocCtrl(m_Proj, sheetId, OperationId) { Dock = DockStyle.Fill };
			}
			catch(Exception ex)
			{
				ilLIB.MsgBox(ex.Message);
				return OpeningSheetResult.Failure;
			}
			finally { Cursor.Current = Cursors.Default; }
			// Closing the old sheet saves it before the new control takes its place.
			CloseDocument();
			CurDocCtrl = doc;
			m_Hint.Visible = false;
			Controls.Add(doc);
			doc.BringToFront();
			Notify.SetButtons(m_Proj.ProjGID);
			return OpeningSheetResult.NewSheetWasOpen;
		}
		/// <summary>Saves and closes the open sheet; the views drop what they hold of it.</summary>
		public void CloseDocument()
		{
			DocCtrl doc = CurDocCtrl;
			if(doc == null) return;
			doc.SaveDoc();
			NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.CloseDocument, m_Proj.ProjGID, doc));
			CurDocCtrl = null;
			Controls.Remove(doc);
			doc.Dispose();
			m_Hint.Visible = true;
			Notify.SetButtons(m_Proj.ProjGID);
		}
	}
}
