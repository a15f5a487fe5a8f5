/*
 * WPF input row with a comparison choice, two value boxes and a unit label; both value boxes share
 * one handler that filters typed text.
 */
namespace BrowserControlLib
{
	using System.Windows.Controls;
    using System.Windows.Input;

	/// <summary>
	/// Interaction logic for NumericBoundarySearchParamUC.xaml
	/// </summary>
	public partial class NumericBoundarySearchParamUC : UserControl
	{
        public NumericBoundarySearchParamUC()
		{
			this.InitializeComponent();
        }

        private void ValueTxtBx_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text before the text box sees it, so only
            // text that passes the numbers check is inserted.
            e.Handled = !CValidationRules.StringContainsOnlyNumbers(e.Text);
        }
	}
}
