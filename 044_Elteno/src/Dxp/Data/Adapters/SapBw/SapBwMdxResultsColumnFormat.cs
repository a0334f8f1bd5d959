using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using System;
using System.Data;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;
    /// <summary>
    /// This class has the responsibility of generating column values for a MDX statement result from SAP BW.
    /// The value produced is a formatted value based on settings.
    /// </summary>
    internal class SapBwMdxResultsColumnFormat : MdxResultsColumnFormat
    {
        private readonly string identifierColumnName;
        /// <summary>
        /// Set by PrepareMetadata; -1 when the identifier column is missing or no table was given.
        /// </summary>
        private int identifierColumnIndex;
        private ValueDisplayFormat valueDisplayFormat;
        
        /// <summary>
        /// Constructs a new SapBwMdxResultsColumnFormat.
        /// </summary>
        /// <param name="textColumnName">The column to use as text values</param>
        /// <param name="identifierColumnName">The column to use as key</param>
        public SapBwMdxResultsColumnFormat(string textColumnName, string identifierColumnName)
            : base(textColumnName)
        {
            this.identifierColumnName = identifierColumnName;
            // Defaults to text display until SetValueDisplayFormat replaces it.
            this.valueDisplayFormat = new StandardValueDisplayFormat(ValueDisplayOption.Text);
        }

        /// <summary>
        /// Sets the value display format to use for this column.
        /// </summary>
        /// <param name="valueDisplayFormat">The format</param>
        public void SetValueDisplayFormat(ValueDisplayFormat valueDisplayFormat)
        {
            this.valueDisplayFormat = valueDisplayFormat;
        }
        
        /// <summary>
        /// Prepares the column format as a column in the DataTable returned as the result from a query in SAP BW.
        /// It finds the index in the result where the result column ColumnName is found and can if necessary modify
        /// the content of the result based on ColumnName.
        /// </summary>
        /// <param name="dataTable">The DataTable represending the result from a query in SAP BW.</param>
        public override void PrepareMetadata(DataTable dataTable)
        {
            // The base call sets ColumnIndex first; the display format is then prepared against
            // the same table.
            base.PrepareMetadata(dataTable);
            identifierColumnIndex = dataTable?.Columns.IndexOf(identifierColumnName) ?? -1;
            valueDisplayFormat.PrepareMetadata(dataTable);
        }

        /// <summary>
        /// Gets the value for this column in the result from the query.
        /// This method should only be called after PrepareMetadata has been called.
        /// </summary>
        /// <param name="row">The row to produce the value from.</param>
        /// <returns>The value produced.</returns>
        public override object GetValue(DataRow row)
        {
            // Either column missing, or PrepareMetadata not run, makes a row unreadable, so this
            // throws rather than guess.
            if (ColumnIndex == -1 || identifierColumnIndex == -1)
            {
                throw ExceptionHelper.InvalidOperation("Indexes are not valid. PrepareMetadata was probably not called.");
            }

            // A null text cell is returned as DBNull unformatted; the identifier cell is not
            // checked here.
            if (row.ItemArray[ColumnIndex] is DBNull)
            {
                return row.ItemArray[ColumnIndex];
            }
            string textValue = row.ItemArray[ColumnIndex].ToString();
            string identifier = row.ItemArray[identifierColumnIndex].ToString();
            // When text and identifier come from the same column there is nothing to format, so
            // the raw key is returned.
            if(ColumnIndex != identifierColumnIndex)
            {
                return valueDisplayFormat.Format(textValue, identifier, row);
            }
            else
            {
                return identifier;
            }
        }
    }
}
