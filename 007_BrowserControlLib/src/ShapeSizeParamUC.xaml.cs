/*
 * Shape and size input: choosing a shape in the combo box swaps the guide picture, and on load
 * focus goes to the first visible size box that is still empty or zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace BrowserControlLib
{
    /// <summary>
    /// Interaction logic for ShapeSizeParamUC.xaml
    /// </summary>
    public partial class ShapeSizeParamUC : UserControl
    {
        public ShapeSizeParamUC()
        {
            InitializeComponent();
        }

        private void Shape_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BitmapImage bi = new BitmapImage();
            // UriSource must be set between BeginInit and EndInit for the image to load from it.
            bi.BeginInit();
            // Index 0 picks the diameter picture; any other index, including -1 when nothing is
            // selected, picks the rectangle.
            if (this.shapeCmBx.SelectedIndex == 0)
            {
                bi.UriSource = new Uri("/VelbeDor;component/Resources/Diameter.png", UriKind.Relative);
            }
            else
            {
                bi.UriSource = new Uri("/VelbeDor;component/Resources/Rectangle.png", UriKind.Relative);
            }
            bi.EndInit();
            this.image1.Source = bi;
        }

        protected void onLoaded(object sender, RoutedEventArgs e)
        {
            // Only an empty text or exactly "0" counts as unset; "00" or spaces do not.
            if (string.IsNullOrEmpty(this.widthLTB.widthTxtBx.Text) || this.widthLTB.widthTxtBx.Text == "0")
            {
                if (this.widthLTB.Visibility == Visibility.Visible)
                {
                    this.widthLTB.Focus();
                    // Returning here keeps the height box from taking focus away from the width
                    // box.
                    return;
                }
            }

            if (string.IsNullOrEmpty(this.heightLTB.widthTxtBx.Text) || this.heightLTB.widthTxtBx.Text == "0")
            {
                if (this.heightLTB.Visibility == Visibility.Visible)
                {
                    this.heightLTB.Focus();
                }
            }
        }
    }
}
