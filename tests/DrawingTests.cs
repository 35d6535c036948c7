/*
 * Exercises figure editing in an opened sheet's drawing: move, rotate, mirror, grips, polyline
 * nodes, selection, deletion, the rebar table, the right-click menu and undo. Each test draws a
 * three-point bar with DrawBar, then works the canvas by raising its protected mouse handlers
 * through reflection, or by clicking ribbon items. It then checks the figure, the project row, the
 * editor text and the tree node. Saved reloads the project and parses the sheet's stored drawing,
 * so checks on it pass only for changes that were written back.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using bririzoMsrmntsBase;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace quasaNex.Tests
{
	// J27-J34: the drawing (DocCtrl with OperationModeRebars)
	public class DrawingTests : IDisposable
	{
		static readonly Guid El = Guid.NewGuid(), Bar = Guid.NewGuid();
		/// <summary>
		/// Flags for the non-public instance methods called through reflection.
		/// </summary>
		static readonly BindingFlags NP = BindingFlags.NonPublic | BindingFlags.Instance;
		// El with Bar (no figure) and a second element
		readonly TestApp app = new TestApp(p => {
			TestApp.ElementWithBar(p, El, Bar);
			DataTable t = p.Data.Tables["Measurements"];
			// The new measurement row copies the first row's values, then gets its own id and its
			// own layer name and description.
			DataRow m = t.NewRow(); m.ItemArray = t.Rows[0].ItemArray;
			m["MSRMNTGID"] = Guid.NewGuid(); m["MSRMNTLayerName"] = m["MSRMNTDescr"] = "Beam B2";
			t.Rows.Add(m);
		});
		/// <summary>
		/// Each test gets a new app from the field initializer, and the app is disposed here.
		/// </summary>
		public void Dispose() { app.Dispose(); }
		vdDocument Dc => app.Doc.vdDoc;

		/// <summary>
		/// Draws under El a polyline from (x,150) to (x+200,150) to (x+200,200). With x at 100 that
		/// is 200 cm plus 50 cm, the 2.5 m the tests expect. The sheet is opened and El focused
		/// only on the first call.
		/// </summary>
		vdPolyline DrawBar(double x = 100)
		{
			if(app.Doc == null) { app.OpenSheet(); app.Focus(El); }
			var q = Dc.Input;
			q.EnqueuePoint(x, 150); q.EnqueuePoint(x + 200, 150); q.EnqueuePoint(x + 200, 200); q.EnqueueEnter();
			app.Click("bbiDrawingLineRebar");
			return (vdPolyline)Dc.ActiveLayOut.Entities.Last;
		}
		/// <summary>
		/// The bar id that a figure carries in its MREId property.
		/// </summary>
		static Guid Id(vdPrimary f) { return new Guid(f.GetXPropStr("MREId")); }
		/// <summary>
		/// Reads a column of the bar's row in the in-memory project; the result is null once the
		/// row is gone.
		/// </summary>
		object Val(Guid id, string col = "MRELength") { var r = app.Proj.Data.Tables["RebarElmnts"].Rows.Find(id); return r?[col]; }
		/// <summary>
		/// Text currently shown by the editor's length row.
		/// </summary>
		string Editor() { var pg = TestApp.Field<RebarElmntCtrl>(app.Tree, "m_RebarElmntCtrl").pgcRebarElmnt; return pg.GetRowEditor(pg.Rows["erMRELength"]).Text; }
		// b down at (x,y), up at (x2,y2) on the canvas; then item (popup) clicked
		void Mouse(MouseButtons b, double x, double y, double x2, double y2, BarItem item = null)
		{
			// Any open right-click menu is closed first, so the new events reach the canvas.
			var c = TestApp.Field<Control>(app.Doc, "m_Canvas");
			app.Doc.ppRightClick.Menu.Close(); TestApp.Pump();
			foreach(var m in new[] { "OnMouseDown", "OnMouseUp" }) {
				// Each world point is converted to screen pixels and rounded to the nearest pixel
				// by adding .5 before truncation.
				var s = ((VectorDraw.Professional.Control.vdCanvas)c).WorldToScreen(m == "OnMouseUp" ? new gPoint(x2, y2) : new gPoint(x, y));
				typeof(Control).GetMethod(m, NP).Invoke(c, new object[] { new MouseEventArgs(b, 1, (int)(s.X + .5f), (int)(s.Y + .5f), 0) });
			}
			TestApp.Pump();
			// The popup opened by the right click is closed, and the item is then clicked
			// directly.
			if(item != null) { app.Doc.ppRightClick.Menu.Close(); item.PerformClick(); TestApp.Pump(); }
		}
		void Pick(double x, double y) { Mouse(MouseButtons.Left, x, y, x, y); }
		void Right(double x, double y, BarItem item = null) { Mouse(MouseButtons.Right, x, y, x, y, item); }
		/// <summary>
		/// Calls the mode's private SelectFigure on the grip selection and returns whether it
		/// selected the figure.
		/// </summary>
		bool Select(vdFigure f) { return (bool)typeof(OperationModeRebars).GetMethod("SelectFigure", NP).Invoke(app.Doc.OperationMode, new object[] { Dc.GripSelection, f }); }
		vdAlcTable Table()
		{
			// Finds the toolbar drop-down linked to the table item; showing it once fills its item
			// links. Two links are expected, and the first one inserts a table as the last entity.
			var dd = TestApp.All(app.Doc).OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripDropDownButton>()).First(v => ((BarItemLink)v.Tag).Item == app.Doc.bbiRebarTables);
			dd.ShowDropDown(); dd.HideDropDown();
			Assert.Equal(2, app.Doc.bbiRebarTables.ItemLinks.Count);
			app.Doc.bbiRebarTables.ItemLinks[0].Item.PerformClick();
			return (vdAlcTable)Dc.ActiveLayOut.Entities.Last;
		}
		/// <summary>
		/// Loads the sheet's drawing, as saved, into a new document.
		/// </summary>
		vdFigure[] Saved() { var d = new vdDocument(); d.LoadFromString(app.Reload().GetSheetDoc(app.SheetId)); return d.ActiveLayOut.Entities.ToArray(); }
		static void At(vdPolyline pl, int i, double x, double y) { Assert.Equal(x, pl.VertexList[i].x, 6); Assert.Equal(y, pl.VertexList[i].y, 6); }

		[Fact]
		public void J27_MoveRotateMirror()
		{
			var pl = DrawBar();
			var d = app.Doc;
			Pick(200, 150);
			var q = Dc.Input;
			// Moving from (100,150) to (110,160) shifts the bar by (10,10), so its first vertex
			// lands at (110,160).
			q.EnqueuePoint(100, 150); q.EnqueuePoint(110, 160);
			d.bbiMove__Selection.PerformClick();
			At(pl, 0, 110, 160);
			// Rotates about (110,160) toward a point straight above it. The third vertex, at
			// (310,210) after the move, is (200,50) from the centre; a quarter turn makes that
			// (-50,200), which puts the vertex at (60,360).
			q.EnqueuePoint(110, 160); q.EnqueuePoint(110, 260);
			d.bbiRotate__Selection.PerformClick();
			At(pl, 2, 60, 360);
			d.bbiRotate_Clockwise90.PerformClick();
			At(pl, 2, 185, 285);
			d.bbiRotate_Anticlockwise90.PerformClick();
			d.bbiMirrorHorizontally.PerformClick();
			d.bbiMirrorVertically.PerformClick();
			At(pl, 2, 110, 160);
			// Moving, turning and mirroring keep the stored length at 2.5 m, and the saved drawing
			// has the same final vertex.
			Assert.Equal(2.5, Val(Id(pl)));
			At(Saved().OfType<vdPolyline>().Last(), 2, 110, 160);
		}

		[Fact]
		public void J28_GripAndNodeEdits()
		{
			var pl = DrawBar();
			Guid id = Id(pl);
			Pick(200, 150);
			// Dragging the grip at the bar's end (300,200) to (300,300) lengthens the last side;
			// the stored length follows the figure's length in metres, rounded to three decimals.
			Mouse(MouseButtons.Left, 300, 200, 300, 300);
			Assert.Equal(Math.Round(pl.Length() / 100, 3), (double)Val(id), 3);
			Assert.Equal(Val(id).ToString(), Editor());
			Assert.Equal(Val(id, "MREWeight"), app.Node(id).GetValue("Value"));
			Assert.True(app.Doc.bbiUndo.Enabled);
			// Right-clicking the bar and choosing add-node gives a fourth vertex; deleting one
			// brings the saved figure back to three.
			Right(200, 150, app.Doc.bbiAddNodeToPolyline);
			Assert.Equal(4, pl.VertexList.Count);
			Right(300, 150, app.Doc.bbiDeleteNodeFromPolyline);
			Assert.Equal(3, Saved().OfType<vdPolyline>().Last().VertexList.Count);
			// On a locked layer a grip drag leaves the first vertex where it was.
			pl.Layer.Lock = true;
			Mouse(MouseButtons.Left, 100, 150, 100, 100);
			At(pl, 0, 100, 150);
		}

		[Fact]
		public void J29_Selection()
		{
			var pl = DrawBar();
			var grips = Dc.GripSelection;
			// The sheet node is focused first, to show that picking the figure focuses its bar in
			// the tree.
			app.Focus(app.SheetId);
			Pick(200, 150);
			Assert.True(grips.Count == 1 && grips.Contains(pl) && Id(pl).Equals(app.TL.FocusedNode.GetValue("Id")));
			// A child line is linked to the bar by MREId and to the polyline by its handle;
			// selecting the child must select the parent polyline.
			var child = new vdLine(new gPoint(0, 0), new gPoint(1, 1)) { Layer = pl.Layer };
			child.SetXProp("MREId", Id(pl));
			child.SetXProp("ComplexFigureChildId", pl.Handle);
			Dc.ActiveLayOut.Entities.Add(child);
			grips.Clear();
			Assert.True(Select(child) && grips.Contains(pl));
			var tbl = Table();
			// A table is selected on its own, replacing the bar in the selection.
			Assert.True(Select(tbl) && grips.Count == 1 && grips.Contains(tbl));
		}

		[Fact]
		public void J30_DeleteBarFigure()
		{
			Guid id = Id(DrawBar());
			app.Focus(app.SheetId);
			Pick(200, 150);
			Assert.Equal("2.5", Editor());
			// Deleting the figure keeps the bar's row but sets its length to 0. The editor and the
			// tree also show 0, and the saved drawing loses the figure.
			app.Doc.bbiDeleteX__Selected.PerformClick();
			Assert.Equal(0d, Val(id));
			Assert.Equal("0", Editor());
			Assert.Equal(0d, app.Node(id).GetValue("Value"));
			Assert.DoesNotContain(Saved(), f => f.GetXPropStr("MREId") == id.ToString());
		}

		[Fact]
		public void J31_Table()
		{
			DrawBar();
			var tbl = Table();
			// Tables go on their own layer. Cells holds three rows, one of them naming R1, and the
			// name in the third image slot must be a block of the document.
			Assert.Equal("_MsrmntTables", tbl.Layer.Name);
			Assert.Equal(3, tbl.Cells.Count);
			Assert.Contains(tbl.Cells, r => r.Contains("R1"));
			Assert.NotNull(Dc.Blocks.FindName(tbl.Images[2]));
			Assert.Single(Saved().OfType<vdAlcTable>());
		}

		[Fact]
		public void J33_Popup()
		{
			var pl = DrawBar();
			var d = app.Doc;
			var tbl = Table();
			Right(200, 150);
			// A right click on the bar enables the node, layer and undo items, but not table
			// export or terminate.
			Assert.True(d.bbiAddNodeToPolyline.Enabled && d.bbiDeleteNodeFromPolyline.Enabled && d.bbiFigLayerVisOnly.Enabled && d.bbiUndo.Enabled && !d.bbiExportTableToXls.Enabled && !d.bbiTerminateJob.Enabled);
			// A point just inside the table's top-left corner hits the table and switches the menu
			// to table items.
			Right(tbl.InsertionPoint.x + 1, tbl.InsertionPoint.y - 1);
			Assert.True(d.bbiExportTableToXls.Enabled && !d.bbiAddNodeToPolyline.Enabled);
			// Hiding the bar's layer freezes it and sets El's Visible to 0; showing all layers
			// reverses both.
			Right(200, 150, d.bbiFigLayerNonVis);
			Assert.True(pl.Layer.Frozen && app.Node(El).GetValue("Visible").Equals(0));
			Right(600, 600, d.bbiShowAllLayers);
			Assert.True(!pl.Layer.Frozen && app.Node(El).GetValue("Visible").Equals(1));
			// Showing only the bar's layer freezes the others, such as Plan.
			Right(200, 150, d.bbiFigLayerVisOnly);
			Assert.True(Dc.Layers.FindName("Plan").Frozen && !pl.Layer.Frozen);
			// Node editing is disabled on a locked layer.
			pl.Layer.Lock = true;
			Right(200, 150);
			Assert.False(d.bbiAddNodeToPolyline.Enabled);
		}

		[Fact]
		public void J34_Undo()
		{
			Guid id = Id(DrawBar());
			// Runs two rounds of a grip drag and then undo. The first round moves the tree focus
			// before undoing; the second adds a Move and undoes it on its own first.
			for(int i = 0; i < 2; i++) {
				Pick(200, 150);
				Mouse(MouseButtons.Left, 300, 200, 300, 300);
				if(i == 0) app.Focus(app.SheetId);
				else {	// a Move then Undo reverts only the move
					Dc.Input.EnqueuePoint(0, 0); Dc.Input.EnqueuePoint(50, 0);
					app.Doc.bbiMove__Selection.PerformClick();
					app.Doc.bbiUndo.PerformClick(); TestApp.Pump();
					At((vdPolyline)Dc.ActiveLayOut.Entities.Last, 0, 100, 150);
					Assert.NotEqual(2.5, Val(id));	// the grip edit stays
				}
				// Undo restores the 2.5 m length and the end vertex, refocuses the bar and shows
				// both tree panels.
				app.Doc.bbiUndo.PerformClick(); TestApp.Pump();
				Assert.Equal(2.5, Val(id));
				At((vdPolyline)Dc.ActiveLayOut.Entities.Last, 2, 300, 200);
				Assert.Equal(id, app.TL.FocusedNode.GetValue("Id"));
				Assert.Equal(SplitPanelVisibility.Both, TestApp.Field<SplitContainerControl>(app.Tree, "sccMainTree").PanelVisibility);
			}
			At(Saved().OfType<vdPolyline>().Last(), 2, 300, 200);
			// One more undo removes the bar's drawing, its row and its node, leaving a text as the
			// last entity.
			app.Doc.bbiUndo.PerformClick(); TestApp.Pump();
			Assert.Null(Val(id));
			Assert.Null(app.Node(id));
			Assert.IsType<vdText>(Dc.ActiveLayOut.Entities.Last);
		}

		[Fact]
		public void Rules()
		{
			app.OpenSheet();
			var d = app.Doc;
			int v = app.Proj.Version;
			// Undo with nothing done leaves the project version unchanged and Undo disabled.
			d.Undo();
			Assert.Equal(v, app.Proj.Version);
			Assert.False(d.bbiUndo.Enabled);
			app.Focus(El);
			var pl = DrawBar();
			// Only the first four property names count as changing the figure; the rest, including
			// the empty name, do not.
			var names = new[] { "VertexList", "startpoint", "EndPoint", "InsertionPoint", "Vertex", "Point", "Layer", "" };
			for(int i = 0; i < names.Length; i++) Assert.Equal(i < 4, d.OperationMode.FigIsModified(pl, names[i]));
			// A click on empty space clears the selection.
			Pick(400, 100);
			Assert.Empty(Dc.GripSelection);
			// pl2 is drawn with another tree node focused; SelectFigure then accepts pl but
			// refuses pl2.
			app.TL.SetFocusedNode(app.TL.Nodes[0].Nodes[0].Nodes[1]);
			var pl2 = DrawBar(450);
			Assert.True(Select(pl) && !Select(pl2));
			var tbl = Table();
			string tblId = tbl.GetXPropStr("RebarsTableId");
			// Deleting the picked table removes only the table, every block whose name holds its
			// table id, and the table in the saved drawing.
			Pick(tbl.InsertionPoint.x + 1, tbl.InsertionPoint.y - 1);
			d.bbiDeleteX__Selected.PerformClick();
			Assert.True(tbl.Deleted && !pl.Deleted);
			Assert.DoesNotContain(Dc.Blocks, b => b.Name.Contains(tblId));
			Assert.Empty(Saved().OfType<vdAlcTable>());
		}
	}
}
