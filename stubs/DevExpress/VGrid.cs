// Stand-in for DevExpress XtraVerticalGrid (property grid with category and editor rows bound to an object) over plain WinForms controls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data.Extensions;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.XtraVerticalGrid.Rows;

namespace DevExpress.XtraVerticalGrid.Rows
{
	public class FormatInfo { public FormatType FormatType; }
	public class RowProperties
	{
		public string Caption, FieldName;
		public bool ReadOnly;
		public RepositoryItem RowEdit;
		public FormatInfo Format = new FormatInfo();
	}

	public class RowCollection : Collection<BaseRow>
	{
		public void AddRange(BaseRow[] rows) { foreach (BaseRow r in rows) Add(r); }
		// The row of that name, also among child rows.
		public BaseRow this[string name] => this.Select(r => r.Name == name ? r : r.ChildRows[name]).FirstOrDefault(r => r != null);
	}

	public class BaseRow
	{
		public string Name;
		public int Height;
		public bool Visible = true;
		public RowProperties Properties = new RowProperties();
		public RowCollection ChildRows = new RowCollection();
	}
	public class CategoryRow : BaseRow { }
	public class EditorRow : BaseRow { }
	public class OptionsRow { public bool AllowFocus = true; }
	// AllowFocus false: shown, not edited.
	public class PGridEditorRow : EditorRow { public OptionsRow OptionsRow = new OptionsRow(); }
}

namespace DevExpress.XtraVerticalGrid.Events
{
	public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
	public class CellValueChangedEventArgs : EventArgs
	{
		public BaseRow Row;
		public object Value;
	}
}

namespace DevExpress.XtraVerticalGrid
{
	public enum PropertySort { NoSort, Alphabetical, Categorized }
	public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForAll }
	public class LookAndFeel { public Color SkinMaskColor; }
	public class OptionsBehavior
	{
		bool editable = true;
		internal Action Changed;
		public PropertySort PropertySort { get; set; }
		public bool Editable { get { return editable; } set { editable = value; Changed?.Invoke(); } }
	}

	// Rows laid out top-down: category headers, and caption + editor bound to a property of SelectedObject.
	public class PropertyGridControl : Panel, ISupportInitialize
	{
		class Ed
		{
			public BaseRow Row;
			public Control Caption, Editor;
			public Func<object> Get;
			public Action<object> Set;
			public bool Dirty;
		}
		class LookItem
		{
			public object Value;
			public string Text;
			public override string ToString() => Text;
		}

		object selected;
		bool loading;
		string builtSig;
		readonly List<Ed> eds = new List<Ed>();

		public PropertyGridControl() { AutoScroll = true; BackColor = SystemColors.Window; OptionsBehavior.Changed = ApplyReadOnly; Application.Idle += ShowValues; }
		// The cells show the object's current values (as the grid draws them), unless an edit is pending.
		void ShowValues(object sender, EventArgs e) { if (Visible && selected != null && !eds.Any(x => x.Dirty)) UpdateData(); }
		protected override void Dispose(bool disposing) { Application.Idle -= ShowValues; base.Dispose(disposing); }

		public OptionsBehavior OptionsBehavior { get; } = new OptionsBehavior();
		public RowCollection Rows { get; } = new RowCollection();
		public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
		public LookAndFeel LookAndFeel { get; } = new LookAndFeel();
		public ShowButtonModeEnum ShowButtonMode { get; set; }
		public event CellValueChangedEventHandler CellValueChanged;
		internal event Action<BaseRow> RowFocused;

		public object SelectedObject { get { return selected; } set { selected = value; UpdateData(); } }

		public void BeginInit() { }
		public void EndInit() { UpdateData(); }

		// Re-reads the values of SelectedObject into the editors.
		public void UpdateData()
		{
			if (Sig() != builtSig) Build();
			ApplyReadOnly();
			loading = true;
			foreach (Ed e in eds)
			{
				e.Set(DataHelper.GetValue(selected, e.Row.Properties.FieldName));
				e.Dirty = false;
			}
			loading = false;
		}

		public override void Refresh() { UpdateData(); base.Refresh(); }

		// Writes every changed editor into SelectedObject, raises CellValueChanged for each, then re-reads all values.
		public void PostEditor()
		{
			if (selected == null) return;
			foreach (Ed e in eds.Where(x => x.Dirty).ToList())
			{
				e.Dirty = false;
				if (ReadOnly(e.Row)) continue;
				object v = e.Get();
				try { DataHelper.SetValue(selected, e.Row.Properties.FieldName, v); }
				catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex.InnerException is FormatException) { continue; }
				CellValueChanged?.Invoke(this, new CellValueChangedEventArgs { Row = e.Row, Value = v });
			}
			UpdateData();
		}

		// Closes the editing: posts the pending values.
		public void CloseEditor() { PostEditor(); }

		// The editor control of a row (null for categories and unknown rows).
		public Control GetRowEditor(BaseRow row)
		{
			if (Sig() != builtSig) UpdateData();
			return eds.FirstOrDefault(e => e.Row == row)?.Editor;
		}

		internal string RowDescription(BaseRow row)
		{
			PropertyDescriptor pd = selected == null || row?.Properties.FieldName == null ? null : TypeDescriptor.GetProperties(selected)[row.Properties.FieldName];
			return row == null ? "" : row.Properties.Caption + (string.IsNullOrEmpty(pd?.Description) ? "" : ": " + pd.Description);
		}

		IEnumerable<BaseRow> Walk(RowCollection rows) { return rows.Where(r => r.Visible).SelectMany(r => new[] { r }.Concat(Walk(r.ChildRows))); }

		string Sig()
		{
			StringBuilder sb = new StringBuilder();
			foreach (BaseRow r in Walk(Rows)) sb.Append(r.Name).Append(r.Properties.Caption).Append(RuntimeHelpers.GetHashCode(r.Properties.RowEdit)).Append('|');
			return sb.ToString();
		}

		bool ReadOnly(BaseRow r)
		{
			PropertyDescriptor pd = selected == null ? null : TypeDescriptor.GetProperties(selected)[r.Properties.FieldName ?? ""];
			return !OptionsBehavior.Editable || r.Properties.ReadOnly || (r as PGridEditorRow)?.OptionsRow.AllowFocus == false || pd == null || pd.IsReadOnly;
		}

		void ApplyReadOnly()
		{
			foreach (Ed e in eds)
			{
				bool ro = ReadOnly(e.Row);
				if (e.Editor is TextBox) ((TextBox)e.Editor).ReadOnly = ro;
				else if (e.Editor is ButtonEdit) { ((ButtonEdit)e.Editor).ReadOnly = ro; e.Editor.Enabled = OptionsBehavior.Editable; }
				else e.Editor.Enabled = !ro;
			}
		}

		void Build()
		{
			SuspendLayout();
			foreach (Control c in Controls.Cast<Control>().ToList()) c.Dispose();
			eds.Clear();
			foreach (BaseRow r in Walk(Rows))
			{
				Ed e = r is CategoryRow ? new Ed { Row = r } : NewEditor(r);
				e.Row = r;
				e.Caption = new Label { Text = r.Properties.Caption, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
				if (r is CategoryRow) { e.Caption.BackColor = SystemColors.Control; e.Caption.Font = new Font(Font, FontStyle.Bold); }
				Controls.Add(e.Caption);
				if (e.Editor != null)
				{
					Controls.Add(e.Editor);
					e.Editor.Enter += (s, a) => RowFocused?.Invoke(r);
					e.Caption.Click += (s, a) => e.Editor.Focus();
				}
				eds.Add(e);
			}
			eds.RemoveAll(e => e.Editor == null);
			builtSig = Sig();
			ResumeLayout(false);
			Arrange();
		}

		// Places every row below the previous one; captions take two fifths of the width, less a scroll bar if the rows need one.
		void Arrange() { if (Place(Width) > Height) Place(Width - SystemInformation.VerticalScrollBarWidth); }

		int Place(int w)
		{
			int y = AutoScrollPosition.Y, top = y, cap = Math.Max(60, w * 2 / 5);
			foreach (Control c in Controls)
			{
				Ed e = eds.FirstOrDefault(x => x.Caption == c);
				if (c is Label && e == null)
				{
					c.SetBounds(0, y, w, 20);
					y += 21;
				}
				else if (e != null)
				{
					int h = Math.Max(e.Row.Height, e.Editor.PreferredSize.Height > 0 && !(e.Editor is NumericUpDown) ? Math.Min(e.Editor.PreferredSize.Height, 24) : 22);
					h = Math.Max(h, 22);
					c.SetBounds(8, y, cap - 8, h);
					e.Editor.SetBounds(cap, y, Math.Max(20, w - cap), h);
					y += h + 1;
				}
			}
			return y - top;
		}

		protected override void OnResize(EventArgs e) { base.OnResize(e); if (builtSig != null) Arrange(); }

		Ed NewEditor(BaseRow row)
		{
			Ed e = new Ed { Row = row };
			RepositoryItem ri = row.Properties.RowEdit;
			Action changed = () => { if (!loading) e.Dirty = true; };
			if (ri is RepositoryItemLookUpEdit)
			{
				RepositoryItemLookUpEdit lu = (RepositoryItemLookUpEdit)ri;
				ComboBox cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
				object filled = null;
				e.Set = v =>
				{
					System.Collections.IList rows = DataHelper.Rows(lu.DataSource);
					if (filled != lu.DataSource || cb.Items.Count != rows.Count)
					{
						filled = lu.DataSource;
						cb.Items.Clear();
						foreach (object r in rows) cb.Items.Add(new LookItem { Value = DataHelper.GetValue(r, lu.ValueMember), Text = Convert.ToString(DataHelper.GetValue(r, lu.DisplayMember)) });
					}
					int i = cb.Items.Cast<LookItem>().ToList().FindIndex(x => DataHelper.SameKey(x.Value, v));
					if (cb.SelectedIndex != i) cb.SelectedIndex = i;
				};
				e.Get = () => (cb.SelectedItem as LookItem)?.Value;
				cb.SelectedIndexChanged += (s, a) => { if (loading) return; e.Dirty = true; lu.RaiseEditValueChanged(cb); };
				e.Editor = cb;
			}
			else if (ri is RepositoryItemSpinEdit)
			{
				RepositoryItemSpinEdit sp = (RepositoryItemSpinEdit)ri;
				bool range = sp.MinValue != 0 || sp.MaxValue != 0;
				NumericUpDown n = new NumericUpDown { Minimum = range ? sp.MinValue : -1000000000, Maximum = range ? sp.MaxValue : 1000000000, DecimalPlaces = sp.IsFloatValue ? 2 : 0 };
				e.Set = v => n.Value = Math.Max(n.Minimum, Math.Min(n.Maximum, v == null || v is DBNull ? 0 : Convert.ToDecimal(v)));
				e.Get = () => sp.IsFloatValue ? (object)n.Value : (int)n.Value;
				n.ValueChanged += (s, a) => changed();
				e.Editor = n;
			}
			else if (ri is RepositoryItemColorEdit)
			{
				RepositoryItemColorEdit ce = (RepositoryItemColorEdit)ri;
				Color cur = Color.Empty;
				Button b = new Button { FlatStyle = FlatStyle.Flat, Text = "" };
				e.Set = v => { cur = RepositoryItemColorEdit.ToColor(v); b.BackColor = cur.IsEmpty ? SystemColors.Control : Color.FromArgb(255, cur); };
				e.Get = () => ce.FromColor(cur);
				b.Click += (s, a) =>
				{
					using (ColorDialog d = new ColorDialog { Color = cur })
						if (d.ShowDialog(FindForm()) == DialogResult.OK) { e.Set(d.Color); e.Dirty = true; }
				};
				e.Editor = b;
			}
			else if (ri is RepositoryItemCheckEdit)
			{
				RepositoryItemCheckEdit ck = (RepositoryItemCheckEdit)ri;
				CheckBox c = new CheckBox();
				e.Set = v => c.Checked = ck.IsChecked(v);
				e.Get = () => c.Checked ? ck.ValueChecked : ck.ValueUnchecked;
				c.CheckedChanged += (s, a) => { if (loading) return; e.Dirty = true; ck.RaiseCheckedChanged(c.Checked); };
				e.Editor = c;
			}
			else if (ri is RepositoryItemButtonEdit)
			{
				ButtonEdit be = new ButtonEdit((RepositoryItemButtonEdit)ri);
				e.Set = v => be.EditValue = v;
				e.Get = () => be.EditValue;
				be.TextChanged += (s, a) => changed();
				e.Editor = be;
			}
			else
			{
				TextBox t = new TextBox();
				e.Set = v => t.Text = row.Properties.Format.FormatType == FormatType.Numeric && v is IConvertible && !(v is string) ? Convert.ToDouble(v).ToString("#,0.##") : Convert.ToString(v);
				e.Get = () => t.Text;
				t.TextChanged += (s, a) => changed();
				e.Editor = t;
			}
			return e;
		}
	}

	// Shows the caption and description of the focused row of its PropertyGrid.
	public class PropertyDescriptionControl : Label
	{
		PropertyGridControl grid;
		public class PanelAppearance { public AppearanceObject Panel = new AppearanceObject(); }
		public PanelAppearance Appearance { get; } = new PanelAppearance();
		public bool AutoHeight { get; set; }
		public PropertyGridControl PropertyGrid
		{
			get { return grid; }
			set
			{
				if (grid != null) grid.RowFocused -= Show;
				grid = value;
				if (grid != null) grid.RowFocused += Show;
			}
		}
		void Show(BaseRow row) { Text = grid.RowDescription(row); }
		protected override void OnPaint(PaintEventArgs e)
		{
			if (!Appearance.Panel.BackColor.IsEmpty) BackColor = Color.FromArgb(255, Appearance.Panel.BackColor);
			base.OnPaint(e);
		}
	}
}
