using System.Windows.Forms;

namespace Welvidor.RevitCommonUtils
{
    partial class CAhuSystemDialog : Form
    {
        /// <summary>
        /// Designer components
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// VisualStudio stub
        /// </summary>
        private void InitializeComponent()
        {
            this.m_groupSystems = new System.Windows.Forms.GroupBox();
            this.m_comboExhaust = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_comboExtract = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_comboOutdoor = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_comboSupply = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_buttonOK = new System.Windows.Forms.Button();
            this.m_comboDuct = new System.Windows.Forms.ComboBox();
            this.m_groupDuct = new System.Windows.Forms.GroupBox();
            this.m_groupSystems.SuspendLayout();
            this.m_groupDuct.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_groupSystems
            // 
            this.m_groupSystems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_groupSystems.Controls.Add(this.m_comboExhaust);
            this.m_groupSystems.Controls.Add(this.label4);
            this.m_groupSystems.Controls.Add(this.m_comboExtract);
            this.m_groupSystems.Controls.Add(this.label3);
            this.m_groupSystems.Controls.Add(this.m_comboOutdoor);
            this.m_groupSystems.Controls.Add(this.label2);
            this.m_groupSystems.Controls.Add(this.m_comboSupply);
            this.m_groupSystems.Controls.Add(this.label1);
            this.m_groupSystems.Location = new System.Drawing.Point(12, 12);
            this.m_groupSystems.Name = "m_groupSystems";
            this.m_groupSystems.Size = new System.Drawing.Size(392, 201);
            this.m_groupSystems.TabIndex = 0;
            this.m_groupSystems.TabStop = false;
            this.m_groupSystems.Text = "Set the air handling unit as mechanical equipment for following systems";
            // 
            // m_comboExhaust
            // 
            this.m_comboExhaust.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboExhaust.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboExhaust.FormattingEnabled = true;
            this.m_comboExhaust.Location = new System.Drawing.Point(7, 171);
            this.m_comboExhaust.Name = "m_comboExhaust";
            this.m_comboExhaust.Size = new System.Drawing.Size(379, 21);
            this.m_comboExhaust.Sorted = true;
            this.m_comboExhaust.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 155);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(123, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Outdoor exhaust system:";
            // 
            // m_comboExtract
            // 
            this.m_comboExtract.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboExtract.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboExtract.FormattingEnabled = true;
            this.m_comboExtract.Location = new System.Drawing.Point(7, 126);
            this.m_comboExtract.Name = "m_comboExtract";
            this.m_comboExtract.Size = new System.Drawing.Size(379, 21);
            this.m_comboExtract.Sorted = true;
            this.m_comboExtract.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 110);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Extract system:";
            // 
            // m_comboOutdoor
            // 
            this.m_comboOutdoor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboOutdoor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboOutdoor.FormattingEnabled = true;
            this.m_comboOutdoor.Location = new System.Drawing.Point(7, 81);
            this.m_comboOutdoor.Name = "m_comboOutdoor";
            this.m_comboOutdoor.Size = new System.Drawing.Size(379, 21);
            this.m_comboOutdoor.Sorted = true;
            this.m_comboOutdoor.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 65);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(116, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Outdoor supply system:";
            // 
            // m_comboSupply
            // 
            this.m_comboSupply.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboSupply.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboSupply.FormattingEnabled = true;
            this.m_comboSupply.Location = new System.Drawing.Point(7, 36);
            this.m_comboSupply.Name = "m_comboSupply";
            this.m_comboSupply.Size = new System.Drawing.Size(379, 21);
            this.m_comboSupply.Sorted = true;
            this.m_comboSupply.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Supply system:";
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(329, 281);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 2;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOK.Location = new System.Drawing.Point(248, 280);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 3;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // m_comboDuct
            // 
            this.m_comboDuct.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboDuct.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboDuct.FormattingEnabled = true;
            this.m_comboDuct.Location = new System.Drawing.Point(7, 20);
            this.m_comboDuct.Name = "m_comboDuct";
            this.m_comboDuct.Size = new System.Drawing.Size(379, 21);
            this.m_comboDuct.Sorted = true;
            this.m_comboDuct.TabIndex = 0;
            // 
            // m_groupDuct
            // 
            this.m_groupDuct.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_groupDuct.Controls.Add(this.m_comboDuct);
            this.m_groupDuct.Location = new System.Drawing.Point(12, 219);
            this.m_groupDuct.Name = "m_groupDuct";
            this.m_groupDuct.Size = new System.Drawing.Size(392, 49);
            this.m_groupDuct.TabIndex = 2;
            this.m_groupDuct.TabStop = false;
            this.m_groupDuct.Text = "Duct series";
            // 
            // CAhuSystemDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(416, 316);
            this.Controls.Add(this.m_groupDuct);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_groupSystems);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CAhuSystemDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select systems";
            this.m_groupSystems.ResumeLayout(false);
            this.m_groupSystems.PerformLayout();
            this.m_groupDuct.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox m_groupSystems;
        private System.Windows.Forms.ComboBox m_comboSupply;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox m_comboOutdoor;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox m_comboExtract;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox m_comboExhaust;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button m_buttonCancel;
        private System.Windows.Forms.Button m_buttonOK;
        private System.Windows.Forms.ComboBox m_comboDuct;
        private System.Windows.Forms.GroupBox m_groupDuct;
    }
}
