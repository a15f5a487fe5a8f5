/*
 * Creates a solid prism in a family document by extruding a four-sided profile along the inherited
 * m_normal. ProfilePointArray gives the corners and ExtrusionThickness gives the depth. The sketch
 * plane passes through the first corner, so all four points must lie in that plane. Any failure is
 * caught and added to the inherited error count, flag and text, including a list with fewer than
 * four points.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

namespace Welvidor.RevitCommonUtils

{
	public class QMDBox:QMDBase
	{
		#region private member
		double m_extrusionThickness;
		/// <summary>
		/// Only the first four entries are read; they are joined in order, and the fourth is joined
		/// back to the first to close the loop.
		/// </summary>
		List<XYZ> m_pointArray;
		#endregion
		#region interface property
		public double ExtrusionThickness
		{set{m_extrusionThickness = value;}}
		public List<XYZ> ProfilePointArray
		{set{m_pointArray = value;}}
		#endregion
		#region method
		public void Box(Autodesk.Revit.ApplicationServices.Application m_revitApp,Autodesk.Revit.DB.Document m_familyDocument)
		{
			XYZ p1 = null;
			Plane plane1 = null;
			SketchPlane sketchPlane1 = null;
			CurveArrArray curvearrarray1 = null;
			CurveArray curvearr1 = null;
			
			XYZ xyz11 = null;
			XYZ xyz12 = null;
			XYZ xyz13 = null;
			XYZ xyz14 = null;
			
			Line ln11 = null;
			Line ln12 = null;
			Line ln13 = null;
			Line ln14 = null;
			
			FamilyItemFactory familyCreate = null;
			Extrusion newsweep = null;
			Unit un = null;
			double E;
			try
				{
				 familyCreate = m_familyDocument.FamilyCreate;
				 p1 = m_pointArray[0];
				 plane1 = m_revitApp.Create.NewPlane(m_normal,p1);
				 sketchPlane1 = SketchPlane.Create(m_familyDocument,plane1);
				 curvearrarray1 = new CurveArrArray();
				 curvearr1 = new CurveArray();
				 xyz11 = m_pointArray[0];
				 xyz12 = m_pointArray[1];
				 xyz13 = m_pointArray[2];
				 xyz14 = m_pointArray[3];
				 ln11 = Line.CreateBound(xyz11, xyz12);
				 ln12 = Line.CreateBound(xyz12, xyz13);
				 ln13 = Line.CreateBound(xyz13, xyz14);
				 ln14 = Line.CreateBound(xyz14, xyz11);
				 curvearr1.Append(ln11);
				 curvearr1.Append(ln12);
				 curvearr1.Append(ln13);
				 curvearr1.Append(ln14);
				 curvearrarray1.Append(curvearr1);
				 un = new Unit();
				 E = un.mmTofeet(0.1);
				 // The depth is raised to at least twice the mmTofeet value of 0.1 and written
				 // back to the field.
				 if(m_extrusionThickness<2*E)
				 {m_extrusionThickness = 2*E;}
				 // The 0.1 end passed here is replaced by the offsets set next, so the solid spans
				 // from the sketch plane out to the thickness.
				 newsweep = familyCreate.NewExtrusion(true, curvearrarray1,sketchPlane1,0.1);
				 newsweep.StartOffset = 0;
				 newsweep.EndOffset = m_extrusionThickness;
				 
			}
			catch(Exception ex)
			{
				m_errCount = m_errCount + 1;
				geomErr = 1;
				m_errorInfo = m_errorInfo + "QMDBox/Unexpected exceptions occur When creating Box : " + ex.ToString() + "\r\n";
			}
		}
		#endregion
	}
}
