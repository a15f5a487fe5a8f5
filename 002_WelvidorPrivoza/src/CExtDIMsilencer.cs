/*
 * Runs the silencer configurator workflow inside Revit. Execute first rejects family documents and
 * elevation or section views, then runCommand drives a CMcConn through a fixed sequence:
 * initialize, pick a duct, launch the locally installed configurator, read its results and create
 * and install the family. The configurator's executable is located through the registry by
 * executeDIMsilencer. Any exception is caught in Execute and written to the Revit journal.
 */
namespace Welvidor.Privoza
{
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using Microsoft.Win32;
using Welvidor.RevitCommonUtils;

[Regeneration( RegenerationOption.Manual )]
[Transaction( TransactionMode.Manual )]

public class CExtDIMsilencer : IExternalCommand {
    
    private UIDocument m_uiDoc;	// active UI document
    private Autodesk.Revit.ApplicationServices.Application m_app;	// current application

    #region IExternalCommand Members


   /// <summary>
   /// A rejected view ends the command with Result.Succeeded, after the message box, so Revit does
   /// not report an error. A false result from any step of runCommand returns Result.Failed.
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
            // Revit shows this generic text to the user, while the journal comment below records
            // the exception's namespace::type name, message and stack trace.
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

    /// <summary>
    /// Caches the active UI document and the application so that the later steps can use them
    /// without the command data.
    /// </summary>
    private void initCommand( ExternalCommandData commandData ) {
        m_uiDoc = commandData.Application.ActiveUIDocument;
        m_app = commandData.Application.Application;
    }

    private bool runCommand() {
	    // The using block disposes the connection on every early return as well as on success.
	    // Each step relies on the one before it, so the duct must be selected before the
	    // configurator runs and results must be read before the family is created.
	    using( CMcConn mcc = new CMcConn() ) {
		    // Start connection with MagiCAD
		    if ( !mcc.initialize() )
			    return false;

		    // select a duct
		    if ( !mcc.selectDuct( m_uiDoc ) )
			    return false;

		    // execute selection configurator
		    if ( !executeDIMsilencer( mcc ) )
			    return false;

		    // read XML-data from given file
		    if ( !mcc.getResultsFromConfigurator( null ) )
			    return false;

		    // create family and install it to project
		    if ( !mcc.createAndInstallFamily( m_uiDoc, m_app ) )
			    return false;
		    // close connection with Magicad
	    }

	    return true;
    }

    private bool executeDIMsilencer( CMcConn mcc ) {
	
	    string regPath = null;
	    string mainDir = null;

	    // The native key is tried first and the Wow6432Node key second. The second key is where a
	    // 32-bit installer's entries appear on 64-bit Windows.
	    const string regPath1 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Privoza\DIMsilencer";
	    const string regPath2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Privoza\DIMsilencer";

	    string curVer = null;
	    bool bS1 = StaticUtils.readStringFromRegistry( regPath1, "CurVer", ref curVer );
	
	    // regPath records whichever key supplied CurVer, so that the version subkey below is read
	    // from that same key. If neither read succeeds, regPath stays null and the command stops.
	    if ( bS1 ) {
		    regPath = regPath1;
	    } else {
            bool bS2 = StaticUtils.readStringFromRegistry( regPath2, "CurVer", ref curVer );
		    if ( bS2 ) {
			    regPath = regPath2;
            }
	    } 

	    // check if DIMsilencer is installed in the system
	    if ( regPath == null ) {
		    MessageBox.Show( "Can not find DIMsilencer registry settings. Please, try to reinstall DIMsilencer.", 
							    "Privoza Revit Plugin", MessageBoxButtons.OK );
		    return false;
	    }

	    // get installation directory of the current version
	    if ( !StaticUtils.readStringFromRegistry( regPath + @"\" + curVer,    "MainDir", ref mainDir ) )
		    return false;

	    // MainDir comes from the subkey named by the CurVer value under the chosen key. If that
	    // read fails, the method returns false without a message box.
	    string execName = mainDir + @"\DIMsilencer_NE.exe";

        // The process name and window title are passed on so the connection can wait for, and
        // find, the configurator's window.
        return mcc.executeConfigurator( execName, "DIMsilencer", "MagiCAD Select component" );
    }

    /// <summary>
    /// Family documents are refused, and so are elevation and section views, because the component
    /// cannot be placed there. Each refusal shows its reason to the user.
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
