/*
 * Wraps a data table with a single parsed plot expression so that it can be shown as a column
 * choice. The column subclass rebuilds that expression whenever an aggregation method or a bin
 * count is set. Setting either one replaces the expression and clears the other, so only one of
 * them shapes the expression at a time. Display text comes from the first axis expression's
 * display name, while the unadorned form of a column item is the raw column name. Equality and
 * hashing use only the column name, compared ordinally.
 */
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
    /// <summary>
    /// Represents an item from a data table.
    /// </summary>
    internal class DataTableItem
    {
        public DataTableItem(IDataTable dataTable, PlotExpressionParsed expression)
        {
            // Only single expressions are accepted because ToString reads AxisExpressions[0];
            // anything else throws before any field is set.
            if (!expression.IsSingle) throw ExceptionHelper.InvalidOperation("Expected single plot expression");
            this.dataTable = dataTable;
            this.expression = expression;
        }

        public PlotExpressionParsed Expression
        {
            get { return expression; }
            // The protected setter lets subclasses swap in a rebuilt expression, as the column
            // item does when aggregation or binning changes.
            protected set { expression = value; }
        }

        public IDataTable DataTable
        {
            get { return dataTable; }
        }

        public bool ShowDataTableName
        {
            get { return showDataTableName; }
            set { showDataTableName = value; }
        }

        /// <summary>
        /// When unadorned is true, the virtual ToStringUnadorned is used; otherwise the display
        /// name from ToString is returned.
        /// </summary>
        public string ToString(bool unadorned)
        {
            if (unadorned)
            {
                return ToStringUnadorned();
            }
            else
            {
                return ToString();
            }
        }

        public override string ToString()
        {
            // The display name is resolved against this item's own data table.
            return expression.AxisExpressions[0].GetDisplayName(DataTable);
        }

        protected virtual string ToStringUnadorned()
        {
            // Base items have no plainer form, so their unadorned text is the display name.
            return ToString();
        }

        private readonly IDataTable dataTable;
        private PlotExpressionParsed expression;
        private bool showDataTableName;
    }

    /// <summary>
    /// Represents a data column from a data table.
    /// </summary>
    internal class DataColumnDataTableItem : DataTableItem
    {
        /// <summary>
        /// Starts as a plain continuous column expression; the qualified name and alias are kept so
        /// that later Aggregation or Bins changes can rebuild the expression from them.
        /// </summary>
        public DataColumnDataTableItem(IDataTable table, IDataColumn column, QualifiedName qualifiedName, string alias = null)
            :base(table, PlotExpressionParsed.ColumnContinuous(qualifiedName, alias))
        {
            this.column = column;
            this.qualifiedName = qualifiedName;
            this.alias = alias;
        }

        public IDataColumn Column
        {
            get { return column; }
        }

        public QualifiedName QualifiedName
        {
            get { return qualifiedName; }
        }

        public string Aggregation
        {
            set 
            {
                this.aggregationName = value;

                // A null or empty name drops any method and restores the plain column expression.
                if (string.IsNullOrEmpty(this.aggregationName))
                {
                    Expression = PlotExpressionParsed.ColumnContinuous(qualifiedName, alias);
                }
                else
                {
                    Expression = PlotExpressionParsed.SingleColumnMethodContinuous(aggregationName, qualifiedName, alias);
                }
                // Setting an aggregation resets bins to -1; for example, Bins 10 followed by any
                // non-empty Aggregation leaves Bins reading -1.
                bins = -1;
            }
            get { return this.aggregationName; }
        }

        public int Bins { 
            get { return bins; }
            set 
            {
                this.bins = value;
                // Only positive counts bin the column; zero or negative counts, such as the -1
                // left by the Aggregation setter, restore the plain column expression.
                if (this.bins > 0)
                {
                    Expression = PlotExpressionParsed.BinnedColumnLevelContinuousWithMethod("BinByEvenIntervals", qualifiedName, bins, true, alias);
                }
                else
                {
                    Expression = PlotExpressionParsed.ColumnContinuous(qualifiedName, alias);
                }
                // Binning clears the aggregation to an empty string rather than null, so
                // Aggregation reads empty after any Bins assignment.
                aggregationName = string.Empty;
            }
        }

        public override bool Equals(object obj)
        {
            var dataColumnDataTableItem = obj as DataColumnDataTableItem;
            // Two items are equal when both are column items whose columns have the same name
            // under ordinal comparison; the table, aggregation and bins are ignored.
            return dataColumnDataTableItem != null && dataColumnDataTableItem.column.Properties.Name.EqualsOrdinal(column.Properties.Name);
        }

        public override int GetHashCode()
        {
            // Hashes the same ordinal name that Equals compares, so equal items produce equal
            // hashes.
            return column.Properties.Name.GetHashCodeOrdinal();
        }

        protected override string ToStringUnadorned()
        {
            // The unadorned text is the bare column name, without the display formatting the
            // expression adds.
            return column.Properties.Name;
        }

        private readonly string alias;
        private readonly IDataColumn column;
        private readonly QualifiedName qualifiedName;
        private string aggregationName;
        private int bins;
    }
}
