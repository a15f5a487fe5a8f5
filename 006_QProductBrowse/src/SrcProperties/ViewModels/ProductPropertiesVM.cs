/*
 * View model behind the product properties panel. It holds the current product item, the
 * visibility of the properties, web link and design software sections, and one process view model
 * per process the product offers. init(model) swaps in a product and, unless told otherwise, first
 * copies the previous product's process state into it. It then rebuilds the process list and
 * selects a process again. The selected process is tracked as a numeric process id in
 * ActiveProcess. The first load picks the product's default process; later loads keep the previous
 * process when the new product offers it too. Selecting a process refreshes its diagrams.
 */
using System.Collections.Generic;
using BrowserControlLib.WPF.ViewModels;
using System.Linq;
using QProductBrowse.Interfaces;
using TorviLix;
using QProductBrowse.Common;

namespace QProductBrowse.SrcProperties.ViewModels
{
   /// <summary>
   /// At this point process images, and the immediate data they need, are known.
   /// Here, we need to assign images as part of loading the product properties.
   /// The collections are created here, to shorten further code.
   /// </summary>
   internal class ProductPropertiesVM : CBaseViewModel
   {
      // Review, whether to show in UI at all
      int m_activeProcess;
      bool m_webLink;
      bool m_designSw;
      bool m_properties;
      /// <summary>
      /// Static, so it is shared by all instances, but initProcesses overwrites it with the current
      /// process before each use.
      /// </summary>
      static int m_previousProcess = 0;
      /// <summary>
      /// True until a product replaces an earlier one with its state preserved; while true, old
      /// process view models are not disposed and the default process is chosen.
      /// </summary>
      bool m_firstRun;

      List<ProductProcessVM> m_processes;
      IProductPropertiesItem m_model;
      /// <summary>
      /// Holds the chosen process view model; non-process values, including null, reset
      /// ActiveProcess to 0.
      /// </summary>
      object m_selectedProcess;

      #region construction
      public ProductPropertiesVM()
      {
         init();
         m_activeProcess = 0;
         m_firstRun = true;
      }
      #endregion construction

      #region properties
      public int ActiveProcess
      {
         get { return m_activeProcess; }
         set
         {
            m_activeProcess = value;
         }
      }

      public bool WebLinkVisible
      {
         get { return m_webLink; }
         set
         {
            m_webLink = value;
            OnPropertyChanged("WebLinkVisible");
         }
      }

      public bool DesignSoftwareVisible
      {
         get { return m_designSw; }
         set
         {
            m_designSw = value;
            OnPropertyChanged("DesignSoftwareVisible");
         }
      }

      public bool PropertiesVisible
      {
         get { return m_properties; }
         set
         {
            m_properties = value;
            OnPropertyChanged("PropertiesVisible");
         }
      }

      public List<ProductProcessVM> Processes
      {
         get { return m_processes; }
         private set
         {
            m_processes = value;
            OnPropertyChanged("Processes");
         }
      }

      public object PropertyObject
      {
         get { return m_model; }
      }

      public object SelectedProcess
      {
         get { return m_selectedProcess; }
         set
         {
            m_selectedProcess = value;
            OnPropertyChanged("SelectedProcess");

            ProductProcessVM ppvm = m_selectedProcess as ProductProcessVM;
            if (ppvm != null)
            {
               ActiveProcess = (int)ppvm.ProcessId;
               ppvm.refreshDiagrams(false);
            }
            else
               ActiveProcess = 0;
         }
      }
      #endregion properties

      public bool init(IProductPropertiesItem model, bool preserveOp = true)
      {
         // A null model throws ArgumentNullException.
         if (model == null)
            throw new System.ArgumentNullException("model");

         // Preserve OP when changing products - size - family etc.
         if (preserveOp && m_model != null)
         {
            // The new model takes over the previous model's process data, so a size or family
            // change keeps the entered operating point.
            m_firstRun = false;
            model.processInfo.copyProcessFrom(m_model.processInfo);
         }

         m_model = model;
         OnPropertyChanged("PropertyObject");

         PropertiesVisible = m_model.hasProperties;
         initLinkVisibilities();
         // Processes are rebuilt after PropertyObject changes because each process view model
         // reads the new model.
         initProcesses(m_model.processInfo.processIds);

         if (SelectedProcess != null)
         {
            ((ProductProcessVM)SelectedProcess).refreshDiagramsAdjusted();
         }

         return true;
      }

      public bool init()
      {
         // Clears the panel: the sections are hidden and the process list is empty, while any
         // earlier model reference is kept.
         WebLinkVisible = false;
         DesignSoftwareVisible = false;
         PropertiesVisible = false;

         // sets processes -> background image etc
         initProcesses(new List<processId>());

         return true;
      }

      private void applyActiveProcess()
      {
         // FirstOrDefault gives null when no process has this id, such as 0; the selection, a
         // process of the earlier list, is then cleared, and ActiveProcess is kept.
         ProductProcessVM activeProcessVm = Processes.Where(pr => (int)pr.ProcessId == ActiveProcess).FirstOrDefault();
         if (activeProcessVm != null)
         {
            SelectedProcess = activeProcessVm;
         }
         else
         {
            m_selectedProcess = null;
            OnPropertyChanged("SelectedProcess");
         }
      }

      private void initDefaultProcess()
      {
         if (m_model == null)
            return;
         if (m_model.productItem == null)
            return;

         processId defPr = CProductItemUtils.defaultProcessIdOf(m_model.productItem);

         // Default processes often do not become available until
         // some adjustment is made (valves, certain flows, etc.)
         // Select default process first, and go through the list of
         // processes. Change process, if default process is not
         // available.

         ProductProcessVM defProcess = null;
         int tryCount = 0;
         bool tryExit = false;
         const int MAX_TRY = 2; // Number of times we try to go through processes to find a non-empty one

         // Trace: a default of LIQUID_FLOW that is not in the list becomes PACKAGE_FLOW on the
         // second round. For any other default, the second round repeats the same lookup. The loop
         // never runs more than MAX_TRY rounds.
         do
         {
            tryCount++;

            // Second round -> switch between two default processes
            if (tryCount == 2 && (defPr == processId.PACKAGE_FLOW || defPr == processId.LIQUID_FLOW))
               defPr = (defPr == processId.PACKAGE_FLOW) ? processId.LIQUID_FLOW : processId.PACKAGE_FLOW;

            defProcess = Processes.Where(pr => pr.ProcessId == defPr).FirstOrDefault();
            tryExit = (defProcess == null && tryCount < MAX_TRY);
         }
         while (tryExit);

         // We found an existing process
         if (defProcess != null)
         {
            // set active process for calculator use
            ActiveProcess = (int)defProcess.ProcessId;
         }
         else // set default process, ignore tab visuals for now
            ActiveProcess = 0;
      }

      /// <summary>
      /// Builds one view model per process id, then decides the active process from the previous
      /// selection and applies it.
      /// </summary>
      private void initProcesses(List<processId> processList)
      {
         List<ProductProcessVM> pvms = new List<ProductProcessVM>();
         // After the loop, this stays true only when the list is non-empty and the current process
         // is not in it; that case sends selection to the default process.
         bool activeProcessFound = processList.Count > 0;   // by default if there are processes we have one active

         // select first process or don't fix it if we have previous process active (i.e. switching qualities)
         m_previousProcess = m_activeProcess;

         foreach (processId pid in processList)
         {
            if (m_activeProcess != 0 && (int)pid == m_activeProcess)
               activeProcessFound = false;

            // May have been changed if adjustment changes
            ProductProcessVM pvm = new ProductProcessVM(m_model.productItem.pcId(), pid, m_model);
            // Each process shows a sound spectrum only when the product has sound data for that
            // process.
            pvm.SoundSpectrumVisible = m_model.hasSoundData(pid);

            // Data processId specific data
            if (CProductItemUtils.isFlowProductItem(m_model.productItem))
            {
               pvm.ProductData.hasAdjustments = m_model.processInfo.flowProduct.hasAdjustment(pid);
               pvm.ProductData.hasSoundData = m_model.processInfo.flowProduct.hasSoundData(pid);
            }
            else if (CProductItemUtils.isAHUProductItem(m_model.productItem))
            {
               // For unit products, any process other than supply air is treated as extract air
               // when checking sound data.
               pvm.ProductData.hasSoundData = pid == processId.AIR_SUPPLY_FLOW ?
                  m_model.processInfo.ahuProduct.hasSupplyAirSoundData() :
                  m_model.processInfo.ahuProduct.hasExtractAirSoundData();
            }
            pvms.Add(pvm);
         }

         // A pipe component with a single process gets a general process title instead of a
         // process-specific one.
         if (pvms.Count == 1 && CProductItemUtils.isPipeComponentProductItem(m_model.productItem))
         {
            // Rename the process, which for now is the only implemented process for diagram.
            pvms[0].Title = Properties.Resources.Process_General;
         }

         // dispose the old PVM's
         if (m_firstRun == false && Processes != null)    // reusing the VM can reveal already disposed stuff like cropping etc
         {
            foreach (ProductProcessVM pvm in Processes)
            {
               pvm.Dispose();
            }
            Processes.Clear();
         }

         // A new list is assigned so the Processes change notice reaches the view with the rebuilt
         // set.
         Processes = new List<ProductProcessVM>(pvms);

         // if previous process is valid for the product, then select that
         if (m_previousProcess != 0 && activeProcessFound == true || m_firstRun == true)
            initDefaultProcess();
         else
            m_activeProcess = m_previousProcess;

         applyActiveProcess();
      }

      /// <summary>
      /// Shows the sections the current product has and hides the others.
      /// </summary>
      private void initLinkVisibilities()
      {
         WebLinkVisible = false;
         DesignSoftwareVisible = false;
         if (m_model.hasWebLink)
         {
            WebLinkVisible = true;
         }

         if (m_model.hasDesignSoftware)
         {
            DesignSoftwareVisible = true;
         }
      }
   }
}
