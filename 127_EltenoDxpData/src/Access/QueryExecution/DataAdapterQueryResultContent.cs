/*
 * Wraps a table held in a Cxx session, along with its metadata, so it can be handed on as a view
 * result. RowCount runs a count query against the session the first time it is read. CreateCxxView
 * pairs each metadata column with the table column at the same position. It gives each column
 * default properties for its data type and the supplied origin, then copies the table-level
 * metadata entries into the result properties.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Access.QueryExecution
{
    internal sealed class DataAdapterQueryResultContent
    {
        internal DataAdapterQueryResultContent(CxxSession cxxSession, CxxTable cxxTable, StdfTableMetadata tableMetadata)
        {
            this.cxxSession = cxxSession;
            this.data = cxxTable;
            this.metadata = tableMetadata;
            // Wrapping the count in Lazy means the query runs only when RowCount is first read,
            // and at most once afterwards.
            this.rowCount = new Lazy<int>(ComputeRowCount);
        }

        /// <summary>
        /// The data of the result.
        /// </summary>
        public CxxTable Data { get { return this.data; } }

        /// <summary>
        /// The metadata of the result.
        /// </summary>
        public StdfTableMetadata Metadata { get { return this.metadata; } }

        /// <summary>
        /// Size of the result
        /// </summary>
        public int RowCount { get { return this.rowCount.Value; } }

        public CxxViewResult CreateCxxView(string name, Computations.GlobalMethodRegistry globalMethodRegistry, ColumnOrigin columnOrigin)
        {
            var columnNames = new ImmutableListBuilder<string>();
            var columnIds = new ImmutableListBuilder<CxxColumnId>();
            var columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
            // The counter pairs metadata columns with table columns by position, so the table's
            // column order must match the metadata's order; for example, the third metadata column
            // maps to Data[2].
            UInt64 i = 0;
            foreach (var column in this.Metadata.Columns)
            {
                columnNames.Add(column.Name);
                columnIds.Add(this.Data[i]);
                // Properties start from the defaults of the value type that UnmapValueType derives
                // from the column's data type.
                columnProperties.Add(new ImmutableDataColumnProperties(new WrappedPropertyContainer(SbdfDataRowReader.UnmapValueType(column.DataType).DefaultProperties)));
                columnOrigins.Add(columnOrigin);
                // Each loop iteration should add single column
                ++i;
            }
            // The view uses the table's own id as its source and reports no info or error codes.
            var result = new CxxCreateViewResult(name, this.Data.Id, columnNames.Build(), columnIds.Build(), columnProperties.Build(), columnOrigins.Build(), CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None);
            var resultProperties = new ResultProperties();
            foreach (var property in this.Metadata)
            {
                resultProperties.SetProperty(property.Name, property.Value);
            }
            return new CxxViewResult(result, resultProperties, this.cxxSession, globalMethodRegistry, false, null, null);
        }

        private CxxSession cxxSession;
        private StdfTableMetadata metadata;
        private CxxTable data;
        private Lazy<int> rowCount;

        private int ComputeRowCount()
        {
            var sql = SimplifiedQueryBuilder.RowCount(SimplifiedQueryBuilder.Select).From(this.data.Id).Query;
            // The count query yields a single row with a single column, whose value is cast to
            // int.
            return (int)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(this.cxxSession, new CxxSelectStatement(sql), null);
        }
    }
}
