/*
 * Collects Revit curves (lines, arcs, circles, ellipses and polylines) into one CurveArray from
 * coordinates given in millimetres, converting them to the feet that Revit geometry uses. Each
 * newXxx method first formats its inputs into a text summary, then builds the curve, appends it to
 * curves and returns true. On a null curve or any exception it instead adds one to errCount,
 * appends a message plus that summary to errInfo and returns false. Every shape chooses between
 * two paths: inputs above a 1 mm size check are converted with CUnit before the Revit call, while
 * smaller ones are built at input scale and then scaled by m_transform. newPolyLine reuses newLine
 * for each segment, so the curve array and error log are state shared across all calls, and
 * nothing here clears them.
 */
using System;
using System.Collections.Generic;

namespace Welvidor.SymbolUtils.Geometry
{
    class CBase2D
    {
        /// <summary>
        /// Number of failed create calls since construction; nothing in this class resets it.
        /// </summary>
        private int m_errCount;
        /// <summary>
        /// Accumulated failure log; each failure appends a message and the input summary. It starts
        /// null, and C# string concatenation treats null as empty, so the first append needs no
        /// initialisation.
        /// </summary>
        private string m_errorInfo;

        /// <summary>
        /// Each successfully created curve is appended here in call order; the curves property
        /// hands out this same instance.
        /// </summary>
        private Autodesk.Revit.DB.CurveArray m_curveArray;

        /// <summary>
        /// Scaling transform for the small-shape path: geometry built from raw millimetre numbers
        /// is passed through it to reach feet.
        /// </summary>
        private Autodesk.Revit.DB.Transform m_transform;

        public CBase2D()
        {
            m_curveArray = new Autodesk.Revit.DB.CurveArray();
            m_transform = Autodesk.Revit.DB.Transform.Identity;
            // The identity's basis is scaled by the length of 1 mm in feet, so applying it to a
            // curve built from millimetre numbers gives the same size and position as converting
            // every coordinate first. ScaleBasis returns a new transform, hence the reassignment.
            m_transform = m_transform.ScaleBasis(Utility.CUnit.mmTofeet(1));
        }

        public int errCount
        {
            get
            {
                return m_errCount;
            }
        }

        public string errInfo
        {
            get
            {
                return m_errorInfo;
            }
        }

        /// <summary>
        /// Returns the live array, so curves appended later by this object appear in it, and
        /// changes made by callers affect it.
        /// </summary>
        public Autodesk.Revit.DB.CurveArray curves
        {
            get
            {
                return m_curveArray;
            }
        }



        /// <summary>
        /// Adds a circular arc from a centre, radius and start and end angles in radians, measured
        /// around the given axes. Angles are brought into range, forced into a positive sweep, and
        /// then checked against the 1 mm arc-length rule to choose the conversion path.
        /// </summary>
        public bool newArc(Autodesk.Revit.DB.XYZ centerPoint, double radius, double startAngle, double endAngle, Autodesk.Revit.DB.XYZ xAxis, Autodesk.Revit.DB.XYZ yAxis)
        {
            string sInfo = null;
            Autodesk.Revit.DB.Curve newCurve = null;
            double checkingRadius;

            sInfo = "";
            try
            {
                // The summary is built before any geometry work so a failure log carries the
                // inputs; a null point or axis throws here and is caught below with whatever
                // summary exists so far.
                sInfo = sInfo + "Center Point : " + centerPoint.ToString() + "\r\n";
                sInfo = sInfo + "Radius : " + radius + "\r\n";
                sInfo = sInfo + "Start Angle : " + startAngle + "\r\n";
                sInfo = sInfo + "End Angle : " + endAngle + "\r\n";
                sInfo = sInfo + "X axis : " + xAxis.ToString() + "\r\n";
                sInfo = sInfo + "Y axis : " + yAxis.ToString() + "\r\n";

                // Only one 2π correction is applied, so an angle beyond ±4π stays out of range
                // after this step.
                if (startAngle < -2 * System.Math.PI)
                {
                    startAngle = startAngle + 2 * System.Math.PI;
                }
                else if (startAngle > 2 * System.Math.PI)
                {
                    startAngle = startAngle - 2 * System.Math.PI;
                }

                if (endAngle < -2 * System.Math.PI)
                {
                    endAngle = endAngle + 2 * System.Math.PI;
                }
                else if (endAngle > 2 * System.Math.PI)
                {
                    endAngle = endAngle - 2 * System.Math.PI;
                }

                // Moves start back a full turn so the sweep is positive; e.g. start 3π/2 and end
                // π/2 become -π/2 to π/2, a half turn. Equal angles turn into a full circle.
                if (startAngle >= endAngle)
                {
                    startAngle = startAngle - 2 * System.Math.PI;
                }

                // Revit's Arc.Create requires unit axes, so non-unit input vectors are normalised
                // first.
                xAxis = xAxis.Normalize();
                yAxis = yAxis.Normalize();

                // Arc length in input units (radius times sweep), compared with 1 mm below; e.g.
                // radius 0.5 with a half-turn sweep gives about 1.57, which takes the direct
                // conversion path.
                checkingRadius = radius * System.Math.Abs(endAngle - startAngle);

                //minimum radius : 1mm
                if (checkingRadius > 1)
                {
                    // Centre and radius are converted to feet before creation; angles and axes
                    // carry no length and pass unchanged.
                    newCurve = Autodesk.Revit.DB.Arc.Create(Utility.CUnit.mmTofeetXYZ(centerPoint), Utility.CUnit.mmTofeet(radius), startAngle, endAngle, xAxis, yAxis);
                }
                else
                {
                    // Short arcs are built from the raw millimetre numbers and then scaled about
                    // the origin by m_transform, which shrinks the centre's distance from the
                    // origin as well as the radius, matching the first path.
                    newCurve = Autodesk.Revit.DB.Arc.Create(centerPoint, radius, startAngle, endAngle, xAxis, yAxis);

                    //revit 문서 TransFormed 
                    newCurve = newCurve.CreateTransformed(m_transform);

                }

                // A null curve is logged like an exception, with the input summary, and the curve
                // array is left unchanged.
                if (newCurve != null)
                {
                    m_curveArray.Append(newCurve);

                    return true;
                }
                else
                {
                    m_errCount = m_errCount + 1;
                    m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating Line : " + "\r\n";
                    m_errorInfo = m_errorInfo + sInfo;
                    return false;
                }
            }
            catch (System.Exception err)
            {
                // Any exception from Revit or from the formatting above is counted and logged with
                // the full exception text, and false is returned instead of rethrowing.
                m_errCount = m_errCount + 1;
                m_errorInfo = m_errorInfo + "Unexpected exceptions occur when creating Arc : " + err.ToString() + "\r\n";
                m_errorInfo = m_errorInfo + sInfo;
                return false;
            }
        }

        /// <summary>
        /// Adds an arc through two end points and a third point lying on the arc. Here the 1 mm
        /// check is on the three pairwise distances rather than on arc length: each must exceed 1
        /// for the points to be converted first.
        /// </summary>
        public bool newArc(Autodesk.Revit.DB.XYZ endPoint0, Autodesk.Revit.DB.XYZ endPoint1, Autodesk.Revit.DB.XYZ pointOnArc)
        {
            string sInfo = null;

            Autodesk.Revit.DB.Curve newCurve = null;

            double distancePointToPoint;
            double distancePointToMidPointOfArc;
            double distanceMidPointOfArcToPoint;

            sInfo = "";
            try
            {
                sInfo = sInfo + "Start Point : " + endPoint0.ToString() + "\r\n";
                sInfo = sInfo + "End Point : " + endPoint1.ToString() + "\r\n";
                sInfo = sInfo + "Mid Point : " + pointOnArc.ToString() + "\r\n";

                // Sides of the triangle formed by the three points; a single side of 1 or less
                // sends the whole arc down the scaled path.
                distancePointToPoint = endPoint0.DistanceTo(endPoint1);
                distanceMidPointOfArcToPoint = endPoint1.DistanceTo(pointOnArc);
                distancePointToMidPointOfArc = pointOnArc.DistanceTo(endPoint0);

                if ((distancePointToPoint > 1) && (distanceMidPointOfArcToPoint > 1) && (distancePointToMidPointOfArc > 1))
                {
                    newCurve = Autodesk.Revit.DB.Arc.Create(Utility.CUnit.mmTofeetXYZ(endPoint0), Utility.CUnit.mmTofeetXYZ(endPoint1), Utility.CUnit.mmTofeetXYZ(pointOnArc));
                }
                else
                {
                    // Built at input scale, then scaled to feet by m_transform like the other
                    // small-shape paths.
                    newCurve = Autodesk.Revit.DB.Arc.Create(endPoint0, endPoint1, pointOnArc);

                    //revit 문서 TransFormed 
                    newCurve = newCurve.CreateTransformed(m_transform);

                }

                if (newCurve != null)
                {
                    m_curveArray.Append(newCurve);

                    return true;
                }
                else
                {
                    m_errCount = m_errCount + 1;
                    m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating Line : " + "\r\n";
                    m_errorInfo = m_errorInfo + sInfo;
                    return false;
                }
            }
            catch (System.Exception err)
            {
                m_errCount = m_errCount + 1;
                m_errorInfo = m_errorInfo + "Unexpected exceptions occur when creating Arc : " + err.ToString() + "\r\n";
                m_errorInfo = m_errorInfo + sInfo;
                return false;
            }
        }

        /// <summary>
        /// Adds a full circle from 0 to 2π, lying in a plane parallel to world XY through the
        /// centre and using world X and Y as axes. Here the check is on the radius itself: radius 2
        /// converts directly, radius 0.5 goes through m_transform.
        /// </summary>
        public bool newCircle(Autodesk.Revit.DB.XYZ centerPoint, double radius)
        {
            Autodesk.Revit.DB.Curve newCurve;

            string sInfo = null;

            newCurve = null;

            sInfo = "";
            try
            {
                sInfo = sInfo + "Center Point : " + centerPoint.ToString() + "\r\n";
                sInfo = sInfo + "Radius : " + radius + "\r\n";

                if (radius > 1)
                {
                    newCurve = Autodesk.Revit.DB.Arc.Create(Utility.CUnit.mmTofeetXYZ(centerPoint), Utility.CUnit.mmTofeet(radius), 0, 2 * System.Math.PI, new Autodesk.Revit.DB.XYZ(1, 0, 0), new Autodesk.Revit.DB.XYZ(0, 1, 0));
                }
                else
                {
                    newCurve = Autodesk.Revit.DB.Arc.Create(centerPoint, radius, 0, 2 * System.Math.PI, new Autodesk.Revit.DB.XYZ(1, 0, 0), new Autodesk.Revit.DB.XYZ(0, 1, 0));

                    //revit 문서 TransFormed 
                    newCurve = newCurve.CreateTransformed(m_transform);
                }

                if (newCurve != null)
                {
                    m_curveArray.Append(newCurve);

                    return true;
                }
                else
                {
                    m_errCount = m_errCount + 1;
                    m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating Line : " + "\r\n";
                    m_errorInfo = m_errorInfo + sInfo;
                    return false;
                }
            }
            catch (System.Exception err)
            {
                m_errCount = m_errCount + 1;
                m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating Circle : " + err.ToString() + "\r\n";
                m_errorInfo = m_errorInfo + sInfo;
                return false;
            }
        }

        /// <summary>
        /// Adds an elliptical arc with separate radii along xVec and yVec, using the same angle
        /// handling as the centre-radius newArc. The direct path needs both radius-times-sweep
        /// values above 1; e.g. radii 10 and 0.2 with a sweep of π give 31.4 and 0.63, so the whole
        /// ellipse is built at input scale and scaled by m_transform.
        /// </summary>
        public bool newEllipse(Autodesk.Revit.DB.XYZ centerPoint, double radiusX, double radiusY, Autodesk.Revit.DB.XYZ xVec, Autodesk.Revit.DB.XYZ yVec, double startAngle, double endAngle)
        {
            string sInfo = null;
            Autodesk.Revit.DB.Curve newCurve = null;

            double checkingRadiusX;
            double checkingRadiusY;

            sInfo = "";
            try
            {
                sInfo = sInfo + "Center Point : " + centerPoint.ToString() + "\r\n";
                sInfo = sInfo + "Radius X: " + radiusX + "\r\n";
                sInfo = sInfo + "Radius Y: " + radiusY + "\r\n";
                sInfo = sInfo + "Start Angle : " + startAngle + "\r\n";
                sInfo = sInfo + "End Angle : " + endAngle + "\r\n";
                sInfo = sInfo + "X axis : " + xVec + "\r\n";
                sInfo = sInfo + "Y axis : " + yVec + "\r\n";

                if (startAngle < -2 * System.Math.PI)
                {
                    startAngle = startAngle + 2 * System.Math.PI;
                }
                else if (startAngle > 2 * System.Math.PI)
                {
                    startAngle = startAngle - 2 * System.Math.PI;
                }

                if (endAngle < -2 * System.Math.PI)
                {
                    endAngle = endAngle + 2 * System.Math.PI;
                }
                else if (endAngle > 2 * System.Math.PI)
                {
                    endAngle = endAngle - 2 * System.Math.PI;
                }

                if (startAngle >= endAngle)
                {
                    startAngle = startAngle - 2 * System.Math.PI;
                }


                checkingRadiusX = radiusX * System.Math.Abs(endAngle - startAngle);
                checkingRadiusY = radiusY * System.Math.Abs(endAngle - startAngle);


                // Direction vectors are normalised after the length checks; they do not enter
                // those checks, so their input length has no effect on the chosen path.
                xVec = xVec.Normalize();
                yVec = yVec.Normalize();


                //minimum radius : 1mm
                if ((checkingRadiusX > 1) && (checkingRadiusY > 1))
                {
                    newCurve = Autodesk.Revit.DB.Ellipse.Create(Utility.CUnit.mmTofeetXYZ(centerPoint), Utility.CUnit.mmTofeet(radiusX), Utility.CUnit.mmTofeet(radiusY), xVec, yVec, startAngle, endAngle);
                }
                else
                {
                    // Built from the raw millimetre numbers, then scaled about the origin to feet.
                    newCurve = Autodesk.Revit.DB.Ellipse.Create(centerPoint, radiusX, radiusY, xVec, yVec, startAngle, endAngle);

                    //revit 문서 TransFormed 
                    newCurve = newCurve.CreateTransformed(m_transform);

                }

                if (newCurve != null)
                {
                    m_curveArray.Append(newCurve);

                    return true;
                }
                else
                {
                    m_errCount = m_errCount + 1;
                    m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating Line : " + "\r\n";
                    m_errorInfo = m_errorInfo + sInfo;
                    return false;
                }
            }
            catch (System.Exception err)
            {
                m_errCount = m_errCount + 1;
                m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating Ellipse : " + err.ToString() + "\r\n";
                m_errorInfo = m_errorInfo + sInfo;
                return false;
            }
        }

        /// <summary>
        /// Adds a bound line between two points. Points more than 1 apart are converted before
        /// Line.CreateBound; closer ones are built at input scale and then scaled by m_transform.
        /// </summary>
        public bool newLine(Autodesk.Revit.DB.XYZ endPoint0, Autodesk.Revit.DB.XYZ endPoint1)
        {
            Autodesk.Revit.DB.Curve newCurve;

            string sInfo = null;

            double distancePointToPoint;

            newCurve = null;

            sInfo = "";
            try
            {
                sInfo = sInfo + "Start Point : " + endPoint0.ToString() + "\r\n";
                sInfo = sInfo + "End Point : " + endPoint1.ToString() + "\r\n";

                distancePointToPoint = endPoint0.DistanceTo(endPoint1);

                if (distancePointToPoint > 1)
                {
                    newCurve = Autodesk.Revit.DB.Line.CreateBound(Utility.CUnit.mmTofeetXYZ(endPoint0), Utility.CUnit.mmTofeetXYZ(endPoint1));
                }
                else
                {
                    newCurve = Autodesk.Revit.DB.Line.CreateBound(endPoint0, endPoint1);

                    //revit 문서 TransFormed 
                    newCurve = newCurve.CreateTransformed(m_transform);

                }

                if (newCurve != null)
                {
                    m_curveArray.Append(newCurve);

                    return true;
                }
                else
                {
                    m_errCount = m_errCount + 1;
                    m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating Line : " + "\r\n";
                    m_errorInfo = m_errorInfo + sInfo;
                    return false;
                }
            }
            catch (System.Exception err)
            {
                m_errCount = m_errCount + 1;
                m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating Line : " + err.ToString() + "\r\n";
                m_errorInfo = m_errorInfo + sInfo;
                return false;
            }
        }

        /// <summary>
        /// Adds one line per consecutive pair of points, so n points give up to n-1 lines, and no
        /// closing segment back to the first point is added. The result starts true only with at
        /// least two points, so an empty or one-point list returns false without adding anything or
        /// logging an error.
        /// </summary>
        public bool newPolyLine(List<Autodesk.Revit.DB.XYZ> pointList)
        {
            int nCount;
            Autodesk.Revit.DB.XYZ[] pointArray = null;
            bool bCreated;

            Autodesk.Revit.DB.XYZ firstPoint = null;
            Autodesk.Revit.DB.XYZ secondPoint = null;

            try
            {
                // A null list throws here and is logged in the catch below; unlike the
                // single-shape methods, no input summary is appended.
                pointArray = pointList.ToArray();

                bCreated = pointArray.Length > 1;

                for (nCount = 0; nCount < pointArray.Length - 1; nCount++)
                {

                    firstPoint = (Autodesk.Revit.DB.XYZ)pointArray.GetValue(nCount);
                    secondPoint = (Autodesk.Revit.DB.XYZ)pointArray.GetValue(nCount + 1);

                    // The non-short-circuit & means every later segment is still attempted after
                    // one fails; each failed segment logs its own error through newLine, and the
                    // overall result becomes false.
                    bCreated = bCreated & newLine(firstPoint, secondPoint);
                }

                return bCreated;

            }
            catch (System.Exception err)
            {
                m_errCount = m_errCount + 1;
                m_errorInfo = m_errorInfo + "Unexpected exceptions occur When Creating PolyLine: " + err.ToString() + "\r\n";
                return false;
            }
        }


    }
}
