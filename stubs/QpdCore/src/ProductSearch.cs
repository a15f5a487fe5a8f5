// Plain stand-in of the native product-data core: the product search of TorviLix over the catalogue
// (a folder of QPD files, see README.md): a tree of nodes (root, disciplines, part classes,
// manufacturers, groups, families, sizes), filters by part class and by property, and the properties
// of a node. Node lists are left in the search object and read with resultId/resultCode/resultDesc.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QpdCore;
using UnmanagedLib;
using Welvidor.RevitCommonUtils;

namespace QpdCore
{
    /// <summary>The QPD files of the catalogue folder.</summary>
    internal class Catalogue
    {
        public class Family
        {
            public QpdDoc doc;
            public int pc;
            public string manufacturer, group, id;
            public QpdProduct product { get { return new QpdProduct(doc, null); } }
        }

        public string folder;
        public List<Family> families = new List<Family>();
        internal static readonly Dictionary<string, Catalogue> s_cache = new Dictionary<string, Catalogue>();

        /// <summary>QPD_CATALOGUE, else the QpdCatalogue folder beside the core.</summary>
        public static string defaultFolder
        {
            get
            {
                string f = Environment.GetEnvironmentVariable("QPD_CATALOGUE");
                return string.IsNullOrEmpty(f) ? Path.Combine(Ddq.folder, "QpdCatalogue") : f;
            }
        }

        public static Catalogue load(string folder, bool reread)
        {
            lock (s_cache)
            {
                Catalogue c;
                if (!reread && s_cache.TryGetValue(folder, out c)) return c;
                c = new Catalogue { folder = folder };
                foreach (string f in Directory.GetFiles(folder, "*.qpd").OrderBy(x => x, StringComparer.Ordinal))
                {
                    QpdDoc d = QpdDoc.load(f);
                    int pc = d.partClassId != 0 ? d.partClassId : (Ddq.standard.partClass(d.className)?.id ?? 0);
                    c.families.Add(new Family
                    {
                        doc = d,
                        pc = pc,
                        manufacturer = (string)d.family.Attribute("manufacturer") ?? "",
                        group = (string)d.family.Attribute("group") ?? "",
                        id = d.familyId,
                    });
                }
                s_cache[folder] = c;
                return c;
            }
        }
    }

    internal class SearchNode
    {
        public string id, code, desc;
    }

    internal class CriteriaImpl : NativeObject
    {
        public SortedSet<int> pcs = new SortedSet<int>();
        public SortedDictionary<int, double[]> ranges = new SortedDictionary<int, double[]>();
        public SortedDictionary<int, string> texts = new SortedDictionary<int, string>();

        public void clear()
        {
            pcs.Clear();
            ranges.Clear();
            texts.Clear();
        }
    }

    internal unsafe class SearchImpl : NativeObject
    {
        public CQpdProductSearch.dataSourceId source;
        public short lng = 1512, qmdMaxVer;
        public CQpdSearchCriteria* criteria;
        public List<SearchNode> results = new List<SearchNode>();
        public short error;
        public string errorText = "";
        public CPropertyValue* props;
        public bool reread;

        public Ddq ddq { get { return Ddq.standard; } }

        public CriteriaImpl filter { get { return NativeHeap.get<CriteriaImpl>(criteria); } }

        public Catalogue catalogue()
        {
            Catalogue c = Catalogue.load(Catalogue.defaultFolder, reread);
            reread = false;
            return c;
        }

        public bool fail(short code, string text)
        {
            error = code;
            errorText = text;
            return false;
        }

        public static string[] fields(string id)
        {
            string[] f = (id ?? "").Split(';');
            if (f.Length < 6) Array.Resize(ref f, 6);
            for (int i = 0; i < f.Length; i++) f[i] = f[i] ?? "";
            return f;
        }

        public Catalogue.Family family(string[] f)
        {
            int pc = (int)Num.parse(f[2]);
            return catalogue().families.FirstOrDefault(x => x.pc == pc && x.id == f[4]);
        }

        /// <summary>The product of a family (F) or size (S) node, null for other nodes.</summary>
        public QpdProduct product(string id)
        {
            string[] f = fields(id);
            Catalogue.Family fam = (f[0] == "F" || f[0] == "S") ? family(f) : null;
            if (fam == null) return null;
            return f[0] == "S" ? fam.doc.sizeProduct(f[5]) : fam.product;
        }

        public SearchNode node(string kind, string manuf, int pc, string group, string fam, string size, string code, string desc)
        {
            string id;
            switch (kind)
            {
                case "L": id = "L;;" + pc; break;
                case "C": id = "C;;" + pc; break;
                case "D": id = "D;" + manuf + ";" + pc; break;
                case "G": id = "G;" + manuf + ";" + pc + ";" + group; break;
                case "F": id = "F;" + manuf + ";" + pc + ";" + (group == "" ? "0" : group) + ";" + fam; break;
                default: id = "S;" + manuf + ";" + pc + ";" + (group == "" ? "0" : group) + ";" + fam + ";" + size; break;
            }
            return new SearchNode { id = id, code = code ?? "", desc = desc ?? "" };
        }

        public SearchNode familyNode(Catalogue.Family f)
        {
            QpdProduct pr = f.product;
            return node("F", f.manufacturer, f.pc, f.group, f.id, null, pr.attr("code") ?? f.id, pr.attr("desc") ?? pr.attr("name") ?? f.id);
        }

        public List<SearchNode> sizeNodes(Catalogue.Family f)
        {
            List<SearchNode> l = new List<SearchNode>();
            foreach (XElement s in f.doc.sizes)
            {
                string sid = (string)s.Attribute("id");
                l.Add(node("S", f.manufacturer, f.pc, f.group, f.id, sid, (string)s.Attribute("code") ?? (string)s.Attribute("productId") ?? sid, (string)s.Attribute("desc") ?? sid));
            }
            return l;
        }

        public IEnumerable<Catalogue.Family> inClass(int pc)
        {
            return catalogue().families.Where(x => x.pc == pc);
        }

        /// <summary>The value of a dictionary property for a product (family or size): computed keys first.</summary>
        public string propertyText(Ddq.Property prop, QpdProduct pr, out double number)
        {
            number = 0;
            string t;
            switch (prop.key)
            {
                case "partClass":
                    number = pr.doc.partClassId;
                    Ddq.PartClass pc = ddq.partClass(pr.doc.partClassId);
                    return pc == null ? "" : pc.desc;
                case "sizeId":
                    return pr.size == null ? null : (string)pr.size.Attribute("id");
                case "connectionSize":
                    float w, h;
                    if (!connectionSize(pr, out w, out h)) return null;
                    number = w;
                    return h > 0 ? w + " x " + h : "Ø" + w;
                default:
                    t = pr.text(prop.key);
                    if (t != null) Num.tryParse(t, out number);
                    return t;
            }
        }

        public bool connectionSize(QpdProduct pr, out float w, out float h)
        {
            w = h = 0;
            XElement d = pr.elem("ductSize");
            XElement c = pr.elems("connector").FirstOrDefault();
            XElement e = d ?? c;
            if (e == null) return false;
            double dia = Num.parse((string)e.Attribute("d"));
            w = (float)(dia > 0 ? dia : Num.parse((string)e.Attribute("w")));
            h = (float)(dia > 0 ? 0 : Num.parse((string)e.Attribute("h")));
            return w > 0;
        }

        /// <summary>Does a family meet the filters (a range or text filter is met by the family or one of its sizes).</summary>
        public bool matches(Catalogue.Family f)
        {
            CriteriaImpl c = filter;
            if (c.pcs.Count > 0 && !c.pcs.Contains(f.pc)) return false;
            List<QpdProduct> prods = new List<QpdProduct> { f.product };
            prods.AddRange(f.doc.sizes.Select(s => new QpdProduct(f.doc, s)));
            foreach (KeyValuePair<int, double[]> r in c.ranges)
            {
                Ddq.Property prop;
                if (!ddq.properties.TryGetValue(r.Key, out prop)) return false;
                bool ok = false;
                foreach (QpdProduct pr in prods)
                {
                    double v;
                    if (propertyText(prop, pr, out v) != null && v >= r.Value[0] && v <= r.Value[1]) ok = true;
                }
                if (!ok) return false;
            }
            foreach (KeyValuePair<int, string> t in c.texts)
            {
                Ddq.Property prop;
                if (!ddq.properties.TryGetValue(t.Key, out prop)) return false;
                bool ok = false;
                foreach (QpdProduct pr in prods)
                {
                    double v;
                    string s = propertyText(prop, pr, out v);
                    if (s != null && s.IndexOf(t.Value, StringComparison.OrdinalIgnoreCase) >= 0) ok = true;
                }
                if (!ok) return false;
            }
            return true;
        }

        protected override void end()
        {
            if (criteria != null) NativeHeap.free(criteria);
            criteria = null;
        }
    }
}

/// <summary>One property of a node, as CPropertyItem reads it.</summary>
public unsafe struct CPropertyValue
{
    public int m_id;
    public int m_iValue;
    public double m_rValue;
    public char* m_desc;
    public char* m_txtValue;

    public static int id(CPropertyValue* v) { return v->m_id; }
    public static int iValue(CPropertyValue* v) { return v->m_iValue; }
    public static double rValue(CPropertyValue* v) { return v->m_rValue; }
    public static char* desc(CPropertyValue* v) { return v->m_desc; }
    public static char* txtValue(CPropertyValue* v) { return v->m_txtValue; }
}

/// <summary>The filters of a search: part classes, value ranges and texts by dictionary property id.</summary>
public unsafe struct CQpdSearchCriteria
{
    private int m_reserved;

    private static CriteriaImpl c(CQpdSearchCriteria* p)
    {
        return NativeHeap.get<CriteriaImpl>(p);
    }

    public static void clearFilter(CQpdSearchCriteria* p)
    {
        c(p).clear();
    }

    public static void checkPc(CQpdSearchCriteria* p, short pcId)
    {
        c(p).pcs.Add(pcId);
    }

    public static void setRange(CQpdSearchCriteria* p, int criteriaId, double min, double max)
    {
        c(p).ranges[criteriaId] = new[] { min, max };
    }

    public static void setText(CQpdSearchCriteria* p, int criteriaId, char* text)
    {
        c(p).texts[criteriaId] = new string(text);
    }

    public static void removeCriteria(CQpdSearchCriteria* p, int criteriaId)
    {
        c(p).ranges.Remove(criteriaId);
        c(p).texts.Remove(criteriaId);
    }
}

public static class CQpdDataTable
{
    /// <summary>Discipline id of a part class (dictionary), 0 when unknown.</summary>
    public static short disciplineOfPartClass(CQpd.partClassId pcId)
    {
        Ddq.PartClass pc = Ddq.standard.partClass((int)pcId);
        return (short)(pc == null ? 0 : pc.discipline);
    }
}

public unsafe partial struct CQpdProductSearch
{
    private int m_reserved;

    /// <summary>The stand-in has one catalogue: every source reads it.</summary>
    public enum dataSourceId : short
    {
        standardDb = 0,
        userDb = 1,
        partDataValidation = 2,
    }

    private static SearchImpl s(CQpdProductSearch* p)
    {
        return NativeHeap.get<SearchImpl>(p);
    }

    public static CQpdProductSearch* init(CQpdProductSearch* p)
    {
        SearchImpl si = new SearchImpl();
        si.criteria = (CQpdSearchCriteria*)NativeHeap.alloc((ulong)sizeof(CQpdSearchCriteria));
        NativeHeap.attach(si.criteria, new CriteriaImpl());
        NativeHeap.attach(p, si);
        return p;
    }

    public static void end(CQpdProductSearch* p)
    {
        NativeHeap.release(p);
    }

    public static void setDataSource(CQpdProductSearch* p, dataSourceId src)
    {
        s(p).source = src;
    }

    /// <summary>Reads the catalogue again at the next query.</summary>
    public static void resetUserDb(CQpdProductSearch* p)
    {
        s(p).reread = true;
    }

    public static void setDescriptionLng(CQpdProductSearch* p, short lngId)
    {
        s(p).lng = lngId;
    }

    public static short descriptionLngId(CQpdProductSearch* p)
    {
        return s(p).lng;
    }

    public static void setQmodelMaxVersionId(CQpdProductSearch* p, short ver)
    {
        s(p).qmdMaxVer = ver;
    }

    public static short qmodelMaxVersionId(CQpdProductSearch* p)
    {
        return s(p).qmdMaxVer;
    }

    public static CQpdSearchCriteria* filterForPc(CQpdProductSearch* p)
    {
        return s(p).criteria;
    }

    /// <summary>Can the criteria (a dictionary property id) filter the part class.</summary>
    public static bool isFilterAvailableForClass(int criteriaId, short pcId)
    {
        Ddq.PartClass pc = Ddq.standard.partClass(pcId);
        return pc != null && pc.criteria.Contains(criteriaId);
    }

    public static void resetFilters(CQpdProductSearch* p)
    {
        NativeHeap.get<CriteriaImpl>(s(p).criteria).clear();
    }

    public static void resetLastError(CQpdProductSearch* p)
    {
        s(p).error = 0;
        s(p).errorText = "";
    }

    /// <summary>0 none, 1 catalogue not readable, 2 unknown node, 3 bad filter text.</summary>
    public static short lastError(CQpdProductSearch* p)
    {
        return s(p).error;
    }

    public static char* lastErrorText(CQpdProductSearch* p)
    {
        return s(p).wstr(s(p).errorText);
    }

    #region node lists (results)

    public static int resultCount(CQpdProductSearch* p) { return s(p).results.Count; }
    public static char* resultId(CQpdProductSearch* p, int i) { return s(p).wstr(s(p).results[i].id); }
    public static char* resultCode(CQpdProductSearch* p, int i) { return s(p).wstr(s(p).results[i].code); }
    public static char* resultDesc(CQpdProductSearch* p, int i) { return s(p).wstr(s(p).results[i].desc); }

    private static short run(CQpdProductSearch* p, Func<SearchImpl, List<SearchNode>> query)
    {
        SearchImpl si = s(p);
        si.results.Clear();
        try
        {
            List<SearchNode> l = query(si);
            if (l == null) return -1;
            si.results = l;
            return (short)l.Count;
        }
        catch (Exception ex)
        {
            si.fail(1, ex.Message);
            return -1;
        }
    }

    /// <summary>The nodes under a node ("R" for the root); -1 for an unknown node.</summary>
    public static short subNodesOf(CQpdProductSearch* p, char* nodeId)
    {
        string id = new string(nodeId);
        return run(p, si =>
        {
            string[] f = SearchImpl.fields(id);
            int pc = (int)Num.parse(f[2]);
            List<Catalogue.Family> fams = si.catalogue().families;
            switch (f[0])
            {
                case "R":
                    return si.ddq.disciplines.Values.Where(d => si.ddq.classes.Values.Any(c => c.discipline == d.id))
                        .Select(d => si.node("L", null, d.id, null, null, null, d.name, d.desc)).ToList();
                case "L":
                    return si.ddq.classes.Values.Where(c => c.discipline == pc)
                        .Select(c => si.node("C", null, c.id, null, null, null, c.name, c.desc)).ToList();
                case "C":
                    return si.inClass(pc).Select(x => x.manufacturer).Distinct()
                        .Select(m => si.node("D", m, pc, null, null, null, m, m)).ToList();
                case "D":
                    {
                        List<Catalogue.Family> mf = si.inClass(pc).Where(x => x.manufacturer == f[1]).ToList();
                        List<SearchNode> l = mf.Where(x => x.group != "").Select(x => x.group).Distinct()
                            .Select(g => si.node("G", f[1], pc, g, null, null, g, g)).ToList();
                        l.AddRange(mf.Where(x => x.group == "").Select(si.familyNode));
                        return l;
                    }
                case "G":
                    return si.inClass(pc).Where(x => x.manufacturer == f[1] && x.group == f[3]).Select(si.familyNode).ToList();
                case "F":
                    {
                        Catalogue.Family fam = si.family(f);
                        if (fam == null) { si.fail(2, "unknown node " + id); return null; }
                        return si.sizeNodes(fam);
                    }
                case "S":
                    return si.family(f) == null ? null : new List<SearchNode>();
            }
            si.fail(2, "unknown node " + id);
            return null;
        });
    }

    /// <summary>The owner of a node as result 0: 1 when it has one, 0 for the root, -1 for an unknown node.</summary>
    public static short ownerOf(CQpdProductSearch* p, char* nodeId)
    {
        string id = new string(nodeId);
        return run(p, si =>
        {
            string[] f = SearchImpl.fields(id);
            int pc = (int)Num.parse(f[2]);
            Ddq.PartClass cls = si.ddq.partClass(pc);
            switch (f[0])
            {
                case "R": return new List<SearchNode>();
                case "L": return new List<SearchNode> { new SearchNode { id = "R", code = "", desc = "" } };
                case "C":
                    {
                        Ddq.Discipline d;
                        si.ddq.disciplines.TryGetValue(cls == null ? 0 : cls.discipline, out d);
                        return new List<SearchNode> { si.node("L", null, cls == null ? 0 : cls.discipline, null, null, null, d?.name, d?.desc) };
                    }
                case "D": return new List<SearchNode> { si.node("C", null, pc, null, null, null, cls?.name, cls?.desc) };
                case "G": return new List<SearchNode> { si.node("D", f[1], pc, null, null, null, f[1], f[1]) };
                case "F":
                case "S":
                    {
                        Catalogue.Family fam = si.family(f);
                        if (fam == null) break;
                        if (f[0] == "S") return new List<SearchNode> { si.familyNode(fam) };
                        if (fam.group != "") return new List<SearchNode> { si.node("G", fam.manufacturer, pc, fam.group, null, null, fam.group, fam.group) };
                        return new List<SearchNode> { si.node("D", fam.manufacturer, pc, null, null, null, fam.manufacturer, fam.manufacturer) };
                    }
            }
            si.fail(2, "unknown node " + id);
            return null;
        });
    }

    public static short disciplineNodes(CQpdProductSearch* p)
    {
        char* r = stackalloc char[2];
        r[0] = 'R';
        r[1] = '\0';
        return subNodesOf(p, r);
    }

    /// <summary>Manufacturer (database) nodes of the filtered part classes (all classes without a filter).</summary>
    public static short manufacturerNodes(CQpdProductSearch* p)
    {
        return run(p, si =>
        {
            CriteriaImpl c = si.filter;
            return si.catalogue().families.Where(x => c.pcs.Count == 0 || c.pcs.Contains(x.pc))
                .Select(x => new { x.manufacturer, x.pc }).Distinct()
                .Select(x => si.node("D", x.manufacturer, x.pc, null, null, null, x.manufacturer, x.manufacturer)).ToList();
        });
    }

    /// <summary>The families that meet the filters: the count of all of them, the first max as results; -1 on error.</summary>
    public static int familiesInCriterias(CQpdProductSearch* p, int max)
    {
        SearchImpl si = s(p);
        si.results.Clear();
        try
        {
            List<Catalogue.Family> all = si.catalogue().families.Where(si.matches).ToList();
            si.results = all.Take(Math.Max(max, 0)).Select(si.familyNode).ToList();
            return all.Count;
        }
        catch (Exception ex)
        {
            si.fail(1, ex.Message);
            return -1;
        }
    }

    #endregion

    #region a node's product

    /// <summary>Connection size of a size (or family) node in mm; height 0 for round.</summary>
    public static bool connectionSizeOf(CQpdProductSearch* p, char* nodeId, float* width, float* height)
    {
        SearchImpl si = s(p);
        QpdProduct pr = si.product(new string(nodeId));
        float w, h;
        if (pr == null || !si.connectionSize(pr, out w, out h)) return false;
        *width = w;
        *height = h;
        return true;
    }

    /// <summary>Path of the QPD file of a family or size node, null for other nodes.</summary>
    public static char* productFileOf(CQpdProductSearch* p, char* nodeId)
    {
        SearchImpl si = s(p);
        QpdProduct pr = si.product(new string(nodeId));
        return pr == null ? null : si.wstr(pr.doc.path);
    }

    /// <summary>Product id of a size node (of the first size for a family node), null for other nodes.</summary>
    public static char* productIdOf(CQpdProductSearch* p, char* nodeId)
    {
        SearchImpl si = s(p);
        QpdProduct pr = si.product(new string(nodeId));
        if (pr == null) return null;
        if (pr.size == null) pr = pr.doc.product(null);
        return si.wstr(pr.attr("productId") ?? "");
    }

    /// <summary>New static geometry model of a family or size node for a preview (caller deletes), null when none.</summary>
    public static CGmModel* geometryOf(CQpdProductSearch* p, char* nodeId)
    {
        QpdProduct pr = s(p).product(new string(nodeId));
        if (pr == null) return null;
        if (pr.size == null) pr = pr.doc.product(null);
        XElement gm = pr.elem("gm");
        return gm == null ? null : CGmModel.create(gm);
    }

    /// <summary>
    /// The properties of a node (read with property(p, i)); with search, the properties its class can be
    /// filtered by, each with its unit (iValue unit id, txtValue unit label). -1 for an unknown node.
    /// </summary>
    public static int propertiesOf(CQpdProductSearch* p, char* nodeId, bool search)
    {
        SearchImpl si = s(p);
        string id = new string(nodeId);
        string[] f = SearchImpl.fields(id);
        QpdProduct pr = si.product(id);
        int pc = (int)Num.parse(f[2]);
        Ddq.PartClass cls = si.ddq.partClass(pc);
        if ((f[0] == "F" || f[0] == "S") && pr == null || cls == null && f[0] != "R" && f[0] != "L")
        {
            si.fail(2, "unknown node " + id);
            return -1;
        }
        List<Tuple<Ddq.Property, string, double>> vals = new List<Tuple<Ddq.Property, string, double>>();
        foreach (Ddq.Property prop in si.ddq.properties.Values)
        {
            if (search)
            {
                if (prop.searchable && cls != null && cls.criteria.Contains(prop.id))
                    vals.Add(Tuple.Create(prop, new string(qpdUnit.label((qpdUnit.unitId)prop.unit)), (double)prop.unit));
                continue;
            }
            if (pr == null)
            {
                if (prop.key == "partClass" && cls != null) vals.Add(Tuple.Create(prop, cls.desc, (double)cls.id));
                continue;
            }
            double v;
            string t = si.propertyText(prop, pr, out v);
            if (t != null) vals.Add(Tuple.Create(prop, t, v));
        }
        if (si.props != null) si.disown(si.props);
        si.props = vals.Count == 0 ? null : (CPropertyValue*)si.ownNew((ulong)(sizeof(CPropertyValue) * vals.Count), null);
        for (int i = 0; i < vals.Count; i++)
        {
            CPropertyValue* pv = si.props + i;
            pv->m_id = vals[i].Item1.id;
            pv->m_rValue = vals[i].Item3;
            pv->m_iValue = (int)Math.Round(vals[i].Item3);
            pv->m_desc = si.wstr(vals[i].Item1.desc ?? "");
            string unit = search || vals[i].Item1.unit == 0 ? "" : " " + new string(qpdUnit.label((qpdUnit.unitId)vals[i].Item1.unit));
            pv->m_txtValue = si.wstr(vals[i].Item2 + (vals[i].Item1.type == "text" ? "" : unit));
        }
        return vals.Count;
    }

    /// <summary>The i:th property of the last propertiesOf.</summary>
    public static CPropertyValue* property(CQpdProductSearch* p, int i)
    {
        return s(p).props + i;
    }

    #endregion

    #region filters as text ("pc=201,202|r12=100:500|t1=Velko")

    public static char* filtersAsText(CQpdProductSearch* p)
    {
        SearchImpl si = s(p);
        CriteriaImpl c = si.filter;
        List<string> parts = new List<string>();
        if (c.pcs.Count > 0) parts.Add("pc=" + string.Join(",", c.pcs));
        foreach (KeyValuePair<int, double[]> r in c.ranges) parts.Add("r" + r.Key + "=" + Num.text(r.Value[0]) + ":" + Num.text(r.Value[1]));
        foreach (KeyValuePair<int, string> t in c.texts) parts.Add("t" + t.Key + "=" + t.Value);
        return si.wstr(string.Join("|", parts));
    }

    public static bool setFiltersFromText(CQpdProductSearch* p, char* text)
    {
        SearchImpl si = s(p);
        CriteriaImpl c = si.filter;
        CriteriaImpl n = new CriteriaImpl();
        foreach (string part in new string(text).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = part.IndexOf('=');
            if (eq < 1) return si.fail(3, "bad filter " + part);
            string key = part.Substring(0, eq), val = part.Substring(eq + 1);
            double id;
            if (key == "pc") foreach (double v in Num.list(val)) n.pcs.Add((int)v);
            else if (key[0] == 'r' && Num.tryParse(key.Substring(1), out id) && val.Contains(":"))
                n.ranges[(int)id] = new[] { Num.parse(val.Split(':')[0]), Num.parse(val.Split(':')[1]) };
            else if (key[0] == 't' && Num.tryParse(key.Substring(1), out id)) n.texts[(int)id] = val;
            else return si.fail(3, "bad filter " + part);
        }
        c.clear();
        foreach (int pc in n.pcs) c.pcs.Add(pc);
        foreach (KeyValuePair<int, double[]> r in n.ranges) c.ranges[r.Key] = r.Value;
        foreach (KeyValuePair<int, string> t in n.texts) c.texts[t.Key] = t.Value;
        return true;
    }

    #endregion
}
