/*
 * Wraps a typechecked axis syntax tree behind a private Impl object, answers questions about its
 * shape (binning, aggregating, simple column, row count) and turns it back into a parsed axis
 * expression. CreateContinuous picks ContinuousImpl for post-aggregating trees and
 * CreateCategorical picks CategoricalImpl for plain column expressions. Both share all query logic
 * in the abstract Impl and differ only in how AsParsed rebuilds the parsed form. Referenced table
 * names are collected once in the constructor, while column names, OVER detection and aggregation
 * checks run a fresh visitor on each call. A static helper combines data types and formatters of
 * several axis expressions for unpivoting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using DataTable = Elteno.Dxp.Data.DataTable;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// Axis expression that has been parsed, qualified and typechecked.
	/// </summary>
	internal sealed class AxisExpressionTypeChecked
	{
		private readonly Impl impl;
		private readonly ImmutableSet<string> referredTables;

		private AxisExpressionTypeChecked(Impl impl)
		{
			this.impl = impl;

			// Tables are gathered once here and cached in an immutable set, so TableNames does not
			// walk the tree again; impl is readonly, so the cache follows the same tree.
			var tablesFinder = new AllTablesFinder();
			this.impl.Accept(tablesFinder);

			this.referredTables = new ImmutableSet<string>(tablesFinder.Tables);
		}

		public DataType DataType
		{
			get { return this.impl.DataType; }
		}

		public ImmutableDataColumnProperties Properties
		{
			get { return this.impl.Properties; }
		}

		public bool IsBinning
		{
			get { return this.impl.IsBinning; }
		}

		/// <summary>
		/// True if axis is binning with categorical binning method.
		/// </summary>
		public bool IsCategoricalBinByDateTime
		{
			get { return this.impl.IsCategoricalBinByDateTime; }
		}

		public bool IsAggregating
		{
			get { return this.impl.IsAggregating; }
		}

		public bool IsAggregatingOrConstant
		{
			get { return this.impl.IsAggregatingOrConstant; }
		}

		public bool IsSimpleColumn
		{
			get { return this.impl.IsSimpleColumn; }
		}

		public bool IsSimple
		{
			get { return this.impl.IsSimple; }
		}

		public bool IsRowCount
		{
			get { return this.impl.IsRowCount; }
		}

		public IImmutableSet<string> TableNames
		{
			get { return this.referredTables; }
		}

		public IImmutableSet<QualifiedName> ColumnNamesQualified
		{
			get
			{
				// A new visitor walks the tree on every read, so callers needing the set
				// repeatedly should keep the returned value.
				var columnsFinder = new AllColumnsFinder();
				this.impl.Accept(columnsFinder);

				return columnsFinder.QualifiedColumnNames;
			}
		}

		public bool HasOverMethod
		{
			get
			{
				// Searches the whole tree for OVER expressions, not only the root call.
				var checker = new ContainsOverExpressionFinder();
				this.impl.SyntaxTree.Accept(checker);

				return checker.OverExpressionsFound;
			}
		}

		/// <summary>
		/// For testing purposes. The tree.
		/// </summary>
		internal TypecheckedColumnExpression TypecheckedSyntaxTree
		{
			get { return this.impl.SyntaxTree; }
		}

		public bool TryGetSimpleMethod(out string method)
		{
			// Succeeds only when the root is a one-argument call on a bare column, with no OVER
			// part, no DISTINCT, and a name that TimeHierarchy.IsTimeLevel rejects; for example
			// Sum([Sales]) yields "Sum", while Sum(distinct [Sales]) or a call wrapping another
			// call fails. Impl.IsSimple uses the same conditions, so change both together.
			TypecheckedFunctionCall funCall = this.impl.SyntaxTree.As<TypecheckedFunctionCall>();

			if (funCall != null &&
				funCall.Arguments.Count == 1 &&
				funCall.OverExpressions.Count == 0 &&
				funCall.Arguments[0] is TypecheckedColumnObject &&
				!funCall.Parsed.Distinct &&
				!TimeHierarchy.IsTimeLevel(funCall.Parsed.FunctionName))
			{
				method = funCall.Parsed.FunctionName;
				return true;
			}

			method = null;
			return false;
		}

		public bool ContainsAggregationMethod()
		{
			// An OVER expression anywhere, or a post-aggregate expression with no initial
			// expression, counts as aggregating before the tree visitor runs.
			if (this.HasOverMethod)
			{
				return true;
			}

			// AsParsed builds a new parsed expression on each call, so this check pays for that
			// conversion.
			if (this.AsParsed().HasPostAggregateExpressionWithoutInitialExpression)
			{
				return true;
			}

			var investigator = new ContainsAggregationMethodFinder();
			this.impl.SyntaxTree.Accept(investigator);

			return investigator.ContainsAggregationMethod;
		}

		public bool TryGetBinningColumnDataType(out DataType dataType)
		{
			return this.impl.TryGetBinningColumnDataType(out dataType);
		}

		/// <summary>
		/// Converts this typechecked axis expression to a concrete parsed version
		/// so that it can be presented or persisted. Note that invoking this method
		/// each time you need the underlying expressions is suboptimal performance-wise.
		/// </summary>
		public AxisExpressionParsed AsParsed()
		{
			return this.impl.AsParsed();
		}

		public bool ContainsOnlyRowMethods(params string[] exceptions)
		{
			var containsOnlyRowMethodsInvestigator = new ContainsOnlyRowMethodsVisitor(exceptions);

			this.impl.SyntaxTree.Accept(containsOnlyRowMethodsInvestigator);

			return containsOnlyRowMethodsInvestigator.ContainsOnlyRowMethods;
		}

		/// <summary>
		/// Returns true if all columns accessed are within aggregation methods.
		/// </summary>
		public bool AllColumnsInsideAggregationMethods()
		{
			// The finder collects columns that sit outside any aggregation method; an empty result
			// means every column is inside one, which also holds when the expression uses no
			// columns.
			var investigator = new ColumnsNotInsideAggregationMethodFinder(false);

			this.TypecheckedSyntaxTree.Accept(investigator);

			return investigator.Columns.Count == 0;
		}

		[DoNotUseOutsideAssembly]
		internal static AxisExpressionTypeChecked CreateContinuous(TypecheckedPostAggregatingExpression expression)
		{
			return new AxisExpressionTypeChecked(new ContinuousImpl(expression));
		}

		[DoNotUseOutsideAssembly]
		internal static AxisExpressionTypeChecked CreateCategorical(TypecheckedColumnExpression expression)
		{
			return new AxisExpressionTypeChecked(new CategoricalImpl(expression));
		}

		[DoNotUseOutsideAssembly]
		internal static void GetUnpivotDataTypeAndFormatter(IEnumerable<AxisExpressionTypeChecked> expressions, out DataType dataType, out IDataFormatter formatter)
		{
			// Rejects a null or empty collection; the result type comes from
			// DataType.GetUnpivotResultType over all input types, and the formatter is combined
			// from every input's properties.
			Robustness.ValidateArgumentNotNull("expressions", expressions);

			// Materialised once so the input is enumerated only once and both projections below
			// see the same items in the same order.
			List<AxisExpressionTypeChecked> expressionList = expressions.ToList();

			if (expressionList.Count == 0)
			{
				throw ExceptionHelper.Argument("Collection must not be empty.");
			}

			List<DataType> types =
				expressionList.Select(delegate(AxisExpressionTypeChecked e)
										{
											return e.Properties.DataType;
										}).ToList();

			dataType = DataType.GetUnpivotResultType(types);

			// create a dummy container
			var wrappedContainer = new WrappedPropertyContainer(dataType.DefaultProperties);

			// The combined formatter starts from the default properties of the unpivot result type
			// held in the wrapped container, then takes each expression's properties into account.
			List<IDataPropertiesAccessor> propertiesAccessors =
				expressionList.Select(delegate(AxisExpressionTypeChecked e)
										{
											return e.Properties;
										}).Cast<IDataPropertiesAccessor>().ToList();

			formatter = DataColumnProperties.CombineFormatterProperty(dataType, wrappedContainer, propertiesAccessors);
		}

		/// <summary>
		/// Holds the syntax tree and implements every query; subclasses add only a typed copy of
		/// the tree so AsParsed can rebuild the matching parsed kind.
		/// </summary>
		private abstract class Impl
		{
			private readonly TypecheckedColumnExpression syntaxTree;
			public abstract AxisExpressionParsed AsParsed();

			protected Impl(TypecheckedColumnExpression syntaxTree)
			{
				this.syntaxTree = syntaxTree;
			}

			public DataType DataType
			{
				get { return this.SyntaxTree.ReturnType.DataType; }
			}

			public bool IsRowCount
			{
				get
				{
					// True only for a root call named Count, compared case-insensitively, with
					// zero arguments; Count([X]) or count() wrapped in another call gives false.
					TypecheckedFunctionCall funCall = this.SyntaxTree.As<TypecheckedFunctionCall>();

					if (funCall == null)
					{
						return false;
					}

					return funCall.Parsed.FunctionName.Equals("Count", StringComparison.OrdinalIgnoreCase) &&
						   funCall.Arguments.Count == 0;
				}
			}

			/// <summary>
			/// Categorical bin by date time with non-continuous levels.
			/// </summary>
			public bool IsCategoricalBinByDateTime
			{
				get
				{
					TypecheckedFunctionCall function = syntaxTree.As<TypecheckedFunctionCall>();

					// Only a root BinByDateTimeConcatenate call qualifies; argument 1 must be a
					// string constant holding the levels, otherwise the result is false.
					if (function != null && function.Parsed.FunctionName.Equals("BinByDateTimeConcatenate", StringComparison.OrdinalIgnoreCase))
					{
						TypecheckedConstant<string> levelsConstant = function.Arguments[1] as TypecheckedConstant<string>;

						if (levelsConstant == null)
						{
							return false;
						}

						TimeHierarchyLevelsExpression levels = TimeHierarchyLevelsExpression.Create(levelsConstant.Parsed.Value);
						// The binning is categorical when the parsed levels are not continuous for
						// the data type of argument 0, the binned column.
						return !levels.IsContinuous(function.Arguments[0].ReturnType.DataType);

					}
					return false;
				}
			}

			public ImmutableDataColumnProperties Properties
			{
				get { return this.SyntaxTree.Properties; }
			}

			public bool IsBinning
			{
				get
				{
					// Binning means the root call is a name accepted by
					// ColumnExpressionParsed.IsBinningFunctionName or BinByDateTimeConcatenate,
					// which is tested separately here.
					TypecheckedFunctionCall binningFunction = this.SyntaxTree.As<TypecheckedFunctionCall>();
					return
						binningFunction != null &&
						(ColumnExpressionParsed.IsBinningFunctionName(binningFunction.Parsed.FunctionName) || binningFunction.Parsed.FunctionName.Equals("BinByDateTimeConcatenate",StringComparison.OrdinalIgnoreCase));
				}
			}

			public bool IsAggregating
			{
				get { return this.SyntaxTree.IsAggregating; }
			}

			public bool IsAggregatingOrConstant
			{
				get { return this.SyntaxTree.IsAggregatingOrConstant; }
			}

			public bool IsSimple
			{
				get
				{
					// Simple means either a bare column or the same single-column call shape that
					// TryGetSimpleMethod accepts.
					if (this.IsSimpleColumn)
					{
						return true;
					}

					TypecheckedFunctionCall funCall = this.SyntaxTree.As<TypecheckedFunctionCall>();

					if (funCall != null &&
						funCall.Arguments.Count == 1 &&
						funCall.OverExpressions.Count == 0 &&
						funCall.Arguments[0] is TypecheckedColumnObject &&
						!funCall.Parsed.Distinct &&
						!TimeHierarchy.IsTimeLevel(funCall.Parsed.FunctionName))
					{
						return true;
					}

					return false;
				}
			}

			public bool IsSimpleColumn
			{
				// Only a root that is itself a column object counts; a column wrapped in any call
				// does not.
				get { return this.SyntaxTree.As<TypecheckedColumnObject>() != null; }
			}

			public TypecheckedColumnExpression SyntaxTree
			{
				get { return syntaxTree; }
			}

			public void Accept(IParsedSqlAstVisitor investigator)
			{
				this.SyntaxTree.Accept(investigator);
			}

			public bool TryGetBinningColumnDataType(out DataType dataType)
			{
				// Accepts the same function names as IsBinning and reports the type of argument 0,
				// the binned input, not the type of the bin result; any other root gives null and
				// false.
				TypecheckedFunctionCall binningFunction = this.SyntaxTree.As<TypecheckedFunctionCall>();
				if (binningFunction != null)
				{
					if (ColumnExpressionParsed.IsBinningFunctionName(binningFunction.Parsed.FunctionName) ||
						binningFunction.Parsed.FunctionName.Equals("BinByDateTimeConcatenate",StringComparison.OrdinalIgnoreCase))
					{
						dataType = binningFunction.Arguments[0].ReturnType.DataType;
						return true;
					}
				}

				dataType = null;
				return false;
			}
		}

		private sealed class ContinuousImpl : Impl
		{
			/// <summary>
			/// Kept typed as post-aggregating so AsParsed can pass its parsed form to
			/// AxisExpressionParsed.CreateContinuous.
			/// </summary>
			private readonly TypecheckedPostAggregatingExpression syntaxTree;

			public ContinuousImpl(TypecheckedPostAggregatingExpression syntaxTree)
				: base(syntaxTree)
			{
				this.syntaxTree = syntaxTree;
			}

			public override AxisExpressionParsed AsParsed()
			{
				return AxisExpressionParsed.CreateContinuous(this.syntaxTree.Parsed);
			}
		}

		private sealed class CategoricalImpl : Impl
		{
			/// <summary>
			/// Typed copy of the base tree used only to feed
			/// AxisExpressionParsed.CreateCategorical.
			/// </summary>
			private readonly TypecheckedColumnExpression syntaxTree;

			public CategoricalImpl(TypecheckedColumnExpression syntaxTree)
				: base(syntaxTree)
			{
				this.syntaxTree = syntaxTree;
			}

			public override AxisExpressionParsed AsParsed()
			{
				return AxisExpressionParsed.CreateCategorical(this.syntaxTree.Parsed);
			}
		}
	}
}
