/*
 * Lets Revit load a family into a document without prompting. Both callbacks return true to accept
 * the load and set overwriteParameterValues to true, so existing parameter values are replaced.
 * For a shared family, source is set to the enum's default value.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Electrical;



using System.Windows;

namespace Welvidor.SymbolUtils
{
    public class AutomaticFamilyLoadOptions : IFamilyLoadOptions
    {
        public virtual bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            overwriteParameterValues = true;
            return true;
        }

        public virtual bool OnSharedFamilyFound(
          Family sharedFamily, bool familyInUse, out FamilySource source,
          out bool overwriteParameterValues)
        {
            source = default(FamilySource);
            overwriteParameterValues = true;
            return true;
        }
    }
}
