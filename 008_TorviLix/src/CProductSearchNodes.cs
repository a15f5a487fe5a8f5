using System;
using System.IO;

namespace TorviLix {

// The product search as the browser walks it: node lists, the search by criteria, filters as text,
// a node's connection size, geometry and product data, and the calculators of a node's product.
public partial class CProductSearchItem {

  public bool mayHasDiagram() {
    return mayHasModel();
  }

  public bool hasSubNodes() {
    return (m_id != null && m_id.Length > 0 && !isProductSize()) ? true : false;
  }

  public partClassId pcId() {
    string[] f = (m_id ?? "").Split(';');
    short pc = 0;
    if (f.Length > 2)
      short.TryParse(f[2], out pc);
    return (partClassId)pc;
  }
}

// -----------------------------------------------------------------------------

public partial class CProductSearch {

  // the native node list left by the last query
  private unsafe CProductSearchItem[] results(int n) {
    CProductSearchItem[] items = new CProductSearchItem[n < 0 ? 0 : n];
    for (int i = 0; i < items.Length; ++i) {
      items[i] = new CProductSearchItem();
      items[i].id   = new string(CQpdProductSearch.resultId(m_ps, i));
      items[i].code = new string(CQpdProductSearch.resultCode(m_ps, i));
      items[i].desc = new string(CQpdProductSearch.resultDesc(m_ps, i));
    }
    return items;
  }

  public unsafe bool getSubNodesOf(ref CProductSearchItem node, ref CProductSearchItem[] subNodes) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || node == null)
      return false;

    short n;
    fixed (char* id = node.id)
      n = CQpdProductSearch.subNodesOf(pThis, id);
    subNodes = results(n);
    return n >= 0;
  }

  public unsafe bool getOwnerAndSiblingNodesOf(ref CProductSearchItem node, ref CProductSearchItem owner, ref CProductSearchItem[] siblings) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || node == null)
      return false;

    short n;
    fixed (char* id = node.id)
      n = CQpdProductSearch.ownerOf(pThis, id);
    if (n != 1)
      return false;

    owner = results(1)[0];
    return getSubNodesOf(ref owner, ref siblings);
  }

  public unsafe bool getDisciplineNodes(ref CProductSearchItem[] nodes) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null)
      return false;

    short n = CQpdProductSearch.disciplineNodes(pThis);
    nodes = results(n);
    return n >= 0;
  }

  public unsafe bool getManufacturerNodes(ref CProductSearchItem[] nodes) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null)
      return false;

    short n = CQpdProductSearch.manufacturerNodes(pThis);
    nodes = results(n);
    return n >= 0;
  }

  /// <summary>
  /// The families that meet the filters; count is 0 when all of them are in families, -1 on an
  /// error, else the count of all matches (more than maxCount, of which the first maxCount are given).
  /// </summary>
  public unsafe bool getFamiliesInCriterias(ref CProductSearchItem[] families, int maxCount, ref int count) {
    CQpdProductSearch* pThis = m_ps;

    count = -1;
    if (pThis == null)
      return false;

    int n = CQpdProductSearch.familiesInCriterias(pThis, maxCount);
    families = results(n < 0 ? 0 : Math.Min(n, maxCount));
    count = (n < 0 || n > maxCount) ? n : 0;
    return n >= 0;
  }

  public unsafe short getLastError(ref string errorText) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null)
      return 0;

    errorText = new string(CQpdProductSearch.lastErrorText(pThis));
    return CQpdProductSearch.lastError(pThis);
  }

  public unsafe bool getFiltersAsText(ref string filters) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null)
      return false;

    filters = new string(CQpdProductSearch.filtersAsText(pThis));
    return true;
  }

  public unsafe bool setFiltersFromText(string filters) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || filters == null)
      return false;

    fixed (char* t = filters)
      return CQpdProductSearch.setFiltersFromText(pThis, t);
  }

  /// <summary>A value range (model units) of a criteria for the search.</summary>
  public unsafe void setFilterRange(searchCriteriaId criteriaId, double min, double max) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
      CQpdSearchCriteria.setRange(CQpdProductSearch.filterForPc(pThis), (int)criteriaId, min, max);
  }

  /// <summary>A text a criteria must contain for the search.</summary>
  public unsafe void setFilterText(searchCriteriaId criteriaId, string text) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null && text != null)
      fixed (char* t = text)
        CQpdSearchCriteria.setText(CQpdProductSearch.filterForPc(pThis), (int)criteriaId, t);
  }

  /// <summary>Adds a part class to the classes the search is filtered by.</summary>
  public unsafe void addPc(partClassId pcId) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis != null)
      CQpdSearchCriteria.checkPc(CQpdProductSearch.filterForPc(pThis), (short)pcId);
  }

  // --------------------------------------------------------------------
  // checks of nodes made from ids: the node is filled with its full id, code and description

  private unsafe bool nodeInfo(ref CProductSearchItem node) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || node == null || string.IsNullOrEmpty(node.id))
      return false;

    short n;
    fixed (char* id = node.id)
      n = CQpdProductSearch.nodeInfo(pThis, id);
    if (n != 1)
      return false;

    CProductSearchItem found = results(1)[0];
    node.id = found.id;  node.code = found.code;  node.desc = found.desc;
    return true;
  }

  public bool checkFamilyNode(ref CProductSearchItem node) {
    return node != null && node.isProductFamily() && nodeInfo(ref node);
  }

  public bool checkSizeNode(ref CProductSearchItem node) {
    return node != null && node.isProductSize() && nodeInfo(ref node);
  }

  public bool checkSizeNode(ref CProductSearchItem node, ref CConnectionSize conSize) {
    if (!checkSizeNode(ref node))
      return false;

    CConnectionSize cs = new CConnectionSize();
    if (getConnectionSizeOf(ref node, ref cs) && conSize != null) {
      conSize.width  = cs.width;
      conSize.height = cs.height;
    }
    return true;
  }

  public unsafe bool getFamilyNodeOf(ref CProductSearchItem node, ref CProductSearchItem family) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || node == null || !node.isProductSize())
      return false;

    short n;
    fixed (char* id = node.id)
      n = CQpdProductSearch.ownerOf(pThis, id);
    if (n != 1)
      return false;

    family = results(1)[0];
    return true;
  }

  public bool getSizeNodesOf(ref CProductSearchItem family, ref CProductSearchItem[] sizes) {
    if (family == null || !family.isProductFamily())
      return false;

    return getSubNodesOf(ref family, ref sizes);
  }

  public unsafe bool checkAdditionalToolAvailable(ref CProductSearchItem node, ref bool hasWebLink, ref bool hasDesignSoftware) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || node == null)
      return false;

    bool web = false, design = false, done;
    fixed (char* id = node.id)
      done = CQpdProductSearch.additionalToolsOf(pThis, id, &web, &design);
    hasWebLink = web;
    hasDesignSoftware = design;
    return done;
  }

  // --------------------------------------------------------------------
  // a node's product

  public unsafe bool getConnectionSizeOf(ref CProductSearchItem node, ref CConnectionSize conSize) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || node == null || conSize == null)
      return false;

    float w = 0, h = 0;
    bool done;
    fixed (char* id = node.id)
      done = CQpdProductSearch.connectionSizeOf(pThis, id, &w, &h);
    if (done) {
      conSize.width  = w;
      conSize.height = h;
    }
    return done;
  }

  /// <summary>The 3D geometry of a family or size node's product (the first size's for a family).</summary>
  public unsafe bool getProductGeometry(ref CProductSearchItem node, ref Qdraw.C3dGeometry geometry) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || node == null || geometry == null)
      return false;

    Welvidor.RevitCommonUtils.CGmModel* gm;
    fixed (char* id = node.id)
      gm = CQpdProductSearch.geometryOf(pThis, id);
    if (gm == null)
      return false;

    geometry.setModel(gm);
    return true;
  }

  /// <summary>The product data file (QPD) of a family or size node and the product id in it (the first size's for a family).</summary>
  public unsafe bool getProductFileOf(ref CProductSearchItem node, ref string qpdFile, ref string productId) {
    CQpdProductSearch* pThis = m_ps;

    if (pThis == null || node == null)
      return false;

    fixed (char* id = node.id) {
      char* f = CQpdProductSearch.productFileOf(pThis, id);
      if (f == null)
        return false;
      qpdFile = new string(f);
      productId = new string(CQpdProductSearch.productIdOf(pThis, id));
    }
    return true;
  }

  public bool getAhuProductOf(ref CProductSearchItem node, ref CAHUCalculator apc) {
    string f = null, id = null;
    if (!getProductFileOf(ref node, ref f, ref id))
      return false;
    if (apc == null)
      apc = new CAHUCalculator();
    return apc.loadProduct(f, id);
  }

  public bool getPumpProductOf(ref CProductSearchItem node, ref CPumpCalculator ppc) {
    string f = null, id = null;
    if (!getProductFileOf(ref node, ref f, ref id))
      return false;
    if (ppc == null)
      ppc = new CPumpCalculator();
    return ppc.loadProduct(f, id);
  }

  public bool getRadiatorProductOf(ref CProductSearchItem node, ref CRadiatorCalculator rpc) {
    string f = null, id = null;
    if (!getProductFileOf(ref node, ref f, ref id))
      return false;
    if (rpc == null)
      rpc = new CRadiatorCalculator();
    return rpc.loadProduct(f, id);
  }

  public bool getFlowProductOf(ref CProductSearchItem node, ref CFlowProductCalculator fpc) {
    string f = null, id = null;
    if (!getProductFileOf(ref node, ref f, ref id))
      return false;
    if (fpc == null)
      fpc = new CFlowProductCalculator();
    return fpc.loadProduct(f, id);
  }
}  // class

// -----------------------------------------------------------------------------

// the PNG a native drawing leaves with the calculator, copied into the caller's stream
internal static class CPng {
  public static unsafe bool toStream(byte* png, int size, ref MemoryStream ms) {
    if (png == null)
      return false;
    if (ms == null)
      ms = new MemoryStream();
    byte[] bytes = new byte[size];
    System.Runtime.InteropServices.Marshal.Copy((IntPtr)png, bytes, 0, size);
    ms.Write(bytes, 0, size);
    ms.Position = 0;
    return true;
  }
}

}  // namespace
