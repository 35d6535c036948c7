/*
 * Provides helpers shared across modules: tolerant conversions, message boxes keyed by resource
 * strings, save dialogs and file checks, .xlsx export, and per-key window layouts kept in an XML
 * file under the user's application data. MainForm is the owner for its dialogs and the source of
 * MainFrmIntfc. Layouts are written by SaveControlLayout and read back by RestoreControlLayout
 * under the same key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Rows;
using ILStandardLIB;
using MiniExcelLibs;

namespace bririzoLib
{
	public static class ilLIB
	{
		class DefMainFrmIntfc : IMainFrmIntfc
		{
			public bool LayoutRestoredFromRegistry { get { return false; } }
			public DefaultAppearance DefAppearance { get; } = new DefaultAppearance { BackColor = SystemColors.Control };
		}
		static readonly IMainFrmIntfc s_DefIntfc = new DefMainFrmIntfc();
		static IMainFrmIntfc m_MainFrmIntfc;

		public static Form MainForm { get; set; }
		public static bool DevMode { get; set; }
		/// <summary>The main window's interface; a default one while there is no main window.</summary>
		public static IMainFrmIntfc MainFrmIntfc
		{
			// An explicitly set interface comes first, then the main form if it implements the
			// interface, then the built-in default. After MainFrm clears MainForm on close,
			// callers get the default.
			get { return m_MainFrmIntfc ?? MainForm as IMainFrmIntfc ?? s_DefIntfc; }
			set { m_MainFrmIntfc = value; }
		}

		#region conversions
		public static int ToInt(object o, int def)
		{
			// Strings parse as invariant integers only, so "12.5" gives def. Other values go
			// through Convert, which rounds doubles (2.6 gives 3) and throws on overflow or an
			// unsupported type; those cases give def.
			if(o == null || o is DBNull) return def;
			int i;
			if(o is string) return int.TryParse((string)o, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : def;
			try { return Convert.ToInt32(o, CultureInfo.InvariantCulture); }
			catch(Exception) { return def; }
		}

		public static ulong ToULong(string s, ulong def)
		{
			ulong u;
			return ulong.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out u) ? u : def;
		}

		public static Guid GetGuid(string s)
		{
			Guid g;
			return Guid.TryParse(s, out g) ? g : Guid.Empty;
		}

		public static bool IsGuid(string s)
		{
			Guid g;
			return Guid.TryParse(s, out g);
		}

		public static bool IsEqual(string a, string b)
		{
			return string.Compare(a, b, true, CultureInfo.InvariantCulture) == 0;
		}

		public static Guid o2g(this object o)
		{
			// A boxed Guid is returned as is; null or text that is not a GUID gives Guid.Empty.
			return o is Guid ? (Guid)o : GetGuid(o == null ? null : o.ToString());
		}

		/// <summary>A number as shown to the user: two decimals with group separators.</summary>
		public static string Num2View(string s)
		{
			double d;
			// The current culture is tried first and the invariant culture second. In en-US,
			// "1234.5" gives "1,234.50"; text that is not a number is returned unchanged.
			if(double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d) || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return d.ToString("#,##0.00", CultureInfo.CurrentCulture);
			return s;
		}
		#endregion

		#region messages
		static string Caption { get { return ilStandardLIB.RsrcMngr.GetStrRsrc("AppName"); } }

		public static void MsgBox(string text)
		{
			XtraMessageBox.Show(text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void MsgBoxRsrc(string key, bool isError = false)
		{
			XtraMessageBox.Show(ilStandardLIB.RsrcMngr.rsrcGetMessage(key), Caption, MessageBoxButtons.OK, isError ? MessageBoxIcon.Error : MessageBoxIcon.Exclamation);
		}

		/// <summary>Throws a MessageException with the message of that key; the catcher shows it.</summary>
		public static void MessageExceptionRsrc(string key)
		{
			// Program's thread-exception handler shows a MessageException as a plain message
			// instead of an error report.
			throw new MessageException(ilStandardLIB.RsrcMngr.rsrcGetMessage(key));
		}

		/// <summary>Should not happen.</summary>
		public static void ThrowExceptionSNH(string msg)
		{
			throw new InvalidOperationException("Should not happen: " + msg);
		}

		/// <summary>Not implemented yet.</summary>
		public static void ThrowExceptionNIY(string msg)
		{
			throw new NotSupportedException("Not implemented yet: " + msg);
		}
		#endregion

		#region files
		/// <summary>Asks for a file to save; "" on cancel.</summary>
		public static string GetFileToSave(string filter, string defaultFile)
		{
			using(var dlg = new SaveFileDialog { Filter = filter, OverwritePrompt = true }) {
				// The default file's folder is used only if it exists; a bare file name has no
				// folder, so the dialog keeps its own.
				if(!string.IsNullOrEmpty(defaultFile)) {
					dlg.FileName = Path.GetFileName(defaultFile);
					string dir = Path.GetDirectoryName(defaultFile);
					if(Directory.Exists(dir)) dlg.InitialDirectory = dir;
				}
				return dlg.ShowDialog(MainForm) == DialogResult.OK ? dlg.FileName : "";
			}
		}

		/// <summary>True when another process holds the file open or locked.</summary>
		public static bool IsFileOpen(string file)
		{
			try {
				// The file counts as free only if it opens read-write with no sharing and locks.
				// Math.Max makes an empty file lock one byte. Any IOException or access refusal
				// counts as open.
				using(var fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) fs.Lock(0, Math.Max(1, fs.Length));
				return false;
			}
			catch(IOException) { return true; }
			catch(UnauthorizedAccessException) { return true; }
		}

		/// <summary>Opens the file with its associated program; a failure is shown, not thrown.</summary>
		public static void OpenFile(string file)
		{
			try { Process.Start(new ProcessStartInfo(file) { UseShellExecute = true }); }
			catch(Exception ex) { MsgBox(ex.Message); }
		}

		/// <summary>Writes the rows to an .xlsx file, the first row as header.</summary>
		public static void SaveXlsx(string file, IEnumerable<object[]> rows)
		{
			// Each row becomes a dictionary keyed "0", "1" and so on. MiniExcel's own header is
			// switched off, so the caller's first row becomes the sheet's header; an existing file
			// is overwritten.
			MiniExcel.SaveAs(file, rows.Select(r => Enumerable.Range(0, r.Length).ToDictionary(i => i.ToString(), i => r[i])).ToList(), false, overwriteFile: true);
		}
		#endregion

		#region UI helpers
		public static RepositoryItemLookUpEdit CreateLookupRepositoryItem(object src, string valueMember, string displayMember, string[] columns)
		{
			return new RepositoryItemLookUpEdit { ValueMember = valueMember, DisplayMember = displayMember, DataSource = src, ShowHeader = columns.Length > 1, ShowFooter = false };
		}

		/// <summary>Writes each editor row of the control's property grids, caption and shown value, to an .xlsx file.</summary>
		public static void ExportFormControls(string file, Control ctrl, BarManager bm)
		{
			// The local functions walk every descendant control and every row with its nested
			// child rows, at any depth.
			IEnumerable<Control> ctrls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(ctrls(x)));
			IEnumerable<BaseRow> rows(IEnumerable<BaseRow> rs) => rs.SelectMany(r => new[] { r }.Concat(rows(r.ChildRows)));
			var list = new List<object[]> { new object[] { ilStandardLIB.RsrcMngr.GetStrRsrc("Name"), ilStandardLIB.RsrcMngr.GetStrRsrc("Value") } };
			foreach(PropertyGridControl pg in ctrls(ctrl).OfType<PropertyGridControl>())
				foreach(BaseRow r in rows(pg.Rows)) {
					Control ed = pg.GetRowEditor(r);
					// Rows with no editor are skipped; a check box exports its Checked value, and
					// other editors export their text.
					if(ed != null) list.Add(new object[] { r.Properties.Caption, ed is CheckBox ? (object)((CheckBox)ed).Checked : ed.Text });
				}
			SaveXlsx(file, list);
		}

		static string LayoutFile
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "quasaNex", "Layout.xml"); }
		}

		static DataTable ReadLayouts()
		{
			var t = new DataTable("Layout");
			if(File.Exists(LayoutFile))
				try { t.ReadXml(LayoutFile); return t; } catch(Exception) { t = new DataTable("Layout"); }
			t.Columns.Add("Key"); t.Columns.Add("X", typeof(int)); t.Columns.Add("Y", typeof(int));
			t.Columns.Add("W", typeof(int)); t.Columns.Add("H", typeof(int)); t.Columns.Add("State", typeof(int));
			return t;
		}

		/// <summary>Stores the form's bounds and state under the key.</summary>
		public static void SaveControlLayout(Form frm, string key, object extra)
		{
			DataTable t = ReadLayouts();
			// A key with no row gets a new one whose first column is the key.
			DataRow r = t.AsEnumerable().FirstOrDefault(x => x["Key"].ToString() == key) ?? t.Rows.Add(key);
			// For a maximized or minimized window, RestoreBounds gives its normal-size rectangle,
			// so that is what is stored.
			Rectangle b = frm.WindowState == FormWindowState.Normal ? frm.Bounds : frm.RestoreBounds;
			r["X"] = b.X; r["Y"] = b.Y; r["W"] = b.Width; r["H"] = b.Height;
			// Only maximized (2) is remembered; minimized is stored as normal (0).
			r["State"] = frm.WindowState == FormWindowState.Maximized ? 2 : 0;
			try {
				Directory.CreateDirectory(Path.GetDirectoryName(LayoutFile));
				t.WriteXml(LayoutFile, XmlWriteMode.WriteSchema);
			}
			catch(Exception ex) { Trace.WriteLine(ex.Message); }
		}

		/// <summary>Restores what SaveControlLayout stored under the key, when it lies on a screen.</summary>
		public static void RestoreControlLayout(Form frm, string key)
		{
			DataRow r = ReadLayouts().AsEnumerable().FirstOrDefault(x => x["Key"].ToString() == key);
			if(r == null) return;
			// Missing width or height default to 300.
			var b = new Rectangle(ToInt(r["X"], 0), ToInt(r["Y"], 0), ToInt(r["W"], 300), ToInt(r["H"], 300));
			// A stored rectangle that meets no screen's working area is ignored, and the form
			// keeps its own start position.
			if(!Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(b))) return;
			// Callers such as MainFrm read StartPosition == Manual as the sign that a layout was
			// applied.
			frm.StartPosition = FormStartPosition.Manual;
			frm.Bounds = b;
			if(ToInt(r["State"], 0) == 2) frm.WindowState = FormWindowState.Maximized;
		}
		#endregion
	}
}
