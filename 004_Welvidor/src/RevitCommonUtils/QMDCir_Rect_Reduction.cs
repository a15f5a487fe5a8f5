/*
 * Creates a hollow transition piece in a family document that runs from a circle of Diameter1
 * around m_basePoint to a Width by Length rectangle around TopPoint. Both outlines lie on planes
 * normal to m_normal. A solid blend is built between the outer outlines and a void blend between
 * outlines shrunk by the inherited face thickness, and the two are then combined. StartDir sets
 * the rectangle's Length axis and, crossed with the normal, its Width axis. Size inputs are first
 * raised to small minimums, and any exception is caught and recorded in the inherited error count,
 * flag and text.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.ApplicationServices;

namespace Welvidor.RevitCommonUtils
{
	public class QMDCir_Rect_Reduction: QMDBase
	{
		#region private member
		private double m_diameter1;
  		private double m_length;
  		private double m_width;
  		private double m_height;
        private double m_angle;
        private XYZ m_topPoint;
        /// <summary>
        /// Direction of the Length side. It is crossed with m_normal to give the Width side, so it
        /// has to lie in the sketch planes for the outlines to be planar.
        /// </summary>
        private XYZ m_startDir;
        #endregion
        #region interface property
        public double Diameter1
        {set{m_diameter1 = value;}}
        public double Length
        {set{m_length = value;}}
        public double Width
        {set{m_width = value;}}
        public double Height
        {set{m_height = value;}}
        public double Angle
        {set{m_angle = value;}}
        public XYZ TopPoint
        {set{m_topPoint = value;}}
        public XYZ StartDir
        {set{m_startDir = value;}}
        #endregion
        #region method
        public void Cir_Rect_Reduction(Autodesk.Revit.ApplicationServices.Application m_revitApp,Autodesk.Revit.DB.Document m_familyDocument)
        {
        	FamilyItemFactory familyCreate = null;
        	Plane plane1 = null;
  			Plane plane2 = null;
  			SketchPlane sketchPlane1 = null;
  			SketchPlane sketchPlane2 = null;
        	CurveArrArray curvearrarray1 = null;
  			CurveArrArray curvearrarray2 = null;
  			CurveArray curvearr1 = null;
  			CurveArray curvearr2 = null;
        	CurveArray curvearr3 = null;
        	CurveArray curvearr4 = null;
        	
        	CombinableElementArray cArray = null;
        	Element f1 = null;
        	Element f2 = null;
        	CombinableElement ce1 = null;
        	CombinableElement ce2 = null;
        	
        	XYZ vectorX = null;
  			XYZ topLeftPoint;	
  			XYZ topBottomPoint;
  			XYZ topRightPoint;
  			XYZ topTopPoint;
  			
  			double halfT;
  			XYZ bottomLeftPoint;	
  			XYZ bottomBottomPoint;
  			XYZ bottomRightPoint;
  			XYZ bottomTopPoint3;
        	
        	XYZ leftPoint = null;
  			XYZ bottomPoint = null;
  			XYZ rightPoint = null;
  			XYZ topPoint = null;
  			
  			
  			Arc arc11,arc12,arc13,arc14;
  			Line ln11,ln12,ln13,ln14;
  			Blend bdm1;
  			
  			Arc arc21,arc22,arc23,arc24;
  			Line ln21,ln22,ln23,ln24;
  			Blend bdm2;
        	
  		try{
  				familyCreate = m_familyDocument.FamilyCreate;
  			    plane1 = m_revitApp.Create.NewPlane(m_normal,m_basePoint);
  			    plane2 = m_revitApp.Create.NewPlane(m_normal,m_topPoint);
  			    sketchPlane1 = SketchPlane.Create(m_familyDocument,plane1);
  			    sketchPlane2 = SketchPlane.Create(m_familyDocument,plane2);
  		        curvearrarray1 = new CurveArrArray();
  		        curvearrarray2 = new CurveArrArray();
  		        curvearr1 = new CurveArray();
  		        curvearr2 = new CurveArray();
  				Unit un1 = new Unit();
  				// eTh is the mmTofeet value of 1 and sets each minimum below. Length must be at
  				// least twice eTh, face thickness at least twice eTh and diameter at least eTh,
  				// while a height below twice eTh is set to half of eTh. Raised values are written
  				// back to the fields.
  				double eTh = un1.mmTofeet(1);
  				if(m_length<2*eTh)
  				{m_length = 2*eTh;}
  				if(m_height<2*eTh)
  				{m_height = eTh/2;}
  				if(m_faceThickness<2*eTh)
  				{m_faceThickness = eTh*2;}
  				if(m_diameter1<eTh)
  				{m_diameter1=eTh;}
  				
  				// vectorX is perpendicular to both the normal and StartDir. It is normalized here,
  				// while StartDir is used as given.
  				vectorX = m_normal.CrossProduct(m_startDir);
  				vectorX = vectorX.Normalize();
  				
  				double temp1;
  				// Four points at 45 degrees split the circle into quarters. For a diameter of 100,
  				// temp1 is about 35.36, so the first point sits 35.36 along vectorX and 35.36
  				// along StartDir, which is 50 from the centre. The next three points walk the
  				// sides of that square: down by twice temp1, across, then up.
  				temp1 = m_diameter1/2/Math.Sqrt(2);
  				 topLeftPoint = vectorX.Multiply(temp1);
  				 topLeftPoint = topLeftPoint.Add(m_startDir.Multiply(temp1));
  				 topBottomPoint = m_startDir.Multiply(2*temp1);
				 topBottomPoint = topBottomPoint.Negate();
				 topBottomPoint = topLeftPoint.Add(topBottomPoint);
				 topRightPoint = vectorX.Multiply(2*temp1);
				 topRightPoint = topRightPoint.Negate();
				 topRightPoint = topBottomPoint.Add(topRightPoint);
				 topTopPoint = m_startDir.Multiply(2*temp1);
				 topTopPoint = topRightPoint.Add(topTopPoint);
				
				 // These four points lie on the circle along the main axes, each between two of
				 // the 45-degree points, and give each arc its middle point.
				 leftPoint = vectorX.Multiply(m_diameter1/2);
				 bottomPoint = m_startDir.Multiply(-m_diameter1/2);
				 rightPoint = vectorX.Multiply(-m_diameter1/2);
				 topPoint = m_startDir.Multiply(m_diameter1/2);
  			    
  			     topLeftPoint = topLeftPoint.Add(m_basePoint);
				 topBottomPoint = topBottomPoint.Add(m_basePoint);
				 topRightPoint = topRightPoint.Add(m_basePoint);
				 topTopPoint = topTopPoint.Add(m_basePoint);
				 
				leftPoint = leftPoint.Add(m_basePoint);
				bottomPoint = bottomPoint.Add(m_basePoint);
				rightPoint = rightPoint.Add(m_basePoint);
				topPoint = topPoint.Add(m_basePoint);
  			        		

  			    
  				// Each arc runs from one 45-degree point to the next through the axis point
  				// between them, so the four arcs close a full circle of Diameter1 around
  				// m_basePoint.
  				arc11 = Arc.Create(topLeftPoint, topBottomPoint, leftPoint);
  				arc12 = Arc.Create(topBottomPoint, topRightPoint, bottomPoint);
  				arc13 = Arc.Create(topRightPoint, topTopPoint, rightPoint);
  				arc14 = Arc.Create(topTopPoint, topLeftPoint, topPoint);
  				
  				curvearr1.Append(arc11);
  				curvearr1.Append(arc12);
  				curvearr1.Append(arc13);
  				curvearr1.Append(arc14);
  				
  				temp1 = m_width/2;
  				leftPoint = vectorX.Multiply(temp1);
  				// The rectangle starts at the corner half Width along vectorX and half Length
  				// along StartDir from TopPoint. It walks its sides in the same order as the circle
  				// points, so each corner pairs with an arc end.
  				leftPoint = leftPoint.Add(m_startDir.Multiply(m_length/2));
  				topBottomPoint = m_startDir.Multiply(m_length);
  				topBottomPoint = topBottomPoint.Negate();
  				topBottomPoint = leftPoint.Add(topBottomPoint);
  				topRightPoint = vectorX.Multiply(m_width);
  				topRightPoint = topRightPoint.Negate();
  				topRightPoint = topBottomPoint.Add(topRightPoint);
  				topTopPoint = m_startDir.Multiply(m_length);
  				topTopPoint = topRightPoint.Add(topTopPoint);
  				
  				leftPoint = leftPoint.Add(m_topPoint);
				topBottomPoint = topBottomPoint.Add(m_topPoint);
				topRightPoint = topRightPoint.Add(m_topPoint);
				topTopPoint = topTopPoint.Add(m_topPoint);
				
				ln11 = Line.CreateBound(leftPoint, topBottomPoint);
  				ln12 = Line.CreateBound(topBottomPoint, topRightPoint);
  				ln13 = Line.CreateBound(topRightPoint, topTopPoint);
  				ln14 = Line.CreateBound(topTopPoint, leftPoint);
  				
  				curvearr2.Append(ln11);
  				curvearr2.Append(ln12);
  				curvearr2.Append(ln13);
  				curvearr2.Append(ln14);
				
  				// Both outlines are also added as model curves on their own sketch planes before
  				// the blend is made.
  				familyCreate.NewModelCurveArray(curvearr1, sketchPlane1);
  				familyCreate.NewModelCurveArray(curvearr2, sketchPlane2);
  			    // The solid blend takes the rectangle as its top and the circle as its base.
  			    bdm1 = familyCreate.NewBlend(true, curvearr2, curvearr1, sketchPlane2);
  			       
  			    
  			    curvearr3 = new CurveArray();
  			    curvearr4 = new CurveArray();
  			    
  			    double R;
  			    // The inner circle radius is the outer radius less the face thickness, kept at no
  			    // less than half of eTh. For example, a diameter of 100 with a thickness of 2
  			    // gives 48.
  			    R=m_diameter1/2-m_faceThickness;
  			    if(R<eTh/2)
  			    {R = eTh/2;}
  				double tempB;
  				tempB = R/Math.Sqrt(2);
  				topLeftPoint = vectorX.Multiply(tempB);
  				topLeftPoint = topLeftPoint.Add(m_startDir.Multiply(tempB));
  				topBottomPoint = m_startDir.Multiply(2*tempB);
				topBottomPoint = topBottomPoint.Negate();
				topBottomPoint = topLeftPoint.Add(topBottomPoint);
				topRightPoint = vectorX.Multiply(2*tempB);
				topRightPoint = topRightPoint.Negate();
				topRightPoint = topBottomPoint.Add(topRightPoint);
				topTopPoint = m_startDir.Multiply(2*tempB);
				topTopPoint = topRightPoint.Add(topTopPoint);
				
				leftPoint = vectorX.Multiply(R);
  				bottomPoint = m_startDir.Multiply(-R);
  				rightPoint = vectorX.Multiply(-R);
  				topPoint = m_startDir.Multiply(R);
  			    
  			     topLeftPoint = topLeftPoint.Add(m_basePoint);
				 topBottomPoint = topBottomPoint.Add(m_basePoint);
				 topRightPoint = topRightPoint.Add(m_basePoint);
				 topTopPoint = topTopPoint.Add(m_basePoint);
				 
				leftPoint = leftPoint.Add(m_basePoint);
				bottomPoint = bottomPoint.Add(m_basePoint);
				rightPoint = rightPoint.Add(m_basePoint);
				topPoint = topPoint.Add(m_basePoint);

  			    
  				arc21 = Arc.Create(topLeftPoint, topBottomPoint, leftPoint);
  				arc22 = Arc.Create(topBottomPoint, topRightPoint, bottomPoint);
  				arc23 = Arc.Create(topRightPoint, topTopPoint, rightPoint);
  				arc24 = Arc.Create(topTopPoint, topLeftPoint, topPoint);
  				
  				curvearr3.Append(arc21);
  				curvearr3.Append(arc22);
  				curvearr3.Append(arc23);
  				curvearr3.Append(arc24);
  				
  				// The inner rectangle's Width and Length are each reduced by the face thickness,
  				// so its sides sit half a face thickness in from the outer rectangle, while the
  				// inner circle sits a full face thickness in.
  				halfT = (m_width-m_faceThickness)/2;
  				bottomLeftPoint = vectorX.Multiply(halfT);
  				bottomLeftPoint = bottomLeftPoint.Add(m_startDir.Multiply((m_length-m_faceThickness)/2));
  				bottomBottomPoint = m_startDir.Multiply(m_length-m_faceThickness);
  				bottomBottomPoint = bottomBottomPoint.Negate();
  				bottomBottomPoint = bottomLeftPoint.Add(bottomBottomPoint);
  				bottomRightPoint = vectorX.Multiply(m_width-m_faceThickness);
  				bottomRightPoint = bottomRightPoint.Negate();
  				bottomRightPoint = bottomBottomPoint.Add(bottomRightPoint);
  				bottomTopPoint3 = m_startDir.Multiply(m_length-m_faceThickness);
  				bottomTopPoint3 = bottomRightPoint.Add(bottomTopPoint3);
  				
  				bottomLeftPoint = bottomLeftPoint.Add(m_topPoint);
				bottomBottomPoint = bottomBottomPoint.Add(m_topPoint);
				bottomRightPoint = bottomRightPoint.Add(m_topPoint);
				bottomTopPoint3 = bottomTopPoint3.Add(m_topPoint);
				
				ln21 = Line.CreateBound(bottomLeftPoint, bottomBottomPoint);
  				ln22 = Line.CreateBound(bottomBottomPoint, bottomRightPoint);
  				ln23 = Line.CreateBound(bottomRightPoint, bottomTopPoint3);
  				ln24 = Line.CreateBound(bottomTopPoint3, bottomLeftPoint );
  				
  				curvearr4.Append(ln21);
  				curvearr4.Append(ln22);
  				curvearr4.Append(ln23);
  				curvearr4.Append(ln24);
  				

  			    familyCreate.NewModelCurveArray(curvearr4, sketchPlane2);
  			    familyCreate.NewModelCurveArray(curvearr3, sketchPlane1);
  			    // Passing false makes this blend a void, built on the same planes between the
  			    // inner outlines.
  			    bdm2 = familyCreate.NewBlend(false, curvearr4, curvearr3, sketchPlane2);
  			    
  			    // Both blends are fetched back by id and cast to CombinableElement so they can be
  			    // joined into one geometry combination.
  			    f1 = m_familyDocument.GetElement(bdm1.Id);
  			    f2 = m_familyDocument.GetElement(bdm2.Id);
  			    
  			    cArray = new CombinableElementArray();
  			    ce1 = f1 as CombinableElement;
  			    ce2 = f2 as CombinableElement;
  			    cArray.Append(ce1);
  			    cArray.Append(ce2);
  			    m_familyDocument.CombineElements(cArray);
  			    
  		}
  		catch(Exception ex)
  		{
  			m_errCount = m_errCount + 1;
  			geomErr = 1;
  			m_errorInfo = m_errorInfo + "QMDCir_Rect_Reduction/Unexpected exceptions occur When Creating Cir_Rect_Reduction : " + ex.ToString() + "\r\n";
  		}
   }
   #endregion
	}
}
