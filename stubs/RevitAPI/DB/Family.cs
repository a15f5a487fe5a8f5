// Plain stand-in of the host API (see README.md, Stand-ins): families, their types and instances, and the family manager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Family : Element
	{
		internal Family(Document doc) : base(doc) { }
		/// <summary>The family document this family was loaded from (kept so EditFamily can give it back).</summary>
		internal Document m_source;
		public Category FamilyCategory { get => Category; set => Category = value; }
		public FamilyPlacementType FamilyPlacementType { get; internal set; } = FamilyPlacementType.OneLevelBased;
		public ISet<ElementId> GetFamilySymbolIds() => new SortedSet<ElementId>(Document.elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
	}

	public partial class FamilySymbolSet : IEnumerable
	{
		internal readonly List<FamilySymbol> m_items = new List<FamilySymbol>();
		public void Insert(FamilySymbol s) => m_items.Add(s);
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class FamilySymbol : ElementType
	{
		internal FamilySymbol(Document doc, Family family) : base(doc) { Family = family; Category = family.Category; FamilyName = family.Name; }
		public Family Family { get; internal set; }
		public bool IsActive { get; private set; }
		public void Activate() { Document.checkModifiable(); IsActive = true; }
		public override ElementType Duplicate(string name)
		{
			if (Document.elements.OfType<FamilySymbol>().Any(s => s.Family == Family && s.Name == name))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The name " + name + " is already in use.");
			return base.Duplicate(name);
		}
		internal override bool dependsOn(Element other) => other == Family;
	}

	public abstract partial class Instance : Element
	{
		protected Instance() { }
		internal Instance(Document doc) : base(doc) { }
		public abstract Transform GetTransform();
	}

	public partial class FamilyInstance : Instance
	{
		internal FamilyInstance(Document doc, FamilySymbol symbol, XYZ location) : base(doc)
		{
			Symbol = symbol; m_typeId = symbol.Id; Category = symbol.Category;
			Name = symbol.Name;
			Location = new LocationPoint(location);
		}
		public FamilySymbol Symbol { get; private set; }
		public override void ChangeTypeId(ElementId typeId) { base.ChangeTypeId(typeId); Symbol = (FamilySymbol)Document.GetElement(typeId); }
		public Element Host { get; internal set; }
		public Reference HostFace { get; internal set; }
		public Level Level => LevelId == ElementId.InvalidElementId ? null : Document.GetElement(LevelId) as Level;
		/// <summary>Rotation of the instance; origin from the location point.</summary>
		internal Transform m_rotation = Transform.Identity;
		public override Transform GetTransform()
		{
			Transform t = new Transform(m_rotation) { Origin = ((LocationPoint)Location).Point };
			return t;
		}
		public override Parameter get_Parameter(BuiltInParameter id) => base.get_Parameter(id) ?? Symbol?.get_Parameter(id);
		public override Parameter LookupParameter(string name) => base.LookupParameter(name) ?? Symbol?.LookupParameter(name);
		internal override bool dependsOn(Element other) => other == Symbol || other == Host;
	}

	public partial class AnnotationSymbol : FamilyInstance
	{
		internal AnnotationSymbol(Document doc, FamilySymbol symbol, XYZ location) : base(doc, symbol, location) { }
	}
	public partial class AnnotationSymbolType : FamilySymbol
	{
		internal AnnotationSymbolType(Document doc, Family family) : base(doc, family) { }
	}

	public interface IFamilyLoadOptions
	{
		bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues);
		bool OnSharedFamilyFound(Family sharedFamily, bool familyInUse, out FamilySource source, out bool overwriteParameterValues);
	}

	// ---------------- family manager (family documents) ----------------

	public partial class FamilyParameter
	{
		internal FamilyParameter(string name, ParameterType type, BuiltInParameterGroup group, bool isInstance, BuiltInParameter bip = BuiltInParameter.INVALID)
		{
			Definition = new InternalDefinition(name, type, group, bip);
			IsInstance = isInstance;
			StorageType = bip == BuiltInParameter.INVALID ? Parameter.storageOf(type) : StorageType.Double;
			Id = new ElementId(bip != BuiltInParameter.INVALID ? (int)bip : s_next++);
		}
		private static int s_next = 500000;
		public ElementId Id { get; }
		public Definition Definition { get; }
		public bool IsInstance { get; internal set; }
		public bool IsShared => GUID != Guid.Empty;
		public Guid GUID { get; internal set; } = Guid.Empty;
		public StorageType StorageType { get; internal set; }
		public string Formula { get; internal set; }
		public bool IsDeterminedByFormula => !string.IsNullOrEmpty(Formula);
		public bool IsReadOnly => false;
		/// <summary>Element parameters driven by this one.</summary>
		internal readonly List<Parameter> m_associated = new List<Parameter>();
		public override string ToString() => Definition.Name;
	}

	public partial class FamilyParameterSet : IEnumerable
	{
		internal readonly List<FamilyParameter> m_items = new List<FamilyParameter>();
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public bool Contains(FamilyParameter p) => m_items.Contains(p);
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class FamilyType
	{
		internal readonly Dictionary<FamilyParameter, object> m_values = new Dictionary<FamilyParameter, object>();
		internal FamilyType(string name) { Name = name; }
		public string Name { get; internal set; }
		public bool HasValue(FamilyParameter p) => m_values.ContainsKey(p) && m_values[p] != null;
		public double? AsDouble(FamilyParameter p) => m_values.TryGetValue(p, out object v) && v is double d ? d : (double?)null;
		public int? AsInteger(FamilyParameter p) => m_values.TryGetValue(p, out object v) && v is int i ? i : (int?)null;
		public string AsString(FamilyParameter p) => m_values.TryGetValue(p, out object v) ? v as string : null;
		public ElementId AsElementId(FamilyParameter p) => m_values.TryGetValue(p, out object v) ? v as ElementId : null;
		public override string ToString() => Name;
	}

	public partial class FamilyTypeSet : IEnumerable
	{
		internal readonly List<FamilyType> m_items = new List<FamilyType>();
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class FamilyManager
	{
		private readonly Document m_doc;
		internal readonly List<FamilyParameter> m_params = new List<FamilyParameter>();
		internal readonly List<FamilyType> m_types = new List<FamilyType>();
		internal FamilyManager(Document doc) { m_doc = doc; }

		public FamilyParameterSet Parameters { get { FamilyParameterSet s = new FamilyParameterSet(); s.m_items.AddRange(m_params); return s; } }
		public IList<FamilyParameter> GetParameters() => m_params.ToList();
		public FamilyTypeSet Types { get { FamilyTypeSet s = new FamilyTypeSet(); s.m_items.AddRange(m_types); return s; } }
		public FamilyType CurrentType { get; set; }
		public FamilyParameter get_Parameter(string name) => m_params.FirstOrDefault(p => p.Definition.Name == name);
		public FamilyParameter get_Parameter(BuiltInParameter bip) => m_params.FirstOrDefault(p => ((InternalDefinition)p.Definition).BuiltInParameter == bip);
		public FamilyParameter get_Parameter(Definition def) => def == null ? null : get_Parameter(def.Name);
		public FamilyParameter get_Parameter(Guid guid) => m_params.FirstOrDefault(p => p.GUID == guid);

		public FamilyParameter AddParameter(string name, BuiltInParameterGroup group, ParameterType type, bool isInstance)
		{
			m_doc.checkModifiable();
			if (get_Parameter(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("Parameter with the name \"" + name + "\" already exists.");
			FamilyParameter p = new FamilyParameter(name, type, group, isInstance);
			m_params.Add(p);
			return p;
		}
		public FamilyParameter AddParameter(ExternalDefinition def, BuiltInParameterGroup group, bool isInstance)
		{
			FamilyParameter p = AddParameter(def.Name, group, def.ParameterType, isInstance);
			p.GUID = def.GUID;
			return p;
		}
		/// <summary>Built-in family parameters (from the template); used by the stand-in itself.</summary>
		public FamilyParameter addBuiltIn(BuiltInParameter bip, ParameterType type, bool isInstance)
		{
			FamilyParameter p = get_Parameter(bip);
			if (p != null) return p;
			p = new FamilyParameter(bip.ToString(), type, BuiltInParameterGroup.PG_GENERAL, isInstance, bip) { StorageType = Parameter.storageOf(type) };
			m_params.Add(p);
			return p;
		}
		public void RemoveParameter(FamilyParameter p)
		{
			m_doc.checkModifiable();
			if (p == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("familyParameter");
			m_params.Remove(p);
			foreach (FamilyType t in m_types) t.m_values.Remove(p);
			foreach (Parameter ep in p.m_associated) ep.m_associated = null;
		}
		public void RenameParameter(FamilyParameter p, string name)
		{
			m_doc.checkModifiable();
			if (get_Parameter(name) != null && get_Parameter(name) != p) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
			p.Definition.Name = name;
		}
		public FamilyParameter ReplaceParameter(FamilyParameter p, string name, BuiltInParameterGroup group, bool isInstance) { RenameParameter(p, name); p.IsInstance = isInstance; p.GUID = Guid.Empty; return p; }
		public FamilyParameter ReplaceParameter(FamilyParameter p, ExternalDefinition def, BuiltInParameterGroup group, bool isInstance) { RenameParameter(p, def.Name); p.GUID = def.GUID; p.IsInstance = isInstance; return p; }

		public FamilyType NewType(string name)
		{
			m_doc.checkModifiable();
			if (m_types.Any(t => t.Name == name)) throw new Autodesk.Revit.Exceptions.ArgumentException("Type name \"" + name + "\" is already in use.");
			FamilyType t = new FamilyType(name);
			if (CurrentType != null) foreach (var kv in CurrentType.m_values) t.m_values[kv.Key] = kv.Value;
			m_types.Add(t);
			CurrentType = t;
			return t;
		}
		public void RenameCurrentType(string name)
		{
			m_doc.checkModifiable();
			if (CurrentType == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("There is no current type.");
			CurrentType.Name = name;
		}

		private FamilyType current()
		{
			m_doc.checkModifiable();
			if (CurrentType == null) NewType(m_doc.Title);
			return CurrentType;
		}
		private void store(FamilyParameter p, object v)
		{
			if (p == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("familyParameter");
			current().m_values[p] = v;
			foreach (Parameter ep in p.m_associated) ep.init(v is double d && ep.StorageType == StorageType.Integer ? (object)(int)d : v);
		}
		public void Set(FamilyParameter p, double v) => store(p, p?.StorageType == StorageType.Integer ? (object)(int)v : v);
		public void Set(FamilyParameter p, int v) => store(p, p?.StorageType == StorageType.Double ? (object)(double)v : v);
		public void Set(FamilyParameter p, string v) => store(p, v);
		public void Set(FamilyParameter p, ElementId v) => store(p, v);
		public void SetValueString(FamilyParameter p, string v) => store(p, v);
		public void SetFormula(FamilyParameter p, string formula)
		{
			m_doc.checkModifiable();
			if (p == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("familyParameter");
			p.Formula = formula;
		}
		public void AssociateElementParameterToFamilyParameter(Parameter elementParameter, FamilyParameter familyParameter)
		{
			m_doc.checkModifiable();
			if (elementParameter == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("elementParameter");
			if (elementParameter.m_associated != null) elementParameter.m_associated.m_associated.Remove(elementParameter);
			elementParameter.m_associated = familyParameter;
			if (familyParameter != null) familyParameter.m_associated.Add(elementParameter);
		}
	}

	public partial class ExternalDefinition : Definition
	{
		internal ExternalDefinition(string name, ParameterType type, Guid guid) : base(name, type, BuiltInParameterGroup.INVALID) { GUID = guid; }
		public Guid GUID { get; }
	}
}
