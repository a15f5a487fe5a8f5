/*
 * Unit helpers: mmTofeet rounds millimetres to two decimals by formatting and reparsing the
 * number, then multiplies by feet per millimetre (1/304.8). mmTofeetXYZ applies this to each
 * coordinate. For example, 0.256 mm becomes 0.26, then about 0.000853 ft.
 */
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
            XYZ feetXYZ = null;
            double z, x, y;
            x = mmXYZ.X;
            y = mmXYZ.Y;
            z = mmXYZ.Z;
            feetXYZ = new XYZ(CUnit.mmTofeet(x), CUnit.mmTofeet(y), CUnit.mmTofeet(z));
            return feetXYZ;
        }
    }
}
