/*
 * Declares a factory that turns one catalogue search item into either a browse-tree item or a
 * product list item.
 */
using QProductBrowse.Interfaces;
using TorviLix;

namespace QProductBrowse.QProductBrowserForm
{
    interface IProductItemFactory
    {
        IProductBrowseItem createProductBrowseItem(CProductSearchItem psi);
        IProductListItem createProductListItem(CProductSearchItem psi);
    }
}
