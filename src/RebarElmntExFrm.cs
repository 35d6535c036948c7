/*
 * Tool window that hosts a RebarElmntCtrl bound to a measurements rebar tree control and keeps its
 * edits and layout saved. The control is saved when the window is hidden, and also on closing if
 * it is still visible. The layout is stored under the "Extraxion" key on closing and read back on
 * load. The form registers for notifications in its constructor. On module-switch messages for its
 * own project, it hides itself when the measurements module is left and shows itself again when
 * that module returns, with m_WasVisible carrying that state between the two messages.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using bririzoLib;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using bririzoMsrmntsRebars;

namespace quasaNex
{
    public class RebarElmntExFrm : ilForm, INotificationClient
    {
        MsrmntsRebarsTreeCtrl m_MsrmntsRebarsTreeCtrl;

        /// <summary>
        /// Win32 class-style bit OR'd in by CreateParams; with it set, Windows disables the
        /// window's close button.
        /// </summary>
        private const int CP_NOCLOSE_BUTTON = 0x200;


        public Guid NtfctnClientId
        {
            get { return Guid.Empty; }
        }
        /// <summary>
        /// Uses the tree control's project id as this client's notification group id.
        /// </summary>
        public Guid NtfctnGroupId
        {
            get { return m_MsrmntsRebarsTreeCtrl.Proj.ProjGID; }
        }
        public NotificationClientClass NtfctnClass
        {
            get { return NotificationClientClass.eCLWhatsHappening; }
        }

        RebarElmntCtrl m_RebarElmntCtrl = null;
        public RebarElmntCtrl RebarElmntCtrl
        {
            get { return m_RebarElmntCtrl; }
        }

        /// <summary>
        /// Set only when a module-hiding message hides the form, so the module-shown message
        /// reopens only a window that was open before the switch.
        /// </summary>
        bool m_WasVisible = false;

        private System.ComponentModel.IContainer components = null;

        public RebarElmntExFrm(Guid operationId, MsrmntsRebarsTreeCtrl msrmntsRebarsTreeCtrl)
            : base(operationId)
        {
            InitializeComponent();

            m_MsrmntsRebarsTreeCtrl = msrmntsRebarsTreeCtrl;
            m_RebarElmntCtrl = new RebarElmntCtrl(msrmntsRebarsTreeCtrl, false);
            Controls.Add(m_RebarElmntCtrl);
            m_RebarElmntCtrl.Dock = DockStyle.Fill;

            FormClosing += RebarElmntExFrm_FormClosing;

            NotificationsManager.AddNotificationClient(this);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;

                cp.ClassStyle = (cp.ClassStyle | CP_NOCLOSE_BUTTON);

                return cp;
            }
        }

        void RebarElmntExFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the form is already hidden, VisibleChanged has saved the control, so saving
            // here only while visible avoids a second save.
            if (m_RebarElmntCtrl != null && Visible)
                m_RebarElmntCtrl.Save(false);

            ilLIB.SaveControlLayout(this, "Extraxion", null);
        }

        void RebarElmntExFrm_VisibleChanged(object sender, EventArgs e)
        {
            if (m_RebarElmntCtrl != null && !Visible)
                m_RebarElmntCtrl.Save(false);
        }

        void RebarElmntExFrm_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_RebarElmntCtrl.SetRebarElmntView();
            m_MsrmntsRebarsTreeCtrl.ClearRebarElmntExFrm();
        }

        private void RebarElmntExFrm_Load(object sender, EventArgs e)
        {
            // Reads the layout from the same key FormClosing saves under; the minimum size,
            // taskbar flag and border style are applied after it.
            ilLIB.RestoreControlLayout(this, "Extraxion");

            PrepareControls(null, null);

            this.MinimumSize = new Size(300, 300);
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
        }

        #region INotificationClient implementation
        public bool HandleNotification(INotificationMessage message)
        {
            if (message is ProjectViewNotificationMessage)
            {
                ProjectViewNotificationMessage pvnm = message as ProjectViewNotificationMessage;
                if (pvnm.ProjId == m_MsrmntsRebarsTreeCtrl.Proj.ProjGID)
                {
                    switch (pvnm.Code)
                    {
                        // Leaving the measurements module hides a visible window; hiding fires
                        // VisibleChanged, which saves the control before m_WasVisible is set.
                        case ProjectViewNotificationCode.eWPVnpcModulesHiding:
                            if ((pvnm.Data as pncModulesInfo).PrevModule == Activatar.lncModules.ncmMeasurements.ToString() && m_MsrmntsRebarsTreeCtrl.RebarElmntExFrm.Visible)
                            {
                                Hide();
                                m_WasVisible = true;
                            }
                            break;
                        case ProjectViewNotificationCode.eWPVnpcModulesShown:
                            // Reshown with the main form as owner only if the hiding case above
                            // set m_WasVisible, which is then cleared.
                            if ((pvnm.Data as pncModulesInfo).CurrentModule == Activatar.lncModules.ncmMeasurements.ToString() && m_WasVisible)
                            {
                                Show(ilLIB.MainForm);
                                m_WasVisible = false;
                            }
                            break;
                    }
                }
            }

            // Returns true for every message, whether or not it matched a case.
            return true;
        }
        #endregion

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
            this.SuspendLayout();
            // 
            // ttcCommon
            // 
            this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
            this.ttcCommon.Appearance.Options.UseFont = true;
            // 
            // RebarElmntExFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(364, 490);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "RebarElmntExFrm";
            this.Text = "RebarElmntExFrm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RebarElmntExFrm_FormClosed);
            this.Load += new System.EventHandler(this.RebarElmntExFrm_Load);
            this.VisibleChanged += new System.EventHandler(this.RebarElmntExFrm_VisibleChanged);
            this.ResumeLayout(false);
        }
    }
}
