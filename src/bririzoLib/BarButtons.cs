/*
 * Names toolbar buttons after their product command: each BarButtonBririzo carries a BarMngrItem,
 * and unless a name was set explicitly, its Name is looked up in a table indexed by that item's
 * number.
 */
using System;
using ILVSLib;

namespace bririzoLib
{
	/// <summary>
	/// The order and count (20) of these members must match m_Names below, since (int)Item indexes
	/// that array.
	/// </summary>
	public enum BarMngrItem { DrawingProperties, OpenSheet, ExportInternalData, EditMeasurement, DeleteMeasurement, CheckAllMeasurements, UnCheckAllMeasurements,
		ExpandAll, CollapseAll, RebuildCodes, AddRebar, DrawingLineRebar, SelectingFigureRebar, LibraryFigureRebar, MoveUpRebarElement, MoveDownRebarElement,
		MoveUpStrctrlElmnt, MoveDownStrctrlElmnt, RebuildRebarCodes, Test }
	public enum BarMngrCateg { Edit, Navigate, Measurements, Checks }

	/// <summary>A bar button named after its product command (Item).</summary>
	public class BarButtonBririzo : BarButton
	{
		/// <summary>
		/// For example, RebuildCodes (9) maps to "bbiRebuildCodes__Popup", while RebuildRebarCodes
		/// (18) maps to "bbiRebuildCodes".
		/// </summary>
		static readonly string[] m_Names = { "bbiEdit__DrawingProperties", "bbiOpenDocument__Sheet", "bbiExportInternalData", "bbiEdit2__Measurement",
			"bbiDeleteX__Measurement", "bbiCheckAll", "bbiUnCheckAll", "bbiExpandAll", "bbiCollapseAll", "bbiRebuildCodes__Popup", "bbiAddRebar",
			"bbiDrawingLineRebar", "bbiSelectingFigureRebar", "bbiLibraryFigureRebar", "bbiMoveUp__RebarElement", "bbiMoveDown__RebarElement",
			"bbiMoveUp", "bbiMoveDown", "bbiRebuildCodes", "bbiTest" };
		public BarMngrItem Item { get; set; }
		public bbType Type { get; set; }
		/// <summary>
		/// An explicitly set name wins; setting null returns to the derived name.
		/// </summary>
		public override string Name { get { return base.Name ?? m_Names[(int)Item]; } set { base.Name = value; } }
		protected override bool IsDropDown { get { return Type == bbType.DropDown; } }
	}
}
