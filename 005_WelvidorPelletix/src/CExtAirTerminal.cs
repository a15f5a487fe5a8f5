/*
 * Revit command that lets the user pick an air terminal in ExSelAir and then builds and installs
 * the resulting family. runCommand runs a fixed chain of steps on one connection object, from the
 * view check to installing the family in the active document. It returns false at the first step
 * that fails.
 */
using System.Windows.Forms;
using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using g3 = global::Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
	#region CExtAirTerminal
	[TransactionAttribute(TransactionMode.Manual)]
	[RegenerationAttribute(RegenerationOption.Manual)]
	public class CExtAirTerminal : IExternalCommand
	{
		Autodesk.Revit.UI.UIDocument m_uiDoc;
		Autodesk.Revit.ApplicationServices.Application m_app;

		void initCommand(ExternalCommandData commandData)
		{
			m_uiDoc = commandData.Application.ActiveUIDocument;
			m_app = commandData.Application.Application;
		}
		/// <summary>
		///	Return true if terminal selected
		/// </summary>
		private bool runCommand()
		{
			CMcConn conn = new CMcConn();
			// The using block disposes conn on every early return as well as on success.
			using (conn)
			{
				conn.initialize("FAM_DUSR");
				if (!conn.checkValidView(m_uiDoc))
					return false;
				if (!conn.runExSelAir()) 
					return false;
				if (!conn.getResultsFromConfigurator())
					return false;
				if (!conn.createQpdFromResultXml())	
					return false;
				if (!conn.createAndInstallFamily(m_uiDoc, m_app))	
					return false;
			}
			return true;
		}
	}
	#endregion
}
