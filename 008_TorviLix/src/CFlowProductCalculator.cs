using System;
using System.IO;

namespace TorviLix {
public class CFlowProductCalculator : IDisposable {
  protected unsafe CQpdFlowProductCalculator* m_fc = null;
  private string m_product;

  public unsafe CFlowProductCalculator()
  {
    ulong size    = 1024;
    void* pNative = C.clnew(size);
    bool done     = false;
    CQpdFlowProductCalculator* pObj = null;

    try {
      if (pNative != null)
        pObj = CQpdFlowProductCalculator.init((CQpdFlowProductCalculator*)pNative);
      done = true;
    } finally {
      if (!done)
        C.cldelete(pNative);
    }

    m_fc = pObj;
  }

  ~CFlowProductCalculator()
  {
    Dispose(false);
  }

  private unsafe void native_dtor() {
    CQpdFlowProductCalculator* pNative = m_fc;

    if(pNative != null) {
      CQpdFlowProductCalculator.end(pNative);
      C.cldelete(pNative);
      m_fc = null;
    }
  }

  // -------------------------------------------------------------------------------
  // interface

  public unsafe void reset() {
    if (m_fc != null)
      CQpdFlowProductCalculator.reset(m_fc);
  }

  public unsafe bool getProcessIdsForDiagram(ref processId[] processIds) {
    if (m_fc == null)
      return false;

    short* ids = stackalloc short[16];
    int n = Math.Min(CQpdFlowProductCalculator.processIdsForDiagram(m_fc, ids, 16), 16);
    processIds = new processId[n];
    for (int i = 0; i < n; ++i)
      processIds[i] = (processId)ids[i];
    return true;
  }

  public unsafe bool setQvPresentationUnit(processId process, unitId unitId) {
    return m_fc != null && CQpdFlowProductCalculator.setQvPresentationUnit(m_fc, (short)process, (short)unitId);
  }

  public unsafe bool setDpPresentationUnit(processId process, unitId unitId) {
    return m_fc != null && CQpdFlowProductCalculator.setDpPresentationUnit(m_fc, (short)process, (short)unitId);
  }

  public unsafe bool setVePresentationUnit(processId process, unitId unitId) {
    return m_fc != null && CQpdFlowProductCalculator.setVePresentationUnit(m_fc, (short)process, (short)unitId);
  }

  public unsafe void setOperationPointInModelUnits(processId process, float qv, float dp_pa) {
    if (m_fc != null)
      CQpdFlowProductCalculator.setOperationPoint_asModelValue(m_fc, (short)process, qv, dp_pa);
  }

  public unsafe void setOperationPointInModelUnitsCs(processId process, float qv_ls, float dp_pa, CConnectionSize conSize) {
    if (m_fc != null && conSize != null)
      CQpdFlowProductCalculator.setOperationPoint_asModelValueCs(m_fc, (short)process, qv_ls, dp_pa, conSize.width, conSize.height);
  }

  public unsafe bool isVelocityBasedModelled(processId process) {
    return m_fc != null && CQpdFlowProductCalculator.isVelocityBasedModelled(m_fc, (short)process);
  }

  public unsafe bool hasSoundData(processId process) {
    return m_fc != null && CQpdFlowProductCalculator.hasSoundData(m_fc, (short)process);
  }

  public unsafe bool hasAdjustment(processId process) {
    return m_fc != null && CQpdFlowProductCalculator.hasAdjustment(m_fc, (short)process);
  }

  public unsafe float qvToPresentationUnit(processId process, float qv_ls) {
    return m_fc != null ? CQpdFlowProductCalculator.qvToPresentationUnit(m_fc, (short)process, qv_ls) : 0;
  }

  public unsafe float dpToPresentationUnit(processId process, float dp_pa) {
    return m_fc != null ? CQpdFlowProductCalculator.dpToPresentationUnit(m_fc, (short)process, dp_pa) : 0;
  }

  public unsafe float qvFromPresentationUnit(processId process, float qv) {
    return m_fc != null ? CQpdFlowProductCalculator.qvFromPresentationUnit(m_fc, (short)process, qv) : 0;
  }

  public unsafe float dpFromPresentationUnit(processId process, float dp) {
    return m_fc != null ? CQpdFlowProductCalculator.dpFromPresentationUnit(m_fc, (short)process, dp) : 0;
  }

  public unsafe bool getDpTotLimits(processId process, float qv, ref float dpMin, ref float dpMax) {
    float mn = 0, mx = 0;
    if (m_fc == null || !CQpdFlowProductCalculator.getDpTotLimits(m_fc, (short)process, qv, &mn, &mx))
      return false;
    dpMin = mn;
    dpMax = mx;
    return true;
  }

  public unsafe bool getDpDgrLimits(processId process, float qv, ref float dpMin, ref float dpMax) {
    float mn = 0, mx = 0;
    if (m_fc == null || !CQpdFlowProductCalculator.getDpDgrLimits(m_fc, (short)process, qv, &mn, &mx))
      return false;
    dpMin = mn;
    dpMax = mx;
    return true;
  }

  public unsafe void getDiagramRange(processId process, ref float qvMin, ref float qvMax, ref float dpMin, ref float dpMax) {
    float q0 = qvMin, q1 = qvMax, d0 = dpMin, d1 = dpMax;
    if (m_fc != null)
      CQpdFlowProductCalculator.getDiagramRange(m_fc, (short)process, &q0, &q1, &d0, &d1);
    qvMin = q0;  qvMax = q1;  dpMin = d0;  dpMax = d1;
  }

  public unsafe bool getAdjPos(processId process, float qv, float dp, ref float adjPos, bool limitToRange) {
    float a = 0;
    if (m_fc == null || !CQpdFlowProductCalculator.getAdjPos(m_fc, (short)process, qv, dp, &a, limitToRange))
      return false;
    adjPos = a;
    return true;
  }

  public unsafe bool getDpTotAtAdjPos(processId process, float qv, float adjPos, ref float dp) {
    float d = 0;
    if (m_fc == null || !CQpdFlowProductCalculator.getDpTotAtAdjPos(m_fc, (short)process, qv, adjPos, &d))
      return false;
    dp = d;
    return true;
  }

  public unsafe bool getSoundPower(processId process, float qv, float dp, ref float[] lw) {
    if (m_fc == null || lw == null || lw.Length < 8)
      return false;
    fixed (float* p = lw)
      return CQpdFlowProductCalculator.getSoundPower(m_fc, (short)process, qv, dp, p);
  }

  public unsafe float LpA(ref float[] lw) {
    if (lw == null)
      return 0;
    fixed (float* p = lw)
      return CQpdFlowProductCalculator.LpA(p, lw.Length);
  }

  public unsafe bool drawTechDiagramPng(ref CDiagram diagram, ref MemoryStream png, processId process, short width, short height) {
    if (m_fc == null || diagram == null)
      return false;

    int size = 0;
    fixed (CQpdDiagram* dg = &diagram.m_dg)
      return CPng.toStream(CQpdFlowProductCalculator.drawTechDiagramPng(m_fc, (short)process, width, height, dg, &size), size, ref png);
  }

  public unsafe bool drawSoundSpectrumPng(ref MemoryStream png, processId process, int r, int g, int b, short width, short height) {
    if (m_fc == null)
      return false;

    int size = 0;
    return CPng.toStream(CQpdFlowProductCalculator.drawSoundSpectrumPng(m_fc, (short)process, r, g, b, width, height, &size), size, ref png);
  }

  public unsafe void setDiagramBkgColor(short r, short g, short b) {
    if (m_fc != null)
      CQpdProductCalculator.setDiagramBkgColor((CQpdProductCalculator*)m_fc, r, g, b);
  }

  // -------------------------------------------------------------------------------------
  internal unsafe bool loadProduct(string qpdFile, string productId) {
    if (m_fc == null)
      return false;
    if (m_product == qpdFile + "|" + productId)
      return true;

    bool done;
    fixed (char* f = qpdFile) fixed (char* id = productId)
      done = CQpdProductCalculator.load((CQpdProductCalculator*)m_fc, f, id);
    m_product = done ? qpdFile + "|" + productId : null;
    return done;
  }

  protected internal unsafe void copyNativeObjFrom(CQpdFlowProductCalculator* fc) {
    if (m_fc != null)
      CQpdFlowProductCalculator.copyFrom(m_fc, fc);
  }

  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
  protected virtual void Dispose(bool disposing) 
  {
    native_dtor();
  }

  public void Dispose() 
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

}  // class
}  // namespace
