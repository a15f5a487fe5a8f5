/*
 * Code-behind that only loads the item view markup: code and description text, a sizes tree and an
 * image.
 */
using System.Windows;
using System.Windows.Controls;
namespace BrowserControlLib
{
    /// <summary>
    /// Interaction logic for ListItemViewUC.xaml
    /// </summary>
    public partial class ListItemUC : UserControl
    {
        public ListItemUC()
        {
            InitializeComponent();
        }
    }
}
