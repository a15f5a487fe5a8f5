/*
 * Sweeps a hollow round section along a circular arc to form an elbow in a family document. The
 * section is two concentric circles with radii of half Diameter1 and half Diameter1 less the
 * inherited face thickness. They are drawn around the origin of the XY plane and passed as one
 * profile. The path is the arc through CenterArcSp, CenterArcEp and CenterArcMp, on a sketch plane
 * through m_basePoint normal to m_normal. Any exception is caught and recorded in the inherited
 * error count, flag and text.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.ApplicationServices;
namespace Welvidor.RevitCommonUtils
{ public class QMDElbow : QMDBase
{	
  	#region private member
  	private double m_radius1;
  	private double m_diameter1;
  	private double m_angle;//弯头弧的角度
  	
    /// <summary>
    /// The first two centre-line points are the ends of the path arc, and the third is a point on
    /// the arc between them.
    /// </summary>
    private XYZ m_centerarcsp;//起点
    private XYZ m_centerarcep;//终点
    private XYZ m_centerarcmp;//中间点
  	#endregion
  	#region interface property
    public double Radius1
  	{set{m_radius1 = value;}}
    public double Diameter1
  	{set{m_diameter1 = value;} }
    public double Angle
  	{set{m_angle = value;} }
  	#region xiugaihanshu
  	public XYZ CenterArcSp
  	{set{m_centerarcsp = value;}}
  	public XYZ CenterArcEp
  	{set{m_centerarcep = value;}}
  	public XYZ CenterArcMp
  	{set{m_centerarcmp = value;}}
  	#endregion
  	#endregion
  	
  	#region method
  	public void Elbow(Autodesk.Revit.ApplicationServices.Application m_revitApp,Autodesk.Revit.DB.Document m_familyDocument)
  	
  	{	FamilyItemFactory familyCreate = null;
  		XYZ p1 = null;
  		Plane plane1 = null;
  		Plane plane2 = null;
  		SketchPlane sketchPlane1 = null;
  		CurveArrArray curvearrarray1 = null;
  		CurveArray curvearr1 = null;
  		CurveArray curvearr2 = null;
  		CurveArray curvearr3 = null;
  		Sweep newsweep = null;
  		double thd;
  		Arc arc1,arc2,arc3,arc4;
  		SweepProfile sp1 = null;
  		Arc centerArc;//中心线的弧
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
  		       curvearr3 = new CurveArray();
  		       // thd is the inner radius. Each circle is made from two half arcs so that it forms
  		       // a closed loop in the profile.
  		       thd = m_diameter1/2-m_faceThickness;
  		       arc1 = Arc.Create(plane1,m_diameter1/2,0,Math.PI);
  		       arc2 = Arc.Create(plane1,m_diameter1/2,Math.PI,2*Math.PI);
  		       arc3 = Arc.Create(plane1,thd,0,Math.PI);
  		       arc4 = Arc.Create(plane1,thd,Math.PI,2*Math.PI);
  		       
  		       curvearr1.Append(arc1);
  		       curvearr1.Append(arc2);
  		       curvearr2.Append(arc3);
  		       curvearr2.Append(arc4);
  		       curvearrarray1.Append(curvearr1);
  		       curvearrarray1.Append(curvearr2);
  		       
  		       sp1 = m_revitApp.Create.NewCurveLoopsProfile(curvearrarray1);
  		       
  		       centerArc = Arc.Create(m_centerarcsp,m_centerarcep,m_centerarcmp);
  		       curvearr3.Append(centerArc);//中心线圆弧
  		       
  		       // The sweep is made only when the bend radius exceeds the outer pipe radius by more
  		       // than 1/304.8, that is 1 mm in feet. Otherwise the method ends with no element
  		       // created and no error recorded.
  		       if(centerArc.Radius>m_diameter1/2+1/304.8)
  		       {
  		       newsweep = familyCreate.NewSweep(true, curvearr3, sketchPlane1, sp1, 0, ProfilePlaneLocation.Start);
  		       }
  		       
  		    }
  		    
  		    catch (Exception ex)
  		{
  			m_errCount = m_errCount + 1;
  			geomErr = 1;
  			m_errorInfo = m_errorInfo + "QMDElbow/Unexpected exceptions occur When Creating Elbow  : " + ex.ToString() + "\r\n";
  		}
  		
  	}
  	#endregion
}
}
