using System;
using System.IO;
using System.Windows.Forms;

using QProductBrowse;
using QProductBrowse.Interfaces;
using QProductBrowse.QProductBrowserForm;

using Autodesk.Revit.UI;
using ApplicationServices = Autodesk.Revit.ApplicationServices;

using Welvidor.RevitCommonUtils;

namespace Welvidor.Mitator
{
	public partial class CProductStorage
	{
		// The product browser opens on the product class; the chosen product becomes a family that is placed
		// and joined to the systems chosen. A cancelled browser ends quietly.
		public bool AddProduct(int classID, string productClass, UIDocument uiDoc, ApplicationServices.Application app)
		{
			if (!CPluginUtils.CheckValidView(uiDoc))
				return false;

			CBrowseSettings settings = new CBrowseSettings();
			settings.partClassId = classID.ToString();
			IBrowserDialog browser = CBrowserDialogFactory.createBrowserDialog();
			if (!browser.showDialog(settings))
				return false;

			if (!CPluginUtils.GetTempFile(ref m_qpdFile))
				return false;
			try
			{
				string exeFolder = Path.GetDirectoryName(this.GetType().Assembly.Location);
				m_ddqFilePath = exeFolder + @"\MagiQpd.ddq";
				File.Copy(settings.qpdFile, m_qpdFile, true);

				MemoryStream xmlStream = new MemoryStream();
				using (CXmlParser parser = new CXmlParser())
				{
					if (parser.createXmlFile("CreateFamily"))
					{
						parser.insertStringValue("QPDClass/Name", productClass);
						parser.insertStringValue("ProductID", settings.productId);
						parser.insertStringValue("QPD/Filename", m_qpdFile);
						parser.insertStringValue("DDQ/Filename", m_ddqFilePath);
						parser.insertStringValue("TemplateFolder", exeFolder + @"\FamilyTemplates");
						parser.insertStringValue("Application/Name", "Mitator");
					}
					if (!parser.saveXmlStream(xmlStream))
					{
						MessageBox.Show("Can't save XML stream:\n" + parser.errorDesc(), "Mitator Revit Plugin", MessageBoxButtons.OK);
						return false;
					}
				}

				using (CMcConn conn = new CMcConn())
				{
					if (!conn.initialize()) return false;
					if (!conn.createAndInstallFamily(uiDoc, app, xmlStream)) return false;
				}
				addInsertStats(uiDoc, settings.productId, settings.selectedProduct.code);
				closeStatsDB();
			}
			finally
			{
				CPluginUtils.DeleteTempFile(m_qpdFile);
			}
			return true;
		}
	}
}
