using System;
using System.Data;
using System.Linq;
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

namespace quasaNex.Tests
{
	/// <summary>J4-J8, J10-J13: the Rebars panel's commands on structural elements and bars.</summary>
	public class TreeCommandTests
	{
		static readonly Guid El = Guid.NewGuid(), El2 = Guid.NewGuid(), Bar = Guid.NewGuid(), Bar2 = Guid.NewGuid(), Bar3 = Guid.NewGuid();

		/// <summary>Beam B1 (layer with Bar's figure; bars Bar, Bar2) and Beam B2 (bar Bar3) on the sample's sheet.</summary>
		static void Seed(Project p)
		{
			TestApp.ElementWithBar(p, El, Bar);
			TestApp.ElementWithBar(p, El2, Bar3);
			DataTable ms = p.Data.Tables["Measurements"], re = p.Data.Tables["RebarElmnts"];
			DataRow r = re.NewRow(); r.ItemArray = re.Rows[0].ItemArray; r["MREId"] = Bar2; r["MREPos"] = 2; re.Rows.Add(r);
			ms.Rows[1]["MSRMNTDescr"] = "Beam B2"; ms.Rows[1]["MSRMNTPos"] = 2; ms.Rows[0]["MSRMNTPos"] = 1;
			Guid sh = (Guid)p.Data.Tables["Sheets"].Rows[0]["SHTGID"];
			var doc = new vdDocument();
			doc.LoadFromString(p.GetSheetDoc(sh));
			var l = doc.Layers.AddItem(new vdLayer { Name = "Beam B1" });
			l.XProperties.SetValue("MSRMNTGID", El.ToString());
			var ln = new vdLine(new gPoint(0, 0), new gPoint(100, 0)) { Layer = l };
			ln.XProperties.SetValue("MREId", Bar.ToString()); ln.XProperties.SetValue("MREFigType", 1);
			doc.ActiveLayOut.Entities.Add(ln);
			p.SetSheetDoc(sh, doc.SaveToString());
		}
		static DataRow Row(Project p, string table, Guid id)
		{
			return p.Data.Tables[table].Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && (Guid)r[0] == id);
		}
		static vdLayer Layer(TestApp app, Guid id) { return ILVSLib.vdDocumentExt.GetLayerOnXProp(app.Doc.vdDoc, "MSRMNTGID", id.ToString()); }
		static Guid Focused(TestApp app) { return (Guid)app.TL.FocusedNode.GetValue("Id"); }
		static void OK(Form f, DialogResult res = DialogResult.OK) { TestApp.All(f).OfType<Button>().First(b => b.DialogResult == res).PerformClick(); }
		/// <summary>Answers the next value grid dialog: row i gets vals[i] (null keeps it), then OK.</summary>
		static void Values(params string[] vals)
		{
			TestApp.Answer(f => TestApp.Find<DataGridView>(f) != null, f => {
				var g = TestApp.Find<DataGridView>(f);
				for(int i = 0; i < vals.Length; i++) if(vals[i] != null) g.Rows[i].Cells[1].Value = vals[i];
				OK(f);
			});
		}
		/// <summary>Picks a library element button and answers its dialog (descr null: Cancel); returns the focused node.</summary>
		static Guid Add(TestApp app, string item, string descr)
		{
			TestApp.Answer(f => f is StrctrlElmntFrm, f => {
				if(descr != null) { f.Controls["teDescr"].Text = descr; f.Controls["teCode"].Text = "X" + descr.Length; }
				OK(f, descr == null ? DialogResult.Cancel : DialogResult.OK);
			});
			app.Click(item);
			return app.TL.FocusedNode == null ? Guid.Empty : Focused(app);
		}
		static string Code(TestApp app, Guid id) { return (string)app.Node(id).GetValue("Code"); }

		[Fact]
		public void J4_AddElementAndSubElementFromLibraryCancelRemoves()
		{
			using(var app = new TestApp())
			{
				app.Focus(app.SheetId);
				Assert.False(app.Tree.GetButton("bbiAddStrctrlElmnt").Enabled);
				app.OpenSheet();
				var add = (BarButtonItem)app.Tree.GetButton("bbiAddStrctrlElmnt");
				Assert.True(add.Enabled && !app.Tree.GetButton("bbiSubStrcrlElmnt").Enabled);
				Assert.Contains(add.DropDownControl.ItemLinks.Cast<BarItemLink>(), k => k.Item.Caption == "Beam");
				Guid e1 = Add(app, "bbiRebarsSE__101", "Beam A");
				Assert.Equal(app.SheetId, Row(app.Proj, "Measurements", e1)["MSRMNTParentGID"]);
				Assert.NotNull(Layer(app, e1));
				Assert.True(app.Tree.GetButton("bbiSubStrcrlElmnt").Enabled);
				Guid s1 = Add(app, "bbiRebarsSubSE__102", "Column A");
				Guid s2 = Add(app, "bbiRebarsSubSE__103", "Slab A");
				Assert.Equal(e1, app.Node(s2).ParentNode.GetValue("Id"));
				int layers = app.Doc.vdDoc.Layers.Count(l => !l.Deleted);
				Assert.Equal(Guid.Empty, Add(app, "bbiRebarsSE__104", null));
				Assert.Equal(layers, app.Doc.vdDoc.Layers.Count(l => !l.Deleted));
				Project p = app.Reload();
				Assert.Equal(3, p.Data.Tables["Measurements"].Rows.Count);
				Assert.Equal(e1, Row(p, "Measurements", s1)["MSRMNTParentGID"]);
				Assert.Equal("Slab A", Row(p, "Measurements", s2)["MSRMNTDescr"]);
			}
		}

		[Fact]
		public void J5_EditElementSavesDescrCodeColour()
		{
			using(var app = new TestApp(Seed))
			{
				app.Focus(El);
				TestApp.Answer(f => f is StrctrlElmntFrm, f => {
					f.Controls["teDescr"].Text = "Beam C"; f.Controls["teCode"].Text = "C9"; f.Controls["ceColor"].BackColor = System.Drawing.Color.Blue;
					OK(f);
				});
				app.Click("bbiEdit2__Measurement");
				Assert.Equal("Beam C", app.Node(El).GetValue("Descr"));
				Assert.Equal("Beam C", Layer(app, El).Name);
				Assert.Equal(System.Drawing.Color.Blue.ToArgb(), Layer(app, El).PenColor.SystemColor.ToArgb());
				DataRow r = Row(app.Reload(), "Measurements", El);
				Assert.Equal("C9", r["MSRMNTCode"]);
				Assert.Equal(System.Drawing.Color.Blue.ToArgb(), r["MSRMNTColor"]);
			}
		}

		[Fact]
		public void J6_DeleteBarAndElementAfterConfirmation()
		{
			using(var app = new TestApp(Seed))
			{
				app.OpenSheet();
				app.Focus(Bar2);
				TestApp.Press(DialogResult.No);
				app.Click("bbiDeleteX__Measurement");
				Assert.NotNull(app.Node(Bar2));
				TestApp.Press(DialogResult.Yes);
				app.Click("bbiDeleteX__Measurement");
				Assert.Null(app.Node(Bar2));
				Assert.Equal(Bar, Focused(app));
				app.Focus(El);
				TestApp.Press(DialogResult.Yes);
				typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(app.TL, new object[] { new KeyEventArgs(Keys.Delete) });
				TestApp.Pump();
				Assert.Equal(app.SheetId, Focused(app));
				Assert.Null(Layer(app, El));
				Assert.DoesNotContain(app.Doc.vdDoc.ActiveLayOut.Entities.Cast<vdFigure>(), f => f.XProperties.GetValue("MREId") != null);
				Project p = app.Reload();
				Assert.Null(Row(p, "Measurements", El));
				Assert.Null(Row(p, "RebarElmnts", Bar));
				Assert.NotNull(Row(p, "RebarElmnts", Bar3));
				Assert.DoesNotContain(El.ToString(), p.GetSheetDoc(app.SheetId));
			}
		}

		[Fact]
		public void J7_MoveElementUpStoresPositions()
		{
			using(var app = new TestApp(Seed))
			{
				app.Focus(El2);
				app.Click("bbiMoveUp");
				Assert.Equal(El2, Focused(app));
				Assert.Equal(El2, app.Node(app.SheetId).Nodes[0].GetValue("Id"));
				Project p = app.Reload();
				Assert.Equal(1, Row(p, "Measurements", El2)["MSRMNTPos"]);
				Assert.Equal(2, Row(p, "Measurements", El)["MSRMNTPos"]);
			}
		}

		[Fact]
		public void J8_RebuildCodesFromFirstCodeAndRefuseWrongFormat()
		{
			using(var app = new TestApp(Seed))
			{
				app.Focus(app.SheetId);
				Values("C5");
				app.Click("bbiRebuildCodes");
				Assert.Equal(new[] { "C5", "C6", "C7" }, new[] { Bar, Bar2, Bar3 }.Select(id => Code(app, id)));
				Assert.Equal("C7", Row(app.Reload(), "RebarElmnts", Bar3)["MRECode"]);
				Values("C");
				Assert.Throws<MessageException>(() => app.Click("bbiRebuildCodes"));
				Assert.Equal("C5", Code(app, Bar));
			}
		}

		[Fact]
		public void J10_DrawingPropertiesSaved()
		{
			using(var app = new TestApp())
			{
				app.Focus(app.SheetId);
				Values("Plan A", null, null, "Sheet A");
				app.Click("bbiEdit__DrawingProperties");
				Assert.Equal("Sheet A", app.Node(app.SheetId).GetValue("Descr"));
				Project p = app.Reload();
				Assert.Equal("Plan A", p.Data.Tables["Drawings"].Rows[0]["DRNGDescr"]);
				Assert.Equal("Sheet A", p.Data.Tables["Sheets"].Rows[0]["SHTDescr"]);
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
				var ri = TestApp.Field<DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit>(app.Tree, "riVisible");
				ri.GetType().GetMethod("RaiseCheckedChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(ri, new object[] { false });
				TestApp.Pump();
				Assert.True(Layer(app, El).Frozen);
				Assert.Equal(0, Row(app.Reload(), "Measurements", El)["MSRMNTVisible"]);
				app.Doc.OperationMode.ShowThisLayerOnly(null, true);
				Assert.False(Layer(app, El).Frozen);
				Assert.Equal(1, app.Node(El).GetValue("Visible"));
				app.Doc.OperationMode.HideLayer(ILVSLib.vdFigureExt.GetReferenceObjects(Layer(app, El))[0]);
				Assert.Equal(0, app.Node(El).GetValue("Visible"));
				TestApp.Press(DialogResult.No);
				app.Click("bbiDeleteX__Measurement");
				Assert.Equal(1, app.Node(El).GetValue("Visible"));
			}
		}

		[Fact]
		public void J12_J13_UnlicensedHiddenTestOnlyInDevMode()
		{
			using(var app = new TestApp())
				foreach(string b in new[] { "bbiDuplicateMeasurement", "bbiCheckAll", "bbiUnCheckAll", "bbiTest" })
					Assert.Equal(BarItemVisibility.Never, app.Tree.GetButton(b).Visibility);
			ilLIB.DevMode = true;
			try
			{
				using(var app = new TestApp())
				{
					app.Focus(app.SheetId);
					app.Click("bbiTest");
					Assert.Equal("Foundations and beams12345", app.Node(app.SheetId).GetValue("Descr"));
				}
			}
			finally { ilLIB.DevMode = false; }
		}

		[Fact]
		public void Rules_CodeFormatMoveAtEndsRebuildOnSubtree()
		{
			string pre = ""; int n = 0;
			Assert.True(MeasurementSettings.IsRebarCodeFormatValid("B12", true, ref pre, ref n) && pre == "B" && n == 12);
			Assert.False(MeasurementSettings.IsRebarCodeFormatValid("B", true, ref pre, ref n));
			Assert.False(MeasurementSettings.IsRebarCodeFormatValid("", true, ref pre, ref n));
			using(var app = new TestApp(Seed))
			{
				app.Focus(El);
				app.Click("bbiMoveUp");
				app.Focus(El2);
				app.Click("bbiMoveDown");
				Assert.Equal(1, Row(app.Proj, "Measurements", El)["MSRMNTPos"]);
				Assert.Equal(2, Row(app.Proj, "Measurements", El2)["MSRMNTPos"]);
				app.Focus(El2);
				Values("X1");
				app.Click("bbiRebuildCodes");
				Assert.Equal(new[] { "R1", "R1", "X1" }, new[] { Bar, Bar2, Bar3 }.Select(id => Code(app, id)));
			}
		}
	}
}
