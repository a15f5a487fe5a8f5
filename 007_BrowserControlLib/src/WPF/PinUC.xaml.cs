/*
 * WPF user control wrapping a single toggle button. Its IsPinned dependency property defaults to
 * false and can be bound or styled like any other dependency property.
 */
namespace BrowserControlLib.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for PinUC.xaml
    /// </summary>
    public partial class PinUC : UserControl
    {
        public PinUC()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered under the name IsPinned, which the wrapper property below reads and writes
        /// through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty IsPinnedProperty =
            DependencyProperty.Register("IsPinned", typeof(Boolean), typeof(PinUC), new PropertyMetadata(false, OnPinnedChanged));

        private static void OnPinnedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
         
        }

        /// <summary> Gets or sets the IsPinned property.  This dependency property 
        /// indicates whether the control is pinned or hidden. </summary>
        public Boolean IsPinned
        {
            get { return (Boolean)GetValue(IsPinnedProperty); }
            set { SetValue(IsPinnedProperty, value); }
        }
    }
}
