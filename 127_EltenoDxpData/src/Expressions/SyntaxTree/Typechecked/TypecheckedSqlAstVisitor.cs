/*
 * Provides a default depth-first walk over the type-checked SQL tree for visitors that return
 * nothing. Each Visit overload calls Accept on the node's children, and each child's Accept calls
 * back into the matching overload here. A subclass can therefore override one node type and still
 * reach everything below it. Optional parts such as aliases, clauses, join conditions and
 * post-aggregation expressions are null-checked before they are walked. Several overloads are not
 * virtual, so subclasses cannot change how those nodes are traversed.
 */
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[DoNotUseOutsideAssembly]
	internal abstract class TypecheckedSqlAstVisitor : ITypecheckedSqlAstVisitor
	{
		/// <summary>
		/// Children are visited in the order From, GroupBy, Where, then Select, not in the order
		/// the clauses are written. Only Select is assumed to be non-null.
		/// </summary>
		public virtual void Visit(TypecheckedSelectStatement selectStatement)
		{
			if (selectStatement.From != null)
			{
				selectStatement.From.Accept(this);
			}
			if (selectStatement.GroupBy != null)
			{
				selectStatement.GroupBy.Accept(this);
			}
			if (selectStatement.Where != null)
			{
				selectStatement.Where.Accept(this);
			}
			selectStatement.Select.Accept(this);
		}

		public virtual void Visit(TypecheckedGroupByClause groupByClause)
		{
			foreach (TypecheckedColumnExpression columnExpression in groupByClause.GroupByColumns)
			{
				columnExpression.Accept(this);
			}
		}

		/// <summary>
		/// This overload is generic over the constant's value type. Only the alias is visited,
		/// since a constant has no child expressions.
		/// </summary>
		public virtual void Visit<T>(TypecheckedConstant<T> constant)
		{
			if (constant.Alias != null)
			{
				constant.Alias.Accept(this);
			}
		}

		/// <summary>
		/// The table definition is visited before any unpivot expressions attached to the same
		/// clause.
		/// </summary>
		public virtual void Visit(TypecheckedFromClause fromClause)
		{
			fromClause.TableDefinition.Accept(this);
			foreach (TypecheckedUnpivotExpression unpivotExpression in fromClause.UnpivotExpressions)
			{
				unpivotExpression.Accept(this);
			}
		}

		/// <summary>
		/// The alias is visited before the operands here, while the comparison and subquery
		/// overloads further down visit it last.
		/// </summary>
		public virtual void Visit(TypecheckedBinaryOperator binaryOperator)
		{
			if (binaryOperator.Alias != null)
			{
				binaryOperator.Alias.Accept(this);
			}
			binaryOperator.LeftHandSide.Accept(this);
			binaryOperator.RightHandSide.Accept(this);
		}

		public virtual void Visit(TypecheckedUnaryOperator unaryOperator)
		{
			if (unaryOperator.Alias != null)
			{
				unaryOperator.Alias.Accept(this);
			}
			unaryOperator.Argument.Accept(this);
		}

		/// <summary>
		/// Arguments are walked before the OVER expressions. Both lists are iterated without a null
		/// check.
		/// </summary>
		public virtual void Visit(TypecheckedFunctionCall functionCall)
		{
			if (functionCall.Alias != null)
			{
				functionCall.Alias.Accept(this);
			}
			foreach (TypecheckedColumnExpression columnExpression in functionCall.Arguments)
			{
				columnExpression.Accept(this);
			}
			foreach (TypecheckedColumnExpression columnExpression2 in functionCall.OverExpressions)
			{
				columnExpression2.Accept(this);
			}
		}

		public virtual void Visit(TypecheckedSelectClause selectClause)
		{
			foreach (TypecheckedColumnExpression columnExpression in selectClause.Columns)
			{
				columnExpression.Accept(this);
			}
		}

		public virtual void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
		{
			if (searchComparisonOperator.Alias != null)
			{
				searchComparisonOperator.Alias.Accept(this);
			}
			searchComparisonOperator.First.Accept(this);
			searchComparisonOperator.Second.Accept(this);
		}

		public virtual void Visit(TypecheckedWhereClause whereClause)
		{
			whereClause.Statement.Accept(this);
		}

		public virtual void Visit(TypecheckedNullComparison nullComparison)
		{
			if (nullComparison.Alias != null)
			{
				nullComparison.Alias.Accept(this);
			}
			nullComparison.Expression.Accept(this);
		}

		public virtual void Visit(TypecheckedCast cast)
		{
			if (cast.Alias != null)
			{
				cast.Alias.Accept(this);
			}
			cast.Expression.Accept(this);
		}

		public virtual void Visit(TypecheckedColumnObject column)
		{
			if (column.Alias != null)
			{
				column.Alias.Accept(this);
			}
		}

		public virtual void Visit(TypecheckedHierarchyObject hierarchyObject)
		{
			if (hierarchyObject.Alias != null)
			{
				hierarchyObject.Alias.Accept(this);
			}
		}

		/// <summary>
		/// Unlike the other object nodes, this overload visits nothing, not even the view's alias.
		/// </summary>
		public virtual void Visit(TypecheckedViewObject viewObject)
		{
		}

		public virtual void Visit(TypecheckedHierarchyStatement hierarchyStatement)
		{
			foreach (TypecheckedColumnExpression columnExpression in hierarchyStatement.Levels)
			{
				columnExpression.Accept(this);
			}
			if (hierarchyStatement.BaseHierarchy != null)
			{
				hierarchyStatement.BaseHierarchy.Accept(this);
			}
		}

		public virtual void Visit(TypecheckedSelectionObject selectionObject)
		{
			if (selectionObject.Alias != null)
			{
				selectionObject.Alias.Accept(this);
			}
		}

		/// <summary>
		/// This overload is empty and not virtual, so every Alias.Accept call above stops here, and
		/// subclasses cannot override it.
		/// </summary>
		public void Visit(TypecheckedAlias alias)
		{
		}

		/// <summary>
		/// Visits the listed columns, then the pivot column, then the value column. Like the two
		/// plot overloads below, it cannot be overridden.
		/// </summary>
		public void Visit(TypecheckedUnpivotExpression unpivotExpression)
		{
			foreach (TypecheckedColumnObject columnObject in unpivotExpression.Columns)
			{
				columnObject.Accept(this);
			}
			unpivotExpression.PivotColumn.Accept(this);
			unpivotExpression.ValueColumn.Accept(this);
		}

		public void Visit(TypecheckedContinuousPlotExpression continuousPlotExpression)
		{
			foreach (TypecheckedPostAggregatingExpression postAggregatingExpression in continuousPlotExpression.Expressions)
			{
				postAggregatingExpression.Accept(this);
			}
		}

		public void Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression)
		{
			foreach (TypecheckedColumnExpression columnExpression in categoricalPlotExpression.HierarchyStatement)
			{
				columnExpression.Accept(this);
			}
		}

		/// <summary>
		/// Sort specifications are leaves in this walk, so an ORDER BY clause dispatches each one
		/// and visits nothing below it.
		/// </summary>
		public virtual void Visit(TypeCheckedSortSpecification sortSpecification)
		{
		}

		public virtual void Visit(TypeCheckedNullConstant nullConstant)
		{
			if (nullConstant.Alias != null)
			{
				nullConstant.Alias.Accept(this);
			}
		}

		public virtual void Visit(TypeCheckedOrderByClause orderByClause)
		{
			foreach (TypeCheckedSortSpecification sortSpecification in orderByClause.SortSpecifications)
			{
				sortSpecification.Accept(this);
			}
		}

		/// <summary>
		/// Both sides are always walked, left first. The condition is null-checked because a join
		/// may have none.
		/// </summary>
		public virtual void Visit(TypeCheckedJoinDefinition joinDefinition)
		{
			joinDefinition.Left.Accept(this);
			joinDefinition.Right.Accept(this);
			if (joinDefinition.Condition != null)
			{
				joinDefinition.Condition.Accept(this);
			}
		}

		/// <summary>
		/// Matches are visited per index as left column, right column, then alias. With two matches
		/// the order is LeftMatches[0], RightMatches[0], Aliases[0], LeftMatches[1],
		/// RightMatches[1], Aliases[1]. The loop is bounded only by LeftMatches.Count, so the other
		/// two lists need at least that many items, or the indexer throws.
		/// </summary>
		public virtual void Visit(TypeCheckedUnionDefinition unionDefinition)
		{
			unionDefinition.Left.Accept(this);
			unionDefinition.Right.Accept(this);
			for (int i = 0; i < unionDefinition.LeftMatches.Count; i++)
			{
				unionDefinition.LeftMatches[i].Accept(this);
				unionDefinition.RightMatches[i].Accept(this);
				unionDefinition.Aliases[i].Accept(this);
			}
			if (unionDefinition.Alias != null)
			{
				unionDefinition.Alias.Accept(this);
			}
		}

		/// <summary>
		/// For each column, its values are visited before its alias. The alias of the whole table
		/// comes last.
		/// </summary>
		public virtual void Visit(TypeCheckedInlineTableDefinition inlineTableDefinition)
		{
			foreach (TypeCheckedInlineTableDefinition.Column column in inlineTableDefinition.Columns)
			{
				foreach (TypecheckedColumnExpression columnExpression in column.Values)
				{
					columnExpression.Accept(this);
				}
				column.Alias.Accept(this);
			}
			if (inlineTableDefinition.Alias != null)
			{
				inlineTableDefinition.Alias.Accept(this);
			}
		}

		/// <summary>
		/// The inner select statement is walked in full before the subquery's own alias.
		/// </summary>
		public virtual void Visit(TypeCheckedSubQuery subQuery)
		{
			subQuery.Query.Accept(this);
			if (subQuery.Alias != null)
			{
				subQuery.Alias.Accept(this);
			}
		}

		public virtual void Visit(TypeCheckedCreateViewExpression createViewExpression)
		{
			createViewExpression.Query.Accept(this);
		}

		public virtual void Visit(TypecheckedScalarSubQuery subQuery)
		{
			subQuery.Query.Accept(this);
			if (subQuery.Alias != null)
			{
				subQuery.Alias.Accept(this);
			}
		}

		public virtual void Visit(TypecheckedInComparison inComparison)
		{
			inComparison.LeftHandSide.Accept(this);
			foreach (TypecheckedColumnExpression columnExpression in inComparison.RightHandSide)
			{
				columnExpression.Accept(this);
			}
			if (inComparison.Alias != null)
			{
				inComparison.Alias.Accept(this);
			}
		}

		/// <summary>
		/// Here Rhs is a single node accepted as a whole, whereas the tuples overload below walks a
		/// list of tuples.
		/// </summary>
		public virtual void Visit(TypeCheckedSelectTupleComparison inComparison)
		{
			foreach (TypecheckedColumnExpression columnExpression in inComparison.Lhs)
			{
				columnExpression.Accept(this);
			}
			inComparison.Rhs.Accept(this);
			if (inComparison.Alias != null)
			{
				inComparison.Alias.Accept(this);
			}
		}

		/// <summary>
		/// For lhs (a, b) and rhs ((1, 2), (3, 4)), the visits go a, b, 1, 2, 3, 4, and then the
		/// alias if there is one.
		/// </summary>
		public virtual void Visit(TypeCheckedTuplesComparison inComparison)
		{
			foreach (TypecheckedColumnExpression columnExpression in inComparison.Lhs)
			{
				columnExpression.Accept(this);
			}
			foreach (ImmutableList<TypecheckedColumnExpression> rhsTuple in inComparison.Rhs)
			{
				foreach (TypecheckedColumnExpression columnExpression2 in rhsTuple)
				{
					columnExpression2.Accept(this);
				}
			}
			if (inComparison.Alias != null)
			{
				inComparison.Alias.Accept(this);
			}
		}

		public virtual void Visit(TypecheckedLowLevelColumnExpression expression)
		{
			if (expression.Alias != null)
			{
				expression.Alias.Accept(this);
			}
		}

		/// <summary>
		/// Expression may be null, and then only the alias is visited.
		/// </summary>
		public virtual void Visit(TypecheckedPostAggregatingExpression postAggregatingExpression)
		{
			if (postAggregatingExpression.Expression != null)
			{
				postAggregatingExpression.Expression.Accept(this);
			}
			if (postAggregatingExpression.Alias != null)
			{
				postAggregatingExpression.Alias.Accept(this);
			}
		}

		public virtual void Visit(TypeCheckedColumnNames columnNames)
		{
			if (columnNames.Alias != null)
			{
				columnNames.Alias.Accept(this);
			}
		}

		public virtual void Visit(TypeCheckedSubsets subsets)
		{
			if (subsets.Alias != null)
			{
				subsets.Alias.Accept(this);
			}
		}
	}
}
