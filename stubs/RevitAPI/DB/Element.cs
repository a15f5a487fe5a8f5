// Plain stand-in of the host API (see README.md, Stand-ins): elements, categories and parameters held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
	public partial class ElementId : IComparable<ElementId>
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1);
		public ElementId(int id) { IntegerValue = id; }
		public ElementId(BuiltInCategory cat) { IntegerValue = (int)cat; }
		public ElementId(BuiltInParameter p) { IntegerValue = (int)p; }
		public int IntegerValue { get; }
		public override bool Equals(object o) => o is ElementId e && e.IntegerValue == IntegerValue;
		public override int GetHashCode() => IntegerValue;
		public int CompareTo(ElementId o) => IntegerValue.CompareTo(o.IntegerValue);
		public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
		public static bool operator !=(ElementId a, ElementId b) => !(a == b);
		public override string ToString() => IntegerValue.ToString();
	}

	public partial class Element : IDisposable
	{
		internal readonly Dictionary<string, Parameter> m_params = new Dictionary<string, Parameter>();
		internal readonly Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();
		private string m_name = "";

		protected Element() { }
		internal Element(Document doc) { Document = doc; }

		public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
		public Document Document { get; internal set; }
		public string UniqueId => "uid-" + Id.IntegerValue;
		public virtual string Name { get => m_name; set { m_name = value; } }
		public Category Category { get; internal set; }
		public bool IsValidObject => Document != null && Document.m_elements.ContainsKey(Id.IntegerValue);
		public virtual Location Location { get; internal set; }
		public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
		public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
		internal ElementId m_typeId = ElementId.InvalidElementId;
		public ElementId GetTypeId() => m_typeId;
		public virtual void ChangeTypeId(ElementId typeId) { m_typeId = typeId; }

		public ParameterSet Parameters { get { ParameterSet s = new ParameterSet(); foreach (Parameter p in m_params.Values) s.Insert(p); return s; } }
		public virtual Parameter get_Parameter(BuiltInParameter id)
		{
			if (id == BuiltInParameter.ELEM_FAMILY_PARAM || id == BuiltInParameter.ELEM_TYPE_PARAM)
				return Parameter.Computed(this, id, () => m_typeId);
			if (id == BuiltInParameter.ALL_MODEL_TYPE_NAME || id == BuiltInParameter.SYMBOL_NAME_PARAM) return Parameter.Computed(this, id, () => Name);
			m_params.TryGetValue(Parameter.Key(id), out Parameter p);
			return p;
		}
		public Parameter get_Parameter(Guid guid) => m_params.Values.FirstOrDefault(p => p.IsShared && p.GUID == guid);
		public Parameter get_Parameter(Definition def) => def == null ? null : m_params.Values.FirstOrDefault(p => p.Definition == def || p.Definition.Name == def.Name);
		public virtual Parameter LookupParameter(string name)
		{
			if (m_params.TryGetValue(name, out Parameter p)) return p;
			return m_params.Values.FirstOrDefault(x => x.Definition.Name == name);
		}

		public IList<Parameter> GetParameters(string name) => m_params.Values.Where(x => x.Definition.Name == name).ToList();

		/// <summary>Adds (or returns) a parameter of this element; used by the stand-in itself.</summary>
		public Parameter AddParameter(BuiltInParameter id, StorageType type) => addParam(Parameter.Key(id), new Parameter(this, id, type));
		public Parameter AddParameter(string name, StorageType type) => addParam(name, new Parameter(this, name, type));
		internal Parameter addParam(string key, Parameter p)
		{
			if (m_params.TryGetValue(key, out Parameter old)) return old;
			m_params[key] = p;
			return p;
		}
		internal void removeParam(string name)
		{
			foreach (string k in m_params.Where(kv => kv.Value.Definition.Name == name).Select(kv => kv.Key).ToList()) m_params.Remove(k);
		}

		public Entity GetEntity(Schema schema) => m_entities.TryGetValue(schema.GUID, out Entity e) ? new Entity(e) : new Entity();
		public void SetEntity(Entity entity)
		{
			if (!entity.IsValid()) throw new Autodesk.Revit.Exceptions.ArgumentException("The entity is not valid.");
			Document?.checkModifiable();
			m_entities[entity.Schema.GUID] = new Entity(entity);
		}
		public bool DeleteEntity(Schema schema) => m_entities.Remove(schema.GUID);

		public virtual GeometryElement get_Geometry(Options options) => new GeometryElement();
		public void Dispose() { }
	}

	public partial class ElementType : Element
	{
		protected ElementType() { }
		internal ElementType(Document doc) : base(doc) { }
		public string FamilyName { get; internal set; } = "";
		public virtual ElementType Duplicate(string name)
		{
			ElementType t = (ElementType)MemberwiseClone();
			t.Id = ElementId.InvalidElementId;
			t.copyParamsFrom(this);
			t.Name = name;
			Document.addElement(t);
			return t;
		}
	}

	public partial class Element
	{
		internal void copyParamsFrom(Element src)
		{
			// A fresh parameter table with the source's values, so the copy has its own.
			Dictionary<string, Parameter> copy = src.m_params.ToDictionary(kv => kv.Key, kv => kv.Value.cloneFor(this));
			typeof(Element).GetField("m_params", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(this, copy);
		}
	}

	public partial class GeometryElement : IEnumerable<GeometryObject>
	{
		internal readonly List<GeometryObject> m_items = new List<GeometryObject>();
		public IEnumerator<GeometryObject> GetEnumerator() => m_items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class Options
	{
		public bool ComputeReferences { get; set; }
		public bool IncludeNonVisibleObjects { get; set; }
		public View View { get; set; }
	}

	public abstract partial class Location { }

	public partial class LocationPoint : Location
	{
		public LocationPoint(XYZ p) { Point = p; }
		public XYZ Point { get; set; }
		public double Rotation { get; internal set; }
	}

	public partial class LocationCurve : Location
	{
		public LocationCurve(Curve c) { Curve = c; }
		public Curve Curve { get; set; }
	}

	public partial class Category
	{
		internal Category(BuiltInCategory bic, string name, CategoryType type = CategoryType.Model)
		{
			Id = new ElementId(bic); Name = name; CategoryType = type;
		}
		internal Category(int id, string name, Category parent) { Id = new ElementId(id); Name = name; Parent = parent; CategoryType = parent.CategoryType; }
		public ElementId Id { get; }
		public string Name { get; set; }
		public Category Parent { get; }
		public CategoryType CategoryType { get; }
		public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
		public static Category GetCategory(Document doc, BuiltInCategory bic) => doc.Settings.Categories.get_Item(bic);
		public static Category GetCategory(Document doc, ElementId id) => doc.Settings.Categories.byId(id);
		public override bool Equals(object o) => o is Category c && c.Id == Id;
		public override int GetHashCode() => Id.GetHashCode();
		public override string ToString() => Name;
	}

	public partial class CategoryNameMap : IEnumerable
	{
		internal readonly Dictionary<string, Category> m_items = new Dictionary<string, Category>();
		public bool Contains(string name) => m_items.ContainsKey(name);
		public Category get_Item(string name) => m_items.TryGetValue(name, out Category c) ? c : null;
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public IEnumerator GetEnumerator() => m_items.Values.GetEnumerator();
	}

	public partial class Categories : CategoryNameMap
	{
		private readonly Document m_doc;
		private int m_nextSub = 1;
		internal Categories(Document doc)
		{
			m_doc = doc;
			foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
			{
				if (bic == BuiltInCategory.INVALID) continue;
				string name = CategoryNames.nameOf(bic);
				if (!m_items.ContainsKey(name)) m_items[name] = new Category(bic, name, CategoryNames.typeOf(bic));
			}
		}
		public Category get_Item(BuiltInCategory bic) => m_items.Values.FirstOrDefault(c => c.Id.IntegerValue == (int)bic);
		internal Category byId(ElementId id) => m_items.Values.FirstOrDefault(c => c.Id == id) ?? m_items.Values.SelectMany(c => c.SubCategories.m_items.Values).FirstOrDefault(c => c.Id == id);
		public Category NewSubcategory(Category parent, string name)
		{
			if (parent.SubCategories.Contains(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The subcategory name is already in use.");
			Category c = new Category(-100 - (m_nextSub++), name, parent);
			parent.SubCategories.m_items[name] = c;
			return c;
		}
	}

	internal static class CategoryNames
	{
		// "OST_DuctCurves" -> "Duct Curves"
		internal static string nameOf(BuiltInCategory bic)
		{
			string s = bic.ToString().Substring(4);
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1])) sb.Append(' ');
				sb.Append(s[i]);
			}
			return sb.ToString();
		}
		internal static CategoryType typeOf(BuiltInCategory bic)
		{
			string s = bic.ToString();
			return s.Contains("Annotation") || s.Contains("Tags") || s.Contains("Dimensions") || s.Contains("TextNotes") ? CategoryType.Annotation : CategoryType.Model;
		}
	}

	public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }

	public partial class ElementSet : IEnumerable
	{
		internal readonly List<Element> m_items = new List<Element>();
		public void Insert(Element e) { if (!m_items.Contains(e)) m_items.Add(e); }
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}
}
