/*
 * Modal form where the user picks a supply air system and supply and return pipe systems for
 * cooling and heating. The constructor fills each combo through getSystems, with an Undefined
 * entry first and the first real system preselected where the coil type allows it. It also keeps
 * the pipe lists for validation. On OK, buttonOK_Click copies the combo texts into the public
 * m_sel fields and validates cooling, then heating, then rejects one system chosen for both.
 * m_validation records the outcome, and CSystemsDialog_Closing uses it to keep the form open after
 * a failed OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Mitator
{
    public class CSystemsDialog : Form
    {
        /// <summary>
        /// Results for the caller, set only in buttonOK_Click; empty pipe selections become
        /// Undefined, while the air selection keeps the raw combo text.
        /// </summary>
        public string m_selSupplyAirSystem;
        public string m_selSupplyCoolingSystem;
        public string m_selReturnCoolingSystem;
        public string m_selSupplyHeatingSystem;
        public string m_selReturnHeatingSystem;

        /// <summary>
        /// The same lists the combos were filled from, so a selected name can be mapped back to its
        /// PipingSystem during validation.
        /// </summary>
        List<PipeSystem> m_supplyCoolingPipeSystems, m_returnCoolingPipeSystems;
        List<PipeSystem> m_supplyHeatingPipeSystems, m_returnHeatingPipeSystems;
        /// <summary>
        /// False after any failed OK check; CSystemsDialog_Closing reads it to cancel the close
        /// that the OK button's DialogResult would otherwise trigger.
        /// </summary>
        bool m_validation;

        private Button m_buttonCancel;
        private Button m_buttonOK;
        private ComboBox m_comboSupplyCooling;
        private GroupBox m_groupBoxCooling;
        private Label m_labelSupplyCooling;
        private ComboBox m_comboReturnCooling;
        private Label m_labelReturnCooling;
        private GroupBox m_groupBoxAir;
        private Label m_labelSupplyAir;
        private ComboBox m_comboSupplyAir;
        private GroupBox m_groupBoxHeating;
        private ComboBox m_comboReturnHeating;
        private Label m_labelReturnHeating;
        private Label m_labelSupplyHeating;
        private ComboBox m_comboSupplyHeating;
        private System.ComponentModel.Container components;

        /// <summary>
        /// coilType decides which pipe combos can be changed: 0 disables both cooling combos, and
        /// only 2 enables the heating combos.
        /// </summary>
        public CSystemsDialog(string coilType, List<AirSystem> supplyAirSystems, List<PipeSystem> supplyCoolingPipeSystems, List<PipeSystem> returnCoolingPipeSystems, List<PipeSystem> supplyHeatingPipeSystems, List<PipeSystem> returnHeatingPipeSystems)
        {
            // If any setup step throws, the finally block disposes the half-built form before the
            // exception leaves the constructor.
            bool constructed = false;
            try
            {
                InitializeComponent();
                Text = "Mitator Revit Plugin " + StaticUtils.getPluginVersion(this);
                Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Mitator_logo_16x16.ico"));

                getSystems(coilType, supplyAirSystems, supplyCoolingPipeSystems, returnCoolingPipeSystems, supplyHeatingPipeSystems, returnHeatingPipeSystems);

                m_supplyCoolingPipeSystems = supplyCoolingPipeSystems;
                m_returnCoolingPipeSystems = returnCoolingPipeSystems;
                m_supplyHeatingPipeSystems = supplyHeatingPipeSystems;
                m_returnHeatingPipeSystems = returnHeatingPipeSystems;
                constructed = true;
            }
            finally
            { 
                if (!constructed)
                    base.Dispose(true);
            }
        }

        private void disposeComponents()
        {
            if (components != null)
                components.Dispose();
        }

        /// <summary>
        /// With disposing true, the component container is released first, and the finally still
        /// disposes the base form if that throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    disposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }

        /// <summary>
        /// Each early return leaves m_validation false, so the pending OK close is cancelled and
        /// the user can correct the selection.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            m_selSupplyAirSystem = m_comboSupplyAir.Text;
            // Empty text, as from a disabled combo that was never bound, becomes Undefined so the
            // validator skips that side.
            m_selSupplyCoolingSystem = m_comboSupplyCooling.Text == "" ? "Undefined" : m_comboSupplyCooling.Text;
            m_selReturnCoolingSystem = m_comboReturnCooling.Text == "" ? "Undefined" : m_comboReturnCooling.Text;
            m_selSupplyHeatingSystem = m_comboSupplyHeating.Text == "" ? "Undefined" : m_comboSupplyHeating.Text;
            m_selReturnHeatingSystem = m_comboReturnHeating.Text == "" ? "Undefined" : m_comboReturnHeating.Text;

            // Cooling is checked first, so a cooling failure hides any heating problem until it is
            // corrected.
            bool coolingValid = CPluginUtils.ValidateSelectedPipingSystems(m_selSupplyCoolingSystem, m_selReturnCoolingSystem, m_supplyCoolingPipeSystems, m_returnCoolingPipeSystems, true);
            m_validation = coolingValid;
            if (coolingValid == false)
            {
                MessageBox.Show("Cooling: invalid system temperatures.", "Mitator Revit Plugin", MessageBoxButtons.OK);
                return;
            }

            bool heatingValid = CPluginUtils.ValidateSelectedPipingSystems(m_selSupplyHeatingSystem, m_selReturnHeatingSystem, m_supplyHeatingPipeSystems, m_returnHeatingPipeSystems, false);
            m_validation = heatingValid;
            if (heatingValid == false)
            {
                MessageBox.Show("Heating: invalid system temperatures.", "Mitator Revit Plugin", MessageBoxButtons.OK);
                return;
            }
            
            // Rejects one named system used on both sides, e.g. supply cooling and supply heating
            // set to the same name; Undefined on either side never counts as a clash.
            if ((m_selSupplyCoolingSystem != "Undefined" && m_selSupplyHeatingSystem != "Undefined") || (m_selReturnCoolingSystem != "Undefined" && m_selReturnHeatingSystem != "Undefined"))
            {
                if ((m_selSupplyCoolingSystem != "Undefined" && m_selSupplyCoolingSystem == m_selSupplyHeatingSystem) || (m_selReturnCoolingSystem != "Undefined" && m_selReturnCoolingSystem == m_selReturnHeatingSystem))
                {
                    MessageBox.Show("Selected cooling and heating system are the same.", "Mitator Revit Plugin", MessageBoxButtons.OK);
                    m_validation = false;
                    return;
                }
            }

            if (m_validation == true)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Setting this to true keeps the closing handler from ever blocking a cancel.
            m_validation = true;
            DialogResult = DialogResult.Cancel;
            Close();
        } 

        /// <summary>
        /// Each non-empty list is bound through a BindingSource over a key-to-name dictionary, so
        /// item 0 is Undefined and item 1 is the first real system. An empty list leaves its combo
        /// disabled and unbound, which buttonOK_Click reads as empty text.
        /// </summary>
        private void getSystems(string coilType, List<AirSystem> supplyAirSystems, List<PipeSystem> supplyCoolingPipeSystems, List<PipeSystem> returnCoolingPipeSystems, List<PipeSystem> supplyHeatingPipeSystems, List<PipeSystem> returnHeatingPipeSystems)
        {
            Dictionary<int, string> systemNames = new Dictionary<int, string>();
            if (supplyAirSystems.Count > 0)
            {
                systemNames.Clear();
                systemNames = getSystemNames<AirSystem>(supplyAirSystems);
                m_comboSupplyAir.DataSource = new BindingSource(systemNames, null);
                m_comboSupplyAir.DisplayMember = "value";
                m_comboSupplyAir.ValueMember = "key";
                if (systemNames.Count <= 1)
                    m_comboSupplyAir.Enabled = false;
                else
                    m_comboSupplyAir.SelectedIndex = 1;
            }
            else
                m_comboSupplyAir.Enabled = false;

            if (supplyCoolingPipeSystems.Count > 0)
            {
                systemNames.Clear();
                systemNames = getSystemNames<PipeSystem>(supplyCoolingPipeSystems);
                m_comboSupplyCooling.DataSource = new BindingSource(systemNames, null);
                m_comboSupplyCooling.DisplayMember = "value";
                m_comboSupplyCooling.ValueMember = "key";
                // The cooling combos stay selectable only when coilType is not 0; otherwise they
                // are disabled and no real system is preselected.
                if (coilType != "0" && systemNames.Count > 1) 
                    m_comboSupplyCooling.SelectedIndex = 1;
                else
                    m_comboSupplyCooling.Enabled = false;
            }
            else
                m_comboSupplyCooling.Enabled = false;

            if (returnCoolingPipeSystems.Count > 0)
            {
                systemNames.Clear();
                systemNames = getSystemNames<PipeSystem>(returnCoolingPipeSystems);
                m_comboReturnCooling.DataSource = new BindingSource(systemNames, null);
                m_comboReturnCooling.DisplayMember = "value";
                m_comboReturnCooling.ValueMember = "key";
                if (coilType != "0" && systemNames.Count > 1) 
                    m_comboReturnCooling.SelectedIndex = 1;
                else
                    m_comboReturnCooling.Enabled = false;
            }
            else
                m_comboReturnCooling.Enabled = false;


            if (supplyHeatingPipeSystems.Count > 0)
            {
                systemNames.Clear();
                systemNames = getSystemNames<PipeSystem>(supplyHeatingPipeSystems);
                m_comboSupplyHeating.DataSource = new BindingSource(systemNames, null);
                m_comboSupplyHeating.DisplayMember = "value";
                m_comboSupplyHeating.ValueMember = "key";
                // The heating combos are selectable only when coilType is 2.
                if (coilType == "2" && systemNames.Count > 1) 
                    m_comboSupplyHeating.SelectedIndex = 1;
                else
                    m_comboSupplyHeating.Enabled = false;
            }
            else
                m_comboSupplyHeating.Enabled = false;

            if (returnHeatingPipeSystems.Count > 0)
            {
                systemNames.Clear();
                systemNames = getSystemNames<PipeSystem>(returnHeatingPipeSystems);
                m_comboReturnHeating.DataSource = new BindingSource(systemNames, null);
                m_comboReturnHeating.DisplayMember = "value";
                m_comboReturnHeating.ValueMember = "key";
                if (coilType == "2" && systemNames.Count > 0) 
                    m_comboReturnHeating.SelectedIndex = 1;
                else
                    m_comboReturnHeating.Enabled = false;
            }
            else
                m_comboReturnHeating.Enabled = false;
        }

        /// <summary>
        /// Keys run 0, 1, 2 in list order, with 0 reserved for Undefined; a list of systems A and B
        /// gives 0 Undefined, 1 A, 2 B. Each item is cast to ProductSystem, so an element of any
        /// other type throws at the cast. Duplicate names are allowed, since only the keys must be
        /// unique.
        /// </summary>
        private Dictionary<int, string> getSystemNames<T>(List<T> systems)
        {
            int i = 1;
            Dictionary<int, string> systemNames = new Dictionary<int, string>();
            systemNames.Add(0, "Undefined");
            foreach (ProductSystem system in (System.Collections.IEnumerable)systems)
            {
                systemNames.Add(i, system.SystemName);
                ++i;
            }
            return systemNames;
        }

        /// <summary>
        /// Both buttons carry a DialogResult and are set as AcceptButton and CancelButton, so Enter
        /// and Esc act through them; that automatic OK close is what CSystemsDialog_Closing guards.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_buttonOK = new System.Windows.Forms.Button();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_comboSupplyCooling = new System.Windows.Forms.ComboBox();
            this.m_groupBoxCooling = new System.Windows.Forms.GroupBox();
            this.m_comboReturnCooling = new System.Windows.Forms.ComboBox();
            this.m_labelReturnCooling = new System.Windows.Forms.Label();
            this.m_labelSupplyCooling = new System.Windows.Forms.Label();
            this.m_groupBoxAir = new System.Windows.Forms.GroupBox();
            this.m_labelSupplyAir = new System.Windows.Forms.Label();
            this.m_comboSupplyAir = new System.Windows.Forms.ComboBox();
            this.m_groupBoxHeating = new System.Windows.Forms.GroupBox();
            this.m_comboReturnHeating = new System.Windows.Forms.ComboBox();
            this.m_labelReturnHeating = new System.Windows.Forms.Label();
            this.m_labelSupplyHeating = new System.Windows.Forms.Label();
            this.m_comboSupplyHeating = new System.Windows.Forms.ComboBox();
            this.m_groupBoxCooling.SuspendLayout();
            this.m_groupBoxAir.SuspendLayout();
            this.m_groupBoxHeating.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonOK.Location = new System.Drawing.Point(439, 280);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.RightToLeft = RightToLeft.No;
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 0;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(520, 280);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 1;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            this.m_buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // m_comboSupplyCooling
            // 
            this.m_comboSupplyCooling.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_comboSupplyCooling.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboSupplyCooling.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_comboSupplyCooling.Location = new System.Drawing.Point(109, 19);
            this.m_comboSupplyCooling.MaxDropDownItems = 100;
            this.m_comboSupplyCooling.Name = "m_comboSupplyCooling";
            this.m_comboSupplyCooling.Size = new System.Drawing.Size(460, 21);
            this.m_comboSupplyCooling.TabIndex = 3;
            // 
            // m_groupBoxCooling
            // 
            this.m_groupBoxCooling.Controls.Add(this.m_comboReturnCooling);
            this.m_groupBoxCooling.Controls.Add(this.m_labelReturnCooling);
            this.m_groupBoxCooling.Controls.Add(this.m_labelSupplyCooling);
            this.m_groupBoxCooling.Controls.Add(this.m_comboSupplyCooling);
            this.m_groupBoxCooling.Location = new System.Drawing.Point(12, 76);
            this.m_groupBoxCooling.Margin = new System.Windows.Forms.Padding(5);
            this.m_groupBoxCooling.Name = "m_groupBoxCooling";
            this.m_groupBoxCooling.Size = new System.Drawing.Size(580, 88);
            this.m_groupBoxCooling.TabIndex = 4;
            this.m_groupBoxCooling.TabStop = false;
            this.m_groupBoxCooling.Text = "Cooling Systems";
            // 
            // m_comboReturnCooling
            // 
            this.m_comboReturnCooling.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_comboReturnCooling.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboReturnCooling.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_comboReturnCooling.Location = new System.Drawing.Point(109, 51);
            this.m_comboReturnCooling.MaxDropDownItems = 100;
            this.m_comboReturnCooling.Name = "m_comboReturnCooling";
            this.m_comboReturnCooling.Size = new System.Drawing.Size(460, 21);
            this.m_comboReturnCooling.TabIndex = 6;
            // 
            // m_labelReturnCooling
            // 
            this.m_labelReturnCooling.AutoSize = true;
            this.m_labelReturnCooling.Location = new System.Drawing.Point(6, 54);
            this.m_labelReturnCooling.Name = "m_labelReturnCooling";
            this.m_labelReturnCooling.Size = new System.Drawing.Size(42, 13);
            this.m_labelReturnCooling.TabIndex = 5;
            this.m_labelReturnCooling.Text = "Return:";
            // 
            // m_labelSupplyCooling
            // 
            this.m_labelSupplyCooling.AutoSize = true;
            this.m_labelSupplyCooling.Location = new System.Drawing.Point(6, 22);
            this.m_labelSupplyCooling.Name = "m_labelSupplyCooling";
            this.m_labelSupplyCooling.Size = new System.Drawing.Size(42, 13);
            this.m_labelSupplyCooling.TabIndex = 4;
            this.m_labelSupplyCooling.Text = "Supply:";
            // 
            // m_groupBoxAir
            // 
            this.m_groupBoxAir.Controls.Add(this.m_labelSupplyAir);
            this.m_groupBoxAir.Controls.Add(this.m_comboSupplyAir);
            this.m_groupBoxAir.Location = new System.Drawing.Point(12, 14);
            this.m_groupBoxAir.Margin = new System.Windows.Forms.Padding(5);
            this.m_groupBoxAir.Name = "m_groupBoxAir";
            this.m_groupBoxAir.Size = new System.Drawing.Size(580, 52);
            this.m_groupBoxAir.TabIndex = 7;
            this.m_groupBoxAir.TabStop = false;
            this.m_groupBoxAir.Text = "Air Systems";
            // 
            // m_labelSupplyAir
            // 
            this.m_labelSupplyAir.AutoSize = true;
            this.m_labelSupplyAir.Location = new System.Drawing.Point(6, 22);
            this.m_labelSupplyAir.Name = "m_labelSupplyAir";
            this.m_labelSupplyAir.Size = new System.Drawing.Size(42, 13);
            this.m_labelSupplyAir.TabIndex = 4;
            this.m_labelSupplyAir.Text = "Supply:";
            // 
            // m_comboSupplyAir
            // 
            this.m_comboSupplyAir.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_comboSupplyAir.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboSupplyAir.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_comboSupplyAir.Location = new System.Drawing.Point(109, 19);
            this.m_comboSupplyAir.MaxDropDownItems = 100;
            this.m_comboSupplyAir.Name = "m_comboSupplyAir";
            this.m_comboSupplyAir.Size = new System.Drawing.Size(460, 21);
            this.m_comboSupplyAir.TabIndex = 3;
            // 
            // m_groupBoxHeating
            // 
            this.m_groupBoxHeating.Controls.Add(this.m_comboReturnHeating);
            this.m_groupBoxHeating.Controls.Add(this.m_labelReturnHeating);
            this.m_groupBoxHeating.Controls.Add(this.m_labelSupplyHeating);
            this.m_groupBoxHeating.Controls.Add(this.m_comboSupplyHeating);
            this.m_groupBoxHeating.Location = new System.Drawing.Point(12, 174);
            this.m_groupBoxHeating.Margin = new System.Windows.Forms.Padding(5);
            this.m_groupBoxHeating.Name = "m_groupBoxHeating";
            this.m_groupBoxHeating.Size = new System.Drawing.Size(580, 88);
            this.m_groupBoxHeating.TabIndex = 7;
            this.m_groupBoxHeating.TabStop = false;
            this.m_groupBoxHeating.Text = "Heating Systems";
            // 
            // m_comboReturnHeating
            // 
            this.m_comboReturnHeating.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_comboReturnHeating.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboReturnHeating.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_comboReturnHeating.Location = new System.Drawing.Point(109, 51);
            this.m_comboReturnHeating.MaxDropDownItems = 100;
            this.m_comboReturnHeating.Name = "m_comboReturnHeating";
            this.m_comboReturnHeating.Size = new System.Drawing.Size(460, 21);
            this.m_comboReturnHeating.TabIndex = 6;
            // 
            // m_labelReturnHeating
            // 
            this.m_labelReturnHeating.AutoSize = true;
            this.m_labelReturnHeating.Location = new System.Drawing.Point(6, 54);
            this.m_labelReturnHeating.Name = "m_labelReturnHeating";
            this.m_labelReturnHeating.Size = new System.Drawing.Size(42, 13);
            this.m_labelReturnHeating.TabIndex = 5;
            this.m_labelReturnHeating.Text = "Return:";
            // 
            // m_labelSupplyHeating
            // 
            this.m_labelSupplyHeating.AutoSize = true;
            this.m_labelSupplyHeating.Location = new System.Drawing.Point(6, 22);
            this.m_labelSupplyHeating.Name = "m_labelSupplyHeating";
            this.m_labelSupplyHeating.Size = new System.Drawing.Size(42, 13);
            this.m_labelSupplyHeating.TabIndex = 4;
            this.m_labelSupplyHeating.Text = "Supply:";
            // 
            // m_comboSupplyHeating
            // 
            this.m_comboSupplyHeating.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_comboSupplyHeating.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboSupplyHeating.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_comboSupplyHeating.Location = new System.Drawing.Point(109, 19);
            this.m_comboSupplyHeating.MaxDropDownItems = 100;
            this.m_comboSupplyHeating.Name = "m_comboSupplyHeating";
            this.m_comboSupplyHeating.Size = new System.Drawing.Size(460, 21);
            this.m_comboSupplyHeating.TabIndex = 3;
            // 
            // CSystemsDialog
            // 
            this.AcceptButton = this.m_buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(604, 312);
            this.Controls.Add(this.m_groupBoxHeating);
            this.Controls.Add(this.m_groupBoxAir);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_groupBoxCooling);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CSystemsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CSystemsDialog_Closing);
            this.m_groupBoxCooling.ResumeLayout(false);
            this.m_groupBoxCooling.PerformLayout();
            this.m_groupBoxAir.ResumeLayout(false);
            this.m_groupBoxAir.PerformLayout();
            this.m_groupBoxHeating.ResumeLayout(false);
            this.m_groupBoxHeating.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Cancels closing only when the result is OK and the last OK check failed; any other
        /// result passes through.
        /// </summary>
        private void CSystemsDialog_Closing(object sender, FormClosingEventArgs e)
        {
            if (m_validation == false && DialogResult == DialogResult.OK)
                e.Cancel = true;
        }
    }
}
