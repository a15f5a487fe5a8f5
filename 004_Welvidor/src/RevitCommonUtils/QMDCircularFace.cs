/*
 * Builds a flat circular face, either a full disk or a ring, as a thin solid extrusion centred on
 * the plane given by the inherited normal and base point. Radius2 sets the outer circle. A
 * positive Radius1 adds an inner circle that leaves a hole. Exceptions are counted and logged in
 * the inherited error fields instead of being thrown.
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
    public class QMDCircularFace : QMDBase
    {
        private double m_radius1;
        private double m_radius2;

        public double Radius1
        {
            set
            {
                m_radius1 = value;
            }
        }

        public double Radius2
        {
            set
            {
                m_radius2 = value;
            }
        }

       
        public void CircularFace(
           Autodesk.Revit.ApplicationServices.Application m_revitApp,
           Autodesk.Revit.DB.Document m_familyDocument)
        {

            Plane geomPlane = null;
            Unit unit;

            double min_tol;

            SketchPlane norPlane = null;
            CurveArrArray profile = null;

            Autodesk.Revit.Creation.FamilyItemFactory cfiFamAppCreation = null;

            Extrusion ExtrusionObject = null;

            try
            {
                cfiFamAppCreation = m_familyDocument.FamilyCreate;

                geomPlane = m_revitApp.Create.NewPlane(m_normal, m_basePoint);
                norPlane = SketchPlane.Create(m_familyDocument, geomPlane);
                profile = new CurveArrArray();
                Profile miscGeomClass = new Profile();

                unit = new Unit();
                min_tol = unit.mmTofeet(1.0);

                // The outer radius is held at least at half of min_tol; for example, 0 becomes
                // min_tol / 2, so the loop never shrinks to a point.
                if (m_radius2 < min_tol / 2)
                {
                    m_radius2 = min_tol / 2;
                }

                // A zero or negative Radius1 means no hole: only the outer loop is appended,
                // giving a solid disk.
                if (m_radius1 > 0)
                {
                    profile.Append(
                         miscGeomClass.CircularProfile(m_revitApp, geomPlane, m_radius1));
                }
                profile.Append(
                        miscGeomClass.CircularProfile(m_revitApp, geomPlane, m_radius2));

                ExtrusionObject = cfiFamAppCreation.NewExtrusion(
                    true, profile, norPlane, 0.01);
                // The 0.01 seed depth is overridden so the face spans half the thickness on each
                // side of the sketch plane.
                ExtrusionObject.StartOffset = -m_faceThickness / 2;
                ExtrusionObject.EndOffset = m_faceThickness / 2;
            }
            catch (Exception e)
            {
                m_errCount++;
                geomErr = 1;
                this.m_errorInfo += "QMDCircularFac/Unexpected exceptions occur When Creating CircularFac: " + e.ToString() + "\r\n";
            }

        }



    }

}
