using System;

using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CSharedParameter
    {
        public CSharedParameter(Parameter parameter):base(parameter)
        {
        }

        /// <summary>
        /// Sets a text value; a parameter not yet bound to the element's category is bound first.
        /// </summary>
        public bool set(string value)
        {
            if (m_parameter == null && !bindToCategory())
            {
                return false;
            }
            return m_parameter.Set(value);
        }
    }
}
