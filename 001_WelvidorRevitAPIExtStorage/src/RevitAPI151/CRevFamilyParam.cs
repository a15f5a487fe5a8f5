using System;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Common;
using Welvidor.RevitAPI.Utils;

namespace WelvidorRevitAPI151
{
	/// <summary>
	/// A value for an element parameter: an integer, a double (internal units), a string or an element id.
	/// </summary>
	public class CRevParamValue
	{
		private readonly object m_value;

		public CRevParamValue(int value)
		{
			m_value = value;
		}

		public CRevParamValue(double value)
		{
			m_value = value;
		}

		public CRevParamValue(string value)
		{
			m_value = value;
		}

		#region properties

		public bool is_int { get { return m_value is int; } }

		public bool is_double { get { return m_value is double; } }

		public bool is_String { get { return m_value is string; } }

		public bool is_ElementId { get { return m_value is ElementId; } }

		public int valueInt { get { return is_int ? (int)m_value : 0; } }

		public double valueDouble { get { return is_double ? (double)m_value : 0.0; } }

		public string valueString { get { return m_value as string; } }

		public ElementId valueElementId { get { return m_value as ElementId ?? ElementId.InvalidElementId; } }

		#endregion
	}

	/// <summary>
	/// A family parameter that an element parameter is associated with: a built-in one, a shared one, one
	/// known by name only, or one to add with its type, group, instance flag and formula.
	/// </summary>
	public class CRevFamilyParam
	{
		private string m_name;
		private string m_formula;
		private bool m_isBuiltIn;
		private BuiltInParameter m_builtInParameter = BuiltInParameter.INVALID;
		private bool m_isShared;
		private BuiltInParameterGroup m_group = BuiltInParameterGroup.INVALID;
		private ParameterType m_type = ParameterType.Invalid;
		private bool m_isInstance;

		public CRevFamilyParam(BuiltInParameter builtInParameter)
		{
			m_name = builtInParameter.ToString();
			m_isBuiltIn = true;
			m_builtInParameter = builtInParameter;
		}

		/// <summary>
		/// The shared parameter; a family document gets it as a family parameter if it has not got it yet.
		/// </summary>
		public CRevFamilyParam(Autodesk.Revit.DB.Document doc, CSharedParamId paramId)
		{
			CSharedParamDef definition = CParamTable.definition(paramId);
			m_name = definition.name;
			m_isShared = true;
			m_group = definition.group;
			m_type = definition.type;
			m_isInstance = definition.isInstance;
			if (doc.IsFamilyDocument && doc.FamilyManager.get_Parameter(definition.guid) == null)
			{
				if (doc.IsModifiable)
				{
					definition.addToFamily(doc);
				}
				else
				{
					using (Transaction trans = new Transaction(doc, "Add shared parameter"))
					{
						trans.Start();
						definition.addToFamily(doc);
						trans.Commit();
					}
				}
			}
		}

		public CRevFamilyParam(string name)
		{
			m_name = name;
		}

		public CRevFamilyParam(string name, ParameterType type, BuiltInParameterGroup group, bool isInstance)
			: this(name, type, group, isInstance, null)
		{
		}

		public CRevFamilyParam(string name, ParameterType type, BuiltInParameterGroup group, bool isInstance, string formula)
		{
			m_name = name;
			m_type = type;
			m_group = group;
			m_isInstance = isInstance;
			m_formula = formula;
		}

		#region properties

		public string name { get { return m_name; } }

		public string formula
		{
			get { return m_formula; }
			set { m_formula = value; }
		}

		public bool isBuiltIn { get { return m_isBuiltIn; } }

		public BuiltInParameter builtInParameter { get { return m_builtInParameter; } }

		public bool isShared { get { return m_isShared; } }

		public BuiltInParameterGroup group { get { return m_group; } }

		public ParameterType type { get { return m_type; } }

		public bool isInstance { get { return m_isInstance; } }

		#endregion
	}

	/// <summary>
	/// An element parameter (built-in, or by name) with either the family parameter it is associated with or the
	/// value it is set to.
	/// </summary>
	public class CRevElementParam
	{
		private readonly BuiltInParameter m_builtInParamName = BuiltInParameter.INVALID;
		private readonly string m_name;
		private readonly CRevFamilyParam m_associatedFamilyParam;
		private readonly CRevParamValue m_value;

		public CRevElementParam(BuiltInParameter builtInParamName, CRevFamilyParam associatedFamilyParam)
		{
			m_builtInParamName = builtInParamName;
			m_name = builtInParamName.ToString();
			m_associatedFamilyParam = associatedFamilyParam;
		}

		public CRevElementParam(BuiltInParameter builtInParamName, CRevParamValue value)
		{
			m_builtInParamName = builtInParamName;
			m_name = builtInParamName.ToString();
			m_value = value;
		}

		public CRevElementParam(string name, CRevFamilyParam associatedFamilyParam)
		{
			m_name = name;
			m_associatedFamilyParam = associatedFamilyParam;
		}

		#region properties

		public BuiltInParameter builtInParamName { get { return m_builtInParamName; } }

		public string name { get { return m_name; } }

		public CRevFamilyParam associatedFamilyParam { get { return m_associatedFamilyParam; } }

		public CRevParamValue value { get { return m_value; } }

		#endregion
	}
}
