/*
 * Wraps one native CQpdRadiatorCalculator created in the constructor. Each call forwards the
 * stored pointer to the matching static routine, and once m_rc is null every method does nothing
 * or returns false. Unit setters cast unitId to short, so managed and native unit ids must agree
 * numerically.
 */
using System;

namespace TorviLix {
public partial class CRadiatorCalculator : IDisposable {
  protected unsafe CQpdRadiatorCalculator* m_rc = null;

  public unsafe CRadiatorCalculator()
  {
    // Byte count handed to C.clnew for the native object.
    ulong size    = 183;
    void* pNative = C.clnew(size);
    // If init throws, done stays false and the finally block frees the block; the exception then
    // leaves the constructor with m_rc unset.
    bool done     = false;
    CQpdRadiatorCalculator* pObj = null;

    try {
      if (pNative != null)
        pObj = CQpdRadiatorCalculator.init((CQpdRadiatorCalculator*)pNative);
      done = true;
    } finally {
      if (!done)
        C.cldelete(pNative);
    }

    m_rc = pObj;
  }

  ~CRadiatorCalculator()
  {
    Dispose(false);
  }

  private unsafe void native_dtor() {
    CQpdRadiatorCalculator* pNative = m_rc;

    // end runs on the block before cldelete frees it; setting m_rc to null stops a second release.
    if(pNative != null) {
      CQpdRadiatorCalculator.end(pNative);
      C.cldelete(pNative);
      m_rc = null;
    }
  }

  // -------------------------------------------------------------------------------
  // interface

  public unsafe void reset() 
  {
    CQpdRadiatorCalculator* pThis = m_rc;

    if (pThis != null)
      CQpdRadiatorCalculator.reset(pThis);
  }

  public unsafe bool setPowerPresentationUnit(unitId unitId) {
    CQpdRadiatorCalculator* pThis = m_rc;

    if (pThis != null)
      return CQpdRadiatorCalculator.setPowerPresentationUnit(pThis, (short)unitId);

    // false also stands for a missing native object.
    return false;
  }

  public unsafe bool setTemperaturePresentationUnit(unitId unitId) {
    CQpdRadiatorCalculator* pThis = m_rc;

    if (pThis != null)
      return CQpdRadiatorCalculator.setTemperaturePresentationUnit(pThis, (short)unitId);

    return false;
  }

  public unsafe bool setVolumePresentationUnit(unitId unitId) {
    CQpdRadiatorCalculator* pThis = m_rc;

    if (pThis != null)
      return CQpdRadiatorCalculator.setVolumePresentationUnit(pThis, (short)unitId);

    return false;
  }

  public unsafe bool setMassFlowPresentationUnit(unitId unitId) {
    CQpdRadiatorCalculator* pThis = m_rc;

    if (pThis != null)
      return CQpdRadiatorCalculator.setMassFlowPresentationUnit(pThis, (short)unitId);

    return false;
  }


  /// <summary>
  /// Width and height are passed through unchanged as shorts, with no range check on this side.
  /// </summary>
  public unsafe void setActiveSize(short width_mm, short height_mm) {
    CQpdRadiatorCalculator* pThis = m_rc;

    if (pThis != null)
      CQpdRadiatorCalculator.setActiveSize(pThis, width_mm, height_mm);
  }

  public unsafe void setDiagramBkgColor(short r, short g, short b) {
    CQpdRadiatorCalculator* pThis = m_rc;
    if (pThis != null)
      CQpdProductCalculator.setDiagramBkgColor((CQpdProductCalculator*)pThis, r, g, b);
  }

  // -------------------------------------------------------------------------------------
  protected internal unsafe void copyNativeObjFrom(CQpdRadiatorCalculator* rc) {
    CQpdRadiatorCalculator* pThis = m_rc;

    // Copies from a caller-owned native object into this instance's own block.
    if (pThis != null)
      CQpdRadiatorCalculator.copyFrom(pThis, rc);
  }

  /* pseudodestructor */
  private unsafe void native_pdtor() {
    CQpdRadiatorCalculator* pNative = m_rc;
    if(pNative != null) {
      CQpdRadiatorCalculator.end(pNative);
      C.cldelete(pNative);
      m_rc = null;
    }
  }


  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
  protected virtual void Dispose(bool disposing) 
  {
    if(disposing) {
      native_dtor();
    } else {
      native_pdtor();
    }
  }

  public void Dispose() 
  {
    Dispose(true);
    // Suppresses the finalizer so Dispose(false) does not run after explicit disposal.
    GC.SuppressFinalize(this);
  }

}  // class
}  // namespace
