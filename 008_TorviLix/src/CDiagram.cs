using System;

namespace TorviLix {

// Where a drawn diagram lies in its image and the values at its edges (presentation units): a
// calculator fills it when it draws, and a click on the image is turned back into values with it.
public class CDiagram {
  internal CQpdDiagram m_dg;

  public CDiagram()
  {
  }

  public unsafe bool isPixelInsideDiagram(int x, int y) {
    fixed (CQpdDiagram* pThis = &m_dg)
      return CQpdDiagram.isPixelInsideDiagram(pThis, x, y);
  }

  public unsafe float xPixelToReal(int x) {
    fixed (CQpdDiagram* pThis = &m_dg)
      return (float)CQpdDiagram.xPixelToReal(pThis, x);
  }

  public unsafe float yPixelToReal(int y) {
    fixed (CQpdDiagram* pThis = &m_dg)
      return (float)CQpdDiagram.yPixelToReal(pThis, y);
  }
}  // class

// -----------------------------------------------------------------------------

// A connection size in mm: width and height of a rectangular connection, the diameter as width
// (height 0) of a round one.
public class CConnectionSize {
  protected float m_width;
  protected float m_height;

  public CConnectionSize()
  {
    m_width  = 0.0f;
    m_height = 0.0f;
  }

  public float width  { get { return m_width;} set{ m_width = value;} }
  public float height { get { return m_height;} set{ m_height = value;} }

  public bool isRectangular() {
    return m_height > 0.0f;
  }
}  // class

}  // namespace
