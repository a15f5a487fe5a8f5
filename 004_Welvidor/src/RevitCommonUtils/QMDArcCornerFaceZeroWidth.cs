/*
 * Builds a thin solid face from four points: two straight edges meet at the first point, and an
 * arc through the other three closes the loop. The loop is sketched on a plane with the inherited
 * normal through the first point and given the inherited face thickness, centred on that plane.
 * Failures are counted and logged in the inherited error fields, not thrown.
 */
using System;
using System.Collections.Generic;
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
    public class QMDArcCornerFaceZeroWidth : QMDBase
    {
        private List<XYZ> m_pointlist;

        /// <summary>
        /// Write-only. ArcCornerFaceZeroWidth reads indices 0 to 3, so the list needs at least four
        /// points; with fewer, the index access throws and the catch below records it.
        /// </summary>
        public List<XYZ> PointsArray
        {
            set
            {
                m_pointlist = value;
            }
        }

        public void ArcCornerFaceZeroWidth(
              Autodesk.Revit.ApplicationServices.Application m_revitApp,
              Autodesk.Revit.DB.Document m_familyDocument)
        {

            Plane geomPlane = null;
            
            SketchPlane norPlane = null;

            CurveArrArray profile = null;
            CurveArray loop_curves = null;
            Autodesk.Revit.Creation.FamilyItemFactory cfiFamAppCreation = null;

            XYZ arc_ep1 = null, arc_ep2 = null, arc_ep3 = null, arc_ep4 = null;
            Autodesk.Revit.DB.Arc arc1 = null;
            Autodesk.Revit.DB.Line line1 = null, line3 = null;

            Extrusion extrusionObject = null;

            try
            {
                cfiFamAppCreation = m_familyDocument.FamilyCreate;

                geomPlane = m_revitApp.Create.NewPlane(m_normal, m_pointlist[0]);
                norPlane = SketchPlane.Create(m_familyDocument, geomPlane);
                profile = new CurveArrArray();
                loop_curves = new CurveArray();

                arc_ep1 = m_pointlist[0];
                arc_ep2 = m_pointlist[1];
                arc_ep3 = m_pointlist[2];
                arc_ep4 = m_pointlist[3];
                // The arc runs from the second point to the fourth through the third, so the loop
                // fourth→first, first→second, then arc second→fourth closes head to tail.
                arc1 = Autodesk.Revit.DB.Arc.Create(arc_ep2, arc_ep4, arc_ep3);
                line1 = Autodesk.Revit.DB.Line.CreateBound(arc_ep4, arc_ep1);
                line3 = Autodesk.Revit.DB.Line.CreateBound(arc_ep1, arc_ep2);

                loop_curves.Append(line1);
                loop_curves.Append(line3);
                loop_curves.Append(arc1);

                profile.Append(loop_curves);

                extrusionObject = cfiFamAppCreation.NewExtrusion
                    (true, profile, norPlane, 0.01);
                // The 0.01 depth only seeds the extrusion and these offsets replace it; for
                // example, a thickness of 0.2 gives -0.1 to 0.1 about the sketch plane.
                extrusionObject.StartOffset = -m_faceThickness / 2;
                extrusionObject.EndOffset = m_faceThickness / 2;

            }
            catch (Exception e)
            {
                m_errCount++;
                geomErr = 1;
                this.m_errorInfo += "QMDArcCornerFaceZeroWidth/Unexpected exceptions occur When Creating ArcCornerFaceZeroWidth : " + e.ToString() + "\r\n";
            }

        }
        


    }

}
