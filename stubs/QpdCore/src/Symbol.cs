// Plain stand-in of the native product-data core: the 2D symbol model (plan symbol or air-flow arrow of a
// product): an id, a shape code and its lines, arcs, circles, polylines and texts in mm (angles in degrees).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using QpdCore;
using UnmanagedLib;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>The symbol's core data: its shape code (1050 = organic, drawn as it is).</summary>
    public struct CMcSymbolCore
    {
        internal short m_shape;

        public short getShape()
        {
            return m_shape;
        }
    }

    /// <summary>One drawing element: 1 line, 2 arc, 3 circle, 4 text, 5 polyline.</summary>
    public unsafe struct CMcSymbolElement
    {
        public short kind;
        public short filled;
        /// <summary>text alignment code 0-18 as SymbolUtils reads it</summary>
        public short align;
        public int nPoints;
        /// <summary>x,y pairs: line ends, polyline points, arc/circle centre, text position</summary>
        public fixed double points[32];
        public double radius;
        public double startAngle;
        public double endAngle;
        public double height;
        public double rotation;
        public char* text;
    }

    public unsafe struct CMcSymbolModel
    {
        public fixed char symbolId[64];
        private CMcSymbolCore m_core;

        public CMcSymbolCore getCore()
        {
            return m_core;
        }

        internal class Impl : NativeObject
        {
            public int count;
            public CMcSymbolElement* elements;
        }

        internal static Impl impl(CMcSymbolModel* p)
        {
            return NativeHeap.get<Impl>(p);
        }

        /// <summary>A new symbol from its XML (caller deletes).</summary>
        internal static CMcSymbolModel* create(XElement s)
        {
            CMcSymbolModel* p = (CMcSymbolModel*)NativeHeap.alloc((ulong)sizeof(CMcSymbolModel));
            string id = (string)s.Attribute("id") ?? "";
            for (int i = 0; i < id.Length && i < 63; i++) p->symbolId[i] = id[i];
            p->m_core.m_shape = (short)Num.parse((string)s.Attribute("shape"));
            Impl m = new Impl();
            List<XElement> els = s.Elements().Where(e => Array.IndexOf(s_kinds, e.Name.LocalName) > 0).ToList();
            m.count = els.Count;
            if (els.Count > 0) m.elements = (CMcSymbolElement*)m.ownNew((ulong)(sizeof(CMcSymbolElement) * els.Count), null);
            for (int i = 0; i < els.Count; i++) read(m, els[i], m.elements + i);
            NativeHeap.attach(p, m);
            return p;
        }

        private static readonly string[] s_kinds = { "", "line", "arc", "circle", "text", "polyline" };

        private static void read(Impl m, XElement e, CMcSymbolElement* el)
        {
            string k = e.Name.LocalName;
            el->kind = (short)Array.IndexOf(s_kinds, k);
            List<double[]> pts = new List<double[]>();
            foreach (string a in new[] { "from", "to", "c", "at" })
                if ((string)e.Attribute(a) != null) pts.Add(Num.vec((string)e.Attribute(a)));
            pts.AddRange(Num.points((string)e.Attribute("points")));
            el->nPoints = Math.Min(pts.Count, 16);
            for (int i = 0; i < el->nPoints; i++)
            {
                el->points[2 * i] = pts[i][0];
                el->points[2 * i + 1] = pts[i][1];
            }
            el->radius = Num.parse((string)e.Attribute("r"));
            el->startAngle = Num.parse((string)e.Attribute("start"));
            el->endAngle = Num.parse((string)e.Attribute("end"), 360);
            el->height = Num.parse((string)e.Attribute("h"), 2.5);
            el->rotation = Num.parse((string)e.Attribute("rot"));
            el->align = (short)Num.parse((string)e.Attribute("align"));
            el->filled = (short)((string)e.Attribute("filled") == "1" ? 1 : 0);
            el->text = k == "text" ? m.wstr(e.Value) : null;
        }

        public static int elementCount(CMcSymbolModel* p)
        {
            return impl(p).count;
        }

        /// <summary>The i:th element, owned by the symbol.</summary>
        public static CMcSymbolElement* element(CMcSymbolModel* p, int i)
        {
            return impl(p).elements + i;
        }

        /// <summary>Extents of the symbol in mm (x,y).</summary>
        public static bool extents(CMcSymbolModel* p, double* min, double* max)
        {
            Impl m = impl(p);
            bool any = false;
            for (int i = 0; i < m.count; i++)
            {
                CMcSymbolElement* el = m.elements + i;
                double r = el->kind == 2 || el->kind == 3 ? el->radius : 0;
                for (int j = 0; j < el->nPoints; j++)
                    for (int k = 0; k < 2; k++)
                    {
                        double v = el->points[2 * j + k];
                        if (!any || v - r < min[k]) min[k] = v - r;
                        if (!any || v + r > max[k]) max[k] = v + r;
                        if (k == 1) any = true;
                    }
            }
            return any;
        }
    }
}
