/*
 * Builds a sewer outdoor-well family that differs from CSewerPointFamily only in its connector
 * type-id bounds, which the constructor sets to 651 and 699. All other behaviour comes from the
 * base class.
 */
using System;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

using Welvidor;
using Welvidor.QmdLayer;
using Welvidor.RevitCommonUtils;

namespace Welvidor.RevitCommonUtils
{
/// <summary>
/// Class represents the point-type family of sewer outdoor well
/// </summary>
public class COutdoorWellFamily : CSewerPointFamily
{
    public unsafe COutdoorWellFamily(Int32     partClassId,
                                       Int32     rfaCategory,
                                       String    productId,
                                       String    rfaParams,
                                       String    familyName,
                                       String    symbolName,
                                       String    twoDFilename,
                                       CMcSymbolModel* mcs2Dsymbol)
        : base(partClassId,
                          rfaCategory,
                          productId,
                          rfaParams,
                          familyName,
                          symbolName,
                          twoDFilename,
                          mcs2Dsymbol)
    {
        try
        {
            // These bounds replace whatever start and end the base constructor set, and they apply
            // to every later step that reads them.
            m_qmdConnectorIdStart = 651;
            m_qmdConnectorIdEnd = 699;
        }
        catch
        {
            // If setting the bounds fails, the object is disposed before the exception leaves the
            // constructor.
            Dispose(true);
            throw;
        }
    }
}

}
