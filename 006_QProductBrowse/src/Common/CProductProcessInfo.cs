/*
 * Pairs one product item with a set of operating points and applies those points to the calculator
 * for that product kind. Each calculator property applies the points again every time it is read.
 * The constructor looks up a connection size once. If that lookup fails, the value is null, and
 * flowProduct then passes velocity or flow without a connection size. The one-argument constructor
 * adds a zero point for each process id that processIds reports. processIds in turn reads the
 * flow, pump, radiator or AHU calculator, depending on the product kind.
 */
namespace QProductBrowse.Common {
  using System.Collections.Generic;
  using TorviLix;
  using QProductBrowse.Interfaces;

  public class CProductProcessInfo {
    #region private
    private IProductItem m_prItem;
    private CProcessInfo m_processInfo;
    private CFlowProductCalculator m_fpc;
    private CRadiatorCalculator m_rpc;
    private TorviLix.CAHUCalculator m_apc;
    private TorviLix.CPumpCalculator m_ppc;
    private TorviLix.CConnectionSize m_conSize;
    #endregion private

    public CProductProcessInfo(IProductItem pi, CProcessInfo prInfo) {
      m_prItem = pi;
      m_processInfo = prInfo;
      CProductSearchItem psi = m_prItem.productItem;
      // The lookup fills m_conSize by ref and reports success; on failure the field is set to null
      // so later code can test for it.
      m_conSize = new CConnectionSize();
      if (!(CProductSearchManager.instance.productSearcher.getConnectionSizeOf(ref psi, ref m_conSize)))
        m_conSize = null;
    }

    public CProductProcessInfo(IProductItem pi)
      : this(pi, CProcessInfo.empty) {
      // processIds is evaluated once before the loop; every reported id gets zero values and no
      // connection size.
      foreach (processId pId in processIds) {
        m_processInfo.addOperationPoint(pId, 0.0f, 0.0f, 0.0f, null);
      }
    }

    public CConnectionSize connectionSize {
      get {
        return m_conSize;
      }
    }

    public CProcessInfo processInfo {
      get {
        return (m_processInfo);
      }
    }

    public CAHUCalculator ahuProduct {
      get {
        // The calculator is fetched again into m_apc on every read; only the supply and extract
        // points that are present are applied, and any other processes are ignored.
        CProductItemUtils.getAhuProductOf(m_prItem.productItem, ref m_apc);
        COperationPoint op;
        if (m_processInfo.hasOperationPoint(processId.SUPPLY_AIR)) {
          op = m_processInfo[processId.SUPPLY_AIR];
          m_apc.setOperationPointInModelUnits(systemTypeId.SUPPLY_AIR, op.qv_ls, op.dpTot_pa);
        }
        if (m_processInfo.hasOperationPoint(processId.EXTRACT_AIR)) {
          op = m_processInfo[processId.EXTRACT_AIR];
          m_apc.setOperationPointInModelUnits(systemTypeId.EXTRACT_AIR, op.qv_ls, op.dpTot_pa);
        }
        return m_apc;
      }
    }

    public CFlowProductCalculator flowProduct {
      get {
        CProductItemUtils.getFlowProductOf(m_prItem.productItem, ref m_fpc);
        // With no points, the calculator is returned exactly as fetched.
        if (m_processInfo.isEmpty)
          return m_fpc;
        for (int i = 0; i < m_processInfo.operationPointCount; ++i) {
          COperationPoint op = m_processInfo.operationPointAt(i);
          // With a connection size, flow and total pressure are passed together with it; otherwise
          // processes the calculator models by velocity get op.v_ms in place of flow.
          if (m_conSize != null)
            m_fpc.setOperationPointInModelUnitsCs(op.processId, op.qv_ls, op.dpTot_pa, m_conSize);
          else {
            float qv = op.qv_ls;
            if (m_fpc.isVelocityBasedModelled(op.processId))
              qv = op.v_ms;
            m_fpc.setOperationPointInModelUnits(op.processId, qv, op.dpTot_pa);
          }
        }
        return m_fpc;
      }
    }

    public CPumpCalculator pumpProduct {
      get {
        CProductItemUtils.getPumpProductOf(m_prItem.productItem, ref m_ppc);
        if (!m_processInfo.isEmpty) {
          // A pump takes only the first operating point; any later points are not applied.
          COperationPoint op = m_processInfo.operationPointAt(0);
          m_ppc.setOperationPointInModelUnits(op.qv_ls, op.dpTot_pa);
        }
        return m_ppc;
      }
    }

    public CRadiatorCalculator radiatorProduct {
      get {
        // The radiator calculator is returned without any operating points.
        CProductItemUtils.getRadiatorProductOf(m_prItem.productItem, ref m_rpc);
        return m_rpc;
      }
    }

    public List<processId> processIds {
      get {
        List<processId> proIds = new List<processId>();
        // Kinds are checked in order: flow, then radiator or pump, then AHU; any other kind yields
        // an empty list.
        if (CProductItemUtils.isFlowProductItem(m_prItem.productItem)) {
          processId[] fPids = { };
          flowProduct.getProcessIdsForDiagram(ref fPids);
          foreach (var pid in fPids)
            proIds.Add(pid);
        }
        else if (CProductItemUtils.isRadiatorProductItem(m_prItem.productItem) || CProductItemUtils.isPumpProductItem(m_prItem.productItem)) {
          bool isRadiator = CProductItemUtils.isRadiatorProductItem(m_prItem.productItem);
          if (m_prItem.productItem.mayHasDiagram()) {
            CDiagram diag = new CDiagram();
            System.IO.MemoryStream imgStream = new System.IO.MemoryStream();
            // HEATING is listed only if drawing a small trial diagram succeeds; the image itself
            // is discarded.
            if ((isRadiator && radiatorProduct.drawPowerDiagramPng(ref diag, ref imgStream, 30.0f, 50.0f, 50, 50)) ||
                (!isRadiator && pumpProduct.drawTechDiagramPng(ref diag, ref imgStream, 50, 50))) {
              imgStream.Close();
              proIds.Add(processId.HEATING);
            }
          }
        }
        else if (CProductItemUtils.isAHUProductItem(m_prItem.productItem)) {
          // Each ahuProduct read fetches the calculator again and reapplies the supply and extract
          // points.
          if (this.ahuProduct.hasSupplyAir())
            proIds.Add(processId.SUPPLY_AIR);
          if (this.ahuProduct.hasExtractAir())
            proIds.Add(processId.EXTRACT_AIR);
        }
        return proIds;
      }
    }

    public void copyProcessFrom(CProductProcessInfo other) {
      // Fills this instance's own process info from the other's; the m_processInfo reference
      // itself is not replaced.
      m_processInfo.copyFrom(other.m_processInfo);
    }
  }
}  // namespace QProductBrowse.Common
