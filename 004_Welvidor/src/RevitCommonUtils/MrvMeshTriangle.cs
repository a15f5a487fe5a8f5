using System;

using Autodesk.Revit;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class MrvMeshTriangle
    {
        XYZ[] m_MeshTriangle;
        
        /// <summary>
        /// Constructor
        /// </summary> 
        public MrvMeshTriangle()
        {
            m_MeshTriangle = new XYZ[3];
        }

        /// <summary>
        /// Gets the vertex
        /// </summary> 
        public XYZ GetVertex(Int32 index)
        {
            XYZ rtVal = null; // the function return value

            rtVal = (XYZ)m_MeshTriangle.GetValue(index);
            return rtVal;
        }


        /// <summary>
        /// Sets the vertex value
        /// </summary> 
        public void SetVertex(Int32 index, XYZ value)
        {
            m_MeshTriangle.SetValue(value, index);
        }
    }
}
