using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// Selection of columns. 
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ColumnSelection
    {
        private readonly List<DataColumn> categoricalColumns;
        private readonly DataTable dataTable;
        private readonly List<DataColumn> numericalColumns;
        private readonly List<DataColumn> timeColumns;
        private readonly List<DataColumn> textColumns;

        /// <summary>
        /// Constructs a <see cref="ColumnSelection" />.
        /// </summary>
        /// <param name="dataTable">The data table from where the columns originate.</param>
        /// <param name="numericalColumns">Numerical columns</param>
        /// <param name="categoricalColumns">Categorical caloumns</param>
        /// <param name="timeColumns">Time columns</param>
        /// <param name="textColumns">Text columns</param>
        public ColumnSelection(DataTable dataTable, List<DataColumn> numericalColumns, List<DataColumn> categoricalColumns, List<DataColumn> timeColumns, List<DataColumn> textColumns)
        {
            this.dataTable = dataTable;
            this.numericalColumns = numericalColumns;
            this.categoricalColumns = categoricalColumns;
            this.timeColumns = timeColumns;
            this.textColumns = textColumns;
        }

        /// <summary>
        /// Gets the categorical columns.
        /// </summary>
        public List<DataColumn> CategoricalColumns
        {
            get { return categoricalColumns; }
        }

        /// <summary>
        /// Gets the data table from where the columns originate.
        /// </summary>
        public DataTable DataTable
        {
            get { return dataTable; }
        }

        /// <summary>
        /// Gets the numerical columns.
        /// </summary>
        public List<DataColumn> NumericalColumns
        {
            get { return numericalColumns; }
        }

        /// <summary>
        /// Gets the text columns.
        /// </summary>
        public List<DataColumn> TextColumns
        {
            get { return textColumns; }
        }

        /// <summary>
        /// Gets the time columns.
        /// </summary>
        public List<DataColumn> TimeColumns
        {
            get { return this.timeColumns; }
        }

        /// <summary>
        /// Creates a column selection from a data table and a list of columns.
        /// </summary>
        /// <param name="dataTable">The data table</param>
        /// <param name="columns">List of columns</param>
        /// <returns>A <see cref="ColumnSelection" /> instance.</returns>
        public static ColumnSelection Create(DataTable dataTable, IEnumerable<DataColumn> columns)
        {
            var cate = new List<DataColumn>();
            var nume = new List<DataColumn>();
            var date = new List<DataColumn>();
            var tex = new List<DataColumn>();
            foreach (DataColumn c in columns)
            {
                // Order of the checks decides the kind: a column that fits several branches goes
                // to the first one that matches, and anything left over ends up categorical.
                ColumnCategory category = ColumnCategories.GetCategory(c);
                // A time span that is a measure or a time is plotted as a number; other time spans
                // fall through to the checks below.
                if (c.DataType == DataType.TimeSpan)
                {
                    if (category == ColumnCategory.Numbers || category == ColumnCategory.Time)
                    {
                        nume.Add(c);
                        continue;
                    }
                }
                if (c.DataType.IsNumeric)
                {
                    if (category == ColumnCategory.Numbers || category == ColumnCategory.Currency)
                    {
                        nume.Add(c);
                        continue;
                    }
                }
                // Numeric identifiers split by type: whole numbers are treated as categories and
                // others as numbers, for example an integer key column becomes categorical.
                if (c.DataType.IsNumeric && category == ColumnCategory.Identifiers)
                {
                    if (c.DataType.IsInteger)
                    {
                        cate.Add(c);
                    }
                    else
                    {
                        nume.Add(c);
                    }
                }
                else if ((c.DataType.IsTime || c.DataType.IsNumeric) && category == ColumnCategory.Time)
                {
                    date.Add(c);
                }
                else if (category == ColumnCategory.Text)
                {
                    tex.Add(c);
                }
                else if (category == ColumnCategory.Categories && !c.IsHierarchyColumn)
                {
                    cate.Add(c);
                }
                else
                {
                    cate.Add(c);
                }
            }

            // The constructor takes numerical before categorical, so the argument order differs
            // from the order of the lists above.
            return new ColumnSelection(dataTable, nume, cate, date, tex);
        }
    }
}
