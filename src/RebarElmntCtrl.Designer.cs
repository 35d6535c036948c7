namespace quasaNex
{
  partial class RebarElmntCtrl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.bmRebarElmnt = new DevExpress.XtraBars.BarManager(this.components);
      this.bar1 = new DevExpress.XtraBars.Bar();
      this.bbiSetSideLengths = new DevExpress.XtraBars.BarButtonItem();
      this.bbiLibShapeParams = new DevExpress.XtraBars.BarButtonItem();
      this.bbiReload = new DevExpress.XtraBars.BarButtonItem();
      this.bbiLinkToLibFig = new DevExpress.XtraBars.BarButtonItem();
      this.bbiDockUndock = new DevExpress.XtraBars.BarButtonItem();
      this.bar2 = new DevExpress.XtraBars.Bar();
      this.bar3 = new DevExpress.XtraBars.Bar();
      this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
      this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
      this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
      this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
      this.bbiMeasureBar = new DevExpress.XtraBars.BarButtonItem();
      this.bbiSelectBar = new DevExpress.XtraBars.BarButtonItem();
      this.bbiShapeFromLibrary = new DevExpress.XtraBars.BarButtonItem();
      this.repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
      this.pmAddElmnt = new DevExpress.XtraBars.PopupMenu(this.components);
      this.peRebarElmnt = new DevExpress.XtraEditors.PictureEdit();
      this.pdcRebarElmnt = new DevExpress.XtraVerticalGrid.PropertyDescriptionControl();
      this.pgcRebarElmnt = new DevExpress.XtraVerticalGrid.PropertyGridControl();
      this.crGeneral = new DevExpress.XtraVerticalGrid.Rows.CategoryRow();
      this.erMRELength = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.erMRECode = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.erMRERebarTypeId = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.erMREWBSId = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.erMREDescr = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.erMRERebarSizeCode = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.crBarDetails = new DevExpress.XtraVerticalGrid.Rows.CategoryRow();
      this.erMREVisibilityMode = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.erMREMarkingFig = new DevExpress.XtraVerticalGrid.Rows.PGridEditorRow();
      this.erMREMarkingFigSize = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.erMREElmntsNo = new DevExpress.XtraVerticalGrid.Rows.PGridEditorRow();
      this.erMRERotation = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.crNoOfBars = new DevExpress.XtraVerticalGrid.Rows.CategoryRow();
      this.erMREBarsNo = new DevExpress.XtraVerticalGrid.Rows.PGridEditorRow();
      this.erMRESpacing = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.erMREAllctnLen = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
      this.crQuantities = new DevExpress.XtraVerticalGrid.Rows.CategoryRow();
      this.erMREWeight = new DevExpress.XtraVerticalGrid.Rows.PGridEditorRow();
      this.erMRETotalBarsNo = new DevExpress.XtraVerticalGrid.Rows.PGridEditorRow();
      ((System.ComponentModel.ISupportInitialize)(this.bmRebarElmnt)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmAddElmnt)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.peRebarElmnt.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pgcRebarElmnt)).BeginInit();
      this.SuspendLayout();
      // 
      // ttcCommon
      // 
      this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
      this.ttcCommon.Appearance.Options.UseFont = true;
      // 
      // bmRebarElmnt
      // 
      this.bmRebarElmnt.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1,
            this.bar2,
            this.bar3});
      this.bmRebarElmnt.DockControls.Add(this.barDockControlTop);
      this.bmRebarElmnt.DockControls.Add(this.barDockControlBottom);
      this.bmRebarElmnt.DockControls.Add(this.barDockControlLeft);
      this.bmRebarElmnt.DockControls.Add(this.barDockControlRight);
      this.bmRebarElmnt.Form = this;
      this.bmRebarElmnt.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.bbiSetSideLengths,
            this.bbiLibShapeParams,
            this.bbiMeasureBar,
            this.bbiSelectBar,
            this.bbiShapeFromLibrary,
            this.bbiDockUndock,
            this.bbiReload,
            this.bbiLinkToLibFig});
      this.bmRebarElmnt.MainMenu = this.bar2;
      this.bmRebarElmnt.MaxItemId = 12;
      this.bmRebarElmnt.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemComboBox1});
      this.bmRebarElmnt.StatusBar = this.bar3;
      // 
      // bar1
      // 
      this.bar1.BarName = "Tools";
      this.bar1.DockCol = 0;
      this.bar1.DockRow = 0;
      this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
      this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiSetSideLengths),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiLibShapeParams),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiReload),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiLinkToLibFig),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiDockUndock)});
      this.bar1.OptionsBar.DrawBorder = false;
      this.bar1.OptionsBar.MultiLine = true;
      this.bar1.OptionsBar.UseWholeRow = true;
      this.bar1.Text = "Tools";
      // 
      // bbiSetSideLengths
      // 
      this.bbiSetSideLengths.Caption = "Set side length";
      this.bbiSetSideLengths.Id = 4;
      this.bbiSetSideLengths.Name = "bbiSetSideLengths";
      this.bbiSetSideLengths.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiSetSideLengths_ItemClick);
      // 
      // bbiLibShapeParams
      // 
      this.bbiLibShapeParams.Caption = "Shape parameters";
      this.bbiLibShapeParams.Id = 5;
      this.bbiLibShapeParams.Name = "bbiLibShapeParams";
      this.bbiLibShapeParams.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiLibShapeParams_ItemClick);
      // 
      // bbiReload
      // 
      this.bbiReload.Caption = "Reload";
      this.bbiReload.Id = 10;
      this.bbiReload.Name = "bbiReload";
      this.bbiReload.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiReload_ItemClick);
      // 
      // bbiLinkToLibFig
      // 
      this.bbiLinkToLibFig.Caption = "Link to lib figure";
      this.bbiLinkToLibFig.Id = 11;
      this.bbiLinkToLibFig.Name = "bbiLinkToLibFig";
      this.bbiLinkToLibFig.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiLinkToLibFig_ItemClick);
      // 
      // bbiDockUndock
      // 
      this.bbiDockUndock.Caption = "Dock-Undock";
      this.bbiDockUndock.Id = 9;
      this.bbiDockUndock.Name = "bbiDockUndock";
      this.bbiDockUndock.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiDocUndock_ItemClick);
      // 
      // bar2
      // 
      this.bar2.BarName = "Main menu";
      this.bar2.DockCol = 0;
      this.bar2.DockRow = 1;
      this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
      this.bar2.OptionsBar.UseWholeRow = true;
      this.bar2.Text = "Main menu";
      this.bar2.Visible = false;
      // 
      // bar3
      // 
      this.bar3.BarName = "Status bar";
      this.bar3.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
      this.bar3.DockCol = 0;
      this.bar3.DockRow = 0;
      this.bar3.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
      this.bar3.OptionsBar.AllowQuickCustomization = false;
      this.bar3.OptionsBar.DrawDragBorder = false;
      this.bar3.OptionsBar.UseWholeRow = true;
      this.bar3.Text = "Status bar";
      this.bar3.Visible = false;
      // 
      // barDockControlTop
      // 
      this.barDockControlTop.CausesValidation = false;
      this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
      this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
      this.barDockControlTop.Manager = this.bmRebarElmnt;
      this.barDockControlTop.Size = new System.Drawing.Size(420, 49);
      // 
      // barDockControlBottom
      // 
      this.barDockControlBottom.CausesValidation = false;
      this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.barDockControlBottom.Location = new System.Drawing.Point(0, 525);
      this.barDockControlBottom.Manager = this.bmRebarElmnt;
      this.barDockControlBottom.Size = new System.Drawing.Size(420, 23);
      // 
      // barDockControlLeft
      // 
      this.barDockControlLeft.CausesValidation = false;
      this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
      this.barDockControlLeft.Location = new System.Drawing.Point(0, 49);
      this.barDockControlLeft.Manager = this.bmRebarElmnt;
      this.barDockControlLeft.Size = new System.Drawing.Size(0, 476);
      // 
      // barDockControlRight
      // 
      this.barDockControlRight.CausesValidation = false;
      this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
      this.barDockControlRight.Location = new System.Drawing.Point(420, 49);
      this.barDockControlRight.Manager = this.bmRebarElmnt;
      this.barDockControlRight.Size = new System.Drawing.Size(0, 476);
      // 
      // bbiMeasureBar
      // 
      this.bbiMeasureBar.Caption = "Measure bar";
      this.bbiMeasureBar.Id = 6;
      this.bbiMeasureBar.Name = "bbiMeasureBar";
      this.bbiMeasureBar.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiAddBar_ItemClick);
      // 
      // bbiSelectBar
      // 
      this.bbiSelectBar.Caption = "Select bar";
      this.bbiSelectBar.Id = 7;
      this.bbiSelectBar.Name = "bbiSelectBar";
      this.bbiSelectBar.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiAddBar_ItemClick);
      // 
      // bbiShapeFromLibrary
      // 
      this.bbiShapeFromLibrary.Caption = "Shape from library";
      this.bbiShapeFromLibrary.Id = 8;
      this.bbiShapeFromLibrary.Name = "bbiShapeFromLibrary";
      this.bbiShapeFromLibrary.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiAddBar_ItemClick);
      // 
      // repositoryItemComboBox1
      // 
      this.repositoryItemComboBox1.AutoHeight = false;
      this.repositoryItemComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.repositoryItemComboBox1.Name = "repositoryItemComboBox1";
      // 
      // pmAddElmnt
      // 
      this.pmAddElmnt.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiMeasureBar),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiSelectBar),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiShapeFromLibrary)});
      this.pmAddElmnt.Manager = this.bmRebarElmnt;
      this.pmAddElmnt.Name = "pmAddElmnt";
      // 
      // peRebarElmnt
      // 
      this.peRebarElmnt.Cursor = System.Windows.Forms.Cursors.Default;
      this.peRebarElmnt.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.peRebarElmnt.Location = new System.Drawing.Point(0, 399);
      this.peRebarElmnt.Name = "peRebarElmnt";
      this.peRebarElmnt.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
      this.peRebarElmnt.Size = new System.Drawing.Size(420, 73);
      this.peRebarElmnt.TabIndex = 31;
      // 
      // pdcRebarElmnt
      // 
      this.pdcRebarElmnt.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pdcRebarElmnt.Location = new System.Drawing.Point(0, 472);
      this.pdcRebarElmnt.Name = "pdcRebarElmnt";
      this.pdcRebarElmnt.PropertyGrid = this.pgcRebarElmnt;
      this.pdcRebarElmnt.Size = new System.Drawing.Size(420, 53);
      this.pdcRebarElmnt.TabIndex = 32;
      this.pdcRebarElmnt.TabStop = false;
      // 
      // pgcRebarElmnt
      // 
      this.pgcRebarElmnt.Cursor = System.Windows.Forms.Cursors.Default;
      this.pgcRebarElmnt.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pgcRebarElmnt.Location = new System.Drawing.Point(0, 49);
      this.pgcRebarElmnt.LookAndFeel.SkinMaskColor = System.Drawing.Color.White;
      this.pgcRebarElmnt.Name = "pgcRebarElmnt";
      this.pgcRebarElmnt.OptionsBehavior.PropertySort = DevExpress.XtraVerticalGrid.PropertySort.NoSort;
      this.pgcRebarElmnt.Rows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.crGeneral,
            this.crBarDetails,
            this.crNoOfBars,
            this.crQuantities});
      this.pgcRebarElmnt.Size = new System.Drawing.Size(420, 350);
      this.pgcRebarElmnt.TabIndex = 33;
      this.pgcRebarElmnt.Paint += new System.Windows.Forms.PaintEventHandler(this.pgcRebarElmnt_Paint);
      // 
      // crGeneral
      // 
      this.crGeneral.ChildRows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.erMRELength,
            this.erMRECode,
            this.erMRERebarTypeId,
            this.erMREWBSId,
            this.erMREDescr,
            this.erMRERebarSizeCode});
      this.crGeneral.Name = "crGeneral";
      this.crGeneral.Properties.Caption = "General";
      // 
      // erMRELength
      // 
      this.erMRELength.Height = 16;
      this.erMRELength.Name = "erMRELength";
      this.erMRELength.Properties.Caption = "Bar specification";
      this.erMRELength.Properties.FieldName = "MRELength";
      // 
      // erMRECode
      // 
      this.erMRECode.Name = "erMRECode";
      this.erMRECode.Properties.Caption = "Code";
      this.erMRECode.Properties.FieldName = "MRECode";
      // 
      // erMRERebarTypeId
      // 
      this.erMRERebarTypeId.Name = "erMRERebarTypeId";
      this.erMRERebarTypeId.Properties.Caption = "Type";
      this.erMRERebarTypeId.Properties.FieldName = "MRERebarTypeId";
      // 
      // erMREWBSId
      // 
      this.erMREWBSId.Name = "erMREWBSId";
      this.erMREWBSId.Properties.Caption = "WBS Item";
      this.erMREWBSId.Properties.FieldName = "MREWBSId";
      this.erMREWBSId.Properties.ReadOnly = false;
      // 
      // erMREDescr
      // 
      this.erMREDescr.Height = 15;
      this.erMREDescr.Name = "erMREDescr";
      this.erMREDescr.Properties.Caption = "Description";
      this.erMREDescr.Properties.FieldName = "MREDescr";
      // 
      // erMRERebarSizeCode
      // 
      this.erMRERebarSizeCode.Height = 16;
      this.erMRERebarSizeCode.Name = "erMRERebarSizeCode";
      this.erMRERebarSizeCode.Properties.Caption = "Size";
      this.erMRERebarSizeCode.Properties.FieldName = "MRERebarSizeCode";
      // 
      // crBarDetails
      // 
      this.crBarDetails.ChildRows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.erMREVisibilityMode,
            this.erMREMarkingFig,
            this.erMREMarkingFigSize,
            this.erMREElmntsNo,
            this.erMRERotation});
      this.crBarDetails.Name = "crBarDetails";
      this.crBarDetails.Properties.Caption = "Bar details";
      // 
      // erMREVisibilityMode
      // 
      this.erMREVisibilityMode.Height = 18;
      this.erMREVisibilityMode.Name = "erMREVisibilityMode";
      this.erMREVisibilityMode.Properties.Caption = "Bar visibility";
      this.erMREVisibilityMode.Properties.FieldName = "MREVisibilityMode";
      // 
      // erMREMarkingFig
      // 
      this.erMREMarkingFig.Height = 16;
      this.erMREMarkingFig.Name = "erMREMarkingFig";
      this.erMREMarkingFig.Properties.Caption = "Marking figure";
      this.erMREMarkingFig.Properties.FieldName = "MREMarkingFig";
      // 
      // erMREMarkingFigSize
      // 
      this.erMREMarkingFigSize.Height = 16;
      this.erMREMarkingFigSize.Name = "erMREMarkingFigSize";
      this.erMREMarkingFigSize.Properties.Caption = "Marking figure size";
      this.erMREMarkingFigSize.Properties.FieldName = "MREMarkingFigSize";
      // 
      // erMREElmntsNo
      // 
      this.erMREElmntsNo.Name = "erMREElmntsNo";
      this.erMREElmntsNo.Properties.Caption = "Same elemtnts no";
      this.erMREElmntsNo.Properties.FieldName = "MREElmntsNo";
      // 
      // erMRERotation
      // 
      this.erMRERotation.Name = "erMRERotation";
      this.erMRERotation.Properties.Caption = "Rotation";
      this.erMRERotation.Properties.FieldName = "MRERotation";
      // 
      // crNoOfBars
      // 
      this.crNoOfBars.ChildRows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.erMREBarsNo,
            this.erMRESpacing,
            this.erMREAllctnLen});
      this.crNoOfBars.Name = "crNoOfBars";
      this.crNoOfBars.Properties.Caption = "No of bars";
      // 
      // erMREBarsNo
      // 
      this.erMREBarsNo.Name = "erMREBarsNo";
      this.erMREBarsNo.Properties.Caption = "No of bars";
      this.erMREBarsNo.Properties.FieldName = "MREBarsNo";
      // 
      // erMRESpacing
      // 
      this.erMRESpacing.Name = "erMRESpacing";
      this.erMRESpacing.Properties.Caption = "Spacing";
      this.erMRESpacing.Properties.FieldName = "MRESpacing";
      // 
      // erMREAllctnLen
      // 
      this.erMREAllctnLen.Name = "erMREAllctnLen";
      this.erMREAllctnLen.Properties.Caption = "Allocation length";
      this.erMREAllctnLen.Properties.FieldName = "MREAllctnLen";
      // 
      // crQuantities
      // 
      this.crQuantities.ChildRows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.erMREWeight,
            this.erMRETotalBarsNo});
      this.crQuantities.Height = 17;
      this.crQuantities.Name = "crQuantities";
      this.crQuantities.Properties.Caption = "Quantities";
      // 
      // erMREWeight
      // 
      this.erMREWeight.Name = "erMREWeight";
      this.erMREWeight.OptionsRow.AllowFocus = false;
      this.erMREWeight.Properties.Caption = "Weight";
      this.erMREWeight.Properties.FieldName = "MREWeight";
      this.erMREWeight.Properties.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.erMREWeight.Properties.ReadOnly = false;
      // 
      // erMRETotalBarsNo
      // 
      this.erMRETotalBarsNo.Height = 16;
      this.erMRETotalBarsNo.Name = "erMRETotalBarsNo";
      this.erMRETotalBarsNo.OptionsRow.AllowFocus = false;
      this.erMRETotalBarsNo.Properties.Caption = "Total bars no";
      this.erMRETotalBarsNo.Properties.FieldName = "MRETotalBarsNo";
      this.erMRETotalBarsNo.Properties.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.erMRETotalBarsNo.Properties.ReadOnly = false;
      // 
      // RebarElmntCtrl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.pgcRebarElmnt);
      this.Controls.Add(this.peRebarElmnt);
      this.Controls.Add(this.pdcRebarElmnt);
      this.Controls.Add(this.barDockControlLeft);
      this.Controls.Add(this.barDockControlRight);
      this.Controls.Add(this.barDockControlBottom);
      this.Controls.Add(this.barDockControlTop);
      this.Name = "RebarElmntCtrl";
      this.Size = new System.Drawing.Size(420, 548);
      ((System.ComponentModel.ISupportInitialize)(this.bmRebarElmnt)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmAddElmnt)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.peRebarElmnt.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pgcRebarElmnt)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private DevExpress.XtraBars.BarManager bmRebarElmnt;
    private DevExpress.XtraBars.Bar bar1;
    private DevExpress.XtraBars.BarButtonItem bbiSetSideLengths;
    private DevExpress.XtraBars.BarButtonItem bbiLibShapeParams;
    private DevExpress.XtraBars.Bar bar2;
    private DevExpress.XtraBars.Bar bar3;
    private DevExpress.XtraBars.BarDockControl barDockControlTop;
    private DevExpress.XtraBars.BarDockControl barDockControlBottom;
    private DevExpress.XtraBars.BarDockControl barDockControlLeft;
    private DevExpress.XtraBars.BarDockControl barDockControlRight;
    private DevExpress.XtraBars.BarButtonItem bbiMeasureBar;
    private DevExpress.XtraBars.BarButtonItem bbiSelectBar;
    private DevExpress.XtraBars.BarButtonItem bbiShapeFromLibrary;
    private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
    private DevExpress.XtraBars.PopupMenu pmAddElmnt;
    private DevExpress.XtraBars.BarButtonItem bbiDockUndock;
    private DevExpress.XtraBars.BarButtonItem bbiReload;
    public DevExpress.XtraVerticalGrid.PropertyGridControl pgcRebarElmnt;
    private DevExpress.XtraVerticalGrid.Rows.CategoryRow crGeneral;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMRERebarTypeId;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMRECode;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMRELength;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMREVisibilityMode;
    private DevExpress.XtraVerticalGrid.Rows.PGridEditorRow erMREMarkingFig;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMREMarkingFigSize;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMREDescr;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMRERebarSizeCode;
    private DevExpress.XtraVerticalGrid.Rows.PGridEditorRow erMREElmntsNo;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMREWBSId;
    private DevExpress.XtraVerticalGrid.Rows.CategoryRow crNoOfBars;
    private DevExpress.XtraVerticalGrid.Rows.PGridEditorRow erMREBarsNo;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMRESpacing;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMREAllctnLen;
    private DevExpress.XtraVerticalGrid.Rows.CategoryRow crQuantities;
    private DevExpress.XtraVerticalGrid.Rows.PGridEditorRow erMREWeight;
    private DevExpress.XtraVerticalGrid.Rows.PGridEditorRow erMRETotalBarsNo;
    private DevExpress.XtraVerticalGrid.PropertyDescriptionControl pdcRebarElmnt;
    private DevExpress.XtraEditors.PictureEdit peRebarElmnt;
    private DevExpress.XtraVerticalGrid.Rows.EditorRow erMRERotation;
    private DevExpress.XtraVerticalGrid.Rows.CategoryRow crBarDetails;
    private DevExpress.XtraBars.BarButtonItem bbiLinkToLibFig;
  }
}
