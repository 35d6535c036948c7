// Stand-in for DevExpress XtraTreeList (bound tree with columns, owner-drawn cells, focus and sort events) as a custom-painted WinForms control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Extensions;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Columns
{
	public class TreeListColumn
	{
		SortOrder sort;
		internal TreeList TreeList;
		public string Caption { get; set; }
		public string Name { get; set; }
		public string FieldName { get; set; }
		public bool Visible { get; set; }
		public int VisibleIndex { get; set; } = -1;
		// Cell width in pixels; 0 = automatic. The first visible column takes the rest of the row.
		public int Width { get; set; }
		public RepositoryItem ColumnEdit { get; set; }
		public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
		public SortOrder SortOrder { get { return sort; } set { sort = value; TreeList?.Resort(); } }
	}

	public class TreeListColumnCollection : Collection<TreeListColumn>
	{
		readonly TreeList owner;
		internal TreeListColumnCollection(TreeList t) { owner = t; }
		protected override void InsertItem(int index, TreeListColumn c) { c.TreeList = owner; base.InsertItem(index, c); }
		public void AddRange(TreeListColumn[] columns) { foreach (TreeListColumn c in columns) Add(c); }
		public TreeListColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
	}
}

namespace DevExpress.XtraTreeList.Nodes
{
	public class TreeListNodes : IEnumerable<TreeListNode>
	{
		internal List<TreeListNode> List = new List<TreeListNode>();
		public int Count => List.Count;
		public TreeListNode this[int i] => List[i];
		public IEnumerator<TreeListNode> GetEnumerator() => List.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
	}

	// A tree row over its bound object (Tag): a list item or a DataRowView.
	public class TreeListNode
	{
		bool expanded;
		internal int SourceIndex;
		internal TreeListNode(TreeList tree, TreeListNode parent, object row, int id) { TreeList = tree; ParentNode = parent; Tag = row; Id = id; SourceIndex = id; }
		public TreeList TreeList { get; internal set; }
		public TreeListNode ParentNode { get; internal set; }
		public TreeListNodes Nodes { get; } = new TreeListNodes();
		public object Tag { get; }
		public int Id { get; }
		public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
		public bool HasChildren => Nodes.Count > 0;
		public bool IsSelected => TreeList != null && TreeList.Selection.Contains(this);
		public bool Expanded { get { return expanded; } set { expanded = value; TreeList?.LayoutRows(); } }
		TreeListNodes Siblings => ParentNode != null ? ParentNode.Nodes : TreeList?.Nodes;
		public TreeListNode PrevNode { get { int i = Siblings?.List.IndexOf(this) ?? -1; return i > 0 ? Siblings.List[i - 1] : null; } }
		public TreeListNode NextNode { get { int i = Siblings?.List.IndexOf(this) ?? -1; return i >= 0 && i < Siblings.Count - 1 ? Siblings.List[i + 1] : null; } }

		public object GetValue(TreeListColumn column) { return column == null ? null : GetValue(column.FieldName); }
		public object GetValue(string fieldName) { return DataHelper.GetValue(Tag, fieldName); }
		public void SetValue(TreeListColumn column, object value) { SetValue(column.FieldName, value); }
		public void SetValue(string fieldName, object value) { DataHelper.SetValue(Tag, fieldName, value); TreeList?.Invalidate(); }
		public object this[string fieldName] { get { return GetValue(fieldName); } set { SetValue(fieldName, value); } }
	}
}

namespace DevExpress.XtraTreeList
{
	public delegate void NodeEventHandler(object sender, NodeEventArgs e);
	public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
	public delegate void BeforeFocusNodeEventHandler(object sender, BeforeFocusNodeEventArgs e);
	public delegate void GetSelectImageEventHandler(object sender, GetSelectImageEventArgs e);
	public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);
	public delegate void CompareNodeValuesEventHandler(object sender, CompareNodeValuesEventArgs e);

	public class NodeEventArgs : EventArgs { public TreeListNode Node; }
	public class FocusedNodeChangedEventArgs : NodeEventArgs { public TreeListNode OldNode; }
	public class BeforeFocusNodeEventArgs : FocusedNodeChangedEventArgs { public bool CanFocus = true; }
	public class GetSelectImageEventArgs : NodeEventArgs { public int NodeImageIndex = -1; }
	public class CustomDrawNodeCellEventArgs : NodeEventArgs
	{
		public TreeListColumn Column;
		public Rectangle Bounds;
		public Graphics Graphics;
		public string CellText;
		public bool Handled;
	}
	// Result: non-zero decides the order (already for SortOrder); 0 compares the values.
	public class CompareNodeValuesEventArgs : EventArgs
	{
		public TreeListColumn Column;
		public TreeListNode Node1, Node2;
		public SortOrder SortOrder;
		public int Result;
	}

	public class OptionsSelection { public bool MultiSelect, InvertSelection; }
	public class TreeListPaintAppearance { public AppearanceObject Row = new AppearanceObject(); }
	public class TreeListViewInfo { public TreeListPaintAppearance PaintAppearance = new TreeListPaintAppearance(); }

	// A tree of nodes built from DataSource rows by KeyFieldName/ParentFieldName; each row shows its visible columns side by side.
	public class TreeList : Control, ISupportInitialize
	{
		object source;
		TreeListNode focused;
		int lockCount, nextId;
		List<TreeListNode> rows = new List<TreeListNode>();
		readonly VScrollBar scroll = new VScrollBar { Dock = DockStyle.Right };
		internal readonly List<TreeListNode> Selection = new List<TreeListNode>();

		public TreeList()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			Columns = new TreeListColumnCollection(this);
			scroll.ValueChanged += (s, e) => Invalidate();
			Controls.Add(scroll);
		}

		public TreeListColumnCollection Columns { get; }
		public TreeListNodes Nodes { get; } = new TreeListNodes();
		public string KeyFieldName { get; set; } = "ID";
		public string ParentFieldName { get; set; } = "ParentID";
		public object RootValue { get; set; } = 0;
		public int TreeLevelWidth { get; set; } = 18;
		public ImageList SelectImageList { get; set; }
		public OptionsSelection OptionsSelection { get; } = new OptionsSelection();
		public TreeListViewInfo ViewInfo { get { TreeListViewInfo v = new TreeListViewInfo(); v.PaintAppearance.Row.BackColor = BackColor; return v; } }
		public int RowHeight => Math.Max(18, Font.Height + 4);

		public event FocusedNodeChangedEventHandler FocusedNodeChanged;
		public event BeforeFocusNodeEventHandler BeforeFocusNode;
		public event NodeEventHandler AfterFocusNode;
		public event GetSelectImageEventHandler GetSelectImage;
		public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
		public event CompareNodeValuesEventHandler CompareNodeValues;

		// A DataTable, DataView or IList; setting it rebuilds the nodes.
		public object DataSource { get { return source; } set { source = value; RefreshDataSource(); } }
		public TreeListNode FocusedNode { get { return focused; } set { SetFocusedNode(value); } }

		public void BeginInit() { }
		public void EndInit() { }
		public void BeginUpdate() { lockCount++; }
		public void EndUpdate() { if (lockCount > 0) lockCount--; LayoutRows(); }
		public void ForceInitialize() { if (Nodes.Count == 0 && source != null) RefreshDataSource(); }
		public void EndCurrentEdit() { Invalidate(); }

		// Builds the nodes from the data source; keeps the focused key when it still exists.
		public void RefreshDataSource()
		{
			object key = focused?.GetValue(KeyFieldName);
			Nodes.List.Clear();
			Selection.Clear();
			nextId = 0;
			Dictionary<string, TreeListNode> byKey = new Dictionary<string, TreeListNode>();
			List<KeyValuePair<TreeListNode, object>> all = new List<KeyValuePair<TreeListNode, object>>();
			foreach (object row in DataHelper.Rows(source))
			{
				TreeListNode n = new TreeListNode(this, null, row, nextId++);
				object k = DataHelper.GetValue(row, KeyFieldName);
				if (k != null && !(k is DBNull)) byKey[k.ToString()] = n;
				all.Add(new KeyValuePair<TreeListNode, object>(n, DataHelper.GetValue(row, ParentFieldName)));
			}
			foreach (var p in all)
			{
				TreeListNode parent;
				if (p.Value == null || p.Value is DBNull || DataHelper.SameKey(p.Value, RootValue) || !byKey.TryGetValue(p.Value.ToString(), out parent) || parent == p.Key)
					Nodes.List.Add(p.Key);
				else
				{
					p.Key.ParentNode = parent;
					parent.Nodes.List.Add(p.Key);
				}
			}
			Resort();
			TreeListNode f = key != null ? FindNodeByKeyID(key) : null;
			SetFocusedNode(f ?? (Nodes.Count > 0 ? Nodes[0] : null), true);
		}

		public void ClearNodes()
		{
			Nodes.List.Clear();
			Selection.Clear();
			SetFocusedNode(null, true);
		}

		IEnumerable<TreeListNode> All(TreeListNodes nodes)
		{
			foreach (TreeListNode n in nodes)
			{
				yield return n;
				foreach (TreeListNode c in All(n.Nodes)) yield return c;
			}
		}

		// The node whose key field equals key (by Equals or text).
		public TreeListNode FindNodeByKeyID(object key) { return All(Nodes).FirstOrDefault(n => DataHelper.SameKey(n.GetValue(KeyFieldName), key)); }
		public TreeListNode GetNodeByVisibleIndex(int index) { return index >= 0 && index < rows.Count ? rows[index] : null; }
		public void ExpandAll() { SetExpanded(true); }
		public void CollapseAll() { SetExpanded(false); }
		void SetExpanded(bool e)
		{
			lockCount++;
			foreach (TreeListNode n in All(Nodes)) n.Expanded = e;
			lockCount--;
			LayoutRows();
		}

		public void ClearSorting()
		{
			foreach (TreeListColumn c in Columns) c.SortOrder = SortOrder.None;
			Resort();
		}

		// Orders siblings by the first column with a SortOrder (CompareNodeValues decides first), else in source order.
		internal void Resort()
		{
			TreeListColumn col = Columns.FirstOrDefault(c => c.SortOrder != SortOrder.None);
			Comparison<TreeListNode> cmp = (a, b) =>
			{
				if (col == null) return 0;
				CompareNodeValuesEventArgs e = new CompareNodeValuesEventArgs { Column = col, Node1 = a, Node2 = b, SortOrder = col.SortOrder };
				CompareNodeValues?.Invoke(this, e);
				if (e.Result != 0) return e.Result;
				object va = a.GetValue(col), vb = b.GetValue(col);
				int r = va is IComparable && vb != null && va.GetType() == vb.GetType() ? ((IComparable)va).CompareTo(vb) : string.Compare(Convert.ToString(va), Convert.ToString(vb), StringComparison.CurrentCulture);
				return col.SortOrder == SortOrder.Descending ? -r : r;
			};
			SortNodes(Nodes, cmp);
			LayoutRows();
		}

		static void SortNodes(TreeListNodes nodes, Comparison<TreeListNode> cmp)
		{
			nodes.List = nodes.List.OrderBy(n => n, Comparer<TreeListNode>.Create(cmp)).ThenBy(n => n.SourceIndex).ToList();
			foreach (TreeListNode n in nodes) SortNodes(n.Nodes, cmp);
		}

		public void SetFocusedNode(TreeListNode node) { SetFocusedNode(node, false); }

		// Raises BeforeFocusNode (CanFocus false cancels), then FocusedNodeChanged and AfterFocusNode.
		void SetFocusedNode(TreeListNode node, bool rebuilt)
		{
			if (node == focused && !rebuilt) return;
			TreeListNode old = focused;
			if (node != null)
			{
				BeforeFocusNodeEventArgs b = new BeforeFocusNodeEventArgs { OldNode = old, Node = node };
				BeforeFocusNode?.Invoke(this, b);
				if (!b.CanFocus) { LayoutRows(); return; }
				for (TreeListNode p = node.ParentNode; p != null; p = p.ParentNode) if (!p.Expanded) p.Expanded = true;
			}
			focused = node;
			if (!(OptionsSelection.MultiSelect && (ModifierKeys & Keys.Control) != 0)) Selection.Clear();
			if (node != null && !Selection.Contains(node)) Selection.Add(node);
			LayoutRows();
			int i = rows.IndexOf(node);
			if (i >= 0 && i < scroll.Value) scroll.Value = i;
			else if (i >= 0 && i >= scroll.Value + VisibleRows) scroll.Value = Math.Min(scroll.Maximum, i - VisibleRows + 1);
			FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs { OldNode = old, Node = node });
			if (node != null) AfterFocusNode?.Invoke(this, new NodeEventArgs { Node = node });
		}

		int VisibleRows => Math.Max(1, ClientSize.Height / RowHeight);

		// Recounts the shown (expanded) rows and the scroll range, then repaints.
		internal void LayoutRows()
		{
			if (lockCount > 0) return;
			rows = new List<TreeListNode>();
			AddRows(Nodes);
			scroll.Maximum = Math.Max(0, rows.Count - 1);
			scroll.LargeChange = VisibleRows;
			scroll.Visible = rows.Count > VisibleRows;
			if (scroll.Value > Math.Max(0, rows.Count - VisibleRows)) scroll.Value = Math.Max(0, rows.Count - VisibleRows);
			Invalidate();
		}

		void AddRows(TreeListNodes nodes)
		{
			foreach (TreeListNode n in nodes)
			{
				rows.Add(n);
				if (n.Expanded) AddRows(n.Nodes);
			}
		}

		protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutRows(); }

		List<TreeListColumn> ShownColumns => Columns.Where(c => c.Visible || c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex).ToList();

		static int AutoWidth(TreeListColumn c) { return c.Width > 0 ? c.Width : c.ColumnEdit is RepositoryItemCheckEdit || c.ColumnEdit is RepositoryItemColorEdit ? 22 : 60; }

		// The cells of a row: the first column from the node's text start to what the others leave.
		List<KeyValuePair<TreeListColumn, Rectangle>> Cells(TreeListNode n, int y)
		{
			List<TreeListColumn> cols = ShownColumns;
			int right = ClientSize.Width - (scroll.Visible ? scroll.Width : 0), x = TextStart(n);
			int rest = cols.Skip(1).Sum(c => AutoWidth(c));
			List<KeyValuePair<TreeListColumn, Rectangle>> cells = new List<KeyValuePair<TreeListColumn, Rectangle>>();
			for (int i = 0; i < cols.Count; i++)
			{
				int w = i == 0 ? Math.Max(40, right - rest - x) : AutoWidth(cols[i]);
				cells.Add(new KeyValuePair<TreeListColumn, Rectangle>(cols[i], new Rectangle(x, y, w, RowHeight)));
				x += w;
			}
			return cells;
		}

		int GlyphX(TreeListNode n) { return n.Level * TreeLevelWidth + 2; }
		int TextStart(TreeListNode n) { return GlyphX(n) + 14 + (SelectImageList != null ? SelectImageList.ImageSize.Width + 2 : 0); }

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			int h = RowHeight;
			for (int i = scroll.Value; i < rows.Count && (i - scroll.Value) * h < ClientSize.Height; i++)
			{
				TreeListNode n = rows[i];
				int y = (i - scroll.Value) * h;
				bool sel = n.IsSelected;
				Color fore = sel ? SystemColors.HighlightText : ForeColor;
				if (sel) using (Brush b = new SolidBrush(n == focused ? SystemColors.Highlight : SystemColors.ControlDark)) g.FillRectangle(b, 0, y, ClientSize.Width, h);
				if (n.HasChildren)
				{
					Rectangle box = new Rectangle(GlyphX(n), y + (h - 9) / 2, 8, 8);
					g.FillRectangle(SystemBrushes.Window, box);
					g.DrawRectangle(SystemPens.ControlDark, box);
					g.DrawLine(SystemPens.ControlText, box.X + 2, box.Y + 4, box.X + 6, box.Y + 4);
					if (!n.Expanded) g.DrawLine(SystemPens.ControlText, box.X + 4, box.Y + 2, box.X + 4, box.Y + 6);
				}
				if (SelectImageList != null)
				{
					GetSelectImageEventArgs ie = new GetSelectImageEventArgs { Node = n };
					GetSelectImage?.Invoke(this, ie);
					if (ie.NodeImageIndex >= 0 && ie.NodeImageIndex < SelectImageList.Images.Count)
						g.DrawImage(SelectImageList.Images[ie.NodeImageIndex], GlyphX(n) + 13, y + (h - SelectImageList.ImageSize.Height) / 2);
				}
				foreach (var cell in Cells(n, y))
				{
					object v = n.GetValue(cell.Key);
					CustomDrawNodeCellEventArgs ce = new CustomDrawNodeCellEventArgs { Node = n, Column = cell.Key, Bounds = cell.Value, Graphics = g, CellText = v is double || v is decimal ? Convert.ToDouble(v).ToString("#,0.##") : Convert.ToString(v) };
					CustomDrawNodeCell?.Invoke(this, ce);
					if (!ce.Handled) DrawCell(g, cell.Key, cell.Value, v, ce.CellText, fore, Font);
				}
			}
			base.OnPaint(e);
		}

		static void DrawCell(Graphics g, TreeListColumn c, Rectangle r, object v, string text, Color fore, Font font)
		{
			RepositoryItemCheckEdit chk = c.ColumnEdit as RepositoryItemCheckEdit;
			if (chk != null)
			{
				ControlPaint.DrawCheckBox(g, r.X + (r.Width - 13) / 2, r.Y + (r.Height - 13) / 2, 13, 13, chk.IsChecked(v) ? ButtonState.Checked | ButtonState.Flat : ButtonState.Normal | ButtonState.Flat);
				return;
			}
			if (c.ColumnEdit is RepositoryItemColorEdit)
			{
				Rectangle sw = new Rectangle(r.X + 3, r.Y + 3, r.Width - 7, r.Height - 7);
				using (Brush b = new SolidBrush(RepositoryItemColorEdit.ToColor(v))) g.FillRectangle(b, sw);
				g.DrawRectangle(Pens.Gray, sw);
				return;
			}
			TextRenderer.DrawText(g, text, font, r, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | (v is ValueType && !(v is Guid) ? TextFormatFlags.Right : TextFormatFlags.Left));
		}

		// A click on the glyph toggles the node; elsewhere it focuses the node, and on an editable check cell toggles its value.
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			int i = scroll.Value + e.Y / RowHeight;
			TreeListNode n = i < rows.Count && e.X < ClientSize.Width - (scroll.Visible ? scroll.Width : 0) ? rows[i] : null;
			if (n != null && n.HasChildren && e.X >= GlyphX(n) - 2 && e.X < GlyphX(n) + 12) { n.Expanded = !n.Expanded; base.OnMouseDown(e); return; }
			if (n != null) SetFocusedNode(n, OptionsSelection.MultiSelect && (ModifierKeys & Keys.Control) != 0 && n == focused);
			base.OnMouseDown(e);
			if (n == null || n != focused || e.Button != MouseButtons.Left) return;
			foreach (var cell in Cells(n, 0))
			{
				RepositoryItemCheckEdit chk = cell.Key.ColumnEdit as RepositoryItemCheckEdit;
				if (chk == null || e.X < cell.Value.X || e.X >= cell.Value.Right || !cell.Key.OptionsColumn.AllowEdit || cell.Key.OptionsColumn.ReadOnly) continue;
				bool state = !chk.IsChecked(n.GetValue(cell.Key));
				n.SetValue(cell.Key, state ? chk.ValueChecked : chk.ValueUnchecked);
				chk.RaiseCheckedChanged(state);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			scroll.Value = Math.Max(0, Math.Min(Math.Max(0, rows.Count - VisibleRows), scroll.Value - Math.Sign(e.Delta) * 3));
			base.OnMouseWheel(e);
		}

		protected override bool IsInputKey(Keys keyData) { return (keyData & Keys.KeyCode) >= Keys.Left && (keyData & Keys.KeyCode) <= Keys.Down || base.IsInputKey(keyData); }

		protected override void OnKeyDown(KeyEventArgs e)
		{
			int i = rows.IndexOf(focused);
			if (e.KeyCode == Keys.Up && i > 0) SetFocusedNode(rows[i - 1]);
			else if (e.KeyCode == Keys.Down && i < rows.Count - 1) SetFocusedNode(rows[i + 1]);
			else if (e.KeyCode == Keys.Right && focused != null) focused.Expanded = true;
			else if (e.KeyCode == Keys.Left && focused != null) { if (focused.Expanded) focused.Expanded = false; else if (focused.ParentNode != null) SetFocusedNode(focused.ParentNode); }
			base.OnKeyDown(e);
		}
	}
}
