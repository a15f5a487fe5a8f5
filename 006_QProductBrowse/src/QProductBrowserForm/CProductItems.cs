/*
 * The browser's product items: a tree node of the class tree (manufacturers and groups; a draft node
 * holds one placeholder child until it is opened) and a product of the product list (its preview
 * image loaded from the file CImageManager made), plus the list entry's view model.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrowserControlLib.WPF.ViewModels;
using TorviLix;
using QProductBrowse.Common;
using QProductBrowse.Interfaces;

namespace QProductBrowse.QProductBrowserForm
{
  internal class CProductTreeNode : TreeNode, IProductBrowseItem
  {
    CProductSearchItem m_psi;
    CProductProcessInfo m_processInfo;
    List<CProductSearchItem> m_combined = new List<CProductSearchItem>();

    public CProductTreeNode()
    {
      m_psi = new CProductSearchItem();
    }

    /// <summary>Named and shown by the code (the manufacturer for a database), the description as tool tip.</summary>
    public CProductTreeNode(CProductSearchItem psi)
    {
      setItem(psi);
    }

    void setItem(CProductSearchItem psi)
    {
      m_psi = psi;
      Name = string.IsNullOrEmpty(psi.code) ? psi.desc : psi.code;
      Text = Name;
      ToolTipText = psi.desc;
    }

    public CProductSearchItem productItem
    {
      get { return m_psi; }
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

    /// <summary>The items of the nodes joined into this one (the manufacturer in other classes).</summary>
    public List<CProductSearchItem> combinedItems
    {
      get { return m_combined; }
    }

    public IProductItem owner { get; set; }

    public bool draft { get; set; }

    public IProductBrowseItem databaseItem
    {
      get
      {
        IProductBrowseItem bi = this;
        while (bi != null && !bi.productItem.isDatabase())
          bi = bi.owner as IProductBrowseItem;
        return bi;
      }
    }

    /// <summary>Takes the item of another node with a copy of its sub-nodes.</summary>
    public void copyFrom(IProductItem pi)
    {
      setItem(pi.productItem);
      owner = pi.owner;
      CProductTreeNode other = pi as CProductTreeNode;
      if (other == null)
        return;
      draft = other.draft;
      foreach (TreeNode tn in other.Nodes)
      {
        CProductTreeNode n = new CProductTreeNode();
        n.copyFrom(tn as CProductTreeNode);
        n.owner = this;
        Nodes.Add(n);
      }
    }

    public void addSubNode(IProductBrowseItem subNode)
    {
      Nodes.Add((TreeNode)subNode);
    }

    /// <summary>Joins a node of the same name (a manufacturer of another class): both are opened, and its sub-nodes not here yet move here.</summary>
    public void combineNode(IProductBrowseItem node)
    {
      if (draft)
        CProductTreeControl.createNextBrowseNode(this, false);
      if (node.draft)
        CProductTreeControl.createNextBrowseNode(node, false);
      CProductTreeNode other = (CProductTreeNode)node;
      m_combined.Add(other.productItem);
      while (other.Nodes.Count > 0)
      {
        CProductTreeNode sub = (CProductTreeNode)other.Nodes[0];
        other.Nodes.RemoveAt(0);
        if (Nodes.ContainsKey(sub.Name))
          continue;
        sub.owner = this;
        Nodes.Add(sub);
      }
    }

    public int subNodeCount()
    {
      return Nodes.Count;
    }

    public void removeNodeAt(int index)
    {
      Nodes.RemoveAt(index);
    }

    public CProductTreeNode find(string name)
    {
      foreach (TreeNode tn in Nodes)
      {
        CProductTreeNode ptn = tn as CProductTreeNode;
        if (tn.Name == name)
          return ptn;
        CProductTreeNode fo = ptn == null ? null : ptn.find(name);
        if (fo != null)
          return fo;
      }
      return null;
    }
  }

  internal class CProductListItem : IProductListItem
  {
    CProductSearchItem m_psi;
    CProductProcessInfo m_processInfo;
    Image m_preview;

    public CProductListItem(CProductSearchItem psi)
    {
      m_psi = psi;
    }

    /// <summary>The preview file CImageManager made for the item, null until there is one.</summary>
    public string imageFile { get; set; }

    public Image productImage
    {
      get { return string.IsNullOrEmpty(imageFile) ? null : Image.FromFile(imageFile); }
    }

    public Image previewImage
    {
      get { return m_preview ?? productImage; }
      set { m_preview = value; }
    }

    public CProductSearchItem productItem
    {
      get { return m_psi; }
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
      m_psi = pi.productItem;
      owner = pi.owner;
      processInfo.copyProcessFrom(pi.processInfo);
    }

    public override string ToString()
    {
      return string.IsNullOrEmpty(m_psi.code) ? m_psi.desc : m_psi.code;
    }
  }

  /// <summary>A product of the list as the list view shows it: code, description and the preview image file.</summary>
  internal class CListItemVM : CBaseViewModel
  {
    string m_productImage;

    public CListItemVM(IProductListItem model)
    {
      Model = model;
    }

    public IProductListItem Model { get; private set; }

    public string Code
    {
      get { return Model.productItem.code; }
    }

    public string Description
    {
      get { return Model.productItem.desc; }
    }

    public string ProductImage
    {
      get { return m_productImage; }
      set
      {
        m_productImage = value;
        CProductListItem li = Model as CProductListItem;
        if (li != null)
          li.imageFile = value;
        OnPropertyChanged("ProductImage");
      }
    }
  }
}
