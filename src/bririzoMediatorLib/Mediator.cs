/*
 * Holds the parameters and the dialog for choosing a WBS item. The caller fills WBSSelectionPrms,
 * passes the WBS table, shows the form and reads SelectedWPGID after OK. Rows are listed by
 * WPCode, with an optional "none" entry first. The current WPGID is preselected, and the first
 * entry is selected when no row matches it.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ILStandardLIB;

namespace bririzoMediatorLib
{
	public enum ProjMdtrActions { SelectWBSItem }
	public enum WBSSelMode { wsmDocument }

	public class WBSSelectionPrms
	{
		public WBSSelMode SelMode { get; set; }
		public string CurWPGID { get; set; }
		public bool MultiSelect { get; set; }
		public bool NoneVisible { get; set; }
	}

	/// <summary>Lists the project's WBS items (and "none"); OK gives the chosen WPGID.</summary>
	public class WBSSelectFrm : Form
	{
		public readonly ListBox lbItems = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
		public readonly Button btnOk = new Button { DialogResult = DialogResult.OK };
		public readonly Button btnCancel = new Button { DialogResult = DialogResult.Cancel };

		/// <summary>The chosen item's WPGID, "" for none.</summary>
		public string SelectedWPGID
		{
			// An item that is not a WBSItem, or no selection at all, reads as "", the same as the
			// none entry.
			get { var r = lbItems.SelectedItem as WBSItem; return r == null ? "" : r.Id; }
		}

		class WBSItem
		{
			public string Id, Text;
			/// <summary>
			/// The list box shows each item through ToString, so Text is what the user sees.
			/// </summary>
			public override string ToString() { return Text; }
		}

		public WBSSelectFrm(DataTable wbs, WBSSelectionPrms prms)
		{
			Text = ilStandardLIB.RsrcMngr.GetStrRsrc("SelectWBSItem");
			btnOk.Text = ilStandardLIB.RsrcMngr.GetStrRsrc("OK");
			btnCancel.Text = ilStandardLIB.RsrcMngr.GetStrRsrc("Cancel");
			Size = new Size(360, 320);
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			var pnl = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			pnl.Controls.AddRange(new Control[] { btnCancel, btnOk });
			Controls.Add(lbItems);
			Controls.Add(pnl);
			lbItems.SelectionMode = prms.MultiSelect ? SelectionMode.MultiExtended : SelectionMode.One;
			// The none entry goes in before the rows, so it takes index 0 and the fallback below
			// selects it.
			if(prms.NoneVisible) lbItems.Items.Add(new WBSItem { Id = "", Text = ilStandardLIB.RsrcMngr.GetStrRsrc("WBSNone") });
			// An empty filter keeps every row, and the sort string orders them by WPCode.
			foreach(DataRow r in wbs.Select("", "WPCode")) {
				int i = lbItems.Items.Add(new WBSItem { Id = r["WPGID"].ToString(), Text = string.Format("{0}  {1}", r["WPCode"], r["WPDescr"]) });
				// The ids are compared case-insensitively; a match selects the row just added.
				if(string.Compare(r["WPGID"].ToString(), prms.CurWPGID, true) == 0) lbItems.SelectedIndex = i;
			}
			// When nothing matched, the first entry is selected. With an empty table and no none
			// entry nothing is selected, and SelectedWPGID gives "".
			if(lbItems.SelectedIndex < 0 && lbItems.Items.Count > 0) lbItems.SelectedIndex = 0;
			// A double-click on empty space leaves the dialog open; it closes with OK only when an
			// item is selected.
			lbItems.DoubleClick += (s, e) => { if(lbItems.SelectedItem != null) DialogResult = DialogResult.OK; };
		}
	}
}
