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

		void initCommand(ExternalCommandData commandData)
		{
			m_uiDoc = commandData.Application.ActiveUIDocument;
			m_app = commandData.Application.Application;
		}
	}
	#endregion
}
