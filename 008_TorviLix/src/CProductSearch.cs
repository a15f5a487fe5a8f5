/*
 * Managed side of a product search. CProductSearchItem holds a node whose id string starts with a
 * one-letter kind tag, and CPropertyItem holds one property value copied from native memory.
 * CProductSearch owns a native CQpdProductSearch that stores the data source, language, version
 * limit and part-class filter, and each of its calls becomes a no-op or returns a fixed default
 * when m_ps is null. Property lookups pass an item and an array by ref, together with the native
 * pointer, to ScrUtil.getPropertiesInfo. Items and properties hold only managed strings and
 * numbers, so their dispose helpers release nothing.
 */
using System;

namespace TorviLix {
public partial class CProductSearchItem : IDisposable {
  /// <summary>
  /// Encoded node key; its first character decides which is* predicate returns true.
  /// </summary>
  protected string m_id;
  protected string m_code;
  protected string m_desc;

  public CProductSearchItem()
  {
    string empty = "";

    m_id        = empty;
    m_code      = empty;
    m_desc      = empty;
  }

  ~CProductSearchItem()
  {
    Dispose(false);
  }

  private void native_dtor() {

  }

  public void reset() {
    m_id = ""; m_code = ""; m_desc = "";
  }

  public string id { get { return m_id;} set{ m_id = value;} } 
  public string code { get { return m_code;} set{ m_code = value;} }
  public string desc { get { return m_desc;} set{ m_desc = value;} }

  public bool initFamilyItem(partClassId pcId, string familyId) {
    // All three fields are cleared first, so a false return leaves them empty instead of keeping
    // an earlier node.
    m_id = "";  m_code = "";  m_desc = "";

    if (familyId == null)
      return false;

    short pc = (short)(pcId);

    // Builds a family key from the numeric part class; for example, part class 3 and family "A1"
    // give "F;;3;0;A1".
    m_id = "F;;" + pc.ToString() + ";0;" + familyId;

    return true;
  }

  public bool initSizeItem(partClassId pcId, string familyId, string sizeId) {
    m_id = "";  m_code = "";  m_desc = "";

    // Only sizeId is checked; a null familyId concatenates as an empty string, so size "X" gives
    // "S;;3;0;;X".
    if (sizeId == null)
      return false;

    short pc = (short)(pcId);

    m_id = "S;;" + pc.ToString() + ";0;" + familyId + ";" + sizeId;

    return true;
  }

  public bool isRoot() {
    // A null or empty id has no kind tag, so every predicate returns false for it.
    return (m_id != null && m_id.Length > 0 && m_id[0] == 'R') ? true : false; 
  }
  public bool isDiscipline() {
    return (m_id != null && m_id.Length > 0 && m_id[0] == 'L') ? true : false;
  }
  public bool isProductClass() {
    return (m_id != null && m_id.Length > 0 && m_id[0] == 'C') ? true : false; 
  }
  public bool isDatabase() {
    return (m_id != null && m_id.Length > 0 && m_id[0] == 'D') ? true : false; 
  }
  public bool isProductGroup() {
    return (m_id != null && m_id.Length > 0 && m_id[0] == 'G') ? true : false; 
  }
  public bool isProductFamily() {
    return (m_id != null && m_id.Length > 0 && m_id[0] == 'F') ? true : false; 
  }
  public bool isProductSubFamily() {
    return (m_id != null && m_id.Length > 0 && m_id[0] == 'U') ? true : false; 
  }
  public bool isProductSize() {
    return (m_id != null && m_id.Length > 0 && m_id[0] == 'S') ? true : false; 
  }
  public bool mayHasModel() {

    // True only for family, subfamily and size nodes ('F', 'U', 'S'); any other tag or an empty id
    // gives false.
    if (!isProductFamily() && !isProductSubFamily() && !isProductSize())
      return false;

    return true;
  }

  private void native_pdtor() {

  }  

  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]

 protected virtual void Dispose(bool disposing) {
    if (disposing) {
      native_dtor();
    } else {
      native_pdtor();
    }
  }

  public void Dispose() 
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

}  // class

// -----------------------------------------------------------------------------

public class CPropertyItem : IDisposable {
  protected int m_id;
  protected int m_iv;
  protected double m_rv;
  protected string m_tv;
  protected string m_desc;

  public CPropertyItem()
  {
    m_id      = 0;
    m_iv      = 0;
    m_rv      = 0.0;
    
    string empty = "";
    
    m_tv      = empty;
    m_desc    = empty;
  }

  ~CPropertyItem()
  {
    Dispose(false);
  }

  private void native_dtor() {

  }

  public void reset() {
    m_id = 0; m_iv = 0; m_rv = 0; m_tv = ""; m_desc = "";
  }

  public int id             { get { return m_id;} set{ m_id = value;} }
  /// <summary>
  /// Uses the same storage as id, viewed through the propertyId enum, so setting either one changes
  /// both.
  /// </summary>
  public propertyId propId  { get { return (propertyId)m_id; } set{ m_id = (int)value; } }
  public int iValue         { get { return m_iv;} set{ m_iv = value;} }
  public double rValue      { get { return m_rv;} set{ m_rv = value;} }
  public string txtValue    { get { return m_tv;} set{ m_tv = value;} }
  public string desc        { get { return m_desc;} set{ m_desc = value;} }

  // --------------------------------------
  protected internal unsafe void readNativeItem(CPropertyValue* pv)
  {
    m_id      = CPropertyValue.id(pv);
    m_iv      = CPropertyValue.iValue(pv);
    m_rv      = CPropertyValue.rValue(pv);
    // new string copies the native characters, so the item keeps its text after the native value
    // goes away.
    m_desc    = new string(CPropertyValue.desc(pv));
    m_tv      = new string(CPropertyValue.txtValue(pv));
  }

  private void native_pdtor() {

  }  

  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]

 protected virtual void Dispose(bool disposing) {
    if (disposing) {
      native_dtor();
    } else {
      native_pdtor();
    }
  }

  public void Dispose() 
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

}  // class

// --------------------------------------------------------------------------------

public partial class CProductSearch : IDisposable {
  /// <summary>
  /// Owns the native search object; null after a failed allocation or after disposal.
  /// </summary>
  protected unsafe CQpdProductSearch* m_ps = null;

  public unsafe CProductSearch()
  {
    ulong size    = 152;
    void* pNative = C.clnew(size);
    bool done     = false;
    CQpdProductSearch* pObj = null;

    try {
      if (pNative != null)
        pObj = CQpdProductSearch.init((CQpdProductSearch*)pNative);
      done = true;
    } finally {
      if (!done)
        C.cldelete(pNative);
    }

    m_ps = pObj;
  }

  ~CProductSearch()
  {
    Dispose(false);
  }

  private unsafe void native_dtor() {
    CQpdProductSearch* pNative = m_ps;

    if(pNative != null) {
      CQpdProductSearch.end(pNative);
      C.cldelete(pNative);
      m_ps = null;
    }
  }

  // ------------------------------------------------------------
  public unsafe void setDataSource(dataSourceIds srcId) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
      CQpdProductSearch.setDataSource(pThis, (CQpdProductSearch.dataSourceId)srcId);
  }

  public unsafe void resetUserDb() {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
      CQpdProductSearch.resetUserDb(pThis);
  }

  public unsafe void setDescriptionLng(int qlgLngId) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
      CQpdProductSearch.setDescriptionLng(pThis, (short)qlgLngId);
  }

  public unsafe int descriptionLngId() { 
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null) 
      return CQpdProductSearch.descriptionLngId(pThis);

    // Fallback returned when no native object exists, not a value read from one.
    return 1512;
  }

  public unsafe void setQmodelMaxVersionId(short qmdVerId) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
      CQpdProductSearch.setQmodelMaxVersionId(pThis, qmdVerId);
  }

  public unsafe short qmodelMaxVersionId() { 
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null) 
      return CQpdProductSearch.qmodelMaxVersionId(pThis);

    return 0;
  }

  // ------------------------------------------------------------
  public unsafe void setPc(partClassId pcId) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null) {
      // Clears the part-class filter before checking the single class, so earlier selections do
      // not remain.
      CQpdSearchCriteria.clearFilter(CQpdProductSearch.filterForPc(pThis));
      CQpdSearchCriteria.checkPc(CQpdProductSearch.filterForPc(m_ps), (short)pcId);
    }
  }

  public unsafe void setPcs(partClassId[] pcIds) 
  {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
    {
      CQpdSearchCriteria.clearFilter(CQpdProductSearch.filterForPc(pThis));
      // pcIds must not be null; an empty array leaves the filter cleared with no class checked.
      for (int i = 0; i < pcIds.Length; ++i)
      {
         short pcId = (short)pcIds[i];
        CQpdSearchCriteria.checkPc(CQpdProductSearch.filterForPc(m_ps), pcId);
      }
    }
  }

  /// <summary>
  /// Static, so it needs no native instance and can be called before a search object exists.
  /// </summary>
  public static bool isFilterAvailableForClass(searchCriteriaId criteriaId, partClassId pcId) {
    return CQpdProductSearch.isFilterAvailableForClass((int)criteriaId,(short)pcId);
  }

  public unsafe void resetFilters() {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null) 
      CQpdProductSearch.resetFilters(pThis);
  }

  // --------------------------------------------------------------------
  public static disciplineId disciplineOfPartClass(partClassId pcId) {
    // Converts through CQpd.partClassId and back to disciplineId, so both enums must share numeric
    // values.
    return (disciplineId)CQpdDataTable.disciplineOfPartClass((CQpd.partClassId)pcId);
  }

  public unsafe bool getProductPropertiesInfo(ref CProductSearchItem node, ref CPropertyItem[] props)
  {
    // m_ps goes to ScrUtil.getPropertiesInfo without a null check here; the final false, against
    // true in getSearchPropertiesInfo, is the only difference between the two.
    return  ScrUtil.getPropertiesInfo(m_ps, ref node, ref props, false); 
  }

  public unsafe bool getSearchPropertiesInfo(ref CProductSearchItem node, ref CPropertyItem[] props) 
  {
    return  ScrUtil.getPropertiesInfo(m_ps, ref node, ref props, true); 
  }

 

  public unsafe void resetLastError() {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
      CQpdProductSearch.resetLastError(pThis);    
  }

  public unsafe short lastError() {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
      return CQpdProductSearch.lastError(pThis);

    // 0 is also the result when no native object exists.
    return 0;
  }

  private unsafe void native_pdtor() {
    CQpdProductSearch* pNative = m_ps;

    if(pNative != null) {
      CQpdProductSearch.end(pNative);
      C.cldelete(pNative);
      m_ps = null;
    }
  }

  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
  protected virtual void Dispose(bool disposing) 
  {
    // Either branch ends and frees the native object once and clears m_ps.
    if (disposing) {
      native_dtor();
    } else {
      native_pdtor();
    }
  }

  public void Dispose() 
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}  // class

}  // namespace
