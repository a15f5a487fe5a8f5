/*
 * View model for one process of a product: it holds a data input panel and draws the operating
 * point diagram and the sound graph through IProcessProduct. A click on the diagram, given as X
 * and then Y, sets a new operating point, and a typed flow sets an adjusted one. Either way,
 * refreshDiagrams reads the point back, writes the qv, dp and ve values, the adjustment and the
 * total sound into ProductData, and redraws both images at their sizes. The selfChange flag blocks
 * refreshes while this class writes into ProductData, so its input events don't loop back.
 */
using BrowserControlLib.Utils;
using System;
using System.Drawing;
using BrowserControlLib.WPF.ViewModels;
using QProductBrowse.Common;
using TorviLix;
using QProductBrowse.Interfaces;

namespace QProductBrowse.SrcProperties.ViewModels
{
    public class ProductProcessVM : BrowserControlLib.WPF.ViewModels.CBaseViewModel, IDisposable
    {
      QProductBrowse.Common.CUnits processUnits;
      private ProductProcessVM()
      {
        selfChange = 0;
        // Unit conversion and formatting in this class use this clone rather than CUnits.current.
        processUnits = (QProductBrowse.Common.CUnits)QProductBrowse.Common.CUnits.current.Clone();
        m_diagramClickable = true;
      }
      protected ProductProcessVM(IProcessProduct processProduct):this()
      {
        m_clickX = m_clickY = 0;
        m_processProduct = processProduct;
        m_diagramSz = new Size(256, 256);
        m_soundSz = new Size(256, 256);
      }

      /// <summary>
      /// initProductData runs here, before any refresh, because refreshDiagrams relies on
      /// ProductData being set.
      /// </summary>
      public ProductProcessVM(partClassId pcid, processId processId, IProcessProduct processProduct)
        : this(processProduct)
      {
        m_partClass = pcid;
        m_processId = processId;
        Title = CCommonUtils.localizedProcessName(processId);
        initProductData();
        setIsClickable();
      }

      processId m_processId;
      string m_title;

      public string Title
      {
        get { return m_title; }
        set 
        {
          m_title = value;
          OnPropertyChanged("Title");
        }
      }

      bool m_soundSpectrum;
      bool m_diagramClickable;
      int m_clickX;
      int m_clickY;
      TorviLix.CDiagram m_diagram = null;
      System.Drawing.Image m_diagramImg = null;
      System.Drawing.Size m_diagramSz = new System.Drawing.Size();

      public System.Drawing.Image DiagramImage
      {
        get { return m_diagramImg; }
      }
      public System.Drawing.Size DiagramImageSize
      {
        get { return m_diagramSz; }
        set { m_diagramSz = value; refreshDiagrams(false); }
      }

      System.Drawing.Image m_soundImg = null;
      System.Drawing.Size m_soundSz = new System.Drawing.Size();
      public System.Drawing.Image SoundSpectrumImage
      {
        get { return m_soundImg; }
      }
      public System.Drawing.Size SoundSpectrumImageSize
      {
        get { return m_soundSz; }
        set { m_soundSz = value; refreshDiagrams(false); }
      }

      /// <summary>
      /// Setting X alone triggers a refresh that returns early, because only one coordinate is
      /// non-zero. For example, X = 120 followed by Y = 80 applies the point once Y is set, and
      /// both coordinates are then reset to 0.
      /// </summary>
      public int DiagramClickPointX
      {
        get { return m_clickX; }
        set { m_clickX = value; refreshDiagrams(false); }
      }
      public int DiagramClickPointY
      {
        get { return m_clickY; }
        set
        {
          m_clickY = value;
          OnPropertyChanged("DiagramClickPointY"); refreshDiagrams(false);
        }
      }
      public bool SoundSpectrumVisible
      {
        get { return m_soundSpectrum; }
        set
        {
          m_soundSpectrum = value;
          OnPropertyChanged("SoundSpectrumVisible");
        }
      }
      public bool DiagramClickable
      {
        get { return m_diagramClickable; }
        set
        {
          m_diagramClickable = value;
          OnPropertyChanged("DiagramClickable");
        }
      }
      public TorviLix.CDiagram Diagram
      {
        get { return m_diagram; }

        private set
        {
          m_diagram = value;
        }
      }

      BrowserControlLib.WPF.ViewModels.ProductDataInputVM m_prData;
      public BrowserControlLib.WPF.ViewModels.ProductDataInputVM ProductData
      {
        get { return m_prData; }
        set { m_prData = value; OnPropertyChanged("ProductData"); }
      }

      public TorviLix.processId ProcessId
      {
        get { return m_processId; }
      }

      IProcessProduct m_processProduct;

      /// <summary>
      /// Does nothing while selfChange is non-zero. When both click coordinates are positive, it
      /// sends them with the diagram size to setOperationPoint, together with the locked adjustment
      /// if there is one, and zeroes them. When only one coordinate is positive, it waits for the
      /// other.
      /// </summary>
      public void refreshDiagrams(bool internalChange)
      {
        if (selfChange != 0) return;
        if ((m_clickX > 0) && (m_clickY > 0))
        {
          float? aj = null;
          if (ProductData.isAdjustmentLocked((int)m_processId))
          {
            float lockedAdj;
            if (ProductData.getAdjustment((int)m_processId, out lockedAdj)) aj = lockedAdj;
          }
          m_processProduct.setOperationPoint(m_processId, m_clickX, m_clickY, m_diagramSz, aj);
          m_clickX = m_clickY = 0;
        }
        else if ((m_clickX > 0) || (m_clickY > 0)) return;

        COperationPoint op;
        float qv, dp, ve;
        string sv;
        if (m_processProduct.getOperationPoint(m_processId, out op))
        {
          selfChange = 1;
          op.getPresentationValues(out qv, out dp, out ve, processUnits);
          sv = processUnits.qvToString(m_processId, qv);
          // On an internal change the flow text the user typed is kept, so it is not replaced by
          // its reformatted value.
          if (internalChange && ProductData.flows.ContainsKey((int)m_processId))
          {
            sv = ProductData.flows[(int)m_processId].DataValue;
          }
          // The adjustment is shown with one decimal and the total sound with none.
          ProductData.setData((int)m_processId, sv,
            processUnits.dpToString(m_processId, dp), processUnits.veToString(m_processId, ve),
            op.adjustment.ToString("F1"), op.totalSound.ToString("F0"));
          selfChange = 0;
        }

        // An image is drawn only for a non-empty size; both sizes start at 256x256.
        if (!m_diagramSz.IsEmpty)
        {
          if (m_diagramImg != null) m_diagramImg.Dispose();
          m_processProduct.getTechDiagram(m_processId, out m_diagram, out m_diagramImg, m_diagramSz);
          OnPropertyChanged("DiagramImage");
        }
        if (!m_soundSz.IsEmpty)
        {
          if (m_soundImg != null) m_soundImg.Dispose();
          m_processProduct.getSoundGraph(m_processId, out m_soundImg, m_soundSz);
          OnPropertyChanged("SoundSpectrumImage");
        }
      }
      /// <summary>
      /// With a click pending it just runs refreshDiagrams. Otherwise it applies the current flow
      /// qv_ls again as an adjusted point, with the locked adjustment if there is one, so a changed
      /// adjustment takes effect at the same flow.
      /// </summary>
      public void refreshDiagramsAdjusted()
      {
        if (selfChange != 0) return;
        if ((m_clickX > 0) || (m_clickY > 0))
        {
          refreshDiagrams(false);
          return;
        }
        COperationPoint op;
        if (m_processProduct.getOperationPoint(m_processId, out op))
        {
          float? aj = null;
          if (ProductData.isAdjustmentLocked((int)m_processId))
          {
            float lockedAdj;
            if (ProductData.getAdjustment((int)m_processId, out lockedAdj)) aj = lockedAdj;
          }
          m_processProduct.setAdjustedOperationPoint(m_processId, op.qv_ls, aj);
          refreshDiagrams(false);
        }
      }
      public override string ToString()
      {
        return Title;
      }
      /// <summary>
      /// Two view models are equal when their process ids match, whatever product they belong to;
      /// GetHashCode uses the same id, so the two stay consistent.
      /// </summary>
      public override bool Equals(object obj)
      {
        ProductProcessVM ppvm = obj as ProductProcessVM;
        if (ppvm == null) return base.Equals(obj);
        return ppvm.ProcessId == ProcessId;
      }
      public override int GetHashCode()
      {
        return m_processId.GetHashCode();
      }
      partClassId m_partClass;
      public virtual void Dispose()
      {
        if (m_diagramImg != null) m_diagramImg.Dispose();
        if (m_soundImg != null) m_soundImg.Dispose();
      }

      /// <summary>
      /// Non-zero while this class writes into ProductData; both refresh methods return at once
      /// while it is set.
      /// </summary>
      short selfChange = 0;
      /// <summary>
      /// Only processId.shell gets the AirTerminal template and input values; for any other process
      /// ProductData is an empty ProductDataInputVM. The flow field is editable only for the listed
      /// part classes. The finally block resets selfChange even if setup throws.
      /// </summary>
      private void initProductData()
      {
        try
        {
          selfChange = 1;
          BrowserControlLib.WPF.ViewModels.ProductDataInputVM prData = new BrowserControlLib.WPF.ViewModels.ProductDataInputVM();
          string qvu = string.Empty, wlp = string.Empty, dpu = string.Empty, veu = string.Empty;
          switch (m_processId)
          {
            case processId.shell:
              TorviLix.CUnits.getUnitLabel(processUnits.airQvUnitId, ref qvu, false);
              TorviLix.CUnits.getUnitLabel(unitId.wLp, ref wlp, false);
              TorviLix.CUnits.getUnitLabel(processUnits.airDpUnitId, ref dpu, false);
              TorviLix.CUnits.getUnitLabel(processUnits.airVeUnitId, ref veu, false);
              processUnits.airQvUnitId = QProductBrowse.Common.CUnits.current.airQvUnitId;
              bool isQV = (m_partClass == partClassId.acs) || (m_partClass == partClassId.actc) || (m_partClass == partClassId.acrd) || (m_partClass == partClassId.acrv) || (m_partClass == partClassId.gdt);
              isQV |= (m_partClass == partClassId.sc);
              prData.TemplateName = "AirTerminal";
              prData.InputValueChanged += new EventHandler(ProductProcessVM_InputValueChanged);
              ProductDataInputValueVM inputVmQv = new ProductDataInputValueVM() { UnitLabel = qvu, IsEditable = isQV };
              ProductDataInputValueVM inputVmDp = new ProductDataInputValueVM() { UnitLabel = dpu };
              ProductDataInputValueVM inputVmV = new ProductDataInputValueVM() { UnitLabel = veu };
              ProductDataInputValueVM inputVmLwA = new ProductDataInputValueVM() { UnitLabel = "Lp10A" };
              prData.initProcess((int)m_processId, inputVmQv, wlp, inputVmDp, inputVmV, inputVmLwA);
              break;
          }
          ProductData = prData;
        }
        finally
        {
          selfChange = 0;
        }

      }
      /// <summary>
      /// Converts the typed flow with convertQvUnits and applies it as an adjusted operating point;
      /// refreshDiagrams(true) then keeps the typed text. Nothing changes if the flow can't be read
      /// or converted.
      /// </summary>
      void ProductProcessVM_InputValueChanged(object sender, EventArgs e)
      {
        float dv;
        if (ProductData.getFlow((int)m_processId, out dv))
        {
          double va = dv;
          if (processUnits.convertQvUnits(m_processId, true, ref va))
          {
            float? aj = null;
            if (ProductData.isAdjustmentLocked((int)m_processId))
            {
              float lockedAdj;
              if (ProductData.getAdjustment((int)m_processId, out lockedAdj)) aj = lockedAdj;
            }

            m_processProduct.setAdjustedOperationPoint(m_processId, (float)va, aj);
            refreshDiagrams(true);
          }
        }
      }

      /// <summary>
      /// Only shell, tailpipe and element diagrams accept clicks.
      /// </summary>
      private void setIsClickable()
      {
        if ((m_processId == processId.shell) || (m_processId == processId.tailpipe) || (m_processId == processId.element))
          m_diagramClickable = true;
        else m_diagramClickable = false;
      }
    }
}
