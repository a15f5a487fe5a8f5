using Welvidor.SymbolUtils;

namespace Welvidor.RevitCommonUtils
{
    public abstract partial class CFamilyBuilder
    {
        /// <summary>
        /// Air-flow arrows from the product's air-arrow symbol, for the first type only: air terminals get one in each
        /// of the four directions, chilled beams one to each long side (the beam lies along x). Products without an
        /// air-arrow symbol get none.
        /// </summary>
        /// <returns>false when the arrows could not be placed</returns>
        protected unsafe bool addAirFlowArrows()
        {
            CMcSymbolModel* airArrowSymbol = null;
            double[] directions = null;

            if (m_productFamily is CAirTerminalFamily)
            {
                airArrowSymbol = ((CAirTerminalFamily)m_productFamily).airArrowSymbol;
                directions = new double[] { 0.0, 90.0, 180.0, 270.0 };
            }
            else if (m_productFamily is CCoolingBeamFamily)
            {
                airArrowSymbol = ((CCoolingBeamFamily)m_productFamily).airArrowSymbol;
                directions = new double[] { 90.0, 270.0 };
            }

            if ((airArrowSymbol == null) || (m_isFirstType == false))
            {
                return true;
            }

            return CFamilyCreator.placeAirArrowsTo3DRFA(m_familyDocument, airArrowSymbol, m_templateFolder, directions);
        }
    }
}
