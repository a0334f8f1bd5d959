using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Data;
using System.Data.Common;
using Composite.Data.Common;

namespace Composite.Data.CompositeClient;

/// <summary>
/// Runs one command against the remote server, holding either an update count or result sets for
/// plain SQL, and cursors plus output values for stored procedure calls.
/// </summary>
internal class Statement : ADONetMessageKeys
{
    protected static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

    protected CompositeCommand command;

    // our logging mechanism
    protected Logger logger;

    // the results of the previous query
    protected CompositeDataReader prevResultSet;

    // the update count of the previous update statement, or -1 if the
    // previous statement was a query
    protected int prevUpdateCount;

    // whether this statement has been closed
    protected bool closed = false;

    // the query timeout
    protected int queryTimeout;

    // The SQL statement
    protected string sql;

    // the current queue
    protected CompositeConnection connection;
    internal ClientChannelConnection channel;

    // The output values of a callable statement.
    protected Hashtable outputValues;

    // An array of cursor Ids for a result set if sp returns one or multiple
    protected Composite.Data.Common.CursorId[] cursorIds;

    // An array of result sets
    protected CompositeDataReader[] resultSets;

    // Resultset index.
    protected int resultSetIndex;

    // The input values of a callable statement.
    protected Hashtable inputValues;

    // The CompositeParameterCollection of a command.
    protected CompositeParameterCollection parameters;
    
    // The CommandBehavior of a command.
    protected CommandBehavior behavior;
    internal virtual CompositeParameterCollection Parameters {
        get { return this.parameters; }
        set { this.parameters = value; }
    }
    internal virtual CommandBehavior Behavior {
        get { return this.behavior; }
        set { this.behavior = value; }
    }


    protected CompositeConnection GetConnectionImpl()
    {
        return command.Connection;
    }

    internal static String msg(String key)
    {
        return rb.msg(key);
    }

    internal static String msg(String key, String param)
    {
        return rb.msg(key, param);
    }

    //===============================================================================
    // Verify we are in a usable state.
    //
    internal void ExecuteCheck()
    {
        //
        // Ensure no already closed
        //
        if (closed) {
            throw new SQLException(msg(ADONetMessageKeysFields.StatementClosed));
        }
        //
        // Close any result set lying
        // about from earlier use
        //
        CloseAllResultSets();
    }

    //==============================================================
    // Report an unsupported method through the connection.
    //
    protected void unsupported(String methodSig)
    {
        connection.unsupported(methodSig);
    }

    //==============================================================
    // Normal constructor, fields are then set explicitly
    //
    public Statement(CompositeCommand command)
    {
        //
        // Keep track ot the command attached
        //
        this.command = command;
        //
        // Update the copy table name for sql statements
        //
        this.sql = updateCopyTableName(command.CommandText);

        //
        // Access connection and channel information
        //
        connection = command.Connection;
        // The channel is taken once here and reused for plain execution, so the command's
        // connection must already have one when the statement is built.
        channel = connection.GetChannel();

        //
        // Retain logging capabilities
        //
        logger = channel.getLogger();

        //
        // Setup the previous result set and update counts
        //
        this.prevResultSet = null;
        // A value of -1 means no update count is pending; GetUpdateCount and GetMoreResults rely
        // on this.
        this.prevUpdateCount = -1;

        //
        // Use the queryTimeout of the surround channel
        //
        this.queryTimeout = channel.getRequestTimeout();

        this.parameters = command.Parameters;
    }

    //==============================================================
    // Access the SQL statement
    //
    // Statement::getSql()
    //
    // Also, not in the JDBC API but very useful to have.
    // And Statement --> PreparedStatement --> CallableStatement.
    // So, this method also allows us to view the SQL passed in by user
    // when using JDBC CallableStatement.
    //
    internal string GetSql()
    {
        return sql;
    }

    //
    // Statement::setSql(s)
    //
    protected void SetSql(string sql)
    {
        this.sql = updateCopyTableName(sql);
    }

    //==============================================================
    // Access the previous results (null if no previous)
    //
    protected CompositeDataReader GetPrevResultSet()
    {
        return prevResultSet;
    }

    //==============================================================
    // Set previous results (typically don't need here but do for statement)
    //
    internal void SetPrevResultSet(CompositeDataReader prevResultSet)
    {
        this.prevResultSet = prevResultSet;
    }

    //==============================================================
    // Set previous results (typically don't need here but do for statement)
    protected void SetPrevUpdateCount(int updateCount)
    {
        prevUpdateCount = updateCount;
    }

    //==============================================================
    // (Overrides JDBC's Statement.executeQuery method)
    //
    internal CompositeDataReader ExecuteQuery()
    {
        //
        // Maybe log
        //
        if (logger.IsInfoEnabled)
            logger.info("Statement.executeQuery(" + sql + ")");
        //
        // Delegate heavy lifting to connection
        // then verify success and results
        //
        if (!Execute() && !IsCall()) {
            throw new SQLException(msg(ADONetMessageKeysFields.MissingResultSet));
        }
        else {
            return GetResultSet();
        }
    }

    //==============================================================
    // (Overrides JDBC's Statement.executeUpdate method)
    //
    internal int ExecuteUpdate(String sql)
    {
        //
        // Update the copy table name of the parameter
        //
        sql = updateCopyTableName(sql);
        this.sql = sql;
        //
        // Maybe log
        //
        if (logger.IsInfoEnabled)
            logger.info("Statement.executeUpdate(" + sql + ")");
        //
        // Delegate heavy lifting to connection
        // then verify success and results
        //		
        if (Execute() && !IsCall()) {
            throw new SQLException(msg(ADONetMessageKeysFields.MissingUpdateCount));
        }
        else {
            return GetUpdateCount();
        }

    }

    //==============================================================
    // (Overrides JDBC's Statement.close method)
    //
    internal virtual void Close()
    {
        //
        // Verify usage
        //
        if (logger.IsInfoEnabled) {
            logger.info("Statement.close()");
        }
        //
        // Control usage - multiple closes okay
        //
        if (closed) {
            return;
        }

        closed = true;

        //
        // Close any open results
        //
        CloseAllResultSets();
    }

    //==============================================================
    // (Overrides JDBC's Statement.getQueryTimeout method)
    //
    public int GetQueryTimeout()
    {
        //
        // Maybe log
        //
        if (logger.IsInfoEnabled)
            logger.info("Statement.getQueryTimeout()");
        //
        // Return oug timeout
        //
        return queryTimeout;
    }

    //==============================================================
    // (Overrides JDBC's Statement.setQueryTimeout method)
    //
    internal void SetQueryTimeout(int seconds)
    {
        //
        // Maybe log
        //
        if (logger.IsInfoEnabled)
            logger.info("Statement.setQueryTimeout(" + seconds.ToString() + ")");
        //
        // Verify parameters
        //		
        if (seconds < 0) {
            throw new SQLException(msg(ADONetMessageKeysFields.InvalidTimeout,
                seconds.ToString()));
        }
        //
        // Perform setting
        //		
        queryTimeout = seconds;
    }

    //==============================================================
    // (Overrides JDBC's Statement.getConnection method)
    //
    internal DbConnection GetConnection()
    {
        //
        // Maybe log
        //
        if (logger.IsInfoEnabled)
            logger.info("Statement.getConnection()");
        //
        // Access channel
        //
        return connection;
    }

    //==============================================================
    // (Overrides JDBC's Statement.getWarnings method)
    //
    // <p> JDBC allows getWarnings() to be called at any time and,
    // in particular, says nothing about getWarnings() and clearWarnings()
    // interacting.  However, many JDBC drivers do clear warnings
    // at the start of every method call and this is particularly true
    // of our implementation for Statement; hence, the warnings received
    // will only ever return the LAST warning and, hence, is probably
    // useless in most cases.
    //
    private SQLWarning sqlWarning;

    public SQLWarning getWarnings()
    {
        return sqlWarning;
    }

    //==============================================================
    // (Overrides JDBC's Statement.cancel method)
    //
    internal virtual void Cancel()
    {
        //
        // Maybe log
        //
        if (logger.IsInfoEnabled)
            logger.info("Statement.cancel()");
        //
        // The approach taken here is a best effort to stop any
        // important processing side effect.
        //

        if (!IsCall()) {
            if (prevResultSet != null) {
                prevResultSet.CancelNoClose();
            }

            return;
        }

        // Only readers up to the current index can have been opened; later cursors have not been
        // fetched yet.
        for (int i = 0; i <= resultSetIndex && i < resultSets.Length; i++) {
            if (resultSets[i] != null) {
                try {
                    resultSets[i].CancelNoClose();
                }
                catch (SQLException e) {
                    GetConnectionImpl().GetChannel().getLogger().debug(e);
                }
            }
        }
    }

    //==============================================================
    // (Not in JDBC)
    //
    // Close any open result sets (existing ResultSets will get as close behavior)
    //
    internal virtual void CloseAllResultSets()
    {
        // For a call, every pending cursor is opened and then closed by stepping through
        // GetMoreResults until none remain.
        if (IsCall()) {
            while (GetMoreResults()) {
                GetResultSet();
            }
        }
        else if (prevResultSet != null) {
            prevResultSet.Close();
            prevResultSet = null;
        }

        //
        // Update status to signal no results
        //
        SetPrevUpdateCount(-1);
    }

    //==============================================================
    // Execute this statement (all work is passed off to connection)
    // 
    // Statement::execute(String)
    //
    internal virtual bool Execute()
    {
        //
        // Maybe log
        //
        if (logger.IsInfoEnabled)
            logger.info("Statement.execute(" + sql + ")");

        //
        // Verify we are in a usable state
        //
        ExecuteCheck();

        // Must be checked before IsCallableStatement, which indexes into the string.
        if (sql == null || sql.Equals(String.Empty)) {
            throw new SQLException(msg(ADONetMessageKeysFields.SQLStatementMustNotEmpty));
        }

        // Text shaped as "{[?=] call ...}" goes through the procedure path even when CommandType
        // is Text.
        if (IsCallableStatement(sql)) {
            return ExecuteCallableStatement(sql);
        }

        ClientChannelConnection channel = connection.GetChannel();
        //
        // Send the sql statement with other parameters to the remote server to serve
        //
        try {
            if (channel.getLogger().IsInfoEnabled) {
                channel.getLogger().info("Statement: incoming sql=`" + sql + "`");
            }
            Result result = channel.exec(queryTimeout, connection.AutoCommit, sql);
            return ExecuteResult(result);

        }
        catch (IOException e) {
            channel.getLogger().error(e);
            throw new SQLException(e.Message);
        }
    }

    /// <summary>
    /// Matches optional whitespace, "{", an optional "?" and "=", then "call" in any case followed
    /// by whitespace. For example "{ ? = call p(?)}" matches, while "{call}" reaches the end of the
    /// string and returns false.
    /// </summary>
    internal bool IsCallableStatement(string sql)
    {
        bool isCallable = false;
        int i = 0;
        try {
            //A callable statement must match the format of '{[?=]call....'

            //ignore white space
            for (; Char.IsWhiteSpace(sql[i]); i++) ;

            if (sql[i] == '{') {
                i++;
                //ignore white space
                for (; Char.IsWhiteSpace(sql[i]); i++) ;

                if (sql[i] == '?') {
                    i++;
                    //ignore white space
                    for (; Char.IsWhiteSpace(sql[i]); i++) ;
                }

                if (sql[i] == '=') {
                    i++;
                    //ignore white space
                    for (; Char.IsWhiteSpace(sql[i]); i++) ;

                }

                if ((sql[i] == 'c' || sql[i] == 'C') &&
                    (sql[++i] == 'a' || sql[i] == 'A') &&
                    (sql[++i] == 'l' || sql[i] == 'L') &&
                    (sql[++i] == 'l' || sql[i] == 'L') &&
                    Char.IsWhiteSpace(sql[++i])) {
                    isCallable = true;
                }
            }
        }
        catch (IndexOutOfRangeException) {
            return isCallable;
        }
        catch (Exception e) {
            Exception e1 = new Exception(rb.msg(ADONetMessageKeysFields.UnparseCallableStatement, sql), e);
            logger.debug(e1);
            return isCallable;
        }
        return isCallable;
    }

    internal bool IsCall()
    {
        bool isCall = false;
        if (command == null || command.CommandText == null) {
            throw new Composite.Data.Common.IllegalArgumentException(rb.msg(ADONetMessageKeysFields.SQLStatementMustNotEmpty));
        }
        if (command.CommandType == CommandType.StoredProcedure) {
            isCall = true;
            return isCall;
        }
        return false;
    }

    /// <summary>
    /// replace placeholder
    /// </summary>
    /// <returns>string</returns>
    protected string ReplacePlaceholder(string sql)
    {
        // Each parameter name in order is replaced, once only, by "?", so the positions of the
        // markers follow the parameter order.
        string preSql = (string)sql.Clone();
        foreach (CompositeParameter sp in Parameters) {
            preSql = ReplaceString(preSql, sp.ParameterName);
        }
        return preSql;
    }

    /// <summary>
    /// Return a copy of targetString with the first occurrence of patternString replaced by '?'
    /// </summary>
    /// <returns>string</returns>
    private string ReplaceString(string targetString, string patternString)
    {
        StringBuilder ret = new StringBuilder();
        int index = IndexOf(targetString, patternString);
        if (index == -1) {
            return targetString;
        }
        for (int i = 0; i < index; i++) {
            ret.Append(targetString[i]);
        }
        ret.Append('?');
        for (int j = index + patternString.Length; j < targetString.Length; j++) {
            ret.Append(targetString[j]);
        }
        return ret.ToString();
    }

    /// <summary>
    /// Return the index of the first occurrence of the specified pattern in a SQL sharp string.
    /// </summary>
    /// <returns>int</returns>
    protected int IndexOf(string targetString, string patternString)
    {
        ArrayList followingCharSet_afterParameter = new ArrayList();
        followingCharSet_afterParameter.Add(',');
        followingCharSet_afterParameter.Add(' ');
        followingCharSet_afterParameter.Add(')');
        followingCharSet_afterParameter.Add('}');

        ArrayList followingCharSet_beforeParameter = new ArrayList();
        followingCharSet_beforeParameter.Add('=');
        followingCharSet_beforeParameter.Add(',');
        followingCharSet_beforeParameter.Add(' ');
        followingCharSet_beforeParameter.Add('(');
        followingCharSet_beforeParameter.Add('{');

        int targetStringLength = targetString.Length;
        int patternStringLength = patternString.Length;
        int index = 0;
        int patternStringIndex = 0;
        int retIndex = -1;
        char targetChar;
        char strStart = '\0';
        while (index < targetStringLength) {
            targetChar = targetString[index];
            // A quoted span is skipped as a whole, so names inside string literals are never
            // replaced; an unclosed quote runs to the end.
            if (targetChar == '"' || targetChar == '\'') {
                strStart = targetChar;

                while (++index < targetStringLength && targetString[index] != strStart) ;
                if (index < targetStringLength && targetString[index] == strStart) {
                    index++;
                    strStart = '\0';
                }
            }
            else if (targetChar != patternString[patternStringIndex]) {
                index++;
                patternStringIndex = 0;
            }
            else {
                retIndex = index;
                index++;
                patternStringIndex++;
                for (; index < targetStringLength && patternStringIndex < patternStringLength;
                    index++, patternStringIndex++) {
                    if (targetString[index] != patternString[patternStringIndex]) {
                        break;
                    }
                }

                // A match at index 0 would read at -1, so the pattern can only be found after at
                // least one leading character.
                char ch = targetString[retIndex - 1];

                // index == targetStringLength or patternStringIndex ==
                // patternStringLength
                if (index == targetStringLength || patternStringIndex == patternStringLength) {
                    if (followingCharSet_beforeParameter.Contains(ch) || char.IsWhiteSpace(ch)) {
                        // index == targetStringLength and patternStringIndex ==
                        // patternStringLength
                        if (index == targetStringLength && patternStringIndex == patternStringLength) {
                            return retIndex;
                        }

                        if (index != targetStringLength && patternStringIndex == patternStringLength) {
                            char comparedChar = targetString[index];
                            if (followingCharSet_afterParameter.Contains(comparedChar) || char.IsWhiteSpace(comparedChar)) {
                                return retIndex;
                            }
                            // After a rejected partial match, the scan starts again one character
                            // after where that match began.
                            index = retIndex + 1;
                            retIndex = -1;
                            patternStringIndex = 0;
                            continue;
                        }

                        if (!(index == targetStringLength && patternStringIndex != patternStringLength)) {
                            continue;
                        }

                        return -1;
                    }
                }


                // index == targetStringLength and patternStringIndex !=
                // patternStringLength
                index = retIndex + 1;
                retIndex = -1;
                patternStringIndex = 0;
            }
        }
        return retIndex;
    }

    protected bool ExecuteCallableStatement(string sql)
    {
        // Only the exact value "true" turns this on; a null setting counts as off.
        bool returnRefCursors = "true".Equals(
         connection.Settings.RegisterOutputCursors == null ? "" : connection.Settings.RegisterOutputCursors
        );

        ExecuteCheck();

        outputValues = null;
        Result result;
        try {
            result =
                GetConnectionImpl()
                 .GetChannel()
                 .call(
                  GetQueryTimeout(),
                  GetConnectionImpl().AutoCommit,
                  ReplacePlaceholder(sql),
                  GetInputValues(),
                  GetOutputTypes(),
                  inputValues);
        }
        catch (IOException e) {
            GetConnectionImpl().GetChannel().getLogger().error(e);
            throw new SQLException(e.Message);
        }
        catch (Exception e) {
            GetConnectionImpl().GetChannel().getLogger().error(e);
            throw new SQLException(e.Message);
        }
        object[][] rows = result.getRows();
        // The first row holds name and value pairs taken two at a time, so its length is expected
        // to be even.
        object[] row = rows != null ? rows[0] : null;

        outputValues = new Hashtable();
        ArrayList cursors = new ArrayList();
        if (row != null) {
            for (int i = 0; i < row.Length; i += 2) {
                if (row[i + 1] is Composite.Data.Common.CursorId) {
                    cursors.Add(row[i + 1]);

                    // Register CursorId as output value only if driver is configured to
                    // return cursors as reference cursors (oracle system only).
                    if (returnRefCursors) {
                        outputValues.Add(row[i], row[i + 1]);
                    }
                }
                else {
                    outputValues.Add(row[i], row[i + 1]);
                }
            }
            // When there is a second row, each entry in it is a warning message, linked in the
            // order received.
            if (rows.Length > 1) {
                row = rows[1];
                SQLWarning sqlWarning = null;
                foreach (Object o in row) {
                    if (sqlWarning == null) {
                        sqlWarning = new SQLWarning((string)o);
                    }
                    else {
                        SQLWarning tempSqlWarning = new SQLWarning((string)o);
                        sqlWarning.setNextWarning(tempSqlWarning);
                        sqlWarning = tempSqlWarning;
                    }
                }
                this.sqlWarning = sqlWarning;
            }
        }

        // Output key 0 must be present and hold an int update count, or the cast throws.
        int updateCount = (int)outputValues[0];
        // When cursors are returned, a count of 0 is shown as -1, meaning results are available
        // rather than an update.
        if (updateCount == 0 && cursors.Count > 0) {
            updateCount = -1;
        }

        SetPrevUpdateCount(updateCount);

        // Cursors are kept in the order they were returned, and readers are created lazily at the
        // same index.
        cursorIds = (Composite.Data.Common.CursorId[])cursors.ToArray(typeof(Composite.Data.Common.CursorId));
        resultSets = new CompositeDataReader[cursorIds.Length];
        resultSetIndex = 0;
        SetOutParameter();

        // Lazily execute cursors in getResultSet() only when needed,
        // so that DriverManager can be closed afterwards.
        return cursors.Count > 0;
    }

    private void SetOutParameter()
    {
        if (parameters == null) {
            return;
        }
        foreach (CompositeParameter sp in Parameters) {
            // Every non-input parameter is looked up first by column index and then by name when
            // the index is not a key.
            if (sp.Direction != ParameterDirection.Input) {
                object fieldValue;
                try {
                    fieldValue = GetObjectFromMap(sp.ColumnIndex);
                }
                catch (SQLException) {
                    try {
                        fieldValue = GetObjectFromMap(sp.ParameterName);
                    }
                    catch (Exception) {
                        throw;
                    }
                }
                catch (UnexpectedException) {
                    throw;
                }
                sp.Value = fieldValue;
            }
        }
    }

    protected virtual object[] GetInputValues()
    {
        return new object[0];
    }

    protected virtual object[] GetOutputTypes()
    {
        return new object[0];
    }

    protected bool ExecuteResult(Result result)
    {
        //
        // Try to parse as update count to process ages
        //
        int updateCount = ParseUpdateCount(result);
        // A leading numeric argument means this was an update, and no reader is created.
        if (updateCount != -1) {
            prevUpdateCount = updateCount;
            return false;
        }
        //
        //  fastexec results should be selects and have non-null results
        //
        if (connection.Settings.EnableFastExec) {
            //
            //  Setup local vars to hold computed from rows
            //
            Object[][] rows = result.getRows();
            if (rows == null) {
                rows = new Object[0][];
            }

            bool inLastPart = false;
            int metadataRowCount = 0;
            int warningsCount = 0;
            //
            //   Iterate the arguments, such as "lastpart", searching for magic
            //
            foreach (String arg in result.getArgs())
                if (arg != null) {
                    if (arg.Equals("lastpart")) {
                        inLastPart = true;
                    }
                    else if (arg.StartsWith("metadata")) {
                        metadataRowCount =
                            int.Parse(arg.Substring("metadata=".Length));
                    }
                    else if (arg.StartsWith("warnings=")) {
                        warningsCount =
                            int.Parse(arg.Substring("warnings=".Length));
                    }
                }
            //
            //  From returned result, compute metadata and results as "split" arrays
            //
            Object[][] metadataRows = new Object[metadataRowCount][];
            // Rows are laid out as metadata first, then data, then warnings. For example 10 rows
            // with metadata=2 and warnings=1 leave 7 data rows at indexes 2 to 8.
            Object[][] resultRows = new Object[rows.Length - metadataRowCount - warningsCount][];
            Array.Copy(rows, 0, metadataRows, 0, metadataRowCount);
            Array.Copy(rows, metadataRowCount, resultRows, 0, resultRows.Length);

            SQLWarning sqlWarning=null;
            // Every warning is linked to the first one; setNextWarning appends at the tail, so
            // they keep their original order.
            if(warningsCount>0)
            for(int i=metadataRowCount+resultRows.Length;i<rows.Length;i++)
            {
                SQLWarning tmpSqlWarning = new SQLWarning((string)rows[i][0]);
                if(sqlWarning==null)
                {
                    sqlWarning=tmpSqlWarning;
                }else{
                    sqlWarning.setNextWarning(tmpSqlWarning); 
                }
            }
            //
            //  Setup prevResultSet
            //
            if (!connection.GetChannel().getEncoder().isEnableFlood()) {
                prevResultSet = new CompositeDataReader(
                    connection,
                    command,
                    Behavior,
                    this,
                    channel,
                    queryTimeout,
                    resultRows,
                    inLastPart,
                    result.getRequestId(),
                    metadataRows,
                    sqlWarning);
            }
            else {
                prevResultSet = new CompositeDataReader(
                    connection,
                    command,
                    Behavior,
                    this,
                    channel,
                    queryTimeout,
                    resultRows,
                    inLastPart,
                    result.getRequestId(),
                    metadataRows,
                    sqlWarning,
                    result);
            }
        }
        else {
            SQLWarning sqlWarning = null;
            int warningsCount = 0;
            //
            //   Iterate the arguments, such as "lastpart", searching for magic
            //
            String[] args = result.getArgs();
            if (args != null) {
                for (int i = 0; i < args.Length; i++) {
                    String arg = args[i];
                    if (arg != null)
                        if (arg.StartsWith("warnings=")) {
                            warningsCount =
                                int.Parse(arg.Substring("warnings=".Length));
                        }
                }
                SQLWarning tmpSqlWarning=null;

                if(warningsCount!=0)
                {
                    // Warnings are read from the last row backwards, so the chain starts with the
                    // final row.
                    for(int i=0;i<warningsCount;i++)
                    {
                        SQLWarning tmpSqlWarning1 = new SQLWarning((string)result.getRows()[result.getRows().Length-1-i][0]);
                        if(sqlWarning==null)
                        {
                            sqlWarning=tmpSqlWarning1;
                            tmpSqlWarning=tmpSqlWarning1;
                        }else{
                            tmpSqlWarning.setNextWarning(tmpSqlWarning1);
                            tmpSqlWarning=tmpSqlWarning1;
                        }
                    }
                    Object[][] result_Rows = result.getRows();
                    Object[][] resultRows = new Object[result_Rows.Length - warningsCount][];
                    Array.Copy(result_Rows, 0, resultRows, 0, resultRows.Length);
                    // Warning rows are cut off the end so that the reader only sees data rows.
                    result.setResponse(result.getResponseName(), result.getArgs(), result.getFields(), resultRows);

                }
                
            }
            prevResultSet = new CompositeDataReader(connection, command, Behavior, this, channel, queryTimeout, result);
        }
        return true;
    }

    //
    // Try to read the result as a count. If it parses correctly, return
    // the integer value. If parsing fails, log and rethrow.
    // Return -1 if it is not an update count.
    //
    private int ParseUpdateCount(Result result)
    {
        //
        // If fake success (per Nov 2002 protocol) then parse as count
        //
        if (!result.hasArgs()) {
            return -1;
        }

        var args = result.getArgs();
        for (int i = 0; i < args.Length; i++) {
            try {
                // Only the first argument that starts with a digit is taken as the count; any
                // later ones are ignored.
                if (Char.IsDigit(args[i].ToCharArray()[0])) {
                    return int.Parse(args[i]);
                }
            }
            catch (Exception e) {
                Exception e1 = new Exception(
                    msg(ADONetMessageKeysFields.UnparseUpdateCount, args[i].ToCharArray().ToString()), e);

                logger.error(e1);
                throw e1;
            }
        }

        return -1;
    }

    // Get value invoking procedure output specified in parameter
    protected object GetObjectFromMap(object key)
    {
        if (!IsCall()) {
            throw new UnexpectedException(msg(ADONetMessageKeysFields.ProcedureNotYetInvoked, GetSql()));
        }

        if (!outputValues.ContainsKey(key)) {
            throw new SQLException(
                msg(
                    (key is int)
                        ? ADONetMessageKeysFields.InvalidOutParameterIndex
                        : ADONetMessageKeysFields.InvalidOutParameterName,
                    key.ToString()));
        }

        object retObj = outputValues[key];
        // A cursor output is replaced by its reader, which is opened on first use and cached under
        // the matching cursor index.
        if (retObj is CursorId) {
            CursorId tmpCursorId = (CursorId)retObj;
            retObj = null;
            for (int i = 0; i < cursorIds.Length; i++) {
                //cursorIds[i] could be null in self modified store procedures.
                if (cursorIds[i] != null && cursorIds[i].getId().Equals(tmpCursorId.getId())) {
                    if (resultSets[i] == null) {
                        resultSets[i] = ResultSetFromCursorId(tmpCursorId);
                    }
                    retObj = resultSets[i];
                }
            }
        }
        return retObj;
    }

    protected CompositeDataReader ResultSetFromCursorId(CursorId id)
    {
        try {
            return new CompositeDataReader(
                connection,
                command,
                Behavior,
                this,
                GetConnectionImpl().GetChannel(),
                GetQueryTimeout(),
                id.getId(),
                null,
                false);
        }
        catch (ProtocolException e) {
            GetConnectionImpl().GetChannel().getLogger().error(e);
            throw new SQLException(e.Message);
        }
    }

    //==============================================================
    // Access the query result (null if no queries yet or last op an update)
    //
    internal CompositeDataReader GetResultSet()
    {
        if (logger.IsInfoEnabled)
            logger.info("Statement.getResultSet()");

        CompositeDataReader resultSet;
        if (!IsCall()) {
            resultSet = prevResultSet;
        }
        else if (resultSetIndex >= cursorIds.Length) {
            resultSet = null;
        }
        else if (resultSets[resultSetIndex] != null) {
            resultSet = resultSets[resultSetIndex];
        }
        else {
            resultSet = ResultSetFromCursorId(cursorIds[resultSetIndex]);
            resultSets[resultSetIndex] = resultSet;
            SetPrevResultSet(resultSet);
        }

        if (logger.IsInfoEnabled) {
            logger.info("  resultSetIndex=" + resultSetIndex.ToString() + ", resultSet=" + resultSet);
        }
        return resultSet;
    }

    internal void SetResultSet(CompositeDataReader reader)
    {
        if (resultSets != null && resultSetIndex < cursorIds.Length) {
            resultSets[resultSetIndex] = reader;
        }
    }

    //==============================================================
    // Access the results as an update count (-1 if there was a query)
    //
    internal int GetUpdateCount()
    {
        if (logger.IsInfoEnabled) {
            logger.info("Statement.getUpdateCount()");
            logger.info("  updateCount=" + prevUpdateCount.ToString());
        }
        return prevUpdateCount;
    }

    //==============================================================
    // Advance to the next result; false = next result is not an update count
    //
    internal bool GetMoreResults()
    {
        //
        // If procedure executed not as call, simple close current resultset
        // and set update count to -1.
        //
        if (!IsCall()) {
            CloseAllResultSets();
            return false;
        }

        //
        // Procedure has no result if resultSets is null
        //
        if (resultSets == null || resultSets.Length == 0) {
            SetPrevUpdateCount(-1);
            return false;
        }

        // close current result set before return;
        if (resultSetIndex == resultSets.Length) {
            resultSetIndex--;
        }
        // All readers up to and including the current one are closed before moving forward, and
        // any close failure is only logged.
        for (int i = 0; i <= resultSetIndex; i++) {
            if (resultSets[i] != null) {
                try {
                    resultSets[i].Close();
                }
                catch (SQLException e) {
                    GetConnectionImpl().GetChannel().getLogger().debug(e);
                }
                resultSets[i] = null;
            }
        }

        // increase result set index so that to get next result set or none in getResultSet()
        resultSetIndex++;

        // if next result set is none, set updateCount to -1.
        if (resultSetIndex == resultSets.Length) {
            SetPrevUpdateCount(-1);
        }

        // if result set index is not out of range of result set array upper bound, return true.
        return resultSetIndex < resultSets.Length;
    }

    /// <summary>
    /// Rewrites "_##copy##" to "_#copy#" and removes "_#copy#". A match at position 0 is not
    /// replaced, because the test is for an index greater than 0.
    /// </summary>
    private string updateCopyTableName(string sql)
    {
        if (sql != null) {
            if (sql.IndexOf("_##copy##") > 0) {
                return sql.Replace("_##copy##", "_#copy#");
            }

            if (sql.IndexOf("_#copy#") > 0) {
                // go back to do the same as below. Invalid to have a dbname ending with #.
                return sql.Replace("_#copy#", "");
            }
        }
        return sql;
    }
}
