/*
 * Builds a tree of product sizes and exposes it to WPF binding. Size codes are split at
 * CSizeItem.SEPARATOR into a prefix and a remainder, grouped by prefix, and the remainders are
 * grouped again recursively into CSizeItem models. View models wrap those models and pass the
 * product-change and refresh delegates on to every child they create. Selecting a leaf that still
 * holds a Product calls ProductChangeDelegate with its model. Sub-items of a product are fetched
 * in the constructor through the searcher of the calling thread.
 */
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;
using QProductBrowse.Interfaces;
using TorviLix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace QProductBrowse.QProductBrowserForm
{
    class CSizeItemVM : BrowserControlLib.WPF.ViewModels.CBaseViewModel
    {
      CSizeItem m_Model;

      DHandleProductChange m_ProductChangeDelegate;

      public DHandleProductChange ProductChangeDelegate
      {
        get { return m_ProductChangeDelegate; }
        set { m_ProductChangeDelegate = value; }
      }

      DRefreshNeeded refreshTreeDelegate;
      public DRefreshNeeded RefreshTreeDelegate
      {
        get
        {
          return refreshTreeDelegate;
        }

        set
        {
          refreshTreeDelegate = value;
        }
      }

    #region Constructor
    /// <summary>
    /// When the model has a product with sub-nodes but no items yet, the items are loaded here.
    /// Once items exist, Product is cleared, so the node acts as a group and selecting it raises no
    /// product change.
    /// </summary>
    public CSizeItemVM(CSizeItem pModel)
    {
      m_Model = pModel;

      if (m_Model.Product != null && m_Model.Items.Count == 0 && m_Model.Product.hasSubNodes())
      {
        m_Model.Items = GetSubItems();
        if (m_Model.Items.Count > 0)
          m_Model.Product = null;
      }

      PropertyChanged += this.CSizeItemVM_PropertyChanged;
    }
    #endregion

    #region Bindable_Properties

    public string Name
    {
      set
      {
        m_Model.Name = value;
        OnPropertyChanged("Name");
      }
      get
      {
        return m_Model.Name;
      }
    }

    public bool SizeItemIsSelected
    {
      get
      {
        return m_Model.IsSelected;
      }
      set
      {
        if (m_Model.IsSelected != value)
        {
          m_Model.IsSelected = value;
          OnPropertyChanged("SizeItemIsSelected");
        }
      }
    }

    public bool IsExpanded
    {
      get { return m_Model.IsExpanded; }
      set
      {
        if (m_Model.IsExpanded != value)
        {
          m_Model.IsExpanded = value;

          OnPropertyChanged("IsExpanded");
        }
      }
    }

    /// <summary>
    /// Each get builds a new list of new view models. IsExpanded and selection persist because they
    /// write through to the model, and the delegates are copied from this node. A child starts
    /// expanded only when it has fewer than 30 children of its own; building it may query the
    /// searcher.
    /// </summary>
    public List<CSizeItemVM> Items
    {
      get
      {
        List<CSizeItemVM> li = new List<CSizeItemVM>();

        foreach (CSizeItem item in m_Model.Items)
        {
            CSizeItemVM vmItem = new CSizeItemVM(item);
            vmItem.IsExpanded = vmItem.Items.Count < 30;
            if (ProductChangeDelegate != null)
                vmItem.ProductChangeDelegate = ProductChangeDelegate;

            if (RefreshTreeDelegate != null)
                vmItem.RefreshTreeDelegate = RefreshTreeDelegate;

            li.Add(vmItem);
        }

        return li;
      }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Groups the codes under an item named ROOT, calls Minimize on each top group, then lets
    /// SetRootItems attach the search items and the owner.
    /// </summary>
    public static CSizeItem GetSizeTree(CProductSearchItem[] pSubItems, IProductItem pOwner)
    {
      CSizeItem root = new CSizeItem("ROOT");
      root.Items = ParseToList(pSubItems);

      foreach (var item in root.Items)
      {
        item.Minimize();
      }
      root.SetRootItems(pSubItems.ToList(), pOwner);

      return root;
    }


    public static List<CSizeItem> ParseToList(CProductSearchItem[] pSubItems)
    {
      List<string> li = new List<string>();

      foreach (var item in pSubItems)
      {
        li.Add(item.code);
      }

      return CSizeItemVM.ParseToList(li);
    }

    /// <summary>
    /// Walks down through first children, expanding each group, until it reaches a leaf and selects
    /// it; the property-changed handler then raises the product change.
    /// </summary>
    public void SelectFirst()
    {
      if (this.Items.Count > 0)
      {
        IsExpanded = true;
        Items[0].ProductChangeDelegate = m_ProductChangeDelegate;
        Items[0].SelectFirst();

      }
      else
      {
        SizeItemIsSelected = true;
      }
    }

    /// <summary>
    /// Only leaves hold a selection to clear; groups just recurse into their children.
    /// </summary>
    public void DeselectAll()
    {
      List<CSizeItemVM> items = this.Items;
      if (items.Count > 0)
      {
        foreach (var item in items)
        {
          item.DeselectAll();
        }
      }
      else if(SizeItemIsSelected)
      {
        SizeItemIsSelected = false;
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Codes A&lt;sep&gt;1, A&lt;sep&gt;2, B&lt;sep&gt;3 and C give a group A with children 1 and
    /// 2, a leaf named B&lt;sep&gt;3 and a leaf C. A prefix that has exactly one remainder is
    /// joined back into a single leaf name. A plain code that is already a key is not added again.
    /// </summary>
    private static List<CSizeItem> ParseToList(List<string> pSubItems)
    {
      Dictionary<string, List<string>> myDic = new Dictionary<string, List<string>>();
      foreach (var item in pSubItems)
      {
        if(item.Contains(CSizeItem.SEPARATOR))
        {
          int index = item.IndexOf(CSizeItem.SEPARATOR);
          string prefix = item.Substring(0, index);
          string number = item.Substring(index + 1);
          List<string> li;
          if (myDic.TryGetValue(prefix, out li))
                         li.Add(number);
          else
            myDic.Add(prefix, new List<string>() { number });
        }
        else
        {
          if (!myDic.ContainsKey(item))
            myDic.Add(item, new List<string>());
        }
      }

      List<CSizeItem> items = new List<CSizeItem>();

      foreach (var item in myDic)
      {
        CSizeItem si = new CSizeItem(item.Key);

        if (item.Value.Count > 1)
          si.Items.AddRange(ParseToList(item.Value));
        else if(item.Value.Count == 1)
          si.Name = si.Name + CSizeItem.SEPARATOR + item.Value[0];

        items.Add(si);
      }

      // Dictionary order is not meaningful, so the groups are sorted before they are returned.
      items.threadAbortSafeSort();

      return items;
    }

    void CSizeItemVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "SizeItemIsSelected" && SizeItemIsSelected == true)
      {
        if (m_Model.Product != null)
        {
          if (ProductChangeDelegate != null)
            ProductChangeDelegate(m_Model);
        }
      }
    }

    /// <summary>
    /// When all sub-nodes fall under one group that has children, that level is skipped and the
    /// group's children are returned directly.
    /// </summary>
    private List<CSizeItem> GetSubItems()
    {
      CProductSearchItem productItem = m_Model.Product;

      CProductSearchItem[] pitems = new CProductSearchItem[0];

      TorviLix.CProductSearch ps = CThreadManager.instance.productSearcherByThread(Thread.CurrentThread);
      ps.getSubNodesOf(ref productItem, ref pitems);

      CSizeItem sizeTree = GetSizeTree(pitems, m_Model);

      if (sizeTree.Items.Count == 1 && sizeTree.Items[0].Items.Count > 0)
        return sizeTree.Items[0].Items;
      else
        return sizeTree.Items;
    }
    #endregion

    }
}
