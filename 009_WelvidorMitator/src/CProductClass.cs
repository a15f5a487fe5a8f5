/*
 * Runs a Revit command that adds a product of a chosen class to the active document. The class id
 * and name must be stored with SetProductClass before Execute runs. Execute then passes them with
 * the document and application to a new CProductStorage. Exceptions are logged to the Revit
 * journal and reported as a failure.
 */
using System;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using ApplicationServices = Autodesk.Revit.ApplicationServices;

namespace Welvidor.Mitator
{
	public class CProductClass : IExternalCommand
	{
		private UIDocument m_uiDoc;
		private ApplicationServices.Application m_app;
		private int m_classID;
		private string m_productClass;

		public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Autodesk.Revit.UI.Result retRes;

			try
			{
				initCommand(commandData);
				CProductStorage storage = new CProductStorage();
				// If SetProductClass was never called, 0 and null are passed here. A false result
				// from AddProduct is reported as Failed without a message.
				if (!storage.AddProduct(m_classID, m_productClass, m_uiDoc, m_app))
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
				commandData.Application.Application.WriteJournalComment(sNew + "Mitator Revit Plugin" + " exception:" + sNew +
																		 ex.GetType().Namespace + "::" + ex.GetType().Name + sNew +
																		 ex.Message + sNew + ex.StackTrace, true);
				retRes = Autodesk.Revit.UI.Result.Failed;
			}
			return retRes;
		}

		/// <summary>
		/// Stores the values read by the next Execute call. A later call overwrites them.
		/// </summary>
		public void SetProductClass(int classID, string productClass)
		{
			m_classID = classID;
			m_productClass = productClass;
		}

		void initCommand(ExternalCommandData commandData)
		{
		    m_uiDoc = commandData.Application.ActiveUIDocument;
		    m_app = commandData.Application.Application;
		}

	}
}
