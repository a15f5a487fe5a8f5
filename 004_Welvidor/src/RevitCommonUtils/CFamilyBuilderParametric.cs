/*
 * Builds a parametric family from the product's native Q model. The first addType fills the family
 * document with parameters, geometry, connectors and post-handlings. loadToProject then loads that
 * family into the project and keeps it in m_familyInProject. Each later addType duplicates a type
 * of the loaded family and writes that size's values into the copy. The calls must therefore run
 * in this order: addType for the first type, then loadToProject, then addType for each further
 * size, because duplicateType returns false while no family has been loaded. Connector sizes and
 * places live in parameters numbered by the connector's position in the list, and every method
 * that takes the native model deletes it before returning.
 */
namespace Welvidor.RevitCommonUtils
{
   using Welvidor.RevitAPI.Element;
   using WelvidorRevitAPI151;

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
         // The first type builds the family document itself. Later types only copy a type of the
         // project family, which loadToProject has already loaded.
         if (m_isFirstType == true)
         {           
            // Parameters go in their own committed transaction. createGeometry starts transactions
            // of its own, and Revit allows only one open transaction per document, so it is called
            // only after t1 has been committed.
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
                  // Returning here skips the post-handling transaction. The parameters committed
                  // in t1 stay in the family document.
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
               // The post-handling result does not affect what addType returns.
               runPostHandlings();
               
               t3.Commit();
            }
            retVal = true;
         }         
         else
            retVal = duplicateType();
         return retVal;
      }

      /// <summary>
      /// Returns the project type for this product's size, or null when the family is not loaded or
      /// no type has the wanted name. The family is loaded only for the first type; later calls
      /// reuse m_familyInProject.
      /// </summary>
      public override Autodesk.Revit.DB.FamilySymbol loadToProject(Autodesk.Revit.DB.Document project, ref Autodesk.Revit.DB.Transaction projDocTr)
      {
         Autodesk.Revit.DB.FamilySymbol symbol = null;
         Autodesk.Revit.DB.FamilySymbol returnData;

         // The caller's project transaction is committed before the load and restarted afterwards,
         // which is why it is passed by ref. If it was open on entry, it is open again on return.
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
            // The family name is set on every call, including calls where the family was loaded
            // earlier.
            m_familyInProject.Name = m_productFamily.familyName;
            // Types are compared by name. The first type whose name equals symbolName is returned.
            foreach (Autodesk.Revit.DB.FamilySymbol fSym in m_familyInProject.Symbols())
            {
               symbol = fSym;
               if(symbol.Name == m_productFamily.symbolName)
               {
                  return symbol;
               }
            }
            returnData = null;
         }
         return returnData;
      }

      /// <summary>
      /// Parametric geometry from the product's Q model (CQmd2013ToRfa: family parameters, solids with labelled
      /// dimensions, formulas and visibility parameters), then a connector per connection point of the model.
      /// </summary>
      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      protected unsafe bool createGeometry()
      {
         Welvidor.Revit.CQmodel* qm = null;
         CQmodelRfa* qmr = null;
         CQmdToRfaConnectorManager connMgr = null;
         CRevFamilyConnector rfaCon = null;
         System.Collections.Generic.Dictionary<CRevFamilyConnector, string[]> sizeParams = new System.Collections.Generic.Dictionary<CRevFamilyConnector, string[]>();
         double* xyz = stackalloc double[3];
         bool retVal = false;

         // The native model is deleted in the finally block on every exit after the try begins.
         // The early return below happens before there is anything to delete.
         qm = CQbase.qmodel(m_qb);
         if (qm == null)
         {
            m_app.WriteJournalComment("CFamilyBuilderParametric/createGeometry: no parametric model for " + m_productFamily.productId, false);
            return false;
         }
         try
         {
            using (CQmd2013ToRfa qmdToRfa = new CQmd2013ToRfa(m_app, m_familyDocument, m_projectDocument, qm, m_productFamily))
            {
               // A false result returns from inside try, so the finally block still deletes qm.
               if (qmdToRfa.createGeometry() == false) return false;
            }

            qmr = Welvidor.Revit.CQmodel.rfaModel(qm);
            connMgr = new CQmdToRfaConnectorManager();
            // Walks the connection points through gpp and gox until null. A point gets no
            // connector if the connector manager says it does not exist, or if the product skips
            // its type id.
            for (Welvidor.Revit.CQmrConnectionPoint* c = Module1.gpp(qmr); c != null; c = Module1.gox(c))
            {
               if (!connMgr.connectorExist(qmr, c) || m_productFamily.skipConnector(Module1.gpb(c))) continue;

               rfaCon = new CRevFamilyConnector();
               rfaCon.qmdTypeID = Module1.gpb(c);
               rfaCon.qmdTypeIdByQModel = Module1.gpb(c);
               Welvidor.Revit.CQmrConnectionPoint.position(c, xyz);
               // Positions are divided by 304.8 to turn millimetres into Revit's feet. For
               // example, 152.4 becomes 0.5. Directions are only normalized.
               rfaCon.origin = new Autodesk.Revit.DB.XYZ(xyz[0] / 304.8, xyz[1] / 304.8, xyz[2] / 304.8);
               Welvidor.Revit.CQmrConnectionPoint.direction(c, xyz);
               rfaCon.direction = new Autodesk.Revit.DB.XYZ(xyz[0], xyz[1], xyz[2]).Normalize();
               // Picks an axis that is not close to parallel with the direction. A direction of
               // (1,0,0) has |X| = 1 ≥ 0.9 and gets BasisY; (0,0,1) gets BasisX.
               rfaCon.qmdNormal = (System.Math.Abs(rfaCon.direction.X) < 0.9) ? Autodesk.Revit.DB.XYZ.BasisX : Autodesk.Revit.DB.XYZ.BasisY;
               rfaCon.rotation = 0.0;
               rfaCon.isParametricRfa = true;
               // When gpc is true the connector keeps one size name (from gpe), otherwise two
               // (from gpf and gpg). The names are keyed by connector so later loops can look them
               // up.
               sizeParams[rfaCon] = Module1.gpc(c) ? new string[] { new string(Module1.gpe(c)) } : new string[] { new string(Module1.gpf(c)), new string(Module1.gpg(c)) };
               m_productFamily.addRfaConnector(rfaCon);
            }
            m_productFamily.setConnectorParams(m_familyDocument);
            // The size parameters are attached to each connector before create() runs in the loop
            // below.
            addConnectorSizeParams(sizeParams);

            foreach (CRevFamilyConnector connector in m_productFamily.rfaConnectors)
            {
               connector.revApplication = m_app;
               connector.familyDocument = m_familyDocument;
               // A connector that is not created is written to the journal and the loop goes on.
               // createGeometry still succeeds.
               if (!connector.create())
                  m_app.WriteJournalComment("CFamilyBuilderParametric/createGeometry: connector " + connector.qmdTypeID + " not created", false);
            }

            // Radii and places are written to the current type after the connectors exist. The
            // lambda skips any place parameter it cannot find by name.
            using (Autodesk.Revit.DB.Transaction tr = new Autodesk.Revit.DB.Transaction(m_familyDocument, "Connector sizes"))
            {
               tr.Start();
               setConnectorRadii(sizeParams);
               setConnectorPlaces(m_productFamily.rfaConnectors, (name, value) =>
               {
                  Autodesk.Revit.DB.FamilyParameter p = m_familyDocument.FamilyManager.get_Parameter(name);
                  if (p != null) m_familyDocument.FamilyManager.Set(p, value);
               });
               tr.Commit();
            }
            retVal = true;
         }
         catch (System.Exception e)
         {
            // Any exception is written to the journal with its stack trace and becomes a false
            // result.
            m_app.WriteJournalComment("CFamilyBuilderParametric/createGeometry:\n" + e.ToString(), false);
            retVal = false;
         }
         finally
         {
            NativeModule.delete(qm);
         }
         return retVal;
      }

      /// <summary>
      /// Sizes of the connectors from the model's size parameters: a round one's radius by the formula "D / 2" in
      /// MC_R (numbered when there are more), a rectangular one's width and height by the W and H parameters.
      /// </summary>
      private void addConnectorSizeParams(System.Collections.Generic.Dictionary<CRevFamilyConnector, string[]> sizeParams)
      {
         string[] names = null;
         int i = 0;

         foreach (CRevFamilyConnector connector in m_productFamily.rfaConnectors)
         {
            // i counts every connector in the list, including those with no size names, so
            // numbering follows list position. For example, with three connectors where the second
            // has two names, the others get MC_R1 and MC_R3.
            i++;
            if (!sizeParams.TryGetValue(connector, out names)) continue;
            if (names.Length == 1)
            {
               // One name means a new radius parameter with the formula "name / 2", for example "D
               // / 2". Its parameter type is duct size for type ids below 300 and pipe size
               // otherwise.
               connector.connectorParamsAdd(Autodesk.Revit.DB.BuiltInParameter.CONNECTOR_RADIUS,
                  new CRevFamilyParam(radiusParamName(i), (connector.qmdTypeID < 300) ? Autodesk.Revit.DB.ParameterType.HVACDuctSize : Autodesk.Revit.DB.ParameterType.PipeSize,
                     Autodesk.Revit.DB.BuiltInParameterGroup.PG_MECHANICAL, false, names[0] + " / 2"));
            }
            else
            {
               // Two names are tied straight to the connector's width and height, in that order.
               // No new parameter is added.
               connector.connectorParamsAdd(Autodesk.Revit.DB.BuiltInParameter.CONNECTOR_WIDTH, names[0]);
               connector.connectorParamsAdd(Autodesk.Revit.DB.BuiltInParameter.CONNECTOR_HEIGHT, names[1]);
            }
         }
      }

      private string radiusParamName(int connectorNumber)
      {
         // The name has no suffix when the product has a single connector, otherwise the 1-based
         // position, for example MC_R2. It must count the same way as the two loops that call it.
         return (m_productFamily.rfaConnectors.Count > 1) ? "MC_R" + System.Convert.ToString(connectorNumber) : "MC_R";
      }

      /// <summary>
      /// The current type's connector radii: half their diameter parameters.
      /// </summary>
      private void setConnectorRadii(System.Collections.Generic.Dictionary<CRevFamilyConnector, string[]> sizeParams)
      {
         Autodesk.Revit.DB.FamilyManager familyMgr = m_familyDocument.FamilyManager;
         Autodesk.Revit.DB.FamilyParameter radius = null, diameter = null;
         string[] names = null;
         int i = 0;

         foreach (CRevFamilyConnector connector in m_productFamily.rfaConnectors)
         {
            i++;
            // Connectors with no size entry, or with two names, have no radius parameter and are
            // skipped.
            if (!sizeParams.TryGetValue(connector, out names) || names.Length != 1) continue;
            radius = familyMgr.get_Parameter(radiusParamName(i));
            diameter = familyMgr.get_Parameter(names[0]);
            // The value is set only when both parameters exist and the current type has a diameter
            // value. A diameter of 0.5 ft gives a radius of 0.25.
            if (radius != null && diameter != null && familyMgr.CurrentType.AsDouble(diameter) != null)
               familyMgr.Set(radius, familyMgr.CurrentType.AsDouble(diameter).Value / 2.0);
         }
      }

      /// <summary>
      /// The next size as a new type of the family in the project: a copy of its first type with the values of the
      /// size's model variables, connector radii (QmdConnectorList) and rfa parameters.
      /// </summary>
      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      protected unsafe bool duplicateType()
      {
         Autodesk.Revit.DB.FamilySymbol baseSymbol = null, newSymbol = null;
         Autodesk.Revit.DB.Parameter param = null;
         Welvidor.Revit.CQmodel* qm = null;
         CQmodelRfa* qmr = null;
         string[] connectorList = null;

         // Requires loadToProject to have loaded the family. The first type the enumeration yields
         // serves as the base for every copy.
         if (m_familyInProject == null) return false;
         foreach (Autodesk.Revit.DB.FamilySymbol fSym in m_familyInProject.Symbols())
         {
            baseSymbol = fSym;
            break;
         }
         if (baseSymbol == null) return false;

         qm = CQbase.qmodel(m_qb);
         try
         {
            // The new type starts as a copy of the base type. The loops below overwrite only the
            // parameters the model names.
            newSymbol = (Autodesk.Revit.DB.FamilySymbol)baseSymbol.Duplicate(m_productFamily.symbolName);
            if (qm != null)
            {
               qmr = Welvidor.Revit.CQmodel.rfaModel(qm);
               // Each model variable is matched to a type parameter by name. Variables with no
               // such parameter, or only a read-only one, are ignored.
               for (Welvidor.Revit.CQmrVariable* v = Module1.gpl(qmr); v != null; v = Module1.gmv(v))
               {
                  param = newSymbol.LookupParameter(new string(Module1.gmw(v)));
                  if (param == null || param.IsReadOnly) continue;
                  // Codes 1 and 2 are cast to int, which truncates 2.7 to 2. Code 3 is stored as
                  // is. Code 4 is multiplied by π/180, so 90 becomes 1.5708. Every other code is
                  // divided by 304.8, so 609.6 becomes 2.0.
                  switch (Welvidor.Revit.CQmrVariable.type(v))
                  {
                     case 1: case 2: param.Set((int)Module1.gmy(v)); break;
                     case 3: param.Set(Module1.gmy(v)); break;
                     case 4: param.Set(Module1.gmy(v) * System.Math.PI / 180.0); break;
                     default: param.Set(Module1.gmy(v) / 304.8); break;
                  }
               }

               param = newSymbol.LookupParameter("QmdConnectorList");
               // The list alternates a connection type id and the name of its radius parameter.
               // For example, "201;MC_R1;202;MC_R2" yields the pairs (201, MC_R1) and (202,
               // MC_R2).
               connectorList = (param != null && param.AsString() != null) ? param.AsString().Split(';') : new string[0];
               // Stepping by two with i + 1 < Length ignores a trailing id that has no name.
               for (int i = 0; i + 1 < connectorList.Length; i += 2)
               {
                  param = newSymbol.LookupParameter(connectorList[i + 1]);
                  for (Welvidor.Revit.CQmrConnectionPoint* c = Module1.gpp(qmr); c != null && param != null && !param.IsReadOnly; c = Module1.gox(c))
                  {
                     // The type id is compared as text, and only points with gpc true qualify. The
                     // first match sets the radius and ends the search.
                     if (System.Convert.ToString(Module1.gpb(c)) == connectorList[i] && Module1.gpc(c))
                     {
                        // The radius is half the named variable's value in feet. For example, 250
                        // gives 250 / 304.8 / 2 ≈ 0.41.
                        param.Set(variableValue(qmr, new string(Module1.gpe(c))) / 304.8 / 2.0);
                        break;
                     }
                  }
               }
            }
            // Places come from a fresh list sorted by type id, so each suffix here follows type id
            // order.
            if (qm != null) setConnectorPlaces(modelConnectors(qmr), (name, value) =>
            {
               Autodesk.Revit.DB.Parameter p = newSymbol.LookupParameter(name);
               if (p != null) p.Set(value);
            });
            // setParamsFamilySymbol receives the new type by ref, and the result becomes
            // m_currentType.
            setParamsFamilySymbol(m_productFamily, ref newSymbol);
            m_currentType = newSymbol;
            return true;
         }
         catch (System.Exception e)
         {
            // On any failure the error is written to the journal with the type name and false is
            // returned. The finally block still frees qm.
            m_app.WriteJournalComment("CFamilyBuilderParametric/duplicateType: " + m_productFamily.symbolName + "\n" + e.ToString(), false);
            return false;
         }
         finally
         {
            if (qm != null) NativeModule.delete(qm);
         }
      }

      /// <summary>
      /// The connectors' places (a type's values of their holders' parameters concLocR, concLocTheta, concLocPhi, concDirTheta
      /// and concDirPhi, numbered when there are more) as the static builder sets them from its connection points.
      /// </summary>
      private void setConnectorPlaces(System.Collections.Generic.List<CRevFamilyConnector> connectors, System.Action<string, double> setValue)
      {
         // The setter decides where values go. createGeometry passes one that writes the family's
         // current type; duplicateType passes one that writes a project type's parameters.
         for (int i = 0; i < connectors.Count; i++)
         {
            CMagiConnector place = connectors[i].convertToMagiConnector();
            // The suffix is empty for a single connector, otherwise the 1-based index: concLocR1,
            // concLocR2, and so on.
            string suffix = (connectors.Count > 1) ? System.Convert.ToString(i + 1) : "";
            // Only the radius is converted from millimetres to feet. The four angles are passed on
            // unchanged.
            setValue("concLocR" + suffix, place.ConLocR / 304.8);
            setValue("concLocTheta" + suffix, place.ConcLocTheta);
            setValue("concLocPhi" + suffix, place.ConcLocPhi);
            setValue("concDirTheta" + suffix, place.ConcDirTheta);
            setValue("concDirPhi" + suffix, place.ConcDirPhi);
         }
      }

      /// <summary>
      /// The model's connection points (of the size selected) that the family keeps, in type id order.
      /// </summary>
      private unsafe System.Collections.Generic.List<CRevFamilyConnector> modelConnectors(CQmodelRfa* qmr)
      {
         System.Collections.Generic.List<CRevFamilyConnector> connectors = new System.Collections.Generic.List<CRevFamilyConnector>();
         CQmdToRfaConnectorManager connMgr = new CQmdToRfaConnectorManager();
         double* xyz = stackalloc double[3];

         for (Welvidor.Revit.CQmrConnectionPoint* c = Module1.gpp(qmr); c != null; c = Module1.gox(c))
         {
            // Uses the same filter as createGeometry, so both see the same set of connection
            // points.
            if (!connMgr.connectorExist(qmr, c) || m_productFamily.skipConnector(Module1.gpb(c))) continue;
            CRevFamilyConnector rfaCon = new CRevFamilyConnector();
            rfaCon.qmdTypeID = Module1.gpb(c);
            Welvidor.Revit.CQmrConnectionPoint.position(c, xyz);
            rfaCon.origin = new Autodesk.Revit.DB.XYZ(xyz[0] / 304.8, xyz[1] / 304.8, xyz[2] / 304.8);
            Welvidor.Revit.CQmrConnectionPoint.direction(c, xyz);
            rfaCon.direction = new Autodesk.Revit.DB.XYZ(xyz[0], xyz[1], xyz[2]).Normalize();
            connectors.Add(rfaCon);
         }
         // Sorting by type id fixes the numbering that setConnectorPlaces applies.
         connectors.Sort(CRevFamilyConnector.sortByTypeId);
         return connectors;
      }

      private unsafe double variableValue(CQmodelRfa* qmr, string name)
      {
         for (Welvidor.Revit.CQmrVariable* v = Module1.gpl(qmr); v != null; v = Module1.gmv(v))
         {
            // A linear search that returns the first variable with that name.
            if (new string(Module1.gmw(v)) == name) return Module1.gmy(v);
         }
         // A missing name gives 0.0, so a radius computed from it comes out as 0.
         return 0.0;
      }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      protected bool renameParameters()
      {
         bool retVal = true;
         Autodesk.Revit.DB.FamilyParameter p1 = null, p2 = null;

         // GetType is compared for equality, so subclasses of these families do not match. Any
         // other family returns true without changes.
         if (m_productFamily.GetType() == typeof(CAirTerminalFamily))
         {
            p1 = m_familyDocument.FamilyManager.get_Parameter("CL");
            if (p1 != null)
            {
               // CL and CA are renamed. If either is missing the result is false, but the other is
               // still handled.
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

         return retVal;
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
            // CA_ is removed only when it has no formula. If it exists with a formula it stays,
            // and the result is still true.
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

            // Each of the four names is removed if present. Each missing one makes the result
            // false, and the loop still goes on.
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

         // INIT_TEMP is removed for every family type, not only the three listed above.
         p1 = m_familyDocument.FamilyManager.get_Parameter("INIT_TEMP");
         if (p1 != null)
         {
            m_familyDocument.FamilyManager.RemoveParameter(p1);
            retVal = retVal && true;
         }
         else retVal = retVal && false;

         return retVal;
      }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      protected override bool runPostHandlings()
      {
         bool retVal = true;

         // The call is on the left of &&, so every handler runs even after an earlier one has
         // returned false.
         retVal = renameParameters() && retVal;
         retVal = changeConnectorSettings() && retVal;
         retVal = removeParameters() && retVal;

         return retVal;
      }

      [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Cleanup of this class comes first. The base Dispose runs in finally so it happens
            // even if that cleanup throws.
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
