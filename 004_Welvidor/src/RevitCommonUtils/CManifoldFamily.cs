/*
 * Builds the connector setup for a manifold family, where the product data decides the layout.
 * readProductQpdData stores a subtype code and the number of supply and return main connections,
 * and setConnectorParams then names each connector as a main or a numbered branch. With subtype 1
 * every connector in 301–379 is a global-system connector; with subtype 2 the range splits into a
 * supply side (321–349) and a return side (351–379). For subtype 2 each branch gets its own flow
 * family parameter, and a second pass writes the sum of the branch parameters as the formula of
 * the matching main's flow parameter. readProductQpdData must therefore run before
 * setConnectorParams, or the subtype stays 0 and connectors get no system type or names.
 */
using System;
using System.Windows.Forms;
using WelvidorRevitAPI151;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace Welvidor.RevitCommonUtils
{
    public class CManifoldFamily : CPipeComponentFamily
    {
        /// <summary>
        /// Read from the product data; 1 and 2 select the two connector layouts in
        /// setConnectorParams, and any other value skips the naming and flow setup.
        /// </summary>
        short m_subTypeCode;
        /// <summary>
        /// When 2, type ID 302 (subtype 1) or 322 (subtype 2) becomes the second supply main
        /// instead of a branch.
        /// </summary>
        short m_supplyMainConnections;
        /// <summary>
        /// When 2, type ID 352 becomes the second return main under subtype 2; subtype 1 does not
        /// look at it.
        /// </summary>
        short m_returnMainConnections;

        public unsafe CManifoldFamily(
            int partClassId,
            int rfaCategory,
            string productId,
            string rfaParams,
            string familyName,
            string symbolName,
            string twoDFilename,
            CMcSymbolModel* mcs2Dsymbol,
            double pipeSize,
            CQpdSize* shapeSize)
            : base(partClassId, rfaCategory, productId, rfaParams, familyName, symbolName,
            twoDFilename, mcs2Dsymbol, pipeSize, shapeSize)
        {
            // Turns on position parameters and on-demand connector creation and turns off the
            // rotation check for manifold connectors; if anything here throws, base.Dispose(true)
            // runs before the exception is rethrown, so the caller never receives a half-built
            // object.
            try
            {
                options.connectorsHasPositionParams = true;
                options.connectorsOnDemandAdd = true;
                options.connectorsRotationCheck = false;
                m_subTypeCode = 0;
                m_supplyMainConnections = 0;
                m_returnMainConnections = 0;
            }
            catch (Exception)
            {
                base.Dispose(true);
                throw;
            }

        }

        /// <summary>
        /// Overrides only to pass the base value through, so manifold visibility is whatever
        /// CPipeComponentFamily computes.
        /// </summary>
        public override int geometryVisibility
        {
            get
            {
                return base.geometryVisibility;
            }
        }

        public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {
            string countStr = null;
            // Same suffix rule as the other families: empty for a lone connector, otherwise 1, 2,
            // … by list position.
            int connCount = m_rfaConnectors.Count > 1 ? 1 : 0;

            // Running counters, each starting at 1: branch numbers for the supply and return
            // sides, and flow parameter numbers for supply (also used by subtype 1) and for
            // return.
            int branch_1_1_count = 1;
            int branch_2_1_count = 1;
            int flow_count = 1;
            int flow_count_r = 1;
            // Built up during the loop from the branch flow parameter names, e.g. Flow supply
            // 1+Flow supply 2, and applied to the mains after the loop.
            string supplyFormula = "";
            string returnFormula = "";

            foreach (CRevFamilyConnector conn in m_rfaConnectors)
            {
                if (connCount == 0)
                {
                    countStr = "";
                }
                else
                {
                    countStr = Convert.ToString(connCount);
                }
                if (conn.qmdTypeID >= 301 && conn.qmdTypeID <= 379)
                {
                    // Subtype 1 example with supplyMainConnections 2 and IDs 301, 302, 303, 304:
                    // Main_1_1 with no flow name, Main_1_2 with Flow 1, Branch_1_1 with Flow 2,
                    // Branch_1_2 with Flow 3. With supplyMainConnections 1, ID 302 becomes
                    // Branch_1_1 with Flow 1 instead.
                    if (m_subTypeCode == 1)
                    {
                        conn.pSystemType = PipeSystemType.Global;
                        if (conn.qmdTypeID == 301)
                        {
                            conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Main_1_1"));
                        }
                        else if (conn.qmdTypeID == 302 && m_supplyMainConnections == 2)
                        {
                            conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Main_1_2"));
                            conn.connectorParamsAdd((BuiltInParameter)(-1140213), "Flow " + flow_count.ToString());
                            flow_count++;
                        }
                        else
                        {
                            conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Branch_1_" + branch_1_1_count.ToString()));
                            conn.connectorParamsAdd((BuiltInParameter)(-1140213), "Flow " + flow_count.ToString());
                            flow_count++;
                            branch_1_1_count++;
                        }

                    }
                    else if (m_subTypeCode == 2)
                    {
                        // Subtype 2 supply side; IDs 301–320 and 350 match neither sub-range and
                        // get only the common settings after this block.
                        if (conn.qmdTypeID >= 321 && conn.qmdTypeID <= 349)
                        {
                            conn.pSystemType = PipeSystemType.SupplyHydronic;
                            // The supply main gets value 1 for parameter -1140248, and every other
                            // supply connector gets 2.
                            if (conn.qmdTypeID == 321)
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(1));
                            }
                            else
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(2));
                            }
                            if (conn.qmdTypeID == 321)
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(1));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140249), new CRevParamValue(1));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Main_1_1"));
                                // The main's flow is a family parameter named Flow supply main;
                                // the second loop finds it by that exact name to attach the
                                // formula, so renaming it here breaks the link.
                                CRevFamilyParam param1 = new CRevFamilyParam(
                                    "Flow supply main",
                                    (ParameterType)137,
                                    (BuiltInParameterGroup)(-5000127),
                                    true,
                                    "");
                                conn.connectorParamsAdd(
                                   (BuiltInParameter)(-1140213),
                                   param1);
                            }
                            else if (conn.qmdTypeID == 322 && m_supplyMainConnections == 2)
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(2));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140249), new CRevParamValue(0));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Main_1_2"));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140213), "Flow supply " + flow_count.ToString());
                                CRevFamilyParam param2 = new CRevFamilyParam(
                                    "Flow supply " + flow_count.ToString(),
                                    (ParameterType)137,
                                    (BuiltInParameterGroup)(-5000127),
                                    true,
                                    "");
                                conn.connectorParamsAdd(
                                   (BuiltInParameter)(-1140213),
                                   param2);
                                supplyFormula = supplyFormula + "Flow supply " + flow_count.ToString();
                                flow_count++;
                            }
                            else
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(2));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140249), new CRevParamValue(0));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Branch_1_" + branch_1_1_count.ToString()));
                                // Each branch gets its own flow family parameter numbered from
                                // flow_count, and its name is appended to supplyFormula with a +
                                // separator after the first term; e.g. IDs 321, 323, 324 yield
                                // Flow supply 1 and Flow supply 2 and the formula Flow supply
                                // 1+Flow supply 2.
                                CRevFamilyParam param1 = new CRevFamilyParam(
                                    "Flow supply " + flow_count.ToString(),
                                    (ParameterType)137,
                                    (BuiltInParameterGroup)(-5000127),
                                    true,
                                    "");
                                conn.connectorParamsAdd(
                                   (BuiltInParameter)(-1140213),
                                   param1);
                                if (!string.IsNullOrEmpty(supplyFormula))
                                    supplyFormula = supplyFormula + "+";
                                supplyFormula = supplyFormula
                                    + "Flow supply " + flow_count.ToString();
                                branch_1_1_count++;
                                flow_count++;
                            }
                        }
                        else if (conn.qmdTypeID >= 351 && conn.qmdTypeID <= 379)
                        {
                            // The return side mirrors the supply side with the values of -1140248
                            // swapped: 2 for the main at 351 and 1 for the others. It uses its own
                            // counters, flow_count_r and branch_2_1_count.
                            conn.pSystemType = PipeSystemType.ReturnHydronic;
                            if (conn.qmdTypeID == 351)
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(2));
                            }
                            else
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(1));
                            }
                            if (conn.qmdTypeID == 351)
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(2));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140249), new CRevParamValue(1));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Main_2_1"));
                                // Named Flow return main so the second loop can find it and assign
                                // returnFormula.
                                CRevFamilyParam param1 = new CRevFamilyParam(
                                        "Flow return main",
                                        (ParameterType)137,
                                        (BuiltInParameterGroup)(-5000127),
                                        true,
                                        "");
                                conn.connectorParamsAdd((BuiltInParameter)(-1140213), param1);
                            }
                            else if (conn.qmdTypeID == 352 && m_returnMainConnections == 2)
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(1));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140249), new CRevParamValue(0));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Main_2_2"));
                                CRevFamilyParam param1 = new CRevFamilyParam(
                                        "Flow return " + flow_count_r.ToString(),
                                        (ParameterType)137,
                                        (BuiltInParameterGroup)(-5000127),
                                        true,
                                        "");
                                conn.connectorParamsAdd((BuiltInParameter)(-1140213), param1);
                                returnFormula = returnFormula + "Flow return " + flow_count_r.ToString();
                                flow_count_r++;
                            }
                            else
                            {
                                conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(1));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140249), new CRevParamValue(0));
                                conn.connectorParamsAdd((BuiltInParameter)(-1140000), new CRevParamValue("Branch_2_" + branch_2_1_count.ToString()));
                                // Return branches are numbered Branch_2_n and Flow return n, and
                                // they accumulate into returnFormula the same way as the supply
                                // branches.
                                CRevFamilyParam param1 = new CRevFamilyParam(
                                        "Flow return " + flow_count_r.ToString(),
                                        (ParameterType)137,
                                        (BuiltInParameterGroup)(-5000127),
                                        true,
                                        "");
                                conn.connectorParamsAdd((BuiltInParameter)(-1140213), param1);
                                if (!string.IsNullOrEmpty(returnFormula))
                                    returnFormula = returnFormula + "+";
                                returnFormula = returnFormula
                                    + "Flow return " + flow_count_r.ToString();
                                branch_2_1_count++;
                                flow_count_r++;
                            }
                        }
                    }
                    // Set for every connector in 301–379 whatever the subtype, together with the
                    // five holder parameters and the holder family.
                    conn.mepDiscipline = CMepDiscipline.E_MEP_HI_SYSTEM;
                    conn.creationMethod = CConnectorCreationMethod.E_UNDERSIDE;
                    conn.holderParamsAdd(
                        "concLocR",
                        "concLocR" + countStr,
                        ParameterType.Length,
                        (BuiltInParameterGroup)(-5000101));
                    conn.holderParamsAdd(
                        "concLocTheta",
                        "concLocTheta" + countStr,
                        ParameterType.Angle,
                        (BuiltInParameterGroup)(-5000101));
                    conn.holderParamsAdd(
                        "concLocPhi",
                        "concLocPhi" + countStr,
                        ParameterType.Angle,
                        (BuiltInParameterGroup)(-5000101));
                    conn.holderParamsAdd(
                        "concDirTheta",
                        "concDirTheta" + countStr,
                        ParameterType.Angle,
                        (BuiltInParameterGroup)(-5000101));
                    conn.holderParamsAdd(
                        "concDirPhi",
                        "concDirPhi" + countStr,
                        ParameterType.Angle,
                        (BuiltInParameterGroup)(-5000101));
                    // MC_R is added only for non-parametric families.
                    if (!isParametric)
                    {
                        conn.connectorParamsAdd(
                            (BuiltInParameter)(-1133401),
                            "MC_R" + countStr,
                            (ParameterType)143,
                            (BuiltInParameterGroup)(-5000113));
                    }
                    conn.holderFamilyName = "XYZconnectorHolder";
                    conn.holderSymbolName = "XYZconnectorHolder";
                }
                // Advances for every connector, in range or not, so suffixes track list position.
                connCount++;
            }

            // Second pass, needed because the formulas are complete only after every branch has
            // been visited. Each connector parameter tied to a family parameter named Flow supply
            // main or Flow return main receives the accumulated formula. With no branches on a
            // side, that formula is empty.
            if (m_subTypeCode == 2)
            {   // update paramaters with formula
                foreach (CRevFamilyConnector connector in m_rfaConnectors)
                {
                    foreach (CRevElementParam cparm in connector.connectorParams)
                    {
                        // Connector parameters without an associated family parameter have no name
                        // to match, so they are skipped.
                        if (cparm.associatedFamilyParam == null)
                            continue;
                        if (cparm.associatedFamilyParam.name.Equals("Flow supply main"))
                        {
                            cparm.associatedFamilyParam.formula = supplyFormula;
                        }
                        if (cparm.associatedFamilyParam.name.Equals("Flow return main"))
                        {
                            cparm.associatedFamilyParam.formula = returnFormula;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the base read its data first and returns false if that fails, leaving the three
        /// manifold fields at their previous values; the qbValue results are cast to short.
        /// </summary>
        protected override unsafe bool readProductQpdData(CQbase* qb)
        {
            if (!base.readProductQpdData(qb)) return false;
            m_subTypeCode = (short)qbValue(qb, "subTypeCode");
            m_supplyMainConnections = (short)qbValue(qb, "supplyMainConnections");
            m_returnMainConnections = (short)qbValue(qb, "returnMainConnections");
            return true;
        }

        /// <summary>
        /// Empty override, so no built-in family parameters are set for manifolds.
        /// </summary>
        public override void setBuiltInFamilyParams()
        {

        }

        /// <summary>
        /// Empty, so no extra family parameters are added from the product data for manifolds.
        /// </summary>
        public override unsafe void addFamilyParams(CQbase* qb)
        {

        }

    }
}
