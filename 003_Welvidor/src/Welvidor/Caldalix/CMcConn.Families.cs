using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using Welvidor.RevitCommonUtils;

namespace Welvidor.Caldalix
{
	// The other half of CMcConn: every exported device becomes a family that the user places.
	public partial class CMcConn
	{
		// For each device of output.xml: the family is created and loaded (CPluginFamilyCreator), the
		// user places its instances, and they get the device's flow and installation height.
		public bool createAndInstallFamilies(UIDocument uiDoc, Autodesk.Revit.ApplicationServices.Application app)
		{
			using (CXmlParser xmlParser = new CXmlParser()) {
				if (!xmlParser.openXmlForRead(m_xmlFilePath)) {
					MessageBox.Show("There are no products selected for the export", "Caldalix Revit Plugin", MessageBoxButtons.OK);
					return false;
				}

				XPathNodeIterator devices = xmlParser.navigator.Select("//device");
				while (devices.MoveNext()) {
					// a parser of this device alone: the helpers read it with absolute paths
					// (//qpd_class, //flow_ls, ...), which in the whole file give the first device's data
					using (CXmlParser deviceParser = new CXmlParser()) {
						deviceParser.openXmlForRead(new StringReader(devices.Current.OuterXml));
						if (!createAndInstallFamily(uiDoc, app, deviceParser))
							return false;
					}
				}
			}
			return true;
		}

		private bool createAndInstallFamily(UIDocument uiDoc, Autodesk.Revit.ApplicationServices.Application app, CXmlParser deviceParser)
		{
			Stream familyXml = new MemoryStream();
			FamilySymbol symbol = null;
			string productId = null;

			if (!createXmlForFamilyCreator(deviceParser, ref familyXml))
				return false;

			using (CPluginFamilyCreator familyCreator = new CPluginFamilyCreator(app, m_project, familyXml)) {
				symbol = familyCreator.createFamily();
			}
			if (symbol == null) {
				MessageBox.Show("Can't create the product family.", "Caldalix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			// the user places the instances: the family instances that were not there before
			HashSet<ElementId> before = new HashSet<ElementId>(new FilteredElementCollector(m_project).OfClass(typeof(FamilyInstance)).ToElementIds());
			try {
				uiDoc.PromptForFamilyInstancePlacement(symbol);
			} catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
				// placing ended by the user
			}
			List<Element> placed = new FilteredElementCollector(m_project).OfClass(typeof(FamilyInstance)).Where(e => !before.Contains(e.Id)).ToList();
			if (placed.Count == 0)
				return true;

			using (Transaction tr = new Transaction(m_project, "Caldalix product parameters")) {
				tr.Start();
				foreach (Element e in placed)
					setInstanceParameters(e, deviceParser);
				tr.Commit();
			}

			deviceParser.queryStringValue("//product_id", ref productId);
			foreach (Element e in placed)
				addInsertStats(uiDoc, productId, String.Empty);
			return true;
		}
	}
}
