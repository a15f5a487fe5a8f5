/*
 * Builds fixed-parameter families: each product size's GM model becomes a generic model family of
 * its own, nested into the product family and chosen per type through magiFamilyGeom. addType
 * creates the geometry document, loads it into m_familyDocument, names it, and adds or renames a
 * family type. On the first type it also places the nested instance, adds the connectors and their
 * parameters, and links them. Connector data moves between m_productFamily.rfaConnectors and
 * m_gmModelToRfa.ConList. getProductConnectorInfo fills one list from the other, so it must run
 * before addConnectorParameters and setConnectorParameters read ConList. Post-handlings run last
 * in their own transaction.
 */
namespace Welvidor.RevitCommonUtils
{
   using System.Collections.Generic;
   using Welvidor.RevitAPI.Element;

   /// <summary>
   /// Class for building classic RFA-static families. Also called "fixed param families".
   /// Connectors and connector parameters are created manually. 
   /// </summary>
   public class CFamilyBuilderStatic : CFamilyBuilder
   {
      /// <summary>
      /// The geometry family document is assigned anew by each addType and closed without saving
      /// when this builder is disposed.
      /// </summary>
      protected Autodesk.Revit.DB.Document m_genericDocument;
      /// <summary>
      /// Builds the geometry and holds ConList, the connector list that the connector methods below
      /// read and write.
      /// </summary>
      protected GmModelToRfa m_gmModelToRfa;

      public unsafe CFamilyBuilderStatic(Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document projectDocument, CQbase* qb, string templateFolder, CProductFamily productFamily)
         : base(application, projectDocument, qb, templateFolder, productFamily)
      {
         // A constructor that throws gives the caller no object to dispose, so the base is
         // disposed here before rethrowing.
         try
         {
            m_genericDocument = null;
            m_gmModelToRfa = new GmModelToRfa();           
         }
         catch
         {
            base.Dispose(true);
            throw;
         }        
      }

      private void disposeManagedObjects()
      {
         // Close(false) discards any unsaved changes to the geometry document.
         if (m_genericDocument != null)
            m_genericDocument.Close(false);
         if (m_gmModelToRfa != null)
            m_gmModelToRfa.Dispose();         
      }

      /// <summary>
      /// Adds the product's type: its GM model becomes a generic model family of its own ("MagiCAD_" + type),
      /// nested into the product family and chosen by the type parameter magiFamilyGeom; the first type also
      /// gets the connectors (their size parameters with them); sizes and connector places are set per type.
      /// </summary>
      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      public override unsafe bool addType()
      {
         Autodesk.Revit.DB.Transaction t1 = null, t2 = null, t3 = null;
         Autodesk.Revit.DB.Family createdFamily = null;
         Autodesk.Revit.DB.FamilySymbol createdSymbol = null;
         Autodesk.Revit.DB.FamilyInstance geomInstance = null;
         Welvidor.TemplateUtils.CTemplate template = null;

         // Without a generic model template nothing can be built, and addType returns false.
         template = Welvidor.TemplateUtils.TemplateXMLDB.getTemplate(Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel.ToString(), 100, 1);
         if (template == null) return false;
         try
         {
            // The template path is the template folder joined to the template name with a
            // backslash. A failure is written to the journal and returns false.
            m_genericDocument = m_app.NewFamilyDocument(m_templateFolder + "\\" + template.Name);
         }
         catch (System.Exception e)
         {
            m_app.WriteJournalComment("CFamilyBuilderStatic/New geometry family: " + template.Name + "\n" + e.ToString(), false);
            return false;
         }
         using (t1 = new Autodesk.Revit.DB.Transaction(m_genericDocument, "createGeom"))
         {
            t1.Start();
            // A false result returns inside the using block, so t1 is disposed without a commit
            // and its changes are rolled back.
            if (m_gmModelToRfa.createGeometry(m_app, m_genericDocument, m_productFamily.gmModel) == false)
               return false;
            t1.Commit();
         }
         // The geometry family is loaded into the product family document, and its type becomes
         // the nested type for this size.
         createdFamily = loadFamily(ref m_genericDocument, m_familyDocument);
         if (createdFamily == null) return false;
         createdSymbol = createdFamily.LookupSymbol();

         using (t2 = new Autodesk.Revit.DB.Transaction(m_familyDocument, "addType"))
         {
            t2.Start();
            // magiFamilyGeom is a type parameter of the nested family's category. It is added
            // once, and each product type stores which nested type it shows.
            if (m_familyDocument.FamilyManager.get_Parameter("magiFamilyGeom") == null)
               m_familyDocument.FamilyManager.AddParameter("magiFamilyGeom", Autodesk.Revit.DB.BuiltInParameterGroup.PG_GEOMETRY, createdFamily.FamilyCategory, false);
            setFamilyParameters(ref createdFamily, ref createdSymbol);
            if (m_isFirstType)
            {
               createdSymbol.Activate();
               // Only the first type places an instance at the origin. Linking its type parameter
               // to magiFamilyGeom makes every later product type switch that one instance's
               // geometry.
               geomInstance = m_familyDocument.FamilyCreate.NewFamilyInstance(Autodesk.Revit.DB.XYZ.Zero, createdSymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
               m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(geomInstance.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ELEM_TYPE_PARAM),
                  m_familyDocument.FamilyManager.get_Parameter("magiFamilyGeom"));
            }
            // This runs for each type so that ConList matches the current size. Connector
            // parameters are added only once, on the first type.
            getProductConnectorInfo();
            if (m_isFirstType)
               addConnectorParameters();
            t2.Commit();
         }

         if (m_isFirstType)
         {
            // every product family's connectors come with the first type (createConnectors makes the on-demand ones only);
            // a connector with no creation method is the template's
            foreach (CRevFamilyConnector rfaConnector in m_productFamily.rfaConnectors)
            {
               rfaConnector.revApplication = m_app;
               rfaConnector.familyDocument = m_familyDocument;
               rfaConnector.create();
            }
            // The flag is set once, on the first type, and later types reuse it. It checks both
            // the unsuffixed name and the first numbered one, matching how setConnectorParameters
            // names them.
            m_productFamily.options.connectorsHasPositionParams = m_familyDocument.FamilyManager.get_Parameter("concLocR") != null ||
               m_familyDocument.FamilyManager.get_Parameter("concLocR1") != null;
         }

         using (t3 = new Autodesk.Revit.DB.Transaction(m_familyDocument, "postHandlings"))
         {
            t3.Start();
            setRfaParameters();
            // Connector places are written only when the family has the position parameters.
            if (m_productFamily.options.connectorsHasPositionParams)
               setConnectorParameters();
            if (m_isFirstType)
            {
               addFormulasToConnectorParams();
               linkConnectors();
            }
            if (m_productFamily.options.connectorsRotationCheck)
               fixConnectorOrientation();
            runPostHandlings();
            t3.Commit();
         }
         return true;
      }

      public static void fixDuctConnector(Autodesk.Revit.DB.FamilySymbol symbol, int partClassId)
      {
         CElementParameters rfaParams = null;

         // The category id and part class are compared with fixed values. Any other symbol is left
         // unchanged.
         if (symbol.Category.Id.IntegerValue == -2008013 ||
            partClassId == 401)
         {
            try
            {
               rfaParams = new CElementParameters(symbol);
               double connectorRadius = 0.0;
               // Adds 0.0001 to the stored value, so 0.5 becomes 0.5001. The numbered names are
               // tried only when the unsuffixed one is missing.
               if (rfaParams.tryGetValue("concLocR", ref connectorRadius))
               {
                  rfaParams.setValue("concLocR", connectorRadius + 0.0001);
               }
               else
               {
                  int conCounter = 1;
                  // Numbering starts at 1 and stops at the first missing name, so a gap hides any
                  // names after it.
                  while (rfaParams.tryGetValue("concLocR" + conCounter, ref connectorRadius))
                  {
                     rfaParams.setValue("concLocR" + conCounter, connectorRadius + 0.0001);
                     ++conCounter;
                  }
               }
            }
            finally { if (rfaParams != null) rfaParams.Dispose(); }            
         }
      }

      /// <summary>
      /// Names the nested geometry family and its type, sets up the product family type for this
      /// size, and points magiFamilyGeom at the nested type.
      /// </summary>
      protected void setFamilyParameters(ref Autodesk.Revit.DB.Family createdFamily, ref Autodesk.Revit.DB.FamilySymbol createdSymbol)
      {
         string symname = null;
         Autodesk.Revit.DB.Parameter p = null;
         Autodesk.Revit.DB.FamilyParameter magiGeomParameter = null;
         CPluginAhuFamily ahuFamily = null;
         Autodesk.Revit.DB.FamilyType nt = null, cur = null;

         // The nested family and type get the product's symbol name with a fixed prefix.
         symname = "MagiCAD_" + m_productFamily.symbolName;
         try
         {
            createdFamily.Name = symname;
            createdSymbol.Name = symname;
         }
         catch (System.Exception)
         {
            // If naming throws, a generic model family already holding that name is deleted and
            // the naming is tried once more. A second failure propagates.
            findAndDeleteNestedFamily(m_familyDocument, symname);
            createdFamily.Name = symname;
            createdSymbol.Name = symname;
         }

         if (m_familyDocument.FamilyManager.CurrentType != null)
         {
            // The template's own type is renamed into the first product type instead of being kept
            // beside it. Otherwise a new type is created and made current.
            if (m_familyDocument.FamilyManager.CurrentType.Name == "Template_Default")
            {
               m_familyDocument.FamilyManager.RenameCurrentType(m_productFamily.symbolName);
            }
            else
            {
               cur = m_familyDocument.FamilyManager.NewType(m_productFamily.symbolName);
               m_familyDocument.FamilyManager.CurrentType = cur;
            }
         }
         else
         {
            nt = m_familyDocument.FamilyManager.NewType(m_productFamily.symbolName);
            m_familyDocument.FamilyManager.CurrentType = nt;
         }

         try
         {
            // Only families that are CPluginAhuFamily add their own parameters. For every other
            // family the failed cast is caught and ignored.
            ahuFamily = ((CPluginAhuFamily)m_productFamily);
            ahuFamily.addFamilyParams(m_familyDocument);
         }
         catch (System.InvalidCastException) { }

         //Link RFA:s geometryform to the MagiCAD:s plugin attribute element.
         magiGeomParameter = m_familyDocument.FamilyManager.get_Parameter("magiFamilyGeom");
         // Sets the current type's choice of nested geometry to the type just loaded.
         m_familyDocument.FamilyManager.Set(magiGeomParameter, createdSymbol.Id);

         p = m_familyDocument.OwnerFamily.get_Parameter((Autodesk.Revit.DB.BuiltInParameter)(-1152375));
         if (p != null) p.Set(0); //Should not be moveable in RME, only use snap points. 

         setFamilyParameters();
      }

      protected void getProductConnectorInfo()
      {
         CRevFamilyConnector rfaCon = null;
         CMagiConnector conItem = null;

         // When the product already has connectors, ConList is rebuilt from them without skip
         // filtering. Otherwise ConList's connectors become product connectors, minus those the
         // product skips.
         if (m_productFamily.rfaConnectors.Count > 0)
         {
            m_gmModelToRfa.ConList.Clear();
            foreach (CRevFamilyConnector rfaConnector in m_productFamily.rfaConnectors)
            {
               m_gmModelToRfa.ConList.Add(rfaConnector.convertToMagiConnector());
            }
         }
         else
         {
            foreach (CMagiConnector magiConnector in m_gmModelToRfa.ConList)
            {
               rfaCon = new CRevFamilyConnector();
               rfaCon.qmdTypeID = magiConnector.ConTypeID;
               rfaCon.origin = magiConnector.Origin;
               rfaCon.direction = magiConnector.Direction;
               rfaCon.qmdNormal = magiConnector.Normal;
               rfaCon.rotation = 0.0;
               if (!m_productFamily.skipConnector(magiConnector.ConTypeID))
                  m_productFamily.addRfaConnector(rfaCon);
            }
         }
         // Runs after either branch, so the connector parameters see the final product list.
         m_productFamily.setConnectorParams(m_familyDocument);
      }

      protected void addConnectorParameters()
      {
         int ductCounter = 0;
         int conCounter = 0;
         List<CMagiConnector> conList = new List<CMagiConnector>();
         CMagiConnector tempCon = null;

         for (conCounter = 0; conCounter < m_gmModelToRfa.ConList.Count; ++conCounter)
         {
            tempCon = m_gmModelToRfa.ConList[conCounter];
            if (!m_productFamily.skipConnector(tempCon.ConTypeID))
               conList.Add(m_gmModelToRfa.ConList[conCounter]);
         }

         // Flow parameters are added only for these category and part class combinations.
         if (m_productFamily.rfaCategory == 104 ||
               (m_productFamily.partClassId == 210 &&
               m_productFamily.rfaCategory != 103))
         {
            foreach (CRevFamilyConnector revCon in m_productFamily.rfaConnectors)
            {
               // Counts product connectors whose type id lies in 201 to 259, both ends included.
               if (revCon.qmdTypeID >= 201 &&
                     revCon.qmdTypeID <= 259) ductCounter++;
            }
            
            // With two or more such connectors, Flow and Flow_Per_Connector become instance
            // parameters and nDuctConnectors a type parameter. For three connectors the formula is
            // "Flow/3".
            if (ductCounter > 1)
            {               
               Autodesk.Revit.DB.FamilyParameter p1 = null, p2 = null, ndc = null;
               string formula = "";
               
               p1 = m_familyDocument.FamilyManager.AddParameter("Flow", Autodesk.Revit.DB.BuiltInParameterGroup.PG_MECHANICAL_AIRFLOW, Autodesk.Revit.DB.ParameterType.HVACAirflow, true);               
               p2 = m_familyDocument.FamilyManager.AddParameter("Flow_Per_Connector", Autodesk.Revit.DB.BuiltInParameterGroup.PG_MECHANICAL_AIRFLOW, Autodesk.Revit.DB.ParameterType.HVACAirflow, true);
               ndc = m_familyDocument.FamilyManager.AddParameter("nDuctConnectors", Autodesk.Revit.DB.BuiltInParameterGroup.PG_MECHANICAL_AIRFLOW, Autodesk.Revit.DB.ParameterType.Integer, false);
               m_familyDocument.FamilyManager.Set(ndc, ductCounter);

               try
               {
                  formula = p1.Definition.Name.Trim() + "/" + System.Convert.ToString(ductCounter).Trim();
                  m_familyDocument.FamilyManager.SetFormula(p2, formula);
               }
               catch (System.Exception ex)
               {
                  string errMessage = ex.ToString();
               }
            }
         }
      }

      protected void setConnectorParameters()
      {
         List<CMagiConnector> conList = new List<CMagiConnector>();
         double angle = 0.0;
         double tempValue = 0.0;
         double value = 0.0;
         int conCounter = 0;
         short conNumber = 0;
         short conNumber2 = 0;
         string param = null;

         Unit radiusOp = new Unit();

         Autodesk.Revit.DB.FamilyParameter pm = null;
         // Uses the same skip filter as getProductConnectorInfo, so the 1-based suffixes follow
         // the kept connectors' order in ConList.
         for (conCounter = 0; conCounter < m_gmModelToRfa.ConList.Count; conCounter++)
         {
            CMagiConnector tempCon = m_gmModelToRfa.ConList[conCounter];
            if (!m_productFamily.skipConnector(tempCon.ConTypeID))
               conList.Add(m_gmModelToRfa.ConList[conCounter]);
         }
         CMagiConnector[] tempList = conList.ToArray();
         conNumber = (short)tempList.Length;

         for (short i = 0; i < conNumber; i++)
         {
            CMagiConnector p1 = tempList[i];
            conNumber2 = (short)(i + 1);

            if (conNumber == 1)
               param = "concLocR";
            else
               param = "concLocR" + System.Convert.ToString(conNumber2);

            pm = m_familyDocument.FamilyManager.get_Parameter(param);
            // The millimetre radius is converted to feet and raised to at least 0.01. For example,
            // 0 mm is stored as 0.01 ft.
            tempValue = radiusOp.mmTofeet(p1.ConLocR);
            if (tempValue < 0.01) tempValue = 0.01;
            m_familyDocument.FamilyManager.Set(pm, tempValue);

            if (conNumber == 1)
               param = "concLocTheta";
            else
               param = "concLocTheta" + System.Convert.ToString(conNumber2);

            pm = m_familyDocument.FamilyManager.get_Parameter(param);
            angle = p1.ConcLocTheta;
            // Location angles are rounded to four decimals in degrees before going back to
            // radians. For example, 0.7854 rad ≈ 45.00018° becomes 45.0002°.
            tempValue = (angle / System.Math.PI) * 180;
            tempValue = System.Math.Round(tempValue, 4);
            value = tempValue / 180 * System.Math.PI;
            m_familyDocument.FamilyManager.Set(pm, value);

            if (conNumber == 1)
               param = "concLocPhi";
            else
               param = "concLocPhi" + System.Convert.ToString(conNumber2);

            pm = m_familyDocument.FamilyManager.get_Parameter(param);
            angle = p1.ConcLocPhi;
            tempValue = (angle / System.Math.PI) * 180;
            tempValue = System.Math.Round(tempValue, 4);
            value = tempValue / 180 * System.Math.PI;
            m_familyDocument.FamilyManager.Set(pm, value);

            if (conNumber == 1)
               param = "concDirTheta";
            else
               param = "concDirTheta" + System.Convert.ToString(conNumber2);

            pm = m_familyDocument.FamilyManager.get_Parameter(param);
            angle = p1.ConcDirTheta;
            tempValue = (angle / System.Math.PI) * 180;
            // Direction angles are rounded to whole degrees. For example, 1.5700 rad ≈ 89.954°
            // becomes 90°, stored as 1.570796.
            tempValue = System.Math.Round(tempValue);
            value = tempValue / 180 * System.Math.PI;
            m_familyDocument.FamilyManager.Set(pm, value);

            if (conNumber == 1)
               param = "concDirPhi";
            else
               param = "concDirPhi" + System.Convert.ToString(conNumber2);

            pm = m_familyDocument.FamilyManager.get_Parameter(param);
            angle = p1.ConcDirPhi;
            tempValue = (angle / System.Math.PI) * 180;
            tempValue = System.Math.Round(tempValue);
            value = tempValue / 180 * System.Math.PI;
            m_familyDocument.FamilyManager.Set(pm, value);
         }
      }

      protected void createConnectors()
      {
         // Creates all product connectors, but only when the on-demand option is set.
         if (m_productFamily.options.connectorsOnDemandAdd)
         {
            foreach (CRevFamilyConnector rfaConnector in m_productFamily.rfaConnectors)
            {
               rfaConnector.revApplication = m_app;
               rfaConnector.familyDocument = m_familyDocument;
               rfaConnector.create();
            }
         }
      }

      protected void findAndDeleteNestedFamily(Autodesk.Revit.DB.Document doc, string symbolName)
      {
         Autodesk.Revit.DB.FamilySymbol nestedFamilySymbol = null;
         nestedFamilySymbol = CElementIter.findFamilySymbol(doc, Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel, symbolName, symbolName);

         // Deletes the whole family the found type belongs to, together with all its types.
         // Nothing happens when no match is found.
         if (nestedFamilySymbol != null)
            doc.Delete(nestedFamilySymbol.Family.Id);
      }

      protected override bool runPostHandlings()
      {
         bool retVal = true;

         // retVal is still true here, so the result is that of changeConnectorSettings.
         retVal = retVal && changeConnectorSettings();

         return retVal;
      }

      [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Closes the geometry document and disposes the converter, then disposes the base in
            // finally.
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
