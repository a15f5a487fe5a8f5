/*
 * WPF control with a label, a text box and a unit label; when the control gets focus, keyboard
 * focus moves into its text box.
 */
namespace BrowserControlLib
{
	using System.Windows.Controls;
	using System.Windows;

	/// <summary>
	/// Interaction logic for LabeledTextBxUC.xaml
	/// </summary>
	public partial class LabeledTextBxUC : UserControl
	{
        public LabeledTextBxUC()
		{
			this.InitializeComponent();
        }

        protected void onGotFocus(object sender, RoutedEventArgs e)
        {
            this.widthTxtBx.Focus();
        }
	}
}
