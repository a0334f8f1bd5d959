using System;
using System.Collections.Generic;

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
    /// Represents a command that toggles marking of rows containing nodes that
    /// have matching values
    /// </summary>
    internal class MarkMultipleValuesCommand : SearchableCommand
    {
        /// <summary>
        /// Command Category
        /// </summary>
        private readonly string category;

        /// <summary>
        /// Data column handles
        /// </summary>
        private readonly List<DocumentNodeHandle<DataColumn>> dataColumnHandles = new List<DocumentNodeHandle<DataColumn>>();

        /// <summary>
        /// Matching Nodes
        /// </summary>
        private readonly List<List<object>> matchingNodes = new List<List<object>>();

        /// <summary>
        /// Each column is held through a document handle, so a column removed from the document is
        /// seen as null at Invoke time.
        /// </summary>
        public MarkMultipleValuesCommand(DataColumn dc, List<object> nodes) : base(dc.Name + " - " + Resources.SearchMarkingAllMatchingValues)
        {
            this.dataColumnHandles.Add(new DocumentNodeHandle<DataColumn>(dc));
            this.matchingNodes.Add(nodes);
            this.category = SearchableCommandCategory.Values;
        }

        // Used when there are multiple datasources
        public MarkMultipleValuesCommand(DataColumn dc, List<object> nodes, string tableName) : base(dc.Name + " - " + Resources.SearchMarkingAllMatchingValues)
        {
            this.dataColumnHandles.Add(new DocumentNodeHandle<DataColumn>(dc));
            this.matchingNodes.Add(nodes);
            this.category = SearchableCommandCategory.Values + " - " + tableName;
        }

        /// <summary>
        /// columns and nodes are paired by position, and Invoke does nothing when their counts
        /// differ.
        /// </summary>
        public MarkMultipleValuesCommand(IEnumerable<DataColumn> columns, IEnumerable<List<object>> nodes) : base(Resources.SearchMarkingAllMatchingValues)
        {
            foreach (DataColumn dc in columns)
            {
                this.dataColumnHandles.Add(new DocumentNodeHandle<DataColumn>(dc));
            }

            this.matchingNodes.AddRange(nodes);
            this.category = SearchableCommandCategory.Values;
        }

        // Used when there are multiple datasources
        public MarkMultipleValuesCommand(IEnumerable<DataColumn> columns, IEnumerable<List<object>> nodes, string tableName) : base(Resources.SearchMarkingAllMatchingValues)
        {
            foreach (DataColumn dc in columns)
            {
                this.dataColumnHandles.Add(new DocumentNodeHandle<DataColumn>(dc));
            }

            this.matchingNodes.AddRange(nodes);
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
            // With unequal counts the pairing by index is not meaningful, so nothing is marked.
            if (this.matchingNodes.Count != this.dataColumnHandles.Count)
            {
                // We have a problem, temporary workaround to avoid a crash
                return;
            }

            int count = this.matchingNodes.Count;
            if (count < 1)
            {
                return;
            }

            // Selection to mark
            Selection selectionToMark = null;
            DataManager dataManager = null;
            DataMarkingSelection markingSelection = null;
            DataTable dataTable = null;
            for (int i = 0; i < count; i++)
            {
                DataColumn dc = this.dataColumnHandles[i].Node;
                List<object> nodesList = this.matchingNodes[i];
                if (dc == null)
                {
                    // If any column has gone from the document, the whole command does nothing,
                    // including columns already processed.
                    return;
                }

                // Manager, marking and table are taken from the first column only, so every column
                // is assumed to belong to that same table.
                if (dataManager == null)
                {
                    dataManager = dc.Context.GetService<DataManager>();
                    markingSelection = dataManager.Context.GetAncestor<Document>().ActiveMarkingSelectionReference ??
                                       dataManager.Markings.DefaultMarkingReference;
                    dataTable = dc.Context.GetAncestor<DataTable>();
                }

                // We will now ensure that we're not selecting an empty list,
                // sadly an empty list should correspond to nothing, not to everything
                if (nodesList.Count == 0)
                {
                    continue;
                }

                // Create selection
                Selection singleSelectionToMark = Selection.CreateFromColumnValues(dc, nodesList);

                // Mark rows where at least one of the matching nodes exist
                if (singleSelectionToMark.IsValid)
                {
                    if (selectionToMark == null)
                    {
                        selectionToMark = singleSelectionToMark;
                    }
                    else
                    {
                        // Selections from different columns are combined with Or, so a row
                        // matching any column's values is marked.
                        selectionToMark = selectionToMark.Or(singleSelectionToMark);
                    }
                }
            }

            if (markingSelection == null)
            {
                return;
            }

            if (selectionToMark == null)
            {
                return;
            }

            // If the markings match up we will unmark the marking, otherwise we will mark
            // the new selection.
            if (markingSelection.GetSelection2(dataTable).Contains(selectionToMark, dataTable))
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
