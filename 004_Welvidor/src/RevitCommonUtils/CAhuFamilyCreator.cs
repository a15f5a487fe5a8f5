/*
 * Builds Revit families from the Block elements of an XML file, and reads connection data back out
 * of XML stored on the families that get placed. CreateFamilies walks the Block elements in
 * document order and turns each one into a FamilySymbol through createFamilyFromBlock. Once at
 * least one family exists, it sets a parameter on the project information element. The static
 * helpers work on both sides of that XML. createUnitXmlFile writes Block, prop and Connection
 * elements from CAHUData, and getConnector and getConnectorData later match a Revit connector to a
 * Connection by its position in millimetres. The instance owns one CXmlParser, which is released
 * through Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Welvidor.RevitAPI.Document;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.RevitCommonUtils {
    public partial class CAhuFamilyCreator : IDisposable
    {
        private Autodesk.Revit.ApplicationServices.Application m_app;
        private Autodesk.Revit.DB.Document m_project;
        private string m_templateFolder;
        private string m_xmlFilePath;

        /// <summary>
        /// Parser created in the constructor and used by CreateFamilies to open m_xmlFilePath. This
        /// instance owns it and disposes it in Dispose(bool).
        /// </summary>
        CXmlParser m_xmlParser;        
        
        #region constructors
        /// <summary>
        /// Only stores the arguments and creates the parser. No file is opened until CreateFamilies
        /// runs.
        /// </summary>
        public CAhuFamilyCreator(Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document project,
                string templateFolder, string xmlFilePath)
        {
            m_app = application;
            m_project = project;
            m_templateFolder = templateFolder;
            m_xmlFilePath = xmlFilePath;
            m_xmlParser = new CXmlParser();
        }
        #endregion    

        /// <summary>
        /// Returns the families built from the XML file in Block order. It returns an empty list
        /// when the file can't be opened or when any single block fails to produce a family.
        /// </summary>
        public List<FamilySymbol> CreateFamilies()
        {
            List<FamilySymbol> createdFamilies = null;
            XPathNavigator navigator = null;
            FamilySymbol createdFamily = null;
            string familyName;

            CParameterManager paramManager = null;
            CSharedParameter paramCreated = null;
            Transaction trans = null;

            createdFamilies = new List<FamilySymbol>();

            // If the file can't be opened, the parser's error text is shown in a message box and
            // the empty list is returned.
            if (!m_xmlParser.openXmlFileForWrite(m_xmlFilePath))
            {
                MessageBox.Show(m_xmlParser.errorDesc(), "XML error:", MessageBoxButtons.OK);
                return createdFamilies;
            }

            familyName = "";
            // createdFamilyIndex is passed by ref, so the family number settled for one block
            // carries over to the blocks after it. blockIndex counts blocks starting from 1.
            int createdFamilyIndex = 1;
            int blockIndex = 1;
            // Positions on the first Block anywhere in the document. Later blocks are reached only
            // as following siblings named Block.
            navigator = m_xmlParser.navigatorToElement("//Block");
            do
            {
                // A Block without an id attribute yields an empty string here, not null.
                familyName = navigator.GetAttribute("id", "");
                createdFamily = createFamilyFromBlock(familyName, blockIndex, ref createdFamilyIndex);
                // One failed block clears everything collected so far, so the caller gets either
                // all the families or none.
                if (null == createdFamily)
                {
                    createdFamilies.Clear();
                    return createdFamilies;
                }

                createdFamilies.Add(createdFamily);
                blockIndex++;
            }
            while (navigator.MoveToNext("Block", ""));

            if (createdFamilies.Count > 0)
            {
                using (paramManager = new CParameterManager(m_project))
                {
                    // Looks up the ParamsCreated shared parameter on the project information
                    // element.
                    paramCreated = paramManager.parameter(CSharedParamId.ParamsCreated, m_project.ProjectInformation);
                    // bindingExists is true when the element already has the parameter. In that
                    // case nothing is written and the families are returned as they are.
                    if(paramCreated.bindingExists)
                    {
                        return createdFamilies;
                    }

                    // The project document can only be changed inside a started transaction, so
                    // the empty value is written between Start and Commit.
                    trans = new Transaction(m_project, "Set project parameters");
                    using (trans)
                    {
                        trans.Start();
                        paramCreated.set("");
                        trans.Commit();
                    }
                }                
            }

            return createdFamilies;
        }       

        /// <summary>
        /// Counts the sibling Connection elements at the level of connection whose system
        /// attribute, lower-cased, equals systemType. It reports true only for two or more.
        /// </summary>
        public static bool severalConnectionsOfSameType(XPathNavigator connection, string systemType)
        {
            XPathNavigator currElement = null;
            int systemTypeCounter = 0;
            string strSystemType = null;

            // A copy of the navigator is moved, so the caller's navigator keeps its position.
            currElement = connection.CreateNavigator();
            // MoveToFirst goes to the first sibling, so the count also covers siblings that come
            // before connection.
            currElement.MoveToFirst();
            do
            {
                if (currElement.LocalName == "Connection")
                {
                    strSystemType = currElement.GetAttribute("system", "");
        
                    // Only the attribute is lower-cased, so systemType must be passed in lower
                    // case to match.
                    if (strSystemType.ToLower().Equals(systemType))
                    {
                        systemTypeCounter = systemTypeCounter + 1;
                    }
                }
            }
            while (currElement.MoveToNext());
            if (systemTypeCounter > 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first connector of familyInstance whose origin, in the family's local frame
        /// and converted to millimetres, lies within 10 mm of location. Returns null if no
        /// connector does.
        /// </summary>
        public static Connector getConnector (FamilyInstance familyInstance, XYZ location)
        {
            XYZ currConnectorLocation;
            IEnumerator currConnectorEnumerator = null;
            Connector currConnector = null;

            currConnectorEnumerator = familyInstance.MEPModel.ConnectorManager.Connectors.GetEnumerator();
            try
            {
                while (currConnectorEnumerator.MoveNext())
                {
                    currConnector = (Connector)currConnectorEnumerator.Current;
                    // The inverse instance transform maps the connector origin from project
                    // coordinates back to the family's own frame. The result then doesn't depend
                    // on where or how the instance is placed.
                    Transform instanceTransform = familyInstance.GetTransform().Inverse;
                    currConnectorLocation = instanceTransform.OfPoint(currConnector.Origin);
                    // Revit stores lengths in feet, and multiplying by 304.8 gives millimetres;
                    // for example, 0.5 ft becomes 152.4 mm.
                    XYZ connectorLocation = new XYZ(
                        currConnectorLocation.X*304.8,
                        currConnectorLocation.Y*304.8,
                        currConnectorLocation.Z*304.8
                        );
                    if (location.DistanceTo(connectorLocation) < 10)
                    {
                        return currConnector;
                    }
                }
            }
            finally
            {
                // The enumerator is disposed if it implements IDisposable, including when a match
                // returns early from inside the loop.
                IDisposable disposableEnumerator = currConnectorEnumerator as IDisposable;
                if (disposableEnumerator != null)
                {
                    disposableEnumerator.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the ref outputs from the XML held on the connector's family. It finds the Block
        /// named by RevitBlockID, then the Connection whose Position prop lies within 10 mm of the
        /// connector. It returns false, with the outputs untouched, when there is no XML, no block
        /// id, no Connection or no matching position.
        /// </summary>
        public static bool getConnectorData (Connector connector, ref string soundData, ref double airFlow, ref double pressureRise, ref int systemType)
        {
            FamilyInstance familyInstance = null;
            XYZ newLocation;
            CMagiProductData mgiData = null;
            string xmlData;
            StringReader reader = null;
            CXmlParser currParser = null;
            string blockId = null, connectionType = null;
            XPathNavigator xpathNav = null;
            XPathNavigator internalXPathNav = null;
            bool foundConnector = false;
            double localAirFlow, localPressureRise;
            string localSoundData;
            XPathNavigator dataXPathAirFlow;

            // The owner is cast directly, so a connector owned by anything other than a
            // FamilyInstance throws here.
            familyInstance = (FamilyInstance)(connector.Owner);
            Transform instanceTransform = familyInstance.GetTransform().Inverse;
            newLocation = instanceTransform.OfPoint(connector.Origin);
            XYZ locationMm = new XYZ(
                newLocation.X*304.8,
                newLocation.Y*304.8,
                newLocation.Z*304.8
                );
            // The XML text comes from the product data stored on the instance's family.
            mgiData = new CMagiProductData(familyInstance.Symbol.Family);
            xmlData = mgiData.XML;
            if (String.IsNullOrEmpty(xmlData))
            {
                return false;
            }
            reader = new StringReader(xmlData);
            using (currParser = new CXmlParser())
            {
                if (!currParser.openXmlForRead(reader))
                {
                    MessageBox.Show(currParser.errorDesc(), "XML error:", MessageBoxButtons.OK);
                    return false;
                }
                // Get unit blockId
                blockId = "";
                // RevitBlockID names the Block inside this XML that describes the placed family.
                if (!currParser.queryStringValue("//RevitBlockID", ref blockId))
                {
                    return false;
                }
                connectionType = "";
                xpathNav = currParser.navigatorToElement("//Block[@id='" + blockId + "']");
                // Get first connection
                if (xpathNav.MoveToChild("Connection", ""))
                {
                    // Flow, pressure and sound are reset for each Connection, so values from an
                    // earlier connection that didn't match never reach the result.
                    do
                    {
                        localAirFlow = 0;
                        localPressureRise = 0;
                        localSoundData = "";
                        // After the loop breaks, connectionType holds the system of the matching
                        // Connection.
                        connectionType = xpathNav.GetAttribute("system", "").ToLower();
                        internalXPathNav = xpathNav.CreateNavigator();
                        double tempValue;
                        if (internalXPathNav.MoveToChild("prop", ""))
                        {
                            do
                            {
                                if (internalXPathNav.GetAttribute("id", "").Equals("Position"))
                                {
                                    XYZ currPosition = new XYZ();
                                    // Position text is read as x, y and z in millimetres,
                                    // separated by commas or spaces.
                                    convertStringToXYZ(internalXPathNav.Value, ref currPosition);
                                    if (currPosition.DistanceTo(locationMm) < 10)
                                    {
                                        foundConnector = true;
                                    }
                                }
                                if (internalXPathNav.GetAttribute("id", "").Equals("SoundGeneration"))
                                {
                                    localSoundData = String.Copy(internalXPathNav.Value);
                                }
                                if (internalXPathNav.GetAttribute("id", "").Equals("AirFlow"))
                                {
                                    tempValue = StaticUtils.StringToDouble(internalXPathNav.Value);
                                    // Flow given in l/s is divided by 1000, so 250 l/s becomes
                                    // 0.25 (cubic metres per second). Values in any other unit are
                                    // kept as read.
                                    if (internalXPathNav.GetAttribute("units", "").Equals("l/s"))
                                    {
                                        tempValue = tempValue / 1000;
                                    }
                                    localAirFlow = tempValue;
                                }
                                if (internalXPathNav.GetAttribute("id", "").Equals("PressureDrop"))
                                {
                                    localPressureRise = StaticUtils.StringToDouble(internalXPathNav.Value);
                                }
                            }
                            while (internalXPathNav.MoveToNext("prop", ""));
                        }
                        // Breaking leaves xpathNav on the matching Connection, and the fallback
                        // below reads that Connection's system attribute.
                        if (foundConnector)
                        {
                            break;
                        }
                    }
                    while (xpathNav.MoveToNext("Connection", ""));
                }
                else
                {
                    // A Block with no Connection children fails the lookup.
                    return false;
                }
                if (!foundConnector)
                {
                    return false;
                }
                soundData = localSoundData;
                // Unknown system names map to 0.
                systemType = systemTypeStringToInt(connectionType);
                // When the Connection carries neither flow nor pressure, block-level values are
                // used instead. Supply and outdoor connections read the Supply props, and every
                // other system reads the Extract ones.
                if (localAirFlow == 0 && localPressureRise == 0)
                {
                    airFlow = 0;
                    pressureRise = 0;
                    string connectorSystem;
                    connectorSystem = xpathNav.GetAttribute("system", "").ToLower();
                    if (connectorSystem.Equals("supply") || connectorSystem.Equals("outdoor"))
                    {
                        dataXPathAirFlow = currParser.navigator.SelectSingleNode("//Block[@id='" + blockId + "']" + "/prop[@id='SupplyAirFlow']");
                        // A missing prop gives 0. ValueAsDouble parses with XML number rules,
                        // whereas the connection props above go through
                        // StaticUtils.StringToDouble.
                        airFlow = dataXPathAirFlow != null ? dataXPathAirFlow.ValueAsDouble : 0;
                        if (dataXPathAirFlow != null && dataXPathAirFlow.GetAttribute("units", "").Equals("l/s"))
                        {
                            airFlow = airFlow / 1000;
                        }
                        // The PressureRise prop is tried first, and PressureDrop is queried only
                        // when PressureRise can't be read.
                        if (!currParser.queryDoubleValue("//Block[@id='" + blockId + "']" + "/prop[@id='SupplyPressureRise']", ref pressureRise))
                        {
                            currParser.queryDoubleValue("//Block[@id='" + blockId + "']" + "/prop[@id='SupplyPressureDrop']", ref pressureRise);
                        
                        }
                    }
                    else
                    {
                        dataXPathAirFlow = currParser.navigator.SelectSingleNode("//Block[@id='" + blockId + "']" + "/prop[@id='ExtractAirFlow']");
                        airFlow = dataXPathAirFlow != null ? dataXPathAirFlow.ValueAsDouble : 0;
                        if (dataXPathAirFlow != null && dataXPathAirFlow.GetAttribute("units", "").Equals("l/s"))
                        {
                            airFlow = airFlow / 1000;
                        }
                        if (!currParser.queryDoubleValue("//Block[@id='" + blockId + "']" + "/prop[@id='ExtractPressureRise']", ref pressureRise))
                        {
                            currParser.queryDoubleValue("//Block[@id='" + blockId + "']" + "/prop[@id='ExtractPressureDrop']", ref pressureRise);
                        
                        }
                    }
                
                }
                else
                {
                    // A connection with its own values uses both flow and pressure as read, even
                    // if one of them is 0.
                    airFlow = localAirFlow;
                    pressureRise = localPressureRise;
                }

                return true;
            }
        }

        /// <summary>
        /// Parses up to three numbers separated by spaces or commas into point, so "100,250" gives
        /// (100, 250, 0). Missing values stay 0 and values past the third are ignored. Null or
        /// empty input returns false and leaves point unchanged.
        /// </summary>
        public static bool convertStringToXYZ(string strPoint, ref XYZ point)
        {
            double x = 0, y = 0, z;
            string[] values = null;
            char[] ch = null;

            if (String.IsNullOrEmpty(strPoint))
            {
                return false;
            }

            z = 0;
            ch = new char[2];
            ch[0] = ' ';    // Extra spaces causes problem if not zero. .StringToDouble can't handle extra spaces
            ch[1] = ',';
            values = strPoint.Split(ch);
            for (int i = 0; i < values.Length; i++)
            {
                if (i == 0)
                {
                    x = StaticUtils.StringToDouble(values[i]);
                }
                else if (i == 1)
                {
                    y = StaticUtils.StringToDouble(values[i]);
                }
                else if (i == 2)
                {
                    z = StaticUtils.StringToDouble(values[i]);
                }
            }
            point = new XYZ(x, y, z);
            return true;
        }

        /// <summary>
        /// Formats two dimensions as "d1,d2,0", the comma layout that convertStringToXYZ and
        /// convertStringToDimensions read back.
        /// </summary>
        public static string convertDimensionsToString(double dimension1, double dimension2)
        {
            string strPoint = StaticUtils.DoubleToString(dimension1) + ",";
            strPoint += StaticUtils.DoubleToString(dimension2) + ",0";
            return strPoint;
        }

        /// <summary>
        /// Case-insensitive lookup of the four system names to the codes 51 to 54. Any other name
        /// gives 0, and a null name throws on ToLower.
        /// </summary>
        public static int systemTypeStringToInt(string systemTypeString)
        {
            switch (systemTypeString.ToLower())
            {
                case "supply":
                    return 51;
                case "extract":
                    return 52;
                case "outdoor":
                    return 53;
                case "exhaust":
                    return 54;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Writes one Block per unit into a new XML document and saves it to xmlFilePath. It
        /// returns false without saving as soon as a unit's gm model can't be turned into a string;
        /// otherwise it returns whatever saveXmlFile returns.
        /// </summary>
        public static unsafe bool createUnitXmlFile(string xmlFilePath, string appName, List<CAHUData> units)
        {
            CXmlParser currParser = null;
            XmlWriter writer = null;
            string itemElement,
                itemProp,
                itemConnection;
            string gmModelString;
            bool success;

            itemElement = "Block";
            itemProp = "prop";
            itemConnection = "Connection";

            using (currParser = new CXmlParser())
            {
                currParser.createXmlFile(appName);
                foreach (CAHUData currUnit in units)
                {
                    // A new writer is appended at the parser's navigator for each unit and closed
                    // after that unit's Block. Closing it commits the Block before the next unit
                    // is written.
                    writer = currParser.navigator.AppendChild();
                    writer.WriteStartElement(itemElement);
                    writer.WriteAttributeString("id", currUnit.blockId);

                    writer.WriteStartElement(itemProp);
                    writer.WriteAttributeString("id", "QPDClass");
                    writer.WriteString(currUnit.qpdClass);
                    writer.WriteEndElement();

                    writer.WriteStartElement(itemProp);
                    writer.WriteAttributeString("id", "ProductKey");
                    writer.WriteString(currUnit.productId);
                    writer.WriteEndElement();

                    writer.WriteStartElement(itemProp);
                    writer.WriteAttributeString("id", "ProductCode");
                    writer.WriteString(currUnit.productCode);
                    writer.WriteEndElement();

                    writer.WriteStartElement(itemProp);
                    writer.WriteAttributeString("id", "Description");
                    writer.WriteAttributeString("info", "Unit description");
                    writer.WriteString(currUnit.description);
                    writer.WriteEndElement();

                    // Only units of class AFA get the sound and heat exchanger props. Only their
                    // connections get the AirFlow, PressureDrop and sound props that
                    // getConnectorData reads back.
                    if (currUnit.qpdClass == "AFA")
                    {
                        writer.WriteStartElement(itemProp);
                        writer.WriteAttributeString("id", "SoundSurrounding");
                        writer.WriteAttributeString("info", "Sound surrounding");
                        writer.WriteAttributeString("units", "dB");
                        writer.WriteString(currUnit.soundSurrounding);
                        writer.WriteEndElement();

                        writer.WriteStartElement(itemProp);
                        writer.WriteAttributeString("id", "HexType");
                        writer.WriteAttributeString("info", "Heat exchanger type");
                        writer.WriteString(currUnit.hexType);
                        writer.WriteEndElement();
                    }
                    
                    foreach (CAHUConnectionData currConnection in currUnit.ductConnections)
                    {
                        writer.WriteStartElement(itemConnection);
                        writer.WriteAttributeString("id", currConnection.connectionId);
                        writer.WriteAttributeString("type", "duct");
                        // getConnectorData and severalConnectionsOfSameType match on this system
                        // attribute.
                        writer.WriteAttributeString("system", currConnection.systemType);
                        writer.WriteAttributeString("info", currConnection.systemType);

                        writer.WriteStartElement(itemProp);
                        writer.WriteAttributeString("id", "Dimension");
                        writer.WriteAttributeString("info", "Connection size");
                        writer.WriteAttributeString("units", "mm");
                        writer.WriteString(currConnection.dimension_mm);
                        writer.WriteEndElement();

                        writer.WriteStartElement(itemProp);
                        // Position is the millimetre point that getConnector and getConnectorData
                        // compare against, with a 10 mm tolerance.
                        writer.WriteAttributeString("id", "Position");
                        writer.WriteString(currConnection.position_mm);
                        writer.WriteEndElement();

                        writer.WriteStartElement(itemProp);
                        writer.WriteAttributeString("id", "Direction");
                        writer.WriteString(currConnection.direction);
                        writer.WriteEndElement();

                        writer.WriteStartElement(itemProp);
                        writer.WriteAttributeString("id", "Normal");
                        writer.WriteString(currConnection.normal);
                        writer.WriteEndElement();

                        if (currUnit.qpdClass == "AFA")
                        {
                            writer.WriteStartElement(itemProp);
                            writer.WriteAttributeString("id", "AirFlow");
                            writer.WriteAttributeString("info", "Air flow");
                            // Writes flow in l/s, the unit that getConnectorData divides by 1000
                            // when reading it back.
                            writer.WriteAttributeString("units", "l/s");
                            writer.WriteString(currConnection.flow_ls);
                            writer.WriteEndElement();

                            writer.WriteStartElement(itemProp);
                            writer.WriteAttributeString("id", "PressureDrop");
                            writer.WriteAttributeString("info", "Pressure drop");
                            writer.WriteAttributeString("units", "Pa");
                            writer.WriteString(currConnection.pressureDrop_pa);
                            writer.WriteEndElement();

                            writer.WriteStartElement(itemProp);
                            writer.WriteAttributeString("id", "SoundGeneration");
                            writer.WriteAttributeString("info", "Sound generation");
                            writer.WriteAttributeString("units", "dB");
                            writer.WriteString(currConnection.soundGeneration);
                            writer.WriteEndElement();

                            writer.WriteStartElement(itemProp);
                            writer.WriteAttributeString("id", "SoundAttenuation");
                            writer.WriteAttributeString("info", "Sound attenuation");
                            writer.WriteAttributeString("units", "dB");
                            writer.WriteString(currConnection.soundAttenuation);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();       // End Connection
                    }

                    gmModelString = "";
                    // A failure here stops the whole export, and no file is saved for any unit.
                    if (!gmModelToString(currUnit.gmModel, ref gmModelString))
                    {
                        return false;
                    }
                    writer.WriteStartElement("gm_model");
                    // nNodes holds the value Module1.gik returns for the unit's gm model, written
                    // ahead of the model text.
                    writer.WriteAttributeString("nNodes", Convert.ToString( Module1.gik(currUnit.gmModel)));
                    writer.WriteString(gmModelString);
                    writer.WriteEndElement();

                    writer.WriteEndElement();       // End Block
                    writer.Flush();
                    writer.Close();
                }

                success = currParser.saveXmlFile(xmlFilePath);
            }

            return success;
        }

        /// <summary>
        /// Rewrites a list of dimensions separated by commas or spaces as "AxB". A second value of
        /// exactly "0" is dropped, and parts after the second are ignored. For example, "500,300,0"
        /// becomes "500x300" and "250,0" becomes "250". Null or empty input returns false and
        /// leaves dimensions unchanged.
        /// </summary>
        public static bool fixDimensionString(Autodesk.Revit.ApplicationServices.Application app, ref string dimensions)
        {
            string[] values = null;
            char[] ch = null;

            if (String.IsNullOrEmpty(dimensions))
            {
                return false;
            }

            ch = new char[2];
            ch[0] = ' ';    // Extra spaces causes problem if not zero. .StringToDouble can't handle extra spaces
            ch[1] = ',';
            values = dimensions.Split(ch);
            for (int i = 0; i < values.Length; i++)
            {
                if (i == 0)
                {
                    dimensions = values[i];
                }
                else if (i == 1)
                {
                    if (values[i] != "0")
                    {
                        dimensions = dimensions + "x" + values[i];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Names take the form productCode_FF-BB with two-digit family and block indices. For
        /// example, code "AB" with family 3 and block 2 gives "AB_03-02" before illegal characters
        /// are removed.
        /// </summary>
        private void getFamilyName(ref string familyName, string productCode, int blockIndex, ref int familyIndex)
        {
            Family existingFamily = null;
            
            // Blocks after the first take familyIndex as it stands, without checking for an
            // existing family of that name.
            if (blockIndex > 1)
            {
                familyName = productCode + "_" + familyIndex.ToString("00") + "-" + blockIndex.ToString("00");
                StaticUtils.RemoveIllegalRfaCharacters(ref familyName);
            }
            else
            {
                // For the first block, familyIndex is raised until no family in the project has
                // the resulting name. The caller sees the new value through the ref parameter.
                do
                {
                    familyName = productCode + "_" + familyIndex.ToString("00") + "-" + blockIndex.ToString("00");
                    StaticUtils.RemoveIllegalRfaCharacters(ref familyName);
                    existingFamily = CElementIter.findFamily(m_project, familyName);
                    if (existingFamily != null)
                    {
                        familyIndex = familyIndex + 1;
                    }
                }
                while (existingFamily != null);
            }
        }

        /// <summary>
        /// Hands out the lowest id in the system's range that isn't yet in usedConnectionIDs, and
        /// records it there. The ranges are supply 221-229, outdoor 231-239, extract 241-249 and
        /// exhaust 251-259. If 221 and 222 are already used, a supply connection gets 223.
        /// </summary>
        private short nextFreeConnectionID(ref List<short> usedConnectionIDs, string connectionType, string connectionSystem)
        {
            short connectionIdMin;
            short connectionIdMax;
            short currConnectionId;

            if (connectionType.ToLower().Equals("duct"))
            {
                connectionIdMin = 0;
                // For a duct of any other system the range stays 0 to 0, so 0 is returned and, the
                // first time, also added to the list.
                connectionIdMax = 0;
                if (connectionSystem.ToLower().Equals("supply"))
                {
                    connectionIdMin = 221;
                    connectionIdMax = 229;
                }
                else if (connectionSystem.ToLower().Equals("outdoor"))
                {
                    connectionIdMin = 231;
                    connectionIdMax = 239;
                }
                else if (connectionSystem.ToLower().Equals("extract"))
                {
                    connectionIdMin = 241;
                    connectionIdMax = 249;
                }
                else if (connectionSystem.ToLower().Equals("exhaust"))
                {
                    connectionIdMin = 251;
                    connectionIdMax = 259;
                }

                for (currConnectionId = connectionIdMin; currConnectionId <= connectionIdMax; currConnectionId = (short)(currConnectionId + 1))
                {
                    if (!usedConnectionIDs.Contains(currConnectionId))
                    {
                        usedConnectionIDs.Add(currConnectionId);
                        return currConnectionId;
                    }
                }
            }
            
            // Non-duct connections and full ranges both return 0.
            return 0;
        }
        
        /// <summary>
        /// Parses like convertStringToXYZ, but writes into three doubles supplied by the caller
        /// through pointers. All three are zeroed first, so missing values read as 0. Null or empty
        /// input returns false without touching them.
        /// </summary>
        private unsafe bool convertStringToDimensions(string strDimensions, double* dimension1, double* dimension2, double* dimension3)
        {
            string[] values = null;
            char[] ch = null;

            if (String.IsNullOrEmpty(strDimensions))
            {
                return false;
            }

            *dimension1 = 0;
            *dimension2 = 0;
            *dimension3 = 0;
            ch = new char[2];
            ch[0] = ' ';    // Extra spaces causes problem if not zero. .StringToDouble can't handle extra spaces
            ch[1] = ',';
            values = strDimensions.Split(ch);
            for (int i = 0; i < values.Length; i++)
            {
                if (i == 0)
                {
                    *dimension1 = StaticUtils.StringToDouble(values[i]);
                }
                else if (i == 1)
                {
                    *dimension2 = StaticUtils.StringToDouble(values[i]);
                }
                else if (i == 2)
                {
                    *dimension3 = StaticUtils.StringToDouble(values[i]);
                }
            }
            return true;
        }

        #region IDisposable 

        /// <summary>
        /// Only the parser is released, and only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.m_xmlParser != null)
                {
                    IDisposable d = this.m_xmlParser as IDisposable;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion




    }
}
