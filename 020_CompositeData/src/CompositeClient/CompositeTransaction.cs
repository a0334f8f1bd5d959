/*
 * Wraps a CompositeConnection and an isolation level as an ADO.NET DbTransaction that can be
 * finished once, by either Commit or Rollback. Both methods first require the connection to be
 * non-null and open, then require the transaction to be still open. They then pass the work to the
 * connection's commit or rollback and mark the transaction finished, so any later Commit or
 * Rollback throws InvalidOperationException.
 */
using System;
using System.Data;
using System.Data.Common;
using Composite.Data.Common;
using Composite.Data.CompositeClient;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// Summary description for CompositeTransaction.
    /// </summary>
    public sealed class CompositeTransaction : DbTransaction
    {
        private static readonly Composite.Data.Common.ADONetMessages rb = Composite.Data.Common.ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");
        
        private readonly IsolationLevel  level;
        private readonly CompositeConnection conn;
        /// <summary>
        /// Set to true by the constructor and set to false only after the connection's commit or
        /// rollback returns; if that call throws, the transaction stays open and can be tried
        /// again.
        /// </summary>
        private bool open;

        internal CompositeTransaction (CompositeConnection c, IsolationLevel il) 
        {
            conn = c;
            level = il;
            open = true;
        }

        /// <summary>
        /// Hides the base Connection property so callers get the typed CompositeConnection; the
        /// DbConnection override below returns the same object to base-class code.
        /// </summary>
        public new CompositeConnection Connection 
        {
            get { return conn; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return level; }
        }

        protected override DbConnection DbConnection
        {
            get { return conn; }
        }

        public override void Commit()
        {
            // The connection check runs before the finished check, so on a closed connection even
            // a finished transaction reports the connection error.
            if (conn == null || conn.State != ConnectionState.Open)
            {
                throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.ConnectionMustValidAndOpen));
            }
            if (!open)
            {
                throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.TransactionFinished,"committed"));
            }
            conn.commit();
            open = false;
        }

        public override void Rollback()
        {
            if (conn == null || conn.State != ConnectionState.Open)
            {
                throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.ConnectionMustValidAndOpen));
            }
            if (!open)
            {
                throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.TransactionFinished, "rolled back"));
            }
            conn.rollback();
            open = false;
        }
    }
}
