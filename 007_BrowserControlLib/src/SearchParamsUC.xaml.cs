/*
 * Turns the quick search box into a placeholder field. The first text this handler sees becomes
 * the placeholder, which is shown grey and italic, cleared when the box gets focus and put back
 * when it is left empty. Pressing Enter runs the search button's command, and typed input with
 * illegal characters is rejected before it reaches the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrowserControlLib
{
  public partial class SearchParamsUC : UserControl
  {
    private string m_DefaultText;

    private void quickSearchTxtBx_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (m_DefaultText == null) m_DefaultText = quickSearchTxtBx.Text;

      // Any text other than the placeholder, including an empty box, gets the normal style.
      if (quickSearchTxtBx.Text != m_DefaultText) {
        quickSearchTxtBx.Style = this.Resources["normalSearchBox"] as Style;
      } else {
        quickSearchTxtBx.Style = this.Resources["graySearchBox"] as Style;
      }
    }

    private void quickSearchTxtBx_LostFocus(object sender, RoutedEventArgs e)
    {
      // An empty box goes back to the placeholder, which fires TextChanged and reapplies the grey
      // style.
      if (quickSearchTxtBx.Text.Length == 0)
        quickSearchTxtBx.Text = m_DefaultText;
    }

    private void quickSearchTxtBx_GotFocus(object sender, RoutedEventArgs e)
    {
      if (quickSearchTxtBx.Text == m_DefaultText)
        quickSearchTxtBx.Text = "";
    }

    private void quickSearchTxtBx_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter || e.Key == Key.Return)
        searchButton.Command.Execute(null);
    }

    private void quickSearchTxtBx_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Setting Handled here stops the composed text from being inserted.
      e.Handled = CValidationRules.ContainsIllegalCharactersForSearchParams(e.Text);
    }

    public SearchParamsUC()
    {
      InitializeComponent();
    }
  }
}
