/*
 * Serves query results through the ADO.NET DbDataReader API, reading rows in batches that arrive
 * from a ClientChannelConnection or from arrays handed in at construction. Every constructor runs
 * init, which sets up the logger, the column metadata and the before-first cursor. Read walks the
 * current batch with rowDataIndex. When a batch is used up, Read pulls the next one from a
 * flooding Result through nextResponse or from channel.getrows, and moves trailing warning rows
 * into the sqlWarning chain. Most typed getters fetch through GetValue, which checks the cursor
 * and column bounds, then cast or parse the raw object. Metadata is fetched lazily by GetMetaData,
 * and Close cancels the request on the channel, closes the command and, if asked, the connection.
 */
using Composite.Data.Common;
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// Forward-only reader whose position is kept in flags rather than one state value.
    /// isBeforeFirst holds until the first successful Read. isLast marks the final row of the last
    /// batch. The Read after that clears the batch and sets isAfterLast, and from then on Read
    /// returns false and GetValue throws. Two locks are used: nextLock serialises whole Read calls,
    /// and lock(this) guards the cursor fields, including against Close from another thread.
    /// </summary>
    public sealed class CompositeDataReader : DbDataReader, IDataReader, ADONetMessageKeys
    {
        /// <summary>
        /// Shared message bundle for every exception text in this class; the two msg helpers below
        /// are thin wrappers over it.
        /// </summary>
        private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");
        /// <summary>
        /// Closed by Close once the request has been cancelled on the channel.
        /// </summary>
        private CompositeCommand dbcommand;
        /// <summary>
        /// Close clears this connection's Reader property and closes the connection itself when
        /// CommandBehavior.CloseConnection is set.
        /// </summary>
        private CompositeConnection connection;
        private CommandBehavior commandBehavior;
        /// <summary>
        /// Needed by RecordsAffected, NextResult and the SQL text in Read's flooding error. It is
        /// null for readers built only from arrays.
        /// </summary>
        private Statement statement;
        /// <summary>
        /// Source of metadata, row batches and cancel requests. It is null only for the array-only
        /// constructor, and Read then treats the first batch as the last one.
        /// </summary>
        private ClientChannelConnection channel;
        /// <summary>
        /// Taken from the channel, or a logger created with LoggerFields.OFF when there is no
        /// channel, so later logging calls need no null check.
        /// </summary>
        private Logger logger;
        /// <summary>
        /// Passed unchanged with requestId on every channel call: getmetadata, getrows, cancel and
        /// cancelnoclose.
        /// </summary>
        private int timeout;
        /// <summary>
        /// Set only by the Result-based constructors and copied across by NextResult.
        /// </summary>
        private Result execResult;
        /// <summary>
        /// Identifies the execution on the channel. CancelNoClose and Close skip their channel call
        /// when it is null.
        /// </summary>
        private string requestId;
        /* meta data of this result set. */
        private CompositeDataReaderMetaData metaData;
        /* if meta data has been fetched */
        private bool fetchedMetaData;
        /* row data of this result set in current batch (package). */
        private object[][] rowData;
        /* index of current row data */
        private int rowDataIndex;
        /* if current package of rows is last package of an execution result */
        private bool isLastPart;
        /* index of current row, starts with 1 */
        private int currentRow;
        /* if cursor is before first row of result set */
        private bool isBeforeFirst;
        /* if cursor is after last row of result set */
        private bool isAfterLast;
        /* Is first row */
        private bool isFirst;

        /* True if after call next() return Last Row */
        private bool isLast;
        /* True if this result set is empty */
        private bool isEmpty;
        /* If last get was null or not */
        private bool wasNull;
        /* SQL warnings */
        SQLWarning sqlWarning;
        /* If this resultset was closed? */
        private bool closed;
        /* Will next() return true */
        private bool hasRows;
        /// <summary>
        /// Set only by the Result-based constructor from SchemaOnly or KeyInfo, and false
        /// everywhere else. When true, Read returns false before touching rows or the channel.
        /// </summary>
        private readonly bool shouldGetMetaDataOnly;
        /// <summary>
        /// Set from CommandBehavior.SingleRow. It takes effect only where Read fetches a batch
        /// through channel.getrows, by forcing isLast so the next Read ends the reader.
        /// </summary>
        private readonly bool shouldReturnSingleRow;

        /// <summary>
        /// Held by Read for its whole duration, including network calls made outside lock(this).
        /// Two concurrent Read calls therefore never fetch batches at the same time, while Close
        /// can still take lock(this) and end the cursor.
        /// </summary>
        private object nextLock;

        /// <summary>
        /// Streaming Result: either passed to the flooding constructor or stored by Read when a
        /// getrows response carries "nextpart" and the encoder has flooding enabled. While it is
        /// set, Read takes further batches from its nextResponse. clear cancels it and drops it.
        /// </summary>
        private Result previousResult;

        /// <summary>
        /// Receives the getrows response while only nextLock is held. Read copies it into result
        /// once lock(this) is taken again.
        /// </summary>
        private Result tmpResult;

        /// <summary>
        /// Current getrows response. Warning rows are stripped from it in place before its rows
        /// become rowData.
        /// </summary>
        private Result result;

        /// <summary>
        /// Builds a reader around a first batch that was already received. init runs first because
        /// it sets isBeforeFirst to true; the lines below then overwrite that from the batch size.
        /// rowData must be non-null here, because its Length is read directly.
        /// </summary>
        internal CompositeDataReader(CompositeConnection connection, CompositeCommand command, CommandBehavior commandBehavior, Statement statement,
           ClientChannelConnection channel, int timeout, Object[][] rowData, Boolean isLastPart, String requestId, Object[][] metaDataRows)
        {
            init(statement, channel, timeout, requestId, metaDataRows, true);

            this.connection = connection;
            this.dbcommand = command;

            this.rowData = rowData;
            // Example: a batch of 0 rows gives isBeforeFirst false and isEmpty true, so Read
            // returns false at once without asking the channel for more rows. A batch of 3 rows
            // gives isBeforeFirst true and isEmpty false.
            isBeforeFirst = (rowData.Length != 0);
            isEmpty = (rowData.Length == 0);
            // When true, Read flags the last row of this batch as isLast and never calls getrows.
            // When false, Read fetches again once the batch is used up.
            this.isLastPart = isLastPart;
        }

        /// <summary>
        /// Same as the constructor above, plus the head of the warning chain. Warnings that Read
        /// later parses from batches are linked onto it.
        /// </summary>
        internal CompositeDataReader(CompositeConnection connection, CompositeCommand command, CommandBehavior commandBehavior, Statement statement,
            ClientChannelConnection channel, int timeout, Object[][] rowData, Boolean isLastPart, String requestId, Object[][] metaDataRows, SQLWarning warning)
            : this(connection, command, commandBehavior, statement, channel, timeout, rowData, isLastPart, requestId, metaDataRows)
        {
            this.sqlWarning = warning;
        }

        /// <summary>
        /// The given Result becomes previousResult. Once the preloaded rows are used up and
        /// isLastPart is false, Read asks it for more batches through nextResponse instead of
        /// calling getrows.
        /// </summary>
        internal CompositeDataReader(CompositeConnection connection, CompositeCommand command, CommandBehavior commandBehavior, Statement statement,
            ClientChannelConnection channel, int timeout, Object[][] rowData, Boolean isLastPart, String requestId, Object[][] metaDataRows, SQLWarning warning, Result flooding)
            : this(connection, command, commandBehavior, statement, channel, timeout, rowData, isLastPart, requestId, metaDataRows, warning)
        {
            this.previousResult = flooding;
        }

        /// <summary>
        /// Builds a reader from an execution Result. Its rows are passed to init as column
        /// metadata, so fetchedMetaData is true and rowData stays null. The first Read therefore
        /// skips the in-batch branches and goes straight to channel.getrows for data.
        /// </summary>
        internal CompositeDataReader(CompositeConnection connection, CompositeCommand command, CommandBehavior commandBehavior, Statement statement,
            ClientChannelConnection channel, int timeout, Result execResult)
        {
            init(statement, channel, timeout, execResult.getRequestId(), execResult.getRows(), true);

            this.commandBehavior = commandBehavior;
            this.connection = connection;
            this.dbcommand = command;
            this.execResult = execResult;

            // Example: SchemaOnly | CloseConnection sets shouldGetMetaDataOnly, so Read always
            // returns false, while Close still honours CloseConnection. SingleRow alone sets only
            // shouldReturnSingleRow.
            this.shouldGetMetaDataOnly = (commandBehavior & CommandBehavior.SchemaOnly) != 0 || (commandBehavior & CommandBehavior.KeyInfo) != 0;
            this.shouldReturnSingleRow = (commandBehavior & CommandBehavior.SingleRow) != 0;
        }

        internal CompositeDataReader(CompositeConnection connection, CompositeCommand command, CommandBehavior commandBehavior, Statement statement,
            ClientChannelConnection channel, int timeout, Result execResult, SQLWarning warning)
            : this(connection, command, commandBehavior, statement, channel, timeout, execResult)
        {
            this.sqlWarning = warning;
        }

        /// <summary>
        /// Builds a reader with no rows yet. If fetchedMetaData is false, the first FieldCount,
        /// GetSchemaTable, GetOrdinal or Read asks the channel for metadata through GetMetaData.
        /// </summary>
        internal CompositeDataReader(CompositeConnection connection, CompositeCommand command, CommandBehavior commandBehavior, Statement statement,
            ClientChannelConnection channel, int timeout, String requestId, Object[][] metaDataRows, Boolean fetchedMetaData)
        {
            this.init(statement, channel, timeout, requestId, metaDataRows, fetchedMetaData);

            this.commandBehavior = commandBehavior;
            this.connection = connection;
            this.dbcommand = command;
        }

        /// <summary>
        /// Array-only reader with no statement, channel or request. It is checked for a null
        /// rowData before init runs. Because channel is null, Read marks this batch as the last
        /// part, so the reader ends after the final given row.
        /// </summary>
        internal CompositeDataReader(Object[][] metaDataRows, Object[][] rowData)
        {
            if (rowData == null)
            {
                throw new NullReferenceException();
            }

            this.init(null, null, 0, null, metaDataRows, true);

            this.rowData = rowData;
            this.isBeforeFirst = (rowData.Length != 0);
            this.isEmpty = (rowData.Length == 0);
        }

        /// <summary>
        /// Setup shared by every constructor. It always leaves metaData non-null, sets
        /// isBeforeFirst, and creates a fresh nextLock for this instance. Constructors that preload
        /// rows adjust isBeforeFirst afterwards.
        /// </summary>
        private void init(Statement statement, ClientChannelConnection channel, int timeout, String requestId, Object[][] metaDataRows, Boolean fetchedMetaData)
        {
            this.statement = statement;
            this.channel = channel;
            if (this.channel == null)
            {
                logger = LogManager.GetLogger(LoggerFields.OFF, "");
            }
            else
            {
                logger = channel.getLogger();
            }
            this.timeout = timeout;
            this.requestId = requestId;

            // A null metadata array becomes zero columns, so FieldCount returns 0 instead of
            // failing on a null reference.
            if (metaDataRows == null)
            {
                metaData = new CompositeDataReaderMetaData(new Object[0][], logger);
            }
            else
            {
                metaData = new CompositeDataReaderMetaData(metaDataRows, logger);
            }

            this.fetchedMetaData = fetchedMetaData;

            // Default position for readers without preloaded rows. Read's channel path later
            // copies this value into isFirst for the first fetched batch.
            isBeforeFirst = true;

            this.nextLock = new System.Object();

            tmpResult = null;
        }

        /// <summary>
        /// Drops the current batch and resets every cursor flag to false, including isAfterLast.
        /// Callers that end the reader therefore set isAfterLast again right after clear. A pending
        /// flooding Result is cancelled so no further batches stream in. isEmpty, closed,
        /// sqlWarning and metaData are left unchanged.
        /// </summary>
        private void clear()
        {
            rowData = null;
            rowDataIndex = 0;
            isLastPart = false;
            currentRow = 0;
            isBeforeFirst = false;
            isAfterLast = false;
            isFirst = false;
            isLast = false;
            wasNull = false;
            if (previousResult != null)
            {
                previousResult.setCancelled();
                previousResult = null;
            }
        }

        private void unsupported(String methodSig)
        {
        }

        /// <summary>
        /// Fetches column metadata from the channel under lock(this), but only if it has not been
        /// fetched and the current batch is not the last part. In the last-part case no request is
        /// sent and the metadata given at construction stays in use. A response without rows yields
        /// an empty column set. An IOException is logged and rethrown as an SQLException that
        /// carries it as the cause.
        /// </summary>
        private void GetMetaData()
        {
            lock (this)
            {
                if (logger.IsInfoEnabled)
                {
                    logger.info("CompositeDataReader.GetMetaData()");
                }

                if (!fetchedMetaData && !this.isLastPart)
                {
                    try
                    {
                        Result metaResult = channel.getmetadata(timeout, requestId);
                        if (metaResult.getRows() != null)
                        {
                            metaData = new CompositeDataReaderMetaData(metaResult.getRows(), logger);
                        }
                        else
                        {
                            metaData = new CompositeDataReaderMetaData(new Object[0][], logger);
                        }
                        fetchedMetaData = true;
                    }
                    catch (System.IO.IOException e1)
                    {
                        SQLException se = new SQLException(rb.msg(ADONetMessageKeysFields.UnableRetrieveMetadata), e1);
                        if (logger.IsInfoEnabled)
                        {
                            logger.info(se);
                        }
                        throw se;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored behaviour flags. Only constructors that assign commandBehavior report
        /// the caller's value.
        /// </summary>
        internal CommandBehavior Behavior
        {
            get
            {
                return commandBehavior;
            }
        }

        public override int Depth
        {
            get
            {
                // Nesting depth is not supported; every read of this property throws an
                // SQLException.
                throw new SQLException(rb.msg(ADONetMessageKeysFields.UnsupportedProperty, "Depth"));
            }
        }

        /// <summary>
        /// Triggers the lazy metadata fetch first, so the count can involve a round trip on the
        /// channel.
        /// </summary>
        public override int FieldCount
        {
            get
            {
                if (!fetchedMetaData)
                {
                    GetMetaData();
                }

                return metaData.GetColumnCount();
            }
        }

        public override bool HasRows
        {
            get
            {
                // Not supported and always throws, so callers must use Read's return value to
                // learn whether any rows exist.
                throw new SQLException(rb.msg(ADONetMessageKeysFields.UnsupportedProperty, "HasRows"));
            }
        }

        public override bool IsClosed
        {
            get
            {
                return closed;
            }
        }

        /// <summary>
        /// Returns -1 when there is no statement, as for array-only readers. Otherwise it returns
        /// whatever count the statement reports.
        /// </summary>
        public override int RecordsAffected
        {
            get
            {
                int n = -1;
                if (statement != null)
                {
                    n = statement.GetUpdateCount();
                }

                if (logger.IsInfoEnabled)
                {
                    logger.info("CompositeDataReader.RecordsAffected=" + n.ToString());
                }
                return n;
            }
        }

        /// <summary>
        /// Delegates to GetValue, so a SQL null comes back as DBNull.Value and the cursor and
        /// bounds checks apply.
        /// </summary>
        public override System.Object this[int ordinal]
        {
            get
            {
                if (logger.IsInfoEnabled)
                {
                    logger.info("CompositeDataReader.GetObject from " + ordinal.ToString() + " column.");
                }

                return GetValue(ordinal);
            }
        }

        /// <summary>
        /// Resolves the name through GetOrdinal, which throws once the reader is closed and may
        /// fetch metadata first.
        /// </summary>
        public override System.Object this[String name]
        {
            get
            {
                if (logger.IsInfoEnabled)
                {
                    logger.info("CompositeDataReader.GetObject from " + name + " column.");
                }

                return this[GetOrdinal(name)];
            }
        }

        /// <summary>
        /// No columns are hidden, so this always equals FieldCount, including its lazy metadata
        /// fetch.
        /// </summary>
        public override int VisibleFieldCount
        {
            get
            {
                return this.FieldCount;
            }
        }

        /// <summary>
        /// Maps JDBC type to .NET type.
        /// </summary>
        private Type GetCSharpTypeByJDBCType(int jdbcType)
        {
            // Casts the numeric column type to the CompositeDbType enum and lets
            // CompositeDbTypeHelper choose the .NET Type.
            return CompositeDbTypeHelper.GetCSharpType((CompositeDbType) jdbcType);
        }

        private static String msg(String key)
        {
            return rb.msg(key);
        }

        private static String msg(String key, String param)
        {
            return rb.msg(key, param);
        }

        /// <summary>
        /// Fetches metadata lazily, then lets the metadata object build the DataTable. No row needs
        /// to have been read.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            if (!fetchedMetaData)
            {
                GetMetaData();
            }
            return metaData.GetSchemaTable();
        }

        /// <summary>
        /// Moves to the next result of the statement without replacing this object. If the
        /// statement reports no more results, nothing changes and false is returned. Otherwise this
        /// reader is closed, the statement's next reader is fetched, and all of that reader's
        /// fields are copied into this instance so the caller's reference keeps working. A
        /// statement is required, so readers built only from arrays cannot use this.
        /// </summary>
        public override bool NextResult()
        {
            if (!statement.GetMoreResults())
            {
                return false;
            }

            // Close runs before the copy. It cancels this reader's request and closes its command,
            // and the closed flag it sets is later overwritten by the new reader's value.
            this.Close();

            CompositeDataReader reader = statement.GetResultSet();

            // Cancels any flooding Result left from the earlier set before previousResult's owner
            // is replaced. Flooding state is not copied from the new reader.
            this.clear();

            this.dbcommand = reader.dbcommand;
            this.connection = reader.connection;
            this.commandBehavior = reader.commandBehavior;
            this.statement = reader.statement;
            this.channel = reader.channel;
            this.logger = reader.logger;
            this.timeout = reader.timeout;
            this.execResult = reader.execResult;
            this.requestId = reader.requestId;
            this.metaData = reader.metaData;
            this.fetchedMetaData = reader.fetchedMetaData;
            // The lock object is taken over as well, so this instance and the new reader serialise
            // Read on the same monitor. sqlWarning, shouldGetMetaDataOnly and
            // shouldReturnSingleRow are not copied; the last two are readonly and keep this
            // instance's values.
            this.nextLock = reader.nextLock;

            this.rowData = reader.rowData;
            rowDataIndex = reader.rowDataIndex;
            isLastPart = reader.isLastPart;
            currentRow = reader.currentRow;
            isBeforeFirst = reader.isBeforeFirst;
            isAfterLast = reader.isAfterLast;
            isFirst = reader.isFirst;
            isLast = reader.isLast;
            isEmpty = reader.isEmpty;
            wasNull = reader.wasNull;
            closed = reader.closed;

            hasRows = reader.hasRows;

            // The statement is pointed at this instance instead of the reader it just returned.
            statement.SetPrevResultSet(this);
            statement.SetResultSet(this);

            return true;
        }

        /// <summary>
        /// Advances one row. Each step returns as soon as it decides: an optional metadata fetch,
        /// the metadata-only exit, the end-of-data checks, then moving within the current batch.
        /// Only when the batch is used up does Read fetch another one, from the flooding Result or
        /// from channel.getrows. Network calls run outside lock(this) but inside nextLock.
        /// </summary>
        public override bool Read()
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.Read()");
            }

            // Ensures column metadata exists before any row is delivered, so getters can map
            // column types.
            if (!fetchedMetaData)
            {
                GetMetaData();
            }

            if (shouldGetMetaDataOnly)
            {
                // No rows are consumed and the channel is never asked for data when only the
                // schema was requested.
                hasRows = false;
                return false;
            }

            lock (nextLock)
            {
                lock (this)
                {
                    /*
                     * Handle empty result.
                     */
                    if (isEmpty)
                    {
                        hasRows = false;
                        return false;
                    }

                    // Reached after the end of the data, after an error that ended the cursor, or
                    // after Close. Repeated calls keep returning false.
                    if (isAfterLast)
                    {
                        hasRows = false;
                        return false;
                    }

                    // The previous call delivered the final row, so this call ends the cursor.
                    // Close is not called, so closed stays false and the command and connection
                    // stay open. Only the batch is dropped and isAfterLast is set.
                    if (isLast)
                    {
                        /*
                         * Handle close normal in this instead of
                         * invoking close().
                         */
                        clear();
                        isAfterLast = true;
                        hasRows = false;
                        return false;
                    }

                    /*
                     * Handle health results.
                     */
                    if (rowData != null && isBeforeFirst)
                    {
                        rowDataIndex = 0;

                        if (channel == null)
                        {
                            isLastPart = true;
                        }
                        isFirst = isBeforeFirst;
                        isBeforeFirst = false;

                        isLast = isLastPart && rowDataIndex == rowData.Length - 1;

                        wasNull = false;
                        currentRow++;
                        hasRows = true;
                        return true;
                    }
                    else if (rowData != null && rowDataIndex < rowData.Length - 1)
                    {
                        rowDataIndex++;
                        currentRow++;

                        isFirst = false;
                        isLast = isLastPart && rowDataIndex == rowData.Length - 1;

                        wasNull = false;
                        hasRows = true;
                        return true;
                    }
                }

                /*
                 * Handle flooding.
                 */

                if (previousResult != null)
                {
                    if (isAfterLast)
                    {
                        return false;
                    }

                    bool hasMore = false;
                    try
                    {
                        // Blocks for the next streamed batch without holding lock(this).
                        hasMore = previousResult.nextResponse();
                    }
                    catch (SQLException se)
                    {
                        // A server error ends the cursor before it is rethrown, so later Read
                        // calls return false instead of retrying.
                        clear();
                        isAfterLast = true;
                        throw se;
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            // Any other failure first tries to close the reader, ignoring an
                            // SQLException from Close, then wraps the failure with the statement's
                            // SQL text.
                            Close();
                        }
                        catch (SQLException)
                        {
                            //Ignore.
                        }
                        throw new SQLException(rb.msg(ADONetMessageKeysFields.ErrorWhenExecSQL, statement.GetSql()), e);
                    }
                    // This branch leaves isLastPart and isLast as they were. The stream ends only
                    // when nextResponse returns false or delivers a response without rows. hasRows
                    // is not updated here.
                    if (hasMore)
                    {
                        if (!previousResult.hasRows())
                        {
                            clear();
                            isAfterLast = true;
                            return false;
                        }

                        rowData = previousResult.getRows();
                        if (rowData == null)
                        {
                            // A null row set is replaced by an empty array so later Length checks
                            // do not dereference null.
                            rowData = new Object[0][];
                        }
                        rowDataIndex = 0;
                        wasNull = false;
                        currentRow++;

                        return true;
                    }
                    else
                    {
                        clear();
                        isAfterLast = true;
                        return false;
                    }
                }

                // Plain batch fetch, holding only nextLock so Close can still proceed. Array-only
                // readers never get here, because their last row ends the reader at the isLast
                // check. An IOException is logged at debug level and rethrown as an SQLException
                // carrying it as the cause.
                try
                {
                    tmpResult = channel.getrows(timeout, requestId);
                }
                catch (System.IO.IOException e1)
                {
                    logger.debug(e1);
                    throw new SQLException("Data read failed", e1);
                }

                lock (this)
                {
                    result = tmpResult;

                    /*
                     * We have to ingore this response of the current flooding
                     * because of the omittance of the current whole result set.
                     */
                    if (isAfterLast)
                    {
                        hasRows = false;
                        return false;
                    }

                    // Looks for the first "warnings=N" argument. The last N rows of the batch are
                    // warning messages taken from their first column and read from the end
                    // backwards. Example: 5 rows with warnings=2 adds the message of row 4 then
                    // row 3 to the chain, and rows 0 to 2 stay as data. A count of 0 stops the
                    // scan.
                    if (result.hasArgs())
                    {
                        foreach (String arg in result.getArgs())
                        {
                            if (arg != null && arg.StartsWith("warnings="))
                            {
                                int warningCount = System.Int32.Parse(arg.Substring("warnings=".Length));
                                if (warningCount == 0)
                                {
                                    break;
                                }

                                // When a chain already exists, the first new warning goes to
                                // setNextWarning on the head warning, and each further one to the
                                // warning added just before it.
                                SQLWarning lastWarning = this.sqlWarning;

                                for (int i = 0; i < warningCount; i++)
                                {
                                    SQLWarning warning = new SQLWarning(result.getRows()[result.getRows().Length - 1 - i][0].ToString());
                                    if (this.sqlWarning == null)
                                    {
                                        this.sqlWarning = warning;
                                        lastWarning = warning;
                                    }
                                    else
                                    {
                                        lastWarning.setNextWarning(warning);
                                        lastWarning = warning;
                                    }
                                }

                                // Rewrites the response with the warning rows removed, so hasRows
                                // and getRows below see only data rows. Example: 5 rows with 2
                                // warnings leaves a 3-row array.
                                Object[][] newrows = new Object[result.getRows().Length - warningCount][];
                                Array.Copy(result.getRows(), 0, newrows, 0, result.getRows().Length - warningCount);
                                result.setResponse(result.getResponseName(), result.getArgs(), result.getFields(), newrows);

                                break;
                            }
                        }
                    }

                    // A response without rows means the data is exhausted, so the cursor is ended
                    // without calling Close.
                    if (!result.hasRows())
                    {
                        clear();
                        isAfterLast = true;
                        hasRows = false;
                        return false;
                    }

                    rowData = result.getRows();
                    if (rowData == null)
                    {
                        rowData = new Object[0][];
                    }
                    rowDataIndex = 0;
                    isLastPart = false;

                    // Scans the arguments in order and stops at the first match. "lastpart" marks
                    // this as the final batch. "nextpart" with flooding enabled on the encoder
                    // keeps the response as previousResult, so the next batches arrive through
                    // nextResponse instead of getrows.
                    if (result.hasArgs())
                    {
                        Object[] args = result.getArgs();
                        foreach (Object arg in args)
                        {
                            if (arg.Equals("lastpart"))
                            {
                                isLastPart = true;
                                break;
                            }
                            else if (channel.getEncoder().isEnableFlood() && "nextpart".Equals(arg))
                            {
                                previousResult = result;
                                break;
                            }
                        }
                    }

                    // isFirst is true only for the first batch fetched while the reader was still
                    // before the first row.
                    isFirst = isBeforeFirst;
                    isBeforeFirst = false;

                    // Example: a batch of 10 rows with SingleRow returns true once, and the next
                    // Read ends at the isLast check without reading the other 9 rows.
                    if (shouldReturnSingleRow)
                    {
                        isLast = true;
                    }
                    else
                    {
                        // Example: a last-part batch with 1 row sets isLast right away. A batch of
                        // 5 rows gets isLast only when a later Read reaches index 4.
                        isLast = isLastPart && rowDataIndex == rowData.Length - 1;
                    }

                    wasNull = false;
                    currentRow++;
                    hasRows = true;

                    return true;
                }


            }
        }

        /// <summary>
        /// Asks the channel to cancel the request while leaving the cursor, command and connection
        /// as they are. It does nothing without a channel or request. An IOException becomes an
        /// SQLException that carries only its message.
        /// </summary>
        public void CancelNoClose()
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.CancelNoClose()");
            }

            try
            {
                if (channel != null && requestId != null)
                {
                    channel.cancelnoclose(timeout, requestId);
                }
            }
            catch (System.IO.IOException e)
            {
                logger.debug(e);
                throw new SQLException(e.Message);
            }
        }

        /// <summary>
        /// Calls after closed is set return at once. The connection's Reader property is cleared
        /// before anything else. If the cursor has already reached its end, only the optional
        /// connection close happens, and the request is not cancelled, the command is not closed
        /// and closed is not set. Otherwise the cursor is ended under lock(this), so a Read blocked
        /// on the network discards its response. Then the request is cancelled, closed is set, the
        /// command closed and, with CloseConnection, the connection.
        /// </summary>
        public override void Close()
        {
            if (closed)
            {
                return;
            }

            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.Close()");
            }

            // Read before the state changes below, because the connection may be closed on either
            // exit path.
            bool shouldCloseConnection = (commandBehavior & CommandBehavior.CloseConnection) != 0;

            connection.Reader = null;

                lock (this)
                {
                    if (isAfterLast)
                    {
                        if (shouldCloseConnection)
                        {
                            connection.Close();
                        }

                        return;
                    }
                    clear();
                    isAfterLast = true;
                }

            try
            {
                //When close a result set of a statement, we should close the result set of the flooding.
                if (channel != null && requestId != null)
                {
                    channel.cancel(timeout, requestId);
                }

                // Set before the command and connection are closed, so later calls return early
                // even if one of those calls throws.
                closed = true;

                dbcommand.Close();

                if (shouldCloseConnection)
                {
                    connection.Close();
                }
            }
            catch (System.IO.IOException e)
            {
                logger.debug(e);
                throw new SQLException(e.Message);
            }
        }

        /// <summary>
        /// Throws once Close has completed, fetches metadata lazily, then lets the metadata object
        /// map the name to a zero-based ordinal.
        /// </summary>
        public override int GetOrdinal(String name)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetOrdinal(" + name + ")");
            }

            if (closed)
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.DataReaderClosed));
            }

            if (!fetchedMetaData)
            {
                GetMetaData();
            }

            return metaData.GetOrdinal(name);
        }

        /// <summary>
        /// Returns the current row's raw value with light type shaping. Bounds are checked against
        /// the row array itself, not the metadata. Interval values become strings. Non-null values
        /// in Int16, SByte, Single and Decimal columns are converted to that type, so an Int32 5 in
        /// an Int16 column comes back as a short 5, and a value outside the target range makes
        /// Convert throw OverflowException. Null becomes DBNull.Value.
        /// </summary>
        public override System.Object GetValue(int columnIndex)
        {
            if (isBeforeFirst)
            {
                throw new SQLException(msg(ADONetMessageKeysFields.BeforeFirst));
            }
            if (isAfterLast)
            {
                throw new SQLException(msg(ADONetMessageKeysFields.AfterLast));
            }
            // Example: a row with 3 columns accepts ordinals 0 to 2. An ordinal of 3 or -1 throws
            // IndexOutOfRangeException with the ordinal in its message.
            if (columnIndex < 0 || columnIndex > rowData[rowDataIndex].Length - 1)
            {
                throw new System.IndexOutOfRangeException(msg(ADONetMessageKeysFields.ColumnIndexOutOfRange, columnIndex.ToString()));
            }

            Object ret = rowData[rowDataIndex][columnIndex];
            if (ret is IntervalImpl)
            {
                ret = ((IntervalImpl)ret).ToString();
            }

            // wasNull records whether the stored value was a null reference, before DBNull
            // handling below.
            wasNull = (ret == null);
            if (!wasNull)
            {
                if (!System.Convert.IsDBNull(ret))
                {
                    //hack the numbers
                    var kind = GetFieldType(columnIndex);
                    if (typeof(Int16).Equals(kind))
                    {
                        ret = Convert.ToInt16(ret);
                    }
                    else if(typeof(SByte).Equals(kind))
                    {
                        ret = Convert.ToSByte(ret);
                    }
                    else if (typeof(Single).Equals(kind))
                    {
                        ret = Convert.ToSingle(ret);
                    }
                    else if (typeof(Decimal).Equals(kind))
                    {
                        decimal asDecimal;
                        // Parses the value's string form with the current culture. If parsing
                        // fails, the original object is returned unchanged instead of throwing.
                        if(ret != null && decimal.TryParse(ret.ToString(), out asDecimal))
                        {
                            ret = asDecimal;
                        }
                    }
                }
            }
            if (ret != null)
            {
                return ret;
            }

            return System.DBNull.Value;
        }

        /// <summary>
        /// Fills at most as many slots as both the array and the row allow, each through GetValue.
        /// Example: a 3-slot array and a 5-column row fill slots 0 to 2 and return 3.
        /// </summary>
        public override int GetValues(System.Object[] values)
        {
            int ret = System.Math.Min(values.Length, rowData[rowDataIndex].Length);
            for (int i = 0; i < ret; i++)
            {
                values[i] = GetValue(i);
            }
            return ret;
        }

        /// <summary>
        /// Goes through GetValue, so the cursor checks apply and a null or DBNull value both report
        /// true.
        /// </summary>
        public override bool IsDBNull(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.IsDBNull(" + ordinal.ToString() + ")");
            }

            Object result = GetValue(ordinal);
            return ((System.DBNull.Value.Equals(result)) || result == null);
        }

        /// <summary>
        /// SQL null gives false. Strings count as true only for "true" or "1" in any letter case,
        /// so "yes" gives false. Other types go through Convert.ToBoolean: an Int32 0 gives false
        /// and 7 gives true. A type it rejects, such as DateTime, becomes an SQLException without
        /// the cause attached.
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetBoolean(" + ordinal.ToString() + ")");
            }

            Boolean returnValue = false;
            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                returnValue = false;
            }
            else if (data is Boolean)
            {
                returnValue = (Boolean) data;
            }
            else if (data is String)
            {
                String strValue = ((String)data);
                returnValue = (strValue.ToLower().Equals("true") || strValue.ToLower().Equals("1"));
            }
            else
            {
                try
                {
                    returnValue = Convert.ToBoolean(data);
                }
                catch (System.Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "Boolean"));
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Get boolean value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Boolean GetBoolean(String name)
        {
            return this.GetBoolean(GetOrdinal(name));
        }

        /// <summary>
        /// SQL null gives 0. Strings go through Byte.Parse, so "256" or "abc" become an
        /// SQLException. Numeric types use explicit casts. Unless the build enables overflow
        /// checking, integers wrap, so an Int32 300 gives 44 and -1 gives 255. A Decimal out of
        /// range throws OverflowException because decimal casts always check. Booleans map to 1 or
        /// 0, and any other type throws an SQLException.
        /// </summary>
        public override Byte GetByte(int ordinal)
        {
            if (logger.IsInfoEnabled) logger.info("CompositeDataReader.GetByte(" + ordinal.ToString() + ")");

            Byte value = 0;

            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                value = 0;
            }
            else if (data is Single)
            {
                value = (Byte)(Single)data;
            }
            else if (data is Double)
            {
                value = (Byte)(Double)data;
            }
            else if (data is System.Decimal)
            {
                value = (Byte)(Decimal)data;
            }
            else if (data is String)
            {
                String strValue = (String)data;
                try
                {
                    value = Byte.Parse(strValue);
                }
                catch (System.Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "Byte"));
                }
            }
            else if (data is Byte)
            {
                value = (Byte)data;
            }
            else if (data is SByte)
            {
                value = (Byte)(SByte)data;
            }
            else if (data is Int16)
            {
                Int16 tempValue = (Int16)data;

                value = (Byte)tempValue;
            }
            else if (data is UInt16)
            {
                value = (Byte)(UInt16)data;
            }
            else if (data is Int32)
            {
                value = (Byte)(Int32)data;
            }
            else if (data is UInt32)
            {
                value = (Byte)(UInt32)data;
            }
            else if (data is Int64)
            {
                value = (Byte)(Int64)data;
            }
            else if (data is UInt64)
            {
                value = (Byte)(UInt64)data;
            }
            else if (data is Boolean)
            {
                value = ((Boolean)data) ? (Byte)1 : (Byte)0;
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "Byte"));
            }

            return value;
        }

        /// <summary>
        /// Get byte value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Byte GetByte(String name)
        {
            return this.GetByte(GetOrdinal(name));
        }

        /// <summary>
        /// Same shape as GetByte with a signed target. Integers wrap under unchecked casts, so a
        /// Byte 200 gives -56. Strings go through SByte.Parse, and an out-of-range Decimal throws
        /// OverflowException.
        /// </summary>
        public SByte GetSByte(int ordinal)
        {
            if (logger.IsInfoEnabled) logger.info("CompositeDataReader.GetSByte(" + ordinal.ToString() + ")");

            SByte value = 0;

            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                value = 0;
            }
            else if (data is Single)
            {
                value = (SByte)(Single)data;
            }
            else if (data is Double)
            {
                value = (SByte)(Double)data;
            }
            else if (data is System.Decimal)
            {
                value = (SByte)(Decimal)data;
            }
            else if (data is String)
            {
                String strValue = (String)data;
                try
                {
                    value = SByte.Parse(strValue);
                }
                catch (System.Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "SByte"));
                }
            }
            else if (data is Byte)
            {
                value = (SByte)(Byte)data;
            }
            else if (data is SByte)
            {
                value = (SByte)data;
            }
            else if (data is UInt16)
            {
                value = (SByte)(UInt16)data;
            }
            else if (data is Int16)
            {
                value = (SByte)(Int16)data;
            }
            else if (data is Int32)
            {
                value = (SByte)(Int32)data;
            }
            else if (data is UInt32)
            {
                value = (SByte)(UInt32)data;
            }
            else if (data is Int64)
            {
                value = (SByte)(Int64)data;
            }
            else if (data is UInt64)
            {
                value = (SByte)(UInt64)data;
            }
            else if (data is Boolean)
            {
                value = ((Boolean)data) ? (SByte)1 : (SByte)0;
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "SByte"));
            }

            return value;
        }

        /// <summary>
        /// Get sbyte value from specify column
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public SByte GetSByte(String name)
        {
            return this.GetSByte(GetOrdinal(name));
        }

        /// <summary>
        /// Copies from a byte-array value. SQL null returns 0, and a null buffer returns the full
        /// length so callers can size a buffer. The buffer must have room for the requested length
        /// even if fewer bytes remain. Example: 10 bytes, dataIndex 6, length 8 copies 4 bytes and
        /// returns 4. For an empty array, dataIndex 0 passes and 0 is returned. Any non-array value
        /// throws an SQLException.
        /// </summary>
        public override long GetBytes(int ordinal, long dataIndex, Byte[] buffer, int bufferIndex, int length)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetBytes(" + ordinal.ToString() + ")");
            }

            Object itemBytes = GetValue(ordinal);

            if (System.DBNull.Value.Equals(itemBytes) || itemBytes == null)
            {
                return 0L;
            }
            else if (itemBytes is Byte[])
            {
                Byte[] bytes = (Byte[])itemBytes;
                if (buffer == null)
                {
                    return bytes.Length;
                }
                if (bufferIndex >= buffer.Length || bufferIndex < 0)
                {
                    throw new System.IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.BufferIndoexOutOfRange));
                }
                if (buffer.Length < (bufferIndex + length))
                {
                    throw new System.ArgumentException(rb.msg(ADONetMessageKeysFields.BufferArrayNoEnoughSpace));
                }
                // A start index at or past the end is rejected only when the array is non-empty;
                // negative indexes are always rejected.
                if (dataIndex < 0 || (ulong)dataIndex >= (ulong)bytes.LongLength && (ulong) bytes.LongLength > 0)
                {
                    throw new System.IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.DataIndoexOutOfRange, dataIndex.ToString()));
                }
                if ((ulong)bytes.LongLength < (ulong)(dataIndex + length))
                {
                    length = (int)(bytes.Length - dataIndex);
                }

                System.Array.Copy(bytes, (int)dataIndex, buffer, bufferIndex, length);
                return length;
            }

            

            throw new SQLException(rb.msg(ADONetMessageKeysFields.FailedReadDataFromColumn, "GetBytes", "binary"));
        }

        /// <summary>
        /// Takes the first character of the string form from GetString, so a numeric 42 yields '4'.
        /// </summary>
        public override System.Char GetChar(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetChar(" + ordinal.ToString() + ")");
            }

            String strResult = GetString(ordinal);
            if (strResult == null || System.DBNull.Value == (object)strResult)
            {
                strResult = "";
            }

            return strResult[0];
        }

        /// <summary>
        /// Get System.Char value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Char GetChar(String name)
        {
            return this.GetChar(GetOrdinal(name));
        }

        /// <summary>
        /// Copies characters from the value's string form as given by GetString. SQL null returns
        /// 0, and a null buffer returns the string length. The offset must lie inside the string,
        /// and the count is clipped to what remains. Example: "hello" with fieldOffset 3 and length
        /// 5 copies "lo" and returns 2, but the buffer must still hold bufferoffset + 5 characters.
        /// </summary>
        public override long GetChars(int ordinal, long fieldOffset, Char[] buffer, int bufferoffset, int length)
        {
            if (logger.IsInfoEnabled) logger.info("CompositeDataReader.GetChars(" + ordinal.ToString() + ")");

            String itemString = GetString(ordinal);

            if (itemString == null || System.DBNull.Value == (object)itemString)
            {
                return 0L;
            }
            if (buffer == null)
            {
                return itemString.Length;
            }
            if (bufferoffset >= buffer.Length || bufferoffset < 0)
            {
                throw new System.IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.BufferIndoexOutOfRange));
            }
            if (buffer.Length < (bufferoffset + length))
            {
                throw new System.ArgumentException(rb.msg(ADONetMessageKeysFields.BufferArrayNoEnoughSpace));
            }
            if (fieldOffset < 0 || fieldOffset >= itemString.Length)
            {
                throw new System.IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.DataIndoexOutOfRange, fieldOffset.ToString()));
            }
            if (itemString.Length - fieldOffset < length)
            {
                length = (int)(itemString.Length - fieldOffset);
            }
            itemString.CopyTo((int) fieldOffset, buffer, bufferoffset, length);
            return length;
        }

        /// <summary>
        /// Reads the type from metaData as it stands, without the lazy fetch that FieldCount
        /// performs, and needs no current row.
        /// </summary>
        public override System.String GetDataTypeName(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetDataTypeName(" + ordinal.ToString() + ")");
            }

            return CompositeDbTypeHelper.GetTypeName((CompositeDbType) metaData.GetColumnType(ordinal));
        }

        /// <summary>
        /// SQL null gives DateTime.MinValue instead of throwing. Strings are parsed with
        /// DateTime.Parse under the current culture, with the parse error kept as the cause. Any
        /// other type throws an SQLException saying the column is not a date or timestamp.
        /// </summary>
        public override System.DateTime GetDateTime(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetDateTime(" + ordinal.ToString() + ")");
            }

            DateTime returnValue;
            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                returnValue = DateTime.MinValue;
            }
            else if (data is DateTime)
            {
                returnValue = (DateTime)data;
            }
            else if (data is String)
            {
                try
                {
                    returnValue = DateTime.Parse((String)data);
                }
                catch(Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "DateTime"), e);
                }
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.FailedReadDataFromColumn, "GetDateTime", "date or timestamp"));
            }

            return returnValue;
        }

        /// <summary>
        /// Get DateTime value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DateTime GetDateTime(String column)
        {
            return GetDateTime(GetOrdinal(column));
        }


        /// <summary>
        /// Nested readers are not supported; always throws.
        /// </summary>
        protected override DbDataReader GetDbDataReader(int ordinal)
        {
            throw new SQLException(rb.msg(ADONetMessageKeysFields.UnsupportedOperation, "GetDbDataReader"));
        }

        /// <summary>
        /// The widest numeric getter. SQL null gives 0, and every integer type converts exactly.
        /// Single and Double use the Decimal constructors, which round to about 7 and 15
        /// significant digits and throw OverflowException outside decimal range. Strings are parsed
        /// with the invariant culture, unlike the other getters, so "1.5" is always one and a half.
        /// An int[] is taken as decimal's four-integer bit layout, which must have exactly four
        /// elements.
        /// </summary>
        public override System.Decimal GetDecimal(int ordinal)
        {
            if (logger.IsInfoEnabled) logger.info("CompositeDataReader.GetDecimal(" + ordinal.ToString() + ")");

            Decimal returnValue = 0;
            returnValue = 0;

            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                returnValue = 0;
            }
            else if (data is System.Decimal)
            {
                returnValue = (Decimal)data;
            }
            else if (data is Byte)
            {
                Byte tempValue = (Byte)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is SByte)
            {
                SByte tempValue = (SByte)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is Int16)
            {
                Int16 tempValue = (Int16)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is UInt16)
            {
                UInt16 tempValue = (UInt16)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is Int32)
            {
                Int32 tempValue = (Int32)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is UInt32)
            {
                UInt32 tempValue = (UInt32)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is Int64)
            {
                Int64 tempValue = (Int64)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is UInt64)
            {
                UInt64 tempValue = (UInt64)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is Single)
            {
                Single tempValue = (Single)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is Double)
            {
                Double tempValue = (Double)data;
                returnValue = new Decimal(tempValue);
            }
            else if (data is String)
            {
                try
                {
                    returnValue = Decimal.Parse((String)data, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "Decimal"), e);
                }
            }
            else if (data is int[])
            {
                int[] temp = (int[])data;
                returnValue = new decimal(temp);
            }
            else if (data is Boolean)
            {
                returnValue = (Boolean) data ? new Decimal(1) : new Decimal(0);
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "Decimal"));
            }
            return returnValue;
        }

        /// <summary>
        /// Get Decimal value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Decimal GetDecimal(String column)
        {
            return GetDecimal(GetOrdinal(column));
        }

        /// <summary>
        /// SQL null gives 0. Integers widen implicitly, and Int64 or UInt64 values above 2^53 may
        /// round. Decimal uses an explicit cast, and strings use Double.Parse under the current
        /// culture. Booleans give 1 or 0, and any other type throws an SQLException.
        /// </summary>
        public override Double GetDouble(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetDouble(" + ordinal.ToString() + ")");
            }

            Double returnValue = 0d;
            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                returnValue = 0d;
            }
            else if (data is Double)
            {
                returnValue = (Double)data;
            }
            else if (data is Single)
            {
                returnValue = (Single)data;
            }
            else if (data is System.Decimal)
            {
                returnValue = (Double)(Decimal)data;
            }
            else if (data is String)
            {
                String strResult = (String)data;
                try
                {
                    returnValue = Double.Parse(strResult);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "Double"), e);
                }
            }
            else if (data is Byte)
            {
                returnValue = (Byte)data;
            }
            else if (data is SByte)
            {
                returnValue = (SByte)data;
            }
            else if (data is Int16)
            {
                returnValue = (Int16)data;
            }
            else if (data is UInt16)
            {
                returnValue = (UInt16)data;
            }
            else if (data is Int32)
            {
                returnValue = (Int32)data;
            }
            else if (data is UInt32)
            {
                returnValue = (UInt32)data;
            }
            else if (data is Int64)
            {
                returnValue = (Int64)data;
            }
            else if (data is UInt64)
            {
                returnValue = (UInt64)data;
            }
            else if (data is Boolean)
            {
                returnValue = ((Boolean) data) ? 1d : 0d;
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "Double"));
            }
            return returnValue;
        }

        /// <summary>
        /// Get Double value from specify column
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Double GetDouble(String column)
        {
            return GetDouble(GetOrdinal(column));
        }

        /// <summary>
        /// Converts the stored column type to Int32 and maps it through the type helper. GetValue
        /// also calls this for every value it shapes, so each call logs here too.
        /// </summary>
        public override System.Type GetFieldType(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetFieldType(" + ordinal.ToString() + ")");
            }

            Int32 columnType = Convert.ToInt32(metaData.GetColumnType(ordinal));
            return this.GetCSharpTypeByJDBCType(columnType);
        }

        /// <summary>
        /// Like GetDouble but narrowing. A Double outside Single's range becomes infinity, and
        /// large integers round to about 7 significant digits. For example an Int32 16777217 comes
        /// back as 16777216. Strings use Single.Parse under the current culture.
        /// </summary>
        public override float GetFloat(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetFloat(" + ordinal.ToString() + ")");
            }

            float returnValue = 0f;
            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                returnValue = 0f;
            }
            else if (data is Single)
            {
                returnValue = (Single)data;
            }
            else if (data is Double)
            {
                returnValue = (Single)(Double)data;
            }
            else if (data is System.Decimal)
            {
                returnValue = (Single)(Decimal)data;
            }
            else if (data is String)
            {
                String strResult = (String)data;
                try
                {
                    returnValue = Single.Parse(strResult);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "float"), e);
                }
            }
            else if (data is Byte)
            {
                returnValue = (Byte)data;
            }
            else if (data is SByte)
            {
                returnValue = (SByte)data;
            }
            else if (data is Int16)
            {
                returnValue = (Int16)data;
            }
            else if (data is UInt16)
            {
                returnValue = (UInt16)data;
            }
            else if (data is Int32)
            {
                returnValue = (Int32)data;
            }
            else if (data is UInt32)
            {
                returnValue = (Single)(UInt32)data;
            }
            else if (data is Int64)
            {
                returnValue = (Int64)data;
            }
            else if (data is UInt64)
            {
                returnValue = (Single)(UInt64)data;
            }
            else if (data is Boolean)
            {
                returnValue = ((Boolean) data) ? 1f : 0f;
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "float"));
            }
            return returnValue;
        }

        /// <summary>
        /// Get float value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public float GetFloat(String column)
        {
            return GetFloat(GetOrdinal(column));
        }

        /// <summary>
        /// Guid columns are not supported; always throws.
        /// </summary>
        public override System.Guid GetGuid(int ordinal)
        {
            throw new SQLException(rb.msg(ADONetMessageKeysFields.UnsupportedOperation, "GetGuid"));
        }

        /// <summary>
        /// For Int16 columns GetValue has already shaped the value to Int16, so the direct branch
        /// applies. Other integers wrap under unchecked casts, so a UInt16 40000 gives -25536.
        /// Floating values truncate toward zero, so 2.9 gives 2. An out-of-range Decimal throws
        /// OverflowException, and strings go through Int16.Parse.
        /// </summary>
        public override System.Int16 GetInt16(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetInt16(" + ordinal.ToString() + ")");
            }

            Int16 value = 0;

            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                value = 0;
            }
            else if (data is Single)
            {
                value = (Int16)(Single)data;
            }
            else if (data is Double)
            {
                value = (Int16)(Double)data;
            }
            else if (data is System.Decimal)
            {
                value = (Int16)(Decimal)data;
            }
            else if (data is String)
            {
                String strValue = (String)data;
                try
                {
                    value = Int16.Parse(strValue);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "short"), e);
                }
            }
            else if (data is Byte)
            {
                value = (Int16)(Byte)data;
            }
            else if (data is SByte)
            {
                value = (Int16)(SByte)data;
            }
            else if (data is Int16)
            {
                value = (Int16)data;
            }
            else if (data is UInt16)
            {
                value = (Int16)(UInt16)data;
            }
            else if (data is Int32)
            {
                value = (Int16)(Int32)data;
            }
            else if (data is UInt32)
            {
                value = (Int16)(UInt32)data;
            }
            else if (data is Int64)
            {
                value = (Int16)(Int64)data;
            }
            else if (data is UInt64)
            {
                value = (Int16)(UInt64)data;
            }
            else if (data is Boolean)
            {
                value = ((Boolean) data) ? (Int16)1 : (Int16)0;
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "short"));
            }

            return value;
        }

        /// <summary>
        /// Get Int16 value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Int16 GetInt16(String column)
        {
            return GetInt16(GetOrdinal(column));
        }

        /// <summary>
        /// Unsigned 16-bit variant. Signed inputs wrap, so an Int16 -1 gives 65535, while Byte
        /// widens directly. Strings use UInt16.Parse, so "-1" or "70000" become an SQLException.
        /// </summary>
        public UInt16 GetUInt16(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetUInt16(" + ordinal.ToString() + ")");
            }

            UInt16 value = 0;

            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                value = 0;
            }
            else if (data is Single)
            {
                value = (UInt16)(Single)data;
            }
            else if (data is Double)
            {
                value = (UInt16)(Double)data;
            }
            else if (data is System.Decimal)
            {
                value = (UInt16)(Decimal)data;
            }
            else if (data is String)
            {
                String strValue = (String)data;
                try
                {
                    value = UInt16.Parse(strValue);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "ushort"), e);
                }
            }
            else if (data is Byte)
            {
                value = (Byte)data;
            }
            else if (data is SByte)
            {
                value = (UInt16)(SByte)data;
            }
            else if (data is UInt16)
            {
                value = (UInt16)data;
            }
            else if (data is Int16)
            {
                value = (UInt16)(Int16)data;
            }
            else if (data is Int32)
            {
                value = (UInt16)(Int32)data;
            }
            else if (data is UInt32)
            {
                value = (UInt16)(UInt32)data;
            }
            else if (data is Int64)
            {
                value = (UInt16)(Int64)data;
            }
            else if (data is UInt64)
            {
                value = (UInt16)(UInt64)data;
            }
            else if (data is Boolean)
            {
                value = ((Boolean) data) ? (UInt16)1 : (UInt16)0;
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "ushort"));
            }

            return value;
        }

        /// <summary>
        /// Get UInt16 value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public UInt16 GetUInt16(String name)
        {
            return this.GetUInt16(GetOrdinal(name));
        }

        /// <summary>
        /// SQL null gives 0. Smaller integers widen, and larger ones wrap under unchecked casts, so
        /// a UInt32 3000000000 gives -1294967296. Double 2.9 truncates to 2. An out-of-range
        /// Decimal throws OverflowException. Strings use Int32.Parse, with any parse error kept as
        /// the cause of the SQLException.
        /// </summary>
        public override System.Int32 GetInt32(int ordinal)
        {
            if (logger.IsInfoEnabled) logger.info("CompositeDataReader.GetInt32(" + ordinal.ToString() + ")");

            Int32 value = 0;

            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                value = 0;
            }
            else if (data is Single)
            {
                value = (Int32)(Single)data;
            }
            else if (data is Double)
            {
                value = (Int32)(Double)data;
            }
            else if (data is System.Decimal)
            {
                value = (Int32)(Decimal)data;
            }
            else if (data is String)
            {
                String strValue = (String)data;
                try
                {
                    value = Int32.Parse(strValue);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "int"), e);
                }
            }
            else if (data is Byte)
            {
                value = (Int32)(Byte)data;
            }
            else if (data is SByte)
            {
                value = (Int32)(SByte)data;
            }
            else if (data is Int16)
            {
                value = (Int32)(Int16)data;
            }
            else if (data is UInt16)
            {
                value = (Int32)(UInt16)data;
            }
            else if (data is Int32)
            {
                value = (Int32)data;
            }
            else if (data is UInt32)
            {
                value = (Int32)(UInt32)data;
            }
            else if (data is Int64)
            {
                value = (Int32)(Int64)data;
            }
            else if (data is UInt64)
            {
                value = (Int32)(UInt64)data;
            }
            else if (data is Boolean)
            {
                value = ((Boolean) data) ? 1 : 0;
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "int"));
            }

            return value;
        }

        /// <summary>
        /// Get Int32 value from specify cloumn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Int32 GetInt32(String column)
        {
            return GetInt32(GetOrdinal(column));
        }

        public UInt32 GetUInt32(String column)
        {
            return GetUInt32(GetOrdinal(column));
        }

        /// <summary>
        /// Unsigned 32-bit variant. An Int32 -1 gives 4294967295 under unchecked casts, a negative
        /// Decimal throws OverflowException, and strings use UInt32.Parse. Booleans give 1 or 0.
        /// </summary>
        public UInt32 GetUInt32(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetUInt32(" + ordinal.ToString() + ")");
            }

            UInt32 value = 0;
            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                value = 0;
            }
            else if (data is Single)
            {
                value = (UInt32)(Single)data;
            }
            else if (data is Double)
            {
                value = (UInt32)(Double)data;
            }
            else if (data is System.Decimal)
            {
                value = (UInt32)(Decimal)data;
            }
            else if (data is String)
            {
                String strValue = (String)data;
                try
                {
                    value = UInt32.Parse(strValue);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "uint"), e);
                }
            }
            else if (data is Byte)
            {
                value = (Byte)data;
            }
            else if (data is SByte)
            {
                value = (UInt32)(SByte)data;
            }
            else if (data is UInt16)
            {
                value = (UInt16)data;
            }
            else if (data is Int16)
            {
                value = (UInt32)(Int16)data;
            }
            else if (data is Int32)
            {
                value = (UInt32)(Int32)data;
            }
            else if (data is UInt32)
            {
                value = (UInt32)data;
            }
            else if (data is Int64)
            {
                value = (UInt32)(Int64)data;
            }
            else if (data is UInt64)
            {
                value = (UInt32)(UInt64)data;
            }
            else if (data is Boolean)
            {
                value = (UInt32) ((bool) data ? 1 : 0);
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "uint"));
            }
            return value;
        }

        /// <summary>
        /// Every integer type except UInt64 widens exactly. A UInt64 above Int64's range wraps, so
        /// UInt64.MaxValue gives -1. Floating values truncate toward zero, and strings use
        /// Int64.Parse.
        /// </summary>
        public override System.Int64 GetInt64(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetInt64(" + ordinal.ToString() + ")");
            }

            Int64 value = 0L;
            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                value = 0L;
            }
            else if (data is Single)
            {
                value = (Int64)(Single)data;
            }
            else if (data is Double)
            {
                value = (Int64)(Double)data;
            }
            else if (data is System.Decimal)
            {
                value = (Int64)(Decimal)data;
            }
            else if (data is String)
            {
                String strValue = (String)data;
                try
                {
                    value = Int64.Parse(strValue);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "long"), e);
                }
            }
            else if (data is Byte)
            {
                value = (Byte)data;
            }
            else if (data is SByte)
            {
                value = (SByte)data;
            }
            else if (data is UInt16)
            {
                value = (UInt16)data;
            }
            else if (data is Int16)
            {
                value = (Int16)data;
            }
            else if (data is Int32)
            {
                value = (Int32)data;
            }
            else if (data is UInt32)
            {
                value = (UInt32)data;
            }
            else if (data is Int64)
            {
                value = (Int64)data;
            }
            else if (data is UInt64)
            {
                value = (Int64)(UInt64)data;
            }
            else if (data is Boolean)
            {
                value = ((Boolean)data) ? 1L : 0L;
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "long"));
            }

            return value;
        }

        public Int64 GetInt64(String column)
        {
            return GetInt64(GetOrdinal(column));
        }

        public UInt64 GetUInt64(String column)
        {
            return GetUInt64(GetOrdinal(column));
        }

        /// <summary>
        /// Unsigned 64-bit variant. Negative signed values wrap, so an Int64 -1 gives
        /// 18446744073709551615, while a negative Decimal throws OverflowException. Strings go
        /// through UInt64.Parse, so "-5" becomes an SQLException.
        /// </summary>
        public UInt64 GetUInt64(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetUInt64(" + ordinal.ToString() + ")");
            }

            UInt64 value = 0L;
            Object data = GetValue(ordinal);

            if (System.DBNull.Value.Equals(data) || data == null)
            {
                value = 0L;
            }
            else if (data is Single)
            {
                value = (UInt64)(Single)data;
            }
            else if (data is Double)
            {
                value = (UInt64)(Double)data;
            }
            else if (data is System.Decimal)
            {
                value = (UInt64)(Decimal)data;
            }
            else if (data is String)
            {
                String strValue = (String)data;
                try
                {
                    value = UInt64.Parse(strValue);
                }
                catch (Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "ulong"), e);
                }
            }
            else if (data is Byte)
            {
                value = (Byte)data;
            }
            else if (data is SByte)
            {
                value = (UInt64)(SByte)data;
            }
            else if (data is UInt16)
            {
                value = (UInt16)data;
            }
            else if (data is Int16)
            {
                value = (UInt64)(Int16)data;
            }
            else if (data is Int32)
            {
                value = (UInt64)(Int32)data;
            }
            else if (data is UInt32)
            {
                value = (UInt32)data;
            }
            else if (data is Int64)
            {
                value = (UInt64)(Int64)data;
            }
            else if (data is UInt64)
            {
                value = (UInt64)data;
            }
            else if (data is Boolean)
            {
                value = (UInt64)(((Boolean)data) ? 1L : 0L);
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, data.ToString(), "ulong"));
            }

            return value;
        }

        /// <summary>
        /// Name comes straight from the current metadata, without the lazy fetch.
        /// </summary>
        public override System.String GetName(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetName(" + ordinal.ToString() + ")");
            }

            return metaData.GetColumnName(ordinal);
        }

        /// <summary>
        /// Returns null, not DBNull, for SQL null, so callers test the result for null. Strings,
        /// including interval values that GetValue already turned into strings, are returned as
        /// they are. Other values use ToString under the current culture, so a Decimal 1.5 may
        /// print as "1,5" in some cultures.
        /// </summary>
        public override System.String GetString(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetString(" + ordinal.ToString() + ")");
            }

            Object data = GetValue(ordinal);

            if (data == null || data == System.DBNull.Value)
            {
                return null;
            }
            if (data is string)
            {
                return (string) data;
            }
            return data.ToString();
        }

        public String GetString(String column)
        {
            return GetString(GetOrdinal(column));
        }

        /// <summary>
        /// SQL null gives TimeSpan.Zero. Strings use TimeSpan.Parse, so "1.02:03:04" is one day,
        /// two hours, three minutes and four seconds. Any other type throws an SQLException.
        /// </summary>
        public System.TimeSpan GetTimeSpan(int ordinal)
        {
            if (logger.IsInfoEnabled)
            {
                logger.info("CompositeDataReader.GetTimeSpan(" + ordinal.ToString() + ")");
            }
            System.TimeSpan ret;
            Object temp = GetValue(ordinal);
            if (System.DBNull.Value.Equals(temp) || temp == null)
            {
                ret = System.TimeSpan.Zero;
            }
            else if (temp is System.TimeSpan)
            {
                ret = (System.TimeSpan) temp;
            }
            else if (temp is string)
            {
                try
                {
                    ret = System.TimeSpan.Parse((string) temp);
                }
                catch (System.Exception e)
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, temp.ToString(), "TimeSpan"), e);
                }
            }
            else
            {
                throw new SQLException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, temp.ToString(), "TimeSpan"));
            }

            return ret;
        }

        public TimeSpan GetTimeSpan(string column)
        {
            return GetTimeSpan(GetOrdinal(column));
        }

        /// <summary>
        /// The DbEnumerator walks records by calling Read on this reader, so enumerating moves the
        /// same cursor that direct Read calls use.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            return new DbEnumerator((DbDataReader) this);
        }

        #region SQLException and Warning Handling

        /// <summary>
        /// Drops the whole chain. Warnings that Read parses from later batches then start a new
        /// chain from null.
        /// </summary>
        public void clearWarnings()
        {
            if (logger.IsDebugEnabled)
            {
                logger.debug("ResultSet.clearWarnings()");
            }

            this.sqlWarning = null;
        }

        /// <summary>
        /// Returns the head of the chain, made of the warning given at construction followed by
        /// those parsed from batches in Read; it is null when there are none.
        /// </summary>
        public SQLWarning getWarnings()
        {
            if (logger.IsDebugEnabled)
            {
                logger.debug("ResultSet.getWarnings()");
            }

            return sqlWarning;
        }

        #endregion
    }
}
