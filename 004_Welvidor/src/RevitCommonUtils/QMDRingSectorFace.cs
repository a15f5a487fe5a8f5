/*
 * Holds the inputs for a ring sector face, which is the region between an inner arc and an outer
 * arc. Callers store values through setter-only properties: a radius, an angle and a width, three
 * points on each arc, and a normal for each arc. Because there are no getters, the values can be
 * written from outside but are read only from within the class or its base.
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
    public class QMDRingSectorFace : QMDBase
    {
        private double m_radius1;
        private double m_angle;
        private double m_width;
        /// <summary>
        /// The inner arc is given by a start point, an end point and one point between them, the
        /// same three-point form that Arc.Create takes in QMDSectorFace.
        /// </summary>
        private XYZ m_startPointIn;
        private XYZ m_endPointIn;
        private XYZ m_pointOnArcIn;
        /// <summary>
        /// The outer arc points use the same start, end and mid-arc form as the inner ones.
        /// </summary>
        private XYZ m_startPointOut;
        private XYZ m_endPointOut;
        private XYZ m_pointOnArcOut;
        /// <summary>
        /// Each arc has its own normal.
        /// </summary>
        private XYZ m_normalIn;
        private XYZ m_normalOut;

        public double Radius1 
        { 
            set {
                m_radius1 = value;
            } 
        }
        public double Width
        {
            set
            {
                m_width = value;
            }
        }        
        public double Angle
        {
            set
            {
                m_angle = value;
            }
        }

        public Autodesk.Revit.DB.XYZ StartPIn
        {
            set
            {
                m_startPointIn = value;
            }
        }

        public Autodesk.Revit.DB.XYZ EndPIn
        {
            set
            {
                m_endPointIn = value;
            }
        }

        public Autodesk.Revit.DB.XYZ PointOnArcIn
        {
            set
            {
                m_pointOnArcIn = value;
            }
        }

        public XYZ StartPOut
        {
            set
            {
                m_startPointOut = value;
            }
        }

        public XYZ EndPOut
        {
            set
            {
                m_endPointOut = value;
            }
        }
        
        public XYZ PointOnArcOut
        {
            set
            {
                m_pointOnArcOut = value;
            }
        }

        public XYZ NormalIn
        {
            set
            {
                m_normalIn = value;
            }
        }

        public XYZ NormalOut
        {
            set
            {
                m_normalOut = value;
            }
        }
    }

}
