/*
 * Sweeps a circle of Radius2 around a full circle of Radius1 to make a solid ring in a family
 * document. The profile is drawn on the XY plane through the origin. The path lies on a sketch
 * plane through m_basePoint normal to m_normal. Any exception is caught and recorded in the
 * inherited error count, flag and text.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.ApplicationServices;
namespace Welvidor.RevitCommonUtils
{ public class QMDTorus : QMDBase
{	
  	#region private member
  	/// <summary>
  	/// Radius of the path circle; Radius2 is the radius of the swept section.
  	/// </summary>
  	private double m_radius1;
  	private double m_radius2;
  	private double m_nonCentralDistance;
  	#endregion
  	#region interface property
  	public double Radius1
  	{set{m_radius1 = value;}}
  	public double Radius2
  	{set{m_radius2 = value;}}
    #endregion
  	#region method
  	public void Torus(Autodesk.Revit.ApplicationServices.Application m_revitApp,Autodesk.Revit.DB.Document m_familyDocument)
  	{ 	FamilyItemFactory familyCreate = null;
  		XYZ p1 = null;
  		Plane plane1 = null;
  		Plane plane2 = null;
  		SketchPlane sketchPlane1 = null;
  		CurveArrArray curvearrarray1 = null;
  		CurveArray curvearr1 = null;
  		CurveArray curvearr2 = null;
  		Sweep newsweep;
  		Arc arc1 = null;
  		Arc arc2 = null;
  		Arc arc3 = null;
  		SweepProfile sp1 = null;
  		Unit un = null;
  		try
  		    {
  		    	familyCreate = m_familyDocument.FamilyCreate;
  		    	p1 = new XYZ(0,0,1);
  		    	plane1 = m_revitApp.Create.NewPlane(p1,XYZ.Zero);
  		    	plane2 = m_revitApp.Create.NewPlane(m_normal,m_basePoint);
  		    	sketchPlane1 = SketchPlane.Create(m_familyDocument,plane2);
  		    	curvearrarray1 = new CurveArrArray();
  		    	curvearr1 = new CurveArray();
  		    	curvearr2 = new CurveArray();
  		    	un = new Unit();
  		    	double halfThd;
  		    	
  		    	// halfThd is the mmTofeet value of 1. Both radii are raised to at least half of
  		    	// it, and the raised values are written back to the fields.
  		    	halfThd = un.mmTofeet(1);
  		    	if(m_radius1 < halfThd/2)
  		    	{m_radius1 = halfThd/2;};
  		    	if(m_radius2 < halfThd/2)
  		    	{m_radius2 = halfThd/2;};
  		    	
  		    	arc1 = Arc.Create(plane1,m_radius2,0,Math.PI);
  		    	arc2 = Arc.Create(plane1,m_radius2,Math.PI,2*Math.PI);
  		    	
  		    	curvearr1.Append(arc1);
  		    	curvearr1.Append(arc2);
  		    	curvearrarray1.Append(curvearr1);
  		    	
  		    	sp1 = m_revitApp.Create.NewCurveLoopsProfile(curvearrarray1);
  		    	
  		    	// The path is a full circle around m_basePoint built from two half arcs. The
  		    	// profile is placed at the start of the path.
  		    	curvearr2.Append(Arc.Create(plane2,m_radius1,0,Math.PI));
  		    	arc3 = Arc.Create(plane2,m_radius1,Math.PI,2*Math.PI);
  		    	curvearr2.Append(arc3);
  		    	
  		    	newsweep = familyCreate.NewSweep(true, curvearr2, sketchPlane1, sp1, 0, ProfilePlaneLocation.Start);
  		    	
  		    }
  		    
  		catch (Exception ex)
  		{
  			m_errCount = m_errCount + 1;
  			geomErr = 1;
  			m_errorInfo = m_errorInfo + "QMDTorus/Unexpected exceptions occur When Creating Torus : " + ex.ToString() + "\r\n";
  		}
    }
    //end of method Torus
  	#endregion
}
}
