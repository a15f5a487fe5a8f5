/*
 * Builds a solid sphere in a family document by revolving a half-disc profile a full turn around
 * its own straight edge. Radius sets the size, and the inherited m_normal and m_basePoint set the
 * placement. Any exception is caught and recorded in the inherited error count, flag and text
 * instead of being thrown.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.ApplicationServices;


namespace Welvidor.RevitCommonUtils
{
	public class QMDBall : QMDBase
	{
		#region private member
  	private double m_radius;
  	
  	#endregion
  	
  	#region interface property
  	public double Radius
  	{set{m_radius = value;}}
  	#endregion
  	
  	
  	#region method
  	public void Ball(Autodesk.Revit.ApplicationServices.Application m_revitApp,Autodesk.Revit.DB.Document m_familyDocument)
  	{
  		FamilyItemFactory familyCreate = null;
		Plane plane2 = null;
  		SketchPlane sketchPlane1 = null;
  		Arc arc2 = null;
  		CurveArrArray curvearrarray1 = null;
  		Line ln1=null;
  		Line ln2=null;
  		CurveArray curvearr2 = null;
  		XYZ p1,p2;
  		Unit un = null;
  		double DIstep;
  		Revolution newrevolution = null;
  		try
  		{
  			familyCreate = m_familyDocument.FamilyCreate;
  			plane2 = m_revitApp.Create.NewPlane(m_normal,m_basePoint);
  			sketchPlane1 = SketchPlane.Create(m_familyDocument,plane2);
  			un = new Unit();
			DIstep = un.mmTofeet(15);
			// Radius is raised to at least the mmTofeet value of 15, and the raised value is
			// written back to the field.
			if(m_radius<DIstep)
				{m_radius = DIstep;}
			// The arc is centred on the plane origin and runs from -90 to 90 degrees, so its two
			// ends lie opposite each other through the centre; the chord joining them is a
			// diameter.
			arc2 = Arc.Create(plane2,m_radius,-Math.PI/2,Math.PI/2);
			curvearrarray1 = new CurveArrArray();
			curvearr2 = new CurveArray();
			p1 = arc2.GetEndPoint(0);
			p2 = arc2.GetEndPoint(1);
			ln2 = Line.CreateBound(p1,p2);
			// The axis is a second line along that same chord, so the half-disc turns about its
			// own diameter and sweeps out the whole sphere.
			ln1 = Line.CreateBound(p1, p2);
			curvearr2.Append(arc2);
			curvearr2.Append(ln2);
			curvearrarray1.Append(curvearr2);
			newrevolution = familyCreate.NewRevolution(true,curvearrarray1, sketchPlane1, ln1, 0, 2*Math.PI);
  		}
  		catch(Exception ex)
  		{
  			m_errCount = m_errCount + 1;
  			geomErr = 1;
  			m_errorInfo = m_errorInfo + "QMDBall/Unexpected exceptions occur When Creating Ball : " + ex.ToString() + "\r\n";
  		}
  	}
  	#endregion
	}
}
