/*
 * Builds the content of a 2D symbol inside a Revit family document: model lines from curves, thin
 * filled extrusions, sized text notes, and the family name. Each public method opens its own
 * CTransaction on the current family document, does nothing unless the owner family's category is
 * Generic Model, and commits only when something was actually created, otherwise rolling back. The
 * family document is the only shared state; it is set by the constructor or the write-only
 * property, and the creation factory and CSupport helper are fetched again on every call. Text
 * notes additionally need the level view found by getView.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Welvidor.SymbolUtils.Utility;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Element;

namespace Welvidor.SymbolUtils.Creation
{
    /// <summary>
    /// Class for new static 2D-Generic symbol creation from a family templates with category 
    /// operation. Just creates curvearray which can be sended within a loop from code.
    /// </summary>
    internal class CStatic2D
    {
        /// <summary>
        /// Taken from the current document's FamilyCreate at the start of each creating method, so
        /// a document swapped in through the property is picked up on the next call.
        /// </summary>
        private Autodesk.Revit.Creation.FamilyItemFactory   creationFamily;
        private CSupport            util;
        private Document            m_familyDocument;
        private int                 m_errCount      = 0;
        private string              m_errorInfo;
       
 
        /// <summary>
        /// Constructor sets the family document in which the 2D symbol geometry is created.
        /// </summary>
        /// <param name="familyDocument">Revit family document</param>
        public CStatic2D(Document familyDocument)
        {
            m_familyDocument = familyDocument;
        }

        /// <summary>
        /// Write-only so the same instance can be pointed at another family document between calls;
        /// all later transactions and category checks use the new document.
        /// </summary>
        public Document familyDocument
        {
            set { m_familyDocument = value; }
        }

        public int errCount { get { return m_errCount; } }

        public string errInfo { get { return m_errorInfo; } }    

        
        /// <summary>
        /// Methode creates 2DModelCurves from CurveArray oboject
        /// </summary>
        /// <param name="curveArr">CurveArray object which contains 2d schematic symbol geometry curves</param>
        /// <returns>true, if ModelCurveArray with at least one curve was created else false</returns>
        #region method createModelCurves(CurveArray curveArr)
        public bool createModelCurves(CurveArray curveArr)
        {
            CTransaction transaction = null;
            Parameter isRefPlaneCurve;
            bool retBool = false;
            System.Collections.IEnumerator iter = null;
            ModelCurveArray localCurveArr = null;
            ModelCurve curve = null;
            SketchPlane plane = null;
            isRefPlaneCurve = null;

            using (transaction = new CTransaction(m_familyDocument, "Family Document 01"))
            {
                creationFamily = m_familyDocument.FamilyCreate;
                util = new CSupport();
                // Creation only goes ahead for a Generic Model family with at least one input
                // curve; any other case goes straight to the rollback branch and returns its
                // result.
                if ( (m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel) && !curveArr.IsEmpty)
                {
                    transaction.start();
                    // A fresh sketch plane from CSupport is created for this call, and all curves
                    // in the array are placed on it in one NewModelCurveArray call.
                    plane = util.createSketchPlane(m_familyDocument);
                    localCurveArr = creationFamily.NewModelCurveArray(curveArr, plane);
                    iter = localCurveArr.GetEnumerator();
                    try
                    {
                        // The enumerator is walked by hand and disposed in the finally block, so
                        // it is released even if reading or setting a parameter throws.
                        while (iter.MoveNext())
                        {
                            curve = (ModelCurve)iter.Current;
                            isRefPlaneCurve = curve.get_Parameter(BuiltInParameter.CURVE_IS_REFERENCE_LINE);
                            // Only a curve whose reference-line flag exists, is writable and is
                            // currently set gets the flag cleared, turning it back into an
                            // ordinary model line; read-only or already-cleared flags are left
                            // alone.
                            if (isRefPlaneCurve != null && !isRefPlaneCurve.IsReadOnly && (isRefPlaneCurve.AsInteger() != 0))
                            {
                                isRefPlaneCurve.Set(0);
                            }
                        }
                    }
                    finally
                    {
                        IDisposable disposable = iter as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    // The transaction is kept only if at least one model curve came back; the
                    // method returns whatever commit or rollBack reports, so true means a
                    // committed set of curves.
                    if ((localCurveArr != null) && (localCurveArr.Size != 0))
                    {
                        retBool = transaction.commit();
                    }
                    else
                    {
                        retBool = transaction.rollBack();
                    }
                }
                else
                {
                    retBool = transaction.rollBack();
                }
                return retBool;
            }//Using End
        }//Methods End
        #endregion
 
        /// <summary>
        /// Methode creates Extrusion for open shapes from a list of CurveArrArrays
        /// </summary>
        /// <param name="shapes">List of valid CurveArrArrays to be used as boundaries for extrusion creation</param>
        /// <returns>true=Extrusions created and committed, false=no Extrusion created</returns>
        #region method create2DShapes(List<CurveArrArray> shapes)
        public bool create2DShapes(List<CurveArrArray> shapes)
        {
            bool retBool = true;
            CTransaction transaction = null;
            Extrusion fillPatt = null;
            Category genModelCat;
            CategoryNameMap genModelCatMap;
            Category newGenModelCat;
            SketchPlane sketchPlane = null;

            using (transaction = new CTransaction(m_familyDocument, "Family Document 02"))
            {
                creationFamily = m_familyDocument.FamilyCreate;
                util = new CSupport();
                // Requires a Generic Model family and a non-empty list; an empty list or other
                // category rolls back and returns that result.
                if ((m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel) && (shapes.Count > 0))
                {
                    retBool = true;
                    transaction.start();
                    foreach (CurveArrArray shape in shapes)
                    {
                        // One empty CurveArrArray anywhere in the list sets the flag to false, and
                        // later shapes cannot set it back, so the whole batch is rolled back.
                        // Example: shapes [A, empty] creates A's extrusion, then discards it and
                        // returns the rollback result.
                        if (shape.Size > 0)
                        {
                            // Each shape gets its own new sketch plane and becomes a solid
                            // extrusion created with depth 2.0, whose end offset is then replaced
                            // by the small fixed value on the next line.
                            sketchPlane = util.createSketchPlane(m_familyDocument);
                            fillPatt = creationFamily.NewExtrusion(true, shape, sketchPlane, 2.0);
                            fillPatt.EndOffset = 0.006561679790026247d;
                            genModelCat = m_familyDocument.OwnerFamily.FamilyCategory;
                            genModelCatMap = genModelCat.SubCategories;
                            // The extrusion is moved to the subcategory named "magi2D" of the
                            // family's own category, looked up by name in its SubCategories map.
                            newGenModelCat = genModelCatMap["magi2D"];
                            fillPatt.Subcategory = newGenModelCat;
                            if (fillPatt != null)
                            {
                                retBool = retBool & true;
                            }
                            else
                            {
                                retBool = false;
                            }
                        }
                        else
                        {
                            retBool = false;
                        }
                    }//Foreach End
                    if (retBool == true)
                    {
                        return transaction.commit();
                    }
                    else
                    {
                        return transaction.rollBack();
                    }
                }//First Else Branch
                else
                {
                    return transaction.rollBack();
                }
            }//First Using End
       }//First Method End
        #endregion
   


        /// <summary>
        /// Methode creates TextNotes in Family Target-Document
        /// </summary>
        /// <param name="textNoteDataList">List of TextNoteCreationData, where each TextNoteCreationData 
        /// contains Origin,BaseDirection,UpDirection,Text</param>
        /// <returns>true = at least one TextNote created in Target-Document and committed. 
        /// Else = false.</returns>
        #region method createTextNotes(List<TextNoteCreationData> textNoteDataList)
        public bool createTextNotes(List<TextNoteCreationData> textNoteDataList)
        {
            TextNoteType ntS = null;
            CTransaction transaction = null;
            int noteTypeCount = 0;
            TextNote note;
            Parameter parTextSize;

            // The view is looked up before the transaction is opened; for a non-Generic Model
            // family or an empty list nothing is opened and false is returned.
            if ((m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel) && (textNoteDataList.Count > 0))
            {
                Autodesk.Revit.DB.View v = getView();
                using (transaction = new CTransaction(m_familyDocument, "Family Document 03"))
                {
                    creationFamily = m_familyDocument.FamilyCreate;
                    transaction.start();
                    bool isNtInsertAdded = false;
                    ntS = null;
                    noteTypeCount = 1;

                    // Without a level view no note is created, the flag stays false and the
                    // transaction is rolled back.
                    if ((textNoteDataList.Count > 0) && (v != null))
                    {
                        foreach (TextNoteCreationData td in textNoteDataList)
                        {
                            note = creationFamily.NewTextNote(v, td.origin, td.baseVec, td.upVec, td.textSize, td.textAlign, td.text);
                            if (note != null)
                            {
                                // The size in feet is converted to millimetres rounded to one
                                // decimal for the type name. Example: textSize 0.0082 ft gives
                                // 0.0082 × 304.8 = 2.49936, rounded to 2.5, so the first type is
                                // named "Type 1 2.5 mm".
                                double textSizeMm = Math.Round(td.textSize * 304.8, 1);

                                // The first created note renames and resizes the type it was
                                // given; every later note duplicates its current type under a new
                                // numbered name, so each note ends up with its own type and size.
                                if (ntS == null)
                                {
                                    ntS = note.TextNoteType;
                                    ntS.Name = "Type " + noteTypeCount + " " + textSizeMm + " mm";
                                    parTextSize = ntS.get_Parameter(BuiltInParameter.TEXT_SIZE);
                                    if (parTextSize != null)
                                    {
                                        parTextSize.Set(td.textSize);
                                    }
                                    note.TextNoteType = ntS;
                                    noteTypeCount = noteTypeCount + 1;
                                }
                                else
                                {
                                    // The running counter in the name keeps duplicated type names
                                    // distinct even when two notes share the same size, e.g. "Type
                                    // 2 2.5 mm" and "Type 3 2.5 mm".
                                    ntS = (TextNoteType)note.TextNoteType.Duplicate("Type " + noteTypeCount + " " + textSizeMm + " mm");
                                    parTextSize = ntS.get_Parameter(BuiltInParameter.TEXT_SIZE);
                                    if (parTextSize != null)
                                    {
                                        parTextSize.Set(td.textSize);
                                    }
                                    note.TextNoteType = ntS;
                                    noteTypeCount = noteTypeCount + 1;
                                }
                                isNtInsertAdded = true;
                            }
                        }//First Loop End
                    }//First If Branch End
                    // Commit happens if at least one note was created; its result is returned.
                    // After a rollback control falls through to the final false.
                    if (isNtInsertAdded == true)
                    {
                        return transaction.commit();
                    }
                    else
                    {
                        transaction.rollBack();
                    }
                }//First Using End
            }//First If Branch End
            return false;
        }//Methods End
        #endregion

        /// <summary>
        /// Renames the owner family to the part of the symbol name before the first ';', e.g.
        /// "3-SU-007;existing_installation;basic;Symbol_3/6,7" gives "3-SU-007", and returns the
        /// same document. For a non-Generic Model family no transaction is started and null is
        /// returned.
        /// </summary>
        public Document setSymbolName(string syName)
        {
            CTransaction transaction = null;

            using (transaction = new CTransaction(this.m_familyDocument, "Family Document 04"))
            {
                if (m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                {
                    transaction.start();
                    // Split always yields at least one element, so a name without ';' is used
                    // whole.
                    m_familyDocument.OwnerFamily.Name = syName.Split(';')[0];
                    transaction.commit();
                    return m_familyDocument;
                }
                else
                {
                    return null;
                }
            }
        }



        /// <summary>
        /// Method returns reference level view by selecting one of the available views with level association
        /// </summary>
        /// <returns>View object = level view with a association to level</returns>
        private Autodesk.Revit.DB.View getView()
        {
            List<Element> viewList = null;

            if (m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
            {
                // The first element CElementIter returns for the views category with the text
                // "Ref. Level" is used and cast to View; the list order decides which one is
                // chosen if several are found.
                viewList = CElementIter.findElements(m_familyDocument, BuiltInCategory.OST_Views, "Ref. Level");
                if (viewList.Count > 0)
                {
                    return (Autodesk.Revit.DB.View)viewList[0];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }//Methods End

    }//Class End
}//Namespace End
