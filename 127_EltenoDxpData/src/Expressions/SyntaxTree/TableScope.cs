using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree
{
	/// <summary>
	/// Contains information about tables and aliases used in a tree.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal abstract class TableScope
	{
		/// <summary>
		/// Tries to get the column alias reference with the specified name.
		/// </summary>
		/// <returns><c>true</c> if the reference was found, otherwise <c>false</c>.</returns>
		protected delegate bool ColumnAliasReferenceTryGetter(QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin);

		/// <summary>
		/// A <see cref="ColumnAliasReferenceTryGetter"/> that always returns <c>false</c> for any input name.
		/// </summary>
		protected static readonly ColumnAliasReferenceTryGetter AlwaysFalse = delegate(QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
		{
			columnOrigin = null;
			reference = null;
			return false;
		};

		/// <summary>
		/// Table names or aliases that Contains reports as visible; UnconstrainedTableScope leaves
		/// this empty and asks the type check context instead.
		/// </summary>
		private readonly Set<string> tablesInScope;
		/// <summary>
		/// Cache of successful lookups keyed by QualifiedName, so each getter runs at most once per
		/// name that resolves; failed lookups are not stored and are retried on every call.
		/// </summary>
		private readonly Dictionary<QualifiedName, Pair<ImmutableDataColumnProperties, ColumnOrigin>> references;
		private readonly bool allowMultipleTablesInColumnExpression;
		private readonly bool allowMultipleMethodRegistries;
		private readonly ColumnAliasReferenceTryGetter columnAliasTryGetter;

		/// <summary>
		/// Initializes a new instance of the <see cref="TableScope"/> class.
		/// </summary>
		protected TableScope(Set<string> tablesInScope, ColumnAliasReferenceTryGetter columnAliasReferenceTryGetter, bool allowMultipleTablesInColumnExpression, bool allowMultipleMethodRegistries)
		{
			this.tablesInScope = tablesInScope;
			references = new Dictionary<QualifiedName, Pair<ImmutableDataColumnProperties, ColumnOrigin>>();
			columnAliasTryGetter = columnAliasReferenceTryGetter;
			this.allowMultipleTablesInColumnExpression = allowMultipleTablesInColumnExpression;
			this.allowMultipleMethodRegistries = allowMultipleMethodRegistries;
		}

		/// <summary>
		/// Gets a value indicating whether column names should be fully qualified in
		/// a <see cref="ColumnExpression"/> if the tables involved are not <c>null</c>.
		/// </summary>
		public bool AllowMultipleTablesInColumnExpression
		{
			get { return allowMultipleTablesInColumnExpression; }
		}

		/// <summary>
		/// Tells whether this <see cref="TableScope"/> can handle more than one method registry.
		/// If <c>true</c>, it may be used for columns from several tables with different allowed functions,
		/// (e.g. the result of a join).
		/// </summary>
		public bool AllowMultipleMethodRegistries
		{
			get { return allowMultipleMethodRegistries; }
		}

		internal Set<string> TablesInScope
		{
			get { return tablesInScope; }
		}
		/// <summary>
		/// Gets the method registry in scope for the specified table, if any.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>The method registry, if there is any, otherwise <c>null</c>.</returns>
		public abstract ITypeCheckMethodRegistry GetMethodRegistry(string tableName);

		/// <summary>
		/// Gets the single method registry in this tablescope.
		/// Throws an <see cref="ExpressionTypeException"/> if there are multiple method registries in this tablescope.
		/// Used when it is known that there cannot be multiple method registries in the table scope (e.g. views-as-tables have this restriction).
		/// I.e. only where <see cref="AllowMultipleMethodRegistries"/> is <c>false</c>.
		/// </summary>
		/// <returns>
		/// The single method registry in this table scope.
		/// </returns>
		public abstract ITypeCheckMethodRegistry GetSingleMethodRegistryOrThrow();
		#region TableScope factory methods

		/// <summary>
		/// Creates a table scope from a context where table and column names are fully qualified and checks for columns use that information when checking if it would be type correct
		/// Should be used to get the root table scope for a typecheck, i.e. where <see cref="TypeCheckMethodRegistryContext.TableName"/> would have been <c>null</c>
		/// </summary>		
		/// <param name="typeCheckContext">
		/// The type check context.
		/// </param>
		/// <param name="allowMultipleTablesInColumnExpression">
		/// Determines whether multiple tables may occur in column expressions. (I.e. [table alias].[column name])
		/// </param>
		/// <returns>
		/// A table scope for the specified methodregistry
		/// </returns>
		public static TableScope FromTypeCheckContext(QualifiedTypeCheckContext typeCheckContext, bool allowMultipleTablesInColumnExpression)
		{
			// With no tables in the context, nothing can be referenced by column, so the global
			// registry is used with an empty scope and a getter that rejects every name.
			if (typeCheckContext.GetTableNames().Count == 0)
			{
				return new SingleRegistryTableScope(typeCheckContext.GlobalMethodRegistry, new Set<string>(), AlwaysFalse, allowMultipleTablesInColumnExpression);
			}

			// When tables exist, lookups go straight to the context and the registry is picked per
			// table.
			return new UnconstrainedTableScope(typeCheckContext, allowMultipleTablesInColumnExpression);
		}
		/// <summary>
		/// Creates the table scope for a TABLE DataProperty reference when we do not have an alias reference table.
		/// Will accept calls to <see cref="TryGetColumnAliasReference"/> only when the tableNames are the same. 
		/// </summary>
		/// <param name="tableName">Name of the table</param>
		/// <param name="typecheckContext">A <see cref="QualifiedTypeCheckContext"/> used to lookup the column properties</param>
		/// <returns>
		/// A <see cref="TableScope"/> to use in a typecheck
		/// </returns>
		public static TableScope FromTableReference(string tableName, QualifiedTypeCheckContext typecheckContext)
		{
			Set<string> tablesInScope = new Set<string> { tableName };
			// The result is ignored on purpose here: if the table has no registry, methodRegistry
			// stays null and the SingleRegistryTableScope constructor rejects it.
			typecheckContext.TryGetTableMethodRegistry(tableName, out ITypeCheckMethodRegistry methodRegistry);
			ColumnAliasReferenceTryGetter referenceTryGetter = delegate (QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
			{
				// Ordinal match, so a reference whose table differs only in case is not found in
				// this scope.
				if (!name.TableName.Equals(tableName, StringComparison.Ordinal))
				{
					reference = null;
					columnOrigin = null;
					return false;
				}
				return typecheckContext.TryCreateColumnAliasReference(name, out reference, out columnOrigin);
			};

			return new SingleRegistryTableScope(methodRegistry, tablesInScope, referenceTryGetter, false);
		}

		/// <summary>
		/// Creates the table scope for a TABLE DataProperty reference when we do not have an alias reference table.
		/// Will accept calls to <see cref="TryGetColumnAliasReference"/> only when the tableNames are the same. 
		/// </summary>
		/// <param name="tableName">Name of the table</param>
		/// <param name="alias">An alias used for the table in the scope</param>
		/// <param name="typecheckContext">A <see cref="QualifiedTypeCheckContext"/> used to lookup the column properties</param>
		/// <returns>
		/// A <see cref="TableScope"/> to use in a typecheck
		/// </returns>
		public static TableScope FromTableReference(string tableName, string alias, QualifiedTypeCheckContext typecheckContext)
		{
			// Only the alias is put in scope, so Contains on the real table name returns false.
			Set<string> tablesInScope = new Set<string> { alias };
			typecheckContext.TryGetTableMethodRegistry(tableName, out ITypeCheckMethodRegistry methodRegistry);

			ColumnAliasReferenceTryGetter referenceTryGetter = delegate (QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
			{
				if (!name.TableName.Equals(alias, StringComparison.Ordinal))
				{
					reference = null;
					columnOrigin = null;
					return false;
				}

				// The alias is swapped for the real table name before the context lookup, since
				// the context knows tables only by their own names.
				return typecheckContext.TryCreateColumnAliasReference(new QualifiedName(name.Name, tableName), out reference, out columnOrigin);
			};
			return new SingleRegistryTableScope(methodRegistry, tablesInScope, referenceTryGetter, false);
		}

		public static TableScope FromUnpivot(TableScope main, TypecheckedColumnObject val, TypecheckedColumnObject idx)
		{
			// The unpivot adds no new table name; the value and index columns are reached under
			// the main alias.
			Set<string> tablesInScope = new Set<string>(main.TablesInScope);

			//available in single method registry unpivot
			string mainAlias = new List<string>(main.TablesInScope)[0];

			ColumnAliasReferenceTryGetter referenceGetter = delegate (QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
			{
				if (!name.TableName.Equals(mainAlias, StringComparison.Ordinal))
				{
					reference = null;
					columnOrigin = null;
					return false;
				}

				// The value column is checked before the index column, so if both share a name,
				// the value column wins.
				if (name.Name.Equals(val.Parsed.QualifiedColumnName.Name, StringComparison.Ordinal))
				{
					reference = val.Properties;
					columnOrigin = val.ColumnOrigin;
					return true;
				}

				if (name.Name.Equals(idx.Parsed.QualifiedColumnName.Name, StringComparison.Ordinal))
				{
					reference = idx.Properties;
					columnOrigin = idx.ColumnOrigin;
					return true;
				}
				// Every other column under the main alias falls back to the main scope, which also
				// fills that scope's cache.
				return main.TryGetColumnAliasReference(name, out reference, out columnOrigin);
			};

			return new SingleRegistryTableScope(main.GetSingleMethodRegistryOrThrow(), tablesInScope, referenceGetter, false);
		}

		public static TableScope FromJoin(TableScope left, TableScope right)
		{
			Set<string> tablesInScope = new Set<string>(left.tablesInScope);
			tablesInScope.AddRange(right.tablesInScope);

			// Both sides must each have a single registry, and they must be the same instance; an
			// UnconstrainedTableScope with mixed registries throws here.
			ITypeCheckMethodRegistry registry = left.GetSingleMethodRegistryOrThrow();
			if (registry != right.GetSingleMethodRegistryOrThrow())
			{
				throw new ExpressionTypeException("Joins between tables with differing methodregistries are not allowed.");
			}

			ColumnAliasReferenceTryGetter referenceGetter = delegate (QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
			{
				// Left is tried first, so a name that resolves on both sides gives the left
				// column; right is asked only when left fails.
				return left.TryGetColumnAliasReference(name, out reference, out columnOrigin) || right.TryGetColumnAliasReference(name, out reference, out columnOrigin);
			};
			// Passing true lets column expressions name either joined table as [alias].[column].
			return new SingleRegistryTableScope(registry, tablesInScope, referenceGetter, true);
		}

		/// <summary>
		/// Creates a table scope that may return column properties for the referenced columns in a union.
		/// </summary>
		/// <param name="tableAlias">The alias of the output table, and hence the alias of the union.</param>
		/// <param name="aliasToColumnAlias">Mapping of input table aliases onto output alias alias and properties</param>
		/// <param name="methodRegistry">Method registry to use</param>
		/// <returns>
		/// The resulting table scope.
		/// </returns>
		public static TableScope FromUnion(string tableAlias, Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> aliasToColumnAlias, ITypeCheckMethodRegistry methodRegistry)
		{
			Set<string> tablesInScope = new Set<string> { tableAlias };
			ColumnAliasReferenceTryGetter referenceGetter = delegate (QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
			{
				Pair<ImmutableDataColumnProperties, ColumnOrigin> pairG;
				// Both the output alias and the column name must match, and the column name is
				// looked up as the key of aliasToColumnAlias.
				if (!name.TableName.Equals(tableAlias, StringComparison.Ordinal) || !aliasToColumnAlias.TryGetValue(name.Name, out pairG))
				{
					reference = null;
					columnOrigin = null;
					return false;
				}
				reference = pairG.First;
				columnOrigin = pairG.Second;
				return true;
			};
			// An unnamed union has no alias to qualify with, so no column can be resolved through
			// it.
			return new SingleRegistryTableScope(methodRegistry, tablesInScope, string.IsNullOrEmpty(tableAlias) ? AlwaysFalse : referenceGetter, false);
		}

		/// <summary>
		/// Creates a table scope that may return column properties for the referenced columns in an inline table.
		/// </summary>
		/// <param name="tableAlias">The alias of the output table, and hence the alias of the union.</param>
		/// <param name="aliasToColumnAlias">Mapping of input table aliases onto output alias alias and properties</param>
		/// <param name="methodRegistry">Method registry to use</param>
		/// <returns>
		/// The resulting table scope.
		/// </returns>
		public static TableScope FromInlineTable(string tableAlias, Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> aliasToColumnAlias, ITypeCheckMethodRegistry methodRegistry)
		{
			Set<string> tablesInScope = new Set<string> { tableAlias };
			ColumnAliasReferenceTryGetter referenceGetter = delegate (QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
			{
				// Unlike FromUnion, a null or empty alias still gets the real getter; a null alias
				// makes the Equals call throw when a name is looked up.
				if (!name.TableName.Equals(tableAlias, StringComparison.Ordinal) || !aliasToColumnAlias.TryGetValue(name.Name, out Pair<ImmutableDataColumnProperties, ColumnOrigin> pairG))
				{
					reference = null;
					columnOrigin = null;
					return false;
				}
				reference = pairG.First;
				columnOrigin = pairG.Second;
				return true;
			};
			return new SingleRegistryTableScope(methodRegistry, tablesInScope, referenceGetter, false);
		}

		/// <summary>
		/// Creates a table scope over a subquery, as used in the join clauses.
		/// </summary>
		/// <param name="subq">Table scope used to create the subquery</param>
		/// <param name="alias">An alias/name for the subquery</param>
		/// <returns>
		/// A new table scope that may be used in a subsequent query.
		/// </returns>
		public static TableScope FromSubQuery(TableScope subq, string alias)
		{
			Set<string> tablesInScope = new Set<string> { alias };
			ColumnAliasReferenceTryGetter referenceGetter = delegate(QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
			{
				// Handles qualified and unqualified referces 'alias.name' and 'name'.
				if (!name.TableName.Equals(alias, StringComparison.Ordinal))
				{
					reference = null;
					columnOrigin = null;
					return false;
				}
				// The inner scope must expose its columns unqualified, so any table left in it
				// means the wrong kind of scope was passed.
				if (subq.TablesInScope.Count > 0) // should have used a union table scope with all columns accessible
				{
					throw ExceptionHelper.InvalidOperation("Should not have any tables in scope");
				}
				// The alias is removed so the inner scope sees an unqualified name, as a
				// select-list alias would be.
				return subq.TryGetColumnAliasReference(new QualifiedName(name.Name, null), out reference, out columnOrigin);
			};
			return new SingleRegistryTableScope(subq.GetSingleMethodRegistryOrThrow(), tablesInScope, string.IsNullOrEmpty(alias) ? AlwaysFalse : referenceGetter, false);
		}

		/// <summary>
		/// Creates a table scope for the select clause items, referenced in a HAVING clause.
		/// </summary>
		/// <returns>A new table scope.</returns>
		public static TableScope FromSelectClause(Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> aliases, TableScope scope)
		{
			ColumnAliasReferenceTryGetter referenceGetter = delegate(QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
			{
				// Select-list aliases have no table, so any qualified name is rejected here; the
				// tables of scope are not consulted at all, only its registry.
				if (name.HasTableName)
				{
					reference = null;
					columnOrigin = null;
					return false;
				}
				if (aliases.TryGetValue(name.Name, out Pair<ImmutableDataColumnProperties, ColumnOrigin> pairG))
				{
					reference = pairG.First;
					columnOrigin = pairG.Second;
					return true;
				}
				reference = null;
				columnOrigin = null;
				return false;
			};
			// The empty table set means Contains is false for every table name.
			return new SingleRegistryTableScope(scope.GetSingleMethodRegistryOrThrow(), new Set<string>(), referenceGetter, false);
		}
		#endregion

		#region Public member functions
		/// <summary>
		/// Returns column properties to be used in the type check when a column reference is encountered and table name is not fully qualified.
		/// </summary>
		/// <remarks>
		/// This member is required to implement <see cref="TypeCheckMethodRegistryContext"/>.
		/// </remarks>
		public bool TryGetColumnAliasReference(QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
		{
			// A cached result is returned without calling the getter again, so getters must give
			// the same answer for the same name.
			if (!references.TryGetValue(name, out Pair<ImmutableDataColumnProperties, ColumnOrigin> referencePair))
			{
				if (columnAliasTryGetter.Invoke(name, out reference, out columnOrigin))
				{
					referencePair = new Pair<ImmutableDataColumnProperties, ColumnOrigin>(reference, columnOrigin);
					references.Add(name, referencePair);
				}
				else
				{
					reference = null;
					columnOrigin = null;
					return false;
				}
			}
			reference = referencePair.First;
			columnOrigin = referencePair.Second;
			return true;
		}

		/// <summary>
		/// Determines whether the specified table is in scope
		/// </summary>
		/// <returns><c>true</c> if the specified table is in scope, otherwise <c>false</c>.</returns>
		public virtual bool Contains(string tableName)
		{
			return tablesInScope.Contains(tableName);
		}
		#endregion

		private sealed class UnconstrainedTableScope : TableScope
		{
			private readonly QualifiedTypeCheckContext typeCheckContext;

			public UnconstrainedTableScope(QualifiedTypeCheckContext typeCheckContext, bool allowMultipleTablesInColumnExpression)
				: base(new Set<string>(), typeCheckContext.TryCreateColumnAliasReference, allowMultipleTablesInColumnExpression, true)
			{
				Robustness.ValidateArgumentNotNull("typeCheckContext", typeCheckContext);
				this.typeCheckContext = typeCheckContext;
			}

			public override bool Contains(string tableName)
			{
				// Visibility comes from the context, not from the empty tablesInScope set.
				return typeCheckContext.ContainsTable(tableName);
			}
			public override ITypeCheckMethodRegistry GetMethodRegistry(string tableName)
			{
				if (typeCheckContext.TryGetTableMethodRegistry(tableName, out ITypeCheckMethodRegistry registry))
				{
					return registry;
				}
				// Sets both a technical message and a localized user message for the unknown
				// table.
				throw ExceptionHelper.SetUserMessage(new ExpressionTypeException(Localization.FormatInvariant("Table {0} is not in scope", tableName)), Localization.Format(Resources.Expression_InvalidTableName, tableName), true);
			}
			public override ITypeCheckMethodRegistry GetSingleMethodRegistryOrThrow()
			{
				// Walks all tables and requires every one to report the same registry instance as
				// the first; any difference throws.
				ITypeCheckMethodRegistry ret = null;
				string tableNameWithRegistry = null;
				foreach (string name in typeCheckContext.GetTableNames())
				{
					// A table whose lookup fails leaves ret null, so the next table is treated as
					// the first again.
					if (ret == null)
					{
						tableNameWithRegistry = name;
						typeCheckContext.TryGetTableMethodRegistry(name, out ret);
					}
					else
					{
						typeCheckContext.TryGetTableMethodRegistry(name, out ITypeCheckMethodRegistry registry);
						if (registry != ret)
						{
							throw new ExpressionTypeException(Localization.FormatInvariant("Tables {0} and {1} seem to have differing methods allowed which is not allowed in this context.", tableNameWithRegistry, name));
						}
					}
				}
				// Reached when no table has a registry; tableNameWithRegistry is then the last
				// name tried, or null when there are no tables.
				if (ret == null)
				{
					throw new ExpressionTypeException(Localization.FormatInvariant("Table {0} is not in scope", tableNameWithRegistry));
				}
				return ret;
			}
		}

		private sealed class SingleRegistryTableScope : TableScope
		{
			private readonly ITypeCheckMethodRegistry methodRegistry;
			public SingleRegistryTableScope(ITypeCheckMethodRegistry methodRegistry, Set<string> tablesInScope, ColumnAliasReferenceTryGetter referenceGetter, bool allowMultipleTablesInColumnExpression)
				: base(tablesInScope, referenceGetter, allowMultipleTablesInColumnExpression, false)
			{
				Robustness.ValidateArgumentNotNull("methodRegistry", methodRegistry);
				this.methodRegistry = methodRegistry;
			}

			/// <summary>
			/// The table name is ignored because every table in this scope shares one registry.
			/// </summary>
			public override ITypeCheckMethodRegistry GetMethodRegistry(string tableName)
			{
				return methodRegistry;
			}

			public override ITypeCheckMethodRegistry GetSingleMethodRegistryOrThrow()
			{
				return methodRegistry;
			}
		}
	}
}
