namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	using System.Collections.Generic;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Finds table aliases in a SQL query.
	/// </summary>
	[DataAccessApi]
	public sealed class TableAliases : SqlQueryWalker
	{
		private readonly IDictionary<string, string> mapping;

		private TableAliases()
		{
			mapping = new Dictionary<string, string>();
		}

		/// <summary>
		/// Creates a mapping, aliasName to name, from the fromClause.
		/// </summary>
		/// <param name="fromClause">The fromClause on which to construct the aliasName to name mapping.</param>
		/// <returns>The mapping.</returns>
		public static IDictionary<string, string> GetAliasToNameMapping(SqlFromClause fromClause)
		{
			TableAliases finder = new TableAliases();
			fromClause.Accept(finder);
			return finder.mapping;
		}

		/// <inheritdoc />
		public override void Visit(SqlTableNameReference tableNameReference)
		{
			// Tables without an alias are skipped. For a repeated alias, the last one visited
			// wins.
			if (!string.IsNullOrEmpty(tableNameReference.Alias))
			{
				mapping[tableNameReference.Alias] = tableNameReference.TableName.Name;
			}
		}
	}
}
