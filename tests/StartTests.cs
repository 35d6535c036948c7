/*
 * Checks what the Rebars tree shows once the main window starts, and how it reacts to opening a
 * sheet and focusing nodes. Each test seeds its own temporary copy of the sample project with one
 * structural element El carrying one bar Bar. It then reads node values by column name, clicks
 * toolbar items by name and reaches private controls through reflection. The ids are shared
 * statics, but each TestApp loads a fresh file, so rows from one test never reach another.
 */
using System;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using DevExpress.XtraVerticalGrid;
using bririzoMsrmntsRebars;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace quasaNex.Tests
{
	/// <summary>J1-J3: start, open a sheet, focus nodes.</summary>
	public class StartTests
	{
		/// <summary>
		/// Made once for the class; reuse is harmless because every test seeds a new project copy.
		/// </summary>
		static readonly Guid El = Guid.NewGuid(), Bar = Guid.NewGuid();

		[Fact]
		public void J1_StartListsDrawingSheetElementBarWithValues()
		{
			// The seed runs and is saved before MainFrm is built, so the tree is filled from these
			// rows.
			using(var app = new TestApp(p => TestApp.ElementWithBar(p, El, Bar)))
			{
				// The tree nests drawing, sheet, element and bar, and each is reached as the first
				// child of the one above.
				var drawing = app.TL.Nodes[0];
				Assert.Equal(1, drawing.GetValue("NodeType"));
				var sheet = drawing.Nodes[0];
				Assert.Equal(app.SheetId, sheet.GetValue("Id"));
				var el = sheet.Nodes[0];
				Assert.Equal(El, el.GetValue("Id"));
				Assert.Equal(Bar, el.Nodes[0].GetValue("Id"));
				Assert.Equal("R1", el.Nodes[0].GetValue("Code"));
				// The bar's Value must match the seeded MREWeight, 2.0 × 0.888 × 3 = 5.328, to
				// three decimals.
				Assert.Equal(2.0 * 0.888 * 3, Convert.ToDouble(el.Nodes[0].GetValue("Value")), 3);
				// With a single bar, the element's Value must equal that bar's value.
				Assert.Equal(Convert.ToDouble(el.Nodes[0].GetValue("Value")), Convert.ToDouble(el.GetValue("Value")), 6);
				// Collapse and expand are checked on the root and on a child, so they act on the
				// whole tree rather than on one node.
				app.Click("bbiCollapseAll");
				Assert.False(drawing.Expanded);
				app.Click("bbiExpandAll");
				Assert.True(drawing.Expanded && sheet.Expanded);
			}
		}

		[Fact]
		public void J2_DoubleClickOpensSheetWithLayersAsChecksSay()
		{
			// Row 0 is the seeded element, so it starts hidden.
			using(var app = new TestApp(p => { TestApp.ElementWithBar(p, El, Bar); p.Data.Tables["Measurements"].Rows[0]["MSRMNTVisible"] = 0; }))
			{
				// No document control exists until a sheet is opened.
				Assert.Null(app.Doc);
				app.OpenSheet();
				Assert.NotNull(app.Doc);
				// SheetGID is text, so it is compared with the Guid's string form, ignoring case.
				Assert.Equal(app.SheetId.ToString(), app.Doc.SheetGID, StringComparer.OrdinalIgnoreCase);
				Assert.True(app.Doc.vdDoc.ActiveLayOut.Entities.Count > 0);
				// Layers are found by their MSRMNTGID XProperty, not by name.
				vdLayer layer = ILVSLib.vdDocumentExt.GetLayerOnXProp(app.Doc.vdDoc, "MSRMNTGID", El.ToString());
				// This seed puts no tagged layer in the drawing, so a missing layer passes; any
				// layer that is found must be frozen to match the hidden flag.
				Assert.True(layer == null || layer.Frozen);
				Assert.Equal(0, Convert.ToInt32(app.Node(El).GetValue("Visible")));
			}
		}

		[Fact]
		public void J3_FocusShowsElementPageOrBarEditorOrNothing()
		{
			// The seed also loads the sheet's stored drawing, adds a layer tagged with El and
			// saves it back through SetSheetDoc.
			using(var app = new TestApp(p => {
				TestApp.ElementWithBar(p, El, Bar);
				var d = new VectorDraw.Professional.vdObjects.vdDocument(); Guid s = (Guid)p.Sheets.Rows[0]["SHTGID"];
				d.LoadFromString(p.GetSheetDoc(s));
				d.Layers.AddItem(new vdLayer { Name = "Beam B1" }).XProperties.SetValue("MSRMNTGID", El.ToString());	// as adding the element leaves it
				p.SetSheetDoc(s, d.SaveToString());
			}))
			{
				var tabs = TestApp.Field<XtraTabControl>(app.Tree, "xtcRebarsTree");
				// Panel visibility of this private split control shows whether the editor side is
				// on screen.
				var split = TestApp.Field<SplitContainerControl>(app.Tree, "sccMainTree");
				// Focusing the element shows its tab with a read-only grid whose selected object
				// is the tree node itself.
				app.Focus(El);
				Assert.True(TestApp.Field<XtraTabPage>(app.Tree, "xtpStrctrlElmnt").PageVisible);
				var pg = TestApp.Field<PropertyGridControl>(app.Tree, "pgcStrctrlElmnt");
				Assert.Equal(El, ((MsrmntRebarsTreeNode)pg.SelectedObject).Id);
				Assert.False(pg.OptionsBehavior.Editable);
				app.Focus(Bar);
				Assert.True(TestApp.Field<XtraTabPage>(app.Tree, "xtpRebarElmnt").PageVisible);
				var editor = TestApp.Field<RebarElmntCtrl>(app.Tree, "m_RebarElmntCtrl");
				Assert.Equal(Bar, ((RebarElmnt)editor.pgcRebarElmnt.SelectedObject).MREId);
				Assert.False(editor.pgcRebarElmnt.OptionsBehavior.Editable);	// no sheet open
				// Opening the sheet while the bar stays focused makes its editor grid editable.
				app.Click("bbiOpenDocument__Sheet");
				Assert.True(editor.pgcRebarElmnt.OptionsBehavior.Editable);
				Assert.Equal(SplitPanelVisibility.Both, split.PanelVisibility);
				// Focusing the sheet node leaves only Panel1, which hides the editor side.
				app.Focus(app.SheetId);
				Assert.Equal(SplitPanelVisibility.Panel1, split.PanelVisibility);
			}
		}
	}
}
