using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using HostServices;
using quasaNex;

namespace quasaNex.Tests
{
	/// <summary>The program as its start joins it: a copy of the sample project in MainFrm, with helpers to drive it.</summary>
	public sealed class TestApp : IDisposable
	{
		public static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "SampleProject.xml");
		public readonly string File = Path.Combine(Path.GetTempPath(), "qn" + Guid.NewGuid().ToString("N") + ".xml");
		public Project Proj;
		public MainFrm Main;
		public MsrmntsRebarsTreeCtrl Tree;

		/// <summary>seed may add rows to the project before the window opens.</summary>
		public TestApp(Action<Project> seed = null)
		{
			System.IO.File.Copy(Sample, File);
			Proj = Project.Load(File);
			if(seed != null) { seed(Proj); Proj.Save(); }
			Main = new MainFrm(Proj);
			Main.Show();
			Pump();
			Tree = Find<MsrmntsRebarsTreeCtrl>(Main);
		}
		public Project Reload() { return Project.Load(File); }
		public TreeList TL { get { return Field<TreeList>(Tree, "tlMain"); } }
		public TreeListNode Node(object id) { return TL.FindNodeByKeyID(id); }
		public void Focus(object id) { TL.SetFocusedNode(Node(id)); Pump(); }
		public void Click(string item) { Tree.GetButton(item).PerformClick(); Pump(); }
		public bririzoMsrmntsBaseUI.DocCtrl Doc { get { return Tree.CurDocCtrl; } }
		public Guid SheetId { get { return (Guid)Proj.Data.Tables["Sheets"].Rows[0]["SHTGID"]; } }

		/// <summary>Opens the sample's sheet as a user does: focus the sheet node and double-click it.</summary>
		public void OpenSheet()
		{
			Focus(SheetId);
			typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(TL, new object[] { EventArgs.Empty });
			Pump();
		}

		/// <summary>Answers the next modal form that match accepts, from a timer, while the code under test waits in ShowDialog.</summary>
		public static void Answer(Func<Form, bool> match, Action<Form> act)
		{
			var t = new Timer { Interval = 50 };
			t.Tick += (s, e) => {
				Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x.Modal && match(x));
				if(f == null) return;
				t.Stop(); t.Dispose();
				act(f);
			};
			t.Start();
		}
		/// <summary>Presses a message box button (Yes, No, OK, Cancel) or a dialog's button with that DialogResult.</summary>
		public static void Press(DialogResult res, string formName = null)
		{
			Answer(f => formName == null || f.Name == formName || f.GetType().Name == formName, f => {
				Button b = All(f).OfType<Button>().FirstOrDefault(x => x.DialogResult == res && x.Visible);
				if(b != null) b.PerformClick(); else f.DialogResult = res;
			});
		}
		public static T Field<T>(object o, string name)
		{
			for(Type t = o.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if(f != null) return (T)f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}
		public static T Find<T>(Control root) where T : Control { return All(root).OfType<T>().FirstOrDefault(); }
		public static System.Collections.Generic.IEnumerable<Control> All(Control root)
		{
			foreach(Control c in root.Controls) { yield return c; foreach(Control d in All(c)) yield return d; }
		}
		public static void Pump() { for(int i = 0; i < 5; i++) Application.DoEvents(); }

		/// <summary>Adds a structural element with one bar (no figure) to the sample's sheet.</summary>
		public static void ElementWithBar(Project p, Guid elId, Guid reId)
		{
			DataRow sh = p.Data.Tables["Sheets"].Rows[0];
			DataRow m = p.Data.Tables["Measurements"].NewRow();
			m["MSRMNTGID"] = elId; m["MSRMNTParentGID"] = sh["SHTGID"]; m["MSRMNTSHTGID"] = sh["SHTGID"]; m["MSRMNTDRNGGID"] = sh["SHTDRNGGID"];
			m["MSRMNTDescr"] = "Beam B1"; m["MSRMNTCode"] = "B1"; m["MSRMNTType"] = 100; m["MSRMNTLayerName"] = "Beam B1";
			m["MSRMNTStrcrlElmntLibId"] = bririzoLib.bririzoServices.BririzoAppServices.Lib.StrctrlElmnts.Rows[0]["SEId"].ToString();
			p.Data.Tables["Measurements"].Rows.Add(m);
			DataRow r = p.Data.Tables["RebarElmnts"].NewRow();
			r["MREId"] = reId; r["MSRMNTGID"] = elId; r["MRECode"] = "R1"; r["MREDescr"] = "Bottom bar"; r["MRERebarSizeCode"] = "Ø12";
			r["MRELength"] = 2.0; r["MREBarsNo"] = 3; r["MRETotalBarsNo"] = 3; r["MREWeight"] = 2.0 * 0.888 * 3;
			p.Data.Tables["RebarElmnts"].Rows.Add(r);
		}

		public void Dispose()
		{
			Main.Close();
			Main.Dispose();
			Pump();
			try { System.IO.File.Delete(File); } catch(IOException) { }
		}
	}
}
