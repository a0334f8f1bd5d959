/*
 * Builds the join of a fact table with the dimension tables reached through relation paths. Each
 * table gets a unique alias from the shared naming context. Callers register paths with
 * GetTableAliasAndRegisterDimensionTable and then take the combined join from GetJoinExpression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Loader
{
	[DoNotUseOutsideAssembly]
	internal sealed class ExpandedVirtualJoinView
	{
		private readonly TableAliasNamingContext namingContext;
		private readonly SqlTableNameReference factTable;
		private readonly List<VirtualJoinViewJoin> requiredJoins = new List<VirtualJoinViewJoin>();

		public ExpandedVirtualJoinView(string factTableName, TableAliasNamingContext namingContext)
		{
			this.namingContext = namingContext;
			string factTableAlias = namingContext.GetUniqueName(factTableName);
			factTable = SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(factTableName), factTableAlias);
		}

		internal string GetTableAliasAndRegisterDimensionTable(string[] relationPath, DataRelationSchemaCollection dataRelations)
		{
			if (relationPath.Length == 0)
			{
				return factTable.Alias;
			}

			// A path that was registered before is not joined again.
			VirtualJoinViewJoin existingJoin = requiredJoins.SingleOrDefault(join => join.RelationPath.SequenceEqual(relationPath));
			if (existingJoin != null)
			{
				return existingJoin.LeftTableAlias;
			}

			// Parent paths are registered first by recursion. For path [r1, r2], [r1] is resolved
			// first and then a join for r2 is added, so parent joins come before child joins in
			// the list.
			string[] parentRelation = relationPath.Take(relationPath.Length - 1).ToArray();
			string leftTableAlias = GetTableAliasAndRegisterDimensionTable(parentRelation, dataRelations);

			DataRelationSchema relation = dataRelations[relationPath.Last()];
			string rightTableAlias = namingContext.GetUniqueName(relation.LeftTable.Name);

			requiredJoins.Add(new VirtualJoinViewJoin(relationPath, relation, leftTableAlias, rightTableAlias));

			return rightTableAlias;
		}

		internal SqlTableReference GetJoinExpression()
		{
			// Folds the joins onto the fact table in registration order. With no joins registered,
			// the fact table reference is returned alone.
			return requiredJoins.Aggregate((SqlTableReference)factTable,
			                               (previousExpression, join) => join.CreateJoin(previousExpression));
		}
	}
}
