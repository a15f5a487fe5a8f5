using System;
using System.Globalization;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Common;

namespace Welvidor.RevitAPI.Document
{
	/// <summary>
	/// Adds parameters to a document: family parameters from their definitions.
	/// </summary>
	public class CParameterManager : IDisposable
	{
		private Autodesk.Revit.DB.Document m_document;

		public CParameterManager(Autodesk.Revit.DB.Document document)
		{
			m_document = document;
		}

		/// <summary>
		/// Adds the family parameter of the definition (or takes the one of that name) to the family document. The
		/// definition's binding for the family's category (else its first binding) makes it an instance or a type
		/// parameter and gives its formula, or else its default value, which is set in familyType (the current
		/// type if null). A default value of a length is in millimetres, of an angle in degrees. Needs an open
		/// transaction.
		/// </summary>
		public FamilyParameter addFamilyParameter(CFamilyParamDef definition, FamilyType familyType)
		{
			FamilyManager manager = m_document.FamilyManager;
			Category familyCategory = m_document.OwnerFamily.FamilyCategory;
			CCategoryBinding binding = null;
			if (familyCategory != null)
			{
				binding = definition.categoryBinding((BuiltInCategory)familyCategory.Id.IntegerValue);
			}
			if (binding == null && definition.categoryBindings.Count > 0)
			{
				binding = definition.categoryBindings[0];
			}

			FamilyParameter param = manager.get_Parameter(definition.name);
			if (param == null)
			{
				param = manager.AddParameter(definition.name, definition.group, definition.type, binding != null && binding.isInstance);
			}
			if (binding == null)
			{
				return param;
			}

			if (!string.IsNullOrEmpty(binding.formula))
			{
				manager.SetFormula(param, binding.formula);
			}
			else if (!string.IsNullOrEmpty(binding.defaultValue))
			{
				FamilyType current = manager.CurrentType;
				if (familyType != null)
				{
					manager.CurrentType = familyType;
				}
				setDefaultValue(manager, param, definition.type, binding.defaultValue);
				if (familyType != null)
				{
					manager.CurrentType = current;
				}
			}
			return param;
		}

		private static void setDefaultValue(FamilyManager manager, FamilyParameter param, ParameterType type, string text)
		{
			switch (param.StorageType)
			{
				case StorageType.Integer:
					manager.Set(param, int.Parse(text, CultureInfo.InvariantCulture));
					break;
				case StorageType.Double:
					double value = double.Parse(text, CultureInfo.InvariantCulture);
					if (type == ParameterType.Length)
					{
						value = UnitUtils.ConvertToInternalUnits(value, DisplayUnitType.DUT_MILLIMETERS);
					}
					else if (type == ParameterType.Angle)
					{
						value = UnitUtils.ConvertToInternalUnits(value, DisplayUnitType.DUT_DECIMAL_DEGREES);
					}
					manager.Set(param, value);
					break;
				case StorageType.String:
					manager.Set(param, text);
					break;
			}
		}

		public void Dispose()
		{
			m_document = null;
		}
	}
}
