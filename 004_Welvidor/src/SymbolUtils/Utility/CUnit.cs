using System;

using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils.Utility
{
    class CUnit
    {
        static double m_pi;

        public static double pi
        {
            get
            {
                m_pi = 3.14159265358979;
                return m_pi;
            }
        }

        public static double mmTofeet(double mm)
        {
            double feet = 0;
            String s = String.Format("{0:0.##}", mm);
            feet = System.Convert.ToDouble(s);
            feet *= 0.00328083989501312;
            return feet;
        }

        public static XYZ mmTofeetXYZ(XYZ mmXYZ)
        {
            XYZ mmTofeet = null;
            double m_z, m_x, m_y;
            m_x = mmXYZ.X;
            m_y = mmXYZ.Y;
            m_z = mmXYZ.Z;
            mmTofeet = new XYZ(CUnit.mmTofeet(m_x), CUnit.mmTofeet(m_y), CUnit.mmTofeet(m_z));
            return mmTofeet;
        }
    }
}
