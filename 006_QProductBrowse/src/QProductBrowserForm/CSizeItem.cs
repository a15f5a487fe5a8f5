/*
 * One node of the size tree: a group of codes sharing a prefix before SEPARATOR, or a leaf holding
 * the size's search item. Nodes sort by name, numbers by value.
 */
using System.Collections.Generic;
using TorviLix;
using QProductBrowse.Common;
using QProductBrowse.Interfaces;

namespace QProductBrowse.QProductBrowserForm
{
  internal class CSizeItem : IProductItem, System.IComparable
  {
    public const string SEPARATOR = "-";

    CProductProcessInfo m_processInfo;

    public CSizeItem(string name)
    {
      Name = name;
      Items = new List<CSizeItem>();
    }

    public string Name { get; set; }
    public List<CSizeItem> Items { get; set; }
    public CProductSearchItem Product { get; set; }
    public bool IsSelected { get; set; }
    public bool IsExpanded { get; set; }

    /// <summary>A group with one child takes the child's place: "A" over "1" over "x", "y" becomes "A-1" over "x", "y".</summary>
    public void Minimize()
    {
      while (Items.Count == 1)
      {
        CSizeItem child = Items[0];
        Name = Name + SEPARATOR + child.Name;
        Items = child.Items;
        Product = child.Product;
      }
      foreach (CSizeItem item in Items)
        item.Minimize();
    }

    /// <summary>Gives each leaf the search item whose code is the leaf's path of names, and every node the owner.</summary>
    public void SetRootItems(List<CProductSearchItem> items, IProductItem owner)
    {
      setItems(items, owner, null);
    }

    void setItems(List<CProductSearchItem> items, IProductItem owner, string prefix)
    {
      foreach (CSizeItem item in Items)
      {
        string code = prefix == null ? item.Name : prefix + SEPARATOR + item.Name;
        item.owner = owner;
        if (item.Items.Count == 0)
          item.Product = items.Find(p => p.code == code);
        else
          item.setItems(items, owner, code);
      }
    }

    public int CompareTo(object obj)
    {
      return CProductItemUtils.compareNames(Name, ((CSizeItem)obj).Name);
    }

    #region IProductItem
    public CProductSearchItem productItem
    {
      get { return Product; }
    }

    public CProductProcessInfo processInfo
    {
      get
      {
        if (m_processInfo == null)
          m_processInfo = new CProductProcessInfo(this, CProcessInfo.empty);
        return m_processInfo;
      }
    }

    public IProductItem owner { get; set; }

    public void copyFrom(IProductItem pi)
    {
      Product = pi.productItem;
      processInfo.copyProcessFrom(pi.processInfo);
    }
    #endregion
  }
}
