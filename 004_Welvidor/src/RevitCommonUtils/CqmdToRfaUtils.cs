/*
 * Static helpers for Revit family documents, with no shared state, so they can be called in any
 * order. They query elements and reference planes, convert between millimetres and Revit's
 * internal feet, and project points and sketch curves onto planes and lines. They also build
 * transforms that move a profile to the world origin and turn it into a fixed orientation, offset
 * a chain of lines and arcs, and read and write family parameter values. The sketch projection is
 * built on the point projection helper, and several geometry helpers depend on Revit's XYZ, Arc,
 * Line and Transform calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Drawing;

namespace Welvidor.RevitCommonUtils
{
    class CQmdToRfaUtils
    {
        /// <summary>
        /// Collects every element of the given class and category, copying the collector's result
        /// into a new List so callers get a mutable list; an empty document or no match gives an
        /// empty list, never null.
        /// </summary>
        public static List<Element> getElements(Document document, BuiltInCategory category, Type type)
        {
            List<Element> outElements = null;

            FilteredElementCollector baseElCollector =
                new FilteredElementCollector(document).OfClass(type).OfCategory(category);
            IList<Element> tBaseElements = baseElCollector.ToElements();
            
            outElements = new List<Element>();
            foreach (Element element in tBaseElements)
            {
                outElements.Add(element);
            }

            return outElements;
        }

        /// <summary>
        /// Filters by category alone and then drops any element whose GetTypeId is
        /// InvalidElementId, so only elements that report a type id are returned.
        /// </summary>
        public static List<Element> getElements(Document document, BuiltInCategory category)
        {
            List<Element> outElements = null;

            ElementCategoryFilter filter = new ElementCategoryFilter(category);

            FilteredElementCollector baseElCollector = new FilteredElementCollector(document);
            baseElCollector.WherePasses(filter);

            IList<Element> tBaseElements = baseElCollector.ToElements();

            outElements = new List<Element>();
            foreach (Element element in tBaseElements)
            {
                if (element.GetTypeId() != ElementId.InvalidElementId)
                {
                    outElements.Add(element);
                }
            }

            return outElements;
        }


        /// <summary>
        /// Walks every ReferencePlane in the family document and returns the first whose Name
        /// equals refPlnName exactly (ordinal, case-sensitive ==); null when none matches. The cast
        /// cannot fail because the collector is restricted to ReferencePlane.
        /// </summary>
        public static ReferencePlane getRefPlane(String refPlnName, Document familyDoc)
        {

            ReferencePlane tRef = null;

            FilteredElementIterator fItor = null;

            FilteredElementCollector fcdColl = new FilteredElementCollector(familyDoc);
            fcdColl.OfClass(typeof(ReferencePlane));
            fItor = fcdColl.GetElementIterator();

            while (fItor.MoveNext())
            {
                Element elem = fItor.Current;
                tRef = (ReferencePlane)elem;

                if (tRef.Name == refPlnName)
                {
                    return tRef;
                }
            }
            
            return null;
        }

        
        // -------------------- Conversion Methods ------------------------------------
        public static XYZ MmToFeetPoint(XYZ mmIn)
        {
            // 304.8 is the number of millimetres in one foot, the Revit internal length unit; e.g.
            // (3048, 0, 609.6) mm becomes (10, 0, 2) ft. Each component is divided separately.
            return new XYZ(mmIn.X / 304.8, mmIn.Y / 304.8, mmIn.Z / 304.8);
        }

        public static double MmToFeet(double mmIn)
        {
            // Example: 1524 mm / 304.8 = 5 ft.
            return mmIn / 304.8;
        }

        public static XYZ MmToFeetXYZ(double mmInX, double mmInY, double mmInZ)
        {
            return new XYZ(mmInX / 304.8, mmInY / 304.8, mmInZ / 304.8);
        }

        public static XYZ FeetToMmPoint(XYZ ftIn)
        {
            // Inverse of MmToFeetPoint: multiplying by 304.8 turns 2 ft into 609.6 mm.
            return new XYZ(ftIn.X * 304.8, ftIn.Y * 304.8, ftIn.Z * 304.8);
        }

        public static double FeetToMm(double ftIn)
        {
            return ftIn * 304.8;
        }

        public static XYZ FeetToMmXYZ(double ftInX, double ftInY, double ftInZ)
        {
            return new XYZ(ftInX * 304.8, ftInY * 304.8, ftInZ * 304.8);
        }
        // -------------------- Conversion Methods ------------------------------------

        public unsafe static String getDesignPlaneOffsetVariable(CQmodelRfa* qmdRfaMdl, int plnId)
        {
            // qmdRfaMdl must point to a valid native model for this call, since the pointer is
            // passed straight through without a null check. The plane found for plnId is handed to
            // Module1.gnr, and the returned character pointer is copied into a managed string.
            CQmrDsgPlane* dsgPln = Module1.gqd(qmdRfaMdl, plnId);
            return new String(Module1.gnr(dsgPln));
        }

        /// <summary>
        /// Returns a new CRfaSketch in which every curve is flattened onto the sketch plane of
        /// rfaSketch.rfaSketch, keeping the loop structure one-to-one. Curves are matched by exact
        /// runtime type, so a curve of any other type, including a subclass, is left out of its
        /// loop. The source sketch is not modified.
        /// </summary>
        public static CRfaSketch projectToSketchPlaneBlendTopProfile(CRfaSketch rfaSketch)
        {
            List<List<CRfaCurve>> newCurvLstList = null;
            Plane sktchPlane = null;
            List<CRfaCurve> rfaCurveLst = null;
            sktchPlane = rfaSketch.rfaSketch.SketchPlane.GetPlane();

            newCurvLstList = new List<List<CRfaCurve>>();
            foreach (List<CRfaCurve> curveLst in rfaSketch.curveLstList)
            {
                rfaCurveLst = new List<CRfaCurve>();
                foreach (CRfaCurve curve in curveLst)
                {
                    if (curve.GetType() == typeof(CRfaLine))
                    {
                        // A line is rebuilt from its two projected endpoints.
                        CRfaLine newCurv = new CRfaLine(projectToPlane(sktchPlane, curve.getEndPoint(0)),
                            projectToPlane(sktchPlane, curve.getEndPoint(1)));
                        rfaCurveLst.Add(newCurv);
                    }
                    else if (curve.GetType() == typeof(CRfaArc))
                    {
                        CRfaArc tArc = (CRfaArc) curve;
                        // An arc is rebuilt through its projected start, end and interior point,
                        // so its radius can change if the original was tilted to the plane.
                        CRfaArc newCurv = new CRfaArc(projectToPlane(sktchPlane, tArc.getEndPoint(0)),
                            projectToPlane(sktchPlane, tArc.getEndPoint(1)),
                            projectToPlane(sktchPlane, tArc.pointOnArc));
                        rfaCurveLst.Add(newCurv);

                    }
                    else if (curve.GetType() == typeof(CRfaCircle))
                    {
                        CRfaCircle tCircle = (CRfaCircle) curve;

                        // Only the centre is projected; radius, diameter flag and profile type are
                        // copied unchanged and the circle is bound to the sketch plane itself.
                        CRfaCircle newCurv = new CRfaCircle(sktchPlane, projectToPlane(sktchPlane, tCircle.center),
                            tCircle.radius, tCircle.isByDiameter, tCircle.profileType);

                        rfaCurveLst.Add(newCurv);
                    }
                }
                newCurvLstList.Add(rfaCurveLst);
            }

            // The Revit sketch, loop type, rotatable flag and plane id are carried over from the
            // source.
            CRfaSketch newRfaSketch = new CRfaSketch(rfaSketch.rfaSketch, newCurvLstList,
                rfaSketch.curveLoopType, rfaSketch.isRotatable, rfaSketch.qmdSktPlnId);

            return newRfaSketch;
        }

        /// <summary>
        /// Orthogonal projection using the plane equation Ax+By+Cz+D=0 with D fixed by the plane
        /// origin. Dividing by A²+B²+C² keeps it correct even for a non-unit normal. Example:
        /// origin (0,0,5), normal (0,0,1), point (1,2,8) gives D=-5, t=3, result (1,2,5).
        /// </summary>
        public static XYZ projectToPlane(Plane plane, XYZ p0)
        {
            double A = plane.Normal.X;
            double B = plane.Normal.Y;
            double C = plane.Normal.Z;
            double x = p0.X;
            double y = p0.Y;
            double z = p0.Z;

            double D = -(plane.Origin.X * A + plane.Origin.Y * B + plane.Origin.Z * C);

            double t = (A * x + B * y + C * z + D) / (A * A + B * B + C * C);
            double newX = x - A*t;
            double newY = y - B * t;
            double newZ = z - C * t;

            return new XYZ(newX, newY, newZ);
        }

        /// <summary>
        /// Moves only the XYZ of the profile point onto the plane and copies dimensions, curve type
        /// and variable name into a new CRfaProfilePoint.
        /// </summary>
        public static CRfaProfilePoint projectToPlane(Plane plane, CRfaProfilePoint pointToProject)
        {
            CRfaProfilePoint newPoint = null;
            XYZ projPoint = null;
            
            projPoint = projectToPlane(plane, pointToProject.rfaPoint);

            newPoint = new CRfaProfilePoint(pointToProject.rfaDimensions, projPoint,
                pointToProject.curveType, pointToProject.variableName);

            return newPoint;

        }

        /// <summary>
        /// Signed distance: positive on the side the normal points to, negative on the other.
        /// pOnPlane, not plane.Origin, fixes D, so the caller chooses the reference point. Example:
        /// normal (0,0,2), pOnPlane (0,0,1), p0 (4,4,-2) gives (-4-2)/2 = -3.
        /// </summary>
        public static double distanceToPlane(Plane plane, XYZ pOnPlane, XYZ p0)
        {
            double A = plane.Normal.X;
            double B = plane.Normal.Y;
            double C = plane.Normal.Z;
            double x = p0.X;
            double y = p0.Y;
            double z = p0.Z;

            double D = -(pOnPlane.X * A + pOnPlane.Y * B + pOnPlane.Z * C);

            return (A * x + B * y + C * z + D) / Math.Sqrt(A * A + B * B + C * C);
        }

        /// <summary>
        /// Projects onto the infinite line through the first endpoint, so the foot point may lie
        /// beyond the segment's ends; null is returned if Project gives no result.
        /// </summary>
        public static XYZ projectToLine(Line line, XYZ p0)
        {
            Line unboundLine = null;
            IntersectionResult projectionRes = null;
            
            unboundLine = Line.CreateUnbound(line.GetEndPoint(0), line.Direction);
            projectionRes = unboundLine.Project(p0);

            if (projectionRes != null)
            {
                return projectionRes.XYZPoint;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Only Normal, Center and Radius of the input are used, so its own start and end angles
        /// are ignored. The result is always two half arcs from 0 to π and π to 2π that together
        /// trace the full circle.
        /// </summary>
        public static CurveArray splitCircle(Arc arc)
        {
            CurveArray curveArr = null;
            Plane plane = null;
            Arc arc1 = null;
            Arc arc2 = null;

            plane = new Plane(arc.Normal, arc.Center);
            arc1 = Arc.Create(plane, arc.Radius, 0.0, Math.PI);
            arc2 = Arc.Create(plane, arc.Radius, Math.PI, 2*Math.PI);

            curveArr = new CurveArray();
            curveArr.Append(arc1);
            curveArr.Append(arc2);
            
            return curveArr;
        }

        /// <summary>
        /// Searches every loop for the first Revit curve that curve.isEqual accepts and returns the
        /// ModelCurve behind its Reference. The search stops at that first match, returning null if
        /// the reference resolves to no element, and also returns null when nothing matches.
        /// </summary>
        public static ModelCurve getRfaSketchCurve(Document m_familyDoc, CRfaCurve curve,
            CurveArrArray sktchCvArrArr)
        {
            foreach (CurveArray templateCurveLoop in sktchCvArrArr)
            {
                foreach (Curve crv in templateCurveLoop)
                {

                    if (curve.isEqual(crv))
                    {

                        Element element = m_familyDoc.GetElement(crv.Reference);
                        if (element != null)
                        {
                            return (ModelCurve)element;
                        }
                        else
                        {
                            return null;
                        }

                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Returns a non-empty list only when curve is a CRfaCircle. In each loop only the first
        /// curve is compared, because of the break. On a match, the ModelCurves of every curve in
        /// that loop are added, so a circle stored as several arcs comes back as all of its pieces.
        /// </summary>
        public static List<ModelCurve> getRfaSketchCurves(Document m_familyDoc, CRfaCurve curve,
            CurveArrArray sktchCvArrArr)
        {
            
            List<ModelCurve> outCurvesLst = new List<ModelCurve>();

            foreach (CurveArray templateCurveLoop in sktchCvArrArr)
            {
                foreach (Curve crv in templateCurveLoop)
                {

                    if (curve.GetType() == typeof(CRfaCircle))
                    {
                        if (curve.isEqual(crv))
                        {

                            foreach (Curve cv in templateCurveLoop)
                            {
                                Element element = m_familyDoc.GetElement(cv.Reference);
                                if (element != null)
                                {
                                    ModelCurve modelCrv = (ModelCurve) element;
                                    outCurvesLst.Add(modelCrv);
                                }
                            }

                        }

                        break;
                    }
                }
            }
            
            return outCurvesLst;
        }

        /// <summary>
        /// asin(Z·n) is the elevation of the unit normal above the XY plane, and subtracting π/2
        /// turns it into the angle from the Z axis, in the range 0..π. Examples: normal (0,0,1)
        /// gives 0, a horizontal normal gives π/2, and (0,0,-1) gives π.
        /// </summary>
        public static double angleToPlane(Plane plane)
        {
            double angle = Math.Asin(XYZ.BasisZ.DotProduct(plane.Normal));
            return Math.Abs(angle - Math.PI/2);
        }

        /// <summary>
        /// Builds a transform that first translates origin to (0,0,0), then rotates so
        /// profileNormal lies on +Z, then rotates about Z so the path-plane direction (tracked
        /// through curve1) points along +Y in plan. The rotation axis is Z×profileNormal. When
        /// profileNormal is within 1e-9 rad of ±Z, the cross product vanishes, so X is used
        /// instead: a normal of -Z is then turned by π about X. AngleOnPlaneTo gives a
        /// counter-clockwise angle in 0..2π, so no sign handling is needed.
        /// </summary>
        public static Transform curveTransform(XYZ origin, XYZ profileNormal, XYZ pathPlaneNormal)
        {
            
            Curve curve1 = null;
            double angleBetween=0;
            double tolerance = 0.000000001;
            Transform translationMtx = null;
            Transform rotationMtx = null;
            Transform rotationMtx2 = null;


            curve1 = Line.CreateUnbound(origin, pathPlaneNormal);
            translationMtx = Transform.CreateTranslation(XYZ.Zero.Subtract(origin));

            curve1 = curve1.CreateTransformed(translationMtx);

            angleBetween = XYZ.BasisZ.AngleTo(profileNormal);
            XYZ tPathPlaneNormal = null;

            if (tolerance <= Math.Abs(Math.PI - angleBetween) &&
                tolerance <= Math.Abs(angleBetween))
            {
                tPathPlaneNormal = XYZ.BasisZ.CrossProduct(profileNormal);
            }
            else
            {
                tPathPlaneNormal = XYZ.BasisX;
                
            }

            tPathPlaneNormal = tPathPlaneNormal.Normalize();
            
            angleBetween = profileNormal.AngleOnPlaneTo(XYZ.BasisZ, tPathPlaneNormal);
            
            if (tolerance > Math.Abs(angleBetween))
            {
                rotationMtx = Transform.Identity;
            }
            else
            {
                rotationMtx = Transform.CreateRotationAtPoint(tPathPlaneNormal, angleBetween, XYZ.Zero);
                
            }

            curve1 = curve1.CreateTransformed(rotationMtx);

            // The rotated unbound line's direction is the path-plane normal after the first
            // rotation.
            pathPlaneNormal = ((Line) curve1).Direction;
            
            double angleToRot = pathPlaneNormal.AngleOnPlaneTo(XYZ.BasisY, XYZ.BasisZ);

            rotationMtx2 = Transform.CreateRotationAtPoint(XYZ.BasisZ, angleToRot, XYZ.Zero);

           

            if (rotationMtx2 != null)
            {
                // In the product, the translation applies first, then rotationMtx, then
                // rotationMtx2.
                return rotationMtx2.Multiply(rotationMtx.Multiply(translationMtx));
            }
            else
            {
                return rotationMtx.Multiply(translationMtx);
            }
        }

        /// <summary>
        /// Takes a copy of the curve to the origin and then rotates it by profileAngleToXY about
        /// profileXaxis. After that, the case is chosen from pathPlaneNormal and profileNormal,
        /// which decides whether the curve is also turned about Z and/or mirrored through the YZ
        /// plane. The input curve is not changed; each CreateTransformed returns a new one.
        /// </summary>
        public static Curve curveTransform(Curve curve, double profileAngleToXY, XYZ origin, XYZ profileNormal,
            XYZ profileXaxis, XYZ pathPlaneNormal)
        {
            Transform transform = null;

            transform = Transform.CreateTranslation(XYZ.Zero.Subtract(origin));

            curve = curve.CreateTransformed(transform);

            transform = Transform.CreateRotationAtPoint(profileXaxis, profileAngleToXY, XYZ.Zero);

            curve = curve.CreateTransformed(transform);
            
            XYZ xAxisToPlane = XYZ.BasisX;
            XYZ yAxisToPlane = XYZ.BasisY;
            XYZ zAxisToPlane = XYZ.BasisZ;
            double diffAngleToProfXaxis = 0;
            Plane tPlane = null;

            // A path-plane normal with a Z component of 1e-7 or more takes the first case: a turn
            // about Z followed by the mirror.
            if (Math.Abs(pathPlaneNormal.Z) >= 0.0000001)
            {
                // AngleTo is unsigned (0..π). The turn is skipped when the angle is about 0 or π.
                // When profileXaxis points away from +Y, the angle is replaced by 2π minus itself.
                // Example: profileXaxis (0,-1,0) has angle π/2 to X and π to Y, so the curve turns
                // by 3π/2.
                diffAngleToProfXaxis = xAxisToPlane.AngleTo(profileXaxis);
                
                if (diffAngleToProfXaxis > 0.00001 &&
                    Math.Abs(diffAngleToProfXaxis - Math.PI) > 0.0001)
                {
                    if (yAxisToPlane.AngleTo(profileXaxis) > Math.PI / 2)
                    {
                        diffAngleToProfXaxis = 2*Math.PI - diffAngleToProfXaxis;
                    }
                    transform = Transform.CreateRotationAtPoint(XYZ.BasisZ, diffAngleToProfXaxis, XYZ.Zero);
                    curve = curve.CreateTransformed(transform);
                }
                // Reflection through the plane with normal X at the origin negates every X
                // coordinate.
                tPlane = new Plane(XYZ.BasisX, XYZ.Zero);
                transform = Transform.CreateReflection(tPlane);
                curve = curve.CreateTransformed(transform);

            }
                //Normal OK and parallel to Z
            else if (Math.Abs(pathPlaneNormal.Z) < 0.0000001 &&
                profileNormal.CrossProduct(zAxisToPlane).GetLength() < 0.0000001)
            {
                // Horizontal path normal along ±Y with a profile lying in XY: the same Z turn as
                // above, without the mirror.
                if (pathPlaneNormal.CrossProduct(yAxisToPlane).GetLength() < 0.0000001)
                {
                    diffAngleToProfXaxis = xAxisToPlane.AngleTo(profileXaxis);
                     
                    if (diffAngleToProfXaxis > 0.00001 &&
                        Math.Abs(diffAngleToProfXaxis - Math.PI) > 0.0001)
                    {
                        if (yAxisToPlane.AngleTo(profileXaxis) > Math.PI / 2)
                        {
                            diffAngleToProfXaxis = 2*Math.PI - diffAngleToProfXaxis;
                        }
                        transform = Transform.CreateRotationAtPoint(XYZ.BasisZ, diffAngleToProfXaxis, XYZ.Zero);
                        curve = curve.CreateTransformed(transform);
                    }
                }
                    //Normal OK and parallel to X
                else if (pathPlaneNormal.CrossProduct(xAxisToPlane).GetLength() < 0.0000001)
                {
                    // Horizontal path normal along ±X: the Z turn followed by the YZ mirror. Any
                    // other horizontal direction in this branch leaves the curve as it was after
                    // the first rotation.
                    diffAngleToProfXaxis = xAxisToPlane.AngleTo(profileXaxis);
                     
                    if (diffAngleToProfXaxis > 0.00001 &&
                        Math.Abs(diffAngleToProfXaxis - Math.PI) > 0.0001)
                    {
                        if (yAxisToPlane.AngleTo(profileXaxis) > Math.PI / 2)
                        {
                            diffAngleToProfXaxis = 2*Math.PI - diffAngleToProfXaxis;
                        }
                        transform = Transform.CreateRotationAtPoint(XYZ.BasisZ, diffAngleToProfXaxis, XYZ.Zero);
                        curve = curve.CreateTransformed(transform);
                    }
                    tPlane = new Plane(XYZ.BasisX, XYZ.Zero);
                    transform = Transform.CreateReflection(tPlane);
                    curve = curve.CreateTransformed(transform);

                }
            } 
            else if (Math.Abs(pathPlaneNormal.Z) < 0.0000001 &&
                Math.Abs(pathPlaneNormal.Z) < 0.0000001)
            {
                // Remaining horizontal-normal cases turn about Z by the unsigned angle between +Y
                // and profileXaxis, skipped near 0 or π.
                diffAngleToProfXaxis = yAxisToPlane.AngleTo(profileXaxis);

                if (diffAngleToProfXaxis > 0.00001 &&
                    Math.Abs(diffAngleToProfXaxis - Math.PI) > 0.0001)
                {
                    transform = Transform.CreateRotationAtPoint(XYZ.BasisZ, diffAngleToProfXaxis, XYZ.Zero);
                    curve = curve.CreateTransformed(transform);
                }
            }
            
            return curve;
        }

        /// <summary>
        /// Every non-cyclic curve must be a Line and every cyclic one an Arc, since both are cast
        /// directly. Each curve is offset separately, then neighbours are trimmed or extended to
        /// meet, then the chain is returned reversed. Lengths are in the curves' own units, usually
        /// feet.
        /// </summary>
        public static CurveArray getOffsetedCurves(CurveArray curveArrIn, XYZ profileNormal, double offset)
        {
            List<Curve> curveLstTmp = new List<Curve>();
            
            //Treat the source curves for OFFSET strait lines
            foreach (Curve curve in curveArrIn)
            {
                if (!curve.IsCyclic)
                {
                    Line lineTmp = (Line) curve;
                    // The shift direction is profileNormal × line direction, so a consistently
                    // oriented loop moves to one side. Example: normal Z, line (0,0,0)-(10,0,0),
                    // offset 2 gives (0,2,0)-(10,2,0).
                    XYZ normalVect = profileNormal.CrossProduct(lineTmp.Direction);
                    XYZ p0 = lineTmp.GetEndPoint(0).Add(normalVect.Multiply(offset));
                    XYZ p1 = lineTmp.GetEndPoint(1).Add(normalVect.Multiply(offset));

                    curveLstTmp.Add(Line.CreateBound(p0, p1));
                }
                else
                {
                    // For an arc, the same cross-product rule is applied to the short chord from
                    // the start to normalized parameter 0.1. If that side vector is within 90° of
                    // the centre-to-chord-midpoint direction, the offset lies outward and the
                    // radius grows; otherwise points move toward the centre.
                    Line lineTmp1 = Line.CreateBound(curve.GetEndPoint(0), curve.Evaluate(0.1, true));
                    XYZ checkToIncrtOrDcrt = profileNormal.CrossProduct(lineTmp1.Direction);
                    Arc arcLine = (Arc) curve;
                    XYZ checkVect = lineTmp1.Evaluate(0.5, false).Subtract(arcLine.Center).Normalize();

                    bool addRadi = false;
                    if (checkToIncrtOrDcrt.AngleTo(checkVect) < Math.PI / 2)
                    {
                        addRadi = true;
                    }
                    
                    XYZ startPt = curve.GetEndPoint(0);
                    XYZ midlePt = curve.Evaluate(0.5, true);
                    XYZ endPt = curve.GetEndPoint(1);

                    XYZ centerToStartV = startPt.Subtract(arcLine.Center).Normalize();
                    XYZ centerToMidleV = midlePt.Subtract(arcLine.Center).Normalize();
                    XYZ centerToEndV = endPt.Subtract(arcLine.Center).Normalize();

                    if (!addRadi)
                    {
                        centerToStartV = centerToStartV.Negate();
                        centerToMidleV = centerToMidleV.Negate();
                        centerToEndV = centerToEndV.Negate();
                    }

                    XYZ newStartPt = startPt.Add(centerToStartV.Multiply(offset));
                    XYZ newMidlePt = midlePt.Add(centerToMidleV.Multiply(offset));
                    XYZ newEndPt = endPt.Add(centerToEndV.Multiply(offset));

                    // The offset arc is rebuilt through the moved start, end and midpoint, keeping
                    // its sweep direction.
                    Arc tArc = Arc.Create(newStartPt, newEndPt, newMidlePt);
                    curveLstTmp.Add(tArc);
                }
            }

            // Find Intersection Points neiboard

            for (int i = 0; i < curveLstTmp.Count - 1; i++)
            {
                if (!curveLstTmp[i].IsCyclic && !curveLstTmp[i + 1].IsCyclic)
                {
                    IntersectionResultArray resArr;

                    Line line1 = (Line) curveLstTmp[i];
                    Line line2 = (Line) curveLstTmp[i + 1];
                    Line unbndLine1 = Line.CreateUnbound(line1.GetEndPoint(0), line1.Direction);
                    Line unbndLine2 = Line.CreateUnbound(line2.GetEndPoint(0), line2.Direction);

                    // Infinite lines are intersected so the corner is found even when the offset
                    // segments fall short or overrun. Parallel lines give no single point and stay
                    // unchanged.
                    if (unbndLine1.Intersect(unbndLine2, out resArr) == SetComparisonResult.Overlap)
                    {
                        IntersectionResult tRes = resArr[0];

                        curveLstTmp[i] = Line.CreateBound(curveLstTmp[i].GetEndPoint(0), tRes.XYZPoint);

                        curveLstTmp[i + 1] = Line.CreateBound(tRes.XYZPoint, curveLstTmp[i + 1].GetEndPoint(1));
                    }
                }

                else if (!curveLstTmp[i].IsCyclic && curveLstTmp[i + 1].IsCyclic)
                {
                    IntersectionResultArray resArr;

                    Line line1 = (Line)curveLstTmp[i];
                    Line unbndLine1 = Line.CreateUnbound(line1.GetEndPoint(0), line1.Direction);
                        
                    Arc arc = (Arc) curveLstTmp[i + 1];
                    // The arc is widened to a full circle so the line can meet it beyond the arc's
                    // current ends.
                    Arc circle = Arc.Create(arc.Center, arc.Radius, 0, 2 * Math.PI, arc.XDirection, arc.YDirection);

                    if (unbndLine1.Intersect(circle, out resArr) == SetComparisonResult.Overlap)
                    {
                        IntersectionResult tRes = resArr[0];

                        XYZ finalPoint = tRes.XYZPoint;

                        // With two hits, the one with the smaller sum of distances to the line's
                        // endpoints is kept, which is the hit nearest the segment.
                        if (resArr.Size > 1)
                        {
                            IntersectionResult tRes2 = resArr[1];
                            XYZ tPoint = tRes2.XYZPoint;

                            double  sumDist = 0;
                            double  sumDist2 = 0;


                            sumDist = line1.GetEndPoint(0).DistanceTo(finalPoint) + line1.GetEndPoint(1).DistanceTo(finalPoint);
                            sumDist2 = line1.GetEndPoint(0).DistanceTo(tPoint) + line1.GetEndPoint(1).DistanceTo(tPoint);

                            if (sumDist > sumDist2)
                            {
                                finalPoint = tPoint;
                            }
                        }

                        curveLstTmp[i] = Line.CreateBound(curveLstTmp[i].GetEndPoint(0), finalPoint);
                        // The arc is rebuilt from the new corner to its old end through its point
                        // at 0.8 of its length. That interior point is read before the list entry
                        // is replaced, keeping the arc on the same side.
                        curveLstTmp[i + 1] = Arc.Create(finalPoint, curveLstTmp[i + 1].GetEndPoint(1),
                            curveLstTmp[i + 1].Evaluate(0.8, true));
                    }
 
                }

                else if (curveLstTmp[i].IsCyclic && !curveLstTmp[i + 1].IsCyclic)
                {
                    IntersectionResultArray resArr;

                    Arc arc = (Arc)curveLstTmp[i];
                    Arc circle = Arc.Create(arc.Center, arc.Radius, 0, 2 * Math.PI, arc.XDirection, arc.YDirection);

                    Line line2 = (Line)curveLstTmp[i + 1];
                    Line unbndLine2 = Line.CreateUnbound(line2.GetEndPoint(0), line2.Direction);

                    // Mirror of the line–arc case: the corner closes the arc's end and starts the
                    // line. The point at 0.2 along the arc keeps the arc's shape near its kept
                    // start.
                    if (circle.Intersect(unbndLine2, out resArr) == SetComparisonResult.Overlap)
                    {
                        IntersectionResult tRes = resArr[0];

                        XYZ finalPoint = tRes.XYZPoint;

                        if (resArr.Size > 1)
                        {
                            IntersectionResult tRes2 = resArr[1];
                            XYZ tPoint = tRes2.XYZPoint;

                            double sumDist = 0;
                            double sumDist2 = 0;


                            sumDist = line2.GetEndPoint(1).DistanceTo(finalPoint) + line2.GetEndPoint(0).DistanceTo(finalPoint);
                            sumDist2 = line2.GetEndPoint(1).DistanceTo(tPoint) + line2.GetEndPoint(0).DistanceTo(tPoint);

                            if (sumDist > sumDist2)
                            {
                                finalPoint = tPoint;
                            }
                        }

                        curveLstTmp[i] = Arc.Create(curveLstTmp[i].GetEndPoint(0), finalPoint,
                            curveLstTmp[i].Evaluate(0.2, true));
                        curveLstTmp[i + 1] = Line.CreateBound(finalPoint, curveLstTmp[i + 1].GetEndPoint(1));
                    }
                }
            }

            // Regenerate new single CurveArray
            for (int i = 0; i < curveLstTmp.Count; i++)
            {
                curveLstTmp[i] = curveLstTmp[i].CreateReversed();
            }
            curveLstTmp.Reverse();

            CurveArray curveArrOut = new CurveArray();
            foreach (Curve curve in curveLstTmp)
            {
                curveArrOut.Append(curve);
            }

            return curveArrOut;
        }

        /// <summary>
        /// Returns true only after FamilyManager.Set succeeds. It returns false when fParam is null
        /// or Set throws, and the exception is not passed on. With allowNegative false the stored
        /// value is made positive, so -25 becomes 25.
        /// </summary>
        public static bool setDblValue(FamilyManager familyMng, FamilyParameter fParam, double dblVal, Boolean allowNegative)
        {
            Exception ex = null;
            String message = null;
            try
            {
                if (fParam != null)
                {
                    if (!allowNegative)
                    {
                        dblVal = Math.Abs(dblVal);
                    }
                    familyMng.Set(fParam, dblVal);
                    return true;
                }
            }
            catch (Exception e1)
            {
                ex = e1;
                message = ex.ToString();
            }
            return false;
        }

        /// <summary>
        /// Reads the integer value of the named parameter in the family's current type. A missing
        /// parameter gives 0, so callers cannot tell that apart from a stored 0.
        /// </summary>
        public static int getCA_Plane_Data(Document familyDoc, String paramName)
        {
            FamilyParameter fParam = familyDoc.FamilyManager.get_Parameter(paramName);

            if (fParam != null)
            {
                return Convert.ToInt32(familyDoc.FamilyManager.CurrentType.AsInteger(fParam));
            }
            else
            {
                return 0;
            }
            
        }

    }
}
