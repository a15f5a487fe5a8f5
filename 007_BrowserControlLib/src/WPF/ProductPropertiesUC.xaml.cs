/*
 * WPF panel with two fixed tabs, a 3D preview and a Windows Forms property grid, followed by one
 * tab for each process taken from the DataContext. The constructor binds PropertiesSource,
 * Processes and SelectedProcess to the DataContext, and their change callbacks push those values
 * into the grid and the tab list. A single ProductDiagramsUC from the resources is placed into
 * whichever process tab is selected. Tab selection and SelectedProcess are kept in step in both
 * directions.
 */
namespace BrowserControlLib.WPF
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ProductPropertiesUC.xaml
    /// </summary>
    public partial class ProductPropertiesUC : UserControl
    {
        /// <summary>
        /// Number of tabs declared in XAML; every tab at or after this index is a process tab
        /// created in ProcessesChanged.
        /// </summary>
        private Int32 m_fixedTabCount;

        public ProductPropertiesUC()
        {
            this.InitializeComponent();

            // Read right after InitializeComponent, before any process tabs can be added, so it
            // counts only the XAML tabs.
            this.m_fixedTabCount = this.TabMain.Items.Count;

            // initialize propertygrid
            var pg = new System.Windows.Forms.PropertyGrid();
            pg.ToolbarVisible = false;
            pg.HelpVisible = false;
            HostProperties.Child = pg;

            // set bindings
            var b = new System.Windows.Data.Binding("PropertyObject");
            // These bindings have no Source, so they resolve against this control's DataContext
            // and the paths name properties of that object.
            SetBinding(PropertiesSourceProperty, b);
            b = new System.Windows.Data.Binding("Processes");
            SetBinding(ProcessesProperty, b);
            b = new System.Windows.Data.Binding("SelectedProcess");
            // Two-way, so a tab picked by the user writes its process back to the DataContext's
            // SelectedProcess.
            b.Mode = System.Windows.Data.BindingMode.TwoWay;
            SetBinding(SelectedProcessProperty, b);
        }

        #region object and dependency properties

        public object PropertiesSource
        {
            get { return this.GetValue(PropertiesSourceProperty); }
            set { this.SetValue(PropertiesSourceProperty, value); }
        }

        public static readonly DependencyProperty PropertiesSourceProperty =
            DependencyProperty.Register("PropertiesSource", typeof(Object), typeof(ProductPropertiesUC), new UIPropertyMetadata(null, PropertiesSourceChanged));

        private static void PropertiesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = d as ProductPropertiesUC;
            var propertyGrid = owner.HostProperties.Child as System.Windows.Forms.PropertyGrid;
            if (propertyGrid != null)
            {
                // The grid shows whatever object is bound, and a null value clears it.
                propertyGrid.SelectedObject = e.NewValue;
            }
        }

        public IEnumerable Processes
        {
            get { return (IEnumerable)this.GetValue(ProcessesProperty); }
            set { this.SetValue(ProcessesProperty, value); }
        }

        public static readonly DependencyProperty ProcessesProperty =
            DependencyProperty.Register("Processes", typeof(IEnumerable), typeof(ProductPropertiesUC), new UIPropertyMetadata(null, ProcessesChanged));

        private static void ProcessesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = d as ProductPropertiesUC;
            var diagramUc = owner.Resources["diagramUc"] as ProductDiagramsUC;
            // The shared diagram control is detached from the old process before the old process
            // tabs are removed.
            diagramUc.DataContext = null;

            // remove tabs that are above fixed-tabs
            if (owner.TabMain.Items.Count > owner.m_fixedTabCount)
            {
                // Removing from the end down to the fixed count keeps the remaining indices valid;
                // with 2 fixed tabs and 5 items, indices 4, 3 and 2 are removed.
                for (int i = owner.TabMain.Items.Count - 1; i >= owner.m_fixedTabCount; i--)
                {
                    owner.TabMain.Items.RemoveAt(i);
                }
            }

            var processes = (IEnumerable)e.NewValue;
            if (processes == null)
            {
                return;
            }
            foreach (var diagram in processes)
            {
                // Each process object serves as both header and DataContext, so the header shows
                // the object's string form and the tab can later be found by that same object.
                var tab = new TabItem { Header = diagram };

                // Binding diagrams to the tab as data context
                tab.DataContext = diagram;
                owner.TabMain.Items.Add(tab);
            }
        }

        public object SelectedProcess
        {
            get { return this.GetValue(SelectedProcessProperty); }
            set { this.SetValue(SelectedProcessProperty, value); }
        }

        public static readonly DependencyProperty SelectedProcessProperty =
            DependencyProperty.Register("SelectedProcess", typeof(object), typeof(ProductPropertiesUC), new UIPropertyMetadata(null, SelectedProcessChanged));

        private static void SelectedProcessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (ProductPropertiesUC)d;

            // Null is ignored here; a null selection comes from TabMainTabChanged when a fixed tab
            // is chosen.
            if (e.NewValue == null)
            {
                return;
            }
            // Matching uses == on object, which compares references, so the value must be the same
            // instance as a tab's DataContext; if no tab matches, the current selection stays as
            // it is.
            var tc = owner.TabMain;
            // Search for matching process
            var newTab = tc.Items.Cast<TabItem>()
                .Where(ti => ti.DataContext != null)
                .FirstOrDefault(ti => ti.DataContext == e.NewValue);

            // found matching tab => select it
            if ((newTab != null) && (!newTab.Equals(tc.SelectedItem)))
            {
                // Select new tab
                tc.SelectedItem = newTab;
            }
        }

        public Product3DGeometryUC Product3DGeometry
        {
            get { return this.Pr3DGeometryUC; }
        }

        #endregion

        /// <summary>
        /// Triggers Refresh etc when another Tab than Geometry is selected.
        /// </summary>
        private void TabMainTabChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = (TabControl)sender;

            // Only process tabs, at index m_fixedTabCount or later, get the diagram view; choosing
            // a fixed tab or clearing the selection sets SelectedProcess to null, and the two-way
            // binding passes that null on to the DataContext.
            if (tabControl.SelectedItem != null && tabControl.SelectedIndex >= this.m_fixedTabCount)
            {
                var tab = (TabItem)tabControl.SelectedItem;
                var diagramUc = this.Resources["diagramUc"] as ProductDiagramsUC;

                // The single ProductDiagramsUC resource is moved into the selected tab and given
                // that tab's process as its DataContext, so only one diagram view exists at a
                // time. The tab that held it before, shown or removed, lets it go first.
                var previousTab = diagramUc.Parent as TabItem;
                if (previousTab != null && previousTab != tab)
                    previousTab.Content = null;
                tab.Content = diagramUc;
                ((FrameworkElement)tab.Content).DataContext = tab.DataContext;

                // Runs after the new DataContext is set, so the sizes are refreshed for the newly
                // shown process.
                diagramUc.RefreshImageSizes();

                // Writing only when the value differs avoids a needless round trip through
                // SelectedProcessChanged and the two-way binding.
                if (!Equals(this.SelectedProcess, tab.DataContext))
                {
                    this.SelectedProcess = tab.DataContext;
                }
            }
            else
            {
                this.SelectedProcess = null;
            }
        }

        private void TabItemProperties_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ti = (TabItem)sender;
            // If the properties tab is hidden while it is selected, the preview tab is selected
            // instead so the control does not stay on a hidden tab.
            if ((ti.Visibility != System.Windows.Visibility.Visible) && ti.IsSelected)
            {
                TabItemPreview.IsSelected = true;
            }
        }
    }
}
