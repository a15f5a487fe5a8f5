namespace Welvidor.RevitCommonUtils
{
   using Autodesk.Revit.DB;

   public partial class CGeomFailPreprocessor
   {
      /// <summary>
      /// Keeps the elements of the failures met and lets the transaction go on.
      /// </summary>
      public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
      {
         foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
         {
            m_failedElems.AddRange(failure.GetFailingElementIds());
         }
         return FailureProcessingResult.Continue;
      }
   }
}
