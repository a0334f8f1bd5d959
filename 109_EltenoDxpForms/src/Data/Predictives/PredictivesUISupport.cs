using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Predictives
{
    /// <summary>
    /// Builds the column lists that the predictive modeling dialogs offer for response, weights
    /// and predictor columns, in the order of the table's columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class PredictivesUISupport
    {
        /// <summary>
        /// Fills the combo box with the names given by <see cref="GetColumnDropListNames"/>.
        /// </summary>
        public static void PopulateColumnDropList(ComboBox comboBox, DataTable table, bool includeStringColumns, bool includeTimeColumns, bool includeNumericColumns, bool includeBooleanColumns)
        {
            comboBox.BeginUpdate();
            try
            {
                comboBox.Items.Clear();
                comboBox.Items.AddRange(GetColumnDropListNames(table, includeStringColumns, includeTimeColumns, includeNumericColumns, includeBooleanColumns));
            }
            finally
            {
                comboBox.EndUpdate();
            }
        }

        /// <summary>
        /// Gets the names of the table's columns whose data type is among the included kinds; a null
        /// table gives an empty list.
        /// </summary>
        public static string[] GetColumnDropListNames(DataTable table, bool includeStringColumns, bool includeTimeColumns, bool includeNumericColumns, bool includeBooleanColumns)
        {
            List<string> names = new List<string>();
            if (table == null)
            {
                return names.ToArray();
            }

            foreach (DataColumn column in table.Columns)
            {
                DataType dataType = column.DataType;
                if ((dataType.IsNumeric && includeNumericColumns) ||
                    (dataType.IsTime && includeTimeColumns) ||
                    (dataType == DataType.String && includeStringColumns) ||
                    (dataType == DataType.Boolean && includeBooleanColumns))
                {
                    names.Add(column.Name);
                }
            }

            return names.ToArray();
        }
    }
}
