// Plain stand-in of the host API (see README.md, Stand-ins): geometry types that compute for real.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public partial class XYZ
	{
		public static readonly XYZ Zero = new XYZ(0, 0, 0);
		public static readonly XYZ BasisX = new XYZ(1, 0, 0);
		public static readonly XYZ BasisY = new XYZ(0, 1, 0);
		public static readonly XYZ BasisZ = new XYZ(0, 0, 1);
		public XYZ() { }
		public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
		public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
		public XYZ Normalize() { double l = GetLength(); return l < 1e-12 ? new XYZ(X, Y, Z) : new XYZ(X / l, Y / l, Z / l); }
		public XYZ Add(XYZ o) => new XYZ(X + o.X, Y + o.Y, Z + o.Z);
		public XYZ Subtract(XYZ o) => new XYZ(X - o.X, Y - o.Y, Z - o.Z);
		public XYZ Multiply(double v) => new XYZ(X * v, Y * v, Z * v);
		public XYZ Divide(double v) => new XYZ(X / v, Y / v, Z / v);
		public XYZ Negate() => new XYZ(-X, -Y, -Z);
		public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
		public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
		public double DistanceTo(XYZ o) => Subtract(o).GetLength();
		public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
		public bool IsAlmostEqualTo(XYZ o, double tol) => DistanceTo(o) <= tol;
		public bool IsZeroLength() => GetLength() < 1e-9;
		public double AngleTo(XYZ o)
		{
			double d = GetLength() * o.GetLength();
			if (d < 1e-12) return 0;
			return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(o) / d)));
		}
		public double AngleOnPlaneTo(XYZ right, XYZ normal)
		{
			XYZ a = this.Subtract(normal.Multiply(DotProduct(normal)));
			XYZ b = right.Subtract(normal.Multiply(right.DotProduct(normal)));
			double ang = Math.Atan2(normal.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
			return ang < 0 ? ang + 2 * Math.PI : ang;
		}
		public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
		public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
		public static XYZ operator -(XYZ a) => a.Negate();
		public static XYZ operator *(XYZ a, double v) => a.Multiply(v);
		public static XYZ operator *(double v, XYZ a) => a.Multiply(v);
		public static XYZ operator /(XYZ a, double v) => a.Divide(v);
		public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.######}, {1:0.######}, {2:0.######})", X, Y, Z);
	}

	public partial class UV
	{
		public UV() { }
		public UV(double u, double v) { U = u; V = v; }
		public double U { get; }
		public double V { get; }
	}

	public partial class Transform
	{
		public Transform(Transform t) { Origin = t.Origin; BasisX = t.BasisX; BasisY = t.BasisY; BasisZ = t.BasisZ; }
		private Transform() { }
		public static Transform Identity => new Transform();
		public XYZ Origin { get; set; } = XYZ.Zero;
		public XYZ BasisX { get; set; } = XYZ.BasisX;
		public XYZ BasisY { get; set; } = XYZ.BasisY;
		public XYZ BasisZ { get; set; } = XYZ.BasisZ;
		public XYZ OfVector(XYZ v) => BasisX.Multiply(v.X).Add(BasisY.Multiply(v.Y)).Add(BasisZ.Multiply(v.Z));
		public XYZ OfPoint(XYZ p) => Origin.Add(OfVector(p));
		public Transform Multiply(Transform right)
		{
			return new Transform { Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ) };
		}
		public static Transform operator *(Transform a, Transform b) => a.Multiply(b);
		public Transform Inverse
		{
			get
			{
				// orthonormal bases only: the inverse is the transpose
				XYZ ix = new XYZ(BasisX.X, BasisY.X, BasisZ.X);
				XYZ iy = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y);
				XYZ iz = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z);
				Transform t = new Transform { BasisX = ix, BasisY = iy, BasisZ = iz };
				t.Origin = t.OfVector(Origin).Negate();
				return t;
			}
		}
		public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };
		public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);
		public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
		{
			XYZ u = axis.Normalize();
			double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
			Transform r = new Transform
			{
				BasisX = new XYZ(t * u.X * u.X + c, t * u.X * u.Y + s * u.Z, t * u.X * u.Z - s * u.Y),
				BasisY = new XYZ(t * u.X * u.Y - s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z + s * u.X),
				BasisZ = new XYZ(t * u.X * u.Z + s * u.Y, t * u.Y * u.Z - s * u.X, t * u.Z * u.Z + c)
			};
			r.Origin = origin.Subtract(r.OfVector(origin));
			return r;
		}
	}

	public partial class Plane
	{
		public Plane(XYZ normal, XYZ origin) { Normal = normal.Normalize(); Origin = origin; XVec = AnyPerpendicular(Normal); YVec = Normal.CrossProduct(XVec); }
		public Plane(XYZ xVec, XYZ yVec, XYZ origin) { XVec = xVec.Normalize(); YVec = yVec.Normalize(); Origin = origin; Normal = XVec.CrossProduct(YVec).Normalize(); }
		public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);
		public static Plane CreateByThreePoints(XYZ a, XYZ b, XYZ c) => new Plane(b.Subtract(a).CrossProduct(c.Subtract(a)), a);
		public XYZ Normal { get; }
		public XYZ Origin { get; }
		public XYZ XVec { get; }
		public XYZ YVec { get; }
		internal static XYZ AnyPerpendicular(XYZ n)
		{
			XYZ a = Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
			XYZ x = a.CrossProduct(n).Normalize();
			if (Math.Abs(n.Z) > 0.9) x = n.CrossProduct(XYZ.BasisY).Normalize().Negate();
			if (n.IsAlmostEqualTo(XYZ.BasisZ)) x = XYZ.BasisX;
			return x;
		}
	}

	public abstract partial class GeometryObject { }

	public abstract partial class Curve : GeometryObject
	{
		public Reference Reference { get; internal set; }
		public abstract XYZ Evaluate(double parameter, bool normalized);
		public XYZ GetEndPoint(int index) => index == 0 ? Evaluate(0, true) : Evaluate(1, true);
		public abstract double Length { get; }
		public virtual bool IsCyclic => false;
		public abstract Curve CreateTransformed(Transform t);
		public abstract Curve CreateReversed();
		public double ApproximateLength => Length;
		public virtual IntersectionResult Project(XYZ point)
		{
			// sampled nearest point
			double best = double.MaxValue, bp = 0;
			for (int i = 0; i <= 200; i++)
			{
				double d = Evaluate(i / 200.0, true).DistanceTo(point);
				if (d < best) { best = d; bp = i / 200.0; }
			}
			return new IntersectionResult { XYZPoint = Evaluate(bp, true), Parameter = bp, Distance = best };
		}
		public XYZ this[int i] => GetEndPoint(i);
	}

	public partial class IntersectionResult
	{
		public XYZ XYZPoint { get; set; }
		public double Parameter { get; set; }
		public double Distance { get; set; }
	}

	public partial class Line : Curve
	{
		private XYZ m_p0, m_p1;
		private bool m_bound = true;
		protected Line(XYZ p0, XYZ p1, bool bound) { m_p0 = p0; m_p1 = p1; m_bound = bound; }
		public static Line CreateBound(XYZ p0, XYZ p1)
		{
			if (p0.DistanceTo(p1) < 1e-6) throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
			return new Line(p0, p1, true);
		}
		public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, origin.Add(direction.Normalize()), false);
		public XYZ Origin => m_p0;
		public XYZ Direction => m_p1.Subtract(m_p0).Normalize();
		public override double Length => m_p0.DistanceTo(m_p1);
		public override XYZ Evaluate(double p, bool normalized) => normalized ? m_p0.Add(m_p1.Subtract(m_p0).Multiply(p)) : m_p0.Add(Direction.Multiply(p));
		public override Curve CreateTransformed(Transform t) => new Line(t.OfPoint(m_p0), t.OfPoint(m_p1), m_bound);
		public override Curve CreateReversed() => new Line(m_p1, m_p0, m_bound);
		public override IntersectionResult Project(XYZ point)
		{
			XYZ d = m_p1.Subtract(m_p0);
			double t = Math.Max(0, Math.Min(1, point.Subtract(m_p0).DotProduct(d) / d.DotProduct(d)));
			XYZ p = Evaluate(t, true);
			return new IntersectionResult { XYZPoint = p, Parameter = t, Distance = p.DistanceTo(point) };
		}
	}

	public partial class Arc : Curve
	{
		internal XYZ m_center, m_x, m_y;
		internal double m_radius, m_start, m_end;
		protected Arc() { }
		public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
		{
			// circle through three points
			XYZ a = end0, b = pointOnArc, c = end1;
			XYZ ab = b.Subtract(a), ac = c.Subtract(a);
			XYZ n = ab.CrossProduct(ac);
			if (n.GetLength() < 1e-12) throw new Autodesk.Revit.Exceptions.ArgumentException("The points are collinear.");
			XYZ center = a.Add(n.CrossProduct(ab).Multiply(ac.DotProduct(ac)).Add(ac.CrossProduct(n).Multiply(ab.DotProduct(ab))).Divide(2 * n.DotProduct(n)));
			XYZ nz = n.Normalize();
			XYZ x = a.Subtract(center).Normalize();
			XYZ y = nz.CrossProduct(x);
			Arc arc = new Arc { m_center = center, m_x = x, m_y = y, m_radius = a.DistanceTo(center), m_start = 0 };
			arc.m_end = arc.angleOf(c);
			return arc;
		}
		public static Arc Create(Plane plane, double radius, double startAngle, double endAngle) =>
			Create(plane.Origin, radius, startAngle, endAngle, plane.XVec, plane.YVec);
		public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) =>
			new Arc { m_center = center, m_radius = radius, m_start = startAngle, m_end = endAngle, m_x = xAxis.Normalize(), m_y = yAxis.Normalize() };
		private double angleOf(XYZ p)
		{
			XYZ v = p.Subtract(m_center);
			double a = Math.Atan2(v.DotProduct(m_y), v.DotProduct(m_x));
			return a <= 1e-12 ? a + 2 * Math.PI : a;
		}
		public XYZ Center => m_center;
		public double Radius => m_radius;
		public XYZ Normal => m_x.CrossProduct(m_y);
		public XYZ XDirection => m_x;
		public XYZ YDirection => m_y;
		public override bool IsCyclic => true;
		public override double Length => m_radius * Math.Abs(m_end - m_start);
		public override XYZ Evaluate(double p, bool normalized)
		{
			double a = normalized ? m_start + (m_end - m_start) * p : p;
			return m_center.Add(m_x.Multiply(m_radius * Math.Cos(a))).Add(m_y.Multiply(m_radius * Math.Sin(a)));
		}
		public override Curve CreateTransformed(Transform t) =>
			new Arc { m_center = t.OfPoint(m_center), m_x = t.OfVector(m_x), m_y = t.OfVector(m_y), m_radius = m_radius, m_start = m_start, m_end = m_end };
		public override Curve CreateReversed() =>
			new Arc { m_center = m_center, m_x = m_x, m_y = m_y.Negate(), m_radius = m_radius, m_start = -m_end, m_end = -m_start };
	}

	public partial class Ellipse : Curve
	{
		private XYZ m_center, m_x, m_y;
		private double m_rx, m_ry, m_start, m_end;
		public static Ellipse Create(XYZ center, double xRadius, double yRadius, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter) =>
			new Ellipse { m_center = center, m_rx = xRadius, m_ry = yRadius, m_x = xAxis.Normalize(), m_y = yAxis.Normalize(), m_start = startParameter, m_end = endParameter };
		public XYZ Center => m_center;
		public override double Length => Math.PI * (3 * (m_rx + m_ry) - Math.Sqrt((3 * m_rx + m_ry) * (m_rx + 3 * m_ry))) * Math.Abs(m_end - m_start) / (2 * Math.PI);
		public override XYZ Evaluate(double p, bool normalized)
		{
			double a = normalized ? m_start + (m_end - m_start) * p : p;
			return m_center.Add(m_x.Multiply(m_rx * Math.Cos(a))).Add(m_y.Multiply(m_ry * Math.Sin(a)));
		}
		public override Curve CreateTransformed(Transform t) =>
			new Ellipse { m_center = t.OfPoint(m_center), m_x = t.OfVector(m_x), m_y = t.OfVector(m_y), m_rx = m_rx, m_ry = m_ry, m_start = m_start, m_end = m_end };
		public override Curve CreateReversed() =>
			new Ellipse { m_center = m_center, m_x = m_x, m_y = m_y.Negate(), m_rx = m_rx, m_ry = m_ry, m_start = -m_end, m_end = -m_start };
	}

	public partial class CurveArray : IEnumerable
	{
		internal readonly List<Curve> m_items = new List<Curve>();
		public void Append(Curve c) => m_items.Add(c);
		public void Insert(Curve c, int index) => m_items.Insert(index, c);
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public void Clear() => m_items.Clear();
		public Curve this[int i] { get => m_items[i]; set => m_items[i] = value; }
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}


	public partial class CurveArrArray : IEnumerable
	{
		internal readonly List<CurveArray> m_items = new List<CurveArray>();
		public void Append(CurveArray c) => m_items.Add(c);
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public void Clear() => m_items.Clear();
		public CurveArray this[int i] { get => m_items[i]; set => m_items[i] = value; }
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class CurveLoop : IEnumerable<Curve>
	{
		internal readonly List<Curve> m_items = new List<Curve>();
		public static CurveLoop Create(IList<Curve> curves) { CurveLoop l = new CurveLoop(); l.m_items.AddRange(curves); return l; }
		public void Append(Curve c) => m_items.Add(c);
		public static CurveLoop CreateViaOffset(CurveLoop loop, double offset, XYZ normal)
		{
			// straight segments moved sideways by offset in the plane of the normal
			CurveLoop r = new CurveLoop();
			foreach (Curve c in loop.m_items)
			{
				XYZ d = c.GetEndPoint(1).Subtract(c.GetEndPoint(0)).Normalize();
				XYZ side = d.CrossProduct(normal).Normalize().Multiply(offset);
				r.m_items.Add(c.CreateTransformed(Transform.CreateTranslation(side)));
			}
			return r;
		}
		public IEnumerator<Curve> GetEnumerator() => m_items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class BoundingBoxXYZ
	{
		public XYZ Min { get; set; } = XYZ.Zero;
		public XYZ Max { get; set; } = XYZ.Zero;
		public Transform Transform { get; set; } = Transform.Identity;
	}

	public partial class Reference
	{
		public Reference(Element element) { ElementId = element.Id; }
		public ElementId ElementId { get; internal set; }
		public XYZ GlobalPoint { get; internal set; }
	}

	public partial class ReferenceArray : IEnumerable
	{
		internal readonly List<Reference> m_items = new List<Reference>();
		public void Append(Reference r) => m_items.Add(r);
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public Reference this[int i] => m_items[i];
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}
}
