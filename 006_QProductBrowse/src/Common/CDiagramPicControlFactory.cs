/*
 * Chooses the diagram control for a product item. Flow, radiator and pump items are checked in
 * that order and get their own classes. Any other item falls through to the AHU diagram without an
 * AHU check, so callers can use supportsItem on the result.
 */
using TorviLix;
using System.Windows.Forms;
using QProductBrowse.Interfaces;
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;

namespace QProductBrowse.Common
{
    /// <summary>Provides diagram controls for the entire browser</summary>
    internal class CDiagramPicControlFactory
    {
        #region Static tools

        /// <summary>Offers the proper diagram control for the given item</summary>
        public static CDiagramPicControl createDiagramPicControl(TabControl tab, IProductItem pi)
        {
            if (CProductItemUtils.isFlowProductItem(pi.productItem))
                return new CFlowProductDiagram(tab);

            if (CProductItemUtils.isRadiatorProductItem(pi.productItem))
                return new CRadiatorProductDiagram(tab);
            
            if (CProductItemUtils.isPumpProductItem(pi.productItem))
                return new CPumpProductDiagram(tab);
            
            return new CAHUProductDiagram(tab);
        }

        #endregion
    }
}
