using System;
using System.Globalization;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Common;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.RevitAPI.Element
{
	/// <summary>
	/// Reads and writes the parameters of one element, found by built-in id, by name, by CParamId or by shared id.
	/// Values without a unit are in internal units; with a display unit they are converted.
	/// tryGetValue leaves the value untouched and returns false when the parameter is missing or has no value;
	/// setValue throws Autodesk.Revit.Exceptions.InvalidOperationException when the parameter is missing.
	/// </summary>
	public class CElementParameters : IDisposable
	{
		private Autodesk.Revit.DB.Element m_element;

		public CElementParameters(Autodesk.Revit.DB.Element element)
		{
			m_element = element;
		}

		/// <summary>
		/// The element's parameter of the definition.
		/// </summary>
		public CElementParameter parameter(CParamDef definition)
		{
			return new CElementParameter(definition, m_element);
		}

		#region tryGetValue

		public bool tryGetValue(string name, ref double value)
		{
			return tryGet(m_element.LookupParameter(name), ref value);
		}

		public bool tryGetValue(CParamId id, ref double value)
		{
			return tryGetValue(CParamTable.name(id), ref value);
		}

		public bool tryGetValue(BuiltInParameter id, ref double value, DisplayUnitType unit)
		{
			double internalValue = 0;
			if (!tryGet(m_element.get_Parameter(id), ref internalValue))
			{
				return false;
			}
			value = UnitUtils.ConvertFromInternalUnits(internalValue, unit);
			return true;
		}

		public bool tryGetValue(CSharedParamId id, ref string value)
		{
			Parameter param = CParamTable.definition(id).lookup(m_element);
			if (param == null || !param.HasValue)
			{
				return false;
			}
			string text = param.StorageType == StorageType.String ? param.AsString() : param.AsValueString();
			if (text == null)
			{
				return false;
			}
			value = text;
			return true;
		}

		private static bool tryGet(Parameter param, ref double value)
		{
			if (param == null || !param.HasValue)
			{
				return false;
			}
			if (param.StorageType == StorageType.Double)
			{
				value = param.AsDouble();
			}
			else if (param.StorageType == StorageType.Integer)
			{
				value = param.AsInteger();
			}
			else
			{
				return false;
			}
			return true;
		}

		#endregion

		#region setValue

		public bool setValue(string name, double value)
		{
			return found(m_element.LookupParameter(name), name).Set(value);
		}

		public bool setValue(CParamId id, double value, DisplayUnitType unit)
		{
			string name = CParamTable.name(id);
			return found(m_element.LookupParameter(name), name).Set(UnitUtils.ConvertToInternalUnits(value, unit));
		}

		public bool setValue(BuiltInParameter id, double value, DisplayUnitType unit)
		{
			return found(m_element.get_Parameter(id), id.ToString()).Set(UnitUtils.ConvertToInternalUnits(value, unit));
		}

		public bool setValue<T>(BuiltInParameter id, T value)
		{
			return set(found(m_element.get_Parameter(id), id.ToString()), value);
		}

		public bool setValue<T>(CSharedParamId id, T value)
		{
			CSharedParamDef definition = CParamTable.definition(id);
			return set(found(definition.lookup(m_element), definition.name), value);
		}

		private Parameter found(Parameter param, string name)
		{
			if (param == null)
			{
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The element " + m_element.Id + " has no parameter " + name + ".");
			}
			return param;
		}

		/// <summary>
		/// Sets a value given as it is stored (internal units).
		/// </summary>
		private static bool set(Parameter param, object value)
		{
			if (value is double)
			{
				return param.Set((double)value);
			}
			if (value is int)
			{
				return param.Set((int)value);
			}
			if (value is string)
			{
				return param.Set((string)value);
			}
			if (value is ElementId)
			{
				return param.Set((ElementId)value);
			}
			throw new ArgumentException("A parameter value cannot be of type " + (value == null ? "null" : value.GetType().Name) + ".");
		}

		#endregion

		public void Dispose()
		{
			m_element = null;
		}
	}

	/// <summary>
	/// The parameter of an element that a parameter definition stands for (it may be missing).
	/// </summary>
	public class CElementParameter
	{
		private readonly CParamDef m_definition;
		private readonly Parameter m_parameter;

		internal CElementParameter(CParamDef definition, Autodesk.Revit.DB.Element element)
		{
			m_definition = definition;
			m_parameter = definition.lookup(element);
		}

		/// <summary>
		/// Sets the definition's default value for the part class (else for the category) when the element has
		/// the parameter and there is a default; the text is taken as the stored value (internal units).
		/// </summary>
		public bool applyDefaultValue(BuiltInCategory category, int partClassId)
		{
			string text = m_definition.defaultValue(category, partClassId);
			if (m_parameter == null || string.IsNullOrEmpty(text))
			{
				return false;
			}
			switch (m_parameter.StorageType)
			{
				case StorageType.Integer:
					return m_parameter.Set(int.Parse(text, CultureInfo.InvariantCulture));
				case StorageType.Double:
					return m_parameter.Set(double.Parse(text, CultureInfo.InvariantCulture));
				case StorageType.ElementId:
					return m_parameter.Set(new ElementId(int.Parse(text, CultureInfo.InvariantCulture)));
				default:
					return m_parameter.Set(text);
			}
		}
	}
}
