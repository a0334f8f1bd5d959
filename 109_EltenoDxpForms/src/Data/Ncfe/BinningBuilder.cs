using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Ncfe
{
    [DoNotUseOutsideAssembly]
    internal static class BinningBuilder
    {
        /// <summary>
        /// Builds up the binning help and shows the dialog
        /// </summary>
        /// <param name="activeTable">The table of the current document</param>
        /// <param name="allowTableChange">Indicates if this method is allowed to change the current datatable to another on to support the binning methods</param>
        public static void BuildBinning(DataTable activeTable, bool allowTableChange)
        {
            var binning = new Binning(activeTable, allowTableChange);
            // First look for a column that even intervals can bin, meaning a column that is not
            // String, Boolean or Binary. Otherwise fall back to substring binning on any column
            // that is not Boolean or Binary.
            void TryToFindSuitableColumn()
            {
                var dataFound = false;
                foreach (var column in binning.SourceTable.Columns.Names)
                {
                    binning.SourceColumnName = column;
                    if (binning.EvenIntervals.IsValidSourceColumnType)
                    {
                        dataFound = true;
                        binning.SelectedBinning = binning.EvenIntervals;
                        break;
                    }
                }

                if (!dataFound)
                {
                    // If there was no column where all methods were valid search for a column where
                    // one could be suitable, substring method is used in this case
                    foreach (var column in binning.SourceTable.Columns.Names)
                    {
                        if (binning.SourceTable.Columns[column].Properties.DataType != DataType.Boolean && binning.SourceTable.Columns[column].Properties.DataType != DataType.Binary)
                        {
                            dataFound = true;
                            binning.SourceColumnName = column;
                            break;
                        }
                    }

                    // Substring is selected even when no column qualified. The empty source name
                    // below is what signals failure.
                    binning.SelectedBinning = binning.Substring;
                }

                if (!dataFound)
                {
                    // This line clean the sourcecolum name and removes the binning that could have been setup in the search for a new table
                    // And we dont want a bin in a temp table
                    binning.SourceColumnName = string.Empty;
                }
            }

            // The defaults are set before the search. Setting the source column later never
            // touches these values.
            binning.EvenDistribution.NumberOfBins = 5;
            binning.EvenIntervals.NumberOfBins = 5;
            binning.StdDev.Limits.Add(0.5);
            binning.StdDev.Limits.Add(1.0);
            binning.StdDev.Limits.Add(2.0);
            binning.StdDev.Limits.Add(3.0);
            binning.StdDev.Limits.Add(6.0);
            binning.Substring.Positions = 3;
            binning.DestinationColumnName = Properties.Resources.CalculatedColumnName;

            TryToFindSuitableColumn();

            // If still no column where found, search for a data table in the project that contains a suitable column
            if (string.IsNullOrWhiteSpace(binning.SourceColumnName) && allowTableChange)
            {
                foreach (DataTable table in activeTable.Context.GetAncestor<DataManager>().Tables)
            {
                // Each candidate table replaces SourceTable, and the last table tried stays set if
                // none of them is suitable.
                binning.SourceTable = table;
                TryToFindSuitableColumn();
                if (!string.IsNullOrWhiteSpace(binning.SourceColumnName))
                {
                    break;
                }
            }
            }

            // There are no valid columns to bin on that exist in the data tables of the current project
            if (string.IsNullOrWhiteSpace(binning.SourceColumnName))
            {
                using var nodataColumnDlg =
                    new Framework.ErrorDialog(new ErrorDialogPromptModel(
                        Forms.Properties.Resources.BinningNoValidColumnsAvailableTitle,
                        allowTableChange ? Forms.Properties.Resources.BinningNoValidColumnsAvailableInAnyTable : Forms.Properties.Resources.BinningNoValidColumnsAvailable,
                    null));
                nodataColumnDlg.ShowDialog(MainForm.Current);
            }
            else
            {
                using var dlg = new BinningDialog(binning);
                dlg.ShowDialog(MainForm.Current);
            }
        }
    }
}
