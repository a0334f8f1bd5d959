using System;
using System.Data;
using System.Data.Common;
using Composite.Data.Common;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// An open session with the server: the connection string is parsed into
    /// CompositeConnectionStringBuilder settings, and Open starts the ClientChannelConnection that
    /// carries every statement of this connection.
    /// </summary>
    public sealed class CompositeConnection : DbConnection
    {
        private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

        private CompositeConnectionStringBuilder settings = new CompositeConnectionStringBuilder();
        private string connectionString = "";
        private ClientChannelConnection channel;
        private ConnectionState state = ConnectionState.Closed;
        private bool autoCommit = true;

        public CompositeConnection()
        {
        }

        public CompositeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (state != ConnectionState.Closed)
                {
                    throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.ConnectionMustValidAndOpen));
                }
                settings = new CompositeConnectionStringBuilder(value ?? "");
                connectionString = value ?? "";
            }
        }

        /// <summary>
        /// The parsed connection string the channel was (or will be) opened with.
        /// </summary>
        internal CompositeConnectionStringBuilder Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// True unless a transaction is open: each request asks the server to commit on its own.
        /// </summary>
        internal bool AutoCommit
        {
            get { return autoCommit; }
            set { autoCommit = value; }
        }

        /// <summary>
        /// The data reader open on this connection, if any.
        /// </summary>
        internal CompositeDataReader Reader { get; set; }

        public override string Database
        {
            get { return settings.Catalog; }
        }

        public override string DataSource
        {
            get { return settings.DataSource; }
        }

        public override string ServerVersion
        {
            get
            {
                CheckOpen();
                return channel.ServerProductVersion;
            }
        }

        public override ConnectionState State
        {
            get { return state; }
        }

        public override void Open()
        {
            if (state != ConnectionState.Closed)
            {
                return;
            }
            state = ConnectionState.Connecting;
            try
            {
                channel = new ClientChannelConnection(settings);
                state = ConnectionState.Open;
                autoCommit = true;
            }
            finally
            {
                if (state != ConnectionState.Open)
                {
                    state = ConnectionState.Closed;
                }
            }
        }

        public override void Close()
        {
            if (state == ConnectionState.Closed)
            {
                return;
            }
            CompositeDataReader reader = Reader;
            Reader = null;
            if (reader != null && !reader.IsClosed)
            {
                reader.Close();
            }
            try
            {
                channel.close();
            }
            finally
            {
                channel = null;
                state = ConnectionState.Closed;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            unsupported("ChangeDatabase");
        }

        /// <summary>
        /// The channel of the open session; a closed connection throws.
        /// </summary>
        internal ClientChannelConnection GetChannel()
        {
            CheckOpen();
            return channel;
        }

        public new CompositeTransaction BeginTransaction()
        {
            return (CompositeTransaction) BeginDbTransaction(IsolationLevel.Unspecified);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            CheckOpen();
            autoCommit = false;
            return new CompositeTransaction(this, isolationLevel);
        }

        public new CompositeCommand CreateCommand()
        {
            return new CompositeCommand("", this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        /// <summary>
        /// Ends the open transaction with COMMIT and returns to auto-commit.
        /// </summary>
        internal void commit()
        {
            EndTransaction("COMMIT");
        }

        /// <summary>
        /// Ends the open transaction with ROLLBACK and returns to auto-commit.
        /// </summary>
        internal void rollback()
        {
            EndTransaction("ROLLBACK");
        }

        private void EndTransaction(string sql)
        {
            ClientChannelConnection c = GetChannel();
            try
            {
                c.exec(c.getRequestTimeout(), false, sql);
            }
            finally
            {
                autoCommit = true;
            }
        }

        /// <summary>
        /// Reports a method the driver does not support.
        /// </summary>
        internal void unsupported(string methodSig)
        {
            throw new SQLException(rb.msg(ADONetMessageKeysFields.UnsupportedOperation, methodSig));
        }

        private void CheckOpen()
        {
            if (state != ConnectionState.Open || channel == null)
            {
                throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.ConnectionClosed));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }
}
