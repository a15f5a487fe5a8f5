/*
 * Runs a Revit command that installs a family into the open project document from input data.
 * Execute stores the active UI document and application, rejects family documents and elevation or
 * section views, and then runs the connector steps in a fixed order. Any exception is logged to
 * the Revit journal and reported as a failure instead of escaping to Revit. The m_inputStream
 * field is what runCommand hands to the connector for installation.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using ApplicationServices = Autodesk.Revit.ApplicationServices;

namespace Welvidor.Mitator
{
	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public partial class CAddFromHIT : IExternalCommand
	{
		UIDocument m_uiDoc;
		ApplicationServices.Application m_app;
		private Stream m_inputStream;

		public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Autodesk.Revit.UI.Result retRes;

			try
			{
				initCommand(commandData);
				// Things are different for elevations and section views
				if (!checkValidView())
				{
					return Autodesk.Revit.UI.Result.Failed;
				}
				if (!runCommand())
				{
					return Autodesk.Revit.UI.Result.Failed;
				}
				retRes = Autodesk.Revit.UI.Result.Succeeded;
			}
			catch (Exception ex)
			{
				// Revit shows this message to the user when the command returns Failed.
				message = "An unexpected error occurred during the command execution.\nPlease contact the provider for assistance.";
				string sNew = "\n\r";
				// The journal entry holds the exception's namespace, type name, message and stack
				// trace, separated by the "\n\r" pairs.
				commandData.Application.Application.WriteJournalComment(sNew + "Mitator Revit Plugin" + " exception:" + sNew +
																		 ex.GetType().Namespace + "::" + ex.GetType().Name + sNew +
																		 ex.Message + sNew + ex.StackTrace, true);
				retRes = Autodesk.Revit.UI.Result.Failed;
			}
			return retRes;
		}

		void initCommand(ExternalCommandData commandData)
		{
		    m_uiDoc = commandData.Application.ActiveUIDocument;
		    m_app = commandData.Application.Application;
		}

		bool runCommand()
		{
		    // The using block disposes the connector on every exit, including each early false
		    // return.
		    using (CMcConn conn = new CMcConn())
		    {
                if (!conn.initialize()) return false;
                // The order matters: initialize sets the template and data file paths, and the
                // clipboard step runs before createAndInstallFamily, which receives m_inputStream.
                if (!getDataFromClipboard()) return false;
                if (!conn.createAndInstallFamily(m_uiDoc, m_app, m_inputStream)) return false;
		    }

		    return true;
		}

		bool checkValidView()
		{
            if (m_uiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command not allowed in family document", "Mitator Revit Plugin", MessageBoxButtons.OK);
                return false;
            }

            // Placement is refused in elevation and section views; all other view types pass.
            if (m_uiDoc.ActiveView.ViewType == ViewType.Elevation || m_uiDoc.ActiveView.ViewType == ViewType.Section)
            {
                MessageBox.Show("This type of component cannot be placed in elevation or section view", "Mitator Revit Plugin", MessageBoxButtons.OK);
                return false;
            }

            return true;
		}

		System.IO.MemoryStream generateStreamFromString(string s)
		{
			return new MemoryStream(System.Text.Encoding.Unicode.GetBytes(s));
		}
	}
}
