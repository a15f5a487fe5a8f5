// Plain stand-in of the native product-data core: CQbase, an opened dictionary (DDQ) with one product
// data file (QPD), and the small size records it hands out (CQpdSize, CQpdDuctSize, CFloatArray,
// CQpdConnector). Strings are zero-terminated wide strings (char*) that live as long as the CQbase;
// objects returned "new" belong to the caller, who deletes them with the deleters of Module1.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QpdCore;
using UnmanagedLib;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>Shape size of a product in mm; the length comes first.</summary>
    public struct CQpdSize
    {
        public float length;
        public float width;
        public float height;
    }

    /// <summary>Duct connection size in mm: a diameter (round) or width and height (rectangular).</summary>
    public struct CQpdDuctSize
    {
        public float diameter;
        public float width;
        public float height;

        public static unsafe bool isRound(CQpdDuctSize* s)
        {
            return s->diameter > 0f;
        }
    }

    /// <summary>A count of floats followed by the floats, in one block.</summary>
    public unsafe struct CFloatArray
    {
        public int count;
        public float* values;

        internal static CFloatArray* create(IList<double> v)
        {
            CFloatArray* a = (CFloatArray*)NativeHeap.alloc((ulong)(sizeof(CFloatArray) + 4 * Math.Max(v.Count, 1)));
            a->count = v.Count;
            a->values = (float*)((byte*)a + sizeof(CFloatArray));
            for (int i = 0; i < v.Count; i++) a->values[i] = (float)v[i];
            return a;
        }

        public static int size(CFloatArray* a)
        {
            return a == null ? 0 : a->count;
        }

        public static float at(CFloatArray* a, int i)
        {
            return a->values[i];
        }
    }

    /// <summary>A connection of the product: type id (201-259 duct, 301-399 pipe, ...), size and place in mm.</summary>
    public unsafe struct CQpdConnector
    {
        public int typeId;
        /// <summary>0 round, 1 rectangular</summary>
        public short shape;
        public double diameter;
        public double width;
        public double height;
        public fixed double position[3];
        public fixed double direction[3];
        public fixed double normal[3];
        /// <summary>design flow in l/s, 0 when not given</summary>
        public double flow;
    }

    public unsafe struct CQbase
    {
        private int m_reserved;

        internal class Impl : NativeObject
        {
            public Ddq ddq;
            /// <summary>The opened file; doc is the family of the selected product (the file itself, or one it wraps).</summary>
            public QpdDoc file;
            public QpdDoc doc;
            public QpdProduct product;
            public string error = "";
            public CQpdConnector* connectors;
            public int connectorCount;
            public byte* data;

            public void select(QpdProduct pr)
            {
                product = pr;
                if (doc != pr.doc)
                {
                    // the raw bytes (stored on the type) are those of the selected product's family
                    doc = pr.doc;
                    if (data != null) disown(data);
                    data = (byte*)ownNew((ulong)doc.bytes.Length, null);
                    for (int i = 0; i < doc.bytes.Length; i++) data[i] = doc.bytes[i];
                }
                if (connectors != null) disown(connectors);
                connectors = null;
                List<XElement> cs = pr.elems("connector");
                connectorCount = cs.Count;
                if (cs.Count == 0) return;
                connectors = (CQpdConnector*)ownNew((ulong)(sizeof(CQpdConnector) * cs.Count), null);
                for (int i = 0; i < cs.Count; i++) readConnector(cs[i], connectors + i);
            }

            protected override void end()
            {
                file = null;
                doc = null;
                product = null;
            }
        }

        internal static void readConnector(XElement e, CQpdConnector* c)
        {
            c->typeId = (int?)e.Attribute("type") ?? 0;
            double d = Num.parse((string)e.Attribute("d"));
            c->shape = (short)(d > 0 || (string)e.Attribute("w") == null ? 0 : 1);
            c->diameter = d;
            c->width = Num.parse((string)e.Attribute("w"));
            c->height = Num.parse((string)e.Attribute("h"));
            double[] pos = Num.vec((string)e.Attribute("pos"));
            double[] dir = Num.vec((string)e.Attribute("dir"), 0, 0, 1);
            double[] nor = Num.vec((string)e.Attribute("normal"), 1, 0, 0);
            for (int k = 0; k < 3; k++)
            {
                c->position[k] = pos[k];
                c->direction[k] = dir[k];
                c->normal[k] = nor[k];
            }
            c->flow = Num.parse((string)e.Attribute("flow"));
        }

        internal static Impl impl(CQbase* p)
        {
            return NativeHeap.get<Impl>(p);
        }

        private static Ddq dictionary(CQbase* p)
        {
            Impl q = impl(p);
            return q != null && q.ddq != null ? q.ddq : Ddq.standard;
        }

        #region lifecycle

        /// <summary>Constructs a CQbase in place (memory from C.clnew or Module1.malloc).</summary>
        public static CQbase* init(CQbase* p)
        {
            NativeHeap.attach(p, new Impl());
            return p;
        }

        public static void end(CQbase* p)
        {
            NativeHeap.release(p);
        }

        /// <summary>Reads the dictionary and the product data file and selects the first product.</summary>
        public static bool open(CQbase* p, char* ddqPath, char* qpdPath)
        {
            Impl q = impl(p);
            try
            {
                q.ddq = Ddq.load(new string(ddqPath));
                q.file = QpdDoc.load(new string(qpdPath));
            }
            catch (Exception ex)
            {
                q.error = ex.Message;
                return false;
            }
            return selectFirst(q);
        }

        /// <summary>As open, from the bytes of a QPD (e.g. the ones stored on a family type).</summary>
        public static bool openData(CQbase* p, char* ddqPath, byte* data, int size)
        {
            Impl q = impl(p);
            try
            {
                byte[] b = new byte[size];
                for (int i = 0; i < size; i++) b[i] = data[i];
                q.ddq = Ddq.load(new string(ddqPath));
                q.file = QpdDoc.parse(b, null);
            }
            catch (Exception ex)
            {
                q.error = ex.Message;
                return false;
            }
            return selectFirst(q);
        }

        private static bool selectFirst(Impl q)
        {
            q.doc = null;
            q.select(q.file.product(null));
            return true;
        }

        /// <summary>Selects the product (size) by product id, product code or size id.</summary>
        public static bool selectProduct(CQbase* p, char* productId)
        {
            Impl q = impl(p);
            QpdProduct pr = q.file == null ? null : q.file.product(new string(productId));
            if (pr == null)
            {
                q.error = "product " + new string(productId) + " is not in " + q.file?.path;
                return false;
            }
            q.select(pr);
            return true;
        }

        public static char* lastError(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.error);
        }

        #endregion

        #region family attributes of the selected product

        public static int partClassId(CQbase* p)
        {
            Impl q = impl(p);
            if (q.doc.partClassId != 0) return q.doc.partClassId;
            Ddq.PartClass pc = q.ddq.partClass(q.doc.className);
            return pc == null ? 0 : pc.id;
        }

        public static char* partClassName(CQbase* p)
        {
            Impl q = impl(p);
            Ddq.PartClass pc = q.ddq.partClass(partClassId(p));
            return q.wstr(q.doc.className != "" ? q.doc.className : pc == null ? "" : pc.name);
        }

        public static int rfaCategory(CQbase* p)
        {
            Impl q = impl(p);
            string c = q.product.attr("rfaCategory");
            if (c != null) return (int)Num.parse(c);
            Ddq.PartClass pc = q.ddq.partClass(partClassId(p));
            return pc == null ? 0 : pc.category;
        }

        public static char* productId(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.attr("productId", ""));
        }

        public static char* productCode(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.attr("code") ?? q.product.attr("productId", ""));
        }

        public static char* rfaParams(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.attr("rfaParams", ""));
        }

        public static char* familyName(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.attr("familyName") ?? q.doc.familyId);
        }

        public static char* symbolName(CQbase* p)
        {
            Impl q = impl(p);
            string s = q.product.attr("symbolName");
            if (s == null) s = q.product.size == null ? q.doc.familyId : q.doc.familyId + "-" + (string)q.product.size.Attribute("id");
            return q.wstr(s);
        }

        public static char* twoDFilename(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.attr("twoDFile", ""));
        }

        /// <summary>100 work-plane based, 200 face based.</summary>
        public static short hostType(CQbase* p)
        {
            return (short)Num.parse(impl(p).product.attr("hostType"), 100);
        }

        /// <summary>1 static (GM model), 2 parametric (Q model).</summary>
        public static int familyGeometryType(CQbase* p)
        {
            Impl q = impl(p);
            string g = q.product.attr("geometry");
            if (g == "static") return 1;
            if (g == "parametric") return 2;
            return q.product.elem("qmodel") != null ? 2 : 1;
        }

        public static short sizingMode(CQbase* p)
        {
            return (short)Num.parse(impl(p).product.attr("sizingMode"), 0);
        }

        public static char* qbVersionId(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr((string)q.doc.root.Attribute("version") ?? "1");
        }

        public static char* deviceType(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.attr("deviceType", ""));
        }

        public static char* manufacturer(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.attr("manufacturer", ""));
        }

        public static char* description(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.attr("desc") ?? q.product.attr("name", ""));
        }

        public static char* familyId(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.doc.familyId);
        }

        public static char* sizeId(CQbase* p)
        {
            Impl q = impl(p);
            return q.wstr(q.product.size == null ? "" : (string)q.product.size.Attribute("id") ?? "");
        }

        /// <summary>Does the dictionary give the product's class face based support.</summary>
        public static bool faceBasedSupport(CQbase* p)
        {
            Impl q = impl(p);
            Ddq.PartClass pc = q.ddq.partClass(partClassId(p));
            return pc != null && pc.faceBased;
        }

        #endregion

        #region named values (pipe sizes, k-factor, electrical data, ...)

        public static bool value(CQbase* p, char* name, double* v)
        {
            double d;
            if (!impl(p).product.value(new string(name), out d)) return false;
            *v = d;
            return true;
        }

        /// <summary>The text of a named value or attribute, null when the product has none.</summary>
        public static char* text(CQbase* p, char* name)
        {
            Impl q = impl(p);
            return q.wstr(q.product.text(new string(name)));
        }

        #endregion

        #region sizes and connectors

        public static int sizeCount(CQbase* p)
        {
            return impl(p).doc.sizes.Count;
        }

        public static char* sizeProductId(CQbase* p, int i)
        {
            Impl q = impl(p);
            XElement s = q.doc.sizes[i];
            return q.wstr((string)s.Attribute("productId") ?? (string)s.Attribute("id") ?? "");
        }

        /// <summary>New shape size (caller deletes), null when the product has none.</summary>
        public static CQpdSize* shapeSize(CQbase* p)
        {
            QpdProduct pr = impl(p).product;
            XElement e = pr.elem("shapeSize");
            if (e == null) return null;
            CQpdSize* s = (CQpdSize*)NativeHeap.alloc((ulong)sizeof(CQpdSize));
            s->length = (float)Num.parse((string)e.Attribute("l"));
            s->width = (float)Num.parse((string)e.Attribute("w"));
            s->height = (float)Num.parse((string)e.Attribute("h"));
            return s;
        }

        /// <summary>New duct size (caller deletes): the product's ductSize, else its first duct connector; null when none.</summary>
        public static CQpdDuctSize* ductSize(CQbase* p)
        {
            Impl q = impl(p);
            XElement e = q.product.elem("ductSize");
            CQpdDuctSize* s;
            if (e != null)
            {
                s = (CQpdDuctSize*)NativeHeap.alloc((ulong)sizeof(CQpdDuctSize));
                s->diameter = (float)Num.parse((string)e.Attribute("d"));
                s->width = (float)Num.parse((string)e.Attribute("w"));
                s->height = (float)Num.parse((string)e.Attribute("h"));
                return s;
            }
            for (int i = 0; i < q.connectorCount; i++)
            {
                CQpdConnector* c = q.connectors + i;
                if (c->typeId < 201 || c->typeId > 299) continue;
                s = (CQpdDuctSize*)NativeHeap.alloc((ulong)sizeof(CQpdDuctSize));
                s->diameter = (float)c->diameter;
                s->width = (float)c->width;
                s->height = (float)c->height;
                return s;
            }
            return null;
        }

        public static int connectorCount(CQbase* p)
        {
            return impl(p).connectorCount;
        }

        /// <summary>The i:th connector, valid until another product is selected.</summary>
        public static CQpdConnector* connector(CQbase* p, int i)
        {
            return impl(p).connectors + i;
        }

        /// <summary>The first connector of the type id, null when none.</summary>
        public static CQpdConnector* connectorOfType(CQbase* p, int typeId)
        {
            Impl q = impl(p);
            for (int i = 0; i < q.connectorCount; i++)
                if (q.connectors[i].typeId == typeId) return q.connectors + i;
            return null;
        }

        #endregion

        #region models, symbols, operating range

        /// <summary>New static geometry model (caller deletes), null when the product has none.</summary>
        public static CGmModel* gmModel(CQbase* p)
        {
            XElement gm = impl(p).product.elem("gm");
            return gm == null ? null : CGmModel.create(gm);
        }

        /// <summary>New parametric model with the size's variable values (caller deletes), null when none.</summary>
        public static Welvidor.Revit.CQmodel* qmodel(CQbase* p)
        {
            QpdProduct pr = impl(p).product;
            XElement qm = pr.elem("qmodel");
            return qm == null ? null : Welvidor.Revit.CQmodel.create(qm, pr.modelValues());
        }

        /// <summary>Overrides a variable of the parametric model for the following qmodel() calls.</summary>
        public static bool setQmodelParam(CQbase* p, char* name, double v)
        {
            QpdProduct pr = impl(p).product;
            XElement qm = pr.elem("qmodel");
            string n = new string(name);
            if (qm == null || !qm.Descendants("var").Any(e => (string)e.Attribute("name") == n)) return false;
            pr.overrideModelValue(n, v);
            return true;
        }

        /// <summary>New 2D symbol (caller deletes), null when none.</summary>
        public static CMcSymbolModel* symbol2D(CQbase* p)
        {
            XElement s = impl(p).product.elem("symbol");
            return s == null ? null : CMcSymbolModel.create(s);
        }

        /// <summary>New air-flow arrow symbol (caller deletes), null when none.</summary>
        public static CMcSymbolModel* airArrowSymbol(CQbase* p)
        {
            XElement s = impl(p).product.elem("airArrow");
            return s == null ? null : CMcSymbolModel.create(s);
        }

        /// <summary>Operating range type: 0 none, 1 circle sectors, 2 ..., 3 ... (see README).</summary>
        public static short oprType(CQbase* p)
        {
            XElement o = impl(p).product.elem("operatingRange");
            return (short)(o == null ? 0 : Num.parse((string)o.Attribute("type")));
        }

        /// <summary>New array of the operating range radii in mm (caller deletes), null when none.</summary>
        public static CFloatArray* oprRadius_mm(CQbase* p)
        {
            XElement o = impl(p).product.elem("operatingRange");
            return o == null ? null : CFloatArray.create(Num.list((string)o.Attribute("radius")));
        }

        /// <summary>New array of the operating range angles in degrees (caller deletes), null when none.</summary>
        public static CFloatArray* oprAngle_deg(CQbase* p)
        {
            XElement o = impl(p).product.elem("operatingRange");
            return o == null ? null : CFloatArray.create(Num.list((string)o.Attribute("angle")));
        }

        #endregion

        #region raw bytes of the QPD (stored on the family type)

        public static byte* qpdData(CQbase* p)
        {
            return impl(p).data;
        }

        public static int qpdSize(CQbase* p)
        {
            return impl(p).doc.bytes.Length;
        }

        #endregion

        #region dictionary (p may be null: then the dictionary beside the core)

        /// <summary>Part class id of a part class name ("FAM_DUSR" gives 201), -1 when unknown.</summary>
        public static int partClassIdOf(CQbase* p, char* name)
        {
            Ddq.PartClass pc = dictionary(p).partClass(new string(name));
            return pc == null ? -1 : pc.id;
        }

        public static char* partClassNameOf(CQbase* p, int pcId)
        {
            Ddq.PartClass pc = dictionary(p).partClass(pcId);
            return NativeHeap.get<Impl>(p) != null ? impl(p).wstr(pc?.name) : StaticText.get(pc?.name);
        }

        /// <summary>The 004 product family class that builds the part class ("CAirTerminalFamily").</summary>
        public static char* familyClassOf(CQbase* p, int pcId)
        {
            Ddq.PartClass pc = dictionary(p).partClass(pcId);
            return NativeHeap.get<Impl>(p) != null ? impl(p).wstr(pc?.familyClass) : StaticText.get(pc?.familyClass);
        }

        public static int categoryOf(CQbase* p, int pcId)
        {
            Ddq.PartClass pc = dictionary(p).partClass(pcId);
            return pc == null ? 0 : pc.category;
        }

        /// <summary>Name of the host's built-in category of an RFA category id ("OST_DuctTerminal").</summary>
        public static char* builtInCategoryOf(CQbase* p, int rfaCategory)
        {
            Ddq.Category c;
            dictionary(p).categories.TryGetValue(rfaCategory, out c);
            return NativeHeap.get<Impl>(p) != null ? impl(p).wstr(c?.builtIn) : StaticText.get(c?.builtIn);
        }

        public static int disciplineOf(CQbase* p, int pcId)
        {
            Ddq.PartClass pc = dictionary(p).partClass(pcId);
            return pc == null ? 0 : pc.discipline;
        }

        #endregion
    }
}

namespace QpdCore
{
    /// <summary>Wide strings handed out without an owner object: kept for the life of the process.</summary>
    internal static unsafe class StaticText
    {
        private static readonly Dictionary<string, IntPtr> s_texts = new Dictionary<string, IntPtr>();

        public static char* get(string s)
        {
            if (s == null) return null;
            lock (s_texts)
            {
                IntPtr p;
                if (!s_texts.TryGetValue(s, out p)) s_texts[s] = p = (IntPtr)NativeHeap.wstr(s);
                return (char*)p;
            }
        }
    }
}
