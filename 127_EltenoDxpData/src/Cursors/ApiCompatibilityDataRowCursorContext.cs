using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cursors;

/// <summary>
/// Carries what a cursor needs so its query can be rebuilt later: a column context re-adds its
/// column to a type check context, and a hierarchy context hands back the one it was built from.
/// </summary>
[DoNotUseOutsideAssembly]
internal abstract class ApiCompatibilityDataRowCursorContext
{
    public abstract CxxTableId TableId { get; }

    /// <summary>
    /// Populates a type check context, table name and metadata for the given expression process context, this can
    /// be used to create data selections from plugins
    /// </summary>
    public abstract void PopulateContext(QualifiedTypeCheckContext typeCheckContext, TableMetadata metadata, string tableName);

    /// <summary>
    /// Introduces a completely new context
    /// </summary>
    public abstract QualifiedTypeCheckContext CreateTypeCheckContext();

    /// <summary>
    /// Attempts to get the original type check context that contains the order column, the metadata and the name
    /// of the tableId
    /// </summary>
    public abstract bool TryGetOriginalTypeCheckContext(out QualifiedTypeCheckContext originalTypeCheckContext,
                                                        out TableMetadata metadata,
                                                        out string originalTableName);

    public static ApiCompatibilityDataRowCursorContext Create(CxxDataColumn column)
    {
        // Column cursors rebuild their context by adding the column to an existing or new view.
        return new ColumnContext(column);
    }

    public static ApiCompatibilityDataRowCursorContext Create(CxxDataHierarchy hierarchy)
    {
        // Hierarchy cursors take their original type check context from the hierarchy, so only
        // TryGetOriginalTypeCheckContext works on this kind.
        return new HierarchyContext(hierarchy);
    }

    private sealed class ColumnContext : ApiCompatibilityDataRowCursorContext
    {
        private readonly CxxDataColumn column;

        public ColumnContext(CxxDataColumn column)
        {
            this.column = column;
        }

        public override CxxTableId TableId => column.TableId;

        public override QualifiedTypeCheckContext CreateTypeCheckContext()
        {
            return new QualifiedTypeCheckContext(column.CursorContext.TypeCheckContext);
        }

        public override bool TryGetOriginalTypeCheckContext(out QualifiedTypeCheckContext originalTypeCheckContext,
                                                            out TableMetadata metadata,
                                                            out string originalTableName)
        {
            // A column keeps no original context, so every out value is null and the caller has to
            // build one through PopulateContext.
            originalTypeCheckContext = null;
            metadata = null;
            originalTableName = null;

            return false;
        }

        public override void PopulateContext(QualifiedTypeCheckContext typeCheckContext, TableMetadata metadata, string tableName)
        {
            // The column is added to the metadata before the type check context, on both the
            // new-view and existing-table paths.
            metadata.AddExtraColumn(column.Properties.Name, column.Properties, column.Id);

            if (!typeCheckContext.ContainsTable(tableName))
            {
                // This is sort of a hack, we don't actually save and load the whole unbound tables. So what we want is to now create a view which
                // is connected to whatever tableId we have. So we create the view and we populate it with the data we lost when we saved this cursor.
                // It should be enough for us to properly re-save the cursor afterwards though
                typeCheckContext.Add(new CxxCreateViewResult(tableName, column.TableId,
                    new ImmutableList<string>(new[] { column.Properties.Name }),
                    new ImmutableList<CxxColumnId>(new[] { column.Id }),
                    new ImmutableList<Data.DataProperties.ImmutableDataColumnProperties>(new[] { column.Properties }),
                    new ImmutableList<ColumnOrigin>(new[] { column.ColumnOrigin })));
            }

            else
            {
                // The column is added only if missing, so populating the same table twice adds no
                // duplicate column.
                if (!typeCheckContext.ContainsColumn(new QualifiedName(column.Properties.Name, tableName)))
                {
                    typeCheckContext.AddAdditionalColumn(tableName, column.Properties.Name, column.Properties, column.ColumnOrigin);
                }
            }
        }
    }

    private sealed class HierarchyContext : ApiCompatibilityDataRowCursorContext
    {
        private readonly CxxDataHierarchy hierarchy;

        public HierarchyContext(CxxDataHierarchy hierarchy)
        {
            this.hierarchy = hierarchy;
        }

        /// <summary>
        /// A hierarchy context is only used through TryGetOriginalTypeCheckContext; every other
        /// member throws.
        /// </summary>
        public override CxxTableId TableId => throw ExceptionHelper.InvalidOperation("Should not need to create for hierarchy");

        public override QualifiedTypeCheckContext CreateTypeCheckContext()
        {
            throw ExceptionHelper.InvalidOperation("Should not need to create for hierarchy");
        }

        public override bool TryGetOriginalTypeCheckContext(out QualifiedTypeCheckContext originalTypeCheckContext,
                                                            out TableMetadata metadata,
                                                            out string originalTableName)
        {
            hierarchy.GetHierarchyCursorPreRequisites(out originalTypeCheckContext, out originalTableName);
            // If the original table can no longer be found, all out values are cleared together so
            // a caller never sees a partial result.
            if (!originalTypeCheckContext.TryGetDataTable(originalTableName, out var dataTable))
            {
                originalTypeCheckContext = null;
                metadata = null;
                originalTableName = null;
                return false;
            }

            // Metadata is rebuilt from the live data table, using the property registry from that
            // table's own context.
            metadata = new TableMetadata(dataTable.Context.GetService<Data.DataProperties.IDataPropertyRegistry>(), dataTable);
            return true;
        }

        public override void PopulateContext(QualifiedTypeCheckContext typeCheckContext, TableMetadata metadata, string tableName)
        {
            throw ExceptionHelper.InvalidOperation("If we have a hierarchy we should have already gotten the typecheckcontext from it");
        }
    }
}
