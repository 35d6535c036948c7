/*
 * Tests the Excel exports: the tree grouped by WBS item with totals, a rebar table's cells, the
 * editor's rows, and refusal when the target file is held open. Seed adds two copies of the first
 * bar. SaveAs answers the save dialog with a temporary path that Dispose deletes, and Read loads
 * the workbook back with MiniExcel as pipe-joined rows, header first, with doubles rounded to
 * three places.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using bririzoLib.bririzoServices;
using bririzoMsrmntsRebars;
using HostServices;
using MiniExcelLibs;
using VectorDraw.Geometry;
using Xunit;

namespace quasaNex.Tests
{
	// J9, J32, J35 and a file that is open.
	public class ExportTests : IDisposable
	{
		static readonly Guid Bar = Guid.NewGuid();
		/// <summary>
		/// A new temporary file path for each test instance.
		/// </summary>
		readonly string Xlsx = Path.GetTempPath() + Guid.NewGuid() + ".xlsx";
		public void Dispose() { File.Delete(Xlsx); }

		// R3 copies R1 before, R2 after R1 gets a WBS item.
		static void Seed(Project p)
		{
			TestApp.ElementWithBar(p, Guid.NewGuid(), Bar);
			DataTable t = p.Data.Tables["RebarElmnts"];
			foreach(string c in new[] { "R3", "R2" }) {
				// Copies every column except the first, which gets a new id.
				DataRow r = t.Rows.Add(t.Rows[0].ItemArray.Select((v, i) => i == 0 ? Guid.NewGuid() : v).ToArray());
				r["MRECode"] = c; r["MRETotalBarsNo"] = 1; r["MREWeight"] = 1.5;
				// This runs inside the loop, so the copy order decides which copy shares R1's WBS
				// item.
				t.Rows[0]["MREWBSId"] = p.WBS.Rows[0]["WPGID"];
			}
		}
		/// <summary>
		/// Answers the follow-up question with No.
		/// </summary>
		static readonly Action<Form> No = f => f.DialogResult = DialogResult.No;
		// Saves as Xlsx; msg answers the message after.
		void SaveAs(Action<Form> msg = null)
		{
			TestApp.Answer(f => f.GetType().Name == "DialogForm", f => {
				// The path goes into the editable combo of the save dialog, and the dialog's
				// accept button confirms it.
				TestApp.All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Xlsx;
				((Button)f.AcceptButton).PerformClick();
			});
			if(msg != null) TestApp.Answer(f => f.Name == "XtraMessageBoxForm", msg);
		}
		List<string> Read()
		{
			// Rows come back as dictionaries keyed by header, and the first line is built from
			// those keys.
			var q = MiniExcel.Query(Xlsx, useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
			return new[] { q[0].Keys.ToList<object>() }.Concat(q.Select(r => r.Values.ToList()))
				.Select(r => string.Join("|", r.Select(v => v is double ? Math.Round((double)v, 3) : v))).ToList();
		}

		[Fact]
		public void J9_TreeExportsByWBSItemWithTotals()
		{
			using(var app = new TestApp(Seed))
			{
				string w = app.Proj.WBS.Rows[0]["WPDescr"] + "|";
				SaveAs(No);
				app.Click("bbiExportInternalData");
				// R1 and R2 share the WBS item, totalling 4 bars and 5.328 + 1.5 = 6.828 kg; R3
				// has no item and is totalled alone.
				Assert.Equal(new[] { "WBS item|Code|Description|Size|Total bars|Length (m)|Weight (kg)", w + "R1|Bottom bar|Ø12|3|2|5.328",
					w + "R2|Bottom bar|Ø12|1|2|1.5", w + "Total|||4||6.828", "|R3|Bottom bar|Ø12|1|2|1.5", "|Total|||1||1.5" }, Read());
			}
		}

		[Fact]
		public void J32_TableMenuExportsCells()
		{
			using(var app = new TestApp(Seed))
			{
				app.OpenSheet();
				var tbl = new RebarsTable(app.Proj).BuildTable(app.Doc.vdDoc, app.SheetId, new RebarsTableSpec(BririzoAppServices.Lib.RebarTablesSpecs.Rows[0]["DSId"] + ""));
				var cv = TestApp.Find<VectorDraw.Professional.Control.vdCanvas>(app.Doc);
				var p = cv.WorldToScreen(new gPoint(tbl.InsertionPoint.x + tbl.TextHeight, tbl.InsertionPoint.y - tbl.TextHeight));
				// A right click inside the table's first cell picks the table that the export then
				// acts on.
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cv, new object[] { new MouseEventArgs(MouseButtons.Right, 1, (int)p.X, (int)p.Y, 0) });
				SaveAs(No);
				app.Doc.bbiExportTableToXls.PerformClick();
				Assert.Equal(tbl.Cells.Select(r => string.Join("|", r)), Read());
			}
		}

		[Fact]
		public void J35_MainExportsEditorRows()
		{
			using(var app = new TestApp(Seed))
			{
				app.Focus(Bar);
				// No follow-up message is answered in this test.
				SaveAs();
				((ToolStripMenuItem)app.Main.MainMenuStrip.Items[0]).DropDownItems["miExportToXLS"].PerformClick();
				var rows = Read();
				Assert.Equal("Name|Value", rows[0]);
				Assert.Contains("Bar visibility|Show bar", rows);
				Assert.Contains("WBS item|" + app.Proj.WBS.Rows[0]["WPDescr"], rows);
			}
		}

		[Fact]
		public void OpenFileIsRefusedAndKept()
		{
			using(var app = new TestApp(Seed))
			using(var held = File.Open(Xlsx, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			{
				// One byte is written through the held handle; after the refused export the file
				// still has a length of 1.
				held.WriteByte(7);
				string msg = null;
				TestApp.Press(DialogResult.OK, "MessageBoxForm");
				SaveAs(f => { msg = TestApp.All(f).OfType<Label>().First().Text; f.Close(); });
				app.Click("bbiExportInternalData");
				Assert.StartsWith("The file is open", msg);
				Assert.Equal(1, held.Length);
			}
		}
	}
}
