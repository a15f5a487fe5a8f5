/*
 * Declares the product list control: items are added, previews generated, and the selection set
 * directly, by index or by product id string.
 */
namespace QProductBrowse.Interfaces
{
    internal interface IProductListControl
    {
        IProductListItem selectedItem { get; set; }
        int itemCount { get; }
        void initializeList();
        void addItem(IProductListItem pi);

        void generatePreviews();

        void reset();
        void selectAt(int index);
        void setSelected(string prId);
    }
}
