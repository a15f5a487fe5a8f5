/*
 * The product information of the browser in the product view: the properties of the chosen family
 * or size in the property grid and its diagrams as pages beside them (CDiagramPicControlFactory).
 * The item shown is the product's properties item, which draws the diagrams and keeps the operating
 * points.
 */
using System;
using System.Collections.Generic;
using BrowserControlLib;
using TorviLix;
using QProductBrowse.Common;
using QProductBrowse.Interfaces;
using QProductProperties;

namespace QProductBrowse.QProductBrowserForm
{
  internal class CProductInfoControl : IPresentationControl
  {
    CProductView m_view;
    List<CDiagramPicControl> m_diagrams = new List<CDiagramPicControl>();
    CProductPropertiesItem m_item;

    public CProductInfoControl(CProductView view)
    {
      m_view = view;
    }

    public CProductPropertiesItem currentItem
    {
      get { return m_item; }
    }

    public void display(IProductItem pi)
    {
      CProductSearchItem psi = pi.productItem;
      string[] f = psi.id.Split(';');
      try
      {
        m_item = CProductPropertiesItemFactory.createItem(psi.pcId(), f.Length > 4 ? f[4] : null, psi.isProductSize() && f.Length > 5 ? f[5] : null, null, null);
      }
      catch (InvalidOperationException)
      {
        reset();
        return;
      }
      m_view.propertyGrid.SelectedObject = m_item;

      CDiagramPicControl dc = m_diagrams.Find(d => d.supportsItem(m_item));
      if (dc == null)
      {
        dc = CDiagramPicControlFactory.createDiagramPicControl(m_view.tabControl, m_item);
        m_diagrams.Add(dc);
      }
      foreach (CDiagramPicControl other in m_diagrams)
        if (other != dc)
          other.reset();
      if (dc.supportsItem(m_item))
        dc.display(m_item);
      else
        dc.reset();
    }

    public void reset()
    {
      m_item = null;
      m_view.propertyGrid.SelectedObject = null;
      foreach (CDiagramPicControl dc in m_diagrams)
        dc.reset();
    }
  }
}
