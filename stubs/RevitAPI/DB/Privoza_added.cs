// Plain stand-in of the host API (see README.md, Stand-ins): what the Privoza add-in (002) calls to insert a
// silencer into a duct run: breaking a duct in two, duct ends that follow their end connectors, instance
// connectors that follow the instance when the document regenerates and let go when it is deleted, and
// elbows with a size (the ducts are cut back for them, as the host does).
using System;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
	public partial class FamilyInstance
	{
		/// <summary>Regeneration puts the connectors where the instance now is.</summary>
		internal override void regenerate()
		{
			if (m_mepModel != null) refreshConnectors();
		}

		/// <summary>A deleted instance's connectors are no longer connected to anything.</summary>
		internal override void onDeleted()
		{
			if (m_mepModel != null)
				foreach (Connector c in m_mepModel.ConnectorManager.m_connectors) foreach (Connector o in c.m_refs.ToList()) o.m_refs.Remove(c);
		}
	}

	public abstract partial class MEPCurve
	{
		/// <summary>An end connector set to a new origin takes the curve's end with it.</summary>
		internal void moveEnd(Connector c, XYZ p)
		{
			int i = ConnectorManager?.m_connectors.IndexOf(c) ?? -1;
			if (i < 0 || !(Location is LocationCurve lc)) return;
			XYZ p0 = lc.Curve.GetEndPoint(0), p1 = lc.Curve.GetEndPoint(1);
			if ((i == 0 ? p0 : p1).IsAlmostEqualTo(p)) return;
			lc.Curve = i == 0 ? Line.CreateBound(p, p1) : Line.CreateBound(p0, p);
		}
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public static partial class MechanicalUtils
	{
		/// <summary>
		/// Breaks the duct in two at the point: the duct keeps the part from its start to the point; a new duct of
		/// its type, level, size and system takes the rest and whatever the duct's end was connected to. The two
		/// parts are not connected to each other. Returns the new duct's id.
		/// </summary>
		public static ElementId BreakCurve(Document document, ElementId ductId, XYZ ptBreak)
		{
			document.checkModifiable();
			Duct duct = document.GetElement(ductId) as Duct ?? throw new Autodesk.Revit.Exceptions.ArgumentException("ductId is not a duct of the document.");
			Curve c = ((LocationCurve)duct.Location).Curve;
			XYZ p0 = c.GetEndPoint(0), p1 = c.GetEndPoint(1);
			IntersectionResult at = c.Project(ptBreak);
			if (at.Distance > 1e-6 || at.XYZPoint.DistanceTo(p0) < 1e-6 || at.XYZPoint.DistanceTo(p1) < 1e-6)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The point is not inside the duct.");
			Duct rest = document.addElement(new Duct(document, at.XYZPoint, p1, duct.ConnectorManager.m_connectors[0].Shape) { Name = duct.Name });
			rest.copyParamsFrom(duct);
			rest.m_typeId = duct.m_typeId; rest.LevelId = duct.LevelId; rest.ReferenceLevel = duct.ReferenceLevel;
			for (int i = 0; i < 2; i++)
			{
				Connector from = duct.ConnectorManager.m_connectors[i], to = rest.ConnectorManager.m_connectors[i];
				to.Radius = from.Radius; to.Width = from.Width; to.Height = from.Height; to.DuctSystemType = from.DuctSystemType;
				from.MEPSystem?.join(to);
			}
			Connector end = duct.ConnectorManager.m_connectors[1];
			foreach (Connector o in end.m_refs.ToList())
			{
				end.DisconnectFrom(o);
				rest.ConnectorManager.m_connectors[1].ConnectTo(o);
			}
			((LocationCurve)duct.Location).Curve = Line.CreateBound(p0, at.XYZPoint);
			duct.regenerate();
			return rest.Id;
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class Document
	{
		/// <summary>
		/// Room for an elbow between two curve ends that meet: each end is cut back along its curve by the bend's
		/// tangent length (bend radius = the size, times tan of half the deflection); the elbow stands at the corner.
		/// </summary>
		private static XYZ cutBackForElbow(Connector a, Connector b)
		{
			XYZ corner = a.Origin;
			if (!(a.Owner is MEPCurve) || !(b.Owner is MEPCurve) || !corner.IsAlmostEqualTo(b.Origin, 1e-6)) return null;
			double deflection = Math.PI - a.CoordinateSystem.BasisZ.AngleTo(b.CoordinateSystem.BasisZ);
			double radius = a.Shape == ConnectorProfileType.Round ? 2 * a.Radius : a.Width;
			double cut = radius * Math.Tan(deflection / 2);
			if (cut < 1e-6) return null;
			a.Origin = corner.Subtract(a.CoordinateSystem.BasisZ.Multiply(cut));
			b.Origin = corner.Subtract(b.CoordinateSystem.BasisZ.Multiply(cut));
			return corner;
		}
	}
}
