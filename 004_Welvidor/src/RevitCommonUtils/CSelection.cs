/*
 * Lets the user pick one element in the active view of a Revit document, limited to a set of
 * built-in categories. The class is its own ISelectionFilter and passes itself to PickObject, so
 * Revit asks AllowElement about each candidate. Categories are added with addFilter; while the
 * list is empty every element may be picked. selectElement clears the current selection and
 * returns the picked element, which is also left selected; it returns null when the user cancels
 * or the view is unusable.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using System;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Welvidor.RevitAPI.Common;
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.RevitCommonUtils
{
    public class CSelection : ISelectionFilter, IDisposable
    {
        #region Private fields

        private UIDocument m_activeDoc;
        /// <summary>
        /// An empty list means no filtering at all; there is no method to remove a category once it
        /// is added.
        /// </summary>
        private readonly List<BuiltInCategory> m_validCategories = new List<BuiltInCategory>();

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor requires the active UIDocument.
        /// </summary>
        /// <param name="activeDocument"></param>
        public CSelection(UIDocument activeDocument)
        {
            m_activeDoc = activeDocument;
            m_validCategories.Clear();
        }

        #endregion

        void DisposeImpl()
        {
        }

        /// <summary>
        /// Check for valid categories.
        /// </summary>
        public virtual bool AllowElement(Element element)
        {
            bool isValid = true;

            if (m_validCategories.Count != 0)
            {
                // An element without a category is checked as BuiltInCategory.INVALID, so a
                // non-empty filter rejects it unless INVALID was added.
                int catId = element.Category == null ? (int)BuiltInCategory.INVALID : element.Category.Id.IntegerValue;

                if (!m_validCategories.Contains((BuiltInCategory)catId))
                {
                    isValid = false;
                }
            }

            return (isValid);
        }

        public virtual bool AllowReference(Reference refer, XYZ point)
        {
            return (true);
        }

        public Element selectElement(string statusBarTip)
        {
            // This returns before changing the selection, so the current selection stays as it
            // was.
            if (m_activeDoc.ActiveView.ViewType == ViewType.Internal)
            {
                MessageBox.Show("Select the active view first and try again", "Select object", MessageBoxButtons.OK);
                return (null);
            }

            // Clearing the selection first means only the picked element is selected when the
            // method returns.
            m_activeDoc.Selection.ClearSelection();

            Reference eRef = null;

            try
            {
                // Passing this as the filter lets Revit call AllowElement and AllowReference on
                // each candidate during the pick.
                eRef = m_activeDoc.Selection.PickObject(ObjectType.Element, this, statusBarTip);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Cancelling the pick raises OperationCanceledException, and the method turns that
                // into a null result.
                return (null);
            }

            Element sym = m_activeDoc.Document.GetElement(eRef);

            if (null != sym)
            {
                m_activeDoc.Selection.AddToSelection(sym);
            }

            return (sym);
        }

        /// <summary>
        /// Add additional built in categories to filter.
        /// </summary>
        /// <param name="categories"></param>
        public void addFilter(List<BuiltInCategory> categories)
        {
            // Adding the same category twice does no harm, because AllowElement only checks
            // whether the list contains it.
            foreach(BuiltInCategory cat in categories)
            {
                m_validCategories.Add(cat);
            }
        }

        /// <summary>
        /// Add an additional built in category to filter.
        /// </summary>
        /// <param name="cat"></param>
        public void addFilter(BuiltInCategory cat)
        {
            m_validCategories.Add(cat);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeImpl();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
