/*
 * Wraps an EF DbContextTransaction so that disposing without a commit rolls it back.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace VELVOLIO.AlviRia.Data
{
    /// <summary>
    /// EF Datatransaction Implement
    /// </summary>
    public class EfDataTransaction : IDataTransaction
    {
        private DbContextTransaction _tran;
        private DbContext _db;
        /// <summary>
        /// Set before the commit call, so Dispose skips rollback even if Commit throws.
        /// </summary>
        private bool _isCommit = false;

        public EfDataTransaction()
        {
        }

        public EfDataTransaction(DbContext db, DbContextTransaction tran)
        {
            this._db = db;
            this._tran = tran;
        }

        public void Commit()
        {
            _isCommit = true;
            this._tran.Commit();
        }

        public void Rollback()
        {
            // Rollback runs only while the underlying transaction still has a connection.
            if (this._tran.UnderlyingTransaction != null && this._tran.UnderlyingTransaction.Connection != null)
                this._tran.Rollback();
        }

        public void Dispose()
        {
            // An instance made with the parameterless constructor has no transaction, so Dispose
            // does nothing.
            if (this._tran == null) return;

            if (!_isCommit) Rollback();

            this._tran.Dispose();
        }
    }
}
