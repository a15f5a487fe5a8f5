/*
 * Namespaces that CProductTreeControl imports and that hold nothing it uses: the browser's WPF views
 * and the view models beside them are in QProductBrowse.QProductBrowserForm and QProductBrowse.ViewModel.
 */
namespace QProductBrowse.src.Common { }
namespace QProductBrowse.src.WPF.ViewModels { }
namespace QProductBrowse.src.WPF.Controls { }
