namespace DraraNor.LiveView.API.Impl
{
    using System.Collections.Generic;
    using System.Diagnostics;

    using DraraNor.SB;
    using DraraNor.SB.Util;

    /// <summary>
    /// A query on one connection. Init starts it on the server under its query id; the connection
    /// then hands the events of that id from the query stream to its result. InitDescribeQuery
    /// only asks the server for the schema the query would have.
    /// </summary>
    internal class WebServiceQuery : IQuery
    {
        protected readonly LiveViewConnectionWebServiceImpl connection;
        protected readonly QueryConfig config;
        protected readonly short qid;

        /// <summary>
        /// Receives the query's events; null for a describe query.
        /// </summary>
        internal readonly QueryResult result;

        private volatile bool open = false;

        public WebServiceQuery(LiveViewConnectionWebServiceImpl conn, QueryConfig cfg, short queryID, QueryResult result)
        {
            this.connection = conn;
            this.config = cfg;
            this.qid = queryID;
            this.result = result;
            this.FieldComparators = new Dictionary<Schema.Field, TupleFieldComparator>();
        }

        /// <summary>
        /// Schema of the query's rows: from the server's answer, then from each snapshot or delete
        /// begun on the query stream.
        /// </summary>
        internal Schema Schema { get; set; }

        /// <summary>
        /// Comparators of the key fields the server names for the query's rows; empty when it
        /// names none.
        /// </summary>
        internal IDictionary<Schema.Field, TupleFieldComparator> FieldComparators { get; private set; }

        public QueryConfig Config
        {
            get { return config; }
        }

        public IList<Schema.Field> Fields
        {
            get { return Schema == null ? new List<Schema.Field>() : new List<Schema.Field>(Schema.Fields); }
        }

        public bool IsOpen
        {
            get { return open; }
        }

        /// <summary>
        /// Starts the query on the server. A snapshot query asks for the snapshot only; the others
        /// also for every later change.
        /// </summary>
        internal void Init()
        {
            connection.ValidateOpen();
            requestExecquery exec = new requestExecquery();
            exec.qid = qid;
            exec.qidSpecified = true;
            exec.Value = config.QueryString;
            exec.tablename = config.Table;
            bool snapshotOnly = config.QueryType == QueryConfig.QueryTypes.SNAPSHOT;
            exec.snapshotonly = snapshotOnly;
            exec.querytype = snapshotOnly ? querytype.SNAPSHOT : querytype.SNAPSHOT_AND_CONTINUOUS;
            request req = connection.MakeRequest(ItemChoiceType.execquery, exec);
            connection.traceSrc.TraceEvent(TraceEventType.Verbose, 0, "Executing query '{0}' on URI {1}",
                exec.Value, connection.ConnectionURI);
            response resp = connection.DoHTTPPost(req);
            responseExecquery execResp = CheckResponse<responseExecquery>(resp, ItemChoiceType2.execquery, "ExecuteQuery()");
            SetSchema(execResp.schema, execResp.schemaxml);
            open = true;
        }

        /// <summary>
        /// Asks the server for the schema of the query without running it.
        /// </summary>
        internal void InitDescribeQuery()
        {
            connection.ValidateOpen();
            requestDescribequery describe = new requestDescribequery();
            describe.Value = config.QueryString;
            describe.tablename = config.Table;
            request req = connection.MakeRequest(ItemChoiceType.describequery, describe);
            response resp = connection.DoHTTPPost(req);
            responseDescribequery describeResp = CheckResponse<responseDescribequery>(resp, ItemChoiceType2.describequery, "DescribeQuery()");
            SetSchema(describeResp.schema, describeResp.schemaxml);
        }

        private void SetSchema(schematypeField[] fields, schemaxmltype schemaxml)
        {
            Schema = Util.XlateSchema(null, fields, schemaxml, false);
            List<Schema.Field> keyFields = new List<Schema.Field>();
            if (Schema != null && schemaxml != null)
            {
                foreach (string k in schemaxml.keyFields)
                {
                    keyFields.Add(Schema.GetField(k));
                }
            }
            FieldComparators = TupleFieldComparatorRegistry.createComparators(keyFields);
        }

        /// <summary>
        /// The answer's item when it is of the kind expected; a server error becomes the
        /// exception of its code.
        /// </summary>
        private static T CheckResponse<T>(response resp, ItemChoiceType2 expected, string caller) where T : class
        {
            if (resp.ItemElementName == ItemChoiceType2.error)
            {
                errortype error = (errortype)resp.Item;
                throw LiveViewException.MakeExceptionFromCode(error.code,
                    string.Format(Strings.LVEFromServer, error.code, error.detail));
            }
            T item = resp.Item as T;
            if (resp.ItemElementName != expected || item == null)
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType, caller, expected,
                        resp.ItemElementName.ToString(), resp.FormatResponse()));
            }
            return item;
        }

        /// <summary>
        /// Stops the query: it no longer receives events, and the server is told to cancel it
        /// while the connection is open.
        /// </summary>
        public void Close()
        {
            if (!open)
            {
                return;
            }
            open = false;
            connection.RemoveQuery(qid);
            if (connection.IsConnected())
            {
                requestCancelquery cancel = new requestCancelquery();
                cancel.qid = qid;
                connection.DoHTTPPost(connection.MakeRequest(ItemChoiceType.cancelquery, cancel));
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
