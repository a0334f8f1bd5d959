using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Represents a restructuring of a table containing value columns and pivot columns to a table with only one value column and one pivot column.
    /// </summary>
    [DataAccessApi]
    public class SqlUnpivotExpression : SqlTableReference
    {
        #region Constructors
        internal SqlUnpivotExpression(SqlTableReference inputTable, SqlColumnName valueColumn, SqlColumnName pivotColumn, IList<SqlColumnReference> narrowedColumns, string alias)
        {
            // Everything except the alias must be non-null, because the comparison dereferences
            // these members without checks.
            Robustness.ValidateArgumentNotNull(nameof(inputTable), inputTable);
            Robustness.ValidateArgumentNotNull(nameof(valueColumn), valueColumn);
            Robustness.ValidateArgumentNotNull(nameof(pivotColumn), pivotColumn);
            Robustness.ValidateArgumentNotNull(nameof(narrowedColumns), narrowedColumns);

            this.InputTable = inputTable;
            this.ValueColumn = valueColumn;
            this.PivotColumn = pivotColumn;
            this.NarrowedColumns = narrowedColumns;
            // A null alias is normalised to empty, so the ordinal alias comparison at the end
            // never sees null.
            this.Alias = alias ?? string.Empty;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the table that serves as input to this expression
        /// </summary>
        public SqlTableReference InputTable { get; }

        /// <summary>
        /// Gets the column that will receive the values from the narrowed columns
        /// </summary>
        public SqlColumnName ValueColumn { get; }

        /// <summary>
        /// Gets the column that will receive the column names from the narrowed columns
        /// </summary>
        public SqlColumnName PivotColumn { get; }

        /// <summary>
        /// Gets the set of columns that should be narrowed down into a single value column and a pivot column
        /// </summary>
        public IList<SqlColumnReference> NarrowedColumns { get; }

        /// <summary>
        /// Gets the alias given to this unpivot expression.
        /// </summary>
        public string Alias { get; }
        #endregion

        #region Visitor methods
        /// <inheritdoc />
        protected override void AcceptCore(SqlQueryVisitor visitor) => visitor.Visit(this);
        /// <inheritdoc />
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor) => visitor.Visit(this);
        #endregion

        #region Helper methods

        #region SerializationCompare helper methods
        /// <summary>
        ///  Compares content to another object
        /// </summary>
        /// <param name="right">Object to compare to</param>
        /// <returns>Serialization-order</returns>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int lexicalOrder = this.LexicalCompareTypeWith(right);
            return lexicalOrder != 0 ? lexicalOrder : this.StructuralCompareToImpl((SqlUnpivotExpression)right);
        }

        private int StructuralCompareToImpl(SqlUnpivotExpression right)
        {
            int inputTableCompare = this.InputTable.StructuralCompareTo(right.InputTable);
            if (inputTableCompare != 0)
            {
                return inputTableCompare;
            }

            int valueColumnCompare = this.ValueColumn.StructuralCompareTo(right.ValueColumn);
            if (valueColumnCompare != 0)
            {
                return valueColumnCompare;
            }

            int pivotColumnCompare = this.PivotColumn.StructuralCompareTo(right.PivotColumn);
            if (pivotColumnCompare != 0)
            {
                return pivotColumnCompare;
            }
            
            // Column counts are compared before contents, so a shorter list always sorts first
            // regardless of its entries; the difference may be larger than 1, for example 3
            // against 1 gives 2.
            int narrowedColumnsCompare = this.NarrowedColumns.Count - right.NarrowedColumns.Count;
            if (narrowedColumnsCompare != 0)
            {
                return narrowedColumnsCompare;
            }
            
            // Counts are equal at this point, so the second enumerator always has an element when
            // the first does and its MoveNext result can be ignored.
            var e1 = this.NarrowedColumns.GetEnumerator();
            var e2 = right.NarrowedColumns.GetEnumerator();
            while (e1.MoveNext())
            {
                e2.MoveNext();
                narrowedColumnsCompare = e1.Current.StructuralCompareTo(e2.Current);
                if (narrowedColumnsCompare != 0)
                {
                    return narrowedColumnsCompare;
                }
            }

            // The alias is the final tiebreaker, compared ordinally and case-sensitively.
            return string.CompareOrdinal(this.Alias, right.Alias);
        }
        #endregion
        #endregion
    }
}
