// Stand-in for DevExpress XtraTab (tab control, pages) and XtraGrid (grid control and view) over WinForms TabControl and DataGridView.
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Extensions;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraTab
{
	public class XtraTabPage : TabPage
	{
		bool pageVisible = true;
		internal XtraTabControl Owner;
		public new event EventHandler VisibleChanged;
		public bool PageVisible
		{
			get { return pageVisible; }
			set { if (pageVisible != value) { pageVisible = value; Owner?.ShowPages(); VisibleChanged?.Invoke(this, EventArgs.Empty); } }
		}
	}

	public class XtraTabControl : TabControl, ISupportInitialize
	{
		public XtraTabControl() { TabPages.Added = p => { p.Owner = this; ShowPages(); }; }
		public new readonly ItemCollection<XtraTabPage> TabPages = new ItemCollection<XtraTabPage>();
		public XtraTabPage SelectedTabPage { get { return SelectedTab as XtraTabPage; } set { if (value.PageVisible) SelectedTab = value; } }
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
			// Mono keeps the index selected: show only the page now there.
			foreach (TabPage p in base.TabPages) ((Control)p).Visible = p == SelectedTab;
		}
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public class OptionsColumn { public bool AllowEdit = true, AllowFocus = true, ReadOnly, ShowInCustomizationForm = true; }

	public class GridColumn
	{
		public string Caption, FieldName, Name;
		public bool Visible;
		public int VisibleIndex = -1, Width = 75;
		public RepositoryItem ColumnEdit;
		public readonly OptionsColumn OptionsColumn = new OptionsColumn();
	}

}

namespace DevExpress.XtraGrid
{
	// Grid: a read-only DataGridView.
	public class GridControl : UserControl, ISupportInitialize
	{
		public const int InvalidRowHandle = int.MinValue;
		GridView view;
		object source;
		public GridControl() { Controls.Add(Grid); }
		public readonly DataGridView Grid = new DataGridView
		{
			Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false, ReadOnly = true,
			SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, RowHeadersVisible = false
		};
		public readonly ItemCollection<RepositoryItem> RepositoryItems = new ItemCollection<RepositoryItem>();
		public GridView MainView { get { return view; } set { view = value; view.grid = this; Grid.DoubleClick += (s, e) => view.RaiseDoubleClick(e); Bind(); } }
		public object DataSource { get { return source; } set { source = value; Bind(); } }
		public void BeginInit() { }
		public void EndInit() { Bind(); }

		internal void Bind()
		{
			if (view == null) return;
			// Only a DataTable source is bound, through a new DataView that carries the active
			// filter; any other source leaves the grid empty in this stub, unlike XtraGrid, which
			// also binds lists and other IList sources.
			var t = source as DataTable;
			view.Rows = t == null ? null : new DataView(t) { RowFilter = view.ActiveFilterString };
			Grid.Columns.Clear();
			foreach (GridColumn c in view.Columns.Where(c => c.Visible || c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex))
				Grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = c.FieldName, HeaderText = c.Caption, Name = c.Name, Width = c.Width });
			Grid.DataSource = view.Rows;
		}
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public class OptionsNavigation { public bool AutoFocusNewRow; }
	public class OptionsView { public bool ShowGroupPanel = true, RowAutoHeight; }

	public class GridView : Component, ISupportInitialize
	{
		string filter;
		internal GridControl grid;
		internal DataView Rows;
		public readonly ItemCollection<GridColumn> Columns = new ItemCollection<GridColumn>();
		public readonly OptionsNavigation OptionsNavigation = new OptionsNavigation();
		public readonly OptionsView OptionsView = new OptionsView();
		public event EventHandler DoubleClick;
		internal void RaiseDoubleClick(EventArgs e) { DoubleClick?.Invoke(this, e); }

		/// <summary>
		/// The filter goes straight into DataView.RowFilter, so it must use ADO.NET filter syntax,
		/// unlike XtraGrid, whose ActiveFilterString is parsed in the DevExpress criteria language.
		/// </summary>
		public string ActiveFilterString { get { return filter; } set { filter = value; if (Rows != null) Rows.RowFilter = value; } }

		public int RowCount => Rows?.Count ?? 0;

		public int FocusedRowHandle
		{
			get { return grid?.Grid.CurrentRow?.Index ?? GridControl.InvalidRowHandle; }
			set { if (value >= 0 && value < RowCount && grid.Grid.Columns.Count > 0) grid.Grid.CurrentCell = grid.Grid.Rows[value].Cells[0]; }
		}

		object GetRowCellValue(int rowHandle, GridColumn column) { return rowHandle < 0 || rowHandle >= RowCount ? null : Rows[rowHandle][column.FieldName]; }

		public object GetFocusedRowCellValue(GridColumn column) { return GetRowCellValue(FocusedRowHandle, column); }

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
