/*
 * Declares the base product item: a search item, process info, an owner link and copying. It also
 * declares a properties item that adds flags for properties, design software, web link and
 * per-process sound data, along with a size list and process-product access.
 */
using System.Collections.Generic;
using TorviLix;
using QProductBrowse.Common;

namespace QProductBrowse.Interfaces
{
    public interface IProductItem
    {        
        CProductSearchItem productItem { get; }        
        CProductProcessInfo processInfo { get; }

        IProductItem owner { get; set; }
        void copyFrom(IProductItem ctrl);
    }

    internal interface IProductPropertiesItem : IProductItem, IProcessProduct
    {
        bool hasProperties { get; }
        bool hasDesignSoftware { get; }
        bool hasWebLink { get; }

        bool hasSoundData(processId process);

        List<QProductProperties.CPropertySizeListItem> sizes { get; }
    }
}
