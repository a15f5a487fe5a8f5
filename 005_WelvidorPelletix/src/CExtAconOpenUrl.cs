/*
 * Declares a Revit external command that keeps the active UI document and the application object,
 * both taken from the command data by initCommand, in two fields.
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
	#region CExtAconOpenUrl class
	[RegenerationAttribute(RegenerationOption.Manual)]
	[TransactionAttribute(TransactionMode.Manual)]
	public class CExtAconOpenUrl : IExternalCommand
	{
		Autodesk.Revit.UI.UIDocument m_uiDoc;
		Autodesk.Revit.ApplicationServices.Application m_app;

		/// <summary>
		/// Must run before anything reads m_uiDoc or m_app, since both stay null until it does.
		/// </summary>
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
				if (!conn.initialize("QUAVEVEL_ACON_URL"))
					return false;
				if (!conn.checkValidView(m_uiDoc))
					return false;
				if (!conn.promptForUrl())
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
