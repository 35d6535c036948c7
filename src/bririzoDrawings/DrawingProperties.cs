/*
 * Shows a dialog of the descriptive fields of one drawing row and one sheet row from the project's
 * data, writes back the edited values, saves the project and broadcasts a reload. The rows are
 * found by the GUIDs parsed from a "DrawingGID=..;SheetGID=.." parameter string; either may be
 * missing, and the dialog then shows only the other's fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using bririzoLib;
using Extensions;
using HostServices;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;

namespace bririzoDrawings
{
	public static class DrawingProperties
	{
		/// <summary>
		/// An empty id returns null without a scan; rows marked Deleted are skipped, and the first
		/// row whose column converts to the id wins.
		/// </summary>
		static DataRow Find(DataTable t, string col, Guid id)
		{
			return id == Guid.Empty ? null : t.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && ilLIB.o2g(r[col]) == id);
		}
		/// <summary>Edits the drawing and sheet named by "DrawingGID=..;SheetGID=.." and saves the project.</summary>
		public static void Edit(Guid opId, IProjectDomainExt proj, string prms)
		{
			// An absent or unparseable token gives Guid.Empty, and so no row.
			DataRow drng = Find(proj.Data.Tables["Drawings"], "DRNGGID", ilLIB.GetGuid(prms.ReadToken("DrawingGID", ";")));
			DataRow sht = Find(proj.Data.Tables["Sheets"], "SHTGID", ilLIB.GetGuid(prms.ReadToken("SheetGID", ";")));
			var fields = new List<Tuple<DataRow, string, bool>>();
			if(drng != null) foreach(string c in new[] { "DRNGDescr", "DRNGCode", "DRNGNotes" }) fields.Add(Tuple.Create(drng, c, false));
			// The sheet's drawing unit is shown but flagged read-only; the third tuple item marks
			// this.
			if(sht != null) foreach(string c in new[] { "SHTDescr", "SHTCode", "SHTDrngUnit" }) fields.Add(Tuple.Create(sht, c, c == "SHTDrngUnit"));
			// Neither row found: no dialog, no save.
			if(fields.Count == 0) return;
			var vals = fields.Select(f => new ilNameValue { Name = f.Item2, Caption = ilStandardLIB.RsrcMngr.GetStrRsrc(f.Item2), Value = f.Item1[f.Item2] == DBNull.Value ? "" : f.Item1[f.Item2].ToString(), ReadOnly = f.Item3 }).ToList();
			using(var frm = new ilInputValuesFrm(opId, vals))
			{
				frm.Text = ilStandardLIB.RsrcMngr.GetStrRsrc("DrawingProperties");
				// Cancel leaves the rows untouched; the edited values are read back from the vals
				// list passed to the form.
				if(frm.ShowDialog(ilLIB.MainForm) != DialogResult.OK) return;
			}
			// fields and vals were built in the same order, so index i pairs each row and column
			// with its edited value; read-only fields are not written.
			for(int i = 0; i < fields.Count; i++) if(!fields[i].Item3) fields[i].Item1[fields[i].Item2] = vals[i].Value;
			proj.Save();
			NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.ProjReloaded, proj.ProjGID, new pncRefreshViewsInfo { IsRebars = true }));
		}
	}
}
