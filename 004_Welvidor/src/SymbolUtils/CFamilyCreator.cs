using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using Welvidor.SymbolUtils.Creation;
using Welvidor.SymbolUtils.Geometry;
using Welvidor.SymbolUtils.Utility;

namespace Welvidor.SymbolUtils
{
    /// <summary>
    /// Adds the 2D parts of a product to its 3D family document: the 2D symbol of the product data (a static 2D
    /// generic model), the air-flow arrows (detail items) and the operating range (operating_range_all_gen.rfa).
    /// Each part is loaded into the family document as a nested family, so no transaction may be open on it.
    /// Symbol data are in mm and degrees; the families get feet and radians.
    /// </summary>
    public static class CFamilyCreator
    {
        #region 2D symbol

        /// <summary>
        /// Draws the product's 2D symbol (lines, arcs, circles, polylines and texts; filled circles and polylines as
        /// shapes) in a Metric Generic Model, nests it in Static2DTemp (CCreate2D.newStatic2D) and nests that in the
        /// family, at the top of the GM model (if any), the symbol moved by dX, dY (mm).
        /// Both nested families are named after the symbol id (the inner one with "_0").
        /// </summary>
        /// <returns>true when the symbol was placed</returns>
        public static unsafe bool placeSymbolTo3DRFA(Document familyDoc, int partClassId, CMcSymbolModel* mcs2Dsymbol, CGmModel* gmModel,
                                                     string templateFolder, double dX, double dY)
        {
            CBase2D base2D = new CBase2D();
            CText2D text2D = new CText2D();
            List<CurveArrArray> shapes = new List<CurveArrArray>();
            CCreate2D create2D = null;
            CStatic2D static2D = null;
            Document genericDoc = null;
            Document symbolDoc = null;
            Family symbolFamily = null;
            string symbolName = null;
            double* min = stackalloc double[3];
            double* max = stackalloc double[3];
            double top = 0.0;

            symbolName = new string(Module1.glo(mcs2Dsymbol));
            if ((gmModel != null) && CGmModel.bounds(gmModel, min, max))
            {
                top = max[2];
            }
            readSymbol(mcs2Dsymbol, dX, dY, base2D, text2D, shapes);

            try
            {
                create2D = new CCreate2D(familyDoc.Application, templateFolder);
                genericDoc = create2D.newGeneric2D();
                static2D = new CStatic2D(genericDoc);
                static2D.createModelCurves(base2D.curves);
                static2D.create2DShapes(shapes);
                static2D.createTextNotes(text2D.textNoteDataList);
                static2D.setSymbolName(symbolName);

                symbolDoc = create2D.newStatic2D(genericDoc, symbolName);
                if (symbolDoc == null)
                {
                    familyDoc.Application.WriteJournalComment("CFamilyCreator/2D symbol " + symbolName + " of part class " + partClassId + ": no static 2D symbol", false);
                    return false;
                }
                new CStatic2D(symbolDoc).setSymbolName(symbolName);
                symbolFamily = loadInto(familyDoc, symbolDoc);
            }
            catch (Exception ex)
            {
                familyDoc.Application.WriteJournalComment("CFamilyCreator/2D symbol " + symbolName + " of part class " + partClassId + "\n" + ex.ToString(), false);
                return false;
            }

            using (Transaction tr = new Transaction(familyDoc, "2D symbol placing"))
            {
                tr.Start();
                familyDoc.NewFamilyInstance(new XYZ(0.0, 0.0, CUnit.mmTofeet(top)), symbolFamily.LookupSymbol(), StructuralType.NonStructural);
                tr.Commit();
            }
            return true;
        }

        /// <summary>
        /// Turns the native symbol model into CBase2D curves, CText2D text notes and filled shapes (mm, moved by dX, dY).
        /// </summary>
        internal static unsafe void readSymbol(CMcSymbolModel* symbol, double dX, double dY, CBase2D base2D, CText2D text2D, List<CurveArrArray> shapes)
        {
            int count = CMcSymbolModel.elementCount(symbol);
            for (int i = 0; i < count; i++)
            {
                CMcSymbolElement* elem = CMcSymbolModel.element(symbol, i);
                List<XYZ> points = new List<XYZ>();
                for (int j = 0; j < elem->nPoints; j++)
                {
                    points.Add(new XYZ(elem->points[2 * j] + dX, elem->points[2 * j + 1] + dY, 0.0));
                }
                // a filled circle or polyline is a shape of its own
                CBase2D target = ((elem->filled != 0) && ((elem->kind == 3) || (elem->kind == 5))) ? new CBase2D() : base2D;
                double rotation = elem->rotation * Math.PI / 180.0;

                switch (elem->kind)
                {
                    case 1:
                        target.newLine(points[0], points[1]);
                        break;
                    case 2:
                        target.newArc(points[0], elem->radius, elem->startAngle * Math.PI / 180.0, elem->endAngle * Math.PI / 180.0, XYZ.BasisX, XYZ.BasisY);
                        break;
                    case 3:
                        if (target == base2D)
                        {
                            target.newCircle(points[0], elem->radius);
                        }
                        else
                        {
                            // a closed profile needs two half circles
                            target.newArc(points[0], elem->radius, 0.0, Math.PI, XYZ.BasisX, XYZ.BasisY);
                            target.newArc(points[0], elem->radius, Math.PI, 2.0 * Math.PI, XYZ.BasisX, XYZ.BasisY);
                        }
                        break;
                    case 4:
                        text2D.newTextNote(new string(elem->text), elem->height, points[0],
                                           new XYZ(Math.Cos(rotation), Math.Sin(rotation), 0.0), new XYZ(-Math.Sin(rotation), Math.Cos(rotation), 0.0), elem->align);
                        break;
                    case 5:
                        target.newPolyLine(points);
                        break;
                }

                if ((target != base2D) && !target.curves.IsEmpty)
                {
                    CurveArrArray shape = new CurveArrArray();
                    shape.Append(target.curves);
                    shapes.Add(shape);
                }
            }
        }

        #endregion

        #region air-flow arrows

        /// <summary>
        /// The product's air-arrow symbol as a detail item (Magi_Air_Arrow.rfa, CAnnotation2D with the arrow 2 ft out
        /// along x) nested in the family and placed in its view "Ref. Level", one instance per direction (degrees about z).
        /// </summary>
        /// <returns>true when the arrows were placed</returns>
        public static unsafe bool placeAirArrowsTo3DRFA(Document familyDoc, CMcSymbolModel* airArrowSymbol, string templateFolder, double[] directions_deg)
        {
            CBase2D base2D = new CBase2D();
            CText2D text2D = new CText2D();
            List<CurveArrArray> shapes = new List<CurveArrArray>();
            CAnnotation2D arrow = null;
            Document arrowDoc = null;
            Family arrowFamily = null;
            View view = null;
            bool drawn = false;
            List<Element> views = CElementIter.findElements(familyDoc, BuiltInCategory.OST_Views, "Ref. Level");

            if (views.Count == 0)
            {
                return false;
            }
            view = (View)views[0];
            readSymbol(airArrowSymbol, 0.0, 0.0, base2D, text2D, shapes);

            try
            {
                arrowDoc = new CCreate2D(familyDoc.Application, templateFolder).newAirArrow();
                arrow = new CAnnotation2D(arrowDoc, true, 1);
                drawn = arrow.createDetailCurves(base2D.curves);
                if (shapes.Count > 0)
                {
                    drawn = arrow.create2DFilledShape(shapes) || drawn;
                }
                arrow.setSymbolName(new string(Module1.glo(airArrowSymbol)));
                arrowFamily = loadInto(familyDoc, arrowDoc);
            }
            catch (Exception ex)
            {
                familyDoc.Application.WriteJournalComment("CFamilyCreator/Air arrow\n" + ex.ToString(), false);
                return false;
            }

            using (Transaction tr = new Transaction(familyDoc, "Air arrows placing"))
            {
                tr.Start();
                Line axis = Line.CreateBound(XYZ.Zero, XYZ.BasisZ);
                foreach (double direction in directions_deg)
                {
                    FamilyInstance arrowInstance = familyDoc.NewFamilyInstance(XYZ.Zero, arrowFamily.LookupSymbol(), view);
                    if (direction != 0.0)
                    {
                        ElementTransformUtils.RotateElement(familyDoc, arrowInstance.Id, axis, direction * Math.PI / 180.0);
                    }
                }
                tr.Commit();
            }
            return drawn;
        }

        #endregion

        #region operating range

        /// <summary>
        /// Nests the operating range family (rfaPath) in the family and places it at the origin, on the host sketch
        /// plane when the family is face based (hostType 200), in the product's category. Its instance parameters
        /// OprType, R1.. (radii, mm to ft) and A1.. (angles, degrees to radians) get the operating range.
        /// </summary>
        /// <returns>true when the operating range was placed</returns>
        public static unsafe bool placeOprTo3DRFA(Document familyDoc, string rfaPath, short oprType, CFloatArray* radius_mm, CFloatArray* angle_deg,
                                                  short hostType, BuiltInCategory category)
        {
            Family oprFamily = null;
            FamilySymbol oprSymbol = null;
            FamilyInstance opr = null;
            Element host = null;
            int i;

            try
            {
                AutomaticFamilyLoadOptions loadOptions = new AutomaticFamilyLoadOptions();
                familyDoc.LoadFamily(rfaPath, loadOptions, out oprFamily);
            }
            catch (Exception ex)
            {
                familyDoc.Application.WriteJournalComment("CFamilyCreator/Load operating range: " + rfaPath + "\n" + ex.ToString(), false);
                return false;
            }
            if (oprFamily == null)
            {
                familyDoc.Application.WriteJournalComment("CFamilyCreator/Load operating range: " + rfaPath + " not found", false);
                return false;
            }

            using (Transaction tr = new Transaction(familyDoc, "Operating range placing"))
            {
                tr.Start();
                oprFamily.FamilyCategory = Category.GetCategory(familyDoc, category);
                oprSymbol = oprFamily.LookupSymbol();
                if (hostType == 200)
                {
                    host = getHostedElement(familyDoc, false);
                }
                if (host != null)
                {
                    opr = familyDoc.NewFamilyInstance(XYZ.Zero, oprSymbol, host, StructuralType.NonStructural);
                }
                else
                {
                    opr = familyDoc.NewFamilyInstance(XYZ.Zero, oprSymbol, StructuralType.NonStructural);
                }

                setValue(opr, "OprType", oprType);
                for (i = 0; i < CFloatArray.size(radius_mm); i++)
                {
                    setValue(opr, "R" + (i + 1), CUnit.mmTofeet(CFloatArray.at(radius_mm, i)));
                }
                for (i = 0; i < CFloatArray.size(angle_deg); i++)
                {
                    setValue(opr, "A" + (i + 1), CFloatArray.at(angle_deg, i) * Math.PI / 180.0);
                }
                tr.Commit();
            }
            return true;
        }

        private static void setValue(Element elem, string name, double value)
        {
            Parameter par = elem.LookupParameter(name);
            if ((par != null) && !par.IsReadOnly)
            {
                if (par.StorageType == StorageType.Integer)
                {
                    par.Set((int)value);
                }
                else
                {
                    par.Set(value);
                }
            }
        }

        #endregion

        #region nesting and hosting

        /// <summary>
        /// Makes a nested 2D family work plane based, so it can be placed on the host sketch plane of a face based
        /// family (call it with a transaction open on the family document).
        /// </summary>
        public static void changeWorkPlaneParameter(ref Family family)
        {
            Parameter workPlaneBased = family.get_Parameter(BuiltInParameter.FAMILY_WORK_PLANE_PARAM);
            if ((workPlaneBased != null) && !workPlaneBased.IsReadOnly)
            {
                workPlaneBased.Set(1);
            }
        }

        /// <summary>
        /// The host sketch plane of a family document, named by its text parameter SketchPlaneIDs ("ElementId;UniqueId"),
        /// as CSupport.getHostedElement finds it. removeIds: remove SketchPlaneIDs and SketchPlaneIDsNote after reading
        /// (CSupport's way; needs an open transaction), else keep them for a later caller.
        /// </summary>
        public static Element getHostedElement(Document familyDoc, bool removeIds)
        {
            FamilyParameter ids = null;
            string[] idStr = null;
            Element host = null;

            if (removeIds)
            {
                return new CSupport().getHostedElement(familyDoc);
            }
            ids = familyDoc.FamilyManager.get_Parameter("SketchPlaneIDs");
            if ((ids == null) || (familyDoc.FamilyManager.CurrentType == null))
            {
                return null;
            }
            idStr = (familyDoc.FamilyManager.CurrentType.AsString(ids) ?? "").Split(';');
            host = (idStr.Length > 1) ? familyDoc.GetElement(idStr[1]) : null;
            return ((host is SketchPlane) && (host.Id.ToString() == idStr[0])) ? host : null;
        }

        /// <summary>
        /// Loads a 2D family document into the family document and closes it.
        /// </summary>
        private static Family loadInto(Document familyDoc, Document partDoc)
        {
            Family family = null;
            AutomaticFamilyLoadOptions loadOptions = new AutomaticFamilyLoadOptions();
            family = partDoc.LoadFamily(familyDoc, loadOptions);
            partDoc.Close(false);
            return family;
        }

        #endregion
    }
}
