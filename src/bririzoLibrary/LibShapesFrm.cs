/*
 * Builds a modal shape-picker dialog entirely in code. A grid fills the form and a bottom panel
 * holds three buttons whose DialogResult values (OK, No, Cancel) tell the caller which one closed
 * it. The constructor lays everything out and then calls the virtual Init, so a derived form can
 * adjust the controls once they exist. The form owns the bar manager and disposes it with itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using ILStandardLIB;
using ILVSLib;

namespace bririzoLibrary
{
	/// <summary>Grid of library shapes with OK, None (no shape) and Cancel.</summary>
	public class LibShapesFrm : ilForm
	{
		protected SimpleButton sbOK, sbNone, sbCancel;
		protected BarManager bmLibShapes;
		protected GridControl xgLibShapes;
		protected GridView xgvLibShapes;
		protected GridColumn gcShpId, gcShpDescr;

		public LibShapesFrm() : this(null, false) { }
		public LibShapesFrm(string caption, bool enableNone)
		{
			Text = caption ?? ilStandardLIB.RsrcMngr.GetStrRsrc("LibraryShapes");
			ShowInTaskbar = false;
			MinimizeBox = false;
			ClientSize = new Size(600, 420);
			bmLibShapes = new BarManager();
			bmLibShapes.Bars.Add(new Bar { BarName = "Tools", Text = "Tools" });
			xgvLibShapes = new GridView();
			xgLibShapes = new GridControl { Dock = DockStyle.Fill, Name = "xgLibShapes" };
			xgLibShapes.MainView = xgvLibShapes;
			// Unlike gcShpDescr, this column sets no Visible or VisibleIndex; it is still added to
			// the view, so its ShpId field stays reachable through the column.
			gcShpId = new GridColumn { FieldName = "ShpId", Name = "gcShpId", Caption = "ShpId" };
			gcShpDescr = new GridColumn { FieldName = "ShpDescr", Name = "gcShpDescr", Caption = ilStandardLIB.RsrcMngr.GetStrRsrc("Description"), Visible = true, VisibleIndex = 0, Width = 300 };
			xgvLibShapes.Columns.AddRange(new[] { gcShpId, gcShpDescr });
			var pc = new PanelControl { Dock = DockStyle.Bottom, Height = 40, Width = ClientSize.Width };	// the buttons keep their distance from its right edge
			sbOK = NewButton("OK", DialogResult.OK, 3);
			sbNone = NewButton(ilStandardLIB.RsrcMngr.GetStrRsrc("None"), DialogResult.No, 2);
			sbCancel = NewButton(ilStandardLIB.RsrcMngr.GetStrRsrc("Cancel"), DialogResult.Cancel, 1);
			pc.Controls.AddRange(new Control[] { sbOK, sbNone, sbCancel });
			Controls.Add(xgLibShapes);
			Controls.Add(pc);
			CancelButton = sbCancel;
			// Init comes last, after every button exists; an override runs before the derived
			// constructor's own body.
			Init(enableNone);
		}
		/// <summary>
		/// fromRight counts 81-pixel slots (75 width plus a 6 gap) from the right edge. With width
		/// 600: OK (3) sits at x 357, None (2) at 438 and Cancel (1) at 519, which ends at 594 and
		/// leaves 6 pixels. The right anchor keeps that spacing when the form is resized.
		/// </summary>
		SimpleButton NewButton(string text, DialogResult res, int fromRight)
		{
			return new SimpleButton { Text = text, DialogResult = res, Size = new Size(75, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right,
				Location = new Point(ClientSize.Width - fromRight * 81, 9) };
		}
		/// <summary>None is offered only when a shape may be left unchosen.</summary>
		protected virtual void Init(bool enableNone)
		{
			sbNone.Visible = enableNone;
		}
		protected override void Dispose(bool disposing)
		{
			// The bar manager is created here, so it is disposed here before the base form.
			if(disposing) bmLibShapes.Dispose();
			base.Dispose(disposing);
		}
	}
}
