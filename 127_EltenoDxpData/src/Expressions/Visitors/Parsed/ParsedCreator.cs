/*
 * Rewrites an immutable parsed SQL syntax tree bottom-up. Each Visit overload first runs
 * VisitChild on the node's children, and VisitChild hands each child to a fresh creator from
 * GetNewCreator. If any child came back as a different object, the node is rebuilt around the new
 * children while its other fields are kept. The node then passes through the matching virtual
 * Replace hook, whose default returns it unchanged, and the outcome is stored in Result.
 * Subclasses change the tree by overriding Replace (or a virtual Visit), and ApplyReplacers chains
 * several creators over one tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;



namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// A creator instance handles one node: after Accept, Result holds that node's rewrite and
	/// AstModified tells whether any direct child was replaced.
	/// </summary>
	internal abstract class ParsedCreator : IParsedSqlAstVisitor
	{
		/// <summary>
		/// Called once per visited child, so every child is handled by a separate instance and its
		/// change flag stays out of the parent's flag.
		/// </summary>
		public abstract ParsedCreator GetNewCreator();
		/// <summary>
		/// Set by VisitChild when a child's rewrite differs by reference from the child. It is only
		/// ever OR-ed and never reset, so it covers every VisitChild call made through this
		/// instance.
		/// </summary>
		private bool childCreated;
		/// <summary>
		/// Output of the last Visit on this instance; it is null until a node has been accepted.
		/// </summary>
		private ParsedSqlAst result;

		public ParsedSqlAst Result
		{
			get { return result; }
			protected set { result = value; }
		}

		/// <summary>
		/// Reports only whether a direct child was replaced. If the root's own Replace returns a
		/// new node while all children are unchanged, this stays false.
		/// </summary>
		public bool AstModified { get { return childCreated; } }

		/// <summary>
		/// Visitors override this to say if they handle PostAggregatingExpressions.
		/// </summary>
		protected virtual bool VisitPostAggreagationExpression { get { return false; } }

		/// <summary>
		/// Marks that some child was changed/created when visiting it
		/// </summary>
		protected bool ChildCreated
		{
			get { return childCreated; }
		}

		/// <summary>
		/// Runs the creators in sequence, each on the previous creator's output. For [A, B], A
		/// rewrites the tree and B then visits A's result. The cast throws if a creator turns the
		/// root into a node that is not a T.
		/// </summary>
		public static T ApplyReplacers<T>(T ast, IEnumerable<ParsedCreator> creators)
			where T : ParsedSqlAst
		{
			foreach (var c in creators)
			{
				ast.Accept(c);
				ast = (T) c.Result;
			}
			return ast;
		}

		/// <summary>
		/// Children are visited in the order select, from, group by, where, order by, which is not
		/// the order of the constructor's arguments. The order matters only for when each child
		/// creator runs.
		/// </summary>
		public virtual void Visit(ParsedSelectStatement selectStatement)
		{
			var selectClause = VisitChild(selectStatement.SelectClause);
			var fromClause = VisitChild(selectStatement.FromClause);
			var groupByClause = VisitChild(selectStatement.GroupByClause);
			var whereClause = VisitChild(selectStatement.WhereClause);
			var orderByClause = VisitChild(selectStatement.OrderByClause);
			// The statement is rebuilt only when at least one clause came back as a new object.
			// Otherwise the same instance reaches Replace, so unchanged subtrees are shared with
			// the input.
			if (childCreated)
				selectStatement = new ParsedSelectStatement(selectClause, fromClause, whereClause, groupByClause, orderByClause);
			result = Replace(selectStatement);
		}

		public void Visit(ParsedGroupByClause groupByClause)
		{
			// ToList forces every column to be visited before childCreated is tested; a lazy
			// Select would leave the flag unset at that point.
			List<ParsedSelectItem> newGroupByItems = groupByClause.GroupByColumns.Select(this.VisitChild).ToList();
			if (childCreated)
				groupByClause = new ParsedGroupByClause(newGroupByItems);
			result = Replace(groupByClause);
		}

		/// <summary>
		/// A constant has no child except its alias, so the constant is rebuilt only when the alias
		/// was replaced; its value and type are copied as they are.
		/// </summary>
		public void Visit<TValue>(ParsedConstant<TValue> constant)
		{
			var alias = VisitChild(constant.Alias);
			if (childCreated)
				constant = new ParsedConstant<TValue>(constant.Value, constant.DataType, alias, constant.LayoutInformation);
			result = Replace(constant);
		}

		public void Visit(ParsedFromClause fromClause)
		{
			// Unpivot expressions go through VisitChildren, which returns a new List. Because of
			// this the rebuilt clause never holds the original sequence object.
			var newTable = VisitChild(fromClause.SourceTables);
			var newUnpivotExpressions = VisitChildren(fromClause.UnpivotExpressions);
			if (childCreated)
				fromClause = new ParsedFromClause(newTable, newUnpivotExpressions);
			result = Replace(fromClause);
		}

		/// <summary>
		/// Virtual, unlike most overloads, so a subclass can take over the traversal of binary
		/// operators entirely.
		/// </summary>
		public virtual void Visit(ParsedBinaryOperator op)
		{
			var left = VisitChild(op.LeftHandSide);
			var right = VisitChild(op.RightHandSide);
			var alias = VisitChild(op.Alias);
			if (childCreated)
				op = new ParsedBinaryOperator(op.OperatorSymbol, left, right, alias, op.LayoutInformation);
			result = Replace(op);
		}

		public void Visit(ParsedUnaryOperator op)
		{
			var arg = VisitChild(op.Argument);
			var alias = VisitChild(op.Alias);
			if (childCreated)
				op = new ParsedUnaryOperator(op.Operator, arg, alias, op.LayoutInformation);
			result = Replace(op);
		}

		public virtual void Visit(ParsedFunctionCall fc)
		{
			var alias = VisitChild(fc.Alias);

			var argsBuilder = new ParsedExpressionListBuilder<ParsedSelectItem>();
			foreach (var a in fc.Arguments)
				argsBuilder.Add(VisitChild(a));
			// Separators are copied from the original argument list, so layout between arguments
			// survives even when arguments are replaced.
			argsBuilder.AddSeparators(fc.Arguments.Separators);

			// The capacity is taken from the original OVER list; its items are visited in order,
			// and a null item stays null because VisitChild returns null for it.
			var newOver = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(fc.OverExpressions.Count);
			foreach (var o in fc.OverExpressions)
				newOver.Add(VisitChild(o));

			var rewrite = fc;
			if (childCreated)
				rewrite = new ParsedFunctionCall(fc.Namespace, fc.FunctionName, fc.LeftParenLayout, fc.DistinctLayout, argsBuilder.Build(), fc.RightParenLayout, newOver.Build(), fc.OverLayout, alias, fc.LayoutInformation, fc.Cache, fc.DisableOverOptimizations);
			// Both the rebuilt call and the untouched original reach the hook. With no change the
			// two are the same object. The default two-argument Replace forwards only the
			// rewritten call to the one-argument overload.
			result = Replace(rewrite, fc);
		}

		public void Visit(ParsedSelectClause selectClause)
		{
			var newSelectItems = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(selectClause.Columns.Count);
			foreach (var s in selectClause.Columns)
				newSelectItems.Add(VisitChild(s));
			if (childCreated)
				selectClause = new ParsedSelectClause(newSelectItems.Build(), selectClause.Cached, selectClause.NotAggregated, selectClause.Distinct, selectClause.TopClause);
			result = Replace(selectClause);
		}

		public void Visit(ParsedSearchComparisonOperator comparisonOperator)
		{
			var first = VisitChild(comparisonOperator.First);
			var second = VisitChild(comparisonOperator.Second);
			var alias = VisitChild(comparisonOperator.Alias);
			if (childCreated)
				comparisonOperator = new ParsedSearchComparisonOperator(comparisonOperator.Operator, first, second, alias, comparisonOperator.LayoutInformation);

			result = Replace(comparisonOperator);
		}

		/// <summary>
		/// Virtual so a subclass can rewrite the whole filter. The default wraps the visited
		/// condition in a new where clause only when it changed.
		/// </summary>
		public virtual void Visit(ParsedWhereClause whereClause)
		{
			var newItem = VisitChild(whereClause.Statement);
			if (childCreated)
				whereClause = new ParsedWhereClause(newItem);
			result = Replace(whereClause);
		}

		public void Visit(ParsedNullComparison comp)
		{
			var expr = VisitChild(comp.Expression);
			var alias = VisitChild(comp.Alias);
			if (childCreated)
				comp = new ParsedNullComparison(expr, comp.CheckForNotNull, alias, comp.LayoutInformation, comp.NotLayout, comp.NullLayout);

			result = Replace(comp);
		}

		public void Visit(ParsedCast cast)
		{
			var expr = VisitChild(cast.Expression);
			var alias = VisitChild(cast.Alias);
			if (childCreated)
				cast = new ParsedCast(expr, cast.ResultingDataType, alias, cast.LayoutInformation, cast.AsLayout);

			result = Replace(cast);
		}

		public void Visit(ParsedWhenClause whenClause)
		{
			var ifw = VisitChild(whenClause.IfExpression);
			var thenw = VisitChild(whenClause.ResultExpression);
			if (childCreated)
				whenClause = new ParsedWhenClause(ifw, thenw, whenClause.Layout, whenClause.ThenLayout);

			result = Replace(whenClause);
		}


		public void Visit(ParsedSimpleCase sc)
		{
			var expr = VisitChild(sc.Expression);
			var whenClauses = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedWhenClause>(sc.WhenClauses.Count);
			foreach (var w in sc.WhenClauses)
				whenClauses.Add(VisitChild(w));
			var elseClause = VisitChild(sc.ElseClause);
			var alias = VisitChild(sc.Alias);
			if (childCreated)
				sc = new ParsedSimpleCase(expr, whenClauses.Build(), elseClause, alias, sc.LayoutInformation, sc.ElseLayout, sc.EndLayout);

			result = Replace(sc);
		}

		public void Visit(ParsedSearchedCase sc)
		{
			var whenClauses = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedWhenClause>(sc.WhenClauses.Count);
			foreach (var w in sc.WhenClauses)
				whenClauses.Add(VisitChild(w));
			var elseClause = VisitChild(sc.ElseClause);
			var alias = VisitChild(sc.Alias);
			// IsIf and the layout data are copied unchanged; only the visited clauses, ELSE branch
			// and alias are new.
			if (childCreated)
				sc = new ParsedSearchedCase(whenClauses.Build(), elseClause, sc.IsIf, alias, sc.LayoutInformation, sc.ElseLayout, sc.EndLayout);

			result = Replace(sc);
		}

		public void Visit(ParsedColumnObject column)
		{
			var alias = VisitChild(column.Alias);
			// The column name is not a child node; only the alias can trigger a rebuild here.
			if (childCreated)
				column = new ParsedColumnObject(column.QualifiedColumnName, alias, column.LayoutInformation, column.DotLayout, column.SecondPartLayout);

			result = Replace(column);
		}

		public void Visit(ParsedHierarchyObject hierarchy)
		{
			var alias = VisitChild(hierarchy.Alias);
			if (childCreated)
				hierarchy = new ParsedHierarchyObject(hierarchy.Namespace, hierarchy.Name, alias, hierarchy.LayoutInformation);

			result = Replace(hierarchy);
		}

		public void Visit(ParsedViewObject viewObject)
		{
			var alias = VisitChild(viewObject.Alias);
			if (childCreated)
				viewObject = new ParsedViewObject(viewObject.MainTableName, alias);

			result = Replace(viewObject);
		}

		public void Visit(ParsedHierarchyStatement hierarchy)
		{
			var levels = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(hierarchy.Levels.Count);
			foreach (var l in hierarchy.Levels)
				levels.Add(VisitChild(l));
			var baseHierarchy = VisitChild(hierarchy.BaseHierarchy);
			if (childCreated)
				hierarchy = new ParsedHierarchyStatement(hierarchy.Name, hierarchy.Type, levels.Build(), baseHierarchy);

			result = Replace(hierarchy);
		}

		public void Visit(ParsedSelectionObject selectionObject)
		{
			var alias = VisitChild(selectionObject.Alias);
			if (childCreated)
				selectionObject = new ParsedSelectionObject(selectionObject.Name, selectionObject.TableName, alias, selectionObject.LayoutInformation);

			result = Replace(selectionObject);
		}

		/// <summary>
		/// An alias has no children, so it only passes through Replace. This is also what runs
		/// whenever another node visits its alias.
		/// </summary>
		public void Visit(ParsedAlias alias)
		{
			result = Replace(alias);
		}

		public void Visit(ParsedUnpivotExpression unpivot)
		{
			var value = VisitChild(unpivot.ValueColumn);
			var pivot = VisitChild(unpivot.PivotColumn);
			// As with group by, ToList visits every column eagerly so the flag is final before the
			// check.
			var columns = unpivot.Columns.Select(VisitChild).ToList();

			if (childCreated)
				unpivot = new ParsedUnpivotExpression(value, pivot, columns);
			result = Replace(unpivot);
		}

		public void Visit(ParsedContinuousPlotExpression continuousPlotExpression)
		{
			ParsedExpressionListBuilder<ParsedPostAggregatingExpression> newExpr = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>(continuousPlotExpression.Expressions.Select(VisitChild));
			if (childCreated)
				continuousPlotExpression = new ParsedContinuousPlotExpression(newExpr.Build());
			result = Replace(continuousPlotExpression);
		}

		public void Visit(ParsedCategoricalPlotExpression categoricalPlotExpression)
		{
			ParsedExpressionListBuilder<ParsedSelectItem> newExpr = new ParsedExpressionListBuilder<ParsedSelectItem>();
			// Separators are added before the visited items, mirroring the original list's layout.
			newExpr.AddSeparators(categoricalPlotExpression.HierarchyStatement.Separators);
			foreach (ParsedSelectItem e in categoricalPlotExpression.HierarchyStatement)
				newExpr.Add(VisitChild(e));
			if (childCreated)
				categoricalPlotExpression = new ParsedCategoricalPlotExpression(categoricalPlotExpression.LeftBracketLayout, categoricalPlotExpression.NestingMode, newExpr.Build(), categoricalPlotExpression.RightBracketLayout);
			result = Replace(categoricalPlotExpression);
		}

		public void Visit(ParsedOrderByClause orderByClause)
		{
			var specs = orderByClause.SortSpecifications.Select(VisitChild).ToList();
			if (childCreated)
				orderByClause = new ParsedOrderByClause(specs);
			result = Replace(orderByClause);
		}

		/// <summary>
		/// The sort specification's contents are not descended into; only Replace can change it.
		/// </summary>
		public void Visit(ParsedSortSpecification sortSpecification)
		{
			result = Replace(sortSpecification);
		}

		public void Visit(ParsedNullConstant nullConstant)
		{
			var alias = VisitChild(nullConstant.Alias);
			if (childCreated)
				nullConstant = new ParsedNullConstant(alias, nullConstant.LayoutInformation);
			result = Replace(nullConstant);
		}

		/// <summary>
		/// Virtual so a subclass can stop descent into nested scalar queries or handle them itself.
		/// </summary>
		public virtual void Visit(ParsedScalarSubQuery subQuery)
		{
			var query = VisitChild(subQuery.Query);
			var alias = VisitChild(subQuery.Alias);
			if (childCreated)
				subQuery = new ParsedScalarSubQuery(query, alias, subQuery.LayoutInformation);
			result = Replace(subQuery);
		}

		public void Visit(ParsedJoinDefinition joinDefinition)
		{
			var newLeftTable = VisitChild(joinDefinition.Left);
			var newRightTable = VisitChild(joinDefinition.Right);
			var newCondition = VisitChild(joinDefinition.Condition);
			var alias = VisitChild(joinDefinition.Alias);
			if (childCreated)
				joinDefinition = new ParsedJoinDefinition(newLeftTable, newRightTable, joinDefinition.JoinType, newCondition, alias);
			result = Replace(joinDefinition);
		}

		public void Visit(ParsedUnionDefinition unionDefinition)
		{
			var leftMatches = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(unionDefinition.LeftMatches.Count);
			var rightMatches = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(unionDefinition.LeftMatches.Count);
			var aliases = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedAlias>(unionDefinition.LeftMatches.Count);
			// One loop indexes LeftMatches, RightMatches and Aliases together using the left
			// count. The three lists are therefore expected to have the same length.
			for (int i = 0; i < unionDefinition.LeftMatches.Count; i++)
			{
				leftMatches.Add(VisitChild(unionDefinition.LeftMatches[i]));
				rightMatches.Add(VisitChild(unionDefinition.RightMatches[i]));
				aliases.Add(VisitChild(unionDefinition.Aliases[i]));
			}

			// The matched columns are visited before the two source tables and the union's own
			// alias.
			var newLeftTable = VisitChild(unionDefinition.Left);
			var newRightTable = VisitChild(unionDefinition.Right);
			var alias = VisitChild(unionDefinition.Alias);
			if (childCreated)
				unionDefinition = new ParsedUnionDefinition(newLeftTable, newRightTable, unionDefinition.UnionType, leftMatches.Build(),
				                                            rightMatches.Build(), aliases.Build(), alias);
			result = Replace(unionDefinition);
		}

		public void Visit(ParsedInlineTableDefinition inlineTableDefinition)
		{
			var newColumns = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedInlineTableDefinition.Column>(inlineTableDefinition.Columns.Count);
			foreach (var col in inlineTableDefinition.Columns)
			{
				var newValues = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(col.Values.Count);
				foreach (var c in col.Values)
					newValues.Add(VisitChild(c));
				var alias = VisitChild(col.Alias);
				// childCreated is cumulative across columns. Once any earlier value or alias
				// changed, each later column is also rebuilt as a new Column object from its
				// visited values, even if nothing in it changed.
				var newColumn = childCreated ? new ParsedInlineTableDefinition.Column(newValues.Build(), alias) : col;
				newColumns.Add(newColumn);
			}

			// The table's own alias is visited after all columns, and any change anywhere rebuilds
			// the definition.
			var alias2 = VisitChild(inlineTableDefinition.Alias);

			if (childCreated)
				inlineTableDefinition = new ParsedInlineTableDefinition(newColumns.Build(), alias2);
			result = Replace(inlineTableDefinition);
		}

		public void Visit(ParsedSubQuery subQuery)
		{
			var query = VisitChild(subQuery.Query);
			var alias = VisitChild(subQuery.Alias);
			if (childCreated)
				subQuery = new ParsedSubQuery(query, alias);
			result = Replace(subQuery);
		}

		public void Visit(ParsedInComparison inComparison)
		{
			var left = VisitChild(inComparison.LeftHandSide);
			var right = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(inComparison.RightHandSide.Count);
			foreach (var s in inComparison.RightHandSide)
				right.Add(VisitChild(s));
			var alias = VisitChild(inComparison.Alias);
			if (childCreated)
				inComparison = new ParsedInComparison(left, right.Build(), inComparison.CheckForNotIn, alias, inComparison.LayoutInformation, inComparison.NotLayout);

			result = Replace(inComparison);
		}

		public void Visit(ParsedSelectTupleComparison comparison)
		{
			// The right-hand side is visited before the left-hand list. This only affects the
			// order in which child creators run.
			var rhs = VisitChild(comparison.Rhs);
			var lhs = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(comparison.Lhs.Count);
			foreach (var s in comparison.Lhs)
				lhs.Add(VisitChild(s));
			var alias = VisitChild(comparison.Alias);
			if (childCreated)
				comparison = new ParsedSelectTupleComparison(lhs.Build(), rhs, comparison.IsNot, alias, comparison.LayoutInformation);

			result = Replace(comparison);
		}

		public void Visit(ParsedTuplesComparison comparison)
		{
			var lhs = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(comparison.Lhs.Count);
			foreach (var s in comparison.Lhs)
				lhs.Add(VisitChild(s));
			var rhs = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ParsedSelectItem>>(comparison.Rhs.Count);
			foreach (var t in comparison.Rhs)
			{
				// Each right-hand tuple is rebuilt into a new list whether or not its items
				// changed. Change detection still relies on childCreated, so the comparison is
				// rebuilt only if some item or the alias was replaced.
				var tuple = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>();
				foreach (var s in t)
				{
					tuple.Add(VisitChild(s));
				}
				rhs.Add(tuple.Build());
			}
			var alias = VisitChild(comparison.Alias);
			if (childCreated)
				comparison = new ParsedTuplesComparison(lhs.Build(), rhs.Build(), comparison.IsNot, alias, comparison.LayoutInformation);

			result = Replace(comparison);
		}

		public void Visit(ParsedLowLevelColumnExpression lowLevelExpression)
		{
			var alias = VisitChild(lowLevelExpression.Alias);
			if (childCreated)
				lowLevelExpression = new ParsedLowLevelColumnExpression(lowLevelExpression.LowLevelExpression, lowLevelExpression.ReturnType, alias, lowLevelExpression.LayoutInformation);
			result = Replace(lowLevelExpression);
		}

		public virtual void Visit(ParsedPostAggregatingExpression postAggregatingExpression)
		{
			var expr = VisitChild(postAggregatingExpression.Expression);
			var postAggregationExpressions = postAggregatingExpression.PostAggregationExpressions;
			// Post-aggregation expressions are visited only when a subclass opts in through
			// VisitPostAggreagationExpression. Otherwise the original list is reused even when the
			// node is rebuilt because its expression or alias changed.
			if (VisitPostAggreagationExpression)
			{
				var postAggregationExpr = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>();
				foreach (var e in postAggregatingExpression.PostAggregationExpressions)
				{
					postAggregationExpr.Add(VisitChild(e));
				}
				postAggregationExpressions = postAggregationExpr.Build();
			}
			var alias = VisitChild(postAggregatingExpression.Alias);
			if (childCreated)
				postAggregatingExpression = new ParsedPostAggregatingExpression(expr, postAggregatingExpression.ThenTokens, postAggregationExpressions, alias);
			result = Replace(postAggregatingExpression);
		}

		public void Visit(ParsedCreateViewExpression createViewExpression)
		{
			var query = VisitChild(createViewExpression.Query);

			// Only the query is visited; the view name is kept.
			if (childCreated)
				createViewExpression = new ParsedCreateViewExpression(createViewExpression.ViewName, query);

			result = Replace(createViewExpression);
		}

		public void Visit(ParsedColumnNames columnNames)
		{
			var newCn = columnNames;
			var newAlias = VisitChild(columnNames.Alias);

			// Column-name lists and subsets have only an alias as a child, so they follow the same
			// alias-only rebuild pattern as columns and constants.
			if (childCreated)
				newCn = new ParsedColumnNames(newAlias, columnNames.LayoutInformation);

			result = Replace(newCn);
		}

		public void Visit(ParsedSubsets subsets)
		{
			var newS = subsets;
			var newAlias = VisitChild(subsets.Alias);

			if (childCreated)
				newS = new ParsedSubsets(newAlias, subsets.LayoutInformation);

			result = Replace(newS);
		}

		/// <summary>
		/// The Replace overloads are the extension points: each receives the node after its
		/// children were processed and returns what the parent will see. Returning the argument
		/// means no change, and returning any other object marks the parent's childCreated.
		/// </summary>
		protected virtual ParsedSqlAst Replace(ParsedAlias old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedBinaryOperator old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedCast old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedColumnObject old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace<T>(ParsedConstant<T> old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedFromClause old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedFunctionCall old)
		{
			return old;
		}

		/// <summary>
		/// Overrides can compare rewritten with original to tell a child-driven rebuild from an
		/// untouched call.
		/// </summary>
		protected virtual ParsedSqlAst Replace(ParsedFunctionCall rewritten, ParsedFunctionCall original)
		{
			return Replace(rewritten);
		}

		protected virtual ParsedSqlAst Replace(ParsedGroupByClause old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedHierarchyObject old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedHierarchyStatement old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedNullComparison old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSearchComparisonOperator old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSearchedCase old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSelectClause old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSelectionObject old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSelectStatement old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSimpleCase old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedUnaryOperator old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedUnpivotExpression old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedWhenClause old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedWhereClause old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedViewObject old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedContinuousPlotExpression old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedCategoricalPlotExpression old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedOrderByClause old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSortSpecification old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedNullConstant old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedScalarSubQuery old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedInComparison old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSelectTupleComparison old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedTuplesComparison old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedLowLevelColumnExpression old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedPostAggregatingExpression old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSubQuery old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedCreateViewExpression old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedJoinDefinition old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedUnionDefinition old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedInlineTableDefinition old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedColumnNames old)
		{
			return old;
		}

		protected virtual ParsedSqlAst Replace(ParsedSubsets old)
		{
			return old;
		}

		/// <summary>
		/// The core of the traversal: it visits one child with a fresh creator and returns the
		/// creator's Result cast to the child's static type.
		/// </summary>
		protected T VisitChild<T>(T child)
			where T : ParsedSqlAst
		{
			// Optional children such as a missing alias or where clause are simply passed through
			// as null and never count as a change.
			if (child == null)
				return null;
			var creator = GetNewCreator();
			child.Accept(creator);
			// The cast throws InvalidCastException when a Replace override returns a node whose
			// type does not fit the slot, for example a non-alias where a ParsedAlias is expected.
			T result = (T)creator.Result;
			// Reference comparison: for a + b, if the left creator returns a new node then
			// childCreated becomes true and the operator is rebuilt with the new left and the
			// original right.
			childCreated |= child != result;
			return result;
		}

		private IEnumerable<T> VisitChildren<T>(IEnumerable<T> children)
			where T : ParsedSqlAst
		{
			// Capacity is taken from ICollection.Count when available, otherwise zero. The
			// sequence is enumerated once and all children are visited eagerly.
			var results = new List<T>((children as ICollection<T>)?.Count ?? 0);
			foreach (var e in children)
				results.Add(VisitChild(e));
			return results;
		}
	}
}
