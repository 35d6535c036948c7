// Stand-in for DevExpress XtraTab (tab control, pages) and XtraGrid (grid control and view) over WinForms TabControl and DataGridView.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Extensions;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraTab
{
	// PageVisible false removes the page's tab; VisibleChanged is raised when PageVisible changes.
	public class XtraTabPage : TabPage
	{
		bool pageVisible = true;
		internal XtraTabControl Owner;
		public new event EventHandler VisibleChanged;
		public bool PageVisible
		{
			get { return pageVisible; }
			set
			{
				if (pageVisible == value) return;
				pageVisible = value;
				Owner?.ShowPages();
				VisibleChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	public class XtraTabPageCollection : Collection<XtraTabPage>
	{
		internal XtraTabControl Owner;
		protected override void InsertItem(int index, XtraTabPage page) { page.Owner = Owner; base.InsertItem(index, page); Owner.ShowPages(); }
		public void AddRange(XtraTabPage[] pages) { foreach (XtraTabPage p in pages) Add(p); }
	}

	public class XtraTabControl : TabControl, ISupportInitialize
	{
		public XtraTabControl() { TabPages.Owner = this; }
		// All pages, the hidden ones too.
		public new XtraTabPageCollection TabPages { get; } = new XtraTabPageCollection();
		public XtraTabPage SelectedTabPage { get { return SelectedTab as XtraTabPage; } set { if (value != null && value.PageVisible) SelectedTab = value; } }
		public void BeginUpdate() { SuspendLayout(); }
		public void EndUpdate() { ResumeLayout(); }
		public void BeginInit() { }
		public void EndInit() { }

		internal void ShowPages()
		{
			int i = 0;
			foreach (XtraTabPage p in TabPages)
			{
				bool shown = base.TabPages.Contains(p);
				if (p.PageVisible && !shown) base.TabPages.Insert(i, p);
				else if (!p.PageVisible && shown) base.TabPages.Remove(p);
				if (p.PageVisible) i++;
			}
			// Mono keeps the selected index, not the page: show just the page now at that index.
			foreach (TabPage p in base.TabPages) ((Control)p).Visible = p == SelectedTab;
		}
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public class OptionsColumn { public bool AllowEdit = true, AllowFocus = true, ReadOnly, ShowInCustomizationForm = true; }

	// Shown when Visible or VisibleIndex >= 0.
	public class GridColumn
	{
		public string Caption { get; set; }
		public string FieldName { get; set; }
		public string Name { get; set; }
		public bool Visible { get; set; }
		public int VisibleIndex { get; set; } = -1;
		public int Width { get; set; } = 75;
		public RepositoryItem ColumnEdit { get; set; }
		public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
	}

	public class GridColumnCollection : Collection<GridColumn>
	{
		public void AddRange(GridColumn[] columns) { foreach (GridColumn c in columns) Add(c); }
	}
}

namespace DevExpress.XtraGrid
{
	// A DataGridView (Grid) showing DataSource through the columns and filter of MainView.
	public class GridControl : UserControl, ISupportInitialize
	{
		public const int InvalidRowHandle = int.MinValue;
		GridView view;
		object source;
		public GridControl() { Controls.Add(Grid); }
		public DataGridView Grid { get; } = new DataGridView
		{
			Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
			SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, RowHeadersVisible = false
		};
		public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
		public GridView MainView { get { return view; } set { view = value; view.GridControl = this; Bind(); } }
		// A DataTable, DataView or IList.
		public object DataSource { get { return source; } set { source = value; Bind(); } }
		public void BeginInit() { }
		public void EndInit() { Bind(); }

		internal void Bind()
		{
			if (view == null) return;
			DataTable t = source as DataTable ?? (source as DataView)?.Table;
			view.Rows = t == null ? null : new DataView(t) { RowFilter = view.ActiveFilterString };
			Grid.Columns.Clear();
			foreach (GridColumn c in view.Columns.Where(c => c.Visible || c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex))
			{
				RepositoryItemCheckEdit chk = c.ColumnEdit as RepositoryItemCheckEdit;
				DataGridViewColumn gc = chk != null ? new DataGridViewCheckBoxColumn { TrueValue = chk.ValueChecked, FalseValue = chk.ValueUnchecked } : (DataGridViewColumn)new DataGridViewTextBoxColumn();
				gc.DataPropertyName = c.FieldName;
				gc.HeaderText = c.Caption;
				gc.Name = c.Name;
				gc.Width = c.Width;
				gc.ReadOnly = !c.OptionsColumn.AllowEdit || c.OptionsColumn.ReadOnly || !view.OptionsBehavior.Editable;
				Grid.Columns.Add(gc);
			}
			Grid.DataSource = (object)view.Rows ?? source;
		}
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public class OptionsNavigation { public bool AutoFocusNewRow; }
	public class OptionsView { public bool ShowGroupPanel = true, RowAutoHeight; }
	public class OptionsBehavior { public bool Editable = true; }

	// Row handles are indexes of the shown (filtered) rows.
	public class GridView : Component, ISupportInitialize
	{
		string filter;
		GridControl grid;
		internal DataView Rows;
		public GridColumnCollection Columns { get; } = new GridColumnCollection();
		public OptionsNavigation OptionsNavigation { get; } = new OptionsNavigation();
		public OptionsView OptionsView { get; } = new OptionsView();
		public OptionsBehavior OptionsBehavior { get; } = new OptionsBehavior();
		public event EventHandler DoubleClick;

		public GridControl GridControl
		{
			get { return grid; }
			set
			{
				if (grid == value) return;
				grid = value;
				grid.Grid.DoubleClick += (s, e) => DoubleClick?.Invoke(this, e);
				grid.MainView = this;
			}
		}

		// DataView RowFilter syntax, e.g. "[InSE] = 1 And [ShpSidesNo] = 4".
		public string ActiveFilterString
		{
			get { return filter; }
			set { filter = value; if (Rows != null) Rows.RowFilter = value; }
		}

		public int RowCount => grid?.Grid.Rows.Count ?? 0;

		public int FocusedRowHandle
		{
			get { return grid?.Grid.CurrentRow?.Index ?? GridControl.InvalidRowHandle; }
			set
			{
				DataGridView g = grid?.Grid;
				if (g == null || value < 0 || value >= g.Rows.Count || g.Columns.Count == 0) return;
				g.CurrentCell = g.Rows[value].Cells[0];
				g.Rows[value].Selected = true;
			}
		}

		public object GetRowCellValue(int rowHandle, GridColumn column)
		{
			return rowHandle < 0 || rowHandle >= RowCount ? null : DataHelper.GetValue(grid.Grid.Rows[rowHandle].DataBoundItem, column.FieldName);
		}

		public object GetFocusedRowCellValue(GridColumn column) { return GetRowCellValue(FocusedRowHandle, column); }

		// The first row from startRowHandle on whose column holds value, else InvalidRowHandle.
		public int LocateByValue(int startRowHandle, GridColumn column, object value)
		{
			for (int i = Math.Max(0, startRowHandle); i < RowCount; i++)
				if (DataHelper.SameKey(GetRowCellValue(i, column), value)) return i;
			return GridControl.InvalidRowHandle;
		}

		public void BeginInit() { }
		public void EndInit() { grid?.Bind(); }
	}
}
