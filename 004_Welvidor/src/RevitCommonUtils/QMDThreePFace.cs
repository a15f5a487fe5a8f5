/*
 * Builds a thin triangular slab in a family document. The three points define both the sketch
 * plane and a closed triangle, which is extruded and offset so the slab is centred on the plane
 * with thickness m_faceThickness. Failures are caught and recorded in the inherited error fields.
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
  public class QMDThreePFace:QMDBase
  {
    /// <summary>
    /// Triangle corners, set through write-only properties before ThreePFace runs.
    /// </summary>
    XYZ m_point1;
    XYZ m_point2;
    XYZ m_point3;

    #region properties
    /// <summary>
    /// 
    /// </summary>
    public XYZ Point1
    {
      set { m_point1 = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public XYZ Point2
    {
      set { m_point2 = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public XYZ Point3
    {
      set { m_point3 = value; }
    }
    #endregion properties

    /// <summary>
    /// 
    /// </summary>
    /// <param name="m_revitApp"></param>
    /// <param name="m_familyDocument"></param>
    public void ThreePFace(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
    {
      CurveArray profile;
      XYZ N;
      Extrusion m_extr = null;
      CurveArrArray profArray;
      XYZ v1;
      XYZ v2;
      XYZ v3;
      Line line13;
      Line line12;
      Line line11;
      Plane geomPlane;
      SketchPlane sketch;
      FamilyItemFactory faminfactor = null;
      N = null;
      sketch = null;
      profArray = null;
      profile = null;
      v1 = null;
      v2 = null;
      v3 = null;
      geomPlane = null;
      line11 = null;
      line12 = null;
      line13 = null;      
      
      try
      {
        faminfactor = m_familyDocument.FamilyCreate;
        v2 = m_point2;
        // N is the unit cross product of the edges from point 2. For example, (1,0,0), (0,0,0) and
        // (0,1,0) give N = (0,0,1), with the plane through point 2. Collinear points give a zero
        // cross product.
        v1 = m_point1.Subtract(m_point2);
        v3 = m_point3.Subtract(m_point2);
        N = v1.CrossProduct(v3);
        N = N.Normalize();
        geomPlane = m_revitApp.Create.NewPlane(N, v2);
        sketch = SketchPlane.Create(m_familyDocument, geomPlane);
        profArray = new CurveArrArray();
        profile = new CurveArray();
        // The lines p1→p2→p3→p1 close the triangle.
        line11 = Line.CreateBound(m_point1, m_point2);
        line12 = Line.CreateBound(m_point2, m_point3);
        line13 = Line.CreateBound(m_point3, m_point1);
        profile.Append(line11);
        profile.Append(line12);
        profile.Append(line13);
        profArray.Append(profile);
        // The extrusion is created with an end of 0.01, then both offsets are reset to
        // ±m_faceThickness/2, so the slab straddles the plane.
        m_extr = faminfactor.NewExtrusion(true, profArray, sketch, 0.01);
        m_extr.StartOffset = -m_faceThickness / 2;
        m_extr.EndOffset = m_faceThickness / 2;
        
      }
      catch (Exception ex)
      {
        // The error is recorded and not rethrown.
        m_errCount++;
        geomErr = 1;
        m_errorInfo += "QMDThreePFace/Unexpected exceptions occur When Creating ThreePFace : " + ex.ToString() + "\r\n";
      }
    }
  }
}
