/*
 * Adds the behaviour to the designer-built layout, which has the geometry view and a button panel
 * in the first split pane and a property grid tab in the second. The size button collapses or
 * restores the second pane and reports the new state through maximizeDelegate. The geometry
 * control shows or hides the button panel through ShowGeomControls, and its view-mode event
 * decides whether the dimensions checkbox appears.
 */
using System;
using System.Windows.Forms;

namespace BrowserControlLib
{
  public partial class CProductView
  {
    #region Variables & Type Definitions

    /// <summary>
    /// Holds the index of the page the user last selected, but it only changes when the tab control
    /// has more than one page.
    /// </summary>
    int m_lastSelTabIndex = 0;

    public delegate void DMaximizeRequest(bool pMaximizing);
    /// <summary>
    /// Called after every toggle with the new state: true means the details pane has just been
    /// collapsed.
    /// </summary>
    public DMaximizeRequest maximizeDelegate {get; set;}

    /// <summary>
    /// True while Panel2 is collapsed. Only onMinimizeClick flips it, so the button image, both
    /// tooltips and the pane state always change together.
    /// </summary>
    bool m_maximized = false;

    public delegate void DShowGeomControls(bool pShow);

    #endregion

    #region Predeclarations

    public CGeometryControl geometryControl { get { return m_GeometryControl; } }
    public TabControl tabControl { get { return m_tabDetails; } }
    public PropertyGrid propertyGrid { get { return m_propertyGrid; } }
    public SplitContainer mainSplit { get { return m_splitMain; } }

    #endregion

    #region Construction
 
    /// <summary>
    /// The handlers are attached after InitializeComponent because that call creates the fields.
    /// The minimize tooltip starts inactive to match the unmaximized start and the Maximize image
    /// set by the designer.
    /// </summary>
    public CProductView()
    {
      InitializeComponent();
      m_btnsPnl.BackColor = CGeometryControl.gmBackgroundColor();
      m_lastSelTabIndex = 0;
      m_tabDetails.Selected += onTabSelected;
      minimizeTip.Active = false;

      m_GeometryControl.viewModeChanged += onGeomViewModeChanged;
      m_GeometryControl.ShowGeomControlsDelegate += ShowGeomControls;
    }

    #endregion

    /// <summary>
    /// If the controls are hidden while maximized, the same toggle restores the details pane, so it
    /// is never left collapsed with no visible button.
    /// </summary>
    public void ShowGeomControls(bool pShow)
    { 
      m_btnsPnl.Visible = pShow;

      if (!pShow && m_maximized) onMinimizeClick(this, null);
    }

    #region TabControl Event methods

    private void onTabSelected(object sender, TabControlEventArgs e)
    {
      TabControl tabControl = sender as TabControl;
      if (e.Action == TabControlAction.Selected) {
        if (tabControl.Controls.Count <= 1) {
        } else {
          m_lastSelTabIndex = e.TabPageIndex;
        }
      }
    }

    #endregion

    #region Minimize button methods

    /// <summary>
    /// Each call inverts the state. For example, the first click collapses Panel2 and switches to
    /// the Minimize image and tooltip, and the second click undoes both.
    /// </summary>
    private void onMinimizeClick(object sender, EventArgs e)
    {
      m_maximized = !m_maximized;
      m_splitMain.Panel2Collapsed = m_maximized;

      if (m_maximized)
        m_sizeBtn.Image = global::BrowserControlLib.Properties.images.Minimize;
      else
        m_sizeBtn.Image = global::BrowserControlLib.Properties.images.Maximize;

      minimizeTip.Active = m_maximized;
      maximizeTip.Active = !m_maximized;

      if (maximizeDelegate != null) {
        maximizeDelegate(m_maximized);
      }
    }

    #endregion

    #region Dimensions methods

    private void onDimCheckedChange(object sender, EventArgs e)
    {
      m_GeometryControl.dimValuesForSolid = m_chkDim.Checked;
    }

    /// <summary>
    /// Only solid geometry shows the dimensions checkbox and the panel background. Invalidate(true)
    /// repaints the panel and its children so the new colour appears.
    /// </summary>
    private void onGeomViewModeChanged(object sender, EventArgs e)
    {
      if (m_GeometryControl.solidGeomSelected) {
        m_chkDim.Visible = true;
        m_btnsPnl.BackColor = CGeometryControl.gmBackgroundColor();
      } else {
        m_chkDim.Visible = false;
        m_btnsPnl.BackColor = System.Drawing.Color.Transparent;
      }
      m_btnsPnl.Invalidate(true);
    }

    #endregion

  }
}
