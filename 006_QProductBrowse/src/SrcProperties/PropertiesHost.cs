/*
 * The window the product properties panel is shown in on its own (HostedProductProperties.showProperties).
 */
using System.Windows;
using System.Windows.Controls;

namespace QProductBrowse.SrcProperties
{
  public class PropertiesHost : Window
  {
    public PropertiesHost(UserControl content)
    {
      Title = "Product properties";
      Width = 900;
      Height = 700;
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
      Content = content;
    }
  }
}
