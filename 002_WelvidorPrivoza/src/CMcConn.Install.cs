/*
 * The other half of CMcConn: what the commands call between the configurator and the project. selectDuct
 * lets the user pick the duct or the bend the silencer goes into; getQpdProductData and
 * addDeviceFromXMLToDatabase find the exported product in output.qpd; createAndInstallFamily has the
 * product family built and loaded (CPluginFamilyCreator), puts the instance into the picked bend or duct
 * (or lets the user place it when nothing was picked), sets its flow values and records the insertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.Privoza
{
    public partial class CMcConn
    {
        /// <summary>
        /// Base address of the LindQST selector and its results: the setting LINDQST_URL (environment variable)
        /// when set, else the selector's own address.
        /// </summary>
        public static string lindQstUrl()
        {
            string url = Environment.GetEnvironmentVariable("LINDQST_URL");
            return string.IsNullOrEmpty(url) ? "https://www.configurator.example/" : url;
        }

        /// <summary>
        /// Lets the user pick the duct or the bend (elbow) to insert the silencer into. A bend is kept in m_elbow;
        /// a duct in m_duct with the picked point on it, where a straight silencer goes. Escape returns false.
        /// </summary>
        public bool selectDuct(UIDocument uiDoc)
        {
            m_elbow = null;
            m_duct = null;
            m_ductPoint = null;

            using (CSelection mcSel = new CSelection(uiDoc))
            {
                mcSel.addFilter(BuiltInCategory.OST_DuctCurves);
                mcSel.addFilter(BuiltInCategory.OST_DuctFitting);

                do
                {
                    Reference eRef = null;
                    try
                    {
                        eRef = uiDoc.Selection.PickObject(ObjectType.PointOnElement, mcSel, "Select a duct or a bend to insert the silencer into");
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        return false;
                    }

                    Element el = uiDoc.Document.GetElement(eRef);

                    if (el.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves)
                    {
                        m_duct = el as MEPCurve;
                        m_ductPoint = ((LocationCurve)el.Location).Curve.Project(eRef.GlobalPoint).XYZPoint;
                    }
                    else
                    {
                        FamilyInstance fitting = el as FamilyInstance;
                        List<Connector> ends = null == fitting ? null : getEndConnectors(fitting);

                        if (null != ends && ends[0].CoordinateSystem.BasisZ.CrossProduct(ends[1].CoordinateSystem.BasisZ).GetLength() >= 0.0001)
                        {
                            m_elbow = fitting;
                        }
                        else
                        {
                            MessageBox.Show("Please, select a duct or a bend", "Privoza Revit Plugin", MessageBoxButtons.OK);
                        }
                    }
                } while (null == m_duct && null == m_elbow);
            }

            return true;
        }

        /// <summary>
        /// Builds and loads the product family that output.xml and output.qpd give, then places its instance:
        /// into the picked bend (a bend silencer) or the picked duct (a straight one), or, when nothing was
        /// picked, where the user places it. The instance gets the flow values the product was chosen with, and
        /// the insertion is recorded for the statistics.
        /// </summary>
        public bool createAndInstallFamily(UIDocument uiDoc, Autodesk.Revit.ApplicationServices.Application app)
        {
            Document doc = uiDoc.Document;

            double flow = 0, coolingPower = 0, heatingPower = 0, coolingFlow = 0, heatingFlow = 0,
                   coolingPressureDrop = 0, heatingPressureDrop = 0;

            // the flows come before the pressure drops in this order
            System.IO.Stream xmlStream = new MemoryStream();
            if (!createXmlForFamilyCreator(ref xmlStream, ref flow, ref coolingPower, ref heatingPower,
                                           ref coolingFlow, ref heatingFlow, ref coolingPressureDrop, ref heatingPressureDrop))
            {
                return false;
            }
            // kept to read the product code back for the statistics
            byte[] familyXml = ((MemoryStream)xmlStream).ToArray();

            FamilySymbol familySymbol = null;
            using (CPluginFamilyCreator familyCreator = new CPluginFamilyCreator(app, doc, xmlStream))
            {
                familySymbol = familyCreator.createFamily();
            }
            if (null == familySymbol)
            {
                MessageBox.Show("Can't create the product family", "Privoza Revit Plugin", MessageBoxButtons.OK);
                return false;
            }

            List<Element> instances = null;

            if (null == m_elbow && null == m_duct)
            {
                // nothing picked: the user places the instance
                if (!familySymbol.IsActive)
                {
                    using (Transaction tr = new Transaction(doc, "Activate " + familySymbol.Name))
                    {
                        tr.Start();
                        familySymbol.Activate();
                        tr.Commit();
                    }
                }

                instances = placeInstances(uiDoc, familySymbol);
            }

            using (Transaction tr = new Transaction(doc, "Insert " + familySymbol.Name))
            {
                tr.Start();

                if (null != m_elbow)
                {
                    if (!isBendSilencer(familySymbol))
                    {
                        MessageBox.Show("The selected silencer cannot be inserted into a bend", "Privoza Revit Plugin", MessageBoxButtons.OK);
                        return false;
                    }
                    instances = installBendSilencer(app, uiDoc, familySymbol);
                }
                else if (null != m_duct)
                {
                    instances = installDuctSilencer(familySymbol);
                }

                if (null == instances || 0 == instances.Count)
                {
                    return false;
                }

                foreach (Element instance in instances)
                {
                    setFlowValues(instance, flow, coolingFlow, heatingFlow);
                }

                tr.Commit();
            }

            // the product code written for the family creator
            string productCode = string.Empty;
            using (CXmlParser parser = new CXmlParser())
            {
                if (parser.openXmlForRead(new StreamReader(new MemoryStream(familyXml))))
                {
                    parser.queryStringValue("//ProductID", ref productCode);
                }
            }

            foreach (Element instance in instances)
            {
                addInsertStats(uiDoc, productCode, familySymbol.Name);
            }

            return true;
        }

        /// <summary>
        /// The device of output.xml names its product by the manufacturer's product id (productCode on entry):
        /// finds it in output.qpd, opened with MagiQpd.ddq, and gives its QPD product id and part-class name.
        /// </summary>
        unsafe private bool getQpdProductData(ref string productCode, ref string productName)
        {
            CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));

            try
            {
                fixed (char* ddq = m_ddqFilePath, qpd = m_qpdFilePath, id = productCode)
                {
                    if (!CQbase.open(qb, ddq, qpd))
                    {
                        MessageBox.Show("Can't open output.qpd:\n" + new string(CQbase.lastError(qb)), "Privoza Revit Plugin", MessageBoxButtons.OK);
                        return false;
                    }

                    if (!CQbase.selectProduct(qb, id))
                    {
                        MessageBox.Show("Cannot find product " + productCode + " from output.qpd", "Privoza Revit Plugin", MessageBoxButtons.OK);
                        return false;
                    }
                }

                productCode = new string(CQbase.productId(qb));
                productName = new string(CQbase.partClassName(qb));
            }
            finally
            {
                CQbase.end(qb);
                C.cldelete(qb);
            }

            return true;
        }

        /// <summary>
        /// A device given without a manufacturer's product id carries its product data itself (a qpd element in
        /// output.xml): it is written as output.qpd, and the product it selects gives the QPD product id and the
        /// part-class name.
        /// </summary>
        unsafe private bool addDeviceFromXMLToDatabase(ref string productCode, ref string productName)
        {
            using (CXmlParser parser = new CXmlParser())
            {
                parser.openXmlForRead(m_xmlFilePath);

                System.Xml.XPath.XPathNavigator qpdData = parser.navigatorToElement("//qpd");
                if (null == qpdData)
                {
                    MessageBox.Show("Cannot find product data from output.xml", "Privoza Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }

                File.WriteAllText(m_qpdFilePath, qpdData.OuterXml);
            }

            CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));

            try
            {
                fixed (char* ddq = m_ddqFilePath, qpd = m_qpdFilePath)
                {
                    if (!CQbase.open(qb, ddq, qpd))
                    {
                        MessageBox.Show("Can't read the product data of output.xml:\n" + new string(CQbase.lastError(qb)), "Privoza Revit Plugin", MessageBoxButtons.OK);
                        return false;
                    }
                }

                productCode = new string(CQbase.productId(qb));
                productName = new string(CQbase.partClassName(qb));
            }
            finally
            {
                CQbase.end(qb);
                C.cldelete(qb);
            }

            return true;
        }

        /// <summary>
        /// Inserts a straight silencer into the picked duct: placed with its middle at the picked point and its
        /// ends along the duct, the duct broken there and its two parts cut back to the silencer's ends and
        /// connected to them (through transition fittings where the sizes differ).
        /// </summary>
        private List<Element> installDuctSilencer(FamilySymbol familySymbol)
        {
            Document doc = familySymbol.Document;

            familySymbol.Activate();

            FamilyInstance silencer = doc.Create.NewFamilyInstance(m_ductPoint, familySymbol, StructuralType.NonStructural);
            if (null == silencer)
            {
                return null;
            }
            doc.Regenerate();

            // ends along the duct, middle at the point
            List<Connector> silencerConnectors = getEndConnectors(silencer);
            if (null == silencerConnectors || !CInstanceCreator.rotateInstance(silencer, getEndConnectors(m_duct)))
            {
                MessageBox.Show("Can't insert the silencer into the duct", "Privoza Revit Plugin", MessageBoxButtons.OK);
                return null;
            }
            silencerConnectors = getEndConnectors(silencer);
            XYZ middle = silencerConnectors[0].Origin.Add(silencerConnectors[1].Origin).Divide(2);
            CInstanceCreator.moveTo(silencer, ((LocationPoint)silencer.Location).Point.Add(m_ductPoint.Subtract(middle)));
            doc.Regenerate();

            // both its ends short of the duct's ends, or the duct's parts cannot be cut back to them
            double halfLength = silencerConnectors[0].Origin.DistanceTo(silencerConnectors[1].Origin) / 2;
            if (getEndConnectors(m_duct).Exists(c => c.Origin.DistanceTo(m_ductPoint) <= halfLength))
            {
                MessageBox.Show("The selected silencer does not fit into the duct there", "Privoza Revit Plugin", MessageBoxButtons.OK);
                return null;
            }

            // the duct's two parts at the point
            MEPCurve otherPart = doc.GetElement(MechanicalUtils.BreakCurve(doc, m_duct.Id, m_ductPoint)) as MEPCurve;
            List<Connector> partEnds = new List<Connector>();
            foreach (MEPCurve part in new MEPCurve[] { m_duct, otherPart })
            {
                foreach (Connector con in getEndConnectors(part))
                {
                    if (con.Origin.IsAlmostEqualTo(m_ductPoint, 0.00328084))
                    {
                        partEnds.Add(con);
                    }
                }
            }

            try
            {
                foreach (Connector silencerCon in getEndConnectors(silencer))
                {
                    // the part the silencer's end faces
                    Connector ductCon = partEnds.Find(c => c.CoordinateSystem.BasisZ.DotProduct(silencerCon.CoordinateSystem.BasisZ) < 0);

                    ductCon.Origin = silencerCon.Origin;
                    doc.Regenerate();

                    if (isTransitionRequired(silencerCon, ductCon))
                    {
                        doc.Create.NewTransitionFitting(ductCon, silencerCon);
                    }
                    else
                    {
                        silencerCon.ConnectTo(ductCon);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Can't connect the silencer", "Privoza Revit Plugin", MessageBoxButtons.OK);
                return null;
            }

            return new List<Element> { silencer };
        }

        /// <summary>
        /// Nothing was picked: the user places the instances (none placed = cancelled). Runs outside a transaction.
        /// </summary>
        private List<Element> placeInstances(UIDocument uiDoc, FamilySymbol familySymbol)
        {
            Document doc = uiDoc.Document;
            List<ElementId> before = instancesOf(doc, familySymbol);

            try
            {
                uiDoc.PromptForFamilyInstancePlacement(familySymbol);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // escape ends the placement; the instances placed before it stay
            }

            List<Element> placed = new List<Element>();
            foreach (ElementId id in instancesOf(doc, familySymbol))
            {
                if (!before.Contains(id))
                {
                    placed.Add(doc.GetElement(id));
                }
            }

            return placed;
        }

        private static List<ElementId> instancesOf(Document doc, FamilySymbol familySymbol)
        {
            List<ElementId> ids = new List<ElementId>();

            foreach (Element el in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)))
            {
                if (((FamilyInstance)el).Symbol.Id == familySymbol.Id)
                {
                    ids.Add(el.Id);
                }
            }

            return ids;
        }

        /// <summary>
        /// The chosen flows on the instance's flow parameters (air flow, cooling and heating water flows, l/s),
        /// those that it has and that were given. (The product families carry no power or pressure-drop
        /// parameter: those values of the result have no place on the instance.)
        /// </summary>
        private void setFlowValues(Element instance, double flow, double coolingFlow, double heatingFlow)
        {
            setFlow(instance.LookupParameter("Flow"), flow);
            setFlow(instance, CSharedParamId.ducting_qv, flow);
            setFlow(instance, CSharedParamId.cooling_qv, coolingFlow);
            setFlow(instance, CSharedParamId.piping_qv, heatingFlow);
        }

        private static void setFlow(Element instance, CSharedParamId id, double flow)
        {
            setFlow(instance.get_Parameter(CParamTable.definition(id).guid), flow);
        }

        private static void setFlow(Parameter param, double flow)
        {
            if (0 != flow && null != param)
            {
                param.Set(UnitUtils.ConvertToInternalUnits(flow, DisplayUnitType.DUT_LITERS_PER_SECOND));
            }
        }

        private List<Connector> getEndConnectors(MEPCurve curve)
        {
            List<Connector> connectors = new List<Connector>();

            foreach (Connector con in curve.ConnectorManager.Connectors)
            {
                if (con.ConnectorType == ConnectorType.End)
                {
                    connectors.Add(con);
                }
            }

            return 2 == connectors.Count ? connectors : null;
        }

        private static bool isTransitionRequired(Connector a, Connector b)
        {
            if (a.Shape != b.Shape)
            {
                return true;
            }
            if (a.Shape == ConnectorProfileType.Round)
            {
                return Math.Round(a.Radius, 5) != Math.Round(b.Radius, 5);
            }
            return Math.Round(a.Width, 5) != Math.Round(b.Width, 5) || Math.Round(a.Height, 5) != Math.Round(b.Height, 5);
        }

        // the picked duct and the point on it for a straight silencer
        MEPCurve m_duct;
        XYZ m_ductPoint;
    }
}
