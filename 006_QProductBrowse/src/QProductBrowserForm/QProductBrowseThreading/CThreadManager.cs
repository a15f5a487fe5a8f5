/*
 * Keeps five long-lived thread operations, one per browser area (general, class tree, product
 * list, sub-list and search), behind a lazily created singleton. Each public method sets the
 * operation kind on its slot and starts it. Before that it aborts the slots whose results would
 * clash, and sets or clears the shared active filter that the workers apply to their own
 * searchers. Events attached here are attached to all five operations, so one handler hears every
 * worker. The file also holds sort extensions that swallow InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using TorviLix;
using QProductBrowse.Common;

namespace QProductBrowse.QProductBrowserForm.QProductBrowseThreading
{
    /// <summary>Operation types</summary>
    enum ThreadedOperation
    {
        /// <summary>Undefined operation</summary>
        None,

        /// <summary>Updates content index</summary>
        ContentIndexUpdate,

        /// <summary>Search operation for class nodes</summary>
        FetchTreeItems,

        /// <summary>Search operation retrieving all classes</summary>
        FetchTreeWithOneClass,

        /// <summary>Search operation for family nodes</summary>
        FetchListItems,

        /// <summary>Search operation for subitems nodes</summary>
        FetchListSubItems,

        /// <summary>Search operation including a search text and browsefield selections</summary>
        FetchSearchResults,

        /// <summary>List preview images in the thread</summary>
        LoadListPreviewImages
    };

    /// <summary>Browser Operation manger for threaded operations</summary>
    internal class CThreadManager : IDisposable
    {
        #region Singleton

        /// <summary>Singleton thread manager instance</summary>
        private static CThreadManager m_instance;

        /// <summary>Acces point to singleton instance for this application</summary>
        public static CThreadManager instance
        {
            get
            {
                // Created on first access, and again after Dispose has cleared the field.
                if (m_instance == null)
                    m_instance = new CThreadManager();
                return m_instance;
            }
        }

        #endregion

        #region Attributes

        /// <summary>Gets or sets a culture info for this application</summary>
        public System.Globalization.CultureInfo cultureInfo { get; set; }

        #endregion

        #region Events

        /// <summary>Event for status-messages within this thread</summary>
        public event stringHandler statusMessage
        {
            add
            {
                // The handler is added to all five operations. Adding the same handler twice makes
                // it fire twice for each message.
                m_generalOperation.statusMessage += value;
                m_browseOperation.statusMessage += value;
                m_listViewOperation.statusMessage += value;
                m_listViewSubOperation.statusMessage += value;
                m_searchOperation.statusMessage += value;
            }
            remove
            {
                m_generalOperation.statusMessage -= value;
                m_browseOperation.statusMessage -= value;
                m_listViewOperation.statusMessage -= value;
                m_listViewSubOperation.statusMessage -= value;
                m_searchOperation.statusMessage -= value;
            }
        }

        /// <summary>Event for error-messages within this thread</summary>
        public event stringHandler errorMessage
        {
            add
            {
                m_generalOperation.errorMessage += value;
                m_browseOperation.errorMessage += value;
                m_listViewOperation.errorMessage += value;
                m_listViewSubOperation.errorMessage += value;
                m_searchOperation.errorMessage += value;
            }
            remove
            {
                m_generalOperation.errorMessage -= value;
                m_browseOperation.errorMessage -= value;
                m_listViewOperation.errorMessage -= value;
                m_listViewSubOperation.errorMessage -= value;
                m_searchOperation.errorMessage -= value;
            }
        }

        /// <summary>Event for notice-messages within this thread</summary>
        public event stringHandler noticeMessage
        {
            add
            {
                m_generalOperation.noticeMessage += value;
                m_browseOperation.noticeMessage += value;
                m_listViewOperation.noticeMessage += value;
                m_listViewSubOperation.noticeMessage += value;
                m_searchOperation.noticeMessage += value;
            }
            remove
            {
                m_generalOperation.noticeMessage -= value;
                m_browseOperation.noticeMessage -= value;
                m_listViewOperation.noticeMessage -= value;
                m_listViewSubOperation.noticeMessage -= value;
                m_searchOperation.noticeMessage -= value;
            }
        }

        /// <summary>Event for unhandled exceptions in the thread-context</summary>
        public event threadExceptionHandler unhandledException
        {
            add
            {
                m_generalOperation.unhandledException += value;
                m_browseOperation.unhandledException += value;
                m_listViewOperation.unhandledException += value;
                m_listViewSubOperation.unhandledException += value;
                m_searchOperation.unhandledException += value;
            }
            remove
            {
                m_generalOperation.unhandledException -= value;
                m_browseOperation.unhandledException -= value;
                m_listViewOperation.unhandledException -= value;
                m_listViewSubOperation.unhandledException -= value;
                m_searchOperation.unhandledException -= value;
            }
        }

        #endregion

        #region Construction

        /// <summary>Constructor for the singleton</summary>
        private CThreadManager()
        { 
            // Create thread operations
            m_generalOperation = new CThreadOperation(ThreadedOperation.None);      // General
            // Every slot starts as None, and its kind is set just before each start. Each
            // construction also creates and registers that slot's own product searcher.
            m_browseOperation = new CThreadOperation(ThreadedOperation.None);       // Class
            m_listViewOperation = new CThreadOperation(ThreadedOperation.None);     // All/Products
            m_listViewSubOperation = new CThreadOperation(ThreadedOperation.None);  // SubProducts
            m_searchOperation = new CThreadOperation(ThreadedOperation.None);       // Search
        }

        #endregion

        #region Interface

        /// <summary>Destructs the singleton</summary>
        public void Dispose()
        {
            // Each Dispose aborts that slot's thread and disposes its searcher.
            m_generalOperation.Dispose();
            m_browseOperation.Dispose();
            m_listViewOperation.Dispose();
            m_listViewSubOperation.Dispose();
            m_searchOperation.Dispose();

            // Clearing the static field makes the next instance access build a new manager with
            // new searchers.
            m_instance = null;
        }

        /// <summary>Runs the content index update as a worker thread</summary>
        public void contentIndexUpdate(EventHandler deleg)
        {
            // Execute the fetch
            m_generalOperation.operation = ThreadedOperation.ContentIndexUpdate;
            // The null argument selects the parameterized start, whose dispatcher handles
            // ContentIndexUpdate. This slot is shared with preview loading, so each start aborts
            // the other.
            m_generalOperation.startOperation(null, deleg);
        }

        /// <summary>Fetches class nodes with respect of applied search filter as a worker thread</summary>
        public void fetchTreeItems(psItemsHandler deleg)
        {
            // First break off operations that may really harm
            m_listViewOperation.checkThreadRunning();
            // The list, sub-list and general slots are aborted, but a running search is left
            // alone.
            m_listViewSubOperation.checkThreadRunning();
            m_generalOperation.checkThreadRunning();

            // Reset active filter, class requests has priority and must be executed
            // without filtering (of course)
            CProductSearchManager.instance.activeFilter = null;

            // Execute the fetch
            m_browseOperation.operation = ThreadedOperation.FetchTreeItems;
            // The null argument picks the parameterized start, and the manufacturers are read with
            // the filter just cleared.
            m_browseOperation.startOperation(null, deleg);
        }

        /// <summary>Fetches class nodes with respect of applied search filter as a worker thread</summary>
        public void fetchTreeItemsWithOneClass(psItemsHandler deleg)
        {
            // Break off operations that may influence the query process.
            // Do not deactivate the filter because the product list must always respect it
            m_listViewOperation.checkThreadRunning();
            m_listViewSubOperation.checkThreadRunning();
            m_generalOperation.checkThreadRunning();

            // Execute the fetch
            m_browseOperation.operation = ThreadedOperation.FetchTreeWithOneClass;
            // Unlike fetchTreeItems, the active filter is kept, so the one-class tree is built
            // under the current search filter.
            m_browseOperation.startOperation(null, deleg);
        }

        /// <summary>Fetches family nodes with respect of applied search filter as a worker thread</summary>
        public void fetchListItems(TorviLix.CProductSearchItem psi, psItemsHandler deleg)
        {
            // First break off operations that may really harm
            m_listViewSubOperation.checkThreadRunning();
            // The running product list is not aborted here, because the start on the same slot
            // aborts it anyway; a running search is left alone.
            m_generalOperation.checkThreadRunning();

            // Reset active filter, family requests has priority and must be executed
            // without filtering (of course)
            CProductSearchManager.instance.activeFilter = null;

            // Execute the fetch
            m_listViewOperation.operation = ThreadedOperation.FetchListItems;
            // psi becomes the obj that fetchSubnodes receives.
            m_listViewOperation.startOperation(psi, deleg);
        }

        /// <summary>Fetches subitem nodes with respect of applied search filter as a worker thread</summary>
        public void fetchListSubItems(TorviLix.CProductSearchItem psi, psItemsHandler deleg)
        {
            // Execute the list fetch
            m_listViewSubOperation.operation = ThreadedOperation.FetchListSubItems;
            // No other slot is stopped; only an earlier sub-list fetch is replaced by this start.
            m_listViewSubOperation.startOperation(psi, deleg);
        }

        /// <summary>Fetches results of a search with respect of applied search filter as a worker thread</summary>
        public void fetchSearchResults(CProductSearchFilter psf, psItemsHandler deleg)
        {
            // Break off operations that may influence the operation
            m_listViewOperation.checkThreadRunning();
            // The general slot is not aborted, so an index update or preview load keeps running.
            m_listViewSubOperation.checkThreadRunning();

            // Set applied filter, this filter will be used for further list operations
            CProductSearchManager.instance.activeFilter = psf;

            // Execute the fetch
            m_searchOperation.operation = ThreadedOperation.FetchSearchResults;
            // Passing only the callback picks the parameterless start, which dispatches
            // FetchSearchResults. There, the filter set above is applied to the search slot's
            // searcher.
            m_searchOperation.startOperation(deleg);
        }

        /// <summary>Loads the given list of 3DGeometry images with respect of applied search filter as a worker thread</summary>
        public void loadListPreviewImages(MethodInvoker deleg)
        {
            // This shares the general slot with the content index update, so starting it aborts a
            // running update and replaces its kind.
            m_generalOperation.operation = ThreadedOperation.LoadListPreviewImages;
            m_generalOperation.startOperation(deleg);      
        }
        
        /// <summary>Gets the product searcher used by the specified thread</summary>
        /// <param name="thread">The thread</param>
        /// <returns>The product searcher used in the specified thread</returns>
        public TorviLix.CProductSearch productSearcherByThread(Thread thread)
        {
            if (thread == null)
                throw new System.ArgumentNullException("thread");            
            // The given thread is compared with each slot's current thread in turn. Slots that
            // never started have a null thread and are skipped.
            if (m_generalOperation.thread != null && m_generalOperation.thread.Equals(thread))
                return m_generalOperation.productSearcher;
            if (m_browseOperation.thread != null && m_browseOperation.thread.Equals(thread))
                return m_browseOperation.productSearcher;
            if (m_listViewOperation.thread != null && m_listViewOperation.thread.Equals(thread))
                return m_listViewOperation.productSearcher;
            if (m_listViewSubOperation.thread != null && m_listViewSubOperation.thread.Equals(thread))
                return m_listViewSubOperation.productSearcher;
            // Threads no slot owns, including older threads replaced by a newer start, fall
            // through to the main searcher.
            if (m_searchOperation.thread != null && m_searchOperation.thread.Equals(thread))
                return m_searchOperation.productSearcher;
            else
                // Control is called by the main thread: return main product searcher.
                return CProductSearchManager.instance.productSearcher;
        }

        #endregion

        #region Attributes
        /// <summary>General task operation</summary>
        private CThreadOperation m_generalOperation;

        /// <summary>Operation for browsing family classes</summary>
        private CThreadOperation m_browseOperation;

        /// <summary>Operation for listing families</summary>
        private CThreadOperation m_listViewOperation;

        /// <summary>Operation for listing sub-families</summary>
        private CThreadOperation m_listViewSubOperation;

        /// <summary>Operation for searching</summary>
        private CThreadOperation m_searchOperation;

        #endregion
    }

    /// <summary>Provides static thread-safe extension methods for generic lists</summary>
    internal static class CListThreadingExtensionMethods
    {
        #region Sorting

        /// <summary>Performs a standard sort in a list context, but ignores thread aborts</summary>
        public static void threadAbortSafeSort<T>(this List<T> list)
        {
            try
            {
                // An InvalidOperationException from the sort is swallowed, so the call returns
                // with the list possibly unsorted. Other exceptions pass through.
                list.Sort();    
            }
            catch (System.InvalidOperationException)
            {}
        }

        /// <summary>Performs a standard sort in a list context, but ignores thread aborts</summary>
        public static void threadAbortSafeSort<T>(this List<T> list, System.Comparison <T> comparison)
        {
            try
            {
                // Same rule with a Comparison delegate.
                list.Sort(comparison);
            }
            catch (System.InvalidOperationException)
            { }
        }

        /// <summary>Performs a standard sort in a list context, but ignores thread aborts</summary>
        public static void threadAbortSafeSort<T>(this List<T> list, IComparer<T> comparer)
        {
            try
            {
                // Same rule with an IComparer.
                list.Sort(comparer);
            }
            catch (System.InvalidOperationException)
            { }
        }

        /// <summary>Performs a standard sort in a list context, but ignores thread aborts</summary>
        public static void threadAbortSafeSort<T>(this List<T> list, int index, int count, IComparer<T> comparer)
        {
            try
            {
                // index and count select the range to sort. A range outside the list raises
                // ArgumentException, which is not caught here.
                list.Sort(index, count, comparer);
            }
            catch (System.InvalidOperationException)
            { }
        }

        #endregion
    }
}
