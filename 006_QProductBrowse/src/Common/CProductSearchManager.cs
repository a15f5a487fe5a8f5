/*
 * Keeps one shared product searcher together with an active (part view) filter and a common
 * filter. Setting either filter applies both to the shared searcher again. The manager is created
 * on first read of instance. Dispose clears that instance, so the next read builds a fresh manager
 * with a new searcher.
 */
using System;
using TorviLix;
using QProductBrowse.QProductBrowserForm;

namespace QProductBrowse.Common
{
  /// <summary>
  /// This class provide product searcher object.
  /// </summary>
  class CProductSearchManager : IDisposable
  {
    #region Fields

    protected static CProductSearchManager m_instance;
    private CProductSearch m_ps;
    private CProductSearchFilter m_psFilter; //different filter for Part view
    private CProductSearchFilter m_commonFilter;

    string m_partClassId;

    #endregion Fields
    
    /// <summary>
    /// This property is set-only, and each set immediately applies the filters again, so m_ps must
    /// not be null at that moment.
    /// </summary>
    public CProductSearchFilter activeFilter
    {
      set
      {
        m_psFilter = value;
        applyFiltersTo(m_ps);
      }
    }

    /// <summary>
    /// Gets or sets the PartClassId
    /// </summary>
    public string PartClassId
    {
        get { return m_partClassId; }
        set { m_partClassId = value; }
    }

    public CProductSearchFilter commonFilter
    {
      get
      {
        return m_commonFilter;
      }
      set
      {
        m_commonFilter = value;
        applyFiltersTo(m_ps);
      }
    }

    public static CProductSearchManager instance
    {
      get
      {
        if (m_instance == null)
          m_instance = new CProductSearchManager();
        return m_instance;
      }
    }

    public CProductSearch productSearcher
    {
      get
      {
        return m_ps;
      }
      // Assigning a searcher does not apply the filters to it; applyFiltersTo must be called
      // separately.
      set
      {
        m_ps = value;
      }
    }

    CProductSearchItem m_selectedProduct;

    public CProductSearchItem selectedProduct
    {
      get { return m_selectedProduct; }
      set { m_selectedProduct = value; }
    }

    #region Functions
    
    public void applyFiltersTo(CProductSearch ps)
    {
      // The filters are reset first, so repeated calls do not stack. After that, the active filter
      // and then the common filter are added, and a null or empty filter is skipped.
      ps.resetFilters();
      if (m_psFilter != null && !m_psFilter.empty)
        m_psFilter.applyTo(ps);
      if (m_commonFilter != null && !m_commonFilter.empty)
        m_commonFilter.applyTo(ps);
    }

    public void Dispose()
    {
      m_instance = null;
      // The instance is cleared before the searcher is disposed, so a later read of instance
      // creates a new manager.
      m_ps.Dispose();
      m_ps = null;
    }

    public static bool copyPsFilter(CProductSearch psSource, CProductSearch psTarget)
    {
      string filter = "";
      psSource.getFiltersAsText(ref filter);
      // The target's filters are cleared even if parsing the text fails, and the method returns
      // the result of setFiltersFromText.
      psTarget.resetFilters();
      return psTarget.setFiltersFromText(filter);
    }

    #endregion Functions

    #region Constructor(s)

    /// <summary>
    /// The constructor is protected so that instances come from instance or a subclass.
    /// </summary>
    protected CProductSearchManager()
    {
		  m_ps = new CProductSearch();
      m_selectedProduct = new CProductSearchItem();
    }

    #endregion Constructor(s)
  }
}
