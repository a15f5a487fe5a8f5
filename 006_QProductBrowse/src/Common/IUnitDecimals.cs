/*
 * Declares a lookup that reports through a bool whether it gives a decimal count for a unit within
 * a discipline.
 */
using TorviLix;

namespace QProductBrowse.Common
{
    // Tarkoitettu lähinnä jotta tuotesoftaa ei tarvitse ottaa mukaan Browser-paketin
    // libraryjen listalle -- eli ei nää ajaessaa lainkaan targetpc:na.

    public interface IUnitDecimals
    {
        bool getDecimalCount(disciplineId discipline, unitId unit, out int decCount);
    }
}
