/*
 * Rebuilds a typechecked SQL syntax tree from the bottom up and lets subclasses swap out single
 * nodes. Each Visit method passes every child to a fresh creator from GetNewCreator and collects
 * the children it gets back. Only when at least one of them is a different object does it build a
 * new typechecked node along with a matching parsed node, so the two trees stay in step. The node,
 * rebuilt or original, then goes to the matching virtual Replace hook, whose return value becomes
 * Result. Unchanged subtrees come back as the same instances, and ApplyReplacers runs several
 * creators over one tree in turn.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;
using ImmutableCollections = Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// An instance records the outcome of the node it last visited. childCreated is only ever ORed
	/// to true and never reset, so once it is set it stays true for any later visit on the same
	/// instance.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class TypecheckedCreator : ITypecheckedSqlAstVisitor
	{
		/// <summary>
		/// Node produced by the last Visit call after Replace ran; null until a Visit has run.
		/// </summary>
		private TypecheckedSqlAst result;

		/// <summary>
		/// Set by VisitChild and VisitChildNotNull when a child visit returns a different node from
		/// the one passed in. Each Visit checks it to decide whether to build a new node.
		/// </summary>
		private bool childCreated = false;

		/// <summary>
		/// Column origin handed to rebuilt function calls. It may be null, because
		/// CreatePreprocessorPropertiesColumnOrigin returns null when no preprocessor properties
		/// are used.
		/// </summary>
		private readonly ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin;

		/// <summary>
		/// Factory for the creator that visits one child. VisitChild calls it once per non-null
		/// child, so each child gets its own result and changed flag, and the subclass decides
		/// which Replace overrides and origin that child creator carries.
		/// </summary>
		public abstract TypecheckedCreator GetNewCreator();

		protected TypecheckedCreator(ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
		{
			this.preprocessorOrigin = preprocessorOrigin;
		}

		/// <summary>
		/// Returns an origin only when at least one of the document, table or column property
		/// collections is non-empty. For example, counts 0, 2, 0 give an origin and counts 0, 0, 0
		/// give null.
		/// </summary>
		internal static ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin CreatePreprocessorPropertiesColumnOrigin(UsedPreprocessorVariables usedPreprocessorVariables)
		{
			if (usedPreprocessorVariables.DocumentProperties.Count > 0 || usedPreprocessorVariables.TableProperties.Count > 0 || usedPreprocessorVariables.ColumnProperties.Count > 0)
			{
				return ColumnOrigin.PossiblyUsedPreprocessorProperties(usedPreprocessorVariables);
			}
			return null;
		}

		protected ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin PreprocessorOrigin
		{
			get
			{
				return preprocessorOrigin;
			}
		}

		/// <summary>
		/// Output of the last visit. It is the same instance as the input when neither the children
		/// nor Replace changed anything.
		/// </summary>
		public TypecheckedSqlAst Result
		{
			get
			{
				return result;
			}
		}

		/// <summary>
		/// True when some direct child visit returned a different node. A change made only by this
		/// node's own Replace is not shown here, because Replace does not touch childCreated.
		/// </summary>
		public bool AstModified
		{
			get
			{
				return childCreated;
			}
		}

		/// <summary>
		/// Innermost select statement around the node being visited, taken from the original tree.
		/// Visit(TypecheckedSelectStatement) sets it, and VisitChild copies it into each child
		/// creator.
		/// </summary>
		protected TypecheckedSelectStatement SurroundingSelectStatement { get; private set; }

		/// <summary>
		/// Runs the creators in sequence, each on the previous one's output, so order matters: the
		/// second creator sees nodes the first already replaced. The cast to T needs each creator's
		/// root result to still be a T. An empty sequence returns ast unchanged.
		/// </summary>
		public static T ApplyReplacers<T>(T ast, IEnumerable<TypecheckedCreator> creators) where T : TypecheckedSqlAst
		{
			foreach (TypecheckedCreator creator in creators)
			{
				ast.Accept(creator);
				ast = (T)(creator.Result);
			}
			return ast;
		}

		/// <summary>
		/// Children are visited in the order select, from, group by, where, order by, and any side
		/// effects of Replace overrides happen in that order.
		/// </summary>
		public void Visit(TypecheckedSelectStatement selectStatement)
		{
			// The outer statement is saved so it can be put back on the way out; while the clauses
			// are visited, their creators see this statement as the surrounding one.
			TypecheckedSelectStatement outerSelect = SurroundingSelectStatement;
			SurroundingSelectStatement = selectStatement;
			TypecheckedSelectClause selectClause = VisitChildNotNull(selectStatement.Select);
			TypecheckedFromClause fromClause = VisitChild(selectStatement.From);
			TypecheckedGroupByClause groupByClause = VisitChild(selectStatement.GroupBy);
			TypecheckedWhereClause whereClause = VisitChild(selectStatement.Where);
			TypeCheckedOrderByClause orderByClause = VisitChild(selectStatement.OrderBy);
			// Example: if a Replace deep inside WHERE returns a new node, the where creator
			// rebuilds its clause. VisitChild here then sees a different where clause, so this
			// statement is rebuilt too, keeping the original TableScope.
			if (childCreated)
			{
				// The parsed statement takes where before group by, unlike the visiting order.
				// Select is read without a null check; the other clauses may be null.
				selectStatement = new TypecheckedSelectStatement(new ParsedSelectStatement(selectClause.Parsed, fromClause == null ? null : fromClause.Parsed, whereClause == null ? null : whereClause.Parsed, groupByClause == null ? null : groupByClause.Parsed, orderByClause == null ? null : orderByClause.Parsed), selectClause, fromClause, whereClause, groupByClause, orderByClause, selectStatement.TableScope);
			}
			// Put back before Replace runs, so Replace(TypecheckedSelectStatement) sees the outer
			// statement, or null at the top level, rather than this one.
			SurroundingSelectStatement = outerSelect;
			result = Replace(selectStatement);
		}

		/// <summary>
		/// Group-by columns are rebuilt in their original order. The local result inside the loop
		/// shadows the field only within the loop body; the assignment after the loop writes the
		/// field.
		/// </summary>
		public void Visit(TypecheckedGroupByClause groupByClause)
		{
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedGroupByList = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(groupByClause.GroupByColumns.Count);
			List<ParsedSelectItem> parsedGroupBy = new List<ParsedSelectItem>(groupByClause.GroupByColumns.Count);
			foreach (TypecheckedColumnExpression column in groupByClause.GroupByColumns)
			{
				TypecheckedColumnExpression result = VisitChild(column);
				typecheckedGroupByList.Add(result);
				parsedGroupBy.Add(result.Parsed);
			}
			if (childCreated)
			{
				groupByClause = new TypecheckedGroupByClause(new ParsedGroupByClause(parsedGroupBy), typecheckedGroupByList.Build());
			}
			result = Replace(groupByClause);
		}

		/// <summary>
		/// Only the alias is a child here. When rebuilding, the value, data type and layout are
		/// copied from the parsed constant.
		/// </summary>
		public void Visit<TValue>(TypecheckedConstant<TValue> constant)
		{
			TypecheckedAlias typecheckedAlias = VisitChild(constant.Alias);
			if (childCreated)
			{
				constant = new TypecheckedConstant<TValue>(new ParsedConstant<TValue>(constant.Parsed.Value, constant.Parsed.DataType, typecheckedAlias == null ? null : typecheckedAlias.Parsed, constant.Parsed.LayoutInformation), typecheckedAlias, constant.ReturnType, constant.Properties, constant.MetaDataId, constant.ColumnOrigin);
			}
			result = Replace(constant);
		}

		public void Visit(TypecheckedFromClause fromClause)
		{
			// The table definition is required: VisitChildNotNull throws on a null one.
			TypeCheckedTableDefinition typecheckedTableDefinition = VisitChildNotNull(fromClause.TableDefinition);
			// VisitChildren returns a fully built list, so the unpivot expressions are visited
			// here, after the table definition, and null entries stay null.
			List<TypecheckedUnpivotExpression> unpivotExpressions = new List<TypecheckedUnpivotExpression>(VisitChildren(fromClause.UnpivotExpressions));
			List<ParsedUnpivotExpression> parsedFromClauses = new List<ParsedUnpivotExpression>(unpivotExpressions.Count);
			foreach (TypecheckedUnpivotExpression unpivotExpression in unpivotExpressions)
			{
				parsedFromClauses.Add(unpivotExpression.Parsed);
			}
			if (childCreated)
			{
				// The table definition's Parsed is cast to ParsedTableDefinition, so each
				// table-definition node must expose a parsed node of that type.
				fromClause = new TypecheckedFromClause(new ParsedFromClause((ParsedTableDefinition)typecheckedTableDefinition.Parsed, parsedFromClauses), typecheckedTableDefinition, unpivotExpressions);
			}
			result = Replace(fromClause);
		}

		/// <summary>
		/// Visits left, right, then alias. The operator symbol, implementation method, return type
		/// and metadata id are kept from the original.
		/// </summary>
		public void Visit(TypecheckedBinaryOperator op)
		{
			TypecheckedColumnExpression typecheckedLhs = VisitChild(op.LeftHandSide);
			TypecheckedColumnExpression typecheckedRhs = VisitChild(op.RightHandSide);
			TypecheckedAlias typecheckedAlias = VisitChild(op.Alias);
			if (childCreated)
			{
				// Both operands are dereferenced when rebuilding, so this path expects non-null
				// left and right sides.
				op = new TypecheckedBinaryOperator(new ParsedBinaryOperator(op.Parsed.OperatorSymbol, typecheckedLhs.Parsed, typecheckedRhs.Parsed, typecheckedAlias == null ? null : typecheckedAlias.Parsed, op.Parsed.LayoutInformation), typecheckedLhs, typecheckedRhs, op.ImplementationMethod, typecheckedAlias, op.ReturnType, op.MetaDataId);
			}
			result = Replace(op);
		}

		public void Visit(TypecheckedUnaryOperator op)
		{
			TypecheckedColumnExpression typecheckedChild = VisitChild(op.Argument);
			TypecheckedAlias typecheckedAlias = VisitChild(op.Alias);
			if (childCreated)
			{
				op = new TypecheckedUnaryOperator(new ParsedUnaryOperator(op.Parsed.Operator, typecheckedChild.Parsed, typecheckedAlias == null ? null : typecheckedAlias.Parsed, op.Parsed.LayoutInformation), typecheckedChild, op.ImplementationMethod, typecheckedAlias, op.ReturnType, op.MetaDataId);
			}
			result = Replace(op);
		}

		/// <summary>
		/// Visits the alias first, then the arguments, then the over expressions.
		/// </summary>
		public void Visit(TypecheckedFunctionCall fc)
		{
			// Alias
			TypecheckedAlias alias = VisitChild(fc.Alias);

			// Parameter values
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedArguments = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(fc.Arguments.Count);
			// The parsed argument list is built alongside the typechecked one, index for index, so
			// the two stay aligned.
			ParsedExpressionListBuilder<ParsedSelectItem> parsedArgs = new ParsedExpressionListBuilder<ParsedSelectItem>();

			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedOverExpressions;
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedOverExprs;

			foreach (TypecheckedColumnExpression arg in fc.Arguments)
			{
				TypecheckedColumnExpression newArg = VisitChild(arg);
				typecheckedArguments.Add(newArg);
				parsedArgs.Add(newArg.Parsed);
			}

			// Over expressions
			typecheckedOverExpressions = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(fc.OverExpressions.Count);
			parsedOverExprs = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(fc.OverExpressions.Count);
			foreach (TypecheckedColumnExpression overExpression in fc.OverExpressions)
			{
				TypecheckedColumnExpression newOver;
				// When ProcessOverExpressions returns false, the over expression is kept as the
				// same instance. Nothing inside it is replaced, and it never sets childCreated.
				if (ProcessOverExpressions(fc))
				{
					newOver = VisitChild(overExpression);
				}
				else
				{
					newOver = overExpression;
				}
				typecheckedOverExpressions.Add(newOver);
				parsedOverExprs.Add(newOver.Parsed);
			}

			if (childCreated)
			{
				// A rebuilt call gets this creator's PreprocessorOrigin, not the original call's
				// origin; the other typechecked properties are copied from fc.
				fc = new TypecheckedFunctionCall(new ParsedFunctionCall(fc.Parsed.Namespace, fc.Parsed.FunctionName, fc.Parsed.LeftParenLayout, fc.Parsed.DistinctLayout, parsedArgs.Build(), fc.Parsed.RightParenLayout, parsedOverExprs.Build(), null, alias == null ? null : alias.Parsed, null, fc.Parsed.Cache, fc.Parsed.DisableOverOptimizations), typecheckedArguments.Build(), typecheckedOverExpressions.Build(), alias, fc.ImplementationMethod, fc.ReturnType, fc.IsAggregating, fc.IsAggregatingOrConstant, fc.Properties, fc.MetaDataId, this.PreprocessorOrigin);
			}
			result = Replace(fc);
		}

		/// <summary>
		/// Only the column list can change; the Cached, NotAggregated, Distinct and TopClause
		/// values are copied from the original parsed clause.
		/// </summary>
		public void Visit(TypecheckedSelectClause selectClause)
		{
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedColumns = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(selectClause.Columns.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedSelectClause = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(selectClause.Columns.Count);
			foreach (TypecheckedColumnExpression selectItem in selectClause.Columns)
			{
				TypecheckedColumnExpression result = VisitChild(selectItem);
				typecheckedColumns.Add(result);
				parsedSelectClause.Add(result.Parsed);
			}
			if (childCreated)
			{
				selectClause = new TypecheckedSelectClause(new ParsedSelectClause(parsedSelectClause.Build(), selectClause.Parsed.Cached, selectClause.Parsed.NotAggregated, selectClause.Parsed.Distinct, selectClause.Parsed.TopClause), typecheckedColumns.Build());
			}
			result = Replace(selectClause);
		}

		public void Visit(TypecheckedSearchComparisonOperator op)
		{
			TypecheckedColumnExpression typecheckedLhs = VisitChild(op.First);
			TypecheckedColumnExpression typecheckedRhs = VisitChild(op.Second);
			TypecheckedAlias typecheckedAlias = VisitChild(op.Alias);
			if (childCreated)
			{
				op = new TypecheckedSearchComparisonOperator(new ParsedSearchComparisonOperator(op.Parsed.Operator, typecheckedLhs.Parsed, typecheckedRhs.Parsed, typecheckedAlias == null ? null : typecheckedAlias.Parsed, op.Parsed.LayoutInformation), typecheckedLhs, typecheckedRhs, op.ImplementationMethod, typecheckedAlias, op.ReturnType, op.MetaDataId);
			}
			result = Replace(op);
		}

		public void Visit(TypecheckedWhereClause whereClause)
		{
			// The where statement is required: a null one throws inside VisitChildNotNull.
			TypecheckedColumnExpression typecheckedMatchExpression = VisitChildNotNull(whereClause.Statement);
			if (childCreated)
			{
				whereClause = new TypecheckedWhereClause(new ParsedWhereClause(typecheckedMatchExpression.Parsed), typecheckedMatchExpression);
			}
			result = Replace(whereClause);
		}

		public void Visit(TypecheckedNullComparison comp)
		{
			TypecheckedColumnExpression typecheckedMatchExpression = VisitChild(comp.Expression);
			TypecheckedAlias typecheckedAlias = VisitChild(comp.Alias);
			// The original parsed node is kept to copy its not-null flag and the layouts of the
			// NOT and NULL keywords.
			ParsedNullComparison parsedTrueOrFalseTest = comp.Parsed;
			if (childCreated)
			{
				comp = new TypecheckedNullComparison(new ParsedNullComparison(typecheckedMatchExpression.Parsed, parsedTrueOrFalseTest.CheckForNotNull, typecheckedAlias == null ? null : typecheckedAlias.Parsed, parsedTrueOrFalseTest.LayoutInformation, parsedTrueOrFalseTest.NotLayout, parsedTrueOrFalseTest.NullLayout), typecheckedMatchExpression, comp.ImplementationMethod, typecheckedAlias, comp.ReturnType, comp.MetaDataId);
			}
			result = Replace(comp);
		}

		/// <summary>
		/// The target data type, AsLayout and the aggregation flags are taken from the original
		/// cast.
		/// </summary>
		public void Visit(TypecheckedCast cast)
		{
			TypecheckedColumnExpression typecheckedExpression = VisitChild(cast.Expression);
			TypecheckedAlias typecheckedAlias = VisitChild(cast.Alias);
			if (childCreated)
			{
				cast = new TypecheckedCast(new ParsedCast(typecheckedExpression.Parsed, cast.Parsed.ResultingDataType, typecheckedAlias == null ? null : typecheckedAlias.Parsed, cast.Parsed.LayoutInformation, cast.Parsed.AsLayout), typecheckedExpression, typecheckedAlias, cast.ReturnType, cast.IsAggregating, cast.IsAggregatingOrConstant, cast.MetaDataId);
			}
			result = Replace(cast);
		}

		public void Visit(TypecheckedColumnObject column)
		{
			// Only the alias can change; the qualified name and the three layout parts are copied
			// over.
			TypecheckedAlias typecheckedAlias = VisitChild(column.Alias);
			if (childCreated)
			{
				column = new TypecheckedColumnObject(new ParsedColumnObject(column.Parsed.QualifiedColumnName, typecheckedAlias?.Parsed, column.Parsed.LayoutInformation, column.Parsed.DotLayout, column.Parsed.SecondPartLayout), typecheckedAlias, column.ReturnType, column.Properties, column.MetaDataId, column.ColumnOrigin);
			}
			result = Replace(column);
		}

		public void Visit(TypecheckedHierarchyObject hierarchy)
		{
			TypecheckedAlias typecheckedAlias = VisitChild(hierarchy.Alias);
			if (childCreated)
			{
				hierarchy = new TypecheckedHierarchyObject(new ParsedHierarchyObject(hierarchy.Parsed.Namespace, hierarchy.Parsed.Name, typecheckedAlias == null ? null : typecheckedAlias.Parsed, hierarchy.Parsed.LayoutInformation), typecheckedAlias, hierarchy.Properties, hierarchy.MetaDataId, hierarchy.LevelsAndIndexColumns);
			}
			result = Replace(hierarchy);
		}

		public void Visit(TypecheckedViewObject viewObject)
		{
			// View objects have no visited children, so only Replace can change them.
			result = Replace(viewObject);
		}

		public void Visit(TypecheckedHierarchyStatement hierarchy)
		{
			// The builders start from empty arrays. Levels are visited before the base hierarchy,
			// which may be null.
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedLevels = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(new TypecheckedColumnExpression[] {});
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedLevels = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(new ParsedSelectItem[] {});
			foreach (TypecheckedColumnExpression level in hierarchy.Levels)
			{
				TypecheckedColumnExpression result = VisitChild(level);
				typecheckedLevels.Add(result);
				parsedLevels.Add(result.Parsed);
			}

			TypecheckedHierarchyObject typecheckedBaseHierarchy = VisitChild(hierarchy.BaseHierarchy);
			if (childCreated)
			{
				hierarchy = new TypecheckedHierarchyStatement(new ParsedHierarchyStatement(hierarchy.Parsed.Name, hierarchy.Parsed.Type, parsedLevels.Build(), typecheckedBaseHierarchy == null ? null : typecheckedBaseHierarchy.Parsed), typecheckedLevels.Build(), typecheckedBaseHierarchy);
			}
			result = Replace(hierarchy);
		}

		public void Visit(TypecheckedSelectionObject selectionObject)
		{
			TypecheckedAlias typecheckedAlias = VisitChild(selectionObject.Alias);
			if (childCreated)
			{
				selectionObject = new TypecheckedSelectionObject(new ParsedSelectionObject(selectionObject.Parsed.Name, selectionObject.Parsed.TableName, typecheckedAlias == null ? null : typecheckedAlias.Parsed, selectionObject.Parsed.LayoutInformation), typecheckedAlias, selectionObject.ReturnType, selectionObject.Properties, selectionObject.MetaDataId);
			}
			result = Replace(selectionObject);
		}

		public void Visit(TypecheckedAlias alias)
		{
			// Aliases are leaves, so the only possible change is through
			// Replace(TypecheckedAlias). Every aliased node's visit reaches it through VisitChild.
			result = Replace(alias);
		}

		public void Visit(TypecheckedUnpivotExpression unpivot)
		{
			// Visits the columns first, then the value column, then the pivot column. The value
			// and pivot columns are dereferenced when rebuilding, so that path expects both to be
			// non-null.
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnObject> newColumns = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnObject>(unpivot.Columns.Count);
			List<ParsedColumnObject> parsedColumns = new List<ParsedColumnObject>(unpivot.Columns.Count);
			foreach (TypecheckedColumnObject column in unpivot.Columns)
			{
				TypecheckedColumnObject result = VisitChild(column);
				newColumns.Add(result);
				parsedColumns.Add(result.Parsed);
			}
			TypecheckedColumnObject typecheckedValueColumn = VisitChild(unpivot.ValueColumn);
			TypecheckedColumnObject typecheckedPivotColumn = VisitChild(unpivot.PivotColumn);
			if (childCreated)
			{
				unpivot = new TypecheckedUnpivotExpression(new ParsedUnpivotExpression(typecheckedValueColumn.Parsed, typecheckedPivotColumn.Parsed, parsedColumns), typecheckedValueColumn, typecheckedPivotColumn, newColumns.Build());
			}
			result = Replace(unpivot);
		}

		public void Visit(TypecheckedContinuousPlotExpression continuousPlotExpression)
		{
			// Post-aggregating expressions are rebuilt in order, and their parsed forms go into a
			// ParsedExpressionListBuilder alongside.
			ImmutableCollections.ImmutableListBuilder<TypecheckedPostAggregatingExpression> typecheckedExpressions = new ImmutableCollections.ImmutableListBuilder<TypecheckedPostAggregatingExpression>(continuousPlotExpression.Expressions.Count);
			ParsedExpressionListBuilder<ParsedPostAggregatingExpression> parsedExpressions = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
			foreach (TypecheckedPostAggregatingExpression expression in continuousPlotExpression.Expressions)
			{
				TypecheckedPostAggregatingExpression result = VisitChild(expression);
				typecheckedExpressions.Add(result);
				parsedExpressions.Add(result.Parsed);
			}
			if (childCreated)
			{
				continuousPlotExpression = new TypecheckedContinuousPlotExpression(new ParsedContinuousPlotExpression(parsedExpressions.Build()), typecheckedExpressions.Build());
			}
			result = Replace(continuousPlotExpression);
		}

		public void Visit(TypeCheckedColumnNames columnNames)
		{
			// Rebuilding reads typecheckedAlias.Parsed without a null check, so this path expects
			// a non-null alias.
			TypecheckedAlias typecheckedAlias = VisitChild(columnNames.Alias);
			if (childCreated)
			{
				columnNames = new TypeCheckedColumnNames(new ParsedColumnNames(typecheckedAlias.Parsed, columnNames.Parsed.LayoutInformation), typecheckedAlias);
			}
			result = Replace(columnNames);
		}

		public void Visit(TypeCheckedSubsets subsets)
		{
			// Same shape as column names: the alias is the only child, and it is dereferenced when
			// rebuilding.
			TypecheckedAlias typecheckedAlias = VisitChild(subsets.Alias);
			if (childCreated)
			{
				subsets = new TypeCheckedSubsets(new ParsedSubsets(typecheckedAlias.Parsed, subsets.Parsed.LayoutInformation), typecheckedAlias);
			}
			result = Replace(subsets);
		}

		public void Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression)
		{
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> newColumns = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(categoricalPlotExpression.HierarchyStatement.Count);
			ParsedExpressionListBuilder<ParsedSelectItem> parsedColumns = new ParsedExpressionListBuilder<ParsedSelectItem>();
			// Separators from the original parsed hierarchy list are copied before the items, so
			// the rebuilt parsed list keeps the original separator layout.
			parsedColumns.AddSeparators(categoricalPlotExpression.Parsed.HierarchyStatement.Separators);
			foreach (TypecheckedColumnExpression column in categoricalPlotExpression.HierarchyStatement)
			{
				TypecheckedColumnExpression result = VisitChild(column);
				newColumns.Add(result);
				parsedColumns.Add(result.Parsed);
			}
			if (childCreated)
			{
				categoricalPlotExpression = new TypecheckedCategoricalPlotExpression(new ParsedCategoricalPlotExpression(categoricalPlotExpression.Parsed.LeftBracketLayout, categoricalPlotExpression.Parsed.NestingMode, parsedColumns.Build(), categoricalPlotExpression.Parsed.RightBracketLayout), newColumns.Build());
			}
			result = Replace(categoricalPlotExpression);
		}

		public void Visit(TypeCheckedOrderByClause orderByClause)
		{
			// Sort specifications are visited, but Visit(TypeCheckedSortSpecification) does not go
			// further down, so a change here comes only from a Replace on a sort specification.
			ImmutableCollections.ImmutableListBuilder<TypeCheckedSortSpecification> newColumns = new ImmutableCollections.ImmutableListBuilder<TypeCheckedSortSpecification>(orderByClause.SortSpecifications.Count);
			List<ParsedSortSpecification> parsedColumns = new List<ParsedSortSpecification>(orderByClause.SortSpecifications.Count);
			foreach (TypeCheckedSortSpecification columnSpec in orderByClause.SortSpecifications)
			{
				TypeCheckedSortSpecification result = VisitChild(columnSpec);
				newColumns.Add(result);
				parsedColumns.Add(result.Parsed);
			}
			if (childCreated)
			{
				orderByClause = new TypeCheckedOrderByClause(new ParsedOrderByClause(parsedColumns), newColumns.Build());
			}
			result = Replace(orderByClause);
		}

		public void Visit(TypeCheckedSortSpecification sortSpecification)
		{
			// Leaf visit: the expressions inside a sort specification are not visited.
			result = Replace(sortSpecification);
		}

		public void Visit(TypeCheckedNullConstant nullConstant)
		{
			// Alias only. The return type, properties, metadata id and column origin are copied
			// from the original.
			TypecheckedAlias typecheckedAlias = VisitChild(nullConstant.Alias);

			if (childCreated)
			{
				nullConstant = new TypeCheckedNullConstant(new ParsedNullConstant(typecheckedAlias == null ? null : typecheckedAlias.Parsed, nullConstant.Parsed.LayoutInformation), typecheckedAlias, nullConstant.ReturnType, nullConstant.Properties, nullConstant.MetaDataId, nullConstant.ColumnOrigin);
			}
			result = Replace(nullConstant);
		}

		public void Visit(TypeCheckedJoinDefinition joinDefinition)
		{
			// Visits left, right, condition, then alias. Condition and alias may be null; both
			// sides are dereferenced when rebuilding.
			TypeCheckedTableDefinition leftTypeCheckedTableDefinition = VisitChild(joinDefinition.Left);
			TypeCheckedTableDefinition rightTypeCheckedTableDefinition = VisitChild(joinDefinition.Right);
			TypecheckedColumnExpression condition = VisitChild(joinDefinition.Condition);
			TypecheckedAlias alias = VisitChild(joinDefinition.Alias); // Visit the alias

			if (childCreated)
			{
				joinDefinition = new TypeCheckedJoinDefinition(
					new ParsedJoinDefinition((ParsedTableDefinition)leftTypeCheckedTableDefinition.Parsed, (ParsedTableDefinition)rightTypeCheckedTableDefinition.Parsed, joinDefinition.Parsed.JoinType, condition == null ? null : condition.Parsed, alias == null ? null : alias.Parsed),
					leftTypeCheckedTableDefinition, rightTypeCheckedTableDefinition, condition, alias, joinDefinition.TableScope);
			}
			result = Replace(joinDefinition);
		}

		public void Visit(TypeCheckedUnionDefinition unionDefinition)
		{
			TypeCheckedTableDefinition leftTypeCheckedTableDefinition = VisitChild(unionDefinition.Left);
			TypeCheckedTableDefinition rightTypeCheckedTableDefinition = VisitChild(unionDefinition.Right);
			// Every builder is sized from the left-match count, since the loop below makes one
			// entry per left match.
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedLeftMatches = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(unionDefinition.LeftMatches.Count);
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedRightMatches = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(unionDefinition.LeftMatches.Count);
			ImmutableCollections.ImmutableListBuilder<TypecheckedAlias> typecheckedAliases = new ImmutableCollections.ImmutableListBuilder<TypecheckedAlias>(unionDefinition.LeftMatches.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedLeftMatches = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(unionDefinition.LeftMatches.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedRightMatches = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(unionDefinition.LeftMatches.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedAlias> parsedAliases = new ImmutableCollections.ImmutableListBuilder<ParsedAlias>(unionDefinition.LeftMatches.Count);
			// Left matches, right matches and aliases are read at the same index up to the left
			// count, so the other two lists must be at least that long. With 3 left matches, for
			// example, RightMatches[2] and Aliases[2] are read. Each alias is dereferenced, so the
			// entries must be non-null.
			for (int i = 0; i < unionDefinition.LeftMatches.Count; i++)
			{
				TypecheckedColumnExpression leftExpression = VisitChild(unionDefinition.LeftMatches[i]);
				TypecheckedColumnExpression rightExpression = VisitChild(unionDefinition.RightMatches[i]);
				TypecheckedAlias alias = VisitChild(unionDefinition.Aliases[i]);
				typecheckedLeftMatches.Add(leftExpression);
				typecheckedRightMatches.Add(rightExpression);
				typecheckedAliases.Add(alias);
				parsedLeftMatches.Add(leftExpression.Parsed);
				parsedRightMatches.Add(rightExpression.Parsed);
				parsedAliases.Add(alias.Parsed);
			}
			// The union's own alias is visited after all match entries and may be null.
			TypecheckedAlias typecheckedAlias = VisitChild(unionDefinition.Alias); // Visit the alias
			if (childCreated)
			{
				unionDefinition = new TypeCheckedUnionDefinition(new ParsedUnionDefinition((ParsedTableDefinition)leftTypeCheckedTableDefinition.Parsed, (ParsedTableDefinition)rightTypeCheckedTableDefinition.Parsed, unionDefinition.Parsed.UnionType, parsedLeftMatches.Build(), parsedRightMatches.Build(), parsedAliases.Build(), typecheckedAlias == null ? null : typecheckedAlias.Parsed), leftTypeCheckedTableDefinition, rightTypeCheckedTableDefinition, typecheckedLeftMatches.Build(), typecheckedRightMatches.Build(), typecheckedAliases.Build(), typecheckedAlias, unionDefinition.TableScope);
			}
			result = Replace(unionDefinition);
		}

		public void Visit(TypeCheckedInlineTableDefinition inlineTableDefinition)
		{
			ImmutableCollections.ImmutableListBuilder<TypeCheckedInlineTableDefinition.Column> typecheckedColumns = new ImmutableCollections.ImmutableListBuilder<TypeCheckedInlineTableDefinition.Column>(inlineTableDefinition.Columns.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedInlineTableDefinition.Column> parsedColumns = new ImmutableCollections.ImmutableListBuilder<ParsedInlineTableDefinition.Column>(inlineTableDefinition.Columns.Count);
			// Each column's values are visited, then its alias. New Column objects are built for
			// every column but are used only when something changed.
			foreach (var column in inlineTableDefinition.Columns)
			{
				ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedValues = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(column.Values.Count);
				ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedValues = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(column.Values.Count);
				foreach (TypecheckedColumnExpression value in column.Values)
				{
					TypecheckedColumnExpression result = VisitChild(value);
					typecheckedValues.Add(result);
					parsedValues.Add(result.Parsed);
				}
				TypecheckedAlias typecheckedAlias = VisitChild(column.Alias); // Visit the alias

				typecheckedColumns.Add(new TypeCheckedInlineTableDefinition.Column(typecheckedValues.Build(), typecheckedAlias));
				// The column alias is dereferenced on every visit, so each inline column needs a
				// non-null alias.
				parsedColumns.Add(new ParsedInlineTableDefinition.Column(parsedValues.Build(), typecheckedAlias.Parsed));
			}

			TypecheckedAlias alias = VisitChild(inlineTableDefinition.Alias); // Visit the alias
			if (childCreated)
			{
				// The table alias is dereferenced when rebuilding; the table scope comes from the
				// original.
				inlineTableDefinition = new TypeCheckedInlineTableDefinition(new ParsedInlineTableDefinition(parsedColumns.Build(), alias.Parsed), typecheckedColumns.Build(), alias, inlineTableDefinition.TableScope);
			}
			result = Replace(inlineTableDefinition);
		}

		public void Visit(TypeCheckedSubQuery subQuery)
		{
			// The nested Visit(TypecheckedSelectStatement) makes this query the surrounding
			// statement for its own children. The query is dereferenced when rebuilding.
			TypecheckedSelectStatement query = VisitChild(subQuery.Query);
			TypecheckedAlias alias = VisitChild(subQuery.Alias); // Visit the alias

			if (childCreated)
			{
				subQuery =
					new TypeCheckedSubQuery(
						new ParsedSubQuery(query.Parsed, alias == null ? null : alias.Parsed),
						query, alias, subQuery.TableScope);
			}
			result = Replace(subQuery);
		}

		public void Visit(TypeCheckedCreateViewExpression createViewExpression)
		{
			// Only the query is visited; the view name is copied from the original parsed
			// expression.
			TypecheckedSelectStatement query = VisitChild(createViewExpression.Query);

			if (childCreated)
			{
				createViewExpression =
					new TypeCheckedCreateViewExpression(
						new ParsedCreateViewExpression(createViewExpression.Parsed.ViewName, query.Parsed), query);
			}
			result = Replace(createViewExpression);
		}

		public void Visit(TypecheckedScalarSubQuery subQuery)
		{
			// Same pattern as the table subquery, plus the original layout information; a scalar
			// subquery carries no table scope.
			TypecheckedSelectStatement query = VisitChild(subQuery.Query);
			TypecheckedAlias alias = VisitChild(subQuery.Alias); // Visit the alias

			if (childCreated)
			{
				subQuery =
					new TypecheckedScalarSubQuery(
						new ParsedScalarSubQuery(query.Parsed, alias == null ? null : alias.Parsed, subQuery.Parsed.LayoutInformation),
						query, alias);
			}
			result = Replace(subQuery);
		}

		public void Visit(TypecheckedInComparison comp)
		{
			// Visits the left side, then each right-hand value in order, then the alias. The NOT
			// IN flag and layouts come from the original.
			TypecheckedColumnExpression lhs = VisitChild(comp.LeftHandSide);

			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedExpressions = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(comp.RightHandSide.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedExpressions = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(comp.RightHandSide.Count);
			foreach (TypecheckedColumnExpression value in comp.RightHandSide)
			{
				TypecheckedColumnExpression result = VisitChild(value);
				typecheckedExpressions.Add(result);
				parsedExpressions.Add(result.Parsed);
			}

			TypecheckedAlias alias = VisitChild(comp.Alias); // Visit the alias

			if (childCreated)
			{
				comp = new TypecheckedInComparison(new ParsedInComparison(lhs.Parsed, parsedExpressions.Build(), comp.Parsed.CheckForNotIn, alias == null ? null : alias.Parsed, comp.Parsed.LayoutInformation, comp.Parsed.NotLayout), lhs, typecheckedExpressions.Build(), alias, comp.MetaDataId);
			}
			result = Replace(comp);
		}

		public void Visit(TypeCheckedSelectTupleComparison comp)
		{
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedLhs = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(comp.Lhs.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedLHS = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(comp.Lhs.Count);
			foreach (TypecheckedColumnExpression lhs in comp.Lhs)
			{
				TypecheckedColumnExpression result = VisitChild(lhs);
				typecheckedLhs.Add(result);
				parsedLHS.Add(result.Parsed);
			}

			// The right side is a whole select statement, visited as a single child.
			TypecheckedSelectStatement typecheckedRhs = VisitChild(comp.Rhs);

			TypecheckedAlias alias = VisitChild(comp.Alias); // Visit the alias

			if (childCreated)
			{
				comp = new TypeCheckedSelectTupleComparison(new ParsedSelectTupleComparison(parsedLHS.Build(), typecheckedRhs.Parsed, comp.Parsed.IsNot, alias == null ? null : alias.Parsed, comp.Parsed.LayoutInformation), typecheckedLhs.Build(), typecheckedRhs, alias, comp.MetaDataId);
			}
			result = Replace(comp);
		}

		public void Visit(TypeCheckedTuplesComparison comp)
		{
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedLhs = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(comp.Lhs.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedLHS = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(comp.Lhs.Count);
			foreach (TypecheckedColumnExpression lhs in comp.Lhs)
			{
				TypecheckedColumnExpression result = VisitChild(lhs);
				typecheckedLhs.Add(result);
				parsedLHS.Add(result.Parsed);
			}

			// The right side is a list of tuples, and each inner list is rebuilt separately so the
			// tuple shape is kept. For example, ((1,2),(3,4)) gives two inner lists of two items
			// each.
			ImmutableCollections.ImmutableListBuilder<ImmutableCollections.ImmutableList<TypecheckedColumnExpression>> typecheckedRhs = new ImmutableCollections.ImmutableListBuilder<ImmutableCollections.ImmutableList<TypecheckedColumnExpression>>(comp.Rhs.Count);
			ImmutableCollections.ImmutableListBuilder<ImmutableCollections.ImmutableList<ParsedSelectItem>> parsedRHS = new ImmutableCollections.ImmutableListBuilder<ImmutableCollections.ImmutableList<ParsedSelectItem>>(comp.Rhs.Count);
			foreach (ImmutableCollections.ImmutableList<TypecheckedColumnExpression> items in comp.Rhs)
			{
				ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedListRhs = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(items.Count);
				ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedListRHS = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(items.Count);
				foreach (TypecheckedColumnExpression item in items)
				{
					TypecheckedColumnExpression result = VisitChild(item);
					typecheckedListRhs.Add(result);
					parsedListRHS.Add(result.Parsed);
				}
				typecheckedRhs.Add(typecheckedListRhs.Build());
				parsedRHS.Add(parsedListRHS.Build());
			}

			TypecheckedAlias alias = VisitChild(comp.Alias); // Visit the alias

			if (childCreated)
			{
				comp = new TypeCheckedTuplesComparison(new ParsedTuplesComparison(parsedLHS.Build(), parsedRHS.Build(), comp.Parsed.IsNot, alias == null ? null : alias.Parsed, comp.Parsed.LayoutInformation), typecheckedLhs.Build(), typecheckedRhs.Build(), alias, comp.MetaDataId);
			}
			result = Replace(comp);
		}

		public void Visit(TypecheckedLowLevelColumnExpression expression)
		{
			TypecheckedAlias typecheckedAlias = VisitChild(expression.Alias);
			if (childCreated)
			{
				// When the node is rebuilt without an alias, the original parsed expression is
				// reused unchanged. A new parsed node is made only to carry a non-null alias.
				ParsedLowLevelColumnExpression parsedExpression = expression.Parsed;
				if (typecheckedAlias != null)
				{
					parsedExpression = new ParsedLowLevelColumnExpression(parsedExpression.LowLevelExpression, parsedExpression.ReturnType, typecheckedAlias.Parsed, parsedExpression.LayoutInformation);
				}
				expression = new TypecheckedLowLevelColumnExpression(parsedExpression, typecheckedAlias, expression.IsAggregating, expression.MetaDataId);
			}
			result = Replace(expression);
		}

		public void Visit(TypecheckedPostAggregatingExpression postAggregatingExpression)
		{
			// The main expression may be null; the ?. when rebuilding passes a null parsed
			// expression through.
			TypecheckedColumnExpression childExpression = VisitChild(postAggregatingExpression.Expression);
			ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression> typecheckedPostAggregations = new ImmutableCollections.ImmutableListBuilder<TypecheckedColumnExpression>(postAggregatingExpression.PostAggregationExpressions.Count);
			ImmutableCollections.ImmutableListBuilder<ParsedSelectItem> parsedColumns = new ImmutableCollections.ImmutableListBuilder<ParsedSelectItem>(postAggregatingExpression.PostAggregationExpressions.Count);
			foreach (TypecheckedColumnExpression postAggregation in postAggregatingExpression.PostAggregationExpressions)
			{
				var result = VisitChild(postAggregation);
				typecheckedPostAggregations.Add(result);
				parsedColumns.Add(result.Parsed);
			}
			TypecheckedAlias typecheckedAlias = VisitChild(postAggregatingExpression.Alias); // Visit the alias
			if (childCreated)
			{
				// ThenTokens are copied from the original parsed node; only the expressions and
				// alias can differ.
				postAggregatingExpression = new TypecheckedPostAggregatingExpression(new ParsedPostAggregatingExpression(childExpression?.Parsed, postAggregatingExpression.Parsed.ThenTokens, parsedColumns.Build(), typecheckedAlias?.Parsed), childExpression, typecheckedPostAggregations.Build(), typecheckedAlias);
			}
			result = Replace(postAggregatingExpression);
		}

		/// <summary>
		/// Hooks called after a node's children are processed, with either the original node or its
		/// rebuilt copy; the return value becomes Result. By default they return the node
		/// unchanged, so a creator with no overrides gives back the same tree instances. Returning
		/// a different object makes the parent's VisitChild see a change and rebuild the parent.
		/// </summary>
		protected virtual TypecheckedSqlAst Replace(TypeCheckedColumnNames old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedSubsets old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedAlias old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedBinaryOperator old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedCast old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedColumnObject old)
		{
			return old;
		}

		/// <summary>
		/// Generic over the constant's value type; Visit&lt;TValue&gt; calls it with the same type
		/// argument.
		/// </summary>
		protected virtual TypecheckedSqlAst Replace<T>(TypecheckedConstant<T> old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedFromClause old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedFunctionCall old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedGroupByClause old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedHierarchyObject old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedHierarchyStatement old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedNullComparison old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedSearchComparisonOperator old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedSelectClause old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedSelectionObject old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedSelectStatement old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedUnaryOperator old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedUnpivotExpression old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedWhereClause old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedViewObject old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedContinuousPlotExpression old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedPostAggregatingExpression old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedCategoricalPlotExpression old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedSortSpecification old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedOrderByClause old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedNullConstant old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedJoinDefinition old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedUnionDefinition old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedInlineTableDefinition old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedSubQuery old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedCreateViewExpression old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedScalarSubQuery old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedInComparison old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedSelectTupleComparison old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypeCheckedTuplesComparison old)
		{
			return old;
		}

		protected virtual TypecheckedSqlAst Replace(TypecheckedLowLevelColumnExpression old)
		{
			return old;
		}

		/// <summary>
		/// When an override returns false, Visit(TypecheckedFunctionCall) leaves that call's over
		/// expressions as they are without visiting them.
		/// </summary>
		protected virtual bool ProcessOverExpressions(TypecheckedFunctionCall fc)
		{
			return true;
		}

		/// <summary>
		/// Null children return null without setting childCreated. The child creator inherits
		/// SurroundingSelectStatement, and its Result is cast to T. A Replace override must
		/// therefore return a node assignable to the slot its parent expects, or the cast throws
		/// InvalidCastException.
		/// </summary>
		protected T VisitChild<T>(T child) where T : TypecheckedSqlAst
		{
			if (child == null)
			{
				return null;
			}

			var newCreator = GetNewCreator();
			newCreator.SurroundingSelectStatement = SurroundingSelectStatement;

			child.Accept(newCreator);
			T newChild = (T)(newCreator.Result);

			// Compares the returned node with the original, and any difference marks this node for
			// rebuilding. For example, two unchanged children and one replaced child leave
			// childCreated true.
			childCreated |= (child != newChild);

			return newChild;
		}

		/// <summary>
		/// Same as VisitChild but without the null guard, so a null child throws a
		/// NullReferenceException at Accept.
		/// </summary>
		protected T VisitChildNotNull<T>(T child) where T : TypecheckedSqlAst
		{
			var newCreator = GetNewCreator();
			newCreator.SurroundingSelectStatement = SurroundingSelectStatement;

			child.Accept(newCreator);
			T newChild = (T)(newCreator.Result);

			childCreated |= (child != newChild);

			return newChild;
		}

		/// <summary>
		/// Sizes the list from Count when children is an ICollection and otherwise starts empty.
		/// The list is returned fully built, so the visiting happens at once here; each element
		/// goes through VisitChild and so can set childCreated.
		/// </summary>
		private IEnumerable<T> VisitChildren<T>(IEnumerable<T> children) where T : TypecheckedSqlAst
		{
			List<T> ret = new List<T>(children is ICollection<T> collection ? collection.Count : 0);
			foreach (T t in children)
			{
				ret.Add(this.VisitChild(t));
			}

			return ret;
		}
	}
}
