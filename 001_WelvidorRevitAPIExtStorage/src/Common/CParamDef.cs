using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.RevitAPI.Common
{
	/// <summary>
	/// Definition of a parameter with its default values per category and per part class.
	/// paramId: 2000-2999 a shared parameter (by GUID), 1000-1999 a parameter by name, else a BuiltInParameter.
	/// </summary>
	public class CParamDef
	{
		protected int m_paramId = (int)BuiltInParameter.INVALID;
		protected string m_name;
		private readonly List<CCategoryBinding> m_categoryBindings = new List<CCategoryBinding>();
		private readonly List<CPartClassBinding> m_partClassBindings = new List<CPartClassBinding>();

		public CParamDef()
		{
		}

		#region properties

		public int paramId
		{
			get { return m_paramId; }
			set { m_paramId = value; }
		}

		public string name
		{
			get { return m_name; }
		}

		public List<CCategoryBinding> categoryBindings
		{
			get { return m_categoryBindings; }
		}

		public List<CPartClassBinding> partClassBindings
		{
			get { return m_partClassBindings; }
		}

		#endregion

		/// <summary>
		/// The parameter of the element this definition stands for, or null.
		/// </summary>
		internal virtual Parameter lookup(Autodesk.Revit.DB.Element element)
		{
			if (m_paramId >= 1000 && m_paramId < 2000)
			{
				string name = m_name ?? CParamTable.name((CParamId)m_paramId);
				return name != null ? element.LookupParameter(name) : null;
			}
			return element.get_Parameter((BuiltInParameter)m_paramId);
		}

		/// <summary>
		/// The binding of the category, or null.
		/// </summary>
		internal CCategoryBinding categoryBinding(BuiltInCategory category)
		{
			return m_categoryBindings.Find(b => b.category == category);
		}

		/// <summary>
		/// The default value of the part class binding, else of the category binding, or null.
		/// </summary>
		internal string defaultValue(BuiltInCategory category, int partClassId)
		{
			CPartClassBinding partClass = m_partClassBindings.Find(b => b.partClassId == partClassId);
			if (partClass != null)
			{
				return partClass.defaultValue;
			}
			CCategoryBinding binding = categoryBinding(category);
			return binding != null ? binding.defaultValue : null;
		}
	}

	/// <summary>
	/// Definition of a shared parameter: a parameter of the shared parameter file, known by its GUID.
	/// </summary>
	public class CSharedParamDef : CParamDef
	{
		private const string GROUP_NAME = "Welvidor";

		private readonly Guid m_guid;
		private readonly ParameterType m_type;
		private readonly BuiltInParameterGroup m_group;
		private readonly bool m_isInstance;

		internal CSharedParamDef(CSharedParamId id, string name, Guid guid, ParameterType type, BuiltInParameterGroup group, bool isInstance)
		{
			m_paramId = (int)id;
			m_name = name;
			m_guid = guid;
			m_type = type;
			m_group = group;
			m_isInstance = isInstance;
		}

		#region properties

		public Guid guid
		{
			get { return m_guid; }
		}

		internal ParameterType type { get { return m_type; } }

		internal BuiltInParameterGroup group { get { return m_group; } }

		internal bool isInstance { get { return m_isInstance; } }

		#endregion

		internal override Parameter lookup(Autodesk.Revit.DB.Element element)
		{
			return element.get_Parameter(m_guid);
		}

		/// <summary>
		/// Makes this a project parameter of the category (instance or type parameter as defined), so that the
		/// elements of the category have it. Needs an open transaction.
		/// </summary>
		public bool bindToCategory(Autodesk.Revit.DB.Document doc, BuiltInCategory category)
		{
			Application app = doc.Application;
			ExternalDefinition definition = externalDefinition(app);
			Category cat = doc.Settings.Categories.get_Item(category);
			BindingMap bindings = doc.ParameterBindings;

			ElementBinding binding = bindings.get_Item(definition) as ElementBinding;
			if (binding != null)
			{
				if (binding.Categories.Contains(cat))
				{
					return true;
				}
				binding.Categories.Insert(cat);
				return bindings.ReInsert(definition, binding, m_group);
			}

			CategorySet categories = app.Create.NewCategorySet();
			categories.Insert(cat);
			if (m_isInstance)
			{
				binding = app.Create.NewInstanceBinding(categories);
			}
			else
			{
				binding = app.Create.NewTypeBinding(categories);
			}
			return bindings.Insert(definition, binding, m_group);
		}

		/// <summary>
		/// The family parameter of this shared parameter in the family document, added if missing.
		/// Needs an open transaction when it is added.
		/// </summary>
		internal FamilyParameter addToFamily(Autodesk.Revit.DB.Document familyDoc)
		{
			FamilyParameter param = familyDoc.FamilyManager.get_Parameter(m_guid);
			if (param == null)
			{
				param = familyDoc.FamilyManager.AddParameter(externalDefinition(familyDoc.Application), m_group, m_isInstance);
			}
			return param;
		}

		/// <summary>
		/// This parameter's definition in the shared parameter file of the library (in the temp folder); the
		/// application's own shared parameter file is set back afterwards.
		/// </summary>
		private ExternalDefinition externalDefinition(Application app)
		{
			string appFile = app.SharedParametersFilename;
			string file = Path.Combine(Path.GetTempPath(), "WelvidorSharedParameters.txt");
			if (!File.Exists(file))
			{
				File.WriteAllText(file, "");
			}
			try
			{
				app.SharedParametersFilename = file;
				DefinitionFile definitionFile = app.OpenSharedParameterFile();
				DefinitionGroup group = definitionFile.Groups.get_Item(GROUP_NAME) ?? definitionFile.Groups.Create(GROUP_NAME);
				ExternalDefinition definition = null;
				foreach (Definition d in group.Definitions)
				{
					if (d is ExternalDefinition && ((ExternalDefinition)d).GUID == m_guid)
					{
						definition = (ExternalDefinition)d;
					}
				}
				if (definition == null)
				{
					ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(m_name, m_type);
					options.GUID = m_guid;
					definition = (ExternalDefinition)group.Definitions.Create(options);
				}
				return definition;
			}
			finally
			{
				app.SharedParametersFilename = appFile;
			}
		}
	}

	/// <summary>
	/// Definition of a family parameter: name, type and group; instance or type, default value and formula
	/// come from its category bindings.
	/// </summary>
	public class CFamilyParamDef : CParamDef
	{
		private readonly ParameterType m_type;
		private readonly BuiltInParameterGroup m_group;

		public CFamilyParamDef(string name, ParameterType type, BuiltInParameterGroup group)
		{
			m_name = name;
			m_type = type;
			m_group = group;
		}

		internal ParameterType type { get { return m_type; } }

		internal BuiltInParameterGroup group { get { return m_group; } }
	}
}
