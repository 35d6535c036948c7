// Stand-in for DevExpress XtraTreeList (bound tree, owner-drawn cells, focus and sort events) as a custom-painted WinForms control.
using System;
using System.Collections.Generic;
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
	public class TreeListColumn : GridColumn
	{
		SortOrder sort;
		internal TreeList TreeList;
		public SortOrder SortOrder { get { return sort; } set { sort = value; TreeList?.Resort(); } }
	}

}

namespace DevExpress.XtraTreeList.Nodes
{
	public class TreeListNodes : List<TreeListNode> { }

	public class TreeListNode
	{
		internal object Row;
		internal int Index;
		public bool Expanded;
		public TreeList TreeList; public TreeListNode ParentNode;
		public readonly TreeListNodes Nodes = new TreeListNodes();
		internal int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
		public bool IsSelected => TreeList.FocusedNode == this;
		public TreeListNode PrevNode { get { var s = ParentNode?.Nodes ?? TreeList.Nodes; return s.ElementAtOrDefault(s.IndexOf(this) - 1); } }
		public object GetValue(TreeListColumn column) { return this[column.FieldName]; }
		public object GetValue(string fieldName) { return this[fieldName]; }
		public void SetValue(TreeListColumn column, object value) { SetValue(column.FieldName, value); }
		public void SetValue(string fieldName, object value) { DataHelper.SetValue(Row, fieldName, value); TreeList.Invalidate(); }
		public object this[string fieldName] => DataHelper.GetValue(Row, fieldName);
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
	public class CustomDrawNodeCellEventArgs : NodeEventArgs { public TreeListColumn Column; public Rectangle Bounds; public Graphics Graphics; public string CellText; public bool Handled; }
	// Result: non-zero decides the order (already for SortOrder); 0 compares the values.
	public class CompareNodeValuesEventArgs : EventArgs { public TreeListColumn Column; public TreeListNode Node1, Node2; public SortOrder SortOrder; public int Result; }

	/// <summary>
	/// Neither option is read anywhere in this stub, so the focused node is the only selected node,
	/// unlike XtraTreeList, which selects several nodes when MultiSelect is on.
	/// </summary>
	public class OptionsSelection { public bool MultiSelect, InvertSelection; }
	public class TreeListPaintAppearance { public AppearanceObject Row = new AppearanceObject(); }
	public class TreeListViewInfo { public TreeListPaintAppearance PaintAppearance = new TreeListPaintAppearance(); }

	public class TreeList : Control, ISupportInitialize
	{
		object source;
		TreeListNode focused;
		int lockCount;
		List<TreeListNode> rows = new List<TreeListNode>();
		readonly VScrollBar scroll = new VScrollBar { Dock = DockStyle.Right };

		public TreeList()
		{
			DoubleBuffered = ResizeRedraw = true;
			BackColor = SystemColors.Window;
			Columns.Added = c => c.TreeList = this;
			scroll.ValueChanged += (s, e) => Invalidate();
			Controls.Add(scroll);
		}

		public readonly ItemCollection<TreeListColumn> Columns = new ItemCollection<TreeListColumn>();
		public readonly TreeListNodes Nodes = new TreeListNodes();
		public string KeyFieldName, ParentFieldName;
		public object RootValue = 0;
		public int TreeLevelWidth = 18;
		public ImageList SelectImageList;
		public readonly OptionsSelection OptionsSelection = new OptionsSelection();
		/// <summary>
		/// Each read builds a new object that carries only the control's BackColor, so changes made
		/// to it are lost, unlike XtraTreeList, whose view info is kept by the control and holds
		/// the full paint appearances.
		/// </summary>
		public TreeListViewInfo ViewInfo => new TreeListViewInfo { PaintAppearance = { Row = { BackColor = BackColor } } };
		int H => Font.Height + 5;

		public event FocusedNodeChangedEventHandler FocusedNodeChanged;
		public event BeforeFocusNodeEventHandler BeforeFocusNode;
		public event NodeEventHandler AfterFocusNode;
		public event GetSelectImageEventHandler GetSelectImage;
		public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
		public event CompareNodeValuesEventHandler CompareNodeValues;

		public object DataSource
		{
			get { return source; }
			set
			{
				source = value;
				object key = focused?[KeyFieldName];
				Nodes.Clear();
				var all = DataHelper.Rows(value).Cast<object>().Select((r, i) => new TreeListNode { TreeList = this, Row = r, Index = i }).ToList();
				var byKey = new Dictionary<string, TreeListNode>();
				foreach (TreeListNode n in all) byKey[Convert.ToString(n[KeyFieldName])] = n;
				byKey.Remove("");
				foreach (TreeListNode n in all)
				{
					object p = n[ParentFieldName];
					byKey.TryGetValue(Convert.ToString(p), out n.ParentNode);
					if (n.ParentNode == n || DataHelper.SameKey(p, RootValue)) n.ParentNode = null;
					(n.ParentNode?.Nodes ?? Nodes).Add(n);
				}
				Resort();
				FocusNode(key != null ? FindNodeByKeyID(key) ?? Nodes.FirstOrDefault() : Nodes.FirstOrDefault());
			}
		}
		public TreeListNode FocusedNode => focused;

		public void BeginInit() { }
		public void EndInit() { }
		public void BeginUpdate() { lockCount++; }
		public void EndUpdate() { lockCount--; LayoutRows(); }
		public void ForceInitialize() { if (Nodes.Count == 0 && source != null) DataSource = source; }
		/// <summary>
		/// No in-place editor exists in this stub, so this only repaints, whereas XtraTreeList's
		/// EndCurrentEdit posts the active editor's value.
		/// </summary>
		public void EndCurrentEdit() { Invalidate(); }
		public void ClearNodes() { Nodes.Clear(); FocusNode(null); }

		IEnumerable<TreeListNode> Sub(TreeListNode n, bool all = true) { return new[] { n }.Concat(all || n.Expanded ? n.Nodes.SelectMany(c => Sub(c, all)) : new TreeListNode[0]); }

		public TreeListNode FindNodeByKeyID(object key) { return Nodes.SelectMany(n => Sub(n)).FirstOrDefault(n => DataHelper.SameKey(n[KeyFieldName], key)); }
		public TreeListNode GetNodeByVisibleIndex(int index) { return rows.ElementAtOrDefault(index); }
		public void ExpandAll() { SetExpanded(true); }
		public void CollapseAll() { SetExpanded(false); }
		void SetExpanded(bool e) { foreach (TreeListNode n in Nodes.SelectMany(n => Sub(n))) n.Expanded = e; LayoutRows(); }

		public void ClearSorting() { foreach (TreeListColumn c in Columns) c.SortOrder = SortOrder.None; }

		// Siblings by the first sorted column (CompareNodeValues first), else in source order.
		internal void Resort()
		{
			// Only the first column that has a sort order is used, whereas XtraTreeList sorts by
			// several sorted columns in turn.
			TreeListColumn col = Columns.FirstOrDefault(c => c.SortOrder != SortOrder.None);
			Comparison<TreeListNode> cmp = (a, b) =>
			{
				int r = 0;
				if (col != null)
				{
					var e = new CompareNodeValuesEventArgs { Column = col, Node1 = a, Node2 = b, SortOrder = col.SortOrder };
					CompareNodeValues?.Invoke(this, e);
					r = e.Result != 0 ? e.Result : (col.SortOrder == SortOrder.Descending ? -1 : 1) * Comparer<object>.Default.Compare(a.GetValue(col), b.GetValue(col));
				}
				return r != 0 ? r : a.Index - b.Index;
			};
			Nodes.Sort(cmp);
			foreach (TreeListNode n in Nodes.SelectMany(n => Sub(n))) n.Nodes.Sort(cmp);
			LayoutRows();
		}

		public void SetFocusedNode(TreeListNode node) { if (node != focused) FocusNode(node); }

		void FocusNode(TreeListNode node)
		{
			TreeListNode old = focused;
			if (node != null)
			{
				var b = new BeforeFocusNodeEventArgs { OldNode = old, Node = node };
				BeforeFocusNode?.Invoke(this, b);
				if (!b.CanFocus) { LayoutRows(); return; }
				for (TreeListNode p = node.ParentNode; p != null; p = p.ParentNode) p.Expanded = true;
			}
			focused = node;
			LayoutRows();
			int i = rows.IndexOf(node), shown = Math.Max(1, ClientSize.Height / H);
			if (i >= 0 && (i < scroll.Value || i >= scroll.Value + shown)) scroll.Value = Math.Min(scroll.Maximum, Math.Max(0, i - shown + 1));
			FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs { OldNode = old, Node = node });
			if (node != null) AfterFocusNode?.Invoke(this, new NodeEventArgs { Node = node });
		}

		void LayoutRows()
		{
			if (lockCount > 0) return;
			rows = Nodes.SelectMany(n => Sub(n, false)).ToList();
			int shown = Math.Max(1, ClientSize.Height / H);
			scroll.Maximum = Math.Max(0, rows.Count - 1);
			scroll.LargeChange = shown;
			scroll.Visible = rows.Count > shown;
			scroll.Value = Math.Min(scroll.Value, Math.Max(0, rows.Count - shown));
			Invalidate();
		}

		protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutRows(); }

		List<Tuple<TreeListColumn, Rectangle>> Cells(TreeListNode n, int y)
		{
			var cols = Columns.Where(c => c.Visible || c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex).ToList();
			int x = X(n) + 14 + (SelectImageList?.ImageSize.Width + 2 ?? 0), rest = cols.Skip(1).Sum(c => W(c));
			var cells = new List<Tuple<TreeListColumn, Rectangle>>();
			foreach (TreeListColumn c in cols)
			{
				int w = cells.Count == 0 ? Math.Max(40, ClientSize.Width - (scroll.Visible ? scroll.Width : 0) - rest - x) : W(c);
				cells.Add(Tuple.Create(c, new Rectangle(x, y, w, H)));
				x += w;
			}
			return cells;
		}

		/// <summary>
		/// Column widths are fixed in this stub: 22 for a column with an editor, 60 otherwise, and
		/// the first column takes what remains, at least 40. GridColumn.Width is ignored, unlike in
		/// XtraTreeList.
		/// </summary>
		static int W(TreeListColumn c) { return c.ColumnEdit != null ? 22 : 60; }
		int X(TreeListNode n) { return n.Level * TreeLevelWidth + 2; }

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			for (int i = scroll.Value, h = H; i < rows.Count && (i - scroll.Value) * h < ClientSize.Height; i++)
			{
				TreeListNode n = rows[i];
				int y = (i - scroll.Value) * h, x = X(n);
				if (n == focused) g.FillRectangle(SystemBrushes.Highlight, 0, y, ClientSize.Width, h);
				if (n.Nodes.Count > 0) TextRenderer.DrawText(g, n.Expanded ? "-" : "+", Font, new Point(x, y + 2), ForeColor);
				var ie = new GetSelectImageEventArgs { Node = n };
				GetSelectImage?.Invoke(this, ie);
				if (ie.NodeImageIndex >= 0 && ie.NodeImageIndex < SelectImageList?.Images.Count) g.DrawImage(SelectImageList.Images[ie.NodeImageIndex], x + 13, y + (h - SelectImageList.ImageSize.Height) / 2);
				foreach (var cell in Cells(n, y))
				{
					object v = n.GetValue(cell.Item1);
					Rectangle r = cell.Item2;
					var ce = new CustomDrawNodeCellEventArgs { Node = n, Column = cell.Item1, Bounds = r, Graphics = g, CellText = v is double ? ((double)v).ToString("#,0.##") : Convert.ToString(v) };
					CustomDrawNodeCell?.Invoke(this, ce);
					var chk = cell.Item1.ColumnEdit as RepositoryItemCheckEdit;
					r.Inflate(-4, -3);
					if (ce.Handled) continue;
					if (chk != null) ControlPaint.DrawCheckBox(g, r.X, r.Y, 13, 13, chk.IsChecked(v) ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
					else if (cell.Item1.ColumnEdit is RepositoryItemColorEdit)
						using (Brush b = new SolidBrush(RepositoryItemColorEdit.ToColor(v))) { g.FillRectangle(b, r); g.DrawRectangle(Pens.Gray, r); }
					else TextRenderer.DrawText(g, ce.CellText, Font, cell.Item2, n == focused ? SystemColors.HighlightText : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | (v is ValueType && !(v is Guid) ? TextFormatFlags.Right : 0));
				}
			}
			base.OnPaint(e);
		}

		// The glyph toggles the node; a click on an editable check cell toggles its value.
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			int i = scroll.Value + e.Y / H;
			TreeListNode n = rows.ElementAtOrDefault(i);
			if (n?.Nodes.Count > 0 && e.X >= X(n) - 2 && e.X < X(n) + 12) { n.Expanded = !n.Expanded; LayoutRows(); }
			else if (n != null) SetFocusedNode(n);
			base.OnMouseDown(e);
			if (n == null || n != focused || e.Button != MouseButtons.Left) return;
			// Check cells are the only cells changed in place, by one left click on the focused
			// node; other columns cannot be edited in this stub, unlike XtraTreeList, which opens
			// an editor in the cell.
			foreach (var cell in Cells(n, 0))
			{
				var chk = cell.Item1.ColumnEdit as RepositoryItemCheckEdit;
				OptionsColumn o = cell.Item1.OptionsColumn;
				if (chk == null || e.X < cell.Item2.X || e.X >= cell.Item2.Right || !o.AllowEdit || !o.AllowFocus || o.ReadOnly) continue;
				bool state = !chk.IsChecked(n.GetValue(cell.Item1));
				n.SetValue(cell.Item1, state ? chk.ValueChecked : chk.ValueUnchecked);
				chk.RaiseCheckedChanged(state);
			}
		}

		protected override bool IsInputKey(Keys keyData) { return keyData >= Keys.Left && keyData <= Keys.Down || base.IsInputKey(keyData); }

		protected override void OnKeyDown(KeyEventArgs e)
		{
			int i = rows.IndexOf(focused) + (e.KeyCode == Keys.Down ? 1 : e.KeyCode == Keys.Up ? -1 : 0);
			if (i >= 0 && i < rows.Count) SetFocusedNode(rows[i]);
			if (focused != null && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)) { focused.Expanded = e.KeyCode == Keys.Right; LayoutRows(); }
			base.OnKeyDown(e);
		}
	}
}
