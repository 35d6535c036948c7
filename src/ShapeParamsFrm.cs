/*
 * Dialog that extends the name/value input form with a picture of the shape, shown in a panel
 * above the OK and Cancel buttons. The constructor with arguments passes the values to the base
 * form and shows the image zoomed, so it scales to the panel and keeps its proportions. The empty
 * constructor only builds the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using bririzoLib;
using ILVSLib;

namespace quasaNex
{
    public class ShapeParamsFrm : ilInputValuesFrm
    {
        private DevExpress.XtraEditors.PanelControl pcImage;
        private DevExpress.XtraEditors.PictureEdit peRebarElmnt;
        private System.ComponentModel.IContainer components = null;

        public ShapeParamsFrm()
        {
            InitializeComponent();
        }

        public ShapeParamsFrm(Guid operationId, List<ilNameValue> vals, Image img)
            : base(operationId, vals)
        {
            InitializeComponent();

            PrepareControls(null, null);

            peRebarElmnt.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;

            peRebarElmnt.Image = img;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pcImage = new DevExpress.XtraEditors.PanelControl();
            this.peRebarElmnt = new DevExpress.XtraEditors.PictureEdit();
            ((System.ComponentModel.ISupportInitialize)(this.gcInputValues)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcDialog)).BeginInit();
            this.pcDialog.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcImage)).BeginInit();
            this.pcImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.peRebarElmnt.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // gcInputValues
            // 
            this.gcInputValues.Cursor = System.Windows.Forms.Cursors.Default;
            this.gcInputValues.Size = new System.Drawing.Size(344, 317);
            // 
            // pcDialog
            // 
            this.pcDialog.Controls.Add(this.pcImage);
            this.pcDialog.Location = new System.Drawing.Point(0, 317);
            this.pcDialog.Size = new System.Drawing.Size(344, 133);
            this.pcDialog.Controls.SetChildIndex(this.btnOk, 0);
            this.pcDialog.Controls.SetChildIndex(this.btnCancel, 0);
            this.pcDialog.Controls.SetChildIndex(this.pcImage, 0);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(168, 98);
            this.btnOk.Size = new System.Drawing.Size(72, 23);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(246, 98);
            // 
            // ttcCommon
            // 
            this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
            this.ttcCommon.Appearance.Options.UseFont = true;
            // 
            // pcImage
            // 
            this.pcImage.Controls.Add(this.peRebarElmnt);
            this.pcImage.Dock = System.Windows.Forms.DockStyle.Top;
            this.pcImage.Location = new System.Drawing.Point(0, 0);
            this.pcImage.Name = "pcImage";
            this.pcImage.Size = new System.Drawing.Size(344, 82);
            this.pcImage.TabIndex = 6;
            // 
            // peRebarElmnt
            // 
            this.peRebarElmnt.Cursor = System.Windows.Forms.Cursors.Default;
            this.peRebarElmnt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.peRebarElmnt.Location = new System.Drawing.Point(2, 2);
            this.peRebarElmnt.Name = "peRebarElmnt";
            this.peRebarElmnt.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
            this.peRebarElmnt.Size = new System.Drawing.Size(340, 78);
            this.peRebarElmnt.TabIndex = 32;
            // 
            // ShapeParamsFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 450);
            this.Name = "ShapeParamsFrm";
            this.Text = "ShapeParamsFrm";
            ((System.ComponentModel.ISupportInitialize)(this.gcInputValues)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcDialog)).EndInit();
            this.pcDialog.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pcImage)).EndInit();
            this.pcImage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.peRebarElmnt.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
