// Additions to the plain stand-in of the host API (see README.md, Stand-ins) for the PelleTix DXF commands:
// importing a DXF drawing. The DXF text (group code / value lines) is read for real: the LINE, ARC and CIRCLE
// entities of its ENTITIES section become model curves on the view's level plane, owned by one ImportInstance
// (deleting it deletes them). Lengths are in the drawing's unit ($INSUNITS; unknown: mm).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Autodesk.Revit.DB
{
	public partial class DWGImportOptions
	{
	}

	/// <summary>An imported drawing; its curves are model curves of the document.</summary>
	public partial class ImportInstance : Element
	{
		internal ImportInstance(Document doc) : base(doc) { }
	}

	public partial class Document
	{
		public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
		{
			checkModifiable();
			elementId = ElementId.InvalidElementId;
			if (!File.Exists(file)) throw new Autodesk.Revit.Exceptions.ArgumentException("The file " + file + " does not exist.");
			List<KeyValuePair<int, string>> pairs = new List<KeyValuePair<int, string>>();
			string[] lines = File.ReadAllLines(file);
			for (int i = 0; i + 1 < lines.Length; i += 2)
			{
				if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code)) return false;
				pairs.Add(new KeyValuePair<int, string>(code, lines[i + 1].Trim()));
			}
			double scale = unitInFeet(pairs);
			int start = pairs.FindIndex(p => p.Key == 2 && p.Value == "ENTITIES");
			if (start < 0) return false;

			SketchPlane plane = SketchPlane.Create(this, new Plane(XYZ.BasisZ, new XYZ(0, 0, pDBView?.GenLevel?.Elevation ?? 0)));
			ImportInstance import = addElement(new ImportInstance(this) { Name = Path.GetFileName(file) });
			for (int i = start + 1; i < pairs.Count && !(pairs[i].Key == 0 && pairs[i].Value == "ENDSEC"); )
			{
				string kind = pairs[i].Value;
				Dictionary<int, double> v = new Dictionary<int, double>();
				for (i++; i < pairs.Count && pairs[i].Key != 0; i++)
					if (double.TryParse(pairs[i].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) v[pairs[i].Key] = d;
				Curve c = entityCurve(kind, v, scale, plane.GetPlane().Origin.Z);
				if (c != null) ModelCurve.create(this, c, plane, import);
			}
			elementId = import.Id;
			return true;
		}

		private static Curve entityCurve(string kind, Dictionary<int, double> v, double scale, double z)
		{
			double g(int code) => v.TryGetValue(code, out double d) ? d : 0;
			XYZ p(int x) => new XYZ(g(x) * scale, g(x + 10) * scale, z);
			switch (kind)
			{
				case "LINE":
					return p(10).IsAlmostEqualTo(p(11)) ? null : Line.CreateBound(p(10), p(11));
				case "ARC":
				case "CIRCLE":
					double start = kind == "ARC" ? g(50) * Math.PI / 180 : 0, end = kind == "ARC" ? g(51) * Math.PI / 180 : 2 * Math.PI;
					if (end <= start) end += 2 * Math.PI;
					return Arc.Create(p(10), g(40) * scale, start, end, XYZ.BasisX, XYZ.BasisY);
				default:
					return null;
			}
		}

		/// <summary>One drawing unit in feet, by the header's $INSUNITS (1 in, 2 ft, 5 cm, 6 m, else mm).</summary>
		private static double unitInFeet(List<KeyValuePair<int, string>> pairs)
		{
			int i = pairs.FindIndex(p => p.Key == 9 && p.Value == "$INSUNITS");
			switch (i >= 0 && i + 1 < pairs.Count ? pairs[i + 1].Value : "4")
			{
				case "1": return 1.0 / 12;
				case "2": return 1;
				case "5": return 10 / 304.8;
				case "6": return 1000 / 304.8;
				default: return 1 / 304.8;
			}
		}
	}
}
