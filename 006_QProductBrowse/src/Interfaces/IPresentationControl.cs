/*
 * Declares a presenter that displays one product item or resets itself. It also declares two item
 * types built on IProductItem: list items carry a product image and a settable preview image, and
 * browse items form a tree of sub-nodes with a draft flag and a database item.
 */
using TorviLix;


namespace QProductBrowse.Interfaces
{
    internal interface IPresentationControl
    {
        void display(IProductItem pi);
        void reset();
    }

    #region Interfaces With Image and Diagram handling 
    public interface IProductListItem : IProductItem
    {
        System.Drawing.Image productImage { get; }
        System.Drawing.Image previewImage
        {
            get;
            set;
        }
    }

    internal interface IProductBrowseItem : IProductItem
    {
        bool draft { get; set; }

        IProductBrowseItem databaseItem { get; }

        void addSubNode(IProductBrowseItem subNode);
        void combineNode(IProductBrowseItem node);
        int subNodeCount();
        void removeNodeAt(int index);
    }
    #endregion
}
