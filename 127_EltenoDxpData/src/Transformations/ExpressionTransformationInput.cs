using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;

using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    [DoNotUseOutsideAssembly]
    internal abstract class ExpressionTransformationInput
    {
        /// <summary>
        /// Forwards every member to the wrapped view result. The view itself serves as the
        /// column-selection input.
        /// </summary>
        class ViewInput : ExpressionTransformationInput
        {
            private readonly
                CxxViewResult view;

            public ViewInput(CxxViewResult view)
            {
                this.view = view;
            }

            public override Elteno.Dxp.Data.Transformations.IColumnSelectionInput ColumnSelectionInput
            {
                get { return this.view; }
            }

            public override string TableName
            {
                get { return this.view.View.ViewName; }
            }

            public override ImmutableList<string> ColumnNames
            {
                get { return this.view.View.ColumnNames; }
            }

            public override ResultProperties ResultProperties
            {
                get { return this.view.ResultProperties; }
            }

            public override ImmutableList<ImmutableDataColumnProperties> ColumnProperties
            {
                get { return this.view.View.Properties; }
            }

            public override ImmutableList<ColumnOrigin> ColumnOrigins
            {
                get { return this.view.View.ColumnOrigins; }
            }

            /// <summary>
            /// Re-yields the view's columns one by one so they are exposed as
            /// `IExpressionTransformationInputColumn`.
            /// </summary>
            public override IEnumerable<IExpressionTransformationInputColumn> GetColumns()
            {
                foreach(var col in this.view.Columns)
                    yield return col;
            }
        }

        /// <summary>
        /// Builds its column list from the query's result names paired with the supplied
        /// properties. It answers `IColumnSelectionInput` lookups itself against that list.
        /// </summary>
        class QueryExpressionInput : ExpressionTransformationInput, IColumnSelectionInput
        {
            private readonly
                QueryExpressionTypeChecked query;

            private readonly string
                tableName;

            private readonly ResultProperties
                resultProperties;

            private readonly ImmutableList<ImmutableDataColumnProperties>
                columnProperties;

            private readonly ImmutableList<PretendColumn>
                columns;

            /// <summary>
            /// Filled lazily by `DataRowReaderColumnCollection.TryGetColumn`, which receives it by
            /// `ref`. It stays null until the first lookup and is then reused.
            /// </summary>
            private Dictionary<DataColumnSignature, int>
                signatureToIndex;

            /// <summary>
            /// Built on the first `FindAll` call and kept for later searches.
            /// </summary>
            private List<SearchableColumnProperties> searchableColumnProperties;

            public QueryExpressionInput(QueryExpressionTypeChecked query, string tableName, ResultProperties resultProperties, ImmutableList<ImmutableDataColumnProperties> columnProperties)
            {
                this.query = query;
                this.tableName = tableName;
                this.resultProperties = resultProperties;
                this.columnProperties = columnProperties;

                // Copies the result names so that `cols[i]` can be indexed alongside
                // `columnProperties[i]`. Column i pairs the i-th result name with the i-th
                // supplied property set.
                var cols = new List<string>(query.ResultColumnNames);
                var columnBuilder = new ImmutableListBuilder<PretendColumn>(query.ResultColumnProperties.Count);
                for (int i = 0; i < columnProperties.Count; i++)
                    columnBuilder.Add(new PretendColumn(cols[i], columnProperties[i]));

                this.columns = columnBuilder.Build();

            }

            /// <summary>
            /// Yields signatures in the same order as `columns`, so an index found in the signature
            /// map is also a valid index into `columns` and `ColumnProperties`.
            /// </summary>
            IEnumerable<DataColumnSignature> SigsGenerator()
            {
                foreach (var col in this.columns)
                    yield return col.GetSignature();
            }

            public override string TableName
            {
                get { return this.tableName; }
            }

            public override ImmutableList<string> ColumnNames
            {
                // Builds a new immutable list from the query's names on every read.
                get { return new ImmutableList<string>(this.query.ResultColumnNames); }
            }

            public override ResultProperties ResultProperties
            {
                get { return this.resultProperties; }
            }

            public override ImmutableList<ImmutableDataColumnProperties> ColumnProperties
            {
                get { return this.columnProperties; }
            }

            public override ImmutableList<ColumnOrigin> ColumnOrigins
            {
                get { return this.query.ResultColumnOrigins; }
            }

            bool IColumnSelectionInput.TryGetColumn<T>(DataColumnSignature dcs, out T column)
            {
                int idx;
                if(DataRowReaderColumnCollection.TryGetColumn(dcs, DataColumnSignature.MatchBehavior.DataTypeMustMatch, ref this.signatureToIndex, this.SigsGenerator, out idx))
                {
                    column = (T)(object)this.columns[idx];
                    return true;
                }
                column = default(T);
                return false;
            }

            /// <summary>
            /// Unlike the typed lookup, this one uses the default match behaviour, so a column
            /// whose data type differs can still be found. The type and formatter then come from
            /// the supplied property list at the matched index.
            /// </summary>
            bool IColumnSelectionInput.TryGetColumnDataTypeAllowingDifferentTypes(DataColumnSignature dataColumnSignature, out DataType columnDataType, out Elteno.Dxp.Data.Formatters.IDataFormatter formatter)
            {
                int idx;
                if(!DataRowReaderColumnCollection.TryGetColumn(dataColumnSignature, DataColumnSignature.MatchBehavior.Default, ref this.signatureToIndex, this.SigsGenerator, out idx))
                {
                    // On a miss, both outputs are null and the result is false.
                    columnDataType = null;
                    formatter = null;
                    return false;
                }

                var properties = ColumnProperties[idx];
                columnDataType = properties.DataType;
                formatter = properties.Formatter;
                return true;
            }

            List<T> IColumnSelectionInput.FindAll<T>(string expression)
            {
                if(this.searchableColumnProperties == null)
                {
                    this.searchableColumnProperties = new List<SearchableColumnProperties>();
                    for(int i = 0; i < columns.Count; i++)
                    {
                        var col = columns[i];
                        this.searchableColumnProperties.Add(new SearchableColumnProperties(i, col.Name, col.DataType, col.Properties));
                    }
                }


                // Returns an empty list when nothing matches. Results follow the order given by
                // `SearchableCollection.FindAll`.
                var outp = new List<T>();
                foreach(var csp in SearchableCollection.FindAll(expression, searchableColumnProperties))
                {
                    outp.Add((T)(object)this.columns[csp.Index]);
                    
                }
                return outp;
            }

            public override IEnumerable<IExpressionTransformationInputColumn> GetColumns()
            {
                return columns;             
            }

            /// <summary>
            /// Column object with no data behind it. It carries a name, properties, a data type and
            /// a signature, so the query's result columns can be found and searched like reader
            /// columns.
            /// </summary>
            class PretendColumn : IExpressionTransformationInputColumn, INamable
            {
                private readonly DataColumnSignature signature;
                public PretendColumn(string name, IDataPropertiesAccessor properties)
                {
                    this.Name = name;
                    // Wraps the given properties in a new `DataColumnProperties` and then sets its
                    // name to the result column name. The signature is computed once from those
                    // adjusted properties and returned unchanged by `GetSignature`.
                    var col = new DataColumnProperties(new WrappedPropertyContainer(properties));
                    col.Name = name;
                    this.Properties = col;
                    this.DataType = col.DataType;
                    this.signature = new DataColumnSignature(col);
                }

                public string Name
                {
                    get;
                }
                public IDataColumnPropertiesAccessor Properties
                {
                    get;
                }
                public DataType DataType
                {
                    get;
                }


                public DataColumnSignature GetSignature()
                {
                    return signature;
                }
            }

            public override IColumnSelectionInput ColumnSelectionInput
            {
                get { return this; }
            }
        }

        /// <summary>
        /// Takes a snapshot of the reader's column names, properties and origins when it is
        /// constructed. Result properties and the columns themselves are still read live from the
        /// reader.
        /// </summary>
        class ReaderInput : ExpressionTransformationInput
        {
            private readonly
                DataRowReader reader;

            private readonly
                ImmutableList<ImmutableDataColumnProperties> columnProperties;

            private readonly
                ImmutableList<ColumnOrigin> columnOrigins;

            private readonly
                ImmutableList<string> columnNames;

            private readonly
                string tableName;


            public ReaderInput(DataRowReader reader, IDataPropertyRegistry propertyRegistry)
            {
                this.reader = reader;
                var columnNamesBuilder = new ImmutableListBuilder<string>(reader.Columns.Count);
                var columnOriginBuilder = new ImmutableListBuilder<ColumnOrigin>(reader.Columns.Count);
                var columnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>(reader.Columns.Count);
                foreach (var col in reader.Columns)
                {
                    columnNamesBuilder.Add(col.Name);
                    // Builds type-check properties for each column against a snapshot of the
                    // property registry.
                    columnPropertiesBuilder.Add(ImmutableDataColumnProperties.CreateForTypeCheck(col.Properties, propertyRegistry.CreateSnapshotSafe()));
                    columnOriginBuilder.Add(col.ColumnOrigin);
                }
                this.columnNames = columnNamesBuilder.Build();
                this.columnProperties = columnPropertiesBuilder.Build();
                this.columnOrigins = columnOriginBuilder.Build();
                // Appends a new GUID so that every `ReaderInput` gets a distinct table name, even
                // when several readers feed the same session.
                this.tableName = "__InputTable__" + Guid.NewGuid().ToString();
            }

            public override Elteno.Dxp.Data.Transformations.IColumnSelectionInput ColumnSelectionInput
            {
                // The reader itself acts as the column-selection input.
                get { return this.reader; }
            }

            public override string TableName
            {
                get { return this.tableName; }
            }

            public override ResultProperties ResultProperties
            {
                get { return this.reader.ResultProperties; }
            }

            public override ImmutableList<string> ColumnNames
            {
                get { return this.columnNames; }
            }

            public override ImmutableList<ImmutableDataColumnProperties> ColumnProperties
            {
                get { return this.columnProperties; }
            }

            public override ImmutableList<ColumnOrigin> ColumnOrigins
            {
                get { return this.columnOrigins; }
            }

            public override IEnumerable<IExpressionTransformationInputColumn> GetColumns()
            {
                foreach(var col in reader.Columns)
                    yield return col;
            }
        }

        public abstract ImmutableList<ImmutableDataColumnProperties> ColumnProperties { get;}
        public abstract ImmutableList<ColumnOrigin> ColumnOrigins { get; }
        public abstract string TableName { get; }
        public abstract ImmutableList<string> ColumnNames { get; }
        public abstract ResultProperties ResultProperties { get; }

        public abstract IEnumerable<IExpressionTransformationInputColumn> GetColumns();

        public abstract IColumnSelectionInput ColumnSelectionInput { get; }

        /// <summary>
        /// Input for a transformation that reads rows from a reader.
        /// </summary>
        public static ExpressionTransformationInput Create(DataRowReader reader, IDataPropertyRegistry propertyRegistry)
        {
            return new ReaderInput(reader, propertyRegistry);
        }

        /// <summary>
        /// Input for a transformation over an existing view result.
        /// </summary>
        public static ExpressionTransformationInput Create(CxxViewResult view)
        {
            return new ViewInput(view);
        }

        /// <summary>
        /// Input for a transformation whose source is another query. The caller supplies the table
        /// name, result properties and column properties.
        /// </summary>
        public static ExpressionTransformationInput Create(QueryExpressionTypeChecked query, string tableName, ResultProperties resultProperties, ImmutableList<ImmutableDataColumnProperties> columnProperties)
        {
            return new QueryExpressionInput(query, tableName, resultProperties, columnProperties);
        }
    }
}
