/*
 * Declares the enums, load parameters and project interface used between the host and its modules;
 * Project implements IProjectDomainExt, and ProjectServices.LoadData reads DataItem and
 * ShapesInStrctrlElmntsLoadParams.
 */
using System;
using System.Data;
using Activatar;
using bririzoLib;
using bririzoMediatorLib;

namespace HostServices
{
	public enum MsrmntClassType { MsrmntRebars }
	public enum DrawingOperationMode { None, Insertion }
	public enum DataItem { Sheet, ShpResource, ShapesInStrctrlElmnts }
	public enum ObjectUseMode { ReadOnly, Edit }

	public class ShapesInStrctrlElmntsLoadParams
	{
		/// <summary>
		/// LoadData turns this into the filter SEId = '&lt;id&gt;', replacing any filter string
		/// given for the same table.
		/// </summary>
		public Guid SEId { get; set; }
	}

	/// <summary>The open project: its data and services.</summary>
	public interface IProjectDomainExt
	{
		Guid ProjGID { get; }
		string FileName { get; set; }
		DataSet Data { get; }
		DataTable WBS { get; }
		int Version { get; }
		IProjectUI ProjUI { get; set; }
		ProjectServices Services { get; }
		object GetProjectModule(lncModules module);
		object MdtrExec(ProjMdtrActions action, object prms);
		string GetSheetDoc(Guid sheetId);
		void SetSheetDoc(Guid sheetId, string xml);
		void Save();
	}
}
