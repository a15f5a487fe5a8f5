/*
 * Geometry helpers for building symbols in a Revit family document. One method makes a horizontal
 * sketch plane at the origin. Another finds the sketch plane whose element id and unique id were
 * saved in a family parameter, then deletes that parameter pair. Two more scale a CurveArray into
 * a CurveArray or a CurveLoop, dropping curves of 0.25 mm or less, and the last intersects two
 * lines. The methods share no state, and those that create or remove elements need a transaction
 * already started on the document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Welvidor.RevitCommonUtils;

using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.ApplicationServices;
using Welvidor.RevitAPI.Element;

namespace Welvidor.SymbolUtils.Utility
{
    public class CSupport
    {
        /// <summary>
        /// Create SketchPlane for given doc
        /// </summary>
        /// <param name="familyDocument"></param>
        /// <returns>sketchPlane</returns>
        public Autodesk.Revit.DB.SketchPlane createSketchPlane(Autodesk.Revit.DB.Document familyDocument)
        {
            SketchPlane sketchPlane = null;
            Plane geomPlane = null;
            Autodesk.Revit.ApplicationServices.Application app = null;
            app = familyDocument.Application;
            // NewPlane takes the normal first and then the origin, so this is the XY plane through
            // (0,0,0).
            geomPlane = app.Create.NewPlane(new XYZ(0.0, 0.0, 1.0), new XYZ(0.0, 0.0, 0.0));
            sketchPlane = SketchPlane.Create(familyDocument, geomPlane);
            return sketchPlane;
        }

        /// <summary>
        /// Get Hosted Element for given family document.
        /// </summary>
        /// <param name="familyDoc"></param>
        /// <returns>Element</returns>
        public Autodesk.Revit.DB.Element getHostedElement(Autodesk.Revit.DB.Document familyDoc)
        {
            ICollection<Element> allElements = null;
            String eid = null;
            String unqid = null;
            FamilyParameter Fp1 = null;
            FamilyParameter Fpnote1 = null;
            String fidStr = null;
            String[] splitToStr = null;
            IEnumerator<Element> it = null;
            Element e = null;
            String id = null;
            String uniqueId = null;

            allElements = CElementIter.findElements(familyDoc, typeof(SketchPlane));
            eid = "";
            unqid = "";
            Fp1 = familyDoc.FamilyManager.get_Parameter("SketchPlaneIDs");
            Fpnote1 = familyDoc.FamilyManager.get_Parameter("SketchPlaneIDsNote");
            if (Fp1 != null && Fpnote1 != null)
            {
                // The current type's value must look like "id;uniqueId". With no ';' the [1] index
                // throws, and a null value throws on Split; text after a second ';' is ignored.
                fidStr = familyDoc.FamilyManager.CurrentType.AsString(Fp1);
                char[] delimiterChars = { ';' };
                splitToStr = fidStr.Split(delimiterChars);
                eid = splitToStr[0];
                unqid = splitToStr[1];
                // Both parameters are removed as soon as they are read, whether or not a match is
                // found, so a later call has no stored pair to read.
                familyDoc.FamilyManager.RemoveParameter(Fp1);
                familyDoc.FamilyManager.RemoveParameter(Fpnote1);
            }
            for (it = allElements.GetEnumerator(); it.MoveNext(); )
            {
                e = it.Current;
                id = e.Id.ToString();
                uniqueId = e.UniqueId;
                // Both the id text and the unique id must match; the first sketch plane that
                // matches is returned, otherwise null.
                if (id == eid && uniqueId == unqid)
                {
                    return e;
                }
            }
            return null;
        }
        /// <summary>
        /// Get CurveArry based on the given scales and CurveArry
        /// </summary>
        /// <param name="curveArr"></param>
        /// <param name="scalefactor"></param>
        /// <param name="isAirArrow"></param>
        /// <param name="isShape"></param>
        /// <returns> CurveArray </returns>
        public Autodesk.Revit.DB.CurveArray getScaledCurves(Autodesk.Revit.DB.CurveArray curveArr, double scalefactor, bool isAirArrow, bool isShape)
        {
            CurveArray scaledCurveArray = null;
            IEnumerator it = null;
            Curve curve = null;
            Transform scaleTransform = null;
            scaledCurveArray = new CurveArray();
            for (it = curveArr.GetEnumerator(); it.MoveNext(); )
            {
                curve = (Curve)it.Current;
                scaleTransform = Transform.Identity;
                scaleTransform = scaleTransform.ScaleBasis(scalefactor);
                if (isAirArrow)
                {
                    // For air arrows the scaled curve is also moved 2 units along X (feet, Revit's
                    // internal unit), because the transform's origin is added after the basis
                    // scaling.
                    XYZ _origin = new XYZ(2, 0, 0);
                    scaleTransform.Origin = _origin;
                }
                curve = curve.CreateTransformed(scaleTransform);
                Double len = curve.ApproximateLength;//Feet
                // The cut-off is 0.25 mm, about 0.00082 ft. For example, a 0.5 ft line scaled by
                // 0.001 becomes 0.0005 ft and is not kept.
                if (len > CUnit.mmTofeet(0.25))
                {
                    scaledCurveArray.Append(curve);
                }
                else
                {
                    // For a shape, one too-short curve discards everything gathered so far and
                    // stops the loop, so the caller gets an empty array rather than an outline
                    // with a gap.
                    if (isShape)
                    {
                        scaledCurveArray.Clear();
                        break;
                    }
                }

            }
            return scaledCurveArray;
        }

        /// <summary>
        /// Get CurveLoop based on the given scales and CurveArry
        /// </summary>
        /// <param name="curveArr"></param>
        /// <param name="scalefactor"></param>
        /// <param name="isAirArrow"></param>
        /// <param name="isShape"></param>
        /// <param name="error"></param>
        /// <returns>CurveLoop</returns>
        public Autodesk.Revit.DB.CurveLoop getScaledCurveLoop(Autodesk.Revit.DB.CurveArray curveArr, double scalefactor, bool isAirArrow, bool isShape, ref String error)
        {
            CurveLoop scaledCurveLoop = null;
            IEnumerator it = null;
            Curve curve = null;
            Transform scaleTransform = null;
            scaledCurveLoop = new CurveLoop();
            // Cleared first, so after the call it is empty unless an exception was caught.
            error = "";
            try
            {
                for (it = curveArr.GetEnumerator(); it.MoveNext(); )
                {
                    curve = (Curve)it.Current;
                    scaleTransform = Transform.Identity;
                    scaleTransform = scaleTransform.ScaleBasis(scalefactor);
                    if (isAirArrow)
                    {
                        XYZ _origin = new XYZ(2, 0, 0);
                        scaleTransform.Origin = _origin;
                    }
                    curve = curve.CreateTransformed(scaleTransform);
                    Double len = curve.ApproximateLength;//Feet
                    if (len > CUnit.mmTofeet(0.25))
                    {
                        // CurveLoop.Append throws when a curve does not start where the previous
                        // one ended. In the non-shape case, a skipped short curve can therefore
                        // make the next append fail and land in the catch.
                        scaledCurveLoop.Append(curve);
                    }
                    else
                    {
                        if (isShape)
                        {
                            scaledCurveLoop = new CurveLoop();
                            break;
                        }
                    }
                }
                return scaledCurveLoop;
            }
            catch (Exception ex)
            {
                // Callers can tell a failure (null, with the message in error) from a rejected
                // shape (an empty loop).
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Get the intersection between two lines
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns>XYZ </returns>
        public XYZ GetIntersection(Autodesk.Revit.DB.Line line1, Autodesk.Revit.DB.Line line2)
        {
            IntersectionResultArray results = null;
            // For Revit curves, Overlap is the result meaning the lines cross; other results,
            // including parallel lines, give null.
            SetComparisonResult result = line1.Intersect(line2, out results);
            XYZ center = null;
            if (result != SetComparisonResult.Overlap)
            {
                return null;
            }
            else if (null != results && 1 == results.Size)
            {
                IEnumerator it = results.GetEnumerator();
                IntersectionResult res = null;
                while (it.MoveNext())
                {
                    res = (IntersectionResult)it.Current;
                }
                center = res.XYZPoint;

                return center;
            }
            else
            {
                return null;
            }
        }

    }
}
