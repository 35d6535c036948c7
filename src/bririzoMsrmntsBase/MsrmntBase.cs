/*
 * Holds helpers for measurements: reading an extended property of a figure as text, the options
 * passed when a measurement is saved, and a static factory that loads, creates or finds the
 * measurement for an id or a layer. Every path in the factory builds a MsrmntRebars, whatever
 * class type is passed.
 */
using System;
using HostServices;
using ILVSLib;
using bririzoMsrmntsRebars;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace bririzoMsrmntsBase
{
	public interface IMsrmntBase
	{
		Guid MSRMNTGID { get; }
	}

	public enum MeasurementOpMode { None, Linear }
	public enum SpecialLayers { MsrmntTables }
	public enum MsrmntXPropsEnum { ComplexFigureChildId }

	public static class MsrmntXProps
	{
		public static string GetMsrmntXPropStr(vdFigure fig, MsrmntXPropsEnum prop, object dflt) {
			object v = fig == null ? null : fig.XProperties.GetValue(prop.ToString());
			// A null figure or a missing value gives dflt as text, or "" when dflt is null too.
			return v == null ? (dflt == null ? "" : dflt.ToString()) : v.ToString();
		}
	}

	public class MsrmntSaveParams
	{
		public bool NotifyAfterSave { get; set; }
		public bool SaveMeasurementDoc { get; set; }
		public bool SkipMeasurementValuesCalculation { get; set; }
		public IAction Action { get; set; }
	}

	/// <summary>Loads and creates the measurements (structural elements) of a sheet.</summary>
	public static class MsrmntBase
	{
		public static IMsrmntBase LoadMeasurement(Guid opId, IProjectDomainExt proj, Guid msrmntId, MsrmntClassType type, vdDocument doc) {
			var m = new MsrmntRebars(proj, msrmntId, doc);
			// Returning null for a missing row lets callers test whether the measurement exists;
			// Undo uses this to remove orphaned layers.
			return m.Exists ? m : null;
		}

		/// <summary>A new element (no row until saved) with its layer added to the document.</summary>
		public static IMsrmntBase AddMeasurement(Guid opId, IProjectDomainExt proj, Guid sheetId, Guid parentId, MsrmntClassType type, string code, object prms, vdDocument doc, int msrmntType, string layerName) {
			var m = new MsrmntRebars(proj, sheetId, parentId, doc, msrmntType, layerName);
			m.MSRMNTCode = code;
			return m;
		}

		public static IMsrmntBase GetMeasurement(IProjectDomainExt proj, vdLayer layer, Guid opId) {
			if(layer == null || !layer.IsMeasurementLayer()) return null;
			// The layer's measurement id is parsed as a Guid, and the layer's own document goes to
			// the loaded measurement.
			return LoadMeasurement(opId, proj, new Guid(layer.MeasurementGID()), MsrmntClassType.MsrmntRebars, layer.Document);
		}
	}
}
