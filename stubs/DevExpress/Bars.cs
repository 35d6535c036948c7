// Stand-in for DevExpress XtraBars (bar manager, bars, items, popup menus) over WinForms ToolStrips.
using System;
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
	public enum BarDockStyle { Top, Bottom }
	public enum BarCanDockStyle { All, Bottom }
	public enum BarItemVisibility { Always, Never }
	public enum BarButtonStyle { Default, Check, DropDown }

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
	public class ItemClickEventArgs : EventArgs { public BarItem Item; }

	public class BarManagerCategory { public string Name; }

	public class BarManagerCategoryCollection : List<BarManagerCategory>
	{
		public BarManagerCategory this[string name] { get { BarManagerCategory c = Find(x => x.Name == name); if (c == null) Add(c = new BarManagerCategory { Name = name }); return c; } }
	}

	public class BarItemCollection : ItemCollection<BarItem> { public BarItem this[string name] => this.FirstOrDefault(i => i.Name == name); }
	public class BarCollection : ItemCollection<Bar> { public Bar this[string name] => this.FirstOrDefault(b => b.BarName == name); }

	public class BarItemLink
	{
		bool beginGroup;
		internal BarItemLinkCollection Owner;
		public BarItem Item;
		public bool BeginGroup { get { return beginGroup; } set { beginGroup = value; Owner.Refresh(); } }
	}

	public class LinkPersistInfo { internal BarItem Item; public LinkPersistInfo(BarItem item) { Item = item; } }
	public class LinksInfo { internal BarItemLinkCollection Links; public void AddRange(LinkPersistInfo[] infos) { foreach (LinkPersistInfo i in infos) Links.Add(i.Item); } }

	public class BarItemLinkCollection : Collection<BarItemLink>
	{
		readonly List<ToolStrip> shown = new List<ToolStrip>();
		internal BarItemLink Add(BarItem item) { var l = new BarItemLink { Item = item, Owner = this }; Add(l); return l; }
		protected override void InsertItem(int index, BarItemLink l) { base.InsertItem(index, l); Refresh(); }
		protected override void ClearItems() { base.ClearItems(); Refresh(); }
		internal void Show(ToolStrip strip) { shown.Add(strip); Fill(strip); }
		internal void Refresh() { foreach (ToolStrip s in shown.ToArray()) Fill(s); }

		void Fill(ToolStrip strip)
		{
			strip.SuspendLayout();
			ClearViews(strip.Items);
			foreach (BarItemLink l in this)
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
				var l = t.Tag as BarItemLink;
				var d = t as ToolStripDropDownItem;
				l?.Item.Views.Remove(t);
				if (d != null && l?.Item.DropLinks != null) { l.Item.DropLinks.shown.Remove(d.DropDown); ClearViews(d.DropDownItems); }
			}
			items.Clear();
		}
	}

	public class BarManager : Component, ISupportInitialize
	{
		Control form;
		bool initializing;
		public BarManager() { Bars.Added = b => { b.Manager = this; Build(); }; Items.Added = i => i.Manager = this; }
		public BarManager(IContainer container) : this() { container.Add(this); }

		public readonly BarCollection Bars = new BarCollection();
		public readonly BarItemCollection Items = new BarItemCollection();
		public readonly BarManagerCategoryCollection Categories = new BarManagerCategoryCollection();
		public readonly List<BarDockControl> DockControls = new List<BarDockControl>();
		public readonly ItemCollection<RepositoryItem> RepositoryItems = new ItemCollection<RepositoryItem>();
		public ImageList Images = new ImageList();
		public ToolTipController ToolTipController;
		public Bar MainMenu, StatusBar;
		public int MaxItemId;
		/// <summary>
		/// These flags are stored and never read in this stub, so they change nothing here. In
		/// DevExpress they turn the bar manager's customization features on or off.
		/// </summary>
		public bool AllowCustomization, AllowMoveBarOnToolbar, AllowQuickCustomization, AllowShowToolbarsPopup;
		public Control Form { get { return form; } set { form = value; Build(); } }

		public void BeginInit() { initializing = true; }
		public void EndInit() { initializing = false; Build(); }

		// The docks go last: docking starts from the last control.
		BarDockControl Dock(DockStyle side)
		{
			BarDockControl d = DockControls.FirstOrDefault(x => x.Dock == side);
			if (d == null) DockControls.Add(d = new BarDockControl { Dock = side });
			form.Controls.Add(d);
			form.Controls.SetChildIndex(d, form.Controls.Count - 1);
			return d;
		}

		internal void Build()
		{
			if (form == null || initializing) return;
			BarDockControl bottom = Dock(DockStyle.Bottom), top = Dock(DockStyle.Top);
			foreach (Bar b in Bars)
			{
				if (b.Strip == null)
				{
					b.Strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Tag = b, Dock = DockStyle.Top, LayoutStyle = ToolStripLayoutStyle.Flow, ShowItemToolTips = false };
					b.Strip.SizeChanged += (s, e) => (b.Strip.Parent as BarDockControl)?.FitBars();
					b.ItemLinks.Show(b.Strip);
				}
				(b.DockStyle == BarDockStyle.Bottom ? bottom : top).Controls.Add(b.Strip);
				b.Strip.Visible = b.Visible;
			}
			top.FitBars();
			bottom.FitBars();
		}
	}

	public class BarDockControl : Panel
	{
		public BarManager Manager;
		// Mono may give a stale size, and keeps the old window height if resized during layout: refit after it.
		internal void FitBars()
		{
			Action fit = () => Height = Controls.Cast<Control>().Where(c => ((Bar)c.Tag).Visible).Sum(c => c.Height);
			if (IsHandleCreated) BeginInvoke(fit); else fit();
		}
	}

	/// <summary>
	/// None of these flags is read in this stub, and every bar is a flow-laid ToolStrip whatever
	/// they hold. DevExpress applies them to the bar's layout and look.
	/// </summary>
	public class OptionsBar { public bool AllowQuickCustomization, DisableCustomization, DrawBorder, DrawDragBorder, MultiLine, RotateWhenVertical, UseWholeRow; }

	public class Bar
	{
		bool visible = true;
		internal ToolStrip Strip;
		internal readonly BarItemLinkCollection ItemLinks = new BarItemLinkCollection();
		public Bar() { LinksPersistInfo.Links = ItemLinks; }
		public BarManager Manager;
		public string BarName, Text;
		public int DockCol, DockRow;
		public BarDockStyle DockStyle;
		public BarCanDockStyle CanDockStyle;
		public readonly OptionsBar OptionsBar = new OptionsBar();
		public readonly LinksInfo LinksPersistInfo = new LinksInfo();
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item); }
		public bool Visible { get { return visible; } set { visible = value; Manager?.Build(); } }
	}

	public class BarItem
	{
		string caption;
		bool enabled = true, down;
		BarItemVisibility visibility;
		internal readonly List<ToolStripItem> Views = new List<ToolStripItem>();

		public BarManager Manager; public string Name; public int Id; public object Tag; public BarManagerCategory Category;
		public string Caption { get { return caption; } set { caption = value; Sync(); } }
		public bool Enabled { get { return enabled; } set { enabled = value; Sync(); } }
		public BarItemVisibility Visibility { get { return visibility; } set { visibility = value; Sync(); } }
		public bool Down { get { return down; } set { down = value; Sync(); } }
		public event ItemClickEventHandler ItemClick;

		public virtual void PerformClick() { ItemClick?.Invoke(this, new ItemClickEventArgs { Item = this }); }

		internal virtual BarItemLinkCollection DropLinks => null;
		internal virtual bool OnDropDownOpening() { return true; }

		internal ToolStripItem CreateView(bool menu, BarItemLink link)
		{
			ToolStripItem v = menu ? new ToolStripMenuItem() : DropLinks != null ? new ToolStripDropDownButton() : (ToolStripItem)new ToolStripButton();
			v.Tag = link;
			var d = v as ToolStripDropDownItem;
			if (DropLinks != null)
			{
				bool open = true;
				d.DropDownOpening += (s, e) => open = OnDropDownOpening();
				d.DropDown.Opening += (s, e) => e.Cancel |= !open;
				DropLinks.Show(d.DropDown);
			}
			else v.Click += (s, e) => Click(v);
			Views.Add(v);
			Sync();
			return v;
		}

		// Mouse clicks run once the menus closed and the strip let go of the mouse, else a command's own loop loses its first click to them.
		// Mono drops BeginInvoke errors: sent to ThreadException.
		void Click(ToolStripItem v)
		{
			if (!v.Pressed) PerformClick();
			else v.Owner.BeginInvoke((Action)(() => { try { PerformClick(); } catch (Exception e) { Application.OnThreadException(e); } }));
		}

		internal void RefreshLinks() { foreach (BarItemLinkCollection o in Views.Select(v => ((BarItemLink)v.Tag).Owner).Distinct().ToList()) o.Refresh(); }

		void Sync()
		{
			foreach (ToolStripItem v in Views)
			{
				v.Text = caption;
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
		PopupMenu dropDown;
		public bool ActAsDropDown;
		public BarButtonStyle ButtonStyle { get { return style; } set { style = value; RefreshLinks(); } }
		public PopupMenu DropDownControl { get { return dropDown; } set { dropDown = value; RefreshLinks(); } }

		internal override BarItemLinkCollection DropLinks => style == BarButtonStyle.DropDown ? dropDown?.ItemLinks : null;
		public override void PerformClick()
		{
			if (style == BarButtonStyle.Check) Down = !Down;
			base.PerformClick();
		}
		internal override bool OnDropDownOpening() { return dropDown.RaiseBeforePopup(); }
	}

	// A list item: GetItemData fills its links just before its drop-down opens.
	public class BarSubItem : BarItem
	{
		public readonly BarItemLinkCollection ItemLinks = new BarItemLinkCollection();
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item); }
		public void ClearLinks() { ItemLinks.Clear(); }
		public event EventHandler GetItemData;
		internal override BarItemLinkCollection DropLinks => ItemLinks;
		internal override bool OnDropDownOpening() { GetItemData?.Invoke(this, EventArgs.Empty); return true; }
	}

	public class PopupMenu : Component, ISupportInitialize
	{
		public PopupMenu() { LinksPersistInfo.Links = ItemLinks; ItemLinks.Show(Menu); }
		public PopupMenu(IContainer container) : this() { container.Add(this); }
		public readonly ContextMenuStrip Menu = new ContextMenuStrip();
		public string Name; public BarManager Manager;
		public readonly BarItemLinkCollection ItemLinks = new BarItemLinkCollection();
		public readonly LinksInfo LinksPersistInfo = new LinksInfo();
		public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item); }
		public event CancelEventHandler BeforePopup;

		internal bool RaiseBeforePopup() { var e = new CancelEventArgs(); BeforePopup?.Invoke(this, e); return !e.Cancel; }

		public void ShowPopup(Point screen) { if (RaiseBeforePopup()) Menu.Show(screen); }
		public void BeginInit() { }
		public void EndInit() { }
		protected override void Dispose(bool disposing) { if (disposing) Menu.Dispose(); base.Dispose(disposing); }
	}
}
