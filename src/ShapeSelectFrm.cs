/*
 * Dialog for picking a library shape from those linked to one structural element. On load it
 * fetches the shape list and the element's shapes, marks each shape with InSE, and filters the
 * grid to marked shapes, optionally of a given side count. OK or a double-click selects the
 * focused row. When the None button is shown the choice alone closes the form; otherwise the
 * shape's parameters are first edited in a ShapeParamsFrm. None returns DialogResult.No, distinct
 * from Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Resources;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

using bririzoLib;
using bririzoLibrary;
using ILVSLib;
using HostServices;
using VectorDraw.Professional.vdObjects;

namespace quasaNex
{
    public class ShapeSelectFrm : LibShapesFrm
    {
        vdDocument m_vdDoc;

        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit riInSE;
        private DevExpress.XtraGrid.Columns.GridColumn gcInSE;
        private DevExpress.XtraGrid.Columns.GridColumn gcSidesNo;

        /// <summary>
        /// The None button's visibility doubles as the mode flag: when it is shown, selection skips
        /// parameter editing.
        /// </summary>
        bool m_SelectShapeOnly { get { return sbNone.Visible; } }

        ILibShape m_LibShape = null;
        IProjectDomainExt m_Proj = null;

        Guid m_seId = Guid.Empty;

        int m_SidesNo = 0;
        Guid m_RelatedShapeId = Guid.Empty;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The OK button's DialogResult is None, so a click does not close the form by itself;
        /// SelectShape sets the result. The InSE check box maps 1 to checked and 0 to unchecked.
        /// </summary>
        private void InitializeComponent()
        {
            this.riInSE = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcInSE = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcSidesNo = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.bmLibShapes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xgLibShapes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xgvLibShapes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riInSE)).BeginInit();
            this.SuspendLayout();
            // 
            // sbOK
            // 
            this.sbOK.DialogResult = System.Windows.Forms.DialogResult.None;
            this.sbOK.Click += new System.EventHandler(this.sbOK_Click);
            // 
            // xgLibShapes
            // 
            this.xgLibShapes.Location = new System.Drawing.Point(0, 29);
            this.xgLibShapes.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.riInSE});
            this.xgLibShapes.Size = new System.Drawing.Size(918, 478);
            // 
            // xgvLibShapes
            // 
            this.xgvLibShapes.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcInSE,
            this.gcSidesNo});
            this.xgvLibShapes.OptionsNavigation.AutoFocusNewRow = true;
            this.xgvLibShapes.OptionsView.ShowGroupPanel = false;
            this.xgvLibShapes.OptionsView.RowAutoHeight = true;
            this.xgvLibShapes.DoubleClick += new System.EventHandler(this.xgvLibShapes_DoubleClick);
            // 
            // sbNone
            // 
            this.sbNone.Click += new System.EventHandler(this.sbNone_Click);
            // 
            // ttcCommon
            // 
            this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
            this.ttcCommon.Appearance.Options.UseFont = true;
            // 
            // riInSE
            // 
            this.riInSE.AutoHeight = false;
            this.riInSE.Name = "riInSE";
            this.riInSE.ValueChecked = 1;
            this.riInSE.ValueUnchecked = 0;
            // 
            // gcInSE
            // 
            this.gcInSE.Caption = "In SE";
            this.gcInSE.ColumnEdit = this.riInSE;
            this.gcInSE.FieldName = "InSE";
            this.gcInSE.Name = "gcInSE";
            this.gcInSE.OptionsColumn.AllowEdit = false;
            this.gcInSE.OptionsColumn.AllowFocus = false;
            // 
            // gcSidesNo
            // 
            this.gcSidesNo.Caption = "SidesNo";
            this.gcSidesNo.FieldName = "ShpSidesNo";
            this.gcSidesNo.Name = "gcSidesNo";
            // 
            // ShapeSelectFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(918, 544);
            this.Name = "ShapeSelectFrm";
            this.Text = "ShapeSelectFrm";
            this.Load += new System.EventHandler(this.ShapeSelectFrm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.bmLibShapes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xgLibShapes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xgvLibShapes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riInSE)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ShapeSelectFrm()
        {
            InitializeComponent();
        }

        public ShapeSelectFrm(
            IProjectDomainExt proj,
            vdDocument doc,
            Guid seId,
            bool enableNone,
            int sidesNo,
            Guid relatedShapeId
            )
            : base(null, enableNone)
        {
            InitializeComponent();

            PrepareControls(bmLibShapes, null);

            m_Proj = proj;
            m_vdDoc = doc;

            m_seId = seId;

            m_SidesNo = sidesNo;
            m_RelatedShapeId = relatedShapeId;
        }

        protected override void Init(bool enableNone)
        {
            this.bmLibShapes.Bars["Tools"].Visible = false;

            sbNone.Visible = enableNone;
            sbCancel.Visible = true;
            sbOK.Visible = true;
            // With None hidden, OK is moved to None's position.
            if (!enableNone)
                sbOK.Location = new Point(sbNone.Location.X, sbNone.Location.Y);
        }

        private void ShapeSelectFrm_Load(object sender, EventArgs e)
        {
            DataSet ds = m_Proj.Services.LoadData(Guid.Empty, null, new DataItem[] { DataItem.ShpResource, 
                DataItem.ShapesInStrctrlElmnts }, new string[] { null, null }, new object[] { null, new 
                ShapesInStrctrlElmntsLoadParams() { SEId = m_seId } }, ObjectUseMode.ReadOnly, null);

            DataTable dtShapes = ds.Tables[0];
            // A shape gets 1 when the second table has a row with the same ShpId, else 0; the
            // filter below keeps only the 1s.
            dtShapes.Columns.Add(@"InSE", typeof(int));

            foreach (DataRow dr in dtShapes.Rows)
                dr[@"InSE"] = ds.Tables[1].Select(string.Format("ShpId = '{0}'", dr[@"ShpId"].ToString())).Length == 0 ? 0 : 1;

            ilUIUtils.AssignDataSource(xgLibShapes, dtShapes);
            // Example: m_SidesNo = 4 gives "[InSE] = 1 And [ShpSidesNo] = 4"; zero or a negative
            // count leaves only the InSE condition.
            xgvLibShapes.ActiveFilterString = @"[InSE] = 1" + (m_SidesNo > 0 ? string.Format(" And [ShpSidesNo] = {0}", m_SidesNo) : "");

            // Looks up the related shape id in the ShpId column, starting from row 0, and focuses
            // the row it finds.
            if (m_RelatedShapeId != Guid.Empty)
                xgvLibShapes.FocusedRowHandle = xgvLibShapes.LocateByValue(0, this.gcShpId, m_RelatedShapeId);
        }

        public ILibShape LibShape
        {
            get
            {
                // Built once from the focused row's ShpId and then cached, so later focus changes
                // do not replace it; stays null while no row is focused.
                if (m_LibShape == null)
                {
                    if (xgvLibShapes.FocusedRowHandle != GridControl.InvalidRowHandle)
                        m_LibShape = new LibShape(new Guid(xgvLibShapes.GetFocusedRowCellValue(this.gcShpId).ToString()));
                }

                return m_LibShape;
            }
        }

        private void SelectShape()
        {
            if (LibShape == null)
                return;

            if (m_SelectShapeOnly)
                DialogResult = DialogResult.OK;
            else
            {
                // Parameters are adjusted to the drawing's unit before they are shown. They are
                // written back to the shape only if the parameter dialog returns OK; any other
                // result closes this form with Cancel.
                LibShape.AdjustParamsValues(vdDocumentExt.DrngUnit(m_vdDoc, m_Proj));
                List<ilNameValue> vals = LibShape.GetParams();
                using (ShapeParamsFrm frm = new ShapeParamsFrm(Guid.Empty, vals, LibShape.GetImage()))
                {
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        LibShape.StoreParamValues(vals);
                        DialogResult = DialogResult.OK;
                    }
                    else
                        DialogResult = DialogResult.Cancel;
                }
            }
        }

        private void sbOK_Click(object sender, EventArgs e)
        {
            SelectShape();
        }

        private void xgvLibShapes_DoubleClick(object sender, EventArgs e)
        {
            SelectShape();
        }

        private void sbNone_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
