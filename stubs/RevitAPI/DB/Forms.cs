// Plain stand-in of the host API (see README.md, Stand-ins): family geometry. Forms (extrusion, blend, revolution,
// sweep, swept blend) are elements with their sketches of model curves, their offsets, solid or void and visibility;
// model curves, reference planes, dimensions and alignments. A form's offsets and visibility follow the family
// parameters they are associated with, and an arc's radius follows a dimension labelled with a family parameter:
// the parameter's value (by its formula, else of the current type) is read whenever the geometry is.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum ProfilePlaneLocation { Start, Middle, End }
	public enum SetComparisonResult { LeftEmpty = 1, RightEmpty = 2, BothEmpty = 3, Disjoint = 4, Overlap = 8, Subset = 16, Superset = 32, Equal = 64 }

	public partial class IntersectionResultArray : IEnumerable
	{
		internal readonly List<IntersectionResult> m_items = new List<IntersectionResult>();
		public int Size => m_items.Count;
		public IntersectionResult this[int i] => m_items[i];
		public void Clear() => m_items.Clear();
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class Curve
	{
		/// <summary>Intersections of lines with lines and arcs (an arc within its angles, a bound line within its ends).</summary>
		public SetComparisonResult Intersect(Curve other, out IntersectionResultArray results)
		{
			results = new IntersectionResultArray();
			Line l = this as Line ?? other as Line;
			Curve o = l == this ? other : this;
			if (l == null || !(o is Line || o is Arc)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The stand-in intersects lines with lines and arcs only.");
			foreach (XYZ p in o is Line ol ? l.meet(ol) : l.meet((Arc)o)) results.m_items.Add(new IntersectionResult { XYZPoint = p });
			return results.Size > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
		}
		public Reference GetEndPointReference(int index) => Reference == null ? null : new Reference(Reference.ElementId, index == 0 ? ReferencePart.End0 : ReferencePart.End1);
		internal XYZ tangentAt(double p) => p < 0.5 ? Evaluate(p + 1e-4, true).Subtract(Evaluate(p, true)).Normalize() : Evaluate(p, true).Subtract(Evaluate(p - 1e-4, true)).Normalize();
	}

	public partial class Line
	{
		private bool within(double t) => !m_bound || (t >= -1e-9 && t <= Length + 1e-9);
		internal IEnumerable<XYZ> meet(Line o)
		{
			XYZ n = Direction.CrossProduct(o.Direction), w = o.Origin.Subtract(Origin);
			double nn = n.DotProduct(n);
			if (nn < 1e-18) yield break;
			double t = w.CrossProduct(o.Direction).DotProduct(n) / nn, s = w.CrossProduct(Direction).DotProduct(n) / nn;
			XYZ p = Origin.Add(Direction.Multiply(t));
			if (p.DistanceTo(o.Origin.Add(o.Direction.Multiply(s))) < 1e-6 && within(t) && o.within(s)) yield return p;
		}
		internal IEnumerable<XYZ> meet(Arc a)
		{
			XYZ n = a.Normal, f = Origin.Subtract(a.Center), d = Direction;
			List<double> ts = new List<double>();
			if (Math.Abs(d.DotProduct(n)) < 1e-9)
			{
				if (Math.Abs(f.DotProduct(n)) > 1e-6) yield break;
				double b = f.DotProduct(d), disc = b * b - (f.DotProduct(f) - a.Radius * a.Radius);
				if (disc < -1e-9) yield break;
				ts.Add(-b - Math.Sqrt(Math.Max(0, disc)));
				if (disc > 1e-9) ts.Add(-b + Math.Sqrt(disc));
			}
			else ts.Add(-f.DotProduct(n) / d.DotProduct(n));
			foreach (double t in ts)
			{
				XYZ p = Origin.Add(d.Multiply(t));
				if (Math.Abs(p.DistanceTo(a.Center) - a.Radius) < 1e-6 && within(t) && a.covers(p)) yield return p;
			}
		}
	}

	public partial class Arc
	{
		internal bool covers(XYZ p)
		{
			if (m_end - m_start >= 2 * Math.PI - 1e-9) return true;
			XYZ v = p.Subtract(m_center);
			double a = Math.Atan2(v.DotProduct(m_y), v.DotProduct(m_x)) - m_start;
			a -= 2 * Math.PI * Math.Floor(a / (2 * Math.PI));
			return a <= m_end - m_start + 1e-9 || a >= 2 * Math.PI - 1e-9;
		}
	}

	public partial class Transform
	{
		public static Transform CreateReflection(Plane plane)
		{
			XYZ n = plane.Normal;
			Func<XYZ, XYZ> m = v => v.Subtract(n.Multiply(2 * v.DotProduct(n)));
			return new Transform { BasisX = m(XYZ.BasisX), BasisY = m(XYZ.BasisY), BasisZ = m(XYZ.BasisZ), Origin = n.Multiply(2 * plane.Origin.DotProduct(n)) };
		}
	}

	internal enum ReferencePart { Element, End0, End1, Center }

	public partial class Reference
	{
		internal ReferencePart m_part;
		internal Reference(ElementId id, ReferencePart part) { ElementId = id; m_part = part; }
	}

	// ---------------- model curves and sketches ----------------

	public partial class ModelCurve : CurveElement
	{
		private readonly Curve m_curve;
		internal Element m_owner;
		internal ModelCurve(Document doc, Curve curve, SketchPlane sketchPlane) : base(doc)
		{
			m_curve = curve.CreateTransformed(Transform.Identity);
			SketchPlane = sketchPlane;
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
			AddParameter(BuiltInParameter.ELEM_IS_REFERENCE, StorageType.Integer);
			AddParameter(BuiltInParameter.CURVE_IS_REFERENCE_LINE, StorageType.Integer);
		}
		internal static ModelCurve create(Document doc, Curve c, SketchPlane sp, Element owner)
		{
			Geom.onPlane(sp.GetPlane(), new[] { c });
			ModelCurve mc = c is Arc ? new ModelArc(doc, c, sp) : c is Line ? new ModelLine(doc, c, sp) : new ModelCurve(doc, c, sp);
			mc.m_owner = owner;
			return doc.addElement(mc);
		}
		/// <summary>The curve as the dimensions labelled with family parameters drive it now.</summary>
		public override Curve GeometryCurve { get { Curve c = Constraints.driven(this, m_curve); c.Reference = new Reference(this); return c; } }
		public void ChangeToReferenceLine()
		{
			Document.checkModifiable();
			get_Parameter(BuiltInParameter.CURVE_IS_REFERENCE_LINE).Set(1);
			Category = Document.Settings.Categories.get_Item(BuiltInCategory.OST_ReferenceLines);
		}
		internal override bool dependsOn(Element other) => other == m_owner;
	}
	public partial class ModelLine : ModelCurve { internal ModelLine(Document doc, Curve c, SketchPlane sp) : base(doc, c, sp) { } }
	public partial class ModelArc : ModelCurve
	{
		internal ModelArc(Document doc, Curve c, SketchPlane sp) : base(doc, c, sp) { }
		public Reference CenterPointReference => new Reference(Id, ReferencePart.Center);
	}

	public partial class ModelCurveArray : IEnumerable
	{
		internal readonly List<ModelCurve> m_items = new List<ModelCurve>();
		public void Append(ModelCurve c) => m_items.Add(c);
		public int Size => m_items.Count;
		public ModelCurve this[int i] => m_items[i];
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	/// <summary>The sketch of a form: closed loops (or a path) of model curves on a sketch plane.</summary>
	public partial class Sketch : Element
	{
		internal readonly List<List<ModelCurve>> m_loops = new List<List<ModelCurve>>();
		internal Element m_owner;
		private Sketch(Document doc, SketchPlane plane) : base(doc) { SketchPlane = plane; Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_IOSSketchGrid); }
		internal static Sketch create(Document doc, SketchPlane plane, IEnumerable<IEnumerable<Curve>> loops)
		{
			Sketch s = doc.addElement(new Sketch(doc, plane));
			foreach (IEnumerable<Curve> loop in loops) s.m_loops.Add(loop.Select(c => ModelCurve.create(doc, c, plane, s)).ToList());
			return s;
		}
		public SketchPlane SketchPlane { get; }
		public CurveArrArray Profile
		{
			get
			{
				CurveArrArray r = new CurveArrArray();
				foreach (List<ModelCurve> loop in m_loops) { CurveArray a = new CurveArray(); foreach (ModelCurve mc in loop) a.Append(mc.GeometryCurve); r.Append(a); }
				return r;
			}
		}
		internal override bool dependsOn(Element other) => other == m_owner;
	}

	public partial class SweepProfile
	{
		internal SweepProfile() { }
	}
	public partial class CurveLoopsProfile : SweepProfile
	{
		internal CurveLoopsProfile(CurveArrArray profile) { Profile = profile; }
		public CurveArrArray Profile { get; set; }
	}

	// ---------------- forms ----------------

	public abstract partial class CombinableElement : Element
	{
		internal CombinableElement(Document doc) : base(doc) { }
	}

	public partial class CombinableElementArray : IEnumerable
	{
		internal readonly List<CombinableElement> m_items = new List<CombinableElement>();
		public void Append(CombinableElement e) => m_items.Add(e);
		public int Size => m_items.Count;
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	/// <summary>Forms joined into one; its voids cut its solids.</summary>
	public partial class GeomCombination : CombinableElement
	{
		internal GeomCombination(Document doc, IEnumerable<CombinableElement> members) : base(doc)
		{
			foreach (CombinableElement e in members) AllMembers.Append(e);
			Category = doc.OwnerFamily?.Category;
		}
		public CombinableElementArray AllMembers { get; } = new CombinableElementArray();
		internal override bool dependsOn(Element other) => AllMembers.m_items.Contains(other);
	}

	public abstract partial class GenericForm : CombinableElement
	{
		internal GenericForm(Document doc, bool isSolid) : base(doc)
		{
			IsSolid = isSolid;
			Category = doc.OwnerFamily?.Category;
			AddParameter(BuiltInParameter.IS_VISIBLE_PARAM, StorageType.Integer).init(1);
			AddParameter(BuiltInParameter.GEOM_VISIBILITY_PARAM, StorageType.Integer);
		}
		public bool IsSolid { get; }
		public bool Visible => Constraints.value(get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM)) != 0;
		public Category Subcategory { get; set; }
	}

	public partial class Extrusion : GenericForm
	{
		internal Extrusion(Document doc, bool isSolid, Sketch sketch, double end) : base(doc, isSolid)
		{
			Sketch = sketch;
			AddParameter(BuiltInParameter.EXTRUSION_START_PARAM, StorageType.Double).init(0.0);
			AddParameter(BuiltInParameter.EXTRUSION_END_PARAM, StorageType.Double).init(end);
			AddParameter(BuiltInParameter.EXTRUSION_END_CAP, StorageType.Integer).init(1);
		}
		public Sketch Sketch { get; }
		public double StartOffset { get => Constraints.value(get_Parameter(BuiltInParameter.EXTRUSION_START_PARAM)); set => get_Parameter(BuiltInParameter.EXTRUSION_START_PARAM).Set(value); }
		public double EndOffset { get => Constraints.value(get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM)); set => get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM).Set(value); }
		/// <summary>A solid of its planar faces, facing out: the two ends (at the start and end offsets from the sketch plane) and a side per straight edge.</summary>
		public override GeometryElement get_Geometry(Options options)
		{
			XYZ n = Sketch.SketchPlane.GetPlane().Normal;
			double lo = Math.Min(StartOffset, EndOffset), hi = Math.Max(StartOffset, EndOffset);
			List<Curve> edges = Sketch.m_loops.SelectMany(l => l).Select(c => c.GeometryCurve).ToList();
			XYZ centre = edges.Aggregate(XYZ.Zero, (a, c) => a.Add(c.GetEndPoint(0))).Divide(edges.Count);
			Solid solid = new Solid();
			solid.m_faces.m_items.Add(new PlanarFace(this, Connector.frame(centre.Add(n.Multiply(hi)), n)));
			solid.m_faces.m_items.Add(new PlanarFace(this, Connector.frame(centre.Add(n.Multiply(lo)), n.Negate())));
			foreach (Line edge in edges.OfType<Line>())
			{
				XYZ mid = edge.Evaluate(0.5, true).Add(n.Multiply((lo + hi) / 2)), side = edge.Direction.CrossProduct(n).Normalize();
				solid.m_faces.m_items.Add(new PlanarFace(this, Connector.frame(mid, side.DotProduct(mid.Subtract(centre)) < 0 ? side.Negate() : side)));
			}
			GeometryElement g = new GeometryElement();
			g.m_items.Add(solid);
			return g;
		}
	}

	/// <summary>A blend between its bottom and top sketches (both on its sketch plane), each at its offset along the plane's normal.</summary>
	public partial class Blend : GenericForm
	{
		internal Blend(Document doc, bool isSolid, Sketch bottom, Sketch top, double bottomOffset, double topOffset) : base(doc, isSolid)
		{
			BottomSketch = bottom; TopSketch = top;
			AddParameter("First End", StorageType.Double).init(bottomOffset);
			AddParameter("Second End", StorageType.Double).init(topOffset);
		}
		public Sketch BottomSketch { get; }
		public Sketch TopSketch { get; }
		public double BottomOffset { get => Constraints.value(LookupParameter("First End")); set => LookupParameter("First End").Set(value); }
		public double TopOffset { get => Constraints.value(LookupParameter("Second End")); set => LookupParameter("Second End").Set(value); }
	}

	public partial class Revolution : GenericForm
	{
		internal Revolution(Document doc, bool isSolid, Sketch sketch, ModelLine axis, double start, double end) : base(doc, isSolid)
		{
			Sketch = sketch; Axis = axis; StartAngle = start; EndAngle = end;
		}
		public Sketch Sketch { get; }
		public ModelLine Axis { get; }
		public double StartAngle { get; }
		public double EndAngle { get; }
	}

	/// <summary>A sweep of its profile (placed on its path) along the path.</summary>
	public partial class Sweep : GenericForm
	{
		internal Sweep(Document doc, bool isSolid, Sketch path, Sketch profile) : base(doc, isSolid) { PathSketch = path; ProfileSketch = profile; }
		public Sketch PathSketch { get; }
		public Sketch ProfileSketch { get; }
	}

	public partial class SweptBlend : GenericForm
	{
		internal SweptBlend(Document doc, bool isSolid, Sketch path, Sketch bottom, Sketch top) : base(doc, isSolid) { PathSketch = path; BottomSketch = bottom; TopSketch = top; }
		public Sketch PathSketch { get; }
		public Sketch BottomSketch { get; }
		public Sketch TopSketch { get; }
	}

	public partial class Document
	{
		public GeomCombination CombineElements(CombinableElementArray members)
		{
			checkModifiable();
			if (members.Size < 2 || members.m_items.Any(e => e.Document != this)) throw new Autodesk.Revit.Exceptions.ArgumentException("At least two elements of this document must be combined.");
			return addElement(new GeomCombination(this, members.m_items));
		}
	}

	// ---------------- dimensions and alignments ----------------

	/// <summary>A dimension between references (a radius when they are an arc and its centre), or a locked alignment.</summary>
	public partial class Dimension : Element
	{
		internal readonly List<Reference> m_refs;
		internal readonly bool m_alignment;
		private FamilyParameter m_label;
		internal Dimension(Document doc, View view, Curve line, IEnumerable<Reference> refs, bool alignment) : base(doc)
		{
			View = view; Curve = line; m_refs = refs.ToList(); m_alignment = alignment;
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Dimensions);
		}
		public View View { get; }
		public Curve Curve { get; }
		public ReferenceArray References { get { ReferenceArray a = new ReferenceArray(); a.m_items.AddRange(m_refs); return a; } }
		public bool IsLocked { get; set; }
		public FamilyParameter FamilyLabel
		{
			get => m_label;
			set
			{
				Document.checkModifiable();
				if (m_alignment) throw new Autodesk.Revit.Exceptions.InvalidOperationException("An alignment cannot be labelled.");
				m_label = value;
			}
		}
		/// <summary>The measured value in feet, null for an alignment.</summary>
		public double? Value => m_alignment ? (double?)null : Constraints.measure(this);
	}

	/// <summary>The stand-in's geometry of references and the parameters that drive forms.</summary>
	internal static class Constraints
	{
		/// <summary>The element parameter's value, or that of the family parameter it is associated with.</summary>
		internal static double value(Parameter p) => (p.m_associated == null ? null : valueOf(p.Element.Document, p.m_associated, 0)) ?? p.AsDouble();

		internal static double? valueOf(Document doc, FamilyParameter fp, int depth)
		{
			if (!string.IsNullOrEmpty(fp.Formula) && depth < 20)
			{
				double? v = Formula.eval(fp.Formula, n => { FamilyParameter q = doc.FamilyManager.get_Parameter(n); return q == null ? null : valueOf(doc, q, depth + 1); });
				if (v != null) return v;
			}
			FamilyType t = doc.FamilyManager?.CurrentType;
			return t == null ? null : t.AsDouble(fp) ?? t.AsInteger(fp);
		}

		private static bool isRadius(Dimension d, Element e) =>
			d.m_refs.Count == 2 && d.m_refs.All(r => r.ElementId == e.Id) && d.m_refs.Any(r => r.m_part == ReferencePart.Center) && d.m_refs.Any(r => r.m_part == ReferencePart.Element);

		/// <summary>An arc with the radius its labelled radius dimension gives.</summary>
		internal static Curve driven(ModelCurve mc, Curve c)
		{
			if (!(c is Arc a) || mc.Document == null) return c;
			foreach (Dimension d in mc.Document.elements.OfType<Dimension>().Where(d => d.FamilyLabel != null && isRadius(d, mc)))
			{
				double? r = valueOf(mc.Document, d.FamilyLabel, 0);
				if (r > 1e-9) return Arc.Create(a.Center, r.Value, a.m_start, a.m_end, a.XDirection, a.YDirection);
			}
			return c;
		}

		/// <summary>A plane, a point or a curve.</summary>
		internal static object geometry(Document doc, Reference r)
		{
			Element e = doc.GetElement(r.ElementId);
			if (e is ReferencePlane rp) return rp.GetPlane();
			if (e is ModelCurve mc)
			{
				Curve c = mc.GeometryCurve;
				switch (r.m_part)
				{
					case ReferencePart.End0: return c.GetEndPoint(0);
					case ReferencePart.End1: return c.GetEndPoint(1);
					case ReferencePart.Center: return ((Arc)c).Center;
					default: return c;
				}
			}
			if (e is Level l) return new Plane(XYZ.BasisZ, new XYZ(0, 0, l.Elevation));
			throw new Autodesk.Revit.Exceptions.ArgumentException("The reference has no geometry here.");
		}

		private static XYZ pointOf(object g) => g as XYZ ?? (g as Plane)?.Origin ?? ((Curve)g).GetEndPoint(0);

		private static double distance(object a, object b)
		{
			if (b is Plane) { object t = a; a = b; b = t; }
			if (a is Plane pl) return b is Curve c ? Math.Max(dist(pl, c.GetEndPoint(0)), dist(pl, c.GetEndPoint(1))) : dist(pl, pointOf(b));
			if (b is Line) { object t = a; a = b; b = t; }
			if (a is Line ln) { XYZ p = pointOf(b), v = p.Subtract(ln.Origin); return v.Subtract(ln.Direction.Multiply(v.DotProduct(ln.Direction))).GetLength(); }
			return pointOf(a).DistanceTo(pointOf(b));
		}
		private static double dist(Plane pl, XYZ p) => Math.Abs(p.Subtract(pl.Origin).DotProduct(pl.Normal));

		internal static double measure(Dimension d)
		{
			if (isRadius(d, d.Document.GetElement(d.m_refs[0].ElementId))) return ((Arc)((ModelCurve)d.Document.GetElement(d.m_refs[0].ElementId)).GeometryCurve).Radius;
			return distance(geometry(d.Document, d.m_refs[0]), geometry(d.Document, d.m_refs[d.m_refs.Count - 1]));
		}

		/// <summary>Both references lie on each other (planes parallel and one, points and curves on a plane or the same point).</summary>
		internal static bool aligned(Document doc, Reference r1, Reference r2)
		{
			object a = geometry(doc, r1), b = geometry(doc, r2);
			if (a is Plane p && b is Plane q && p.Normal.CrossProduct(q.Normal).GetLength() > 1e-9) return false;
			if (a is Curve && b is Curve) return true;
			return distance(a, b) < 1e-6;
		}
	}

	/// <summary>Revit formulas: + - * / ^, parentheses, numbers (with "mm"), parameter names, sqrt/abs and sin/cos/tan of degrees.</summary>
	internal class Formula
	{
		private readonly string m_s;
		private readonly Func<string, double?> m_var;
		private int m_i;
		private Formula(string s, Func<string, double?> var) { m_s = s; m_var = var; }

		internal static double? eval(string s, Func<string, double?> var)
		{
			try { Formula f = new Formula(s, var); double v = f.sum(); f.skip(); return f.m_i == s.Length ? v : (double?)null; }
			catch (FormatException) { return null; }
		}
		private void skip() { while (m_i < m_s.Length && m_s[m_i] == ' ') m_i++; }
		private bool take(char c) { skip(); if (m_i < m_s.Length && m_s[m_i] == c) { m_i++; return true; } return false; }
		private double sum()
		{
			double v = product();
			while (true) { if (take('+')) v += product(); else if (take('-')) v -= product(); else return v; }
		}
		private double product()
		{
			double v = power();
			while (true) { if (take('*')) v *= power(); else if (take('/')) v /= power(); else return v; }
		}
		private double power() { double v = factor(); return take('^') ? Math.Pow(v, power()) : v; }
		private double factor()
		{
			if (take('-')) return -factor();
			if (take('(')) { double v = sum(); if (!take(')')) throw new FormatException(); return v; }
			skip();
			int start = m_i;
			if (m_i < m_s.Length && (char.IsDigit(m_s[m_i]) || m_s[m_i] == '.'))
			{
				while (m_i < m_s.Length && (char.IsDigit(m_s[m_i]) || m_s[m_i] == '.')) m_i++;
				double v = double.Parse(m_s.Substring(start, m_i - start), CultureInfo.InvariantCulture);
				skip();
				if (m_s.Length - m_i >= 2 && m_s.Substring(m_i, 2) == "mm" && (m_s.Length == m_i + 2 || !char.IsLetterOrDigit(m_s[m_i + 2]))) { m_i += 2; v /= 304.8; }
				return v;
			}
			while (m_i < m_s.Length && (char.IsLetterOrDigit(m_s[m_i]) || m_s[m_i] == '_')) m_i++;
			string name = m_s.Substring(start, m_i - start);
			if (name.Length == 0) throw new FormatException();
			if (take('('))
			{
				double a = sum();
				if (!take(')')) throw new FormatException();
				switch (name.ToLowerInvariant())
				{
					case "sqrt": return Math.Sqrt(a);
					case "abs": return Math.Abs(a);
					case "sin": return Math.Sin(a * Math.PI / 180);
					case "cos": return Math.Cos(a * Math.PI / 180);
					case "tan": return Math.Tan(a * Math.PI / 180);
					default: throw new FormatException();
				}
			}
			return m_var(name) ?? throw new FormatException();
		}
	}

	internal static class Geom
	{
		internal const double Tol = 1e-4;
		private static IEnumerable<XYZ> points(Curve c) { yield return c.GetEndPoint(0); yield return c.Evaluate(0.5, true); yield return c.GetEndPoint(1); }
		/// <summary>Signed distance of the curves from the plane, the same for all of them or an error.</summary>
		internal static double offset(Plane pl, IEnumerable<Curve> curves)
		{
			double[] d = curves.SelectMany(points).Select(p => p.Subtract(pl.Origin).DotProduct(pl.Normal)).ToArray();
			if (d.Length == 0 || d.Any(x => Math.Abs(x - d[0]) > Tol)) throw new Autodesk.Revit.Exceptions.ArgumentException("The curves are not in a plane parallel to the sketch plane.");
			return d[0];
		}
		internal static void onPlane(Plane pl, IEnumerable<Curve> curves)
		{
			if (Math.Abs(offset(pl, curves)) > Tol) throw new Autodesk.Revit.Exceptions.ArgumentException("The curves are not in the sketch plane.");
		}
		/// <summary>A profile loop is closed: every end point meets another.</summary>
		internal static void closed(IEnumerable<Curve> loop)
		{
			List<XYZ> ends = loop.SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
			if (ends.Count == 0 || ends.Any(p => ends.Count(q => q.DistanceTo(p) < Tol) % 2 != 0))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is not a closed loop.");
		}
		internal static IEnumerable<Curve> moved(IEnumerable<Curve> curves, XYZ v) => curves.Select(c => c.CreateTransformed(Transform.CreateTranslation(v))).ToList();
		/// <summary>Places a profile given in the XY plane at the point of a path, its Z along the path.</summary>
		internal static IEnumerable<IEnumerable<Curve>> placed(CurveArrArray profile, Curve path, double at, XYZ pathNormal)
		{
			XYZ z = path.tangentAt(at), y = pathNormal.Normalize(), x = y.CrossProduct(z).Normalize();
			Transform t = Transform.Identity;
			t.Origin = path.Evaluate(at, true); t.BasisX = x; t.BasisY = z.CrossProduct(x); t.BasisZ = z;
			return profile.m_items.Select(a => a.m_items.Select(c => c.CreateTransformed(t)).ToList()).ToList();
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using System.Collections.Generic;
	using System.Linq;
	using Autodesk.Revit.DB;

	public partial class Application
	{
		public CurveLoopsProfile NewCurveLoopsProfile(CurveArrArray profile) => new CurveLoopsProfile(profile);
	}

	public partial class FamilyItemFactory
	{
		private Autodesk.Revit.DB.Document family()
		{
			m_doc.checkModifiable();
			if (!m_doc.IsFamilyDocument) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Forms can only be made in a family document.");
			return m_doc;
		}
		/// <summary>Puts a new form into the document; its sketches go with it.</summary>
		private static T own<T>(T form, params Sketch[] sketches) where T : GenericForm
		{
			form.Document.addElement(form);
			foreach (Sketch s in sketches) s.m_owner = form;
			return form;
		}
		private static IEnumerable<IEnumerable<Curve>> loops(CurveArrArray a) => a.m_items.Select(l => (IEnumerable<Curve>)l.m_items).ToList();

		public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
		{
			Autodesk.Revit.DB.Document d = family();
			foreach (CurveArray l in profile) Geom.closed(l.m_items);
			Sketch s = Sketch.create(d, sketchPlane, loops(profile));
			return own(new Extrusion(d, isSolid, s, end), s);
		}

		/// <summary>Both profiles are projected onto the sketch plane; their distances from it are the blend's offsets.</summary>
		public Blend NewBlend(bool isSolid, CurveArray topProfile, CurveArray baseProfile, SketchPlane sketchPlane)
		{
			Autodesk.Revit.DB.Document d = family();
			Plane pl = sketchPlane.GetPlane();
			Geom.closed(topProfile.m_items); Geom.closed(baseProfile.m_items);
			double top = Geom.offset(pl, topProfile.m_items), bottom = Geom.offset(pl, baseProfile.m_items);
			Sketch b = Sketch.create(d, sketchPlane, new[] { Geom.moved(baseProfile.m_items, pl.Normal.Multiply(-bottom)) });
			Sketch t = Sketch.create(d, sketchPlane, new[] { Geom.moved(topProfile.m_items, pl.Normal.Multiply(-top)) });
			return own(new Blend(d, isSolid, b, t, bottom, top), b, t);
		}

		public Revolution NewRevolution(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, Line axis, double startAngle, double endAngle)
		{
			Autodesk.Revit.DB.Document d = family();
			foreach (CurveArray l in profile) Geom.closed(l.m_items);
			Sketch s = Sketch.create(d, sketchPlane, loops(profile));
			ModelLine ax = (ModelLine)ModelCurve.create(d, axis, sketchPlane, s);
			return own(new Revolution(d, isSolid, s, ax, startAngle, endAngle), s);
		}

		public Sweep NewSweep(bool isSolid, CurveArray path, SketchPlane pathPlane, SweepProfile profile, int profileLocationCurveIndex, ProfilePlaneLocation profilePlaneLocation)
		{
			Autodesk.Revit.DB.Document d = family();
			CurveArrArray shape = ((CurveLoopsProfile)profile).Profile;
			foreach (CurveArray l in shape) Geom.closed(l.m_items);
			Sketch p = Sketch.create(d, pathPlane, new[] { path.m_items });
			double at = profilePlaneLocation == ProfilePlaneLocation.Start ? 0 : profilePlaneLocation == ProfilePlaneLocation.End ? 1 : 0.5;
			Sketch s = profileSketch(d, shape, path[profileLocationCurveIndex], at, pathPlane);
			return own(new Sweep(d, isSolid, p, s), p, s);
		}

		public SweptBlend NewSweptBlend(bool isSolid, Curve path, SketchPlane pathPlane, SweepProfile bottomProfile, SweepProfile topProfile)
		{
			Autodesk.Revit.DB.Document d = family();
			Sketch p = Sketch.create(d, pathPlane, new[] { new[] { path } });
			Sketch b = profileSketch(d, ((CurveLoopsProfile)bottomProfile).Profile, path, 0, pathPlane);
			Sketch t = profileSketch(d, ((CurveLoopsProfile)topProfile).Profile, path, 1, pathPlane);
			return own(new SweptBlend(d, isSolid, p, b, t), p, b, t);
		}

		private static Sketch profileSketch(Autodesk.Revit.DB.Document d, CurveArrArray shape, Curve path, double at, SketchPlane pathPlane)
		{
			IEnumerable<IEnumerable<Curve>> placed = Geom.placed(shape, path, at, pathPlane.GetPlane().Normal);
			SketchPlane sp = d.addElement(new SketchPlane(d, new Plane(path.tangentAt(at), path.Evaluate(at, true))));
			return Sketch.create(d, sp, placed);
		}

		public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane) => ModelCurve.create(family(), geometryCurve, sketchPlane, null);

		public ModelCurveArray NewModelCurveArray(CurveArray geometryCurveArray, SketchPlane sketchPlane)
		{
			ModelCurveArray a = new ModelCurveArray();
			foreach (Curve c in geometryCurveArray) a.Append(NewModelCurve(c, sketchPlane));
			return a;
		}

		public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView) => family().addElement(new ReferencePlane(m_doc, bubbleEnd, freeEnd, cutVec));

		public Dimension NewDimension(View view, Line line, ReferenceArray references)
		{
			Autodesk.Revit.DB.Document d = family();
			if (references.Size < 2) throw new Autodesk.Revit.Exceptions.ArgumentException("A dimension needs at least two references.");
			foreach (Reference r in references) Constraints.geometry(d, r);
			return d.addElement(new Dimension(d, view, line, references.m_items, false));
		}

		/// <summary>Locks two references that lie on each other.</summary>
		public Dimension NewAlignment(View view, Reference reference1, Reference reference2)
		{
			Autodesk.Revit.DB.Document d = family();
			if (!Constraints.aligned(d, reference1, reference2)) throw new Autodesk.Revit.Exceptions.ArgumentException("The references are not geometrically aligned.");
			return d.addElement(new Dimension(d, view, null, new[] { reference1, reference2 }, true) { IsLocked = true });
		}
	}
}
