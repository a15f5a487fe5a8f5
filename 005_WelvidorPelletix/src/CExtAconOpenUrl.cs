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
		void initCommand(ExternalCommandData commandData)
		{
			m_uiDoc = commandData.Application.ActiveUIDocument;
			m_app = commandData.Application.Application;
		}
	}
	#endregion
}
