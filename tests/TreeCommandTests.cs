/*
 * Drives the Rebars panel's commands end to end: adding, editing, deleting and moving elements,
 * rebuilding bar codes, saving drawing properties, layer visibility and the items shown only in
 * dev mode. Most tests seed with Seed, then answer dialogs through timer-based helpers (Values,
 * Element, TestApp.Press) that must be queued before the Click that opens the modal dialog. The
 * Click blocks in ShowDialog until the timer answers it. Results are checked on tree nodes and on
 * a Project reloaded from the file, so each command must also save its change.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using bririzoLib;
using bririzoMsrmntsBaseUI;
using bririzoMsrmntsRebars;
using DevExpress.XtraBars;
using HostServices;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;
using static Xunit.Assert;

namespace quasaNex.Tests
{
	/// <summary>J4-J8, J10-J13: the Rebars panel's commands.</summary>
	public class TreeCommandTests
	{
		/// <summary>
		/// Used to call protected Control members and a non-public method of the check editor.
		/// </summary>
		const BindingFlags NP = BindingFlags.NonPublic | BindingFlags.Instance;
		static readonly Guid El = Guid.NewGuid(), El2 = Guid.NewGuid(), Bar = Guid.NewGuid(), Bar2 = Guid.NewGuid(), Bar3 = Guid.NewGuid();

		/// <summary>El (layer, Bar's line; bars Bar, Bar2), El2 (Bar3).</summary>
		static void Seed(Project p)
		{
			// Two elements, each with one bar coded R1.
			TestApp.ElementWithBar(p, El, Bar);
			TestApp.ElementWithBar(p, El2, Bar3);
			DataTable ms = p.Data.Tables["Measurements"], re = p.Data.Tables["RebarElmnts"];
			// Bar2 copies every field of Bar's row, including its element El and code R1; only the
			// id and MREPos change.
			DataRow r = re.NewRow(); r.ItemArray = re.Rows[0].ItemArray; r["MREId"] = Bar2; r["MREPos"] = 2; re.Rows.Add(r);
			// Row 0 is El and row 1 is El2, so El comes first under the sheet.
			ms.Rows[1]["MSRMNTPos"] = 2; ms.Rows[0]["MSRMNTPos"] = 1;
			Guid sh = (Guid)p.Data.Tables["Sheets"].Rows[0]["SHTGID"];
			var doc = new vdDocument();
			doc.LoadFromString(p.GetSheetDoc(sh));
			// A layer tagged with El and a line on it tagged with Bar let later tests check that
			// deletes and visibility changes reach the drawing.
			var l = doc.Layers.AddItem(new vdLayer { Name = "Beam B1" });
			l.XProperties.SetValue("MSRMNTGID", El.ToString());
			var ln = new vdLine(new gPoint(0, 0), new gPoint(100, 0)) { Layer = l };
			ln.XProperties.SetValue("MREId", Bar.ToString());
			doc.ActiveLayOut.Entities.Add(ln);
			p.SetSheetDoc(sh, doc.SaveToString());
		}
		/// <summary>
		/// Rows.Find returns null when no row has the key, which the delete test relies on.
		/// </summary>
		static DataRow Row(Project p, string table, Guid id) { return p.Data.Tables[table].Rows.Find(id); }
		static vdLayer Layer(TestApp app, Guid id) { return ILVSLib.vdDocumentExt.GetLayerOnXProp(app.Doc.vdDoc, "MSRMNTGID", id.ToString()); }
		/// <summary>
		/// Guid.Empty stands for no focused node.
		/// </summary>
		static Guid Focused(TestApp app) { return app.TL.FocusedNode == null ? Guid.Empty : (Guid)app.TL.FocusedNode.GetValue("Id"); }
		static object Val(TestApp app, Guid id, string c) { return app.Node(id).GetValue(c); }
		/// <summary>
		/// Takes the first button whose DialogResult or caption matches, such as a button captioned
		/// "OK"; First throws if none does.
		/// </summary>
		static void Press(Form f, DialogResult res) { TestApp.All(f).OfType<Button>().First(b => b.DialogResult == res || b.Text == res.ToString()).PerformClick(); }
		/// <summary>Answers the next value grid: row i gets vals[i] (null: kept).</summary>
		static void Values(params string[] vals)
		{
			// Any modal form that holds a DataGridView is treated as the value grid.
			TestApp.Answer(f => TestApp.Find<DataGridView>(f) != null, f => {
				var g = TestApp.Find<DataGridView>(f);
				// Values go into column 1; for example Values("Plan A", null, null, "Sheet A")
				// sets rows 0 and 3 and keeps rows 1 and 2.
				for(int i = 0; i < vals.Length; i++) if(vals[i] != null) g.Rows[i].Cells[1].Value = vals[i];
				Press(f, DialogResult.OK);
			});
		}
		/// <summary>Clicks item, answers the element dialog (null: Cancel); gives the focused node.</summary>
		static Guid Element(TestApp app, string item, string descr, string code = "", Color? clr = null)
		{
			TestApp.Answer(f => f is StrctrlElmntFrm, f => {
				if(descr == null) { Press(f, DialogResult.Cancel); return; }
				// A blank description is submitted first, so the dialog's refusal is exercised on
				// every call.
				f.Controls["teDescr"].Text = " ";
				Press(f, DialogResult.OK);	// refused: the dialog stays open
				// A second answer is queued for the same form, which is still open; it fills in
				// the real values and presses OK again.
				TestApp.Answer(g => g == f, g => {
					f.Controls["teDescr"].Text = descr; f.Controls["teCode"].Text = code;
					if(clr != null) f.Controls["ceColor"].BackColor = clr.Value;
					Press(f, DialogResult.OK);
				});
			});
			// The result is the node focused after the dialog closes, which is the new or edited
			// element.
			app.Click(item);
			return Focused(app);
		}

		[Fact]
		public void J4_AddElementAndSubElementFromLibraryCancelRemoves()
		{
			using(var app = new TestApp())
			{
				// The cast gives access to the drop-down that lists library elements.
				var add = (BarButtonItem)app.Tree.GetButton("bbiAddStrctrlElmnt");
				BarItem sub = app.Tree.GetButton("bbiSubStrcrlElmnt");
				app.Focus(app.SheetId);
				// Adding stays disabled until a sheet is open, and adding a sub-element stays
				// disabled until an element exists and is focused.
				False(add.Enabled);
				app.OpenSheet();
				True(add.Enabled && !sub.Enabled);
				Contains(add.DropDownControl.ItemLinks.Cast<BarItemLink>(), k => k.Item.Caption == "Beam");
				Guid e1 = Element(app, "bbiRebarsSE__101", "Beam A");
				// A new element gets its own tagged layer.
				True(Layer(app, e1) != null && sub.Enabled);
				Element(app, "bbiRebarsSubSE__102", "Column A");
				Guid s2 = Element(app, "bbiRebarsSubSE__103", "Slab A");
				// Layers flagged Deleted are left out of the count.
				Func<int> layers = () => app.Doc.vdDoc.Layers.Count(l => !l.Deleted);
				int n = layers();
				// Cancelling the dialog leaves no focused node and adds no layer.
				Equal(Guid.Empty, Element(app, "bbiRebarsSE__104", null));
				Equal(n, layers());
				// Reload reads the file again, so these checks see only what was saved.
				Project p = app.Reload();
				// A top-level element hangs under the sheet, and Slab A is stored under e1.
				Equal(app.SheetId, Row(p, "Measurements", e1)["MSRMNTParentGID"]);
				Equal(e1, Row(p, "Measurements", s2)["MSRMNTParentGID"]);
			}
		}

		[Fact]
		public void J5_EditElementSavesDescrCodeColour()
		{
			using(var app = new TestApp(Seed))
			{
				app.Focus(El);
				// Editing reuses the element dialog; the colour is set through the colour editor's
				// BackColor.
				Element(app, "bbiEdit2__Measurement", "Beam C", "C9", Color.Blue);
				Equal("Beam C", Val(app, El, "Descr"));
				// Renaming the element renames its layer too.
				Equal("Beam C", Layer(app, El).Name);
				Equal(Color.Blue.ToArgb(), Layer(app, El).PenColor.SystemColor.ToArgb());
				DataRow r = Row(app.Reload(), "Measurements", El);
				Equal("C9", r["MSRMNTCode"]);
				// The colour is stored as an ARGB integer.
				Equal(Color.Blue.ToArgb(), r["MSRMNTColor"]);
			}
		}

		[Fact]
		public void J6_DeleteBarAndElementAfterConfirmation()
		{
			using(var app = new TestApp(p => { Seed(p); p.Data.Tables["RebarElmnts"].Rows.Find(Bar2)["MREWBSId"] = p.Data.Tables["WBS"].Rows[1]["WPGID"]; }))
			{
				app.OpenSheet();
				app.Focus(Bar2);
				// A No answer is queued first, so the first delete is refused and Bar2 stays.
				TestApp.Press(DialogResult.No);
				app.Click("bbiDeleteX__Measurement");
				NotNull(app.Node(Bar2));
				TestApp.Press(DialogResult.Yes);
				app.Click("bbiDeleteX__Measurement");
				Null(app.Node(Bar2));
				// Focus then moves to the remaining sibling Bar.
				Equal(Bar, Focused(app));
				// A code rebuild starting at K1 runs between the two deletes.
				Values("K1");
				app.Click("bbiRebuildCodes");
				app.Focus(El);
				TestApp.Press(DialogResult.Yes);
				// The Delete key, sent through OnKeyDown, asks the same Yes/No question as the
				// toolbar item.
				typeof(Control).GetMethod("OnKeyDown", NP).Invoke(app.TL, new object[] { new KeyEventArgs(Keys.Delete) });
				TestApp.Pump();
				// After the element is gone, focus falls back to the sheet.
				Equal(app.SheetId, Focused(app));
				Project p = app.Reload();
				Null(Row(p, "Measurements", El));
				Null(Row(p, "RebarElmnts", Bar));
				string doc = p.GetSheetDoc(app.SheetId);
				// The saved drawing must mention neither id, so El's layer and Bar's line are both
				// removed.
				False(doc.Contains(El.ToString()) || doc.Contains(Bar.ToString()));
			}
		}

		[Fact]
		public void J7_MoveElementUpStoresPositions()
		{
			using(var app = new TestApp(Seed))
			{
				app.Focus(El2);
				app.Click("bbiMoveUp");
				Equal(El2, app.Node(app.SheetId).Nodes[0].GetValue("Id"));
				Project p = app.Reload();
				// The swapped positions 2 and 1 are saved, not only shown.
				Equal(1, Row(p, "Measurements", El2)["MSRMNTPos"]);
				Equal(2, Row(p, "Measurements", El)["MSRMNTPos"]);
			}
		}

		[Fact]
		public void J8_RebuildCodesFromFirstCodeAndRefuseWrongFormat()
		{
			using(var app = new TestApp(Seed))
			{
				app.Focus(app.SheetId);
				// Codes are numbered in tree order from C5: Bar and Bar2 under El, then Bar3 under
				// El2, giving C5, C6, C7.
				Values("C5");
				app.Click("bbiRebuildCodes");
				Equal(new[] { "C5", "C6", "C7" }, new[] { Bar, Bar2, Bar3 }.Select(id => Val(app, id, "Code")));
				Equal("C7", Row(app.Reload(), "RebarElmnts", Bar3)["MRECode"]);
				Values("C");
				// "C" has no number, so the rebuild throws out of Click and the codes stay as they
				// were.
				Throws<MessageException>(() => app.Click("bbiRebuildCodes"));
				Equal("C5", Val(app, Bar, "Code"));
				Values("D1");
				// The popup entry runs the same rebuild.
				app.Click("bbiRebuildCodes__Popup");	// the right-click menu's own entry
				Equal("D1", Val(app, Bar, "Code"));
			}
		}

		[Fact]
		public void J10_DrawingPropertiesSaved()
		{
			using(var app = new TestApp())
			{
				app.Focus(app.SheetId);
				// Row 0 becomes the drawing's description and row 3 the sheet's; rows 1 and 2 keep
				// their values.
				Values("Plan A", null, null, "Sheet A");
				app.Click("bbiEdit__DrawingProperties");
				Project p = app.Reload();
				Equal("Plan A", p.Data.Tables["Drawings"].Rows[0]["DRNGDescr"]);
				Equal("Sheet A", p.Data.Tables["Sheets"].Rows[0]["SHTDescr"]);
			}
		}

		[Fact]
		public void J11_VisibleCheckAndLayerVisibilityBothWays()
		{
			using(var app = new TestApp(Seed))
			{
				app.OpenSheet();
				app.Focus(El);
				app.Node(El).SetValue("Visible", 0);
				var ri = TestApp.Field<object>(app.Tree, "riVisible");
				// Setting the cell alone fires no handler, so RaiseCheckedChanged is invoked to
				// run what a user's click would.
				ri.GetType().GetMethod("RaiseCheckedChanged", NP).Invoke(ri, new object[] { false });
				True(Layer(app, El).Frozen);
				Equal(0, Row(app.Reload(), "Measurements", El)["MSRMNTVisible"]);
				// Showing a layer from the drawing side sets the node back to 1.
				app.Doc.OperationMode.ShowThisLayerOnly(null, true);
				Equal(1, Val(app, El, "Visible"));
				// Hiding the layer of the last entity, Seed's line on El's layer, sets it to 0
				// again.
				app.Doc.OperationMode.HideLayer(app.Doc.vdDoc.ActiveLayOut.Entities.Last);
				Equal(0, Val(app, El, "Visible"));
				// After a refused delete, the element's Visible is expected to read 1.
				TestApp.Press(DialogResult.No);
				app.Click("bbiDeleteX__Measurement");
				Equal(1, Val(app, El, "Visible"));
			}
		}

		[Fact]
		public void J12_J13_UnlicensedHiddenTestOnlyInDevMode()
		{
			// Without dev mode, all four items stay hidden.
			using(var app = new TestApp())
				foreach(string b in new[] { "bbiDuplicateMeasurement", "bbiCheckAll", "bbiUnCheckAll", "bbiTest" })
					Equal(BarItemVisibility.Never, app.Tree.GetButton(b).Visibility);
			// DevMode is static, so it is reset in finally to keep later tests from seeing dev
			// items.
			ilLIB.DevMode = true;
			try
			{
				using(var app = new TestApp())
				{
					Equal(BarItemVisibility.Always, app.Tree.GetButton("bbiTest").Visibility);
					app.Focus(app.SheetId);
					app.Click("bbiTest");
					// The test item sets the focused sheet's Descr to this fixed text.
					Equal("Foundations and beams12345", Val(app, app.SheetId, "Descr"));
				}
			}
			finally { ilLIB.DevMode = false; }
		}

		[Fact]
		public void Rules_CodeFormatMoveAtEndsRebuildOnSubtree()
		{
			string pre = ""; int n = 0;
			// The check splits a code into a prefix and a number through ref parameters; "B12"
			// gives "B" and 12.
			Func<string, bool> valid = c => MeasurementSettings.IsRebarCodeFormatValid(c, true, ref pre, ref n);
			True(valid("B12") && pre == "B" && n == 12);
			// A code with no number, or an empty one, is refused.
			False(valid("B") || valid(""));
			using(var app = new TestApp(Seed))
			{
				app.Focus(El);
				// El is already first and El2 last, so both moves leave positions 1 and 2
				// unchanged.
				app.Click("bbiMoveUp");
				app.Focus(El2);
				app.Click("bbiMoveDown");
				Equal(1, Row(app.Proj, "Measurements", El)["MSRMNTPos"]);
				Equal(2, Row(app.Proj, "Measurements", El2)["MSRMNTPos"]);
				Values("X1");
				app.Click("bbiRebuildCodes");
				// The rebuild covers only the focused El2's subtree: Bar3 becomes X1 while El's
				// bars keep R1.
				Equal(new[] { "R1", "R1", "X1" }, new[] { Bar, Bar2, Bar3 }.Select(id => Val(app, id, "Code")));
			}
		}
	}
}
