/*
 * Tests the rebar element editor, both docked in the tree panel and in its floating form, against
 * a drawn bar. Drawn builds the sample, draws a 130 cm bar and stores the editor in ed, which
 * every row helper uses; J26 switches ed to the floating form's editor. Set writes a row according
 * to its editor kind: a combo by index or item text, a spinner by int, and otherwise its text.
 * Dialogs opened by editor buttons are answered by handlers registered before the click, and Saved
 * reloads the project to read what was written.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using bririzoMediatorLib;
using bririzoMsrmntsRebars;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using ILVSLib;
using VectorDraw.Professional.vdFigures;
using Xunit;
using R = ILStandardLIB.ilStandardLIB;

namespace quasaNex.Tests
{
	/// <summary>J17, J19-J26: the rebar element editor.</summary>
	public class EditorTests
	{
		static readonly Guid El = Guid.NewGuid(), Bar = Guid.NewGuid(), LBar = new Guid("7d3f5c41-0004-4f8e-8d04-000000000002");
		/// <summary>
		/// The editor that Drawn found; all the property-grid helpers act on it.
		/// </summary>
		RebarElmntCtrl ed;

		/// <summary>The sample with an element, its sheet open and a bar drawn by Add bar > Measure bar (100 + 30 cm), in the docked editor.</summary>
		TestApp Drawn(Action<DataRow> sheet = null)
		{
			// When sheet is given, it edits the first Sheets row before the app opens the sheet.
			var app = new TestApp(p => { TestApp.ElementWithBar(p, El, Bar); if(sheet != null) sheet(p.Data.Tables["Sheets"].Rows[0]); });
			app.OpenSheet();
			app.Focus(El);
			// The three points and the Enter give sides of 100 cm and 30 cm.
			Points(app, 0, 0, 100, 0, 100, 30);
			app.Doc.vdDoc.Input.EnqueueEnter();
			app.Click("bbiDrawingLineRebar");
			ed = TestApp.Field<RebarElmntCtrl>(app.Tree, "m_RebarElmntCtrl");
			return app;
		}
		static void Points(TestApp app, params double[] xy) { for(int i = 0; i < xy.Length; i += 2) app.Doc.vdDoc.Input.EnqueuePoint(xy[i], xy[i + 1]); }
		/// <summary>
		/// The bar object the property grid is showing.
		/// </summary>
		RebarElmnt Re { get { return (RebarElmnt)ed.pgcRebarElmnt.SelectedObject; } }
		/// <summary>
		/// Row names are passed without their erMRE prefix.
		/// </summary>
		Control Ed(string row) { return ed.pgcRebarElmnt.GetRowEditor(ed.pgcRebarElmnt.Rows["erMRE" + row]); }
		void Set(string row, object v)
		{
			Control c = Ed(row);
			var cb = c as ComboBox;
			// An item is found by splitting the joined item list on spaces, so item texts must not
			// contain spaces; a missing text gives index -1.
			if(cb != null) cb.SelectedIndex = v is int ? (int)v : Array.IndexOf(Items(row).Split(' '), v);
			else if(c is NumericUpDown) ((NumericUpDown)c).Value = (int)v;
			else c.Text = (string)v;
		}
		string Items(string row) { return string.Join(" ", ((ComboBox)Ed(row)).Items.Cast<object>()); }
		/// <summary>
		/// Clicks the first button inside the row's editor, focusing it first, then pumps messages
		/// so any dialog or command can run.
		/// </summary>
		void Btn(string row) { Button b = TestApp.All(Ed(row)).OfType<Button>().First(); b.Focus(); b.PerformClick(); TestApp.Pump(); }
		/// <summary>
		/// Each item must be enabled before it is clicked; a failure message names the item.
		/// </summary>
		void Item(string name) { var b = TestApp.Field<BarItem>(ed, name); Assert.True(b.Enabled, name); b.PerformClick(); TestApp.Pump(); }
		/// <summary>
		/// Figures that are not deleted and whose MREFigType property equals t.
		/// </summary>
		static VectorDraw.Professional.vdPrimaries.vdFigure[] Figs(TestApp app, int t) { return app.Doc.vdDoc.ActiveLayOut.Entities.Where(f => !f.Deleted && f.GetXPropStr("MREFigType") == t.ToString()).ToArray(); }
		static DataRow Saved(TestApp app, Guid id) { return app.Reload().Data.Tables["RebarElmnts"].Rows.Find(id); }
		static void Values(Form f, params string[] v) { var g = TestApp.Field<DataGridView>(f, "gcInputValues"); for(int i = 0; i < v.Length; i++) g.Rows[i].Cells[1].Value = v[i]; }
		static void Ok(Form f) { TestApp.Field<Button>(f, "btnOk").PerformClick(); }
		static string msg;
		/// <summary>
		/// Registers a handler that joins all the texts of the message box's controls into msg and
		/// closes the box. msg is cleared first so an earlier message cannot make a check pass.
		/// </summary>
		static void Msg() { msg = null; TestApp.Answer(f => f.Name == "XtraMessageBoxForm", f => { msg = string.Concat(TestApp.All(f).Select(c => c.Text)); f.Close(); }); }

		[Fact]
		public void J17_EveryRowEditsAndIsSavedOnLeavingTheBar()
		{
			using(var app = Drawn())
			{
				Guid id = Re.MREId;
				Assert.Equal("Ø8 Ø10 Ø12 Ø14 Ø16 Ø20 Ø25", Items("RebarSizeCode"));
				// Combos are set by index or by item text, and the rotation spinner by number.
				Set("RebarTypeId", 1); Set("RebarSizeCode", "Ø16"); Set("VisibilityMode", 1); Set("MarkingFig", "Cross");
				Set("Descr", "Top bar"); Set("Code", "T7"); Set("MarkingFigSize", "0.2"); Set("ElmntsNo", "2"); Set("Rotation", 90); Set("BarsNo", "3");
				// Records the bar figure's visibility at each document change, to check that Save
				// redraws it.
				var fig = Re.GetShape().Figure; bool shown = true;
				app.Doc.vdDoc.Changed += (s, e) => shown = fig.Visible;
				ed.Save();
				Assert.False(shown);	// File > Save: the hidden bar is redrawn at once
				app.Focus(El);
				DataRow r = Saved(app, id);
				Assert.Equal(new object[] { "4a0c2f1e-0001-4c5b-9a01-000000000002", "Ø16", 2, "Cross", 0.2, "Top bar", "T7", 2, 90, 6 },
					new[] { r["MRERebarTypeId"].ToString(), r["MRERebarSizeCode"], r["MREVisibilityMode"], r["MREMarkingFig"], r["MREMarkingFigSize"], r["MREDescr"], r["MRECode"], r["MREElmntsNo"], r["MRERotation"], r["MRETotalBarsNo"] });
				// Weight is 1.3 m times 1.58 times 6 total bars, which is 3 bars times 2 elements.
				Assert.Equal(1.3 * 1.58 * 6, (double)app.Node(id).GetValue("Value"), 3);
			}
		}

		[Fact]
		public void J19_AllocationLengthFromTwoPointsIsTheBarsFigure()
		{
			using(var app = Drawn())
			{
				// The allocation-length button is used twice, with 100 cm and then 200 cm between
				// its points. The second use replaces the first figure, leaving one figure of type
				// 2 and a length of 2 m.
				for(int i = 1; i <= 2; i++) { Points(app, 0, 100, 100 * i, 100); Btn("AllctnLen"); }
				Assert.Equal("2", Ed("AllctnLen").Text);
				Assert.Single(Figs(app, 2));
				Assert.Equal(2.0, Saved(app, Re.MREId)["MREAllctnLen"]);
			}
		}

		[Fact]
		public void J20_MarksPlacedUntilEscReplaceEarlierOnesAndCountElements()
		{
			using(var app = Drawn())
			{
				// With no marking figure set, the count button shows the not-given message.
				Msg(); Btn("ElmntsNo");
				Assert.Contains(R.RsrcMngr.rsrcGetMessage("MarkingFigureNotGiven"), msg);
				Set("MarkingFig", "Circle"); Ed("MarkingFigSize").Focus(); Set("MarkingFigSize", "0.2");
				// Three marks then Escape, then two marks then Escape. The second run replaces the
				// first, so two marks remain and ElmntsNo becomes 2.
				foreach(int n in new[] { 3, 2 }) { for(int i = 0; i < n; i++) Points(app, 10 * i, 10); app.Doc.vdDoc.Input.EnqueueEscape(); Btn("ElmntsNo"); }
				var marks = Figs(app, 3);
				Assert.Equal(2, marks.Length);
				Assert.Equal(20, marks[1].GetBoundingBox().Height, 6);	// a 0.2 m circle, in cm
				Assert.Equal(2, Saved(app, Re.MREId)["MREElmntsNo"]);
				// A marking figure the editor cannot find gives the not-found message.
				Re.MREMarkingFig = "Star";
				Msg(); Btn("ElmntsNo");
				Assert.Contains(R.RsrcMngr.rsrcGetMessage("MarkingFigureNotFound"), msg);
			}
		}

		[Fact]
		public void J21_WBSItemFromTheSelectorNoneKeepsIt()
		{
			using(var app = Drawn())
			{
				// The second pick, item 0, must keep the item chosen first; it is shown as Columns
				// and saved by id once the bar is left.
				foreach(int i in new[] { 2, 0 }) {
					TestApp.Answer(f => f is WBSSelectFrm, f => { var w = (WBSSelectFrm)f; w.lbItems.SelectedIndex = i; w.btnOk.PerformClick(); });
					Btn("WBSId");
				}
				Assert.Equal("Columns", Ed("WBSId").Text);
				app.Focus(El);
				Assert.Equal(new Guid("1e7a0c00-0000-4000-8000-00000000b002"), Saved(app, Re.MREId)["MREWBSId"]);
			}
		}

		[Fact]
		public void J22_SideLengthsStoredAndFigureAdjustedWhenAskedUndoable()
		{
			using(var app = Drawn())
			{
				// The drawn figure is the 100 cm and 30 cm polyline.
				var pl = (vdPolyline)Re.GetShape().Figure;
				foreach(string a in new[] { "120", "150" }) {
					// In each round a non-numeric side is refused first, then side A and a side B
					// of 40 cm are entered.
					TestApp.Answer(f => f is ShapeSidesFrm, f => {
						TestApp.Press(DialogResult.OK, "MessageBoxForm"); Values(f, "x"); Ok(f);	// refused: stays open
						TestApp.Answer(g => g == f, g => { Values(f, a, "40"); Ok(f); });
					});
					Item("bbiSetSideLengths");
				}
				// The figure keeps the first round's 120 + 40 = 160 cm, while the editor and the
				// saved row take the second round's 150 + 40 cm, which is 1.9 m.
				Assert.Equal(160, pl.Length(), 6);
				// Idle processing lets the editor refresh its length text.
				Application.RaiseIdle(EventArgs.Empty);
				Assert.Equal("1.9", Ed("Length").Text);
				Assert.Equal("A=1.5;B=0.4", pl.GetXPropStr("SideLengths"));
				Assert.Equal(1.9, (double)Saved(app, Re.MREId)["MRELength"], 6);
				// Undo brings the saved length back to 1.6 m, the figure's length.
				app.Doc.Undo();
				Assert.Equal(1.6, (double)Saved(app, Re.MREId)["MRELength"], 6);
			}
		}

		[Fact]
		public void J23_LibraryShapeParametersRedrawTheInsertAndRotationTurnsIt()
		{
			using(var app = Drawn())
			{
				app.Focus(El);
				Points(app, 200, 200);
				// Focuses the picker's second row and confirms the parameter form with its default
				// values.
				TestApp.Answer(f => f is ShapeSelectFrm, f => {
					TestApp.Field<GridView>(f, "xgvLibShapes").FocusedRowHandle = 1;
					TestApp.Answer(g => g is ShapeParamsFrm, Ok);
					TestApp.Field<Button>(f, "sbOK").PerformClick();
				});
				app.Click("bbiLibraryFigureRebar");
				var ins = (vdInsert)Re.GetShape().Figure;
				// Setting side A to 150 redraws the insert, 153 cm wide, with a stored length of
				// 1.8 m.
				TestApp.Answer(g => g is ShapeParamsFrm, g => { Values(g, "150"); Ok(g); });
				Item("bbiLibShapeParams");
				Assert.Equal(153, ins.GetBoundingBox().Width, 6);
				Assert.Equal(1.8, (double)Saved(app, Re.MREId)["MRELength"], 6);
				// Rotation is applied once the bar is left: 90 degrees becomes a quarter turn in
				// radians on the insert.
				Set("Rotation", 90);
				app.Focus(El);
				Assert.Equal(Math.PI / 2, ins.Rotation, 6);
			}
		}

		[Fact]
		public void J24_ReloadDropsUnsavedChangesOnly()
		{
			using(var app = Drawn())
			{
				RebarElmnt before = Re;
				// Reload with nothing changed keeps the same bar object; after an edit it builds a
				// new one with the stored, empty description.
				Item("bbiReload");
				Assert.Same(before, Re);
				Set("Descr", "changed");
				Item("bbiReload");
				Assert.NotSame(before, Re);
				Assert.Equal("", Ed("Descr").Text);
			}
		}

		[Fact]
		public void J25_LinkToLibraryShapeAndNoneClearsIt()
		{
			using(var app = Drawn())
			{
				Guid id = Re.MREId;
				// OK links the bar to the focused library shape, LBar, and None clears the link to
				// Guid.Empty. Each result is read after leaving the bar, which saves it.
				foreach(string b in new[] { "sbOK", "sbNone" }) {
					TestApp.Answer(f => f is ShapeSelectFrm, f => TestApp.Field<Button>(f, b).PerformClick());
					Item("bbiLinkToLibFig");
					app.Focus(El);
					Assert.Equal(b == "sbOK" ? LBar : Guid.Empty, Saved(app, id)["MRETblLibShapeId"]);
					app.Focus(id);
				}
				app.Focus(El);
				Points(app, 0, 0, 10, 0, 10, 10, 20, 10, 20, 20, 30, 20);	// five sides: no library shape lists
				app.Doc.vdDoc.Input.EnqueueEnter();
				app.Click("bbiDrawingLineRebar");
				DialogResult res = DialogResult.OK;
				// OK's DialogResult is read before Cancel closes the picker.
				TestApp.Answer(f => f is ShapeSelectFrm, f => { TestApp.Field<Button>(f, "sbOK").PerformClick(); res = f.DialogResult; TestApp.Field<Button>(f, "sbCancel").PerformClick(); });
				Item("bbiLinkToLibFig");
				Assert.Equal(DialogResult.None, res);	// OK on the empty list keeps the picker open
			}
		}

		[Fact]
		public void J26_FloatingWindowSavesWhenHiddenReopensAndDocksBack()
		{
			using(var app = Drawn())
			{
				var page = TestApp.Field<XtraTabPage>(app.Tree, "xtpRebarElmnt");
				Guid id = Re.MREId;
				// Undocking shows the floating form and hides the tab page, so ed is switched to
				// the form's editor.
				Item("bbiDockUndock");
				RebarElmntExFrm frm = app.Tree.RebarElmntExFrm;
				Assert.True(frm.Visible && !page.PageVisible);
				ed = frm.RebarElmntCtrl;
				Set("Descr", "floating");
				// Closing the panel hides the form and saves the pending description.
				TestApp.Field<ToolStripMenuItem>(app.Main, "m_ClosePanel").PerformClick();
				Assert.False(frm.Visible);
				Assert.Equal("floating", Saved(app, id)["MREDescr"]);
				TestApp.Field<ToolStripMenuItem>(app.Main, "m_ShowPanel").PerformClick();
				Assert.True(frm.Visible);
				// Focusing the other bar keeps the floating form and shows that bar in it.
				app.Focus(Bar);
				Assert.True(frm.Visible && !page.PageVisible && Re.MREId == Bar);
				Ed("Descr").Focus(); Set("Descr", "typed"); app.TL.Focus(); app.Focus(id);	// a click on another bar
				Assert.Equal("typed", Saved(app, Bar)["MREDescr"]);
				// Docking back hides the form, and it stays hidden as the focus moves between
				// nodes.
				Item("bbiDockUndock");
				Assert.True(!frm.Visible && page.PageVisible);
				app.Focus(El); app.Focus(id);
				Assert.True(!frm.Visible && page.PageVisible);
				Cursor.Position = new System.Drawing.Point(frm.Right + 5, frm.Bottom + 5);	// Mono sends moves to a disposed window under the pointer
			}
		}

		[Fact]
		public void BarsNoFromAllocationLengthAndSpacingOnlyWhenBothSet()
		{
			using(var app = Drawn())
			{
				Set("BarsNo", "4"); Set("ElmntsNo", "2");
				// Each case is spacing, allocation length and expected bars. When either value is
				// 0 the bars stay at the 4 that were set; spacing 0.25 over 1 m gives 1 / 0.25 + 1
				// = 5.
				foreach(string c in new[] { "0 2 4", "0.25 0 4", "0.25 1 5" }) {
					string[] v = c.Split(' ');
					Set("Spacing", v[0]); Set("AllctnLen", v[1]);
					// PostEditor commits the last edit so the derived rows update.
					ed.pgcRebarElmnt.PostEditor();
					int n = int.Parse(v[2]);
					Assert.Equal(v[2], Ed("BarsNo").Text);
					Assert.Equal((2 * n).ToString(), Ed("TotalBarsNo").Text);
					// Weight is 1.3 m times 0.395 times 2 elements times n bars.
					Assert.Equal(1.3 * 0.395 * 2 * n, Re.MREWeight, 3);
				}
			}
		}

		[Fact]
		public void SizesFollowTheSheetsUnitSystem()
		{
			// With units type 1 and inch drawing units, the size list changes to #3 through #8.
			using(var app = Drawn(s => { s["SHTUnitsType"] = 1; s["SHTDrngUnit"] = "in"; }))
				Assert.Equal("#3 #4 #5 #6 #7 #8", Items("RebarSizeCode"));
		}

		[Fact]
		public void VisibilityModeHidesAndShowsAllTheBarsFigures()
		{
			using(var app = Drawn())
			{
				string id = Re.MREId.ToString();
				// The allocation-length figure gives the bar a second figure carrying its id.
				Points(app, 0, 100, 100, 100);
				Btn("AllctnLen");
				Func<bool[]> vis = () => app.Doc.vdDoc.ActiveLayOut.Entities.Where(f => f.GetXPropStr("MREId") == id).Select(f => f.Visible).ToArray();
				Set("VisibilityMode", 1);
				// Leaving the bar applies mode 1 and hides both figures; Save applies mode 0 at
				// once and shows both.
				app.Focus(El);
				Assert.Equal(new[] { false, false }, vis());
				app.Focus(new Guid(id));
				Set("VisibilityMode", 0);
				ed.Save();
				Assert.Equal(new[] { true, true }, vis());
			}
		}
	}
}
