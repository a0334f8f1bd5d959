using System;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.SearchCommands
{
    /// <summary>
    /// Represents a command that toggles marking of a datapoint.
    /// If the datapoint is not marked the datapoint is added to marking.
    /// If the datapoint is marked the datapoint is removed from marking.
    /// </summary>
    internal class MarkValueCommand : SearchableCommand
    {
        /// <summary>
        /// Data column handle
        /// </summary>
        private readonly DocumentNodeHandle<DataColumn> dataColumnHandle;

        /// <summary>
        /// The value to mark.
        /// </summary>
        private readonly object value;

        /// <summary>
        /// Command category.
        /// </summary>
        private readonly string category;

        /// <summary>
        /// The display name is formatted once, when the command is built, with the column's
        /// formatter.
        /// </summary>
        public MarkValueCommand(DataColumn dc, object value)
            : base(dc.Name + " - " + dc.Properties.Formatter.Format(value))
        {
            this.dataColumnHandle = new DocumentNodeHandle<DataColumn>(dc);
            this.value = value;
            this.category = SearchableCommandCategory.Values;
        }

        // Used when there are multiple data tables
        public MarkValueCommand(DataColumn dc, object value, string tableName)
            : base(dc.Name + " - " + dc.Properties.Formatter.Format(value))
        {
            this.dataColumnHandle = new DocumentNodeHandle<DataColumn>(dc);
            this.value = value;
            this.category = SearchableCommandCategory.Values + " - " + tableName;
        }

        /// <summary>
        /// Gets the name of the category of the command.
        /// </summary>
        public override string Category
        {
            get { return this.category; }
        }

        /// <summary>
        /// Invokes the command.
        /// </summary>
        /// <param name="serviceProvider">
        /// A service provider.
        /// </param>
        public override void Invoke(IServiceProvider serviceProvider)
        {
            DataColumn dc = this.dataColumnHandle.Node;
            if (dc == null)
            {
                return;
            }

            DataManager dataManager = dc.Context.GetService<DataManager>();
            DataMarkingSelection markingSelection = dataManager.Context.GetAncestor<Document>().ActiveMarkingSelectionReference ??
                dataManager.Markings.DefaultMarkingReference;

            DataTable dataTable = dc.Context.GetAncestor<DataTable>();

            // For a value not in the column, IsValid is false, so the else branch sets that
            // selection instead of toggling.
            Selection selectionToMark = Selection.CreateFromColumnValues(dc, new[] { this.value });

            Selection selectionMarked = markingSelection.GetSelection2(dataTable);

            // If the markings match up we will unmark the marking, otherwise we will mark
            // the new selection.
            if (selectionToMark.IsValid && selectionMarked.Contains(selectionToMark, dataTable))
            {
                markingSelection.SetSelection(selectionToMark, dataTable, DataSelectionOperation.Toggle);
            }
            else
            {
                markingSelection.SetSelection(selectionToMark, dataTable, DataSelectionOperation.Replace);
            }
        }
    }
}
