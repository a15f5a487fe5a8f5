/*
 * Shows an air-handling unit's performance diagram and sound diagram on tab pages, with one page
 * for each air system the unit has (supply, extract or both). display takes the unit's calculator
 * from the product item and picks a starting system. It then rebuilds the pages through init and
 * draws both pictures through updateDiagram, which renders PNG streams from the calculator into
 * the shared info field. A click inside the performance diagram is clamped to the stepless
 * pressure limits, converted to model units, applied to the calculator and saved per system in
 * m_operPoints, so switching tabs restores the chosen point. The m_selfChange flag marks tab
 * changes made by init so that onTabSelected and the systemId setter ignore them.
 */
using System;
using System.Collections.Generic;

using TorviLix;
using QProductBrowse.Interfaces;
using System.Drawing;
using System.Windows.Forms;

namespace QProductBrowse.Common
{
    /// <summary>Offers easy tooling to show AHU performance curves</summary>
    /// <remarks>See the base class <code>CDiagramPicControl</code>.</remarks>
    internal class CAHUProductDiagram : CDiagramPicControl
    {
        #region Construction

        /// <summary>Constructs Diagram display tool-object</summary>
        /// <param name="tab">The tab control holding all curve pages</param>
        public CAHUProductDiagram(TabControl tab) : base(tab)
        {
            // Setup default performance graph
            m_sysId = systemTypeId.SYSTEM_TYPE_UNDEFINED;
            // The dictionary is created once, and the reset shown here never clears it. Saved
            // operation points therefore carry over from one displayed unit to the next, keyed
            // only by system type.
            m_operPoints = new Dictionary<systemTypeId, COperationPoint>();
        }

        #endregion

        #region Operations

        /// <summary>Puts the given product data in the diagram</summary>
        /// <param name="pi">The product item to fetch data from</param>
        public override void display(IProductItem pi)
        {
            // Get reference to AHU Calculator
            m_apc = pi.processInfo.ahuProduct;

            // Check if the performance diagram is valid
            if (!pi.productItem.mayHasDiagram())
                reset();
            else
            {
                // Apply initial value of the member variable
                if (m_sysId == systemTypeId.SYSTEM_TYPE_UNDEFINED)
                    m_sysId = m_apc.hasSupplyAir() ? systemTypeId.SYSTEM_TYPE_SUPPLY : systemTypeId.SYSTEM_TYPE_EXTRACT;

                // Initialize controls
                init(m_apc);

                // Set operation point if previously saved
                if (m_operPoints.ContainsKey(m_sysId))
                    m_apc.setOperationPointInModelUnits(m_sysId, m_operPoints[m_sysId].qv_ls, m_operPoints[m_sysId].dpTot_pa);

                // Draw diagram
                updateDiagram();
            }
        }

        /// <summary>Indicates if the specified product data can be displayed by this object</summary>
        /// <param name="pi">The product item to fetch data from</param>
        /// <returns><c>true</c> if the item is supported; <c>false</c> otherwise.</returns>
        public override bool supportsItem(IProductItem pi)
        {
            // Only AHU items are accepted here. The factory still hands this class any item that
            // is not a flow, radiator or pump item.
            return CProductItemUtils.isAHUProductItem(pi.productItem);
        }

        /// <summary>Resets diagram, resets activation-state</summary>
        public override void reset()
        {
            // Reset base behaviour
            base.reset();

            // Reset local members concerning this tool
            m_apc = null;
        }

        #endregion

        #region Internal Routines

        /// <summary>Draws diagram in the related graphic-box</summary>
        /// <remarks>
        /// Save system values into the member variable afterwards.
        /// Draws additional sound diagram in the related field.
        /// Draws diagram for AHU units only.
        /// </remarks>
        protected override void updateDiagram()
        {
            // Reset info-field
            m_infoField.reset();

            // Decide about existence of the sound diagram
            if (m_sysId == systemTypeId.SYSTEM_TYPE_EXTRACT)
                m_infoField.soundGraphVisible = m_apc.hasExtractAirSoundData();
            else if (m_sysId == systemTypeId.SYSTEM_TYPE_SUPPLY)
                m_infoField.soundGraphVisible = m_apc.hasSupplyAirSoundData();
            else
                m_infoField.soundGraphVisible = false;

            // Clean up the diagram object
            m_dgr = new CDiagram();

            // Performance Diagram
            Size sizeDiag = m_infoField.diagramSize;
            // m_dgr is passed by ref to the drawing call, and processDiagramClick later uses the
            // same object for its pixel-to-value conversions.
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            if (m_apc.drawTechDiagramPng(ref m_dgr, ref stream, m_sysId,
                (Int16)sizeDiag.Width, (Int16)sizeDiag.Height))
            {
                // The picture is only replaced when drawing succeeds.
                using (Image png = Image.FromStream(stream))
                    m_infoField.diagramPicture = new Bitmap(png);
                stream.Close();
            }
            
            // Sound Spectrum Diagram
            stream = new System.IO.MemoryStream();
            // The sound graph has its own size field. The spectrum is drawn whatever
            // soundGraphVisible was set to above.
            sizeDiag = m_infoField.soundGraphSize;
            if (m_apc.drawSoundSpectrumPng(ref stream, m_sysId, 255, 0, 0, (Int16)sizeDiag.Width, (Int16)sizeDiag.Height))
            {
                using (Image png = Image.FromStream(stream))
                    m_infoField.soundGraphPicture = new Bitmap(png);
                stream.Close();
            }           
        }

        /// <summary>Eventhandler for tab events</summary>
        /// <remarks>
        /// It takes care of saved tab-selection and restores it according to
        /// user's last action.
        /// </remarks>
        protected override void onTabSelected(object sender, TabControlEventArgs e)
        {
            // Only real selections of an existing page are handled, so deselect events and index
            // -1 are ignored.
            if (e.Action == TabControlAction.Selected && e.TabPageIndex >= 0)
            {
                // Te change is really initiated by the user, not by the program, so
                // we need to remember this action for the future use
                if (isDiagramTab(e.TabPage))
                {
                    // Remember if the tabpage is the diagrampage
                    m_diagramTabSelected = true;
                    // Remember which diagram is shown
                    this.systemId = (systemTypeId)e.TabPage.Tag;
                }
                else if (!m_selfChange)
                    // Remember if the tabpage is NOT the diagrampage
                    m_diagramTabSelected = false;
            }
        }

        /// <summary>Eventhandler for diagram clicks</summary>
        /// <remarks>Redraws performance curve corresponding to user's selection</remarks>
        protected override void processDiagramClick(int x, int y)
        {
            // Clicks outside the plotted area do nothing, so no operation point is stored and
            // nothing is redrawn.
            if (m_dgr.isPixelInsideDiagram(x, y))
            {
                // Pixels become presentation-unit values: x gives the volume flow q and y the
                // total pressure difference h.
                float q = m_dgr.xPixelToReal(x);
                float h = m_dgr.yPixelToReal(y);

                // Apply step-less limits
                float minHeadLimit = 0.0f;
                float maxHeadLimit = 0.0f;
                // The limits depend on the clicked flow, and only the pressure is pulled into them
                // while the flow is kept as clicked. With limits 100 and 400, a click at h = 520
                // becomes 400 and a click at h = 40 becomes 100.
                m_apc.getDpTotLimitsStepless(m_sysId, q, ref minHeadLimit, ref maxHeadLimit);
                if (h < minHeadLimit)
                    h = minHeadLimit;
                else if (h > maxHeadLimit)
                    h = maxHeadLimit;

                // Convert to native units
                q = m_apc.qvFromPresentationUnit(q);   // convert to model units
                // Clamping happens before this conversion, so the limits are compared with the
                // presentation-unit values of the click.
                h = m_apc.dpFromPresentationUnit(h);   // convert to model units

                // Set operation point
                m_apc.setOperationPointInModelUnits(m_sysId, q, h);

                // Store for other diagrams
                m_operPoints[m_sysId] = new COperationPoint {dpTot_pa=h};
                // Flow is stored through setQv. display and the systemId setter read the point
                // back through qv_ls and dpTot_pa.
                m_operPoints[m_sysId].setQv(q, null);

                // Update diagram
                updateDiagram();
            }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Setting this property switches the shown system: it restores the saved operation point,
        /// moves the info field to that system's page and redraws. While init is rebuilding the
        /// pages (m_selfChange set), the whole assignment is ignored and m_sysId keeps its old
        /// value.
        /// </summary>
        private systemTypeId systemId
        {
            get
            {
                return m_sysId;
            }
            set
            {
                // Change to new diagram
                if (!m_selfChange)
                {
                    m_sysId = value;

                    // Set operation point if previously saved
                    if (m_operPoints.ContainsKey(m_sysId))
                        m_apc.setOperationPointInModelUnits(m_sysId, m_operPoints[m_sysId].qv_ls, m_operPoints[m_sysId].dpTot_pa);

                    // Actualize information field
                    changeToSystem(m_sysId);

                    // Set new diagram
                    updateDiagram();
                }
            }
        }

        /// <summary>The AHU performance calculator of the displayed product</summary>
        private CAHUCalculator m_apc;

        /// <summary>The system whose diagram is currently displayed</summary>
        private systemTypeId m_sysId;

        /// <summary>Saved operation points per system</summary>
        private Dictionary<systemTypeId, COperationPoint> m_operPoints;

        #endregion

        #region Internal routines
        
        /// <summary>Display diagram and fields related to the specified system</summary>
        private void changeToSystem(systemTypeId sysId)
        {
            // m_sysId is assigned here as well, because init calls this method directly and does
            // not go through the systemId setter.
            m_sysId = sysId;

            foreach (TabPage tp in m_tab.Controls)
            {
                // Pages are matched by the Tag that init sets to their system. Pages whose Tag is
                // not a system type are skipped.
                if (tp.Tag is systemTypeId && (systemTypeId)tp.Tag == m_sysId)
                {
                    // A Windows Forms control has one parent, so adding the shared info field here
                    // removes it from the page that held it before. The loop stops at the first
                    // match.
                    tp.Controls.Add(m_infoField);
                    break;
                }
            }
        }
        
        /// <summary>Initializes controls</summary>
        private void init(CAHUCalculator apc)
        {
            // Save reference to AHU Performance Calculator
            m_apc = apc;

            // We are preparing for change - disable eventhandling
            m_selfChange = true;
            // The flag is raised before any page is touched, so selection events fired while pages
            // are added, renamed or selected are not taken as user choices.
            m_tab.SuspendLayout();

            // Get available systems
            List<systemTypeId> systems = new List<systemTypeId>();
            if (m_apc.hasSupplyAir()) systems.Add(systemTypeId.SYSTEM_TYPE_SUPPLY);
            if (m_apc.hasExtractAir()) systems.Add(systemTypeId.SYSTEM_TYPE_EXTRACT);
            // A unit with neither supply nor extract air gets no diagram pages, and the existing
            // tabs are left as they are.
            if (systems.Count == 0)
            {
                m_tab.ResumeLayout();
                m_selfChange = false;
                return;
            }

            // Check if new tabpages should be inserted or not
            bool insertPages = (diagramTabCount() != systems.Count);

            // Clear pages keeping the needed ones
            int newPageIndex = clearTabs(insertPages);
            // If m_sysId is not among this unit's systems, its first system is taken. This happens,
            // for example, when extract is remembered from an earlier unit and the current one has
            // supply air only.
            int toSelIndex = 0;

            // Create pages for available diagrams
            systemTypeId selSystem = systemTypeId.SYSTEM_TYPE_UNDEFINED;
            TabPage newTabPage;
            // Systems arrive in supply-then-extract order, so the tab order follows it.
            // newPageIndex starts at the value returned by clearTabs and is advanced once per
            // system, so it names both the page to reuse and the TabIndex.
            foreach (systemTypeId sysId in systems)
            {
                // Create new tab page if necessary. Due to clearTabs we may add it to the Controls collection
                if (insertPages || newPageIndex >= m_tab.Controls.Count)
                {
                    // Create new empty diagram Tabpage
                    newTabPage = new TabPage();
                    // When insertPages is true, every system gets a freshly appended page.
                    // Otherwise existing pages are reused by index, and a page is appended only
                    // once the index passes the last page.
                    m_tab.Controls.Add(newTabPage);
                    newTabPage.BackColor = System.Drawing.Color.Transparent;
                    newTabPage.Location = new System.Drawing.Point(4, 25);
                    newTabPage.Padding = new System.Windows.Forms.Padding(3);
                    newTabPage.Size = m_tab.ClientSize;
                }
                else
                    newTabPage = m_tab.Controls[newPageIndex] as TabPage;

                // A tab page that will contain the diagram of the system
                newTabPage.Name = TAB_NAME_PREFIX + newPageIndex;
                // Name and TabIndex follow newPageIndex. If clearTabs returns 1, supply becomes
                // TAB_NAME_PREFIX + "1" and extract TAB_NAME_PREFIX + "2".
                newTabPage.TabIndex = newPageIndex;
                newTabPage.Text = CCommonUtils.localizedSystemName(sysId);
                // This Tag is how onTabSelected and changeToSystem tell which system a page shows.
                newTabPage.Tag = sysId;     // mark with the system

                // Remember the page for the selected system, or for the first one until it is found
                if (m_sysId == sysId || selSystem == systemTypeId.SYSTEM_TYPE_UNDEFINED)
                {
                    toSelIndex = newPageIndex;
                    selSystem = sysId;
                }

                // Increase the existing pages counter
                ++newPageIndex;
            }

            // This only moves the info field onto the selected system's page and does not redraw;
            // display calls updateDiagram afterwards.
            changeToSystem(selSystem);                                  // Update diagram

            // Fetch previously saved index of the selected diagram-tab and activate
            if (m_diagramTabSelected)
                m_tab.SelectedIndex = toSelIndex;

            // Enable eventhandling, done
            m_tab.Visible = true;
            // Layout resumes and self-change ends only after SelectedIndex is set, so that
            // selection is not stored as a user choice of system.
            m_tab.ResumeLayout();
            m_selfChange = false;
        }

        #endregion
    }
}
