/*
 * The browser's shared parts: the factory that wraps search items as tree nodes and list items, and
 * the product searchers alive in the browser (the shared one and one per worker operation), so that
 * the browse settings reach all of them.
 */
using System.Collections.Generic;
using TorviLix;
using QProductBrowse.Common;

namespace QProductBrowse.QProductBrowserForm
{
  internal static class CQproductBrowser
  {
    static readonly List<CProductSearch> sm_searchers = new List<CProductSearch>();

    public static IProductItemFactory prItemFactory = new CConcreteProductItemFactory();

    public static void registerProductSearcher(CProductSearch ps)
    {
      lock (sm_searchers)
        sm_searchers.Add(ps);
    }

    public static void unRegisterProductSearcher(CProductSearch ps)
    {
      lock (sm_searchers)
        sm_searchers.Remove(ps);
    }

    /// <summary>Data source, description language and model version for the shared and every registered searcher.</summary>
    public static void configureSearchers(int lngId, short qmdMaxVersion)
    {
      List<CProductSearch> all;
      lock (sm_searchers)
        all = new List<CProductSearch>(sm_searchers);
      all.Add(CProductSearchManager.instance.productSearcher);
      foreach (CProductSearch ps in all)
      {
        ps.setDataSource(dataSourceIds.partDataValidation);
        ps.setDescriptionLng(lngId);
        ps.setQmodelMaxVersionId(qmdMaxVersion);
      }
    }
  }
}
