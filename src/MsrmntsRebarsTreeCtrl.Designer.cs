using DevExpress.XtraBars;

namespace quasaNex
{
	partial class MsrmntsRebarsTreeCtrl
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

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tlcDescr = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.tlcNodeType = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.tlcId = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.tlcParentId = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.tlcVisible = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.tlcClr = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.tlcValue = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.xtcRebarsTree = new DevExpress.XtraTab.XtraTabControl();
			this.xtpStrctrlElmnt = new DevExpress.XtraTab.XtraTabPage();
			this.pgcStrctrlElmnt = new DevExpress.XtraVerticalGrid.PropertyGridControl();
			this.repositoryItemColorEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemColorEdit();
			this.categoryRow1 = new DevExpress.XtraVerticalGrid.Rows.CategoryRow();
			this.erDescr = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
			this.erColor = new DevExpress.XtraVerticalGrid.Rows.PGridEditorRow();
			this.xtpDrawing = new DevExpress.XtraTab.XtraTabPage();
			this.pgcDrawing = new DevExpress.XtraVerticalGrid.PropertyGridControl();
			this.repositoryItemColorEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemColorEdit();
			this.crDrawing = new DevExpress.XtraVerticalGrid.Rows.CategoryRow();
			this.erDrawingTitle = new DevExpress.XtraVerticalGrid.Rows.EditorRow();
			this.xtpSheet = new DevExpress.XtraTab.XtraTabPage();
			this.pgcSheet = new DevExpress.XtraVerticalGrid.PropertyGridControl();
			this.repositoryItemColorEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemColorEdit();
			this.crSheet = new DevExpress.XtraVerticalGrid.Rows.CategoryRow();
			this.erSheetTitle = new DevExpress.XtraVerticalGrid.Rows.PGridEditorRow();
			this.xtpRebarElmnt = new DevExpress.XtraTab.XtraTabPage();
			this.ppRebarsSE = new DevExpress.XtraBars.PopupMenu(this.components);
			this.tlcCode = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.ppRebarsSubSE = new DevExpress.XtraBars.PopupMenu(this.components);
			this.tlcPos = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.tlcSheetId = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			((System.ComponentModel.ISupportInitialize)(this.tlMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.riColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.riVisible)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sccMainTree)).BeginInit();
			this.sccMainTree.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.bmMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ppMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.xtcRebarsTree)).BeginInit();
			this.xtcRebarsTree.SuspendLayout();
			this.xtpStrctrlElmnt.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pgcStrctrlElmnt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemColorEdit1)).BeginInit();
			this.xtpDrawing.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pgcDrawing)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemColorEdit2)).BeginInit();
			this.xtpSheet.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pgcSheet)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemColorEdit3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ppRebarsSE)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ppRebarsSubSE)).BeginInit();
			this.SuspendLayout();
			// 
			// tlMain
			// 
			this.tlMain.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.tlcDescr,
            this.tlcCode,
            this.tlcNodeType,
            this.tlcId,
            this.tlcParentId,
            this.tlcVisible,
            this.tlcClr,
            this.tlcValue,
            this.tlcPos,
            this.tlcSheetId});
			this.tlMain.Cursor = System.Windows.Forms.Cursors.Default;
			this.tlMain.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tlMain.Size = new System.Drawing.Size(420, 322);
			this.tlMain.TreeLevelWidth = 12;
			// 
			// riColor
			// 
			this.riColor.StoreColorAsInteger = true;
			// 
			// riVisible
			// 
			this.riVisible.ValueChecked = 1;
			this.riVisible.ValueUnchecked = 0;
			// 
			// sccMainTree
			// 
			this.sccMainTree.Location = new System.Drawing.Point(0, 29);
			this.sccMainTree.Panel2.Controls.Add(this.xtcRebarsTree);
			this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Panel1;
			this.sccMainTree.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.sccMainTree.Size = new System.Drawing.Size(420, 322);
			this.sccMainTree.SplitterPosition = 191;
			// 
			// bmMain
			// 
			this.bmMain.AllowCustomization = false;
			this.bmMain.AllowMoveBarOnToolbar = false;
			this.bmMain.AllowQuickCustomization = false;
			this.bmMain.AllowShowToolbarsPopup = false;
			this.bmMain.ToolTipController = this.ttcCommon;
			// 
			// bar1
			// 
			this.bar1.OptionsBar.AllowQuickCustomization = false;
			this.bar1.OptionsBar.DisableCustomization = true;
			this.bar1.OptionsBar.DrawBorder = false;
			this.bar1.OptionsBar.DrawDragBorder = false;
			this.bar1.OptionsBar.RotateWhenVertical = false;
			this.bar1.OptionsBar.UseWholeRow = true;
			// 
			// ttcCommon
			// 
			this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
			this.ttcCommon.Appearance.Options.UseFont = true;
			// 
			// tlcDescr
			// 
			this.tlcDescr.Caption = "Descr";
			this.tlcDescr.FieldName = "Descr";
			this.tlcDescr.Name = "tlcDescr";
			this.tlcDescr.Visible = true;
			this.tlcDescr.VisibleIndex = 0;
			// 
			// tlcNodeType
			// 
			this.tlcNodeType.Caption = "NodeType";
			this.tlcNodeType.FieldName = "NodeType";
			this.tlcNodeType.Name = "tlcNodeType";
			// 
			// tlcId
			// 
			this.tlcId.Caption = "Id";
			this.tlcId.FieldName = "Id";
			this.tlcId.Name = "tlcId";
			// 
			// tlcParentId
			// 
			this.tlcParentId.Caption = "ParentId";
			this.tlcParentId.FieldName = "ParentId";
			this.tlcParentId.Name = "tlcParentId";
			// 
			// tlcVisible
			// 
			this.tlcVisible.Caption = "Visible";
			this.tlcVisible.ColumnEdit = this.riVisible;
			this.tlcVisible.FieldName = "Visible";
			this.tlcVisible.Name = "tlcVisible";
			this.tlcVisible.Visible = true;
			this.tlcVisible.VisibleIndex = 2;
			// 
			// tlcClr
			// 
			this.tlcClr.Caption = "Color";
			this.tlcClr.ColumnEdit = this.riColor;
			this.tlcClr.FieldName = "Clr";
			this.tlcClr.Name = "tlcClr";
			this.tlcClr.Visible = true;
			this.tlcClr.VisibleIndex = 3;
			// 
			// tlcValue
			// 
			this.tlcValue.Caption = "Value";
			this.tlcValue.FieldName = "Value";
			this.tlcValue.Name = "tlcValue";
			this.tlcValue.Visible = true;
			this.tlcValue.VisibleIndex = 4;
			// 
			// xtcRebarsTree
			// 
			this.xtcRebarsTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xtcRebarsTree.Location = new System.Drawing.Point(0, 0);
			this.xtcRebarsTree.Name = "xtcRebarsTree";
			this.xtcRebarsTree.SelectedTabPage = this.xtpStrctrlElmnt;
			this.xtcRebarsTree.Size = new System.Drawing.Size(0, 0);
			this.xtcRebarsTree.TabIndex = 0;
			this.xtcRebarsTree.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtpStrctrlElmnt,
            this.xtpDrawing,
            this.xtpSheet,
            this.xtpRebarElmnt});
			// 
			// xtpStrctrlElmnt
			// 
			this.xtpStrctrlElmnt.Controls.Add(this.pgcStrctrlElmnt);
			this.xtpStrctrlElmnt.Name = "xtpStrctrlElmnt";
			this.xtpStrctrlElmnt.Size = new System.Drawing.Size(414, 294);
			this.xtpStrctrlElmnt.Text = "Structural element";
			// 
			// pgcStrctrlElmnt
			// 
			this.pgcStrctrlElmnt.Cursor = System.Windows.Forms.Cursors.SizeNS;
			this.pgcStrctrlElmnt.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pgcStrctrlElmnt.Location = new System.Drawing.Point(0, 0);
			this.pgcStrctrlElmnt.Name = "pgcStrctrlElmnt";
			this.pgcStrctrlElmnt.OptionsBehavior.PropertySort = DevExpress.XtraVerticalGrid.PropertySort.NoSort;
			this.pgcStrctrlElmnt.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemColorEdit1});
			this.pgcStrctrlElmnt.Rows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.categoryRow1});
			this.pgcStrctrlElmnt.Size = new System.Drawing.Size(414, 294);
			this.pgcStrctrlElmnt.TabIndex = 26;
			// 
			// repositoryItemColorEdit1
			// 
			this.repositoryItemColorEdit1.AutoHeight = false;
			this.repositoryItemColorEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemColorEdit1.ColorAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.repositoryItemColorEdit1.Name = "repositoryItemColorEdit1";
			this.repositoryItemColorEdit1.StoreColorAsInteger = true;
			// 
			// categoryRow1
			// 
			this.categoryRow1.ChildRows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.erDescr,
            this.erColor});
			this.categoryRow1.Name = "categoryRow1";
			this.categoryRow1.Properties.Caption = "General";
			// 
			// erDescr
			// 
			this.erDescr.Height = 15;
			this.erDescr.Name = "erDescr";
			this.erDescr.Properties.Caption = "Description";
			this.erDescr.Properties.FieldName = "Descr";
			// 
			// erColor
			// 
			this.erColor.Height = 18;
			this.erColor.Name = "erColor";
			this.erColor.Properties.Caption = "Color";
			this.erColor.Properties.FieldName = "Clr";
			this.erColor.Properties.RowEdit = this.repositoryItemColorEdit1;
			// 
			// xtpDrawing
			// 
			this.xtpDrawing.Controls.Add(this.pgcDrawing);
			this.xtpDrawing.Name = "xtpDrawing";
			this.xtpDrawing.Size = new System.Drawing.Size(0, 0);
			this.xtpDrawing.Text = "Drawing";
			// 
			// pgcDrawing
			// 
			this.pgcDrawing.Cursor = System.Windows.Forms.Cursors.SizeNS;
			this.pgcDrawing.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pgcDrawing.Location = new System.Drawing.Point(0, 0);
			this.pgcDrawing.Name = "pgcDrawing";
			this.pgcDrawing.OptionsBehavior.PropertySort = DevExpress.XtraVerticalGrid.PropertySort.NoSort;
			this.pgcDrawing.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemColorEdit2});
			this.pgcDrawing.Rows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.crDrawing});
			this.pgcDrawing.Size = new System.Drawing.Size(0, 0);
			this.pgcDrawing.TabIndex = 27;
			// 
			// repositoryItemColorEdit2
			// 
			this.repositoryItemColorEdit2.AutoHeight = false;
			this.repositoryItemColorEdit2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemColorEdit2.Name = "repositoryItemColorEdit2";
			this.repositoryItemColorEdit2.StoreColorAsInteger = true;
			// 
			// crDrawing
			// 
			this.crDrawing.ChildRows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.erDrawingTitle});
			this.crDrawing.Name = "crDrawing";
			this.crDrawing.Properties.Caption = "General";
			// 
			// erDrawingTitle
			// 
			this.erDrawingTitle.Height = 15;
			this.erDrawingTitle.Name = "erDrawingTitle";
			this.erDrawingTitle.Properties.Caption = "Title";
			this.erDrawingTitle.Properties.FieldName = "Descr";
			// 
			// xtpSheet
			// 
			this.xtpSheet.Controls.Add(this.pgcSheet);
			this.xtpSheet.Name = "xtpSheet";
			this.xtpSheet.Size = new System.Drawing.Size(0, 0);
			this.xtpSheet.Text = "Sheet";
			// 
			// pgcSheet
			// 
			this.pgcSheet.Cursor = System.Windows.Forms.Cursors.SizeNS;
			this.pgcSheet.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pgcSheet.Location = new System.Drawing.Point(0, 0);
			this.pgcSheet.Name = "pgcSheet";
			this.pgcSheet.OptionsBehavior.PropertySort = DevExpress.XtraVerticalGrid.PropertySort.NoSort;
			this.pgcSheet.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemColorEdit3});
			this.pgcSheet.Rows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.crSheet});
			this.pgcSheet.Size = new System.Drawing.Size(0, 0);
			this.pgcSheet.TabIndex = 28;
			// 
			// repositoryItemColorEdit3
			// 
			this.repositoryItemColorEdit3.AutoHeight = false;
			this.repositoryItemColorEdit3.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemColorEdit3.Name = "repositoryItemColorEdit3";
			this.repositoryItemColorEdit3.StoreColorAsInteger = true;
			// 
			// crSheet
			// 
			this.crSheet.ChildRows.AddRange(new DevExpress.XtraVerticalGrid.Rows.BaseRow[] {
            this.erSheetTitle});
			this.crSheet.Name = "crSheet";
			this.crSheet.Properties.Caption = "General";
			// 
			// erSheetTitle
			// 
			this.erSheetTitle.Height = 16;
			this.erSheetTitle.Name = "erSheetTitle";
			this.erSheetTitle.Properties.Caption = "Sheet title";
			this.erSheetTitle.Properties.FieldName = "Descr";
			// 
			// xtpRebarElmnt
			// 
			this.xtpRebarElmnt.Name = "xtpRebarElmnt";
			this.xtpRebarElmnt.Size = new System.Drawing.Size(0, 0);
			this.xtpRebarElmnt.Text = "Rebar element";
			this.xtpRebarElmnt.VisibleChanged += new System.EventHandler(this.xtpRebarElmnt_VisibleChanged);
			// 
			// ppRebarsSE
			// 
			this.ppRebarsSE.Name = "ppRebarsSE";
			// 
			// tlcCode
			// 
			this.tlcCode.Caption = "Code";
			this.tlcCode.FieldName = "Code";
			this.tlcCode.Name = "tlcCode";
			this.tlcCode.Visible = true;
			this.tlcCode.VisibleIndex = 1;
			// 
			// ppRebarsSubSE
			// 
			this.ppRebarsSubSE.Name = "ppRebarsSubSE";
			// 
			// tlcPos
			// 
			this.tlcPos.Caption = "Pos";
			this.tlcPos.FieldName = "Pos";
			this.tlcPos.Name = "tlcPos";
			// 
			// tlcSheetId
			// 
			this.tlcSheetId.Caption = "SheetId";
			this.tlcSheetId.FieldName = "SheetId";
			this.tlcSheetId.Name = "tlcSheetId";
			// 
			// MsrmntsRebarsTreeCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "MsrmntsRebarsTreeCtrl";
			this.RsrcAuxContainers = "BririzoMainFrm";
			this.Size = new System.Drawing.Size(420, 351);
			((System.ComponentModel.ISupportInitialize)(this.tlMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.riColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.riVisible)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sccMainTree)).EndInit();
			this.sccMainTree.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.bmMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ppMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.xtcRebarsTree)).EndInit();
			this.xtcRebarsTree.ResumeLayout(false);
			this.xtpStrctrlElmnt.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pgcStrctrlElmnt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemColorEdit1)).EndInit();
			this.xtpDrawing.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pgcDrawing)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemColorEdit2)).EndInit();
			this.xtpSheet.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pgcSheet)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemColorEdit3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ppRebarsSE)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ppRebarsSubSE)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcDescr;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcNodeType;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcId;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcParentId;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcVisible;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcClr;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcValue;
		private DevExpress.XtraTab.XtraTabControl xtcRebarsTree;
		private DevExpress.XtraTab.XtraTabPage xtpStrctrlElmnt;
		private DevExpress.XtraTab.XtraTabPage xtpDrawing;
		private DevExpress.XtraTab.XtraTabPage xtpSheet;
		private DevExpress.XtraVerticalGrid.PropertyGridControl pgcStrctrlElmnt;
		private DevExpress.XtraEditors.Repository.RepositoryItemColorEdit repositoryItemColorEdit1;
		private DevExpress.XtraVerticalGrid.Rows.CategoryRow categoryRow1;
		private DevExpress.XtraVerticalGrid.Rows.EditorRow erDescr;
		private DevExpress.XtraVerticalGrid.Rows.PGridEditorRow erColor;
		private DevExpress.XtraVerticalGrid.PropertyGridControl pgcDrawing;
		private DevExpress.XtraEditors.Repository.RepositoryItemColorEdit repositoryItemColorEdit2;
		private DevExpress.XtraVerticalGrid.Rows.CategoryRow crDrawing;
		private DevExpress.XtraVerticalGrid.Rows.EditorRow erDrawingTitle;
		private DevExpress.XtraVerticalGrid.PropertyGridControl pgcSheet;
		private DevExpress.XtraEditors.Repository.RepositoryItemColorEdit repositoryItemColorEdit3;
		private DevExpress.XtraVerticalGrid.Rows.CategoryRow crSheet;
		private DevExpress.XtraVerticalGrid.Rows.PGridEditorRow erSheetTitle;
		public DevExpress.XtraBars.PopupMenu ppRebarsSE;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcCode;
		public DevExpress.XtraBars.PopupMenu ppRebarsSubSE;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcPos;
		private DevExpress.XtraTreeList.Columns.TreeListColumn tlcSheetId;
		private DevExpress.XtraTab.XtraTabPage xtpRebarElmnt;
		
	}
}
