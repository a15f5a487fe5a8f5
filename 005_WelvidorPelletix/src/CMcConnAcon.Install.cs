/*
 * The other half of CMcConnAcon: the address of the DXF server, and the family made from the DXF drawing (a
 * generic model template with the drawing imported into it), named after the drawing, loaded, placed by the
 * user and counted in the statistics.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
	public partial class CMcConnAcon
	{
		/// <summary>
		/// The DXF server's address: the setting PELLETIX_DXF_SERVER (an environment variable), by default
		/// http://configurator.example/dxf/, the host of the ExSelAir addresses.
		/// </summary>
		public static string serverUrl()
		{
			string url = Environment.GetEnvironmentVariable("PELLETIX_DXF_SERVER");
			return String.IsNullOrEmpty(url) ? "http://configurator.example/dxf/" : url;
		}

		/// <summary>
		/// As promptForUrl, with the URL dialog prefilled with the DXF server's address, to which the user adds the
		/// drawing's name.
		/// </summary>
		public bool promptForServerUrl()
		{
			CAconOpenUrlDlg dlg = new CAconOpenUrlDlg(serverUrl());
			dlg.ShowDialog();
			if (dlg.DialogResult == DialogResult.Cancel)
				return false;

			m_url = dlg.getUrl();
			try
			{
				m_DxfFilePath = StaticUtils.getTempPath() + "\\" + Path.GetFileName(m_url);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "PelleTix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Makes a family of the DXF drawing (the generic model template with the drawing imported into its plan
		/// view, one type), loads it into the project under the drawing's name (or takes the family of that name
		/// already there), lets the user place an instance and records the insert.
		/// </summary>
		public bool createAndInstallFamily(UIDocument uiDoc, Autodesk.Revit.ApplicationServices.Application app)
		{
			Document project = uiDoc.Document;
			string name = Path.GetFileNameWithoutExtension(m_DxfFilePath);
			Document familyDoc = null;
			FamilySymbol symbol = null;

			try
			{
				Family family = new FilteredElementCollector(project).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == name);
				if (family == null)
				{
					familyDoc = app.NewFamilyDocument(m_templatePath + "\\Metric Generic Model.rfa");
					Autodesk.Revit.DB.View planView = new FilteredElementCollector(familyDoc).OfClass(typeof(Autodesk.Revit.DB.View)).Cast<Autodesk.Revit.DB.View>().FirstOrDefault(v => v.ViewType == ViewType.FloorPlan);
					using (Transaction familyTr = new Transaction(familyDoc, "Import DXF"))
					{
						familyTr.Start();
						ElementId importId = null;
						if (!familyDoc.Import(m_DxfFilePath, new DWGImportOptions(), planView, out importId))
						{
							MessageBox.Show("Can't import DXF file:\n" + m_DxfFilePath, "PelleTix Revit Plugin", MessageBoxButtons.OK);
							return false;
						}
						familyDoc.FamilyManager.NewType(name);
						familyTr.Commit();
					}
					family = familyDoc.LoadFamily(project);
				}
				using (Transaction projectTr = new Transaction(project, "Load DXF family"))
				{
					projectTr.Start();
					family.Name = name;
					symbol = (FamilySymbol)project.GetElement(family.GetFamilySymbolIds().First());
					if (!symbol.IsActive)
						symbol.Activate();
					projectTr.Commit();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Can't create family from DXF file:\n" + ex.Message, "PelleTix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}
			finally
			{
				if (familyDoc != null)
					familyDoc.Close(false);
			}

			try
			{
				uiDoc.PromptForFamilyInstancePlacement(symbol);
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
				return false;
			}
			m_pluginStats.addInsertStats(uiDoc, name, String.Empty);
			return true;
		}
	}
}
