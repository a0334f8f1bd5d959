namespace Elteno.Dxp.Application.Portfolio.DocumentModel;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

/// <summary>
/// Holds the portfolio settings of a document, i.e. the column used for portfolio search
/// and the columns that have been chosen per data table.
/// </summary>
[Serializable]
[PersistenceVersion(2, 0)]
internal sealed class PortfolioDocumentSettings : CustomNode
{
    /// <summary>
    /// Provides the property names for this node type.
    /// </summary>
    public sealed class PropertyNames : CustomNode.PropertyNames
    {
        // The name of the property holding the active column
        private const string ActiveColumnPropertyName = "ActiveColumn";
        /// <summary>
        /// Represents the name of the <see cref="ActiveColumn"/> property.
        /// </summary>
        public static readonly PropertyName ActiveColumn =
            CreatePropertyName(ActiveColumnPropertyName);


        // The name of the collection holding ordered data columns
        private const string DataColumnsPropertyName = "DataColumns";
        /// <summary>
        /// Represents the name of the <see cref="DataColumns"/> property.
        /// </summary>
        public static readonly PropertyName DataColumns =
            CreatePropertyName(DataColumnsPropertyName);
    }

    /// <summary>
    /// View property, set from UpdateActiveColumn or when an old document is loaded.
    /// </summary>
    private readonly UndoableCrossReferenceViewProperty<DataColumn> activeColumn;
    /// <summary>
    /// Holds at most one chosen column per table; ChangeActiveColumn drops the earlier entry for
    /// the same table before adding.
    /// </summary>
    private readonly UndoableList<DataColumnReference> dataColumns;

    /// <summary>
     /// Initializes a new instance of the <see cref="PortfolioDocumentSettings"/> class.
     /// </summary>
    /// <param name="info">The serialization information.</param>
    /// <param name="context">The streaming context.</param>
    public PortfolioDocumentSettings(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Data columns exist in every persisted version, so they are read before the version
        // check.
        DeserializeProperty(info, context, PropertyNames.DataColumns, out this.dataColumns);
        var persistedVersion =
            GetPersistedVersion(info, context, typeof(PortfolioDocumentSettings));

        // Documents saved before major version 2 carry no active column; it starts as null and a
        // compatibility item asks ResolveCompatibility to work it out after loading.
        if (persistedVersion.MajorVersion < 2)
        {
            CreateProperty(PropertyNames.ActiveColumn, out this.activeColumn, (DataColumn)null);
            AddCompatibilityItem(context, "pre_cloud_2_3", true);
        }
        else
        {
            DeserializeProperty(info, context, PropertyNames.ActiveColumn, out this.activeColumn);
        }
    }

    /// <summary>
    /// Creates a new instance of the <see cref="PortfolioDocumentSettings"/> class.
    /// </summary>
    public PortfolioDocumentSettings()
    {
        CreateProperty<DataColumnReference>(PropertyNames.DataColumns, out this.dataColumns);
        CreateProperty(PropertyNames.ActiveColumn, out this.activeColumn, (DataColumn)null);
    }

    private DataColumn ActiveColumn
    {
        get { return this.activeColumn.Value; }
    }

    /// <summary>
    /// Returns whether the column's data type is acceptable for portfolio search.
    /// </summary>
    /// <param name="column">The column to evaluate.</param>
    /// <returns>True if the columns data type is acceptable; false otherwise.</returns>
    public static bool IsAcceptableDataType(IDataColumn column)
    {
        return IsAcceptableDataType(column.Properties.DataType);
    }

    /// <summary>
    /// Gets the currently active table.
    /// </summary>
    /// <param name="document">The document to evaluate.</param>
    /// <returns>The data table or null, if not found.</returns>
    public static DataTable GetActiveTable(Document document)
    {
        var dataManager = document.Data;
        // If there is only one table, return the default one
        DataTable table;
        // With a single table the default table is used even when no table is marked active.
        if (dataManager.Tables.Count == 1)
        {
            table = dataManager.Tables.DefaultTableReference;
        }
        else
        {
            table = document.ActiveDataTableReference;
        }

        return table;
    }

    /// <summary>
    /// Get columns that are acceptable for portfolio search.
    /// </summary>
    /// <param name="dataTable">The data table to evaluate.</param>
    /// <returns>The list of columns.</returns>
    public static IEnumerable<DataColumn> GetAcceptableColumnsForTable(DataTable dataTable)
    {
        var columns = new List<DataColumn>();
        if (dataTable != null)
        {
            foreach (var column in dataTable.Columns)
            {
                if (IsAcceptableDataType(column.Properties.DataType))
                {
                    columns.Add(column);
                }
            }
        }

        return columns;
    }

    /// <summary>
    /// Gets the columns that can be used in portfolio search.
    /// </summary>
    /// <param name="document">The document to use for calculation.</param>
    /// <returns>The column collection, meeting requirements (valid type) for search.</returns>
    internal static IEnumerable<DataColumn> GetAcceptableColumns(Document document)
    {
        var activeTable = GetActiveTable(document);
        return GetAcceptableColumnsForTable(activeTable);
    }

    /// <summary>
    /// Gets the active column in the document or null.
    /// </summary>
    /// <param name="document">The document to search.</param>
    /// <returns>The column or null, if not set.</returns>
    internal static DataColumn GetActiveColumn(Document document)
    {
        DataColumn column = null;
        // With no settings node yet, the first acceptable column of the active table is reported
        // without creating the node.
        if (document.CustomNodes.TryGetNode(out PortfolioDocumentSettings node))
        {
            column = node.ActiveColumn;
        }
        else
        {
            var activeTable = GetActiveTable(document);
            if (activeTable != null)
            {
                column = GetFirstAcceptableColumn(activeTable.Columns);
            }
        }

        return column;
    }

    /// <summary>
    /// Gets the active column trigger.
    /// </summary>
    /// <returns>The active column trigger.</returns>
    internal static Trigger GetActiveColumnChangedTrigger(Document document)
    {
        var activeTableTrigger =
            Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActiveDataTableReference);

        var dataManager = document.Data;

        var tableListTrigger =
            Trigger.CreatePropertyTrigger(
            dataManager.Tables,
                DataTableCollection.PropertyNames.Items);

        var columnTrigger =
            Trigger.CreateSubTreeTrigger(
                dataManager.Tables,
                typeof(DataColumn),
                DataColumn.PropertyNames.Name);

        var columnListTrigger =
            Trigger.CreateSubTreeTrigger(
                dataManager.Tables,
                typeof(DataColumnCollection),
                DataColumnCollection.PropertyNames.Items);

        var dataColumnReferenceTrigger =
            Trigger.CreateSubTreeTrigger(
            document.CustomNodes,
                typeof(PortfolioDocumentSettings),
                PortfolioDocumentSettings.PropertyNames.DataColumns);

        // Fires on a change of active table, the table list, column names, column lists, or the
        // stored per-table choices.
        return Trigger.CreateCompositeTrigger(activeTableTrigger, tableListTrigger, columnTrigger, dataColumnReferenceTrigger, columnListTrigger);
    }

    /// <summary>
    /// Changes the active column.
    /// </summary>
    /// <param name="document">The document to evaluate.</param>
    /// <param name="activeColumn">The column to make active.</param>
    internal static void SetActiveColumn(Document document, IDataColumn activeColumn)
    {
        // A null column, a missing active table or a column outside that table leaves the settings
        // unchanged.
        if (activeColumn == null)
        {
            return;
        }

        var activeTable = GetActiveTable(document);
        if (activeTable == null)
        {
            return;
        }

        var dataColumn = activeColumn as DataColumn;
        if (!IsInTable(dataColumn, activeTable))
        {
            return;
        }

        // The settings node is created only on the first valid choice.
        var settings = document.CustomNodes.AddNewIfNeeded<PortfolioDocumentSettings>();
        settings.ChangeActiveColumn(activeColumn);
    }

    internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
    {
        base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
        // Only a node loaded from a version 1 document carries this item, so only those recompute
        // their active column.
        if (compatibilityItems.Get(this, "pre_cloud_2_3") != null)
        {
            UpdateActiveColumn();
        }
    }

    /// <summary>
    /// Gets the object data.
    /// </summary>
    /// <remarks>
    /// Used by the serialization process.
    /// </remarks>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);

        SerializeProperty(info, context, this.dataColumns);
        SerializeProperty(info, context, this.activeColumn);
    }

    /// <summary>
    /// Declares event handlers for this node.
    /// </summary>
    /// <param name="eventManager">The manager to register to.</param>
    protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
    {
        base.DeclareInternalEventHandlers(eventManager);
        var trigger = GetActiveColumnChangedTrigger(Context.GetAncestor<Document>());
        // Runs after the change is authored, keeping the active column in step with the current
        // table and columns.
        eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, UpdateActiveColumnHandler, trigger);
    }

    // Check if referenced column belongs to table
    private static bool BelongsToTable(DataColumnReference dataColumnReference, DataTable dataTable)
    {
        // Assumes a non-null referenced column; ChangeActiveColumn checks for null first in the
        // same condition.
        return dataColumnReference.ReferencedColumn.Context.GetAncestor<DataTable>() == dataTable;
    }

    //get column with acceptable data type
    private static DataColumn GetFirstAcceptableColumn(IEnumerable<DataColumn> columns)
    {
        DataColumn firstColumn = null;
        foreach (var column in columns)
        {
            if (IsAcceptableDataType(column.Properties.DataType))
            {
                firstColumn = column;
                break;
            }
        }

        return firstColumn;
    }

    // Returns whether data type is acceptable for portfolio search.<param name="dataType">The type to evaluate.</param><returns>True if the data type is acceptable; false otherwise.</returns>
    private static bool IsAcceptableDataType(DataType dataType)
    {
        bool acceptableDataType = false;

        // Only String, Integer, LongInteger and Date columns can be searched; every other type is
        // rejected.
        if (dataType == DataType.String)
        {
            acceptableDataType = true;
        }
        else if (dataType == DataType.Integer)
        {
            acceptableDataType = true;
        }
        else if (dataType == DataType.LongInteger)
        {
            acceptableDataType = true;
        }
        else if (dataType == DataType.Date)
        {
            acceptableDataType = true;
        }

        return acceptableDataType;
    }

    private static bool IsInTable(DataColumn dataColumn, DataTable table)
    {
        if (dataColumn == null || table == null)
        {
            return false;
        }

        // Checking descendancy instead of a direct parent also accepts columns nested deeper under
        // the table.
        return dataColumn.Context.IsDescendantOf(table);
    }

    private void UpdateActiveColumnHandler(DocumentNode node, PropertyName name)
    {
        UpdateActiveColumn();
    }

    private void UpdateActiveColumn()
    {
        var document = Context.GetAncestor<Document>();
        var activeTable = GetActiveTable(document);

        DataColumn activeMatchingColumn = null;
        if (activeTable != null)
        {
            // Default to first matching, not deleted one with acceptable data type if already set column
            // is no longer available!
            foreach (var mapping in this.dataColumns)
            {
                var column = mapping.ReferencedColumn;
                if (column != null && IsInTable(column, activeTable))
                {
                    activeMatchingColumn = column;
                    break;
                }
            }

            if (activeMatchingColumn == null)
            {
                // If no stored choice fits, the first acceptable column is used, and null stays
                // when the table has none.
                activeMatchingColumn = GetFirstAcceptableColumn(activeTable.Columns);
            }
        }

        this.activeColumn.Value = activeMatchingColumn;
    }

    private void ChangeActiveColumn(IDataColumn column)
    {
        // The cast throws for an IDataColumn that is not a DataColumn; SetActiveColumn only calls
        // here after confirming a DataColumn in the active table.
        var dataColumn = (DataColumn)column;
        var dataTable = dataColumn.Context.GetAncestor<DataTable>();
        // Update the list of columns, so no deleted references are saved
        Transactions.ExecuteTransaction(delegate
        {
            // Drops references to deleted columns as well as the old choice for this table,
            // leaving one entry per table.
            this.dataColumns.RemoveAll(c => (object)c.ReferencedColumn == null || BelongsToTable(c, dataTable));
            this.dataColumns.Add(new DataColumnReference(dataColumn));
        });
    }
}
