// Plain stand-in of the host API (see README.md, Stand-ins): shared parameter files and the category bindings of
// project parameters. A shared parameter file is a tab-separated text file of groups and parameters; binding a
// definition to categories gives every element of those categories (instances or types) that parameter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		/// <summary>The file named by SharedParametersFilename; null if no such file.</summary>
		public DefinitionFile OpenSharedParameterFile()
		{
			if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
			return DefinitionFile.read(SharedParametersFilename);
		}
	}
}

namespace Autodesk.Revit.Creation
{
	public partial class Application
	{
		public CategorySet NewCategorySet() => new CategorySet();
		public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
		public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
	}
}

namespace Autodesk.Revit.DB
{
	public partial class DefinitionFile
	{
		internal DefinitionFile(string path) { Filename = path; Groups = new DefinitionGroups(this); }
		public string Filename { get; }
		public DefinitionGroups Groups { get; }

		// "GROUP <id> <name>" and "PARAM <guid> <name> <type> <group id>" lines
		internal static DefinitionFile read(string path)
		{
			DefinitionFile file = new DefinitionFile(path);
			Dictionary<string, DefinitionGroup> byId = new Dictionary<string, DefinitionGroup>();
			foreach (string[] f in File.ReadAllLines(path).Select(l => l.Split('\t')))
			{
				if (f[0] == "GROUP" && f.Length >= 3) byId[f[1]] = file.Groups.add(f[2]);
				else if (f[0] == "PARAM" && f.Length >= 5 && byId.TryGetValue(f[4], out DefinitionGroup g))
					g.Definitions.m_items.Add(new ExternalDefinition(f[2], (ParameterType)Enum.Parse(typeof(ParameterType), f[3]), new Guid(f[1])));
			}
			return file;
		}
		internal void write()
		{
			List<string> lines = new List<string> { "# Shared parameter file of the host API stand-in", "*GROUP\tID\tNAME", "*PARAM\tGUID\tNAME\tDATATYPE\tGROUP" };
			List<DefinitionGroup> groups = Groups.m_items;
			for (int i = 0; i < groups.Count; i++) lines.Add("GROUP\t" + (i + 1) + "\t" + groups[i].Name);
			for (int i = 0; i < groups.Count; i++)
				foreach (ExternalDefinition d in groups[i].Definitions.m_items)
					lines.Add("PARAM\t" + d.GUID + "\t" + d.Name + "\t" + d.ParameterType + "\t" + (i + 1));
			File.WriteAllLines(Filename, lines);
		}
	}

	public partial class DefinitionGroups
	{
		private readonly DefinitionFile m_file;
		internal readonly List<DefinitionGroup> m_items = new List<DefinitionGroup>();
		internal DefinitionGroups(DefinitionFile file) { m_file = file; }
		internal DefinitionGroup add(string name) { DefinitionGroup g = new DefinitionGroup(m_file, name); m_items.Add(g); return g; }
		public DefinitionGroup get_Item(string name) => m_items.FirstOrDefault(g => g.Name == name);
		public DefinitionGroup Create(string name)
		{
			if (get_Item(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The group " + name + " already exists.");
			DefinitionGroup g = add(name);
			m_file.write();
			return g;
		}
	}

	public partial class DefinitionGroup
	{
		internal DefinitionGroup(DefinitionFile file, string name) { Name = name; Definitions = new Definitions(file); }
		public string Name { get; }
		public Definitions Definitions { get; }
	}

	public partial class Definitions : IEnumerable
	{
		private readonly DefinitionFile m_file;
		internal readonly List<ExternalDefinition> m_items = new List<ExternalDefinition>();
		internal Definitions(DefinitionFile file) { m_file = file; }
		public Definition get_Item(string name) => m_items.FirstOrDefault(d => d.Name == name);
		public Definition Create(ExternalDefinitionCreationOptions options)
		{
			if (get_Item(options.Name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter " + options.Name + " already exists in the group.");
			Guid guid = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
			if (m_file.Groups.m_items.Any(g => g.Definitions.m_items.Any(d => d.GUID == guid)))
				throw new Autodesk.Revit.Exceptions.ArgumentException("A parameter with the GUID " + guid + " already exists in the file.");
			ExternalDefinition def = new ExternalDefinition(options.Name, options.Type, guid);
			m_items.Add(def);
			m_file.write();
			return def;
		}
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class ExternalDefinitionCreationOptions
	{
		public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
		public string Name { get; set; }
		public ParameterType Type { get; set; }
		public Guid GUID { get; set; } = Guid.Empty;
	}

	public partial class CategorySet
	{
		internal readonly List<Category> m_items = new List<Category>();
		public bool Insert(Category c) { if (Contains(c)) return false; m_items.Add(c); return true; }
		public bool Contains(Category c) => m_items.Contains(c);
	}

	public abstract partial class Binding { }
	public abstract partial class ElementBinding : Binding
	{
		protected ElementBinding(CategorySet categories) { Categories = categories; }
		public CategorySet Categories { get; set; }
	}
	public partial class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet categories) : base(categories) { } }
	public partial class TypeBinding : ElementBinding { public TypeBinding(CategorySet categories) : base(categories) { } }

	/// <summary>The project parameters of a document: definitions bound to categories.</summary>
	public partial class BindingMap
	{
		private readonly Document m_doc;
		private readonly List<KeyValuePair<Definition, Binding>> m_items = new List<KeyValuePair<Definition, Binding>>();
		internal BindingMap(Document doc) { m_doc = doc; }

		private int indexOf(Definition def) => m_items.FindIndex(kv => kv.Key.Name == def.Name);
		public Binding get_Item(Definition def) { int i = indexOf(def); return i < 0 ? null : m_items[i].Value; }
		public bool Insert(Definition def, Binding binding, BuiltInParameterGroup group)
		{
			m_doc.checkModifiable();
			if (indexOf(def) >= 0) return false;
			m_items.Add(new KeyValuePair<Definition, Binding>(def, binding));
			apply(def, binding, group);
			return true;
		}
		public bool ReInsert(Definition def, Binding binding, BuiltInParameterGroup group)
		{
			m_doc.checkModifiable();
			int i = indexOf(def);
			if (i < 0) return false;
			m_items[i] = new KeyValuePair<Definition, Binding>(m_items[i].Key, binding);
			apply(m_items[i].Key, binding, group);
			return true;
		}

		/// <summary>Gives the bound elements the parameter (elements that have it keep their value).</summary>
		private void apply(Definition def, Binding binding, BuiltInParameterGroup group)
		{
			ElementBinding eb = binding as ElementBinding;
			if (eb == null) return;
			Guid guid = (def as ExternalDefinition)?.GUID ?? Guid.Empty;
			foreach (Element e in m_doc.elements)
			{
				if (e.Category == null || !eb.Categories.Contains(e.Category) || (e is ElementType) != (binding is TypeBinding)) continue;
				if (e.GetParameters(def.Name).Any()) continue;
				e.addParam(def.Name, new Parameter(e, def.Name, Parameter.storageOf(def.ParameterType), def.ParameterType, group) { GUID = guid });
			}
		}
	}

	public partial class Document
	{
		private BindingMap m_bindings;
		public BindingMap ParameterBindings => m_bindings ?? (m_bindings = new BindingMap(this));
	}
}
