/*
 * Builds the Revit family description for an electrical product. After the base class reads the
 * product data, readProductQpdData keeps the native shape-size and operation pointers from the
 * CQbase, and the 2D/3D properties return them. setConnectorParams walks the connectors sorted by
 * type id and assigns each one an electrical system type, chosen by type-id range and family
 * category. Supply connectors that end up as PowerCircuit also get load, pole, power-factor,
 * voltage and load-classification parameter mappings. Part class 504 also changes hex data,
 * connector skipping and family parameters, and part class 601 gets a built-in parameter
 * definition.
 */
using System;

using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

using Welvidor;
using Welvidor.QmdLayer;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Common;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.RevitCommonUtils
{
/// <summary>
///  Class represents point type family
/// </summary>
public class CElectricalFamily : CProductFamily
{
    /// <summary>
    /// Native pointer set from the CQbase by readProductQpdData and released in Dispose when it is
    /// non-null.
    /// </summary>
    protected unsafe CQpdSize* m_shapeSize;


    /// <summary>
    /// Operation type copied from the CQbase during readProductQpdData and returned unchanged by
    /// oprType.
    /// </summary>
    protected Int16 m_oprType;


    /// <summary>
    /// Native array of operation radii in millimetres, taken from the CQbase; oprRadius_mm hands
    /// out this pointer as is.
    /// </summary>
    protected unsafe CFloatArray* m_oprRadius_mm;


    /// <summary>
    /// Native array of operation angles in degrees, taken from the CQbase; oprAngle_deg hands out
    /// this pointer as is.
    /// </summary>
    protected unsafe CFloatArray* m_oprAngle_deg;


    /// <summary>
    /// Shape size linkage
    /// </summary>
    public unsafe CQpdSize* shapeSize
    {
        get
        {
            return m_shapeSize;
        }
    }


    /// <summary>
    /// Does the item have set of hex data for all shape sizes
    /// </summary>
    public override Boolean hexDataForAllSizes
    {
        get
        {
            Boolean rtVal;

            // Only auxiliary power units (part class 504) report hex data for every shape size;
            // every other part class returns false.
            if (m_partClassId == 504 /* PC_AUXILIARY_POWER_UNIT */)
            {
                rtVal = true;
            }
            else
            {
                rtVal = false;
            }
            return rtVal;
        }
    }


    /// <summary>
    /// Operation type for 2D/3D shape
    /// </summary>
    public override Int16 oprType
    {
        get
        {
            return m_oprType;
        }
    }


    /// <summary>
    /// Operation radiuses for 2D/3D shape
    /// </summary>
    public override unsafe CFloatArray* oprRadius_mm
    {
        get
        {
            return m_oprRadius_mm;
        }
    }


    /// <summary>
    /// Operation angles for 2D/3D shape
    /// </summary>
    public override unsafe CFloatArray * oprAngle_deg
    {
        get
        {
            return m_oprAngle_deg;
        }
    }


    // The object has face based support
    public override Boolean hasFaceBasedSupport
    {
        get
        {
            return true;
        }
    }


    // Which views should the rfa-part be visible
    public override unsafe Int32 geometryVisibility
    {
        get
        {
            Int32 rtVal; // the return value

            // With neither a 2D file name nor a 2D symbol model the mask is 0xE03E; with either
            // one it is 0xC03E, which is the same value with bit 0x2000 cleared.
            if (String.IsNullOrEmpty(m_twoDFilename) && m_mcs2Dsymbol == null)
            {
                rtVal = 0xE03E;
            }
            else
            {
                rtVal = 0xC03E;
            }

            return rtVal;
        }
    }


    protected override unsafe Boolean readProductQpdData(CQbase* qb)
    {
        // Base data is read first, and on failure this returns false before any of the four fields
        // is touched, so they keep what they held.
        if (!base.readProductQpdData(qb)) return false;
        // All four values come from the same CQbase; the shape-size pointer kept here is the one
        // Dispose later deletes.
        m_shapeSize = CQbase.shapeSize(qb);
        m_oprType = CQbase.oprType(qb);
        m_oprRadius_mm = CQbase.oprRadius_mm(qb);
        m_oprAngle_deg = CQbase.oprAngle_deg(qb);
        return true;
    }


    /// <summary>
    /// Sets the Revit connector params.
    /// </summary>
    /// <param name="doc"></param>
    public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
    {
        CRevFamilyConnector conn = null;
        // Sorting by type id fixes the order that the reverse walk below relies on for the
        // voltage-drop flag.
        m_rfaConnectors.Sort(CRevFamilyConnector.sortByTypeId);

        bool useParametricVoltDrop = false;
        // useParametricVoltDrop is set by the first requirement connector met and is never
        // cleared, so it affects only supply connectors visited after that point in this reverse
        // walk.
        for (int i = m_rfaConnectors.Count - 1; i >= 0; i--) { // Revit connectors are stored in qmd-connector id order
            conn = m_rfaConnectors[i];

            // Power Requirement connectors
            if ((721 <= conn.qmdTypeID) && (conn.qmdTypeID <= 739))
            {
                useParametricVoltDrop = true;

                // Requirement connectors (721–739) take their system type from the family
                // category; a category not listed here, such as 304, falls back to Lighting.
                if (m_rfaCategory == 301) // RFA_CAT_LOAD_EQUIPMENT
                {
                    conn.eSystemType = ElectricalSystemType.PowerBalanced;
                }
                else if (m_rfaCategory == 302) // RFA_CAT_LIGHT_DEVICE)
                {
                    conn.eSystemType = ElectricalSystemType.Lighting;
                }
                else if (m_rfaCategory == 303) // RFA_CAT_CONTROL_DEVICE)
                {
                    conn.eSystemType = ElectricalSystemType.PowerSwitchboard;
                }
                else if (m_rfaCategory == 305) // RFA_CAT_TELECOM_DEVICE)
                {
                    conn.eSystemType = ElectricalSystemType.Data;
                }
                else if (m_rfaCategory == 306) // RFA_CAT_FIRE_SAFETY)
                {
                    conn.eSystemType = ElectricalSystemType.FireAlarm;
                }
                else
                {
                    conn.eSystemType = ElectricalSystemType.Lighting;
                }
            }

            // Power Supply connectors // RFA_CAT_CABINET
            if ((701 <= conn.qmdTypeID) && (conn.qmdTypeID <= 719))
            {
                // Until a requirement connector has been seen, supply connectors (701–719) use the
                // same category map but default to PowerCircuit; after one has been seen, they are
                // always PowerCircuit.
                if (!useParametricVoltDrop)
                {
                    if (m_rfaCategory == 301) // RFA_CAT_LOAD_EQUIPMENT
                    {
                        conn.eSystemType = ElectricalSystemType.PowerBalanced;
                    }
                    else if (m_rfaCategory == 302) // RFA_CAT_LIGHT_DEVICE)
                    {
                        conn.eSystemType = ElectricalSystemType.Lighting;
                    }
                    else if (m_rfaCategory == 303) // RFA_CAT_CONTROL_DEVICE)
                    {
                        conn.eSystemType = ElectricalSystemType.PowerSwitchboard;
                    }
                    else if (m_rfaCategory == 305) // RFA_CAT_TELECOM_DEVICE)
                    {
                        conn.eSystemType = ElectricalSystemType.Data;
                    }
                    else if (m_rfaCategory == 306) // RFA_CAT_FIRE_SAFETY)
                    {
                        conn.eSystemType = ElectricalSystemType.FireAlarm;
                    }
                    else
                    {
                        conn.eSystemType = ElectricalSystemType.PowerCircuit;
                    }
                }
                else // useParametricVoltDrop == true 
                {
                    conn.eSystemType = ElectricalSystemType.PowerCircuit;
                }

                // Load mappings are added only for PowerCircuit connectors. For example, a supply
                // connector in a category-301 family with no earlier requirement connector becomes
                // PowerBalanced and gets none of them.
                if (conn.eSystemType == ElectricalSystemType.PowerCircuit) // PowerCircuit = Power Supply
                {
                    // The apparent-load mapping depends on part class: 504 maps the built-in
                    // parameter to itself, 502 and 501 map it to the shared Load parameter looked
                    // up through doc, and every other class maps it to the name magiApparentLoad.
                    if (m_partClassId == 504 /*PC_AUXILIARY_POWER_UNIT*/)
                    {
                        conn.connectorParamsAdd(BuiltInParameter.RBS_ELEC_APPARENT_LOAD, BuiltInParameter.RBS_ELEC_APPARENT_LOAD);
                    }
                    else if (m_partClassId == 502 /*PC_LIGHT*/ || m_partClassId == 501 /*PC_APPLIANCE*/)
                    {
                        conn.connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_APPARENT_LOAD, CSharedParamId.Load);
                    }
                    else
                    {
                        conn.connectorParamsAdd(BuiltInParameter.RBS_ELEC_APPARENT_LOAD, "magiApparentLoad");
                    }

                    // Poles, power factor, voltage and load classification are mapped to shared
                    // parameters for every PowerCircuit connector, whatever its part class.
                    conn.connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_NUMBER_OF_POLES, CSharedParamId.NumberOfPoles);
                    conn.connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_POWER_FACTOR, CSharedParamId.CosPhi);
                    conn.connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_VOLTAGE, CSharedParamId.Voltage);
                    conn.connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_LOADCLASSIFICATION, CSharedParamId.ELoadClassification);
                }
            }

            // Every connector gets these two settings, including those outside both id ranges,
            // which keep whatever system type they already had.
            conn.mepDiscipline = CMepDiscipline.Electrical;
            conn.creationMethod = CConnectorCreationMethod.AlwaysCreateConnector;
        }
    }


    // skips a connector
    public override Boolean skipConnector(Int32 qmdConnectorTypeId)
    {
        Boolean rtVal;

        // Auxiliary power units keep only supply connectors 701–719, so 705 is kept and 725 is
        // skipped; every other part class keeps all connectors.
        if (m_partClassId == 504 /*PC_AUXILIARY_POWER_UNIT*/)
        {
            if (qmdConnectorTypeId < 701 || qmdConnectorTypeId > 719) // Power supply connectors
            {
                rtVal = true;
            }
            else
            {
                rtVal = false;
            }
        }
        else
        {
            rtVal = false;
        }
        return rtVal;
    }


    public override void setBuiltInFamilyParams()
    {
        BuiltInCategory builtInCat;
        CParamDef pDef = null;

        // Only power equipment (part class 601) gets this built-in parameter definition, bound to
        // the family's built-in category with the value "17"; other part classes add nothing.
        if (m_partClassId == 601 /*PC_POWER_EQUIPMENT*/)
        {
            builtInCat = builtInCategory;

            pDef = new CParamDef();
            pDef.paramId = -1114206;

            pDef.categoryBindings.Add(new CCategoryBinding(builtInCat, false, false, "17", ""));
            m_builtInFamilyParams.Add(pDef);
        }
    }


    /// <summary>
    /// Add custom (family) parameters
    /// </summary>
    public override unsafe void addFamilyParams(CQbase* qb)
    {
        CFamilyParamDef pDef = null;
        BuiltInCategory builtInCat;

        // Only auxiliary power units (504) get the extra Apparent Load parameter: an
        // apparent-power value in the electrical loads group whose binding carries the text
        // magiActivePower / magiCosPhi.
        if (m_partClassId == 504 /*PC_AUXILIARY_POWER_UNIT*/)
        {
            builtInCat = builtInCategory;

            pDef = new CFamilyParamDef("Apparent Load",
                                           ParameterType.ElectricalApparentPower,
                                           BuiltInParameterGroup.PG_ELECTRICAL_LOADS);

            pDef.categoryBindings.Add(new CCategoryBinding(builtInCat, false, false, "", "magiActivePower / magiCosPhi"));
            m_familyParams.Add(pDef);
        }
    }


    [HandleProcessCorruptedStateExceptions]
    protected override unsafe void Dispose(Boolean disposing)
    {
        // Both branches free the same native record and differ only in the flag passed on;
        // base.Dispose sits in finally, so the base class is still disposed if deleting the shape
        // size throws.
        if (disposing)
        {
            try
            {
                if(m_shapeSize != null){
                    NativeMemory.delete(m_shapeSize);
                }
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            try
            {
                if(m_shapeSize != null){
                    NativeMemory.delete(m_shapeSize);
                }
            }
            finally
            {
                base.Dispose(false);
            }
        }
    }
}

}
