/*
 * Defines the Revit external command class CExtAconOpenServer; initCommand stores the active UI
 * document and the Revit application from the incoming command data so later steps can use them.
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
	#region CExtAconOpenServer class
	/// <summary>
	/// Under manual transaction mode Revit starts no transaction for the command, so one must be
	/// opened before the document is changed.
	/// </summary>
	[TransactionAttribute(TransactionMode.Manual)]
	[RegenerationAttribute(RegenerationOption.Manual)]
	public class CExtAconOpenServer : IExternalCommand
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
				if (!conn.initialize("QUAVEVEL_ACON_SERVER"))
					return false;
				if (!conn.checkValidView(m_uiDoc))
					return false;
				if (!conn.promptForServerUrl())
					return false;
				if (!conn.downloadFile())
					return false;
				if (!conn.createAndInstallFamily(m_uiDoc, m_app))
					return false;
			}
			return true;
		}
	}
	#endregion
}
