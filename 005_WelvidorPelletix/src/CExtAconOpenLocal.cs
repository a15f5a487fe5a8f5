/*
 * Defines a Revit external command whose initCommand caches the active UI document and the Revit
 * application from the command data for the command's later steps.
 */
using System.Windows.Forms;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using g3 = global::Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
	#region CExtAconOpenLocal class
	/// <summary>
	/// In manual transaction mode Revit opens no transaction for this command, so any model change
	/// must run inside one the command starts itself.
	/// </summary>
	[TransactionAttribute(TransactionMode.Manual)]
	[RegenerationAttribute(RegenerationOption.Manual)]
	public class CExtAconOpenLocal : IExternalCommand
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
		bool runCommand()
		{
			using (CMcConnAcon conn = new CMcConnAcon())
			{
				if (!conn.initialize("QUAVEVEL_ACON_FILE"))	// the command string that keeps the user's file
					return false;
				if (!conn.checkValidView(m_uiDoc))
					return false;
				if (!conn.openLocalFile())
					return false;
				if (!conn.createAndInstallFamily(m_uiDoc, m_app))
					return false;
			}
			return true;
		}
	}
	#endregion
}
