/*
 * Plain holder for one point made of a k value string, a qv float and an L02 float. It owns no
 * native memory, so disposal releases nothing.
 */
using System;


namespace TorviLix {

public class CkQvL02Point : IDisposable {
  protected string m_k; 
  protected float m_qv;
  protected float m_L02;

  public CkQvL02Point()
  {
    m_k      = "";
    m_qv     = 0.0f;
    m_L02    = 0.0f;
  }

  ~CkQvL02Point()
  {
    Dispose(false);
  }

  private void native_dtor() {

  }

  public void reset() {
    // Returns the fields to their constructor values.
    m_k = ""; m_qv = 0.0f; m_L02 = 0.0f;
  }

  public string kValue	{ get { return m_k;} set{ m_k = value;} }
  public float qv       { get { return m_qv;} set{ m_qv = value;} }
  public float L02	    { get { return m_L02;} set{ m_L02 = value;} }

  public static short attItemLen() {
    // Fixed count that is returned without an instance.
    return 14;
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
