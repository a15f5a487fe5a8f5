using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Creation;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Dialog for mechanical systems connected to the AHU
    /// </summary>
    public partial class CAhuSystemDialog : Form
    {
        // Systems class containing various systems combinations and selected system
        private CAhuSystems m_systems;
        // List of avaliable ducts
        private List<MEPCurveType> m_ductSeries;
        // Selected duct serie
        private String m_selectedDuctSerie;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title">Form title</param>
        /// <param name="icon"></param>
        public CAhuSystemDialog(String title, Icon icon)
        {
            try
            {
                this.InitializeComponent();
                // Set the title 
                if (null != title)
                    this.Text = title;
                // Set the icon 
                if (null != icon)
                    this.Icon = icon;
                else
                    this.ShowIcon = false;
                // Instantiate
                m_systems = null;
                // Duct series
                m_ductSeries = null;
                // Selected duct serie
                m_selectedDuctSerie = "";
            }
            catch
            {
                // If we open the window and not close it correctly we will get problems later
                // So dispose what we have got
                Dispose();
                throw;
            }
        }


        #region Clean up

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    if (null != components)
                    { components.Dispose(); }
                }
                finally
                { base.Dispose(true); }
            }
            else
            { base.Dispose(false); }
        }

        #endregion // Clean up


        /// <summary>
        /// Initializes the mechanical systems found in the file
        /// </summary>
        /// <param name="systems">Requered air handling unit selection from user</param>
        public void init(CAhuSystems systems)
        {
            // Save values
            m_systems = systems;
            // Do not fill empty systems
            if (0 != m_systems.supplyConnectors.Count)
            {
                // First fill the combobox
                this.fillSystemCombo(m_comboSupply, m_systems.supplySystems);
            }
            else
            {
                // Disable if not available system
                m_comboSupply.Enabled = false;
            }
            // Do not fill empty systems
            if (0 != m_systems.outdoorConnectors.Count)
            {
                // First fill the combobox
                this.fillSystemCombo(m_comboOutdoor, m_systems.outdoorSystems);
            }
            else
            {
                // Disable if not available system
                m_comboOutdoor.Enabled = false;
            }
            // Do not fill empty systems
            if (0 != m_systems.extractConnectors.Count)
            {
                // First fill the combobox
                fillSystemCombo(m_comboExtract, m_systems.extractSystems);
            }
            else
            {
                // Disable if not available system
                m_comboExtract.Enabled = false;
            }
            // Do not fill empty systems
            if (0 != m_systems.exhaustConnectors.Count)
            {
                // First fill the combobox
                fillSystemCombo(m_comboExhaust, m_systems.exhaustSystems);
            }
            else
            {
                // Disable if not available system
                m_comboExhaust.Enabled = false;
            }     
            // Check if we havce duct series and separate them to avaliable
            // or even prepare the field to be used now
            if (null == m_ductSeries)
            {
                // Prepare if the duct series field to be used or not
                m_groupDuct.Visible = false;
                // Set the client size to be smaller
                this.ClientSize = new System.Drawing.Size(416, 259);
            }
            else
            {
                // Fill the duct combo
                this.fillDuctCombo();
            }
        }

        /// <summary>
        /// Gets the selected systems supported
        /// CAhuSystems is class holding the array of all kind of systems but if user touched this form also the selected systems
        /// </summary>
        public CAhuSystems systems
        {
            get
            {
                // Return the class used
                return m_systems;
            }
        }

        /// <summary>
        /// Sets the available duct series
        /// </summary>
        public List<MEPCurveType> ductSeries
        {
            set
            {
                // Set duct series
                m_ductSeries = value;
            }
        }

        /// <summary>
        /// Gets the selected duct series
        /// </summary>
        public MEPCurveType selectedDuctSerie
        {
            get
            {
                // Look for the selected duct in a list
                foreach (MEPCurveType duct in m_ductSeries)
                {
                    // Is it this duct?
                    if (duct.Name.Equals(m_selectedDuctSerie))
                    {
                        // Yes, naturally it is
                        return duct;
                    }
                }
                // Not found
                return null;
            }
        }


        #region Private methods

        /// <summary>
        /// Fills the mechanical systems combo box
        /// </summary>
        /// <param name="cb">Combo box to be filled</param>
        /// <param name="systems">List of found systems</param>
        private void fillSystemCombo(System.Windows.Forms.ComboBox cb, List<MechanicalSystem> systems)
        {
            // Show no systems found item if no second connectors found
            // and restict manual selection
            if (0 == systems.Count)
            {
                // Set no valid systems found
                cb.Items.Add("No valid systems found");
                cb.SelectedIndex = 0;
                cb.Enabled = false;
                return;
            }
            // Begin update
            cb.BeginUpdate();
            // Add default undefined system
            cb.Items.Add("Undefined");
            // Add all systems found
            foreach (MechanicalSystem m in systems)
                cb.Items.Add(m.Name);
            // Select the first one
            cb.SelectedIndex = 0;
            // End upadte
            cb.EndUpdate();
        }

        /// <summary>
        /// Fills the duct combo box
        /// </summary>
        private void fillDuctCombo()
        {
            // Show no ducts found item if no ducts found
            // and restict manual selection
            if (0 == m_ductSeries.Count)
            {
                // Set no valid systems found
                m_comboDuct.Items.Add("No duct series found");
                m_comboDuct.SelectedIndex = 0;
                m_comboDuct.Enabled = false;
                return;
            }
            // Begin update
            m_comboDuct.BeginUpdate();
            // Add all ducts found
            foreach (MEPCurveType m in m_ductSeries)
                m_comboDuct.Items.Add(m.Name);
            // Select the first one
            m_comboDuct.SelectedIndex = 0;
            // End upadte
            m_comboDuct.EndUpdate();
        }
        #endregion // Private methods


        /// <summary>
        /// User selection processing
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Check the same value selected, I know it is limited beacuse various systems can exist
            if ((true == m_comboSupply.Enabled) && (false == m_comboSupply.Text.Equals("Undefined")) && (m_comboSupply.Text.Equals(m_comboOutdoor.Text)))
            {
                // Tell the user he need not select the same value if any
                MessageBox.Show("Same system selected for two connections", this.Text);
                return;
            }
            // Set the systems
            if (m_comboSupply.Enabled)
                m_systems.setSelectedSupplySystem(m_comboSupply.Text);
            // Set the systems
            if (m_comboOutdoor.Enabled)
                m_systems.setSelectedOutdoorSystem(m_comboOutdoor.Text);
            // Set the systems
            if (m_comboExtract.Enabled)
                m_systems.setSelectedExtractSystem(m_comboExtract.Text);
            // Set the systems
            if (m_comboExhaust.Enabled)
                m_systems.setSelectedExhaustSystem(m_comboExhaust.Text);

            if (null != m_ductSeries)
            {
                // Set the duct series
                if (m_comboDuct.Enabled)
                    m_selectedDuctSerie = m_comboDuct.Text;
            }
            // Return parameters selected
            DialogResult = DialogResult.OK;
            // And close the form 
            Close();
        }
    }
}
