/*
 * Builds one pie-slice solid inside a Revit family document. A caller first sets the arc's start,
 * end and mid-arc points through the setter-only properties, then calls SectorFace. SectorFace
 * draws the arc through those points and closes it with two straight lines through the arc's
 * center. It then extrudes that outline on a sketch plane built from the base class's normal and
 * base point, making the solid as thick as the base class's face thickness and centering it on
 * that plane. Failures do not throw; they are counted and written to the base class's error text.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace Welvidor.RevitCommonUtils
{
    public class QMDSectorFace : QMDBase
    {
        private double m_radius1;
        private double m_angle;
        private XYZ m_startPoint;
        private XYZ m_endPoint;
        private XYZ m_pointOnArc;

        public double Radius1
        {
            set
            {
                m_radius1 = value;
            }
        }

        public double Angle
        {
            set
            {
                m_angle = value;
            }
        }

        public XYZ StartP
        {
            set
            {
                m_startPoint = value;
            }
        }

        public XYZ EndP
        {
            set
            {
                m_endPoint = value;
            }
        }

        public XYZ PointOnArc
        {
            set
            {
                m_pointOnArc = value;
            }
        }
        
        
        /// <summary>
        /// m_startPoint, m_endPoint and m_pointOnArc must be set first. If they are null,
        /// coincident or collinear, the arc cannot be built, and the catch block records the error
        /// instead of creating a solid.
        /// </summary>
        public void SectorFace(
              Autodesk.Revit.ApplicationServices.Application m_revitApp,
              Autodesk.Revit.DB.Document m_familyDocument)
        {

            Plane geomPlane = null;
            
            SketchPlane norPlane = null;
            CurveArrArray profile = null;
            CurveArray idArray = null;
            Autodesk.Revit.Creation.FamilyItemFactory cfiFamAppCreation = null;

            Extrusion ExtrusionObject = null;

            try
            {
                cfiFamAppCreation = m_familyDocument.FamilyCreate;

                geomPlane = m_revitApp.Create.NewPlane(m_normal, m_basePoint);
                norPlane = SketchPlane.Create(m_familyDocument, geomPlane);
                profile = new CurveArrArray();
                idArray = new CurveArray();

                Autodesk.Revit.DB.Arc arc1 = null;
                arc1 =
                    Autodesk.Revit.DB.Arc.Create(m_startPoint, m_endPoint, m_pointOnArc);
                            
                XYZ center = arc1.Center;
                // The loop is closed with the arc's own endpoints rather than the input points, so
                // each curve ends exactly where the next one begins.
                XYZ startpoint = arc1.GetEndPoint(0);
                XYZ endpoint = arc1.GetEndPoint(1);

                
                Autodesk.Revit.DB.Line line1 = null;
                Autodesk.Revit.DB.Line line2 = null;

                // The order matters: arc from start to end, then end to center, then center back
                // to start. This makes one continuous closed loop, which NewExtrusion accepts as a
                // profile.
                line1 = Autodesk.Revit.DB.Line.CreateBound(endpoint, center);
                line2 = Autodesk.Revit.DB.Line.CreateBound(center, startpoint);
                idArray.Append(arc1);
                idArray.Append(line1);
                idArray.Append(line2);

                profile.Append(idArray);

                // The first argument makes a solid rather than a void. The 0.01 depth is only
                // provisional, because the offsets below set both ends of the extrusion.
                ExtrusionObject = cfiFamAppCreation.NewExtrusion(
                    true, profile, norPlane, 0.01);
                // Centers the solid on the sketch plane; for example, with a face thickness of 0.2
                // the extrusion runs from -0.1 to 0.1 along the normal.
                ExtrusionObject.StartOffset = -m_faceThickness / 2;
                ExtrusionObject.EndOffset = m_faceThickness / 2;
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so callers must check these fields after the call
                // to detect a failure.
                m_errCount++;
                geomErr = 1;
                this.m_errorInfo += "QMDSectorFace/Unexpected exceptions occur When Creating SectorFace : " + e.ToString() + "\r\n";
            } 
        }

    }

}
