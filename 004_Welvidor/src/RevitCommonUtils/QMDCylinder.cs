/*
 * Builds a cylinder in a family document as a solid extrusion of Diameter along the inherited
 * normal from the base point, optionally hollowed by a void extrusion of the inner radius. The
 * type code passed to Cylinder decides whether a void is cut and over which stretch of the height
 * it runs. That stretch decides whether either end keeps a cap one face thickness deep. Solid and
 * void are merged with CombineElements, and exceptions are counted and logged in the inherited
 * error fields.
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
    public class QMDCylinder : QMDBase
    {
        private double m_diameter;
        private double m_height;

        public double Diameter
        {
            set
            {
                m_diameter = value;
            }
        }

        public double Height
        {
            set
            {
                m_height = value;
            }
        }

        public void Cylinder(
            Autodesk.Revit.ApplicationServices.Application m_revitApp,
            Autodesk.Revit.DB.Document m_familyDocument, int type)
        {

            Plane geomPlane = null;
            
            double min_tol;
            double startOffset;
            double endOffset;
            int cnt_inner_part;
            SketchPlane norPlane = null;

            CurveArrArray outerProfile = null;
            CurveArrArray innerProfile = null;
            Autodesk.Revit.Creation.FamilyItemFactory cfiFamAppCreation = null;

            try
            {
                cfiFamAppCreation = m_familyDocument.FamilyCreate;
                startOffset = 0;
                endOffset = 0;
                cnt_inner_part = 1;
                // Codes not listed fall to default, which gives the same full-length void as the
                // group containing 0.
                switch (type)
                {
                    // For these codes no inner void is made, so the result is a solid cylinder.
                    case 48:
                    case 307:
                    case 305:
                    case 306:
                    case 51:
                    case 304:
                    case 49:
                    case 50:
                        {
                            startOffset = m_faceThickness;
                            endOffset = m_height - m_faceThickness;
                            cnt_inner_part = 0;
                        }
                        break;
                    // The void spans the whole height, leaving a tube open at both ends.
                    case 256:
                    case 1:
                    case 2:
                    case 257:
                    case 258:
                    case 3:
                    case 259:
                    case 0:
                        {
                            startOffset = 0;
                            endOffset = m_height;
                        }
                        break;
                    // The void stops one face thickness short of the far end, closing that end;
                    // for example, height 10 and thickness 0.1 give a void from 0 to 9.9.
                    case 289:
                    case 32:
                    case 34:
                    case 33:
                    case 35:
                    case 290:
                    case 291:
                    case 288:
                        {
                            startOffset = 0;
                            endOffset = m_height - m_faceThickness;
                        }
                        break;
                    // The void starts one face thickness from the sketch plane and runs to the far
                    // end, closing the base end.
                    case 16:
                    case 18:
                    case 17:
                    case 272:
                    case 19:
                    case 274:
                    case 273:
                    case 275:
                        {
                            startOffset = m_faceThickness;
                            endOffset = m_height;
                        }
                        break;
                    default:
                        startOffset = 0;
                        endOffset = m_height;
                        break;
                }
                geomPlane = m_revitApp.Create.NewPlane(m_normal, m_basePoint);
                norPlane = SketchPlane.Create(m_familyDocument, geomPlane);
                outerProfile = new CurveArrArray();
                innerProfile = new CurveArrArray();

                Profile miscGeomClass = new Profile();

                // This is computed from the diameter as passed, before the clamp below.
                double r_inner = m_diameter / 2 - m_faceThickness;
                Unit unit=new Unit();
                // min_tol comes from unit.mmTofeet(1). Diameter and inner radius are raised to it,
                // and height to twice it, so loops and extrusions keep a nonzero size.
                min_tol = unit.mmTofeet(1);
                if (m_diameter < min_tol)
                {
                    m_diameter = min_tol;
                }
                if (r_inner < min_tol)
                {
                    r_inner = min_tol;
                }
                if (m_height < 2 * min_tol)
                {
                    m_height = 2 * min_tol;
                }
                // endOffset is clamped on its own, because it was derived in the switch above from
                // the unclamped height.
                if (endOffset < 2 * min_tol)
                {
                    endOffset = 2 * min_tol;
                }

                outerProfile.Append(
                    miscGeomClass.CircularProfile(m_revitApp, geomPlane, m_diameter / 2));
                if (cnt_inner_part > 0)
                {
                    innerProfile.Append(
                        miscGeomClass.CircularProfile(m_revitApp, geomPlane, r_inner));
                }

                // The solid always spans 0 to Height from the sketch plane; only the void uses the
                // offsets.
                Extrusion extrusionObject = cfiFamAppCreation.NewExtrusion(
                    true, outerProfile, norPlane, m_height);

                if (cnt_inner_part > 0)
                {
                    Extrusion innerExtrusionObject = cfiFamAppCreation.NewExtrusion
                        (false, innerProfile, norPlane, endOffset);
                    // NewExtrusion set the void's end at endOffset; setting StartOffset afterwards
                    // moves only the start, so the void covers startOffset to endOffset.
                    innerExtrusionObject.StartOffset = startOffset;

                    Element extrusionEle = m_familyDocument.GetElement(extrusionObject.Id);
                    Element innerExtrusionEle = m_familyDocument.GetElement(innerExtrusionObject.Id);
                    CombinableElementArray elemArray = new CombinableElementArray();
                    CombinableElement celem1 = extrusionEle as CombinableElement;
                    CombinableElement celem2 = innerExtrusionEle as CombinableElement;
                    elemArray.Append(celem1);
                    elemArray.Append(celem2);
                    // Merges solid and void so the void hollows the solid; this step runs only
                    // when an inner part is wanted.
                    m_familyDocument.CombineElements(elemArray);
                }


            }
            catch (Exception e)
            {
                m_errCount++;
                geomErr = 1;
                this.m_errorInfo += "QMDCylinder/Unexpected exceptions occur When Creating Cylinder : " + e.ToString() + "\r\n";
            }

        }

    }
}
