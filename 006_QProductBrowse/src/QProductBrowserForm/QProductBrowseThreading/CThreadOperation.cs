/*
 * Runs one kind of browser operation on a background thread that has its own product searcher. The
 * owner sets operation and then calls a startOperation overload, which aborts and joins any
 * running thread, stores the result callback and starts a new background thread in the manager's
 * UI culture. The overload chosen decides which executeOperation runs, and so which operation
 * kinds can be dispatched at all. Results go back through the stored callback and messages through
 * the status, error and notice events, all raised on the worker thread. Any exception other than
 * an abort is wrapped and passed to unhandledException.
 */
using System;
using System.Threading;
using QProductBrowse.Common;

namespace QProductBrowse.QProductBrowserForm.QProductBrowseThreading
{
    /// <summary>Represents a browser operation that can run in a thread-context</summary>
    internal class CThreadOperation : IDisposable
    {
        #region Construction/Destruction

        /// <summary>Constructor with parameter</summary>
        /// <param name="opr">The thread operation type</param>
        public CThreadOperation(ThreadedOperation opr)
        {
            // Create our own product search instance for this thread
            operation = opr;
            // Each operation owns its searcher for its whole life and registers it with the
            // browser. Dispose unregisters and disposes it, and leaves the field null.
            m_ps = new TorviLix.CProductSearch();
            CQproductBrowser.registerProductSearcher(m_ps);
        }

        #endregion

        #region Attributes

        /// <summary>The running operation</summary>
        public ThreadedOperation operation { get; set; }

        /// <summary>The running thread</summary>
        public Thread thread
        {
            get { return m_thread; }
        }

        /// <summary>The exclusive product searcher for operations running in this thread</summary>
        public TorviLix.CProductSearch productSearcher
        {
            get { return m_ps; }
        }

        #endregion

        #region Commands

        /// <summary>Checks running operations and terminates them if any is running</summary>
        public void checkThreadRunning()
        {
            // If the thread is already running, abort it first.
            if (m_thread != null && m_thread.IsAlive)
            {
                // Abort raises ThreadAbortException in the worker, which both executeOperation
                // overloads swallow. Join then blocks the caller until that thread has ended, so a
                // new start never overlaps the old thread.
                m_thread.Abort();
                m_thread.Join();
            }
        }

        /// <summary>Starts the specified operation</summary>
        public void startOperation()
        {
            // If the thread is already running, abort it first.
            checkThreadRunning();

            // Create thread
            m_thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.executeOperation));
            // Background threads do not keep the process alive when the application exits.
            m_thread.IsBackground = true;
            // The name carries the operation kind, for example "CThreadOperation:
            // FetchSearchResults", and handleException quotes it.
            m_thread.Name = "CThreadOperation: " + operation;
            // The UI culture is copied only when the manager has one set, so resource strings read
            // on the worker are localized like the UI.
            if (CThreadManager.instance.cultureInfo != null)
                m_thread.CurrentUICulture = CThreadManager.instance.cultureInfo;
            // This start runs the parameterless executeOperation, which handles only
            // LoadListPreviewImages and FetchSearchResults; any other kind does nothing.
            m_thread.Start();
        }

        /// <summary>Starts the specified operation</summary>
        /// <param name="obj">An object to pass to the operation</param>
        public void startOperation(object obj)
        {
            // If the thread is already running, abort it first.
            checkThreadRunning();

            // Create thread
            m_thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.executeOperation));
            m_thread.IsBackground = true;
            m_thread.Name = "CThreadOperation: " + operation;
            if (CThreadManager.instance.cultureInfo != null)
                m_thread.CurrentUICulture = CThreadManager.instance.cultureInfo;
            // This start runs executeOperation(object), which handles the index update and the
            // tree and list fetches. Only the list fetches read obj.
            m_thread.Start(obj);
        }

        /// <summary>Starts a thread which only invokes the given method</summary>
        public void startOperation(System.Windows.Forms.MethodInvoker deleg)
        {
            // The invoker stays stored after the run. loadListPreviewImages calls it on the worker
            // thread. A running thread is stopped before the invoker is swapped.
            checkThreadRunning();
            m_methodInvoker = deleg;
            this.startOperation();
        }

        /// <summary>Starts a thread which returns results over handler</summary>
        public void startOperation(psItemsHandler deleg)
        {
            // If the thread is already running, abort it first.
            checkThreadRunning();
            m_fetchCallback = deleg;
            // Used for searches: without obj the parameterless start is taken, and it reaches
            // fetchSearchResults, which delivers through this callback.
            this.startOperation();
        }

        /// <summary>Starts a thread which returns results over handler</summary>
        public void startOperation(object obj, psItemsHandler deleg)
        {
            // If the thread is already running, abort it first.
            checkThreadRunning();
            m_fetchCallback = deleg;
            // Used for list fetches, where obj is the search item whose subnodes are wanted.
            this.startOperation(obj);
        }

        /// <summary>Starts a thread which returns results over handler</summary>
        public void startOperation(object obj, EventHandler deleg)
        {
            // If the thread is already running, abort it first.
            checkThreadRunning();
            m_callback = deleg;
            // Only contentIndexUpdate calls m_callback.
            this.startOperation(obj);
        }

        /// <summary>IDisposable implementation</summary>
        public void Dispose()
        {
            // The thread is stopped before the searcher it may be using is unregistered and
            // disposed.
            checkThreadRunning();
            CQproductBrowser.unRegisterProductSearcher(m_ps);
            m_ps.Dispose();
            m_ps = null;
        }

        #endregion

        #region Events

        /// <summary>Event for status-messages within this thread</summary>
        public event stringHandler statusMessage;

        /// <summary>Event for error-messages within this thread</summary>
        public event stringHandler errorMessage;

        /// <summary>Event for notice-messages within this thread</summary>
        public event stringHandler noticeMessage;

        /// <summary>Event for unhandled thread exceptions</summary>
        public event threadExceptionHandler unhandledException;

        #endregion

        #region Internal routines

        /// <summary>Handles the real thread operation</summary>
        protected void executeOperation(object obj)
        {
            try
            {
                // None and kinds not listed here fall through and do nothing.
                switch (operation)
                {
                    case ThreadedOperation.ContentIndexUpdate:
                        contentIndexUpdate();
                        break;
                    case ThreadedOperation.FetchListItems:
                    case ThreadedOperation.FetchListSubItems:
                        // An obj that is not a search item arrives as null through the as cast.
                        fetchSubnodes(obj as TorviLix.CProductSearchItem);
                        break;
                    case ThreadedOperation.FetchTreeItems:
                        fetchManufacturers();
                        break;
                    case ThreadedOperation.FetchTreeWithOneClass:
                        fetchOneClass();
                        break;
                    default:
                        break;
                }
            }
            catch (ThreadAbortException)
            {
                // Don't catch this exception - makes no sense to report thread-Aborts
            }
            catch (Exception ex)
            {
                handleException(ex);
            }
        }

        /// <summary>Handles the real thread operation</summary>
        protected void executeOperation()
        {
            try
            {
                switch (operation)
                {
                    case ThreadedOperation.LoadListPreviewImages:
                        loadListPreviewImages();
                        break;
                    case ThreadedOperation.FetchSearchResults:
                        fetchSearchResults();
                        break;
                    default:
                        break;
                }
            }
            catch (ThreadAbortException)
            {
                // Don't catch this exception - makes no sense to report thread-Aborts
            }
            catch (Exception ex)
            {
                handleException(ex);
            }
        }

        /// <summary>Forwards unhandled exception to higher instances</summary>
        protected void handleException(Exception ex)
        {
            // The exception is wrapped with the thread's name and handed to the unhandledException
            // handlers, which run on this worker thread.
            unhandledException(new CUnhandledThreadException("Unhandled exception while operation \"" + m_thread.Name + "\"", ex));
            // Something serious - the thread should be definately been destroyed
            checkThreadRunning();
        }

        #endregion

        #region Internal functions - have to run in thread context

        /// <summary>Carries out the <code>ContentIndex</code> update</summary>
        private void contentIndexUpdate()
        {
            // Don't run it multiple times
            if (TorviLix.QpdSrv.isContentIndexUpdateChecked())
                m_callback(this, new EventArgs());
            else
            {
                // If the index check has already been done, the callback fires at once and the
                // index is not touched. Otherwise every path below also ends in the callback,
                // whether it succeeds or fails.
                string longMsg = QProductBrowse.Properties.Resources.Status_IndexUpdate + " ";
                // The one-element arrays are passed by ref so the check can hand back the lists of
                // files to add and to delete.
                string[] toAdds = new string[1];
                string[] toDels = new string[1];
                string[] animate = {"/", "--", "\\", "|"};

                // A false result skips all index work and raises an error message, but the
                // callback at the end still runs.
                if (TorviLix.QpdSrv.checkContentIndexUpdate(ref toAdds, ref toDels))
                {
                    // When there is nothing to add or delete, only the status reset is shown.
                    if (toAdds.Length > 0 || toDels.Length > 0)
                    {
                        statusMessage(longMsg + "|");

                        // animCounter runs on across both loops, so the spinner keeps its pace
                        // when it moves from deletions to additions.
                        int animCounter = 0;
                        int animIdx = 0;

                        // Remove deprecated files
                        for (int i = 0; i < toDels.Length; ++i, ++animCounter)
                        {
                            TorviLix.QpdSrv.deleteContentIndexOf(toDels[i]);
                            // The spinner advances on every fifth file. With 12 deletions, frames
                            // 0, 1 and 2 show at files 0, 5 and 10. The first addition is counter
                            // 12, so frame 3 shows at counter 15 and frame 0 again at 20.
                            if (animCounter % 5 == 0)
                            {
                                statusMessage(longMsg + animate[animIdx]);
                                // animIdx wraps after the last of the four frames, so it stays
                                // inside animate.
                                if (animIdx == (animate.Length - 1))
                                    animIdx = 0;
                                else
                                    ++animIdx;
                            }
                        }

                        // Update modified files
                        for (int i = 0; i < toAdds.Length; ++i, ++animCounter)
                        {
                            TorviLix.QpdSrv.updateContentIndexOf(toAdds[i]);
                            if (animCounter % 5 == 0)
                            {
                                statusMessage(longMsg + animate[animIdx]);
                                if (animIdx == (animate.Length - 1))
                                    animIdx = 0;
                                else
                                    ++animIdx;
                            }
                        }
                    }

                    // This reset runs on the success path, even when nothing needed changing.
                    statusMessage(QProductBrowse.Properties.Resources.Status_Empty);        // Reset message box
                }
                else
                    errorMessage(QProductBrowse.Properties.Resources.Status_IndexingFailed);

                // Called on the worker thread once the work is over, whatever the outcome.
                m_callback(this, new EventArgs());
            }
        }

        /// <summary>Fetches the subnodes of a treenode and returns their names</summary>
        private void fetchSubnodes(TorviLix.CProductSearchItem psi)
        {
            // The current filters are applied to this thread's own searcher before every query,
            // because the manager may have changed the active filter since the last run.
            CProductSearchManager.instance.applyFiltersTo(m_ps);

            // Get subnodes
            TorviLix.CProductSearchItem[] children = new TorviLix.CProductSearchItem[0];
            // children starts as an empty array and is filled through ref; psi goes by ref as
            // well.
            m_ps.getSubNodesOf(ref psi, ref children);

            // Sort them alphabetically
            CProductItemUtils psc = new CProductItemUtils();
            // CProductItemUtils serves as the comparer for the sort.
            Array.Sort(children, psc);

            // Transfer results to main thread
            m_fetchCallback(children);
        }

        /// <summary>Fetches search results and returns their names</summary>
        private void fetchSearchResults()
        {
            // Filters are applied to this thread's searcher first, including the active filter the
            // manager sets just before the search starts.
            CProductSearchManager.instance.applyFiltersTo(m_ps);

            // Perform the search
            TorviLix.CProductSearchItem[] results = new TorviLix.CProductSearchItem[0];
            int count = 0;
            // count acts as a status. 0 means success, -1 means a search error, and any other
            // value means more matches than maxResultsDb.
            m_ps.getFamiliesInCriterias(ref results, CProductSearchFilter.maxResultsDb, ref count);

            // Error Handling
            if (count != 0)
            {
                string em = "";
                // The error text in em is fetched, but only the numeric code goes into the
                // message.
                short err = m_ps.getLastError(ref em);

                if (count == -1)
                    errorMessage(QProductBrowse.Properties.Resources.Search_Error + " " + err.ToString());
                else
                {
                    string msg = QProductBrowse.Properties.Resources.Search_Too_Many_Results;
                    // With maxResultsDb set to 500, the message ends with " (>500)".
                    msg += " (>" + CProductSearchFilter.maxResultsDb.ToString() + ")";
                    errorMessage(msg);
                }

                // On any error the results callback is not called.
                return;
            }

            // Sort results
            CProductItemUtils psc = new CProductItemUtils();
            Array.Sort(results, psc);

            // There are three outcomes: 1 up to maxResultsUI results go to the callback, none
            // gives a notice, and more gives an error. With maxResultsUI 200 and 350 results, the
            // error ends with " (350/200)".
            if (results.Length > 0 && results.Length <= CProductSearchFilter.maxResultsUI)
                m_fetchCallback(results);
            else if (results.Length == 0)
                noticeMessage(QProductBrowse.Properties.Resources.Search_No_Products_Found);
            else
            {
                string msg = QProductBrowse.Properties.Resources.Search_Too_Many_Results;
                msg = msg + " (" + results.Length.ToString() + "/" + CProductSearchFilter.maxResultsUI.ToString() + ")";
                errorMessage(msg);
            }
        }

        /// <summary>Fetch the manufacturers first</summary>
        private void fetchManufacturers()
        {
            CProductSearchManager.instance.applyFiltersTo(m_ps);

            statusMessage(QProductBrowse.Properties.Resources.Status_Reading_Database);

            // Get all manufacturers
            TorviLix.CProductSearchItem[] childs = new TorviLix.CProductSearchItem[0];
            // Manufacturer nodes are passed to the callback unsorted.
            m_ps.getManufacturerNodes(ref childs);

            // Return it
            m_fetchCallback(childs);
            statusMessage(QProductBrowse.Properties.Resources.Status_Empty);        // Reset message box
        }

        /// <summary>Fetch the manufacturers using known base class</summary>
        private void fetchOneClass()
        {
            // Filters go to m_ps, but the class nodes are read through the searcher the manager
            // maps to the current thread.
            CProductSearchManager.instance.applyFiltersTo(m_ps);

            statusMessage(QProductBrowse.Properties.Resources.Status_Reading_Database);

            // Get first class node
            TorviLix.CProductSearchItem[] classes = new TorviLix.CProductSearchItem[0];
            // When this runs as the manager's browse operation, this returns the same searcher as
            // m_ps. On a thread the manager does not own, it returns the main searcher.
            TorviLix.CProductSearch ps = CThreadManager.instance.productSearcherByThread(Thread.CurrentThread);

            ps.getDisciplineNodes(ref classes);
            // If no child matches, psi stays a new, empty item, and that item's desc is what gets
            // copied below.
            TorviLix.CProductSearchItem psi = new TorviLix.CProductSearchItem();
            foreach (TorviLix.CProductSearchItem c in classes)
            {
                // A local copy is needed because a foreach variable cannot be passed by ref.
                TorviLix.CProductSearchItem c2 = c;
                TorviLix.CProductSearchItem[] childs = new TorviLix.CProductSearchItem[0];
                ps.getSubNodesOf(ref c2, ref childs);
                foreach (TorviLix.CProductSearchItem child in childs)
                {
                    // A child matches when its id contains PartClassId. break leaves only the
                    // inner loop, so a match under a later class replaces an earlier one.
                    if (child.id.Contains(CProductSearchManager.instance.PartClassId))
                    {
                        psi = child;
                        break;
                    }
                }
            }

            // Combine with all manufacturers
            TorviLix.CProductSearchItem[] manufs = new TorviLix.CProductSearchItem[0];
            m_ps.getManufacturerNodes(ref manufs);
            TorviLix.CProductSearchItem[] combined = new TorviLix.CProductSearchItem[manufs.Length];
            int j = 0;
            foreach (TorviLix.CProductSearchItem m in manufs)
            {
                TorviLix.CProductSearchItem m2 = m;
                // Every manufacturer node gets the description of the matched class.
                m2.desc = psi.desc;
                combined[j] = m2;
                ++j;
            }

            // Return it
            m_fetchCallback(combined);
            statusMessage(QProductBrowse.Properties.Resources.Status_Empty);        // Reset message box
        }

        /// <summary>Loads items one wants to see</summary>
        private void loadListPreviewImages()
        {
            // Runs the delegate stored by startOperation(MethodInvoker) on this worker thread.
            m_methodInvoker();
        }

        #endregion

        #region Attributes

        /// <summary>The running thread</summary>
        private System.Threading.Thread m_thread = null;

        /// <summary>The callback function, i.e. the fetch results routine</summary>
        private psItemsHandler m_fetchCallback;

        /// <summary>The callback function</summary>
        private EventHandler m_callback;

        /// <summary>
        /// Delegate run by loadListPreviewImages.
        /// </summary>
        private System.Windows.Forms.MethodInvoker m_methodInvoker;

        /// <summary>Product searcher specific for this thread</summary>
        private TorviLix.CProductSearch m_ps;

        #endregion
    }
}
