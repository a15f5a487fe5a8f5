/*
 * Builds a gas device family whose gas connectors (type ids 501–520) are created on demand and
 * referenced through the XYZconnectorHolder family. The constructor enables connector position
 * parameters and on-demand creation. readProductQpdData then takes the pipe size from the CQbase,
 * and setRfaParams uses half of it as the default radius for missing connector parameters.
 * setConnectorParams gives each gas connector holder, flow and radius parameters whose names carry
 * a position suffix. skipConnector keeps every connector type.
 */
using System;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

using Welvidor;
using Welvidor.QmdLayer;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Utils;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
// Class represents the gas device family
public class CGasDeviceFamily : CProductFamily
{
    /// <summary>
    /// pipe size
    /// </summary>
    protected Double m_pipeSize;

    public unsafe CGasDeviceFamily(Int32     partClassId,
                                     Int32     rfaCategory,
                                     String    productId,
                                     String    rfaParams,
                                     String    familyName,
                                     String    symbolName,
                                     String    twoDFilename,
                                     CMcSymbolModel* mcs2Dsymbol,
                                     Int16     hostType)
        : base(partClassId,
                          rfaCategory,
                          productId,
                          rfaParams,
                          familyName,
                          symbolName,
                          twoDFilename,
                          mcs2Dsymbol,
                          hostType)
    {
        // If setting the options throws, the partly built object is disposed before the exception
        // is rethrown.
        try
        {
            // The pipe size stays 0 until readProductQpdData reads it, so a setRfaParams call made
            // before that passes a radius of 0.
            m_pipeSize = 0;

            options.connectorsHasPositionParams = true;
            options.connectorsOnDemandAdd = true;
            options.connectorsRotationCheck = false;
        }
        catch
        {
            Dispose(true);
            throw;
        }
    }


    /// <summary>
    /// Size for pipe
    /// </summary>
    public Double pipeSize
    {
        get
        {
            return m_pipeSize;
        }
    }


    /// <summary>
    /// Which views should the rfa-part be visible
    /// </summary>
    public override unsafe Int32 geometryVisibility
    {
        get
        {
            Int32 rtVal; // the return value

            // With neither a 2D file name nor a 2D symbol model the mask is 0xE03E; with either
            // one it is 0x803E.
            if (String.IsNullOrEmpty(m_twoDFilename) && m_mcs2Dsymbol == null)
            {
                rtVal = 0xE03E;
            }
            else
            {
                rtVal = 0x803E;
            }

            return rtVal;
        }
    }

    protected override unsafe Boolean readProductQpdData(CQbase* qb)
    {
        // Base data is read first; on failure this returns false and m_pipeSize keeps its previous
        // value.
        if (!base.readProductQpdData(qb)) return false;
        m_pipeSize = qbValue(qb, "pipeSize");
        return true;
    }

    public override unsafe void setRfaParams(CQbase* qb)
    {
        Double radius;
        // The radius is half the pipe size: a pipe size of 25 gives 12.5, which is handed to
        // addMissingRfaParams for connector ids 501–520.
        radius = m_pipeSize / 2;
        m_rfaParams = addMissingRfaParams(qb, m_rfaParams, 501, 520, radius);
    }


    public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
    {
        String orderNum = null;
        Int32 orderIndex;

        // Suffixes are used only when there are several connectors: a single connector gets names
        // like concLocR and MC_R, while three connectors get concLocR1, concLocR2 and concLocR3.
        if (m_rfaConnectors.Count > 1)
        {
            orderIndex = 1;
        }
        else
        {
            orderIndex = 0;
        }

        foreach (CRevFamilyConnector conn in m_rfaConnectors)
        {
            if (orderIndex == 0)
            {
                orderNum = "";
            }
            else
            {
                orderNum = Convert.ToString(orderIndex);
            }

            if ((501 <= conn.qmdTypeID) && (conn.qmdTypeID <= 520))
            {
                conn.pSystemType = PipeSystemType.Igas; // MC_A_GAS_SUPPLY
                conn.mepDiscipline = CMepDiscipline.Piping;
                conn.creationMethod = CConnectorCreationMethod.CreateConnectorOnDemand;
                conn.holderParamsAdd("concLocR", "concLocR" + orderNum, ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, false);
                conn.holderParamsAdd("concLocTheta", "concLocTheta" + orderNum, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                conn.holderParamsAdd("concLocPhi", "concLocPhi" + orderNum, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                conn.holderParamsAdd("concDirTheta", "concDirTheta" + orderNum, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                conn.holderParamsAdd("concDirPhi", "concDirPhi" + orderNum, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);

                // In a parametric family the connector radius is not mapped to MC_R; flow,
                // direction and configuration are set either way.
                if (!isParametric)
                {
                    conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS, "MC_R" + orderNum, ParameterType.PipeSize, BuiltInParameterGroup.PG_GENERAL, false);
                }
                conn.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                conn.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                conn.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                // Each gas connector names the same holder family and symbol; the concLoc and
                // concDir holder parameters above are created for it.
                conn.holderFamilyName = "XYZconnectorHolder";
                conn.holderSymbolName = "XYZconnectorHolder";
            }
            // The index advances for every connector, including those outside 501–520, so the
            // suffix follows list position rather than the count of gas connectors.
            orderIndex++;
        }
    }
    

    // skips a connector
    public override Boolean skipConnector(Int32 qmdConnectorTypeId)
    {
        // Every connector type id is kept.
        return false;
    }
}

}
