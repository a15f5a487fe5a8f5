/*
 * Wraps a Revit Transaction so it can be used in a using block: call start, then commit or
 * rollBack, and Dispose releases whatever is still held. A successful commit or rollback disposes
 * the inner transaction and sets it to null. After that, start, commit and rollBack return false
 * and Dispose does nothing.
 */
using System;

using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils.Utility
{
    public class CTransaction : IDisposable
    {
        Autodesk.Revit.DB.Transaction m_trans;
        public CTransaction(Autodesk.Revit.DB.Document doc, string transName)
        {
            m_trans = new Autodesk.Revit.DB.Transaction(doc, transName);
        }
        private void releaseTransaction()
        {
            if (m_trans != null)
            {
                m_trans.Dispose();
            }
        }

        public Boolean start()
        {
            if (m_trans != null)
            {
                if (m_trans.Start() == TransactionStatus.Started)
                {
                    return true;
                }
            }
            return false;
        }

        public Boolean commit()
        {
            if (m_trans != null)
            {
                if (m_trans.GetStatus() == TransactionStatus.Started)
                {
                    m_trans.Commit();
                    // Commit can return without ending the transaction; then the transaction is
                    // kept, false is returned and Dispose releases it later.
                    if (m_trans.HasEnded())
                    {
                        m_trans.Dispose();
                        m_trans = null;
                        return true;
                    }
                }
            }
            return false;
        }

        public Boolean rollBack()
        {
            if (m_trans != null)
            {
                if (m_trans.GetStatus() == TransactionStatus.Started)
                {
                    // rollBack returns false in every path, including a successful rollback, so
                    // its result cannot tell success from failure.
                    if (m_trans.RollBack() == TransactionStatus.RolledBack)
                    {
                        m_trans.Dispose();
                        m_trans = null;
                        return false;
                    }
                }
            }
            return false;
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this.releaseTransaction();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
