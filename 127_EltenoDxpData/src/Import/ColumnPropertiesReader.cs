/*
 * A row reader that exposes column definitions and result properties but never any rows.
 * MoveNextCore always reports no row and ResetCore has nothing to rewind, so consumers get only
 * the schema.
 */
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Provides a data row reader that can be used to read column properties.
    /// </summary>
    [DoNotUseOutsideAssembly]
    class ColumnPropertiesReader : DataRowReader
    {
        private readonly System.Collections.Generic.List<DataRowReaderColumn> columns;
        private readonly ResultProperties resultProperties;

        /// <summary>
        /// columnOrigins is indexed in step with columns, so it needs at least as many entries.
        /// Each column gets its own mutable cursor of its data type, and the result properties are
        /// kept as given.
        /// </summary>
        public ColumnPropertiesReader(System.Collections.Generic.IList<DataColumnProperties> columns, ResultProperties resultProperties, ImmutableList<ColumnOrigin> columnOrigins)
        {
            this.columns = new System.Collections.Generic.List<DataRowReaderColumn>();
            for (int i = 0; i < columns.Count; ++i)
            {
                var columnProperties = columns[i];
                var columnOrigin = columnOrigins[i];                
                DataRowReaderColumn col = new DataRowReaderColumn(columnProperties.Name, columnProperties.DataType, columnProperties, DataValueCursor.CreateMutableCursor(columnProperties.DataType), columnOrigin);
                this.columns.Add(col);
            }
            this.resultProperties = resultProperties;
        }

        protected override System.Collections.Generic.IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return columns;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return resultProperties;
        }

        protected override bool MoveNextCore()
        {
            return false;
        }

        protected override void ResetCore()
        {
        }
    }
}
