/*
 * Specialises CParameter for shared parameters, which are found on an element by the GUID of a
 * CSharedParamDef. bindingExists reports whether the element currently has the parameter.
 * bindToCategory binds the definition to the element's category and then looks the parameter up
 * again, so later reads see it.
 */
using System;

using Autodesk.Revit.DB;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using Welvidor.RevitAPI.Common;

namespace Welvidor.RevitCommonUtils
{
    public partial class CSharedParameter:CParameter
    {
        public CSharedParameter(CSharedParamDef definition, Element element):base()
        {
            bool constructed = false;

            try
            {
                Guid guid = definition.guid;
                m_parameter = element.get_Parameter(guid);
                m_element = element;
                m_definition = definition;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }
        }

        #region IDisposable

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion

        #region properties

        public CSharedParamDef sharedDefinition
        {
            // Returns null when the stored definition isn't a CSharedParamDef, for example after a
            // plain CParamDef was assigned through the base property.
            get { return m_definition as CSharedParamDef; }
            set { m_definition = value; }
        }

        public bool bindingExists
        {
            get
            {
                if (m_parameter == null)
                {
                    return false;
                }
                return true;
            }
        }

        #endregion

        /// <summary>
        /// The element's category id is cast to a BuiltInCategory. If binding fails, m_parameter is
        /// left as it was and false is returned.
        /// </summary>
        protected bool bindToCategory()
        {
            if (!sharedDefinition.bindToCategory(
                m_element.Document, (BuiltInCategory)m_element.Category.Id.IntegerValue))
            {
                return false;
            }
            Guid guid = sharedDefinition.guid;
            m_parameter = m_element.get_Parameter(guid);
            return true;
        }

};
}
