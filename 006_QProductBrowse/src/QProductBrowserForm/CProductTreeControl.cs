/*
 * Fills a Windows Forms TreeView with product browse nodes, which it loads lazily from the product
 * searcher of the calling thread. Nodes start as drafts that hold only one child, which marks them
 * as expandable; expanding or selecting a draft calls createNextBrowseNode to load its real
 * children. addNode merges a top-level node into an existing root with the same Name instead of
 * adding it twice. createPreviousBrowseNode climbs from a node through its owners up to a database
 * item and builds each level together with its siblings. All nodes are created through
 * CQproductBrowser.prItemFactory.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using QProductBrowse.Interfaces;
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;
using QProductBrowse.Properties;
using QProductBrowse.Common;
using QProductBrowse.ViewModel;
using System.Windows;
using TorviLix;
using System.Threading;
using BrowserControlLib.WPF.ViewModels;
using BrowserControlLib.WPF;
using Qdraw;
using BrowserControlLib;
using BrowserControlLib.Utils;

namespace QProductBrowse.QProductBrowserForm
{
  #region QpdServerBrowseControls
  /// <summary>
  /// Wraps a TreeView as an IBrowseControl; all node state lives in the tree itself, and this class
  /// only adds handlers, lookup and loading.
  /// </summary>
  class CProductTreeControl : IBrowseControl
  {
    TreeView m_tv;

    public CProductTreeControl(TreeView tv)
    {
      m_tv = tv;
      m_tv.AfterExpand += new TreeViewEventHandler(m_tv_AfterExpand);
      m_tv.AfterSelect += new TreeViewEventHandler(m_tv_AfterSelect);
      m_tv.ShowNodeToolTips = true;
    }

    #region Overrides
    public event TreeViewEventHandler itemSelected;
    public IProductBrowseItem selectedItem
    {
      get
      {
        return m_tv.SelectedNode as IProductBrowseItem;
      }
    }
    public bool enabled
    {
      get
      {
        return m_tv.Enabled;
      }
      set
      {
        m_tv.Enabled = value;
      }
    }
    /// <summary>
    /// A root whose Name matches an existing root is merged into that root through combineNode and
    /// is never added. Otherwise the node is added only when createNextBrowseNode finds sub-items
    /// for it. The very first root is expanded at level 0, so its children show at once.
    /// </summary>
    public void addNode(IProductBrowseItem bi)
    {
      CProductTreeNode node = bi as CProductTreeNode;
      foreach (TreeNode no in m_tv.Nodes)
      {
        if (no.Name == node.Name)
        {
          CProductTreeNode p = no as CProductTreeNode;
          p.combineNode(node);
          return;
        }
      }

      if(createNextBrowseNode(node, true))
      {
        m_tv.Nodes.Add(node);
        if (m_tv.Nodes.Count == 1)
          ExpandUptoLevel(node, 0);
      }
    }

    /// <summary>
    /// Copies only from another CProductTreeControl; each root becomes a new CProductTreeNode
    /// filled by its copyFrom.
    /// </summary>
    public void copyFrom(IBrowseControl ctrl)
    {
      CProductTreeControl ptr = ctrl as CProductTreeControl;
      if (ptr == null) return;

      foreach (TreeNode no in ptr.m_tv.Nodes)
      {
        CProductTreeNode newTNode = new CProductTreeNode();
        newTNode.copyFrom(no as IProductBrowseItem);

        m_tv.Nodes.Add(newTNode);
      }
    }
    #endregion

    #region New_Methods
    /// <summary>
    /// Depth-first search: it checks each root's Name, then asks that root's own find to search its
    /// subtree, and returns the first match or null.
    /// </summary>
    public CProductTreeNode find(string name)
    {
      foreach (TreeNode tn in m_tv.Nodes)
      {
        CProductTreeNode ptn = tn as CProductTreeNode;
        if (tn.Name == name)
          return ptn;

        CProductTreeNode fo = ptn.find(name);
        if (fo != null)
          return fo;
      }
      return null;
    }

    /// <summary>
    /// Puts the new node at the same index as the root with the same Name, so the order of roots is
    /// kept; only roots are compared, and false means nothing changed.
    /// </summary>
    public bool replaceNode(IProductBrowseItem bi)
    {
      CProductTreeNode node = bi as CProductTreeNode;
      
      foreach (TreeNode no in m_tv.Nodes)
      {
        if (no.Name == node.Name)
        {
          int index = m_tv.Nodes.IndexOf(no);
          m_tv.Nodes.Remove(no);
          m_tv.Nodes.Insert(index, node);
          return true;
        }
      }
      return false;
    }

    public void reset()
    {
      m_tv.Nodes.Clear();
    }

    public void sort()
    {
      m_tv.Sort();
    }

    /// <summary>
    /// Collapses the whole tree first, so only the path to the found node stays open; an unknown
    /// name leaves the tree collapsed and the selection unchanged.
    /// </summary>
    public void showNode(string name)
    {
      m_tv.CollapseAll();
      CProductTreeNode node = find(name);
      if (node != null)
      {
        node.Expand();
        m_tv.SelectedNode = node;
      }
    }

    /// <summary>
    /// Expands tn and recurses while Level is at most level; with level 0 only the root expands,
    /// because its children have Level 1.
    /// </summary>
    void ExpandUptoLevel(TreeNode tn, int level)
    {
      if (tn.Level <= level)
      {
        tn.Expand();
        foreach (TreeNode child in tn.Nodes)
          ExpandUptoLevel(child, level);
      }
    }

    void m_tv_AfterExpand(object sender, TreeViewEventArgs e)
    {
      CProductTreeNode node = e.Node as CProductTreeNode;
      if (node == null) return;
      // A draft has only a placeholder child, so expanding it loads the real children and their
      // placeholders.
      if (node.draft)
      {
        createNextBrowseNode(node, false);
        m_tv.ResumeLayout(true);
      }

    }
    void m_tv_AfterSelect(object sender, TreeViewEventArgs e)
    {
      CProductTreeNode node = e.Node as CProductTreeNode;
      if (node != null && node.draft)
        createNextBrowseNode(node, false);

      if (itemSelected != null)
        itemSelected(this, e);
    }

    /// <summary>
    /// Fetches the sub-items of baseNode and adds every item that is neither a product family nor a
    /// product size as a draft child. In draft mode it stops after the first child; otherwise it
    /// gives each child one placeholder grandchild. For example, with draft false and items A and
    /// B, where B is a size, the old placeholder is dropped, A is added with one grandchild, B is
    /// skipped, the draft flag is cleared and the method returns true. Skipped items still count
    /// toward the result.
    /// </summary>
    public static bool createNextBrowseNode(IProductBrowseItem baseNode, bool draft)
    {
      CProductSearchItem[] pitems = new CProductSearchItem[0];
      CProductSearchItem psi = baseNode.productItem;

      CProductSearch ps = CThreadManager.instance.productSearcherByThread(Thread.CurrentThread);
      ps.getSubNodesOf(ref psi, ref pitems);

      for (int i = 0; i < pitems.Length; i++)
      {
        // On the first item, the single existing child of a draft node is its placeholder from the
        // draft pass, so it is removed before the real children are added.
        if (baseNode.draft && baseNode.subNodeCount() == 1 && i == 0)
          baseNode.removeNodeAt(0);

        if (!(pitems[i].isProductFamily() || pitems[i].isProductSize()))
        {
          IProductBrowseItem ibi = CQproductBrowser.prItemFactory.createProductBrowseItem(pitems[i]);
          ibi.owner = baseNode;
          ibi.draft = true;
          baseNode.addSubNode(ibi);

          // One child is enough to mark the node as expandable, so it returns here and leaves
          // baseNode.draft as it was.
          if (draft) return true;
          createNextBrowseNode(ibi, true);
        }
      }
      baseNode.draft = draft;
      return pitems.Length > 0;
    }

    /// <summary>
    /// Asks the searcher for the owner and siblings, wraps the owner, and with includeSiblings
    /// attaches siblingNode plus every other sibling as a draft with one placeholder child. It
    /// recurses with the new owner until the owner is a database item and returns that top node; it
    /// returns null if no owner is found at any level.
    /// </summary>
    public static IProductBrowseItem createPreviousBrowseNode(IProductBrowseItem siblingNode, bool includeSiblings)
    {
      CProductSearchItem prodItem = siblingNode.productItem;
      CProductSearchItem ownerProd = new CProductSearchItem();
      CProductSearchItem[] siblings = new CProductSearchItem[0];
      CProductSearch ps = CThreadManager.instance.productSearcherByThread(Thread.CurrentThread);

      if (ps.getOwnerAndSiblingNodesOf(ref prodItem, ref ownerProd, ref siblings))
      {
        IProductBrowseItem ibi = CQproductBrowser.prItemFactory.createProductBrowseItem(ownerProd);
        if (includeSiblings)
        {
          ibi.addSubNode(siblingNode);
          siblingNode.owner = ibi;
          foreach (CProductSearchItem pit in siblings)
          {
            // The node passed in is matched by id and skipped, so it is not added a second time.
            if (siblingNode.productItem.id == pit.id) continue;
            IProductBrowseItem si = CQproductBrowser.prItemFactory.createProductBrowseItem(pit);

            ibi.addSubNode(si);
            si.owner = ibi;
            si.draft = true;
            createNextBrowseNode(si, true);
          }
        }

        if (!ownerProd.isDatabase())
          return createPreviousBrowseNode(ibi, true);
        return ibi;
      }
      return null;
    }
    #endregion
  }
  #endregion
}
