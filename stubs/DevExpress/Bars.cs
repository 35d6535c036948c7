// Stand-in for DevExpress XtraBars (bar manager, bars, items, popup menus) over WinForms ToolStrips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	public enum BarDockStyle { None, Left, Top, Right, Bottom }
	public enum BarCanDockStyle { All, Bottom }
	public enum BarItemVisibility { Always, Never }
	public enum BarButtonStyle { Default, Check, DropDown }

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
	public class ItemClickEventArgs : EventArgs
	{
		public BarItem Item;
		public BarItemLink Link;
	}

	public class BarManagerCategory { public string Name; }

	public class BarManagerCategoryCollection : IEnumerable<BarManagerCategory>
	{
		readonly List<BarManagerCategory> list = new List<BarManagerCategory>();
		// Created on first use.
		public BarManagerCategory this[string name]
		{
			get
			{
				BarManagerCategory c = list.FirstOrDefault(x => x.Name == name);
				if (c == null) list.Add(c = new BarManagerCategory { Name = name });
				return c;
			}
		}
		public IEnumerator<BarManagerCategory> GetEnumerator() => list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
	}

	public class BarItemCollection : Collection<BarItem>
	{
		internal BarManager Manager;
		protected override void InsertItem(int index, BarItem item) { item.Manager = Manager; base.InsertItem(index, item); }
		public void AddRange(BarItem[] items) { foreach (BarItem i in items) Add(i); }
		public BarItem this[string name] => this.FirstOrDefault(i => i.Name == name);
	}

	public class BarCollection : Collection<Bar>
	{
		internal BarManager Manager;
		protected override void InsertItem(int index, Bar bar) { bar.Manager = Manager; base.InsertItem(index, bar); Manager.Build(); }
		public void AddRange(Bar[] bars) { foreach (Bar b in bars) Add(b); }
		public Bar this[string name] => this.FirstOrDefault(b => b.BarName == name);
	}

	public class BarItemLink
	{
		bool beginGroup;
		internal BarItemLinkCollection Owner;
		public BarItem Item { get; internal set; }
		public bool BeginGroup { get { return beginGroup; } set { beginGroup = value; Owner.Refresh(); } }
	}

	public class LinkPersistInfo
	{
		public BarItem Item;
		public LinkPersistInfo(BarItem item) { Item = item; }
	}

	public class LinksInfo
	{
		internal BarItemLinkCollection Links;
		public void AddRange(LinkPersistInfo[] infos) { foreach (LinkPersistInfo i in infos) Links.Add(i.Item); }
	}

	// The links of a bar, popup or sub item; keeps the ToolStrips showing them filled.
	public class BarItemLinkCollection : IEnumerable<BarItemLink>
	{
		readonly List<BarItemLink> list = new List<BarItemLink>();
		readonly List<ToolStrip> shown = new List<ToolStrip>();
		public int Count => list.Count;
		public BarItemLink this[int i] => list[i];
		public IEnumerator<BarItemLink> GetEnumerator() => list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
		internal BarItemLink Add(BarItem item) { BarItemLink l = new BarItemLink { Item = item, Owner = this }; list.Add(l); Refresh(); return l; }
		internal void Clear() { list.Clear(); Refresh(); }
		internal void Show(ToolStrip strip) { shown.Add(strip); Fill(strip); }
		internal void Hide(ToolStrip strip) { shown.Remove(strip); }
		internal void Refresh() { foreach (ToolStrip s in shown.ToArray()) Fill(s); }

		void Fill(ToolStrip strip)
		{
			strip.SuspendLayout();
			ClearViews(strip.Items);
			foreach (BarItemLink l in list)
			{
				if (l.BeginGroup && strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
				strip.Items.Add(l.Item.CreateView(strip is ToolStripDropDown, l));
			}
			strip.ResumeLayout();
		}

		static void ClearViews(ToolStripItemCollection items)
		{
			foreach (ToolStripItem t in items)
			{
				BarItemLink l = t.Tag as BarItemLink;
				if (l == null) continue;
				l.Item.Views.Remove(t);
				ToolStripDropDownItem d = t as ToolStripDropDownItem;
				if (d != null && l.Item.DropLinks != null) { l.Item.DropLinks.Hide(d.DropDown); ClearViews(d.DropDownItems); }
			}
			items.Clear();
		}
	}

	public class BarManager : Component, ISupportInitialize
	{
		Control form;
		bool initializing;
		BarDockControl top, bottom;
		public BarManager() { Bars.Manager = this; Items.Manager = this; }
		public BarManager(IContainer container) : this() { container.Add(this); }

		public BarCollection Bars { get; } = new BarCollection();
		public BarItemCollection Items { get; } = new BarItemCollection();
		public BarManagerCategoryCollection Categories { get; } = new BarManagerCategoryCollection();
		public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
		public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
		public ImageList Images { get; set; } = new ImageList();
		public ToolTipController ToolTipController { get; set; }
		public Bar MainMenu { get; set; }
		public Bar StatusBar { get; set; }
		public int MaxItemId { get; set; }
		public bool AllowCustomization { get; set; }
		public bool AllowMoveBarOnToolbar { get; set; }
		public bool AllowQuickCustomization { get; set; }
		public bool AllowShowToolbarsPopup { get; set; }
		public event ItemClickEventHandler ItemClick;

		// The control whose top and bottom edges hold the bars.
		public Control Form
		{
			get { return form; }
			set
			{
				if (form != null) form.ControlAdded -= KeepDocksOutside;
				form = value;
				if (form != null) form.ControlAdded += KeepDocksOutside;
				Build();
			}
		}

		public void BeginInit() { initializing = true; }
		public void EndInit() { initializing = false; Build(); }

		internal void RaiseItemClick(ItemClickEventArgs e) { ItemClick?.Invoke(this, e); }

		// Docking lays out from the last child: the bar docks stay last so they take the edges first.
		void KeepDocksOutside(object sender, ControlEventArgs e)
		{
			if (e.Control is BarDockControl) return;
			foreach (BarDockControl d in new[] { bottom, top })
				if (d != null && d.Parent == form) form.Controls.SetChildIndex(d, form.Controls.Count - 1);
		}

		BarDockControl Dock(DockStyle side)
		{
			BarDockControl d = DockControls.FirstOrDefault(x => x.Dock == side);
			if (d == null) DockControls.Add(d = new BarDockControl { Dock = side, Manager = this });
			if (d.Parent == null) form.Controls.Add(d);
			form.Controls.SetChildIndex(d, form.Controls.Count - 1);
			return d;
		}

		// Each bar is a ToolStrip in the top (or, for DockStyle Bottom, bottom) dock of Form.
		internal void Build()
		{
			if (form == null || initializing) return;
			bottom = Dock(DockStyle.Bottom);
			top = Dock(DockStyle.Top);
			foreach (Bar b in Bars)
			{
				BarDockControl host = b.DockStyle == BarDockStyle.Bottom ? bottom : top;
				if (b.Strip == null)
				{
					// Bars wrap (as with OptionsBar.MultiLine) instead of hiding items in an overflow.
					b.Strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Tag = b, Text = b.Text, LayoutStyle = ToolStripLayoutStyle.Flow, ShowItemToolTips = false };
					b.Strip.SizeChanged += (s, e) => (b.Strip.Parent as BarDockControl)?.FitBars();
					b.ItemLinks.Show(b.Strip);
				}
				if (b.Strip.Parent != host)
				{
					host.Controls.Add(b.Strip);
					host.Controls.SetChildIndex(b.Strip, 0);
				}
				b.Strip.Dock = host.Dock;
				b.Strip.Visible = b.Visible;
			}
			top.FitBars();
			bottom.FitBars();
		}
	}

	// An edge of the manager's Form holding the ToolStrips of its bars.
	public class BarDockControl : Panel
	{
		public BarManager Manager { get; set; }
		internal void FitBars()
		{
			if (Dock == DockStyle.Top || Dock == DockStyle.Bottom)
				Height = Controls.Cast<Control>().Where(c => ((Bar)c.Tag).Visible).Sum(c => c.Height);
		}
		// Mono may hand back a stale size from an earlier move: the bars keep the height they need.
		protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); FitBars(); }
	}

	public class OptionsBar { public bool AllowQuickCustomization, DisableCustomization, DrawBorder, DrawDragBorder, MultiLine, RotateWhenVertical, UseWholeRow; }

	public class Bar
	{
		bool visible = true;
		internal ToolStrip Strip;
		public Bar() { LinksPersistInfo.Links = ItemLinks; }
		public BarManager Manager { get; internal set; }
		public string BarName { get; set; }
		public string Text { get; set; }
		public int DockCol { get; set; }
		public int DockRow { get; set; }
		public BarDockStyle DockStyle { get; set; } = BarDockStyle.Top;
		public BarCanDockStyle CanDockStyle { get; set; }
		public OptionsBar OptionsBar { get; } = new OptionsBar();
		public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
		public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item); }
		public bool Visible
		{
			get { return visible; }
			set
			{
				visible = value;
				if (Strip == null) return;
				Strip.Visible = value;
				(Strip.Parent as BarDockControl)?.FitBars();
			}
		}
	}

	// A command shown by one ToolStrip item per link; the links follow its state.
	public class BarItem
	{
		string caption;
		bool enabled = true, down;
		BarItemVisibility visibility;
		Image glyph;
		internal readonly List<ToolStripItem> Views = new List<ToolStripItem>();

		public BarManager Manager { get; set; }
		public string Name { get; set; }
		public int Id { get; set; }
		public object Tag { get; set; }
		public BarManagerCategory Category { get; set; }
		public string Caption { get { return caption; } set { caption = value; Sync(); } }
		public bool Enabled { get { return enabled; } set { enabled = value; Sync(); } }
		public BarItemVisibility Visibility { get { return visibility; } set { visibility = value; Sync(); } }
		public Image Glyph { get { return glyph; } set { glyph = value; Sync(); } }
		public bool Down { get { return down; } set { down = value; Sync(); } }
		public event ItemClickEventHandler ItemClick;

		public void PerformClick() { PerformClick(null); }
		internal virtual void PerformClick(BarItemLink link)
		{
			ItemClickEventArgs e = new ItemClickEventArgs { Item = this, Link = link };
			ItemClick?.Invoke(this, e);
			Manager?.RaiseItemClick(e);
		}

		internal virtual BarItemLinkCollection DropLinks => null;
		internal virtual bool OnDropDownOpening() { return true; }
		internal virtual ToolStripItem NewView(bool menu) { return menu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton(); }

		internal ToolStripItem CreateView(bool menu, BarItemLink link)
		{
			ToolStripItem v = NewView(menu);
			v.Tag = link;
			ToolStripDropDownItem d = v as ToolStripDropDownItem;
			if (d != null && DropLinks != null)
			{
				bool open = true;
				d.DropDownOpening += (s, e) => open = OnDropDownOpening();
				d.DropDown.Opening += (s, e) => e.Cancel |= !open;
				DropLinks.Show(d.DropDown);
			}
			if (v is ToolStripSplitButton) ((ToolStripSplitButton)v).ButtonClick += (s, e) => Click(v, link);
			else if (d == null || DropLinks == null) v.Click += (s, e) => Click(v, link);
			Views.Add(v);
			Sync();
			return v;
		}

		// A mouse click in a drop-down runs once the menus are dismissed: a command running its own loop
		// (e.g. drawing on the canvas) would otherwise leave them open, holding the mouse.
		void Click(ToolStripItem v, BarItemLink link)
		{
			if (!v.IsOnDropDown || !v.Pressed) { PerformClick(link); return; }
			EventHandler idle = null;
			idle = (s, e) => {
				Application.Idle -= idle;
				try { PerformClick(link); } catch (Exception ex) { Application.OnThreadException(ex); }	// shown like any click's error
			};
			Application.Idle += idle;
		}

		// Rebuilds the views of every link, e.g. after the item became a drop-down.
		internal void RefreshLinks() { foreach (BarItemLinkCollection o in Views.Select(v => ((BarItemLink)v.Tag).Owner).Distinct().ToList()) o.Refresh(); }

		void Sync()
		{
			foreach (ToolStripItem v in Views)
			{
				v.Text = caption;
				v.Image = glyph;
				v.Enabled = enabled;
				v.Available = visibility != BarItemVisibility.Never;
				if (v is ToolStripButton) ((ToolStripButton)v).Checked = down;
				if (v is ToolStripMenuItem) ((ToolStripMenuItem)v).Checked = down;
			}
		}
	}

	public class BarButtonItem : BarItem
	{
		BarButtonStyle style;
		bool actAsDropDown;
		PopupMenu dropDown;
		public BarButtonStyle ButtonStyle { get { return style; } set { style = value; RefreshLinks(); } }
		public bool ActAsDropDown { get { return actAsDropDown; } set { actAsDropDown = value; RefreshLinks(); } }
		// The popup whose links the drop-down shows.
		public PopupMenu DropDownControl { get { return dropDown; } set { dropDown = value; RefreshLinks(); } }

		internal override BarItemLinkCollection DropLinks => dropDown != null && (actAsDropDown || style == BarButtonStyle.DropDown) ? dropDown.ItemLinks : null;
		internal override void PerformClick(BarItemLink link)
		{
			if (style == BarButtonStyle.Check) Down = !Down;
			base.PerformClick(link);
		}
		internal override ToolStripItem NewView(bool menu)
		{
			if (DropLinks == null || menu) return base.NewView(menu);
			return actAsDropDown ? (ToolStripItem)new ToolStripDropDownButton() : new ToolStripSplitButton();
		}
		internal override bool OnDropDownOpening() { return dropDown.RaiseBeforePopup(); }
	}

	// A list item: GetItemData fills its links just before its drop-down opens.
	public class BarSubItem : BarItem
	{
		public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item); }
		public void ClearLinks() { ItemLinks.Clear(); }
		public event EventHandler GetItemData;
		internal override BarItemLinkCollection DropLinks => ItemLinks;
		internal override ToolStripItem NewView(bool menu) { return menu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripDropDownButton(); }
		internal override bool OnDropDownOpening() { GetItemData?.Invoke(this, EventArgs.Empty); return true; }
	}

	public class PopupMenu : Component, ISupportInitialize
	{
		public PopupMenu() { LinksPersistInfo.Links = ItemLinks; ItemLinks.Show(Menu); }
		public PopupMenu(IContainer container) : this() { container.Add(this); }
		public ContextMenuStrip Menu { get; } = new ContextMenuStrip();
		public string Name { get; set; }
		public BarManager Manager { get; set; }
		public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
		public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item); }
		public void ClearLinks() { ItemLinks.Clear(); }
		public event CancelEventHandler BeforePopup;

		internal bool RaiseBeforePopup()
		{
			CancelEventArgs e = new CancelEventArgs();
			BeforePopup?.Invoke(this, e);
			return !e.Cancel;
		}

		// Opens at a screen point unless BeforePopup cancels.
		public void ShowPopup(Point screen) { if (RaiseBeforePopup()) Menu.Show(screen); }
		public void BeginInit() { }
		public void EndInit() { }
		protected override void Dispose(bool disposing) { if (disposing) Menu.Dispose(); base.Dispose(disposing); }
	}
}
