/*
 * Drives the browse dialog. showDialog applies the settings to the shared product searcher and the
 * worker operations (language, model version, the classes as common filter, the one class to open
 * on), brings the content index up to date, then fetches the class tree; selecting a tree node fetches
 * its products, selecting a product shows its model, properties and diagrams and (with size
 * selection) fetches its sizes into the size tree. The parameter search fetches the families meeting
 * the search parameters. Worker results and messages come back to the form through BeginInvoke. OK
 * hands the chosen product (the size, or the family without size selection) back in the settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TorviLix;
using QProductBrowse.Common;
using QProductBrowse.Interfaces;
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;
using QProductBrowse.ViewModel;
using QSiteItems;

namespace QProductBrowse.QProductBrowserForm
{
  internal class CFormDirector : IBrowserDialog
  {
    static readonly Dictionary<int, string> sm_languages = new Dictionary<int, string>
    {
      { 1512, "English" }, { 1513, "Deutsch" }, { 1515, "Français" }, { 1528, "Русский" }, { 1539, "中文" }
    };

    CProductBrowserForm m_form;
    CBrowseSettings m_settings;
    CSearchParamsVM m_search;
    List<CSearchProperty> m_criteria = new List<CSearchProperty>();
    IProductItem m_selected;
    IProductItem m_chosen;

    public event MethodInvoker settingsUpdated;

    /// <summary>The form while the dialog is open.</summary>
    internal CProductBrowserForm form
    {
      get { return m_form; }
    }

    public bool showDialog(CBrowseSettings settings)
    {
      m_settings = settings;
      applySettings();
      using (m_form = new CProductBrowserForm())
      {
        initForm();
        m_form.Shown += (s, e) => CThreadManager.instance.contentIndexUpdate(onIndexUpdated);
        bool ok = m_form.ShowDialog() == DialogResult.OK;
        CThreadManager.instance.Dispose();
        m_form = null;
        return ok;
      }
    }

    void applySettings()
    {
      CThreadManager.instance.cultureInfo = new CultureInfo(CCommonUtils.getLanguageCode(m_settings.languageId));
      CQproductBrowser.configureSearchers(m_settings.languageId, m_settings.qmdMaxVersion);
      CProductSearchFilter common = new CProductSearchFilter();
      foreach (partClassId pc in m_settings.partClasses)
        common.addPartClass(pc);
      // the one class the tree opens on is browsed too
      short oneClass;
      if (short.TryParse(m_settings.partClassId, out oneClass) && m_settings.partClasses.Count == 0)
        common.addPartClass((partClassId)oneClass);
      CProductSearchManager.instance.commonFilter = common;
      CProductSearchManager.instance.PartClassId = m_settings.partClassId;
    }

    void initForm()
    {
      IBrowserForm bf = m_form;
      bf.setDataSourceSettings(m_settings.dataPath, m_settings.useCloud);
      bf.setDescriptionLanguages(sm_languages, m_settings.languageId);
      bf.setProductControlsVisibility(false);
      bf.sizeSelectionControl.Checked = m_settings.selectSize;
      foreach (string ma in m_settings.marketAreas)
      {
        int i = bf.MarketAreaControl.Items.Add(ma);
        if (ma == m_settings.marketArea)
          bf.MarketAreaControl.SelectedIndex = i;
      }
      fillPartClasses();

      CThreadManager.instance.statusMessage += (s) => toForm(() => bf.setStatusText(s));
      CThreadManager.instance.errorMessage += (s) => toForm(() => bf.setStatusText(s));
      CThreadManager.instance.noticeMessage += (s) => toForm(() => bf.setStatusText(s));
      CThreadManager.instance.unhandledException += (ex) => { CCommonUtils.logException(ex); toForm(() => bf.setStatusText(ex.InnerException != null ? ex.InnerException.Message : ex.Message)); };

      m_form.treeControl.itemSelected += (s, e) => onTreeNodeSelected();
      m_form.listControl.selectionChanged += (s, e) => onProductSelected(bf.productListControl.selectedItem);
      m_form.sizeTree.AfterSelect += (s, e) => onSizeSelected(e.Node);
      bf.sizeSelectionControl.CheckedChanged += (s, e) => { m_settings.selectSize = bf.sizeSelectionControl.Checked; onProductSelected(bf.productListControl.selectedItem); };
      bf.partClassControl.ItemCheck += (s, e) => m_form.BeginInvoke((MethodInvoker)onClassesChanged);
      m_form.languageControl.SelectedIndexChanged += (s, e) => onLanguageChanged();

      m_search = new CSearchParamsVM(onListItems);
      m_search.errorMessage += (s) => bf.setStatusText(s);
      m_form.addParamClicked += (s, e) =>
      {
        CSearchProperty prop = m_form.criteriaControl.SelectedItem as CSearchProperty;
        if (prop != null)
          m_form.addSearchParamRow(m_search.addParam(prop));
      };
      m_form.searchClicked += (s, e) => { if (m_search.SearchCommand.CanExecute(null)) m_search.SearchCommand.Execute(null); };
      m_form.okClicked += (s, e) => onOk();
    }

    /// <summary>The classes of the dictionary under their disciplines, checked when the settings name them.</summary>
    void fillPartClasses()
    {
      CProductSearch ps = CProductSearchManager.instance.productSearcher;
      CProductSearchItem[] disciplines = new CProductSearchItem[0];
      ps.getDisciplineNodes(ref disciplines);
      foreach (CProductSearchItem d in disciplines)
      {
        CProductSearchItem dn = d;
        CProductSearchItem[] classes = new CProductSearchItem[0];
        ps.getSubNodesOf(ref dn, ref classes);
        foreach (CProductSearchItem c in classes)
          if (m_settings.partClasses.Count == 0 || m_settings.partClasses.Contains(c.pcId()))
            m_form.partClassControl.Items.Add(new CSizeListItem(c), m_settings.partClasses.Contains(c.pcId()));
      }
      ps.resetFilters();
      CProductSearchManager.instance.applyFiltersTo(ps);
    }

    void toForm(MethodInvoker mi)
    {
      if (m_form != null && m_form.IsHandleCreated && !m_form.IsDisposed)
        m_form.BeginInvoke(mi);
    }

    void fetchTree()
    {
      if (string.IsNullOrEmpty(m_settings.partClassId))
        CThreadManager.instance.fetchTreeItems(onTreeItems);
      else
        CThreadManager.instance.fetchTreeItemsWithOneClass(onTreeItems);
    }

    #region worker callbacks

    void onIndexUpdated(object sender, EventArgs e)
    {
      toForm(fetchTree);
    }

    void onTreeItems(CProductSearchItem[] psItems)
    {
      toForm(() =>
      {
        m_form.browseControl.reset();
        foreach (CProductSearchItem psi in psItems)
          m_form.browseControl.addNode(CQproductBrowser.prItemFactory.createProductBrowseItem(psi));
        m_form.browseControl.sort();
      });
    }

    void onListItems(CProductSearchItem[] psItems)
    {
      toForm(() =>
      {
        IProductListControl lc = m_form.productListControl;
        lc.reset();
        lc.initializeList();
        foreach (CProductSearchItem psi in psItems)
          if (psi.isProductFamily() || psi.isProductSubFamily())
            lc.addItem(CQproductBrowser.prItemFactory.createProductListItem(psi));
        m_form.refreshProductList();
        lc.generatePreviews();
      });
    }

    void onSizes(CProductSearchItem[] psItems)
    {
      toForm(() =>
      {
        TreeView tv = m_form.sizeTree;
        tv.Nodes.Clear();
        CSizeItem root = CSizeItemVM.GetSizeTree(psItems, m_selected);
        foreach (CSizeItem item in root.Items)
          tv.Nodes.Add(sizeNode(item));
        tv.ExpandAll();
      });
    }

    static TreeNode sizeNode(CSizeItem item)
    {
      TreeNode tn = new TreeNode(item.Name) { Tag = item };
      foreach (CSizeItem sub in item.Items)
        tn.Nodes.Add(sizeNode(sub));
      return tn;
    }

    #endregion

    #region user actions

    /// <summary>The products of the selected node with those of the nodes joined into it (the manufacturer in other classes).</summary>
    void onTreeNodeSelected()
    {
      IProductBrowseItem bi = m_form.browseControl.selectedItem;
      if (bi == null)
        return;
      List<CProductSearchItem> combined = ((CProductTreeNode)bi).combinedItems;
      CThreadManager.instance.fetchListItems(bi.productItem, psItems => onListItems(psItems.Concat(combined.SelectMany(subNodesOf)).ToArray()));
      updateCriteria(bi.productItem);
    }

    /// <summary>The sub-nodes of an item, read with the searcher of the worker thread calling.</summary>
    static CProductSearchItem[] subNodesOf(CProductSearchItem psi)
    {
      CProductSearchItem[] items = new CProductSearchItem[0];
      CThreadManager.instance.productSearcherByThread(Thread.CurrentThread).getSubNodesOf(ref psi, ref items);
      return items;
    }

    /// <summary>The search criteria of the selected node's class.</summary>
    void updateCriteria(CProductSearchItem psi)
    {
      CPropertyItem[] props = new CPropertyItem[0];
      m_criteria.Clear();
      if (CProductSearchManager.instance.productSearcher.getSearchPropertiesInfo(ref psi, ref props))
        foreach (CPropertyItem pi in props)
          m_criteria.Add(new CSearchProperty(pi));
      m_search.AvailableCriteria = m_criteria;
      ComboBox cb = m_form.criteriaControl;
      cb.Items.Clear();
      foreach (CSearchProperty sp in m_criteria)
        cb.Items.Add(sp);
      cb.DisplayMember = "DisplayName";
      if (cb.Items.Count > 0)
        cb.SelectedIndex = 0;
    }

    void onProductSelected(IProductItem pi)
    {
      m_selected = pi;
      m_form.sizeTree.Nodes.Clear();
      if (pi == null)
      {
        ((IBrowserForm)m_form).setProductControlsVisibility(false);
        return;
      }
      show(pi);
      if (m_form.sizeSelectionControl.Checked)
        CThreadManager.instance.fetchListSubItems(pi.productItem, onSizes);
    }

    void onSizeSelected(TreeNode tn)
    {
      CSizeItem item = tn.Tag as CSizeItem;
      if (item != null && item.Product != null)
        show(item);
    }

    void show(IProductItem pi)
    {
      IBrowserForm bf = m_form;
      bf.setProductControlsVisibility(true);
      bf.gmModelControl.display(pi);
      bf.productInfoControl.display(pi);
      m_chosen = pi;
    }

    void onClassesChanged()
    {
      m_settings.partClasses.Clear();
      foreach (CSizeListItem c in m_form.partClassControl.CheckedItems)
        m_settings.partClasses.Add(c.productItem.pcId());
      applySettings();
      fetchTree();
      raiseSettingsUpdated();
    }

    void onLanguageChanged()
    {
      object sel = m_form.languageControl.SelectedItem;
      if (sel == null)
        return;
      int lng = ((KeyValuePair<int, string>)sel).Key;
      if (lng == m_settings.languageId)
        return;
      m_settings.languageId = lng;
      applySettings();
      fetchTree();
      raiseSettingsUpdated();
    }

    void raiseSettingsUpdated()
    {
      if (settingsUpdated != null)
        settingsUpdated();
    }

    /// <summary>The product shown (the size chosen in the size tree, else the list's product) becomes the result.</summary>
    void onOk()
    {
      if (m_chosen == null || m_chosen.productItem == null)
        return;
      if (m_form.sizeSelectionControl.Checked && !m_chosen.productItem.isProductSize())
      {
        ((IBrowserForm)m_form).setStatusText("Select a size");
        return;
      }
      CProductSearchItem psi = m_chosen.productItem;
      string qpd = null, id = null;
      CProductSearchManager.instance.productSearcher.getProductFileOf(ref psi, ref qpd, ref id);
      m_settings.selectedProduct = psi;
      m_settings.qpdFile = qpd;
      m_settings.productId = id;
      CProductSearchManager.instance.selectedProduct = psi;
      m_form.DialogResult = DialogResult.OK;
    }

    #endregion
  }
}
