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
