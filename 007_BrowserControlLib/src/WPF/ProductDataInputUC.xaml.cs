/*
 * WPF user control whose XAML holds only an empty grid; the constructor just loads that layout.
 */
namespace BrowserControlLib.WPF
{
    using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ProductDataInputUC.xaml
	/// </summary>
	public partial class ProductDataInputUC : UserControl
	{
        public ProductDataInputUC()
		{
			this.InitializeComponent();
		}
	}
}
