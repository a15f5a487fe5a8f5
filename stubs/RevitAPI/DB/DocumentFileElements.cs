// Plain stand-in of the host API (see README.md, Stand-ins): the file form (DocumentFile) of texts, labels, detail and
// model curves, filled regions, sketch planes, subcategories and of families nested in a family document (their
// document, types and instances), so a family keeps them when it is saved, loaded or edited.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
	public static partial class DocumentFile
	{
		/// <summary>A number, or the name of an enum member (template files may name categories and built-in parameters).</summary>
		private static int num<T>(XAttribute a)
		{
			string v = (string)a;
			return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : (int)Enum.Parse(typeof(T), v);
		}
		private static double dbl(XElement x, string name) => double.Parse((string)x.Attribute(name), CultureInfo.InvariantCulture);
		private static ElementId id(XElement x, string name) => x.Attribute(name) == null ? ElementId.InvalidElementId : new ElementId((int)x.Attribute(name));

		private static XElement subcategories(Document doc) => new XElement("Subcategories",
			doc.Settings.Categories.m_items.Values.SelectMany(c => c.SubCategories.m_items.Values)
				.Select(c => new XElement("Subcategory", new XAttribute("parent", c.Parent.Id.IntegerValue), new XAttribute("name", c.Name))));

		private static void readSubcategories(Document doc, XElement root)
		{
			foreach (XElement s in root.Element("Subcategories")?.Elements() ?? Enumerable.Empty<XElement>())
			{
				Category parent = doc.Settings.Categories.byId(new ElementId(num<BuiltInCategory>(s.Attribute("parent"))));
				if (!parent.SubCategories.Contains((string)s.Attribute("name"))) doc.Settings.Categories.NewSubcategory(parent, (string)s.Attribute("name"));
			}
		}

		private static void writeMore(Element e, XElement x)
		{
			switch (e)
			{
				case TextElement t:
					x.Add(new XAttribute("text", t.m_text ?? ""), new XAttribute("align", (int)t.m_align), new XAttribute("base", str(t.BaseDirection)),
						new XAttribute("up", str(t.UpDirection)), new XAttribute("width", str(t.Width)));
					break;
				case CurveElement c:
					// the curve itself (an arc, not its chord), as the element gives it
					x.Attribute("curve")?.Remove();
					if (c.GeometryCurve is Arc a)
						x.Add(new XAttribute("arc", str(a.m_center) + ";" + str(a.m_x) + ";" + str(a.m_y) + ";" + str(a.m_radius) + " " + str(a.m_start) + " " + str(a.m_end)));
					else
						x.Add(new XAttribute("curve", str(c.GeometryCurve.GetEndPoint(0)) + ";" + str(c.GeometryCurve.GetEndPoint(1))));
					if (c.SketchPlane != null) x.Add(new XAttribute("sketchPlane", c.SketchPlane.Id.IntegerValue));
					break;
				case SketchPlane sp:
					x.Add(new XAttribute("origin", str(sp.GetPlane().Origin)), new XAttribute("normal", str(sp.GetPlane().Normal)));
					break;
				case Family f when f.m_source != null:
					x.Add(new XAttribute("placement", f.FamilyPlacementType), new XElement("Source", toXml(f.m_source)));
					break;
				case FamilySymbol s:
					x.Add(new XAttribute("family", s.Family.Id.IntegerValue));
					break;
				case FamilyInstance i:
					x.Add(new XAttribute("symbol", i.Symbol.Id.IntegerValue), i.Host != null ? new XAttribute("host", i.Host.Id.IntegerValue) : null,
						new XAttribute("rotation", str(i.m_rotation.BasisX) + ";" + str(i.m_rotation.BasisY) + ";" + str(i.m_rotation.BasisZ)));
					break;
			}
			if (e is TextElement || e is CurveElement || e is FilledRegion)
				x.Add(e.OwnerViewId != ElementId.InvalidElementId ? new XAttribute("view", e.OwnerViewId.IntegerValue) : null,
					e.GetTypeId() != ElementId.InvalidElementId ? new XAttribute("type", e.GetTypeId().IntegerValue) : null);
		}

		private static Element makeMore(Document doc, XElement x)
		{
			Element e = null;
			switch ((string)x.Attribute("class"))
			{
				case "TextElement":
				case "TextNote":
					TextElement t = (string)x.Attribute("class") == "TextNote" ? new TextNote(doc) : new TextElement(doc);
					t.m_text = (string)x.Attribute("text") ?? "";
					if (x.Attribute("align") != null) t.m_align = (TextAlignFlags)(int)x.Attribute("align");
					if (x.Attribute("base") != null) { t.BaseDirection = xyz((string)x.Attribute("base")); t.UpDirection = xyz((string)x.Attribute("up")); }
					if (x.Attribute("width") != null) t.Width = dbl(x, "width");
					e = t;
					break;
				case "TextElementType": e = new TextElementType(doc); break;
				case "TextNoteType": e = new TextNoteType(doc); break;
				case "FilledRegionType": e = new FilledRegionType(doc); break;
				case "FilledRegion": e = new FilledRegion(doc); break;
				case "DetailCurve":
				case "DetailLine":
				case "DetailArc":
				case "ModelCurve":
				case "ModelLine":
				case "ModelArc":
					Curve c;
					if (x.Attribute("arc") != null)
					{
						string[] a = ((string)x.Attribute("arc")).Split(';');
						double[] r = a[3].Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
						c = Arc.Create(xyz(a[0]), r[0], r[1], r[2], xyz(a[1]), xyz(a[2]));
						x.Attribute("arc").Remove();
					}
					else
					{
						string[] p = ((string)x.Attribute("curve")).Split(';');
						c = Line.CreateBound(xyz(p[0]), xyz(p[1]));
						x.Attribute("curve").Remove();
					}
					SketchPlane sp = doc.GetElement(id(x, "sketchPlane")) as SketchPlane;
					e = ((string)x.Attribute("class")).StartsWith("Model") ? (c is Arc ? new ModelArc(doc, c, sp) : (Element)new ModelLine(doc, c, sp)) : DetailCurve.create(doc, c, id(x, "view"));
					break;
				case "SketchPlane":
					e = new SketchPlane(doc, new Plane(xyz((string)x.Attribute("normal")), xyz((string)x.Attribute("origin"))));
					break;
				case "Family":
					Family f = new Family(doc);
					if (x.Attribute("placement") != null) f.FamilyPlacementType = (FamilyPlacementType)Enum.Parse(typeof(FamilyPlacementType), (string)x.Attribute("placement"));
					XElement src = x.Element("Source")?.Elements().FirstOrDefault();
					if (src != null)
					{
						f.m_source = fromXml(doc.Application, src, "");
						doc.Application?.m_documents.Remove(f.m_source);
					}
					e = f;
					break;
				case "FamilySymbol":
				case "AnnotationSymbolType":
					Family fam = (Family)doc.GetElement(id(x, "family"));
					e = (string)x.Attribute("class") == "FamilySymbol" ? new FamilySymbol(doc, fam) : new AnnotationSymbolType(doc, fam);
					break;
				case "FamilyInstance":
				case "AnnotationSymbol":
					FamilySymbol s = (FamilySymbol)doc.GetElement(id(x, "symbol"));
					XYZ at = xyz((string)x.Attribute("point"));
					FamilyInstance i = (string)x.Attribute("class") == "FamilyInstance" ? new FamilyInstance(doc, s, at) : new AnnotationSymbol(doc, s, at);
					i.Host = doc.GetElement(id(x, "host"));
					string[] b = ((string)x.Attribute("rotation")).Split(';');
					i.m_rotation = new Transform(Transform.Identity) { BasisX = xyz(b[0]), BasisY = xyz(b[1]), BasisZ = xyz(b[2]) };
					e = i;
					break;
			}
			if (e is TextElement || e is CurveElement || e is FilledRegion)
			{
				e.OwnerViewId = id(x, "view");
				e.m_typeId = id(x, "type");
			}
			return e;
		}
	}
}
