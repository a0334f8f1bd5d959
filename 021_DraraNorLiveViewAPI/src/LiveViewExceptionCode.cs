namespace DraraNor.LiveView.API
{

    /// <summary>
    /// Server error codes associtate with <see cref="LiveViewException"/>.
    /// </summary>
    public enum LiveViewExceptionCode
    {
        /// <summary>
        /// An unhandled exception occurred when parsing the query.
        /// </summary>
        PARSING_ERROR = 1,

        /// <summary>
        /// Container name component expected in DraraNor URI
        /// </summary>
        SB_URI_NO_CONTAINER = 2,

        /// <summary>
        /// An underlying DraraNor exception occurred. See message field for more details.
        /// </summary>
        UNDERLYING_SB_EXCEPTION = 3,

        /// <summary>
        /// The operation has been aborted because the connection was closed.
        /// </summary>
        CONNECTION_CLOSED = 4,

        /// <summary>
        /// Query is incorrect.
        /// </summary>
        QUERY_SYNTAX = 5,

        /// <summary>
        /// The HTTP exchange with the server failed. Raised by this client, never sent by a server.
        /// </summary>
        NET_ERROR = -1,

        /// <summary>
        /// The query ended because its connection was closed: another name of <see cref="CONNECTION_CLOSED"/>.
        /// </summary>
        USER_CLOSED_QUERY = CONNECTION_CLOSED,

        /// <summary>
        /// Unexpected error on server side
        /// </summary>
        UNEXPECTED = 7,

        /// <summary>
        /// The query names a table the server does not know. The message gives its position.
        /// </summary>
        UNKNOWN_TABLE_AT = 8,
        /// <summary>
        /// The query names a field the table does not have. The message gives its position.
        /// </summary>
        UNKNOWN_FIELD_AT = 9,

        /// <summary>
        /// Session does not exist or is expired
        /// </summary>
        INVALID_SESSION = 11,

        /// <summary>
        /// Query does not exist or has already finished
        /// </summary>
        INVALID_QUERY_HANDLE = 12,

        /// <summary>
        /// Query unspecified.  Must be SNAPSHOT or CONTINUOUS
        /// </summary>
        QUERY_NOT_SPECIFIED = 15,

        /// <summary>
        /// Specified table does not exist
        /// </summary>
        UNKNOWN_TABLE = 18,

        /// <summary>
        /// Table already defined
        /// </summary>
        DUPLICATE_TABLE = 19,

        /// <summary>
        /// Access is denied
        /// </summary>
        NOT_AUTHORIZED = 20,

        /// <summary>
        /// The user may not do this (for example list the tables): another name of <see cref="NOT_AUTHORIZED"/>.
        /// </summary>
        ILLEGAL_MODE_ACCESS = NOT_AUTHORIZED,

        /// <summary>
        /// Server is not started
        /// </summary>
        SERVER_NOT_STARTED = 21,

        /// <summary>
        /// Server was stopped
        /// </summary>
        SERVER_WAS_STOPPED = 57,

        /// <summary>
        /// Session already connected to a binary port
        /// </summary>
        SESSION_ALREADY_HAS_BINARY_LISTENER = 24,

        /// <summary>
        /// Binary connection is closed
        /// </summary>
        REMOTE_CONNECTION_CLOSE = 25,

        /// <summary>
        /// Another name of <see cref="REMOTE_CONNECTION_CLOSE"/>.
        /// </summary>
        NET_REMOTE_CONNECTION_CLOSED = REMOTE_CONNECTION_CLOSE,

        /// <summary>
        /// Authentication, credentials are incorrect
        /// </summary>
        UNAUTHORIZED = 26,

        /// <summary>
        /// Invalid request. See the associated error message, if available
        /// </summary>
        INVALID_REQUEST = 27,

        /// <summary>
        /// Too many open sessions to the server
        /// </summary>
        MAX_SESSIONS_EXCEEDED = 28,

        /// <summary>
        /// Query contains an invalid predicate value in the WHERE clause
        /// </summary>
        POLLING_NOT_SUPPORTED_FOR_CLIENT = 29,

        /// <summary>
        /// Query identifier is invalid.  Query identifiers should be alphanumeric.
        /// </summary>
        NOT_A_VALID_QUERY_ID = 30,

        /// <summary>
        /// Binary streaming is not supported in your client
        /// </summary>
        BINARY_STREAMING_NOT_SUPPORTED_FOR_CLIENT = 31,

        /// <summary>
        /// Query failed to start because the client has reached the limit
        /// of the maximum concurrent queries on this session
        /// </summary>
        MAX_QUERIES_PER_SESSION_EXCEEDED = 32,

        /// <summary>
        /// Query runs out of memory and over the page file limit to store
        /// query results
        /// </summary>
        QUERY_RESULT_QUEUE_SIZE_EXCEEDED = 33,

        /// <summary>
        /// Another name of <see cref="QUERY_RESULT_QUEUE_SIZE_EXCEEDED"/>.
        /// </summary>
        EXCESSIVE_RESULT_QUEUE_SIZE = QUERY_RESULT_QUEUE_SIZE_EXCEEDED,

        /// <summary>
        /// Amount of updates is over the limit
        /// </summary>
        UPDATE_OVER_LIMIT = 34,

        /// <summary>
        /// Client and server protocol version is not supported on this connection
        /// </summary>
        PROTOCOL_VERSION_NOT_SUPPORTED = 35,

        /// <summary>
        /// The connection attempt was canceled before it completed.
        /// </summary>
        CONNECTION_CANCELED = 36,

        /// <summary>
        /// No connection could be made to any configured address.
        /// </summary>
        COULD_NOT_CONNECT = 37,

        /// <summary>
        /// Publishing or deleting was attempted on a table that does not accept writes.
        /// </summary>
        TABLE_IS_NOT_WRITEABLE = 38,

        /// <summary>
        /// A published tuple left a primary-key field null.
        /// </summary>
        PK_FIELD_CANNOT_BE_NULL = 39,

        /// <summary>
        /// An I/O error occurred on the transport.
        /// </summary>
        IO_EXCEPTION = 40,

        /// <summary>
        /// The connection URI could not be parsed or used.
        /// </summary>
        INVALID_CONNECT_URI = 41,

        /// <summary>
        /// An operation referred to a query that has already been closed.
        /// </summary>
        QUERY_WAS_CLOSED = 42,

        /// <summary>
        /// The server's limit on DraraNor connections was reached.
        /// </summary>
        MAX_SB_CONNECTIONS_EXCEEDED = 43,

        /// <summary>
        /// The server's connection to DraraNor was closed.
        /// </summary>
        SB_REMOTE_CONNECTION_CLOSED = 44,

        /// <summary>
        /// The saved query identifier does not refer to a saved query.
        /// </summary>
        INVALID_SAVED_QUERY_ID = 45,

        /// <summary>
        /// The publisher was used after it had been closed.
        /// </summary>
        PUBLISHER_CLOSED = 46,
        
        /// <summary>
        /// GROUP BY expression already used by some other field.
        /// </summary>
        /// <remarks>
        /// Added in release 9.0.
        /// </remarks>
        DUPLICATE_GROUP_BY_EXPR = 47,

        /// <summary>
        /// This field is non-aggregate but not in the group by clause.
        /// </summary>
        /// <remarks>
        /// Added in release 9.0.
        /// </remarks>
        NON_AGG_MUST_BE_IN_GROUP_BY = 48,

        /// <summary>
        /// This is already used elsewhere in the SQL statement.
        /// </summary>
        /// <remarks>
        /// Added in release 9.0.
        /// </remarks>
        DUPLICATION_SELECT_EXPR = 49,

        /// <summary>
        /// Aggregate queries must have GROUP BY field(s) to be valid.
        /// </summary>
        /// <remarks>
        /// Added in release 9.0.
        /// </remarks>
        AGG_QUERY_MUST_HAVE_GROUP_BY = 50,
        
        /// <summary>
        /// The table's capabilities do not allow this kind of query. See the table's Capabilities.
        /// </summary>
        TABLE_DOES_NOT_SUPPORT_QUERY = 51,

        /// <summary>
        /// The supplied tuples did not conform to the server's primitive definition. For example
        /// the supplied tuple was too short.
        /// </summary>
        PROTOCOL_SCHEMA_VIOLATION = 52,

        /// <summary>
        /// Server was given a null version number when it rquested one in the argument tuple.
        /// </summary>
        ALERT_VERSION_NULL = 53,

        /// <summary>
        /// The version number received did not match the internally cached version.
        /// </summary>
        ALERT_VERSION_MISMATCH = 54,

        /// <summary>
        /// The alert service reported an error. The message carries the details.
        /// </summary>
        ALERT_SERVICE_ERROR = 55,

        /// <summary>
        /// An alert rule failed validation.
        /// </summary>
        ALERT_VALIDATION_ERROR = 56,

        /// <summary>
        /// No connection in progress.
        /// </summary>
        NO_CONNECTION = 57,

        /// <summary>
        /// The expression supplied to the LiveView server has an error in transit.
        /// </summary>
        /// This is most likely due to an incompatibility or internal data problem.
        EXPRESSION_ERROR = 58,

        /// <summary>
        /// The snapshot exceeded the server's row limit.
        /// </summary>
        SNAPSHOT_OVER_LIMIT = 59, 

        /// <summary>
        /// Alerts are turned off on the server.
        /// </summary>
        ALERTS_DISABLED = 60,
        
        /// <summary>
        /// Could not get a connection to the JDBC data source. Check the DraraNor LiveView Server log messages for details.
        /// </summary>
        JDBC_DATA_SOURCE_ERROR = 61,

        /// <summary>
        /// The draranor-tables.xml file must define at least one JDBC data source.
        /// </summary>
        NO_DATASOURCES_DEFINED_IN_SBD_SBCONF = 62,

        /// <summary>
        /// The DraraNor table configuration is invalid.
        /// </summary>
        BAD_SBD_SBCONF = 63,

        /// <summary>
        /// Server could not execute the given query using the JDBC connection. Check the LiveView Server log messages for details.
        /// </summary>
        SQL_ERROR = 64,

        /// <summary>
        /// Query refers to a JDBC table that does not exist on the data source as defined in the LiveView Server configuration files.
        /// </summary>
        DATA_SOURCE_NOT_FOUND = 65,

        /// <summary>
        /// Server could not parse the supplied query as a SELECT-only SQL statement. Check the associated message string for 
        /// further details.
        /// </summary>
        SELECT_ONLY = 66,

        /// <summary>
        /// Only snapshot queries are supported against SQL tables. The CONTINUOUS and DELETE keywords are not supported.
        /// </summary>
        SQL_TABLE_SNAPSHOT_ONLY = 67,

        /// <summary>
        /// The query failed while it was running, not while it was being parsed.
        /// </summary>
        ERROR_PROCESSING_QUERY = 68,

        /// <summary>
        /// Server was unable to configure the JDBC connection to access the data tables. 
        /// This might be caused by the JDBC driver not being found, or the properties set in the 
        /// configuration files are invalid.  Check the LiveView Server log messages for details.
        /// </summary>
        JDBC_CONFIG_ERROR = 69,

        /// <summary>
        /// Workspace version has been modified on the server. Client is trying to save a workspace that 
        /// has changed since it was loaded.
        /// </summary>
        WORKSPACE_VERSION_MISMATCH = 70,

        /// <summary>
        /// Workspace not found on the server.
        /// </summary>
        WORKSPACE_NOT_FOUND = 71,

        /// <summary>
        /// The supplied query had an option that is not supported.
        /// </summary>
        QUERY_OPTION_NOT_SUPPORTED = 72,

        /// <summary>
        /// The supplied query is not supported by the server. Check the associated text for details.
        /// </summary>
        INVALID_QUERY = 73,

        /// <summary>
        /// Another name of <see cref="INVALID_QUERY"/>.
        /// </summary>
        QUERY_INVALID = INVALID_QUERY,

        /// <summary>
        /// The client subscription is already active. This is not an error.
        /// </summary>
        ALREADY_LISTENING = 74,

        /// <summary>
        /// A projection expression is not valid, likely due to a missing operand.
        /// </summary>
        INVALID_PROJECTION_EXPR = 75,

        /// <summary>
        /// An aggregate operator is required to have as its field name the "AS" field selection.
        /// </summary>
        /// <remarks>
        /// Added in release 9.0.
        /// </remarks>
        AGG_NOT_EXLICITY_NAMED = 76,

        /// <summary>
        /// The stream feeding an aggregate table reported an error.
        /// </summary>
        AGGREGATE_STREAM_ERROR = 77,

        /// <summary>
        /// SELECT * cannot be combined with grouping.
        /// </summary>
        SELECT_STAR_INVALID_WITH_GROUPS = 78,

        /// <summary>
        /// This query has failed to typecheck with the underlying SQL query engine. Check the associated text for details.
        /// </summary>
        SQL_TYPECHECK_ERROR = 79,

        /// <summary>
        /// An unexpected error has occurred processing the query. Check server logs for details.
        /// </summary>
        SQL_GENERAL_ERROR = 80,

        /// <summary>
        /// A SQL query contained an odd number of single quote characters, which is not valid SQL.
        /// </summary>
        UNMATCHED_QUOTE = 81,

        /// <summary>
        /// DELETE query result limit is reached. Deletion might be partial.
        /// </summary>
        DELETE_REACH_LIMIT = 82,

        /// <summary>
        /// Blocking Deletes are not supported by the LiveView Table
        /// </summary>
        BLOCKING_DELETE_QUERY_NOT_SUPORTED = 83,

        /// <summary>
        /// The DraraNor connection no longer exists. Connection may be closed or closing.
        /// </summary>
        SB_CONNECTION_NO_LONGER = 84,

        /// <summary>
        /// Like COULD_NOT_CONNECT, but the message carries the details.
        /// </summary>
        COULD_NOT_CONNECT_MSG = 85,

        /// <summary>
        /// A table provider definition lacks required parameters.
        /// </summary>
        TABLE_PROVIDER_MISSING_REQUIRED_PARAMETERS = 86,

        /// <summary>
        /// Table provider class was not found or is not a ITableProvider subclass.
        /// </summary>
        CLASS_NOT_FOUND_OR_NOT_TABLEPROVIDER = 87,

        /// <summary>
        /// Another table provider is already defined for this table name.
        /// </summary>
        TABLE_PROVIDER_ALREADY_EXISTS = 88,

        /// <summary>
        /// The remote server cannot host external tables.
        /// </summary>
        REMOTE_LIVEVIEW_SERVER_DOES_NOT_SUPPORT_EXTERNAL_HOSTING = 89,

        /// <summary>
        /// The table exists but is disabled.
        /// </summary>
        TABLE_IS_DISABLED = 90,
        
        /// <summary>
        /// The table is shutting down and takes no new work.
        /// </summary>
        TABLE_IS_SHUTTING_DOWN = 91,

        /// <summary>
        /// The table does not exist.
        /// </summary>
        TABLE_DOES_NOT_EXIST = 92,
        
        /// <summary>
        /// The server's TLS certificate was not trusted.
        /// </summary>
        UNTRUSTED_SSL_CERTIFICATE = 93,

        /// <summary>
        /// The remote server's DraraNor connection closed.
        /// </summary>
        REMOTE_LIVEVIEW_SBD_CONNECTION_CLOSED = 94,

        /// <summary>
        /// A problem occurred connecting to DraraNor.
        /// </summary>
        PROBLEM_CONNECTION_TO_SBD = 95,

        /// <summary>
        /// The table needs capabilities this client did not declare.
        /// </summary>
        TABLE_REQUIRES_UNSUPPORTED_CAPABILITIES = 96,

        /// <summary>
        /// WebSockets were used without supervision.
        /// </summary>
        USING_WEBSOCKETS_UNSUPERVISED = 97,

        /// <summary>
        /// The operation is not supported on a multi-connection.
        /// </summary>
        NOT_SUPPORTED_IN_MULTICONNECT = 98,

        /// <summary>
        /// The supplied schema does not match the table's schema.
        /// </summary>
        SCHEMA_DOES_NOT_MATCH = 99,

        /// <summary>
        /// A query that was moved to a new server failed there.
        /// </summary>
        QUERY_FAILS_ON_NEW_SERVER = 100,

        /// <summary>
        /// The query identifier is already in use on this session.
        /// </summary>
        QUERY_ID_ALREADY_USED = 101,

        /// <summary>
        /// The function requested is missing a required parameter.
        /// </summary>
        REQUIRED_PARAMETER_MISSING = 102,

        /// <summary>
        /// The streamname in the sendTuple request expectedResponse is not found.
        /// </summary>
        SENDTUPLE_RESPONSE_REQUIRES_KEY_FIELD = 103,

        /// <summary>
        /// sendTuple expected a response tuple and none arrived.
        /// </summary>
        SENDTUPLE_NO_RESPONSE = 104,

        /// <summary>
        /// The streamname in the sendTuple request expectedResponse might not exist, or not in the exclusive list.
        /// </summary>
        SENDTUPLE_STREAMNAME_OR_CONTAINER_NOT_FOUND = 105,

        /// <summary>
        /// Aggregate alerts must have an alert test expression.
        /// </summary>
        AGGREGATE_ALERT_REQUIRES_ALERT_TEST_EXPRESSION = 106,

        /// <summary>
        /// The alert test expression was absent.
        /// </summary>
        ALERT_TEST_EXPRESSION_WAS_NULL = 107,

        /// <summary>
        /// The alert test expression contained an erorr. Check log file.
        /// </summary>
        ALERT_TEST_EXPRESSION_ERROR = 108,

        /// <summary>
        /// A selected field with an alias is used.
        /// </summary>
        ALIAS_ALLOWED_IN_AGG_ONLY = 109,

        /// <summary>
        /// The requested table is not available on this primary connection, but is available by referring
        /// to the server for the table's STATUS.
        /// </summary>
        REDIRECT_TOO_DEEP = 110,

        /// <summary>
        /// The named session channel does not exist.
        /// </summary>
        SESSIONCHANNEL_DOES_NOT_EXIST = 111,

        /// <summary>
        /// A channel with this name already exists.
        /// </summary>
        CHANNEL_ALREADY_EXISTS= 112,

        /// <summary>
        /// Expressions are only accepted in aggregate queries.
        /// </summary>
        EXPRESSIONS_ALLOWED_IN_AGG_ONLY = 113,
        /// <summary>
        /// A file the server requires was not found.
        /// </summary>
        REQUIRED_FILE_NOT_FOUND = 114,
        /// <summary>
        /// The table does not accept publishing.
        /// </summary>
        PUBLISHING_NOT_SUPPORTED = 115,
        /// <summary>
        /// The cron alert's schedule is invalid.
        /// </summary>
        CRON_ALERT_INVALID_SCHEDULE = 116,
        /// <summary>
        /// The cron alert could not be added.
        /// </summary>
        CRON_ALERT_ADD = 117,

        /// <summary>
        /// Aggregate functions cannot be combined with a calculated column.
        /// </summary>
        QF_AGGREGATE_FUNCTIONS_CANNOT_BE_COMBINED_WITH_CALCULATED_COLUMN = 119,
        /// <summary>
        /// GROUP BY is not allowed together with calculated columns.
        /// </summary>
        QF_GROUP_BY_NOT_ALLOWED_WITH_CALCULATED_COLUMNS = 120,
        /// <summary>
        /// Delta must be turned off to receive the changed-field bit mask.
        /// </summary>
        DELTA_SHOULD_BE_DISABLED_TO_GET_BIT_MASK_OF_CHANGED_FIELDS = 121,
        /// <summary>
        /// No engine is available to perform the calculation.
        /// </summary>
        ENGINE_NOT_AVAILABLE_FOR_CALCULATION = 122,
        DYNAMIC_TABLES_NOT_ALLOWED = 123,
        /// <summary>
        /// The query type cannot be used with this kind of listener.
        /// </summary>
        ILLEGAL_QUERYTYPE__QUERYLISTENER_COMBINATION = 125,
        /// <summary>
        /// An update arrived for a row that is not in the result.
        /// </summary>
        TUPLE_UPDATE_FOR_A_MISSING_RESULT = 126,
        /// <summary>
        /// A session cannot kill itself.
        /// </summary>
        SESSION_TRYING_TO_KILL_SELF = 127,
        INVALID_PUBLISHER = 128,
        KILL_PUBLISHER_ADMINISTRATIVE_KILL_ = 129,
        KILL_QUERY_ADMINISTRATIVE_KILL = 130,
        TABLE_IS_ALREADY_LOADING = 131,
        TABLE_IS_ALREADY_RUNNING = 132,
        TABLE_MUST_BE_DROPPED = 133,
        LIVEVIEW_TABLE_CONFIGURATIONS_NOT_FOUND = 134,
        SCHEMA_PARSE_ERROR = 135,
        TABLE_REMOVE_BLOCKED = 136,
        DYNAMIC_TABLES_NOT_ALLOWED_2 = 137,
        TABLE_START_BLOCKED = 138,
        KILL_QUERY_SESSION_CLOSED_KILL = 139,
        KILL_QUERY_TABLE_DROPPED_KILL = 140,
        /// <summary>
        /// An alert query configuration cannot also carry a query string.
        /// </summary>
        ALERT_QUERY_CONFIG_WITH_QUERY_STRING_NOT_ALLOWED = 145
    }
}
