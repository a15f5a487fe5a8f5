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

		public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				initCommand(commandData);
				if (!runCommand())
					return Autodesk.Revit.UI.Result.Failed;
			}
			catch (System.Exception ex)
			{
				message = "An unexpected error occurred during the command execution.\nPlease contact the provider for assistance.";
				string sNew = "\n\r";
				commandData.Application.Application.WriteJournalComment(sNew + "PelleTix Revit Plugin" + " exception:" + sNew +
					ex.GetType().Namespace + "::" + ex.GetType().Name + sNew + ex.Message + sNew + ex.StackTrace, true);
				return Autodesk.Revit.UI.Result.Failed;
			}
			return Autodesk.Revit.UI.Result.Succeeded;
		}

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
