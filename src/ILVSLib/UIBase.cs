/*
 * Base forms, a user control and helpers for the DevExpress-based UI. Bar items without captions
 * get one from the message resources or from their name, and each form and control owns a tooltip
 * controller it disposes. ilInputValuesFrm shows an ilNameValue list as a two-column grid and, on
 * OK, parses each edited cell back to the type of its old value and writes it into the same list;
 * ShapeSidesFrm adds a checkbox to it, and InputValueFrm.GetValue uses it to ask for one value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using ILStandardLIB;

namespace ILVSLib
{
	public enum bbPaintStyle { Standard, CaptionGlyph }
	public enum bbType { Button, DropDown }

	public static class ilUIUtils
	{
		/// <summary>Binds a tree, grid or look-up editor (any object with a DataSource property) to src.</summary>
		public static void AssignDataSource(object target, object src)
		{
			// Reflection on the runtime type: a null target throws NullReferenceException, a type
			// without DataSource throws ArgumentException.
			var p = target.GetType().GetProperty("DataSource");
			if(p == null) throw new ArgumentException("No DataSource on " + target.GetType().Name);
			p.SetValue(target, src, null);
		}
		/// <summary>Caption of a named item: its resource string, else the name made readable ("bbiOpenDocument__Sheet" → "Open document").</summary>
		public static string CaptionOf(string name)
		{
			string s = ilStandardLIB.RsrcMngr.GetStrRsrc(name);
			// rsrcGetMessage returns the key itself when unknown, so a different string means the
			// resources had it.
			if(s != name) return s;
			s = name.StartsWith("bbi") ? name.Substring(3) : name;
			int i = s.IndexOf("__");
			// The "__" part is cut only after at least one character, so a name starting with "__"
			// keeps it.
			if(i > 0) s = s.Substring(0, i);
			s = Regex.Replace(s.Replace("_", " "), "(?<=[a-z0-9])([A-Z])", " $1").Trim();
			// Example: "bbiSet_WBS" becomes "Set WBS" (no space goes between two capitals) and
			// then "Set wbs".
			return s.Length > 1 ? s.Substring(0, 1) + s.Substring(1).ToLower() : s;
		}
		/// <summary>Gives every item without a caption its caption from the resources.</summary>
		public static void PrepareBarManager(BarManager bm, ToolTipController ttc)
		{
			if(bm == null) return;
			foreach(BarItem item in bm.Items)
				if(string.IsNullOrEmpty(item.Caption) && !string.IsNullOrEmpty(item.Name)) item.Caption = CaptionOf(item.Name);
			// An existing tooltip controller is kept.
			if(bm.ToolTipController == null) bm.ToolTipController = ttc;
		}
	}

	public class ilUserControl : UserControl
	{
		protected ToolTipController ttcCommon = new ToolTipController();
		public ilUserControl() { }
		public virtual void PrepareControls(BarManager bm)
		{
			// The bar manager is bound to this control only when it has no form yet.
			if(bm != null && bm.Form == null) bm.Form = this;
			ilUIUtils.PrepareBarManager(bm, ttcCommon);
		}
		/// <summary>Writes the control's values to an .xlsx file.</summary>
		public virtual void ExportFormToXLS(string XLSFilename)
		{
			bririzoLib.ilLIB.ExportFormControls(XLSFilename, this, null);
		}
		protected override void Dispose(bool disposing)
		{
			if(disposing) ttcCommon.Dispose();
			base.Dispose(disposing);
		}
	}

	public class ilForm : Form
	{
		protected ToolTipController ttcCommon = new ToolTipController();
		public ilForm() : this(Guid.Empty) { }
		public ilForm(Guid operationId)
		{
			OperationId = operationId;
			StartPosition = FormStartPosition.CenterParent;
			ControlBox = (CreateParams.ClassStyle & 0x200) == 0;	// CS_NOCLOSE: no close box (Mono shows one otherwise)
			ShowInTaskbar = false;	// set here: Mono rebuilds the window when it changes after the handle exists
		}
		public Guid OperationId { get; private set; }
		/// <summary>Captions the bar items and focuses the first control to edit.</summary>
		public virtual void PrepareControls(BarManager bm, Control focusCtrl)
		{
			if(bm != null && bm.Form == null) bm.Form = this;
			ilUIUtils.PrepareBarManager(bm, ttcCommon);
			if(focusCtrl != null) ActiveControl = focusCtrl;
		}
		protected override void Dispose(bool disposing)
		{
			if(disposing) ttcCommon.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>A name/value grid with OK and Cancel; the values are written back into the list on OK.</summary>
	public class ilInputValuesFrm : ilForm
	{
		protected DataGridView gcInputValues;
		protected PanelControl pcDialog;
		protected SimpleButton btnOk, btnCancel;
		List<ilNameValue> m_Vals;

		public ilInputValuesFrm() : this(Guid.Empty, new List<ilNameValue>()) { }
		public ilInputValuesFrm(Guid operationId, List<ilNameValue> vals) : base(operationId)
		{
			// The form edits the caller's list in place; Values returns that same list.
			m_Vals = vals ?? new List<ilNameValue>();
			gcInputValues = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.CellSelect, Name = "gcInputValues" };
			gcInputValues.Columns.Add("colName", ilStandardLIB.RsrcMngr.GetStrRsrc("Name"));
			gcInputValues.Columns.Add("colValue", ilStandardLIB.RsrcMngr.GetStrRsrc("Value"));
			gcInputValues.Columns[0].ReadOnly = true;
			gcInputValues.Columns[0].DefaultCellStyle.BackColor = SystemColors.Control;
			pcDialog = new PanelControl { Dock = DockStyle.Bottom, Height = 40, Name = "pcDialog" };
			btnOk = new SimpleButton { Text = "OK", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Name = "btnOk" };
			// Cancel closes through its DialogResult; OK has none and closes only when btnOk_Click
			// sets DialogResult after every value parsed.
			btnCancel = new SimpleButton { Text = ilStandardLIB.RsrcMngr.GetStrRsrc("Cancel"), DialogResult = DialogResult.Cancel, Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Name = "btnCancel" };
			pcDialog.Controls.Add(btnOk);
			pcDialog.Controls.Add(btnCancel);
			Controls.Add(gcInputValues);
			Controls.Add(pcDialog);
			ClientSize = new Size(344, 260);
			// With a width of 344 this puts OK at x 182 and Cancel at x 260, 75 wide each with 3
			// pixels between.
			btnOk.Location = new Point(ClientSize.Width - 162, 9);
			btnCancel.Location = new Point(ClientSize.Width - 84, 9);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			Text = ilStandardLIB.RsrcMngr.GetStrRsrc("InputValues");
			btnOk.Click += btnOk_Click;
			foreach(ilNameValue v in m_Vals)
			{
				// Rows are added in list order and users cannot add or delete rows, so row i stays
				// m_Vals[i] in btnOk_Click.
				int r = gcInputValues.Rows.Add(v.Caption ?? v.Name, Convert.ToString(v.Value, CultureInfo.CurrentCulture));
				gcInputValues.Rows[r].Cells[1].ReadOnly = v.ReadOnly;
			}
		}
		public List<ilNameValue> Values { get { return m_Vals; } }

		void btnOk_Click(object sender, EventArgs e)
		{
			// Commits the cell being edited, so its text is in Value before it is read.
			gcInputValues.EndEdit();
			for(int i = 0; i < m_Vals.Count; i++)
			{
				ilNameValue v = m_Vals[i];
				if(v.ReadOnly) continue;
				string s = Convert.ToString(gcInputValues.Rows[i].Cells[1].Value, CultureInfo.CurrentCulture) ?? "";
				object val;
				if(!TryConvert(s, v.Value, out val))
				{
					// Values before the invalid one have already been written into the list; the
					// form stays open on the bad cell.
					MessageBox.Show(this, string.Format(ilStandardLIB.RsrcMngr.GetStrRsrc("InvalidValue") + ": {0}", v.Caption ?? v.Name), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					gcInputValues.CurrentCell = gcInputValues.Rows[i].Cells[1];
					return;
				}
				v.Value = val;
			}
			DialogResult = DialogResult.OK;
		}
		/// <summary>Converts the typed text to the type of the old value (numbers in the current or invariant culture).</summary>
		internal static bool TryConvert(string s, object old, out object val)
		{
			val = s;
			if(old is double || old is float || old is decimal)
			{
				double d;
				// Current culture first, then invariant: in a culture with a decimal comma, "1.5"
				// fails the first parse and gives 1.5 from the second.
				if(!double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d) && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return false;
				val = d;
			}
			else if(old is int)
			{
				int n;
				// int.TryParse uses the current culture.
				if(!int.TryParse(s, out n)) return false;
				val = n;
			}
			// Any other old type, null included, keeps the text as typed.
			return true;
		}
	}

	/// <summary>Side lengths of a drawn bar with the choice to adjust the figure to them.</summary>
	public class ShapeSidesFrm : ilInputValuesFrm
	{
		CheckEdit ceAdjust;
		public ShapeSidesFrm(Guid operationId, List<ilNameValue> vals, bool adjust) : base(operationId, vals)
		{
			Text = ilStandardLIB.RsrcMngr.GetStrRsrc("SideLengths");
			ceAdjust = new CheckEdit { Text = ilStandardLIB.RsrcMngr.GetStrRsrc("AdjustSides"), Checked = adjust, AutoSize = true, Location = new Point(8, 12) };
			// The checkbox sits at the left of the button panel.
			pcDialog.Controls.Add(ceAdjust);
		}
		public bool AdjustSides { get { return ceAdjust.Checked; } }
	}

	public static class InputValueFrm
	{
		/// <summary>Asks for one value; valueType "S" text, "N" number (with decimals, -1 any), "I" whole number. False on Cancel.</summary>
		public static bool GetValue(string caption, string label, string valueType, bool allowEmpty, int decimals, ref object value)
		{
			// For "N", a null or empty-string value starts as 0.0; for "I", null starts as 0; any
			// other type is shown as text.
			object old = valueType == "N" ? (object)Convert.ToDouble(value is string && (string)value == "" ? 0 : value ?? 0, CultureInfo.InvariantCulture)
				: valueType == "I" ? (object)Convert.ToInt32(value ?? 0) : Convert.ToString(value);
			var nv = new ilNameValue { Name = "Value", Caption = label, Value = old };
			while(true)
			{
				// The same nv is given to each new form, so after a refused empty answer the
				// dialog reopens showing that answer.
				using(var frm = new ilInputValuesFrm(Guid.Empty, new List<ilNameValue> { nv }))
				{
					frm.Text = caption;
					frm.ClientSize = new Size(344, 110);
					if(frm.ShowDialog(bririzoLib.ilLIB.MainForm) != DialogResult.OK) return false;
				}
				// Only text can come back empty: an empty "N" or "I" cell fails TryConvert and the
				// form stays open, so allowEmpty matters for "S".
				if(!allowEmpty && Convert.ToString(nv.Value).Trim() == "") continue;
				// Example: 3.14159 with decimals 2 gives 3.14; with -1 the double is kept as
				// parsed.
				value = nv.Value is double && decimals >= 0 ? Math.Round((double)nv.Value, decimals) : nv.Value;
				return true;
			}
		}
	}
}
