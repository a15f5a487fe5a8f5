// Plain stand-in of the host API (see README.md, Stand-ins): what the Caldalix add-in adds. An instance's
// elevation from its level, set as a parameter, moves the instance (and so its connectors) up or down.
namespace Autodesk.Revit.DB
{
	public partial class Element
	{
		/// <summary>Called after one of the element's parameters was set through the API.</summary>
		internal virtual void parameterSet(Parameter p) { }
	}

	public partial class FamilyInstance
	{
		internal override void parameterSet(Parameter p)
		{
			if (p.Id.IntegerValue != (int)BuiltInParameter.INSTANCE_ELEVATION_PARAM || !(Location is LocationPoint lp)) return;
			lp.Point = new XYZ(lp.Point.X, lp.Point.Y, (Level?.Elevation ?? 0) + p.AsDouble());
		}
	}
}
