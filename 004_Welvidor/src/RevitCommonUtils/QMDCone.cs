/*
 * Builds a hollow truncated cone, possibly off-centre, in a family document from a solid blend and
 * a void blend merged together. The base circle of Diameter1 lies on the plane of the inherited
 * normal through the base point. The top circle of Diameter2 lies on a parallel plane Height
 * further along the normal, shifted NonCentralDistance along that plane's X direction. The void
 * blend uses the same planes with both radii reduced by the face thickness. Exceptions are caught
 * and recorded in the inherited error fields.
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
    public class QMDCone : QMDBase
    {
        private double m_diameter1;
        private double m_diameter2;
        private double m_height;
        private double m_nonCentralDistance;

        public double Diameter1
        {
            set
            {
                m_diameter1 = value;
            }
        }

        public double Diameter2
        {
            set
            {
                m_diameter2 = value;
            }
        }
        public double Height
        {
            set
            {
                m_height = value;
            }
        }

        public double NonCentralDistance
        {
            set
            {
                m_nonCentralDistance = value;
            }
        }
        public void Cone(
              Autodesk.Revit.ApplicationServices.Application m_revitApp,
              Autodesk.Revit.DB.Document m_familyDocument)
        {
            double min_tol;
            Plane geomPlane1 = null;
            Plane geomPlane3 = null;
            XYZ vCenter = null;
            double r_inner, r_inner1;
            SketchPlane norPlane = null;

            CombinableElementArray elemArray = null;
            
            Blend outerBlend = null;
            CurveArray idArrayStart = null;
            CurveArray idArrayEnd = null;
            Autodesk.Revit.Creation.FamilyItemFactory cfiFamAppCreation = null;

            try
            {
                cfiFamAppCreation = m_familyDocument.FamilyCreate;
                geomPlane1 = m_revitApp.Create.NewPlane(m_normal, m_basePoint);
                
                vCenter = m_basePoint.Add(m_normal.Multiply(m_height));
                // NonCentralDistance moves the top centre sideways along geomPlane1.XVec, which
                // tilts the cone's axis; 0 keeps the two circles coaxial.
                vCenter = vCenter.Add(geomPlane1.XVec.Multiply(m_nonCentralDistance));
                geomPlane3 = m_revitApp.Create.NewPlane(m_normal, vCenter);
                

                norPlane = SketchPlane.Create(m_familyDocument, geomPlane1);
                Unit unit=new Unit();
                // The floor here is unit.mmTofeet(0.8). It applies to both diameters and both
                // inner radii, and twice that value applies to the height.
                min_tol = unit.mmTofeet(0.8);

                if (m_diameter1 < min_tol)
                {
                    m_diameter1 = min_tol;
                }
                if (m_diameter2 < min_tol)
                {
                    m_diameter2 = min_tol;
                }
                if (m_height < (2 * min_tol))
                {
                    m_height = 2 * min_tol;
                }

                idArrayStart = new CurveArray();
                idArrayEnd = new CurveArray();
                // Each circle is built as two half arcs, 0 to π and π to 2π, which join end to end
                // into one closed loop.
                Autodesk.Revit.DB.Arc arc1 = 
                    Autodesk.Revit.DB.Arc.Create(geomPlane3, m_diameter2 / 2, 0, Math.PI);
                Autodesk.Revit.DB.Arc arc2 = 
                    Autodesk.Revit.DB.Arc.Create(geomPlane3, m_diameter2 / 2, Math.PI, 2 * Math.PI);
                idArrayStart.Append(arc1);
                idArrayStart.Append(arc2);

                Autodesk.Revit.DB.Arc arc4 = 
                    Autodesk.Revit.DB.Arc.Create(geomPlane1, m_diameter1 / 2, 0, Math.PI);
                Autodesk.Revit.DB.Arc arc3 = 
                    Autodesk.Revit.DB.Arc.Create(geomPlane1, m_diameter1 / 2, Math.PI, 2 * Math.PI);
                idArrayEnd.Append(arc4);
                idArrayEnd.Append(arc3);

                // NewBlend takes the top profile before the base profile, so the Diameter2 circle
                // is the top and the Diameter1 circle sits on the sketch plane.
                outerBlend = cfiFamAppCreation.NewBlend(
                    true, idArrayStart, idArrayEnd, norPlane);
                // TopOffset is set to Height when the normal has an upward component, and to
                // -Height only when it points straight down; for any other normal the offset
                // NewBlend produced is kept.
                if (m_normal.Z > 0)
                {
                    outerBlend.TopOffset = m_height;
                }
                else if (m_normal.Z < 0 && m_normal.X == 0 && m_normal.Y == 0)
                {
                    outerBlend.TopOffset = -m_height;
                }

                CurveArray idInArrayStart = new CurveArray();
                CurveArray idInArrayEnd = new CurveArray();
                // Each inner radius is the outer radius minus the face thickness, raised to
                // min_tol if smaller; for example, Diameter1 2.0 and thickness 0.1 give 0.9.
                r_inner = m_diameter1 / 2 - m_faceThickness;
                r_inner1 = m_diameter2 / 2 - m_faceThickness;
                if (r_inner < min_tol)
                {
                    r_inner = min_tol;
                }
                if (r_inner1 < min_tol)
                {
                    r_inner1 = min_tol;
                }


                Autodesk.Revit.DB.Arc arc5 = 
                    Autodesk.Revit.DB.Arc.Create(geomPlane3, r_inner1, 0, Math.PI);
                Autodesk.Revit.DB.Arc arc6 = 
                    Autodesk.Revit.DB.Arc.Create(geomPlane3, r_inner1, Math.PI, 2 * Math.PI);
                idInArrayStart.Append(arc5);
                idInArrayStart.Append(arc6);
                Autodesk.Revit.DB.Arc arc7 = 
                    Autodesk.Revit.DB.Arc.Create(geomPlane1, r_inner, 0, Math.PI);
                Autodesk.Revit.DB.Arc arc8 = 
                    Autodesk.Revit.DB.Arc.Create(geomPlane1, r_inner, Math.PI, 2 * Math.PI);
                idInArrayEnd.Append(arc7);
                idInArrayEnd.Append(arc8);
                // The void blend uses the same sketch plane and offset rule as the outer blend, so
                // the hollow runs between the same two planes.
                Blend inblend = cfiFamAppCreation.NewBlend(
                    false, idInArrayStart, idInArrayEnd, norPlane);
                if (m_normal.Z > 0)
                {
                    inblend.TopOffset = m_height;
                }
                else if (m_normal.Z < 0 && m_normal.X == 0 && m_normal.Y == 0)
                {
                    inblend.TopOffset = -m_height;
                }
                Element ele1 = m_familyDocument.GetElement(outerBlend.Id);
                Element ele2 = m_familyDocument.GetElement(inblend.Id);
                elemArray = new CombinableElementArray();
                CombinableElement celem1 = ele1 as CombinableElement;
                CombinableElement celem2 = ele2 as CombinableElement;
                elemArray.Append(celem1);
                elemArray.Append(celem2);
                // Merges the solid and void blends so the void hollows the solid.
                m_familyDocument.CombineElements(elemArray);
            }
            catch (Exception e)
            {
                m_errCount++;
                geomErr = 1;
                this.m_errorInfo += "QMDCone/Unexpected exceptions occur When Creating  Cone : " + e.ToString() + "\r\n";
            }
        }

    }

}
