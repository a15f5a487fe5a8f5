// Plain stand-in of the host API (see README.md, Stand-ins): curve elements on sketch planes and scaled transforms,
// which the 2D symbols need.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	/// <summary>An element that is one curve (its location curve).</summary>
	public partial class CurveElement : Element
	{
		internal CurveElement(Document doc) : base(doc) { }
		internal CurveElement(Document doc, Curve c) : base(doc) { Location = new LocationCurve(c); }
		public virtual Curve GeometryCurve => ((LocationCurve)Location).Curve;
		public SketchPlane SketchPlane { get; internal set; }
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

}
