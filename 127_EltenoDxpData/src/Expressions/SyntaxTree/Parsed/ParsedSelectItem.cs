using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// Base of every parsed expression node. Alias, layout, implicit alias and height are fixed at
	/// construction, and the static factories below only ever create new nodes, so shared instances
	/// such as True or Zero can be reused across trees.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal abstract class ParsedSelectItem : ParsedSqlAst
	{
		private readonly ParsedAlias alias;
		private readonly ASTLayoutInformation layout;
		private readonly string implicitAlias;
		private readonly int height;

		#region Constructors and members

		/// <summary>
		/// Shorthand for a node that has no implicit alias of its own. The empty string is stored
		/// instead of null.
		/// </summary>
		protected ParsedSelectItem(ParsedAlias alias, ASTLayoutInformation layout, int height)
			: this(alias, layout, string.Empty, height)
		{
		}

		/// <summary>
		/// Each subclass computes the height and passes it in; this class stores it without
		/// checking it.
		/// </summary>
		protected ParsedSelectItem(ParsedAlias alias, ASTLayoutInformation layout, string implicitAlias, int height)
		{
			this.alias = alias;
			this.layout = layout;
			this.implicitAlias = implicitAlias;
			this.height = height;
		}

		public abstract bool Composite { get; }

		public abstract T Accept<T>(IParsedSelectItemVisitor<T> visitor);

		/// <summary>
		/// A list that contains no elements.
		/// </summary>
		public static readonly ImmutableList<ParsedSelectItem> EmptyList = ImmutableList<ParsedSelectItem>.Empty;

		/// <summary>
		/// An expression that evaluates to the internal row index.
		/// </summary>
		public static readonly ParsedSelectItem InternalRowIndex = FunctionCall("_InternalRowIndex");

		/// <summary>
		/// The boolean constant true.
		/// </summary>
		public static readonly ParsedConstant<bool> True = new ParsedConstant<bool>(true, DataType.Boolean, null, null);

		/// <summary>
		/// The boolean constant false.
		/// </summary>
		public static readonly ParsedConstant<bool> False = new ParsedConstant<bool>(false, DataType.Boolean, null, null);

		/// <summary>
		/// The integer constant -1.
		/// </summary>
		public static readonly ParsedConstant<int> MinusOne = Constant(-1, DataType.Integer);

		/// <summary>
		/// The integer constant 0.
		/// </summary>
		public static readonly ParsedConstant<int> Zero = Constant(0, DataType.Integer);

		/// <summary>
		/// The integer constant 1.
		/// </summary>
		public static readonly ParsedConstant<int> One = Constant(1, DataType.Integer);

		/// <summary>
		/// The null constant.
		/// </summary>
		public static readonly ParsedNullConstant Null = new ParsedNullConstant(null, null);

		/// <summary>
		/// This is null when the item was not written with an explicit alias.
		/// </summary>
		public ParsedAlias Alias
		{
			get { return alias; }
		}

		public string ImplicitAlias
		{
			// An explicit alias always takes precedence. The stored implicit alias is used only
			// when Alias is null, so giving an item an alias changes the name reported here.
			get { return Alias != null ? Alias.Name : implicitAlias; }
		}

		public ASTLayoutInformation LayoutInformation
		{
			get { return layout; }
		}

		public virtual bool IsConstant
		{
			get { return false; }
		}

		/// <summary>
		/// This returns the value supplied by the subclass constructor; nothing in this class
		/// recomputes it from the children.
		/// </summary>
		public override int Height
		{
			get { return height; }
		}

		#endregion

		#region Standard Expressions

		/// <summary>
		/// Creates a parsed select item that represents a check if the expression is valid.
		/// </summary>
		/// <param name="expression">The expression to check.</param>
		/// <returns>
		/// The parsed select item to use in queries.
		/// </returns>
		public static ParsedSelectItem IsValid(ParsedSelectItem expression)
		{
			// The true flag and the null layout and alias slots are passed straight to
			// ParsedNullComparison, which decides what they mean.
			return new ParsedNullComparison(expression, true, null, null, null, null);
		}

		/// <summary>
		/// Creates an expression that returns true for the first N elements being evaluated. This expression is useful in
		/// conjunction with a where clause to limit the number of rows from a query to a maximum fixed size. If N is larger
		/// than the number of rows in the table, the expression returns true for all rows.
		/// </summary>
		/// <param name="count">The number of consecutive elements to return true.</param>
		/// <returns>An expression object that returns true for the first N elements being evaluated.</returns>
		public static ParsedSelectItem FirstNWhere(int count)
		{
			// Builds "_InternalRowIndex < count". For example, count 10 keeps the rows whose index
			// compares below 10.
			var countConstant = Constant(count, DataType.Integer);
			return LessThan(InternalRowIndex, countConstant);
		}

		/// <summary>
		/// Creates a parsed constant.
		/// </summary>
		/// <typeparam name="T">The .NET type of the value.</typeparam>
		/// <param name="value">The value of the constant.</param>
		/// <param name="dataType">The Elteno data value of the constant.</param>
		/// <returns>The created parsed constant without an alias.</returns>
		public static ParsedConstant<T> Constant<T>(T value, DataType dataType)
		{
			return new ParsedConstant<T>(value, dataType, null, null);
		}

		/// <summary>
		/// Creates a parsed constant that is aliased.
		/// </summary>
		/// <typeparam name="T">The .NET type of the value.</typeparam>
		/// <param name="value">The value of the constant.</param>
		/// <param name="dataType">The Elteno data type of the constant.</param>
		/// <param name="alias">The name of the alias.</param>
		/// <returns>The created parsed constant with the alias.</returns>
		public static ParsedConstant<T> Constant<T>(T value, DataType dataType, string alias)
		{
			return new ParsedConstant<T>(value, dataType, new ParsedAlias(alias), null);
		}

		/// <summary>
		/// Creates a parsed constant that is aliased.
		/// </summary>
		/// <typeparam name="T">The .NET type of the value.</typeparam>
		/// <param name="value">The value of the constant.</param>
		/// <param name="dataType">The Elteno data type of the constant.</param>
		/// <param name="alias">The parsed alias instance.</param>
		/// <returns>The created parsed constant with the alias.</returns>
		public static ParsedConstant<T> Constant<T>(T value, DataType dataType, ParsedAlias alias)
		{
			return new ParsedConstant<T>(value, dataType, alias, null);
		}

		/// <summary>
		/// Create an equal comparison.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>The created parsed binary operator.</returns>
		public static ParsedBinaryOperator Equal(ParsedSelectItem lhs, ParsedSelectItem rhs)
		{
			return new ParsedBinaryOperator("=", lhs, rhs, null, null);
		}

		/// <summary>
		/// Create an equal comparison in which null is considered equal to null.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>The created parsed binary operator.</returns>
		public static ParsedBinaryOperator NullEqual(ParsedSelectItem lhs, ParsedSelectItem rhs)
		{
			return new ParsedBinaryOperator("<=>", lhs, rhs, null, null);
		}

		/// <summary>
		/// Convenience method to make it easier to create parsed function calls for internal functions.
		/// </summary>
		/// <param name="functionName">The name of the function.</param>
		/// <param name="args">The arguments.</param>
		/// <param name="alias">The optional alias.</param>
		/// <param name="over">The optional over-clause.</param>
		/// <returns>The created parsed function call.</returns>
		public static ParsedFunctionCall FunctionCall(string functionName, ImmutableList<ParsedSelectItem> args, ParsedAlias alias = null, IEnumerable<ParsedSelectItem> over = null)
		{
			// A null over list becomes the shared EmptyList, so callers never see a null over
			// list. This relies on EmptyList being initialised before InternalRowIndex, which
			// calls this method. Static fields initialise in the order they are declared, so
			// EmptyList must stay above InternalRowIndex.
			return new ParsedFunctionCall(string.Empty, functionName, null, null, new ParsedExpressionList<ParsedSelectItem>(args, ImmutableList<ASTLayoutInformation>.Empty), null, over != null ? new ImmutableList<ParsedSelectItem>(over) : EmptyList, null, alias, null, false, false);
		}

		/// <summary>
		/// Convenience method to call FunctionCall without having to wrap it in ImmutableList.
		/// </summary>
		/// <param name="functionName">The name of the function.</param>
		/// <param name="args">The arguments.</param>
		/// <returns>The created parsed function call.</returns>
		public static ParsedFunctionCall FunctionCall(string functionName, params ParsedSelectItem[] args)
		{
			// The params array is wrapped as it is. Calling this with no arguments produces a call
			// with an empty argument list.
			return FunctionCall(functionName, new ImmutableList<ParsedSelectItem>(args));
		}

		/// <summary>
		/// Creates a parsed function call that will evaluate to the upper case version of the given expression.
		/// </summary>
		/// <param name="arg">The expression to get the upper case version of.</param>
		/// <returns>A select item representing the expression for performing the specified function.</returns>
		public static ParsedSelectItem Upper(ParsedSelectItem arg)
		{
			return FunctionCall("Upper", arg);
		}

		/// <summary>
		/// Creates a function call evaluating to the index of the needle (DXP string) with the haystack.
		/// </summary>
		/// <param name="needle">The needle, a column name.</param>
		/// <param name="haystack">The haystack, a DXP string.</param>
		/// <returns>
		/// The Create if operation.
		/// </returns>
		public static ParsedSelectItem Find(string needle, ParsedSelectItem haystack)
		{
			// The needle becomes a string constant and is passed as the first argument, ahead of
			// the haystack expression.
			return FunctionCall("Find", Constant(needle, DataType.String), haystack);
		}

		/// <summary>
		/// Creates a function call evaluating to true if the pattern (DXP string) matches the haystack, case insensitive.
		/// </summary>
		/// <param name="haystack">The expression to test.</param>
		/// <param name="pattern">The regular expression.</param>
		/// <returns>
		/// The Create and operation.
		/// </returns>
		public static ParsedSelectItem RxTestCI(ParsedSelectItem haystack, string pattern)
		{
			// Unlike Find, the haystack comes first and the pattern constant comes second.
			return FunctionCall("RxTestCI", haystack, Constant(pattern, DataType.String));
		}

		/// <summary>
		/// Creates a function call evaluating to the key of the item in the arg.
		/// </summary>
		/// <param name="arg">The column reference expression.</param>
		/// <returns>
		/// The Create if operation.
		/// </returns>
		public static ParsedFunctionCall KeyOf(ParsedColumnObject arg)
		{
			return FunctionCall("KeyOf", arg);
		}

		/// <summary>
		/// Creates a parsed function call that will evaluate to the lower case version of the given expression.
		/// </summary>
		/// <param name="arg">The expression to get the lower case version of.</param>
		/// <returns>A select item representing the expression for performing the specified function.</returns>
		public static ParsedFunctionCall Lower(ParsedSelectItem arg)
		{
			return FunctionCall("Lower", arg);
		}

		/// <summary>
		/// Creates a less than comparison.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>The created parsed function call.</returns>
		public static ParsedFunctionCall LessThan(ParsedSelectItem lhs, ParsedSelectItem rhs)
		{
			// Comparisons are built as function calls named by the operator symbol, not as
			// ParsedBinaryOperator. Equal and NullEqual, in contrast, build binary operators.
			return FunctionCall("<", lhs, rhs);
		}

		/// <summary>
		/// Creates a less than or equal to comparison.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>The created parsed function call.</returns>
		public static ParsedFunctionCall LessThanOrEqual(ParsedSelectItem lhs, ParsedSelectItem rhs)
		{
			return FunctionCall("<=", lhs, rhs);
		}

		/// <summary>
		/// Creates a greater than comparison.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>The created parsed function call.</returns>
		public static ParsedFunctionCall GreaterThan(ParsedSelectItem lhs, ParsedSelectItem rhs)
		{
			return FunctionCall(">", lhs, rhs);
		}

		/// <summary>
		/// Creates a greater than or equal to comparison.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>The created parsed function call.</returns>
		public static ParsedFunctionCall GreaterThanOrEqual(ParsedSelectItem lhs, ParsedSelectItem rhs)
		{
			return FunctionCall(">=", lhs, rhs);
		}

		/// <summary>
		/// Create an or operation.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>The created parsed binary operator.</returns>
		public static ParsedBinaryOperator Or(ParsedSelectItem lhs, ParsedSelectItem rhs)
		{
			return new ParsedBinaryOperator("Or", lhs, rhs, null, null);
		}

		/// <summary>
		/// Creates a function call with many operands to an or operation.
		/// </summary>
		/// <param name="arguments">The arguments to the function call.</param>
		/// <returns>The created parsed function call.</returns>
		public static ParsedSelectItem BigOr(ImmutableList<ParsedSelectItem> arguments)
		{
			// A single operand is returned unchanged, together with its own alias, and no wrapper
			// call is created. An empty list still produces an "_InternalBigOr" call with no
			// arguments.
			if (arguments.Count == 1)
			{
				return arguments[0];
			}
			return FunctionCall("_InternalBigOr", arguments);
		}

		/// <summary>
		/// Creates a function call with many operands to an and operation.
		/// </summary>
		/// <param name="arguments">The arguments to the function call.</param>
		/// <returns>The created parsed function call.</returns>
		public static ParsedSelectItem BigAnd(ImmutableList<ParsedSelectItem> arguments)
		{
			// Same single-operand shortcut as BigOr. An empty list produces an "_InternalBigAnd"
			// call with no arguments.
			if (arguments.Count == 1)
			{
				return arguments[0];
			}
			return FunctionCall("_InternalBigAnd", arguments);
		}

		/// <summary>
		/// Join all specified items with an AND operation. The division in
		/// halves help the SQL optimizer make a better final SQL query.
		/// </summary>
		/// <param name="arguments">The arguments to join. Must contain at least 1 element.</param>
		/// <returns>The created parsed binary operator.</returns>
		public static ParsedSelectItem AndTree(IList<ParsedSelectItem> arguments)
		{
			// Splits the range in half and recurses, so the tree depth grows logarithmically. For
			// example, 5 items split into 2 and 3, giving And(And(a,b), And(c,And(d,e))).
			ParsedSelectItem AndTreeImpl(int first, int count)
			{
				// The precondition of at least one element matters here. With a count of 0, both
				// halves are 0 and this base case is never reached.
				if (count == 1)
				{
					return arguments[first];
				}
				else
				{
					// Integer division puts the extra item of an odd count into the second half.
					int firstHalf = count / 2;
					int secondHalf = count - firstHalf;
					return And(AndTreeImpl(first, firstHalf), AndTreeImpl(first + firstHalf, secondHalf));
				}
			}
			// Items keep their original left-to-right order in the resulting tree.
			return AndTreeImpl(0, arguments.Count);
		}

		/// <summary>
		/// Create an and operation.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>The created parsed binary operator.</returns>
		public static ParsedBinaryOperator And(ParsedSelectItem lhs, ParsedSelectItem rhs)
		{
			return new ParsedBinaryOperator("And", lhs, rhs, null, null);
		}

		/// <summary>
		/// Creates a function call evaluating to the DXP String,
		/// either containing the given expression or the replacement value.
		/// </summary>
		/// <param name="expression">Expression to check if null.</param>
		/// <param name="replacement">The constant to replace the select item with if it is null.</param>
		/// <returns>
		/// The Create if operation.
		/// </returns>
		public static ParsedFunctionCall SubstituteNull<T>(ParsedSelectItem expression, ParsedConstant<T> replacement)
		{
			// The call is named "SN". The replacement is typed as a constant, so only literal
			// values can be substituted.
			return FunctionCall("SN", expression, replacement);
		}

		/// <summary>
		/// Creates a select item representing the expression "Is Null".
		/// </summary>
		/// <param name="expression">The select item to check for "is null".</param>
		/// <returns>A select item representing the expression "Is Null".</returns>
		public static ParsedFunctionCall IsNull(ParsedSelectItem expression)
		{
			// "Is Null" and "Is Not Null" are function names that contain spaces, not binary
			// operators.
			return FunctionCall("Is Null", expression);
		}

		/// <summary>
		/// Creates a select item representing the expression "Is Not Null".
		/// </summary>
		/// <param name="expression">The select item to check for "is not null".</param>
		/// <returns>A select item representing the expression "Is Not Null".</returns>
		public static ParsedFunctionCall IsNotNull(ParsedSelectItem expression)
		{
			return FunctionCall("Is Not Null", expression);
		}

		/// <summary>
		/// Creates a function call evaluating to the DXP Real
		/// containing the numeric value of the supplied item.
		/// </summary>
		/// <param name="arg">Item to evaluate numeric value of.</param>
		/// <param name="performCaching"><c>True</c> if cache should be performed, <c>false</c> otherwise.</param>
		/// <returns>
		/// The Create if operation.
		/// </returns>
		public static ParsedSelectItem NumericValue(ParsedSelectItem arg, bool performCaching)
		{
			// Only the function call is built here; the performCaching flag does not reach the
			// resulting node.
			return FunctionCall("NumericValue", arg);
		}

		/// <summary>
		/// Concatenates the row, concatenating all passed args.
		/// </summary>
		/// <param name="args">The arguments.</param>
		/// <returns>
		/// The Create if operation.
		/// </returns>
		public static ParsedSelectItem ConcatenateRow(params ParsedSelectItem[] args)
		{
			return ConcatenateRow(new ImmutableList<ParsedSelectItem>(args));
		}

		/// <summary>
		/// Creates a parsed select item for concatenating the strings of a row.
		/// </summary>
		/// <param name="args">The arguments.</param>
		/// <returns>
		/// The Create if operation.
		/// </returns>
		public static ParsedSelectItem ConcatenateRow(ImmutableList<ParsedSelectItem> args)
		{
			// With one argument there is nothing to concatenate. The value is instead formatted
			// using only valid values, and a null result is replaced by an empty string. Any other
			// count, including zero, becomes a "Concatenate" call.
			if (args.Count == 1)
			{
				return SubstituteNull(Format(args[0], false, false), Constant(string.Empty,DataType.String));
			}

			return FunctionCall("Concatenate", args);
		}

		/// <summary>
		/// Formats the supplied select item to a DXP string.
		/// </summary>
		/// <param name="arg">Select item to format.</param>
		/// <param name="formatInvalidValues">Whether or not to format or return null for invalid values.</param>
		/// <param name="cache">Whether or not to use caching for the select item.</param>
		/// <returns>
		/// The create if function call.
		/// </returns>
		public static ParsedSelectItem Format(ParsedSelectItem arg, bool formatInvalidValues, bool cache = false)
		{
			// The choice of function name encodes whether invalid values are formatted or not.
			return FunctionCall(formatInvalidValues ? "_InternalFormat" : "_InternalFormatValidOnly", arg);
		}

		/// <summary>
		/// Creates a function call evaluating to the DXP index
		/// containing the given value's numeric value.
		/// </summary>
		/// <param name="arg">Value for evaluation.</param>
		/// <param name="performCaching"><c>True</c> if cache should be performed, <c>false</c> otherwise.</param>
		/// <returns>
		/// The create if function call.
		/// </returns>
		public static ParsedFunctionCall ValueIndex(ParsedSelectItem arg, bool performCaching)
		{
			// This is built as "_InternalCategoryIndex", whatever the public method name suggests.
			// The performCaching flag is not passed on.
			return FunctionCall("_InternalCategoryIndex", arg);
		}

		/// <summary>
		/// Creates a parsed select item representing the select item DENSE_RANK(arg).
		/// </summary>
		/// <param name="arg">The select item to accept as input.</param>
		/// <returns>The created parsed function call, representing the call DENSE_RANK(arg).</returns>
		public static ParsedFunctionCall DenseRank(ParsedSelectItem arg)
		{
			return FunctionCall("DenseRank", arg);
		}

		/// <summary>
		/// Create an equal comparison.
		/// </summary>
		/// <param name="rowIndex">Index to get.</param>
		/// <returns>The created parsed binary operator.</returns>
		public static ParsedSelectItem WhereRow(int rowIndex)
		{
			// Selects exactly one row by index equality.
			return Equal(InternalRowIndex, Constant(rowIndex, DataType.Integer));
		}

		/// <summary>
		/// Creates a select item representing an and-expression, "minIndex" &lt;= row-index &lt;= "maxIndex".
		/// </summary>
		/// <param name="minIndex">The lower limit.</param>
		/// <param name="maxIndex">The upper limit.</param>
		/// <returns>A select item representing the expression "minIndex" &lt;= row-index &lt;= "maxIndex".</returns>
		public static ParsedSelectItem WindowWhere(int minIndex, int maxIndex)
		{
			// Both bounds are inclusive. For example, (3, 5) keeps rows 3, 4 and 5. When minIndex
			// is greater than maxIndex, no row satisfies the expression.
			return And(GreaterThanOrEqual(InternalRowIndex, Constant(minIndex, DataType.Integer)), LessThanOrEqual(InternalRowIndex, Constant(maxIndex, DataType.Integer)));
		}

		/// <summary>
		/// Creates a parsed function call representing the specified operation.
		/// </summary>
		/// <param name="arg1">The left hand side of the operation.</param>
		/// <param name="arg2">The right hand side of the operation.</param>
		/// <returns>The parsed function call.</returns>
		public static ParsedSelectItem Plus(ParsedSelectItem arg1, ParsedSelectItem arg2)
		{
			return new ParsedBinaryOperator("+", arg1, arg2, null, null);
		}

		/// <summary>
		/// Creates a parsed function call representing the specified operation.
		/// </summary>
		/// <param name="arg1">The left hand side of the operation.</param>
		/// <param name="arg2">The right hand side of the operation.</param>
		/// <param name="alias">An optional alias.</param>
		/// <returns>The parsed function call.</returns>
		public static ParsedSelectItem Minus(ParsedSelectItem arg1, ParsedSelectItem arg2, ParsedAlias alias = null)
		{
			return new ParsedBinaryOperator("-", arg1, arg2, alias, null);
		}

		/// <summary>
		/// Creates a parsed function call representing the specified operation.
		/// </summary>
		/// <param name="arg1">The left hand side of the operation.</param>
		/// <param name="arg2">The right hand side of the operation.</param>
		/// <param name="arg3">The right hand side of the operation.</param>
		/// <param name="arg4">The right hand side of the operation.</param>
		/// <returns>The parsed function call.</returns>
		public static ParsedSelectItem Width_Bucket(ParsedSelectItem arg1, ParsedSelectItem arg2, ParsedSelectItem arg3, ParsedSelectItem arg4)
		{
			return FunctionCall("Width_Bucket", arg1, arg2, arg3, arg4);
		}

		/// <summary>
		/// Creates a parsed function call representing the specified operation.
		/// </summary>
		/// <param name="arg1">The left hand side of the operation.</param>
		/// <param name="arg2">The right hand side of the operation.</param>
		/// <returns>The parsed function call.</returns>
		public static ParsedSelectItem Max(ParsedSelectItem arg1, ParsedSelectItem arg2)
		{
			// This two-argument form and the one-argument MaxAgg both build "Max". The number of
			// arguments is the only thing that tells them apart.
			return FunctionCall("Max", arg1, arg2);
		}

		/// <summary>
		/// Creates a parsed select item representing the select item that is the minimum value of the input.
		/// </summary>
		/// <param name="arg">The select item to accept as input.</param>
		/// <returns>A select item representing the minimum value of the input.</returns>
		public static ParsedSelectItem MinAgg(ParsedSelectItem arg)
		{
			// This shares the "Min" name with the two-argument Min below; only the number of
			// arguments differs.
			return FunctionCall("Min", arg);
		}

		/// <summary>
		/// Creates a parsed select item representing the select item that is the maximum value of the input.
		/// </summary>
		/// <param name="arg">The select item to accept as input.</param>
		/// <returns>A select item representing the maximum value of the input.</returns>
		public static ParsedSelectItem MaxAgg(ParsedSelectItem arg)
		{
			return FunctionCall("Max", arg);
		}

		/// <summary>
		/// Creates a parsed select item representing the function "_InternalAllIn".
		/// </summary>
		/// <param name="arg1">The left hand side of the operation.</param>
		/// <param name="arg2">The column object to check "all In".</param>
		/// <returns>A parsed function call that will execute an "_InternalAllIn".</returns>
		public static ParsedSelectItem AllIn(ParsedSelectItem arg1, ParsedColumnObject arg2)
		{
			return FunctionCall("_InternalAllIn", arg1, arg2);
		}

		/// <summary>
		/// Creates a parsed select item representing a distinct count call with a row limit.
		/// </summary>
		/// <param name="arg">The target expression to count distinct occurrences of.</param>
		/// <param name="limit">The count limit.</param>
		public static ParsedSelectItem InternalDistinctValueCount(ParsedSelectItem arg, int limit)
		{
			// The limit is embedded as an integer constant and is the second argument.
			return FunctionCall("_InternalDistinctValueCount", arg, Constant(limit, DataType.Integer));
		}

		/// <summary>
		/// Creates a parsed function call representing the specified operation.
		/// </summary>
		/// <param name="arg1">The left hand side of the operation.</param>
		/// <param name="arg2">The right hand side of the operation.</param>
		/// <returns>The parsed function call.</returns>
		public static ParsedSelectItem Min(ParsedSelectItem arg1, ParsedSelectItem arg2)
		{
			return FunctionCall("Min", arg1, arg2);
		}

		/// <summary>
		/// Creates a select item representing the "_InternalBarSorting" function call.
		/// </summary>
		/// <param name="values">The values to sort on.</param>
		/// <param name="valuesSortOrder">The sort order.</param>
		/// <param name="categories">The categories.</param>
		/// <returns>The parsed select item.</returns>
		public static ParsedSelectItem InternalBarSorting(ParsedSelectItem values, SortOrder valuesSortOrder, ParsedSelectItem categories)
		{
			// The sort order becomes a lowercase "asc" or "desc" string constant placed between
			// the values and the categories.
			ImmutableList<ParsedSelectItem> args = new ImmutableList<ParsedSelectItem>(values, Constant(GetSortOrderString(valuesSortOrder),DataType.String), categories);
			// This is built directly rather than through FunctionCall, so that cache can be set to
			// true.
			return new ParsedFunctionCall(string.Empty, "_InternalBarSorting", null, null, new ParsedExpressionList<ParsedSelectItem>(args, ImmutableList<ASTLayoutInformation>.Empty), null, EmptyList, null, null, null, cache: true, disableOverOptimizations: false);
		}

		/// <summary>
		/// Creates a select item representing the "Sum" function call with an over clause.
		/// </summary>
		/// <param name="sumExpression">The expression to sum. Note that only this expression can be aliased.</param>
		/// <param name="groupByColumns">The grouping columns.</param>
		/// <returns>The parsed select item.</returns>
		public static ParsedSelectItem SumOver(ParsedSelectItem sumExpression, ImmutableList<ParsedColumnObject> groupByColumns)
		{
			// The grouping columns go into the over list, not the argument list. The only argument
			// is the sum expression, and it is the only place an alias can travel.
			ImmutableListBuilder<ParsedSelectItem> builder = new ImmutableListBuilder<ParsedSelectItem>();
			foreach (ParsedColumnObject groupByColumn in groupByColumns)
			{
				builder.Add(groupByColumn);
			}
			ImmutableList<ParsedSelectItem> args = new ImmutableList<ParsedSelectItem>(sumExpression);
			return new ParsedFunctionCall(null, "Sum", null, null, new ParsedExpressionList<ParsedSelectItem>(args, ImmutableList<ASTLayoutInformation>.Empty), null, builder.Build(), null, null, null, cache: false, disableOverOptimizations: false);
		}

		/// <summary>
		/// Create an "_InternalSortBy" function call for internal SQL ordering.
		/// </summary>
		/// <param name="columnToSort">The column.</param>
		/// <param name="sortOrder">The sort order.</param>
		/// <param name="sortByExpressions">The secondary sorting expressions.</param>
		/// <param name="cache">Whether to enable caching or not.</param>
		/// <returns>The parsed select item.</returns>
		[SuppressMessage("Elteno.Rules", "FSP1402:DXPEnumTypesMustIncludeNotImplementedValueRule", Justification = "Not relevant.")]
		public static ParsedSelectItem InternalSortBy(ParsedSelectItem columnToSort, SortOrder sortOrder, ImmutableList<ParsedSelectItem> sortByExpressions, bool cache)
		{
			// Argument order is: the column, then the direction constant, then the secondary
			// expressions.
			ImmutableListBuilder<ParsedSelectItem> args = new ImmutableListBuilder<ParsedSelectItem>(columnToSort);
			switch (sortOrder)
			{
				case SortOrder.Ascending:
					// The capitalised "Asc" and "Desc" used here differ in case from the strings
					// produced by GetSortOrderString.
					args.Add(Constant("Asc", DataType.String));
					break;
				case SortOrder.Descending:
					args.Add(Constant("Desc", DataType.String));
					break;
				default:
					// Any SortOrder value other than Ascending or Descending throws here, before
					// any node is built.
					throw new EnumNotImplementedException<SortOrder>(sortOrder);
			}
			args.AddRange(sortByExpressions);
			return new ParsedFunctionCall(null, "_InternalSortBy", null, null, new ParsedExpressionList<ParsedSelectItem>(args.Build(), ImmutableList<ASTLayoutInformation>.Empty), null, EmptyList, null, null, null, cache: cache, disableOverOptimizations: false);
		}

		/// <summary>
		/// Creates a parsed cast operator.
		/// </summary>
		/// <param name="expression">The expression to cast.</param>
		/// <param name="dataType">The new data type.</param>
		/// <returns>The parsed select item.</returns>
		public static ParsedSelectItem Cast(ParsedSelectItem expression, DataType dataType)
		{
			// The cast to ParsedAlias picks the intended ParsedCast constructor overload for a
			// null argument.
			return new ParsedCast(expression, dataType, (ParsedAlias)null, null, null);
		}

		/// <summary>
		/// Creates a parsed cast operator.
		/// </summary>
		/// <param name="expression">The expression to cast.</param>
		/// <param name="dataType">The new data type.</param>
		/// <param name="alias">The alias name.</param>
		/// <returns>The parsed select item.</returns>
		public static ParsedSelectItem Cast(ParsedSelectItem expression, DataType dataType, string alias)
		{
			return new ParsedCast(expression, dataType, new ParsedAlias(alias), null, null);
		}

		/// <summary>
		/// Creates a parsed function call representing the specified operation.
		/// </summary>
		/// <param name="arg">The operand to take logarithm of.</param>
		/// <returns>The parsed function call.</returns>
		public static ParsedSelectItem Log10(ParsedSelectItem arg)
		{
			return FunctionCall("Log10", arg);
		}

		/// <summary>
		/// Create a function call evaluating to extracts the amount of full hours from a date and time.
		/// </summary>
		/// <param name="arg">The expression to extract hours from.</param>
		public static ParsedSelectItem Hours(ParsedSelectItem arg)
		{
			return FunctionCall("Hours", arg);
		}

		/// <summary>
		/// Create a function call evaluating to extracts the amount of full seconds from a date and time.
		/// </summary>
		/// <param name="arg">The expression to extract seconds from.</param>
		public static ParsedSelectItem Seconds(ParsedSelectItem arg)
		{
			return FunctionCall("Seconds", arg);
		}

		/// <summary>
		/// Create a function call evaluating to extracts the amount of full minutes from a date and time.
		/// </summary>
		/// <param name="arg">The expression to extract minutes from.</param>
		public static ParsedSelectItem Minutes(ParsedSelectItem arg)
		{
			return FunctionCall("Minutes", arg);
		}

		/// <summary>
		/// Create a function call evaluating to the extracts the amount of full days from a date and time.
		/// </summary>
		/// <param name="arg">The expression to extract days from.</param>
		public static ParsedSelectItem Days(ParsedSelectItem arg)
		{
			return FunctionCall("Days", arg);
		}

		/// <summary>
		/// Create a function call evaluating to the boolean value indicating whether or not the binary large object
		/// represents a valid bitmap.
		/// </summary>
		/// <param name="arg">The binary large object to name test.</param>
		/// <returns>A boolean value indicating whether or not the test passes.</returns>
		public static ParsedSelectItem IsBitmap(ParsedSelectItem arg)
		{
			return FunctionCall("_InternalIsBitmap", arg);
		}

		/// <summary>
		/// Create a function call evaluating to the boolean value indicating whether or not the binary large object
		/// represents a valid image.
		/// </summary>
		/// <param name="arg">The binary large object to name test.</param>
		/// <returns>A boolean value indicating whether or not the test passes.</returns>
		public static ParsedSelectItem IsImage(ParsedSelectItem arg)
		{
			return FunctionCall("_InternalIsImage", arg);
		}

		/// <summary>
		/// Creates a count summarization expression.
		/// </summary>
		/// <param name="arg">The expression to count.</param>
		/// <returns>A summarization expression.</returns>
		public static ParsedSelectItem Count(ParsedSelectItem arg)
		{
			return FunctionCall("Count", arg);
		}

		/// <summary>
		/// Create a function call evaluating to the first applicable value in the given select item.
		/// </summary>
		/// <param name="arg">The select item to find the first value in.</param>
		public static ParsedSelectItem FirstAgg(ParsedSelectItem arg)
		{
			return FunctionCall("First", arg);
		}

		/// <summary>
		/// Creates a unique count summarization expression.
		/// </summary>
		/// <param name="arg">The expression to create a unique count for.</param>
		/// <returns>A unique count summarization expression.</returns>
		public static ParsedSelectItem UniqueCount(ParsedSelectItem arg)
		{
			return UniqueCount(arg, null);
		}

		/// <summary>
		/// Creates a unique count summarization expression.
		/// </summary>
		/// <param name="arg">The expression to create a unique count for.</param>
		/// <param name="alias">An optional alias.</param>
		/// <returns>A unique count summarization expression.</returns>
		public static ParsedSelectItem UniqueCount(ParsedSelectItem arg, ParsedAlias alias)
		{
			return new ParsedFunctionCall(null, "UniqueCount", null, null, new ParsedExpressionList<ParsedSelectItem>(new ImmutableList<ParsedSelectItem>(arg), ImmutableList<ASTLayoutInformation>.Empty), null, EmptyList, null, alias, null, false, false);
		}

		/// <summary>
		/// Create a function call evaluating to the boolean value indicating whether or not the binary large object
		/// represents a valid PNG.
		/// </summary>
		/// <param name="arg">The binary large object to name test.</param>
		/// <returns>A boolean value indicating whether or not the test passes.</returns>
		public static ParsedSelectItem IsPng(ParsedSelectItem arg)
		{
			return FunctionCall("_InternalIsPng", arg);
		}

		/// <summary>
		/// Create a function call evaluating to the real value of the supplied expression rounded with the supplied amount of
		/// decimals.
		/// </summary>
		/// <param name="arg">The select item to target.</param>
		/// <param name="decimals">The amount of decimals to round.</param>
		/// <returns>A rounded real value.</returns>
		public static ParsedSelectItem Round<T>(ParsedSelectItem arg, ParsedConstant<T> decimals)
		{
			// Round and InternalRound differ only in the function name they emit.
			return FunctionCall("Round", arg, decimals);
		}

		/// <summary>
		/// Create a function call evaluating to the real value of the supplied expression rounded with the supplied amount of
		/// decimals.
		/// </summary>
		/// <param name="arg">The select item to target.</param>
		/// <param name="decimals">The amount of decimals to round.</param>
		/// <returns>A rounded real value.</returns>
		public static ParsedSelectItem InternalRound<T>(ParsedSelectItem arg, ParsedConstant<T> decimals)
		{
			return FunctionCall("_InternalRound", arg, decimals);
		}

		/// <summary>
		/// Creates a parsed select item representing the "IN" expression, i.e the operand is tested
		/// against every expression in the supplied list.
		/// </summary>
		/// <param name="left">The operand is the left-hand side.</param>
		/// <param name="right">The list of expressions to test the operand against.</param>
		/// <returns>A select item representing the expression "left-hand-operand" IN ("item1", "item2", ... ).</returns>
		public static ParsedSelectItem In(ParsedSelectItem left, ImmutableList<ParsedSelectItem> right)
		{
			// The false flag is passed to ParsedInComparison as given; this method does not
			// interpret it.
			return new ParsedInComparison(left, right, false, null, null, null);
		}

		/// <summary>
		/// Creates a parsed function call computing the absolute value.
		/// </summary>
		/// <param name="arg">The expression to compute the absolute value of.</param>
		/// <returns>A expression object with the computed absolute value.</returns>
		public static ParsedSelectItem Abs(ParsedSelectItem arg)
		{
			return FunctionCall("Abs", arg);
		}

		/// <summary>
		/// Creates a parsed select item representing the divide operation.
		/// </summary>
		/// <param name="arg1">The left hand side of the operation.</param>
		/// <param name="arg2">The right hand side of the operation.</param>
		/// <returns>A expression object that represents a arg1 / arg2 operation.</returns>
		public static ParsedSelectItem Divide(ParsedSelectItem arg1, ParsedSelectItem arg2)
		{
			return new ParsedBinaryOperator("/", arg1, arg2, null, null);
		}

		/// <summary>
		/// Creates a parsed select item representing the product of the specified select items.
		/// </summary>
		/// <param name="arg1">The left hand side of the operation.</param>
		/// <param name="arg2">The right hand side of the operation.</param>
		/// <returns>A expression object that represents a arg1 * arg2 operation.</returns>
		public static ParsedSelectItem Product(ParsedSelectItem arg1, ParsedSelectItem arg2)
		{
			// The binary operator is named "Product", not "*".
			return new ParsedBinaryOperator("Product", arg1, arg2, null, null);
		}

		/// <summary>
		/// Creates a parsed select item representing an if statement.
		/// </summary>
		/// <param name="condition">The condition of the if clause.</param>
		/// <param name="thenClause">The then clause.</param>
		/// <param name="elseClause">The else clause.</param>
		/// <param name="alias">The alias of the expression.</param>
		/// <returns>A expression object that represents a if statement.</returns>
		public static ParsedSelectItem If(ParsedSelectItem condition, ParsedSelectItem thenClause, ParsedSelectItem elseClause, ParsedAlias alias = null)
		{
			return FunctionCall("If", new ImmutableList<ParsedSelectItem>(condition, thenClause, elseClause), alias);
		}

		/// <summary>
		/// Creates a parsed select item representing an if statement.
		/// </summary>
		/// <param name="condition">The condition of the if clause.</param>
		/// <param name="thenClause">The then clause.</param>
		/// <returns>A expression object that represents a if statement.</returns>
		public static ParsedSelectItem If(ParsedSelectItem condition, ParsedSelectItem thenClause)
		{
			// With no else branch, rows that fail the condition yield the shared Null constant.
			return If(condition, thenClause, Null, null);
		}

		/// <summary>
		/// Creates a select item representing one single item if there is only one single sequential sequence of indices
		/// starting with the first index. Collapses consecutive indices into equality checks for limit_to_markings or or
		/// comparisons that might be needed for low level comparisons.
		/// </summary>
		/// <param name="indices">An enumerable collection of index numbers that identifies the rows in the table</param>
		/// <returns>A constant of a parsed function call representing a sequence of checks that is conditional on that there is a sequential sequence of indices starting with the first one in the supplied collection. If there is more than one, a big-or call is made. </returns>
		public static ParsedSelectItem OrderedIndicesWhere(IEnumerable<int> indices)
		{
			// An empty sequence throws from First() here, before the count check below is reached.
			// The sequence is also enumerated a second time by the foreach.
			int firstIndex = indices.First();
			int currentLength = 0;
			ImmutableListBuilder<ParsedSelectItem> exprListBuilder = new ImmutableListBuilder<ParsedSelectItem>();
			// Groups consecutive ascending runs. For example, 3,4,5,9 becomes WindowWhere(3,5) and
			// WhereRow(9), which are then combined with BigOr. A value that does not continue the
			// current run, such as a duplicate or a smaller number, starts a new run.
			foreach (int i in indices)
			{
				// The first element always matches here, because currentLength starts at 0. The
				// first run therefore begins without emitting anything.
				if (i == firstIndex + currentLength)
				{
					++currentLength;
				}
				else
				{
					// A closed run of length 1 becomes an equality check. Longer runs become an
					// inclusive window that ends at firstIndex + currentLength - 1.
					ParsedSelectItem indexExpr = currentLength == 1 ? ParsedSelectItem.WhereRow(firstIndex) : ParsedSelectItem.WindowWhere(firstIndex, firstIndex + currentLength - 1);
					exprListBuilder.Add(indexExpr);
					currentLength = 1;
					firstIndex = i;
				}
			}
			// The last run is still open when the loop ends, so it is emitted here.
			if (currentLength > 0)
			{
				ParsedSelectItem indexExpr = currentLength == 1 ? ParsedSelectItem.WhereRow(firstIndex) : ParsedSelectItem.WindowWhere(firstIndex, firstIndex + currentLength - 1);
				exprListBuilder.Add(indexExpr);
			}

			if (exprListBuilder.Count == 0)
			{
				throw ExceptionHelper.Argument("Expected at least one index");
			}
			// A single run is returned as it is, without a BigOr wrapper.
			if (exprListBuilder.Count == 1)
			{
				return exprListBuilder[0];
			}
			return BigOr(exprListBuilder.Build());
		}

		#endregion

		#region Misc constructor convenience methods

		/// <summary>
		/// Creates a parsed column object.
		/// </summary>
		/// <param name="name">The column name.</param>
		/// <returns>A expression object that represents the column name.</returns>
		public static ParsedColumnObject Column(QualifiedName name)
		{
			return new ParsedColumnObject(name, null, null, null, null);
		}

		/// <summary>
		/// Creates a parsed column object with the specified alias.
		/// </summary>
		/// <param name="name">The column name.</param>
		/// <param name="alias">The alias.</param>
		/// <returns>A expression object representing the column name and the specified alias.</returns>
		public static ParsedColumnObject Column(QualifiedName name, string alias)
		{
			return new ParsedColumnObject(name, new ParsedAlias(alias), null, null, null);
		}

		/// <summary>
		/// Creates a parsed column.
		/// </summary>
		/// <param name="name">The column name.</param>
		/// <param name="alias">The alias.</param>
		/// <returns>A expression object representing the column name and the specified alias.</returns>
		public static ParsedColumnObject Column(QualifiedName name, ParsedAlias alias)
		{
			return new ParsedColumnObject(name, alias, null, null, null);
		}
		
		#endregion

		#region Expressions for data and view drop zones

		public static ParsedSelectItem FormattedCursorExpression(CxxDataColumn column, bool formatInvalidValues, bool cache = false)
		{
			// The column is referenced by its unqualified name, built from column.Properties.Name
			// with a null qualifier.
			return ParsedSelectItem.Format(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, null)), formatInvalidValues, cache);
		}

		public static ParsedSelectItem FormattedHierarchyCursorExpression(CxxDataHierarchy hierarchy, string prefix, string concatenator, string postfix, bool formatInvalidValues)
		{
			// The argument layout is: prefix, then level1, then concatenator before each later
			// level, then postfix. For two levels, that gives 5 arguments. With no levels, only
			// the prefix and postfix remain.
			ImmutableListBuilder<ParsedSelectItem> args = new ImmutableListBuilder<ParsedSelectItem>();
			args.Add(ParsedSelectItem.Constant(prefix, DataType.String));
			HierarchyExpressionParsed expression = HierarchyExpressionParsed.Create(hierarchy.Expression);
			bool isValid = hierarchy.IsValid;
			string emptyValue = "(Empty)";
			// This flag puts the concatenator between levels only, never before the first level.
			bool first = true;
			foreach (ColumnExpressionParsed part in expression.LevelExpressions)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					args.Add(ParsedSelectItem.Constant(concatenator, DataType.String));
				}
				// For an invalid hierarchy, every level becomes the literal "(Empty)". Each of
				// these constants keeps the level's alias when the level has one.
				if (isValid)
				{
					args.Add(ParsedSelectItem.Format(part.SyntaxTree, formatInvalidValues, cache: false));
				}
				else
				{
					ParsedAlias alias = part.Alias != null ? new ParsedAlias(part.Alias) : null;
					args.Add(ParsedSelectItem.Constant(emptyValue, DataType.String, alias));
				}
			}
			args.Add(ParsedSelectItem.Constant(postfix, DataType.String));

			// The list always holds at least prefix and postfix, so ConcatenateRow never takes its
			// single-argument path here.
			return ParsedSelectItem.ConcatenateRow(args.Build());
		}

		public static ParsedSelectItem NumericCursorExpression(CxxDataColumn column, bool replaceInvalid, double invalidReplacement, bool performCaching)
		{
			ParsedSelectItem expression = ParsedSelectItem.NumericValue(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, null)), performCaching);
			// When replaceInvalid is set, a null numeric value becomes the Real constant
			// invalidReplacement.
			if (replaceInvalid)
			{
				expression = ParsedSelectItem.SubstituteNull(expression, ParsedSelectItem.Constant<double>(invalidReplacement, DataType.Real));
			}
			return expression;
		}

		public static ParsedSelectItem TimeCursorExpression(CxxDataColumn column)
		{
			return ParsedSelectItem.Cast(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, null)), DataType.DateTime);
		}

		#endregion

		public ParsedSelectItem Minus(ParsedSelectItem other)
		{
			return ParsedSelectItem.Minus(this, other);
		}

		public ParsedSelectItem In(ImmutableList<ParsedSelectItem> other)
		{
			return ParsedSelectItem.In(this, other);
		}

		public ParsedSelectItem Divide(ParsedSelectItem other)
		{
			return ParsedSelectItem.Divide(this, other);
		}

		#region As

		public virtual T As<T>() where T : ParsedSelectItem
		{
			return this as T;
		}

		public virtual T AsWithNoPostAggregate<T>() where T : ParsedSelectItem
		{
			return this as T;
		}

		#endregion

		#region Pretty Print methods

		/// <summary>
		/// Sealed so the alias is always printed after the node body; subclasses supply only
		/// PrettyPrintCore.
		/// </summary>
		public sealed override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// PrettyPrint calls core method to perform pretty print.
			PrettyPrintCore(context, resultStringBuilder);			
			if (Alias != null)
			{
				Alias.PrettyPrint(context, resultStringBuilder);
			}
		}

		protected abstract void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder);

		/// <summary>
		/// Line breaks come from this item's stored layout; the context decides whether any are
		/// added.
		/// </summary>
		protected bool AddLineBreaks(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			return context.AddNewLines(layout, resultStringBuilder);
		}
		#endregion

		/// <summary>
		/// Returns the SQL code monikers for the corresponding <see cref="SortOrder"/>.
		/// </summary>
		/// <param name="sortOrder">The sort order.</param>
		/// <returns>The monikers.</returns>
		[SuppressMessage("Elteno.Rules", "FSP1402:DXPEnumTypesMustIncludeNotImplementedValueRule", Justification = "Not relevant.")]
		private static string GetSortOrderString(SortOrder sortOrder)
		{
			// The lowercase strings returned here are the sort monikers used by
			// InternalBarSorting.
			switch (sortOrder)
			{
				case SortOrder.Ascending:
					return "asc";
				case SortOrder.Descending:
					return "desc";
				default:
					throw new EnumNotImplementedException<SortOrder>(sortOrder);
			}
		}
	}
}
