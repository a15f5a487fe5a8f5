// Plain stand-in of the host API (see README.md, Stand-ins): the few model-curve, extrusion and geometry members the
// 2D symbols need (curve elements on sketch planes, a thin extrusion, scaled transforms, line intersection).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	/// <summary>An element that is one curve (its location curve).</summary>
	public partial class CurveElement : Element
	{
		internal CurveElement(Document doc, Curve c) : base(doc) { Location = new LocationCurve(c); }
		public Curve GeometryCurve => ((LocationCurve)Location).Curve;
		public SketchPlane SketchPlane { get; internal set; }
	}

	public partial class ModelCurve : CurveElement
	{
		internal ModelCurve(Document doc, Curve c, SketchPlane plane) : base(doc, c) { SketchPlane = plane; Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines); }
	}

	public partial class ModelCurveArray : IEnumerable
	{
		internal readonly List<ModelCurve> m_items = new List<ModelCurve>();
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	/// <summary>A profile of closed loops on a sketch plane extruded along the plane's normal.</summary>
	public partial class Extrusion : Element
	{
		internal Extrusion(Document doc) : base(doc) { }
		internal CurveArrArray m_profile;
		private double m_start, m_end;
		public bool IsSolid { get; internal set; }
		public SketchPlane SketchPlane { get; internal set; }
		public double StartOffset { get => m_start; set { Document.checkModifiable(); m_start = value; } }
		public double EndOffset { get => m_end; set { Document.checkModifiable(); m_end = value; } }
		public Category Subcategory { get => Category; set { Document.checkModifiable(); Category = value; } }
	}

	public enum SetComparisonResult { Disjoint = 2, Overlap = 8, Subset = 16, Superset = 32, Equal = 64 }

	public partial class IntersectionResultArray : IEnumerable
	{
		internal readonly List<IntersectionResult> m_items = new List<IntersectionResult>();
		public int Size => m_items.Count;
		public IntersectionResult this[int i] => m_items[i];
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class Curve
	{
		/// <summary>Intersection of two lines (the stand-in intersects lines only).</summary>
		public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
		{
			resultArray = null;
			if (!(this is Line a) || !(curve is Line b)) throw new NotSupportedException("The stand-in intersects lines only.");
			return Line.intersect(a, b, ref resultArray);
		}
	}

	public partial class Line
	{
		internal static SetComparisonResult intersect(Line a, Line b, ref IntersectionResultArray resultArray)
		{
			XYZ p = a.m_p0, r = a.m_p1.Subtract(a.m_p0), q = b.m_p0, s = b.m_p1.Subtract(b.m_p0);
			XYZ rxs = r.CrossProduct(s);
			double den = rxs.DotProduct(rxs);
			if (den < 1e-18) return SetComparisonResult.Disjoint;
			double t = q.Subtract(p).CrossProduct(s).DotProduct(rxs) / den;
			double u = q.Subtract(p).CrossProduct(r).DotProduct(rxs) / den;
			XYZ pa = p.Add(r.Multiply(t));
			if (!pa.IsAlmostEqualTo(q.Add(s.Multiply(u)), 1e-9) || !a.within(t) || !b.within(u)) return SetComparisonResult.Disjoint;
			resultArray = new IntersectionResultArray();
			resultArray.m_items.Add(new IntersectionResult { XYZPoint = pa, Parameter = t });
			return SetComparisonResult.Overlap;
		}
		private bool within(double t) => !m_bound || (t >= -1e-9 && t <= 1 + 1e-9);
	}

	public partial class Transform
	{
		public Transform ScaleBasis(double scale) => new Transform(this) { BasisX = BasisX.Multiply(scale), BasisY = BasisY.Multiply(scale), BasisZ = BasisZ.Multiply(scale) };
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public abstract partial class ItemFactoryBase { }
	public partial class Document : ItemFactoryBase { }

	public partial class FamilyItemFactory
	{
		public ModelCurveArray NewModelCurveArray(CurveArray curves, SketchPlane sketchPlane)
		{
			m_doc.checkModifiable();
			ModelCurveArray a = new ModelCurveArray();
			foreach (Curve c in curves) a.m_items.Add(m_doc.addElement(new ModelCurve(m_doc, c, sketchPlane)));
			return a;
		}

		public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
		{
			m_doc.checkModifiable();
			if (profile == null || profile.IsEmpty) throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is empty.");
			Extrusion x = new Extrusion(m_doc) { IsSolid = isSolid, SketchPlane = sketchPlane, m_profile = profile, Category = m_doc.OwnerFamily.FamilyCategory };
			m_doc.addElement(x);
			x.EndOffset = end;
			return x;
		}
	}
}
