/*
 * Declares enums and delegates shared by the browser form: installation positions, connection
 * shapes, kinds of background operation, browse states and searchable property types. It also
 * declares callbacks for deleted search parameters, product changes, thread exceptions, size
 * refreshes and model updates, and the search-property model interface. In the position and shape
 * enums, -1 means undefined and 0 means any.
 */
using System.ComponentModel;
using System.Windows.Forms;
using TorviLix;
using QProductBrowse.Interfaces;
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;
using QProductBrowse.Common;
using QProductProperties;
using QSiteItems;
using QProductBrowse.QProductBrowserForm;
using QProductBrowse.Properties;

namespace QProductBrowse.QProductBrowserForm
{
    /// <summary>
    /// Specifies the types of installation positions.
    /// </summary>
    internal enum InstallationTypes
    {
        /// <summary>None the property is undefined</summary>
        None = -1,
        /// <summary>The product is suited for all installation positions</summary>
        Any = 0,
        /// <summary>Ceiling position</summary>
        Ceiling = 1,
        /// <summary>Floor position</summary>
        Floor = 2,
        /// <summary>Sill position</summary>
        Sill = 3, // kynnyksen alapinta ja seinä leikkaava alue. esim. huoneistoissa, kylmä-ja vesiputkien läpiviennissä tarvittavat kaapeliläpiviennit ja venttilit
        /// <summary>Wall position</summary>
        Wall = 4,
    }
    
    /// <summary>
    /// Specifies the connection types.
    /// </summary>
    enum ConnectionShape
    {
        /// <summary>The connection size is undefined</summary>
        None = -1,
        /// <summary>Any dimension, all connection sizes</summary>
        Any = 0,
        /// <summary>Round connection</summary>
        Round = 1,
        /// <summary>Rectangular connection</summary>
        Rect = 2
    }
        
    /// <summary>
    /// Specifies the types of a threaded operation.
    /// </summary>
    internal enum ThreadedOperation
    {
        /// <summary>No operation is defined</summary>
        None = 0,
        /// <summary>Operation for fetching tree items according to the search criteria</summary>
        FetchTreeItems,
        /// <summary>Operation for fetching list items according to the search criteria</summary>
        FetchListItems,
        /// <summary>Operation for fetching list sub items</summary>
        FetchListSubItems,
        /// <summary>Operation for fetching search results according to the search text</summary>
        FetchSearchResults,
        /// <summary>Updating content index</summary>
        ContentIndexUpdate,
        /// <summary>Load (and create if needed) list preview images. </summary>
        LoadListPreviewImages,
        /// <summary>Fetch tree items with <paramref name="partclass" /></summary>
        FetchTreeWithOneClass,
    }

    /// <summary>
    /// Receives a whole batch of search items in one call rather than one item at a time.
    /// </summary>
    internal delegate void psItemsHandler(CProductSearchItem[] psItems);
    internal delegate void stringHandler(string str);

    /// <summary>
    /// The values are implicit, so Normal, Filter and Search are 0, 1 and 2 in declaration order.
    /// </summary>
    public enum BrowseState
    {
        /// <summary>Normal</summary>
        Normal = 0,
        /// <summary>Filter</summary>
        Filter,
        /// <summary>Search</summary>
        Search
    };

    /// <summary>
    /// Every value is explicit, so reordering or inserting members does not change the existing
    /// numbers.
    /// </summary>
    public enum ePropertyTypes
    {
        None = 0,
        Code = 1,
        Description = 2,
        AirFlow = 3,
        AirDpRange = 4,
        AirMaxSoundLevel = 5,
        LiquidFlow = 6,
        LiquidDpRange = 7,
        AdjustableDp = 8,
        ConnectionSize = 9,
        Dimensions = 10,
        InstallationPosition = 11,
        IpClass = 12,
        Manufacturer = 13
    }
    /// <summary>
    /// CSearchParamContainerVM invokes this from its delete command and passes its own model.
    /// </summary>
    internal delegate void DDeleteParam(ISearchPropertyModel pModel);
    internal delegate void DHandleProductChange(IProductItem pProductItem);
}

namespace QProductBrowse.QProductBrowserForm.QProductBrowseThreading
{
    /// <summary>
    /// Declared in the threading namespace, so the types there can use it without a namespace
    /// prefix.
    /// </summary>
    internal delegate void threadExceptionHandler(CUnhandledThreadException ex);
}

namespace QProductBrowse.QProductBrowserForm
{
    /// <summary>
    /// Passes the size item view model that needs the refresh.
    /// </summary>
    internal delegate void DRefreshNeeded(CSizeItemVM pSender);
    internal delegate void DUpdateModel();
}

namespace QProductBrowse.QProductBrowserForm
{
    public interface ISearchPropertyModel
    {
        CSearchProperty SearchProp { get; set; }
        /// <summary>
        /// Reports whether the values are valid and gives an error text through the out parameter.
        /// </summary>
        bool ValidateValues(out string error);
        void Reset();
    }
}
