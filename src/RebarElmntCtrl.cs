/*
 * Shows the rebars module's current rebar element in a property grid, with a shape image and
 * toolbar, and routes grid buttons and toolbar items either to drawing operations or to dialogs.
 * The owner calls SetRebarElmnt to bind an element. That call sets whether the grid is editable,
 * which buttons are enabled and which size list is offered. Edits are pushed into the bound object
 * as soon as a lookup value changes, and ribe_ButtonClick dispatches editor buttons by their tag.
 * Every handler reads the element fresh through m_GlblRbrElmnt on each access, so it always acts
 * on whatever element the project module holds at that moment.
 */
#region Using directives

using Activatar;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using bririzoLib;
using bririzoMsrmntsBase;
using bririzoMsrmntsRebars;
using HostServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using VectorDraw.Render;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.XtraVerticalGrid.Rows;
using DevExpress.XtraEditors.Controls;
using bririzoMediatorLib;
using bririzoServices = bririzoLib.bririzoServices;


#endregion

namespace quasaNex
{
  //****************************************************************************
  /// <summary>
	/// Rebar element properties control
  /// </summary>
  //----------------------------------------------------------------------------
	public partial class RebarElmntCtrl : ilUserControl, IRebarElmntCtrl
	{
    #region Private fields
    /// <summary>
    /// Set only by the two-argument constructor. The drawing-related properties below read through
    /// it, so they need that constructor to have been used.
    /// </summary>
    MsrmntsRebarsTreeCtrl m_MsrmntsRebarsTreeCtrl;

    //Buttons' tags
    public static string btnGetShape = "btnGetShape";
    /// <summary>
    /// These tags, together with btnGetShape above, are put on the editor buttons built in
    /// SetupEditors. ribe_ButtonClick compares the first button's Tag against them to choose the
    /// action.
    /// </summary>
    public static string btnGetAllocationLength = "btnGetAllocationLength";
    public static string btnMarkBars = "btnMarkBars";
    public static string btnSelectWBS = "btnSelectWBS";
    #endregion

    #region Private properties
    /// <summary>
    /// Resolved through the project module on every access, with no caching.
    /// </summary>
    GlobalRebarElmnt m_GlblRbr
    {
      get { return (m_MainFrmOps.Proj.GetProjectModule(lncModules.MsrmntRebars) as ProjectModuleRebars).GlblRbr; }
    }

    /// <summary>
    /// Handlers work on this element, not on the grid's SelectedObject.
    /// </summary>
    public RebarElmnt m_GlblRbrElmnt
    {
      get { return m_GlblRbr.RbrElmnt; }
    }

    /// <summary>
    /// Null whenever the tree control's current operation mode is not OperationModeRebars;
    /// ExecOnDrng then does nothing.
    /// </summary>
    OperationModeRebars m_DrngFuncsRebars
    {
      get { return m_MsrmntsRebarsTreeCtrl.CurOperationModeBase as OperationModeRebars; }
    }

    /// <summary>
    /// Null when there is no rebars operation mode, which turns off marking and unit filtering of
    /// sizes.
    /// </summary>
    vdDocument m_Doc
    {
      get { return m_DrngFuncsRebars == null ? null : m_DrngFuncsRebars.vdDoc; }
    }

    IMainFrmOperations m_MainFrmOps
    {
      get { return MainOps.MainFrmOperations; }
    }
    #endregion

    #region Constructor
    //--------------------------------------------------------------------------
    public RebarElmntCtrl()
    {
      // Only builds the layout; editors are not set up and the tree control stays null.
      InitializeComponent();
    }

    //--------------------------------------------------------------------------
    public RebarElmntCtrl(MsrmntsRebarsTreeCtrl msrmntsRebarsTreeCtrl, bool isDocked)
    {
      // Must run first, because the calls below use the bar manager and the grid rows it creates.
      InitializeComponent();

      base.PrepareControls(bmRebarElmnt);

      m_MsrmntsRebarsTreeCtrl = msrmntsRebarsTreeCtrl;

      // Rows are looked up by their Name strings, so those names must match the names given in
      // InitializeComponent.
      SetupEditors(pgcRebarElmnt);

      // Shows editor buttons on every row, not only on the focused one.
      pgcRebarElmnt.ShowButtonMode = ShowButtonModeEnum.ShowForAll;

      // The description panel below the grid is shown only when the control is undocked.
      pdcRebarElmnt.Visible = !isDocked;
      pdcRebarElmnt.AutoHeight = true;

      peRebarElmnt.Properties.SizeMode = PictureSizeMode.Zoom; 
    }
    #endregion

    #region Overriden methods
    //--------------------------------------------------------------------------
    public override void ExportFormToXLS(string XLSFilename)
    {
      ilLIB.ExportFormControls(XLSFilename, this, bmRebarElmnt);
    }
    #endregion

    #region Private methods

    //--------------------------------------------------------------------------
    private void SetupEditors(PropertyGridControl pgc)
    {
      //Setup Type repository item
      DataTable rbrTypes = bririzoServices.BririzoAppServices.Lib.RebarTypes;
      // Stores RTId as the value and shows RTDescr as the text.
      RepositoryItemLookUpEdit ri = ilLIB.CreateLookupRepositoryItem(rbrTypes, "RTId", "RTDescr", new string[] { "RTDescr" });
      ri.ShowHeader = false;
      ri.ShowFooter = false;
      // Sets the drop-down height to the number of rows, so every type is listed without
      // scrolling.
      ri.DropDownRows = rbrTypes.Rows.Count;
      ri.PopupFormMinSize = new Size(50, 0);
      // Posting on each change updates the bound object as soon as a choice is made, instead of
      // waiting for the row to lose focus.
      ri.EditValueChanged += new EventHandler(ri_EditValueChanged);
      pgc.RepositoryItems.Add(ri);
      pgc.Rows["erMRERebarTypeId"].Properties.RowEdit = ri;

      //Setup Bar Visibility repository item
      List<MRESelectionItem> items = new List<MRESelectionItem>();
      // The stored visibility value is this Id, so 1 means show and 2 means hide.
      items.Add(new MRESelectionItem() { Id = 1, Descr = ilStandardLIB.RsrcMngr.rsrcGetMessage("ShowBar") });
      items.Add(new MRESelectionItem() { Id = 2, Descr = ilStandardLIB.RsrcMngr.rsrcGetMessage("HideBar") });
      ri = ilLIB.CreateLookupRepositoryItem(items, "Id", "Descr", new string[] { "Descr" });
      ri.ShowHeader = false;
      ri.ShowFooter = false;
      ri.DropDownRows = items.Count;
      ri.PopupFormMinSize = new Size(50, 0);
      ri.EditValueChanged += new EventHandler(ri_EditValueChanged);
      ri.Name = "riVisibility";
      pgc.RepositoryItems.Add(ri);
      pgc.Rows["erMREVisibilityMode"].Properties.RowEdit = ri;

      //Setup size repository item
      DataView rbrSizes = new DataView(bririzoServices.BririzoAppServices.Lib.RebarSizes);
      // This unfiltered list is later replaced by the filtered, sorted view built in
      // SetRebarSizeItems.
      ri = ilLIB.CreateLookupRepositoryItem(rbrSizes, "RSCode", "RSCode", new string[] { "RSCode" });
      ri.ShowHeader = false;
      ri.ShowFooter = false;
      ri.DropDownRows = rbrSizes.Count;
      ri.PopupFormMinSize = new Size(50, 0);
      ri.EditValueChanged += new EventHandler(ri_EditValueChanged);
      pgc.RepositoryItems.Add(ri);
      pgc.Rows["erMRERebarSizeCode"].Properties.RowEdit = ri;

      //Setup Marking figure repository item
      List<MRESelectionItem> items1 = new List<MRESelectionItem>();
      // The lookup keys on Descr, so the stored value is the figure name and every Id stays 0.
      foreach (string markingFig in RebarElmntUtil.MarkingFigures)
        items1.Add(new MRESelectionItem() { Id = 0, Descr = markingFig });
      ri = ilLIB.CreateLookupRepositoryItem(items1, "Descr", "Descr", new string[] { "Descr" });
      ri.ShowHeader = false;
      ri.ShowFooter = false;
      ri.DropDownRows = items1.Count;
      ri.PopupFormMinSize = new Size(50, 0);
      ri.EditValueChanged += new EventHandler(ri_EditValueChanged);
      pgc.RepositoryItems.Add(ri);
      pgc.Rows["erMREMarkingFig"].Properties.RowEdit = ri;

      //Setup plus repository item
      RepositoryItemButtonEdit rbe1 = new RepositoryItemButtonEdit();
      rbe1.AutoHeight = false;
      SerializableAppearanceObject serializableAppearanceObject = new SerializableAppearanceObject();

      string tip = ilStandardLIB.RsrcMngr.rsrcGetMessage("GetShape");
      rbe1.Buttons.Clear(); 
      // The tag btnGetShape routes the click to the popup menu in ribe_ButtonClick.
      rbe1.Buttons.Add(new EditorButton(ButtonPredefines.Plus, "", -1, true, true, false, ImageLocation.MiddleCenter,
        null, new KeyShortcut(Keys.None), serializableAppearanceObject, tip, btnGetShape, null, true));

      rbe1.Name = "riMeasureInDrng";
      rbe1.ButtonClick += new ButtonPressedEventHandler(ribe_ButtonClick);
      // Hides the text box, so the row can only be used through its button.
      rbe1.TextEditStyle = TextEditStyles.HideTextEditor;
      pgc.RepositoryItems.Add(rbe1);
      pgc.Rows["erMRELength"].Properties.RowEdit = rbe1;

      //Setup get length repository item
      rbe1 = new RepositoryItemButtonEdit();
      rbe1.AutoHeight = false;
      serializableAppearanceObject = new SerializableAppearanceObject();

      tip = ilStandardLIB.RsrcMngr.rsrcGetMessage("GetAllocationLength");
      rbe1.Buttons.Clear(); 
      // The text editor is left visible here, so the allocation length can also be typed in.
      rbe1.Buttons.Add(new EditorButton(ButtonPredefines.Glyph, "", -1, true, true, false, ImageLocation.MiddleCenter,
        null, new KeyShortcut(Keys.None), serializableAppearanceObject, tip, btnGetAllocationLength, null, true));

      rbe1.Name = "riGetAllocationLengthInDrng";
      rbe1.ButtonClick += new ButtonPressedEventHandler(ribe_ButtonClick);
      pgc.RepositoryItems.Add(rbe1);
      pgc.Rows["erMREAllctnLen"].Properties.RowEdit = rbe1;

      //Setup mark bars repository item
      rbe1 = new RepositoryItemButtonEdit();
      rbe1.AutoHeight = false;
      serializableAppearanceObject = new SerializableAppearanceObject();

      tip = ilStandardLIB.RsrcMngr.rsrcGetMessage("MarkBars");
      rbe1.Buttons.Clear();
      rbe1.Buttons.Add(new EditorButton(ButtonPredefines.Glyph, "", -1, true, true, false, ImageLocation.MiddleCenter,
        null, new KeyShortcut(Keys.None), serializableAppearanceObject, tip, btnMarkBars, null, true));

      rbe1.Name = "riMarkBars";
      rbe1.ButtonClick += new ButtonPressedEventHandler(ribe_ButtonClick);
      pgc.RepositoryItems.Add(rbe1);
      pgc.Rows["erMREElmntsNo"].Properties.RowEdit = rbe1;

      rbe1 = new RepositoryItemButtonEdit();
      rbe1.AutoHeight = false;
      serializableAppearanceObject = new SerializableAppearanceObject();
      rbe1.Buttons.Clear();
      // When WBS items are disabled the editor gets no button at all, and the row is also made
      // read-only further down.
      if (m_MainFrmOps.RebarEnableWBSItem)
      {
        tip = ilStandardLIB.RsrcMngr.rsrcGetMessage(m_MainFrmOps.RebarSelectWBSMsg);
        rbe1.Buttons.Add(new EditorButton(ButtonPredefines.Glyph, "", -1, true, true, false, ImageLocation.MiddleCenter,
          null, new KeyShortcut(Keys.None), serializableAppearanceObject, tip, btnSelectWBS, null, true));
      }
      rbe1.Name = "riSelectWBS";
      rbe1.ButtonClick += new ButtonPressedEventHandler(ribe_ButtonClick);
      rbe1.TextEditStyle = TextEditStyles.HideTextEditor;
      // Shows the WBS description in place of the stored Guid.
      rbe1.CustomDisplayText += ri_CustomDisplayText;
      pgc.RepositoryItems.Add(rbe1);
      erMREWBSId.Properties.RowEdit = rbe1;

      if (!string.IsNullOrEmpty(m_MainFrmOps.RebarElmntWBSCaption))
        erMREWBSId.Properties.Caption = ilStandardLIB.RsrcMngr.rsrcGetMessage(m_MainFrmOps.RebarElmntWBSCaption); 
      erMREWBSId.Properties.ReadOnly = !m_MainFrmOps.RebarEnableWBSItem;


      // Integer spin editor limited to the range 0 to 360.
      var ri3 = new RepositoryItemSpinEdit();
      ri3.IsFloatValue = false;
      ri3.MinValue = 0;
      ri3.MaxValue = 360;
      pgc.RepositoryItems.Add(ri3);
      pgc.Rows["erMRERotation"].Properties.RowEdit = ri3;
    }

    //--------------------------------------------------------------------------
    private string GetWBSDescr(object val)
    {
      // The value is converted to a Guid with o2g; an empty Guid skips the lookup.
      Guid WPGID = val.o2g();
      if (WPGID != Guid.Empty)
      {
        System.Data.DataRow[] wbsRows = m_GlblRbrElmnt.Proj.WBS.Select(string.Format("WPGID = '{0}'", WPGID));
        // A description is returned only when exactly one WBS row matches; zero or several matches
        // fall through to a single space.
        if (wbsRows.Length == 1)
          return wbsRows[0]["WPDescr"].ToString();
      }
      return " ";
    }

    //--------------------------------------------------------------------------
    private void ri_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
    {
      // A null value keeps the grid's default display text.
      if (e.Value == null) 
        return;
      e.DisplayText = GetWBSDescr(e.Value);
    }

    //--------------------------------------------------------------------------
    private void ri_EditValueChanged(object sender, EventArgs e)
    {
      // Pushes the in-place editor's value into the selected object.
      pgcRebarElmnt.PostEditor();
    }

    //--------------------------------------------------------------------------
    private void ribe_ButtonClick(object sender, ButtonPressedEventArgs e)
    {
      // Every button editor built in SetupEditors has at most one button, so the first button's
      // tag identifies the action.
      string btnTag = (sender as ButtonEdit).Properties.Buttons[0].Tag.ToString();

      if (btnTag == btnGetShape)
      {
        ButtonEdit but = sender as ButtonEdit;

        // The popup starts just below the button and is shifted by each ancestor's Location, up to
        // and including the first Form. For example, a button at Right 300, Top 40, Height 20
        // gives (250, 87); with a parent at (0, 49) and the form at (100, 200), the menu opens at
        // (350, 336).
        int popUpX = but.Right - 50;
        int popUpY = but.Top + but.Height + 27;
        Control cntrl = but.Parent;

        while (true)
        {
          popUpX += cntrl.Location.X;
          popUpY += cntrl.Location.Y;
          if (cntrl is Form)
            break;
          else
            cntrl = cntrl.Parent;
        }
        Point p = new Point(popUpX, popUpY);

        pmAddElmnt.ShowPopup(p);
      }
      else if (btnTag == btnGetAllocationLength)
        ExecOnDrng(RebarsMeasuringMethood.rmmAllocationLength);
      else if (btnTag == btnMarkBars)
      {
        // A marking figure must be chosen first; when no document is open, nothing happens.
        if (string.IsNullOrEmpty(m_GlblRbrElmnt.MREMarkingFig))
          bririzoLib.ilLIB.MsgBoxRsrc("MarkingFigureNotGiven", false);
        else if (m_Doc != null)
        {
          double scale = 0, angle = 0;
          // The block is only checked for null here, and the marking itself runs through
          // ExecOnDrng.
          vdBlock markBlock = m_Doc.GetBlock4Mark(m_GlblRbrElmnt.Proj, m_GlblRbrElmnt.MREMarkingFig, m_GlblRbrElmnt.MREMarkingFigSize, ref scale, ref angle);
          if (markBlock == null)
            bririzoLib.ilLIB.MsgBoxRsrc(string.Format("MarkingFigureNotFound", m_GlblRbrElmnt.MREMarkingFig), false);
          else
            ExecOnDrng(RebarsMeasuringMethood.rmmMarkBars);
        }
      }
      else if (btnTag == btnSelectWBS)
      {
       // Opens a single-selection WBS picker with a none choice and returns the chosen id as a
       // string.
       string WPGID = m_GlblRbrElmnt.Proj.MdtrExec(ProjMdtrActions.SelectWBSItem,
          new WBSSelectionPrms
          {
            SelMode = WBSSelMode.wsmDocument,
            CurWPGID = Guid.Empty.ToString(),
            MultiSelect = false,
            NoneVisible = true
          }) as string;
        // A null or empty result leaves the WBS item unchanged; any other result is parsed as a
        // Guid.
        if (!string.IsNullOrEmpty(WPGID))
        {
          // The value is written to the element directly rather than through the editor. The
          // editor is then posted and closed to end the in-place edit.
          m_GlblRbrElmnt.MREWBSId = new System.Guid(WPGID);
          pgcRebarElmnt.PostEditor();
          pgcRebarElmnt.CloseEditor();
        }
      }
    }

    //--------------------------------------------------------------------------
    private void bbiAddBar_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      // All three popup items share this handler; an item that matches none of them passes
      // rmmNone.
      RebarsMeasuringMethood rebarsMeasuringMethood = RebarsMeasuringMethood.rmmNone; 

      if (e.Item == bbiMeasureBar)
        rebarsMeasuringMethood = RebarsMeasuringMethood.rmmDrawingLine;
      else if (e.Item == bbiSelectBar)
        rebarsMeasuringMethood = RebarsMeasuringMethood.rmmSelectingFigure;
      else if (e.Item == bbiShapeFromLibrary)
        rebarsMeasuringMethood = RebarsMeasuringMethood.rmmLibraryFigure;

      ExecOnDrng(rebarsMeasuringMethood);
    }

    //--------------------------------------------------------------------------
    private void SetButtons()
    {
      // Side lengths and linking to a library figure are enabled only for drawn shapes (empty
      // MRELibShapeId). Shape parameters are enabled only for library shapes. Dock or undock is
      // always enabled.
      bool enabled = pgcRebarElmnt.OptionsBehavior.Editable;
      bool isLibFig = m_GlblRbrElmnt.MRELibShapeId != Guid.Empty;
      bbiSetSideLengths.Enabled = enabled && !isLibFig;
      bbiLibShapeParams.Enabled = enabled && isLibFig;
      bbiReload.Enabled = enabled;
      bbiLinkToLibFig.Enabled = enabled && !isLibFig;
      bbiDockUndock.Enabled = true;
    }

    //--------------------------------------------------------------------------
    private void SetRebarSizeItems()
    {
      // With no measurement, the previous size list is kept.
      if (m_GlblRbrElmnt.Msrmnt == null)
        return;

      DataView rbrSizes = new DataView(bririzoServices.BririzoAppServices.Lib.RebarSizes);
      // The unit filter applies only when the element's sheet is the sheet currently open. For
      // example, a sheet UnitsType of 2 gives "RSUnitType = 1", and any other value gives 2;
      // otherwise every size is listed.
      if (m_Doc != null && m_MsrmntsRebarsTreeCtrl.CurDocCtrl != null &&
        m_GlblRbrElmnt.Msrmnt.MSRMNTSHTGID == new Guid(m_MsrmntsRebarsTreeCtrl.CurDocCtrl.SheetGID))
      rbrSizes.RowFilter = string.Format("RSUnitType = {0}", m_Doc.DrawingPropsOfSheet(m_DrngFuncsRebars.Proj).UnitsType == 2 ? 1 : 2);
      rbrSizes.Sort = "RSWeight";

      // Replaces the data source of the lookup created in SetupEditors and resizes its drop-down
      // to the new row count.
      RepositoryItemLookUpEdit ri = pgcRebarElmnt.Rows["erMRERebarSizeCode"].Properties.RowEdit as RepositoryItemLookUpEdit;
      ilUIUtils.AssignDataSource(ri, rbrSizes);
      ri.DropDownRows = rbrSizes.Count;

      pgcRebarElmnt.Refresh();
    }

    //--------------------------------------------------------------------------
    public void SetRebarElmnt(RebarElmnt rebarElmnt)
    {
      pgcRebarElmnt.SelectedObject = rebarElmnt;
      pgcRebarElmnt.UpdateData();
      // Editable only when the element has both a measurement and a layer. SetButtons reads this
      // flag, so it must be set before SetButtons is called.
      pgcRebarElmnt.OptionsBehavior.Editable = rebarElmnt.Msrmnt != null && rebarElmnt.Msrmnt.MSRMNTLayer != null;
      peRebarElmnt.Image = rebarElmnt.ShpImage;
      SetButtons();
      SetRebarSizeItems();
    }
    #endregion

    #region Events
    //--------------------------------------------------------------------------
    private void bbiSetSideLengths_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      // Only shapes drawn in the drawing have side lengths; library shapes use bbiLibShapeParams
      // instead.
      if (m_GlblRbrElmnt == null || m_GlblRbrElmnt.MRELibShapeId != Guid.Empty)
        return;

      IShape shape = m_GlblRbrElmnt.GetShape();
      if (!(shape is ShapeInDrawing))
        return;

      List<ilNameValue> prms = shape.GetValues();
      // Side adjustment is offered only when the figure has no stored SideLengths property yet.
      bool adjust = string.IsNullOrEmpty(((vdPrimary)shape.Figure).GetXPropStr("SideLengths"));
      using (ShapeSidesFrm frm = new ShapeSidesFrm(Guid.Empty, prms, adjust))
      {
        if (frm.ShowDialog(this) == DialogResult.OK)
        {
          // The action is created from the active document's actions list before the shape
          // changes, and is then handed to Save together with the new values.
          Type actionType = typeof(MsrmntRebarsSetSideLengthsAction);
          MsrmntActionParams actionParams = new MsrmntActionParams();
          actionParams.ParentActionsList = (m_GlblRbrElmnt.Proj.ProjUI.ActiveModule as IProjectModuleMsrmnts2dUI).CurDocCtrl.m_ActionsList;
          actionParams.Info = m_GlblRbrElmnt.Msrmnt;
          IAction action = ActionsList.CreateAction(actionType, actionParams);

          shape.StoreValues(prms, frm.AdjustSides);
          m_GlblRbrElmnt.Save(true, action);
        }

      }
    }

    //--------------------------------------------------------------------------
    private void bbiLibShapeParams_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      if (m_GlblRbrElmnt == null || m_GlblRbrElmnt.MRELibShapeId == Guid.Empty)
        return;

      IShape shape = m_GlblRbrElmnt.GetShape();
      if (!(shape is ShapeInLib))
        return;

      // Library shapes are expected to be inserts; any other figure type ends the handler.
      vdInsert ins = shape.Figure as vdInsert;
      if (ins == null)
        return;

      List<ilNameValue> prms = shape.GetValues();
      using (ShapeParamsFrm frm = new ShapeParamsFrm(Guid.Empty, prms, (shape as ShapeInLib).GetLibShape()))
      {
        if (frm.ShowDialog(this) == DialogResult.OK)
        {
          Type actionType = typeof(MsrmntRebarsSetShapesParamsAction);
          MsrmntActionParams actionParams = new MsrmntActionParams();
          actionParams.ParentActionsList = (m_GlblRbrElmnt.Proj.ProjUI.ActiveModule as IProjectModuleMsrmnts2dUI).CurDocCtrl.m_ActionsList;
          actionParams.Info = m_GlblRbrElmnt.Msrmnt;
          IAction action = ActionsList.CreateAction(actionType, actionParams);

          // The insert is invalidated before the new parameters are stored and updated afterwards.
          ins.Invalidate();
          shape.StoreValues(prms, true);
          ins.UpdateEx();
          m_GlblRbrElmnt.Save(true, action);
        }
      }
    }
    #endregion

    #region Private methods
    //--------------------------------------------------------------------------
    private void ExecOnDrng(RebarsMeasuringMethood rebarsMeasuringMethood)
    {
      // Nothing runs outside the rebars operation mode.
      if (m_DrngFuncsRebars == null)
        return;
      try
      {
        // The grid is disabled while the drawing operation runs and is re-enabled in finally, even
        // if the operation throws.
        pgcRebarElmnt.Enabled = false;
        m_DrngFuncsRebars.DrawingOperation(m_GlblRbrElmnt, rebarsMeasuringMethood);
        pgcRebarElmnt.CloseEditor();
      }
      finally
      {
        pgcRebarElmnt.Enabled = true;
      }
    }

    //--------------------------------------------------------------------------
    public void Save(bool focusNode = false)
    {
      // Posting first lets a pending edit reach the element before it is checked and saved.
      pgcRebarElmnt.PostEditor();

      // Only an enabled element is saved; focusNode is passed through unchanged.
      if (m_GlblRbrElmnt.Enabled)
        m_GlblRbr.Save(focusNode);
    }

    //--------------------------------------------------------------------------
    private void Reload()
    {
      // Clears the modified flag, marks the drawing as changed when a document is open, then
      // reloads the element from the tree control and refreshes its tree node.
      if (!m_GlblRbrElmnt.Modified)
        return;

      m_GlblRbrElmnt.SetModified(false);

      if (m_Doc != null)
        NotificationsManager.SendNotification(new SheetNotificationMessage(DrawingNotificationCode.MarkDwgAsChanged, m_GlblRbrElmnt.Proj.ProjGID, new bririzoLib.SheetSpecNtfMsg { SheetDoc = m_Doc }));

      m_MsrmntsRebarsTreeCtrl.LoadRebarElmnt(m_GlblRbrElmnt.Msrmnt.MSRMNTGID, m_GlblRbrElmnt.MREId, false);
      MsrmntsRebarsIntfc.RebarsTree(m_MsrmntsRebarsTreeCtrl.ProjUI.Proj).UpdateNode(m_GlblRbrElmnt);
    }

    //--------------------------------------------------------------------------
    private void bbiReload_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      // Posting first makes a pending edit count toward Modified before the check.
      pgcRebarElmnt.PostEditor();
      if (!m_GlblRbrElmnt.Modified)
        return;

      Reload();
    }

    //--------------------------------------------------------------------------
    private void pgcRebarElmnt_Paint(object sender, PaintEventArgs e)
    {
      Color clr;
      if (!pgcRebarElmnt.OptionsBehavior.Editable)
      {
        // For a read-only grid, a translucent layer of the default background color (alpha 100) is
        // painted over the clip area, and the description panel is given the same color.
        clr = Color.FromArgb(100, ilLIB.MainFrmIntfc.DefAppearance.BackColor);
        using (Brush br = new SolidBrush(clr))
          e.Graphics.FillRectangle(br, e.ClipRectangle);
      }
      else
        clr = Color.White;
      pdcRebarElmnt.Appearance.Panel.BackColor = pdcRebarElmnt.Appearance.Panel.BorderColor = clr;
    }

    //--------------------------------------------------------------------------
    public void SetRebarElmntView()
    {
      m_MsrmntsRebarsTreeCtrl.SetRebarElmntView();
    }

    //--------------------------------------------------------------------------
    private void bbiDocUndock_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      // The dock or undock switch is handled by the tree control.
      SetRebarElmntView();
    }

    //--------------------------------------------------------------------------
    private void bbiLinkToLibFig_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      if (m_GlblRbrElmnt == null || m_GlblRbrElmnt.MRELibShapeId != Guid.Empty)
        return;

      IShape shape = m_GlblRbrElmnt.GetShape();
      if (!(shape is ShapeInDrawing))
        return;

      // For a polyline this is the vertex count minus one, so 4 vertices give 3; every other
      // figure gives 0.
      int fig4Sel = shape.Figure is vdPolyline ? (shape.Figure as vdPolyline).VertexList.Count - 1 : 0;

      // The structural element library id is stored as a string and parsed into a Guid here.
      using (ShapeSelectFrm frm = new ShapeSelectFrm(m_GlblRbrElmnt.Proj, 
        m_Doc, new Guid(m_GlblRbrElmnt.Msrmnt.MSRMNTStrcrlElmntLibId),
        true, fig4Sel, m_GlblRbrElmnt.MRETblLibShapeId))
      {
        // Cancel leaves the link unchanged, OK stores the chosen library shape, and any other
        // result clears the link to Guid.Empty. In the last two cases the element is then updated
        // from the shape.
        DialogResult res = frm.ShowDialog(ilLIB.MainForm);
        if (res == DialogResult.Cancel)
          return;
        else if (res == DialogResult.OK)
          m_GlblRbrElmnt.MRETblLibShapeId = frm.LibShape.ShpId;
        else
          m_GlblRbrElmnt.MRETblLibShapeId = Guid.Empty;

        shape.UpdateElement();
      }

    }
    #endregion
  }
}
