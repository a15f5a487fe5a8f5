using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Create radiator family
    /// </summary>
    public class CRadiatorFamily : CProductFamily
    {
        /// <summary>
        /// Radiator data
        /// </summary>
        protected double m_pipeSize;
        protected short m_length;
        protected short m_height;
        protected string m_productCode;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="partClassId"></param>
        /// <param name="rfaCategory"></param>
        /// <param name="productId"></param>
        /// <param name="rfaParams"></param>
        /// <param name="familyName"></param>
        /// <param name="symbolName"></param>
        /// <param name="twoDFilename"></param>
        /// <param name="mcs2Dsymbol"></param>
        /// <param name="pipeSize"></param>
        /// <param name="length_mm"></param>
        /// <param name="height_mm"></param>
        /// <param name="rfaConnectors"></param>
        /// <param name="hostType"></param>
        /// <param name="productCode"></param>
        unsafe public CRadiatorFamily(int partClassId, int rfaCategory, string productId, string rfaParams, string familyName, string symbolName, string twoDFilename, CMcSymbolModel* mcs2Dsymbol, double pipeSize, short length_mm, short height_mm, List<CRevFamilyConnector> rfaConnectors, short hostType, string productCode)
            : base(partClassId, rfaCategory, productId, rfaParams, familyName, symbolName, twoDFilename, mcs2Dsymbol, hostType)
        
        {
            this.m_pipeSize = pipeSize;
            this.m_length = length_mm;
            this.m_height = height_mm;
            this.m_rfaConnectors = rfaConnectors;
            this.m_productCode = productCode;
            options.connectorsHasPositionParams = true;
            options.connectorsOnDemandAdd = false;
            options.connectorsRotationCheck = false;
        }

        void freeManagedObjects()
        {

        }

        /// <summary>
        /// Returns radiator pipe size.
        /// </summary>
        /// <returns></returns>
        public double pipeSize { get { return m_pipeSize; } }

        /// <summary>
        /// Returns radiator length.
        /// </summary>
        /// <returns></returns>
        public short length { get { return m_length; } }

        /// <summary>
        /// Returns radiator height.
        /// </summary>
        /// <returns></returns>
        public short height { get { return m_height; } }

        /// <summary>
        /// Returns the template, radiator used depends depending on whether it's workplane-based or face-based family.
        /// </summary>
        /// <returns></returns>
        override public string familyTemplate
        {
            get
            {
                string productTemplate;
                if (m_hostType == 100) productTemplate = @"\Mechanical_Equipment_Heating_Radiator.rfa";
                else if (m_hostType == 200) productTemplate = @"\Mechanical_Equipment_Heating_Radiator_FB.rfa";
                else productTemplate = @"\Mechanical_Equipment_Heating_Radiator.rfa";
                return productTemplate;
            }
        }

        /// <summary>
        /// Returns product code.
        /// </summary>
        /// <returns></returns>
        public string productCode { get { return m_productCode; } }

        override public bool hasFaceBasedSupport { get { return true; } }

        override public int geometryVisibility
        {
            get
            {
                return 32830;
            }
        }

        unsafe override public void setRfaParams(CQbase* qb)
        {
            List<string> rfaParams = null;
            double radiusValue = m_pipeSize / 2;
            double radiusValue1;
            double radiusValue2;

            radiusValue2 = radiusValue1 = radiusValue;

            m_rfaParams = "MC_R1=" + radiusValue1.ToString() + ";MC_R2=" + radiusValue2.ToString();

            rfaParams = new List<string>();
            rfaParams.Add("W2");
            m_rfaParams = addMissingRfaParams(qb, m_rfaParams, rfaParams);
        }

        override public bool skipConnector(int qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId < 301 || qmdConnectorTypeId > 379) return true;
            else return false;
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
                base.Dispose(false);
            }
        }
    }
}
