namespace Welvidor.RevitCommonUtils
{
   using Welvidor.RevitAPI.Element;

   /// <summary>
   /// Class for building new style parametric RFA-families.
   /// </summary>
   public class CFamilyBuilderParametric : CFamilyBuilder
   {
      public unsafe CFamilyBuilderParametric(Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document projectDocument, CQbase* qb, string templateFolder, CProductFamily productFamily) :
         base(application, projectDocument, qb, templateFolder, productFamily)
      {
      }

      private void disposeManagedObjects()
      {

      }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      public override unsafe bool addType()
      {
         Autodesk.Revit.DB.Transaction t1 = null, t3 = null;
         bool retVal = false;
         if (m_isFirstType == true)
         {           
            using (t1 = new Autodesk.Revit.DB.Transaction(m_familyDocument, "createGeom"))
            {              
               t1.Start();
               m_productFamily.addSharedParameters(m_qb, m_familyDocument);
               setFamilyParameters();
               setRfaParameters();
               placeRoomPoint();
               t1.Commit();
               
               if (createGeometry() == false)
               {
                  return false;
               }
            }
            
            using (t3 = new Autodesk.Revit.DB.Transaction(m_familyDocument, "postHandlings"))
            {
               t3.Start();
               if (isFirstType)
               {               
                  addFormulasToConnectorParams();
                  linkConnectors();
               }
               if (m_productFamily.options.connectorsRotationCheck)
                  fixConnectorOrientation();
               runPostHandlings();
               
               t3.Commit();
            }
            retVal = true;
         }         
         else
            retVal = duplicateType();
         return (bool)retVal;
      }

      public override Autodesk.Revit.DB.FamilySymbol loadToProject(Autodesk.Revit.DB.Document project, ref Autodesk.Revit.DB.Transaction projDocTr)
      {
         Autodesk.Revit.DB.FamilySymbol Valve = null;
         Autodesk.Revit.DB.FamilySymbol returnData;
         string longName = null;

         if (projDocTr.HasStarted()) projDocTr.Commit();

         if (m_isFirstType)
         {
            m_familyInProject = loadFamily(ref m_familyDocument, project);            
         }
         if (projDocTr.HasEnded()) projDocTr.Start();

         if (m_familyInProject == null)
            returnData = null;
         else
         {
            m_familyInProject.Name = m_productFamily.familyName;
            foreach (Autodesk.Revit.DB.FamilySymbol fSym in m_familyInProject.Symbols())
            {
               Valve = fSym;
               longName = Valve.Name;
               if(Valve.Name == m_productFamily.symbolName)
               {
                  return Valve;
               }
            }
            returnData = null;
         }
         return returnData;
      }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      protected bool renameParameters()
      {
         bool retVal = true;
         Autodesk.Revit.DB.FamilyParameter p1 = null, p2 = null;

         if (m_productFamily.GetType() == typeof(CAirTerminalFamily))
         {
            p1 = m_familyDocument.FamilyManager.get_Parameter("CL");
            if (p1 != null)
            {
               m_familyDocument.FamilyManager.RenameParameter(p1, "Collar_Length");
               retVal = retVal && true;
            }
            else retVal = retVal && false;

            p2 = m_familyDocument.FamilyManager.get_Parameter("CA");
            if (p2 != null)
            {
               m_familyDocument.FamilyManager.RenameParameter(p2, "Diffuser_Rotation");
               retVal = retVal && true;
            }
            else retVal = retVal && false;
         }

         else if (m_productFamily.GetType() == typeof(COutdoorWellFamily) ||
                    m_productFamily.GetType() == typeof(CSewerPointFamily))
         {
            p1 = m_familyDocument.FamilyManager.get_Parameter("CL");
            if (p1 != null)
            {
               m_familyDocument.FamilyManager.RenameParameter(p1, "Collar_Length");
               retVal = retVal && true;
            }
            else retVal = retVal && false;

            p2 = m_familyDocument.FamilyManager.get_Parameter("CA");
            if (p2 != null)
            {
               m_familyDocument.FamilyManager.RenameParameter(p2, "Grille_Rotation");
               retVal = retVal && true;
            }
            else retVal = retVal && false; 
         }

         return (bool)retVal;
      }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      protected bool removeParameters()
      {
         bool retVal = true;

         
         Autodesk.Revit.DB.FamilyParameter p1 = null;
         if (m_productFamily.GetType() == typeof(CAirTerminalFamily) ||
             m_productFamily.GetType() == typeof(CSewerPointFamily) ||
             m_productFamily.GetType() == typeof(COutdoorWellFamily))
         {
            p1 = m_familyDocument.FamilyManager.get_Parameter("CA_");
            if (p1 != null)
            {
               if (p1.Formula == "" || p1.Formula == null)
               {
                  m_familyDocument.FamilyManager.RemoveParameter(p1);
               }
               retVal = retVal && true;
            }
            else retVal = retVal && false;

            System.Collections.Generic.List<string> conPlanes = new System.Collections.Generic.List<string>();
            conPlanes.Add("YRefLineId");
            conPlanes.Add("XRefLineId");
            conPlanes.Add("SketchPlaneIDsXY");
            conPlanes.Add("SketchPlaneIDsEnd");

            foreach (string pn in conPlanes)
            {
               p1 = m_familyDocument.FamilyManager.get_Parameter(pn);
               if (p1 != null)
               {
                  m_familyDocument.FamilyManager.RemoveParameter(p1);
                  retVal = retVal && true;
               }
               else retVal = retVal && false;
            }           
         }

         p1 = m_familyDocument.FamilyManager.get_Parameter("INIT_TEMP");
         if (p1 != null)
         {
            m_familyDocument.FamilyManager.RemoveParameter(p1);
            retVal = retVal && true;
         }
         else retVal = retVal && false;

         return (bool)retVal;
      }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      protected override bool runPostHandlings()
      {
         bool retVal = true;

         retVal = retVal && renameParameters();
         retVal = retVal && changeConnectorSettings();
         retVal = retVal && removeParameters();

         return (bool)retVal;
      }

      [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected override void Dispose(bool A_0)
      {
         if (A_0)
         {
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
