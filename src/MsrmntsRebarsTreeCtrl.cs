/*
 * Presents the project's rebar measurements as a DevExpress tree bound to the rebars tree's
 * Nodes4View list. The nodes are folders (0), drawings (1), sheets (2), structural elements (3)
 * and rebar elements (4). When a node gets focus, DoFocusedNode picks the property tab for it, or
 * loads a rebar element into the shared global rebar element, which both the docked RebarElmntCtrl
 * and the floating RebarElmntExFrm edit. Toolbar and popup commands built in AddButtons go through
 * bb_ItemClick, which usually opens the node's sheet with GoToSheet and then acts through the
 * current operation mode or document control. Project notifications keep node visibility, focus
 * and saving in step with the drawing side. The flags m_SkipFocusingNode, m_SavingProject,
 * m_Loading and m_SettingMeasurementVisibility stop these paths from re-entering each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Activatar;
using Licensing;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using VDK = VectorDraw.Professional.vdCollections;
using VDPrm = VectorDraw.Professional.vdPrimaries;
using DevExpress.Utils;
using DevExpress.Data.Extensions;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraVerticalGrid.Rows;
using bririzoDrawings;
using bririzoMsrmntsBase;
using bririzoMsrmntsBaseUI;
using bririzoMsrmntsRebars;
using bririzoLib;
using bririzoLib.bririzoServices;
using Extensions;

namespace quasaNex
{
	public partial class MsrmntsRebarsTreeCtrl : Base2dTreeCtrl
	{
	#region Fields
		/// <summary>
		/// Offset that separates the two buttons made for each library structural element. Ids 101,
		/// 102… add a top-level element, and 1101, 1102… add a sub-element. AddStrcrlElmnt tells
		/// them apart with id &gt; 1000.
		/// </summary>
		private const int m_SubSECntrBase = 1000;
		/// <summary>
		/// Set while SaveProject runs, so that a nested call returns at once instead of saving
		/// again.
		/// </summary>
		private bool m_SavingProject = false;
		/// <summary>
		/// SetupTree can run more than once, and this flag keeps its event handlers from being
		/// attached twice.
		/// </summary>
		private bool m_EventRegistered = false;
		/// <summary>
		/// Image list indexes filled by SetupImages and read by SetNodeImage. They stay -1 until
		/// loaded, or if the image key is missing.
		/// </summary>
		private int m_FolderImageId = -1;
		private int m_DrawingImageId = -1;
		private int m_SheetImageId = -1;
		private int m_StructuralElementImageId = -1;
		private int m_ElementImageId = -1;
		/// <summary>
		/// Records whether the user had the floating rebar form open. DoFocusedNode reopens it for
		/// the next rebar node, and HideRebarElmntExFrm(false) hides the form without changing this
		/// flag.
		/// </summary>
		private bool m_RebarElmntExFrm_WasOpen = false;
		/// <summary>
		/// Docked editor placed on the xtpRebarElmnt tab by Init. It is null when the parameterless
		/// constructor was used.
		/// </summary>
		private RebarElmntCtrl m_RebarElmntCtrl = null;
		/// <summary>
		/// Backing field for RebarElmntExFrm. ClearRebarElmntExFrm sets it back to null so that the
		/// next access builds a new form.
		/// </summary>
		private RebarElmntExFrm m_RebarElmntExFrm = null;
	#endregion
	
	#region Properties
		/// <summary>
		/// Looked up from the project's rebars module on every access, so it always follows the
		/// current Proj.
		/// </summary>
		private GlobalRebarElmnt m_GlblRbr
		{
			get { return (Proj.GetProjectModule(lncModules.MsrmntRebars) as ProjectModuleRebars).GlblRbr; }
		}
		/// <summary>
		/// The single rebar element that both editors show. LoadRebarElmnt replaces its contents.
		/// </summary>
		private RebarElmnt m_GlblRbrElmnt
		{
			get { return m_GlblRbr.RbrElmnt; }
		}
		/// <summary>
		/// Null when the active module is not a 2D measurement UI. SetButtons returns early in that
		/// case.
		/// </summary>
		private IProjectModuleMsrmnts2dUI m_ActiveModule
		{
			get { return ProjUI.ActiveModule as IProjectModuleMsrmnts2dUI; }
		}
		public bool RebarElmntExFrm_WasOpen
		{
			get { return m_RebarElmntExFrm_WasOpen; }
		}
		/// <summary>
		/// Creates the floating form on first use, owned by this control and the current
		/// OperationId.
		/// </summary>
		public RebarElmntExFrm RebarElmntExFrm
		{
			get { return m_RebarElmntExFrm ?? (m_RebarElmntExFrm = new RebarElmntExFrm(OperationId, this)); }
		}
	#endregion

	#region Base overrides
		/// <summary>
		/// Layout key made of the common prefix followed by the Rebars panel name.
		/// </summary>
		protected override string CtrlAuxName
		{
			get { return ilStandardLIB.CtrlAuxNamePrefix + ProjectPanel.Rebars.ToString(); }
		}
		protected override string LayoutVersion
		{
			get { return "2BE719CC-D754-4060-84E1-FBBDACD12378"; }
		}
	#endregion

	#region Construction/Destruction
		/// <summary>
		/// Builds only the designer components. Init does not run, so m_RebarElmntCtrl stays null,
		/// and the members that use it need the projUI constructor.
		/// </summary>
		public MsrmntsRebarsTreeCtrl()
		{
			InitializeComponent();
		}

		public MsrmntsRebarsTreeCtrl(IProjectUI projUI) : base(projUI)
		{
			InitializeComponent();
			Init();
		}

		/// <summary>
		/// Starts with every tab page hidden, so nothing shows until DoFocusedNode chooses a page.
		/// The three property grids are read-only, the rebar tab hosts a new RebarElmntCtrl, and
		/// only the tree panel of the splitter is shown.
		/// </summary>
		private void Init()
		{
			this.xtcRebarsTree.Visible = true;
			for (int i = 0; i < xtcRebarsTree.TabPages.Count; i++) xtcRebarsTree.TabPages[i].PageVisible = false;

			this.pgcStrctrlElmnt.OptionsBehavior.Editable = false;
			this.pgcDrawing.OptionsBehavior.Editable = false;
			this.pgcSheet.OptionsBehavior.Editable = false;
			
			// The second argument is passed as true, and the control fills the whole rebar tab.
			m_RebarElmntCtrl = new RebarElmntCtrl(this, true);
			this.xtpRebarElmnt.Controls.Add(m_RebarElmntCtrl);
			m_RebarElmntCtrl.Dock = DockStyle.Fill;
			this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Panel1;
		}
	#endregion

	#region Misc
		/// <summary>
		/// Switches the rebar editor between floating and docked. If the form is visible, it is
		/// hidden with WasOpen stored as false, and the docked tab is shown beside the tree.
		/// Otherwise ShowRebarElmntExFrm is tried and the tab is hidden. That method shows the form
		/// only when a rebar node (type 4) is focused.
		/// </summary>
		public void SetRebarElmntView()
		{
			if (RebarElmntExFrm.Visible)
			{
				HideRebarElmntExFrm(true, false);
				this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Both;
				this.xtpRebarElmnt.PageVisible = true;
			}
			else
			{
				ShowRebarElmntExFrm();
				this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Panel1;
				this.xtpRebarElmnt.PageVisible = false;
			}
		}
		/// <summary>
		/// The Visible checkbox can take focus only on a structural element (type 3) whose SheetId
		/// equals the GID of the sheet open in CurDocCtrl. Every other node, or the case with no
		/// open sheet, turns it off.
		/// </summary>
		protected override void SetVisibilityColumnFocus(TreeListNode node)
		{
			if(node != null) tlcVisible.OptionsColumn.AllowFocus = ilLIB.ToInt(node.GetValue(this.tlcNodeType), -1) == 3 &&
				CurDocCtrl != null && node.GetValue(this.tlcSheetId).ToString() == CurDocCtrl.SheetGID;
		}
		/// <summary>
		/// Applied to both editors together, because they edit the same element. ExecOnDrng locks
		/// them for the length of a drawing operation.
		/// </summary>
		private void EnableRebarElmnt(bool enable)
		{
			this.m_RebarElmntCtrl.pgcRebarElmnt.Enabled = enable;
			this.RebarElmntExFrm.RebarElmntCtrl.pgcRebarElmnt.Enabled = enable;
		}
		/// <summary>
		/// Commits any value still being typed in either grid into the shared element before
		/// drawing uses it.
		/// </summary>
		private void PostEditor()
		{
			this.m_RebarElmntCtrl.pgcRebarElmnt.PostEditor();
			this.RebarElmntExFrm.RebarElmntCtrl.pgcRebarElmnt.PostEditor();
		}
		private void UpdateRebarElmntsCtrl()
		{
			this.m_RebarElmntCtrl.SetRebarElmnt(this.m_GlblRbrElmnt);
			this.RebarElmntExFrm.RebarElmntCtrl.SetRebarElmnt(this.m_GlblRbrElmnt);
		}
		/// <summary>
		/// Loads rebar element reId of measurement msrmntId into the global holder, against the
		/// active module's document, passing saveExisitng through. It then points both editors at
		/// the result. It needs m_ActiveModule to be non-null.
		/// </summary>
		public void LoadRebarElmnt(Guid msrmntId, Guid reId, Boolean saveExisitng)
		{
			this.m_GlblRbr.Load(OperationId, Proj, msrmntId, reId, this.m_ActiveModule.CurDoc, false, saveExisitng);
			UpdateRebarElmntsCtrl();
		}
		private void tlMain_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
		{
			DoFocusedNode(e.Node);
		}
		/// <summary>
		/// With storeState true, isVisible is written into m_RebarElmntExFrm_WasOpen. With
		/// storeState false, the flag is left alone. The ClosePanel notification uses (false,
		/// true), so the form is hidden but still counts as wanted.
		/// </summary>
		private void HideRebarElmntExFrm(bool storeState, bool isVisible = true)
		{
			if (storeState) m_RebarElmntExFrm_WasOpen = isVisible;
			if (RebarElmntExFrm.Visible) RebarElmntExFrm.Hide();
		}
		/// <summary>
		/// Shows the floating form only when a main form exists and the focused node resolves in
		/// Nodes4View to a rebar element (type 4). The main form is then activated again, so
		/// keyboard focus returns to the main window after the owned form appears.
		/// </summary>
		private void ShowRebarElmntExFrm()
		{
			if (ilLIB.MainForm == null) return;
			if (this.tlMain.FocusedNode == null) return;

			// The Id column holds GUID text, and it is parsed back to look the node up in the view
			// list.
			Guid id = new Guid(this.tlMain.FocusedNode.GetValue(tlcId).ToString());
			int iElmnt = MsrmntsRebarsIntfc.RebarsTree(Proj).Nodes4View.FindIndex(s => s.Id == id);
			if (iElmnt < 0) return;
			bririzoMsrmntsRebars.MsrmntRebarsTreeNode node = MsrmntsRebarsIntfc.RebarsTree(Proj).Nodes4View[iElmnt];
			if (node.NodeType != 4) return;
			m_RebarElmntExFrm_WasOpen = true;
			if (!RebarElmntExFrm.Visible)
			{
				RebarElmntExFrm.Show(ilLIB.MainForm);
				ilLIB.MainForm.Activate();
			}
		}
		/// <summary>
		/// Central reaction to a focus change, skipped while m_SkipFocusingNode is set. A null node
		/// hides the tab control. Otherwise the whole switch runs between BeginUpdate and
		/// EndUpdate, so the early returns still end the update.
		/// </summary>
		private void DoFocusedNode(TreeListNode node)
		{
			if (m_SkipFocusingNode) return;
			if (node == null) xtcRebarsTree.Visible = false;
			else
			{
				SetVisibilityColumnFocus(node);

				try
				{
					this.xtcRebarsTree.BeginUpdate();
					this.xtcRebarsTree.Visible = true;
					XtraTabPage tp = null;
					XtraTabPage tpOld = this.xtcRebarsTree.SelectedTabPage;
					Guid id = new Guid(node.GetValue(this.tlcId).ToString());
					// Root nodes have no parent row, so they get Guid.Empty. A rebar node in that
					// position then leaves through the case 4 check below.
					Guid parentId = node.ParentNode != null ? new Guid(node.GetValue(this.tlcParentId).ToString()) : Guid.Empty;
					// Leaving the rebar tab saves first, so edits in the rebar editor are stored
					// before another element is loaded over them.
					if (tpOld == this.xtpRebarElmnt) SaveProject();
					int iElmnt = MsrmntsRebarsIntfc.RebarsTree(Proj).Nodes4View.FindIndex(s => s.Id == id);
					if (iElmnt < 0) return;
					IMsrmntRebarsTreeNode iNode = MsrmntsRebarsIntfc.RebarsTree(Proj).Nodes4View[iElmnt];
					switch (iNode.NodeType)
					{
						case 3:
							tp = this.xtpStrctrlElmnt;
							// The structural element grid binds straight to the view-list node
							// object. Its rows read Descr and Clr.
							pgcStrctrlElmnt.SelectedObject = iNode;
							break;
						case 4:
							if (parentId == Guid.Empty) return;
							tp = this.xtpRebarElmnt;
							try
							{
								// Keeps the SetFocusedNode call below from re-entering this method
								// through FocusedNodeChanged. The finally block clears the flag
								// even if loading throws.
								m_SkipFocusingNode = true;
								LoadRebarElmnt(parentId, id, true);

								// The node is fetched again by key after loading, and focus is
								// moved only when the focused node differs.
								node = this.tlMain.FindNodeByKeyID(id);
								if (node != this.tlMain.FocusedNode) this.tlMain.SetFocusedNode(node);

							}
							finally
							{
								m_SkipFocusingNode = false;
							}
							break;
					}
					if (tp != null)
					{
						// For the rebar page, the floating form wins when it is visible or was
						// open before. The tree then takes the whole splitter, and the docked page
						// stays hidden while the form is showing.
						if (tp == this.xtpRebarElmnt)
						{
							if (RebarElmntExFrm.Visible || m_RebarElmntExFrm_WasOpen)
							{
								this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Panel1;
								ShowRebarElmntExFrm();
							}
							else this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Both;
							tp.PageVisible = !RebarElmntExFrm.Visible;
						}
						else
						{
							// Non-rebar pages are docked beside the tree. The floating form is
							// hidden without clearing WasOpen, so moving back to a rebar node
							// reopens it.
							this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Both;
							tp.PageVisible = true;
							HideRebarElmntExFrm(false);
						}
					}
					else
					{
						// Folder, drawing and sheet nodes have no page, so only the tree panel is
						// shown.
						this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Panel1;
						HideRebarElmntExFrm(false);
					}
					// The previous page is hidden only after the new one has been set up, and only
					// when they differ.
					if (tpOld != null && tpOld != tp) tpOld.PageVisible = false;
					HighLightFigure(node);
				}
				finally
				{
					this.xtcRebarsTree.EndUpdate();
				}

			}
		}
		/// <summary>
		/// Clears every highlight in the active document, then highlights at most one figure. This
		/// happens only for a rebar node, on the layer whose MSRMNTGID property equals the node's
		/// ParentId. Other node types just clear. Nothing happens when no sheet control is open.
		/// </summary>
		private void HighLightFigure(TreeListNode node)
		{
			if (CurDocCtrl == null) return; 
			
			vdDocumentExt.ClearHighlighted(this.m_ActiveModule.CurDoc);
			if (node == null) return; 

			int nodeType = ilLIB.ToInt(node.GetValue(this.tlcNodeType), -1);
			if (nodeType == 4)
			{
				VDPrm.vdLayer parent = vdDocumentExt.GetLayerOnXProp(this.m_ActiveModule.CurDoc, "MSRMNTGID", node.GetValue(this.tlcParentId).ToString());
				if (parent == null) return; 
				Guid id = new Guid(node.GetValue(this.tlcId).ToString());
				VDK.vdEntities refObjects = parent.GetReferenceObjects();
				foreach (VDPrm.vdFigure vdF in refObjects)
				{
					// Matches the element id while ignoring case, and accepts only figures whose
					// MREFigType is "1". The loop stops at the first match.
					if (string.Compare(id.ToString(), vdF.GetXPropStr("MREId"), true) == 0 &&
						vdF.GetXPropStr("MREFigType") == "1")
					{
						CurDocCtrl.HighlightFigure(vdF.Id, true);

						break;
					}
				}
			}
		}
	#endregion

	#region Commands
		/// <summary>
		/// Registers every toolbar command under a numeric Id, which bb_ItemClick dispatches on.
		/// For each library structural element row it adds two generated buttons. Both sets of
		/// links, the toolbar and the popup, are built from one ordered list.
		/// </summary>
		public override void AddButtons()
		{
			List<BarButton> buttons = new List<BarButton>();
			buttons.Add(new BarButtonBririzo { Id = 2, Item = BarMngrItem.DrawingProperties, Category = BarMngrCateg.Edit.ToString() });
			buttons.Add(new BarButtonBririzo { Id = 4, Item = BarMngrItem.OpenSheet, Category = BarMngrCateg.Navigate.ToString() });
			buttons.Add(new BarButtonBririzo { Id = 6, Item = BarMngrItem.ExportInternalData, Category = BarMngrCateg.Edit.ToString() });
			buttons.Add(new BarButtonBririzo { Id = 7, Item = BarMngrItem.EditMeasurement, Category = BarMngrCateg.Measurements.ToString() });
			buttons.Add(new BarButton { Id = 9, Name = "bbiDuplicateMeasurement", Category = BarMngrCateg.Measurements.ToString() });
			buttons.Add(new BarButtonBririzo { Id = 10, Item = BarMngrItem.DeleteMeasurement, Category = BarMngrCateg.Measurements.ToString() });

			buttons.Add(new BarButtonBririzo { Id = 13, Item = BarMngrItem.CheckAllMeasurements, Category = BarMngrCateg.Checks.ToString() });
			buttons.Add(new BarButtonBririzo { Id = 14, Item = BarMngrItem.UnCheckAllMeasurements, Category = BarMngrCateg.Checks.ToString() });

			buttons.Add(new BarButtonBririzo { Id = 19, Item = BarMngrItem.ExpandAll, Category = BarMngrCateg.Edit.ToString() });
			buttons.Add(new BarButtonBririzo { Id = 20, Item = BarMngrItem.CollapseAll, Category = BarMngrCateg.Edit.ToString() });
			buttons.Add(new BarButtonBririzo { Id = 21, Item = BarMngrItem.RebuildCodes, Category = BarMngrCateg.Measurements.ToString() });
			
			
			buttons.Add(new BarButtonBririzo { Id = 22, Item = BarMngrItem.AddRebar, Category = BarMngrCateg.Edit.ToString(),
				PaintStyle = bbPaintStyle.CaptionGlyph,
				Type = bbType.DropDown});

			buttons.Add(new BarButtonBririzo { Id = 31, Item = BarMngrItem.DrawingLineRebar, Category = BarMngrCateg.Edit.ToString(),  PaintStyle = bbPaintStyle.CaptionGlyph });
			buttons.Add(new BarButtonBririzo { Id = 32, Item = BarMngrItem.SelectingFigureRebar, Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.CaptionGlyph });
			buttons.Add(new BarButtonBririzo { Id = 33, Item = BarMngrItem.LibraryFigureRebar, Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.CaptionGlyph });


			buttons.Add(new BarButtonBririzo { Id = 24, Item = BarMngrItem.MoveUpRebarElement, Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.Standard });
			buttons.Add(new BarButtonBririzo { Id = 25, Item = BarMngrItem.MoveDownRebarElement, Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.Standard });

			buttons.Add(new BarButtonBririzo { Id = 26, Item = BarMngrItem.MoveUpStrctrlElmnt, Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.Standard });
			buttons.Add(new BarButtonBririzo { Id = 27, Item = BarMngrItem.MoveDownStrctrlElmnt, Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.Standard });
			buttons.Add(new BarButtonBririzo { Id = 28, Item = BarMngrItem.RebuildRebarCodes, Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.Standard });
			buttons.Add(new BarButtonBririzo { Id = 29, Item = BarMngrItem.Test, Category = BarMngrCateg.Edit.ToString()});

			// The counter is incremented before use, so the first row gets 101. This keeps every
			// generated id above 100, which bb_ItemClick uses to route them. With three rows the
			// ids are 101–103, and the sub copies are 1101–1103.
			int btnId = 100;
			foreach (DataRow row in BririzoAppServices.Lib.StrctrlElmnts.Rows)
			{
				btnId++;
				buttons.Add(new BarButton { Id = btnId, Name = "bbiRebarsSE__" + btnId.ToString(), Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.Standard,
					Caption = row["SEDescr"].ToString(), Tag = new Guid(row["SEId"].ToString()) });
				buttons.Add(new BarButton { Id = m_SubSECntrBase + btnId, Name = "bbiRebarsSubSE__" + btnId.ToString(), Category = BarMngrCateg.Edit.ToString(), PaintStyle = bbPaintStyle.Standard,
					Caption = row["SEDescr"].ToString(), Tag = new Guid(row["SEId"].ToString()) });
			}

			ILVSLib.BarButton.AddToBarManager(bmMain, buttons.ToArray(), this.bb_ItemClick);

			ppRebarsSE.Manager = bmMain;
			ppRebarsSubSE.Manager = bmMain;
			// Generated items are sorted into the two popup menus by name prefix. The sub prefix
			// does not start with the top-level prefix, so each item lands in exactly one menu.
			foreach (BarItem bi in bmMain.Items)
			{
				if (bi.Name.StartsWith("bbiRebarsSE__")) ppRebarsSE.AddItem(bi);
				else if (bi.Name.StartsWith("bbiRebarsSubSE__")) ppRebarsSubSE.AddItem(bi);
			}

			// Both names come from buttons already present in bmMain, not from the list above.
			// GetButton must find them for the casts and drop-down setup to work.
			string[] buttonIds = new string[] { "bbiAddStrctrlElmnt", "bbiSubStrcrlElmnt" };
			BarButtonItem wBtn;
			foreach (string buttonId in buttonIds) 
			{
				wBtn = GetButton(buttonId) as BarButtonItem;
				wBtn.ActAsDropDown = true;
				wBtn.ButtonStyle = BarButtonStyle.DropDown;
				if(buttonId=="bbiAddStrctrlElmnt") wBtn.DropDownControl = ppRebarsSE;
				else wBtn.DropDownControl = ppRebarsSubSE;
			}

			// The add menu ends with a separator and the sub-element drop-down, so sub-elements
			// can also be reached from it.
			ppRebarsSE.AddItem(GetButton("bbiSubStrcrlElmnt")).BeginGroup = true;
			List<ButtonLink> mainLinks = new List<ButtonLink>();
			mainLinks.Add(new ButtonLink(2));													//2 //Drawing Properties */
			mainLinks.Add(new ButtonLink(4));													//4 //Open sheet */

			mainLinks.Add(new ButtonLink(6, true));												//6 //ExportInternalData */
			mainLinks.Add(new ButtonLink(7, true));												//7 //Edit Measurement */
			mainLinks.Add(new ButtonLink(9));													//9 //DuplicateMeasurement */
			mainLinks.Add(new ButtonLink(25, true));											//25 //MoveDown RebarElement */
			mainLinks.Add(new ButtonLink(22, true) { Items = new ButtonLink[]					//22 //AddRebar */
							{ 	new ButtonLink(31), 										//31 //LineRebar */
								new ButtonLink(32), 										//32 //SelectingFigure */
								new ButtonLink(33) 											//33 //LibraryFigure */
							}});		 	
			mainLinks.Add(new ButtonLink(26));													//26 //MoveUp StrctrlElmnt */
			mainLinks.Add(new ButtonLink(27));													//27 //MoveDown StrctrlElmnt */
			mainLinks.Add(new ButtonLink(28));													//28 //RebuildCodes */
			mainLinks.Add(new ButtonLink(10, true));											//10 //DeleteMeasurement */
			mainLinks.Add(new ButtonLink(13, true));											//13 //CheckAllMeasurements */
			mainLinks.Add(new ButtonLink(14));													//14 //UnCheckAllMeasurements */
			mainLinks.Add(new ButtonLink(29));													//29 //Test */

			// The toolbar gets the list in this order. The same list is then extended for the
			// popup.
			ILVSLib.ButtonLink.AddToBar(bmMain.Bars["Tools"], mainLinks, null);

			// At this point index 12 holds button 14, so RebuildCodes (21) goes between Check all
			// (13) and Uncheck all (14). Then Drawing Properties starts a group, and Expand all
			// and Collapse all are placed in front of it. Adding or removing an earlier link
			// shifts the index 12.
			mainLinks.Insert(12, new ButtonLink() { ButtonId = 21 });							//21 //RebuildCodes */
			mainLinks[0].BeginGroup = true;
			mainLinks.Insert(0, new ButtonLink() { ButtonId = 19 });							//19 //ExpandAll2 */
			mainLinks.Insert(1, new ButtonLink() { ButtonId = 20 });							//20 //CollapseAll2 */

			ILVSLib.ButtonLink.AddToPopup(ppMain, mainLinks);

			// The Test command appears only in DevMode.
			bmMain.Items["bbiTest"].Visibility = ilLIB.DevMode ? BarItemVisibility.Always : BarItemVisibility.Never;
		}

		/// <summary>
		/// Saves the docked editor before any command runs. Ids above 100 are the generated library
		/// buttons, and their Guid tag plus id go to AddStrcrlElmnt. Ids 22, 24 and 25 do nothing
		/// here, and any unlisted id goes to ThrowExceptionNIY.
		/// </summary>
		private void bb_ItemClick(object sender, ItemClickEventArgs e)
		{
			m_RebarElmntCtrl.Save();
			if (e.Item.Id > 100)
			{
				if (e.Item.Tag != null) AddStrcrlElmnt((Guid)e.Item.Tag, e.Item.Id);
			}
			else
			{
				switch (e.Item.Id)
				{
					case 2:	// Edit Drawing Properties */
						EditDrawingProperties();
						break;
					case 4:
						GoToSheet(false);
						break;
					case 6:
						Export();
						break;
					case 7:
						EditMeasurement();
						break;
					case 9:
						// Duplicates the structural element at or above the focused node. The
						// value is Guid.Empty when there is none.
						DuplicateMeasurement(CurId(this.tlMain.FocusedNode, 3));
						break;
					case 10:
						DeleteMeasurement();
						break;
					case 13:
						SetMsrmntsSelection(true);
						break;
					case 14:
						SetMsrmntsSelection(false);
						break;
					case 19:
						tlMain.ExpandAll();
						break;
					case 20:
						tlMain.CollapseAll();
						break;
					// The AddRebar entry only opens its drop-down. The real work is done by items
					// 31 to 33.
					case 22:
						break;
					case 31:
						AddBar(RebarsMeasuringMethood.rmmDrawingLine);
						break;
					case 32:
						AddBar(RebarsMeasuringMethood.rmmSelectingFigure);
						break;
					case 33:
						AddBar(RebarsMeasuringMethood.rmmLibraryFigure);
						break;
					case 24:
					case 25:
						break;
					case 26:
					case 27:
						// 26 moves up and 27 moves down.
						MoveNode(e.Item.Id == 26);
						break;
					case 21:
					case 28:
						RebuildCodes();
						break;
					case 29:
						Test();
						break;


					default:
						ilLIB.ThrowExceptionNIY("");
						break;
				}
			}

		}
		/// <summary>
		/// Developer-only command that appends fixed text to the focused node's Descr in the view
		/// list. It assumes a node is focused.
		/// </summary>
		private void Test()
		{
			string str = this.tlMain.FocusedNode.GetValue(this.tlcDescr).ToString();
			var nodes = from s in MsrmntsRebarsIntfc.RebarsTree(Proj).Nodes4View
						where s.Id == new Guid(this.tlMain.FocusedNode.GetValue(this.tlcId).ToString())
						select s;
			nodes.First().Descr = str + "12345";
		}
		/// <summary>
		/// Refused while a drawing command is active. After a file name is chosen, the project is
		/// saved so that the export reads current data. A file that is already open elsewhere is
		/// rejected before writing, and the user can then open the result.
		/// </summary>
		private void Export()
		{
			if (ProjUI.IsDrawing)
			{
				ilLIB.MsgBoxRsrc("TerminateMeasurementCommandBeforeExecutingCommand");
				return;
			}

			string fileName = ilLIB.GetFileToSave(MsgsConsts.XLSFileFilter, ilLIB.DevMode ? @"c:\0_c\WBSRebars.xlsx" : string.Empty);
			if (String.IsNullOrEmpty(fileName)) return;
			SaveProject();

			if (File.Exists(fileName) && ilLIB.IsFileOpen(fileName))
			{
				ilLIB.MsgBoxRsrc("FileIsOpen");
				return;
			} 

			new ExportWBSRebars(Proj).Execute(fileName);
			
			if (XtraMessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc("AskOpenXLS"), ilStandardLIB.RsrcMngr.GetStrRsrc("OpenXLS"),
					System.Windows.Forms.MessageBoxButtons.YesNo,
					System.Windows.Forms.MessageBoxIcon.Question) == DialogResult.Yes) 
				ilLIB.OpenFile(fileName);
		}

		/// <summary>
		/// Opens the focused node's sheet with the lock check before asking the document control to
		/// duplicate.
		/// </summary>
		private void DuplicateMeasurement(Guid msrmntId)
		{
			if (!GoToSheet(true)) return;
			if (CurDocCtrl != null) CurDocCtrl.DuplicateMsrmnt(msrmntId);
		}
		/// <summary>
		/// Renumbers the codes of the focused branch, starting from a code the user types in.
		/// Drawing nodes are refused, the sheet must be editable, and the format check splits the
		/// input into pPrefix and pNum, where a number of 0 or less fails. Errors from the rebuild
		/// are shown in a message box, and the wait cursor is always restored.
		/// </summary>
		private void RebuildCodes()
		{
			if (this.tlMain.FocusedNode == null) return;
			int nType = ilLIB.ToInt(this.tlMain.FocusedNode.GetValue(this.tlcNodeType), -1);
			if (nType == 1) return;//only Drawing in else option - explicited made

			if (!GoToSheet(true)) return;
			if (CurDocCtrl == null) return;

			object frstSECode = "";
			if(!InputValueFrm.GetValue(ilStandardLIB.RsrcMngr.rsrcGetMessage("FirstCode"),
				ilStandardLIB.RsrcMngr.rsrcGetMessage("FirstCode"),"S", false, -1, ref frstSECode)) return;
			
			string firstSECode = frstSECode.ToString().Trim();

			string pPrefix = "";
			int pNum = 1;
			if (!MeasurementSettings.IsRebarCodeFormatValid(firstSECode, true, ref pPrefix, ref pNum) || pNum <= 0)
				ilLIB.MessageExceptionRsrc("WrongRebarCodeFormat");

			try
			{
				Cursor.Current = Cursors.WaitCursor;

				List<TreeListNode> tNodes = new List<TreeListNode>();
				tNodes.Add(this.tlMain.FocusedNode);
				// Takes the sheet-level ancestor (type 2) as the scope of the rebuild. The last
				// argument tells it whether a structural element was the starting point.
				Guid nodeId = CurId(this.tlMain.FocusedNode, 2/*rmnt*/);
				try
				{
					MsrmntsRebarsIntfc.RebarsTree(Proj).RebuildCodes(OperationId, nodeId, ILVSLib.List.GetNodeChildren(this.tlMain, tNodes), pPrefix, pNum, nType == 3);
					// Sent with StoreSheets=0 so that other views learn that the sheet's
					// measurements changed.
					NotificationsManager.SendNotification(new ProjectDomainNotificationMessage(ProjectDomainNotificationCode.SheetMeasurementChanged, Proj.ProjGID, String.Format("StoreSheets=0")));
				}
				catch (System.Exception ex)
				{
					ilLIB.MsgBox(ex.Message);
				}

			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		/// <summary>
		/// Sorting is reset to Pos ascending first, so the tree's order matches the positions that
		/// Move changes. Only structural elements and rebar elements move, and only on an editable
		/// sheet.
		/// </summary>
		private void MoveNode(bool moveUp)
		{
			this.tlMain.ClearSorting();
			this.tlcPos.SortOrder = SortOrder.Ascending;

			if (this.tlMain.FocusedNode == null) return;
			int nType = ilLIB.ToInt(this.tlMain.FocusedNode.GetValue(this.tlcNodeType), -1);
			if (nType != 4 && nType != 3) return;//only Rebars and SubSE are moved around
			if (!GoToSheet(true)) return;

			
			Guid nodeId = new Guid(this.tlMain.FocusedNode.GetValue(this.tlcId).ToString());	
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				MsrmntsRebarsIntfc.RebarsTree(Proj).Move(MsrmntsRebarsIntfc.RebarsTree(Proj).Nodes4View, nodeId, moveUp);
				// UpdateTree clears and rebuilds every node and moves focus to the first one, so
				// the moved node is found again by its key.
				UpdateTree(false);
				this.tlMain.SetFocusedNode(this.tlMain.FindNodeByKeyID(nodeId));
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// Adds a structural element from the library row libSEId. The library must hold exactly
		/// one matching row. Ids above 1000 add a sub-element, and lower ids add a top-level
		/// element under the current sheet. The new measurement is opened for editing and then
		/// focused.
		/// </summary>
		private void AddStrcrlElmnt(Guid libSEId, int id)
		{
			if (!GoToSheet(true)) return;
			if (CurDocCtrl == null) return;


			DataRow[] spec = BririzoAppServices.Lib.StrctrlElmnts.Select(String.Format("SEId = '{0}'", libSEId));
			if (spec.Length != 1) ilLIB.ThrowExceptionSNH("Lib SE not found");
			m_RebarElmntCtrl.Save();

			Guid nodeId = Guid.Empty;
			// The parent is the structural element at or above the focus. When that element's
			// ParentId differs from its SheetId, it is itself nested, and its parent's element is
			// used instead. So A under the sheet gives A, and B under A also gives A.
			if (id > m_SubSECntrBase)
			{
				nodeId = CurId(this.tlMain.FocusedNode, 3/*subse*/);
				TreeListNode node = this.tlMain.FindNodeByKeyID(nodeId);
				if (node.GetValue(this.tlcParentId).ToString() != node.GetValue(this.tlcSheetId).ToString())
					nodeId = CurId(node.ParentNode, 3/*subse*/);
				if (nodeId == Guid.Empty) return;
			}
			else nodeId = new Guid(CurOperationModeBase.DocCtrl.SheetGID);

			MsrmntRebars msrmnt = (CurOperationModeBase as OperationModeRebars).AddMeasurement(100, libSEId, nodeId, spec[0]["SEDescr"].ToString()) as MsrmntRebars;

			(CurOperationModeBase as OperationModeRebars).EditMsrmnt(msrmnt, true);

			this.tlMain.SetFocusedNode(this.tlMain.FindNodeByKeyID(msrmnt.MSRMNTGID));
		}
		/// <summary>
		/// Commits and locks both editors while the drawing operation runs on the global element.
		/// The finally block re-enables them even if the operation throws.
		/// </summary>
		private void ExecOnDrng(RebarsMeasuringMethood rebarsMeasuringMethood, ActionsList actionsList)
		{
			try
			{
				PostEditor();
				EnableRebarElmnt(false);

				(CurOperationModeBase as OperationModeRebars).DrawingOperation(m_GlblRbrElmnt, rebarsMeasuringMethood, actionsList);

			}
			finally
			{
				EnableRebarElmnt(true);
			}

		}
		/// <summary>
		/// Adds a rebar under the nearest structural element, on an editable sheet. Focusing the
		/// new rebar runs DoFocusedNode, which loads it into the global element that ExecOnDrng
		/// then draws into. Afterwards the new actions list is appended to its parent list as one
		/// entry.
		/// </summary>
		private void AddBar(RebarsMeasuringMethood rmm)
		{
			PostEditor();
			Guid nodeId = CurId(this.tlMain.FocusedNode, 3/*subse*/);
			if (nodeId == Guid.Empty) return;
			if (!GoToSheet(true)) return;
			if (CurDocCtrl == null) return;

			ActionsList actionsList = new MsrmntRebarsNewRebarElmntActionsList(CurDocCtrl.m_ActionsList);

			Guid rebarGID = (CurOperationModeBase as OperationModeRebars).AddBar(nodeId, actionsList);
			this.tlMain.SetFocusedNode(this.tlMain.FindNodeByKeyID(rebarGID));
			ExecOnDrng(rmm, actionsList);
			actionsList.ParentActionsList.Add(actionsList, null);
		}

		/// <summary>
		/// Deletes the focused structural element or rebar element. The node to focus afterwards is
		/// chosen first: the previous sibling, otherwise the parent. When neither exists, nothing
		/// is deleted.
		/// </summary>
		private void DeleteMeasurement()
		{
			if (this.tlMain.FocusedNode == null) return;
			int nType = Convert.ToInt32(this.tlMain.FocusedNode.GetValue(this.tlcNodeType));
			if (nType != 3 && nType != 4) return;
			if (!GoToSheet(true)) return;
			if (CurDocCtrl == null) return;

			TreeListNode node = this.tlMain.FocusedNode.PrevNode;
			if (node == null) node = this.tlMain.FocusedNode.ParentNode;
			if (node != null)
			{
				// Saved before deleting, so pending edits in the rebar editor are stored before
				// their measurement changes.
				SaveProject();
				
				Guid msrmntId = CurId(this.tlMain.FocusedNode, 3);
				if (nType == 3)
				{
					// The document control handles structural elements, using the
					// DeleteStructuralElement resource. A false result stops the rest.
					if (!CurDocCtrl.DeleteMeasurement(msrmntId, "DeleteStructuralElement")) return;
				}
				else //Rebars
				{
					if (XtraMessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc("DeleteRebarElement"), ilStandardLIB.RsrcMngr.GetStrRsrc("ConfirmDelete"),
						System.Windows.Forms.MessageBoxButtons.YesNo,
						System.Windows.Forms.MessageBoxIcon.Question) == DialogResult.No) return;

					// Rebar elements are removed through their owning measurement (the type 3
					// ancestor), which is loaded for the active document. The change is recorded
					// in the document's actions list.
					MsrmntRebars msrmnt = bririzoMsrmntsBase.MsrmntBase.LoadMeasurement(OperationId, Proj, msrmntId, HostServices.MsrmntClassType.MsrmntRebars,
						this.m_ActiveModule.CurDoc) as MsrmntRebars;

					msrmnt.DeleteRebarElement(ilLIB.o2g(this.tlMain.FocusedNode.GetValue(this.tlcId)), CurDocCtrl.m_ActionsList);
				}
				// The fallback node is used only if it still belongs to this tree after the
				// deletion. DoFocusedNode is then run explicitly for it.
				if (node.TreeList == this.tlMain)
				{
					this.tlMain.SetFocusedNode(this.tlMain.FindNodeByKeyID(node.GetValue(this.tlcId)));
					DoFocusedNode(this.tlMain.FocusedNode);
				}

			}
		}

		/// <summary>
		/// Takes the structural element id before opening the sheet, and edits only when one exists
		/// and an operation mode is active.
		/// </summary>
		private void EditMeasurement()
		{
			Guid msrmntId = CurId(this.tlMain.FocusedNode, 3);
			if (!GoToSheet(true)) return;
			if (msrmntId != Guid.Empty)
			{
				if (this.CurOperationModeBase != null) 
					this.CurOperationModeBase.EditMeasurement(msrmntId.ToString(), null);
			}
		}
		/// <summary>
		/// Builds the DrawingGID/SheetGID parameter string from the focused node's ancestors. A
		/// level that is not found gives Guid.Empty.
		/// </summary>
		private void EditDrawingProperties()
		{
			if (ProjUI.IsDrawing) return;
			if (this.tlMain.FocusedNode == null) return;

			string cmdParams = String.Format("DrawingGID={0};SheetGID={1}", CurId(this.tlMain.FocusedNode, 1 /*Drwg*/).ToString(),
				CurId(this.tlMain.FocusedNode, 2 /*Sheet*/).ToString());
			DrawingProperties.Edit(OperationId,Proj, cmdParams);
		}
		/// <summary>
		/// Opens the focused node's sheet through HandleTreeClick. It returns false while drawing,
		/// with nothing focused, or when no sheet control results. When checkIfLocked is set and
		/// services do not report Edit mode for the sheet, the buttons are refreshed and false is
		/// returned. Without checkIfLocked a read-only sheet also returns true.
		/// </summary>
		public bool GoToSheet(bool checkIfLocked)
		{
			if (ProjUI.IsDrawing) return false;
			if (this.tlMain.FocusedNode == null) return false;
			HandleTreeClick(true);
			if (CurDocCtrl == null) return false;
			bool editable = Proj.Services.GetObjectMode(HostServices.DataItem.Sheet,
				Proj.Services.DocCode(Proj.ProjGID, new Guid(vdDocumentExt.DrawingGID(m_ActiveModule.CurDoc)),
				new Guid(CurDocCtrl.SheetGID))) == HostServices.ObjectUseMode.Edit;

			if (!editable && checkIfLocked) 
			{
				SetButtons();
				return false;
			}
			else return true;
		}
		public void ClearRebarElmntExFrm()
		{
			m_RebarElmntExFrm = null;
		}
	#endregion --Commands

	#region Base overrides
		/// <summary>
		/// Runs the base first, then saves the docked editor, closes the floating form and drops
		/// the reference, so the next project gets a new form.
		/// </summary>
		protected override void ProjectClosing()
		{
			base.ProjectClosing();
			m_RebarElmntCtrl.Save();
			RebarElmntExFrm.Close();
			ClearRebarElmntExFrm();
		}

		/// <summary>
		/// Saves the base data and then the docked editor. A call made while a save is running
		/// returns at once, and the finally block resets the flag even on failure.
		/// </summary>
		protected override void SaveProject()
		{
			if (m_SavingProject) return;
			try
			{
				this.m_SavingProject = true;
				base.SaveProject();
				m_RebarElmntCtrl.Save();
			}
			finally
			{
				this.m_SavingProject = false;
			}
		}
		/// <summary>
		/// Climbs from aNode, or from the focused node when aNode is null, toward the root while
		/// the node type is at least nodeType. It returns the Id of the first node whose type
		/// equals nodeType. For a rebar (4) asking for 3, this is its structural element. For a
		/// nested element B under A, it is B. For a sheet (2) asking for 3, the loop never runs and
		/// Guid.Empty is returned.
		/// </summary>
		private Guid CurId(TreeListNode aNode, int nodeType)
		{
			TreeListNode node = aNode == null ? this.tlMain.FocusedNode : aNode;
			int lvl = node == null ? 0 : ilLIB.ToInt(node.GetValue(this.tlcNodeType), 0);
			while (lvl >= nodeType)
			{
				if (lvl == nodeType) return new Guid(node.GetValue(this.tlcId).ToString());
				node = node.ParentNode; if (node == null) break;
				lvl = ilLIB.ToInt(node.GetValue(this.tlcNodeType), 0);
			}
			return Guid.Empty;
		}
		/// <summary>
		/// Loads five named images into the bar manager's image list and keeps each index for
		/// SetNodeImage.
		/// </summary>
		protected override void SetupImages()
		{
			System.Windows.Forms.ImageList iLst = this.bmMain.Images as System.Windows.Forms.ImageList;
			ilStandardLIB.RsrcMngr.LoadImages(iLst, "Folder_16;StrcrlElmnt_16;SheetNode_16;DrawingNode_16;Rebar_16");
			m_FolderImageId = iLst.Images.IndexOfKey("Folder_16");
			m_DrawingImageId = iLst.Images.IndexOfKey("DrawingNode_16");
			m_StructuralElementImageId = iLst.Images.IndexOfKey("StrcrlElmnt_16");
			m_SheetImageId = iLst.Images.IndexOfKey("SheetNode_16");
			m_ElementImageId = iLst.Images.IndexOfKey("Rebar_16");
		}
		
		/// <summary>
		/// Sets up self-referencing binding: Id is the key, ParentId the parent, and rows with a
		/// ParentId of Guid.Empty are roots. Handlers are attached only once, and the Visible
		/// column stays editable with multi-selection on.
		/// </summary>
		protected override void SetupTree()
		{
			base.SetupTree();
			this.tlMain.KeyFieldName = this.tlcId.FieldName;
			this.tlMain.ParentFieldName = this.tlcParentId.FieldName;
			this.tlMain.RootValue = Guid.Empty;

			if (!m_EventRegistered)
			{
				this.tlMain.MouseDown += new MouseEventHandler(TreeList_MouseDown);
				this.tlMain.DoubleClick += new EventHandler(this.tlMain_DoubleClick);
				this.tlMain.GetSelectImage += new DevExpress.XtraTreeList.GetSelectImageEventHandler(this.tlMain_GetSelectImage);
				this.tlMain.BeforeFocusNode += new DevExpress.XtraTreeList.BeforeFocusNodeEventHandler(this.tlMain_BeforeFocusNode);
				this.tlMain.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.tlMain_CustomDrawNodeCell);
				this.tlMain.AfterFocusNode += new DevExpress.XtraTreeList.NodeEventHandler(this.tlMain_AfterFocusNode);
				this.tlMain.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.tlMain_FocusedNodeChanged);
				this.riVisible.CheckedChanged += new EventHandler(riVisible_CheckedChanged);
				this.tlMain.CompareNodeValues += new DevExpress.XtraTreeList.CompareNodeValuesEventHandler(this.tlMain_CompareNodeValues);
				m_EventRegistered = true;
			}
			this.tlcVisible.OptionsColumn.ReadOnly = false;
			this.tlcVisible.OptionsColumn.AllowEdit = true;
			this.tlMain.OptionsSelection.MultiSelect = true;
		}

		/// <summary>
		/// Only affects the Descr column when both nodes are rebar elements. They are then ordered
		/// by Pos rather than by text. For Pos 2 against 5 ascending, the result is -1, so 2 comes
		/// first. Equal Pos values never give 0.
		/// </summary>
		private void tlMain_CompareNodeValues(object sender, DevExpress.XtraTreeList.CompareNodeValuesEventArgs e)
		{
			if (e.Column == this.tlcDescr) 
			{
				int firstType = Convert.ToInt32(e.Node1.GetValue(this.tlcNodeType));
				int secondType = Convert.ToInt32(e.Node2.GetValue(this.tlcNodeType));
				if (firstType == 4 && secondType == 4)
				{
					if(Convert.ToInt32(e.Node1.GetValue(this.tlcPos)) > Convert.ToInt32(e.Node2.GetValue(this.tlcPos))) e.Result = (e.SortOrder == SortOrder.Ascending ? 1 : -1);
					else e.Result = (e.SortOrder == SortOrder.Ascending ? -1 : 1);
				}
			}
		}

		/// <summary>
		/// Rebuilds the tree from Nodes4View. m_Loading makes nested calls return, and the finally
		/// block always leaves only the tree panel visible.
		/// </summary>
		protected override void UpdateTree(bool focusToTop)
		{
			if (m_Loading > 0) return;
			base.UpdateTree(focusToTop);
			try
			{
				m_Loading++;
				this.tlMain.BeginUpdate();
				// Detaching the source and clearing the nodes before rebinding forces a full
				// rebuild from the current list.
				ilUIUtils.AssignDataSource(this.tlMain, null);
				this.tlMain.ClearNodes();
				this.tlMain.KeyFieldName = this.tlcId.FieldName;
				this.tlMain.ParentFieldName = this.tlcParentId.FieldName;
				this.tlMain.RootValue = Guid.Empty;
				ilUIUtils.AssignDataSource(this.tlMain, MsrmntsRebarsIntfc.RebarsTree(Proj).Nodes4View);
				this.tlcPos.SortOrder = SortOrder.Ascending;
				this.tlMain.ForceInitialize();
				this.tlMain.ExpandAll();
				this.tlMain.EndUpdate();
				TreeListSorted = false;
				GoToFirstNode();
				// These bookkeeping columns are kept out of the column customization form.
				this.tlcId.OptionsColumn.ShowInCustomizationForm = false;
				this.tlcNodeType.OptionsColumn.ShowInCustomizationForm = false;
				this.tlcParentId.OptionsColumn.ShowInCustomizationForm = false;
				this.tlcPos.OptionsColumn.ShowInCustomizationForm = false;
				this.tlcSheetId.OptionsColumn.ShowInCustomizationForm = false;
				this.tlMain.OptionsSelection.InvertSelection = false;
			}
			finally
			{
				this.sccMainTree.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Panel1;
				m_Loading--;
			}
		}

		/// <summary>
		/// For sheet, structural element and rebar nodes, it opens the related sheet in Insertion
		/// mode and then shows or hides the related measurement. It returns false only while
		/// drawing or with nothing focused. An opening failure returns true without highlighting,
		/// and the wait cursor and m_CurFocusedNodeKey are reset in finally.
		/// </summary>
		private bool HandleTreeClick(bool Set2Visible)
		{
			if (ProjUI.IsDrawing) return false;
			TreeListNode node = this.tlMain.FocusedNode;
			if (node == null) return false;
			int nType = ilLIB.ToInt(node.GetValue(this.tlcNodeType), -1);
			if (nType > 1) 
			{
				System.Windows.Forms.Cursor Old = Cursor.Current;
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					m_CurFocusedNodeKey = node[this.tlMain.KeyFieldName];
					
					// The sheet GID is the node's own Id for a sheet, its SheetId for a structural
					// element, and the parent's SheetId for a rebar.
					string gId = nType == 2 ? node.GetValue(this.tlcId).ToString() : (nType == 3 ? node.GetValue(this.tlcSheetId).ToString() : node.ParentNode.GetValue(this.tlcSheetId).ToString());
															
					OpeningSheetResult res = bririzoMsrmntsBaseUI.MsrmntsBaseUIIntfc.OpenSheet(Proj, gId, false, HostServices.DrawingOperationMode.Insertion);
					if (res == OpeningSheetResult.Failure) return true;

					if (nType != 2/*SHEET*/)
					{
						// The measurement id is the node's own Id for a structural element, and
						// its ParentId for a rebar (the owning element).
						string mGId = nType == 3 /*VALUE*/ ? node.GetValue(this.tlcId).ToString() : node.GetValue(this.tlcParentId).ToString();
						if (res == OpeningSheetResult.NewSheetWasOpen)
						{
							// A newly opened sheet shows the measurement and then syncs all
							// checkboxes. On an already open sheet the layer is toggled, and the
							// tree value is set directly if SetLayerVisibility returns false.
							CurDocCtrl.ShowMeasurements(mGId);
							SetSheetMeasurementsVisibility(m_ActiveModule.CurDoc);
						}
						else if (!CurDocCtrl.SetLayerVisibility(mGId, Set2Visible))
						{
							SetMeasurementVisibility(mGId, Set2Visible);
						}
					}
					else
					{
						SetSheetMeasurementsVisibility(m_ActiveModule.CurDoc);
					}
				}
				finally
				{
					m_CurFocusedNodeKey = null;
					Cursor.Current = Old;
				}
			}
			HighLightFigure(node);
			return true;
		}
		/// <summary>
		/// Writes 1 or 0 into the Visible column of the node whose key is Id. These are the checked
		/// and unchecked values of riVisible. The string is converted to Guid before lookup, and
		/// nested calls are ignored while the flag is set.
		/// </summary>
		protected override void SetMeasurementVisibility(string Id, bool Set2Visible)
		{
			if (m_SettingMeasurementVisibility) return;
			try
			{
				int visible = Set2Visible ? 1 : 0;
				m_SettingMeasurementVisibility = true;
				TreeListNode node = tlMain.FindNodeByKeyID(TypeDescriptor.GetConverter(Guid.Empty).ConvertFrom(Id));
				if (node != null)
				{
					node.SetValue(tlcVisible, visible);
				}
			}
			finally
			{
				m_SettingMeasurementVisibility = false;
			}
		}

		/// <summary>
		/// Saves after the base class has handled the page change.
		/// </summary>
		protected override void DrawingSelectedPageChanged()
		{
			base.DrawingSelectedPageChanged();
			SaveProject();
		}

		/// <summary>
		/// Maps node types 0–4 to the images loaded in SetupImages. Any other type keeps the
		/// default index.
		/// </summary>
		protected override void SetNodeImage(DevExpress.XtraTreeList.GetSelectImageEventArgs e)
		{
			if (e.Node != null)
			{
				int nType = ilLIB.ToInt(e.Node.GetValue(this.tlcNodeType), -1);
				switch (nType)
				{
					case 0:
						e.NodeImageIndex = m_FolderImageId;
						break;
					case 1:
						e.NodeImageIndex = m_DrawingImageId;
						break;
					case 2:
						e.NodeImageIndex = m_SheetImageId;
						break;
					case 3:
						e.NodeImageIndex = m_StructuralElementImageId;
						break;
					case 4:
						e.NodeImageIndex = m_ElementImageId;
						break;
				}
				return;
			}
		}
		/// <summary>
		/// Only a focused structural element yields its Id, with msrmntType 101. Every other case
		/// returns Guid.Empty and -1, and msrmntNodeType is 0 when nothing is focused.
		/// </summary>
		private Guid GetNodeSpec(ref int msrmntNodeType, ref int msrmntType)
		{
			msrmntType = -1; //Undefined
			TreeListNode node = this.tlMain.FocusedNode;
			msrmntNodeType = (node == null ? 0 : ilLIB.ToInt(node.GetValue(this.tlcNodeType), 0));
			if (msrmntNodeType == 3) 
			{
				msrmntType = 101;
				return new Guid(node.GetValue(this.tlcId).ToString());
			} 
			else return Guid.Empty;
		}
		/// <summary>
		/// Duplicate and the check-all buttons follow license features. Assign to items is always
		/// hidden.
		/// </summary>
		protected override void SetButtonsVisibility()
		{
			if (!this.ButtonsInitialized) return;
			base.SetButtonsVisibility();

			SetBtnVisibility("bbiDuplicateMeasurement", LicenseController.FeatureSupported(LicenseController.CopyMsrmnt));
			SetBtnVisibility("bbiCheckAll", LicenseController.FeatureSupported(LicenseController.DrgnTools));
			SetBtnVisibility("bbiUnCheckAll", LicenseController.FeatureSupported(LicenseController.DrgnTools));
			SetBtnVisibility("bbiAssignMeasurementToItems", false);
		}
		/// <summary>
		/// While drawing, only the base logic applies. Otherwise items in the three named
		/// categories are enabled by sheet state or node type, and each listed button is ANDed with
		/// its current Enabled. A rebar node gives msrmntType -1, so delete depends on its type-4
		/// branch. A structural element gives 101, so delete and duplicate pass that part of the
		/// test.
		/// </summary>
		protected override void SetButtons(object prms = null)
		{
			if (!this.ButtonsInitialized) return;
			if (this.m_ActiveModule == null) return; 
			base.SetButtons(prms);

			if (!ProjUI.IsDrawing)
			{
				TreeListNode  node = prms is TreeListNode ? prms as TreeListNode :	this.tlMain.FocusedNode;
				int msrmntNodeType = 0, msrmntType = -1;
				Guid msrmntId = GetNodeSpec(ref msrmntNodeType, ref msrmntType);

				foreach (BarManagerCategory categ in bmMain.Categories)
				{
					foreach (BarItem item in bmMain.Items)
					{
						if(item.Visibility == BarItemVisibility.Always && item.Category == categ)
						{
							if (categ.Name == "SheetIsOpen") item.Enabled = (CurDocCtrl != null);
							else if (categ.Name == "FocusedNodeIsMeasurement") item.Enabled = (msrmntNodeType >= 3);	//SubSE and Bar 
							else if (categ.Name == "FocusedNodeIsSheet") item.Enabled = (msrmntNodeType == 2);	
						}
					}
				}

				SetBtnAbility("bbiEdit__DrawingProperties", node != null && msrmntNodeType != 0);
				SetBtnAbility("bbiOpenDocument__Sheet", (msrmntNodeType >= 2));
				SetBtnAbility("bbiEdit2__Measurement", GetButton("bbiEdit2__Measurement").Enabled && msrmntNodeType >= 3 && !ProjUI.MeasurementIsLocked(msrmntId));
				
				SetBtnAbility("bbiAssignMeasurementToItems", GetButton("bbiAssignMeasurementToItems").Enabled && 
					((msrmntType > 0 && m_ActiveModule.CurDocIsEditable) || 
					  msrmntType == 0 && msrmntNodeType == 3));

				SetBtnAbility("bbiDeleteX__Measurement", GetButton("bbiDeleteX__Measurement").Enabled && (msrmntType > 0 || msrmntNodeType == 4) && m_ActiveModule.CurDocIsEditable && !ProjUI.MeasurementIsLocked(msrmntId));
				SetBtnAbility("bbiDuplicateMeasurement", GetButton("bbiDuplicateMeasurement").Enabled && (msrmntType > 0 || msrmntNodeType == 4) && m_ActiveModule.CurDocIsEditable);
				SetBtnAbility("bbiRebuildCodes", GetButton("bbiRebuildCodes").Enabled && (msrmntNodeType == 2 || msrmntNodeType == 3) && m_ActiveModule.CurDocIsEditable);
				bool isMeasurement = msrmntNodeType == 4 || msrmntNodeType == 3;
				SetBtnAbility("bbiMoveUp", GetButton("bbiMoveUp").Enabled & isMeasurement && m_ActiveModule.CurDocIsEditable);

				SetBtnAbility("bbiMoveDown", GetButton("bbiMoveDown").Enabled & isMeasurement && m_ActiveModule.CurDocIsEditable);

				SetBtnAbility("bbiAddRebar", GetButton("bbiAddRebar").Enabled & isMeasurement && m_ActiveModule.CurDocIsEditable);
				SetBtnAbility("bbiSubStrcrlElmnt", GetButton("bbiSubStrcrlElmnt").Enabled & isMeasurement && m_ActiveModule.CurDocIsEditable);
				// Top-level elements can also be added from a sheet node. The other add and move
				// commands need an element or rebar node.
				SetBtnAbility("bbiAddStrctrlElmnt", GetButton("bbiAddStrctrlElmnt").Enabled && (msrmntNodeType == 2 || isMeasurement) && m_ActiveModule.CurDocIsEditable);
			}
		}
	#endregion --Base overrides

	#region Event handling
		private void tlMain_GetSelectImage(object sender, GetSelectImageEventArgs e)
		{
			SetNodeImage(e);
		}
		private void tlMain_DoubleClick(object sender, System.EventArgs e)
		{
			// Double-click opens the sheet and makes the node's measurement visible.
			HandleTreeClick(true);
		}
		/// <summary>
		/// Rows on the open sheet that are not selected get a lighter background. Each RGB channel
		/// is multiplied by 1.3, rounded and capped at 230: 100 becomes 130, and 200 becomes 230.
		/// Setting Handled afterwards suppresses default painting of the cells that do not apply to
		/// the node type.
		/// </summary>
		private void tlMain_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
		{
			int nodeType = ilLIB.ToInt(e.Node.GetValue(this.tlcNodeType), -1);
			bool isCurSheetAsMeasurement = false;
			if (nodeType == 3 || nodeType == 2 || nodeType == 4)
			{
				string gId;
				switch (nodeType)
				{
					case 2:	//sheet
						gId = e.Node.GetValue(this.tlcId).ToString();
						break;
					case 3:	//strctrlelm
						gId = e.Node.GetValue(this.tlcSheetId).ToString();
						break;
					default:	//rebar
						gId = e.Node.ParentNode != null ? e.Node.ParentNode.GetValue(this.tlcSheetId).ToString() : "";
						break;
				}
				// A rebar row without a parent stops here, so no cell of it is suppressed.
				if (gId == "") return;
				if (CurDocCtrl != null && gId == CurDocCtrl.SheetGID) isCurSheetAsMeasurement = true;
			}
			if(!e.Node.IsSelected & isCurSheetAsMeasurement)
			{
				Color w = tlMain.ViewInfo.PaintAppearance.Row.BackColor;
				double rat = 1.3;
				w = Color.FromArgb(Math.Min(230, (int)Math.Round(w.R * rat)), Math.Min(230, (int)Math.Round(w.G * rat)), Math.Min(230, (int)Math.Round(w.B * rat)));
				using (LinearGradientBrush lb = new LinearGradientBrush (e.Bounds, w, w, LinearGradientMode.Horizontal))
					e.Graphics.FillRectangle(lb, e.Bounds);
			}
			
			if (nodeType == 3)
			{
				if (e.Column == this.tlcValue)
				{
					object value = e.Node.GetValue(this.tlcValue);
					e.CellText = (value == null ? "" : ilLIB.Num2View(value.ToString()));
				}
				// A structural element shows its Value through Num2View. Its checkbox is drawn
				// only when it belongs to the open sheet.
				e.Handled = !isCurSheetAsMeasurement && e.Column == this.tlcVisible;
			}
			else if(nodeType ==4) 
			{
				// Rebar rows draw only Descr, Value, Code and Pos. Other node types draw only
				// Descr, Code and Pos.
				e.Handled = e.Column != this.tlcDescr && e.Column != this.tlcValue && e.Column != this.tlcCode && e.Column != this.tlcPos;
			}
			else 
			{
				e.Handled = e.Column != this.tlcDescr && e.Column != this.tlcCode && e.Column != this.tlcPos;
			}
		}
		private void tlMain_BeforeFocusNode(object sender, BeforeFocusNodeEventArgs e)
		{
			// Focus cannot move while a drawing command is active.
			if(ProjUI.IsDrawing) e.CanFocus = false;
		}
		private void tlMain_AfterFocusNode(object sender, NodeEventArgs e)
		{
			SetButtons();
		}

		/// <summary>
		/// Ends the edit so the new checkbox value is stored, then opens the sheet and applies that
		/// state.
		/// </summary>
		private void riVisible_CheckedChanged(object sender, EventArgs e)
		{
			if (tlMain.FocusedNode == null) return;

			this.tlMain.EndCurrentEdit();
			HandleTreeClick(((DevExpress.XtraEditors.CheckEdit)sender).Checked);
		}
		/// <summary>
		/// When the layout was not restored, or was restored with a position of 0, the splitter
		/// goes to 1.8/3 of the height. A height of 322 gives 193.2, which is rounded to 193. The
		/// initial node is then processed.
		/// </summary>
		protected override void AfterLoad()
		{
			base.AfterLoad();

			// Setting sizes & positions

			int SplitterPos = Convert.ToInt32(this.sccMainTree.Height * 1.8/3.0);

			if (!ilLIB.MainFrmIntfc.LayoutRestoredFromRegistry)
			{
				sccMainTree.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
				sccMainTree.SplitterPosition = SplitterPos;
			}
			else 
				if(sccMainTree.SplitterPosition == 0) sccMainTree.SplitterPosition = SplitterPos;

			DoFocusedNode(this.tlMain.FocusedNode);

		}
		
	#endregion
		/// <summary>
		/// Hiding the docked rebar page saves its editor.
		/// </summary>
		private void xtpRebarElmnt_VisibleChanged(object sender, EventArgs e)
		{
			if (m_RebarElmntCtrl != null && !xtpRebarElmnt.PageVisible) m_RebarElmntCtrl.Save();
		}

	#region Notification listeners
		

		/// <summary>
		/// Reads MSRMNTGID, SheetGID and IsVisible from ;-separated text, where only "1" means
		/// visible. A measurement id takes priority. A sheet id sets Visible on every direct child
		/// and on the type-3 grandchildren of the sheet node, leaving the rebar grandchildren
		/// unchanged.
		/// </summary>
		private void SetMeasurementNodeVisibility(object data)
		{
			if (data == null) return;
			string gId = data.ToString().ReadToken("MSRMNTGID", ";");
			string sGId = data.ToString().ReadToken("SheetGID", ";");
			bool visible = data.ToString().ReadToken("IsVisible", ";") == "1";
			if(gId != "") SetMeasurementVisibility(gId, visible);
			else if(sGId != "") 
			{
				int visib = visible ? 1 : 0;
				TreeListNode sheetNode = this.tlMain.FindNodeByKeyID(TypeDescriptor.GetConverter(Guid.Empty).ConvertFrom(sGId));
				if (sheetNode != null)
				{
					this.tlMain.BeginUpdate();

					for (int i = 0; i < sheetNode.Nodes.Count; i++)
					{
						sheetNode.Nodes[i].SetValue(this.tlcVisible, visib);
						for (int j = 0; j < sheetNode.Nodes[i].Nodes.Count; j++)
						{
							TreeListNode rebarNode = sheetNode.Nodes[i].Nodes[j];
							if (ilLIB.ToInt(rebarNode.GetValue(this.tlcNodeType), -1) == 3) rebarNode.SetValue(this.tlcVisible, visib);
						}
					}
					this.tlMain.EndUpdate();
				}
			}
		}
		/// <summary>
		/// The target is REId when the undo info is a RebarsUndoInfo, and FocusToNodeId otherwise.
		/// If it is not in the tree and nothing is focused, the first visible node is focused and
		/// the buttons are refreshed for it.
		/// </summary>
		private void FocusNode(pncFocusNodeInfo info)
		{
			if (info == null) return; 
			Guid gId = (Guid)(!(info.UndoInfo is RebarsUndoInfo) ? info.FocusToNodeId : (info.UndoInfo as RebarsUndoInfo).REId);
			if (gId == Guid.Empty) return;

			TreeListNode ndSEl = this.tlMain.FindNodeByKeyID(gId);
			if (ndSEl != null)
			{
				if (this.tlMain.FocusedNode != ndSEl) this.tlMain.SetFocusedNode(ndSEl);
			}
			else if(this.tlMain.FocusedNode == null)
			{
				ndSEl = this.tlMain.GetNodeByVisibleIndex(0);
				this.tlMain.SetFocusedNode(ndSEl);
				SetButtons(ndSEl);
			}
		}

		/// <summary>
		/// Drops the global measurement's layer reference when that layer belongs to the document
		/// being closed.
		/// </summary>
		private void ClearRebarElmntDocument(bririzoLib.IDocMsrmnts2dCtrl docCtrl)
		{
			if (docCtrl != null && this.m_GlblRbrElmnt.Msrmnt != null && this.m_GlblRbrElmnt.Msrmnt.MSRMNTLayer != null)
			{
				if (this.m_GlblRbrElmnt.Msrmnt.MSRMNTLayer.Document == docCtrl.vdDoc)
					this.m_GlblRbrElmnt.Msrmnt.MSRMNTLayer = null;
			}
		}

		/// <summary>
		/// View messages for other projects are ignored. Every branch returns true.
		/// </summary>
		public override bool HandleNotification(INotificationMessage message)
		{
			base.HandleNotification(message);
			if (message is ProjectViewNotificationMessage)
			{
				ProjectViewNotificationMessage pvnm = message as ProjectViewNotificationMessage;
				if (pvnm.ProjId != this.Proj.ProjGID) return true;
				switch (pvnm.Code)
				{
					case ProjectViewNotificationCode.ProjReloaded:
						ILVSLib.pncRefreshViewsInfo info = pvnm.Data as ILVSLib.pncRefreshViewsInfo;
						// Rebuilds only when the reload info says rebars are affected.
						if (info != null && info.IsRebars) UpdateTree(true);
						break;
					case ProjectViewNotificationCode.SetMsrmntVisibilityRequest:
						SetMeasurementNodeVisibility(pvnm.Data);
						break;
					case ProjectViewNotificationCode.FocusToNode:
						FocusNode(pvnm.Data as ILVSLib.pncFocusNodeInfo);
						break;
					case ProjectViewNotificationCode.NewSheetsAdded:
						SheetsAdded(pvnm.Data, HostServices.DrawingOperationMode.Insertion/*Insertion to go to the sheet if needed*/);	//virtual and overridden to add specific treelist of the type operationmode
						break;
					case ProjectViewNotificationCode.ShowPanel:
						SaveProject();
						// Showing the panel saves and recomputes whether the Visible column can
						// take focus for the current node.
						SetVisibilityColumnFocus(this.tlMain.FocusedNode);
						break;
					case ProjectViewNotificationCode.CloseDocument:
						SaveProject();
						ClearRebarElmntDocument(pvnm.Data as bririzoLib.IDocMsrmnts2dCtrl);
						break;
					case ProjectViewNotificationCode.ClosePanel:
						// Closing this panel saves and hides the floating form without changing
						// WasOpen.
						if ((pvnm.Data == null ? "" : pvnm.Data.ToString()) == ProjectPanel.Rebars.ToString())
						{
							SaveProject();
							HideRebarElmntExFrm(false, true);
						}
						break;
					case ProjectViewNotificationCode.PanelVisible:
						if ((pvnm.Data == null ? "" : pvnm.Data.ToString()) == ProjectPanel.Rebars.ToString()) DoFocusedNode(this.tlMain.FocusedNode);
						break;
					case ProjectViewNotificationCode.ProjDataFilesMerged:
						// Merged data files refresh the editors only while this control is
						// visible.
						if (this.Visible) UpdateRebarElmntsCtrl();
						break;
				}
			}
			else if (message is SheetNotificationMessage)
			{
				switch ((message as SheetNotificationMessage).Code)
				{
					case DrawingNotificationCode.SheetRegisteredInDatabase:	
					case DrawingNotificationCode.NewSheetWasAssignedToDrawing:		// 3DAnnotation project case
					case DrawingNotificationCode.SheetDataModified:
						// Sheet changes refresh the focused node only when the Rebars panel is
						// active.
						if(ProjUI.ActivePanel == ProjectPanel.Rebars)
							DoFocusedNode(this.tlMain.FocusedNode);
						break;
				}
			}
			return true;
		}

		protected override bool HandleDelete()
		{
			// The Delete key follows the same enabled state as the delete button, and always
			// reports the key as handled.
			if (GetButton("bbiDeleteX__Measurement").Enabled) DeleteMeasurement();
			return true;
		}
	#endregion


	}
}
