/*
 * Holds a parsed relation expression, an equality between columns of two tables, together with the
 * names of those two tables. Nearly every operation runs a visitor over the syntax tree. Finders
 * collect columns, tables, parts or text fragments. Creators such as TableRenamer and the nested
 * rewriter build a new tree, which is wrapped in a fresh instance that carries the table names
 * along. Type checking goes through the base class, which calls back into the two protected Create
 * overrides; the typechecked one first runs a relation-specific checker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// An expression type representing a relation expression such as "...__Customers__.CustomerID = ...__Orders__.CustomerID"
	/// </summary>
	[Serializable]
	internal sealed class RelationExpressionParsed : ParsedExpression<ParsedSelectItem, TypecheckedColumnExpression, RelationExpressionTypeChecked>
	{
		/// <summary>
		/// Set once in the constructor and carried into every new instance that RenameTables, the
		/// compatibility rewrite and the parsed Create factory produce; it also serves as the main
		/// table name for the compatibility type check.
		/// </summary>
		private readonly string firstTableName;
		private readonly string secondTableName;

		/// <summary>
		/// The base receives syntaxTree.PrettyPrint as the text generator, so the expression text
		/// is regenerated from the tree, and no preprocessor variables are recorded.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal RelationExpressionParsed(ParsedSelectItem syntaxTree, string firstTableName, string secondTableName)
			: base(syntaxTree, syntaxTree.PrettyPrint, UsedPreprocessorVariables.None)
		{
			this.firstTableName = firstTableName;
			this.secondTableName = secondTableName;
		}

		/// <summary>
		/// Builds an instance that holds a parse failure instead of a tree.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal RelationExpressionParsed(Func<string> originalExpressionGenerator, ExpressionParseException parseException)
			: base(originalExpressionGenerator, UsedPreprocessorVariables.None, parseException)
		{
			// These checks run after the base constructor has already received both arguments.
			if (null == originalExpressionGenerator)
			{
				throw new ArgumentNullException("originalExpressionGenerator");
			}
			else if (null == parseException)
			{
				throw new ArgumentNullException("parseException");
			}
			// No tree was parsed, so both table names are empty strings, and ValidateTableName
			// accepts only an empty name for such an instance.
			this.secondTableName = string.Empty;
			this.firstTableName = string.Empty;
		}

		internal static RelationExpressionParsed Create(string expression)
		{
			return ExpressionParser.ParseRelationExpression(expression);
		}

		public string FirstTableName
		{
			get { return firstTableName; }
		}

		public string SecondTableName
		{
			get { return secondTableName; }
		}

		/// <summary>
		/// Checks that the table belongs to this relation, takes the comparison at partIndex, and
		/// returns the first column of that table found in it, or the default QualifiedName when
		/// there is none.
		/// </summary>
		public QualifiedName GetColumnName(int partIndex, string tableName)
		{
			ValidateTableName(tableName);
			var part = GetPart(partIndex);
			// This class is still expecting one (and only one) column for a given table.
			var allColumnsFinder = new AllColumnsForTableFinder(tableName);
			part.Accept(allColumnsFinder);
			return allColumnsFinder.Columns.FirstOrDefault();
		}

		/// <summary>
		/// Maps each old table name to its new one. If both old names are equal, the dictionary
		/// initializer throws on the duplicate key.
		/// </summary>
		public RelationExpressionParsed RenameTables(string newFirstTableName, string newSecondTableName)
		{
			var renamer = new TableRenamer(new Dictionary<string, string>
					{
						{firstTableName, newFirstTableName},
						{secondTableName, newSecondTableName}
					});
			SyntaxTree.Accept(renamer);
			return new RelationExpressionParsed((ParsedSelectItem)renamer.Result, newFirstTableName, newSecondTableName);
		}

		/// <summary>
		/// Unlike GetColumnName, this searches the whole tree and does not validate tableName
		/// against the two stored names.
		/// </summary>
		public IEnumerable<QualifiedName> GetColumnNames(string tableName)
		{
			var allColumnsFinder = new AllColumnsForTableFinder(tableName);
			SyntaxTree.Accept(allColumnsFinder);
			return allColumnsFinder.Columns;
		}

		/// <summary>
		/// Compares the two trees structurally, with the flags deciding whether aliases count and
		/// whether identifier case is ignored.
		/// </summary>
		internal bool IsEqualTo(RelationExpressionParsed other, bool compareAlias, bool ignoreIdentifierCase)
		{
			var comparer = new ParsedSqlAstComparer(other.SyntaxTree, compareAlias, ignoreIdentifierCase);
			return SyntaxTree.Accept(comparer);
		}

		/// <summary>
		/// Results are appended to the lists the caller supplies; nothing is returned.
		/// </summary>
		internal void GetExpressionParts(string otherTableName, List<string> thisExpressions, List<string> otherExpressions, bool addCacheAnnotations = false)
		{
			var partExtractor = new RelationPartialExpressionFinder(otherTableName, thisExpressions, otherExpressions, addCacheAnnotations);
			SyntaxTree.Accept(partExtractor);
		}

		/// <summary>
		/// Type checks against firstTableName as the main table and keeps both stored table names
		/// on the result.
		/// </summary>
		internal RelationExpressionParsed CompatibilityRewriteImplicitCastsFromBefore50(GlobalMethodRegistry methodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session, QualifiedTypeCheckContext typeCheckContext)
		{
			var rewriter = new Pre50RelationExpressionRewriter(methodRegistry, propertyRegistry, session, typeCheckContext, firstTableName);
			SyntaxTree.Accept(rewriter);
			return new RelationExpressionParsed((ParsedSelectItem)rewriter.Result, firstTableName, secondTableName);
		}

		/// <summary>
		/// Rebuilds the tree and, for each comparison, inserts an explicit conversion when exactly
		/// one side is a string.
		/// </summary>
		private sealed class Pre50RelationExpressionRewriter : ParsedCreator
		{
			private readonly GlobalMethodRegistry methodRegistry;
			private readonly IDataPropertyRegistry propertyRegistry;
			private readonly CxxSession session;
			private readonly QualifiedTypeCheckContext typeCheckContext;
			private readonly string mainTableName;

			public Pre50RelationExpressionRewriter(GlobalMethodRegistry methodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session,
				QualifiedTypeCheckContext typeCheckContext, string mainTableName)
			{
				this.methodRegistry = methodRegistry;
				this.propertyRegistry = propertyRegistry;
				this.session = session;
				this.typeCheckContext = typeCheckContext;
				this.mainTableName = mainTableName;
			}

			/// <summary>
			/// The fresh creator gets the same constructor arguments, so any nested rebuild shares
			/// the same context.
			/// </summary>
			public override ParsedCreator GetNewCreator()
			{
				return new Pre50RelationExpressionRewriter(methodRegistry, propertyRegistry, session, typeCheckContext, mainTableName);
			}

			/// <summary>
			/// Only "=" is accepted. Both sides are type checked before the alias check runs.
			/// </summary>
			protected override ParsedSqlAst Replace(ParsedSearchComparisonOperator old)
			{
				if (old.Operator != "=")
				{
					throw ExceptionHelper.InvalidOperation("Only = expected in relation expressions - found {0}", old.Operator);
				}
				var firstDataType = TypeCheck(old.First).ReturnType.DataType;
				var secondDataType = TypeCheck(old.Second).ReturnType.DataType;
				if (old.First.Alias != null || old.Second.Alias != null)
				{
					throw ExceptionHelper.InvalidOperation("There should be no aliases on the parts in a relation expression");
				}
				// Example: if the first side is non-string and the second is String, the second
				// side is wrapped in a call named by the first side's DataType.Name. When both
				// sides are strings or neither is, the comparison is returned unchanged.
				if ((firstDataType != DataType.String) && (secondDataType == DataType.String))
				{
					// The original old.Second is wrapped, not the date-part-rewritten copy used
					// for type checking.
					return new ParsedSearchComparisonOperator(old.Operator, old.First, ParsedSelectItem.FunctionCall(firstDataType.Name, old.Second), old.Alias, old.LayoutInformation);
				}
				if ((secondDataType != DataType.String) && (firstDataType == DataType.String))
				{
					return new ParsedSearchComparisonOperator(old.Operator, ParsedSelectItem.FunctionCall(secondDataType.Name, old.First), old.Second, old.Alias, old.LayoutInformation);
				}
				return old;
			}

			private TypecheckedColumnExpression TypeCheck(ParsedSelectItem parsed)
			{
				// Uses the same four flags as CreateTypecheckedExpression below, so the rewrite
				// sees the types the later type check will produce.
				Settings settings = new Visitors.Parsed.TypeCheck.Settings(true, true, false, false);
				TableScope tableScope = TableScope.FromTypeCheckContext(typeCheckContext, settings.AllowMultipleTablesInColumnExpression);

				// The rewritten tree is used only to compute the type; the caller keeps its own
				// operand.
				var datePartRewriter = new DatePartRewriter();
				parsed.Accept(datePartRewriter);
				parsed = (ParsedSelectItem)datePartRewriter.Result;

				TypeCheck rewriter = new TypeCheck(
					typeCheckContext,
					tableScope,
					settings,
					mainTableName,
					UsedPreprocessorVariables.None);
				parsed.Accept(rewriter);
				return ((TypecheckedColumnExpression) rewriter.Result);
			}
		}

		/// <summary>
		/// Passes false for the base method's boolean parameter and uses a table scope built from
		/// the same settings.
		/// </summary>
		public RelationExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName)
		{
			Settings settings = new Settings(true, true, false, false);
			TableScope tableScope = TableScope.FromTypeCheckContext(typecheckContext, settings.AllowMultipleTablesInColumnExpression);
			return CreateTypecheckedExpression(typecheckContext, tableScope, mainTableName, false, settings);
		}

		/// <summary>
		/// Ignores the supplied generator and preprocessor variables; the constructor substitutes
		/// PrettyPrint and None.
		/// </summary>
		protected override ParsedExpression<ParsedSelectItem, TypecheckedColumnExpression, RelationExpressionTypeChecked> Create(ParsedSelectItem ast, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
		{
			return new RelationExpressionParsed(ast, firstTableName, secondTableName);
		}

		/// <summary>
		/// The extra checker runs before wrapping, so any relation-specific rejection surfaces
		/// during type checking.
		/// </summary>
		protected override RelationExpressionTypeChecked Create(TypecheckedColumnExpression typeCheckedAst, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
		{
			typeCheckedAst.Accept(new RelationExpressionAdditionalTypeChecker());
			return new RelationExpressionTypeChecked(typeCheckedAst, originalExpressionGenerator, usedPreprocessorVariables);
		}

		/// <summary>
		/// Uses ordinal, case-sensitive string comparison against the two stored names.
		/// </summary>
		private void ValidateTableName(string tableName)
		{
			if (firstTableName != tableName && secondTableName != tableName)
			{
				throw ExceptionHelper.Argument("{0} is not one of the two tables this relation expression concerns itself with", tableName);
			}
		}

		/// <summary>
		/// Delegates the lookup by index to RelationExpressionPartFinder, which returns the
		/// comparison found there.
		/// </summary>
		private ParsedSearchComparisonOperator GetPart(int partIndex)
		{
			var relationExpressionPartFinder = new RelationExpressionPartFinder(partIndex);
			SyntaxTree.Accept(relationExpressionPartFinder);
			return relationExpressionPartFinder.Part;
		}

		/// <summary>
		/// Internal helper method for session analysis.
		/// </summary>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal Set<string> GetTableNames()
		{
			// Collects every table referenced anywhere in the tree, which need not be limited to
			// the two stored names.
			var tablesFinder = new AllTablesFinder();
			SyntaxTree.Accept(tablesFinder);
			return tablesFinder.Tables;
		}

		public string PrettyPrint()
		{
			return SyntaxTree.PrettyPrint();
		}

		/// <summary>
		/// Creates and exports a pretty printed version of this relation expression, but using the supplied mapping functions instead of actual property names.
		/// </summary>
		/// <param name="leftTableName">The left table name.</param>
		/// <param name="leftMapper">The left mapper.</param>
		/// <param name="rightTableName">The right table name.</param>
		/// <param name="rightMapper">The right mapper.</param>
		/// <param name="tableMapper">The table mapper.</param>
		/// <returns>The string with the right mapping, if set, otherwise with the actual names</returns>
		public string PrettyPrint(string leftTableName, NameMapper leftMapper, string rightTableName, NameMapper rightMapper, TableMapper tableMapper)
		{
			// The visitor builds a new tree with names remapped through the mappers; its ToString
			// gives the text, while the stored tree stays unchanged.
			var visitor = new DataRelationMapNamesVisitor(leftTableName, leftMapper, rightTableName, rightMapper, tableMapper);
			SyntaxTree.Accept(visitor);
			var tempResult = visitor.Result;
			return tempResult.ToString();
		}
	}
}
