using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Document;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The shared parameter of an element, by its id (a CSharedParameter is this library's class).
    /// </summary>
    public static class CParameterManagerExtensions
    {
        public static CSharedParameter parameter(this CParameterManager manager, CSharedParamId id, Element element)
        {
            return new CSharedParameter(CParamTable.definition(id), element);
        }
    }
}
