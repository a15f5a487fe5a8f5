/*
 * Revit external command that runs the cooling-beam selection flow. Execute stores the active UI
 * document and the application. runCommand then takes a CMcConn session created for category
 * "FAM_CHBM" through five steps in order: view check, configurator dialog, result download, QPD
 * creation and family installation. It stops at the first step that returns false, and any
 * exception is written to the Revit journal and reported as a failed command.
 */
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
    /// <summary>
    /// ExSelAir call command for cooling beam
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class CExtCoolingBeam : IExternalCommand
    {
        private UIDocument      m_uiDoc;
        private Autodesk.Revit.ApplicationServices.Application m_app;

        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                initCommand(commandData);
                // A false step result gives Failed without setting message, because the shown
                // CMcConn steps report their own problems in message boxes.
                if (!runCommand())
                    return Autodesk.Revit.UI.Result.Failed;
            }
            catch (System.Exception ex)
            {
                message = "An unexpected error occurred during the command execution.\nPlease contact the provider for assistance.";
                string sNew = "\n\r";
                // The journal gets the exception's namespace, type name, message and stack trace,
                // separated by "\n\r", while the user sees only the generic text put in message.
                commandData.Application.Application.WriteJournalComment(sNew + "PelleTix Revit Plugin" + " exception:" + sNew +
                    ex.GetType().Namespace + "::" + ex.GetType().Name + sNew + ex.Message + sNew + ex.StackTrace, true);
                return Autodesk.Revit.UI.Result.Failed;
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        private void initCommand(ExternalCommandData commandData)
        {
            m_uiDoc = commandData.Application.ActiveUIDocument;
            m_app = commandData.Application.Application;
        }

        private bool runCommand()
        {
            bool success;

            // The using block disposes the connection on every exit, including exceptions, and
            // disposal deletes its temporary files and closes the statistics connection.
            using (CMcConn McConn = new CMcConn())
            {
                // The category is the only input to the session, and initialize also creates the
                // session ID that later steps send to the configurator.
                McConn.initialize("FAM_CHBM");
                // The steps short-circuit: the view is checked before any dialog opens, and the
                // download depends on the session ID the dialog was launched with.
                if (! McConn.checkValidView(m_uiDoc))
                    success = false;
                else if (! McConn.runExSelAir())
                    success = false;
                else if (!McConn.getResultsFromConfigurator())
                    success = false;
                else if (!McConn.createQpdFromResultXml())
                    success = false;
                else if (!McConn.createAndInstallFamily(m_uiDoc, m_app))
                    success = false;
                else
                    success = true;
            }

            return success;
        }
    }
}
