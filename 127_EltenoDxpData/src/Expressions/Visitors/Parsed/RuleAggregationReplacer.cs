using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {

	/// <summary>
	/// Parsed creator for replacing any <see cref="ParsedHierarchyObject"/> with an aggregation method depending on the relation
	/// with the hierarchy to an array of columns. If the aggregation method is also nested with another aggregation method,
	/// an exception will be thrown.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RuleAggregationReplacer : ParsedCreator {

		readonly string marker;
        readonly List<QualifiedName> replacementColumns;
		readonly GlobalMethodRegistry methodRegistry;

		// tells us if we are inside an aggregation
        bool isInsideAggregation;

		// if set, any encountered multi-aggregation will be extracted here
		// and replaced with a column
		readonly Dictionary<string, ColumnExpressionParsed> extractedMultiAggregations;

        /// <summary>
        /// Creates a new <see cref="RuleAggregationReplacer"/> for use with rule parsed expression visiting.
        /// </summary>
        /// <param name="marker">Marker name for the hierarchy which will be replaced.</param>
        /// <param name="replacementColumns">The columns to replace the hierarchy with.</param>
		/// <param name="methodRegistry">The method registry to use for recognizing aggregation methods.</param>
        public RuleAggregationReplacer(string marker, IEnumerable<QualifiedName> replacementColumns, GlobalMethodRegistry methodRegistry)
            : this(marker, replacementColumns, methodRegistry, false) {
        }

		/// <summary>
		/// Creates a new <see cref="RuleAggregationReplacer"/> for use with rule parsed expression visiting.
		/// </summary>
		/// <param name="marker">Marker name for the hierarchy which will be replaced.</param>
		/// <param name="replacementColumns">The columns to replace the hierarchy with.</param>
		/// <param name="methodRegistry">The method registry to use for recognizing aggregation methods.</param>
		/// <param name="extractMultiAggregations">Whether created multi aggregations are extracted and replaced with column references.</param>
		public RuleAggregationReplacer(string marker, IEnumerable<QualifiedName> replacementColumns, GlobalMethodRegistry methodRegistry, bool extractMultiAggregations)
			: this(marker, replacementColumns, methodRegistry, false, extractMultiAggregations ? new Dictionary<string, ColumnExpressionParsed>() : null) {
		}

		/// <summary>
		/// The dictionary is shared, not copied, so extractions made by child creators end up in
		/// the instance the caller reads.
		/// </summary>
		private RuleAggregationReplacer(string marker, IEnumerable<QualifiedName> replacementColumns, GlobalMethodRegistry methodRegistry, bool isInsideAggregation, Dictionary<string, ColumnExpressionParsed> extractedMultiAggregations) {
			this.marker = marker;
			this.replacementColumns = new List<QualifiedName>(replacementColumns);
			this.methodRegistry = methodRegistry;
			this.isInsideAggregation = isInsideAggregation;
			this.extractedMultiAggregations = extractedMultiAggregations;
		}

		/// <summary>
		/// Null unless extraction was requested.
		/// </summary>
		public Dictionary<string, ColumnExpressionParsed> MultiAggregations {
			get { return extractedMultiAggregations; }
		}

        public override ParsedCreator GetNewCreator() {
            return new RuleAggregationReplacer(marker, replacementColumns, methodRegistry, isInsideAggregation, extractedMultiAggregations);
        }

		/// <summary>
		/// Execute the visitor.
		/// </summary>
		/// <param name="functionCall">Function call to visit.</param>
		public override void Visit(ParsedFunctionCall functionCall) {
			// are we already insude an aggregation?
			if (isInsideAggregation && IsAggregation(functionCall))
				throw ExpressionTypeException.NestedAggregationMethods();

			// are we going to become inside an aggregation?
			bool willBecomeInsideAggregation = IsAggregation(functionCall);

			// is the function call an aggregate function?
			if (willBecomeInsideAggregation) {
				// check so that we don't have too many arguments because it won't be possible to replace more easily
				// since this is for rules only, we don't need to worry about it
				if (functionCall.Arguments.Count > 2)
					throw ExpressionTypeException.AggregationsWithMoreThanTwoArgumentsNotSupportedInRules();
			}

			// set the flag; a call that is no aggregation keeps the flag of the aggregation around it
			isInsideAggregation = isInsideAggregation || willBecomeInsideAggregation;

			// visit children
			base.Visit(functionCall);

			// reset flag after children
			isInsideAggregation = false;
		}

		/// <summary>
		/// Only calls whose first argument is the marker hierarchy, inside an aggregation, become a
		/// multi-aggregation; every other call is returned unchanged.
		/// </summary>
		protected override ParsedSqlAst Replace(ParsedFunctionCall old) {
			// Only aggregations are rewritten, not the other calls inside them.
			if (old.Arguments.Count == 0 || !IsAggregation(old)) {
				return old;
			}

			// preprocess to have only one argument for most of the aggregation methods
			List<ParsedSelectItem> rewrittenArguments = new List<ParsedSelectItem>();
            // Only the first argument is kept, except for the two-argument methods below; extra
            // arguments of other calls are dropped.
            rewrittenArguments.Add(old.Arguments[0]);

			int numExtraStringArgBeforeTheLastList = 0;

			// these aggregation methods need two arguments, so we need to rewrite them
			// to use the multi aggregation method
			if (old.FunctionName.Equals("Percent", StringComparison.OrdinalIgnoreCase) ||
			    old.FunctionName.Equals("Percentile", StringComparison.OrdinalIgnoreCase) ||
			    old.FunctionName.Equals("NthLargest", StringComparison.OrdinalIgnoreCase) ||
			    old.FunctionName.Equals("NthSmallest", StringComparison.OrdinalIgnoreCase)) {
				// The second argument, e.g. the percentile in Percentile(x, 90), is moved before
				// the value, giving (90, x).
				rewrittenArguments.Insert(0, old.Arguments[1]);

				// there is an extra string argument in the list
				numExtraStringArgBeforeTheLastList = 1;

				// put the parameters first with the value
			} else if (old.FunctionName.Equals("TimeSpan", StringComparison.OrdinalIgnoreCase) ||
			           old.FunctionName.Equals("Date", StringComparison.OrdinalIgnoreCase) ||
			           old.FunctionName.Equals("Time", StringComparison.OrdinalIgnoreCase) ||
			           old.FunctionName.Equals("DateTime", StringComparison.OrdinalIgnoreCase)) {
				// these methods are not rewritten, so leave the call as is
				return old;
			}

			// rewrite the old function call to a multi aggregation of (function name, extra argument count, arguments)
			ParsedExpressionListBuilder<ParsedSelectItem> newArgs = new ParsedExpressionListBuilder<ParsedSelectItem>();
			// The multi-aggregation's arguments are the method name, the count of extra leading
			// arguments (0 or 1), and then the arguments with the hierarchy expanded.
			newArgs.Add(ParsedSelectItem.Constant(old.FunctionName, DataType.String));
			newArgs.Add(ParsedSelectItem.Constant(numExtraStringArgBeforeTheLastList, DataType.Integer));

			// now copy the columns from the rewritten arguments and then pass on the markers
			// as is
			int numberOfColumns = 0;

			foreach (ParsedSelectItem arg in rewrittenArguments) {
				ParsedHierarchyObject hierarchy = arg as ParsedHierarchyObject;

				if (hierarchy != null && isInsideAggregation && hierarchy.Name.Name == marker) {
					// if we got a hierarchy and we are inside an aggregation method, replace it with the sub columns
					foreach (QualifiedName targetColumn in replacementColumns) {
						// One hierarchy argument becomes one argument per replacement column, e.g.
						// 3 columns give 3 arguments.
						newArgs.Add(ParsedSelectItem.Column(targetColumn, hierarchy.Alias));

						// increment the number of columns found
						++numberOfColumns;
					}
				} else {
					newArgs.Add(arg);
				}
			}

			// shortcut if we did not find a hierarchy to replace with
			if (numberOfColumns == 0)
				return old;

			// create a multi550BC684 aggregation and return it
			ParsedFunctionCall funcCall = new ParsedFunctionCall(null, "Multi550BC684", old.LeftParenLayout, null,
				newArgs.Build(), old.RightParenLayout, old.OverExpressions, old.OverLayout, 
				old.Alias, old.LayoutInformation, old.Cache, old.DisableOverOptimizations);

			// just return the multi in the normal path
			ParsedSqlAst retObj = funcCall;

			// extract the multi if parameter is set
			if (extractedMultiAggregations != null) {
				// extract
				string extractedName = Guid.NewGuid().ToString();
				// A GUID key cannot collide with another extraction; the call site becomes a
				// column reference with that name.
				extractedMultiAggregations.Add(extractedName, new ColumnExpressionParsed(funcCall));

				// return column
				retObj = ParsedSelectItem.Column(new QualifiedName(extractedName));
			}

			// return
			return retObj;
		}

		/// <summary>
		/// Determine if a function name represents an aggregation for a ruleset
		/// </summary>
		/// <param name="functionCall">The function to check.</param>
		/// <returns>True if node represents an aggregation.</returns>
		bool IsAggregation(ParsedFunctionCall functionCall) {
			// Uses the rules-only set of aggregation methods from the registry.
			return methodRegistry.IsAggregationMethodForRulesOnly(functionCall.FunctionName);
		}
	}
}
