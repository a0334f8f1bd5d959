namespace Elteno.Dxp.Data.Adapters.Teradata
{
	using System.Collections.Generic;
	using Elteno.Dxp.Data.Access.Query;

	/// <summary>
	/// Walks a parsed query and records, for each query scope, the names that can refer to tables.
	/// </summary>
	internal class TeradataSqlQueryAnalyzer : SqlQueryWalker
	{
		private Scope currentScope;

		private readonly Scope rootScope = new Scope(null);

		public Scope RootResult
		{
			get { return this.rootScope; }
		}

		public override void Visit(SqlTableNameReference tableNameReference)
		{
			// We are only interested in references which can be referred by aliases.
			var tableAliasOrTableName = string.IsNullOrEmpty(tableNameReference.Alias) ? tableNameReference.TableName.Name : tableNameReference.Alias;
			// A table without an alias is recorded by its own name, since queries can refer to it
			// that way.
			this.currentScope.AddTableAlias(tableAliasOrTableName);
			base.Visit(tableNameReference);
		}

		public override void Visit(SqlQuery query)
		{
			// Create a nested scope for this query.
			var oldScope = this.currentScope;
			// The first query visited becomes the root scope, and each nested query gets a child
			// scope. The previous scope is restored afterwards, so sibling subqueries share the
			// same parent.
			this.currentScope = this.currentScope == null ? this.rootScope : this.currentScope.CreateNestedScope();
			base.Visit(query);
			this.currentScope = oldScope;
		}

		/// <summary>
		/// Represents a part of a SQL query which has its own namespace for names. For example a subquery has its own namespace
		/// while a CTE will share a namespace with the enclosing query.
		/// </summary>
		internal class Scope
		{
			private readonly Scope parentScope;

			private readonly List<Scope> nestedScopes = new List<Scope>();

			private readonly List<string> aliasesReferringToTables = new List<string>();

			public Scope(Scope parent)
			{
				this.parentScope = parent;
			}

			public IEnumerable<Scope> NestedScopes
			{
				get { return this.nestedScopes; }
			}

			public Scope CreateNestedScope()
			{
				var result = new Scope(this);
				this.nestedScopes.Add(result);
				return result;
			}

			public void AddTableAlias(string alias)
			{
				this.aliasesReferringToTables.Add(alias);
			}

			/// <summary>
			/// The lookup checks this scope and then each enclosing scope, so an inner query sees
			/// outer names but not the reverse. Matching uses the default string equality, so it is
			/// case-sensitive.
			/// </summary>
			public bool AliasRefersToTable(string alias)
			{
				return this.aliasesReferringToTables.Contains(alias) || (this.parentScope != null && this.parentScope.AliasRefersToTable(alias));
			}
		}
	}
}
