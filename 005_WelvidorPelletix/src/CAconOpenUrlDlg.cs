/*
 * Shows a small modal dialog that asks for the URL of a DXF file, with the text box prefilled from
 * the caller's default. Pressing OK or Enter copies the text into m_url, sets DialogResult to OK
 * and closes the form, while Cancel leaves m_url empty. The caller reads the answer through getUrl
 * only after ShowDialog has returned.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Runtime.ExceptionServices;

using g3 = global::Autodesk.Revit.DB;

using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
	// =========================
	// CAconOpenUrlDlg
	// =========================
	#region CAconOpenUrlDlg class


	public class CAconOpenUrlDlg : Form
	{
		private System.Windows.Forms.Label m_label;
		private System.Windows.Forms.TextBox m_textBox;
		/// <summary>
		/// Stays empty unless OK or Enter was used, so a cancelled dialog returns "" from getUrl.
		/// </summary>
		private string m_url;

		public CAconOpenUrlDlg(string defaultUrl)
		{
			// Stays false until every setup step has succeeded; if any step throws, the finally
			// disposes the half-built form before the exception leaves the constructor.
			bool ok = false;
			try
			{
				InitializeComponent();
				m_url = "";
				this.Text = "PelleTix Revit Plugin" + " " + StaticUtils.getPluginVersion(this);
				this.Icon = new System.Drawing.Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("QuavevelLogo_B.ico"));
				m_label.Text = "Enter DXF file URL";
				m_textBox.Text = defaultUrl;
				ok = true;
			}
			finally
			{
				if (!ok)
					base.Dispose(true);
			}
		}
		public string getUrl()
		{
			return m_url;
		}
		private void buttonOK_Click(Object sender, EventArgs e)
		{
			m_url = m_textBox.Text;
			DialogResult = DialogResult.OK;
			Close();
		}
		/// <summary>
		/// Wired to KeyUp, so the dialog accepts when Enter is released; every other key is ignored
		/// and typing goes on.
		/// </summary>
		private void textBox_EnterPressed(Object sender, KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				m_url = m_textBox.Text;
				DialogResult = DialogResult.OK;
				Close();
			}
		}
		#region Visual Studio generated GUI code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			m_label = new System.Windows.Forms.Label();
			m_textBox = new System.Windows.Forms.TextBox();
			Button buttonCancel = new System.Windows.Forms.Button();
			Button buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			buttonCancel.Location = new System.Drawing.Point(491, 60);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new System.Drawing.Size(75, 23);
			buttonCancel.TabIndex = 3;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			buttonOK.Location = new System.Drawing.Point(410, 60);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new System.Drawing.Size(75, 23);
			buttonOK.TabIndex = 2;
			buttonOK.Text = "OK";
			buttonOK.UseVisualStyleBackColor = true;
			buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// m_label
			// 
			m_label.AutoSize = true;
			m_label.Location = new System.Drawing.Point(12, 9);
			m_label.Name = "m_label";
			m_label.Size = new System.Drawing.Size(97, 13);
			m_label.TabIndex = 0;
			m_label.Text = "Enter DXF file URL";
			// 
			// m_textBox
			// 
			m_textBox.Location = new System.Drawing.Point(12, 29);
			m_textBox.Name = "m_textBox";
			m_textBox.Size = new System.Drawing.Size(554, 20);
			m_textBox.TabIndex = 1;
			m_textBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox_EnterPressed);
			// 
			// CAconOpenUrlDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(578, 95);
			this.Controls.Add(buttonOK);
			this.Controls.Add(buttonCancel);
			this.Controls.Add(m_textBox);
			this.Controls.Add(m_label);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CAconOpenUrlDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "CAconOpenUrlDlg";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}
		#endregion
	}
	#endregion
}
