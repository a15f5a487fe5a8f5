/*
 * Builds the settings for an air handling unit product family on top of CProductFamily, using the
 * same connector pattern as CFanFamily. setConnectorParams sets the air system type and flow
 * direction of each duct connector from its type id. skipConnector limits connectors to ids from
 * 200 to 299. addFamilyParams declares supply and exhaust airflow and pressure parameters, and
 * setMagiProductData sets one flag bit for each of four AHU device types. The category comes from
 * the base class, because init is not overridden here.
 */
using System;

using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Categories;
using Autodesk.Revit.DB.Mechanical;
using Welvidor.RevitAPI.Common;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
    unsafe public class CStdAhuFamily : CProductFamily
    {
        private CQpdDuctSize* m_ductSize = null;

        #region properties
        public CQpdDuctSize* ductSize
        {
            get
            {
                return(m_ductSize);
            }
        }
        /////////////////////////////////////
        #endregion

        public override void setRfaParams(CQbase* qb)
        {
            // Only an exactly empty string gets defaults; the range 201 to 259 matches the
            // connector ids handled below.
            if (m_rfaParams == "")
            {
                // AHU has no real default sizes, this is just dummy code
                m_rfaParams = addMissingRfaParams(qb, m_rfaParams, 201, 259, 100.0, 100.0, 100.0);
            }
        }
        public override void setConnectorParams(Document doc)
        {
            string suffix = null;

            // One connector gets no suffix; with several, the suffix is the position in the
            // type-sorted list counted from 1, e.g. "MC_R2" for the second.
            Int32 usePreSuffix = m_rfaConnectors.Count > 1 ? 1 : 0;

            foreach (CRevFamilyConnector conn in m_rfaConnectors)
            {
                if (usePreSuffix == 0)
                    suffix = "";
                else
                    suffix = Convert.ToString(usePreSuffix);

                // Ids 260 to 299 pass skipConnector but fall outside this range, so they are not
                // configured here, though they still advance the suffix counter.
                if( conn.qmdTypeID >= 201 && conn.qmdTypeID <= 259)
                {
                    conn.creationMethod = CConnectorCreationMethod.SetParam;
                    conn.mepDiscipline = CMepDiscipline.Mech;

                    // Ids 203 to 220, 230, 240 and 250 match none of the branches below, so they
                    // get no system type or flow direction but still receive profile, flow
                    // configuration and holder parameters.
                    if (conn.qmdTypeID == 201)
                    {
                        conn.dSystemType = DuctSystemType.ReturnAir;
                        conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }
                    else if (conn.qmdTypeID == 202)
                    {
                        conn.dSystemType = DuctSystemType.SupplyAir;
                        conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                    }
                    else if(conn.qmdTypeID > 220 && conn.qmdTypeID < 230)
                    {
                        // Supply connectors are split into 221 to 229 and 231 to 239, which differ
                        // only in the flow direction value, 2 or 1.
                        conn.dSystemType = DuctSystemType.SupplyAir;
                        conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                    }
                    else if( conn.qmdTypeID > 230 && conn.qmdTypeID < 240)
                    {
                        conn.dSystemType = DuctSystemType.SupplyAir;
                        conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }
                    else if( conn.qmdTypeID > 240 && conn.qmdTypeID < 250)
                    {
                        // Return air for ids 241 to 249 uses the same direction value as id 201.
                        conn.dSystemType = DuctSystemType.ReturnAir;
                        conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }
                    else if( conn.qmdTypeID > 250 && conn.qmdTypeID < 260)
                    {
                        // Only ids 251 to 259 are set to exhaust air.
                        conn.dSystemType = DuctSystemType.ExhaustAir;
                        conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                    }

                    // only R or width parameter
                    if (m_rfaParams.Contains("MC_R" + suffix))
                    {
                        // As in CFanFamily, parametric geometry gets only the profile type, and
                        // the size parameters are linked only for non-parametric families.
                        conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(0));
                        if (!(this.isParametric))
                            conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS, "MC_R" + suffix, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_MECHANICAL, false);
                    }
                    if (m_rfaParams.Contains("MC_B" + suffix))
                    {
                        conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(1));
                        if (!(this.isParametric))
                        {
                            conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_WIDTH, "MC_B" + suffix, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_MECHANICAL, false);
                            conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_HEIGHT, "MC_H" + suffix, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_MECHANICAL, false);
                        }
                    }

                    // Flow configuration is set for every connector from 201 to 259, whatever
                    // branch it took above.
                    conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(0));

                    // angle parameters of the holding family
                    conn.holderParamsAdd("concLocR", "concLocR" + suffix, ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concLocTheta", "concLocTheta" + suffix, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concLocPhi", "concLocPhi" + suffix, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concDirTheta", "concDirTheta" + suffix, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concDirPhi", "concDirPhi" + suffix, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);

                    // Every configured connector shares one holder family and symbol; the suffixed
                    // holder parameters tell them apart.
                    conn.holderFamilyName = "XYZconnectorHolder";
                    conn.holderSymbolName = "XYZconnectorHolder";
                }

                // The counter increases for every connector, configured or not, so suffixes match
                // list positions.
                usePreSuffix++;
            }
        }

        public override void addFamilyParams(CQbase* qb)
        {
            CFamilyParamDef familyParam = null;
            // The category is read once so that all four parameters are bound to the same
            // category, which comes from m_rfaCategory.
            BuiltInCategory builtInCat = builtInCategory;

            // The parameters are appended without clearing m_familyParams, so each call adds four
            // more entries.
            familyParam = new CFamilyParamDef("fan_flow_supply", ParameterType.HVACAirflow, BuiltInParameterGroup.PG_DATA);
            familyParam.categoryBindings.Add(new CCategoryBinding(builtInCat, true, false, "", ""));
            m_familyParams.Add(familyParam);

            familyParam = new CFamilyParamDef("fan_flow_exhaust", ParameterType.HVACAirflow, BuiltInParameterGroup.PG_DATA);
            familyParam.categoryBindings.Add(new CCategoryBinding(builtInCat, true, false, "", ""));
            m_familyParams.Add(familyParam);


            familyParam = new CFamilyParamDef("fan_pressure_supply", ParameterType.HVACPressure, BuiltInParameterGroup.PG_DATA);
            familyParam.categoryBindings.Add(new CCategoryBinding(builtInCat, true, false, "", ""));
            m_familyParams.Add(familyParam);

            familyParam = new CFamilyParamDef("fan_pressure_exhaust", ParameterType.HVACPressure, BuiltInParameterGroup.PG_DATA);
            familyParam.categoryBindings.Add(new CCategoryBinding(builtInCat, true, false, "", ""));
            m_familyParams.Add(familyParam);
        }

        public override bool skipConnector(int qmdConnectorTypeId)
        {
            // Ids below 200 or above 299 are skipped, for example 150 or 300; 200 and 299 are
            // kept.
            if( qmdConnectorTypeId < 200 || qmdConnectorTypeId > 299)
            {
                return (true);
            }
            return (false);
        }

        protected override void setMagiProductData(ref CMagiProductData magiData)
        {
            // Exact comparisons are used, so each of the four device types sets its own bit, ORed
            // into the existing flags; the base symbolId step is not called here.
            if( deviceType.CompareTo("AHU_ANY_2") == 0)
            {
                magiData.flags |= 8;
            }
            else if( deviceType.CompareTo("AHU_SUP") == 0)
            {
                magiData.flags |= 16;
            }
            else if( deviceType.CompareTo("AHU_EXH") == 0)
            {
                magiData.flags |= 32;
            }
            else if( deviceType.CompareTo("AHU_SUP_EXH") == 0)
            {
                magiData.flags |= 64;
            }
        }
        #region IDisposable implementation

        private void DisposeImpl()
        {
            DisposeUnmanagedImpl();
        }

        private void DisposeUnmanagedImpl()
        {
            // This releases the AHU's own pointer; the base pointers are released afterwards in
            // Dispose through base.Dispose.
            if (m_ductSize != null)
            {
                Module1.delete(m_ductSize);
            }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Clients are advised to invoke Dispose() or Close() to release 
        /// the resources "deterministically", as subsequent garbage collection 
        /// can lead to unpredictable results.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally block makes sure base.Dispose still releases the base pointers if
                // freeing this class's pointer throws.
                try
                {
                    DisposeImpl();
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
                    DisposeUnmanagedImpl();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        #endregion
        #endregion IDisposable implementation
    }
}
