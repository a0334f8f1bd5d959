using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// The ODataContext class store the infomation related to the whole OData service.
    /// OData is consist of multiple resources - equivelant to the tables in the data set.
    /// Hence this class also saves a dictionary to the store the context real to each table.
    /// </summary>
    internal class ODataContextContainer
    {
        /// <summary>
        /// Both collections start empty, so the first CreateContext call always sets FirstContext.
        /// </summary>
        public ODataContextContainer()
        {
            ContextMapping = new SortedDictionary<string, ODataQueryContext>();
            ODataQueryContextList = new List<ODataQueryContext>();
        }

        /// <summary>
        /// Contexts in creation order, while ContextMapping holds the same contexts sorted by table
        /// name.
        /// </summary>
        public List<ODataQueryContext> ODataQueryContextList
        {
            get; private set;
        }

        /// <summary>
        /// Gets or sets the <c>Func</c> that creates value writers for Xml.
        /// </summary>
        public Func<DataValueType, SbdfTableWriter, Action<string>> CreateValueWriterForXml
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the <c>Func</c> that creates value writers for JSon format.
        /// </summary>
        public Func<DataValueType, SbdfTableWriter, Action<object>> CreateValueWriterForJSon
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the first context. All contexts are related to this context
        /// </summary>
        public ODataQueryContext FirstContext
        {
            get; set;
        }

        /// <summary>
        /// Gets a mapping of the table name to the coresponding context associated with the table.
        /// </summary>
        public SortedDictionary<string, ODataQueryContext> ContextMapping
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the cancellation token.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the namespace manager for XmlDocument.
        /// </summary>
        public XmlNamespaceManager XmlNamespaceManager
        {
            get;
            set;
        }

        /// <summary>
        /// Create a context for each table and record the created context in ContextMapping against the table name
        /// </summary>
        /// <param name="tableName">The table name.</param>
        /// <returns>The <see cref="ODataQueryContext"/>.</returns>
        public ODataQueryContext CreateContext(string tableName)
        {
            ODataQueryContext context = new ODataQueryContext(this);
            context.TableName = tableName;
            // Only the first table created becomes FirstContext, the root from which metadata and
            // writers are built.
            if (!ContextMapping.Any())
            {
                this.FirstContext = context;
            }

            // A table name already present makes Add throw, so each table may be created only once
            // per container.
            ContextMapping.Add(tableName, context);
            ODataQueryContextList.Add(context);
            return context;
        }

        /// <summary>
        /// Create the common writer used by all the contexts, and convert all the types in context(s)
        /// into writer actions. Column definitions are also checked and converted into SBDF colunm definition
        /// when creating the writer
        /// </summary>
        /// <param name="resultWriter">The query's result writer.</param>
        /// <returns>The <see cref="SbdfTableWriter"/>.</returns>
        public SbdfTableWriter CreateSbdfTableWriter(QueryResultWriter resultWriter)
        {
            StdfTableMetadataBuilder builder = new StdfTableMetadataBuilder();
            // Metadata must be complete before the writer is acquired, since the column layout is
            // fixed by builder.Build().
            this.FirstContext.AddColumnToSbdfTableMetadata(builder);
            var sbdfwriter = resultWriter.AcquireSbdfTableWriter(builder.Build());
            // Value writers need the acquired writer, so this step must follow its creation.
            this.FirstContext.ConvertTypesToValueWriters(sbdfwriter);
            return sbdfwriter;
        }
    }
}
