using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace Welvidor.Caldalix
{
	public partial class CFakeDialog : System.Windows.Forms.Form
	{
		private static int m_processId = 0;
		private static System.IntPtr m_processHandle = new System.IntPtr(); 
		private static string m_windowText;
		private CallBackPtr m_callBackPtr;


		private System.Windows.Forms.Label m_label;

		private System.ComponentModel.IContainer components;

		public CFakeDialog()
		{
			try {
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();

				Text = "Caldalix Revit Plugin";

				m_processHandle = IntPtr.Zero;
				m_processId = 0;
				m_callBackPtr = null;			
			} catch {
				Dispose();
             	throw;
			}
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			if (disposing) {
				try {
					if (components != null) {
						components.Dispose();
					}
				} finally {
					base.Dispose(true);
				}
			} else {
				base.Dispose(false);
			}
		}

		public void init(Process process, string processName, string windowTitle)
		{
			process.WaitForInputIdle();
			
			m_processId = process.Id;
			m_windowText = windowTitle;
			
			m_label.Text = "Waiting for " + processName + " to exit";
		}

		public void configuratorExited(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		#region WinApi functions
		private void FindProcessMainWindow()
		{
			m_processHandle = IntPtr.Zero;
			m_callBackPtr = new CallBackPtr(EnumWindows_FindProcessMainWindow);
			NativeMethods.EnumWindows(m_callBackPtr, 0);
		}
		#endregion WinApi functions

		private unsafe void CFakeDialog_Activated(object sender, System.EventArgs e)
		{
			FindProcessMainWindow();
			if (m_processHandle != IntPtr.Zero) {
				HWND__* hwnd = (HWND__*)m_processHandle.ToPointer();
				NativeMethods.BringWindowToTop(hwnd);
				NativeMethods.ShowWindow(hwnd, 9);
				NativeMethods.SetForegroundWindow(hwnd);
			}
		}

		private void InitializeComponent()
		{
			this.m_label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_label
			// 
			this.m_label.AutoSize = true;
			this.m_label.Location = new System.Drawing.Point(12, 22);
			this.m_label.Name = "m_label";
			this.m_label.Size = new System.Drawing.Size(0, 13);
			this.m_label.TabIndex = 0;
			this.m_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// CFakeDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(224, 56);
			this.Controls.Add(this.m_label);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CFakeDialog";
			this.Opacity = 0;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Activated += new System.EventHandler(this.CFakeDialog_Activated);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
