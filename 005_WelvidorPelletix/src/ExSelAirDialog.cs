/*
 * Shows a small wait dialog while the external ExSelAir selection tool runs, and closes it when
 * that tool exits. setUrl hands a URL to Internet Explorer in a hidden window. A 500 ms timer then
 * scans the running processes for the newest one named like ExSelAir that started after the dialog
 * was created; once its id is known, the timer polls that id and closes the dialog with OK when
 * the process is gone. Each activation brings the ExSelAir window to the front, and Cancel kills
 * it. The id, handle and title fields are static, so all instances share them and each constructor
 * resets them.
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
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Runtime.ExceptionServices;
using g3 = global::Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
	#region ExSelAirDialog class
	public partial class ExSelAirDialog : Form
	{
		static int m_exSelAirProcessId;
		static IntPtr m_exSelAirHandle;
		static string m_windowText;
		CallBackPtr m_callBackPtr;
		/// <summary>
		/// Creation time of the dialog; checkExSelAirProcess adopts only processes started at or
		/// after it, so an ExSelAir that was already running is not taken for the one started for
		/// this dialog.
		/// </summary>
		long m_startTimeTicks;
		bool m_accessDenied;

		public ExSelAirDialog()
		{
			bool ok = false;
			try
			{
				InitializeComponent();
				this.Text = "PelleTix Revit Plugin" + " " + StaticUtils.getPluginVersion(this);
				this.Icon = new System.Drawing.Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("QuavevelLogo_B.ico"));
				m_exSelAirHandle = new IntPtr();
				m_exSelAirProcessId = 0;
				m_windowText = "ExSelAir";
				m_callBackPtr = null;
				m_startTimeTicks = DateTime.Now.Ticks;
				m_timer.Interval = 500;
				m_timer.Start();
				m_accessDenied = false;
				ok = true;
			}
			finally
			{
				if (!ok)
					base.Dispose(true);
			}
		}
		public bool setUrl(string url)
		{
			ProcessStartInfo startInfo = null;
			try
			{
				// Only UriFormatException is caught here; any other failure from Process.Start
				// propagates to the caller.
				startInfo = new ProcessStartInfo("IExplore.exe");
				startInfo.Arguments = url;
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;
				System.Diagnostics.Process.Start(startInfo);
			}
			catch (UriFormatException ex)
			{
				MessageBox.Show("Can't open ExSelAir.\n" + ex.Message, "PelleTix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Find the main window from ExSelAir
		/// </summary>
		private void FindExSelAirAppMainWindow()
		{
			m_exSelAirHandle = IntPtr.Zero;
			if (m_exSelAirProcessId == 0)
				checkExSelAirProcess();
			else
			{
				// Held in a field so the delegate stays referenced while the native window
				// enumeration calls back into it.
				m_callBackPtr = new CallBackPtr(this.EnumWindows_FindExSelAirAppMainWindow);
				NativeMethods.EnumWindows(m_callBackPtr, 0);
			}
		}
		private unsafe void dlg_Activated(Object sender, EventArgs e)
		{
			// if we have cancelled process acces or one of the methods aborted
			// the ExSelAir we must not enter this if.
			if (!m_accessDenied)
			{
				try
				{
					FindExSelAirAppMainWindow();
					if (m_exSelAirHandle != IntPtr.Zero)
					{
						// Find the ExSelAir app's window
						HWND__ * winHandle = (HWND__ *)m_exSelAirHandle.ToPointer();
						// The action to abort the ExSelAir dialog, after the
						// activation of revit, requires a full method to work.
						// Only taking focus is not sufficient....
						NativeMethods.BringWindowToTop(winHandle);
						NativeMethods.ShowWindow(winHandle, 9); // == SW_RESTORE
						NativeMethods.SetForegroundWindow(winHandle);
					}
				}
				catch (Exception ex)
				{
					// exit from everything
					DialogResult = DialogResult.Cancel;
					// The dialog is marked cancelled and closed before the message is shown.
					Close();
					MessageBox.Show(ex.Message, "ExSelAir", MessageBoxButtons.OK);
				}
			}
		}
		private void timer_Tick(Object sender, EventArgs e)
		{
			Process process = null;
			if (m_exSelAirProcessId == 0)	// not established => not yet found
				checkExSelAirProcess();
			else
			{
				try {
					// GetProcessById throws ArgumentException once no process has this id, which
					// is taken to mean ExSelAir has exited, so the dialog closes with OK.
					process = Process.GetProcessById(m_exSelAirProcessId);
					// disposed at once: under Mono an undisposed Process keeps an ended process findable by its id
					process.Dispose();
				}
				catch(ArgumentException)
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}
		private void checkExSelAirProcess()
		{
			System.Diagnostics.Process[] pArr = null;
			System.Diagnostics.Process selection;
			bool newer;
			pArr = Process.GetProcesses();
			if (pArr.Length == 0)
				return;
			// The first process of any name is the starting candidate; newer turns true only when
			// an ExSelAir process replaces it, either by a later start time or because its start
			// time can't be read. Example: a candidate started at tick 100 and ExSelAir processes
			// started at ticks 90 and 150 leave the one at 150 selected.
			selection = pArr[0];
			newer = false;
			foreach (System.Diagnostics.Process process in pArr)
			{
				// a process that ends between GetProcesses and here has no name any more: skipped
				try { process.ProcessName.ToString(); } catch (InvalidOperationException) { continue; }
				if (!m_accessDenied && (process.ProcessName.Contains("ExSelAir")))
				{
					try
					{
						if (selection.StartTime.Ticks < process.StartTime.Ticks)
						{
							selection = process;
							newer = true;
						}
					}
					catch(Win32Exception)
					{	// Access problems
						selection = process;
						newer = true;
					}
				}
			}
			if (newer)
			{
				if (selection.StartTime.Ticks >= m_startTimeTicks)
				{
					// Blocks until the process's message loop is idle, so that its main window
					// handle exists when it is read on the next line.
					selection.WaitForInputIdle();
					m_exSelAirHandle = selection.MainWindowHandle;
					m_exSelAirProcessId = selection.Id;
				}
			}
			foreach (System.Diagnostics.Process p in pArr)
				p.Dispose();
		}
		private void buttonCancel_Click(Object sender, EventArgs e)
		{
			Process process = null;
			DialogResult = DialogResult.Cancel;
			Close();
			// The window is looked for as an activation does (under Mono only a window manager
			// raises Activated); the kill is tried only once a window handle was found; an
			// ArgumentException from a process that has already exited is ignored.
			FindExSelAirAppMainWindow();
			if (m_exSelAirHandle != IntPtr.Zero)
			{
				try 
				{
					process = Process.GetProcessById(m_exSelAirProcessId);
					process.Kill();
				}
				catch(ArgumentException)
				{
				}
			}
		}
		private void buttonOK_Click(Object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}
		#region Visual Studio generated GUI code
		private System.Windows.Forms.WebBrowser m_webBrowser;
		private System.Windows.Forms.Button m_buttonCancel;
		private System.Windows.Forms.Label m_labelResult;
		private System.Windows.Forms.Timer m_timer;
		private System.Windows.Forms.Button m_buttonOK;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			m_webBrowser = new System.Windows.Forms.WebBrowser();
			m_buttonCancel = new System.Windows.Forms.Button();
			m_labelResult = new System.Windows.Forms.Label();
			m_timer = new System.Windows.Forms.Timer(components);
			m_buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// webBrowser
			// 
			m_webBrowser.Location = new System.Drawing.Point(12, 58);
			m_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			m_webBrowser.Name = "m_webBrowser";
			m_webBrowser.Size = new System.Drawing.Size(20, 20);
			m_webBrowser.TabIndex = 0;
			m_webBrowser.Url = new System.Uri("", System.UriKind.Relative);
			m_webBrowser.Visible = false;
			// 
			// buttonCancel
			// 
			m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			m_buttonCancel.Location = new System.Drawing.Point(215, 50);
			m_buttonCancel.Name = "m_buttonCancel";
			m_buttonCancel.Size = new System.Drawing.Size(75, 23);
			m_buttonCancel.TabIndex = 2;
			m_buttonCancel.Text = "Cancel";
			m_buttonCancel.UseVisualStyleBackColor = true;
			m_buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// m_labelResult
			// 
			m_labelResult.Location = new System.Drawing.Point(8, 17);
			m_labelResult.Name = "m_labelResult";
			m_labelResult.Size = new System.Drawing.Size(246, 21);
			m_labelResult.TabIndex = 3;
			m_labelResult.Text = "ExSelAir is running, please wait...";
			m_labelResult.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_timer
			// 
			m_timer.Enabled = true;
			m_timer.Interval = 500;
			m_timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// m_buttonOK
			// 
			m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			m_buttonOK.Enabled = false;
			m_buttonOK.Location = new System.Drawing.Point(134, 50);
			m_buttonOK.Name = "m_buttonOK";
			m_buttonOK.Size = new System.Drawing.Size(75, 23);
			m_buttonOK.TabIndex = 1;
			m_buttonOK.Text = "OK";
			m_buttonOK.UseVisualStyleBackColor = true;
			m_buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// ExSelAirDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = m_buttonCancel;
			this.ClientSize = new System.Drawing.Size(302, 85);
			this.Controls.Add(m_buttonOK);
			this.Controls.Add(m_labelResult);
			this.Controls.Add(m_buttonCancel);
			this.Controls.Add(m_webBrowser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CExSelAirDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Activated += new System.EventHandler(this.dlg_Activated);
			this.ResumeLayout(false);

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
