/*
 * Implements the ADO.NET command for the Composite client. It holds SQL text, command type,
 * timeout, parameters, connection and transaction, and turns them into a cached statement object
 * at execute time. Every execute path first checks that the connection is open and the text is not
 * blank. CheckStatement then lazily builds a CallableStatement, PreparedStatement or plain
 * Statement, and the parameters are handed to it. Changing the text, the command type or the
 * connection closes that cached statement so the next execute rebuilds it. Prepare only sets a
 * flag that steers the next build, so it must come after those changes.
 */
using System;
    using System.Collections.Generic;
    using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
    using System.ComponentModel;
using Composite.Data.Common;


namespace Composite.Data.CompositeClient
{
    public sealed class CompositeCommand : DbCommand, System.ICloneable
    {
        /// <summary>
        /// Message bundle that builds the text of each exception this command throws.
        /// </summary>
        private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");
        private string cmdText;
        private int commandTimeout;
        private CommandType cmdType = CommandType.Text;
        private CompositeConnection connection;
        private bool designTimeVisible;
        private readonly CompositeParameterCollection parameters;
        private CompositeTransaction curTransaction;
        /// <summary>
        /// Cached statement built by CheckStatement; null before the first execute and again after
        /// CloseStatement.
        /// </summary>
        private Statement statement;
        /// <summary>
        /// Records which subtype the cached statement is, so Close and Cancel can call the matching
        /// subtype method.
        /// </summary>
        private CompositeStatementType statementType;
        /// <summary>
        /// Rows affected by the last ExecuteNonQuery; it stays -1 if that call's Execute threw.
        /// </summary>
        private int updatedRowCount;
        /// <summary>
        /// Set by Prepare or by a placeholder match in IsPreparedSQL; cleared by CloseStatement and
        /// by switching to a non-Text command type.
        /// </summary>
        private bool isPrepared;
        /// <summary>
        /// Becomes true once CommandTimeout is assigned. Only then does CheckStatement push the
        /// timeout to the statement, so the default of 30 is never sent on its own.
        /// </summary>
        private bool isTimeoutReset;
        private bool bindbyname = true;
        /// <summary>
        /// Names collected by ParseNamedParameters, each kept with its leading '?'.
        /// </summary>
        private List<string> namedParameters = new List<string>();
        private UpdateRowSource updatedRowSource;

        public CompositeCommand()
        {
            designTimeVisible = true;
            cmdType = CommandType.Text;
            // The collection is created with the current BindByName value, which is true here
            // because the field initializer has already run.
            parameters = new CompositeParameterCollection(BindByName);
            cmdText = string.Empty;
            commandTimeout = 30;
        }

        public CompositeCommand(string cmdText)
            : this()
        {
            CommandText = cmdText;
            // Named parameters are parsed only in the constructors; later CommandText assignments
            // do not refresh NamedParameters.
            NamedParameters = ParseNamedParameters(cmdText);
        }

        public CompositeCommand(string cmdText, CompositeConnection connection)
            : this(cmdText)
        {
            Connection = connection;
        }

        public CompositeCommand(string cmdText, CompositeConnection connection, CompositeTransaction transaction)
            : this(cmdText, connection)
        {
            this.curTransaction = transaction;
        }

        [DefaultValue("")]
        public override string CommandText 
        { 
            get 
            { 
                return cmdText; 
            }
            set 
            {
                cmdText = value;
                // Any assignment, even of the same string, discards the cached statement and
                // clears isPrepared, so Prepare has to be called again afterwards.
                CloseStatement();
            }
        }

        internal int UpdateCount 
        { 
            get 
            {
                return updatedRowCount;
            } 
        }

        public override int CommandTimeout
        {
            get
            {
                return commandTimeout;
            }
            set
            {
                // Zero is accepted; only negative values throw.
                if (value < 0)
                {
                    throw new System.ArgumentException(rb.msg(ADONetMessageKeysFields.InvalidTimeout, value.ToString()));
                }

                this.commandTimeout = value;
                this.isTimeoutReset = true;
            }
        }

        [DefaultValue(UpdateRowSource.FirstReturnedRecord)]
        public override UpdateRowSource UpdatedRowSource
        {
            get
            {
                return updatedRowSource;
            }
            set
            {
                this.updatedRowSource = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(CommandType.Text)]
        public override CommandType CommandType 
        {
            get
            {
                return cmdType;
            }
            set
            {
                CommandType newValue = value;
                // Only Text and StoredProcedure remain valid, and those are the two kinds
                // CheckStatement knows how to build.
                if (value.Equals(CommandType.TableDirect))
                    throw new IllegalArgumentException(rb.msg(ADONetMessageKeysFields.UnsupportedCommandType));

                if (!newValue.Equals(cmdType))
                {
                    // A different command type needs a different statement kind, so the cached
                    // statement is closed and rebuilt on the next execute.
                    CloseStatement();
                }

                // Only Text commands can keep a prepared state; for StoredProcedure,
                // CheckStatement builds a CallableStatement regardless of the flag.
                if (!newValue.Equals(CommandType.Text))
                {
                    isPrepared = false;
                }
                cmdType = value;
            }
        }

        public override bool DesignTimeVisible
        {
            get
            {
                return designTimeVisible;
            }
            set
            {
                designTimeVisible = value;
                // Refreshing the TypeDescriptor makes designers pick up the changed visibility.
                TypeDescriptor.Refresh(this);
            }
        }

        protected override DbConnection DbConnection
        {
            get
            {
                return Connection;
            }
            set
            {
                // The cast throws InvalidCastException if a non-Composite connection is assigned
                // through the base DbCommand API.
                Connection = (CompositeConnection)value;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                return Parameters;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get
            {
                return Transaction;
            }
            set
            {
                // The cast throws InvalidCastException if a non-Composite transaction is assigned
                // through the base DbCommand API.
                Transaction = (CompositeTransaction)value;
            }
        }

        /// <summary>
        /// This member overrides <see cref="System.Data.Common.DbCommand.ExecuteDbDataReader"/>.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        [DefaultValue(null)]
        public CompositeConnection Connection
        {
            get
            {
                return connection;
            }
            set
            {
                if (this.connection != value)
                {
                    this.Transaction = null;
                }

                // Assigning a connection, even the same one, closes the cached statement and drops
                // the current transaction. A transaction must therefore be set after the
                // connection.
                this.connection = value;
                CloseStatement();
                this.Transaction = null;
            }
        }

        public CompositeParameterCollection Parameters
        {
            get
            {
                return this.parameters;
            }
        }

        public CompositeTransaction Transaction
        {
            get
            {
                return this.curTransaction;
            }
            set
            {
                CompositeTransaction value1 = value;
                // Null is always accepted and detaches the transaction. A non-null one needs both
                // connections set, and its connection must Equals this command's connection.
                if (value1 != null)
                {
                    CompositeConnection conn = value1.Connection;
                    if (conn == null)
                    {
                        throw new SQLException(rb.msg(ADONetMessageKeysFields.FailedToAssignTransaction,
                            new string[] { value1.ToString() + "'s connection is null" }));
                    }
                    else if (Connection == null)
                    {
                        throw new SQLException(rb.msg(ADONetMessageKeysFields.FailedToAssignTransaction,
                            new string[] { this.ToString() + "'s connection is null" }));
                    }
                    else if (!conn.Equals(Connection))
                    {
                        throw new SQLException(rb.msg(ADONetMessageKeysFields.FailedToAssignTransaction,
                            new string[] { value1.ToString() + "has different connection wiht current command object" }));
                    }
                }
                this.curTransaction = value1;
            }
        }

        public bool BindByName
        {
            get
            {
                return this.bindbyname;
            }
            set
            {
                this.bindbyname = value;
                // Keeps the parameter collection's binding mode in step with the command.
                this.parameters.BindByName = value;
            }
        }

        private List<string> NamedParameters
        {
            get
            {
                return this.namedParameters;
            }
            set
            {
                this.namedParameters = value;
                // Passes the parsed names on to the parameter collection as well.
                this.parameters.NamedParameters = value;
            }
        }

        public override void Cancel()
        {
            // Does nothing before the first execute, because no statement exists yet.
            CancelStatement();
        }

        public new CompositeParameter CreateParameter()
        {
            // CreateDbParameter always returns a CompositeParameter, so this cast cannot fail.
            return (CompositeParameter)CreateDbParameter();
        }

        public void CheckState()
        {
            if (connection == null || connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.ConnectionMustValidAndOpen));
            }

            // Whitespace-only text counts as empty and throws UnexpectedException, unlike the
            // InvalidOperationException thrown for a missing or closed connection.
            if (this.CommandText == null || this.CommandText.Trim().Length == 0)
            {
                throw new UnexpectedException(rb.msg(ADONetMessageKeysFields.SQLStatementMustNotEmpty));
            }
        }

        public override int ExecuteNonQuery()
        {
            CheckState();

            CheckStatement();

            // Parameters are attached on every execute, so values changed between executions reach
            // a reused statement.
            statement.Parameters = this.Parameters;

            // Reset before executing so UpdateCount reads -1 if Execute throws.
            updatedRowCount = -1;

            statement.Execute();
            updatedRowCount = statement.GetUpdateCount();
            return updatedRowCount;
        }


        internal void Close()
        {
            // Only a prepared statement is closed here, and the cached reference stays set, unlike
            // in CloseStatement.
            if (statementType == CompositeStatementType.PreparedStatement)
            {
                ((PreparedStatement)statement).Close();
            }
        }

        public CompositeDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public CompositeDataReader ExecuteReader(CommandBehavior behavior)
        {
            CheckState();

            CheckStatement();

            CompositeDataReader curDataReader=null;

            statement.Parameters = this.Parameters;
            // The caller's CommandBehavior flags are passed to the statement unchanged.
            statement.Behavior = behavior;
            statement.Execute();
            curDataReader = statement.GetResultSet();
            
            // The connection keeps a reference to the reader most recently returned.
            Connection.Reader = curDataReader;

            return curDataReader;
        }

        public override object ExecuteScalar()
        {
            object value = null;
            CompositeDataReader dataReader = ExecuteReader();

            // A null reader yields null, the same result as a query that returns no rows.
            if (dataReader == null)
            {
                return null;
            }

            try
            {
                if (dataReader.Read())
                {
                    // Only the first column of the first row is read; any further rows and columns
                    // are ignored.
                    value = dataReader[0];
                }
            }
            finally                 // close the dataReader
            {
                if(dataReader!=null)
                {
                    dataReader.Close();
                }
                dataReader = null;
            }

            return value;
        }

        public override void Prepare()
        {
            if (connection == null)
            {
                throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.NotSetProperty, "Connection", "CompositeCommand"));
            }
            else
            {
                if (connection.State != ConnectionState.Open)
                {
                    throw new InvalidOperationException(rb.msg(ADONetMessageKeysFields.ConnectionClosed));
                }
            }

            // No statement is built here. The flag makes IsPreparedSQL return true at the next
            // execute, so a Text command gets a PreparedStatement. Changing CommandText or
            // Connection afterwards clears the flag, and so does changing CommandType.
            isPrepared = true;
        }

        protected override System.Data.Common.DbParameter CreateDbParameter()
        {
            return new CompositeParameter();
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            // A closed connection has already ended its statements on the server.
            if (disposing && (connection == null || connection.State == ConnectionState.Open))
            {
                CloseStatement();
            }
            base.Dispose(disposing);
        }

        object System.ICloneable.Clone()
        {
            // Going through the constructor re-parses the text for named parameters. The
            // transaction is written straight to the field, without the connection check of the
            // Transaction setter.
            CompositeCommand command = new CompositeCommand(cmdText, connection, curTransaction);
            command.CommandType = CommandType;
            // Assigning the timeout marks it as explicitly set on the clone, so the clone pushes
            // it to its statement even when the original still used the default.
            command.CommandTimeout = CommandTimeout;

            foreach (CompositeParameter p in parameters)
            {
                // Each parameter is added as its own Clone rather than as the same object.
                command.Parameters.Add(((ICloneable)p).Clone());
            }
            return command;
        }

        /// <summary>
        /// Divides the statement into literals and not-literals, and then uses
        /// a regular expression to determine whether there is anything 
        /// 'preparable' about it.
        /// </summary>
        private bool IsPreparedSQL(string sql)
        {
            // Null or empty text never counts as prepared.
            if (sql == null || sql == string.Empty)
            {
                return false;
            }

            // An earlier Prepare or pattern match returns true without rescanning the text.
            if (isPrepared)
            {
                return true;
            }

            // With no parameters to bind, the text is treated as a plain statement.
            if (Parameters == null || Parameters.Count == 0)
            {
                return false;
            }

            // The loop walks the text, skipping each single- or double-quoted literal and keeping
            // the text around it, so markers inside quotes are not seen by the pattern below.
            var statementWithoutLiterals = new StringBuilder();

            int count = 0;
            int pos = 0;
            int len = sql.Length;
            int start_of_non_literal = 0;
            char literal_quote = '\0';

            while (count < len)
            {
                char c = sql[count];
                if (c == '\"' || c == '\'')
                {
                    // Got a quote. Keep the text in front of it.
                    if (pos > 0)
                    {
                        statementWithoutLiterals.Append(sql.Substring(start_of_non_literal, pos - 1));
                    }

                    start_of_non_literal = pos + 1;
                    literal_quote = c;

                    // Advance to the close quote.

                    do { count++; } while (count < len && sql[count] != literal_quote);

                    if (count < len && sql[count] == literal_quote)
                    {
                        // Got to the closing quote.
                        literal_quote = '\0';
                        pos = 0;
                        start_of_non_literal = count + 1;
                    }
                }

                pos++;
                count++;
            }

            statementWithoutLiterals.Append(sql.Substring(start_of_non_literal));
            // The pattern matches ?, @ or : right after =, <, >, (, { or a comma, or a @ or ?
            // preceded by whitespace. For example, "id = @id" matches at "= @" followed by "id".
            var matches = Regex.Matches(statementWithoutLiterals.ToString(),
                @"(([=<>\(\{,]\s*[\?@:])(\s*[=<>\s,\)\}]|\S+|\s*$)|(\s+[@\?](\s+|\S+\s+|\S+$|$)))");
            if (matches != null && matches.Count > 0)
            {
                isPrepared = true;
                return true;
            }

            if (Parameters != null || Parameters.Count > 0)
            {
                return true;
            }

            return false;
        }

        public List<string> ParseNamedParameters(string sql)
        {
            StringBuilder newSQL = new StringBuilder();
            StringBuilder parameterName = new StringBuilder();

            bool inQuote = false;
            bool inDoubleQuote = false;
            bool inName = false;

            // The shared field is cleared and refilled in place, and that same list is returned.
            namedParameters.Clear();

            // Text without any '?' yields an empty list, so @name and :name markers are never
            // collected here. A null sql throws NullReferenceException on this IndexOf call.
            if (sql.IndexOf('?') == -1)
            {
                return namedParameters;
            }

            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];

                // Inside a name, letters, digits, '_' and '$' extend it; the first other character
                // ends it and records the name.
                if (inName)
                {
                    if (char.IsLetterOrDigit(c) || c == '_' || c == '$')
                    {
                        parameterName.Append(c);
                    }
                    else
                    {
                        namedParameters.Add(parameterName.ToString());
                        parameterName.Length = 0;
                        newSQL.Append('?');
                        newSQL.Append(c);
                        inName = false;
                    }
                }
                else
                {
                    // A quote toggles its own state only outside the other kind of quote, so the
                    // apostrophe in "it's" within double quotes does not open a single-quoted
                    // literal.
                    if (c == '\'' && !inDoubleQuote)
                    {
                        inQuote = !inQuote;
                    }
                    else if (c == '"' && !inQuote)
                    {
                        inDoubleQuote = !inDoubleQuote;
                    }
                    else if (!(inQuote | inDoubleQuote) && c == '?')
                    {
                        // The '?' is stored as the first character of the name. For example,
                        // "WHERE a = ?id AND b = '?x'" yields ["?id"], because the quoted ?x is
                        // skipped, and a lone '?' followed by a space yields "?".
                        inName = true;
                        parameterName.Append(c);
                        continue;
                    }
                    newSQL.Append(c);
                }
            }

            // A name that runs to the end of the text is still recorded.
            if (inName)
            {
                namedParameters.Add(parameterName.ToString());
                newSQL.Append('?');
            }

            return namedParameters;
        }


        private void CheckStatement()
        {
            // The statement is built once and reused by later executes until CloseStatement
            // discards it.
            if (statement == null)
            {
                // StoredProcedure always gets a CallableStatement. Text gets a PreparedStatement
                // when IsPreparedSQL returns true, otherwise a plain Statement.
                if (CommandType == CommandType.StoredProcedure)
                {
                    statement = new CallableStatement(this);
                    statementType = CompositeStatementType.CallableStatement;
                }
                else
                {
                    if (IsPreparedSQL(CommandText))
                    {
                        statement = new PreparedStatement(this);
                        statementType = CompositeStatementType.PreparedStatement;
                    }
                    else
                    {
                        statement = new Statement(this);
                        statementType = CompositeStatementType.Statement;
                    }
                }
            }

            // This runs on every execute once a timeout has been set, so a changed timeout also
            // reaches an already cached statement.
            if (isTimeoutReset)
            {
                statement.SetQueryTimeout(CommandTimeout);
            }
        }

        private void CloseStatement()
        {
            // The flag is cleared even when no statement exists, so a Prepare before the first
            // execute is undone by any later text or connection change.
            this.isPrepared = false;

            if (statement == null)
            {
                return;
            }
            // Dispatches on statementType so the subtype's own Close is called.
            if (statementType == CompositeStatementType.CallableStatement)
            {
                ((CallableStatement)statement).Close();
            }
            else if (statementType == CompositeStatementType.PreparedStatement)
            {
                ((PreparedStatement)statement).Close();
            }
            else
            {
                statement.Close();
            }

            // Dropping the reference makes CheckStatement build a fresh statement on the next
            // execute.
            statement = null;
        }

        private void CancelStatement()
        {
            if (statement == null)
            {
                return;
            }
            if (statementType == CompositeStatementType.CallableStatement)
            {
                ((CallableStatement)statement).Cancel();
            }
            else if (statementType == CompositeStatementType.PreparedStatement)
            {
                ((PreparedStatement)statement).Cancel();
            }
            else
            {
                statement.Cancel();
            }
        }
    }
}
