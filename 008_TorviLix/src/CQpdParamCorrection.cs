/*
 * Holds one correction record as a string value plus kDp, kLw, kdLw and kL02 factors. It owns no
 * native memory, so its dispose helpers have nothing to release.
 */
using System;


namespace TorviLix {

public class CQpdParamCorrection : IDisposable {
  protected string m_value;
  protected float m_kDp;
  protected short m_kLw;
  protected short m_kdLw;
  protected float m_kL02;

  public CQpdParamCorrection()
  {
    m_value = "";
    m_kDp = 0.0f;
    m_kLw = 0;
    m_kdLw = 0;
    m_kL02 = 0.0f;
  }

  ~CQpdParamCorrection()
  {
    Dispose(false);
  }

  private void native_dtor() {

  }

  /// <summary>
  /// Restores the constructor's values, so a reused instance looks newly built.
  /// </summary>
  public void reset() {
    m_value = "";
    m_kDp = 0.0f;
    m_kLw = 0;
    m_kdLw = 0;
    m_kL02 = 0.0f;
  }

  public string value 	{ get { return m_value; } set{ m_value = value;} }
  public float kDp	    { get { return m_kDp; } set{ m_kDp = value;} }
  public short kLw	    { get { return m_kLw; } set{ m_kLw = value;} }
  public short kdLw     { get { return m_kdLw; } set{ m_kdLw = value;} }
  public float kL02	    { get { return m_kL02; } set{ m_kL02 = value;} }

  public static short attItemLen() {
    // Fixed count that is returned without touching any instance.
    return 18;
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
}  // namespace
