/*
 * The other half of ExSelAirDialog: the EnumWindows callback that finds the main window of the
 * ExSelAir process.
 */
using System;
using System.Text;

namespace Welvidor.Pelletix
{
	public partial class ExSelAirDialog
	{
		/// <summary>
		/// Called by EnumWindows for each top-level window. The first window of the ExSelAir process
		/// whose title contains "ExSelAir" is kept in m_exSelAirHandle, and returning false then stops
		/// the enumeration.
		/// </summary>
		private bool EnumWindows_FindExSelAirAppMainWindow(IntPtr hWnd, int lParam)
		{
			int processId = 0;
			NativeMethods.GetWindowThreadProcessId(hWnd, out processId);
			if (processId != m_exSelAirProcessId)
				return true;

			StringBuilder text = new StringBuilder(256);
			NativeMethods.GetWindowText(hWnd, text, text.Capacity);
			if (!text.ToString().Contains(m_windowText))
				return true;

			m_exSelAirHandle = hWnd;
			return false;
		}
	}
}
