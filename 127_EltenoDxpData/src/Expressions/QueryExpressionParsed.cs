using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// An expression type representing a query expression on the form "select ..."
	/// </summary>
	[NotPersisted]
	[Serializable]
	internal sealed class QueryExpressionParsed : ParsedExpression<ParsedSelectStatement, TypecheckedSelectStatement, QueryExpressionTypeChecked>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="QueryExpressionParsed" /> class.
		/// </summary>
		/// <param name="syntaxTree">The syntax tree.</param>
		/// <param name="preprocessorVariables"></param>
		[DoNotUseOutsideAssembly]
		internal QueryExpressionParsed(ParsedSelectStatement syntaxTree, UsedPreprocessorVariables preprocessorVariables = null)
			: base(syntaxTree, syntaxTree.ToString, preprocessorVariables)
		{
		}

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		internal QueryExpressionParsed(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Each access runs a fresh SelectionFinder over the whole tree and returns a new set, so
		/// cache the result rather than reading this property in a loop.
		/// </summary>
		public HashSet<TableSelection> TableSelectionsInsideWhereClauses
		{
			get
			{
				var selectionFinder = new SelectionFinder();
				SyntaxTree.Accept(selectionFinder);
				return selectionFinder.TableSelectionsInsideWhereClauses;
			}
		}

		/// <summary>
		/// Walks the whole tree again on every access, just like the inside-where property; reading
		/// both costs two full traversals.
		/// </summary>
		public HashSet<TableSelection> TableSelectionsOutsideWhereClauses
		{
			get
			{
				var selectionFinder = new SelectionFinder();
				SyntaxTree.Accept(selectionFinder);
				return selectionFinder.TableSelectionsOutsideWhereClauses;
			}
		}

		internal new ParsedSelectStatement SyntaxTree
		{
			get { return base.SyntaxTree; }
		}

		/// <summary>
		/// If the expression contain an unpivot expression, this is true.
		/// </summary>
		internal bool HasUnpivotExpression
		{
			// A query without a from clause has no unpivot, so the null check comes first.
			get { return SyntaxTree.FromClause != null && SyntaxTree.FromClause.UnpivotExpressions.Count > 0; }
		}

		/// <summary>
		/// Parses the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public static QueryExpressionParsed Create(string expression)
		{
			return ExpressionParser.ParseQuery(expression);
		}

		/// <summary>
		/// Qualifies all names in the expression with the specified tablename.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns></returns>
		public QueryExpressionParsed QualifyNames(string tableName)
		{
			// A null tree gives back this same instance unchanged rather than a new expression.
			if (SyntaxTree != null)
			{
				var qualifier = new QualifyNamesVisitor(tableName);
				SyntaxTree.Accept(qualifier);


				// The result carries no preprocessor variables, unlike AddSelectColumns and
				// WithCaching, which pass them on.
				return new QueryExpressionParsed((ParsedSelectStatement)qualifier.Result);
			}
			return this;
		}

		/// <summary>
		/// Returns the string representation of the expression.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return SyntaxTree.ToString();
		}

		public QueryExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName)
		{
			return CreateTypecheckedExpression(typecheckContext, mainTableName, Settings.Default);
		}

		/// <summary>
		/// The table scope is built from the context using the setting for multiple tables in a
		/// column expression, so scope and type check agree on that rule.
		/// </summary>
		public QueryExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName, Settings settings)
		{
			TableScope tableScope = TableScope.FromTypeCheckContext(typecheckContext, settings.AllowMultipleTablesInColumnExpression);
			return CreateTypecheckedExpression(typecheckContext, tableScope, mainTableName, false, settings);
		}


		/// <summary>
		/// Replaces the referencef to the specified column with a constant.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="columnToReplace">The qualified column name.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public QueryExpressionParsed ReplaceColumnWithConstant<T>(QualifiedName columnToReplace, T newValue, DataType dataType)
		{
			var replacer = new ColumnWithConstantReplacer<T>(columnToReplace, newValue, dataType);
			SyntaxTree.Accept(replacer);
			return new QueryExpressionParsed((ParsedSelectStatement)replacer.Result);
		}

		public QueryExpressionParsed ReplaceTableWithSubQuery(string tableToReplace, QueryExpressionParsed query)
		{
			// The subquery is aliased with the replaced table's name, so qualified references such
			// as T.x still resolve once the table T is swapped out.
			var sq = new ParsedSubQuery(query.SyntaxTree, new ParsedAlias(tableToReplace));
			var replacer = new ReplaceTableReferenceVisitor(tableToReplace, sq);
			SyntaxTree.Accept(replacer);
			return new QueryExpressionParsed((ParsedSelectStatement)replacer.Result);
		}

		internal QueryExpressionParsed RenameTable(string oldName, string newName)
		{
			var renamer = new RenameTableVisitor(oldName, newName);
			SyntaxTree.Accept(renamer);
			return new QueryExpressionParsed((ParsedSelectStatement)renamer.Result);
		}


		/// <summary>
		/// Replaces all typevar: and col: markers in the expression with proper column names.
		/// </summary>
		/// <param name="freeColumns">Free columns marker dictionary (in Elteno.Dxp.Data.DataView.FreeColumns).</param>
		/// <returns>New expression with the markers replaced by column names.</returns>
		internal QueryExpressionParsed ReplaceFreeColumnMarkers(IDictionary<string, List<string>> freeColumns)
		{
			var replacer = new ReplaceFreeColumnMarkersVisitor(freeColumns);
			SyntaxTree.Accept(replacer);
			return new QueryExpressionParsed((ParsedSelectStatement)replacer.Result);
		}

		internal QueryExpressionParsed AddSelectColumns(IEnumerable<QualifiedName> columns)
		{
			var adder = new AddSelectItemsVisitor(columns.Select(ParsedSelectItem.Column).ToList<ParsedSelectItem>());
			SyntaxTree.Accept(adder);
			return new QueryExpressionParsed((ParsedSelectStatement)adder.Result, UsedPreprocessorVariables);
		}

		public CreateViewExpressionParsed AsCreateViewExpression(string viewName)
		{
			return new CreateViewExpressionParsed(new ParsedCreateViewExpression(viewName, SyntaxTree), UsedPreprocessorVariables);
		}

		[DoNotUseOutsideAssembly]
		internal QueryExpressionParsed WithCaching()
		{
			// Returns the same instance when the tree is null or already cached, so calling this
			// twice does no more work.
			if (SyntaxTree == null || SyntaxTree.SelectClause.Cached)
			{
				return this;
			}
			var query = SyntaxTree;
			// Rebuilds the select clause with only the cached flag set to true; columns,
			// not-aggregated, distinct, top and every other clause are reused as they are.
			return new QueryExpressionParsed(new ParsedSelectStatement(new ParsedSelectClause(query.SelectClause.Columns, true, query.SelectClause.NotAggregated, query.SelectClause.Distinct, query.SelectClause.TopClause), query.FromClause, query.WhereClause, query.GroupByClause, query.OrderByClause), UsedPreprocessorVariables);
		}

		protected override ParsedExpression<ParsedSelectStatement, TypecheckedSelectStatement, QueryExpressionTypeChecked> Create(ParsedSelectStatement ast, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
		{
			// The overridden factory drops the generator it is given and keeps the preprocessor
			// variables.
			return new QueryExpressionParsed(ast, usedPreprocessorVariables);
		}

		protected override QueryExpressionTypeChecked Create(TypecheckedSelectStatement typeCheckedAst, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
		{
			return new QueryExpressionTypeChecked(typeCheckedAst, originalExpressionGenerator, usedPreprocessorVariables);
		}
	}
}
