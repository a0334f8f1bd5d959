/*
 * Splits a parsed expression that reaches into several data tables into lists of extracted
 * sub-expressions keyed by table, plus a combining expression that refers to them. From the root,
 * a node that references more than one table is rebuilt, with each child handed to a fresh nested
 * decomposer marked as inside such an expression; the nested lists are then merged into this
 * instance's lists. Inside, a function call that is an aggregation method for the one table it
 * references is moved into that table's list under a new GUID alias and replaced by a column
 * reference to that alias. Per-table method registries decide what counts as aggregation, and the
 * master table is used when a call's table is not unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Visitor which decomposes an expression into a ColumnExpression per data table which it is referencing.
	/// </summary>
	internal class MultipleTablesExpressionDecomposer : ParsedSqlAstVisitor
	{
		/// <summary>
		/// Set only by the private constructor for nested decomposers; when true, every composite
		/// node is rebuilt whatever its table count.
		/// </summary>
		private readonly bool insideMultipleTablesExpression;
		/// <summary>
		/// Keys are table names; each list holds extracted expressions in the order they were met,
		/// including those merged up from nested decomposers.
		/// </summary>
		private readonly Dictionary<string, List<ColumnExpressionParsed>> tableToDecomposedExpressions = new Dictionary<string, List<ColumnExpressionParsed>>();
		/// <summary>
		/// Must hold an entry for every table name GetReferencedTable can return, master table
		/// included, because IsAggregationMethod reads it with the dictionary indexer.
		/// </summary>
		private readonly Dictionary<string, ITypeCheckMethodRegistry> tableToMethodRegistry;

		/// <summary>
		/// ColumnExpressions corresponding to the corresponding data table names.
		/// </summary>
		public Dictionary<string, List<ColumnExpressionParsed>> TableToDecomposedExpressions
		{
			get { return this.tableToDecomposedExpressions; }
		}

		private readonly string masterTableName;
		private ColumnExpressionParsed combineExpression;

		/// <summary>
		/// Returns the root ColumnExpression which need to be merged with the other ColumnExpressions.
		/// </summary>
		public ColumnExpressionParsed CombineExpression
		{
			get { return this.combineExpression; }
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="masterTableName"> The table name used if referencedtable cannot be found. </param>
		/// <param name="tableToMethodRegistry"> Gives access to all methods for each referenced table. </param>
		public MultipleTablesExpressionDecomposer(string masterTableName, Dictionary<string, ITypeCheckMethodRegistry> tableToMethodRegistry)
		{
			this.masterTableName = masterTableName;
			this.tableToMethodRegistry = tableToMethodRegistry;
		}

		private MultipleTablesExpressionDecomposer(string masterTableName, bool insideMultipleTablesExpression, Dictionary<string, ITypeCheckMethodRegistry> tableToMethodRegistry)
		{
			this.masterTableName = masterTableName;
			this.insideMultipleTablesExpression = insideMultipleTablesExpression;
			this.tableToMethodRegistry = tableToMethodRegistry;
		}

		/// <summary>
		/// A constant references no table, so it becomes the combining expression as it is.
		/// </summary>
		public override void Visit<T>(ParsedConstant<T> constant)
		{
			this.combineExpression = new ColumnExpressionParsed(constant);
		}

		public override void Visit(ParsedNullConstant constant)
		{
			this.combineExpression = new ColumnExpressionParsed(constant);
		}

		/// <summary>
		/// Same pattern as the other composite visits: rebuild the node around the decomposed
		/// children's combining expressions, keeping the original data type, alias and layout.
		/// </summary>
		public override void Visit(ParsedCast cast)
		{
			if (this.insideMultipleTablesExpression || this.IsReferencingMultipleTables(cast))
			{
				ColumnExpressionParsed columnExpression = this.DecomposeExpression(cast.Expression);
				this.combineExpression =
					new ColumnExpressionParsed(
						new ParsedCast(
							columnExpression.SyntaxTree,
							cast.ResultingDataType,
							cast.Alias,
							cast.LayoutInformation,
							cast.AsLayout));
			}
		}

		public override void Visit(ParsedSearchComparisonOperator comparisonOp)
		{
			if (this.insideMultipleTablesExpression || this.IsReferencingMultipleTables(comparisonOp))
			{
				ColumnExpressionParsed firstColumnExpression = this.DecomposeExpression(comparisonOp.First);
				ColumnExpressionParsed secondColumnExpression = this.DecomposeExpression(comparisonOp.Second);
				this.combineExpression =
					new ColumnExpressionParsed(
						new ParsedSearchComparisonOperator(
							comparisonOp.Operator,
							firstColumnExpression.SyntaxTree,
							secondColumnExpression.SyntaxTree,
							comparisonOp.Alias,
							comparisonOp.LayoutInformation));
			}
		}

		public override void Visit(ParsedNullComparison comp)
		{
			if (this.insideMultipleTablesExpression || this.IsReferencingMultipleTables(comp))
			{
				ColumnExpressionParsed columnExpression = this.DecomposeExpression(comp.Expression);
				this.combineExpression =
					new ColumnExpressionParsed(
						new ParsedNullComparison(
							columnExpression.SyntaxTree,
							comp.CheckForNotNull,
							comp.Alias,
							comp.LayoutInformation,
							comp.NotLayout,
							comp.NullLayout));
			}
		}

		/// <summary>
		/// Each when clause is split into condition and result; the else clause is optional and
		/// stays null when absent.
		/// </summary>
		public override void Visit(ParsedSearchedCase sc)
		{
			if (this.insideMultipleTablesExpression || this.IsReferencingMultipleTables(sc))
			{
				ImmutableListBuilder<ParsedWhenClause> resultWhenClauses = new ImmutableListBuilder<ParsedWhenClause>();
				foreach (var when in sc.WhenClauses)
				{
					resultWhenClauses.Add(this.DecomposeParsedWhenClause(when));
				}

				ParsedSelectItem elseClause = sc.ElseClause != null ? this.DecomposeExpression(sc.ElseClause).SyntaxTree : null;
				this.combineExpression = new ColumnExpressionParsed(
						new ParsedSearchedCase(resultWhenClauses.Build(),
											   elseClause,
											   sc.IsIf,
											   sc.Alias,
											   sc.LayoutInformation,
											   sc.ElseLayout,
											   sc.EndLayout));
			}
		}

		public override void Visit(ParsedSimpleCase sc)
		{
			if (this.insideMultipleTablesExpression || this.IsReferencingMultipleTables(sc))
			{
				// The case operand is decomposed before the when clauses, so its extractions come
				// first in the table lists.
				ColumnExpressionParsed caseExpressionExpression = this.DecomposeExpression(sc.Expression);
				ImmutableListBuilder<ParsedWhenClause> resultWhenClauses = new ImmutableListBuilder<ParsedWhenClause>();
				foreach (var when in sc.WhenClauses)
				{
					resultWhenClauses.Add(this.DecomposeParsedWhenClause(when));
				}

				ParsedSelectItem elseClause = sc.ElseClause != null ? this.DecomposeExpression(sc.ElseClause).SyntaxTree : null;
				this.combineExpression =
					new ColumnExpressionParsed(
						new ParsedSimpleCase(
							caseExpressionExpression.SyntaxTree,
							resultWhenClauses.Build(),
							elseClause,
							sc.Alias,
							sc.LayoutInformation,
							sc.ElseLayout,
							sc.EndLayout));
			}
		}

		public override void Visit(ParsedUnaryOperator unaryOp)
		{
			if (this.insideMultipleTablesExpression || this.IsReferencingMultipleTables(unaryOp))
			{
				ColumnExpressionParsed argumentExpression = this.DecomposeExpression(unaryOp.Argument);
				this.combineExpression =
					new ColumnExpressionParsed(
						new ParsedUnaryOperator(
							 unaryOp.Operator,
							 argumentExpression.SyntaxTree,
							 unaryOp.Alias,
							 unaryOp.LayoutInformation));
			}
		}

		public override void Visit(ParsedBinaryOperator binaryOp)
		{
			if (this.insideMultipleTablesExpression || this.IsReferencingMultipleTables(binaryOp))
			{
				ColumnExpressionParsed leftHandSideExpression = this.DecomposeExpression(binaryOp.LeftHandSide);
				ColumnExpressionParsed rightHandSideExpression = this.DecomposeExpression(binaryOp.RightHandSide);
				this.combineExpression =
					new ColumnExpressionParsed(
						new ParsedBinaryOperator(
							binaryOp.OperatorSymbol,
							leftHandSideExpression.SyntaxTree,
							rightHandSideExpression.SyntaxTree,
							binaryOp.Alias,
							binaryOp.LayoutInformation));
			}
		}

		/// <summary>
		/// Example, master table A: in Sum(A.x) / Sum(B.y) the division references two tables, so
		/// each side is decomposed; inside, if Sum is an aggregation method, Sum(A.x) goes to A's
		/// list under alias g1 and Sum(B.y) to B's list under g2, and the combining expression
		/// becomes g1 / g2.
		/// </summary>
		public override void Visit(ParsedFunctionCall fcall)
		{
			bool isReferencingMultipleTables = this.IsReferencingMultipleTables(fcall);
			if (isReferencingMultipleTables ||
				(this.insideMultipleTablesExpression &&
				!this.IsAggregationMethod(fcall.FunctionName, this.GetReferencedTable(fcall))))
			{
				ParsedExpressionListBuilder<ParsedSelectItem> builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
				foreach (ParsedSelectItem item in fcall.Arguments)
				{
					ColumnExpressionParsed columnExpression = this.DecomposeExpression(item);
					builder.Add(columnExpression.SyntaxTree);
				}

				// Separators are copied so the rebuilt argument list keeps its original layout.
				builder.AddSeparators(fcall.Arguments.Separators);
				this.combineExpression =
					new ColumnExpressionParsed(
						new ParsedFunctionCall(
							fcall.Namespace,
							fcall.FunctionName,
							fcall.LeftParenLayout,
							fcall.DistinctLayout,
							builder.Build(),
							fcall.RightParenLayout,
							fcall.OverExpressions,
							fcall.OverLayout,
							fcall.Alias,
							fcall.LayoutInformation,
							fcall.Cache,
							fcall.DisableOverOptimizations));
			}
			else if (this.insideMultipleTablesExpression)
			{
				// Reached only inside a multi-table expression for a call that is an aggregation
				// method on a single table.
				string referencedTableName = this.GetReferencedTable(fcall);
				this.CreateDecomposedExpressionsListIfNecessary(referencedTableName);
				// A fresh GUID gives the extracted call an alias unique enough for the combining
				// expression to refer to its result as a column.
				string aliasGuid = Guid.NewGuid().ToString();
				var columnExpressionFunctionCall = new ColumnExpressionParsed(
					new ParsedFunctionCall(
						fcall.Namespace,
						fcall.FunctionName,
						fcall.LeftParenLayout,
						fcall.DistinctLayout,
						fcall.Arguments,
						fcall.RightParenLayout,
						fcall.OverExpressions,
						fcall.OverLayout,
						new ParsedAlias(aliasGuid),
						fcall.LayoutInformation,
						fcall.Cache,
						fcall.DisableOverOptimizations));
				this.tableToDecomposedExpressions[referencedTableName].Add(columnExpressionFunctionCall);
				// The reference has no table qualifier; it names only the alias.
				this.combineExpression = ColumnExpressionParsed.Column(new QualifiedName(aliasGuid, null));
			}
		}

		public override void Visit(ParsedColumnObject column)
		{
		}

		/// <summary>
		/// The nested decomposer shares the master table name and registries; its per-table lists
		/// are appended to this instance's lists and its combining expression is returned.
		/// </summary>
		private ColumnExpressionParsed DecomposeExpression(ParsedSelectItem expression)
		{
			MultipleTablesExpressionDecomposer decomposerVisitor = new MultipleTablesExpressionDecomposer(
				this.masterTableName,
				true,
				this.tableToMethodRegistry);
			expression.Accept(decomposerVisitor);
			foreach (var keyValuePair in decomposerVisitor.tableToDecomposedExpressions)
			{
				string tableName = keyValuePair.Key;
				this.CreateDecomposedExpressionsListIfNecessary(tableName);
				this.tableToDecomposedExpressions[tableName].AddRange(keyValuePair.Value);
			}

			return decomposerVisitor.CombineExpression;
		}

		private ParsedWhenClause DecomposeParsedWhenClause(ParsedWhenClause when)
		{
			var ifExpression = this.DecomposeExpression(when.IfExpression);
			var resultExpression = this.DecomposeExpression(when.ResultExpression);
			return new ParsedWhenClause(
				ifExpression.SyntaxTree,
				resultExpression.SyntaxTree,
				when.Layout,
				when.ThenLayout);
		}

		private void CreateDecomposedExpressionsListIfNecessary(string tableName)
		{
			if (this.tableToDecomposedExpressions.ContainsKey(tableName) == false)
			{
				this.tableToDecomposedExpressions[tableName] = new List<ColumnExpressionParsed>();
			}
		}

		/// <summary>
		/// Wraps the node so the table check is done by ColumnExpressionParsed against the master
		/// table.
		/// </summary>
		private bool IsReferencingMultipleTables(ParsedSelectItem s)
		{
			ColumnExpressionParsed columnExpression = new ColumnExpressionParsed(s);
			return columnExpression.IsReferencingMultipleTables(this.masterTableName);
		}

		private string GetReferencedTable(ParsedFunctionCall fcall)
		{
			ColumnExpressionParsed columnExpressionFunctionCall = new ColumnExpressionParsed(fcall);
			Set<string> referencedTables = columnExpressionFunctionCall.TableNames;
			// With zero or several referenced tables the master table is used, e.g. a call
			// touching A and B resolves to the master name.
			return referencedTables.Count == 1 ? referencedTables.First<string>() : masterTableName;
		}

		/// <summary>
		/// True only when the table's registry knows the name and at least one of its signatures is
		/// in the aggregation category.
		/// </summary>
		private bool IsAggregationMethod(string methodName, string referencedTable)
		{
			IList<IDataMethodSignature> methods;
			bool foundMethod = this.tableToMethodRegistry[referencedTable].TryGetMethods(methodName, out methods);
			if (foundMethod && methods
				.Any(m => m.MethodCategory == DataMethodCategory.AggregationMethod))
			{
				return true;
			}

			return false;
		}
	}
}
