/*
 * A dialog that edits a structural element's description, code and colour. The element is changed
 * only when OK is pressed with a non-blank description. Cancel leaves the element as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using bririzoMsrmntsRebars;
using ILStandardLIB;
using ILVSLib;

namespace bririzoMsrmntsBaseUI
{
	/// <summary>Description, code and colour of a structural element.</summary>
	public class StrctrlElmntFrm : ilForm
	{
		readonly StrctrlElmnt m_Elmnt;
		readonly TextBox m_Descr, m_Code;
		readonly Button m_Color;

		public StrctrlElmntFrm(OperationModeBase operationMode, StrctrlElmnt elmnt) : base(operationMode.DocCtrl.OperationId)
		{
			m_Elmnt = elmnt;
			Text = ilStandardLIB.RsrcMngr.GetStrRsrc("StructuralElement");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 150);
			m_Descr = new TextBox { Text = elmnt.Descr, Location = new Point(110, 12), Width = 236, Name = "teDescr" };
			m_Code = new TextBox { Text = elmnt.Code, Location = new Point(110, 42), Width = 120, Name = "teCode" };
			// The button's BackColor holds the chosen colour until OK copies it into the element.
			m_Color = new Button { Location = new Point(110, 72), Size = new Size(120, 23), BackColor = elmnt.Color, FlatStyle = FlatStyle.Flat, Name = "ceColor" };
			m_Color.Click += (s, e) =>
			{
				using(var dlg = new ColorDialog { Color = m_Color.BackColor })
					if(dlg.ShowDialog(this) == DialogResult.OK) m_Color.BackColor = dlg.Color;
			};
			// The labels sit at y 15, 45 and 75, each 3 pixels below its field at 12, 42 and 72.
			int y = 15;
			foreach(string key in new[] { "Description", "Code", "Color" })
			{
				Controls.Add(new Label { Text = ilStandardLIB.RsrcMngr.GetStrRsrc(key), Location = new Point(12, y), AutoSize = true });
				y += 30;
			}
			// OK sets no DialogResult of its own. The click handler sets it only after the check,
			// so Enter through AcceptButton is checked as well.
			var ok = new SimpleButton { Text = "OK", Location = new Point(190, 114), Size = new Size(75, 23), Name = "sbOK" };
			var cancel = new SimpleButton { Text = ilStandardLIB.RsrcMngr.GetStrRsrc("Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(271, 114), Size = new Size(75, 23), Name = "sbCancel" };
			ok.Click += (s, e) =>
			{
				// A blank or whitespace-only description keeps the dialog open and puts the focus
				// on that field.
				if(m_Descr.Text.Trim() == "") { m_Descr.Focus(); return; }
				m_Elmnt.Descr = m_Descr.Text.Trim();
				m_Elmnt.Code = m_Code.Text.Trim();
				m_Elmnt.Color = m_Color.BackColor;
				DialogResult = DialogResult.OK;
			};
			Controls.AddRange(new Control[] { m_Descr, m_Code, m_Color, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
