/*
 * Defines a sewer point family that derives from a product family rather than a pipe component. It
 * keeps its own pipe size, read from the product data, and a connector type ID range 601–619 that
 * both setRfaParams and setConnectorParams use. setRfaParams passes half the pipe size as the
 * extension when completing the RFA parameter string. setConnectorParams turns the in-range
 * connectors into sanitary connectors and marks the range's first ID as the one carrying the sewer
 * flow parameter. CSprinklerFamily derives from it and reuses the pipe size handling.
 */
using System;
using System.Windows.Forms;
using WelvidorRevitAPI151;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace Welvidor.RevitCommonUtils
{
    public class CSewerPointFamily : CProductFamily
    {
        /// <summary>
        /// Zero until readProductQpdData reads the pipeSize value; the public pipeSize property
        /// exposes it.
        /// </summary>
        protected double m_pipeSize;
        /// <summary>
        /// Inclusive type ID bounds, 601 and 619, set in the constructor; connectors outside them
        /// get no settings.
        /// </summary>
        protected int m_qmdConnectorIdStart;
        protected int m_qmdConnectorIdEnd;

        public unsafe CSewerPointFamily(
            int partClassId,
            int rfaCategory,
            string productId,
            string rfaParams,
            string familyName,
            string symbolName,
            string twoDFilename,
            CMcSymbolModel* mcs2Dsymbol)
            : base(partClassId, rfaCategory, productId, rfaParams, familyName, symbolName,
            twoDFilename, mcs2Dsymbol, 0)
        {
            // Besides setting the range and a zero pipe size, this sets the connector options; if
            // anything throws, base.Dispose(true) runs before the rethrow.
            try
            {
                m_pipeSize = 0;
                m_qmdConnectorIdStart = 601;
                m_qmdConnectorIdEnd = 619;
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

        public double pipeSize
        {
            get
            {
                return m_pipeSize;
            }
        }

        public override unsafe int geometryVisibility
        {
            get
            {
                int visibility;
                // Picks one of two fixed visibility values: the first when there is neither a 2D
                // file name nor a 2D symbol pointer, the second when either one exists.
                if (string.IsNullOrEmpty(m_twoDFilename)
                    &&
                    m_mcs2Dsymbol == null)
                {    // no 2D symbol
                    visibility = 57406;

                }
                else
                {
                    visibility = 32830;
                }
                return visibility;
            }
        }

        protected override unsafe bool readProductQpdData(CQbase* qb)
        {
            // Reads pipeSize only after the base read succeeds; on failure it returns false and
            // the size stays as it was.
            if (base.readProductQpdData(qb) != true) return false;
            m_pipeSize = qbValue(qb, "pipeSize");
            return true;
        }

        public override unsafe void setRfaParams(CQbase* qb)
        {
            // Example: a pipe size of 110 gives an extension of 55; if readProductQpdData has not
            // run, the extension is 0.
            double extension = m_pipeSize / 2;
            m_rfaParams = addMissingRfaParams(qb, m_rfaParams, m_qmdConnectorIdStart, m_qmdConnectorIdEnd, extension);
        }

        public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {
            string countStr = null;
            // Suffixes are empty for a lone connector and otherwise count 1, 2, … by list
            // position.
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
                if (conn.qmdTypeID >= m_qmdConnectorIdStart && conn.qmdTypeID <= m_qmdConnectorIdEnd)
                {
                    conn.pSystemType = PipeSystemType.Sanitary;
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
                    if (!isParametric)
                    {
                        conn.connectorParamsAdd(
                        (BuiltInParameter)(-1133401),
                        "MC_R" + countStr,
                        (ParameterType)143,
                        (BuiltInParameterGroup)(-5000113));
                    }
                    // Every configured connector gets value 1 for parameter -1140223.
                    conn.connectorParamsAdd((BuiltInParameter)(-1140223), new CRevParamValue(1));
                    // Only the connector whose ID equals the range start, 601, gets the Flow_Sewer
                    // parameter and the values 2 and 1 for -1140248 and -1140249; every other
                    // in-range connector gets 1 for -1140248 only.
                    if (conn.qmdTypeID == m_qmdConnectorIdStart)
                    {
                        conn.connectorParamsAdd(
                            (BuiltInParameter)(-1140213),
                            "Flow_Sewer",
                            (ParameterType)137,
                            (BuiltInParameterGroup)(-5000113),
                            true);
                        conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(2));
                        conn.connectorParamsAdd((BuiltInParameter)(-1140249), new CRevParamValue(1));
                    }
                    else
                    {
                        conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(1));
                    }
                    conn.holderFamilyName = "XYZconnectorHolder";
                    conn.holderSymbolName = "XYZconnectorHolder";
                }
                // Advances for every connector, so suffixes follow list position.
                connCount++;
            }
        }

        /// <summary>
        /// Keeps every connector; the only filtering is the ID range check in setConnectorParams.
        /// </summary>
        public override bool skipConnector(int qmdConnectorTypeId)
        {
            return false;
        }
    }
}
