/*
 * Builds a prism in a family document. m_nmbOfCorners points are spaced evenly on a circle of
 * diameter m_diameter1 around m_basePoint, in the plane with normal m_normal. The points are
 * joined into a closed polygon, which is extruded by m_height. Failures are caught and recorded in
 * the inherited error fields.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;


namespace Welvidor.RevitCommonUtils
{
  /// <summary>
  /// 
  /// </summary>
  public class QMDNut: QMDBase
  {
    Double m_diameter1;
    Int32 m_nmbOfCorners;
    Double m_height;

    #region properties
    /// <summary>
    /// 
    /// </summary>
    public Double Diameter1
    {
      set { m_diameter1 = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public Int32 NmbOfCorners
    {
      set { m_nmbOfCorners = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public Double Height
    {
      set { m_height = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public XYZ BasePoint
    {
      // These setters write the inherited m_basePoint and m_normal, which Nut reads to place its
      // sketch plane.
      set { m_basePoint = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public XYZ Normal
    {
      set { m_normal = value; }
    }
    #endregion properties

    /// <summary>
    /// 
    /// </summary>
    /// <param name="m_revitApp"></param>
    /// <param name="m_familyDocument"></param>
    public void Nut(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
    {
      Plane geomPlane;
      SketchPlane sketchPl;
      CurveArrArray profArray;
      CurveArray profile;
      List<XYZ> listP;

      FamilyItemFactory faminfactor = null;
      geomPlane = null;
      sketchPl = null;
      profArray = null;
      profile = null;
      listP = null;
      Arc arc;
      XYZ xPos;
      Line line;
      Extrusion nutCreated = null;
      try
      {
        faminfactor = m_familyDocument.FamilyCreate;
        geomPlane = m_revitApp.Create.NewPlane(m_normal,m_basePoint);
        sketchPl = SketchPlane.Create(m_familyDocument,geomPlane);
        profArray = new CurveArrArray(); // pole krivkovych poli
        profile = new CurveArray();
        Double nutrad = m_diameter1/2;
        // vytvareni profilu
        // Nejdriv zjistim body
        listP = new List<XYZ>();
        // Corner i sits at angle i·2π/n from the plane's X axis. Corner 0 is placed directly; each
        // other corner is the start point of a helper arc beginning at that angle. For example, n
        // 6 and diameter 10 give corners 5 from the centre at 0°, 60°, … 300°.
        for (Int32 i = 0; i < m_nmbOfCorners; i++)
        {
          if (i == 0)
          {
            xPos = geomPlane.Origin.Add(geomPlane.XVec.Multiply(nutrad));
          }
          else // i >0
          {
            arc = Arc.Create(geomPlane,nutrad,
                i*2*Math.PI/m_nmbOfCorners,i*3*Math.PI/m_nmbOfCorners);
            xPos = arc.GetEndPoint(0);
          }
          listP.Add(xPos);
        }
        // Each corner is joined to the next and the last back to the first. Fewer than three
        // corners cannot enclose an area.
        for (Int32 i = 0; i < listP.Count;i++)
        {
          if (i < (listP.Count-1))
          {
            line = Line.CreateBound(listP[i],listP[i+1]);
          }
          else
          {
            line = Line.CreateBound(listP[i], listP[0]);
          }
          profile.Append(line);
        }
        profArray.Append(profile);
        // The polygon is extruded a distance m_height from the sketch plane.
        nutCreated = faminfactor.NewExtrusion(true, profArray, sketchPl,
          m_height);
        
      }
      catch (Exception ex)
      {
        // The error is recorded and not rethrown.
        m_errCount++;
        geomErr = 1;
        m_errorInfo += "QMDNut/Unexpected exceptions occur When Creating Nut : " + ex.ToString() + "\r\n";
      }
    }
  }
}
