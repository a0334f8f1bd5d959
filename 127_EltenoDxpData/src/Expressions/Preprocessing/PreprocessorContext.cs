using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Preprocessing
{
    /// <summary>
    /// Contains information about the context in which preprocessor expression is executed.
    /// </summary>
	/// <seealso cref="Preprocessor"/>
    internal sealed class PreprocessorContext
	{
		/// <summary>
		/// Each source is wrapped in Lazy so that service lookups and table enumeration run only
		/// when first needed, and at most once per context.
		/// </summary>
		private readonly Lazy<IDataPropertyRegistry> properties;
		private readonly Lazy<Dictionary<string, IDataTable>> tables;
		/// <summary>
		/// Null means no calculated column is excluded, so column searches fall back to the table's
		/// own search.
		/// </summary>
		private readonly Lazy<HashSet<DataColumn>> ignoreColumnsInCSearch;
		private readonly string undefinedVariableText;

        /// <summary>
        /// Creates a preprocessor context that will preprocess expression relative to the
        /// specified data property registry and the specified tables.
        /// </summary>
        /// <param name="tables">The tables.</param>
        /// <param name="propertyRegistry">The data property registry.</param>
        /// <returns>An instance of <see cref="PreprocessorContext"/>.</returns>
        public static PreprocessorContext From(Dictionary<string, IDataTable> tables, IDataPropertyRegistry propertyRegistry)
        {
            // No ignored-column set is supplied here, so FindColumns always uses the table's own
            // search for contexts built this way.
            return new PreprocessorContext(() => propertyRegistry, () => null, () => tables, "???undefined???");
        }

        /// <summary>
        /// Instantiates a new preprocessor context that uses global data manager and global data properties.
        /// With this default implementation the undefined variable text is a special text that you are guaranteed not to get in any column or table name
        /// so that if it occurs in the preprocessed text you know that a variable was undefined.
        /// </summary>
        public static PreprocessorContext Default
        {
            get { return From((Framework.DocumentModel.DocumentNode)Framework.ApplicationModel.AnalysisServices.GetService<DataManager>()); }
        }

        /// <summary>
        /// Instantiates a new preprocessor context that has no data manager and no data properties.
        /// With this default implementation the undefined variable text is a special text that you are guaranteed not to get in any column or table name
        /// so that if it occurs in the preprocessed text you know that a variable was undefined.
        /// </summary>
        public static PreprocessorContext Empty
        {
            get { return From((Framework.DocumentModel.DocumentNode)null); }
        }

        /// <summary>
        /// Gets the text that will be inserted instead of a text if a variable is undefined.
        /// </summary>
        public string UndefinedVariableText
        {
            get { return undefinedVariableText; }
        }

        /// <summary>
        /// Returns the associated data property registry.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal IDataPropertyRegistry Properties
        {
            get { return properties.Value; }
        }

        /// <summary>
        /// The getters run on first access; a getter returning null leaves that part of the context
        /// empty and is not retried.
        /// </summary>
        private PreprocessorContext(Func<IDataPropertyRegistry> propertyRegistryGetter, Func<HashSet<DataColumn>> ignoredColumnsInCSearchGetter, Func<Dictionary<string, IDataTable>> tablesGetter, string undefinedVariableText)
        {
            this.undefinedVariableText = undefinedVariableText;
            this.ignoreColumnsInCSearch = new Lazy<HashSet<DataColumn>>(ignoredColumnsInCSearchGetter);
            this.properties = new Lazy<IDataPropertyRegistry>(propertyRegistryGetter);
		    this.tables = new Lazy<Dictionary<string, IDataTable>>(tablesGetter);
		}

        internal static PreprocessorContext From(Framework.DocumentModel.DocumentNode nodeContext)
        {
            return From(nodeContext, "???undefined???");
        }

	    internal static PreprocessorContext From(Framework.DocumentModel.DocumentNode context, string undefinedVariableText)
	    {
            if (context == null)
            {
                // With no node, the registry, ignored columns and tables are all null, and
                // LookupTable returns null for every name.
                return new PreprocessorContext(() => null, () => null, () => null, undefinedVariableText);
            }
            return new PreprocessorContext(
                () => context.Context.GetService<IDataPropertyRegistry>(),
                () => GetIgnoredColumns(context),
                () =>
                {
                    var result = new Dictionary<string, IDataTable>();

                    DataManager axm = context.Context.GetService<DataManager>();
                    if (axm != null)
                    {
                        foreach (IDataTable table in axm.Tables)
                        {
                            // Add throws if two tables in the data manager share a name; this
                            // happens on first use of the lazy dictionary, not when the context is
                            // built.
                            result.Add(table.Name, table);
                        }
                    }
                    return result;
                },
                undefinedVariableText);
        }

        internal static PreprocessorContext FromTable(IDataTable table)
        {
            return new PreprocessorContext(
                () => table.PropertyRegistry,
                () => null,
                () =>
                {
                    var result = new Dictionary<string, IDataTable>();

                    // Only a concrete DataTable can reach its data manager through Context. Any
                    // other table is visible only under its own name.
                    DataTable dataTable = table as DataTable;
                    if (dataTable != null)
                    {
                        DataManager axm = dataTable.Context.GetService<DataManager>();
                        if (axm != null)
                        {
                            foreach (IDataTable t in axm.Tables)
                            {
                                result.Add(t.Name, t);
                            }
                        }
                    }
                    else
                    {
                        // An unnamed table is not registered, so it cannot be looked up by name.
                        if (!String.IsNullOrEmpty(table.Name))
                        {
                            result.Add(table.Name, table);
                        }
                    }

                    return result;
                },
                "???undefined???");
        }

        internal static PreprocessorContext FromTable(IDataTable table, DataManager dataManager)
        {
            return new PreprocessorContext(
                () => dataManager.Properties,
                () => GetIgnoredColumns(dataManager),
                () =>
                {
                    var result = new Dictionary<string, IDataTable>();

                    foreach (IDataTable t in dataManager.Tables)
                    {
                        result.Add(t.Name, t);
                    }

                    // The given table is added only when the data manager has no table of that
                    // name. On a name clash the data manager's table wins.
                    if (!string.IsNullOrEmpty(table.Name) && !result.ContainsKey(table.Name))
                    {
                        result.Add(table.Name, table);
                    }

                    return result;
                },
                "???undefined???");
        }

	    /// <summary>
		/// Looks up the table with the specified name in the preprocessor context.
        /// </summary>
        /// <param name="name">The name of the table to look up.</param>
		/// <returns>The data table with the specified name, or null if the table was not found.</returns>
	    [DoNotUseOutsideAssembly]
	    internal IDataTable LookupTable(string name)
	    {
			// tables.Value may be null if data manager is unknown - this is normally not a problem
			// as an embedded expression will still work, however this should stop page.AddCalculatedColumn() from doing strict checks.
	        if (tables.Value == null)
	        {
	            return null;
	        }
			IDataTable value;
			if (!tables.Value.TryGetValue(name, out value))
				return null;
			return value;
		}

        /// <summary>
        /// When the context column is a calculated column of this table, that column and every
        /// calculated column depending on it are hidden from the search, so an expression cannot
        /// find itself or its dependents.
        /// </summary>
        internal IEnumerable<IDataColumn> FindColumns(IDataTable table, string searchExpr)
        {
            if (ignoreColumnsInCSearch.Value != null)
            {
                // The first element of the set is the context column, because the recursion adds
                // it before any dependent; HashSet enumeration order is relied on here.
                if (ignoreColumnsInCSearch.Value.FirstOrDefault() is DataColumn contextColumn && table == contextColumn.Context.GetAncestor<DataTable>())
                {
                    // The cast cannot fail, since table was just found equal to a DataTable
                    // ancestor.
                    DataTable dataTable = (DataTable)table;
                    return SearchableCollection.FindAll(searchExpr, dataTable.Columns.Where(c => !ignoreColumnsInCSearch.Value.Any(ignoredCol => c == ignoredCol)));
                }
            }

            return table.FindAll(searchExpr);
        }

	    private static HashSet<DataColumn> GetIgnoredColumns(Framework.DocumentModel.DocumentNode nodeContext)
        {
            // Throws if nodeContext is not a column and has no Context; callers pass a non-null
            // node.
            DataColumn contextColumn = nodeContext as DataColumn ?? nodeContext.Context.GetAncestor<DataColumn>();

            if (contextColumn?.Source is CalculatedColumnImpl)
            {
                DataTable contextTable = contextColumn.Context.GetAncestor<DataTable>();

                // For example, with C = A + 1 and D = C * 2, a context column A gives the set {A,
                // C, D}.
                HashSet<DataColumn> foundCalculatedColumns = new HashSet<DataColumn>();
                AddCalculatedColumnAndAnyColumnsThatDependOnIt(foundCalculatedColumns, contextTable, contextColumn);
                return foundCalculatedColumns;
            }

            return null;
        }

	    /// <summary>
	    /// Walks the dependents recursively. A column that is not calculated is never added, and
	    /// its dependents are not visited through it.
	    /// </summary>
	    private static void AddCalculatedColumnAndAnyColumnsThatDependOnIt(HashSet<DataColumn> foundCalculatedColumns, DataTable table, DataColumn column)
	    {
            if (!(column.Source is CalculatedColumnImpl))
            {
                return;
            }
            // A column already in the set stops the recursion, which keeps circular dependencies
            // from looping forever.
            if (!foundCalculatedColumns.Add(column))
            {
                return;
            }
            foreach (DataColumn existingColumn in table.Columns.Where(c => c.Source is CalculatedColumnImpl))
            {
                CalculatedColumnImpl updatingDependentExistingColumn = existingColumn.Source as CalculatedColumnImpl;
                if (updatingDependentExistingColumn != null && (existingColumn != column && updatingDependentExistingColumn.IsDependentOn(new[] { column })))
                {
                    AddCalculatedColumnAndAnyColumnsThatDependOnIt(foundCalculatedColumns, table, existingColumn);
                }
            }
        }
    }
}
