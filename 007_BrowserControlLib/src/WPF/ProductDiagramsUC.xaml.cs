/*
 * WPF view of one process of a product (its DataContext): the operating point diagram and the sound
 * spectrum as images, and the data input panel of the process below them. The view writes the sizes
 * the images get and the clicked pixel (X, then Y) back to the process through one-way-to-source
 * bindings (DiagramImageSize, SoundSpectrumImageSize, DiagramClickPointX/Y); clicks count only while
 * DiagramClickable is set. The data input panel follows ProductData.TemplateName ("AirTerminal").
 */
namespace BrowserControlLib.WPF
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using BrowserControlLib.WPF.ViewModels;

    public partial class ProductDiagramsUC : UserControl
    {
        public ProductDiagramsUC()
        {
            this.InitializeComponent();
            bind(DiagramSizeProperty, "DiagramImageSize", BindingMode.OneWayToSource);
            bind(SoundSizeProperty, "SoundSpectrumImageSize", BindingMode.OneWayToSource);
            bind(ClickXProperty, "DiagramClickPointX", BindingMode.OneWayToSource);
            bind(ClickYProperty, "DiagramClickPointY", BindingMode.OneWayToSource);
            bind(ClickableProperty, "DiagramClickable", BindingMode.OneWay);
            bind(ProductDataProperty, "ProductData", BindingMode.OneWay);
        }

        private void bind(DependencyProperty dp, string path, BindingMode mode)
        {
            SetBinding(dp, new Binding(path) { Mode = mode });
        }

        #region dependency properties bound to the process

        public static readonly DependencyProperty DiagramSizeProperty =
            DependencyProperty.Register("DiagramSize", typeof(System.Drawing.Size), typeof(ProductDiagramsUC));
        public static readonly DependencyProperty SoundSizeProperty =
            DependencyProperty.Register("SoundSize", typeof(System.Drawing.Size), typeof(ProductDiagramsUC));
        public static readonly DependencyProperty ClickXProperty =
            DependencyProperty.Register("ClickX", typeof(int), typeof(ProductDiagramsUC));
        public static readonly DependencyProperty ClickYProperty =
            DependencyProperty.Register("ClickY", typeof(int), typeof(ProductDiagramsUC));
        public static readonly DependencyProperty ClickableProperty =
            DependencyProperty.Register("Clickable", typeof(bool), typeof(ProductDiagramsUC), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ProductDataProperty =
            DependencyProperty.Register("ProductData", typeof(ProductDataInputVM), typeof(ProductDiagramsUC), new UIPropertyMetadata(null, ProductDataChanged));

        private static void ProductDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (ProductDiagramsUC)d;
            var data = e.NewValue as ProductDataInputVM;
            UserControl input = null;
            if (data != null)
                input = data.TemplateName == "AirTerminal" ? (UserControl)new AirTerminalDataInputUC() : new ProductDataInputUC();
            if (input != null)
                input.DataContext = data;
            owner.DataInputHost.Content = input;
        }

        #endregion

        /// <summary>Writes the sizes of the image areas to the process, which draws its images in them.</summary>
        public void RefreshImageSizes()
        {
            SetValue(DiagramSizeProperty, sizeOf(DiagramHost));
            SetValue(SoundSizeProperty, sizeOf(SoundHost));
        }

        private static System.Drawing.Size sizeOf(FrameworkElement fe)
        {
            return new System.Drawing.Size(Math.Max((int)fe.ActualWidth, 64), Math.Max((int)fe.ActualHeight, 64));
        }

        private void ImageHostSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshImageSizes();
        }

        private void DiagramImgMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(bool)GetValue(ClickableProperty))
                return;
            // the image shows its bitmap unscaled, so the click is a pixel of the bitmap
            Point p = e.GetPosition(DiagramImg);
            SetValue(ClickXProperty, 0);
            SetValue(ClickYProperty, 0);
            SetValue(ClickXProperty, (int)p.X);
            SetValue(ClickYProperty, (int)p.Y);
        }
    }

    /// <summary>A System.Drawing image as a WPF image source.</summary>
    public class DrawingImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var img = value as System.Drawing.Image;
            if (img == null)
                return null;
            var ms = new MemoryStream();
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.StreamSource = ms;
            bi.EndInit();
            return bi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
