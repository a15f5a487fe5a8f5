using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Categories
{
	/// <summary>
	/// How a parameter definition applies to the families of a category: instance or type parameter, its
	/// default value and its formula. The third argument of the constructor is never read.
	/// </summary>
	public class CCategoryBinding
	{
		private readonly BuiltInCategory m_category;
		private readonly bool m_isInstance;
		private readonly string m_defaultValue;
		private readonly string m_formula;

		public CCategoryBinding(BuiltInCategory category, bool isInstance, bool reserved, string defaultValue, string formula)
		{
			m_category = category;
			m_isInstance = isInstance;
			m_defaultValue = defaultValue;
			m_formula = formula;
		}

		internal BuiltInCategory category { get { return m_category; } }

		internal bool isInstance { get { return m_isInstance; } }

		internal string defaultValue { get { return m_defaultValue; } }

		internal string formula { get { return m_formula; } }
	}

	/// <summary>
	/// The default value of a parameter definition for the families of a product part class (the parameters
	/// bound this way are built-in ones, so instance, formula and the third argument are not used).
	/// </summary>
	public class CPartClassBinding
	{
		private readonly int m_partClassId;
		private readonly string m_defaultValue;

		public CPartClassBinding(int partClassId, bool isInstance, bool reserved, string defaultValue, string formula)
		{
			m_partClassId = partClassId;
			m_defaultValue = defaultValue;
		}

		internal int partClassId { get { return m_partClassId; } }

		internal string defaultValue { get { return m_defaultValue; } }
	}
}
