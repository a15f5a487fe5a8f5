/*
 * Declares the tree browse control: product browse items are added as nodes, replaced, shown by
 * name, sorted, reset or copied from another control, with a selected item and an enabled flag.
 */
namespace QProductBrowse.Interfaces
{
        interface IBrowseControl
        {
            bool enabled { get; set; }
            IProductBrowseItem selectedItem { get; }
            void addNode(IProductBrowseItem obj);
            bool replaceNode(IProductBrowseItem bi);

            void copyFrom(IBrowseControl browseControl);
            void showNode(string name);
            void reset();
            void sort();
        } 
}
