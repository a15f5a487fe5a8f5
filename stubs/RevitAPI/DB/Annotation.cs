// Plain stand-in of the host API (see README.md, Stand-ins): annotation in family documents: text notes and labels
// with their types, detail curves, filled regions, moving and rotating elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	[Flags]
	public enum TextAlignFlags
	{
		TEF_ALIGN_TOP = 0x200, TEF_ALIGN_BOTTOM = 0x400, TEF_ALIGN_MIDDLE = 0x800,
		TEF_ALIGN_LEFT = 0x40, TEF_ALIGN_CENTER = 0x80, TEF_ALIGN_RIGHT = 0x100
	}

	/// <summary>A text in a view: a text note, or a label of a family document (its text the parameter name).</summary>
	public partial class TextElement : Element
	{
		internal TextElement(Document doc) : base(doc) { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_TextNotes); }
		internal string m_text = "";
		internal TextAlignFlags m_align = TextAlignFlags.TEF_ALIGN_LEFT | TextAlignFlags.TEF_ALIGN_TOP;
		public string Text { get => m_text; set { Document.checkModifiable(); m_text = value; } }
		public XYZ Coord => ((LocationPoint)Location).Point;
		public XYZ BaseDirection { get; internal set; } = XYZ.BasisX;
		public XYZ UpDirection { get; internal set; } = XYZ.BasisY;
		public double Width { get; set; }
		public TextElementType Symbol => Document.GetElement(GetTypeId()) as TextElementType;
	}

	public partial class TextNote : TextElement
	{
		internal TextNote(Document doc) : base(doc) { }
		public TextNoteType TextNoteType { get => Symbol as TextNoteType; set { Document.checkModifiable(); ChangeTypeId(value.Id); } }
	}

	public partial class TextElementType : ElementType
	{
		internal TextElementType(Document doc) : base(doc) { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_TextNotes); }
	}

	public partial class TextNoteType : TextElementType
	{
		internal TextNoteType(Document doc) : base(doc) { }
	}

	/// <summary>A curve drawn in one view; a DetailLine or DetailArc as its curve is.</summary>
	public partial class DetailCurve : CurveElement
	{
		internal DetailCurve(Document doc, Curve c, ElementId viewId) : base(doc, c)
		{
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
			OwnerViewId = viewId;
		}
		internal static DetailCurve create(Document doc, Curve c, ElementId viewId) =>
			c is Line ? new DetailLine(doc, c, viewId) : c is Arc ? new DetailArc(doc, c, viewId) : new DetailCurve(doc, c, viewId);
	}
	public partial class DetailLine : DetailCurve { internal DetailLine(Document doc, Curve c, ElementId viewId) : base(doc, c, viewId) { } }
	public partial class DetailArc : DetailCurve { internal DetailArc(Document doc, Curve c, ElementId viewId) : base(doc, c, viewId) { } }

	public partial class DetailCurveArray : IEnumerable
	{
		internal readonly List<DetailCurve> m_items = new List<DetailCurve>();
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class FilledRegionType : ElementType
	{
		internal FilledRegionType(Document doc) : base(doc) { }
	}

	/// <summary>A region of a view filled with its type's pattern, bounded by closed curve loops.</summary>
	public partial class FilledRegion : Element
	{
		internal FilledRegion(Document doc) : base(doc) { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_FilledRegion); }
		internal readonly List<CurveLoop> m_loops = new List<CurveLoop>();
		public IList<CurveLoop> GetBoundaries() => m_loops.ToList();

		public static FilledRegion Create(Document doc, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
		{
			doc.checkModifiable();
			if (!(doc.GetElement(typeId) is FilledRegionType)) throw new Autodesk.Revit.Exceptions.ArgumentException("typeId is not a filled region type.");
			if (!(doc.GetElement(viewId) is View)) throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view.");
			if (boundaries.Count == 0 || boundaries.Any(l => !closed(l))) throw new Autodesk.Revit.Exceptions.ArgumentException("The boundaries are not closed loops.");
			FilledRegion r = new FilledRegion(doc) { OwnerViewId = viewId };
			r.m_typeId = typeId;
			r.m_loops.AddRange(boundaries);
			return doc.addElement(r);
		}
		private static bool closed(CurveLoop l)
		{
			List<Curve> c = l.m_items;
			if (c.Count == 0) return false;
			if (c.Count == 1) return c[0].GetEndPoint(0).IsAlmostEqualTo(c[0].GetEndPoint(1), 1e-6);
			for (int i = 0; i < c.Count; i++)
				if (!c[i].GetEndPoint(1).IsAlmostEqualTo(c[(i + 1) % c.Count].GetEndPoint(0), 1e-6)) return false;
			return true;
		}
	}

	public static partial class ElementTransformUtils
	{
		public static void MoveElement(Document doc, ElementId id, XYZ translation) => transform(doc, id, Transform.CreateTranslation(translation));
		public static void RotateElement(Document doc, ElementId id, Line axis, double angle) => transform(doc, id, Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));

		private static void transform(Document doc, ElementId id, Transform t)
		{
			doc.checkModifiable();
			Element e = doc.GetElement(id) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
			switch (e.Location)
			{
				case LocationPoint lp: lp.Point = t.OfPoint(lp.Point); break;
				case LocationCurve lc: lc.Curve = lc.Curve.CreateTransformed(t); break;
			}
			Transform r = new Transform(t) { Origin = XYZ.Zero };
			switch (e)
			{
				case FamilyInstance fi:
					fi.m_rotation = r.Multiply(fi.m_rotation);
					((LocationPoint)fi.Location).Rotation = XYZ.BasisX.AngleOnPlaneTo(fi.m_rotation.BasisX, XYZ.BasisZ);
					break;
				case TextElement te: te.BaseDirection = r.OfVector(te.BaseDirection); te.UpDirection = r.OfVector(te.UpDirection); break;
				case ConnectorElement ce: ce.CoordinateSystem = t.Multiply(ce.CoordinateSystem); break;
			}
		}
	}

	public partial class CategoryNameMap
	{
		[System.Runtime.CompilerServices.IndexerName("Entry")]
		public Category this[string name] => get_Item(name);
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class FamilyItemFactory
	{
		private View checkView(View view)
		{
			m_doc.checkModifiable();
			if (view == null || m_doc.GetElement(view.Id) != view) throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not a view of this document.");
			return view;
		}

		public TextNote NewTextNote(View view, XYZ origin, XYZ baseVec, XYZ upVec, double lineWidth, TextAlignFlags textAlign, string text)
		{
			checkView(view);
			TextNoteType type = new FilteredElementCollector(m_doc).OfClass(typeof(TextNoteType)).FirstElement() as TextNoteType;
			if (type == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has no text note type.");
			TextNote n = new TextNote(m_doc) { Location = new LocationPoint(origin), BaseDirection = baseVec.Normalize(), UpDirection = upVec.Normalize(), Width = lineWidth, OwnerViewId = view.Id };
			n.m_text = text; n.m_align = textAlign; n.m_typeId = type.Id;
			return m_doc.addElement(n);
		}

		public DetailCurve NewDetailCurve(View view, Curve curve) => m_doc.addElement(DetailCurve.create(m_doc, curve, checkView(view).Id));

		public DetailCurveArray NewDetailCurveArray(View view, CurveArray curves)
		{
			checkView(view);
			DetailCurveArray a = new DetailCurveArray();
			foreach (Curve c in curves) a.m_items.Add(m_doc.addElement(DetailCurve.create(m_doc, c, view.Id)));
			return a;
		}
	}
}
