// Plain stand-in of the host API (see README.md, Stand-ins): creation of instances and MEP fittings in a project.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
	public partial class Document
	{
		private FamilyInstance place(XYZ location, FamilySymbol symbol, Level level, Element host)
		{
			m_doc.checkModifiable();
			if (symbol == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("symbol");
			if (!symbol.IsActive) throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
			FamilyInstance i = symbol.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_GenericAnnotation
				? new AnnotationSymbol(m_doc, symbol, location) : new FamilyInstance(m_doc, symbol, location);
			i.Host = host;
			Level lvl = level ?? m_doc.ActiveView?.GenLevel ?? new FilteredElementCollector(m_doc).OfClass(typeof(Level)).FirstElement() as Level;
			if (lvl != null) i.LevelId = lvl.Id;
			i.AddParameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM, StorageType.Double).init(location.Z - (lvl?.Elevation ?? 0));
			m_doc.addElement(i);
			i.addInstanceParameters();
			return i;
		}
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType st) => place(location, symbol, null, null);
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType st) => place(location, symbol, level, null);
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType st) => place(location, symbol, null, host);
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType st) => place(location, symbol, level, host);
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, XYZ referenceDirection, Element host, StructuralType st)
		{
			FamilyInstance i = place(location, symbol, null, host);
			double a = XYZ.BasisX.AngleOnPlaneTo(referenceDirection, XYZ.BasisZ);
			i.m_rotation = Transform.CreateRotation(XYZ.BasisZ, a);
			return i;
		}
		public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View view) => place(origin, symbol, null, null);
		public FamilyInstance NewFamilyInstance(Reference face, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
		{
			FamilyInstance i = place(location, symbol, null, m_doc.GetElement(face));
			i.HostFace = face;
			return i;
		}

		/// <summary>A fitting between two connectors: an instance with one connector at each, joined to them.</summary>
		private FamilyInstance fitting(string kind, BuiltInCategory cat, params Connector[] ends)
		{
			m_doc.checkModifiable();
			FamilySymbol s = FittingFamilies.symbol(m_doc, kind, cat, ends);
			XYZ mid = ends.Select(c => c.Origin).Aggregate((a, b) => a.Add(b)).Divide(ends.Length);
			FamilyInstance i = new FamilyInstance(m_doc, s, mid);
			m_doc.addElement(i);
			List<Connector> cons = i.MEPModel.ConnectorManager.m_connectors;
			for (int k = 0; k < ends.Length; k++)
			{
				cons[k].CoordinateSystem = Connector.frame(ends[k].Origin, ends[k].CoordinateSystem.BasisZ.Negate());
				cons[k].Origin = ends[k].Origin;
				cons[k].Radius = ends[k].Radius; cons[k].Width = ends[k].Width; cons[k].Height = ends[k].Height;
				cons[k].fixedPlace = true;
				cons[k].ConnectTo(ends[k]);
			}
			return i;
		}
		public FamilyInstance NewTransitionFitting(Connector a, Connector b) => fitting("Transition", fittingCategory(a), a, b);
		public FamilyInstance NewElbowFitting(Connector a, Connector b)
		{
			XYZ corner = cutBackForElbow(a, b);
			FamilyInstance i = fitting("Elbow", fittingCategory(a), a, b);
			if (corner != null) ((LocationPoint)i.Location).Point = corner;
			return i;
		}
		private static BuiltInCategory fittingCategory(Connector c) => c.Domain == Domain.DomainPiping ? BuiltInCategory.OST_PipeFitting : BuiltInCategory.OST_DuctFitting;

		public Autodesk.Revit.DB.Mechanical.Duct NewDuct(XYZ a, XYZ b, Autodesk.Revit.DB.Mechanical.DuctType type)
		{
			m_doc.checkModifiable();
			var d = m_doc.addElement(new Autodesk.Revit.DB.Mechanical.Duct(m_doc, a, b, type.Shape));
			d.m_typeId = type.Id;
			return d;
		}
	}

	/// <summary>The stand-in's own fitting families (elbow, transition, union, tee), one type per connector count.</summary>
	internal static class FittingFamilies
	{
		internal static FamilySymbol symbol(Autodesk.Revit.DB.Document doc, string kind, BuiltInCategory cat, Connector[] ends)
		{
			string name = "Stand-in " + kind;
			FamilySymbol s = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().FirstOrDefault(x => x.FamilyName == name);
			if (s != null) return s;
			Autodesk.Revit.DB.Document fd = new Autodesk.Revit.DB.Document(doc.Application, true, name);
			doc.Application?.m_documents.Remove(fd);
			fd.OwnerFamily.Category = doc.Settings.Categories.get_Item(cat);
			using (Transaction t = new Transaction(fd, "connectors"))
			{
				t.Start();
				foreach (Connector c in ends) ConnectorElement.create(fd, c.Domain, c.Shape, XYZ.Zero, XYZ.BasisX);
				t.Commit();
			}
			Family f = new Family(doc) { Name = name, Category = fd.OwnerFamily.Category };
			f.m_source = fd;
			doc.addElement(f);
			s = doc.addElement(new FamilySymbol(doc, f) { Name = kind });
			return s;
		}
	}
}

namespace Autodesk.Revit.DB
{
	public partial class Connector
	{
		/// <summary>Set on fitting connectors that sit where the stand-in put them, not where the family says.</summary>
		internal bool fixedPlace;
	}
}
