/*
 * Loads the markup of a WPF control that holds one list box.
 */
using System.Windows.Controls;

namespace BrowserControlLib
{
  public partial class SizesListUC : UserControl
  {
    public SizesListUC()
    {
      InitializeComponent();
    }
  }
}
