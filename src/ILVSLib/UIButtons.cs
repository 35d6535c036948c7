using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace ILVSLib
{
	/// <summary>Description of a bar item; AddToBarManager creates the items.</summary>
	public class BarButton
	{
		public int Id { get; set; }
		public virtual string Name { get; set; }
		public string Category { get; set; }
		public string Caption { get; set; }
		public bbPaintStyle PaintStyle { get; set; }
		public object Tag { get; set; }
		protected virtual bool IsDropDown { get { return false; } }

		public static void AddToBarManager(BarManager bm, BarButton[] buttons, ItemClickEventHandler itemClick)
		{
			foreach(BarButton b in buttons)
			{
				var item = new BarButtonItem { Id = b.Id, Name = b.Name, Tag = b.Tag, Caption = b.Caption ?? ilUIUtils.CaptionOf(b.Name) };
				if(!string.IsNullOrEmpty(b.Category)) item.Category = bm.Categories[b.Category];
				if(b.IsDropDown)
				{
					item.ButtonStyle = BarButtonStyle.DropDown;
					item.ActAsDropDown = true;
					item.DropDownControl = new PopupMenu { Manager = bm, Name = "pp" + b.Name };
				}
				if(itemClick != null) item.ItemClick += itemClick;
				bm.Items.Add(item);
				bm.MaxItemId = Math.Max(bm.MaxItemId, b.Id + 1);
			}
		}
	}

	/// <summary>A link to the item with ButtonId; Items are the links of its drop-down.</summary>
	public class ButtonLink
	{
		public ButtonLink() { }
		public ButtonLink(int buttonId) { ButtonId = buttonId; }
		public ButtonLink(int buttonId, bool beginGroup) { ButtonId = buttonId; BeginGroup = beginGroup; }
		public int ButtonId { get; set; }
		public bool BeginGroup { get; set; }
		public ButtonLink[] Items { get; set; }

		static BarItem Find(BarManager bm, int id) { return bm.Items.FirstOrDefault(i => i.Id == id); }

		/// <summary>Links the items to the bar (and the sub links to their drop-downs); itemClick, if given, is added to each linked item.</summary>
		public static void AddToBar(Bar bar, List<ButtonLink> links, ItemClickEventHandler itemClick)
		{
			foreach(ButtonLink l in links)
			{
				BarItem item = Find(bar.Manager, l.ButtonId);
				if(item == null) continue;
				bar.AddItem(item).BeginGroup = l.BeginGroup;
				if(itemClick != null) item.ItemClick += itemClick;
				var dd = (item as BarButtonItem)?.DropDownControl;
				if(dd != null && l.Items != null && dd.ItemLinks.Count == 0)
					foreach(ButtonLink s in l.Items)
					{
						BarItem si = Find(bar.Manager, s.ButtonId);
						if(si != null) dd.AddItem(si).BeginGroup = s.BeginGroup;
					}
			}
		}
		/// <summary>Links the items to the popup; the sub links follow their item, indented by a group.</summary>
		public static void AddToPopup(PopupMenu pp, List<ButtonLink> links)
		{
			foreach(ButtonLink l in links)
			{
				BarItem item = Find(pp.Manager, l.ButtonId);
				if(item == null) continue;
				pp.AddItem(item).BeginGroup = l.BeginGroup;
			}
		}
	}

	public static class List
	{
		/// <summary>Ids of the nodes and all their descendants, depth first in display order.</summary>
		public static List<Guid> GetNodeChildren(TreeList tl, List<TreeListNode> nodes)
		{
			var res = new List<Guid>();
			foreach(TreeListNode n in nodes) Collect(tl, n, res);
			return res;
		}
		static void Collect(TreeList tl, TreeListNode n, List<Guid> res)
		{
			res.Add(bririzoLib.ilLIB.o2g(n[tl.KeyFieldName]));
			for(int i = 0; i < n.Nodes.Count; i++) Collect(tl, n.Nodes[i], res);
		}
	}
}
