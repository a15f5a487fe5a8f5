/*
 * Builds an air handling unit family, or a family for one of its components, from product data and
 * an XML planning block. init reads the product data and then the block. setConnectorParams uses
 * the connector name table, the family category and the MC_R, MC_B and MC_H entries in m_rfaParams
 * to give each duct connector a description, system type, flow direction and profile.
 * addFamilyParams walks the XML block inside a family document and turns each element's info
 * attribute and value into a general family parameter, prefixing parameters that follow a
 * Connection element with that connection's name. Airflow and pressure are converted to Revit
 * internal units, and everything else becomes text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

using Welvidor;
using Welvidor.QmdLayer;
using Welvidor.RevitCommonUtils;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
/// <summary>
/// Class represents family of air handling unit
/// </summary>
public partial class CPluginAhuFamily : CProductFamily
{
    /// <summary>
    /// XML definition for dynamic planning block
    /// </summary>
    protected XPathNavigator m_xmlBlock;

    /// <summary>
    /// Names for connector params
    /// </summary>
    protected Dictionary<Int32, String> m_connectorParamNames;

    // Gets the family template to user
    public override String familyTemplate
    {
        get
        {
            // Category 220 selects the full unit template; any other category uses the component
            // template.
            return m_rfaCategory == 220 ? "\\Ahu.rfa" :
                                          "\\Ahu_component.rfa";
        }
    }


      
    /// <summary>
    /// GM model linkage
    /// </summary>
    public unsafe CGmModel* gmModel
    {
        get
        {
            return m_gmModel;
        }
    }
      

    /// <summary>
    /// XML definition for dynamic planning block
    /// </summary>
    public XPathNavigator xmlBlock
    {
        get
        {
            return m_xmlBlock;
        }
    }
 
      
    /// <summary>
    /// Names for connector params
    /// </summary>
    public Dictionary<Int32, String> connectorParamNames
    {
        get
        {
            return m_connectorParamNames;
        }
    }


    /// <summary>
    /// The &amp;&amp; short-circuits: when the product data cannot be initialised, the block is not
    /// read and false is returned.
    /// </summary>
    public override unsafe Boolean init(CQbase* qb)
    {
        // the product data and its block: what setConnectorParams and addFamilyParams read
        return initQpdData(qb) && readBlock(qb);
    }



    public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
    {
        String orderNum = null;
        Int32 indx;
        String paramName = null;
        
        // Does the ahu have more than one connector
        if (m_rfaConnectors.Count > 1)
        {
            indx = 1;
        }
        else
        {
            indx = 0;
        }

        foreach (CRevFamilyConnector conn in m_rfaConnectors)
        {
            // A single connector uses unsuffixed keys such as MC_R; with several connectors the
            // first uses MC_R1, the second MC_R2, and so on, because indx advances for every
            // connector.
            if (indx == 0)
            {
                orderNum = "";
            }
            else
            {
                orderNum = Convert.ToString(indx);
            }

            paramName = "";
            // 221-229 Supply Air
            // 231-239 Outdoor Air
            // 241-249 Extract Air
            // 251-259 Exhaust Air
            if (m_connectorParamNames.TryGetValue(conn.qmdTypeID, out paramName))
            {
                // Only connectors whose type id is a key in m_connectorParamNames get a
                // description; the others are left without one.
                conn.connectorParamsAdd(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, new CRevParamValue(paramName));
            }


            conn.mepDiscipline = CMepDiscipline.Mechanical;

            // In a category-220 family only ids in the four listed ranges get a system type and
            // flow direction, so a connector with id 260 gets neither. Any other category gives
            // every connector Hvac with flow direction 0.
            if (m_rfaCategory == 220 /*RFA_CAT_AIRHANDLING_UNIT*/)
            {
                if (conn.qmdTypeID >= 221 && conn.qmdTypeID <= 229) // 221-229 Supply Air
                {
                    conn.dSystemType = DuctSystemType.SupplyAir;
                    conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                }
                else if (conn.qmdTypeID >= 231 && conn.qmdTypeID <= 239) // 231-239 Outdoor Air
                {
                    conn.dSystemType = DuctSystemType.SupplyAir;
                    conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                }
                else if (conn.qmdTypeID >= 241 && conn.qmdTypeID <= 249) // 241-249 Extract Air
                {
                    conn.dSystemType = DuctSystemType.ReturnAir;
                    conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                }
                else if (conn.qmdTypeID >= 251 && conn.qmdTypeID <= 259) // 251-259 Exhaust Air
                {
                    conn.dSystemType = DuctSystemType.ExhaustAir;
                    conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                }
            }
            else // 2 RFA_CAT_AIRHANDLING_UNIT_COMPONENT
            {
                conn.dSystemType = DuctSystemType.Hvac;
                conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(0));
            }
            

            // set up connector shape
            if (m_rfaParams.Contains("MC_R" + orderNum)) // Round
            {    // 0=round;  1=rect;  2=oval
                conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(0));
                
                if (!isParametric)
                {
                    // Dividing by 304.8, the number of millimetres in a foot, converts to Revit's
                    // internal feet, so an MC_R1 of 152.4 becomes a radius of 0.5.
                    conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS, new CRevParamValue(valueFromRfaParamString("MC_R" + orderNum) / 304.8));
                }
            }
            if (m_rfaParams.Contains("MC_B" + orderNum)) // Rect
            {   // 0=round;  1=rect;  2=oval
                conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(1));
                
                if (!isParametric)
                {
                    // A rectangular connector takes its width from MC_B and its height from MC_H,
                    // both with the same position suffix.
                    conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_WIDTH, new CRevParamValue(valueFromRfaParamString("MC_B" + orderNum) / 304.8)); // CI_WIDTH
                    conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_HEIGHT, new CRevParamValue(valueFromRfaParamString("MC_H" + orderNum) / 304.8)); // CI_HEIGHT
                }
            }

            // Whatever the profile, every connector gets flow configuration 0 and is always
            // created.
            conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(0));

            conn.creationMethod = CConnectorCreationMethod.AlwaysCreateConnector;
            indx++;
        }
    }


    /// <summary>
    /// Add custom (family) parameters
    /// </summary>
    public Boolean addFamilyParams(Document familyDocument)
    {
        // Stays true unless adding or setting a parameter throws; parameters added before such a
        // failure remain in the family.
        Boolean rtVal = true;

        String name, value, unit, connName, connSystem;
        Double valueMax;
        Boolean firstTurn;
        ParameterType paramType;
        FamilyParameter rtPar;
        FamilyManager famMan = null;
        Exception ex;

        connName = null;
        connSystem = null;


        Int32 numOfConnections;
        numOfConnections = 1;

        Int32 numOfOutdoorConnections;
        numOfOutdoorConnections = 1;

        Int32 numOfExhaustConnections;
        numOfExhaustConnections = 1;

        Int32 numOfExtractConnections;
        numOfExtractConnections = 1;

        Boolean isPreludio = false;

        XPathNavigator nav;

        String id = null;
        value = null;
        unit = null;
        name = null;

        rtPar = null;
        ex = null;
        
        famMan = familyDocument.FamilyManager;

        // Create a navigator to point to the _xmlBlock
        nav = m_xmlBlock.CreateNavigator();
        firstTurn = true;
        connName = null;
        
        numOfConnections = 1;
        numOfOutdoorConnections = 1;
        numOfExtractConnections = 1;
        numOfExhaustConnections = 1;

        isPreludio = false;

        // relNav moves to the next sibling element of the block root. When one exists it becomes
        // the end bound for MoveToFollowing, which keeps the walk inside the block; otherwise the
        // walk runs to the end of the document.
        XPathNavigator relNav = m_xmlBlock.CreateNavigator();
        bool hasNextElem = relNav.MoveToNext(XPathNodeType.Element);


        // firstTurn drives the loop: it turns false when no further element is found, or when a
        // Connection element is met after isPreludio was set.
        while (firstTurn == true)
        {
            if (hasNextElem)
                firstTurn = nav.MoveToFollowing(XPathNodeType.Element, relNav);
            else
                firstTurn = nav.MoveToFollowing(XPathNodeType.Element);
            
            id = nav.GetAttribute("id", "");

            // The QPDClass test runs on each step before the success check, and isPreludio is
            // never reset, so it affects only Connection elements reached after that element.
            if (id == "QPDClass" && nav.Value != "AFA")
                isPreludio = true;

            if (firstTurn)
            {
                name = nav.GetAttribute("info", "");
             
                // Elements whose info attribute is missing, empty or a single space produce no
                // parameter; GetAttribute returns an empty string for a missing attribute.
                if (name != String.Empty && name != " ")
                {
                    try
                    {
                        id = nav.GetAttribute("id", "");

                        paramType = ParameterType.Text; // Text
                        value = "";
                        valueMax = 0.0;
                        unit = "";

                        // For connectors: rename "Size 1" to "Supply Air 1",...
                        if (nav.LocalName == "Connection")
                        {
                            // A Connection element only records the name prefix; its value stays
                            // empty, so no parameter is created for the Connection itself.
                            connSystem = nav.GetAttribute("system", "").ToLower();

                            if (isPreludio)
                            {
                                // Once isPreludio is set, the first Connection ends the walk, so
                                // no connection-prefixed parameters are created.
                                firstTurn = false;
                            }
                            else if (connSystem.Equals("supply")) // set default values
                            {
                                // A number is appended only when the block holds several
                                // connections of the same system: two supply connections give
                                // Supply 1 and Supply 2, and a single one gives Supply.
                                if (CAhuFamilyCreator.severalConnectionsOfSameType(nav, connSystem))
                                    connName = "Supply " + numOfConnections;
                                else
                                    connName = "Supply";

                                numOfConnections++;
                            }
                            else if (connSystem.Equals("outdoor"))
                            {
                                if (CAhuFamilyCreator.severalConnectionsOfSameType(nav, connSystem))
                                    connName = "Outdoor " + numOfOutdoorConnections;
                                else
                                    connName = "Outdoor";

                                numOfOutdoorConnections++;
                            }
                            else if (connSystem.Equals("exhaust"))
                            {
                                if (CAhuFamilyCreator.severalConnectionsOfSameType(nav, connSystem))
                                    connName = "Exhaust " + numOfExhaustConnections;
                                else
                                    connName = "Exhaust";

                                numOfExhaustConnections++;
                            }
                            else
                            {
                                // Any system other than supply, outdoor or exhaust, including a
                                // missing attribute, is named Extract.
                                if (CAhuFamilyCreator.severalConnectionsOfSameType(nav, connSystem))
                                    connName = "Extract " + numOfExtractConnections;
                                else
                                    connName = "Extract";

                                numOfExtractConnections++;
                            }
                        }
                        else
                        {
                            // Elements after a Connection are prefixed with its name, so info Size
                            // under Supply 2 becomes Supply 2 Size; elements before any Connection
                            // keep their plain name.
                            if (connName != null)
                                name = connName + " " + name; // Name already contain default name for connector form xml
                            value = nav.Value;

                            // Ideally, the default name string should contain the unit text the same way as the default value string. But units are unknown at the time of qmdcal query prior
                            // to the CML execution. -> Post-process the Dimension string to contain the units regardless how they are defined in the template XML.
                            if (id == "Dimension")
                                CAhuFamilyCreator.fixDimensionString(familyDocument.Application, ref value);

                            // Set the params written in xml and match the units
                            unit = nav.GetAttribute("units", "");

                            // Airflow; match the known unit strings and convert to Revit-internal feet (= imperial unit)
                            if (unit == "l/s" || unit == "m³/s" || unit == "m3/s" || unit == "m³/h" || unit == "m3/h")
                            {
                                paramType = ParameterType.HVACAirflow;

                                // Airflow is converted to cubic feet per second: 0.0353 per l/s,
                                // 35.3147 per m³/s and 35.3147/3600 per m³/h. For example, 1000
                                // l/s becomes about 35.31.
                                if (unit == "l/s")
                                    valueMax = StaticUtils.StringToDouble(value) * 0.035314666721488;
                                else if (unit == "m³/s" || unit == "m3/s")
                                    valueMax = StaticUtils.StringToDouble(value) * 35.31466672148859;
                                else if (unit == "m³/h" || unit == "m3/h")
                                    valueMax = StaticUtils.StringToDouble(value) * 0.009809629644857;
                            }

                            // Pressure
                            else if (unit == "Pa")
                            {
                                paramType = ParameterType.HVACPressure;
                                // Pascals are multiplied by 0.3048 into Revit's internal pressure
                                // unit, so 100 Pa is stored as 30.48.
                                valueMax = StaticUtils.StringToDouble(value) * 0.3048;
                            }
                            else if (unit != string.Empty)
                            {
                                // Any other non-empty unit is appended to the text, so a value of
                                // 5 with unit kg becomes the text 5 kg.
                                value = value + " " + unit;
                            }
                        }


                        // An empty or single-space value adds nothing, which is how Connection
                        // elements and empty XML values are passed over.
                        if (value != String.Empty && value != " ")
                        {
                            // Remove illegal chars from name
                            StaticUtils.RemoveIllegalRevitCharacters(ref name);

                            // add new parameter
                            rtPar = famMan.AddParameter(name, BuiltInParameterGroup.PG_GENERAL, paramType, false);
                            
                            // Text parameters receive the string, while airflow and pressure
                            // parameters receive the converted number; nothing is set when
                            // AddParameter returns null.
                            if (rtPar != null)
                            {
                                // set parameter value
                                if (paramType == ParameterType.Text) // Text
                                {
                                    famMan.Set(rtPar, value);
                                }
                                else
                                {
                                    // airflow or pressure in Revit internal units
                                    famMan.Set(rtPar, valueMax);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The first failure is written to the Revit journal together with the
                        // parameter name, and the walk stops there.
                        ex = e;
                        familyDocument.Application.WriteJournalComment("CPluginAhuFamily/addFamilyParams, parameter name: " + name + "\n" + ex.ToString(), false);
                        rtVal = false;
                        break;
                    }
                }
            }
        }
        return rtVal;
    }
}

}
