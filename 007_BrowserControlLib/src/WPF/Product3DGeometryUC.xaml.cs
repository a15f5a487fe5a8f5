/*
 * WPF panel hosting the WinForms geometry control (3D view and dimension drawing) of a product.
 */
namespace BrowserControlLib.WPF
{
    using System.Windows.Controls;

    public partial class Product3DGeometryUC : UserControl
    {
        private readonly CGeometryControl m_geometryControl;

        public Product3DGeometryUC()
        {
            this.InitializeComponent();
            m_geometryControl = new CGeometryControl();
            m_geometryControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GeometryHost.Child = m_geometryControl;
        }

        public CGeometryControl GeometryControl
        {
            get { return m_geometryControl; }
        }
    }
}
