/*
 * The product list of the browser on a WinForms list view: one entry per product with its preview
 * image, which CImageManager makes in the background (each entry's CListItemVM gets the file, and
 * the image then comes into the list view's image list on the UI thread).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QProductBrowse.Interfaces;

namespace QProductBrowse.QProductBrowserForm
{
  internal class CProductListControl : IProductListControl
  {
    ListView m_lv;

    public event EventHandler selectionChanged;

    public CProductListControl(ListView lv)
    {
      m_lv = lv;
      m_lv.View = View.LargeIcon;
      m_lv.MultiSelect = false;
      m_lv.HideSelection = false;
      m_lv.LargeImageList = new ImageList { ImageSize = new Size(100, 100), ColorDepth = ColorDepth.Depth32Bit };
      m_lv.SelectedIndexChanged += (s, e) => { if (selectionChanged != null) selectionChanged(this, EventArgs.Empty); };
    }

    public IProductListItem selectedItem
    {
      get { return m_lv.SelectedItems.Count == 0 ? null : ((CListItemVM)m_lv.SelectedItems[0].Tag).Model; }
      set { if (value != null) setSelected(value.productItem.id); }
    }

    public int itemCount
    {
      get { return m_lv.Items.Count; }
    }

    public void initializeList()
    {
      m_lv.Items.Clear();
      m_lv.LargeImageList.Images.Clear();
    }

    public void addItem(IProductListItem pi)
    {
      CListItemVM vm = new CListItemVM(pi);
      vm.PropertyChanged += onImageReady;
      ListViewItem lvi = new ListViewItem(pi.ToString());
      lvi.Name = pi.productItem.id;
      lvi.ToolTipText = pi.productItem.desc;
      lvi.Tag = vm;
      m_lv.Items.Add(lvi);
    }

    public void generatePreviews()
    {
      List<CListItemVM> vms = new List<CListItemVM>();
      foreach (ListViewItem lvi in m_lv.Items)
        vms.Add((CListItemVM)lvi.Tag);
      CImageManager.Instance.LoadProductImages(vms);
    }

    /// <summary>Runs on the thread that made the image.</summary>
    void onImageReady(object sender, PropertyChangedEventArgs e)
    {
      CListItemVM vm = (CListItemVM)sender;
      if (e.PropertyName != "ProductImage" || m_lv.IsDisposed)
        return;
      Image img;
      using (Image file = Image.FromFile(vm.ProductImage))
        img = new Bitmap(file);
      MethodInvoker show = () =>
      {
        string id = vm.Model.productItem.id;
        m_lv.LargeImageList.Images.Add(id, img);
        ListViewItem[] found = m_lv.Items.Find(id, false);
        if (found.Length > 0)
          found[0].ImageKey = id;
      };
      if (m_lv.InvokeRequired)
        m_lv.BeginInvoke(show);
      else
        show();
    }

    public void reset()
    {
      initializeList();
    }

    public void selectAt(int index)
    {
      m_lv.SelectedIndices.Clear();
      if (index >= 0 && index < m_lv.Items.Count)
        m_lv.Items[index].Selected = true;
    }

    public void setSelected(string prId)
    {
      ListViewItem[] found = m_lv.Items.Find(prId, false);
      if (found.Length > 0)
        selectAt(found[0].Index);
    }
  }
}
