/*
 * Holds the text of each attribute filter, keyed by attribute id. Reading an unknown id gives an
 * empty string, setting an id overwrites its text, and reset removes all filters.
 */
using System.Collections.Generic;

namespace QProductBrowse.QProductBrowserForm
{
	internal class CAttributeFilter
	{


		private Dictionary<int, string> m_attributeFilters;



		public CAttributeFilter()
		{
			m_attributeFilters = new Dictionary<int, string>();
		}

		public bool empty
		{
			get
			{
				return m_attributeFilters.Count == 0;
			}
		}

		public string this[int id]
		{
			get
			{
				if (m_attributeFilters.ContainsKey(id))
					return m_attributeFilters[id];
				return string.Empty;
			}
			set
			{
				m_attributeFilters[id] = value;
			}
		}

		public List<int> attributeIds
		{
			get
			{
				// Returns a copy of the keys, so callers can change the filters while looping over
				// the list.
				return new List<int>(m_attributeFilters.Keys);
			}
		}

		public void reset()
		{
			m_attributeFilters.Clear();
		}
	}
}
