// Plain stand-in of the native product-data core: the parametric model ("Q model") of a product and its
// RFA view: variables, design planes with offset variables, connection points with the names of their
// size parameters, and solids (extrusion, revolution, sweep, blend, swept blend) with their profiles and
// visibility parameters. Values in mm and degrees, evaluated for the product's size.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using QpdCore;
using UnmanagedLib;
using Welvidor.Revit.Qmodel;
using Welvidor.RevitCommonUtils;

namespace QpdCore
{
    /// <summary>Evaluates "+ - * /", parentheses, numbers and variable names.</summary>
    internal class Expr
    {
        private readonly string m_s;
        private readonly Func<string, double> m_var;
        private int m_i;

        private Expr(string s, Func<string, double> var)
        {
            m_s = s;
            m_var = var;
        }

        public static double eval(string s, Func<string, double> var)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0.0;
            return new Expr(s, var).sum();
        }

        private void skip()
        {
            while (m_i < m_s.Length && m_s[m_i] == ' ') m_i++;
        }

        private double sum()
        {
            double v = product();
            for (skip(); m_i < m_s.Length && (m_s[m_i] == '+' || m_s[m_i] == '-'); skip())
                v = m_s[m_i++] == '+' ? v + product() : v - product();
            return v;
        }

        private double product()
        {
            double v = factor();
            for (skip(); m_i < m_s.Length && (m_s[m_i] == '*' || m_s[m_i] == '/'); skip())
                v = m_s[m_i++] == '*' ? v * factor() : v / factor();
            return v;
        }

        private double factor()
        {
            skip();
            if (m_i >= m_s.Length) return 0.0;
            char c = m_s[m_i];
            if (c == '-') { m_i++; return -factor(); }
            if (c == '(')
            {
                m_i++;
                double v = sum();
                skip();
                if (m_i < m_s.Length && m_s[m_i] == ')') m_i++;
                return v;
            }
            int start = m_i;
            if (char.IsDigit(c) || c == '.')
            {
                while (m_i < m_s.Length && (char.IsDigit(m_s[m_i]) || m_s[m_i] == '.' || m_s[m_i] == 'e' || m_s[m_i] == 'E')) m_i++;
                return double.Parse(m_s.Substring(start, m_i - start), CultureInfo.InvariantCulture);
            }
            while (m_i < m_s.Length && (char.IsLetterOrDigit(m_s[m_i]) || m_s[m_i] == '_')) m_i++;
            return m_var(m_s.Substring(start, m_i - start));
        }
    }

    /// <summary>The records of a Q model; each lives in a small native block owned by the model.</summary>
    internal class QmRecord
    {
        public IntPtr self, next;
    }

    internal class QmVariable : QmRecord
    {
        public string name, formula;
        public short type;
        public double value;
    }

    internal class QmPlane : QmRecord
    {
        public int id;
        public string name, var;
        public double[] normal;
        public double offset;
    }

    internal class QmConnection : QmRecord
    {
        public int typeId;
        public bool round;
        public string d, w, h, exists;
        public double[] pos, dir;
    }

    internal class QmSolid : QmRecord
    {
        public int id;
        public short kind;
        public bool isVoid;
        public int plane, endPlane;
        public string visible;
        public IntPtr curves;
    }
}

namespace Welvidor.Revit
{
    public unsafe struct CQmodel
    {
        private int m_reserved;

        internal class Impl : NativeObject
        {
            public XElement xml;
            public short version;
            public Dictionary<string, double> values = new Dictionary<string, double>();
            public CQmodelRfa* rfa;

            public double resolve(string n, Dictionary<string, string> formulas, int depth)
            {
                double v;
                if (values.TryGetValue(n, out v)) return v;
                string f;
                if (depth > 20 || !formulas.TryGetValue(n, out f)) return 0.0;
                v = Expr.eval(f, x => resolve(x, formulas, depth + 1));
                values[n] = v;
                return v;
            }
        }

        internal static Impl impl(CQmodel* p)
        {
            return NativeHeap.get<Impl>(p);
        }

        internal static CQmodel* create(XElement qm, Dictionary<string, double> sizeValues)
        {
            Impl m = new Impl { xml = qm, version = (short)Num.parse((string)qm.Attribute("version"), 2013) };
            Dictionary<string, string> formulas = new Dictionary<string, string>();
            foreach (XElement v in qm.Elements("var"))
            {
                string n = (string)v.Attribute("name");
                if (sizeValues.ContainsKey(n)) m.values[n] = sizeValues[n];
                else if ((string)v.Attribute("formula") != null) formulas[n] = (string)v.Attribute("formula");
                else m.values[n] = Num.parse((string)v.Attribute("value"));
            }
            foreach (string f in formulas.Keys) m.resolve(f, formulas, 0);
            CQmodel* p = (CQmodel*)NativeHeap.alloc((ulong)sizeof(CQmodel));
            NativeHeap.attach(p, m);
            return p;
        }

        public static short version(CQmodel* p)
        {
            return impl(p).version;
        }

        public static int variableCount(CQmodel* p)
        {
            return impl(p).values.Count;
        }

        /// <summary>The RFA view of the model (owned by the model).</summary>
        public static CQmodelRfa* rfaModel(CQmodel* p)
        {
            Impl m = impl(p);
            if (m.rfa == null) m.rfa = (CQmodelRfa*)m.own(CQmodelRfa.create(m.xml, m.values));
            return m.rfa;
        }
    }

    /// <summary>A variable of the RFA model (Module1.gpl/gmv/gmw/gmy).</summary>
    public unsafe struct CQmrVariable
    {
        private int m_reserved;

        /// <summary>0 length, 1 yes/no, 2 integer, 3 number, 4 angle</summary>
        public static short type(CQmrVariable* v)
        {
            return NativeHeap.get<QmVariable>(v).type;
        }

        /// <summary>The variable's formula over other variables, "" when it has none.</summary>
        public static char* formula(CQmrVariable* v)
        {
            return StaticText.get(NativeHeap.get<QmVariable>(v).formula ?? "");
        }
    }

    /// <summary>A connection point of the RFA model (Module1.gpp/gox/gpb/gpc/gpe/gpf/gpg/gph/gpi).</summary>
    public unsafe struct CQmrConnectionPoint
    {
        private int m_reserved;

        public static void position(CQmrConnectionPoint* c, double* xyz)
        {
            QmConnection r = NativeHeap.get<QmConnection>(c);
            for (int i = 0; i < 3; i++) xyz[i] = r.pos[i];
        }

        public static void direction(CQmrConnectionPoint* c, double* xyz)
        {
            QmConnection r = NativeHeap.get<QmConnection>(c);
            for (int i = 0; i < 3; i++) xyz[i] = r.dir[i];
        }
    }
}

namespace Welvidor.Revit.Qmodel
{
    /// <summary>A curve of a solid's profile: 1 line (p0-p1), 2 arc (p0-p1 through p2), 3 circle (centre p0, radius).</summary>
    public unsafe struct CQmrCurve
    {
        public short kind;
        /// <summary>0 the (bottom) profile, 1 the top profile of a blend, 2 the path or axis</summary>
        public short profile;
        public fixed double p0[3];
        public fixed double p1[3];
        public fixed double p2[3];
        public double radius;
        /// <summary>the parameter that drives the curve (e.g. the radius), null when none</summary>
        public char* variable;
        public CQmrCurve* next;
    }

    /// <summary>A solid of the RFA model (Module1.gov/gow for its visibility parameter).</summary>
    public unsafe struct CQmrSolid
    {
        private int m_reserved;

        private static QmSolid r(CQmrSolid* sd)
        {
            return NativeHeap.get<QmSolid>(sd);
        }

        public static CQmrSolid* next(CQmrSolid* sd)
        {
            return (CQmrSolid*)r(sd).next;
        }

        public static int id(CQmrSolid* sd)
        {
            return r(sd).id;
        }

        /// <summary>1 extrusion, 2 revolution, 3 sweep, 4 blend, 5 swept blend</summary>
        public static short kind(CQmrSolid* sd)
        {
            return r(sd).kind;
        }

        public static bool isVoid(CQmrSolid* sd)
        {
            return r(sd).isVoid;
        }

        /// <summary>Design plane of the (bottom) profile.</summary>
        public static int planeId(CQmrSolid* sd)
        {
            return r(sd).plane;
        }

        /// <summary>Design plane where an extrusion or blend ends, 0 when none.</summary>
        public static int endPlaneId(CQmrSolid* sd)
        {
            return r(sd).endPlane;
        }

        public static CQmrCurve* firstCurve(CQmrSolid* sd)
        {
            return (CQmrCurve*)r(sd).curves;
        }
    }
}

namespace Welvidor.RevitCommonUtils
{
    using Welvidor.Revit;

    /// <summary>A design plane of the RFA model (Module1.gqd/gnr).</summary>
    public unsafe struct CQmrDsgPlane
    {
        private int m_reserved;

        public static int id(CQmrDsgPlane* pl)
        {
            return NativeHeap.get<QmPlane>(pl).id;
        }

        public static char* name(CQmrDsgPlane* pl)
        {
            return StaticText.get(NativeHeap.get<QmPlane>(pl).name ?? "");
        }

        public static void normal(CQmrDsgPlane* pl, double* xyz)
        {
            QmPlane r = NativeHeap.get<QmPlane>(pl);
            for (int i = 0; i < 3; i++) xyz[i] = r.normal[i];
        }

        /// <summary>Offset of the plane from the origin along its normal, in mm.</summary>
        public static double offset(CQmrDsgPlane* pl)
        {
            return NativeHeap.get<QmPlane>(pl).offset;
        }

        public static CQmrDsgPlane* next(CQmrDsgPlane* pl)
        {
            return (CQmrDsgPlane*)NativeHeap.get<QmPlane>(pl).next;
        }
    }

    /// <summary>The RFA view of a Q model: lists of records reached through Module1 and the functions here.</summary>
    public unsafe struct CQmodelRfa
    {
        private int m_reserved;

        internal class Impl : NativeObject
        {
            public Dictionary<string, double> values;
            public List<QmVariable> variables = new List<QmVariable>();
            public List<QmPlane> planes = new List<QmPlane>();
            public List<QmConnection> connections = new List<QmConnection>();
            public List<QmSolid> solids = new List<QmSolid>();

            public double value(string name)
            {
                double v;
                return values.TryGetValue(name, out v) ? v : 0.0;
            }

            public double eval(string s)
            {
                return Expr.eval(s, value);
            }

            public double[] evalVec(string s, double x = 0, double y = 0, double z = 0)
            {
                if (string.IsNullOrWhiteSpace(s)) return new[] { x, y, z };
                string[] parts = s.Split(',');
                double[] v = new double[3];
                for (int i = 0; i < 3; i++) v[i] = i < parts.Length ? eval(parts[i]) : 0.0;
                return v;
            }

            public void link<T>(List<T> list) where T : QmRecord
            {
                foreach (T r in list) r.self = (IntPtr)ownNew(8, r);
                for (int i = 0; i + 1 < list.Count; i++) list[i].next = list[i + 1].self;
            }
        }

        internal static Impl impl(CQmodelRfa* p)
        {
            return NativeHeap.get<Impl>(p);
        }

        internal static CQmodelRfa* create(XElement qm, Dictionary<string, double> values)
        {
            Impl m = new Impl { values = values };
            foreach (XElement v in qm.Elements("var"))
            {
                string t = (string)v.Attribute("type") ?? "length";
                string n = (string)v.Attribute("name");
                m.variables.Add(new QmVariable
                {
                    name = n,
                    formula = (string)v.Attribute("formula"),
                    type = (short)Array.IndexOf(new[] { "length", "yesno", "integer", "number", "angle" }, t),
                    value = m.value(n),
                });
            }
            foreach (XElement e in qm.Elements("plane"))
                m.planes.Add(new QmPlane
                {
                    id = (int)e.Attribute("id"),
                    name = (string)e.Attribute("name"),
                    var = (string)e.Attribute("var"),
                    normal = Num.vec((string)e.Attribute("normal"), 0, 0, 1),
                    offset = m.eval((string)e.Attribute("var") ?? (string)e.Attribute("offset")),
                });
            foreach (XElement e in qm.Elements("connection"))
                m.connections.Add(new QmConnection
                {
                    typeId = (int)e.Attribute("type"),
                    round = (string)e.Attribute("d") != null,
                    d = (string)e.Attribute("d") ?? "",
                    w = (string)e.Attribute("w") ?? "",
                    h = (string)e.Attribute("h") ?? "",
                    exists = (string)e.Attribute("exists"),
                    pos = m.evalVec((string)e.Attribute("pos")),
                    dir = m.evalVec((string)e.Attribute("dir"), 0, 0, 1),
                });
            m.link(m.variables);
            m.link(m.planes);
            m.link(m.connections);
            foreach (XElement e in qm.Elements("solid"))
            {
                QmSolid sd = new QmSolid
                {
                    id = (int?)e.Attribute("id") ?? m.solids.Count + 1,
                    kind = (short)(Array.IndexOf(new[] { "extrusion", "revolution", "sweep", "blend", "sweptBlend" }, (string)e.Attribute("kind") ?? "extrusion") + 1),
                    isVoid = (string)e.Attribute("void") == "1",
                    plane = (int?)e.Attribute("plane") ?? 0,
                    endPlane = (int?)e.Attribute("end") ?? 0,
                    visible = (string)e.Attribute("visible"),
                };
                CQmrCurve* prev = null;
                foreach (XElement c in e.Elements())
                {
                    CQmrCurve* cv = (CQmrCurve*)m.ownNew((ulong)sizeof(CQmrCurve), null);
                    readCurve(m, c, cv);
                    if (prev == null) sd.curves = (IntPtr)cv;
                    else prev->next = cv;
                    prev = cv;
                }
                m.solids.Add(sd);
            }
            m.link(m.solids);
            CQmodelRfa* p = (CQmodelRfa*)NativeHeap.alloc((ulong)sizeof(CQmodelRfa));
            NativeHeap.attach(p, m);
            return p;
        }

        private static void readCurve(Impl m, XElement c, CQmrCurve* cv)
        {
            string k = c.Name.LocalName;
            cv->kind = (short)(k == "line" ? 1 : k == "arc" ? 2 : 3);
            cv->profile = (short)Num.parse((string)c.Attribute("profile"));
            double[] a = m.evalVec((string)c.Attribute(k == "circle" ? "c" : "from"));
            double[] b = m.evalVec((string)c.Attribute("to"));
            double[] mid = m.evalVec((string)c.Attribute("mid"));
            for (int i = 0; i < 3; i++)
            {
                cv->p0[i] = a[i];
                cv->p1[i] = b[i];
                cv->p2[i] = mid[i];
            }
            cv->radius = m.eval((string)c.Attribute("r"));
            string var = (string)c.Attribute("var");
            if (var == null && k == "circle" && m.values.ContainsKey(((string)c.Attribute("r") ?? "").Trim())) var = ((string)c.Attribute("r")).Trim();
            cv->variable = var == null ? null : m.wstr(var);
        }

        public static CQmrDsgPlane* firstDesignPlane(CQmodelRfa* p)
        {
            Impl m = impl(p);
            return m.planes.Count == 0 ? null : (CQmrDsgPlane*)m.planes[0].self;
        }

        public static CQmrSolid* firstSolid(CQmodelRfa* p)
        {
            Impl m = impl(p);
            return m.solids.Count == 0 ? null : (CQmrSolid*)m.solids[0].self;
        }

        /// <summary>The evaluated value of a variable in mm (or its number), 0 when unknown.</summary>
        public static double value(CQmodelRfa* p, char* name)
        {
            return impl(p).value(new string(name));
        }
    }
}
