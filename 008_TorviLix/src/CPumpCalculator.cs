/*
 * Wraps one native CQpdPumpCalculator allocated in the constructor and forwards each call to the
 * matching static routine with the stored pointer. Once m_pc is null, after a failed allocation or
 * after disposal, every method does nothing or returns false or 0. Two operation points can be
 * set, each through the plain routine or through its native _asModelValue variant.
 */
using System;

namespace TorviLix {
public partial class CPumpCalculator : IDisposable {
  protected unsafe CQpdPumpCalculator* m_pc = null;

  public unsafe CPumpCalculator()
  {
    // Byte count passed to C.clnew; it must fit what CQpdPumpCalculator.init writes.
    ulong size    = 3360;
    void* pNative = C.clnew(size);
    // Stays false if init throws, so the finally block frees the raw memory and m_pc is never
    // assigned.
    bool done     = false;
    CQpdPumpCalculator* pObj = null;

    try {
      if (pNative != null)
        pObj = CQpdPumpCalculator.init((CQpdPumpCalculator*)pNative);
      done = true;
    } finally {
      if (!done)
        C.cldelete(pNative);
    }

    m_pc = pObj;
  }

  ~CPumpCalculator()
  {
    Dispose(false);
  }

  private unsafe void native_dtor() {
    CQpdPumpCalculator* pNative = m_pc;

    // end must run before cldelete frees the block; setting m_pc to null makes repeat calls do
    // nothing.
    if(pNative != null) {
      CQpdPumpCalculator.end(pNative);
      C.cldelete(pNative);
      m_pc = null;
    }
  }

  // -------------------------------------------------------------------------------
  // interface

  public unsafe void reset() 
  {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null)
      CQpdPumpCalculator.reset(pThis);
  }

  public unsafe bool hasCurveData() {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null)
      return CQpdPumpCalculator.hasCurveData(pThis);

    return false;
  }

  public unsafe void setOperationPoint(float qv, float dp)
  {
    CQpdPumpCalculator* pThis = m_pc;

    if(pThis != null)
      CQpdPumpCalculator.setOperationPoint(pThis, qv, dp);
  }

  public unsafe void setOperationPointInModelUnits(float qv_ls, float dp_pa)
  {
    CQpdPumpCalculator* pThis = m_pc;

    if(pThis != null)
      CQpdPumpCalculator.setOperationPoint_asModelValue(pThis, qv_ls, dp_pa);
  }

  public unsafe void setOperationPoint2(float qv, float dp)
  {
    CQpdPumpCalculator* pThis = m_pc;

    // Sets the second point through its own native routine; setOperationPoint is not involved.
    if(pThis != null)
      CQpdPumpCalculator.setOperationPoint2(pThis, qv, dp);
  }

  public unsafe void setOperationPointInModelUnits2(float qv_ls, float dp_pa)
  {
    CQpdPumpCalculator* pThis = m_pc;

    if(pThis != null)
      CQpdPumpCalculator.setOperationPoint2_asModelValue(pThis, qv_ls, dp_pa);
  }

  public unsafe bool setQvPresentationUnit(unitId unitId) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null)
      return CQpdPumpCalculator.setQvPresentationUnit(pThis, (short)unitId);
    
    // false here also means no native object, which a caller cannot tell from a rejected unit.
    return false;
  }

  public unsafe bool setDpPresentationUnit(unitId unitId) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null)
      return CQpdPumpCalculator.setDpPresentationUnit(pThis, (short)unitId);

    return false;
  }

  public unsafe void setDefaultPresentationUnits() {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null)
      CQpdPumpCalculator.setDefaultPresentationUnits(pThis);
  }

  public unsafe float qvToPresentationUnit(float qv_ls) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null) 
      return CQpdPumpCalculator.qvToPresentationUnit(pThis, qv_ls);

    // 0 is returned when no native object exists, the same value as a real converted zero.
    return 0;
  }

  public unsafe float dpToPresentationUnit(float dp_pa) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null)
      return CQpdPumpCalculator.dpToPresentationUnit(pThis, dp_pa);

    return 0;
  }

  public unsafe float qvFromPresentationUnit(float qv) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null)
      return CQpdPumpCalculator.qvFromPresentationUnit(pThis, qv);

    return 0;
  }

  public unsafe float dpFromPresentationUnit(float dp) {
    CQpdPumpCalculator* pThis = m_pc;

    if (pThis != null)
      return CQpdPumpCalculator.dpFromPresentationUnit(pThis, dp);

    return 0;
  }

  public unsafe void setDiagramBkgColor(short r, short g, short b) {
    CQpdPumpCalculator* pThis = m_pc;
    if (pThis != null)
      CQpdProductCalculator.setDiagramBkgColor((CQpdProductCalculator*)pThis, r, g, b);
  }

  // -------------------------------------------------------------------------------------
  protected internal unsafe void copyNativeObjFrom(CQpdPumpCalculator* pc) {
    CQpdPumpCalculator* pThis = m_pc;

    // Copies from a native object the caller still owns into this instance's block.
    if (pThis != null)
      CQpdPumpCalculator.copyFrom(pThis, pc);
  }

  /* pseudodestructor */
  private unsafe void native_pdtor() {
    CQpdPumpCalculator* pNative = m_pc;
    if(pNative != null) {
      CQpdPumpCalculator.end(pNative);
      C.cldelete(pNative);
      m_pc = null;
    }
  }


  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
  protected virtual void Dispose(bool disposing) 
  {
    // Both paths end and free the native object and set m_pc to null, so explicit disposal
    // followed by finalization never frees it twice.
    if(disposing) {
      native_dtor();
    } else {
      native_pdtor();
    }
  }

  public void Dispose() 
  {
    Dispose(true);
    // Keeps the finalizer from calling Dispose(false) after explicit disposal.
    GC.SuppressFinalize(this);
  }

}  // class
}  // namespace
