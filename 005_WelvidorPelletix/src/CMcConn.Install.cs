/*
 * The other half of CMcConn: the product data of the ExSelAir result written out as the QPD file, and the
 * family made from it, loaded, placed by the user and given the selected flows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Utils;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
    public partial class CMcConn
    {
        // the result zip's magicaddata.xml holds the product data (<qpd>) after the family: write it out as the QPD file
        public bool createQpdFromResultXml()
        {
            using (CXmlParser xmlResults = new CXmlParser())
            {
                if (! xmlResults.openXmlForRead(m_resultXmlFilePath))
                {
                    MessageBox.Show("Can't open XML document:\n" + xmlResults.errorDesc(), "PelleTix Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }

                XPathNavigator qpd = xmlResults.navigatorToElement("/magicaddata/qpd");
                if (qpd == null)
                {
                    MessageBox.Show("Product data missing from XML file", "PelleTix Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }

                try
                {
                    File.WriteAllText(m_qpdFilePath, qpd.OuterXml);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Can't save product data:\n" + ex.Message, "PelleTix Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }
            }

            return true;
        }

        // create the family of the selected product, load it, let the user place it and set its values
        public bool createAndInstallFamily(UIDocument uiDoc, Autodesk.Revit.ApplicationServices.Application app)
        {
            Stream xmlStream = new MemoryStream();
            double flow = 0, coolingPower = 0, heatingPower = 0, coolingPressureDrop = 0, heatingPressureDrop = 0, coolingFlow = 0, heatingFlow = 0;
            FamilySymbol symbol = null;

            if (! createXmlForFamilyCreator(ref xmlStream, ref flow, ref coolingPower, ref heatingPower,
                                            ref coolingPressureDrop, ref heatingPressureDrop, ref coolingFlow, ref heatingFlow))
                return false;
            xmlStream.Position = 0;

            using (CPluginFamilyCreator familyCreator = new CPluginFamilyCreator(app, uiDoc.Document, xmlStream))
                symbol = familyCreator.createFamily();
            if (symbol == null)
            {
                MessageBox.Show("Family creation failed", "PelleTix Revit Plugin", MessageBoxButtons.OK);
                return false;
            }

            if (! symbol.IsActive)
            {
                using (Transaction tr = new Transaction(uiDoc.Document, "Activate product type"))
                {
                    tr.Start();
                    symbol.Activate();
                    tr.Commit();
                }
            }

            // the instances the user places are the ones of this type that were not there before
            ElementId[] existing = instancesOf(uiDoc.Document, symbol).Select(i => i.Id).ToArray();
            try
            {
                uiDoc.PromptForFamilyInstancePlacement(symbol);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return false;
            }

            using (Transaction tr = new Transaction(uiDoc.Document, "Set product values"))
            {
                tr.Start();
                foreach (FamilyInstance instance in instancesOf(uiDoc.Document, symbol).Where(i => ! existing.Contains(i.Id)))
                    setInstanceValues(instance, flow, coolingFlow, heatingFlow);
                tr.Commit();
            }

            string productID = String.Empty;
            using (CXmlParser xmlResults = new CXmlParser())
            {
                if (xmlResults.openXmlForRead(m_resultXmlFilePath))
                    xmlResults.queryStringValue("//family/variant[@selected='1']/ProductID", ref productID);
            }
            m_pluginStats.addInsertStats(uiDoc, productID, String.Empty);

            return true;
        }

        private static FamilyInstance[] instancesOf(Document doc, FamilySymbol symbol)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(i => i.Symbol.Id == symbol.Id).ToArray();
        }

        // the air flow and the cooling and heating water flows (l/s, the water flows follow from the chosen powers)
        // on the parameters the family gives its connectors' flows; a value the family has no parameter for is left out
        private static void setInstanceValues(FamilyInstance instance, double flow, double coolingFlow, double heatingFlow)
        {
            using (CElementParameters parameters = new CElementParameters(instance))
            {
                trySet(() => parameters.setValue("Flow", UnitUtils.ConvertToInternalUnits(flow, DisplayUnitType.DUT_LITERS_PER_SECOND)));
                trySet(() => parameters.setValue(CSharedParamId.ducting_qv, UnitUtils.ConvertToInternalUnits(flow, DisplayUnitType.DUT_LITERS_PER_SECOND)));
                trySet(() => parameters.setValue(CSharedParamId.cooling_qv, UnitUtils.ConvertToInternalUnits(coolingFlow, DisplayUnitType.DUT_LITERS_PER_SECOND)));
                trySet(() => parameters.setValue(CSharedParamId.piping_qv, UnitUtils.ConvertToInternalUnits(heatingFlow, DisplayUnitType.DUT_LITERS_PER_SECOND)));
            }
        }

        private static void trySet(Func<bool> set)
        {
            try
            {
                set();
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                // the family has no such parameter
            }
        }
    }
}
