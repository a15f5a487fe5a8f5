namespace Welvidor.RevitCommonUtils
{   
   using System;
   using Autodesk.Revit.ApplicationServices;
   using Autodesk.Revit.DB;
   using System.Collections.Generic;
   using static Welvidor.RevitCommonUtils.NativeModule;
  
   public unsafe partial class GmModelToRfa : IDisposable
   {
      private Autodesk.Revit.ApplicationServices.Application m_revit;
      private Autodesk.Revit.DB.Document m_familyDocument;
      
      private List<CMagiConnector> m_conList;
      private List<CMagiConnector> m_conList_Dim;

      private Welvidor.RevitCommonUtils.CGmModel* m_gmModel;
      private Welvidor.RevitCommonUtils.CReadQmd* m_qmd;

      public List<CMagiConnector> ConList
      {
         get { return m_conList; }
      }

      public List<CMagiConnector> ConList_Dim
      {
         get { return m_conList_Dim; }
      }

      private void disposeManagedObjects()
      {
         if (m_gmModel != null) delCGmModel(m_gmModel);
         if (m_qmd != null) delCReadQmd(m_qmd);
         m_gmModel = null;
         m_qmd = null;
      }

      /// <summary>
      /// Calculates the base for a triangle when knowing all the lengths of the edges. 
      /// Calculates also the altitude for the triangle. 
      /// </summary>
      /// <param name="lab">Length of the base edge of the triangle</param>
      /// <param name="lac">First edge of the triangle</param>
      /// <param name="lbc">Second edge of the triangle</param>
      /// <param name="m">Calculated base for the triangle</param>
      /// <param name="n">Temp value from calculation</param>
      /// <param name="hc">Altitude for the triangle</param>
      private void calTriangle(double lab, double lac, double lbc, double* m, double* n, double* hc)
      {
         *m = (lac * lac - lbc * lbc + lab * lab) / (2.0 * lab); //line AD 
         *n = Math.Abs(lab - *m);                                 //line BD 
         *hc = Math.Sqrt(lac * lac - *m * *m);                    //height of triangle 
      }      

      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
            disposeManagedObjects();
         }
      }
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
