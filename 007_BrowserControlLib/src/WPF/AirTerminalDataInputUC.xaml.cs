/*
 * Code-behind for a WPF user control whose markup holds only an empty grid; construction just
 * loads that markup.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;
namespace BrowserControlLib.WPF
{
    /// <summary>
    /// Interaction logic for AirTerminalDataInputUC.xaml
    /// </summary>
    public partial class AirTerminalDataInputUC : UserControl
    {
        DispatcherTimer adornerTimer;
        public AirTerminalDataInputUC()
        {
            InitializeComponent();
        }
    }
}
