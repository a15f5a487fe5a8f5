using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;

using Welvidor.RevitCommonUtils;
using Welvidor.Caldalix;

namespace Welvidor.Caldalix
{
	[Regeneration(RegenerationOption.Manual)]
	[Transaction(TransactionMode.Manual)]
	public partial class CExtAddsewer : IExternalCommand
	{
		private UIDocument m_uiDoc;
		private Autodesk.Revit.ApplicationServices.Application m_app;
		
		private bool runCommand()
		{

			using (CMcConn conn = new CMcConn(m_app, m_uiDoc.Document)) {

				// initialize
				if (!conn.initialize())
					return false;

					// open web collector site
					if (!conn.executeWebConfigurator("CaldalixMagi_x64.exe", "Caldalix",
						conn.configuratorUrl +
						"?mcsid=" + conn.sessionId +
						"&cad=R" +
						"&version=" + "20150400",
						"Caldalix Revit Plugin" + " " + StaticUtils.getPluginVersion(this), 
						"Export")) {
						return false;
					}
				// get replies
				if (!conn.getResultsFromConfigurator())
					return false;
				if (!conn.createAndInstallFamilies(m_uiDoc, m_app))
					return false;
				return true;
			}
		}

		private void initCommand(ExternalCommandData commandData)
		{
			m_uiDoc = commandData.Application.ActiveUIDocument;
			m_app = commandData.Application.Application;
		}

		private bool checkValidView()
		{

			if (m_uiDoc.Document.IsFamilyDocument) {
				MessageBox.Show("Command not allowed in family document", "Caldalix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			if (m_uiDoc.ActiveView.ViewType == ViewType.Elevation ||
				m_uiDoc.ActiveView.ViewType == ViewType.Section) {
				MessageBox.Show("This type of component cannot be placed in elevation or section view", "Caldalix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			return true;
		}
	}
}
