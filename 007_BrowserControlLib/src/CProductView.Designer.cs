using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace BrowserControlLib
{
  public partial class CProductView : UserControl
  {
    #region Variables

    System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.SplitContainer m_splitMain;
    private BrowserControlLib.CGeometryControl m_GeometryControl;
    private System.Windows.Forms.TabControl m_tabDetails;
    private System.Windows.Forms.TabPage m_tabProperties;
    private System.Windows.Forms.PropertyGrid m_propertyGrid;
    private System.Windows.Forms.ToolTip maximizeTip;
    private System.Windows.Forms.ToolTip minimizeTip;
    private ToolTip showDimensionsTip;
    private Button m_sizeBtn;
    private CheckBox m_chkDim;
    private Panel m_btnsPnl;
    #endregion

    #region Overriden base methods

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Initialization

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CProductView));
      this.m_splitMain = new System.Windows.Forms.SplitContainer();
      this.m_btnsPnl = new System.Windows.Forms.Panel();
      this.m_chkDim = new System.Windows.Forms.CheckBox();
      this.m_sizeBtn = new System.Windows.Forms.Button();
      this.m_GeometryControl = new BrowserControlLib.CGeometryControl();
      this.m_tabDetails = new System.Windows.Forms.TabControl();
      this.m_tabProperties = new System.Windows.Forms.TabPage();
      this.m_propertyGrid = new System.Windows.Forms.PropertyGrid();
      this.maximizeTip = new System.Windows.Forms.ToolTip(this.components);
      this.minimizeTip = new System.Windows.Forms.ToolTip(this.components);
      this.showDimensionsTip = new System.Windows.Forms.ToolTip(this.components);
      this.m_splitMain.Panel1.SuspendLayout();
      this.m_splitMain.Panel2.SuspendLayout();
      this.m_splitMain.SuspendLayout();
      this.m_btnsPnl.SuspendLayout();
      this.m_tabDetails.SuspendLayout();
      this.m_tabProperties.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_splitMain
      // 
      resources.ApplyResources(this.m_splitMain, "m_splitMain");
      this.m_splitMain.Name = "m_splitMain";
      // 
      // m_splitMain.Panel1
      // 
      this.m_splitMain.Panel1.Controls.Add(this.m_btnsPnl);
      this.m_splitMain.Panel1.Controls.Add(this.m_GeometryControl);
      // 
      // m_splitMain.Panel2
      // 
      this.m_splitMain.Panel2.Controls.Add(this.m_tabDetails);
      // 
      // m_btnsPnl
      // 
      resources.ApplyResources(this.m_btnsPnl, "m_btnsPnl");
      this.m_btnsPnl.BackColor = System.Drawing.SystemColors.Window;
      this.m_btnsPnl.Controls.Add(this.m_chkDim);
      this.m_btnsPnl.Controls.Add(this.m_sizeBtn);
      this.m_btnsPnl.Name = "m_btnsPnl";
      // 
      // m_chkDim
      // 
      resources.ApplyResources(this.m_chkDim, "m_chkDim");
      this.m_chkDim.BackColor = System.Drawing.SystemColors.Control;
      this.m_chkDim.Image = global::BrowserControlLib.Properties.images.Dimensions;
      this.m_chkDim.Name = "m_chkDim";
      this.showDimensionsTip.SetToolTip(this.m_chkDim, resources.GetString("m_chkDim.ToolTip"));
      this.m_chkDim.UseVisualStyleBackColor = false;
      this.m_chkDim.CheckedChanged += new System.EventHandler(this.onDimCheckedChange);
      // 
      // m_sizeBtn
      // 
      resources.ApplyResources(this.m_sizeBtn, "m_sizeBtn");
      this.m_sizeBtn.BackColor = System.Drawing.SystemColors.Control;
      this.m_sizeBtn.Image = global::BrowserControlLib.Properties.images.Maximize;
      this.m_sizeBtn.Name = "m_sizeBtn";
      this.maximizeTip.SetToolTip(this.m_sizeBtn, resources.GetString("m_sizeBtn.ToolTip"));
      this.minimizeTip.SetToolTip(this.m_sizeBtn, resources.GetString("m_sizeBtn.ToolTip1"));
      this.m_sizeBtn.UseVisualStyleBackColor = false;
      this.m_sizeBtn.Click += new System.EventHandler(this.onMinimizeClick);
      // 
      // m_GeometryControl
      // 
      this.m_GeometryControl.dimValuesForSolid = false;
      resources.ApplyResources(this.m_GeometryControl, "m_GeometryControl");
      this.m_GeometryControl.Name = "m_GeometryControl";
      this.m_GeometryControl.ShowGeomControlsDelegate = null;
      this.m_GeometryControl.temporary3DImage = ((System.Drawing.Image)(resources.GetObject("m_GeometryControl.temporary3DImage")));
      this.m_GeometryControl.temporary3DImageVisible = true;
      this.m_GeometryControl.wireFrameImage = ((System.Drawing.Image)(resources.GetObject("m_GeometryControl.wireFrameImage")));
      // 
      // m_tabDetails
      // 
      this.m_tabDetails.Controls.Add(this.m_tabProperties);
      resources.ApplyResources(this.m_tabDetails, "m_tabDetails");
      this.m_tabDetails.Name = "m_tabDetails";
      this.m_tabDetails.SelectedIndex = 0;
      // 
      // m_tabProperties
      // 
      this.m_tabProperties.Controls.Add(this.m_propertyGrid);
      resources.ApplyResources(this.m_tabProperties, "m_tabProperties");
      this.m_tabProperties.Name = "m_tabProperties";
      this.m_tabProperties.UseVisualStyleBackColor = true;
      // 
      // m_propertyGrid
      // 
      resources.ApplyResources(this.m_propertyGrid, "m_propertyGrid");
      this.m_propertyGrid.Name = "m_propertyGrid";
      this.m_propertyGrid.ToolbarVisible = false;
      // 
      // CProductView
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_splitMain);
      this.Name = "CProductView";
      this.m_splitMain.Panel1.ResumeLayout(false);
      this.m_splitMain.Panel2.ResumeLayout(false);
      this.m_splitMain.ResumeLayout(false);
      this.m_btnsPnl.ResumeLayout(false);
      this.m_tabDetails.ResumeLayout(false);
      this.m_tabProperties.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
