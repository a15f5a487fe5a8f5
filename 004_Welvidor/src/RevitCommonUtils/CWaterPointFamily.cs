/*
 * Builds a water device point family on top of the sewer point family. Its connectors are fixed:
 * position parameters, on-demand creation and rotation checks are switched off, and
 * setConnectorParams adds nothing. The device type chooses the template, hot-and-cold for N2 and
 * cold otherwise, and adds two yes/no family parameters for types F, CC and CH. The default MC_R
 * radius is half the pipe size.
 */
using System;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

using Welvidor;
using Welvidor.QmdLayer;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Common;

namespace Welvidor.RevitCommonUtils
{
/// <summary>
/// Class represents the point family of sewer and water category
/// </summary>
public class CWaterPointFamily : CSewerPointFamily
{

    public unsafe CWaterPointFamily(Int32     partClassId,
                               Int32     rfaCategory,
                               string    productId,
                               string    rfaParams,
                               string    familyName,
                               string    symbolName,
                               string    twoDFilename,
                               CMcSymbolModel* mcs2Dsymbol)
        : base(partClassId,
                          rfaCategory,
                          productId,
                          rfaParams,
                          familyName,
                          symbolName,
                          twoDFilename,
                          mcs2Dsymbol)
    {
        try
        {
            // All three options are off, unlike the gas and pump families, so connectors get no
            // position parameters and are not added on demand.
            options.connectorsHasPositionParams = false;
            options.connectorsOnDemandAdd = false;
            options.connectorsRotationCheck = false;
        }
        catch
        {
            Dispose(true);
            throw;
        }
    }


    public override String familyTemplate
    {
        get
        {
            return m_deviceType == "N2" ? "\\Water_Device_Hot_Cold.rfa"
                                        : "\\Water_Device_Cold.rfa";
        }
    }


    public override Int32 geometryVisibility
    {
        get
        {
            return 0x803E;
        }
    }


    public override unsafe Boolean init(CQbase* qb)
    {
        Boolean rtVal = false;

        // Succeeds exactly when the base init succeeds; nothing else is initialised here.
        if (!base.init(qb))
        {
            rtVal = false;
        }
        else
        {
            rtVal = true;
        }

        return rtVal;
    }


    public override unsafe void setRfaParams(CQbase* qb)
    {
        Double radius;
        radius = m_pipeSize / 2;
        // The radius is added as text under the MC_R key, so a pipe size of 15 gives "7.5".
        m_rfaParams = addMissingRfaParams(m_rfaParams, "MC_R", radius.ToString());
    }



    /// <summary>
    /// No connector parameters are set; connectors keep whatever the base setup gave them.
    /// </summary>
    public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
    {
    }


    public override unsafe void addFamilyParams(CQbase* qb)
    {
        BuiltInCategory builtInCat;
        CFamilyParamDef pDef = null;

        builtInCat = builtInCategory;

        // Only device types F, CC and CH get the Firehydrant and ConstantFlow yes/no parameters;
        // any other type adds none.
        if (m_deviceType == "F" ||
            m_deviceType == "CC" ||
            m_deviceType == "CH")
        {
            pDef = new CFamilyParamDef("Firehydrant",
                                           ParameterType.YesNo,
                                           BuiltInParameterGroup.PG_GENERAL);

            pDef.categoryBindings.Add(new CCategoryBinding(builtInCat, true, false, "", ""));
            m_familyParams.Add(pDef);

            pDef = new CFamilyParamDef("ConstantFlow",
                                           ParameterType.YesNo,
                                           BuiltInParameterGroup.PG_GENERAL);

            pDef.categoryBindings.Add(new CCategoryBinding(builtInCat, true, false, "", ""));
            m_familyParams.Add(pDef);
        }
    }
}

}
