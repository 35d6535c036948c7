// Stand-in for DevExpress XtraVerticalGrid (property grid of category and editor rows bound to an object) over WinForms controls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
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
	public class RowProperties { public string Caption, FieldName; public bool ReadOnly; public RepositoryItem RowEdit; public FormatInfo Format = new FormatInfo(); }

	public class RowCollection : ItemCollection<BaseRow> { public BaseRow this[string name] => this.Select(r => r.Name == name ? r : r.ChildRows[name]).FirstOrDefault(r => r != null); }

	public class BaseRow { public string Name; public int Height; public RowProperties Properties = new RowProperties(); public RowCollection ChildRows = new RowCollection(); }
	public class CategoryRow : BaseRow { }
	public class EditorRow : BaseRow { }
	public class OptionsRow { public bool AllowFocus = true; }
	public class PGridEditorRow : EditorRow { public OptionsRow OptionsRow = new OptionsRow(); }
}

namespace DevExpress.XtraVerticalGrid.Events
{
	public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
	public class CellValueChangedEventArgs : EventArgs { public BaseRow Row; public object Value; }
}

namespace DevExpress.XtraVerticalGrid
{
	public enum PropertySort { NoSort }
	public enum ShowButtonModeEnum { ShowForAll }
	public class LookAndFeel { public Color SkinMaskColor; }
	public class OptionsBehavior
	{
		bool editable = true;
		internal Action Changed;
		public PropertySort PropertySort;
		public bool Editable { get { return editable; } set { editable = value; Changed(); } }
	}

	public class PropertyGridControl : Panel, ISupportInitialize
	{
		class Ed { public BaseRow Row; public Label Caption; public Control Editor; public Func<object> Get; public Action<object> Set; public bool Dirty; }

		object selected;
		bool loading;
		string builtSig;
		List<Ed> rows = new List<Ed>();

		public PropertyGridControl() { AutoScroll = true; BackColor = SystemColors.Window; OptionsBehavior.Changed = ApplyReadOnly; Application.Idle += ShowValues; }
		// Idle: the cells follow the object's values unless an edit is pending.
		void ShowValues(object sender, EventArgs e) { if (Visible && selected != null && !rows.Any(x => x.Dirty)) UpdateData(); }
		protected override void Dispose(bool disposing) { Application.Idle -= ShowValues; base.Dispose(disposing); }

		public readonly OptionsBehavior OptionsBehavior = new OptionsBehavior();
		public readonly RowCollection Rows = new RowCollection();
		public readonly ItemCollection<RepositoryItem> RepositoryItems = new ItemCollection<RepositoryItem>();
		/// <summary>
		/// Neither LookAndFeel nor ShowButtonMode is read in this stub, so setting them changes
		/// nothing on screen.
		/// </summary>
		public readonly LookAndFeel LookAndFeel = new LookAndFeel();
		public ShowButtonModeEnum ShowButtonMode;
		public event CellValueChangedEventHandler CellValueChanged;
		internal event Action<BaseRow> RowFocused;

		/// <summary>
		/// Only the rows added to Rows are shown; this stub creates no rows from the object's
		/// properties, unlike PropertyGridControl, which creates them itself when no rows are
		/// defined.
		/// </summary>
		public object SelectedObject { get { return selected; } set { selected = value; UpdateData(); } }

		public void BeginInit() { }
		public void EndInit() { UpdateData(); }

		IEnumerable<Ed> Eds => rows.Where(e => e.Editor != null);

		public void UpdateData()
		{
			loading = true;
			if (Sig() != builtSig) Build();
			ApplyReadOnly();
			foreach (Ed e in Eds) { e.Set(DataHelper.GetValue(selected, e.Row.Properties.FieldName)); e.Dirty = false; }
			loading = false;
		}

		public override void Refresh() { UpdateData(); base.Refresh(); }

		// Writes the changed editors into SelectedObject, raising CellValueChanged.
		public void PostEditor()
		{
			if (selected == null) return;
			foreach (Ed e in Eds.Where(x => x.Dirty).ToList())
			{
				e.Dirty = false;
				if (ReadOnly(e.Row)) continue;
				object v = e.Get();
				try { DataHelper.SetValue(selected, e.Row.Properties.FieldName, v); }
				catch (Exception) { continue; } // an invalid value is not posted
				CellValueChanged?.Invoke(this, new CellValueChangedEventArgs { Row = e.Row, Value = v });
			}
			UpdateData();
		}

		public void CloseEditor() { PostEditor(); }

		public Control GetRowEditor(BaseRow row) { if (Sig() != builtSig) UpdateData(); return rows.FirstOrDefault(e => e.Row == row)?.Editor; }

		PropertyDescriptor Prop(BaseRow r) { return selected == null ? null : TypeDescriptor.GetProperties(selected)[r.Properties.FieldName ?? ""]; }

		internal string RowDescription(BaseRow row) { string d = Prop(row)?.Description; return row.Properties.Caption + (string.IsNullOrEmpty(d) ? "" : ": " + d); }

		IEnumerable<BaseRow> Walk(RowCollection rs) { return rs.SelectMany(r => new[] { r }.Concat(Walk(r.ChildRows))); }

		string Sig() { return string.Join("|", Walk(Rows).Select(r => r.Name + r.Properties.Caption + r.Properties.RowEdit?.GetHashCode())); }

		// A read-only property still lets ButtonEdit buttons work.
		bool Locked(BaseRow r) { return !OptionsBehavior.Editable || r.Properties.ReadOnly || (r as PGridEditorRow)?.OptionsRow.AllowFocus == false; }
		bool ReadOnly(BaseRow r) { return Locked(r) || Prop(r)?.IsReadOnly != false; }

		void ApplyReadOnly()
		{
			foreach (Ed e in Eds)
				if (e.Editor is TextBox) ((TextBox)e.Editor).ReadOnly = ReadOnly(e.Row);
				else e.Editor.Enabled = !(e.Editor is ButtonEdit ? Locked(e.Row) : ReadOnly(e.Row));
		}

		void Build()
		{
			SuspendLayout();
			foreach (Control c in Controls.Cast<Control>().ToList()) c.Dispose();
			rows = Walk(Rows).Select(r => r is CategoryRow ? new Ed { Row = r } : NewEditor(r)).ToList();
			foreach (Ed e in rows)
			{
				BaseRow r = e.Row;
				e.Caption = new Label { Text = r.Properties.Caption, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
				Controls.Add(e.Caption);
				if (e.Editor == null) { e.Caption.BackColor = SystemColors.Control; e.Caption.Font = new Font(Font, FontStyle.Bold); continue; }
				Controls.Add(e.Editor);
				e.Editor.TextChanged += (s, a) => e.Dirty |= !loading;
				e.Editor.Enter += (s, a) => RowFocused?.Invoke(r);
				// An editor leaving the focus (to this or another window) posts its typed value, as the real grid's does.
				foreach (Control c in e.Editor.Controls.Cast<Control>().Append(e.Editor)) c.LostFocus += (s, a) => { if (e.Dirty && !loading) PostEditor(); };
				e.Caption.Click += (s, a) => e.Editor.Focus();
			}
			builtSig = Sig();
			ResumeLayout(false);
			Arrange();
		}

		// Rows top-down, captions two fifths wide; room for a scroll bar if the rows need one.
		void Arrange() { if (Place(Width) > Height) Place(Width - SystemInformation.VerticalScrollBarWidth); }

		int Place(int w)
		{
			int y = AutoScrollPosition.Y, top = y, cap = Math.Max(60, w * 2 / 5);
			foreach (Ed e in rows)
			{
				bool cat = e.Editor == null;
				int h = cat ? 20 : Math.Max(22, e.Row.Height), x = cat ? 0 : 8;
				e.Caption.SetBounds(x, y, (cat ? w : cap) - x, h);
				e.Editor?.SetBounds(cap, y, Math.Max(20, w - cap), h);
				y += h + 1;
			}
			return y - top;
		}

		protected override void OnResize(EventArgs e) { base.OnResize(e); if (builtSig != null) Arrange(); }

		Ed NewEditor(BaseRow row)
		{
			var e = new Ed { Row = row };
			RepositoryItem ri = row.Properties.RowEdit;
			if (ri is RepositoryItemLookUpEdit)
			{
				var lu = (RepositoryItemLookUpEdit)ri;
				var cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
				List<object> vals = new List<object>();
				object filled = null;
				e.Set = v =>
				{
					System.Collections.IList rs = DataHelper.Rows(lu.DataSource);
					if (filled != lu.DataSource || vals.Count != rs.Count)
					{
						filled = lu.DataSource;
						cb.Items.Clear();
						vals.Clear();
						foreach (object r in rs)
						{
							vals.Add(DataHelper.GetValue(r, lu.ValueMember));
							cb.Items.Add(Convert.ToString(DataHelper.GetValue(r, lu.DisplayMember)));
						}
					}
					int i = vals.FindIndex(x => DataHelper.SameKey(x, v));
					if (cb.SelectedIndex != i) cb.SelectedIndex = i;
				};
				e.Get = () => cb.SelectedIndex < 0 ? null : vals[cb.SelectedIndex];
				cb.SelectedIndexChanged += (s, a) => { if (!loading) { e.Dirty = true; lu.RaiseEditValueChanged(cb); } };
				e.Editor = cb;
			}
			else if (ri is RepositoryItemSpinEdit)
			{
				var sp = (RepositoryItemSpinEdit)ri;
				var n = new NumericUpDown { Minimum = sp.MinValue, Maximum = sp.MaxValue, DecimalPlaces = sp.IsFloatValue ? 2 : 0 };
				e.Set = v => n.Value = Math.Max(n.Minimum, Math.Min(n.Maximum, Convert.ToDecimal(v)));
				e.Get = () => sp.IsFloatValue ? (object)n.Value : (int)n.Value;
				n.ValueChanged += (s, a) => e.Dirty |= !loading;
				e.Editor = n;
			}
			else if (ri is RepositoryItemColorEdit)
			{
				// A bordered label only shows the color and opens no picker, so the value can
				// change only through SelectedObject, unlike ColorEdit, which offers a color
				// popup.
				var b = new Label { BorderStyle = BorderStyle.FixedSingle };
				e.Set = v => b.BackColor = RepositoryItemColorEdit.ToColor(v);
				e.Get = () => ((RepositoryItemColorEdit)ri).FromColor(b.BackColor);
				e.Editor = b;
			}
			else if (ri is RepositoryItemButtonEdit)
			{
				var be = new ButtonEdit((RepositoryItemButtonEdit)ri);
				e.Set = v => be.EditValue = v;
				e.Get = () => be.EditValue;
				e.Editor = be;
			}
			else
			{
				var t = new TextBox();
				e.Set = v => t.Text = row.Properties.Format.FormatType == FormatType.Numeric && v is IConvertible && !(v is string) ? Convert.ToDouble(v).ToString("#,0.##") : Convert.ToString(v);
				e.Get = () => t.Text;
				e.Editor = t;
			}
			return e;
		}
	}

	public class PropertyDescriptionControl : Label
	{
		public class PanelAppearance { public AppearanceObject Panel = new AppearanceObject(); }
		public readonly PanelAppearance Appearance = new PanelAppearance();
		public bool AutoHeight;
		public PropertyGridControl PropertyGrid { set { value.RowFocused += r => Text = value.RowDescription(r); } }
	}
}
