/*
 * Holds a point list for an arc corner face, set through the write-only PointsArray property;
 * nothing in this class reads the list back.
 */
using System.Collections.Generic;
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
    public class QMDArcCornerFace : QMDBase
    {
        private List<XYZ> m_pointlist;

        public List<XYZ> PointsArray
        {
            set
            {
                m_pointlist = value;
            }
        }
        
    }

}
