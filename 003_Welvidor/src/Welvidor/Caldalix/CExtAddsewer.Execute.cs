using System;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace Welvidor.Caldalix
{
	// The other half of CExtAddsewer: the command's entry, as the Privoza commands have it.
	public partial class CExtAddsewer
	{
		#region IExternalCommand Members

		// A refused view ends the command with Result.Succeeded after its message box; a false result
		// from runCommand (cancelled, nothing exported, an error) returns Result.Failed. Exceptions
		// give the generic message and go into the journal.
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try {
				initCommand(commandData);

				// check if command is valid in current view
				if (!checkValidView())
					return Result.Succeeded;

				if (!runCommand())
					return Result.Failed;

			} catch (Exception e) {
				message = "An unexpected error occurred during the command execution.\n" +
					"Please contact the provider for assistance.";

				string modText = "\n\r";
				commandData.Application.Application.WriteJournalComment(modText + "Caldalix Revit Plugin"
					+ " exception:"
					+ modText
					+ e.GetType().Namespace + "::"
					+ e.GetType().Name + modText
					+ e.Message + modText
					+ e.StackTrace, true);
				return Result.Failed;
			}
			return Result.Succeeded;
		}

		#endregion
	}
}
