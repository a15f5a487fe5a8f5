/*
 * Turns the sewer point family into a sprinkler family. It reuses the pipe size reading of
 * CSewerPointFamily and adds the values read as kFactor, releaseTemperature and responseTime.
 * Connectors with type IDs 481–489 or 301–319 become wet fire protection connectors whose flow is
 * tied to a shared parameter. setSymbolParameters writes the three sprinkler values onto the
 * family symbol, so readProductQpdData has to run before setRfaParams and setSymbolParameters;
 * otherwise the extension and symbol values are still 0 or empty.
 */
using System;
using System.Windows.Forms;
using WelvidorRevitAPI151;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.RevitCommonUtils
{
    public class CSprinklerFamily : CSewerPointFamily
    {
        /// <summary>
        /// Filled by readProductQpdData; until then they hold 0, 0 and an empty string, which is
        /// what setSymbolParameters would write.
        /// </summary>
        protected double m_kfactor;
        protected double m_releaseTemperature_C;
        protected string m_responseTime;

        public unsafe CSprinklerFamily(
            int partClassId,
            int rfaCategory,
            string productId,
            string rfaParams,
            string familyName,
            string symbolName,
            string twoDFilename,
            CMcSymbolModel* mcs2Dsymbol) :
            base(partClassId, rfaCategory, productId, rfaParams, familyName, symbolName,
            twoDFilename, mcs2Dsymbol)
        {
            // Repeats the connector options the base constructor already sets and clears the
            // sprinkler fields; on failure base.Dispose(true) runs before the rethrow.
            try
            {
                options.connectorsHasPositionParams = true;
                options.connectorsOnDemandAdd = true;
                options.connectorsRotationCheck = false;
                m_kfactor = 0;
                m_releaseTemperature_C = 0;
                m_responseTime = "";
            }
            catch (Exception)
            {
                base.Dispose(true);
                throw;
            }
        }

        protected override unsafe bool readProductQpdData(CQbase* qb)
        {
            // Reads the base data first, which also fills m_pipeSize; a failed base read returns
            // false before any sprinkler value is read.
            if (base.readProductQpdData(qb) != true) return false;
            m_kfactor = qbValue(qb, "kFactor");
            m_releaseTemperature_C = qbValue(qb, "releaseTemperature");
            m_responseTime = qbText(qb, "responseTime");
            return true;
        }

        public override unsafe void setRfaParams(CQbase* qb)
        {
            double extension = m_pipeSize / 2;
            // Uses the ID range 301–489 instead of the base range 601–619, with half the pipe size
            // as the extension.
            m_rfaParams = addMissingRfaParams(qb, m_rfaParams, 301, 489, extension);
        }

        public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {
            string countStr = null;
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
                // Two separate ID ranges qualify; the inherited m_qmdConnectorIdStart and
                // m_qmdConnectorIdEnd are not used here, and the inherited skipConnector still
                // keeps every connector.
                if ((conn.qmdTypeID >= 481 && conn.qmdTypeID <= 489)
                     ||
                     (conn.qmdTypeID >= 301 && conn.qmdTypeID <= 319)
                    )
                {
                    conn.pSystemType = PipeSystemType.FireProtectWet;
                    conn.mepDiscipline = CMepDiscipline.E_MEP_HI_SYSTEM;
                    conn.creationMethod = CConnectorCreationMethod.E_UNDERSIDE;
                    // The flow parameter is linked through the document to the shared parameter
                    // sprinkler_qv. Every qualifying connector gets 1 for both -1140248 and
                    // -1140249, unlike the sewer point, where only the first connector gets both.
                    conn.connectorParamsAdd(doc, (BuiltInParameter)(-1140213), CSharedParamId.sprinkler_qv);
                    conn.connectorParamsAdd((BuiltInParameter)(-1140248), new CRevParamValue(1));
                    conn.connectorParamsAdd((BuiltInParameter)(-1140249), new CRevParamValue(1));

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
                    conn.holderFamilyName = "XYZconnectorHolder";
                    conn.holderSymbolName = "XYZconnectorHolder";
                }
                // Advances for every connector, so suffixes follow list position as in the base
                // class.
                connCount++;
            }
        }

        public override bool setSymbolParameters(Autodesk.Revit.DB.FamilySymbol symbol)
        {
            // The using block disposes the parameter wrapper after the three writes; the
            // temperature is passed with Celsius as its display unit, matching the _C field.
            using (CElementParameters symbolParams = new CElementParameters(symbol))
            {
                symbolParams.setValue<double>(
                    (BuiltInParameter)(-1140264), m_kfactor);
                symbolParams.setValue(
                    BuiltInParameter.RBS_FP_SPRINKLER_TEMPERATURE_RATING_PARAM,
                    m_releaseTemperature_C,
                    DisplayUnitType.DUT_CELSIUS);
                symbolParams.setValue<string>(
                    CSharedParamId.response_time, m_responseTime);
            }
            // Returns true unconditionally once the writes finish.
            return true;
        }

    }   // end class CSprinklerFamily

}   // end namespace
