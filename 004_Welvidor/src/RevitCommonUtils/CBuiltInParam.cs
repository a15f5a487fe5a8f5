/*
 * Wraps a built-in Revit parameter identifier in the CParameter hierarchy without attaching it to
 * any element. The base constructor leaves the parameter and element null, so the inherited
 * accessors return their defaults and only builtInParamDef carries information.
 */
using System;

using Autodesk.Revit.DB;
using System.Runtime.ExceptionServices;


namespace Welvidor.RevitCommonUtils
{
    public class CBuiltInParam:CParameter
    {
        private BuiltInParameter m_builtInParamDef;

        public CBuiltInParam(BuiltInParameter builtInParamDef):base()
        {
            bool constructed = false;

            try
            {
                this.m_builtInParamDef = builtInParamDef;
                constructed = true;
            }
            finally
            {
                // If storing the field throws, the base is disposed before the exception leaves
                // the constructor.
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

        public BuiltInParameter builtInParamDef { get { return this.m_builtInParamDef; } }

    }
}
