/*
 * Part of a failures preprocessor: clears its list of element ids and returns that same list
 * rather than a copy.
 */
namespace Welvidor.RevitCommonUtils
{
   using System.Collections.Generic;
   using Autodesk.Revit.DB;

   public partial class CGeomFailPreprocessor : IFailuresPreprocessor
   {
      private readonly List<ElementId> m_failedElems = new List<ElementId>();

      public void clearFailedElements()
      {
         m_failedElems.Clear();
      }

      public List<ElementId> failedElements()
      {
         return m_failedElems;
      }
   }
}
