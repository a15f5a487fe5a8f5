using System;
using System.Collections.Generic;
using System.Xml.XPath;

using Autodesk.Revit.DB;
using Welvidor.RevitQpdUtils.Attributes;

namespace Welvidor.RevitCommonUtils {
    public partial class CAhuFamilyCreator
    {
        /// <summary>
        /// Makes the family of one block of the AHU XML (an AHU block, part class 221, static geometry from its gm_model)
        /// from its template, with a connector per duct connection (place, direction and size of the XML, type ids by
        /// system) and the block's properties as family parameters; loads it into the project (named by the product code
        /// and the family and block indexes) and keeps the XML, //RevitBlockID naming the block, on the family.
        /// Returns its type, or null on failure.
        /// </summary>
        private unsafe FamilySymbol createFamilyFromBlock(string blockId, int blockIndex, ref int familyIndex)
        {
            XPathNavigator block = null;
            XPathNavigator connection = null;
            CPluginAhuFamily ahuFamily = null;
            CFamilyBuilder familyBuilder = null;
            Transaction projDocTr = null;
            FamilySymbol symbol = null;
            CGmModel* gmModel = null;
            CReadQmd* readQmd = null;
            List<short> usedConnectionIDs = new List<short>();
            List<int> typeIds = new List<int>();
            List<CRevFamilyConnector> connectors = new List<CRevFamilyConnector>();
            string familyName = "", symbolName = "", gmText = "", rfaParams = "";

            block = m_xmlParser.navigatorToElement("//Block[@id='" + blockId + "']");
            if (block == null)
            {
                return null;
            }
            symbolName = blockProp(block, "prop[@id='ProductCode']");
            getFamilyName(ref familyName, symbolName, blockIndex, ref familyIndex);
            StaticUtils.RemoveIllegalRevitCharacters(ref symbolName);

            connection = block.CreateNavigator();
            if (connection.MoveToChild("Connection", ""))
            {
                do
                {
                    short typeId = nextFreeConnectionID(ref usedConnectionIDs, connection.GetAttribute("type", ""), connection.GetAttribute("system", ""));
                    XYZ position = null, direction = null, normal = null;
                    convertStringToXYZ(blockProp(connection, "prop[@id='Position']"), ref position);
                    convertStringToXYZ(blockProp(connection, "prop[@id='Direction']"), ref direction);
                    convertStringToXYZ(blockProp(connection, "prop[@id='Normal']"), ref normal);
                    CRevFamilyConnector rfaConnector = new CRevFamilyConnector();
                    rfaConnector.qmdTypeID = typeId;
                    rfaConnector.origin = position == null ? XYZ.Zero : position.Divide(304.8);
                    rfaConnector.direction = direction == null ? XYZ.BasisZ : direction.Normalize();
                    rfaConnector.qmdNormal = normal == null ? XYZ.BasisX : normal;
                    rfaConnector.rotation = 0.0;
                    rfaConnector.pipeSize = 0.0;
                    connectors.Add(rfaConnector);
                    typeIds.Add(typeId);
                }
                while (connection.MoveToNext("Connection", ""));
            }

            // sizes numbered as the family numbers its connectors (by type id), for setConnectorParams
            List<int> sorted = new List<int>(typeIds);
            sorted.Sort();
            for (int i = 0; i < sorted.Count; i++)
            {
                double w = 0, h = 0, d3 = 0;
                string suffix = sorted.Count > 1 ? Convert.ToString(i + 1) : "";
                connection = block.SelectSingleNode("Connection[" + (typeIds.IndexOf(sorted[i]) + 1) + "]");
                convertStringToDimensions(blockProp(connection, "prop[@id='Dimension']"), &w, &h, &d3);
                rfaParams += h > 0 ? "MC_B" + suffix + "=" + StaticUtils.DoubleToString(w) + ";MC_H" + suffix + "=" + StaticUtils.DoubleToString(h) + ";" :
                                     "MC_R" + suffix + "=" + StaticUtils.DoubleToString(w / 2) + ";";
            }

            gmText = blockProp(block, "gm_model");
            readQmd = CReadQmd.create();
            fixed (char* text = gmText)
            {
                if (CReadQmd.readText(readQmd, text))
                {
                    gmModel = CReadQmd.createGmModel(readQmd);
                }
            }
            NativeModule.delCReadQmd(readQmd);
            if (gmModel == null)
            {
                return null;
            }

            m_xmlParser.insertStringValue("RevitBlockID", blockId);
            ahuFamily = new CPluginAhuFamily(221, CQbase.categoryOf(null, 221), blockProp(block, "prop[@id='ProductKey']"), rfaParams.TrimEnd(';'),
                familyName, symbolName, gmModel, block, typeIds, m_xmlParser.navigator.OuterXml);
            try
            {
                foreach (CRevFamilyConnector rfaConnector in connectors)
                {
                    ahuFamily.addRfaConnector(rfaConnector);
                }
                familyBuilder = CFamilyBuilder.getFamilyBuilder(m_app, m_project, null, m_templateFolder, ahuFamily);
                projDocTr = new Transaction(m_project, "Create AHU family");
                projDocTr.Start();
                if (!familyBuilder.checkSymbolFromProject(ref symbol, m_project, ref projDocTr))
                {
                    return null;
                }
                if (symbol == null)
                {
                    if (familyBuilder.isFirstType && familyBuilder.familyDocument == null && !familyBuilder.createFamilyDocument())
                    {
                        return null;
                    }
                    if (!familyBuilder.addType() || !familyBuilder.add2DSymbol())
                    {
                        return null;
                    }
                    symbol = familyBuilder.loadToProject(m_project, ref projDocTr);
                    if (symbol == null)
                    {
                        return null;
                    }
                    CMagiProductData productData = new CMagiProductData(symbol.Family);
                    productData.XML = m_xmlParser.navigator.OuterXml;
                }
                projDocTr.Commit();
                return symbol;
            }
            finally
            {
                if (projDocTr != null && projDocTr.HasStarted())
                {
                    projDocTr.RollBack();
                }
                if (familyBuilder != null)
                {
                    familyBuilder.Dispose();
                }
                ahuFamily.Dispose();
            }
        }

        /// <summary>
        /// Text of the node xpath selects under nav, "" when there is none.
        /// </summary>
        private static string blockProp(XPathNavigator nav, string xpath)
        {
            XPathNavigator node = nav.SelectSingleNode(xpath);
            return node == null ? "" : node.Value;
        }

        /// <summary>
        /// The GM model as the text of an AHU block's gm_model.
        /// </summary>
        public static unsafe bool gmModelToString(CGmModel* gmModel, ref string gmModelString)
        {
            if (gmModel == null)
            {
                return false;
            }
            gmModelString = new string(CGmModel.toXml(gmModel));
            return true;
        }
    }
}
