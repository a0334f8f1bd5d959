using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// What a query asks of the server: its query string, or the table it reads, and whether it
    /// returns a snapshot only or keeps the result up to date.
    /// </summary>
    public class QueryConfig
    {
        /// <summary>
        /// The kinds of query.
        /// </summary>
        public enum QueryTypes
        {
            /// <summary>The rows as they are now; the query ends after the snapshot.</summary>
            SNAPSHOT,
            /// <summary>The rows as they are now, then every change to them.</summary>
            SNAPSHOT_AND_CONTINUOUS,
            /// <summary>A live query: the same as <see cref="SNAPSHOT_AND_CONTINUOUS"/>.</summary>
            LIVEVIEW = SNAPSHOT_AND_CONTINUOUS
        }

        /// <summary>
        /// The query string as set explicitly; null when the query is made from the table alone.
        /// </summary>
        internal string queryString;

        /// <summary>
        /// A snapshot query with no table and no query string.
        /// </summary>
        public QueryConfig()
        {
        }

        /// <summary>
        /// The configuration the server holds, for example in an alert rule.
        /// </summary>
        internal QueryConfig(query q)
        {
            Table = q.table;
            queryString = q.querystring;
            QueryType = q.querytype == querytype.SNAPSHOT ? QueryTypes.SNAPSHOT : QueryTypes.SNAPSHOT_AND_CONTINUOUS;
        }

        /// <summary>
        /// The table the query reads.
        /// </summary>
        public string Table { get; set; }

        /// <summary>
        /// Snapshot only, or snapshot and continuous.
        /// </summary>
        public QueryTypes QueryType { get; set; }

        /// <summary>
        /// The query sent to the server: the string set explicitly, else a select of every field
        /// of <see cref="Table"/>; null when neither is given.
        /// </summary>
        public string QueryString
        {
            get
            {
                if (queryString != null)
                {
                    return queryString;
                }
                return Table == null ? null : "SELECT * FROM " + Table;
            }
            set
            {
                queryString = value;
            }
        }

        /// <summary>
        /// The server's form of this configuration. Only an explicitly set query string is sent,
        /// so a configuration made from the table alone stays so on the server.
        /// </summary>
        internal query ToHTTPQueryConfig(ILiveViewConnection conn)
        {
            query q = new query();
            q.table = Table;
            q.querystring = queryString;
            q.querytype = QueryType == QueryTypes.SNAPSHOT ? querytype.SNAPSHOT : querytype.SNAPSHOT_AND_CONTINUOUS;
            return q;
        }
    }
}
