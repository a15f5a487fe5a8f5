/*
 * Base of the browser's diagram controls: they add one tab page per diagram (system or process) to
 * the product view's tab control, named TAB_NAME_PREFIX + index and tagged with what they show, and
 * move one shared info field (diagram and sound pictures) onto the selected page. A click on the
 * diagram picture goes to processDiagramClick. The user's choice of a diagram page is remembered
 * (m_diagramTabSelected) so that the next product opens on its diagram again. Page selections reach
 * the control only while it shows a product: reset leaves m_selfChange set until its next display.
 */
using System.Windows.Forms;
using BrowserControlLib;
using TorviLix;
using QProductBrowse.Interfaces;

namespace QProductBrowse.Common
{
  internal abstract class CDiagramPicControl
  {
    protected const string TAB_NAME_PREFIX = "m_tabDiagram";

    protected TabControl m_tab;
    protected CDiagramInfoField m_infoField;
    protected CDiagram m_dgr;
    protected bool m_selfChange;
    protected bool m_diagramTabSelected;

    public CDiagramPicControl(TabControl tab)
    {
      m_tab = tab;
      m_dgr = new CDiagram();
      m_infoField = new CDiagramInfoField();
      m_infoField.Dock = DockStyle.Fill;
      m_infoField.diagramClicked += (sender, e) => processDiagramClick(e.X, e.Y);
      m_tab.Selected += (sender, e) => onTabSelected(sender, e);
    }

    public abstract void display(IProductItem pi);

    public abstract bool supportsItem(IProductItem pi);

    /// <summary>Removes the diagram pages and empties the pictures; page selections are ignored until the next display.</summary>
    public virtual void reset()
    {
      m_selfChange = true;
      m_infoField.reset();
      clearTabs(true);
    }

    protected abstract void updateDiagram();

    protected abstract void onTabSelected(object sender, TabControlEventArgs e);

    protected abstract void processDiagramClick(int x, int y);

    protected bool isDiagramTab(TabPage tp)
    {
      return tp != null && tp.Name.StartsWith(TAB_NAME_PREFIX);
    }

    protected int diagramTabCount()
    {
      int n = 0;
      foreach (TabPage tp in m_tab.TabPages)
        if (isDiagramTab(tp))
          ++n;
      return n;
    }

    /// <summary>
    /// With remove the diagram pages go and the index after the other pages is returned (where new
    /// pages go); without, the pages stay and the index of the first of them is returned.
    /// </summary>
    protected int clearTabs(bool remove)
    {
      int first = -1;
      for (int i = m_tab.TabPages.Count - 1; i >= 0; --i)
      {
        if (!isDiagramTab(m_tab.TabPages[i]))
          continue;
        if (remove)
          m_tab.TabPages.RemoveAt(i);
        else
          first = i;
      }
      return first < 0 ? m_tab.TabPages.Count : first;
    }
  }
}
