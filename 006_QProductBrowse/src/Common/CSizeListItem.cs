/*
 * Adapts a single CProductSearchItem to IProductListItem with an empty process info. The image
 * members and copyFrom always throw InvalidOperationException, so callers can only use the search
 * item, the owner, the process info and the text.
 */
using TorviLix;
using QProductBrowse.Interfaces;
using System;

namespace QProductBrowse.Common
{
    class CSizeListItem : IProductListItem
    {
      CProductSearchItem m_psi;
      CProductProcessInfo m_processInfo;

      public CSizeListItem(CProductSearchItem psi)
      {
        m_psi = psi;
        // The process info is created once with CProcessInfo.empty and is never replaced.
        m_processInfo = new CProductProcessInfo(this, CProcessInfo.empty);
      }

      #region IProductItem Members

      public System.Drawing.Image productImage { get { throw new System.InvalidOperationException("productImage not implemented for CSizeListItem"); } }

      public System.Drawing.Image previewImage
      {
        get{ throw new System.InvalidOperationException("previewImage not implemented for CSizeListItem"); }
        set{ throw new System.InvalidOperationException("previewImage not implemented for CSizeListItem"); }
      }

      public CProductSearchItem productItem{get { return m_psi; }}

      public CProductProcessInfo processInfo{get { return m_processInfo; }}

      public IProductItem owner { get; set;  }

      public void copyFrom(IProductItem ctrl){ throw new System.InvalidOperationException("copyFrom not implemented for CSizeListItem");}

      #endregion

      /// <summary>
      /// Shows the code, or the description when the code is null or empty.
      /// </summary>
      public override string ToString()
      {
        return string.IsNullOrEmpty(m_psi.code) ? m_psi.desc : m_psi.code;
      }

    }
}
