using Apache.Arrow.Memory;
using Apache.Arrow;
using Google.Cloud.BigQuery.Storage.V1;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    /// <summary>
    /// Converts data from BigQuery storage objects to SBDF values.
    /// </summary>
    public sealed class BigQueryStorageValueWriter : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BigQueryStorageValueWriter));
        private readonly SbdfTableWriter writer;
        private readonly IReadOnlyList<string> columnNames;

        /// <summary>
        /// Creates a new BigQuery storage value writer.
        /// </summary>
        /// <param name="resultWriter">The result writer where the metadata for the values will be written.</param>
        /// <param name="query">The query that was transformed into a BigQuery storage object.</param>
        /// <param name="columnNames">Optional list of column names. By default the columns are taken from the <paramref name="query"/>.</param>
        public BigQueryStorageValueWriter(QueryResultWriter resultWriter, SqlQuery query, IReadOnlyList<string> columnNames = null)
        {
            // The type list passed is always empty; the metadata decides the column order the
            // writer expects.
            var metadata = TypeInformation.GetSbdfTableMetadata(query, new List<Type>());
            if (columnNames == null)
            {
                // Custom names must be in the same order and count as metadata.Columns, because
                // values are added positionally.
                columnNames = metadata.Columns.Select(column => column.Name).ToList();
            }

            // This list is computed but never stored or read.
            var dataValueTypes = metadata.Columns.Select(column => DataValueTypeConverter.ToDataValueType(column.DataType)).ToList();

            this.columnNames = columnNames;
            writer = resultWriter.AcquireSbdfTableWriter(metadata);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            writer?.Dispose();
        }

        /// <summary>
        /// Writes the <paramref name="result"/> to the <see cref="QueryResultWriter"/> that was
        /// provided when this instance of the writer was instantiated.
        /// </summary>
        /// <param name="result">The results from channel.</param>
        /// <param name="diagnostics">The diagnostics object.</param>
        public DataAdapterMethodError WriteValues(IEnumerable<IDictionary<string, object>> result, NativeQueryExecutionDiagnostics diagnostics)
        {
            var stopwatch = Stopwatch.StartNew();
            void LogElapsedTime(bool success)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Writing values for query {0} and took {1} ms.", success ? "succeeded" : "produced an error", stopwatch.ElapsedMilliseconds);
                }
            }

            diagnostics.NumberOfColumns = columnNames.Count;
            diagnostics.RecordsReturned = 0;

            // Values are written row-major, one per column name in order, so every row must add
            // exactly columnNames.Count values to keep the table aligned.
            foreach (var row in result)
            {
                foreach (var columnName in columnNames)
                {
                    // Missing keys and nulls both become an invalid value, marking the cell as
                    // missing.
                    if (row.TryGetValue(columnName, out var value) && value != null)
                    {
                        writer.AddValue(value);
                    }
                    else
                    {
                        writer.AddValue(StdfValueType.Int.InvalidValue);
                    }
                }
                diagnostics.RecordsReturned++;
            }

            LogElapsedTime(true);
            // Null means success; this method never returns an error object.
            return null;
        }
    }
}
