/*
 * Wraps one natively allocated CQpdAHUCalculator and forwards each public call to the matching
 * static CQpdAHUCalculator routine with the stored pointer. The constructor allocates and
 * initializes the native block. Every later call reads m_ac and does nothing, or returns false or
 * 0, once it is null. Dispose or the finalizer ends and frees the block once. Managed enums are
 * cast to their native counterparts, so their numeric values must match.
 */
using System;

namespace TorviLix {
public partial class CAHUCalculator : IDisposable {
  /// <summary>
  /// Owns the native object; null means allocation failed or the object has been released.
  /// </summary>
  protected unsafe CQpdAHUCalculator* m_ac = null;

  public unsafe CAHUCalculator()
  {
    // Byte count handed to C.clnew; it must cover what CQpdAHUCalculator.init writes.
    ulong size    = 22595;
    void* pNative = C.clnew(size);
    // Stays false if init throws, so the finally block frees the raw block; the exception still
    // propagates and m_ac is never assigned.
    bool done     = false;
    CQpdAHUCalculator* pObj = null;

    try {
      if(pNative != null)
        pObj = CQpdAHUCalculator.init((CQpdAHUCalculator*) pNative);
      done = true;
    } finally {
      if(!done)
        C.cldelete(pNative);
    }

    // A failed allocation leaves pObj null, so m_ac is null and every method becomes a no-op.
    m_ac = pObj;
  }

  ~CAHUCalculator()
  {
    Dispose(false);
  }

  private unsafe void native_dtor() {
    CQpdAHUCalculator* pNative = m_ac;

    // end runs on the block before cldelete frees it; clearing m_ac makes a second call do
    // nothing.
    if(pNative != null) {
      CQpdAHUCalculator.end(pNative);
      C.cldelete(pNative);
      m_ac = null;
    }
  }

  // -------------------------------------------------------------------------------
  // interface

  public unsafe void reset() 
  {
    CQpdAHUCalculator* pThis = m_ac;

    if(pThis != null)
      CQpdAHUCalculator.reset(pThis);
  }

  public unsafe bool hasSupplyAir() {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.hasSystem(pThis, (CQpd.systemTypeId)systemTypeId.supplyAir);

    return false;
  }

  public unsafe bool hasExtractAir() {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.hasSystem(pThis, (CQpd.systemTypeId)systemTypeId.extractAir);

    return false;
  }

  public unsafe bool hasSupplyAirSoundData() {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.hasSoundData(pThis, (CQpd.systemTypeId)systemTypeId.supplyAir);

    return false;
  }

  public unsafe bool hasExtractAirSoundData() {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.hasSoundData(pThis, (CQpd.systemTypeId)systemTypeId.extractAir);

    return false;
  }

  public unsafe void setOperationPoint(systemTypeId systypeId, float qv, float dp)
  {
    CQpdAHUCalculator* pThis = m_ac;

    if(pThis != null)
      CQpdAHUCalculator.setOperationPoint(pThis, (CQpd.systemTypeId)systypeId, qv, dp);
  }

  public unsafe void setOperationPointInModelUnits(systemTypeId systypeId, float qv_ls, float dp_pa)
  {
    CQpdAHUCalculator* pThis = m_ac;

    // Forwards to the native _asModelValue variant instead of the plain setOperationPoint routine.
    if(pThis != null)
      CQpdAHUCalculator.setOperationPoint_asModelValue(pThis, (CQpd.systemTypeId)systypeId, qv_ls, dp_pa);
  }

  public unsafe bool setQvPresentationUnit(unitId unitId) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.setQvPresentationUnit(pThis, (short)unitId);
    
    return false;
  }

  public unsafe bool setDpPresentationUnit(unitId unitId) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.setDpPresentationUnit(pThis, (short)unitId);

    return false;
  }

  public unsafe void setDefaultPresentationUnits() {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      CQpdAHUCalculator.setDefaultPresentationUnits(pThis);
  }

  public unsafe float qvToPresentationUnit(float qv_ls) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.qvToPresentationUnit(pThis, qv_ls);

    // 0 is also returned when there is no native object, so a caller cannot tell it from a real
    // converted zero.
    return 0;
  }

  public unsafe float dpToPresentationUnit(float dp_pa) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.dpToPresentationUnit(pThis, dp_pa);

    return 0;
  }

  public unsafe float qvFromPresentationUnit(float qv) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.qvFromPresentationUnit(pThis, qv);

    return 0;
  }

  public unsafe float dpFromPresentationUnit(float dp) {
    CQpdAHUCalculator* pThis = m_ac;

    if (pThis != null)
      return CQpdAHUCalculator.dpFromPresentationUnit(pThis, dp);

    return 0;
  }

  public unsafe void setDiagramBkgColor(short r, short g, short b) {
    CQpdAHUCalculator* pThis = m_ac;
    if (pThis != null)
      CQpdProductCalculator.setDiagramBkgColor((CQpdProductCalculator*)pThis, r, g, b);
  }

  // -------------------------------------------------------------------------------------
  protected internal unsafe void copyNativeObjFrom(CQpdAHUCalculator* ac) {
    CQpdAHUCalculator* pThis = m_ac;

    // Copies native state into this object's own block; the source pointer stays owned by its
    // caller.
    if (pThis != null)
      CQpdAHUCalculator.copyFrom(pThis, ac);
  }

  /* pseudodestructor */
  private unsafe void native_pdtor() {
    CQpdAHUCalculator* pNative = m_ac;
    if(pNative != null) {
      CQpdAHUCalculator.end(pNative);
      C.cldelete(pNative);
      m_ac = null;
    }
  }


  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
  protected virtual unsafe void Dispose(bool disposing) 
  {
    // Explicit disposal releases inline; the finalizer path goes through native_pdtor, which does
    // the same end-then-free steps.
    if(disposing) {
      CQpdAHUCalculator* pNative = m_ac;
      if(pNative != null) {
        CQpdAHUCalculator.end(pNative);
        C.cldelete(pNative);
        m_ac = null;
      }
    } else {
      native_pdtor();
    }
  }

  public void Dispose() 
  {
    Dispose(true);
    // Stops the finalizer from running Dispose(false) on an object that is already released.
    GC.SuppressFinalize(this);
  }

}  // class
}  // namespace
