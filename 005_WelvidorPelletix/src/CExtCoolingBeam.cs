using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
    /// <summary>
    /// ExSelAir calll command for cooling beam
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class CExtCoolingBeam : IExternalCommand
    {
        private UIDocument      m_uiDoc;
        private Autodesk.Revit.ApplicationServices.Application m_app;

        private void initCommand(ExternalCommandData commandData)
        {
            m_uiDoc = commandData.Application.ActiveUIDocument;
            m_app = commandData.Application.Application;
        }

        private bool runCommand()
        {
            bool success;

            using (CMcConn McConn = new CMcConn())
            {
                McConn.initialize("FAM_CHBM");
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
