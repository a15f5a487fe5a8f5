/*
 * Sets up the connectors of a sewer pipe component family. Every connector with type ID 601–619
 * becomes a global-system connector created from the underside, with five holder parameters for
 * its location and direction and, in non-parametric families, an MC_R parameter. Unlike the gas
 * and manifold families it adds no flow or numeric connector values, and skipConnector keeps every
 * connector.
 */
using System;
using System.Windows.Forms;
using WelvidorRevitAPI151;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace Welvidor.RevitCommonUtils
{
    public class CSewerComponentFamily : CPipeComponentFamily
    {
        public unsafe CSewerComponentFamily(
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
            // Enables connector position parameters and on-demand creation and disables the
            // rotation check; on any exception base.Dispose(true) runs and the exception is
            // rethrown.
            try
            {
                options.connectorsHasPositionParams = true;
                options.connectorsOnDemandAdd = true;
                options.connectorsRotationCheck = false;

            }
            catch (Exception)
            {
                base.Dispose(true);
                throw;
            }
        }

        public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {
            string countStr = null;
            // The suffix is empty for a single-connector family and otherwise counts 1, 2, … over
            // all connectors, so the holder parameters of the third connector are named concLocR3,
            // concDirPhi3 and so on.
            int connCount = m_rfaConnectors.Count > 1 ? 1 : 0;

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
                // Connectors outside 601–619 are left unchanged but still use up a suffix number.
                if (conn.qmdTypeID >= 601 && conn.qmdTypeID <= 619)
                {
                    conn.pSystemType = PipeSystemType.Global;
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
                    // MC_R is added only for non-parametric families; the holder parameters above
                    // are added in both cases.
                    if (!isParametric)
                    {
                        conn.connectorParamsAdd(
                            (BuiltInParameter)(-1133401),
                            "MC_R" + countStr,
                            (ParameterType)143,
                            (BuiltInParameterGroup)(-5000113));
                    }
                    // Each configured connector names XYZconnectorHolder as both its holder family
                    // and its holder symbol.
                    conn.holderFamilyName = "XYZconnectorHolder";
                    conn.holderSymbolName = "XYZconnectorHolder";
                }
                connCount++;
            }
        }

        /// <summary>
        /// Keeps every connector regardless of ID, although only 601–619 receive settings in
        /// setConnectorParams.
        /// </summary>
        public override bool skipConnector(int qmdConnectorTypeId)
        {
            return false;
        }

        /// <summary>
        /// Empty override: no built-in family parameters are set for sewer components.
        /// </summary>
        public override void setBuiltInFamilyParams()
        {

        }

        /// <summary>
        /// Empty, so no family parameters are added from the product data for sewer components.
        /// </summary>
        public override unsafe void addFamilyParams(CQbase* qb)
        {

        }
    }
}
