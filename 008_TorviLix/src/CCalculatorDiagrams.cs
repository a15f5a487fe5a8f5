using System;
using System.IO;

namespace TorviLix {

// The calculators' diagrams and limits, and the loading of a product into a calculator (from the
// product data file of a search node, see CProductSearch.get*ProductOf). A calculator that holds the
// product already keeps its state.
public partial class CAHUCalculator {
  private string m_product;

  internal unsafe bool loadProduct(string qpdFile, string productId) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis == null)
      return false;
    if (m_product == qpdFile + "|" + productId)
      return true;

    bool done;
    fixed (char* f = qpdFile) fixed (char* id = productId)
      done = CQpdProductCalculator.load((CQpdProductCalculator*)pThis, f, id);
    m_product = done ? qpdFile + "|" + productId : null;
    return done;
  }

  public unsafe bool drawTechDiagramPng(ref CDiagram diagram, ref MemoryStream png, systemTypeId systypeId, short width, short height) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis == null || diagram == null)
      return false;

    int size = 0;
    fixed (CQpdDiagram* dg = &diagram.m_dg)
      return CPng.toStream(CQpdAHUCalculator.drawTechDiagramPng(pThis, (CQpd.systemTypeId)systypeId, width, height, dg, &size), size, ref png);
  }

  public unsafe bool drawSoundSpectrumPng(ref MemoryStream png, systemTypeId systypeId, int r, int g, int b, short width, short height) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis == null)
      return false;

    int size = 0;
    return CPng.toStream(CQpdAHUCalculator.drawSoundSpectrumPng(pThis, (CQpd.systemTypeId)systypeId, r, g, b, width, height, &size), size, ref png);
  }

  public unsafe bool getDpTotLimitsStepless(systemTypeId systypeId, float qv, ref float dpMin, ref float dpMax) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis == null)
      return false;

    float mn = 0, mx = 0;
    bool done = CQpdAHUCalculator.getDpTotLimitsStepless(pThis, (CQpd.systemTypeId)systypeId, qv, &mn, &mx);
    if (done) {
      dpMin = mn;
      dpMax = mx;
    }
    return done;
  }
}  // class

// -----------------------------------------------------------------------------

public partial class CPumpCalculator {
  private string m_product;

  internal unsafe bool loadProduct(string qpdFile, string productId) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis == null)
      return false;
    if (m_product == qpdFile + "|" + productId)
      return true;

    bool done;
    fixed (char* f = qpdFile) fixed (char* id = productId)
      done = CQpdProductCalculator.load((CQpdProductCalculator*)pThis, f, id);
    m_product = done ? qpdFile + "|" + productId : null;
    return done;
  }

  public unsafe bool drawTechDiagramPng(ref CDiagram diagram, ref MemoryStream png, short width, short height) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis == null || diagram == null)
      return false;

    int size = 0;
    fixed (CQpdDiagram* dg = &diagram.m_dg)
      return CPng.toStream(CQpdPumpCalculator.drawTechDiagramPng(pThis, width, height, dg, &size), size, ref png);
  }

  public unsafe bool findCurvePointForNetwork(float qv, float dp, ref float qvCurve, ref float dpCurve) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis == null)
      return false;

    float q = 0, p = 0;
    bool done = CQpdPumpCalculator.findCurvePointForNetwork(pThis, qv, dp, &q, &p);
    if (done) {
      qvCurve = q;
      dpCurve = p;
    }
    return done;
  }
}  // class

// -----------------------------------------------------------------------------

public partial class CRadiatorCalculator {
  private string m_product;

  internal unsafe bool loadProduct(string qpdFile, string productId) {
    CQpdRadiatorCalculator* pThis = m_rc;

    if (pThis == null)
      return false;
    if (m_product == qpdFile + "|" + productId)
      return true;

    bool done;
    fixed (char* f = qpdFile) fixed (char* id = productId)
      done = CQpdProductCalculator.load((CQpdProductCalculator*)pThis, f, id);
    m_product = done ? qpdFile + "|" + productId : null;
    return done;
  }

  public unsafe bool drawPowerDiagramPng(ref CDiagram diagram, ref MemoryStream png, float dT1, float dT2, short width, short height) {
    CQpdRadiatorCalculator* pThis = m_rc;

    if (pThis == null || diagram == null)
      return false;

    int size = 0;
    fixed (CQpdDiagram* dg = &diagram.m_dg)
      return CPng.toStream(CQpdRadiatorCalculator.drawPowerDiagramPng(pThis, dT1, dT2, width, height, dg, &size), size, ref png);
  }
}  // class

// -----------------------------------------------------------------------------

public partial class CUnits {

  public static unsafe bool convertValue(ref double value, unitId fromUnit, unitId toUnit) {
    double v = value;
    if (!qpdUnit.convert(&v, (qpdUnit.unitId)fromUnit, (qpdUnit.unitId)toUnit))
      return false;
    value = v;
    return true;
  }

  public static unsafe bool getUnitLabel(unitId unitId, ref string label, bool inBrackets) {
    if (!qpdUnit.isValid((qpdUnit.unitId)unitId))
      return false;
    label = new string(qpdUnit.label((qpdUnit.unitId)unitId));
    if (inBrackets)
      label = "[" + label + "]";
    return true;
  }
}  // class

}  // namespace
