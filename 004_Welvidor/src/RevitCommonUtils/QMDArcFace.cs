/*
 * Stores the parameters of an arc face through write-only properties: radius, angle, height, and
 * the start, end and on-arc points of its arc. The class itself builds no geometry from them.
 */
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
    public class QMDArcFace : QMDBase
    {
        private double m_radius1;
        private double m_angle;
        private double m_height;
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

        public double Height
        {
            set
            {
                m_height = value;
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

        /// <summary>
        /// With StartP and EndP this gives the three points that fix an arc: two ends and one
        /// interior point, the form Arc.Create takes in QMDSegmentFace.
        /// </summary>
        public XYZ PointOnArc
        {
            set
            {
                m_pointOnArc = value;
            }
        }

    }

}
