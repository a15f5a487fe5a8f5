/*
 * Builds a collar in a family document: a hollow tube whose axis runs from the duct base point
 * toward the plane base point, cut by a void cylinder sketched on a second plane and merged with
 * it. The tube's cross section is a ring, with an outer radius of half the diameter and an inner
 * radius reduced by the inherited face thickness. The tube is extruded by the back length. The
 * void is sketched on the plane of Normal_Plane through BasePoint_Plane and extruded by back
 * length plus diameter. Any exception is caught and recorded in the inherited error fields.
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
    public class QMDCPCollar : QMDBase
    {
        private double m_diameter;
        private double m_backlength;
        private XYZ m_basePoint_duct;
        private XYZ m_basePoint_plane;
        private XYZ m_normal_plane;

        public double Diameter
        {
            set
            {
                m_diameter = value;
            }
        }
        
        public double BackLength
        {
            set
            {
                m_backlength = value;
            }
        }

        public XYZ BasePoint_Duct
        {
            set
            {
                m_basePoint_duct = value;
            }
        }

        public XYZ BasePoint_Plane
        {
            set
            {
                m_basePoint_plane = value;
            }
        }

        public XYZ Normal_Plane
        {
            set
            {
                m_normal_plane = value;
            }
        }
        


        public void CPCollar(
            Autodesk.Revit.ApplicationServices.Application m_revitApp,
            Autodesk.Revit.DB.Document m_familyDocument)
        {
            XYZ normalPlane = null;
            Plane geomPlane = null;
            double min_tol;
            double r_inner;
            SketchPlane norPlane = null;
            CurveArrArray profile1 = null;
            CurveArrArray profile2 = null;
            Autodesk.Revit.Creation.FamilyItemFactory cfiFamAppCreation = null;

            try
            {
                cfiFamAppCreation = m_familyDocument.FamilyCreate;
                // The two base points must differ; otherwise the direction is a zero vector and
                // the sketch plane has no usable normal.
                normalPlane = m_basePoint_plane.Subtract(m_basePoint_duct);
                normalPlane = normalPlane.Normalize();


                geomPlane = m_revitApp.Create.NewPlane(normalPlane, m_basePoint_duct);
                norPlane = SketchPlane.Create(m_familyDocument, geomPlane);
                profile1 = new CurveArrArray();
                Profile miscGeomClass = new Profile();

                Unit unit=new Unit();
                min_tol = unit.mmTofeet(1.0);
                // This is computed before the diameter clamp below, from the diameter as set; for
                // example, diameter 1.0 and thickness 0.05 give 0.45.
                r_inner = m_diameter / 2 - m_faceThickness;
                
                // Diameter and inner radius are held at least at min_tol, taken from
                // unit.mmTofeet(1.0), and the back length at twice that, so no loop or extrusion
                // shrinks to zero.
                if (m_diameter < min_tol)
                {
                    m_diameter = min_tol;
                }
                if (r_inner < min_tol)
                {
                    r_inner = min_tol;
                }
                if (m_backlength < (2 * min_tol))
                {
                    m_backlength = 2 * min_tol;
                }
                // Outer and inner circular loops in one solid extrusion give a ring-shaped cross
                // section, so the tube is hollow along its axis.
                profile1.Append(
                    miscGeomClass.CircularProfile(m_revitApp, geomPlane, m_diameter / 2));
                profile1.Append(
                    miscGeomClass.CircularProfile(m_revitApp, geomPlane, r_inner));


                Extrusion ExtrusionObject = cfiFamAppCreation.NewExtrusion(
                        true, profile1, norPlane, m_backlength);
                Plane geomPlane_plane = m_revitApp.Create.NewPlane(m_normal_plane, m_basePoint_plane);
                SketchPlane norPlane1 = SketchPlane.Create(m_familyDocument, geomPlane_plane);
                profile2 = new CurveArrArray();
                Profile miscGeomClass1 = new Profile();
                // The void loop's radius is the back length, not the diameter.
                profile2.Append(
                        miscGeomClass1.CircularProfile(m_revitApp, geomPlane_plane, m_backlength));
                Extrusion ExtrusionObject2 = cfiFamAppCreation.NewExtrusion(
                        false, profile2, norPlane1, m_backlength + m_diameter);

                Element extrusionEle = m_familyDocument.GetElement(ExtrusionObject.Id);
                Element extrusionEle2 = m_familyDocument.GetElement(ExtrusionObject2.Id);
                CombinableElementArray elemArray = new CombinableElementArray();
                CombinableElement celem1 = extrusionEle as CombinableElement;
                CombinableElement celem2 = extrusionEle2 as CombinableElement;
                elemArray.Append(celem1);
                elemArray.Append(celem2);
                // Merges the tube and the void cylinder into one combined element, so the void
                // cuts the tube.
                m_familyDocument.CombineElements(elemArray);
                
            }
            catch (Exception e)
            {
                m_errCount++;
                geomErr = 1;
                this.m_errorInfo += "QMDCPCollor/Unexpected exceptions occur When Creating CPCollor : " + e.ToString() + "\r\n";
            }

        }

    }

}
