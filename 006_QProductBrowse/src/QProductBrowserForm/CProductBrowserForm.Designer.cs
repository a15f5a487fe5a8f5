namespace QProductBrowse.QProductBrowserForm
{
  partial class CProductBrowserForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.m_splitMain = new System.Windows.Forms.SplitContainer();
      this.m_tabLeft = new System.Windows.Forms.TabControl();
      this.m_tabBrowse = new System.Windows.Forms.TabPage();
      this.m_tree = new System.Windows.Forms.TreeView();
      this.m_tabSearch = new System.Windows.Forms.TabPage();
      this.m_searchParams = new System.Windows.Forms.FlowLayoutPanel();
      this.m_searchTop = new System.Windows.Forms.Panel();
      this.m_cmbCriteria = new System.Windows.Forms.ComboBox();
      this.m_btnAddParam = new System.Windows.Forms.Button();
      this.m_btnSearch = new System.Windows.Forms.Button();
      this.m_tabSettings = new System.Windows.Forms.TabPage();
      this.m_lstClasses = new System.Windows.Forms.CheckedListBox();
      this.m_lstMarketAreas = new System.Windows.Forms.ListBox();
      this.m_cmbLanguage = new System.Windows.Forms.ComboBox();
      this.m_lblDataSource = new System.Windows.Forms.Label();
      this.m_splitProducts = new System.Windows.Forms.SplitContainer();
      this.m_splitList = new System.Windows.Forms.SplitContainer();
      this.m_lstProducts = new System.Windows.Forms.ListView();
      this.m_treeSizes = new System.Windows.Forms.TreeView();
      this.m_chkSizes = new System.Windows.Forms.CheckBox();
      this.m_productView = new BrowserControlLib.CProductView();
      this.m_pnlBottom = new System.Windows.Forms.Panel();
      this.m_lblStatus = new System.Windows.Forms.Label();
      this.m_btnOk = new System.Windows.Forms.Button();
      this.m_btnCancel = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.m_splitMain)).BeginInit();
      this.m_splitMain.Panel1.SuspendLayout();
      this.m_splitMain.Panel2.SuspendLayout();
      this.m_splitMain.SuspendLayout();
      this.m_tabLeft.SuspendLayout();
      this.m_tabBrowse.SuspendLayout();
      this.m_tabSearch.SuspendLayout();
      this.m_searchTop.SuspendLayout();
      this.m_tabSettings.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_splitProducts)).BeginInit();
      this.m_splitProducts.Panel1.SuspendLayout();
      this.m_splitProducts.Panel2.SuspendLayout();
      this.m_splitProducts.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_splitList)).BeginInit();
      this.m_splitList.Panel1.SuspendLayout();
      this.m_splitList.Panel2.SuspendLayout();
      this.m_splitList.SuspendLayout();
      this.m_pnlBottom.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_splitMain
      // 
      this.m_splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_splitMain.Name = "m_splitMain";
      this.m_splitMain.Panel1.Controls.Add(this.m_tabLeft);
      this.m_splitMain.Panel2.Controls.Add(this.m_splitProducts);
      this.m_splitMain.Size = new System.Drawing.Size(1180, 700);
      this.m_splitMain.SplitterDistance = 260;
      // 
      // m_tabLeft
      // 
      this.m_tabLeft.Controls.Add(this.m_tabBrowse);
      this.m_tabLeft.Controls.Add(this.m_tabSearch);
      this.m_tabLeft.Controls.Add(this.m_tabSettings);
      this.m_tabLeft.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_tabLeft.Name = "m_tabLeft";
      // 
      // m_tabBrowse
      // 
      this.m_tabBrowse.Controls.Add(this.m_tree);
      this.m_tabBrowse.Name = "m_tabBrowse";
      this.m_tabBrowse.Text = "Browse";
      // 
      // m_tree
      // 
      this.m_tree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_tree.HideSelection = false;
      this.m_tree.Name = "m_tree";
      // 
      // m_tabSearch
      // 
      this.m_tabSearch.Controls.Add(this.m_searchParams);
      this.m_tabSearch.Controls.Add(this.m_searchTop);
      this.m_tabSearch.Name = "m_tabSearch";
      this.m_tabSearch.Text = "Search";
      // 
      // m_searchParams
      // 
      this.m_searchParams.AutoScroll = true;
      this.m_searchParams.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_searchParams.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this.m_searchParams.Name = "m_searchParams";
      this.m_searchParams.WrapContents = false;
      // 
      // m_searchTop
      // 
      this.m_searchTop.Controls.Add(this.m_btnSearch);
      this.m_searchTop.Controls.Add(this.m_btnAddParam);
      this.m_searchTop.Controls.Add(this.m_cmbCriteria);
      this.m_searchTop.Dock = System.Windows.Forms.DockStyle.Top;
      this.m_searchTop.Name = "m_searchTop";
      this.m_searchTop.Size = new System.Drawing.Size(250, 56);
      // 
      // m_cmbCriteria
      // 
      this.m_cmbCriteria.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.m_cmbCriteria.Location = new System.Drawing.Point(3, 3);
      this.m_cmbCriteria.Name = "m_cmbCriteria";
      this.m_cmbCriteria.Size = new System.Drawing.Size(170, 21);
      // 
      // m_btnAddParam
      // 
      this.m_btnAddParam.Location = new System.Drawing.Point(178, 2);
      this.m_btnAddParam.Name = "m_btnAddParam";
      this.m_btnAddParam.Size = new System.Drawing.Size(60, 23);
      this.m_btnAddParam.Text = "Add";
      this.m_btnAddParam.Click += new System.EventHandler(this.onAddParam);
      // 
      // m_btnSearch
      // 
      this.m_btnSearch.Location = new System.Drawing.Point(3, 29);
      this.m_btnSearch.Name = "m_btnSearch";
      this.m_btnSearch.Size = new System.Drawing.Size(80, 23);
      this.m_btnSearch.Text = "Search";
      this.m_btnSearch.Click += new System.EventHandler(this.onSearch);
      // 
      // m_tabSettings
      // 
      this.m_tabSettings.Controls.Add(this.m_lstClasses);
      this.m_tabSettings.Controls.Add(this.m_lstMarketAreas);
      this.m_tabSettings.Controls.Add(this.m_cmbLanguage);
      this.m_tabSettings.Controls.Add(this.m_lblDataSource);
      this.m_tabSettings.Name = "m_tabSettings";
      this.m_tabSettings.Text = "Settings";
      // 
      // m_lstClasses
      // 
      this.m_lstClasses.CheckOnClick = true;
      this.m_lstClasses.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_lstClasses.Name = "m_lstClasses";
      // 
      // m_lstMarketAreas
      // 
      this.m_lstMarketAreas.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.m_lstMarketAreas.Name = "m_lstMarketAreas";
      this.m_lstMarketAreas.Size = new System.Drawing.Size(250, 60);
      // 
      // m_cmbLanguage
      // 
      this.m_cmbLanguage.Dock = System.Windows.Forms.DockStyle.Top;
      this.m_cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.m_cmbLanguage.Name = "m_cmbLanguage";
      // 
      // m_lblDataSource
      // 
      this.m_lblDataSource.Dock = System.Windows.Forms.DockStyle.Top;
      this.m_lblDataSource.Name = "m_lblDataSource";
      this.m_lblDataSource.Size = new System.Drawing.Size(250, 36);
      // 
      // m_splitProducts
      // 
      this.m_splitProducts.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_splitProducts.Name = "m_splitProducts";
      this.m_splitProducts.Panel1.Controls.Add(this.m_splitList);
      this.m_splitProducts.Panel2.Controls.Add(this.m_productView);
      this.m_splitProducts.Size = new System.Drawing.Size(916, 700);
      this.m_splitProducts.SplitterDistance = 440;
      // 
      // m_splitList
      // 
      this.m_splitList.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_splitList.Name = "m_splitList";
      this.m_splitList.Orientation = System.Windows.Forms.Orientation.Horizontal;
      this.m_splitList.Panel1.Controls.Add(this.m_lstProducts);
      this.m_splitList.Panel2.Controls.Add(this.m_treeSizes);
      this.m_splitList.Panel2.Controls.Add(this.m_chkSizes);
      this.m_splitList.Size = new System.Drawing.Size(440, 700);
      this.m_splitList.SplitterDistance = 440;
      // 
      // m_lstProducts
      // 
      this.m_lstProducts.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_lstProducts.Name = "m_lstProducts";
      // 
      // m_treeSizes
      // 
      this.m_treeSizes.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_treeSizes.HideSelection = false;
      this.m_treeSizes.Name = "m_treeSizes";
      // 
      // m_chkSizes
      // 
      this.m_chkSizes.Dock = System.Windows.Forms.DockStyle.Top;
      this.m_chkSizes.Name = "m_chkSizes";
      this.m_chkSizes.Text = "Select a size";
      // 
      // m_productView
      // 
      this.m_productView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_productView.Name = "m_productView";
      // 
      // m_pnlBottom
      // 
      this.m_pnlBottom.Controls.Add(this.m_lblStatus);
      this.m_pnlBottom.Controls.Add(this.m_btnOk);
      this.m_pnlBottom.Controls.Add(this.m_btnCancel);
      this.m_pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.m_pnlBottom.Name = "m_pnlBottom";
      this.m_pnlBottom.Size = new System.Drawing.Size(1180, 34);
      // 
      // m_lblStatus
      // 
      this.m_lblStatus.Location = new System.Drawing.Point(6, 9);
      this.m_lblStatus.Name = "m_lblStatus";
      this.m_lblStatus.Size = new System.Drawing.Size(900, 18);
      // 
      // m_btnOk
      // 
      this.m_btnOk.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.m_btnOk.Enabled = false;
      this.m_btnOk.Location = new System.Drawing.Point(1014, 5);
      this.m_btnOk.Name = "m_btnOk";
      this.m_btnOk.Size = new System.Drawing.Size(75, 24);
      this.m_btnOk.Text = "OK";
      this.m_btnOk.Click += new System.EventHandler(this.onOk);
      // 
      // m_btnCancel
      // 
      this.m_btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_btnCancel.Location = new System.Drawing.Point(1097, 5);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new System.Drawing.Size(75, 24);
      this.m_btnCancel.Text = "Cancel";
      // 
      // CProductBrowserForm
      // 
      this.AcceptButton = this.m_btnOk;
      this.CancelButton = this.m_btnCancel;
      this.ClientSize = new System.Drawing.Size(1180, 734);
      this.Controls.Add(this.m_splitMain);
      this.Controls.Add(this.m_pnlBottom);
      this.Name = "CProductBrowserForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Product browser";
      this.m_splitMain.Panel1.ResumeLayout(false);
      this.m_splitMain.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_splitMain)).EndInit();
      this.m_splitMain.ResumeLayout(false);
      this.m_tabLeft.ResumeLayout(false);
      this.m_tabBrowse.ResumeLayout(false);
      this.m_tabSearch.ResumeLayout(false);
      this.m_searchTop.ResumeLayout(false);
      this.m_tabSettings.ResumeLayout(false);
      this.m_splitProducts.Panel1.ResumeLayout(false);
      this.m_splitProducts.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_splitProducts)).EndInit();
      this.m_splitProducts.ResumeLayout(false);
      this.m_splitList.Panel1.ResumeLayout(false);
      this.m_splitList.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_splitList)).EndInit();
      this.m_splitList.ResumeLayout(false);
      this.m_pnlBottom.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.SplitContainer m_splitMain;
    private System.Windows.Forms.TabControl m_tabLeft;
    private System.Windows.Forms.TabPage m_tabBrowse;
    private System.Windows.Forms.TreeView m_tree;
    private System.Windows.Forms.TabPage m_tabSearch;
    private System.Windows.Forms.FlowLayoutPanel m_searchParams;
    private System.Windows.Forms.Panel m_searchTop;
    private System.Windows.Forms.ComboBox m_cmbCriteria;
    private System.Windows.Forms.Button m_btnAddParam;
    private System.Windows.Forms.Button m_btnSearch;
    private System.Windows.Forms.TabPage m_tabSettings;
    private System.Windows.Forms.CheckedListBox m_lstClasses;
    private System.Windows.Forms.ListBox m_lstMarketAreas;
    private System.Windows.Forms.ComboBox m_cmbLanguage;
    private System.Windows.Forms.Label m_lblDataSource;
    private System.Windows.Forms.SplitContainer m_splitProducts;
    private System.Windows.Forms.SplitContainer m_splitList;
    private System.Windows.Forms.ListView m_lstProducts;
    private System.Windows.Forms.TreeView m_treeSizes;
    private System.Windows.Forms.CheckBox m_chkSizes;
    private BrowserControlLib.CProductView m_productView;
    private System.Windows.Forms.Panel m_pnlBottom;
    private System.Windows.Forms.Label m_lblStatus;
    private System.Windows.Forms.Button m_btnOk;
    private System.Windows.Forms.Button m_btnCancel;
  }
}
