/*
 * Represents a data-engine column as an immutable bundle of column id, table id, properties and
 * origin, and derives its name and data type from the properties on every read. Subclasses supply
 * the data itself: row values, distinct values, min/max, search and hashing. Create normalizes an
 * incoming property set and then lets the data type pick the matching generic subclass and reader
 * getter through a visitor. Renaming never mutates a column; WithNewName builds new properties and
 * hands them to the subclass's WithNewProperties. IsParentLevelOf builds a query from both
 * columns' expressions and runs it on the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    internal abstract class CxxDataColumn : IExpressionTransformationInputColumn, INamable, ISearchablePropertyContainer
    {
        public enum SearchMode
        {
            IncludeExactMatch,
            ExcludeExactMatch
        }

        /// <summary>
        /// Single source for Name, DataType, PropertyNames and the three interface views; since it
        /// is readonly and immutable, any change of properties means a new column object.
        /// </summary>
        private readonly ImmutableDataColumnProperties properties;
        private readonly CxxTableId tableId;
        private readonly CxxColumnId columnId;
        private readonly ColumnOrigin origin;

        public abstract InternalRowValues InternalRowValues { get;}

        public abstract DistinctValues DistinctValues { get; }

        public abstract ValueMap DistinctValueMap { get; }

        public abstract DataValueCollection RowValues { get; }

        internal abstract CxxSession CxxSession { get; }

        internal abstract GlobalMethodRegistry GlobalMethodRegistry { get; }

        internal abstract int RowCount { get; }

        internal abstract DataRowCursorBuilderContext CursorContext { get; }

        internal abstract string Expression { get; }

        public abstract IEnumerable<DataValue> GetRowValuesPublicAPI();
        public abstract IEnumerable<DataValue> GetRowValues(int startIndex, int endIndex);
        public abstract DataValue<double> GetNumericValue(int rowIndex);
        public abstract object FindPreviousValue(object value, SearchMode searchMode);
        public abstract object FindNextValue(object value, SearchMode searchMode);
        public abstract object GetFirstMatch(string expression);
        public abstract object GetLastMatch(string expression);
        public abstract object FindMinValuePublicAPI(IndexSet rowMask);
        public abstract object FindMaxValuePublicAPI(IndexSet rowMask);
        public abstract MinAndMax FindMaxAndMin(IndexSet rowMask);
        public abstract MinAndMax FindMaxAndMin();
        public abstract DataValue<double> FindMinNumericValue(IndexSet rowMask);
        public abstract DataValue<double> FindMaxNumericValue(IndexSet rowMask);
        public abstract Range FindNumericRange(IndexSet rowMask);
        public abstract IEnumerable FindDistinctValues(Selections.Selection rowMask, DataTable dataTable);

        /// <summary>
        /// Called by WithNewName with the rebuilt properties; each subclass decides how to produce
        /// the replacement column.
        /// </summary>
        internal abstract CxxDataColumn WithNewProperties(ImmutableDataColumnProperties newProperties);

        [DoNotUseOutsideAssemblyAttribute]
        internal abstract HashValue GetHashValue();

        [DoNotUseOutsideAssemblyAttribute]
        internal abstract HashValue GetHashValuePre50();

        protected CxxDataColumn(CxxColumnId columnId, CxxTableId tableId, ImmutableDataColumnProperties properties, ColumnOrigin origin)
        {
            this.columnId = columnId;
            this.tableId = tableId;
            this.properties = properties;
            this.origin = origin;
        }

        public IEnumerable<string> PropertyNames
        {
            get { return Properties.PropertyNames; }
        }

        public ImmutableDataColumnProperties Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Exposes the same properties object as the public Properties, typed through the accessor
        /// interface the transformation code expects.
        /// </summary>
        IDataColumnPropertiesAccessor IExpressionTransformationInputColumn.Properties
        {
            get { return properties;}
        }

        /// <summary>
        /// The signature is built from this column instance itself, so it reflects the current
        /// properties and ids.
        /// </summary>
        DataColumnSignature IExpressionTransformationInputColumn.GetSignature()
        {
            return new DataColumnSignature(this);
        }

        public DataType DataType
        {
            get { return properties.DataType; }
        }

        public string Name
        {
            get { return properties.Name; }
        }

        internal CxxColumnId Id
        {
            get { return columnId; }
        }

        internal CxxTableId TableId
        {
            get { return tableId; }
        }

        public ColumnOrigin ColumnOrigin
        {
            get { return origin; }
        }

        /// <summary>
        /// Builds the column from a raw property accessor: the data type is read first, the
        /// properties are copied into a builder, and the given columnName overrides any stored name
        /// before the type-specific column is chosen.
        /// </summary>
        public static CxxDataColumn Create(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertiesAccessor properties, CxxColumnId columnId, CxxTableId tableId, string columnName, ColumnOrigin columnOrigin)
        {
            // The stored "DataType" value is cast directly, so this property must hold a DataType
            // for the visitor dispatch further down to work.
            var dataType = (DataType) properties.GetProperty("DataType");
            var builder = new ImmutableDataColumnPropertiesBuilder(properties);
            builder.Name = columnName;
            // Defaults to Imported and is replaced only when "ColumnType" exists and is non-null;
            // for example, a property set where ColumnType is present but null still yields
            // Imported.
            var columnType = DataColumnType.Imported;
            if (properties.PropertyExists("ColumnType"))
            {
                var value = properties.GetProperty("ColumnType");
                if (value != null)
                {
                    columnType = (DataColumnType)value;
                }
            }

            builder.ColumnType = columnType;
            // Forced to true regardless of any IsValid value in the incoming properties.
            builder.SetProperty("IsValid", true);

            // Build runs only after every builder change above, so the created column sees the
            // final name, column type and IsValid flag.
            CxxDataColumn column = dataType.Accept(new CxxDataColumnCreator(session, globalMethodRegistry, builder.Build(), columnId, tableId, columnOrigin));
            return column;
        }

        /// <summary>
        /// Maps each data type to a CxxDataColumn&lt;T&gt; with a matching reader getter. Date,
        /// DateTime and Time all store DateTime and differ only in the getter; Currency maps to
        /// decimal and SingleReal to float.
        /// </summary>
        private sealed class CxxDataColumnCreator : IDataTypeVisitor<CxxDataColumn>
        {
            readonly CxxSession session;
            readonly GlobalMethodRegistry globalMethodRegistry;
            readonly ImmutableDataColumnProperties properties;
            readonly CxxColumnId columnId;
            readonly CxxTableId tableId;
            readonly ColumnOrigin columnOrigin;

            public CxxDataColumnCreator(CxxSession session, GlobalMethodRegistry globalMethodRegistry, ImmutableDataColumnProperties properties, CxxColumnId columnId, CxxTableId tableId, ColumnOrigin columnOrigin)
            {
                this.session = session;
                this.globalMethodRegistry = globalMethodRegistry;
                this.properties = properties;
                this.columnId = columnId;
                this.tableId = tableId;
                this.columnOrigin = columnOrigin;
            }

            /// <summary>
            /// Undefined is the one type with no column, so Create throws for properties whose
            /// DataType is undefined instead of returning null.
            /// </summary>
            public CxxDataColumn VisitUndefined()
            {
                throw ExceptionHelper.InvalidOperation("The data engine does not handle undefined columns.");
            }

            public CxxDataColumn VisitString()
            {
                return new CxxDataColumn<string>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.StringMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitInteger()
            {
                return new CxxDataColumn<int>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.IntMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitReal()
            {
                return new CxxDataColumn<double>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.DoubleMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitDate()
            {
                return new CxxDataColumn<DateTime>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.DateMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitDateTime()
            {
                return new CxxDataColumn<DateTime>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.DateTimeMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitTime()
            {
                return new CxxDataColumn<DateTime>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.TimeMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitCurrency()
            {
                return new CxxDataColumn<decimal>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.DecimalMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitBinary()
            {
                // Binary uses a getter from CxxReaderUtilities rather than CxxReader, unlike the
                // other types.
                return new CxxDataColumn<BinaryLargeObject>(session, globalMethodRegistry, properties, columnId, tableId, CxxReaderUtilities.BinaryMethodReaderGetter, columnOrigin);
            }

            public CxxDataColumn VisitBoolean()
            {
                return new CxxDataColumn<bool>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.BoolMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitLongInteger()
            {
                return new CxxDataColumn<long>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.LongMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitTimeSpan()
            {
                return new CxxDataColumn<TimeSpan>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.TimeSpanMethodGetter, columnOrigin);
            }

            public CxxDataColumn VisitSingleReal()
            {
                return new CxxDataColumn<float>(session, globalMethodRegistry, properties, columnId, tableId, CxxReader.FloatMethodGetter, columnOrigin);
            }
        }

        public bool IsParentLevelOf(CxxDataColumn child)
        {
            // Doubled braces are escapes and come out as literal "{Boolean}{}". For example,
            // expressions "[A]" and "[B]" on table "T" give "SELECT
            // [_InternalIsParentLevelOf]{Boolean}{}([A], [B]) FROM [T]", with this column as the
            // first argument and the child as the second.
            string query = Localization.FormatInvariant("SELECT [{0}]{{Boolean}}{{}}({1}, {2}) FROM [{3}]", "_InternalIsParentLevelOf", Expression,child.Expression , TableId.LowLevelRepresentation);
            // The single cell is unboxed to bool, so the query must return a boxed bool; a null or
            // any other type throws here.
            return (bool) CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(CxxSession, new CxxSelectStatement(query), null);
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal CxxDataColumn WithNewName(string name)
        {
            // The builder starts from a copy of the current properties, so only the name differs
            // and this column stays unchanged.
            var builder = new ImmutableDataColumnPropertiesBuilder(this.Properties);
            builder.Name = name;
            return WithNewProperties(builder.Build());
        }

        object ISearchablePropertyContainer.GetPropertyValue(string propertyName)
        {
            return this.Properties.GetProperty(propertyName);
        }

        bool ISearchablePropertyContainer.HasPropertyValue(string propertyName)
        {
            // A property that exists but holds null counts as absent. The && short-circuit skips
            // GetProperty for names that do not exist.
            return this.Properties.PropertyExists(propertyName) && this.Properties.GetProperty(propertyName) != null;
        }
    }
}
