// Plain stand-in of the native product-data core: the static geometry model (GM model) as the list of
// QMD primitives that 004's QMD* classes build, and the QMD reader. Lengths in mm, angles in degrees.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QpdCore;
using UnmanagedLib;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// One primitive of a GM model. Which of v[] and points[] a type uses is listed in README.md
    /// (type codes: 1 box, 2 cylinder, 3 cone, 4 ball, 5 ball segment, 6 elbow, 7 torus,
    /// 8 round-to-rect reduction, 9 collar, 10 nut, 11 three-point face, 12 four-point face,
    /// 13 circular face, 14 sector face, 15 segment face, 16 arc corner face, 17 connection).
    /// </summary>
    public unsafe struct CGmNode
    {
        public short type;
        /// <summary>cylinder end type, ball segment variant, nut corners, connection shape (0 round, 1 rect)</summary>
        public short flags;
        public int connectorTypeId;
        public int nPoints;
        public int red;
        public int green;
        public int blue;
        public double faceThickness;
        public fixed double basePoint[3];
        public fixed double normal[3];
        public fixed double v[8];
        public fixed double points[24];
        public fixed char subCategory[32];
    }

    public unsafe struct CGmModel
    {
        private int m_reserved;

        internal class Impl : NativeObject
        {
            public List<XElement> elements = new List<XElement>();
            public CGmNode* nodes;
        }

        /// <summary>element name, type code, scalar attributes (v[0..]), point attributes (points[0..]).</summary>
        private static readonly Dictionary<string, Tuple<short, string[], string[]>> s_kinds = new Dictionary<string, Tuple<short, string[], string[]>>
        {
            { "box", Tuple.Create((short)1, new[] { "depth" }, new string[0]) },
            { "cylinder", Tuple.Create((short)2, new[] { "d", "h" }, new string[0]) },
            { "cone", Tuple.Create((short)3, new[] { "d1", "d2", "h", "offset" }, new string[0]) },
            { "ball", Tuple.Create((short)4, new[] { "r" }, new string[0]) },
            { "ballSegment", Tuple.Create((short)5, new[] { "r1", "r2", "len", "ballR", "fullLen" }, new[] { "dir" }) },
            { "elbow", Tuple.Create((short)6, new[] { "r", "d", "angle" }, new[] { "start", "end", "mid" }) },
            { "torus", Tuple.Create((short)7, new[] { "r1", "r2" }, new string[0]) },
            { "reduction", Tuple.Create((short)8, new[] { "d", "l", "w", "h", "angle" }, new[] { "top", "startDir" }) },
            { "collar", Tuple.Create((short)9, new[] { "d", "back" }, new[] { "duct", "plane", "planeNormal" }) },
            { "nut", Tuple.Create((short)10, new[] { "d", "h" }, new string[0]) },
            { "face3", Tuple.Create((short)11, new string[0], new string[0]) },
            { "face4", Tuple.Create((short)12, new string[0], new string[0]) },
            { "circularFace", Tuple.Create((short)13, new[] { "r1", "r2" }, new string[0]) },
            { "sectorFace", Tuple.Create((short)14, new[] { "r", "angle" }, new[] { "start", "end", "onArc" }) },
            { "segmentFace", Tuple.Create((short)15, new[] { "r", "angle" }, new[] { "start", "end", "onArc" }) },
            { "arcCornerFace", Tuple.Create((short)16, new string[0], new string[0]) },
            { "connection", Tuple.Create((short)17, new[] { "d", "w", "h" }, new[] { "normal" }) },
        };

        internal static Impl impl(CGmModel* p)
        {
            return NativeHeap.get<Impl>(p);
        }

        /// <summary>A new model of the primitives under gm (caller deletes).</summary>
        internal static CGmModel* create(XElement gm)
        {
            Impl m = new Impl();
            m.elements = gm.Elements().Where(e => s_kinds.ContainsKey(e.Name.LocalName)).ToList();
            if (m.elements.Count > 0)
            {
                m.nodes = (CGmNode*)m.ownNew((ulong)(sizeof(CGmNode) * m.elements.Count), null);
                for (int i = 0; i < m.elements.Count; i++) readNode(m.elements[i], m.nodes + i);
            }
            CGmModel* p = (CGmModel*)NativeHeap.alloc((ulong)sizeof(CGmModel));
            NativeHeap.attach(p, m);
            return p;
        }

        private static void readNode(XElement e, CGmNode* n)
        {
            Tuple<short, string[], string[]> k = s_kinds[e.Name.LocalName];
            n->type = k.Item1;
            bool connection = k.Item1 == 17;
            double[] b = Num.vec((string)e.Attribute(connection ? "pos" : "base"));
            double[] nr = Num.vec((string)e.Attribute(connection ? "dir" : "normal"), 0, 0, 1);
            for (int i = 0; i < 3; i++)
            {
                n->basePoint[i] = b[i];
                n->normal[i] = nr[i];
            }
            n->faceThickness = Num.parse((string)e.Attribute("t"));
            double[] rgb = Num.list((string)e.Attribute("color"));
            if (rgb.Length == 3)
            {
                n->red = (int)rgb[0];
                n->green = (int)rgb[1];
                n->blue = (int)rgb[2];
            }
            string sub = (string)e.Attribute("sub") ?? "";
            for (int i = 0; i < sub.Length && i < 31; i++) n->subCategory[i] = sub[i];
            for (int i = 0; i < k.Item2.Length; i++) n->v[i] = Num.parse((string)e.Attribute(k.Item2[i]));
            List<double[]> pts = new List<double[]>();
            foreach (string a in k.Item3) pts.Add(Num.vec((string)e.Attribute(a)));
            pts.AddRange(Num.points((string)e.Attribute("points")));
            n->nPoints = Math.Min(pts.Count, 8);
            for (int i = 0; i < n->nPoints; i++)
                for (int j = 0; j < 3; j++) n->points[3 * i + j] = pts[i][j];
            switch (k.Item1)
            {
                case 2: n->flags = (short)Num.parse((string)e.Attribute("end")); break;
                case 5: n->flags = (short)Num.parse((string)e.Attribute("variant"), 1); break;
                case 10: n->flags = (short)Num.parse((string)e.Attribute("corners"), 6); break;
                case 17:
                    n->connectorTypeId = (int?)e.Attribute("type") ?? 0;
                    n->flags = (short)((string)e.Attribute("d") == null && (string)e.Attribute("w") != null ? 1 : 0);
                    if ((string)e.Attribute("normal") == null)
                    {
                        n->points[0] = 1;
                        n->nPoints = 1;
                    }
                    break;
            }
        }

        public static int nodeCount(CGmModel* p)
        {
            return impl(p).elements.Count;
        }

        /// <summary>The i:th primitive, owned by the model.</summary>
        public static CGmNode* node(CGmModel* p, int i)
        {
            return impl(p).nodes + i;
        }

        /// <summary>Extents of the model in mm: the primitives' points widened by their radii.</summary>
        public static bool bounds(CGmModel* p, double* min, double* max)
        {
            Impl m = impl(p);
            bool any = false;
            for (int i = 0; i < m.elements.Count; i++)
            {
                CGmNode* n = m.nodes + i;
                double reach = 0, h = 0;
                switch (n->type)
                {
                    case 2: case 10: reach = n->v[0] / 2; h = n->v[1]; break;
                    case 3: reach = Math.Max(n->v[0], n->v[1]) / 2; h = n->v[2]; break;
                    case 4: reach = n->v[0]; break;
                    case 5: reach = n->v[3]; break;
                    case 6: reach = n->v[1] / 2; break;
                    case 9: reach = n->v[0] / 2; break;
                    case 7: reach = n->v[0] + n->v[1]; break;
                    case 8: reach = Math.Max(n->v[0], Math.Max(n->v[2], n->v[3])) / 2; break;
                    case 13: reach = n->v[0]; break;
                }
                List<double[]> pts = new List<double[]> { new[] { n->basePoint[0], n->basePoint[1], n->basePoint[2] } };
                if (h != 0) pts.Add(new[] { n->basePoint[0] + n->normal[0] * h, n->basePoint[1] + n->normal[1] * h, n->basePoint[2] + n->normal[2] * h });
                if (n->type == 1 || n->type == 6 || n->type == 8 || (n->type >= 11 && n->type <= 16))
                    for (int j = 0; j < (n->type == 8 ? 1 : n->nPoints); j++) pts.Add(new[] { n->points[3 * j], n->points[3 * j + 1], n->points[3 * j + 2] });
                foreach (double[] pt in pts)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        // round primitives reach out across their axis only
                        double r = n->type == 4 ? reach : reach * Math.Sqrt(Math.Max(0, 1 - n->normal[k] * n->normal[k]));
                        if (!any || pt[k] - r < min[k]) min[k] = pt[k] - r;
                        if (!any || pt[k] + r > max[k]) max[k] = pt[k] + r;
                    }
                    any = true;
                }
            }
            return any;
        }

        /// <summary>The model as its XML text (the &lt;gm&gt; element), owned by the model.</summary>
        public static char* toXml(CGmModel* p)
        {
            Impl m = impl(p);
            return m.wstr(new XElement("gm", m.elements).ToString(SaveOptions.DisableFormatting));
        }
    }

    /// <summary>Reader of static geometry: a .qmd file (root &lt;gm&gt;), the &lt;gm&gt; of a QPD, or GM text.</summary>
    public unsafe struct CReadQmd
    {
        private int m_reserved;

        internal class Impl : NativeObject
        {
            public XElement gm;
            public string error = "";
        }

        internal static Impl impl(CReadQmd* p)
        {
            return NativeHeap.get<Impl>(p);
        }

        public static CReadQmd* create()
        {
            return init((CReadQmd*)NativeHeap.alloc((ulong)sizeof(CReadQmd)));
        }

        public static CReadQmd* init(CReadQmd* p)
        {
            NativeHeap.attach(p, new Impl());
            return p;
        }

        public static bool readFile(CReadQmd* p, char* path)
        {
            Impl r = impl(p);
            try
            {
                XElement root = XDocument.Load(new string(path)).Root;
                if (root.Name.LocalName == "gm") r.gm = root;
                else r.gm = QpdDoc.load(new string(path)).product(null).elem("gm");
                if (r.gm == null) r.error = "no static geometry in " + new string(path);
                return r.gm != null;
            }
            catch (Exception ex)
            {
                r.error = ex.Message;
                return false;
            }
        }

        /// <summary>Reads GM text as written by CGmModel.toXml (e.g. the gm_model of an AHU block).</summary>
        public static bool readText(CReadQmd* p, char* text)
        {
            Impl r = impl(p);
            try
            {
                string t = new string(text).Trim();
                r.gm = XElement.Parse(t.StartsWith("<gm") ? t : "<gm>" + t + "</gm>");
                return true;
            }
            catch (Exception ex)
            {
                r.error = ex.Message;
                return false;
            }
        }

        /// <summary>A new model of what was read (caller deletes), null before a successful read.</summary>
        public static CGmModel* createGmModel(CReadQmd* p)
        {
            Impl r = impl(p);
            return r.gm == null ? null : CGmModel.create(r.gm);
        }

        public static char* lastError(CReadQmd* p)
        {
            Impl r = impl(p);
            return r.wstr(r.error);
        }
    }
}
