/*
 * Wraps one list box and exposes it through ItemsListBox so callers fill and watch items directly.
 */
using System.Windows.Controls;
namespace BrowserControlLib
{
    public partial class ProductsListUC : UserControl
    {
        public ListBox ItemsListBox
        {
            get
            {
                return this.listBox1;
            }
        }
        public ProductsListUC()
        {
            this.InitializeComponent();
        }
    }
}
