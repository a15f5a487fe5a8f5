// Plain stand-in of the host API (see README.md, Stand-ins): iterating a collector's elements.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public partial class FilteredElementIterator
	{
		private readonly IEnumerator<Element> m_items;
		internal FilteredElementIterator(IEnumerator<Element> items) { m_items = items; }
		public bool MoveNext() => m_items.MoveNext();
		public Element Current => m_items.Current;
		public void Reset() => m_items.Reset();
	}

	public partial class FilteredElementCollector
	{
		public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(GetEnumerator());
	}
}
