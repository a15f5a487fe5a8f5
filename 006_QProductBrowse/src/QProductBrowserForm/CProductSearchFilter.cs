/*
 * The criteria of a product search: part classes, value ranges and texts by search criteria. The
 * search view models add their conditions; applyTo hands them to a product searcher on top of the
 * filters it has. maxResultsDb is the most the searcher returns, maxResultsUI the most the list shows.
 */
using System;
using System.Collections.Generic;
using TorviLix;

namespace QProductBrowse.QProductBrowserForm
{
  internal class CProductSearchFilter
  {
    public static readonly int maxResultsDb = 500;
    public static readonly int maxResultsUI = 200;

    List<partClassId> m_pcs = new List<partClassId>();
    Dictionary<searchCriteriaId, double[]> m_ranges = new Dictionary<searchCriteriaId, double[]>();
    CAttributeFilter m_texts = new CAttributeFilter();

    public bool empty
    {
      get { return m_pcs.Count == 0 && m_ranges.Count == 0 && m_texts.empty; }
    }

    public List<partClassId> partClasses
    {
      get { return m_pcs; }
    }

    public void addPartClass(partClassId pcId)
    {
      if (!m_pcs.Contains(pcId))
        m_pcs.Add(pcId);
    }

    public void addRange(searchCriteriaId criteriaId, double min, double max)
    {
      m_ranges[criteriaId] = new double[] { min, max };
    }

    public void addText(searchCriteriaId criteriaId, string text)
    {
      m_texts[(int)criteriaId] = text;
    }

    /// <summary>Adds the condition of a search parameter; false when its values are not valid.</summary>
    public bool addSearchProperty(ISearchPropertyModel model)
    {
      string error;
      if (!model.ValidateValues(out error))
        return false;

      CBoundarySearchProperty bp = model as CBoundarySearchProperty;
      CSimpleSearchProperty sp = model as CSimpleSearchProperty;
      if (bp != null)
      {
        double min, max;
        bp.getRange(out min, out max);
        addRange(model.SearchProp.CriteriaId, min, max);
      }
      else if (sp != null)
        addText(model.SearchProp.CriteriaId, sp.Value);
      return true;
    }

    public void applyTo(CProductSearch ps)
    {
      foreach (partClassId pc in m_pcs)
        ps.addPc(pc);
      foreach (KeyValuePair<searchCriteriaId, double[]> r in m_ranges)
        ps.setFilterRange(r.Key, r.Value[0], r.Value[1]);
      foreach (int id in m_texts.attributeIds)
        ps.setFilterText((searchCriteriaId)id, m_texts[id]);
    }
  }
}
