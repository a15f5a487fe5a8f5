/*
 * Builds a pump family whose pipe connectors (type ids 301–319) are created on demand and placed
 * through the XYZconnectorHolder family. readProductQpdData takes the pipe size and, when the pump
 * has exactly two connectors, decides whether they lie on one line. setRfaParams uses half the
 * pipe size as the default connector radius, and setConnectorParams attaches holder, flow and
 * direction parameters with position suffixes. setBuiltInFamilyParams writes a built-in parameter
 * whose value depends on the inline result, so it must run after readProductQpdData.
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
using Welvidor.RevitAPI.Utils;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Class represents the pump family
    /// </summary>
    public class CPumpFamily : CProductFamily
    {
        /// <summary>
        /// pipe size
        /// </summary>
        protected Double m_pipeSize;

        /// <summary>
        /// The base class always receives host type 0 for pumps.
        /// </summary>
        public unsafe CPumpFamily(Int32 partClassId,
                                        Int32 rfaCategory,
                                        String productId,
                                        String rfaParams,
                                        String familyName,
                                        String symbolName,
                                        String twoDFilename,
                                        CMcSymbolModel* mcs2Dsymbol)
            : base(partClassId,
                             rfaCategory,
                             productId,
                             rfaParams,
                             familyName,
                             symbolName,
                             twoDFilename,
                             mcs2Dsymbol,
                             0)
        {
            // Connectors get position parameters and are added on demand; if this setup throws,
            // the object is disposed before the exception is rethrown.
            try
            {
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
        /// Which views should the rfa-part be visible
        /// </summary>
        public override Int32 geometryVisibility
        {
            get
            {
                // Returns the same mask whether or not a 2D source exists.
                return 0x803E;
            }
        }


        /// <summary>
        /// Are the pump's connectors on one line (an inline pump)
        /// </summary>
        protected Boolean m_connectorsInLine;

        public Boolean connectorsInLine
        {
            get
            {
                return m_connectorsInLine;
            }
        }

        protected override unsafe Boolean readProductQpdData(CQbase* qb)
        {
            // Base data is read first; on failure this returns false before the pipe size or
            // inline flag change.
            if (!base.readProductQpdData(qb)) return false;
            m_pipeSize = qbValue(qb, "pipeSize");
            m_connectorsInLine = false;
            // Only a pump with exactly two connectors can be inline; any other count leaves the
            // flag false.
            if (CQbase.connectorCount(qb) == 2)
            {
                CQpdConnector* c1 = CQbase.connector(qb, 0);
                CQpdConnector* c2 = CQbase.connector(qb, 1);
                XYZ d1 = new XYZ(c1->direction[0], c1->direction[1], c1->direction[2]);
                XYZ d2 = new XYZ(c2->direction[0], c2->direction[1], c2->direction[2]);
                XYZ p = new XYZ(c2->position[0] - c1->position[0], c2->position[1] - c1->position[1], c2->position[2] - c1->position[2]);
                // Inline means the directions are opposite within 1e-6 and the offset between
                // connectors is parallel to the first direction. For example, c1 at (0,0,0) facing
                // (-1,0,0) and c2 at (0.5,0,0) facing (1,0,0) give a zero cross product, so the
                // pump is inline; moving c2 to (0.5,0.2,0) makes the cross product nonzero.
                m_connectorsInLine = d1.Negate().IsAlmostEqualTo(d2, 1e-6) && d1.CrossProduct(p).IsZeroLength();
            }
            return true;
        }

        public override unsafe void setRfaParams(CQbase* qb)
        {
            // Connector ids 301–319 get a default radius of half the pipe size, so a pipe size of
            // 50 gives 25.
            m_rfaParams = addMissingRfaParams(qb, m_rfaParams, 301, 319, m_pipeSize / 2);
        }
        

        /// <summary>
        /// Set params for connector
        /// </summary>
        /// <param name="doc"></param>
        public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {
            String orderNum = null;
            Int32 orderIndex;

            // A single connector uses unsuffixed names such as MC_R; with several, the suffix is
            // the 1-based list position.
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

                if ((301 <= conn.qmdTypeID) && (conn.qmdTypeID <= 319))
                {
                    conn.creationMethod = CConnectorCreationMethod.CreateConnectorOnDemand;
                    conn.mepDiscipline = CMepDiscipline.Piping;
                    conn.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.OtherPipe;
                    conn.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(2));
                    
                    if (!isParametric)
                    {
                        conn.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS, "MC_R" + orderNum, ParameterType.PipeSize, BuiltInParameterGroup.PG_GENERAL, false);
                    }

                    // Holder params
                    conn.holderParamsAdd("concLocR", "concLocR" + orderNum, ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concLocTheta", "concLocTheta" + orderNum, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concLocPhi", "concLocPhi" + orderNum, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concDirTheta", "concDirTheta" + orderNum, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    conn.holderParamsAdd("concDirPhi", "concDirPhi" + orderNum, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);

                    conn.holderFamilyName = "XYZconnectorHolder";
                    conn.holderSymbolName = "XYZconnectorHolder";

                    conn.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);

                    // Connector 301 gets flow direction 1 and every other pump connector gets
                    // direction 2.
                    if (conn.qmdTypeID == 301)
                        conn.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    else
                        conn.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                }
                // The index advances for every connector, including ones outside 301–319, so
                // suffixes follow list position.
                orderIndex++;
            }
        }


        /// <summary>
        /// Add built-in (Revit) parameters
        /// </summary>
        public override void setBuiltInFamilyParams()
        {
            String fam_param_val = "";

            CParamDef pDef = null;

            BuiltInCategory builtInCat = builtInCategory;

            pDef = new CParamDef();
            pDef.paramId = -1114206;

            // The inline flag is false until readProductQpdData has run, so calling this earlier
            // always writes 0.
            if (connectorsInLine)
                fam_param_val = "4";
            else
                fam_param_val = "0";

            pDef.categoryBindings.Add(new CCategoryBinding(builtInCat, false, false, fam_param_val, ""));
            m_builtInFamilyParams.Add(pDef);
        }
    }
}
