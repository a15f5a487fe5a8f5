using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Element
{
	/// <summary>
	/// Finds elements of a document: families, family types, instances of a category, connectors.
	/// </summary>
	public static class CElementIter
	{
		public static Family findFamily(Autodesk.Revit.DB.Document doc, string familyName)
		{
			return findFamilies(doc, familyName).FirstOrDefault();
		}

		public static Family findFamily(Autodesk.Revit.DB.Document doc, BuiltInCategory category, string familyName)
		{
			return findFamilies(doc, familyName).FirstOrDefault(f => f.FamilyCategory != null && f.FamilyCategory.Id.IntegerValue == (int)category);
		}

		public static List<Family> findFamilies(Autodesk.Revit.DB.Document doc, string familyName)
		{
			return new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Where(f => f.Name == familyName).ToList();
		}

		public static FamilySymbol findFamilySymbol(Autodesk.Revit.DB.Document doc, BuiltInCategory category, string familyName, string symbolName)
		{
			return new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).OfCategory(category).Cast<FamilySymbol>()
				.FirstOrDefault(s => s.Family != null && s.Family.Name == familyName && s.Name == symbolName);
		}

		/// <summary>
		/// The type of the family that carries the product: its model (product id) or its type mark (product code)
		/// is productCode. Null when none does.
		/// </summary>
		public static FamilySymbol productFamilySymbol(Autodesk.Revit.DB.Document doc, Family family, string productCode)
		{
			return family.Symbols().FirstOrDefault(s => carriesProduct(s, productCode));
		}

		/// <summary>
		/// As productFamilySymbol, for a type whose connector size parameter (MC_R1, else MC_R: a radius) gives the
		/// pipe size (diameter, internal units) too.
		/// </summary>
		public static FamilySymbol productFamilySymbol(Autodesk.Revit.DB.Document doc, Family family, string productCode, double pipeSize)
		{
			return family.Symbols().FirstOrDefault(s =>
			{
				Parameter radius = s.LookupParameter("MC_R1") ?? s.LookupParameter("MC_R");
				return carriesProduct(s, productCode) && radius != null && Math.Abs(2 * radius.AsDouble() - pipeSize) < 1e-6;
			});
		}

		private static bool carriesProduct(FamilySymbol symbol, string productCode)
		{
			Parameter model = symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL);
			Parameter typeMark = symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
			return !string.IsNullOrEmpty(productCode) &&
				((model != null && model.AsString() == productCode) || (typeMark != null && typeMark.AsString() == productCode));
		}

		public static List<Autodesk.Revit.DB.Element> findElements(Autodesk.Revit.DB.Document doc, Type type)
		{
			return new FilteredElementCollector(doc).OfClass(type).ToElements().ToList();
		}

		public static List<Autodesk.Revit.DB.Element> findElements(Autodesk.Revit.DB.Document doc, BuiltInCategory category, string name)
		{
			return new FilteredElementCollector(doc).OfCategory(category).Where(e => e.Name == name).ToList();
		}

		public static List<Autodesk.Revit.DB.Element> findElementInstances(Autodesk.Revit.DB.Document doc, BuiltInCategory category)
		{
			return new FilteredElementCollector(doc).OfCategory(category).WhereElementIsNotElementType().ToElements().ToList();
		}

		public static List<ConnectorElement> findFamilyConnectors(Autodesk.Revit.DB.Document familyDoc)
		{
			return new FilteredElementCollector(familyDoc).OfClass(typeof(ConnectorElement)).Cast<ConnectorElement>().ToList();
		}

		public static Autodesk.Revit.DB.Element firstElementType(Autodesk.Revit.DB.Document doc, BuiltInCategory category)
		{
			return new FilteredElementCollector(doc).OfCategory(category).WhereElementIsElementType().FirstElement();
		}
	}

	/// <summary>
	/// The types (symbols) of a family.
	/// </summary>
	public static class FamilyExtensions
	{
		public static IEnumerable<FamilySymbol> Symbols(this Family family)
		{
			return family.GetFamilySymbolIds().Select(id => (FamilySymbol)family.Document.GetElement(id));
		}

		public static bool HasSymbols(this Family family)
		{
			return family.GetFamilySymbolIds().Count > 0;
		}

		public static FamilySymbol LookupSymbol(this Family family)
		{
			return family.Symbols().FirstOrDefault();
		}
	}
}
