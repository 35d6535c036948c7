// Stand-in for VectorDraw.Professional.vdCollections (entities, selections, layers, blocks, line types).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdCollections
{
	// Enumeration works on a snapshot, so the collection may change inside a foreach.
	public class vdCollection<T> : IEnumerable<T> where T : class
	{
		protected readonly List<T> Items = new List<T>();
		public int Count { get { return Items.Count; } }
		public T this[int index] { get { return Items[index]; } }
		public T Last { get { return Items.Count == 0 ? null : Items[Items.Count - 1]; } }
		public bool Contains(T item) { return Items.Contains(item); }
		public virtual bool Remove(T item) { return Items.Remove(item); }
		internal int RemoveAll(Predicate<T> match) { return Items.RemoveAll(match); }
		internal void Clear() { Items.Clear(); }
		public IEnumerator<T> GetEnumerator() { return Items.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class vdEntities : vdCollection<vdFigure>
	{
		readonly object m_Owner;
		public vdEntities() { }
		// owner: the vdLayout or vdBlock whose document registers added figures (none: a plain list).
		public vdEntities(object owner) { m_Owner = owner; }
		vdDocument Doc { get { return m_Owner is vdPrimary ? ((vdPrimary)m_Owner).Document : m_Owner is vdLayout ? ((vdLayout)m_Owner).Document : null; } }
		public void Add(vdFigure f)
		{
			if (f == null || Items.Contains(f)) return;
			Items.Add(f);
			var doc = Doc;
			if (doc != null) doc.Register(f);
		}
		public override bool Remove(vdFigure f)
		{
			if (!Items.Remove(f)) return false;
			if (Doc == null) return true;
			f.IsDocumentRegister = false;
			Doc.GripSelection.Remove(f);
			return true;
		}
	}

	public class vdSelection : vdCollection<vdFigure>
	{
		public vdSelection() { }
		public vdSelection(string name) { Name = name; }
		public string Name { get; set; }
		public void Add(vdFigure f) { if (f != null && !Items.Contains(f)) Items.Add(f); }
		public new void Clear() { Items.Clear(); }
	}

	// Named items of a document; FindName ignores case and deleted items.
	public class vdNamedCollection<T> : vdCollection<T> where T : vdPrimary
	{
		readonly Func<T, string> m_Name;
		internal vdDocument Document;
		internal vdNamedCollection(vdDocument doc, Func<T, string> name) { Document = doc; m_Name = name; }
		public T FindName(string name) { return Items.FirstOrDefault(i => !i.Deleted && string.Equals(m_Name(i), name, StringComparison.OrdinalIgnoreCase)); }
		public T AddItem(T item)
		{
			if (item == null || Items.Contains(item)) return item;
			Items.Add(item);
			Document.Register(item);
			return item;
		}
	}

	public class vdLayers : vdNamedCollection<vdLayer> { internal vdLayers(vdDocument doc) : base(doc, l => l.Name) { } }
	public class vdBlocks : vdNamedCollection<vdBlock> { internal vdBlocks(vdDocument doc) : base(doc, b => b.Name) { } }
	public class vdLineTypes : vdNamedCollection<vdLineType> { internal vdLineTypes(vdDocument doc) : base(doc, t => t.Name) { } }
	public class vdLineType : vdPrimary
	{
		public vdLineType() { }
		public vdLineType(string name) { Name = name; }
		public string Name { get; set; } = "";
	}
}
