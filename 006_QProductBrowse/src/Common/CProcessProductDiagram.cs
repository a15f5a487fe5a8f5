/*
 * Diagrams of flow products (one page per process), radiators (power against temperature difference,
 * not clickable) and pumps (pump curve; a click sets the point where the network curve through it
 * meets the pump curve). They draw through the item's IProcessProduct (the properties item of the
 * product) and set the operating point of a click through it, so the point is kept in the item's
 * process info.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TorviLix;
using QProductBrowse.Interfaces;

namespace QProductBrowse.Common
{
  internal abstract class CProcessProductDiagram : CDiagramPicControl
  {
    IProductItem m_pi;
    IProcessProduct m_pp;
    processId m_pid;

    public CProcessProductDiagram(TabControl tab) : base(tab)
    {
    }

    public override void display(IProductItem pi)
    {
      m_pi = pi;
      m_pp = pi as IProcessProduct;
      List<processId> pids = m_pp == null || !pi.productItem.mayHasDiagram() ? new List<processId>() : pi.processInfo.processIds;
      if (pids.Count == 0)
      {
        reset();
        return;
      }
      if (!pids.Contains(m_pid))
        m_pid = pids.Contains(CProductItemUtils.defaultProcessIdOf(pi.productItem)) ? CProductItemUtils.defaultProcessIdOf(pi.productItem) : pids[0];

      m_selfChange = true;
      m_tab.SuspendLayout();
      int index = clearTabs(diagramTabCount() != pids.Count);
      TabPage selected = null;
      foreach (processId pid in pids)
      {
        TabPage tp;
        if (index >= m_tab.TabPages.Count)
        {
          tp = new TabPage();
          tp.Padding = new Padding(3);
          m_tab.TabPages.Add(tp);
        }
        else
          tp = m_tab.TabPages[index];
        tp.Name = TAB_NAME_PREFIX + index;
        tp.Text = CCommonUtils.localizedProcessName(pid);
        tp.Tag = pid;
        if (pid == m_pid)
          selected = tp;
        ++index;
      }
      selected.Controls.Add(m_infoField);
      if (m_diagramTabSelected)
        m_tab.SelectedTab = selected;
      m_tab.ResumeLayout();
      m_selfChange = false;
      m_infoField.diagramClickable = clickable;
      updateDiagram();
    }

    protected virtual bool clickable
    {
      get { return true; }
    }

    protected override void updateDiagram()
    {
      m_infoField.reset();
      Image img;
      CDiagram dgr;
      if (m_pp.getTechDiagram(m_pid, out dgr, out img, m_infoField.diagramSize))
      {
        m_dgr = dgr;
        m_infoField.diagramPicture = img;
      }
      IProductPropertiesItem ppi = m_pi as IProductPropertiesItem;
      m_infoField.soundGraphVisible = ppi != null && ppi.hasSoundData(m_pid);
      if (m_infoField.soundGraphVisible && m_pp.getSoundGraph(m_pid, out img, m_infoField.soundGraphSize))
        m_infoField.soundGraphPicture = img;
    }

    protected override void onTabSelected(object sender, TabControlEventArgs e)
    {
      if (m_selfChange || e.Action != TabControlAction.Selected || m_pp == null)
        return;
      m_diagramTabSelected = isDiagramTab(e.TabPage);
      if (m_diagramTabSelected)
      {
        m_pid = (processId)e.TabPage.Tag;
        e.TabPage.Controls.Add(m_infoField);
        updateDiagram();
      }
    }

    protected override void processDiagramClick(int x, int y)
    {
      if (m_pp == null || !m_dgr.isPixelInsideDiagram(x, y))
        return;
      m_pp.setOperationPoint(m_pid, x, y, m_infoField.diagramSize, null);
      updateDiagram();
    }
  }

  internal class CFlowProductDiagram : CProcessProductDiagram
  {
    public CFlowProductDiagram(TabControl tab) : base(tab) { }

    public override bool supportsItem(IProductItem pi)
    {
      return CProductItemUtils.isFlowProductItem(pi.productItem);
    }
  }

  internal class CRadiatorProductDiagram : CProcessProductDiagram
  {
    public CRadiatorProductDiagram(TabControl tab) : base(tab) { }

    public override bool supportsItem(IProductItem pi)
    {
      return CProductItemUtils.isRadiatorProductItem(pi.productItem);
    }

    protected override bool clickable
    {
      get { return false; }
    }
  }

  internal class CPumpProductDiagram : CProcessProductDiagram
  {
    public CPumpProductDiagram(TabControl tab) : base(tab) { }

    public override bool supportsItem(IProductItem pi)
    {
      return CProductItemUtils.isPumpProductItem(pi.productItem);
    }
  }
}
