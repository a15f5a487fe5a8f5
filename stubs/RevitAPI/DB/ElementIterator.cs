// Plain stand-in of the host API (see README.md, Stand-ins): iterating a collector's elements.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public partial class FilteredElementCollector
	{
		public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(GetEnumerator());
	}

	public partial class FilteredElementIterator : IEnumerator<Element>
	{
		private readonly IEnumerator<Element> m_items;
		internal FilteredElementIterator(IEnumerator<Element> items) { m_items = items; }
		public Element Current => m_items.Current;
		object IEnumerator.Current => m_items.Current;
		public bool MoveNext() => m_items.MoveNext();
		public void Reset() => m_items.Reset();
		public void Dispose() => m_items.Dispose();
	}
}
