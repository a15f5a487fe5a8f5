/*
 * Builds the settings for a fan product family on top of CProductFamily. init picks category 103
 * or 220 from the device type, and setConnectorParams later branches on that category.
 * setRfaParams fills in default connector parameters when the product has none. setConnectorParams
 * turns each duct connector into a mechanical connector whose Revit parameters are driven by
 * "MC_*" rfa parameters and "conc*" holder parameters. setMagiProductData tags roof and duct fans
 * with their own flag bits, and disposal frees the native duct-size pointer before the base
 * pointers.
 */
using System;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Utils;
using Autodesk.Revit.DB.Mechanical;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
    unsafe public class CFanFamily : CProductFamily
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

        public override bool init(CQbase* qb)
        {
            // The base init must succeed first, because m_deviceType is tested next and the base
            // fills it in; on failure the category is left unset.
            if (base.init(qb) != true)
            {
                return (false);
            }

            // This is a substring test, so any device type containing "DUCTFAN" gets 103, while
            // setMagiProductData below needs an exact match.
            if( m_deviceType.Contains("DUCTFAN"))
            {
                m_rfaCategory = 103;
            }
            else
            {
                m_rfaCategory = 220;
            }
            return(true);
        }

        public override void setRfaParams(CQbase* qb)
        {
            // Defaults are added only when the string is exactly empty; a null string is not equal
            // to "" and skips this.
            if (m_rfaParams == "")
            {
                // The 201 and 259 passed here match the qmdTypeID range that setConnectorParams
                // handles.
                m_rfaParams = addMissingRfaParams(qb, m_rfaParams, 201, 259, 100.0, 100.0, 100.0);
            }
        }

        public override void setConnectorParams(Document doc)
        {
            string suffix = null;

            // With one connector the suffix is empty, so its parameters are "MC_R", "MC_B" and so
            // on; with several connectors they are numbered from 1 in list order, e.g. "MC_B1",
            // "MC_B2".
            Int32 usePreSuffix = m_rfaConnectors.Count > 1 ? 1 : 0;

            foreach (CRevFamilyConnector conn in m_rfaConnectors)
            {
                if (usePreSuffix == 0)
                    suffix = "";
                else
                    suffix = Convert.ToString(usePreSuffix);

                // Only connectors with type ids 201 to 259 are configured; other connectors keep
                // their settings but still use up a suffix number.
                if( conn.qmdTypeID >= 201 && conn.qmdTypeID <= 259)
                {
                    conn.creationMethod = CConnectorCreationMethod.SetParam;
                    conn.mepDiscipline = CMepDiscipline.Mech;

                    // Category 103 was chosen in init for duct fans; any other fan becomes return
                    // air and also gets its flow linked to the shared parameter ducting_qv.
                    if (m_rfaCategory == 103)
                    {
                        conn.dSystemType = DuctSystemType.OtherAir;
                        conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(0));
                    }
                    else
                    {
                        conn.dSystemType = DuctSystemType.ReturnAir;
                        conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                        conn.connectorParamsAdd(doc, BuiltInParameter.RBS_DUCT_FLOW_PARAM, CSharedParamId.ducting_qv);
                    }

                    conn.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(0));

                    // R or width/height parameters
                    if (m_rfaParams.Contains("MC_R" + suffix))
                    {
                        conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(0));
                        // Parametric families get only the profile type here; the radius is tied
                        // to a family parameter only for non-parametric geometry.
                        if (!(this.isParametric ))
                            conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS, "MC_R" + suffix, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_MECHANICAL, false);
                    }
                    if (m_rfaParams.Contains("MC_B" + suffix))
                    {
                        // If the rfa string holds both "MC_R" and "MC_B" for this suffix, both
                        // branches run and the rectangular profile type is added last.
                        conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(1));
                        if (!(this.isParametric))
                        {
                            conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_WIDTH, "MC_B" + suffix, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_MECHANICAL, false);
                            conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_HEIGHT, "MC_H" + suffix, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_MECHANICAL, false);
                        }
                    }

                    // angle parameters of the holding family
                    conn.holderParamsAdd("concLocR", "concLocR" + suffix, ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, false);
                    // Each holder parameter gets the connector's suffix, so with several
                    // connectors they become "concLocTheta1", "concLocTheta2" and so on.
                    conn.holderParamsAdd("concLocTheta", "concLocTheta" + suffix, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concLocPhi", "concLocPhi" + suffix, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concDirTheta", "concDirTheta" + suffix, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concDirPhi", "concDirPhi" + suffix, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);

                    // Every configured connector uses the same holder family and symbol name; only
                    // the parameter suffixes tell them apart.
                    conn.holderFamilyName = "XYZconnectorHolder";
                    conn.holderSymbolName = "XYZconnectorHolder";
                }

                // The counter increases for every connector, including those outside the type
                // range, so suffixes follow list position.
                usePreSuffix++;
            }
        }

        protected override void setMagiProductData(ref CMagiProductData magiData)
        {
            // This override does not call the base version, so the base code that fills symbolId
            // does not run for fans.
            if( deviceType.CompareTo("ROOFFAN") == 0)
            {
                // The bits are ORed into the flags, so bits set before are kept; device types
                // other than these two leave the flags unchanged.
                magiData.flags |= 4;
            }
            else if( deviceType.CompareTo("DUCTFAN") == 0)
            {
                magiData.flags |= 2;
            }
        }
        #region IDisposable implementation

        private void DisposeImpl()
        {
            DisposeUnmanagedImpl();
        }

        private void DisposeUnmanagedImpl()
        {
            // This releases the pointer but does not reset it to null, unlike the base class's
            // cleanup.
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
                // The fan's own pointer is freed first, and the finally block makes sure the base
                // pointers are still released if that step throws.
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
