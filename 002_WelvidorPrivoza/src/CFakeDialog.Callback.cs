/*
 * The other half of CFakeDialog: the EnumWindows callback that finds the main window of the
 * configurator process.
 */
namespace Welvidor.Privoza
{
using System;
using System.Text;
using Welvidor;

public unsafe partial class CFakeDialog
{
    /// <summary>
    /// Called by EnumWindows for each top-level window. The first window of the started process
    /// whose title contains the awaited title is kept in m_processHandle, and returning false then
    /// stops the enumeration.
    /// </summary>
    private bool EnumWindows_FindProcessMainWindow( IntPtr hWnd, int lParam ) {
	    int processId = 0;
	    NativeMethods.GetWindowThreadProcessId( hWnd, out processId );
	    if ( processId != m_processId ) {
		    return true;
	    }

	    StringBuilder text = new StringBuilder( 256 );
	    NativeMethods.GetWindowText( hWnd, text, text.Capacity );
	    if ( !text.ToString().Contains( m_windowText ) ) {
		    return true;
	    }

	    m_processHandle = hWnd;
	    return false;
    }
}
}
