using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data {
    /// <summary>
    /// Utility object that can be used to gain insight into the results from calls such as 
    /// <see cref="DataTable.CanChangeColumns(DataSource, out ColumnsChangedResult, DataColumnConverter)" /> and 
    /// <see cref="DataTable.ChangeDataTableColumns(DataSource, DataColumnConverter)"/>
    /// </summary>
    [ApiVersion("2.0")]
    public sealed class ColumnsChangedResult
    {
        internal DataColumnProducer AddedProducer { get; set; }

        private readonly int matchedColumnsCount;
        private readonly IList<string> addedColumnNames;
        private readonly IList<string> removedColumnNames;
        private readonly IList<string> invalidatedColumnNames;
        private readonly IList<string> invalidatedHierarchies;
        private readonly bool primaryKeyInvalid;
        private readonly IList<string[]> nameChanges;
        private readonly IList<string[]> userVisibleNameChanges;
        private readonly IList<string[]> typeChanges;

        /// <summary>
        /// Shared empty instance with one matched column and no changes, so
        /// ContainsNoUserVisibleChanges returns true for it. Its lists are mutable and shared, so
        /// AddInvalidColumns must never be called on it.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static readonly ColumnsChangedResult NoChange = new ColumnsChangedResult(1,
            new List<string>(),
            new List<string>(),
            new List<string>(),
            new List<string>(),
            false,
            new List<string[]>(),
            new List<string[]>(),
            new List<string[]>());

        /// <summary>
        /// The lists are kept by reference, not copied. Later changes to them, including those made
        /// by AddInvalidColumns, show through the public properties.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ColumnsChangedResult(int matchedColumnsCount, IList<string> addedColumnNames, IList<string> removedColumnNames, IList<string> invalidatedColumnNames, IList<string> invalidatedHierarchies,  bool primaryKeyInvalid, IList<string[]> nameChanges, IList<string[]> userVisibleNameChanges, IList<string[]> typeChanges)
        {
            this.matchedColumnsCount = matchedColumnsCount;
            this.addedColumnNames = addedColumnNames;
            this.removedColumnNames = removedColumnNames;
            this.invalidatedColumnNames = invalidatedColumnNames;
            this.invalidatedHierarchies = invalidatedHierarchies;
            this.primaryKeyInvalid = primaryKeyInvalid;
            this.nameChanges = nameChanges;
            this.userVisibleNameChanges = userVisibleNameChanges;
            this.typeChanges = typeChanges;
        }

        /// <summary>
        /// Returns whether the primary key for a data table is mismatched, that is, the new column set does not contain all the current primary key columns. To calculate this value a prior call to <see cref="DataTable.CanChangeColumns(DataSource, out ColumnsChangedResult, DataColumnConverter)"/> is required.
        /// </summary>
        [ApiVersion("2.0")]
        public bool PrimaryKeyMismatch
        {
            [ApiVersion("2.0")]
            get { return primaryKeyInvalid; }
        }

        /// <summary>
        /// Returns whether the column set has been partially matched, that is, if there are columns with the same name but with the different types, or that current columns are removed in the new column set. To calculate this value a prior call to <see cref="DataTable.CanChangeColumns(DataSource, out ColumnsChangedResult, DataColumnConverter)"/> is required.
        /// </summary>
        [ApiVersion("2.0")]
        public bool ColumnMismatch
        {
            [ApiVersion("2.0")]
            get { return matchedColumnsCount > 0 && (removedColumnNames.Count > 0 || nameChanges.Count > 0 || typeChanges.Count > 0); }
        }

        /// <summary>
        /// Returns whether no columns matched, that is, if there are no columns with the same name as the current set of columns. To calculate this value a prior call to <see cref="DataTable.CanChangeColumns(DataSource, out ColumnsChangedResult, DataColumnConverter)"/> is required.
        /// </summary>
        [ApiVersion("2.0")]
        public bool NoMatchingColumns
        {
            [ApiVersion("2.0")] 
            get { return matchedColumnsCount == 0; }
         }

        /// <summary>
        /// Returns the added column names, that is, the column names are present in the new column set, but not in the current set of columns. To calculate this value a prior call to <see cref="DataTable.CanChangeColumns(DataSource, out ColumnsChangedResult, DataColumnConverter)"/> is required.
        /// </summary>
        [ApiVersion("2.0")]
        public IList<string> AddedColumns
        {
            [ApiVersion("2.0")] 
            get { return addedColumnNames; }
         }

        /// <summary>
        /// Returns the removed columns, that is, column names that are present in the current set of columns, but are not present in the new column set. To calculate this value a prior call to <see cref="DataTable.CanChangeColumns(DataSource, out ColumnsChangedResult, DataColumnConverter)"/> is required.
        /// </summary>
        [ApiVersion("2.0")]
        public IList<string> RemovedColumns
        {
            [ApiVersion("2.0")] 
            get { return removedColumnNames; }
         }

        /// <summary>
        /// Returns the invalidated columns, that is, all columns that will be invalid after update if this update is accepted. To calculate this value a prior call to <see cref="DataTable.CanChangeColumns(DataSource, out ColumnsChangedResult, DataColumnConverter)"/> is required.
        /// </summary>
        [ApiVersion("2.0")]
        public IList<string> InvalidatedColumns
        {
            [ApiVersion("2.0")] 
            get { return invalidatedColumnNames; }
         }

        /// <summary>
        /// Returns the invalidated hierarchies, that is, all hierarchies that will be invalid after update if this update is accepted. To calculate this value a prior call to <see cref="DataTable.CanChangeColumns(DataSource, out ColumnsChangedResult, DataColumnConverter)"/> is required.
        /// </summary>
        [ApiVersion("2.0")]
        public IList<string> InvalidatedHierarchies
        {
            [ApiVersion("2.0")] 
            get { return invalidatedHierarchies; }
         }

        /// <summary>
        /// Returns the column names that are matched but have a different name than in the new column set. The result is in the following format: [oldName, newName], [oldName, newName] , ...
        /// </summary>
        [ApiVersion("2.0")]
        public IList<string[]> NameChanges
        {
            [ApiVersion("2.0")] 
            get { return nameChanges; }
         }

        /// <summary>
        /// Returns the column names that are matched but have a different type than in the new column set. The result is in the following format: [columnName, oldType, newType], [columnName, oldType, newType], ...
        /// </summary>
        [ApiVersion("2.0")]
        public IList<string[]> TypeChanges
        {
            [ApiVersion("2.0")] 
            get { return typeChanges; }
         }

        [DoNotUseOutsideAssembly]
        internal IList<string[]> UserVisibleNameChanges
        {
            get { return userVisibleNameChanges; }
        }

        [DoNotUseOutsideAssembly]
        internal bool ContainsNoUserVisibleChanges()
        {
            // This repeats the ColumnMismatch test but uses user-visible name changes instead of
            // all name changes. A rename that users cannot see therefore does not count as a
            // change here.
            return !PrimaryKeyMismatch
                   && !(matchedColumnsCount > 0 && (removedColumnNames.Count > 0 || userVisibleNameChanges.Count > 0 || typeChanges.Count > 0))
                   && !NoMatchingColumns
                   && IsNullOrEmpty(AddedColumns)
                   && IsNullOrEmpty(RemovedColumns)
                   && IsNullOrEmpty(InvalidatedColumns)
                   && IsNullOrEmpty(InvalidatedHierarchies)
                   && IsNullOrEmpty(UserVisibleNameChanges)
                   && IsNullOrEmpty(TypeChanges);
        }

        [DoNotUseOutsideAssembly]
        internal void AddInvalidColumns(DataColumnCollection dataColumnCollection)
        {
            // Only invalid columns are recorded. Hierarchy columns go to the hierarchy list, and
            // every other invalid column goes to the column list.
            foreach (var column in dataColumnCollection)
            {
                if (!column.IsValid)
                {
                    if (column.IsHierarchyColumn)
                    {
                        invalidatedHierarchies.Add(column.Name);
                    }
                    else
                    {
                        var extProducer = column.Source.Producer as ExternalColumnProducer;
                        var dataFunc = (extProducer?.NeedsRefreshComputer as DataFunctionImpl);
                        // Columns produced by a data function with Automatic update behavior are
                        // left out, since that function refreshes them itself. Any other external
                        // or non-external producer is reported.
                        if (dataFunc == null
                            || dataFunc.UpdateBehavior != DataFunctionUpdateBehavior.Automatic)
                        {
                            invalidatedColumnNames.Add(column.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null list counts as empty, so a result built with null lists still reports no changes
        /// for those lists.
        /// </summary>
        private static bool IsNullOrEmpty<T>(IList<T> list)
        {
            return list == null || list.Count == 0;
        }
    }
}
