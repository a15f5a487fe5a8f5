using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace Welvidor.RevitCommonUtils
{
/// <summary>
/// The AHU block a plugin AHU family is made of: a Block of an AHU XML (CAhuFamilyCreator), or the selected product
/// of the product data written as a one-block AHU XML. The whole XML, //RevitBlockID naming the block, goes into the
/// family's product data, where CAhuFamilyCreator.getConnectorData reads it back.
/// </summary>
public partial class CPluginAhuFamily
{
    /// <summary>
    /// The AHU XML with //RevitBlockID
    /// </summary>
    protected String m_xml;

    public CPluginAhuFamily()
    {
    }

    /// <summary>
    /// Family of the block xmlBlock (of the AHU XML xml), static geometry gmModel (owned from now on), connectors of the
    /// type ids connectorTypeIds given in the order of the block's connections
    /// </summary>
    public unsafe CPluginAhuFamily(Int32 partClassId, Int32 rfaCategory, String productId, String rfaParams, String familyName, String symbolName,
        CGmModel* gmModel, XPathNavigator xmlBlock, List<Int32> connectorTypeIds, String xml)
        : base(partClassId, rfaCategory, productId, rfaParams, familyName, symbolName, "", null, 0)
    {
        m_gmModel = gmModel;
        m_familyGeometryType = 1;
        m_familyId = productId;
        m_initOk = true;
        setBlock(xmlBlock, connectorTypeIds, xml);
    }

    /// <summary>
    /// The selected product as a block: its connectors (supply 221-229, outdoor 231-239, extract 241-249, exhaust
    /// 251-259) with their sizes, places and flows, and its static geometry; sizes of the connectors the product's
    /// rfa params do not give are added to them.
    /// </summary>
    private unsafe Boolean readBlock(CQbase* qb)
    {
        CAHUData unit = new CAHUData();
        List<Int32> typeIds = new List<Int32>();
        String path = StaticUtils.getTempFileName();
        String[] systems = { "supply", "outdoor", "extract", "exhaust" };

        unit.blockId = m_productId;
        unit.qpdClass = new String(CQbase.partClassName(qb));
        unit.productId = m_productId;
        unit.productCode = new String(CQbase.productCode(qb));
        unit.description = new String(CQbase.description(qb));
        unit.gmModel = m_gmModel;
        for (Int32 i = 0; i < CQbase.connectorCount(qb); i++)
        {
            CQpdConnector* c = CQbase.connector(qb, i);
            if (c->typeId < 221 || c->typeId > 259)
            {
                continue;
            }
            CAHUConnectionData connection = new CAHUConnectionData();
            connection.connectionId = Convert.ToString(c->typeId);
            connection.systemType = systems[(c->typeId - 221) / 10];
            connection.dimension_mm = c->shape == 0 ? CAhuFamilyCreator.convertDimensionsToString(c->diameter, 0) :
                                                      CAhuFamilyCreator.convertDimensionsToString(c->width, c->height);
            connection.position_mm = vectorString(c->position);
            connection.direction = vectorString(c->direction);
            connection.normal = vectorString(c->normal);
            unit.ductConnections.Add(connection);
            typeIds.Add(c->typeId);
        }
        if (m_rfaParams == "")
        {
            m_rfaParams = addMissingRfaParams(qb, m_rfaParams, 201, 259, 0.0, 0.0, 0.0);
        }

        using (CXmlParser parser = new CXmlParser())
        {
            if (!CAhuFamilyCreator.createUnitXmlFile(path, "AHU", new List<CAHUData> { unit }) || !parser.openXmlForRead(path))
            {
                return false;
            }
            StaticUtils.deleteDiskFile(path);
            parser.insertStringValue("RevitBlockID", unit.blockId);
            setBlock(parser.navigatorToElement("//Block"), typeIds, parser.navigator.OuterXml);
        }
        return true;
    }

    private static unsafe String vectorString(double* v)
    {
        return StaticUtils.DoubleToString(v[0]) + "," + StaticUtils.DoubleToString(v[1]) + "," + StaticUtils.DoubleToString(v[2]);
    }

    /// <summary>
    /// The block and the names of its connectors by type id: the system ("Supply"), numbered ("Supply 1", "Supply 2")
    /// when the block has several connections of it, as addFamilyParams names their parameters.
    /// </summary>
    private void setBlock(XPathNavigator xmlBlock, List<Int32> connectorTypeIds, String xml)
    {
        XPathNavigator connection = xmlBlock.CreateNavigator();
        Dictionary<String, Int32> count = new Dictionary<String, Int32>();
        Int32 index = 0;

        m_xmlBlock = xmlBlock;
        m_xml = xml;
        m_connectorParamNames = new Dictionary<Int32, String>();
        if (connection.MoveToChild("Connection", ""))
        {
            do
            {
                String system = connection.GetAttribute("system", "").ToLower();
                String name = system.Length > 0 ? Char.ToUpper(system[0]) + system.Substring(1) : system;
                count[system] = count.ContainsKey(system) ? count[system] + 1 : 1;
                if (CAhuFamilyCreator.severalConnectionsOfSameType(connection, system))
                {
                    name = name + " " + count[system];
                }
                if (index < connectorTypeIds.Count)
                {
                    m_connectorParamNames[connectorTypeIds[index]] = name;
                }
                index++;
            }
            while (connection.MoveToNext("Connection", ""));
        }
    }

    /// <summary>
    /// The AHU XML also goes on the family (CAhuFamilyCreator.getConnectorData reads it there).
    /// </summary>
    protected override void setMagiProductData(ref CMagiProductData magiData)
    {
        base.setMagiProductData(ref magiData);
        magiData.XML = m_xml;
        new CMagiProductData(magiData.family).XML = m_xml;
    }
}
}
