/*
 * The operating points of a product, at most one per process. Adding a point for a process that
 * has one replaces it. empty gives a new, empty set on every read, so no two items share their points.
 */
using System.Collections.Generic;
using TorviLix;

namespace QProductBrowse.Common
{
  public class CProcessInfo
  {
    List<COperationPoint> m_points = new List<COperationPoint>();

    public static CProcessInfo empty
    {
      get { return new CProcessInfo(); }
    }

    public bool isEmpty
    {
      get { return m_points.Count == 0; }
    }

    public int operationPointCount
    {
      get { return m_points.Count; }
    }

    public COperationPoint this[processId process]
    {
      get { return operationPointByProcess(process); }
    }

    public void addOperationPoint(processId process, float qv_ls, float dpTot_pa, float adjustment, CConnectionSize cs)
    {
      COperationPoint op = new COperationPoint();
      op.init(process, qv_ls, dpTot_pa, adjustment, cs);
      addOperationPoint(op);
    }

    public void addOperationPoint(COperationPoint op)
    {
      m_points.RemoveAll(p => p.processId == op.processId);
      m_points.Add(op);
    }

    public bool hasOperationPoint(processId process)
    {
      return operationPointByProcess(process) != null;
    }

    public COperationPoint operationPointAt(int index)
    {
      return m_points[index];
    }

    public COperationPoint operationPointByProcess(processId process)
    {
      return m_points.Find(p => p.processId == process);
    }

    /// <summary>Replaces the points with copies of the other's (COperationPoint.copyFrom: without the adjustment).</summary>
    public void copyFrom(CProcessInfo other)
    {
      m_points.Clear();
      foreach (COperationPoint p in other.m_points)
      {
        COperationPoint op = new COperationPoint();
        op.copyFrom(p);
        m_points.Add(op);
      }
    }
  }
}
