// Plain stand-in of the native product-data core: readers of the dictionary (DDQ) and of the product
// data files (QPD) in the plain XML forms that README.md describes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace QpdCore
{
    internal static class Num
    {
        public static readonly CultureInfo C = CultureInfo.InvariantCulture;

        public static bool tryParse(string s, out double v)
        {
            return double.TryParse((s ?? "").Trim(), NumberStyles.Float, C, out v);
        }

        public static double parse(string s, double def = 0.0)
        {
            double v;
            return tryParse(s, out v) ? v : def;
        }

        public static double[] list(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return new double[0];
            return s.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => parse(x)).ToArray();
        }

        /// <summary>"x,y,z;x,y,z;..." as points.</summary>
        public static List<double[]> points(string s)
        {
            List<double[]> pts = new List<double[]>();
            if (string.IsNullOrWhiteSpace(s)) return pts;
            foreach (string p in s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double[] v = list(p.Replace(' ', ','));
                pts.Add(new[] { v.Length > 0 ? v[0] : 0, v.Length > 1 ? v[1] : 0, v.Length > 2 ? v[2] : 0 });
            }
            return pts;
        }

        public static double[] vec(string s, double x = 0, double y = 0, double z = 0)
        {
            if (string.IsNullOrWhiteSpace(s)) return new[] { x, y, z };
            return points(s)[0];
        }

        public static string text(double v)
        {
            return v.ToString("R", C);
        }
    }

    /// <summary>The dictionary: disciplines, categories, part classes and properties.</summary>
    internal class Ddq
    {
        public class Discipline { public int id; public string name, desc; }
        public class Category { public int id; public string name, builtIn, desc; }
        public class PartClass
        {
            public int id, category, discipline;
            public string name, enumName, familyClass, desc;
            public bool faceBased;
            public List<int> criteria = new List<int>();
        }
        public class Property { public int id, unit; public string key, type, desc; public bool searchable; }

        public string path;
        public readonly SortedDictionary<int, Discipline> disciplines = new SortedDictionary<int, Discipline>();
        public readonly SortedDictionary<int, Category> categories = new SortedDictionary<int, Category>();
        public readonly SortedDictionary<int, PartClass> classes = new SortedDictionary<int, PartClass>();
        public readonly SortedDictionary<int, Property> properties = new SortedDictionary<int, Property>();

        private static readonly Dictionary<string, Ddq> s_cache = new Dictionary<string, Ddq>(StringComparer.OrdinalIgnoreCase);

        public static string folder
        {
            // where the assembly was loaded from (its code base), also when the runner shadow-copies it
            get { return Path.GetDirectoryName(new Uri(typeof(Ddq).Assembly.CodeBase).LocalPath); }
        }

        /// <summary>The dictionary beside the core (MagiQpd.ddq).</summary>
        public static Ddq standard
        {
            get { return load(Path.Combine(folder, "MagiQpd.ddq")); }
        }

        public static Ddq load(string path)
        {
            path = Path.GetFullPath(path);
            lock (s_cache)
            {
                Ddq d;
                if (s_cache.TryGetValue(path, out d)) return d;
                d = new Ddq();
                d.path = path;
                XElement root = XDocument.Load(path).Root;
                foreach (XElement e in root.Descendants("discipline"))
                    d.disciplines[(int)e.Attribute("id")] = new Discipline { id = (int)e.Attribute("id"), name = (string)e.Attribute("name"), desc = (string)e.Attribute("desc") };
                foreach (XElement e in root.Descendants("category"))
                    d.categories[(int)e.Attribute("id")] = new Category { id = (int)e.Attribute("id"), name = (string)e.Attribute("name"), builtIn = (string)e.Attribute("builtIn"), desc = (string)e.Attribute("desc") };
                foreach (XElement e in root.Descendants("partClass"))
                {
                    PartClass pc = new PartClass
                    {
                        id = (int)e.Attribute("id"),
                        name = (string)e.Attribute("name"),
                        enumName = (string)e.Attribute("enum"),
                        category = (int?)e.Attribute("category") ?? 0,
                        discipline = (int?)e.Attribute("discipline") ?? 0,
                        familyClass = (string)e.Attribute("familyClass"),
                        desc = (string)e.Attribute("desc"),
                        faceBased = (string)e.Attribute("faceBased") == "1",
                    };
                    pc.criteria.AddRange(Num.list((string)e.Attribute("criteria")).Select(x => (int)x));
                    d.classes[pc.id] = pc;
                }
                foreach (XElement e in root.Descendants("property"))
                    d.properties[(int)e.Attribute("id")] = new Property
                    {
                        id = (int)e.Attribute("id"),
                        key = (string)e.Attribute("key"),
                        type = (string)e.Attribute("type") ?? "text",
                        unit = (int?)e.Attribute("unit") ?? 0,
                        desc = (string)e.Attribute("desc"),
                        searchable = (string)e.Attribute("search") == "1",
                    };
                s_cache[path] = d;
                return d;
            }
        }

        public PartClass partClass(int id)
        {
            PartClass pc;
            return classes.TryGetValue(id, out pc) ? pc : null;
        }

        public PartClass partClass(string name)
        {
            return classes.Values.FirstOrDefault(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>One QPD file: a product family and its sizes, or a qpd element wrapping several files' qpd elements.</summary>
    internal class QpdDoc
    {
        public string path;
        public byte[] bytes;
        public XElement root, family;
        public List<XElement> sizes;
        /// <summary>The wrapped families (each a QpdDoc of its own); empty for a file of one family.</summary>
        public List<QpdDoc> parts = new List<QpdDoc>();

        public static QpdDoc load(string path)
        {
            return parse(File.ReadAllBytes(path), path);
        }

        public static QpdDoc parse(byte[] bytes, string path)
        {
            QpdDoc d = new QpdDoc();
            d.path = path;
            d.bytes = bytes;
            using (MemoryStream ms = new MemoryStream(bytes))
                d.root = XDocument.Load(ms).Root;
            if (d.root == null || d.root.Name.LocalName != "qpd") throw new InvalidDataException("not a QPD file: " + path);
            d.family = d.root.Element("family") ?? new XElement("family");
            d.sizes = d.root.Elements("size").ToList();
            foreach (XElement inner in d.root.Elements("qpd"))
                d.parts.Add(parse(Encoding.UTF8.GetBytes(inner.ToString()), path));
            return d;
        }

        public int partClassId
        {
            get { return (int?)root.Attribute("partClass") ?? 0; }
        }

        public string className
        {
            get { return (string)root.Attribute("class") ?? ""; }
        }

        public string familyId
        {
            get { return (string)family.Attribute("id") ?? Path.GetFileNameWithoutExtension(path ?? ""); }
        }

        /// <summary>The product of one size; null or "" gives the first size. Matched by product id, code or size id
        /// (in a wrapping file: in the first wrapped family that has it).</summary>
        public QpdProduct product(string productId)
        {
            if (parts.Count > 0) return parts.Select(f => f.product(productId)).FirstOrDefault(pr => pr != null);
            XElement size = null;
            if (!string.IsNullOrEmpty(productId))
            {
                size = sizes.FirstOrDefault(s => (string)s.Attribute("productId") == productId)
                    ?? sizes.FirstOrDefault(s => (string)s.Attribute("code") == productId)
                    ?? sizes.FirstOrDefault(s => (string)s.Attribute("id") == productId);
                if (size == null && (string)family.Attribute("productId") != productId) return null;
            }
            else
            {
                size = sizes.FirstOrDefault();
            }
            return new QpdProduct(this, size);
        }

        public QpdProduct sizeProduct(string sizeId)
        {
            XElement size = sizes.FirstOrDefault(s => (string)s.Attribute("id") == sizeId);
            return size == null ? null : new QpdProduct(this, size);
        }
    }

    /// <summary>A family with one of its sizes: what the size says wins over what the family says.</summary>
    internal class QpdProduct
    {
        public readonly QpdDoc doc;
        public readonly XElement size;
        private readonly Dictionary<string, double> m_overrides = new Dictionary<string, double>();

        public QpdProduct(QpdDoc doc, XElement size)
        {
            this.doc = doc;
            this.size = size;
        }

        public XElement family { get { return doc.family; } }

        public string attr(string name)
        {
            string v = size != null ? (string)size.Attribute(name) : null;
            return v ?? (string)family.Attribute(name);
        }

        public string attr(string name, string def)
        {
            return attr(name) ?? def;
        }

        public double num(string name, double def = 0.0)
        {
            double v;
            return value(name, out v) ? v : def;
        }

        /// <summary>A child element of the size, else of the family.</summary>
        public XElement elem(string name)
        {
            XElement e = size != null ? size.Element(name) : null;
            return e ?? family.Element(name) ?? doc.root.Element(name);
        }

        public List<XElement> elems(string name)
        {
            List<XElement> l = size != null ? size.Elements(name).ToList() : new List<XElement>();
            if (l.Count == 0) l = family.Elements(name).ToList();
            return l;
        }

        /// <summary>A named value: an attribute or a &lt;value name="" v=""/&gt; of the size or of the family.</summary>
        public bool value(string name, out double v)
        {
            string s = text(name);
            return Num.tryParse(s, out v);
        }

        public string text(string name)
        {
            foreach (XElement holder in new[] { size, family })
            {
                if (holder == null) continue;
                XElement ve = holder.Elements("value").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (ve != null) return (string)ve.Attribute("v") ?? ve.Value;
                string a = (string)holder.Attribute(name);
                if (a != null) return a;
            }
            return null;
        }

        /// <summary>Variables of the parametric model: family defaults, the size's &lt;var&gt; values, then overrides.</summary>
        public Dictionary<string, double> modelValues()
        {
            Dictionary<string, double> vals = new Dictionary<string, double>();
            if (size != null)
                foreach (XElement v in size.Elements("var"))
                    vals[(string)v.Attribute("name")] = Num.parse((string)v.Attribute("value"));
            foreach (KeyValuePair<string, double> kv in m_overrides) vals[kv.Key] = kv.Value;
            return vals;
        }

        public void overrideModelValue(string name, double v)
        {
            m_overrides[name] = v;
        }
    }
}
