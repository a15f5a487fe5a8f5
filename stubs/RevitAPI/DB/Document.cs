// Plain stand-in of the host API (see README.md, Stand-ins): documents hold their elements in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Document : IDisposable
	{
		internal readonly Dictionary<int, Element> m_elements = new Dictionary<int, Element>();
		private static int s_nextId = 100000;
		internal Transaction m_activeTransaction;
		internal int m_openTransactions;

		internal Document(Autodesk.Revit.ApplicationServices.Application app, bool isFamily, string title)
		{
			Application = app;
			IsFamilyDocument = isFamily;
			Title = title;
			Settings = new Settings(this);
			Create = new Autodesk.Revit.Creation.Document(this);
			if (isFamily)
			{
				OwnerFamily = new Family(this) { Name = title };
				addElement(OwnerFamily);
				FamilyManager = new FamilyManager(this);
				FamilyCreate = new Autodesk.Revit.Creation.FamilyItemFactory(this);
			}
			ProjectInformation = new ProjectInfo(this);
			addElement(ProjectInformation);
			app?.m_documents.Add(this);
		}

		public Autodesk.Revit.ApplicationServices.Application Application { get; }
		public bool IsFamilyDocument { get; }
		public string Title { get; internal set; }
		public string PathName { get; internal set; } = "";
		public bool IsModified { get; internal set; }
		public bool IsModifiable => m_activeTransaction != null;
		public Settings Settings { get; }
		public Family OwnerFamily { get; }
		public FamilyManager FamilyManager { get; }
		public Autodesk.Revit.Creation.Document Create { get; }
		public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate { get; }
		public ProjectInfo ProjectInformation { get; }
		public View ActiveView { get; set; }

		internal void checkModifiable()
		{
			if (m_activeTransaction == null)
				throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
		}

		/// <summary>Gives the element an id and puts it into this document; used by the stand-in itself.</summary>
		public T addElement<T>(T e) where T : Element
		{
			e.Document = this;
			if (e.Id == ElementId.InvalidElementId) e.Id = new ElementId(s_nextId++);
			m_elements[e.Id.IntegerValue] = e;
			m_activeTransaction?.m_created.Add(e.Id);
			IsModified = true;
			return e;
		}

		public Element GetElement(ElementId id) => id != null && m_elements.TryGetValue(id.IntegerValue, out Element e) ? e : null;
		public Element GetElement(string uniqueId) => m_elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
		public Element GetElement(Reference r) => r == null ? null : GetElement(r.ElementId);
		internal IEnumerable<Element> elements => m_elements.Values.ToList();

		public ICollection<ElementId> Delete(ElementId id)
		{
			checkModifiable();
			List<ElementId> deleted = new List<ElementId>();
			Element e = GetElement(id);
			if (e == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
			deleteWithDependents(e, deleted);
			return deleted;
		}
		public ICollection<ElementId> Delete(ICollection<ElementId> ids)
		{
			List<ElementId> deleted = new List<ElementId>();
			foreach (ElementId id in ids) if (GetElement(id) != null) deleted.AddRange(Delete(id));
			return deleted;
		}
		private void deleteWithDependents(Element e, List<ElementId> deleted)
		{
			if (!m_elements.Remove(e.Id.IntegerValue)) return;
			deleted.Add(e.Id);
			e.onDeleted();
			// elements that depend on the deleted one go with it (types of a family, instances of a type)
			foreach (Element d in m_elements.Values.Where(x => x.dependsOn(e)).ToList()) deleteWithDependents(d, deleted);
			IsModified = true;
		}

		public void Regenerate() { checkModifiable(); foreach (Element e in elements) e.regenerate(); }

		public bool Close() => Close(true);
		public bool Close(bool saveModified)
		{
			if (saveModified && IsModified && !string.IsNullOrEmpty(PathName)) Save();
			Application?.m_documents.Remove(this);
			return true;
		}
		public void Dispose() { }
		public override string ToString() => Title;
	}

	public partial class Element
	{
		internal virtual bool dependsOn(Element other) => false;
		internal virtual void onDeleted() { }
		internal virtual void regenerate() { }
	}

	public enum DisplayUnit { IMPERIAL, METRIC }

	public partial class Settings
	{
		internal Settings(Document doc) { Categories = new Categories(doc); }
		public Categories Categories { get; }
	}

	public partial class ProjectInfo : Element
	{
		internal ProjectInfo(Document doc) : base(doc) { Name = "Project Information"; Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation); }
	}

	public partial class SaveAsOptions
	{
		public bool OverwriteExistingFile { get; set; }
	}

	public partial class Transaction : IDisposable
	{
		private readonly Document m_doc;
		internal readonly List<ElementId> m_created = new List<ElementId>();
		private TransactionStatus m_status = TransactionStatus.Uninitialized;
		private string m_name;
		private FailureHandlingOptions m_failureOptions = new FailureHandlingOptions();

		public Transaction(Document doc) { m_doc = doc; }
		public Transaction(Document doc, string name) { m_doc = doc; m_name = name; }
		public bool HasStarted() => m_status == TransactionStatus.Started;
		public bool HasEnded() => m_status == TransactionStatus.Committed || m_status == TransactionStatus.RolledBack;
		public TransactionStatus GetStatus() => m_status;
		public FailureHandlingOptions GetFailureHandlingOptions() => m_failureOptions;
		public void SetFailureHandlingOptions(FailureHandlingOptions o) { m_failureOptions = o; }

		public TransactionStatus Start()
		{
			if (m_doc.m_activeTransaction != null)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a transaction while another one is open.");
			if (string.IsNullOrEmpty(m_name)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has no name.");
			m_doc.m_activeTransaction = this;
			m_created.Clear();
			return m_status = TransactionStatus.Started;
		}
		public TransactionStatus Start(string name) { m_name = name; return Start(); }
		public TransactionStatus Commit()
		{
			if (m_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
			m_doc.m_activeTransaction = null;
			if (m_failureOptions.FailuresPreprocessor != null)
				m_failureOptions.FailuresPreprocessor.PreprocessFailures(new FailuresAccessor(m_doc));
			return m_status = TransactionStatus.Committed;
		}
		public TransactionStatus RollBack()
		{
			if (m_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
			// only elements made in this transaction are taken back
			foreach (ElementId id in m_created) m_doc.m_elements.Remove(id.IntegerValue);
			m_doc.m_activeTransaction = null;
			return m_status = TransactionStatus.RolledBack;
		}
		public void Dispose()
		{
			if (m_status == TransactionStatus.Started) RollBack();
		}
	}



	public partial class FailureHandlingOptions
	{
		internal IFailuresPreprocessor FailuresPreprocessor;
		public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) { FailuresPreprocessor = p; return this; }
	}

	public interface IFailuresPreprocessor
	{
		FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
	}

	public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }
	public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

	public partial class FailuresAccessor
	{
		private readonly Document m_doc;
		internal FailuresAccessor(Document doc) { m_doc = doc; }
		public IList<FailureMessageAccessor> GetFailureMessages() => new List<FailureMessageAccessor>();
	}

	public partial class FailureMessageAccessor
	{
		internal readonly List<ElementId> m_failing = new List<ElementId>();
		public ICollection<ElementId> GetFailingElementIds() => m_failing.ToList();
	}

	// ---------------- element filtering ----------------

	public abstract partial class ElementFilter
	{
		internal abstract bool passes(Element e);
	}
	public partial class ElementClassFilter : ElementFilter
	{
		private readonly Type m_type; private readonly bool m_inverted;
		public ElementClassFilter(Type type) : this(type, false) { }
		public ElementClassFilter(Type type, bool inverted) { m_type = type; m_inverted = inverted; }
		internal override bool passes(Element e) => m_type.IsInstanceOfType(e) != m_inverted;
	}
	public partial class ElementCategoryFilter : ElementFilter
	{
		private readonly int m_cat; private readonly bool m_inverted;
		public ElementCategoryFilter(BuiltInCategory c) : this(c, false) { }
		public ElementCategoryFilter(BuiltInCategory c, bool inverted) { m_cat = (int)c; m_inverted = inverted; }
		public ElementCategoryFilter(ElementId c) { m_cat = c.IntegerValue; }
		internal override bool passes(Element e) => (e.Category != null && e.Category.Id.IntegerValue == m_cat) != m_inverted;
	}
	public partial class ElementIsElementTypeFilter : ElementFilter
	{
		private readonly bool m_inverted;
		public ElementIsElementTypeFilter() { }
		public ElementIsElementTypeFilter(bool inverted) { m_inverted = inverted; }
		internal override bool passes(Element e) => (e is ElementType) != m_inverted;
	}

	public partial class FilteredElementCollector : IEnumerable<Element>
	{
		private readonly Document m_doc;
		private readonly List<ElementFilter> m_filters = new List<ElementFilter>();
		private readonly ElementId m_viewId;
		public FilteredElementCollector(Document doc) { m_doc = doc; }
		public FilteredElementCollector(Document doc, ElementId viewId) { m_doc = doc; m_viewId = viewId; }
		public FilteredElementCollector(Document doc, ICollection<ElementId> ids) { m_doc = doc; m_filters.Add(new IdSetFilter(ids)); }
		private class IdSetFilter : ElementFilter
		{
			private readonly HashSet<ElementId> m_ids;
			public IdSetFilter(ICollection<ElementId> ids) { m_ids = new HashSet<ElementId>(ids); }
			internal override bool passes(Element e) => m_ids.Contains(e.Id);
		}
		private FilteredElementCollector add(ElementFilter f) { m_filters.Add(f); return this; }
		public FilteredElementCollector OfClass(Type t) => add(new ElementClassFilter(t));
		public FilteredElementCollector OfCategory(BuiltInCategory c) => add(new ElementCategoryFilter(c));
		public FilteredElementCollector WhereElementIsElementType() => add(new ElementIsElementTypeFilter());
		public FilteredElementCollector WhereElementIsNotElementType() => add(new ElementIsElementTypeFilter(true));
		public FilteredElementCollector WherePasses(ElementFilter f) => add(f);
		private IEnumerable<Element> items => m_doc.elements.Where(e => m_filters.All(f => f.passes(e))
			&& (m_viewId == null || e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == m_viewId)).OrderBy(e => e.Id.IntegerValue);
		public IList<Element> ToElements() => items.ToList();
		public ICollection<ElementId> ToElementIds() => items.Select(e => e.Id).ToList();
		public Element FirstElement() => items.FirstOrDefault();
		public int GetElementCount() => items.Count();
		public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	// ---------------- views, levels, planes ----------------

	public partial class View : Element
	{
		internal View(Document doc, ViewType type, string name) : base(doc) { ViewType = type; Name = name; Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Views); }
		public ViewType ViewType { get; }
		public SketchPlane SketchPlane { get; set; }
		public Level GenLevel { get; internal set; }
		public XYZ ViewDirection { get; internal set; } = XYZ.BasisZ;
		public XYZ UpDirection { get; internal set; } = XYZ.BasisY;
		public XYZ Origin { get; internal set; } = XYZ.Zero;
		/// <summary>Makes a view of the given type; used by the stand-in's host.</summary>
		public static View create(Document doc, ViewType type, string name, Level level = null)
		{
			View v = type == ViewType.FloorPlan || type == ViewType.CeilingPlan ? new ViewPlan(doc, type, name) : new View(doc, type, name);
			v.GenLevel = level;
			if (type == ViewType.Elevation || type == ViewType.Section) { v.ViewDirection = XYZ.BasisY.Negate(); v.UpDirection = XYZ.BasisZ; }
			return doc.addElement(v);
		}
	}
	public partial class ViewPlan : View { internal ViewPlan(Document doc, ViewType type, string name) : base(doc, type, name) { } }

	public partial class Level : Element
	{
		internal Level(Document doc) : base(doc) { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Levels); }
		public double Elevation { get; set; }
		public static Level Create(Document doc, double elevation) { doc.checkModifiable(); return doc.addElement(new Level(doc) { Elevation = elevation, Name = "Level " + (new FilteredElementCollector(doc).OfClass(typeof(Level)).GetElementCount() + 1) }); }
	}

	public partial class SketchPlane : Element
	{
		internal SketchPlane(Document doc, Plane plane) : base(doc) { m_plane = plane; }
		private readonly Plane m_plane;
		public Plane GetPlane() => m_plane;
		public Plane Plane => m_plane;
		public static SketchPlane Create(Document doc, Plane plane) { doc.checkModifiable(); return doc.addElement(new SketchPlane(doc, plane)); }
		public static SketchPlane Create(Document doc, ElementId id)
		{
			Element e = doc.GetElement(id);
			Plane p = e is ReferencePlane rp ? rp.GetPlane() : e is Level l ? new Plane(XYZ.BasisZ, new XYZ(0, 0, l.Elevation)) : e is SketchPlane sp ? sp.GetPlane() : new Plane(XYZ.BasisZ, XYZ.Zero);
			return Create(doc, p);
		}
		public static SketchPlane Create(Document doc, Reference r) => Create(doc, r.ElementId);
	}

	public partial class ReferencePlane : Element
	{
		internal ReferencePlane(Document doc, XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec) : base(doc)
		{
			BubbleEnd = bubbleEnd; FreeEnd = freeEnd;
			XYZ dir = freeEnd.Subtract(bubbleEnd).Normalize();
			Normal = dir.CrossProduct(cutVec).Normalize();
			Direction = dir;
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_CLines);
			AddParameter(BuiltInParameter.ELEM_IS_REFERENCE, StorageType.Integer);
			AddParameter(BuiltInParameter.ELEM_REFERENCE_NAME, StorageType.String);
		}
		public XYZ BubbleEnd { get; set; }
		public XYZ FreeEnd { get; set; }
		public XYZ Normal { get; private set; }
		public XYZ Direction { get; private set; }
		public Plane GetPlane() => new Plane(Normal, BubbleEnd);
		public Reference GetReference() => new Reference(this);
		/// <summary>Moves the plane along its normal; used by the stand-in when a dimension drives it.</summary>
		internal void offset(double d) { XYZ v = Normal.Multiply(d); BubbleEnd = BubbleEnd.Add(v); FreeEnd = FreeEnd.Add(v); }
	}
}
