/*
 * Builds hollow or banded solids of revolution in a Revit family document. Inputs come from
 * write-only properties and from inherited fields such as m_basePoint, m_normal and
 * m_faceThickness. Each build method draws a closed profile in a plane that contains the axis and
 * revolves it a full turn about that axis. Ballsegment and Ballsegment2 also revolve a smaller
 * void and combine it with the solid so the void hollows it out. Ballsegment replaces the shared
 * m_normal with the negated direction vector, so calling it first changes what Ballsegment2 and
 * Ballsegment3 build on the same instance. Every failure is caught and recorded in the inherited
 * error fields instead of being thrown.
 */
using System;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
  /// <summary>
  /// 
  /// </summary>
  public class QMDBallsegment: QMDBase
  {
    /// <summary>
    /// Radii at the two ends of the piece. Ballsegment2 treats a zero m_radius2 as a profile that
    /// closes on the axis at the far end.
    /// </summary>
    Double m_radius1;
    Double m_radius2;
    /// <summary>
    /// Axial length of the piece, applied as a multiple of m_dirVector from m_basePoint.
    /// </summary>
    Double m_segmentLength;
    /// <summary>
    /// Axial distances are applied as multiples of this vector, so a non-unit vector scales every
    /// one of them.
    /// </summary>
    XYZ m_dirVector;
    /// <summary>
    /// m_ballRadius is read by Ballsegment2 and Ballsegment3; m_fullSegLength is read only by
    /// Ballsegment2.
    /// </summary>
    Double m_ballRadius;
    Double m_fullSegLength;

    #region properties
    /// <summary>
    /// 
    /// </summary>
    public Double Radius1
    {
      // The properties are write-only and are read only when a build method runs, so all of them
      // must be set beforehand.
      set { m_radius1 = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public Double Radius2
    {
      set { m_radius2 = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public Double SegmentLength
    {
      set { m_segmentLength = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public XYZ DirVector
    {
      set { m_dirVector = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public Double BallRadius
    {
      set { m_ballRadius = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public Double FullSegLength
    {
      set { m_fullSegLength = value; }
    }

    #endregion properties

    /// <summary>
    /// 
    /// </summary>
    /// <param name="m_revitApp"></param>
    /// <param name="m_familyDocument"></param>
    public void Ballsegment(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
    {
      XYZ pStart;
      XYZ pEnd;
      XYZ pInner;
      XYZ pC;
      XYZ pX;
      XYZ pPc;
      XYZ pPx;
      XYZ pTest;

      CurveArray profile1;
      CurveArray profile2;
      CurveArrArray profArray1;
      CurveArrArray profArray2;

      CombinableElementArray combEls;

      Ellipse cRad;
      Ellipse cRad2;

      FamilyItemFactory faminfactor = null;

      XYZ xPos1;
      Arc arc1;
      Line line11;
      Line line12;
      Line line13;
      Line line14;
      Line geoCurve11;

      Plane geomPlane1;
      Plane geomPlane2;
      SketchPlane sketch1;
      SketchPlane sketch2;

      
      Revolution rev1;
      Revolution rev2;
      Element dstE1;
      Element dstE2;
      CombinableElement combE1;
      CombinableElement combE2;
      
      geomPlane1 = null;
      sketch1 = null;
      profArray2 = null;
      profile2 = null;
      pPc = null;
      cRad2 = null;
      pStart = null;
      pEnd = null;
      pInner = null;
      pC = null;
      pX = null;
      sketch2 = null;
      pPx = null;
      pTest = null;
      profArray1 = null;
      profile1 = null;
      arc1 = null;
      line13 = null;
      geoCurve11 = null;
      xPos1 = null;
      cRad = null;
      line11 = null;
      line12 = null;
      geomPlane2 = null;
      line14 = null;
      rev2 = null;
      rev1 = null;
      dstE2 = null;
      dstE1 = null;
      combEls = null;
      combE1 = null;
      combE2 = null;
      
      try
      {
        faminfactor = m_familyDocument.FamilyCreate;
        // The inherited m_normal is overwritten with the direction vector and negated below, and
        // that change persists after the method returns.
        m_normal = m_dirVector;
        geomPlane1 = m_revitApp.Create.NewPlane(m_normal, m_basePoint);
        sketch1 = SketchPlane.Create(m_familyDocument,geomPlane1);
        // arc1 is only a helper: its start point at angle 0 lies on the plane's X axis, so pTest
        // becomes a unit direction perpendicular to the axis.
        arc1 = Arc.Create(geomPlane1,m_radius1,0,Math.PI/2);
        xPos1 = arc1.GetEndPoint(0);
        pTest = xPos1.Subtract(arc1.Center);
        pTest = pTest.Normalize();
        // pC is perpendicular to both the axis and pTest, so plane2, whose normal is pC, contains
        // the axis and pTest; both profiles are sketched in it.
        pC = m_normal.CrossProduct(pTest);
        pC = pC.Normalize();
        m_normal = m_normal.Negate();
        
        geomPlane2 = m_revitApp.Create.NewPlane(pC,m_basePoint);
        sketch2 = SketchPlane.Create(m_familyDocument,geomPlane2);

        pX = pC.Multiply(m_radius1);
        pPx = pC.Multiply(m_radius1-m_faceThickness);
        pStart = m_basePoint;
        // pStart is the profile corner, set m_radius2 across the axis from the base point.
        pStart = pStart.Add(pTest.Multiply(m_radius2));
        pEnd = m_normal.Multiply(m_segmentLength);
        pEnd = pEnd.Add(pStart);
        pInner = pC.Multiply(m_radius2-m_faceThickness);
        pInner = pInner.Add(pStart);
        // Quarter ellipse centred on pStart, with semi-axis m_segmentLength along the negated
        // direction and m_radius1-m_radius2 along pTest. It starts at the far end of the segment
        // and ends m_radius1 from the axis beside the base point. For example, r1 5, r2 2 and
        // length 3 give semi-axes of 3 and 3.
        cRad = Ellipse.Create(pStart,m_segmentLength, m_radius1-m_radius2, m_normal, pTest,0,Math.PI/2);
        // Both semi-axes shrink by m_faceThickness; with the numbers above and a thickness of 0.5
        // they become 2.5 and 2.5.
        cRad2 = Ellipse.Create(pStart,m_segmentLength-m_faceThickness, m_radius1-m_radius2-m_faceThickness, 
          m_normal, pTest,0,Math.PI/2);

        // Vytvoreni profilu pro horni cast rotace
        profArray1 = new CurveArrArray(); // pole krivkovych poli   
        profile1 = new CurveArray(); // pole krivek
        profArray2 = new CurveArrArray();
        profile2 = new CurveArray();
        XYZ endPoint1 = cRad.GetEndPoint(0);
        XYZ endPoint2 = cRad.GetEndPoint(1);
        XYZ endPoint3 = cRad2.GetEndPoint(0);
        XYZ endPoint4 = cRad2.GetEndPoint(1);
        // The lines join each ellipse end back to pStart, closing each profile as a
        // quarter-ellipse sector.
        line11 = Line.CreateBound(endPoint1, pStart);
        line12 = Line.CreateBound(endPoint2, pStart);
        line13 = Line.CreateBound(endPoint3, pStart);
        line14 = Line.CreateBound(endPoint4, pStart);
        
        pPc = m_basePoint;
        pPc = pPc.Add(m_normal.Multiply(m_segmentLength));
        // The revolution axis runs from the base point a distance m_segmentLength along the
        // negated direction.
        geoCurve11 = Line.CreateBound(m_basePoint, pPc);
        
        profile1.Append(cRad);
        profile1.Append(line11);
        profile1.Append(line12);
        profile2.Append(cRad2);
        profile2.Append(line13);
        profile2.Append(line14);
        profArray1.Append(profile1);
        profArray2.Append(profile2);
        // Both profiles are revolved a full turn about the same axis; true makes the solid and
        // false the void.
        rev1 = faminfactor.NewRevolution(true,profArray1,sketch2,geoCurve11,0,2*Math.PI);
        rev2 = faminfactor.NewRevolution(false,profArray2,sketch2,geoCurve11,0,2*Math.PI);
        dstE1 = m_familyDocument.GetElement(rev1.Id);
        dstE2 = m_familyDocument.GetElement(rev2.Id);

        combEls = new CombinableElementArray();
        // A Revolution is a CombinableElement, so the casts hold. Combining the pair lets the void
        // cut the solid.
        combE1 = (CombinableElement)dstE1;
        combE2 = (CombinableElement)dstE2;
        combEls.Append(combE1);
        combEls.Append(combE2);
        m_familyDocument.CombineElements(combEls);

        
      }
      catch (Exception ex)
      {
        // Nothing is rethrown; the counter, geomErr and the message are the only signals, and
        // elements created before the exception stay in the document.
        m_errCount++;
        geomErr = 1;
        m_errorInfo += "QMDBallsegment/Unexpected exceptions occur When Creating Ballsegment: " + ex.ToString() + "\r\n";
      }
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="m_revitApp"></param>
    /// <param name="m_familyDocument"></param>
    public void Ballsegment2(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
    {
      IntersectionResultArray intersRessA;
      IntersectionResult intersRes;
      
      XYZ pt12;

      CurveArray profile1;
      CurveArray profile2;
      CurveArrArray profArray1;
      CurveArrArray profArray2;

      CombinableElementArray combEls;

      FamilyItemFactory faminfactor = null;

      XYZ xP1;
      XYZ xP2;
      XYZ xP3;
      XYZ xPe1;
      XYZ xPe2;

      Arc arcSide;

      Line line11;
      Line line12;
      Line line13;

      Plane geomPlane1;
      Plane geomPlane2;
      SketchPlane sketch1;
      SketchPlane sketch2;

      
      Revolution rev1;
      Revolution rev2;
      Element dstE1;
      Element dstE2;
      CombinableElement combE1;
      CombinableElement combE2;
      
      geomPlane1 = null;
      sketch1 = null;
      profArray2 = null;
      profile2 = null;
      pt12 = null;
      xP3 = null;
      xP1 = null;
      xP2 = null;
      sketch2 = null;
      xPe2 = null;
      xPe1 = null;
      profArray1 = null;
      profile1 = null;
      line12 = null;
      line13 = null;
      line11 = null;
      arcSide = null;
      geomPlane2 = null;
      rev2 = null;
      rev1 = null;
      dstE2 = null;
      dstE1 = null;
      combEls = null;
      combE1 = null;
      combE2 = null;
      intersRessA = null;
      intersRes = null;      
      
      try
      {
        faminfactor = m_familyDocument.FamilyCreate;
        // xPe2 is the unit radial direction perpendicular to the axis and m_normal. The sketch
        // plane has normal m_normal, so it holds both the axis and xPe2 when m_normal is
        // perpendicular to m_dirVector.
        xPe2 = m_dirVector.CrossProduct(m_normal);
        xPe2 = xPe2.Normalize();
        geomPlane1 = m_revitApp.Create.NewPlane(m_normal, m_basePoint);
        sketch1 = SketchPlane.Create(m_familyDocument,geomPlane1);
        // xP1 is the outer corner at the base, xP2 the axis point at the far end. xP3 leaves the
        // axis by m_radius2 only when that radius is non-zero; otherwise the side arc ends on the
        // axis.
        xP1 = m_basePoint.Add(xPe2.Multiply(m_radius1));
        xP2 = m_basePoint.Add(m_dirVector.Multiply(m_segmentLength));
        xP3 = xP2;
        if (m_radius2 != 0) xP3 = xP3.Add(xPe2.Multiply(m_radius2));
        pt12 = m_basePoint.Add(m_dirVector.Multiply(m_segmentLength/2));
        // midH2 = sqrt(R² - midH²) is the half-chord at offset midH of a circle with radius
        // m_ballRadius. For example, R 10, full length 4 and segment 4 give midH 8 and midH2 6. A
        // midH larger than R makes Math.Sqrt return NaN.
        Double midH = m_ballRadius - m_fullSegLength + m_segmentLength/2;
        Double midH2 = Math.Sqrt(m_ballRadius*m_ballRadius - midH*midH);
        xPe1 = pt12;
        xPe1 = xPe1.Add(xPe2.Multiply(midH2));

        // Vytvoreni profilu pro horni cast rotace
        profArray1 = new CurveArrArray(); // pole krivkovych poli
        
        profile1 = new CurveArray(); // pole krivek
        line11 = Line.CreateBound(xP1,m_basePoint);
        if (m_radius2 != 0) line12 = Line.CreateBound(xP3, xP2);
        line13 = Line.CreateBound(m_basePoint, xP2);
        // Three-point arc from xP1 to xP3 through xPe1, which forms the curved side wall.
        arcSide = Arc.Create(xP1, xP3, xPe1);

        // The outer profile is the side arc, the radial line at the base and the axis line, plus
        // the far-end radial line when m_radius2 is non-zero; otherwise it has three curves.
        profile1.Append(arcSide);
        profile1.Append(line11);
        profile1.Append(line13);
        if (m_radius2 != 0) profile1.Append(line12);
        profArray1.Append(profile1);
        // line13 lies on the axis, so revolving about it a full turn sweeps the profile into the
        // solid.
        rev1 = faminfactor.NewRevolution(true,profArray1,sketch1,line13,0,2*Math.PI);
        
        // Vytvoreni profilu pro dolni cast rotace

        profArray2 = new CurveArrArray(); // pole krivkovych poli
        profile2 = new CurveArray(); // pole krivek
        // arcSmall is a full circle concentric with the side arc, m_faceThickness smaller. It is
        // used only to find where the inner wall meets the outer profile's lines.
        geomPlane2 = m_revitApp.Create.NewPlane(arcSide.Normal,arcSide.Center);
        sketch2 = SketchPlane.Create(m_familyDocument,geomPlane2);
        Arc arcSmall = Arc.Create(geomPlane2,arcSide.Radius-m_faceThickness,0,2*Math.PI);
        XYZ xP12 = new XYZ();
        XYZ xP11 = new XYZ();
        XYZ xP21 = new XYZ();
        // An intersection is used only when exactly one point is found; otherwise the point stays
        // at (0,0,0) from the default XYZ constructor.
        arcSmall.Intersect(line11,out intersRessA);
        if (intersRessA.Size == 1)
        {
          intersRes = intersRessA[0];
          xP12 = intersRes.XYZPoint;
        }

        intersRessA.Clear();
        // The far-end point comes from the radial line12 when it exists, otherwise from the axis
        // line13.
        if (m_radius2 != 0)
        {
          arcSmall.Intersect(line12, out intersRessA);
          if (intersRessA.Size == 1)
          {
            intersRes = intersRessA[0];
            xP11 = intersRes.XYZPoint;
          }
        }
        else
        {
          arcSmall.Intersect(line13, out intersRessA);
          if (intersRessA.Size == 1)
          {
            intersRes = intersRessA[0];
            xP11 = intersRes.XYZPoint;
          }
        }

        // lineMid runs from the base point to the outer arc's mid point. Its crossing with the
        // smaller circle gives the third point of the inner arc.
        Line lineMid = Line.CreateBound(m_basePoint,xPe1);
        intersRessA.Clear();
        arcSmall.Intersect(lineMid, out intersRessA);
        if (intersRessA.Size == 1)
        {
          intersRes = intersRessA[0];
          xP21 = intersRes.XYZPoint;
        }
        // The inner profile mirrors the outer one: arc xP12→xP11 through xP21 and a radial line to
        // the base point. With a non-zero m_radius2 it adds the axis to xP2 and a line to xP11;
        // otherwise the axis runs straight to xP11.
        Line lineSmall11 = Line.CreateBound(xP12,m_basePoint);
        Line lineSmall12 = null;
        Line lineSmall13;
        if (m_radius2 !=0)
        {
          lineSmall12 = Line.CreateBound(xP2, xP11);
          lineSmall13 = Line.CreateBound(m_basePoint, xP2);
        }
        else
        {
          lineSmall13 = Line.CreateBound(m_basePoint, xP11);
        }
        
        Arc arcSmall2 = Arc.Create(xP12, xP11, xP21);
        profile2.Append(arcSmall2);
        profile2.Append(lineSmall11);
        if (m_radius2 !=0)
        {
          profile2.Append(lineSmall13);
          profile2.Append(lineSmall12);
        }
        else
        {
          profile2.Append(lineSmall13);
        }
        profArray2.Append(profile2);
        // Besides being revolved, the inner profile is also drawn as model curves on sketch1.
        m_familyDocument.FamilyCreate.NewModelCurveArray(profile2,sketch1);
        // The void is revolved about lineSmall13, which lies on the axis, and is then combined
        // with the solid so it cuts it.
        rev2 = faminfactor.NewRevolution(false, profArray2, sketch2, lineSmall13, 0, 2 * Math.PI);


        dstE1 = m_familyDocument.GetElement(rev1.Id);
        dstE2 = m_familyDocument.GetElement(rev2.Id);

        combEls = new CombinableElementArray();
        combE1 = (CombinableElement)dstE1;
        combE2 = (CombinableElement)dstE2;
        combEls.Append(combE1);
        combEls.Append(combE2);
        m_familyDocument.CombineElements(combEls);
        
      }
      catch (Exception ex)
      {
        m_errCount++;
        geomErr = 1;
        m_errorInfo += "QMDBallsegment/Unexpected exceptions occur When Creating Ballsegment2 : " + ex.ToString() + "\r\n";
      }
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="m_revitApp"></param>
    /// <param name="m_familyDocument"></param>
    public void Ballsegment3(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
    {
      
      
      XYZ pt12;
      XYZ pt1;
      XYZ pt2;
      XYZ pt3;
      XYZ pt4;
      XYZ pt0;

      CurveArray profile1;
      CurveArrArray profArray1;

      

      FamilyItemFactory faminfactor = null;
      
      Arc arcSide;
      Arc arc2;

      Line line11;
      Line line12;
      Line line13;

      Plane geomPlane1;
      
      SketchPlane sketch1;
      
      
      Revolution rev1;     
            
      pt12 = null;      
      pt1 = null;
      pt2 = null;
      pt3 = null;
      pt4 = null;
      pt0 = null;
     
      profile1 = null;
      profArray1 = null;
      
      arcSide = null;
      arc2 = null;
      line11 = null;
      line12 = null;
      line13 = null;
      geomPlane1 = null;
      sketch1 = null;      
      rev1 = null;
            
      try
      {
        faminfactor = m_familyDocument.FamilyCreate;
        
        // The plane's normal is the cross product of m_normal and m_dirVector, so the plane
        // contains both vectors and every profile point built from them.
        pt12 = m_normal.CrossProduct(m_dirVector);
       
        geomPlane1 = m_revitApp.Create.NewPlane(pt12, m_basePoint);
        sketch1 = SketchPlane.Create(m_familyDocument, geomPlane1);

        Double rd1, rd2, an1;
        // rd1 = sqrt(R² - r1²) and rd2 = sqrt(R² - (rd1 + L/2)²). For example, R 10, r1 6 and L 2
        // give rd1 8, an1 9 and rd2 about 4.36.
        rd1 = Math.Sqrt(m_ballRadius * m_ballRadius - m_radius1 * m_radius1);
        an1 = rd1 + (m_segmentLength/2);
        rd2 = Math.Sqrt(m_ballRadius * m_ballRadius - an1 * an1);

        // pt1, pt0 and pt2 are the start, middle and end of the outer arc, offset along m_normal
        // by m_radius1, rd2 and m_radius2.
        pt1 = m_basePoint.Add(m_normal.Multiply(m_radius1));
        pt2 = m_basePoint.Add(m_dirVector.Multiply(m_segmentLength));
        pt2 = pt2.Add(m_normal.Multiply(m_radius2));
        pt0 = m_basePoint.Add(m_dirVector.Multiply(m_segmentLength / 2));
        pt0 = pt0.Add(m_normal.Multiply(rd2));
        pt3 = new XYZ(pt1.X,pt1.Y,pt1.Z);
        pt4 = new XYZ(pt2.X,pt2.Y,pt2.Z);
        pt12 = new XYZ(pt0.X,pt0.Y,pt0.Z);
        // pt13 lies rd1 behind the base point on the axis. With a unit m_normal perpendicular to
        // the axis, pt1 and pt0 are both m_ballRadius from it.
        XYZ pt13 = m_basePoint.Add(m_dirVector.Multiply(-rd1));
        // Copies of the arc points are pulled toward pt13 by a fixed length, not by
        // m_faceThickness, to form the inner arc.
        pt3 = pt3.Add((pt1.Subtract(pt13)).Normalize().Multiply(-0.0026246719160104987));
        pt4 = pt4.Add((pt2.Subtract(pt13)).Normalize().Multiply(-0.0026246719160104987));
        pt12 = pt12.Add((pt0.Subtract(pt13)).Normalize().Multiply(-0.0026246719160104987));
        // Outer arc, end line, reversed inner arc and start line form one closed loop, a thin
        // curved band.
        arcSide = Arc.Create(pt1, pt2, pt0);
        arc2 = Arc.Create(pt4, pt3, pt12);
        line12 = Line.CreateBound(pt2, pt4);
        line13 = Line.CreateBound(pt3, pt1);
        // Vytvoreni profilu pro horni cast rotace
        profArray1 = new CurveArrArray(); // pole krivkovych poli

        profile1 = new CurveArray(); // pole krivek
        XYZ endpoint1 = m_basePoint;
        endpoint1 = endpoint1.Add(m_dirVector.Multiply(m_segmentLength));

        line11 = Line.CreateBound(m_basePoint, endpoint1);

        profile1.Append(arcSide);
        profile1.Append(line12);
        profile1.Append(arc2);
        profile1.Append(line13);
        profArray1.Append(profile1);
        // Only one solid is made: the band is revolved a full turn about the axis line11, and
        // nothing is combined.
        rev1 = faminfactor.NewRevolution(true, profArray1, sketch1, line11, 0, 2 * Math.PI);
        
      }
      catch (Exception ex)
      {
        m_errCount++;
        geomErr = 1;
        m_errorInfo += "QMDBallsegment/Unexpected exceptions occur When Creating Ballsegment3 : " + ex.ToString() + "\r\n";
      }
    }
  }
}
