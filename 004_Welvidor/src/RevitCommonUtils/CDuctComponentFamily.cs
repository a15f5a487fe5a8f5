/*
 * Describes a duct component product family. Every connector with a type ID in 201–259 becomes a
 * mechanical duct fitting connector, and the family adds one built-in parameter whose default
 * depends on the part class. Unlike the air terminal family, it binds no flow parameter and sets
 * no system-specific flow direction. The duct size and shape size pointers are held by the family
 * and freed on dispose. geometryVisibility chooses its value by whether any 2D representation is
 * present.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Common;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Duct component product family.
    /// </summary>
    public class CDuctComponentFamily : CProductFamily
    {
        /// <summary>
        /// QMD duct size object.
        /// </summary>
        unsafe private CQpdDuctSize* m_ductSize;

        /// <summary>
        /// QMD shape size object.
        /// </summary>
        unsafe private CQpdSize* m_shapeSize;

        /// <summary>
        /// Called on the explicit Dispose path; it only forwards to the native release.
        /// </summary>
        unsafe private void freeManagedObjects()
        {
            freeUnmanagedObjects();
        }

        /// <summary>
        /// Frees each native size object only when its pointer is non-null.
        /// </summary>
        unsafe private void freeUnmanagedObjects()
        {
            if (m_ductSize != null) NativeModule.delete(m_ductSize);
            if (m_shapeSize != null) NativeModule.delete(m_shapeSize);
        }

        unsafe public CQpdDuctSize* ductSize { get { return m_ductSize; } }

        unsafe public CQpdSize* shapeSize { get { return m_shapeSize; } }

        unsafe public override int geometryVisibility
        {
            get
            {
                // hide quantum geometry for clipart product families.
                int visibility;
                // A null or empty 2D file name together with no 2D symbol gives 57406. Either a
                // file name or a symbol gives 32830.
                if (string.IsNullOrEmpty(m_twoDFilename) && m_mcs2Dsymbol == null)
                    visibility = 57406;
                else
                    visibility = 32830;
                return visibility;
            }
        }

        override public void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {
            CRevFamilyConnector rfaConnector = null;
            string description = null;
            int i;
            // Uses the same suffix scheme as the air terminal family: numbered from 1 with several
            // connectors, no suffix with a single connector. i advances for every connector,
            // whether or not its type is in range.
            if (m_rfaConnectors.Count > 1) i = 1; else i = 0;

            m_rfaConnectors.ForEach(delegate(CRevFamilyConnector e)
            {
                rfaConnector = e;

                if (i == 0) description = "";
                else description = Convert.ToString(i);

                if (rfaConnector.qmdTypeID >= 201 && rfaConnector.qmdTypeID <= 259)
                {
                    rfaConnector.creationMethod = CConnectorCreationMethod.ShouldNotBeUsed;
                    rfaConnector.mepDiscipline = CMepDiscipline.Mechanical;
                    // All duct connectors are fittings, with flow direction and flow configuration
                    // both set to 0, and no airflow parameter is bound.
                    rfaConnector.dSystemType = Autodesk.Revit.DB.Mechanical.DuctSystemType.Fitting;

                    rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(0));
                    rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(0));

                    // The profile type follows the size names in m_rfaParams: a radius name gives
                    // 0 and a width name gives 1. If both occur, both values are added. Dimensions
                    // are bound by name only for non-parametric families.
                    if (m_rfaParams.Contains("MC_R" + description))
                    {
                        rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(0));
                        if (!isParametric) rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS, "MC_R" + description, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_ELECTRICAL, false);
                    }
                    if (m_rfaParams.Contains("MC_B" + description))
                    {
                        rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(1));
                        if (!isParametric)
                        {
                            rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_WIDTH, "MC_B" + description, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_ELECTRICAL, false);
                            rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_HEIGHT, "MC_H" + description, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_ELECTRICAL, false);
                        }
                    }

                    // Holder position and direction parameters are bound to family parameters
                    // carrying the connector's suffix, for example concDirPhi1.
                    rfaConnector.holderParamsAdd("concLocR", "concLocR" + description, ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, false);
                    rfaConnector.holderParamsAdd("concLocTheta", "concLocTheta" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    rfaConnector.holderParamsAdd("concLocPhi", "concLocPhi" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    rfaConnector.holderParamsAdd("concDirTheta", "concDirTheta" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    rfaConnector.holderParamsAdd("concDirPhi", "concDirPhi" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);

                    // Each configured connector gets the same holder family and symbol name.
                    rfaConnector.holderFamilyName = "XYZconnectorHolder";
                    rfaConnector.holderSymbolName = "XYZconnectorHolder";
                }
                i = i + 1;
            });
        }

        /// <summary>
        /// Skips any type outside 201–259, the same range setConnectorParams handles.
        /// </summary>
        override public bool skipConnector(int qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId < 201 || qmdConnectorTypeId > 259) return true; 
            else return false;
        }

        override public void setBuiltInFamilyParams()
        {
            CParamDef builtInPar = null;
            string defaultValue = "";

            BuiltInCategory builtInCat = builtInCategory;
            builtInPar = new CParamDef();
            builtInPar.paramId = -1114206;
            // Part classes 203 and 204 default the parameter to "23"; every other class defaults
            // it to "4".
            if (m_partClassId == 203 || m_partClassId == 204) defaultValue = "23";
            else defaultValue = "4";
            // The binding flags here differ from the air terminal family's; the default value is
            // the fourth argument.
            builtInPar.categoryBindings.Add(new CCategoryBinding(builtInCat, false, false, defaultValue, ""));
            m_builtInFamilyParams.Add(builtInPar);
        }

        /// <summary>
        /// Exception handling for where the current Revit version throws an exception for corruption.
        /// http://social.microsoft.com/Forums/en-US/accessdev/thread/2e403fa3-8eec-49d1-ac5c-984176cad065/
        /// http://blog.codeascraft.com/post/620123406/handleprocesscorruptedstateexceptions
        /// </summary>
        /// <param name="disposing"></param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        override protected void Dispose(bool disposing)
        {
            // The explicit path goes through freeManagedObjects, which forwards to the native
            // release. The finalizer path frees the native objects directly. base.Dispose runs in
            // finally on both paths.
            if (disposing)
            {
                try
                {
                    freeManagedObjects();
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
                    freeUnmanagedObjects();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
