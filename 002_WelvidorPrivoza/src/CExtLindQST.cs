/*
 * Runs the web product-selector workflow. Execute validates the document and view, then runCommand
 * opens a CMcConn session and shows CLindQSTDlg pointed at the selector page with the session ID
 * in the query string. If the user does not cancel, the results are fetched using a base web
 * address, and the matching family is created and installed. Errors are handled in the same way as
 * the silencer command: the user sees a generic message and the details go to the journal.
 */
namespace Welvidor.Privoza
{
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using Welvidor.RevitCommonUtils;

[Regeneration( RegenerationOption.Manual )]
[Transaction( TransactionMode.Manual )]

public class CExtLindQST : IExternalCommand {
    
    private UIDocument m_uiDoc;	// active UI document
    private Autodesk.Revit.ApplicationServices.Application m_app;	// current application

    #region IExternalCommand Members

   /// <summary>
   /// Follows the same contract as the other command: a refused view returns Succeeded, a failed
   /// step returns Failed, and an exception is logged to the journal.
   /// </summary>
   public Result Execute( ExternalCommandData	commandData,
                                ref string			message,
                                ElementSet			elements ) {
        try {
            initCommand( commandData );

            // check if command is valid in current view
            if ( !checkValidView() )
                return Result.Succeeded;

	        if  ( !runCommand() )
		        return Result.Failed;

        } catch ( Exception e ) {
            message = "An unexpected error occurred during the command execution.\n" +
	                    "Please contact the provider for assistance.";

            string modText = "\n\r";
            commandData.Application.Application.WriteJournalComment( modText + "Privoza Revit Plugin" 
                                                                                + " exception:"
                                                                                + modText
                                                                                + e.GetType().Namespace + "::"
                                                                                + e.GetType().Name + "\n\r"
                                                                                + e.Message + "\n\r"
                                                                                + e.StackTrace, true );
            return Result.Failed;
        }
        return Result.Succeeded;
    }

    private void initCommand( ExternalCommandData commandData ) {
        m_uiDoc = commandData.Application.ActiveUIDocument;
        m_app = commandData.Application.Application;
    }

    private bool runCommand() {

        // The dialog is built before the connection opens. Its constructor shows a local waiting
        // page until setUrl replaces it.
        using( CLindQSTDlg dlg = new CLindQSTDlg() )
	    using( CMcConn mcc = new CMcConn() ) {
		    // Start connection with MagiCAD
		    if  ( !mcc.initialize() )
			    return false;

	        // The selector page receives the connection's session ID, the platform name and the
	        // plugin version as query parameters.
	        string urlParameters = "?mcsid=" + mcc.sessionID()
                        + "&platform=" + "Revit" + "&pluginVer=" + "20160501";
            dlg.setUrl( CMcConn.lindQstUrl() + "default.aspx" + urlParameters );
		    // execute LindQST dialog
		    dlg.ShowDialog();

		    // check if user cancelled the dialog
		    if ( dlg.DialogResult == DialogResult.Cancel )
			    return false;

		    // read XML-data from given url
		    if  ( !mcc.getResultsFromConfigurator( CMcConn.lindQstUrl() + "result/" ) )
			    return false;

		    // create family and install it to project
		    if  ( !mcc.createAndInstallFamily( m_uiDoc, m_app ) )
			    return false;
	    }

	    return true;
    }

    /// <summary>
    /// Same checks as the silencer command: no family documents, no elevation or section views.
    /// </summary>
    private bool checkValidView() {
	    // check if current view is elevation view
	    if ( m_uiDoc.Document.IsFamilyDocument ) {
            MessageBox.Show( "Command not allowed in family document", "Privoza Revit Plugin", MessageBoxButtons.OK );
		    return false;
	    }

	    if ( m_uiDoc.ActiveView.ViewType == ViewType.Elevation ||
		     m_uiDoc.ActiveView.ViewType == ViewType.Section ) {
		    MessageBox.Show( "This type of component cannot be placed in elevation or section view",
							    "Privoza Revit Plugin", MessageBoxButtons.OK );
		    return false;
	    }

	    return true;
    }

    #endregion
}
}
