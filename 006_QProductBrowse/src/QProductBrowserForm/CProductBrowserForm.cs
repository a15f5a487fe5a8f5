/*
 * The browse dialog's window (IBrowserForm): the class tree, the parameter search and the settings
 * (classes, market areas, description language, data source) on the left, the product list with its
 * previews and the size tree in the middle, and the product view (3D model, dimension drawing,
 * properties and diagrams) on the right. CFormDirector drives it; the form only shows and reports.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using QProductBrowse.Common;
using QProductBrowse.Interfaces;

namespace QProductBrowse.QProductBrowserForm
{
  internal partial class CProductBrowserForm : Form, IBrowserForm
  {
    CGeometryViewControl m_gmControl;
    CProductInfoControl m_infoControl;
    CProductTreeControl m_browseControl;
    CProductListControl m_listControl;

    public event EventHandler okClicked;
    public event EventHandler searchClicked;
    public event EventHandler addParamClicked;

    public CProductBrowserForm()
    {
      InitializeComponent();
      m_gmControl = new CGeometryViewControl(m_productView.geometryControl);
      m_infoControl = new CProductInfoControl(m_productView);
      m_browseControl = new CProductTreeControl(m_tree);
      m_listControl = new CProductListControl(m_lstProducts);
    }

    #region IBrowserForm
    public IPresentationControl gmModelControl { get { return m_gmControl; } }
    public IPresentationControl productInfoControl { get { return m_infoControl; } }
    public IBrowseControl browseControl { get { return m_browseControl; } }
    public IProductListControl productListControl { get { return m_listControl; } }
    public Form mainForm { get { return this; } }
    public Control productSelectionControl { get { return m_lstProducts; } }
    public CheckBox sizeSelectionControl { get { return m_chkSizes; } }
    public CheckedListBox partClassControl { get { return m_lstClasses; } }
    public ListBox MarketAreaControl { get { return m_lstMarketAreas; } }

    public void setTabControlState(bool enabled)
    {
      m_tabLeft.Enabled = enabled;
    }

    public void setDataSourceSettings(string path, bool useCloud)
    {
      m_lblDataSource.Text = useCloud ? "Data source: cloud" : "Data source: " + path;
    }

    public void setStatusText(string status)
    {
      m_lblStatus.Text = status;
    }

    public void setDescriptionLanguages(Dictionary<int, string> lngs, int selectedLngId)
    {
      m_cmbLanguage.Items.Clear();
      foreach (KeyValuePair<int, string> l in lngs)
      {
        int i = m_cmbLanguage.Items.Add(new KeyValuePair<int, string>(l.Key, l.Value));
        if (l.Key == selectedLngId)
          m_cmbLanguage.SelectedIndex = i;
      }
    }

    public void refreshProductList()
    {
      m_lstProducts.Refresh();
    }

    public void setProductControlsVisibility(bool pVisible)
    {
      m_productView.Visible = pVisible;
      m_btnOk.Enabled = pVisible;
    }
    #endregion

    public CProductTreeControl treeControl { get { return m_browseControl; } }
    public CProductListControl listControl { get { return m_listControl; } }
    public CProductInfoControl infoControl { get { return m_infoControl; } }
    public TreeView sizeTree { get { return m_treeSizes; } }
    public ComboBox criteriaControl { get { return m_cmbCriteria; } }
    public ComboBox languageControl { get { return m_cmbLanguage; } }

    /// <summary>A row of the parameter search: name, comparison and values (or the text), unit and delete.</summary>
    public void addSearchParamRow(CSearchParamContainerVM container)
    {
      FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Tag = container };
      row.Controls.Add(new Label { Text = container.Name, AutoSize = true, Padding = new Padding(0, 5, 0, 0) });
      CSimpleSearchProperty simple = container.Model as CSimpleSearchProperty;
      if (simple != null)
      {
        TextBox t = new TextBox { Width = 110 };
        t.TextChanged += (s, e) => simple.Value = t.Text;
        row.Controls.Add(t);
      }
      else
      {
        CSearchParamCommonVM vm = new CSearchParamCommonVM(container.Model);
        ComboBox cmp = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60, Visible = vm.ComparisonItemsVisible };
        cmp.Items.AddRange(vm.ComparisonItems.ToArray());
        TextBox v1 = new TextBox { Width = 50 }, v2 = new TextBox { Width = 50 };
        cmp.SelectedIndexChanged += (s, e) => { vm.SelectedComboIndex = cmp.SelectedIndex; v2.Visible = vm.Value2Visible; };
        if (vm.ComparisonItems.Count > 0)
          cmp.SelectedIndex = vm.SelectedComboIndex;
        v1.TextChanged += (s, e) => vm.Value1 = v1.Text;
        v2.TextChanged += (s, e) => vm.Value2 = v2.Text;
        v2.Visible = vm.Value2Visible;
        row.Controls.AddRange(new Control[] { cmp, v1, v2, new Label { Text = vm.Unit, AutoSize = true, Visible = vm.UnitVisible, Padding = new Padding(0, 5, 0, 0) } });
      }
      Button del = new Button { Text = "X", Width = 24 };
      del.Click += (s, e) => { container.DeleteCmd.Execute(null); m_searchParams.Controls.Remove(row); };
      row.Controls.Add(del);
      m_searchParams.Controls.Add(row);
    }

    public void clearSearchParamRows()
    {
      m_searchParams.Controls.Clear();
    }

    void onAddParam(object sender, EventArgs e)
    {
      if (addParamClicked != null)
        addParamClicked(this, e);
    }

    void onSearch(object sender, EventArgs e)
    {
      if (searchClicked != null)
        searchClicked(this, e);
    }

    void onOk(object sender, EventArgs e)
    {
      if (okClicked != null)
        okClicked(this, e);
    }
  }
}
