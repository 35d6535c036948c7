/*
 * Provides snapshot-based undo for a sheet. Creating an action copies the Measurements and
 * RebarElmnts tables, the sheet document's XML and the global rebar element's id. ActionsList
 * keeps these snapshots as a stack, and Undo writes the last one back over the project data and
 * the document. An action must therefore be created before the change it undoes. A child list
 * takes its own snapshot when built, so its steps can be folded into the parent as one entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ILVSLib;
using HostServices;
using bririzoMsrmntsRebars;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsBase
{
	public interface IActionsList
	{
		bool HasItems { get; }
	}
	public interface IUndoInfo { }
	public interface IAction
	{
		ActionsList Actions { get; }
	}

	public class MsrmntActionParams
	{
		public object Info { get; set; }
		public IActionsList ParentActionsList { get; set; }
	}

	public class MsrmntActionState
	{
		public MsrmntActionState(IProjectDomainExt proj, Guid msrmntId, vdDocument doc, Type msrmntType) {
			Proj = proj; MsrmntId = msrmntId; Doc = doc; MsrmntType = msrmntType;
		}
		public IProjectDomainExt Proj { get; private set; }
		public Guid MsrmntId { get; private set; }
		public vdDocument Doc { get; private set; }
		public Type MsrmntType { get; private set; }
	}

	public class DrngActionParams
	{
		public IActionsList ParentActionsList { get; set; }
		public IProjectDomainExt Proj { get; set; }
		public vdFigure Fig { get; set; }
		public Guid DocId { get; set; }
	}

	/// <summary>An undoable action: a snapshot, taken when created, of the elements and bars and of the sheet document.</summary>
	public class MsrmntAction : IAction
	{
		public ActionsList Actions { get; internal set; }
		internal DataTable[] Tables;
		internal string DocXml;
		internal IUndoInfo UndoInfo;
	}
	public class DrngDeleteFigureAction : MsrmntAction { }

	/// <summary>The undo list of one sheet document; a child list is added to its parent as one action.</summary>
	public class ActionsList : IActionsList
	{
		/// <summary>
		/// Undo copies and restores only these tables; every other table is left as it is.
		/// </summary>
		static readonly string[] m_TableNames = { "Measurements", "RebarElmnts" };
		readonly List<MsrmntAction> m_Items = new List<MsrmntAction>();

		public ActionsList(IProjectDomainExt proj, vdDocument doc, Guid sheetId) { Proj = proj; Doc = doc; SheetId = sheetId; }
		/// <summary>A child list; its snapshot is taken now, so undoing it as a whole restores this moment.</summary>
		public ActionsList(ActionsList parent) : this(parent.Proj, parent.Doc, parent.SheetId) {
			ParentActionsList = parent;
			// Only child lists get a start snapshot; a top-level list keeps m_Start null.
			m_Start = Snapshot(new MsrmntAction(), this);
		}
		readonly MsrmntAction m_Start;

		public IProjectDomainExt Proj { get; private set; }
		public vdDocument Doc { get; private set; }
		public Guid SheetId { get; private set; }
		public ActionsList ParentActionsList { get; private set; }
		public bool HasItems { get { return m_Items.Count > 0; } }

		public static IAction CreateAction(Type actionType, object prms) {
			var mp = prms as MsrmntActionParams;
			var dp = prms as DrngActionParams;
			// The list comes from ParentActionsList of either parameter type; when there is none,
			// it is built from the figure's document or from the measurement in Info.
			var list = (mp != null ? mp.ParentActionsList : dp != null ? dp.ParentActionsList : null) as ActionsList;
			if(list == null && dp != null && dp.Fig != null) list = new ActionsList(dp.Proj, dp.Fig.Document, dp.DocId);
			if(list == null && mp != null && mp.Info is MsrmntRebars) {
				var m = (MsrmntRebars)mp.Info;
				list = new ActionsList(m.Proj, m.Doc, m.MSRMNTSHTGID);
			}
			// actionType must derive from MsrmntAction and have a parameterless constructor. When
			// no list could be found, the action has no Tables and Add ignores it.
			return Snapshot((MsrmntAction)Activator.CreateInstance(actionType), list);
		}

		static MsrmntAction Snapshot(MsrmntAction act, ActionsList list) {
			act.Actions = list;
			if(list == null) return act;
			DataSet ds = list.Proj.Data;
			// DataTable.Copy copies the schema and the rows, so later edits to the project data
			// leave the snapshot unchanged.
			act.Tables = Array.ConvertAll(m_TableNames, n => ds.Tables[n].Copy());
			act.DocXml = list.Doc == null ? null : list.Doc.SaveToString();
			var g = GlobalRebarElmnt.Of(list.Proj);
			// Guid.Empty stands for "no global rebar element" at the time of the snapshot.
			act.UndoInfo = new RebarsUndoInfo { REId = g == null ? Guid.Empty : g.RbrElmnt.MREId };
			return act;
		}

		public void Add(IAction action, vdLayer layer, bool merge) {
			var a = action as MsrmntAction;
			// An action without a snapshot is ignored, and so is an instance that is already
			// listed.
			if(a != null && a.Tables != null && !m_Items.Contains(a)) m_Items.Add(a);
		}

		/// <summary>Adds a child list as one action: undoing it restores the state before its first action.</summary>
		public void Add(ActionsList child, vdLayer layer) {
			if(child == null || !child.HasItems) return;
			// The child's start snapshot stands for all of its steps. Clearing the child's items
			// means adding the same child again does nothing until it records new actions.
			Add(child.m_Start ?? child.m_Items[0], layer, false);
			child.m_Items.Clear();
			Notify.SetButtons(Proj.ProjGID);	// Undo follows
		}

		/// <summary>Restores the last action's snapshot, saves, notifies; null when there is nothing to undo.</summary>
		public IUndoInfo Undo() {
			if(!HasItems) return null;
			var a = m_Items[m_Items.Count - 1];
			m_Items.RemoveAt(m_Items.Count - 1);
			foreach(DataTable t in a.Tables) {
				DataTable target = Proj.Data.Tables[t.TableName];
				// Rows added after the snapshot disappear; ImportRow brings the saved rows back
				// with their row state.
				target.Clear();
				foreach(DataRow r in t.Rows) target.ImportRow(r);
			}
			if(a.DocXml != null && Doc != null) {
				Doc.LoadFromString(a.DocXml);
				// After the XML is reloaded, a measurement layer whose measurement no longer loads
				// from the restored tables is deleted together with its figures, so the document
				// matches the data.
				foreach(vdLayer l in Doc.Layers.Where(l => l.IsMeasurementLayer() && MsrmntBase.LoadMeasurement(Guid.Empty, Proj, new Guid(l.MeasurementGID()), MsrmntClassType.MsrmntRebars, null) == null)) {
					foreach(vdFigure f in l.GetReferenceObjects()) f.Deleted = true;
					l.Delete();
				}
				Doc.ClearEraseItems();
				// The restored document is stored as the sheet's XML before the project is saved
				// below.
				Proj.SetSheetDoc(SheetId, Doc.SaveToString());
			}
			var g = GlobalRebarElmnt.Of(Proj);
			// The global rebar element is rebuilt from the restored data and document.
			if(g != null) g.Reload(Proj, Doc);
			Proj.Save();
			RbrNotify.DataModified(Proj, Doc);
			return a.UndoInfo;
		}
	}
}
