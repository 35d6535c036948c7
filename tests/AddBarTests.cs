/*
 * Drives the add-bar commands of an opened sheet end to end. Each test queues drawing-input points
 * or dialog answers first, then clicks a ribbon command, and the command consumes the queued input
 * while it runs. NewBar then checks the tree's focused node against the reloaded project row and
 * the saved sheet drawing, and returns the stored length in metres. During and PickShape only
 * schedule work for later, so they must be set up before the click that starts the command or
 * dialog they act on.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace quasaNex.Tests
{
	/// <summary>J14-J16, J18: add a bar by measuring, picking plan lines or a library shape.</summary>
	public class AddBarTests
	{
		/// <summary>
		/// El and Bar are created once and shared by every test in the class; LBar is the fixed id
		/// of the library row that PickShape focuses in the shape grid.
		/// </summary>
		static readonly Guid El = Guid.NewGuid(), Bar = Guid.NewGuid(), LBar = new Guid("7d3f5c41-0004-4f8e-8d04-000000000002");

		/// <summary>
		/// Builds an app whose project holds El with one bar, opens its sheet and focuses El, so
		/// the commands add new bars under El.
		/// </summary>
		static TestApp Open()
		{
			var app = new TestApp(p => TestApp.ElementWithBar(p, El, Bar));
			app.OpenSheet();
			app.Focus(El);
			return app;
		}
		/// <summary>
		/// xy holds x,y pairs, so it needs an even length; an odd count throws on xy[i + 1]. The
		/// Enter queued after the points ends the point input.
		/// </summary>
		static void Input(TestApp app, params double[] xy)
		{
			for(int i = 0; i < xy.Length; i += 2) app.Doc.vdDoc.Input.EnqueuePoint(xy[i], xy[i + 1]);
			app.Doc.vdDoc.Input.EnqueueEnter();
		}
		/// <summary>The focused node is a new bar of El with its code and weight, saved with its figure; returns its length.</summary>
		static double NewBar(TestApp app)
		{
			// The command leaves the new bar focused; comparing its id with Bar makes sure the
			// existing bar is not what gets checked.
			var n = app.TL.FocusedNode;
			Guid id = (Guid)n.GetValue("Id");
			Assert.Equal(El, n.GetValue("ParentId"));
			Assert.NotEqual(Bar, id);
			// Checks below run on the reloaded project, so they fail if the bar was only kept in
			// memory.
			var p = app.Reload();
			DataRow r = p.Data.Tables["RebarElmnts"].Rows.Find(id);
			Assert.Equal(r["MRECode"], n.GetValue("Code"));
			Assert.True((double)r["MREWeight"] > 0);
			// The tree shows the bar's weight as the node's Value, compared to three decimals.
			Assert.Equal((double)r["MREWeight"], Convert.ToDouble(n.GetValue("Value")), 3);
			// The sheet's saved drawing text must contain the bar id, which is how a figure is
			// tied to its bar.
			Assert.Contains(id.ToString(), p.GetSheetDoc(app.SheetId));
			return (double)r["MRELength"];
		}
		static void During(TestApp app, Action act)
		{
			// Polls every 50 ms on the UI thread until the document is inside a command and has
			// used up all queued input, then runs act once. The timer is disposed before act so it
			// cannot fire again.
			var t = new Timer { Interval = 50 };
			t.Tick += (s, e) => { if(app.Doc.vdDoc.InAction && app.Doc.vdDoc.Input.Count == 0) { t.Dispose(); act(); } };
			t.Start();
		}
		/// <summary>
		/// Registers handlers for both dialogs of the library-shape command before it runs: the
		/// picker focuses LBar and confirms, and the parameter form gets sideA.
		/// </summary>
		static void PickShape(double sideA, bool okParams = true)
		{
			// The parameter form is first checked for its default side of 100 and a preview image,
			// then given a non-numeric value so OK is refused with a message box that Press
			// answers. A nested Answer on the same form then enters sideA and presses OK, or
			// Cancel when okParams is false.
			TestApp.Answer(f => f is ShapeParamsFrm, f => {
				var g = TestApp.Field<DataGridView>(f, "gcInputValues");
				Assert.Equal("100", g.Rows[0].Cells[1].Value);	// 1 m in the drawing's cm
				Assert.NotNull(TestApp.Field<PictureEdit>(f, "peRebarElmnt").Image);
				TestApp.Press(DialogResult.OK, "MessageBoxForm");
				g.Rows[0].Cells[1].Value = "abc";
				TestApp.Field<SimpleButton>(f, "btnOk").PerformClick();	// refused: stays open
				TestApp.Answer(h => h == f, h => {
					g.Rows[0].Cells[1].Value = sideA.ToString();
					TestApp.Field<SimpleButton>(f, okParams ? "btnOk" : "btnCancel").PerformClick();
				});
			});
			TestApp.Answer(f => f is ShapeSelectFrm, f => {
				var v = TestApp.Field<GridView>(f, "xgvLibShapes");
				// LocateByValue searches from row 0 in the shape id column; the row handle it
				// returns becomes the focused row that sbOK acts on.
				v.FocusedRowHandle = v.LocateByValue(0, TestApp.Field<GridColumn>(f, "gcShpId"), LBar);
				TestApp.Field<SimpleButton>(f, "sbOK").PerformClick();
			});
		}

		[Fact]
		public void J14_MeasureBarWithArc()
		{
			using(var app = Open())
			{
				var q = app.Doc.vdDoc.Input;
				// Two points start the line; During then switches to the arc tool in the middle of
				// the command and adds its end point and the Enter.
				q.EnqueuePoint(0, 0); q.EnqueuePoint(100, 0);
				During(app, () => { app.Doc.bbiDrawingArc.PerformClick(); Input(app, 100, 100); });
				app.Click("bbiDrawingLineRebar");
				Assert.Equal(1 + Math.PI / 2, NewBar(app), 3);	// 100 cm line, then a half circle of 50 cm radius
				// Adding the bar must leave an item in the undo list.
				Assert.True(app.Doc.m_ActionsList.HasItems);
			}
		}

		[Fact]
		public void J15_SelectBarJoinsPlanLines()
		{
			using(var app = Open())
			{
				Input(app, 200, 0, 800, 100);	// the plan's bottom line, then its right one
				app.Click("bbiSelectingFigureRebar");
				// The expected value is the two picked lines joined into one bar, in metres.
				Assert.Equal(13, NewBar(app), 3);
			}
		}

		[Fact]
		public void J16_LibraryShapePlacedSized()
		{
			using(var app = Open())
			{
				// Insertion point for the shape that is placed after both dialogs are answered.
				app.Doc.vdDoc.Input.EnqueuePoint(300, 300);
				PickShape(150);
				app.Click("bbiLibraryFigureRebar");
				// 1.8 m is side A of 150 cm plus side B of 30 cm, the same total as the block's
				// polyline checked below.
				Assert.Equal(1.8, NewBar(app), 3);
				var ins = (vdInsert)app.Doc.vdDoc.ActiveLayOut.Entities.Last;
				// The insert is placed at the queued point.
				Assert.Equal(300, ins.InsertionPoint.x);
				Assert.Equal(180, ((vdPolyline)ins.Block.Entities[0]).Length(), 3);	// A 150 cm + B 30 cm
			}
		}

		[Fact]
		public void J18_EditorPlusReplacesBarFigure()
		{
			using(var app = Open())
			{
				var layer = app.Doc.vdDoc.Layers.AddItem(new vdLayer { Name = "Beam B1" });	// as adding the element leaves it
				// Tagging the layer with El's id ties the layer to the element.
				layer.SetXProp("MSRMNTGID", El.ToString());
				app.Focus(Bar);
				var ed = TestApp.Field<RebarElmntCtrl>(app.Tree, "m_RebarElmntCtrl");
				var menu = TestApp.Field<DevExpress.XtraBars.PopupMenu>(ed, "pmAddElmnt").Menu;
				// run clicks the plus button of the length row, then menu item number item, and
				// checks the saved length. It also checks that exactly one figure carries Bar's
				// id, so each item replaces the bar's figure instead of adding one.
				Action<int, double> run = (item, len) => {
					var plus = ed.pgcRebarElmnt.GetRowEditor(ed.pgcRebarElmnt.Rows["erMRELength"]);
					plus.Controls.OfType<Button>().First().PerformClick();
					Assert.True(menu.Visible);
					menu.Items[item].PerformClick();
					// Pumping messages lets the command finish before the project is read back.
					TestApp.Pump();
					Assert.Equal(len, (double)app.Reload().Data.Tables["RebarElmnts"].Rows.Find(Bar)["MRELength"], 3);
					Assert.Single(app.Doc.vdDoc.ActiveLayOut.Entities, f => f.GetXPropStr("MREId") == Bar.ToString());
				};
				// Input for item 0: a 100 cm line ended by Enter, stored as 1 m.
				Input(app, 0, 0, 100, 0);
				run(0, 1);
				// Item 1 picks the plan line at (200,0); the expected result is 8 m.
				Input(app, 200, 0);
				run(1, 8);
				// Item 2 places a library shape sized through PickShape, 1.8 m as in J16.
				app.Doc.vdDoc.Input.EnqueuePoint(300, 300);
				PickShape(150);
				run(2, 1.8);
			}
		}

		[Fact]
		public void PicksJoinAtTouchingEndsNotMeasuredOnes()
		{
			using(var app = Open())
			{
				var doc = app.Doc.vdDoc;
				// Adds a plan line from (350,200) down to (350,50).
				doc.ActiveLayOut.Entities.Add(new vdLine(new gPoint(350, 200), new gPoint(350, 50)) { Layer = doc.Layers.FindName("Plan") });
				// the L polyline, a line ending at its end (reversed), a line apart, the new bar's figure
				Input(app, 50, 200, 350, 120, 200, 0, 50, 200);
				app.Click("bbiSelectingFigureRebar");
				// 8.5 m comes only from the picks whose ends touch; the line standing apart adds
				// nothing.
				Assert.Equal(8.5, NewBar(app), 3);
				Input(app, 200, 0, 800, 100, 200, 500, 0, 100);	// the four sides of the plan
				app.Click("bbiSelectingFigureRebar");
				// Picking all four sides joins them into one closed polyline of 26 m, which the
				// close flag confirms.
				Assert.Equal(26, NewBar(app), 3);
				Assert.Equal(VdConstPlineFlag.PlFlagCLOSE, ((vdPolyline)doc.ActiveLayOut.Entities.Last).Flag);
			}
		}

		[Fact]
		public void CancelledCommandsAddNoFigure()
		{
			using(var app = Open())
			{
				var doc = app.Doc.vdDoc;
				// Counts of figures and of undeleted blocks taken before any command; every
				// cancelled command must leave both unchanged.
				int figs = doc.ActiveLayOut.Entities.Count, blocks = doc.Blocks.Count(b => !b.Deleted);
				bool lost = false;	// Esc pressed at once goes to the focused control, as the user's key does
				// OnKeyDown is invoked by reflection on the focused control, or on the main form
				// when no control has focus. If the queue is still empty afterwards, the key did
				// not reach the drawing input: lost is set and an Escape is queued so the command
				// still ends.
				During(app, () => { typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(TestApp.All(app.Main).FirstOrDefault(c => c.Focused) ?? app.Main, new object[] { new KeyEventArgs(Keys.Escape) }); if(lost = doc.Input.Count == 0) doc.Input.EnqueueEscape(); });
				app.Click("bbiDrawingLineRebar");
				Assert.False(lost);
				// A point followed by Escape cancels a second line command part way through.
				doc.Input.EnqueuePoint(0, 0); doc.Input.EnqueueEscape();
				app.Click("bbiDrawingLineRebar");
				// Cancel in the parameter form.
				PickShape(150, false);
				app.Click("bbiLibraryFigureRebar");
				// Cancel in the shape picker.
				TestApp.Answer(f => f is ShapeSelectFrm, f => TestApp.Field<SimpleButton>(f, "sbCancel").PerformClick());
				app.Click("bbiLibraryFigureRebar");
				// Escape at the insertion point, after both dialogs were confirmed.
				doc.Input.EnqueueEscape();
				PickShape(150);
				app.Click("bbiLibraryFigureRebar");
				Assert.Equal(figs, doc.ActiveLayOut.Entities.Count);
				Assert.Equal(blocks, doc.Blocks.Count(b => !b.Deleted));
				// El still has its six child nodes and the focused node's value is 0, so no bar
				// was added.
				Assert.Equal(6, app.Node(El).Nodes.Count);
				Assert.Equal(0d, app.TL.FocusedNode.GetValue("Value"));
			}
		}

		[Fact]
		public void ShapePickerListsElementShapesOfSidesNo()
		{
			// Each case opens the picker for the sample element whose id ends in c[0], with c[1]
			// sides, and expects c[2] rows in the library grid.
			using(var app = Open())
			foreach(int[] c in new[] { new[] { 1, 0, 5 }, new[] { 2, 0, 3 }, new[] { 2, 2, 1 }, new[] { 1, 2, 2 } })	// element, sides, shapes
			using(var f = new ShapeSelectFrm(app.Proj, app.Doc.vdDoc, new Guid("5b1d3a2f-0002-4d6c-8b02-00000000000" + c[0]), true, c[1], Guid.Empty))
			{
				// The grid is filled once the form is shown, so its row count is read only after
				// this.
				f.Show();
				Assert.Equal(c[2], TestApp.Field<GridView>(f, "xgvLibShapes").RowCount);
			}
		}
	}
}
