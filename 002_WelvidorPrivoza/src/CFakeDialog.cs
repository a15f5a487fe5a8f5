/*
 * Invisible modal dialog (opacity 0) that stands in while an external configurator process runs.
 * init waits for the process to become idle and records its ID and window title. Whenever the
 * dialog is activated, it enumerates top-level windows and, if a handle was found, brings that
 * window to the front, so the hidden dialog passes focus on to the configurator.
 * configuratorExited closes the dialog with OK.
 */
namespace Welvidor.Privoza
{
using System;
using System.Drawing;
using System.Windows.Forms;
using Welvidor;
using System.Diagnostics;

public unsafe partial class CFakeDialog : System.Windows.Forms.Form
{
    // variables for finding the main window of Privoza Configurator
	private static int			m_processId;
    /// <summary>
    /// These fields are static so that the static-free enumeration callback and the instance share
    /// one set of search state. Only one search can run at a time.
    /// </summary>
    private static IntPtr		m_processHandle;
	private static string		m_windowText;
	/// <summary>
	/// The field keeps the callback delegate referenced for the dialog's lifetime, so it is not
	/// collected while unmanaged code may still call it.
	/// </summary>
	private CallBackPtr			m_callBackPtr;
    private System.Windows.Forms.Label m_label;
    private System.ComponentModel.IContainer components;

    public CFakeDialog() {
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();

        Text = "Privoza Revit Plugin";

		m_processHandle = IntPtr.Zero;
		m_processId = 0;
		m_callBackPtr = null;
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

    /// <summary>
    /// WaitForInputIdle blocks until the process has started and is waiting for input, so its
    /// window should exist before the later searches. The ID and title set here are what those
    /// searches match against.
    /// </summary>
    public void init( Process process, string processName, string windowTitle ) {
	    // wait until process has finished all runtime-dependent initialization
	    // and is waiting for user input with no input pending
	    process.WaitForInputIdle();

	    // init variables for finding Privoza configurator window
	    m_processId = process.Id;
	    m_windowText = windowTitle;

	    // set label text
	    m_label.Text = "Waiting for " + processName + " to exit";
    }

    /// <summary>
    /// Uses the EventHandler signature, so it can be attached to a process's exit event. It ends
    /// ShowDialog with OK.
    /// </summary>
    public void configuratorExited( object sender, System.EventArgs e ) {
        DialogResult = DialogResult.OK;
        Close();
    }

    private void FindProcessMainWindow() {
	    // The handle is reset before each enumeration, so a window found earlier is never reused
	    // after it is gone.
	    m_processHandle = IntPtr.Zero;
	    CallBackPtr callBackPtr = new CallBackPtr( EnumWindows_FindProcessMainWindow );

	    m_callBackPtr = callBackPtr;

        // call the underlying unmanaged code method
	    NativeMethods.EnumWindows( callBackPtr, 0 );
    }

    private void CFakeDialog_Activated( object sender, System.EventArgs e ) {
	    // find privoza configurator window
	    FindProcessMainWindow();

	    // The handle stays zero when enumeration found nothing, and in that case the dialog does
	    // nothing.
	    if ( m_processHandle != IntPtr.Zero ) {
		    // bring configurator window to the front
            NativeMethods.BringWindowToTop( (HWND__*)m_processHandle.ToPointer() );
            NativeMethods.ShowWindow( (HWND__*)m_processHandle.ToPointer(), 9 );
            NativeMethods.SetForegroundWindow( (HWND__*)m_processHandle.ToPointer() );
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
        this.m_label.Location = new System.Drawing.Point( 12, 22 );
        this.m_label.Name = "m_label";
        this.m_label.Size = new System.Drawing.Size( 0, 13 );
        this.m_label.TabIndex = 0;
        this.m_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // CFakeDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size( 224, 56 );
        this.Controls.Add( this.m_label );
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "CFakeDialog";
        this.Opacity = 0D;
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Activated += new System.EventHandler( this.CFakeDialog_Activated );
        this.ResumeLayout( false );
        this.PerformLayout();
	}

}
}
