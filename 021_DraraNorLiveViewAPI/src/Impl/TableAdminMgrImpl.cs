/*
 * Sends table administration requests as XML over HTTP through a LiveViewConnectionWebServiceImpl:
 * starting or dropping tables, and creating tables either from a schema with indices or from an
 * aggregate query. Resource URLs are the connection URI plus fixed request paths and are rebuilt
 * whenever the connection raises UriUpdated. Every public CreateTable overload funnels into one
 * private method that fills a createtablerequest whose Item is either a schemaandindices or a
 * querybasedtable. Candidate field names can be checked against a reserved word set and two
 * forbidden prefixes.
 */
namespace DraraNor.LiveView.API.Impl 
{
    using System.Text;
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using SB = DraraNor.SB;


    /// <summary>
///   Internal use only.
/// </summary>
    public class TableAdminMgrImpl : ITableAdminManager
    {
        // Request types.
        static readonly string START_DROP_TABLES_REQUESTS = LiveViewConnectionWebServiceImpl.LV_CLIENT_ROOT + "start-drop-tables.xml";
        static readonly string CREATE_TABLE_REQUESTS = LiveViewConnectionWebServiceImpl.LV_CLIENT_ROOT + "create-table.xml";

        private readonly LiveViewConnectionWebServiceImpl connection;
        private string startDropTablesResource;
        private string createTableResource;
        /// <summary>
        /// Each serializer is built once per instance and reused for every request of its type.
        /// </summary>
        private System.Xml.Serialization.XmlSerializer startDropTablesRequestSerializer = new System.Xml.Serialization.XmlSerializer(typeof(startdroptablesrequest));

        private System.Xml.Serialization.XmlSerializer createTableRequestSerializer = new System.Xml.Serialization.XmlSerializer(typeof(createtablerequest));

        /// <summary>
        /// Filled once by the static constructor; lookups use the default string comparer, so they
        /// are case-sensitive.
        /// </summary>
        internal static readonly ISet<string> RESERVED_KEYWORDS;
        static readonly string[] RESERVED_KEYWORDS_ARRAY = new string[] {
            "key", "publisherid", "publishersn", "old", "command", "advance", "always", "and", "apply",
            "as", "asc", "between", "bsort", "by", "cacheable", "constant", "create", "declare", "default",
            "define", "delete", "desc", "duplicate", "else", "error", "every", "except", "extends", "false",
            "foreach", "from", "function", "gather", "group", "having", "heartbeat", "if", "implements",
            "import", "index", "input", "insert", "into", "join", "limit", "lock", "lockset", "materialized",
            "merge", "metronome", "not", "null", "offset", "on", "or", "order", "outer", "output", "parallel", 
            "parameters", "partition", "pattern", "predicate", "primary", "private", "public", "replace", "returning",
            "schema", "secondary", "select", "set", "size", "slack", "stream", "table", "then", "timeout", "true",
            "truncate", "tuples", "union", "unlock", "update", "using", "valid", "vjoin", "where", "window", "with",
            "within"
        };

        static TableAdminMgrImpl() {
            RESERVED_KEYWORDS = new HashSet<string>(RESERVED_KEYWORDS_ARRAY);
        }

        /// <summary>
        /// URLs are computed immediately and then kept in step with later URI changes through the
        /// connection's UriUpdated event.
        /// </summary>
        internal TableAdminMgrImpl(LiveViewConnectionWebServiceImpl conn) {
            this.connection = conn;
            UpdateUris(conn.ConnectionURI);
            conn.UriUpdated += delegate(object s, UriUpdatedArgs e) { UpdateUris(e.Uri); };
        }

        private void UpdateUris(string connectionURI) {
            startDropTablesResource = connectionURI + START_DROP_TABLES_REQUESTS;
            createTableResource = connectionURI + CREATE_TABLE_REQUESTS;
        }

        public void StartTables(params string[] tables) {
            StartOrDropTables(true, tables);
        }

        public void DropTables(params string[] tables) {
            StartOrDropTables(false, tables);
        }

        /// <summary>
        /// The table names are sent as given; start is true for StartTables and false for
        /// DropTables.
        /// </summary>
        void StartOrDropTables(bool start, params string[] tables) {
            startdroptablesrequest request = new startdroptablesrequest();
            request.isStart = start;
            request.tables = tables;
            connection.DoHTTPPost(startDropTablesRequestSerializer, 
                   connection.simpleresponseSerializer, 
                   request, 
                   startDropTablesResource);
        }

        /// <summary>
        /// Schema objects are sent in their human-readable string form.
        /// </summary>
        public void CreateTable(string tableName, string description, SB.Schema schema, IList<IList<string>> indices) {
            CreateTable(tableName, description, schema.ToHumanString(), indices);
        }

        /// <summary>
        /// All primary key fields form one index. Example: primary keys "id" and "ts" become the
        /// indices string "id,ts".
        /// </summary>
        public void CreateTable(string tableName, string description, SB.Schema schema, params string[] primaryKeyFields) {
            List<string> pk = primaryKeyFields.ToList();
            List<IList<string>> indices = new List<IList<string>>(1);
            indices.Add(pk);
            CreateTable(tableName, description, schema.ToHumanString(), indices);
        }

        public void CreateTable(string tableName, string description, string schema, params string[] primaryKeyFields) {
            List<string> pk = primaryKeyFields.ToList();
            List<IList<string>> indices = new List<IList<string>>(1);
            indices.Add(pk);
            CreateTable(tableName, description, schema, indices);
        }

        public void CreateTable(string tableName, string description, string schema, IList<IList<string>> indices) {
            schemaandindices sai = new schemaandindices();
            sai.tableschemastring = schema;
            sai.indices = MakeIndicesString(indices);
            CreateTable(tableName, description, sai, null);
        }
            
        /// <summary>
        /// Indices are optional here; when null, qbt.indices is left unset.
        /// </summary>
        public void CreateAggregateTable(string tableName, string descripton, QueryConfig aggregateQuery, IList<IList<string>> indices) {
            querybasedtable qbt = new querybasedtable();
            qbt.queryTargetTable = aggregateQuery.Table;
            qbt.query = aggregateQuery.QueryString;
            if (indices != null) qbt.indices = MakeIndicesString(indices);
            CreateTable(tableName, descripton, null, qbt);
        }

        /// <summary>
        /// The request carries the schema form when sai is non-null, otherwise the query form, so
        /// callers pass exactly one of them.
        /// </summary>
        private void CreateTable(string tableName, string description, schemaandindices sai, querybasedtable qbt) {
            createtablerequest request = new createtablerequest();
            request.tablename = tableName;
            request.description = description;
            
            if (sai != null)
                request.Item = sai;
            else
                request.Item = qbt;
            
            connection.DoHTTPPost(createTableRequestSerializer, 
                                  connection.simpleresponseSerializer, 
                                  request, 
                                  createTableResource);
        }

        /// <summary>
        /// Example: "CQSTotal" and "_tmp" are rejected by prefix and "key" is reserved, but "Key"
        /// passes because the set lookup is case-sensitive.
        /// </summary>
        public bool IsValidFieldName(string name) {
            return !name.StartsWith("CQS") && !name.StartsWith("_") && !RESERVED_KEYWORDS.Contains(name);
        }

        /// <summary>
        /// Fields within an index are joined with commas and indices with semicolons, with no
        /// leading separator. Example: [[a,b],[c]] gives "a,b;c", an empty list gives "", and an
        /// empty inner list leaves an empty segment, so [[],[c]] gives ";c".
        /// </summary>
        private string MakeIndicesString(IList<IList<string>> indices) {      
            System.Text.StringBuilder sb = new StringBuilder();
            string semic = "";
            foreach (IList<string> set in indices) {
                sb.Append(semic);
                semic = ";";
                string comma = "";
                foreach (string field in set) {
                    sb.Append(comma);
                    comma = ",";
                    sb.Append(field);
                }
            }  
            return sb.ToString();
        }
    }
}
