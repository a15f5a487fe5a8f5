using System;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;

namespace Welvidor.RevitCommonUtils
{
    public partial class CMagiProductData
    {
        /// <summary>
        /// Qpd data of a family kept in the legacy format: the hex parameter of its symbols, the looked-up
        /// symbol's first, else the first symbol that has one.
        /// </summary>
        private void collectFamilyQData()
        {
            string qpdStr = readParameterValue(m_fSymbol, parameterByProperty(MagiProductProperty.Qpd));
            if (string.IsNullOrEmpty(qpdStr))
            {
                foreach (FamilySymbol fs in family.Symbols())
                {
                    qpdStr = readParameterValue(fs, parameterByProperty(MagiProductProperty.Qpd));
                    if (!string.IsNullOrEmpty(qpdStr))
                    {
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(qpdStr))
            {
                m_qData = new CQbDataConverter(qpdStr);
            }
        }
    }
}
