using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Welvidor.RevitAPI.Element
{
	/// <summary>
	/// Places family instances in a project or a family document through the document's own creation factory,
	/// activating the symbol first.
	/// </summary>
	public static class DocumentExtensions
	{
		private static void activate(FamilySymbol symbol)
		{
			if (symbol != null && !symbol.IsActive)
			{
				symbol.Activate();
			}
		}

		public static FamilyInstance NewFamilyInstance(this Autodesk.Revit.DB.Document doc, XYZ location, FamilySymbol symbol, StructuralType structuralType)
		{
			activate(symbol);
			return doc.IsFamilyDocument ? doc.FamilyCreate.NewFamilyInstance(location, symbol, structuralType) : doc.Create.NewFamilyInstance(location, symbol, structuralType);
		}

		public static FamilyInstance NewFamilyInstance(this Autodesk.Revit.DB.Document doc, XYZ location, FamilySymbol symbol, Autodesk.Revit.DB.Element host, StructuralType structuralType)
		{
			activate(symbol);
			return doc.IsFamilyDocument ? doc.FamilyCreate.NewFamilyInstance(location, symbol, host, structuralType) : doc.Create.NewFamilyInstance(location, symbol, host, structuralType);
		}

		public static FamilyInstance NewFamilyInstance(this Autodesk.Revit.DB.Document doc, XYZ origin, FamilySymbol symbol, View view)
		{
			activate(symbol);
			return doc.IsFamilyDocument ? doc.FamilyCreate.NewFamilyInstance(origin, symbol, view) : doc.Create.NewFamilyInstance(origin, symbol, view);
		}
	}
}
