/*
 * Plane geometry on three points treated as lying in one horizontal plane: several formulas read
 * only X and Y and copy Z from one input point. Public methods test whether a triangle has no
 * obtuse angle, split an obtuse triangle at the midpoint of its longest side, and give the
 * incircle's radius and center. calcThreeArcs finds one arc point per vertex. It does this by
 * rotating the three points through thirdPointOfArc, which first reorders them with
 * smallestAngleEdgeWithGivenEdge.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;


namespace Welvidor.SymbolUtils.Utility
{
    class CTriangle
    {
        /// <summary>
        /// Folds the angles at endPoint0 and endPoint1 (each between the shared edge and the edge
        /// to otherPoint) into 0..π/2. It then lists the endpoint with the smaller folded angle,
        /// otherPoint, and the other endpoint. Ties put endPoint1 first, and any null point gives
        /// null.
        /// </summary>
        private List<XYZ> smallestAngleEdgeWithGivenEdge(XYZ endPoint0, XYZ endPoint1, XYZ otherPoint)
        {
            List<XYZ> PointSequence = null;
            PointSequence = new List<XYZ>();
            double smallestAngle=0,anotherAngle=0;
            if (endPoint0 != null && endPoint1 != null && otherPoint != null)
            {
                smallestAngle = otherPoint.Subtract(endPoint0).AngleTo(endPoint1.Subtract(endPoint0));
                anotherAngle = endPoint0.Subtract(endPoint1).AngleTo(otherPoint.Subtract(endPoint1));
                if (smallestAngle > Math.PI / 2)
                {
                    smallestAngle = Math.PI - smallestAngle;
                }
                if (anotherAngle > Math.PI / 2)
                {
                    anotherAngle = Math.PI - anotherAngle;
                }

                if (smallestAngle < anotherAngle)
                {
                    PointSequence.Add(endPoint0);
                    PointSequence.Add(otherPoint);
                    PointSequence.Add(endPoint1);
                }
                else
                {
                    PointSequence.Add(endPoint1);
                    PointSequence.Add(otherPoint);
                    PointSequence.Add(endPoint0);
                }

                return PointSequence;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the middle of the arc from A to C on the circle that touches line AB at A, where
        /// A, B and C are the points after reordering.
        /// </summary>
        private XYZ thirdPointOfArc(XYZ endPoint0, XYZ endPoint1, XYZ otherPoint)
        {
            double xAxisValue, yAxisValue;
            double slopeAB, slopeAC;
            double normalSlopeAB, normalSlopeAC;
            double YIntersectAB, YIntersectAC;
            double radius;
            XYZ midPoint = null;
            XYZ Center = null;
            XYZ zeroPoint = null;
            XYZ zeroDirectVec = null;
            bool isYOnly, isXOnly, isACXOnly, isACYOnly;
            Int16 pointIndex = 0;

            List<XYZ> sortedList = null;
            isYOnly = isXOnly = isACXOnly = isACYOnly = false;
            xAxisValue = yAxisValue = 0;
            slopeAB = slopeAC = 0;
            normalSlopeAB = normalSlopeAC = 0;
            YIntersectAB = YIntersectAC = 0;
            radius = 0;
            // After reordering, endPoint0 (A) is the vertex with the smaller folded angle,
            // endPoint1 (B) is the original otherPoint, and otherPoint (C) is the remaining end.
            sortedList = smallestAngleEdgeWithGivenEdge(endPoint0, endPoint1, otherPoint);
            foreach (XYZ sortedPoint in sortedList)
            {
                if (sortedPoint != null)
                {
                    if (pointIndex == 0)
                    {
                        endPoint0 = sortedPoint;
                    }
                    else if (pointIndex == 1)
                    {
                        endPoint1 = sortedPoint;
                    }
                    else if (pointIndex == 2)
                    {
                        otherPoint = sortedPoint;
                    }
                    pointIndex++;
                }
            }
            // M, the midpoint of AC, lies on AC's perpendicular bisector and fixes which side of
            // the circle the result lands on.
            midPoint = endPoint0.Add(otherPoint);
            midPoint = midPoint.Divide(2);
            // Axis-aligned edges have zero or infinite slopes, so their perpendiculars are taken
            // directly as x = constant or y = constant. AC is checked only when AB is not
            // axis-aligned.
            if (endPoint1.Y - endPoint0.Y == 0 || endPoint1.X - endPoint0.X == 0)
            {
                if (endPoint1.Y - endPoint0.Y == 0)
                {
                    xAxisValue = endPoint0.X;
                    isYOnly = true;
                }
                if (endPoint1.X - endPoint0.X == 0)
                {
                    yAxisValue = endPoint0.Y;
                    isXOnly = true;
                }
            }
            else if (otherPoint.Y - endPoint0.Y == 0 || otherPoint.X - endPoint0.X == 0)
            {
                if (otherPoint.Y - endPoint0.Y == 0)
                {
                    xAxisValue = midPoint.X;
                    isACXOnly = true;
                }
                if (otherPoint.X - endPoint0.X == 0)
                {
                    yAxisValue = midPoint.Y;
                    isACYOnly = true;
                }
            }

            if (!isYOnly && !isXOnly)
            {
                // Line through A perpendicular to AB, in slope-intercept form.
                slopeAB = (endPoint1.Y - endPoint0.Y) / (endPoint1.X - endPoint0.X);
                normalSlopeAB = -1 * (1 / slopeAB);
                YIntersectAB = endPoint0.Y - normalSlopeAB * (endPoint0.X);
            }

            if (!isACXOnly && !isACYOnly)
            {
                // Perpendicular bisector of AC, through M.
                slopeAC = (otherPoint.Y - endPoint0.Y) / (otherPoint.X - endPoint0.X);
                normalSlopeAC = -1 * (1 / slopeAC);
                YIntersectAC = midPoint.Y - normalSlopeAC * midPoint.X;
            }


            // The center lies on both lines, so the circle passes through A and C and touches line
            // AB at A. The branches below solve the same intersection when one line is vertical or
            // horizontal.
            if (!isYOnly && !isXOnly && !isACXOnly && !isACYOnly)
            {
                xAxisValue = (YIntersectAC - YIntersectAB) / (normalSlopeAB - normalSlopeAC);
                yAxisValue = normalSlopeAC * xAxisValue + YIntersectAC;
            }
            else if (isYOnly && !isXOnly && !isACXOnly && !isACYOnly)
            {
                yAxisValue = normalSlopeAC * xAxisValue + YIntersectAC;
            }
            else if (!isYOnly && isXOnly && !isACXOnly && !isACYOnly)
            {
                xAxisValue = (yAxisValue - YIntersectAC) / normalSlopeAC;
            }
            else if (!isYOnly && !isXOnly && isACXOnly && !isACYOnly)
            {
                yAxisValue = normalSlopeAB * xAxisValue + YIntersectAB;
            }
            else if (!isYOnly && !isXOnly && !isACXOnly && isACYOnly)
            {
                xAxisValue = (yAxisValue - YIntersectAB) / normalSlopeAB;
            }

            // Example: for A=(0,0), B=(2,0), C=(2,2), AB is horizontal so x=0, and the bisector of
            // AC is y=-x+2. This gives center (0,2) and radius 2.
            Center = new XYZ(xAxisValue, yAxisValue, endPoint0.Z);

            radius = Center.DistanceTo(endPoint0);

            zeroPoint = midPoint.Subtract(Center).Normalize();

            // Stepping one radius from the center toward M lands on the arc between A and C; in
            // the example, (0,2) plus 2·(0.707,-0.707) gives about (1.414,0.586).
            zeroDirectVec = Center.Add(zeroPoint.Multiply(radius));

            return zeroDirectVec;
        }

        /// <summary>
        /// Right angles count as not obtuse (at most π/2); a null point gives false.
        /// </summary>
        public bool isAcuteTriangle(XYZ point1, XYZ point2, XYZ point3)
        {
            if (point1 != null && point2 != null && point3 != null)
            {
                double point1Angle = point2.Subtract(point1).AngleTo(point3.Subtract(point1));
                double point2Angle = point1.Subtract(point2).AngleTo(point3.Subtract(point2));
                double point3Angle = point1.Subtract(point3).AngleTo(point2.Subtract(point3));
                if (point1Angle <= Math.PI / 2 && point2Angle <= Math.PI / 2 && point3Angle <= Math.PI / 2)
                {
                    return true;
                }
                else
                { 
                    return false;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Checks the angles at point1, point2 and point3 in that order. At the first one above π/2
        /// it halves the opposite side and returns six points: two triangles that both start at the
        /// obtuse vertex. A triangle with no obtuse angle, or any null point, gives an empty list.
        /// </summary>
        public List<XYZ> divideInToTwo(XYZ point1, XYZ point2, XYZ point3)
        {
            List<XYZ> onePoints = null;
            XYZ point1AngleHalf = null, point2AngleHalf = null, point3AngleHalf= null;
            onePoints = new List<XYZ>();
            if (point1 != null && point2 != null && point3 != null)
            {
                double point1Angle = point2.Subtract(point1).AngleTo(point3.Subtract(point1));
                double point2Angle = point1.Subtract(point2).AngleTo(point3.Subtract(point2));
                double point3Angle = point1.Subtract(point3).AngleTo(point2.Subtract(point3));
                if (point1Angle > Math.PI / 2)
                {
                    point1AngleHalf = point2.Add(point3).Divide(2);
                    if (point1AngleHalf != null)
                    { 
                        onePoints.Add(point1);
                        onePoints.Add(point2);
                        onePoints.Add(point1AngleHalf);

                        onePoints.Add(point1);
                        onePoints.Add(point1AngleHalf);
                        onePoints.Add(point3);

                        return onePoints;
                    }
                    else
                    {
                        return onePoints;
                    }
                }
                else if (point2Angle > Math.PI / 2)
                {
                    point2AngleHalf = point3.Add(point1).Divide(2);
                    if (point2AngleHalf != null)
                    {
                        onePoints.Add(point2);
                        onePoints.Add(point1);
                        onePoints.Add(point2AngleHalf);

                        onePoints.Add(point2);
                        onePoints.Add(point2AngleHalf);
                        onePoints.Add(point3);

                        return onePoints;
                    }
                    else
                    {
                        return onePoints;
                    }
                }
                else if (point3Angle > Math.PI / 2)
                {
                    point3AngleHalf = point1.Add(point2).Divide(2);
                    if (point3AngleHalf != null)
                    {
                        onePoints.Add(point3);
                        onePoints.Add(point1);
                        onePoints.Add(point3AngleHalf);
                    
                        onePoints.Add(point3);
                        onePoints.Add(point3AngleHalf);
                        onePoints.Add(point2);

                        return onePoints;
                    }
                    else
                    {
                        return onePoints;
                    }
                }
                else
                {
                    return onePoints;
                }
            }
            return onePoints;
        }
        
        public double radiusOfIncentralCircle(XYZ point1, XYZ point2, XYZ point3)
        {
            double radius;
            // Area comes from the shoelace formula on X and Y and is divided by the semiperimeter
            // from 3D distances. For example, (0,0),(3,0),(0,4) gives 6/6 = 1. Collinear points
            // give 0, and three equal points give 0/0, which is NaN.
            double triangleArea = Math.Abs(0.5 * (point1.X * (point2.Y - point3.Y) + point2.X * (point3.Y - point1.Y) + point3.X * (point1.Y - point2.Y)));
            double halfOfCircum = (point1.DistanceTo(point2) + point2.DistanceTo(point3) + point3.DistanceTo(point1)) / 2;
            radius = (triangleArea / halfOfCircum);
            return radius;
        }
        
        /*
         * please reference to the http://en.wikipedia.org/wiki/Incenter website 
         */ 
        public XYZ centerOfIncentralCircle(XYZ point1, XYZ point2, XYZ point3)
        {
            double xAxisValue, yAxisValue;
            double edgeBC, edgeAC, edgeAB;
            edgeBC = point2.DistanceTo(point3);
            edgeAC = point1.DistanceTo(point3);
            edgeAB = point1.DistanceTo(point2);
            double sumAllEdge = (edgeBC + edgeAC + edgeAB);

            // Each vertex is weighted by the length of the side opposite it. For (0,0),(3,0),(0,4)
            // the weights 5, 4 and 3 sum to 12 and give (1,1), one unit from every side, matching
            // radiusOfIncentralCircle.
            xAxisValue = (edgeBC * point1.X + edgeAC * point2.X + edgeAB * point3.X) / sumAllEdge;
            yAxisValue = (edgeBC * point1.Y + edgeAC * point2.Y + edgeAB * point3.Y) / sumAllEdge;

            XYZ centerPoint = new XYZ(xAxisValue, yAxisValue,point1.Z);

            return centerPoint;
        }

        /*
         * calculate three arcs for given three points 
         */ 
        public List<XYZ> calcThreeArcs(XYZ point1, XYZ point2, XYZ point3)
        {
            List<XYZ> PointSequence = null;
            XYZ[] pointArray = null;
            XYZ thePoint3 = null;
            PointSequence = new List<XYZ>();
            // The result starts with the three input points and one arc point per vertex is
            // appended after them, so it normally holds six points.
            PointSequence.Add(point1);
            PointSequence.Add(point2);
            PointSequence.Add(point3);
            pointArray = PointSequence.ToArray<XYZ>();
            int index;
            int index1;
            int index2;
            for (index = 0; index < (pointArray.Length); index++)
            {
                // index1 and index2 wrap past 2 back to 0, so the calls use (p1,p2,p3), (p2,p3,p1)
                // and (p3,p1,p2); for example, index 2 gives 0 and 1.
                index1 = index + 1;
                if (index1 > 2)
                {
                    index1 = index1 - 3;
                }
                index2 = index + 2;
                if (index2 > 2)
                {
                    index2 = index2 - 3;
                }
                thePoint3 = thirdPointOfArc(pointArray.ElementAt(index), pointArray.ElementAt(index1), pointArray.ElementAt(index2));
                if (thePoint3 != null)
                { 
                    PointSequence.Add(thePoint3);
                }
            }
            return PointSequence;
        }

    }
}
