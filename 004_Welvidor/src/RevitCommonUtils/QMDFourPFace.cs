/*
 * Builds a thin four-sided slab in a family document. A plane is derived from the first three
 * points, the outline p1→p2→p3→p4 is drawn in it, and the outline is extruded so the slab is
 * centred on that plane with thickness m_faceThickness. Failures are caught and recorded in the
 * inherited error fields.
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
  public class QMDFourPFace:QMDBase
  {
    /// <summary>
    /// Corner points, set through write-only properties before FourPFace runs; their order fixes
    /// the edge sequence of the outline.
    /// </summary>
    XYZ m_point1;
    XYZ m_point2;
    XYZ m_point3;
    XYZ m_point4;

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

    /// <summary>
    /// 
    /// </summary>
    public XYZ Point4
    {
      set { m_point4 = value; }
    }
    #endregion properties

    /// <summary>
    /// 
    /// </summary>
    /// <param name="m_revitApp"></param>
    /// <param name="m_familyDocument"></param>
    public void FourPFace(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
    {
      CurveArray profile;
      XYZ v1;
      XYZ v2;
      XYZ v3;
      XYZ v4;
      XYZ N;
      Extrusion extfpf;
      CurveArrArray profArray;
      Line line11;
      Line line12;
      Line line13;
      Line line14;
      Plane geomPlane;
      SketchPlane sketch;
      FamilyItemFactory faminfactor = null;
      v1 = null;
      v4 = null;
      v2 = null;
      v3 = null;
      geomPlane = null;
      sketch = null;
      profArray = null;
      profile = null;
      line11 = null;
      line12 = null;
      line13 = null;
      line14 = null;
      N = null;
      extfpf = null;
      try
      {
        faminfactor = m_familyDocument.FamilyCreate;
        v2 = m_point2;
        // v1, the plane normal, is the unit cross product of the edges from point 2 to points 1
        // and 3, and point 2 is the plane origin. Three collinear points give a zero cross
        // product.
        v3 = m_point1.Subtract(m_point2);
        N = m_point3.Subtract(m_point2);
        v1 = v3.CrossProduct(N);
        v1 = v1.Normalize();
        v3 = m_point4.Subtract(m_point2);
        v4 = v3.CrossProduct(N);
        v4.Normalize();
        geomPlane = m_revitApp.Create.NewPlane(v1, v2);
        sketch = SketchPlane.Create(m_familyDocument, geomPlane);
        profArray = new CurveArrArray();
        profile = new CurveArray();
        // The lines join the corners in order and close back to point 1.
        line11 = Line.CreateBound(m_point1, m_point2);
        line12 = Line.CreateBound(m_point2, m_point3);
        line13 = Line.CreateBound(m_point3, m_point4);
        line14 = Line.CreateBound(m_point4, m_point1);
        profile.Append(line11);
        profile.Append(line12);
        profile.Append(line13);
        profile.Append(line14);
        profArray.Append(profile);
        // The extrusion is created with an end of 0.01 and its offsets are then reset; for
        // example, a thickness of 0.2 makes it span -0.1 to 0.1 about the sketch plane.
        extfpf = faminfactor.NewExtrusion(true, profArray, sketch, 0.01);
        extfpf.StartOffset = -m_faceThickness / 2;
        extfpf.EndOffset = m_faceThickness / 2;
        
      }
      catch (Exception ex)
      {
        // The error is recorded and not rethrown.
        m_errCount++;
        geomErr = 1;
        m_errorInfo += "QMDFourPFace/Unexpected exceptions occur When Creating FourPFace : " + ex.ToString() + "\r\n";
      }
    }
  }
}
