/*
 * A static-family builder that adds no behaviour of its own: construction goes straight to the
 * static builder, and its Dispose chains to the base after an empty cleanup step.
 */
namespace Welvidor.RevitCommonUtils
{
   /// <summary>
   /// CFamilyBuilder-class for handling static families created from Magis DXF drawings. 
   /// </summary>
   public class CFamilyBuilderDXF : CFamilyBuilderStatic
   {      
      public unsafe CFamilyBuilderDXF(Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document projectDocument, CQbase* qb, string templateFolder, CProductFamily productFamily) :
      base(application, projectDocument, qb, templateFolder, productFamily)
      {

      } 

      private void disposeManagedObjects()
      {

      }

      [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // The base Dispose runs in finally, so the static builder's documents and converter
            // are released even if this class's own cleanup throws.
            try
            {
               disposeManagedObjects();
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
