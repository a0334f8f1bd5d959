using System.Collections.Generic;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Hub
{
    /// <summary>
    /// Contains a snapshot of all the metadata relevant for a query execution.
    /// </summary>
    internal sealed class Metadata
    {
        private readonly Dictionary<string, TableMetadata> tableMetadata;
        private readonly DocumentMetadata documentMetadata;
        private readonly IDataPropertyRegistry propertyRegistry;

        /// <summary>
        /// Creates a new instance of the Metadata class.
        /// </summary>
        /// <param name="propertyRegistry">An <see cref="IDataPropertyRegistry"/> with the document properties.</param>
        /// <param name="tableMetaData">Contains a <see cref="TableMetadata"/> instance for each  data table in the document referenced in the Hub query.</param>
        public Metadata(IDataPropertyRegistry propertyRegistry, IDictionary<string, TableMetadata> tableMetaData)
        {
            // The table map is copied, so later changes to the caller's dictionary do not reach
            // this snapshot. The TableMetadata values are shared.
            this.tableMetadata = new Dictionary<string, TableMetadata>(tableMetaData);
            this.documentMetadata = new DocumentMetadata(propertyRegistry);
            this.propertyRegistry = propertyRegistry;
        }

        /// <summary>
        /// Gets the table level metadata.
        /// </summary>
        /// <returns>Table metadata</returns>
        public IDictionary<string, TableMetadata> TableMetadata
        {
            get { return this.tableMetadata; }
        }

        /// <summary>
        /// Gets document level snapshot of metadata.
        /// </summary>
        /// <returns>Document metadata</returns>
        public DocumentMetadata DocumentMetadata
        {
            get { return this.documentMetadata; }
        }

        /// <summary>
        /// The property registry containing all document properties.
        /// </summary>
        public IDataPropertyRegistry PropertyRegistry
        {
            get { return this.propertyRegistry; }
        }

        /// <summary>
        /// In DALDATRO scalar subqueries should use the DataManagers or DataTableGraphVariables properties registry instead.
        /// </summary>
        /// <returns>A metadata containing the latest property values</returns>
        public Metadata CreateMetadataForScalarSubQuery()
        {
            foreach (var table in this.tableMetadata.Values)
            {
                var node = table.TryGetDocumentNode();
                if (node != null)
                {
                    var manager = node.Context.GetService<DataManager>();
                    var metadataBuilder = new MetadataBuilder(manager.Properties);
                    foreach (var pair in this.tableMetadata)
                    {
                        metadataBuilder.Add(pair.Key, pair.Value);
                    }

                    foreach (var t in manager.Tables)
                    {
                        // Runs after the snapshot entries are added, so how clashes are resolved
                        // depends on MetadataBuilder.
                        metadataBuilder.Add(t, true);
                    }

                    return metadataBuilder.Build();
                }
            }

            // When no table has a document node, this snapshot is returned unchanged.
            return this;
        }
    }
}
