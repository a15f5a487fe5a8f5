/*
 * Builds or updates a Revit family for one product and loads it into the project document. The
 * static factory checks whether a family with the product's category and name is already in the
 * project. It then returns either a static or a parametric subclass. Callers use
 * checkSymbolFromProject to reuse or reopen an existing family. The subclass adds types, and
 * add2DSymbol, the parameter setters and the connector helpers shape the family document.
 * loadToProject then moves that document into the project and closes it. The project-side
 * Transaction is passed by ref and is committed and restarted around steps that open or load
 * family documents, so callers get it back started.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;

using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Common;
using Welvidor.RevitAPI.Document;
using Welvidor.SymbolUtils;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
    public abstract partial class CFamilyBuilder : IDisposable
    {
        /// <summary>
        /// Used by every journal write in this class, including the error paths of loading and
        /// editing families.
        /// </summary>
        protected Autodesk.Revit.ApplicationServices.Application m_app;
        /// <summary>
        /// Folder of family templates; add2DSymbol also derives the operating-range file path from
        /// it by text replacement.
        /// </summary>
        protected string m_templateFolder;

        /// <summary>
        /// family document
        /// </summary>
        protected Autodesk.Revit.DB.Document m_familyDocument;
        /// <summary>
        /// Project the family is checked against and finally loaded into; kept separately because
        /// m_familyDocument is closed and nulled after loading.
        /// </summary>
        protected Autodesk.Revit.DB.Document m_projectDocument;

        /// <summary>
        /// Set to null by the constructor; nothing shown here assigns it later.
        /// </summary>
        protected Autodesk.Revit.DB.FamilySymbol m_currentType;

        /// <summary>
        /// Product description that drives every decision here. Some methods write back into it:
        /// familyGeometryType, symbolName and options.connectorsHasPositionParams.
        /// </summary>
        protected CProductFamily m_productFamily;
        /// <summary>
        /// Starts true and is cleared only when checkSymbolFromProject finds an existing family;
        /// add2DSymbol returns early unless it is still true.
        /// </summary>
        protected bool m_isFirstType; /*first type created into this family*/

        /// <summary>
        /// Raw pointer handed unchanged to the product family's addMagiProductData; this class
        /// never dereferences it.
        /// </summary>
        protected unsafe CQbase * m_qb;

        /// <summary>
        /// Set only on the parametric path of checkSymbolFromProject, where the existing family is
        /// kept instead of being opened for editing.
        /// </summary>
        protected Autodesk.Revit.DB.Family m_familyInProject = null;

        /// <summary>
        /// Implemented by the static and parametric subclasses to add the product type to the
        /// family.
        /// </summary>
        public abstract bool addType();

        /// <summary>
        /// Subclass hook for work after the family has been built.
        /// </summary>
        protected abstract bool runPostHandlings();

        /// <summary>
        /// Only stores its arguments; no family document is opened here, so m_familyDocument stays
        /// null until a subclass or checkSymbolFromProject assigns it.
        /// </summary>
        public unsafe CFamilyBuilder(Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document projectDocument,
            CQbase* qb, string templateFolder, CProductFamily productFamily)
        {
            m_app = application;
            m_qb = qb;
            m_templateFolder = templateFolder;

            m_familyDocument = null;
            m_projectDocument = projectDocument;

            m_productFamily = productFamily;
            m_isFirstType = true;

            m_currentType = null;
        }

        /// <summary>
        /// Chooses the subclass by productFamily.isStatic. Before that it sets
        /// productFamily.familyGeometryType to 1 if any type of an existing family with the same
        /// category and name has a "magiFamilyGeom" parameter. Otherwise that field keeps whatever
        /// value it already had.
        /// </summary>
        public static unsafe CFamilyBuilder getFamilyBuilder(Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document projectDocument,
             CQbase * qb, string templateFolder, CProductFamily productFamily)
        {
            CFamilyBuilder familyBuilder = null;
            Family familyInProject = null;

            familyInProject = CElementIter.findFamily(projectDocument, productFamily.builtInCategory, productFamily.familyName);

            if (familyInProject != null)
            {
                // Stops at the first type carrying the parameter, so a single marked type is
                // enough.
                foreach (var symbol in familyInProject.Symbols())
                {
                    if (symbol.LookupParameter("magiFamilyGeom") != null)
                    {
                        productFamily.familyGeometryType = 1;
                        break;
                    }
                }
            }
             
            if (productFamily.isStatic)
            {
                familyBuilder = new CFamilyBuilderStatic(application, projectDocument, qb, templateFolder, productFamily);
            }
            else
            {
                familyBuilder = new CFamilyBuilderParametric(application, projectDocument, qb, templateFolder, productFamily);
            }

            return familyBuilder;
        }

        public Autodesk.Revit.DB.Document familyDocument
        {
            get { return m_familyDocument; }
        }

        public bool isFirstType
        {
            get { return m_isFirstType; }
        }


        /// <summary>
        /// Returns false when the family cannot be reused: a name clash with another category,
        /// several families with the name, a type with "nSize", or a failure while opening. On
        /// true, symbol is either the matching existing type or left as passed, and the builder is
        /// then set up to add a new type. projDocTr must be started on entry, because the static
        /// path commits it and the deletion below needs it open.
        /// </summary>
        public bool checkSymbolFromProject(ref FamilySymbol symbol, Autodesk.Revit.DB.Document project, ref Transaction projDocTr)
        {
            Family tmpFamily = null;
            List<Family> families = null;

            // The match is by name only; the category is checked right after.
            families = CElementIter.findFamilies(project, m_productFamily.familyName);

            if (families.Count != 0)
            {
                // A single family of another category, or two or more families with this name, is
                // treated as a conflict, since no one family can be picked.
                if ((families.Count == 1 && families[0].FamilyCategory.Id.IntegerValue !=
                    (int)m_productFamily.builtInCategory) || families.Count > 1)
                {
                    MessageBox.Show("Incompatible family with the same family name already exists in project", "MagiCAD", MessageBoxButtons.OK);

                    return false;
                }
                tmpFamily = families[0];

            }

            if (tmpFamily != null)
            {
                // A family with no types is removed from the project; tmpFamily becomes null, so
                // the method falls through to return true and the builder keeps building a new
                // family.
                if (tmpFamily.HasSymbols() == false)
                {
                    project.Delete(tmpFamily.Id);
                    tmpFamily = null;
                }
                else
                {
                    // For these partClassId values the family must be a CRadiatorFamily, since the
                    // cast would otherwise throw. The type is found by productCode, adding the
                    // first connector's pipe size when connectors exist.
                    if ((m_productFamily.partClassId == 301) || (m_productFamily.partClassId == 302))
                    {
                        if (m_productFamily.rfaConnectors == null)
                        {
                            CRadiatorFamily radiatorFamily = (CRadiatorFamily)m_productFamily;
                            symbol = CElementIter.productFamilySymbol(project, tmpFamily, radiatorFamily.productCode);
                        }
                        else if (m_productFamily.rfaConnectors.Count != 0)
                        {
                            var connector = m_productFamily.rfaConnectors[0];
                            CRadiatorFamily radiatorFamily = (CRadiatorFamily)m_productFamily;

                            symbol = CElementIter.productFamilySymbol(project, tmpFamily, radiatorFamily.productCode, connector.pipeSize);

                        }
                    }
                    else
                    {
                        // Every other product type is matched by productId.
                        symbol = CElementIter.productFamilySymbol(project, tmpFamily, m_productFamily.productId);
                    }

                    // A matching type exists, so nothing needs to be built and the family is not
                    // opened.
                    if (symbol != null)
                    {
                        return true;
                    }

                    else
                    {
                        string symbolName = null;

                        // For the radiator ids the loop breaks after its first pass, so only the
                        // first type is checked for "nSize" and no renaming happens.
                        foreach (var sym in tmpFamily.Symbols())
                        {
                            if (sym.LookupParameter("nSize") != null)
                            {
                                MessageBox.Show("This family has been created with an older version of MagiCAD and new types cannot be added to it. Please add the product to dataset with a different rfa name.", "MagiCAD Notice:", MessageBoxButtons.OK);
                                return false;
                            }

                            if ((m_productFamily.partClassId == 301) || (m_productFamily.partClassId == 302))
                            {
                                break;
                            }

                            // Name clash for a non-radiator product: the new type gets the suffix
                            // "-1", e.g. "Grille" becomes "Grille-1". That name is passed through
                            // StaticUtils.increaseNumberEndOfStr while a type with it still exists
                            // in the project, at most once per type in the family.
                            if (sym.Name.Trim() == m_productFamily.symbolName.Trim())
                            {
                                symbolName = m_productFamily.symbolName + "-" + "1";

                                foreach (var symTmp2 in tmpFamily.Symbols())
                                {
                                    if (CElementIter.findFamilySymbol(project, m_productFamily.builtInCategory, m_productFamily.familyName, symbolName) != null)
                                    {
                                        symbolName = StaticUtils.increaseNumberEndOfStr(symbolName);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                // Written back into the product family, so loadToProject later
                                // looks the loaded type up by this new name.
                                m_productFamily.symbolName = symbolName;
                            }
                        }
                    }
                } //end else

                // Checked again because the empty family may have been deleted above.
                if (tmpFamily != null)
                {
                    try
                    {
                        // Marks that types are being added to an existing family, which makes
                        // add2DSymbol skip its 2D and operating-range placement.
                        m_isFirstType = false;

                        if (m_productFamily.isStatic)
                        {
                            // EditFamily is not allowed while the project document has an open
                            // transaction, so it is committed first and restarted after the family
                            // document is opened.
                            projDocTr.Commit();
                            m_familyDocument = project.EditFamily(tmpFamily);
                            projDocTr.Start();
                        }
                        else
                        {
                            m_familyInProject = tmpFamily;
                        }

                        if (m_productFamily.isStatic)
                        {
                            // Whether the reopened family already has connector position
                            // parameters is recorded in options.connectorsHasPositionParams for
                            // later steps; only static families are checked.
                            if (m_familyDocument.FamilyManager.get_Parameter("concLocR") != null || m_familyDocument.FamilyManager.get_Parameter("concLocR1") != null)
                            {
                                m_productFamily.options.connectorsHasPositionParams = true;
                            }
                            else
                            {
                                m_productFamily.options.connectorsHasPositionParams = false;
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any failure while opening is only journaled and reported as false; the
                        // project transaction is not restarted here.
                        m_app.WriteJournalComment("CFamilyBuilder/Edit existing family: " + tmpFamily.Name + "\n" + e.ToString(), false);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the 2D representation to a new family document: air-flow arrows, an operating-range
        /// symbol, a symbol placed from the product data, or a loaded 2D family linked to the 3D
        /// parameters. Returns false after showing a message when loading, associating or placing
        /// fails, or when the user cancels the face-based warning.
        /// </summary>
        public unsafe bool add2DSymbol()
        {

            FamilySymbol familySymbol = null;
            Transaction tr2DSymbol = null;


            Autodesk.Revit.DB.Parameter lengthTypePar2D = null;
            Autodesk.Revit.DB.Parameter minLengthTypePar2D = null;
            Autodesk.Revit.DB.Parameter symbolMinLengthPar2D = null;

            Autodesk.Revit.DB.Parameter heightPar = null;
            Autodesk.Revit.DB.Parameter widthTypePar2D = null;
            Autodesk.Revit.DB.Parameter lengthTypePar2D1 = null;
            Autodesk.Revit.DB.Parameter lengthTypePar2D2 = null;
            Autodesk.Revit.DB.Parameter heightTypePar2D1 = null;
            Autodesk.Revit.DB.Parameter heightTypePar2D2 = null;

            Autodesk.Revit.DB.Parameter offsetParamY2D = null;
            Autodesk.Revit.DB.Parameter offsetParamX2D = null;
            Autodesk.Revit.DB.Parameter offsetParamAng2D = null;

            Autodesk.Revit.DB.Parameter offsetPar2D = null;


            Autodesk.Revit.DB.FamilyParameter mLengthTypeParam2D = null;
            Autodesk.Revit.DB.FamilyParameter minLengthTypeParam2D = null;
            Autodesk.Revit.DB.FamilyParameter mWidthTypeParam2D = null;
            Autodesk.Revit.DB.FamilyParameter mSymbolMinLengthParam2D = null;
            Autodesk.Revit.DB.FamilyParameter mLengthTypeParam2D1 = null;
            Autodesk.Revit.DB.FamilyParameter mLengthTypeParam2D2 = null;
            Autodesk.Revit.DB.FamilyParameter mHeightTypeParam2D1 = null;
            Autodesk.Revit.DB.FamilyParameter mHeightTypeParam2D2 = null;
            FamilyType currentType = null;
            Autodesk.Revit.DB.FamilyParameter mHeightParam = null;



            Autodesk.Revit.DB.FamilyParameter associateOffsetParamY2D = null;
            Autodesk.Revit.DB.FamilyParameter associateOffsetParamX2D = null;
            Autodesk.Revit.DB.FamilyParameter associateOffsetParamAng2D = null;

            // Arrows are added on every call, including when the family already existed; the 2D
            // steps below run only for the first type.
            if (!addAirFlowArrows())
            {
                return false;
            }

            // Only adds 2D family symbol for first 3D family symbol
            if (m_isFirstType == false)
            {
                return true;
            }

            // The operating-range family is placed only for partClassId 501 to 654 with oprType 1,
            // 2 or 3. Its path comes from swapping every "FamilyTemplates" in the template folder
            // for "Design", e.g. "Data\FamilyTemplates" gives
            // "Data\Design\operating_range_all_gen.rfa".
            if ((m_productFamily.partClassId >= 501 && m_productFamily.partClassId <= 654) &&
                (m_productFamily.oprType > 0 && m_productFamily.oprType < 4 && isFirstType == true))
            {
                CFamilyCreator.placeOprTo3DRFA(m_familyDocument, m_templateFolder.Replace("FamilyTemplates", "Design") + string.Format("\\operating_range_all_gen.rfa"),
                    m_productFamily.oprType, m_productFamily.oprRadius_mm, m_productFamily.oprAngle_deg, m_productFamily.hostType, m_productFamily.builtInCategory);
            }

            if (isFirstType == true)
            {
                // A symbol built from mcs2Dsymbol is placed only when no 2D file is given and its
                // shape value differs from 1050. This happens before the 2D transaction starts.
                if (m_productFamily.mcs2Dsymbol != null)
                {
                    if (m_productFamily.twoDFilename == "" || m_productFamily.twoDFilename == null)
                    {
                        if (m_productFamily.mcs2Dsymbol->getCore().getShape() != 1050) //or this organic family
                        {
                            CFamilyCreator.placeSymbolTo3DRFA(m_familyDocument, m_productFamily.partClassId, m_productFamily.mcs2Dsymbol,
                                                              m_productFamily.gmModel, m_templateFolder, 0.0, 0.0);
                        }
                    }
                }

                // Every early return inside this block disposes the transaction without
                // committing, which rolls back the loaded 2D family and any associations. With no
                // 2D file name, an empty transaction is committed.
                using (tr2DSymbol = new Transaction(m_familyDocument, "2D symbol adding"))
                {
                    tr2DSymbol.Start();
       
                    if (m_productFamily.twoDFilename != "" && m_productFamily.twoDFilename != null) //If there is the productFamily has a 2D filename
                    {
                        Autodesk.Revit.DB.Family familyIn2D = null;
                    
                        try
                        {
                            AutomaticFamilyLoadOptions opts = new AutomaticFamilyLoadOptions();
                            // LoadFamily yields the loaded family through the out argument; the
                            // load options are disposed only if they implement IDisposable.
                            m_familyDocument.LoadFamily(m_productFamily.twoDFilename, opts, out familyIn2D);
                            IDisposable disposableOpts = opts as IDisposable;
                            if (disposableOpts != null)
                            {
                                disposableOpts.Dispose();
                            }
                        }
                        catch (System.Exception e)
                        {
                            m_app.WriteJournalComment("CFamilyCreator/Load 2D family: " + m_productFamily.twoDFilename + "\n" + e.ToString(), false);
                            MessageBox.Show("Error: loading 2D file.", "MagiCAD Notice:", MessageBoxButtons.OK);
                            return false;
                        }
                        List<FamilySymbol> familySymbols = new List<FamilySymbol>(familyIn2D.Symbols());

                        // The 2D family must have exactly one type, since that one type is the one
                        // placed and linked.
                        if (familySymbols.Count == 0 || familySymbols.Count > 1)
                        {
                            MessageBox.Show("Error: Too few or too many family symbols (2D).", "MagiCAD Notice:", MessageBoxButtons.OK);
                            return false;
                        }

                        familySymbol = familyIn2D.LookupSymbol();

                        // Each 2D parameter is looked up both on the 2D type and, by the same
                        // name, in this family's FamilyManager. Any pair where either side is
                        // missing is skipped.
                        lengthTypePar2D = familySymbol.LookupParameter("L2D");
                        lengthTypePar2D1 = familySymbol.LookupParameter("L1_2D");
                        lengthTypePar2D2 = familySymbol.LookupParameter("L2_2D");
                        heightTypePar2D1 = familySymbol.LookupParameter("H1_2D");
                        heightTypePar2D2 = familySymbol.LookupParameter("H2_2D");
                        widthTypePar2D = familySymbol.LookupParameter("W2D");
                        minLengthTypePar2D = familySymbol.LookupParameter("L2D_Min");
                        symbolMinLengthPar2D = familySymbol.LookupParameter("Use Minimum Symbol Size");
                        offsetParamY2D = familySymbol.LookupParameter("dY2D");
                        offsetParamX2D = familySymbol.LookupParameter("dX2D");
                        offsetParamAng2D = familySymbol.LookupParameter("ang2D");
                        heightPar = familySymbol.LookupParameter("H2D");

                        mLengthTypeParam2D = m_familyDocument.FamilyManager.get_Parameter("L2D");
                        mLengthTypeParam2D1 = m_familyDocument.FamilyManager.get_Parameter("L1_2D");
                        mLengthTypeParam2D2 = m_familyDocument.FamilyManager.get_Parameter("L2_2D");
                        mHeightTypeParam2D1 = m_familyDocument.FamilyManager.get_Parameter("H1_2D");
                        mHeightTypeParam2D2 = m_familyDocument.FamilyManager.get_Parameter("H2_2D");
                        mWidthTypeParam2D = m_familyDocument.FamilyManager.get_Parameter("W2D");
                        minLengthTypeParam2D = m_familyDocument.FamilyManager.get_Parameter("L2D_Min");
                        mSymbolMinLengthParam2D = m_familyDocument.FamilyManager.get_Parameter("Use Minimum Symbol Size");
                        associateOffsetParamY2D = m_familyDocument.FamilyManager.get_Parameter("dY2D");
                        associateOffsetParamX2D = m_familyDocument.FamilyManager.get_Parameter("dX2D");
                        associateOffsetParamAng2D = m_familyDocument.FamilyManager.get_Parameter("ang2D");
                        mHeightParam = m_familyDocument.FamilyManager.get_Parameter("H2D");

                        try
                        {
                            if (minLengthTypePar2D != null && minLengthTypeParam2D != null)
                            {
                                // Copies the 2D type's minimum length into L2D_Min, then sets the
                                // min-size flag to 1 when the current type's L2D is below it, else
                                // 0. For example, L2D 0.5 against a minimum of 1.0 gives 1.
                                m_familyDocument.FamilyManager.Set(minLengthTypeParam2D, minLengthTypePar2D.AsDouble());

                                if (mLengthTypeParam2D != null && mSymbolMinLengthParam2D != null)
                                {
                                    currentType = m_familyDocument.FamilyManager.CurrentType;

                                    if (currentType != null) // In case there is no types
                                    {
                                        if (currentType.AsDouble(mLengthTypeParam2D).Value < minLengthTypePar2D.AsDouble())
                                        {
                                            m_familyDocument.FamilyManager.Set(mSymbolMinLengthParam2D, 1);
                                        }
                                        else
                                        {
                                            m_familyDocument.FamilyManager.Set(mSymbolMinLengthParam2D, 0);
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            m_app.WriteJournalComment("CFamilyCreator/Set 2D family parameters:\n" + e.ToString(), false);
                            MessageBox.Show("Error: association of 2D and 3D parameters.", "MagiCAD Notice:", MessageBoxButtons.OK);
                            return false;
                        }

                        try
                        {
                            // Associating each 2D type parameter with a family parameter of the
                            // same name makes the 2D symbol follow the family's type values.
                            if ((lengthTypePar2D != null) && (mLengthTypeParam2D != null))
                            {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(lengthTypePar2D, mLengthTypeParam2D);
                            }

                            // The two lengths, and below the two heights, are linked only as a
                            // complete pair, so a family with just one of them gets neither.
                            if ((lengthTypePar2D1 != null) && (mLengthTypeParam2D1 != null) && (lengthTypePar2D2 != null) && (mLengthTypeParam2D2 != null))
                            {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(lengthTypePar2D1, mLengthTypeParam2D1);
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(lengthTypePar2D2, mLengthTypeParam2D2);
                            }

                            if ((heightTypePar2D1 != null) && (mHeightTypeParam2D1 != null) && (heightTypePar2D2 != null) && (mHeightTypeParam2D2 != null))
                            {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(heightTypePar2D1, mHeightTypeParam2D1);
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(heightTypePar2D2, mHeightTypeParam2D2);
                            }

                            if ((widthTypePar2D != null) && (mWidthTypeParam2D != null))
                            {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(widthTypePar2D, mWidthTypeParam2D);
                            }

                            if ((minLengthTypePar2D != null) && (minLengthTypeParam2D != null))
                            {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(minLengthTypePar2D, minLengthTypeParam2D);
                            }


                            if ((symbolMinLengthPar2D != null) && (mSymbolMinLengthParam2D != null))
                            {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(symbolMinLengthPar2D, mSymbolMinLengthParam2D);
                            }

                            if ((heightPar != null) && (mHeightParam != null))
                            {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(heightPar, mHeightParam);
                            }
                        }
                        catch (System.Exception e)
                        {
                            m_app.WriteJournalComment("CFamilyCreator/Set 2D family parameters:\n" + e.ToString(), false);
                            MessageBox.Show("Error: association of 2D and 3D parameters.", "MagiCAD Notice:", MessageBoxButtons.OK);
                            return false;
                        }

                        // Locations
                        XYZ location = new XYZ(0, 0, 0);

                        // These offset and angle associations sit outside the try blocks, so an
                        // exception here leaves the method and the using block rolls the
                        // transaction back.
                        if ((offsetParamY2D != null) && (associateOffsetParamY2D != null))
                        {
                            offsetPar2D = familySymbol.LookupParameter("dY2D");
                            associateOffsetParamY2D = m_familyDocument.FamilyManager.get_Parameter("dY2D");

                            m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(offsetPar2D, associateOffsetParamY2D);
                        }

                        if ((offsetParamX2D != null) && (associateOffsetParamX2D != null))
                        {
                            offsetPar2D = familySymbol.LookupParameter("dX2D");
                            associateOffsetParamX2D = m_familyDocument.FamilyManager.get_Parameter("dX2D");

                            m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(offsetPar2D, associateOffsetParamX2D);
                        }

                        if ((offsetParamAng2D != null) && (associateOffsetParamAng2D != null))
                        {
                            offsetPar2D = familySymbol.LookupParameter("ang2D");
                            associateOffsetParamAng2D = m_familyDocument.FamilyManager.get_Parameter("ang2D");

                            m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(offsetPar2D, associateOffsetParamAng2D);
                        }

                        try
                        {
                            // An annotation symbol must be placed in a view, not in the model, so
                            // it takes a separate branch.
                            if (familySymbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericAnnotation) //annotationSymbol
                            {
                                // For a hostType of 200 and these four partClassId values, the
                                // user is warned about the annotative symbol; choosing Cancel
                                // aborts with false.
                                if (m_productFamily.hostType == 200)
                                {
                                    if ((m_productFamily.partClassId == 504) ||
                                        (m_productFamily.partClassId == 506) ||
                                        (m_productFamily.partClassId == 505) ||
                                        (m_productFamily.partClassId == 507))
                                    {
                                        if (System.Windows.Forms.MessageBox.Show("This face based family has an annotative symbol.\n"
                                        + "Annotative symbols become invisible \n if the family is placed on a vertical or sloped face.",
                                            "MagiCAD Notice:", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                                        {
                                            return false;
                                        }
                                    }
                                }


                                AnnotationSymbolType annotationSymbolType = (AnnotationSymbolType)familySymbol;

                                List<Element> viewList = CElementIter.findElementInstances(m_familyDocument, BuiltInCategory.OST_Views);

                                Autodesk.Revit.DB.View tempView = null;
                                int position = 0;
                                // Stops at the first floor plan; if none is found, tempView holds
                                // the last view that was examined.
                                for (position = 0; position < viewList.Count; position++)
                                {
                                    if (viewList[position].GetTypeId() != null)
                                    {
                                        tempView = (Autodesk.Revit.DB.View)viewList[position];

                                        if (tempView.ViewType == ViewType.FloorPlan)
                                        {
                                            break;
                                        }
                                    }
                                }

                                FamilyInstance fi_annotation = m_familyDocument.NewFamilyInstance(location, familySymbol, tempView);

                                // The annotation instance gets the value 24576 for the built-in
                                // parameter -1001808, only when the instance has that parameter.
                                if (fi_annotation.get_Parameter((BuiltInParameter)(-1001808)) != null)
                                {
                                    fi_annotation.get_Parameter((BuiltInParameter)(-1001808)).Set(24576);
                                }
                            }
                            else
                            {
                                // Model 2D families are placed free-standing unless hostType is
                                // 200. In that case the 2D family's work-plane setting is changed
                                // first, and the instance is hosted and then rotated about the
                                // vertical axis through the origin.
                                if (m_productFamily.hostType != 200)
                                {
                                    FamilyInstance fi = m_familyDocument.NewFamilyInstance(location, familySymbol, StructuralType.NonStructural);
                                }

                                else
                                {
                                    CFamilyCreator.changeWorkPlaneParameter(ref familyIn2D);

                                    Element elemHost = CFamilyCreator.getHostedElement(m_familyDocument, true);
                                    FamilyInstance fi = m_familyDocument.NewFamilyInstance(location, familySymbol, elemHost, StructuralType.NonStructural);

                                    // min height of house family is 2m, therefore rotate instance 90deg
                                    Line normalAxis = Line.CreateBound(location, location.Add(new XYZ(0.0, 0.0, 2.0)));
                                    ElementTransformUtils.RotateElement(m_familyDocument, fi.Id, normalAxis, Math.PI * 0.5);
                                }
                            }

                        }

                        catch (System.Exception e)
                        {
                            m_app.WriteJournalComment("CFamilyCreator/Create 2D family instance:\n" + e.ToString(), false);
                            MessageBox.Show("Error: creating new family instance.", "MagiCAD Notice:", MessageBoxButtons.OK);
                            return false;
                        }
                    }
                    tr2DSymbol.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Delegates to the product family, giving it the native pointer stored at construction.
        /// </summary>
        public unsafe bool addMagiProductData(FamilySymbol symbol)
        {
            return m_productFamily.addMagiProductData(m_qb, symbol);
        }

        /// <summary>
        /// save family document, and load into project document
        /// </summary>
        public virtual FamilySymbol loadToProject(Autodesk.Revit.DB.Document project, ref Transaction projDocTr)
        {
            // Commits the project transaction if it is open, loads the family document, and
            // restarts the transaction. It returns the type whose name equals symbolName, or null
            // if loading failed or no such type exists. After the call m_familyDocument is closed
            // and null.
            Autodesk.Revit.DB.Family tmpFamily = null;

            /* end current document and reopen project document */
            if (projDocTr.HasStarted())
            {
                projDocTr.Commit();
            }
            // loadFamily closes the family document and clears m_familyDocument through the ref
            // parameter, so Dispose has nothing left to close.
            tmpFamily = loadFamily(ref m_familyDocument, project);
            // Restarted even after a failed load, so the caller always gets a started transaction
            // back.
            projDocTr.Start();

            // The family will be loaded with the original name rather than the new, proper name
            // Not sure why, but could be related to loading from memory and then saving to match
            // the name of the metadata stream when saving
            if (tmpFamily != null)
            {
                // Setting the name after loading makes the project family match familyName, which
                // checkSymbolFromProject searches by.
                tmpFamily.Name = m_productFamily.familyName;
            }

            // actually loaded type has same name as family, so that symbol has to be changed
            if (tmpFamily != null)
            {
                foreach (FamilySymbol symbol in tmpFamily.Symbols())
                {
                    // Matched against symbolName, which checkSymbolFromProject may have given a
                    // numeric suffix.
                    if (symbol.Name == m_productFamily.symbolName)
                    {
                        // fix connectors orientation [ genericmodel 2.15 / apply to connectors ] 
                        // does not provide correct orientation parameters inside family 
                        if (m_productFamily.isStatic)
                        {
                            CFamilyBuilderStatic.fixDuctConnector(symbol, m_productFamily.partClassId);
                        }

                        return symbol;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// set parameters defined in editor
        /// </summary>
        protected void setRfaParameters()
        {
            // Applies the product's rfaParams to the current type through the FamilyManager, then
            // updates the min-size flag. Values are treated as millimetres and converted with
            // unit.mmTofeet.
            UInt16 i;
            Autodesk.Revit.DB.FamilyParameter familyParameter = null;
            FamilyType currentType = null;
            string[] rfaParArr2, rfaParArr1;
            Autodesk.Revit.DB.FamilyParameter minLengthTypeParam2D;
            Autodesk.Revit.DB.FamilyParameter symbolMinLengthParam2D;
            Autodesk.Revit.DB.FamilyParameter lengthTypeParam2D;
            Unit unit = new Unit();

            // rfaParams has the form "name=value;name=value", e.g. "L=600;W=300" gives L 600 and W
            // 300 before conversion. Entries without '=' or with an empty name are skipped, and
            // only the text after the first '=' is used as the value.
            rfaParArr1 = m_productFamily.rfaParams.Split(';');

            // write parameters between semicolons into the family 
            for (i = 0; i < rfaParArr1.Length; i++)
            {
                if (rfaParArr1[i].Contains("="))
                {

                    rfaParArr2 = rfaParArr1[i].Split('=');
                    if (rfaParArr2[0] != "")
                    {
                        familyParameter = m_familyDocument.FamilyManager.get_Parameter(rfaParArr2[0]);

                        if (familyParameter != null)
                        {
                            if (!familyParameter.IsReadOnly)
                            {
                                // Read-only and formula-driven parameters are left alone, since
                                // the FamilyManager cannot set them directly.
                                if (!familyParameter.IsDeterminedByFormula)
                                {
                                    double value = unit.mmTofeet(StaticUtils.StringToDouble(rfaParArr2[1]));
                                    m_familyDocument.FamilyManager.Set(familyParameter, value);
                                }
                            }
                        }
                    }
                }
            }

            minLengthTypeParam2D = m_familyDocument.FamilyManager.get_Parameter("L2D_Min");
            symbolMinLengthParam2D = m_familyDocument.FamilyManager.get_Parameter("Use Minimum Symbol Size");
            lengthTypeParam2D = m_familyDocument.FamilyManager.get_Parameter("L2D");

            // The flag is set to 1 when the current type's L2D is below its L2D_Min, otherwise 0.
            // All three parameters must exist and the family must have a current type.
            if (minLengthTypeParam2D != null && symbolMinLengthParam2D != null && lengthTypeParam2D != null)
            {
                currentType = m_familyDocument.FamilyManager.CurrentType;

                if (currentType != null) // In case there is no types
                {
                    if (currentType.AsDouble(lengthTypeParam2D).Value < currentType.AsDouble(minLengthTypeParam2D).Value)
                    {
                        m_familyDocument.FamilyManager.Set(symbolMinLengthParam2D, 1);
                    }
                    else
                    {
                        m_familyDocument.FamilyManager.Set(symbolMinLengthParam2D, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Same parsing and min-size rule as setRfaParameters, but applied straight to a
        /// FamilySymbol's parameters rather than through the FamilyManager. Only the read-only
        /// check is made, with no formula check.
        /// </summary>
        protected void setParamsFamilySymbol(CProductFamily productFamily, ref Autodesk.Revit.DB.FamilySymbol familySymbol)
        {
            UInt16 i;
            Autodesk.Revit.DB.Parameter familyParameter = null;
            string[] rfaParArr2, rfaParArr1;
            Autodesk.Revit.DB.Parameter minLengthTypeParam2D;
            Autodesk.Revit.DB.Parameter symbolMinLengthParam2D;
            Autodesk.Revit.DB.Parameter lengthTypeParam2D;
            Unit unit = new Unit();

            rfaParArr1 = productFamily.rfaParams.Split(';');

            // write parameters between semicolons into the family 
            for (i = 0; i < rfaParArr1.Length; i++)
            {
                if (rfaParArr1[i].Contains("="))
                {

                    rfaParArr2 = rfaParArr1[i].Split('=');
                    if (rfaParArr2[0] != "")
                    {
                        familyParameter = familySymbol.LookupParameter(rfaParArr2[0]);

                        if (familyParameter != null)
                        {
                            if (familyParameter.IsReadOnly == false)
                            {
                                double value = unit.mmTofeet(StaticUtils.StringToDouble(rfaParArr2[1]));
                                familyParameter.Set(value);
                            }
                        }
                   
                    }
                }
            }

            minLengthTypeParam2D = familySymbol.LookupParameter("L2D_Min");
            symbolMinLengthParam2D = familySymbol.LookupParameter("Use Minimum Symbol Size");
            lengthTypeParam2D = familySymbol.LookupParameter("L2D");

            if (minLengthTypeParam2D != null && symbolMinLengthParam2D != null && lengthTypeParam2D != null)
            {
                // Compares the symbol's own L2D and L2D_Min values, both in internal units.
                if (lengthTypeParam2D.AsDouble() < minLengthTypeParam2D.AsDouble())
                {
                    symbolMinLengthParam2D.Set(1);
                }
                else
                {
                    symbolMinLengthParam2D.Set(0);
                }
            }

        }

        /// <summary>
        /// Links the first connector to the second for pipe and duct accessories and partClassId
        /// 319, only when exactly two connectors exist. rfaConnectors must not be null here. A
        /// Revit InvalidOperationException or ArgumentException from the link is journaled and
        /// otherwise ignored.
        /// </summary>
        protected void linkConnectors()
        {
            if ((m_productFamily.builtInCategory == BuiltInCategory.OST_PipeAccessory) ||
                (m_productFamily.builtInCategory == BuiltInCategory.OST_DuctAccessory) ||
                (m_productFamily.partClassId == 319))
            {
                // link main connector and branch connect
                if (m_productFamily.rfaConnectors.Count == 2)
                {
                    try
                    {
                        m_productFamily.rfaConnectors[0].connectorElement.SetLinkedConnectorElement(m_productFamily.rfaConnectors[1].connectorElement);
                    }
                    catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
                    {
                        m_app.WriteJournalComment("CFamilyBuilder::linkConnectors exception: " + ex.ToString(), false);

                    } 
                    catch (Autodesk.Revit.Exceptions.ArgumentException ex)
                    {
                        m_app.WriteJournalComment("CFamilyBuilder::linkConnectors exception: " + ex.ToString(), false);

                    }
                }
            }
        }

        /// <summary>
        /// Each connector gets the application and family document before get is called, which the
        /// connector uses to refresh its data. Only connectors whose get succeeds have their
        /// rectangular rotation applied; the Ventilation discipline is passed for all.
        /// </summary>
        protected void fixConnectorOrientation()
        {
            foreach (CRevFamilyConnector connector in m_productFamily.rfaConnectors)
            {
                // we must update internal info from only using the revitConnector refToConnector
                connector.revApplication = m_app;
                connector.familyDocument = m_familyDocument;

                if (connector.get(connector.origin, connector.direction, CMepDiscipline.Ventilation))
                {
                    connector.rectConnectorRotation();
                }
            }
        }

        /// <summary>
        /// First gives every built-in family parameter of the product its default for the category
        /// and partClassId. When the parameter id is -1114399, a room point is also placed. It then
        /// adds the product's custom family parameters, passing null as the second argument. Both
        /// helpers are disposed when their using blocks end.
        /// </summary>
        protected void setFamilyParameters()
        {
            using (var elemParams = new CElementParameters(m_familyDocument.OwnerFamily))
            {
                foreach (CParamDef def in m_productFamily.builtInFamilyParams)
                {
                    // set builtin family params 
                    var param = elemParams.parameter(def);
                    param.applyDefaultValue(m_productFamily.builtInCategory, m_productFamily.partClassId);
                    if (def.paramId == -1114399)
                    {
                        placeRoomPoint();
                    }
                }

                // config_part: add custom params to family
                using (var parMan = new CParameterManager(m_familyDocument))
                {
                    foreach (CFamilyParamDef param in m_productFamily.familyParams)
                    {
                        parMan.addFamilyParameter(param, null);
                    }
                }
            }
        }



        /// <summary>
        /// loadFamily
        /// </summary>
        protected Autodesk.Revit.DB.Family loadFamily(ref Autodesk.Revit.DB.Document loadedDoc, Autodesk.Revit.DB.Document destDoc)
        {
            // Loads loadedDoc into destDoc and returns the family, or null after journaling any
            // exception. In every case the loaded document is closed without saving and the
            // caller's reference is set to null.
            try
            {
                AutomaticFamilyLoadOptions loadOptions = new AutomaticFamilyLoadOptions();
                Autodesk.Revit.DB.Family family = loadedDoc.LoadFamily(destDoc, loadOptions);
                IDisposable disposableOptions = loadOptions as IDisposable;
                if (disposableOptions != null)
                {
                    disposableOptions.Dispose();
                }
                return family;
            }
            catch (System.Exception e)
            {
                m_app.WriteJournalComment("CFamilyBuilder/Load doc\n" + e.ToString(), false);
                return null;
            }
            finally
            {
                loadedDoc.Close(false);
                loadedDoc = null;
            }
        }



        /// <summary>
        /// Returns the result of the last connector parameter Set call, or false when no connector
        /// matched. The type checks use GetType equality, so subclasses of CRadiatorFamily or
        /// CWaterPointFamily are not handled.
        /// </summary>
        protected bool changeConnectorSettings()
        {
            bool connectorStatusChange = false;

            if (m_productFamily.GetType() == typeof(CRadiatorFamily))
            {
                var connectors = CElementIter.findFamilyConnectors(m_familyDocument);
                if (connectors.Count > 0)
                {
                    // For radiators, only primary connectors change: partClassId 301 writes 7 and
                    // 302 writes 19 to the built-in parameter -1133410.
                    if (m_productFamily.partClassId == 301)
                    {
                        // change main connector type
                        foreach (var connector in connectors)
                        {
                            var conElem = (ConnectorElement)connector;
                            if (conElem.IsPrimary)
                            {
                                connectorStatusChange = conElem.get_Parameter((BuiltInParameter)(-1133410)).Set(7);
                            }
                        }
                    }
                    else if (m_productFamily.partClassId == 302)
                    {
                        foreach (var connector in connectors)
                        {
                            var conElem = (ConnectorElement)connector;
                            if (conElem.IsPrimary)
                            {
                                connectorStatusChange = conElem.get_Parameter((BuiltInParameter)(-1133410)).Set(19);
                            }
                        }
                    }
                }
            }

            if (m_productFamily.GetType() == typeof(CWaterPointFamily))
            {
                // There must be only one connector at the water point
                var connectors = CElementIter.findFamilyConnectors(m_familyDocument);
                // Water points change only when there is exactly one connector, partClassId is 309
                // and deviceType is "NH"; that connector gets 19 for the same parameter.
                if ((connectors.Count == 1) && (m_productFamily.partClassId == 309) && (m_productFamily.deviceType == "NH"))
                {
                    foreach (var connector in connectors)
                    {
                        var conElem = (ConnectorElement)connector;
                        connectorStatusChange = conElem.get_Parameter((BuiltInParameter)(-1133410)).Set(19);
                    }
                }
            }

            return connectorStatusChange;
        }

        /// <summary>
        /// Sets the formula of each family parameter linked to a connector parameter, skipping
        /// links with no formula or with no family parameter of that name. A failing formula is
        /// journaled and the loop goes on. A failure outside that, such as a null connector list,
        /// ends the whole loop.
        /// </summary>
        protected void addFormulasToConnectorParams()
        {
            try
            {
                foreach (CRevFamilyConnector connector in m_productFamily.rfaConnectors)
                {
                    foreach (CRevElementParam element in connector.connectorParams)
                    {
                        if (element.associatedFamilyParam == null)
                        {
                            continue;
                        }
                        if (!String.IsNullOrEmpty(element.associatedFamilyParam.formula))
                        {
                            Autodesk.Revit.DB.FamilyParameter familyParam = m_familyDocument.FamilyManager.get_Parameter(element.associatedFamilyParam.name);
                            if (familyParam  != null)
                            {
                                try
                                {
                                    m_familyDocument.FamilyManager.SetFormula(familyParam, element.associatedFamilyParam.formula);
                                }
                                catch (System.Exception ex)
                                {
                                    m_familyDocument.Application.WriteJournalComment("CFamilyBuilder::addFormulasToConnectorParams exception:\n" + ex.ToString(), false);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_familyDocument.Application.WriteJournalComment("CFamilyBuilder::addFormulasToConnectorParams exception:\n" + ex.ToString(), false);
            }
        }

        /// <summary>
        /// Closes without saving. After loadToProject the field is already null, so this only
        /// matters when building stops before loading.
        /// </summary>
        private void closeFamilyDocument()
        {
            if (m_familyDocument != null)
            {
                m_familyDocument.Close(false);
            }
        }
        /// <summary>
        /// Only managed disposal does work; a call with false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                closeFamilyDocument();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
